/*
 * Unity view for the game screen that turns button presses into C# callbacks and shows score and
 * result panels. Start hooks each rotate button's pointer down and pointer up to RotateAction with
 * the button's index, passing true on press and false on release. It also wires the remaining
 * buttons to their actions, and actions with no listener are skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Go_12_GameUI : GameUIBase
{
    public EventTrigger[] btn_rotate;
    public Button btn_giveUp, btn_calculate, btn_gameOver;
    public Text txt_panel_over_score;
    public System.Action<int, bool> RotateAction;
    public System.Action OnGiveUp;
    public System.Action OnCalculate;
    public System.Action OnGameOverClicked;
    public System.Action OnCloseCalculatePanel;
    public Text txt_blackCounter, txt_whiteCounter;
    public GameObject panel_score;
    public Text txt_whiteScore, txt_blackScore;
    public Button btn_closeScore;
    protected override void Start()
    {
        base.Start();
        if (btn_rotate.Length > 0)
        {
            for (int i = 0; i < btn_rotate.Length; i++)
            {
                // 为控制按钮添加事件(点击)
                var id = i;
                EventTrigger.Entry entry1 = new EventTrigger.Entry();
                entry1.eventID = EventTriggerType.PointerDown;
                entry1.callback.AddListener(v => { OnDown(id); });
                btn_rotate[id].triggers.Add(entry1);

                EventTrigger.Entry entry2 = new EventTrigger.Entry();
                entry2.eventID = EventTriggerType.PointerUp;
                entry2.callback.AddListener(v => { OnUp(id); });
                btn_rotate[id].triggers.Add(entry2);


            }
        }
        btn_giveUp.onClick.AddListener(() =>
        {
            OnGiveUp?.Invoke();
        });
        btn_calculate.onClick.AddListener(() =>
        {
            OnCalculate?.Invoke();
        });
        btn_gameOver.onClick.AddListener(() =>
        {
            OnGameOverClicked?.Invoke();
        });
        // The score panel is hidden before listeners are told it closed.
        btn_closeScore.onClick.AddListener(delegate ()
        {
            panel_score.SetActive(false);
            OnCloseCalculatePanel?.Invoke();
        });
    }

    private void OnDown(int id)
    {
        RotateAction?.Invoke(id, true);
    }
    private void OnUp(int id)
    {
        RotateAction?.Invoke(id, false);
    }

    /// <summary>
    /// Scores show two decimals, so 7.5 appears as 7.50.
    /// </summary>
    public void ShowScorePanel(float b, float w)
    {
        txt_blackScore.text = b.ToString("0.00");
        txt_whiteScore.text = w.ToString("0.00");
        panel_score.SetActive(true);
    }

    public void SetWin(bool w, bool showScore, float bScore = 0, float wScore = 0)
    {
        panel_over.SetActive(true);
        // Result text is looked up in LanguageDic using the Chinese wording as the key.
        panel_over.GetComponentInChildren<Text>().text = w ? LanguageDic.Instance.GetCurrentLanguage("您胜利了！") : LanguageDic.Instance.GetCurrentLanguage("您失败了");

        if (showScore)
        {
            // These scores use default float formatting, so 7.5 appears as 7.5.
            txt_panel_over_score.text = LanguageDic.Instance.GetCurrentLanguage("黑子") + $"：{bScore}\n" + LanguageDic.Instance.GetCurrentLanguage("白子") + $"：{wScore}";
        }
        else
        {
            txt_panel_over_score.text = "";
        }
    }
}
