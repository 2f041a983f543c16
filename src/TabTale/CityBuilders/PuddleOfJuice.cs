/*
 * Plays an occasional wave on a puddle. After a random wait around loopDuration, a roll against
 * chanceOfWave decides whether to spawn the wave prefab. A spawned wave is parented and aligned to
 * the puddle and destroyed when its ToggleTexture reports the animation complete.
 */
using UnityEngine;
using System;
using System.Collections;

namespace TabTale.CityBuilders
{
	public class PuddleOfJuice : GameView 
	{	
		public GameObject waterWavePrefab;

		public int loopDuration = 10;
		public float chanceOfWave = 0.2f;

		private GameObject waterWave;

		protected override void OnEnable()
		{
			StartCoroutine(WaterWaveLoop());
		}

		private IEnumerator WaterWaveLoop()
		{
			while (true)
			{
				// The int overload excludes its maximum, so the default 10 gives a wait of 8, 9,
				// 10 or 11 s.
				float randomDuration = UnityEngine.Random.Range(loopDuration - 2, loopDuration + 2);

				// Needed only when loopDuration is below 2; for example, 1 can give −1.
				if (randomDuration < 0)
					randomDuration = 0;

				yield return new WaitForSeconds(randomDuration);

				if (UnityEngine.Random.Range(0f, 1f) < chanceOfWave)
				{
					waterWave = Instantiate(waterWavePrefab);
					waterWave.transform.parent = transform;
					waterWave.transform.localScale = Vector3.one;
					waterWave.transform.localPosition = Vector3.zero;
					waterWave.transform.up = transform.up;

					// The handler destroys the wave held in waterWave.
					waterWave.GetComponentInChildren<ToggleTexture>().onAnimationComplete += HandleOnAnimationComplete;
				}
			}
		}

		void HandleOnAnimationComplete ()
		{
			Destroy(waterWave);
		}
	}
}
