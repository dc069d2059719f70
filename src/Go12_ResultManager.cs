/*
 * Scores a finished Go board whose cells are ChessGridBase objects and whose adjacency comes only
 * from the GetNeighbors delegates passed in. CalculateResult copies every cell's state into a
 * dictionary and then repeats passes until a pass removes nothing. Each pass splits the board into
 * same-state clusters, gives each empty cluster an owner and a false-eye flag through
 * AnalyzeRegionOwner, and blanks the strings that IsDead judges dead. It then counts each colour's
 * stones plus the empty regions that border only that colour. The other public methods are
 * standalone flood fills for surrounding, liberties and eye checks, and none of them changes a
 * cell's State.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 判断是否被包围核心代码
/// </summary>
public static class Go12_ResultManager
{
    /// <summary>
    /// Flood-fills depth first from chessGrid through every cell not of the given colour, so black
    /// passes through empty and white cells. The area counts as surrounded while it stays under
    /// half of totalGrids. For totalGrids 101 the limit is 50: a 49-cell area returns true with
    /// connected set to it, while reaching 50 stops the search and returns false with connected
    /// null. chessGrid itself joins the set only if a neighbour leads back to it.
    /// </summary>
    public static bool IsSurroundedBy(int totalGrids, GetNeighbors getNeighbors, ChessGridBase chessGrid, bool black, out HashSet<ChessGridBase> connected)
    {
        int totalGridsHalf = totalGrids / 2;

        Stack<ChessGridBase> stack = new Stack<ChessGridBase>();
        HashSet<ChessGridBase> vis = new HashSet<ChessGridBase>();

        stack.Push(chessGrid);

        while (stack.Count > 0 && vis.Count < totalGridsHalf)
        {
            var topChessGrid = stack.Pop();

            // 遍历该棋子的相邻棋子
            var neighbors = getNeighbors(topChessGrid);
            foreach (var gridBase in neighbors)
            {
                if ((gridBase.State != GridBWState.Black && black) ||
                    (gridBase.State != GridBWState.White && !black))
                {
                    if (!vis.Contains(gridBase))
                    {
                        vis.Add(gridBase);
                        stack.Push(gridBase);
                    }
                }
            }
        }

        if (vis.Count >= totalGridsHalf)
        {
            connected = null;
            return false;
        }
        else
        {
            connected = vis;
            return true;
        }
    }

    /// <summary>
    /// 判断大的哈希表是否包含小的哈希表所有的元素
    /// </summary>
    /// <param name="big"></param>
    /// <param name="small"></param>
    /// <returns></returns>
    public static bool HashsetContains(HashSet<ChessGridBase> big, HashSet<ChessGridBase> small)
    {
        // An empty small set returns true, and the first element missing from big returns false at
        // once.
        foreach (var chessGrid in small)
        {
            if (!big.Contains(chessGrid))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Fills empty cells depth first from source, with the same half-board cap as IsSurroundedBy,
    /// and returns true when the area stays under that cap. Every occupied cell met along the way
    /// is added to bounds, which is filled in place, so the caller's set holds those border cells
    /// even on a false return.
    /// </summary>
    public static bool Extend(int totalGrids, GetNeighbors getNeighbors, ChessGridBase source, HashSet<ChessGridBase> bounds, out HashSet<ChessGridBase> extend)
    {
        int totalGridsHalf = totalGrids / 2;
        extend = new HashSet<ChessGridBase>();
        Stack<ChessGridBase> stack = new Stack<ChessGridBase>();
        stack.Push(source);

        while (stack.Count > 0 && extend.Count < totalGridsHalf)
        {
            var topChessGrid = stack.Pop();

            // 遍历该棋子的相邻棋子
            var neighbors = getNeighbors(topChessGrid);
            foreach (var gridBase in neighbors)
            {
                // 只处理空棋子
                if (gridBase.State == GridBWState.Null && !extend.Contains(gridBase))
                {
                    extend.Add(gridBase);
                    stack.Push(gridBase);
                }
                // 包围边界
                if (gridBase.State != GridBWState.Null)
                {
                    bounds.Add(gridBase);
                }
            }
        }

        // 超过了一半的棋片总数，不存在包围空间
        if (extend.Count >= totalGridsHalf)
        {
            extend = null;
            bounds = null;
            return false;
        }
        return true;
    }

    /// <summary>
    /// 判断棋子棋子是不是已经活了
    /// </summary>
    /// <param name="getNeighbors"></param>
    /// <param name="getbiasNeighbors"></param>
    /// <param name="chessGrid"></param>
    /// <param name="connectedAliveChess"></param>
    /// <returns></returns>
    public static bool IsAlive(GetNeighbors getNeighbors, GetNeighbors getbiasNeighbors, ChessGridBase chessGrid, out List<ChessGridBase> connectedAliveChess)
    {
        //判断颜色
        bool black = (chessGrid.State == GridBWState.Black);
        //用于维护相连的棋子
        HashSet<ChessGridBase> vis = new HashSet<ChessGridBase>();
        // Collects the string depth first over neighbours in chessGrid's state. chessGrid enters
        // vis only when a neighbour leads back to it, so a lone stone with no same-coloured
        // neighbour leaves vis empty and is never judged alive.
        Stack<ChessGridBase> stack = new Stack<ChessGridBase>();
        stack.Push(chessGrid);
        while (stack.Count > 0)
        {
            var topChessGrid = stack.Pop();

            // 遍历该棋子的相邻棋子
            var neighbors = getNeighbors(topChessGrid);
            foreach (var gridBase in neighbors)
            {
                if (gridBase.State == chessGrid.State && !vis.Contains(gridBase))
                {
                    vis.Add(gridBase);
                    stack.Push(gridBase);
                }
            }
        }

        // 用于维护当前棋子的连边空格子
        HashSet<ChessGridBase> eyeGridBases = new HashSet<ChessGridBase>();
        // Each empty cell touching any stone of the string becomes an eye candidate; the set keeps
        // a cell shared by several stones from being counted twice.
        foreach (var visGridBase in vis)
        {
            // 获取相邻棋子
            var neighbors = getNeighbors(visGridBase);
            foreach (var gridBase in neighbors)
            {
                // 未放置棋子并且不与其他重合
                if (gridBase.State == GridBWState.Null)
                {
                    eyeGridBases.Add(gridBase);
                }
            }
        }

        int cnt = 0;
        // 统计眼
        foreach (var gridBase in eyeGridBases)
        {
            if (IsRealEye(getNeighbors, getbiasNeighbors, gridBase, black))
            {
                cnt++;
            }
        }

        // The string lives when two or more candidates pass IsRealEye; otherwise the out list is
        // null.
        if (cnt >= 2)
        {
            //返回棋子连接体
            connectedAliveChess = vis.ToList();
            return true;
        }
        else 
        {
            connectedAliveChess = null;
            return false;
        }
    }

    /// <summary>
    /// 判断是否是真的眼
    /// </summary>
    /// <param name="chessGrid"></param>
    /// <returns></returns>
    public static bool IsRealEye(GetNeighbors getNeighbors, GetNeighbors getBiasNeighbours, ChessGridBase chessGrid, bool black)
    {
        //只判断真眼
        //直接取相邻邻居
        var neighbors = getNeighbors(chessGrid);
        //遍历相邻棋子
        foreach (var gridBase in neighbors)
        {
            // Every orthogonal neighbour must be in the player's colour; a single empty or enemy
            // neighbour rejects the eye.
            if ((gridBase.State != GridBWState.Black && black) ||
                (gridBase.State != GridBWState.White && !black))
            {
                return false;
            }
        }

        // At most one cell returned by the diagonal delegate may be something other than the
        // player's colour. If the delegate returns 4 cells, 3 must be own-coloured.
        var biasNeighbors = getBiasNeighbours(chessGrid);

        //空格子外侧的棋子，不一定正好是8块
        int nGrid = 0;
        foreach (var gridBase in biasNeighbors)
        {
            if ((gridBase.State == GridBWState.Black && black) ||
                (gridBase.State == GridBWState.White && !black))
            {
                nGrid++;
            }
        }
        if(nGrid >= biasNeighbors.Count - 1)
        {
            return true;
        } 
        return false;
    }

    /// <summary>
    /// Counts the liberties of the string holding startGrid by recursive depth-first search.
    /// excluded marks stones already walked, emptyGrid gathers distinct empty neighbours, and count
    /// is emptyGrid's size at the end. Both sets are shared through the recursion, so cells already
    /// in the emptyGrid passed in are included in the count.
    /// </summary>
    public static void GetQi(GetNeighbors getNeighbors, ChessGridBase startGrid, HashSet<ChessGridBase> excluded, HashSet<ChessGridBase> emptyGrid, out int count)
    {
        var currentState = startGrid.State;

        // 如果当前节点已经访问过则收集的空格数等于当前已有的空格子
        // 因为所有的空格子都和start_grid的状态相同所有就算气
        if (excluded.Contains(startGrid))
        {
            count = emptyGrid.Count;
            return;
        }

        excluded.Add(startGrid);
        var currentNeighbs = getNeighbors(startGrid);
        foreach (var neigh in currentNeighbs)
        {
            // 找到空格子状态
            if (neigh.State == GridBWState.Null && !emptyGrid.Contains(neigh))
            {
                emptyGrid.Add(neigh);
            }
            // 相邻格子状态和当前节点状态一样且没有被访问过
            // 则继续收集气
            else if (neigh.State == currentState && !excluded.Contains(neigh))
            {
                // This call's count is overwritten by the final assignment, which reads the shared
                // emptyGrid.
                GetQi(getNeighbors, neigh, excluded, emptyGrid, out count);
            }
        }
        count = emptyGrid.Count;
    }

    public static void CalculateResult(List<ChessGridBase> allGrids, GetNeighbors getNeighbors, GetNeighbors getBiasNeighbors, out HashSet<ChessGridBase> totalBlackArea, out HashSet<ChessGridBase> totalWhiteArea)
    {
        totalBlackArea = new HashSet<ChessGridBase>();
        totalWhiteArea = new HashSet<ChessGridBase>();

        // 1. 初始化数据
        Dictionary<ChessGridBase, GridBWState> boardState = new Dictionary<ChessGridBase, GridBWState>();
        foreach (var grid in allGrids)
        {
            // Removals change only this copy, never the cells' own State.
            boardState[grid] = grid.State;
        }

        // 2. 迭代提子循环
        bool stable = false;
        // stable is true when a pass removed nothing. The loop repeats after every pass that
        // removed a string. Each repeat empties at least one stone, so it ends.
        while (!stable)
        {
            stable = true;

            // Clusters are rebuilt every pass because strings removed in the last pass merge empty
            // regions.
            HashSet<ChessGridBase> totalVisited = new HashSet<ChessGridBase>();
            List<Cluster> allStrings = new List<Cluster>();
            List<Cluster> allEmptyRegions = new List<Cluster>();

            // 扫描所有棋子，构建棋子串 (Strings) 和空白区域 (Regions)
            foreach (var grid in allGrids)
            {
                if (totalVisited.Contains(grid)) continue;

                // 获取连通块
                var visiteds = GetConnectedComponent(grid, boardState, getNeighbors, totalVisited);
                var cluster = new Cluster(boardState[grid], visiteds);
                if (cluster.type == GridBWState.Null)
                {
                    allEmptyRegions.Add(cluster);
                }
                else
                {
                    allStrings.Add(cluster);
                }
            }

            // 3. 分析空白区域归属和制造假眼
            foreach (var region in allEmptyRegions)
            {
                // Owners and false-eye flags reflect the board as it stood at the start of this
                // pass.
                AnalyzeRegionOwner(region, boardState, getNeighbors, getBiasNeighbors);
            }

            // 4. 分析棋子生死并提子
            foreach (var str in allStrings)
            {
                // 与最大活棋算法类似
                // 找出棋子串相邻的空白区域
                // 如果所有相邻空白区域归属为敌方，则该棋子串为目标棋子
                // 如果共用一个区块则用大眼边活棋算法计算该区块是否可活
                // 如果不可以活棋则为目标棋子
                if (IsDead(str, allEmptyRegions, boardState, getNeighbors))
                {
                    foreach (var gridInString in str.members)
                    {
                        boardState[gridInString] = GridBWState.Null;
                    }
                    stable = false;
                }
            }
        }

        // 5. 最终实地计算
        HashSet<ChessGridBase> finalVisited = new HashSet<ChessGridBase>();

        // Each component is counted once. Stones count for their own colour, and an empty
        // component counts only when it touches a single colour, so neutral points go to nobody.
        foreach (var grid in allGrids)
        {
            if (finalVisited.Contains(grid)) continue;

            GridBWState state = boardState[grid];
            List<ChessGridBase> territory = GetConnectedComponent(grid, boardState, getNeighbors, finalVisited);

            if (state == GridBWState.Black)
            {
                foreach (var grid_ in territory)
                    totalBlackArea.Add(grid_);
            }
            else if (state == GridBWState.White)
            {
                foreach (var grid_ in territory)
                    totalWhiteArea.Add(grid_);
            }
            else
            {
                var cluster = new Cluster(GridBWState.Null, territory);
                AnalyzeRegionOwner(cluster, boardState, getNeighbors, getBiasNeighbors);
                if (cluster.owner == GridBWState.Black)
                {
                    foreach (var grid_ in territory)
                        totalBlackArea.Add(grid_);
                }
                else if (cluster.owner == GridBWState.White)
                {
                    foreach (var grid_ in territory)
                        totalWhiteArea.Add(grid_);
                }
            }
        }
    }
    /// <summary>
    /// A connected group of cells sharing one working state; type holds Black, White or Null.
    /// AnalyzeRegionOwner fills owner and isFalseEye for empty regions.
    /// </summary>
    class Cluster
    {
        public GridBWState type; // "string" 或 "empty"
        public List<ChessGridBase> members;

        public GridBWState owner = GridBWState.Null; // 空区域归属
        public bool isFalseEye = false; // 是否为假眼

        public Cluster(GridBWState type, List<ChessGridBase> members)
        {
            this.type = type;
            this.members = members;
        }
    }
    /// <summary>
    /// Breadth-first fill over neighbours whose working state equals start's; returns the cells in
    /// visit order and skips neighbours that are not keys in boardState. Every cell reached is also
    /// added to totalVisited, which callers share across calls so each cell starts at most one
    /// component.
    /// </summary>
    static List<ChessGridBase> GetConnectedComponent(ChessGridBase start, Dictionary<ChessGridBase, GridBWState> boardState, GetNeighbors getNeighbors, HashSet<ChessGridBase> totalVisited)
    {
        List<ChessGridBase> visited = new List<ChessGridBase>();
        Queue<ChessGridBase> queue = new Queue<ChessGridBase>();

        GridBWState targetState = boardState[start];
        queue.Enqueue(start);
        totalVisited.Add(start);
        visited.Add(start);

        HashSet<ChessGridBase> visiteds = new HashSet<ChessGridBase>();
        visiteds.Add(start);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            var neighbors = getNeighbors(current);
            foreach (var neighbor in neighbors)
            {
                // 只处理状态相同的邻居
                // 已经是同一个颜色或者是空格就继续寻找
                if (boardState.ContainsKey(neighbor) && boardState[neighbor] == targetState)
                {
                    if (!visiteds.Contains(neighbor))
                    {
                        visiteds.Add(neighbor);
                        totalVisited.Add(neighbor);
                        visited.Add(neighbor);
                        queue.Enqueue(neighbor);
                    }
                }
            }
        }

        return visited;
    }
    /// <summary>
    /// owner becomes the only colour touching the region, or Null when it touches both or neither.
    /// Unlike GetConnectedComponent, these lookups assume every neighbour is a key in boardState.
    /// </summary>
    static void AnalyzeRegionOwner(Cluster region, Dictionary<ChessGridBase, GridBWState> boardState, GetNeighbors getNeighbors, GetNeighbors getBiasNeighbors)
    {
        bool touchesBlack = false;
        bool touchesWhite = false;

        // 1. 判断占地权 (Neutral 或 Owned)
        foreach (var grid in region.members)
        {
            var neighbors = getNeighbors(grid);
            foreach (var neighbor in neighbors)
            {
                GridBWState st = boardState[neighbor];
                if (st == GridBWState.Black) touchesBlack = true;
                if (st == GridBWState.White) touchesWhite = true;
            }
        }

        if (touchesBlack && !touchesWhite) region.owner = GridBWState.Black;
        else if (!touchesBlack && touchesWhite) region.owner = GridBWState.White;
        else region.owner = GridBWState.Null; // Dame

        // 2. 判断假眼
        if (region.members.Count == 1 && region.owner != GridBWState.Null)
        {
            var grid = region.members[0];

            var neighbors = getNeighbors(grid); //四边相邻
            var biasNeighbours = getBiasNeighbors(grid);//八边相邻
            int count = 0;
            GridBWState enemyColor = region.owner == GridBWState.Black ? GridBWState.White : GridBWState.Black;
            foreach (var biasNeighbor in biasNeighbours)
            {
                if (boardState[biasNeighbor] == enemyColor)
                {
                    count++;
                }
            }

            // With 4 orthogonal neighbours, 2 or more enemy-coloured diagonals set the flag. With
            // fewer neighbours, 1 is enough.
            if(neighbors.Count == 4)
            {
                if(count >= 2)
                {
                    region.isFalseEye = true;
                }
            }
            else
            {
                if (count >= 1)
                {
                    region.isFalseEye = true;
                }
            }
        }
    }
    /// <summary>
    /// Any adjacent neutral region keeps the string alive outright. Otherwise the string is dead
    /// when its own non-false-eye regions hold fewer than two cells in total, and enemy-owned
    /// regions add nothing. A string touching one own single-cell true eye scores 1 and dies, one
    /// touching a two-cell own region scores 2 and lives, and one with no adjacent region scores 0
    /// and dies.
    /// </summary>
    static bool IsDead(Cluster stoneString, List<Cluster> emptyRegions, Dictionary<ChessGridBase, GridBWState> boardState, GetNeighbors getNeighbors)
    {
        HashSet<Cluster> adjacentRegions = new HashSet<Cluster>();
        bool hasNeutral = false;
        foreach (var grid in stoneString.members)
        {
            var neighbors = getNeighbors(grid);
            foreach (var neighbor in neighbors)
            {
                if (boardState[neighbor] != GridBWState.Null) continue;

                // Linear search through every region for the one holding this empty cell.
                var region = emptyRegions.FirstOrDefault(r => r.members.Contains(neighbor));
                if (region != null)
                {
                    adjacentRegions.Add(region);
                    if (region.owner == GridBWState.Null)
                        hasNeutral = true;
                }
            }
        }
        // 如果有公用气则不用判断直接认为活棋
        if (hasNeutral) return false;

        // 统计有效眼位
        int trueEyes = 0;
        int eyeRegions = 0;
        foreach (var region in adjacentRegions)
        {
            if (region.owner == stoneString.type && !region.isFalseEye)
            {
                // 它是己方的，按大小计算
                trueEyes += region.members.Count;
                eyeRegions++;
            }
        }

        return trueEyes < 2;
    }
}
