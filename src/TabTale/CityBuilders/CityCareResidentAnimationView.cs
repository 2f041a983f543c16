/*
 * Runs the wish bubble for one resident. AddThoughtBubble reuses or creates a bubble and sets it
 * up as an umbrella request when it is raining and the resident has an umbrella animator,
 * otherwise as a resident request. A click on its own bubble either opens the umbrella or acts on
 * a requested building: it places the building, shows its recipe palette or shows an unlock
 * palette, and then dispatches the fulfilled signal. That signal, a timeout or the rain stopping
 * returns the resident to walking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace TabTale.CityBuilders
{
	public class CityCareResidentAnimationView : GameView, IThoughtBubblesRequest
	{
		private const string thoughtBubblePrefabPath = "Prefabs/Shared/ThoughtBubble";

		/// <summary>
		/// The one bubble this resident owns; null when no wish is showing.
		/// </summary>
		private ThoughtBubbleView thoughtBubble;
		private bool isCityCareInProgress;

		[SerializeField]
		private ResidentView residentView;
		[SerializeField]
		private Animator animator;
		/// <summary>
		/// Optional: when it is null, HasUmbrella is false and umbrella requests are never set up.
		/// While the umbrella is open, only this animator's object is active.
		/// </summary>
		[SerializeField]
		private Animator umbrellaWalkAnimator;

		#region Injection
		[Inject]
		public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
		[Inject]
		public RainStopSignal rainStopSignal { get; set; }

		[Inject]
		public ThoughtBubbleClickedSignal thoughtBubbleClickedSignal { get; set;}
		[Inject]
		public ThoughtBubbleTimeoutSignal thoughtBubbleTimeoutSignal { get; set;}
		[Inject]
		public ThoughtBubbleFulfilledSignal thoughtBubbleFulfilledSignal { get; set;}

		[Inject]
		public RainTimer rainTimer { get; set; }

		[Inject]
		public RecipeManager recipeManager { get; set; }

		[Inject]
		public SoundManager soundManager { get; set; }

		[Inject]
		public Analytics.IAnalyticsService analytics { get; set;}

		[Inject]
		public IBillingService billingService { get; set; }

		[Inject]
		public ItemConfigModel itemConfigModel { get; set; }

		[Inject]
		public IAPConfigModel iapConfigModel { get; set; }

		#endregion
	
		#region GameView life cycle
		/// <summary>
		/// Every listener added here is removed in OnUnRegister.
		/// </summary>
		protected override void OnRegister()
		{
			base.OnRegister();

			rainStopSignal.AddListener(OnRainStop);
			thoughtBubbleFulfilledSignal.AddListener(OnThoughtBubbleFulfilled);
			thoughtBubbleClickedSignal.AddListener(OnThoughtBubbleClicked);
			thoughtBubbleTimeoutSignal.AddListener(OnCityCareTimeout);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			rainStopSignal.RemoveListener(OnRainStop);
			thoughtBubbleFulfilledSignal.RemoveListener(OnThoughtBubbleFulfilled);
			thoughtBubbleClickedSignal.RemoveListener(OnThoughtBubbleClicked);
			thoughtBubbleTimeoutSignal.RemoveListener(OnCityCareTimeout);
		}
		#endregion

		private void OpenUmbrella()
		{
			base.StartCoroutine(OpenUmbrellaCoroutine());
		}

		/// <summary>
		/// Hides the normal animator before showing the umbrella one, then waits 1 second so the
		/// opening plays before the resident walks again.
		/// </summary>
		private IEnumerator OpenUmbrellaCoroutine()
		{
			animator.gameObject.SetActive(false);
			umbrellaWalkAnimator.gameObject.SetActive(true);
			umbrellaWalkAnimator.SetTrigger("OpenUmbrella");

			PlaySound ("UI/umbrella_open");

			yield return new WaitForSeconds(1.0f);

			residentView.SetAnimatorState(ResidentView.ResidentAnimatorState.Walk);
		}

		public bool HasUmbrella()
		{
			return umbrellaWalkAnimator != null;
		}

		/// <summary>
		/// First looks for a bubble already among the children, so an existing child bubble is
		/// reused instead of duplicated.
		/// </summary>
		public void AddThoughtBubble()
		{
			thoughtBubble = this.gameObject.GetComponentInChildren<ThoughtBubbleView>();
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

						thoughtBubble.transform.up = this.transform.up;						
					}
				}
			}

			bool requestSetupResults = false;

			// A rain request needs both active rain and an umbrella animator; otherwise an
			// ordinary resident request is set up.
			if(rainTimer.IsRaining() && HasUmbrella())
			{
				requestSetupResults = thoughtBubble.SetupForUmbrellaRequest(residentView);
			}
			else
			{
				requestSetupResults = thoughtBubble.SetupForResident(residentView);
			}

			if (requestSetupResults == true)
			{
				// change the animator state to idle on resident - annimator corruption fix
				residentView.SetAnimatorState(ResidentView.ResidentAnimatorState.Idle);
				analytics.LogEvent("Resident_Noninteractive_Wish_Impression", 
					"Impression", thoughtBubble.residentRequestType.ToString());
			}
			else
			{
				// A failed setup removes the bubble, so no empty bubble stays on the resident.
				thoughtBubble.DestroyBubble();
				thoughtBubble = null;
			}
		}

		public TileView GetLocation()
		{
			return residentView.GetCurrentTile();
		}

		public bool IsCityCareInProgress()
		{
			return isCityCareInProgress;
		}

		public ThoughtBubbleRequesterType GetRequesterType()
		{
			return ThoughtBubbleRequesterType.Resident;
		}

		#region Private
		/// <summary>
		/// Ignores clicks on bubbles owned by others. Every path dispatches the fulfilled signal,
		/// plays the tap sound and logs the click.
		/// </summary>
		private void OnThoughtBubbleClicked(ThoughtBubbleView thoughtBubble)
		{
			if (this.thoughtBubble == thoughtBubble) 
			{
				if(thoughtBubble.residentRequestType == ThoughtBubbleView.ResidentRequestType.Umbrella)
				{
					// Set only on the umbrella path and cleared only by OnRainStop.
					isCityCareInProgress = true;

					OpenUmbrella();

					// add happiness to tile
					if (TopTownsPopup.topTownClicked == false)
					{
						float amount = generalParameterConfigModel.GetFloat("HappinessAmountResident", .5f);
						residentView.GetCurrentTile().AddPartialHappiness(amount);
					}
				}
				else
				{
					// test against non interactive single word buildings
					var nonInteractiveSingleWordBuildings = 
						recipeManager.AllRecipes().FindAll(rec => rec.recipe.Count == 1); // single word building

					// Keeps recipes whose single entry itself has one element; only these are
					// placed straight from the bubble, with happiness.
					var nonInteractiveSingleWordOne = 
						nonInteractiveSingleWordBuildings.FindAll(rec => rec.recipe[0].Count == 1); // single word one building
					
					// the request type's value is the recipe id, padded to three digits
					string recipeIdString = ((int)thoughtBubble.residentRequestType).ToString("000");

					// For example, a request value of 9 looks up recipe "009".
					Recipe r = recipeManager.RecipeForRecipeID(recipeIdString, false);
					// A recipe the player has not discovered opens the unlock palette, unless the
					// full version counts as purchased.
					if(recipeManager.IsRecipeDiscovered(r) || IsFullVersionPurchased())
					{
						if(nonInteractiveSingleWordOne.Contains(r))
						{
							this.thoughtBubble.AddRequestedBuilding();

							if (TopTownsPopup.topTownClicked == false)
							{
								float amount = generalParameterConfigModel.GetFloat("HappinessAmountResident", .5f);
								residentView.GetCurrentTile().AddPartialHappiness(amount);
							}
						}
						else
						{
							GroundElementMenuView.Instance.ShowRecipePalette(r);
						}
					}
					else
					{
						GroundElementMenuView.Instance.ShowUnlockPalette(r);
					}
				}

				// OnThoughtBubbleFulfilled in this same view then clears the bubble if it is
				// a resident request.
				thoughtBubbleFulfilledSignal.Dispatch(thoughtBubble);

				PlaySound("UI/bubble_tap");

				analytics.LogEvent("Resident_Noninteractive_Wish_Clicked", 
					"Clicked", thoughtBubble.residentRequestType.ToString());
			}
		}

		/// <summary>
		/// Ignores null and non-resident-request bubbles. Walk is set only when the umbrella is not
		/// open, because the umbrella path sets Walk itself and OnRainStop handles it later.
		/// </summary>
		private void OnThoughtBubbleFulfilled(ThoughtBubbleView thoughtBubble)
		{
			if (thoughtBubble == null || thoughtBubble.thoughtBubbleType != ThoughtBubbleView.ThoughtBubbleType.ResidentRequest)
			{
				return;
			}


			if(this.thoughtBubble == thoughtBubble)
			{
				
				this.thoughtBubble.DestroyBubble();
				this.thoughtBubble = null;

				if((umbrellaWalkAnimator == null || !umbrellaWalkAnimator.gameObject.activeSelf))
				{
					residentView.SetAnimatorState(ResidentView.ResidentAnimatorState.Walk);
				}

			}				
		}

		/// <summary>
		/// A timeout adds no happiness and sends the resident back to walking.
		/// </summary>
		private void OnCityCareTimeout(ThoughtBubbleView thoughtBubble)
		{
			if(this.thoughtBubble == thoughtBubble)
			{
				this.thoughtBubble.DestroyBubble();
				this.thoughtBubble = null;

				residentView.SetAnimatorState(ResidentView.ResidentAnimatorState.Walk);
			}
		}

		/// <summary>
		/// Acts only while the umbrella is open: it swaps the animators back, resumes walking and
		/// ends the care state.
		/// </summary>
		private void OnRainStop(bool immediately)
		{
			if(umbrellaWalkAnimator != null && umbrellaWalkAnimator.gameObject.activeSelf)
			{
				umbrellaWalkAnimator.gameObject.SetActive(false);
				animator.gameObject.SetActive(true);

				residentView.SetAnimatorState(ResidentView.ResidentAnimatorState.Walk);

				isCityCareInProgress = false;
			}
		}

		#region Sounds
		void PlaySound(string path)
		{
			List<string> soundPath = new List<string>();
			soundPath.Add (path);
			soundManager.PlaySound (soundPath, SoundLayer.Main, false);
		}
		#endregion

		/// <summary>
		/// True if the FullVersion item is purchased, or if all three of Land, Resources and NoAds
		/// are. Each item's iapConfigId is mapped to a store id through iapConfigModel before the
		/// billing check.
		/// </summary>
		public bool IsFullVersionPurchased()
		{
			const string dirtType = "Land";
			const string resourcesType = "Resources";
			const string noAdsType = "NoAds";
			const string fullVersionType = "FullVersion";
			
			var dirt = iapConfigModel.GetIAPId(itemConfigModel.GetItem(dirtType).iapConfigId);
			var resources = iapConfigModel.GetIAPId(itemConfigModel.GetItem(resourcesType).iapConfigId);
			var noAds = iapConfigModel.GetIAPId(itemConfigModel.GetItem(noAdsType).iapConfigId);
			var allInOne = iapConfigModel.GetIAPId(itemConfigModel.GetItem(fullVersionType).iapConfigId);
			
			return billingService.IsPurchased(allInOne) ||
				(billingService.IsPurchased(dirt) && billingService.IsPurchased(resources) && billingService.IsPurchased(noAds));
		}
		#endregion
	}
}
