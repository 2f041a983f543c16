/*
 * Scrolls the screen on its own when the player is idle. Every LateUpdate refreshes the last-press
 * time while mouse button 0 is held. Once 15 seconds pass with no press and no drag in progress,
 * it dispatches a (1, 0) drag on every frame. The drag begin and end signals switch that
 * auto-scroll off and on.
 */
using UnityEngine;
using strange.extensions.mediation.impl;

namespace TabTale.CityBuilders
{
    public class ScreenIdle : GameView
    {
        const float delay = 15;

        float lastMouseDown;

        bool isScreenBeingDragged;

        [Inject]
        public ScreenBeganDragSignal  screenBeganDragSignal { get; set; }
        [Inject]
        public ScreenDraggedSignal    screenDraggedSignal { get; set; }
        [Inject]
        public ScreenEndedDragSignal  screenEndedDragSignal { get; set; }

        protected override void Start()
        {
            base.Start();
            lastMouseDown = Time.time;
        }

        protected override void OnRegister()
        {
            base.OnRegister();
            screenBeganDragSignal.AddListener(OnScreenDragBegan);
            screenEndedDragSignal.AddListener(OnScreenDragEnd);
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();
            screenBeganDragSignal.RemoveListener(OnScreenDragBegan);
            screenEndedDragSignal.RemoveListener(OnScreenDragEnd);
        }

        void LateUpdate()
        {
            if (Input.GetMouseButton(0))
            {
                lastMouseDown = Time.time;
            }
            // After the delay this fires every frame until the next press, so the scroll speed is
            // one unit per frame and depends on the frame rate.
            if (!isScreenBeingDragged && Time.time - lastMouseDown >= delay)
            {
                screenDraggedSignal.Dispatch(new Vector2(1, 0));
            }
        }

        void OnScreenDragBegan()
        {
            isScreenBeingDragged = true;
        }

        void OnScreenDragEnd(float force)
        {
            isScreenBeingDragged = false;
        }
    }
}
