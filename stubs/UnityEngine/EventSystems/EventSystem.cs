// Stand-in for UnityEngine.EventSystems: UIBehaviour and the EventSystem that runs the input modules.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps a list of enabled event systems whose first entry is current; each Update, only that
    /// one picks an input module among its components and lets it process input. Its hit tests come
    /// only from physics colliders seen by the main camera.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();
        private BaseInputModule m_CurrentInputModule;
        private GameObject m_CurrentSelected;

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public BaseInputModule currentInputModule
        {
            get { return m_CurrentInputModule; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            // Only the field changes, while Unity also sends OnDeselect to the old object and
            // OnSelect to the new one.
            m_CurrentSelected = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(PointerInputModule.kMouseLeftId);
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return m_CurrentInputModule != null && m_CurrentInputModule.IsPointerOverGameObject(pointerId);
        }

        // Hits of the screen point on objects with colliders, seen from the main camera, nearest first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unity asks every active raycaster instead, so UI graphics can be hit there but never
            // here.
            raycastResults.Clear();
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            Ray ray = cam.ScreenPointToRay(eventData.position);
            RaycastHit[] hits = Physics.RaycastAll(ray);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == null)
                {
                    continue;
                }
                raycastResults.Add(new RaycastResult
                {
                    gameObject = hit.collider.gameObject,
                    distance = hit.distance,
                    worldPosition = hit.point,
                    worldNormal = hit.normal,
                    screenPosition = eventData.position,
                    index = raycastResults.Count
                });
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this))
            {
                s_EventSystems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            ChangeEventModule(null);
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            s_EventSystems.Remove(this);
            base.OnDestroy();
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module)
            {
                return;
            }
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
            }
            if (module != null)
            {
                module.ActivateModule();
            }
            m_CurrentInputModule = module;
        }

        // Picks the first supported module that wants to be active (else keeps or takes the first
        // supported one) and lets the current module process this frame's input.
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            List<BaseInputModule> modules = new List<BaseInputModule>();
            foreach (BaseInputModule m in GetComponents<BaseInputModule>())
            {
                if (m.IsActive())
                {
                    modules.Add(m);
                }
            }
            if (m_CurrentInputModule != null && !modules.Contains(m_CurrentInputModule))
            {
                ChangeEventModule(null);
            }
            bool changed = false;
            foreach (BaseInputModule m in modules)
            {
                if (m.IsModuleSupported() && m.ShouldActivateModule())
                {
                    changed = m != m_CurrentInputModule;
                    ChangeEventModule(m);
                    break;
                }
            }
            if (m_CurrentInputModule == null)
            {
                foreach (BaseInputModule m in modules)
                {
                    if (m.IsModuleSupported())
                    {
                        ChangeEventModule(m);
                        changed = true;
                        break;
                    }
                }
            }
            if (!changed && m_CurrentInputModule != null)
            {
                m_CurrentInputModule.Process();
            }
        }
    }
}
