/*
 * Lists targets for the sliding piece along the four axes. Empty points are added and the ray
 * keeps going. The first occupied point ends the ray, and it is added when its top piece is an
 * enemy or it is an own stack with room.
 */
using System.Collections.Generic;
using UnityEngine;

public class DL_ChineseChessPiece_Che : DL_ChineseChessPieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        List<ChineseChessGrid> res = new List<ChineseChessGrid>();
        Vector2Int myCoord = ParentGrid.coord;
        void Do(Vector2Int dir)
        {
            Vector2Int cur = myCoord + dir;
            while (true)
            {
                // The board indexer returns null past the edge, which ends the ray.
                if (ParentGrid.ParentBoard[cur] == null) break;
                if (ParentGrid.ParentBoard[cur].Piece == null)
                    res.Add(ParentGrid.ParentBoard[cur] as ChineseChessGrid);
                else
                {
                    if (ParentGrid.ParentBoard[cur].Piece.owner != owner)
                    {
                        res.Add(ParentGrid.ParentBoard[cur] as ChineseChessGrid);
                        break;
                    }
                    else if (ParentGrid.ParentBoard[cur].Piece.owner == owner && CanMoveTo(ParentGrid.ParentBoard[cur] as DL_ChineseChessGrid))
                    {
                        res.Add(ParentGrid.ParentBoard[cur] as ChineseChessGrid);
                        break;
                    }
                    // This line is reached only for an own stack that CanMoveTo refused, which
                    // means a full one, so the ray stops there as well.
                    if ((ParentGrid.ParentBoard[cur] as DL_ChineseChessGrid).TotalLayers == DL_ChineseChessGrid.maxLayer)
                        break;
                }
                cur += dir;
            }
        }
        Do(Vector2Int.up);
        Do(Vector2Int.down);
        Do(Vector2Int.left);
        Do(Vector2Int.right);
        return res;
    }
}
