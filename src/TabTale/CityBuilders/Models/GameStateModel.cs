/*
 * Counts game launches and keeps the first and latest start times as UTC Unix seconds, saved
 * through the state model.
 */
using System;

namespace TabTale
{
    public class GameStartData : IStateData
    {
        public int launchCount;
        public long firstStartTime;
        public long lastStartTime;

        public string GetStateName()
        {
            return "gameState";
        }

        public string ToLogString()
        {
            return GetStateName() + " Launches: " + launchCount + " Last Start: " + lastStartTime;
        }

        public IStateData Clone()
        {
            return new GameStartData() { launchCount = launchCount, firstStartTime = firstStartTime, lastStartTime = lastStartTime };
        }
    }

    // The game's launch record; StartCommand calls StartGame() once per start.
    public class GameStateModel : StateModel<GameStartData>
    {
        public void StartGame()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Only the first launch, while the count is still 0, sets firstStartTime; for example,
            // the third start leaves it alone and makes launchCount 3.
            if (_data.launchCount == 0)
            {
                _data.firstStartTime = now;
            }
            _data.launchCount++;
            _data.lastStartTime = now;
            Save();
        }
    }
}
