/*
 * Runs a networked Go match on a board made of several sections that share one coordinate grid. A
 * click is turned into a cell, and the move is checked for captures, an immediate single-stone
 * recapture and suicide. If it passes, it is applied, sent to the other player as named messages
 * and recorded for replay. boardParts[0] is used for rules, counting and recording, while marks
 * and crosses are drawn on every section at the same coordinate. UI events subscribed in OnEnable
 * drive scoring, passing, ending and board movement. lastStepInfo carries the previous move
 * between turns for the recapture check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loop_Go_GameManager : GameManagerBase
{
    /// <summary>
    /// Found in Awake; every board query and update in this class goes through it.
    /// </summary>
    protected Loop_Go_ModelManager modelManager;
    protected override void Awake()
    {
        base.Awake();
        modelManager = FindAnyObjectByType<Loop_Go_ModelManager>();
    }
    public override void OnEnable()
    {
        // The UI is cast to Loop_Go_GameUI; each handler attached here is detached again in
        // OnDisable.
        base.OnEnable();
        (GameUI as Loop_Go_GameUI).RotateAction += RotateAction;
        (GameUI as Loop_Go_GameUI).OnGiveUp += OnGiveUp;
        (GameUI as Loop_Go_GameUI).OnCalculate += OnCalculate;
        (GameUI as Loop_Go_GameUI).OnGameOverClicked += OnGameOverClick;
        (GameUI as Loop_Go_GameUI).OnCloseCalculatePanel += OnCloseCalculatePanel;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as Loop_Go_GameUI).RotateAction -= RotateAction;
        (GameUI as Loop_Go_GameUI).OnGiveUp -= OnGiveUp;
        (GameUI as Loop_Go_GameUI).OnCalculate -= OnCalculate;
        (GameUI as Loop_Go_GameUI).OnGameOverClicked -= OnGameOverClick;
        (GameUI as Loop_Go_GameUI).OnCloseCalculatePanel -= OnCloseCalculatePanel;
    }

    /// <summary>
    /// Clears the territory crosses that OnCalculate drew, on every section.
    /// </summary>
    protected virtual void OnCloseCalculatePanel()
    {
        foreach (Loop_Go_BoardPart part in modelManager.boardParts)
        {
            foreach (ChessGridBase grid in part.Grids)
            {
                grid.Piece.ShowCross(false, false);
            }
        }
    }

    protected override  void ProcessMessage(string m, NetworkParas p)
    {
        // Base messages are handled first. Argument keys "0" to "3" are read in the order the
        // sender in this class passes values to SendMessageToRoomPlayer.
        base.ProcessMessage(m, p);
        switch (m)
        {
            case "GameOverWithScoreRpc":
                GameOverWithScoreRpc(p.data.GetInt("0"), p.data.GetBool("1"), p.data.GetFloat("2"), p.data.GetFloat("3"));
                break;
            case "UpdateStepInfoRPC":
            {
                UpdateStepInfoRPC(p.data.GetInt("0"), p.data.GetInt("1"), p.data.GetJArray("2").AsIntArray(),
                    p.data.GetJArray("3").AsIntArray());
            }
                break;
            case "CalCulateNum":
            {
                CalCulateNum();
            }
                break;
        }
    }

    /// <summary>
    /// Previews the score without ending the game. Territory on boardParts[0] is counted, Black's
    /// count is lowered by 3.75 and White's raised by 3.75. Each territory cell then gets a cross
    /// on every section, passing true as the second argument for Black's cells and false for
    /// White's.
    /// </summary>
    void OnCalculate()
    {
        GoCalculator.CalculateResult(modelManager.boardParts[0].Grids, modelManager.GetNeighbors, modelManager.GetBiasNeighbours,
            out var rB, out var rW);

        // For example, 40 Black and 38 White cells show as 36.25 against 41.75.
        float sB = rB.Count;
        sB -= 3.75f;
        float sW = rW.Count;
        sW += 3.75f;
        (GameUI as Go_12_GameUI).ShowScorePanel(sB, sW);
        foreach (var v in rB)
        {
            foreach (var part in modelManager.boardParts)
            {
                part[v.coord].Piece.ShowCross(true, true);
            }
        }

        foreach (var v in rW)
        {
            foreach (var part in modelManager.boardParts)
            {
                part[v.coord].Piece.ShowCross(true, false);
            }
        }
    }
    
    

    /// <summary>
    /// In replay this only loads scene 1; otherwise it ends a running game by score on the local
    /// player's turn.
    /// </summary>
    void OnGameOverClick()
    {
        if (state == GameState.Replay)
        {
            SceneManager.LoadScene(1);
            return;
        }
        if (!IsMyTurn()) return;
        if (state != GameState.InGame) return;
        RoomInfo myRoom = ChessRoomManager.Instance.myRoom;
        // Mini rooms need 40 total steps before a scored end and others need 120; with fewer, only
        // a localised notice is shown.
        int limit = myRoom.roomUnique.isMini ? 40 : 120;
        if(myRoom.totalSteps < limit)
        {
            string s_cn = $"还不到{limit}步，不能结束对弈!";
            string s_en = $"It's less than {limit} moves,you can't end game!";
            GameUI.ShowInfo(Menu.isCn?s_cn:s_en);
            return;
        }
        GoCalculator.CalculateResult(modelManager.boardParts[0].Grids, modelManager.GetNeighbors, modelManager.GetBiasNeighbours,
            out var rB, out var rW);
        float sB = rB.Count;
        sB -= 3.75f;
        float sW = rW.Count;
        sW += 3.75f;
        // Pawn 1 loses if Black's score is higher; otherwise pawn 0 loses, ties included. With
        // 36.25 against 41.75, loseID is 0.
        int loseID = sB > sW ? 1 : 0;
        // The same values are sent to the other player and applied locally, so both sides end with
        // one result.
        ChessMessageManager.Instance.SendMessageToRoomPlayer("GameOverWithScoreRpc",loseID,true, sB, sW);
        GameOverWithScoreRpc(loseID, true, sB, sW);
    }

    protected override void OnLoseClick()
    {
        if (state == GameState.Replay)
        {
            SceneManager.LoadScene(1);
            return;
        }
        if (!IsMyTurn()) return;
        // Resigning makes the local pawn the loser and shows no score.
        ChessMessageManager.Instance.SendMessageToRoomPlayer("GameOverWithScoreRpc", myPawnID, false, 0,0);
        GameOverWithScoreRpc(myPawnID, false,0,0);
    }

    private void OnGiveUp()
    {
        // Passing only hands the turn on; the board and lastStepInfo are left as they are here.
        if (!IsMyTurn()) return;
        NextPawn();
    }

    /// <summary>
    /// Shared end handler for both sides: it sets Over, counts a win when the local pawn is not
    /// loseID, shows the result and leaves the room.
    /// </summary>
    protected void GameOverWithScoreRpc(int loseID,bool showScore,float bS,float wS)
    {
        state = GameState.Over;
        bool win = myPawnID != loseID;
        ScoreChange(win,false,false);
        (GameUI as Go_12_GameUI).SetWin(win,showScore,bS,wS);
        ChessRoomManager.Instance.LocalUserLeaveRoom(ChessRoomManager.UserLeaveRoomReason.FinishGame);
    }

    Vector2 moveDir;
    protected override void Start()
    {
        base.Start();
    }

    protected override void GameStart()
    {
        // The model is built before base.GameStart, and lastStepInfo is replaced so the first
        // move's recapture check reads a fresh record.
        modelManager.InitModel();
        base.GameStart();
        lastStepInfo = new StepInfo();
        CalCulateNum();
    }

    StepInfo lastStepInfo;
    /// <summary>
    /// Rebuilds lastStepInfo from coordinates sent by either side: the placed cell with its current
    /// state, and each removed cell with state Null. Null or mismatched arrays, or any coordinate
    /// off the board, return early and keep the old record.
    /// </summary>
    void UpdateStepInfoRPC(int currentGridX,int currentGridY,int[] removedGridsX,int[] removedGridsY)
    {
        if (removedGridsX == null || removedGridsY == null || removedGridsX.Length != removedGridsY.Length) return;
        if (!IsOnBoard(new Vector2Int(currentGridX, currentGridY))) return;
        for (int i = 0; i < removedGridsX.Length; i++)
        {
            if (!IsOnBoard(new Vector2Int(removedGridsX[i], removedGridsY[i]))) return;
        }
        lastStepInfo = new StepInfo();
        // Cells are looked up on boardParts[0], so the record refers to that section's cells.
        ChessGridBase current = modelManager.boardParts[0][new Vector2Int(currentGridX, currentGridY)];
        lastStepInfo.current = new ChessGridChange(current, current.State);
        for (int i = 0; i < removedGridsX.Length; i++)
        {
            lastStepInfo.otherChanges.Add(new ChessGridChange(modelManager.boardParts[0][new Vector2Int(removedGridsX[i], removedGridsY[i])], GridBWState.Null));
        }
    }

    private bool IsOnBoard(Vector2Int c)
    {
        var board = modelManager.boardParts[0];
        // True only for coordinates inside Size that the section also accepts through IsValid, so
        // holes in the hole variant are excluded.
        return c.x >= 0 && c.y >= 0 && c.x < board.Size.x && c.y < board.Size.y && board.IsValid(c);
    }

    bool moving;
    void RotateAction(int id, bool down)
    {
        // Ids 0 to 3 select +x, +y, -x and -y; down starts movement and release stops it. Any
        // other id only sets moving and keeps the previous direction.
        moving = down;
        switch (id)
        {
            case 0:
                moveDir = new Vector2(1, 0);
                break;
            case 1:
                moveDir = new Vector2(0, 1);
                break;
            case 2:
                moveDir = new Vector2(-1, 0);
                break;
            case 3:
                moveDir = new Vector2(0, -1);
                break;
        }
    }
    
    
    
    protected override void Update()
    {
        base.Update();
        // Sent every frame, so the board moves only while a direction button is held.
        modelManager.SetMovement(moving?moveDir:Vector2.zero);
    }
    
    protected override void DoMouseClick()
    {
        // A left click counts only when the ray hits an object tagged Board; the hit point is then
        // converted to a grid cell.
        if (Input.GetMouseButtonDown(0) &&
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit) &&
            hit.transform.CompareTag("Board"))
        {
            TryClick(modelManager.GetGridPos(hit.point));
        }
    }

    protected GridBWState GetMyState()
    {
        // Pawns whose name contains 黑 play Black, and all others play White.
        return !allPawns[myPawnID].pawnName.Contains("黑") ? GridBWState.White : GridBWState.Black;
    }
    
    void TryClick(ChessGridBase g)
    {
        if (!IsMyTurn()) return;
        if (!g.ParentBoard.IsValid(g.coord)) return;
        if (g.Piece.state != GridBWState.Null) return;
        GridBWState myState = GetMyState();
        GridBWState enemyState = myState == GridBWState.Black ? GridBWState.White : GridBWState.Black;
        // Every tentative change goes into actions so that it can be undone if the move is
        // rejected.
        List<ChessGridChange> actions = new List<ChessGridChange>();
        
        ChessGridChange main = new ChessGridChange(g, myState);
        main.Do();
        actions.Add(main);
        
        List<ChessGridBase> removed = new List<ChessGridBase>();
        // Captures are found after the stone is placed: every enemy cell on the clicked section
        // that GetQi reports with zero liberties is removed.
        foreach (var grid in g.ParentBoard.Grids)
        {
            if (grid.State == enemyState)
            {
                Go12_ResultManager.GetQi(modelManager.GetNeighbors, grid, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int qi);
                if (qi == 0)
                {
                    removed.Add(grid);
                }
            }
        }

        foreach (var v in removed)
        {
            ChessGridChange remove = new ChessGridChange(v, GridBWState.Null);
            remove.Do();
            actions.Add(remove);
        }

        // Rejects an immediate single-stone recapture (ko). If exactly one stone is taken, the
        // previous move also removed exactly one, and the stone taken sits where the previous move
        // was played, all changes are undone.
        if (removed.Count == 1 && lastStepInfo.otherChanges.Count == 1 && removed[0].coord == lastStepInfo.current.target.coord)
        {
            foreach (var v in actions)
            {
                v.UnDo();
            }
            actions.Clear();
            return;
        }

        // The suicide check runs after captures, so a stone that frees itself by capturing is
        // kept. A stone still at zero liberties undoes the whole move.
        Go12_ResultManager.GetQi(modelManager.GetNeighbors, g, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int ownQi);
        if (ownQi == 0)
        {
            foreach (var v in actions)
            {
                v.UnDo();
            }
            actions.Clear();
            return;
        }
        
        // Only accepted moves reach this point; the placed cell and any removed cells are
        // committed in one batch.
        Vector2Int[] coords = actions.Select(v => v.target.coord).ToArray();
        GridBWState[] states = actions.Select(v => v.newState).ToArray();
        modelManager.SetManyGridState(coords,states,true);
        
        // lastStepInfo is updated locally, and the same coordinates go to the other player, so
        // both sides keep the same recapture record.
        UpdateStepInfoRPC(g.coord.x,g.coord.y,removed.Select(v=>v.coord.x).ToArray(),removed.Select(v=>v.coord.y).ToArray());
        ChessMessageManager.Instance.SendMessageToRoomPlayer("UpdateStepInfoRPC",g.coord.x,g.coord.y, removed.Select(v => v.coord.x).ToArray(), removed.Select(v => v.coord.y).ToArray());
            
        // The turn passes before the counters update, and RecordStep runs only while the state is
        // still InGame.
        NextPawn();
        CalCulateNum();
        
        ChessMessageManager.Instance.SendMessageToRoomPlayer("CalCulateNum");
        if (state == GameState.InGame)
            RecordStep();
    }
    
    /// <summary>
    /// Plays a random move for the colour opposite the local player, with the same capture,
    /// recapture and suicide checks as TryClick. Empty cells are tried in random order without
    /// repeats, and "no move!" is logged if none is accepted.
    /// </summary>
    protected override void AIRandomMove()
    {
        GridBWState myState = GetMyState();
        GridBWState enemyState = myState == GridBWState.Black ? GridBWState.White : GridBWState.Black;
        List<ChessGridBase> empty = new List<ChessGridBase>();
        foreach (var grid in modelManager.boardParts[0].Grids)
        {
            // A cell with no piece also counts as empty.
            if (grid.Piece == null || grid.Piece.state == GridBWState.Null)
            {
                empty.Add(grid);
            }
        }

        while (empty.Count > 0)
        {
            ChessGridBase g = empty[UnityEngine.Random.Range(0, empty.Count)];
            empty.Remove(g);

            List<ChessGridChange> actions = new List<ChessGridChange>();

            ChessGridChange main = new ChessGridChange(g, enemyState);
            main.Do();
            actions.Add(main);

            List<ChessGridBase> removed = new List<ChessGridBase>();
            foreach (var grid in g.ParentBoard.Grids)
            {
                if (grid.State == myState)
                {
                    Go12_ResultManager.GetQi(modelManager.GetNeighbors, grid, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int qi);
                    if (qi == 0)
                    {
                        removed.Add(grid);
                    }
                }
            }

            foreach (var v in removed)
            {
                ChessGridChange remove = new ChessGridChange(v, GridBWState.Null);
                remove.Do();
                actions.Add(remove);
            }

            // Here the recapture test compares cell objects rather than coordinates.
            if (removed.Count == 1 && lastStepInfo.otherChanges.Count == 1 &&
                removed[0] == lastStepInfo.current.target)
            {
                foreach (var v in actions)
                {
                    v.UnDo();
                }

                actions.Clear();
                continue;
            }

            Go12_ResultManager.GetQi(modelManager.GetNeighbors, g, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int ownQi);
            if (ownQi == 0)
            {
                foreach (var v in actions)
                {
                    v.UnDo();
                }

                actions.Clear();
                continue;
            }

            Vector2Int[] coords = actions.Select(v => v.target.coord).ToArray();
            GridBWState[] states = actions.Select(v => v.newState).ToArray();
            // The result is applied and recorded only locally: no message is sent and the turn is
            // not passed here.
            modelManager.SetManyGridState(coords, states, true);

            UpdateStepInfoRPC(g.coord.x, g.coord.y, removed.Select(v => v.coord.x).ToArray(),
                removed.Select(v => v.coord.y).ToArray());
            CalCulateNum();
            return;
        }

        Debug.Log("no move!");
    }

    protected override void ReplayStart()
    {
        base.ReplayStart();
        // Replay starts with no last-move mark.
        modelManager.LastStepMark(null);
    }

    /// <summary>
    /// Snapshots the state of every cell on boardParts[0] together with the current pawn. The first
    /// current mark's coordinate is stored as "x|y", or an empty string when there is none.
    /// </summary>
    protected override void RecordStepRpc()
    {
        List<ChessGridBase> grids = new List<ChessGridBase>();
        List<GridStateRecord> records = new List<GridStateRecord>();
        foreach (var v in modelManager.boardParts[0].Grids)
        {
            grids.Add(v);
            records.Add(new GridStateRecord(v.State));
        }
        string lastInfo = "";
        if (modelManager.currentMarks != null && modelManager.currentMarks.Count > 0)
        {
            Vector2Int c = modelManager.currentMarks[0].coord;
            lastInfo = $"{c.x}|{c.y}";
        }
        progressRecorder.Record<ChessGridBase, GridStateRecord>(grids, records, currentPawnID,lastInfo);
    }

    protected override void ReplayProgressUpdated(float p)
    {
        base.ReplayProgressUpdated(p);
        // Restores the recorded step for progress p. myPawnID follows the pawn to move, so both
        // labels show that side.
        currentPawnID = progressRecorder.GetStepAt<ChessGridBase, GridStateRecord>(p, out var g, out var rs, out var lastInfo);
        modelManager.SetManyGridStateLocal(g,rs.Select(v=>v.state).ToList());
        myPawnID = currentPawnID;
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;
        if (lastInfo!="")
        {
            // The "x|y" text written by RecordStepRpc is parsed back, and the mark is drawn on
            // that cell of every section.
            var datas = lastInfo.Split('|');
            int x = int.Parse(datas[0]);
            int y = int.Parse(datas[1]);
            List<ChessGridBase> markGrids = new List<ChessGridBase>();
            List<Transform> trans = new List<Transform>();
            foreach (var part in modelManager.boardParts)
            {
                markGrids.Add(part[new Vector2Int(x,y)]);
                trans.Add(part.chessboardTrans);
            }
            modelManager.LastStepMark(markGrids,trans);
        }
        else
        {
            modelManager.LastStepMark(null);
        }
        CalCulateNum();
    }
    
    
    /// <summary>
    /// Counts Black and White stones on boardParts[0] into the UI counters. It runs at start, after
    /// moves, on replay updates and when the other player requests it.
    /// </summary>
    void CalCulateNum()
    {
        int bc = 0;
        int wc = 0;
        foreach (var grid in modelManager.boardParts[0].Grids)
        {
            if (grid.State == GridBWState.Black) bc++;
            if (grid.State == GridBWState.White) wc++;
        }
        (GameUI as Go_12_GameUI).txt_blackCounter.text = bc.ToString();
        (GameUI as Go_12_GameUI).txt_whiteCounter.text = wc.ToString();
    }
    
}
