/*
 * Drives a four-player chess variant played across two boards. It builds both boards, switches
 * their layout between a 3D view and a flat side-by-side view, and fades the board material. Every
 * game action is addressed by board index plus x and y so that it can travel as plain integers.
 * Each Network_ method applies the change locally and sends the same integers under a message name
 * through ChessMessageManager, and ProcessMessage routes received names back to the matching RPC
 * method. Highlights and the last-move mark are placed from those indices as well.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;


public class Vertical_4P_InternationalChessModelManager : InternationalChessModelManager
{
    /// <summary>
    /// Indices 0 and 1 are the two boards created in InitModel, and that index is what goes over
    /// the network.
    /// </summary>
    public Vertical_4P_InternationalChessBoard[] boards;
    public Material[] boardMats;
    /// <summary>
    /// A new list is built on every read, with board 0's cells first and then board 1's.
    /// </summary>
    public override List<InternationalChessGrid> AllGrids
    {
        get
        {
            List<InternationalChessGrid> allGrids = new List<InternationalChessGrid>();
            foreach (var c in boards)
            {
                allGrids.AddRange(c.Grids.Select(d => d as InternationalChessGrid));
            }
            return allGrids;
        }
    }

    /// <summary>
    /// Above 0.9, every board gets the opaque first material. Otherwise the alpha of the shared
    /// second material's _BaseColor is set, which changes all boards using it at once. Example: 0.5
    /// gives white at half alpha on both boards.
    /// </summary>
    public void AlphaChange(float alpha)
    {
        if (alpha > 0.9f)
        {
            foreach (var c in boards)
            {
                c.chessboardTrans.GetComponentInChildren<MeshRenderer>().material = boardMats[0];
            }
        }
        else
        {
            Color c = Color.white;
            c.a = alpha;
            boardMats[1].SetColor("_BaseColor", c);
            foreach (var d in boards)
            {
                d.chessboardTrans.GetComponentInChildren<MeshRenderer>().material = boardMats[1];
            }
        }
    }
    /// <summary>
    /// Board 0 is configured with the pawn names at allPawns[2] and allPawns[0], board 1 with
    /// allPawns[1] and allPawns[3]; each board also receives its transform's first child.
    /// </summary>
    public override void InitModel()
    {
        InternationalChessGameManager manager = FindAnyObjectByType<InternationalChessGameManager>();
        boards = new Vertical_4P_InternationalChessBoard[2];
        boards[0] = new Vertical_4P_InternationalChessBoard(0, transform.GetChild(0),
                                                                    transform.GetChild(0).GetChild(0),
                                                                    new InternationalChessGridInitConfig().GetInitConfigs(manager.allPawns[2].pawnName, manager.allPawns[0].pawnName));
        boards[1] = new Vertical_4P_InternationalChessBoard(1, transform.GetChild(1),
                                                                    transform.GetChild(1).GetChild(0),
                                                                    new InternationalChessGridInitConfig().GetInitConfigs(manager.allPawns[1].pawnName, manager.allPawns[3].pawnName));
    }

    /// <summary>
    /// 3D mode puts both boards at the local origin with board 1 rotated -90 degrees about x; flat
    /// mode places them 20 units apart along x, each tilted -40 degrees.
    /// </summary>
    public void Set3DMode(bool is3D)
    {
        if (is3D)
        {
            boards[0].chessboardTrans.localPosition = Vector3.zero;
            boards[0].chessboardTrans.localEulerAngles = Vector3.zero;
            boards[1].chessboardTrans.localPosition = Vector3.zero;
            boards[1].chessboardTrans.localEulerAngles = new Vector3(-90, 0, 0);
        }
        else
        {
            boards[0].chessboardTrans.localPosition = new Vector3(-10, 0, 0);
            boards[0].chessboardTrans.localEulerAngles = new Vector3(-40, 0, 0);
            boards[1].chessboardTrans.localPosition = new Vector3(10, 0, 0);
            boards[1].chessboardTrans.localEulerAngles = new Vector3(-40, 0, 0);
        }
    }


    /// <summary>
    /// The argument keys "0", "1" and so on follow the order in which the values were passed to
    /// SendMessageToRoomPlayer; unrecognized names are ignored.
    /// </summary>
    protected override void ProcessMessage(string message, NetworkParas para)
    {
        switch (message)
        {
            case "SelectChessRPC":
                SelectChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"));
                return;
            case "MoveChessRPC":
                MoveChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2")
                    , para.data.GetInt("3"), para.data.GetInt("4"), para.data.GetInt("5"));
                return;
            case "SwitchPieceRPC":
                SwitchPieceRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"), para.data.GetInt("3"));
                return;
            case "ClearChessRPC":
                ClearChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"));
                return;
            case "SwapPiecePositionRPC":
                SwapPiecePositionRPC(para.data.GetInt("0")
                    , para.data.GetInt("1"), para.data.GetInt("2")
                    , para.data.GetInt("3"), para.data.GetInt("4"));
                return;
        }
    }

    /// <summary>
    /// Compares by reference against the stored boards; -1 means the board is not one of them.
    /// </summary>
    public int BoardIndex(InternationalChessboard b)
    {
        for (int a = 0; a < boards.Length; a++)
        {
            if (boards[a] == b) return a;
        }
        return -1;
    }


    public override void Network_SelectChess(InternationalChessGrid g)
    {
        // Deselection is sent as board -1; SelectChessRPC checks only the board id in that case,
        // so the trailing 0, 0 is ignored.
        if (g == null)
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", -1, 0, 0);
            SelectChessRPC(-1, -1, -1);
            return;
        }
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", BoardIndex(g.ParentBoard as InternationalChessboard), g.coord.x, g.coord.y);
        SelectChessRPC(BoardIndex(g.ParentBoard as InternationalChessboard), g.coord.x, g.coord.y);
    }
    protected void SelectChessRPC(int boardID, int x, int y)
    {
        if (boardID == -1)
        {
            currentSelected = null;
            return;
        }
        currentSelected = boards[boardID][new Vector2Int(x, y)] as InternationalChessGrid;
    }
    /// <summary>
    /// Picks the cell whose WorldPos is closest to worldPos, counting only distances under 1 unit,
    /// and returns null if none is that close. Example: with cells at 0.4 and 0.7 away, the 0.4
    /// cell is returned.
    /// </summary>
    public virtual InternationalChessGrid WorldToGrid(InternationalChessboard b, Vector3 worldPos)
    {
        float minDis = 1;
        Vector2Int coord = new Vector2Int();
        foreach (ChessGridBase grid in b.Grids)
        {
            float distance = Vector3.Distance(grid.WorldPos, worldPos);
            if (distance < minDis)
            {
                coord = grid.coord;
                minDis = distance;
            }
        }
        if (minDis < 1)
        {
            return b[coord] as InternationalChessGrid;
        }
        return null;
    }

    public override void ClearHighlights()
    {
        // Empty arrays destroy the existing highlights and add none.
        SetHighLights(new int[0], new int[0], new int[0]);
    }
    /// <summary>
    /// Each grid is reduced to its board index and coordinate so that both local and index-based
    /// callers end up in the same SetHighLights path.
    /// </summary>
    public override void SetHighlights(List<InternationalChessGrid> others)
    {
        if (others == null)
        {
            SetHighLights(null, null, null);
            return;
        }
        int[] boards = new int[others.Count];
        int[] x = new int[others.Count];
        int[] y = new int[others.Count];
        for (int i = 0; i < others.Count; i++)
        {
            boards[i] = BoardIndex(others[i].ParentBoard as InternationalChessboard);
            x[i] = others[i].coord.x;
            y[i] = others[i].coord.y;
        }
        SetHighLights(boards, x, y);
    }
    /// <summary>
    /// The three arrays are read in parallel by index, so their lengths must match. Every old
    /// highlight is destroyed first, and a null or empty x then leaves no highlights.
    /// </summary>
    public virtual void SetHighLights(int[] boardIDs, int[] x, int[] y)
    {
        foreach (GameObject h in highLights)
        {
            if (h != null) Destroy(h.gameObject);
        }
        highLights.Clear();
        if (x == null || x.Length == 0) return;
        for (int i = 0; i < x.Length; i++)
        {
            // Each highlight is parented to its own board's transform; its local rotation is then
            // reset so it lines up with that board even when the board is tilted.
            Vector3 pos = boards[boardIDs[i]][new Vector2Int(x[i], y[i])].WorldPos;
            GameObject highLight = GameObject.Instantiate(highLightPrefab, pos, Quaternion.identity, boards[boardIDs[i]].chessboardTrans);
            highLight.transform.localEulerAngles = Vector3.zero;
            highLight.transform.localScale = new Vector3(1.1f, 1.35f, 1.92f);
            highLights.Add(highLight);
        }
    }

    /// <summary>
    /// Applies the move locally first and then broadcasts the same six integers, so the sender and
    /// its peers run the identical MoveChessRPC.
    /// </summary>
    public virtual void Network_MoveChess(InternationalChessboard boardFrom, Vector2Int f, InternationalChessboard boardTo, Vector2Int t)
    {
        MoveChessRPC(BoardIndex(boardFrom), f.x, f.y, BoardIndex(boardTo), t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("MoveChessRPC", BoardIndex(boardFrom), f.x, f.y, BoardIndex(boardTo), t.x, t.y);
    }

    /// <summary>
    /// Both cells are swapped within the source board, which is sent as one board index plus two
    /// coordinate pairs.
    /// </summary>
    public virtual void Network_SwapPiecePosition(InternationalChessboard boardFrom, Vector2Int f, InternationalChessboard boardTo, Vector2Int t)
    {
        SwapPiecePositionRPC(BoardIndex(boardFrom), f.x, f.y, t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SwapPiecePositionRPC", BoardIndex(boardFrom), f.x, f.y, t.x, t.y);
    }


    /// <summary>
    /// The piece type is sent as its integer value and cast back to the enum on receipt.
    /// </summary>
    public virtual void Network_SwitchPiece(InternationalChessboard b, Vector2Int coord, InternationalChessPieceType type)
    {
        SwitchPieceRPC(BoardIndex(b), coord.x, coord.y, (int)type);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SwitchPieceRPC", BoardIndex(b), coord.x, coord.y, (int)type);
    }

    public void Network_ClearChess(InternationalChessboard b, Vector2Int t)
    {
        ClearChessRPC(BoardIndex(b), t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("ClearChessRPC", BoardIndex(b), t.x, t.y);
    }

    protected virtual void SwapPiecePositionRPC(int b, int x1, int y1, int x2, int y2)
    {
        boards[b].SwapPiece(new Vector2Int(x1, y1), new Vector2Int(x2, y2));
    }

    protected virtual void SwitchPieceRPC(int b, int x, int y, int t)
    {
        boards[b].SwitchPiece(new Vector2Int(x, y), (InternationalChessPieceType)t);
    }

    public virtual void ClearChessRPC(int b, int x, int y)
    {
        (boards[b][new Vector2Int(x, y)] as InternationalChessGrid).ClearChess();
    }

    /// <summary>
    /// The destination cell is cleared first, so any piece standing there is removed before the
    /// moving piece arrives. The source and destination boards may differ, which lets a piece cross
    /// between boards. Only the destination cell and its board transform are passed to
    /// LastStepMark.
    /// </summary>
    protected virtual void MoveChessRPC(int fromBoard, int fromX, int fromY, int toBoard, int toX, int toY)
    {
        (boards[toBoard][new Vector2Int(toX, toY)] as InternationalChessGrid).ClearChess();
        List<ChessGridBase> gridTo = new List<ChessGridBase>();
        List<Transform> chessboards = new List<Transform>();
        (boards[toBoard][new Vector2Int(toX, toY)] as InternationalChessGrid)
            .ReceiveChess(boards[fromBoard][new Vector2Int(fromX, fromY)] as InternationalChessGrid);
        gridTo.Add(boards[toBoard][new Vector2Int(toX, toY)]);
        chessboards.Add(boards[toBoard].chessboardTrans);
        LastStepMark(gridTo, chessboards);
    }
}
