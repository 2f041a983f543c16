using strange.extensions.command.impl;
using TabTale.Publishing;
using UnityEngine;

namespace TabTale
{
    // Answers RequestRewardedAdsSignal: shows a rewarded video for the requested reward and reports the outcome.
    public class ShowRewardedAdCommand : Command
    {
        [Inject]
        public GameElementData reward { get; set; }

        [Inject]
        public IRewardedAds rewardedAds { get; set; }

        [Inject]
        public RewardedAdWillShowSignal rewardedAdWillShowSignal { get; set; }

        [Inject]
        public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }

        [Inject]
        public RewardedAdResultSignal rewardedAdResultSignal { get; set; }

        [Inject]
        public RewardedAdReadySignal rewardedAdReadySignal { get; set; }

        public override void Execute()
        {
            // The closed listeners read the reward from here, as after a fake ad.
            TabTale.CityBuilders.GlobalObject.lastCachedReward = reward;

            bool watched = false;
            if (rewardedAds.IsAdReady())
            {
                rewardedAdWillShowSignal.Dispatch();
                watched = rewardedAds.ShowAd();
            }
            else
            {
                Debug.Log("ShowRewardedAdCommand: no video ready");
            }

            rewardedAdClosedSignal.Dispatch(watched);
            rewardedAdResultSignal.Dispatch(watched, reward);
            // A shown video is used up; tell the menus whether the next one is ready.
            rewardedAdReadySignal.Dispatch(rewardedAds.IsAdReady());
        }
    }

    // Answers RequestInterstitialSignal (InterstitialManager has already checked the timing and purchases): the
    // publishing SDK shows the ad.
    public class ShowInterstitialCommand : Command
    {
        [Inject]
        public IInterstitials interstitials { get; set; }

        public override void Execute()
        {
            interstitials.Show();
        }
    }
}
