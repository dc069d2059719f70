/*
 * Plays five-in-a-row on a 3D grid within the GameManager3D flow. A human click places a stone,
 * counts same-coloured runs along all 26 neighbour directions, and pairs opposite directions to
 * detect a line of five. It then passes the turn, records the step and notifies the room. The AI
 * picks the empty cell with the highest heuristic score: EvaluatePoint sums GetDirectionScore over
 * 13 axes, and GetDirectionScore scans both ways with CheckOneSide. The AI move then runs the same
 * win check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameManager3DWuziqi : GameManager3D
{
    protected override void TryClick(ChessGrid3D g)
    {
        base.TryClick(g);
        // After the base handling, a click on an occupied cell does nothing more.
        if (g.Piece.state != GridBWState.Null)
            return;
        GridBWState my = GetMyState();
        modelMgr3D.SetGridStateByPoint(g.coord, my,true,this.gameType);

        Dictionary<Vector3Int, int> directionAndCount = new Dictionary<Vector3Int, int>();
        bool win = false;
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                for (int k = -1; k < 2; k++)
                {
                    if (i == 0 && j == 0 && k == 0)
                        continue;

                    // i, j and k each take -1, 0 or 1, which gives 26 directions once the zero
                    // vector is skipped. Each key is unique, so Add never throws.
                    Vector3Int d = new Vector3Int(i, j, k);
                    int count = 0;
                    Vector3Int n = g.coord;
                    // The walk stops at the first cell that is off the grid or not this colour, so
                    // count is the run of consecutive own stones next to the placed one in
                    // direction d.
                    do 
                    {
                        n += d;
                        ChessGrid3D temp = modelMgr3D.Get(n);
                        if (temp != null && temp.State == my)
                            count++;
                    }
                    while (modelMgr3D.Valid(n) && modelMgr3D.Get(n).State == my);
                    directionAndCount.Add(d, count);
                }
            }
        }
        foreach (var v in directionAndCount)
        {
            foreach(var v2 in directionAndCount)
            {
                // Only opposite pairs form one line through the placed stone. For example, 2
                // stones toward +x, 2 toward -x and the new one make 5 and win. Each pair is seen
                // twice, which only sets the flag again.
                if (v.Key + v2.Key != Vector3Int.zero)
                    continue;
                if (v.Value + v2.Value + 1 >= 5)
                    win = true;
            }
        }
        NextPawn();
        CalCulateNum();
        ChessMessageManager.Instance.SendMessageToRoomPlayer(nameof(CalCulateNum));
        if (state == GameState.InGame)
            RecordStep();
        if (win && state == GameState.InGame)
        {
            GameOverWinPara(myPawnID);
        }
    }

    protected override void AIRandomMove()
    {
        // The AI plays the colour opposite to the local player's.
        GridBWState aiColor = (GetMyState() == GridBWState.Black ? GridBWState.White : GridBWState.Black);
        var bestPoint = AIWuZiQi();
        modelMgr3D.SetGridStateByPoint(bestPoint, aiColor, true,this.gameType);
        Dictionary<Vector3Int, int> directionAndCount = new Dictionary<Vector3Int, int>();
        bool win = false;
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                for (int k = -1; k < 2; k++)
                {
                    if (i == 0 && j == 0 && k == 0)
                        continue;

                    Vector3Int d = new Vector3Int(i, j, k);
                    int count = 0;
                    Vector3Int n = bestPoint;
                    do
                    {
                        n += d;
                        ChessGrid3D temp = modelMgr3D.Get(n);
                        if (temp != null && temp.State == aiColor)
                            count++;
                    }
                    while (modelMgr3D.Valid(n) && modelMgr3D.Get(n).State == aiColor);
                    directionAndCount.Add(d, count);
                }
            }
        }
        foreach (var v in directionAndCount)
        {
            foreach (var v2 in directionAndCount)
            {
                if (v.Key + v2.Key != Vector3Int.zero)
                    continue;
                if (v.Value + v2.Value + 1 >= 5)
                    win = true;
            }
        }
        CalCulateNum();
        if (state == GameState.InGame)
            RecordStep();
        if (win && state == GameState.InGame)
        {
            GameOver(myPawnID, false);
        }
    }

    // AI:计算最佳落子点
    private Vector3Int AIWuZiQi()
    {
        GridBWState humanColor = GetMyState();
        GridBWState aiColor = (humanColor == GridBWState.Black) ? GridBWState.White : GridBWState.Black;

        var grids = modelMgr3D.chessGrid3Ds;
        int w = grids.GetLength(0);
        int h = grids.GetLength(1);
        int d = grids.GetLength(2);

        // Every empty cell scores at least 0, so the first empty cell always beats -1. foundMove
        // stays false only on a full board.
        long maxScore = -1;
        Vector3Int bestPoint = Vector3Int.zero;
        bool foundMove = false;

        for (int x = 0; x < w; x++)
        {
            for (int y = 0; y < h; y++)
            {
                for (int z = 0; z < d; z++)
                {
                    // 只考虑空位
                    if (grids[x, y, z].State != GridBWState.Null)
                        continue;

                    // 计算该点的进攻和防守分数（13个方向）
                    long attackScore = EvaluatePoint(x, y, z, aiColor, grids);
                    // Scoring the cell for the human's colour as well makes blocking a strong
                    // human line worth as much as extending the AI's own.
                    long defenseScore = EvaluatePoint(x, y, z, humanColor, grids);

                    // 这里采用简单的和：Score = Attack + Defense
                    long totalScore = defenseScore + attackScore;

                    // 增加一点随机性，避免棋局单调
                    totalScore += Random.Range(0, 10);

                    // Integer Random.Range excludes its upper bound, so the bonus is 0 to 9. Base
                    // scores are all multiples of 10, so the bonus only reorders cells whose base
                    // scores are equal.
                    if (totalScore > maxScore)
                    {
                        maxScore = totalScore;
                        bestPoint = grids[x, y, z].coord;
                        foundMove = true;
                    }
                }
            }
        }

        // 如果没找到（比如满盘），返回第一个位置
        if (!foundMove && w > 0)
        {
            // 这种情况通常不应该发生，除非满盘
            return grids[0, 0, 0].coord;
        }

        return bestPoint;
    }

    // 辅助方法：计算指定颜色在(x,y,z)落子后的分数
    // 逻辑：遍历13个方向，模拟落子后的连续子数 + 阻挡情况
    private long EvaluatePoint(int x, int y, int z, GridBWState color, ChessGrid3D[,,] grids)
    {
        long scoreSum = 0;

        // Each of the 13 vectors names one axis; scanning both ways in GetDirectionScore covers
        // all 26 neighbours once.
        for (int i = 0; i < 13; i++)
        {
            int dx = directions3D[i, 0];
            int dy = directions3D[i, 1];
            int dz = directions3D[i, 2];

            // Score(P, Color) = Sum( LineScore(P, Color, DirVector) )
            scoreSum += GetDirectionScore(x, y, z, dx, dy, dz, color, grids);
        }

        return scoreSum;
    }

    // 计算在 (x,y,z) 落子后，沿 (dx,dy,dz) 方向的分值
    // 包含两端的阻塞情况
    private long GetDirectionScore(int x, int y, int z, int dx, int dy, int dz, GridBWState color, ChessGrid3D[,,] grids)
    {
        int count = 1; // 当前格子（必为空，假设已落子）
        int blockCount = 0; // 阻塞数

        // 向正方向扫描 (+d)
        CheckOneSide(x, y, z, dx, dy, dz, color, grids, ref count, ref blockCount);
        
        // 向反方向扫描 (-d)
        CheckOneSide(x, y, z, -dx, -dy, -dz, color, grids, ref count, ref blockCount);

        // 根据 count 和 blockCount 评分
        // count >= 5 -> 赢
        if (count >= 5) return 10000000; // 五连
        
        // Example: a line of four with one end blocked scores 10000, the same as an open three.
        // Any line shorter than five with both ends blocked falls through to 0.
        if (count == 4)
        {
            if (blockCount == 0) return 100000; // 活4
            if (blockCount == 1) return 10000;  // 冲4
        }
        else if (count == 3)
        {
            if (blockCount == 0) return 10000;  // 活3
            if (blockCount == 1) return 1000;   // 眠3
        }
        else if (count == 2)
        {
            if (blockCount == 0) return 1000;   // 活2
            if (blockCount == 1) return 100;    // 眠2
        }
        else if (count == 1)
        {
             if (blockCount == 0) return 10;   // 单点
        }
        
        return 0;
    }

    // 沿单向扫描
    private void CheckOneSide(int x, int y, int z, int dx, int dy, int dz, GridBWState color, ChessGrid3D[,,] grids, ref int count, ref int blockCount)
    {
        int ix = x + dx;
        int iy = y + dy;
        int iz = z + dz;

        int w = grids.GetLength(0);
        int h = grids.GetLength(1);
        int d = grids.GetLength(2);

        // Own stones extend count; the scan stops at an empty cell, an opposing stone or the grid
        // edge.
        while (ix >= 0 && ix < w && iy >= 0 && iy < h && iz >= 0 && iz < d)
        {
            ChessGrid3D g = grids[ix, iy, iz];
            if (g.State == color)
            {
                count++;
            }
            else if (g.State == GridBWState.Null)
            {
                // 空，停止
                break; 
            }
            else
            {
                // 对方子，阻塞
                blockCount++;
                break;
            }
            
            ix += dx;
            iy += dy;
            iz += dz;
        }
        
        // 边缘也是阻塞
        if (ix < 0 || ix >= w || iy < 0 || iy >= h || iz < 0 || iz >= d)
        {
            // Leaving the grid counts as a block. An opposing stone leaves the position in bounds,
            // so one side never adds two blocks. For example, a run touching the edge on one side
            // and an empty cell on the other has blockCount 1.
            blockCount++;
        }
    }


    // 3D方向定义 (13个基础方向，每个方向与其反方向构成一条完整的线)
    private readonly int[,] directions3D = new int[,]
    {
        {1,0,0}, {0,1,0}, {0,0,1},
        {1,1,0}, {1,-1,0}, {1,0,1}, {1,0,-1}, {0,1,1}, {0,1,-1},
        {1,1,1}, {1,1,-1}, {1,-1,1}, {-1,1,1}
    };
}
