/*
 * Shows an animated popup of top towns: each button gets a screenshot picked through a ranking of
 * city ids, and clicking one zooms the parent UI and loads the city scene. The ranking lives in a
 * static list loaded from PlayerPrefs the first time the popup wakes, and it is reshuffled and
 * saved again once the configured refresh time has passed. Awake builds the ranking and hides the
 * panel, Start animates it in and wires the buttons, and Close or a town click ends the popup.
 * Static fields let other code read which position was picked after this object is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using C4A.Controllers.Commands;
using C4A.Views;
using System;
using Gamelogic.Grids;
using UnityEngine.EventSystems;
using C4A.Utils;
using GameLib.Core.Misc;
using GameLib.Alg;
using GameLib.Log;
using GameLib.ObjectModel;
using C4A.Managers;
using C4A.Models;

namespace TabTale.CityBuilders {
	public class TopTownsPopup : GameView, IBackButtonListener {

		/// <summary>
		/// Stored in selectedCityIndex from Awake until a town is clicked.
		/// </summary>
		public const int NOT_SELECTED = -999;

		public RectTransform background;
		public RectTransform closeButton;
		public Image fade;
		public List<UnityEngine.UI.Button> topTowns;
		public List<Texture> topTownScreenshots;
		bool isBeingDestroyed;
		Color originalFadeColor;
        
        /// <summary>
        /// These statics outlive each popup instance, so the chart is loaded only once per run and
        /// the click result stays readable after the popup is destroyed.
        /// </summary>
        public static int selectedCityIndex;
        public static bool topTownClicked;
        public static List<int> topTownChart;
        Material particleMaterial;

        [Inject]
        public LoadingBeginSignal loadingBeginSignal { get; set; }
        [Inject]
        public IBackButtonService backButtonService { get; set; }
        [Inject]
        public SoundManager soundManager { get; set; }
        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

        #region base class overrides

        protected override void Awake() {
            base.Awake(); 

            SetupTopTownRank();

            // Panel and fade start hidden; Start tweens them back to full scale and to the saved
            // fade color.
            background.transform.localScale = Vector3.zero;

            originalFadeColor = fade.color;
            fade.color = Color.clear;

            // Each new popup clears the last choice.
            selectedCityIndex = NOT_SELECTED;

            // Dim the particle emitter in SelectCityScreen
            particleMaterial = CitySelectController.Instance.topTownsParticlesObj.GetComponent<Renderer>().material;
            if (particleMaterial != null) {
                Color originalColor = particleMaterial.GetColor("_TintColor");
                // Alpha is divided by 4 here and multiplied by 4 in OnDestroy, so the tint returns
                // to its value before this popup opened.
                particleMaterial.SetColor("_TintColor", new Color(originalColor.r, originalColor.g, originalColor.b, originalColor.a / 4f));
            }
        }

		protected override void Start () {
			base.Start ();

			GoTweenConfig sizeGoConfig = new GoTweenConfig ()
				.setEaseType (GoEaseType.BackOut)
				.scale (Vector3.one, false)
				.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay (0.05f);

			Go.to (background.transform, 0.2f, sizeGoConfig);

			GoTweenConfig colorGoConfig = new GoTweenConfig ()
				.setEaseType (GoEaseType.BackOut)
				.colorProp ("color", originalFadeColor, false)
				.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay (0.05f);

			Go.to (fade, 0.2f, colorGoConfig);

			PlaySound ("UI/popup_open");
            SetupButtons ();
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (particleMaterial != null)
            {
                Color originalColor = particleMaterial.GetColor("_TintColor");
                particleMaterial.SetColor("_TintColor", new Color(originalColor.r, originalColor.g, originalColor.b, originalColor.a * 4f));
            }
        }

		#endregion

		#region popup signal section
		
		protected override void OnRegister() {
			base.OnRegister ();
			
			// Registering with the back button service makes a device back press call
			// HandleBackButtonPress, which closes the popup.
			SubscribeToBackButtonEvent();
		}
		
		protected override void OnUnRegister() {
			base.OnUnRegister ();
			
			UnSubscribeFromBackButtonEvent();
		}

		public void SubscribeToBackButtonEvent() {

			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
		}
		
		public void UnSubscribeFromBackButtonEvent() {
			
			StrangeRoot strangeRoot = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			strangeRoot.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
			
		}
		/// <summary>
		/// Returning true reports the press as handled.
		/// </summary>
		public bool HandleBackButtonPress() {
			Close ();
			return true;
		}
		
		#endregion

        #region popup specific functions

        void SetupButtons() {
            int index = 0;
            foreach (UnityEngine.UI.Button topTown in topTowns) {
                SetButtonListener(index, topTown);
                SetButtonBackground(index, topTown);
                index++;
            }
        }

        /// <summary>
        /// The lambda captures the loop's current index and this button, so each button reports its
        /// own position.
        /// </summary>
        void SetButtonListener(int index, UnityEngine.UI.Button button) {
            button.onClick.AddListener( () => { TopTownClicked (button, index);} );
        }

        void SetButtonBackground(int index, UnityEngine.UI.Button button) {
            ChooseCityButtonView buttonView = button.gameObject.GetComponent<ChooseCityButtonView>();
            // The chart maps a button position to a city id; with the default chart [0,1,2,3,4,5],
            // button 2 gets screenshot 2 until a shuffle reorders it.
            int cityId = topTownChart[index];
            buttonView.cityScreenshot.texture = topTownScreenshots[cityId];
        }

		void Close() {
		
			// The flag stops a second close from starting overlapping tweens or a second Destroy.
			if (isBeingDestroyed) {
				return;
			}

			isBeingDestroyed = true;
			
			GoTweenConfig sizeGoConfig = new GoTweenConfig ()
				.setEaseType (GoEaseType.BackOut)
				.scale (Vector2.zero, false)
				.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay (0.175f);

			// The object is destroyed only when the shrink tween ends, about 0.375 s after Close
			// (0.175 s delay plus 0.2 s tween).
			Go.to (background.transform, 0.2f, sizeGoConfig).setOnCompleteHandler (( AbstractGoTween obj ) => {
				Destroy(gameObject);
			});


			GoTweenConfig colorGoConfig = new GoTweenConfig ()
				.setEaseType (GoEaseType.BackOut)
				.colorProp ("color", Color.clear, false)
				.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
				.setDelay (0.175f);

			Go.to (fade, 0.2f, colorGoConfig);
		}

        public void CloseClick() {
           
            if (isBeingDestroyed) {
                return;
            }
            
            PunchButton(closeButton);
            PlaySound ("UI/generic_button_click");
            
            Close();
        }

        void TopTownClicked(UnityEngine.UI.Button button, int topTownIndex) {
            // force lets the punch run even if the button is still tweening from an earlier punch.
            PunchButton(button.transform, force: true);
            topTownClicked = true;
            selectedCityIndex = topTownIndex;

            // The position is logged 1-based, so the first button is sent as "1".
            analytics.LogEvent("Top_Towns", new string[]{
                                "City"
                , (topTownIndex + 1).ToString()
            });

            PlaySound ("UI/generic_button_click");
            GoToCity();
        }

        void GoToCity() {
            // Turning off the EventSystem blocks every further UI input while the transition runs.
            EventSystem.current.enabled = false;
            StartCoroutine(_GoToCity());
        }

		/// <summary>
		/// Timeline: wait 0.175 s, hide the particles and start the zoom, wait 0.25 s, signal
		/// loading, then SwitchScene waits another 1.5 s, so the scene changes about 1.925 s after
		/// the click.
		/// </summary>
		IEnumerator _GoToCity() {
            yield return new WaitForSeconds(0.175f);
			CitySelectController.Instance.topTownsParticlesObj.SetActive (false);
			StartCoroutine(ZoomInCamera());
			yield return new WaitForSeconds(0.25f);
			loadingBeginSignal.Dispatch ();
            StartCoroutine(SwitchScene("CityView"));
		}

		IEnumerator ZoomInCamera() {
			float yOffset = 0;
			float xOffset = 0;
			// Positions 0 to 3 each get a horizontal pan; any other index leaves both offsets at
			// zero, so the view only scales.
			if (selectedCityIndex == 0) {
				yOffset = 10;
				xOffset = 900;
			} else if (selectedCityIndex == 1) {
				yOffset = 10;
				xOffset = 320;
			} else if (selectedCityIndex == 2) {
				yOffset = 10;
				xOffset = -280;
			} else if (selectedCityIndex == 3) {
				yOffset = 10;
				xOffset = -880;
			}

            RectTransform uiContainer = this.transform.parent.GetComponent<RectTransform>();
			uiContainer.localScale = Vector3.one;

			float zoomDuration = 1.1f;
            float targetSize = 1f * 3;
            float startSize = 1f;
			float currentTotalDuration = 0f;
			
			while (currentTotalDuration < zoomDuration) {
				// Each frame adds deltaTime/1.1 of the remaining span, so scale moves from 1
				// toward 3 and position by the full offset over 1.1 s; with index 1 and 60 fps
				// that is about +0.03 scale and +4.8 x per frame. The last frame can push a little
				// past the target, since the loop stops only after the time sum reaches the
				// duration.
				float newScale = uiContainer.localScale.x + Time.deltaTime / zoomDuration * (targetSize - startSize);
				float newX = uiContainer.anchoredPosition.x + Time.deltaTime / zoomDuration * xOffset;
				float newY = uiContainer.anchoredPosition.y + Time.deltaTime / zoomDuration * yOffset;
				
				uiContainer.localScale = new Vector3 (newScale, newScale, newScale);
				uiContainer.anchoredPosition = new Vector2 (newX, newY);

				currentTotalDuration += Time.deltaTime;
				yield return null;
			}
		}

        IEnumerator SwitchScene(string sceneName) {
            yield return new WaitForSeconds(1.5f);
            GameApplication.Instance.SceneManager.SwitchScene(sceneName);
        }

        void PunchButton(Transform t, bool force = false) {
			// A button already being tweened is not punched again unless forced, so rapid clicks
			// don't stack scale changes.
			if (Go.tweensWithTarget(t, false).Count == 0 || force ) {
				GoTweenConfig tween = new GoTweenConfig ()
					.setEaseType (GoEaseType.PunchIn)
					.scale (new Vector3 (0.15f, 0.15f, 0.15f), true)
					.setIterations (1, GoLoopType.PingPong);
				
				Go.to (t, 0.5f, tween);
			}
		}

		void PlaySound(string path) {
			List<string> soundPaths = new List<string> ();
			soundPaths.Add (path);
			soundManager.PlaySound (soundPaths, SoundLayer.Main, false);
		}

        int GetCurrentTimestamp() {
            DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // Whole seconds since the Unix epoch in UTC, cast to int, compared with the value
            // saved under TopTownLastUpdate.
            return (int) (System.DateTime.UtcNow - epochStart).TotalSeconds;
        }

        void SetupTopTownRank() {
            
            // The setting is in hours; the default 48 gives 48 * 3600 = 172800 seconds.
            int topTownRefreshSeconds = generalParameterConfigModel.GetInt("TopTownRefreshRate", 48) * 60 * 60;
            int lastUpdate = PlayerPrefs.GetInt("TopTownLastUpdate", 0);
            int now = GetCurrentTimestamp();
            
            // The chart is read from PlayerPrefs only while the static list is empty, so later
            // popups in the same run reuse the list in memory.
            if (topTownChart == null) {     // Means it's the first time entering the game. Then just take whatever saved there. 
                topTownChart = RetrieveTopTown();
            }
            
            // With no saved timestamp lastUpdate is 0, so the first run always shuffles and saves
            // a timestamp; after that the order changes at most once per refresh period.
            if (now - lastUpdate >= topTownRefreshSeconds) {
                topTownChart = IListExtensions.Shuffle(topTownChart) as List<int>;
                SaveTopTownRank(topTownChart);
                PlayerPrefs.SetInt("TopTownLastUpdate", now);
            }
        }

        List<int> RetrieveTopTown() {
            // With no saved rank the default holds six ids, 0 to 5, in order.
            string rankJson = PlayerPrefs.GetString("TopTownRank", "[0,1,2,3,4,5]");
            IList output = SSJson.Decode(rankJson) as IList;
            List<int> result = new List<int>();
            // Each decoded element is cast to int as it is copied into a new list.
            foreach (int cityId in output) {
                result.Add(cityId);
            }
            return result;
        }

        void SaveTopTownRank(List<int> order) {
            PlayerPrefs.SetString("TopTownRank", SSJson.Encode(order));        
        }
		
		#endregion
	}
}
