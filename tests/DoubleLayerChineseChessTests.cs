/*
 * Tests double-layer Chinese chess in two ways. The first class loads the game in this process
 * through Engine, rebuilds the board with Setup, plays by tapping world points, and reads stacks
 * and legal moves from the model. The second class sends the same taps as text commands to client
 * processes of a ServerFixture server and waits on screen text. Every in-process test calls Load
 * first, because Load sets the model field that all the board helpers read. The "engine"
 * collection runs these tests one at a time, since they share one engine.
 */
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Double-layer Chinese chess rules, on the start's scene in this process.</summary>
[Collection("engine")]
public class DoubleLayerChineseChessTests
{
    const string Result = "Canvas/panel_over/txt_result";
    /// <summary>
    /// Set by Load; G, and every helper built on it, throws before the first Load.
    /// </summary>
    DL_ChineseChessModelManager model;

    DL_ChineseChessGameManager Load()
    {
        var manager = Engine.LoadGame<DL_ChineseChessGameManager>(ChessGameType.DoubleLayer_ChineseChess);
        model = Object.FindAnyObjectByType<DL_ChineseChessModelManager>();
        // The switch button is pressed on every load, as the client tests also click btn_switch
        // before their first move, so every expectation below is for the board after that press.
        Object.FindAnyObjectByType<DL_ChineseChessGameUI>().btn_switch.onClick.Invoke();
        return manager;
    }

    /// <summary>
    /// The `as` cast gives null rather than throwing for a grid of another type, so such a mistake
    /// surfaces at the caller's member access.
    /// </summary>
    DL_ChineseChessGrid G(int x, int y) => model.board[new Vector2Int(x, y)] as DL_ChineseChessGrid;

    /// <summary>A point's stack, bottom first: "红车,黑马".</summary>
    string Stack(int x, int y) => string.Join(",", G(x, y).LayerPieces.Reverse().Select(p => p.owner.pawnName[..1] + p.type));

    /// <summary>
    /// The top piece's targets are sorted as strings, so assertions do not depend on the order
    /// GetMoveable returns. An empty point has no piece and throws.
    /// </summary>
    string[] Moves(int x, int y) => (G(x, y).Piece as DL_ChineseChessPieceBase).GetMoveable().Select(g => $"{g.coord.x},{g.coord.y}").OrderBy(s => s).ToArray();

    /// <summary>
    /// Board x and y become world x and z, offset by the board origin. Engine.Tap runs two frames,
    /// so the tap has taken effect when this returns.
    /// </summary>
    static void Tap(int x, int y) => Engine.Tap(new Vector3(x, 0, y) + Games.ChineseBoardOrigin);

    /// <summary>
    /// The first tap selects the top piece at the source and the second sends it, so a refused move
    /// leaves the turn unchanged.
    /// </summary>
    static void Move(int fx, int fy, int tx, int ty)
    {
        Tap(fx, fy);
        Tap(tx, ty);
    }

    /// <summary>Leaves only the given stacks (one or two of the piece) on the board.</summary>
    void Setup(params (int x, int y, string side, ChinesePieceType type, int layers)[] pieces)
    {
        // Clearing every grid first leaves only the listed stacks. A later entry at the same point
        // replaces an earlier one.
        foreach (var g in model.AllGrids)
        {
            g.ClearChess();
        }
        foreach (var p in pieces)
        {
            G(p.x, p.y).ClearAndCreateChess(p.side, p.type);
            // ClearAndCreateChess leaves two of the piece, as the start position shows. Only
            // layers == 1 removes the top, so any other value keeps two.
            if (p.layers == 1) G(p.x, p.y).ClearTopChess();
        }
        Engine.Frames(1);
    }

    [Fact]
    public void StartPositionStacksTwoOfEveryPieceAndFullOwnStacksBlock()
    {
        Load();
        // Each of the 32 points of the standard setup holds two pieces.
        Assert.Equal(32, model.AllGrids.Count(g => g.TotalLayers == 2));
        Assert.Equal(0, model.AllGrids.Count(g => g.TotalLayers == 1));
        Assert.Equal("红将,红将", Stack(4, 0));
        Assert.Equal("黑将,黑将", Stack(4, 9));
        Assert.Equal("红炮,红炮", Stack(1, 2));
        Assert.Equal("黑卒,黑卒", Stack(8, 6));
        Assert.Equal("红方", Engine.TextAt("Canvas/txt_current"));
        // Worked case: the chariot at 0,0 stops at 0,2 because 0,3 holds a full red soldier stack.
        // At 4,0 the full advisor stacks at 3,0 and 5,0 leave only 4,1. The soldier at 4,3 may
        // also step sideways and back.
        Assert.Equal(new[] { "0,1", "0,2" }, Moves(0, 0));
        Assert.Equal(new[] { "0,2", "2,2" }, Moves(1, 0));
        Assert.Equal(new[] { "4,1" }, Moves(4, 0));
        Assert.Equal(new[] { "3,3", "4,2", "4,4", "5,3" }, Moves(4, 3));
    }

    [Fact]
    public void TappingMovesTheTopPieceStacksOnAnOwnPieceAndCapturesOnlyTheTop()
    {
        Load();
        // Only the top chariot moves, leaving one on each point. The second move at 77 lands on
        // that one-high own stack and makes it two-high again.
        Move(0, 0, 0, 2);
        Assert.Equal(("红车", "红车"), (Stack(0, 0), Stack(0, 2)));
        Assert.Equal("黑方", Engine.TextAt("Canvas/txt_current"));
        Move(0, 6, 0, 5);
        Move(0, 0, 0, 2);
        Assert.Equal(("", "红车,红车"), (Stack(0, 0), Stack(0, 2)));
        Move(0, 6, 0, 5);
        Assert.Equal("黑卒,黑卒", Stack(0, 5));
        // The red soldier's top goes to the empty 0,4, so it is one-high. At 83 it takes only the
        // top of black's two-high stack at 0,5, leaving black's bottom under it.
        Move(0, 3, 0, 4);
        Move(2, 6, 2, 5);
        Move(0, 4, 0, 5);
        Assert.Equal(("", "黑卒,红卒"), (Stack(0, 4), Stack(0, 5)));
        Assert.Equal("黑方", Engine.TextAt("Canvas/txt_current"));
    }

    [Fact]
    public void ATwoHighGeneralTakesTwoCapturesAndFacingGeneralsLoseForTheMover()
    {
        Load();
        // The red general is one-high and off file 4. The black soldier gives black waiting moves.
        Setup((4, 5, "红方", ChinesePieceType.车, 2), (4, 9, "黑方", ChinesePieceType.将, 2), (3, 0, "红方", ChinesePieceType.将, 1), (8, 6, "黑方", ChinesePieceType.卒, 1));
        Move(4, 5, 4, 9);
        Assert.Equal("黑将,红车", Stack(4, 9));
        Move(8, 6, 8, 5);
        // The chariot leaves 4,9, so black's last general stands alone there. The bottom chariot
        // still at 4,5 then takes it at 99, and only that capture ends the game.
        Move(4, 9, 3, 9);
        Move(8, 5, 8, 4);
        Assert.Null(Engine.TextAt(Result));
        Move(4, 5, 4, 9);
        Assert.Equal("您胜利了！", Engine.TextAt(Result));

        Load();
        Setup((4, 0, "红方", ChinesePieceType.将, 1), (4, 9, "黑方", ChinesePieceType.将, 1), (4, 5, "红方", ChinesePieceType.车, 1));
        // The one-high chariot was the only piece between the generals. Moving it lets them face
        // on red's own move, so red, the mover, loses.
        Move(4, 5, 0, 5);
        Assert.Equal("您失败了", Engine.TextAt(Result));
    }

    /// <summary>The player takes black, and the AI, on red, has its turn.</summary>
    static void AITakesItsTurn(DL_ChineseChessGameManager manager)
    {
        // The private field is found by name. If it were renamed, GetField would return null and
        // SetValue would throw. Pawn 1 becomes the player, pawn 0 gets another player ID, and with
        // offline mode off and an AI room, pawn 0 is left to the AI. Zero think time lets its move
        // land within the two frames.
        typeof(GameManagerBase).GetField("myPawnID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(manager, 1);
        GameManagerBase.offlineMode = false;
        ChessRoomManager.Instance.myRoom.isAI = true;
        manager.allPawns[0].playerID = 99;
        manager.aiThinkTime = 0;
        Engine.Frames(2);
    }

    [Fact]
    public void TheAITakingTheLastGeneralOfThePlayerOnTheSecondSideEndsTheGame()
    {
        var manager = Load();
        // The black general is one-high, so a single capture by the chariot beside it takes the
        // player's last general.
        Setup((0, 9, "红方", ChinesePieceType.车, 1), (0, 8, "红方", ChinesePieceType.将, 2), (1, 9, "黑方", ChinesePieceType.将, 1));
        AITakesItsTurn(manager);
        Assert.Equal("红车", Stack(1, 9));
        Assert.Equal("您失败了", Engine.TextAt(Result));
    }

    /// <summary>
    /// A Harmony prefix. Its parameter is bound by name to Random.Range's minInclusive and __result
    /// to its return value. Returning false skips the original, so every Range(int, int) call
    /// yields its lower bound.
    /// </summary>
    static bool FirstOfRange(int minInclusive, ref int __result)
    {
        __result = minInclusive;
        return false;
    }

    /// <summary>With the first piece and target always drawn, the AI's 卒 tries its own full 车 stack first.</summary>
    [Fact]
    public void TheAIMovesWhenItsFirstDrawnTargetIsItsOwnFullStack()
    {
        var manager = Load();
        // The soldier's first target, 0,1, holds a full red chariot stack, so that move is
        // refused.
        Setup((0, 0, "红方", ChinesePieceType.卒, 1), (0, 1, "红方", ChinesePieceType.车, 2), (3, 0, "红方", ChinesePieceType.将, 1), (4, 9, "黑方", ChinesePieceType.将, 1));
        var harmony = new Harmony(nameof(TheAIMovesWhenItsFirstDrawnTargetIsItsOwnFullStack));
        harmony.Patch(AccessTools.Method(typeof(UnityEngine.Random), nameof(UnityEngine.Random.Range), new[] { typeof(int), typeof(int) }), new HarmonyMethod(typeof(DoubleLayerChineseChessTests), nameof(FirstOfRange)));
        try
        {
            AITakesItsTurn(manager);
        }
        finally
        {
            // Unpatching in finally keeps the patch from leaking into later tests in this process,
            // even if the AI turn throws. Only patches made under this test's id are removed.
            harmony.UnpatchAll(harmony.Id);
        }
        // The soldier ended at 1,0, so the AI went on to another target after the refused one.
        Assert.Equal(("", "红卒"), (Stack(0, 0), Stack(1, 0)));
    }

    /// <summary>After a game, the replay's start position turns each side's pieces as the game did.</summary>
    [Fact]
    public void ReplayTurnsEachSidesPiecesAsInTheGame()
    {
        Load();
        Setup((4, 0, "红方", ChinesePieceType.将, 1), (4, 9, "黑方", ChinesePieceType.将, 1), (4, 5, "红方", ChinesePieceType.车, 1));
        Move(4, 5, 0, 5);
        Object.FindAnyObjectByType<DL_ChineseChessGameUI>().btn_replay.onClick.Invoke();
        // localEulerAngles lie in 0 to 360 and carry float noise. Rounding gives 0 for red's
        // general and 180 for black's.
        Assert.Equal((0, 180), (Mathf.RoundToInt(G(4, 0).Piece.transform.localEulerAngles.y), Mathf.RoundToInt(G(4, 9).Piece.transform.localEulerAngles.y)));
    }
}

/// <summary>Double-layer Chinese chess from clients: the AI and two players.</summary>
public class DoubleLayerChineseChessGameTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current";
    readonly ServerFixture fixture;

    public DoubleLayerChineseChessGameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    static void Move(Proc client, int fx, int fy, int tx, int ty)
    {
        foreach (var p in new[] { new Vector3(fx, 0, fy), new Vector3(tx, 0, ty) })
        {
            var w = p + Games.ChineseBoardOrigin;
            // The invariant culture keeps the decimal point a '.' whatever the culture of the test
            // process.
            client.Send(FormattableString.Invariant($"tap {w.x} {w.y} {w.z}"));
        }
    }

    [Fact]
    public void AloneInATenMinuteRoomTheAIPlaysTheOtherSide()
    {
        using var client = fixture.LoggedIn("score250", "score250");
        // The lambda runs only when this client plays red; otherwise the AI moves first.
        client.AgainstTheAI("DoubleLayer_ChineseChess", "红方", c =>
        {
            c.Send("click Canvas/btn_switch");
            Move(c, 4, 3, 3, 3);
        });
    }

    /// <summary>Both 卒 stacks on the middle file step aside, the second by black, whose generals then face.</summary>
    [Fact]
    public void TwoClientsPlayToTheEndAndOnlyTheMoverFacingLoses()
    {
        using var a = fixture.LoggedIn("score475", "score475");
        using var b = fixture.LoggedIn("score675", "score675");
        var (red, black) = Proc.Match(a, b, "DoubleLayer_ChineseChess", "红方");
        Assert.Equal("黑方", black.Show()[Proc.Mine]);
        red.Send("click Canvas/btn_switch");
        black.Send("click Canvas/btn_switch");
        // Worked trace: each side moves the top of its middle-file soldier stack aside, then the
        // second one. After black's second move at 213, nothing stands on file 4 between the
        // generals. Each WaitFor keeps the next taps from landing before the turn has passed.
        Move(red, 4, 3, 3, 3);
        black.WaitFor(Current, "黑方");
        Move(black, 4, 6, 3, 6);
        red.WaitFor(Current, "红方");
        Move(red, 4, 3, 5, 3);
        black.WaitFor(Current, "黑方");
        Move(black, 4, 6, 5, 6);
        // Black made the generals face, so black loses and red wins.
        red.Beats(black);
    }
}
