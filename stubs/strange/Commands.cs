// Stand-in for strange IoC (commands): commands bound to signals, built by the injector on each dispatch.
using System;
using System.Collections.Generic;
using strange.extensions.command.api;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;
using strange.extensions.signal.impl;

namespace strange.extensions.command.api
{
    public interface ICommandBinding
    {
        ICommandBinding To<T>();
        ICommandBinding To(Type commandType);
        ICommandBinding Once();
    }

    public interface ICommandBinder
    {
        ICommandBinding Bind<T>();
        ICommandBinding Bind(Type signalType);
    }
}

namespace strange.extensions.command.impl
{
    public class Command
    {
        internal CommandBinder commandBinder;

        public IInjectionBinder injectionBinder { get; set; }

        public bool retain { get; private set; }

        public virtual void Execute()
        {
        }

        // Keeps the command alive after Execute returns, until Release().
        public void Retain()
        {
            retain = true;
        }

        /// <summary>
        /// Strange's Release hands the command back to its binder, which can go on to the next
        /// command of a sequence or pool it. This stub only clears the flag and drops the command
        /// from the retained set.
        /// </summary>
        public void Release()
        {
            retain = false;
            if (commandBinder != null)
                commandBinder.retained.Remove(this);
        }
    }

    public class CommandBinding : ICommandBinding
    {
        internal readonly List<Type> commands = new List<Type>();
        internal bool once;

        public ICommandBinding To<T>()
        {
            return To(typeof(T));
        }

        public ICommandBinding To(Type commandType)
        {
            if (!typeof(Command).IsAssignableFrom(commandType))
                throw new InjectionException(commandType.FullName + " is not a Command.");
            commands.Add(commandType);
            return this;
        }

        public ICommandBinding Once()
        {
            once = true;
            return this;
        }
    }

    // Bind<S>() binds S as an injection singleton (unless already bound) and listens to that instance.
    // On each Dispatch, every bound command is made by the injector (constructor + [Inject] members, the
    // payload values injected by their declared type), then Execute() runs.
    public class CommandBinder : ICommandBinder
    {
        private readonly InjectionBinder injectionBinder;
        private readonly Dictionary<BaseSignal, CommandBinding> bindings = new Dictionary<BaseSignal, CommandBinding>();
        internal readonly HashSet<Command> retained = new HashSet<Command>();

        public CommandBinder(IInjectionBinder injectionBinder)
        {
            this.injectionBinder = (InjectionBinder)injectionBinder;
        }

        public ICommandBinding Bind<T>()
        {
            return Bind(typeof(T));
        }

        public ICommandBinding Bind(Type signalType)
        {
            if (!typeof(BaseSignal).IsAssignableFrom(signalType))
                throw new InjectionException(signalType.FullName + " is not a signal.");
            if (injectionBinder.GetBinding(signalType) == null)
                injectionBinder.Bind(signalType).ToSingleton();
            BaseSignal signal = (BaseSignal)injectionBinder.GetInstance(signalType);
            CommandBinding binding;
            if (!bindings.TryGetValue(signal, out binding))
            {
                binding = new CommandBinding();
                bindings[signal] = binding;
                signal.BaseListener += OnDispatch;
            }
            return binding;
        }

        private void OnDispatch(BaseSignal signal, object[] args)
        {
            CommandBinding binding;
            if (!bindings.TryGetValue(signal, out binding))
                return;
            if (binding.once)
            {
                bindings.Remove(signal);
                signal.BaseListener -= OnDispatch;
            }
            List<Type> types = signal.GetTypes();
            Dictionary<Type, object> payload = new Dictionary<Type, object>();
            for (int i = 0; i < types.Count; i++)
            {
                if (payload.ContainsKey(types[i]))
                    throw new InjectionException(signal.GetType().Name + " carries two values of type " + types[i].Name
                        + "; a command cannot tell them apart.");
                payload[types[i]] = args[i];
            }
            foreach (Type type in binding.commands.ToArray())
            {
                Command command = (Command)injectionBinder.Instantiate(type, payload);
                command.injectionBinder = injectionBinder;
                command.commandBinder = this;
                retained.Add(command);
                try
                {
                    command.Execute();
                }
                finally
                {
                    if (!command.retain)
                        retained.Remove(command);
                }
            }
        }
    }
}
