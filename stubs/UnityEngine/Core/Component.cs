// Stand-in for UnityEngine (engine core): Component, Behaviour and MonoBehaviour (coroutines and Invoke).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;
        internal bool m_EnabledSent;
        internal bool m_Started;
        internal bool m_Pending;

        public Component()
        {
            m_GameObject = EngineLoop.constructingOwner;
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject == null ? null : m_GameObject.m_Transform; }
        }

        internal override string GetName()
        {
            return m_GameObject == null ? base.GetName() : m_GameObject.name;
        }

        internal override void SetName(string value)
        {
            if (m_GameObject == null)
                base.SetName(value);
            else
                m_GameObject.name = value;
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public Component[] GetComponents(Type type)
        {
            return m_GameObject.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return m_GameObject.GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return m_GameObject.GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInParent<T>(includeInactive);
        }

        public Component GetComponentInParent(Type type)
        {
            return m_GameObject.GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            return m_GameObject.GetComponentInParent(type, includeInactive);
        }

        public T[] GetComponentsInParent<T>()
        {
            return m_GameObject.GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInParent<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        // Toggling sends OnEnable/OnDisable to a live, awake component on an active object.
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (m_GameObject == null || m_Pending || !EngineLoop.IsLive(m_GameObject))
                    return;
                if (value)
                {
                    if (m_GameObject.activeInHierarchy)
                        EngineLoop.Activate(this);
                }
                else
                {
                    EngineLoop.Deactivate(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> m_Coroutines;

        // Runs the routine up to its first yield now; it stops when this object is deactivated or destroyed.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (m_GameObject == null || m_GameObject.m_IsAsset || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            if (m_Coroutines == null)
                m_Coroutines = new List<Coroutine>();
            m_Coroutines.Add(co);
            EngineLoop.coroutines.Add(co);
            EngineLoop.Step(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
                routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (m_Coroutines == null)
                return;
            foreach (Coroutine co in m_Coroutines.ToArray())
            {
                if (co.m_Routine == routine)
                    co.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null)
                return;
            foreach (Coroutine co in m_Coroutines.ToArray())
                co.Stop();
            m_Coroutines.Clear();
        }

        // Calls the named method (any visibility) after time seconds of scaled time.
        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, 0f);
        }

        /// <summary>
        /// This stub does not check repeatRate, so any value is accepted. Unity throws a
        /// UnityException for any repeat rate up to 0.00001 other than 0.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (EngineLoop.FindMethod(GetType(), methodName, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            EngineLoop.invokes.Add(new EngineLoop.InvokeEntry { target = this, method = methodName, due = Time.s_Time + time, repeat = repeatRate });
        }

        public void CancelInvoke()
        {
            CancelInvoke(null);
        }

        public void CancelInvoke(string methodName)
        {
            foreach (EngineLoop.InvokeEntry e in EngineLoop.invokes)
            {
                if (e.target == this && (methodName == null || e.method == methodName))
                    e.cancelled = true;
            }
        }

        public bool IsInvoking()
        {
            return IsInvoking(null);
        }

        public bool IsInvoking(string methodName)
        {
            foreach (EngineLoop.InvokeEntry e in EngineLoop.invokes)
            {
                if (!e.cancelled && e.target == this && (methodName == null || e.method == methodName))
                    return true;
            }
            return false;
        }
    }
}
