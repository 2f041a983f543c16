/*
 * Drives the main menu screen. On registration it requests a purchase restore once, hooks
 * back-button, purchase and scene-load events, shows or hides the store button, starts cover music
 * and starts a looping pulse on the play button. Button handlers punch their button, play a click,
 * and then open the store or an age-gated page, or toggle sound. Pressing play shrinks the button,
 * blocks UI input and switches to the CitySelect scene after 0.5 s. When that scene reports
 * loaded, the menu fades its images, tears down its canvas and camera, and pans the 3D and cloud
 * cameras while bird sounds play.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GoEase;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TabTale.CityBuilders
{
    public class MainMenuController : GameView, IBackButtonListener
    {
        /// <summary>
        /// PlayerPrefs key. GetInt returns 0 when the key is unset, so a stored 1 marks that a
        /// restore was already requested on this device.
        /// </summary>
        private const string kHasRequestedRestore = "HasRequestedRestore";

        [SerializeField]
        private Canvas mainCanvas;
        [SerializeField]
        private Camera cameraCanvas;
        [SerializeField]
        private Camera camera3D;
        [SerializeField]
        private Camera cameraClouds;
        [SerializeField]
        private Camera cameraBird;
        [SerializeField]
        private GameObject birdRootObj;
        [SerializeField]
        private GameObject savedRootObj;

        [SerializeField]
        private RectTransform playTrans;
        [SerializeField]
        private RectTransform titleTrans;
        [SerializeField]
        private RectTransform storeTrans;
        [SerializeField]
        private RectTransform moreAppsTrans;
        [SerializeField]
        private RectTransform swappedTrans;
        [SerializeField]
        private RectTransform forParentsTrans;
        [SerializeField]
        private RectTransform soundTrans;
        [SerializeField]
        private RectTransform soundWavesTrans;

        /// <summary>
        /// Looping scale tween on the play button, created in OnRegister and paused by PlayClick.
        /// </summary>
        private GoTween playPulseTween;

        [SerializeField]
        private MoreAppsButtonView moreAppsButtonView;

        [Inject]
        public IBackButtonService backButtonService { get; set; }
        [Inject]
        public CityStateManager cityStateManager { get; set; }
        [Inject]
        public RecipeManager recipeManager { get; set; }
        [Inject]
        public IBillingService billingService { get; set; }
        [Inject]
        public ItemConfigModel itemConfigModel { get; set; }
        [Inject]
        public IAPConfigModel iapConfigModel { get; set; }
        [Inject]
        public InterstitialManager interstitialManager { get; set; }
        [Inject]
        public SoundManager soundManager { get; set; }
        [Inject]
        public RequestRestoreSignal requestRestoreSignal { get; set; }
        [Inject]
        public NetworkCheck networkCheck { get; set; }
        [Inject]
        public IAPPurchaseDoneSignal iapPurchaseDoneSignal { get; set; }

        protected override void OnRegister()
        {
            base.OnRegister();

            // Restore is requested at most once. The flag is written and saved before dispatching;
            // without a connection nothing is stored, so the next registration tries again.
            if (PlayerPrefs.GetInt(kHasRequestedRestore) == 0 &&
                networkCheck.HasInternetConnection())
            {
                PlayerPrefs.SetInt(kHasRequestedRestore, 1);
                PlayerPrefs.Save();
                requestRestoreSignal.Dispatch();
            }

            SubscribeToBackButtonEvent();

            iapPurchaseDoneSignal.AddListener(HandleOnPurchasedEvent);

            GameApplication.Instance.SceneManager.SceneLoaded += HandleSceneLoaded;

            UpdateStoreButton();

            StartCoroutine(PlayCoverMusic());

            // The sound-wave icon is shown only while the Main layer is unmuted; SoundClick keeps
            // it in step.
            soundWavesTrans.gameObject.SetActive(!soundManager.IsLayerMuted(SoundLayer.Main));

            // Absolute target scale 1.15 with endless ping-pong iterations, so the button swings
            // between its starting scale and 1.15 every second until paused.
            GoTweenConfig playConfig = new GoTweenConfig()
                .setEaseType(GoEaseType.Linear)
                .setIterations(-1, GoLoopType.PingPong)
                .scale(new Vector3(1.15f, 1.15f, 1.15f), false);
            playPulseTween = Go.to(playTrans, 1.0f, playConfig);
        }

        /// <summary>
        /// Removes each subscription added in OnRegister, so a removed menu gets no further signals
        /// or scene events.
        /// </summary>
        protected override void OnUnRegister()
        {
            base.OnUnRegister();

            UnSubscribeFromBackButtonEvent();

            iapPurchaseDoneSignal.RemoveListener(HandleOnPurchasedEvent);

            GameApplication.Instance.SceneManager.SceneLoaded -= HandleSceneLoaded;
        }

        /// <summary>
        /// Registers with the IBackButtonService component on the StrangeRoot's GameRoot, not
        /// through the injected backButtonService property.
        /// </summary>
        public void SubscribeToBackButtonEvent()
        {
            StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
            strangeRoot.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
        }

        public void UnSubscribeFromBackButtonEvent()
        {
            StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
            strangeRoot.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
        }

        /// <summary>
        /// Returns true in every case. It collects all GameView objects in the scene, keeps those
        /// implementing IBackButtonListener and drops CitySelectController. Only when this menu is
        /// the one left does it run the service's default back action; while another listener view
        /// is active, the press does nothing here.
        /// </summary>
        public bool HandleBackButtonPress()
        {
            List<GameView> activeLocationViews = FindObjectsOfType<GameView>().ToList();
            // Iterating backwards keeps indices valid while RemoveAt shrinks the list.
            for (int i = activeLocationViews.Count - 1; i >= 0; i--) // remove the views that don't have IBackButtonListener
            {
                if (!activeLocationViews[i].GetType().GetInterfaces().Contains(typeof(IBackButtonListener)))
                {
                    activeLocationViews.RemoveAt(i);
                }
            }
            for (int i = activeLocationViews.Count - 1; i >= 0; i--) // remove the city select from the list
            {
                if (activeLocationViews[i].GetType() == typeof(CitySelectController))
                {
                    activeLocationViews.RemoveAt(i);
                }
            }

            if (activeLocationViews.Count == 1 &&
                activeLocationViews[0].gameObject == gameObject) // exit if we're at the main menu
            {
                StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
                strangeRoot.GameRoot.GetComponent<IBackButtonService>().DefaultBackButtonAction();
            }

            return true;
        }

        public void PlayClick()
        {
            // Pausing the pulse keeps it from fighting the shrink tween on the same transform.
            playPulseTween.pause();

            GoTweenConfig tweenConfig = new GoTweenConfig()
                .setEaseType(GoEaseType.BackIn)
                .scale(Vector3.zero);
            Go.to(playTrans, 0.5f, tweenConfig);

            PlaySound("UI/generic_button_click");

            // Disabling the EventSystem blocks further taps during the 0.5 s shrink. This class
            // does not turn it back on. The delayed scene switch matches the tween time.
            EventSystem.current.enabled = false;
            // Invoke finds the method by its name string, so renaming GoToCitySelect breaks this
            // call without a compile error.
            Invoke("GoToCitySelect", 0.5f);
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

            // On iPhone the action runs only from the age-gate popup's success handler; elsewhere
            // it runs at once. The popup is parented under the object named PopupCanvas and reset
            // to unit scale and zero position.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameObject ageGatePopup = Instantiate(Resources.Load<GameObject>("Prefabs/UI/AgeGatePopupView"));
                ageGatePopup.transform.SetParent(GameObject.Find("PopupCanvas").transform);
                ageGatePopup.transform.localScale = Vector3.one;
                ageGatePopup.transform.localPosition = Vector3.zero;
                ageGatePopup.GetComponent<AgeGatePopupView>().onSuccessHandler = OpenMoreApps;
            }
            else
            {
                OpenMoreApps();
            }
        }

        void OpenMoreApps()
        {
            moreAppsButtonView.OnClick();
        }

        public void ForParentsClick()
        {
            PunchButton(forParentsTrans);
            PlaySound("UI/generic_button_click");

            // The Button component is off for 0.5 s, so a quick double tap opens the page or age
            // gate only once. It is turned back on by name through Invoke.
            DisableForParentsButton();
            Invoke("EnableForParentsButton",0.5f);

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameObject ageGatePopup = Instantiate(Resources.Load<GameObject>("Prefabs/UI/AgeGatePopupView"));
                ageGatePopup.transform.SetParent(GameObject.Find("PopupCanvas").transform);
                ageGatePopup.transform.localScale = Vector3.one;
                ageGatePopup.transform.localPosition = Vector3.zero;
                ageGatePopup.GetComponent<AgeGatePopupView>().onSuccessHandler = OpenPrivacyPolicy;
            }
            else
            {
                OpenPrivacyPolicy();
            }
        }

        void OpenPrivacyPolicy()
        {
            Application.OpenURL("http://www.studio.example/privacy-policy/");
        }

        /// <summary>
        /// The toggle is decided by the Main layer alone. If Main is muted, every layer is unmuted,
        /// a click plays and the cover music restarts. Otherwise every layer is muted and no click
        /// plays.
        /// </summary>
        public void SoundClick()
        {
            PunchButton(soundTrans);
            if (soundManager.IsLayerMuted(SoundLayer.Main))
            {
                soundManager.UnMuteAllLayers(true);
                PlaySound("UI/generic_button_click");
                StartCoroutine(PlayCoverMusic());
            }
            else
            {
                soundManager.MuteAllLayers();
            }
           
            soundWavesTrans.gameObject.SetActive(!soundManager.IsLayerMuted(SoundLayer.Main));
        }

        /// <summary>
        /// A purchase may make the store redundant, so visibility is recomputed after each one.
        /// </summary>
        private void HandleOnPurchasedEvent(PurchaseIAPResult result)
        {
            UpdateStoreButton();
        }

        /// <summary>
        /// Scene names are compared as exact strings; any other scene is ignored.
        /// </summary>
        private void HandleSceneLoaded(string sceneName)
        {
            if (sceneName == "CitySelect")
            {
                StartCoroutine(HandleSceneLoadedHelperRoutine());
            }
            else if (sceneName == "CityView")
            {
                Destroy(savedRootObj);
            }
        }

        /// <summary>
        /// Stops the menu music, plays the start pad and fades the UI in parallel. The bird root is
        /// shown with its camera off for one second; then the camera turns on and bird sounds
        /// start. Both camera moves are relative offsets over 4 s: the 3D camera rises 5.5 units,
        /// and the cloud camera rises 5 and shifts 2 along local z.
        /// </summary>
        private IEnumerator HandleSceneLoadedHelperRoutine()
        {
            soundManager.StopSoundLayer(SoundLayer.Music);

            PlaySound("UI/Intro/start_pad");

            StartCoroutine(FadeOutRoutine());

            birdRootObj.SetActive(true);
            cameraBird.enabled = false;
            yield return new WaitForSeconds(1);
            cameraBird.enabled = true;
            StartCoroutine(PlayBirdSoundsRoutine());

            GoTweenConfig config3D = new GoTweenConfig().localPosition(new Vector3(0, 5.5f, 0), true);
            Go.to(camera3D.transform, 4.0f, config3D);
            GoTweenConfig configClouds = new GoTweenConfig().localPosition(new Vector3(0, 5.0f, 2), true);
            Go.to(cameraClouds.transform, 4.0f, configClouds);
        }

        /// <summary>
        /// Waits until the end of the current frame, then replaces whatever is on the Music layer
        /// with the cover loop.
        /// </summary>
        private IEnumerator PlayCoverMusic()
        {
            yield return new WaitForEndOfFrame();
            soundManager.StopSoundLayer(SoundLayer.Music);
            List<string> musicPath = new List<string>();
            musicPath.Add("Music/city_builders_cover_loop");
            soundManager.PlaySound(musicPath, SoundLayer.Music, true);
        }

        /// <summary>
        /// Adds a 0.5 s relative punch of 0.15 to the scale, but only when no tween already targets
        /// the transform. Repeated taps within 0.5 s therefore give one punch rather than
        /// overlapping ones.
        /// </summary>
        private void PunchButton(Transform t)
        {
            if (Go.tweensWithTarget(t).Count == 0)
            {
                GoTweenConfig tweenConfig = new GoTweenConfig()
                    .setEaseType(GoEaseType.Punch)
                    .scale(new Vector3(0.15f, 0.15f, 0.15f), true)
                    .setIterations(1, GoLoopType.PingPong);
                Go.to(t, 0.5f, tweenConfig);
            }
        }

        /// <summary>
        /// Wraps a single path in a list for SoundManager.PlaySound on the Main layer.
        /// </summary>
        private void PlaySound(string path)
        {
            List<string> sound = new List<string>();
            sound.Add(path);
            soundManager.PlaySound(sound, SoundLayer.Main);
        }

        /// <summary>
        /// Each ID is the item's iapConfigId mapped through the IAP config. The store hides when
        /// the full version is bought, or when land, resources and no-ads are all bought; for
        /// example, land and no-ads alone leave it visible.
        /// </summary>
        private void UpdateStoreButton()
        {
            string landIapID = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Land").iapConfigId);
            string resourceIapID = iapConfigModel.GetIAPId(itemConfigModel.GetItem("Resources").iapConfigId);
            string noAdsIapID = iapConfigModel.GetIAPId(itemConfigModel.GetItem("NoAds").iapConfigId);
            string fullVersionIapID = iapConfigModel.GetIAPId(itemConfigModel.GetItem("FullVersion").iapConfigId);
            if (billingService.IsPurchased(fullVersionIapID) || 
                (billingService.IsPurchased(landIapID) && 
                    billingService.IsPurchased(resourceIapID) &&
                    billingService.IsPurchased(noAdsIapID)))
            {
                storeTrans.gameObject.SetActive(false);
            }
            else
            {
                storeTrans.gameObject.SetActive(true);
            }
        }

        void GoToCitySelect()
        {
            GameApplication.Instance.SceneManager.SwitchScene("CitySelect");
        }

        private void DisableForParentsButton()
        {
            forParentsTrans.gameObject.GetComponent<Button>().enabled = false;
        }

        private void EnableForParentsButton()
        {
            forParentsTrans.gameObject.GetComponent<Button>().enabled = true;
        }

        /// <summary>
        /// Fades seven menu images to alpha 0 over 0.5 s, keeping their RGB. It then waits 0.75 s
        /// so the fades finish before the canvas parts and the canvas camera are destroyed.
        /// </summary>
        private IEnumerator FadeOutRoutine()
        {
            Image titleImage = titleTrans.GetComponent<Image>();
            Image storeImage = storeTrans.GetComponent<Image>();
            Image moreAppsImage = moreAppsTrans.GetComponent<Image>();
            Image swappedImage = swappedTrans.GetComponent<Image>();
            Image forParentsImage = forParentsTrans.GetComponent<Image>();
            Image soundImage = soundTrans.GetComponent<Image>();
            Image soundWavesImage = soundWavesTrans.GetComponent<Image>();

            GoTweenConfig titleConfig = new GoTweenConfig()
                .colorProp("color", new Color(titleImage.color.r, titleImage.color.g, titleImage.color.b, 0));
            Go.to(titleImage, 0.5f, titleConfig);

            GoTweenConfig storeConfig = new GoTweenConfig()
                .colorProp("color", new Color(storeImage.color.r, storeImage.color.g, storeImage.color.b, 0));
            Go.to(storeImage, 0.5f, storeConfig);

            GoTweenConfig moreAppsConfig = new GoTweenConfig()
                .colorProp("color", new Color(moreAppsImage.color.r, moreAppsImage.color.g, moreAppsImage.color.b, 0));
            Go.to(moreAppsImage, 0.5f, moreAppsConfig);

            GoTweenConfig swappedConfig = new GoTweenConfig()
                .colorProp("color", new Color(swappedImage.color.r, swappedImage.color.g, swappedImage.color.b, 0));
            Go.to(swappedImage, 0.5f, swappedConfig);

            GoTweenConfig forParentsConfig = new GoTweenConfig()
                .colorProp("color", new Color(forParentsImage.color.r, forParentsImage.color.g, forParentsImage.color.b, 0));
            Go.to(forParentsImage, 0.5f, forParentsConfig);

            GoTweenConfig soundConfig = new GoTweenConfig()
                .colorProp("color", new Color(soundImage.color.r, soundImage.color.g, soundImage.color.b, 0));
            Go.to(soundImage, 0.5f, soundConfig);

            GoTweenConfig soundWavesConfig = new GoTweenConfig()
                .colorProp("color", new Color(soundWavesImage.color.r, soundWavesImage.color.g, soundWavesImage.color.b, 0));
            Go.to(soundWavesImage, 0.5f, soundWavesConfig);

            yield return new WaitForSeconds(0.75f);
            // GraphicRaycaster and CanvasScaler both require a Canvas on their object, so they are
            // removed before the Canvas itself.
            Destroy(mainCanvas.GetComponent<GraphicRaycaster>());
            Destroy(mainCanvas.GetComponent<CanvasScaler>());
            Destroy(mainCanvas);
            Destroy(cameraCanvas);
        }

        /// <summary>
        /// Plays a chirp, then, 0.8 s later, five wing sounds 1.085 s apart. i % 4 cycles wing0,
        /// wing1, wing2, wing3, then wing0 again.
        /// </summary>
        private IEnumerator PlayBirdSoundsRoutine()
        {
            PlaySound("UI/Intro/bird_chirping");
            yield return new WaitForSeconds(0.8f);

            for (int i = 0; i < 5; i++)
            {
                PlaySound("UI/Intro/wing" + (i % 4));
                yield return new WaitForSeconds(1.085f);
            }
        }

    }
}
