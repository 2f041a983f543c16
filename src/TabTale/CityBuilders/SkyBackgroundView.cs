/*
 * Animates the sky between day, night and rain palettes by lerping the gradient colors of two
 * materials and a light's color over two seconds, while fading a star sprite in or out. Awake
 * captures the day palette from the scene's own material and light. Each Lerp step writes the
 * mixed colors back into the current fields, so every public transition starts from what is on
 * screen, even mid-animation. The public methods only set start and end colors and reset the
 * clock, and Update does the per-frame work until the fraction reaches one.
 */
using UnityEngine;
using strange.extensions.command.impl;
using strange.extensions.mediation.impl;
using strange.extensions.context.api;
using TabTale;
using TabTale.Plugins;
using TabTale.Analytics;

namespace TabTale.CityBuilders
{
	public class SkyBackgroundView : GameView
	{
		public Light light;
		public Renderer top;
		public Renderer bottom;
		public SpriteRenderer stars;
		public DiscoView discoView;
		public ShootingStarsView shootingStarsView;

		[Inject]
		public TutorialStateModel tutorialStateModel { get; set; }

		/// <summary>
		/// Set in Awake from Renderer.material, which gives each renderer its own material
		/// instance, so the color edits below affect only these two renderers.
		/// </summary>
		private Material topMaterial;
		private Material bottomMaterial;

		private Color nightTopColor = new Color32(22, 17, 64, 255);
		private Color nightBottomColor = new Color32(66, 00, 74, 255);
		private Color nightLightColor = new Color(0, 0, 0, 255);
		/// <summary>
		/// Filled in Awake from the top material's shader properties and the light, so the day
		/// palette is whatever the scene was authored with.
		/// </summary>
		private Color dayTopColor;
		private Color dayBottomColor;
		private Color dayLightColor;

		private Color rainDayTopColor = new Color32(49, 49, 128, 255);
		private Color rainDayBottomColor = new Color32(154, 240, 255, 255);
		private Color rainDayLightColor = new Color(0, 0, 0, 255);

		private Color rainNightTopColor = new Color32(22, 17, 64, 255);
		private Color rainNightBottomColor = new Color32(66, 00, 74, 255);
		private Color rainNightLightColor = new Color(0, 0, 0, 255);

		/// <summary>
		/// Colors last written by Lerp; every transition uses these as its starting point, so an
		/// interrupted animation continues without a jump.
		/// </summary>
		private Color currentTopColor;
		private Color currentBottomColor;
		private Color currentLightColor;

		public enum DayNight
		{
			Day,
			Night
		}

		/// <summary>
		/// Set only by AnimateToDaySky and AnimateToNightSky; Rain and StopRain read it to pick
		/// their target palette, and Update uses it to choose the star fade direction.
		/// </summary>
		private DayNight dayNight;

		private bool isAnimating;
		private float duration;
		private float timeElapsed;
		private Color startTopColor;
		private Color startBottomColor;
		private Color startLightColor;
		private Color endTopColor;
		private Color endBottomColor;
		private Color endLightColor;

		protected override void Awake()
		{
			base.Awake();

			topMaterial = top.material;
			// These reads must happen before any Lerp call overwrites the same shader properties.
			dayTopColor = topMaterial.GetColor("_TopColor");
			dayBottomColor = topMaterial.GetColor("_BottomColor");

			bottomMaterial = bottom.material;

			currentTopColor = dayTopColor;
			currentBottomColor = dayBottomColor;

			dayLightColor = light.color;
			currentLightColor = dayLightColor;

			stars.gameObject.SetActive(true);
		}

		private void Update()
		{
			if (isAnimating)
			{
				timeElapsed += Time.deltaTime;
				// Fraction of the two-second duration, e.g. 0.5 after one second; clamping keeps a
				// long frame from overshooting the end colors.
				float t = Mathf.Clamp01(timeElapsed / duration);
				Lerp(t, startTopColor, startBottomColor, startLightColor, endTopColor, endBottomColor, endLightColor);

				Color starsColor = stars.color;
				// Star alpha moves only one way per direction: toward night it can only rise to t,
				// toward day it can only fall to 1 - t. If a night fade starts with stars at 0.3,
				// alpha stays 0.3 until t passes 0.3.
				if (dayNight == DayNight.Night)
				{
					float alpha = t;
					if (alpha > starsColor.a)
						starsColor.a = alpha;
				}
				else
				{
					float alpha = 1 - t;
					if (alpha < starsColor.a)
						starsColor.a = alpha;
				}
				stars.color = starsColor;

				// Stopping at t of one leaves the end colors applied, and a later call restarts
				// from them.
				if (t >= 1)
				{
					isAnimating = false;
				}
			}
		}

		public void AnimateToDaySky()
		{
			isAnimating = true;
			dayNight = DayNight.Day;

			duration = 2;
			timeElapsed = 0;
			startTopColor = currentTopColor;
			startBottomColor = currentBottomColor;
			// While the disco view plays, its color is what the light shows, so the fade to day
			// starts from that color before the disco is stopped.
			startLightColor = (discoView.IsPlaying() ? discoView.color : currentLightColor);
			endTopColor = dayTopColor;
			endBottomColor = dayBottomColor;
			endLightColor = dayLightColor;

			discoView.Stop();

			shootingStarsView.Disable();
		}

		public void AnimateToNightSky()
		{
			isAnimating = true;
			dayNight = DayNight.Night;

			duration = 2;
			timeElapsed = 0;
			startTopColor = currentTopColor;
			startBottomColor = currentBottomColor;
			startLightColor = currentLightColor;
			endTopColor = nightTopColor;
			endBottomColor = nightBottomColor;
			endLightColor = nightLightColor;

			if (tutorialStateModel.IsFinished && UnityEngine.Random.Range(0, 100) < 0)
				discoView.Play();

			shootingStarsView.Enable();
		}

		public void Rain()
		{
			isAnimating = true;

			duration = 2;
			timeElapsed = 0;
			startTopColor = currentTopColor;
			startBottomColor = currentBottomColor;
			startLightColor = currentLightColor;

			// dayNight is not changed here, so the rain palette depends on the last day or night
			// call, and Update keeps applying that state's one-way star rule.
			if (dayNight == DayNight.Day)
			{
				endTopColor = rainDayTopColor;
				endBottomColor = rainDayBottomColor;
				endLightColor = rainDayLightColor;
			}
			else if (dayNight == DayNight.Night)
			{
				endTopColor = rainNightTopColor;
				endBottomColor = rainNightBottomColor;
				endLightColor = rainNightLightColor;
			}
		}

		public void StopRain()
		{
			isAnimating = true;

			duration = 2;
			timeElapsed = 0;
			startTopColor = currentTopColor;
			startBottomColor = currentBottomColor;
			startLightColor = currentLightColor;

			// Goes back to the plain palette of the current day or night state, starting from
			// whatever colors are current.
			if (dayNight == DayNight.Day)
			{
				endTopColor = dayTopColor;
				endBottomColor = dayBottomColor;
				endLightColor = dayLightColor;
			}
			else if (dayNight == DayNight.Night)
			{
				endTopColor = nightTopColor;
				endBottomColor = nightBottomColor;
				endLightColor = nightLightColor;
			}
		}

		private void Lerp(float t,
			Color fromTopColor, Color fromBottomColor, Color fromLightColor,
			Color targetTopColor, Color targetBottomColor, Color targetLightColor)
		{
			Color tempTopColor = Color.Lerp(fromTopColor, targetTopColor, t);
			Color tempBottomColor = Color.Lerp(fromBottomColor, targetBottomColor, t);
			Color tempLightColor = Color.Lerp(fromLightColor, targetLightColor, t);
			topMaterial.SetColor("_TopColor", tempTopColor);
			topMaterial.SetColor("_BottomColor", tempBottomColor);
			// The bottom renderer gets the sky's bottom color at both ends of its gradient, so it
			// shows one flat color matching the top material's _BottomColor.
			bottomMaterial.SetColor("_TopColor", tempBottomColor);
			bottomMaterial.SetColor("_BottomColor", tempBottomColor);
			// Storing the mixed colors here is what lets the next transition start from the
			// on-screen state.
			currentTopColor = tempTopColor;
			currentBottomColor = tempBottomColor;
			// currentLightColor is updated even when the light is absent, so the next transition
			// still starts from the tracked value.
			if (light != null)
				light.color = tempLightColor;
			currentLightColor = tempLightColor;
		}

		private bool IsDay()
		{
			return dayNight == DayNight.Day;
		}

		private bool IsNight()
		{
			return dayNight == DayNight.Night;
		}
	}
}
