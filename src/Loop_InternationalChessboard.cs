/*
 * An 8-by-14 board of unit squares whose rows wrap into neighboring boards, so several boards in a
 * row behave as one continuous column. Construction creates every grid and places the starting
 * pieces from the config. It gives rows 0–7 to the side named at config key (0, 2) and rows 8–13
 * to the side named at (0, 11).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Loop_InternationalChessboard : InternationalChessboard
{
    public Loop_InternationalChessModelManager parentChess;
    public override Vector2 GridWorldSize => new Vector2(1, 1);
    public override Vector2Int Size => new Vector2Int(8, 14);

    Dictionary<Vector2Int, Loop_InternationalChessGrid> gridDicCache = new Dictionary<Vector2Int, Loop_InternationalChessGrid>();
    public Loop_InternationalChessboard(Transform t, Dictionary<Vector2Int, (string, InternationalChessPieceType)> initConfig)
    {
        this.chessboardTrans = t;
        // The first child marks grid (0, 0), and WorldToGrid measures offsets from it.
        this.origin = t.GetChild(0);

        for (int i = 0; i < Size.x; i++)
        {
            for (int j = 0; j < Size.y; j++)
            {
                Pawn owner = null;
                string pawnName = "";
                // Size.y / 2 is 7, so row 7 still belongs to the lower side. The config must
                // contain (0, 2) and (0, 11), or the dictionary lookup throws.
                if (j <= Size.y / 2)
                {
                    pawnName = initConfig[new Vector2Int(0, 2)].Item1;
                }
                else if (j > Size.y / 2)
                {
                    pawnName = initConfig[new Vector2Int(0, 11)].Item1;
                }
                owner = GameObject.FindAnyObjectByType<GameManagerBase>().allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
                Loop_InternationalChessGrid g = new Loop_InternationalChessGrid(this, new Vector2Int(i, j), owner);
                Grids.Add(g);
                if (initConfig.ContainsKey(new Vector2Int(i, j)))
                {
                    g.ClearAndCreateChess(initConfig[new Vector2Int(i, j)].Item1, initConfig[new Vector2Int(i, j)].Item2, 0.3f);
                    g.Piece.OnGameStart();
                }
                gridDicCache.Add(new Vector2Int(i, j), g);
            }
        }
    }

    public override ChessGridBase this[Vector2Int coord]
    {
        get
        {
            // Columns do not wrap; a column outside 0–7 gives null.
            if (coord.x < 0 || coord.x >= Size.x)
            {
                return null;
            }

            // Example with three boards: row -1 on board 0 is row 13 on board 1, and row 14 on
            // board 0 is row 0 on board 2. Rows further out keep passing to the next board.
            if (coord.y < 0)
            {
                coord.y = coord.y + Size.y;
                int nextID = parentChess.GetBoardID(this);
                nextID++;
                nextID %= parentChess.chessBoards.Length;
                return parentChess.chessBoards[nextID][coord];
            }
            if (coord.y >= Size.y)
            {
                coord.y = coord.y - Size.y;
                int prevID = parentChess.GetBoardID(this);
                prevID--;
                if (prevID < 0)
                {
                    prevID += parentChess.chessBoards.Length;
                }
                return parentChess.chessBoards[prevID][coord];
            }
            return gridDicCache[coord];
        }
    }

    public override bool IsValid(Vector2Int source)
    {
        // Only columns are checked, because any row resolves through the wrapping indexer.
        return source.x >= 0 && source.x < Size.x;
    }
}
