/*
 * Lists the cannon's moves along the four straight lines. Each line is walked as a stack of paths
 * that can branch onto the other board through GetOffsetGridsCrossBoard.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class V4P_ChinesePiece_Pao : V4P_ChinesePieceBase
{
    /// <summary>
    /// Slides like the rook onto empty squares but captures only by jumping exactly one piece.
    /// screenStack records, for each path, whether that screen has been passed.
    /// </summary>
    public override List<ChineseChessGrid> GetMoveable()
    {
        var result = new List<ChineseChessGrid>();
        // 计算十字方向
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                if (i == 0 && j == 0) continue;
                if (i * j != 0) continue;
                var dir = new Vector2Int(i, j);
                var currentTempGrid = ParentGrid as V4P_ChineseChessGrid;
                var stack = new Stack<V4P_ChineseChessGrid>();
                // screenStack is pushed and popped in step with stack, so each queued grid carries
                // whether a piece lies between it and the cannon.
                var screenStack = new Stack<bool>();
                stack.Push(currentTempGrid);
                screenStack.Push(false);
                while (stack.Count != 0)
                {
                    currentTempGrid = stack.Pop();
                    var passedScreen = screenStack.Pop();
                    var dirTemp = dir;
                    // Inverts y the same way as the rook: once a path is on the other board and
                    // faces the same way as the cannon.
                    if (ParentGrid.forwardDir == currentTempGrid.forwardDir && ParentGrid.ParentBoard != currentTempGrid.ParentBoard)
                    {
                        dirTemp.y = -dir.y;
                    }
                    foreach (var item in currentTempGrid.GetOffsetGridsCrossBoard(dirTemp))
                    {
                        // Empty grids are always walked on, but added only before a screen. For
                        // example, along empty, own piece, empty, enemy, the first empty grid and
                        // the enemy are added, and the own piece is the screen.
                        if (item.Piece == null)
                        {
                            if (!passedScreen)
                            {
                                result.Add(item);
                                stack.Push(item);
                                screenStack.Push(passedScreen);
                            }
                            else
                            {
                                stack.Push(item);
                                screenStack.Push(passedScreen);
                            }
                        }
                        else
                        {
                            // An occupied grid after the screen ends the path and is added only if
                            // another owner holds it. Before the screen it becomes the screen and
                            // is not added.
                            if (passedScreen)
                            {
                                if (item.Piece.owner != owner)
                                {
                                    result.Add(item);
                                }
                            }
                            else
                            {
                                stack.Push(item);
                                screenStack.Push(true);
                            }
                        }
                    }
                }
            }
        }

        return result;
    }
}
