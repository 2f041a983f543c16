/*
 * StartEmitter first stops parentEmitter and its children, so Play starts it afresh even when it
 * was already playing.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class GeyserAnimationEventHandler : GameView {

		public ParticleSystem parentEmitter;

		public void StartEmitter()
		{
			StopEmitter();
			parentEmitter.Play();
		}

		public void StopEmitter()
		{
			if(parentEmitter.isPlaying)
			{
				parentEmitter.Stop(true);
			}
		}
	}
}
