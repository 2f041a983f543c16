using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
    // A store item: itemId names a row of ItemConfigModel ("Land", "Resources", "NoAds",
    // "FullVersion", "DecorationKit"), whose IAP row gives the store product. OnClick asks for the
    // purchase (RequestBuyInAppItemSignal, answered with IAPPurchaseDoneSignal).
    public class BuyItemButtonView : GameView
    {
        public string itemId;
        public Text price;

        [Inject]
        public ItemConfigModel itemConfigModel { get; set; }

        [Inject]
        public IAPConfigModel iapConfigModel { get; set; }

        [Inject]
        public IBillingService billingService { get; set; }

        [Inject]
        public RequestBuyInAppItemSignal requestBuyInAppItemSignal { get; set; }

        public bool IsItemPurchased()
        {
            IAPConfigData iap = GetIAPConfig();
            return iap != null && billingService.IsPurchased(iap.iapId);
        }

        public void OnClick()
        {
            IAPConfigData iap = GetIAPConfig();
            if (iap == null)
            {
                CoreLogger.LogError("BuyItemButtonView: no IAP configured for item " + itemId);
                return;
            }
            requestBuyInAppItemSignal.Dispatch(iap);
        }

        private IAPConfigData GetIAPConfig()
        {
            ItemConfigData item = itemConfigModel.GetItem(itemId);
            return item == null ? null : iapConfigModel.GetAllConfigs().FirstOrDefault(iap => iap.id == item.iapConfigId);
        }
    }
}
