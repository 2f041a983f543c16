// Stand-in for strange IoC (injector): bindings, constructor and [Inject] member injection, singletons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using strange.extensions.injector.api;

namespace strange.extensions.injector.api
{
    public interface IInjector
    {
        // Fills every [Inject] field/property of an existing object (inherited and non-public too),
        // then calls its [PostConstruct] methods. Returns the target.
        object Inject(object target);
    }

    public interface IInjectionBinding
    {
        IInjectionBinding To<T>();
        IInjectionBinding To(Type type);
        IInjectionBinding ToSingleton();
        IInjectionBinding ToValue(object value);
        IInjectionBinding ToName(object name);
        IInjectionBinding CrossContext();
    }

    public interface IInjectionBinder
    {
        IInjector injector { get; }
        IInjectionBinding Bind<T>();
        IInjectionBinding Bind(Type type);
        IInjectionBinding GetBinding<T>(object name = null);
        IInjectionBinding GetBinding(Type type, object name = null);
        void Unbind<T>(object name = null);
        void Unbind(Type type, object name = null);
        T GetInstance<T>(object name = null);
        object GetInstance(Type type, object name = null);
    }
}

namespace strange.extensions.injector.impl
{
    public class InjectionException : Exception
    {
        public InjectionException(string message) : base(message)
        {
        }
    }

    public class InjectionBinding : IInjectionBinding
    {
        internal readonly Type key;
        internal object name;
        internal Type concrete;
        internal bool singleton;
        internal bool hasValue;
        internal object value;
        internal bool ready;

        internal InjectionBinding(Type key)
        {
            this.key = key;
            concrete = key;
        }

        public IInjectionBinding To<T>()
        {
            return To(typeof(T));
        }

        public IInjectionBinding To(Type type)
        {
            if (!key.IsAssignableFrom(type))
                throw new InjectionException("Cannot bind " + key.FullName + " to " + type.FullName + ": not assignable.");
            concrete = type;
            return this;
        }

        public IInjectionBinding ToSingleton()
        {
            singleton = true;
            return this;
        }

        public IInjectionBinding ToValue(object v)
        {
            if (v != null && !key.IsInstanceOfType(v))
                throw new InjectionException("Cannot bind " + key.FullName + " to a value of type " + v.GetType().FullName + ".");
            hasValue = true;
            value = v;
            ready = false;
            return this;
        }

        public IInjectionBinding ToName(object n)
        {
            name = n;
            return this;
        }

        /// <summary>
        /// In this stub CrossContext only returns the binding and changes nothing, unlike strange
        /// IoC, where a cross-context binding is shared with the other contexts through the
        /// cross-context injection binder.
        /// </summary>
        public IInjectionBinding CrossContext()
        {
            return this;
        }
    }

    // Values (ToValue) are injected on their first GetInstance, except UnityEngine objects, which are
    // returned as they are (views inject themselves). Singletons are made on their first GetInstance.
    public class InjectionBinder : IInjectionBinder, IInjector
    {
        private class Member
        {
            public Type type;
            public object name;
            public string label;
            public Action<object, object> set;
        }

        private class Plan
        {
            public List<Member> members = new List<Member>();
            public List<MethodInfo> postConstruct = new List<MethodInfo>();
            public List<MethodInfo> deconstruct = new List<MethodInfo>();
        }

        private static readonly Dictionary<Type, Plan> plans = new Dictionary<Type, Plan>();
        private readonly List<InjectionBinding> bindings = new List<InjectionBinding>();
        private readonly List<object> made = new List<object>();
        private int depth;

        public IInjector injector
        {
            get { return this; }
        }

        public IInjectionBinding Bind<T>()
        {
            return Bind(typeof(T));
        }

        public IInjectionBinding Bind(Type type)
        {
            InjectionBinding binding = new InjectionBinding(type);
            bindings.Add(binding);
            return binding;
        }

        public IInjectionBinding GetBinding<T>(object name = null)
        {
            return GetBinding(typeof(T), name);
        }

        // The latest binding for the type and name wins.
        public IInjectionBinding GetBinding(Type type, object name = null)
        {
            for (int i = bindings.Count - 1; i >= 0; i--)
                if (bindings[i].key == type && Equals(bindings[i].name, name))
                    return bindings[i];
            return null;
        }

        public void Unbind<T>(object name = null)
        {
            Unbind(typeof(T), name);
        }

        public void Unbind(Type type, object name = null)
        {
            bindings.RemoveAll(b => b.key == type && Equals(b.name, name));
        }

        public T GetInstance<T>(object name = null)
        {
            return (T)GetInstance(typeof(T), name);
        }

        public object GetInstance(Type type, object name = null)
        {
            InjectionBinding binding = (InjectionBinding)GetBinding(type, name);
            if (binding == null)
                throw new InjectionException("No binding for " + type.FullName + (name != null ? " named " + name : "")
                    + ". Bind it in the context's mapBindings().");
            if (binding.hasValue)
            {
                if (!binding.ready)
                {
                    binding.ready = true;
                    if (binding.value != null && !(binding.value is UnityEngine.Object))
                    {
                        made.Add(binding.value);
                        Inject(binding.value);
                    }
                }
                return binding.value;
            }
            if (binding.singleton && binding.ready)
                return binding.value;
            if (++depth > 64)
            {
                depth = 0;
                throw new InjectionException("Circular dependency while resolving " + type.FullName + ".");
            }
            try
            {
                if (!binding.singleton)
                    return Instantiate(binding.concrete, null);
                // A singleton bound again keeps the instance already made (e.g. a signal the command binder listens to).
                InjectionBinding earlier = bindings.LastOrDefault(b => b != binding && b.singleton && b.ready && b.key == type
                    && Equals(b.name, name) && b.concrete == binding.concrete);
                if (earlier != null)
                {
                    binding.value = earlier.value;
                    binding.ready = true;
                    return binding.value;
                }
                binding.value = Construct(binding.concrete, null);
                binding.ready = true;
                made.Add(binding.value);
                Inject(binding.value, null);
                return binding.value;
            }
            finally
            {
                depth--;
            }
        }

        public object Inject(object target)
        {
            return Inject(target, null);
        }

        // Makes a new instance: the public constructor with the most parameters, each resolved from the
        // binder (or from extra by exact type), then [Inject] members, then [PostConstruct].
        internal object Instantiate(Type type, Dictionary<Type, object> extra)
        {
            return Inject(Construct(type, extra), extra);
        }

        internal object Inject(object target, Dictionary<Type, object> extra)
        {
            Plan plan = GetPlan(target.GetType());
            foreach (Member m in plan.members)
            {
                object v;
                if (extra == null || m.name != null || !extra.TryGetValue(m.type, out v))
                {
                    if (GetBinding(m.type, m.name) == null)
                        throw new InjectionException("Cannot inject " + m.label + ": no binding for " + m.type.FullName
                            + (m.name != null ? " named " + m.name : "") + ".");
                    v = GetInstance(m.type, m.name);
                }
                m.set(target, v);
            }
            foreach (MethodInfo method in plan.postConstruct)
                Call(method, target);
            return target;
        }

        // Calls the [Deconstruct] methods of every singleton and injected value, newest first.
        public void DeconstructAll()
        {
            for (int i = made.Count - 1; i >= 0; i--)
                foreach (MethodInfo method in GetPlan(made[i].GetType()).deconstruct)
                    Call(method, made[i]);
            made.Clear();
        }

        private object Construct(Type type, Dictionary<Type, object> extra)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new InjectionException("Cannot instantiate " + type.FullName + ": abstract or interface; bind it To a class or a value.");
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                throw new InjectionException("Cannot instantiate " + type.FullName + ": a UnityEngine object; bind it ToValue instead.");
            // This stub takes the public constructor with the most parameters and ignores any
            // [Construct] mark, unlike strange IoC, which prefers the constructor with the fewest
            // parameters unless one is tagged [Construct].
            ConstructorInfo ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null)
                throw new InjectionException("Cannot instantiate " + type.FullName + ": no public constructor.");
            object[] args = ctor.GetParameters().Select(p =>
            {
                object v;
                return extra != null && extra.TryGetValue(p.ParameterType, out v) ? v : GetInstance(p.ParameterType);
            }).ToArray();
            try
            {
                return ctor.Invoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static void Call(MethodInfo method, object target)
        {
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static Plan GetPlan(Type type)
        {
            lock (plans)
            {
                Plan plan;
                if (plans.TryGetValue(type, out plan))
                    return plan;
                plan = new Plan();
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    chain.Insert(0, t);
                HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (Type t in chain)
                {
                    foreach (PropertyInfo p in t.GetProperties(flags))
                    {
                        InjectAttribute a = p.GetCustomAttribute<InjectAttribute>(true);
                        if (a == null)
                            continue;
                        MethodInfo setter = p.GetSetMethod(true);
                        if (setter == null)
                            throw new InjectionException("[Inject] property " + t.Name + "." + p.Name + " has no setter.");
                        plan.members.Add(new Member { type = p.PropertyType, name = a.name, label = t.Name + "." + p.Name,
                            set = (o, v) => setter.Invoke(o, new[] { v }) });
                    }
                    foreach (FieldInfo f in t.GetFields(flags))
                    {
                        InjectAttribute a = f.GetCustomAttribute<InjectAttribute>(true);
                        if (a != null)
                            plan.members.Add(new Member { type = f.FieldType, name = a.name, label = t.Name + "." + f.Name, set = f.SetValue });
                    }
                    foreach (MethodInfo m in t.GetMethods(flags))
                    {
                        bool post = m.IsDefined(typeof(PostConstruct), true), deco = m.IsDefined(typeof(Deconstruct), true);
                        if ((post || deco) && m.GetParameters().Length == 0 && seen.Add(m.GetBaseDefinition()))
                            (post ? plan.postConstruct : plan.deconstruct).Add(m);
                    }
                }
                plans[type] = plan;
                return plan;
            }
        }
    }
}
