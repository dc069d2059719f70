/*
 * Adds hold-to-scroll buttons and a zoom slider. Pointer down on e_up or e_down sets dir to -1 or
 * 1, pointer up resets it to 0, and Update invokes onScroll with dir once per frame while dir is
 * not zero.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Loop_InternationalChessGameUI : InternationalChess_GameUI
{
	public Action<int> onScroll;

    public EventTrigger e_up, e_down;
	public Slider slider_scale;
	private int dir;

	protected override void Start()
    {
        base.Start();

		EventTrigger.Entry upPress = new EventTrigger.Entry();
		upPress.eventID = EventTriggerType.PointerDown;
		upPress.callback.AddListener(v =>
		{
			dir = -1;
		});
		EventTrigger.Entry upRelease = new EventTrigger.Entry();
		upRelease.eventID = EventTriggerType.PointerUp;
		upRelease.callback.AddListener(v =>
		{
			dir = 0;
		});
		e_up.triggers.Add(upPress);
		e_up.triggers.Add(upRelease);

		EventTrigger.Entry downPress = new EventTrigger.Entry();
		downPress.eventID = EventTriggerType.PointerDown;
		downPress.callback.AddListener(v =>
		{
			dir = 1;
		});
		EventTrigger.Entry downRelease = new EventTrigger.Entry();
		downRelease.eventID = EventTriggerType.PointerUp;
		downRelease.callback.AddListener(v =>
		{
			dir = 0;
		});
		e_down.triggers.Add(downPress);
		e_down.triggers.Add(downRelease);

		slider_scale.onValueChanged.AddListener(v =>
		{
			// A slider value of 0 gives a field of view of 50, 1 gives 25, and 0.5 gives 37.5.
			Camera.main.fieldOfView = Mathf.Lerp(50, 25, v);
		});

	}
	protected override void Update()
    {
        base.Update();
        if (dir!=0)
        {
			onScroll?.Invoke(dir);
		}
    }
}
