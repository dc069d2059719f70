/*
 * Lists the eight one-by-two jumps from the parent grid, where each offset may yield grids on both
 * boards. A grid qualifies if it is empty or held by another owner, and the grids in between are
 * never checked.
 */
using System.Collections.Generic;
using UnityEngine;

public class V4P_InternationalChessPiece_Ma : InternationalChessPieceBase
{
	public override List<InternationalChessGrid> GetMoveable()
	{
		List<InternationalChessGrid> res = new List<InternationalChessGrid>();
		void Dir(Vector2Int dir)
        {
			var grids = (ParentGrid as Vertical_4P_InternationalChessGrid).GetOffsetGridsCrossBoard(dir);
			foreach (var grid in grids)
			{
				if (grid.Piece == null || grid.Piece != null && grid.Piece.owner != owner)
					res.Add(grid);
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
