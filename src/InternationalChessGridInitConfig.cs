/*
 * Builds the starting layout for an 8x8 board as a map from grid coordinate to (owner name, piece
 * type). The side named by downPawnName fills rows 0 and 1, and the side named by upPawnName
 * mirrors it on rows 7 and 6, so columns 0-7 of both back rows read 车 马 象 后 王 象 马 车. The method
 * keeps no state and returns a new 32-entry dictionary on each call, which the model manager
 * passes straight into the board constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class InternationalChessGridInitConfig : ChessInitConfig<InternationalChessPieceType>
{
    public Dictionary<Vector2Int, (string,InternationalChessPieceType)> GetInitConfigs(string upPawnName = "黑方", string downPawnName = "红方")
    {
        // Dictionary.Add throws on a repeated key, so each coordinate may appear only once in the
        // entries below.
        Dictionary<Vector2Int, (string,InternationalChessPieceType)> result = new Dictionary<Vector2Int, (string, InternationalChessPieceType)>();

        // Row 1 holds eight 兵 for the lower side; the 兵 piece derives its forward direction from y
        // < 5, so these advance toward higher y.
        result.Add(new Vector2Int(0,1),          (downPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(1,1),         (downPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(2,1),         (downPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(3,1),         (downPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(4,1),         (downPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(5,1),         (downPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(6,1),         (downPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(7,1),         (downPawnName,InternationalChessPieceType.兵));

         // Back row 0 puts the 王 at column 4 and a 车 at columns 0 and 7; the 王 move code looks for
         // castling partners at exactly those corner columns.
         result.Add(new Vector2Int(0,0),         (downPawnName,InternationalChessPieceType.车));
         result.Add(new Vector2Int(1,0),         (downPawnName,InternationalChessPieceType.马));
         result.Add(new Vector2Int(2,0),         (downPawnName,InternationalChessPieceType.象));
         result.Add(new Vector2Int(3,0),         (downPawnName,InternationalChessPieceType.后));
         result.Add(new Vector2Int(4,0),         (downPawnName,InternationalChessPieceType.王));
         result.Add(new Vector2Int(5,0),         (downPawnName,InternationalChessPieceType.象));
         result.Add(new Vector2Int(6,0),         (downPawnName,InternationalChessPieceType.马));
         result.Add(new Vector2Int(7,0),         (downPawnName,InternationalChessPieceType.车));

         // Row 6 mirrors row 1 for the upper side; since 6 is not below 5, these 兵 get forwardDir
         // -1 and advance toward lower y.
         result.Add(new Vector2Int(0,6),          (upPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(1,6),          (upPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(2,6),          (upPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(3,6),          (upPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(4,6),          (upPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(5,6),          (upPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(6,6),          (upPawnName,InternationalChessPieceType.兵));
         result.Add(new Vector2Int(7,6),          (upPawnName,InternationalChessPieceType.兵));

         // Back row 7 mirrors row 0, so both 后 sit on column 3 and both 王 on column 4, facing each
         // other on the same columns.
         result.Add(new Vector2Int(0,7),         (upPawnName,InternationalChessPieceType.车));
         result.Add(new Vector2Int(1,7),         (upPawnName,InternationalChessPieceType.马));
         result.Add(new Vector2Int(2,7),         (upPawnName,InternationalChessPieceType.象));
         result.Add(new Vector2Int(3,7),         (upPawnName,InternationalChessPieceType.后));
         result.Add(new Vector2Int(4,7),         (upPawnName,InternationalChessPieceType.王));
         result.Add(new Vector2Int(5,7),         (upPawnName,InternationalChessPieceType.象));
         result.Add(new Vector2Int(6,7),         (upPawnName,InternationalChessPieceType.马));
         result.Add(new Vector2Int(7,7),         (upPawnName,InternationalChessPieceType.车));

         return result;
    }
}
