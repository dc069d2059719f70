/*
 * Builds a Chinese chess board from a map of starting positions. For every cell in Size it creates
 * a grid, gives it an owning pawn and a forward direction based on which half of the rows it is
 * in, and places and starts any configured piece.
 */
using AYellowpaper.SerializedCollections;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DL_ChineseChessBoard : ChineseChessboard
{
    public DL_ChineseChessBoard(Transform t, Transform origin, Dictionary<Vector2Int, (string, ChinesePieceType)> initConfig)
    {
        chessboardTrans = t;
        this.origin = origin;
        for (int i = 0; i < Size.x; ++i)
        {
            for (int k = 0; k < Size.y; ++k)
            {
                Pawn p = null;
                string pawnName = "";
                // Rows 0 to 4 take the owner named by the config entry at (0,0), and the rest take
                // the one at (0,6), so both keys must be present.
                if (k <= 4)
                    pawnName = initConfig[new(0, 0)].Item1;
                else if (k >= 5)
                    pawnName = initConfig[new(0, 6)].Item1;
                p = UnityEngine.Object.FindAnyObjectByType<GameManagerBase>().allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();

                DL_ChineseChessGrid grid = new(this, new Vector2Int(i, k), p);
                grid.forwardDir = k <= 4 ? 1 : -1;
                Grids.Add(grid);
                if (initConfig.ContainsKey(new(i, k)))
                {
                    grid.ClearAndCreateChess(initConfig[new(i, k)].Item1, initConfig[new(i, k)].Item2);
                    foreach (DL_ChineseChessPieceBase b in grid.LayerPieces)
                        b.OnGameStart();
                }
            }
        }
    }

}
