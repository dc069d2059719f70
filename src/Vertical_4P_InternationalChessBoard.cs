/*
 * Builds one of two 8×8 boards that together form a vertical play area, and resolves offsets that
 * run off this board onto the other. The constructor picks grid owners by matching pawnName from
 * initConfig's entries at (0,0) and (0,7), so both keys must be present. GetOffsetGrids returns
 * the target on this board and, when a move crosses y = 3.5, up to two grids on the other board
 * found through the model manager.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Vertical_4P_InternationalChessBoard : InternationalChessboard
{
	public int boardIndex;
	public Vertical_4P_InternationalChessBoard(
		   int index,
		   Transform t,
		   Transform origin,//坐标原点格为左下角
		   Dictionary<Vector2Int, /*Pawn.pawnName*/(string, InternationalChessPieceType)> initConfig
   )
	{
		// The parameterless base constructor runs here, so this constructor sets the transforms
		// and fills Grids itself.
		boardIndex = index;
		this.chessboardTrans = t;
		this.origin = origin;
		for (int x = 0; x < Size.x; x++)
		{
			for (int y = 0; y < Size.y; y++)
			{
				Pawn owner = null;
				string pawnName = "";
				if (y < 4)
				{
					pawnName = initConfig[new Vector2Int(0, 0)].Item1;
				}
				else
				{
					pawnName = initConfig[new Vector2Int(0, 7)].Item1;
				}
				// FirstOrDefault gives null when no pawn has that name, leaving the grid without
				// an owner.
				owner = Object.FindAnyObjectByType<GameManagerBase>().allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
				var grid = new Vertical_4P_InternationalChessGrid(this, new Vector2Int(x, y), owner);
				Grids.Add(grid);
				grid.forwardDir = y < 4 ? 1 : -1;
				if (initConfig.ContainsKey(new Vector2Int(x, y)))
				{
					grid.ClearAndCreateChess(initConfig[new Vector2Int(x, y)].Item1, initConfig[new Vector2Int(x, y)].Item2, .4f);
					grid.Piece.OnGameStart();
				}
			}
		}
	}
	/*
	坐标偏移方向必须是方格整数偏移
	偏移后返回值若有两棋盘都有记录  该偏移方向为横向或竖向
	否则为斜向偏移
	   */
	public List<Vertical_4P_InternationalChessGrid> GetOffsetGrids(Vector2Int sourceCoord, Vector2Int offset)
	{
		List<Vertical_4P_InternationalChessGrid> ret = new List<Vertical_4P_InternationalChessGrid>();
		//首先会返回本棋盘偏移坐标对应的格子
		if (this[sourceCoord + offset] != null)
			ret.Add(this[sourceCoord + offset] as Vertical_4P_InternationalChessGrid);
		//检查偏移后的y是否越过了中间线，如果越过了则检查对面棋盘对应坐标
		var targetCoord = sourceCoord + offset;
		//标记两条线，原始坐标在两条线一侧而新的坐标在另一侧则处理跨棋盘checkOut
		if ((sourceCoord.y - 3.5f) * (targetCoord.y - 3.5f) < 0)
		{
			// The other board is the first entry in the manager's boards list that isn't this one.
			var otherBoard = Object.FindAnyObjectByType<Vertical_4P_InternationalChessModelManager>().boards.Where(v => v != this).FirstOrDefault();
			float dis = targetCoord.y - 3.5f;
			//越过线的距离的镜像点是新坐标
			Vector2Int newCoordA = new Vector2Int(targetCoord.x, (int)(3.5f + dis));
			//新坐标关于两条线的镜像是对称点
			Vector2Int symmetricCoordA = new Vector2Int(targetCoord.x, (int)(3.5f - dis));
			//对面棋盘的两个坐标
			if (otherBoard[newCoordA] != null)
				ret.Add(otherBoard[newCoordA] as Vertical_4P_InternationalChessGrid);
			// Both coordinates can hold grids, so one crossing step can return up to three grids
			// in all.
			if (otherBoard[symmetricCoordA] != null)
				ret.Add(otherBoard[symmetricCoordA] as Vertical_4P_InternationalChessGrid);
		}
		return ret;
	}
}
