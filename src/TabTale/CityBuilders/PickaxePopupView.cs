/*
 * Shows a modal popup offering pickaxes for watching a rewarded video. While the popup exists, the
 * game is paused through Time.timeScale, so all its tweens run on unscaled time, and destroying it
 * restores a time scale of 1. The video button caches the reward in GlobalObject and either
 * requests an ad or shows a fake one. The popup closes when a rewarded ad reports success for that
 * Destroy reward, or through the close button or back button, and every path goes through Close's
 * one-shot guard.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
    public class PickaxePopupView : GameView, IBackButtonListener
    {
        #region Inject

        [Inject]
        public IBackButtonService backButtonService { get; set; }

        [Inject]
        public SoundManager soundManager { get; set; }

        [Inject]
        public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }

        [Inject]
        public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }

        [Inject]
        public MaterialConfigModel materialConfigModel { get; set; }

        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

        #endregion

        #region SerializeField

        public Image fade;
        public RectTransform background;
        public RectTransform closeButton;
        public RectTransform videoButton;

        [SerializeField]
        private Text amountText;
        [SerializeField]
        private Text freeText;

        #endregion

        /// <summary>
        /// The fade colour from the prefab, saved in Awake so Start can tween the cleared fade back
        /// to it.
        /// </summary>
        private Color originalFadeColor;
        /// <summary>
        /// Set by the first Close; after that, clicks, back presses and ad results do nothing.
        /// </summary>
        private bool isBeingDestroyed;

        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();
        
            // The background starts at zero scale and the fade fully clear, ready for the opening
            // tweens in Start.
            background.transform.localScale = Vector3.zero;
            originalFadeColor = fade.color;
            fade.color = Color.clear;

            // Pauses gameplay while the popup is open; OnDestroy sets the scale back to 1.
            Time.timeScale = 0.0f;
        }

        protected override void Start()
        {
            base.Start();

            // Unscaled updates let these tweens run despite the zero time scale: the background
            // scales to 1 and the fade returns to its colour over 0.2 s after a 0.05 s delay.
            var tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).scale(Vector3.one).setDelay(0.05f);
            Go.to(background.transform, 0.2f, tweenConfig);

            tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", originalFadeColor).setDelay(0.05f);
            Go.to(fade, 0.2f, tweenConfig);
            
            PlaySound("UI/popup_open");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Time.timeScale = 1.0f;
        }

        #endregion

        #region GameView API

        protected override void OnRegister()
        {
            base.OnRegister();

            // Falls back to 5 when no material config was injected; VideoClick computes the same
            // amount for the reward it requests.
            var amount = 5;
            if (materialConfigModel != null)
            {
                var material = materialConfigModel.GetMaterialConfig(GroundElementType.Destroy.ToString());
                amount = material.reward;
            }
            amountText.text = "+" + amount;

            // Subscribes on registration and unsubscribes in OnUnRegister, so back presses reach
            // this popup only while it is registered.
            SubscribeToBackButtonEvent();
            rewardedAdClosedSignal.AddListener(RewardedAdClosed);
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();

            UnSubscribeFromBackButtonEvent();
            rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
        }

        #endregion

        #region IBackButtonListener API

        public void SubscribeToBackButtonEvent()
        {
            // Resolves the back-button service from the StrangeRoot's GameRoot component.
            var strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
            strangeRoot.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
        }

        public void UnSubscribeFromBackButtonEvent()
        {
            var strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
            strangeRoot.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
        }

        /// <summary>
        /// Returning true reports the press as handled.
        /// </summary>
        public bool HandleBackButtonPress()
        {
            Close();

            return true;
        }

        #endregion

        #region Private API

        /// <summary>
        /// Runs once: it shrinks the background and clears the fade over 0.2 s after a 0.175 s
        /// delay, then destroys the popup when the scale tween completes, which in turn restores
        /// Time.timeScale.
        /// </summary>
        private void Close()
        {
            if (isBeingDestroyed)
            {
                return;
            }
            isBeingDestroyed = true;

            var tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).scale(Vector3.zero).setDelay(0.175f);
            Go.to(background.transform, 0.2f, tweenConfig).setOnCompleteHandler((obj) =>
            {
                Destroy(this.gameObject);
            });

            tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", Color.clear).setDelay(0.175f);
            Go.to(fade, 0.2f, tweenConfig);
        }

        #endregion

        #region Events

        public void VideoClick()
        {
            if (isBeingDestroyed)
            {
                return;
            }

            PunchButton(videoButton);
            PlaySound("UI/generic_button_click");

            // Logs the rewarded-video request for the Destroy tool before the ad is shown.
            Analytics.IAnalyticsServiceExtensions.LogEvent(analytics, "RV_Watch_Tool", "Tool", GroundElementType.Destroy.ToString());

            var amount = 5;
            if (materialConfigModel != null)
            {
                var material = materialConfigModel.GetMaterialConfig(GroundElementType.Destroy.ToString());
                amount = material.reward;
            }
            var data = new GameElementData(GameElementType.Item, GroundElementType.Destroy.ToString(), amount);
            // Cached so RewardedAdClosed can tell whether the closing ad paid out this reward.
            GlobalObject.lastCachedReward = data;

            // With fake rewarded ads, the reward goes through GlobalObject directly; otherwise the
            // request signal is dispatched.
            if (GlobalObject.fakeRewardedAds)
            {
                GlobalObject.ShowFakeRewardedAd(data);
            }

            else
            {
                requestRewardedAdsSignal.Dispatch(data);
            }
        }

        public void CloseClick()
        {
            if (isBeingDestroyed)
            {
                return;
            }

            PunchButton(closeButton);
            PlaySound("UI/generic_button_click");
            Close();
        }

        /// <summary>
        /// Closes only after a successful ad whose cached reward key is the Destroy element; failed
        /// or unrelated ads leave the popup open.
        /// </summary>
        private void RewardedAdClosed(bool success)
        {
            var data = GlobalObject.lastCachedReward;

            if (success && data.key == GroundElementType.Destroy.ToString())
            {
                Close();
            }
        }

        /// <summary>
        /// Skips the punch when the button already has a tween, so rapid clicks do not stack
        /// punches; otherwise it plays an elastic punch of relative scale 0.15 over 0.5 s.
        /// </summary>
        private void PunchButton(Transform t)
        {
            if (Go.tweensWithTarget(t, false).Count == 0)
            {
                var tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.ElasticPunch).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).scale(new Vector3(0.15f, 0.15f, 0.15f), true).setIterations(1, GoLoopType.PingPong);
                Go.to(t, 0.5f, tweenConfig);
            }
        }

        private void PlaySound(string path)
        {
            var sounds = new List<string>();
            sounds.Add(path);
            soundManager.PlaySound(sounds, SoundLayer.Main, false);
        }

        #endregion
    }
}
