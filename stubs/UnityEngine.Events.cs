// Stand-in for Unity's UnityEngine.Events and UnityEngine.UI.Button: run-time listeners, and persistent ones (a target
// and a method name) that Invoke calls by reflection unless switched off.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    public class UnityEvent
    {
        public void AddListener(UnityAction call) => _listeners.Add(call);

        /// <summary>Not Unity's API: what the editor saves when a listener is set in the inspector.</summary>
        public void AddPersistentListener(Object target, string method) =>
            _calls.Add(new Call { Target = target, Method = method, State = UnityEventCallState.RuntimeOnly });

        public int GetPersistentEventCount() => _calls.Count;
        public Object GetPersistentTarget(int index) => _calls[index].Target;
        public string GetPersistentMethodName(int index) => _calls[index].Method;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => _calls[index].State = state;

        public void Invoke()
        {
            foreach (var c in _calls.Where(c => c.State != UnityEventCallState.Off).ToList())
                c.Target.GetType().GetMethod(c.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    ?.Invoke(c.Target, null);
            foreach (var l in _listeners.ToList()) l();
        }

        /// <summary>A copy made by Instantiate: persistent listeners only, their targets pointed at the copies.</summary>
        internal UnityEvent Copy(Dictionary<Object, Object> map)
        {
            var copy = new UnityEvent();
            foreach (var c in _calls)
                copy._calls.Add(new Call { Target = map.TryGetValue(c.Target, out var t) ? t : c.Target, Method = c.Method, State = c.State });
            return copy;
        }

        private sealed class Call
        {
            public Object Target;
            public string Method;
            public UnityEventCallState State;
        }

        private readonly List<Call> _calls = new();
        private readonly List<UnityAction> _listeners = new();
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick = new();
    }
}
