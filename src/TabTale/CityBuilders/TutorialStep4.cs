/*
 * Runs the tutorial step with index 3. Play hides the decoration button and starts a coroutine
 * that waits until GameTime reaches a configured delay and no reward-button tutorial or hand is
 * active. In this code GameTime is only advanced by TutorialStep3's Update. The coroutine then
 * fades the button in, opens the decoration side bar, and points the mask and hand at the first
 * air element. Selecting that element shrinks the sky's box collider and retargets the pointer.
 * Creating an air object restores the collider and input, marks the step finished, and dispatches
 * the completion signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TabTale.CityBuilders;
using TabTale;
using strange.extensions.mediation.impl;

namespace TabTale.CityBuilders
{
	public class TutorialStep4 : TutorialStep
	{
		public Image backButton;
		public Image decorationButton;
        public Image recipeButton;
        public RewardButtonView rewardButton;
		public GroundElementMenuView elementMenuView;
		public GroundElementMenuButtonView[] elements;
		public DecorationSideBarView decorationBarSideView;
		public AirElementMenuButtonView[] airElements;
		public ScrollRect scrollRect;
		public TutorialMask tutorialMask;
		public TutorialBubble tutorialBubble;
		public TutorialHand tutorialHand;

        /// <summary>
        /// Set on the first click of the first air element; it stops the pointing loop and blocks a
        /// second collider change.
        /// </summary>
        private bool airElementSelected = false;
        public GameObject tutorialCenterAirObj;
        /// <summary>
        /// Saved before the sky collider is shrunk and written back in NewAirObjectCreated.
        /// </summary>
        private Vector3 origSkyColliderSize;
        private Vector3 origSkyColliderCenter;
		
		#region Strange
		
        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
		[Inject]
		public RecipeManager recipeManager { get; set; }
        [Inject]
        public AirElementClickedSignal airElementClickedSignal {get; set;}
        [Inject]
        public NewAirObjectSignal newAirObject { get; set; }
        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

		#endregion
		
		
		protected override void OnRegister ()
		{
			base.OnRegister ();
			
			newAirObject.AddListener (NewAirObjectCreated);
			airElementClickedSignal.AddListener(AirElementClicked);
		}
		
		protected override void OnUnRegister ()
		{
			base.OnUnRegister ();
			
			newAirObject.RemoveListener (NewAirObjectCreated);
			airElementClickedSignal.RemoveListener(AirElementClicked);
		}
		
		protected override int GetStep ()
		{
			return 3;
		}
		
		protected override void Prepare ()
		{
			base.Prepare ();
		}
		
		protected override void Play ()
		{
			base.Play ();

			// Alpha 0 plus a disabled Button keeps the decoration button invisible and unclickable
			// until _ShowDecorationBar fades it in.
			decorationButton.color = new Color(1,1,1,0);
            decorationButton.GetComponent<Button>().enabled = false;

            StartCoroutine(ShowDecorationBar());
		}

        private IEnumerator ShowDecorationBar()
        {
            yield return new WaitForSeconds(5);

            // The default is 120 seconds of accumulated GameTime, compared as a float.
            float delay = generalParameterConfigModel.GetInt("TutorialStep4Delay", 120);

            // Rechecks every 5 seconds. rewardButton.tutorialInProgress stays true while
            // TutorialStep3's bubble flow runs, so the two prompts do not overlap.
            while ( (tutorialStateModel.GameTime < delay) ||
                    (rewardButton.tutorialInProgress) ||
                    (tutorialHand.gameObject.activeSelf) )
            {
                yield return new WaitForSeconds(5);
            }

            analytics.LogEvent("Tutorial", "Step_Start", "4");

            ShowFirstMessage();
            _ShowDecorationBar();

            yield return null;

            tutorialMask.Show();
            tutorialHand.Show();

            float start = Time.time;
            // Tracks the first air element for at most 2 seconds, or until it is selected; after
            // that the mask and hand stay where they were last placed.
            while (Time.time < start + 2 && !airElementSelected)
            {
                tutorialMask.Center(airElements[0].buttonBackground.gameObject, new Vector3(0.18f, 0.18f));
                tutorialHand.Point(airElements[0].buttonBackground.gameObject, 30f, -60f);
                yield return null;
            }
        }

		private void ShowFirstMessage()
        {            
			tutorialBubble.Show();
			tutorialBubble.SetText("Let's place this cloud in the sky!");
		}

		private void HideMessage()
		{
			tutorialBubble.Hide();
		}

        private void _ShowDecorationBar()
        {
			// Tweens the button's color from transparent to opaque white over 0.3 seconds.
			GoTweenConfig goTweenConfig = new GoTweenConfig().colorProp("color", Color.white, false);
			Go.to(decorationButton, 0.3f, goTweenConfig);
			
			DisableButtons();
			
			TileView.onlyProcessClicksOnHighlightedTiles = true;
			TileView.dragDisabled = true;
			
			decorationBarSideView.DecorationSideBarClick();
        }

		private void DisableButtons()
		{
			backButton.GetComponent<Button>().enabled = false;
			rewardButton.GetComponent<Button>().enabled = false;
			decorationButton.GetComponent<Button>().enabled = false;
			recipeButton.GetComponentInParent<Button>().enabled = false;
			
			for (int i=0; i<elements.Length; i++)
			{
				elements[i].GetComponent<Button>().enabled = false;
			}

			// Starting at 1 leaves airElements[0] clickable, since it is the only choice the step
			// allows; vertical scrolling is also locked so it stays in view.
			for (int i=1; i<airElements.Length; i++)
			{
				airElements[i].GetComponent<Button>().enabled = false;
			}

			scrollRect.vertical = false;
        }

		private void EnableButtons()
		{
			backButton.GetComponent<Button>().enabled = true;
			rewardButton.GetComponent<Button>().enabled = true;
			decorationButton.GetComponent<Button>().enabled = true;
			recipeButton.GetComponentInParent<Button>().enabled = true;
			
			for (int i=0; i<elements.Length; i++)
			{
				elements[i].GetComponent<Button>().enabled = true;
			}

			for (int i=1; i<airElements.Length; i++)
			{
				airElements[i].GetComponent<Button>().enabled = true;
			}

			scrollRect.vertical = true;
		}

		/// <summary>
		/// Finds the tile by row and column the same way as TutorialStep3.GetTile, stopping within
		/// a ring at the first row mismatch; returns null if nothing matches.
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

		private void AirElementClicked(AirElementType element)
		{
			if (tutorialStateModel.IsFinished)
            {
                return;
            }
            
            if (tutorialStateModel.CurrentTutorial != GetStep())
            {
                return;
            }

			// Only the first air element counts, and only once. The collider is saved before being
			// overwritten so the restore gets the real values, then reduced to a 0.5 cube centred
			// at local height 1.15.
			if (element == airElements[0].airElementType && !airElementSelected)
			{
				tutorialMask.Center(tutorialCenterAirObj, new Vector3(0.3f,0.3f));
				tutorialHand.Point(tutorialCenterAirObj, 0f, 45f);
                origSkyColliderCenter = SkyView.Instance.GetComponent<BoxCollider>().center;
                origSkyColliderSize = SkyView.Instance.GetComponent<BoxCollider>().size;
                SkyView.Instance.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
                SkyView.Instance.GetComponent<BoxCollider>().center = new Vector3(0, 1.15f, 0);
                airElementSelected = true;
			}
		}
		
		/// <summary>
		/// Any air object created while this step is current completes it, whichever element was
		/// used.
		/// </summary>
		private void NewAirObjectCreated(AirObjectView airObject)
		{
            if (tutorialStateModel.IsFinished)
            {
                return;
            }
            
            if (tutorialStateModel.CurrentTutorial != GetStep())
            {
                return;
            }

			tutorialMask.Hide();
            tutorialHand.Hide();
            SkyView.Instance.GetComponent<BoxCollider>().size = origSkyColliderSize;
            SkyView.Instance.GetComponent<BoxCollider>().center = origSkyColliderCenter;
			HideMessage();
			EnableButtons();
            TileView.onlyProcessClicksOnHighlightedTiles = false;
			TileView.dragDisabled = false;
			// Moves the tutorial index on to 4 and marks the step finished before signalling
			// completion.
			tutorialStateModel.CurrentTutorial = GetStep () + 1;
			tutorialStateModel.IsFinished = true;
			tutorialStepCompletedSignal.Dispatch (GetStep ());
            analytics.LogEvent("Tutorial", "Step_Completed", "4");
        }
		
		protected override void TutorialStepCompleted(int step)
		{
			base.TutorialStepCompleted (step);
			
			Setup ();
		}
		
	}
}
