/*
 * A board square that holds at most one piece and the side it belongs to. It can take over a piece
 * from another square, destroy its piece, or spawn a new one from prefabs loaded from the
 * Resources folder at PiecePath, matched by piece type or by prefab name. Rotation follows
 * forwardDir only when HasForwardDir is true, which this class turns off, so pieces placed here
 * face 0.
 */
using System.Linq;
using UnityEngine;

public class InternationalChessGrid : ChessGridBase
{
    /// <summary>
    /// Side the square belongs to, set in the constructor; ReceiveChess compares it with a piece's
    /// owner to pick a facing.
    /// </summary>
    public Pawn owner;
    public override bool HasForwardDir => false;
    protected virtual string PiecePath => "InternationalChessPiece";
    public override Vector3 WorldPos => ParentBoard.WorldPos(coord);

    /// <summary>
    /// The base gets a zero position because WorldPos is computed from the parent board and the
    /// coordinate instead.
    /// </summary>
    public InternationalChessGrid(InternationalChessboard parent, Vector2Int c, Pawn owner) : base(Vector3.zero,c,null,parent)
    {
        this.ParentBoard = parent;
        this.coord = c;
        this.owner = owner;
    }

    public virtual void ReceiveChess(InternationalChessGrid source)
    {
        // A piece already here is replaced without being destroyed, which is why MoveChessRPC
        // clears the target first; the source must hold a piece.
        Piece = source.Piece;
        source.Piece = null;
        Piece.ParentGrid = this;
        Piece.transform.SetParent(ParentBoard.chessboardTrans);
        Piece.transform.position = WorldPos;
        float eulerY = 0;
        if (HasForwardDir)
        {
            if (Piece.owner == owner)
            {
                if (forwardDir == 1)
                {
                    eulerY = 0;
                }
                else
                {
                    eulerY = 180;
                }
            }
            else
            {
                if (forwardDir == 1)
                {
                    eulerY = 180;
                }
                else
                {
                    eulerY = 0;
                }
            }
        }
        Piece.transform.localEulerAngles = new Vector3(0, eulerY, 0);

        //let piece know it has moved
        Piece.OnMove();
    }

    public virtual void ClearAndCreateChess(string pawnName, InternationalChessPieceType t, float scale = 0.4f)
    {
        ClearChess();
        // Prefabs are reloaded on every call, and each one whose type matches is instantiated.
        var pieces = Resources.LoadAll<InternationalChessPieceBase>(PiecePath);
        foreach (var p in pieces)
        {
            if (p.type == t)
            {
                // When no pawn has this name the lookup gives null, and that null is passed to
                // OnCreated.
                Pawn pawn = GameObject.FindAnyObjectByType<GameManagerBase>().allPawns.FirstOrDefault(v => v.pawnName == pawnName);
                Piece = GameObject.Instantiate(p, ParentBoard.chessboardTrans);
                Piece.transform.name = p.name;
                (Piece as InternationalChessPieceBase).newScale = scale;
                (Piece as InternationalChessPieceBase).OnCreated(this, pawn);
                if (HasForwardDir)
                {
                    Piece.transform.localEulerAngles = new Vector3(0, forwardDir == 1 ? 0 : 180, 0);
                }
                else
                {
                    Piece.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                Piece.transform.position = WorldPos;
            }
        }
    }

    public virtual void ClearAndCreateChess(string pawnName, string prefabName, float scale = 0.4f)
    {
        // Used by replay, where records store the prefab name taken from the piece's transform
        // name.
        ClearChess();
        var pieces = Resources.LoadAll<InternationalChessPieceBase>(PiecePath);
        foreach (var p in pieces)
        {
            if (p.name == prefabName)
            {
                Pawn pawn = GameObject.FindAnyObjectByType<GameManagerBase>().allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
                Piece = GameObject.Instantiate(p, ParentBoard.chessboardTrans);
                Piece.transform.name = p.name;
                (Piece as InternationalChessPieceBase).newScale = scale;
                (Piece as InternationalChessPieceBase).OnCreated(this, pawn);
                if (HasForwardDir)
                {
                    Piece.transform.localEulerAngles = new Vector3(0, forwardDir == 1 ? 0 : 180, 0);
                }
                else
                {
                    Piece.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                Piece.transform.position = WorldPos;
            }
        }
    }

    public virtual void ClearChess()
    {
        // An empty square returns at once, so callers can clear without checking first.
        if (Piece == null)
        {
            return;
        }
        GameObject.Destroy(Piece.gameObject);
        Piece = null;
    }
}
