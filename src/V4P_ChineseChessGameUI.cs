/*
 * Holds the variant's extra buttons, alpha slider and status texts, and forwards each button or
 * slider event to a public Action that the game manager subscribes to.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class V4P_ChineseChessGameUI : ChineseChessGameUI
{
    public Button btn_switchCam;
    public Action OnSwitchCam;
    public Action OnSwitchMode;
    public Action<float> OnAlphaSlide;
    public Action On3DModeClick;

    public Slider slider_alpha;
    public Button btn_switch;
    public Text txt_diedPawn;
    public Text txt_wangDanger;

    public Button btn_3d;
    /// <summary>
    /// Listeners are attached once in Start. The ?. calls make events that fire before anything
    /// subscribes do nothing.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        btn_switch.onClick.AddListener(() => { OnSwitchMode?.Invoke(); });
        slider_alpha.onValueChanged.AddListener((v) => { OnAlphaSlide?.Invoke(v); });
        btn_switchCam.onClick.AddListener(() => { OnSwitchCam?.Invoke(); });
        btn_3d.onClick.AddListener(() => { On3DModeClick?.Invoke(); });
    }
}
