/// <summary>
/// The seven Chinese chess piece kinds, in a fixed order.
/// </summary>
public enum ChinesePieceType
{
    车,
    马,
    象,
    士,
    将,
    炮,
    卒
}
