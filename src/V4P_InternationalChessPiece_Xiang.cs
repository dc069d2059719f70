/*
 * Collects targets along the four diagonals, skipping any direction with a zero component, with a
 * pending-stack walk. Empty grids are added and extended, and an enemy-held grid is added as the
 * end of its branch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class V4P_InternationalChessPiece_Xiang : InternationalChessPieceBase
{
	public override List<InternationalChessGrid> GetMoveable()
	{
		List<InternationalChessGrid> result = new List<InternationalChessGrid>();
		for (int x = -1; x < 2; x++)
		{
			for (int y = -1; y < 2; y++)
			{
				if (x * y == 0) continue;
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
						else if (item.Piece.owner != owner)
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
