using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

/// <summary>Starts the built start program as a server or a client process and talks to its driver.</summary>
public sealed class Proc : IDisposable
{
    readonly Process process;
    readonly BlockingCollection<string> lines = new();
    readonly ConcurrentQueue<string> log = new();
    public readonly string DataDir;

    /// <summary>A loopback port where nothing listens: a notice request through it fails at once, on this machine.</summary>
    const string NoListenerProxy = "http://127.0.0.1:9";

    Proc(string args, string dataDir, string lang, string proxy = null)
    {
        DataDir = dataDir;
        string start = Path.Combine(AppContext.BaseDirectory, "Start.dll");
        var info = new ProcessStartInfo("dotnet", $"\"{start}\" {args} --data \"{dataDir}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.Environment["LANG"] = lang;
        info.Environment["HTTP_PROXY"] = info.Environment["http_proxy"] = proxy ?? NoListenerProxy;
        info.Environment.Remove("NO_PROXY");
        info.Environment.Remove("no_proxy");
        process = Process.Start(info)!;
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) log.Enqueue(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "boardgames-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static Proc Server(int port) => new($"--server --port {port}", NewDataDir(), "en_US.UTF-8");

    public static Proc Client(int port, string lang = "zh_CN.UTF-8", string dataDir = null, string proxy = null)
        => new($"--port {port}", dataDir ?? NewDataDir(), lang, proxy);

    public bool WaitExit(double seconds) => process.WaitForExit(TimeSpan.FromSeconds(seconds));

    public void Send(string command)
    {
        process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    /// <summary>The screen: every active Text as path → text.</summary>
    public Dictionary<string, string> Show()
    {
        Send("show");
        var screen = new Dictionary<string, string>();
        while (lines.TryTake(out var line, TimeSpan.FromSeconds(20)))
        {
            if (line == "--") return screen;
            int sep = line.IndexOf(": ", StringComparison.Ordinal);
            if (sep > 0) screen.TryAdd(line[..sep], line[(sep + 2)..]);
        }
        throw new TimeoutException("no screen from the client");
    }

    /// <summary>Shows the screen until a Text at the path holds the text, or the time is up.</summary>
    public Dictionary<string, string> WaitFor(string path, string text, double seconds = 15)
        => WaitFor(path, t => t.Contains(text), $"'{text}'", seconds);

    /// <summary>Shows the screen until the Text at the path meets the condition, or the time is up.</summary>
    public Dictionary<string, string> WaitFor(string path, Func<string, bool> condition, string what, double seconds = 15)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        Dictionary<string, string> screen;
        do
        {
            screen = Show();
            if (screen.TryGetValue(path, out var t) && condition(t)) return screen;
            Thread.Sleep(200);
        }
        while (DateTime.UtcNow < until);
        throw new TimeoutException($"{path} never showed {what}; screen:\n" + string.Join("\n", screen.Select(p => $"{p.Key}: {p.Value}"))
            + "\nlog:\n" + string.Join("\n", log.TakeLast(30)));
    }

    /// <summary>Taps a grid of Loop Chinese chess's board 0, then another: select and move.</summary>
    public void Move(int fx, int fy, int tx, int ty)
    {
        float z = Games.LoopChineseBoardZ;
        Send($"tap {fx} 0 {fy + z}");
        Send($"tap {tx} 0 {ty + z}");
    }

    /// <summary>From the menu's start panel: a game, single mode or not, and a time limit (button index).</summary>
    public void Pick(string game, int timeLimit, bool single = false)
    {
        Send("click Canvas/panel_start/btn_selectGame");
        Send($"toggle Canvas/panel_start/toggle_singleMode {(single ? "on" : "off")}");
        Send($"click Canvas/panel_selectGame/btn_{game}");
        Send("wait 1");
        Send($"click Canvas/panel_selectTimeLimit/btn_time{timeLimit}");
    }

    public const string Current = "Canvas/txt_current", Mine = "Canvas/txt_myChess", Result = "Canvas/panel_over/txt_result";

    /// <summary>Two logged-in clients pick the game with no time limit; once it has started on both (the side
    /// named first to move), returns them as the one that plays that side, then the other.</summary>
    public static (Proc first, Proc second) Match(Proc a, Proc b, string game, string first)
    {
        a.Pick(game, 0);
        b.Pick(game, 0);
        var screen = a.WaitFor(Current, first, 20);
        b.WaitFor(Current, first, 20);
        return screen[Mine] == first ? (a, b) : (b, a);
    }

    /// <summary>Alone in a ten-minute room until the AI takes the other seat: makes my first move if my side
    /// is the one named first, then waits until the AI has moved and it is my turn. Returns that screen.</summary>
    public Dictionary<string, string> AgainstTheAI(string game, string first, Action<Proc> myFirstMove)
    {
        Pick(game, 2);
        string me = WaitFor(Mine, t => t != "", "a side", 20)[Mine];
        if (me == first)
        {
            myFirstMove(this);
            WaitFor(Current, t => t != me, "the AI's turn");
        }
        return WaitFor(Current, me, 20);
    }

    /// <summary>The game has ended on both clients: this one shows the win, the other the loss.</summary>
    public void Beats(Proc loser)
    {
        loser.WaitFor(Result, "您失败了");
        WaitFor(Result, "您胜利了！");
    }

    /// <summary>Resigns (btn_lose): the other player wins.</summary>
    public void ResignsTo(Proc winner)
    {
        Send("click Canvas/btn_lose");
        winner.Beats(this);
    }

    /// <summary>The seconds a time Text shows ("29s" gives 29).</summary>
    public static int Seconds(string text) => int.Parse(text.TrimEnd('s'));

    public void Dispose()
    {
        try
        {
            if (!process.HasExited) process.Kill(true);
            process.WaitForExit(5000);
        }
        catch (InvalidOperationException) { }
        process.Dispose();
    }
}

/// <summary>A server on a free port, for the tests of one class.</summary>
public sealed class ServerFixture : IDisposable
{
    public readonly int Port = Proc.FreePort();
    public readonly Proc Server;

    /// <summary>Starts the server and waits until it has seeded the test accounts.</summary>
    public ServerFixture()
    {
        Server = Proc.Server(Port);
        var until = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < until && SeededUsers().Count < 7)
        {
            Thread.Sleep(300);
        }
    }

    public List<string> SeededUsers()
    {
        if (!File.Exists(Db)) return new();
        try
        {
            using var db = new SQLite.SQLiteConnection(Db, SQLite.SQLiteOpenFlags.ReadOnly);
            return db.QueryScalars<string>("SELECT UserName FROM User WHERE UserName LIKE 'score%'");
        }
        catch (SQLite.SQLiteException)
        {
            return new();
        }
    }

    public string Db => Path.Combine(Server.DataDir, "UserDB");

    /// <summary>A client logged in as the given user, on the menu.</summary>
    public Proc LoggedIn(string user, string password)
    {
        var client = Proc.Client(Port);
        client.WaitFor("Canvas/txt_status", "已连接");
        client.Send($"type Canvas/panel_login/input_userName {user}");
        client.Send($"type Canvas/panel_login/input_password {password}");
        client.Send("click Canvas/panel_login/btn_login");
        client.WaitFor("Canvas/panel_start/btn_selectGame/Text", "开始游戏");
        return client;
    }

    public int Score(string user, string column, string game = "Loop_ChineseChess")
    {
        using var db = new SQLite.SQLiteConnection(Db, SQLite.SQLiteOpenFlags.ReadOnly);
        return db.ExecuteScalar<int>($"SELECT {column} FROM UserGameScore_{game} WHERE UserName = ?", user);
    }

    public void Dispose() => Server.Dispose();
}
