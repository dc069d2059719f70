/*
 * Sets up the build-order scenes: scene 0 holds the network objects and scene 1 the menu, and
 * Games.RegisterAll adds the game scenes from index 2. The network scene takes its server flag and
 * port from Program's parsed arguments, and it copies Language.Pairs into LanguageDic. The menu
 * scene puts Menu and MenuLogin on one canvas, fills their fields with the panels and controls
 * built here, and wires panel navigation through Ui.Switch buttons. Some panels must exist active
 * while Start runs, so they carry HideAfterStart, which hides them once the first frame is done.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Ui;

/// <summary>The scenes in build order, plainest form: only what src/ reads.</summary>
public static class Scenes
{
    public static void RegisterAll()
    {
        // Scene 0 is the one Program loads first.
        SceneRegistry.Register(0, "network", Network);
        SceneRegistry.Register(1, "menu", MenuScene);
        // Games numbers its scenes from 2, so this call has to come after scenes 0 and 1.
        Games.RegisterAll();
    }

    /// <summary>Scene 0: the network objects, kept across scene loads.</summary>
    static void Network()
    {
        var network = Node("NetworkManager");
        var manager = network.AddComponent<NetworkManager>();
        manager.address = "127.0.0.1";
        // The port is Program.Port: 7777 unless --port is given.
        manager.port = Program.Port;
        network.AddComponent<ChessNetworkManager>().server = Program.IsServer;

        // Pairs is read when this scene is built. That happens after every Games Add method has
        // run, so added pairs such as 白方 are included. Pairs hands over an array copy of the list.
        Add<LanguageDic>("LanguageDic").all = Language.Pairs;

        var managers = Node("Managers");
        managers.AddComponent<ChessRoomManager>();
        managers.AddComponent<ChessMessageManager>();
        managers.AddComponent<DBManager>();
        // TestAddUserScript exists only when run with --server.
        if (Program.IsServer)
        {
            Add<TestAddUserScript>("TestAddUserScript");
        }
    }

    /// <summary>Scene 1: MenuLogin's and Menu's panels.</summary>
    static void MenuScene()
    {
        Add<EventSystem>("EventSystem");
        Add<WaterMark>("WaterMark");
        var canvas = Node("Canvas").transform;
        // Both components share the canvas object, so each one's Start sees the same children.
        var menu = canvas.gameObject.AddComponent<Menu>();
        var login = canvas.gameObject.AddComponent<MenuLogin>();

        menu.txt_debug = Label(canvas, "txt_status", "");
        // The Text is added to the same object as OnlineUserQuery.
        Add<OnlineUserQuery>("txt_userCount", canvas).gameObject.AddComponent<Text>();
        menu.btn_language = Button(canvas, "btn_language", "English", null);
        Label(canvas, "txt_notice", "").gameObject.AddComponent<RemoteTXT>();

        var info = Node("panel_info", canvas, false);
        Label(info.transform, "txt_info", "");
        Switch(info.transform, "btn_close", "关闭", "Close", null, info);
        // Menu and MenuLogin share one info panel.
        menu.panel_info = login.panel_info = info;

        // Only the login panel starts visibly active. The delete-confirm panel is active only
        // until HideAfterStart hides it.
        var panelLogin = Node("panel_login", canvas);
        var panelStart = Node("panel_start", canvas, false);
        var panelRegister = Node("panel_register", canvas, false);
        var panelAuto = Node("panel_autoRegister", canvas, false);
        var panelDelete = Node("panel_delete", canvas, false);
        var panelConfirm = Node("panel_deleteConfirm", canvas);
        panelConfirm.AddComponent<HideAfterStart>();
        login.panel_login = panelLogin;
        login.panel_register = panelRegister;
        login.panel_autoRegister = panelAuto;
        login.panel_delete = panelDelete;
        login.panel_deleteConfirm = panelConfirm;

        var l = panelLogin.transform;
        Label(l, "txt_title", "登录", "Log in");
        login.input_userName = Field(l, "input_userName");
        login.input_password = Field(l, "input_password");
        login.btn_login = Button(l, "btn_login", "登录", "Log in");
        login.btn_autoRegister = Button(l, "btn_autoRegister", "快速注册", "Quick register");
        Switch(l, "btn_register", "注册", "Register", panelRegister, panelLogin);
        Switch(l, "btn_delete", "删除账号", "Delete account", panelDelete, panelLogin);
        // A successful login swaps the login panel for the start panel.
        login.OnLogin.AddListener(() =>
        {
            panelLogin.SetActive(false);
            panelStart.SetActive(true);
        });

        var r = panelRegister.transform;
        Label(r, "txt_title", "注册", "Register");
        login.input_register_userName = Field(r, "input_userName");
        login.input_register_password = Field(r, "input_password");
        login.input_register_name = Field(r, "input_name");
        login.btn_register_register = Button(r, "btn_register", "注册", "Register");
        Switch(r, "btn_back", "返回", "Back", panelLogin, panelRegister);

        var a = panelAuto.transform;
        var shown = Node("GameObject", a).transform;
        Label(shown, "Username", "");
        Label(shown, "Password", "");
        Label(shown, "Nickname", "");
        Switch(a, "btn_back", "返回", "Back", panelLogin, panelAuto);

        var d = panelDelete.transform;
        Label(d, "txt_title", "删除账号", "Delete account");
        login.input_delete_userName = Field(d, "input_userName");
        login.input_delete_password = Field(d, "input_password");
        login.btn_delete_delete = Button(d, "btn_delete", "删除", "Delete");
        Switch(d, "btn_back", "返回", "Back", panelLogin, panelDelete);

        var c = panelConfirm.transform;
        Label(c, "txt_confirm", "确定删除该账号吗？", "Delete this account?");
        Button(c, "btn_yes", "确定", "Yes");
        // Only No gets a listener here, which hides the confirm panel. Yes gets none in this file.
        Switch(c, "btn_no", "取消", "No", null, panelConfirm);

        // The game panel stays active for the first frame so that Menu's Start can find its
        // buttons.
        var panelGames = Node("panel_selectGame", canvas);
        panelGames.AddComponent<HideAfterStart>();
        var panelTime = Node("panel_selectTimeLimit", canvas, false);
        var panelMatching = Node("panel_matching", canvas, false);
        menu.panel_start = panelStart;
        menu.panel_selectGame = panelGames;
        menu.panel_selectTimeLimit = panelTime;
        menu.panel_matching = panelMatching;

        var s = panelStart.transform;
        menu.btn_selectGame = Button(s, "btn_selectGame", "开始游戏", "Play");
        menu.toggle_singleMode = Add<Toggle>("toggle_singleMode", s);
        Label(menu.toggle_singleMode.transform, "Text", "单人模式", "Single mode");
        login.btn_exitLogin = Button(s, "btn_exitLogin", "退出登录", "Log out");
        menu.btn_quit = Button(s, "btn_quit", "退出", "Quit");

        var g = panelGames.transform;
        Label(g, "txt_title", "选择游戏", "Choose a game");
        menu.btn_games = Games.MenuButtons(g);
        // The two buttons under "locked" are the ones listed in disablesGamesParents.
        var locked = Node("locked", g).transform;
        Button(locked, "btn_BlackWhite_3D", "立体黑白棋", "3D Reversi");
        Button(locked, "btn_InternationalChess", "国际象棋", "Chess");
        menu.disablesGamesParents = new[] { locked };
        Switch(g, "btn_back", "返回", "Back", panelStart, panelGames);

        var t = panelTime.transform;
        // The three time modes line up by index across cn, en and btn_timeModes.
        string[] cn = { "不限时", "3分钟+30秒", "10分钟+60秒" };
        string[] en = { "No limit", "3 min + 30 s", "10 min + 60 s" };
        menu.btn_timeModes = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            menu.btn_timeModes[i] = Button(t, "btn_time" + i, cn[i], en[i]);
            // Each time button gets an empty txt_count label as a child.
            Label(menu.btn_timeModes[i].transform, "txt_count", "");
        }
        Switch(t, "btn_back", "返回", "Back", panelGames, panelTime);

        var m = panelMatching.transform;
        Label(m, "txt_title", "匹配中", "Matching");
        menu.txt_matchingTimer = Label(m, "txt_matchingTimer", "0");
        menu.btn_quitMatch = Button(m, "btn_quitMatch", "取消匹配", "Stop matching");
    }
}

/// <summary>
/// Scene-side stand-in: MenuLogin and Menu read the buttons of the delete-confirm and game panels in
/// Start, which finds them only while the panel is active, so those panels are active at load and
/// hidden once the first frame is done.
/// </summary>
public class HideAfterStart : MonoBehaviour
{
    /// <summary>
    /// LateUpdate runs after every Start and Update of the first frame. By then the other
    /// components have found their buttons. Destroying this component keeps it from hiding the
    /// panel again when the panel is reopened.
    /// </summary>
    void LateUpdate()
    {
        gameObject.SetActive(false);
        Destroy(this);
    }
}
