// Stand-in for strange IoC (mediation): View, a MonoBehaviour that its context injects in Awake.
using UnityEngine;
using strange.extensions.context.api;
using strange.extensions.context.impl;

namespace strange.extensions.mediation.impl
{
    public class View : MonoBehaviour
    {
        private IContext registeredContext;

        public bool registeredWithContext { get; set; }

        // Injects this view ([Inject] members, then [PostConstruct]) from the context of the nearest
        // ContextView up the hierarchy, else Context.firstContext; with no context it only warns.
        protected virtual void Awake()
        {
            IContext context = FindContext();
            if (context == null)
            {
                Debug.LogWarning(GetType().Name + ": no context yet, the view is not injected.");
                return;
            }
            context.AddView(this);
            registeredContext = context;
            registeredWithContext = true;
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDestroy()
        {
            if (registeredContext != null)
                registeredContext.RemoveView(this);
            registeredContext = null;
            registeredWithContext = false;
        }

        private IContext FindContext()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                ContextView holder = t.GetComponent<ContextView>();
                if (holder != null && holder.context != null)
                    return holder.context;
            }
            return Context.firstContext;
        }
    }
}
