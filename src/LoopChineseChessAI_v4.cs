/*
 * Picks the AI side's move by iterative deepening over a negamax alpha-beta search, keeping the
 * best root move of the last depth that finished. AIBestMove sets up the position with
 * InitialisePosition and generates the legal root moves. For each depth it makes and unmakes every
 * move on the shared board and recurses through Negamax, which scores leaves with Evaluate from
 * the AI side's view and flips the sign when the enemy is to move. Move generation tests legality
 * by playing each candidate and caches an ordering score, so OrderMoves can try captures and
 * central moves first. The search state fields are reset at the top of AIBestMove and read by
 * Negamax and LogSearchResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// 高强度版：Negamax + Alpha-Beta + Move Ordering
/// 继承 LoopChineseChessAIBase
/// - 移动顺序：上一层最佳走法 > 吃子(MVV-LVA) > 靠近中路
/// - 节点计数 + 超时中止防止卡死
/// </summary>
public class LoopChineseChessAI_v4 : LoopChineseChessAIBase
{
    /// <summary>
    /// Stands for an unbounded score, both in the alpha-beta window and as the starting best score.
    /// </summary>
    private const int Infinity = 2000000;

    public LoopChineseChessAI_v4(LoopChineseChessModelManager model, Pawn owner) : base(model, owner) { }

    // ══════════════════════════════════════════════════
    // AIBestMove：入口
    // ══════════════════════════════════════════════════
    public override void AIBestMove(out ChineseChessGrid bestFrom, out ChineseChessGrid bestTo)
    {
        // Both outputs stay null if either general is missing from the position.
        bestFrom = null;
        bestTo   = null;

        // These shared fields are reset on each call because Negamax and IsTimeUp read them for
        // the whole search.
        stopwatch      = Stopwatch.StartNew();
        nodesSearched  = 0;
        aborted        = false;
        completedDepth = 0;

        InitialisePosition();

        if (aiGeneral == null || enemyGeneral == null) return;

        var rootMoves = GenerateLegalMoves(forAI: true);
        // With no legal move the AI falls back to any pseudo-legal move, so it still returns
        // something if one exists.
        if (rootMoves.Count == 0) { FallbackAnyMove(out bestFrom, out bestTo); return; }
        // A single legal move needs no search; the logged score is then its ordering score, not an
        // evaluation.
        if (rootMoves.Count == 1) { bestFrom = rootMoves[0].From; bestTo = rootMoves[0].To; LogSearchResult(rootMoves[0].Score); return; }

        // bestMove starts as the first generated move, so an abort during depth 1 still returns a
        // move, with bestScore left at -Infinity.
        MoveEntry bestMove  = rootMoves[0];
        int       bestScore = -Infinity;

        for (int depth = 1; depth <= this.MaxDepth; depth++)
        {
            if (IsTimeUp() || aborted) break;

            int       depthBestScore = -Infinity;
            MoveEntry depthBestMove  = null;
            int       alpha          = -Infinity;

            // The previous depth's best move is pushed to the front; at depth 1 this is just the
            // first move.
            OrderMoves(rootMoves, bestMove);

            for (int i = 0; i < rootMoves.Count; i++)
            {
                var entry    = rootMoves[i];
                var captured = DoMove(entry.Piece, entry.From, entry.To);
                // The child searches with the enemy to move at ply 1, using the window (-Infinity,
                // -alpha), so replies to later root moves are cut once they cannot beat the
                // current best.
                int score    = -Negamax(depth - 1, -Infinity, -alpha, false, 1);
                UndoMove(entry.Piece, entry.From, entry.To, captured);

                // An aborted child returns 0, which is not a real score, so the loop stops before
                // comparing it.
                if (aborted) break;

                if (score > depthBestScore)
                {
                    depthBestScore = score;
                    depthBestMove  = entry;
                }
                if (score > alpha) alpha = score;
            }

            // A depth cut short by the time or node limit is dropped, and the move from the last
            // completed depth is kept.
            if (aborted || depthBestMove == null) break;

            bestMove       = depthBestMove;
            bestScore      = depthBestScore;
            completedDepth = depth;

            // Deepening stops once the best score is within 200 of MateScore.
            if (bestScore >= MateScore - 200) break;
        }

        bestFrom = bestMove.From;
        bestTo   = bestMove.To;
        LogSearchResult(bestScore);
    }

    /// <summary>
    /// Runs only when no legal move exists. Returns the first target of any AI piece that is not
    /// held by an AI piece, without testing check or facing generals, and leaves both outputs null
    /// if there is none.
    /// </summary>
    private void FallbackAnyMove(out ChineseChessGrid bestFrom, out ChineseChessGrid bestTo)
    {
        bestFrom = null;
        bestTo   = null;
        for (int i = 0; i < aiPieces.Count; i++)
        {
            var p    = aiPieces[i];
            var from = p.ParentGrid as ChineseChessGrid;
            // Only pieces still standing on their own grid are considered, the same test used in
            // GenerateLegalMoves.
            if (from == null || from.Piece != p) continue;
            var targets = p.GetMoveable();
            for (int j = 0; j < targets.Count; j++)
            {
                var to = NormalizeGrid(targets[j]);
                if (to == null || to == from) continue;
                if (to.Piece != null && IsAIControl(to.Piece as ChinesePieceBase)) continue;
                bestFrom = from; bestTo = to; return;
            }
        }
    }

    // ══════════════════════════════════════════════════
    // Negamax + Alpha-Beta
    // ══════════════════════════════════════════════════
    private int Negamax(int depth, int alpha, int beta, bool aiToMove, int ply)
    {
        // Every call counts as a node, including calls that are cut off later.
        nodesSearched++;
        // On abort the returned 0 means nothing; every caller checks aborted right after undoing
        // its move and discards the value.
        if (nodesSearched > this.NodeLimit || IsTimeUp())
        {
            aborted = true;
            return 0;
        }

        // A missing general ends the line, scored for the side to move. Adding ply scores a later
        // loss above an earlier one, so ply 5 beats ply 3.
        if (!aiPieces.Contains(aiGeneral))   return aiToMove ? -MateScore + ply : MateScore - ply;
        if (!enemyPieces.Contains(enemyGeneral)) return aiToMove ? MateScore - ply : -MateScore + ply;

        // Evaluate scores from the AI side's view, so it is negated when the enemy moves, keeping
        // the result relative to the side to move.
        if (depth <= 0)
            return aiToMove ? Evaluate() : -Evaluate();

        var moves = GenerateLegalMoves(aiToMove);
        // Having no legal move counts as a loss for the side to move, scored like a missing
        // general at this ply.
        if (moves.Count == 0) return -MateScore + ply;

        // Passing null orders the moves only by their cached capture and centre scores.
        OrderMoves(moves, null);

        int best = -Infinity;

        for (int i = 0; i < moves.Count; i++)
        {
            var entry    = moves[i];
            var captured = DoMove(entry.Piece, entry.From, entry.To);
            int score    = -Negamax(depth - 1, -beta, -alpha, !aiToMove, ply + 1);
            UndoMove(entry.Piece, entry.From, entry.To, captured);

            if (aborted) return 0;

            if (score > best) best = score;
            if (score > alpha) alpha = score;
            // Once alpha reaches beta, the opponent already has a better line elsewhere, so the
            // remaining moves are skipped and best is returned as a bound.
            if (alpha >= beta) break;   // β 剪枝
        }

        return best;
    }

    // ══════════════════════════════════════════════════
    // 局面评估
    // ══════════════════════════════════════════════════
    private int Evaluate()
    {
        // Score is from the AI side's view: AI pieces minus enemy pieces, plus each side's
        // approach bonus toward the other's general.
        int score = 0;

        for (int i = 0; i < aiPieces.Count; i++)
            score += EvaluatePieceFast(aiPieces[i], true);

        for (int i = 0; i < enemyPieces.Count; i++)
            score -= EvaluatePieceFast(enemyPieces[i], false);

        score += ApproachBonus(aiPieces,    enemyGeneral);
        score -= ApproachBonus(enemyPieces, aiGeneral);

        return score;
    }

    /// <summary>
    /// 单子评估（利用 pieceKind 整型）
    /// </summary>
    private int EvaluatePieceFast(ChinesePieceBase piece, bool isAI)
    {
        // Pieces without a grid add nothing.
        var grid = piece.ParentGrid as ChineseChessGrid;
        if (grid == null) return 0;

        int kind  = PieceKind(piece);
        // Rook, horse and cannon add the column's CentreBonus five times and other pieces twice;
        // the 马 adds it three more times below, eight times in all.
        int score = GetPieceWeightStatic(kind);

        // 中路奖励：按子力类型给不同权重
        score += CentreBonus(grid.coord.x) * (kind == (int)ChinesePieceType.车 || kind == (int)ChinesePieceType.马 || kind == (int)ChinesePieceType.炮 ? 5 : 2);

        // 车炮列线压将
        if (kind == (int)ChinesePieceType.车 || kind == (int)ChinesePieceType.炮)
        {
            // A 车 or 炮 on the same column as the opposing general gains 40, whether or not pieces
            // stand between them.
            var gen = isAI ? enemyGeneral : aiGeneral;
            if (gen != null && gen.ParentGrid != null && grid.coord.x == gen.ParentGrid.coord.x)
                score += 40;
        }

        // 过河兵奖励
        if (kind == (int)ChinesePieceType.卒 && Mathf.Abs(grid.coord.y - 9) <= 4) score += 60;

        // 马中心奖励
        if (kind == (int)ChinesePieceType.马) score += CentreBonus(grid.coord.x) * 3;

        // The 卒 bonus applies to rows within 4 of row 9, that is rows 5 to 13, for either side.
        // For example, row 7 gives |7 - 9| = 2 and earns 60.
        return score;
    }

    /// <summary>我方子力朝对方将位置靠近的奖励（用曼哈顿距离近似）</summary>
    private int ApproachBonus(List<ChinesePieceBase> mySide, ChinesePieceBase targetGeneral)
    {
        // Without a target general on a grid there is nothing to approach.
        if (targetGeneral == null || targetGeneral.ParentGrid == null) return 0;
        int bonus = 0;
        var targetCoord = targetGeneral.ParentGrid.coord;

        for (int i = 0; i < mySide.Count; i++)
        {
            var p = mySide[i];
            if (p.ParentGrid == null) continue;
            int kind = PieceKind(p);
            if (kind == (int)ChinesePieceType.象 || kind == (int)ChinesePieceType.士 || kind == (int)ChinesePieceType.将) continue; // 士象将不奖励靠近
            var c = p.ParentGrid.coord;
            // Manhattan distance: a piece 3 columns and 2 rows away has dist 5 and adds (18 - 5) *
            // 3 = 39; at 18 or more it adds 0.
            int dist = Mathf.Abs(c.x - targetCoord.x) + Mathf.Abs(c.y - targetCoord.y);
            bonus += Mathf.Max(0, 18 - dist) * 3;
        }
        return bonus;
    }

    // ══════════════════════════════════════════════════
    // 合法走法生成
    // ══════════════════════════════════════════════════
    private List<MoveEntry> GenerateLegalMoves(bool forAI)
    {
        var sourcePieces = forAI ? aiPieces : enemyPieces;
        var result       = new List<MoveEntry>(40);

        for (int i = 0; i < sourcePieces.Count; i++)
        {
            var p    = sourcePieces[i];
            var from = p.ParentGrid as ChineseChessGrid;
            // Only pieces standing on a grid that points back to them generate moves.
            if (from == null || from.Piece != p) continue;

            var targets = p.GetMoveable();
            for (int j = 0; j < targets.Count; j++)
            {
                var to = NormalizeGrid(targets[j]);
                if (to == null || to == from) continue;
                // Targets held by the moving side are skipped; comparing IsAIControl with forAI
                // lets the same test serve both sides.
                if (to.Piece != null && IsAIControl(to.Piece as ChinesePieceBase) == forAI) continue;

                // Each candidate is played on the shared board to test legality and undone before
                // the next one. The ordering score is taken while the move is on the board, so the
                // captured piece is known.
                var captured = DoMove(p, from, to);
                // A move is legal only if, afterwards, the generals do not face each other and the
                // mover's own general is not in check.
                bool legal = !IsGeneralsFacing() && !IsInCheck(forAI);
                int  cachedScore = legal ? CalcMoveOrderScore(p, captured, to) : 0;
                UndoMove(p, from, to, captured);

                if (!legal) continue;

                result.Add(new MoveEntry { Piece = p, From = from, To = to, Score = cachedScore });
            }
        }

        return result;
    }

    /// <summary>
    /// Captures score 10000 plus ten times the victim's weight minus the attacker's weight, so a
    /// valuable victim sorts first, then a cheap attacker. With weights 900 and 100, for example,
    /// that gives 10000 + 9000 - 100 = 18900, plus the centre term.
    /// </summary>
    private int CalcMoveOrderScore(ChinesePieceBase moving, ChinesePieceBase captured, ChineseChessGrid to)
    {
        int score = 0;

        if (captured != null)
        {
            score += 10000 + GetPieceWeightStatic(PieceKind(captured)) * 10 - GetPieceWeightStatic(PieceKind(moving));
            // Taking a general adds 500000, more than the 200000 best-move bonus in OrderMoves, so
            // it is still tried first.
            if (PieceKind(captured) == (int)ChinesePieceType.将) score += 500000; // 吃将最高优先
        }

        score += CentreBonus(to.coord.x) * 2;

        return score;
    }

    // ── 走法排序：bestMove 优先 + 分数降序 ───────────
    private void OrderMoves(List<MoveEntry> moves, MoveEntry bestMove)
    {
        // Matches by piece and both grids. The bonus is written into the entry's Score and stays
        // there, so at the root it is added again at each depth that picks the same move.
        if (bestMove != null)
        {
            for (int i = 0; i < moves.Count; i++)
            {
                if (moves[i].Piece == bestMove.Piece &&
                    moves[i].From  == bestMove.From  &&
                    moves[i].To    == bestMove.To)
                {
                    moves[i].Score += 200000;
                    break;
                }
            }
        }
        // Sorts in descending order; List.Sort is not stable, so moves with equal scores may come
        // out in any order.
        moves.Sort((a, b) => b.Score.CompareTo(a.Score));
    }

    // ══════════════════════════════════════════════════
    // 静态工具方法
    // ══════════════════════════════════════════════════
    private static int GetPieceWeightStatic(int kind)
    {
        // Kinds outside the PieceWeights table get a default weight of 100.
        if (kind < 0 || kind >= PieceWeights.Length) return 100;
        return PieceWeights[kind];
    }

    // ══════════════════════════════════════════════════
    // 调试日志
    // ══════════════════════════════════════════════════
    private void LogSearchResult(int bestScore)
    {
        // Time since AIBestMove started the stopwatch.
        long elapsed = stopwatch.ElapsedMilliseconds;
        UnityEngine.Debug.Log(
            $"[AI_v4] 搜索完成 | 深度: {completedDepth}/{MaxDepth} | " +
            $"节点数: {nodesSearched} | 耗时: {elapsed}ms | " +
            $"评估分: {bestScore} | " +
            $"节点限制: {NodeLimit} | 时间限制: {TimeLimitMs}ms | " +
            $"是否超时中止: {aborted}"
        );
    }

    // ══════════════════════════════════════════════════
    // 内部数据结构
    // ══════════════════════════════════════════════════
    private class MoveEntry
    {
        public ChinesePieceBase Piece;
        public ChineseChessGrid From;
        public ChineseChessGrid To;
        /// <summary>
        /// Ordering score from CalcMoveOrderScore, raised by OrderMoves for the previous best move;
        /// search results are not stored here.
        /// </summary>
        public int              Score;
    }
}
