/*
 * Computes the grids this piece may move to, using one of two rules chosen by stepCount. Before
 * its first move, it looks one and two grids ahead and diagonally ahead with this board's
 * GetOffsetGrid only. Afterwards, it asks the parent grid for the one-step-ahead grids across both
 * boards and checks each result's diagonal neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

public class V4P_InternationalChessPiece_Bing : InternationalChessPiece_Bing
{
    public override List<InternationalChessGrid> GetMoveable()
    {
		List<InternationalChessGrid> result = new List<InternationalChessGrid>();
		if (stepCount == 0)
		{
			var forward = ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(0, forwardDir));
			var forward2 = ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(0, 2 * forwardDir));
			if (forward.Piece == null)
				result.Add(forward);
			// The two-step target needs both grids empty, so a blocked first grid rules out the
			// second.
			if (forward.Piece == null && forward2.Piece == null)
				result.Add(forward2);
			//斜前方
			var leftForward = forward.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(-1, 0));
			var rightForward = forward.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(1, 0));
			// A diagonal grid is a target only when it holds a piece of another owner; empty
			// diagonals are never added.
			if(leftForward != null && leftForward.Piece != null && leftForward.Piece.owner != owner)
			{
				result.Add(leftForward);
			}
			if (rightForward != null && rightForward.Piece != null && rightForward.Piece.owner != owner)
			{
				result.Add(rightForward);
			}
		}
		else
		{
			var forwardDir = this.forwardDir;
			// On a grid whose forwardDir matches the piece's own, but on a board whose sibling
			// index differs from startParentBoard, the direction flips so the piece keeps heading
			// away from where it started.
			if (ParentGrid.forwardDir == this.forwardDir && ParentBoard.chessboardTrans.GetSiblingIndex() != startParentBoard)
			{
				forwardDir *= -1;
			}
			foreach (var item in (ParentGrid as Vertical_4P_InternationalChessGrid).GetOffsetGridsCrossBoard(new Vector2Int(0, forwardDir)))
			{
				if (item != null)
				{
					if (item.Piece == null)
						result.Add(item);
					var leftForward = item.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(-1, 0));
					var rightForward = item.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(1, 0));
					if (leftForward != null && leftForward.Piece != null && leftForward.Piece.owner != owner)
					{
						result.Add(leftForward);
					}
					if (rightForward != null && rightForward.Piece != null && rightForward.Piece.owner != owner)
					{
						result.Add(rightForward);
					}
				}
			}
				
		}
		return result;
	}
}
