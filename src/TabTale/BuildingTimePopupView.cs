/*
 * Shows a popup with the time left on a tile's queued build and lets the player watch a rewarded
 * video to cut that time by a configured amount. Awake freezes the game with Time.timeScale = 0.
 * Because of that, every tween here runs time-scale independent and the countdown in Update uses
 * unscaled time. OnRegister reads the reward length and decides whether a video is offered, the
 * tileView setter seeds the countdown, and Update then rewrites both labels each frame. A
 * successful video, the back button, the close button or the countdown reaching zero all lead to
 * Close. OnDestroy then writes the leftover time back to the tile and restores the time scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;
using TabTale.Publishing;
using TabTale.Analytics;


namespace TabTale
{
    namespace CityBuilders
    {
        public class BuildingTimePopupView : GameView, IBackButtonListener
        {
            #region Public Variables
            [Inject]
            public GeneralParameterConfigModel generalParameterConfigModel { get; set; }


            [Inject]
            public IBackButtonService backButtonService { get; set; }


            [Inject]
            public SoundManager soundManager { get; set; }

            [Inject]
            public InterstitialManager interstitialManager { get; set; }

            [Inject]
            public RewardTimeStateModel rewardTimeStateModel { get; set; }

            [Inject]
            public IRewardedAds rewardedAds { get; set; }

            [Inject]
            public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }

            [Inject]
            public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }

            [Inject]
            public IAnalyticsService analytics { get; set; }

            /// <summary>
            /// Setting the tile also seeds remainingTime from its queuedSecondsLeft; until this is
            /// set, remainingTime stays zero and Update draws nothing.
            /// </summary>
            public TileView tileView
            {
                get { return _tileView; }
                set { _tileView = value; remainingTime = TimeSpan.FromSeconds(tileView.queuedSecondsLeft); }
            }

            #endregion

            #region Private Variables
            [SerializeField] private Image fade;
            [SerializeField] private RectTransform background;
            [SerializeField] private RectTransform closeButton, videoButton;
            [SerializeField] private Text readyText, buttonText;
            [SerializeField] private Image clapperImage;

            private const string buildingTimeRewardKey = "BuildingTimeReward";
            private const string readyPrefix = "Ready in ";
            private const string noAdsText = "         OK";
            private const string finishText = "  FINISH NOW";

            private Color originalFadeColor;
            /// <summary>
            /// Set by the first Close call. Every click handler and Close itself return early once
            /// it is true, so the exit tweens and the Destroy are started only once.
            /// </summary>
            private bool isBeingDestroyed;
            /// <summary>
            /// Set only when a matching rewarded video reports success; OnDestroy uses it to choose
            /// between subtracting the reward and showing an interstitial.
            /// </summary>
            private bool wasRewardSuccessful;
            /// <summary>
            /// rewardedTime is the configured skip length and remainingTime counts down from the
            /// tile's queued seconds; Update treats a zero value in either as not ready yet.
            /// </summary>
            private TimeSpan rewardedTime, remainingTime;

            private TileView _tileView;
            #endregion






            #region IBackButton Implementation
            /// <summary>
            /// Looks the back button service up from the root game object rather than using the
            /// injected property; OnRegister and OnUnRegister pair this with
            /// UnSubscribeFromBackButtonEvent.
            /// </summary>
            public void SubscribeToBackButtonEvent()
            {
                var strangeRoot = GameApplication.Instance.ModuleContainer.Get<TabTale.StrangeRoot>();
                var back = strangeRoot.GameRoot.GetComponent<TabTale.CityBuilders.IBackButtonService>();
                back.AddListener(this);
            }



            public void UnSubscribeFromBackButtonEvent()
            {
                var strangeRoot = GameApplication.Instance.ModuleContainer.Get<TabTale.StrangeRoot>();
                var back = strangeRoot.GameRoot.GetComponent<TabTale.CityBuilders.IBackButtonService>();
                back.RemoveListener(this);
            }


            public bool HandleBackButtonPress()
            {
                // Back closes the popup like the close button and reports the press as handled.
                Close();
                return true;
            }
            #endregion


            void Close()
            {
                if (isBeingDestroyed)
                    return;

                isBeingDestroyed = true;

                // Shrinks the panel to nothing over 0.2 s after a 0.175 s delay. The GameObject is
                // destroyed only when this scale tween completes, which in turn runs OnDestroy.
                GoTweenConfig config = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                    .scale(Vector3.zero).setDelay(0.175f);
                Go.to(background.transform, 0.2f, config).setOnCompleteHandler(w => { Destroy(gameObject); });

                // The backdrop fades to transparent on the same timing, so both tweens finish
                // together.
                config = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", Color.clear).setDelay(0.175f);
                Go.to(fade, 0.2f, config);
            }

            public void VideoClick()
            {
                if (isBeingDestroyed)
                    return;

                PunchButton(videoButton);
                PlaySound("UI/generic_button_click");
                // A hidden clapper means OnRegister found no video to offer, so the button acts as
                // a plain OK and just closes.
                if (!clapperImage.gameObject.activeSelf)
                    Close();
                else
                {
                    // The reward amount is the skip length in whole seconds, e.g. a 3600 s
                    // rewardedTime gives a value of 3600. It is stored on GlobalObject so
                    // RewardedAdClosed can read it back after the ad.
                    var cachedReward = new GameElementData(GameElementType.Item, buildingTimeRewardKey, Mathf.RoundToInt((float)rewardedTime.TotalSeconds));
                    GlobalObject.lastCachedReward = cachedReward;

                    if (GlobalObject.fakeRewardedAds)
                        GlobalObject.ShowFakeRewardedAd(cachedReward);
                    else
                        requestRewardedAdsSignal.Dispatch(cachedReward);
                  
                    analytics.LogEvent("RV_Watch_BuildingTime", "BuildingTime_Amount", "" + cachedReward.value);
                }

            }

            public void CloseClick()
            {
                if (isBeingDestroyed)
                    return;

                PunchButton(closeButton);
                PlaySound("UI/generic_button_click");
                Close();
            }

            private void RewardedAdClosed(bool success)
            {
                // lastCachedReward is shared by every rewarded-ad caller, so the key check keeps a
                // reward meant for something else from closing this popup. A failed or cancelled
                // video leaves the popup open.
                var cachedReward = GlobalObject.lastCachedReward;
                if (success && cachedReward.key == buildingTimeRewardKey)
                {
                    wasRewardSuccessful = true;
                    Close();
                    analytics.LogEvent("RV_Unlock_BuildingTime", "Amount_Unlocks", "" + cachedReward.value);
                }
            }

            protected override void Awake()
            {
                base.Awake();
                background.transform.localScale = Vector3.zero;
                originalFadeColor = fade.color;
                fade.color = Color.clear;
                // This pause is why every tween in this class uses TimeScaleIndependentUpdate and
                // Update counts with unscaled time; OnDestroy sets the scale back to 1.
                Time.timeScale = 0;
            }

            protected override void Start()
            {
                base.Start();
                // Grows the panel from the zero scale set in Awake and fades the backdrop back to
                // its authored colour, both over 0.2 s after a 0.05 s delay.
                GoTweenConfig config = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                    .scale(Vector3.one).setDelay(0.05f);
                Go.to(background.transform, 0.2f, config);

                config = new GoTweenConfig().setEaseType(GoEaseType.QuadInOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).colorProp("color", originalFadeColor).setDelay(0.05f);
                Go.to(fade, 0.2f, config);

                PlaySound("UI/popup_open");
            }

            private void Update()
            {
                // Nothing is drawn until OnRegister has set rewardedTime and the tileView setter
                // has set remainingTime.
                if (rewardedTime != default(TimeSpan))
                {
                    if (remainingTime != default(TimeSpan))
                    {
                        remainingTime = TimeSpan.FromSeconds(remainingTime.TotalSeconds - Time.unscaledDeltaTime);

                        // Uses the TimeSpan Hours, Minutes and Seconds components: 5400 s left
                        // shows "Ready in 01h:30m" and 1800 s shows "Ready in 30m:00s".
                        if (remainingTime.Hours > 0)
                        {
                            readyText.text = readyPrefix + string.Format("{0:D2}h:{1:D2}m", remainingTime.Hours, remainingTime.Minutes);
                        }
                        else
                        {
                            readyText.text = readyPrefix + string.Format("{0:D2}m:{1:D2}s", remainingTime.Minutes, remainingTime.Seconds);
                        }

                        // When the count reaches zero the popup closes by itself. Later frames
                        // keep decrementing, but Close returns early.
                        if (remainingTime.TotalSeconds <= 0)
                        {
                            Close();
                        }
                        else if (clapperImage.gameObject.activeSelf)
                        {
                            // While more time is left than a video would skip, the button offers
                            // the skip length: 3600 s gives "SKIP 1HOUR" and 1800 s gives "SKIP
                            // 30MINUTES". Otherwise one video would finish the build, so it reads
                            // FINISH NOW.
                            if (remainingTime.TotalSeconds > rewardedTime.TotalSeconds)
                            {
                                if (rewardedTime.Hours > 0)
                                {
                                    buttonText.text = "SKIP " + rewardedTime.Hours + "HOUR" + (rewardedTime.Hours > 1 ? "S" : string.Empty);
                                }
                                else
                                {
                                    buttonText.text = "SKIP " + rewardedTime.Minutes + "MINUTE" + (rewardedTime.Minutes > 1 ? "S" : string.Empty);
                                }
                            }
                            else
                            {
                                buttonText.text = finishText;
                            }
                        }
                    }
                }
            }

            protected override void OnDestroy()
            {
                base.OnDestroy();
                Time.timeScale = 1;

                // With a successful video the reward is subtracted, e.g. 5400 s left minus 3600 s
                // leaves 1800 s; a reward larger than the time left stores a value below zero.
                // Without one, the full remaining time is written back and an interstitial is
                // shown.
                if (wasRewardSuccessful)
                {
                    tileView.queuedSecondsLeft = (float)(remainingTime.TotalSeconds - rewardedTime.TotalSeconds);
                }
                else
                {
                    tileView.queuedSecondsLeft = (float)remainingTime.TotalSeconds;                    
                    interstitialManager.ShowInterstitial();
                }
            }

            protected override void OnRegister()
            {
                base.OnRegister();
                // Reads the skip length from config, defaulting to 3600 seconds.
                rewardedTime = TimeSpan.FromSeconds(generalParameterConfigModel.GetFloat("BuildTimeReward", 60 * 60));
                // No video is offered on iPhone, or when real ads are in use and none is ready. In
                // that case the button shows OK and the clapper is hidden, a state that VideoClick
                // and Update both check.
                if (Application.platform == RuntimePlatform.IPhonePlayer || (!GlobalObject.fakeRewardedAds && !rewardedAds.IsAdReady()))
                {
                    buttonText.text = noAdsText;
                    clapperImage.gameObject.SetActive(false);
                }
                else
                {
                    buttonText.text = string.Empty;
                }
                readyText.text = string.Empty;

                SubscribeToBackButtonEvent();
                // Removed again in OnUnRegister, so the popup stops reacting to ad results once
                // unregistered.
                rewardedAdClosedSignal.AddListener(RewardedAdClosed);
            }

            protected override void OnUnRegister()
            {
                base.OnUnRegister();
                UnSubscribeFromBackButtonEvent();
                rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
            }

            private void PunchButton(Transform t)
            {
                // Skips the punch while the button already has a tween, so rapid taps don't stack
                // scale punches. The punch adds 0.15 relative scale and ping-pongs once over 0.5
                // s.
                if (Go.tweensWithTarget(t, false).Count == 0)
                {
                    GoTweenConfig config = new GoTweenConfig().setEaseType(GoEaseType.Punch).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                        .scale(new Vector3(0.15f, 0.15f, 0.15f), true).setIterations(1, GoLoopType.PingPong);

                    Go.to(t, 0.5f, config);
                }
            }

            private void PlaySound(string path)
            {
                    // soundManager takes a list of paths, so the single path is wrapped in one.
                    List<string> sounds = new List<string>()
                    {
                        path
                    };
                    soundManager.PlaySound(sounds, SoundLayer.Main);
            }
        }
    }
}
