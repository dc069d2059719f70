/*
 * Runs real client processes against a test server to check matching, online counts, the AI seat,
 * two-player games, drop-outs, time credits and the client's own time limit. It reads results from
 * the clients' screens and from the server's database. xUnit gives each test class one
 * ServerFixture for all its tests, so scores carry over between tests, and score checks in the
 * first class compare against baselines read beforehand. Clients are driven by sent commands and
 * then awaited until a named screen element shows an expected text; WaitUntil covers database
 * values that land after the screen has changed.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

/// <summary>Matching, rooms, the AI seat and two players, between real clients.</summary>
public class NetworkTests : IClassFixture<ServerFixture>
{
    const string Current = "Canvas/txt_current";
    const string Result = "Canvas/panel_over/txt_result";
    const string Timer = "Canvas/panel_matching/txt_matchingTimer";
    const string StartPanel = "Canvas/panel_start/btn_selectGame/Text";
    readonly ServerFixture fixture;

    public NetworkTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    Proc Menu(string user) => fixture.LoggedIn(user, user);

    /// <summary>Two clients matched into one game of Loop Chinese chess: (black, red).</summary>
    static (Proc black, Proc red) Match(Proc a, Proc b) => Proc.Match(a, b, "Loop_ChineseChess", "黑方");

    /// <summary>
    /// Polls the condition every 200 ms for up to 15 seconds and then throws a TimeoutException
    /// carrying what, so a score write that lags behind the screen can be awaited without a fixed
    /// sleep.
    /// </summary>
    static void WaitUntil(Func<bool> condition, string what)
    {
        var until = DateTime.UtcNow.AddSeconds(15);
        while (!condition())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException(what);
            Thread.Sleep(200);
        }
    }

    [Fact]
    public void TwoClientsPlayEachOtherAndOnlyTheOtherGetsTheMoves()
    {
        using var a = Menu("score125");
        using var b = Menu("score250");
        var (black, red) = Match(a, b);
        // Which account got black depends on the match, so the user names are paired to sides by
        // comparing the returned black process with a.
        string blackUser = black == a ? "score125" : "score250", redUser = black == a ? "score250" : "score125";
        // Baselines are read before play because the fixture, and with it the database, is shared
        // by every test in this class.
        int blackLosses = fixture.Score(blackUser, "Lose"), redWins = fixture.Score(redUser, "Win");
        Assert.Equal("红方", red.Show()[Proc.Mine]);

        black.Move(4, 8, 4, 9);
        red.WaitFor(Current, "红方");
        Assert.Equal("红方", black.Show()[Current]);
        red.Move(4, 11, 4, 10);
        black.WaitFor(Current, "黑方");
        Assert.Equal("黑方", red.Show()[Current]);

        black.ResignsTo(red);
        WaitUntil(() => fixture.Score(blackUser, "Lose") == blackLosses + 1 && fixture.Score(redUser, "Win") == redWins + 1, "scores");
    }

    [Fact]
    public void AloneInATenMinuteRoomTheAITakesTheSeatAndPlays()
    {
        using var client = Menu("score475");
        client.Pick("Loop_ChineseChess", 2);
        client.WaitFor(Timer, "0");
        // The side is not known in advance, so this waits for any non-empty side label and allows
        // a longer wait than usual.
        var screen = client.WaitFor(Proc.Mine, t => t != "", "a side", 20);
        string me = screen[Proc.Mine];
        client.WaitFor(Current, me, 20);
        // These are the same opening moves as in the two-player test, chosen by the side this
        // client was given.
        if (me == "黑方")
        {
            client.Move(4, 8, 4, 9);
        }
        else
        {
            client.Move(4, 11, 4, 10);
        }
        // Once the turn leaves this client, the name on that screen is taken as the opponent's,
        // and the database must flag that account as AI.
        string ai = client.WaitFor(Current, t => t != me, "the AI's turn")["Canvas/txt_name"];
        using (var db = new SQLite.SQLiteConnection(fixture.Db, SQLite.SQLiteOpenFlags.ReadOnly))
        {
            Assert.True(db.ExecuteScalar<bool>("SELECT AI FROM User WHERE UserName = ?", ai));
        }
        // Waiting for the turn to come back before resigning lets the AI finish its move first.
        int aiScore = fixture.Score(ai, "Score"), aiWins = fixture.Score(ai, "Win"), myScore = fixture.Score("score475", "Score");
        client.WaitFor(Current, me, 20);

        client.Send("click Canvas/btn_lose");
        client.WaitFor(Result, "您失败了");
        // Resigning here costs the player two points. That score is polled until it lands, and
        // then the AI must show two more points and one more win.
        WaitUntil(() => fixture.Score("score475", "Score") == myScore - 2, "the player's two points");
        Assert.Equal(aiScore + 2, fixture.Score(ai, "Score"));
        Assert.Equal(aiWins + 1, fixture.Score(ai, "Win"));
    }

    [Fact]
    public void MatchingCountsSecondsQuitFreesTheSeatAndLockedGamesSaySo()
    {
        using var a = Menu("score675");
        a.Send("click Canvas/panel_start/btn_selectGame");
        a.Send("click Canvas/panel_selectGame/locked/btn_InternationalChess");
        a.WaitFor("Canvas/panel_info/txt_info", "您的级别不能解锁此游戏，请继续努力！");
        a.Send("click Canvas/panel_info/btn_close");
        a.Send("click Canvas/panel_selectGame/btn_back");
        a.Pick("Loop_ChineseChess", 1);
        a.WaitFor(Timer, t => int.Parse(t) >= 1, "a second");
        a.Send("click Canvas/panel_matching/btn_quitMatch");
        a.WaitFor(StartPanel, "开始游戏");

        // A second account matching into the same room stays unmatched for at least two seconds,
        // so the quit left no one waiting there; a missing current-turn label means no game began.
        using var b = Menu("score725");
        b.Pick("Loop_ChineseChess", 1);
        var screen = b.WaitFor(Timer, t => int.Parse(t) >= 2, "two seconds");
        Assert.False(screen.ContainsKey(Current));
    }

    [Fact]
    public void OnlineCountsComeFromTheServer()
    {
        using var a = Menu("score1025");
        // a waits in room 0 so that b, browsing the same game, sees one person online there.
        a.Pick("Loop_ChineseChess", 0);
        a.WaitFor(Timer, "0");
        using var b = Menu("score1725");
        b.Send("click Canvas/panel_start/btn_selectGame");
        b.Send("click Canvas/panel_selectGame/btn_Loop_ChineseChess");
        b.WaitFor("Canvas/panel_selectTimeLimit/btn_time0/txt_count", "1 人在线");
        // The expected count is computed inside the predicate, so it is worked out again from the
        // current minute each time it is checked.
        b.WaitFor("Canvas/panel_selectTimeLimit/btn_time2/txt_count", t => t == $"{AIRoom(8)} 人在线", "the AI rooms' count");
        b.WaitFor("Canvas/txt_userCount", t => t == $"用户人数：{1 + Enumerable.Range(0, 64).Sum(AIRoom)}", "the total");
        b.Send("click Canvas/panel_selectTimeLimit/btn_back");
        b.Send("click Canvas/panel_selectGame/btn_Go_12");
        b.WaitFor("Canvas/panel_selectTimeLimit/btn_time0/txt_count", "0 人在线");
    }

    /// <summary>What the server counts for the ii-th of its 64 ten-minute AI rooms (four a game, sixteen for the
    /// hole maps) this minute; Loop Chinese chess's standard one is the ninth.</summary>
    static int AIRoom(int ii) => 30 + new Random(DateTime.Now.Minute + ii).Next(-7, 8);

    [Fact]
    public void AClientThatDropsOutLosesAPointAndTheOtherGoesBackToTheMenu()
    {
        int before = fixture.Score("score125", "Score"), other = fixture.Score("score250", "Score");
        var a = Menu("score125");
        using var b = Menu("score250");
        Match(a, b);
        a.Dispose();
        b.WaitFor(StartPanel, "开始游戏");
        // Leaving before twenty steps costs the leaver one point and leaves the other's score
        // unchanged.
        WaitUntil(() => fixture.Score("score125", "Score") == before - 1, "the leaver's point");
        Assert.Equal(other, fixture.Score("score250", "Score"));
    }

    [Fact]
    public void AfterTwentyStepsTheOtherGainsAPointWhenOneDropsOut()
    {
        var a = Menu("score475");
        using var b = Menu("score675");
        var (black, red) = Match(a, b);
        var (leaver, stayer) = black == a ? ("score475", "score675") : ("score675", "score475");
        int before = fixture.Score(leaver, "Score"), other = fixture.Score(stayer, "Score");
        // Eleven rounds of two moves make 22 steps, past the twenty-step mark. Each side shuffles
        // one piece at x = 0: for i = 0, black goes from y 5 to 4 and red from 14 to 13, and for i
        // = 1 both go back.
        for (int i = 0; i < 11; i++)
        {
            int from = 5 - i % 2, to = 4 + i % 2;
            black.Move(0, from, 0, to);
            red.WaitFor(Current, "红方");
            red.Move(0, 9 + from, 0, 9 + to);
            black.WaitFor(Current, "黑方");
        }
        // After twenty steps the leaver still loses a point, but now the player who stays gains
        // one.
        black.Dispose();
        red.WaitFor(StartPanel, "开始游戏");
        WaitUntil(() => fixture.Score(leaver, "Score") == before - 1 && fixture.Score(stayer, "Score") == other + 1, "both points");
    }

    [Fact]
    public void RemoteNoticeShowsTheFetchedText()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var served = Task.Run(() =>
        {
            using var socket = listener.AcceptTcpClient();
            var stream = socket.GetStream();
            var buffer = new byte[4096];
            // Only part of the request is read before answering; it is never parsed.
            stream.ReadAtLeast(buffer, 16);
            var body = Encoding.UTF8.GetBytes("今日公告：欢迎");
            // Content-Length counts the UTF-8 bytes of the body, not its characters, and
            // Connection: close ends the exchange after this one response.
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head);
            stream.Write(body);
        });
        // The client's proxy points at the local listener, so its notice fetch is answered by the
        // task above.
        using var client = Proc.Client(fixture.Port, proxy: $"http://127.0.0.1:{port}");
        client.WaitFor("Canvas/txt_notice", "今日公告：欢迎");
        listener.Stop();
    }
}

/// <summary>Jobs that take the time the code sets: a minute of matching, the server going away.</summary>
public class NetworkTimeTests : IClassFixture<ServerFixture>
{
    readonly ServerFixture fixture;

    public NetworkTimeTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void MatchingForAMinuteCreditsAMinute()
    {
        using var client = fixture.LoggedIn("score125", "score125");
        client.Pick("Loop_ChineseChess", 0);
        client.WaitFor("Canvas/panel_matching/txt_matchingTimer", t => int.Parse(t) >= 61, "61 seconds", 75);
        Thread.Sleep(500);
        Assert.Equal(1, fixture.Score("score125", "SinglePlayerModeMinutes"));
    }

    [Fact]
    public void PlayingForFiveMinutesCreditsFiveMinutes()
    {
        using var client = fixture.LoggedIn("score475", "score475");
        client.Pick("Loop_ChineseChess", 0, single: true);
        client.WaitFor("Canvas/txt_current", "黑方");
        Thread.Sleep(TimeSpan.FromSeconds(302));
        Assert.Equal(5, fixture.Score("score475", "SinglePlayerModeMinutes"));
    }

    [Fact]
    public void AClientWhoseServerGoesAwayReturnsToTheMenu()
    {
        // This test owns its own server, so it can stop it without touching the shared fixture.
        var server = new ServerFixture();
        using var client = server.LoggedIn("score250", "score250");
        client.Pick("Loop_ChineseChess", 0, single: true);
        client.WaitFor("Canvas/txt_current", "黑方");
        server.Dispose();
        client.WaitFor("Canvas/txt_status", "正在连接服务器");
        Assert.True(client.Show().ContainsKey("Canvas/panel_start/btn_selectGame/Text"));
    }
}

/// <summary>WaterMark ends a client 600 seconds after it starts.</summary>
public class WaterMarkTests : IClassFixture<ServerFixture>
{
    readonly ServerFixture fixture;

    public WaterMarkTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void AClientEndsAfterSixHundredSeconds()
    {
        using var client = Proc.Client(fixture.Port);
        client.WaitFor("Canvas/txt_status", "已连接");
        // The client is still running at 590 seconds but gone within the next 20, which brackets
        // the 600-second end.
        Assert.False(client.WaitExit(590));
        Assert.True(client.WaitExit(20));
    }
}
