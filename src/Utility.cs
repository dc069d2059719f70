/*
 * Static helpers: enum and int array conversion, a display-width count for text, a check for the
 * mouse being over UI, a reflection search for derived types, and an in-place list shuffle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Utility
{
    /// <summary>
    /// Filled on first use by IsPointerOnUI. Unity's null check treats a destroyed raycaster as
    /// null, so it is then looked up again.
    /// </summary>
    private static UnityEngine.UI.GraphicRaycaster raycasterCache;

    public static int[] EnumArrayToIntArray<T>(T[] values) where T : System.Enum
    {
        // Convert.ToInt32 takes each member's underlying value, so a member declared as 3 becomes
        // 3.
        return values.Select(v=>System.Convert.ToInt32(v)).ToArray();
    }

    public static T[] IntArrayToEnumArray<T>(int[] values) where T : System.Enum
    {
        return values.Select(v => (T)System.Enum.ToObject(typeof(T), v)).ToArray();
    }

    /// <summary>
    /// 获取字符串传长度，英文为1，中文为2
    /// </summary>
    public static int Text_Length(string text)
    {
        int length = 0;
        for (int i = 0; i < text.Length; i++)
        {
            // A character whose encoding under Encoding.Default takes more than one byte counts 2,
            // so with a UTF-8 default "ab中" gives 4.
            if (System.Text.Encoding.Default.GetBytes(text.Substring(i, 1)).Length > 1)
            {
                length += 2;
            }
            else
            {
                length++;
            }
        }
        return length;
    }

    public static bool IsPointerOnUI()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Input.mousePosition;
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        if(raycasterCache == null)
        {
            // Only the GraphicRaycaster on the first GameUIBase found is used, so graphics under
            // other raycasters are not detected.
            raycasterCache = GameObject.FindAnyObjectByType<GameUIBase>().GetComponent<UnityEngine.UI.GraphicRaycaster>();
        }
        if(raycasterCache != null)
        {
            raycasterCache.Raycast(eventData, raycastResults);
            // True when any graphic of that raycaster lies under the mouse position.
            return raycastResults.Count > 0;
        }
        return false;
    }

    public static List<System.Type> GetSubclasses(System.Type baseType)
    {
        List<System.Type> subclasses = new List<System.Type>();

        // 获取程序集中的所有类型
        System.AppDomain currentDomain = System.AppDomain.CurrentDomain;
        System.Reflection.Assembly[] assemblies = currentDomain.GetAssemblies();

        foreach(var a in assemblies)
        {
            // Assemblies whose full name starts with "System." are skipped.
            if(a.FullName.StartsWith("System."))continue;

            // An assembly whose GetTypes throws ReflectionTypeLoadException contributes no types.
            try
            {
                foreach(var t in a.GetTypes())
                {
                    // IsAssignableFrom matches descendants at any depth, and implementers when
                    // baseType is an interface. baseType itself is excluded.
                    if(t != baseType && baseType.IsAssignableFrom(t))
                    {
                        subclasses.Add(t);
                    }
                }
            }
            catch (System.Reflection.ReflectionTypeLoadException){}
        }

        return subclasses;
    }

    public static void ShuffleList<T>(this List<T> target)
    {
        // 洗牌算法
        System.Random rng = new System.Random();

        // Fisher–Yates shuffle: n walks from the last index down to 1, swapping position n with a
        // random k in 0..n. Lists of 0 or 1 items are left unchanged.
        int n = target.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = target[k];
            target[k] = target[n];
            target[n] = value;
        }
    }
}
