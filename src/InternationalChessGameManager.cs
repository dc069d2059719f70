/*
 * Runs the chess match on top of the shared game manager: each left click during play records a
 * board snapshot, and every click or replay step rescans the board for 王 pieces under attack.
 * Check results are applied locally and broadcast as a "SetWangDangerRpc" message, which
 * ProcessMessage unpacks on receivers into the same SetWangDangerRpc call. RecordStepRpc and
 * ReplayProgressUpdated work as a pair: a snapshot stores one record per grid in Model.board.Grids
 * order plus the last-move mark as "x|y", and replay rebuilds the grids in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InternationalChessGameManager : GameManagerBase
{
    protected virtual InternationalChessModelManager Model { get; set; }

    protected override void Awake()
    {
        base.Awake();
        // Resolved once in Awake, so GameStart and every later call rely on a model object being
        // present in the scene.
        Model = GameObject.FindAnyObjectByType<InternationalChessModelManager>();
    }

    protected override void GameStart()
    {
        // The model builds its boards before the base start logic runs.
        Model.InitModel();
        base.GameStart();
    }

    protected override void ProcessMessage(string m, NetworkParas p)
    {
        base.ProcessMessage(m, p);
        switch (m)
        {
            case "SetWangDangerRpc":
                // Keys "0" and "1" follow the order of the object array sent by
                // Network_SetWangDanger: attackers first, checked pawns second.
                SetWangDangerRpc(p.data.GetJArray("0").AsIntArray().ToList(), p.data.GetJArray("1").AsIntArray().ToList());
                break;
        }
    }

    protected override void DoMouseClick()
    {
        base.DoMouseClick();
        if (Input.GetMouseButtonDown(0))
        {
            if (state == GameState.InGame)
            {
                // Snapshots are taken only while in game, but the check scan below runs on every
                // left click.
                RecordStep();
            }
            CheckWangDanger();
        }
    }

    /// <summary>
    /// Scans only Model.board. The killer and checkedPawns lists are parallel: entry i pairs a
    /// checked pawn with its first attacker found, and each checked pawn is listed once.
    /// </summary>
    protected virtual void CheckWangDanger()
    {
        List<int> killer = new List<int>();
        List<int> checkedPawns = new List<int>();

        foreach (var grid in Model.board.Grids)
        {
            if (grid.Piece == null)
            {
                continue;
            }
            if ((grid.Piece as InternationalChessPieceBase).type != InternationalChessPieceType.王)
            {
                continue;
            }

            foreach (var attackerGrid in Model.board.Grids)
            {
                if (attackerGrid.Piece == null)
                {
                    continue;
                }
                if (attackerGrid.Piece.owner == grid.Piece.owner)
                {
                    continue;
                }
                if (!(attackerGrid.Piece as InternationalChessPieceBase).IsReachable(grid as InternationalChessGrid))
                {
                    continue;
                }
                if (checkedPawns.Contains(grid.Piece.owner.index))
                {
                    continue;
                }
                // Stores owner indices, not grid positions; SetWangDangerRpc later uses them as
                // positions in allPawns.
                killer.Add(attackerGrid.Piece.owner.index);
                checkedPawns.Add(grid.Piece.owner.index);
            }
        }
        Network_SetWangDanger(killer, checkedPawns);
    }

    protected virtual void Network_SetWangDanger(List<int> killer, List<int> checkedPawns)
    {
        SetWangDangerRpc(killer, checkedPawns);
        // The sender updates its own labels directly; other room players reach the same method
        // through ProcessMessage.
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SetWangDangerRpc", new object[] { killer, checkedPawns });
    }

    protected virtual void SetWangDangerRpc(List<int> killer, List<int> checkedPawns)
    {
        string checkText = "";
        // Pairs are read by index, one line each; empty lists produce an empty label, which clears
        // an earlier warning.
        for (int i = 0; i < killer.Count; i++)
        {
            checkText = checkText + allPawns[checkedPawns[i]].pawnName + "被" + allPawns[killer[i]].pawnName + "将军";
            checkText += "\n";
        }
        (GameUI as InternationalChess_GameUI).txt_wangDanger.text = checkText;

        string deadText = "";
        // The dead list is rebuilt from every pawn's isDead flag on each call, independent of the
        // check lists.
        foreach (var p in allPawns)
        {
            if (p.isDead)
            {
                deadText = deadText + p.pawnName + "已被消灭";
                deadText += "\n";
            }
        }
        (GameUI as InternationalChess_GameUI).txt_diedPawn.text = deadText;
    }

    /// <summary>
    /// Counts turn advances; each NextPawnRpc adds one after the base handling.
    /// </summary>
    public int currentLoop = 0;
    protected override void NextPawnRpc()
    {
        base.NextPawnRpc();
        currentLoop++;
    }

    protected override void ReplayProgressUpdated(float p)
    {
        currentPawnID = progressRecorder.GetStepAt<InternationalChessGrid, GridStateRecord>(p, out var grids, out var records, out string boardMarkPos);

        // Grid i is rebuilt from record i, which holds only because RecordStepRpc walks
        // Model.board.Grids in the same order. Each grid is cleared first, so one whose record
        // names no loaded prefab ends up empty and gets no piece data.
        for (int i = 0; i < grids.Count; i++)
        {
            (Model.board.Grids[i] as InternationalChessGrid).ClearAndCreateChess(records[i].pawnName, records[i].prefabName);
            if (Model.board.Grids[i].Piece != null)
            {
                (Model.board.Grids[i].Piece as InternationalChessPieceBase).RestorePieceData(records[i].chessData);
            }
        }

        // The view switches to the player whose turn the snapshot holds.
        myPawnID = currentPawnID;
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;

        if (boardMarkPos != "")
        {
            // Format written by RecordStepRpc; for example "3|5" marks the grid at (3, 5).
            string[] arr = boardMarkPos.Split('|');
            int x = int.Parse(arr[0]);
            int y = int.Parse(arr[1]);

            Model.LastStepMarkSingle(Model.board[new Vector2Int(x, y)], null);
        }
        else
        {
            Model.LastStepMark(null, null);
        }

        // Selection and highlights are cleared, then the check labels are recomputed for the
        // restored position.
        Model.Network_SelectChess(null);
        Model.SetHighlights(null);

        CheckWangDanger();
    }

    protected override void RecordStepRpc()
    {
        List<InternationalChessGrid> grids = new List<InternationalChessGrid>();
        List<GridStateRecord> records = new List<GridStateRecord>();
        foreach (InternationalChessGrid g in Model.board.Grids)
        {
            grids.Add(g);
            if (g.Piece == null)
            {
                // Empty grids still get a record so that record i always matches grid i.
                records.Add(new GridStateRecord("", "", ""));
            }
            else
            {
                records.Add(new GridStateRecord(g.Piece.owner.pawnName, g.Piece.transform.name, (g.Piece as InternationalChessPieceBase).GetPieceData()));
            }
        }

        string markPos = "";
        if (Model.currentMarks != null && Model.currentMarks.Count > 0)
        {
            // Only the first mark is kept, as "x|y"; with no marks the stored string stays empty
            // and replay clears the mark.
            markPos = $"{Model.currentMarks[0].coord.x}|{Model.currentMarks[0].coord.y}";
        }

        progressRecorder.Record(grids, records, currentPawnID, markPos);
    }
}
