/*
 * Adds hold-to-scroll buttons and a zoom slider to the chess UI. Pressing the up or down trigger
 * sets a direction, and Update sends it through onScroll every frame until the pointer is
 * released.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LoopChineseChessGameUI : ChineseChessGameUI
{
    public System.Action<int> onScroll;
    public EventTrigger e_up;
    public EventTrigger e_down;
    
    public Slider slider_scale;

    /// <summary>
    /// -1 while the up trigger is held, 1 while the down trigger is held, 0 otherwise.
    /// </summary>
    private int dir;
    protected override void Start()
    {
        base.Start();
        EventTrigger.Entry upPress = new EventTrigger.Entry();
        upPress.eventID = EventTriggerType.PointerDown;
        upPress.callback.AddListener((v) => { dir = -1; });
        EventTrigger.Entry upRelease = new EventTrigger.Entry();
        upRelease.eventID = EventTriggerType.PointerUp;
        upRelease.callback.AddListener((v) => { dir = 0; });
        e_up.triggers.Add(upPress);
        e_up.triggers.Add(upRelease);
        
        EventTrigger.Entry downPress = new EventTrigger.Entry();
        downPress.eventID = EventTriggerType.PointerDown;
        downPress.callback.AddListener((v) => { dir = 1; });
        EventTrigger.Entry downRelease = new EventTrigger.Entry();
        downRelease.eventID = EventTriggerType.PointerUp;
        downRelease.callback.AddListener((v) => { dir = 0; });
        e_down.triggers.Add(downPress);
        e_down.triggers.Add(downRelease);
        
        slider_scale.onValueChanged.AddListener((v) =>
        {
            // A slider value of 0 gives a field of view of 60 and 1 gives 30; 0.5 gives 45, so a
            // higher value zooms in.
            Camera.main.fieldOfView = Mathf.Lerp(60, 30, v);
        });
    }

    protected override void Update()
    {
        base.Update();
        if (dir != 0)
        {
            // Fires once per frame while held, so scroll speed follows the frame rate.
            onScroll?.Invoke(dir);
        }
    }
}
