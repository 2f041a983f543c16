namespace TabTale.CityBuilders
{
    public class LoadingHintConfigData : IConfigData
    {
        public string id;
        public bool enabled;
        public string text;
    }

    // Hints shown on the loading clouds; LoadingView picks a random enabled one.
    public class LoadingHintConfigModel : ConfigModel<LoadingHintConfigData>
    {
    }
}
