/*
 * Scores a Go position by area. It repeatedly marks stone groups as dead, then counts each side's
 * living stones plus the empty regions that only that side borders. CalculateResult runs the loop.
 * GroupAll splits living stones into same-colour blocks with their liberties, and AnalyzeGas
 * floods empty regions and sorts them by which living colours touch them. Dead stones are treated
 * as empty everywhere, so each pass sees the regions left by earlier deaths. DataForGOTest carries
 * the board, the neighbour function, the shared dead set and an optional block to ignore into
 * every helper.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.VisualScripting;

public class GOTest
{
    /// <param name="allGrids">棋盘所有交叉点</param>
    /// <param name="getNeighbors">返回某交叉点的上下左右相邻点</param>
    /// <param name="blackTerritory">输出：黑方领土 = 黑子 + 黑子围成的空点</param>
    /// <param name="whiteTerritory">输出：白方领土 = 白子 + 白子围成的空点</param>
    public static void CalculateResult(List<ChessGridBase> allGrids, GetNeighbors getNeighbors, out HashSet<ChessGridBase> blackTerritory, out HashSet<ChessGridBase> whiteTerritory)
    {
        // ===================
        // A. 初始化
        // ===================
        DataForGOTest data;
        data.allGrids = allGrids;
        data.getNeighbors = getNeighbors;
        blackTerritory = new HashSet<ChessGridBase>();
        whiteTerritory = new HashSet<ChessGridBase>();

        // deadSet：动态“死子集合”，一开始为空
        var deadSet = new HashSet<ChessGridBase>();
        // data.dead holds the same set object as deadSet, so stones added to deadSet below are
        // seen at once by IsLogicallyEmpty and IsLivingStone in every later call.
        data.dead = deadSet;
        data.block = null;

        // ================================
        // B. 反复做“块 + 气”的判断 -> 寻找死子
        //    直到找不到更多死子为止
        // ================================
        bool foundNewDeadlySituation;
        // Each round that sets the flag adds at least one stone, because blocks only contain
        // stones not yet in deadSet. deadSet therefore grows strictly, and the loop ends after at
        // most as many rounds as there are stones.
        do
        {
            // ---------- 1) 基于当前的 deadSet 做“子块分析” ----------
            //    这里要生成两个集合：
            //    blackOwnableEmpty = 被黑子块包围且气均来自黑子块的空子集合
            //    whiteOwnableEmpty = 被白子块包围且气均来自白子块的空子集合
            AnalyzeGas(deadSet, out var blackOwnableEmpty, out var whiteOwnableEmpty, ref data);

            // ---------- 2) 判定读秒死 ----------
            //    跟以前的代码类似，只是面对的是“子块”
            foundNewDeadlySituation = false;  // 标记本轮是否找到新的死子(或死块) 
            // Blocks and their liberties are computed once per round. Liberties that a black block
            // gains from white stones killed earlier in this round are only seen in the next
            // round.
            var blocks = GroupAll(ref data);             // 扫描所有同色的“块”(无视 deadSet 的死子)

            // Within a round, white blocks are tested before black ones.
            foreach (var (blockColor, blockCells, blockLiberties) in blocks)
            {
                // -- 读秒：如果这个块是白子，且它的所有气点都在 "blackOwnableEmpty" 里，那么就判定这个白子块死亡
                if (blockColor == GridBWState.White)
                {
                    // 气总挨着本块，所以分析时不把本块算作包围者
                    data.block = blockCells;
                    // Example: a lone white stone whose four liberty points each touch only black
                    // stones and this stone gives mask 2 for each region once the stone is
                    // excluded. All four liberties become black-owned and the stone dies.
                    AnalyzeGas(deadSet, out blackOwnableEmpty, out whiteOwnableEmpty, ref data);
                    // A block with no liberties leaves this true and is judged dead.
                    bool allInBlackOwn = true;
                    foreach (var liberty in blockLiberties)
                    {
                        if (!blackOwnableEmpty.Contains(liberty))
                        {
                            allInBlackOwn = false;
                            break;
                        }
                    }
                    if (allInBlackOwn)
                    {
                        // blockCells 这整块白子都判为死
                        foreach (var s in blockCells)
                        {
                            deadSet.Add(s);
                        }
                        foundNewDeadlySituation = true;
                    }
                }
            }

            foreach (var (blockColor, blockCells, blockLiberties) in blocks)
            {
                // -- 读秒：如果这个块是黑子，且它的所有气点都在 "whiteOwnableEmpty" 里，那么就判定这个黑子块死亡
                if (blockColor == GridBWState.Black)
                {
                    // data.block is overwritten for each block, so the value left by the white
                    // pass never reaches this analysis.
                    data.block = blockCells;
                    AnalyzeGas(deadSet, out blackOwnableEmpty, out whiteOwnableEmpty, ref data);
                    bool allInWhiteOwn = true;
                    foreach (var liberty in blockLiberties)
                    {
                        if (!whiteOwnableEmpty.Contains(liberty))
                        {
                            allInWhiteOwn = false;
                            break;
                        }
                    }
                    if (allInWhiteOwn)
                    {
                        // blockCells 这整块黑子都判为死
                        foreach (var s in blockCells)
                        {
                            deadSet.Add(s);
                        }
                        foundNewDeadlySituation = true;
                    }
                }
            }

        } while (foundNewDeadlySituation);
        // ===================
        // C. 当不再有新的死子后，
        //    基于最终的 deadSet，重做一次“子块分析”，
        //    得到 blackOwnableEmpty, whiteOwnableEmpty
        // ===================
        data.block = null;
        // With data.block cleared, every living stone counts as a boundary again, giving the final
        // ownership.
        AnalyzeGas(deadSet, out var finalBlackOwnableEmpty, out var finalWhiteOwnableEmpty, ref data);

        // ===================
        // D. 在最终的对局状态下，将【黑子 + blackOwnableEmpty】 归为黑方领土
        //                        【白子 + whiteOwnableEmpty】 归为白方领土
        // ===================
        blackTerritory.AddRange(finalBlackOwnableEmpty);
        whiteTerritory.AddRange(finalWhiteOwnableEmpty);

        // 再把非死子的黑白棋也算进去
        foreach (var cell in allGrids)
        {
            // Only living stones are added here. The points of dead stones are already in an owned
            // set if their region is bordered by one colour alone. A point lands in at most one
            // territory, and points in unbordered or mixed regions land in neither.
            if (!deadSet.Contains(cell))
            {
                if (cell.State == GridBWState.Black)
                    blackTerritory.Add(cell);
                if (cell.State == GridBWState.White)
                    whiteTerritory.Add(cell);
            }
        }
    }

    /// <summary>
    /// 判断某个格子是否在当前 deadSet 中视作“空点”(State==None或在deadSet里)
    /// </summary>
    static bool IsLogicallyEmpty(ChessGridBase cell, ref DataForGOTest data)
    {
        // Null cells are neither empty nor stones, so null neighbours are skipped by both
        // predicates.
        return (cell != null) && ((cell.State == GridBWState.None) || data.dead.Contains(cell));
    }

    /// <summary>
    /// 判断某个格子是否是“活子”(黑白且不在 deadSet 中)
    /// </summary>
    static bool IsLivingStone(ChessGridBase cell, ref DataForGOTest data)
    {
        if (cell == null) return false;
        // A stone listed in data.dead counts as not living, matching IsLogicallyEmpty, which
        // counts it as empty.
        if (cell.State == GridBWState.Black || cell.State == GridBWState.White)
            return !data.dead.Contains(cell);
        return false;
    }

    /// <summary>
    /// 分析函数：找到所有“被单色活子块包围的连通空点集合”
    /// 并按“该集合仅由黑子块包围还是仅由白子块包围”分成两个输出集合
    /// </summary>
    /// <param name="deadSet">当前已标记为死子的集合 (视为空)</param>
    /// <param name="blackOwnableEmpty">输出：被黑子块包围 且 气仅来自黑子块的空点</param>
    /// <param name="whiteOwnableEmpty">输出：被白子块包围 且 气仅来自白子块的空点</param>
    static void AnalyzeGas(HashSet<ChessGridBase> deadSet,
                           out HashSet<ChessGridBase> blackOwnableEmpty,
                           out HashSet<ChessGridBase> whiteOwnableEmpty,
                           ref DataForGOTest data)
    {
        // Each unvisited logically empty cell seeds a breadth-first flood over connected empty or
        // dead cells, while the flood records which living colours border the region.
        blackOwnableEmpty = new HashSet<ChessGridBase>();
        whiteOwnableEmpty = new HashSet<ChessGridBase>();

        // 本轮已访问过的空点 (为了避免重复做BFS)
        HashSet<ChessGridBase> visited = new HashSet<ChessGridBase>();
        // The queue is shared across regions, and each flood empties it before the next one
        // starts.
        var q = new Queue<ChessGridBase>();

        foreach (var cell in data.allGrids)
        {
            if (cell == null) continue;
            // 如果这个点是空点 (或 deadSet)，且还没被访问过，则 BFS 收集其连通空区域
            if (IsLogicallyEmpty(cell, ref data) && !visited.Contains(cell))
            {
                // 收集该连通空区域
                List<ChessGridBase> emptyRegion = new List<ChessGridBase>();
                // neighborLiving记录：这个空区域邻接了哪些“活子颜色”(可能既有黑又有白)
                int neighborLiving = 0;
                // Cells are marked visited when queued, so none is queued twice or counted in two
                // regions.
                visited.Add(cell);
                q.Enqueue(cell);

                while (q.Count > 0)
                {
                    var c = q.Dequeue();
                    emptyRegion.Add(c);

                    // BFS 搜四邻
                    foreach (var nb in data.getNeighbors(c))
                    {
                        if (nb == null)
                            continue;

                        // Dead stones are walked through like empty points, so one region can span
                        // them.
                        if (IsLogicallyEmpty(nb, ref data))
                        {
                            if (!visited.Contains(nb))
                            {
                                visited.Add(nb);
                                q.Enqueue(nb);
                            }
                        }
                        else
                            // 否则如果是活子，就把它的颜色记下来
                            if (IsLivingStone(nb, ref data) && (data.block == null || !data.block.Contains(nb)))
                        {
                            // Stones in data.block are ignored here, so while a block is tested
                            // its own stones do not make its liberty regions mixed.
                            if (nb.State == GridBWState.Black)
                                neighborLiving |= 2; // bit1
                            else if (nb.State == GridBWState.White)
                                neighborLiving |= 1; // bit0
                        }
                    }
                } // end BFS

                // 获取完连通区域后，判断 neighborLiving
                // 如果只被白子(或白子+空点)包围，则归为 whiteOwnableEmpty
                // 如果只被黑子(或黑子+空点)包围，则归为 blackOwnableEmpty
                // 其他情况(不包围 或 混合)，这里不处理
                if (neighborLiving == 1) // 只看到白子
                {
                    // An empty board leaves the mask at 0, and a region touching both colours ends
                    // at 3; neither region is owned.
                    foreach (var e in emptyRegion)
                    {
                        whiteOwnableEmpty.Add(e);
                    }
                }
                else if (neighborLiving == 2) // 只看到黑子
                {
                    foreach (var e in emptyRegion)
                    {
                        blackOwnableEmpty.Add(e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 将 deadSet 里的子(黑白)与剩余活子一起做 BFS，得到所有同色块
    /// 这样可以找出“(被deadSet阻挡的)子块1, 子块2,...”以及它们的气
    /// (不判断死活，仅做分组)
    /// </summary>
    static List<(GridBWState color, List<ChessGridBase> cells, HashSet<ChessGridBase> liberties)>
        GroupAll(ref DataForGOTest data)
    {
        // Floods from each unvisited living stone through neighbours of the same colour that are
        // not dead. Logically empty neighbours, dead stones included, are collected as liberties,
        // and the set removes duplicates.
        var blocks = new List<(GridBWState color, List<ChessGridBase> cells, HashSet<ChessGridBase> liberties)>();
        HashSet<ChessGridBase> visitedStone = new HashSet<ChessGridBase>();
        Queue<ChessGridBase> q = new Queue<ChessGridBase>();

        foreach (var cell in data.allGrids)
        {
            if (cell == null)
                continue;

            if (IsLivingStone(cell, ref data) && !visitedStone.Contains(cell))
            {
                var curState = cell.State;
                List<ChessGridBase> blockStones = new List<ChessGridBase>();
                HashSet<ChessGridBase> blockLiberties = new HashSet<ChessGridBase>();

                visitedStone.Add(cell);
                q.Enqueue(cell);

                while (q.Count > 0)
                {
                    var c = q.Dequeue();
                    blockStones.Add(c);

                    foreach (var nb in data.getNeighbors(c))
                    {
                        if (nb == null)
                            continue;
                        if (IsLogicallyEmpty(nb, ref data))
                        {
                            blockLiberties.Add(nb);
                            continue;
                        }
                        // A dead stone between two same-coloured stones counts as empty, so it
                        // splits them into separate blocks.
                        if (IsLivingStone(nb, ref data) && nb.State == curState)
                        {
                            if(!visitedStone.Contains(nb))
                            {
                                visitedStone.Add(nb);
                                q.Enqueue(nb);
                            }

                        }
                    }
                }
                blocks.Add((curState, blockStones, blockLiberties));
            }
        }
        return blocks;
    }
    /// <summary>
    /// Passed by ref into every helper, and none of them writes to it. block, when set, names the
    /// stones AnalyzeGas must not count as boundaries.
    /// </summary>
    struct DataForGOTest
    {
        public HashSet<ChessGridBase> dead;
        public List<ChessGridBase> allGrids;
        public GetNeighbors getNeighbors;
        public List<ChessGridBase> block;
    }
}
