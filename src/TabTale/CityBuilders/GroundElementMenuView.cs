/*
 * Drives the ground-element toolbar, the reward button slot beside it and a recipe palette popup.
 * Injected signals tie it to the rest of the game: tool clicks, drawer clicks and reward clicks
 * cancel the timed hint, and a finished rewarded ad either unlocks the open recipe or selects a
 * tool. Shared state links the methods in order: `currentPaletteRecipe` is set when the palette
 * opens, read when a rewarded video is requested and when the ad closes, and cleared when the
 * palette closes. The `isRewardAnimating` and `isPaletteAnimating` flags stop a second slide or
 * palette animation from starting while one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TabTale;

namespace TabTale.CityBuilders {
    public class GroundElementMenuView : GameView {
        [Inject] public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
        [Inject] public TabTale.Publishing.IRewardedAds rewardedAds { get; set; }
        [Inject] public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }
        [Inject] public CityStateManager cityStateManager { get; set; }

        
        [Inject] public ElementClickedSignal elementClickedSignal { get; set; }
        [Inject] public AirElementDrawerClickedSignal airElementDrawerClickedSignal { get; set; }
        [Inject] public RewardClickedSignal rewardClickedSignal { get; set; }

        [Inject] public RewardedAdClosedSignal rewardedAdClosedSignal { get; set; }
        [Inject] public InterstitialManager interstitialManager { get; set; }

        [Inject] public TutorialStateModel tutorialStateModel { get; set; }

        [Inject] public RecipeManager recipeManager { get; set; }

        [Inject] public SoundManager soundManager { get; set; }

        public TutorialHand tutorialHand;
        public GameObject drawer;
        public RectTransform background;
        public GameObject recipeViewButtonObj;
        public List<GroundElementMenuButtonView> allButtonViews;

        private Coroutine hintRoutine;

        [SerializeField]
        private RewardButtonView rewardButtonView;

        [SerializeField]
        private GameObject recipePaletteObj;

        [SerializeField]
        private GameObject formulaIngredientsObj;
        
        [SerializeField]
        private GameObject formulaResultObj;

        [SerializeField]
        private GameObject recipeViewPopupBuildingIngredientPrefab;

        [SerializeField]
        private GameObject recipeViewPopupBuildingResultPrefab;

        [SerializeField]
        private GameObject resultBuilding;

        [SerializeField]
        private GameObject symbolEqual;

        [SerializeField]
        private GameObject symbolPlus;

        [SerializeField]
        private Sprite mysterySprite;

        [SerializeField]
        private Material grayscale;
        /// <summary>
        /// Holds the non-grayscale result material made on each unlocked palette opening; the
        /// previous one is destroyed before a new one replaces it.
        /// </summary>
        private Material paletteResultMaterial;

        [SerializeField]
        private Image getFreeImage;

        [SerializeField]
        private Sprite getFreeSprite;

        [SerializeField]
        private Sprite unlockEverythingSprite;

        /// <summary>
        /// Guards the palette open and close tweens so a second open or close cannot overlap a
        /// running one.
        /// </summary>
        private bool isPaletteAnimating;
        /// <summary>
        /// Recipe shown in the open palette. ShowRewardedVideoPopup reads it to build the ad
        /// reward, and RewardedAdClosed compares it with the cached reward key.
        /// </summary>
        private Recipe currentPaletteRecipe;

        private static GroundElementMenuView _instance;
        /// <summary>
        /// Looks the view up lazily by the GameObject name "ElementsMenuView". OnRegister also
        /// assigns it. Unity's overloaded null check treats a destroyed component as null, so the
        /// lookup runs again after the old view is gone.
        /// </summary>
        public static GroundElementMenuView Instance { 
            get {
                if (_instance == null) {
					GameObject g = GameObject.Find("ElementsMenuView");
                    if (g != null) {
						_instance = g.GetComponent<GroundElementMenuView>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set for the 0.5 s of a reveal or hide slide; both routines exit early while it is true.
        /// </summary>
        private bool isRewardAnimating;

        protected override void Start()
        {
            base.Start();

            // set it up the first time we view it
            var shakeConfig = new GoTweenConfig().setIterations(-1, GoLoopType.PingPong).scale(new Vector3(.15f, .15f, .15f), true);
            // Endless ping-pong tween (-1 iterations) that grows the "get free" badge by 0.15 on
            // each axis over 1 s and back, for as long as the object lives.
            Go.to(getFreeImage.transform, 1f, shakeConfig);

        }

        protected override void OnRegister()
        {
            base.OnRegister();
            
            // Overrides whatever the lazy Instance lookup found, so the registered view is the one
            // other code reaches.
            _instance = this;

            // we listen to this just to know when to cancel the hint. no more hints while tutorial is in progress.
            elementClickedSignal.AddListener(OnElementClicked);
            airElementDrawerClickedSignal.AddListener(OnAirElementDrawerClicked);
            rewardClickedSignal.AddListener(OnRewardClicked);

            rewardedAdClosedSignal.AddListener(RewardedAdClosed);
            
            // The button hint only starts after the tutorial is done; if the tutorial is still
            // running now, no button hint starts for this registration.
            if (tutorialStateModel.IsFinished)
            {
                hintRoutine = StartCoroutine(ShowHintRoutine());
            }

            // The reward hint loop always starts, but each cycle checks the tutorial and the
            // reward button state itself.
            StartCoroutine(RewardHintLoop());

            
        }

        protected override void OnUnRegister()
        {
            base.OnUnRegister();

            elementClickedSignal.RemoveListener(OnElementClicked);
            airElementDrawerClickedSignal.RemoveListener(OnAirElementDrawerClicked);
            rewardClickedSignal.RemoveListener(OnRewardClicked);

            rewardedAdClosedSignal.RemoveListener(RewardedAdClosed);
        }

        #region polymorph
        /// <summary>
        /// The list index is the contract with DeserializeElementQuantities: Destroy,
        /// ChocolateCube, Candy, PinkJuice, SourStrip, SodaBubbles, ChocolateCoin, SugarDust always
        /// map to indices 0 to 7. Changing the order in one method without the other swaps saved
        /// quantities between tools.
        /// </summary>
        public List<int> SerializeElementQuantities()
        {
            return new List<int> {
                GetButtonView(GroundElementType.Destroy).quantity,
                GetButtonView(GroundElementType.ChocolateCube).quantity,
                GetButtonView(GroundElementType.Candy).quantity,
                GetButtonView(GroundElementType.PinkJuice).quantity,
                GetButtonView(GroundElementType.SourStrip).quantity,
                GetButtonView(GroundElementType.SodaBubbles).quantity,
                GetButtonView(GroundElementType.ChocolateCoin).quantity,
                GetButtonView(GroundElementType.SugarDust).quantity
            };
        }

        /// <summary>
        /// Expects at least 8 entries in the order SerializeElementQuantities writes; a shorter
        /// list throws ArgumentOutOfRangeException partway through, leaving earlier buttons already
        /// updated.
        /// </summary>
        public void DeserializeElementQuantities(List<int> quantities)
        {
            GetButtonView(GroundElementType.Destroy).quantity = quantities[0];
            GetButtonView(GroundElementType.ChocolateCube).quantity = quantities[1];
            GetButtonView(GroundElementType.Candy).quantity = quantities[2];
            GetButtonView(GroundElementType.PinkJuice).quantity = quantities[3];
            GetButtonView(GroundElementType.SourStrip).quantity = quantities[4];
            GetButtonView(GroundElementType.SodaBubbles).quantity = quantities[5];
            GetButtonView(GroundElementType.ChocolateCoin).quantity = quantities[6];
            GetButtonView(GroundElementType.SugarDust).quantity = quantities[7];

            // After every quantity is written, each button refreshes its lock state with false.
            foreach (GroundElementMenuButtonView buttonView in allButtonViews) {
                buttonView.UpdateLockStatus(false);
            }
        }

        /// <summary>
        /// Linear search returning the first button with the type; logs and returns null when none
        /// matches.
        /// </summary>
        public GroundElementMenuButtonView GetButtonView(GroundElementType type) {
			foreach (GroundElementMenuButtonView buttonView in allButtonViews) {
				if (buttonView.elementType == type) {
					return buttonView;
				}
			}
			// this should never happen
			CoreLogger.LogError ("ElementMenuView does not have reference to " + type.ToString ());

			return null;
		}
        #endregion

        #region UI stuff

        /// <summary>
        /// Slides the toolbar right to open room for the reward button, then shows it. Skips if a
        /// slide is running or the button is already visible, so repeated calls are harmless.
        /// </summary>
        public IEnumerator RevealRewardButtonRoutine(bool withImageAndQuantity=false) {

            if(isRewardAnimating || rewardButtonView.baseImage.enabled) {
                yield break;
            }

            isRewardAnimating = true;
            
            // shift all the buttons
            int i = 1;
            // i runs from 1 to Count-1 and picks buttons from index Count-2 down to 0, giving each
            // a relative shift of 65 + 2*i. With 8 buttons, index 6 moves 67, index 5 moves 69,
            // and index 0 moves 79. Each is also squeezed to 0.95 width.
            while(i < allButtonViews.Count) {
                GroundElementMenuButtonView buttonView = allButtonViews[allButtonViews.Count - i - 1];
                GoTweenConfig shiftConfig = new GoTweenConfig()
                    .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                    .localPosition(new Vector3(i * 2f + 65f, 0, 0), true)
                    .scale(new Vector3(.95f, 1, 1), false);
                Go.to(buttonView.transform, .5f, shiftConfig);
                
                
                i++;
            }

            // The last button in the list moves by a flat 65 and is not squeezed.
            GroundElementMenuButtonView destroyButton = allButtonViews[allButtonViews.Count - 1];
            GoTweenConfig destroyConfig = new GoTweenConfig()
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .localPosition(new Vector3(65, 0, 0), true);
            Go.to(destroyButton.transform, .5f, destroyConfig);

            // The background moves 30 right and widens by 60 to cover the new slot; the hide
            // routine applies the exact opposite deltas, so reveal and hide must stay paired.
            GoTweenConfig expandConfig = new GoTweenConfig()
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .localPosition(new Vector3(30, 0, 0), true)
                .vector2Prop("sizeDelta", new Vector2(60, 0), true);
            Go.to(background, .5f, expandConfig);

            // Waits the tween length in unscaled time, matching the time-scale-independent tweens,
            // so the slide also finishes while the game is paused.
            float currentTime = 0f;
            while(currentTime < .5f) {
                currentTime += Time.unscaledDeltaTime;
                yield return null;
            }
            
            // The reward images appear only after the slide. The building image and quantity icon
            // are shown only when withImageAndQuantity is true.
            rewardButtonView.baseImage.enabled = true;
            rewardButtonView.rewardBuildingBackgroundImage.gameObject.SetActive(true);
            rewardButtonView.rewardBuildingImage.gameObject.SetActive(withImageAndQuantity);
            rewardButtonView.quantityIcon.gameObject.SetActive(withImageAndQuantity);

            isRewardAnimating = false;
        }

        /// <summary>
        /// Reverse of the reveal: skips if a slide is running or the button is already hidden. It
        /// hides the reward images first and then slides everything back by the same amounts.
        /// </summary>
        public IEnumerator HideRewardButtonRoutine() {

            if(isRewardAnimating || !rewardButtonView.baseImage.enabled) {
                yield break;
            }

            isRewardAnimating = true;

            rewardButtonView.baseImage.enabled = false;
            rewardButtonView.rewardBuildingBackgroundImage.gameObject.SetActive(false);
            rewardButtonView.rewardBuildingImage.gameObject.SetActive(false);
            rewardButtonView.quantityIcon.gameObject.SetActive(false);

            int i = 1;
            while(i < allButtonViews.Count) {
                GroundElementMenuButtonView buttonView = allButtonViews[allButtonViews.Count - i - 1];
                GoTweenConfig shiftConfig = new GoTweenConfig()
                    .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                    .localPosition(new Vector3(-i * 2f - 65f, 0, 0), true)
                    .scale(Vector3.one, false);
                Go.to(buttonView.transform, .5f, shiftConfig);
                
                
                i++;
            }

            GroundElementMenuButtonView destroyButton = allButtonViews[allButtonViews.Count - 1];
            GoTweenConfig destroyConfig = new GoTweenConfig()
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .localPosition(new Vector3(-65, 0, 0), true);
            Go.to(destroyButton.transform, .5f, destroyConfig);

            GoTweenConfig expandConfig = new GoTweenConfig()
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .localPosition(new Vector3(-30, 0, 0), true)
                .vector2Prop("sizeDelta", new Vector2(-60, 0), true);
            Go.to(background, .5f, expandConfig);

            float currentTime = 0f;
            while(currentTime < .5f) {
                currentTime += Time.unscaledDeltaTime;
                yield return null;
            }

            isRewardAnimating = false;
        }

        // CityFTUE: of the buttons shown, only the first limit + 1 can be pressed; -1 lifts the limit.
        public void SetButtonLimit(int limit) {
            // Only active buttons are counted, so indices follow the visible order. Example: limit
            // 1 leaves shown buttons 0 and 1 pressable and disables the rest. Hidden buttons keep
            // their previous state.
            List<GroundElementMenuButtonView> shown = allButtonViews.Where(b => b.gameObject.activeSelf).ToList();
            for (int i = 0; i < shown.Count; i++) {
                // The true argument also reaches Button components on inactive children.
                foreach (Button button in shown[i].GetComponentsInChildren<Button>(true)) {
                    button.interactable = limit < 0 || i <= limit;
                }
            }
        }

        public void SelectFirstElement() {
            // The dispatch runs inside a coroutine rather than inline, even with zero delay.
            StartCoroutine(SelectFirstElementAfterDelay(0f));
        }
        
        private IEnumerator SelectFirstElementAfterDelay(float delay) {
            
            yield return new WaitForSeconds(delay);

            // Only from tutorial step 2 onward is the first toolbar button selected.
            if(tutorialStateModel.CurrentTutorial >= 2) {
                elementClickedSignal.Dispatch(allButtonViews[0].elementType);
            }
        }

        /// <summary>
        /// Handles the end of a rewarded ad, using the reward cached by ShowRewardedVideoPopup. A
        /// failed or skipped ad does nothing.
        /// </summary>
        private void RewardedAdClosed(bool success) {

            var element = GlobalObject.lastCachedReward;
            if (success) {
                try
                {
                    // we don't want to highlight by accident
                    if (currentPaletteRecipe != null && currentPaletteRecipe.id == element.key)
                    {
                        recipeManager.MarkRecipeAsDiscovered(currentPaletteRecipe);
                        StartCoroutine(ShowRecipePaletteRoutine(currentPaletteRecipe, false));
                    }
                    else if (!char.IsDigit(element.key, 0)) // a recipe id (a number) would parse as a tool's value
                    {
                        // Case-insensitive parse of the key into a tool type, then selects that
                        // tool as if clicked. An unknown, empty or null key throws an
                        // ArgumentException or one of its subclasses, which the catch below
                        // swallows.
                        var type = (GroundElementType)Enum.Parse(typeof(GroundElementType), element.key, true);
                        elementClickedSignal.Dispatch(type);
                    }
                }
                catch (ArgumentException) { }
            }
        }

        private void OnElementClicked(GroundElementType clickedType) {
            // toggling with the empty type is weird
            if(clickedType != GroundElementType.Empty) {
                CancelHintRoutine();
            }
        }

        private void OnAirElementDrawerClicked(bool open) {
            // We clicked on the air element toggle and not on an actual air element. Clear selection no matter what and cancel hint
            elementClickedSignal.Dispatch(GroundElementType.Empty);

            CancelHintRoutine();
        }
        
        private void OnRewardClicked(RewardItemType clickedType) {
            // toggling with the empty type is weird
            if(clickedType != RewardItemType.None) {
                CancelHintRoutine();

                // Hides the hand only when it is likely showing the reward hint: tutorial done, no
                // reward tutorial running, reward button visible, and hand currently active.
                if(tutorialStateModel.IsFinished && !rewardButtonView.tutorialInProgress && rewardButtonView.baseImage.enabled && tutorialHand.gameObject.activeSelf) {
                    tutorialHand.Hide();
                }
            }
        }

        /// <summary>
        /// hintRoutine is not cleared when ShowHintRoutine finishes. The first relevant click after
        /// the hint has already appeared still passes this check and hides the hand pointing at the
        /// first button.
        /// </summary>
        private void CancelHintRoutine() {
            
            if(hintRoutine != null) {
                StopCoroutine(hintRoutine);
                hintRoutine = null;;
                
                tutorialHand.Hide();
            }
        }

        private IEnumerator ShowHintRoutine() {

            // Waits 7 s of scaled time, so a paused game also pauses the hint.
            yield return new WaitForSeconds(7);

            int i = 0;
            while(i < allButtonViews.Count) {
                Transform buttonViewTrans = allButtonViews[i].transform;
                // Staggers a punch of 1.25 scale across the buttons by 0.25 s each. With 8 buttons
                // the last starts at 1.75 s and ends by 2.25 s, inside the 3 s wait that follows.
                GoTweenConfig config = new GoTweenConfig()
                    .setDelay(.25f * i)
                    .setIterations(1, GoLoopType.PingPong)
                    .setEaseType(GoEaseType.Punch)
                    .scale(1.25f, false);
                Go.to(buttonViewTrans, .5f, config);

                i++;
            }
            
            yield return new WaitForSeconds(3);

            // Reads the reward tutorial flag through CityViewController.Instance rather than
            // through this view's own field.
            if(!CityViewController.Instance.rewardButtonView.tutorialInProgress) {
                tutorialHand.Show();
                tutorialHand.Point(allButtonViews[0].gameObject);
            }
        }

        /// <summary>
        /// Runs for the lifetime of the coroutine. Each cycle waits the interval and then may show
        /// the hand on the reward button for the duration, so with the defaults of 30 and 5 a shown
        /// hint recurs every 35 s.
        /// </summary>
        private IEnumerator RewardHintLoop() {
            float duration = generalParameterConfigModel.GetFloat("SurpriseBuildingHintDuration", 5);
            float interval = generalParameterConfigModel.GetFloat("SurpriseBuildingHintInterval", 30);

            while(true) {
                yield return new WaitForSeconds(interval);

                // Shows the hint only when the tutorial is done, no reward tutorial is active and
                // the reward button is visible. The hand must not already be in use by another
                // hint, and input must be enabled through an active EventSystem.
                if(tutorialStateModel.IsFinished && !rewardButtonView.tutorialInProgress && rewardButtonView.baseImage.enabled && 
                    !tutorialHand.gameObject.activeSelf && EventSystem.current != null && EventSystem.current.enabled) {

                    tutorialHand.Show();
                    tutorialHand.Point(rewardButtonView.gameObject);

                    yield return new WaitForSeconds(duration);
                    
                    // If a reward tutorial started during the display, it now owns the hand, so
                    // the hand is left visible.
                    if(!rewardButtonView.tutorialInProgress) {
                        tutorialHand.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Checking for existing tweens on the target avoids stacking a punch on a button that is
        /// mid-slide, which would corrupt its relative scale.
        /// </summary>
        private void PunchButton(Transform t) {
            // only animate if it is not currently moving
            if (Go.tweensWithTarget(t).Count == 0)
            {
                GoTweenConfig shakeConfig = new GoTweenConfig()
                    .setEaseType(GoEaseType.Punch)
                    .scale(new Vector3(.15f, .15f, .15f), true)
                    .setIterations(1, GoLoopType.PingPong);
                Go.to(t, .5f, shakeConfig);
            }
        }
        #endregion

        private void PlaySound(string path)
        {
            List<string> soundPath = new List<string>();
            soundPath.Add(path);
            // Wraps the single path in the list form the SoundManager expects and plays it on the
            // Main layer.
            soundManager.PlaySound(soundPath, SoundLayer.Main, false);
        }

        // called by the UI
        public void ShowRewardedVideoPopup()
        {
            // The badge sprite was chosen when the palette opened. The get-free sprite means an ad
            // was ready then, so a video is requested; otherwise the remove-ads store popup opens.
            // This needs currentPaletteRecipe to be set, so it only applies while a palette is
            // open.
            if (getFreeImage.sprite == getFreeSprite)
            {
                GameElementData element = new GameElementData(
                    GameElementType.Item,
                    currentPaletteRecipe.id,
                    1);

                // Cached globally so RewardedAdClosed can match the finished ad to this recipe.
                GlobalObject.lastCachedReward = element;
                if (GlobalObject.fakeRewardedAds)
                {
                    GlobalObject.ShowFakeRewardedAd(element);
                }
                else
                {
                    requestRewardedAdsSignal.Dispatch(element);
                }
            }
            else
            { 
                StorePopupView.ShowRemoveAds(false);
            }
        }

        public void RecipePaletteCloseClicked()
        {
            // Ignored while an open or close tween runs, or when the palette is already hidden.
            if (!isPaletteAnimating && recipePaletteObj.activeInHierarchy)
            {
                StartCoroutine(RecipePaletteCloseRoutine());
            }
        }

        private IEnumerator RecipePaletteCloseRoutine()
        {
            // Cleared first, so an ad result arriving after closing no longer matches and does not
            // reopen the palette.
            currentPaletteRecipe = null;

            isPaletteAnimating = true;
            PlaySound("UI/generic_button_click");

            // The resting position is saved because the tween moves the popup onto the recipe
            // button; it is restored after hiding so the next opening tweens back to the right
            // place.
            Vector3 origPos = recipePaletteObj.transform.localPosition;
            GoTweenConfig config = new GoTweenConfig()
                .localPosition(recipeViewButtonObj.transform.localPosition, false)
                .scale(Vector3.zero, false);
            Go.to(recipePaletteObj.transform, .5f, config);
            yield return new WaitForSeconds(.5f);

            recipePaletteObj.transform.localPosition = origPos;
            recipePaletteObj.SetActive(false);
            isPaletteAnimating = false;
        }

        public void ShowUnlockPalette(Recipe recipe)
        {
            if (!isPaletteAnimating)
            {
                StartCoroutine(ShowRecipePaletteRoutine(recipe, true));
            }
        }

        public void ShowRecipePalette(Recipe recipe)
        {
            if (!isPaletteAnimating)
            {
                StartCoroutine(ShowRecipePaletteRoutine(recipe, false));
            }
        }

        /// <summary>
        /// Rebuilds the formula as ingredients, then "=", then the result. Locked recipes show
        /// mystery icons and a grayscale result together with the get-free badge. Unlocked recipes
        /// show real icons and a normal sprite material.
        /// </summary>
        private IEnumerator ShowRecipePaletteRoutine(Recipe recipe, bool isLocked)
        {
            currentPaletteRecipe = recipe;
            isPaletteAnimating = true;
            recipePaletteObj.SetActive(true);
            getFreeImage.gameObject.SetActive(isLocked);

            // Outside iPhone, the get-free sprite is used when fake ads are on or a real ad is
            // ready; on iPhone the unlock-everything sprite is always used.
            if (Application.platform != RuntimePlatform.IPhonePlayer && (GlobalObject.fakeRewardedAds || rewardedAds.IsAdReady()))
            {
                getFreeImage.sprite = getFreeSprite;
            }
            else {
                getFreeImage.sprite = unlockEverythingSprite;
            }

            // Old formula children are cleared before rebuilding. Unity's Destroy is deferred
            // until the end of the frame, so they still exist as children during the rest of this
            // frame.
            foreach (Transform child in formulaIngredientsObj.transform) {
                Destroy(child.gameObject);
            }
            
            foreach (Transform child in formulaResultObj.transform) {
                Destroy(child.gameObject);
            }
            
            int ingredientCount = 0;

            // A single-row recipe lists its ingredient types directly. Plus signs are added
            // between items only for 2 or 3 ingredients, so 3 ingredients yield icon, plus, icon,
            // plus, icon.
            if (recipe.recipe.Count == 1)
            {
                List<GroundElementType> typeList = recipe.recipe[0];
                ingredientCount = typeList.Count;
                for (int i = 0; i < ingredientCount; i++)
                {
                    AddToIngredientBox(isLocked ? mysterySprite : GetSprite(typeList[i]), 0, -1);
                    if (i != (ingredientCount - 1))
                    {
                        if (ingredientCount == 2 || ingredientCount == 3)
                        {
                            GameObject plusObj = Instantiate(symbolPlus);
                            plusObj.transform.SetParent(formulaIngredientsObj.transform);
                            plusObj.transform.localPosition = new Vector3(plusObj.transform.localPosition.x, plusObj.transform.localPosition.y, 0);
                            plusObj.transform.localScale = Vector3.one;
                            Image plusImage = plusObj.GetComponentInChildren<Image>();
                            // The plus image is nudged 8 down for two ingredients and 10 up for
                            // three to sit between the differently shaped grid cells below.
                            float plusOffset = (ingredientCount == 2) ? -8f : 10f;
                            plusImage.transform.localPosition = new Vector3(plusImage.transform.localPosition.x, plusImage.transform.localPosition.y + plusOffset, 0);
                        }
                    }
                }
            }
            else {
                // In a multi-row recipe each row is itself looked up as an ancestor recipe. Its
                // icon is the first type of that recipe's first row. Count and index are passed so
                // the ground tiles get colored.
                ingredientCount = recipe.recipe.Count;
                for (int i = 0; i < ingredientCount; i++)
                {
                    var ancestorRecipe = recipeManager.RecipeForElementTypes(recipe.recipe[i]);
                    List<GroundElementType> typeList = ancestorRecipe.recipe[0];
                    Sprite spriteIcon = GetSprite(typeList[0]);
                    AddToIngredientBox(isLocked ? mysterySprite : spriteIcon, ingredientCount, i);
                }
            }

            GridLayoutGroup grid = formulaIngredientsObj.GetComponent<GridLayoutGroup>();

            float ingredientScaleFactor = 0f;

            // Grid shape and icon scale depend on the ingredient count. Any count other than 2 to
            // 5, including 0, falls to the single large cell at 0.9 scale.
            switch (ingredientCount)
            {
                case 5:
                    grid.cellSize = new Vector2(34f, 29f);
                    grid.padding = new RectOffset(0, 0, 0, -17);
                    grid.constraintCount = 2;
                    ingredientScaleFactor = 0.4f;
                    break;
                case 4:
                    grid.cellSize = new Vector2(45f, 40f);
                    grid.padding = new RectOffset(0, 0, 0, -17);
                    grid.constraintCount = 2;
                    ingredientScaleFactor = 0.5f;
                    break;
                case 3:
                    grid.cellSize = new Vector2(35f, 40f);
                    grid.padding = new RectOffset(0, -6, 0, -12);
                    grid.constraintCount = 2;
                    ingredientScaleFactor = 0.4f;
                    break;
                case 2:
                    grid.cellSize = new Vector2(35f, 80f);
                    grid.padding = new RectOffset(0, -6, 0, -6);
                    grid.constraintCount = 1;
                    ingredientScaleFactor = 0.4f;
                    break;
                default:
                    grid.cellSize = new Vector2(60f,80f);
                    grid.padding = new RectOffset(4, 0, 0, 6);
                    grid.constraintCount = 1;
                    ingredientScaleFactor = 0.9f;
                    break;

            }

            // Scales every child, plus signs included, by the chosen factor.
            foreach (Transform child in formulaIngredientsObj.transform) {
                child.localScale = Vector3.one * ingredientScaleFactor;
            }
            
            GameObject equalObj = Instantiate(symbolEqual);
            equalObj.transform.SetParent(formulaResultObj.transform);
            equalObj.transform.localPosition = new Vector3(equalObj.transform.localPosition.x, equalObj.transform.localPosition.y, 0);
            equalObj.transform.localScale = Vector3.one;
            LayoutElement equalLayout = equalObj.GetComponent<LayoutElement>();
            equalLayout.minHeight = 0;
            equalLayout.minWidth = 50;
            Image equalImage = equalObj.GetComponentInChildren<Image>();
            float equalOffset = -15f;
            equalImage.transform.localPosition = new Vector3(equalImage.transform.localPosition.x, equalImage.transform.localPosition.y + equalOffset, 0);

            GameObject resultObj = Instantiate(resultBuilding);
            resultObj.transform.SetParent(formulaResultObj.transform);
            resultObj.transform.localPosition = new Vector3(resultObj.transform.localPosition.x, resultObj.transform.localPosition.y, 0);
            resultObj.transform.localScale = Vector3.one;
            LayoutElement resultLayout = resultObj.GetComponent<LayoutElement>();
            resultLayout.minHeight = 0;
            // The result slot width follows the ingredient scale. One ingredient gives 0.9 and a
            // minimum width of 72; four give 0.5 and 40.
            resultLayout.minWidth = 80 * ingredientScaleFactor;

            GameObject resultRecipeObj = Instantiate(recipeViewPopupBuildingResultPrefab);
            resultRecipeObj.transform.SetParent(resultObj.transform);
            resultRecipeObj.transform.localPosition = new Vector3(resultRecipeObj.transform.localPosition.x, resultRecipeObj.transform.localPosition.y, 0);
            // The result is drawn one step larger than the ingredients, e.g. 1.0 for a single
            // ingredient and 0.6 for four.
            resultRecipeObj.transform.localScale = Vector3.one * (ingredientScaleFactor + 0.1f);
            RecipeViewPopupBuildingIngredientView viewResult = resultRecipeObj.GetComponent<RecipeViewPopupBuildingIngredientView>();
            viewResult.SetBuildingImage(BuildingView.GetSprite(recipe));

            // The previous opening's material is destroyed before a new one is assigned, so
            // repeated openings do not accumulate Material instances. The shared grayscale
            // material is never destroyed here.
            Destroy(paletteResultMaterial);
            viewResult.building.material = isLocked ? grayscale : (paletteResultMaterial = new Material(Shader.Find("Sprites/Default")));

            Vector3 origPos = recipePaletteObj.transform.localPosition;
            // The palette starts on the recipe button at zero scale and grows to its stored
            // position, mirroring the close animation.
            recipePaletteObj.transform.localPosition = recipeViewButtonObj.transform.localPosition;
            recipePaletteObj.transform.localScale = Vector3.zero;
            GoTweenConfig config = new GoTweenConfig()
                .localPosition(origPos, false)
                .scale(Vector3.one, false);

            Go.to(recipePaletteObj.transform, .5f, config);
            yield return new WaitForSeconds(.5f);

            isPaletteAnimating = false;
        }

        /// <summary>
        /// Adds one ingredient icon with its ground hidden. Only the multi-row path passes an
        /// index, which turns on a colored ground tile.
        /// </summary>
        private void AddToIngredientBox(Sprite icon, int ingredientCount = 0, int ingredientIndex = -1)
        {
            GameObject buildingObj = Instantiate(recipeViewPopupBuildingIngredientPrefab);
            buildingObj.transform.SetParent(formulaIngredientsObj.transform);
            buildingObj.transform.localPosition = new Vector3(buildingObj.transform.localPosition.x, buildingObj.transform.localPosition.y, 0);
            buildingObj.transform.localScale = Vector3.one;
            RecipeViewPopupBuildingIngredientView view = buildingObj.GetComponent<RecipeViewPopupBuildingIngredientView>();
            view.SetIconImage(icon);
            view.HideGround();

            // Different ground pattern colors in some cases
            // The structure of the element i in the drawer is:
            // G1.G1
            // |   |
            // G2.G2
            // so:
            // (n%2==0) => grid n has the same pattern as (n+1)
            // so now comes the second pattern:
            // n%4<2 means [0,2]
            // so
            // (n = 0 -> n%4=0 -> light) == (n=1 -> ? dark : light)
            // (n = 2 -> n%4=2 -> dark ) != (n=3 -> ? dark : light)

            if(icon != mysterySprite &&  ingredientIndex != -1){ 
                // Colors come from the city state for the current city and are looked up by the
                // keys "light" and "dark".
                Dictionary<string, Color32> colors = cityStateManager.cityStateModel.GetColorData(CityViewController.Instance.cityIndex);
                // Even counts: (index+1)%4<2 picks light. For 4 ingredients indices 0 to 3 give
                // light, dark, dark, light, which is a checkerboard on the 2-column grid.
                if (ingredientCount % 2 == 0)
                {
                    view.grid.color = (ingredientIndex + 1) % 4 < 2 ? (Color)colors["light"] : (Color)colors["dark"];
                }
                else {
                    // Odd counts alternate by index, so 5 ingredients in 2 columns give light,
                    // dark / light, dark / light.
                    view.grid.color = (ingredientIndex % 2 == 0) ? (Color)colors["light"] : (Color)colors["dark"];
                }
                view.grid.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns the sprite of the first toolbar button with the type, or null when no button has
        /// it.
        /// </summary>
        private Sprite GetSprite(GroundElementType type) {
            Sprite s = null;
			foreach (GroundElementMenuButtonView buttonView in allButtonViews) {
				if (type == buttonView.elementType) {
					s = buttonView.buttonImage.sprite;
                    break;
				}
			}
            return s;
		}
    }
}
