/*
 * Holds the two chessboards, builds them from the scene, and keeps selection, highlights and piece
 * moves in step across the room. InitModel must run first, because every other method addresses a
 * board by its index in boards. Each Network_ method applies its change here through the matching
 * RPC method and sends the same message to the other room players. The message carries the board
 * index and coordinates as plain ints, and ProcessMessage unpacks them by keys "0" to "5" and
 * calls the same RPC methods.
 */
using Miscs;
using PluginUtilities;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using Unity.VisualScripting.FullSerializer;
using UnityEngine;


public class V4P_ChineseChessModelManager : ModelManagerBase
{
    public V4P_ChineseChessBoard[] boards;
    public ChineseChessGrid currentSelected;
    public Material[] boardMats;
    /// <summary>
    /// Builds a new list on each read, with board 0's grids first and then board 1's. A grid that
    /// is not a ChineseChessGrid becomes a null entry through the as cast.
    /// </summary>
    public List<ChineseChessGrid> AllGrids
    {
        get
        {
            List<ChineseChessGrid> all = new List<ChineseChessGrid>();
            foreach (var item in boards)
            {
                all.AddRange(item.Grids.Select((d => d as ChineseChessGrid)));
            }
            return all;
        }
    }
    /// <summary>
    /// Highlight objects now shown; SetHighLights destroys and replaces all of them on each call.
    /// </summary>
    protected List<GameObject> highLights = new List<GameObject>();
    public override void InitModel()
    {
        var manager = FindAnyObjectByType<V4P_ChineseChessGameManager>();
        boards = new V4P_ChineseChessBoard[2];
        // Board 0 pairs pawns 0 and 2, and board 1 pairs pawns 3 and 1. So manager.allPawns needs
        // at least four entries, and this object needs two children, each with a child of its own.
        boards[0] = new V4P_ChineseChessBoard(0, transform.GetChild(0), transform.GetChild(0).GetChild(0),
            new ChineseChessInitConfig().GetInitConfigs(manager.allPawns[0].pawnName,manager.allPawns[2].pawnName));
        boards[1] = new V4P_ChineseChessBoard(1, transform.GetChild(1), transform.GetChild(1).GetChild(0),
            new ChineseChessInitConfig().GetInitConfigs(manager.allPawns[3].pawnName,manager.allPawns[1].pawnName));
    }
    public void Set3DMode(bool is3D)
    {
        // 3D lays board 0 flat at the parent's origin and turns board 1 by -90 degrees about x, so
        // the two stand at right angles. 2D puts them side by side at x = -13 and 13, both tilted
        // by -40 degrees.
        if (is3D)
        {
            boards[0].chessboardTrans.localPosition = Vector3.zero;
            boards[0].chessboardTrans.localEulerAngles = Vector3.zero;
            boards[1].chessboardTrans.localPosition = Vector3.zero;
            boards[1].chessboardTrans.localEulerAngles = new Vector3(-90, 0, 0);
        }
        else
        {
            boards[0].chessboardTrans.localPosition = new Vector3(-13, 0, 0);
            boards[0].chessboardTrans.localEulerAngles = new Vector3(-40, 0, 0);
            boards[1].chessboardTrans.localPosition = new Vector3(13, 0, 0);
            boards[1].chessboardTrans.localEulerAngles = new Vector3(-40, 0, 0);
        }
    }
    protected override void ProcessMessage(string message, NetworkParas para)
    {
        switch (message)
        {
            case "SelectChessRPC":
                SelectChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"));
                break;
            case "MoveChessRPC":
                MoveChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"), para.data.GetInt("3"), para.data.GetInt("4"), para.data.GetInt("5"));
                break;
            case "ClearChessRPC":
                ClearChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"));
                break;
        }
    }
    public void AlphaChange(float alpha)
    {
        // Above 0.9, both boards get boardMats[0]. At 0.9 or below they share boardMats[1], with
        // its _BaseColor set to white at the given alpha; for example, 0.5 gives alpha 0.5. The
        // color is set on the material, so every renderer using it changes.
        if (alpha > 0.9f)
        {
            foreach (var item in boards)
            {
                item.chessboardTrans.GetComponentInChildren<MeshRenderer>().material = boardMats[0];
            }
        }
        else
        {
            var color = Color.white;
            color.a = alpha;
            boardMats[1].SetColor("_BaseColor", color);
            foreach (var item in boards)
            {
                item.chessboardTrans.GetComponentInChildren<MeshRenderer>().material = boardMats[1];
            }
        }

    }
    /// <summary>
    /// Matches by reference. It returns -1 for a board not held here; FindGrid rejects -1, and
    /// SelectChessRPC reads it as clearing the selection.
    /// </summary>
    public int BoardIndex(ChineseChessboard b)
    {
        for (int i = 0; i < boards.Length; i++)
        {
            if (boards[i] == b) return i;
        }
        return -1;
    }
    public void Network_SelectChess(ChineseChessGrid g)
    {
        if (g == null)
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", -1, 0, 0);
            SelectChessRPC(-1, -1, -1);
        }
        else
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", BoardIndex(g.ParentBoard as ChineseChessboard), g.coord.x, g.coord.y);
            SelectChessRPC(BoardIndex(g.ParentBoard as ChineseChessboard), g.coord.x, g.coord.y);
        }
    }
    protected void SelectChessRPC(int board, int x, int y)
    {
        if (board == -1)
        {
            currentSelected = null;
            return;
        }
        var grid = FindGrid(board, x, y);
        // An unknown board or coordinate leaves the current selection as it was.
        if (grid == null) return;
        currentSelected = grid;
    }
    private ChineseChessGrid FindGrid(int board, int x, int y)
    {
        if (boards == null || board < 0 || board >= boards.Length || boards[board] == null) return null;
        var coord = new Vector2Int(x, y);
        // The coordinate is looked up among the board's grids before the indexer is used, so a
        // coordinate with no grid returns null.
        if (!boards[board].Grids.Any(g => g != null && g.coord == coord)) return null;
        return boards[board][coord] as ChineseChessGrid;
    }
    public virtual ChineseChessGrid WorldToGrid(ChineseChessboard b, Vector3 worldPos)
    {
        // Keeps the grid whose WorldPos is nearest, counting only grids closer than 1 unit. For
        // example, grids 0.4 and 0.7 away give the 0.4 one, and if none is under 1 the result is
        // null.
        float dis = 1;
        var local = new Vector2Int();
        foreach (var item in b.Grids)
        {
            var d = Vector3.Distance(item.WorldPos, worldPos);
            if (d < dis)
            {
                local = item.coord;
                dis = d;
            }
        }
        return dis < 1 ? b[local] as ChineseChessGrid : null;
    }
    public void ClearHighlights()
    {
        // Empty arrays here and nulls from SetHighlights(null) both remove all highlights without
        // making new ones.
        SetHighLights(new int[0], new int[0], new int[0]);
    }
    public void SetHighlights(List<ChineseChessGrid> others)
    {
        if (others == null)
        {
            SetHighLights(null, null, null);
            return;
        }
        var boardIndex = new int[others.Count];
        var x = new int[others.Count];
        var y = new int[others.Count];
        for (int i = 0; i < others.Count; i++)
        {
            // The three arrays are parallel: entry i holds the board index, x and y of others[i].
            boardIndex[i] = BoardIndex(others[i].ParentBoard as ChineseChessboard);
            x[i] = others[i].coord.x;
            y[i] = others[i].coord.y;
        }
        SetHighLights(boardIndex, x, y);
    }
    public virtual void SetHighLights(int[] board, int[] x, int[] y)
    {
        foreach (var item in highLights)
        {
            if (item != null)
                Destroy(item.gameObject);
        }
        highLights.Clear();
        // Old highlights are destroyed before this check, so an empty or null x only clears them.
        // board and y must be at least as long as x.
        if (x == null || x.Length == 0) return;
        for (int i = 0; i < x.Length; i++)
        {
            var pos = boards[board[i]][new Vector2Int(x[i], y[i])].WorldPos;
            var h = Instantiate(highLightPrefab, pos, Quaternion.identity, boards[board[i]].chessboardTrans);
            // Parented to the board's transform with zero local rotation, so the marker lies in
            // the board's plane, scaled to 0.9.
            h.transform.localEulerAngles = Vector3.zero;
            h.transform.localScale = Vector3.one * 0.9f;
            highLights.Add(h);
        }
    }
    public virtual void Network_MoveChess(ChineseChessboard boardFrom, Vector2Int f, ChineseChessboard boardTo, Vector2Int t)
    {
        MoveChessRPC(BoardIndex(boardFrom), f.x, f.y, BoardIndex(boardTo), t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("MoveChessRPC", BoardIndex(boardFrom), f.x, f.y, BoardIndex(boardTo), t.x, t.y);
    }
    public void Network_ClearChess(ChineseChessboard b, Vector2Int t)
    {
        ClearChessRPC(BoardIndex(b), t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("ClearChessRPC", BoardIndex(b), t.x, t.y);
    }
    public virtual void ClearChessRPC(int b, int x, int y)
    {
        var grid = FindGrid(b, x, y);
        if (grid == null) return;
        grid.ClearChess();
    }
    protected virtual void MoveChessRPC(int fromBoard, int fromX, int fromY, int toBoard, int toX, int toY)
    {
        // Both ends must name existing grids, or the move is dropped. ClearChess runs on the
        // destination before ReceiveChess is given the source grid. The destination grid and its
        // board transform then go to LastStepMark.
        if (FindGrid(fromBoard, fromX, fromY) == null || FindGrid(toBoard, toX, toY) == null) return;
        (boards[toBoard][new Vector2Int(toX, toY)] as ChineseChessGrid)
            .ClearChess();
        List<ChessGridBase> markGrids = new();
        List<Transform> markBoards = new();
        (boards[toBoard][new Vector2Int(toX, toY)] as ChineseChessGrid)
            .ReceiveChess(boards[fromBoard][new Vector2Int(fromX, fromY)] as ChineseChessGrid);

        markGrids.Add(boards[toBoard][new Vector2Int(toX, toY)]);
        markBoards.Add(boards[toBoard].chessboardTrans);
        LastStepMark(markGrids,markBoards);
    }
}
