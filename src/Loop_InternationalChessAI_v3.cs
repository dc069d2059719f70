/*
 * Picks one move for the AI side on each call to AIBestMove and writes it into an AIRestlt. A call
 * resets the search counters and the position and returns an empty result if either king is
 * missing. It then tries a tactical shortcut (a safe capture or an escape for a threatened piece),
 * then an iterative-deepening negamax with alpha-beta cutoffs, and finally the first move it
 * finds. Every path tests moves by applying them with DoMove to the shared board state and
 * reverting them with UndoMove, so each DoMove must be undone before anything else reads the
 * board. Effort is bounded by MaxDepth, NodeLimit and TimeLimitMs through the shared stopwatch,
 * nodesSearched and aborted fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// 国际象棋增强版回合制AI（当前位置优化版）
/// 核心机制：
/// 1. 正常模式：
///    - 使用Negamax递归搜索+迭代加深框架。
///    - 真实局面直接使用当前AI对象，内部模拟棋步后再撤销。
///    - 搜索结果为局部最优，避免随机化分数。
///    - 搜索前先处理当前回合己方棋子被攻击的紧急应对。
/// </summary>
public class Loop_InternationalChessAI_v3 : Loop_InternationalChessAIBase
{
    /// <summary>
    /// Minimum score a capture needs in FindBestSafeCapture. As an int field it starts at 0 unless
    /// set, so by default a capture with a negative score is never chosen there.
    /// </summary>
    public int CaptureThreshold;

    /// <summary>
    /// Sets the limits the search reads: iterative deepening goes up to depth 5, and 150000 Negamax
    /// nodes and 4000 ms are the budget.
    /// </summary>
    public Loop_InternationalChessAI_v3(InternationalChessboard board, Pawn aiPawn) : base(board, aiPawn)
    {
        MaxDepth = 5;
        NodeLimit = 150000;
        TimeLimitMs = 4000;
    }

    public override void AIBestMove(out AIRestlt aiRestlt)
    {
        // The result starts as default, so an early return (a missing king, or no move found on
        // any path) leaves from and to at their default coordinates.
        aiRestlt = default;
        // Per-call search state is reset before anything runs, because Negamax, IsTimeUp and
        // LogSearchResult read these fields.
        stopwatch = Stopwatch.StartNew();
        nodesSearched = 0;
        aborted = false;
        completedDepth = 0;

        // Everything below reads aiPieces, enemyPieces, aiKing and enemyKing, so this has to run
        // first.
        InitialisePosition();
        if (aiKing == null || enemyKing == null)
        {
            return;
        }

        // A tactical answer wins outright; when it returns true, no search is run.
        if (TryTacticalResponse(out aiRestlt))
        {
            return;
        }

        SearchMove bestMove = IterativeDeepeningSearch();
        if (bestMove != null)
        {
            FillResult(bestMove, ref aiRestlt);
            return;
        }

        // Reached only when the search returns null, which happens only when GenerateSearchMoves
        // finds no root move that passes its check test.
        FallbackAnyMove(ref aiRestlt);
    }

    /// <summary>
    /// 保底方案：选择找到的第一个可走走法
    /// </summary>
    private void FallbackAnyMove(ref AIRestlt aiRestlt)
    {
        // Scans pieces in aiPieces order and targets in GetMoveable order and takes the first
        // target that is neither the origin nor held by a piece of the same owner. Unlike the
        // generators, it does not run the check test. If nothing qualifies, aiRestlt keeps its
        // incoming values.
        for (int i = 0; i < aiPieces.Count; i++)
        {
            InternationalChessPieceBase piece = aiPieces[i];
            InternationalChessGrid from = piece.ParentGrid as InternationalChessGrid;
            // Skips a piece that has no grid, or whose grid currently holds a different piece.
            if (from == null || from.Piece != piece)
            {
                continue;
            }

            List<InternationalChessGrid> moves = piece.GetMoveable();
            for (int j = 0; j < moves.Count; j++)
            {
                InternationalChessGrid to = NormalizeGrid(moves[j]);
                if (to == null || to == from)
                {
                    continue;
                }

                if (to.Piece != null && (to.Piece as InternationalChessPieceBase).owner == piece.owner)
                {
                    continue;
                }

                aiRestlt.from = from.coord;
                aiRestlt.to = to.coord;
                aiRestlt.wangcheSwitch = false;
                // Promotion is flagged only for a 兵 reaching a square CanPromoteAt accepts, and
                // the promotion type is always 后.
                aiRestlt.promotion = PieceKind(piece) == (int)InternationalChessPieceType.兵 && CanPromoteAt(to, piece);
                aiRestlt.promotionType = InternationalChessPieceType.后;
                return;
            }
        }
    }

    private void FillResult(SearchMove move, ref AIRestlt r)
    {
        // Copies a search move into the result. wangcheSwitch is always cleared and any promotion
        // is to 后.
        r.from = move.From.coord;
        r.to = move.To.coord;
        r.wangcheSwitch = false;
        r.promotion = move.IsPromotion;
        r.promotionType = InternationalChessPieceType.后;
    }

    /// <summary>
    /// 战术优先处理：若AI棋子被吃且可以吃回，或己方棋子正受威胁，先走紧急应对。
    /// 返回 true 表示已经给出应对走法；false 则继续使用普通搜索。
    /// </summary>
    private bool TryTacticalResponse(out AIRestlt aiRestlt)
    {
        // Moves are split into captures and quiet moves, keeping only those after which the AI
        // king is not in check. With neither kind, the caller moves on to the search.
        aiRestlt = default;

        List<TacticalMove> captures = new List<TacticalMove>();
        List<TacticalMove> quietMoves = new List<TacticalMove>();
        GenerateTacticalMoves(aiPieces, true, captures, quietMoves);

        if (captures.Count == 0 && quietMoves.Count == 0)
        {
            return false;
        }

        // Computed once on the current position and used by both checks below: every AI piece that
        // some enemy's GetMoveable list reaches.
        HashSet<InternationalChessPieceBase> threatened = FindThreatenedPieces();

        // 优先检查：能否吃掉威胁己方高价值棋子的敌方棋子（吃回）
        TacticalMove capture = FindBestSafeCapture(captures, threatened);
        if (capture != null)
        {
            FillTacticalResult(capture, ref aiRestlt);
            return true;
        }

        // 其次：如果有己方棋子正被威胁，寻找吃掉攻击者或逃跑的走法
        if (threatened.Count > 0)
        {
            TacticalMove evasion = FindBestEvasion(threatened, captures, quietMoves);
            if (evasion != null)
            {
                FillTacticalResult(evasion, ref aiRestlt);
                return true;
            }
        }

        return false;
    }

    private void FillTacticalResult(TacticalMove move, ref AIRestlt r)
    {
        // Mirrors FillResult for TacticalMove, which carries no Order field. Both must write the
        // result fields the same way.
        r.from = move.From.coord;
        r.to = move.To.coord;
        r.wangcheSwitch = false;
        r.promotion = move.IsPromotion;
        r.promotionType = InternationalChessPieceType.后;
    }

    /// <summary>
    /// 寻找能吃掉威胁己方棋子（或强子）且安全的吃子走法
    /// </summary>
    private TacticalMove FindBestSafeCapture(List<TacticalMove> captures,
        HashSet<InternationalChessPieceBase> threatened)
    {
        // Starting at int.MinValue lets the first capture that passes the filters and the
        // threshold become the best.
        TacticalMove best = null;
        int bestScore = int.MinValue;

        for (int i = 0; i < captures.Count; i++)
        {
            TacticalMove m = captures[i];
            InternationalChessPieceBase victim = m.To.Piece as InternationalChessPieceBase;
            if (victim == null) continue;

            // Victim weight minus capturer weight. With hypothetical weights of 100 for the
            // capturer and 300 for the victim, the value is 200.
            int captureValue = PieceWeights[PieceKind(victim)] - PieceWeights[PieceKind(m.Piece)];
            // Read before the capture, while the victim still attacks from its square.
            bool defendsOurPiece = threatened.Count > 0 && IsAttackerOfThreatened(victim, threatened);
            // The capture is applied only to ask whether the landing square is then reachable by
            // an enemy. It is undone at once so later candidates see the original position.
            MoveUndo undo = DoMove(m.Piece, m.From, m.To);
            bool safe = !IsSquareAttackedByEnemy(m.To);
            // Compares the difference with the capturer's own weight, so it holds only when the
            // victim weighs more than twice the capturer. With 100 and 300: 200 > 100, true.
            bool gainsMaterial = captureValue > PieceWeights[PieceKind(m.Piece)];
            UndoMove(m.Piece, m.From, m.To, undo);

            // A capture stays a candidate if at least one holds: the landing square is unattacked
            // afterwards, the material test passes, or the victim attacks a threatened AI piece.
            if (!safe && !gainsMaterial && !defendsOurPiece)
            {
                continue;
            }

            int score = captureValue;
            // Removing an attacker of a threatened piece adds a flat 200. Taking a 王 adds
            // MateScore so that it outranks other captures.
            if (threatened.Count > 0 && IsAttackerOfThreatened(victim, threatened))
            {
                score += 200;
            }
            if (PieceKind(victim) == (int)InternationalChessPieceType.王)
            {
                score += MateScore;
            }

            // Strict > keeps the earliest of equally scored captures, in generation order.
            if (score > bestScore && score >= CaptureThreshold)
            {
                bestScore = score;
                best = m;
            }
        }

        return best;
    }

    /// <summary>
    /// 为受威胁的己方棋子寻找吃掉攻击者或安全逃跑的走法
    /// </summary>
    private TacticalMove FindBestEvasion(HashSet<InternationalChessPieceBase> threatened,
        List<TacticalMove> captures, List<TacticalMove> quietMoves)
    {
        // First pass: for each threatened piece, return the first capture of one of its attackers
        // that is safe afterwards or does not trade down. HashSet enumeration order is not
        // defined, so which threatened piece is handled first can vary.
        foreach (InternationalChessPieceBase target in threatened)
        {
            if (target.ParentGrid == null) continue;

            InternationalChessGrid targetSquare = target.ParentGrid as InternationalChessGrid;
            // FindAttackers matches by coord, so this list can be compared with the victims of the
            // generated captures.
            List<InternationalChessPieceBase> attackers = FindAttackers(targetSquare);

            // 优先吃掉攻击者（用任意攻击者均可）
            for (int i = 0; i < captures.Count; i++)
            {
                TacticalMove m = captures[i];
                if (attackers.Contains(m.To.Piece as InternationalChessPieceBase))
                {
                    InternationalChessPieceBase attacker = m.To.Piece as InternationalChessPieceBase;
                    // Non-negative when the attacker weighs at least as much as the capturing
                    // piece. For example, 300 taken by 100 gives 200, which is accepted even if
                    // the square stays attacked.
                    int attackerValue = PieceWeights[PieceKind(attacker)] - PieceWeights[PieceKind(m.Piece)];
                    MoveUndo undo = DoMove(m.Piece, m.From, m.To);
                    bool safe = !IsSquareAttackedByEnemy(m.To);
                    UndoMove(m.Piece, m.From, m.To, undo);
                    if (safe || attackerValue >= 0)
                    {
                        return m;
                    }
                }
            }
        }

        // 寻找安全的 quiet 逃跑目标
        List<InternationalChessPieceBase> toFlee = new List<InternationalChessPieceBase>(threatened);
        // Second pass: threatened pieces are sorted by PieceWeights, heaviest first, so the most
        // valuable piece gets the first chance to flee.
        toFlee.Sort((a, b) => PieceWeights[PieceKind(b)].CompareTo(PieceWeights[PieceKind(a)]));

        foreach (InternationalChessPieceBase fleeTarget in toFlee)
        {
            if (fleeTarget.ParentGrid == null) continue;

            TacticalMove best = null;
            int bestScore = int.MinValue;

            for (int i = 0; i < quietMoves.Count; i++)
            {
                TacticalMove m = quietMoves[i];
                if (m.Piece != fleeTarget)
                {
                    continue;
                }

                MoveUndo undo = DoMove(m.Piece, m.From, m.To);
                bool safe = !IsSquareAttackedByEnemy(m.To);
                bool selfSafe = !IsInCheck(true);
                UndoMove(m.Piece, m.From, m.To, undo);

                // A flight square is accepted only if no enemy can reach it after the move and the
                // AI king is not in check.
                if (!safe || !selfSafe)
                {
                    continue;
                }

                // 优先向中央靠拢，保持机动性
                int score = CentreBonus(m.To.coord.x) * 2;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = m;
                }
            }

            // The heaviest piece that has any safe flight square decides; lighter threatened
            // pieces are not looked at after that.
            if (best != null)
            {
                return best;
            }
        }

        // null makes TryTacticalResponse return false, so the normal search runs.
        return null;
    }

    /// <summary>
    /// 找出当前回合敌方棋子威胁到的所有己方棋子
    /// </summary>
    private HashSet<InternationalChessPieceBase> FindThreatenedPieces()
    {
        // An enemy's GetMoveable targets count as its attacks, so any AI piece standing on one of
        // those squares is added. The set holds each piece only once.
        HashSet<InternationalChessPieceBase> threatened = new HashSet<InternationalChessPieceBase>();
        List<InternationalChessPieceBase> enemies = new List<InternationalChessPieceBase>(enemyPieces);

        for (int i = 0; i < enemies.Count; i++)
        {
            InternationalChessPieceBase enemy = enemies[i];
            if (enemy.ParentGrid == null) continue;

            List<InternationalChessGrid> moves = enemy.GetMoveable();
            for (int j = 0; j < moves.Count; j++)
            {
                InternationalChessGrid grid = NormalizeGrid(moves[j]);
                if (grid == null) continue;

                InternationalChessPieceBase victim = grid.Piece as InternationalChessPieceBase;
                if (victim != null && IsAIControl(victim))
                {
                    threatened.Add(victim);
                }
            }
        }

        return threatened;
    }

    /// <summary>
    /// 获取攻击某个格子的敌方棋子列表
    /// </summary>
    private List<InternationalChessPieceBase> FindAttackers(InternationalChessGrid square)
    {
        // Each enemy is added at most once, because the inner loop stops at its first coord match.
        List<InternationalChessPieceBase> attackers = new List<InternationalChessPieceBase>();
        List<InternationalChessPieceBase> enemies = new List<InternationalChessPieceBase>(enemyPieces);

        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i].ParentGrid == null) continue;

            List<InternationalChessGrid> moves = enemies[i].GetMoveable();
            for (int j = 0; j < moves.Count; j++)
            {
                if (moves[j].coord == square.coord)
                {
                    attackers.Add(enemies[i]);
                    break;
                }
            }
        }

        return attackers;
    }

    /// <summary>
    /// 检查某个格子是否被敌方棋子攻击
    /// </summary>
    private bool IsSquareAttackedByEnemy(InternationalChessGrid square)
    {
        // Reads the board as it is now, so callers that want the answer after a move call this
        // between DoMove and UndoMove. Returns on the first enemy whose targets include the
        // square's coord.
        List<InternationalChessPieceBase> enemies = new List<InternationalChessPieceBase>(enemyPieces);

        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i].ParentGrid == null) continue;

            List<InternationalChessGrid> moves = enemies[i].GetMoveable();
            for (int j = 0; j < moves.Count; j++)
            {
                if (moves[j].coord == square.coord)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 检查 piece 是否是某个被威胁棋子的攻击者
    /// </summary>
    private bool IsAttackerOfThreatened(InternationalChessPieceBase piece, HashSet<InternationalChessPieceBase> threatened)
    {
        // A piece with no grid attacks nothing. Otherwise the result is true when any normalized
        // target of the piece holds a piece that is in threatened.
        if (piece.ParentGrid == null) return false;

        List<InternationalChessGrid> moves = piece.GetMoveable();
        for (int i = 0; i < moves.Count; i++)
        {
            InternationalChessGrid grid = NormalizeGrid(moves[i]);
            if (grid == null) continue;

            InternationalChessPieceBase target = grid.Piece as InternationalChessPieceBase;
            if (target != null && threatened.Contains(target))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 迭代加深搜索。
    /// </summary>
    private SearchMove IterativeDeepeningSearch()
    {
        // No root move makes the caller fall back. A single move is returned without searching,
        // and the log then shows depth 0.
        List<SearchMove> rootMoves = GenerateSearchMoves(true);
        if (rootMoves.Count == 0)
        {
            return null;
        }
        if (rootMoves.Count == 1)
        {
            LogSearchResult(0);
            return rootMoves[0];
        }

        // Seeded with the first generated move, so a search that aborts during depth 1 still
        // returns a move.
        SearchMove bestMove = rootMoves[0];
        nodesSearched = 0;

        for (int depth = 1; depth <= MaxDepth; depth++)
        {
            if (IsTimeUp())
            {
                break;
            }

            aborted = false;
            // Each iteration restarts with a full window and clears aborted, so a single iteration
            // decides whether it completes.
            int alpha = -MateScore;
            int beta = MateScore;
            SearchMove iterationBest = null;
            int iterationBestScore = -MateScore;

            // Root moves are regenerated each iteration, so the previous best gets the 200000
            // ordering bonus only once. It is searched first, which raises alpha early for the
            // later siblings.
            List<SearchMove> legalRootMoves = GenerateSearchMoves(true);
            OrderMoves(legalRootMoves, bestMove);

            for (int i = 0; i < legalRootMoves.Count; i++)
            {
                SearchMove m = legalRootMoves[i];
                MoveUndo undo = DoMove(m.Piece, m.From, m.To);
                // The child is searched from the enemy's side with the window negated and swapped,
                // and its score is negated back. ply starts at 1 for mate-distance scoring.
                int score = -Negamax(depth - 1, -beta, -alpha, false, 1);
                UndoMove(m.Piece, m.From, m.To, undo);

                // An aborted child returns 0, which is not a real score, so the loop stops and
                // this iteration is thrown away below.
                if (aborted)
                {
                    break;
                }

                if (score > iterationBestScore)
                {
                    iterationBestScore = score;
                    iterationBest = m;
                }
                if (score > alpha)
                {
                    alpha = score;
                }
            }

            // Only a fully completed iteration replaces bestMove and advances completedDepth.
            if (aborted || iterationBest == null)
            {
                break;
            }

            bestMove = iterationBest;
            completedDepth = depth;

            // 已找到杀棋局面，无需继续加深，尽快落子。
            if (Mathf.Abs(iterationBestScore) >= 999900)
            {
                break;
            }
        }

        LogSearchResult(0);
        return bestMove;
    }

    private int Negamax(int depth, int alpha, int beta, bool aiToMove, int ply)
    {
        // Each call counts one node. Past NodeLimit or the time limit, aborted is set, and every
        // caller up the stack discards the 0 returned here.
        if (++nodesSearched > NodeLimit || IsTimeUp())
        {
            aborted = true;
            return 0;
        }

        // A missing king scores as a mate from the view of the side to move, shifted by ply so
        // that nearer mates score higher for the winner. For example, with the AI to move, its
        // king gone and ply 3, the result is -MateScore + 3.
        if (!aiPieces.Contains(aiKing))
        {
            return aiToMove ? -MateScore + ply : MateScore - ply;
        }
        if (!enemyPieces.Contains(enemyKing))
        {
            return aiToMove ? MateScore - ply : -MateScore + ply;
        }
        // Evaluate scores from the AI's view, so the score is negated when the enemy is to move,
        // as negamax requires.
        if (depth == 0)
        {
            return aiToMove ? Evaluate() : -Evaluate();
        }

        List<SearchMove> moves = GenerateSearchMoves(aiToMove);
        // Having no move that passes the check test scores as a loss for the side to move at this
        // ply.
        if (moves.Count == 0)
        {
            return -MateScore + ply;
        }

        // There is no hash move below the root, so ordering comes only from the Order values set
        // by MoveOrderScore.
        OrderMoves(moves, null);
        int bestScore = -MateScore;

        for (int i = 0; i < moves.Count; i++)
        {
            SearchMove m = moves[i];
            MoveUndo undo = DoMove(m.Piece, m.From, m.To);
            int score = -Negamax(depth - 1, -beta, -alpha, !aiToMove, ply + 1);
            UndoMove(m.Piece, m.From, m.To, undo);

            if (aborted)
            {
                return 0;
            }
            if (score > bestScore)
            {
                bestScore = score;
            }
            if (score > alpha)
            {
                alpha = score;
            }
            // Cutoff: the opponent already has a better option elsewhere, so the remaining moves
            // cannot change the result. bestScore is returned as found, even if it is outside the
            // window.
            if (alpha >= beta)
            {
                break;
            }
        }

        return bestScore;
    }

    /// <summary>
    /// 生成战术走法（区分吃子与非吃子）
    /// </summary>
    private void GenerateTacticalMoves(List<InternationalChessPieceBase> pieces, bool forAI,
        List<TacticalMove> captures, List<TacticalMove> quiet)
    {
        // The loop runs over a copy because trying moves with DoMove and UndoMove works on the
        // live piece lists, which captures can change.
        List<InternationalChessPieceBase> list = new List<InternationalChessPieceBase>(pieces);

        for (int i = 0; i < list.Count; i++)
        {
            InternationalChessPieceBase piece = list[i];
            InternationalChessGrid from = piece.ParentGrid as InternationalChessGrid;
            if (from == null || from.Piece != piece)
            {
                continue;
            }

            List<InternationalChessGrid> moves = piece.GetMoveable();
            for (int j = 0; j < moves.Count; j++)
            {
                InternationalChessGrid to = NormalizeGrid(moves[j]);
                if (to == null || to == from)
                {
                    continue;
                }
                if (to.Piece != null && (to.Piece as InternationalChessPieceBase).owner == piece.owner)
                {
                    continue;
                }

                // Promotion is decided before the move is applied, from the target square and the
                // moving 兵.
                bool promotion = PieceKind(piece) == (int)InternationalChessPieceType.兵 && CanPromoteAt(to, piece);
                TacticalMove m = new TacticalMove
                {
                    Piece = piece,
                    From = from,
                    To = to,
                    IsPromotion = promotion
                };

                // 基础合法性检查：这步棋执行后，己方王自身不应被即时照将
                MoveUndo undo = DoMove(piece, from, to);
                bool selfSafe = !IsInCheck(forAI);
                UndoMove(piece, from, to, undo);

                if (!selfSafe)
                {
                    continue;
                }

                // This runs after UndoMove, so to.Piece is again the original occupant: an enemy
                // piece makes the move a capture, and an empty square makes it quiet.
                if (to.Piece != null && (to.Piece as InternationalChessPieceBase).owner != piece.owner)
                {
                    captures.Add(m);
                }
                else
                {
                    quiet.Add(m);
                }
            }
        }
    }

    /// <summary>
    /// Applies the same filters as GenerateTacticalMoves. The ordering score is computed while the
    /// move is applied, because the captured piece is known only from DoMove's undo record.
    /// </summary>
    private List<SearchMove> GenerateSearchMoves(bool forAI)
    {
        List<InternationalChessPieceBase> list = new List<InternationalChessPieceBase>(forAI ? aiPieces : enemyPieces);
        List<SearchMove> moves = new List<SearchMove>();

        for (int i = 0; i < list.Count; i++)
        {
            InternationalChessPieceBase piece = list[i];
            InternationalChessGrid from = piece.ParentGrid as InternationalChessGrid;
            if (from == null || from.Piece != piece)
            {
                continue;
            }

            List<InternationalChessGrid> targets = piece.GetMoveable();
            for (int j = 0; j < targets.Count; j++)
            {
                InternationalChessGrid to = NormalizeGrid(targets[j]);
                if (to == null || to == from)
                {
                    continue;
                }
                if (to.Piece != null && (to.Piece as InternationalChessPieceBase).owner == piece.owner)
                {
                    continue;
                }

                bool promotion = PieceKind(piece) == (int)InternationalChessPieceType.兵 && CanPromoteAt(to, piece);
                SearchMove m = new SearchMove
                {
                    Piece = piece,
                    From = from,
                    To = to,
                    IsPromotion = promotion
                };

                // Illegal moves are still applied and undone. They only skip scoring and are
                // dropped after the board is restored.
                MoveUndo undo = DoMove(piece, from, to);
                bool legal = !IsInCheck(forAI);
                int score = legal ? MoveOrderScore(piece, undo.captured, to, promotion) : 0;
                UndoMove(piece, from, to, undo);

                if (!legal)
                {
                    continue;
                }

                m.Order = score;
                moves.Add(m);
            }
        }

        return moves;
    }

    private void OrderMoves(List<SearchMove> moves, SearchMove hashMove)
    {
        // The hash move is matched by piece and both grids, not by object reference. The 200000 is
        // added to Order in place before the sort.
        for (int i = 0; i < moves.Count; i++)
        {
            if (hashMove != null &&
                moves[i].Piece == hashMove.Piece &&
                moves[i].From == hashMove.From &&
                moves[i].To == hashMove.To)
            {
                moves[i].Order += 200000;
            }
        }

        // Sorts in descending order, so the highest Order is searched first.
        moves.Sort((a, b) => b.Order.CompareTo(a.Order));
    }

    private int MoveOrderScore(InternationalChessPieceBase moving, InternationalChessPieceBase captured,
        InternationalChessGrid to, bool isPromotion)
    {
        // A capture gets 10000 plus 16 times the victim weight minus the capturer weight, so
        // cheaper capturers rank first against equal victims. For example, with a capturer of 100
        // and a victim of 300: 10000 + 4800 - 100 = 14700. Taking a 王 adds 500000, a promotion
        // adds 8000, and every move adds 3 times the CentreBonus of the target x.
        int score = 0;
        if (captured != null)
        {
            score += 10000 + PieceWeights[PieceKind(captured)] * 16 - PieceWeights[PieceKind(moving)];
            if (PieceKind(captured) == (int)InternationalChessPieceType.王)
            {
                score += 500000;
            }
        }
        if (isPromotion)
        {
            score += 8000;
        }
        score += CentreBonus(to.coord.x) * 3;
        return score;
    }

    private int Evaluate()
    {
        // Scores from the AI's view, where positive favours the AI. Both sides get piece terms,
        // hanging-piece terms and approach terms, and the mobility difference is worth 3 per move.
        int score = 0;
        for (int i = 0; i < aiPieces.Count; i++)
        {
            score += EvaluatePiece(aiPieces[i], true);
        }
        for (int i = 0; i < enemyPieces.Count; i++)
        {
            score -= EvaluatePiece(enemyPieces[i], false);
        }

        score += Mobility(aiPieces) * 3 - Mobility(enemyPieces) * 3;
        // Only the AI king is charged 30 when an enemy can reach its square. There is no matching
        // bonus for attacking the enemy king.
        if (aiKing != null && aiKing.ParentGrid != null && IsSquareAttackedByEnemy(aiKing.ParentGrid as InternationalChessGrid))
        {
            score -= 30;
        }

        // 惩罚留给敌方击吃的己方棋子，刺激模型进行主动战术应对
        score -= HangingPiecePenalty(aiPieces, enemyPieces);
        // 敌方棋子处于可被己方吃掉的位置时加分
        score += HangingPiecePenalty(enemyPieces, aiPieces);

        score += ApproachBonus(aiPieces, enemyKing);
        score -= ApproachBonus(enemyPieces, aiKing);
        return score;
    }

    private int Mobility(List<InternationalChessPieceBase> pieces)
    {
        // Counts raw GetMoveable targets without the check test the generators apply, for every
        // piece that has a grid.
        int count = 0;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].ParentGrid == null) continue;
            count += pieces[i].GetMoveable().Count;
        }
        return count;
    }

    /// <summary>
    /// For each piece on mySide, the first enemySide piece of equal or lower weight that can reach
    /// its square adds three quarters of the piece's weight, once per piece; heavier attackers are
    /// ignored. For example, 300 * 3 / 4 = 225 with integer division. Evaluate uses it as a penalty
    /// for the AI and as a bonus against the enemy.
    /// </summary>
    private int HangingPiecePenalty(List<InternationalChessPieceBase> mySide, List<InternationalChessPieceBase> enemySide)
    {
        int penalty = 0;
        for (int i = 0; i < mySide.Count; i++)
        {
            InternationalChessPieceBase piece = mySide[i];
            if (piece.ParentGrid == null)
            {
                continue;
            }

            int value = PieceWeights[PieceKind(piece)];
            InternationalChessGrid square = piece.ParentGrid as InternationalChessGrid;

            for (int j = 0; j < enemySide.Count; j++)
            {
                InternationalChessPieceBase enemy = enemySide[j];
                if (enemy.ParentGrid == null)
                {
                    continue;
                }

                int enemyValue = PieceWeights[PieceKind(enemy)];
                if (enemyValue > value)
                {
                    continue;
                }

                List<InternationalChessGrid> attacks = enemy.GetMoveable();
                bool attacked = false;
                for (int k = 0; k < attacks.Count; k++)
                {
                    if (attacks[k].coord == square.coord)
                    {
                        attacked = true;
                        break;
                    }
                }

                if (attacked)
                {
                    // 对方轻子/同价棋子能吃到己方棋子时施加较高惩罚
                    penalty += value * 3 / 4;
                    break;
                }
            }
        }
        return penalty;
    }

    private int EvaluatePiece(InternationalChessPieceBase piece, bool isAI)
    {
        // A piece with no grid contributes nothing.
        InternationalChessGrid square = piece.ParentGrid as InternationalChessGrid;
        if (square == null)
        {
            return 0;
        }

        int kind = PieceKind(piece);
        // Base weight plus CentreBonus of x, times 5 for 后, 车 and 马 and times 3 for 象.
        int score = PieceWeights[kind];
        int center = CentreBonus(square.coord.x);

        if (kind == (int)InternationalChessPieceType.后 || kind == (int)InternationalChessPieceType.车 || kind == (int)InternationalChessPieceType.马)
        {
            score += center * 5;
        }
        else if (kind == (int)InternationalChessPieceType.象)
        {
            score += center * 3;
        }

        if (kind == (int)InternationalChessPieceType.兵)
        {
            // A 兵 earns 80 when it stands on a grid whose owner differs from its own owner, and
            // another 60 on rows 3 or 10.
            if (square.owner != piece.owner)
            {
                score += 80;
            }
            if (square.coord.y == 3 || square.coord.y == 10)
            {
                score += 60; // 接近升变区加分
            }
        }
        else if (kind == (int)InternationalChessPieceType.王)
        {
            if (square.coord.y == 3 || square.coord.y == 10) score += 25; // 王靠近敌方战线更积极
        }
        if (kind == (int)InternationalChessPieceType.车)
        {
            // isAI chooses which king counts as the opposing one. This local hides the field of
            // the same name.
            InternationalChessPieceBase enemyKing = isAI ? this.enemyKing : aiKing;
            if (enemyKing != null && enemyKing.ParentGrid != null && square.coord.x == enemyKing.ParentGrid.coord.x)
            {
                score += 30;
            }
        }

        return score;
    }

    private int ApproachBonus(List<InternationalChessPieceBase> mySide, InternationalChessPieceBase targetKing)
    {
        // A missing target king, or one with no grid, gives no bonus.
        if (targetKing == null || targetKing.ParentGrid == null)
        {
            return 0;
        }

        int score = 0;
        Vector2Int target = targetKing.ParentGrid.coord;
        for (int i = 0; i < mySide.Count; i++)
        {
            InternationalChessPieceBase piece = mySide[i];
            if (piece.ParentGrid == null) continue;

            int kind = PieceKind(piece);
            // Only pieces other than 王 and 兵 are counted.
            if (kind == (int)InternationalChessPieceType.王 || kind == (int)InternationalChessPieceType.兵) continue;

            Vector2Int p = piece.ParentGrid.coord;
            int dx = Mathf.Abs(p.x - target.x);
            int dy = Mathf.Abs(p.y - target.y);
            // y distance is taken the short way around a cycle of 14 rows, so a dy of 10 becomes
            // 4.
            if (dy > 7) dy = 14 - dy;
            int dist = dx + dy;
            // Three points for each step closer than 14. For example, dx 2 and dy 10 give a
            // distance of 2 + 4 = 6 and add (14 - 6) * 3 = 24. A distance of 14 or more adds
            // nothing.
            score += Mathf.Max(0, 14 - dist) * 3;
        }
        return score;
    }

    private void LogSearchResult(int bestScore)
    {
        // Reports completedDepth, node count, elapsed time, the limits and the aborted flag from
        // the shared search state.
        long elapsed = stopwatch.ElapsedMilliseconds;
        Debug.Log($"[IntChessAI_v3] 搜索完成 | 深度: {completedDepth}/{MaxDepth} | " +
            $"节点数: {nodesSearched} | 耗时: {elapsed}ms | " +
            $"节点限制: {NodeLimit} | 时间限制: {TimeLimitMs}ms | " +
            $"是否超时中止: {aborted}");
    }

    // 战术走法（区分吃子与非吃子，带基础合法性信息）
    private class TacticalMove
    {
        /// <summary>
        /// The grids are stored at generation time and replayed later with DoMove, so the board
        /// must not have changed in between.
        /// </summary>
        public InternationalChessPieceBase Piece;
        public InternationalChessGrid From;
        public InternationalChessGrid To;
        public bool IsPromotion;
    }

    // 搜索走法（带排序分）
    private class SearchMove
    {
        public InternationalChessPieceBase Piece;
        public InternationalChessGrid From;
        public InternationalChessGrid To;
        /// <summary>
        /// Set from MoveOrderScore in GenerateSearchMoves and raised by 200000 in OrderMoves for
        /// the previous best root move.
        /// </summary>
        public int Order;
        public bool IsPromotion;
    }
}
