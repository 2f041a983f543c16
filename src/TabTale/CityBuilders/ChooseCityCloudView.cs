/*
 * Drifts a cloud left at speed units per second and wraps it once it is maxDistance left of its
 * start.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class ChooseCityCloudView : GameView 
	{
		public float speed;
		public float maxDistance;
		public float resetDistance;

		float originalX;

		protected override void Awake()
		{
			base.Awake();
			originalX = gameObject.transform.localPosition.x;
		}

		void Update()
		{
			Vector3 pos = gameObject.transform.localPosition;
			pos.x += -speed * Time.deltaTime;

			float max = originalX - maxDistance;
			// E.g. start 0, maxDistance 10, resetDistance 20: at -10 it jumps to 10.
			if (pos.x <= max)
			{
				pos.x = max + resetDistance;
			}
			gameObject.transform.localPosition = pos;
		}
	}
}
