/*
 * Runs the main menu: start panel, game selection, time-limit selection, then matchmaking.
 * Choosing a game stores its index in selectGameButton. Choosing a time limit puts that game's
 * RoomUnique, with the chosen TimeLimitType, into the static fields, asks ChessRoomManager to join
 * or create a room, and starts a coroutine that reports to the server every 60 seconds. Update
 * drives the matching timer, the online counts and the connection-state label. The static isCn and
 * OnLanguageChanged form the global language switch that other components read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity.Netcode;
using System.Diagnostics;
[System.Serializable]
public class ButtonToGameMode
{
    public Button btn;
    public RoomUnique roomUnique;
    public int maxPlayer = 2;
}
public class Menu : MonoBehaviour, ILocalized
{
    /// <summary>
    /// Static, so other scenes can read the last chosen game type and room.
    /// </summary>
    public static ChessGameType typeCache;
    public static RoomUnique roomUnique;
    public Text txt_debug;
    public GameObject panel_start;
    public GameObject panel_selectGame;
    public GameObject panel_selectTimeLimit;
    public GameObject panel_matching;
    public Button btn_selectGame;
    public Toggle toggle_singleMode;
    public ButtonToGameMode[] btn_games;
    public Button btn_language;
    public Transform[] disablesGamesParents;
    public Button[] btn_timeModes;
    public Text txt_matchingTimer;
    public Button btn_quitMatch,btn_quit;
    OnlineUserQuery onlineUserQuery;
    public GameObject panel_info;
    //多语言字典
    public static bool isCn = true;
    /// <summary>
    /// Raised whenever isCn flips; Localizedtext instances subscribe to it to re-read their text.
    /// </summary>
    public static System.Action OnLanguageChanged;
    MenuState currState;
    float matchingTimer;

    int selectGameButton;
    private void Awake()
    {
        onlineUserQuery = GetComponentInChildren<OnlineUserQuery>();
    }

    /// <summary>
    /// Loops until stopped; the quit-match button stops it through StopAllCoroutines. Each tick
    /// sends the game type as an int with a count of 1.
    /// </summary>
    protected IEnumerator SinglePlayerAddScoreTimerIE()
    {
        while (true)
        {
            yield return new WaitForSeconds(60);
            DBManager.Instance.SingleModeTimerServerRpc(NetworkManager.Singleton.LocalClientId, (int)typeCache, 1);
        }
    }

    private void OnEnable()
    {
        OnLanguageChanged += ChangeLanguage;
    }
    private void OnDisable()
    {
        OnLanguageChanged -= ChangeLanguage;
    }
    void Start()
    {
        // Raised once at start so subscribed texts match isCn, which is static and may have been
        // flipped on an earlier visit.
        OnLanguageChanged?.Invoke();
        btn_language.GetComponentInChildren<Text>().text = isCn ? "English" : "中文";
        btn_language.onClick.AddListener(() =>
        {
            isCn = !isCn;
            OnLanguageChanged?.Invoke();
            btn_language.GetComponentInChildren<Text>().text = isCn ? "English" : "中文";
        });

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 60;
        if (NetworkManager.Singleton.IsClient)
        {
            currState = MenuState.已连接;
        }
        else
        {
            currState = MenuState.正在连接服务器;
        }

        btn_selectGame.onClick.AddListener(() =>
        {
            panel_start.SetActive(false);
            panel_selectGame.SetActive(true);
        });

        for (int i = 0; i < btn_games.Length; i++)
        {
            // Copied per iteration so each lambda captures its own index rather than the shared
            // loop variable.
            var copy = i;
            btn_games[copy].btn.onClick.AddListener(() =>
            {
                //加入房间 更改菜单显示
                if (!NetworkManager.Singleton.IsClient)
                {
                    currState = MenuState.未连接;
                    return;
                }
                selectGameButton = copy;
                panel_selectGame.SetActive(false);
                currState = MenuState.已加入房间;

                GameManagerBase.offlineMode=toggle_singleMode.isOn;
                panel_selectTimeLimit.SetActive(true);

                panel_selectGame.SetActive(false);
            });
        }

        for(int i = 0; i < btn_timeModes.Length; i++)
        {
            var copy = i;
            btn_timeModes[copy].onClick.AddListener(() =>
            {
                // The button index is used as the TimeLimitType value, so btn_timeModes must
                // follow the enum's order: button 0 maps to value 0, and so on.
                TimeLimitType currTimeLimit = (TimeLimitType)copy;
                typeCache = btn_games[selectGameButton].roomUnique.type;
                RoomUnique room = btn_games[selectGameButton].roomUnique;
                room.timeLimitType = currTimeLimit;

                // Offline mode asks for a one-player room. A two-player game, for example, then
                // matches with only the local player.
                int playerCount = GameManagerBase.offlineMode ? 1 : btn_games[selectGameButton].maxPlayer;

                // Only on success does the menu show the matching panel, reset the timer and start
                // the score coroutine. On failure the time panel stays open.
                if (ChessRoomManager.Instance.JoinRandomOrCreateRoom(room, playerCount))
                {
                    panel_selectTimeLimit.SetActive(false);
                    panel_matching.SetActive(true);
                    matchingTimer = 0;
                    //创建了一个匹配用的房间，开启计时
                    roomUnique = room;
                    StartCoroutine(SinglePlayerAddScoreTimerIE());
                }
            });
        }

        btn_quit.onClick.AddListener(()=>StartCoroutine(QuitIE()));

        btn_quitMatch.onClick.AddListener(() =>
        {
            panel_matching.SetActive(false);
            panel_start.SetActive(true);
            ChessRoomManager.Instance.LocalUserLeaveRoom(ChessRoomManager.UserLeaveRoomReason.QuitMatch);
            // Stops the score coroutine, along with any other coroutine running on this component.
            StopAllCoroutines();
        });

        //未解锁的游戏，打开提示窗口
        foreach (var parent in disablesGamesParents)
        {
            foreach (var button in parent.GetComponentsInChildren<Button>())
            {
                var image = button.image;
                // Multiplies every channel by 0.7, alpha included, to dim locked games. Their
                // clicks open the info panel instead.
                image.color = image.color * 0.7f;
                button.onClick.AddListener(() =>
                {
                    panel_info.SetActive(true);
                    panel_info.GetComponentInChildren<Text>().text = LanguageDic.Instance.GetCurrentLanguage("您的级别不能解锁此游戏，请继续努力！");
                });
            }
        }
    }

    IEnumerator QuitIE()
    {
        // Shuts the network down first, then waits a frame plus 0.2 s before the process is
        // killed.
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient)
        {
            NetworkManager.Singleton.Shutdown();
        }
        yield return null;

        yield return new WaitForSeconds(0.2f);
        Process.GetCurrentProcess().Kill();
    }

    // Update is called once per frame
    void Update()
    {
        if (panel_matching.activeSelf)
        {
            matchingTimer += Time.deltaTime;
            txt_matchingTimer.text = ((int)matchingTimer).ToString();
        }

        if (panel_selectTimeLimit.activeSelf)
        {
            for (int i=0;i< btn_timeModes.Length; i++)
            {
                // Builds the room key for each time limit of the selected game and writes its
                // online count into child 1 of that time button.
                RoomUnique room = btn_games[selectGameButton].roomUnique;
                room.timeLimitType =(TimeLimitType)i;
                var count = onlineUserQuery.GetCount(room);
                btn_timeModes[i].transform.GetChild(1).GetComponent<Text>().text =
                    string.Format("{0} ",count) +
                    LanguageDic.Instance.GetCurrentLanguage("人在线");
            }
        }

        // The enum name is itself the dictionary key, so in English mode a state without an entry
        // shows an empty label.
        txt_debug.text = LanguageDic.Instance.GetCurrentLanguage(currState.ToString());
    }

    public void ChangeLanguage()
    {
    }
}
