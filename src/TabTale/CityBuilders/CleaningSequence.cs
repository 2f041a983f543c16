/*
 * Activates the objects in animatedHumans one at a time in list order, showing each for one second
 * and hiding it before the next appears.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace TabTale.CityBuilders
{
	public class CleaningSequence : GameView
	{
		public List<GameObject> animatedHumans;

		public void StartAnimation()
		{
			StartCoroutine(StartAnimationCoroutine());
		}

		IEnumerator StartAnimationCoroutine()
		{
			foreach(GameObject human in animatedHumans)
			{
				human.SetActive(true);
				yield return new WaitForSeconds(1f);
				human.SetActive(false);
			}
		}
	}
}
