/// <summary>
/// An empty generic class with no members and no use shown.
/// </summary>
public class ChessInitConfig<T>
{
}
