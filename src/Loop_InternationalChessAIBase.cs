/*
 * Holds the state and helpers for a chess search over an InternationalChessboard, while subclasses
 * supply AIBestMove. InitialisePosition sorts the board's pieces into AI and enemy lists by owner
 * and finds each side's king. DoMove and UndoMove change the live board in place, together with
 * those lists, step counts and pawn promotion, so every DoMove must be undone with its MoveUndo in
 * reverse order before the position is read again. IsInCheck tests whether any opposing piece's
 * moves reach the king, and IsTimeUp compares the stopwatch against TimeLimitMs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public abstract class Loop_InternationalChessAIBase
{
    protected const int MateScore = 1000000;
    protected static readonly int[] PieceWeights =
    {
        100000,
        900,
        300,
        500,
        100,
        300,
    };


    protected InternationalChessPieceBase aiKing;
    protected InternationalChessPieceBase enemyKing;
    protected int nodesSearched;
    protected bool aborted;
    protected Stopwatch stopwatch;
    protected int completedDepth;
    public int MaxDepth = 4;
    public int NodeLimit = 80000;
    /// <summary>
    /// IsTimeUp reports true only once stopwatch is set and its elapsed time is over this many
    /// milliseconds.
    /// </summary>
    public int TimeLimitMs = 4000;

    protected readonly List<InternationalChessPieceBase> aiPieces = new List<InternationalChessPieceBase>();
    protected readonly List<InternationalChessPieceBase> enemyPieces = new List<InternationalChessPieceBase>();
    protected InternationalChessboard boardMap;
    protected Pawn aiPlayerPawn;
    public Loop_InternationalChessAIBase(InternationalChessboard board, Pawn aiPawn)
    {
        boardMap = board;
        this.aiPlayerPawn = aiPawn;
    }
    public abstract void AIBestMove(out AIRestlt aiRestlt);

    /// <summary>
    /// Rebuilds both lists from scratch. Grids that are not InternationalChessGrid and empty grids
    /// are skipped. A side with no king keeps a null king, which IsInCheck counts as in check.
    /// </summary>
    protected void InitialisePosition()
    {
        aiPieces.Clear();
        enemyPieces.Clear();

        aiKing = null;
        enemyKing = null;

        foreach (ChessGridBase baseGrid in boardMap.Grids)
        {
            InternationalChessGrid grid = baseGrid as InternationalChessGrid;
            if (grid == null)
            {
                continue;
            }

            InternationalChessPieceBase piece = grid.Piece as InternationalChessPieceBase;
            if (piece == null)
            {
                continue;
            }

            if (IsAIControl(piece))
            {
                aiPieces.Add(piece);
                if (PieceKind(piece) == (int)InternationalChessPieceType.王)
                {
                    aiKing = piece;
                }
            }
            else
            {
                enemyPieces.Add(piece);
                if (PieceKind(piece) == (int)InternationalChessPieceType.王)
                {
                    enemyKing = piece;
                }
            }
        }
    }

    /// <summary>
    /// Saves step counts and any captured piece before changing anything, and takes the captured
    /// piece out of its side's list. It does not check whether the move is legal.
    /// </summary>
    protected MoveUndo DoMove(InternationalChessPieceBase piece,
                               InternationalChessGrid from,
                               InternationalChessGrid to)
    {
        MoveUndo undo = new MoveUndo();
        undo.pieceStep = piece.stepCount;
        undo.captured = to.Piece as InternationalChessPieceBase;

        if (undo.captured != null)
        {
            undo.capturedStep = undo.captured.stepCount;
            if (IsAIControl(undo.captured))
            {
                aiPieces.Remove(undo.captured);
            }
            else
            {
                enemyPieces.Remove(undo.captured);
            }
        }

        from.Piece = null;
        to.Piece = piece;
        piece.ParentGrid = to;
        piece.stepCount += 1;

        // Checked after the piece stands on to, so CanPromoteAt reads the destination grid; a
        // promoted pawn becomes 后.
        if (PieceKind(piece) == (int)InternationalChessPieceType.兵 && CanPromoteAt(to, piece))
        {
            undo.isPromotion = true;
            undo.origType = piece.type;
            piece.type = InternationalChessPieceType.后;
        }

        return undo;
    }

    /// <summary>
    /// Needs the same piece, from and to that were passed to DoMove, together with the MoveUndo it
    /// returned. A restored capture is appended to the end of its list, so list order can change
    /// after a search.
    /// </summary>
    protected void UndoMove(InternationalChessPieceBase piece,
                             InternationalChessGrid from,
                             InternationalChessGrid to,
                             MoveUndo undo)
    {
        from.Piece = piece;
        piece.ParentGrid = from;
        piece.stepCount = undo.pieceStep;

        to.Piece = undo.captured;
        if (undo.captured != null)
        {
            undo.captured.ParentGrid = to;
            undo.captured.stepCount = undo.capturedStep;
            if (IsAIControl(undo.captured))
            {
                aiPieces.Add(undo.captured);
            }
            else
            {
                enemyPieces.Add(undo.captured);
            }
        }

        if (undo.isPromotion)
        {
            piece.type = undo.origType;
        }
    }

    protected bool IsAIControl(InternationalChessPieceBase piece)
    {
        // A null piece counts as not AI controlled.
        return piece != null && piece.owner == aiPlayerPawn;
    }

    /// <summary>
    /// A missing king, a king no longer in its side's list (captured during the search), or a king
    /// not on an InternationalChessGrid all count as check. Otherwise the king is in check if any
    /// opposing piece that is on a grid has the king's coordinate among its GetMoveable results.
    /// </summary>
    protected virtual bool IsInCheck(bool aiSide)
    {
        InternationalChessPieceBase king = aiSide ? aiKing : enemyKing;
        if (king == null)
        {
            return true;
        }

        List<InternationalChessPieceBase> list = aiSide ? aiPieces : enemyPieces;
        if (!list.Contains(king))
        {
            return true;
        }

        InternationalChessGrid kingGrid = king.ParentGrid as InternationalChessGrid;
        if (kingGrid == null)
        {
            return true;
        }

        List<InternationalChessPieceBase> attackingPieces = aiSide ? enemyPieces : aiPieces;
        for (int i = 0; i < attackingPieces.Count; i++)
        {
            InternationalChessPieceBase piece = attackingPieces[i];
            if (piece.ParentGrid == null)
            {
                continue;
            }

            List<InternationalChessGrid> moves = piece.GetMoveable();
            for (int j = 0; j < moves.Count; j++)
            {
                if (moves[j].coord == kingGrid.coord)
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected bool CanPromoteAt(InternationalChessGrid grid, InternationalChessPieceBase pawn)
    {
        // True only on a grid owned by the other player and in row 3 or 10.
        return grid.owner != pawn.owner && (grid.coord.y == 3 || grid.coord.y == 10);
    }

    protected bool IsTimeUp()
    {
        return stopwatch != null && stopwatch.ElapsedMilliseconds > TimeLimitMs;
    }

    protected static int PieceKind(InternationalChessPieceBase piece)
    {
        return (int)piece.type;
    }

    protected static int CentreBonus(int x)
    {
        // Integer result for x from 0 to 7: 0, 1, 2, 3, 3, 2, 1, 0; for example x = 2 gives d = 3
        // and (7 - 3) / 2 = 2.
        int d = Mathf.Abs(2 * x - 7);
        return (7 - d) / 2;
    }

    /// <summary>
    /// Maps a grid from another board to the grid with the same coordinate on boardMap; null passes
    /// through as null.
    /// </summary>
    protected InternationalChessGrid NormalizeGrid(InternationalChessGrid grid)
    {
        if (grid == null)
        {
            return null;
        }

        if (grid.ParentBoard == boardMap)
        {
            return grid;
        }

        return boardMap[grid.coord] as InternationalChessGrid;
    }

    /// <summary>
    /// captured is null when the target was empty, and capturedStep is then unused; origType is
    /// only meaningful when isPromotion is true.
    /// </summary>
    protected struct MoveUndo
    {
        public InternationalChessPieceBase captured;
        public int pieceStep;
        public int capturedStep;
        public InternationalChessPieceType origType;
        public bool isPromotion;
    }
}
