/// <summary>
/// The six international chess piece kinds, in a fixed order.
/// </summary>
public enum InternationalChessPieceType
{
    王,
    后,
    象,
    车,
    兵,
    马
}
