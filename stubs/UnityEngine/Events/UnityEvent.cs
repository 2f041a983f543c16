// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        protected void Add(Delegate call)
        {
            if (call != null)
            {
                m_Calls.Add(call);
            }
        }

        /// <summary>
        /// Removes only the first matching entry. Unity's RemoveListener removes every occurrence
        /// of a listener that was added more than once.
        /// </summary>
        protected void Remove(Delegate call)
        {
            m_Calls.Remove(call);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in m_Calls.ToArray())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in m_Calls.ToArray())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
