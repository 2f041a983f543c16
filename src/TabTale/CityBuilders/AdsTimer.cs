/*
 * Counts down to the next ad, showing minutes, seconds and a radial fill. At zero it opens the
 * remove-ads offer, logs an analytics event and starts over. The time left is saved to PlayerPrefs
 * when the object is destroyed and read back once by the next Awake, so the countdown carries over
 * between scenes. Tapping the timer also opens the offer, with a punch tween and a click sound.
 */
using System;
using TabTale.Analytics;
using UnityEngine;
using TabTale.Publishing;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class AdsTimer : GameView
	{
		//////////////////////////////////// Inject /////////////////////////////////////

		[Inject]
		public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
		[Inject]
		public IRewardedAds rewardedAds { get; set; }
		[Inject]
		public RateUsManager rateUsManager { get; set; }
		[Inject]
		public SoundManager soundManager { get; set; }
		[Inject]
		public IAnalyticsService analytics { get; set; }

		///////////////////////////////////// SerializeField /////////////////////////////////////
		
		[SerializeField]
		private RewardButtonView rewardButtonView;
		[SerializeField]
		private Image backgroundImage;
		[SerializeField]
		private Text countdownText;
		[SerializeField]
		private Image radialFill;

		////////////////////////////////////// Non Public //////////////////////////////////////
		
		private const string kAdsTimerPreviousKey = "AdsTimerPrevious";

		private float currentSeconds;

		/// <summary>
		/// Reading this has a side effect: a saved value is returned only once and its key is
		/// deleted, so every later read returns the InterstitialTimer config value, for which
		/// GetFloat is given 180.
		/// </summary>
		private float totalSeconds {
			get {
				if(!PlayerPrefs.HasKey(kAdsTimerPreviousKey)) {
					return generalParameterConfigModel.GetFloat("InterstitialTimer", 180);
				} else {
					float countdownLastPreference = PlayerPrefs.GetFloat(kAdsTimerPreviousKey);
					PlayerPrefs.DeleteKey(kAdsTimerPreviousKey);
					PlayerPrefs.Save();
					return countdownLastPreference;
				}
			}
		}

		////////////////////////////////////// Protected //////////////////////////////////////

		protected override void Awake()
		{
			base.Awake();
			currentSeconds = totalSeconds;
		}

		private void Update()
		{
			//Don't count down if the game is paused or a tutorial is in progress
			if (Time.timeScale != 0 && !rewardButtonView.tutorialInProgress && EventSystem.current != null && EventSystem.current.enabled) {
				currentSeconds -= Time.deltaTime;

				//Show interstitial ad if the time is over
				if (currentSeconds <= 0) {
					// The restart reads totalSeconds again, which by now gives the config value
					// rather than any saved one.
					currentSeconds = totalSeconds;
					StorePopupView.ShowRemoveAds(true);

					analytics.LogEvent("Ad_Sponsor_Button_Reached_Count_Zero",
					                new string[] { "Reached", string.Empty });
				}
				else {
					//Update text
					string minutes = Convert.ToString(Mathf.FloorToInt(currentSeconds / 60)).PadLeft(2, '0');
					string seconds = Convert.ToString((int)currentSeconds % 60).PadLeft(2, '0');
					countdownText.text = "Ads in " + minutes + ":" + seconds;

					//Update radial fill animation
					radialFill.fillAmount = (totalSeconds - currentSeconds) / totalSeconds;
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			//Store countdown for next scene
			PlayerPrefs.SetFloat(kAdsTimerPreviousKey, currentSeconds);
			PlayerPrefs.Save();
		}

		private void OnApplicationPause(bool paused)
		{
			// Any time left above 400 seconds is logged as the single bucket "400+".
			if (paused && currentSeconds != 0) {
				var time = currentSeconds.ToString();
				if (currentSeconds > 400)
				{
					time = "400+";
				}

				analytics.LogEvent("Interstitial_Timer_Status_when_back_to_background", 
					new string[] { "Seconds", time });
			}
		}

		//////////////////////// Callbacks ////////////////////////

		public void TimerClick()
		{
			PunchButton(transform);
			PlaySound("UI/generic_button_click");
			StorePopupView.ShowRemoveAds(false);
		}

		//////////////////////// Utilities ////////////////////////

		private void PunchButton(Transform t)
		{
			// A new punch starts only when no tween targets the transform, so quick repeated taps
			// don't stack scale changes.
			if (Go.tweensWithTarget(t, false).Count == 0) {
				GoTweenConfig scaleTweenConfig = new GoTweenConfig().setEaseType(GoEaseType.Punch).scale(new Vector3(0.15f, 0.15f, 0.15f), true).setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, scaleTweenConfig);
			}
		}
		
		private void PlaySound(string path)
		{
			// soundManager.PlaySound takes a list, so the single path is wrapped in one.
			List<string> sounds = new List<string>();
			sounds.Add(path);
			
			soundManager.PlaySound(sounds, SoundLayer.Main, false);
		}
	}
}
