/*
 * Runs a Chinese chess variant with four seats spread over several linked boards, built on the
 * base game manager. It connects the extra UI buttons to camera, view and transparency controls,
 * and turns mouse clicks into piece selections and moves. After each move it checks for missing or
 * facing generals, advances the turn, broadcasts check warnings and records a replay step. Room
 * size (1, 2 or 4 players) decides who owns each seat, how teams are grouped, what happens to
 * eliminated seats and how the winner is judged. Eliminated seats are appended to pawnDeadOrders
 * in order, and ScoreChange reads that list when scoring four-player games.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class V4P_ChineseChessGameManager : ChineseChessGameManager
{
    /// <summary>
    /// Camera Euler angles, one per seat. GameStart indexes this by myPawnID and the camera button
    /// cycles through it, so it needs an entry for every seat index in use.
    /// </summary>
    public List<Vector3> pawnInitAngles;
    /// <summary>
    /// 是否是旋转模式（包含点击旋转、缩放屏幕）,否则是下棋模式
    /// </summary>
    public bool isRotationMode = true;
    ModelMovement modelMovement;
    /// <summary>
    /// Seat indices in the order they were eliminated, filled by PawnDeadRpc. ScoreChange treats
    /// the first two entries as the losers of a four-player game.
    /// </summary>
    List<int> pawnDeadOrders = new List<int>();
    /// <summary>
    /// True while the 3D view is on. On3DMode toggles it and disables the mode and camera buttons
    /// while it is false.
    /// </summary>
    bool is3D = true;
    /// <summary>
    /// Index into pawnInitAngles used by the camera button. It starts at 0, not at the local seat.
    /// </summary>
    int camId;
    protected V4P_ChineseChessModelManager Model { get; private set; }
    protected override void Awake()
    {
        base.Awake();
        modelMovement = FindAnyObjectByType<ModelMovement>();
        Model = FindAnyObjectByType<V4P_ChineseChessModelManager>();
    }
    /// <summary>
    /// Handles the room message sent by Network_SetWangDanger. Data keys "0" and "1" carry the
    /// attacker and checked seat arrays, in that order.
    /// </summary>
    protected override void ProcessMessage(string m, NetworkParas p)
    {
        base.ProcessMessage(m, p);
        if (m == "SetWangDangerRpc")
        {
            SetWangDangerRpc(p.data.GetJArray("0").AsIntArray().ToList(), p.data.GetJArray("1").AsIntArray().ToList());
        }
    }

    /// <summary>
    /// Subscriptions here and unsubscriptions in OnDisable must stay paired, or handlers would be
    /// added again each time the object is re-enabled.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        (GameUI as V4P_ChineseChessGameUI).OnSwitchMode += OnSwitchMode;
        (GameUI as V4P_ChineseChessGameUI).On3DModeClick += On3DMode;
        (GameUI as V4P_ChineseChessGameUI).OnAlphaSlide += OnAlphaChanged;
        (GameUI as V4P_ChineseChessGameUI).OnSwitchCam += OnSwitchCam;
    }
    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as V4P_ChineseChessGameUI).OnSwitchMode -= OnSwitchMode;
        (GameUI as V4P_ChineseChessGameUI).On3DModeClick -= On3DMode;
        (GameUI as V4P_ChineseChessGameUI).OnAlphaSlide -= OnAlphaChanged;
        (GameUI as V4P_ChineseChessGameUI).OnSwitchCam -= OnSwitchCam;
    }
    /// <summary>
    /// Toggles between 2D and 3D. The button label names the mode a click will switch to, and
    /// camera angles reset to zero. Rotation mode follows the view: leaving 3D forces piece-placing
    /// mode with camera movement off, and entering 3D turns rotation back on.
    /// </summary>
    protected void On3DMode()
    {
        is3D = !is3D;
        (GameUI as V4P_ChineseChessGameUI).btn_switch.interactable = is3D;
        (GameUI as V4P_ChineseChessGameUI).btn_switchCam.interactable = is3D;
        (GameUI as V4P_ChineseChessGameUI).btn_3d.GetComponentInChildren<UnityEngine.UI.Text>().text = is3D ? "2D" : "3D";
        modelMovement.SetCamEuler(Vector3.zero,false);
        Model.Set3DMode(is3D);
        isRotationMode = is3D;
        (GameUI as V4P_ChineseChessGameUI).btn_switch.GetComponentInChildren<Text>().text = isRotationMode ? LanguageDic.Instance.GetCurrentLanguage("旋转\n缩放") : LanguageDic.Instance.GetCurrentLanguage("落子\n模式");
        modelMovement.canMove = isRotationMode;
    }

    /// <summary>
    /// Cycles through the seat angles with wraparound. For example, with four entries camId goes 1,
    /// 2, 3, 0.
    /// </summary>
    private void OnSwitchCam()
    {
        camId++;
        camId %= pawnInitAngles.Count;
        modelMovement.SetCamEuler(pawnInitAngles[camId], true);
    }

    /// <summary>
    /// Extra score records are written only for four-player rooms. In AI rooms the names at seats
    /// 1, 2 and 3 also get records, always the mirror of the local player's result.
    /// </summary>
    protected override void ScoreChange(bool win, bool draw, bool surrender)
    {
        // The base call always receives false for surrender; the real surrender flag is only used
        // in the branches below.
        base.ScoreChange(win, draw, false);
        RoomInfo myRoom = ChessRoomManager.Instance.myRoom;
        if (myRoom.maxPlayer == 4)
        {
            if (draw)
            {
                DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, 0, 0, 0, 1);
                if (myRoom.isAI)
                {
                    DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(1), (int)gameType, 0, 0, 0, 1);
                    DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(2), (int)gameType, 0, 0, 0, 1);
                    DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(3), (int)gameType, 0, 0, 0, 1);
                }
            }
            else if (!surrender)
            {
                // In a normal finish the first two seats eliminated lose. If the local seat is one
                // of them it records (-1, 0, 1, 0), otherwise (1, 1, 0, 0). With fewer than two
                // eliminations nothing is recorded.
                if (pawnDeadOrders.Count >= 2)
                {
                    if (myPawnID == pawnDeadOrders[0] || myPawnID == pawnDeadOrders[1])
                    {
                        DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, -1, 0, 1, 0);
                        if (myRoom.isAI)
                        {
                            DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(1), (int)gameType, 1, 1, 0, 0);
                            DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(2), (int)gameType, 1, 1, 0, 0);
                            DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(3), (int)gameType, 1, 1, 0, 0);
                        }
                    }
                    else
                    {
                        DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, 1, 1, 0, 0);
                        if (myRoom.isAI)
                        {
                            DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(1), (int)gameType, -1, 0, 1, 0);
                            DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(2), (int)gameType, -1, 0, 1, 0);
                            DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(3), (int)gameType, -1, 0, 1, 0);
                        }
                    }
                }
            }
            else
            {
                // On surrender the values follow win directly. For example, win=false gives (-1,
                // 0, 1, 0) locally and (1, 1, 0, 0) for each AI seat.
                DBManager.Instance.ScoreChangeServerRpc(User.localUser.UserName, (int)gameType, win ? 1 : -1, win ? 1 : 0, win ? 0 : 1, 0);
                if (myRoom.isAI)
                {
                    DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(1), (int)gameType, win ? -1 : 1, win ? 0 : 1, win ? 1 : 0, 0);
                    DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(2), (int)gameType, win ? -1 : 1, win ? 0 : 1, win ? 1 : 0, 0);
                    DBManager.Instance.ScoreChangeServerRpc(myRoom.GetName(3), (int)gameType, win ? -1 : 1, win ? 0 : 1, win ? 1 : 0, 0);
                }
            }
        }
    }

    /// <summary>
    /// Flips between rotate/zoom and piece-placing mode. The label names the current mode, and
    /// camera movement is allowed only in rotate mode.
    /// </summary>
    void OnSwitchMode()
    {
        isRotationMode = !isRotationMode;
        (GameUI as V4P_ChineseChessGameUI).btn_switch.GetComponentInChildren<Text>().text = isRotationMode ? LanguageDic.Instance.GetCurrentLanguage("旋转\n缩放") : LanguageDic.Instance.GetCurrentLanguage("落子\n模式");
        modelMovement.canMove = isRotationMode;
    }
    void OnAlphaChanged(float v)
    {
        Model.AlphaChange(v);
    }
    /// <summary>
    /// Returns the owning player for each of the four seats. Two players alternate (0, 1, 0, 1), a
    /// single player owns all four, and four-player and other sizes use the base assignment.
    /// </summary>
    protected override List<int> MasterRandomPawnOwnerList()
    {
        switch (ChessRoomManager.Instance.myRoom.maxPlayer)
        {
            case 4:
                return base.MasterRandomPawnOwnerList();
            case 2:
                List<int> list = new List<int>();
                list.Add(0);
                list.Add(1);
                list.Add(0);
                list.Add(1);
                return list;
            case 1:
                List<int> list2 = new List<int>();
                list2.Add(0);
                list2.Add(0);
                list2.Add(0);
                list2.Add(0);
                return list2;
            default:
                return base.MasterRandomPawnOwnerList();
        }
    }

    /// <summary>
    /// In a two-player room, seats 0 and 2 form one team and seats 1 and 3 the other, matching the
    /// 0, 1, 0, 1 ownership above.
    /// </summary>
    protected override void SetPawnGroup()
    {
        base.SetPawnGroup();
        if (ChessRoomManager.Instance.myRoom.maxPlayer == 2)
        {
            pawnGroups.Add(new PawnGroup(new[] { 0, 2 }));
            pawnGroups.Add(new PawnGroup(new[] { 1, 3 }));
        }
    }

    /// <summary>
    /// The model is initialised before the base start, and the camera is aimed afterwards, using
    /// myPawnID as an index into pawnInitAngles.
    /// </summary>
    protected override void GameStart()
    {
        Model.InitModel();
        base.GameStart();
        modelMovement.SetCamEuler(pawnInitAngles[myPawnID],false);
    }

    /// <summary>
    /// Ignored in rotation mode. A left click is raycast up to 100 units, and only objects tagged
    /// Board count. The board is picked by the hit transform's sibling index, so board objects must
    /// be ordered like Model.boards.
    /// </summary>
    protected override void DoMouseClick()
    {
        if (isRotationMode) return;
        if (Input.GetMouseButtonDown(0))
        {
            if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hitinfo, 100)) return;
            if (!hitinfo.transform.CompareTag("Board")) return;
            int boardIndex = hitinfo.transform.GetSiblingIndex();
            ChineseChessboard hitBoard = Model.boards[boardIndex];
            ChineseChessGrid hitGrid = Model.WorldToGrid(hitBoard, hitinfo.point);
            if (hitGrid == null) return;
            // A first click must land on one of the local seat's pieces. With a piece already
            // selected, clicking a different piece whose owner has the same pawnName switches the
            // selection instead of attacking.
            bool select = Model.currentSelected == null && hitGrid.Piece != null && hitGrid.Piece.owner.index == myPawnID;
            bool otherSelect = Model.currentSelected != null && hitGrid.Piece != null && (Model.currentSelected != hitGrid) && (Model.currentSelected.Piece.owner.index == myPawnID) && (Model.currentSelected.Piece.owner.pawnName == hitGrid.Piece.owner.pawnName);
            if (select || otherSelect)
            {
                Model.Network_SelectChess(hitGrid);
                List<ChineseChessGrid> moveable = (hitGrid.Piece as V4P_ChinesePieceBase).GetMoveable();
                // The selected grid itself is added so it is highlighted along with its targets.
                moveable.Add(hitGrid);
                Model.SetHighlights(moveable);
                return;
            }
            // A move needs a selection and a target that is either empty or holds a piece not
            // owned by the local seat. The target must also be in the selected piece's move list.
            bool moveOnly = Model.currentSelected != null && hitGrid.Piece == null;
            bool moveAndKill = Model.currentSelected != null && hitGrid.Piece != null && hitGrid.Piece.owner != allPawns[myPawnID];
            if (!moveOnly && !moveAndKill) return;
            if (!(Model.currentSelected.Piece as V4P_ChinesePieceBase).GetMoveable().Contains(hitGrid)) return;
            if (moveAndKill || moveOnly)
            {
                if (moveAndKill)
                {
                    // The effect is spawned at the target grid before the network move is sent.
                    KillEffect(hitGrid as V4P_ChineseChessGrid);
                }
                Model.Network_MoveChess(Model.currentSelected.ParentBoard as V4P_ChineseChessBoard, Model.currentSelected.coord, hitGrid.ParentBoard as V4P_ChineseChessBoard, hitGrid.coord);
            }
            // After a move, the selection is cleared and the winner is judged before the turn
            // passes. Check is then recomputed for the new position, and a step is recorded only
            // while the game is running or has just ended.
            Model.ClearHighlights();
            Model.Network_SelectChess(null);
            CheckWangMeet(out List<ChessGridBase> meetWang);
            CheckWinner();
            NextPawn();
            CheckWangDanger();
            //检测完后记录步骤
            if (state == GameState.InGame || state == GameState.Over)
                RecordStep();
        }
    }
    /// <summary>
    /// Returns -1 for no result, the winning seat, or -2 for a draw. Any living seat with no
    /// general on any board is eliminated, then both generals of every facing pair are eliminated.
    /// </summary>
    protected override int CheckWinner()
    {
        if (state != GameState.InGame) return -1;
        foreach (Pawn pawn in allPawns)
        {
            if (pawn.isDead) continue;
            V4P_ChinesePieceBase wang = null;
            foreach (V4P_ChineseChessBoard board in Model.boards)
            {
                foreach (ChessGridBase grid in board.Grids)
                {
                    if (grid.Piece == null) continue;
                    if (grid.Piece.owner == pawn && (grid.Piece as V4P_ChinesePieceBase).type == ChinesePieceType.将)
                    {
                        wang = grid.Piece as V4P_ChinesePieceBase;
                    }
                }
            }
            if (wang == null)
            {
                PawnDead(pawn.index);
            }
        }
        if (CheckWangMeet(out List<ChessGridBase> meetWang))
        {
            foreach (var grid in meetWang)
            {
                PawnDead(grid.Piece.owner.index);
            }
        }
        switch (ChessRoomManager.Instance.myRoom.maxPlayer)
        {
            case 1:
            case 4:
                // One-player and four-player rooms end when three seats are dead, and the survivor
                // wins. If all four are dead, the game is a draw.
                if (DeadPawnCount() == 3)
                {
                    int winPawnId = allPawns.Where(v => !v.isDead).FirstOrDefault().index;
                    GameOverWinPara(winPawnId);
                    return winPawnId;
                }
                else if (DeadPawnCount() == 4)
                {
                    GameOverDraw();
                    return -2;
                }
                break;
            // A side loses once both of its seats are dead. The other client's deaths are checked
            // first, so if both sides qualify the local player wins.
            case 2:
                ulong otherClientID = ChessRoomManager.Instance.TwoPlayerRoomOtherClientID;
                if (DeadPawnCountByPlayerId(otherClientID) == 2)
                {
                    GameOverWinPara(myPawnID);
                    return myPawnID;
                }
                if (DeadPawnCountByPlayerId(NetworkManager.Singleton.LocalClientId) == 2)
                {
                    GameOver(myPawnID, false);
                    // Returns the other index, e.g. myPawnID 1 gives 0.
                    return (myPawnID + 1) % 2;
                }
                break;
        }
        return -1;
    }
    /// <summary>
    /// Picks a random piece of the current seat, then a random target from its move list. Pieces
    /// with no moves are dropped and another is drawn until one moves or none remain. Check
    /// warnings are refreshed even when no move was made.
    /// </summary>
    protected override void AIRandomMove()
    {
        List<V4P_ChinesePieceBase> all = new List<V4P_ChinesePieceBase>();
        foreach (V4P_ChineseChessBoard board in Model.boards)
        {
            foreach (ChessGridBase grid in board.Grids)
            {
                if (grid.Piece != null && grid.Piece.owner.index == currentPawnID)
                {
                    all.Add(grid.Piece as V4P_ChinesePieceBase);
                }
            }
        }
        while (all.Count > 0)
        {
            V4P_ChinesePieceBase chess = all[UnityEngine.Random.Range(0, all.Count)];
            List<V4P_ChineseChessGrid> moveable = chess.GetMoveable().Select(v => v as V4P_ChineseChessGrid).ToList();
            if (moveable.Count > 0)
            {
                V4P_ChineseChessGrid moveableGrid = moveable[UnityEngine.Random.Range(0, moveable.Count)];
                bool moveOnly = moveableGrid.Piece == null;
                bool moveAndKill = moveableGrid.Piece != null && moveableGrid.Piece.owner != allPawns[currentPawnID];
                // A target holding a piece of the same seat ends the attempt without moving.
                if (!(moveAndKill || moveOnly)) break;
                Model.Network_MoveChess(chess.ParentGrid.ParentBoard as V4P_ChineseChessBoard, chess.ParentGrid.coord, moveableGrid.ParentBoard as V4P_ChineseChessBoard, moveableGrid.coord);
                // Here the effect is spawned after the move call, the reverse of the order in
                // DoMouseClick.
                if (moveAndKill)
                    KillEffect(moveableGrid);
                break;
            }
            else
            {
                all.Remove(chess);
            }
        }
        CheckWangDanger();
    }
    /// <summary>
    /// 检测将军
    /// </summary>
    protected void CheckWangDanger()
    {
        // killer and checkedPawns stay index-aligned: killer[i] can reach the general of seat
        // checkedPawns[i]. Each checked seat appears once, paired with the first attacker found in
        // board and grid order.
        List<int> killer = new List<int>();//杀
        List<int> checkedPawns = new List<int>();//可杀
        // For each general on any board, every piece of another owner on every board is tested
        // with IsReachable.
        foreach(V4P_ChineseChessBoard board in Model.boards)
        {
            foreach(ChessGridBase grid in board.Grids)
            {
                if (grid.Piece == null)continue;
                if((grid.Piece as V4P_ChinesePieceBase).type == ChinesePieceType.将)
                {
                    //是将
                    foreach (V4P_ChineseChessBoard otherBoard in Model.boards)
                    {
                        foreach (ChessGridBase other in otherBoard.Grids)
                        {
                            if (other.Piece == null)continue;
                            if(other.Piece.owner != grid.Piece.owner)
                            {
                                if((other.Piece as V4P_ChinesePieceBase).IsReachable(grid as V4P_ChineseChessGrid))
                                {
                                    //可以击杀将
                                    //玩家被将军
                                    if(!checkedPawns.Contains(grid.Piece.owner.index))
                                    {
                                        killer.Add(other.Piece.owner.index);
                                        checkedPawns.Add(grid.Piece.owner.index);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Applies the result locally and sends the same lists to the room.
        Network_SetWangDanger(killer, checkedPawns);
    }
    protected override bool CheckWangMeet(out List<ChessGridBase> meetWang)
    {
        meetWang = new List<ChessGridBase>();
        // Starting generals are taken only from boards 0 and 1.
        List<ChessGridBase> wangs = Model.boards[0].Grids.Where(v => v.Piece != null && (v.Piece as ChinesePieceBase).type == ChinesePieceType.将).ToList();
        wangs.AddRange(Model.boards[1].Grids.Where(v => v.Piece != null && (v.Piece as ChinesePieceBase).type == ChinesePieceType.将).ToList());
        // From each general, the search walks along its forward direction through empty grids,
        // crossing boards via GetOffsetGrids. An occupied grid stops that path and counts only if
        // it holds another seat's general. Every general in a meeting is added to meetWang once.
        foreach (ChessGridBase wangGrid in wangs)
        {
            int forward = (wangGrid as V4P_ChineseChessGrid).forwardDir;
            V4P_ChineseChessGrid current = wangGrid as V4P_ChineseChessGrid;
            Vector2Int offset = new Vector2Int(0, forward);
            Stack<V4P_ChineseChessGrid> grids = new Stack<V4P_ChineseChessGrid>();
            List<V4P_ChineseChessGrid> meetWangGrid = new List<V4P_ChineseChessGrid>();
            grids.Push(current);
            while (grids.Count != 0)
            {
                current = grids.Pop();
                Vector2Int currentOffset = offset;//默认Y上下
                // When the walk is on another board whose grids share the starting general's
                // forward direction, the step's y sign is reversed, e.g. 1 becomes -1.
                if(forward == current.forwardDir && wangGrid.ParentBoard != current.ParentBoard)
                {
                    currentOffset.y = -offset.y;
                }
                foreach (V4P_ChineseChessGrid next in current.GetOffsetGridsCrossBoard(currentOffset))
                {
                    // GetOffsetGrids can return several grids, so the walk may branch; each empty
                    // one is pushed to continue from.
                    if (next.Piece == null)
                    { grids.Push(next); }
                    else if (next.Piece.owner != wangGrid.Piece.owner && (next.Piece as V4P_ChinesePieceBase).type == ChinesePieceType.将)
                    {
                        meetWangGrid.Add(next);
                    }
                }
            }
            if (meetWangGrid.Count > 0)
            {
                if (!meetWang.Contains(wangGrid)) meetWang.Add(wangGrid);
                foreach (V4P_ChineseChessGrid meet in meetWangGrid)
                {
                    if (!meetWang.Contains(meet)) meetWang.Add(meet);
                }
            }
        }
        return meetWang.Count > 0;
    }
    /// <summary>
    /// The other clients receive message SetWangDangerRpc, which ProcessMessage turns back into
    /// this same call.
    /// </summary>
    protected virtual void Network_SetWangDanger(List<int> killer, List<int> checkedPawns)
    {
        SetWangDangerRpc(killer, checkedPawns);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SetWangDangerRpc", killer, checkedPawns);
    }
    /// <summary>
    /// Requires killer and checkedPawns to have equal length and valid seat indices. The eliminated
    /// list is rebuilt from isDead on every call.
    /// </summary>
    protected virtual void SetWangDangerRpc(List<int> killer, List<int> checkedPawns)
    {
        // Builds one line per pair in the form "<checked seat>被<attacker>将军".
        string checkText = "";
        for (int i = 0; i < killer.Count; i++)
        {
            checkText += $"{allPawns[checkedPawns[i]].pawnName}被{allPawns[killer[i]].pawnName}将军";
            checkText += "\n";
        }
        (GameUI as V4P_ChineseChessGameUI).txt_wangDanger.text = checkText;

        string deadText = "";
        foreach (Pawn pawn in allPawns)
        {
            if (pawn.isDead)
            {
                deadText += $"{pawn.pawnName}已被消灭";
                deadText += "\n";
            }
        }
        (GameUI as V4P_ChineseChessGameUI).txt_diedPawn.text = deadText;
    }
    /// <summary>
    /// Records elimination order after the base handling. In two-player rooms the dead seat's
    /// pieces stay and the seat is marked takeOver; otherwise every piece it owns is cleared from
    /// the boards.
    /// </summary>
    protected override void PawnDeadRpc(int id)
    {
        base.PawnDeadRpc(id);
        pawnDeadOrders.Add(id);

        if (ChessRoomManager.Instance.myRoom.maxPlayer == 2)
        {
            allPawns[id].takeOver = true;
        }
        else
        {
            foreach (V4P_ChineseChessBoard board in Model.boards)
            {
                foreach (ChessGridBase grid in board.Grids)
                {
                    if (grid.Piece == null) continue;
                    if (grid.Piece.owner.index == id)
                    {
                        Model.ClearChessRPC(Model.BoardIndex(grid.ParentBoard as V4P_ChineseChessBoard), grid.coord.x, grid.coord.y);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Loads the KillEffect prefab from Resources on each call and spawns it at the grid, rotated
    /// to match its board.
    /// </summary>
    protected virtual void KillEffect(V4P_ChineseChessGrid grid)
    {
        Instantiate(Resources.Load<GameObject>("KillEffect"), grid.WorldPos, grid.ParentBoard.chessboardTrans.rotation);
    }

    /// <summary>
    /// Snapshots every grid of every board in board and grid order, with three empty strings for an
    /// empty grid, so replay can restore the position by index.
    /// </summary>
    protected override void RecordStepRpc()
    {
        List<V4P_ChineseChessGrid> grids = new List<V4P_ChineseChessGrid>();
        List<GridStateRecord> states = new List<GridStateRecord>();
        foreach (V4P_ChineseChessBoard board in Model.boards)
        {
            foreach (ChessGridBase grid in board.Grids)
            {
                grids.Add(grid as V4P_ChineseChessGrid);
                if (grid.Piece == null)
                {
                    states.Add(new GridStateRecord(string.Empty, string.Empty,string.Empty));
                }
                else
                {
                    states.Add(new GridStateRecord(grid.Piece.owner.pawnName, grid.Piece.transform.name,(grid.Piece as V4P_ChinesePieceBase).GetPieceData()));
                }
            }
        }
        string lastStep = "";
        if (Model.currentMarks != null && Model.currentMarks.Count > 0)
        {
            // The last-move mark is stored as "board|x|y", e.g. "1|4|7". The board part is the
            // transform's sibling index, and replay uses it to index Model.boards, so the two
            // orders must agree.
            lastStep = $"{Model.currentMarks[0].ParentBoard.chessboardTrans.GetSiblingIndex()}|{Model.currentMarks[0].coord.x}|{Model.currentMarks[0].coord.y}";
        }
        progressRecorder.Record(grids, states, currentPawnID, lastStep);
    }

    /// <summary>
    /// Restores the position at replay fraction p. Grids are refilled in the same board and grid
    /// order RecordStepRpc used, so states[index] lines up only while the board layout is
    /// unchanged.
    /// </summary>
    protected override void ReplayProgressUpdated(float p)
    {
        //1-根据进度获取一方位置状态的信息
        currentPawnID = progressRecorder.GetStepAt(p, out List<V4P_ChineseChessGrid> grids, out List<GridStateRecord> states, out string lastStep);
        //2-生成所有棋子
        int index = 0;
        foreach (V4P_ChineseChessBoard board in Model.boards)
        {
            foreach (ChessGridBase grid in board.Grids)
            {
                (grid as V4P_ChineseChessGrid).ClearAndCreateChess(states[index].pawnName, states[index].prefabName);
                if (grid.Piece != null)
                {
                    (grid.Piece as V4P_ChinesePieceBase).RestorePieceData(states[index].chessData);
                }
                index++;
            }
        }
        // The viewer is put in the seat whose turn it was, so both the turn label and the own-seat
        // label show that seat.
        myPawnID = currentPawnID;
        //3-刷新UI提示
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;

        //4-刷新标记
        if (lastStep != "")
        {
            // Parses the "board|x|y" string written by RecordStepRpc.
            string[] strings = lastStep.Split('|');
            int boardId = int.Parse(strings[0]);
            int x = int.Parse(strings[1]);
            int y = int.Parse(strings[2]);
            Model.LastStepMarkSingle(Model.boards[boardId][new Vector2Int(x, y)], Model.boards[boardId].chessboardTrans);
        }
        else
        {
            Model.LastStepMark(null, null);
        }

        Model.Network_SelectChess(null);
        Model.SetHighlights(null);

        //5-检查将军判断谁死亡
        foreach (var pawn in allPawns)
        {
            // Dead flags are rebuilt from the restored position: a seat is dead when no grid it
            // owns holds a general.
            pawn.isDead = Model.AllGrids.Where(d => d.Piece != null && d.owner == pawn && (d.Piece as V4P_ChinesePieceBase).type == ChinesePieceType.将).FirstOrDefault() == null;
        }
        //6-检测将军
        CheckWangDanger();
    }
}
