/*
 * Adds the 3D controls to the game UI. It forwards the alpha slider and the up, down and mode
 * buttons to plain Action fields that GameManager3D subscribes to; an unset Action is simply
 * skipped.
 */
using AYellowpaper.SerializedCollections;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class GameUI3D : Go_12_GameUI
{
    public Slider slider_alpha;
    public Action<int> OnLayerButton;
    public Action<float> OnAlphaSlide;
    public Action OnSwitchMode;
    public Button btn_down;
    public Button btn_up;
    public Button btn_switch;

    protected override void Start()
    {
        base.Start();
        slider_alpha.onValueChanged.AddListener(v => { OnAlphaSlide?.Invoke(v); });
        // Down sends -1 and up sends +1, the step added to the highlighted layer.
        btn_down.onClick.AddListener(() => { OnLayerButton?.Invoke(-1); });
        btn_up.onClick.AddListener(() => { OnLayerButton?.Invoke(1); });
        btn_switch.onClick.AddListener(() => { OnSwitchMode?.Invoke(); });
    }
}
