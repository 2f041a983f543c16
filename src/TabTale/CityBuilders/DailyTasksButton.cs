/*
 * Tracks three randomly chosen goals and opens one of two popups, depending on whether a cooldown
 * end time stored in PlayerPrefs has passed. Each building or thought-bubble signal first goes
 * through EnsureTasks, which loads the saved goals once or rolls new ones. It then raises the
 * matching counter up to its limit and writes every field back with SaveTasks. The popups read the
 * public limits, amounts and progress values, and call Deactivate when the gift is taken or
 * Reactivate to end the cooldown early. All lasting state sits under PlayerPrefs keys that share
 * one prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
	// The daily-tasks HUD button: three tasks (build a building, remove a building, fulfil thought bubbles of one kind),
	// counted from the building and thought-bubble signals and kept in PlayerPrefs. Collecting the gift starts a
	// cooldown; a rewarded video can skip it. Shown from city level 3.
	public class DailyTasksButton : GameView
	{
		private const string kActivePopupPrefabPath = "Prefabs/UI/DailyTasksPopupActive";
		private const string kDisabledPopupPrefabPath = "Prefabs/UI/DailyTasksPopupDisabled";
		private const string kKeyPrefix = "DailyTasks";
		private const string kDisabledUntilKey = "DailyTasksDisabledUntil";	// DateTime.ToBinary (UTC) as a decimal string

		private enum ThoughtBubbleTask { Clean, Trim, Help }
		/// <summary>
		/// Indexed by the enum's integer value, so its order must stay Clean, Trim, Help.
		/// </summary>
		private static readonly string[] thoughtBubbleTaskNames = { "Clean", "Trim", "Help" };

		[Inject] public ConstructedBuildingSignal constructedBuildingSignal { get; set; }
		[Inject] public DestroyedBuildingSignal destroyedBuildingSignal { get; set; }
		[Inject] public ThoughtBubbleFulfilledSignal thoughtBubbleFulfilledSignal { get; set; }
		[Inject] public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
		[Inject] public RecipeManager recipeManager { get; set; }
		[Inject] public SoundManager soundManager { get; set; }

		public Image iconImage;
		public Image backgroundImage;
		public Button backgroundButton;

		[SerializeField] private Sprite cleanSprite;
		[SerializeField] private Sprite trimSprite;
		[SerializeField] private Sprite helpSprite;

		/// <summary>
		/// Public so the active popup can show them; amounts only count up to their limit, and
		/// NewTasks resets them to zero.
		/// </summary>
		[HideInInspector] public int limitConstructedBuilding;
		[HideInInspector] public int limitDestroyedBuilding;
		[HideInInspector] public int limitThoughtBubble;
		[HideInInspector] public int amountConstructedBuilding;
		[HideInInspector] public int amountDestroyedBuilding;
		[HideInInspector] public int amountThoughtBubble;
		[HideInInspector] public Recipe targetConstructedRecipe;
		[HideInInspector] public Recipe targetDestroyedRecipe;

		/// <summary>
		/// Saved as an int and clamped to 0..2 on load; a stored 5, for example, is read as Help.
		/// </summary>
		private ThoughtBubbleTask thoughtBubbleTask;
		/// <summary>
		/// Once set, saved values are not read from PlayerPrefs again by this instance; the
		/// in-memory fields win.
		/// </summary>
		private bool tasksLoaded;
		private bool tutorialHandShown;

		/// <summary>
		/// Each value runs from 0 to 1 through Progress; for example, 2 of 3 gives about 0.67.
		/// </summary>
		public float progressConstructedBuilding { get { return Progress(amountConstructedBuilding, limitConstructedBuilding); } }
		public float progressDestroyedBuilding { get { return Progress(amountDestroyedBuilding, limitDestroyedBuilding); } }
		public float progressThoughtBubble { get { return Progress(amountThoughtBubble, limitThoughtBubble); } }

		/// <summary>
		/// Reads PlayerPrefs on every call, so a cooldown set or cleared elsewhere shows at once.
		/// </summary>
		public bool isDisabled { get { return GetDisabledTimeRemaining() > TimeSpan.Zero; } }

		protected override void OnRegister()
		{
			base.OnRegister();

			// Paired with the removals in OnUnRegister, so counters only move while the view is
			// registered.
			constructedBuildingSignal.AddListener(OnConstructedBuilding);
			destroyedBuildingSignal.AddListener(OnDestroyedBuilding);
			thoughtBubbleFulfilledSignal.AddListener(OnThoughtBubbleFulfilled);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			constructedBuildingSignal.RemoveListener(OnConstructedBuilding);
			destroyedBuildingSignal.RemoveListener(OnDestroyedBuilding);
			thoughtBubbleFulfilledSignal.RemoveListener(OnThoughtBubbleFulfilled);
		}

		protected override void Start()
		{
			base.Start();

			StartCoroutine(ShowIfUnlockedRoutine());
		}

		// One frame later, so the city (and its level) is loaded.
		private IEnumerator ShowIfUnlockedRoutine()
		{
			yield return null;

			// Disabling the button as well as the images makes a locked button unclickable, not
			// just invisible.
			bool unlocked = CityViewController.Instance.rewardButtonView.currentLevel > 2;
			iconImage.enabled = unlocked;
			backgroundImage.enabled = unlocked;
			backgroundButton.enabled = unlocked;
		}

		// Wired to backgroundButton.
		public void DailyTasksClick()
		{
			// Clicks are ignored while Unity time is stopped.
			if (Time.timeScale == 0f)
			{
				return;
			}

			if (tutorialHandShown)
			{
				tutorialHandShown = false;
				CityViewController.Instance.tutorialHand.Hide();
			}

			PunchButton(transform);
			PlaySound("UI/generic_button_click");
			ShowPopup();
		}

		public void ShowInitialTutorial()
		{
			TutorialHand hand = CityViewController.Instance.tutorialHand;
			tutorialHandShown = true;
			hand.Show();
			hand.Point(gameObject, 0f, 0f);
			PunchButton(transform);
		}

		public void ShowPopup()
		{
			// Outside the cooldown, the active popup opens only if EnsureTasks found a
			// construction target, so with no building recipes a click shows nothing.
			if (isDisabled)
			{
				CreatePopup(kDisabledPopupPrefabPath).GetComponent<DailyTasksPopupDisabled>().dailyTasksButton = this;
			}
			else if (EnsureTasks())
			{
				CreatePopup(kActivePopupPrefabPath).GetComponent<DailyTasksPopupActive>().Initialize(this);
			}
		}

		// The gift was collected: clear the tasks and start the cooldown.
		public void Deactivate()
		{
			// The cooldown length is the DailyTasksCooldown parameter in seconds, defaulting to
			// 86400 (24 hours).
			DateTime until = DateTime.UtcNow.AddSeconds(generalParameterConfigModel.GetInt("DailyTasksCooldown", 24 * 60 * 60));
			PlayerPrefs.SetString(kDisabledUntilKey, until.ToBinary().ToString(CultureInfo.InvariantCulture));
			// Null targets are saved as empty ids, so the first EnsureTasks after the cooldown
			// rolls fresh tasks.
			targetConstructedRecipe = null;
			targetDestroyedRecipe = null;
			SaveTasks();
		}

		// The cooldown was skipped by a rewarded video: new tasks start now.
		public void Reactivate()
		{
			PlayerPrefs.DeleteKey(kDisabledUntilKey);
			// NewTasks zeroes all amounts, so earlier progress is not carried over.
			NewTasks();
		}

		public TimeSpan GetDisabledTimeRemaining()
		{
			long binary;
			string stored = PlayerPrefs.GetString(kDisabledUntilKey, string.Empty);
			// A missing key reads as the empty string, fails to parse and means no cooldown.
			if (!long.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
			{
				return TimeSpan.Zero;
			}
			TimeSpan remaining = DateTime.FromBinary(binary) - DateTime.UtcNow;
			// A moment already past clamps to zero, which turns isDisabled false.
			return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
		}

		public string GetStringForThoughtBubble()
		{
			return thoughtBubbleTaskNames[(int)thoughtBubbleTask];
		}

		public Sprite GetSpriteForThoughtBubble()
		{
			switch (thoughtBubbleTask)
			{
				case ThoughtBubbleTask.Clean:
					return cleanSprite;
				case ThoughtBubbleTask.Trim:
					return trimSprite;
				default:
					return helpSprite;
			}
		}

		private void OnConstructedBuilding(BuildingView building)
		{
			// EnsureTasks runs before the recipe check so the first event loads or creates the
			// target; during the cooldown it returns false and nothing is counted.
			if (building != null && EnsureTasks() && IsRecipe(building.recipe, targetConstructedRecipe) && amountConstructedBuilding < limitConstructedBuilding)
			{
				amountConstructedBuilding++;
				TaskProgressed();
			}
		}

		private void OnDestroyedBuilding(BuildingView building)
		{
			if (building != null && EnsureTasks() && IsRecipe(building.recipe, targetDestroyedRecipe) && amountDestroyedBuilding < limitDestroyedBuilding)
			{
				amountDestroyedBuilding++;
				TaskProgressed();
			}
		}

		// The bubble is already destroyed when its wish is fulfilled (Unity's == calls it null), its fields still readable.
		private void OnThoughtBubbleFulfilled(ThoughtBubbleView thoughtBubble)
		{
			if (ReferenceEquals(thoughtBubble, null))
			{
				return;
			}

			// Any bubble that is not a building request counts as Help; a building request counts
			// as Clean for CleanBuilding and as Trim for every other request type.
			ThoughtBubbleTask task = ThoughtBubbleTask.Help;
			if (thoughtBubble.thoughtBubbleType == ThoughtBubbleView.ThoughtBubbleType.BuildingRequest)
			{
				task = thoughtBubble.buildingRequestType == ThoughtBubbleView.BuildingRequestType.CleanBuilding ? ThoughtBubbleTask.Clean : ThoughtBubbleTask.Trim;
			}

			if (EnsureTasks() && task == thoughtBubbleTask && amountThoughtBubble < limitThoughtBubble)
			{
				amountThoughtBubble++;
				TaskProgressed();
			}
		}

		private void TaskProgressed()
		{
			SaveTasks();
			// The punch plays only when the button is visible, which ShowIfUnlockedRoutine
			// decides.
			if (iconImage.enabled)
			{
				PunchButton(transform);
			}
		}

		// Loads the saved tasks, or makes new ones when there are none; false while cooling down or without recipes.
		private bool EnsureTasks()
		{
			if (isDisabled)
			{
				return false;
			}

			if (!tasksLoaded)
			{
				tasksLoaded = true;
				targetConstructedRecipe = LoadRecipe("ConstructedRecipe");
				targetDestroyedRecipe = LoadRecipe("DestroyedRecipe");
				limitConstructedBuilding = PlayerPrefs.GetInt(kKeyPrefix + "ConstructedLimit", 0);
				limitDestroyedBuilding = PlayerPrefs.GetInt(kKeyPrefix + "DestroyedLimit", 0);
				limitThoughtBubble = PlayerPrefs.GetInt(kKeyPrefix + "ThoughtBubbleLimit", 0);
				amountConstructedBuilding = PlayerPrefs.GetInt(kKeyPrefix + "ConstructedAmount", 0);
				amountDestroyedBuilding = PlayerPrefs.GetInt(kKeyPrefix + "DestroyedAmount", 0);
				amountThoughtBubble = PlayerPrefs.GetInt(kKeyPrefix + "ThoughtBubbleAmount", 0);
				thoughtBubbleTask = (ThoughtBubbleTask)Mathf.Clamp(PlayerPrefs.GetInt(kKeyPrefix + "ThoughtBubbleTask", 0), 0, 2);
			}

			// A missing target or a limit of zero or less, as after Deactivate or with empty
			// prefs, rolls a fresh set.
			if (targetConstructedRecipe == null || targetDestroyedRecipe == null || limitConstructedBuilding <= 0 || limitDestroyedBuilding <= 0 || limitThoughtBubble <= 0)
			{
				NewTasks();
			}

			// False only when no building recipe could be chosen.
			return targetConstructedRecipe != null;
		}

		// Build any building; remove one that stands in the city if there is one; a thought-bubble kind the city can ask for.
		private void NewTasks()
		{
			// Set here too so a later EnsureTasks does not overwrite the new tasks with older
			// saved values.
			tasksLoaded = true;

			List<Recipe> buildings = recipeManager.AllRecipes().FindAll(r => r.group >= Recipe.RecipeGroup.Group1 && r.group <= Recipe.RecipeGroup.Group5);
			List<Recipe> standing = new List<Recipe>();
			// Help is always possible; Clean and Trim are each added at most once, when some
			// building's recipe matches that request type.
			List<ThoughtBubbleTask> tasks = new List<ThoughtBubbleTask>() { ThoughtBubbleTask.Help };
			foreach (BuildingView building in BuildingView.allBuildings)
			{
				if (building == null || building.recipe == null)
				{
					continue;
				}
				// Added once per standing building, so recipes with more buildings are likelier
				// removal targets.
				if (buildings.Contains(building.recipe))
				{
					standing.Add(building.recipe);
				}
				if (!tasks.Contains(ThoughtBubbleTask.Clean) && recipeManager.RecipeMatchesRequestType(building.recipe, ThoughtBubbleView.BuildingRequestType.CleanBuilding))
				{
					tasks.Add(ThoughtBubbleTask.Clean);
				}
				if (!tasks.Contains(ThoughtBubbleTask.Trim) && recipeManager.RecipeMatchesRequestType(building.recipe, ThoughtBubbleView.BuildingRequestType.TrimTree))
				{
					tasks.Add(ThoughtBubbleTask.Trim);
				}
			}

			// Nothing is saved here, so EnsureTasks returns false and tries again on its next
			// call.
			if (buildings.Count == 0)
			{
				targetConstructedRecipe = null;
				targetDestroyedRecipe = null;
				return;
			}

			targetConstructedRecipe = buildings[UnityEngine.Random.Range(0, buildings.Count)];
			// When no building of those groups stands in the city, the removal target is drawn
			// from all of them.
			List<Recipe> removable = standing.Count > 0 ? standing : buildings;
			targetDestroyedRecipe = removable[UnityEngine.Random.Range(0, removable.Count)];
			thoughtBubbleTask = tasks[UnityEngine.Random.Range(0, tasks.Count)];

			// Unity's integer Random.Range excludes its upper bound: building limits are 1 to 3
			// and the bubble limit 2 to 4.
			limitConstructedBuilding = UnityEngine.Random.Range(1, 4);
			limitDestroyedBuilding = UnityEngine.Random.Range(1, 4);
			limitThoughtBubble = UnityEngine.Random.Range(2, 5);
			amountConstructedBuilding = 0;
			amountDestroyedBuilding = 0;
			amountThoughtBubble = 0;

			SaveTasks();
		}

		private void SaveTasks()
		{
			PlayerPrefs.SetString(kKeyPrefix + "ConstructedRecipe", targetConstructedRecipe != null ? targetConstructedRecipe.id : string.Empty);
			PlayerPrefs.SetString(kKeyPrefix + "DestroyedRecipe", targetDestroyedRecipe != null ? targetDestroyedRecipe.id : string.Empty);
			PlayerPrefs.SetInt(kKeyPrefix + "ConstructedLimit", limitConstructedBuilding);
			PlayerPrefs.SetInt(kKeyPrefix + "DestroyedLimit", limitDestroyedBuilding);
			PlayerPrefs.SetInt(kKeyPrefix + "ThoughtBubbleLimit", limitThoughtBubble);
			PlayerPrefs.SetInt(kKeyPrefix + "ConstructedAmount", amountConstructedBuilding);
			PlayerPrefs.SetInt(kKeyPrefix + "DestroyedAmount", amountDestroyedBuilding);
			PlayerPrefs.SetInt(kKeyPrefix + "ThoughtBubbleAmount", amountThoughtBubble);
			PlayerPrefs.SetInt(kKeyPrefix + "ThoughtBubbleTask", (int)thoughtBubbleTask);
			// Written to disk at once so progress survives the app closing.
			PlayerPrefs.Save();
		}

		private Recipe LoadRecipe(string key)
		{
			string id = PlayerPrefs.GetString(kKeyPrefix + key, string.Empty);
			return string.IsNullOrEmpty(id) ? null : recipeManager.RecipeForRecipeID(id, false);
		}

		private static bool IsRecipe(Recipe recipe, Recipe target)
		{
			// Compares ids, not references, so a recipe loaded from prefs still matches the one on
			// a building.
			return recipe != null && target != null && recipe.id == target.id;
		}

		private static float Progress(int amount, int limit)
		{
			// A limit of zero or less counts as complete, and any amount at or above the limit
			// gives exactly 1.
			return limit <= 0 || amount >= limit ? 1f : (float)amount / limit;
		}

		private GameObject CreatePopup(string path)
		{
			GameObject popupObj = Instantiate(Resources.Load<GameObject>(path));
			// SetParent keeps the world transform by default, so scale and position are reset
			// afterwards to put the popup at the canvas origin.
			popupObj.transform.SetParent(GameObject.Find("PopupCanvas").transform);
			popupObj.transform.localScale = Vector3.one;
			popupObj.transform.localPosition = Vector3.zero;
			return popupObj;
		}

		private void PunchButton(Transform t)
		{
			// Skipped while a tween on this transform runs, so quick repeated calls don't stack
			// scale changes.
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
