/*
 * Cycles construction frames on a tile every 0.45 seconds until the build ends, then stops the
 * particles. Setting tileView starts the cycle; once the countdown is shown, the tile's queued
 * seconds end it and drive the ring and label each frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;

namespace TabTale.CityBuilders
{
	public class ConstructionEffect : GameView
	{
		private TileView _tileView;

		public TileView tileView {
			set {
				_tileView = value;
				StartCoroutine (StartAnimationCoroutine ());
			}
			get {
				return _tileView;
			}
		}
		[HideInInspector]
		public float durationTotal;
		private float elapsedTotal;
		private float elapsedStep;
		private float durationStep = 0.45f;
		public List<GameObject> constructionAnimations;
		public ParticleSystem particles;
		public GameObject countdownRootObj;
		public Image countdownFillImage;
		public Text countdownText;

		private IEnumerator StartAnimationCoroutine ()
		{
			int lastObjectIndex = -1;
			// With the countdown shown, the tile's queued seconds decide the end; otherwise local
			// elapsed time is compared against durationTotal.
			while (countdownRootObj.activeSelf ? tileView.queuedSecondsLeft > 0f : elapsedTotal < durationTotal) {
				elapsedTotal += Time.deltaTime;
				elapsedStep += Time.deltaTime;
				if (elapsedStep >= durationStep) {
					elapsedStep = 0f;
					if (lastObjectIndex > -1) {
						constructionAnimations [lastObjectIndex % constructionAnimations.Count].SetActive (false);
					}
					// Indices wrap with modulo, so with three frames the order is 0,1,2,0 and only
					// one frame is on at a time.
					constructionAnimations [++lastObjectIndex % constructionAnimations.Count].SetActive (true);
				}
				yield return null;
			}
			if (particles != null) {
				particles.Stop ();
			}
		}

		public void EnableCountdown ()
		{
			countdownRootObj.SetActive (true);
		}

		private void Update ()
		{
			if (countdownRootObj.activeSelf) {
				// For durationTotal 60 and 15 seconds left, the ring fills to 0.75.
				countdownFillImage.fillAmount = Mathf.Clamp ((durationTotal - tileView.queuedSecondsLeft) / durationTotal, 0f, 1f);
				TimeSpan t = TimeSpan.FromSeconds (tileView.queuedSecondsLeft);
				if (t.Hours > 0) {
					countdownText.text = string.Format ("{0:D2}h:{1:D2}m", t.Hours, t.Minutes);
				} else {
					countdownText.text = string.Format ("{0:D2}m:{1:D2}s", t.Minutes, t.Seconds);
				}
			} 
		}
	}
}
