/*
 * Runs a modal rate-us popup that pauses the game while it is open. On registration it subscribes
 * to the back-button service, sets Time.timeScale to 0, and tweens the background up from zero
 * scale and the fade image back to its saved color. Each button handler punches its button, plays
 * a click sound, passes the choice to rateUsView and then calls Close. Close tweens both elements
 * out and destroys the object when the background tween completes. All tweens use
 * time-scale-independent updates because game time is frozen, and OnDestroy sets the time scale
 * back to 1.
 */
using UnityEngine;
using strange.extensions.mediation.impl;
using UnityEngine.UI;
using System.Collections.Generic;
using TabTale.Plugins.Ads;
using Stores.DataBases;

namespace TabTale.CityBuilders
{
    public class RateUsPopup : GameView, IBackButtonListener
    {
		public RateUsView rateUsView;

		public Image fade;
		public GameObject background;

		public Transform rateButton;
		public Transform laterButton;
		public Transform closeButton;

		private Color originalFadeColor;
		/// <summary>
		/// Set by the first Close call so that a later back press or click cannot start a second
		/// exit tween or a second Destroy.
		/// </summary>
		private bool isBeingDestroyed = false;

		[Inject]
		public IBackButtonService backButtonService { get; set; }

		[Inject]
		public SoundManager soundManager { get; set; }
		
		protected override void Awake ()
		{
			base.Awake ();
			// The popup starts invisible. The fade color is saved before it is cleared so that
			// ShowPopup has a target color to tween back to.
			background.transform.localScale = Vector3.zero;
			originalFadeColor = fade.color;
			fade.color = Color.clear;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Undoes the pause from ShowPopup. Because this runs on any destruction of the object,
			// the game resumes even if Close was never called.
			Time.timeScale = 1;
		}
		
		protected override void OnRegister ()
		{
			base.OnRegister ();
			SubscribeToBackButtonEvent();
			ShowPopup();
		}
		
		protected override void OnUnRegister ()
		{
			base.OnUnRegister ();
			UnSubscribeFromBackButtonEvent();
		}

		public void SubscribeToBackButtonEvent ()
		{
			StrangeRoot RootModule = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			RootModule.GameRoot.GetComponent<IBackButtonService>().AddListener(this);
		}
		
		public void UnSubscribeFromBackButtonEvent ()
		{
			StrangeRoot RootModule = GameApplication.Instance.ModuleContainer.Get<StrangeRoot>();
			RootModule.GameRoot.GetComponent<IBackButtonService>().RemoveListener(this);
		}
		
		public bool HandleBackButtonPress ()
		{
			// Looks up a RateUsView component on this same GameObject instead of using the
			// rateUsView field. If there is none, the back press only closes the popup.
			RateUsView rateUsView = GetComponent<RateUsView>();
			if (rateUsView != null)
			{
				rateUsView.OnClose();
			}
			Close();
			return true;
		}

		void ShowPopup()
		{
			// Freezes game time while the popup is shown. The 0.05 s delays and 0.2 s tweens below
			// still run because they ignore the time scale.
			Time.timeScale = 0f;
			GoTweenConfig config = new GoTweenConfig ()
				.setEaseType (GoEaseType.QuadInOut)
				.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
				.scale(Vector3.one)
				.setDelay(0.05f);
			Go.to (background.transform, 0.2f, config);
			
			config = new GoTweenConfig ()
				.setEaseType (GoEaseType.QuadInOut)
				.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
				.colorProp ("color", originalFadeColor)
				.setDelay (0.05f);
			Go.to (fade, 0.2f, config);

			PlaySound("UI/popup_open");
		}

		void Close()
		{
			if (!isBeingDestroyed)
			{
				isBeingDestroyed = true;
				GoTweenConfig config = new GoTweenConfig ()
					.setEaseType (GoEaseType.QuadInOut)
					.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
					.scale(Vector3.zero)
					.setDelay(0.175f);
				// Only the background tween destroys the object. The fade tween uses the same
				// 0.175 s delay and 0.2 s duration, so both finish together.
				Go.to (background.transform, 0.2f, config).setOnCompleteHandler(delegate (AbstractGoTween obj) {
					Destroy(this.gameObject);
				});
				
				config = new GoTweenConfig ()
					.setEaseType (GoEaseType.QuadInOut)
					.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
					.colorProp ("color", Color.clear)
					.setDelay(0.175f);
				Go.to (fade, 0.2f, config);
			}
		}

		public void CloseClicked()
		{
			PunchButton(closeButton);
			PlaySound("UI/generic_button_click");
			rateUsView.OnClose();
			Close();
		}

		public void LaterClicked()
		{
			PunchButton(laterButton);
			PlaySound("UI/generic_button_click");
			rateUsView.OnLaterClicked();
			Close();
		}

		public void RateClicked()
		{
			PunchButton(rateButton);
			PlaySound("UI/generic_button_click");
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On iPhone an age-gate popup is placed at the centre of the object named
				// PopupCanvas. The rate choice is forwarded only through its success handler, and
				// this popup stays open in the meantime.
				GameObject ageGatePrefab = Instantiate(Resources.Load<GameObject>("Prefabs/UI/AgeGatePopupView"));
				ageGatePrefab.transform.SetParent(GameObject.Find("PopupCanvas").transform);
				ageGatePrefab.transform.localScale = Vector3.one;
				ageGatePrefab.transform.localPosition = Vector3.zero;
				ageGatePrefab.GetComponent<AgeGatePopupView>().onSuccessHandler = this.HandleRateClicked;
			}
			else
			{
				HandleRateClicked();
			}
		}

		void HandleRateClicked()
		{
			rateUsView.OnRateUsClicked();
			Close();
		}

		void PunchButton(Transform t)
		{
			// Skips the punch while any tween already targets this transform, so rapid clicks do
			// not stack scale punches on the same button.
			if (Go.tweensWithTarget(t).Count == 0)
			{
				GoTweenConfig config = new GoTweenConfig ()
					.setEaseType (GoEaseType.Punch)
					.setUpdateType (GoUpdateType.TimeScaleIndependentUpdate)
					.scale(new Vector3(0.15f, 0.15f, 0.15f), true)
					.setIterations(1, GoLoopType.PingPong);
				Go.to (t, 0.5f, config);
			}
		}

		void PlaySound(string path)
		{
			// SoundManager.PlaySound takes a list, so the single path is wrapped in a one-element
			// list.
			List<string> sounds = new List<string>();
			sounds.Add(path);
			soundManager.PlaySound(sounds,SoundLayer.Main,false);
		}
    }
}
