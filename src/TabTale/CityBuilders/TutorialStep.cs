/*
 * Base class for tutorial steps; each subclass returns its own index from GetStep. On registration
 * a step prepares itself if it is already the current tutorial. When loading completes it waits
 * three seconds, then plays if it is still current and the tutorial is not finished. When the step
 * just before it completes, it prepares again. Nothing starts once the top towns popup has been
 * clicked.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
	public class TutorialStep : GameView
	{
		[Inject]
		public TutorialStateModel tutorialStateModel { get; set; }

		[Inject]
		public TutorialStepCompletedSignal tutorialStepCompletedSignal { get; set; }
		
		[Inject]
		public LoadingCompleteSignal loadingCompleteSignal { get; set; }
		
		protected override void OnRegister()
		{
			base.OnRegister();
			
			tutorialStepCompletedSignal.AddListener(TutorialStepCompleted);
			loadingCompleteSignal.AddListener(OnLoadingComplete);

			// Disables the component and skips preparing; the loading listener is still added.
			if (TopTownsPopup.topTownClicked)
			{
				this.enabled = false;
			}
			else if (tutorialStateModel.CurrentTutorial == GetStep())
			{
				Prepare();
			}
		}
		
		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			
			tutorialStepCompletedSignal.RemoveListener(TutorialStepCompleted);
			loadingCompleteSignal.RemoveListener(OnLoadingComplete);
		}

		void OnLoadingComplete()
		{
			StartCoroutine(WaitForLoadingAnimations());
		}

		IEnumerator WaitForLoadingAnimations()
		{
			// Three seconds of scaled time; the popup flag is checked again after the wait.
			yield return new WaitForSeconds(3f);
			if (!TopTownsPopup.topTownClicked)
			{
				Setup();
			}
		}
		
		protected virtual void Setup()
		{
			if (tutorialStateModel.IsFinished)
			{
				return;
			}
			
			if (tutorialStateModel.CurrentTutorial == GetStep())
			{
				Play();
			}
		}
		
		protected virtual void Prepare()
		{
		}
		
		protected virtual void Play()
		{
		}		
		
		/// <summary>
		/// Example: for index 1 this reacts only to completion of step 0.
		/// </summary>
		protected virtual void TutorialStepCompleted(int step)
		{
			if (step == GetStep() - 1)
			{
				Prepare();
			}
		}
		
		/// <summary>
		/// Subclasses override this with their index; the base value -1 is what CurrentTutorial and
		/// step - 1 are compared against otherwise.
		/// </summary>
		protected virtual int GetStep()
		{
			return -1;
		}
	}
}
