/*
 * Lists one-grid moves in any of eight directions onto empty or enemy grids. While stepCount is 0,
 * it also lists the grids at columns 0 and 7 of its own row when they hold an unmoved own piece
 * and the row between is empty, so castling is offered by naming the partner's own grid.
 */
using System.Collections.Generic;
using UnityEngine;


public class InternationalChessPiece_Wang : InternationalChessPieceBase
{
    public override List<InternationalChessGrid> GetMoveable()
    {
        List<InternationalChessGrid> result = new List<InternationalChessGrid>();

        for (int x = -1; x < 2; x++)
            for (int y = -1; y < 2; y++)
            {
                if (x == 0 && y == 0)
                    continue;

                var dir = new UnityEngine.Vector2Int(x, y);

                var offsetGrid = ParentGrid.GetOffsetGrid<InternationalChessGrid>(dir);

                if (offsetGrid != null)
                {
                    if((offsetGrid.Piece != null && offsetGrid.Piece.owner != owner) || (offsetGrid.Piece == null))
                        result.Add(offsetGrid);
                }
            }

        //王车易位
        if (stepCount == 0)
        {
            // The corner columns 0 and 7 are fixed, matching the 8-wide starting layout.
            int y = ParentGrid.coord.y;

            List<Vector2Int> others = new List<Vector2Int>();
            others.Add(new Vector2Int(0, y));
            others.Add(new Vector2Int(7, y));

            foreach (var other in others)
            {
                var piece = ParentBoard[other].Piece;

                // Every grid between the king and that piece must be empty.
                if(RowEmptyTo(other.x) && piece != null && piece.owner == owner && (piece as InternationalChessPieceBase).stepCount == 0)
                {
                    // Unlike the one-step moves, this target holds an own piece; any unmoved own
                    // piece in the corner qualifies, and its type is not checked.
                    result.Add(ParentBoard[other] as InternationalChessGrid);
                }
            }
        }

        return result;
    }
}
