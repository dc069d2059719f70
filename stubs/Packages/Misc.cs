// Stand-in for small packages src/ uses: SerializedDictionary and two Visual Scripting extensions.
using System;
using System.Collections.Generic;

namespace AYellowpaper.SerializedCollections
{
    /// <summary>
    /// A plain Dictionary in this stub; the package's class also keeps a serialized pair list for
    /// Unity.
    /// </summary>
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SerializedDictionary() { }
    }
}

namespace Unity.VisualScripting
{
    public static class LinqUtility
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }
    }

    public static class StringUtility
    {
        /// <summary>The object's ToString(), or "(null)" for null.</summary>
        public static string ToSafeString(this object obj)
        {
            if (obj == null) return "(null)";
            try
            {
                return obj.ToString();
            }
            catch (Exception ex)
            {
                return $"(ToString Exception: {ex.Message})";
            }
        }
    }
}

