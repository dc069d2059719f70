/*
 * Soldier piece whose moves depend on a direction, a start rank and a stop rank, all set at game
 * start. OnGameStart fills these from the starting rank and the owner. GetPieceData and
 * RestorePieceData save and load them as "dir|maxY|startY", and GetMoveable tests each of the four
 * directions against them.
 */
using System.Collections.Generic;
using UnityEngine;

public class P_LoopChineseChess_Zu : LoopChineseChessPieceBase{
    public int allowedDir;//允许的前进或后退方向
    public int maxY;//最大的Y值
    public int startY;

    public override string GetPieceData() {
        return string.Format("{0}|{1}|{2}", allowedDir, maxY, startY);
    }
    public override void RestorePieceData(string data)
    {
        var datas = data.Split('|');
        allowedDir = int.Parse(datas[0]);
        maxY = int.Parse(datas[1]);
        startY = int.Parse(datas[2]);
    }
    public override void OnGameStart() {
        base.OnGameStart();
        int curY = ParentGrid.coord.y;
        startY = curY;
        // Start ranks 2 and 11 move toward lower y, and ranks 8 and 17 toward higher y; any other
        // rank leaves allowedDir unchanged.
        if(curY == 2 || curY == 11)
        {
            allowedDir = -1;
        } if(curY == 8 || curY == 17)
        {
            allowedDir = 1;
        }
        // Owners whose name contains 黑 stop at rank 14, and all others at rank 5.
        if(owner.pawnName.Contains("黑"))
        {
            maxY = 14;
        } else
        {
            maxY = 5;
        }
    }

    bool HasReachedMax()
    {
        return maxY == ParentGrid.coord.y;
    }

    bool HasPassRiver()
    {
        int deviation = Mathf.Abs(ParentGrid.coord.y - startY);

        // A distance close to the full board height is read as wrapping around. For example, with
        // Size.y 18, start 17 and current 0 give 17, minus 18 is -1, so the piece has not passed.
        if (deviation >= ParentGrid.ParentBoard.Size.y - 1)
        {
            deviation -= ParentGrid.ParentBoard.Size.y;
        }
        return Mathf.Abs(deviation) > 1;
    }
    public override List<ChineseChessGrid> GetMoveable() {
        ChineseChessGrid ChineseParentGrid = ParentGrid as ChineseChessGrid;
        List<ChineseChessGrid> res = new List<ChineseChessGrid>();

        Vector2Int myCoord = ParentGrid.coord;

        void Do(Vector2Int dir) {
            Vector2Int check = myCoord + dir;
            bool valid = IsValid(check);

            bool emptyGrid = valid && ChineseParentGrid.ParentBoard[check].Piece == null;

            bool hasFriendlyPiece = valid && !emptyGrid && ChineseParentGrid.ParentBoard[check].Piece.owner.pawnName == owner.pawnName;

            bool hasEnemyPiece = valid && !emptyGrid && ChineseParentGrid.ParentBoard[check].Piece.owner.pawnName != owner.pawnName;

            // A step against allowedDir sums to zero and is rejected; a sideways step passes
            // whenever allowedDir is nonzero.
            bool notBackward = dir.y + allowedDir != 0;

            bool straightBeforeRiver = !HasPassRiver() && allowedDir == dir.y;
            bool anyAfterRiver = HasPassRiver() && !HasReachedMax();
            // Before the river only the allowed direction counts; after it any non-backward step
            // counts until maxY, and at maxY only sideways steps count.
            bool sidewaysAtMaxY = HasReachedMax() && dir.y == 0;

            // The target must also be empty or hold a piece whose owner has a different pawnName.
            if(notBackward && (straightBeforeRiver|| anyAfterRiver|| sidewaysAtMaxY) && (emptyGrid || hasEnemyPiece))
            {
                res.Add(ChineseParentGrid.ParentBoard[check] as ChineseChessGrid);
            }
        }
        Do(Vector2Int.up);
        Do(Vector2Int.down);
        Do(Vector2Int.left);
        Do(Vector2Int.right);

        return res;
    }
}
