/*
 * Config rows for leaderboards, each known only by its id.
 */
namespace TabTale
{
    public class LeaderboardConfigData : IConfigData
    {
        public string id;
    }

    public class LeaderboardConfigModel : ConfigModel<LeaderboardConfigData>
    {
    }
}
