/*
 * Chooses the AI's move by iterative-deepening negamax with alpha-beta pruning over the shared
 * board, which it changes in place through DoMove and UndoMove; every DoMove in this file is
 * followed by its UndoMove. AIBestMove resets the counters and generates the legal root moves. It
 * then searches from depth 1 up to MaxDepth, reordering the root moves on each pass so the best
 * move of the last completed depth is tried first. Negamax recurses with the same move generator
 * and scores leaves with Evaluate, which is taken from the AI's side. The node counter, stopwatch
 * and aborted flag are shared by every call, so a limit hit at any depth unwinds the whole search,
 * and only fully searched depths change the answer.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class Loop_InternationalChessAI_v4 : Loop_InternationalChessAIBase {
	/// <summary>
	/// Outer bound of the search window and the starting best score, so any score a move returns
	/// replaces it.
	/// </summary>
	private const int Infinity = 2000000;
	#region Constructor
	public Loop_InternationalChessAI_v4(InternationalChessboard board, Pawn aiPawn) : base(board, aiPawn) { }
	#endregion 
	#region Search Entry Point
	/// <summary>
	/// Fills aiRestlt with the chosen from and to squares; if either king is missing, it returns
	/// the default-constructed result untouched.
	/// </summary>
	public override void AIBestMove(out AIRestlt aiRestlt) {
		aiRestlt=new AIRestlt();
		// These are per-search state: Negamax reads and updates nodesSearched and aborted, and
		// LogSearchResult reports them.
		stopwatch=Stopwatch.StartNew();
		nodesSearched=0;
		aborted=false;
		completedDepth=0;
		InitialisePosition();
		if(aiKing==null||enemyKing==null) {
			return;
		}

		List<MoveEntry> rootMoves=GenerateLegalMoves(true);
		// With no legal move, the search falls back to any move a piece offers, without testing
		// for check.
		if(rootMoves.Count==0) {
			FallbackAnyMove(ref aiRestlt);
			return;
		}
		// A forced move is returned without searching, and the logged score is its move-order
		// score rather than an evaluation.
		if(rootMoves.Count==1) {
			FillResult(rootMoves[0],ref aiRestlt);
			LogSearchResult(rootMoves[0].Score);
			return;
		}

		// Kept if depth 1 is aborted, so the answer is then the first generated move.
		MoveEntry bestMove=rootMoves[0];
		int bestScore=-Infinity;

		for(int depth=1;depth<=MaxDepth;depth++) {
			if(IsTimeUp()||aborted) {
				break;
			}
			int alpha=-Infinity;
			MoveEntry depthBestMove=null;
			int depthBestScore=-Infinity;

			// Sorts in place with the last depth's best move boosted to the front; on depth 1 that
			// is the first generated move.
			OrderMoves(rootMoves,bestMove);

			for(int i=0;i<rootMoves.Count;i++) {
				MoveEntry entry=rootMoves[i];
				MoveUndo undo=DoMove(entry.Piece,entry.From,entry.To);
				// The child is searched from the enemy's side at ply 1 with window (-Infinity,
				// -alpha), the negation of (alpha, Infinity); beta stays open at the root, so
				// later moves may return only a bound that still compares correctly against alpha.
				int score=-Negamax(depth-1,-Infinity,-alpha,false,1);
				UndoMove(entry.Piece,entry.From,entry.To,undo);

				// An aborted child returns 0, which means nothing and must not be compared.
				if(aborted) {
					break;
				}
				if(score>depthBestScore) {
					depthBestScore=score;
					depthBestMove=entry;
				}
				if(score>alpha) {
					alpha=score;
				}
			}

			// An aborted pass may have seen only some moves, so its winner is dropped and the
			// previous depth's move stands.
			if(aborted||depthBestMove==null) {
				break;
			}

			bestMove=depthBestMove;
			bestScore=depthBestScore;
			completedDepth=depth;

			// At or above 999800, the pass is treated as a found win and deepening stops.
			if(bestScore>=999800) {
				break;
			}
		}

		FillResult(bestMove,ref aiRestlt);
		LogSearchResult(bestScore);
	}

	/// <summary>
	/// Promotion always asks for 后, and this search never sets wangcheSwitch.
	/// </summary>
	private void FillResult(MoveEntry move,ref AIRestlt r) {
		r.from=move.From.coord;
		r.to=move.To.coord;
		r.wangcheSwitch=false;
		r.promotion=move.IsPromotion;
		r.promotionType=InternationalChessPieceType.后;
	}

	/// <summary>
	/// Takes the first move found in piece-list order; if there is none, aiRestlt keeps its
	/// defaults.
	/// </summary>
	private void FallbackAnyMove(ref AIRestlt aiRestlt) {
		for(int i=0;i<aiPieces.Count;i++) {
			InternationalChessPieceBase piece=aiPieces[i];
			InternationalChessGrid from=piece.ParentGrid as InternationalChessGrid;
			// Skips pieces whose recorded grid does not hold them back.
			if(from==null||from.Piece!=piece) {
				continue;
			}
			List<InternationalChessGrid> moveable=piece.GetMoveable();
			for(int j=0;j<moveable.Count;j++) {
				InternationalChessGrid to=NormalizeGrid(moveable[j]);
				if(to==null||to==from) {
					continue;
				}
				if(to.Piece!=null&&(to.Piece as InternationalChessPieceBase).owner==piece.owner) {
					continue;
				}
				aiRestlt.from=from.coord;
				aiRestlt.to=to.coord;
				aiRestlt.wangcheSwitch=false;
				aiRestlt.promotion=Loop_InternationalChessAIBase.PieceKind(piece)==(int)InternationalChessPieceType.兵&&CanPromoteAt(to,piece);
				aiRestlt.promotionType=InternationalChessPieceType.后;
				return;
			}
		}
	}

	#endregion 
	#region Negamax Search
	/// <summary>
	/// Scores the position for the side to move, where aiToMove picks which piece list moves and
	/// ply counts half-moves from the root. Once the node or time budget is spent, it sets aborted
	/// and returns 0, and callers discard that value.
	/// </summary>
	private int Negamax(int depth,int alpha,int beta,bool aiToMove,int ply) {
		nodesSearched++;
		if(nodesSearched>NodeLimit||IsTimeUp()) {
			aborted=true;
			return 0;
		}

		// A king missing from its list has been captured by the move just made, so its side is to
		// move and has lost. Adding ply makes a nearer loss worse: ply 2 gives -999998, ply 4 gives
		// -999996.
		if(!aiPieces.Contains(aiKing)) {
			return -MateScore+ply;
		}
		if(!enemyPieces.Contains(enemyKing)) {
			return -MateScore+ply;
		}

		if(depth<=0) {
			// Evaluate is from the AI's side, so it is negated when the enemy is to move.
			return aiToMove?Evaluate():-Evaluate();
		}

		List<MoveEntry> moves=GenerateLegalMoves(aiToMove);
		if(moves.Count==0) {
			// Any position with no legal move gets the losing mate score here, whether or not the
			// side is in check.
			return -MateScore+ply;
		}

		OrderMoves(moves,null);

		int best=-Infinity;

		for(int i=0;i<moves.Count;i++) {
			MoveEntry entry=moves[i];
			MoveUndo undo=DoMove(entry.Piece,entry.From,entry.To);
			// The window is negated and swapped for the opponent, and ply grows so a deeper mate
			// scores nearer zero than a shallow one.
			int score=-Negamax(depth-1,-beta,-alpha,!aiToMove,ply+1);
			UndoMove(entry.Piece,entry.From,entry.To,undo);

			if(aborted) {
				return 0;
			}

			if(score>best) {
				best=score;
			}
			if(score>alpha) {
				alpha=score;
			}
			// Cutoff: the opponent already has a better line elsewhere, so the remaining moves
			// cannot change the result.
			if(alpha>=beta) {
				break;
			}
		}
		// Fail-soft: best may lie outside the (alpha, beta) window.
		return best;
	}
	#endregion 
	#region Static Evaluation
	/// <summary>
	/// A positive result favours the AI: its piece values minus the enemy's, plus how close each
	/// side's pieces stand to the other side's king.
	/// </summary>
	private int Evaluate() {
		int score=0;
		for(int i=0;i<aiPieces.Count;i++) {
			score+=EvaluatePieceFast(aiPieces[i],true);
		}
		for(int i=0;i<enemyPieces.Count;i++) {
			score-=EvaluatePieceFast(enemyPieces[i],false);
		}
		score+=ApproachBonus(aiPieces,enemyKing);
		score-=ApproachBonus(enemyPieces,aiKing);
		return score;
	}

	/// 快速单子评估:去掉了地形概率乘法,改为固定值和几何偏好
	private int EvaluatePieceFast(InternationalChessPieceBase piece,bool isAI) {
		InternationalChessGrid grid=piece.ParentGrid as InternationalChessGrid;
		if(grid==null) {
			return 0;
		}
		int kind=Loop_InternationalChessAIBase.PieceKind(piece);
		int value=Loop_InternationalChessAIBase.PieceWeights[kind];
		// The centre bonus depends only on x; 后, 车 and 马 get five times it, 象 three times, and the
		// rest none, so a bonus of 4 adds 20 to a 马.
		int centreBonus=Loop_InternationalChessAIBase.CentreBonus(grid.coord.x);

		if(kind==(int)InternationalChessPieceType.后||kind==(int)InternationalChessPieceType.车||kind==(int)InternationalChessPieceType.马) {
			value+=centreBonus*5;
		} else if(kind==(int)InternationalChessPieceType.象) {
			value+=centreBonus*3;
		}

		if(kind==(int)InternationalChessPieceType.兵) {
			// A 兵 standing on a grid owned by another side gets 80.
			if(grid.owner!=piece.owner) {
				value+=80;
			}
			// Rows 3 and 10 add 60 for a 兵 here and 25 for a 王 below.
			if(grid.coord.y==3||grid.coord.y==10) {
				value+=60;
			}
		}

		if(kind==(int)InternationalChessPieceType.王) {
			if(grid.coord.y==3||grid.coord.y==10) {
				value+=25;
			}
		}

		// A 车 on the same x as the opposing king adds 30.
		if(kind==(int)InternationalChessPieceType.车) {
			InternationalChessPieceBase targetKing=isAI?enemyKing:aiKing;
			if(targetKing!=null&&targetKing.ParentGrid!=null&&grid.coord.x==targetKing.ParentGrid.coord.x) {
				value+=30;
			}
		}
		return value;
	}

	/// <summary>
	/// Adds 3 points for each step closer than 14 for every piece that is not a 王 or 兵, with the y
	/// distance wrapping over 14 rows. For a piece at (2,1) and a king at (4,12): dx is 2, dy 11
	/// becomes 3, dist is 5, and the bonus is (14-5)*3 = 27.
	/// </summary>
	private int ApproachBonus(List<InternationalChessPieceBase> mySide,InternationalChessPieceBase targetKing) {
		if(targetKing==null||targetKing.ParentGrid==null) {
			return 0;
		}
		int bonus=0;
		Vector2Int kingPos=targetKing.ParentGrid.coord;
		for(int i=0;i<mySide.Count;i++) {
			InternationalChessPieceBase piece=mySide[i];
			if(piece.ParentGrid==null) {
				continue;
			}
			int kind=Loop_InternationalChessAIBase.PieceKind(piece);
			if(kind==(int)InternationalChessPieceType.王||kind==(int)InternationalChessPieceType.兵) {
				continue;
			}
			Vector2Int pos=piece.ParentGrid.coord;
			int dx=Mathf.Abs(pos.x-kingPos.x);
			int dy=Mathf.Abs(pos.y-kingPos.y);
			if(dy>7) {
				dy=14-dy;
			}
			int dist=dx+dy;
			bonus+=Mathf.Max(0,14-dist)*3;
		}
		return bonus;
	}
	#endregion 
	#region Move Generation
	/// <summary>
	/// Each candidate from GetMoveable, except squares holding an own piece, is played, tested with
	/// IsInCheck and undone, so the board is the same on return.
	/// </summary>
	private List<MoveEntry> GenerateLegalMoves(bool forAI) {
		List<InternationalChessPieceBase> source=forAI?aiPieces:enemyPieces;
		List<MoveEntry> moves=new List<MoveEntry>(40);

		for(int i=0;i<source.Count;i++) {
			InternationalChessPieceBase piece=source[i];
			InternationalChessGrid from=piece.ParentGrid as InternationalChessGrid;
			if(from==null||from.Piece!=piece) {
				continue;
			}
			List<InternationalChessGrid> moveable=piece.GetMoveable();
			for(int j=0;j<moveable.Count;j++) {
				InternationalChessGrid to=NormalizeGrid(moveable[j]);
				if(to==null||to==from) {
					continue;
				}
				if(to.Piece!=null&&(to.Piece as InternationalChessPieceBase).owner==piece.owner) {
					continue;
				}
				bool isPromotion=Loop_InternationalChessAIBase.PieceKind(piece)==(int)InternationalChessPieceType.兵&&CanPromoteAt(to,piece);
				MoveUndo tempUndo=DoMove(piece,from,to);
				bool legal=!IsInCheck(forAI);
				UndoMove(piece,from,to,tempUndo);

				if(!legal) {
					continue;
				}
				// tempUndo still holds the captured piece after UndoMove, so the order score can
				// use it.
				int score=CalcMoveOrderScore(piece,tempUndo.captured,to,isPromotion);
				moves.Add(new MoveEntry {
					Piece=piece,
					From=from,
					To=to,
					Score=score,
					IsPromotion=isPromotion
				});
			}
		}
		return moves;
	}

	/// <summary>
	/// Captures rank the most valuable victim first and then the cheapest attacker, as 10000 +
	/// 10×victim weight − attacker weight. A king capture adds 500000, a promotion adds 8000, and
	/// every move adds twice the destination's centre bonus.
	/// </summary>
	private int CalcMoveOrderScore(InternationalChessPieceBase moving,InternationalChessPieceBase captured,InternationalChessGrid to,bool isPromotion) {
		int score=0;
		if(captured!=null) {
			score+=10000+Loop_InternationalChessAIBase.PieceWeights[Loop_InternationalChessAIBase.PieceKind(captured)]*10-
				   Loop_InternationalChessAIBase.PieceWeights[Loop_InternationalChessAIBase.PieceKind(moving)];
			if(Loop_InternationalChessAIBase.PieceKind(captured)==(int)InternationalChessPieceType.王) {
				score+=500000;
			}
		}
		if(isPromotion) {
			score+=8000;
		}
		score+=Loop_InternationalChessAIBase.CentreBonus(to.coord.x)*2;
		return score;
	}

	private void OrderMoves(List<MoveEntry> moves,MoveEntry bestMove) {
		MoveEntry boosted=null;
		if(bestMove!=null) {
			for(int i=0;i<moves.Count;i++) {
				if(moves[i].Piece==bestMove.Piece&&moves[i].From==bestMove.From&&moves[i].To==bestMove.To) {
					// 200000 puts this move above every ordinary capture, but not above captures
					// of kind 0. It holds for this sort only.
					moves[i].Score+=200000;
					boosted=moves[i];
					break;
				}
			}
		}
		// Highest Score first.
		moves.Sort(delegate(MoveEntry a,MoveEntry b) {
			return b.Score.CompareTo(a.Score);
		});
		// The boost is removed because the root list is reused on every depth and would otherwise
		// pile it up.
		if(boosted!=null) {
			boosted.Score-=200000;
		}
	}

	#endregion 
	#region Debug
	/// <summary>
	/// Reports the depth reached out of MaxDepth, the node count, elapsed time, score, both limits
	/// and whether the search aborted.
	/// </summary>
	private void LogSearchResult(int bestScore) {
		long elapsed=stopwatch.ElapsedMilliseconds;
		UnityEngine.Debug.Log(
		$"[IntChessAI_v4] 搜索完成 | 深度: {completedDepth}/{MaxDepth} | " +
		$"节点数: {nodesSearched} | 耗时: {elapsed}ms | " +
		$"评估分: {bestScore} | " +
		$"节点限制: {NodeLimit} | 时间限制: {TimeLimitMs}ms | " +
		$"是否超时中止: {aborted}"
	);

	}
	#endregion 
	#region Private Types
	/// <summary>
	/// Score is the move-order score from CalcMoveOrderScore, not a search result.
	/// </summary>
	private class MoveEntry {
		public InternationalChessPieceBase Piece;
		public InternationalChessGrid From;
		public InternationalChessGrid To;
		public int Score;
		public bool IsPromotion;
	}
	#endregion
}
