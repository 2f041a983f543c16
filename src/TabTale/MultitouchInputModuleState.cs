/*
 * Captures the touches of one moment for MultitouchInputModule. For each touch it stores a
 * PointerEventData carrying the finger id, position and delta, and the raycast hits under that
 * touch. The two are kept at the same index in parallel arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TabTale
{
    public partial class MultitouchInputModule
    {
        private partial class State
        {
            // Snapshots the current touches: a pointer and the raycast hits under each.
            public State(MultitouchInputModule module)
            {
                _time = DateTime.Now;
                int count = Input.touchCount;
                // Both arrays have Input.touchCount entries, so index i of each belongs to the
                // same touch. With no touches both are empty.
                _raycasts = new List<RaycastResult>[count];
                _pointerEventData = new PointerEventData[count];
                for (int i = 0; i < count; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    PointerEventData pointer = new PointerEventData(module.eventSystem);
                    // The pointer id is the finger id rather than i, so a finger keeps its id
                    // across frames even when the order of touches changes.
                    pointer.pointerId = touch.fingerId;
                    pointer.position = touch.position;
                    pointer.delta = touch.deltaPosition;
                    _pointerEventData[i] = pointer;
                    _raycasts[i] = new List<RaycastResult>();
                    // Without an event system the hit list stays empty, so the touch is still
                    // recorded but hits nothing.
                    if (module.eventSystem != null)
                    {
                        module.eventSystem.RaycastAll(pointer, _raycasts[i]);
                    }
                }
            }
        }
    }
}
