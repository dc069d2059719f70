using Unity.Netcode;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}

/// <summary>The start's own scenes in this process: scene 0 without a server, then a game in single mode.</summary>
public static class Engine
{
    static bool started;

    public static T LoadGame<T>(ChessGameType type, TimeLimitType limit = TimeLimitType.NoLimit) where T : GameManagerBase
    {
        if (!started)
        {
            Program.Port = (ushort)Proc.FreePort();
            RpcPatcher.PatchAll(typeof(DBManager).Assembly);
            Scenes.RegisterAll();
            SceneRegistry.Load(0, null);
            Frames(1);
            started = true;
        }
        Menu.isCn = true;
        GameManagerBase.offlineMode = true;
        ChessRoomManager.Instance.myRoom = new RoomInfo(new RoomUnique { type = type, timeLimitType = limit }, 1, 0);
        SceneRegistry.Load(-1, type.ToString());
        Frames(2);
        return UnityEngine.Object.FindAnyObjectByType<T>();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            PlayerLoop.RunFrame();
        }
    }

    /// <summary>A left click where the camera sees the world point, then two frames.</summary>
    public static void Tap(Vector3 world)
    {
        Input.Click(Camera.main.WorldToScreenPoint(world));
        Frames(2);
    }

    public static string TextAt(string path)
    {
        var parts = path.Split('/', 2);
        var root = SceneRegistry.Roots().First(r => r.name == parts[0]);
        var t = root.transform.Find(parts[1]);
        return t != null && t.gameObject.activeInHierarchy ? t.GetComponent<UnityEngine.UI.Text>().text : null;
    }
}
