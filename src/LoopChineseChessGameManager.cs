/*
 * Runs the loop-board chess match. It sets up the model and, in AI rooms, an AI for the other
 * pawn, turns mouse clicks on the board into selections and moves sent through the model, and ends
 * the game when a general is taken or two generals face each other on a column. Win checks and
 * step records read only the first board in Model.chessBoards, while replay restores every board
 * from those records. RecordStepRpc writes each grid's piece state and the last-move mark as
 * "x|y", and ReplayProgressUpdated reads them back in the same grid order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class LoopChineseChessGameManager : ChineseChessGameManager
{
    protected virtual LoopChineseChessModelManager Model { get; set; }


    /// <summary>
    /// Target coordinate of the AI's latest move, set in AIRandomMove.
    /// </summary>
    protected Vector2Int aiLastStep;
    protected LoopChineseChessAIBase ai;
    protected override void Awake()
    {
        base.Awake();
        // Finds the scene's model manager once; the rest of the class reaches the boards through
        // it.
        Model = FindAnyObjectByType<LoopChineseChessModelManager>();
    }

    protected override void GameStart()
    {
        // The model is set up before base.GameStart runs.
        Model.InitModel();
        base.GameStart();
        if (ChessRoomManager.Instance.myRoom != null && ChessRoomManager.Instance.myRoom.isAI)
        {
            // The AI plays the pawn that is not myPawnID; with two pawns, (myPawnID + 1) % 2 picks
            // the other index.
            ai = new LoopChineseChessAI_v3(Model, allPawns[(myPawnID + 1) % 2]);
        }
    }

    public override void OnEnable()
    {
        // Scrolling held on the UI buttons is forwarded to the model; OnDisable removes the
        // handler again.
        base.OnEnable();
        (GameUI as LoopChineseChessGameUI).onScroll += OnScroll;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as LoopChineseChessGameUI).onScroll -= OnScroll;
    }

    private void OnScroll(int dir)
    {
        Model.Scroll(dir);
    }

    protected override void DoMouseClick()
    {
        base.DoMouseClick();
        if (Input.GetMouseButtonDown(0))
        {
            Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only hits within 100 units on an object tagged Board count.
            if (Physics.Raycast(r, out RaycastHit rh, 100f) && rh.transform.CompareTag("Board"))
            {
                var grid = Model.WorldToGrid(rh.point);
                // A hit point that maps to no grid is ignored.
                if (grid == null)
                    return;

                #region MyPawnID Control

                // A first selection must be one of my pieces; otherSelect moves the selection to
                // another grid whose piece has the same owner name as the selected one.
                bool select = Model.currentSelected == null && grid.Piece != null && grid.Piece.owner.index == myPawnID;
                bool otherSelect = Model.currentSelected != null &&
                         grid.Piece != null &&
                         Model.currentSelected != grid &&
                         Model.currentSelected.Piece.owner.index == myPawnID &&
                         Model.currentSelected.Piece.owner.pawnName == grid.Piece.owner.pawnName;
                if (select || otherSelect)
                {
                    Model.Network_SelectChess(grid);
                    var list = (grid.Piece as ChinesePieceBase).GetMoveable();
                    // The selected grid is added so it is highlighted along with its targets.
                    list.Add(grid);
                    Model.SetHighlights(list);
                    return;
                }

                // A move needs a selection and a target that is empty or held by the other pawn,
                // and the target must be among the selected piece's moveable grids.
                bool moveOnly = Model.currentSelected != null && grid.Piece == null;
                bool moveAndKill = Model.currentSelected != null && grid.Piece != null && grid.Piece.owner != allPawns[myPawnID];
                if ((moveOnly || moveAndKill) &&
                    (Model.currentSelected.Piece as ChinesePieceBase).GetMoveable().Contains(grid))
                {
                    // Whether the move takes the opposing general is read before the move is sent.
                    bool win = grid.Piece != null && (grid.Piece as ChinesePieceBase).type == ChinesePieceType.将;
                    Model.Network_MoveChess(Model.currentSelected.coord, grid.coord);
                    Model.ClearHighlights();
                    Model.Network_SelectChess(null);
                    var bFacingWang = CheckWangFacing();
                    if (win)
                    {
                        GameOverWinPara(grid.Piece.owner.index);
                    }
                    else if (bFacingWang)
                    {
                        GameOver(myPawnID, false);
                    }
                    else
                    {
                        NextPawn();
                    }

                    // A step is recorded only while the game is running or has just ended.
                    if (state == GameState.InGame || state == GameState.Over)
                        RecordStep();
                }

                #endregion
            }
        }
    }

    protected override void AIRandomMove()
    {
        // The move comes from the AI search, and its target coordinate is kept in aiLastStep.
        ai.AIBestMove(out var from, out var to);
        aiLastStep = to.coord;
        Model.Network_MoveChess(from.coord, to.coord);
    }

    protected override int CheckWinner()
    {
        // Looks for my general on the first board only.
        var myWangs = Model.chessBoards[0].Grids.Where(v => v.Piece != null && v.Piece.owner.index == myPawnID
                                                            && (v.Piece as LoopChineseChessPieceBase).type == ChinesePieceType.将);
        var bMyWangLose = myWangs.FirstOrDefault() == null;
        var bFacingWang = CheckWangFacing();
        if (bMyWangLose)
        {
            GameOver(myPawnID, false);
            return 1;
        }
        else if (bFacingWang)
        {
            GameOverWinPara(myPawnID);
            return 0;
        }

        return -1;
    }

    protected override bool CheckWangFacing()
    {
        // Takes the first general found and walks along its column, first in +y and then in -y.
        var wangPieces = Model.chessBoards[0].Grids.Where(v => v.Piece != null && (v.Piece as LoopChineseChessPieceBase).type == ChinesePieceType.将).ToArray();
        var coord = wangPieces[0].coord;
        var grid = Model.chessBoards[0][coord + new Vector2Int(0, 1)];
        // The walk stops at the first occupied grid and relies on the board indexer returning a
        // grid for every coordinate it reaches.
        while (grid.Piece == null)
        {
            grid = Model.chessBoards[0][grid.coord + new Vector2Int(0, 1)];
        }

        // The generals count as facing only when that first piece is a general of the other owner.
        if (grid.Piece.owner != wangPieces[0].Piece.owner && (grid.Piece as LoopChineseChessPieceBase).type == ChinesePieceType.将)
        {
            return true;
        }

        grid = Model.chessBoards[0][coord + new Vector2Int(0, -1)];
        while (grid.Piece == null)
        {
            grid = Model.chessBoards[0][grid.coord + new Vector2Int(0, -1)];
        }

        if (grid.Piece.owner != wangPieces[0].Piece.owner && (grid.Piece as LoopChineseChessPieceBase).type == ChinesePieceType.将)
        {
            return true;
        }

        return false;
    }

    protected override void ReplayProgressUpdated(float p)
    {
        base.ReplayProgressUpdated(p);
        // currentPawnID comes back together with the grid list, the per-grid states and the
        // last-step string for progress p.
        currentPawnID = progressRecorder.GetStepAt(p, out List<ChineseChessGrid> grids, out List<GridStateRecord> chesses, out var strLastStep);

        foreach (LoopChineseChessboard board in Model.chessBoards)
        {
            // Every board gets the same states by grid index, so all boards must share one grid
            // order.
            for (int i = 0; i < grids.Count; i++)
            {
                (board.Grids[i] as ChineseChessGrid).ClearAndCreateChess(chesses[i].pawnName, chesses[i].prefabName);
                if ((board.Grids[i] as ChineseChessGrid).Piece != null)
                {
                    (board.Grids[i].Piece as ChinesePieceBase).RestorePieceData(chesses[i].chessData);
                }
            }
        }

        // The view switches to the side to move at that step, and both labels show its name.
        myPawnID = currentPawnID;
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;
        // RecordStepRpc stores the last step as "x|y"; an empty string means there is no mark.
        var strs = strLastStep.Split('|');
        if (strLastStep != "")
        {
            int x = int.Parse(strs[0]);
            int y = int.Parse(strs[1]);
            List<ChessGridBase> list = new List<ChessGridBase>();
            List<Transform> listTrans = new List<Transform>();
            foreach (var chessboard in Model.chessBoards)
            {
                // The same coordinate is marked on every board.
                list.Add(chessboard[new Vector2Int(x, y)]);
                listTrans.Add(chessboard.chessboardTrans);
            }

            Model.LastStepMark(list, listTrans);
        }
        else
        {
            Model.LastStepMark(null, null);
        }

        // Selection and highlights are cleared so none carry over from before the jump.
        Model.Network_SelectChess(null);
        Model.SetHighlights(null);
    }

    protected override void RecordStepRpc()
    {
        var gridList = new List<ChineseChessGrid>();
        var chessList = new List<GridStateRecord>();
        // Snapshots the first board in grid order; the index lines up with the replay loop.
        for (int i = 0; i < Model.chessBoards[0].Grids.Count; i++)
        {
            gridList.Add(Model.chessBoards[0].Grids[i] as ChineseChessGrid);
            if ((Model.chessBoards[0].Grids[i] as ChineseChessGrid).Piece == null)
            {
                // Empty grids are stored as three empty strings, so both lists keep one entry per
                // grid.
                chessList.Add(new GridStateRecord("", "", ""));
            }
            else
            {
                chessList.Add(new GridStateRecord(
                    (Model.chessBoards[0].Grids[i] as ChineseChessGrid).Piece.owner.pawnName,
                    (Model.chessBoards[0].Grids[i] as ChineseChessGrid).Piece.transform.name,
                    ((Model.chessBoards[0].Grids[i] as ChineseChessGrid).Piece as ChinesePieceBase).GetPieceData()
                ));
            }
        }

        string strLastStep = "";
        if (Model.currentMarks != null && Model.currentMarks.Count > 0)
        {
            // Only the first mark's coordinate is saved.
            strLastStep = $"{Model.currentMarks[0].coord.x}|{Model.currentMarks[0].coord.y}";
        }

        progressRecorder.Record(gridList, chessList, currentPawnID, strLastStep);
    }
}
