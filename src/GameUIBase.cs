/*
 * Drives the in-game HUD and end-of-match panel. Unity UI button, slider and pointer events are
 * turned into C# events that a game manager can subscribe to: OnLoseClicked, OnReplay,
 * OnReplayProgressUpdated and OnReplayProgressButtonClick. It also runs the top-100 ranking panel.
 * A click sends Rank100RequestServerRpc through DBManager, and isWaitingServer blocks further
 * requests until DBManager raises Rank100Callback, which fills rank100Parent with rows. Start
 * wires all listeners once, Update scrolls the rank list while an arrow is held, and SetTime,
 * SetWin, SetDraw and ShowInfo are the display entry points for other code.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameUIBase : MonoBehaviour
{
    public GameObject panel_info;
    public GameObject panel_over;
    public Button btn_lose;
    public System.Action OnLoseClicked;
    /// <summary>
    /// Holds the replay slider and its step buttons. Start treats the first Button found under it
    /// as +1 and the second as -1, so hierarchy order decides the direction.
    /// </summary>
    public Transform slider_replayProgress;
    public System.Action<float> OnReplayProgressUpdated;
    public System.Action<int> OnReplayProgressButtonClick;
    public System.Action OnReplay;
    public Button btn_replay;
    //rank
    public Button btn_rank100;
    public GameObject panel_rank100;
    public Transform rank100Parent;
    public GameObject panel_rankPrefab;
    /// <summary>
    /// Not set in the Inspector. Start takes it from the third child of panel_rank100, so that
    /// child order must be kept.
    /// </summary>
    Button btn_clearNegScore;
    //other
    public Text txt_name, txt_timeTotal, txt_timeCurrentLoop;
    public LanguageText txt_current;
    public LanguageText txt_myChess;

    //runtimes
    bool isWaitingServer;

    /// <summary>
    /// Subscribes only while enabled, so a disabled HUD ignores rank results. DBManager.Instance
    /// must already exist when this object is enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        DBManager.Instance.Rank100Callback += Rank100Callback;
    }
    protected virtual void OnDisable()
    {
        DBManager.Instance.Rank100Callback -= Rank100Callback;
    }

    protected virtual void Start()
    {
        btn_clearNegScore = panel_rank100.transform.GetChild(2).GetComponent<Button>();
        btn_lose.onClick.AddListener(() =>
        {
            OnLoseClicked?.Invoke();
        });

        btn_replay.onClick.AddListener(() =>
        {
            panel_over.SetActive(false);
            OnReplay?.Invoke();
            slider_replayProgress.gameObject.SetActive(true);
        });

        slider_replayProgress.GetComponentInChildren<Slider>().onValueChanged.AddListener((v) =>
        {
            OnReplayProgressUpdated?.Invoke(v);
        });
        // includeInactive lets the step buttons be found even when their objects are inactive at
        // Start. The slider object is activated later by the replay button.
        var buttons = slider_replayProgress.GetComponentsInChildren<Button>(includeInactive: true);
        buttons[0].onClick.AddListener(() =>
        {
            OnReplayProgressButtonClick?.Invoke(1);
        });
        buttons[1].onClick.AddListener(() =>
        {
            OnReplayProgressButtonClick?.Invoke(-1);
        });

        // The first Button found under panel_over loads scene index 1.
        panel_over.GetComponentInChildren<Button>().onClick.AddListener(()=>{
            SceneManager.LoadScene(1);
        });

        btn_rank100.onClick.AddListener(() =>
        {
            if (isWaitingServer) return;
            panel_rank100.SetActive(true);

            // Child 0 of rank100Parent is never a score row; the clearing loop starts at 1. So
            // more than one child means rows from an earlier answer are still shown, and no new
            // request is sent.
            if (rank100Parent.childCount > 1)
            {
                Debug.Log("Rank Parent child >1,return");
                return;
            }

            isWaitingServer = true;

            Debug.Log("Request Rank100...");
            // Keyed by the local client id and the current game's type. The answer arrives later
            // through Rank100Callback.
            DBManager.Instance.Rank100RequestServerRpc(NetworkManager.Singleton.LocalClientId, FindAnyObjectByType<GameManagerBase>().gameType);
        });

        btn_clearNegScore.onClick.AddListener(() =>
        {
            Debug.Log("ClearNegScore...");
            DBManager.Instance.ClearNegScoreServerRpc
                (NetworkManager.Singleton.LocalClientId,
                 FindAnyObjectByType<GameManagerBase>().gameType);
            // Rows are collected first and destroyed afterwards, starting at 1 so child 0
            // survives. Unity destroys objects at frame end, so childCount does not shrink during
            // the loop.
            var origins = new List<GameObject>();
            for(int i = 1; i < rank100Parent.childCount; i++)
            {
                origins.Add(rank100Parent.GetChild(i).gameObject);
            }
            foreach (var o in origins)
            {
                Destroy(o);
            }

            // The old rows are removed even while a request is pending; only the refresh request
            // is skipped then.
            if (isWaitingServer) return;
            isWaitingServer = true;
            DBManager.Instance.Rank100RequestServerRpc
                (NetworkManager.Singleton.LocalClientId,
                 FindAnyObjectByType<GameManagerBase>().gameType);

        });

        // Children 3 and 4 of panel_rank100 are the up and down arrows. Pressing one sets
        // rankPanelScrollDir to 1 or -1, and releasing it sets 0; Update reads this value each
        // frame.
        var scrollUpTrigger = panel_rank100.transform.GetChild(3).GetComponent<EventTrigger>();
        var scrollDownTrigger = panel_rank100.transform.GetChild(4).GetComponent<EventTrigger>();
        EventTrigger.Entry entry0 = new EventTrigger.Entry();
        entry0.eventID = EventTriggerType.PointerDown;
        entry0.callback.AddListener((v) => { rankPanelScrollDir = 1; });
        EventTrigger.Entry entry1 = new EventTrigger.Entry();
        entry1.eventID = EventTriggerType.PointerUp;
        entry1.callback.AddListener((v) => { rankPanelScrollDir = 0; });
        scrollUpTrigger.triggers.Add(entry0);
        scrollUpTrigger.triggers.Add(entry1);

        EventTrigger.Entry entry2 = new EventTrigger.Entry();
        entry2.eventID = EventTriggerType.PointerDown;
        entry2.callback.AddListener((v) => { rankPanelScrollDir = -1; });
        EventTrigger.Entry entry3 = new EventTrigger.Entry();
        entry3.eventID = EventTriggerType.PointerUp;
        entry3.callback.AddListener((v) => { rankPanelScrollDir = 0; });
        scrollDownTrigger.triggers.Add(entry2);
        scrollDownTrigger.triggers.Add(entry3);
    }
    int rankPanelScrollDir;
    protected virtual void Update()
    {
        if (panel_rank100.activeSelf)
        {
            // Moves 0.1 of the normalized range per second in the held direction. For example, at
            // 60 fps one frame adds about 0.0017, so a full 0-to-1 sweep takes about 10 seconds of
            // holding.
            panel_rank100.GetComponentInChildren<ScrollRect>().normalizedPosition +=
                ((Vector2.up) * Time.deltaTime * 0.1f * rankPanelScrollDir);
        }
    }

    private void Rank100Callback(List<UserGameScore> scores, UserGameScore myScore)
    {
        // Cleared before the panel check, so a new request becomes possible even if the panel was
        // closed meanwhile.
        isWaitingServer = false;

        int myIndexInRoom = ChessRoomManager.Instance.MyIndexInRoom;

        // Rows are built only while the panel is open. A response that arrives after closing is
        // dropped, leaving rank100Parent without rows, so the next button click requests again.
        if (panel_rank100.activeSelf)
        {
            // The local player's row comes first, right after child 0, and is tinted red to stand
            // apart from the list.
            GameObject myRow = Instantiate(panel_rankPrefab, rank100Parent);
            myRow.GetComponent<RankPanel>().Set(myScore);
            myRow.GetComponent<RankPanel>().SetColor(Color.red);

            foreach (var s in scores)
            {
                GameObject row = Instantiate(panel_rankPrefab, rank100Parent);
                row.GetComponent<RankPanel>().Set(s);
            }
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(rank100Parent as RectTransform);
    }

    public void SetTime(float total, float current)
    {
        // The int cast truncates, so 59.9 seconds shows as "59s".
        txt_timeTotal.text = ((int)total).ToString() + "s";
        txt_timeCurrentLoop.text = ((int)current).ToString() + "s";
    }

    public void SetWin(bool win)
    {
        panel_over.SetActive(true);
        // The Chinese literal is the LanguageDic key. GetCurrentLanguage returns it as is in
        // Chinese mode, or its English entry otherwise.
        panel_over.GetComponentInChildren<Text>().text = win ?
            LanguageDic.Instance.GetCurrentLanguage("您胜利了！") : LanguageDic.Instance.GetCurrentLanguage("您失败了");
    }

    public void SetDraw()
    {
        panel_over.SetActive(true);
        panel_over.GetComponentInChildren<Text>().text = LanguageDic.Instance.GetCurrentLanguage("平局");
    }

    public void ShowInfo(string info)
    {
        // panel_info is optional here; without it the message is dropped.
        if (panel_info == null) return;
        panel_info.SetActive(true);
        panel_info.GetComponentInChildren<Text>().text = info;
    }
}
