/*
 * Registers two Chinese chess variants, each with a scene builder, menu entries and piece prefab
 * factories keyed by resource path. The scene builders set up the camera and UI, a game manager
 * with its sides, and a model with one or two 9×10 boards. chineseKinds supplies the piece kinds
 * and path names for both variants. KillEffectPrefab and CentredChineseBoard are shared by both.
 * The factories are lambdas, so a piece object is only built when its path is loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

/// <summary>Double-layer Chinese chess (one 9×10 board, stacks of two) and four-seat Chinese chess (two crossed boards).</summary>
public static partial class Games
{
    /// <summary>Both games' boards are centred on the world origin: grid (x, y) sits at (x - 4, 0, y - 4.5) of its board.</summary>
    public static readonly Vector3 ChineseBoardOrigin = new Vector3(-4, 0, -4.5f);

    /// <summary>
    /// The order matches the ChinesePieceType declaration, and the names complete resource paths
    /// such as "DL_ChinesePiece/Che". The four-seat loop pairs this table with its component array
    /// by index.
    /// </summary>
    static readonly (ChinesePieceType type, string name)[] chineseKinds =
    {
        (ChinesePieceType.车, "Che"), (ChinesePieceType.马, "Ma"), (ChinesePieceType.象, "Xiang"), (ChinesePieceType.士, "Shi"),
        (ChinesePieceType.将, "Jiang"), (ChinesePieceType.炮, "Pao"), (ChinesePieceType.卒, "Zu"),
    };

    static partial void AddDoubleLayerChineseChess()
    {
        Scene(ChessGameType.DoubleLayer_ChineseChess, DoubleLayerChineseChess);
        MenuEntry(new RoomUnique { type = ChessGameType.DoubleLayer_ChineseChess }, "双层象棋", "Double-layer Chinese chess");
        KillEffectPrefab();
        // Only these three kinds get their own component; the other four fall back to
        // DL_ChineseChessPieceBase through GetValueOrDefault.
        var special = new Dictionary<ChinesePieceType, Type>
        {
            [ChinesePieceType.车] = typeof(DL_ChineseChessPiece_Che),
            [ChinesePieceType.马] = typeof(DL_ChineseChessPiece_Ma),
            [ChinesePieceType.将] = typeof(DL_ChineseChessPiece_Jiang),
        };
        foreach (var (type, name) in chineseKinds)
        {
            // foreach gives each iteration fresh type and name variables, so each factory builds
            // its own kind.
            Resources.Register("DL_ChinesePiece/" + name, () =>
            {
                var go = new GameObject();
                go.tag = "Piece";
                var box = go.AddComponent<BoxCollider>();
                // With the centre at half the 2.3 height, the box runs from the piece's origin up
                // to y = 2.3.
                box.center = new Vector3(0, 1.15f, 0);
                box.size = new Vector3(0.8f, 2.3f, 0.8f);
                Add<SpriteRenderer>("Sprite", go.transform);
                var piece = (ChinesePieceBase)go.AddComponent(special.GetValueOrDefault(type, typeof(DL_ChineseChessPieceBase)));
                piece.type = type;
                // Each built piece gets its own new Pawn instance.
                piece.owner = new Pawn();
                return go;
            });
        }
    }

    static partial void AddVertical4PChineseChess()
    {
        Scene(ChessGameType.Vertical_4P_ChineseChess, Vertical4PChineseChess);
        MenuEntry(new RoomUnique { type = ChessGameType.Vertical_4P_ChineseChess }, "四人立体象棋", "Four-seat Chinese chess");
        Language.Add("绿方", "Green");
        KillEffectPrefab();
        // This array must keep the chineseKinds order and length of seven, because entry i is
        // paired with chineseKinds[i].
        var components = new[] { typeof(V4P_ChinesePiece_Che), typeof(V4P_ChinesePiece_Ma), typeof(V4P_ChinesePiece_Xiang), typeof(V4P_ChinesePiece_Shi),
            typeof(V4P_ChinesePiece_Jiang), typeof(V4P_ChinesePiece_Pao), typeof(V4P_ChinesePiece_Zu) };
        for (int i = 0; i < chineseKinds.Length; i++)
        {
            // These copies are taken inside the loop because every closure would otherwise share i
            // and read its final value, 7, which is out of range.
            var (type, name) = chineseKinds[i];
            var component = components[i];
            Resources.Register("V4P_ChinesePiece/" + name, () =>
            {
                var go = new GameObject();
                Add<SpriteRenderer>("Sprite", go.transform);
                Add<SpriteRenderer>("Sprite2", go.transform);
                var piece = (ChinesePieceBase)go.AddComponent(component);
                piece.type = type;
                piece.owner = new Pawn();
                return go;
            });
        }
    }

    static void KillEffectPrefab()
    {
        // Both variants call this, and the check keeps the effect from being registered twice.
        if (Resources.Load<GameObject>("KillEffect") == null)
        {
            Resources.Register("KillEffect", () => new GameObject().AddComponent<DestroySelf>().gameObject);
        }
    }

    /// <summary>A board centred on its transform with a "Board" collider; child 0 is the origin of grid (0, 0).</summary>
    static Transform CentredChineseBoard(Transform parent, string name)
    {
        var board = Board(parent, name, parent.position, new Vector2Int(9, 10));
        // Moves the Board collider's centre onto the board transform.
        board.GetComponent<BoxCollider>().center = Vector3.zero;
        // With this offset, grid (0, 0) sits at (-4, 0, -4.5) and grid (8, 9) at (4, 0, 4.5), so
        // the 9×10 points are centred.
        Node("Origin", board).transform.localPosition = ChineseBoardOrigin;
        return board;
    }

    // Seen from straight above and far enough that a tap over a point meets no neighbouring stack first.
    static void DoubleLayerChineseChess()
    {
        var ui = GameUI<DL_ChineseChessGameUI>(new Vector3(0, 40, 0), new Vector3(90, 0, 0));
        Camera.main.gameObject.AddComponent<CamMovement>();
        ui.btn_switch = Button(ui.transform, "btn_switch", "旋转\n缩放", "Rotate\nZoom");

        var manager = Add<DL_ChineseChessGameManager>("GameManager");
        manager.gameType = ChessGameType.DoubleLayer_ChineseChess;
        // Two sides, given in this order.
        manager.allPawns = new[] { Side("红方"), Side("黑方") };

        var model = Add<DL_ChineseChessModelManager>("Model");
        CentredChineseBoard(model.transform, "Board");
    }

    // In 3D board 1 stands upright through board 0's river; the flat (2D) view lays both side by side, facing this camera.
    static void Vertical4PChineseChess()
    {
        var euler = new Vector3(50, 0, 0);
        // Rotating Vector3.back by 50° about x and scaling by 30 puts the camera near (0, 23,
        // -19.3). The same rotation then aims it at the origin.
        var ui = GameUI<V4P_ChineseChessGameUI>(Quaternion.Euler(euler) * Vector3.back * 30, euler);
        var canvas = ui.transform;
        ui.btn_switch = Button(canvas, "btn_switch", "旋转\n缩放", "Rotate\nZoom");
        ui.btn_switchCam = Button(canvas, "btn_switchCam", "视角", "View");
        ui.btn_3d = Button(canvas, "btn_3d", "2D", null);
        ui.slider_alpha = Add<Slider>("slider_alpha", canvas);
        ui.txt_diedPawn = Label(canvas, "txt_diedPawn", "");
        ui.txt_wangDanger = Label(canvas, "txt_wangDanger", "");

        var manager = Add<V4P_ChineseChessGameManager>("GameManager");
        manager.gameType = ChessGameType.Vertical_4P_ChineseChess;
        // Four sides, with one entry in pawnInitAngles per side in the same order.
        manager.allPawns = new[] { Side("红方"), Side("蓝方"), Side("黑方"), Side("绿方") };
        manager.pawnInitAngles = new List<Vector3> { Vector3.zero, new Vector3(90, 180, 0), new Vector3(0, 180, 0), new Vector3(90, 0, 0) };

        var model = Add<V4P_ChineseChessModelManager>("Model");
        // One material for each of the two boards.
        model.boardMats = new[] { new Material(), new Material() };
        for (int i = 0; i < 2; i++)
        {
            CentredChineseBoard(model.transform, "Board" + i).gameObject.AddComponent<MeshRenderer>();
        }
        // GetChild(1) is Board1 only while the two boards are the model's first two children. The
        // -90° turn about x stands it upright.
        model.transform.GetChild(1).localEulerAngles = new Vector3(-90, 0, 0);
        Camera.main.gameObject.AddComponent<ModelMovement>().model = model.transform;
    }
}
