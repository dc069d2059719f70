using System.Collections.Generic;
using System.Linq;
using AYellowpaper.SerializedCollections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Ui;

/// <summary>Go_12: Go on the twelve faces of a rhombic dodecahedron at the origin, seen from -z.</summary>
public static partial class Games
{
    /// <summary>The solid's corners: the six axis points (degree 4), then the eight cube corners (degree 3).</summary>
    public static readonly Vector3[] Go12Corners = new[] { 0, 1, 2 }.SelectMany(a => new[] { 2, -2 }.Select(s => { var v = Vector3.zero; v[a] = s; return v; }))
        .Concat(from x in new[] { 1, -1 } from y in new[] { 1, -1 } from z in new[] { 1, -1 } select new Vector3(x, y, z)).ToArray();

    /// <summary>Each face's corners in perimeter order (axis point, cube corner, axis point, cube corner), wound so that the stones' up points outwards.</summary>
    public static readonly int[][] Go12Faces = Go12FaceCorners();

    static int[][] Go12FaceCorners()
    {
        var faces = new List<int[]>();
        var c = Go12Corners;
        for (int a = 0; a < 6; a++)
        {
            for (int b = a + 1; b < 6; b++)
            {
                if (a / 2 == b / 2) continue;
                var cube = Enumerable.Range(6, 8).Where(i => (c[i] - c[a]).sqrMagnitude == 3 && (c[i] - c[b]).sqrMagnitude == 3).ToArray();
                bool outwards = Vector3.Dot(Vector3.Cross(c[cube[0]] - c[a], c[b] - c[a]), c[a] + c[b]) > 0;
                faces.Add(outwards ? new[] { a, cube[0], b, cube[1] } : new[] { a, cube[1], b, cube[0] });
            }
        }
        return faces.ToArray();
    }

    /// <summary>A black and white stone: child 0 black, 1 white, 2 the count's cross (a SpriteRenderer), all hidden.</summary>
    internal static GameObject BWPieceStone()
    {
        var go = new GameObject();
        go.AddComponent<BWPiece>();
        Node("black", go.transform, false);
        Node("white", go.transform, false);
        Add<SpriteRenderer>("cross", go.transform, false);
        return go;
    }

    static partial void AddGo12()
    {
        var stone = Resources.Register("BWPiece", BWPieceStone);
        var label = Resources.Register("Go12FaceText", () => { var go = new GameObject(); go.AddComponent<Text>(); return go; });
        Scene(ChessGameType.Go_12, () => Go12(stone, label));
        MenuEntry(new RoomUnique { type = ChessGameType.Go_12 }, "十二面围棋", "Go on the solid");
        MenuEntry(new RoomUnique { type = ChessGameType.Go_12, isMini = true }, "十二面围棋(迷你)", "Go on the solid (mini)");
    }

    /// <summary>The Go games' UI: GameUIBase's panels, the rotate EventTriggers, pass, count, end, the counters and the score panel.</summary>
    internal static T GoUI<T>(Vector3 cameraPosition, Vector3 cameraEuler, params string[] rotate) where T : Go_12_GameUI
    {
        var ui = GameUI<T>(cameraPosition, cameraEuler);
        var canvas = ui.transform;
        ui.btn_rotate = rotate.Select(n => Add<EventTrigger>(n, canvas)).ToArray();
        ui.btn_giveUp = Button(canvas, "btn_giveUp", "停一手", "Pass");
        ui.btn_calculate = Button(canvas, "btn_calculate", "数子", "Count");
        ui.btn_gameOver = Button(canvas, "btn_gameOver", "终局", "End game");
        ui.txt_blackCounter = Label(canvas, "txt_blackCounter", "");
        ui.txt_whiteCounter = Label(canvas, "txt_whiteCounter", "");
        ui.txt_panel_over_score = Label(ui.panel_over.transform, "txt_score", "");
        ui.panel_score = Node("panel_score", canvas, false);
        ui.txt_blackScore = Label(ui.panel_score.transform, "txt_blackScore", "");
        ui.txt_whiteScore = Label(ui.panel_score.transform, "txt_whiteScore", "");
        ui.btn_closeScore = Button(ui.panel_score.transform, "btn_closeScore", "关闭", "Close");
        return ui;
    }

    static void Go12(GameObject stone, GameObject label)
    {
        var ui = GoUI<Go_12_GameUI>(new Vector3(0, 0, -8), Vector3.zero, "btn_down", "btn_left", "btn_up", "btn_right");

        var manager = Add<GO_12_GameManager>("GameManager");
        manager.gameType = ChessGameType.Go_12;
        manager.allPawns = new[] { Side("黑子"), Side("白子") };

        var model = Add<Go_12_ModelMgr>("Model");
        var corners = Go12Corners.Select((p, i) => { var t = Node("corner" + i, model.transform).transform; t.position = p; return t; }).ToArray();
        model.faces = Go12Faces.Select(f => new Face { verts = f.Select(i => corners[i]).ToArray(), grids = new SerializedDictionary<Vector2Int, FaceChessGrid>() }).ToArray();
        model.mat = new Material();
        model.lineMat = new Material();
        model.chessPrefab = stone;
        model.textPrefab = label;
    }
}
