/*
 * Builds the 3D Go and 3D five-in-a-row scenes. AddGo3D registers the layer-part and stone
 * factories and fills the static materials and prefab fields. Board3D reads those fields, so
 * AddGo3D has to run before either game's scene is built. Board3D shares one UI and model layout
 * between both games and keys every Go-only difference off its type argument.
 */
using UnityEngine;
using UnityEngine.UI;
using static Ui;

/// <summary>
/// Go_3D and Wuziqi_3D: 7×7 layers (2 in a mini Go room) at y = 0, 1, …, their points at x, z = -3…3;
/// the camera orbits the origin.
/// </summary>
public static partial class Games
{
    /// <summary>
    /// Used for both the camera's position and its rotation at 907, so from 18 units back the
    /// camera sits near (0, 11.6, -13.8) and looks at the origin.
    /// </summary>
    public static readonly Quaternion Board3DCamera = Quaternion.Euler(40, 0, 0);
    /// <summary>
    /// Shared by the factories and by Board3D, so the manager and every layer part hold the very
    /// same Material instances.
    /// </summary>
    static Material planeMaterial, lineMaterial;
    static GameObject plane3D, line3D, point3D, stone3D;

    /// <summary>A shown part of a layer: a renderer that Highlight switches when the layer is hidden.</summary>
    static GameObject LayerPart(Material material)
    {
        var go = new GameObject();
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        go.AddComponent<Highlight>();
        return go;
    }

    static partial void AddGo3D()
    {
        planeMaterial = new Material();
        lineMaterial = new Material();
        plane3D = Resources.Register("Board3D/3DChessPlane", () =>
        {
            var go = LayerPart(planeMaterial);
            // A thin 1×0.01×1 collider flat in the layer.
            go.AddComponent<BoxCollider>().size = new Vector3(1, 0.01f, 1);
            return go;
        });
        line3D = Resources.Register("Board3D/Line", () => LayerPart(lineMaterial));
        // Points are made with no material.
        point3D = Resources.Register("Board3D/Point", () => LayerPart(null));
        stone3D = Resources.Register("Board3D/BWPiece", () =>
        {
            var go = BWPieceStone();
            // Only child 0 (black) and child 1 (white) get a renderer and Highlight; child 2, the
            // cross, is left unchanged.
            for (int i = 0; i < 2; i++)
            {
                go.transform.GetChild(i).gameObject.AddComponent<MeshRenderer>();
                go.transform.GetChild(i).gameObject.AddComponent<Highlight>();
            }
            return go;
        });
        Scene(ChessGameType.Go_3D, Board3D<GameManager3D_Go>);
        MenuEntry(new RoomUnique { type = ChessGameType.Go_3D }, "立体围棋", "3D Go");
        MenuEntry(new RoomUnique { type = ChessGameType.Go_3D, isMini = true }, "立体围棋(迷你)", "3D Go (mini)");
    }

    static partial void AddWuziqi3D()
    {
        Scene(ChessGameType.Wuziqi_3D, Board3D<GameManager3DWuziqi>);
        MenuEntry(new RoomUnique { type = ChessGameType.Wuziqi_3D }, "立体五子棋", "3D five in a row");
    }

    static void Board3D<T>() where T : GameManager3D
    {
        var ui = GoUI<GameUI3D>(Board3DCamera * Vector3.back * 18, Board3DCamera.eulerAngles);
        var orbit = Camera.main.gameObject.AddComponent<CamMovement>();
        orbit.pointerSensitivity = 1;
        orbit.wheelSensitivity = 10;
        var canvas = ui.transform;
        ui.btn_down = Button(canvas, "btn_down", "下一层", "Layer down");
        ui.btn_up = Button(canvas, "btn_up", "上一层", "Layer up");
        ui.btn_switch = Button(canvas, "btn_switch", "旋转\n缩放", "Rotate\nZoom");
        ui.slider_alpha = Add<Slider>("slider_alpha", canvas);
        // The pass, count and end buttons come from GoUI and are shown only for Go; five in a row
        // hides them.
        bool go = typeof(T) == typeof(GameManager3D_Go);
        foreach (var button in new[] { ui.btn_giveUp, ui.btn_calculate, ui.btn_gameOver })
        {
            button.gameObject.SetActive(go);
        }

        var manager = Add<T>("GameManager");
        // The game type comes from the same flag, so the manager type and gameType always agree.
        manager.gameType = go ? ChessGameType.Go_3D : ChessGameType.Wuziqi_3D;
        manager.allPawns = new[] { Side("黑子"), Side("白子") };
        manager.material_plane = planeMaterial;
        manager.material_line = lineMaterial;

        var model = Add<ModelMgr3D>("Model");
        // The model gets empty Mesh and Grids nodes, followed by the prefabs it builds layers
        // from.
        Node("Mesh", model.transform);
        Node("Grids", model.transform);
        model.planePrefab = plane3D;
        model.linePrefab = line3D;
        model.gridPrefab = point3D;
        model.bwPiecePrefab = stone3D;
    }
}
