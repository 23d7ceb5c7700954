// Stand-in for the Unity engine: UnityEvent and its listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added in code are held, whereas Unity also invokes persistent listeners
        /// set up in the Inspector.
        /// </summary>
        [NonSerialized] private List<Delegate> listeners = new List<Delegate>();

        protected void AddDelegate(Delegate listener) => listeners.Add(listener);
        protected void RemoveDelegate(Delegate listener) => listeners.Remove(listener);
        protected Delegate[] Listeners => listeners.ToArray();

    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (UnityAction listener in Listeners) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in Listeners) listener(arg0);
        }
    }
}
