// Stand-in for strange IoC (signals): typed signals with listeners, one-shot listeners and dispatch.
using System;
using System.Collections.Generic;

namespace strange.extensions.signal.impl
{
    public class BaseSignal
    {
        private struct Entry
        {
            public Delegate callback;
            public bool once;
        }

        private readonly List<Entry> listeners = new List<Entry>();

        // Called after the typed listeners with the payload values (the command binder listens here).
        internal event Action<BaseSignal, object[]> BaseListener;

        // The payload types, in order.
        public virtual List<Type> GetTypes()
        {
            return new List<Type>();
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        /// <summary>
        /// A callback already listed is ignored whether it came as a lasting or a one-shot
        /// listener, and every listener runs in the order it was added; strange keeps lasting and
        /// one-shot listeners in separate lists, so the same callback can be in both, and it runs
        /// the lasting ones before the one-shot ones.
        /// </summary>
        protected void Add(Delegate callback, bool once)
        {
            if (callback == null)
                return;
            for (int i = 0; i < listeners.Count; i++)
                if (listeners[i].callback.Equals(callback))
                    return;
            listeners.Add(new Entry { callback = callback, once = once });
        }

        protected void Remove(Delegate callback)
        {
            listeners.RemoveAll(e => e.callback.Equals(callback));
        }

        // A copy of the listeners, taken before they run, so listeners may add or remove listeners;
        // one-shot listeners are removed before they run.
        protected Delegate[] Take()
        {
            Delegate[] copy = new Delegate[listeners.Count];
            for (int i = 0; i < copy.Length; i++)
                copy[i] = listeners[i].callback;
            listeners.RemoveAll(e => e.once);
            return copy;
        }

        protected void DispatchBase(object[] args)
        {
            Action<BaseSignal, object[]> handler = BaseListener;
            if (handler != null)
                handler(this, args);
        }
    }

    public class Signal : BaseSignal
    {
        public void AddListener(Action callback)
        {
            Add(callback, false);
        }

        public void AddOnce(Action callback)
        {
            Add(callback, true);
        }

        public void RemoveListener(Action callback)
        {
            Remove(callback);
        }

        public void Dispatch()
        {
            foreach (Delegate d in Take())
                ((Action)d)();
            DispatchBase(new object[0]);
        }
    }

    public class Signal<T> : BaseSignal
    {
        public override List<Type> GetTypes()
        {
            return new List<Type> { typeof(T) };
        }

        public void AddListener(Action<T> callback)
        {
            Add(callback, false);
        }

        public void AddOnce(Action<T> callback)
        {
            Add(callback, true);
        }

        public void RemoveListener(Action<T> callback)
        {
            Remove(callback);
        }

        public void Dispatch(T a)
        {
            foreach (Delegate d in Take())
                ((Action<T>)d)(a);
            DispatchBase(new object[] { a });
        }
    }

    public class Signal<T, U> : BaseSignal
    {
        public override List<Type> GetTypes()
        {
            return new List<Type> { typeof(T), typeof(U) };
        }

        public void AddListener(Action<T, U> callback)
        {
            Add(callback, false);
        }

        public void AddOnce(Action<T, U> callback)
        {
            Add(callback, true);
        }

        public void RemoveListener(Action<T, U> callback)
        {
            Remove(callback);
        }

        public void Dispatch(T a, U b)
        {
            foreach (Delegate d in Take())
                ((Action<T, U>)d)(a, b);
            DispatchBase(new object[] { a, b });
        }
    }

    public class Signal<T, U, V> : BaseSignal
    {
        public override List<Type> GetTypes()
        {
            return new List<Type> { typeof(T), typeof(U), typeof(V) };
        }

        public void AddListener(Action<T, U, V> callback)
        {
            Add(callback, false);
        }

        public void AddOnce(Action<T, U, V> callback)
        {
            Add(callback, true);
        }

        public void RemoveListener(Action<T, U, V> callback)
        {
            Remove(callback);
        }

        public void Dispatch(T a, U b, V c)
        {
            foreach (Delegate d in Take())
                ((Action<T, U, V>)d)(a, b, c);
            DispatchBase(new object[] { a, b, c });
        }
    }
}
