// Stand-in for the Unity engine's persistent events: a list of listeners invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Only listeners added in code are held; unlike Unity, none set up in the Inspector are
    /// invoked.
    /// </summary>
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action call) { listeners.Add(call); }
        public void RemoveListener(Action call) { listeners.Remove(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call) { listeners.Add(call); }
        public void RemoveListener(Action<T0> call) { listeners.Remove(call); }
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}
