using UnityEngine;
using Xunit;

/// <summary>Loop chess and four-seat vertical chess played from clients: against the AI and against each other.</summary>
public class InternationalChessGameTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current";
    const string Mine = "Canvas/txt_myChess";
    const string Result = "Canvas/panel_over/txt_result";
    readonly ServerFixture fixture;

    public InternationalChessGameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    static void Tap(Proc client, Vector3 p) => client.Send(FormattableString.Invariant($"tap {p.x} {p.y} {p.z}"));

    /// <summary>Taps a Loop chess grid of board 0, then another.</summary>
    static void Loop(Proc client, int fx, int fy, int tx, int ty)
    {
        Tap(client, World.Loop(0, fx, fy));
        Tap(client, World.Loop(0, tx, ty));
    }

    /// <summary>Taps a vertical chess grid, then another on the same board (2D view).</summary>
    static void V4P(Proc client, int board, int fx, int fy, int tx, int ty)
    {
        Tap(client, World.V4P(board, fx, fy));
        Tap(client, World.V4P(board, tx, ty));
    }

    [Fact]
    public void LoopTwoPlayersTakeEnPassantAndTheOtherWinsOnResign()
    {
        using var a = fixture.LoggedIn("score250", "score250");
        using var b = fixture.LoggedIn("score475", "score475");
        a.Pick("Loop_InternationalChess", 0);
        b.Pick("Loop_InternationalChess", 0);
        var screen = a.WaitFor(Current, "白方");
        b.WaitFor(Current, "白方");
        var (white, black) = screen[Mine] == "白方" ? (a, b) : (b, a);
        Assert.Equal("黑方", black.Show()[Mine]);

        Loop(white, 4, 9, 4, 7);
        black.WaitFor(Current, "黑方");
        Loop(black, 0, 4, 0, 5);
        white.WaitFor(Current, "白方");
        Loop(white, 4, 7, 4, 6);
        black.WaitFor(Current, "黑方");
        Loop(black, 3, 4, 3, 6);
        white.WaitFor(Current, "白方");
        Loop(white, 4, 6, 3, 5);
        black.WaitFor(Current, "黑方");

        black.Send("click Canvas/btn_lose");
        black.WaitFor(Result, "您失败了");
        white.WaitFor(Result, "您胜利了！");
    }

    [Fact]
    public void LoopAgainstTheAI()
    {
        using var client = fixture.LoggedIn("score675", "score675");
        client.Pick("Loop_InternationalChess", 2);
        string me = client.WaitFor(Mine, t => t != "", "a side", 20)[Mine];
        if (me == "白方")
        {
            Loop(client, 1, 10, 2, 8);
            client.WaitFor(Current, "黑方");
        }
        client.WaitFor(Current, me, 20);
    }

    [Fact]
    public void VerticalTwoPlayersPlayTwoSeatsEach()
    {
        using var a = fixture.LoggedIn("score725", "score725");
        using var b = fixture.LoggedIn("score1025", "score1025");
        a.Pick("Vertical_4P_InternationalChess", 0);
        b.Pick("Vertical_4P_InternationalChess", 0);
        var screen = a.WaitFor(Current, "白方");
        b.WaitFor(Current, "白方");
        var (first, second) = screen[Mine] == "白方" ? (a, b) : (b, a);
        Assert.Equal("红方", second.Show()[Mine]);
        first.Send("click Canvas/btn_3d");
        second.Send("click Canvas/btn_3d");

        V4P(first, 0, 3, 1, 3, 3);
        second.WaitFor(Current, "红方");
        V4P(second, 1, 3, 6, 3, 4);
        first.WaitFor(Mine, "黑方");
        V4P(first, 0, 3, 6, 3, 4);
        second.WaitFor(Mine, "蓝方");
        V4P(second, 1, 3, 1, 3, 3);
        first.WaitFor(Current, "白方");

        first.Send("click Canvas/btn_lose");
        first.WaitFor(Result, "您失败了");
        second.WaitFor(Result, "您胜利了！");
    }

    [Fact]
    public void VerticalAgainstTheAIWhichPlaysTheOtherTwoSeats()
    {
        using var client = fixture.LoggedIn("score1725", "score1725");
        client.Pick("Vertical_4P_InternationalChess", 2);
        client.WaitFor(Mine, "白方", 20);
        client.Send("click Canvas/btn_3d");
        V4P(client, 0, 3, 1, 3, 3);
        client.WaitFor(Current, "黑方", 20);
        V4P(client, 0, 3, 6, 3, 4);
        client.WaitFor(Current, "白方", 20);
    }
}
