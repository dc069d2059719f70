/*
 * Manages a ring of looping boards, one per Transform in chessboardTrans, each built from the same
 * start layout. Selections and moves are applied locally and also sent to room players as RPC
 * messages carrying integer arguments, which ProcessMessage replays on the receiving side. A move
 * is applied on every board at the same coordinates, so only coordinates travel over the network.
 * Highlights are created under a board's transform, and Scroll slides all transforms along z and
 * wraps them so the boards read as one endless strip.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoopChineseChessModelManager : ModelManagerBase
{
    public Transform[] chessboardTrans;
    public LoopChineseChessboard[] chessBoards;
    public ChineseChessGrid currentSelected;

    /// <summary>
    /// IsInBoard takes its size from this first board, so it relies on every board sharing one
    /// size.
    /// </summary>
    public LoopChineseChessboard ChessBoard
    {
        get => chessBoards[0];
    }

    #region Focus On Logic
    public float scrollSpeed = 1;
    #endregion

    public override void InitModel()
    {
        base.InitModel();

        // Must run before any lookup, selection or move. parentChess has to be set before the
        // board indexer wraps past a row edge, because wrapping reads it. Each board calls
        // GetConfigs separately.
        chessBoards = new LoopChineseChessboard[chessboardTrans.Length];
        for (int i = 0; i < chessBoards.Length; i++)
        {
            chessBoards[i] = new LoopChineseChessboard(chessboardTrans[i], GetConfigs());
            chessBoards[i].parentChess = this;
        }
    }

    protected virtual Dictionary<Vector2Int, (string, ChinesePieceType)> GetConfigs()
    {
        return new LoopChineseChessInitConfig().GetInitConfigs("黑方", "红方");
    }

    #region Network Logic
    /// <summary>
    /// Arguments arrive under the keys "0" to "3" in the order the sender passed them.
    /// </summary>
    protected override void ProcessMessage(string message, NetworkParas para)
    {
        switch (message)
        {
            case "SelectChessRPC":
                SelectChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"));
                break;
            case "MoveChessRPC":
                MoveChessRPC(para.data.GetInt("0"), para.data.GetInt("1"), para.data.GetInt("2"), para.data.GetInt("3"));
                break;
        }
    }

    /// <summary>
    /// A null grid is sent as board -1, which clears the selection on every client. The board index
    /// is found by reference and stays 0 if no board matches.
    /// </summary>
    public void Network_SelectChess(ChineseChessGrid g)
    {
        if (g == null)
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", -1, 0, 0);
            SelectChessRPC(-1, 0, 0);
            return;
        }
        int board = 0;
        for (int i = 0; i < chessBoards.Length; i++)
        {
            if (chessBoards[i] == g.ParentBoard)
            {
                board = i;
                break;
            }
        }
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", board, g.coord.x, g.coord.y);
        SelectChessRPC(board, g.coord.x, g.coord.y);
    }

    private void SelectChessRPC(int board, int x, int y)
    {
        if (board == -1)
        {
            currentSelected = null;
            return;
        }
        // Data from the network is bounds-checked before it indexes the array or the grid, and an
        // out-of-range message is ignored.
        if (board < 0 || board >= chessBoards.Length || !IsInBoard(x, y))
            return;
        currentSelected = chessBoards[board][new(x, y)] as ChineseChessGrid;
    }

    private bool IsInBoard(int x, int y)
    {
        Vector2Int size = ChessBoard.Size;
        return x >= 0 && x < size.x && y >= 0 && y < size.y;
    }

    #endregion

    /// <summary>
    /// The offset from each board's transform is divided by the cell size and rounded, with world z
    /// mapped to row y. For example, a board at the origin and a point at (3.4, 0, 7.6) give x = 3
    /// and y = 8. Boards are tried in array order and the first one in range wins; null means no
    /// board covers the point.
    /// </summary>
    public ChineseChessGrid WorldToGrid(Vector3 worldPos)
    {
        //尝试拿出Chess棋盘
        foreach (var b in chessBoards)
        {
            Vector3 posFromBottomLeft = worldPos - b.chessboardTrans.position;
            int x = Mathf.RoundToInt(posFromBottomLeft.x / b.GridWorldSize.x);
            int y = Mathf.RoundToInt(posFromBottomLeft.z / b.GridWorldSize.y);
            if (x >= 0 && x < b.Size.x && y >= 0 && y < b.Size.y)
            {
                return b[new Vector2Int(x, y)] as ChineseChessGrid;
            }
        }
        return null;
    }

    /// <summary>
    /// An unknown board yields 0, the same as the first board.
    /// </summary>
    public int GetBoardID(LoopChineseChessboard b)
    {
        for (int i = 0; i < chessBoards.Length; i++)
        {
            if (chessBoards[i] == b)
                return i;
        }
        return 0;
    }

    public int GetBoardID(ChineseChessGrid g)
    {
        for (int i = 0; i < chessBoards.Length; i++)
        {
            if (chessBoards[i] == g.ParentBoard)
                return i;
        }
        return 0;
    }

    #region Highlights Control
    /// <summary>
    /// Holds every highlight created by SetHighLights, so the next call can destroy them before
    /// adding new ones.
    /// </summary>
    private List<GameObject> highLights = new();
    public void ClearHighlights()
    {
        SetHighLights(new int[0], new int[0], new int[0]);
    }
    public void SetHighlights(List<ChineseChessGrid> others)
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
            boards[i] = GetBoardID(others[i]);
            x[i] = others[i].coord.x;
            y[i] = others[i].coord.y;
        }
        SetHighLights(boards, x, y);
    }

    /// <summary>
    /// The three arrays are parallel: index i of each describes one cell. The old highlights are
    /// always removed first.
    /// </summary>
    public void SetHighLights(int[] boards, int[] x, int[] y)
    {
        //先全部消去
        foreach (var h in highLights)
        {
            if (h != null)
                Destroy(h.gameObject);
        }
        highLights.Clear();

        // Null or empty input only clears.
        if (boards == null || boards.Length == 0) return;


        for (int i = 0; i < boards.Length; i++)
        {
            Vector3 pos = chessBoards[boards[i]][new(x[i], y[i])].WorldPos;

            var h = Instantiate(highLightPrefab, pos, Quaternion.identity, chessBoards[boards[i]].chessboardTrans);
            highLights.Add(h);
        }

    }
    #endregion

    #region FocusOn Model
    private void Update()
    {
    }


    #endregion

    #region Normal Chess
    /// <summary>
    /// Applies the move locally first and then broadcasts it. Board indices are not sent because
    /// MoveChessRPC applies the move to every board.
    /// </summary>
    public void Network_MoveChess(Vector2Int f, Vector2Int t)
    {
        MoveChessRPC(f.x, f.y, t.x, t.y);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("MoveChessRPC", f.x, f.y, t.x, t.y);
    }

    private void MoveChessRPC(int fromX, int fromY, int toX, int toY)
    {
        if (!IsInBoard(fromX, fromY) || !IsInBoard(toX, toY))
            return;
        //先把两边都restore Grid
        foreach (var b in chessBoards)
        {
            (b[new(toX, toY)] as ChineseChessGrid).ClearChess();
        }

        // Collects the destination grid of each board together with that board's transform, and
        // hands both lists to LastStepMark.
        List<ChessGridBase> mark = new();
        List<Transform> markBoard = new();
        foreach (var b in chessBoards)
        {
            (b[new(toX, toY)] as ChineseChessGrid).ReceiveChess(
                (b[new(fromX, fromY)] as ChineseChessGrid)
            );

            mark.Add(b[new(toX, toY)]);
            markBoard.Add(b.chessboardTrans);
        }
        LastStepMark(mark, markBoard);
    }

    /// <summary>
    /// Each transform moves by scrollSpeed × dir × Time.deltaTime along z. For example, z = -22.5
    /// becomes 31.5 after the wrap.
    /// </summary>
    public void Scroll(int dir)
    {
        foreach (var t in chessboardTrans)
        {
            t.transform.position += scrollSpeed * dir * Vector3.forward * Time.deltaTime;
            if (t.transform.position.z < -22)
            {
                // The jump is 3 × 18 = 54 world units, three board lengths of 18 one-unit rows. It
                // does not follow chessboardTrans.Length. The band -22..32 is one jump wide, so a
                // board that wraps stays inside it.
                t.transform.position += 3 * new Vector3(0, 0, 18);
            }
            if (t.transform.position.z > 32)
            {
                // This is the mirror wrap for boards pushed past the upper bound.
                t.transform.position -= 3 * new Vector3(0, 0, 18);
            }
        }
    }
    #endregion
}
