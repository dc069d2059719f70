/*
 * Lists the eight L-shaped jumps. A jump is dropped when the target is off the board, when the leg
 * point next to the piece is occupied, or when CanMoveTo refuses the target.
 */
using System.Collections.Generic;
using UnityEngine;

public class DL_ChineseChessPiece_Ma : DL_ChineseChessPieceBase
{

    public override List<ChineseChessGrid> GetMoveable()
    {
        ChineseChessGrid ChineseParentGrid = ParentGrid as ChineseChessGrid;
        List<ChineseChessGrid> res = new List<ChineseChessGrid>();
        Vector2Int myCoord = ChineseParentGrid.coord;
        void Do(Vector2Int dir)
        {
            Vector2Int cur = myCoord + dir;
            // Halving the long component gives the one-step direction toward the target. For dir
            // (1,2), cur is p+(1,2), the step is (1,1), and the leg point is p+(0,1).
            if (Mathf.Abs(dir.x) > 1) dir.x /= 2;
            if (Mathf.Abs(dir.y) > 1) dir.y /= 2;
            Vector2Int eye = cur - dir;
            if (ParentGrid.ParentBoard[cur] == null) return;
            // A piece of either side on the leg point blocks the jump.
            if (ParentGrid.ParentBoard[eye].Piece != null) return;
            if (!CanMoveTo(ParentGrid.ParentBoard[cur] as DL_ChineseChessGrid)) return;
            res.Add(ChineseParentGrid.ParentBoard[cur] as ChineseChessGrid);
        }
        Do(new Vector2Int(1, 2));
        Do(new Vector2Int(2, 1));
        Do(new Vector2Int(-1, 2));
        Do(new Vector2Int(-2, 1));
        Do(new Vector2Int(-1, -2));
        Do(new Vector2Int(-2, -1));
        Do(new Vector2Int(1, -2));
        Do(new Vector2Int(2, -1));
        return res;
    }

}
