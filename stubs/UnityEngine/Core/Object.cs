// Stand-in for UnityEngine (engine core): Object, the base of every engine object, with Instantiate, Destroy and the Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        private static int s_NextInstanceID;
        private int m_InstanceID = ++s_NextInstanceID;
        private string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? "";
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
                return false;
            return this == o;
        }

        private static bool IsNull(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        // A copy of a non-scene object (an asset such as a Material): same field values, new identity.
        internal Object ShallowClone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextInstanceID;
            copy.m_Name = m_Name + "(Clone)";
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            return EngineClone.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return EngineClone.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return EngineClone.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return EngineClone.Instantiate(original, null, false, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return EngineClone.Instantiate(original, parent, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // Takes effect at the end of the frame, or t seconds (scaled time) from now.
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
                return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.DestroyNow(obj);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void DestroyObject(Object obj, float t)
        {
            Destroy(obj, t);
        }

        // Marks the root of the object's hierarchy to survive scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
                go = ((Component)target).gameObject;
            if (go == null)
                return;
            // A child's root is marked here and survives, while Unity only honours
            // DontDestroyOnLoad for root objects or their components and otherwise logs a warning
            // and leaves the object alone.
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] all = FindObjectsOfType(typeof(T));
            T[] result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        // Live objects on active GameObjects, in creation order (assets are never found).
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                // Results come in creation order here, GameObjects first and then components;
                // Unity promises no order, so code should not rely on this.
                foreach (GameObject go in EngineLoop.objects)
                {
                    if (!go.m_Destroyed && go.activeInHierarchy)
                        found.Add(go);
                }
            }
            foreach (Component c in EngineLoop.components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy)
                    found.Add(c);
            }
            return found.ToArray();
        }
    }
}
