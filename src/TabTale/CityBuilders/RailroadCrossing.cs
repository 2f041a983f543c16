/*
 * Drives a crossing gate's animator. It opens two seconds after registration, and each Close
 * lowers the gate and schedules a reopening five seconds later through a per-frame countdown
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class RailroadCrossing : GameView
	{
		const float durationAfterClose = 5.0f;

		public Animator animator;

		public bool isOpen { get; private set; }

		float timeRemainingBeforeOpen;

        protected override void OnRegister()
        {
            base.OnRegister();
            Invoke("Open", 2);
        }

        IEnumerator GateLoop()
		{
			while(timeRemainingBeforeOpen > 0)
			{
				timeRemainingBeforeOpen -= Time.deltaTime;
				yield return null;
			}

			Open();
		}

		public void Close()
		{
			if(animator != null)
			{
				// This is reset before the isOpen check, so closing an already closed gate extends
				// the countdown instead of starting a second coroutine.
				timeRemainingBeforeOpen = durationAfterClose;

				if(isOpen)
				{
					animator.SetTrigger("close");
					isOpen = false;
				
					StartCoroutine(GateLoop());
				}
			}
		}

		public void Open()
		{
			if(animator != null)
			{
				animator.SetTrigger("open");
				timeRemainingBeforeOpen = 0;
				isOpen = true;
			}
		}
	}
}
