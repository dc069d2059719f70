using System.Collections.Generic;
using UnityEngine;
using AYellowpaper.SerializedCollections;

/// <summary>
/// Starting layout for the 9×18 looping board, keyed by (file, row). Black holds rows 2 and 5; red
/// repeats the same pattern 9 rows on, at 11 and 14.
/// </summary>
public class LoopChineseChessInitConfig : ChessInitConfig<ChinesePieceType>
{
    /// <summary>
    /// The board constructor reads the owner names stored at (0, 2) and (0, 11) to give every row
    /// its side. Both keys must stay in any layout, or that lookup throws.
    /// </summary>
    public Dictionary<Vector2Int, (string, ChinesePieceType)> GetInitConfigs(string blackPawnName, string redPawnName)
    {
        Dictionary<Vector2Int, (string, ChinesePieceType)> res = new()
        {
            // Black Pawn
            { new Vector2Int(0, 2), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(2, 2), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(4, 2), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(6, 2), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(8, 2), (blackPawnName, ChinesePieceType.卒) },

            // Black Chess
            { new Vector2Int(0, 5), (blackPawnName, ChinesePieceType.车) },
            { new Vector2Int(1, 5), (blackPawnName, ChinesePieceType.炮) },
            { new Vector2Int(2, 5), (blackPawnName, ChinesePieceType.象) },
            { new Vector2Int(3, 5), (blackPawnName, ChinesePieceType.士) },
            { new Vector2Int(4, 5), (blackPawnName, ChinesePieceType.将) },
            { new Vector2Int(5, 5), (blackPawnName, ChinesePieceType.士) },
            { new Vector2Int(6, 5), (blackPawnName, ChinesePieceType.象) },
            { new Vector2Int(7, 5), (blackPawnName, ChinesePieceType.炮) },
            { new Vector2Int(8, 5), (blackPawnName, ChinesePieceType.车) },

            // Red Pawn
            { new Vector2Int(0, 11), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(2, 11), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(4, 11), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(6, 11), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(8, 11), (redPawnName, ChinesePieceType.卒) },

            // Red Chess
            { new Vector2Int(0, 14), (redPawnName, ChinesePieceType.车) },
            { new Vector2Int(1, 14), (redPawnName, ChinesePieceType.炮) },
            { new Vector2Int(2, 14), (redPawnName, ChinesePieceType.象) },
            { new Vector2Int(3, 14), (redPawnName, ChinesePieceType.士) },
            { new Vector2Int(4, 14), (redPawnName, ChinesePieceType.将) },
            { new Vector2Int(5, 14), (redPawnName, ChinesePieceType.士) },
            { new Vector2Int(6, 14), (redPawnName, ChinesePieceType.象) },
            { new Vector2Int(7, 14), (redPawnName, ChinesePieceType.炮) },
            { new Vector2Int(8, 14), (redPawnName, ChinesePieceType.车) },
        };
        return res;
    }
}
