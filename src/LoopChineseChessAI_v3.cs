/*
 * Chooses the AI side's move in a Chinese chess game in three stages, run in order by AIBestMove.
 * A tactical pass first builds the AI's legal moves, split into captures and quiet moves. It then
 * takes a worthwhile capture or moves a piece the enemy attacks. If that yields nothing, an
 * iterative-deepening negamax search with alpha-beta pruning picks the move, scoring leaf
 * positions with Evaluate. If the search returns nothing, the first movable piece found is used.
 * Every stage tries moves with DoMove and reverts them with UndoMove in matching pairs, so the
 * shared board and piece lists are restored after each probe.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// v3: strong mid game AI.
///
/// Search core — Negamax with alpha-beta and iterative deepening, limited by
/// depth, node count and time.
///
/// Tactical layer, tried before the search:
///  - Capture rule: a capture is taken when the landing square is safe, the
///    target is worth more than twice the capturing piece, or the target
///    attacks a hanging AI piece. Capturing the general adds the mate score.
///  - Defence rule: when AI pieces are hanging, it first captures one of
///    their attackers if the landing square is safe or the exchange does not
///    lose material. Otherwise it moves the most valuable hanging piece to a
///    safe square, preferring the centre.
/// </summary>
public class LoopChineseChessAI_v3 : LoopChineseChessAIBase
{
    /// <summary>
    /// Minimum score a capture must reach in FindBestSafeCapture. The constructor does not set it,
    /// so it stays at 0, and a capture with a negative score is then rejected even when its landing
    /// square is safe.
    /// </summary>
    public int CaptureThreshold;

    /// <summary>
    /// Sets the search limits: at most 5 deepening iterations, 150000 nodes and 4000 ms.
    /// </summary>
    public LoopChineseChessAI_v3(LoopChineseChessModelManager model, Pawn owner)
        : base(model, owner)
    {
        MaxDepth = 5;
        NodeLimit = 150000;
        TimeLimitMs = 4000;
    }

    /// <summary>
    /// Leaves both outputs null when a general is missing, or when neither the tactics, the search
    /// nor the fallback finds a move.
    /// </summary>
    public override void AIBestMove(out ChineseChessGrid bestFrom, out ChineseChessGrid bestTo)
    {
        bestFrom = null;
        bestTo = null;

        stopwatch = System.Diagnostics.Stopwatch.StartNew();
        InitialisePosition();

        // If the board state is corrupted, skip the turn.
        if (aiGeneral == null || enemyGeneral == null)
        {
            return;
        }

        // Tactical pre-filter skips the expensive Negamax when obvious actions exist.
        if (TryTacticalResponse(out bestFrom, out bestTo))
        {
            return;
        }

        // Reached only when the tactical pass returned false, meaning no capture qualified and no
        // hanging piece could be saved.
        SearchMove searchResult = IterativeDeepeningSearch();
        if (searchResult != null)
        {
            bestFrom = searchResult.From;
            bestTo = searchResult.To;
            return;
        }

        // searchResult == null only happens when the AI has no
        // legal moves at all (checkmated / stalemated).
        FallbackAnyMove(out bestFrom, out bestTo);
    }

    /// <summary>
    /// Walks AI pieces in list order and returns the first destination that is empty or holds a
    /// non-AI piece. Pieces that do not sit on their own ParentGrid are skipped. If nothing
    /// qualifies, both outputs stay null.
    /// </summary>
    void FallbackAnyMove(out ChineseChessGrid bestFrom, out ChineseChessGrid bestTo)
    {
        bestFrom = null;
        bestTo = null;

        for (int p = 0; p < aiPieces.Count; p++)
        {
            ChinesePieceBase piece = aiPieces[p];
            ChineseChessGrid from = piece.ParentGrid as ChineseChessGrid;
            if (from == null || from.Piece != piece) continue;

            List<ChineseChessGrid> moves = piece.GetMoveable();
            for (int i = 0; i < moves.Count; i++)
            {
                ChineseChessGrid to = NormalizeGrid(moves[i]);
                if (to == null || to == from) continue;
                if (to.Piece != null && IsAIControl(to.Piece as ChinesePieceBase)) continue;

                bestFrom = from;
                bestTo = to;
                return;
            }
        }
    }

    // ---------- tactical pre-filter ----------

    bool TryTacticalResponse(out ChineseChessGrid bestFrom, out ChineseChessGrid bestTo)
    {
        bestFrom = null;
        bestTo = null;

        // Both lists hold only moves after which the AI general is not in check and the generals
        // do not face each other. When both are empty, tactics give up and the search, then the
        // fallback, takes over.
        List<TacticalMove> captures = new List<TacticalMove>();
        List<TacticalMove> quietMoves = new List<TacticalMove>();
        GenerateTacticalMoves(aiPieces, true, captures, quietMoves);
        if (captures.Count == 0 && quietMoves.Count == 0) return false;

        // Built once and shared by the capture step and the evasion step.
        HashSet<ChinesePieceBase> threatened = FindThreatenedPieces();

        // A qualifying capture always wins over a rescue. Evasion is tried only when no capture
        // qualifies and some AI piece is hanging.
        TacticalMove bestCapture = FindBestSafeCapture(captures, threatened);
        if (bestCapture != null)
        {
            bestFrom = bestCapture.From;
            bestTo = bestCapture.To;
            return true;
        }

        if (threatened.Count > 0)
        {
            TacticalMove evasion = FindBestEvasion(threatened, captures, quietMoves);
            if (evasion != null)
            {
                bestFrom = evasion.From;
                bestTo = evasion.To;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scores each capture as target weight minus capturer weight, plus 200 if the target attacks a
    /// hanging AI piece, plus MateScore if the target is the general. It keeps the highest score
    /// that reaches CaptureThreshold. A capture is considered only if its landing square is
    /// unattacked after the move, or it is winning, or it removes a threat.
    /// </summary>
    TacticalMove FindBestSafeCapture(List<TacticalMove> captures, HashSet<ChinesePieceBase> threatened)
    {
        TacticalMove best = null;
        int bestScore = int.MinValue;

        for (int i = 0; i < captures.Count; i++)
        {
            TacticalMove move = captures[i];
            ChinesePieceBase target = move.To.Piece as ChinesePieceBase;
            if (target == null) continue;

            int netMaterial = GetPieceWeight(target) - GetPieceWeight(move.Piece);
            // The target's attacks are read before the capture, while it still stands on its square.
            bool breaksThreat = threatened.Count > 0 && IsAttackerOfThreatened(target, threatened);
            // Trial move: only the landing square's safety is measured on the changed board, and
            // the returned tag lets UndoMove restore it.
            ChinesePieceBase tag = DoMove(move.Piece, move.From, move.To);

            bool safe = !IsSquareAttackedByEnemy(move.To);
            // Winning means the target weighs more than twice the capturer. For example, with
            // weights 100 and 300, netMaterial is 200, which exceeds 100.
            bool winning = netMaterial > GetPieceWeight(move.Piece);

            UndoMove(move.Piece, move.From, move.To, tag);

            if (!safe && !winning && !breaksThreat) continue;

            int score = netMaterial;
            if (threatened.Count > 0 && IsAttackerOfThreatened(target, threatened)) score += 200;
            if (PieceKind(target) == (int)ChinesePieceType.将) score += MateScore;

            // Strict comparison keeps the earliest of equally scored captures.
            if (score > bestScore && score >= CaptureThreshold)
            {
                bestScore = score;
                best = move;
            }
        }
        return best;
    }

    /// <summary>
    /// The first pass returns the first capture of any attacker of any hanging piece whose landing
    /// square is safe or whose gain is zero or more, with no comparison among candidates. The
    /// second pass goes through hanging pieces from heaviest to lightest. It returns the current
    /// piece's quiet move to the most central square that is unattacked and leaves the generals not
    /// facing.
    /// </summary>
    TacticalMove FindBestEvasion(HashSet<ChinesePieceBase> threatened, List<TacticalMove> captures, List<TacticalMove> quietMoves)
    {
        foreach (ChinesePieceBase hangingPiece in threatened)
        {
            if (hangingPiece.ParentGrid == null) continue;

            ChineseChessGrid hangingSquare = hangingPiece.ParentGrid as ChineseChessGrid;
            List<ChinesePieceBase> attackers = FindAttackers(hangingSquare);

            // Capture-escape: the gain rule where one exists.
            for (int i = 0; i < captures.Count; i++)
            {
                TacticalMove move = captures[i];
                // Only captures that remove one of this piece's attackers count.
                if (!attackers.Contains(move.To.Piece as ChinesePieceBase)) continue;

                int gain = GetPieceWeight(move.To.Piece as ChinesePieceBase) - GetPieceWeight(move.Piece);
                ChinesePieceBase tag = DoMove(move.Piece, move.From, move.To);
                bool landingSafe = !IsSquareAttackedByEnemy(move.To);
                UndoMove(move.Piece, move.From, move.To, tag);

                // Rejected only when the landing square is attacked and the trade also loses
                // material. For example, a 300 piece taking a 100 attacker on a defended square
                // gives gain -200 and is skipped.
                if (!landingSafe && gain < 0) continue;
                return move;
            }
        }

        // Run-escape: most valuable hanging piece first, to its most central safe square.
        List<ChinesePieceBase> byValue = new List<ChinesePieceBase>(threatened);
        // Descending weight, so the heaviest hanging piece is tried first.
        byValue.Sort((a, b) => GetPieceWeight(b).CompareTo(GetPieceWeight(a)));

        foreach (ChinesePieceBase hangingPiece in byValue)
        {
            if (hangingPiece.ParentGrid == null) continue;

            TacticalMove bestRun = null;
            int bestRunScore = int.MinValue;

            for (int i = 0; i < quietMoves.Count; i++)
            {
                TacticalMove move = quietMoves[i];
                if (move.Piece != hangingPiece) continue;

                ChinesePieceBase tag = DoMove(move.Piece, move.From, move.To);
                bool landingSafe = !IsSquareAttackedByEnemy(move.To);
                bool notFacing = !IsGeneralsFacing();
                UndoMove(move.Piece, move.From, move.To, tag);

                if (!landingSafe || !notFacing) continue;

                // CentreBonus depends only on the file (x). Because the comparison is strict, an
                // equal score keeps the earlier move.
                int score = CentreBonus(move.To.coord.x) * 2;
                if (score > bestRunScore)
                {
                    bestRunScore = score;
                    bestRun = move;
                }
            }

            // A lighter piece is tried only when every heavier one has no safe square.
            if (bestRun != null) return bestRun;
        }

        return null;
    }

    /// <summary>
    /// Collects AI pieces standing on a square that some enemy piece can move to. Iterates a copy
    /// of enemyPieces, and the set holds each piece once however many pieces attack it.
    /// </summary>
    HashSet<ChinesePieceBase> FindThreatenedPieces()
    {
        HashSet<ChinesePieceBase> threatened = new HashSet<ChinesePieceBase>();
        List<ChinesePieceBase> opponents = new List<ChinesePieceBase>(enemyPieces);
        for (int p = 0; p < opponents.Count; p++)
        {
            ChinesePieceBase piece = opponents[p];
            if (piece.ParentGrid == null) continue;

            List<ChineseChessGrid> moves = piece.GetMoveable();
            for (int i = 0; i < moves.Count; i++)
            {
                ChineseChessGrid dest = NormalizeGrid(moves[i]);
                if (dest == null) continue;
                ChinesePieceBase target = dest.Piece as ChinesePieceBase;
                if (target != null && IsAIControl(target)) threatened.Add(target);
            }
        }
        return threatened;
    }

    /// <summary>
    /// Returns each enemy piece at most once, because the inner loop breaks on its first match. An
    /// enemy counts when its move list contains the square's coordinate.
    /// </summary>
    List<ChinesePieceBase> FindAttackers(ChineseChessGrid square)
    {
        List<ChinesePieceBase> attackers = new List<ChinesePieceBase>();
        List<ChinesePieceBase> opponents = new List<ChinesePieceBase>(enemyPieces);
        for (int p = 0; p < opponents.Count; p++)
        {
            if (opponents[p].ParentGrid == null) continue;
            List<ChineseChessGrid> moves = opponents[p].GetMoveable();
            for (int i = 0; i < moves.Count; i++)
            {
                if (moves[i].coord == square.coord)
                {
                    attackers.Add(opponents[p]);
                    break;
                }
            }
        }
        return attackers;
    }

    /// <summary>
    /// True as soon as any enemy piece on the board lists the square's coordinate among its moves.
    /// It reads the current position, including any trial move in place.
    /// </summary>
    bool IsSquareAttackedByEnemy(ChineseChessGrid square)
    {
        List<ChinesePieceBase> opponents = new List<ChinesePieceBase>(enemyPieces);
        for (int p = 0; p < opponents.Count; p++)
        {
            if (opponents[p].ParentGrid == null) continue;
            List<ChineseChessGrid> moves = opponents[p].GetMoveable();
            for (int i = 0; i < moves.Count; i++)
            {
                if (moves[i].coord == square.coord) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the piece can move onto a square holding any member of threatened. A piece with no
    /// ParentGrid never counts.
    /// </summary>
    bool IsAttackerOfThreatened(ChinesePieceBase piece, HashSet<ChinesePieceBase> threatened)
    {
        if (piece.ParentGrid == null) return false;
        List<ChineseChessGrid> moves = piece.GetMoveable();
        for (int i = 0; i < moves.Count; i++)
        {
            ChineseChessGrid dest = NormalizeGrid(moves[i]);
            if (dest == null) continue;
            ChinesePieceBase target = dest.Piece as ChinesePieceBase;
            if (target != null && threatened.Contains(target)) return true;
        }
        return false;
    }

    // ---------- search core (negamax alpha-beta) ----------

    SearchMove IterativeDeepeningSearch()
    {
        // Generated once only to detect an empty move list and to seed bestMove, so a move can
        // still be returned if depth 1 is cut short.
        List<SearchMove> rootMoves = GenerateSearchMoves(true);
        if (rootMoves.Count == 0) return null;

        SearchMove bestMove = rootMoves[0];
        nodesSearched = 0;

        // Each pass regenerates the moves and puts the previous best first, so a good alpha is
        // found early.
        for (int depth = 1; depth <= MaxDepth; depth++)
        {
            if (IsTimeUp()) break;
            aborted = false;

            // Full window at the root. Alpha rises with each better score but beta stays fixed, so
            // no root move is cut off.
            int alpha = -MateScore;
            int beta = MateScore;
            SearchMove depthBest = null;
            int depthBestScore = -MateScore;

            List<SearchMove> moves = GenerateSearchMoves(true);
            OrderMoves(moves, bestMove);

            for (int i = 0; i < moves.Count; i++)
            {
                SearchMove move = moves[i];
                ChinesePieceBase tag = DoMove(move.Piece, move.From, move.To);
                // The child's score is from the opponent's view and is negated. Ply starts at 1
                // for the mate-distance adjustment.
                int score = -Negamax(depth - 1, -beta, -alpha, false, 1);
                UndoMove(move.Piece, move.From, move.To, tag);

                // An aborted child returns 0, which is not a real score, so the partial depth is
                // abandoned.
                if (aborted) break;

                if (score > depthBestScore)
                {
                    depthBestScore = score;
                    depthBest = move;
                }
                if (score > alpha) alpha = score;
            }

            // bestMove keeps the result of the last fully completed depth.
            if (aborted || depthBest == null) break;
            bestMove = depthBest;

            // Once the best score's magnitude reaches 999900, no deeper iterations are run.
            if (Mathf.Abs(depthBestScore) >= 999900) break;
        }

        return bestMove;
    }

    /// <summary>
    /// Scores the position for the side to move, the AI when aiToMove is true and the enemy
    /// otherwise. Each call counts one node. Passing NodeLimit or the time limit sets aborted and
    /// unwinds with 0. A missing general yields a mate score offset by ply, so a loss found after
    /// fewer plies lies further from zero.
    /// </summary>
    int Negamax(int depth, int alpha, int beta, bool aiToMove, int ply)
    {
        if (++nodesSearched > NodeLimit || IsTimeUp())
        {
            aborted = true;
            return 0;
        }

        if (!aiPieces.Contains(aiGeneral))
        {
            // Example: at ply 3 with the AI to move and its general gone, the result is -MateScore
            // + 3.
            return aiToMove ? -MateScore + ply : MateScore - ply;
        }
        if (!enemyPieces.Contains(enemyGeneral))
        {
            return aiToMove ? MateScore - ply : -MateScore + ply;
        }

        if (depth == 0)
        {
            // Evaluate scores from the AI side, so the sign flips when the enemy is to move.
            return aiToMove ? Evaluate() : -Evaluate();
        }

        List<SearchMove> moves = GenerateSearchMoves(aiToMove);
        // A side with no legal move is scored as lost, like a captured general.
        if (moves.Count == 0) return -MateScore + ply;

        OrderMoves(moves, null);

        int best = -MateScore;
        for (int i = 0; i < moves.Count; i++)
        {
            SearchMove move = moves[i];
            ChinesePieceBase tag = DoMove(move.Piece, move.From, move.To);
            int score = -Negamax(depth - 1, -beta, -alpha, !aiToMove, ply + 1);
            UndoMove(move.Piece, move.From, move.To, tag);

            if (aborted) return 0;

            if (score > best) best = score;
            if (score > alpha) alpha = score;
            // Cutoff: the opponent already has a better line elsewhere, so the remaining moves are
            // skipped.
            if (alpha >= beta) break;
        }
        return best;
    }

    // ---------- move generation ----------

    void GenerateTacticalMoves(List<ChinesePieceBase> pieces, bool forAI, List<TacticalMove> captures, List<TacticalMove> quiet)
    {
        // A copy is iterated because DoMove and UndoMove run inside the loop.
        List<ChinesePieceBase> liveSnapshot = new List<ChinesePieceBase>(pieces);
        for (int p = 0; p < liveSnapshot.Count; p++)
        {
            ChinesePieceBase piece = liveSnapshot[p];
            ChineseChessGrid from = piece.ParentGrid as ChineseChessGrid;
            if (from == null || from.Piece != piece) continue;
            List<ChineseChessGrid> moves = piece.GetMoveable();
            for (int i = 0; i < moves.Count; i++)
            {
                ChineseChessGrid to = NormalizeGrid(moves[i]);
                if (to == null || to == from) continue;
                // Skips squares holding a piece of the moving side.
                if (to.Piece != null && (IsAIControl(to.Piece as ChinesePieceBase) == forAI)) continue;

                TacticalMove candidate = new TacticalMove { Piece = piece, From = from, To = to };
                ChinesePieceBase tag = DoMove(piece, from, to);
                // A move is legal when the moving side's general is not in check afterwards and
                // the generals are not facing.
                bool legal = !IsInCheck(forAI) && !IsGeneralsFacing();
                UndoMove(piece, from, to, tag);
                if (!legal) continue;

                // An occupied target whose owner differs from this AI's owner goes to captures,
                // and every other move is quiet.
                if (to.Piece != null && to.Piece.owner != owner)
                    captures.Add(candidate);
                else
                    quiet.Add(candidate);
            }
        }
    }

    /// <summary>
    /// Applies the same filtering as GenerateTacticalMoves. It also computes an ordering score
    /// while the move is applied, passing the piece DoMove returns as the captured piece.
    /// </summary>
    List<SearchMove> GenerateSearchMoves(bool forAI)
    {
        List<ChinesePieceBase> pieces = new List<ChinesePieceBase>(forAI ? aiPieces : enemyPieces);
        List<SearchMove> result = new List<SearchMove>();
        for (int p = 0; p < pieces.Count; p++)
        {
            ChinesePieceBase piece = pieces[p];
            ChineseChessGrid from = piece.ParentGrid as ChineseChessGrid;
            if (from == null || from.Piece != piece) continue;
            List<ChineseChessGrid> moves = piece.GetMoveable();
            for (int i = 0; i < moves.Count; i++)
            {
                ChineseChessGrid to = NormalizeGrid(moves[i]);
                if (to == null || to == from) continue;
                if (to.Piece != null && (IsAIControl(to.Piece as ChinesePieceBase) == forAI)) continue;

                SearchMove move = new SearchMove { Piece = piece, From = from, To = to };
                ChinesePieceBase tag = DoMove(piece, from, to);
                bool legal = !IsInCheck(forAI) && !IsGeneralsFacing();
                int order = legal ? MoveOrderScore(piece, tag, to) : 0;
                UndoMove(piece, from, to, tag);
                if (!legal) continue;

                move.Order = order;
                result.Add(move);
            }
        }
        return result;
    }

    /// <summary>
    /// hashMove is matched by squares rather than by object, since each depth builds new move
    /// objects. Its +200000 ranks it above ordinary captures but below a general capture's +500000.
    /// </summary>
    void OrderMoves(List<SearchMove> moves, SearchMove hashMove)
    {
        for (int i = 0; i < moves.Count; i++)
        {
            if (hashMove != null && moves[i].From == hashMove.From && moves[i].To == hashMove.To)
            {
                moves[i].Order += 200000;
            }
        }
        moves.Sort((a, b) => b.Order.CompareTo(a.Order));
    }

    /// <summary>
    /// Captures rank by high victim value first, then by low attacker value. Example with weights
    /// 100 moving and 900 captured and a centre bonus b: 10000 + 14400 - 100 + 3b = 24300 + 3b.
    /// </summary>
    int MoveOrderScore(ChinesePieceBase moving, ChinesePieceBase captured, ChineseChessGrid to)
    {
        int score = 0;
        if (captured != null)
        {
            score += 10000 + GetPieceWeight(captured) * 16 - GetPieceWeight(moving);
        }
        if (captured != null && PieceKind(captured) == (int)ChinesePieceType.将) score += 500000;
        score += CentreBonus(to.coord.x) * 3;
        return score;
    }

    // ---------- position evaluation ----------

    int Evaluate()
    {
        // Scores from the AI side. It sums per-piece material and position, adds the mobility
        // difference times 3, subtracts 30 when the AI general's square is attacked, and applies
        // both sides' hanging penalties with opposite signs.
        int score = 0;
        for (int i = 0; i < aiPieces.Count; i++) score += EvaluatePiece(aiPieces[i], true);
        for (int i = 0; i < enemyPieces.Count; i++) score -= EvaluatePiece(enemyPieces[i], false);

        score += Mobility(aiPieces) * 3 - Mobility(enemyPieces) * 3;

        if (aiGeneral != null && aiGeneral.ParentGrid != null &&
            IsSquareAttackedByEnemy(aiGeneral.ParentGrid as ChineseChessGrid))
        {
            score -= 30;
        }

        score -= HangingPiecePenalty(aiPieces, enemyPieces);
        score += HangingPiecePenalty(enemyPieces, aiPieces);

        return score;
    }

    /// <summary>
    /// For each piece of mySide, adds three quarters of its weight when an enemy of equal or lower
    /// weight can reach its square. Integer division applies, so a weight of 90 gives 67. One such
    /// attacker is enough, and each piece is counted once.
    /// </summary>
    int HangingPiecePenalty(List<ChinesePieceBase> mySide, List<ChinesePieceBase> enemySide)
    {
        int penalty = 0;
        for (int p = 0; p < mySide.Count; p++)
        {
            ChinesePieceBase mine = mySide[p];
            if (mine.ParentGrid == null) continue;

            int pieceWeight = GetPieceWeight(mine);
            ChineseChessGrid mySquare = mine.ParentGrid as ChineseChessGrid;

            for (int e = 0; e < enemySide.Count; e++)
            {
                ChinesePieceBase enemy = enemySide[e];
                if (enemy.ParentGrid == null) continue;
                if (GetPieceWeight(enemy) > pieceWeight) continue;

                List<ChineseChessGrid> enemyMoves = enemy.GetMoveable();
                bool hangs = false;
                for (int i = 0; i < enemyMoves.Count; i++)
                {
                    if (enemyMoves[i].coord == mySquare.coord) { hangs = true; break; }
                }
                if (hangs)
                {
                    penalty += pieceWeight * 3 / 4;
                    break;
                }
            }
        }
        return penalty;
    }

    /// <summary>
    /// Returns the weight plus the centre bonus, with the bonus counted four times for 车, 马 and 炮.
    /// A 卒 with more than one destination gains 65, and a 车 or 炮 on the opposing general's file
    /// gains 20. A piece off the board scores 0.
    /// </summary>
    int EvaluatePiece(ChinesePieceBase piece, bool isAI)
    {
        ChineseChessGrid grid = piece.ParentGrid as ChineseChessGrid;
        if (grid == null) return 0;

        int type = PieceKind(piece);
        int value = GetPieceWeight(piece);

        value += CentreBonus(grid.coord.x) * (type == (int)ChinesePieceType.车 || type == (int)ChinesePieceType.马 || type == (int)ChinesePieceType.炮 ? 4 : 1);

        if (type == (int)ChinesePieceType.卒 && piece.GetMoveable().Count > 1) value += 65;

        if (type == (int)ChinesePieceType.车 || type == (int)ChinesePieceType.炮)
        {
            ChinesePieceBase opposingGeneral = isAI ? enemyGeneral : aiGeneral;
            if (opposingGeneral != null && opposingGeneral.ParentGrid != null &&
                grid.coord.x == opposingGeneral.ParentGrid.coord.x)
            {
                value += 20;
            }
        }

        return value;
    }

    /// <summary>
    /// Candidate move for the tactical pass. The target is read from To.Piece while no trial move
    /// is applied.
    /// </summary>
    private class TacticalMove
    {
        public ChinesePieceBase Piece;
        public ChineseChessGrid From;
        public ChineseChessGrid To;
    }

    /// <summary>
    /// Order holds the move-ordering score. OrderMoves raises it for the previous depth's best move
    /// before sorting.
    /// </summary>
    private class SearchMove
    {
        public ChinesePieceBase Piece;
        public ChineseChessGrid From;
        public ChineseChessGrid To;
        public int Order;
    }
}
