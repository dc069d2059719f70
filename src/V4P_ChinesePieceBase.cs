/*
 * Base for the pieces here. On creation a piece tints its two child sprites with its owner's color
 * at full opacity, and IsReachable tests a target against GetMoveable's list.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;

public class V4P_ChinesePieceBase : ChinesePieceBase
{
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
        var color = owner.pawnColor;
        color.a = 1;
        transform.GetChild(0).GetComponent<SpriteRenderer>().color = color;
        transform.GetChild(1).GetComponent<SpriteRenderer>().color = color;
    }
    public virtual bool IsReachable(V4P_ChineseChessGrid target)
    {
        return GetMoveable().Contains(target);
    }
    /// <summary>
    /// Grids on different boards count as crossed. On one board the river lies between rows 4 and
    /// 5; for example, y 3 and 6 give 1.5 × -1.5 &lt; 0, which is true.
    /// </summary>
    protected virtual bool CrossRiver(V4P_ChineseChessGrid g1, V4P_ChineseChessGrid g2)
    {
        if (g1.ParentBoard != g2.ParentBoard) return true;
        return (4.5f - g1.coord.y) * (4.5f - g2.coord.y) < 0;
    }
}
