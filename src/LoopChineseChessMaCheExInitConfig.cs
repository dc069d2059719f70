/*
 * Lays out the starting pieces for a looping board 9 columns wide and 18 rows tall that holds both
 * sides at once: black in rows 2 to 8 and red in rows 11 to 17. Each side has a back rank across
 * its middle row (5 or 14). Four 马 sit at columns 0 and 8, one row above and one row below that
 * rank. A row of five 卒 on the even columns sits three rows away on each side. The result maps a
 * grid coordinate to its owner name and piece type.
 */
using System.Collections.Generic;
using UnityEngine;
using AYellowpaper.SerializedCollections;

public class LoopChineseChessMaCheExInitConfig : ChessInitConfig<ChinesePieceType>
{
    /// <summary>
    /// The two names become the owner of every black or red entry, and any coordinate with no entry
    /// starts empty. LoopChineseChessboard reads the entries at (0, 2) and (0, 11) to choose the
    /// owner of each half of its grids, so both keys must stay in any edited layout.
    /// </summary>
    public Dictionary<Vector2Int, (string, ChinesePieceType)> GetInitConfigs(string blackPawnName, string redPawnName)
    {
        // A collection initializer calls Add for each entry, so a repeated coordinate throws
        // ArgumentException when this runs instead of overwriting the earlier piece.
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
            { new Vector2Int(0, 4), (blackPawnName, ChinesePieceType.马) },
            { new Vector2Int(0, 6), (blackPawnName, ChinesePieceType.马) },
            { new Vector2Int(8, 4), (blackPawnName, ChinesePieceType.马) },
            { new Vector2Int(8, 6), (blackPawnName, ChinesePieceType.马) },

            // Black Pawn
            { new Vector2Int(0, 8), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(2, 8), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(4, 8), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(6, 8), (blackPawnName, ChinesePieceType.卒) },
            { new Vector2Int(8, 8), (blackPawnName, ChinesePieceType.卒) },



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
            { new Vector2Int(0, 13), (redPawnName, ChinesePieceType.马) },
            { new Vector2Int(0, 15), (redPawnName, ChinesePieceType.马) },
            { new Vector2Int(8, 13), (redPawnName, ChinesePieceType.马) },
            { new Vector2Int(8, 15), (redPawnName, ChinesePieceType.马) },

            // Red Pawn
            { new Vector2Int(0, 17), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(2, 17), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(4, 17), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(6, 17), (redPawnName, ChinesePieceType.卒) },
            { new Vector2Int(8, 17), (redPawnName, ChinesePieceType.卒) },
        };
        // A new dictionary is built on every call, so each board that asks for a layout gets its
        // own instance.
        return res;
    }
}
