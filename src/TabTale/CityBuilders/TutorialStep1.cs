/*
 * First tutorial step, index 0: teaches laying road on three tiles in row 5. Prepare hides the
 * back and recipe buttons and leaves only the road element in the bar. Play locks clicks to
 * highlighted tiles, clears the three tiles, puts the recipe "025" building on the first one and
 * points at the road button. Choosing the road highlights the second tile, and a building there
 * highlights the third. A building on the third calls Finish, which advances the tutorial and
 * signals completion; this step leaves the click and drag locks set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
	public class TutorialStep1 : TutorialStep
	{
		public Image backButton;
		public Image recipeButton;
		public GroundElementMenuView elementMenuView;
		public GroundElementMenuButtonView[] elements;
		public TutorialMask tutorialMask;
		public TutorialBubble tutorialBubble;
		public TutorialHand tutorialHand;

		private TileView tile1;
		private TileView tile2;
		private TileView tile3;
		/// <summary>
		/// Set on the first road selection so the prompt and highlight happen once; it also ends
		/// the pointer loop.
		/// </summary>
		private bool roadElementSelected = false;

		[Inject]
		public RecipeManager recipeManager { get; set; }

		[Inject]
		public NewBuildingSignal newBuildingSignal { get; set; }

		[Inject]
		public ElementClickedSignal elementClickedSignal { get; set; }

        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

		protected override void OnRegister()
		{
			base.OnRegister();

			newBuildingSignal.AddListener(NewBuildingConstructed);
			elementClickedSignal.AddListener(ElementClicked);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			newBuildingSignal.RemoveListener(NewBuildingConstructed);
			elementClickedSignal.RemoveListener(ElementClicked);
		}

		protected override int GetStep()
		{
			return 0;
		}

		protected override void Prepare()
		{
			base.Prepare();

			HideButtons();
			ShowMaterialBar();
		}

		protected override void Play()
		{
			base.Play();

			// Static flags shared by every tile; Step 2's closing routine is what clears them.
			TileView.onlyProcessClicksOnHighlightedTiles = true;
			TileView.dragDisabled = true;

			// Columns 19, 18 and 17 in row 5: tile1 gets the placed building, tiles 2 and 3 are
			// where the player builds.
			tile1 = GetTile(5, 19);
			tile2 = GetTile(5, 18);
			tile3 = GetTile(5, 17);

			// Demolishes whatever already stands on the three tiles before the building is placed
			// on tile1.
			ClearTiles();

			var signRecipe = recipeManager.RecipeForRecipeID("025", false);
			tile1.AddBuilding(signRecipe, true);

            analytics.LogEvent("Tutorial", new string[]{"Step_Start", "1"});
			ShowFirstMessage();

			StartCoroutine(ShowRoadElementPointer());
		}

		void HideButtons()
		{
			// Alpha zero hides the image while the disabled Button stops clicks.
			backButton.color = new Color(1, 1, 1, 0);
			backButton.GetComponent<Button>().enabled = false;

			recipeButton.color = new Color(1, 1, 1, 0);
			// GetComponentInParent checks the image's own object before its parents.
			recipeButton.GetComponentInParent<Button>().enabled = false;
		}

		void ShowMaterialBar()
		{
			for (int i = 0; i < elements.Length; ++i)
			{
				if (elements[i].elementType == GroundElementType.SourStrip)
				{
					elements[i].gameObject.SetActive(true);
				}
				else
				{
					elements[i].gameObject.SetActive(false);
				}
			}
		}

		void ClearTiles()
		{
			if (tile1.building != null)
			{
				tile1.building.StartDemolition(0f, true);
			}
			
			if (tile2.building != null)
			{
				tile2.building.StartDemolition(0f, true);
			}

			if (tile3.building != null)
			{
				tile3.building.StartDemolition(0f, true);
			}
		}

		void ShowFirstMessage()
		{
			tutorialBubble.Show();
			tutorialBubble.SetText("Hi there, Mayor!\nLet's start by building a road.");
		}

		void ShowSecondMessage()
		{
			tutorialBubble.Show();
			tutorialBubble.SetText("Place the road on the yellow tile.");
		}
		
		void HideMessage()
		{
			tutorialBubble.Hide();
		}

		IEnumerator ShowRoadElementPointer() 
		{
			// If several elements match, the last one is used.
			GroundElementMenuButtonView road = null;
			for (int i = 0; i < elements.Length; ++i)
			{
				if (elements[i].elementType == GroundElementType.SourStrip)
				{
					road = elements[i];
				}
			}
			
			var roadButton = road.GetComponent<Button>();
			roadButton.enabled = true;

			tutorialMask.Show();
			tutorialHand.Show();

			var start = Time.time;
			// Follows the button each frame for at most two seconds of game time or until the road
			// is chosen; the mask and hand then stay where they last were.
			while (Time.time < (start + 2) && !roadElementSelected)
			{
				tutorialMask.Center(road.buttonImage.gameObject, new Vector3(0.18f, 0.18f));
				tutorialHand.Point(road.buttonImage.gameObject, 30, 45);
				yield return null;
			}
		}

		void UnhighlightAllTiles()
		{
			tile1.Unhighlight();
			tile2.Unhighlight();
			tile3.Unhighlight();
		}

		void HighlightFirstTile()
		{
			// The Vector2 becomes a Vector3 with z zero for Center's parameter.
			tutorialMask.Center( tile2.gameObject, new Vector2(0.5f, 0.5f));
			tutorialHand.Point3D(tile2.gameObject, 30f, 45);
			UnhighlightAllTiles();
			tile2.Highlight();
		}

		void HighlightSecondTile()
		{
			tutorialMask.Center(tile3.gameObject, new Vector2(0.5f, 0.5f));
			tutorialHand.Point3D(tile3.gameObject, 30f, 45);

			UnhighlightAllTiles();
			tile3.Highlight();
		}

		void Finish()
		{
            UnhighlightAllTiles();
            // Dispatches Empty through the same element signal that reported the road choice.
            elementClickedSignal.Dispatch(GroundElementType.Empty);

            // CurrentTutorial is set before the signal so listeners that read it, such as Step 2's
            // Setup, already see step 1.
            tutorialStateModel.CurrentTutorial = GetStep() + 1;
            tutorialStepCompletedSignal.Dispatch(GetStep());

			analytics.LogEvent("Tutorial", new string[]{"Step_Completed", "1"});
		}

		TileView GetTile(int row, int col)
		{
			// Scans each tile list from its start while the tiles have the requested row; the
			// first tile with another row moves on to the next list. Returns null if no match is
			// found.
			var ring = Ground.Instance.tileRingList;
			for (int i = 0; i < ring.Count; ++i)
			{
				var tileList = ring[i];
				for (int j = 0; j < tileList.Count; ++j)
				{
					var tile = tileList[j];
					if (tile.rowIndex != row)
					{
						break;
					}

					if (tile.colIndex == col)
					{
						return tile;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Ignored once the tutorial is finished or another step is current.
		/// </summary>
		void ElementClicked(GroundElementType element)
		{
			if (tutorialStateModel.IsFinished)
			{
				return;
			}

			if (tutorialStateModel.CurrentTutorial != GetStep())
			{
				return;
			}

			if (element == GroundElementType.SourStrip && !roadElementSelected)
			{
				ShowSecondMessage();
				HighlightFirstTile();
				roadElementSelected = true;
			}
		}

		void NewBuildingConstructed(BuildingView building)
		{
			if (tutorialStateModel.IsFinished)
			{
				return;
			}
			
			if (tutorialStateModel.CurrentTutorial != GetStep())
			{
				return;
			}
			
			// Buildings on any other tile, including tile1, are ignored.
			if (building.parentTile == tile2 )
			{
				HideMessage();
				HighlightSecondTile();
			}
			else if (building.parentTile == tile3)
			{
				Finish();
			}
		}

		protected override void TutorialStepCompleted(int step)
		{
			base.TutorialStepCompleted(step);
		}
	}
}
