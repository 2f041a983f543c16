// Stand-in for strange IoC (context): the context that owns the binders, and the ContextView that holds it.
using UnityEngine;
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.injector.api;
using strange.extensions.injector.impl;

namespace strange.extensions.context.api
{
    public enum ContextKeys
    {
        CONTEXT,
        CONTEXT_VIEW
    }

    public interface IContext
    {
        IContext Start();
        void Launch();
        void AddView(object view);
        void RemoveView(object view);
        void OnRemove();
    }
}

namespace strange.extensions.context.impl
{
    public class ContextView : MonoBehaviour
    {
        public IContext context { get; set; }

        protected virtual void OnDestroy()
        {
            if (context != null)
                context.OnRemove();
            context = null;
        }
    }

    // new Context(view) sets view.context (when view is a ContextView), calls addCoreComponents() and,
    // unless autoStartup is false, Start(): instantiateCoreComponents, mapBindings, postBindings, Launch.
    public class Context : IContext
    {
        public static IContext firstContext;

        public Context(MonoBehaviour view, bool autoStartup = true)
        {
            if (firstContext == null)
                firstContext = this;
            contextView = view;
            ContextView holder = view as ContextView;
            if (holder != null)
                holder.context = this;
            addCoreComponents();
            if (autoStartup)
                Start();
        }

        public object contextView { get; set; }

        public virtual IContext Start()
        {
            instantiateCoreComponents();
            mapBindings();
            postBindings();
            Launch();
            return this;
        }

        public virtual void Launch()
        {
        }

        protected virtual void addCoreComponents()
        {
        }

        protected virtual void instantiateCoreComponents()
        {
        }

        protected virtual void mapBindings()
        {
        }

        protected virtual void postBindings()
        {
        }

        public virtual void AddView(object view)
        {
        }

        public virtual void RemoveView(object view)
        {
        }

        public virtual void OnRemove()
        {
            if (firstContext == this)
                firstContext = null;
        }
    }

    // Binds IInjectionBinder, IContext (plain and named ContextKeys.CONTEXT) and the context view's
    // GameObject (named ContextKeys.CONTEXT_VIEW). AddView injects the view.
    public class CrossContext : Context
    {
        public CrossContext(MonoBehaviour view, bool autoStartup = true) : base(view, autoStartup)
        {
        }

        public IInjectionBinder injectionBinder { get; set; }

        protected override void addCoreComponents()
        {
            base.addCoreComponents();
            injectionBinder = new InjectionBinder();
            injectionBinder.Bind<IInjectionBinder>().ToValue(injectionBinder);
            injectionBinder.Bind<IContext>().ToValue(this);
            injectionBinder.Bind<IContext>().ToValue(this).ToName(ContextKeys.CONTEXT);
            MonoBehaviour view = contextView as MonoBehaviour;
            if (view != null)
                injectionBinder.Bind<GameObject>().ToValue(view.gameObject).ToName(ContextKeys.CONTEXT_VIEW);
        }

        /// <summary>
        /// This stub only fills the view's [Inject] members. Strange's MVCSContext hands an added
        /// view to its mediation binder, which also creates the view's mediators.
        /// </summary>
        public override void AddView(object view)
        {
            injectionBinder.injector.Inject(view);
        }

        // Calls the [Deconstruct] methods of the singletons and values, then forgets the context.
        public override void OnRemove()
        {
            InjectionBinder binder = injectionBinder as InjectionBinder;
            if (binder != null)
                binder.DeconstructAll();
            base.OnRemove();
        }
    }

    /// <summary>
    /// In this stub, commandBinder is a signal CommandBinder from the start. Strange's own
    /// MVCSContext binds an event-based command binder, which a context must rebind to a
    /// SignalCommandBinder before it can map signals to commands.
    /// </summary>
    public class MVCSContext : CrossContext
    {
        public MVCSContext(MonoBehaviour view, bool autoStartup = true) : base(view, autoStartup)
        {
        }

        public ICommandBinder commandBinder { get; set; }

        protected override void addCoreComponents()
        {
            base.addCoreComponents();
            commandBinder = new CommandBinder(injectionBinder);
            injectionBinder.Bind<ICommandBinder>().ToValue(commandBinder);
        }
    }
}

namespace strange.extensions.dispatcher.eventdispatcher.api
{
}
