/*
 * Draws a countdown as a bar that widens as time runs out, ticking once per real second. On
 * registration it draws the current progress against the rewarded video button's full timer
 * length. It then starts an endless coroutine that lowers seconds, redraws, and raises
 * OnCountdownComplete on reaching zero. Assigning seconds clears countdownComplete, which rearms
 * the event.
 */
using UnityEngine;
using System.Collections;

namespace TabTale.CityBuilders
{
	public class CountdownImageFill : GameView 
	{
		public UnityEngine.UI.Image image;

		private int _seconds;
		public int seconds
		{
			get
			{
				return _seconds;
			}
			set
			{
				_seconds = value;
				countdownComplete = false;
			}
		}

		public bool countdownComplete { get; private set; }
		
		[SerializeField] RewardedVideoButtonView rvbv;

		protected override void OnRegister () 
		{
			base.OnRegister();

			SetProgress(seconds, rvbv.videoAdTimer);
			StartCoroutine(StartCountdown());
		}

		#region Flow

		private IEnumerator StartCountdown()
		{
			while (true)
			{
				float elapsed = 0f;
				while (elapsed < 1f)
				{
					// Unscaled time keeps the count going when Time.timeScale is 0. Any time over
					// one second is dropped when elapsed resets.
					elapsed += Time.unscaledDeltaTime;
					yield return null;
				}
				
				if (seconds > 0)
				{
					seconds--;
					SetProgress(seconds, rvbv.videoAdTimer);
				}

				// Fires once on reaching zero, again only after seconds is set.
				if (seconds <= 0 && !countdownComplete && OnCountdownComplete != null)
				{
					OnCountdownComplete();
					countdownComplete = true;
				}
			}
		}

		private void SetProgress(int secondsRemaining, int fullDuration)
		{
			// Full 10 and remaining 4 give 0.6, so the width is 398 × 0.6 = 238.8 at a fixed
			// height of 60.6.
			float percentage = ((float)fullDuration - (float)secondsRemaining) / fullDuration;
			image.GetComponent<RectTransform>().sizeDelta = new Vector2(398 * percentage, 60.6f);
		}

		public event System.Action OnCountdownComplete;

		#endregion
	}
}
