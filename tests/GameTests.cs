/*
 * Plays Loop Chinese chess through logged-in client processes to check jobs every game shares:
 * moving in turn, the time limit, resigning, replay, and the rank list. Results are checked both
 * on the screen and in the server's user database. Each test uses its own seeded user, so score
 * counts read before and after a test are not changed by another test of the class.
 */
using SQLite;
using Xunit;

/// <summary>The jobs every game shares, played through Loop Chinese chess from a client, and its MaChe_Ex layout.</summary>
public class GameTests : IClassFixture<ServerFixture>
{
    const string Result = "Canvas/panel_over/txt_result";
    const string Current = "Canvas/txt_current";
    readonly ServerFixture fixture;

    public GameTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>A logged-in client in a single-mode game of Loop Chinese chess with the time limit (button index).</summary>
    Proc SingleGame(string user, int timeLimit = 0)
    {
        var client = fixture.LoggedIn(user, user);
        client.Pick("Loop_ChineseChess", timeLimit, single: true);
        client.WaitFor(Current, "黑方");
        return client;
    }

    static void Move(Proc client, int fx, int fy, int tx, int ty) => client.Move(fx, fy, tx, ty);

    /// <summary>
    /// Reads the column from the server's database for the Loop_ChineseChess score table.
    /// </summary>
    int Score(string user, string column) => fixture.Score(user, column);

    [Fact]
    public void SingleModeMovesBothSidesUntilTheGeneralsFace()
    {
        using var client = SingleGame("score125");
        // Each move waits for the turn text to change before the next taps, so no tap lands on the
        // wrong side's turn. After the last black move the result reads as a loss.
        Move(client, 4, 8, 4, 9);
        client.WaitFor(Current, "红方");
        Move(client, 4, 11, 4, 10);
        client.WaitFor(Current, "黑方");
        Move(client, 4, 9, 4, 10);
        client.WaitFor(Current, "红方");
        Move(client, 0, 11, 0, 10);
        client.WaitFor(Current, "黑方");
        Move(client, 4, 10, 5, 10);
        client.WaitFor(Result, "您失败了");
    }

    /// <summary>Black's extra 马 at (0, 4), where the standard game has no piece, moves.</summary>
    [Fact]
    public void MaCheExIsPlayedWithItsExtraHorses()
    {
        using var client = fixture.LoggedIn("score1025", "score1025");
        client.Pick("Loop_ChineseChess_MaChe_Ex", 0, single: true);
        client.WaitFor(Current, "黑方");
        Move(client, 0, 4, 1, 2);
        client.WaitFor(Current, "红方");
    }

    [Fact]
    public void TimeLimitCountsDownTheTurnAndResetsItForTheNextSide()
    {
        using var client = SingleGame("score250", timeLimit: 1);
        client.WaitFor("Canvas/txt_timeTotal", "180s");
        // A countdown is shown by the turn timer dropping to 27s or less while the total reads
        // 180s. After the move, a value of 28s or more means the next side's timer started again.
        var screen = client.WaitFor("Canvas/txt_timeCurrentLoop", t => Proc.Seconds(t) <= 27, "27s or less");
        Assert.Equal("180s", screen["Canvas/txt_timeTotal"]);
        Move(client, 4, 8, 4, 9);
        client.WaitFor(Current, "红方");
        client.WaitFor("Canvas/txt_timeCurrentLoop", t => Proc.Seconds(t) >= 28, "a new turn's 30s");
    }

    [Fact]
    public void ResignShowsTheResultCountsTheGameAndGoesBackToTheMenu()
    {
        // The baseline is read before the game starts, so the later +1 counts only this game.
        // Resigning in single mode is recorded in the Draw column.
        int draws = Score("score475", "Draw");
        using var client = SingleGame("score475");
        client.Send("click Canvas/btn_lose");
        client.WaitFor(Result, "您失败了");
        client.Send("click Canvas/panel_over/btn_back");
        client.WaitFor("Canvas/panel_start/btn_selectGame/Text", "开始游戏");
        Assert.Equal(draws + 1, Score("score475", "Draw"));
    }

    [Fact]
    public void ReplayStepsThroughTheRecordedPositions()
    {
        using var client = SingleGame("score675");
        Move(client, 4, 8, 4, 9);
        client.WaitFor(Current, "红方");
        Move(client, 4, 11, 4, 10);
        client.WaitFor(Current, "黑方");
        client.Send("click Canvas/btn_lose");
        client.WaitFor(Result, "您失败了");
        client.Send("click Canvas/panel_over/btn_replay");
        // The slider's ends are the start, with black to move, and the last recorded position,
        // after two moves, with black to move again. Next and previous step one position from
        // there.
        client.Send("slide Canvas/slider_replayProgress/slider 0");
        client.WaitFor(Current, "黑方");
        client.Send("click Canvas/slider_replayProgress/btn_next");
        client.WaitFor(Current, "红方");
        client.Send("slide Canvas/slider_replayProgress/slider 1");
        client.WaitFor(Current, "黑方");
        client.Send("click Canvas/slider_replayProgress/btn_previous");
        client.WaitFor(Current, "红方");
    }

    [Fact]
    public void RankListShowsMyRowFirstAndClearsMyNegativeScore()
    {
        using var client = SingleGame("score725");
        using (var db = new SQLiteConnection(fixture.Db))
        {
            // The score is written straight to the database while the client is in a game, so the
            // rank list must read it from the server.
            db.Execute("UPDATE UserGameScore_Loop_ChineseChess SET Score = -5 WHERE UserName = ?", "score725");
        }
        client.Send("click Canvas/btn_rank100");
        // Show keeps the first Text at each path, so this path names the first RankPanel row, and
        // the expected user name proves the own row comes first.
        var screen = client.WaitFor("Canvas/panel_rank100/scroll/content/RankPanel(Clone)/txt_username", "score725");
        Assert.Equal("-5", screen["Canvas/panel_rank100/scroll/content/RankPanel(Clone)/txt_score"]);
        client.Send("click Canvas/panel_rank100/btn_clearNegScore");
        client.WaitFor("Canvas/panel_rank100/scroll/content/RankPanel(Clone)/txt_score", "0");
        Assert.Equal(0, Score("score725", "Score"));
    }
}
