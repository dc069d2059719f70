/*
 * Lists target grids for a piece that slides in all eight directions, along rows, columns and
 * diagonals. Each direction is walked until the board edge, stopping before an own piece or on an
 * enemy piece, which is included.
 */
using System.Collections.Generic;
using System.Linq;

public class InternationalChessPiece_Hou : InternationalChessPieceBase
{
    public override List<InternationalChessGrid> GetMoveable()
    {
        // The result goes through a HashSet, so the returned list's order need not follow the walk
        // order.
        HashSet<InternationalChessGrid> result = new HashSet<InternationalChessGrid>();

        for (int x = -1; x < 2; x++)
            for (int y = -1; y < 2; y++)
            {
                // Only the zero offset is skipped, so straight and diagonal directions are both
                // walked.
                if (x == 0 && y == 0)
                    continue;
                
                var dir = new UnityEngine.Vector2Int(x, y);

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
