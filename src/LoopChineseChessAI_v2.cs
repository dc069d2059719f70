/*
 * Picks a move for the AI side of a Chinese chess game with iterative-deepening negamax and
 * alpha-beta pruning over the shared board model. AIBestMove deepens one ply at a time up to
 * MaxDepth, putting the previous pass's best root move first. Negamax and GenerateMoves both apply
 * a move with DoMove and restore it with UndoMove before anything else reads the board. Leaves are
 * scored on material, column centrality and mobility, and exact scores are cached in a dictionary
 * keyed by a hash of piece positions and side to move, cleared once per AIBestMove call.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoopChineseChessAI_v2 : LoopChineseChessAIBase
{
    /// <summary>
    /// Order is a search priority: MoveOrder fills it and OrderMoves raises it for the previous
    /// best move; higher values are searched first.
    /// </summary>
    private sealed class SearchMove
    {
        public ChinesePieceBase Piece;
        public ChineseChessGrid From;
        public ChineseChessGrid To;
        public int Order;
    }

    /// <summary>
    /// An exact negamax score, reusable for any later request needing Depth or fewer remaining
    /// plies.
    /// </summary>
    private struct TTEntry
    {
        public int Depth;
        public int Score;
    }

    /// <summary>
    /// Best root move from the last completed pass, given an ordering bonus in the next pass.
    /// </summary>
    private SearchMove principalVariationMove;
    private readonly Dictionary<ulong, TTEntry> transposition = new Dictionary<ulong, TTEntry>();

    public LoopChineseChessAI_v2(LoopChineseChessModelManager model, Pawn owner) : base(model, owner)
    {
        // nodesSearched is reset at each depth, so the 70000-node budget applies per deepening
        // pass, not per call.
        MaxDepth = 5;
        NodeLimit = 70000;
    }

    public override void AIBestMove(out ChineseChessGrid bestFrom, out ChineseChessGrid bestTo)
    {
        bestFrom = null;
        bestTo = null;
        InitialisePosition();

        // With either general missing there is nothing to search, so both outputs stay null.
        if (aiGeneral == null || enemyGeneral == null)
            return;

        List<SearchMove> rootMoves = GenerateMoves(true);
        if (rootMoves.Count == 0)
            return;

        // Fallback if even the depth-1 pass aborts: the first generated legal move is returned.
        SearchMove bestMove = rootMoves[0];
        transposition.Clear();
        for (int depth = 1; depth <= MaxDepth; depth++)
        {
            nodesSearched = 0;
            aborted = false;
            principalVariationMove = bestMove;
            int alpha = -MateScore;
            int beta = MateScore;
            SearchMove depthBest = null;
            int depthBestScore = -MateScore;

            // Regenerated each pass because OrderMoves adds its bonus to Order in place, and
            // reusing a list would let bonuses pile up across depths.
            List<SearchMove> moves = GenerateMoves(true);
            OrderMoves(moves, principalVariationMove);

            foreach (SearchMove move in moves)
            {
                ChinesePieceBase captured = DoMove(move.Piece, move.From, move.To);
                // The window is negated and swapped and the result negated back, so value is from
                // the AI's point of view; ply 1 lets mate scores favour quicker mates.
                int value = -Negamax(depth - 1, -beta, -alpha, false, 1);
                UndoMove(move.Piece, move.From, move.To, captured);

                // An aborted child returns a meaningless 0, so the whole pass is dropped and the
                // last completed depth's move is kept.
                if (aborted)
                    break;
                if (value > depthBestScore)
                {
                    depthBestScore = value;
                    depthBest = move;
                }
                // Beta stays at MateScore at the root, so there is no cutoff here; a raised alpha
                // only narrows the windows for later moves.
                if (value > alpha)
                    alpha = value;
            }

            if (aborted || depthBest == null)
                break;

            bestMove = depthBest;

            // A forced mate is already established, so avoid wasting local thinking time.
            if (Mathf.Abs(depthBestScore) >= 999900)
                break;
        }

        bestFrom = bestMove.From;
        bestTo = bestMove.To;
    }

    private int Negamax(int depth, int alpha, int beta, bool aiToMove, int ply)
    {
        if (++nodesSearched > NodeLimit)
        {
            aborted = true;
            return 0;
        }

        // Captures remove generals from the piece lists, so a missing general means the previous
        // move ended the game; the ply offset makes a later loss less bad, e.g. -MateScore+3 beats
        // -MateScore+1.
        bool aiGeneralAlive = aiPieces.Contains(aiGeneral);
        bool enemyGeneralAlive = enemyPieces.Contains(enemyGeneral);
        if (!aiGeneralAlive)
            return aiToMove ? -MateScore + ply : MateScore - ply;
        if (!enemyGeneralAlive)
            return aiToMove ? MateScore - ply : -MateScore + ply;

        ulong key = PositionKey(aiToMove);
        // A score searched at least as deep as requested is returned as is, whatever the current
        // alpha and beta.
        if (transposition.TryGetValue(key, out TTEntry saved) && saved.Depth >= depth)
            return saved.Score;

        // Evaluate scores for the AI, so it is negated when the enemy is to move.
        if (depth == 0)
            return aiToMove ? Evaluate() : -Evaluate();

        var moves = GenerateMoves(aiToMove);
        // Having no legal move counts as a loss for the side to move, whether or not it is in
        // check.
        if (moves.Count == 0)
            return -MateScore + ply;
        OrderMoves(moves, null);

        int best = -MateScore;
        // Kept to tell an exact result from a fail-low bound when deciding what to cache.
        int alphaAtEntry = alpha;
        bool pruned = false;
        foreach (var move in moves)
        {
            ChinesePieceBase captured = DoMove(move.Piece, move.From, move.To);
            int value = -Negamax(depth - 1, -beta, -alpha, !aiToMove, ply + 1);
            UndoMove(move.Piece, move.From, move.To, captured);
            if (aborted)
                return 0;
            if (value > best)
                best = value;
            if (value > alpha)
                alpha = value;
            if (alpha >= beta)
            {
                pruned = true;
                break; // beta cutoff
            }
        }

        // Only exact values may be reused; a pruned lower bound and a fail-low upper bound (no
        // move above the alpha at entry) are not stored.
        if (!pruned && best > alphaAtEntry)
            transposition[key] = new TTEntry { Depth = depth, Score = best };
        return best;
    }

    private List<SearchMove> GenerateMoves(bool forAI)
    {
        // Copied so that captures made by the trial DoMove below can change the side's piece list
        // without disturbing this loop.
        List<ChinesePieceBase> pieces = new List<ChinesePieceBase>(forAI ? aiPieces : enemyPieces);
        List<SearchMove> legal = new List<SearchMove>();
        for (int i = 0; i < pieces.Count; i++)
        {
            ChinesePieceBase piece = pieces[i];
            ChineseChessGrid from = piece.ParentGrid as ChineseChessGrid;
            // Skips pieces that are off the board or whose grid no longer points back to them.
            if (from == null || from.Piece != piece)
                continue;
            List<ChineseChessGrid> destinations = piece.GetMoveable();
            for (int j = 0; j < destinations.Count; j++)
            {
                ChineseChessGrid to = NormalizeGrid(destinations[j]);
                if (to == null || to == from)
                    continue;
                // Destinations holding one of the mover's own pieces are not moves.
                if (to.Piece != null && IsAIControl(to.Piece as ChinesePieceBase) == forAI)
                    continue;
                var candidate = new SearchMove { Piece = piece, From = from, To = to };
                // The move is tried so that self-check can be rejected, and MoveOrder runs before
                // the undo because its check test reads the moved position.
                ChinesePieceBase captured = DoMove(piece, from, to);
                bool legalMove = !IsInCheck(forAI);
                int order = legalMove ? MoveOrder(piece, captured, to, forAI) : 0;
                UndoMove(piece, from, to, captured);
                if (!legalMove)
                    continue;
                candidate.Order = order;
                legal.Add(candidate);
            }
        }
        return legal;
    }

    /// <summary>
    /// A 200000 bonus puts the hash move ahead of any move scoring below that; a general capture,
    /// worth 500000 more, can still lead. List.Sort is unstable, so tied moves keep no set order.
    /// </summary>
    private void OrderMoves(List<SearchMove> moves, SearchMove hashMove)
    {
        for (int i = 0; i < moves.Count; i++)
        {
            if (hashMove != null && moves[i].From == hashMove.From && moves[i].To == hashMove.To)
                moves[i].Order += 200000;
        }
        moves.Sort((a, b) => b.Order.CompareTo(a.Order));
    }

    /// <summary>
    /// Captures rank by victim weight times sixteen minus attacker weight, so a light piece taking
    /// a heavy one comes first; checks add 4000 and central destination columns add three times
    /// CentreBonus.
    /// </summary>
    private int MoveOrder(ChinesePieceBase moving, ChinesePieceBase captured, ChineseChessGrid to, bool forAI)
    {
        int order = 0;
        if (captured != null)
            order += 10000 + GetPieceWeight(captured) * 16 - GetPieceWeight(moving);
        if (captured != null && PieceKind(captured) == (int)ChinesePieceType.将)
            order += 500000;
        if (GivesCheckAfterMove(forAI))
            order += 4000;
        order += CentreBonus(to.coord.x) * 3;
        return order;
    }

    /// <summary>
    /// Called with the move already applied, so the mover gives check exactly when the other side
    /// is now in check.
    /// </summary>
    private bool GivesCheckAfterMove(bool movingAI)
    {
        return IsInCheck(!movingAI);
    }

    /// <summary>
    /// A side whose general is off its piece list counts as in check, which makes GenerateMoves
    /// reject any move allowing it. Any attacker whose GetMoveable list reaches the general's
    /// square gives check.
    /// </summary>
    protected override bool IsInCheck(bool aiSide)
    {
        ChinesePieceBase general = aiSide ? aiGeneral : enemyGeneral;
        if (general == null || !(aiSide ? aiPieces : enemyPieces).Contains(general))
            return true;
        ChineseChessGrid kingGrid = general.ParentGrid as ChineseChessGrid;
        List<ChinesePieceBase> attackers = new List<ChinesePieceBase>(aiSide ? enemyPieces : aiPieces);
        for (int i = 0; i < attackers.Count; i++)
        {
            ChinesePieceBase piece = attackers[i];
            if (piece.ParentGrid == null)
                continue;
            var moves = piece.GetMoveable();
            for (int k = 0; k < moves.Count; k++)
            {
                if (moves[k].coord == kingGrid.coord)
                    return true;
            }
        }

        // Flying-general rule: kings cannot face each other across an empty file.
        ChinesePieceBase other = aiSide ? enemyGeneral : aiGeneral;
        // Walks from the other general toward this one; reaching this general's grid before any
        // occupied square means the two face each other.
        if (other != null && (aiSide ? enemyPieces : aiPieces).Contains(other) && other.ParentGrid.coord.x == kingGrid.coord.x)
        {
            Vector2Int step = other.ParentGrid.coord.y < kingGrid.coord.y ? Vector2Int.up : Vector2Int.down;
            ChineseChessGrid scan = other.ParentGrid as ChineseChessGrid;
            for (int i = 0; i < Model.ChessBoard.Size.y; i++)
            {
                scan = scan.ParentBoard[scan.coord + step] as ChineseChessGrid;
                if (scan == kingGrid)
                    return true;
                if (scan.Piece != null)
                    break;
            }
        }
        return false;
    }

    private int Evaluate()
    {
        int score = 0;
        for (int i = 0; i < aiPieces.Count; i++)
            score += EvaluatePiece(aiPieces[i], true);
        for (int i = 0; i < enemyPieces.Count; i++)
            score -= EvaluatePiece(enemyPieces[i], false);

        // Positive totals favour the AI; each side's mobility count is weighted by 3.
        score += Mobility(aiPieces) * 3 - Mobility(enemyPieces) * 3;
        return score;
    }

    private int EvaluatePiece(ChinesePieceBase piece, bool ours)
    {
        ChineseChessGrid pos = piece.ParentGrid as ChineseChessGrid;
        int kind = PieceKind(piece);
        // 车, 马 and 炮 get four times the column bonus, all other kinds get it once.
        int score = GetPieceWeight(piece) + CentreBonus(pos.coord.x) * (kind == (int)ChinesePieceType.车 || kind == (int)ChinesePieceType.马 || kind == (int)ChinesePieceType.炮 ? 4 : 1);
        // A 卒 gains 65 once GetMoveable offers it more than one destination.
        if (kind == (int)ChinesePieceType.卒 && piece.GetMoveable().Count > 1)
            score += 65;
        if ((kind == (int)ChinesePieceType.车 || kind == (int)ChinesePieceType.炮) && AlignedWithEnemyGeneral(piece))
            score += 18;
        return score;
    }

    private bool AlignedWithEnemyGeneral(ChinesePieceBase piece)
    {
        // The opposing general is chosen from the piece's own side, so both sides are scored
        // alike.
        ChinesePieceBase enemyKing = IsAIControl(piece) ? enemyGeneral : aiGeneral;
        return enemyKing != null && enemyKing.ParentGrid != null && piece.ParentGrid.coord.x == enemyKing.ParentGrid.coord.x;
    }

    private ulong PositionKey(bool aiToMove)
    {
        // The seed depends on the side to move, so the same layout with the other side to move
        // gets a different key.
        ulong key = aiToMove ? 1469598103934665603UL : 1099511628211UL;
        AddPiecesToKey(aiPieces, 1, ref key);
        AddPiecesToKey(enemyPieces, 2, ref key);
        return key;
    }

    private static void AddPiecesToKey(List<ChinesePieceBase> pieces, int side, ref ulong key)
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            var grid = pieces[i].ParentGrid as ChineseChessGrid;
            if (grid == null)
                continue;
            // Packs kind, side, column and row into one number; e.g. kind 3, side 2 at (4,5) gives
            // 3+16+128+2560 = 2707. The fields stay apart only while kind plus 8 times side is
            // below 32 and x is below 16.
            ulong value = (ulong)(PieceKind(pieces[i]) + 8 * side + 32 * grid.coord.x + 512 * grid.coord.y);
            // Each step mixes in shifted copies of the running key, so the result also depends on
            // the order of pieces in the list.
            key ^= value + 0x9E3779B97F4A7C15UL + (key << 6) + (key >> 2);
        }
    }
}
