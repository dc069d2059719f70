using System;
using UnityEngine;

public class InternationalChess_GameUI : GameUIBase
{
    public GameObject panel_bingChange;
    public UnityEngine.UI.Text txt_wangDanger;
    public UnityEngine.UI.Text txt_diedPawn;

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Each button's child-order index is passed to onSelect. One click removes every listener and
    /// hides the panel, so each call gets a single answer.
    /// </summary>
    public void ShowBingChange(Action<int> onSelect)
    {
        panel_bingChange.SetActive(true);

        var buttons = panel_bingChange.GetComponentsInChildren<UnityEngine.UI.Button>();

        for (int i = 0; i < buttons.Length; i++)
        {
            // Copies i so each listener keeps its own index instead of the loop's final value.
            int index = i;
            buttons[index].onClick.AddListener(delegate ()
            {
                onSelect?.Invoke(index);

                //解除事件绑定
                var buttons = panel_bingChange.GetComponentsInChildren<UnityEngine.UI.Button>();
                foreach (var button in buttons)
                {
                    button.onClick.RemoveAllListeners();
                }

                panel_bingChange.SetActive(false);
            });
        }
    }
}
