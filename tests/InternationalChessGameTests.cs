/*
 * Drives two logged-in clients, or one client against the AI, through server-hosted Loop chess and
 * four-seat vertical chess by sending tap and click commands. Each move is two taps at world
 * positions computed by World. After each move, the test waits for the other screen's turn or seat
 * label to change before sending the next move. Each game ends in a resignation checked by
 * ResignsTo, or by reaching a turn label after the AI has moved.
 */
using UnityEngine;
using Xunit;

/// <summary>Loop chess and four-seat vertical chess played from clients: against the AI and against each other.</summary>
public class InternationalChessGameTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current";
    const string Mine = "Canvas/txt_myChess";
    readonly ServerFixture fixture;

    public InternationalChessGameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Invariant formatting keeps a dot as the decimal separator whatever the machine's culture, so
    /// the command reads like "tap -3.5 0.5 1.2".
    /// </summary>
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
        var (white, black) = Proc.Match(a, b, "Loop_InternationalChess", "白方");
        Assert.Equal("黑方", black.Show()[Mine]);

        // White's pawn jumps from y 9 to 7 and then steps to 6. Black's pawn then jumps from (3,4)
        // to (3,6) beside it, so white's diagonal step to (3,5) is the en passant capture.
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
        black.ResignsTo(white);
    }

    [Fact]
    public void LoopAgainstTheAI()
    {
        using var client = fixture.LoggedIn("score675", "score675");
        client.AgainstTheAI("Loop_InternationalChess", "白方", c => Loop(c, 1, 10, 2, 8));
    }

    [Fact]
    public void VerticalTwoPlayersPlayTwoSeatsEach()
    {
        using var a = fixture.LoggedIn("score725", "score725");
        using var b = fixture.LoggedIn("score1025", "score1025");
        var (first, second) = Proc.Match(a, b, "Vertical_4P_InternationalChess", "白方");
        Assert.Equal("红方", second.Show()[Mine]);
        first.Send("click Canvas/btn_3d");
        second.Send("click Canvas/btn_3d");

        V4P(first, 0, 3, 1, 3, 3);
        second.WaitFor(Current, "红方");
        V4P(second, 1, 3, 6, 3, 4);
        // Turns run 白方, 红方, 黑方, 蓝方 and each client holds two seats, so after red's move the first
        // client's own seat label switches to 黑方.
        first.WaitFor(Mine, "黑方");
        V4P(first, 0, 3, 6, 3, 4);
        second.WaitFor(Mine, "蓝方");
        V4P(second, 1, 3, 1, 3, 3);
        first.WaitFor(Current, "白方");
        first.ResignsTo(second);
    }

    [Fact]
    public void VerticalAgainstTheAIWhichPlaysTheOtherTwoSeats()
    {
        using var client = fixture.LoggedIn("score1725", "score1725");
        client.Pick("Vertical_4P_InternationalChess", 2);
        client.WaitFor(Mine, "白方", 20);
        client.Send("click Canvas/btn_3d");
        V4P(client, 0, 3, 1, 3, 3);
        // The AI plays 红方 between the client's two seats, so the turn label reaches 黑方 only after
        // the AI has moved; likewise it plays 蓝方 before the turn returns to 白方.
        client.WaitFor(Current, "黑方", 20);
        V4P(client, 0, 3, 6, 3, 4);
        client.WaitFor(Current, "白方", 20);
    }
}
