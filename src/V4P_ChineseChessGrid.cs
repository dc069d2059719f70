/*
 * Board cell for the multi-board variant; it loads pieces from V4P_ChinesePiece and can find
 * offset neighbours across boards.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.EventSystems.EventTrigger;

public class V4P_ChineseChessGrid : ChineseChessGrid
{
    public override bool DifferentPiece => false;
    protected override string PiecePath => "V4P_ChinesePiece";
    public V4P_ChineseChessGrid(ChineseChessboard parent, Vector2Int c, Pawn owner) : base(parent, c, owner)
    {
    }
    /// <summary>
    /// Delegates to the parent board, which must be a V4P_ChineseChessBoard.
    /// </summary>
    public List<V4P_ChineseChessGrid> GetOffsetGridsCrossBoard(Vector2Int offset)
    {
        return (ParentBoard as V4P_ChineseChessBoard).GetOffsetGrids(coord, offset);
    }
}
