/*
 * Moves the general one step orthogonally inside its palace. The lower palace spans x 3–5 and y
 * 0–2, and the upper palace spans x 3–5 and y 7–9. Each target must also pass CanMoveTo.
 */
using System.Collections.Generic;
using UnityEngine;

public class DL_ChineseChessPiece_Jiang : DL_ChineseChessPieceBase
{

    private static Vector2Int minDown = new Vector2Int(3, 0);
    private static Vector2Int maxDown = new Vector2Int(5, 2);
    private static Vector2Int minUp = new Vector2Int(3, 7);
    private static Vector2Int maxUp = new Vector2Int(5, 9);


    public override List<ChineseChessGrid> GetMoveable()
    {
        var p = ParentGrid.coord;
        // The palace is chosen from the current position, and any square outside the lower palace
        // uses the upper bounds.
        var isDown = p.x >= minDown.x && p.x <= maxDown.x && p.y >= minDown.y && p.y <= maxDown.y;
        List<ChineseChessGrid> res = new List<ChineseChessGrid>();
        Vector2Int min = isDown ? minDown : minUp;
        Vector2Int max = isDown ? maxDown : maxUp;
        void Do(Vector2Int coord)
        {
            // && short-circuits, so the board is looked up only for coordinates inside the palace.
            if (InRange(coord, min, max) && CanMoveTo(ParentGrid.ParentBoard[coord] as DL_ChineseChessGrid))
                res.Add(ParentGrid.ParentBoard[coord] as ChineseChessGrid);
        }
        var left = p + Vector2Int.left;
        var right = p + Vector2Int.right;
        var up = p + Vector2Int.up;
        var down = p + Vector2Int.down;

        Do(left);
        Do(right);
        Do(up);
        Do(down);
        return res;
    }
}
