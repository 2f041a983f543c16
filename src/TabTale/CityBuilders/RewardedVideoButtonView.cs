/*
 * A store button that plays a rewarded video and then locks itself for a cooldown. The
 * next-available time is static, so every instance shares one cooldown, held only in memory. A
 * click checks the cooldown, logs analytics and opens RewardedVideoPopup with the reward data. A
 * watched-ad result sets the cooldown to now plus VideoAdTimer and shows the lock overlay, label
 * and bar. The label's completion event hides the overlay. Registration and app resume reapply
 * whatever cooldown remains.
 */
using UnityEngine;
using System;
using TabTale.Analytics;
using strange.extensions.mediation.impl;

namespace TabTale.CityBuilders
{
	public class RewardedVideoButtonView : GameView 
	{	
		public ElementType elementType;
		public GameElementType rewardType;
		public string key;
		public int amount;

		public CountdownLabel countdown;
		public CountdownImageFill countdownProgressBar;
		public UnityEngine.UI.Image inactiveButton;

		[Inject]
		public GeneralParameterConfigModel generalParametersConfigModel { get; set; }

		[Inject]
		public RewardedAdResultSignal rewardedAdResultSignal { get; set; }

		/// <summary>
		/// −1 leaves timeUntilNextAvailableRV negative, so the ad is available from the start.
		/// </summary>
		static int nextAvailableTimestamp = -1;

		public static int timeUntilNextAvailableRV
		{
			get { return nextAvailableTimestamp - GetCurrentTimestamp(); }
		}

		private int _videoAdTimer;
		public int videoAdTimer
		{
			get
			{
				return _videoAdTimer;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();

			// Cooldown length from config, 10 s by default.
			_videoAdTimer = generalParametersConfigModel.GetInt("VideoAdTimer", 10);

			// Only the label's completion hides the overlay; the progress bar's event is not used.
			countdown.OnCountdownComplete += OnCountdownComplete;
		}

		protected override void OnRegister()
		{
			base.OnRegister ();
		
			rewardedAdResultSignal.AddListener(OnRewardedAdResult);
			
			UpdateCountdown();
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			
			rewardedAdResultSignal.RemoveListener(OnRewardedAdResult);
		}

		void OnApplicationPause(bool pause)
		{
			// The countdowns do not advance while the app is suspended, so on resume they are
			// reset from the wall clock.
			if (!pause)
				UpdateCountdown();
		}

		#region Callbacks

		public void ShowRewardedAd()
		{
			if (timeUntilNextAvailableRV > 0)
			{
				TTCommon.Instance.LogEvent("Store", "Clicks", "Get_Free_Not_Available");
				return;
			}

			TTCommon.Instance.LogEvent("Store", "Clicks", "Get_Free");

			GameElementData gameElementData = new GameElementData(rewardType, key, amount);
			
			RewardedVideoPopup.Show(gameElementData);
			
			// Tool rewards and all other types are logged under different analytics events.
			if (elementType == ElementType.TOOL_ELEMENT_TYPE)
				TTCommon.Instance.LogEvent("RV_Watch_Tool", "Tool", key);
			else
				TTCommon.Instance.LogEvent("RV_Watch_Decorations", "decoration", key);
		}

		private void UpdateCountdown()
		{
			if (timeUntilNextAvailableRV > 0)
			{
				inactiveButton.gameObject.SetActive(true);

				//Set Countdown values, show progress bar and lock;
				countdown.seconds = timeUntilNextAvailableRV;
				countdownProgressBar.seconds = timeUntilNextAvailableRV;
			}
			else 
			{
				inactiveButton.gameObject.SetActive(false);
			}
		}

		private void OnCountdownComplete()
		{
			inactiveButton.gameObject.SetActive(false);
		}

		private void OnRewardedAdResult(bool watched, GameElementData data)
		{
			if (watched)
			{
				// For example, now 1000 with a 10 s timer locks the button until 1010.
				nextAvailableTimestamp = GetCurrentTimestamp() + videoAdTimer;

				inactiveButton.gameObject.SetActive(true);
				
				//Set Countdown values, show progress bar and lock;
				countdown.seconds = videoAdTimer;
				countdownProgressBar.seconds = videoAdTimer;
			}
		}

		private static int GetCurrentTimestamp()
		{
			DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return (int)(DateTime.UtcNow - epochStart).TotalSeconds;		
		}

		#endregion
	}
}
