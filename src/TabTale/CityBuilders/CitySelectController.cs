/*
 * Drives the city selection screen: it tops up the saved cities to one per slot, spawns a button
 * for each, staggers their pop-in animations and then fades in the header buttons. Selection only
 * works once that intro finishes. OnRegister wires the back button, ad and purchase listeners and
 * picks either the first-city tutorial or the looping top-towns jiggle, and OnUnRegister undoes
 * them. Picking a city sets the static selectedCityIndex, blocks input, zooms the container toward
 * that slot and switches scenes. Trash mode, store visibility and land locks are kept in step with
 * the city state and purchases.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using System;
using System.Collections;
using System.Collections.Generic;
using TabTale;
using TabTale.Services;
using TabTale.Analytics;
using TabTale.CityBuilders;
using TabTale.Monetization;
using ModularFramework.Core;
using ModularFramework.Behaviours;
using TabTale.Configurations;
using TabTale.SoundEffects;
using System.Reflection;
using System.Linq;

namespace TabTale.CityBuilders
{
	public class CitySelectController : GameView , IBackButtonListener
	{	
		/// <summary>
		/// Value selectedCityIndex holds from Awake until a city or the demo city is picked.
		/// </summary>
		public const int NOT_SELECTED = -999;
		
		/// <summary>
		/// Slots 0 and 1 are always unlocked; the rest need a land or full-version purchase.
		/// TrashCity also uses it to label deletions as free or paid.
		/// </summary>
		private const int FREE_CITIES = 2;

		/// <summary>
		/// Static, so it outlives this view; ZoomInCamera reads it to choose the zoom offset, and
		/// SelectDemoCity stores -1.
		/// </summary>
		public static int selectedCityIndex;

		public string cityScene = "CityView";

		/// <summary>
		/// Static: true only until the first OnUnRegister, so only the first visit gets the long
		/// intro delay and the music switch.
		/// </summary>
		public static bool isFirstLaunch = true;

		/// <summary>
		/// One slot per city; AddCityButtons uses its length as the target city count, and button i
		/// is parented to entry i.
		/// </summary>
		public RectTransform[] cityButtonLocations;
		public CityColors[] cityColors;	
		public GameObject chooseCityButtonPrefab;
		public RectTransform uiContainer;
		public RectTransform titleTrans;
		public RectTransform storeTrans;
		public RectTransform moreAppsTrans;
		public RectTransform swappedTrans;
		public RectTransform trashTrans;
		public RectTransform topTownsTrans;
		public RectTransform forParentsTrans;
		public TutorialHand tutorialHand;
		public TutorialMask tutorialMask;
		public TutorialBubble tutorialBubble;
		public Sprite trashButtonImageUnselected;
		public Sprite trashButtonImageSelected;
		public GameObject cloudRootObj;
		public GameObject topTownsParticlesObj;
		public GameObject topTownPrefab;

		[SerializeField]
		private MoreAppsButtonView moreAppsButtonView;

		/// <summary>
		/// Set in Awake and cleared in OnDestroy; the getter falls back to a scene lookup by object
		/// name when it is empty.
		/// </summary>
		private static CitySelectController _instance;
		static public CitySelectController Instance
		{
			get
			{
				if(_instance == null)
				{
					GameObject go = GameObject.Find("CitySelectController");
					if(go != null)
					{
						_instance = go.GetComponent<CitySelectController>();
					}
				}
				return _instance;
			}
		}
		
		private List<ChooseCityButtonView> cityButtons;
		
		[Inject]
		public IBackButtonService backButtonService{get;set;}

		[Inject]
		public CityStateManager cityStateManager{get;set;}
		
		[Inject]
		public LoadingBeginSignal loadingBeginSignal{get;set;}

		[Inject]
		public LoadingCompleteSignal loadingCompleteSignal{get;set;}

		[Inject]
		public IBillingService billingService {get;set;}

        [Inject]
        public ItemConfigModel itemConfigModel { get; set; }

		[Inject]
		public IAPConfigModel iapConfigModel {get;set;}

		[Inject]
		public InterstitialManager interstitialManager{get;set;}
		
		[Inject]
		public TutorialStateModel tutorialStateModel {get;set;}

        [Inject]
        public SoundManager soundManager { get; set; }

		[Inject]
		public RewardedAdWillShowSignal rewardedAdWillShowSignal {get;set;}

		[Inject]
		public RewardedAdClosedSignal rewardedAdClosedSignal {get;set;}
		
		[Inject]
		public IAnalyticsService analytics {get;set;}

		[Inject]
		public IAPPurchaseDoneSignal iapPurchaseDoneSignal {get;set;}

		/// <summary>
		/// While true, city taps are ignored and trash buttons appear on non-empty cities.
		/// </summary>
		private bool isTrashActive;
		/// <summary>
		/// Set at the end of FadeInRoutine; until then SelectCity returns early.
		/// </summary>
		private bool hasFinishedAnimating;

		protected override void Awake()
		{
			base.Awake();
			_instance = this;
			// Clears any index left from a previous visit, since the field is static.
			selectedCityIndex = NOT_SELECTED;
		}
		
		protected override void Start()
		{	
			base.Start();

			StartCoroutine(DispatchLoadingCompleteSignal());
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			_instance = null;
		}
		
		/// <summary>
		/// Waits one frame so the signal goes out after this Start and other first-frame setup.
		/// </summary>
		IEnumerator DispatchLoadingCompleteSignal()
		{
			yield return null;

			this.loadingCompleteSignal.Dispatch();
		}

		protected override void OnRegister()
		{
			base.OnRegister();
			
			SubscribeToBackButtonEvent();

			this.rewardedAdWillShowSignal.AddListener(HandleRewardedAdWillShow);
			this.rewardedAdClosedSignal.AddListener(HandleRewardedAdClosed);
			this.iapPurchaseDoneSignal.AddListener (HandleOnPurchasedEvent);

			UpdateStoreButton();

			// Must exist before AddCityButtons, which fills it through AppendButtonToScrollView.
			cityButtons = new List<ChooseCityButtonView>();

			if(isFirstLaunch)
			{
				// First launch delays the first button by 3.25 s; later visits start at once and
				// show the clouds instead.
				AddCityButtons(3.25f);
			}
			else
			{
				AddCityButtons(0);

				cloudRootObj.SetActive(true);
			}
			
			// Before tutorial step 2 the player is guided to the first city; afterwards the
			// top-towns button pulses forever.
			if(tutorialStateModel.CurrentTutorial < 2)
			{
				StartCoroutine(WiggleFirstCityRoutine());
			}
			else
			{
				StartCoroutine(AutoJiggleTopTownsRoutine());
			}
		}

		protected override void OnUnRegister()
		{	
			base.OnUnRegister();

			// Marks later visits as non-first, so the next OnRegister skips the intro delay.
			isFirstLaunch = false;

			UnSubscribeFromBackButtonEvent();	

			this.rewardedAdWillShowSignal.RemoveListener(HandleRewardedAdWillShow);
			this.rewardedAdClosedSignal.RemoveListener(HandleRewardedAdClosed);
			this.iapPurchaseDoneSignal.RemoveListener(HandleOnPurchasedEvent);
		}

		/// <summary>
		/// Registers with the back button service found on the game root, not the injected
		/// backButtonService.
		/// </summary>
		public void SubscribeToBackButtonEvent()
		{
			StrangeRoot root = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			root.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
		}
		
		public void UnSubscribeFromBackButtonEvent()
		{	
			StrangeRoot root = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			root.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
		}

		/// <summary>
		/// Any other GameView that implements IBackButtonListener makes this return true without
		/// acting; only when none exists does the default action run. The result is true in both
		/// cases.
		/// </summary>
		public bool HandleBackButtonPress()
		{
			GameView[] views = GameObject.FindObjectsOfType<GameView>();
			
			foreach(GameView view in views)			
			{							
				if(view.gameObject!= this.gameObject && view.GetType().GetInterfaces().Contains(typeof(IBackButtonListener)))
				{
					return true;
				}
			}
			
			//Perform default back button action
			StrangeRoot root = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			root.GameRoot.GetComponent<IBackButtonService>().DefaultBackButtonAction();
			
			return true;
		}

		private void HandleRewardedAdWillShow()
		{
            soundManager.PauseAllLayers ();
		}

		private void HandleRewardedAdClosed(bool watchedAd)
		{
            soundManager.UnPauseAllLayers ();
		}
		
		/// <summary>
		/// The 1.5 s wait lets the zoom and loading signal play before the scene changes.
		/// </summary>
		IEnumerator SwitchScene(string sceneName)
		{
			yield return new WaitForSeconds(1.5f);
			GameApplication.Instance.SceneManager.SwitchScene(sceneName);
		}
		
		/// <summary>
		/// A tap toggles trash mode, but it only turns on when at least one city is not empty.
		/// </summary>
		public void TrashClick()
		{
			PunchButton(trashTrans);

			PlaySound("UI/generic_button_click");

			if(isTrashActive)
			{		
				DeactivateTrash();	
			}
			else if(!AreAllCitiesEmpty())
			{
				ActivateTrash();
			}
		}

		public void StoreClick()
		{
			PunchButton(storeTrans);

			PlaySound("UI/generic_button_click");

			StorePopupView.ShowStore();
		}

		public void MoreAppsClick()
		{
			PunchButton(moreAppsTrans);

			PlaySound("UI/generic_button_click");

			// On iPhone an age gate popup is placed under PopupCanvas, and the more-apps action
			// runs only through its success handler; other platforms open it directly.
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				GameObject popupCanvasObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/AgeGatePopupView"));
				popupCanvasObj.transform.SetParent(GameObject.Find("PopupCanvas").transform);
				popupCanvasObj.transform.localScale = Vector3.one;
				popupCanvasObj.transform.localPosition = Vector3.zero;

				AgeGatePopupView popupView = popupCanvasObj.GetComponent<AgeGatePopupView>();
				popupView.onSuccessHandler = OpenMoreApps;
			}
			else
			{
				OpenMoreApps();
			}
		}

		private void OpenMoreApps()
		{
			moreAppsButtonView.OnClick ();
		}
		
		public void CancelClick()
		{			
			if(isTrashActive)
			{
				DeactivateTrash();
			}
		}

		public void TopTownClick()
		{			
			PunchButton(topTownsTrans);

			PlaySound("UI/generic_button_click");

			GameObject topTownsObj = GameObject.Instantiate(topTownPrefab);
			if(topTownsObj != null)
			{
				topTownsObj.transform.parent = uiContainer;
				topTownsObj.transform.localScale = Vector3.one;
				topTownsObj.transform.localPosition = Vector3.zero;
			}
		}

		public void ForParentsClick()
		{
			PunchButton(forParentsTrans);

			PlaySound("UI/generic_button_click");

			// Re-enabled 0.5 s later by name through Invoke, so quick repeat taps in that window
			// do nothing.
			DisableForParentsButton();
			Invoke("EnableForParentsButton", 0.5f);

			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				GameObject popupCanvasObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/AgeGatePopupView"));
				popupCanvasObj.transform.SetParent(GameObject.Find("PopupCanvas").transform);
				popupCanvasObj.transform.localScale = Vector3.one;
				popupCanvasObj.transform.localPosition = Vector3.zero;

				AgeGatePopupView popupView = popupCanvasObj.GetComponent<AgeGatePopupView>();
				popupView.onSuccessHandler = OpenPrivacyPolicy;
			}
			else
			{
				OpenPrivacyPolicy();
			}
		}

		private void OpenPrivacyPolicy()
		{
			Application.OpenURL("http://www.kidsgames.example/privacy-policy/");
		}
		
		void DisableForParentsButton()
		{
			forParentsTrans.gameObject.GetComponent<Button>().enabled = false;
		}
		
		void EnableForParentsButton()
		{
			forParentsTrans.gameObject.GetComponent<Button>().enabled = true;
		}
		
		/// <summary>
		/// Runs until the object is destroyed, punching the top-towns button for 1.5 s every 4 s.
		/// </summary>
		IEnumerator AutoJiggleTopTownsRoutine()
		{
			while(true)
			{
				GoTweenConfig config = new GoTweenConfig()
					.setEaseType(GoEaseType.ElasticPunch)
					.scale(new Vector3(0.1f, 0.1f, 0.1f), true)
					.setIterations(1, GoLoopType.PingPong);
				Go.to(topTownsTrans, 1.5f, config);
				
				yield return new WaitForSeconds(4f);
			}
		}
		/// <summary>
		/// Indices 0–3 share a vertical offset of -420 and 4–7 share 180, with x repeating across
		/// the four columns. Any other index, such as -1 for the demo city, leaves both offsets at
		/// 0, so the container scales in place.
		/// </summary>
		private IEnumerator ZoomInCamera()
		{
			float yOffset = 0;
			float xOffset = 0;

			if(selectedCityIndex == 0)
			{
				yOffset = -420;
				xOffset = 1000;
			}
			if(selectedCityIndex == 1)
			{
				yOffset = -420;
				xOffset = 333;
			}
			if(selectedCityIndex == 2)
			{
				yOffset = -420;
				xOffset = -326;
			}
			if(selectedCityIndex == 3)
			{
				yOffset = -420;
				xOffset = -993;
			}
			if(selectedCityIndex == 4)
			{
				yOffset = 180;
				xOffset = 1000;
			}
			if(selectedCityIndex == 5)
			{
				yOffset = 180;
				xOffset = 333;
			}
			if(selectedCityIndex == 6)
			{
				yOffset = 180;
				xOffset = -326;
			}
			if(selectedCityIndex == 7)
			{
				yOffset = 180;
				xOffset = -993;
			}

			// Resets the scale so each frame's increment starts from 1.
			uiContainer.localScale = Vector3.one;
			float zoomDuration = 1.1f;
			float targetSize = 3f;
			float startSize = 1f;

			float currentTotalDuration = 0;
			while(currentTotalDuration < zoomDuration) 
			{
				// Each frame adds its share of the change, deltaTime/1.1 × 2. Over 1.1 s the scale
				// goes from about 1 to 3 and the position moves by the full offset; for index 0
				// that is x +1000 and y -420. The last frame can overshoot slightly.
				float newScale = uiContainer.localScale.x + ( Time.deltaTime / zoomDuration ) * ( targetSize - startSize );
				float newX = uiContainer.anchoredPosition.x + ( Time.deltaTime / zoomDuration ) * ( xOffset );
				float newY = uiContainer.anchoredPosition.y + ( Time.deltaTime / zoomDuration ) * ( yOffset );
				uiContainer.localScale = new Vector3( newScale, newScale, newScale );
				uiContainer.anchoredPosition = new Vector2( newX, newY );
				
				currentTotalDuration += Time.deltaTime;

				yield return null;
			}
		}
		
		void SelectCity(ChooseCityButtonView view, bool animate)
		{
			// Taps are ignored in trash mode and before the intro fade finishes.
			if(isTrashActive || !hasFinishedAnimating)
			{
				return;
			}

			if(animate)
			{
				// force makes the punch play even if a tween is already running on the button.
				PunchButton(view.transform,true);

				PlaySound("UI/generic_button_click");
			}
			
			// A locked slot opens the land store and never enters the city.
			if(view.IsLocked())
			{
				StorePopupView.ShowGetMoreLandStore();
				return;
			}
			
			int cityIndex = view.GetCityIndex();
			// Only entering an empty city counts as creating one; the running total lives in
			// PlayerPrefs and is logged each time.
			if(cityStateManager.IsCityEmpty(cityIndex))
			{
				int citiesCreated = PlayerPrefs.GetInt("CitiesCreated", 0) + 1;
				PlayerPrefs.SetInt("CitiesCreated", citiesCreated);

				analytics.LogEvent("Cities_Counter",
					"Num_Cities", citiesCreated.ToString());
			}
			
			// Read before the scene switch so the city view can tell a fresh city from a saved
			// one.
			CityViewController.newCity = cityStateManager.IsCityEmpty(cityIndex);

			analytics.LogEvent("City_Visit_Log",
				"Visit", cityIndex.ToString());
			
			// Stores default ground colors before leaving, but only if the city has none yet.
			SetCityGroundColor(cityIndex);
			
			selectedCityIndex = view.GetCityIndex();
			GoToCity();
		}

		public void SelectDemoCity()
		{
			if(isTrashActive)
			{
				return;
			}

			// Borrows slot 1's colors; the index stored next, -1, leaves the zoom offsets at 0.
			SetCityGroundColor(1);  // just to have some skin for the demo city. will be set properly in first town visit
			
			selectedCityIndex = -1;
			GoToCity();
		}
		
		void TrashCity(ChooseCityButtonView view)
		{
			PlaySound("UI/generic_button_click");

			view.HideTrashButton();
			
			var index = view.GetCityIndex();
			// After the reset the button reloads its screenshot and level so it shows the emptied
			// city.
			cityStateManager.ResetCity(index);
			view.LoadScreenshot();
			view.UpdateLevel(cityStateManager.GetLevel(view.GetCityIndex()));

			// Leaves trash mode once nothing is left to delete.
			if(AreAllCitiesEmpty())
			{
				DeactivateTrash();
			}

			// The logged label combines index and tier; index 1 gives "1_free_city" and index 3
			// gives "3_paid_city".
			bool free = (index < FREE_CITIES);
			analytics.LogEvent("City_Deletion",
				"Deletion", index + "_" + (free ?  "free_city" : "paid_city"));
		}

		void ActivateTrash()
		{
			if(isTrashActive)
			{
				return;
			}

			trashTrans.GetComponent<Image>().sprite = trashButtonImageSelected;
			isTrashActive = true;
			
			for(int i = 0; i < cityButtons.Count; i++)
			{
				// Empty cities get no trash button, since there is nothing to delete.
				if(isTrashActive && !cityStateManager.IsCityEmpty(cityButtons[i].GetCityIndex()))
				{
					cityButtons[i].ShowTrashButton();
				}
			}
		}

		void DeactivateTrash()
		{
			if(!isTrashActive)
			{
				return;
			}

			trashTrans.GetComponent<Image>().sprite = trashButtonImageUnselected;
			isTrashActive = false;
			
			for(int i = 0; i < cityButtons.Count; i++)
			{
				cityButtons[i].HideTrashButton();
			}
		}

		void AddCityButtons(float baseDelay)
		{
			// Creates new cities until the saved count equals the slot count; with 8 slots and 5
			// saved, 3 are added.
			int numCitiesSaved = cityStateManager.GetNumberOfSavedCities();
			
			int citiesToAdd = cityButtonLocations.Length - numCitiesSaved;
			
			for(int i = 0; i < citiesToAdd; i++)
			{
				cityStateManager.AddNewCity();
			}

			numCitiesSaved = cityStateManager.GetNumberOfSavedCities();

			float animationDuration = 1f;

			for(int i = 0; i < numCitiesSaved; i++)
			{
				// Columns are 0.7 s apart and rows 0.35 s apart (integer i/4). For i = 5 on first
				// launch: 3.25 + 1×0.7 + 1×0.35 = 4.3 s.
				float delay = baseDelay + i % 4 * 0.7f + i/4 * 0.35f;
				StartCoroutine(AppendButtonToScrollView(i, cityStateManager.GetLevel(i), animationDuration, delay));
			}
			
			// Header buttons appear 2.5 s after the base delay, at 5.75 s on first launch.
			StartCoroutine(FadeInRoutine(baseDelay + 2.5f));

			// Safe to index cityButtons here because each AppendButtonToScrollView adds its button
			// before its first yield.
			UpdateCityLocks();
		}
		
		IEnumerator FadeInRoutine(float delay)
		{
			Image titleImage = titleTrans.GetComponent<Image>();
			Image storeImage = storeTrans.GetComponent<Image>();
			Image moreAppsImage = moreAppsTrans.GetComponent<Image>();
			Image swappedImage = swappedTrans.GetComponent<Image>();
			Image trashImage = trashTrans.GetComponent<Image>();
			Image topTownsImage = topTownsTrans.GetComponent<Image>();
			Image forParentsImage = forParentsTrans.GetComponent<Image>();

			// Alphas are zeroed at once, so the header stays hidden during the delay.
			titleImage.color = new Color(titleImage.color.r, titleImage.color.g, titleImage.color.b, 0f);
			storeImage.color = new Color(storeImage.color.r, storeImage.color.g, storeImage.color.b, 0f);
			moreAppsImage.color = new Color(moreAppsImage.color.r, moreAppsImage.color.g, moreAppsImage.color.b, 0f);
			swappedImage.color = new Color(swappedImage.color.r, swappedImage.color.g, swappedImage.color.b, 0f);
			trashImage.color = new Color(trashImage.color.r, trashImage.color.g, trashImage.color.b, 0f);
			topTownsImage.color = new Color(topTownsImage.color.r, topTownsImage.color.g, topTownsImage.color.b, 0f);
			forParentsImage.color = new Color(forParentsImage.color.r, forParentsImage.color.g, forParentsImage.color.b, 0f);
			
			yield return new WaitForSeconds(delay);
			
			PlaySound("UI/Intro/chimes_end_window");
			
			GoTweenConfig titleConfig = new GoTweenConfig().colorProp("color",
			                                                          new Color(titleImage.color.r, titleImage.color.g, titleImage.color.b, 1), false);
			Go.to(titleImage, 0.5f, titleConfig);
			
			GoTweenConfig storeConfig = new GoTweenConfig().colorProp("color",
			                                                          new Color(storeImage.color.r, storeImage.color.g, storeImage.color.b, 1), false);
			Go.to(storeImage, 0.5f, storeConfig);
			
			GoTweenConfig moreAppsConfig = new GoTweenConfig().colorProp("color",
			                                                             new Color(moreAppsImage.color.r, moreAppsImage.color.g, moreAppsImage.color.b, 1), false);
			Go.to(moreAppsImage, 0.5f, moreAppsConfig);
			
			GoTweenConfig swappedConfig = new GoTweenConfig().colorProp("color",
			                                                            new Color(swappedImage.color.r, swappedImage.color.g, swappedImage.color.b, 1), false);
			Go.to(swappedImage, 0.5f, swappedConfig);
			
			GoTweenConfig trashConfig = new GoTweenConfig().colorProp("color",
			                                                          new Color(trashImage.color.r, trashImage.color.g, trashImage.color.b, 1), false);
			Go.to(trashImage, 0.5f, trashConfig);
			
			GoTweenConfig topTownsConfig = new GoTweenConfig().colorProp("color",
			                                                             new Color(topTownsImage.color.r, topTownsImage.color.g, topTownsImage.color.b, 1), false);
			Go.to(topTownsImage, 0.5f, topTownsConfig);

			// The for-parents button fades only to half opacity, unlike the others.
			GoTweenConfig forParentsConfig = new GoTweenConfig().colorProp("color",
			                                                               new Color(forParentsImage.color.r, forParentsImage.color.g, forParentsImage.color.b, 0.5f), false);
			Go.to(forParentsImage, 0.5f, forParentsConfig);
			
			yield return new WaitForSeconds(0.5f);
			
			// Particles on the top-towns button appear only once the tutorial has passed step 2,
			// matching the jiggle routine.
			if(tutorialStateModel.CurrentTutorial >= 2)
			{
				topTownsParticlesObj.SetActive(true);
			}

			if(isFirstLaunch)
			{
                soundManager.StopSoundLayer(SoundLayer.Music);

                List<string> musicPath = new List<string>();
                musicPath.Add("Music/city_builders_music2");
                soundManager.PlaySound(musicPath, SoundLayer.Music, true);
			}

			// Set 0.5 s after the fade starts, when the tweens end; only then can cities be
			// selected.
			hasFinishedAnimating = true;
		}
		
		/// <summary>
		/// Also returns true when no buttons exist.
		/// </summary>
		bool AreAllCitiesEmpty()
		{
			for (int i = 0; i < cityButtons.Count; i++)
			{
				if(!cityStateManager.IsCityEmpty(cityButtons[i].GetCityIndex()))
				{
					return false;
				}
			}
			
			return true;
		}
		
		void SetCityGroundColor(int cityIndex)
		{
			Color32 color = cityColors[cityIndex].light;
			Color32 colorDark = cityColors[cityIndex].dark;
			
			// only set the default color the first time the user enters the city!!
			var colorData = cityStateManager.cityStateModel.GetColorData(cityIndex);
			// Defaults are written only when the saved color data is missing or lacks either key,
			// so existing colors are never overwritten.
			if(colorData == null || !colorData.ContainsKey("light") || !colorData.ContainsKey("dark"))
			{
				cityStateManager.cityStateModel.SetColorData(cityIndex, color, colorDark);
			}
		}
		
		private void UpdateCityLocks()
		{
			string paidCityIAPId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Land").iapConfigId);
			string fullVersionIAPId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);

			// Assumes at least FREE_CITIES buttons exist.
			for(int i = 0; i < FREE_CITIES; i++)
			{
				cityButtons[i].Unlock();
			}
			
			bool isUnlocked = false;
			// Either the land purchase or the full version unlocks every slot from index 2 up.
			if(billingService.IsPurchased(paidCityIAPId) || billingService.IsPurchased(fullVersionIAPId))
			{
				isUnlocked = true;
			}
			
			for(int i = FREE_CITIES; i < cityButtons.Count; i++)
			{
				if(isUnlocked)
				{
					cityButtons[i].Unlock();
				}
				else
				{
					cityButtons[i].Lock();
				}
			}
		}
		
		
		
		/// <summary>
		/// Runs synchronously up to the first yield, so the button is built, wired and listed at
		/// once and only its pop-in waits for the delay.
		/// </summary>
		private IEnumerator AppendButtonToScrollView(int cityIndex, int cityLevel, float duration, float delay)
		{
			GameObject cityButton = Instantiate(chooseCityButtonPrefab);
			// determine parent region
			cityButton.transform.SetParent(cityButtonLocations[cityIndex]);
			cityButton.transform.localPosition = Vector3.zero;
			cityButton.transform.localScale = Vector3.one;
			
			ChooseCityButtonView chooseCityButtonView = cityButton.GetComponent<ChooseCityButtonView>();
			chooseCityButtonView.Setup(cityIndex, 
			cityLevel,
			()=>
			{
				SelectCity(chooseCityButtonView, true);
			}, 
			()=>
			{
				TrashCity(chooseCityButtonView);
			},
			cityColors[cityIndex].defaultImage);
			
			cityButtons.Add(chooseCityButtonView);
			
			// Starts invisible; the BackOut tween later scales it to full size with a slight
			// overshoot.
			chooseCityButtonView.rootTransform.localScale = Vector3.zero;
			
			yield return new WaitForSeconds(delay);
			
			// The sound name is chosen by city index.
			PlaySound("UI/Intro/window" + cityIndex);

			GoTweenConfig config = new GoTweenConfig()
				.setEaseType(GoEaseType.BackOut)
					.scale(Vector3.one, false);
			Go.to(chooseCityButtonView.rootTransform, duration, config);
		}
		
		/// <summary>
		/// The 5.85 s wait plus 1 s places the prompt after the first-launch intro. All scene
		/// Buttons are disabled, then only the first city's is re-enabled, so that is the only
		/// tappable button.
		/// </summary>
		private IEnumerator WiggleFirstCityRoutine()
		{
			yield return new WaitForSeconds(5.85f);

			Button[] buttons = FindObjectsOfType<Button>();
			foreach (Button uiButton in buttons) {
				uiButton.enabled = false;
			}

			yield return new WaitForSeconds(1);
			
			var button = cityButtons[0];
			
			GoTweenConfig straightConfig = new GoTweenConfig()
				.localEulerAngles(new Vector3(0, 0, 10), true);
			Go.to(button.transform, 0.1f, straightConfig).setOnCompleteHandler((obj) => 
			                                                                   {
				GoTweenConfig config = new GoTweenConfig() 
					.setIterations(-1, GoLoopType.PingPong)
						.setEaseType(GoEaseType.QuadInOut)
							.localEulerAngles(new Vector3(0, 0, -20), true);
				Go.to(button.transform, 0.4f, config);
			});
			
			tutorialHand.Show();
			tutorialHand.Point(button.gameObject, 60, 45);
			
			tutorialMask.Show();
			tutorialMask.Center(button.gameObject, new Vector3(0.5f, 0.5f));
			
			tutorialBubble.Show();
			tutorialBubble.SetText("Let's start our first town!");

			button.GetComponent<Button>().enabled = true;
		}

		void PunchButton(Transform t,bool force = false)
		{
			// Without force, a punch is skipped while any tween runs on the target, so repeated
			// taps don't stack scale changes.
			if(Go.tweensWithTarget(t, false).Count == 0 || force)
			{
				GoTweenConfig config = new GoTweenConfig()
					.setEaseType(GoEaseType.ElasticPunch)
						.scale(new Vector3(0.15f, 0.15f, 0.15f), true)
							.setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, config);
			}
		}

		void PlaySound(string path)
		{
            List<string> soundPath = new List<string>();
            soundPath.Add(path);
            soundManager.PlaySound(soundPath, SoundLayer.Main, false);
		}

		private void UpdateStoreButton()
		{
			string paidCityIAPId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Land").iapConfigId);
			string paidResourcesIAPId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Resources").iapConfigId);
			string noAdsIAPId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("NoAds").iapConfigId);
			string fullVersionIAPId = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);

			// The store is hidden once the full version is owned, or when land, resources and
			// no-ads are all owned.
			if(billingService.IsPurchased(fullVersionIAPId) || (billingService.IsPurchased(paidCityIAPId) &&
			                                                    billingService.IsPurchased(paidResourcesIAPId) &&
			                                                    billingService.IsPurchased(noAdsIAPId)))
			{
				storeTrans.gameObject.SetActive(false);
			}
			else
			{
				storeTrans.gameObject.SetActive(true);
			}
		}

		void GoToCity()
		{
			// Disabling the EventSystem blocks all UI input for the rest of the transition;
			// nothing in this class re-enables it.
			EventSystem.current.enabled = false;

			StartCoroutine(_GoToCity());
		}

		IEnumerator _GoToCity()
		{
			tutorialHand.Hide();
			tutorialMask.Hide();
			tutorialBubble.Hide();
			
			// Timeline from the tap: zoom starts at 0.175 s and runs about 1.1 s, loading begins
			// at 0.425 s, and the scene switches about 1.5 s after that.
			yield return new WaitForSeconds(0.175f);
			
			topTownsParticlesObj.SetActive(false);
			
			StartCoroutine(ZoomInCamera());
			
			yield return new WaitForSeconds(0.25f);
			
			loadingBeginSignal.Dispatch();
			
			StartCoroutine(SwitchScene(cityScene));
		}
		
		/// <summary>
		/// A purchase can unlock land or make the store unnecessary, so both are refreshed.
		/// </summary>
		private void HandleOnPurchasedEvent(PurchaseIAPResult result)
		{
			UpdateCityLocks();
			UpdateStoreButton();
		}
		
		[Serializable]
		public class  CityColors
		{
			public Color32 light;
			public Color32 dark;
			public Sprite defaultImage;
		}
	}
}
