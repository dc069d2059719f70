/*
 * Lists grids reached by sliding along the four diagonals one grid at a time, stopping at the
 * board edge, before an own piece, or on an enemy piece, which is included.
 */
using System.Collections.Generic;
using UnityEngine;

public class InternationalChessPiece_Xiang : InternationalChessPieceBase
{
    public override List<InternationalChessGrid> GetMoveable()
    {
        List<InternationalChessGrid> result = new List<InternationalChessGrid>();

        for (int x = -1; x < 2; x++)
            for (int y = -1; y < 2; y++)
            {
                // x * y == 0 skips the zero offset and the four straight directions, leaving (±1,
                // ±1).
                if (x * y == 0)
                    continue;

                var dir = new UnityEngine.Vector2Int(x, y);

                // A plain list is enough here because the four diagonal rays never share a grid,
                // so no target is added twice.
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

        return result;
    }
}
