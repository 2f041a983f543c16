/*
 * Runs the tutorial step with index 2. Once the loading signal arrives, Update accumulates play
 * time in the tutorial model and saves it every four seconds. ShowBubbleRequest waits for that
 * time to reach a configured delay, then looks for a building on a tile near the horizontal center
 * of the screen that matches the clean-building request. It adds a thought bubble to that
 * building, keeps the mask on the bubble, restricts tile input and disables the menu buttons. A
 * click on the bubble hides the prompt, and five seconds later Finish restores input, advances the
 * tutorial index and dispatches the completion signal.
 */
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TabTale.CityBuilders;
using TabTale;
using strange.extensions.mediation.impl;

namespace TabTale.CityBuilders
{
	public class TutorialStep3 : TutorialStep
	{
		public Image backButton;
        public Image recipeButton;
        public RewardButtonView rewardButton;
		public GroundElementMenuView elementMenuView;
		public GroundElementMenuButtonView[] elements;

		public TutorialMask tutorialMask;
		public TutorialBubble tutorialBubble;
		public TutorialHand tutorialHand;

        /// <summary>
        /// Set once a bubble click is accepted; it ends the FollowThoughtBubble loop and makes
        /// later clicks ignored.
        /// </summary>
        private bool thoughtBubbleClicked = false;
        /// <summary>
        /// Set by the loading-complete signal; until then Update does not advance GameTime.
        /// </summary>
        private bool hasSceneFinishedLoading = false;

		#region Strange

        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
		[Inject]
		public RecipeManager recipeManager { get; set; }
        [Inject]
        public NewBuildingSignal newBuildingSignal { get; set; }
        [Inject]
        public ElementClickedSignal elementClickedSignal { get; set; }
        [Inject]
        public ThoughtBubbleClickedSignal thoughtBubbleClickedSignal { get; set; }
        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

		#endregion


		/// <summary>
		/// Each listener added here is removed in OnUnRegister, so the handlers stop firing after
		/// unregistering.
		/// </summary>
		protected override void OnRegister ()
		{
			base.OnRegister ();
            thoughtBubbleClickedSignal.AddListener(ThoughtBubbleClicked);
            loadingCompleteSignal.AddListener(OnLoadingComplete);
		}

        protected override void OnUnRegister()
        {
			base.OnUnRegister ();
            thoughtBubbleClickedSignal.RemoveListener(ThoughtBubbleClicked);
            loadingCompleteSignal.RemoveListener(OnLoadingComplete);
        }

        private void OnLoadingComplete()
        {
            hasSceneFinishedLoading = true;
        }

        private void Update()
        {
            // GameTime advances after loading while the tutorial is unfinished and the current
            // index is at or past this step, so it also keeps counting during later steps.
            if (hasSceneFinishedLoading && !tutorialStateModel.IsFinished && tutorialStateModel.CurrentTutorial >= GetStep())
            {
            	// The save fires once per crossing of a multiple of 4: GameTime 7.9 plus deltaTime
            	// 0.2 gives prev 7 and new 8, and 8 % 4 == 0 with 7 != 8, so it saves. The next
            	// frame gives 8 and 8, so it does not save again.
            	int prevGameTime = Mathf.FloorToInt(tutorialStateModel.GameTime);
            	int newGameTime = Mathf.FloorToInt(tutorialStateModel.GameTime + Time.deltaTime);
                tutorialStateModel.GameTime += Time.deltaTime;

                //save every 4 seconds
                if (newGameTime % 4 == 0 && prevGameTime != newGameTime)
                {
                    tutorialStateModel.Save_();
                }
            }
        }

		protected override int GetStep()
		{
			return 2;
		}
		
		protected override void Prepare()
		{
			base.Prepare();
		}
		
		protected override void Play()
		{
			base.Play ();

			elementClickedSignal.Dispatch( GroundElementType.Empty );

            StartCoroutine(ShowBubbleRequest());
		}
		
		private IEnumerator ShowBubbleRequest()
		{
            yield return new WaitForSeconds(5);

            // The delay is read as an integer count of seconds (default 60) and compared against
            // the accumulated GameTime.
            float delay = generalParameterConfigModel.GetInt("TutorialStep3Delay", 60);

			TileView tile = null;
            // Polls every 5 seconds until a candidate tile exists, the delay has passed, the
            // reward button is not in a tutorial, and the hand is hidden. The tile is reset on
            // each pass, so a building that stopped qualifying is never used.
            while ( (tile == null) ||
                    (tutorialStateModel.GameTime < delay) ||
                    (rewardButton.tutorialInProgress) ||
                    (tutorialHand.gameObject.activeSelf) )
			{
                yield return new WaitForSeconds(5);
                tile = null;

                List<List<TileView>> tileRingList = Ground.Instance.tileRingList;
                // Scans rings from the last one down to index 1, so ring 0 is never searched; the
                // first qualifying tile in this order wins.
                for (int i = tileRingList.Count-1; i > 0; i--)
                {
                    List<TileView> tileRing = tileRingList[i];
                    for (int j = 0; j < tileRing.Count; j++)
                    {
                        TileView t = tileRing[j];
                        if ((t != null) &&
                            (t.building != null) &&
                            (t.building.enabled) &&
                            (! t.building.IsBeingDemolished()) &&
                            IsMajorityOfTileVisible(t) &&
                            recipeManager.RecipeMatchesRequestType(t.building.recipe, ThoughtBubbleView.BuildingRequestType.CleanBuilding))
                        {
                            tile = t;
                            break;
                        }
                    }

                    // Leaves the ring loop as soon as the inner loop has found a tile.
                    if (tile != null)
                        break;
                }
			}

            analytics.LogEvent("Tutorial", "Step_Start", "3");

            // tile is non-null here because the wait loop only exits once one was found.
            ShowBubbleRequest(tile);
            ShowFirstMessage(tile);
		}

		private void ShowBubbleRequest(TileView tile)
        {
            // This flag also holds back TutorialStep4's wait loop until Finish clears it.
            rewardButton.tutorialInProgress = true;

            // The chosen building must carry a CityCareBuildingAnimationView, because the bubble
            // is added and tracked through it.
            CityCareBuildingAnimationView cityCareAnimationView = tile.building.gameObject.GetComponent<CityCareBuildingAnimationView>();
            cityCareAnimationView.AddThoughtBubble();
            StartCoroutine(FollowThoughtBubble(cityCareAnimationView));

            // These static flags apply to every TileView and stay set until Finish clears them.
            TileView.onlyProcessClicksOnHighlightedTiles = true;
            TileView.dragDisabled = true;

			DisableButtons();
        }

		/// <summary>
		/// Re-centers the mask on the bubble's requested object every frame; the loop ends when the
		/// click sets thoughtBubbleClicked, and ThoughtBubbleClicked hides the mask.
		/// </summary>
		private IEnumerator FollowThoughtBubble(CityCareBuildingAnimationView request)
		{
			tutorialMask.Show();
			while (!thoughtBubbleClicked)
			{
				tutorialMask.Center(request.GetThoughtBubbleView().requestedObject.gameObject, new Vector3(0.25f, 0.25f));
				yield return null;
			}
		}

		private void ShowFirstMessage(TileView tile)
        {            
			tutorialBubble.Show();

			// The tile was picked by this same clean-building check, so a tile found by
			// ShowBubbleRequest shows the first text.
			if (recipeManager.RecipeMatchesRequestType(tile.building.recipe, ThoughtBubbleView.BuildingRequestType.CleanBuilding))
            {
                tutorialBubble.SetText("This building is dirty, tap the bubble to help your citizens clean it!");
            }
            else
            {
                tutorialBubble.SetText("Tap the bubble to fulfill your neighbor's requests.");
            }
		}

		private void HideMessage()
		{
			tutorialBubble.Hide();
		}

		/// <summary>
		/// Disabling the Button components blocks clicks but leaves the images visible. The recipe
		/// button's Button sits on a parent object, and EnableButtons reverses each change.
		/// </summary>
		private void DisableButtons()
		{
			backButton.GetComponent<Button>().enabled = false;
			rewardButton.GetComponent<Button>().enabled = false;
			recipeButton.GetComponentInParent<Button>().enabled = false;
			
			for (int i=0; i<elements.Length; i++)
			{
				elements[i].GetComponent<Button>().enabled = false;
			}		
        }

		/// <summary>
		/// Called by name through Invoke in ThoughtBubbleClicked, so renaming it breaks completion
		/// of the step.
		/// </summary>
		private void Finish()
		{
			EnableButtons ();

            TileView.onlyProcessClicksOnHighlightedTiles = false;
			TileView.dragDisabled = false;

			// Moves the index to 3, the value TutorialStep4.GetStep returns.
			tutorialStateModel.CurrentTutorial = GetStep () + 1;
			tutorialStateModel.IsFinished = true;
			tutorialStepCompletedSignal.Dispatch (GetStep ());

            analytics.LogEvent("Tutorial", "Step_Completed", "3");

            rewardButton.tutorialInProgress = false;
		}

		private void EnableButtons()
		{
			backButton.GetComponent<Button>().enabled = true;
			rewardButton.GetComponent<Button>().enabled = true;
			recipeButton.GetComponentInParent<Button>().enabled = true;
			
			for (int i=0; i<elements.Length; i++)
			{
				elements[i].GetComponent<Button>().enabled = true;
			}			
		}

		/// <summary>
		/// Returns the first tile matching both row and col, or null. Within each ring it stops at
		/// the first tile whose row differs, so only the leading run of tiles in that row is
		/// checked.
		/// </summary>
		private TileView GetTile(int row , int col)
		{
            List<List<TileView>> tileRingList = Ground.Instance.tileRingList;
			for (int i=0; i<tileRingList.Count; i++)
			{
				List<TileView> tileRing = tileRingList[i];
				for (int t=0; t<tileRing.Count; t++)
				{
					TileView tileView = tileRing[t];
					if (tileView.rowIndex != row)
					{
						break;
					}
					
					if (tileView.colIndex == col)
					{
						return tileView;
					}
				}
			}

			return null;
		}

        /// <summary>
        /// Checks only the horizontal position: the tile's screen center must lie in the middle 40%
        /// of the camera width. For a 1000-pixel width that means x from 300 to 700; the vertical
        /// position is not tested.
        /// </summary>
        private bool IsMajorityOfTileVisible(TileView tile)
        {
            float screenWidth = Camera.main.pixelWidth;
            float screenHeight = Camera.main.pixelHeight;
            float edgeX = 0.3f * screenWidth;
            float min_allowed_X = edgeX;
            float max_allowed_X = screenWidth - edgeX;
            
            Vector3 center = Camera.main.WorldToScreenPoint(tile.transform.position);
            
            return (center.x >= min_allowed_X) && (center.x <= max_allowed_X);
        }

        /// <summary>
        /// Ignores clicks once finished, once already handled, or while another step is current.
        /// Otherwise it hides the prompt and schedules Finish five seconds later.
        /// </summary>
        private void ThoughtBubbleClicked(ThoughtBubbleView thoughtBubble)
		{
			if (tutorialStateModel.IsFinished || thoughtBubbleClicked)
            {
                return;
            }

            if (tutorialStateModel.CurrentTutorial != GetStep())
            {
                return;
            }

            thoughtBubbleClicked = true;
			HideMessage();
			tutorialMask.Hide();
			Invoke("Finish", 5);
		}
		
		protected override void TutorialStepCompleted(int step)
        {
			base.TutorialStepCompleted (step);
			
			Setup ();
		}
	}
}
