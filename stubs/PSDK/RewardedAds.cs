// Stand-in for the publishing SDK's rewarded video ads (TabTale.Publishing): always ready, always watched to the end.
using UnityEngine;

namespace TabTale.Publishing
{
    public interface IRewardedAds
    {
        bool IsAdReady();
        // Shows a video; true when it was watched to the end (the reward is earned).
        bool ShowAd();
    }

    public class RewardedAds : IRewardedAds
    {
        public bool IsAdReady() { return true; }

        public bool ShowAd()
        {
            Debug.Log("RewardedAds: video shown and completed");
            return true;
        }
    }
}
