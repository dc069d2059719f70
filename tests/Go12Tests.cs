/*
 * Tests Go_12, whose 432 points lie on 12 faces of 6 by 6. In-process tests load the game through
 * Engine, set stones directly with Set or place them by tapping world points, and read point
 * states, counters and score Texts. Client tests compute tap points from the start's face corners
 * and play single mode, against the AI, and against another player. The "engine" collection runs
 * the in-process tests one at a time, because they share one engine.
 */
using UnityEngine;
using Xunit;

/// <summary>Go_12 rules, on the start's scene in this process. Faces 3, 7, 9 and 11 face the camera.</summary>
[Collection("engine")]
public class Go12Tests
{
    const GridBWState B = GridBWState.Black, W = GridBWState.White, E = GridBWState.Null;
    Go_12_ModelMgr model;

    void Load()
    {
        Engine.LoadGame<GO_12_GameManager>(ChessGameType.Go_12);
        model = UnityEngine.Object.FindAnyObjectByType<Go_12_ModelMgr>();
    }

    /// <summary>
    /// Face indices run 0 to 11 and coordinates 0 to 5 on each face.
    /// </summary>
    FaceChessGrid G(int face, int x, int y) => model.faces[face].grids[new Vector2Int(x, y)];

    IEnumerable<FaceChessGrid> All => model.faces.SelectMany(f => f.grids.Values);

    static void Tap(FaceChessGrid g) => Engine.Tap(g.WorldPos);

    /// <summary>
    /// One frame after the driver command lets the click's effect reach the Texts.
    /// </summary>
    static void Run(string command)
    {
        Driver.Run(command);
        Engine.Frames(1);
    }

    /// <summary>
    /// Sets states directly, bypassing turns and counters, so only rules that read the states are
    /// tested.
    /// </summary>
    static void Set(GridBWState s, IEnumerable<ChessGridBase> grids)
    {
        foreach (var g in grids) g.State = s;
    }

    static string Current => Engine.TextAt("Canvas/txt_current");

    [Fact]
    public void EveryPointHasFourMutualNeighboursAcrossTheFaces()
    {
        Load();
        // 12 faces times 36 points gives 432.
        Assert.Equal(432, All.Count());
        foreach (var g in All)
        {
            var n = model.GetNeighbors(g);
            Assert.Equal(4, n.Distinct().Count());
            // Each neighbour lists the point back, so adjacency is symmetric across face edges.
            Assert.All(n, o => Assert.Contains(g, model.GetNeighbors(o)));
        }
    }

    [Fact]
    public void TappingPlacesStonesInTurnAndCapturesAcrossAFaceEdge()
    {
        Load();
        // Worked trace: white's stone at 3,5,5 loses its liberties at 3,4,5, 3,5,4 and 11,5,5 to
        // black. Black's stone at 9,5,5, on another face, takes its last liberty. Black placed
        // four stones and white three, less the one captured, so the counters read 4 and 2.
        Tap(G(3, 4, 5));
        Assert.Equal((B, "白子", "1"), (G(3, 4, 5).State, Current, Engine.TextAt("Canvas/txt_blackCounter")));
        Tap(G(3, 5, 5));
        Tap(G(11, 5, 5));
        Tap(G(7, 3, 3));
        Tap(G(3, 5, 4));
        Tap(G(11, 2, 2));
        Assert.Equal(W, G(3, 5, 5).State);
        Tap(G(9, 5, 5));
        Assert.Equal((E, B, "白子"), (G(3, 5, 5).State, G(9, 5, 5).State, Current));
        Assert.Equal(("4", "2"), (Engine.TextAt("Canvas/txt_blackCounter"), Engine.TextAt("Canvas/txt_whiteCounter")));
    }

    [Fact]
    public void SuicideIsRefusedAndKoWaitsAMove()
    {
        Load();
        // Passes q = 3,5,5, p = 9,5,5, s = 7,3,3, and two far points, a and b, for the moves
        // between.
        Engine.SuicideIsRefusedAndKoWaitsAMove(G(3, 5, 5), G(9, 5, 5), G(7, 3, 3), model.GetNeighbors, G(11, 2, 2), G(11, 1, 1));
    }

    [Fact]
    public void CountGivesEachSideItsLivingStonesAndEyesWithCrosses()
    {
        Load();
        Set(W, All);
        // Black holds 15 points, x 0 to 4 and y 0 to 2, on face 3. Two of them are emptied as
        // eyes, and two empty points sit in white's area on face 8.
        Set(B, All.Where(g => g.parentFace == 3 && g.coord.x <= 4 && g.coord.y <= 2));
        Set(E, new[] { G(3, 1, 1), G(3, 3, 1), G(8, 1, 1), G(8, 3, 3) });
        Run("click Canvas/btn_calculate");
        // Worked numbers: black 13 stones plus 2 eyes is 15, less 3.75 gives 11.25. White's 417
        // points plus 3.75 gives 420.75. Together they make 432.
        Assert.Equal(("11.25", "420.75"), (Engine.TextAt("Canvas/panel_score/txt_blackScore"), Engine.TextAt("Canvas/panel_score/txt_whiteScore")));
        // The third child of each point's piece is its cross, coloured by the side that owns the
        // point.
        Transform Cross(FaceChessGrid g) => g.Piece.transform.GetChild(2);
        Assert.True(Cross(G(3, 1, 1)).gameObject.activeSelf);
        Assert.Equal(Color.black, Cross(G(3, 1, 1)).GetComponent<SpriteRenderer>().color);
        Assert.Equal(Color.white, Cross(G(8, 3, 3)).GetComponent<SpriteRenderer>().color);
        Assert.Equal(432, All.Count(g => Cross(g).gameObject.activeSelf));
        Run("click Canvas/panel_score/btn_closeScore");
        // Closing the panel makes the score Text inactive, so TextAt gives null.
        Assert.Null(Engine.TextAt("Canvas/panel_score/txt_blackScore"));
        Assert.DoesNotContain(All, g => Cross(g).gameObject.activeSelf);
    }

    [Fact]
    public void HoldingARotateButtonTurnsTheSolidUntilReleased()
    {
        Load();
        Run("down Canvas/btn_left");
        Thread.Sleep(300);
        Engine.Frames(1);
        Run("up Canvas/btn_left");
        var turned = model.transform.rotation;
        // The acos of the turned up vector's y is the angle between the old and new up, checked to
        // lie between 5 and 60 degrees.
        Assert.InRange(MathF.Acos((turned * Vector3.up).y) * 180 / MathF.PI, 5f, 60f);
        Engine.Frames(5);
        Assert.Equal(turned, model.transform.rotation);
        // After the turn, taps still reach the point with the lowest world z, and a black stone
        // lands there.
        var front = All.OrderBy(g => g.WorldPos.z).First();
        Tap(front);
        Assert.Equal(B, front.State);
    }
}

/// <summary>Go_12 from clients: single mode, the AI and two players.</summary>
public class Go12GameTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current", Result = "Canvas/panel_over/txt_result";
    const string BlackCount = "Canvas/txt_blackCounter", WhiteCount = "Canvas/txt_whiteCounter";
    readonly ServerFixture fixture;

    public Go12GameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>The driver's tap on point (x, y) of a face, from the start's corners.</summary>
    static string Tap(int face, int x, int y)
    {
        var c = Games.Go12Faces[face].Select(i => Games.Go12Corners[i]).ToArray();
        // Worked case: x = 2 lands 2.5/6 of the way from corner 0 to corner 1, the centre of the
        // third of six cells. Corner 3 gives the y direction the same way.
        var p = c[0] + (c[1] - c[0]) * ((x + 0.5f) / 6) + (c[3] - c[0]) * ((y + 0.5f) / 6);
        return FormattableString.Invariant($"tap {p.x} {p.y} {p.z}");
    }

    static void Pass(Proc client, int times)
    {
        for (int i = 0; i < times; i++) client.Send("click Canvas/btn_giveUp");
    }

    [Fact]
    public void SingleModePlacesPassesPreviewsTheCountAndEndsAfter120Steps()
    {
        using var client = fixture.LoggedIn("score125", "score125");
        client.Pick("Go_12", 0, single: true);
        client.WaitFor(Current, "黑子");
        client.Send(Tap(3, 2, 2));
        client.WaitFor(Current, "白子");
        Assert.Equal("1", client.Show()[BlackCount]);
        Pass(client, 1);
        client.WaitFor(Current, "黑子");
        client.Send("click Canvas/btn_calculate");
        var screen = client.WaitFor("Canvas/panel_score/txt_blackScore", "428.25");
        Assert.Equal("3.75", screen["Canvas/panel_score/txt_whiteScore"]);
        client.Send("click Canvas/panel_score/btn_closeScore");
        // One stone plus 1 and 117 passes makes 119 steps, one short of the 120 game over
        // requires. The pass at 580 reaches 120.
        Pass(client, 117);
        client.Send("click Canvas/btn_gameOver");
        client.WaitFor("Canvas/panel_info/txt_info", "还不到120步");
        Pass(client, 1);
        client.Send("click Canvas/btn_gameOver");
        screen = client.WaitFor(Result, "您胜利了！");
        // The C# literal holds a backslash followed by n, not a line break.
        Assert.Equal("黑子：428.25\\n白子：3.75", screen["Canvas/panel_over/txt_score"]);
    }

    [Fact]
    public void AloneInATenMinuteRoomTheAIPlaysStones()
    {
        using var client = fixture.LoggedIn("score475", "score475");
        var screen = client.AgainstTheAI("Go_12", "黑子", c => c.Send(Tap(3, 2, 2)));
        // Whichever side this client plays, the other side's counter reading 1 shows that the AI
        // has placed a stone.
        Assert.Equal("1", screen[screen[Proc.Mine] == "黑子" ? WhiteCount : BlackCount]);
    }

    [Fact]
    public void TwoPlayersSeeEachOthersStonesAndResigningEndsBoth()
    {
        using var a = fixture.LoggedIn("score675", "score675");
        using var b = fixture.LoggedIn("score725", "score725");
        var (black, white) = Proc.Match(a, b, "Go_12", "黑子");
        black.Send(Tap(3, 2, 2));
        white.WaitFor(BlackCount, "1");
        white.WaitFor(Current, "白子");
        white.Send(Tap(3, 3, 3));
        black.WaitFor(WhiteCount, "1");
        black.ResignsTo(white);
    }
}
