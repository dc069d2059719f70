// Stand-in for UnityEngine.EventSystems: EventSystem, pointer event data, RaycastResult, EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> enabledOnes = new List<EventSystem>();

        /// <summary>The first enabled EventSystem, or null when there is none.</summary>
        public static EventSystem current => enabledOnes.Count > 0 ? enabledOnes[0] : null;

        /// <summary>There is no window, so the pointer is never over UI.</summary>
        public bool IsPointerOverGameObject(int pointerId) => false;

        protected virtual void OnEnable()
        {
            if (!enabledOnes.Contains(this)) enabledOnes.Add(this);
        }

        protected virtual void OnDisable()
        {
            enabledOnes.Remove(this);
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// Unity's BaseEventData keeps this event system for the input module and selection; this
        /// stub drops it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }

    /// <summary>
    /// Empty here; Unity's holds the hit object, distance and positions.
    /// </summary>
    public struct RaycastResult { }

    public enum EventTriggerType { PointerDown, PointerUp }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> entries;

        public List<Entry> triggers => entries ??= new List<Entry>();
    }
}
