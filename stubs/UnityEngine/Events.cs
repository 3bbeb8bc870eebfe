// Stand-in for the engine's events (UnityEngine.Events): UnityAction and UnityEvent with runtime
// listeners, and the persistent listeners that a scene file would hold.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        private protected readonly List<Delegate> Persistent = new List<Delegate>();
        private protected readonly List<Delegate> Runtime = new List<Delegate>();

        public int GetPersistentEventCount() { return Persistent.Count; }
        public Object GetPersistentTarget(int index) { return Persistent[index].Target as Object; }
        public string GetPersistentMethodName(int index) { return Persistent[index].Method.Name; }
        public void RemoveAllListeners() { Runtime.Clear(); }

        private protected T[] Calls<T>() { return Persistent.Concat(Runtime).Cast<T>().ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Runtime.Add(call); }
        public void RemoveListener(UnityAction call) { Runtime.Remove(call); }

        /// <summary>Stand-in only: a listener as a scene file stores it, a named method of an object.</summary>
        public void AddPersistentListener(UnityAction call) { Persistent.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Calls<UnityAction>()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Runtime.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Runtime.Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls<UnityAction<T0>>()) call(arg0);
        }
    }
}
