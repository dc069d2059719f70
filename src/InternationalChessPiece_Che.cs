/*
 * Lists target grids for a piece that slides along rows and columns. Each of the four directions
 * is walked one grid at a time until the board edge, an own piece (excluded) or an enemy piece
 * (included, then the walk stops).
 */
using System.Collections.Generic;
using System.Linq;

public class InternationalChessPiece_Che : InternationalChessPieceBase
{
    public override List<InternationalChessGrid> GetMoveable()
    {
        HashSet<InternationalChessGrid> result = new HashSet<InternationalChessGrid>();

        for (int x = -1; x < 2; x++)
            for (int y = -1; y < 2; y++)
            {
                if (x == 0 && y == 0)
                    continue;

                // x * y != 0 skips the diagonals, leaving (±1, 0) and (0, ±1).
                if (x * y != 0)
                    continue;

                var dir = new UnityEngine.Vector2Int(x, y);

                // The 17-step cap exceeds the 7 steps an 8-wide board allows, so the null check at
                // the edge ends each walk.
                for (int i = 1; i < 18; i++)
                {
                    var offsetGrid = ParentGrid.GetOffsetGrid<InternationalChessGrid>(dir * i);

                    if (offsetGrid == null)
                        break;

                    if (offsetGrid.Piece == null)
                    {
                        result.Add(offsetGrid);
                        continue;
                    }

                    if (offsetGrid.Piece.owner == owner)
                        break;

                    result.Add(offsetGrid);

                    break;
                }
            }

        return result.ToList();
    }
}
