/*
 * Adds a mode-switch button whose clicks raise OnSwitchMode, which the game manager subscribes to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DL_ChineseChessGameUI : ChineseChessGameUI
{
    public Button btn_switch;
    public Action OnSwitchMode;
    protected override void Start()
    {
        base.Start();
        btn_switch.onClick.AddListener(() => OnSwitchMode?.Invoke());
    }
}
