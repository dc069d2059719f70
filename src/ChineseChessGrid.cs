/*
 * A board cell that stores the pawn owning its half of the board and holds at most one piece.
 * ReceiveChess takes the piece from another cell, moves it under the board transform to this
 * cell's world position, and then calls OnMove. Both ClearAndCreateChess overloads first destroy
 * any current piece. They then scan the prefabs loaded from the Resources path in PiecePath and
 * instantiate a match, turned according to forwardDir.
 */
using System.Linq;
using UnityEngine;

public class ChineseChessGrid : ChessGridBase
{
    public Pawn owner;
    public override Vector3 WorldPos => ParentBoard.WorldPos(coord);

    /// <summary>
    /// Resources folder scanned for piece prefabs; subclasses can point at another set.
    /// </summary>
    protected virtual string PiecePath => "LoopChinesePiece";

    public override bool HasForwardDir => true;
    /// <summary>
    /// When true, a prefab is used only if its owner's pawnName equals the requested name, so each
    /// side can have its own prefabs; when false, the prefab's owner is ignored.
    /// </summary>
    public virtual bool DifferentPiece => true;

    public ChineseChessGrid(ChineseChessboard parent, Vector2Int c, Pawn owner) : base(default, c, null, parent){
        this.ParentBoard = parent;
        coord = c;

        this.owner = owner;
    }

    public virtual void ReceiveChess(ChineseChessGrid source)
    {
        Piece = source.Piece;
        // Local angles are saved before SetParent, which keeps world rotation by default, and
        // restored after it so the piece keeps its facing relative to the board.
        Vector3 localEuler = Piece.transform.localEulerAngles;
        source.Piece = null;

        Piece.ParentGrid = this;
        Piece.transform.SetParent(ParentBoard.chessboardTrans);
        Piece.transform.position = WorldPos;
        Piece.transform.localEulerAngles = localEuler;

        Piece.OnMove();
    }
    public virtual void ClearAndCreateChess(string pawnName, ChinesePieceType t)
    {
        ClearChess();

        ChinesePieceBase[] pieces = Resources.LoadAll<ChinesePieceBase>(PiecePath);

        var manager = GameObject.FindAnyObjectByType<GameManagerBase>();           
        foreach (var p in pieces)
        {
            if (!DifferentPiece || (DifferentPiece && p.owner.pawnName == pawnName))
            {
                if (p.type == t)
                {
                    // pawn is null when no pawn has this name.
                    Pawn pawn = manager.allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
                    
                    Piece = GameObject.Instantiate(p, ParentBoard.chessboardTrans);
                    Piece.transform.name = p.name;
                    Piece.OnCreated(this, pawn);
                    Piece.transform.position = WorldPos;
                    // A forwardDir of 1 gives yaw 0; any other value turns the piece 180 degrees.
                    Piece.transform.localEulerAngles = new Vector3(0, forwardDir == 1 ? 0 : 180, 0);
                }
            }
        }
    }
    public virtual void ClearAndCreateChess(string pawnName, string name)
    {
        ClearChess();

        // An empty name only clears the cell.
        if (name == "")
            return;

        ChinesePieceBase[] pieces = Resources.LoadAll<ChinesePieceBase>(PiecePath);

        var manager = GameObject.FindAnyObjectByType<GameManagerBase>();
        foreach (var p in pieces)
        {
            if (!DifferentPiece || (DifferentPiece && p.owner.pawnName == pawnName))
            {
                if (p.name == name)
                {
                    Pawn pawn = manager.allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();

                    Piece = GameObject.Instantiate(p, ParentBoard.chessboardTrans);
                    Piece.transform.name = p.name;
                    Piece.OnCreated(this, pawn);
                    Piece.transform.position = WorldPos;
                    Piece.transform.localEulerAngles = new Vector3(0, forwardDir==1?0:180, 0);
                    // Stops at the first prefab whose name matches.
                    return;
                }
            }
        }
    }
    public virtual void ClearChess()
    {
        if (Piece == null)
            return;
        GameObject.Destroy(Piece.gameObject);
        Piece = null;
    }
}
