/*
 * Config rows pairing a text id with its display string.
 */
namespace TabTale
{
    public class TextConfigData : IConfigData
    {
        public string id;
        public string text;
    }

    public class TextConfigModel : ConfigModel<TextConfigData>
    {
    }
}
