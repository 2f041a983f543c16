/*
 * Shows and hides a tutorial speech bubble in one of three mutually exclusive visual variants,
 * writing the same string into every label it holds. Show plays a sound through the injected sound
 * manager and fires the optional animator trigger; Hide deactivates the object and resets to the
 * normal variant, so every hide drops any alternative or smaller choice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.CityBuilders
{
	public class TutorialBubble : GameView
	{
		public GameObject normal;
		public GameObject alternative;
		public GameObject smaller;
		public Text[] text;

		[Inject]
		public SoundManager soundManager { get; set;}
		
		/// <summary>
		/// Show sets this before activating the object, so if that activation triggers the first
		/// Awake, Awake's initial Hide is followed by Show and the bubble ends up visible.
		/// </summary>
		private bool shouldShowAfterAwake = false;

		[SerializeField]
		private Animator girlAnimator;

		protected override void Awake ()
		{
			base.Awake ();

			Hide ();

			if (shouldShowAfterAwake) {
				Show ();
			} else {
				Hide ();
			}
		}

		public void Show ()
		{
			PlaySound ("UI/tutorial_bubble");
			
			shouldShowAfterAwake = true;
			gameObject.SetActive (true);

			if (girlAnimator != null) {
				girlAnimator.SetTrigger ("Tutorial");
			}
		}

		public void Hide ()
		{
			gameObject.SetActive (false);

			UseNormal ();
		}

		public void SetText (string t)
		{
			for (int i = 0; i < text.Length; i++) {
				text [i].text = t;
			}
		}

		public void UseNormal ()
		{
			if (normal != null) {
				normal.SetActive (true);
			}
			if (alternative != null) {
				alternative.SetActive (false);
			}
			if (smaller != null) {
				smaller.SetActive (false);
			}
		}

		public void UseAlternative ()
		{
			if (normal != null) {
				normal.SetActive (false);
			}
			if (alternative != null) {
				alternative.SetActive (true);
			}
			if (smaller != null) {
				smaller.SetActive (false);
			}
		}
		
		public void UseSmaller()
		{
			if (normal != null) {
				normal.SetActive (false);
			}
			if (alternative != null) {
				alternative.SetActive (false);
			}
			if (smaller != null) {
				smaller.SetActive (true);
			}
		}
		
		private void PlaySound(string path)
		{
			List<string> sounds = new List<string>();
			sounds.Add(path);

			soundManager.PlaySound(sounds, SoundLayer.Main, false);
		}
	}
}
