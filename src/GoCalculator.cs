/*
 * Scores a Go position by area. CalculateResult groups each color's stones into chains with their
 * liberties, then runs a Benson-style pass per color to find the chains and enclosed empty regions
 * that survive, and credits those to that color. Every other stone is then credited to its own
 * color. Each remaining empty component goes to the one color it borders, and a single-point
 * component must also pass the diagonal eye test. The getNeighbors delegate defines adjacency for
 * every flood fill, while getBiasNeighbors is used only by the eye test.
 */
using System.Collections.Generic;

/// <summary>
/// 围棋目数结算：黑白方分别实现贝农(Benson)算法判断无条件活棋，剩余空域按连通性归属，双方接壤的公共区域不计入任一方。
/// </summary>
public class GoCalculator
{
    /// <summary>
    /// 计算最终领地结果：所有棋子计入己方，仅与一方接壤的空域计入该方（单点空域需为真眼），公共区域不计入任一方。
    /// </summary>
    public static void CalculateResult(List<ChessGridBase> allGrids, GetNeighbors getNeighbors, GetNeighbors getBiasNeighbors,
        out HashSet<ChessGridBase> totalBlackArea, out HashSet<ChessGridBase> totalWhiteArea)
    {
        totalBlackArea = new HashSet<ChessGridBase>();
        totalWhiteArea = new HashSet<ChessGridBase>();

        // Chains are built once per color and handed to RunBenson, so their liberties reflect the
        // board exactly as passed in; each stone of a color lands in exactly one chain.
        var blackChains = BuildChains(allGrids, getNeighbors, GridBWState.Black);
        var whiteChains = BuildChains(allGrids, getNeighbors, GridBWState.White);

        var blackResult = RunBenson(allGrids, getNeighbors, GridBWState.Black, blackChains);
        var whiteResult = RunBenson(allGrids, getNeighbors, GridBWState.White, whiteChains);

        // counted records every point already credited, so the stone pass and the empty flood fill
        // below skip what the Benson results placed.
        HashSet<ChessGridBase> counted = new HashSet<ChessGridBase>();

        foreach (var chain in blackResult.AliveChains)
        {
            foreach (var s in chain.Stones)
                if (totalBlackArea.Add(s)) counted.Add(s);
        }
        foreach (var region in blackResult.AliveRegions)
        {
            foreach (var p in region.Points)
                if (totalBlackArea.Add(p)) counted.Add(p);
        }
        foreach (var chain in whiteResult.AliveChains)
        {
            foreach (var s in chain.Stones)
                if (totalWhiteArea.Add(s)) counted.Add(s);
        }
        foreach (var region in whiteResult.AliveRegions)
        {
            foreach (var p in region.Points)
                if (totalWhiteArea.Add(p)) counted.Add(p);
        }

        // Stones that Benson did not prove alive still count for their own color; no stone is
        // removed as dead here.
        foreach (var grid in allGrids)
        {
            if (grid.State == GridBWState.None) continue;
            if (counted.Contains(grid)) continue;
            if (grid.State == GridBWState.Black) totalBlackArea.Add(grid);
            else if (grid.State == GridBWState.White) totalWhiteArea.Add(grid);
            counted.Add(grid);
        }

        HashSet<ChessGridBase> visited = new HashSet<ChessGridBase>();
        // Flood-fills each leftover empty component and records which colors it touches; counted
        // empty points are neither revisited nor enqueued.
        foreach (var grid in allGrids)
        {
            if (grid.State != GridBWState.None) continue;
            if (counted.Contains(grid)) continue;
            if (visited.Contains(grid)) continue;

            List<ChessGridBase> component = new List<ChessGridBase>();
            Queue<ChessGridBase> queue = new Queue<ChessGridBase>();
            queue.Enqueue(grid);
            visited.Add(grid);
            bool touchesBlack = false;
            bool touchesWhite = false;

            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                component.Add(cur);
                var nbs = getNeighbors(cur);
                foreach (var nb in nbs)
                {
                    if (nb.State == GridBWState.None)
                    {
                        if (!visited.Contains(nb) && !counted.Contains(nb))
                        {
                            visited.Add(nb);
                            queue.Enqueue(nb);
                        }
                    }
                    else if (nb.State == GridBWState.Black) touchesBlack = true;
                    else if (nb.State == GridBWState.White) touchesWhite = true;
                }
            }

            // Example: a three-point space bordered only by black goes entirely to black, while a
            // space bordered by both colors, or an empty board with no stones, matches neither
            // branch and stays neutral.
            if (touchesBlack && !touchesWhite)
            {
                // A lone empty point must also pass IsRealEye; if it fails, it is skipped, neither
                // credited nor marked counted.
                if (component.Count == 1 && !IsRealEye(component[0], GridBWState.Black, getBiasNeighbors)) continue;
                foreach (var g in component) totalBlackArea.Add(g);
            }
            else if (touchesWhite && !touchesBlack)
            {
                if (component.Count == 1 && !IsRealEye(component[0], GridBWState.White, getBiasNeighbors)) continue;
                foreach (var g in component) totalWhiteArea.Add(g);
            }
        }
    }

    /// <summary>
    /// 将指定颜色的棋子按同色邻接分组为棋链，并统计每条链的气。
    /// </summary>
    private static List<Chain> BuildChains(List<ChessGridBase> allGrids, GetNeighbors getNeighbors, GridBWState color)
    {
        List<Chain> chains = new List<Chain>();
        // assigned is shared across the whole scan, so a stone already reached from an earlier
        // chain's search never seeds a new chain.
        HashSet<ChessGridBase> assigned = new HashSet<ChessGridBase>();

        foreach (var grid in allGrids)
        {
            if (grid.State != color) continue;
            if (assigned.Contains(grid)) continue;

            Chain chain = new Chain();
            chain.Color = color;
            Queue<ChessGridBase> queue = new Queue<ChessGridBase>();
            queue.Enqueue(grid);
            assigned.Add(grid);

            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                chain.Stones.Add(cur);
                var nbs = getNeighbors(cur);
                foreach (var nb in nbs)
                {
                    if (nb.State == color)
                    {
                        if (!assigned.Contains(nb))
                        {
                            assigned.Add(nb);
                            queue.Enqueue(nb);
                        }
                    }
                    else if (nb.State == GridBWState.None)
                    {
                        // Liberties is a set, so an empty point bordering two of the chain's
                        // stones is counted once.
                        chain.Liberties.Add(nb);
                    }
                }
            }
            chains.Add(chain);
        }
        return chains;
    }

    /// <summary>
    /// 对指定颜色执行贝农算法，迭代删除无法同时保留两个“关键封闭区”的棋链直到稳定。
    /// </summary>
    private static BensonResult RunBenson(List<ChessGridBase> allGrids, GetNeighbors getNeighbors, GridBWState color, List<Chain> chains)
    {
        GridBWState opponent = color == GridBWState.Black ? GridBWState.White : GridBWState.Black;
        // The opponent color decides which empty components are disqualified as not enclosed.
        List<Region> regions = BuildEnclosedRegions(allGrids, getNeighbors, color, opponent, chains);

        // Both sets start full and only shrink, so the loop ends after the first pass that removes
        // nothing.
        HashSet<Chain> aliveChains = new HashSet<Chain>(chains);
        HashSet<Region> aliveRegions = new HashSet<Region>(regions);

        bool changed = true;
        while (changed)
        {
            changed = false;

            List<Chain> remove = new List<Chain>();
            foreach (var chain in aliveChains)
            {
                // Only regions still alive count toward a chain's vital total. A chain needs two
                // to stay, so a group whose only enclosed space is one vital point drops out in
                // the first pass.
                int vitalCount = 0;
                foreach (var region in aliveRegions)
                {
                    if (!region.BorderingChains.Contains(chain)) continue;
                    if (IsVital(region, chain)) vitalCount++;
                }
                if (vitalCount < 2) remove.Add(chain);
            }
            if (remove.Count > 0)
            {
                foreach (var r in remove) aliveChains.Remove(r);
                changed = true;
            }

            // A region survives only while every chain on its border is alive. Removing one chain
            // can drop a region, and on the next pass that can remove the other chains that relied
            // on it as vital.
            List<Region> removeRegion = new List<Region>();
            foreach (var region in aliveRegions)
            {
                foreach (var chain in region.BorderingChains)
                {
                    if (!aliveChains.Contains(chain))
                    {
                        removeRegion.Add(region);
                        break;
                    }
                }
            }
            if (removeRegion.Count > 0)
            {
                foreach (var r in removeRegion) aliveRegions.Remove(r);
                changed = true;
            }
        }

        return new BensonResult
        {
            AliveChains = new List<Chain>(aliveChains),
            AliveRegions = new List<Region>(aliveRegions)
        };
    }

    /// <summary>
    /// 判断某个封闭区是否为链的“关键眼”——区域所有点都位于该链的气集合中。
    /// </summary>
    private static bool IsVital(Region region, Chain chain)
    {
        // Vital means every point of the region is a liberty of this chain. For example, in a
        // two-point region where only one point touches the chain, the far point fails the check
        // and the region is not vital for that chain.
        foreach (var p in region.Points)
        {
            if (!chain.Liberties.Contains(p)) return false;
        }
        return true;
    }

    /// <summary>
    /// 将空域划分为“仅被 color 色棋链接触”的封闭连通分量，不接壤对方棋链的区域才会被保留。
    /// </summary>
    private static List<Region> BuildEnclosedRegions(List<ChessGridBase> allGrids, GetNeighbors getNeighbors, GridBWState color, GridBWState opponent, List<Chain> chains)
    {
        // Maps each stone to its chain, so that bordering stones met during the flood fill can be
        // recorded as chains.
        Dictionary<ChessGridBase, Chain> pointToChain = new Dictionary<ChessGridBase, Chain>();
        foreach (var chain in chains)
        {
            foreach (var s in chain.Stones) pointToChain[s] = chain;
        }

        List<Region> regions = new List<Region>();
        HashSet<ChessGridBase> visited = new HashSet<ChessGridBase>();

        foreach (var grid in allGrids)
        {
            if (grid.State != GridBWState.None) continue;
            if (visited.Contains(grid)) continue;

            Region region = new Region();
            Queue<ChessGridBase> queue = new Queue<ChessGridBase>();
            queue.Enqueue(grid);
            visited.Add(grid);
            // An opponent neighbor clears isEnclosed, but the search still runs to the end, so the
            // whole component is marked visited and never seeds another region.
            bool isEnclosed = true;

            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                region.Points.Add(cur);
                var nbs = getNeighbors(cur);
                foreach (var nb in nbs)
                {
                    if (nb.State == GridBWState.None)
                    {
                        if (!visited.Contains(nb))
                        {
                            visited.Add(nb);
                            queue.Enqueue(nb);
                        }
                    }
                    else if (nb.State == opponent)
                    {
                        isEnclosed = false;
                    }
                    else
                    {
                        if (nb.State == color && pointToChain.TryGetValue(nb, out Chain chain))
                        {
                            region.BorderingChains.Add(chain);
                        }
                    }
                }
            }
            // Components that touch the opponent, or that have no bordering chain of this color,
            // are not kept as regions.
            if (isEnclosed && region.BorderingChains.Count > 0) regions.Add(region);
        }
        return regions;
    }

    /// <summary>
    /// 判定一个孤立的空位是否是真眼——斜向邻居齐全（四个）时最多允许一颗对手棋，否则不允许对手棋。
    /// </summary>
    private static bool IsRealEye(ChessGridBase point, GridBWState friendColor, GetNeighbors getBiasNeighbors)
    {
        // With no diagonal delegate, or no diagonal neighbors, the point is accepted as an eye.
        if (getBiasNeighbors == null) return true;
        var nbs = getBiasNeighbors(point);
        if (nbs == null || nbs.Count == 0) return true;

        GridBWState opp = friendColor == GridBWState.Black ? GridBWState.White : GridBWState.Black;
        int oppCount = 0;
        foreach (var nb in nbs)
        {
            if (nb.State == opp) oppCount++;
        }

        // Example: a point with four diagonals and one opponent stone among them is an eye; an
        // edge point with two diagonals and one opponent stone is not.
        int allowed = nbs.Count >= 4 ? 1 : 0;
        return oppCount <= allowed;
    }

    /// <summary>
    /// 同色相连的一组棋的运行时描述，用于贝农算法的气计算。
    /// </summary>
    private class Chain
    {
        public GridBWState Color;
        public HashSet<ChessGridBase> Stones = new HashSet<ChessGridBase>();
        /// <summary>
        /// Stones and Liberties are filled by BuildChains; Liberties holds distinct empty neighbors
        /// and is what IsVital checks region points against.
        /// </summary>
        public HashSet<ChessGridBase> Liberties = new HashSet<ChessGridBase>();
    }

    /// <summary>
    /// 被同一种颜色棋子包围的空域连通分量，可能成为关键眼。
    /// </summary>
    private class Region
    {
        public HashSet<ChessGridBase> Points = new HashSet<ChessGridBase>();
        /// <summary>
        /// BorderingChains holds the same-color chains next to any point of the region; RunBenson
        /// drops the region once any of them is no longer alive.
        /// </summary>
        public HashSet<Chain> BorderingChains = new HashSet<Chain>();
    }

    /// <summary>
    /// 单方贝农算法的计算结果，给出最终存活的棋链与封闭区。
    /// </summary>
    private class BensonResult
    {
        /// <summary>
        /// Filled with copies of RunBenson's working sets when it finishes; CalculateResult only
        /// enumerates them.
        /// </summary>
        public List<Chain> AliveChains = new List<Chain>();
        public List<Region> AliveRegions = new List<Region>();
    }
}
