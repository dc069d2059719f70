/// <summary>
/// The game phases: none, playing, over and replay.
/// </summary>
public enum GameState
{
    None,
    InGame,
    Over,
    Replay
}
