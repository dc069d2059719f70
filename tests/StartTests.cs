/*
 * Checks server start-up: the seeded accounts and score tables in its database, and that a new
 * client connects and shows the login screen in the default locale and in English.
 */
using SQLite;
using Xunit;

public class StartTests : IClassFixture<ServerFixture>
{
    readonly ServerFixture fixture;

    public StartTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void ServerCreatesTheDatabaseAndSeedsTheTestAccounts()
    {
        var users = fixture.SeededUsers();
        // Sorting first makes seeding order irrelevant; the number in each account name is its
        // seeded score, as the Loop Chinese chess check below shows.
        Assert.Equal(new[] { "score1025", "score125", "score1725", "score250", "score475", "score675", "score725" }, users.OrderBy(u => u));
        using var check = new SQLiteConnection(fixture.Db, SQLiteOpenFlags.ReadOnly);
        var tables = check.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type='table' AND name LIKE 'UserGameScore_%'");
        Assert.Equal(12, tables.Count);
        Assert.Equal(475, check.ExecuteScalar<int>("SELECT Score FROM UserGameScore_Loop_ChineseChess WHERE UserName = ?", "score475"));
    }

    [Fact]
    public void ClientConnectsAndShowsTheLoginScreen()
    {
        using var client = Proc.Client(fixture.Port);
        var screen = client.WaitFor("Canvas/txt_status", "已连接");
        Assert.Equal("登录", screen["Canvas/panel_login/btn_login/Text"]);
        // A second client started with the en_US locale gets English texts.
        using var english = Proc.Client(fixture.Port, "en_US.UTF-8");
        screen = english.WaitFor("Canvas/txt_status", "Connected");
        Assert.Equal("Log in", screen["Canvas/panel_login/btn_login/Text"]);
    }
}
