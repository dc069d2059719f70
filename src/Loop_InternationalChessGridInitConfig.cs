/*
 * Lists the starting position for the looping board: 48 pieces keyed by (column, row) on an
 * 8-wide, 14-row board. The lower side sits on rows 2–4 with its back row on 3 and 兵 on both
 * neighboring rows. The upper side mirrors this on rows 9–11 with its back row on 10.
 * Loop_InternationalChessboard reads the side names back from keys (0, 2) and (0, 11) to split
 * ownership of the rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The type parameter ties the config to InternationalChessPieceType values.
/// </summary>
public class Loop_InternationalChessGridInitConfig : ChessInitConfig<InternationalChessPieceType>
{
    /// <summary>
    /// Each value pairs a side name with a piece type; for example, GetInitConfigs("A", "B")[(4,
    /// 3)] is ("B", 王). Loop_InternationalChessModelManager passes "白方" for the upper rows and "黑方"
    /// for the lower ones in place of the defaults.
    /// </summary>
    public Dictionary<Vector2Int, (string, InternationalChessPieceType)> GetInitConfigs(string upPawnName = "黑方", string downPawnName = "红方")
    {
        // A new dictionary is built on each call, so every board built from it gets its own copy.
        // Loop_InternationalChessPiece_Bing gives the 兵 on rows 2 and 9 forwardDir -1 and those on
        // rows 4 and 11 forwardDir +1, so each side's 兵 move away from their back row in both
        // directions along the loop.
        return new Dictionary<Vector2Int, (string, InternationalChessPieceType)>()
        {
            { new Vector2Int(0,2),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(1,2),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(2,2),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(3,2),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(4,2),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(5,2),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(6,2),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(7,2),(downPawnName,InternationalChessPieceType.兵)},

            { new Vector2Int(0,3),(downPawnName,InternationalChessPieceType.车)},
            { new Vector2Int(1,3),(downPawnName,InternationalChessPieceType.马)},
            { new Vector2Int(2,3),(downPawnName,InternationalChessPieceType.象)},
            { new Vector2Int(3,3),(downPawnName,InternationalChessPieceType.后)},
            { new Vector2Int(4,3),(downPawnName,InternationalChessPieceType.王)},
            { new Vector2Int(5,3),(downPawnName,InternationalChessPieceType.象)},
            { new Vector2Int(6,3),(downPawnName,InternationalChessPieceType.马)},
            { new Vector2Int(7,3),(downPawnName,InternationalChessPieceType.车) },

            { new Vector2Int(0,4),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(1,4),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(2,4),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(3,4),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(4,4),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(5,4),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(6,4),(downPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(7,4),(downPawnName,InternationalChessPieceType.兵)},
            
            { new Vector2Int(0,9),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(1,9),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(2,9),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(3,9),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(4,9),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(5,9),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(6,9),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(7,9),(upPawnName,InternationalChessPieceType.兵)},
            
            { new Vector2Int(0,10),(upPawnName,InternationalChessPieceType.车)},
            { new Vector2Int(1,10),(upPawnName,InternationalChessPieceType.马)},
            { new Vector2Int(2,10),(upPawnName,InternationalChessPieceType.象)},
            { new Vector2Int(3,10),(upPawnName,InternationalChessPieceType.后)},
            { new Vector2Int(4,10),(upPawnName,InternationalChessPieceType.王)},
            { new Vector2Int(5,10),(upPawnName,InternationalChessPieceType.象)},
            { new Vector2Int(6,10),(upPawnName,InternationalChessPieceType.马)},
            { new Vector2Int(7,10),(upPawnName,InternationalChessPieceType.车) },
            
            { new Vector2Int(0,11),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(1,11),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(2,11),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(3,11),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(4,11),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(5,11),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(6,11),(upPawnName,InternationalChessPieceType.兵)},
            { new Vector2Int(7,11),(upPawnName,InternationalChessPieceType.兵)},

        };
    }
}
