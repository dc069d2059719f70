/*
 * Runs a Go game on the grids of several faces of a model that the player can rotate, built on
 * GameManagerBase's turn and message handling. A local click is raycast to a face grid and tried
 * as a move: the stone is placed, opponent stones are captured, and the move is checked against an
 * immediate single-stone recapture and against suicide. A move that passes is applied, mirrored to
 * the room with UpdateStepInfoRPC and CalCulateNum messages, and recorded. lastStepInfo holds the
 * last step that the recapture check compares against. Scoring and game over both go through
 * Go12_ResultManager.CalculateResult, and ProcessMessage dispatches the remote calls by name with
 * positional arguments.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GO_12_GameManager : GameManagerBase
{
    Go_12_ModelMgr modelMgr;


    /// <summary>
    /// Degrees per second, because Update scales it by Time.deltaTime; at 30, holding a button
    /// turns the model a quarter turn in 3 seconds.
    /// </summary>
    public float rotateSpeed = 30f;
   
    /// <summary>
    /// Set by RotateAction while a direction button is held; Update rotates only while it is true.
    /// </summary>
    bool rotating;
    Vector2 rotateDir;
    /// <summary>
    /// The last placed stone and the stones it captured; TryClick and AIRandomMove compare new
    /// captures against it to reject retaking at once.
    /// </summary>
    StepInfo lastStepInfo;


    protected override void Awake()
    {
        base.Awake();
        // Every board method reaches the faces through this object, so the scene must contain a
        // Go_12_ModelMgr.
        modelMgr = GameObject.FindAnyObjectByType<Go_12_ModelMgr>();
    }
    public override void OnEnable()
    {
        // The same five handlers are removed in OnDisable, so a re-enabled manager does not
        // receive each UI event twice.
        base.OnEnable();
       ( GameUI as Go_12_GameUI).RotateAction += RotateAction;
        (GameUI as Go_12_GameUI).OnGiveUp += OnGiveUp;
        (GameUI as Go_12_GameUI).OnCalculate += OnCalculate;
        (GameUI as Go_12_GameUI).OnGameOverClicked += OnGameOverClick;
        (GameUI as Go_12_GameUI).OnCloseCalculatePanel += OnCloseCalculatePanel;

    }
    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as Go_12_GameUI).RotateAction -= RotateAction;
        (GameUI as Go_12_GameUI).OnGiveUp -= OnGiveUp;
        (GameUI as Go_12_GameUI).OnCalculate -= OnCalculate;
        (GameUI as Go_12_GameUI).OnGameOverClicked -= OnGameOverClick;
        (GameUI as Go_12_GameUI).OnCloseCalculatePanel -= OnCloseCalculatePanel;
    }
    protected virtual void OnCloseCalculatePanel()
    {
        //取消各种标记
        foreach (var face in modelMgr.faces)
        {
            foreach(var g in face.grids.Values)
            {
                // Passing false for both flags hides the territory crosses that OnCalculate turned
                // on.
                g.Piece.ShowCross(false,false);
            }
        }
    }
    protected override void ProcessMessage(string m, NetworkParas p)
    {
        base.ProcessMessage(m, p);  
        switch (m)
        {
           
            case "GameOverWithScoreRpc":
                // Keys are positions in the object array sent with SendMessageToRoomPlayer: loser
                // id, whether to show scores, then the black and white scores.
                GameOverWithScoreRpc(p.data.GetInt("0"), p.data.GetBool("1"), p.data.GetFloat("2"), p.data.GetFloat("3"));
                break;
            case "UpdateStepInfoRPC":
                // Face index, then grid x and y of the placed stone, then three parallel arrays
                // that name each captured grid by face, x and y.
                UpdateStepInfoRPC(p.data.GetInt("0"), p.data.GetInt("1"), p.data.GetInt("2"), p.data.GetJArray("3").AsIntArray(), p.data.GetJArray("4").AsIntArray(), p.data.GetJArray("5").AsIntArray());
                break;
            case "CalCulateNum":
                CalCulateNum();
                break; 
        }
    }
    /// <summary>
    /// Shows an interim count without ending the game: both sides' areas are computed over every
    /// grid of every face, scored, and marked with crosses until the panel is closed.
    /// </summary>
    void OnCalculate()
    {
        //统计各自势力范围
        List<ChessGridBase> all = new();
        foreach (var face in modelMgr.faces)
        {
            foreach (var g in face.grids.Values)
            {
                all.Add(g);
            }
        }
        Go12_ResultManager.CalculateResult(all, modelMgr.GetNeighbors,modelMgr.GetBiasNeighbours, out var black, out var white);
        float blackScore = black.Count;
        // Black gives 3.75 and white receives it, a gap of 7.5: with 70 black and 62 white cells
        // the panel shows 66.25 to 65.75.
        blackScore -= 3.75f;
        float whiteScore = white.Count;
        whiteScore += 3.75f;

        (GameUI as Go_12_GameUI).ShowScorePanel(blackScore, whiteScore);
        foreach (ChessGridBase item in black)
        {
            item.Piece.ShowCross(true, true);
        }
        foreach (ChessGridBase item in white)
        {
            item.Piece.ShowCross(true, false);
        }
        
    }

    /// <summary>
    /// On the player's own turn, ends the game once the room has enough moves: 40 in a mini room,
    /// 120 otherwise. In replay it loads scene 1 instead.
    /// </summary>
    void OnGameOverClick()
    {
        if(state== GameState.Replay)
        {
            SceneManager.LoadScene(1);
            return;
        }
        if (!IsMyTurn()||state!=GameState.InGame)
            return;
        var myRoom = ChessRoomManager.Instance.myRoom;
        int limitNum = myRoom.roomUnique.isMini ? 40 : 120;
        if (myRoom.totalSteps < limitNum)
        {
            var tip1 = string.Format("还不到{0}步，不能结束对弈!",limitNum);
            var tip2 = string.Format("It's less than {0} moves,you can't end game!", limitNum);
            GameUI.ShowInfo(Menu.isCn?tip1:tip2);
            return;
        }
        List<ChessGridBase> all = new();
        foreach (var face in modelMgr.faces)
        {
            foreach (var g in face.grids.Values)
            {
                all.Add(g);
            }
        }
        Go12_ResultManager.CalculateResult(all, modelMgr.GetNeighbors, modelMgr.GetBiasNeighbours, out var black, out var white);

        float blackScore = black.Count;
        blackScore -= 3.75f;
        float whiteScore = white.Count;
        whiteScore += 3.75f;
        // The score gap is a whole-cell difference minus 7.5, so the two scores can never be
        // equal; loseID is 1 when black's score is higher and 0 otherwise.
        int loseID = blackScore > whiteScore ? 1 : 0;


        ChessMessageManager.Instance.SendMessageToRoomPlayer("GameOverWithScoreRpc", new object[] { loseID, true, blackScore, whiteScore });
        GameOverWithScoreRpc(loseID, true, blackScore, whiteScore);
    }
    /// <summary>
    /// Resigns: the local pawn is named as the loser, and no scores are shown.
    /// </summary>
    protected override void OnLoseClick()
    {
        
       
        if (state == GameState.Replay)
        {
            SceneManager.LoadScene(1);
            return;
        }
        if (!IsMyTurn())
            return;
        ChessMessageManager.Instance.SendMessageToRoomPlayer("GameOverWithScoreRpc", new object[] { myPawnID, false,0,0 });

        GameOverWithScoreRpc(myPawnID,false,0,0);
    }
    /// <summary>
    /// A pass places nothing and only hands over the turn; lastStepInfo stays as it was.
    /// </summary>
    void OnGiveUp()
    {
        if (!IsMyTurn())
            return;

        NextPawn();
    }


    /// <summary>
    /// Each side works out win or loss from its own myPawnID against the given loser, then leaves
    /// the room.
    /// </summary>
    protected void GameOverWithScoreRpc(int loseID, bool showScore, float bS, float wS)
    {
        state = GameState.Over;
        bool win = myPawnID != loseID;
        ScoreChange(win, false, false);

        (GameUI as Go_12_GameUI).SetWin(win, showScore, bS, wS);
        ChessRoomManager.Instance.LocalUserLeaveRoom(ChessRoomManager.UserLeaveRoomReason.FinishGame);
    }

    protected override void Start()
    {
        base.Start();
    }
    protected override void GameStart()
    {
        // The model is built before base.GameStart runs, and a new StepInfo replaces any record
        // left from an earlier game.
        modelMgr.InitModel();
        base.GameStart();
        lastStepInfo = new StepInfo();
        CalCulateNum();
    }
    /// <summary>
    /// Rebuilds lastStepInfo from coordinates, so a client can rebuild it from the message alone.
    /// On the moving side it runs after SetManyGridState, so g.State already holds the placed
    /// colour.
    /// </summary>
    void UpdateStepInfoRPC(int currentFace, int currentGridX, int currentGridY, int[] removedFaces, int[] removedGridsX, int[] removedGridsY)
    {
        lastStepInfo = new StepInfo();
        FaceChessGrid g = modelMgr.faces[currentFace].grids[new Vector2Int(currentGridX, currentGridY)];
        lastStepInfo.current = new ChessGridChange(g, g.State);
        for (int i = 0; i < removedFaces.Length; i++)
        {
            FaceChessGrid removedGrid = modelMgr.faces[removedFaces[i]].grids[new Vector2Int(removedGridsX[i], removedGridsY[i])];
            // Captured grids are recorded as becoming empty; the recapture check reads only how
            // many such entries there are.
            lastStepInfo.otherChanges.Add(new ChessGridChange(removedGrid, GridBWState.Null));
        }
    }
    /// <summary>
    /// An id from 0 to 3 picks down, left, up or right. down is true on press and false on release,
    /// so rotation lasts while the button is held; any other id keeps the previous direction.
    /// </summary>
    void RotateAction(int id, bool down)
    {
        rotating = down;
        switch (id)
        {
            case 0://下
                rotateDir = new Vector2(0, -1);
                break;
            case 1://左
                rotateDir = new Vector2(-1, 0);
                break;
            case 2://上
                rotateDir = new Vector2(0, 1);
                break;
            case 3://右
                rotateDir = new Vector2(1, 0);
                break;
        }
    }
    protected override void Update()
    {
        base.Update();
        if (rotating)
        {
            // Rotates around this manager's position, not the model's, about an axis made from the
            // 2D direction with z set to 0.
            modelMgr.transform.RotateAround(transform.position, rotateDir, rotateSpeed * Time.deltaTime);
        }
    }
    protected override void DoMouseClick()
    {

        if (Input.GetMouseButtonDown(0))
        {
            Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only hits on colliders tagged Face count; GetGridPos turns the hit point into the
            // grid that receives the move.
            if (Physics.Raycast(r, out var hit) && hit.transform.CompareTag("Face"))
            {
                TryClick(modelMgr.GetGridPos(hit.point));
            }
        }
    }
    /// <summary>
    /// A pawn name containing 黑 plays Black; any other name plays White.
    /// </summary>
    protected GridBWState GetMyState()
    {
        if (!allPawns[myPawnID].pawnName.Contains("黑"))
            return GridBWState.White;
        else
            return GridBWState.Black;
    }

    /// <summary>
    /// Order matters. The stone is placed first, opponent stones with zero qi are removed next, and
    /// only then is the placed stone's own qi checked, so a move that captures is not taken as
    /// suicide. A rejected move is rolled back by undoing every change.
    /// </summary>
    void TryClick(FaceChessGrid g)
    {
        if (!IsMyTurn())
            return;
        if (g.Piece.state != GridBWState.Null)
            return;
        GridBWState myState = GetMyState();
        GridBWState otherState = myState == GridBWState.Black ? GridBWState.White : GridBWState.Black; 


        
        List<ChessGridChange> changes = new List<ChessGridChange>();
        ChessGridChange change = new ChessGridChange(g, myState);
        change.Do();
        changes.Add(change);

        // Each opponent grid is tested on its own, so every stone of a captured group goes into
        // the list, not just one stone per group.
        List<FaceChessGrid> otherReachZero = new List<FaceChessGrid>();
        foreach (var face in modelMgr.faces)
        {
            foreach (var oth in face.grids.Values)
            {
                if (oth.State == otherState)
                {
                 
                    Go12_ResultManager.GetQi(modelMgr.GetNeighbors, oth, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out var otherQi);
                    if (otherQi == 0)
                    {
                        otherReachZero.Add(oth);
                    }
                }
            }
        }
        foreach (var zero in otherReachZero)
        {
            ChessGridChange ochange = new ChessGridChange(zero, GridBWState.Null);
            ochange.Do();
            changes.Add(ochange);
        }
        // If this move captures exactly one stone, and that stone is the one placed last turn that
        // itself captured exactly one, the move is undone.
        if (otherReachZero.Count==1&&lastStepInfo.otherChanges.Count==1&& otherReachZero[0] == lastStepInfo.current.target)
        {
            //撤回当前子的思考
            foreach (var ch in changes)
            {
                ch.UnDo();
            }

            changes.Clear();
            return;
        }

        // The qi is measured after the captures have been applied, so points freed by them count.
        Go12_ResultManager.GetQi(modelMgr.GetNeighbors, g, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int qi);
        //返还之前所有临时入场的棋子
        if (qi == 0)
        {
            //自杀
            foreach (var ch in changes)
            {
                ch.UnDo();
            }
            changes.Clear();
            return;
        }

        // Three parallel arrays with one entry per change in the same order: the placed stone
        // first, then each captured grid set to Null.
        var fis = changes.Select(v=>(v.target as FaceChessGrid).parentFace).ToArray();
        var cis = changes.Select(v => v.target.coord).ToArray();
        var stas = changes.Select(v => v.newState).ToArray();

        
        modelMgr.SetManyGridState(fis,cis,stas, true);

        // The same arguments are applied locally and sent to the room, so each side's recapture
        // check sees the same last step.
        UpdateStepInfoRPC(g.parentFace, g.coord.x, g.coord.y, otherReachZero.Select(v => v.parentFace).ToArray(), otherReachZero.Select(v => v.coord.x).ToArray(), otherReachZero.Select(v => v.coord.y).ToArray());

        ChessMessageManager.Instance.SendMessageToRoomPlayer("UpdateStepInfoRPC", new object[] {
            g.parentFace,
            g.coord.x,g.coord.y,
            otherReachZero.Select(v => v.parentFace).ToArray(),
            otherReachZero.Select(v => v.coord.x).ToArray(),
            otherReachZero.Select(v => v.coord.y).ToArray()
        });

        // The turn passes before the counters refresh; RecordStep runs only if the game is still
        // in progress.
        NextPawn();
        CalCulateNum();
        ChessMessageManager.Instance.SendMessageToRoomPlayer("CalCulateNum");


        if (state == GameState.InGame)
        {
            RecordStep();
        }
    }

    /// <summary>
    /// Tries random empty grids until one passes the same capture, recapture and suicide checks as
    /// TryClick, then applies it and stops. It places otherState stones and captures groups of
    /// myState. Each grid tried is removed from the list, so the loop ends after at most one try
    /// per empty grid; if none succeeds it only logs.
    /// </summary>
    protected override void AIRandomMove()
    {
     

        GridBWState myState = GetMyState();
        GridBWState otherState = myState == GridBWState.Black ? GridBWState.White : GridBWState.Black;
        List<FaceChessGrid> empties = new List<FaceChessGrid>();
        foreach (var face in modelMgr.faces)
        {
            foreach (var g in face.grids.Values)
            {
                if (g.Piece == null || g.Piece.state == GridBWState.Null)
                {
                    empties.Add(g);
                }
            }
        }
        while (empties.Count > 0)
        {

            FaceChessGrid g = empties[UnityEngine.Random.Range(0, empties.Count)];
            empties.Remove(g);


            List<ChessGridChange> changes = new List<ChessGridChange>();
            ChessGridChange change = new ChessGridChange(g, otherState);
            change.Do();
            changes.Add(change);
            List<FaceChessGrid> otherReachZero = new List<FaceChessGrid>();
            foreach (var face in modelMgr.faces)
            {
                foreach (var oth in face.grids.Values)
                {
                    if (oth.State == myState)
                    {
                       
                        Go12_ResultManager.GetQi(modelMgr.GetNeighbors, oth, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out var otherQi);
                        if (otherQi == 0)
                        {
                            otherReachZero.Add(oth);
                        }
                    }
                }
            }
            foreach (var zero in otherReachZero)
            {
                ChessGridChange ochange = new ChessGridChange(zero, GridBWState.Null);
                ochange.Do();
                changes.Add(ochange);
            }
            if (otherReachZero.Count == 1 && lastStepInfo.otherChanges.Count == 1 && otherReachZero[0] == lastStepInfo.current.target)
            {
                //撤回当前子的思考
                foreach (var ch in changes)
                {
                    ch.UnDo();
                }

                changes.Clear();

                



                continue;
            }


            //计算操作范围内的气
            Go12_ResultManager.GetQi(modelMgr.GetNeighbors, g, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int qi);
            //返还之前所有临时入场的棋子
            if (qi == 0)
            {
                //自杀
                foreach (var ch in changes)
                {
                    ch.UnDo();
                }
                changes.Clear();
               


                
                continue;
            }


            var fis = changes.Select(v => (v.target as FaceChessGrid).parentFace).ToArray();
            var cis = changes.Select(v => v.target.coord).ToArray();
            var stas = changes.Select(v => v.newState).ToArray();


            modelMgr.SetManyGridState(fis,cis,stas, true);

            UpdateStepInfoRPC(g.parentFace, g.coord.x, g.coord.y, otherReachZero.Select(v => v.parentFace).ToArray(), otherReachZero.Select(v => v.coord.x).ToArray(), otherReachZero.Select(v => v.coord.y).ToArray());

            CalCulateNum();
            return;
        }
        Debug.Log("no move!");
    }

    protected override void ReplayStart()
    {
        base.ReplayStart();
        // Clears the last-step mark when replay begins.
        modelMgr.LastStepMark(null, null);
    }
    /// <summary>
    /// Saves the state of every grid on every face, the current pawn, and the marked grid encoded
    /// as face|x|y. For example, 2|3|4 means face 2 at (3,4), and the string is empty when nothing
    /// is marked; ReplayProgressUpdated parses this form back.
    /// </summary>
    protected  override void RecordStepRpc()
    {

        List<FaceChessGrid> grids = new List<FaceChessGrid>();
        List<GridStateRecord> states = new List<GridStateRecord>();
        foreach (var f in modelMgr.faces)
        {
            foreach (var kv in f.grids)
            {
                grids.Add(kv.Value);
                states.Add(new GridStateRecord(kv.Value.State));
            }
        }


        string lastMarkGrid = "";
        if (modelMgr.currentMarks != null)
        {
            if (modelMgr.currentMarks.Count > 0)
            {
                int f = (modelMgr.currentMarks[0] as FaceChessGrid).parentFace;
                Vector2Int c = (modelMgr.currentMarks[0] as FaceChessGrid).coord;
                lastMarkGrid = $"{f}|{c.x}|{c.y}";
            }
        }
      

        progressRecorder.Record(grids, states, currentPawnID, lastMarkGrid);
    }
    protected override void ReplayProgressUpdated(float p)
    {
      

        base.ReplayProgressUpdated(p);
        // Restores the step progressRecorder gives for p: the grid states, whose turn it is, and
        // the mark string.
        currentPawnID = progressRecorder.GetStepAt<FaceChessGrid, GridStateRecord>(p, out var grids, out var states, out string mark);

        modelMgr.SetManyGridStateLocal(grids, states.Select(v => v.state).ToList());

        // myPawnID follows the recorded current pawn, so both labels name the side to move.
        myPawnID = currentPawnID;
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;

        if (mark != "")
        {
            var ss = mark.Split('|');
            int f = int.Parse(ss[0]);
            int x = int.Parse(ss[1]);
            int y = int.Parse(ss[2]);
            modelMgr.LastStepMarkSingle(modelMgr.faces[f].grids[new Vector2Int(x,y)], null);
        }
        else
        {
            modelMgr.LastStepMark(null, null);
        }

        CalCulateNum();
    }

    /// <summary>
    /// Counts the stones of each colour over all faces and writes the totals to the UI counters;
    /// other clients run it when the CalCulateNum message arrives.
    /// </summary>
    void CalCulateNum()
    {
        int blackNum = 0;
        int whiteNum = 0;
        foreach (var f in modelMgr.faces)
        {
            foreach (var g in f.grids.Values)
            {
                if (g.State == GridBWState.Black)
                    blackNum++;
                if (g.State == GridBWState.White)
                    whiteNum++;
            }
        }
        (GameUI as Go_12_GameUI).txt_blackCounter.text = blackNum.ToString();
        (GameUI as Go_12_GameUI).txt_whiteCounter.text = whiteNum.ToString();
    }
}
