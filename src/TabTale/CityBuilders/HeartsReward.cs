/*
 * Spawns heart icons that fly from this object's screen position to the reward button. Each heart
 * shortens the reward timer by two seconds when it arrives. On registration it finds "Canvas" and
 * "RewardButton" by name and starts a coroutine that adds three hearts 0.2 s apart. Five seconds
 * later the coroutine destroys this GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.mediation.impl;

namespace TabTale.CityBuilders
{
	public class HeartsReward : GameView
	{
		[Inject]
		public RewardTimer rewardTimer { get; set; }

		public GameObject heartObject;

		private RectTransform canvasTransform;

		private GameObject rewardButton;

		protected override void OnRegister () 
		{
			base.OnRegister();

			GameObject canvasGameObject = GameObject.Find("Canvas");
			canvasTransform = canvasGameObject.GetComponent<RectTransform>();
			rewardButton = GameObject.Find("RewardButton");

			StartCoroutine(AddHeartLoop(3));
		}

		IEnumerator AddHeartLoop(int numberOfHearts)
		{
			yield return null;

			for (int i = 0; i < numberOfHearts; i++)
			{
				AddHeart();

				yield return new WaitForSeconds(0.2f);
			}

			// The 1.5 s flights have ended well before this object is destroyed.
			yield return new WaitForSeconds(5f);

			Destroy(gameObject);
		}

		private void AddHeart()
		{
			GameObject heart = Instantiate(heartObject);
			if (heart == null)
				Debug.LogError("heart is null");

			if (canvasTransform == null)
				Debug.LogError("canvasTransform is null");

			// Add under canvas
			heart.transform.parent = canvasTransform.transform;

			// Set heart position to screen position of cube
			RectTransform heartRect = heart.GetComponent<RectTransform>();
			heartRect.localScale = Vector3.one;

			// Get world to viewpoint
			Vector2 viewpointPosition = Camera.main.WorldToViewportPoint(transform.position);

			// Calculate Position
			float WidthScreenPos = (viewpointPosition.x * (canvasTransform.sizeDelta.x)) - (canvasTransform.sizeDelta.x/2);
			float HeightScreenPos = (viewpointPosition.y * (canvasTransform.sizeDelta.y)) - (canvasTransform.sizeDelta.y/2);
			
			// Starts the heart 40 units above the object's projected point.
			Vector2 proportionalPosition = new Vector2(WidthScreenPos, HeightScreenPos + 40);

			heartRect.anchoredPosition = proportionalPosition;

			// Time-scale independent, so the flight and its timer bonus still happen while the
			// game is paused.
			GoTweenConfig config = new GoTweenConfig()
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.setEaseType(GoEaseType.SineIn)
				.position(rewardButton.transform.position)
					// Callback
					.onComplete((agt)=>{

					// Speed up timer by two seconds
					rewardTimer.SpeedUp(2);

					Destroy(heart);
				});

			Go.to(heart.transform, 1.5f, config);
			// Fade color
			Go.to(heart.GetComponentInChildren<UnityEngine.UI.Graphic>(), 1.5f, new GoTweenConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.SineIn).colorProp("color", Color.clear));
		}
	}
}
