/*
 * SetupForForest moves and turns the container to a fixed local pose, and does nothing when no
 * container is assigned.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class TrimmingTree : GameView
	{
		public GameObject container;

		public TrimmingTree() : base()
		{
		}

		public void SetupForForest()
		{
			if (container != null)
			{
				container.transform.localPosition = new Vector3(0.07f, 0, -0.2f);
				container.transform.localEulerAngles = new Vector3(0, 114f, 0);
			}
		}
	}
}
