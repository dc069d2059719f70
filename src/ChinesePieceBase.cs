/*
 * Base for Chinese chess pieces: each subclass supplies GetMoveable, and GetEatable narrows that
 * list to cells holding a piece of a different owner. Default lists up to four orthogonal
 * neighbours inside the board, and InRange and IsValid pass straight through to the board.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ChinesePieceBase : PieceBase
{
    public ChinesePieceType type;
    public abstract List<ChineseChessGrid> GetMoveable();
    public virtual List<ChineseChessGrid> GetEatable()
    {
        List<ChineseChessGrid> res = new List<ChineseChessGrid>();

        foreach(var v in GetMoveable())
        {
            if (v.Piece != null && v.Piece.owner != owner)
            {
                res.Add(v);
            }
        }
        return res;
    }

    public virtual List<ChineseChessGrid> Default() {
        List<ChessGridBase> list = new List<ChessGridBase>();
        Vector2Int myCoord = ParentGrid.coord;

        Vector2Int up = myCoord;
        up.y += 1;

        Vector2Int down = myCoord;
        down.y -= 1;

        Vector2Int left = myCoord;
        left.x -= 1;

        Vector2Int right = myCoord;
        right.x += 1;

        // Each neighbour is added only when it lies inside the bounds, so a piece on rank 9 of a
        // 10-rank board gets no up cell.
        if (up.y < ParentGrid.ParentBoard.Size.y) list.Add(ParentGrid.ParentBoard[up]);
        if (down.y >= 0) list.Add(ParentGrid.ParentBoard[down]);
        if (left.x >= 0) list.Add(ParentGrid.ParentBoard[left]);
        if(right.x < ParentGrid.ParentBoard.Size.x) list.Add(ParentGrid.ParentBoard[right]);

        // The as cast turns any cell that is not a ChineseChessGrid into null in the result.
        return list.ConvertAll(v => v as ChineseChessGrid);
    }

    /// <summary>
    /// Returns no extra state; subclasses override this together with RestorePieceData.
    /// </summary>
    public virtual string GetPieceData()
    {
        return "";
    }
    public virtual void RestorePieceData(string data)
    {
    }

    public bool InRange(Vector2Int coord, Vector2Int min, Vector2Int max)
    {
        return ParentGrid.ParentBoard.InRange(coord, min, max);
    }

    public bool IsValid(Vector2Int coord)
    {
        return ParentGrid.ParentBoard.IsValid(coord);
    }
}
