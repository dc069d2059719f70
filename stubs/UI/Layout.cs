// Stand-in for UnityEngine.UI's ScrollRect, GraphicRaycaster and LayoutRebuilder (no window, no layout).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : Behaviour
    {
        Vector2 m_NormalizedPosition;

        /// <summary>Kept in [0, 1] on each axis: where a clamped or elastic scroll view comes to rest.</summary>
        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set => m_NormalizedPosition = new Vector2(Clamp01(value.x), Clamp01(value.y));
        }

        static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
    }

    public class GraphicRaycaster : Behaviour
    {
        /// <summary>A windowless client has no UI under the pointer, so nothing is added.</summary>
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>There is no layout to compute, so this does nothing.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
