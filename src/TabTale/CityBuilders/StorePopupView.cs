/*
 * Shows a store popup prefab on the PopupCanvas and runs its open and close animations while the
 * game is paused. Static Show methods pick a prefab and go through CreateStore. Start waits for
 * the happiness meter, sets Time.timeScale to zero and tweens the popup in with
 * time-scale-independent tweens. Close, reached from the close button, back button, a finished
 * purchase or a successful rewarded ad, tweens it out once and destroys it, and OnDestroy restores
 * time scale and may open the full store or an interstitial.
 */
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.command.impl;
using strange.extensions.mediation.impl;
using strange.extensions.context.api;
using System.Collections.Generic;
using TabTale;
using TabTale.Plugins;
using TabTale.Analytics;
using System.Collections;

namespace TabTale.CityBuilders
{
	public class StorePopupView : GameView, IBackButtonListener
	{
		[Inject]
		public IBackButtonService backButtonService { get; set; }

		[Inject]
		public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }

		[Inject]
		public SoundManager soundManager { get; set; }

		[Inject]
		public IBillingService billingService { get; set; }

		[Inject]
		public InterstitialManager interstitialManager { get; set; }

		[Inject]
		public IAnalyticsService analytics { get; set; }

		[Inject]
		public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

		private static StorePopupView instance;
		/// <summary>
		/// True while a popup of this class is alive; cleared in OnDestroy.
		/// </summary>
		public static bool IsShown { get { return instance != null; } }

		/// <summary>
		/// Set only through ShowRemoveAds; OnDestroy then tries an interstitial.
		/// </summary>
		private bool shouldShowAdOnClose;
		/// <summary>
		/// Once set, Close and every click handler return early, so the close tweens and Destroy
		/// are scheduled only once.
		/// </summary>
		private bool isBeingDestroyed;
		/// <summary>
		/// Set by FullStoreClick; OnDestroy then opens the full store and skips the interstitial.
		/// </summary>
		private bool showFullStoreOnDestroy;

		public Image fade;
		public RectTransform background;
		public RectTransform storeButton;
		public RectTransform closeButton;

		private Color originalFadeColor;

		public static StorePopupView ShowStore()
		{
			return StorePopupView.CreateStore("Prefabs/Store/StorePopupView");
		}

		public static StorePopupView ShowResourcesStore()
		{
			return StorePopupView.CreateStore("Prefabs/Store/StorePopupViewResources");
		}

		public static StorePopupView ShowDecorationStore()
		{
			return StorePopupView.CreateStore("Prefabs/Store/StorePopupViewDecorationKit");
		}

		public static StorePopupView ShowGetMoreLandStore()
		{
			return StorePopupView.CreateStore("Prefabs/Store/StorePopupViewGetMoreLand");
		}

		public static StorePopupView ShowRemoveAds(bool showAdOnClose = false)
		{
			return StorePopupView.CreateStore("Prefabs/Store/StorePopupViewRemoveAds", showAdOnClose);
		}

		private static StorePopupView CreateStore(string prefab, bool showAdOnClose = false)
		{
			// An active tutorial hand is hidden before the popup appears and is not reactivated
			// here.
			var tutorialHand = FindObjectOfType<TutorialHand>();
			if (tutorialHand != null && tutorialHand.gameObject.activeSelf)
			{
				tutorialHand.gameObject.SetActive(false);
			}

			var go = Instantiate(Resources.Load<GameObject>(prefab));
			go.transform.SetParent(GameObject.Find("PopupCanvas").transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			var storePopup = go.GetComponent<StorePopupView>();
			// Assigned after Instantiate, which is enough because it is read only in OnDestroy.
			storePopup.shouldShowAdOnClose = showAdOnClose;

			// On iPhone, buttons are found by name and hidden, and BuyFullVersion moves up 35
			// units; GameObject.Find searches the whole scene, not only this popup.
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (prefab == "Prefabs/Store/StorePopupView")
				{
					GameObject.Find("NoAds").SetActive(false);
				}
				else if (prefab == "Prefabs/Store/StorePopupViewRemoveAds")
				{
					GameObject.Find("RemoveAdsForever").SetActive(false);
					GameObject.Find("BuyFullVersion").transform.localPosition += new Vector3(0, 35, 0);
				}
			}

			return storePopup;
		}

		protected override void Awake()
		{
			base.Awake();

			instance = this;

			// Zero scale and a clear fade, with the authored fade color kept as the tween target,
			// keep the popup invisible until DelayedStartRoutine animates it in.
			background.transform.localScale = Vector3.zero;
			originalFadeColor = fade.color;
			fade.color = Color.clear;
		}

		protected override void Start()
		{
			base.Start();

			StartCoroutine(DelayedStartRoutine());
		}

		private IEnumerator DelayedStartRoutine()
		{
			// When a city controller exists, opening waits frame by frame until the happiness
			// meter is active in the hierarchy; without one it opens at once.
			if (CityViewController.Instance != null)
			{
				while (!CityViewController.Instance.rewardButtonView.happinessMeterObj.activeInHierarchy)
				{
					yield return null;
				}
			}

			// With the game paused, every tween on this popup must use TimeScaleIndependentUpdate
			// or it would not advance.
			Time.timeScale = 0;

			GoTweenConfig config = new GoTweenConfig()
				.setEaseType(GoEaseType.QuadInOut)
				.scale(Vector3.one, false)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay(0.05f);
			Go.to(background.transform, 0.2f, config);

			config = new GoTweenConfig()
				.setEaseType(GoEaseType.QuadInOut)
				.colorProp("color", originalFadeColor, false)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay(0.05f);
			Go.to(fade, 0.2f, config);

			PlaySound("UI/popup_open");
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Clears the static only if it still refers to this popup, so a newer popup is not
			// reported as gone.
			if (instance == this)
			{
				instance = null;
			}
			// Time scale goes back to 1 here; a full store opened just below pauses again in its
			// own Start after its wait.
			Time.timeScale = 1;

			// The full store request takes precedence: when both flags are set, no interstitial is
			// tried.
			if (showFullStoreOnDestroy)
			{
				ShowStore();
			}
			else if (shouldShowAdOnClose)
			{
				// The impression is logged only when ShowInterstitial returns true.
				if (interstitialManager.ShowInterstitial())
				{
					analytics.LogEvent("Ad_Sponsor_Button_Inter_Impression", "Impression", string.Empty);
				}
			}
		}

		protected override void OnRegister()
		{
			base.OnRegister();

			SubscribeToBackButtonEvent();

			iapPurchaseDoneSignal.AddListener(HandleOnPurchasedEvent);

			rewardedAdClosedSignal.AddListener(RewardedAdClosed);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			UnSubscribeFromBackButtonEvent();

			iapPurchaseDoneSignal.RemoveListener(HandleOnPurchasedEvent);

			rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
		}

		public void SubscribeToBackButtonEvent()
		{
			// Registers on the IBackButtonService component of the root game object rather than
			// through the injected backButtonService.
			var strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
		}

		public void UnSubscribeFromBackButtonEvent()
		{
			var strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
		}

		public bool HandleBackButtonPress()
		{
			// Reports the press as handled even when a close is already in progress.
			Close();

			return true;
		}

		private void Close()
		{
			if (isBeingDestroyed)
				return;

			isBeingDestroyed = true;

			// Both close tweens wait 0.175 seconds and then run for 0.2 seconds; the object is
			// destroyed in the scale tween's completion handler, which leads to OnDestroy.
			GoTweenConfig config = new GoTweenConfig()
				.setEaseType(GoEaseType.QuadInOut)
				.scale(Vector3.zero, false)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay(0.175f);
			Go.to(background.transform, 0.2f, config).setOnCompleteHandler((obj) =>
				{
					Destroy(gameObject);
				});

			config = new GoTweenConfig()
				.setEaseType(GoEaseType.QuadInOut)
				.colorProp("color", Color.clear, false)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay(0.175f);
			Go.to(fade, 0.2f, config);
		}

		public void StoreButtonClick(StoreButtonView storeButtonView)
		{
			if (isBeingDestroyed)
				return;

			// Gives tap feedback only; the popup stays open.
			PunchButton(storeButtonView.transform);
			PlaySound("UI/generic_button_click");
		}

		public void FullStoreClick()
		{
			if (isBeingDestroyed)
				return;

			showFullStoreOnDestroy = true;
			PunchButton(storeButton);
			PlaySound("UI/generic_button_click");
			Close();
		}

		public void CloseClick()
		{
			if (isBeingDestroyed)
				return;

			analytics.LogEvent("Store", "Clicks", "Close");
			PunchButton(closeButton);
			PlaySound("UI/generic_button_click");
			Close();
		}

		private void PunchButton(Transform t)
		{
			// Skips the punch while any tween already targets the transform, so rapid taps do not
			// stack scale changes.
			if (Go.tweensWithTarget(t, false).Count == 0)
			{
				GoTweenConfig punchBtnConfig = new GoTweenConfig()
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.setEaseType(GoEaseType.Punch)
					.scale(new Vector3(0.15f, 0.15f, 0.15f), true)
					.setIterations(1, GoLoopType.PingPong);

				Go.to(t, 0.5f, punchBtnConfig);
			}
		}

		private void PlaySound(string path)
		{
			List<string> sounds = new List<string>();
			sounds.Add(path);
			soundManager.PlaySound(sounds, SoundLayer.Main);
		}

		private void HandleOnPurchasedEvent(PurchaseIAPResult result)
		{
			// Any completed purchase closes the popup; the result is not inspected.
			Close();
		}

		private void RewardedAdClosed(bool success)
		{
			// Only a successful rewarded ad closes the store.
			if (success)
			{
				Close();
			}
		}
	}
}
