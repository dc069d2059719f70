/*
 * Lists the pawn's single steps, whose allowed directions depend on whether it has crossed the
 * river, judged from where it stood at game start. OnGameStart records that row and board, and
 * GetPieceData and RestorePieceData carry them as "row|board". Restoring expects that form with
 * two integers.
 */
using System.Collections.Generic;
using UnityEngine;

public class V4P_ChinesePiece_Zu : V4P_ChinesePieceBase
{
    public int startY;
    public int startBoardIndex;
    public override string GetPieceData()
    {
        return $"{startY}|{startBoardIndex}";
    }
    public override void RestorePieceData(string data)
    {
        var parts = data.Split('|');
        startY = int.Parse(parts[0]);
        startBoardIndex = int.Parse(parts[1]);
    }

    public override void OnGameStart()
    {
        base.OnGameStart();
        startY = ParentGrid.coord.y;
        startBoardIndex = (ParentGrid.ParentBoard as V4P_ChineseChessBoard).boardIndex;
    }
    private bool HasPassRiver()
    {
        // Any board other than the starting one counts as crossed. On the starting board, more
        // than one row away counts; for example, start 3 and now 5 gives 2, so the pawn has
        // crossed.
        if ((ParentGrid.ParentBoard as V4P_ChineseChessBoard).boardIndex != startBoardIndex)
        {
            return true;
        }
        var deviation = Mathf.Abs(ParentGrid.coord.y - startY);
        return Mathf.Abs(deviation) > 1;
    }
    public override List<ChineseChessGrid> GetMoveable()
    {
        var ChineseParentGrid = ParentGrid as V4P_ChineseChessGrid;
        var res = new List<ChineseChessGrid>();
        void Do(Vector2Int dir)
        {
            // Sign of 4.5 - y for the pawn's current row: +1 at y 4 or less and -1 at y 5 or more.
            var towardRiver = (int)Mathf.Sign(4.5f - ParentGrid.coord.y);// 是否过河            
            foreach (var item in ChineseParentGrid.GetOffsetGridsCrossBoard(dir))
            {
                var haveNoPiece = item.Piece == null;
                var hasMyPiece = haveNoPiece ? false : item.Piece.owner == owner;
                var hasEnemyPiece = haveNoPiece ? false : item.Piece.owner != owner;
                // Sideways steps pass this test. Before crossing, a vertical step must have dir.y
                // == towardRiver. After crossing it must have dir.y == -towardRiver, e.g. at y=6
                // towardRiver is -1 so only up is allowed.
                var notBackward = dir.y == 0 || (
                    HasPassRiver() || (towardRiver != dir.y) ? (HasPassRiver() ? !(towardRiver == dir.y) : false) : true
                    ); // 竖着走 && (没过河 || (过河前 && 方向是过后的 || 过河后 && 方向相反))      
                // Sideways steps are added only once HasPassRiver is true, and any allowed target
                // must be empty or hold another owner's piece.
                var sideBeforeRiver = !HasPassRiver() && dir.x != 0; // 没过河不能横着走
                if (notBackward && !sideBeforeRiver && (haveNoPiece || hasEnemyPiece))
                {
                    res.Add(item);
                }
            }
        }
        Do(Vector2Int.up);
        Do(Vector2Int.down);
        Do(Vector2Int.left);
        Do(Vector2Int.right);
        return res;
    }
}
