/*
 * A config table whose rows hold only a string id.
 */
namespace TabTale
{
    public class CategoryConfigData : IConfigData
    {
        public string id;
    }

    public class CategoryConfigModel : ConfigModel<CategoryConfigData>
    {
    }
}
