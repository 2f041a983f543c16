namespace TabTale
{
    public class ItemConfigData : IConfigData
    {
        public string id;
        public string iapConfigId;
    }

    // Shop items ("Land", "Resources", "NoAds", "FullVersion", "DecorationKit") and the IAP row each is sold by.
    public class ItemConfigModel : ConfigModel<ItemConfigData>
    {
        public ItemConfigData GetItem(string itemId)
        {
            foreach (ItemConfigData item in _configs)
            {
                if (item.id == itemId)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
