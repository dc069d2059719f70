// Stand-in for the Unity engine's player loop: messages, coroutines, destruction and the frame clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public static event Action EarlyUpdate;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static bool deferMessages;
        static bool quitting;

        public static void Quit() => quitting = true;

        /// <summary>Runs frames at about 60 a second until Application.Quit.</summary>
        public static void Run()
        {
            while (!quitting)
            {
                long start = clock.ElapsedMilliseconds;
                RunFrame();
                // Each frame is padded to about 16 ms and Application.targetFrameRate is never
                // read, whereas Unity paces frames by that setting and vSync.
                long left = 16 - (clock.ElapsedMilliseconds - start);
                if (left > 0) System.Threading.Thread.Sleep((int)left);
            }
        }

        public static void RunFrame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            // deltaTime is the raw wall-clock gap between frames with no ceiling, whereas Unity
            // caps it at Time.maximumDeltaTime (a third of a second by default); the first frame
            // gets 0.
            Time.deltaTime = Time.frameCount == 0 ? 0f : now - Time.time;
            Time.time = now;
            Time.frameCount++;
            EarlyUpdate?.Invoke();
            // Only Start, Update and LateUpdate are sent each frame; no FixedUpdate, physics
            // callback or OnGUI message is ever sent, unlike Unity.
            foreach (var b in behaviours.ToArray())
                if (!b.started && b.awoken && Live(b)) { b.started = true; Send(b, "Start"); }
            foreach (var b in behaviours.ToArray())
                if (b.started && Live(b)) Send(b, "Update");
            StepCoroutines();
            foreach (var b in behaviours.ToArray())
                if (b.started && Live(b)) Send(b, "LateUpdate");
            EndOfFrame();
            Input.EndFrame();
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            messageCache[(type, name)] = m;
            return m;
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            var m = FindMessage(b.GetType(), message);
            if (m == null) return;
            try
            {
                var result = m.Invoke(b, null);
                if (result is IEnumerator e) StartCoroutine(b, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError($"{b.GetType().Name}.{message}: {ex.InnerException}");
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour b) return;
            Cloner.FillDefaults(b, 0);
            behaviours.Add(b);
            if (!deferMessages && !c.gameObject.inert && c.gameObject.activeInHierarchy) Wake(b);
        }

        /// <summary>Awake (once) and OnEnable for a behaviour whose object is active.</summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || b.gameObject.inert) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy) { b.onEnableCalled = true; Send(b, "OnEnable"); }
        }

        static void Disable(MonoBehaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            if (go.inert || deferMessages) return;
            var list = go.transform.GetComponentsInChildren<MonoBehaviour>(true)
                .Where(b => b.gameObject.activeInHierarchy == nowActive).ToList();
            foreach (var b in list)
            {
                if (nowActive) Wake(b);
                else { Disable(b); StopAllCoroutines(b); }
            }
        }

        internal static void EnabledChanged(Behaviour c)
        {
            if (c is not MonoBehaviour b || c.gameObject.inert || deferMessages || !c.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Disable(b);
        }

        /// <summary>After a scene is built whole: Awake and OnEnable for each active object, in build order.</summary>
        internal static void WakeAll(IEnumerable<GameObject> built)
        {
            foreach (var go in built.ToList())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour b) Wake(b);
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToList()) StopCoroutine(co);
        }

        static bool Waiting(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case float until: return Time.time < until;
                case AsyncOperation op: return !op.isDone;
                case Coroutine inner: return !inner.done;
                default: return false;
            }
        }

        static void StepCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !coroutines.Contains(co)) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { StopCoroutine(co); continue; }
                if (Waiting(co)) continue;
                Advance(co);
            }
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            while (co.stack.Count > 0 && !co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogError($"Coroutine of {co.owner.GetType().Name}: {ex}");
                    StopCoroutine(co);
                    return;
                }
                if (!more) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case WaitForSeconds w: co.waitingOn = Time.time + w.seconds; return;
                    case AsyncOperation op: co.waitingOn = op; return;
                    case Coroutine inner: co.waitingOn = inner; return;
                    default: return;
                }
            }
            if (co.stack.Count == 0) StopCoroutine(co);
        }

        // Destruction
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null) return;
            pendingDestroy.Add((obj, t <= 0 ? 0 : Time.time + t));
        }

        static void EndOfFrame()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time).ToList();
            foreach (var p in due) pendingDestroy.Remove(p);
            foreach (var p in due) DestroyNow(p.obj);
            SceneRegistry.LoadPending();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.destroyed = true;
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
                SceneRegistry.RemoveRoot(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) DestroyNow(c.gameObject);
                else { DestroyComponent(c); c.gameObject.components.Remove(c); }
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Disable(b);
                StopAllCoroutines(b);
                if (b.awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }
}
