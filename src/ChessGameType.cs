/// <summary>
/// Lists the playable game variants; None sits apart at 999.
/// </summary>
public enum ChessGameType
{
    Go_12,
    Go_3D,
    Loop_ChineseChess,
    Vertical_4P_ChineseChess,
    DoubleLayer_ChineseChess,
    Wuziqi_3D,
    BlackWhite_3D,
    Vertical_4P_InternationalChess,
    Loop_Go,
    Loop_ChineseChess_MaChe_Ex,
    Loop_Go_Hole,
    Loop_InternationalChess,
    InternationalChess,
    None = 999
}
