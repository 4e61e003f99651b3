// Stand-in for the Unity engine: UnityEvent and UnityAction. Listeners added in code live with the
// event; listeners wired as the inspector would (Host.AddPersistentListener) are serialized with
// the object and cloned with it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public object m_Argument;

        internal void Invoke(object dynamicArgument)
        {
            if (m_Target == null) return;
            Engine.CallMethod(m_Target, m_MethodName, m_Argument ?? dynamicArgument);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void InvokeAll(object argument, Action<Delegate> call)
        {
            foreach (PersistentCall pc in m_PersistentCalls.ToArray()) pc.Invoke(argument);
            foreach (Delegate d in m_Listeners.ToArray()) call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// No RemoveListener exists on this class, unlike Unity's UnityEvent, so a listener added
        /// in code stays for the life of the event.
        /// </summary>
        public void AddListener(UnityAction call) { m_Listeners.Add(call); }
        public void Invoke() { InvokeAll(null, d => ((UnityAction)d)()); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }
        public void Invoke(T0 arg0) { InvokeAll(arg0, d => ((UnityAction<T0>)d)(arg0)); }
    }
}
