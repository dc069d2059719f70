/*
 * Board variant for play across more than one board, built through the parameterless base
 * constructor; it fills the transform, origin and cells itself. Cells get a side pawn and a
 * forwardDir from their rank, and configured cells receive a piece that is started at once.
 * GetOffsetGrids resolves an offset move and, when the move crosses the middle, also returns cells
 * on another board held by V4P_ChineseChessModelManager.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class V4P_ChineseChessBoard : ChineseChessboard
{
    public int boardIndex;
    public V4P_ChineseChessBoard(int index, Transform t, Transform origin, Dictionary<Vector2Int, (string, ChinesePieceType)> initConfig)
    {
        boardIndex = index;
        chessboardTrans = t;
        this.origin = origin;

        for (int i = 0; i < this.Size.x; i++)
        {
            for (int j = 0; j < this.Size.y; j++)
            {
                Pawn pawn = null;

                string pawnName = "";
                // Ranks 4 and 5 match neither branch and keep the initial pawnName.
                if (j < 4)
                {
                    pawnName = initConfig[new Vector2Int(0, 0)].Item1;
                }
                else if (j > 5)
                {
                    pawnName = initConfig[new Vector2Int(0, 6)].Item1;
                }

                pawn = GameObject.FindAnyObjectByType<GameManagerBase>().allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
                V4P_ChineseChessGrid grid = new V4P_ChineseChessGrid(this, new Vector2Int(i, j), pawn);
                Grids.Add(grid);
                // Ranks 0 to 4 get forwardDir 1, and ranks 5 to 9 get -1.
                grid.forwardDir = j <= 4 ? 1 : -1;

                if (initConfig.ContainsKey(new Vector2Int(i, j)))
                {
                    grid.ClearAndCreateChess(initConfig[new Vector2Int(i, j)].Item1, initConfig[new Vector2Int(i, j)].Item2);

                    grid.Piece.OnGameStart();
                }
            }
        }
    }
    public List<V4P_ChineseChessGrid> GetOffsetGrids(Vector2Int sourceCoord, Vector2Int offset)
    {
        List<V4P_ChineseChessGrid> res = new List<V4P_ChineseChessGrid>();
        if (this[sourceCoord + offset] != null)
        {
            res.Add(this[sourceCoord + offset] as V4P_ChineseChessGrid);
        }

        Vector2Int tar = sourceCoord + offset;
        // The product is negative only when source and target lie on opposite sides of y 4.5; e.g.
        // rank 4 to rank 5 gives -0.25.
        if ((sourceCoord.y - 4.5f)*(tar.y - 4.5f)<0)
        {
            // Takes the first board from the model manager that is not this one.
            V4P_ChineseChessBoard board = GameObject.FindAnyObjectByType<V4P_ChineseChessModelManager>().boards.Where(v => v != this).FirstOrDefault();
            float dy = tar.y - 4.5f;

            // For an integer target rank, s equals tar.y and e is 9 minus tar.y: tar.y 6 gives dy
            // 1.5, so s is rank 6 and e is rank 3.
            var s = new Vector2Int(tar.x, (int)(4.5f + dy));
            var e = new Vector2Int(tar.x, (int)(4.5f - dy));

            if (board[s] != null)
            {
                res.Add(board[s] as V4P_ChineseChessGrid);
            }
            if (board[e] != null)
            {
                res.Add(board[e] as V4P_ChineseChessGrid);
            }
        }
        return res;
    }
}
