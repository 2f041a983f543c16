/*
 * Moves one shooting star in a straight line from its spawn point to a target, accelerating with t
 * squared, while its star child spins and shrinks over the same duration. Fall sets up the path
 * and starts the motion, and Update advances it each frame.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class ShootingStarView : GameView
	{
		public GameObject star;
		public GameObject particles;

		// Animation Part
		bool isAnimating = false;
		
		float duration;
		float timeElapsed;
		
		private Vector3 startPosition;
		private Vector3 targetPosition;
		
		void Update()
		{
			if (isAnimating)
			{
				// Fall starts timeElapsed at minus the delay, so t clamps to 0 and the star holds
				// still until the delay passes. With duration 3.4, at 1.7 s t is 0.5 and y is
				// 0.25, a quarter of the way.
				timeElapsed += Time.deltaTime;
				
				// t = 0..1
				float t = Mathf.Clamp01(timeElapsed / duration);
				
				// Gravity Falloff
				float y = 1f * t * t;
				
				Vector3 pos;
				pos.x = Mathf.Lerp(startPosition.x, targetPosition.x, y);
				pos.y = Mathf.Lerp(startPosition.y, targetPosition.y, y);
				pos.z = Mathf.Lerp(startPosition.z, targetPosition.z, y);
				
				gameObject.transform.localPosition = pos;

				if (t >= 1f)
				{
					isAnimating = false;
					// After arriving, the object stays 5 seconds before it is destroyed.
					Destroy(gameObject, 5f);
				}
			}
		}

		public void Fall(float delay)
		{
			// Falling Configuration
			isAnimating = true;
			
			duration = UnityEngine.Random.Range(3.2f, 3.6f);
			timeElapsed = -delay;
			
			startPosition = gameObject.transform.localPosition;
			
			float rotation = - UnityEngine.Random.Range(360f, 400f);
			float starAngle = UnityEngine.Random.Range(65f, 85f);
			
			// Stars spawned right of the origin get the mirrored angle and spin direction.
			if (startPosition.x > 0)
			{
				starAngle = starAngle * -1;
				rotation = rotation * -1;
			}
			
			// It first appears at random angles
			gameObject.transform.localEulerAngles = new Vector3(0, 0, starAngle);
			
			// Then finds its target position: where the angle emerges with its direction
			targetPosition = -gameObject.transform.up.normalized * 2.5f;


			// Rotate and Scale Configuration
			GoTweenConfig config = new GoTweenConfig()
				.setEaseType(GoEaseType.QuadIn)
				.localRotation(new Vector3(0, 0, rotation), true)
				.scale(new Vector3(0.04f, 0.04f, 0.04f));
			// This tween starts at once and runs for the full duration, ignoring the delay that
			// holds back the movement in Update.
			Go.to(star.transform, duration, config);

		}
	}
}
