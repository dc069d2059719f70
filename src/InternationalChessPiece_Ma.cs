using System.Collections.Generic;
using UnityEngine;

public class InternationalChessPiece_Ma : InternationalChessPieceBase
{
    public override List<InternationalChessGrid> GetMoveable()
    {
        List<InternationalChessGrid> res = new List<InternationalChessGrid>();

        // Adds the target if it is on the board and either empty or held by another owner. Nothing
        // in between blocks the jump.
        void Dir(Vector2Int dir)
        {
            var offgird = ParentGrid.GetOffsetGrid<InternationalChessGrid>(dir);

            if (offgird != null)
            {
                if(offgird.Piece == null || (offgird.Piece != null && offgird.Piece.owner != owner))
                    res.Add(offgird);
            }
        }

        // The eight L-shaped offsets: one square on one axis and two on the other.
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
