/*
 * A central registry of the menu's games. Each game's partial Add method appends to two lists:
 * scene builders and menu entries. RegisterAll first registers the shared prefabs and the two loop
 * Chinese chess games, then calls every Add method, then hands the collected scenes to
 * SceneRegistry with build indices from 2 upward. MenuButtons later turns the menu list into
 * buttons for the menu scene. GameUI and Board are the shared builders each game scene uses for
 * its camera, common panels and board colliders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Ui;

/// <summary>
/// The games the menu offers and their scenes (named by ChessGameType) and prefabs. Each game's file
/// adds its entries and prefabs in its own partial Add method.
/// </summary>
public static partial class Games
{
    /// <summary>
    /// List order becomes build-index order in RegisterAll.
    /// </summary>
    static readonly List<(ChessGameType type, Action build)> scenes = new();
    /// <summary>
    /// maxPlayer defaults to 2 unless MenuEntry is given another value.
    /// </summary>
    static readonly List<(RoomUnique room, string cn, string en, int maxPlayer)> menu = new();

    /// <summary>A game's scene, loaded by its ChessGameType name when the game starts.</summary>
    static void Scene(ChessGameType type, Action build) => scenes.Add((type, build));

    /// <summary>A ButtonToGameMode in the menu; its name is btn_ and the type, then _mini or _mapN where those are set.</summary>
    static void MenuEntry(RoomUnique room, string cn, string en, int maxPlayer = 2) => menu.Add((room, cn, en, maxPlayer));

    /// <summary>
    /// A partial method with no implementing declaration compiles to nothing, and so do the calls
    /// to it.
    /// </summary>
    static partial void AddDoubleLayerChineseChess();
    static partial void AddVertical4PChineseChess();
    static partial void AddLoopInternationalChess();
    static partial void AddVertical4PInternationalChess();
    static partial void AddGo12();
    static partial void AddGo3D();
    static partial void AddWuziqi3D();
    static partial void AddLoopGo();
    static partial void AddLoopGoHole();

    public static void RegisterAll()
    {
        // HighLight and LastStepMark are registered as empty GameObjects.
        Resources.Register("HighLight", () => new GameObject());
        Resources.Register("LastStepMark", () => new GameObject());
        // RankRow is set here, before any game scene is built. GameUI hands it to every scene as
        // the rank-row prefab.
        RankRow = Resources.Register("RankPanel", BuildRankRow);
        Scene(ChessGameType.Loop_ChineseChess, () => LoopChineseChess<LoopChineseChessModelManager>(ChessGameType.Loop_ChineseChess));
        MenuEntry(new RoomUnique { type = ChessGameType.Loop_ChineseChess }, "循环象棋", "Loop Chinese chess");
        Scene(ChessGameType.Loop_ChineseChess_MaChe_Ex, () => LoopChineseChess<LoopChineseChessMaCheExModelManager>(ChessGameType.Loop_ChineseChess_MaChe_Ex));
        MenuEntry(new RoomUnique { type = ChessGameType.Loop_ChineseChess_MaChe_Ex }, "循环象棋(马车)", "Loop Chinese chess (extra)");
        // These piece prefabs serve both loop Chinese chess variants above.
        LoopChinesePieces();
        AddDoubleLayerChineseChess();
        AddVertical4PChineseChess();
        AddLoopInternationalChess();
        AddVertical4PInternationalChess();
        AddGo12();
        AddGo3D();
        AddWuziqi3D();
        AddLoopGo();
        AddLoopGoHole();
        // Indices 0 and 1 are the network and menu scenes from Scenes.RegisterAll. So
        // Loop_ChineseChess gets 2, its _MaChe_Ex variant gets 3, and the others follow in Add
        // order.
        int index = 2;
        foreach (var (type, build) in scenes)
        {
            // The scene name is the enum name, which is how a game's scene is loaded.
            SceneRegistry.Register(index++, type.ToString(), build);
        }
    }

    public static ButtonToGameMode[] MenuButtons(Transform parent)
    {
        var buttons = new List<ButtonToGameMode>();
        foreach (var (room, cn, en, maxPlayer) in menu)
        {
            // The _map suffix is added only for Loop_Go_Hole, after any _mini suffix. For example,
            // mapId 2 in mini mode gives "btn_Loop_Go_Hole_mini_map2", and mini Loop_Go gives
            // "btn_Loop_Go_mini".
            string name = "btn_" + room.type + (room.isMini ? "_mini" : "") + (room.type == ChessGameType.Loop_Go_Hole ? "_map" + room.mapId : "");
            buttons.Add(new ButtonToGameMode
            {
                btn = Button(parent, name, cn, en),
                roomUnique = room,
                maxPlayer = maxPlayer,
            });
        }
        // Buttons keep the order in which MenuEntry was called.
        return buttons.ToArray();
    }

    static GameObject RankRow;

    static GameObject BuildRankRow()
    {
        // A rank row is an Image with a RankPanel and its eight column labels, in the same order
        // as the header label built in GameUI.
        var row = new GameObject();
        row.AddComponent<Image>();
        var panel = row.AddComponent<RankPanel>();
        panel.txt_username = Label(row.transform, "txt_username", "");
        panel.txt_score = Label(row.transform, "txt_score", "");
        panel.txt_level = Label(row.transform, "txt_level", "");
        panel.txt_winRate = Label(row.transform, "txt_winRate", "");
        panel.txt_win = Label(row.transform, "txt_win", "");
        panel.txt_lose = Label(row.transform, "txt_lose", "");
        panel.txt_draw = Label(row.transform, "txt_draw", "");
        panel.txt_total = Label(row.transform, "txt_total", "");
        return row;
    }

    /// <summary>What every game scene holds: the camera, the event system, LastStepMark and the panels GameUIBase indexes.</summary>
    internal static T GameUI<T>(Vector3 cameraPosition, Vector3 cameraEuler) where T : GameUIBase
    {
        // The MainCamera tag lets Camera.main find this camera, which the vertical chess builder
        // relies on.
        var camera = Add<Camera>("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = cameraPosition;
        camera.transform.eulerAngles = cameraEuler;
        Add<EventSystem>("EventSystem");
        Add<LastStepMark>("LastStepMark");

        var canvas = Node("Canvas").transform;
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        // T is added to the canvas itself, so callers use ui.transform as the canvas to add their
        // controls to.
        var ui = canvas.gameObject.AddComponent<T>();
        ui.txt_name = Label(canvas, "txt_name", "");
        ui.txt_current.txt_text = Label(canvas, "txt_current", "");
        ui.txt_myChess.txt_text = Label(canvas, "txt_myChess", "");
        ui.txt_timeTotal = Label(canvas, "txt_timeTotal", "");
        ui.txt_timeCurrentLoop = Label(canvas, "txt_timeCurrentLoop", "");
        ui.btn_lose = Button(canvas, "btn_lose", "认输", "Resign");
        ui.btn_rank100 = Button(canvas, "btn_rank100", "排行榜", "Ranking");

        // The info panel starts hidden. Its close button only hides it, since show is null.
        var info = Node("panel_info", canvas, false);
        Label(info.transform, "txt_info", "");
        Switch(info.transform, "btn_close", "关闭", "Close", null, info);
        ui.panel_info = info;

        // The game-over and replay nodes start active, and HideAfterStart hides them after the
        // first frame.
        var over = Node("panel_over", canvas);
        over.AddComponent<HideAfterStart>();
        Label(over.transform, "txt_result", "");
        Button(over.transform, "btn_back", "返回", "Back");
        ui.btn_replay = Button(over.transform, "btn_replay", "回放", "Replay");
        ui.panel_over = over;

        var replay = Node("slider_replayProgress", canvas);
        replay.AddComponent<HideAfterStart>();
        Add<Slider>("slider", replay.transform);
        Button(replay.transform, "btn_next", "+", null);
        Button(replay.transform, "btn_previous", "-", null);
        ui.slider_replayProgress = replay.transform;

        // The rank panel starts hidden. The header is the content's first child, and rows are made
        // from RankRow.
        var rank = Node("panel_rank100", canvas, false);
        Label(rank.transform, "txt_title", "排行榜", "Ranking");
        Switch(rank.transform, "btn_close", "关闭", "Close", null, rank);
        Button(rank.transform, "btn_clearNegScore", "负分清零", "Clear my negative score");
        Add<EventTrigger>("btn_scrollUp", rank.transform);
        Add<EventTrigger>("btn_scrollDown", rank.transform);
        var scroll = Add<ScrollRect>("scroll", rank.transform);
        ui.rank100Parent = Node("content", scroll.transform).transform;
        Label(ui.rank100Parent, "header", "用户名 分数 等级 胜率 胜 负 平 总", "Name Score Level Win% W L D Total");
        ui.panel_rank100 = rank;
        ui.panel_rankPrefab = RankRow;
        return ui;
    }

    /// <summary>
    /// Each call makes a new Pawn, so no two sides share one object.
    /// </summary>
    internal static Pawn Side(string name) => new Pawn { pawnName = name };

    /// <summary>A board of the model: its transform is the origin of grid (0, 0); a "Board" collider covers its grids.</summary>
    internal static Transform Board(Transform parent, string name, Vector3 position, Vector2Int size)
    {
        var board = Node(name, parent);
        board.tag = "Board";
        board.transform.position = position;
        var box = board.AddComponent<BoxCollider>();
        // The collider centre is half the size minus half a cell, so grid points sit on integer
        // local coordinates. For example, 9×18 gives centre (4, 0, 8.5) and size 9×18, covering
        // -0.5..8.5 by -0.5..17.5.
        box.center = new Vector3((size.x - 1) / 2f, 0, (size.y - 1) / 2f);
        box.size = new Vector3(size.x, 0.1f, size.y);
        return board.transform;
    }

    // Loop Chinese chess: three 9×18 copies along z; the scroll keeps each within z -22..32.
    public const float LoopChineseBoardZ = -3;

    static void LoopChineseChess<TModel>(ChessGameType type) where TModel : LoopChineseChessModelManager
    {
        // The camera is overhead on board 0: x 4 is the middle of columns 0..8, and z -3 + 8.5 =
        // 5.5 is the middle of rows 0..17.
        var ui = GameUI<LoopChineseChessGameUI>(new Vector3(4, 20, LoopChineseBoardZ + 8.5f), new Vector3(90, 0, 0));
        var canvas = ui.transform;
        ui.e_up = Add<EventTrigger>("btn_up", canvas);
        ui.e_down = Add<EventTrigger>("btn_down", canvas);
        ui.slider_scale = Add<Slider>("slider_scale", canvas);

        var manager = Add<LoopChineseChessGameManager>("GameManager");
        manager.gameType = type;
        // Side order is Black, then Red, matching the sides LoopChinesePieces gives its prefabs.
        manager.allPawns = new[] { Side("黑方"), Side("红方") };

        var model = Add<TModel>("Model");
        // The boards are 18 rows apart, at z -3, -21 and 15, so each copy meets the next without a
        // gap.
        model.chessboardTrans = new[]
        {
            Board(model.transform, "Board0", new Vector3(0, 0, LoopChineseBoardZ), new Vector2Int(9, 18)),
            Board(model.transform, "Board1", new Vector3(0, 0, LoopChineseBoardZ - 18), new Vector2Int(9, 18)),
            Board(model.transform, "Board2", new Vector3(0, 0, LoopChineseBoardZ + 18), new Vector2Int(9, 18)),
        };
    }

    static void LoopChinesePieces()
    {
        var kinds = new (ChinesePieceType type, string name, Type component)[]
        {
            (ChinesePieceType.车, "Che", typeof(P_LoopChineseChess_Che)),
            (ChinesePieceType.马, "Ma", typeof(P_LoopChineseChess_Ma)),
            (ChinesePieceType.象, "Xiang", typeof(P_LoopChineseChess_Xiang)),
            (ChinesePieceType.士, "Shi", typeof(P_LoopChineseChess_Shi)),
            (ChinesePieceType.将, "Jiang", typeof(P_LoopChineseChess_Jiang)),
            (ChinesePieceType.炮, "Pao", typeof(P_LoopChineseChess_Pao)),
            (ChinesePieceType.卒, "Zu", typeof(P_LoopChineseChess_Zu)),
        };
        // 2 sides × 7 kinds = 14 prefabs, named like LoopChinesePiece/Red_Ma.
        foreach (var (side, prefix) in new[] { ("黑方", "Black"), ("红方", "Red") })
        {
            foreach (var kind in kinds)
            {
                Resources.Register($"LoopChinesePiece/{prefix}_{kind.name}", () =>
                {
                    var go = new GameObject();
                    var piece = (ChinesePieceBase)go.AddComponent(kind.component);
                    piece.type = kind.type;
                    // The owner is a new Pawn made each time the factory runs, carrying only the
                    // side's name.
                    piece.owner = Side(side);
                    return go;
                });
            }
        }
    }
}
