/*
 * Runs a barrier on the parent building. A looping coroutine keeps the switch on until a vehicle
 * bound for or coming from that building is waiting. It then waits two seconds and switches off.
 * It turns back on only after five seconds have passed and then 0.4 seconds have run with no
 * waiting vehicle. Start requires a BuildingSwitch and an Animation with a "TollBooth" clip on the
 * same object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{

	public class Roadblock : GameView
	{
		BuildingView building;
		BuildingSwitch buildingSwitch;
		Animation anim;

		protected override void Start()
		{
            base.Start();
            building = GetComponentInParent<BuildingView>();
			buildingSwitch = GetComponent<BuildingSwitch>();
			anim = GetComponent<Animation>();
			buildingSwitch.SwitchOn();
			StartCoroutine(BarrierLoop());
		}

		void On()
		{
			buildingSwitch.CancelInvoke("SwitchOff");
			buildingSwitch.SwitchOn();

			// Plays the clip backwards from its end to reverse Off's motion. Sample applies the
			// starting pose at once.
			anim["TollBooth"].normalizedTime = 1f;
			anim["TollBooth"].normalizedSpeed = -1f;
			anim.Sample();
			anim.Play("TollBooth");
		}

		void Off()
		{
			buildingSwitch.CancelInvoke("SwitchOff");
			// Switching off lags 0.3 s behind the animation. On cancels this pending call, so a
			// quick switch back on is not undone.
			buildingSwitch.Invoke("SwitchOff", 0.3f);

			anim["TollBooth"].normalizedTime = 0f;
			anim["TollBooth"].normalizedSpeed = 1f;
			anim.Sample();
			anim.Play("TollBooth");
		}

		const float TIME_TO_STANDBY = 5;
		const float TIME_TO_PASS = 2;
		const float TIME_TO_RESET = 0.4f;

		IEnumerator BarrierLoop()
		{
			while(true)
			{
				On();

				while(!AreAnyVehiclesWaitingForRoadblock())
					yield return null;

				yield return new WaitForSeconds(TIME_TO_PASS);

				Off();

				yield return new WaitForSeconds(TIME_TO_STANDBY);

				float elapsed = 0;

				// Any waiting vehicle resets the timer, so the loop exits only after 0.4
				// continuous seconds with none waiting.
				while(true)
				{
					if(AreAnyVehiclesWaitingForRoadblock())
						elapsed = 0;
					else
						elapsed += Time.deltaTime;

					if(elapsed >= TIME_TO_RESET)
						break;

					yield return null;
				}
			}
		}

		bool AreAnyVehiclesWaitingForRoadblock()
		{
			for(int i = 0; i < VehicleView.allVehicles.Count; i++)
			{
				VehicleView vehicle = VehicleView.allVehicles[i];
				
				GroundDirection dir = GroundDirection.RIGHT;
				// If the tile right of the target is the previous target, the vehicle moves
				// leftwards, and its previous tile is checked instead of its target.
				if(Ground.Instance.GetAdjacentTileFromDirection(GroundDirection.RIGHT, vehicle.GetTargetTile()) == vehicle.GetPreviousTargetTile())
					dir = GroundDirection.LEFT;
				
				TileView relevantTile = vehicle.GetTargetTile();
				if(dir == GroundDirection.LEFT)
					relevantTile = vehicle.GetPreviousTargetTile();
				
				if(relevantTile.building == building)
					return true;
			}
			
			return false;
		}
	}
}
