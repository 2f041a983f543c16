using strange.extensions.context.impl;
using UnityEngine;

namespace TabTale
{
	// The persistent root of the game: it carries the context view (and so the context) and the back-button service.
	public class StrangeRoot : ContextView
	{
		public GameObject GameRoot
		{
			get { return gameObject; }
		}

		protected virtual void Awake()
		{
			gameObject.AddComponent<TabTale.CityBuilders.BackButtonService>();
			new CityBuildersContext(this);
		}
	}
}
