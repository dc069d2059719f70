/*
 * Generates legal target grids for each looping piece. Neighbours are read through
 * ParentGrid.ParentBoard's indexer, which returns null past the left or right column but carries
 * rows past either end onto an adjacent board, so vertical rays, jumps and steps cross the seam.
 * Che and Pao walk rays, Ma tries eight jumps with a blocking leg, Shi and Jiang stay inside a
 * per-side box, and Xiang is kept on its own half by CrossRiver. Sides are told apart only by
 * owner.pawnName.
 */
using System.Collections.Generic;
using UnityEngine;

public class P_LoopChineseChess_Che : LoopChineseChessPieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        List<ChineseChessGrid> res = new();
        var myCoord = ParentGrid.coord;
        // Walks from the cell next to the piece in one direction, adding empty cells until it
        // meets a piece. An enemy cell is added and ends the ray; a friendly one ends it without
        // being added.
        void directApply(Vector2Int dir, StopCondition stopRules)
        {
            Vector2Int currPos = myCoord + dir;
            while (true)
            {
                bool Found = ParentGrid.ParentBoard[currPos] != null;
                bool FoundCanMoveTo = Found && ParentGrid.ParentBoard[currPos].Piece == null;
                // Piece is only dereferenced when the cell is found and occupied, because the &&
                // chain short-circuits first.
                bool FoundFriendlyChess = Found && !FoundCanMoveTo && ParentGrid.ParentBoard[currPos].Piece.owner.pawnName == owner.pawnName;
                bool FoundEnemyChess = Found && !FoundCanMoveTo && ParentGrid.ParentBoard[currPos].Piece.owner.pawnName != owner.pawnName;
                if (!Found) break;
                // stopRules runs only after the null check, so it can index currPos safely.
                if (stopRules(currPos)) break;

                if (FoundCanMoveTo) res.Add(ParentGrid.ParentBoard[currPos] as ChineseChessGrid);

                if (FoundFriendlyChess) break;
                if (FoundEnemyChess)
                {
                    res.Add(ParentGrid.ParentBoard[currPos] as ChineseChessGrid);
                    break;
                }

                currPos += dir;
            }
        }
        // Vertical rays never hit a null edge, so they stop on reaching a grid whose coord equals
        // the piece's own. For example, a piece at (4, 5) walking up reaches (4, 23), which wraps
        // to (4, 5) on another board and stops, so at most 17 cells are scanned. Horizontal rays
        // end at the null column edge instead.
        directApply(Vector2Int.up, v => (ParentGrid.ParentBoard[v].coord == ParentGrid.coord));
        directApply(Vector2Int.down, v => (ParentGrid.ParentBoard[v].coord == ParentGrid.coord));
        directApply(Vector2Int.left, v => false);
        directApply(Vector2Int.right, v => false);
        return res;
    }
}

public class P_LoopChineseChess_Jiang : LoopChineseChessPieceBase
{
    /// <summary>
    /// Each box spans columns 3 to 5 and five rows around that side's back rank.
    /// </summary>
    static Vector2Int minBlack = new Vector2Int(3, 3);
    static Vector2Int maxBlack = new Vector2Int(5, 7);
    static Vector2Int minRed = new Vector2Int(3, 12);
    static Vector2Int maxRed = new Vector2Int(5, 16);

    public override List<ChineseChessGrid> GetMoveable()
    {
        string BLACKSIDENAME = "黑方";
        List<ChineseChessGrid> res = new();
        // Any owner name other than the black side's gets the red box.
        var min = owner.pawnName == BLACKSIDENAME ? minBlack : minRed;
        var max = owner.pawnName == BLACKSIDENAME ? maxBlack : maxRed;

        foreach (var v in Default())
        {
            bool FoundFriendlyChess = ((v as ChineseChessGrid).Piece != null) && (v as ChineseChessGrid).Piece.owner.pawnName == owner.pawnName;
            if (InRange(v.coord, min, max) && !FoundFriendlyChess)
            {
                res.Add(v as ChineseChessGrid);
            }
        }

        return res;
    }
}

public class P_LoopChineseChess_Ma : LoopChineseChessPieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        ChineseChessGrid ChineseParentGrid = ParentGrid as ChineseChessGrid;

        List<ChineseChessGrid> res = new();
        var myCoord = ChineseParentGrid.coord;

        // The parts of dir with size 2 are halved to give the leg step, and the block is target
        // minus that step. For example, dir (1, 2) makes target = myCoord + (1, 2), shrinks dir to
        // (1, 1), and sets block = myCoord + (0, 1), the cell next to the piece in the long
        // direction.
        void Do(Vector2Int dir)
        {
            //dir 就是最后马跳出去的坐标
            //占位的棋子反而是dir坐标除以2得到的结果
            Vector2Int target = myCoord + dir;
            if (Mathf.Abs(dir.x) > 1)
            {
                dir.x /= 2;
            }
            if (Mathf.Abs(dir.y) > 1)
            {
                dir.y /= 2;
            }
            Vector2Int block = target - dir;

            bool Found = ChineseParentGrid.ParentBoard[target] != null;
            bool FoundCanMoveTo = Found && (ChineseParentGrid.ParentBoard[target].Piece == null);
            bool FoundFriendlyChess = Found && !FoundCanMoveTo && ChineseParentGrid.ParentBoard[target].Piece.owner.pawnName == owner.pawnName;
            bool FoundEnemyChess = Found && !FoundCanMoveTo && ChineseParentGrid.ParentBoard[target].Piece.owner.pawnName != owner.pawnName;
            // A block cell that falls off the column edge counts as not blocking.
            bool FoundBlock = (ChineseParentGrid.ParentBoard[block] != null) && (ChineseParentGrid.ParentBoard[block].Piece != null);
            if ((FoundCanMoveTo || FoundEnemyChess) && !FoundBlock)
            {
                res.Add(ChineseParentGrid.ParentBoard[target] as ChineseChessGrid);
            }

        }

        Do(new Vector2Int(1, 2));
        Do(new Vector2Int(2, 1));
        Do(new Vector2Int(-1, 2));
        Do(new Vector2Int(-2, 1));
        Do(new Vector2Int(-1, -2));
        Do(new Vector2Int(-2, -1));
        Do(new Vector2Int(1, -2));
        Do(new Vector2Int(2, -1));

        return res;
    }
}

public class P_LoopChineseChess_Pao : LoopChineseChessPieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        List<ChineseChessGrid> res = new();
        var myCoord = ParentGrid.coord;
        // Before the first piece it adds empty cells. The first piece of either side becomes the
        // screen and is skipped. After the screen, empty cells are passed over, the first enemy is
        // added and ends the ray, and a friendly piece ends it. Vertical rays use the same
        // full-lap stop as Che.
        void directApply(Vector2Int dir, StopCondition stopRules)
        {
            Vector2Int currPos = myCoord + dir;
            bool hit = false;
            while (true)
            {
                bool Found = ParentGrid.ParentBoard[currPos] != null;
                bool FoundCanMoveTo = Found && (ParentGrid.ParentBoard[currPos] as ChineseChessGrid).Piece == null;
                bool FoundFriendlyChess = Found && !FoundCanMoveTo && ParentGrid.ParentBoard[currPos].Piece.owner.pawnName == owner.pawnName;
                bool FoundEnemyChess = Found && !FoundCanMoveTo && ParentGrid.ParentBoard[currPos].Piece.owner.pawnName != owner.pawnName;
                if (!Found) break;
                if (stopRules(currPos)) break;
                // The screen itself is never added, even if it is an enemy.
                if (hit && FoundFriendlyChess) break;

                if (!hit)
                {
                    if (FoundCanMoveTo) res.Add(ParentGrid.ParentBoard[currPos] as ChineseChessGrid);
                    if (FoundFriendlyChess || FoundEnemyChess)
                    {
                        hit = true;
                        currPos += dir;
                        continue;
                    }
                }
                else
                {
                    if (FoundEnemyChess)
                    {
                        res.Add(ParentGrid.ParentBoard[currPos] as ChineseChessGrid);
                        break;
                    }
                }
                currPos += dir;
            }
        }
        directApply(Vector2Int.up, v => (ParentGrid.ParentBoard[v].coord == ParentGrid.coord));
        directApply(Vector2Int.down, v => (ParentGrid.ParentBoard[v].coord == ParentGrid.coord));
        directApply(Vector2Int.left, v => false);
        directApply(Vector2Int.right, v => false);
        return res;
    }
}

public class P_LoopChineseChess_Shi : LoopChineseChessPieceBase
{
    static Vector2Int minBlack = new Vector2Int(3, 3);
    static Vector2Int maxBlack = new Vector2Int(5, 7);
    static Vector2Int minRed = new Vector2Int(3, 12);
    static Vector2Int maxRed = new Vector2Int(5, 16);

    public override List<ChineseChessGrid> GetMoveable()
    {
        string BLACKSIDENAME = "黑方";
        List<ChineseChessGrid> res = new();
        var min = owner.pawnName == BLACKSIDENAME ? minBlack : minRed;
        var max = owner.pawnName == BLACKSIDENAME ? maxBlack : maxRed;
        // Keeps a diagonal neighbour only if it lies inside the owner's box and holds no friendly
        // piece.
        void Do(Vector2Int coord)
        {
            bool FoundFriendlyChess = ((ParentGrid.ParentBoard[coord] as ChineseChessGrid).Piece != null) && (ParentGrid.ParentBoard[coord] as ChineseChessGrid).Piece.owner.pawnName == owner.pawnName;
            if (InRange(coord, min, max) && !FoundFriendlyChess)
            {
                res.Add(ParentGrid.ParentBoard[coord] as ChineseChessGrid);
            }
        }

        Vector2Int coord = ParentGrid.coord;

        Vector2Int target1, target2, target3, target4;
        target1 = target2 = target3 = target4 = coord;

        target1.x--; target1.y++;
        target2.x--; target2.y--;
        target3.x++; target3.y++;
        target4.x++; target4.y--;

        Do(target1); Do(target2); Do(target3); Do(target4);

        return res;
    }
}

public class P_LoopChineseChess_Xiang : LoopChineseChessPieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        List<ChineseChessGrid> res = new();
        // A target off the column edge is skipped first, and one across the river is rejected
        // next.
        void Do(Vector2Int coord)
        {
            if (ParentGrid.ParentBoard[coord] == null) return;

            if (CrossRiver(ParentGrid as ChineseChessGrid, ParentGrid.ParentBoard[coord] as ChineseChessGrid)) return;
            // The block is the midpoint of the jump. For example, a jump from (2, 5) to (0, 7)
            // gives (2, 12) / 2 = (1, 6). Rows past the board ends wrap through the indexer like
            // any other cell.
            Vector2Int blockCoord = (coord + ParentGrid.coord) / 2;
            bool FoundBlock = (ParentGrid.ParentBoard[blockCoord].Piece != null);
            bool FoundFriendlyChess = ((ParentGrid.ParentBoard[coord] as ChineseChessGrid).Piece != null) && (ParentGrid.ParentBoard[coord] as ChineseChessGrid).Piece.owner.pawnName == owner.pawnName;
            // IsValid only checks the column, which the null test above already covered.
            if (IsValid(coord) && !FoundFriendlyChess && !FoundBlock)
            {
                res.Add(ParentGrid.ParentBoard[coord] as ChineseChessGrid);
            }
        }

        Vector2Int coord = ParentGrid.coord;

        Vector2Int target1, target2, target3, target4;
        target1 = target2 = target3 = target4 = coord;

        target1.x -= 2; target1.y += 2;
        target2.x -= 2; target2.y -= 2;
        target3.x += 2; target3.y += 2;
        target4.x += 2; target4.y -= 2;

        Do(target1); Do(target2); Do(target3); Do(target4);

        return res;
    }
}
