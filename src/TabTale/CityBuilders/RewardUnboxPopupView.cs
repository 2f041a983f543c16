/*
 * Runs a paused-game popup in which a present box flies out of the reward button, opens, and deals
 * a set number of reward cards one at a time. Awake sets Time.timeScale to zero and OnDestroy
 * restores it, so every tween and wait here uses unscaled time. Start flies the box in and chains
 * Unbox, which deals the first card through RevealRoutine. After that, each tap runs
 * OnPointerDown, which sends the face-up card off through FlyRoutine, and then OnPointerUp, which
 * reveals the next card or, once the counter is zero, starts CloseRoutine. The remaining card
 * count lives only in the counter's text, and the reward chosen by PrepareNewCard sits in shared
 * fields that FlyRoutine copies before they are overwritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using MiniJSON;

namespace TabTale.CityBuilders
{
	public class RewardUnboxPopupView : GameView
	{
		/// <summary>
		/// Default reward script, used when the "RewardInitialJson" parameter is absent.
		/// SetNewCardTypeAndAmount reads the entry at index RewardsReceived as [amount for the
		/// first card, quantity for a later card, RewardItemType name].
		/// </summary>
		private const string initialRewardsJson = @"[[2, 1, ""ZeppelinGreen""],[2, 1, ""Rainbow""],[2, 1, ""AirplaneWhite""],[2, 3, ""SugarDust""],[3, 3, ""Destroy""],[2, 3, ""ChocolateCoin""],[3, 1, ""BirdRed""],[2, 1, ""ZeppelinPink""],[3, 1, ""CloudSpiral""],[2, 5, ""Destroy""]]";


		/// <summary>
		/// Set in Awake and cleared in OnDestroy only while it still points at this popup, so
		/// IsShown reports whether a popup is alive.
		/// </summary>
		private static RewardUnboxPopupView instance = null;

		public RewardUnboxPopupView() {}

		public static bool IsShown { get { return instance != null; } }


		[Inject] public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
		[Inject] public RewardReadySignal rewardReadySignal { get; set; }
		[Inject] public SoundManager soundManager { get; set; }
		[Inject] public RewardTimeStateModel rewardTimeStateModel { get; set; }
		[Inject] public RecipeManager recipeManager { get; set; }
		[Inject] public TutorialStateModel tutorialStateModel { get; set; }

		[HideInInspector] public RewardButtonView rewardButtonView;

		[SerializeField] private MeshRenderer cardFrontMesh;

		[SerializeField] private SpriteRenderer cardCounterSpriteRenderer;
		[SerializeField] private TextMesh cardCounterTextMesh;
		[SerializeField] private List<TextMesh> rewardAmountTextMeshList;

		[SerializeField] private Sprite decorationCardSprite;
		[SerializeField] private Sprite destroyCardSprite;
		[SerializeField] private Sprite happinessCardSprite;
		[SerializeField] private Sprite materialCardSprite;
		[SerializeField] private Sprite surpriseCardSprite;


		[SerializeField] private Sprite happinessSprite;
		[SerializeField] private Sprite mysterySprite;

		public GameObject presentPrefab;
		public GameObject emitterPrefab;

		public RectTransform presentParent;
		public SpriteRenderer reward;
		public Transform emitterParent;

		public SpriteRenderer backgroundSpriteRenderer;

		/// <summary>
		/// Target color for the background fade-in; the background starts clear and fades back to
		/// clear on close.
		/// </summary>
		private Color origBackgroundColor;
		private GameObject presentObj;
		private Animator presentAnimator;
		private GameObject emitterObj;

		/// <summary>
		/// Reward and destination of the most recently prepared card. PrepareNewCard overwrites
		/// these for each card, which is why FlyRoutine copies them first.
		/// </summary>
		private RewardItemType currentRewardItemType;
		private int currentRewardAmount;

		private Vector3 currentDestPos;

		private Vector3 origPresentPos;
		private Vector3 origPresentScale;
		/// <summary>
		/// Original scale of each amount label, kept in the same order as rewardAmountTextMeshList
		/// so RevealRewardAmount can reset a label by its list index.
		/// </summary>
		private List<Vector3> origAmountScales = new List<Vector3>();

		/// <summary>
		/// Makes CloseRoutine run its tween and Destroy only once.
		/// </summary>
		private bool isBeingDestroyed = false;
		/// <summary>
		/// True while a card clone is travelling; CloseRoutine waits on it so the reward is applied
		/// before the popup is destroyed.
		/// </summary>
		private bool isFlying = false;
		/// <summary>
		/// Blocks OnPointerUp while a reveal animation runs.
		/// </summary>
		private bool isRevealable = false;
		/// <summary>
		/// Marks a face-up card that the next press will send off.
		/// </summary>
		private bool revealedCardExists = false;

		/// <summary>
		/// SetNewCardTypeAndAmount compares the counter with this value to detect the first card.
		/// </summary>
		private int initialCardAmount = 0;


		protected override void Awake()
		{
			base.Awake();

			instance = this;


			// Falls back to 3 cards when the parameter is missing.
			initialCardAmount = generalParameterConfigModel.GetInt("RewardCardAmount", 3);

			cardCounterTextMesh.text = initialCardAmount.ToString();

			foreach (TextMesh tm in rewardAmountTextMeshList)
			{
				tm.gameObject.AddComponent<AddKerning>().bufferSize = 5;
				origAmountScales.Add(tm.transform.localScale);
			}

			// Stores the configured color and starts transparent so Start can fade it in.
			origBackgroundColor = backgroundSpriteRenderer.color;
			backgroundSpriteRenderer.color = Color.clear;

			presentObj = Instantiate(presentPrefab);
			presentObj.transform.parent = presentParent;
			presentObj.transform.localPosition = Vector3.zero;
			presentObj.transform.localScale = Vector3.one;

			emitterObj = Instantiate(emitterPrefab);
			emitterObj.transform.parent = emitterParent;
			emitterObj.transform.localPosition = Vector3.zero;
			emitterObj.transform.localScale = emitterObj.transform.localScale;
			emitterObj.SetActive(false);

			presentAnimator = presentObj.GetComponentInChildren<Animator>();
			presentAnimator.Play("Full_Idle");

			// Pauses scaled-time gameplay while the popup is open; OnDestroy sets it back to 1.
			Time.timeScale = 0.0f;
		}

		protected override void Start()
		{
			base.Start();
						
			StartCoroutine(GroundElementMenuView.Instance.RevealRewardButtonRoutine(false));

			// Keeps the layout position and scale as tween targets, then places the box at the
			// reward button's full-box image with zero scale, so it grows out of the button.
			origPresentPos = presentParent.localPosition;
			origPresentScale = presentParent.localScale;
			
			presentParent.position = rewardButtonView.fullBoxImage.transform.position;
			presentParent.localScale = Vector3.zero;

			var config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setEaseType(GoEaseType.QuadInOut)
				.scale(origPresentScale)
				.localPosition(new Vector3(origPresentPos.x, origPresentPos.y, -50))
				.setDelay(0.05f);

			// Unbox starts only when this 0.25 s grow-and-move tween completes.
			Go.to(presentParent.transform, 0.25f, config)
				.setOnCompleteHandler(delegate (AbstractGoTween obj) {
				StartCoroutine(Unbox());
			});


			// The background fades from clear to its stored color alongside the box tween.
			config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setEaseType(GoEaseType.QuadInOut)
				.colorProp("color", origBackgroundColor)
				.setDelay(0.05f);
			
			Go.to(backgroundSpriteRenderer, 0.25f, config);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (instance == this)
			{
				instance = null;
			}

			Time.timeScale = 1f;


			// Tutorial hints run only when no reward is ready. At currentLevel 3 with
			// RewardHintShown false, the first branch shows the placement tutorial and the daily
			// tasks button is left unchanged until a later close. At level 2, only the placement
			// hint can appear.
			if(!rewardButtonView.isRewardReady)
			{
				if(rewardButtonView.currentLevel > 1 && !tutorialStateModel.RewardHintShown){
					tutorialStateModel.RewardHintShown = true;
					rewardButtonView.ShowRewardPlacementTutorial();
				}else if(rewardButtonView.currentLevel > 2){
					CityViewController.Instance.dailyTasksButton.iconImage.enabled = true;
					CityViewController.Instance.dailyTasksButton.backgroundImage.enabled = true;
					CityViewController.Instance.dailyTasksButton.backgroundButton.enabled = true;
					
					if(!tutorialStateModel.DailyTasksHintShown){
						tutorialStateModel.DailyTasksHintShown = true;
						CityViewController.Instance.dailyTasksButton.ShowInitialTutorial();
					}
				}
			}
		}

		/// <summary>
		/// Fixed unscaled script: 0.3 s idle, open animation, 0.5 s, sound, 0.1 s, counter and
		/// emitter shown, 0.5 s, then the first card is revealed automatically, about 1.4 s after
		/// the box lands. The loops add Time.unscaledDeltaTime because scaled delta time is zero
		/// while timeScale is 0.
		/// </summary>
		private IEnumerator Unbox()
		{
			float currentTime = 0.0f;
			while (currentTime < 0.3f)
			{
				currentTime += Time.unscaledDeltaTime;
				yield return null;
			}

			presentAnimator.Play("Full_Anim");

			currentTime = 0.0f;
			while (currentTime < 0.5f)
			{
				currentTime += Time.unscaledDeltaTime;
				yield return null;
			}


			PlaySound("UI/present_open");

			currentTime = 0.0f;
			while (currentTime < 0.1f)
			{
				currentTime += Time.unscaledDeltaTime;
				yield return null;
			}
			
			cardCounterSpriteRenderer.gameObject.SetActive(true);
			emitterObj.SetActive(true);

			currentTime = 0.0f;
			while (currentTime < 0.5f)
			{
				currentTime += Time.unscaledDeltaTime;
				yield return null;
			}

			StartCoroutine(RevealRoutine());
		}


		public void OnPointerDown()
		{
			PlaySound("UI/bubble_tap");

			// Clearing revealedCardExists here is what lets the following OnPointerUp reveal the
			// next card, so one tap both dispatches the current card and deals the next.
			if (revealedCardExists)
			{
				revealedCardExists = false;
				StartCoroutine(FlyRoutine());
			}


			// Press feedback: the box moves 30 units down and shrinks to 90%. OnPointerUp tweens
			// it back to the stored layout.
			var config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.localPosition(new Vector3(0, -30, 0), true)
				.scale(Vector3.Scale(presentParent.transform.localScale, new Vector3(0.9F, 0.9F, 1.0F)));
			Go.to(presentParent.transform, 0.05f, config);
		}

		public void OnPointerUp()
		{
			// isRevealable stays false until the first reveal finishes and during each later
			// RevealRoutine, so taps in those periods only animate the box. With 3 cards, the
			// counter reads 0 after the third reveal, so the tap that sends off the third card
			// closes the popup.
			if (isRevealable && !revealedCardExists)
			{
				int cardsLeft = Convert.ToInt32(cardCounterTextMesh.text);
				if (cardsLeft > 0)
				{
					StartCoroutine(RevealRoutine());
				}
				else
				{
					StartCoroutine(CloseRoutine());
				}
			}

			var config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.localPosition(origPresentPos)
				.scale(origPresentScale);
			Go.to(presentParent.transform, 0.05f, config);
		}

		/// <summary>
		/// PrepareNewCard runs before the counter is decremented, so SetNewCardTypeAndAmount sees
		/// the pre-decrement count.
		/// </summary>
		private IEnumerator RevealRoutine()
		{
			isRevealable = false;
			cardFrontMesh.gameObject.SetActive(true);
			
			PrepareNewCard();
			int cardsLeft = Convert.ToInt32(cardCounterTextMesh.text);
			cardCounterTextMesh.text = (--cardsLeft).ToString();

			PlaySound("UI/popup_open");	

			// The card rises 200 units while growing 1.5 times, then rotates to zero, turning face
			// up from the 180 degree y rotation that FlyRoutine leaves it in.
			var configRise = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.localPosition(new Vector3(0, 200, 0), true)
				.scale(Vector3.Scale(cardFrontMesh.transform.localScale, new Vector3(1.5F, 1.5F, 1.0F)));
			yield return Go.to(cardFrontMesh.transform, 0.3f, configRise).waitForCompletion();

			PlaySound("UI/finish_job");	

			var configFlip = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.localRotation(new Vector3(0, 0, 0));
			yield return Go.to(cardFrontMesh.transform, 0.3f, configFlip).waitForCompletion();

			RevealRewardAmount();

			isRevealable = true;
			revealedCardExists = true;
		}

		private void RevealRewardAmount()
		{
			foreach (TextMesh tm in rewardAmountTextMeshList)
			{
				tm.gameObject.SetActive(true);
			}

			// Each label is reset to its stored scale before the relative 0.04 tween, so repeated
			// reveals do not add up scale.
			foreach (TextMesh tm in rewardAmountTextMeshList)
			{
				tm.text = "x" + currentRewardAmount;
				tm.transform.localScale = origAmountScales[rewardAmountTextMeshList.IndexOf(tm)];

				var config = new GoTweenConfig()
					.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
					.setEaseType(GoEaseType.BackIn)
					.scale(0.04f, true);
				Go.to(tm.transform, 0.5f, config);
			}
		}

		private IEnumerator FlyRoutine()
		{
			isFlying = true;

			// The next RevealRoutine, started by the same tap's OnPointerUp, calls PrepareNewCard
			// and overwrites these fields while this clone is still flying, so the values are
			// copied first.
			RewardItemType flyingRewardItemType = currentRewardItemType;
			int flyingRewardAmount = currentRewardAmount;
			Vector3 flyingDestPos = currentDestPos;

			foreach (TextMesh tm in rewardAmountTextMeshList)
			{
				tm.text = "x" + flyingRewardAmount;
			}

			// Cloning CardFrontMesh and moving it to its destination, while making it smaller
			GameObject cardDupeObj = Instantiate(cardFrontMesh.gameObject);
			cardDupeObj.transform.parent = cardFrontMesh.transform.parent;
			cardDupeObj.transform.localPosition = cardFrontMesh.transform.localPosition;
			cardDupeObj.transform.localScale = cardFrontMesh.transform.localScale;
			cardDupeObj.transform.localRotation = cardFrontMesh.transform.localRotation;

			// Undoes RevealRoutine on the original card (200 down, 2/3 of the 1.5x scale, face
			// down at 180 degrees) and hides it until the next reveal.
			cardFrontMesh.transform.localPosition += new Vector3(0, -200, 0);
			cardFrontMesh.transform.localScale = Vector3.Scale(cardFrontMesh.transform.localScale, new Vector3(2f/3f, 2f/3f, 1.0F));
			cardFrontMesh.transform.localEulerAngles = new Vector3(0, 180, 0);
			cardFrontMesh.gameObject.SetActive(false);
			
			PlaySound("UI/tutorial_bubble");	

			// Keeps the icon's z so that only x and y follow the destination.
			Vector3 pos = new Vector3(flyingDestPos.x, flyingDestPos.y, reward.transform.position.z);
			var config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setEaseType(GoEaseType.QuadInOut)
				.scale(Vector3.Scale(cardDupeObj.transform.localScale, new Vector3(0.1F, 0.1F, 1.0F)))
				.position(pos);
			yield return Go.to(cardDupeObj.transform, 0.5f, config).waitForCompletion();


			// The reward is applied only after the flight completes. Ground types add to the
			// matching menu button's quantity. Air types spawn an air object at the destination
			// for "TempOrnamentDuration" (default 180). Any type matched by neither check raises
			// the reward button's quantity by one.
			if (flyingRewardItemType == RewardItemType.Happiness)
			{
				rewardButtonView.currentHappiness += flyingRewardAmount;
			}
			else if (ElementSelector.IntersectsWithGround(flyingRewardItemType))
			{
				GroundElementMenuButtonView buttonView = GroundElementMenuView.Instance.GetButtonView(ElementSelector.ConvertToGround(flyingRewardItemType));
				buttonView.quantity += flyingRewardAmount;
				buttonView.UpdateLockStatus(false);
			}
			else if (ElementSelector.IntersectsWithAir(flyingRewardItemType))
			{
				SkyView.Instance.AddAirObject(ElementSelector.ConvertToAir(flyingRewardItemType), flyingDestPos, 1, generalParameterConfigModel.GetInt("TempOrnamentDuration", 180), false);
			}
			else // Buildings
			{
				rewardButtonView.rewardBuildingImage.gameObject.SetActive(true);
				rewardButtonView.quantityIcon.gameObject.SetActive(true);
				rewardButtonView.currentRewardQuantity++;
			}

			isFlying = false;
			// Each card gets a freshly created Material in PrepareNewCard, and this destroys the
			// clone's material before the clone itself.
			Destroy(cardDupeObj.GetComponent<MeshRenderer>().sharedMaterial);
			Destroy(cardDupeObj);
		}

		/// <summary>
		/// Returns at once if a close is already running. Otherwise it waits for any flying card so
		/// its reward is applied, shrinks the box toward the gray box image while fading the
		/// background, and destroys the popup when the fade ends.
		/// </summary>
		private IEnumerator CloseRoutine()
		{
			if (isBeingDestroyed)
			{
				yield break;
			}
			isBeingDestroyed = true;

			while (isFlying)
			{
				yield return null;
			}

			var config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setEaseType(GoEaseType.QuadInOut)
				.scale(Vector3.zero)
				.position(rewardButtonView.grayBoxImage.transform.position);
			Go.to(presentParent.transform, 0.25f, config);

			config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setEaseType(GoEaseType.QuadInOut)
				.colorProp("color", Color.clear);
			yield return Go.to(backgroundSpriteRenderer, 0.25f, config).waitForCompletion();

			Destroy(gameObject);
		}

		/// <summary>
		/// Picks the reward from the pre-decrement counter. With 3 cards: at 3 the card is
		/// Happiness, with the scripted amount or 2–3 at random. At 1 it is Empty with amount 1. At
		/// 2 it uses the scripted item and quantity when present, otherwise a random pick.
		/// </summary>
		private void SetNewCardTypeAndAmount()
		{
			// Initial reward setup
			string rewardJson = generalParameterConfigModel.GetString("RewardInitialJson", initialRewardsJson);
			IList idxChapterList = Json.Deserialize (rewardJson) as IList;

			// The values -1 and Empty mean no scripted entry. The catch restores them on any
			// failure, such as RewardsReceived past the list's end, a null parse result or an
			// unknown type name.
			Int32 initialRewardAmount = -1;
			Int32 initialRewardQuantity = -1;
			RewardItemType initialItemType = RewardItemType.Empty;
			try 
			{
				IList idxRewardList = idxChapterList[rewardTimeStateModel.RewardsReceived] as IList;
				initialRewardAmount = Convert.ToInt32(idxRewardList[0]);
				initialRewardQuantity = Convert.ToInt32(idxRewardList[1]);
				initialItemType = (RewardItemType)System.Enum.Parse(typeof(RewardItemType), Convert.ToString(idxRewardList[2]));

			} catch (Exception) {

				initialRewardAmount = -1;
				initialRewardQuantity = -1;
				initialItemType = RewardItemType.Empty;
			}


			int cardsLeft = Convert.ToInt32(cardCounterTextMesh.text);
			if (cardsLeft == initialCardAmount)
			{
				currentRewardItemType = RewardItemType.Happiness;
				currentRewardAmount = initialRewardAmount != -1 ? initialRewardAmount : UnityEngine.Random.Range(2, 4);
			}
			else if (cardsLeft == 1)
			{
				currentRewardItemType = RewardItemType.Empty;
				currentRewardAmount = 1;
			}
			else if (initialItemType != RewardItemType.Empty)
			{
				currentRewardItemType = initialItemType;
				currentRewardAmount = initialRewardQuantity;
			}
			else
			{
				// With the default chance of 60, a roll of 42.5 picks a random air type with
				// amount 1. A roll of 75 picks a ground type: Destroy gets 3–5 and other types get
				// 1–3, because Unity's integer Range excludes the upper bound.
				float decorationChance = generalParameterConfigModel.GetFloat("RewardCardDecorationChance", 60f);
				float roll = UnityEngine.Random.Range(0f, 100f);

				if (roll < decorationChance)
				{
					// Air Elements
					string[] airAssets = Enum.GetNames(typeof(AirElementType));
					// Candidates are RewardItemType names that also exist in AirElementType, minus
					// Empty.
					List<string> tempList = Enum.GetNames(typeof(RewardItemType)).Intersect(airAssets).ToList<string>();
					tempList.RemoveAll(n => Enum.Parse(typeof(RewardItemType), n).Equals(RewardItemType.Empty));
					currentRewardItemType = (RewardItemType)System.Enum.Parse(typeof(RewardItemType), tempList[UnityEngine.Random.Range(0, tempList.Count)]);
					currentRewardAmount = 1;
				}
				else
				{
					// Ground Elements
					string[] groundAssets = Enum.GetNames(typeof(GroundElementType));
					List<string> tempList = Enum.GetNames(typeof(RewardItemType)).Intersect(groundAssets).ToList<string>();
					tempList.RemoveAll(n => Enum.Parse(typeof(RewardItemType), n).Equals(RewardItemType.Empty));
					currentRewardItemType = (RewardItemType)System.Enum.Parse(typeof(RewardItemType), tempList[UnityEngine.Random.Range(0, tempList.Count)]);
					currentRewardAmount = currentRewardItemType == RewardItemType.Destroy ? UnityEngine.Random.Range(3, 6) : UnityEngine.Random.Range(1, 4);
				}
			}
		}

		private void PrepareNewCard()
		{
			SetNewCardTypeAndAmount();


			// Each card gets a new unlit transparent material, and the branches below set its
			// texture to the card face for the reward category.
			cardFrontMesh.material = new Material(Shader.Find("Unlit/Transparent") );

			// Set appropriate Card Sprite/Color, Destination Pos and Icon Sprite
			if (currentRewardItemType == RewardItemType.Happiness)
			{
				reward.sprite = happinessSprite;
				cardFrontMesh.material.mainTexture = happinessCardSprite.texture;
				currentDestPos = rewardButtonView.cityLevelIcon.transform.position;
				
			}
			else if (ElementSelector.IntersectsWithGround(currentRewardItemType))
			{
				GroundElementType convertedType = ElementSelector.ConvertToGround(currentRewardItemType);
				reward.sprite = GroundElementMenuView.Instance.GetButtonView(convertedType).buttonImage.sprite;
				cardFrontMesh.material.mainTexture = currentRewardItemType == RewardItemType.Destroy ? destroyCardSprite.texture : materialCardSprite.texture;

				
				GroundElementMenuButtonView buttonView = GroundElementMenuView.Instance.GetButtonView(ElementSelector.ConvertToGround(currentRewardItemType));
				currentDestPos = buttonView.transform.position + new Vector3(0.0f, -10.0f, 0.0f);
			}
			else if (ElementSelector.IntersectsWithAir(currentRewardItemType))
			{
				AirElementType convertedType = ElementSelector.ConvertToAir(currentRewardItemType);
				reward.sprite = DecorationSideBarView.Instance.GetButtonView(convertedType).buttonImage.sprite;
				cardFrontMesh.material.mainTexture = decorationCardSprite.texture;

				// The sky collider is enabled only for this raycast from the screen center, then
				// restored. The first hit carrying a SkyView gives the destination; Vector3.zero
				// is kept if nothing is hit.
				bool tempSkyColliderState = SkyView.Instance.GetComponent<BoxCollider>().enabled;
				SkyView.Instance.GetComponent<BoxCollider>().enabled = true;
				Vector3 tempPos = Vector3.zero;
				Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
				var hits = Physics.RaycastAll(ray);
				foreach (var hit in hits)
				{
					if (hit.collider.GetComponent<SkyView>() != null)
					{
						tempPos = hit.point;
						break;
					}
				}
				SkyView.Instance.GetComponent<BoxCollider>().enabled = tempSkyColliderState;

				currentDestPos = tempPos;
			}
			else // Surprise
			{
				reward.sprite = mysterySprite;
				cardFrontMesh.material.mainTexture = surpriseCardSprite.texture;

				currentDestPos = rewardButtonView.rewardBuildingImage.transform.position;
			}
			
			
			// Set up appropriate Icon size
			reward.transform.localScale = Vector3.one;
			
			var tempSpriteRenderer = reward.GetComponent<SpriteRenderer>();
			var tempOrigSize = new Vector2(tempSpriteRenderer.bounds.size.x, tempSpriteRenderer.bounds.size.y);
			var ratio = reward.transform.lossyScale.x / reward.transform.lossyScale.y;

			if (ratio > 1)
				tempOrigSize = new Vector2(tempOrigSize.x / ratio, tempOrigSize.y);
			else
				tempOrigSize = new Vector2(tempOrigSize.x, tempOrigSize.y * ratio);

			var desiredSize = new Vector2(14, 14);
			var scaleValue = 1.0f;

			if (tempOrigSize.x / tempOrigSize.y > 1)
			{
				scaleValue = desiredSize.x / tempOrigSize.x;
				reward.transform.localScale = new Vector3(scaleValue, scaleValue * ratio, 1.0f);
			}
			else
			{
				scaleValue = desiredSize.y / tempOrigSize.y;
				reward.transform.localScale = new Vector3(scaleValue / ratio, scaleValue, 1.0f);
			}
			
			// Amount labels stay hidden until RevealRewardAmount shows them after the flip.
			foreach (TextMesh tm in rewardAmountTextMeshList)
			{
				tm.gameObject.SetActive(false);
			}
		}

		// Helper functions
		private void PlaySound(string path){
			var list = new List<string>();
			list.Add(path);
			soundManager.PlaySound(list, SoundLayer.Main, false);	
		}
	}
}
