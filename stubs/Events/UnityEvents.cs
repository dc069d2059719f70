// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    /// <summary>
    /// This stub defines no two-argument UnityAction or UnityEvent, though Unity has both.
    /// </summary>
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// Holds the runtime listeners. As in Unity, they are not serialised: an instantiated copy of
    /// a component starts with none.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only runtime listeners exist in this stub. Unity's UnityEventBase also keeps persistent
        /// listeners set in the Inspector, and Invoke calls those too.
        /// </summary>
        [NonSerialized] List<Delegate> listeners;

        List<Delegate> Listeners => listeners ??= new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            Listeners.Add(call);
        }

        /// <summary>Removes every listener with the same target and method, as Unity does.</summary>
        protected void RemoveCall(Delegate call)
        {
            if (call == null || listeners == null) return;
            listeners.RemoveAll(d => ReferenceEquals(d.Target, call.Target) && d.Method == call.Method);
        }

        protected Delegate[] Snapshot() => listeners == null || listeners.Count == 0 ? Array.Empty<Delegate>() : listeners.ToArray();

        public void RemoveAllListeners() => listeners?.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }
}
