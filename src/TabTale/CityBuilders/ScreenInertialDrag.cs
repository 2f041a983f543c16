/*
 * Keeps the screen moving after a drag ends. The end-of-drag force is clamped to plus or minus
 * dragForceMax and stored. Each Update then scales it by (1 - dragDecelerationRate) and dispatches
 * it as a horizontal drag until its size falls to dragForceMin.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class ScreenInertialDrag : GameView
    {
        float dragForce;

        [Range(0,100)]
        public int dragForceMax = 80;
        [Range(0.001f, 0.1f)]
        public float dragForceMin = 0.05f;
        [Range(0,1)]
        public float dragDecelerationRate = 0.12f;

        [Inject]
        public ScreenDraggedSignal    screenDraggedSignal { get; set; }
        [Inject]
        public ScreenEndedDragSignal  screenEndedDragSignal { get; set; }

        protected override void OnRegister()
        {
            base.OnRegister();
            screenEndedDragSignal.AddListener(OnScreenDragEnd);
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();
            screenEndedDragSignal.RemoveListener(OnScreenDragEnd);
        }

        void Update()
        {
            // The threshold is checked before decay, so the last value dispatched can fall just
            // under dragForceMin. For example, a force of 80 at rate 0.12 dispatches 70.4, then
            // 61.95, and so on until the value drops to 0.05 or less and is zeroed.
            if (Mathf.Abs(dragForce) <= dragForceMin)
            {
                dragForce = 0;
            }
            dragForce *= 1 - dragDecelerationRate;

            if (dragForce != 0)
            {
                screenDraggedSignal.Dispatch(new Vector2(dragForce,0));
            }
        }

        void OnScreenDragEnd(float force)
        {
            // Clamping caps the momentum, so a flick of 200 starts at 80 with the default maximum.
            // The sign of the force is kept.
            float clampedForce = Mathf.Clamp(force, -dragForceMax, dragForceMax);
            dragForce = clampedForce;
        }
    }
}
