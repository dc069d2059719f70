using System.Collections.Generic;
using UnityEngine;

public class V4P_InternationalChessPiece_Wang : InternationalChessPieceBase
{
	/// <summary>
	/// Lists one step in each of the eight directions, across the boards, onto empty or enemy
	/// grids.
	/// </summary>
	public override List<InternationalChessGrid> GetMoveable()
	{
		List<InternationalChessGrid> result = new List<InternationalChessGrid>();
		for (int x = -1; x < 2; x++)
		{
			for (int y = -1; y < 2; y++)
			{
				if (x == 0 && y == 0) continue;
				var dir = new Vector2Int(x, y);
				var ret = (ParentGrid as Vertical_4P_InternationalChessGrid).GetOffsetGridsCrossBoard(dir);
				foreach (var item in ret)
				{
					if (item.Piece != null && item.Piece.owner != owner || item.Piece == null)
					{
						result.Add(item);
					}
				}
			}
		}
		// If this piece has not moved, an own unmoved piece in column 0 or 7 of the same row is
		// also listed as a target when every grid between them is empty.
		if (stepCount == 0)
		{
			int y = ParentGrid.coord.y;
			List<Vector2Int> rowEnds = new List<Vector2Int>();
			rowEnds.Add(new Vector2Int(0, y));
			rowEnds.Add(new Vector2Int(7, y));
			foreach (var item in rowEnds)
			{
				var piece = ParentBoard[item].Piece;
				if (RowEmptyTo(item.x) && piece != null && piece.owner == owner && (piece as InternationalChessPieceBase).stepCount == 0)
				{
					result.Add(ParentBoard[item] as InternationalChessGrid);
				}
			}
		}
		return result;
	}
}
