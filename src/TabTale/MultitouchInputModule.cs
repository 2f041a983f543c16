/*
 * Turns two-finger pinches on mobile into scroll events and leaves all other touch handling to
 * StandaloneInputModule. Each frame, Process counts the touches. When the count first becomes two,
 * it snapshots both pointers in a State, finds for each touch the first raycast hit that carries
 * an IScrollHandler, and starts a pinch. While two touches remain and a pinch is active, it sends
 * scroll deltas; when the count leaves two, it ends the pinch. _pinchStart, _lastPinchState and
 * _pinchTarget1 are set together in StartPinch and cleared together in EndPinch, and base
 * processing is skipped on every frame spent on pinch work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TabTale
{
    /// <summary>
    /// A version of the StandaloneInputModule that implements multitouch.
    ///
    /// Extracted and adapted from https://bitbucket.org/Unity-Technologies/unityuipinchzoom
    /// </summary>
	public partial class MultitouchInputModule : StandaloneInputModule
    {
        /// <summary>
        /// A simple snapshot of the physical touches in the screen.
        /// </summary>
        private partial class State
        {
            /// <summary>
            /// Per-touch raycast hits; their length is what TouchCount reports, and Process reads
            /// entries 0 and 1.
            /// </summary>
            private List<RaycastResult>[] _raycasts;
            private PointerEventData[] _pointerEventData;

            private DateTime _time;

            /// <summary>
            /// How many touches we have registered.
            /// </summary>
            public int TouchCount
            {
                get { return _raycasts.Length; }
            }

            /// <summary>
            /// The time where this snapshot was taken.
            /// </summary>
            public DateTime Time
            {
                get { return _time; }
            }

            public IList<RaycastResult>[] RayCasts
            {
                get { return _raycasts; }
            }

            public PointerEventData[] Pointers
            {
                get { return _pointerEventData; }
            }
        }


        public bool logTouches;

        private int _lastTouchCount = -1;
        private State _pinchStart = null;
        private State _lastPinchState = null;
        private GameObject _pinchTarget1 = null;

        /// <summary>
        /// Divisor that converts the frame-to-frame change in finger distance, in pixels, into
        /// scroll units; larger values scroll more slowly.
        /// </summary>
        public float factor = 1024f;

        public override bool IsModuleSupported()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return true;
                default:
                    return false;
            }
        }

        public override bool ShouldActivateModule()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return true;
                default:
                    return false;
            }
        }

        public override void ActivateModule()
        {
            base.ActivateModule();
            CoreLogger.LogNotice(LoggerModules.InputSystem, String.Format("Multitouch Input Module {0} being activated; multitouch currently: {1} ; log touches: {2}", name, Input.multiTouchEnabled, logTouches));
            // The log reports the setting found before this line forces multitouch on.
            Input.multiTouchEnabled = true;
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            CoreLogger.LogNotice(LoggerModules.InputSystem, String.Format("Multitouch Input Module {0} being deactivated", name));
        }

        public override void Process()
        {
            int touchCount = Input.touchCount;
            // With logTouches on, the touch count is logged once every 180 frames.
            if (logTouches && Time.frameCount % 180 == 0)
            {
                CoreLogger.LogDebug(LoggerModules.InputSystem, String.Format("{0} touches", touchCount));
            }
            if (touchCount == 2)
            {
                State currentState = new State(this);
                // _lastTouchCount starts at -1, so two touches on the very first processed frame
                // also start a pinch.
                if (_lastTouchCount != 2)
                {
                    // Only objects carrying an IScrollHandler component are picked, taking the
                    // first one in raycast order for each touch; either result may be null.
                    GameObject firstTouchedObject = currentState.RayCasts[0].Select(rc => rc.gameObject).Where(go => go != null).FirstOrDefault(go => go.GetComponent(typeof(IScrollHandler)) != null);
                    GameObject secondTouchedObject = currentState.RayCasts[1].Select(rc => rc.gameObject).Where(go => go != null).FirstOrDefault(go => go.GetComponent(typeof(IScrollHandler)) != null);
                    CoreLogger.LogDebug(LoggerModules.InputSystem, String.Format("now counting 2 touches at ({0}; {1}), falling on ({2}, {3}) objects, ", currentState.Pointers[0].position, currentState.Pointers[1].position, firstTouchedObject == null ? "nothing" : firstTouchedObject.name, secondTouchedObject == null ? "nothing" : secondTouchedObject.name));
                    StartPinch(currentState, firstTouchedObject, secondTouchedObject);
                }
                else if (_pinchStart != null)
                {
                    HandlePinch(currentState);
                }
                else
                {
                    // Two touches with no active pinch still get normal pointer handling.
                    base.Process();
                }
            }
            else
            {
                if (_pinchStart != null)
                {
                    // Ending the pinch takes this whole frame, so base.Process resumes on the next
                    // one.
                    EndPinch();
                }
                else
                {
                    base.Process();
                }
            }
            _lastTouchCount = touchCount;
        }
        private bool StartPinch(State state, GameObject touchTarget1, GameObject touchTarget2)
        {
            if (_pinchStart != null)
            {
                CoreLogger.LogWarning(LoggerModules.InputSystem, String.Format("starting pinch while a previous one is still active from {0}", _pinchStart.Time));
            }

            IScrollHandler scrollTarget1 = touchTarget1 == null ? null : touchTarget1.GetComponent(typeof(IScrollHandler)) as IScrollHandler;
            IScrollHandler scrollTarget2 = touchTarget2 == null ? null : touchTarget2.GetComponent(typeof(IScrollHandler)) as IScrollHandler;
            // Missing targets are only logged; the pinch starts anyway, and only the first touch's
            // object is kept as the target.
            if (scrollTarget1 == null || scrollTarget2 == null)
            {
                CoreLogger.LogDebug(LoggerModules.InputSystem, "pinching, but without eligible targets!");
            }
            _pinchStart = state;
            _lastPinchState = state;
            _pinchTarget1 = touchTarget1;
            if (_pinchTarget1 != null)
            {
                // The pinch handler is searched for on the target and its parents, so a scroll
                // view inside a pinchable container still gets notified.
                IPinchHandler pinchHandler = _pinchTarget1.GetComponentInParent(typeof(IPinchHandler)) as IPinchHandler;
                if (pinchHandler != null)
                {
                    pinchHandler.OnStartPinch();
                }
            }

            return true;
        }

        private void HandlePinch(State state)
        {
            if (_pinchTarget1 != null)
            {
                // current is the vector from the first finger to the second, and only its length
                // is used.
                Vector2 current = state.Pointers[1].position - state.Pointers[0].position;
                Vector2 last = _lastPinchState.Pointers[1].position - _lastPinchState.Pointers[0].position;

                // The value is positive when the fingers spread. Example: 300 pixels apart last
                // frame and 340 now gives a diff of 40, and with factor 1024, scrollDelta.y ≈
                // 0.039.
                float diff = current.magnitude - last.magnitude;
                var pointerEventData = new PointerEventData(eventSystem);
                pointerEventData.scrollDelta = new Vector2(0, diff / factor);

                // Execute delivers only to _pinchTarget1, without bubbling to its parents.
                ExecuteEvents.Execute(_pinchTarget1, pointerEventData, ExecuteEvents.scrollHandler);
                // The baseline moves every frame, so each event carries only that frame's change;
                // with no target, nothing is sent and the baseline stays at the pinch start.
                _lastPinchState = state;
            }
        }

        private void EndPinch()
        {
            if (_pinchStart == null) {
                CoreLogger.LogWarning(LoggerModules.InputSystem, "ending pinch with no pinch being active");
            }
            else
            {
                CoreLogger.LogInfo(LoggerModules.InputSystem, "ending pinch");
            }
            if (_pinchTarget1 != null)
            {
                IPinchHandler pinchHandler = _pinchTarget1.GetComponentInParent(typeof(IPinchHandler)) as IPinchHandler;
                if (pinchHandler != null)
                {
                    pinchHandler.OnEndPinch();
                }
            }
            // Clearing all three fields lets the next change to two touches start a fresh pinch.
            _pinchStart = null;
            _pinchTarget1 = null;
            _lastPinchState = null;
        }

    }

}
