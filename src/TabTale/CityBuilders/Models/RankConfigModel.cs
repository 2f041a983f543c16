/*
 * Config rows for ranks, carrying nothing beyond each row's id.
 */
namespace TabTale
{
    public class RankConfigData : IConfigData
    {
        public string id;
    }

    public class RankConfigModel : ConfigModel<RankConfigData>
    {
    }
}
