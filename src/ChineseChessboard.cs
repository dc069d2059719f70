/*
 * Builds the 9-by-10 board column by column, giving every cell the pawn of its half and spawning a
 * piece wherever initConfig has an entry for that cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChineseChessboard : Chessboard2DBase
{
    public override Vector2 GridWorldSize => new Vector2(1, 1);

    public override Vector2Int Size => new Vector2Int(9,10);
    public ChineseChessboard() { }
    public ChineseChessboard(Transform t, Dictionary<Vector2Int, (string, ChinesePieceType)> initConfig)
        : base(t, null)
    {
        for (int i = 0; i < this.Size.x; i++)
        {
            for(int j=0; j<this.Size.y; j++)
            {
                Pawn pawn = null;

                string pawnName = "";
                // Ranks 0 to 4 take the side named in the (0,0) entry and ranks 5 to 9 the side in
                // the (0,6) entry; a missing key makes the indexer throw KeyNotFoundException.
                if (j <= 4) 
                {
                    pawnName = initConfig[new Vector2Int(0,0)].Item1;
                }
                else if(j >= 5)
                {
                    pawnName = initConfig[new Vector2Int(0, 6)].Item1;
                }

                // FirstOrDefault leaves pawn null when no pawn has that name.
                pawn = GameObject.FindAnyObjectByType<GameManagerBase>().allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();

                ChineseChessGrid grid = new ChineseChessGrid(this, new Vector2Int(i, j), pawn);
                Grids.Add(grid);
                if (initConfig.ContainsKey(new Vector2Int(i, j)))
                {
                    grid.ClearAndCreateChess(initConfig[new Vector2Int(i, j)].Item1, initConfig[new Vector2Int(i, j)].Item2);

                    grid.Piece.OnGameStart();
                }
            }
        }
    }
}
