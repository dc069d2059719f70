// Stand-in for the Unity engine's scenes (SceneManager), Resources and Instantiate's hierarchy cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int index) => UnityEngine.SceneRegistry.RequestLoad(index, null);
        public static void LoadScene(string name) => UnityEngine.SceneRegistry.RequestLoad(-1, name);
    }
}

namespace UnityEngine
{
    /// <summary>The engine side of scenes: the start registers each scene as a build method.</summary>
    public static class SceneRegistry
    {
        internal sealed class SceneData
        {
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        static readonly Dictionary<int, (string name, Action build)> registered = new Dictionary<int, (string, Action)>();
        static readonly SceneData dontDestroy = new SceneData();
        static SceneData active = new SceneData();
        static (int index, string name)? pending;
        static List<GameObject> built;

        public static void Register(int index, string name, Action build) => registered[index] = (name, build);

        internal static void RequestLoad(int index, string name) => pending = (index, name);

        /// <summary>Loads a scene now (the start uses it for the first scene).</summary>
        public static void Load(int index, string name)
        {
            // An index or name that was never registered throws here (KeyNotFoundException or
            // InvalidOperationException), whereas Unity logs an error and keeps the current scene.
            var entry = name == null ? registered[index] : registered.Values.First(v => v.name == name);
            foreach (var root in active.roots.ToList()) PlayerLoop.DestroyNow(root);
            active = new SceneData();
            built = new List<GameObject>();
            PlayerLoop.deferMessages = true;
            try { entry.build(); }
            finally { PlayerLoop.deferMessages = false; }
            var order = built;
            built = null;
            PlayerLoop.WakeAll(order);
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            var p = pending.Value;
            pending = null;
            Load(p.index, p.name);
        }

        internal static void AddRoot(GameObject go)
        {
            built?.Add(go);
            if (go.scene == null) go.scene = active;
            if (!go.scene.roots.Contains(go)) go.scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) => go.scene?.roots.Remove(go);

        internal static void SetSceneRecursive(GameObject go, SceneData scene, bool inert)
        {
            go.scene = scene;
            go.inert = inert;
            foreach (var c in go.transform.children) SetSceneRecursive(c.gameObject, scene, inert);
        }

        internal static void MoveToDontDestroy(GameObject go)
        {
            RemoveRoot(go);
            SetSceneRecursive(go, dontDestroy, false);
            dontDestroy.roots.Add(go);
        }

        /// <summary>Root objects of the loaded scenes: the active scene's, then DontDestroyOnLoad's.</summary>
        public static IEnumerable<GameObject> Roots() => active.roots.Concat(dontDestroy.roots).Where(g => !g.destroyed).ToList();

        internal static IEnumerable<GameObject> AllLiveObjects()
        {
            foreach (var root in Roots())
                foreach (var t in Walk(root.transform)) yield return t.gameObject;
        }

        internal static IEnumerable<Transform> Walk(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToList())
                foreach (var d in Walk(c)) yield return d;
        }
    }

    public static class Resources
    {
        internal static bool buildingPrefab;
        static readonly List<(string path, GameObject prefab)> prefabs = new List<(string, GameObject)>();

        /// <summary>Builds a prefab with <paramref name="build"/> (its objects get no messages) and files it under a path.</summary>
        public static GameObject Register(string path, Func<GameObject> build)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            try
            {
                var go = build();
                go.name = path.Split('/').Last();
                prefabs.Add((path, go));
                return go;
            }
            finally { buildingPrefab = was; }
        }

        public static T Load<T>(string path) where T : Object
        {
            foreach (var p in prefabs)
                if (p.path == path) return As<T>(p.prefab);
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // An empty path gives the folder "/", so only paths that begin with a slash match
            // here, whereas Unity's LoadAll with an empty path returns every asset under
            // Resources.
            string folder = path.TrimEnd('/') + "/";
            return prefabs.Where(p => p.path.StartsWith(folder) || p.path == path)
                .Select(p => As<T>(p.prefab)).Where(t => t != null).ToArray();
        }

        static T As<T>(GameObject go) where T : Object => go is T t ? t : go.GetComponent<T>();
    }

    /// <summary>Instantiate: copies a hierarchy and its components' serialised fields, as Unity serialisation does.</summary>
    static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject source, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            bool was = PlayerLoop.deferMessages;
            PlayerLoop.deferMessages = true;
            GameObject copy;
            try
            {
                copy = CopyObjects(source, parent, map, pairs);
                copy.name = source.name + "(Clone)";
                if (placed) { copy.transform.position = position; copy.transform.rotation = rotation; }
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
            }
            finally { PlayerLoop.deferMessages = was; }
            if (!was && !copy.inert)
                foreach (var t in SceneRegistry.Walk(copy.transform).ToList())
                    if (t.gameObject.activeInHierarchy)
                        foreach (var c in t.gameObject.components.ToArray())
                            if (c is MonoBehaviour b) PlayerLoop.Wake(b);
            return copy;
        }

        static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.active = source.active;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(n);
                PlayerLoop.ComponentAdded(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in source.transform.children)
                CopyObjects(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static IEnumerable<FieldInfo> SerialisedFields(Type type, Type stopAt)
        {
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            Type stop = from is Component ? typeof(MonoBehaviour) : typeof(object);
            if (from is Component && !(from is MonoBehaviour)) stop = typeof(Component);
            foreach (var f in SerialisedFields(from.GetType(), stop))
            {
                // UnityEvent fields are skipped, so the clone keeps whatever event its own
                // initialisers and FillDefaults gave it, whereas Unity copies an event's
                // persistent listeners to the clone.
                if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
            if (from is Behaviour fb && to is Behaviour tb && !fb.enabled) tb.enabled = false;
            if (from is Component && !(from is MonoBehaviour))
                foreach (var p in from.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.CanRead && p.CanWrite && p.Name != "material" && !typeof(Events.UnityEventBase).IsAssignableFrom(p.PropertyType) && p.DeclaringType != typeof(Object) && p.DeclaringType != typeof(Component)
                        && p.DeclaringType != typeof(Behaviour) && p.GetIndexParameters().Length == 0)
                        p.SetValue(to, CopyValue(p.GetValue(from), map));
        }

        /// <summary>As Unity's deserialisation does: serialised fields of events, arrays, lists and plain classes are never null.</summary>
        internal static void FillDefaults(object target, int depth)
        {
            // Nested defaults stop after four levels here (depth 0 to 3), fewer than the ten
            // levels Unity's serialiser allows.
            if (depth > 3) return;
            foreach (var f in SerialisedFields(target.GetType(), target is MonoBehaviour ? typeof(MonoBehaviour) : typeof(object)))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t.IsArray) { if (t.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0)); }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (!t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
                    && (typeof(Events.UnityEventBase).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false))
                    && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var value = Activator.CreateInstance(t);
                    f.SetValue(target, value);
                    if (!typeof(Events.UnityEventBase).IsAssignableFrom(t)) FillDefaults(value, depth + 1);
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute)) && !(value is Delegate) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // Any other reference value, such as an instance of a class not marked [Serializable],
            // is handed to the clone as the very same object, whereas Unity does not serialise
            // such a field and leaves the clone's own value in place.
            return value;
        }
    }
}
