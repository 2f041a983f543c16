/*
 * Ticks the shared RewardTimer every frame and restarts it whenever a reward is consumed.
 * RewardTimer.AddTimerLoop attaches this component to a "RewardTimer" object. The received count
 * is raised before the duration lookup, so the first consumption uses the duration for n = 1
 * (default 360 s).
 */
using UnityEngine;
using strange.extensions.mediation.impl;

namespace TabTale.CityBuilders
{
	public class RewardTimerLoop : GameView
	{
		[Inject]
		public RewardConsumedSignal rewardConsumedSignal { get; set; }

		[Inject]
		public ThoughtBubbleClickedSignal thoughtBubbleClickedSignal { get; set; }

		[Inject]
		public RewardTimer rewardTimer { get; set; }

		[Inject]
		public RewardTimeStateModel rewardTimeStateModel { get; set; }

		private void Update()
		{
			// Without this per-frame call, the timer never notices expiry or dispatches its
			// signal.
			rewardTimer.Update();
		}

		protected override void OnRegister() 
		{
			base.OnRegister();

			rewardConsumedSignal.AddListener(RewardConsumed);
			thoughtBubbleClickedSignal.AddListener(ThoughtBubbleClicked);
		}

		protected override void OnUnRegister() 
		{
			base.OnUnRegister();

			rewardConsumedSignal.RemoveListener(RewardConsumed);
			thoughtBubbleClickedSignal.RemoveListener(ThoughtBubbleClicked);
		}

		private void RewardConsumed(RewardItemType type)
		{
			rewardTimeStateModel.RewardsReceived ++;

			// Get timer duration
			int duration = rewardTimer.GetDurationForNumber(rewardTimeStateModel.RewardsReceived);

			// Restarts the countdown from the current time.
			rewardTimer.SetTimer(RewardTimer.GetCurrentTimestamp(), duration);
		}

		/// <summary>
		/// Subscribed in OnRegister but does nothing.
		/// </summary>
		private void ThoughtBubbleClicked(ThoughtBubbleView thoughtBubble)
		{
		}
	}
}
