// Stand-in for UnityEngine (engine core): what Instantiate does: clone a hierarchy, copy serialized fields, remap references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class EngineClone
    {
        private static readonly object Skip = new object();

        // Clones original's whole GameObject (returning the clone of original itself); Awake and OnEnable run on the
        // live clones before this returns. Without a parent the clone keeps original's world position and rotation.
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool placed, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component)
                source = ((Component)original).m_GameObject;
            if ((object)source == null)
                return original.ShallowClone();
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            EngineLoop.BeginLoad();
            try
            {
                GameObject root = CloneTree(source, null, map, pairs);
                root.name = source.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> p in pairs)
                    CopyFields(p.Key, p.Value, map, 0);
                Transform rt = root.m_Transform, st = source.m_Transform;
                if (placed)
                {
                    if (parent != null)
                        rt.SetParent(parent, false);
                    rt.position = position;
                    rt.rotation = rotation;
                }
                else if (parent != null && !worldStays)
                {
                    rt.SetParent(parent, false);
                }
                else
                {
                    rt.m_LocalPosition = st.position;
                    rt.m_LocalRotation = st.rotation;
                    if (parent != null)
                        rt.SetParent(parent, true);
                }
            }
            finally
            {
                EngineLoop.EndLoad();
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject s, Transform parentClone, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject c = new GameObject(s.name, s.m_Transform is RectTransform);
            c.m_ActiveSelf = s.m_ActiveSelf;
            c.layer = s.layer;
            c.tag = s.tag;
            c.hideFlags = s.hideFlags;
            map[s] = c;
            map[s.m_Transform] = c.m_Transform;
            Transform st = s.m_Transform, ct = c.m_Transform;
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            RectTransform sr = st as RectTransform, cr = ct as RectTransform;
            if (sr != null)
            {
                cr.m_AnchorMin = sr.m_AnchorMin;
                cr.m_AnchorMax = sr.m_AnchorMax;
                cr.m_Pivot = sr.m_Pivot;
                cr.m_SizeDelta = sr.m_SizeDelta;
            }
            if (parentClone != null)
            {
                ct.m_Parent = parentClone;
                parentClone.m_Children.Add(ct);
            }
            for (int i = 1; i < s.m_Components.Count; i++)
            {
                Component sc = s.m_Components[i];
                Component cc = EngineLoop.Construct(c, sc.GetType());
                if (sc is Behaviour)
                    ((Behaviour)cc).m_Enabled = ((Behaviour)sc).m_Enabled;
                c.m_Components.Add(cc);
                EngineLoop.Register(cc);
                map[sc] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(sc, cc));
            }
            foreach (Transform child in st.m_Children)
                CloneTree(child.m_GameObject, ct, map, pairs);
            return c;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
        }

        // Unity's rules for scripts (public or [SerializeField], not static, readonly or [NonSerialized]); the engine's
        // own classes (namespaces UnityEngine*) copy all their instance fields, as Unity serializes their native state.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
            {
                bool engine = t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!engine && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))))
                        continue;
                    object value = CopyValue(f.GetValue(from), map, engine, depth);
                    if (value != Skip)
                        f.SetValue(to, value);
                }
            }
        }

        // References into the cloned hierarchy point at the clones; arrays, lists and [Serializable] classes are new copies.
        private static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
        {
            if (v == null)
                return null;
            Object o = v as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string || v is decimal)
                return v;
            Delegate d = v as Delegate;
            if (d != null)
                return engine ? RemapDelegate(d, map) : Skip;
            // Every other struct is returned as it stands, whether or not it is [Serializable], so
            // Object references inside it keep pointing at the originals; Unity copies only
            // serializable structs and remaps the references they hold to the clones.
            if (vt.IsValueType)
                return v;
            if (depth > 8)
                return Skip;
            // Arrays and lists are copied here even when nested in one another, such as an array
            // of lists or a list of arrays; Unity does not serialize such nested collections, so
            // in Unity the clone keeps its field initializer value instead.
            if (vt.IsArray && vt.GetArrayRank() == 1)
            {
                Array a = (Array)v;
                Array copy = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, engine, depth + 1);
                    if (e != Skip)
                        copy.SetValue(e, i);
                }
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)v)
                {
                    object e = CopyValue(item, map, engine, depth + 1);
                    if (e != Skip)
                        copy.Add(e);
                }
                return copy;
            }
            if (vt.IsClass && vt.IsDefined(typeof(SerializableAttribute), false) && !vt.IsAbstract
                && (vt.Namespace == null || !vt.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                object copy = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(vt, true) : RuntimeHelpers.GetUninitializedObject(vt);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }

        // Listeners bound to objects (like Unity's persistent listeners) follow the clone; closures are not copied.
        private static object RemapDelegate(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                object target = part.Target;
                Delegate kept = null;
                Object mapped;
                if (target == null)
                    kept = part;
                else if (target is Object && map.TryGetValue((Object)target, out mapped))
                    kept = Delegate.CreateDelegate(part.GetType(), mapped, part.Method, false) ?? part;
                else if (target is Object)
                    kept = part;
                if (kept != null)
                    result = Delegate.Combine(result, kept);
            }
            return result == null ? Skip : result;
        }
    }
}
