/*
 * Plays Go on a 3D grid where stones connect through direct neighbours. A move is applied
 * tentatively as ChessGridChange steps: place the stone, then remove every opposing stone left
 * without liberties. Everything is undone if the move retakes a single stone just captured by a
 * single-stone capture, or if the placed stone has no liberties. Accepted moves are committed in
 * one SetManyGridState call, and lastStepInfo is rebuilt locally and on the other player through
 * UpdateStepInfoRPC. Territory counts from Go12_ResultManager either preview the score or end the
 * game.
 */
using System.Linq;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager3D_Go : GameManager3D
{
    /// <summary>
    /// Placed and captured cells of the latest accepted move. GameStart resets it, and the retake
    /// check reads it on the next move.
    /// </summary>
    private StepInfo lastStepInfo;
    public override void OnEnable()
    {
        // OnDisable removes the same handlers, so re-enabling never attaches a second copy.
        base.OnEnable();
        (GameUI as GameUI3D).OnGiveUp += OnGiveUp;
        (GameUI as GameUI3D).OnCalculate += OnCalculate;
        (GameUI as GameUI3D).OnGameOverClicked += OnGameOverClick;
        (GameUI as GameUI3D).OnCloseCalculatePanel += OnCloseCalculatePanel;

    }
    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as GameUI3D).OnGiveUp -= OnGiveUp;
        (GameUI as GameUI3D).OnCalculate -= OnCalculate;
        (GameUI as GameUI3D).OnGameOverClicked -= OnGameOverClick;
        (GameUI as GameUI3D).OnCloseCalculatePanel -= OnCloseCalculatePanel;
    }

    protected virtual void OnCloseCalculatePanel()
    {
        // Hides the territory crosses that OnCalculate marked.
        foreach(var v in modelMgr3D.chessGrid3Ds)
        {
            v.Piece.ShowCross(false,false);
        }
    }

    private void OnGameOverClick()
    {
        if(state == GameState.Replay)
        {
            // During replay the button loads scene index 1 instead of scoring.
            SceneManager.LoadScene(1);
            return;
        }
        if (!IsMyTurn() || state != GameState.InGame)
            return;
        RoomInfo room = ChessRoomManager.Instance.myRoom;
        // Ending by score is refused before 40 total moves in a mini room, or before 120
        // otherwise.
        int least = room.roomUnique.isMini ? 40 : 120;
        if (room.totalSteps < least)
        {
            string c = $"还不到{least}步，不能结束对弈!";
            string e = $"It's less than {least} moves,you can't end game!";
            GameUI.ShowInfo(Menu.isCn ? c : e);
            return;
        }
        List<ChessGridBase> grids = new List<ChessGridBase>();
        foreach (var v in modelMgr3D.chessGrid3Ds)
        {
            grids.Add(v);
        }
        Go12_ResultManager.CalculateResult(grids, modelMgr3D.GetDirectNeighbors, modelMgr3D.GetBiasNeighbours, out var blackTerritory, out var whiteTerritory);
        float blackscore = blackTerritory.Count;
        // Black loses 3.75 and white gains 3.75, so the integer counts can never tie. For example,
        // 60 black and 50 white cells give 56.25 against 53.75, so loseID is 1.
        blackscore -= 3.75f;
        float whitescore = whiteTerritory.Count;
        whitescore += 3.75f;
        int loseID = blackscore > whitescore ? 1 : 0;
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(GameOverWithScoreRpc), loseID, true,blackscore,whitescore);
        GameOverWithScoreRpc(loseID, true,blackscore,whitescore);//要先发出去，不然nowPlayer会改变
    }

    private void OnGiveUp()
    {
        if (!IsMyTurn())
            return;
        // Giving up only hands over the turn; no stone is placed or removed.
        NextPawn();
    }

    protected override void GameStart()
    {
        base.GameStart();
        lastStepInfo = new StepInfo();
    }

    protected override void ProcessMessage(string m, NetworkParas p)
    {
        base.ProcessMessage(m, p);
        if(m == nameof(GameOverWithScoreRpc))
        {
            // Arguments arrive under keys "0" to "3" in the order they were passed to
            // SendMessageToRoomPlayer.
            GameOverWithScoreRpc(p.data.GetInt("0"), p.data.GetBool("1"), p.data.GetFloat("2"), p.data.GetFloat("3"));
        }
        if (m == nameof(UpdateStepInfoRPC))
        {
            // Captured coordinates travel as three separate arrays, which must be the same length.
            UpdateStepInfoRPC(p.data.GetInt("0"), p.data.GetInt("1"), p.data.GetInt("2"), p.data.GetJArray("3").AsIntArray(), p.data.GetJArray("4").AsIntArray(), p.data.GetJArray("5").AsIntArray());
        }
    }

    protected void GameOverWithScoreRpc(int loseID, bool showScore, float bS, float wS)
    {
        // Both players get the same loseID, and each derives its own result from its pawn ID
        // before leaving the room.
        state = GameState.Over;
        (GameUI as GameUI3D).SetWin(myPawnID != loseID, showScore,bS,wS);
        ScoreChange(myPawnID != loseID, false, false);
        ChessRoomManager.Instance.LocalUserLeaveRoom(ChessRoomManager.UserLeaveRoomReason.FinishGame);
    }

    private void OnCalculate()
    {

        List<ChessGridBase> grids = new List<ChessGridBase>();
        foreach (var v in modelMgr3D.chessGrid3Ds)
        {
            grids.Add(v);
        }
        // Uses the same count and offsets as the game-over path, but only shows them in a panel
        // with crosses on each side's cells; play continues.
        Go12_ResultManager.CalculateResult(grids, modelMgr3D.GetDirectNeighbors, modelMgr3D.GetBiasNeighbours,out var blackTerritory,out var whiteTerritory);
        float blackscore = blackTerritory.Count;
        blackscore -= 3.75f;
        float whitescore = whiteTerritory.Count;
        whitescore += 3.75f;
        (GameUI as GameUI3D).ShowScorePanel(blackscore, whitescore);
        foreach(var v in blackTerritory)
        {
            v.Piece.ShowCross(true, true);
        }
        foreach (var v in whiteTerritory)
        {
            v.Piece.ShowCross(true, false);
        }
    }



    protected override void TryClick(ChessGrid3D g)
    {
        base.TryClick(g);
        if (g.Piece.state != GridBWState.Null) return;

        GridBWState my = GetMyState();
        GridBWState other = my == GridBWState.Black ? GridBWState.White : GridBWState.Black;
        List<ChessGridChange> changes = new List<ChessGridChange>();
        ChessGridChange current = new ChessGridChange(g, my);
        // Do places the stone before captures are searched, so opposing stones next to it have
        // already lost that liberty.
        current.Do();
        changes.Add(current);


        List<ChessGrid3D> removedGrids = new List<ChessGrid3D>();
        foreach (var v in modelMgr3D.chessGrid3Ds)
        {
            if (v.State == other)
            {
                // Each opposing stone is tested separately with fresh visited sets, and every one
                // with zero liberties is collected.
                Go12_ResultManager.GetQi(modelMgr3D.GetDirectNeighbors, v, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int qi);
                if (qi == 0)
                {
                    removedGrids.Add(v);
                }
            }
        }

        foreach (var v in removedGrids)
        {
            ChessGridChange removal = new ChessGridChange(v, GridBWState.Null);
            removal.Do();
            changes.Add(removal);
        }

        // A single capture that takes back the stone which made the previous single capture is
        // reverted in full, leaving the board unchanged.
        if (removedGrids.Count == 1 && lastStepInfo.otherChanges.Count == 1)//打劫
        {
            if (removedGrids[0] == lastStepInfo.current.target)
            {
                foreach (var v in changes)
                {
                    v.UnDo();
                }
                changes.Clear();
                return;
            }
        }

        // The own-liberty test comes after captures are removed, so a move into its last liberty
        // that captures is still allowed.
        Go12_ResultManager.GetQi(modelMgr3D.GetDirectNeighbors, g, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int ownQi);//判断自杀
        if (ownQi == 0)
        {
            foreach (var v in changes)
            {
                v.UnDo();
            }
            changes.Clear();
            return;
        }


        // Only accepted moves reach this point; every change is then applied to the model in one
        // call.
        Vector3Int[] coords = changes.Select(v => (v.target as ChessGrid3D).coord).ToArray();//经过判定后，状态才修改
        GridBWState[] newstate = changes.Select(v => v.newState).ToArray();
        modelMgr3D.SetManyGridState(coords, newstate, true,true);

        // This runs locally and is sent to the other player, so both hold the same previous move.
        // It reads the placed cell's state, so it must follow the state update.
        UpdateStepInfoRPC(g.coord.x, g.coord.y, g.coord.z, removedGrids.Select(v => v.coord.x).ToArray(), removedGrids.Select(v => v.coord.y).ToArray(), removedGrids.Select(v => v.coord.z).ToArray());
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(UpdateStepInfoRPC),g.coord.x,g.coord.y,g.coord.z, removedGrids.Select(v => v.coord.x).ToArray(), removedGrids.Select(v => v.coord.y).ToArray(), removedGrids.Select(v => v.coord.z).ToArray());
        NextPawn();
        CalCulateNum();
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(CalCulateNum));

        if (state == GameState.InGame)
            RecordStep();
    }

    protected override void AIRandomMove()
    {

        // The AI plays other and captures stones of the local player's colour.
        GridBWState my = GetMyState();
        GridBWState other = my == GridBWState.Black ? GridBWState.White : GridBWState.Black;
        int w = modelMgr3D.chessGrid3Ds.GetLength(0);
        int h = modelMgr3D.chessGrid3Ds.GetLength(1);
        int d = modelMgr3D.chessGrid3Ds.GetLength(2);
        List<ChessGrid3D> all = new List<ChessGrid3D>(w * h * d);
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                for(int k = 0; k < d; k++)
                {
                    if (modelMgr3D.chessGrid3Ds[i,j,k].State == GridBWState.Null)
                    {
                        all.Add(modelMgr3D.chessGrid3Ds[i, j, k]);
                    }
                }
            }
        }
        // Empty cells are tried in shuffled order, and the first one that passes the capture,
        // retake and own-liberty rules of TryClick is played.
        all.ShuffleList();
        bool find = false;
        foreach (ChessGrid3D g in all)
        {
            List<ChessGridChange> changes = new List<ChessGridChange>();
            ChessGridChange current = new ChessGridChange(g, other);
            current.Do();
            changes.Add(current);

            List<ChessGrid3D> removedGrids = new List<ChessGrid3D>();
            foreach (var v in modelMgr3D.chessGrid3Ds)
            {
                if (v.State == my)
                {
                    Go12_ResultManager.GetQi(modelMgr3D.GetDirectNeighbors, v, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int qi);
                    if (qi == 0)
                    {
                        removedGrids.Add(v);
                    }
                }
            }

            foreach (var v in removedGrids)
            {
                ChessGridChange removal = new ChessGridChange(v, GridBWState.Null);
                removal.Do();
                changes.Add(removal);
            }

            if(removedGrids.Count == 1 && lastStepInfo.otherChanges.Count == 1)//打劫
            {
                if (removedGrids[0] == lastStepInfo.current.target)
                {
                    foreach (var v in changes)
                    {
                        v.UnDo();
                    }
                    changes.Clear();
                    continue;
                }
            }

            Go12_ResultManager.GetQi(modelMgr3D.GetDirectNeighbors, g, new HashSet<ChessGridBase>(), new HashSet<ChessGridBase>(), out int ownQi);//判断自杀
            if (ownQi == 0)
            {
                foreach (var v in changes)
                {
                    v.UnDo();
                }
                changes.Clear();
                continue;
            }

            find = true;
            Vector3Int[] coords = changes.Select(v => (v.target as ChessGrid3D).coord).ToArray();//经过判定后，状态才修改
            GridBWState[] newstate = changes.Select(v => v.newState).ToArray();
            modelMgr3D.SetManyGridState(coords, newstate,true,true);

            UpdateStepInfoRPC(g.coord.x, g.coord.y, g.coord.z, removedGrids.Select(v => v.coord.x).ToArray(), removedGrids.Select(v => v.coord.y).ToArray(), removedGrids.Select(v => v.coord.z).ToArray());
            CalCulateNum();

            break;
        }
        if (!find)
        {
            // When no empty cell is legal, the AI makes no move.
            Debug.Log("No move,skip");
        }
    }

    private void UpdateStepInfoRPC(int currentGridX, int currentGridY, int currentGridZ, int[] removedGridsX, int[] removedGridsY, int[] removedGridsZ)
    {
        // Rebuilds the record from coordinates, reading the placed cell's current state and
        // storing captured cells as empty.
        lastStepInfo = new StepInfo();
        ChessGrid3D current = modelMgr3D.Get(new Vector3Int(currentGridX, currentGridY, currentGridZ));
        lastStepInfo.current = new ChessGridChange(current, current.State);
        // The loop length comes from the X array; Y and Z are indexed in step with it.
        for (int i = 0; i < removedGridsX.Length; i++)
        {
            lastStepInfo.otherChanges.Add(new ChessGridChange(modelMgr3D.Get(new Vector3Int(removedGridsX[i], removedGridsY[i], removedGridsZ[i])), GridBWState.Null));
        }
    }
}
