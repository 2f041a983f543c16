/*
 * Runs the loading screen: clouds slide in from off screen, the text, hint and dots fade in, and a
 * magnifier spins; once loading completes, everything slides and fades out again. Awake puts every
 * element in its hidden state, OnRegister starts GatherClouds, and the completion signal starts
 * DismissClouds. DismissClouds waits for the gather to finish, reverses it and destroys the view.
 * All tweens and waits use unscaled time, so the screen keeps animating while Time.timeScale is 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
    public class LoadingView : GameView
    {
        #region Injection

        [Inject]
        public LoadingBeginSignal loadingBeginSignal { get; set; }

        [Inject]
        public LoadingCompleteSignal loadingCompleteSignal { get; set; }

        [Inject]
        public LoadingHintConfigModel loadingHintConfigModel { get; set; }

        #endregion

        #region View members

        public RectTransform topCloudsRootTrans;
        public RectTransform bottomCloudsRootTrans;
        public Text loadingText;
        public Text hintText;
        [SerializeField]
        private List<Text> dotList;
        public RectTransform magnifyingRootTrans;
        public RectTransform magnifyingBaseTrans;
        public Image mangnifyingImage;

        /// <summary>
        /// True while GatherClouds runs; DismissClouds waits on it so the exit never overlaps the
        /// entry.
        /// </summary>
        private bool loadingViewInProgress;

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Offsets each top cloud by (-500, +500) and each bottom cloud by (+500, -500) from its
        /// layout position; GatherClouds later moves them back by the opposite amount.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Clouds
            foreach (RectTransform trans in topCloudsRootTrans)
            {
                var origPos = trans.localPosition;
                trans.localPosition = new Vector3(origPos.x - 500, origPos.y + 500, origPos.z);
            }
            foreach (RectTransform trans in bottomCloudsRootTrans)
            {
                var origPos = trans.localPosition;
                trans.localPosition = new Vector3(origPos.x + 500, origPos.y - 500, origPos.z);
            }

            // Texts
            loadingText.color = new Color(loadingText.color.r, loadingText.color.g, loadingText.color.b, 0);
            hintText.color = new Color(hintText.color.r, hintText.color.g, hintText.color.b, 0);
            // Hidden by alpha only; the gather tweens later fade these back to alpha 1.
            mangnifyingImage.color = new Color(1, 1, 1, 0);
            foreach (var dot in dotList)
            {
                dot.color = new Color(dot.color.r, dot.color.g, dot.color.b, 0);
            }
        }

        private void Update()
        {
            // Spins the magnifier root at 128 degrees per second of real time, lowering z each
            // frame.
            magnifyingRootTrans.localEulerAngles = new Vector3(0, 0, magnifyingRootTrans.localEulerAngles.z - (Time.unscaledDeltaTime * 128));
            // Resets the base to a fixed world rotation every frame, so it keeps a -30 degree tilt
            // however its parents turn.
            magnifyingBaseTrans.eulerAngles = new Vector3(0, 0, -30);
        }

        #endregion

        #region GameView API

        /// <summary>
        /// Picks the hint before starting the gather, so the hint fades in with its final text.
        /// </summary>
        protected override void OnRegister()
        {
            base.OnRegister();

            SetLoadingHintText();
            StartCoroutine(GatherClouds());

            loadingCompleteSignal.AddListener(OnComplete);
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();

            loadingCompleteSignal.RemoveListener(OnComplete);
        }

        #endregion

        #region Events

        private void OnComplete()
        {
            StartCoroutine(DismissClouds());
        }

        #endregion

        #region Private

        /// <summary>
        /// Chooses one enabled hint at random; with no enabled hints, or if the pick is empty,
        /// hintText keeps the text it already had.
        /// </summary>
        private void SetLoadingHintText() {
            List<string> hintTexts = new List<string>();
            foreach (LoadingHintConfigData hintConfig in loadingHintConfigModel.GetAllConfigs()) {
                if (hintConfig.enabled) {
                    hintTexts.Add(hintConfig.text);
                }
            }
            if (hintTexts.Count <= 0) {
                return;
            }
            // Integer Random.Range excludes its upper bound, so every index from 0 to Count - 1
            // can be picked.
            string text = hintTexts[UnityEngine.Random.Range(0, hintTexts.Count)];
            if (!string.IsNullOrEmpty(text)) {
                hintText.text = text;
            }
        }

        /// <summary>
        /// The busy flag is set before the first yield, so a completion arriving in the same frame
        /// already sees the gather in progress.
        /// </summary>
        private IEnumerator GatherClouds()
        {
            loadingViewInProgress = true;
            
            // Waits one frame before tweening; the positions read below are the ones Awake set.
            yield return null;
            
            var magnifyingConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(1, 1, 1, 1)).setDelay(0.25f);
            Go.to(mangnifyingImage, 0.5f, magnifyingConfig);

            // Cloud top
            foreach (RectTransform child in topCloudsRootTrans)
            {
                var origPos = child.localPosition;
                // An absolute target that adds back the Awake offset, landing each cloud on its
                // layout position over 1 s.
                var config = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).localPosition(new Vector3(origPos.x + 500, origPos.y - 500, origPos.z), false);
                Go.to(child, 1f, config);
            }

            // Cloud bottom
            foreach (RectTransform child in bottomCloudsRootTrans)
            {
                var origPos = child.localPosition;
                var config = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).localPosition(new Vector3(origPos.x - 500, origPos.y + 500, origPos.z), false);
                Go.to(child, 1f, config);
            }

            // Loading text
            var textTweenConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(loadingText.color.r, loadingText.color.g, loadingText.color.b, 1.0f), false).setDelay(0.25f);
            // Like the hint and dots below, the loading text keeps its rgb and fades to alpha 1
            // over 0.5 s after a 0.25 s delay.
            Go.to(loadingText, 0.5f, textTweenConfig);

            var hintTweenConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(hintText.color.r, hintText.color.g, hintText.color.b, 1.0f), false).setDelay(0.25f);
            Go.to(hintText, 0.5f, hintTweenConfig);

            // Dots
            foreach (var dot in dotList)
            {
                var dotTweenConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(dot.color.r, dot.color.g, dot.color.b, 1), false).setDelay(0.25f);
                Go.to(dot, 0.5f, dotTweenConfig);
            }
            
            // Clears the flag after only 0.5 s of real time, while the 1 s cloud tweens may still
            // be running.
            var currentTime = 0f;
            while (currentTime < 0.5f)
            {
                currentTime += Time.unscaledDeltaTime;
                yield return null;
            }

            loadingViewInProgress = false;
        }

        /// <summary>
        /// Started by the completion signal; it proceeds only once the gather flag is clear, then
        /// holds another 0.5 s so the gathered screen stays visible briefly.
        /// </summary>
        private IEnumerator DismissClouds()
        {
            while (loadingViewInProgress)
            {
                yield return null;
            }

            // If completion arrives early, the outgoing tweens start roughly 1 s after the gather
            // began: one frame plus 0.5 s in GatherClouds, then these 0.5 s.
            var currentTime = 0f;
            while (currentTime < 0.5f)
            {
                currentTime += Time.unscaledDeltaTime;
                yield return null;
            }

            // Fades the magnifier out over 0.5 s with no delay.
            var magnifyingConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(1, 1, 1, 0));
            Go.to(mangnifyingImage, 0.5f, magnifyingConfig);

            // Cloud top
            foreach (RectTransform child in topCloudsRootTrans)
            {
                var origPos = child.localPosition;
                // Moves each top cloud back to the same (-500, +500) offset Awake used, and each
                // bottom cloud below to (+500, -500), over 1 s.
                var config = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).localPosition(new Vector3(origPos.x - 500, origPos.y + 500, origPos.z), false);
                Go.to(child, 1f, config);
            }

            // Cloud bottom
            foreach (RectTransform child in bottomCloudsRootTrans)
            {
                var origPos = child.localPosition;
                var config = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).localPosition(new Vector3(origPos.x + 500, origPos.y - 500, origPos.z), false);
                Go.to(child, 1f, config);
            }

            // Loading text
            var textTweenConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(loadingText.color.r, loadingText.color.g, loadingText.color.b, 0), false);
            Go.to(loadingText, 0.5f, textTweenConfig);

            var hintTweenConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(hintText.color.r, hintText.color.g, hintText.color.b, 0), false);
            Go.to(hintText, 0.5f, hintTweenConfig);

            // Dots
            foreach (var dot in dotList)
            {
                var dotTweenConfig = new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", new Color(dot.color.r, dot.color.g, dot.color.b, 0), false);
                Go.to(dot, 0.5f, dotTweenConfig);
            }
            
            currentTime = 0f;
            // Waits out the full 1 s cloud tween before destroying the view.
            while (currentTime < 1.0f)
            {
                currentTime += Time.unscaledDeltaTime;
                yield return null;
            }

            // Destroys the whole loading screen, so one view serves one loading pass.
            Destroy(this.gameObject);
        }

        #endregion
    }
}
