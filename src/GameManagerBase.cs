/*
 * Runs one turn-based board game session: pawns, turn order, per-turn clocks, game-over handling,
 * replay slider stepping and score reporting. Moves, AI moves, winner checks and step recording
 * are left to subclasses through empty virtual methods. Shared state changes follow one pattern: a
 * method runs its ...Rpc locally and sends the Rpc's name to the other room players. On those
 * clients MessageGet hands the name to ProcessMessage, which calls the same ...Rpc. Room seat 0
 * decides pawn ownership in Start and broadcasts SetPawnOwner, then GameStart. In offline mode
 * incoming messages are dropped and every turn counts as the local player's.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using System.Linq;
using UnityEngine.Events;
public class GameManagerBase : MonoBehaviour
{
    /// <summary>
    /// Static, so it keeps its value across scene loads. It is set when ChessRoomManager is missing
    /// or a replay starts, and read by MessageGet, IsMyTurn and NextPawnRpc.
    /// </summary>
    public static bool offlineMode = false;
    public Pawn[] allPawns;
    public static GameManagerBase Instance;
    public ChessGameType gameType;
    protected virtual GameUIBase GameUI { get; set; }
    protected GameState state;
    protected int myPawnID;
    protected int currentPawnID;
    /// <summary>
    /// Step index the replay last showed; ReplayProgressBarUpdated compares against it to skip
    /// repeated updates.
    /// </summary>
    protected int lastProgressStep = 0;
    protected virtual int DefaultFirstPawn
    {
        get { return 0; }
    }
    protected virtual void Awake()
    {
        // GameUI is found here because Awake runs before OnEnable, which subscribes to its events.
        Instance = this;
        GameUI = FindAnyObjectByType<GameUIBase>();
        Application.targetFrameRate = 60;
    }
    public List<PawnGroup> pawnGroups = new List<PawnGroup>();

    protected ProgressRecorder progressRecorder = new ProgressRecorder();
    // 判断p1,p2是否对应同一群人 
    protected virtual bool IsGroup(int pawn1, int pawn2)
    {
        foreach (var group in pawnGroups)
        {
            // Only the first two entries of each group are compared, in either order, so each
            // group needs at least two entries.
            if (group.pawns[0] == pawn1 && group.pawns[1] == pawn2)
                return true;
            if (group.pawns[0] == pawn2 && group.pawns[1] == pawn1)
                return true;
        }
        return false;
    }
    protected virtual void PawnDead(int index)
    {
        PawnDeadRpc(index);
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(PawnDeadRpc), index);
    }
    public virtual void OnEnable()
    {
        GameUI.OnLoseClicked += OnLoseClick;
        GameUI.OnReplay += ReplayStart;
        GameUI.OnReplayProgressUpdated += ReplayProgressBarUpdated;
        GameUI.OnReplayProgressButtonClick += ReplayProgressButton;
        ChessMessageManager.OnMessageReceived.AddListener(MessageGet);
    }
    public virtual void OnDisable()
    {
        GameUI.OnLoseClicked -= OnLoseClick;
        GameUI.OnReplay -= ReplayStart;
        GameUI.OnReplayProgressUpdated -= ReplayProgressBarUpdated;
        GameUI.OnReplayProgressButtonClick -= ReplayProgressButton;
        ChessMessageManager.OnMessageReceived.RemoveListener(MessageGet);
    }
    protected virtual void ReplayStart()
    {
        state = GameState.Replay;
        // Setting offlineMode makes MessageGet drop network messages and IsMyTurn return true
        // during replay.
        offlineMode = true;
        ReplayProgressUpdated(0);
    }
    protected virtual void ReplayProgressButton(int dir)
    {
        // With zero or one recorded step the divisor below would be zero, so stepping does
        // nothing.
        if (progressRecorder.totalSteps <= 1)
            return;
        // Example: with totalSteps 5, lastProgressStep 4 and dir +1, the value clamps to 4, giving
        // 4/4 = 1.0.
        float newValue = (float)Mathf.Clamp(lastProgressStep + dir, 0, progressRecorder.totalSteps - 1)
            / (progressRecorder.totalSteps - 1);
        // SetValueWithoutNotify moves the slider without raising its onValueChanged, so the update
        // comes only from the call below.
        GameUI.slider_replayProgress.GetComponentInChildren<Slider>().SetValueWithoutNotify(newValue);
        ReplayProgressBarUpdated(newValue);
    }
    void ReplayProgressBarUpdated(float p)
    {
        var newStep = progressRecorder.StepFloatToInt(p);
        // The replay view is redrawn only when the converted step differs from the last one shown.
        if (newStep == lastProgressStep)
            return;
        lastProgressStep = newStep;
        ReplayProgressUpdated(p);
    }
    /// <summary>
    /// Receives the slider fraction, not the step index.
    /// </summary>
    protected virtual void ReplayProgressUpdated(float p)
    {
    }
    protected void RecordStep()
    {
        RecordStepRpc();
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(RecordStepRpc));
    }
    protected virtual void RecordStepRpc()
    {

    }
    protected virtual void ProcessMessage(string m, NetworkParas p)
    {
        // Each case reads its arguments by index key, "0" for the first and "1" for the second,
        // and calls the Rpc the sender ran locally. Unknown names are ignored, and subclasses
        // extend the switch by overriding.
        switch (m)
        {
            case nameof(NextPawnRpc):
                NextPawnRpc();
                break;
            case nameof(SetPawnOwner):
                SetPawnOwner(p.data.GetJArray("0").AsIntArray().ToList());
                break;
            case nameof(GameStart):
                GameStart();
                break;
            case nameof(GameOverRpc):
                GameOverRpc(p.data.GetInt("0"), p.data.GetBool("1"));
                break;
            case nameof(PawnDeadRpc):
                PawnDeadRpc(p.data.GetInt("0"));
                break;
            case nameof(GameOverDrawRpc):
                GameOverDrawRpc();
                break;
            case nameof(GameOverWinParaRpc):
                GameOverWinParaRpc(p.data.GetInt("0"));
                break;
            case nameof(RecordStepRpc):
                RecordStepRpc();
                break;
        }
    }
    protected virtual void PawnDeadRpc(int id)
    {
        allPawns[id].isDead = true;
    }
    void MessageGet(ChessGameType t, string m, NetworkParas p)
    {
        // Messages for another game type are ignored, as are all messages in offline mode, replay
        // included.
        if (t != this.gameType)
            return;
        if (GameManagerBase.offlineMode)
        {
            return;
        }
        ProcessMessage(m, p);
    }
    protected virtual void OnLoseClick()
    {
        // During replay the lose button returns to scene 1 instead of conceding.
        if (state == GameState.Replay)
        { SceneManager.LoadScene(1); return; }
        // Conceding is only allowed on the local player's turn, and then myPawnID is the loser
        // with surrender set.
        if (!IsMyTurn())
            return;
        GameOver(myPawnID, true);
    }
    protected virtual void GameOver(int losePawn, bool surrender = false)
    {
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(GameOverRpc), losePawn, surrender);
        GameOverRpc(losePawn, surrender);
    }
    protected virtual void GameOverWinPara(int winPawn)
    {
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(GameOverWinParaRpc), winPawn);
        GameOverWinParaRpc(winPawn);
    }
    protected virtual void GameOverDraw()
    {
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(GameOverDrawRpc));
        GameOverDrawRpc();
    }
    protected virtual void GameOverDrawRpc()
    {
        // Each game-over Rpc acts only while InGame, so the first call ends the game and any later
        // or duplicate call does nothing.
        if (state == GameState.InGame)
        {
            state = GameState.Over;
            GameUI.SetDraw();
            ScoreChange(true, true);
            ChessRoomManager.Instance.LocalUserLeaveRoom(ChessRoomManager.UserLeaveRoomReason.FinishGame);
        }
    }
    protected virtual void GameOverWinParaRpc(int winPawn)
    {
        if (state == GameState.InGame)
        {
            state = GameState.Over;
            // The result is decided by player, not pawn: the local client wins if its pawn shares
            // a playerID with the winning pawn.
            bool isWin = allPawns[myPawnID].playerID == allPawns[winPawn].playerID;
            GameUI.SetWin(isWin);
            ScoreChange(isWin);
            ChessRoomManager.Instance.LocalUserLeaveRoom(ChessRoomManager.UserLeaveRoomReason.FinishGame);
        }
    }
    protected virtual void GameOverRpc(int losePawn, bool surrender = false)
    {
        if (state == GameState.InGame)
        {
            state = GameState.Over;
            Debug.Log($"Over:MyID:{myPawnID},Lose:{losePawn}");
            // Here the local client wins only if its player does not own the losing pawn.
            bool isWin = allPawns[myPawnID].playerID != allPawns[losePawn].playerID;
            GameUI.SetWin(isWin);
            ScoreChange(isWin, false, surrender);
            ChessRoomManager.Instance.LocalUserLeaveRoom(ChessRoomManager.UserLeaveRoomReason.FinishGame);
        }
    }
    protected virtual void ScoreChange(bool win, bool draw = false, bool surrender = false)
    {
        var room = ChessRoomManager.Instance.myRoom;
        if (room == null)
        {
            Debug.LogError("No room!");
            return;
        }
        var myIndex = ChessRoomManager.Instance.MyIndexInRoom;
        // For two players this is the other seat, e.g. myIndex 1 gives 0; with maxPlayer 1 it is
        // myIndex itself.
        var anotherIndex = (myIndex + 1) % room.maxPlayer;
        var anotherName = room.GetName(anotherIndex);

        if (room.GetScore(myIndex).Level >= 24 && room.roomUnique.isMini) return; // 最低不低于24级
        // A single-player room sends the same record whatever the result.
        if (room.maxPlayer == 1)
        {
            DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)this.gameType, 0, 0, 0, 1);
        }
        else if (room.maxPlayer == 2)
        {
            // In two-player games the opponent's record is sent from here only when the room is an
            // AI room.
            if (draw)
            {
                DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)this.gameType, 0, 0, 0, 1);
                if (room.isAI)
                {
                    DBManager.Instance.ScoreChangeServerRpc(anotherName, (int)this.gameType, 0, 0, 0, 1);
                }
            }
            else if (win)
            {
                // A win against an opponent with a higher Level sends 2 as the first value instead
                // of 1; equal Levels give 1.
                if (room.GetScore(myIndex).Level < room.GetScore(anotherIndex).Level)
                {
                    DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)this.gameType, 2, 1, 0, 0);
                    if (room.isAI)
                    {
                        DBManager.Instance.ScoreChangeServerRpc(anotherName, (int)this.gameType, -2, 0, 1, 0);
                    }
                }
                else
                {
                    DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)this.gameType, 1, 1, 0, 0);
                    if (room.isAI)
                    {
                        DBManager.Instance.ScoreChangeServerRpc(anotherName, (int)this.gameType, -1, 0, 1, 0);
                    }
                }
            }
            else
            {
                // A loss sends -1 when the own Level is equal or lower, and -2 only when the
                // opponent's Level is lower.
                if (room.GetScore(myIndex).Level <= room.GetScore(anotherIndex).Level)
                {
                    DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)this.gameType, -1, 0, 1, 0);
                    if (room.isAI)
                    {
                        DBManager.Instance.ScoreChangeServerRpc(anotherName, (int)this.gameType, 1, 1, 0, 0);
                    }
                }
                else
                {
                    DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)this.gameType, -2, 0, 1, 0);
                    if (room.isAI)
                    {
                        DBManager.Instance.ScoreChangeServerRpc(anotherName, (int)this.gameType, 2, 1, 0, 0);
                    }
                }
            }
        }
    }
    protected virtual void Start()
    {
        List<int> allPawnIndex = new List<int>();
        // Without a room manager the game runs offline: every pawn gets owner 0 and the game
        // starts at once, with no messages.
        if (ChessRoomManager.Instance == null)
            offlineMode = true;
        if (offlineMode)
        {
            foreach (var pawn in allPawns)
            {
                allPawnIndex.Add(0);
            }
            SetPawnOwner(allPawnIndex);
            GameStart();
            return;
        }

        // Only seat 0 chooses owners. Other clients wait for the SetPawnOwner and GameStart
        // messages, which are sent in that order so owners exist before the game starts.
        if (ChessRoomManager.Instance.MyIndexInRoom == 0)
        {
            allPawnIndex = MasterRandomPawnOwnerList();
            SetPawnOwner(allPawnIndex);
            ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(SetPawnOwner), allPawnIndex);
            GameStart();
            ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(GameStart));
        }
    }
    protected virtual List<int> MasterRandomPawnOwnerList()
    {
        List<int> allPawnIndex = new List<int>();
        for (int i = 0; i < allPawns.Length; i++)
        {
            allPawnIndex.Add(i);
        }
        // Ten times, a random value is removed and appended to the end. The list stays a
        // permutation of 0..n-1; e.g. with n 2, [0,1] and a pick of 0 give [1,0].
        for (int i = 0; i < 10; i++)
        {
            var index = Random.Range(0, allPawns.Length);
            allPawnIndex.Remove(index);
            allPawnIndex.Add(index);
        }
        return allPawnIndex;
    }
    protected virtual void SetPawnOwner(List<int> owner)
    {
        // owner[i] is the room seat of pawn i, so owner needs at least allPawns.Length entries.
        for (int i = 0; i < allPawns.Length; i++)
        {
            ulong id = 0;
            if (ChessRoomManager.Instance != null)
                id = ChessRoomManager.Instance.myRoom.players[owner[i]];
            allPawns[i].Init(i, id, owner[i]);
        }
        // myPawnID becomes the first pawn owned by this client; without a NetworkManager it keeps
        // its previous value.
        if (NetworkManager.Singleton != null)
            myPawnID = allPawns.Where(v => v.playerID == NetworkManager.Singleton.LocalClientId).FirstOrDefault().index;

        GameUI.txt_myChess.text = allPawns[myPawnID].pawnName;
        SetPawnGroup();
    }
    protected virtual void SetPawnGroup()
    {

    }
    protected virtual void GameStart()
    {
        state = GameState.InGame;
        currentPawnID = DefaultFirstPawn;
        var room = ChessRoomManager.Instance != null ? ChessRoomManager.Instance.myRoom : null;
        if (room != null)
            GameUI.txt_name.text = room.GetName(ChessRoomManager.Instance.PlayerIndexInRoom(allPawns[currentPawnID].playerID));
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;


        // Every client runs GameStart itself, so the first step is recorded locally without a
        // broadcast.
        RecordStepRpc();
        StartCoroutine(SinglePlayerAddScoreTimerIE());

        foreach (var p in allPawns)
        {
            // With no room the switch value is null and hits default, leaving the clocks unset.
            // t_3min_30s gives 180 s in total and 30 s per turn.
            switch (room?.roomUnique.timeLimitType)
            {
                default:
                    break;
                case TimeLimitType.NoLimit:
                    break;
                case TimeLimitType.t_3min_30s:
                    p.timeTotal = 180;
                    p.timeThisTurn = 30;
                    break;
                case TimeLimitType.t_10min_60s:
                    p.timeTotal = 600;
                    p.timeThisTurn = 60;
                    break;
            }
        }
    }
    protected IEnumerator SinglePlayerAddScoreTimerIE()
    {
        while (true)
        {
            // Every five minutes while InGame, sends 5 to the server. The coroutine ends at the
            // first check after the state leaves InGame.
            yield return new WaitForSeconds(5 * 60);
            if (state != GameState.InGame)
                yield break;
            DBManager.Instance.SingleModeTimerServerRpc(NetworkManager.Singleton.LocalClientId, (int)this.gameType, 5);
        }
    }
    public virtual bool IsMyTurn()
    {
        if (offlineMode)
            return true;
        if (ChessRoomManager.Instance.myRoom == null)
            return false;
        return allPawns[currentPawnID].playerID == NetworkManager.Singleton.LocalClientId;
    }
    private List<Vector3> toDraw = new List<Vector3>();
    private void OnDrawGizmos()
    {
        if (toDraw != null)
        {
            foreach (var v in toDraw)
            {
                Gizmos.color = new Color(1, 1, 1, 0.5f);
                Gizmos.DrawSphere(v, 0.1f);
            }
        }
    }

    public float aiThinkTime = 2f;
    protected virtual void Update()
    {
        if (state != GameState.InGame && state != GameState.Replay)
            return;
        UpdateTimeLimit();
        if (IsMyTurn())
        {
            // Clicks over UI elements are not passed to DoMouseClick.
            if (Utility.IsPointerOnUI())
                return;
            DoMouseClick();
        }
        else
        {
            var room = ChessRoomManager.Instance.myRoom;
            // The AI moves once aiThinkTime seconds have passed since the last turn change, then
            // draws a new delay of 1 to 4 seconds for its next move.
            if (room != null && room.isAI && Time.time - nextPawnTimestamp >= aiThinkTime)
            {
                aiThinkTime = Random.Range(1f, 4f);
                AIMove();
            }
        }
    }
    protected virtual void AIMove()
    {
        // The move comes first, then the turn change, then step recording and the winner check, so
        // the recorded step follows the turn change.
        AIRandomMove();
        NextPawn();
        RecordStep();
        CheckWinner();
    }
    protected virtual void AIRandomMove()
    {
    }
    protected virtual int CheckWinner()
    {
        return -1;
    }

    protected float nextPawnTimestamp;
    protected virtual void UpdateTimeLimit()
    {
        // Clocks only run in a room that has a time limit.
        if (ChessRoomManager.Instance == null || ChessRoomManager.Instance.myRoom == null)
            return;
        if (ChessRoomManager.Instance.myRoom.roomUnique.timeLimitType == TimeLimitType.NoLimit)
            return;
        // The per-turn allowance runs down first, and the total bank only after it reaches zero.
        // When both are used up, only the client whose myPawnID is the current pawn calls
        // GameOver, which broadcasts the loss.
        if (allPawns[currentPawnID].timeThisTurn > 0)
        {
            allPawns[currentPawnID].timeThisTurn -= Time.deltaTime;
        }
        else if (allPawns[currentPawnID].timeTotal > 0)
        {
            allPawns[currentPawnID].timeTotal -= Time.deltaTime;
        }
        else
        {
            if (currentPawnID == myPawnID)
            {
                GameOver(myPawnID);
            }
        }
        // Clamping removes the last frame's overshoot, e.g. 0.01 s left minus a 0.016 s frame
        // gives -0.006, stored as 0.
        allPawns[currentPawnID].timeThisTurn = Mathf.Max(0, allPawns[currentPawnID].timeThisTurn);
        allPawns[currentPawnID].timeTotal = Mathf.Max(0, allPawns[currentPawnID].timeTotal);
        GameUI.SetTime(allPawns[currentPawnID].timeTotal, allPawns[currentPawnID].timeThisTurn);
    }
    protected virtual void DoMouseClick()
    {
    }
    protected virtual void NextPawn()
    {
        // Only the client ending the turn raises the server step count; NextPawnRpc then advances
        // the turn here and on the other clients.
        ChessRoomManager.Instance.StepAddServerRpc(NetworkManager.Singleton.LocalClientId);
        NextPawnRpc();
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(NextPawnRpc));
    }
    protected virtual void NextPawnRpc()
    {
        // When every pawn is dead the turn does not move, which also bounds the recursion below.
        if (DeadPawnCount() == allPawns.Length)
            return;
        // Example: with 4 pawns, currentPawnID 3 wraps to 0.
        currentPawnID++;
        currentPawnID %= allPawns.Length;
        var room = ChessRoomManager.Instance.myRoom;
        if (room != null)
        {
            GameUI.txt_name.text = room.GetName(allPawns[currentPawnID].playerIndexInRoom);
            // totalSteps grows on every advance, including skips over dead pawns.
            room.totalSteps++;
        }
        else
        {
            GameUI.txt_name.text = "";
        }
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;

        // Offline, myPawnID follows the current pawn, so one device plays every side.
        if (offlineMode || allPawns[currentPawnID].playerID == NetworkManager.Singleton.LocalClientId)
        {
            myPawnID = currentPawnID;
            GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;
        }
        // Resets the time that Update measures the AI delay from.
        nextPawnTimestamp = Time.time;
        // A dead pawn without takeOver is skipped by recursion. Because not every pawn is dead,
        // this stops within one full cycle.
        if (allPawns[currentPawnID].isDead && !allPawns[currentPawnID].takeOver)
        {
            NextPawnRpc();
        }
        else if (state == GameState.InGame)
        {
            // Only the per-turn allowance is refilled; the total bank carries over.
            if (ChessRoomManager.Instance.myRoom.roomUnique.timeLimitType == TimeLimitType.t_10min_60s)
                allPawns[currentPawnID].timeThisTurn = 60;
            else if (ChessRoomManager.Instance.myRoom.roomUnique.timeLimitType == TimeLimitType.t_3min_30s)
                allPawns[currentPawnID].timeThisTurn = 30;
        }
    }

    protected int DeadPawnCount()
    {
        int count = 0;
        foreach (var pawn in allPawns)
        {
            if (pawn.isDead)
                count++;
        }
        return count;
    }

    protected int DeadOtherPlayerCount()
    {
        int count = 0;
        foreach (var pawn in allPawns)
        {
            // Excludes only the pawn at myPawnID, not other pawns owned by the same player.
            if (pawn.isDead && pawn != allPawns[myPawnID])
                count++;
        }
        return count;
    }
    protected int DeadPawnCountByPlayerId(ulong p)
    {
        int count = 0;
        foreach (var pawn in allPawns)
        {
            if (pawn.isDead && pawn.playerID == p)
                count++;
        }
        return count;
    }

}
