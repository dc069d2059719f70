/*
 * Shared base for the piece kinds on this board: each subclass supplies GetMoveable, and
 * IsReachable checks a target against that list. The base counts moves in stepCount, which OnMove
 * raises and GetPieceData and RestorePieceData carry as JSON so another client can rebuild the
 * piece. OnCreated colours and scales the sprite on the first child from the owner, and
 * RestorePieceData also resets the facing. Default and RowEmptyTo are helpers for neighbouring
 * grids and clear rows.
 */
using Leguar.TotalJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class InternationalChessPieceBase : PieceBase
{
    //走的数量
    public int stepCount;
    /// <summary>
    /// Uniform scale applied to the sprite child in SetPawnColor.
    /// </summary>
    public float newScale = 0.4f;

    public InternationalChessPieceType type;

    /// <summary>
    /// 可移动的点
    /// </summary>
    /// <returns></returns>
    public abstract List<InternationalChessGrid> GetMoveable();

    public virtual InternationalChessboard ParentBoard
    {
        get
        {
            return ParentGrid.ParentBoard as InternationalChessboard;
        }
    }

    /// <summary>
    /// Whether every grid of this piece's row strictly between its column and column x is empty.
    /// </summary>
    protected bool RowEmptyTo(int x)
    {
        int y = ParentGrid.coord.y;
        // Only columns strictly between the two are checked; for a piece at x = 4 and x = 0,
        // columns 1 to 3 are tested, and adjacent columns test none and give true.
        for (int i = Mathf.Min(x, ParentGrid.coord.x) + 1; i < Mathf.Max(x, ParentGrid.coord.x); i++)
        {
            if (ParentBoard[new Vector2Int(i, y)].Piece != null)
                return false;
        }
        return true;
    }

    public override void OnCreated(ChessGridBase g, Pawn owner)
    {
        base.OnCreated(g, owner);
        //这个是设置颜色之类的吧，直接调用父类的，子类有自己的写一个重载就行
        SetPawnColor();
    }
    protected virtual void SetPawnColor()
    {
        // state becomes Black or White only when the owner's name contains 黑 or 白, and otherwise
        // keeps its value; alpha is forced to 1 so the sprite is opaque.
        Color c = owner.pawnColor;
        if(owner.pawnName.Contains("黑"))
             state = GridBWState.Black;
        if(owner.pawnName.Contains("白"))
             state = GridBWState.White;
        c.a = 1;
        transform.GetChild(0).GetComponent<SpriteRenderer>().color = c;
        transform.GetChild(0).localScale = Vector3.one * newScale;
    }

    /// <summary>
    /// Returns the orthogonal neighbours that lie inside the board, so a corner grid yields two and
    /// an inner grid four.
    /// </summary>
    public virtual List<InternationalChessGrid> Default()
    {
        List<ChessGridBase> result = new List<ChessGridBase>();

        Vector2Int xy = ParentGrid.coord;
        //上
        Vector2Int up = xy;
        up.y += 1;

        //下
        Vector2Int down = xy;
        down.y -= 1;

        //左
        Vector2Int left = xy;
        left.x -= 1;

        //右
        Vector2Int right = xy;
        right.x += 1;

        //有效检查
        if (up.y < ParentGrid.ParentBoard.Size.y)
            result.Add(ParentGrid.ParentBoard[up]);

        if (down.y >= 0)
            result.Add(ParentGrid.ParentBoard[down]);

        if (left.x >= 0)
            result.Add(ParentGrid.ParentBoard[left]);

        if (right.x < ParentGrid.ParentBoard.Size.x)
            result.Add(ParentGrid.ParentBoard[right]);

        return result.ConvertAll<InternationalChessGrid>(v => v as InternationalChessGrid);
    }

    public bool IsReachable(InternationalChessGrid targetGrid)
    {
        // The full move list is rebuilt on every call.
        return GetMoveable().Contains(targetGrid);
    }

    //同步数据
    public virtual string GetPieceData()
    {
        // Subclasses extend this JSON by parsing it and adding their own keys.
        Leguar.TotalJSON.JSON data = new JSON();
        data.Add("stepCount", stepCount);
        return data.CreateString();
    }

    public override void OnMove()
    {
        base.OnMove();
        // stepCount of 0 means the piece has not moved yet, which the 兵 and 王 move rules test.
        stepCount += 1;
    }

    public virtual void RestorePieceData(string data)
    {
        Leguar.TotalJSON.JSON json = JSON.ParseString(data);
        stepCount = json.GetInt("stepCount");

        #region
        //改为红方在上时方向正确
        float direction = 0f;
        InternationalChessGrid grid = ParentGrid as InternationalChessGrid;
        // The facing is 0 degrees when owners match and forwardDir is 1, or when they differ and
        // it is not 1; the other two cases give 180, and a grid without a forward direction gives
        // 0.
        if (owner.Equals(grid.owner))
        {
            if (grid.HasForwardDir)
            {
                if (grid.forwardDir == 1)
                {
                    direction = 0.0f;
                }
                else
                {
                    direction = 180.0f;
                }
            }
        }
        else
        {
            if (grid.HasForwardDir)
            {
                if (grid.forwardDir == 1)
                {
                    direction = 180.0f;
                }
                else
                {
                    direction = 0.0f;
                }
            }
        }

        transform.localEulerAngles = new Vector3(0f, direction, 0);
        #endregion
    }

}
