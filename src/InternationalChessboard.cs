/*
 * Builds an 8×8 board of InternationalChessGrid cells and offers two ways to change its pieces in
 * place. The constructor walks every coordinate column by column. It gives rows 0–3 to the first
 * entry of the game manager's allPawns and rows 4–7 to the second, and places a starting piece
 * wherever initConfig has an entry. SwitchPiece rebuilds one piece under its current owner's name,
 * and SwapPiece exchanges two pieces' grids, parents and positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class InternationalChessboard : Chessboard2DBase
	{
		public override Vector2Int Size => new Vector2Int(8, 8);
		public override Vector2 GridWorldSize => new Vector2(2.23f, 3.8f);

		public InternationalChessboard()
		{ }

		public InternationalChessboard(
			Transform t,
			Transform origin,//坐标原点格为左下角
			Dictionary<Vector2Int, /*Pawn.pawnName*/(string, InternationalChessPieceType)> initConfig
			) : base(t, origin)
		{
			for (int x = 0; x < Size.x; x++)
			{
				for (int y = 0; y < Size.y; y++)
				{
					Pawn owner = null;
					if (y < 4)
					{
						owner = Object.FindAnyObjectByType<GameManagerBase>().allPawns[0];
					}
					else
					{
						owner = Object.FindAnyObjectByType<GameManagerBase>().allPawns[1];
					}
					var grid = new InternationalChessGrid(this, new Vector2Int(x, y), owner);
					Grids.Add(grid);
					// Each half's grids point toward the other half: a grid at y=2 gets +1 and one
					// at y=5 gets -1.
					grid.forwardDir = y < 4 ? 1 : -1;
					if (initConfig.ContainsKey(new Vector2Int(x, y)))
					{
						grid.ClearAndCreateChess(initConfig[new Vector2Int(x, y)].Item1, initConfig[new Vector2Int(x, y)].Item2, .4f);
						grid.Piece.OnGameStart();
					}
				}
			}
		}
        public virtual void SwitchPiece(Vector2Int coord, InternationalChessPieceType t)
        {
			var source = this[coord] as InternationalChessGrid;
			// The replacement keeps the old piece's owner name, so the grid must already hold a
			// piece.
			source.ClearAndCreateChess(source.Piece.owner.pawnName, t, .4f);
        }
		public virtual void SwapPiece(Vector2Int a,Vector2Int b)
		{
            var aG = this[a] as InternationalChessGrid;
			var bG = this[b] as InternationalChessGrid;
			// Both pieces are read before any reassignment, so the exchange needs no temporary;
			// both grids must hold a piece, since each piece's ParentGrid is set.
			var aP = aG.Piece;
			var bP = bG.Piece;
			aP.ParentGrid = bG;
			bP.ParentGrid = aG;
			aG.Piece = bP;
			bG.Piece = aP;
			aP.transform.SetParent(bG.ParentBoard.chessboardTrans);
			bP.transform.SetParent(aG.ParentBoard.chessboardTrans);
			aP.transform.position = bG.WorldPos;
			bP.transform.position = aG.WorldPos;
			aP.OnMove();
			bP.OnMove();
        }
	}
