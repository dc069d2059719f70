/*
 * Runs the stacked Chinese chess variant, where each board point holds a pile of pieces up to
 * DL_ChineseChessGrid.maxLayer. A UI button switches between camera rotation mode and placing
 * mode, and only placing mode lets a left click select or move a piece. Selections and moves go
 * through the model's Network_ methods, which apply the change locally and send it to the room
 * players. After each move the turn passes on, or the game ends when a side's last general is
 * captured or the generals face each other. Each step is saved as a per-grid stack snapshot, and
 * that snapshot is rebuilt onto the board during replay.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DL_ChineseChessGameManager : ChineseChessGameManager
{
    /// <summary>
    /// Starts true, so clicks on pieces are ignored until the player switches mode. OnSwitchMode
    /// keeps camMovement.canMove equal to this flag.
    /// </summary>
    public bool isRotationMode = true;
    private CamMovement camMovement;
    protected DL_ChineseChessModelManager Model { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // Both are found by searching the scene. OnSwitchMode and GameStart dereference them, so
        // the scene must contain a CamMovement and a DL_ChineseChessModelManager.
        camMovement = FindAnyObjectByType<CamMovement>();
        Model = FindAnyObjectByType<DL_ChineseChessModelManager>();
    }
    #region 订阅事件

    /// <summary>
    /// GameUI must be a DL_ChineseChessGameUI, because the as-cast yields null otherwise and the
    /// subscription would throw.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        (GameUI as DL_ChineseChessGameUI).OnSwitchMode += OnSwitchMode;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as DL_ChineseChessGameUI).OnSwitchMode -= OnSwitchMode;
    }


    /// <summary>
    /// Camera movement is on only in rotation mode, so a camera drag and a piece click never act
    /// together. The button label is looked up through LanguageDic on every switch.
    /// </summary>
    private void OnSwitchMode()
    {
        //反转模式
        isRotationMode = !isRotationMode;
        (GameUI as DL_ChineseChessGameUI).btn_switch.GetComponentInChildren<UnityEngine.UI.Text>().text = isRotationMode ? LanguageDic.Instance.GetCurrentLanguage("旋转\n缩放") : LanguageDic.Instance.GetCurrentLanguage("落子\n模式");
        //禁用镜头
        camMovement.canMove = isRotationMode;
    }
    #endregion

    #region 重写函数

    protected override void GameStart()
    {
        // The model builds its board before base.GameStart continues.
        Model.InitModel();
        base.GameStart();
    }
    /// <summary>
    /// Counts pieces on every layer of every grid, not only the top ones. For example, a two-high
    /// stack of pawn 0's generals counts as 2.
    /// </summary>
    protected int GetPieceCount(int pawnIndex, ChinesePieceType type)
    {
        int count = 0;
        foreach (var item in Model.AllGrids)
        {
            foreach (var piece in item.LayerPieces)
            {
                if (piece.owner.index == pawnIndex && piece.type == type)
                    count++;
            }
        }
        return count;
    }
    protected override void DoMouseClick()
    {
        if (isRotationMode) return;
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // A click that hits nothing within 100 units clears both the selection and the
            // highlights.
            if (!Physics.Raycast(ray, out var hit, 100))
            {
                Model.Network_SelectChess(null);
                Model.ClearHighlights();
                return;
            }
            if (!hit.transform.CompareTag("Board") && !hit.transform.CompareTag("Piece"))
            {
                Model.Network_SelectChess(null);
                Model.ClearHighlights();
                return;
            }
            DL_ChineseChessGrid g = null;
            if (hit.transform.CompareTag("Board"))
            {
                // WorldToGrid returns null when no grid centre is within 2 units. In that case the
                // click is dropped and the current selection stays.
                g = Model.WorldToGrid(hit.point) as DL_ChineseChessGrid;
                if (g == null) return;
            }
            else if (hit.transform.CompareTag("Piece"))
            {
                // A click on any piece in a stack resolves to that piece's grid, so every layer
                // addresses the same point.
                g = hit.transform.GetComponent<DL_ChineseChessPieceBase>().ParentGrid as DL_ChineseChessGrid;
            }
            // This branch selects a piece: nothing is selected yet and the top piece here is the
            // player's own. The selected grid is added to its own highlight list so it stays
            // marked.
            if (Model.currentSelected == null && g.Piece != null && g.Piece.owner.index == myPawnID)
            {
                Model.Network_SelectChess(g);
                var moveLocations = (g.Piece as DL_ChineseChessPieceBase).GetMoveable();
                moveLocations.Add(g);
                Model.SetHighlights(moveLocations);
            }
            else
            {
                // Otherwise the click is a move target, and it must be in the selected piece's
                // moveable list.
                if (Model.currentSelected == null) return;
                if (!(Model.currentSelected.Piece as DL_ChineseChessPieceBase).GetMoveable().Contains(g))
                    return;
                // canMove means stacking: the target has room (below maxLayer) and is empty or not
                // in the eatable list. canEat needs an enemy top piece that is in the eatable
                // list. With maxLayer 2, a grid holding one piece has room, and a grid holding two
                // does not.
                bool canMove = g.TotalLayers < DL_ChineseChessGrid.maxLayer && ((g.Piece == null) || !(Model.currentSelected.Piece as DL_ChineseChessPieceBase).GetEatable().Contains(g));
                bool canEat = g.Piece != null && g.Piece.owner != allPawns[myPawnID] && (Model.currentSelected.Piece as DL_ChineseChessPieceBase).GetEatable().Contains(g);
                if (!(canEat || canMove)) return;
                // pawnIndex stays -1 unless the captured top piece is an enemy general and the
                // count taken before the move is exactly 1. A count of 1 means this capture
                // removes the last one. With two generals stacked, the count is 2 and play goes
                // on.
                int pawnIndex = -1;//判断吃的是否是老将
                if (canMove || canEat)
                {
                    if (canEat)
                    {
                        bool hasPiece = g.Piece != null;
                        bool isGeneral = (g.Piece as DL_ChineseChessPieceBase).type == ChinesePieceType.将;
                        bool isEnemy = g.Piece.owner != Model.currentSelected.Piece.owner;
                        if (hasPiece && isGeneral && isEnemy && GetPieceCount(g.owner.index, ChinesePieceType.将) == 1)
                            pawnIndex = g.owner.index;
                        // The effect spawns at the target grid before its top piece is removed.
                        KillEffect(g);
                    }
                    // canEat is sent as the eat flag, so MoveChessRPC removes the captured top
                    // piece before stacking the mover.
                    Model.Network_MoveChess(Model.currentSelected.coord, g.coord, canEat);
                }
                Model.ClearHighlights();
                Model.Network_SelectChess(null);

                // Facing is checked on the board after the move. Capturing the last general wins
                // first. Otherwise facing ends the game with GameOver(myPawnID, false), and only a
                // normal move passes the turn.
                bool facing = CheckWangFacing();//老将照面
                if (pawnIndex != -1)//吃掉老将
                {
                    PawnDead(pawnIndex);
                    GameOverWinPara(myPawnID);
                }
                else if (facing)
                    GameOver(myPawnID, false);
                else
                    NextPawn();
                // The step is stored only in these two states, which includes the move that ended
                // the game.
                if (state == GameState.InGame || state == GameState.Over) RecordStep();//存储步
            }
        }
    }
    /// <summary>
    /// Returns 0 when the generals face each other, 1 when the player has no general left on any layer,
    /// and -1 otherwise. Both ending cases also end the game here.
    /// </summary>
    protected override int CheckWinner()
    {
        if (CheckWangFacing())
        {
            GameOverWinPara(myPawnID);
            return 0;
        }
        // Counts generals on all layers, so a general still buried under another piece keeps the
        // player alive.
        if (GetPieceCount(myPawnID, ChinesePieceType.将) == 0)
        {
            GameOver(myPawnID, false);
            return 1;
        }
        return -1;
    }
    protected override void AIRandomMove()
    {
        // Draws candidate pieces from every grid's top piece not owned by myPawnID. Each failed
        // piece or target is removed, so the search ends. If nothing can move, the method returns
        // without moving.
        List<DL_ChineseChessPieceBase> allPieces = Model.AllGrids.Where(v => v.Piece != null && v.Piece.owner.index != myPawnID).Select(v => v.Piece as DL_ChineseChessPieceBase).ToList();
        DL_ChineseChessGrid toTarget = null;
        while (allPieces.Count > 0)
        {
            var fromRandom = allPieces[UnityEngine.Random.Range(0, allPieces.Count)];
            var toGrids = fromRandom.GetMoveable().Select(v => v as DL_ChineseChessGrid).ToList();
            while (toGrids.Count > 0)
            {
                toTarget = toGrids[UnityEngine.Random.Range(0, toGrids.Count)];
                bool canMove = toTarget.TotalLayers < DL_ChineseChessGrid.maxLayer && ((toTarget.Piece == null) || !fromRandom.GetEatable().Contains(toTarget));
                // Seen from the AI's side, a capture needs the target's top piece to belong to the
                // player (myPawnID).
                bool canEat = toTarget.Piece != null && toTarget.Piece.owner == allPawns[myPawnID] && fromRandom.GetEatable().Contains(toTarget);
                // A target that fails both checks is dropped and another is drawn.
                if (!canEat && !canMove)//无路可走
                {
                    toGrids.Remove(toTarget);
                    continue;
                }
                else
                {
                    if (canEat)
                    {
                        KillEffect(toTarget);
                    }
                    Model.Network_MoveChess(fromRandom.ParentGrid.coord, toTarget.coord, canEat);
                    return;
                }
            }
            // Pieces with no target left are dropped, so the loop ends once the list is empty.
            allPieces.Remove(fromRandom);
        }
    }

    /// <summary>
    /// Only generals in rows below 5 are scanned. Each one walks upward row by row over empty grids
    /// until the board indexer returns null past the edge. The pair faces when the first occupied
    /// grid holds an opposing general, so each pair is tested once, from below.
    /// </summary>
    protected override bool CheckWangFacing()
    {
        foreach (var item in Model.board.Grids.Where(v => v.Piece != null && (v.Piece as ChinesePieceBase).type == ChinesePieceType.将).ToArray().Where(v => v.coord.y < 5).ToArray())
        {
            Vector2Int pos = item.coord;
            var another = Model.board[pos + new Vector2Int(0, 1)];
            while (another != null && another.Piece == null)
                another = Model.board[another.coord + new Vector2Int(0, 1)];
            if (another != null && another.Piece != null && another.Piece.owner != item.Piece.owner && (another.Piece as ChinesePieceBase).type == ChinesePieceType.将)
            {
                return true;
            }
        }
        return false;
    }
    protected virtual void KillEffect(DL_ChineseChessGrid grid)
    {
        // The prefab is loaded from Resources on every capture and rotated to match the board.
        Instantiate(Resources.Load<GameObject>("KillEffect"), grid.WorldPos, grid.ParentBoard.chessboardTrans.rotation);
    }

    protected override void RecordStepRpc()
    {
        // grids and pieces are filled in the same board.Grids order, one record per grid, and
        // replay reads them back by index in that order.
        List<DL_ChineseChessGrid> grids = new List<DL_ChineseChessGrid>();
        List<GridStateMultiLayerRecord> pieces = new List<GridStateMultiLayerRecord>();
        foreach (DL_ChineseChessGrid item in Model.board.Grids)
        {
            grids.Add(item);
            GridStateMultiLayerRecord record = new GridStateMultiLayerRecord();
            foreach (var piece in item.LayerPieces)
            {
                // Enumerating LayerPieces goes from top to bottom, so the record's stack ends with
                // the bottom piece on top. RestoreStackPieces enumerates it again, which reverses
                // the order back to bottom first.
                record.stackLayers.Push(new GridStateRecord(piece.owner.pawnName, piece.transform.name, piece.GetPieceData()));
            }
            pieces.Add(record);
        }

        // The last move mark is saved as "x|y" from the first current mark, or as an empty string
        // when there are no marks.
        string lastStepMark = "";
        if (Model.currentMarks != null && Model.currentMarks.Count > 0)
            lastStepMark = $"{Model.currentMarks[0].coord.x}|{Model.currentMarks[0].coord.y}";

        progressRecorder.Record<DL_ChineseChessGrid, GridStateMultiLayerRecord>(grids, pieces, currentPawnID, lastStepMark);
    }
    protected override void ReplayProgressUpdated(float p)
    {
        // GetStepAt returns the pawn to move and the per-grid records. infoPieces[index] lines up
        // with the grid at the same position in board.Grids.
        currentPawnID = progressRecorder.GetStepAt(p, out List<DL_ChineseChessGrid> grids, out List<GridStateRecord> infoPieces, out string lastStepMark);
        int index = 0;
        foreach (var item in Model.board.Grids)
        {
            (item as DL_ChineseChessGrid).RestoreStackPieces((infoPieces[index] as GridStateMultiLayerRecord).stackLayers);
            index++;
        }
        // During replay the viewer takes the side of the pawn to move, and both labels show that
        // pawn.
        myPawnID = currentPawnID;
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;
        // Parses the "x|y" mark back into a coordinate. An empty mark clears the marker instead.
        if (lastStepMark != "")
        {
            var para = lastStepMark.Split('|');
            int x = int.Parse(para[0]);
            int y = int.Parse(para[1]);
            Model.LastStepMarkSingle(Model.board[new Vector2Int(x, y)], Model.board.chessboardTrans);
        }
        else
        {
            Model.LastStepMark(null, null);
        }
        // Selection and highlights from before the jump are cleared.
        Model.Network_SelectChess(null);
        Model.SetHighlights(null);
    }
    #endregion
}
