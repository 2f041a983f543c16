// Stand-in for UnityEngine.EventSystems: event data passed to the handlers, and raycast results.
using System;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Carries event state between an EventSystem and its handlers; the selection is read from and
    /// written to the owning EventSystem.
    /// </summary>
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public bool used { get; private set; }

        public void Use()
        {
            used = true;
        }

        public BaseInputModule currentInputModule
        {
            get { return m_EventSystem != null ? m_EventSystem.currentInputModule : null; }
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            pointerId = -1;
            useDragThreshold = true;
        }

        private GameObject m_PointerPress;

        public GameObject pointerPress
        {
            get { return m_PointerPress; }
            set
            {
                if (m_PointerPress != value)
                {
                    lastPress = m_PointerPress;
                    m_PointerPress = value;
                }
            }
        }

        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        public bool IsPointerMoving()
        {
            return delta.sqrMagnitude > 0f;
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int index;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        /// <summary>
        /// Only the hit object is checked, since no module field is kept; Unity also requires the
        /// raycaster module to be set.
        /// </summary>
        public bool isValid
        {
            get { return gameObject != null; }
        }
    }
}
