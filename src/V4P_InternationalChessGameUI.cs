/*
 * Adds four controls to the base game UI and forwards each control's event to a matching public
 * delegate. Listeners are attached in Start after the base setup runs. A handler left null is
 * skipped through ?.Invoke, and the slider passes its new value on.
 */
using UnityEngine;
using UnityEngine.UI;

public class V4P_InternationalChessGameUI : InternationalChess_GameUI
{
	public Button btn_switchCam;
	public System.Action OnSwitchCam;
	public Slider slider_alpha;
    public System.Action<float> OnAlphaSlide;

	public System.Action OnSwitchMode;
	public Button btn_switch;
    public System.Action On3DModeClick;
    public Button btn_3d;
    protected override void Start()
    {
        base.Start();
		slider_alpha.onValueChanged.AddListener((v) =>
		{
			OnAlphaSlide?.Invoke(v);
		});
		btn_switch.onClick.AddListener(() => { 
			OnSwitchMode?.Invoke(); 
		});
		btn_3d.onClick.AddListener(() => {
			On3DModeClick?.Invoke();
		});
		btn_switchCam.onClick.AddListener(() => { 
			OnSwitchCam?.Invoke(); 
		});
    }
}
