// Stand-in for UnityEngine (engine core): the player loop behind EngineHost: messages by name, lifecycle, coroutines, Invoke, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        internal sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public float repeat;
            public bool cancelled;
        }

        private const double Epsilon = 1e-6;
        private static readonly object[] s_NoArgs = new object[0];
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
        private static List<Component> s_Batch;

        // Live (non-asset) objects and components, in creation order.
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static int loadDepth;
        internal static int assetDepth;
        internal static GameObject constructingOwner;

        internal static bool IsLive(GameObject go)
        {
            return (object)go != null && !go.m_IsAsset && !go.m_Destroyed;
        }

        // Creates a component of the given type for owner (its constructor already sees gameObject).
        internal static Component Construct(GameObject owner, Type type)
        {
            GameObject previous = constructingOwner;
            constructingOwner = owner;
            try
            {
                Component c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = owner;
                return c;
            }
            finally
            {
                constructingOwner = previous;
            }
        }

        // A new component on a live object: Awake/OnEnable now, or at the end of the current load.
        internal static void Register(Component c)
        {
            if (c.m_GameObject.m_IsAsset)
                return;
            components.Add(c);
            if (loadDepth > 0)
            {
                c.m_Pending = true;
                s_Batch.Add(c);
            }
            else if (c.m_GameObject.activeInHierarchy)
            {
                Activate(c);
            }
        }

        internal static void BeginLoad()
        {
            if (loadDepth++ == 0)
                s_Batch = new List<Component>();
        }

        // Closing the outermost load sends Awake and OnEnable to what it created, in creation order.
        internal static void EndLoad()
        {
            if (--loadDepth > 0)
                return;
            List<Component> batch = s_Batch;
            s_Batch = null;
            foreach (Component c in batch)
            {
                c.m_Pending = false;
                if (!c.m_Destroyed && IsLive(c.m_GameObject) && c.m_GameObject.activeInHierarchy)
                    Activate(c);
            }
        }

        internal static void Activate(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (c.m_Destroyed || c.m_EnabledSent || (b != null && !b.m_Enabled) || !c.m_GameObject.activeInHierarchy)
                return;
            c.m_EnabledSent = true;
            Send(c, "OnEnable");
        }

        internal static void Deactivate(Component c)
        {
            if (!c.m_EnabledSent)
                return;
            c.m_EnabledSent = false;
            Send(c, "OnDisable");
        }

        internal static void HierarchyActivated(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                    return;
                if (!c.m_Pending && !c.m_Destroyed)
                    Activate(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && go.activeInHierarchy)
                    HierarchyActivated(child.m_GameObject);
            }
        }

        // OnDisable down the hierarchy; the coroutines of its behaviours stop.
        internal static void HierarchyDeactivated(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                Deactivate(c);
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                    mb.StopAllCoroutines();
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                    HierarchyDeactivated(child.m_GameObject);
            }
        }

        // The method a message of that name reaches: declared on the type or a base type, any visibility.
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found))
                return found;
            for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_Methods[key] = found;
            return found;
        }

        // Calls the message if the component has it; an exception it throws is logged, as Unity does.
        internal static object Send(Component c, string message, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), message, args.Length);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(c, args.Length == 0 ? s_NoArgs : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // Sends a message to every awake component on an active object.
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (Component c in components.ToArray())
            {
                if (!c.m_Destroyed && c.m_Awoken && c.m_GameObject.activeInHierarchy)
                    Send(c, message, args);
            }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        internal static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0)
                {
                    co.Stop();
                    ResumeWaiters(co);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (co.m_Done)
                    return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                co.m_YieldFrame = Time.s_FrameCount;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds)
                {
                    co.m_Wait = Coroutine.Wait.Seconds;
                    co.m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    co.m_Wait = Coroutine.Wait.EndOfFrame;
                }
                else if (y is Coroutine)
                {
                    co.m_Wait = Coroutine.Wait.Coroutine;
                    co.m_WaitFor = (Coroutine)y;
                }
                else
                {
                    // Anything else yielded, including a WaitForFixedUpdate or an AsyncOperation,
                    // resumes on the next frame in this stub; Unity resumes the first after the
                    // next FixedUpdate, and the second only when the operation has finished.
                    co.m_Wait = Coroutine.Wait.NextFrame;
                }
                return;
            }
        }

        // A coroutine that yielded the one just finished goes on in the same frame.
        private static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.m_Done && co.m_Wait == Coroutine.Wait.Coroutine && co.m_WaitFor == finished
                    && !co.m_Owner.m_Destroyed && co.m_Owner.m_GameObject.activeInHierarchy)
                    Step(co);
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            int frame = Time.s_FrameCount;
            List<Coroutine> ready = new List<Coroutine>();
            foreach (Coroutine co in coroutines)
            {
                if (co.m_Done)
                    continue;
                bool go;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.EndOfFrame:
                        go = endOfFrame;
                        break;
                    case Coroutine.Wait.Seconds:
                        go = !endOfFrame && co.m_YieldFrame < frame && Time.s_Time + Epsilon >= co.m_Until;
                        break;
                    case Coroutine.Wait.Coroutine:
                        go = !endOfFrame && co.m_WaitFor.m_Done;
                        break;
                    default:
                        go = !endOfFrame && co.m_YieldFrame < frame;
                        break;
                }
                if (go)
                    ready.Add(co);
            }
            foreach (Coroutine co in ready)
            {
                if (co.m_Done)
                    continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy)
                    co.Stop();
                else
                    Step(co);
            }
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled)
                    continue;
                if (e.target.m_Destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.s_Time + Epsilon < e.due)
                    continue;
                if (e.repeat > 0f)
                    e.due += e.repeat;
                else
                    e.cancelled = true;
                Send(e.target, e.method);
            }
        }

        private static void RunStarts()
        {
            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
                if (c.m_Started || !c.m_EnabledSent || c.m_Destroyed)
                    continue;
                c.m_Started = true;
                IEnumerator routine = Send(c, "Start") as IEnumerator;
                MonoBehaviour mb = c as MonoBehaviour;
                if (routine != null && mb != null)
                    mb.StartCoroutine(routine);
            }
        }

        private static void RunUpdates(string message)
        {
            int count = components.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = components[i];
                if (c.m_Started && c.m_EnabledSent && !c.m_Destroyed)
                    Send(c, message);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add(new KeyValuePair<Object, double>(obj, t > 0f ? Time.s_Time + t : double.NegativeInfinity));
        }

        private static void RunDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<KeyValuePair<Object, double>> due = s_Destroys.FindAll(d => d.Value <= Time.s_Time + Epsilon);
                if (due.Count == 0)
                    return;
                s_Destroys.RemoveAll(d => d.Value <= Time.s_Time + Epsilon);
                foreach (KeyValuePair<Object, double> d in due)
                    DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed)
                return;
            if (obj is GameObject)
                DestroyGameObject((GameObject)obj);
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component)
                DestroyComponent((Component)obj);
            else
                obj.m_Destroyed = true;
        }

        // OnDisable then OnDestroy down the hierarchy; afterwards every object in it compares equal to null.
        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_BeingDestroyed)
                return;
            List<GameObject> all = new List<GameObject>();
            CollectTree(go, all);
            foreach (GameObject g in all)
                g.m_BeingDestroyed = true;
            bool live = IsLive(go);
            if (live && go.activeInHierarchy)
                HierarchyDeactivated(go);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (live && c.m_Awoken && !c.m_Destroyed)
                        Send(c, "OnDestroy");
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null)
                        mb.StopAllCoroutines();
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
            }
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
                CollectTree(child.m_GameObject, list);
        }

        private static void DestroyComponent(Component c)
        {
            if (IsLive(c.m_GameObject))
            {
                Deactivate(c);
                if (c.m_Awoken)
                    Send(c, "OnDestroy");
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
                mb.StopAllCoroutines();
            c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        /// <summary>
        /// No FixedUpdate or physics step runs in this frame, unlike Unity, which calls FixedUpdate
        /// zero or more times a frame at the fixed timestep before Update.
        /// </summary>
        internal static void Frame(float deltaSeconds)
        {
            Time.Advance(deltaSeconds);
            RunStarts();
            RunInvokes();
            RunUpdates("Update");
            RunCoroutines(false);
            RunUpdates("LateUpdate");
            Renderer.UpdateVisibility();
            RunCoroutines(true);
            RunDestroys();
            UnityEngine.SceneManagement.SceneManager.LoadPending();
            Compact();
        }

        private static void Compact()
        {
            objects.RemoveAll(g => g.m_Destroyed);
            components.RemoveAll(c => c.m_Destroyed);
            coroutines.RemoveAll(co => co.m_Done);
            invokes.RemoveAll(e => e.cancelled);
        }

        // Clears the old scene (all roots not kept with DontDestroyOnLoad), builds the new one, tells the survivors.
        internal static void LoadScene(string name, int index, Action builder)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                    DestroyNow(go);
            }
            List<Component> survivors = components.FindAll(c => !c.m_Destroyed);
            BeginLoad();
            try
            {
                builder();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndLoad();
            }
            foreach (Component c in survivors)
            {
                if (!c.m_Destroyed && c.m_EnabledSent)
                    Send(c, "OnLevelWasLoaded", index);
            }
            Compact();
        }

        // Builds a Resources prefab in asset mode: it gets no messages and is invisible to the Find calls.
        internal static GameObject BuildAsset(string name, Action<GameObject> build)
        {
            assetDepth++;
            try
            {
                GameObject root = new GameObject(name);
                try
                {
                    build(root);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return root;
            }
            finally
            {
                assetDepth--;
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                    DestroyNow(go);
            }
            foreach (GameObject go in objects)
                go.m_Destroyed = true;
            foreach (Component c in components)
                c.m_Destroyed = true;
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            s_Destroys.Clear();
            s_Batch = null;
            loadDepth = 0;
            assetDepth = 0;
            constructingOwner = null;
        }
    }
}
