/*
 * Shows the popup that appears while daily tasks are on cooldown: a countdown to new tasks and an
 * optional rewarded video to skip the wait. Opening and closing follow the same freeze-time,
 * tween-from-button pattern as the active popup. OnRegister picks either video mode (clapper
 * visible) or plain OK mode, and VideoClick and Update use the clapper's active state as that mode
 * flag. VideoClick caches a reward keyed DailyTasksReward and requests an ad, and RewardedAdClosed
 * closes the popup when that reward succeeds. OnDestroy restores time, reactivates the button or
 * shows an interstitial, and asks the button to show its popup again if it is no longer disabled.
 */
namespace TabTale.CityBuilders {
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.SceneManagement;
	
	using TabTale.Analytics;
	using TabTale.Publishing;
	
	public class DailyTasksPopupDisabled : GameView, IBackButtonListener {
		/// <summary>
		/// VideoClick stamps this key on the cached reward, and RewardedAdClosed checks it, so only
		/// this popup's ad reward counts.
		/// </summary>
		private const string dailyTasksRewardKey = "DailyTasksReward";
		private const string readyPrefix = "New tasks in ";
		/// <summary>
		/// This label replaces the video button's text when no ad is offered, and the button then
		/// just closes the popup.
		/// </summary>
		private const string noAdsText = "         OK";
		private const string finishText = "GET NEW TASKS NOW";
		
		[SerializeField] private Image fade;
		[SerializeField] private RectTransform background;
		[SerializeField] private RectTransform closeButton;
		[SerializeField] private RectTransform videoButton;
		
		[SerializeField] private Text readyText;
		[SerializeField] private Text buttonText;
		[SerializeField] private Image clapperImage;
		
		/// <summary>
		/// The caller sets this field. Update skips work while it is null, but OnDestroy
		/// dereferences it directly, so it must be assigned before the popup is destroyed.
		/// </summary>
		[HideInInspector] public DailyTasksButton dailyTasksButton;
		
		private Color originalFadeColor;
		
		private bool isBeingDestroyed;
		
		private bool wasRewardSuccessful;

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


		protected override void Awake() {
			base.Awake();
			
			background.transform.localScale = Vector3.zero;
			
			originalFadeColor = fade.color;
			fade.color = Color.clear;
			
			Time.timeScale = 0f;
		}

		protected override void Start() {
			base.Start();
			
			background.transform.position = CityViewController.Instance.dailyTasksButton.transform.position;
			background.transform.localPosition = new Vector3(background.transform.localPosition.x, background.transform.localPosition.y, 0f);
			
			GoTweenConfig goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.localPosition(Vector3.zero, false)
					.scale(Vector3.one, false)
					.setDelay(0.05f);
			Go.to(background.transform, 0.25f, goTweenConfig);
					
			goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.colorProp("color", originalFadeColor, false)
					.setDelay(0.05f);
			Go.to(fade, 0.25f, goTweenConfig);
			
			PlaySound("UI/popup_open");
		}

		/// <summary>
		/// The countdown shows hours and minutes while the TimeSpan Hours component is above 0, for
		/// example 1h05m30s becomes "New tasks in 01h:05m". Otherwise it shows minutes and seconds,
		/// for example "04m:09s". Whole days are not included in the text.
		/// </summary>
		private void Update() {
			if (dailyTasksButton != null) {
				System.TimeSpan timeRemaining = dailyTasksButton.GetDisabledTimeRemaining();
				
				if (timeRemaining.Hours > 0) {
					readyText.text = readyPrefix + string.Format("{0:D2}h:{1:D2}m", timeRemaining.Hours, timeRemaining.Minutes);
				} else {
					readyText.text = readyPrefix + string.Format("{0:D2}m:{1:D2}s", timeRemaining.Minutes, timeRemaining.Seconds);
				}
				
				// At or below zero remaining time the popup closes. The guard in Close turns the
				// repeated calls from later frames into no-ops.
				if (timeRemaining.TotalSeconds <= 0d) {
					Close();
				} else if (clapperImage.gameObject.activeSelf) {
					buttonText.text = finishText;
				}
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			
			Time.timeScale = 1f;
			
			if (wasRewardSuccessful) {
				dailyTasksButton.Reactivate();
			} else {
				interstitialManager.ShowInterstitial();
			}
			
			// If the reward or the timer has cleared the button's disabled state, the button is
			// asked to show its popup again.
			if (!dailyTasksButton.isDisabled) {
				dailyTasksButton.ShowPopup();
			}
		}

		
		protected override void OnRegister() {
			base.OnRegister();
			
			// OK mode is used on iOS, or when real ads are in use and none is ready. Hiding the
			// clapper is what VideoClick and Update later check.
			if (Application.platform == RuntimePlatform.IPhonePlayer || (!GlobalObject.fakeRewardedAds && !rewardedAds.IsAdReady())) {
				buttonText.text = noAdsText;
				clapperImage.gameObject.SetActive(false);
			} else {
				buttonText.text = string.Empty;
			}
			
			readyText.text = string.Empty;
			
			SubscribeToBackButtonEvent();
			// The ad-closed listener is paired with its removal in OnUnRegister.
			rewardedAdClosedSignal.AddListener(RewardedAdClosed);
		}

		protected override void OnUnRegister() {
			base.OnUnRegister();
			
			UnSubscribeFromBackButtonEvent();
			rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
		}

		public void SubscribeToBackButtonEvent() {
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
		}

		public void UnSubscribeFromBackButtonEvent() {
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
		}

		public bool HandleBackButtonPress() {
			Close();
			return true;
		}
		
		private void Close() {
			if (isBeingDestroyed) {
				return;
			}
			
			isBeingDestroyed = true;
			
			Vector3 worldPosition = CityViewController.Instance.dailyTasksButton.transform.position;
			
			GoTweenConfig goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.position(new Vector3(worldPosition.x, worldPosition.y, transform.position.z), false)
					.scale(Vector3.zero, false)
					.setDelay(0.175f);
			Go.to(background.transform, 0.25f, goTweenConfig).setOnCompleteHandler((obj) => {
				Destroy(gameObject);
			});
			
			goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.colorProp("color", Color.clear, false)
					.setDelay(0.175f);
			Go.to(fade, 0.25f, goTweenConfig);
		}
		
		/// <summary>
		/// In OK mode this just closes the popup. In video mode the reward value is the remaining
		/// cooldown in whole seconds, for example 1h30m gives 5400.
		/// </summary>
		public void VideoClick() {
			if (isBeingDestroyed) {
				return;
			}
			
			PunchButton(videoButton);
			PlaySound("UI/generic_button_click");
			
			if (!clapperImage.gameObject.activeSelf) {
				Close();
				return;
			}
			
			System.TimeSpan timeRemaining = dailyTasksButton.GetDisabledTimeRemaining();
			GameElementData data = new GameElementData(GameElementType.Item, dailyTasksRewardKey, Mathf.RoundToInt((float)timeRemaining.TotalSeconds));
			
			// The reward is cached globally before the request, so that RewardedAdClosed can read
			// its key and value when the ad ends.
			GlobalObject.lastCachedReward = data;

			if (GlobalObject.fakeRewardedAds) {
				GlobalObject.ShowFakeRewardedAd(data);
			} else {
				requestRewardedAdsSignal.Dispatch(data);
			}
			
			analytics.LogEvent("RV_Watch_DailyTasks", "DailyTasks_Amount", data.value.ToString());
		}
		
		public void CloseClick() {
			if (isBeingDestroyed) {
				return;
			}
			
			PunchButton(closeButton);
			PlaySound("UI/generic_button_click");
			Close();
		}
		
		/// <summary>
		/// The signal fires for any rewarded ad. A failed ad, or one with another key, leaves the
		/// popup open and changes nothing.
		/// </summary>
		private void RewardedAdClosed(bool success) {
			GameElementData data = GlobalObject.lastCachedReward;

			if (success && data.key == dailyTasksRewardKey) {
				wasRewardSuccessful = true;
				Close();
				analytics.LogEvent("RV_Unlock_DailyTasks", "Amount_Unlocks", data.value.ToString());
			}
		}
		
		private void PunchButton(Transform t) {
			if (Go.tweensWithTarget(t, false).Count == 0) { 
				GoTweenConfig goTweenConfig = new GoTweenConfig()
						.setEaseType(GoEaseType.Punch)
						.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
						.scale(new Vector3(0.15f, 0.15f, 0.15f), true)
						.setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, goTweenConfig);
			}
		}
		
		private void PlaySound(string path) {
			System.Collections.Generic.List<string> soundPaths = new System.Collections.Generic.List<string>();
			soundPaths.Add(path);
			soundManager.PlaySound(soundPaths, SoundLayer.Main, false);
		}
	}
}
