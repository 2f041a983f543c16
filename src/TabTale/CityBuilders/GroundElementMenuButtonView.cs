/*
 * Drives one material's toolbar button: it tracks a remaining-use count and redraws the badges to
 * match. It reacts to the game's signals for selection, consumption, rewarded ads and purchases. A
 * count of -1 means unlimited, and it hides every badge. A count of 0 locks the button, and a tap
 * then deselects the tool and opens a rewarded ad or the resources store. On iPhone, running out
 * starts a stored restock deadline, which Update shows as a countdown read from the shared city
 * controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.signal.impl;
using TabTale;
using TabTale.Analytics;
using TabTale.CoreTemplate;
using TabTale.Plugins.Ads;
namespace TabTale.CityBuilders
{
    public class GroundElementMenuButtonView : GameView
    {

        /// <summary>
        /// Shared controller whose restoreMaterialsSecondsLeft feeds the countdown; it is assigned
        /// in OnRegister, so Update relies on registration having run first.
        /// </summary>
        private CityViewController cityVC;
        
        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

        [Inject]
        public ElementClickedSignal elementClickedSignal { get; set; }

        [Inject]
        public AirElementClickedSignal airElementClickedSignal { get; set; }

        [Inject]
        public RewardClickedSignal rewardClickedSignal { get; set; }

        [Inject]
        public ThoughtBubbleClickedSignal thoughtBubbleClickedSignal { get; set; }

        [Inject]
        public ElementConsumedSignal elementConsumedSignal { get; set; }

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
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

        [Inject]
        public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

        /// <summary>
        /// Remaining uses: -1 is unlimited, 0 is locked and a positive value is shown in the
        /// quantity badge.
        /// </summary>
        public int quanity { get ; set ; }

        public GroundElementType elementType;

        public Image buttonBackground;
		
        public Image buttonImage;

        public Image quantityBadge;

        public Text quantityLabel;

        /// <summary>
        /// Lock shows at most one of getFreeBanner, lockedBadge and countdownBG.
        /// </summary>
        public Image getFreeBanner;

        public Image lockedBadge;

        public Image countdownBG;

        public Text countdownText;

        protected override void OnRegister()
        {
            // UpdateLockStatus runs before any listener is attached, so the first drawing reflects
            // the count and purchases as they stand at registration.
            base.OnRegister();
            cityVC = CityViewController.Instance;
            UpdateLockStatus();
            elementClickedSignal.AddListener(OnElementClicked);
            airElementClickedSignal.AddListener(OnAirElementClicked);
            rewardClickedSignal.AddListener(OnRewardClicked);
            elementConsumedSignal.AddListener(OnElementConsumed);
            rewardedAdClosedSignal.AddListener(RewardedAdClosed);
            rewardedAdReadySignal.AddListener(RewardedAdReady);
            iapPurchaseDoneSignal.AddListener(HandleOnPurchasedEvent);
        }

        protected override void OnUnRegister()
        {
            // Removes exactly the listeners OnRegister added, so a removed view no longer reacts
            // to dispatched signals.
            base.OnUnRegister();
            elementClickedSignal.RemoveListener(OnElementClicked);
            airElementClickedSignal.RemoveListener(OnAirElementClicked);
            rewardClickedSignal.RemoveListener(OnRewardClicked);
            elementConsumedSignal.RemoveListener(OnElementConsumed);
            rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
            rewardedAdReadySignal.RemoveListener(RewardedAdReady);
            iapPurchaseDoneSignal.RemoveListener(HandleOnPurchasedEvent);
        }

        void Update()
        {
            // The clock is refreshed only while the countdown is visible and time remains, so the
            // label keeps its last text once the shared counter reaches zero.
            if (cityVC.restoreMaterialsSecondsLeft > 0 && countdownBG.gameObject.activeSelf)
            {
                // Example: 14400 seconds gives "04:00:00"; only the Hours, Minutes and Seconds
                // components are printed.
                TimeSpan t = TimeSpan.FromSeconds(cityVC.restoreMaterialsSecondsLeft);
                countdownText.text = t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
            }
        }

        private void Lock()
        {
            // iPhone always gets the countdown, and other platforms show the free banner when an
            // ad can play, else the plain locked badge.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                countdownBG.gameObject.SetActive(true);
                getFreeBanner.gameObject.SetActive(false);
                lockedBadge.gameObject.SetActive(false);
            }
            else if (GlobalObject.fakeRewardedAds || rewardedAds.IsAdReady())
            {
                countdownBG.gameObject.SetActive(false);
                getFreeBanner.gameObject.SetActive(true);
                lockedBadge.gameObject.SetActive(false);
            }
            else
            {
                countdownBG.gameObject.SetActive(false);
                getFreeBanner.gameObject.SetActive(false);
                lockedBadge.gameObject.SetActive(true);
            }
            // In every locked state the count badge is hidden.
            quantityBadge.gameObject.SetActive(false);
        }

        private void Unlock()
        {
            countdownBG.gameObject.SetActive(false);
            getFreeBanner.gameObject.SetActive(false);
            lockedBadge.gameObject.SetActive(false);
        }

        public void UpdateLockStatus(bool withRewardAnimation = false)
        {
            // An unlimited button already has every badge hidden, so the purchase check is
            // skipped.
            if (quanity == -1)
            {
                countdownBG.gameObject.SetActive(false);
                getFreeBanner.gameObject.SetActive(false);
                lockedBadge.gameObject.SetActive(false);
                quantityBadge.gameObject.SetActive(false);
                return;
            }

            string fullVersionIAPid = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Resources").iapConfigId);
            string moneyIAPid = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);
            
            // Owning either of the two configured IAP items makes the button unlimited from then
            // on, because -1 returns early on later calls.
            if (billingService.IsPurchased(fullVersionIAPid) || billingService.IsPurchased(moneyIAPid))
            {
                quanity = -1;
                Unlock();
                quantityBadge.gameObject.SetActive(false);
            }
            else if (quanity > 0)
            {
                Unlock();
                UpdateQuantityText(withRewardAnimation);
            }
            else
            {
                Lock();
            }
        }

        /// <summary>
        /// Plain white is the colour for a button that is not selected.
        /// </summary>
        private Color GetButtonDefaultHighlightColor()
        {
            return Color.white;
        }

        private void UpdateQuantityText(bool withRewardAnimation = false)
        {
            // The badge is shown before the label is set, so a button leaving the locked state
            // displays its count right away.
            quantityBadge.gameObject.SetActive(true);
            if (withRewardAnimation)
            {
                // A reward plays a count-up animation rather than jumping straight to the new
                // number.
                StartCoroutine(QuantityRewardAnimation());
            }
            else
            {
                quantityLabel.text = quanity.ToString();
            }

        }

        /// <summary>
        /// Counts the label up from 0 to quanity over about one second in total. Example: with
        /// quanity 5 it waits 0.2 seconds per step. With 0 or less the loop never runs and the
        /// label stays "0".
        /// </summary>
        IEnumerator QuantityRewardAnimation()
        {
            int currentlyDisplayedQuantity = 0;
            quantityLabel.text = currentlyDisplayedQuantity.ToString();

            while (currentlyDisplayedQuantity < quanity)
            {
                currentlyDisplayedQuantity++;
                quantityLabel.text = currentlyDisplayedQuantity.ToString();

                yield return new WaitForSeconds(1f / Convert.ToSingle(quanity));
            }
        }

        public void buttonClick()
        {
            PlaySound("UI/generic_button_click");

            // Only an exact 0 takes the refill path; -1 (unlimited) and positive counts fall
            // through to selecting the tool.
            if (quanity == 0)
            {
                //deselect button
                elementClickedSignal.Dispatch(GroundElementType.Empty);

                analytics.LogEvent("RV_Watch_Tool", "Tool", elementType.ToString());
                
                // Rewarded ads are never offered on iPhone, where the restock countdown stands in
                // for them.
                if (Application.platform != RuntimePlatform.IPhonePlayer && (GlobalObject.fakeRewardedAds || rewardedAds.IsAdReady()))
                {
                    // Reward of 5 is kept only when no material config model is injected;
                    // otherwise the material's configured reward replaces it.
                    int rewardAmount = 5;
                
                    if (materialConfigModel != null)
                    {
                        MaterialConfigData matConfigData = materialConfigModel.GetMaterialConfig(elementType.ToString());
                        rewardAmount = matConfigData.reward;
                    }

                    GameElementData d = new GameElementData(GameElementType.Item, elementType.ToString(), rewardAmount);
                    // Cached globally so that RewardedAdClosed, which every button receives, can
                    // tell by key which material the finished ad was for.
                    GlobalObject.lastCachedReward = d;
                
                    if (GlobalObject.fakeRewardedAds)
                    {
                        GlobalObject.ShowFakeRewardedAd(d);
                    }
                    else
                    {
                        requestRewardedAdsSignal.Dispatch(d);
                    }
                    
                    analytics.LogEvent("Locked_Item_Clicked_with_watch_free_banner", "Tool", elementType.ToString());
                }
                else
                {
                    // Without a playable ad, or on iPhone, the tap opens the resources store
                    // instead.
                    StorePopupView.ShowResourcesStore();
                    analytics.LogEvent("Locked_Item_Clicked_no_free_banner", "Tool", elementType.ToString());
                } 
            }
            else
            {
                //select button
                elementClickedSignal.Dispatch(elementType);
                analytics.LogEvent("Tools_Clicked", "Clicked", elementType.ToString());
            }
                
            
        }

        /// <summary>
        /// Every button hears every selection, so exactly the chosen one turns blue and the rest
        /// reset to white; Empty resets them all.
        /// </summary>
        void OnElementClicked(GroundElementType type)
        {
            if (type == elementType)
            {
                buttonBackground.color = new Color(0, 76f / 255f, 1, 1);
            }
            else
            {
                buttonBackground.color = GetButtonDefaultHighlightColor();
            }
        }

        void OnAirElementClicked(AirElementType type)
        {
            // Picking an air element clears this ground button's highlight, while an Empty air
            // selection leaves it as it is.
            if (type != AirElementType.Empty)
            {
                buttonBackground.color = GetButtonDefaultHighlightColor();
            }
        }

        void OnRewardClicked(RewardItemType type)
        {
            if (type != RewardItemType.NoReward)
            {
                buttonBackground.color = GetButtonDefaultHighlightColor();
            }
        }
        
        /// <summary>
        /// Any purchase result triggers a recheck, and UpdateLockStatus asks the billing service
        /// itself whether to go unlimited.
        /// </summary>
        void HandleOnPurchasedEvent(PurchaseIAPResult result)
        {
            UpdateLockStatus();
        }

        private void PlaySound(string path)
        {
            List<string> paths = new List<string>();
            paths.Add(path);
            soundManager.PlaySound(paths, SoundLayer.Main, false);
        }

        private void PunchButton(Transform t)
        {
            // A punch is not started while a tween on the same transform is still running, so
            // repeated calls don't stack scale changes.
            if (Go.tweensWithTarget(t, false).Count == 0)
            {
                GoTweenConfig config = new GoTweenConfig()
                        .setEaseType(GoEaseType.Punch)
                        .scale(new Vector3(0.15f, 0.15f, 0.15f), true)
                        .setIterations(1, GoLoopType.PingPong);
                Go.to(t, 0.5f, config);
            }
        }

        void OnElementConsumed(GroundElementType type)
        {
            if (type == elementType)
            {
                // Unlimited buttons are never decremented.
                if (quanity == -1) return; //-1 means we have unlimited quantity

                --quanity;
                if (quanity <= 0)
                {
                    // Clamped so a count that was already 0 cannot go negative and fail
                    // buttonClick's exact-zero check.
                    quanity = 0;
                    // Deselects the tool because it can no longer be placed.
                    elementClickedSignal.Dispatch(GroundElementType.Empty);
                    Lock();
                    elementSelector.lastDepletedObj = getFreeBanner.gameObject;

                    // The HasKey check means only the first depletion starts a deadline, and later
                    // empty materials share the existing one.
                    if (Application.platform == RuntimePlatform.IPhonePlayer && !PlayerPrefs.HasKey("RestoreMaterialsTime"))
                    {
                        // Default restock time is 14400 seconds when the config has no value.
                        double restoreDuration = generalParameterConfigModel.GetFloat("RestoreMaterialDuration", 14400);
                        // The deadline is saved as the binary DateTime encoding written as a
                        // string, so it persists across app restarts.
                        PlayerPrefs.SetString("RestoreMaterialsTime", DateTime.Now.AddSeconds(restoreDuration).ToBinary().ToString());
                        PlayerPrefs.Save();
                        // The shared counter is primed at once so the countdown shows without
                        // waiting for anything else to set it.
                        cityVC.restoreMaterialsSecondsLeft = Mathf.CeilToInt((float)restoreDuration);
                    }
                }
                else UpdateQuantityText();
            }
        }

        void RewardedAdClosed(bool success)
        {
            GameElementData lastCachedReward = GlobalObject.lastCachedReward; 
            // Only the button whose material matches the cached reward key, and only after a
            // successful ad, takes the reward.
            if (lastCachedReward.key == elementType.ToString() && success)
            {
                quanity += lastCachedReward.value;
                // UpdateLockStatus with the animation flag unlocks the button and counts the badge
                // up to the new total.
                UpdateLockStatus(true);
                cityVC.ShowFireworks();
                analytics.LogEvent("RV_Unlock_Tool", "Amount_Unlocks", lastCachedReward.value.ToString());
            }
        }

        void RewardedAdReady(bool isAdReady)
        {
            // Redraws locked buttons when ad availability changes; the flag is ignored because
            // Lock queries the ad service itself.
            if (quanity == 0)
            {
                Lock();
            }
        }
    }
}
