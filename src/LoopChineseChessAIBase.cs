using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Shared position handling for the looping Chinese-chess AIs. The search works on board 0 of the
/// model (Model.ChessBoard); DoMove and UndoMove apply every trial move at the same coordinates on
/// every board copy, because the pieces' GetMoveable reads rows that wrap onto the other copies.
/// Only grid.Piece and piece.ParentGrid are changed during a search; transforms are never moved,
/// and no piece is created or destroyed. The move chosen is applied afterwards by the game.
/// </summary>
public abstract class LoopChineseChessAIBase
{
    protected const int MateScore = 1000000;

    /// <summary>
    /// Indexed by ChinesePieceType: 车 马 象 士 将 炮 卒. 将 is worth more than twice any other
    /// piece, so capturing it always counts as a winning capture in the tactical rules, while its
    /// weight still stays far below MateScore.
    /// </summary>
    protected static readonly int[] PieceWeights =
    {
        900,
        400,
        200,
        200,
        2000,
        450,
        100,
    };

    protected ChinesePieceBase aiGeneral;
    protected ChinesePieceBase enemyGeneral;
    protected int nodesSearched;
    protected bool aborted;
    protected Stopwatch stopwatch;
    protected int completedDepth;
    public int MaxDepth = 4;
    public int NodeLimit = 80000;
    public int TimeLimitMs = 4000;

    protected readonly List<ChinesePieceBase> aiPieces = new List<ChinesePieceBase>();
    protected readonly List<ChinesePieceBase> enemyPieces = new List<ChinesePieceBase>();
    protected LoopChineseChessModelManager Model;
    protected Pawn owner;

    /// <summary>
    /// One record per DoMove that has not been undone yet, newest last. Records are reused, so a
    /// search allocates nothing once the deepest line has been reached.
    /// </summary>
    private readonly List<MoveRecord> moveStack = new List<MoveRecord>();
    private int moveStackCount;

    public LoopChineseChessAIBase(LoopChineseChessModelManager model, Pawn owner)
    {
        Model = model;
        this.owner = owner;
    }

    public abstract void AIBestMove(out ChineseChessGrid from, out ChineseChessGrid to);

    /// <summary>
    /// Rebuilds both piece lists from board 0. A general stays null if that side has none on the
    /// board.
    /// </summary>
    protected void InitialisePosition()
    {
        aiPieces.Clear();
        enemyPieces.Clear();
        moveStackCount = 0;

        aiGeneral = null;
        enemyGeneral = null;

        foreach (ChessGridBase baseGrid in Model.ChessBoard.Grids)
        {
            ChineseChessGrid grid = baseGrid as ChineseChessGrid;
            if (grid == null)
            {
                continue;
            }

            ChinesePieceBase piece = grid.Piece as ChinesePieceBase;
            if (piece == null)
            {
                continue;
            }

            if (IsAIControl(piece))
            {
                aiPieces.Add(piece);
                if (PieceKind(piece) == (int)ChinesePieceType.将)
                {
                    aiGeneral = piece;
                }
            }
            else
            {
                enemyPieces.Add(piece);
                if (PieceKind(piece) == (int)ChinesePieceType.将)
                {
                    enemyGeneral = piece;
                }
            }
        }
    }

    /// <summary>
    /// Moves the piece from one grid to the other on every board copy and returns the piece
    /// captured on the board of "to" (null if the grid was empty). Each DoMove must be undone by
    /// UndoMove with the same arguments, newest first.
    /// </summary>
    protected ChinesePieceBase DoMove(ChinesePieceBase piece, ChineseChessGrid from, ChineseChessGrid to)
    {
        ChinesePieceBase captured = to.Piece as ChinesePieceBase;
        MoveRecord record = PushRecord();
        record.from = from.coord;
        record.to = to.coord;
        record.capturedIndex = -1;
        record.capturedWasAI = false;

        if (captured != null)
        {
            // Captured pieces leave their list so that IsInCheck and the move loops no longer see
            // them. The index lets UndoMove put the piece back where it was, so list order, and
            // anything that depends on it, is the same after the undo.
            record.capturedWasAI = IsAIControl(captured);
            List<ChinesePieceBase> list = record.capturedWasAI ? aiPieces : enemyPieces;
            record.capturedIndex = list.IndexOf(captured);
            if (record.capturedIndex >= 0)
            {
                list.RemoveAt(record.capturedIndex);
            }
        }

        LoopChineseChessboard[] boards = Model.chessBoards;
        for (int b = 0; b < boards.Length; b++)
        {
            CopyMove copy = record.copies[b];
            copy.fromGrid = boards[b][record.from] as ChineseChessGrid;
            copy.toGrid = boards[b][record.to] as ChineseChessGrid;
            copy.fromPiece = copy.fromGrid.Piece;
            copy.toPiece = copy.toGrid.Piece;
            copy.fromPieceParent = copy.fromPiece != null ? copy.fromPiece.ParentGrid : null;
            copy.toPieceParent = copy.toPiece != null ? copy.toPiece.ParentGrid : null;
            record.copies[b] = copy;

            // The captured piece keeps its ParentGrid, exactly as the piece lists no longer hold
            // it; nothing reads the grid of a piece that is off its list.
            copy.fromGrid.Piece = null;
            copy.toGrid.Piece = copy.fromPiece;
            if (copy.fromPiece != null)
            {
                copy.fromPiece.ParentGrid = copy.toGrid;
            }
        }

        // The moved piece's own state needs no saving: P_LoopChineseChess_Zu sets its fields in
        // OnGameStart only, and OnMove is not called here.
        return captured;
    }

    /// <summary>
    /// Needs the same piece, from, to and the captured piece returned by DoMove, with undos run in
    /// reverse order of the moves. Every grid and piece touched on every copy gets back exactly
    /// what it held before the move.
    /// </summary>
    protected void UndoMove(ChinesePieceBase piece, ChineseChessGrid from, ChineseChessGrid to, ChinesePieceBase captured)
    {
        MoveRecord record = moveStack[moveStackCount - 1];
        moveStackCount--;

        LoopChineseChessboard[] boards = Model.chessBoards;
        for (int b = boards.Length - 1; b >= 0; b--)
        {
            CopyMove copy = record.copies[b];
            copy.toGrid.Piece = copy.toPiece;
            copy.fromGrid.Piece = copy.fromPiece;
            if (copy.toPiece != null)
            {
                copy.toPiece.ParentGrid = copy.toPieceParent;
            }
            if (copy.fromPiece != null)
            {
                copy.fromPiece.ParentGrid = copy.fromPieceParent;
            }

            // Drops the references so the pooled record keeps no pieces alive.
            record.copies[b] = default;
        }

        if (captured != null && record.capturedIndex >= 0)
        {
            List<ChinesePieceBase> list = record.capturedWasAI ? aiPieces : enemyPieces;
            list.Insert(Mathf.Min(record.capturedIndex, list.Count), captured);
        }
    }

    private MoveRecord PushRecord()
    {
        int copies = Model.chessBoards.Length;
        if (moveStackCount == moveStack.Count)
        {
            moveStack.Add(new MoveRecord());
        }

        MoveRecord record = moveStack[moveStackCount];
        if (record.copies == null || record.copies.Length != copies)
        {
            record.copies = new CopyMove[copies];
        }
        moveStackCount++;
        return record;
    }

    protected bool IsAIControl(ChinesePieceBase piece)
    {
        return piece != null && piece.owner == owner;
    }

    /// <summary>
    /// A side whose general is missing, off its list or off the board counts as in check. A side
    /// that has just taken the other general is never in check, since taking the general ends the
    /// game at once; so a capture of the general is always a legal move. Facing generals are not
    /// tested here; see IsGeneralsFacing.
    /// </summary>
    protected virtual bool IsInCheck(bool aiSide)
    {
        ChinesePieceBase general = aiSide ? aiGeneral : enemyGeneral;
        if (general == null)
        {
            return true;
        }

        List<ChinesePieceBase> list = aiSide ? aiPieces : enemyPieces;
        if (!list.Contains(general))
        {
            return true;
        }

        ChinesePieceBase otherGeneral = aiSide ? enemyGeneral : aiGeneral;
        List<ChinesePieceBase> otherList = aiSide ? enemyPieces : aiPieces;
        if (otherGeneral == null || !otherList.Contains(otherGeneral))
        {
            return false;
        }

        ChineseChessGrid generalGrid = general.ParentGrid as ChineseChessGrid;
        if (generalGrid == null)
        {
            return true;
        }

        List<ChinesePieceBase> attackingPieces = aiSide ? enemyPieces : aiPieces;
        for (int i = 0; i < attackingPieces.Count; i++)
        {
            ChinesePieceBase piece = attackingPieces[i];
            if (piece.ParentGrid == null)
            {
                continue;
            }

            List<ChineseChessGrid> moves = piece.GetMoveable();
            for (int j = 0; j < moves.Count; j++)
            {
                // Grids are compared by coordinate, not by reference, so moves that wrap onto
                // another board copy still match.
                if (moves[j] != null && moves[j].coord == generalGrid.coord)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when both generals are on the board, on one file, and the first piece met walking
    /// from the AI general along that file, either way round the loop, is the other general. This
    /// is the test the game manager's CheckWangFacing applies after a move.
    /// </summary>
    protected bool IsGeneralsFacing()
    {
        if (aiGeneral == null || enemyGeneral == null)
        {
            return false;
        }
        if (!aiPieces.Contains(aiGeneral) || !enemyPieces.Contains(enemyGeneral))
        {
            return false;
        }

        ChessGridBase aiGrid = aiGeneral.ParentGrid;
        ChessGridBase enemyGrid = enemyGeneral.ParentGrid;
        if (aiGrid == null || enemyGrid == null || aiGrid.coord.x != enemyGrid.coord.x)
        {
            return false;
        }

        LoopChineseChessboard board = Model.ChessBoard;
        int rows = board.Size.y;
        for (int dir = -1; dir <= 1; dir += 2)
        {
            Vector2Int scan = aiGrid.coord;
            for (int i = 1; i < rows; i++)
            {
                scan.y = ((scan.y + dir) % rows + rows) % rows;
                PieceBase met = board[scan].Piece;
                if (met == null)
                {
                    continue;
                }
                if (met == enemyGeneral)
                {
                    return true;
                }
                break;
            }
        }
        return false;
    }

    protected bool IsTimeUp()
    {
        // Never times out before a stopwatch is assigned.
        return stopwatch != null && stopwatch.ElapsedMilliseconds > TimeLimitMs;
    }

    protected int GetPieceWeight(ChinesePieceBase piece)
    {
        // A kind outside PieceWeights weighs 100.
        int kind = PieceKind(piece);
        if (kind < 0 || kind >= PieceWeights.Length)
        {
            return 100;
        }
        return PieceWeights[kind];
    }

    /// <summary>
    /// The number of moves the pieces have, counting every GetMoveable entry; pieces off the board
    /// count nothing.
    /// </summary>
    protected int Mobility(List<ChinesePieceBase> pieces)
    {
        int count = 0;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].ParentGrid == null)
            {
                continue;
            }
            count += pieces[i].GetMoveable().Count;
        }
        return count;
    }

    protected static int PieceKind(ChinesePieceBase piece)
    {
        return (int)piece.type;
    }

    protected static int CentreBonus(int x)
    {
        // Files 0 to 8: x = 4 gives 4, x = 3 or 5 gives 3, and x = 0 or 8 gives 0.
        return Mathf.Max(0, 4 - Mathf.Abs(x - 4));
    }

    /// <summary>
    /// Maps a grid from another board copy to the grid at the same coord on board 0. Null passes
    /// through unchanged.
    /// </summary>
    protected ChineseChessGrid NormalizeGrid(ChineseChessGrid grid)
    {
        if (grid == null)
        {
            return null;
        }

        if (grid.ParentBoard == Model.ChessBoard)
        {
            return grid;
        }

        return Model.ChessBoard[grid.coord] as ChineseChessGrid;
    }

    private struct CopyMove
    {
        public ChineseChessGrid fromGrid;
        public ChineseChessGrid toGrid;
        public PieceBase fromPiece;
        public PieceBase toPiece;
        public ChessGridBase fromPieceParent;
        public ChessGridBase toPieceParent;
    }

    private sealed class MoveRecord
    {
        public Vector2Int from;
        public Vector2Int to;
        public int capturedIndex;
        public bool capturedWasAI;
        public CopyMove[] copies;
    }
}
