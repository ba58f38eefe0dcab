// Stand-in for the Unity engine (UnityEngine.Events): listener lists that Invoke calls in order. Besides the runtime
// listeners, an event holds the persistent calls that a prefab file sets (the inspector's joins): a target object in
// the prefab, the component type on it, the method and an optional fixed argument; Instantiate points them at the copy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>One join set in a prefab file: {"target": "#Path", "component": "Type", "method": "Name", "argument": value}.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string component;
        public string method;
        public string argument;

        // A method with no parameter, or one parameter: the fixed argument when given, else the event's own value.
        internal void Invoke(object eventArg, bool hasEventArg)
        {
            object obj = target;
            GameObject go = target as GameObject;
            if (go != null && !string.IsNullOrEmpty(component)) obj = go.GetComponent(Resources.FindType(component));
            if (Object.IsNull(obj as Object)) { Debug.LogWarning("PersistentCall: no " + component + " for " + method); return; }
            foreach (MethodInfo m in obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name != method) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) { m.Invoke(obj, null); return; }
                if (ps.Length != 1) continue;
                if (argument != null) { m.Invoke(obj, new[] { Convert.ChangeType(argument, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) }); return; }
                if (hasEventArg && (eventArg == null || ps[0].ParameterType.IsInstanceOfType(eventArg))) { m.Invoke(obj, new[] { eventArg }); return; }
            }
            Debug.LogWarning("PersistentCall: " + obj.GetType().Name + " has no method " + method + " to call");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public abstract void RemoveAllListeners();

        public int GetPersistentEventCount() { return m_PersistentCalls == null ? 0 : m_PersistentCalls.Count; }

        protected void InvokePersistent(object arg, bool hasArg)
        {
            if (m_PersistentCalls == null) return;
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(arg, hasArg);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        // Runtime listeners only: not copied by Instantiate (created on first use).
        [NonSerialized] List<UnityAction> listeners;
        List<UnityAction> Calls { get { return listeners ?? (listeners = new List<UnityAction>()); } }

        public void AddListener(UnityAction call) { Calls.Add(call); }
        public void RemoveListener(UnityAction call) { Calls.Remove(call); }
        public override void RemoveAllListeners() { Calls.Clear(); }

        // Persistent calls first, as the engine does; runs over a copy, so listeners may add or remove listeners while it runs.
        public void Invoke()
        {
            InvokePersistent(null, false);
            foreach (UnityAction call in Calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        // Runtime listeners only: not copied by Instantiate (created on first use).
        [NonSerialized] List<UnityAction<T0>> listeners;
        List<UnityAction<T0>> Calls { get { return listeners ?? (listeners = new List<UnityAction<T0>>()); } }

        public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Calls.Remove(call); }
        public override void RemoveAllListeners() { Calls.Clear(); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, true);
            foreach (UnityAction<T0> call in Calls.ToArray()) call(arg0);
        }
    }
}
