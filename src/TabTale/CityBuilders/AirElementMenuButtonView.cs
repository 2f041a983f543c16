using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using TabTale.Analytics;

namespace TabTale.CityBuilders
{
	public class AirElementMenuButtonView : GameView
	{
		public AirElementType airElementType;
		public Image buttonBackground;
		public Image buttonImage;
		public Image quantityBadge;
		public Text quantityLabel;
		public Image getFreeBanner;
		public Image lockedBadge;
		
		[Inject]
		public ElementClickedSignal elementClickedSignal { get; set; }
		
		[Inject]
		public AirElementClickedSignal airElementClickedSignal { get; set; }
				
		[Inject]
		public RewardClickedSignal rewardClickedSignal { get; set; }

		[Inject]
		public AirElementConsumedSignal airElementConsumedSignal { get; set; }

		[Inject]
		public AirElementConsumedOnLoadSignal airElementConsumedOnLoadSignal { get; set; }
		
		[Inject]
		public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }

		[Inject]
		public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }
		
		[Inject]
		public RewardedAdReadySignal rewardedAdReadySignal { get; set; }
		
		[Inject]
		public IBillingService billingService { get; set; }

		[Inject]
		public ItemConfigModel itemConfigModel { get; set; }

		[Inject]
		public IAPConfigModel iapConfigModel { get; set; }

		[Inject]
		public MaterialConfigModel materialConfigModel { get; set; }
		
		[Inject]
		public SoundManager soundManager { get; set; }
		
		[Inject]
		public TabTale.Publishing.IRewardedAds rewardedAds { get; set; }
		
		[Inject]
		public ElementSelector elementSelector { get; set; }
		
		[Inject]
		public IAnalyticsService analytics { get; set; }
		
		[Inject]
		public IAPPurchaseDoneSignal iapPurchaseDoneSignal {get;set;}
		
		public int quanity {get;set;}
		
		protected override void OnRegister()
		{
			base.OnRegister();
			UpdateLockStatus();
			elementClickedSignal.AddListener(OnElementClicked);
			airElementClickedSignal.AddListener(OnAirElementClicked);
			rewardClickedSignal.AddListener(OnRewardClicked);
			airElementConsumedSignal.AddListener (OnAirElementConsumed);
			airElementConsumedOnLoadSignal.AddListener (OnAirElementConsumed);
			rewardedAdClosedSignal.AddListener(RewardedAdClosed);
			rewardedAdReadySignal.AddListener (RewardedAdReady);
			iapPurchaseDoneSignal.AddListener(HandleOnPurchasedEvent);
			UpdateLockStatus();
		}
		
		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			elementClickedSignal.RemoveListener(OnElementClicked);
			airElementClickedSignal.RemoveListener(OnAirElementClicked);
			rewardClickedSignal.RemoveListener(OnRewardClicked);
			airElementConsumedSignal.RemoveListener (OnAirElementConsumed);
			airElementConsumedOnLoadSignal.RemoveListener (OnAirElementConsumed);
			rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
			rewardedAdReadySignal.RemoveListener (RewardedAdReady);
			iapPurchaseDoneSignal.RemoveListener(HandleOnPurchasedEvent);
		}

		private void Lock() {
			if (Application.platform != RuntimePlatform.IPhonePlayer && (GlobalObject.fakeRewardedAds || rewardedAds.IsAdReady()))
			{
				quantityBadge.gameObject.SetActive(false);
				getFreeBanner.gameObject.SetActive(true);
				lockedBadge.gameObject.SetActive(false);
			}
			else
			{
				quantityBadge.gameObject.SetActive(false);
				getFreeBanner.gameObject.SetActive(false);
				lockedBadge.gameObject.SetActive(true);
			}
		}

		private void Unlock() {
			getFreeBanner.gameObject.SetActive(false);
			lockedBadge.gameObject.SetActive(false);
		}
		
		public void UpdateLockStatus(bool withRewardAnimation=false)
		{
			if (quanity == -1) 
			{
				quantityBadge.gameObject.SetActive(false);
				getFreeBanner.gameObject.SetActive(false);
				lockedBadge.gameObject.SetActive(false);
				return;
			}
			// check if user deserves free decorations
			string decoPackId = iapConfigModel.GetIAPId( itemConfigModel.GetItem("DecorationKit").iapConfigId );
			string fullVersionId = iapConfigModel.GetIAPId( itemConfigModel.GetItem("FullVersion").iapConfigId );
			if (billingService.IsPurchased(decoPackId) || billingService.IsPurchased(fullVersionId))
			{	
				// bonus!!
				quanity = -1;
				quantityBadge.gameObject.SetActive(false);
				Unlock();
			}		
			else
			{
				// determine if it's locked
				if(quanity > 0)
				{
					// it has
					Unlock();
					UpdateQuantityText(withRewardAnimation);
				}
				else
				{
					// it has not
					quantityBadge.gameObject.SetActive(false);
					Lock();
				}
			}
		}

		private Color GetButtonDefaultHighlightColor() {
			return Color.white;
		}

		private void UpdateQuantityText(bool withRewardAnimation=false) {
			quantityBadge.gameObject.SetActive(true);
			if (withRewardAnimation)
			{
				StartCoroutine(QuantityRewardAnimation());
			}
			else
			{
				quantityLabel.text = quanity.ToString ();
			}
		}

		private IEnumerator QuantityRewardAnimation()
		{
			int currentlyDisplayedQuantity = 0;
			quantityLabel.text = currentlyDisplayedQuantity.ToString ();
			while (currentlyDisplayedQuantity < quanity)
			{
				currentlyDisplayedQuantity += 1;
				quantityLabel.text = currentlyDisplayedQuantity.ToString ();
				yield return new WaitForSeconds (1f / Convert.ToSingle (quanity));
			}
		}
		
		public void ButtonClick()
		{
			PlaySound("UI/generic_button_click");
			if (quanity == 0)
			{
				// toggle off
				airElementClickedSignal.Dispatch(AirElementType.Empty);
				analytics.LogEvent ("RV_Watch_Decorations", new string[]{"Decoration",airElementType.ToString()});
				if (Application.platform != RuntimePlatform.IPhonePlayer && (GlobalObject.fakeRewardedAds || rewardedAds.IsAdReady()))
				{
					// show rewarded ad
					int reward = 5;
					if (materialConfigModel != null) {
						MaterialConfigData currentMaterialConfig = materialConfigModel.GetMaterialConfig(airElementType.ToString());
						reward = currentMaterialConfig.reward;
					}
					GameElementData rewardData = new GameElementData(GameElementType.Item, airElementType.ToString(), reward);
					GlobalObject.lastCachedReward = rewardData;
					if (GlobalObject.fakeRewardedAds) {
						GlobalObject.ShowFakeRewardedAd(rewardData); 
					} else {
						requestRewardedAdsSignal.Dispatch(rewardData);
					}
					analytics.LogEvent ("Locked_Item_Clicked_with_watch_free_banner", new string[]{"Tool",airElementType.ToString()});
				}
				else
				{ 
					StorePopupView.ShowDecorationStore ();
					analytics.LogEvent ("Locked_Item_Clicked_no_free_banner", new string[]{"Tool",airElementType.ToString()});
				}
			}
			else
			{
				airElementClickedSignal.Dispatch(airElementType);
				analytics.LogEvent ("Decorations_Clicked", new string[]{"Clicked",airElementType.ToString()});
			}
		}
		
		private void OnElementClicked(GroundElementType type)
		{
			if (type != GroundElementType.Empty) {
				buttonBackground.color = GetButtonDefaultHighlightColor();
			}
		}
		
		private void OnAirElementClicked(AirElementType type)
		{
			if (type == airElementType) {
				buttonBackground.color = new Color(0f, 76f / 255f, 1f);
			} else {
				buttonBackground.color = GetButtonDefaultHighlightColor();
			}
		}
		
		private void OnRewardClicked(RewardItemType type)
		{
			if (type != RewardItemType.Empty) {
				buttonBackground.color = GetButtonDefaultHighlightColor();
			}
		}
		
		private void HandleOnPurchasedEvent (PurchaseIAPResult obj)
		{
			UpdateLockStatus();
		}
		
		private void PlaySound(string path)
		{
			List<string> soundPath = new List<string>();
			soundPath.Add(path);
			soundManager.PlaySound(soundPath, SoundLayer.Main, false);
		}
		
		private void OnAirElementConsumed(AirElementType type) {
			if (type == airElementType) {
				if (quanity == -1) return;
				quanity -= 1;
				if (quanity <= 0) {
					quanity = 0;
					quantityBadge.gameObject.SetActive (false);
					// go into locked mode
					airElementClickedSignal.Dispatch(AirElementType.Empty);
					Lock();
					elementSelector.lastDepletedObj = getFreeBanner.gameObject;
				}
				else {
					// it's at least 1
					UpdateQuantityText();
				}
			}
		}

		private void RewardedAdClosed(bool success) {
			// check last reward that was requested
			GameElementData lastReward = GlobalObject.lastCachedReward;
			if(lastReward.key == airElementType.ToString()) {
				if (success) {
					quanity += lastReward.value;
					UpdateLockStatus(true);
					CityViewController.Instance.ShowFireworks();
					analytics.LogEvent("RV_Unlock_Decorations", new string[]{"Amount_Unlocks", lastReward.value.ToString()});
				} 
			}
		}

		private void RewardedAdReady(bool isAdReady) {
			if (quanity == 0) {
				Lock();
			}
		}
	}
}
