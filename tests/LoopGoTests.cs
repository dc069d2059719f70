/*
 * Loads Loop Go in this process, where one board is drawn as copies around a middle one. Tests
 * check that stones, captures, suicide and ko, hole maps, counting and scrolling treat the copies
 * as one board that wraps in x and y. Stones are placed by tapping a copy's grid at its world
 * position or set directly through SetManyGridStateLocal, and turn and stone counts are read from
 * UI text. LoopGoGameTests repeats placing, passing, counting and resigning through
 * server-connected clients, sending taps computed from board points.
 */
using UnityEngine;
using Xunit;

/// <summary>Loop_Go and Loop_Go_Hole rules, on the start's scene in this process. Copy 4 is the middle one, 1 left of it, 7 right of it.</summary>
[Collection("engine")]
public class LoopGoTests
{
    const GridBWState B = GridBWState.Black, W = GridBWState.White, E = GridBWState.Null;
    Loop_Go_ModelManager model;

    void Load(ChessGameType type = ChessGameType.Loop_Go, bool mini = false, int map = 0)
    {
        Engine.LoadGame<Loop_Go_GameManager>(type);
        if (mini || map > 0)
        {
            // The room info is replaced and the scene reloaded, so the board is built from isMini
            // and mapId, then given two frames.
            ChessRoomManager.Instance.myRoom = new RoomInfo(new RoomUnique { type = type, isMini = mini, mapId = map }, 1, 0);
            SceneRegistry.Load(-1, type.ToString());
            Engine.Frames(2);
        }
        model = UnityEngine.Object.FindAnyObjectByType<Loop_Go_ModelManager>();
    }

    /// <summary>
    /// The copy defaults to 4, the middle one.
    /// </summary>
    ChessGridBase G(int x, int y, int copy = 4) => model.boardParts[copy][new Vector2Int(x, y)];

    IEnumerable<ChessGridBase> Copies(int x, int y) => model.boardParts.Select(p => p[new Vector2Int(x, y)]);

    static void Tap(ChessGridBase g) => Engine.Tap(g.WorldPos);

    void Set(GridBWState s, IEnumerable<ChessGridBase> grids)
    {
        var list = grids.ToList();
        // Every listed grid gets the same state.
        model.SetManyGridStateLocal(list, list.Select(_ => s).ToList());
    }

    void Set(GridBWState s, params (int x, int y)[] points) => Set(s, points.Select(p => G(p.x, p.y)));

    static string Current => Engine.TextAt("Canvas/txt_current");

    [Fact]
    public void StonesGoOnEveryCopyAndCaptureAcrossTheWrap()
    {
        Load();
        // A stone placed on copy 7 shows on every copy.
        Tap(G(1, 9, 7));
        Assert.Equal(("白子", "1"), (Current, Engine.TextAt("Canvas/txt_blackCounter")));
        Assert.All(Copies(1, 9), g => Assert.Equal(B, g.State));
        // White (0,9), black (0,8), white (5,5), black (0,10), white (6,6).
        foreach (var (x, y) in new[] { (0, 9), (0, 8), (5, 5), (0, 10), (6, 6) }) Tap(G(x, y));
        // Black's stone at (18,9), tapped on the left copy, is the fourth neighbour of white's
        // (0,9) across the wrap, so that stone is taken, leaving black 4 stones and white 2.
        Tap(G(18, 9, 1));
        Assert.All(Copies(0, 9), g => Assert.Equal(E, g.State));
        Assert.All(Copies(18, 9), g => Assert.Equal(B, g.State));
        Assert.Equal(("白子", "4", "2"), (Current, Engine.TextAt("Canvas/txt_blackCounter"), Engine.TextAt("Canvas/txt_whiteCounter")));
    }

    [Fact]
    public void SuicideIsRefusedAndKoWaitsAMoveOnAnyCopy()
    {
        Load();
        Set(B, (1, 9), (0, 8), (0, 10));
        // The point (9,0) is shut in by (8,0), (10,0), (9,1) and, across the vertical wrap,
        // (9,18).
        Set(W, (17, 9), (18, 8), (18, 10), (0, 9), (8, 0), (10, 0), (9, 1), (9, 18));
        // Suicide is refused, and black stays to move.
        Tap(G(9, 0));
        Assert.Equal((E, "黑子"), (G(9, 0).State, Current));
        // Black takes (0,9) from copy 1, leaving its single stone at (18,9) with (0,9) as its only
        // liberty.
        Tap(G(18, 9, 1));
        Assert.Equal((B, E, "白子"), (G(18, 9).State, G(0, 9).State, Current));
        // Retaking at once is ko, so the move is refused and white stays to move.
        Tap(G(0, 9));
        Assert.Equal((B, E, "白子"), (G(18, 9).State, G(0, 9).State, Current));
        Tap(G(5, 5));
        Tap(G(6, 6));
        // After one exchange elsewhere the retake is allowed and takes (18,9).
        Tap(G(0, 9));
        Assert.Equal((E, W, "黑子"), (G(18, 9).State, G(0, 9).State, Current));
    }

    [Fact]
    public void AHoleIsNoPointAndNoLiberty()
    {
        Load(ChessGameType.Loop_Go_Hole, true, 2);
        // A 9×9 board with 9 hole points leaves 72 grids per copy.
        Assert.All(model.boardParts, p => Assert.Equal(81 - 9, p.Grids.Count));
        var w = G(2, 4);
        // (2,4) has only 3 neighbours because one direction is a hole, so filling all 3 with black
        // captures it.
        var liberties = model.GetNeighbors(w);
        Assert.Equal(3, liberties.Count);
        Set(W, new[] { w });
        Set(B, liberties.Take(2));
        Tap(liberties[2]);
        Assert.Equal((E, B, "白子"), (w.State, liberties[2].State, Current));
    }

    [Fact]
    public void CountGivesALivingGroupAcrossTheWrapItsEyesWithCrossesOnEveryCopy()
    {
        Load();
        Set(W, model.boardParts[0].Grids);
        // A 6×3 black block straddles the x wrap (x 16 to 18 and 0 to 2), with eyes at (17,1) and
        // (1,1).
        Set(B, from x in new[] { 16, 17, 18, 0, 1, 2 } from y in new[] { 0, 1, 2 } select G(x, y));
        Set(E, (17, 1), (1, 1), (9, 9), (12, 12));
        Driver.Run("click Canvas/btn_calculate");
        Engine.Frames(1);
        // Black's area is 18 points (16 stones and 2 eyes) and white's the other 343 of 361. 3.75
        // then moves from black to white: 18 - 3.75 = 14.25 and 343 + 3.75 = 346.75.
        Assert.Equal(("14.25", "346.75"), (Engine.TextAt("Canvas/panel_score/txt_blackScore"), Engine.TextAt("Canvas/panel_score/txt_whiteScore")));
        // Child 2 of a point's piece is the cross that marks its owner.
        Transform Cross(ChessGridBase g) => g.Piece.transform.GetChild(2);
        var all = model.boardParts.SelectMany(p => p.Grids).ToList();
        Assert.All(all, g => Assert.True(Cross(g).gameObject.activeSelf));
        // Black's eyes get black crosses and white's empty points white ones, on every copy.
        Assert.All(Copies(1, 1), g => Assert.Equal(Color.black, Cross(g).GetComponent<SpriteRenderer>().color));
        Assert.All(Copies(9, 9), g => Assert.Equal(Color.white, Cross(g).GetComponent<SpriteRenderer>().color));
        Driver.Run("click Canvas/panel_score/btn_closeScore");
        Engine.Frames(1);
        Assert.Null(Engine.TextAt("Canvas/panel_score/txt_blackScore"));
        Assert.DoesNotContain(all, g => Cross(g).gameObject.activeSelf);
    }

    [Fact]
    public void HoldingAScrollButtonMovesTheCopiesAndWrapsTheOnesThatLeave()
    {
        Load();
        model.speed = 10;
        Driver.Run("down Canvas/btn_right");
        Engine.Frames(1);
        Thread.Sleep(1400);
        Engine.Frames(1);
        Driver.Run("up Canvas/btn_right");
        Engine.Frames(1);
        var moved = model.transform.position;
        // After 1.4 s held at speed 10, the model's x must lie 13 to 20 below -19.
        Assert.InRange(moved.x, -19 - 20f, -19 - 13f);
        // Three copies have wrapped: their boardCoord.x reads 3 and they sit beyond x 20.
        Assert.Equal(3, model.boardParts.Count(p => p.boardCoord.x == 3 && p.chessboardTrans.position.x > 20));
        Engine.Frames(5);
        // Releasing the button stops the motion: five more frames leave the position unchanged.
        Assert.Equal(moved, model.transform.position);
        var point = new Vector3(15, 0, 0);
        // The grid nearest the tap point is found first, so the stone can be checked on whichever
        // copy now lies there.
        var under = model.boardParts.SelectMany(p => p.Grids).OrderBy(g => (g.WorldPos - point).sqrMagnitude).First();
        Engine.Tap(point);
        Assert.Equal((B, 3), (under.State, ((Loop_Go_BoardPart)under.ParentBoard).boardCoord.x));
    }
}

/// <summary>Loop_Go and Loop_Go_Hole from clients: single mode, the AI on a hole map and two players.</summary>
public class LoopGoGameTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current", Result = "Canvas/panel_over/txt_result";
    const string BlackCount = "Canvas/txt_blackCounter", WhiteCount = "Canvas/txt_whiteCounter";
    readonly ServerFixture fixture;

    public LoopGoGameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>The driver's tap on point (x, y) of the middle copy of an n×n board; past its edge lies the next copy.</summary>
    static string Tap(float x, float y, int n = 19)
    {
        // On a 19×19 board points are 1 apart, on other sizes 2.1, and o is the centre index. For
        // example n 19 at (20, 1) gives "tap 11 0 -8", past the edge, so the stone lands on the
        // next copy's column 1.
        float s = n == 19 ? 1 : 2.1f, o = (n - 1) / 2f;
        return FormattableString.Invariant($"tap {(x - o) * s} 0 {(y - o) * s}");
    }

    static void Pass(Proc client, int times)
    {
        for (int i = 0; i < times; i++) client.Send("click Canvas/btn_giveUp");
    }

    [Fact]
    public void SingleModePlacesOnTheNextCopyPassesPreviewsTheCountAndEndsAfterTheSteps()
    {
        using var client = fixture.LoggedIn("score125", "score125");
        client.Pick("Loop_Go", 0, single: true);
        client.WaitFor(Current, "黑子");
        client.Send(Tap(20, 1));
        // The black stone count updates along with the turn.
        Assert.Equal("1", client.WaitFor(Current, "白子")[BlackCount]);
        Pass(client, 1);
        client.WaitFor(Current, "黑子");
        client.Send("click Canvas/btn_calculate");
        // With one black stone on the board, black counts 357.25 and white 3.75: all 361 points go
        // to black, less 3.75 moved to white.
        Assert.Equal("3.75", client.WaitFor("Canvas/panel_score/txt_blackScore", "357.25")["Canvas/panel_score/txt_whiteScore"]);
        client.Send("click Canvas/panel_score/btn_closeScore");
        // With the stone and the first pass, that makes 119 steps, and btn_gameOver is refused
        // until one more pass brings the count to 120.
        Pass(client, 117);
        client.Send("click Canvas/btn_gameOver");
        client.WaitFor("Canvas/panel_info/txt_info", "还不到120步");
        Pass(client, 1);
        client.Send("click Canvas/btn_gameOver");
        var screen = client.WaitFor(Result, "您胜利了！");
        Assert.Equal("黑子：357.25\\n白子：3.75", screen["Canvas/panel_over/txt_score"]);
    }

    /// <summary>On a hole map picked from the menu (mini map 2).</summary>
    [Fact]
    public void AloneInATenMinuteRoomTheAIPlaysStones()
    {
        using var client = fixture.LoggedIn("score475", "score475");
        var screen = client.AgainstTheAI("Loop_Go_Hole_mini_map2", "黑子", c => c.Send(Tap(0, 0, 9)));
        // The AI's counter is the one that does not belong to the client's colour, and a value of
        // 1 means the AI has placed a stone.
        Assert.Equal("1", screen[screen[Proc.Mine] == "黑子" ? WhiteCount : BlackCount]);
    }

    [Fact]
    public void TwoPlayersSeeEachOthersStonesAndResigningEndsBoth()
    {
        using var a = fixture.LoggedIn("score675", "score675");
        using var b = fixture.LoggedIn("score725", "score725");
        var (black, white) = Proc.Match(a, b, "Loop_Go", "黑子");
        // (-1, 9) is column 18 of the left copy, next to (0, 9), where white answers.
        black.Send(Tap(-1, 9));
        white.WaitFor(BlackCount, "1");
        white.WaitFor(Current, "白子");
        white.Send(Tap(0, 9));
        black.WaitFor(WhiteCount, "1");
        black.ResignsTo(white);
    }
}
