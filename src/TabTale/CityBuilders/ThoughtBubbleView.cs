/*
 * Controls one thought bubble, shown over either a resident or a building. A Setup method fills it
 * in: for a resident it picks a recipe to build, and for a building it picks cleaning or tree
 * trimming. The resident Setup and the building Setup both first run a crowding check against a
 * static list of active requesters. On success the requester joins that list, which DestroyBubble
 * and OnDestroy trim again, and a static counter tracks registered bubbles for the spawning loop.
 * Once registered, a bubble dispatches a timeout signal after 20 seconds, but only when the
 * tutorial is finished. Umbrella requests also dispatch that signal when rain stops.
 * AddRequestedBuilding places the chosen recipe on a nearby empty tile and plays a matching sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TabTale;
using System;

namespace TabTale.CityBuilders
{
    public class ThoughtBubbleView : GameView
    {
        /// <summary>
        /// Measured in whole seconds against startTimestamp. The timeout fires only when the
        /// elapsed time is strictly greater than this value.
        /// </summary>
        const int timeoutInSeconds = 20;

        public enum ThoughtBubbleType
        {
            ResidentRequest,
            BuildingRequest
		}

		public enum ResidentRequestType
		{
            Unknown = -1,
			Umbrella = 1000
		}

        public enum BuildingRequestType
        {
            CleanBuilding,
            TrimTree
        }

        /// <summary>
        /// Static and shared by every bubble. OnRegister raises it and OnUnRegister lowers it, and
        /// ThoughtBubbleLoop reads it to cap how many bubbles are alive.
        /// </summary>
        public static int numberOfBubbles = 0;

        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

        [Inject]
        public NewBuildingSignal newBuildingSignal { get; set; }

        [Inject]
        public ThoughtBubbleClickedSignal thoughtBubbleClickedSignal { get; set; }

        [Inject]
        public ThoughtBubbleTimeoutSignal thoughtBubbleTimeoutSignal { get; set; }

        [Inject]
        public ThoughtBubbleFulfilledSignal thoughtBubbleFulfilledSignal { get; set; }

        [Inject]
        public RecipeManager recipeManager { get; set; }

        [Inject]
        public RainStopSignal rainStopSignal { get; set; }

        [Inject]
        public TutorialStateModel tutorialStateModel { get; set; }

        [Inject]
        public SoundManager soundManager { get; set; }

        [Inject]
        public IBillingService billingService { get; set; }

        [Inject] public ItemConfigModel itemConfigModel { get; set; }
        [Inject] public IAPConfigModel iapConfigModel { get; set; }

        public SpriteRenderer requestedObject;
        public Sprite waterHoseSprite;
        public Sprite shearsSprite;
        public Sprite umbrellaSprite;

        [SerializeField]
    	private Material grayscale;
        /// <summary>
        /// Created per bubble in SetupForResident and destroyed before being replaced and in
        /// OnDestroy. The serialized grayscale material is assigned directly and is never destroyed
        /// here.
        /// </summary>
        private Material requestMaterial;

        /// <summary>
        /// The requester component this bubble belongs to. It is set by a successful setup and is
        /// the entry removed from allThoughtBubbleRequest when the bubble goes away.
        /// </summary>
        IThoughtBubblesRequest thoughtBubbleRequest;
        public GameObject cleaningAnimationPrefab;
        public GameObject TrimTreeAnimationPrefab;
        public ThoughtBubbleType thoughtBubbleType;
        public ResidentRequestType residentRequestType;
        public BuildingRequestType buildingRequestType;
        /// <summary>
        /// Unix time in whole seconds, taken at registration rather than at setup, so the timeout
        /// counts from when the bubble was registered.
        /// </summary>
        private int startTimestamp;
        public BuildingView buildingView;
        public ResidentView residentView;

        private static List<IThoughtBubblesRequest> _allThoughtBubbleRequest;

        /// <summary>
        /// Created lazily and shared by all bubbles. ShouldCreateThoughtBubble reads the locations
        /// of these requesters to judge crowding.
        /// </summary>
        public static List<IThoughtBubblesRequest> allThoughtBubbleRequest
        {
            get
            {
                if (_allThoughtBubbleRequest == null)
                {
                    _allThoughtBubbleRequest = new List<IThoughtBubblesRequest>();
                }

                return _allThoughtBubbleRequest;
            }
        }

		

		protected override void OnRegister ()
		{
			base.OnRegister();

            this.rainStopSignal.AddListener(this.OnRainStop);

            ThoughtBubbleView.numberOfBubbles++;

            // Resident is the default type until SetupForBuilding switches it. Update and
            // OnRainStop depend on this value.
            this.thoughtBubbleType = ThoughtBubbleType.ResidentRequest;
            this.startTimestamp = this.GetCurrentTimestamp();

            this.StartCoroutine(this.TimeoutLoop());
		}

		protected override void OnUnRegister ()
		{
			base.OnUnRegister();

            this.rainStopSignal.RemoveListener(this.OnRainStop);

            ThoughtBubbleView.numberOfBubbles--;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();


            // Removing the requester again after DestroyBubble has no effect when it is already
            // gone, since List.Remove only returns false.
            allThoughtBubbleRequest.Remove(thoughtBubbleRequest);
            Destroy(this.requestMaterial);
		}

        public void DestroyBubble()
        {
            allThoughtBubbleRequest.Remove(thoughtBubbleRequest);
            Destroy(gameObject);
		}

        public void OnPointerUp()
        {
            this.thoughtBubbleClickedSignal.Dispatch(this);
        }

        /// <summary>
        /// Resident bubbles reset their world rotation every frame, so they stay unrotated
        /// whichever way the resident turns. Building bubbles are left as they are.
        /// </summary>
        void Update()
        {
            if (thoughtBubbleType == ThoughtBubbleType.ResidentRequest)
            {
                this.gameObject.transform.rotation = Quaternion.identity;
				this.gameObject.transform.localEulerAngles = new Vector3(this.gameObject.transform.localEulerAngles.x, this.gameObject.transform.localEulerAngles.y, 0);
            }
        }

        /// <summary>
        /// Turns the resident to the camera once, then sets the wave animation every three seconds.
        /// The loop ends only when Unity stops the coroutine, for example when this object is
        /// destroyed or deactivated.
        /// </summary>
        IEnumerator ResidentWaveLoop(ResidentView residentView)
        {
            residentView.TurnToCamera();

            while (true)
            {
                yield return new WaitForSeconds(3.0f);
                residentView.SetAnimatorState(ResidentView.ResidentAnimatorState.Wave);

            }
        }

        /// <summary>
        /// residentRequestType holds the recipe id as a number, taken from Enum.Parse in
        /// SetupForResident. A new building whose numeric recipe id matches therefore fulfils the
        /// request. A null recipe or id is ignored.
        /// </summary>
        void OnNewBuildingConstructed(BuildingView building)
        {
            if (thoughtBubbleType == ThoughtBubbleType.ResidentRequest && building.recipe != null &&
                building.recipe.id != null && Convert.ToInt32(building.recipe.id) == (int)residentRequestType)
            {
                this.thoughtBubbleFulfilledSignal.Dispatch(this);
            }
        }

        /// <summary>
        /// Truncates to an int of seconds, so sub-second differences are dropped.
        /// </summary>
        private int GetCurrentTimestamp()
		{
			DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return (int)(DateTime.UtcNow - epochStart).TotalSeconds;
		}

		private IEnumerator TimeoutLoop()
		{
			while (true)
			{
                // Polled once a second. For example, with startTimestamp 1000, a check at 1020
                // does nothing and a check at 1021 dispatches, since 21 > 20. Only one timeout is
                // sent, because the loop breaks.
                if (this.tutorialStateModel.IsFinished && this.GetCurrentTimestamp() - this.startTimestamp > ThoughtBubbleView.timeoutInSeconds)
				{
					this.thoughtBubbleTimeoutSignal.Dispatch(this);
					break;
				}

				yield return new WaitForSeconds(1.0f);
			}
		}

        /// <summary>
        /// Skips the crowding check and the empty-tile checks used by SetupForResident, and always
        /// reports success.
        /// </summary>
        public bool SetupForUmbrellaRequest(ResidentView residentView)
        {
            IThoughtBubblesRequest object_request = residentView.GetComponent<CityCareResidentAnimationView>();
            thoughtBubbleRequest = object_request;

            this.thoughtBubbleType = ThoughtBubbleType.ResidentRequest;
            this.residentRequestType = ResidentRequestType.Umbrella;
            requestedObject.sprite = umbrellaSprite;

            allThoughtBubbleRequest.Add(object_request);

            this.StartCoroutine(this.ResidentWaveLoop(residentView));

            return true;
        }

        /// <summary>
        /// Returns false without changing the requester, the sprite or the shared list when the
        /// popup flag is set, when the crowding check fails, or when the resident lacks a current
        /// tile or a path tile. It also returns false when neither tile is free. On success it
        /// picks a recipe, sets the sprite and material, registers the requester and starts waving.
        /// </summary>
        public bool SetupForResident(ResidentView residentView)
        {
            this.residentView = residentView;

            // Prevent the thought bubble from sticking around when top town is open
            bool isTopTownOpen = TopTownsPopup.topTownClicked;
            if (isTopTownOpen)
            {
                return false;
            }

            IThoughtBubblesRequest object_request = residentView.GetComponent<CityCareResidentAnimationView>();

            bool shouldCreate = this.ShouldCreateThoughtBubble(object_request);
            if (!shouldCreate)
            {
                return false;
            }

            thoughtBubbleRequest = object_request;

            this.thoughtBubbleType = ThoughtBubbleType.ResidentRequest;


            TileView currentTile = residentView.GetCurrentTile();

            if (currentTile == null)
            {
                return false;
            }

            TileView nextTileInPath = residentView.GetAdjacentTileToPath();

            if (nextTileInPath == null)
            {
                return false;
            }

            bool hasEmptyTile = false;

            // && binds tighter than ||, so this passes when either tile has no building and no
            // special building main tile. AddRequestedBuilding repeats the same test later.
            if (currentTile.building == null && currentTile.specialBuildingMainTile == null
                || nextTileInPath.building == null && nextTileInPath.specialBuildingMainTile == null)
            {   
                hasEmptyTile = true;
            }

            if (!hasEmptyTile)
            {
                return false;
            }

            // pick the recipe
            List<Recipe> primaryRecipes = this.recipeManager.AllRecipes().FindAll(r => r.recipe.Count == 1);
            List<Recipe> primaryGroundRecipes = primaryRecipes.FindAll(r => r.recipe[0].Count == 1);
            List<Recipe> allComplexRecipes = primaryRecipes.FindAll(r => r.recipe[0].Count > 1);
            
            // Everything counts as unlocked once the full version is bought, and in that case the
            // locked list is empty.
            List<Recipe> unlockedComplexRecipes = allComplexRecipes.FindAll(r =>
                                                                            this.recipeManager.IsRecipeDiscovered(r) || this.IsFullVersionPurchased());

            List<Recipe> lockedComplexRecipes = allComplexRecipes.FindAll(r =>
                                                                          !this.recipeManager.IsRecipeDiscovered(r) && !this.IsFullVersionPurchased());

            float unlockedChance = this.generalParameterConfigModel.GetFloat("RequestUnlockedChance", 30.0f);
            float lockedChance = this.generalParameterConfigModel.GetFloat("RequestLockedChance", 10.0f);

            Recipe chosenRecipe = null;
            bool locked = false;
            // The percentage bands stack. With the defaults 10 and 30, a roll of 5 gives a locked
            // recipe, 25 gives an unlocked complex one and 60 gives a ground recipe. If the locked
            // branch cannot apply, a roll of 5 still falls into the unlocked band, because 5 < 40.
            float random = UnityEngine.Random.Range(0.0f, 100.0f);

            if (random < lockedChance &&
                !this.IsFullVersionPurchased() && lockedComplexRecipes.Count > 0)
            {
                locked = true;
                chosenRecipe = lockedComplexRecipes[UnityEngine.Random.Range(0, lockedComplexRecipes.Count)];
            }
            else if (random < lockedChance + unlockedChance && unlockedComplexRecipes.Count > 0)
            {
                chosenRecipe = unlockedComplexRecipes[UnityEngine.Random.Range(0, unlockedComplexRecipes.Count)];
            }
            else
            {
                chosenRecipe = primaryGroundRecipes[UnityEngine.Random.Range(0, primaryGroundRecipes.Count)];
            }
            
            // Enum.Parse also accepts a numeric string with no named member, so the enum value
            // carries the recipe id itself.
            this.residentRequestType = (ResidentRequestType)Enum.Parse(typeof(ResidentRequestType), chosenRecipe.id);
            this.requestedObject.sprite = BuildingView.GetSprite(chosenRecipe);
            Destroy(this.requestMaterial);
            // Locked recipes are drawn with the grayscale material. Otherwise the previous
            // per-bubble material is destroyed above and a fresh Sprites/Default material is made.
            this.requestedObject.material = locked ? this.grayscale : (this.requestMaterial = new Material(Shader.Find("Sprites/Default")));

            allThoughtBubbleRequest.Add(object_request);

            this.StartCoroutine(this.ResidentWaveLoop(residentView));

            return true;
        }

        /// <summary>
        /// Succeeds only when the building's recipe matches cleaning or tree trimming, and cleaning
        /// wins if both match. The fields set before a failed return stay set.
        /// </summary>
        public bool SetupForBuilding(BuildingView buildingView)
        {
            this.buildingView = buildingView;
            IThoughtBubblesRequest object_request = buildingView.GetComponent<CityCareBuildingAnimationView>();

            bool shouldCreate = this.ShouldCreateThoughtBubble(object_request);
            if (!shouldCreate)
            {
                return false;
            }

           
            this.thoughtBubbleRequest = object_request;

            this.thoughtBubbleType = ThoughtBubbleType.BuildingRequest;

            bool needsRepairs = this.recipeManager.RecipeMatchesRequestType(buildingView.recipe, ThoughtBubbleView.BuildingRequestType.CleanBuilding);
            bool needsTrimmingTrees = this.recipeManager.RecipeMatchesRequestType(buildingView.recipe, ThoughtBubbleView.BuildingRequestType.TrimTree);

            if (needsRepairs)
            {
                this.requestedObject.sprite = this.waterHoseSprite;
                this.buildingRequestType = ThoughtBubbleView.BuildingRequestType.CleanBuilding;
            }
            else if (needsTrimmingTrees)
            {
                this.requestedObject.sprite = this.shearsSprite;
                this.buildingRequestType = ThoughtBubbleView.BuildingRequestType.TrimTree;
            }
            else
            {
                // neither repairs nor tree trimming is needed
                return false;
            }

            allThoughtBubbleRequest.Add(object_request);

            return true;
        }

        /// <summary>
        /// Tiles are read again here because the resident may have moved since setup. The current
        /// tile is preferred over the path tile, and when neither is free the bubble logs an error
        /// and destroys itself.
        /// </summary>
        public void AddRequestedBuilding()
        {
			TileView currentTile = residentView.GetCurrentTile();
			TileView nextTileInPath = residentView.GetAdjacentTileToPath();
			TileView closeEmptyTile = null;

			if (currentTile.building == null && currentTile.specialBuildingMainTile == null)
			{
					closeEmptyTile = currentTile;
			}
			else if (nextTileInPath.building == null && nextTileInPath.specialBuildingMainTile == null)
			{
				closeEmptyTile = nextTileInPath;
			}
            
			if (closeEmptyTile == null)
			{
				CoreLogger.LogError(string.Format("thought bubble {0}: closeEmptyTile is null", this.name));
				this.DestroyBubble();
				return;
			}

            Recipe recipeToUse = this.recipeManager.RecipeForResidentRequestType(residentRequestType);

			// The sound follows the first element of the recipe's first row. Random.Range(0, 2)
			// returns 0 or 1, so the two flower sounds are equally likely.
			if (recipeToUse.recipe[0][0] == GroundElementType.Candy)
			{
                this.PlaySound(UnityEngine.Random.Range(0, 2) == 0 ? "UI/flower_build_1" : "UI/flower_build_2");
            }
			else if (recipeToUse.recipe[0][0] == GroundElementType.SourStrip)
			{
				this.PlaySound("UI/road_build");
			}
			else if (recipeToUse.recipe[0][0] == GroundElementType.PinkJuice)
			{
				this.PlaySound("UI/water_build");
			}
			else
			{
				this.PlaySound("UI/house_build");
			}

			closeEmptyTile.AddBuilding(recipeToUse, false);
        }

        /// <summary>
        /// Returns true for any located or unlocated requester while at most one request is active.
        /// After that it needs a location for the new requester. It then counts the distinct
        /// occupied columns within 6 columns of the new one, wrapping around the ground width, and
        /// allows at most 2 including the new column itself.
        /// </summary>
        private bool ShouldCreateThoughtBubble(IThoughtBubblesRequest bubbleRequest)
        {
            if (bubbleRequest == null)
            {
                return false;
            }

            if (allThoughtBubbleRequest.Count <= 1)
            {
                return true;
            }
            List<int> residentColIndexList = new List<int>();
            foreach (IThoughtBubblesRequest tempBubble in  allThoughtBubbleRequest)
            {
                TileView tileView = tempBubble.GetLocation();                
                if (tileView != null)
                {
                    residentColIndexList.Add(tileView.colIndex);
                }
            }

            residentColIndexList.Sort();
            TileView currentTile =  bubbleRequest.GetLocation();
            
            if (currentTile == null)
            {
                return false;
            } 
            // The new column is added to the list, so the center of the window below always counts
            // as one.
            int newResidentColIndex = currentTile.colIndex;			
            
            //Insert the newResidentColIndex twice.
            residentColIndexList.Add(newResidentColIndex);
            residentColIndexList.Add(newResidentColIndex);
            residentColIndexList.Sort();

            //Find the indexes of the 2 new added indexes
            int newResIndex = residentColIndexList.IndexOf(newResidentColIndex);
		
            int prevResIndex = -1;
            int prev2ndResIndex = -1;
            int nextResIndex = -1;
            int next2ndResIndex = -1;
            
            if (newResIndex - 1 >= 0)
            {
                prevResIndex =  residentColIndexList[newResIndex - 1];
            }
            else
            {
                prevResIndex = residentColIndexList[newResIndex - 1 + residentColIndexList.Count];				
            }
            
            if (newResIndex - 2 >= 0)
            {
                prev2ndResIndex =  residentColIndexList[newResIndex - 2];
            }
            else
            {
                prev2ndResIndex = residentColIndexList[newResIndex - 2 + residentColIndexList.Count];				
            }
            
            if (newResIndex + 1 <= residentColIndexList.Count - 1)
            {
                nextResIndex = residentColIndexList[newResIndex + 1];
            }
            else
            {
                nextResIndex = residentColIndexList[(newResIndex+1) - residentColIndexList.Count];				
            }
            
            if (newResIndex + 2 <= residentColIndexList.Count - 1)
            {
                nextResIndex = residentColIndexList[newResIndex + 2];
            }
            else
            {
                next2ndResIndex = residentColIndexList[(newResIndex+2) - residentColIndexList.Count];				
            }
            
            int range = 6;
            List<int> integerSequence = this.GetIntegerSequence(newResidentColIndex, range);
            int adjacentResidents = 0;
            
            // Example: with 40 columns, a new column 2 and existing columns 38, 5 and 20, the
            // window covers -4..8. The value -2 wraps to 38, so columns 38, 2 and 5 give 3 and the
            // bubble is refused. Several requesters in one column count once, because Contains
            // tests columns, not entries.
            foreach (int integerIndex in integerSequence)
            {
                int index = integerIndex;
                if (index < 0)
                { 
                    index += Ground.Instance.Sizing.NumColumns;
                }

                if (index > Ground.Instance.Sizing.NumColumns - 1)
                {
                    index -= Ground.Instance.Sizing.NumColumns; 
                }

                if (residentColIndexList.Contains(index))
                {
                    adjacentResidents++;
                }
            }
            
            return adjacentResidents <= 2;	
        }

        /// <summary>
        /// Returns 2 * halfTotalLength + 1 consecutive values centred on centerInt. With 6 and
        /// center 2 it gives -4 through 8, and negative values are left for the caller to wrap.
        /// </summary>
        private List<int> GetIntegerSequence(int centerInt, int halfTotalLength)
        {
            List<int> sequence = new List<int>();
            for(int i = halfTotalLength; i > 0; i--)
            {
                sequence.Add(centerInt - i);
            }
            sequence.Add(centerInt);
            for(int i = 1; i <= halfTotalLength; i++)
            {
                sequence.Add(centerInt + i);
            }

            return sequence;
        }

		/// <summary>
		/// Umbrella requests end through the same timeout signal when rain stops, even before their
		/// 20 seconds are up.
		/// </summary>
		private void OnRainStop(bool immediately)
		{
			if (this.thoughtBubbleType == ThoughtBubbleType.ResidentRequest && this.residentRequestType == ResidentRequestType.Umbrella)
			{
				this.thoughtBubbleTimeoutSignal.Dispatch(this);
			}
		}

        private void PlaySound(string path)
        {
            List<string> paths = new List<string>();
            paths.Add(path);

            this.soundManager.PlaySound(paths, SoundLayer.Main, false);
        }

        /// <summary>
        /// Returns true for the full-version purchase alone, or for land, resources and no-ads
        /// bought together. &amp;&amp; binds tighter than ||.
        /// </summary>
        public bool IsFullVersionPurchased()
        {
            string landIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Land").iapConfigId);
            string resourcesIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Resources").iapConfigId);
            string noAdsIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("NoAds").iapConfigId);
            string fullVersionIap = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);

            return
                this.billingService.IsPurchased(fullVersionIap) ||
                this.billingService.IsPurchased(landIap) && this.billingService.IsPurchased(resourcesIap) && this.billingService.IsPurchased(noAdsIap);
        }
    }
}
