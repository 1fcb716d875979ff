// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): listener lists invoked in order. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Keeps persistent listeners (wired in the inspector; serialized, so they survive Instantiate and
    /// RemoveAllListeners) and runtime listeners (AddListener). Invoke calls persistent ones first, then
    /// runtime ones, each in the order they were added, over a snapshot taken when Invoke starts.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<Delegate> m_PersistentCalls = new List<Delegate>();

        [NonSerialized]
        private List<Delegate> m_Calls = new List<Delegate>();

        /// <summary>Removes the listeners added at runtime; persistent ones stay.</summary>
        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                m_Calls.Add(call);
            }
        }

        internal void RemoveCall(Delegate call)
        {
            // Unity removes every runtime listener equal to the call.
            m_Calls.RemoveAll(d => d.Equals(call));
        }

        internal void AddPersistentCall(Delegate call)
        {
            if (call != null)
            {
                m_PersistentCalls.Add(call);
            }
        }

        internal List<Delegate> PrepareInvoke()
        {
            var list = new List<Delegate>(m_PersistentCalls.Count + m_Calls.Count);
            list.AddRange(m_PersistentCalls);
            list.AddRange(m_Calls);
            return list;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in PrepareInvoke())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in PrepareInvoke())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>
    /// Stand-in for the editor's UnityEventTools: lets the host wire "inspector" (persistent) listeners,
    /// which RemoveAllListeners keeps.
    /// </summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistentCall(call);
        }
    }
}
