/*
 * Lists the elephant's two-step diagonal moves. The first diagonal step must reach an empty grid,
 * and the same step is taken again from it, both through GetOffsetGridsCrossBoard. A destination
 * is kept if it is empty or holds another owner's piece and CrossRiver is false, which also rules
 * out any grid on the other board.
 */
using System.Collections.Generic;
using UnityEngine;

public class V4P_ChinesePiece_Xiang : V4P_ChinesePieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        var res = new List<ChineseChessGrid>();
        void Do(Vector2Int dir)
        {
            var legDir = dir / 2;
            foreach (var item in (ParentGrid as V4P_ChineseChessGrid).GetOffsetGridsCrossBoard(legDir))
            {
                if (item.Piece != null)
                    continue;
                if (item.ParentBoard != ParentGrid.ParentBoard && item.forwardDir == ParentGrid.forwardDir)
                    legDir.y *= -1;
                foreach (var leg in item.GetOffsetGridsCrossBoard(legDir))
                {
                    if (leg.Piece == null || leg.Piece.owner != owner)
                    {
                        if (!CrossRiver(ParentGrid as V4P_ChineseChessGrid, leg))
                        {
                            res.Add(leg);
                        }
                    }
                }
            }
        }
        // Zero vectors shifted to (-2,2), (-2,-2), (2,2) and (2,-2). Do halves each into the
        // single step, so (2,-2) gives (1,-1).
        Vector2Int lu = new();
        Vector2Int ld = new();
        Vector2Int ru = new();
        Vector2Int rd = new();
        lu.x -= 2;
        lu.y += 2;
        ld.x -= 2;
        ld.y -= 2;
        ru.x += 2;
        ru.y += 2;
        rd.x += 2;
        rd.y -= 2;
        Do(lu);
        Do(ld);
        Do(ru);
        Do(rd);
        return res;
    }
}
