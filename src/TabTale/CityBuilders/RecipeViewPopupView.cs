/*
 * Shows every recipe and reward building as a scrollable list of group headers and building
 * buttons, plus a formula box that lays out the selected building's ingredients and result. Awake
 * hides and shrinks the panel, Start tweens it open and then runs SetupScrollContent, which waits
 * for the recipe manager, builds the rows and slides the list into place. A button click routes
 * through UpdateFormulaBox; a hidden recipe offers a rewarded video or a store popup, and a
 * successful ad or purchase unlocks entries and rebuilds the view. While the popup exists Update
 * holds Time.timeScale at 0, so every tween and wait runs on unscaled time, and OnDestroy sets it
 * back to 1. The flags closeDisabled and recipeClicksDisabled are shared by the tutorial hint
 * methods and the fireworks routine to block closing and clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using TabTale.Publishing;
using TabTale;
using UnityEngine.Purchasing;

namespace TabTale.CityBuilders
{
	/// <summary>
	/// Registers itself with the back-button service in OnRegister, so a back press goes to Close
	/// while the popup is registered.
	/// </summary>
	public class RecipeViewPopupView : GameView, IBackButtonListener {
        [Inject]
        public IBackButtonService backButtonService { get; set; }
        [Inject]
        public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }
        [Inject]
        public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }
        [Inject]
        public IBillingService billingService { get; set; }
        [Inject]
        public ItemConfigModel itemConfigModel { get; set; }
        [Inject]
        public IAPConfigModel iapConfigModel { get; set; }
        [Inject]
        public RecipeManager recipeManager { get; set; }
        [Inject]
        public SoundManager soundManager { get; set; }
        [Inject]
        public CityStateManager cityStateManager { get; set; }
        [Inject]
        public TutorialStateModel tutorialStateModel { get; set; }
        [Inject]
        public TabTale.Publishing.IRewardedAds rewardedAds { get; set; }
        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }
        [Inject]
        public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only when it still refers to this object, so
        /// IsShown reports whether a popup is alive.
        /// </summary>
        private static RecipeViewPopupView instance;

		public static bool IsShown { get { return instance != null; } }

		public Image fade;
		public GameObject background;
		public GameObject closeButton;

		public GameObject recipeViewPopupBuildingButtonPrefab;
        public GameObject recipeViewPopupBuildingButtonBG;
		public GameObject recipeViewPopupBuildingIngredientPrefab;
		public GameObject recipeViewPopupBuildingResultPrefab;
        public GameObject recipeViewPopupSpacerPrefab;
        public GameObject recipeViewPopupGroupNamePrefab;

		public GameObject emptyBuilding;
		public GameObject resultBuilding;
        public GameObject symbolEqual;
        public GameObject symbolPlus;
        public GameObject symbolQuestion;

        public Sprite chocolateCubeSprite;
        public Sprite candySprite;
        public Sprite pinkJuiceSprite;
        public Sprite sourStripSprite;
        public Sprite sodaBubblesSprite;
        public Sprite chocolateCoinSprite;
        public Sprite sugarDustSprite;

		public RectTransform scrollTransform;
        public ScrollRect scrollRect;
		public RectTransform scrollContent;
        public GameObject groupContent;
		public Text loadingText;

		public GridLayoutGroup formulaIngredients;
        public VerticalLayoutGroup formulaResult;
		public GameObject playToWinLocked;
		public GameObject playToWinUnlocked;

		public Material grayscale;

        public Button pinRecipeButton;

        public Button rewardedVideoButton;

        public GameObject blocker;

		TutorialMask tutorialMask;
		TutorialBubble tutorialBubble;
		TutorialHand tutorialHand;

		/// <summary>
		/// Set by ShowHint and read once at the end of SetupScrollContent, so the hint appears only
		/// if ShowHint runs before the list finishes building.
		/// </summary>
		bool showHint = false;
		/// <summary>
		/// Blocks CloseClick, Close and therefore the back button; set by both hints and by
		/// FireworksRoutine, cleared by the hide methods and at the end of the fireworks.
		/// </summary>
		bool closeDisabled = false;
		/// <summary>
		/// While true, building clicks are ignored except a click on the first button while the
		/// first hint is up.
		/// </summary>
		bool recipeClicksDisabled = false;

		[SerializeField] Image scrollHandle;
		[SerializeField] Text discoveredText;
		[SerializeField] Image discoveredFill;

		/// <summary>
		/// Real-time stamp of when a hint appeared; MessageClicked ignores taps within one second
		/// of it.
		/// </summary>
		float messageTime = 0;
		bool messageShown = false;
		bool lockedRecipeHintShown = false;

        [SerializeField] Sprite recipeDiscoverSprite_normal;
        [SerializeField] Sprite recipeDiscoverSprite_noClapper;
        [SerializeField] Sprite recipeUnlockEverythingSprite;

        [SerializeField] Text playToWinBaseText;
        [SerializeField] Text playToWinIconText;

		/// <summary>
		/// Captured in Awake before the fade is made clear, and used by Start as the fade-in
		/// target.
		/// </summary>
		Color originalFadeColor;
		List<Recipe> newRecipes;
		
		bool isBeingDestroyed = false;
        [SerializeField] GameObject fireworksPrefab;

        /// <summary>
        /// The non-reward recipe shown in the formula box; reward recipes and ClearFormulaBox leave
        /// it null. Read by the click filter, the rewarded video flow and the pin button.
        /// </summary>
        Recipe currentRecipe = null;

        /// <summary>
        /// Filled in scroll order, so index 0 is the first button of the first non-empty group,
        /// which the first hint points at.
        /// </summary>
        private List<RecipeViewPopupBuildingButtonView> buildingButtons = new List<RecipeViewPopupBuildingButtonView>();


		/// <summary>
		/// Repeats the guards of Close so that no punch or sound plays when closing is blocked or
		/// already running.
		/// </summary>
		public void CloseClick() {
			if(closeDisabled)
				return;

			if(isBeingDestroyed)
				return;
			
			PunchButton (closeButton.transform);
			PlaySound ( "UI/generic_button_click" );

			Close();
		}


		/// <summary>
		/// isBeingDestroyed makes the first call win, so the close button, back button and pin
		/// button can all call this and only one close animation starts.
		/// </summary>
		private void Close()
		{
			
			if(closeDisabled)
				return;

			if(isBeingDestroyed)
				return;

			isBeingDestroyed = true;

			// Every tween here uses TimeScaleIndependentUpdate because Update keeps Time.timeScale
			// at 0 while the popup is open.
			GoTweenConfig backgroundConfig = new GoTweenConfig ();
			backgroundConfig.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
			backgroundConfig.setEaseType(GoEaseType.CircOut);
			backgroundConfig.scale(Vector3.zero);
			backgroundConfig.setDelay(0.175f);
			
			// The background shrinks to zero over 0.2s after a 0.175s delay, and its completion
			// destroys the popup, which in turn runs OnDestroy.
			Go.to (this.background.transform, 0.2f, backgroundConfig).setOnCompleteHandler((obj) =>
			                                                                      {
				Destroy(this.gameObject);
			});
			
			GoTweenConfig fadeConfig = new GoTweenConfig ();
			fadeConfig.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
			fadeConfig.setEaseType(GoEaseType.CircOut);
			fadeConfig.colorProp("color", Color.clear);
			fadeConfig.setDelay(0.175f);
			
			// The fade to clear runs in parallel with the same delay and duration, so both finish
			// together.
			Go.to (this.fade, 0.2f, fadeConfig);
		}

		/// <summary>
		/// Prepares the closed state that Start animates from: a zero-scaled background, a clear
		/// fade and an empty formula box with its buttons hidden.
		/// </summary>
		protected override void Awake()
		{
			base.Awake ();
			instance = this;
	

			background.transform.localScale = Vector3.zero;

			originalFadeColor = fade.color;
			fade.color = Color.clear;

			ClearFormulaBox ();

			// Looks up the tutorial overlay by scene name, including inactive children, and takes
			// the first component of each type.
			tutorialMask = GameObject.Find ("TutorialCanvas").GetComponentsInChildren<TutorialMask> (true)[0];
			tutorialBubble = GameObject.Find ("TutorialCanvas").GetComponentsInChildren<TutorialBubble> (true)[0];
			tutorialHand = GameObject.Find ("TutorialCanvas").GetComponentsInChildren<TutorialHand> (true)[0];

            // iPhone builds show the unlock-everything sprite and others the discover sprite;
            // HideLockedRecipeHintMessage applies the same choice again.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                rewardedVideoButton.GetComponent<Image>().sprite = recipeUnlockEverythingSprite;
            }
            else
            {
				rewardedVideoButton.GetComponent<Image>().sprite = recipeDiscoverSprite_normal;
            }

			// The close button and scroll handle stay hidden until SetupScrollContent finishes, so
			// the popup cannot be closed while the list is being built.
			closeButton.SetActive (false);
			scrollHandle.gameObject.SetActive (false);
        // Hidden for as long as the popup exists; OnDestroy shows it again.
        CityViewController.Instance.girlRootObj.SetActive (false);
		}



		/// <summary>
		/// Background scales from zero to one and the fade goes to its saved colour after a 0.05s
		/// delay; the list is built only once the background tween completes.
		/// </summary>
		protected override void Start()
		{
			base.Start ();

			// Background
            GoTweenConfig backgroundConfig = new GoTweenConfig ();
            backgroundConfig.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
		    backgroundConfig.setEaseType(GoEaseType.CircOut);
			backgroundConfig.scale(Vector3.one);
			backgroundConfig.setDelay(0.05f);
			
			Go.to (this.background.transform, 0.2f, backgroundConfig).setOnCompleteHandler((obj) =>
			                                                                      {
				this.StartCoroutine(this.SetupScrollContent());
			});

			// Fade
			GoTweenConfig fadeConfig = new GoTweenConfig ();
            fadeConfig.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
			fadeConfig.setEaseType(GoEaseType.CircOut);
			fadeConfig.colorProp("color", this.originalFadeColor);
			fadeConfig.setDelay(0.05f);

			Go.to (this.fade, 0.2f, fadeConfig);

			PlaySound ( "UI/popup_open" );
		}

        /// <summary>
        /// Restores normal game speed, undoing the pause that Update holds while the popup exists.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (instance == this)
                instance = null;

            Time.timeScale = 1;

			CityViewController.Instance.girlRootObj.SetActive (true);
        }

		/// <summary>
		/// Counts recipes plus rewards; a recipe counts when discovered, or when the full version
		/// is bought and it is not a reward, so rewards only count once discovered. Example: 40
		/// recipes and 10 rewards, 12 recipes and 2 rewards discovered, nothing bought:
		/// "DISCOVERED: 14/50" with the fill tweening to 0.28 over 2s; with the full version it
		/// becomes 42/50.
		/// </summary>
		void UpdateDiscoveredBar(bool initializationOnly = false)
		{
			List<Recipe> allRecipes = new List<Recipe>(recipeManager.AllRecipes());
			allRecipes.AddRange (recipeManager.AllRewards ());

			bool fullVersionPurchased = IsFullVersionPurchased ();

			int discoveredCount = 0;

			foreach(Recipe recipe in allRecipes)
			{
				if(recipeManager.IsRecipeDiscovered(recipe) || (fullVersionPurchased && !recipe.isReward))
					discoveredCount++;
			}

			discoveredText.text = "DISCOVERED: " + discoveredCount + "/" + allRecipes.Count.ToString();
			// The fill always restarts from zero, so each call replays the bar animation; with
			// initializationOnly only the text is set and the bar stays empty.
			discoveredFill.fillAmount = 0;

			if(!initializationOnly)
			{
				GoTweenConfig config = new GoTweenConfig ();
				config.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
				config.floatProp("fillAmount", (float)discoveredCount / allRecipes.Count);

				Go.to (discoveredFill, 2.0f, config);
			}
		}

		/// <summary>
		/// Sets the text without animation here; SetupScrollContent animates it later. Listeners
		/// added here are removed in OnUnRegister in matching pairs.
		/// </summary>
		protected override void OnRegister()
		{
			base.OnRegister ();

			UpdateDiscoveredBar (true);

			SubscribeToBackButtonEvent ();
			this.rewardedAdClosedSignal.AddListener(RewardedAdClosed);
            this.iapPurchaseDoneSignal.AddListener(HandleOnPurchasedEvent);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister ();
			
			UnSubscribeFromBackButtonEvent ();
			this.rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
            this.iapPurchaseDoneSignal.RemoveListener(HandleOnPurchasedEvent);
		}

		/// <summary>
		/// Reaches the back-button service through the game root component rather than the injected
		/// backButtonService property.
		/// </summary>
		public void SubscribeToBackButtonEvent()
		{
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService> ().AddListener (this);
		}
		
		public void UnSubscribeFromBackButtonEvent()
		{
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService> ().RemoveListener (this);
		}

		/// <summary>
		/// Returns true even when Close does nothing because closing is disabled or already
		/// running.
		/// </summary>
		public bool HandleBackButtonPress()
		{
			Close ();
			
			return true;
		}

		/// <summary>
		/// Re-applied every frame, so any code that resumes time while the popup is open is paused
		/// again on the next frame.
		/// </summary>
		void Update ()
		{
			if (Time.timeScale > 0)
				Time.timeScale = 0;
		}

		/// <summary>
		/// Also blocks closing at once, before the hint is visible; HideHintMessage lifts it.
		/// </summary>
		public void ShowHint()
		{
			this.closeDisabled = true;
			this.showHint = true;
		}

		/// <summary>
		/// Waits 0.1s of real time, then shows the loading text every frame until the recipe
		/// manager is ready.
		/// </summary>
		System.Collections.IEnumerator SetupScrollContent()
		{
			float currentTime = 0;
			while (currentTime < 0.1f) 
			{
				currentTime += Time.unscaledDeltaTime;
				yield return null;
			}

			while (!recipeManager.IsReady ())
			{
				loadingText.gameObject.SetActive(true);
				yield return null;
			}

			// Buckets recipes and rewards by their group field before building rows.
			Dictionary<Recipe.RecipeGroup, List<Recipe>> groupedRecipes = new Dictionary<Recipe.RecipeGroup, List<Recipe>>();
			List<Recipe> allRecipes = new List<Recipe>(recipeManager.AllRecipes ());
			allRecipes.AddRange (recipeManager.AllRewards ());
			for(int i = 0; i < allRecipes.Count; i++)
			{
				Recipe recipe = allRecipes [i];
				if(!groupedRecipes.ContainsKey(recipe.group))
				{
					groupedRecipes[recipe.group] = new List<Recipe>();
				}
				groupedRecipes [recipe.group].Add (recipe);
			}

			// order rewards by level
			groupedRecipes[Recipe.RecipeGroup.Reward] = groupedRecipes[Recipe.RecipeGroup.Reward].OrderBy(recipe => recipe.rewardLevel).ToList();

			// Groups are visited in enum declaration order, which fixes the order of sections in
			// the scroll list.
			Recipe.RecipeGroup[] groups = (Recipe.RecipeGroup[])System.Enum.GetValues(typeof(Recipe.RecipeGroup));

			// Cleared here because SetupScrollContent runs again after a purchase.
			buildingButtons.Clear();
			// Groups absent from this table get an empty header text.
			Dictionary<Recipe.RecipeGroup, string> recipeGroupNameDict = new Dictionary<Recipe.RecipeGroup, string>(){
				{ Recipe.RecipeGroup.Group1, "Common Buildings" },
				{ Recipe.RecipeGroup.Group2, "Advanced Buildings" },
				{ Recipe.RecipeGroup.Group3, "Rare Buildings" },
				{ Recipe.RecipeGroup.Group4, "Epic Buildings" },
				{ Recipe.RecipeGroup.Group5, "Mega Buildings" },
                { Recipe.RecipeGroup.Reward, "Surprise Buildings" }

			};

			for (int i = 0; i < groups.Length; i++)
			{
				Recipe.RecipeGroup group = groups [i];

				List<Recipe> recipes = null;
				groupedRecipes.TryGetValue (group, out recipes);

				// Groups with no recipes get neither a header nor a row.
				if (recipes == null || recipes.Count == 0)
					continue;
				
				// The header row is a copy of groupContent with 85-unit cells, a final padding of
				// RectOffset(0, 0, 0, -20) and lower-left alignment, which pulls the title down
				// towards the buttons below it.
				GameObject nameContent = GameObject.Instantiate (groupContent);
				nameContent.transform.SetParent (scrollContent);
				// After reparenting, z is reset to 0 and scale to one so the copy lies flat in the
				// canvas; every instantiated element in this class repeats this pattern.
				nameContent.transform.localPosition = new Vector3 (nameContent.transform.localPosition.x, nameContent.transform.localPosition.y, 0);
				nameContent.transform.localScale = Vector3.one;
				nameContent.SetActive (true);
				GridLayoutGroup nameGrid = nameContent.GetComponent<GridLayoutGroup> ();

				nameGrid.padding.top = 0;
				nameGrid.padding.bottom = 0;

				nameGrid.cellSize = new Vector2 (nameGrid.cellSize.x, 85);

				nameGrid.padding = new RectOffset (0, 0, 0, -20);
				nameGrid.childAlignment = TextAnchor.LowerLeft;

				GameObject nameObj = GameObject.Instantiate (recipeViewPopupGroupNamePrefab);
				nameObj.transform.SetParent (nameContent.transform);
				nameObj.transform.localPosition = new Vector3 (nameObj.transform.localPosition.x, nameObj.transform.localPosition.y, 0);
				nameObj.transform.localScale = Vector3.one;
				nameObj.SetActive (true);
				nameObj.GetComponentInChildren<Text> ().text = recipeGroupNameDict.ContainsKey(group) ? recipeGroupNameDict [group] : string.Empty;

                GameObject content = GameObject.Instantiate (groupContent);
                content.transform.SetParent (scrollContent);
                content.transform.localPosition = new Vector3 (content.transform.localPosition.x, content.transform.localPosition.y, 0);
                content.transform.localScale = Vector3.one;
                content.SetActive (true);

				for (int j = 0; j < recipes.Count; j++)
				{
					RecipeViewPopupBuildingButtonView buildingButton = AddBuildingButton(recipes [j], content.transform);
					buildingButtons.Add (buildingButton);
				}
			}

			// An 80-unit spacer row after the last group leaves empty room at the bottom of the
			// scroll.
			GameObject spacerContent = GameObject.Instantiate (groupContent);
			spacerContent.transform.SetParent (scrollContent);
			spacerContent.transform.localPosition = new Vector3 (spacerContent.transform.localPosition.x, spacerContent.transform.localPosition.y, 0);
			spacerContent.transform.localScale = Vector3.one;
			spacerContent.SetActive (true);
			GridLayoutGroup spacerGrid = spacerContent.GetComponent<GridLayoutGroup> ();
			spacerGrid.padding.top = 0;
			spacerGrid.padding.bottom = 0;
			spacerGrid.cellSize = new Vector2 (spacerGrid.cellSize.x, 80);

			GameObject spacerObj = GameObject.Instantiate (recipeViewPopupSpacerPrefab);
			spacerObj.transform.SetParent (spacerContent.transform);
			spacerObj.transform.localPosition = new Vector3 (spacerObj.transform.localPosition.x, spacerObj.transform.localPosition.y, 0);
			spacerObj.transform.localScale = Vector3.one;
			spacerObj.SetActive (true);

			// Fade in and down the scroll area
			loadingText.gameObject.SetActive(false);

			// Moves the scroll area to y = -700 and tweens it back to its laid-out position over
			// 0.75s.
			Vector2 originalAnchoredPosition = this.scrollTransform.anchoredPosition;
			Vector2 anchoredPosition = originalAnchoredPosition;
			anchoredPosition.y = -700;
			this.scrollTransform.anchoredPosition = anchoredPosition;

			GoTweenConfig config = new GoTweenConfig ();
			config.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
			config.setEaseType(GoEaseType.CircOut);
			config.vector2Prop("anchoredPosition", originalAnchoredPosition);
		
			Go.to (this.scrollTransform, 0.75f, config);

			closeButton.SetActive (true);
			scrollHandle.gameObject.SetActive (true);

			Image closeImage = closeButton.GetComponent<Image> ();

			GoTweenConfig closeConfig = new GoTweenConfig ();
			closeConfig.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
			closeConfig.colorProp("color", new Color(closeImage.color.r, closeImage.color.g, closeImage.color.b, 0));

			// Go.from animates from the transparent copy of the colour back to the image's current
			// colour, so the close button fades in over 1s.
			Go.from (closeImage, 1, closeConfig);

			GoTweenConfig handleConfig = new GoTweenConfig ();
			handleConfig.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
			handleConfig.colorProp("color", new Color(scrollHandle.color.r, scrollHandle.color.g, scrollHandle.color.b, 0));

			Go.from (scrollHandle, 1, handleConfig);

			UpdateDiscoveredBar ();

			// Killing existing tweens first keeps a rebuild from stacking a second endless pulse
			// on the pin button; -1 iterations loops forever with a relative 0.1 scale.
			Go.killAllTweensWithTarget (pinRecipeButton.transform);

			GoTweenConfig configPin = new GoTweenConfig ();
			configPin.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
			configPin.setIterations(-1, GoLoopType.PingPong);
			configPin.scale (0.1f, true);
			
			Go.to (pinRecipeButton.transform, 1.0f, configPin);

			// Turns off the whole EventSystem for 0.8s of real time so no input lands while the
			// list settles, then shows the hint and logs the tutorial step start.
			if(this.showHint)
			{
				EventSystem eS = EventSystem.current;
				eS.enabled = false;
				
				float elapsed = 0;
				while(elapsed < 0.8f)
				{
					elapsed += Time.unscaledDeltaTime;
					yield return null;
				}
				
				eS.enabled = true;
				
				ShowHintMessage ();
				
				this.analytics.LogEvent("Tutorial", "Step_Start", "7");
			}
		}

		/// <summary>
		/// Puts mask and hand on buildingButtons[0] and locks closing, other clicks and vertical
		/// scrolling until HideHintMessage.
		/// </summary>
		void ShowHintMessage()
		{
			tutorialMask.Show ();
			tutorialMask.Center(buildingButtons [0].gameObject, new Vector2 (0.25f, 0.25f));

			tutorialBubble.Show ();
			tutorialBubble.UseAlternative ();
			
			tutorialBubble.SetText ("Tap a building to discover its secret combination.");
			
			tutorialHand.Show ();
			tutorialHand.Point (buildingButtons [0].gameObject, 30, 45);

			messageTime = Time.realtimeSinceStartup;
			
			messageShown = true;
			closeDisabled = true;
			recipeClicksDisabled = true;

			scrollRect.vertical = false;
		}

		/// <summary>
		/// Does nothing unless the rewarded video button is active, which UpdateFormulaBox arranges
		/// for hidden recipes; unlike the first hint it leaves scrolling enabled.
		/// </summary>
		void ShowLockedRecipeHintMessage ()
		{
            if (!rewardedVideoButton.gameObject.activeSelf)
                return;
			
            rewardedVideoButton.GetComponent<Image>().sprite = recipeDiscoverSprite_noClapper;

			tutorialMask.Show ();
            tutorialMask.Center(rewardedVideoButton.gameObject, new Vector3(0.3f, 0.18f), new Vector3(0, 10));

			tutorialBubble.Show ();
			tutorialBubble.UseAlternative ();
			
			tutorialBubble.SetText ("Not sure how to build a building? Use a hint!");
			
			tutorialHand.Show ();
            tutorialHand.Point(rewardedVideoButton.gameObject, 58, 215);
			
			messageTime = Time.realtimeSinceStartup;
			
			lockedRecipeHintShown = true;
			closeDisabled = true;
			recipeClicksDisabled = true;
		}

		/// <summary>
		/// Clears closeDisabled and recipeClicksDisabled unconditionally, whichever code set them;
		/// each building click calls it.
		/// </summary>
		void HideHintMessage()
		{
			tutorialMask.Hide ();
			tutorialBubble.Hide ();
			tutorialHand.Hide ();
			
			messageShown = false;
			closeDisabled = false;
			recipeClicksDisabled = false;
			scrollRect.vertical = true;
		}

		/// <summary>
		/// Restores the platform-specific sprite that ShowLockedRecipeHintMessage swapped out.
		/// </summary>
		void HideLockedRecipeHintMessage()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
				rewardedVideoButton.GetComponent<Image>().sprite = recipeUnlockEverythingSprite;
            }
            else
            {
                rewardedVideoButton.GetComponent<Image>().sprite = recipeDiscoverSprite_normal;
            }

			tutorialMask.Hide ();
			tutorialBubble.Hide ();
			tutorialHand.Hide ();

			lockedRecipeHintShown = false;
			closeDisabled = false;
			recipeClicksDisabled = false;
		}

		/// <summary>
		/// Builds one button, gives it the recipe and its icon, and blacks it out when the recipe
		/// is undiscovered and is either a reward or the full version is not bought. Example: an
		/// undiscovered normal recipe with the full version shows in colour; an undiscovered reward
		/// is always blacked out.
		/// </summary>
		private RecipeViewPopupBuildingButtonView AddBuildingButton(Recipe recipe, Transform parent)
		{
			GameObject newBuildingButton = GameObject.Instantiate (recipeViewPopupBuildingButtonPrefab);
			
			newBuildingButton.transform.SetParent (parent);
			newBuildingButton.transform.localPosition = new Vector3 (newBuildingButton.transform.localPosition.x, newBuildingButton.transform.localPosition.y, 0);
			newBuildingButton.transform.localScale = Vector3.one;

			RecipeViewPopupBuildingButtonView button = newBuildingButton.GetComponent<RecipeViewPopupBuildingButtonView> ();
			if(button != null)
			{
                button.SetRecipe(recipe);
                Sprite iconSprite = BuildingView.GetSprite(recipe);
                if (iconSprite != null)
                {
					button.SetImage(iconSprite);
				}
            }
			
			if(!recipeManager.IsRecipeDiscovered(recipe))
            {
				if (recipe.isReward || !IsFullVersionPurchased ())
				{
					button.BlackOut();
				}
			}

			newBuildingButton.GetComponent<Button>().onClick.AddListener(()=>
			                                                             {
				// While clicks are disabled, only the first button during the first hint gets
				// through.
				if (recipeClicksDisabled && !(messageShown && button == buildingButtons[0]))
				{
					return;
				}

				// A normal recipe already in the formula box ignores a second click; rewards leave
				// currentRecipe null, so clicking a reward again redraws it.
				if (recipe == null || (recipe != null && recipe != currentRecipe))
				{
					ShowButtonBackground(newBuildingButton.GetComponent<Button>());
					PlaySound ( "UI/generic_button_click" );

					UpdateFormulaBox(recipe);
					
					// Kills running tweens on the button and plays a short 0.1s ping-pong toward
					// scale one.
					Go.killAllTweensWithTarget (button.transform);
					
					GoTweenConfig config = new GoTweenConfig ();
					config.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
					config.setEaseType(GoEaseType.CircOut);
					config.scale (Vector3.one);
					config.setIterations (1, GoLoopType.PingPong);
					
					Go.to (button.transform, 0.1f, config);

					HideHintMessage();

					// The locked-recipe hint appears once ever, recorded in the tutorial state
					// before showing; it follows UpdateFormulaBox because the hint needs the
					// rewarded video button already activated.
					if (!recipeManager.IsRecipeDiscovered(recipe) && !recipe.isReward && !IsFullVersionPurchased () && !tutorialStateModel.LockedRecipeHintShown)
					{
						tutorialStateModel.LockedRecipeHintShown = true;
						ShowLockedRecipeHintMessage ();
					}
				}
			});

			return button;
		}

		/// <summary>
		/// Handles three cases: rewards show the locked or unlocked panel, a recipe with one
		/// combination lists its elements joined by plus signs, and a recipe with several
		/// combinations shows one icon per combination. Anything else only logs an error.
		/// </summary>
		private void UpdateFormulaBox(Recipe recipe)
		{
			if (recipe.isReward)
			{
				ClearFormulaBox();

				if(recipeManager.IsRecipeDiscovered(recipe))
				{
					this.playToWinUnlocked.SetActive(true);
				}
				else
				{
					this.playToWinLocked.SetActive(true);
					this.playToWinBaseText.text = "This surprise building can be unlocked at city level " + " " + recipe.rewardLevel.ToString() + ".\n\nPlay more to collect them all!";
					this.playToWinIconText.text = recipe.rewardLevel.ToString();
				}
			}
			else if(recipe.recipe.Count > 0)
			{
				ClearFormulaBox();
				this.currentRecipe = recipe;

				bool fullVersionPurchased = IsFullVersionPurchased ();

				// One combination with 3 elements gives icon, plus, icon, plus, icon in 170x70
				// cells; unrevealed elements become question marks but the plus signs remain.
				if (recipe.recipe.Count == 1)
				{
					Vector2 currentSize = new Vector2(170f, 70f);
					this.formulaIngredients.cellSize = currentSize;

					List<GroundElementType> ingredientList = recipe.recipe[0];
					for(int i = 0; i < ingredientList.Count; i++)
					{
						if(recipeManager.IsRecipeDiscovered(recipe) || fullVersionPurchased)
						{
							AddToIngredientBox(ingredientList[i]);
						}
						else
						{
							AddToIngredientBox(symbolQuestion);
						}
						
						if(i < ingredientList.Count - 1)
							AddToIngredientBox(symbolPlus);
					}
				}
				else
				{
					// Several combinations use 100x100 cells, or 90x99 with 0.9 scale for five.
					// Each combination is resolved to its sub-recipe and that sub-recipe's first
					// element is drawn with its index for tinting.
					Vector2 currentSize = new Vector2(100f, 100f);
                    if (recipe.recipe.Count == 5)
                    {
                        currentSize = new Vector2(90f, 99f);
                    }
					this.formulaIngredients.cellSize = currentSize;

					for(int i = 0; i < recipe.recipe.Count; i++)
					{
						if(recipeManager.IsRecipeDiscovered(recipe) || fullVersionPurchased)
						{
							Recipe subRecipe = recipeManager.RecipeForElementTypes(recipe.recipe[i]);
							List<GroundElementType> subIngredientList = subRecipe.recipe[0];
                            AddToIngredientBox(subIngredientList[0],recipe.recipe.Count,i);
						}
						else
						{
							AddToIngredientBox(symbolQuestion);
						}
                    }
				}

				Sprite iconSprite = BuildingView.GetSprite(recipe);

                AddToResultBox(iconSprite, recipeManager.IsRecipeDiscovered(recipe) || fullVersionPurchased);

				// When the recipe is revealed the pin button shows, otherwise the rewarded video
				// button does; exactly one of the two is active after this.
				this.pinRecipeButton.gameObject.SetActive (recipeManager.IsRecipeDiscovered (recipe) || fullVersionPurchased);
				this.rewardedVideoButton.gameObject.SetActive (!this.pinRecipeButton.gameObject.activeSelf);
			}
			else
			{
				Debug.LogError("Something went wrong!");
			}
		}

		/// <summary>
		/// Adds a copy of a symbol prefab such as plus or question mark to the ingredient grid.
		/// </summary>
		private void AddToIngredientBox(GameObject sign)
		{
			GameObject newSign = GameObject.Instantiate (sign);
			
			newSign.transform.SetParent (this.formulaIngredients.transform);
			newSign.transform.localPosition = new Vector3 (newSign.transform.localPosition.x, newSign.transform.localPosition.y, 0);
			newSign.transform.localScale = Vector3.one;

		}

		/// <summary>
		/// The default ingredientIndex of -1, used by the single-combination path, skips the grid
		/// tint.
		/// </summary>
		private void AddToIngredientBox(GroundElementType type, int ingredientCount = 0, int ingredientIndex = -1)
		{
			GameObject newBuilding = GameObject.Instantiate (recipeViewPopupBuildingIngredientPrefab);
			
			newBuilding.transform.SetParent (this.formulaIngredients.transform);
			newBuilding.transform.localPosition = new Vector3 (newBuilding.transform.localPosition.x, newBuilding.transform.localPosition.y, 0);
            newBuilding.transform.localScale = (ingredientCount==5)?new Vector3(0.9f,0.9f,0.9f):Vector3.one;
			
			RecipeViewPopupBuildingIngredientView script = newBuilding.GetComponent<RecipeViewPopupBuildingIngredientView> ();
			script.SetIconImage (GetSprite(type));
			script.HideGround ();
            if (ingredientIndex != -1)
            {
                Dictionary<string, Color32> colorDict= cityStateManager.cityStateModel.GetColorData(CityViewController.Instance.cityIndex);
                // Uses the current city's colour table. (index + 1) % 4 < 2 gives light for
                // indices 0, 3 and 4 and dark for 1 and 2, so five icons read light, dark, dark,
                // light, light.
                script.grid.color = ((ingredientIndex+1) % 4 < 2) ? colorDict["light"] : colorDict["dark"];
                script.grid.gameObject.SetActive(true);
            }
		}

		/// <summary>
		/// Adds an equal sign, a holder and the result icon inside it; callers already fold the
		/// full-version purchase into discovered.
		/// </summary>
		private void AddToResultBox(Sprite sprite, bool discovered)
		{
			GameObject newSign = GameObject.Instantiate (symbolEqual);
			
			newSign.transform.SetParent (this.formulaResult.transform);
			newSign.transform.localPosition = new Vector3 (newSign.transform.localPosition.x, newSign.transform.localPosition.y, 0);
			newSign.transform.localScale = Vector3.one;

			GameObject newBuilding = GameObject.Instantiate (resultBuilding);
			
			newBuilding.transform.SetParent (this.formulaResult.transform);
			newBuilding.transform.localPosition = new Vector3 (newBuilding.transform.localPosition.x, newBuilding.transform.localPosition.y, 0);
			newBuilding.transform.localScale = Vector3.one;

			GameObject newResultBuilding = GameObject.Instantiate (recipeViewPopupBuildingResultPrefab);
			
			newResultBuilding.transform.SetParent (newBuilding.transform);
			newResultBuilding.transform.localPosition = new Vector3 (newResultBuilding.transform.localPosition.x, newResultBuilding.transform.localPosition.y, 0);
			newResultBuilding.transform.localScale = Vector3.one;

			RecipeViewPopupBuildingIngredientView script = newResultBuilding.GetComponent<RecipeViewPopupBuildingIngredientView> ();
            if (script != null && sprite != null)
            {
                script.SetBuildingImage(sprite);
            }

			if(!discovered && !IsFullVersionPurchased ())
				script.BlackOut ();
		}

		/// <summary>
		/// Destroy is deferred to the end of the frame, so old children stay in the hierarchy while
		/// new ones are added in the same frame. Also hides both reward panels and both buttons and
		/// clears currentRecipe.
		/// </summary>
		private void ClearFormulaBox()
		{
			foreach (Transform child in this.formulaIngredients.transform) 
			{
				Destroy(child.gameObject);
			}
			
			foreach (Transform child in this.formulaResult.transform) 
			{
				Destroy(child.gameObject);
			}

			this.playToWinLocked.SetActive (false);
			this.playToWinUnlocked.SetActive (false);
			this.pinRecipeButton.gameObject.SetActive (false);
			this.rewardedVideoButton.gameObject.SetActive (false);

            this.currentRecipe = null;
		}

		/// <summary>
		/// Maps each ground element to its inspector sprite; any other type returns null.
		/// </summary>
		private Sprite GetSprite(GroundElementType type)
		{
			if(type == GroundElementType.Candy)
			{
				return candySprite;
			}
			else if (type == GroundElementType.ChocolateCoin)
			{
				return chocolateCoinSprite;
			}
			else if (type == GroundElementType.ChocolateCube)
			{
				return chocolateCubeSprite;
			}
			else if (type == GroundElementType.PinkJuice)
			{
				return pinkJuiceSprite;
			}
            else if (type == GroundElementType.SodaBubbles)
            {
                return sodaBubblesSprite;
            }
			else if (type == GroundElementType.SourStrip)
			{
				return sourStripSprite;
			}
			else if (type == GroundElementType.SugarDust)
			{
				return sugarDustSprite;
            }
            return null;
		}

		/// <summary>
		/// Moves the single highlight object into the clicked button's row as its first child so it
		/// draws behind the buttons, offset 7 right and 7 down.
		/// </summary>
		private void ShowButtonBackground(Button clickedButton)
		{
			
			this.recipeViewPopupBuildingButtonBG.SetActive (true);
			
			RectTransform clickedRect = clickedButton.GetComponent<RectTransform> ();
			RectTransform bgRect = this.recipeViewPopupBuildingButtonBG.GetComponent<RectTransform> ();

            this.recipeViewPopupBuildingButtonBG.transform.SetParent(clickedRect.parent, true);
            this.recipeViewPopupBuildingButtonBG.transform.SetAsFirstSibling();

			Vector2 clickedPosition = clickedRect.anchoredPosition;
            bgRect.anchoredPosition = new Vector2 (clickedPosition.x + 7, clickedPosition.y -7);
		}

		/// <summary>
		/// Does nothing without a current recipe or for one already discovered. On non-iPhone
		/// builds with a fake or ready ad it caches the recipe as the pending reward for
		/// RewardedAdClosed; otherwise, and always on iPhone, it opens the store.
		/// </summary>
		private void ShowRewardedVideoPopup()
		{
			if (currentRecipe == null)
				return;

			if(recipeManager.IsRecipeDiscovered(currentRecipe))
				return;

			analytics.LogEvent ("RV_Watch_Recipe_Hint", "Recipe_Hint" , currentRecipe.name);

            if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
                if (GlobalObject.fakeRewardedAds || rewardedAds.IsAdReady())
                {
                    GameElementData element = new GameElementData(GameElementType.Item, currentRecipe.id, 1);
                    GlobalObject.lastCachedReward = element;
                    if (GlobalObject.fakeRewardedAds)
                    {
                        GlobalObject.ShowFakeRewardedAd(element);
                    }
                    else
                    {
                        requestRewardedAdsSignal.Dispatch(element);
                    }
                    analytics.LogEvent("Locked_Item_Clicked_with_watch_free_banner", "Recipe_Hint", currentRecipe.name);
                }
                else
                {
					StorePopupView.ShowRemoveAds(false);

                    analytics.LogEvent("Locked_Item_Clicked_no_free_banner", "Recipe_Hint", currentRecipe.name);
                }
            }
            else 
            {
                StorePopupView.ShowRemoveAds(false);

                analytics.LogEvent ("Locked_Item_Clicked_no_free_banner", "Recipe_Hint", currentRecipe.name);
            }

		}

		/// <summary>
		/// Finds the recipe from the globally cached reward key and stops on an empty key, an
		/// unknown or already discovered recipe, or a failed ad.
		/// </summary>
		private void RewardedAdClosed(bool success)
		{
			string recipeID = GlobalObject.lastCachedReward.key;

			if(string.IsNullOrEmpty(recipeID))
				return;

			Recipe recipe = recipeManager.RecipeForRecipeID (recipeID, false);

			if(recipe == null)
				return;

			if(recipeManager.IsRecipeDiscovered(recipe))
				return;

			if(success)
			{
                // On success marks the recipe discovered, replays the bar, colours the matching
                // button with fireworks, and redraws the formula box, which now shows the pin
                // button.
                recipeManager.MarkRecipeAsDiscovered(recipe);

                UpdateDiscoveredBar();

				for(int i = 0; i < buildingButtons.Count; i++)
				{
					RecipeViewPopupBuildingButtonView button = buildingButtons[i];
					
					if(button.GetRecipe().id == recipe.id)
					{
						button.Color();
						this.StartCoroutine(this.FireworksRoutine());
						break;
					}
				}

				UpdateFormulaBox(recipe);

                analytics.LogEvent("RV_Unlock_Recipe_Hint","Amount_Unlocks","1");
			}
		}
        /// <summary>
        /// Runs for any purchase result. The highlight is moved back under the popup root first so
        /// it survives the row destruction; only active children of the scroll content are
        /// destroyed, and the list is rebuilt against the new purchase state.
        /// </summary>
        private void HandleOnPurchasedEvent(PurchaseIAPResult result)
        {
            this.recipeViewPopupBuildingButtonBG.SetActive(false);
            this.recipeViewPopupBuildingButtonBG.transform.SetParent(this.transform);

            foreach (Transform child in this.scrollContent) 
            {
                if(child.gameObject.activeSelf)
                {
                    Destroy(child.gameObject);
                }
            }
            
            ClearFormulaBox (); 

            this.StartCoroutine(this.SetupScrollContent());
        }

		/// <summary>
		/// Blocks closing for 4s of real time. The particle system is advanced by hand with
		/// Simulate because its normal update would freeze at time scale 0.
		/// </summary>
		private System.Collections.IEnumerator FireworksRoutine()
		{
			this.closeDisabled = true;

			this.PlaySound ( "UI/present_open" );

            GameObject fireworksObj = GameObject.Instantiate (this.fireworksPrefab);
            ParticleSystem ps = fireworksObj.GetComponent<ParticleSystem> ();
			float currentTime = 0;
			while (currentTime < 4) 
			{
                ps.Simulate(Time.unscaledDeltaTime, true, false);
				currentTime += Time.unscaledDeltaTime;
				yield return null;
			}
			Destroy (fireworksObj);
			
			this.closeDisabled = false;
		}

		/// <summary>
		/// Dismisses whichever hint is up; finishing the locked-recipe hint logs tutorial step 7 as
		/// completed.
		/// </summary>
		public void MessageClicked()
		{
			// Sometimes it would trigger twice on mobile, preventing that
			if (Time.realtimeSinceStartup < (messageTime + 1.0f))
				return;

			if(messageShown)
			{
				HideHintMessage();
			}

			if(lockedRecipeHintShown)
			{
				HideLockedRecipeHintMessage ();
				
				lockedRecipeHintShown = false;

                this.analytics.LogEvent("Tutorial", "Step_Completed", "7");
			}
		}
        /// <summary>
        /// Passes the current recipe to the palette before closing; the pin button is visible only
        /// while a revealed recipe is shown.
        /// </summary>
        public void PinRecipeClicked()
        {
            GroundElementMenuView.Instance.ShowRecipePalette(this.currentRecipe);
            this.Close();
        }

		/// <summary>
		/// During the locked-recipe hint the tap unlocks the current recipe at once by caching it
		/// with amount 0 and calling RewardedAdClosed(true), with no ad; otherwise the normal ad or
		/// store flow runs.
		/// </summary>
		public void RewardedVideoClicked()
		{
			this.PlaySound ( "UI/generic_button_click" );

			if(lockedRecipeHintShown)
			{
				HideLockedRecipeHintMessage();

                GlobalObject.lastCachedReward = new GameElementData (GameElementType.Item, currentRecipe.id, 0);
                RewardedAdClosed (true);
			}
			else
			{
				ShowRewardedVideoPopup();
			}
		}

		/// <summary>
		/// Runs only when the transform has no tweens, so rapid taps do not stack; grows by a
		/// relative 0.15 and returns over 0.5s with elastic easing.
		/// </summary>
		private void PunchButton(Transform t)
		{
			if(Go.tweensWithTarget(t, false).Count == 0)
			{
				GoTweenConfig config = new GoTweenConfig();
				config.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate);
				config.setEaseType(GoEaseType.ElasticOut);
				config.scale(new Vector3(0.15f, 0.15f, 0.15f), true);
				config.setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, config);
			}
		}

		/// <summary>
		/// Wraps the single path in a list for the sound manager on the main layer.
		/// </summary>
		private void PlaySound(string path)
		{
			List<string> list = new List<string>();
			list.Add(path);
			this.soundManager.PlaySound(list, SoundLayer.Main, false);
		}

		/// <summary>
		/// When there are new recipes and no full version, logs how many non-reward recipes are
		/// discovered; rewards are left out of this count.
		/// </summary>
		public void DiscoveredRecipes(List<Recipe> recipes)
		{
			// List of only recipes that have been marked as unlocked when closing the city
			this.newRecipes = new List<Recipe> (recipes);

			if(this.newRecipes.Count > 0 && !IsFullVersionPurchased())
			{
				List<Recipe> buildingsRecipes = recipeManager.AllRecipes();
				int unlockedRecipesCount = 0;
				for (int i = 0; i < buildingsRecipes.Count; i++)
				{
					if(recipeManager.IsRecipeDiscovered(buildingsRecipes[i]))
						unlockedRecipesCount++;
				}

				this.analytics.LogEvent("Recipe_Book_Accumulated_Items_Unlocked", "Accumulated_Items_Unlocked" , unlockedRecipesCount.ToString());
			}
		}

		/// <summary>
		/// True when the full version pack is bought, or when the Land, Resources and NoAds packs
		/// are all bought. Example: Land and Resources only gives false; adding NoAds gives true.
		/// Each call maps four items to their store ids.
		/// </summary>
		public bool IsFullVersionPurchased()
		{

				string landPack = this.iapConfigModel.GetIAPId(this.itemConfigModel.GetItem("Land").iapConfigId);
				string resourcesPack = this.iapConfigModel.GetIAPId(this.itemConfigModel.GetItem("Resources").iapConfigId);
				string removeAdsPack = this.iapConfigModel.GetIAPId(this.itemConfigModel.GetItem("NoAds").iapConfigId);
				string fullVersionPack = this.iapConfigModel.GetIAPId(this.itemConfigModel.GetItem("FullVersion").iapConfigId);
				
				return this.billingService.IsPurchased(fullVersionPack) || (this.billingService.IsPurchased(landPack) && this.billingService.IsPurchased(resourcesPack) && this.billingService.IsPurchased(removeAdsPack));

		}
	}
}
