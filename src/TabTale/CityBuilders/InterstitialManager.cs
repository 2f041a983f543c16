/*
 * Decides whether to show an interstitial ad and limits how often one appears. After construction,
 * Init stamps the current unscaled time. ShowInterstitial then refuses during early tutorial
 * steps, for owners of the full version or the no-ads item, before the configured delay has
 * passed, and on iPhone; otherwise it shows an ad and restamps the time.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
    public class InterstitialManager
    {
        [InjectAttribute]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

        [InjectAttribute]
        public RequestInterstitialSignal requestInterstitialSignal { get; set; }

        [InjectAttribute]
        public IBillingService billingService { get; set; }

        [InjectAttribute]
        public ItemConfigModel itemConfigModel { get; set; }

        [InjectAttribute]
        public IAPConfigModel iapConfigModel { get; set; }

        [InjectAttribute]
        public TutorialStateModel tutorialStateModel { get; set; }

        private float lastAdTime;

        #region postConstruct deconstruct

        [PostConstruct]
        public void Init()
        {
            // Starting the clock here makes the first ad also wait the full delay.
            lastAdTime = Time.unscaledTime;
        }

        [Deconstruct]
        public void Destroy()
        {
            
        }

        #endregion postConstruct deconstruct

        public bool ShowInterstitial()
        {
            string noAdsIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("NoAds").iapConfigId);
            string fullVersionIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);
            if (tutorialStateModel.CurrentTutorial < 2 ||
                billingService.IsPurchased(fullVersionIap) || billingService.IsPurchased(noAdsIap))
            {
                return false;
            }

            // Unscaled time keeps the delay independent of Time.timeScale. Example: with the
            // default 30 s, a call 25 s after the last ad returns false.
            if (requestInterstitialSignal == null || (Time.unscaledTime - lastAdTime) < generalParameterConfigModel.GetFloat("InterstitialDelay", 30f))
            {
                return false;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return false;
            }

            // When the GlobalObject flag is set, GlobalObject shows the ad itself and the signal
            // is not dispatched.
            if(GlobalObject.fakeInterstitialAds == true)
            {
                GlobalObject.ShowFakeInterstitialAd();
            }
            else
            {
                requestInterstitialSignal.Dispatch();
            }

            lastAdTime = Time.unscaledTime;
            return true;
        }
    }
}
