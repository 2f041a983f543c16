/*
 * Sets isOn on the nearest BuildingView on this object or its parents, but only when that
 * building's recipe has hasSwitch set.
 */
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class BuildingSwitch : MonoBehaviour
	{
		public BuildingSwitch() : base()
		{
		}

		public void SwitchOn()
		{
			SetSwitchStage(true);
		}

		public void SwitchOff()
		{
			SetSwitchStage(false);
		}

		void SetSwitchStage(bool on)
		{
			BuildingView bv = gameObject.GetComponentInParent<BuildingView>();
			if(bv!=null && bv.recipe.hasSwitch)
			{
				bv.isOn = on;
			}
		}
	}
}
