/*
 * Models a board point that holds a stack of pieces. Piece is the top of LayerPieces (null when
 * empty) and TotalLayers is the stack height. A move pushes the source's top piece onto this stack
 * and pops it from the source, placing it one layerHeight above the layer below. Setup fills a
 * grid with maxLayer copies of a matching prefab. Restore rebuilds a stack from saved records,
 * placing each layer at the height given by its index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DL_ChineseChessGrid : ChineseChessGrid
{
    /// <summary>
    /// Static and shared by every grid. Capacity checks compare TotalLayers to it, and setup
    /// creates this many copies per starting point.
    /// </summary>
    public static int maxLayer = 2;
    /// <summary>
    /// Layer i sits at WorldPos + WorldUp * layerHeight * i. For example, the second layer (i = 1)
    /// is 2.3 units up.
    /// </summary>
    public float layerHeight = 2.3f;
    public override bool HasForwardDir => true;
    protected override string PiecePath => "DL_ChinesePiece";
    public override bool DifferentPiece => false;
    public Stack<DL_ChineseChessPieceBase> LayerPieces = new Stack<DL_ChineseChessPieceBase>();

    public DL_ChineseChessGrid(ChineseChessboard parent, Vector2Int c, Pawn owner) : base(parent, c, owner)
    {
    }

    public override PieceBase Piece => LayerPieces.Count == 0 ? null : LayerPieces.Peek();
    public int TotalLayers => LayerPieces.Count;

    /// <summary>
    /// The push comes first, so Piece is already the moving piece when its angle is read. The pop
    /// then removes that same piece from the source. The local angle is reapplied after
    /// reparenting. Landing on a one-piece grid gives Count 2, so the piece sits 2.3 units up.
    /// </summary>
    public override void ReceiveChess(ChineseChessGrid source)
    {
        LayerPieces.Push(source.Piece as DL_ChineseChessPieceBase);
        var angle = Piece.transform.localEulerAngles;
        (source as DL_ChineseChessGrid).LayerPieces.Pop();
        Piece.ParentGrid = this;
        Piece.transform.SetParent(ParentBoard.chessboardTrans);
        Piece.transform.position = WorldPos + WorldUp * layerHeight * (LayerPieces.Count - 1);
        Piece.transform.localEulerAngles = angle;
        Piece.OnMove();
    }

    /// <summary>
    /// DifferentPiece is false, so the prefab's owner is ignored and only its type must match.
    /// Every matching prefab adds maxLayer copies, facing 0 or 180 degrees depending on forwardDir.
    /// </summary>
    public override void ClearAndCreateChess(string pawnName, ChinesePieceType t)
    {
        ClearChess();
        var prefabs = Resources.LoadAll<DL_ChineseChessPieceBase>(PiecePath);
        var manager = UnityEngine.Object.FindAnyObjectByType<GameManagerBase>();
        foreach (var prefab in prefabs)
        {
            if (!DifferentPiece || (DifferentPiece && prefab.owner.pawnName == pawnName))
                if (prefab.type == t)
                {
                    Pawn pawn = manager.allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
                    DL_ChineseChessPieceBase item = null;
                    for (int i = 0; i < maxLayer; i++)
                    {
                        item = UnityEngine.Object.Instantiate(prefab, ParentBoard.chessboardTrans);
                        item.transform.name = prefab.name;
                        item.OnCreated(this, pawn);
                        item.transform.position = WorldPos + WorldUp * layerHeight * i;
                        item.transform.localEulerAngles = new Vector3(0, forwardDir == 1 ? 0 : 180, 0);
                        LayerPieces.Push(item);
                    }
                }
        }
    }
    /// <summary>
    /// Matches prefabs by name instead of type. An empty name leaves the grid cleared.
    /// </summary>
    public override void ClearAndCreateChess(string pawnName, string name)
    {
        ClearChess();
        if (name == "") return;
        var prefabs = Resources.LoadAll<DL_ChineseChessPieceBase>(PiecePath);
        var manager = UnityEngine.Object.FindAnyObjectByType<GameManagerBase>();
        foreach (var prefab in prefabs)
        {
            if (!DifferentPiece || (DifferentPiece && prefab.owner.pawnName == pawnName))
                if (prefab.name == name)
                {
                    Pawn pawn = manager.allPawns.Where(v => v.pawnName == pawnName).FirstOrDefault();
                    DL_ChineseChessPieceBase item = null;
                    for (int i = 0; i < maxLayer; i++)
                    {
                        item = UnityEngine.Object.Instantiate(prefab, ParentBoard.chessboardTrans);
                        item.transform.name = prefab.name;
                        item.OnCreated(this, pawn);
                        item.transform.position = WorldPos + WorldUp * layerHeight * i;
                        item.transform.localEulerAngles = new Vector3(0, forwardDir == 1 ? 0 : 180, 0);
                        LayerPieces.Push(item);
                    }
                }
        }
    }
    /// <summary>
    /// Records are read in stack enumeration order, and each one is pushed at the current height,
    /// which rebuilds the pile bottom first. Records with a null prefabName are skipped. Facing
    /// comes from the pawn index (0 gives 0 degrees, otherwise 180).
    /// </summary>
    public virtual void RestoreStackPieces(Stack<GridStateRecord> stack)
    {
        ClearChess();
        if (stack.Count == 0) return;
        var prefabs = Resources.LoadAll<DL_ChineseChessPieceBase>(PiecePath);
        var manager = UnityEngine.Object.FindAnyObjectByType<GameManagerBase>();
        foreach (var next in stack)
        {
            if (next.prefabName == null) continue;
            foreach (var piece in prefabs)
            {
                if (!DifferentPiece || (DifferentPiece && piece.owner.pawnName == next.pawnName))
                    if (piece.name == next.prefabName)
                    {
                        Pawn pawn = manager.allPawns.Where(v => v.pawnName == next.pawnName).FirstOrDefault();
                        DL_ChineseChessPieceBase item = null;
                        item = UnityEngine.Object.Instantiate(piece, ParentBoard.chessboardTrans);
                        item.transform.name = piece.name;
                        item.OnCreated(this, pawn);
                        item.RestorePieceData(next.chessData);
                        item.transform.position = WorldPos + WorldUp * layerHeight * LayerPieces.Count;
                        item.transform.localEulerAngles = new Vector3(0, pawn.index == 0 ? 0 : 180, 0);
                        LayerPieces.Push(item);
                    }

            }
        }
    }
    /// <summary>
    /// Destroy is deferred, but the pop is immediate, so Piece already returns the next layer down.
    /// </summary>
    public virtual void ClearTopChess()
    {
        if (LayerPieces.Count == 0) return;
        UnityEngine.Object.Destroy(LayerPieces.Pop().gameObject);
    }
    /// <summary>
    /// DestroyImmediate removes the objects at once, before the creation methods build new ones in
    /// the same call.
    /// </summary>
    public override void ClearChess()
    {
        while (LayerPieces.Count > 0)
        {
            UnityEngine.Object.DestroyImmediate(LayerPieces.Pop().gameObject);
        }
    }
}
