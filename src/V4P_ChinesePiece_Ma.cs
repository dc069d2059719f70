/*
 * Lists knight moves as a straight step that must land on an empty grid, then a diagonal step from
 * there. Both steps go through GetOffsetGridsCrossBoard, so a move can cross boards. Own-piece
 * destinations are left out.
 */
using System.Collections.Generic;
using UnityEngine;

public class V4P_ChinesePiece_Ma : V4P_ChinesePieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        var res = new List<ChineseChessGrid>();
        void Do(Vector2Int dir)
        {
            var lockDir = dir;
            if (Mathf.Abs(dir.x) > 1)
            {
                lockDir.x /= 2;
            }
            if (Mathf.Abs(dir.y) > 1)
            {
                lockDir.y /= 2;
            }
            // For dir (1,2), lockDir first halves y to (1,1), then becomes dir - (1,1) = (0,1),
            // the blocking step, and legDir = (1,1). For (2,1) they are (1,0) and (1,1).
            lockDir = dir - lockDir;
            var legDir = dir - lockDir;
            foreach (var item in (ParentGrid as V4P_ChineseChessGrid).GetOffsetGridsCrossBoard(lockDir))
            {
                if (item.Piece != null)
                    continue;
                // When the blocking grid is on the other board facing the same way, the diagonal's
                // y is inverted, and it stays inverted for later items of this call.
                if (item.ParentBoard != ParentGrid.ParentBoard && item.forwardDir == ParentGrid.forwardDir)
                    legDir.y *= -1;

                foreach (var leg in (item as V4P_ChineseChessGrid).GetOffsetGridsCrossBoard(legDir))
                {
                    if (leg.Piece == null || leg.Piece.owner != owner)
                    {
                        res.Add(leg);
                    }
                }
            }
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
