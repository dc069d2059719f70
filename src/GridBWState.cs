/// <summary>
/// The state of a point: empty (Null or None, both 0), black or white.
/// </summary>
public enum GridBWState
{
    Null = 0,
    None = Null,
    Black,
    White
}
