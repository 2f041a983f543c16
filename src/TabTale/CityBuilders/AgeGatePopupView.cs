/*
 * Shows a modal popup that asks a simple addition question and calls onSuccessHandler only when
 * the child picks the correct sum. It pauses the game by setting Time.timeScale to 0 while it
 * exists and sets it back to 1 when it is destroyed. Every tween uses time-scale-independent
 * updates so it can animate while the game is paused. Any path out (a wrong or right answer, the
 * close button or the back button) goes through Close, which plays the exit tweens and then
 * destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
	public class AgeGatePopupView : GameView, IBackButtonListener
	{
		public Action onSuccessHandler;

		public Image fade;
		public RectTransform background;
		public RectTransform closeButton;

		/// <summary>
		/// The correct sum, between 2 and 10. AnswerClicked compares the clicked button's text
		/// against it.
		/// </summary>
		private int formulaAnswer;
		
		[SerializeField]
		private Text formulaText;

		[SerializeField]
		private Text answerText0;

		[SerializeField]
		private Text answerText1;

		[SerializeField]
		private Text answerText2;

		private Color originalFadeColor;
		/// <summary>
		/// Set by the first call to Close so later clicks and back presses are ignored while the
		/// exit animation plays.
		/// </summary>
		private bool isBeingDestroyed;

		public AgeGatePopupView()
		{
		}

		[Inject]
		public IBackButtonService backButtonService { get; set; }
		
		[Inject]
		public SoundManager soundManager { get; set; }
		
		protected override void Awake()
		{
			base.Awake();
			// Starts collapsed and transparent, keeping the designed fade colour so Start can
			// tween back to it.
			background.transform.localScale = Vector3.zero;
			originalFadeColor = fade.color;
			fade.color = Color.clear;
			// Pauses the game for as long as the popup exists. OnDestroy restores the scale.
			Time.timeScale = 0;
		}
		
		// Use this for initialization
		protected override void Start()
		{
			base.Start();

			// Time-scale-independent updates are required here, because Awake has already set
			// timeScale to 0 and scaled tweens would never advance.
			GoTweenConfig tweenConfig = new GoTweenConfig()
                .setEaseType(GoEaseType.QuadInOut)
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .scale(Vector3.one)
                .setDelay(0.05f);
            Go.to(background.transform, 0.2f, tweenConfig);

			tweenConfig = new GoTweenConfig()
                .setEaseType(GoEaseType.QuadInOut)
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .colorProp("color", originalFadeColor)
                .setDelay(0.05f);
            Go.to(fade, 0.2f, tweenConfig);

            PlaySound("UI/popup_open");
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Time.timeScale = 1;
		}

		protected override void OnRegister()
		{
			base.OnRegister();
			GenerateFormulaAndAnswers();
			SubscribeToBackButtonEvent();
		}
		
		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			UnSubscribeFromBackButtonEvent();
		}
		
		/// <summary>
		/// Looks up the back button service through the module container's StrangeRoot rather than
		/// through the injected property.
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
		/// Returning true reports the press as handled by this popup.
		/// </summary>
		public bool HandleBackButtonPress()
		{	
			Close();
			return true;
		}
		
		/// <summary>
		/// Builds "a + b = ?" and three answer labels that always read in ascending order, with the
		/// correct one placed at a random slot.
		/// </summary>
		private void GenerateFormulaAndAnswers()
		{
			// compute all formula and answers
			formulaAnswer = UnityEngine.Random.Range (2, 11);
			// Random.Range with ints excludes the maximum, so a is between 1 and sum-1 and b = sum
			// - a is at least 1. For example, sum 4 and a 1 gives "1 + 3 = ?".
			int formulaNumber1 = UnityEngine.Random.Range (1, formulaAnswer);
			int formulaNumber2 = formulaAnswer - formulaNumber1;
			formulaText.text = formulaNumber1.ToString () + " + " + formulaNumber2.ToString () + " = ?";
			
			// Both smaller distractors fall below the sum, with wrongAnswer1 < wrongAnswer2. Both
			// larger ones fall above it, with wrongAnswer3 at most 11 and wrongAnswer4 at most 12.
			int wrongAnswer2 = UnityEngine.Random.Range (1, formulaAnswer);
			int wrongAnswer1 = UnityEngine.Random.Range (0, wrongAnswer2);
			int wrongAnswer3 = UnityEngine.Random.Range (formulaAnswer + 1, 12);
			int wrongAnswer4 = UnityEngine.Random.Range (wrongAnswer3 + 1, 13);
			
			// A value of 0 shows the sum followed by two larger numbers, 1 shows
			// smaller/sum/larger, and 2 shows two smaller numbers followed by the sum.
			int answersChoice = UnityEngine.Random.Range (0, 3);
			if (answersChoice == 0) {
				answerText0.text = formulaAnswer.ToString ();
				answerText1.text = wrongAnswer3.ToString ();
				answerText2.text = wrongAnswer4.ToString ();
			} else if (answersChoice == 1) {
				answerText0.text = wrongAnswer2.ToString ();
				answerText1.text = formulaAnswer.ToString ();
				answerText2.text = wrongAnswer3.ToString ();
			} else {
				answerText0.text = wrongAnswer1.ToString ();
				answerText1.text = wrongAnswer2.ToString ();
				answerText2.text = formulaAnswer.ToString ();
			}
		}

		/// <summary>
		/// Parses the label text back to an int. Right and wrong answers both close the popup, and
		/// only a right answer fires the handler.
		/// </summary>
		public void AnswerClicked(Text clickedAnswerText) {
			if (isBeingDestroyed) return;
			if (Convert.ToInt32 (clickedAnswerText.text) == formulaAnswer) {
				// send the reward
				onSuccessHandler.Invoke();
			}
			
			Close ();
		}
		
		private void Close()
		{	
			if (isBeingDestroyed) return;
			isBeingDestroyed = true;
			
            GoTweenConfig tweenConfig = new GoTweenConfig()
                .setEaseType(GoEaseType.QuadInOut)
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .scale(Vector3.zero)
                .setDelay(0.175f);
            // The destroy is tied to the background tween's completion, so OnDestroy, and with it
            // restoring timeScale, happens after the shrink finishes.
            Go.to(background.transform, 0.2f, tweenConfig)
            .setOnCompleteHandler((AbstractGoTween obj) =>
			{
				Destroy(gameObject);
			});

			tweenConfig = new GoTweenConfig()
                .setEaseType(GoEaseType.QuadInOut)
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
                .colorProp("color", Color.clear)
                .setDelay(0.175f);
            Go.to(fade, 0.2f, tweenConfig);
		}
		
		public void CloseClick()
		{
			if (isBeingDestroyed) return;
			PunchButton(closeButton);
			PlaySound("UI/generic_button_click");
			Close();
		}
		
		/// <summary>
		/// Skips the punch if the button already has a tween running, so repeated taps don't stack
		/// scale animations.
		/// </summary>
		private void PunchButton(Transform t)
		{
			if (Go.tweensWithTarget(t).Count == 0)
			{
				GoTweenConfig tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.Punch).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).scale(new Vector3(0.15f, 0.15f, 0.15f), true).setIterations(1, GoLoopType.PingPong);
				Go.to(t, 0.5f, tweenConfig);
			}
		}
		
		private void PlaySound(string path)
		{
			List<string> soundPath = new List<string>();
			soundPath.Add(path);
			soundManager.PlaySound(soundPath, SoundLayer.Main, false);
		}
	}
}
