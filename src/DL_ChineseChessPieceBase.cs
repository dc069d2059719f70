/*
 * Base for stacked-variant pieces: it supplies default moves, tints the sprite with the owner's
 * colour, and holds the shared target checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class DL_ChineseChessPieceBase : ChinesePieceBase
{
    #region 基本方法

    public override List<ChineseChessGrid> GetMoveable()
    {
        return Default();
    }

    public override void OnCreated(ChessGridBase g, Pawn owner)
    {
        base.OnCreated(g, owner);
        SetPawnColor();
    }

    protected virtual void SetPawnColor()
    {
        Color pawnColor = owner.pawnColor;
        pawnColor.a = 1;
        transform.GetChild(0).GetComponent<SpriteRenderer>().color = pawnColor;
    }

    /// <summary>
    /// Only a full grid topped by this piece's own side is refused. With maxLayer 2, one own piece
    /// can still be stacked on, and a full enemy stack is still allowed.
    /// </summary>
    protected bool CanMoveTo(DL_ChineseChessGrid c)
    {
        if (c.TotalLayers == DL_ChineseChessGrid.maxLayer && c.Piece.owner == owner)
            return false;
        return true;
    }

    protected virtual bool CrossRiver(ChineseChessGrid g1, ChineseChessGrid g2)
    {
        if ((g1.ParentBoard != null && g2.ParentBoard != null) && (g1.ParentBoard != g2.ParentBoard))
            return true;
        // Rows on opposite sides of 4.5 cross the river. For example, y 4 and 5 give 0.5 × -0.5 <
        // 0.
        return (4.5f - g1.coord.y) * (4.5f - g2.coord.y) < 0;
    }
    #endregion
}
