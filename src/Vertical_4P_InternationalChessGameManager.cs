/*
 * Runs a chess variant with four seats spread over several boards. It handles clicks in placement
 * mode, random AI moves, removal of seats whose 王 is gone, win and draw checks for one, two or
 * four players, score reporting, and step recording and replay. A click on a board collider is
 * mapped to a grid. That click becomes a select, move, capture, en passant or 车–王 swap, sent
 * through the Model's Network_ calls. Then the turn passes, a step is recorded and CheckWangDanger
 * recomputes which seats are threatened. The UI's mode buttons flip isRotationMode, which decides
 * whether DoMouseClick acts at all.
 */
using ExitGames.Client.Photon.StructWrapping;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class Vertical_4P_InternationalChessGameManager : InternationalChessGameManager
{
    /// <summary>
    /// Narrows the base Model to the vertical four-player model. It yields null if the base model
    /// is any other type, and every use of Model below depends on this cast.
    /// </summary>
    protected new Vertical_4P_InternationalChessModelManager Model => base.Model as Vertical_4P_InternationalChessModelManager;
    /// <summary>
    /// Holds seat indices in the order PawnDeadRpc received them. ScoreChange reads the first two
    /// entries to decide the four-player result.
    /// </summary>
    private List<int> pawnDeadOrders = new();
    /// <summary>
    /// Holds one camera Euler angle per seat. GameStart picks the local seat's entry, and
    /// OnSwitchCam cycles through all of them.
    /// </summary>
    public List<Vector3> pawnInitAngles;
    private ModelMovement modelMovement;
    /// <summary>
    /// Indexes pawnInitAngles for the camera-cycle button. It starts at 0 whatever the local seat
    /// is.
    /// </summary>
    private int camId = 0;
    /// <summary>
    /// While true, mouse input rotates or zooms the view through modelMovement.canMove, and
    /// DoMouseClick ignores clicks. While false, clicks select and move pieces.
    /// </summary>
    public bool isRotationMode = true;
    private bool is3D = true;

    protected override void Awake()
    {
        base.Awake();
        // Looks up ModelMovement once here. The camera and mode handlers below all expect a scene
        // instance to exist.
        modelMovement = FindAnyObjectByType<ModelMovement>();
    }

    protected override void ProcessMessage(string m, NetworkParas p)
    {
        base.ProcessMessage(m, p);
        // Handles the one extra message this variant adds, after the base has processed it. The
        // int arrays under keys "0" and "1" become the two lists passed to SetWangDangerRpc.
        if (m == "SetWangDangerRpc")
        {
            SetWangDangerRpc(p.data.GetJArray("0").AsIntArray().ToList(), p.data.GetJArray("1").AsIntArray().ToList());
        }
    }

    public override void OnEnable()
    {
        // Subscribes to four events of the variant UI. GameUI must be a
        // V4P_InternationalChessGameUI, or the cast gives null. OnDisable removes the same four
        // handlers, so enabling again does not add them twice.
        base.OnEnable();
        (GameUI as V4P_InternationalChessGameUI).OnSwitchMode += OnSwitchMode;
        (GameUI as V4P_InternationalChessGameUI).On3DModeClick += On3DMode;
        (GameUI as V4P_InternationalChessGameUI).OnAlphaSlide += OnAlphaChanged;
        (GameUI as V4P_InternationalChessGameUI).OnSwitchCam += OnSwitchCam;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as V4P_InternationalChessGameUI).OnSwitchMode -= OnSwitchMode;
        (GameUI as V4P_InternationalChessGameUI).On3DModeClick -= On3DMode;
        (GameUI as V4P_InternationalChessGameUI).OnAlphaSlide -= OnAlphaChanged;
        (GameUI as V4P_InternationalChessGameUI).OnSwitchCam -= OnSwitchCam;
    }

    private void OnSwitchCam()
    {
        // Wraps around the list. With four angles, camId runs 0, 1, 2, 3, 0.
        camId++;
        camId %= pawnInitAngles.Count;
        modelMovement.SetCamEuler(pawnInitAngles[camId], true);
    }

    private void OnSwitchMode()
    {
        // Swaps between view control and piece placement. The button label shows the text for the
        // new mode, and modelMovement.canMove follows the flag.
        isRotationMode = !isRotationMode;
        (GameUI as V4P_InternationalChessGameUI).btn_switch.GetComponentInChildren<Text>().text = isRotationMode ? LanguageDic.Instance.GetCurrentLanguage("旋转\n缩放") : LanguageDic.Instance.GetCurrentLanguage("落子\n模式");
        modelMovement.canMove = isRotationMode;
    }

    protected void On3DMode()
    {
        // Leaving 3D disables the mode and camera buttons and forces placement mode, since
        // isRotationMode becomes false. Returning to 3D enables them again and goes back to
        // rotation mode. The camera is reset to zero angles both ways.
        is3D = !is3D;
        (GameUI as V4P_InternationalChessGameUI).btn_switch.interactable = is3D;
        (GameUI as V4P_InternationalChessGameUI).btn_switchCam.interactable = is3D;
        (GameUI as V4P_InternationalChessGameUI).btn_3d.GetComponentInChildren<Text>().text = is3D ? "2D" : "3D";
        modelMovement.SetCamEuler(Vector3.zero, false);
        Model.Set3DMode(is3D);
        isRotationMode = is3D;
        (GameUI as V4P_InternationalChessGameUI).btn_switch.GetComponentInChildren<Text>().text = isRotationMode ? LanguageDic.Instance.GetCurrentLanguage("旋转\n缩放") : LanguageDic.Instance.GetCurrentLanguage("落子\n模式");
        modelMovement.canMove = isRotationMode;
    }

    protected override List<int> MasterRandomPawnOwnerList()
    {
        // Assigns seats to players by room size. With two players, seats alternate between players
        // 0 and 1. With one player, that player owns all four seats. Four or any other size uses
        // the base assignment.
        switch (ChessRoomManager.Instance.myRoom.maxPlayer)
        {
            case 4:
                return base.MasterRandomPawnOwnerList();
            case 2:
                return new() { 0, 1, 0, 1 };
            case 1:
                return new() { 0, 0, 0, 0 };
        }

        return base.MasterRandomPawnOwnerList();
    }

    protected override void SetPawnGroup()
    {
        base.SetPawnGroup();
        // In two-player rooms, the two groups pair the seats that MasterRandomPawnOwnerList gives
        // to the same player: 0 with 2, and 1 with 3.
        if (ChessRoomManager.Instance.myRoom.maxPlayer == 2)
        {
            pawnGroups.Add(new PawnGroup(new int[] { 0, 2 }));
            pawnGroups.Add(new PawnGroup(new int[] { 1, 3 }));
        }
    }

    private void OnAlphaChanged(float v)
    {
        Model.AlphaChange(v);
    }

    protected override void ScoreChange(bool win, bool draw, bool surrender)
    {
        // Base scoring is always told there was no surrender. This override only reports extra
        // scores in four-player rooms. A draw sends 0,0,0,1 for the local user and, in AI rooms,
        // for the names at positions 1 to 3.
        base.ScoreChange(win, draw, false);
        var room = ChessRoomManager.Instance.myRoom;
        if (room.maxPlayer != 4)
        {
            return;
        }
        if (draw)
        {
            DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, 0, 0, 0, 1);
            if (room.isAI)
            {
                DBManager.Instance.ScoreChangeServerRpc(room.GetName(1), (int)gameType, 0, 0, 0, 1);
                DBManager.Instance.ScoreChangeServerRpc(room.GetName(2), (int)gameType, 0, 0, 0, 1);
                DBManager.Instance.ScoreChangeServerRpc(room.GetName(3), (int)gameType, 0, 0, 0, 1);
            }
            return;
        }
        // Without surrender, elimination order decides the result. If the local seat is among the
        // first two eliminated, it gets -1,0,1,0 and the AI names get 1,1,0,0; otherwise the
        // values swap. For example, pawnDeadOrders [2,0] with myPawnID 0 takes the losing branch.
        // Fewer than two eliminations reports nothing.
        if (!surrender)
        {
            if (pawnDeadOrders.Count < 2)
            {
                return;
            }
            if (myPawnID == pawnDeadOrders[0] || myPawnID == pawnDeadOrders[1])
            {
                DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, -1, 0, 1, 0);
                if (room.isAI)
                {
                    DBManager.Instance.ScoreChangeServerRpc(room.GetName(1), (int)gameType, 1, 1, 0, 0);
                    DBManager.Instance.ScoreChangeServerRpc(room.GetName(2), (int)gameType, 1, 1, 0, 0);
                    DBManager.Instance.ScoreChangeServerRpc(room.GetName(3), (int)gameType, 1, 1, 0, 0);
                }
            }
            else
            {
                DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, 1, 1, 0, 0);
                if (room.isAI)
                {
                    DBManager.Instance.ScoreChangeServerRpc(room.GetName(1), (int)gameType, -1, 0, 1, 0);
                    DBManager.Instance.ScoreChangeServerRpc(room.GetName(2), (int)gameType, -1, 0, 1, 0);
                    DBManager.Instance.ScoreChangeServerRpc(room.GetName(3), (int)gameType, -1, 0, 1, 0);
                }
            }
        }
        else
        {
            // On surrender, the win flag picks the values. A win sends 1,1,0,0 for the local user
            // and -1,0,1,0 for the AI names; a loss swaps them.
            DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, win ? 1 : -1, win ? 1 : 0, win ? 0 : 1, 0);
            if (room.isAI)
            {
                DBManager.Instance.ScoreChangeServerRpc(room.GetName(1), (int)gameType, win ? -1 : 1, win ? 0 : 1, win ? 1 : 0, 0);
                DBManager.Instance.ScoreChangeServerRpc(room.GetName(2), (int)gameType, win ? -1 : 1, win ? 0 : 1, win ? 1 : 0, 0);
                DBManager.Instance.ScoreChangeServerRpc(room.GetName(3), (int)gameType, win ? -1 : 1, win ? 0 : 1, win ? 1 : 0, 0);
            }
        }
    }

    protected override void GameStart()
    {
        base.GameStart();
        // Starts the camera at the local seat's angle, so pawnInitAngles needs an entry for every
        // seat index.
        modelMovement.SetCamEuler(pawnInitAngles[myPawnID], false);
    }

    protected override void DoMouseClick()
    {
        // Ignores clicks in rotation mode. Only a left-button press in placement mode goes on.
        if (isRotationMode)
        {
            return;
        }
        InternationalChessGrid grid;
        if (Input.GetMouseButtonDown(0))
        {
            // Limits the ray to 100 units, and only colliders tagged Board count. The hit object's
            // sibling index picks the entry in Model.boards, so the board objects must share a
            // parent in the same order as that list.
            if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100))
            { return; }

            if (!hit.transform.CompareTag("Board"))
            {
                return;
            }
            var board = Model.boards[hit.transform.GetSiblingIndex()];
            grid = Model.WorldToGrid(board, hit.point);

            if (grid == null)
            {
                return;
            }

            // canSwap holds when a 王 is selected and the clicked grid holds a 车. It compares the
            // 王's owner with the clicked grid's owner, not with the 车's owner.
            bool canSwap = grid.Piece != null && (grid.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.车 && Model.currentSelected != null && (Model.currentSelected.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.王 && Model.currentSelected.Piece.owner == grid.owner;

            // Two clicks only select. One is a click on the local seat's own piece with nothing
            // selected. The other, not a swap, is a click on a different piece with the same
            // pawnName while a local piece is selected. Both highlight the piece's moves plus its
            // own grid.
            bool isPawn = Model.currentSelected == null && grid.Piece != null && grid.Piece.owner.index == myPawnID;
            bool isChangePawn = !canSwap && Model.currentSelected != null && grid.Piece != null && Model.currentSelected != grid && Model.currentSelected.Piece.owner.index == myPawnID && Model.currentSelected.Piece.owner.pawnName == grid.Piece.owner.pawnName;

            if (isPawn || isChangePawn)
            {
                Model.Network_SelectChess(grid);
                var list = (grid.Piece as InternationalChessPieceBase).GetMoveable();
                list.Add(grid);
                Model.SetHighlights(list);
                return;
            }

            // isMove needs an empty target; isKill needs a piece not owned by the local seat.
            // Move, kill and swap alike still require the target to be in the selected piece's
            // GetMoveable list.
            var isMove = Model.currentSelected != null && grid.Piece == null;
            var isKill = Model.currentSelected != null && grid.Piece != null && grid.Piece.owner != allPawns[myPawnID];

            if (!isMove && !isKill && !canSwap)
            {
                return;
            }

            if (!(Model.currentSelected.Piece as InternationalChessPieceBase).GetMoveable().Contains(grid))
            {
                return;
            }

            // killPawn stays -1 unless the captured piece is another owner's 王. Then it holds that
            // seat's index, so the seat can be eliminated after the move.
            var killPawn = -1;
            if (isKill)
            {
                if (grid.Piece != null && (grid.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.王 && Model.currentSelected != null && grid.Piece.owner != Model.currentSelected.Piece.owner)
                {
                    killPawn = grid.Piece.owner.index;
                }

                KillEffect(grid as Vertical_4P_InternationalChessGrid);
                Model.Network_MoveChess(Model.currentSelected.ParentBoard as InternationalChessboard, Model.currentSelected.coord, grid.ParentBoard as InternationalChessboard, grid.coord);
            }
            else if (isMove)
            {
                if ((Model.currentSelected.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.兵)
                {
                    // En passant checks the square one step behind the target against the pawn's
                    // forwardDir. With forwardDir 1 and target (3,5), it checks (3,4). That
                    // square's piece is removed only if it is an enemy pawn flagged CanBePassant.
                    var other = Model.currentSelected.Piece.ParentGrid.ParentBoard[grid.coord - new Vector2Int(0, (Model.currentSelected.Piece as InternationalChessPiece_Bing).forwardDir)];
                    if (other != null && other.Piece != null && other.Piece.owner != Model.currentSelected.Piece.owner && (other.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.兵 && (other.Piece as InternationalChessPiece_Bing).CanBePassant)
                    {
                        KillEffect(other as Vertical_4P_InternationalChessGrid);
                        Model.Network_ClearChess(other.ParentBoard as InternationalChessboard, other.coord);
                    }
                }

                Model.Network_MoveChess(Model.currentSelected.ParentBoard as InternationalChessboard, Model.currentSelected.coord, grid.ParentBoard as InternationalChessboard, grid.coord);
            }
            else
            {
                // Handles the remaining 车–王 swap case, which exchanges the two pieces instead of
                // moving one.
                Model.Network_SwapPiecePosition(Model.currentSelected.ParentBoard as InternationalChessboard, Model.currentSelected.coord, grid.ParentBoard as InternationalChessboard, grid.coord);
            }

            Model.ClearHighlights();
            Model.Network_SelectChess(null);
            if (killPawn != -1)
            {
                PawnDead(killPawn);
                var maxPlayer = ChessRoomManager.Instance.myRoom.maxPlayer;
                // With one or four players, the local seat wins once three seats are dead. With
                // two players, it wins once both of the other client's seats are dead. Example: if
                // seats 1 and 2 already fell, capturing seat 3's 王 makes DeadPawnCount 3.
                if (maxPlayer == 1 || maxPlayer == 4)
                {
                    if (DeadPawnCount() == 3)
                    {
                        GameOverWinPara(myPawnID);
                    }
                }
                else
                {
                    var other = ChessRoomManager.Instance.TwoPlayerRoomOtherClientID;
                    if (DeadPawnCountByPlayerId(other) == 2)
                    {
                        GameOverWinPara(myPawnID);
                    }
                }
            }

            //兵换子
            if (grid.Piece != null && grid.Piece.owner == allPawns[myPawnID] && grid.Piece is InternationalChessPiece_Bing && (grid.Piece as InternationalChessPiece_Bing).CanChange && !IsGroup(grid.Piece.owner.index, grid.owner.index))
            {
                (GameUI as InternationalChess_GameUI).ShowBingChange((int v) =>
                {
                    // Maps choices from ShowBingChange: 0 to 后, 1 to 车, 2 to 马 and 3 to 象. Any
                    // other value leaves 王.
                    InternationalChessPieceType type = InternationalChessPieceType.王;
                    switch (v)
                    {
                        case 0:
                            type = InternationalChessPieceType.后;
                            break;
                        case 1:
                            type = InternationalChessPieceType.车;
                            break;
                        case 2:
                            type = InternationalChessPieceType.马;
                            break;
                        case 3:
                            type = InternationalChessPieceType.象;
                            break;
                    }

                    Model.Network_SwitchPiece(grid.ParentBoard as InternationalChessboard, grid.coord, type);
                    // The turn passes, and the step is recorded, only once a promotion choice is made.
                    NextPawn();
                    if (state == GameState.InGame)
                    {
                        RecordStep();
                    }
                });
            }
            else
            {
                // Without promotion, the turn passes at once. RecordStep is skipped once state is
                // no longer InGame.
                NextPawn();

                if (state == GameState.InGame)
                {
                    RecordStep();
                }
            }

            // Recomputes threat state for all seats after the move has been sent.
            CheckWangDanger();
        }
    }

    protected override void AIRandomMove()
    {
        // Gathers every piece of the seat to move from all boards. It then draws pieces at random,
        // dropping any with no moves, until one can move or none remain.
        var list = new List<InternationalChessPieceBase>();
        foreach (var board in Model.boards)
        {
            foreach (var grid in board.Grids)
            {
                if (grid.Piece != null && grid.Piece.owner.index == currentPawnID)
                {
                    list.Add(grid.Piece as InternationalChessPieceBase);
                }
            }
        }

        while (list.Count > 0)
        {
            var piece = list[UnityEngine.Random.Range(0, list.Count)];
            var moveables = piece.GetMoveable();
            if (moveables.Count > 0)
            {
                var grid = moveables[UnityEngine.Random.Range(0, moveables.Count)];

                bool isMove = grid.Piece == null;
                bool isKill = grid.Piece != null && grid.Piece.owner != allPawns[currentPawnID];

                // Ends the attempt without moving if the drawn target holds the seat's own piece.
                if (!isMove && !isKill)
                {
                    break;
                }

                Model.Network_MoveChess(piece.ParentGrid.ParentBoard as Vertical_4P_InternationalChessBoard, piece.ParentGrid.coord, grid.ParentBoard as Vertical_4P_InternationalChessBoard, grid.coord);
                if (!isKill)
                {
                    break;
                }

                // Spawns the capture effect on the target grid after the move has been sent.
                KillEffect(grid as Vertical_4P_InternationalChessGrid);
                break;
            }
            else
            {
                list.Remove(piece);
            }
        }

        CheckWangDanger();
    }

    protected override int CheckWinner()
    {
        // Marks any living seat with no 王 on any board as dead first, so the counts below include
        // seats lost this turn.
        foreach (var p in allPawns)
        {
            if (p.isDead)
            {
                continue;
            }

            InternationalChessPieceBase wang = null;
            foreach (var board in Model.boards)
            {
                foreach (var grid in board.Grids)
                {
                    if (grid.Piece == null || grid.Piece.owner != p)
                    {
                        continue;
                    }

                    if ((grid.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.王)
                    {
                        wang = grid.Piece as InternationalChessPieceBase;
                    }
                }
            }

            if (wang == null)
            {
                PawnDead(p.index);
            }
        }

        int maxPlayer = ChessRoomManager.Instance.myRoom.maxPlayer;
        // Returns the winner's seat, -2 for a draw when all four seats are dead, or -1 while play
        // goes on. Two-player rooms return myPawnID when the other client has lost both seats, and
        // (myPawnID + 1) % 2 when the local client has; myPawnID 2 gives 1.
        if (maxPlayer == 1 || maxPlayer == 4)
        {
            if (DeadPawnCount() == 3)
            {
                var winner = allPawns.Where(v => !v.isDead).FirstOrDefault().index;
                GameOverWinPara(winner);
                return winner;
            }
            else if (DeadPawnCount() == 4)
            {
                GameOverDraw();
                return -2;
            }
        }
        else if (maxPlayer == 2)
        {
            var other = ChessRoomManager.Instance.TwoPlayerRoomOtherClientID;
            if (DeadPawnCountByPlayerId(other) == 2)
            {
                GameOverWinPara(myPawnID);
                return myPawnID;
            }
            else if (DeadPawnCountByPlayerId(NetworkManager.Singleton.LocalClientId) == 2)
            {
                GameOver(myPawnID, false);
                return (myPawnID + 1) % 2;
            }
        }

        return -1;
    }

    protected override void PawnDeadRpc(int id)
    {
        base.PawnDeadRpc(id);
        // Records elimination order for ScoreChange. In two-player rooms, the seat is set to
        // takeOver and keeps its pieces. In other rooms, every piece of that seat is cleared from
        // all boards.
        pawnDeadOrders.Add(id);
        if (ChessRoomManager.Instance.myRoom.maxPlayer == 2)
        {
            allPawns[id].takeOver = true;
        }
        else
        {
            foreach (var board in Model.boards)
            {
                foreach (var grid in board.Grids)
                {
                    if (grid.Piece != null && grid.Piece.owner.index == id)
                    {
                        Model.ClearChessRPC(Model.BoardIndex(grid.ParentBoard as Vertical_4P_InternationalChessBoard), grid.coord.x, grid.coord.y);
                    }
                }
            }
        }
    }

    protected override void CheckWangDanger()
    {
        var indexList = new List<int>();
        var otherIndexList = new List<int>();

        foreach (var board in Model.boards)
        {
            foreach (var wangGrid in board.Grids)
            {
                if (wangGrid.Piece == null || (wangGrid.Piece as InternationalChessPieceBase).type != InternationalChessPieceType.王)
                {
                    continue;
                }

                // Tests each 王 against every opposing piece on every board with IsReachable. Each
                // threatened seat is listed once, paired with the first attacker found in board
                // and grid order, so indexList[i] threatens otherIndexList[i]. Example: if seats 0
                // and 3 both reach seat 2's 王, only the pair (0, 2) is added.
                foreach (var attackerBoard in Model.boards)
                {
                    foreach (var currentCheckGrid in attackerBoard.Grids)
                    {
                        if (currentCheckGrid.Piece == null || currentCheckGrid.Piece.owner == wangGrid.Piece.owner)
                        {
                            continue;
                        }

                        if ((currentCheckGrid.Piece as InternationalChessPieceBase).IsReachable(wangGrid as InternationalChessGrid))
                        {
                            if (!otherIndexList.Contains(wangGrid.Piece.owner.index))
                            {
                                indexList.Add(currentCheckGrid.Piece.owner.index);
                                otherIndexList.Add(wangGrid.Piece.owner.index);
                            }
                        }
                    }
                }
            }
        }


        // Sends both lists, still index-aligned, together.
        Network_SetWangDanger(indexList, otherIndexList);
    }

    protected virtual void KillEffect(Vertical_4P_InternationalChessGrid grid)
    {
        // Loads the KillEffect prefab from Resources on each call and places it at the grid,
        // turned to match that board.
        Instantiate(Resources.Load<GameObject>("KillEffect"), grid.WorldPos, grid.ParentBoard.chessboardTrans.rotation);
    }

    protected override void RecordStepRpc()
    {
        var gridList = new List<InternationalChessGrid>();
        var stateList = new List<GridStateRecord>();

        // Snapshots every grid of every board in a fixed order. An empty grid records three empty
        // strings. An occupied one records the owner's pawnName, the piece object's name and its
        // GetPieceData string. ReplayProgressUpdated restores by index in this same order.
        foreach (var board in Model.boards)
        {
            foreach (InternationalChessGrid grid in board.Grids)
            {
                gridList.Add(grid);
                if (grid.Piece == null)
                {

                    stateList.Add(new GridStateRecord("", "", ""));
                }
                else
                {
                    stateList.Add(new GridStateRecord(grid.Piece.owner.pawnName, grid.Piece.transform.name, (grid.Piece as InternationalChessPieceBase).GetPieceData()));
                }
            }
        }

        // Encodes the last-move mark as board sibling index|x|y, so "1|3|5" means board 1 at
        // (3,5). An empty string means no mark.
        var lastMark = "";
        if (Model.currentMarks != null && Model.currentMarks.Count > 0)
        {
            lastMark = $"{Model.currentMarks[0].ParentBoard.chessboardTrans.GetSiblingIndex()}|{Model.currentMarks[0].coord.x}|{Model.currentMarks[0].coord.y}";
        }

        progressRecorder.Record<InternationalChessGrid, GridStateRecord>(gridList, stateList, currentPawnID, lastMark);
    }

    protected override void ReplayProgressUpdated(float p)
    {
        List<InternationalChessGrid> grids;
        List<GridStateRecord> records;
        string lastMarks;
        // Loads the recorded step for progress p. currentPawnID becomes the seat stored with that
        // step.
        currentPawnID = progressRecorder.GetStepAt<InternationalChessGrid, GridStateRecord>(p, out grids, out records, out lastMarks);

        int index = 0;
        foreach (var board in Model.boards)
        {
            foreach (InternationalChessGrid grid in board.Grids)
            {
                // Reads records with a running index in the same board and grid order used when
                // recording, so the board layout must match the recorded one.
                grid.ClearAndCreateChess(records[index].pawnName, records[index].prefabName, 0.4f);
                if (grid.Piece != null)
                {
                    (grid.Piece as InternationalChessPieceBase).RestorePieceData(records[index].chessData);
                }

                index++;
            }
        }

        // In replay, the local seat follows the recorded seat, so both labels show its pawnName.
        myPawnID = currentPawnID;
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;

        if (lastMarks != "")
        {
            // Parses the board|x|y mark written by RecordStepRpc and marks that single grid.
            var parts = lastMarks.Split('|');
            var bid = int.Parse(parts[0]);
            var x = int.Parse(parts[1]);
            var y = int.Parse(parts[2]);
            Model.LastStepMarkSingle(Model.boards[bid][new Vector2Int(x, y)], Model.boards[bid].chessboardTrans);
        }
        else
        {
            Model.LastStepMark(null, null);
        }

        Model.Network_SelectChess(null);
        Model.SetHighlights(null);
        foreach (var pawn in allPawns)
        {
            // Rebuilds dead flags from the restored boards: a seat is dead exactly when no 王 it
            // owns stands on any grid.
            pawn.isDead = Model.AllGrids.Where(d => d.Piece != null).Where(d => d.Piece.owner == pawn && (d.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.王).FirstOrDefault() == null;
        }
        CheckWangDanger();
    }

}
