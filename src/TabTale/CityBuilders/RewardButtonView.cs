using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using MiniJSON;

namespace TabTale.CityBuilders
{
	// The happiness jar with the city level and the present, and the surprise-building slot of the element menu.
	// Happiness tokens fill the jar and raise the city level (saved in CityData.level, the jar's count in PlayerPrefs).
	// The reward timer readies the present (RewardReadySignal); opening it shows the reward unbox popup, whose last
	// card puts a surprise building into the slot; tapping the slot selects it for placement. Each surprise building
	// placed is a rate-us satisfaction point, the first one forced (it asks for a rating).
	public class RewardButtonView : GameView
	{
		private const string kRewardUnboxPopupPrefabPath = "Prefabs/UI/RewardUnboxPopupView";
		private const string kCityHappinessKey = "CityHappiness";
		private const string kRewardQuantityKey = "RewardBuildingQuantity";
		private const string kRewardItemTypeKey = "RewardBuildingItemType";
		private const string defaultHappinessTargets = "[5, 10, 15, 20, 25, 30]";

		[Inject] public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
		[Inject] public RewardTimeStateModel rewardTimeStateModel { get; set; }
		[Inject] public CityStateModel cityStateModel { get; set; }
		[Inject] public TutorialStateModel tutorialStateModel { get; set; }
		[Inject] public RecipeManager recipeManager { get; set; }
		[Inject] public RewardTimer rewardTimer { get; set; }
		[Inject] public RewardReadySignal rewardReadySignal { get; set; }
		[Inject] public RewardConsumedSignal rewardConsumedSignal { get; set; }
		[Inject] public RewardClickedSignal rewardClickedSignal { get; set; }
		[Inject] public SoundManager soundManager { get; set; }
		[Inject] public RateUsManager rateUsManager { get; set; }

		// Surprise-building slot in the element menu
		public Image baseImage;
		public Image rewardBuildingBackgroundImage;
		public Image rewardBuildingImage;
		public Image quantityIcon;
		public Text quantityText;

		// Happiness jar, city level and present
		public GameObject happinessMeterObj;
		public Image happinessFillImage;
		public Image cityLevelIcon;
		public Text cityLevelText;
		public Image fullBoxImage;
		public Image grayBoxImage;

		[HideInInspector] public bool tutorialInProgress;
		[HideInInspector] public bool isRewardReady;

		private bool loaded;
		private int cityIndex = -1;
		private int level = 1;
		private int happiness;
		private float partialHappiness;
		private int rewardQuantity;
		private RewardItemType rewardItemType = RewardItemType.Empty;
		private bool placementTutorialActive;

		public int currentLevel
		{
			get
			{
				Load();
				return level;
			}
		}

		public int currentHappiness
		{
			get
			{
				Load();
				return happiness;
			}
			set
			{
				Load();
				happiness = Mathf.Max(0, value);
				for (int target = GetHappinessTarget(level); happiness >= target; target = GetHappinessTarget(level))
				{
					happiness -= target;
					level++;
				}
				Save();
				UpdateHappinessMeter();
				PunchButton(cityLevelIcon.transform);
			}
		}

		public int currentRewardQuantity
		{
			get
			{
				return rewardQuantity;
			}
			set
			{
				rewardQuantity = Mathf.Max(0, value);
				if (rewardQuantity > 0 && rewardItemType == RewardItemType.Empty)
				{
					rewardItemType = RandomRewardItemType();
				}
				PlayerPrefs.SetInt(kRewardQuantityKey, rewardQuantity);
				PlayerPrefs.SetInt(kRewardItemTypeKey, (int)rewardItemType);
				PlayerPrefs.Save();
				UpdateRewardSlot();
			}
		}

		protected override void OnRegister()
		{
			base.OnRegister();

			rewardReadySignal.AddListener(OnRewardReady);
			rewardConsumedSignal.AddListener(OnRewardConsumed);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			rewardReadySignal.RemoveListener(OnRewardReady);
			rewardConsumedSignal.RemoveListener(OnRewardConsumed);
		}

		protected override void Start()
		{
			base.Start();

			if (tutorialStateModel.CurrentTutorial >= 2)
			{
				happinessMeterObj.SetActive(true);
			}

			Load();
			UpdateHappinessMeter();
			rewardQuantity = PlayerPrefs.GetInt(kRewardQuantityKey, 0);
			rewardItemType = (RewardItemType)PlayerPrefs.GetInt(kRewardItemTypeKey, (int)RewardItemType.Empty);
			quantityText.text = rewardQuantity.ToString();
			if (rewardQuantity > 0 && GroundElementMenuView.Instance != null)
			{
				GroundElementMenuView.Instance.StartCoroutine(GroundElementMenuView.Instance.RevealRewardButtonRoutine(true));
			}
			UpdatePresent();

			// Resume the saved countdown; with none saved, start the next one unless a surprise building still waits
			// to be placed (placing it restarts the timer through RewardTimerLoop).
			if (rewardTimeStateModel.RewardStartTime > 0 && rewardTimeStateModel.RewardSeconds > 0)
			{
				rewardTimer.SetTimer(rewardTimeStateModel.RewardStartTime, rewardTimeStateModel.RewardSeconds);
			}
			else if (rewardQuantity == 0)
			{
				rewardTimer.SetTimer(RewardTimer.GetCurrentTimestamp(), rewardTimer.GetDurationForNumber(rewardTimeStateModel.RewardsReceived));
			}
			else
			{
				rewardTimer.SetTimer(0, 0);
			}
		}

		// Adds a fraction of a happiness token; true when the fractions add up to one whole extra token.
		public bool AddPartialHappiness(float fraction)
		{
			partialHappiness += fraction;
			if (partialHappiness >= 1f)
			{
				partialHappiness -= 1f;
				return true;
			}
			return false;
		}

		// isBonus: a gift from elsewhere (daily tasks) that leaves the present and the reward timer as they are.
		public void ShowRewardUnboxPopup(bool isBonus)
		{
			if (RewardUnboxPopupView.IsShown)
			{
				return;
			}

			if (!isBonus)
			{
				isRewardReady = false;
				rewardTimer.SetTimer(0, 0);
				UpdatePresent();
			}

			GameObject popupObj = Instantiate(Resources.Load<GameObject>(kRewardUnboxPopupPrefabPath));
			popupObj.transform.SetParent(GameObject.Find("PopupCanvas").transform);
			popupObj.transform.localScale = Vector3.one;
			popupObj.transform.localPosition = Vector3.zero;
			popupObj.GetComponent<RewardUnboxPopupView>().rewardButtonView = this;
		}

		// Points the tutorial hand at the slot until the surprise building is picked.
		public void ShowRewardPlacementTutorial()
		{
			TutorialHand hand = CityViewController.Instance.tutorialHand;
			tutorialInProgress = true;
			placementTutorialActive = true;
			hand.Show();
			hand.Point(gameObject, 0f, 0f);
		}

		// Wired to the present in the happiness jar.
		public void PresentClick()
		{
			if (!isRewardReady)
			{
				return;
			}

			PlaySound("UI/generic_button_click");
			PunchButton(fullBoxImage.transform);
			ShowRewardUnboxPopup(false);
		}

		// Wired to the slot's Button: selects the surprise building for placement.
		public void RewardButtonClick()
		{
			if (rewardQuantity <= 0)
			{
				return;
			}

			PlaySound("UI/generic_button_click");
			PunchButton(transform);

			if (placementTutorialActive)
			{
				placementTutorialActive = false;
				tutorialInProgress = false;
				CityViewController.Instance.tutorialHand.Hide();
			}

			rewardClickedSignal.Dispatch(rewardItemType);
		}

		private void OnRewardReady(RewardItemType type)
		{
			if (type != RewardItemType.Empty)
			{
				rewardItemType = type;
				PlayerPrefs.SetInt(kRewardItemTypeKey, (int)rewardItemType);
				PlayerPrefs.Save();
			}

			isRewardReady = true;
			UpdatePresent();
			PunchButton(fullBoxImage.transform);
		}

		private void OnRewardConsumed(RewardItemType type)
		{
			rateUsManager.AddSatisfactionPoints(1, true);

			if (rewardQuantity > 0)
			{
				currentRewardQuantity--;
			}

			if (rewardQuantity == 0)
			{
				rewardClickedSignal.Dispatch(RewardItemType.Empty);
			}
		}

		private void Load()
		{
			if (loaded || cityStateModel == null || CityViewController.Instance == null)
			{
				return;
			}

			int index = CityViewController.Instance.cityIndex;
			CityData city = cityStateModel.GetCity(index);
			if (city == null)
			{
				return;
			}

			loaded = true;
			cityIndex = index;
			level = Mathf.Max(1, city.level);
			// A city at level 0 is new or was reset, so a count left in PlayerPrefs is stale.
			happiness = city.level > 0 ? PlayerPrefs.GetInt(kCityHappinessKey + index, 0) : 0;
			UpdateHappinessMeter();
		}

		private void Save()
		{
			CityData city = loaded ? cityStateModel.GetCity(cityIndex) : null;
			if (city == null)
			{
				return;
			}

			city.level = level;
			cityStateModel.Save_();
			PlayerPrefs.SetInt(kCityHappinessKey + cityIndex, happiness);
			PlayerPrefs.Save();
		}

		// Tokens needed to go from forLevel to the next; the last entry repeats.
		private int GetHappinessTarget(int forLevel)
		{
			IList targets = Json.Deserialize(generalParameterConfigModel.GetString("HappinessLevelTargets", defaultHappinessTargets)) as IList;
			if (targets == null || targets.Count == 0)
			{
				targets = Json.Deserialize(defaultHappinessTargets) as IList;
			}
			return Mathf.Max(1, Convert.ToInt32(targets[Mathf.Clamp(forLevel - 1, 0, targets.Count - 1)]));
		}

		private RewardItemType RandomRewardItemType()
		{
			List<Recipe> rewards = recipeManager.AllRewards();
			if (rewards == null || rewards.Count == 0)
			{
				return RewardItemType.Empty;
			}
			return rewards[UnityEngine.Random.Range(0, rewards.Count)].rewardItemType;
		}

		private void UpdateHappinessMeter()
		{
			cityLevelText.text = level.ToString();
			happinessFillImage.fillAmount = (float)happiness / GetHappinessTarget(level);
		}

		private void UpdatePresent()
		{
			fullBoxImage.gameObject.SetActive(isRewardReady);
			grayBoxImage.gameObject.SetActive(!isRewardReady);
		}

		private void UpdateRewardSlot()
		{
			quantityText.text = rewardQuantity.ToString();
			if (rewardQuantity == 0 && baseImage.enabled && GroundElementMenuView.Instance != null)
			{
				GroundElementMenuView.Instance.StartCoroutine(GroundElementMenuView.Instance.HideRewardButtonRoutine());
			}
		}

		private void PunchButton(Transform t)
		{
			if (Go.tweensWithTarget(t).Count == 0)
			{
				GoTweenConfig config = new GoTweenConfig()
					.setEaseType(GoEaseType.Punch)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.scale(new Vector3(0.15f, 0.15f, 0.15f), true)
					.setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, config);
			}
		}

		private void PlaySound(string path)
		{
			List<string> sounds = new List<string>();
			sounds.Add(path);
			soundManager.PlaySound(sounds, SoundLayer.Main, false);
		}
	}
}
