/*
 * Builds the standard opening layout as a map from cell to owning pawn name and piece type, with x
 * as file 0 to 8 and y as rank 0 to 9. The down side fills ranks 0, 2 and 3, and the up side
 * mirrors it at 9 minus that rank, giving 32 pieces in all.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChineseChessInitConfig: ChessInitConfig<ChinesePieceType>
{
    public Dictionary<Vector2Int, (string, ChinesePieceType)> GetInitConfigs(string downPawnName, string upPawnName)
    {
        // Dictionary.Add throws on a repeated key, so every coordinate may be listed only once.
        Dictionary<Vector2Int, (string, ChinesePieceType)> config = new();

        // Soldiers stand on the even files 0, 2, 4, 6 and 8 of rank 3.
        config.Add(new Vector2Int(0,3), (downPawnName, ChinesePieceType.卒));
        config.Add(new Vector2Int(2,3), (downPawnName, ChinesePieceType.卒));

        config.Add(new Vector2Int(4, 3), (downPawnName, ChinesePieceType.卒));
        config.Add(new Vector2Int(6, 3), (downPawnName, ChinesePieceType.卒));
        config.Add(new Vector2Int(8, 3), (downPawnName, ChinesePieceType.卒));

        // Cannons sit on files 1 and 7 of rank 2.
        config.Add(new Vector2Int(1, 2), (downPawnName, ChinesePieceType.炮));
        config.Add(new Vector2Int(7, 2), (downPawnName, ChinesePieceType.炮));

        // The back rank is symmetric about the centre file 4. ChineseChessboard reads the entries
        // at (0,0) and (0,6) to learn each side's pawn name, so those two entries must stay.
        config.Add(new Vector2Int(0, 0), (downPawnName, ChinesePieceType.车));
        config.Add(new Vector2Int(1, 0), (downPawnName, ChinesePieceType.马));
        config.Add(new Vector2Int(2, 0), (downPawnName, ChinesePieceType.象));
        config.Add(new Vector2Int(3, 0), (downPawnName, ChinesePieceType.士));
        config.Add(new Vector2Int(4, 0), (downPawnName, ChinesePieceType.将));
        config.Add(new Vector2Int(5, 0), (downPawnName, ChinesePieceType.士));
        config.Add(new Vector2Int(6, 0), (downPawnName, ChinesePieceType.象));
        config.Add(new Vector2Int(7, 0), (downPawnName, ChinesePieceType.马));
        config.Add(new Vector2Int(8, 0), (downPawnName, ChinesePieceType.车));
        // 黑色
        config.Add(new Vector2Int(0, 6), (upPawnName, ChinesePieceType.卒));
        config.Add(new Vector2Int(2, 6), (upPawnName, ChinesePieceType.卒));
        config.Add(new Vector2Int(4, 6), (upPawnName, ChinesePieceType.卒));
        config.Add(new Vector2Int(6, 6), (upPawnName, ChinesePieceType.卒));
        config.Add(new Vector2Int(8, 6), (upPawnName, ChinesePieceType.卒));

        config.Add(new Vector2Int(1, 7), (upPawnName, ChinesePieceType.炮));
        config.Add(new Vector2Int(7, 7), (upPawnName, ChinesePieceType.炮));

        config.Add(new Vector2Int(0, 9), (upPawnName, ChinesePieceType.车));
        config.Add(new Vector2Int(1, 9), (upPawnName, ChinesePieceType.马));
        config.Add(new Vector2Int(2, 9), (upPawnName, ChinesePieceType.象));
        config.Add(new Vector2Int(3, 9), (upPawnName, ChinesePieceType.士));
        config.Add(new Vector2Int(4, 9), (upPawnName, ChinesePieceType.将));
        config.Add(new Vector2Int(5, 9), (upPawnName, ChinesePieceType.士));
        config.Add(new Vector2Int(6, 9), (upPawnName, ChinesePieceType.象));
        config.Add(new Vector2Int(7, 9), (upPawnName, ChinesePieceType.马));
        config.Add(new Vector2Int(8, 9), (upPawnName, ChinesePieceType.车));

        return config;
    }
}
