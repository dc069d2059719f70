/*
 * Checks four-seat Chinese chess in two ways. Rule tests load the game inside this process and tap
 * board points in the flat view, while game tests drive client processes through the server. Both
 * address squares as (board, x, y) and turn them into world points with Flat, so a tap lands on a
 * grid of the chosen board. Rule tests can clear the boards and place chosen pieces, then read a
 * piece as side initial plus type and legal targets as sorted board:x,y strings.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Four-seat Chinese chess rules, on the start's scene in this process, in the flat (2D) view.</summary>
[Collection("engine")]
public class Vertical4PChineseChessTests
{
    const string Result = "Canvas/panel_over/txt_result";
    V4P_ChineseChessModelManager model;

    /// <summary>Where grid (x, y) of board b lies in the flat view: the boards side by side, tilted 40°.</summary>
    public static Vector3 Flat(int b, int x, int y) => new Vector3(b == 0 ? -13 : 13, 0, 0) + Quaternion.Euler(-40, 0, 0) * (new Vector3(x, 0, y) + Games.ChineseBoardOrigin);

    void Load()
    {
        Engine.LoadGame<V4P_ChineseChessGameManager>(ChessGameType.Vertical_4P_ChineseChess);
        model = Object.FindAnyObjectByType<V4P_ChineseChessModelManager>();
        // Pressing btn_3d puts the game in the flat view that Flat assumes; afterwards the button
        // reads 3D.
        Object.FindAnyObjectByType<V4P_ChineseChessGameUI>().btn_3d.onClick.Invoke();
    }

    ChineseChessGrid G(int b, int x, int y) => model.boards[b][new Vector2Int(x, y)] as ChineseChessGrid;

    /// <summary>
    /// Takes the first character of the owner's side name and adds the piece type, so 红 with 将
    /// gives 红将; an empty grid gives an empty string.
    /// </summary>
    string At(int b, int x, int y) => G(b, x, y).Piece is ChinesePieceBase p ? p.owner.pawnName[..1] + p.type : "";

    /// <summary>
    /// Lists the legal targets of the piece on that grid as board:x,y strings, sorted so they can
    /// be compared with fixed arrays.
    /// </summary>
    string[] Moves(int b, int x, int y) => (G(b, x, y).Piece as ChinesePieceBase).GetMoveable()
        .Select(g => $"{model.BoardIndex(g.ParentBoard as ChineseChessboard)}:{g.coord.x},{g.coord.y}").OrderBy(s => s).ToArray();

    static void Move(int fb, int fx, int fy, int tb, int tx, int ty)
    {
        Engine.Tap(Flat(fb, fx, fy));
        Engine.Tap(Flat(tb, tx, ty));
    }

    /// <summary>Leaves only the given pieces on the two boards.</summary>
    void Setup(params (int b, int x, int y, string side, ChinesePieceType type)[] pieces)
    {
        // Every grid on both boards is emptied first so that only the listed pieces remain. Each
        // new piece gets OnGameStart, and one frame runs before the test goes on.
        foreach (var g in model.AllGrids)
        {
            g.ClearChess();
        }
        foreach (var p in pieces)
        {
            G(p.b, p.x, p.y).ClearAndCreateChess(p.side, p.type);
            G(p.b, p.x, p.y).Piece.OnGameStart();
        }
        Engine.Frames(1);
    }

    [Fact]
    public void EachBoardSeatsTwoSidesAndTheFlatViewTakesTaps()
    {
        Load();
        Assert.Equal(new[] { 32, 32 }, model.boards.Select(b => b.Grids.Count(g => g.Piece != null)));
        // Red and black sit at the two ends of board 0, green and blue at the two ends of board 1.
        Assert.Equal(("红将", "黑将", "绿将", "蓝将"), (At(0, 4, 0), At(0, 4, 9), At(1, 4, 0), At(1, 4, 9)));
        Assert.Equal(("红炮", "蓝卒"), (At(0, 1, 2), At(1, 8, 6)));
        Assert.Equal("红方", Engine.TextAt("Canvas/txt_current"));
        Assert.Equal("3D", Engine.TextAt("Canvas/btn_3d/Text"));
    }

    [Fact]
    public void ASoldierStepsAcrossTheRiverOntoEitherBoardAndThenSideways()
    {
        Load();
        Move(0, 4, 3, 0, 4, 4);
        // Turns run red, blue, black, green, and the moves below follow that order.
        Assert.Equal("蓝方", Engine.TextAt("Canvas/txt_current"));
        // Red's soldier at 0:4,4 can go forward on its own board or across onto board 1.
        Assert.Equal(new[] { "0:4,5", "1:4,4", "1:4,5" }, Moves(0, 4, 4));
        Move(1, 0, 6, 1, 0, 5);
        Move(0, 0, 6, 0, 0, 5);
        Move(1, 0, 3, 1, 0, 4);
        Move(0, 4, 4, 1, 4, 5);
        Assert.Equal(("", "红卒"), (At(0, 4, 4), At(1, 4, 5)));
        // Once it is on board 1, it can go forward or sideways.
        Assert.Equal(new[] { "1:3,5", "1:4,6", "1:5,5" }, Moves(1, 4, 5));
        Assert.Equal("蓝方", Engine.TextAt("Canvas/txt_current"));
    }

    [Fact]
    public void PalaceAndRiverBoundTheGeneralAdvisorElephantAndSoldier()
    {
        Load();
        Setup((0, 3, 2, "红方", ChinesePieceType.将), (0, 4, 1, "红方", ChinesePieceType.士), (0, 2, 4, "红方", ChinesePieceType.象), (0, 6, 3, "红方", ChinesePieceType.卒));
        // The general stays in its palace, the advisor moves diagonally inside it, the elephant
        // stays on its side of the river, and an uncrossed soldier only goes forward.
        Assert.Equal(new[] { "0:3,1", "0:4,2" }, Moves(0, 3, 2));
        Assert.Equal(new[] { "0:3,0", "0:5,0", "0:5,2" }, Moves(0, 4, 1));
        Assert.Equal(new[] { "0:0,2", "0:4,2" }, Moves(0, 2, 4));
        Assert.Equal(new[] { "0:6,4" }, Moves(0, 6, 3));
    }

    [Fact]
    public void CheckIsWarnedFacingGeneralsKnockBothSeatsOutAndTheLastTwoFacingDraw()
    {
        Load();
        Setup((0, 4, 0, "红方", ChinesePieceType.将), (0, 4, 1, "红方", ChinesePieceType.士), (0, 0, 8, "红方", ChinesePieceType.车),
            (0, 4, 9, "黑方", ChinesePieceType.将), (1, 3, 9, "蓝方", ChinesePieceType.将), (1, 5, 0, "绿方", ChinesePieceType.将));
        Move(0, 0, 8, 0, 0, 9);
        // The chariot now shares row 9 with black's general at x = 4, with nothing between them,
        // and the warning names both sides.
        Assert.Equal("黑方被红方将军\n", Engine.TextAt("Canvas/txt_wangDanger"));
        Move(1, 3, 9, 1, 4, 9);
        // After blue's move, blue and black are both listed as knocked out and their generals
        // leave the boards.
        Assert.Equal("蓝方已被消灭\n黑方已被消灭\n", Engine.TextAt("Canvas/txt_diedPawn"));
        Assert.Equal(("", "", "红车"), (At(0, 4, 9), At(1, 4, 9), At(0, 0, 9)));
        Assert.Equal("绿方", Engine.TextAt("Canvas/txt_current"));
        Move(1, 5, 0, 1, 4, 0);
        // Green's move alone gives no result; red's advisor stepping off (4,1) then ends the game
        // in a draw.
        Assert.Null(Engine.TextAt(Result));
        Move(0, 4, 1, 0, 5, 2);
        Assert.Equal("平局", Engine.TextAt(Result));
    }

    [Fact]
    public void TakingAGeneralKnocksItsSeatOutAndTheLastSeatStandingWins()
    {
        Load();
        Setup((0, 3, 0, "红方", ChinesePieceType.将), (0, 4, 5, "红方", ChinesePieceType.车), (0, 4, 9, "黑方", ChinesePieceType.将));
        Move(0, 4, 5, 0, 4, 9);
        // Taking black's general leaves red as the only seat with a general, so red wins at once.
        Assert.Equal("您胜利了！", Engine.TextAt(Result));
    }
}

/// <summary>Four-seat Chinese chess from clients, in the flat view: the AI and two players with two seats each.</summary>
public class Vertical4PChineseChessGameTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current";
    readonly ServerFixture fixture;

    public Vertical4PChineseChessGameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    static void Move(Proc client, int fb, int fx, int fy, int tb, int tx, int ty)
    {
        foreach (var p in new[] { Vertical4PChineseChessTests.Flat(fb, fx, fy), Vertical4PChineseChessTests.Flat(tb, tx, ty) })
        {
            // Formats with the invariant culture so the coordinates keep a decimal point in any
            // locale.
            client.Send(FormattableString.Invariant($"tap {p.x} {p.y} {p.z}"));
        }
    }

    /// <summary>One move of each seat in turn, then red's soldier crosses onto board 1 and takes blue's.</summary>
    static void ARound(Proc redBlack, Proc blueGreen)
    {
        // After each move the test waits on the other client for the next seat's turn, so no move
        // is sent out of turn.
        Move(redBlack, 0, 4, 3, 0, 4, 4);
        blueGreen.WaitFor(Current, "蓝方");
        Move(blueGreen, 1, 4, 6, 1, 4, 5);
        redBlack.WaitFor(Current, "黑方");
        Move(redBlack, 0, 0, 6, 0, 0, 5);
        blueGreen.WaitFor(Current, "绿方");
        Move(blueGreen, 1, 0, 3, 1, 0, 4);
        redBlack.WaitFor(Current, "红方");
        Move(redBlack, 0, 4, 4, 1, 4, 5);
        blueGreen.WaitFor(Current, "蓝方");
    }

    [Fact]
    public void AloneInATenMinuteRoomTheAIPlaysBlueAndGreen()
    {
        using var client = fixture.LoggedIn("score250", "score250");
        client.Pick("Vertical_4P_ChineseChess", 2);
        // Alone in room 2, this client holds red and black.
        client.WaitFor("Canvas/txt_myChess", "红方", 20);
        client.Send("click Canvas/btn_3d");
        Move(client, 0, 4, 3, 0, 4, 4);
        // Black's turn arriving means the AI has already moved blue; red's turn arriving again
        // means it has moved green.
        client.WaitFor(Current, "黑方", 20);
        Move(client, 0, 0, 6, 0, 0, 5);
        client.WaitFor(Current, "红方", 20);
    }

    [Fact]
    public void TwoClientsTakeTwoSeatsEachAndTheResignationReachesTheOther()
    {
        using var a = fixture.LoggedIn("score475", "score475");
        using var b = fixture.LoggedIn("score675", "score675");
        var (redBlack, blueGreen) = Proc.Match(a, b, "Vertical_4P_ChineseChess", "红方");
        // The client matched as red leaves the other client showing blue as its own side.
        Assert.Equal("蓝方", blueGreen.Show()[Proc.Mine]);
        redBlack.Send("click Canvas/btn_3d");
        blueGreen.Send("click Canvas/btn_3d");
        ARound(redBlack, blueGreen);
        blueGreen.ResignsTo(redBlack);
    }
}
