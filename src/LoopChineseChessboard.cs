/*
 * Builds one board of 9 × 18 grids with 1 × 1 world cells, plus an indexer that links all boards
 * into a ring. A column outside 0 to 8 gives null. A row below 0 continues on the next board in
 * parentChess.chessBoards, and a row of 18 or more continues on the previous one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoopChineseChessboard : ChineseChessboard
{
    public LoopChineseChessModelManager parentChess;
    public override Vector2 GridWorldSize => new(1, 1);
    public override Vector2Int Size => new(9, 18);

    public LoopChineseChessboard(Transform t, Dictionary<Vector2Int, (string, ChinesePieceType)> initConfig)
    {
        chessboardTrans = t;

        for (int i = 0; i < Size.x; i++)
        {
            for (int j = 0; j < Size.y; j++)
            {
                Pawn p = null;
                string pawnName = "";
                // Rows 0 to 9 get the owner of the entry at (0, 2) and rows 10 to 17 the owner of
                // (0, 11). The owning Pawn is the first in allPawns with that name, or null if
                // there is none.
                if (j <= 9)
                {
                    pawnName = initConfig[new(0, 2)].Item1;
                }
                else if (j > 9)
                {
                    pawnName = initConfig[new(0, 11)].Item1;
                }
                p = GameObject.FindAnyObjectByType<GameManagerBase>().allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
                var grid = new ChineseChessGrid(this, new Vector2Int(i, j), p);


                Grids.Add(grid);

                // Pieces are created and OnGameStart is run while the board is still being filled.
                if (initConfig.ContainsKey(new Vector2Int(i, j)))
                {
                    grid.ClearAndCreateChess(initConfig[new(i, j)].Item1, initConfig[new(i, j)].Item2);
                    grid.Piece.OnGameStart();
                }

                gridDicCache.Add(new Vector2Int(i, j), grid);
            }
        }
    }

    private Dictionary<Vector2Int, ChineseChessGrid> gridDicCache = new();
    public override ChessGridBase this[Vector2Int coord] 
    {
        get
        {
            if (coord.x < 0 || coord.x >= Size.x) return null;
            // For example, with 3 boards, row -1 on board 0 becomes row 17 on board 1, and row 18
            // on board 0 becomes row 0 on board 2. The recursive call repeats this for offsets
            // larger than one board.
            if (coord.y < 0)
            {
                coord.y += Size.y;
                int id = parentChess.GetBoardID(this);
                id++;
                id %= parentChess.chessBoards.Length;
                return this.parentChess.chessBoards[id][coord];
            }
            else if (coord.y >= Size.y)
            {
                coord.y -= Size.y;
                int id = parentChess.GetBoardID(this);
                id--;
                if (id < 0) id += parentChess.chessBoards.Length;
                return this.parentChess.chessBoards[id][coord];
            }
            return gridDicCache[coord];
        } 
    }

    /// <summary>
    /// Only the column is checked because rows always wrap onto another board.
    /// </summary>
    public override bool IsValid(Vector2Int source)
    {
        if (source.x < 0 || source.x >= Size.x) return false;
        return true;
    }
}
