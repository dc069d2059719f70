/*
 * Lists the advisor's one-step diagonal moves inside its palace. It uses the king's palace choice
 * and filters: the lower palace in columns 3–5, rows 0–2, otherwise the upper palace in rows 7–9,
 * IsValid required, and no own piece.
 */
using System.Collections.Generic;
using UnityEngine;

public class V4P_ChinesePiece_Shi : V4P_ChinesePieceBase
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
        // From (4,1), all four targets (3,2), (3,0), (5,2) and (5,0) pass. From the corner (3,0),
        // only (4,1) stays in range.
        var xlu = coord;
        var xld = coord;
        var xru = coord;
        var xrd = coord;
        xlu.x--;
        xlu.y++;
        xld.x--;
        xld.y--;
        xru.x++;
        xru.y++;
        xrd.x++;
        xrd.y--;
        Do(xlu);
        Do(xld);
        Do(xru);
        Do(xrd);
        return res;
    }
}
