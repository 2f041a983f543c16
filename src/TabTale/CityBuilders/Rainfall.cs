/*
 * Controls one rain emitter. Awake stores the particle system's emission rate and zeroes it.
 * StartRainfall ramps the rate back up over 2.1 s while darkening the clouds in proportion.
 * StopRainfall ramps it down, or zeroes it at once, before destroying the object. Each frame the
 * object turns about z toward the main camera.
 */
using System.Collections;
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class Rainfall : GameView
	{
		public ParticleSystem rainParticleSystem;
		float originalEmissionRate = 0.0f; // cached originaly emission

		private SkyBackgroundView skyBackgroundView;
		private CloudSkyView cloudSkyView;

		protected override void Awake()
		{
			base.Awake ();

			originalEmissionRate = rainParticleSystem.emissionRate;
			rainParticleSystem.emissionRate = 0; //turn down rain to start with
			skyBackgroundView = FindObjectOfType<SkyBackgroundView>();
			cloudSkyView = FindObjectOfType<CloudSkyView>();
		}

		void Update ()
		{
			// The Euler angles of the rotation from up to the camera direction are kept with x and
			// y cleared, leaving only a z tilt.
			Vector3 toCamDirection = Camera.main.gameObject.transform.position - gameObject.transform.position;
			Vector3 lookAngle = Quaternion.FromToRotation(Vector3.up, toCamDirection).eulerAngles;
			lookAngle.x = 0;
			lookAngle.y = 0;
			gameObject.transform.eulerAngles = lookAngle;
		}

		protected override void OnRegister()
		{
			base.OnRegister();

		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

		}

		public void StartRainfall()
		{
			StartCoroutine(StartRainfallLerp());
		}

		/// <summary>
		/// An immediate stop skips the ramp: emission, sky rain and cloud darkness all go off and
		/// the object is destroyed in this call.
		/// </summary>
		public void StopRainfall(bool immediately = false)
		{
			if(immediately)
			{
				rainParticleSystem.emissionRate = 0;
				skyBackgroundView.StopRain();
				Darken(0);
				Destroy(gameObject);
			}
			else
			{
				StartCoroutine(StopRainfallLerp());
			}
		}

		IEnumerator StartRainfallLerp()
		{
			skyBackgroundView.Rain();
			const float duration = 2.1f; //power up rainfall over these seconds
			// Distance is measured from the current rate, so a ramp started partway still lasts
			// 2.1 s. For example, an original rate of 210 starting from 0 climbs 100 per second.
			float d = originalEmissionRate - rainParticleSystem.emissionRate; //total distance to travel
			float r = d/duration; //rate per second

			//while emissionRate is growing, do this
			while (rainParticleSystem.emissionRate < originalEmissionRate)
			{
				rainParticleSystem.emissionRate += r * Time.deltaTime;
				// Cloud darkness tracks emission as a fraction from 0 to 1.
				Darken(Mathf.Clamp01(rainParticleSystem.emissionRate / originalEmissionRate));
				yield return null;
			}
			// Sets full darkness after the loop in case the last step overshot.
			Darken(1);
		}

		IEnumerator StopRainfallLerp()
		{
			skyBackgroundView.StopRain();
			const float duration = 2.1f; //power down rainfall over these seconds
			float d = rainParticleSystem.emissionRate; //total distance to travel
			float r = d/duration; //rate per second
			// A zero rate would give a zero step and never leave the loop, so 1 per second is used
			// instead.
			if(r <= 0){ r = 1; }

			//while emissionRate is decaying, do this
			while (rainParticleSystem.emissionRate >= 0)
			{
				rainParticleSystem.emissionRate -= r * Time.deltaTime;
				Darken(Mathf.Clamp01(rainParticleSystem.emissionRate / originalEmissionRate));
				yield return null;
			}
			Darken(0);
			Destroy(gameObject);
		}

		void Darken(float t)
		{
			DarkenClouds(t);
		}

		void DarkenClouds(float t)
		{
			cloudSkyView.DarkenClouds(t);
			cloudSkyView.FadeRainClouds(t);
		}

	}
}
