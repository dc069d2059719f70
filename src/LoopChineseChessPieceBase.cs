/*
 * Splits the rows into two halves at 9.5, with row 0 counted as 18, so rows 1 to 9 form one half
 * and rows 10 to 17 plus row 0 form the other. Two grids are across the river when their rows fall
 * on opposite sides of 9.5.
 */
using UnityEngine;

public abstract class LoopChineseChessPieceBase : ChinesePieceBase
{
    protected virtual bool CrossRiver(ChineseChessGrid g1, ChineseChessGrid g2)
    {
        Vector2Int coord1 = g1.coord;
        if (coord1.y == 0) coord1.y += 18;
        Vector2Int coord2 = g2.coord;
        if (coord2.y == 0) coord2.y += 18;
        return ((9.5f - coord1.y) * (9.5f - coord2.y)) < 0;
    }
}
