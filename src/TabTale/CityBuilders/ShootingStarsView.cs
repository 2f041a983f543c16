/*
 * Spawns bursts of shooting stars under origin at random intervals while enabled. Each burst
 * schedules the next one 4–15 s later through Invoke, so the chain runs until Disable cancels it.
 * Awake starts it disabled.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class ShootingStarsView : GameView
	{
		const float minSeconds = 4.0f;
		const float maxSeconds = 15.0f;
		public Transform origin;

		protected override void Awake()
		{
			base.Awake();

			Disable ();
		}

		private void CreateShootingStar()
		{
			Invoke("_CreateShootingStar", Random.Range(minSeconds, maxSeconds));
		}
		
		private void _CreateShootingStar()
		{
			// Each burst creates 1–3 stars at x between -1.6 and 1.6, each delayed by up to 0.3 s.
			int count = UnityEngine.Random.Range (1, 4);
			for (int i = 0; i < count; i++) {
				var star = Instantiate(Resources.Load<GameObject>("Prefabs/Stars/ShootingStar"));
				star.transform.parent = origin;
				star.transform.localPosition = new Vector3(Random.Range(-1.6f, 1.6f), 0, 0);
				star.transform.localScale = Vector3.one;
				
				var controller = star.GetComponent<ShootingStarView>();
				controller.Fall(Random.Range(0, 0.3f));
			}


			CreateShootingStar();
		}


		// Helper Functions
		public void Enable(){
			CreateShootingStar ();
		}
		
		public void Disable(){
			CancelInvoke ("_CreateShootingStar");
		}
	}
}
