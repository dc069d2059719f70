/*
 * Lists up to eight L-shaped jumps, moving one grid along one axis and two along the other. Each
 * target counts if it lies on the board and is empty or holds an enemy piece, and grids in between
 * are not checked.
 */
using System.Collections.Generic;
using UnityEngine;

public class InternationalChessPiece_Ma : InternationalChessPieceBase
{
    public override List<InternationalChessGrid> GetMoveable()
    {
        List<InternationalChessGrid> res = new List<InternationalChessGrid>();

        void Dir(Vector2Int dir)
        {
            var offsetGrid = ParentGrid.GetOffsetGrid<InternationalChessGrid>(dir);

            if (offsetGrid != null)
            {
                // A grid held by an own piece is skipped; empty and enemy grids are added.
                if(offsetGrid.Piece == null || (offsetGrid.Piece != null && offsetGrid.Piece.owner != owner))
                    res.Add(offsetGrid);
            }
        }

        Dir(new Vector2Int(-1, 2));
        Dir(new Vector2Int(-2, 1));
        Dir(new Vector2Int(-2, -1));
        Dir(new Vector2Int(-1, -2));

        Dir(new Vector2Int(1, -2));
        Dir(new Vector2Int(2, -1));
        Dir(new Vector2Int(2, 1));
        Dir(new Vector2Int(1, 2));

        return res;
    }
}
