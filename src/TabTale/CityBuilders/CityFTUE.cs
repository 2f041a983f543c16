/*
 * Runs a first-time tutorial that unlocks building types in stages. On registration it starts only
 * when the "FTUEStarted" pref is unset and no buildings exist; otherwise it ends straight away.
 * While the tutorial runs, each new building raises a per-recipe count and UpdateStatus reveals
 * more of the UI. Two chocolate builds reveal candy and sour strip. Then one candy and five sour
 * strips reveal every element, fade the hidden buttons back in and end the tutorial. EndFTUE
 * stores "FTUEEnded", re-enables the element menu buttons and removes the component. Two signals
 * are also declared here, along with RewardTimer: a countdown whose state is mirrored into
 * RewardTimeStateModel and that a RewardTimerLoop component ticks every frame.
 */
using UnityEngine;
using TabTale.Publishing;
using TabTale.Analytics;
using System;
using UnityEngine.UI;
using strange.extensions.mediation.impl;
using UTNotifications;

namespace TabTale.CityBuilders
{
	public class CityFTUE : GameView 
	{		
		[Inject]
		public NewBuildingSignal newBuildingSignal { get; set; }

		public Image backButton;
		public Image decorationButton;
		public Image recipeButton;
		public Image[] rewardButtonImages;
		public Text[] rewardButtonText;
		public Button rewardButton;
		public GroundElementMenuView elementMenuView;
		public GameObject elementsButton;
		public GameObject elementsArrowButton;
		public GroundElementMenuButtonView[] elements;

		/// <summary>
		/// These counts live only in memory. On a later launch "FTUEStarted" is already set, so the
		/// tutorial ends instead of resuming.
		/// </summary>
		private int chocolateCount = 0;
		private int candyCount = 0;
		private int sourStripCount = 0;

		/// <summary>
		/// Each flag stops its stage of UpdateStatus from running more than once.
		/// </summary>
		private bool candySourStripShown = false;
		private bool othersShown = false;

		/// <summary>
		/// Build events are counted only while this is true, and only StartFTUE sets it.
		/// </summary>
		private bool ftueStarted = false;

		/// <summary>
		/// Any nonzero stored value counts as ended.
		/// </summary>
		public static bool FTUEEnded 
		{
			get 
			{
				if (PlayerPrefs.GetInt("FTUEEnded", 0) == 0)
					return false;
				else
					return true;
			}
		}

		protected override void OnRegister() 
		{
			base.OnRegister();

			newBuildingSignal.AddListener(NewBuildingConstructed);
			RunFTUEIfNecessary();
		}

		protected override void OnUnRegister() 
		{
			base.OnUnRegister();

			newBuildingSignal.RemoveListener(NewBuildingConstructed);
		}

		private void RunFTUEIfNecessary()
		{
			bool firstTime = PlayerPrefs.GetInt("FTUEStarted", 0) == 0;
			bool noBuildings = BuildingView.allBuildings.Count == 0;

			// Both checks must pass. An unset pref with buildings already present still ends the
			// tutorial.
			if (firstTime && noBuildings == true)
				StartFTUE();
			else
				EndFTUE();
		}

		private void StartFTUE()
		{
			PlayerPrefs.SetInt("FTUEStarted", 1);

			ftueStarted = true;

			// Alpha 0 hides each image and its disabled Button blocks clicks. The second stage of
			// UpdateStatus reverses both.
			backButton.color = new Color(1, 1, 1, 0);
			backButton.GetComponent<Button>().enabled = false;

			rewardButton.enabled = false;
			
			foreach (Image image in rewardButtonImages)
			{
				image.color = new Color(1, 1, 1, 0);
			}

			foreach (Text text in rewardButtonText)
			{
				text.color = new Color(1, 1, 1, 0);
			}

			decorationButton.color = new Color(1, 1, 1, 0);
			decorationButton.GetComponent<Button>().enabled = false;

			recipeButton.color = new Color(1, 1, 1, 0);
			// The recipe button's Button sits on a parent object, not on the image itself.
			recipeButton.GetComponentInParent<Button>().enabled = false;

			// Only the chocolate cube element stays visible at the start.
			for (int i = 0; i < elements.Length; i++)
			{
				if (elements[i].elementType == GroundElementType.ChocolateCube)
				{
					elements[i].gameObject.SetActive(true);
				}
				else
				{
					elements[i].gameObject.SetActive(false);
				}
			}

			// The menu limit is 0 here, 2 in the first stage and -1 in the final stage.
			elementMenuView.SetButtonLimit(0);

			// All counts are still zero here, so neither branch matches and nothing changes yet.
			UpdateStatus();
		}

		private void UpdateStatus()
		{
			// Chocolate has been built
			if (chocolateCount >= 2 && !candySourStripShown)
			{
				for (int i = 0; i < elements.Length; i++)
				{
					if (elements[i].elementType == GroundElementType.Candy || elements[i].elementType == GroundElementType.SourStrip)
					{
						elements[i].gameObject.SetActive(true);
					}
				}

				elementMenuView.SetButtonLimit(2);
				candySourStripShown = true;
			}

			// Candy and sour strips have been built
			else if (candyCount >= 1 && sourStripCount >= 5 && !othersShown)
			{
				for (int i = 0; i < elements.Length; i++)
				{
					elements[i].gameObject.SetActive(true);
				}

				elementMenuView.SetButtonLimit(-1);

				backButton.GetComponent<Button>().enabled = true;
				rewardButton.enabled = true;
				decorationButton.GetComponent<Button>().enabled = true;
				recipeButton.GetComponentInParent<Button>().enabled = true;

				// One config tweens every hidden graphic back to opaque white over 0.3 s.
				GoTweenConfig tweenConfig = new GoTweenConfig().colorProp("color", Color.white);

				Go.to(backButton, 0.3f, tweenConfig);
				Go.to(decorationButton, 0.3f, tweenConfig);
				Go.to(recipeButton, 0.3f, tweenConfig);
				
				for (int i = 0; i < rewardButtonImages.Length; i++)
				{
					Go.to(rewardButtonImages[i], 0.3f, tweenConfig);
				}

				for (int i = 0; i < rewardButtonText.Length; i++)
				{
					Go.to(rewardButtonText[i], 0.3f, tweenConfig);
				}

				othersShown = true;

				EndFTUE();
			}
		}

		private void EndFTUE()
		{
			// This is the value read by the static FTUEEnded property.
			PlayerPrefs.SetInt("FTUEEnded", 1);

			// Set back to default state which is that the element menu is always enabled
			elementsButton.GetComponent<Button>().enabled = true;
			elementsArrowButton.GetComponent<Button>().enabled = true;

			// Removes only this component, not its GameObject.
			Destroy(this);
		}

		private void NewBuildingConstructed(BuildingView buildingView)
		{
			if (ftueStarted)
			{
				// Disable element menu
				elementsButton.GetComponent<Button>().enabled = false;
				elementsArrowButton.GetComponent<Button>().enabled = false;
				
				string recipeID = buildingView.recipe.id;

				// Check what has just been built
				if (recipeID ==  "001")
				{
					chocolateCount ++;
				}
				else if (recipeID ==  "009")
				{
					candyCount ++;
				}
				else if (recipeID ==  "025")
				{
					sourStripCount ++;
				}

				UpdateStatus();
			}
		}
	}

	public class ElementDrawerClickedSignal : strange.extensions.signal.impl.Signal<bool>
	{
		public ElementDrawerClickedSignal() 
		{
		}
	}

	public class RewardTimerUpSignal : strange.extensions.signal.impl.Signal
	{
		public RewardTimerUpSignal() 
		{
		}
	}

	/// <summary>
	/// A countdown stored as a start timestamp plus a length in seconds. Update raises
	/// RewardTimerUpSignal once when it reaches zero, and SetTimer rearms it.
	/// </summary>
	public class RewardTimer
	{
		private int startTime;
		private int seconds;
		private int timeOfNextReward;
		private bool timersUp;

		[Inject]
		public GeneralParameterConfigModel generalParametersConfigModel { get; set; }

		[Inject]
		public RewardTimerUpSignal rewardTimerUpSignal { get; set; }

		[Inject]
		public RewardTimeStateModel rewardTimeStateModel { get; set; }

		public RewardTimer(){}

		/// <summary>
		/// Returns whole seconds since the Unix epoch in UTC, with the fraction truncated.
		/// </summary>
		public static int GetCurrentTimestamp()
		{
			DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return (int)(DateTime.UtcNow - epochStart).TotalSeconds;
		}

		public static double GetCurrentTimestampD()
		{
			DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return (DateTime.UtcNow - epochStart).TotalSeconds;
		}

		public void Update()
		{
			if (timersUp == false)
			{
				// A timer that was never set, with a start or length of zero or less, is ignored.
				if (startTime <= 0 || seconds <= 0)
					return;

				int timeLeft = GetSecondsLeft();
				if (timeLeft <= 0)
				{
					timeLeft = 0;
					// Latches, so the signal is not dispatched again until SetTimer resets this
					// flag.
					timersUp = true;

					rewardTimerUpSignal.Dispatch();
				}
			}
		}

		/// <summary>
		/// Config keys with defaults of 180, 360 and 900 s for n = 0, 1 and 2. Any other n uses
		/// 1800 s.
		/// </summary>
		public int GetDurationForNumber(int n)
		{
			if (n == 0)
				return generalParametersConfigModel.GetInt("RewardTimeFirst", 180);
			else if (n == 1)
				return generalParametersConfigModel.GetInt("RewardTimeSecond", 360);
			else if (n == 2)
				return generalParametersConfigModel.GetInt("RewardTimeThird", 900);
			else
				return generalParametersConfigModel.GetInt("RewardTimeDefault", 1800);
		}

		public int GetSecondsLeft()
		{
			// 9999 stands for an unset timer.
			if (startTime <= 0 || seconds <= 0)
				return 9999;

			// For example, start 1000, length 180 and now 1100 give 80. The result goes negative
			// once the time has passed.
			return startTime + seconds - GetCurrentTimestamp();
		}

		public float GetSecondsLeftF()
		{
			if (startTime <= 0 || seconds <= 0)
				return 9999f;

			double timerEnd = startTime + seconds;
			double currentTime = GetCurrentTimestampD();

			return (float)(timerEnd - currentTime);
		}

		public float GetPercentageComplete()
		{
			if (startTime <= 0 || seconds <= 0)
				return 0f;
			
			// With a length of 180 and 45 s left, 45/180 = 0.25 and the result is 0.75. The clamp
			// keeps the result between 0 and 1 when the timer is overdue.
			return 1f - Mathf.Clamp01(GetSecondsLeftF() / seconds);
		}

		/// <summary>
		/// Besides storing the values, mirrors them into the state model and makes sure a loop
		/// component exists to tick the timer.
		/// </summary>
		public void SetTimer(int _startTime, int _seconds)
		{
			this.startTime = _startTime;
			this.seconds = _seconds;

			// Set state
			rewardTimeStateModel.RewardStartTime = startTime;
			rewardTimeStateModel.RewardSeconds = seconds;

			timersUp = false;

			AddTimerLoop();
		}

		public void SpeedUp(int sec)
		{
			// Moving the start earlier shortens the time left by sec. For example, 80 s left
			// becomes 78 after SpeedUp(2).
			startTime -= sec;

			// Set state
			rewardTimeStateModel.RewardStartTime = startTime;
		}

		public bool IsTimerUp()
		{
			return timersUp;
		}

		private void AddTimerLoop()
		{
			// Finds or creates the "RewardTimer" object and adds RewardTimerLoop only if missing,
			// so repeated SetTimer calls do not stack tickers.
			GameObject go = GameObject.Find("RewardTimer");
			if (go == null)
			{
				go = new GameObject();
				go.name = "RewardTimer";
			}

			if (go.GetComponent<RewardTimerLoop>() == null)
				go.AddComponent<RewardTimerLoop>();
		}

		/// <summary>
		/// Pads to two digits: 5 gives "05", 12 gives "12", and 0 or negative gives "00".
		/// </summary>
		private string padInt(int value)
		{
			if (value >= 10)
				return value.ToString();

			if (value <= 0)
				return "00";

			return "0" + value.ToString();
		}
	}
}
