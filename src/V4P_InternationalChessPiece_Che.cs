/*
 * Collects targets along the four straight directions with a stack-based walk that can pass onto
 * the other board. Each empty grid is added and pushed so the walk goes on from it. A grid holding
 * another owner's piece is added but ends that branch, and a grid with an own piece is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class V4P_InternationalChessPiece_Che : InternationalChessPieceBase
{
	public override List<InternationalChessGrid> GetMoveable()
	{
		List<InternationalChessGrid> result = new List<InternationalChessGrid>();
		for (int x = -1; x < 2; x++)
		{
			for (int y = -1; y < 2; y++)
			{
				if (x == 0 && y == 0) continue;
				// x*y != 0 drops the diagonals, leaving (±1,0) and (0,±1).
				if (x * y != 0) continue;
				var dir = new Vector2Int(x, y);
				//从栈里出来表示已检查完成，知道方向是没有下一个棋子为止
				Stack<Vertical_4P_InternationalChessGrid> pending = new Stack<Vertical_4P_InternationalChessGrid>();
				pending.Push(ParentGrid as Vertical_4P_InternationalChessGrid);
				while (pending.Count > 0)
				{
					var sourceGrid = pending.Pop();
					var offset = dir;
					//路线转到对面棋盘计算时坐标方向变为相反方向
					if (ParentGrid.forwardDir == sourceGrid.forwardDir && ParentBoard != sourceGrid.ParentBoard)
					{
						offset.y = -dir.y;
					}
					var ret = sourceGrid.GetOffsetGridsCrossBoard(offset);
					foreach (var item in ret)
					{
						if (item.Piece == null)
						{
							result.Add(item);
							pending.Push(item);
						}
						else if(item.Piece.owner != owner)
						{
							result.Add(item);
						}
					} 
				}
			}
		}
		return result;
	}
}
