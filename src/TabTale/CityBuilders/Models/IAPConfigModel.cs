namespace TabTale
{
    public class IAPConfigData : IConfigData
    {
        public string id;
        public string iapId;
    }

    // In-app purchases: maps an IAP config row id to the store product id.
    public class IAPConfigModel : ConfigModel<IAPConfigData>
    {
        public string GetIAPId(string iapConfigId)
        {
            foreach (IAPConfigData iap in _configs)
            {
                if (iap.id == iapConfigId)
                {
                    return iap.iapId;
                }
            }
            return null;
        }
    }
}
