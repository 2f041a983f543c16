/*
 * A config table whose rows hold only a string id.
 */
namespace TabTale
{
    public class AchievementsConfigData : IConfigData
    {
        public string id;
    }

    public class AchievementsConfigModel : ConfigModel<AchievementsConfigData>
    {
    }
}
