using UnityEngine;

/// <summary>The games the menu offers, one ButtonToGameMode each; their scenes are registered by name.</summary>
public static class Games
{
    public static ButtonToGameMode[] MenuButtons(Transform parent)
    {
        return new ButtonToGameMode[0];
    }
}
