// Stand-in for UnityEngine.EventSystems: input modules that turn mouse and touch input into pointer events.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        private EventSystem m_EventSystem;

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                {
                    m_EventSystem = GetComponent<EventSystem>();
                }
                return m_EventSystem;
            }
        }

        public abstract void Process();

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        public virtual bool ShouldActivateModule()
        {
            return isActiveAndEnabled;
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void DeactivateModule()
        {
        }

        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult r in candidates)
            {
                if (r.gameObject != null)
                {
                    return r;
                }
            }
            return new RaycastResult();
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        private const float kClickInterval = 0.3f;
        /// <summary>
        /// Fixed at 10 pixels in this stub. Unity instead reads the threshold from the
        /// EventSystem's pixelDragThreshold setting, which defaults to 10.
        /// </summary>
        private const float kDragThreshold = 10f;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
        private readonly List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem);
                data.pointerId = id;
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected void RemovePointerData(PointerEventData data)
        {
            m_PointerData.Remove(data.pointerId);
        }

        protected PointerEventData GetLastPointerEventData(int id)
        {
            PointerEventData data;
            GetPointerData(id, out data, false);
            return data;
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData last = GetLastPointerEventData(pointerId);
            return last != null && last.pointerCurrentRaycast.gameObject != null;
        }

        // Moves the pointer to the new screen position and raycasts there.
        protected void MovePointer(PointerEventData data, Vector2 position, bool created)
        {
            if (created)
            {
                data.position = position;
            }
            data.delta = position - data.position;
            data.position = position;
            data.button = PointerEventData.InputButton.Left;
            if (eventSystem != null)
            {
                eventSystem.RaycastAll(data, m_RaycastResultCache);
            }
            data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
        }

        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            PointerEventData data;
            bool created = GetPointerData(input.fingerId, out data, true);
            pressed = created || input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            MovePointer(data, input.position, created);
            return data;
        }

        protected void ProcessTouchPress(PointerEventData data, bool pressed, bool released)
        {
            GameObject currentOverGo = data.pointerCurrentRaycast.gameObject;
            // This stub sends no pointer enter or exit events, no initializePotentialDrag on press
            // and no drop on release, and it leaves the selection unchanged. Unity's pointer
            // modules do all of these.
            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
                if (newPressed == null)
                {
                    newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                }
                float time = Time.unscaledTime;
                data.clickCount = newPressed == data.lastPress && time - data.clickTime < kClickInterval ? data.clickCount + 1 : 1;
                data.clickTime = time;
                data.pointerPress = newPressed;
                data.rawPointerPress = currentOverGo;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            }
            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                if (data.pointerDrag != null && data.dragging)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                }
                data.dragging = false;
                data.pointerDrag = null;
            }
        }

        protected virtual void ProcessDrag(PointerEventData data)
        {
            // Unity also returns here when the cursor is locked. This stub ignores the cursor lock
            // state.
            if (!data.IsPointerMoving() || data.pointerDrag == null)
            {
                return;
            }
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= kDragThreshold * kDragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Unity's StandaloneInputModule also sends update, move, submit and cancel events to the
        /// selected object and handles the right and middle mouse buttons. This stub handles only
        /// touches or the left mouse button.
        /// </summary>
        public override void Process()
        {
            if (Input.touchCount > 0)
            {
                ProcessTouchEvents();
            }
            else
            {
                ProcessMouseEvent();
            }
        }

        private void ProcessTouchEvents()
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                bool pressed, released;
                PointerEventData data = GetTouchPointerEventData(Input.GetTouch(i), out pressed, out released);
                ProcessTouchPress(data, pressed, released);
                if (released)
                {
                    RemovePointerData(data);
                }
                else
                {
                    ProcessDrag(data);
                }
            }
        }

        private void ProcessMouseEvent()
        {
            PointerEventData data;
            bool created = GetPointerData(kMouseLeftId, out data, true);
            MovePointer(data, Input.mousePosition, created);
            data.scrollDelta = Input.mouseScrollDelta;
            ProcessTouchPress(data, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            ProcessDrag(data);
            if (data.scrollDelta.sqrMagnitude > 0f)
            {
                GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(data.pointerCurrentRaycast.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, data, ExecuteEvents.scrollHandler);
            }
        }
    }
}
