/*
 * Keeps several identical copies of one board, one per transform in chessboardTrans, and plays
 * every change on all of them. Moves, captures, swaps, piece switches and the last-move mark are
 * applied at the same coordinates on each board. Selection and highlights name a single grid by
 * board index plus coordinates, so they travel as plain integers over the network. Base game code
 * sees only the first board through board, and Scroll slides all boards along z, wrapping them so
 * they form an endless strip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Loop_InternationalChessModelManager : InternationalChessModelManager
{
    /// <summary>
    /// World units per second along z, multiplied by the direction given to Scroll.
    /// </summary>
    public float scrollSpeed = 1;

    public Transform[] chessboardTrans;
    /// <summary>
    /// Parallel to chessboardTrans: entry i is built on transform i.
    /// </summary>
    public Loop_InternationalChessboard[] chessBoards;

    public override void InitModel()
    {
        this.chessBoards = new Loop_InternationalChessboard[chessboardTrans.Length];
        for (int i = 0; i < chessBoards.Length; i++)
        {
            chessBoards[i] = new Loop_InternationalChessboard(chessboardTrans[i], GetConfigs());
            // The board indexer uses this link to reach neighboring boards whenever a lookup
            // crosses a board edge.
            chessBoards[i].parentChess = this;
        }
        // CheckWangDanger and the replay snapshots work on this first board only.
        this.board = this.chessBoards[0];
    }

    protected virtual Dictionary<Vector2Int, (string, InternationalChessPieceType)> GetConfigs()
    {
        return new Loop_InternationalChessGridInitConfig().GetInitConfigs("白方", "黑方");
    }


    /// <summary>
    /// Arguments arrive under keys "0", "1", ... in the order they were sent.
    /// </summary>
    protected override void ProcessMessage(string message, NetworkParas para)
    {
        switch (message)
        {
            case "SelectChessRPC":
                SelectChessRPC(
                    para.data.GetInt("0"),
                    para.data.GetInt("1"),
                    para.data.GetInt("2")
                    );
                break;
            case "MoveChessRPC":
                MoveChessRPC(
                   para.data.GetInt("0"),
                   para.data.GetInt("1"),
                   para.data.GetInt("2"),
                   para.data.GetInt("3")
                   );
                break;
            default:
                base.ProcessMessage(message, para);
                break;
        }
    }


    public override void Network_SelectChess(InternationalChessGrid g)
    {
        if (g == null)
        {
            // A board index of -1 means no selection; the message is sent to others and also
            // applied locally.
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", new object[3] { -1, 0, 0 });

            SelectChessRPC(-1, 0, 0);
            return;
        }
        // Falls back to board 0 when the grid's board is not in chessBoards.
        int boardID = 0;
        for (int i = 0; i < chessBoards.Length; i++)
        {
            if (chessBoards[i] == g.ParentBoard)
            {
                boardID = i;
                break;
            }
        }
        {
            ChessMessageManager.Instance.SendMessageToRoomPlayer("SelectChessRPC", new object[3] { boardID, g.coord.x, g.coord.y });
            SelectChessRPC(boardID, g.coord.x, g.coord.y);
        }
    }

    void SelectChessRPC(int boardID, int x, int y)
    {
        if (boardID == -1)
        {
            currentSelected = null;
            return;
        }
        currentSelected = chessBoards[boardID][new Vector2Int(x, y)] as InternationalChessGrid;
    }

    public override InternationalChessGrid WorldToGrid(Vector3 worldPos)
    {
        foreach (var b in chessBoards)
        {
            Vector3 offset = worldPos - b.origin.position;
            // Columns run along world x and rows along world z; for example, a point 3.4 units
            // past the origin in z rounds to row 3. The first board that contains the point wins,
            // and null means none does.
            int x = Mathf.RoundToInt(offset.x / (b.GridWorldSize.x));
            int y = Mathf.RoundToInt(offset.z / (b.GridWorldSize.y));

            // 边界检查
            if (x < 0 || x >= b.Size.x || y < 0 || y >= b.Size.y)
                continue;

            return b[new Vector2Int(x, y)] as InternationalChessGrid;
        }
        return null;
    }

    public int GetBoardID(Loop_InternationalChessboard b)
    {
        for (int i = 0; i < chessBoards.Length; i++)
        {
            if (chessBoards[i] == b)
            {
                return i;
            }
        }
        // A board that is not found also returns 0, which cannot be told apart from the first
        // board.
        return 0;
    }

    public int GetBoardID(InternationalChessGrid g)
    {
        for (int i = 0; i < chessBoards.Length; i++)
        {
            if (chessBoards[i] == g.ParentBoard)
            {
                return i;
            }
        }
        return 0;
    }

    public override void ClearHighlights()
    {
        // Empty arrays destroy the current highlights and create none; a null list passed to
        // SetHighlights does the same.
        SetHighLights(new int[] { }, new int[] { }, new int[] { });
    }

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
            boards[i] = GetBoardID(others[i]);
            x[i] = others[i].coord.x;
            y[i] = others[i].coord.y;
        }
        SetHighLights(boards, x, y);
    }

    public void SetHighLights(int[] boards, int[] x, int[] y)
    {
        // boards, x and y are parallel arrays, and the old highlights are destroyed before any new
        // ones are made.
        foreach (var obj in highLights)
        {
            if (obj != null)
            {
                Destroy(obj.gameObject);
            }
        }
        highLights.Clear();
        if (boards == null || boards.Length == 0)
        {
            return;
        }
        for (int i = 0; i < boards.Length; i++)
        {
            Vector3 worldPos = (chessBoards[boards[i]][new Vector2Int(x[i], y[i])]).WorldPos + new Vector3(0, 0, -0.2f);
            // Parented to that board's transform so the marker moves with the board when it
            // scrolls.
            GameObject highLight = Instantiate(highLightPrefab, worldPos, Quaternion.identity, chessBoards[boards[i]].chessboardTrans);
            highLight.transform.localScale = new Vector3(0.9f, 1.1f, 0.9f);
            highLights.Add(highLight);
        }
    }

    void Update()
    {

    }

    protected override void SwapPiecePositionRPC(int x1, int y1, int x2, int y2)
    {
        // Every board gets the same edit, so the copies stay alike.
        foreach (var board in chessBoards)
        {
            board.SwapPiece(new Vector2Int(x1, y1), new Vector2Int(x2, y2));
        }
    }

    protected override void ClearChessRPC(int x, int y)
    {
        foreach (var board in chessBoards)
        {
            (board[new Vector2Int(x, y)] as InternationalChessGrid).ClearChess();
        }
    }

    protected override void SwitchPieceRPC(int x, int y, int t)
    {
        foreach (var board in chessBoards)
        {
            board.SwitchPiece(new Vector2Int(x, y), (InternationalChessPieceType)t);
        }
    }

    protected override void MoveChessRPC(int fromX, int fromY, int toX, int toY)
    {
        // The destination is emptied on every board first, because ReceiveChess overwrites its
        // piece without destroying it; this is how a capture removes the taken piece.
        foreach (var board in chessBoards)
        {
            (board[new Vector2Int(toX, toY)] as InternationalChessGrid).ClearChess();
        }

        List<ChessGridBase> marks = new List<ChessGridBase>();
        List<Transform> parents = new List<Transform>();
        foreach (var board in chessBoards)
        {
            (board[new Vector2Int(toX, toY)] as InternationalChessGrid).ReceiveChess(board[new Vector2Int(fromX, fromY)] as InternationalChessGrid);

            // One mark per board, with that board's transform as parent, so each copy shows the
            // last move.
            marks.Add(board[new Vector2Int(toX, toY)]);
            parents.Add(board.chessboardTrans);
        }

        this.LastStepMark(marks, parents);
    }

    /// <summary>
    /// Moves every board along z by scrollSpeed * dir per second. The recycle distance is 3 × 14,
    /// the length of three 14-row boards, and the band -12..30 is one recycle distance wide.
    /// </summary>
    public void Scroll(int dir)
    {
        foreach (var trans in chessboardTrans)
        {
            trans.transform.position += scrollSpeed * dir * Vector3.forward * Time.deltaTime;

            // Example: a board at z = -12.5 jumps to 29.5. Time.deltaTime makes Scroll a per-frame
            // call.
            if (trans.transform.position.z < -12)
            {
                trans.transform.position = trans.transform.position + 3F * new Vector3(0, 0, 14);
            }
            if (trans.transform.position.z > 30)
            {
                trans.transform.position = trans.transform.position - 3F * new Vector3(0, 0, 14);
            }
        }
    }
}
