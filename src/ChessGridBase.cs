/*
 * Represents one cell of a 2D chessboard: its integer coordinate, its local position and the piece
 * object placed on it. The cell's state is read from and written through that piece, while world
 * position and directions come from the piece's or the parent board's transform. Neighbouring
 * cells are fetched by indexing the parent board with the coordinate plus an offset.
 */
using UnityEngine;

[System.Serializable]
public class ChessGridBase
{
    public Vector2Int coord;
    public Vector3 localPos;
    /// <summary>
    /// Reads Null when no piece is attached; the setter does nothing when the piece already has the
    /// value and otherwise forwards it to SetState.
    /// </summary>
    public GridBWState State
    {
        get
        {
            if (Piece == null) return GridBWState.Null;
            return Piece.state;
        }
        set
        {
            if (value == Piece.state) return;
            Piece.SetState(value);
        }
    }
    public virtual PieceBase Piece { get; set; }
    public virtual Vector3 WorldPos
    {
        get
        {
            return Piece.transform.position;
        }
    }
    public virtual bool HasForwardDir
    {
        get
        {
            return false;
        }
    }
    public virtual Vector3 WorldForward
    {
        get
        {
            return ParentBoard.chessboardTrans.forward;
        }
    }
    public virtual Chessboard2DBase ParentBoard { get; set; }
    public virtual Vector3 WorldUp
    {
        get
        {
            // Falls back to world up when no board or no board transform is assigned.
            if (ParentBoard != null && ParentBoard.chessboardTrans != null)
            {
                return ParentBoard.chessboardTrans.up;
            }
            return Vector3.up;
        }
    }
    public int forwardDir = 1;
    /// <summary>
    /// When a piece is supplied, it is moved to localPos relative to its own parent transform.
    /// </summary>
    public ChessGridBase(Vector3 localPos, Vector2Int coord, PieceBase p, Chessboard2DBase parentBoard)
    {
        ParentBoard = parentBoard;
        this.coord = coord;
        this.localPos = localPos;
        Piece = p;
        if (p != null)
        {
            Piece.transform.localPosition = localPos;
        }
    }
    /// <summary>
    /// The `as` cast yields null when the board returns a cell that is not of type T.
    /// </summary>
    public virtual T GetOffsetGrid<T>(Vector2Int offset) where T : ChessGridBase
    {
        return ParentBoard[coord + offset] as T;
    }
}
