/*
 * Computes moves for the 兵 piece: one or two grids forward on its first move, one afterward,
 * diagonal captures onto enemy pieces, and en passant. forwardDir is fixed at game start from the
 * starting row. OnMove records how far the last move went and in which turn an en passant capture
 * of this piece is allowed, and an adjacent enemy 兵 reads that through CanBePassant. The extra
 * fields are carried through GetPieceData and RestorePieceData so they survive a sync.
 */
using Leguar.TotalJSON;
using System.Collections.Generic;
using UnityEngine;

public class InternationalChessPiece_Bing:InternationalChessPieceBase
{
    /// <summary>
    /// Rows covered by the most recent move, worked out from lastY.
    /// </summary>
    public int lastStepLength;
    /// <summary>
    /// Sibling index of the board transform, recorded at game start.
    /// </summary>
    public int startParentBoard;

    /// <summary>
    /// Game manager turn number in which this piece may be taken en passant.
    /// </summary>
    public int passantLoop;

    /// <summary>
    /// Row the piece stood on before its latest move.
    /// </summary>
    public int lastY;

    public int forwardDir = 0;//1表示正向走，-1走兵的时候+左右方向

    /// <summary>
    /// 是否可以吃过路兵
    /// </summary>
    public virtual bool CanBePassant
    {
        get
        {
            // True only in the turn after a two-row first move: OnMove stores currentLoop + 1, so
            // a double move made in turn 5 passes this check while currentLoop is 6.
            return stepCount == 1 && lastStepLength == 2 && passantLoop == GameObject.FindAnyObjectByType<InternationalChessGameManager>().currentLoop;
        }
    }

    public virtual bool CanChange
    {
        get
        {
            // True when the grid's owner differs from this piece's owner and the row is 0 or 7.
            return (ParentGrid as InternationalChessGrid).owner != this.owner && (ParentGrid.coord.y == 7 || ParentGrid.coord.y == 0);
        }
    }

    public override void OnGameStart()
    {
        base.OnGameStart();
        lastY = ParentGrid.coord.y;
        // Rows 0 to 4 give +1 and rows 5 to 7 give -1, so a piece starting on row 1 advances up
        // and one on row 6 advances down.
        forwardDir = ParentGrid.coord.y < 5 ? 1 : -1;
        startParentBoard = ParentBoard.chessboardTrans.GetSiblingIndex();
    }

    public override void RestorePieceData(string data)
    {
        base.RestorePieceData(data);
        // The base call has already read stepCount; the same string is parsed again here for the
        // extra keys.
        Leguar.TotalJSON.JSON json = JSON.ParseString(data);
        lastStepLength = json.GetInt("lastStepLength");
        passantLoop = json.GetInt("passantLoop");
        lastY = json.GetInt("lastY");
        forwardDir = json.GetInt("forwardDir");
        startParentBoard = json.GetInt("startParentBoard");
    }

    public override string GetPieceData()
    {
        Leguar.TotalJSON.JSON data = JSON.ParseString(base.GetPieceData());
        data.Add("lastStepLength", lastStepLength);
        data.Add("passantLoop", passantLoop);
        data.Add("lastY", lastY);
        data.Add("forwardDir", forwardDir);
        data.Add("startParentBoard", startParentBoard);
        return data.CreateString();
    }

    public override void OnMove()
    {
        base.OnMove();
        // This runs after the piece is on its new grid: moving from y = 1 to y = 3 gives
        // lastStepLength 2, and with stepCount now 1, passantLoop is set.
        lastStepLength = Mathf.Abs(ParentGrid.coord.y - lastY);
        lastY = ParentGrid.coord.y;
        if(stepCount == 1 && lastStepLength == 2)
        {
            passantLoop = GameObject.FindAnyObjectByType<InternationalChessGameManager>().currentLoop + 1;
        }
    }

    public override List<InternationalChessGrid> GetMoveable()
    {
        List<InternationalChessGrid> positionList = new List<InternationalChessGrid>();

        // First-move branch: the two-grid target is added only when both it and the grid in
        // between are empty.
        if (stepCount == 0)
        {
            InternationalChessGrid forwardOneStep = ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(0, forwardDir));

            InternationalChessGrid forwardTwoStep = ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(0, 2 * forwardDir));




            if (forwardOneStep.Piece == null)
            {
                positionList.Add(forwardOneStep);
            }

            if (forwardOneStep.Piece == null && forwardTwoStep.Piece == null)
            {
                positionList.Add(forwardTwoStep);
            }

            // Diagonal captures are the grids beside the one ahead, and count only when they hold
            // an enemy piece.
            InternationalChessGrid oneStepLeft = forwardOneStep.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(-1,0));
            InternationalChessGrid oneStepRight = forwardOneStep.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(1, 0));

            if(oneStepLeft != null && oneStepLeft.Piece != null && oneStepLeft.Piece.owner != this.owner)
            {
                positionList.Add(oneStepLeft);
            }

            if(oneStepRight != null && oneStepRight.Piece != null && oneStepRight.Piece.owner != this.owner)
            {
                positionList.Add(oneStepRight);
            }
        }
        else
        {
            //往前走一步
            InternationalChessGrid forwardOneStep = ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(0, forwardDir));

            // The grid ahead is null at the board edge, and then no forward or diagonal target is
            // added.
            if (forwardOneStep != null)
            {
                if (forwardOneStep.Piece == null)
                {
                    positionList.Add(forwardOneStep);
                }

                InternationalChessGrid forwardOneStepLeft = forwardOneStep.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(-1, 0));
                InternationalChessGrid forwardOneStepRight = forwardOneStep.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(1, 0));

                if (forwardOneStepLeft != null && forwardOneStepLeft.Piece != null && forwardOneStepLeft.Piece.owner != this.owner)
                {
                    positionList.Add(forwardOneStepLeft);
                }

                if (forwardOneStepRight != null && forwardOneStepRight.Piece != null && forwardOneStepRight.Piece.owner != this.owner)
                {
                    positionList.Add(forwardOneStepRight);
                }
            }

            // 过路兵
            InternationalChessGrid offsetLeft = ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(-1, 0));
            InternationalChessGrid offsetRight = ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(1, 0));
            // En passant applies when an enemy pawn stands beside this one and has just made its
            // two-row first move. The target is the diagonal square ahead, using the pawn's
            // forwardDir.
            if (offsetLeft != null && offsetLeft.Piece != null && offsetLeft.Piece.owner != owner && (offsetLeft.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.兵 && (offsetLeft.Piece as InternationalChessPiece_Bing).CanBePassant)
            {
                positionList.Add(ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(-1, forwardDir)));
            }

            if (offsetRight != null && offsetRight.Piece != null && offsetRight.Piece.owner != owner && (offsetRight.Piece as InternationalChessPieceBase).type == InternationalChessPieceType.兵 && (offsetRight.Piece as InternationalChessPiece_Bing).CanBePassant)
            {
                positionList.Add(ParentGrid.GetOffsetGrid<InternationalChessGrid>(new Vector2Int(1, forwardDir)));
            }
        }

        return positionList;
    }
}
