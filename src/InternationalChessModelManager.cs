/*
 * Owns the board model and keeps it in step between players in a room. Each public Network_ method
 * applies a change through its matching protected RPC method and sends the same message name with
 * integer arguments through ChessMessageManager. On the receiving side, ProcessMessage reads those
 * integers back, drops any that fall off the board, and calls the same RPC method, so both boards
 * run the same steps. Selection and highlight markers are local state on this component, and
 * InitModel must have created the board before any other member is used.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InternationalChessModelManager : ModelManagerBase
{
    /// <summary>
    /// Built in InitModel; every RPC method and query below reads or changes this board.
    /// </summary>
    public InternationalChessboard board;

    /// <summary>
    /// Null means nothing is selected; it is changed only by SelectChessRPC.
    /// </summary>
    public InternationalChessGrid currentSelected;

    //获取格子
    public virtual List<InternationalChessGrid> AllGrids
    {
        get
        {
            // A new list is built on each read; any grid that is not an InternationalChessGrid
            // appears as null in it.
            return board.Grids.Select(v => v as InternationalChessGrid).ToList();
        }
    }

    public override void InitModel()
    {
        base.InitModel();

        // The board is built from the first child transform and that child's first child, and is
        // seeded with the starting layout using the default side names.
        board = new InternationalChessboard(transform.GetChild(0), transform.GetChild(0).GetChild(0), new InternationalChessGridInitConfig().GetInitConfigs());
    }

    /// <summary>
    /// Payload keys "0", "1", ... hold the integers in the order they were passed to
    /// SendMessageToRoomPlayer; a message whose coordinates fall outside the board is ignored.
    /// </summary>
    protected override void ProcessMessage(string message, NetworkParas para)
    {
        switch (message)
        {
            case "SelectChessRPC":
                {
                    int x = para.data.GetInt("0");
                    int y = para.data.GetInt("1");
                    // x == -1 is the deselect signal sent by Network_SelectChess(null), so it
                    // skips the bounds check that would otherwise reject it.
                    if (x == -1 || IsOnBoard(x, y))
                        SelectChessRPC(x, y);
                }
                break;
            case "MoveChessRPC":
                {
                    int fromX = para.data.GetInt("0");
                    int fromY = para.data.GetInt("1");
                    int toX = para.data.GetInt("2");
                    int toY = para.data.GetInt("3");
                    if (IsOnBoard(fromX, fromY) && IsOnBoard(toX, toY))
                        MoveChessRPC(fromX, fromY, toX, toY);
                }
                break;
            case "ClearChessRPC":
                {
                    int x = para.data.GetInt("0");
                    int y = para.data.GetInt("1");
                    if (IsOnBoard(x, y))
                        ClearChessRPC(x, y);
                }
                break;
            case "SwapPiecePositionRPC":
                {
                    int x1 = para.data.GetInt("0");
                    int y1 = para.data.GetInt("1");
                    int x2 = para.data.GetInt("2");
                    int y2 = para.data.GetInt("3");
                    if (IsOnBoard(x1, y1) && IsOnBoard(x2, y2))
                        SwapPiecePositionRPC(x1, y1, x2, y2);
                }
                break;
            // Only the target grid is bounds-checked here; the third value is the piece type sent
            // as its int enum value.
            case "SwitchPieceRPC":
                if (IsOnBoard(para.data.GetInt("0"), para.data.GetInt("1")))
                    SwitchPieceRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"));
                break;
        }
    }

    private bool IsOnBoard(int x, int y)
    {
        // Valid coordinates run from 0 to Size - 1 on each axis; on an 8x8 board, (8, 0) or (3,
        // -1) returns false.
        return x >= 0 && y >= 0 && x < board.Size.x && y < board.Size.y;
    }

    /// <summary>
    /// 选择棋子
    /// </summary>
    /// <param name="g"></param>
    public virtual void Network_SelectChess(InternationalChessGrid g)
    {
        // A null grid means deselect: -1, -1 is sent and applied so the remote side clears its
        // selection too.
        if (g == null)
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", -1, -1);
            SelectChessRPC(-1, -1);
            return;
        }

        ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", g.coord.x, g.coord.y);

        SelectChessRPC(g.coord.x, g.coord.y);
    }
    protected virtual void SelectChessRPC(int x, int y)
    {
        if (x == -1)
        {
            currentSelected = null;
            return;
        }

        currentSelected = board[new Vector2Int(x, y)] as InternationalChessGrid;
    }

    /// <summary>
    /// 世界坐标转换为格子
    /// </summary>
    public virtual InternationalChessGrid WorldToGrid(Vector3 worldPos)
    {
        // Only grids closer than 1 unit are candidates, and the closest wins; with grids at
        // distances 0.3 and 0.6 the 0.3 grid is returned, while if every grid is 1 or more away
        // the result is null.
        float minDis = 1f;
        Vector2Int coord = new Vector2Int();
        foreach (ChessGridBase g in board.Grids)
        {
            float dis = Vector3.Distance(g.WorldPos, worldPos);

            if (dis < minDis)
            {
                coord = g.coord;
                minDis = dis;
            }
        }

        if (minDis < 1f)
        {
            return board[coord] as InternationalChessGrid;
        }

        return null;
    }

    /// <summary>
    /// Marker objects currently shown; each SetHighLights call destroys them and replaces the list.
    /// </summary>
    protected List<GameObject> highLights = new List<GameObject>();
    public virtual void ClearHighlights()
    {
        // Empty arrays reach the early return right after the old markers are destroyed, so this
        // only clears.
        SetHighLights(new int[] { }, new int[] { });
    }

    /// <summary>
    /// 高光
    /// </summary>
    /// <param name="others"></param>
    public virtual void SetHighlights(List<InternationalChessGrid> others)
    {
        // A null list also just removes the current markers.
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
        // Old markers are destroyed first, so each call replaces the shown set rather than adding
        // to it.
        for (int i = 0; i < highLights.Count; i++)
        {
            var h = highLights[i];
            if (h != null)
                GameObject.Destroy(h.gameObject);
        }
        highLights.Clear();

        // Each x[i] pairs with y[i], and only x.Length decides how many markers are made.
        if (x == null || x.Length == 0)
        {
            return;
        }

        for (int i = 0; i < x.Length; i++)
        {
            Vector3 pos = board[new Vector2Int(x[i], y[i])].WorldPos;
            // Markers are parented to the board transform, and their local rotation is zeroed so
            // they take the board's orientation.
            var go = GameObject.Instantiate(highLightPrefab, pos, Quaternion.identity, board.chessboardTrans);
            go.transform.localEulerAngles = Vector3.zero;
            highLights.Add(go);
        }
    }

    /// <summary>
    /// 移动棋子
    /// </summary>
    public virtual void Network_MoveChess(Vector2Int f, Vector2Int t)
    {
        // The move is applied locally before the message goes out; swap, switch and clear below
        // follow the same order.
        MoveChessRPC(f.x, f.y, t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("MoveChessRPC", f.x, f.y, t.x, t.y);
    }

    public virtual void Network_SwapPiecePosition(Vector2Int a,Vector2Int b)
    {
        SwapPiecePositionRPC(a.x, a.y, b.x, b.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SwapPiecePositionRPC", a.x, a.y, b.x, b.y);
    }

    public virtual void Network_SwitchPiece(Vector2Int coord, InternationalChessPieceType type)
    {
        SwitchPieceRPC(coord.x, coord.y, (int)type);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SwitchPieceRPC", coord.x, coord.y, (int)type);
    }
    /// <summary>
    /// 清除棋子
    /// </summary>
    /// <param name="t"></param>
    public virtual void Network_ClearChess(Vector2Int t)
    {
        ClearChessRPC(t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("ClearChessRPC", t.x, t.y);
    }

    protected virtual void SwapPiecePositionRPC(int x1,int y1,int x2,int y2)
    {
        board.SwapPiece(new Vector2Int(x1, y1), new Vector2Int(x2, y2));
    }

    protected virtual void SwitchPieceRPC(int x,int y,int t)
    {
        board.SwitchPiece(new Vector2Int(x, y), (InternationalChessPieceType)t);
    }


    /// <summary>
    /// The grid is cast with as, so the coordinate must hold an InternationalChessGrid.
    /// </summary>
    protected virtual void ClearChessRPC(int x, int y)
    {
       (board[new Vector2Int(x, y)] as InternationalChessGrid).ClearChess();
    }

    /// <summary>
    /// Any piece on the target is cleared first so that a capture removes it; the target then takes
    /// the piece from the source, and the target grid with the board transform is passed to
    /// LastStepMark.
    /// </summary>
    protected virtual void MoveChessRPC(int fromX, int fromY, int toX, int toY)
    {
        (board[new Vector2Int(toX, toY)] as InternationalChessGrid).ClearChess();

        List<ChessGridBase> stepGrid = new List<ChessGridBase>();
        List<Transform> stepParent = new List<Transform>();
        (board[new Vector2Int(toX, toY)] as InternationalChessGrid).ReceiveChess(board[new Vector2Int(fromX, fromY)] as InternationalChessGrid);
        stepGrid.Add(board[new Vector2Int(toX, toY)]);
        stepParent.Add(board.chessboardTrans);
        LastStepMark(stepGrid, stepParent);
    }

}
