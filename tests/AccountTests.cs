/*
 * End-to-end account tests. Each test starts a client process against the shared server fixture
 * and waits until it reports being connected. It then drives the login, register, quick-register,
 * delete and logout panels with text commands that type into or click objects named by their scene
 * paths. Outcomes are read from the info panel or the start button's label. The registration test
 * also opens the server's SQLite database to check what was stored.
 */
using SQLite;
using Xunit;

public class AccountTests : IClassFixture<ServerFixture>
{
    /// <summary>
    /// Scene path of the message text the client shows for each server answer; most checks wait
    /// here for the expected message.
    /// </summary>
    const string Info = "Canvas/panel_info/txt_info";
    /// <summary>
    /// Label of the start panel's game button; waiting for its text is how a test knows a login
    /// went through.
    /// </summary>
    const string Start = "Canvas/panel_start/btn_selectGame/Text";
    readonly ServerFixture fixture;

    public AccountTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Sends the three commands without waiting, so each call is followed by a WaitFor on Info or
    /// Start that picks up the answer.
    /// </summary>
    static void Login(Proc client, string user, string password)
    {
        client.Send($"type Canvas/panel_login/input_userName {user}");
        client.Send($"type Canvas/panel_login/input_password {password}");
        client.Send("click Canvas/panel_login/btn_login");
    }

    /// <summary>
    /// Closes the info panel left by the previous answer before refilling the register fields; like
    /// Login it leaves waiting to the caller.
    /// </summary>
    static void Register(Proc client, string user, string password, string name)
    {
        client.Send("click Canvas/panel_info/btn_close");
        client.Send($"type Canvas/panel_register/input_userName {user}");
        client.Send($"type Canvas/panel_register/input_password {password}");
        client.Send($"type Canvas/panel_register/input_name {name}");
        client.Send("click Canvas/panel_register/btn_register");
    }

    /// <summary>
    /// Returns only once the status text shows the connected message, so no command goes out before
    /// the server link is up. Passing an earlier client's DataDir starts the new client on that
    /// client's saved data.
    /// </summary>
    Proc Connected(string dataDir = null)
    {
        var client = Proc.Client(fixture.Port, dataDir: dataDir);
        client.WaitFor("Canvas/txt_status", "已连接");
        return client;
    }

    [Fact]
    public void LogInChecksThePasswordTheNameAndWhoIsOnlineAndIsRemembered()
    {
        using var client = Connected();
        // An empty password must be stopped in the client: after a one-second wait the info panel
        // is not on screen at all.
        Login(client, "score250", "");
        client.Send("wait 1");
        Assert.False(client.Show().ContainsKey(Info), "an empty password went to the server");
        Login(client, "score250", "wrong");
        client.WaitFor(Info, "密码错误");
        Login(client, "nobody", "x");
        client.WaitFor(Info, "用户名不存在");
        Login(client, "score250", "score250");
        client.WaitFor(Start, "开始游戏");

        using var other = Connected();
        Login(other, "score250", "score250");
        other.WaitFor(Info, "用户在线中");

        // The first client is closed before a new one starts on its data directory; that client
        // presses login without typing, so it passes only if the last login was saved and filled
        // back in.
        client.Dispose();
        using var again = Connected(client.DataDir);
        again.Send("click Canvas/panel_login/btn_login");
        again.WaitFor(Start, "开始游戏");
    }

    [Fact]
    public void RegisterCreatesTheUserAndRefusesTakenOrLongNames()
    {
        using var client = Connected();
        client.Send("click Canvas/panel_login/btn_register");
        Register(client, "newuser", "pw", "新手");
        client.WaitFor(Info, "注册成功");
        Register(client, "newuser", "pw", "other");
        client.WaitFor(Info, "用户名已存在");
        Register(client, "newuser2", "pw", "新手");
        client.WaitFor(Info, "昵称已存在");
        Register(client, "newuser3", "pw", "一二三四五六七");
        client.WaitFor(Info, "用户名或昵称过长");

        // Read-only check of what the server stored: one row with the name, a password that
        // differs from the typed text, a UserGameScore_Go_12 row made at registration, and no row
        // for the refused seven-character name.
        using var db = new SQLiteConnection(fixture.Db, SQLiteOpenFlags.ReadOnly);
        Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM User WHERE UserName = ? AND Name = ?", "newuser", "新手"));
        Assert.NotEqual("pw", db.ExecuteScalar<string>("SELECT Password FROM User WHERE UserName = ?", "newuser"));
        Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM UserGameScore_Go_12 WHERE UserName = ?", "newuser"));
        Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM User WHERE UserName = ?", "newuser3"));
    }

    [Fact]
    public void QuickRegisterShowsAFreeNameAndPasswordThatLogIn()
    {
        using var client = Connected();
        client.Send("click Canvas/panel_login/btn_autoRegister");
        var screen = client.WaitFor("Canvas/panel_autoRegister/GameObject/Username", "V");
        string name = screen["Canvas/panel_autoRegister/GameObject/Username"];
        Assert.Matches("^V1000000[0-9]$", name);
        Assert.Matches("^[a-z0-9]{8}$", screen["Canvas/panel_autoRegister/GameObject/Password"]);
        Assert.Equal(name, screen["Canvas/panel_autoRegister/GameObject/Nickname"]);
        // Back on the login panel the test presses login without typing, so it relies on the
        // generated account being filled in there.
        client.Send("click Canvas/panel_autoRegister/btn_back");
        client.Send("click Canvas/panel_login/btn_login");
        client.WaitFor(Start, "开始游戏");
    }

    [Fact]
    public void DeleteAccountThroughItsConfirmPanel()
    {
        using var client = Connected();
        client.Send("click Canvas/panel_login/btn_register");
        Register(client, "todelete", "secret", "todelete");
        client.WaitFor(Info, "注册成功");
        client.Send("click Canvas/panel_info/btn_close");
        client.Send("click Canvas/panel_register/btn_back");
        client.Send("click Canvas/panel_login/btn_delete");
        // Each round is one attempt and its expected answer: wrong password, then success, then
        // the account already gone; every attempt must pass the confirm panel before the answer
        // shows.
        foreach (var (user, password, result) in new[] { ("todelete", "wrong", "密码错误"), ("todelete", "secret", "删除成功"), ("todelete", "secret", "用户不存在") })
        {
            client.Send("click Canvas/panel_info/btn_close");
            client.Send($"type Canvas/panel_delete/input_userName {user}");
            client.Send($"type Canvas/panel_delete/input_password {password}");
            client.Send("click Canvas/panel_delete/btn_delete");
            client.WaitFor("Canvas/panel_deleteConfirm/txt_confirm", "确定");
            client.Send("click Canvas/panel_deleteConfirm/btn_yes");
            client.WaitFor(Info, result);
        }
    }

    [Fact]
    public void LogOutReturnsToTheLoginPanelAndFreesTheName()
    {
        using var client = Connected();
        Login(client, "score475", "score475");
        client.WaitFor(Start, "开始游戏");
        client.Send("click Canvas/panel_start/btn_exitLogin");
        client.WaitFor("Canvas/panel_login/btn_login/Text", "登录");
        // A second client logging into the account after the logout shows the server no longer
        // holds it as online.
        using var other = Connected();
        Login(other, "score475", "score475");
        other.WaitFor(Start, "开始游戏");

        // Losing a single-player game and logging out again checks that logout also works from the
        // start panel reached after a finished game.
        other.Pick("Loop_ChineseChess", 0, single: true);
        other.WaitFor(Proc.Current, "黑方");
        other.Send("click Canvas/btn_lose");
        other.WaitFor(Proc.Result, "您失败了");
        other.Send("click Canvas/panel_over/btn_back");
        other.WaitFor(Start, "开始游戏");
        other.Send("click Canvas/panel_start/btn_exitLogin");
        other.WaitFor("Canvas/panel_login/btn_login/Text", "登录");
    }

    [Fact]
    public void LanguageButtonSwitchesLabelsStatusAndCounts()
    {
        using var client = Connected();
        client.Send("click Canvas/btn_language");
        // After switching, the language button offers Chinese while status, login label and user
        // count are in English; a second click brings the Chinese back.
        var screen = client.WaitFor("Canvas/txt_status", "Connected");
        Assert.Equal("中文", screen["Canvas/btn_language/Text"]);
        Assert.Equal("Log in", screen["Canvas/panel_login/btn_login/Text"]);
        client.WaitFor("Canvas/txt_userCount", "Users：");
        client.Send("click Canvas/btn_language");
        screen = client.WaitFor("Canvas/txt_status", "已连接");
        Assert.Equal("登录", screen["Canvas/panel_login/btn_login/Text"]);
    }
}
