// Stand-in for UnityEngine (engine core): GameObject, its components, active state and lookups.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        internal bool m_BeingDestroyed;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            Init(name, false);
        }

        public GameObject(string name, params Type[] components)
        {
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Init(name, rect);
            if (components == null)
                return;
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform))
                    AddComponent(t);
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            Init(name, rectTransform);
        }

        private void Init(string objectName, bool rectTransform)
        {
            name = objectName;
            m_IsAsset = EngineLoop.assetDepth > 0;
            if (!m_IsAsset)
                EngineLoop.objects.Add(this);
            m_Transform = (Transform)EngineLoop.Construct(this, rectTransform ? typeof(RectTransform) : typeof(Transform));
            m_Components.Add(m_Transform);
            EngineLoop.Register(m_Transform);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored as the layer here; Unity only accepts layers 0 to 31 and logs an error
        /// for other values.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag here, with no check against defined tags; Unity reports
        /// an error when a tag that is not defined in the Tag Manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag)
        {
            // A tag that is not defined gives a plain false in this stub, while Unity reports an
            // error for a tag missing from the Tag Manager.
            return this.tag == tag;
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                        return false;
                }
                return true;
            }
        }

        // Sends OnEnable/OnDisable down the hierarchy; the first activation also sends Awake.
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was == now || !EngineLoop.IsLive(this))
                return;
            if (now)
                EngineLoop.HierarchyActivated(this);
            else
                EngineLoop.HierarchyDeactivated(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Awake (and OnEnable when active and enabled) run before it returns, except while a scene or prefab is built.
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a concrete Component type.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                    ReplaceTransformWithRect();
                return m_Transform;
            }
            // No check for DisallowMultipleComponent is made here, so a second copy of such a
            // component is added; Unity logs an error and returns null instead.
            foreach (RequireComponent req in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null)
                        AddComponent(t);
                }
            }
            Component c;
            try
            {
                c = EngineLoop.Construct(this, componentType);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            m_Components.Add(c);
            EngineLoop.Register(c);
            return c;
        }

        private void ReplaceTransformWithRect()
        {
            Transform old = m_Transform;
            RectTransform rt = (RectTransform)EngineLoop.Construct(this, typeof(RectTransform));
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children)
                child.m_Parent = rt;
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            m_Components[0] = rt;
            m_Transform = rt;
            EngineLoop.Register(rt);
        }

        public T GetComponent<T>()
        {
            return GetComponent(typeof(T)) is T found ? found : default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return Cast<T>(GetComponents(typeof(T)));
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, false, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentInChildren(typeof(T), includeInactive) is T found ? found : default(T);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        // Depth first, this object first; only active objects unless includeInactive.
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return null;
            Component own = GetComponent(type);
            if (own != null)
                return own;
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                Component found = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(type, list, true, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return GetComponentInParent(typeof(T), includeInactive) is T found ? found : default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        // This object first, then up the parents; only active objects unless includeInactive.
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy)
                    continue;
                Component found = t.m_GameObject.GetComponent(type);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<Component> list = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    t.m_GameObject.Collect(typeof(T), list, false, true);
            }
            return Cast<T>(list.ToArray());
        }

        private void Collect(Type type, List<Component> list, bool recurse, bool includeInactive)
        {
            if (recurse && !includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                    list.Add(c);
            }
            if (!recurse)
                return;
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.m_GameObject.Collect(type, list, true, includeInactive);
        }

        private static T[] Cast<T>(Component[] components)
        {
            T[] result = new T[components.Length];
            for (int i = 0; i < components.Length; i++)
                result[i] = (T)(object)components[i];
            return result;
        }

        // Active live objects by name; a name with '/' is a path from a parent down ("/a/b" starts at a root).
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.objects)
            {
                if (go.m_Destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
                    continue;
                Transform t = go.m_Transform;
                int i = parts.Length - 2;
                for (; i >= 0; i--)
                {
                    t = t.m_Parent;
                    if (t == null || t.name != parts[i])
                        break;
                }
                if (i < 0 && (!fromRoot || t.m_Parent == null))
                    return go;
            }
            return null;
        }
    }
}
