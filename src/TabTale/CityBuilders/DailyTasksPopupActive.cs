/*
 * Shows the daily tasks popup with progress on three tasks (build, remove, thought bubble) and
 * pauses game time while it is open. Awake hides the panel and fade and sets Time.timeScale to 0.
 * Start tweens the panel out of the city's daily tasks button, using tweens that ignore the time
 * scale. Initialize fills every row from a DailyTasksButton, and when all tasks are done it starts
 * RewardRoutine. Close shrinks the panel back to the button and then destroys it. OnDestroy
 * restores time and shows either an interstitial or the reward unbox popup, depending on whether
 * the reward was delivered.
 */
namespace TabTale.CityBuilders {
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.SceneManagement;
	
	public class DailyTasksPopupActive : GameView, IBackButtonListener {
		/// <summary>
		/// Initialize creates this prefab under the parent of the first task image to preview the
		/// target building.
		/// </summary>
		[SerializeField] private GameObject recipeViewPopupBuildingResultPrefab;
		
		/// <summary>
		/// Initialize gives a task row the disabled sprite once that row's fill is exactly 1, and
		/// the active sprite otherwise.
		/// </summary>
		[SerializeField] private Sprite backgroundActiveSprite;
		[SerializeField] private Sprite backgroundDisabledSprite;
		
		/// <summary>
		/// These colours tint the Shadow and Outline effects on the row texts, following the same
		/// fill-equals-1 rule as the sprites.
		/// </summary>
		[SerializeField] private Color activeColor;
		[SerializeField] private Color disabledColor;
		
		[SerializeField] private Image fade;
		[SerializeField] private RectTransform background;
		[SerializeField] private RectTransform closeButton;
		
		/// <summary>
		/// Initialize reads indexes 0, 1 and 2 of each list (0 build, 1 remove, 2 thought bubble),
		/// so every list needs at least three entries in that order.
		/// </summary>
		[SerializeField] private List<Image> backgroundImageList;
		[SerializeField] private List<Image> taskImageList;
		[SerializeField] private List<Text> amountTextList;
		[SerializeField] private List<Text> progressTextList;
		[SerializeField] private List<Image> progressFillList;
		[SerializeField] private List<GameObject> checkObjList;
		
		/// <summary>
		/// Initialize hides this root once the build task (row 0) is complete.
		/// </summary>
		[SerializeField] private GameObject recipeButtonRootObj;
		
		[SerializeField] private Image giftProgressFill;
		[SerializeField] private Text giftProgressText;
		[SerializeField] private GameObject giftEmptyObj;
		[SerializeField] private GameObject giftFullObj;
		
		/// <summary>
		/// Awake captures the inspector fade colour before clearing it, so that Start can tween the
		/// fade back to that colour.
		/// </summary>
		private Color originalFadeColor;
		
		/// <summary>
		/// Close and RewardRoutine both set this flag, and while it is set, clicks and further
		/// Close calls are ignored. RewardRoutine clears it just before its own Close call, because
		/// otherwise that call would return early.
		/// </summary>
		private bool isBeingDestroyed;
		
		/// <summary>
		/// This flag chooses what OnDestroy shows: the reward unbox popup when true, an
		/// interstitial when false.
		/// </summary>
		private bool wasRewardSuccessful;
		/// <summary>
		/// GiftClick sets this flag so that RewardRoutine can end its fireworks wait before the
		/// 4-second limit.
		/// </summary>
		private bool wasGiftClicked;

		[Inject]
		public IBackButtonService backButtonService { get; set; }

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
		public InterstitialManager interstitialManager { get; set; }

		/// <summary>
		/// Awake freezes game time. Every popup tween uses TimeScaleIndependentUpdate, so the
		/// animations still run while timeScale is 0.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			
			// The panel starts at zero scale so that the Start tween can grow it from nothing.
			background.transform.localScale = Vector3.zero;
			
			originalFadeColor = fade.color;
			fade.color = Color.clear;
			
			Time.timeScale = 0f;
		}

		protected override void Start() {
			base.Start();
			
			// The panel is snapped to the button's world position and its local z is then zeroed
			// to keep it on the canvas plane. The tween below moves it to the local origin, so it
			// appears to fly out of the button.
			background.transform.position = CityViewController.Instance.dailyTasksButton.transform.position;
			background.transform.localPosition = new Vector3(background.transform.localPosition.x, background.transform.localPosition.y, 0f);
			
			GoTweenConfig goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.localPosition(Vector3.zero, false)
					.scale(Vector3.one, false)
					.setDelay(0.05f);
			Go.to(background.transform, 0.25f, goTweenConfig);
					
			goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.colorProp("color", originalFadeColor, false)
					.setDelay(0.05f);
			Go.to(fade, 0.25f, goTweenConfig);
			
			// The full gift icon pulses endlessly: -1 iterations with PingPong swing its scale to
			// 1.15 and back.
			goTweenConfig = new GoTweenConfig()
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.setIterations(-1, GoLoopType.PingPong)
					.scale(new Vector3(1.15f, 1.15f, 1.15f), false);
			Go.to(giftFullObj.transform, 1f, goTweenConfig);
			
			PlaySound("UI/popup_open");
		}

		/// <summary>
		/// Time scale is restored here, so it returns to 1 however the popup is removed.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			
			Time.timeScale = 1f;
			
			if (!wasRewardSuccessful) {
				interstitialManager.ShowInterstitial();
			} else {
				CityViewController.Instance.rewardButtonView.ShowRewardUnboxPopup(true);
			}
		}

		protected override void OnRegister() {
			base.OnRegister();
			
			SubscribeToBackButtonEvent();
		}

		protected override void OnUnRegister() {
			base.OnUnRegister();
			
			UnSubscribeFromBackButtonEvent();
		}

		public void SubscribeToBackButtonEvent() {
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
		}

		public void UnSubscribeFromBackButtonEvent() {
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
		}

		/// <summary>
		/// Returning true reports the back press as handled after starting the close animation.
		/// </summary>
		public bool HandleBackButtonPress() {
			Close();
			return true;
		}
		
		/// <summary>
		/// Close runs at most once because of the isBeingDestroyed guard. It waits 0.175 s, then
		/// over 0.25 s moves the panel back to the button's world position (keeping its own z),
		/// scales it to zero and fades the overlay to clear.
		/// </summary>
		private void Close() {
			if (isBeingDestroyed) {
				return;
			}
			
			isBeingDestroyed = true;
			
			Vector3 worldPosition = CityViewController.Instance.dailyTasksButton.transform.position;
			
			GoTweenConfig goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.position(new Vector3(worldPosition.x, worldPosition.y, transform.position.z), false)
					.scale(Vector3.zero, false)
					.setDelay(0.175f);
			// The object is destroyed only when the panel tween completes, so OnDestroy runs after
			// the closing animation.
			Go.to(background.transform, 0.25f, goTweenConfig).setOnCompleteHandler((obj) => {
				Destroy(gameObject);
			});
			
			goTweenConfig = new GoTweenConfig()
					.setEaseType(GoEaseType.QuadInOut)
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.colorProp("color", Color.clear, false)
					.setDelay(0.175f);
			Go.to(fade, 0.25f, goTweenConfig);
		}
		
		public void CloseClick() {
			if (isBeingDestroyed) {
				return;
			}
			
			PunchButton(closeButton);
			PlaySound("UI/generic_button_click");
			Close();
		}
		
		/// <summary>
		/// Opens the recipe palette if the target build recipe is discovered, and the unlock
		/// palette otherwise, then closes the popup.
		/// </summary>
		public void RecipeClick() {
			if (isBeingDestroyed) {
				return;
			}
			
			Recipe recipe = CityViewController.Instance.dailyTasksButton.targetConstructedRecipe;
			if (recipeManager.IsRecipeDiscovered(recipe)) {
				GroundElementMenuView.Instance.ShowRecipePalette(recipe);
			} else {
				GroundElementMenuView.Instance.ShowUnlockPalette(recipe);
			}
			Close();
		}
		
		/// <summary>
		/// This method has no isBeingDestroyed guard, because it must still work while
		/// RewardRoutine holds that flag.
		/// </summary>
		public void GiftClick() {
			wasGiftClicked = true;
		}
		
		/// <summary>
		/// A row counts as complete only when its progress value equals exactly 1f. For example, a
		/// progress of 0.999 keeps the active sprite and colours, no check mark, and the recipe
		/// button.
		/// </summary>
		public void Initialize(DailyTasksButton dtb) {
			amountTextList[0].text = "Build x" + dtb.limitConstructedBuilding;
			amountTextList[1].text = "Remove x" + dtb.limitDestroyedBuilding;
			amountTextList[2].text = dtb.GetStringForThoughtBubble() + " x" + dtb.limitThoughtBubble;
			
			progressTextList[0].text = "(" + dtb.amountConstructedBuilding + "/" + dtb.limitConstructedBuilding + ")";
			progressTextList[1].text = "(" + dtb.amountDestroyedBuilding + "/" + dtb.limitDestroyedBuilding + ")";
			progressTextList[2].text = "(" + dtb.amountThoughtBubble + "/" + dtb.limitThoughtBubble + ")";
			
			progressFillList[0].fillAmount = dtb.progressConstructedBuilding;
			progressFillList[1].fillAmount = dtb.progressDestroyedBuilding;
			progressFillList[2].fillAmount = dtb.progressThoughtBubble;
			
			backgroundImageList[0].sprite = progressFillList[0].fillAmount == 1f ? backgroundDisabledSprite : backgroundActiveSprite;
			backgroundImageList[1].sprite = progressFillList[1].fillAmount == 1f ? backgroundDisabledSprite : backgroundActiveSprite;
			backgroundImageList[2].sprite = progressFillList[2].fillAmount == 1f ? backgroundDisabledSprite : backgroundActiveSprite;
			
			checkObjList[0].SetActive(progressFillList[0].fillAmount == 1f);
			checkObjList[1].SetActive(progressFillList[1].fillAmount == 1f);
			checkObjList[2].SetActive(progressFillList[2].fillAmount == 1f);
			
			recipeButtonRootObj.SetActive(!(progressFillList[0].fillAmount == 1f));
			
			// Gift progress is the sum of all amounts over the sum of all limits. For example,
			// limits 3, 2 and 1 with amounts 3, 1 and 1 give 5/6 ≈ 0.83, so the empty gift stays
			// shown. The fill is exactly 1 only when the two totals are equal.
			int totalCurrentTasks = dtb.amountConstructedBuilding + dtb.amountDestroyedBuilding + dtb.amountThoughtBubble;
			int totalMaximumTasks = dtb.limitConstructedBuilding + dtb.limitDestroyedBuilding + dtb.limitThoughtBubble;
			
			giftProgressFill.fillAmount = (float)totalCurrentTasks / (float)totalMaximumTasks;
			giftProgressText.text = "(" + totalCurrentTasks + "/" + totalMaximumTasks + ")";
			
			giftEmptyObj.SetActive(!(giftProgressFill.fillAmount == 1f));
			giftFullObj.SetActive(giftProgressFill.fillAmount == 1f);
			
			amountTextList[0].GetComponent<Shadow>().effectColor = progressFillList[0].fillAmount == 1f ? disabledColor : activeColor;
			amountTextList[1].GetComponent<Shadow>().effectColor = progressFillList[1].fillAmount == 1f ? disabledColor : activeColor;
			amountTextList[2].GetComponent<Shadow>().effectColor = progressFillList[2].fillAmount == 1f ? disabledColor : activeColor;
			
			amountTextList[0].GetComponent<Outline>().effectColor = progressFillList[0].fillAmount == 1f ? disabledColor : activeColor;
			amountTextList[1].GetComponent<Outline>().effectColor = progressFillList[1].fillAmount == 1f ? disabledColor : activeColor;
			amountTextList[2].GetComponent<Outline>().effectColor = progressFillList[2].fillAmount == 1f ? disabledColor : activeColor;
			
			progressTextList[0].GetComponent<Outline>().effectColor = progressFillList[0].fillAmount == 1f ? disabledColor : activeColor;
			progressTextList[1].GetComponent<Outline>().effectColor = progressFillList[1].fillAmount == 1f ? disabledColor : activeColor;
			progressTextList[2].GetComponent<Outline>().effectColor = progressFillList[2].fillAmount == 1f ? disabledColor : activeColor;
			
			// The building preview is parented beside the first task image, centred at local zero,
			// and scaled to 0.6 in x and y.
			GameObject instance = Instantiate(recipeViewPopupBuildingResultPrefab);
			instance.transform.SetParent(taskImageList[0].transform.parent);
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
			
			RecipeViewPopupBuildingIngredientView ingredientView = instance.GetComponent<RecipeViewPopupBuildingIngredientView>();
			ingredientView.SetBuildingImage(BuildingView.GetSprite(dtb.targetConstructedRecipe));
			
			// The preview is blacked out only when the recipe is undiscovered and the full version
			// is not owned.
			if (!recipeManager.IsRecipeDiscovered(dtb.targetConstructedRecipe) && !IsFullVersionPurchased()) {
				ingredientView.BlackOut();
			}
			
			taskImageList[1].sprite = BuildingView.GetSprite(dtb.targetDestroyedRecipe);
			taskImageList[2].sprite = dtb.GetSpriteForThoughtBubble();
			
			// A full gift bar starts the reward sequence at once.
			if (giftProgressFill.fillAmount == 1f) {
				StartCoroutine(RewardRoutine(dtb));
			}
		}
		
		/// <summary>
		/// RewardRoutine sets isBeingDestroyed to lock out clicks and the back button during the
		/// celebration. The fireworks are simulated by hand with unscaled delta time, because
		/// timeScale 0 would otherwise freeze the particles. The wait ends on a gift click or after
		/// 4 real seconds. The routine then deactivates the button and marks the reward as
		/// successful, so the following Close leads OnDestroy to show the reward unbox popup.
		/// </summary>
		private IEnumerator RewardRoutine(DailyTasksButton dtb) {
			PlaySound("UI/present_open");
			isBeingDestroyed = true;
			
			GameObject fireworksObj = GameObject.Instantiate(fireworksPrefab);
			ParticleSystem ps = fireworksObj.GetComponent<ParticleSystem>();
			
			float baseTime = Time.realtimeSinceStartup;
			while (!wasGiftClicked && Time.realtimeSinceStartup < baseTime + 4f) {
				ps.Simulate(Time.unscaledDeltaTime, withChildren: true, restart: false);
				yield return null;
			}
			
			GameObject.Destroy(fireworksObj);
			
			dtb.Deactivate();
			isBeingDestroyed = false;
			
			wasRewardSuccessful = true;
			Close();
		}

		/// <summary>
		/// The punch plays only when the transform has no running tween, so rapid clicks do not
		/// stack scale punches.
		/// </summary>
		private void PunchButton(Transform t) {
			if (Go.tweensWithTarget(t, false).Count == 0) { 
				GoTweenConfig goTweenConfig = new GoTweenConfig()
						.setEaseType(GoEaseType.Punch)
						.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
						.scale(new Vector3(0.15f, 0.15f, 0.15f), true)
						.setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, goTweenConfig);
			}
		}
		
		/// <summary>
		/// The single path is wrapped in a list because soundManager.PlaySound takes a list of
		/// paths.
		/// </summary>
		private void PlaySound(string path) {
			List<string> soundPaths = new List<string>();
			soundPaths.Add(path);
			soundManager.PlaySound(soundPaths, SoundLayer.Main, false);
		}
		
		/// <summary>
		/// Returns true when the FullVersion item is purchased, or when all three of Land,
		/// Resources and NoAds are purchased. Each item's IAP id is looked up through its
		/// iapConfigId.
		/// </summary>
		public bool IsFullVersionPurchased() {
			string landIapId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Land").iapConfigId);
			string resourcesIapId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Resources").iapConfigId);
			string noAdsIapId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("NoAds").iapConfigId);
			string fullVersionIapId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);
			return billingService.IsPurchased(fullVersionIapId) || (billingService.IsPurchased(landIapId) && billingService.IsPurchased(resourcesIapId) && billingService.IsPurchased(noAdsIapId));
		}

		/// <summary>
		/// RewardRoutine instantiates this prefab for the reward celebration.
		/// </summary>
		[SerializeField]
		private GameObject fireworksPrefab;
	}
}
