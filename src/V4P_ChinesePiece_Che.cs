/*
 * Lists the grids the rook reaches along the four straight lines. Each line is walked with a
 * stack, because GetOffsetGridsCrossBoard may return several grids, so a line can go on across
 * boards. Empty grids are added and walked on. A grid with another owner's piece is added and ends
 * that path, and an own piece ends it without being added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class V4P_ChinesePiece_Che : V4P_ChinesePieceBase
{
    public override List<ChineseChessGrid> GetMoveable()
    {
        var result = new List<ChineseChessGrid>();
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                if (i == 0 && j == 0) continue;
                if (i * j != 0) continue;
                var dir = new Vector2Int(i, j);
                var currentTempGrid = ParentGrid as ChineseChessGrid;
                var stack = new Stack<ChineseChessGrid>();
                stack.Push(currentTempGrid);
                while (stack.Count != 0)
                {
                    currentTempGrid = stack.Pop();
                    var dirTemp = dir;
                    // Once the path is on the other board and faces the same way as the start
                    // grid, y is inverted for steps taken from there.
                    if (ParentGrid.forwardDir == currentTempGrid.forwardDir && ParentGrid.ParentBoard != currentTempGrid.ParentBoard)
                    {
                        dirTemp.y = -dir.y;
                    }
                    foreach (var item in (currentTempGrid as V4P_ChineseChessGrid).GetOffsetGridsCrossBoard(dirTemp))
                    {
                        if (item.Piece == null)
                        {
                            result.Add(item);
                            stack.Push(item);
                        }
                        else if (item.Piece.owner != owner)
                        {
                            result.Add(item);
                        }
                    }
                }
            }
        }
        return result;
    }
}
