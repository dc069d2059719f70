using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Loop_InternationalChessGameUI : InternationalChess_GameUI
{
	public Action<int> onScroll;

    public EventTrigger e_up, e_down;
	public Slider slider_scale;
	/// <summary>
	/// Holds -1 or 1 while a scroll button is pressed, and 0 once it is released.
	/// </summary>
	private int dir;

	protected override void Start()
    {
        base.Start();

		EventTrigger.Entry entry1 = new EventTrigger.Entry();
		entry1.eventID = EventTriggerType.PointerDown;
		entry1.callback.AddListener(v =>
		{
			dir = -1;
		});
		EventTrigger.Entry entry2 = new EventTrigger.Entry();
		entry2.eventID = EventTriggerType.PointerUp;
		entry2.callback.AddListener(v =>
		{
			dir = 0;
		});
		e_up.triggers.Add(entry1);
		e_up.triggers.Add(entry2);

		EventTrigger.Entry entry3 = new EventTrigger.Entry();
		entry3.eventID = EventTriggerType.PointerDown;
		entry3.callback.AddListener(v =>
		{
			dir = 1;
		});
		EventTrigger.Entry entry4 = new EventTrigger.Entry();
		entry4.eventID = EventTriggerType.PointerUp;
		entry4.callback.AddListener(v =>
		{
			dir = 0;
		});
		e_down.triggers.Add(entry3);
		e_down.triggers.Add(entry4);

		slider_scale.onValueChanged.AddListener(v =>
		{
			// A slider value of 0 gives a field of view of 50 and 1 gives 25; 0.5 gives 37.5, so a
			// larger value zooms in.
			Camera.main.fieldOfView = Mathf.Lerp(50, 25, v);
		});

	}
	protected override void Update()
    {
        base.Update();
        // Scrolls every frame the button is held, not once per press.
        if (dir!=0)
        {
			onScroll?.Invoke(dir);
		}
    }
}
