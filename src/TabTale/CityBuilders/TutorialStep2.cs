/*
 * Second tutorial step, index 1: teaches building a house and then building on top of it. Prepare
 * hides the back and recipe buttons and shows the road and house elements with only the house
 * clickable. Play clears the target tile and points at the house button. Choosing the house
 * highlights the tile; recipe "001" there refocuses and highlights it again, and recipe "002" on
 * it zooms the city and finishes. Finishing shows a closing message for three seconds, brings back
 * all buttons with staggered scale-in tweens, lifts the click and drag locks and makes step 2
 * current.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
	public class TutorialStep2 : TutorialStep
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
		/// Both fields are looked up at row 6, column 18, so they hold the same tile; the recipe id
		/// in NewBuildingConstructedRoutine tells the two stages apart.
		/// </summary>
		private TileView tile1;
		private TileView tile2;
		private bool houseElementSelected = false;

		[Inject]
		public RecipeManager recipeManager { get; set; }
		
		[Inject]
		public NewBuildingSignal newBuildingSignal { get; set; }
		
		[Inject]
		public ElementClickedSignal elementClickedSignal { get; set; }
		
		[Inject]
		public TileClickedSignal tileClickedSignal { get; set; }

        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

		protected override void OnRegister()
		{
			base.OnRegister();
			
			newBuildingSignal.AddListener(NewBuildingConstructed);
			elementClickedSignal.AddListener(ElementClicked);
			tileClickedSignal.AddListener(TileClicked);
		}
		
		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			
			newBuildingSignal.RemoveListener(NewBuildingConstructed);
			elementClickedSignal.RemoveListener(ElementClicked);
			tileClickedSignal.RemoveListener(TileClicked);
		}
		
		protected override int GetStep()
		{
			return 1;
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
			
			TileView.onlyProcessClicksOnHighlightedTiles = true;
			TileView.dragDisabled = true;

            // Dispatches Empty through the element signal before the step begins, as Step 1's
            // Finish also does.
            elementClickedSignal.Dispatch(GroundElementType.Empty);

			tile1 = GetTile(6, 18);
			tile2 = GetTile(6, 18);
			
			ClearTiles();
			
            analytics.LogEvent("Tutorial", new string[]{"Step_Start", "2"});
			ShowFirstMessage();
			
			StartCoroutine(ShowHouseElementPointer());
		}
		
		void HideButtons()
		{
			backButton.color = new Color(1, 1, 1, 0);
			backButton.GetComponent<Button>().enabled = false;
			
			recipeButton.color = new Color(1, 1, 1, 0);
			recipeButton.GetComponentInParent<Button>().enabled = false;
		}
		
		void ShowMaterialBar()
		{
			for (int i = 0; i < elements.Length; ++i)
			{
				// Elements of other types keep whatever active state they had.
				if (elements[i].elementType == GroundElementType.SourStrip || elements[i].elementType == GroundElementType.ChocolateCube)
				{
					elements[i].gameObject.SetActive(true);
				}

				// Every button but the house is disabled, including the visible road button.
				if (elements[i].elementType != GroundElementType.ChocolateCube)
				{
					elements[i].GetComponent<Button>().enabled = false;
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
		}
		
		void ShowFirstMessage()
		{
			tutorialBubble.Show();
			tutorialBubble.SetText("Let's try a new tool!");
		}
		
		void ShowSecondMessage()
		{
			tutorialBubble.Show();
			tutorialBubble.SetText("Try building on top of this house");
		}
		
		void HideMessage()
		{
			tutorialBubble.Hide();
		}
		
		IEnumerator ShowHouseElementPointer() 
		{
			GroundElementMenuButtonView house = null;
			for (int i = 0; i < elements.Length; ++i)
			{
				if (elements[i].elementType == GroundElementType.ChocolateCube)
				{
					house = elements[i];
				}
			}
			
			var houseButton = house.GetComponent<Button>();
			// The house button stays disabled for two frames before it is enabled.
			houseButton.enabled = false;
			yield return null;
			yield return null;
			houseButton.enabled = true;

			tutorialMask.Show();
			tutorialHand.Show();
			
			var start = Time.time;
			while (Time.time < (start + 2) && !houseElementSelected)
			{
				tutorialMask.Center(house.buttonImage.gameObject, new Vector3(0.18f, 0.18f));
				tutorialHand.Point(house.buttonImage.gameObject, 30, 45);
				yield return null;
			}
		}
		
		void UnhighlightAllTiles()
		{
			tile1.Unhighlight();
			tile2.Unhighlight();
		}
		
		void HighlightFirstTile()
		{
			// Hidden and shown again around the highlight change; the hand offset here is 0.3,
			// against 30 in the pointer loop.
			tutorialMask.Hide();
			tutorialHand.Hide();

			UnhighlightAllTiles();
			tile1.Highlight();

			tutorialMask.Show();
			tutorialMask.Center(tile1.gameObject, new Vector3(0.5f, 0.5f));
			tutorialHand.Show();
			tutorialHand.Point3D(tile1.gameObject, 0.3f, 45);
		}

		void HighlightSecondTile()
		{
			UnhighlightAllTiles();
			tile2.Highlight();

			tutorialMask.Show();
			tutorialMask.Center(tile2.gameObject, new Vector3(0.5f, 0.5f));
			tutorialHand.Show();
			tutorialHand.Point3D(tile2.gameObject, 0.3f, 45);
		}

		void Finish()
		{
			UnhighlightAllTiles();
			tutorialMask.Hide();
			tutorialHand.Hide();
			// Tile highlights and pointers go at once; the rest waits for the closing message.
			StartCoroutine(ExtraFinishRoutine());
		}

		IEnumerator ExtraFinishRoutine()
		{
			tutorialBubble.Show();
			tutorialBubble.SetText("Now have fun creating your own candy city!");
			yield return new WaitForSeconds(3f);
			HideMessage();
			
			// Runs on its own, so the lines below run while the buttons are still animating.
			StartCoroutine(ShowButtons());
			
			elementClickedSignal.Dispatch(GroundElementType.Empty);
			// Clicks on any tile and dragging work again from here.
			TileView.onlyProcessClicksOnHighlightedTiles = false;
			TileView.dragDisabled = false;
			
			// Then CurrentTutorial becomes 2 and completion of step 1 is signalled.
			tutorialStateModel.CurrentTutorial = GetStep() + 1;
			tutorialStepCompletedSignal.Dispatch(GetStep());

            analytics.LogEvent("Tutorial", new string[]{"Step_Completed", "2"});
		}
		
		IEnumerator ShowButtons()
		{
			backButton.GetComponent<Button>().enabled = true;
			recipeButton.GetComponentInParent<Button>().enabled = true;
			rewardButton.gameObject.SetActive(true);
			rewardButton.happinessMeterObj.SetActive(true);
			
			CityViewController.Instance.CheckAdsTimer();
			
			// Each target is set to zero scale first, so it grows to full size over half a second.
			var config = new GoTweenConfig().scale(Vector3.one);
			
			backButton.color = Color.white;
			recipeButton.color = Color.white;
			backButton.transform.localScale = Vector3.zero;
			recipeButton.transform.localScale = Vector3.zero;
			
			yield return new WaitForSeconds(0.1f);
			
			Go.to(recipeButton.transform, 0.5f, config);
			
			// Road and house are enabled without a tween; every other element scales in 0.1
			// seconds after the previous one. Example: with three such elements the recipe button
			// starts at 0.1 s, they start at 0.2, 0.3 and 0.4 s, and the back button at 0.5 s.
			for (int i = 0; i < elements.Length; ++i)
			{
				elements[i].gameObject.SetActive(true);
				elements[i].GetComponent<Button>().enabled = true;
				
				if (elements[i].elementType != GroundElementType.SourStrip && elements[i].elementType != GroundElementType.ChocolateCube)
				{
					elements[i].transform.localScale = Vector3.zero;
					yield return new WaitForSeconds(0.1f);
					Go.to(elements[i].transform, 0.5f, config);
				}
			}
			
			yield return new WaitForSeconds(0.1f);
			Go.to(backButton.transform, 0.5f, config);
		}
		
		/// <summary>
		/// Returns the first tile in a leading run of the requested row in any ring list, or null.
		/// </summary>
		TileView GetTile(int row, int col)
		{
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
			
			if (element == GroundElementType.ChocolateCube && !houseElementSelected)
			{
				HideMessage();
				HighlightFirstTile();
				houseElementSelected = true;
			}
		}

		void TileClicked(TileView tile)
		{
			if (tutorialStateModel.IsFinished)
			{
				return;
			}
			
			if (tutorialStateModel.CurrentTutorial != GetStep())
			{
				return;
			}

			// An empty tile clears highlights and pointers; a tile with a finished building hides
			// the pointers and the message; a building still under construction changes nothing.
			if (tile == tile1 || tile == tile2)
			{
				if (tile.building == null)
				{
					UnhighlightAllTiles();
					tutorialMask.Hide();
					tutorialHand.Hide();
				}
				else if (!tile.InConstruction())
				{
					tutorialMask.Hide();
					tutorialHand.Hide();
					HideMessage();
				}
			}
		}

		/// <summary>
		/// Runs as a coroutine so the first stage can wait for the tile focus before highlighting
		/// again.
		/// </summary>
		void NewBuildingConstructed(BuildingView building)
		{
			StartCoroutine(NewBuildingConstructedRoutine(building));
		}

		IEnumerator NewBuildingConstructedRoutine(BuildingView building)
		{
			if (tutorialStateModel.IsFinished)
			{
				yield break;
			}
			
			if (tutorialStateModel.CurrentTutorial != GetStep())
			{
				yield break;
			}

			// Because both fields are one tile, the first stage needs recipe "001" and the second
			// "002"; other buildings are ignored.
			if (building.parentTile == tile1 && building.recipe.id == "001")
			{
				yield return StartCoroutine(tile1.FocusTileRoutine(true));
				HighlightSecondTile();
				ShowSecondMessage();
			}
			else if (building.parentTile == tile2 && building.recipe.id == "002")
			{
				// The zoom routine runs alongside; Finish does not wait for it.
				StartCoroutine(CityViewController.Instance.OnZoomClickRoutine());
				Finish();
			}
		}
		
		/// <summary>
		/// After the base prepares this step on step 0's completion, Setup plays it at once, since
		/// Step 1 sets CurrentTutorial to 1 before signalling.
		/// </summary>
		protected override void TutorialStepCompleted(int step)
		{
			base.TutorialStepCompleted(step);
			Setup();
		}
	}
}
