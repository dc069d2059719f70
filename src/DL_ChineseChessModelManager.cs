/*
 * Holds the board and the current selection, and carries the networked actions.
 * Network_SelectChess and Network_MoveChess both apply the action locally and send the same
 * coordinates to the room players. ProcessMessage turns received messages back into SelectChessRPC
 * and MoveChessRPC calls, so each client applies the same step. Highlights are objects placed over
 * grids, and they are destroyed at the start of the next highlight call.
 */
using System.Collections.Generic;
using UnityEngine;

public class DL_ChineseChessModelManager : ModelManagerBase
{
    /// <summary>
    /// Builds a new list, cast to the stacked grid type, on every access.
    /// </summary>
    public List<DL_ChineseChessGrid> AllGrids => board.Grids.ConvertAll(v => v as DL_ChineseChessGrid);

    public DL_ChineseChessBoard board;
    public ChineseChessGrid currentSelected;
    protected List<GameObject> highLights = new List<GameObject>();
    public override void InitModel()
    {
        var manager = FindAnyObjectByType<DL_ChineseChessGameManager>();
        // The board uses the first child and its first child as transforms. The starting layout is
        // built from the names of the first two pawns, so at least two pawns are required.
        board = new DL_ChineseChessBoard(transform.GetChild(0), transform.GetChild(0).GetChild(0), new ChineseChessInitConfig().GetInitConfigs(manager.allPawns[0].pawnName, manager.allPawns[1].pawnName));
    }
    protected override void ProcessMessage(string message, NetworkParas para)
    {
        switch (message)
        {
            // Arguments are read by keys "0", "1" and so on, in the order they were sent.
            case "SelectChessRPC":
                SelectChessRPC(para.data.GetInt("0"), para.data.GetInt("1"));
                break;
            case "MoveChessRPC":
                MoveChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"), para.data.GetInt("3"), para.data.GetBool("4"));
                break;
        }
    }

    public void Network_SelectChess(ChineseChessGrid g)
    {
        // The pair (-1, -1) means no selection, and SelectChessRPC checks only x.
        if (g == null)
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", -1, -1);
            SelectChessRPC(-1, -1);
        }
        else
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", g.coord.x, g.coord.y);
            SelectChessRPC(g.coord.x, g.coord.y);
        }
    }
    protected void SelectChessRPC(int x, int y)
    {
        if (x == -1) currentSelected = null;
        else currentSelected = board[new Vector2Int(x, y)] as ChineseChessGrid;
    }

    /// <summary>
    /// Picks the grid whose centre is nearest and strictly closer than 2 units. For example, a
    /// click 1.2 from one grid and 0.8 from another picks the second. When no grid is that close,
    /// it returns null rather than the default (0,0).
    /// </summary>
    public virtual ChineseChessGrid WorldToGrid(Vector3 worldPos)
    {
        float distance = 2;
        Vector2Int res = default;

        foreach (var grid in board.Grids)
        {
            var d = Vector3.Distance(grid.WorldPos, worldPos);
            if (d < distance)
            {
                res = grid.coord;
                distance = d;
            }
        }
        return distance < 2 ? (board[res] as ChineseChessGrid) : null;
    }


    public void ClearHighlights()
    {
        // Empty arrays destroy the existing highlights and create none. SetHighlights(null) has
        // the same effect.
        SetHighLights(new int[0], new int[0]);
    }
    public void SetHighlights(List<ChineseChessGrid> others)
    {
        if (others == null)
        {
            SetHighLights(null, null);
            return;
        }
        int[] x = new int[others.Count];
        int[] y = new int[others.Count];
        for (int i = 0; i < others.Count; i++)
        {
            x[i] = others[i].coord.x;
            y[i] = others[i].coord.y;
        }
        SetHighLights(x, y);
    }
    public virtual void SetHighLights(int[] x, int[] y)
    {
        foreach (var item in highLights)
        {
            if (item != null)
                Destroy(item.gameObject);
        }
        highLights.Clear();
        if (x == null || x.Length == 0) return;
        for (int i = 0; i < x.Length; i++)
        {
            // Each highlight sits 0.05 above its grid, has its local rotation reset to match the
            // board, and is scaled by 2.5.
            var worldPosition = board[new Vector2Int(x[i], y[i])].WorldPos + Vector3.up * .05f;
            GameObject currentlight = Instantiate(highLightPrefab, worldPosition, Quaternion.identity, board.chessboardTrans);
            currentlight.transform.localEulerAngles = new Vector3();
            currentlight.transform.localScale = Vector3.one * 2.5f;
            highLights.Add(currentlight);
        }
    }

    public virtual void Network_MoveChess(Vector2Int f, Vector2Int t, bool eat)
    {
        MoveChessRPC(f.x, f.y, t.x, t.y, eat);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("MoveChessRPC", f.x, f.y, t.x, t.y, eat);
    }
    /// <summary>
    /// Incoming moves are checked again, and a bad one is dropped without notice: both grids must
    /// exist, the source must be occupied, the target must be moveable, and an eat needs an
    /// occupant. A capture pops the top piece and then stacks the mover, so capturing on a two-high
    /// stack leaves the mover as the second layer.
    /// </summary>
    protected virtual void MoveChessRPC(int fromX, int fromY, int toX, int toY, bool eat)
    {
        DL_ChineseChessGrid fromGrid = board[new Vector2Int(fromX, fromY)] as DL_ChineseChessGrid;
        DL_ChineseChessGrid toGrid = board[new Vector2Int(toX, toY)] as DL_ChineseChessGrid;
        if (fromGrid == null || toGrid == null || fromGrid.Piece == null) return;
        if (!(fromGrid.Piece as DL_ChineseChessPieceBase).GetMoveable().Contains(toGrid)) return;
        if (eat && toGrid.Piece == null) return;
        if (eat) toGrid.ClearTopChess();
        toGrid.ReceiveChess(fromGrid);
        LastStepMarkSingle(board[new Vector2Int(toX, toY)], board.chessboardTrans);
    }
}
