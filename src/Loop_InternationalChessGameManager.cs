/*
 * Runs the loop variant of the chess game. It swaps in the loop model manager, forwards held
 * scroll buttons from the UI to the model, and turns board clicks into selection, moves, captures,
 * en passant, a 王–车 swap and promotion. After a move it deselects, ends the game on a captured 王,
 * passes the turn and records the step, holding the last two back until a promotion choice is
 * made. CheckWinner looks for a side without a 王, AIRandomMove plays the other side through
 * Loop_InternationalChessAI_v3, and replay rebuilds every board from the recorded step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Loop_InternationalChessGameManager : InternationalChessGameManager
{
    protected override int DefaultFirstPawn => 1;

    protected override void Awake()
    {
        base.Awake();
        // Set after base.Awake, so this lookup is what Model holds afterwards.
        Model = FindAnyObjectByType<Loop_InternationalChessModelManager>();
    }
    public override void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so re-enabling never adds a second handler;
        // GameUI must be a Loop_InternationalChessGameUI.
        base.OnEnable();
        (GameUI as Loop_InternationalChessGameUI).onScroll += OnScroll;
    }
    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as Loop_InternationalChessGameUI).onScroll -= OnScroll;
    }
    protected override void GameStart()
    {
        base.GameStart();
        // In single mode the player moves the side that starts.
        if (offlineMode)
        {
            myPawnID = currentPawnID;
            GameUI.txt_myChess.text = allPawns[myPawnID].pawnName;
        }
    }
    void OnScroll(int dir)
    {
        (Model as Loop_InternationalChessModelManager).Scroll(dir);
    }


    protected override void DoMouseClick()
	{
		// Acts only on the frame the left button goes down; the ray must hit a collider tagged
		// Board within 100 units and map to a grid.
		if (Input.GetMouseButtonDown(0))
			{
	            Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
	            if (!Physics.Raycast(r, out hit, 100)) return;

	            if (!hit.transform.CompareTag("Board")) return;
			
				InternationalChessGrid g = Model.WorldToGrid(hit.point);
				if (g == null) return;

	            // True when a 王 is selected and the clicked grid holds a 车 and is owned by the 王's
	            // owner; this click swaps the two pieces.
	            bool isSelectWangzi = (g.Piece != null && (g.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.车) && Model.currentSelected != null && ((Model.currentSelected.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.王) && Model.currentSelected.Piece.owner == g.owner;

	            // Selecting one's own piece while nothing is selected.
	            bool isNext = (Model.currentSelected == null && g.Piece != null && g.Piece.owner.index == myPawnID);
				// Switching the selection to another piece of the same side, matched by pawnName.
				bool isOther = !isSelectWangzi && (Model.currentSelected != null && g.Piece != null && Model.currentSelected != g && Model.currentSelected.Piece.owner.index == myPawnID && Model.currentSelected.Piece.owner.pawnName == g.Piece.owner.pawnName);
				if (isNext || isOther)				{
				
					Model.Network_SelectChess(g);
				
					Debug.Log($"Select:{g.coord},{(g.Piece as InternationalChessPieceBase).type}");
					var arr = (g.Piece as InternationalChessPieceBase).GetMoveable();
					// The selected grid is highlighted along with the grids it can reach.
					arr.Add(g);
					Model.SetHighlights(arr);
				}
				else
				{
					bool isCanMove_Blank = Model.currentSelected != null && g.Piece == null;
					bool isCanMove_Enemy = Model.currentSelected != null && g.Piece != null && g.Piece.owner != allPawns[myPawnID];
					if (!isCanMove_Blank && !isCanMove_Enemy && !isSelectWangzi)
					{
						return;
					}

					// A target outside the selected piece's GetMoveable is ignored, and this
					// includes the swap.
					if (!(Model.currentSelected.Piece as InternationalChessPieceBase).GetMoveable().Contains(g))
                        {
						return;

                    }

					int loserID = -1;
					if (isCanMove_Enemy)
					{
						// loserID holds the owner of the captured 王. CheckWinner passes GameOver
						// the same thing, the side left without a king.
						if (g.Piece != null && (g.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.王 && Model.currentSelected != null && g.Piece.owner != Model.currentSelected.Piece.owner)
						{
							loserID = g.Piece.owner.index;
						}
						Model.Network_MoveChess(Model.currentSelected.coord, g.coord);
					}
					else if (isCanMove_Blank)
					{
						//判断是否是吃过路兵
						if ((Model.currentSelected.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.兵)
						{
							// The grid one forwardDir step behind the target holds the 兵 that an
							// en-passant capture removes, and it is cleared before the move.
							var passantGrid = Model.currentSelected.Piece.ParentGrid.ParentBoard[g.coord - new Vector2Int(0, (Model.currentSelected.Piece as InternationalChessPiece_Bing).forwardDir)];
							if (passantGrid != null && passantGrid.Piece != null && passantGrid.Piece.owner != Model.currentSelected.Piece.owner && (passantGrid.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.兵 && (passantGrid.Piece as InternationalChessPiece_Bing).CanBePassant)
							{
								Model.Network_ClearChess(passantGrid.coord);
							}
						}
						Model.Network_MoveChess(Model.currentSelected.coord, g.coord);
					}
					else
					{
						// Only an isSelectWangzi click reaches this branch.
						Model.Network_SwapPiecePosition(Model.currentSelected.coord, g.coord);
					}

					Model.ClearHighlights();
					Model.Network_SelectChess(null);

					if (loserID != -1)
					{
						Debug.Log(loserID);
						PawnDead(loserID);
						GameOver(loserID);
					}

                    //对兵而言
                    if (g.Piece != null && g.Piece.owner == allPawns[myPawnID] && g.Piece is InternationalChessPiece_Bing && (g.Piece as InternationalChessPiece_Bing).CanChange&&!IsGroup(g.Piece.owner.index,g.owner.index))
                    {
                        (GameUI as InternationalChess_GameUI).ShowBingChange(v =>
                        {
							// Any value outside 0–3 leaves t as 王.
							InternationalChessPieceType t=InternationalChessPieceType.王;
							switch (v)
							{
								case 0:
									t=InternationalChessPieceType.后;
									break;
								case 1:
									t=InternationalChessPieceType.车;
									break;
								case 2:
									t=InternationalChessPieceType.马;
									break;
								case 3:
									t=InternationalChessPieceType.象;
									break;
							}
							Model.Network_SwitchPiece(g.coord, t);
							NextPawn();
							// A promotion's step is recorded once the new piece stands there.
							if (state == GameState.InGame || state == GameState.Over)
							{
								RecordStep();
							}
						});

						
                    }
					else
                    {
						// Without a promotion, the turn passes and the step is recorded at once.
						NextPawn();
						if (state == GameState.InGame || state == GameState.Over)
						{
							RecordStep();
						}
					}
				}

			}
	}

	/// <summary>
	/// The first pawn in allPawns with no 王 on any grid loses: GameOver gets its index, and the
	/// return is (index+1)/2 with integer division, so index 1 returns 1. With every side's 王
	/// present, it returns 0.
	/// </summary>
	protected override int CheckWinner()
	{
		List<PieceBase> pieces = Model.board.Grids.Where(v => v.Piece != null && (v.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.王).Select(v => v.Piece).ToList();
		foreach (var p in allPawns)
		{
			if (pieces.Where(v => v.owner == p).Count() == 0)
			{
				GameOver(p.index);

				return (p.index+1) / 2;
			}
		}
		return 0;
	}


	protected override void AIRandomMove()
    {
		// The AI plays the pawn other than myPawnID, chosen by (myPawnID+1)%2, so 0 gives 1.
		var ai = new Loop_InternationalChessAI_v3(Model.board, allPawns[(myPawnID+1)%2]);
		ai.AIBestMove(out AIRestlt r);
		if (r.wangcheSwitch)
		{
			Model.Network_SwapPiecePosition(r.from, r.to);
		}
		else
		{
			if (r.promotion)
            {
				// A promotion is sent as a move, followed by replacing the piece on the target
				// grid with r.promotionType.
				Model.Network_MoveChess(r.from, r.to);
				Model.Network_SwitchPiece(r.to, r.promotionType);
			}
			else
			{
				Model.Network_MoveChess(r.from, r.to);

			}
		}
	}

	protected override void ReplayProgressUpdated(float p)
	{
		base.ReplayProgressUpdated(p);

		List<InternationalChessGrid> grids;
		List<GridStateRecord> records;
		string markPos;
		// A step holds a grid list and matching records, and currentPawnID becomes the side to
		// move at that step.
		currentPawnID = progressRecorder.GetStepAt(p, out grids, out records, out markPos);

		foreach (var board in (Model as Loop_InternationalChessModelManager).chessBoards)
		{
			// Every board is rebuilt from the same records by index, so the boards must share grid
			// order and count.
			for (int i = 0; i < grids.Count; i++)
			{
				(board.Grids[i] as InternationalChessGrid).ClearAndCreateChess(records[i].pawnName, records[i].prefabName, 0.4f);
				if (board.Grids[i].Piece!=null)
				{
					(board.Grids[i].Piece as InternationalChessPieceBase).RestorePieceData(records[i].chessData);
				}
			}
		}
		// During replay the viewer's side follows the side to move, so both labels show it.
		myPawnID = currentPawnID;

		GameUI.txt_current.text= allPawns[currentPawnID].pawnName;
		GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;

		var parts = markPos.Split('|');
		// markPos holds "x|y" of the last step; when it is empty, the last-step mark is
		// cleared.
		if (markPos != "")
		{
			int x = int.Parse(parts[0]), y = int.Parse(parts[1]);
			List<ChessGridBase> marks=new List<ChessGridBase>();
			List<Transform> parents=new List<Transform>();
            foreach (var board in (Model as Loop_InternationalChessModelManager).chessBoards)
            {
				marks.Add(board[new Vector2Int(x, y)]);
				parents.Add(board.chessboardTrans);
			}
            Model.LastStepMark(marks, parents);
		}
        else
        {
			Model.LastStepMark(null, null);
		}
		
		// Selection and highlights are cleared so nothing from before the jump remains.
		Model.Network_SelectChess(null);
		Model.SetHighlights(null);
	}
}
