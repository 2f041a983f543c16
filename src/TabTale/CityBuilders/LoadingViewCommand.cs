/*
 * A Strange command that loads the loading-view prefab from Resources and instantiates it, and
 * does nothing if the prefab is missing.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using strange.extensions.command.impl;

namespace TabTale.CityBuilders
{
	public class LoadingViewCommand : Command
	{
		public override void Execute()
		{			
			GameObject loadingViewPrefab = Resources.Load("Prefabs/UI/LoadingView") as GameObject;
			
			if (loadingViewPrefab == null)
				return;
			
			GameObject.Instantiate(loadingViewPrefab);
		}
	}
}
