/*
 * Registers two chess variants, loop chess and four-seat vertical chess, with the shared Games
 * registry: for each one a scene builder, a menu entry and a set of piece prefabs. RegisterAll
 * calls both partial Add methods, and SceneRegistry runs the scene builders later, when a game is
 * loaded. Each builder makes the common game UI through GameUI, adds its own controls and the
 * shared check and promotion panels, then adds a game manager with its sides and a model manager
 * holding the board transforms. InternationalPieces works out each piece's kind from the suffix of
 * its component's class name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Ui;

/// <summary>Loop chess and four-seat vertical chess: their scenes, menu entries and pieces.</summary>
public static partial class Games
{
    // Loop chess: three 8×14 copies along z; the scroll keeps each within z -12..30.
    public const float LoopInternationalBoardZ = 3;
    // Vertical chess in 2D mode: the boards' centres lie at x ∓10, tilted 40° towards the camera.
    public const float V4PBoardX = 10, V4PTilt = 40;

    static partial void AddLoopInternationalChess()
    {
        // 白方 is the only side name here that the built-in pair list lacks. The list is static and
        // shared, so adding it once also covers the vertical game's white side.
        Language.Add("白方", "White");
        Scene(ChessGameType.Loop_InternationalChess, LoopInternationalChess);
        MenuEntry(new RoomUnique { type = ChessGameType.Loop_InternationalChess }, "循环国际象棋", "Loop chess");
        // Only the pawn has a loop-specific component. The other five are the plain classes. The
        // order of the types does not matter, because InternationalPieces matches each type by
        // name.
        InternationalPieces("Loop_InternationalChessPiece", typeof(Loop_InternationalChessPiece_Bing), typeof(InternationalChessPiece_Che),
            typeof(InternationalChessPiece_Hou), typeof(InternationalChessPiece_Ma), typeof(InternationalChessPiece_Wang), typeof(InternationalChessPiece_Xiang));
    }

    static partial void AddVertical4PInternationalChess()
    {
        Scene(ChessGameType.Vertical_4P_InternationalChess, Vertical4PInternationalChess);
        MenuEntry(new RoomUnique { type = ChessGameType.Vertical_4P_InternationalChess }, "立体四人国际象棋", "Vertical 4-player chess");
        InternationalPieces("Vertical_4P_InternationalPiece", typeof(V4P_InternationalChessPiece_Bing), typeof(V4P_InternationalChessPiece_Che),
            typeof(V4P_InternationalChessPiece_Hou), typeof(V4P_InternationalChessPiece_Ma), typeof(V4P_InternationalChessPiece_Wang), typeof(V4P_InternationalChessPiece_Xiang));
        KillEffectPrefab();
    }

    /// <summary>One prefab per type (in the order of the enum); the owner's colour goes on the SpriteRenderer at child 0.</summary>
    static void InternationalPieces(string folder, params Type[] components)
    {
        // The index into this array becomes the InternationalChessPieceType value. For example,
        // InternationalChessPiece_Che ends in "_Che", which gives index 3, so the prefab path is
        // folder/Che and the type is (InternationalChessPieceType)3. A type with none of these
        // suffixes gives index -1, and names[-1] throws.
        string[] names = { "Wang", "Hou", "Xiang", "Che", "Bing", "Ma" };
        foreach (var component in components)
        {
            var type = Array.FindIndex(names, n => component.Name.EndsWith("_" + n));
            // The factory runs only when the prefab is requested. It captures this iteration's
            // component and index.
            Resources.Register($"{folder}/{names[type]}", () =>
            {
                var go = new GameObject();
                ((InternationalChessPieceBase)go.AddComponent(component)).type = (InternationalChessPieceType)type;
                // The sprite is the object's only child, so it is child 0.
                Add<SpriteRenderer>("Sprite", go.transform);
                return go;
            });
        }
    }

    /// <summary>The check and knocked-out texts and the promotion panel: 后, 车, 马, 象 in child order.</summary>
    static void InternationalChessPanels(InternationalChess_GameUI ui)
    {
        var canvas = ui.transform;
        ui.txt_wangDanger = Label(canvas, "txt_wangDanger", "");
        ui.txt_diedPawn = Label(canvas, "txt_diedPawn", "");
        // The promotion panel starts inactive. Its four buttons are added in the child order the
        // summary gives.
        var panel = Node("panel_bingChange", canvas, false);
        Button(panel.transform, "btn_hou", "后", "Queen");
        Button(panel.transform, "btn_che", "车", "Rook");
        Button(panel.transform, "btn_ma", "马", "Knight");
        Button(panel.transform, "btn_xiang", "象", "Bishop");
        ui.panel_bingChange = panel;
    }

    static void LoopInternationalChess()
    {
        // The camera looks straight down (90° pitch). It is centred on board 0: x 3.5 is the
        // middle of columns 0..7, and z 3 + 6.5 = 9.5 is the middle of rows 0..13.
        var ui = GameUI<Loop_InternationalChessGameUI>(new Vector3(3.5f, 20, LoopInternationalBoardZ + 6.5f), new Vector3(90, 0, 0));
        var canvas = ui.transform;
        ui.e_up = Add<EventTrigger>("btn_up", canvas);
        ui.e_down = Add<EventTrigger>("btn_down", canvas);
        ui.slider_scale = Add<Slider>("slider_scale", canvas);
        InternationalChessPanels(ui);

        var manager = Add<Loop_InternationalChessGameManager>("GameManager");
        manager.gameType = ChessGameType.Loop_InternationalChess;
        // Side order is Black first, then White.
        manager.allPawns = new[] { Side("黑方"), Side("白方") };

        var model = Add<Loop_InternationalChessModelManager>("Model");
        model.chessboardTrans = new Transform[3];
        // With 14 rows per board, the boards start at z 3, -11 and 17. Their rows run -11..2,
        // 3..16 and 17..30, so the three copies continue with no gap.
        float[] offsets = { 0, -14, 14 };
        for (int i = 0; i < 3; i++)
        {
            model.chessboardTrans[i] = Board(model.transform, "Board" + i, new Vector3(0, 0, LoopInternationalBoardZ + offsets[i]), new Vector2Int(8, 14));
            Node("Origin", model.chessboardTrans[i]);
        }
    }

    static void Vertical4PInternationalChess()
    {
        // This camera is not overhead. It is pitched 30° and set back along -z to see both crossed
        // boards.
        var ui = GameUI<V4P_InternationalChessGameUI>(new Vector3(0, 15, -26), new Vector3(30, 0, 0));
        var canvas = ui.transform;
        InternationalChessPanels(ui);
        ui.btn_switch = Button(canvas, "btn_switch", "旋转\n缩放", "Rotate\nZoom");
        // No English text is given, so this label gets no Localizedtext and keeps "2D" in both
        // languages.
        ui.btn_3d = Button(canvas, "btn_3d", "2D", null);
        ui.btn_switchCam = Button(canvas, "btn_switchCam", "视角", "View");
        ui.slider_alpha = Add<Slider>("slider_alpha", canvas);
        ui.slider_alpha.value = 1;

        var manager = Add<Vertical_4P_InternationalChessGameManager>("GameManager");
        manager.gameType = ChessGameType.Vertical_4P_InternationalChess;
        // pawnInitAngles is matched to allPawns by index: white 0, red -90° about x, black 180°
        // about y, blue 90° about x.
        manager.allPawns = new[] { Side("白方"), Side("红方"), Side("黑方"), Side("蓝方") };
        manager.pawnInitAngles = new List<Vector3> { Vector3.zero, new Vector3(-90, 0, 0), new Vector3(0, 180, 0), new Vector3(90, 0, 0) };

        // Two 8×8 boards crossed at their middle rows, board 1 upright; grids one unit apart.
        var model = Add<Vertical_4P_InternationalChessModelManager>("Model");
        // Two materials, as many as the boards built below.
        model.boardMats = new[] { new Material(), new Material() };
        for (int i = 0; i < 2; i++)
        {
            var board = Board(model.transform, "Board" + i, Vector3.zero, new Vector2Int(8, 8));
            // Board 0 lies flat. Board 1 is turned -90° about x so it stands upright, crossing
            // board 0.
            board.localEulerAngles = new Vector3(-90 * i, 0, 0);
            // Board centres the collider on the grid from its corner. Here the grid is moved so it
            // is centred on the board's transform, so the collider is reset to match.
            board.GetComponent<BoxCollider>().center = Vector3.zero;
            board.gameObject.AddComponent<MeshRenderer>();
            var origin = Node("Origin", board).transform;
            // With the origin at -3.5, grids 0..7 lie symmetrically about the board centre. The
            // scale on the origin affects only its children.
            origin.localPosition = new Vector3(-3.5f, 0, -3.5f);
            origin.localScale = new Vector3(1 / 2.23f, 1, 1 / 3.8f);
        }
        // Camera.main finds this camera because GameUI gave it the MainCamera tag. That is why
        // this step must come after the GameUI call.
        var movement = Camera.main.gameObject.AddComponent<ModelMovement>();
        movement.model = model.transform;
    }
}
