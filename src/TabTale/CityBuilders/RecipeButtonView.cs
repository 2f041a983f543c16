/*
 * Drives the recipe-book button. It collects recipes sent by the discovered-recipe signal, punches
 * the button's scale when it is not already animating, and passes the collected list to a newly
 * instantiated popup when the button is clicked. After the loading-complete signal, and only while
 * the tutorial is finished but the recipe hint is not yet shown, Update adds elapsed time to the
 * tutorial model's game time and saves it every few seconds. Once that time reaches a configured
 * delay, Update starts a looping wobble and a timed tutorial hand. A click stops the wobble, shows
 * the hint once and hides the hand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

using strange.extensions.injector.api;
using strange.extensions.mediation.impl;

using TabTale;
using GameStateData;
using GameStateManagerSpace;
using GoKit;
using GameLogic;
using StrangeIoC.scripts.usercode.View.Debug;
using Extensions;
using TabTale.Analytics;
using PluginFramework;

//---------------------------------------------------------------------
namespace TabTale.CityBuilders
{
    public class RecipeButtonView : GameView
    {
        // Animation settings
        private const string recipeButtonAlertAnimationTimeLeftKey = "recipeButtonAlertAnimationTimeLeftKey";
        /// <summary>
        /// Seconds of accumulated game time before the wobble starts, read in Awake from config key
        /// "TutorialRecipeDelay" with 420 as the fallback passed in; it is also the default for the
        /// stored time-left value.
        /// </summary>
        private int recipeButtonAlertAnimationTimer;
        /// <summary>
        /// Restored from PlayerPrefs on register, set to -1 by a click and written back on
        /// unregister; nothing in this class reads it to decide anything.
        /// </summary>
        private int recipeButtonAlertAnimationTimeLeft;

        //---------------
        // Inspector API
        //---------------
        // Recipe View Settings
        public GameObject recipeViewPopupPrefab;
        /// <summary>
        /// Target of the wobble and of the tutorial hand; its rotation is zeroed on click.
        /// </summary>
        public Image buttonImage;
        public TutorialHand tutorialHand;

        // Member Vars
        List<Recipe> newlyDiscoveredRecipes;
        /// <summary>
        /// Non-null once the wobble has begun; this class never sets it back to null, so Update
        /// starts the wobble at most once per instance.
        /// </summary>
        GoTween tween;
        /// <summary>
        /// Update does nothing until the loading-complete signal sets this.
        /// </summary>
        bool hasSceneFinishedLoading = false;

        //-----------
        // Injection
        //-----------
        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel{ get; set; }

		[Inject]
		public RecipeManager recipeManager { get; set; }

		[Inject]
		public RecipeDiscoveredSignal recipeDiscoveredSignal { get; set; }

		[Inject]
		public SoundManager soundManager { get; set; }
		
		[Inject]
		public RateUsManager rateUsManager { get; set; }

		[Inject]
		public TutorialStateModel tutorialStateModel { get; set; }
		
		[Inject]
		public LoadingCompleteSignal loadingCompleteSignal { get; set; }

		[Inject]
		public IAnalyticsService analytics { get; set; }


        //----------------
        // Public Methods
        //----------------
        protected override void Awake()
        {
            base.Awake();
            // Only the int from the config model is used; the delay is compared against game time
            // in seconds.
            this.recipeButtonAlertAnimationTimer = this.generalParameterConfigModel.GetInt("TutorialRecipeDelay", 420);
        }

		protected override void OnRegister()
		{
			base.OnRegister();

			// A fresh pending list per registration; RecipeDiscovered appends and RecipeViewClick
			// empties it.
			newlyDiscoveredRecipes = new List<Recipe>();
            
            // listen for new recipes
            this.recipeDiscoveredSignal.AddListener(RecipeDiscovered);
			
			// Update is gated on this callback firing.
			loadingCompleteSignal.AddListener(OnLoadingComplete);

            // -------------------------------
            // Restore Animation timer status
            // This is used to allow a very rare condition (when the user taps once right after the item finally pop out) and acidentaly tab the button without notice
            this.recipeButtonAlertAnimationTimeLeft = PlayerPrefs.GetInt(recipeButtonAlertAnimationTimeLeftKey, recipeButtonAlertAnimationTimer);
		}

		/// <summary>
		/// Both listeners are removed so the unregistered view gets no more signals, then time-left
		/// is persisted.
		/// </summary>
		protected override void OnUnRegister()
		{
			base.OnUnRegister();
            this.recipeDiscoveredSignal.RemoveListener(RecipeDiscovered);
			loadingCompleteSignal.RemoveListener(OnLoadingComplete);

            // -------------------------------
            // Store Animation Timer Status
            PlayerPrefs.SetInt(recipeButtonAlertAnimationTimeLeftKey, this.recipeButtonAlertAnimationTimeLeft);
		}
        
		void OnLoadingComplete()
		{
			hasSceneFinishedLoading = true;
		}
        
        void Update()
        {
            // The timer stops for good once RecipeHintShown is set, which happens on the first
            // click.
            if (hasSceneFinishedLoading && tutorialStateModel.IsFinished && !tutorialStateModel.RecipeHintShown)
            {
                // Whole seconds before and after this frame: e.g. 7.9 plus 0.2 gives 7 and 8, and
                // 8 % 4 == 0, so the state is saved. A frame that jumps from 7.9 to 9.1 gives
                // checkTo 9 and skips the save.
                float checkFrom = Mathf.FloorToInt(tutorialStateModel.GameTime);
                float checkTo = Mathf.FloorToInt(tutorialStateModel.GameTime + Time.deltaTime);
                tutorialStateModel.GameTime += Time.deltaTime;
                if (checkTo % 4 == 0 && checkFrom != checkTo)
                {
                    //save state
                    tutorialStateModel.Save_();   
                }
                
                // Waits while the reward button's own tutorial runs, and the null check keeps the
                // wobble from restarting every frame.
                if (tutorialStateModel.GameTime >= recipeButtonAlertAnimationTimer && !CityViewController.Instance.rewardButtonView.tutorialInProgress && this.tween == null)
                { 
                    // A 0.1 s relative turn of +10 degrees on z. On completion, a 0.4 s relative
                    // turn of -20 degrees ping-pongs with -1 iterations, which GoKit treats as
                    // endless, so the image swings between about +10 and -10 degrees.
                    GoTweenConfig config = new GoTweenConfig()
                        .localEulerAngles(new Vector3(0, 0, 10), true);
                    tween = Go.to(buttonImage.gameObject.transform, 0.1f, config);
                    tween.setOnCompleteHandler(delegate(AbstractGoTween obj)
                    {
                            config = new GoTweenConfig()
                                .setIterations(-1, GoLoopType.PingPong)
                                    .setEaseType(GoEaseType.QuadInOut)
                                .localEulerAngles(new Vector3(0, 0, -20), true);
                            // The field now holds the looping tween; the click removes it by
                            // killing every tween on this transform.
                            tween = Go.to(buttonImage.gameObject.transform, 0.4f, config);
                    });

                    // The hand appears 2.5 s later and hides itself after 5 s.
                    StartCoroutine(DelayShowingTutorialHand());

					// Pairs with the "Step_Completed" event logged when the click lands while the
					// hand is visible.
					analytics.LogEvent("Tutorial", "Step_Start", "6");
                }
            }
        }

        private IEnumerator DelayShowingTutorialHand()
        {
            // WaitForSeconds uses scaled time, so pausing the time scale delays the hand.
            yield return new WaitForSeconds(2.5f);

            tutorialHand.Show();
            tutorialHand.Point(buttonImage.gameObject, 30f, 45f);
            yield return new WaitForSeconds(5f);

            tutorialHand.Hide();
        }

		// receive a recipe from the manager
		void RecipeDiscovered(Recipe recipe)
		{
			// add to the pile
			newlyDiscoveredRecipes.Add (recipe);

			// if were not animating currently animate the punch
			if (Go.tweensWithTarget (this.gameObject.transform, false).Count <= 0)
			{
				// Started only when no tween targets this transform, so several discoveries in
				// quick succession produce one punch: two 2-second elastic scale punches of 0.15.
				GoTweenConfig pop = new GoTweenConfig();
				pop.setEaseType(GoEaseType.ElasticPunch);
				pop.scale(new Vector3(0.15f,0.15f,0.15f), true);
				pop.setIterations(2, GoLoopType.RestartFromBeginning);
				Go.to(this.gameObject.transform, 2, pop);
			}

			// Each discovered recipe adds one satisfaction point.
			rateUsManager.AddSatisfactionPoints (1);

			analytics.LogEvent("Recipe_Book_Unlock_Item", "Unlock_Item", recipe.name);
		}
        
        
        // click callback
        public void RecipeViewClick()
        {
            // check if recipe view prefab set
            if (recipeViewPopupPrefab == null)
            {
                // Returns before touching the wobble, the pending list or the tutorial state.
                CoreLogger.LogError("CityViewController.recipeViewPopupPrefab is null!");
                return;
            }

            // -------------------------------
            // Stop animation
            Go.killAllTweensWithTarget(this.buttonImage.gameObject.transform);

            // Killing the tween leaves the image mid-swing, so its rotation is reset by hand.
            this.buttonImage.gameObject.transform.localEulerAngles = Vector3.zero;

            // -1 marks the alert as dismissed; it is saved to PlayerPrefs on unregister.
            this.recipeButtonAlertAnimationTimeLeft = -1;
            // -------------------------------

            // bounce
            PunchButton (this.gameObject.transform);

            // click sound
            PlaySound("UI/generic_button_click");

            // instantiate and attach
			GameObject recipeView = Instantiate (recipeViewPopupPrefab);
			// Needs an active object named "PopupCanvas"; worldPositionStays false keeps the
			// prefab's local layout under the canvas.
			recipeView.transform.SetParent(GameObject.Find("PopupCanvas").transform, false);

            // pass the stack of recipes
			RecipeViewPopupView recipeViewPopup = recipeView.GetComponent<RecipeViewPopupView>();
			// After the hand-over the pending list is emptied, so later discoveries start a new
			// batch.
			recipeViewPopup.DiscoveredRecipes (newlyDiscoveredRecipes);
			newlyDiscoveredRecipes.Clear();
			
            // The hint shows once, and setting the flag also ends Update's timer and wobble check.
            if (!tutorialStateModel.RecipeHintShown)
            {
                recipeViewPopup.ShowHint();
                tutorialStateModel.RecipeHintShown = true;
            }


			// The hand is visible only inside its 5-second window, so completion is logged only
			// for a click during that time.
			if (tutorialHand.gameObject.activeSelf) {
				tutorialHand.Hide();
				analytics.LogEvent("Tutorial", "Step_Completed", "6");
			}            
        }

        //------------------
        // Internal Methods
        //------------------
        void PunchButton(Transform t)
        {
            // Skips when any tween targets the transform, for example a discovery punch still
            // running. The time-scale-independent update lets the bounce play while the game is
            // paused.
            if (Go.tweensWithTarget (t, false).Count == 0)
            {
                GoTweenConfig pop = new GoTweenConfig();
                pop.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
                pop.setEaseType(GoEaseType.ElasticPunch);
                pop.scale(new Vector3(0.15f,0.15f,0.15f), true);
                pop.setIterations(1, GoLoopType.PingPong);
                Go.to(t, 0.5f, pop);
            }
        }

		void PlaySound(string path)
		{
			// The sound manager takes a list of paths, so the single path is wrapped.
			List<string> inLineSounds = new List<string>();
			inLineSounds.Add(path);
			soundManager.PlaySound(inLineSounds, SoundLayer.Main, false);
		}
    }
}
