/*
 * Runs the city-care wish for one building. AddThoughtBubble attaches a bubble, sets it up for the
 * building and, for clean or trim wishes, spawns dirt or overgrowth (badStuff) under it. The
 * clicked and timeout signals reach every listener, so each handler first checks that the bubble
 * is its own. A click starts a timed coroutine that plays a cleaning or trimming animation with an
 * emitter, removes the badStuff, dispatches the fulfilled signal, launches fireworks and adds
 * happiness to the building's tile. A timeout only drops the bubble and the badStuff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
	/// <summary>
	/// The IThoughtBubblesRequest members report the building's tile, a Building requester type and
	/// whether a care coroutine is running.
	/// </summary>
	public class CityCareBuildingAnimationView : GameView, IThoughtBubblesRequest
	{
		/// <summary>
		/// These paths go to Resources.Load at run time, so each must name a prefab under a
		/// Resources folder.
		/// </summary>
		private const string thoughtBubblePrefabPath = "Prefabs/Shared/ThoughtBubble";
		private const string cityCareOvergrownFlower = "Prefabs/Buildings/CityCareOvergrownFlower";
		private const string cityCareOvergrownForest = "Prefabs/Buildings/CityCareOvergrownForest";
		private const string cityCareBuildingDirt = "Prefabs/Buildings/CityCareBuildingDirt";

		/// <summary>
		/// Set in the inspector; its recipe chooses which badStuff to spawn, and its parentTile
		/// receives the happiness.
		/// </summary>
		[SerializeField]
		private BuildingView building;

		/// <summary>
		/// One prefab is picked at random per job; Random.Range with int bounds excludes the
		/// maximum, so the index runs from 0 to Count - 1. The cleaning list is used only when the
		/// building has no CleaningSequence child.
		/// </summary>
		public List<GameObject> cityCareBuildingCleaningPrefabs;
		public List<GameObject> cityCareTreeTrimmingPrefabs;

		public GameObject cityCareBuildingCleaningEmitter;
		public GameObject cityCareTreeTrimmingEmitter;

		/// <summary>
		/// The single bubble this view owns, or null when no wish is showing; handlers compare the
		/// signal's bubble against it.
		/// </summary>
		private ThoughtBubbleView thoughtBubble;
		/// <summary>
		/// The dirt or overgrowth instance shown while a clean or trim wish is open;
		/// DestroyBadStuff clears it.
		/// </summary>
		private GameObject badStuff;

		/// <summary>
		/// True only from the start of a care coroutine until its last step.
		/// </summary>
		private bool isCityCareInProgress;

		#region Injection
		[Inject]
		public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

		[Inject]
		public RecipeManager recipeManager { get; set; }

		[Inject]
		public ThoughtBubbleClickedSignal thoughtBubbleClickedSignal { get; set;}

		[Inject]
		public ThoughtBubbleTimeoutSignal thoughtBubbleTimeoutSignal { get; set;}

		[Inject]
		public ThoughtBubbleFulfilledSignal thoughtBubbleFulfilledSignal { get; set;}

		[Inject]
		public SoundManager soundManager { get; set; }

		[Inject]
		public Analytics.IAnalyticsService analytics { get; set;}
		#endregion

		#region GameView life cycle
		/// <summary>
		/// OnUnRegister removes exactly these two listeners, keeping registration symmetric.
		/// </summary>
		protected override void OnRegister()
		{
			base.OnRegister();

			thoughtBubbleClickedSignal.AddListener(OnCityCareBegin);
			thoughtBubbleTimeoutSignal.AddListener(OnCityCareTimeout);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			thoughtBubbleClickedSignal.RemoveListener(OnCityCareBegin);
			thoughtBubbleTimeoutSignal.RemoveListener(OnCityCareTimeout);
		}
		#endregion

		/// <summary>
		/// Reuses the current bubble if there is one, otherwise loads, instantiates and parents a
		/// new one at this view's origin. If SetupForBuilding fails, the bubble is destroyed and
		/// the method returns before the old badStuff is touched.
		/// </summary>
		public void AddThoughtBubble()
		{
			if (thoughtBubble == null)
			{
				GameObject thoughtBubblePrefab = Resources.Load(thoughtBubblePrefabPath) as GameObject;
				GameObject thoughtBubbleGO = GameObject.Instantiate(thoughtBubblePrefab);

				if(thoughtBubbleGO != null)
				{
					thoughtBubble = thoughtBubbleGO.GetComponent<ThoughtBubbleView>();
					if(thoughtBubble != null)
					{
						thoughtBubble.transform.SetParent(this.transform);
						//notes: for some reason the scale changes to 0.999681 after setting a transform parent
						thoughtBubble.transform.localScale = Vector3.one;
						thoughtBubble.transform.localPosition = Vector3.zero;

						// Setting up in world space after parenting lines the bubble up with the
						// view's own up axis.
						thoughtBubble.transform.up = this.transform.up;						
					}
				}
			}

			bool requestSetupResults = thoughtBubble.SetupForBuilding(building);
			if(requestSetupResults == false)
			{
				thoughtBubble.DestroyBubble();
				thoughtBubble = null;
				return;
			}

			//notes: we only destroy the bad stuff once we are sure that the request succeeded, setup did not fail
			DestroyBadStuff();

			// The request type comes from the recipe. CleanBuilding always spawns dirt. TrimTree
			// spawns the flower prefab for id "009" and the forest prefab for "010"; any other
			// trim recipe spawns nothing but still logs an impression. Other types spawn and log
			// nothing.
			if(recipeManager.RecipeMatchesRequestType(building.recipe, ThoughtBubbleView.BuildingRequestType.CleanBuilding))
			{
				badStuff = GameObject.Instantiate(Resources.Load(cityCareBuildingDirt) as GameObject);
				analytics.LogEvent("Building_Wish_Impression", 
					"Impression", ThoughtBubbleView.BuildingRequestType.CleanBuilding.ToString());
			}
			else if(recipeManager.RecipeMatchesRequestType(building.recipe, ThoughtBubbleView.BuildingRequestType.TrimTree))
			{
				if(building.recipe.id == "009")
				{
					badStuff = GameObject.Instantiate(Resources.Load(cityCareOvergrownFlower) as GameObject);
				}
				else if(building.recipe.id == "010")
				{
					badStuff = GameObject.Instantiate(Resources.Load(cityCareOvergrownForest) as GameObject);
				}
				analytics.LogEvent("Building_Wish_Impression", 
					"Impression", ThoughtBubbleView.BuildingRequestType.TrimTree.ToString());
			}

			// The badStuff goes under a DirtContainer child when the building has one, otherwise
			// under this view. Its local transform is then reset so it sits at its parent's
			// origin.
			if(badStuff != null)
			{
				DirtContainer dirtContainer = this.GetComponentInChildren<DirtContainer>();
				if(dirtContainer != null)
				{
					badStuff.transform.parent = dirtContainer.transform;
				}
				else
				{
					badStuff.transform.parent = this.transform;
				}
				badStuff.transform.localScale = Vector3.one;
				badStuff.transform.localPosition = Vector3.zero;
				badStuff.transform.localEulerAngles = Vector3.zero;
			}
		}

		public TileView GetLocation()
		{
			return building.parentTile;
		}

		public bool IsCityCareInProgress()
		{
			return isCityCareInProgress;
		}

		public ThoughtBubbleRequesterType GetRequesterType()
		{
			return ThoughtBubbleRequesterType.Building;
		}

		#region Private
		/// <summary>
		/// Reads the request type before destroying the bubble, and clears the field so the next
		/// AddThoughtBubble creates a fresh bubble. The parameter, not the cleared field, goes to
		/// the coroutine, which dispatches it as fulfilled and reads its buildingView.
		/// </summary>
		private void OnCityCareBegin(ThoughtBubbleView thoughtBubble)
		{
			if(this.thoughtBubble == thoughtBubble)
			{
				ThoughtBubbleView.BuildingRequestType requestType = this.thoughtBubble.buildingRequestType;
				this.thoughtBubble.DestroyBubble();
				this.thoughtBubble = null;

				PlaySound("UI/bubble_tap");

				if(requestType == ThoughtBubbleView.BuildingRequestType.CleanBuilding)
				{
					base.StartCoroutine(StartCityCareCleanBuilding(thoughtBubble));
					// The timed sound lengths match the coroutine waits: 7 seconds for cleaning
					// and 4 for trimming.
					PlaySound("UI/Clean house_3", 7f);
					analytics.LogEvent("Building_Wish_Clicked", 
						"Clicked", ThoughtBubbleView.BuildingRequestType.CleanBuilding.ToString());
				}
				else if(requestType == ThoughtBubbleView.BuildingRequestType.TrimTree)
				{
					base.StartCoroutine(StartCityCareTreeTrimming(thoughtBubble));
					PlaySound("UI/cut_trees_2_new (1)", 4f);
					analytics.LogEvent("Building_Wish_Clicked", 
						"Clicked",ThoughtBubbleView.BuildingRequestType.TrimTree.ToString());
				}
			}
		}

		/// <summary>
		/// A timeout gives no happiness and dispatches no fulfilled signal.
		/// </summary>
		private void OnCityCareTimeout(ThoughtBubbleView thoughtBubble)
		{
			if(this.thoughtBubble == thoughtBubble)
			{
				this.thoughtBubble.DestroyBubble();
				this.thoughtBubble = null;

				DestroyBadStuff();
			}
		}

		private void DestroyBadStuff()
		{
			if(badStuff != null)
			{
				GameObject.Destroy(badStuff);
				badStuff = null;
			}
		}

		/// <summary>
		/// Uses a CleaningSequence already inside the building if there is one; otherwise it
		/// instantiates a random cleaning prefab and starts its sequence if it has one. The dirt
		/// fades through DirtView during the fixed 7-second wait, and then everything spawned here
		/// is destroyed.
		/// </summary>
		private IEnumerator StartCityCareCleanBuilding(ThoughtBubbleView thoughtBubble)
		{
			isCityCareInProgress = true;
			// decide which animation to use for cleaning the building

			CleaningSequence cleaningSequence = this.gameObject.GetComponentInChildren<CleaningSequence>();
			// Stays null when the built-in sequence is used, so the cleanup below removes only
			// what this coroutine created.
			GameObject randomCleaningObject = null;

			if(cleaningSequence != null)
			{
				//notes: prefab for cleaningSequence is already in the prefab.
				cleaningSequence.StartAnimation();
			}
			else
			{
				int randomIndex = Random.Range(0, cityCareBuildingCleaningPrefabs.Count);
				GameObject randomCleaningPrefab = cityCareBuildingCleaningPrefabs[randomIndex];

				randomCleaningObject = GameObject.Instantiate(randomCleaningPrefab);
				randomCleaningObject.transform.parent = this.transform;
				randomCleaningObject.transform.localScale = Vector3.one;
				randomCleaningObject.transform.localPosition = Vector3.zero;
				randomCleaningObject.transform.up = this.transform.up;

				if(randomCleaningObject.GetComponent<CleaningSequence>() != null)
				{
					randomCleaningObject.GetComponent<CleaningSequence>().StartAnimation();
				}
			}

			// setup and start emitter
			GameObject emitter = GameObject.Instantiate(cityCareBuildingCleaningEmitter);
			emitter.transform.parent = this.transform;
			emitter.transform.localScale = Vector3.one;
			// This fixed local offset places the cleaning emitter relative to the building's
			// origin.
			emitter.transform.localPosition = new Vector3(0f, 0.254f, -0.181f);
			emitter.transform.up = this.transform.up;

			// dirt fade out
			if(badStuff != null)
			{
				DirtView dirtView = badStuff.GetComponent<DirtView>();
				if(dirtView != null)
				{
					dirtView.FadeOut();
				}
			}

			//notes: wait for animation to end
			yield return new WaitForSeconds(7f);

			// destroy dirt
			DestroyBadStuff();

			// destroy emitter
			GameObject.Destroy(emitter);

			// destroy the wrench and hammer animation prefab object
			if(randomCleaningObject != null)
			{
				GameObject.Destroy(randomCleaningObject);
			}

			// character land back + add happiness
			thoughtBubbleFulfilledSignal.Dispatch(thoughtBubble);
			PlaySound("UI/finish_job");
			thoughtBubble.buildingView.LaunchFireworks();

			// While TopTownsPopup.topTownClicked is true, no happiness is added, but the fireworks
			// and the fulfilled signal still happen.
			if (TopTownsPopup.topTownClicked == false)
			{
				// HappinessAmountBuilding is read from config, with .5f passed as the default.
				float amount = generalParameterConfigModel.GetFloat("HappinessAmountBuilding", .5f);
				building.parentTile.AddPartialHappiness(amount);
			}
			
			isCityCareInProgress = false;
		}


		/// <summary>
		/// Always instantiates a random trimming prefab. Recipe "010" switches that prefab's
		/// TrimmingTree to forest setup. The OvergrownGrass trim and the wait both use
		/// trimmingDuration, so they end together after 4 seconds.
		/// </summary>
		private IEnumerator StartCityCareTreeTrimming(ThoughtBubbleView thoughtBubble)
		{
			isCityCareInProgress = true;

			float trimmingDuration = 4f;

			int randomIndex = Random.Range(0, cityCareTreeTrimmingPrefabs.Count);
			GameObject randomTrimmingPrefab = cityCareTreeTrimmingPrefabs[randomIndex];

			GameObject randomTrimmingObject = GameObject.Instantiate(randomTrimmingPrefab);
			randomTrimmingObject.transform.parent = this.transform;
			randomTrimmingObject.transform.localScale = Vector3.one;
			randomTrimmingObject.transform.localPosition = Vector3.zero;
			randomTrimmingObject.transform.up = this.transform.up;

			if(thoughtBubble.buildingView.recipe.id == "010")
			{
				// For recipe "010", the chosen prefab must contain a TrimmingTree, because the
				// result is used without a null check.
				randomTrimmingObject.GetComponentInChildren<TrimmingTree>().SetupForForest();
			}

			// overgrowth trimming
			if(badStuff != null)
			{
				OvergrownGrass og = badStuff.GetComponentInChildren<OvergrownGrass>();
				if(og != null)
				{
					og.StartTrimming(trimmingDuration);
				}
			}

			// setup and start emitter
			GameObject emitter = GameObject.Instantiate(cityCareTreeTrimmingEmitter);
			emitter.transform.parent = this.transform;
			emitter.transform.localScale = Vector3.one;
			// This offset is lower than the cleaning emitter's (0.095 against 0.254 on y).
			emitter.transform.localPosition = new Vector3(0f, 0.095f, -0.213f);
			emitter.transform.up = this.transform.up;

			yield return new WaitForSeconds(trimmingDuration);

			// destroy dirt
			DestroyBadStuff();

			// destroy trimming object and emitter
			GameObject.Destroy(randomTrimmingObject);
			GameObject.Destroy(emitter);

			// character land back + add happiness
			thoughtBubbleFulfilledSignal.Dispatch(thoughtBubble);
			PlaySound("UI/finish_job");
			thoughtBubble.buildingView.LaunchFireworks();

			if (TopTownsPopup.topTownClicked == false)
			{
				float amount = generalParameterConfigModel.GetFloat("HappinessAmountBuilding", .5f);
				building.parentTile.AddPartialHappiness(amount);
			}
			
			isCityCareInProgress = false;
		}

		/// <summary>
		/// Returns null when no wish is showing.
		/// </summary>
		public ThoughtBubbleView GetThoughtBubbleView ()
		{
			return thoughtBubble;
		}

		#region Sounds
		/// <summary>
		/// Wraps the single path in a list for the SoundManager. A positive timeToPlay goes to
		/// PlayTimedSound; zero or less plays it untimed.
		/// </summary>
		void PlaySound(string path, float timeToPlay = 0f)
		{
			List<string> soundPath = new List<string>();
			soundPath.Add (path);

			if (timeToPlay > 0f) {
				soundManager.PlayTimedSound (soundPath, SoundLayer.Main, timeToPlay);
			} else {
				soundManager.PlaySound (soundPath, SoundLayer.Main, false);
			}
		}
		#endregion
		#endregion
	}
}
