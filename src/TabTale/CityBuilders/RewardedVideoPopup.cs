/*
 * A popup that requests a rewarded ad and closes once a result arrives. Show loads the prefab from
 * Resources, puts it under "Canvas" and calls ShowAd. ShowAd dispatches the request if an ad is
 * ready and otherwise switches to the no-video message. Awake shows the loading message first.
 * While registered, the popup listens to the back button and to ad results, and both close it.
 */
using UnityEngine;
using strange.extensions.mediation.impl;
using TabTale.Analytics;
using UnityEngine.UI;
using TabTale.Publishing;

namespace TabTale.CityBuilders
{
	public class RewardedVideoPopup : GameView, IBackButtonListener {

		public GameObject loadingVideoMessage;
		public GameObject noVideoAvailableMessage;

		[Inject]
		public IBackButtonService backButtonService { get; set;}

		[Inject]
		public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }

		[Inject]
		public RewardedAdResultSignal rewardedAdResultSignal { get; set; }

		[Inject]
		public IRewardedAds rewardedAds { get; set; }

		public static RewardedVideoPopup Show(GameElementData ged)
		{
			// Set up parent
			GameObject uiRoot = GameObject.Find("Canvas");

			string resourcePath = "Prefabs/Shared/RewardedVideoPopup";

			// Instantiate store popup
			GameObject go = Instantiate(Resources.Load<GameObject>(resourcePath));
			// SetParent keeps the world transform by default, so scale and position are reset
			// afterwards.
			go.transform.SetParent(uiRoot.transform);
			go.transform.localScale = Vector3.one;

			go.transform.localPosition = Vector3.zero;

			RewardedVideoPopup popup = go.GetComponent<RewardedVideoPopup>();

			popup.ShowAd(ged);

			return popup;
		}

		protected override void Awake()
		{
			base.Awake();

			ShowLoadingVideoMessage();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnRegister()
		{
			base.OnRegister();

			SubscribeToBackButtonEvent();

			rewardedAdResultSignal.AddListener(RewardedAdResult);
		}

		private void ShowAd(GameElementData gameElementData)
		{
			if(rewardedAds.IsAdReady())
				requestRewardedAdsSignal.Dispatch(gameElementData);
			else
				ShowNoVideoAvailableMessage();
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			UnSubscribeFromBackButtonEvent();

			rewardedAdResultSignal.RemoveListener(RewardedAdResult);
		}

		public void SubscribeToBackButtonEvent()
		{
			// Finds the back-button service on the game root through the module container instead
			// of the injected field.
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();

			strangeRoot.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
		}

		public void UnSubscribeFromBackButtonEvent()
		{
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
		}
		
		public bool HandleBackButtonPress()
		{
			Close ();

			// Returning true marks the press as handled.
			return true;
		}

		private void ShowLoadingVideoMessage()
		{
			loadingVideoMessage.SetActive(true);
			noVideoAvailableMessage.SetActive(false);
		}

		private void ShowNoVideoAvailableMessage()
		{
			// Cancels any pending delayed call of this method before showing the message.
			CancelInvoke("ShowNoVideoAvailableMessage");

			loadingVideoMessage.SetActive(false);
			noVideoAvailableMessage.SetActive(true);
		}

		private void Close()
		{
			Destroy(gameObject);
		}

		#region Event Callbacks
		public void CloseClicked()
		{
			Close();
		}

		private void RewardedAdResult(bool result, GameElementData data)
		{
			CancelInvoke("ShowNoVideoAvailableMessage");

			// Closes whether or not the ad was watched.
			Close();
		}
		#endregion
	}
}
