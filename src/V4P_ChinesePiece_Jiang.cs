/*
 * Lists the king's one-step moves left, right, up and down on its own board. A piece inside
 * columns 3–5, rows 0–2 uses that lower palace; anywhere else it uses the upper palace, columns
 * 3–5, rows 7–9. A target is kept only if IsValid passes, it lies in the palace and no piece there
 * has an owner with the same pawnName.
 */
using System.Collections.Generic;
using UnityEngine;

public class V4P_ChinesePiece_Jiang : V4P_ChinesePieceBase
{
    private static Vector2Int minDown = new(3, 0);
    private static Vector2Int maxDown = new(5, 2);
    private static Vector2Int minUp = new(3, 7);
    private static Vector2Int maxUp = new(5, 9);
    public override List<ChineseChessGrid> GetMoveable()
    {
        var coord = ParentGrid.coord;
        bool isUp = (coord.x >= minDown.x && coord.x <= maxDown.x && coord.y >= minDown.y && coord.y <= maxDown.y) ? false : true;
        var res = new List<ChineseChessGrid>();
        var min = isUp ? minUp : minDown;
        var max = isUp ? maxUp : maxDown;
        void Do(Vector2Int coord)
        {
            var valid = IsValid(coord);
            var ownPiece = valid && ParentGrid.ParentBoard[coord].Piece != null && ParentGrid.ParentBoard[coord].Piece.owner.pawnName == owner.pawnName;
            if (valid && InRange(coord, min, max) && !ownPiece)
                res.Add(ParentGrid.ParentBoard[coord] as ChineseChessGrid);
        }
        var left = coord + Vector2Int.left;
        var right = coord + Vector2Int.right;
        var up = coord + Vector2Int.up;
        var down = coord + Vector2Int.down;
        Do(left);
        Do(right);
        Do(up);
        Do(down);
        return res;
    }
}
