/*
 * Builds the starting layout for the loop board as a map from grid coordinate to owning pawn name
 * and piece type. Black fills rows 2 to 8 and red fills rows 11 to 17, both over columns 0 to 8,
 * with 23 pieces each. Each side has a full back rank with a cannon row and a soldier row on both
 * sides of it. The red rows mirror the black ones, so row r matches row 19 - r.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class LoopChineseChessInitConfig : ChessInitConfig<ChinesePieceType>
{
    /// <summary>
    /// The pawn names are stored as given; the caller decides which pawn is black and which is red.
    /// </summary>
    public Dictionary<Vector2Int, (string, ChinesePieceType)> GetInitConfigs(string blackPawnName, string redPawnName)
    {
        // Dictionary.Add throws on a repeated coordinate, so each square may appear only once.
        Dictionary<Vector2Int, (string, ChinesePieceType)> boardConfig = new Dictionary<Vector2Int, (string, ChinesePieceType)>();
        // Soldiers stand on the even columns 0, 2, 4, 6 and 8.
        boardConfig.Add(new Vector2Int(0, 2), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(2, 2), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(4, 2), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(6, 2), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(8, 2), (blackPawnName, ChinesePieceType.卒));

        // Cannons sit on columns 1 and 7, one row inward from the outer soldier row.
        boardConfig.Add(new Vector2Int(1, 3), (blackPawnName, ChinesePieceType.炮));
        boardConfig.Add(new Vector2Int(7, 3), (blackPawnName, ChinesePieceType.炮));

        // The back rank on row 5 runs 车, 马, 象, 士, 将 and then back again.
        boardConfig.Add(new Vector2Int(0, 5), (blackPawnName, ChinesePieceType.车));
        boardConfig.Add(new Vector2Int(1, 5), (blackPawnName, ChinesePieceType.马));
        boardConfig.Add(new Vector2Int(2, 5), (blackPawnName, ChinesePieceType.象));
        boardConfig.Add(new Vector2Int(3, 5), (blackPawnName, ChinesePieceType.士));
        // The general stands on column 4, the middle of the nine columns.
        boardConfig.Add(new Vector2Int(4, 5), (blackPawnName, ChinesePieceType.将));
        boardConfig.Add(new Vector2Int(5, 5), (blackPawnName, ChinesePieceType.士));
        boardConfig.Add(new Vector2Int(6, 5), (blackPawnName, ChinesePieceType.象));
        boardConfig.Add(new Vector2Int(7, 5), (blackPawnName, ChinesePieceType.马));
        boardConfig.Add(new Vector2Int(8, 5), (blackPawnName, ChinesePieceType.车));

        // The second cannon row, on row 7, lies one row toward the back rank from the soldiers on
        // row 8.
        boardConfig.Add(new Vector2Int(1, 7), (blackPawnName, ChinesePieceType.炮));
        boardConfig.Add(new Vector2Int(7, 7), (blackPawnName, ChinesePieceType.炮));

        // The second soldier row faces red's soldiers on row 11, with rows 9 and 10 empty between
        // them.
        boardConfig.Add(new Vector2Int(0, 8), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(2, 8), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(4, 8), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(6, 8), (blackPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(8, 8), (blackPawnName, ChinesePieceType.卒));

        // Red soldiers on row 11 mirror black row 8, since 19 - 8 = 11.
        boardConfig.Add(new Vector2Int(0, 11), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(2, 11), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(4, 11), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(6, 11), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(8, 11), (redPawnName, ChinesePieceType.卒));

        boardConfig.Add(new Vector2Int(1, 12), (redPawnName, ChinesePieceType.炮));
        boardConfig.Add(new Vector2Int(7, 12), (redPawnName, ChinesePieceType.炮));

        // Red's back rank on row 14 mirrors black row 5, with its general at (4, 14).
        boardConfig.Add(new Vector2Int(0, 14), (redPawnName, ChinesePieceType.车));
        boardConfig.Add(new Vector2Int(1, 14), (redPawnName, ChinesePieceType.马));
        boardConfig.Add(new Vector2Int(2, 14), (redPawnName, ChinesePieceType.象));
        boardConfig.Add(new Vector2Int(3, 14), (redPawnName, ChinesePieceType.士));
        boardConfig.Add(new Vector2Int(4, 14), (redPawnName, ChinesePieceType.将));
        boardConfig.Add(new Vector2Int(5, 14), (redPawnName, ChinesePieceType.士));
        boardConfig.Add(new Vector2Int(6, 14), (redPawnName, ChinesePieceType.象));
        boardConfig.Add(new Vector2Int(7, 14), (redPawnName, ChinesePieceType.马));
        boardConfig.Add(new Vector2Int(8, 14), (redPawnName, ChinesePieceType.车));

        boardConfig.Add(new Vector2Int(1, 16), (redPawnName, ChinesePieceType.炮));
        boardConfig.Add(new Vector2Int(7, 16), (redPawnName, ChinesePieceType.炮));

        // Red's outer soldier row on row 17 mirrors black row 2.
        boardConfig.Add(new Vector2Int(0, 17), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(2, 17), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(4, 17), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(6, 17), (redPawnName, ChinesePieceType.卒));
        boardConfig.Add(new Vector2Int(8, 17), (redPawnName, ChinesePieceType.卒));

        // The map holds 46 entries, 23 per side.
        return boardConfig;
    }
}
