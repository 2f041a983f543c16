using strange.extensions.mediation.impl;

namespace TabTale
{
	// Base of the game's views: injected by the context in Awake, then registered; unregistered on destroy.
	public class GameView : View
	{
		protected override void Awake()
		{
			base.Awake();
			if (registeredWithContext)
				OnRegister();
		}

		protected override void OnDestroy()
		{
			if (registeredWithContext)
				OnUnRegister();
			base.OnDestroy();
		}

		protected virtual void OnRegister()
		{
		}

		protected virtual void OnUnRegister()
		{
		}
	}
}
