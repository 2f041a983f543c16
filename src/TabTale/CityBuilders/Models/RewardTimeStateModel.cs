/*
 * Holds the reward countdown counters, and every assignment through the model writes the whole
 * state to PlayerPrefs at once through StateModel.Save.
 */
namespace TabTale.CityBuilders
{
    public class RewardTimeStateData : IStateData
    {
        public int rewardsReceived;
        public int rewardStartTime;
        public int rewardSeconds;

        public string GetStateName()
        {
            return "rewardTimeState";
        }

        public string ToLogString()
        {
            return GetStateName() + " Rewards Received: " + rewardsReceived + " Start: " + rewardStartTime + " Seconds: " + rewardSeconds;
        }

        public IStateData Clone()
        {
            // All three fields are ints, so copying them one by one gives a full, independent
            // clone.
            return new RewardTimeStateData() { rewardsReceived = rewardsReceived, rewardStartTime = rewardStartTime, rewardSeconds = rewardSeconds };
        }
    }

    // The reward countdown: how many rewards were claimed and the running timer (Unix start time and length).
    public class RewardTimeStateModel : StateModel<RewardTimeStateData>
    {
        public int RewardsReceived
        {
            get { return _data.rewardsReceived; }
            // Each setter saves on its own, so setting all three values in a row writes the state
            // three times.
            set { _data.rewardsReceived = value; Save(); }
        }

        public int RewardStartTime
        {
            get { return _data.rewardStartTime; }
            set { _data.rewardStartTime = value; Save(); }
        }

        public int RewardSeconds
        {
            get { return _data.rewardSeconds; }
            set { _data.rewardSeconds = value; Save(); }
        }
    }
}
