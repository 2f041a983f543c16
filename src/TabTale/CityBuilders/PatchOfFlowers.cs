/*
 * On Awake, activates one randomly chosen flower from the list and deactivates all the others.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class PatchOfFlowers : GameView
	{
		public List<Transform> flowers;
        protected override void Awake()
        {
            base.Awake();
            ShowRandomFlower();
        }
		void ShowRandomFlower()
		{
			// Integer Random.Range excludes the max, so the index falls in 0..Count-1.
			int randomFlowerIndex = UnityEngine.Random.Range(0, flowers.Count);
			
			for(int i = 0; i < flowers.Count; i++)
			{
                flowers[i].gameObject.SetActive(randomFlowerIndex == i);
			}
		}
	}
}
