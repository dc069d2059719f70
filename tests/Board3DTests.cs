/*
 * Tests the 3D Go and Wuziqi boards at two levels. Board3DTests loads a game scene into this
 * process, finds its ModelMgr3D and clicks the switch button. It then sets grid states directly or
 * taps their world positions, running one frame after each UI command. Sharing the "engine"
 * collection keeps these tests from running in parallel. Board3DGameTests drives client processes
 * against the server fixture instead, turning each point into layer-hiding clicks around a tap
 * command.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Go_3D and Wuziqi_3D rules, on the start's scenes in this process, in stone-placing mode.</summary>
[Collection("engine")]
public class Board3DTests
{
    const GridBWState B = GridBWState.Black, W = GridBWState.White, E = GridBWState.Null;
    /// <summary>
    /// Set by Load, so every test calls Load before G or any check on layers.
    /// </summary>
    ModelMgr3D model;

    /// <summary>
    /// Menu's static type and room are written before the scene loads so the game starts on this
    /// type and board size: mini gives 98 points, the full board 343. The switch click comes after
    /// model is found.
    /// </summary>
    T Load<T>(ChessGameType type, bool mini = false) where T : GameManager3D
    {
        Menu.typeCache = type;
        Menu.roomUnique = new RoomUnique { type = type, isMini = mini };
        var manager = Engine.LoadGame<T>(type);
        model = UnityEngine.Object.FindAnyObjectByType<ModelMgr3D>();
        Run("click Canvas/btn_switch");
        return manager;
    }

    /// <summary>
    /// Indexed [x, y, z] with y as the layer; layer 0 is the one left showing after the down button
    /// hides the rest.
    /// </summary>
    ChessGrid3D G(int x, int y, int z) => model.chessGrid3Ds[x, y, z];

    static void Tap(ChessGrid3D g) => Engine.Tap(g.WorldPos);

    /// <summary>
    /// One frame runs after each command so its effects are in place before the next command or
    /// check.
    /// </summary>
    static void Run(string command, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            Driver.Run(command);
            Engine.Frames(1);
        }
    }

    static void Set(GridBWState s, IEnumerable<ChessGridBase> grids)
    {
        foreach (var g in grids) g.State = s;
    }

    static string Current => Engine.TextAt("Canvas/txt_current");

    [Fact]
    public void LayerButtonsHideTheLayersAboveTransparencyAndTheOrbitFollow()
    {
        Load<GameManager3D_Go>(ChessGameType.Go_3D);
        Assert.Equal((7, 343), (model.layers.Length, model.chessGrid3Ds.Length));
        // With every layer shown the tap lands on the top layer, so (3, 0, 3) stays empty while
        // black's counter reads 1.
        Tap(G(3, 0, 3));
        Assert.Equal((E, "1"), (G(3, 0, 3).State, Engine.TextAt("Canvas/txt_blackCounter")));
        // Six down clicks hide layers 6 to 1: their colliders go off and layer 6's markers are
        // hidden, while layer 0 stays shown and takes white's tap.
        Run("click Canvas/btn_down", 6);
        Assert.All(model.layers.Skip(1), l => Assert.False(l.boardTrans.GetComponent<Collider>().enabled));
        Assert.All(model.layers[6].allMat, h => Assert.False(h.GetComponent<MeshRenderer>().enabled));
        Assert.All(model.layers[0].allMat, h => Assert.True(h.GetComponent<MeshRenderer>().enabled));
        Tap(G(3, 0, 3));
        Assert.Equal(W, G(3, 0, 3).State);
        // A seventh down click shows every layer again, and one up click from there leaves a
        // single layer's collider on.
        Run("click Canvas/btn_down");
        Assert.All(model.layers, l => Assert.True(l.boardTrans.GetComponent<Collider>().enabled));
        Run("click Canvas/btn_up");
        Assert.Equal(1, model.layers.Count(l => l.boardTrans.GetComponent<Collider>().enabled));

        // A slider value of 0.75 shows as alpha 0.25 on layer 0's board material and on its first
        // child's.
        Run("slide Canvas/slider_alpha 0.75");
        Assert.Equal(0.25f, model.layers[0].boardTrans.GetComponent<MeshRenderer>().sharedMaterial.color.a);
        Assert.Equal(0.25f, model.layers[0].boardTrans.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.color.a);

        var camera = Camera.main.transform;
        var (forward, distance) = (camera.forward, camera.position.magnitude);
        void Drag(int dx)
        {
            Run($"drag {dx} 0");
            Thread.Sleep(250);
            Engine.Frames(1);
        }
        // In stone-placing mode a 300-pixel drag leaves the yaw near 0, and after switching modes
        // the same drag turns it. position + forward * distance near zero means the camera still
        // aims at the origin from its starting distance. Dragging back restores the look
        // direction.
        Drag(300);
        Assert.Equal(0f, camera.eulerAngles.y, 1f);
        Run("click Canvas/btn_switch");
        Drag(300);
        Assert.InRange(camera.eulerAngles.y, 1f, 179f);
        Assert.InRange((camera.position + camera.forward * distance).magnitude, 0f, 0.01f);
        Drag(-300);
        Assert.InRange((camera.forward - forward).magnitude, 0f, 0.01f);
        Run("click Canvas/btn_switch");
        // Black's turn again after the two earlier moves, and the tap lands on (6, 0, 0) itself.
        Tap(G(6, 0, 0));
        Assert.Equal(B, G(6, 0, 0).State);
    }

    [Fact]
    public void CapturesReachAcrossLayersSuicideIsRefusedAndKoWaitsAMove()
    {
        Load<GameManager3D_Go>(ChessGameType.Go_3D);
        // Every point passed lies on layer 6, the top one, so plain taps reach it;
        // GetDirectNeighbors gives the shared check the adjacency across layers.
        Engine.SuicideIsRefusedAndKoWaitsAMove(G(3, 6, 3), G(4, 6, 3), G(0, 6, 0), model.GetDirectNeighbors, G(6, 6, 6), G(6, 6, 4));
    }

    [Fact]
    public void MiniCountNeedsTwoTrueEyesAndAnEnemyOnAnotherLayersDiagonalFalsifiesOne()
    {
        Load<GameManager3D_Go>(ChessGameType.Go_3D, mini: true);
        var all = model.chessGrid3Ds.Cast<ChessGrid3D>().ToList();
        Assert.Equal(98, all.Count);
        Set(W, all);
        // Black holds x 0 to 4 and z 0 to 2 on both layers, 30 points; (1, 0, 1) and (3, 1, 1)
        // become black's eyes, the other two empties white's.
        Set(B, all.Where(g => g.coord.x <= 4 && g.coord.z <= 2));
        Set(E, new[] { G(1, 0, 1), G(3, 1, 1), G(6, 0, 6), G(6, 1, 4) });
        Run("click Canvas/btn_calculate");
        // The scores fit 28 black stones and 2 eyes, 30, less 3.75, and 66 white stones and 2 eyes
        // plus 3.75; the 30 black marks are those stones and eyes.
        Assert.Equal(("26.25", "71.75"), (Engine.TextAt("Canvas/panel_score/txt_blackScore"), Engine.TextAt("Canvas/panel_score/txt_whiteScore")));
        Assert.Equal(30, all.Count(g => g.Piece.transform.GetChild(2).gameObject.activeSelf && g.Piece.transform.GetChild(2).GetComponent<SpriteRenderer>().color == Color.black));
        Run("click Canvas/panel_score/btn_closeScore");
        Assert.DoesNotContain(all, g => g.Piece.transform.GetChild(2).gameObject.activeSelf);
        // (4, 0, 2) sits on a space diagonal of the eye at (3, 1, 1); with it white, black gets
        // nothing: -3.75 is 0 less 3.75, and 101.75 is all 98 points plus 3.75.
        G(4, 0, 2).State = W;
        Run("click Canvas/btn_calculate");
        Assert.Equal(("-3.75", "101.75"), (Engine.TextAt("Canvas/panel_score/txt_blackScore"), Engine.TextAt("Canvas/panel_score/txt_whiteScore")));
    }

    [Fact]
    public void FourInARowPlaysOnAndFiveOnASpaceDiagonalWins()
    {
        Load<GameManager3DWuziqi>(ChessGameType.Wuziqi_3D);
        Set(B, new[] { G(0, 6, 0), G(1, 6, 0), G(2, 6, 0), G(2, 2, 2), G(3, 3, 3), G(5, 5, 5), G(6, 6, 6) });
        // This stone makes four in a row, which does not end the game: the turn passes to white.
        Tap(G(3, 6, 0));
        Assert.Equal((B, "白子"), (G(3, 6, 0).State, Current));
        Tap(G(0, 6, 6));
        // Two down clicks hide layers 6 and 5 so black's tap reaches (4, 4, 4), completing the
        // diagonal from 2 to 6.
        Run("click Canvas/btn_down", 2);
        Tap(G(4, 4, 4));
        Assert.Equal((B, "您胜利了！"), (G(4, 4, 4).State, Engine.TextAt("Canvas/panel_over/txt_result")));
    }

    [Fact]
    public void TheAIBlocksAFourAndCompletesItsOwnFive()
    {
        var manager = Load<GameManager3DWuziqi>(ChessGameType.Wuziqi_3D);
        User.localUser = new User { UserName = "score125" };
        var ai = typeof(GameManager3DWuziqi).GetMethod("AIRandomMove", BindingFlags.NonPublic | BindingFlags.Instance);
        // Against black's four along x, the AI must block at (0, 3, 3) or (5, 3, 3) and place no
        // other stone.
        Set(B, Enumerable.Range(1, 4).Select(x => G(x, 3, 3)));
        ai.Invoke(manager, null);
        Assert.Single(new[] { G(0, 3, 3), G(5, 3, 3) }, g => g.State == W);
        Assert.Equal(1, model.chessGrid3Ds.Cast<ChessGrid3D>().Count(g => g.State == W));
        Set(E, model.chessGrid3Ds.Cast<ChessGrid3D>());
        // White's four runs up y at x 0, z 6; the other end would be y -1, off the board, so (0,
        // 4, 6) is the only five and taking it ends the game as a loss.
        Set(W, Enumerable.Range(0, 4).Select(y => G(0, y, 6)));
        ai.Invoke(manager, null);
        Assert.Equal((W, "您失败了"), (G(0, 4, 6).State, Engine.TextAt("Canvas/panel_over/txt_result")));
    }
}

/// <summary>Go_3D and Wuziqi_3D from clients: Go in single mode, the AI and two players.</summary>
public class Board3DGameTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current", Result = "Canvas/panel_over/txt_result";
    const string BlackCount = "Canvas/txt_blackCounter", WhiteCount = "Canvas/txt_whiteCounter";
    readonly ServerFixture fixture;

    public Board3DGameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>The driver's taps on point (x, y, z) of layer y (its points at x - 3, z - 3), the layers above it hidden for the tap.</summary>
    static string[] Place(int x, int y, int z, int top = 6)
    {
        // Hides top - y layers, taps, then shows them again with as many up clicks, so the next
        // move starts from the same view. Place(3, 6, 3) is only "tap 0 6 0"; Place(2, 1, 0, 1) on
        // the two-layer mini board is only "tap -1 1 -3".
        var hide = Enumerable.Repeat("click Canvas/btn_down", top - y);
        return hide.Append($"tap {x - 3} {y} {z - 3}").Concat(hide.Select(_ => "click Canvas/btn_up")).ToArray();
    }

    static void Send(Proc client, IEnumerable<string> commands)
    {
        foreach (var c in commands) client.Send(c);
    }

    /// <summary>Two clients matched into the game, in stone-placing mode: (black, white).</summary>
    static (Proc black, Proc white) Match(Proc a, Proc b, string game)
    {
        var (black, white) = Proc.Match(a, b, game, "黑子");
        black.Send("click Canvas/btn_switch");
        white.Send("click Canvas/btn_switch");
        return (black, white);
    }

    [Fact]
    public void GoSingleModePlacesPassesPreviewsTheCountAndEndsAfter120Steps()
    {
        using var client = fixture.LoggedIn("score125", "score125");
        client.Pick("Go_3D", 0, single: true);
        client.WaitFor(Current, "黑子");
        client.Send("click Canvas/btn_switch");
        Send(client, Place(3, 6, 3));
        client.WaitFor(Current, "白子");
        Assert.Equal("1", client.Show()[BlackCount]);
        client.Send("click Canvas/btn_giveUp");
        client.WaitFor(Current, "黑子");
        // One black stone alone owns the whole board: 339.25 is 343 less 3.75, and white's 3.75 is
        // 0 plus 3.75.
        client.Send("click Canvas/btn_calculate");
        var screen = client.WaitFor("Canvas/panel_score/txt_blackScore", "339.25");
        Assert.Equal("3.75", screen["Canvas/panel_score/txt_whiteScore"]);
        client.Send("click Canvas/panel_score/btn_closeScore");
        // One stone and one pass plus 117 passes make 119 steps, so ending is refused; one more
        // pass makes 120 and the end is allowed.
        Send(client, Enumerable.Repeat("click Canvas/btn_giveUp", 117));
        client.Send("click Canvas/btn_gameOver");
        client.WaitFor("Canvas/panel_info/txt_info", "还不到120步");
        client.Send("click Canvas/btn_giveUp");
        client.Send("click Canvas/btn_gameOver");
        screen = client.WaitFor(Result, "您胜利了！");
        // The expected text holds a backslash and an n, not a line break.
        Assert.Equal("黑子：339.25\\n白子：3.75", screen["Canvas/panel_over/txt_score"]);
    }

    /// <summary>Alone against the AI: it places a stone and the turn comes back.</summary>
    void TheAIPlaysStones(string game, string user)
    {
        using var client = fixture.LoggedIn(user, user);
        // The callback clicks switch and places on the top layer's centre; the counter checked
        // belongs to the colour not shown under Proc.Mine.
        var screen = client.AgainstTheAI(game, "黑子", c => Send(c, Place(3, 6, 3).Prepend("click Canvas/btn_switch")));
        Assert.Equal("1", screen[screen[Proc.Mine] == "黑子" ? WhiteCount : BlackCount]);
    }

    [Fact]
    public void GoAloneInATenMinuteRoomTheAIPlaysStones() => TheAIPlaysStones("Go_3D", "score475");

    [Fact]
    public void WuziqiAloneInATenMinuteRoomTheAIPlaysStones() => TheAIPlaysStones("Wuziqi_3D", "score1025");

    [Fact]
    public void GoPlayersSeeEachOthersStonesCountsAndKoAndResigningEndsBoth()
    {
        using var a = fixture.LoggedIn("score675", "score675");
        using var b = fixture.LoggedIn("score725", "score725");
        var (black, white) = Match(a, b, "Go_3D_mini");
        // Moves as (x, layer, z), black first; black's last stone at (0, 1, 0) fills the last
        // liberty of white's (1, 1, 0).
        var moves = new[] { (2, 1, 0), (0, 1, 1), (1, 1, 1), (0, 0, 0), (1, 0, 0), (1, 1, 0), (0, 1, 0) };
        for (int i = 0; i < moves.Length; i++)
        {
            var mover = i % 2 == 0 ? black : white;
            mover.WaitFor(Current, i % 2 == 0 ? "黑子" : "白子");
            Send(mover, Place(moves[i].Item1, moves[i].Item2, moves[i].Item3, 1));
        }
        // Black counts 4 stones and white 2 of its 3, the capture as white's screen shows it.
        white.WaitFor(BlackCount, "4");
        Assert.Equal(("2", "白子"), (white.Show()[WhiteCount], white.Show()[Current]));
        // Retaking at (1, 1, 0) would capture (0, 1, 0) straight back, a ko, so it is refused: the
        // count stays 2 and it is still white's turn.
        Send(white, Place(1, 1, 0, 1));
        var screen = white.Show();
        Assert.Equal(("2", "白子"), (screen[WhiteCount], screen[Current]));
        white.ResignsTo(black);
    }

    [Fact]
    public void WuziqiPlayersSeeEachOthersStonesAndFiveEndsBoth()
    {
        using var a = fixture.LoggedIn("score125", "score125");
        using var b = fixture.LoggedIn("score250", "score250");
        var (black, white) = Match(a, b, "Wuziqi_3D");
        // Black builds x 0 to 4 along z 0 on the top layer, white x 0 to 3 along z 6; white skips
        // a fifth turn because black's fifth stone ends the game.
        for (int x = 0; x < 5; x++)
        {
            black.WaitFor(Current, "黑子");
            Send(black, Place(x, 6, 0));
            if (x < 4)
            {
                white.WaitFor(Current, "白子");
                Send(white, Place(x, 6, 6));
            }
        }
        black.Beats(white);
    }
}
