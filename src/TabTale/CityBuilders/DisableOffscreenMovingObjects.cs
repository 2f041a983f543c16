/*
 * Disables the enabled Behaviours under a moving object while its sprite is offscreen, and queues
 * them so they can be re-enabled once it is seen again. This component and the listed view,
 * navigation and animation types are exempt. Awake applies the hidden state immediately when the
 * sprite starts offscreen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class DisableOffscreenMovingObjects : GameView
	{
		#region Private Properties

		private Queue<Behaviour> disabledBehaviours;

		#endregion

		#region Private Methods

		protected override void Awake()
		{
			base.Awake();

			disabledBehaviours = new Queue<Behaviour>();

			if (!isVisible())
				OnBecameInvisible();
		}

		private void OnBecameInvisible()
		{
            Behaviour[] behaviours = GetComponentsInChildren<Behaviour>();
            foreach (Behaviour behaviour in behaviours)
            {
                // This compares exact types, so subclasses of the exempt types are still disabled.
                if (behaviour.GetType() == this.GetType() 
                    || behaviour.GetType() == typeof(SpriteRenderer) 
                    || behaviour.GetType() == typeof(ResidentView)
                    || behaviour.GetType() == typeof(VehicleView)
                    || behaviour.GetType() == typeof(VehicleNavAgent)
                    || behaviour.GetType() == typeof(CityCareResidentAnimationView))
                {
                    continue;
                }
                else
                {
                    if (behaviour.enabled == true)
                    {
                        // Only components that are enabled at this moment are queued, so ones that
                        // were already off stay off when the object becomes visible.
                        disabledBehaviours.Enqueue(behaviour);
                        behaviour.enabled = false;
                    }
                }
            }

		}

		private void OnBecameVisible()
		{
			while (disabledBehaviours.Count > 0)
			{
				Behaviour behaviour = disabledBehaviours.Dequeue();
				if (behaviour != null)
					behaviour.enabled = true;
			}
		}

		private bool isVisible()
		{
			Renderer spriteRenderer = this.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
				return spriteRenderer.isVisible;
				
			return true;
		}

		#endregion
	}
}
