using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Ui;

/// <summary>Loop_Go and Loop_Go_Hole: 3×3 copies of one looping board seen from above; the middle copy is centred on the origin.</summary>
public static partial class Games
{
    /// <summary>The holes of a map (0-3) on an n×n board: the centre, four star points, the centre 3×3, a cross at the centre.</summary>
    public static List<Vector2> LoopGoHoles(int map, int n)
    {
        int c = n / 2, d = c - (n > 9 ? 3 : 2);
        var around = from i in new[] { -1, 0, 1 } from j in new[] { -1, 0, 1 } select (i, j);
        var offsets = map switch
        {
            0 => new[] { (0, 0) },
            1 => new[] { (-d, -d), (-d, d), (d, -d), (d, d) },
            2 => around.ToArray(),
            _ => around.Where(o => o.i * o.j == 0).ToArray(),
        };
        return offsets.Select(o => new Vector2(c + o.Item1, c + o.Item2)).ToList();
    }

    /// <summary>One copy of the board, centred on its transform, with the "Origin" of point (0, 0) and "Board" colliders over its points but not its holes (a box for each run of points in a row).</summary>
    static GameObject LoopGoPart(int n, float scale, List<Vector2> holes = null)
    {
        var go = new GameObject();
        go.tag = "Board";
        go.transform.localScale = Vector3.one * scale;
        float o = (n - 1) / 2f;
        Node("Origin", go.transform).transform.localPosition = new Vector3(-o, 0, -o);
        if (holes != null)
        {
            go.AddComponent<BoardHoles>().Holes = holes;
        }
        for (int y = 0; y < n; y++)
        {
            for (int x = 0, end; x < n; x = end + 1)
            {
                for (end = x; end < n && holes?.Contains(new Vector2(end, y)) != true; end++) { }
                if (end > x)
                {
                    var box = go.AddComponent<BoxCollider>();
                    box.center = new Vector3((x + end - 1) / 2f - o, 0, y - o);
                    box.size = new Vector3(end - x, 0.1f, 1);
                }
            }
        }
        return go;
    }

    static partial void AddLoopGo()
    {
        Resources.Register("Loop_Go/Piece", BWPieceStone);
        var parts = new[] { Resources.Register("LoopGoBoard/Standard", () => LoopGoPart(19, 1)), Resources.Register("LoopGoBoard/Mini", () => LoopGoPart(9, 2.1f)) };
        Scene(ChessGameType.Loop_Go, () => LoopGo(ChessGameType.Loop_Go).AddComponent<Loop_Go_ModelManager>().partPrefabs = parts);
        MenuEntry(new RoomUnique { type = ChessGameType.Loop_Go }, "循环围棋", "Loop Go");
        MenuEntry(new RoomUnique { type = ChessGameType.Loop_Go, isMini = true }, "循环围棋(迷你)", "Loop Go (mini)");
    }

    static partial void AddLoopGoHole()
    {
        var standard = Enumerable.Range(0, 4).Select(m => Resources.Register($"LoopGoBoard/Hole{m}", () => LoopGoPart(19, 1, LoopGoHoles(m, 19)))).ToArray();
        var mini = Enumerable.Range(0, 4).Select(m => Resources.Register($"LoopGoBoard/HoleMini{m}", () => LoopGoPart(9, 2.1f, LoopGoHoles(m, 9)))).ToArray();
        Scene(ChessGameType.Loop_Go_Hole, () =>
        {
            var model = LoopGo(ChessGameType.Loop_Go_Hole).AddComponent<Loop_Go_HoleModelManager>();
            model.standard_holePrefabs = standard;
            model.mini_holePrefabs = mini;
        });
        for (int m = 0; m < 4; m++)
        {
            MenuEntry(new RoomUnique { type = ChessGameType.Loop_Go_Hole, mapId = m }, $"镂空循环围棋(地图{m + 1})", $"Loop Go with holes (map {m + 1})");
            MenuEntry(new RoomUnique { type = ChessGameType.Loop_Go_Hole, mapId = m, isMini = true }, $"镂空循环围棋(地图{m + 1}，迷你)", $"Loop Go with holes (map {m + 1}, mini)");
        }
    }

    /// <summary>The game UI with its scroll buttons (ids 0-3: right, up, left, down) and the manager; returns the node for the model manager.</summary>
    static GameObject LoopGo(ChessGameType type)
    {
        var ui = GoUI<Loop_Go_GameUI>(new Vector3(0, 16, 0), new Vector3(90, 0, 0), "btn_right", "btn_up", "btn_left", "btn_down");

        var manager = Add<Loop_Go_GameManager>("GameManager");
        manager.gameType = type;
        manager.allPawns = new[] { Side("黑子"), Side("白子") };
        return Node("Model");
    }
}
