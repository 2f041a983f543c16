/*
 * Spawns and drives vehicles that wander from tile to tile over the ground, choosing a random
 * permitted neighbour whenever one arrives. CreateVehicle picks a prefab, registers the instance
 * in the shared static list and sets its starting tile and direction; Start then places it on that
 * tile and calls SetRandomDestination. That method filters neighbours, builds a waypoint queue for
 * the nav agent and a parallel turn queue, and starts the first turn coroutine. Later turns are
 * dequeued as the agent reports waypoints, and reaching the target starts the cycle again.
 * AnimateTurnRoutine controls the agent while turning, waiting at crossings and tweening over
 * bridges.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#pragma warning disable 0162

namespace TabTale.CityBuilders
{
	public class VehicleView : GameView
	{
		/// <summary>
		/// Lazily created registry shared by every vehicle; CreateVehicle adds to it,
		/// DestroyVehicle and OnDestroy remove from it, and SetRandomDestination scans it to avoid
		/// other vehicles at crossings. A second Remove of the same vehicle finds nothing and
		/// changes nothing.
		/// </summary>
		public static List<VehicleView> allVehicles { get { if (_allVehicles == null) { _allVehicles = new List<VehicleView>(); } return _allVehicles; } }
		private static List<VehicleView> _allVehicles = null;
		private const string vehiclePrefabBasePath = "Prefabs/Vehicles/";
		private const string ambulancePrefabName = "VehicleAmbulance";
		private const string busPrefabName = "VehicleBus";
		private const string policeCarPrefabName = "VehiclePoliceCar";

		/// <summary>
		/// Random.Range with int bounds excludes the upper bound, so every index from zero to Count
		/// minus one can be picked.
		/// </summary>
		private static readonly IList<string> carPrefabNames = new ReadOnlyCollection<string> (new List<string> () { "VehicleCandyTruck", "VehicleCandyTruck_Blue", "VehicleCandyTruck_Green", "VehicleCandyTruck_Orange", "VehicleCandyTruck_Purple", "VehicleCandyTruck_Yellow" });
		private static readonly IList<string> boatPrefabNames = new ReadOnlyCollection<string> (new List<string> () { "VehicleBoat" });
		private static readonly IList<string> trainPrefabNames = new ReadOnlyCollection<string> (new List<string> () { "VehicleTrain" });

		private Ground groundScript;
		private VehicleNavAgent navAgent;
		[SerializeField]
		private Transform rootTrans;
		private Vector3 originalRootTransLocalPosition;
		private Vector3 originalRootTransLocalEulerAngles;

		private enum TurnType { UNKNOWN, STRAIGHT, LEFT, RIGHT, REVERSE }
		/// <summary>
		/// Turn kinds matching the waypoints handed to the nav agent: SetRandomDestination dequeues
		/// the first at once, and HandleWaypointReached dequeues one per waypoint reached.
		/// </summary>
		private Queue<TurnType> turnQueue = new Queue<TurnType> ();

		private VehicleType type;

		/// <summary>
		/// Assigning targetTile moves the old value into previousTargetTile, so once a new
		/// destination is chosen the previous tile is the one the vehicle is leaving; it stays null
		/// until a second assignment.
		/// </summary>
		private TileView previousTargetTile;
		private TileView _targetTile;
		private TileView targetTile {
			get { return _targetTile; }
			set {
				previousTargetTile = _targetTile;
				_targetTile = value;
			}
		}
		/// <summary>
		/// Same shift as targetTile: previousTargetDir and targetDir together give the turn
		/// computed by GetTurnTypeForDirections.
		/// </summary>
		private GroundDirection previousTargetDir;
		private GroundDirection _targetDir;
		private GroundDirection targetDir {
			get { return _targetDir; }
			set {
				previousTargetDir = _targetDir;
				_targetDir = value;
			}
		}

		private bool isTurning;
		/// <summary>
		/// True only while the bridge tween runs; LateUpdate skips reorientation, and a later
		/// bridge crossing waits on it.
		/// </summary>
		private bool isGoingOverBridge;

		protected override void Awake ()
		{
			base.Awake ();

			groundScript = Ground.Instance;
			navAgent = GetComponent<VehicleNavAgent> ();

			// Cached so the bridge animation can reset the root to its rest pose before and after
			// tweening it.
			originalRootTransLocalPosition = rootTrans.localPosition;
			originalRootTransLocalEulerAngles = rootTrans.localEulerAngles;
		}

		protected override void Start ()
		{
			base.Start ();

			// Subtracting the z component leaves the tile's offset from the world z axis, so the
			// vehicle's up points radially outward from that axis; targetTile must already be set,
			// which CreateVehicle does right after instantiating.
			Vector3 tileNormal = targetTile.transform.position - new Vector3(0f, 0f, targetTile.transform.position.z);
			this.transform.up = tileNormal;

			// worldPositionStays is true, so the world orientation set above survives reparenting.
			this.transform.SetParent (groundScript.transform, true);
			this.transform.position = targetTile.transform.position;

			OrientVehicle ();

			SetRandomDestination ();
		}

		/// <summary>
		/// Covers destruction by any path, not only through DestroyVehicle.
		/// </summary>
		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			allVehicles.Remove (this);
		}

		/// <summary>
		/// navAgent is fetched in Awake, which Unity runs before OnEnable, so the agent exists when
		/// the handlers are subscribed; OnDisable removes the same handlers.
		/// </summary>
		private void OnEnable ()
		{
			navAgent.onTargetReached += HandleTargetReached;
			navAgent.onWaypointReached += HandleWaypointReached;
		}

		private void OnDisable ()
		{
			navAgent.onTargetReached -= HandleTargetReached;
			navAgent.onWaypointReached -= HandleWaypointReached;
		}

		private void LateUpdate ()
		{
			// update orientation of vehicle
			if (!navAgent.enabled) {
				// The agent is disabled while a turn animation moves the vehicle, so reorienting
				// here would fight RotateAround.
				return;
			}
			if (isTurning) {
				return;
			}
			if (turnQueue.Count > 0) {
				// A pending LEFT or REVERSE means a car is still heading to the pivot waypoint;
				// OrientVehicle would face it along the new targetDir before the turn has run.
				if (turnQueue.Peek () == TurnType.LEFT || turnQueue.Peek () == TurnType.REVERSE) {
					return;
				}
			}
			if (isGoingOverBridge) {
				return;
			}
			OrientVehicle ();
		}

		/// <summary>
		/// Arrival at the target tile starts the next leg at once.
		/// </summary>
		private void HandleTargetReached ()
		{
			SetRandomDestination ();
		}

		/// <summary>
		/// Each waypoint reached consumes one queued turn; for example, a car turning left first
		/// reaches the pivot waypoint, which dequeues LEFT and starts its rotation.
		/// </summary>
		private void HandleWaypointReached ()
		{
			if (turnQueue.Count > 0) {
				StartCoroutine (AnimateTurnRoutine (turnQueue.Dequeue ()));
			}
		}

		/// <summary>
		/// Chooses a random prefab for the type; for cars, the first neighbour of the building's
		/// tile, in GetAdjacentTiles order, whose recipe id is 045, 032 or 047 selects the
		/// ambulance, bus or police car prefab name instead. The new vehicle starts on the
		/// building's tile with targetDir DOWN, and Start reads these values, so they must be set
		/// before then.
		/// </summary>
		public static void CreateVehicle (VehicleType vt, BuildingView bv)
		{
			int prefabIndex = 0;
			string vehiclePrefabName = string.Empty;
			if (vt == VehicleType.TRAIN) {
				prefabIndex = UnityEngine.Random.Range (0, trainPrefabNames.Count);
				vehiclePrefabName = trainPrefabNames [prefabIndex];
			} else if (vt == VehicleType.BOAT) {
				prefabIndex = UnityEngine.Random.Range (0, boatPrefabNames.Count);
				vehiclePrefabName = boatPrefabNames [prefabIndex];
			} else if (vt == VehicleType.CAR) {
				prefabIndex = UnityEngine.Random.Range (0, carPrefabNames.Count);
				vehiclePrefabName = carPrefabNames [prefabIndex];

				List<TileView> neighborTiles;
				List<GroundDirection> neighborDirections;
				Ground.Instance.GetAdjacentTiles (out neighborTiles, out neighborDirections, bv.parentTile);

				for (int i = 0; i < neighborTiles.Count; ++i) {
					TileView tileView = neighborTiles [i];

					if (tileView.building == null) {
						continue;
					}
					if (tileView.building.recipe == null) {
						continue;
					}
					if (tileView.building.recipe.id == "045") {
						vehiclePrefabName = ambulancePrefabName;
						break;
					} else if (tileView.building.recipe.id == "032") {
						vehiclePrefabName = busPrefabName;
						break;
					} else if (tileView.building.recipe.id == "047") {
						vehiclePrefabName = policeCarPrefabName;
						break;
					}
				}
			}

			string vehiclePrefabPath = vehiclePrefabBasePath + vehiclePrefabName;

			GameObject vehiclePrefab = Resources.Load (vehiclePrefabPath) as GameObject;
			GameObject vehicleInstance = GameObject.Instantiate (vehiclePrefab);

			VehicleView vehicle = vehicleInstance.GetComponent<VehicleView> ();
			VehicleView.allVehicles.Add (vehicle);

			vehicle.type = vt;
			vehicle.targetTile = bv.parentTile;
			vehicle.targetDir = GroundDirection.DOWN;

			// set vehicle scale uniformly based on tile scale
			vehicleInstance.transform.localScale = Ground.Instance.Scale;
		}

		/// <summary>
		/// Removal from the registry happens immediately, while Object.Destroy takes effect at the
		/// end of the frame; OnDestroy's own Remove then finds nothing.
		/// </summary>
		public static void DestroyVehicle (VehicleView vehicle)
		{		
			allVehicles.Remove (vehicle);
			GameObject.Destroy (vehicle.gameObject);
		}

		/// <summary>
		/// Narrows the current tile's neighbours to those this vehicle may enter, picks one at
		/// random and turns the move into waypoints and turns. neighborTiles and neighborDirections
		/// are parallel lists, so every removal is applied to both at the same index, and with
		/// nothing left the vehicle is destroyed.
		/// </summary>
		private void SetRandomDestination ()
		{
			List<TileView> neighborTiles;
			List<GroundDirection> neighborDirections;
			groundScript.GetAdjacentTiles (out neighborTiles, out neighborDirections, targetTile);

			// purge unwanted neighbor tiles
			// iterate backwards so that we can remove "in place"
			for (int i = neighborTiles.Count - 1; i >= 0; --i) {
				TileView tile = neighborTiles [i];

				// remove non-travelable neighbor tiles
				if (tile.building == null || tile.building.recipe == null || !Recipe.CanBeTraveledByType (tile.building.recipe, type)) {
					neighborTiles.RemoveAt (i);
					neighborDirections.RemoveAt (i);
					continue;
				}

				// handle railroad crossings slightly differently
				if (tile.building != null && tile.building.recipe != null && tile.building.recipe.id == "030" && tile.building.isOn) {
					GroundDirection neighborDirection = neighborDirections [i];

					// we know that the neighbor tile is a railroad crossing so now we need to
					// look through all current vehicles to determine if any other vehicle is
					// about to traverse the railroad crossing
					// if so then we need to compare the current neighborDirection with the direction 
					// that the other vehicle is *coming from*
					// if the "coming from" direction is different than the neighborDirection then
					// the two vehicles will collide
					for (int j = 0; j < allVehicles.Count; ++j) {
						VehicleView vehicle = allVehicles [j];
						if (vehicle.targetTile == tile) {
							// get the opposite relative direction to the vehicle's targetDir
							GroundDirection oppositeRelativeDirection = GroundDirection.LEFT;
							// This yields RIGHT when the other vehicle's previous tile is the
							// crossing's LEFT neighbour, otherwise LEFT; for example, if that
							// vehicle came from the left, this one drops the crossing when it
							// would enter it heading RIGHT.
							if (groundScript.GetAdjacentTileFromDirection (GroundDirection.LEFT, vehicle.targetTile) == vehicle.previousTargetTile) {
								oppositeRelativeDirection = GroundDirection.RIGHT;
							}

							// A vehicle with no previous tile blocks the crossing from every side;
							// break stops the scan because index i has already been removed.
							if (vehicle.previousTargetTile == null || oppositeRelativeDirection == neighborDirection) {
								neighborTiles.RemoveAt (i);
								neighborDirections.RemoveAt (i);
								break;
							}
						}
					}
				}
			}

			// handle cars and trains tracking tile connections
			if (type == VehicleType.CAR || type == VehicleType.TRAIN) {
				// only proceed if we can get a proper building recipe
				if (targetTile.building != null) {
					// Cars and trains may only leave by tiles the current building reports as
					// connected; if the current tile has no building, this filter is skipped.
					List<TileView> buildingConnectedTilesPtr = targetTile.building.GetConnectedNeighborTiles ();
					for (int i = neighborTiles.Count - 1; i >= 0; --i) {
						if (!buildingConnectedTilesPtr.Contains (neighborTiles [i])) {
							neighborTiles.RemoveAt (i);
							neighborDirections.RemoveAt (i);
						}
					}
				}
			}

			// prevent ping-ponging in case other options are available
			if (neighborTiles.Count > 1 && neighborTiles.Contains (previousTargetTile)) {
				// Only cars and trains drop the tile they came from, and only while another option
				// remains, so at a dead end they can still turn back; boats keep it as a choice.
				if (type == VehicleType.CAR || type == VehicleType.TRAIN) {
					int previousTargetTileIndex = neighborTiles.IndexOf (previousTargetTile);
					neighborTiles.RemoveAt (previousTargetTileIndex);
					neighborDirections.RemoveAt (previousTargetTileIndex);
				}
			}

			// With no neighbour left, the vehicle removes itself instead of stopping in place.
			if (neighborTiles.Count == 0) {
				DestroyVehicle (this);
			} else {
				int randomIndex = UnityEngine.Random.Range (0, neighborTiles.Count);
				// These assignments shift the current tile and direction into the previous fields,
				// which GetWaypointQueue and the turn routine read as the tile being left.
				targetTile = neighborTiles [randomIndex];
				targetDir = neighborDirections [randomIndex];

				Queue<Vector3> waypointQueue = GetWaypointQueue ();
				navAgent.targetVecQueue = waypointQueue;
				// The first queued turn runs at once; for a right turn, or a train's or boat's
				// left turn, it is the only one and rotates at the current tile.
				StartCoroutine (AnimateTurnRoutine (turnQueue.Dequeue ()));
			}
		}

		/// <summary>
		/// Builds one or two waypoints ending at the target tile's centre and queues one turn per
		/// waypoint. A car turning LEFT, or any REVERSE, gets [pivot point, target] with turns
		/// [UNKNOWN, turn]; STRAIGHT gets [edge point, target] with [STRAIGHT, STRAIGHT]; RIGHT, or
		/// LEFT for other types, gets [target] with [turn].
		/// </summary>
		private Queue<Vector3> GetWaypointQueue ()
		{
			Queue<Vector3> waypointQueue = new Queue<Vector3> ();

			TurnType turnType = GetTurnTypeForDirections (previousTargetDir, targetDir);
			if ((turnType == TurnType.LEFT &&
				type == VehicleType.CAR) ||
				turnType == TurnType.REVERSE) {
				// set waypoint to be the turn pivot point
				Quaternion prevRotation = rootTrans.localRotation;
				// Zeroing the root's rotation for the matrix read keeps the offset independent of
				// any current tilt; MultiplyVector ignores translation, so outVec is the root's
				// local z offset negated and turned into world space, then added to the centre of
				// the tile being left.
				rootTrans.localRotation = Quaternion.identity;
				Matrix4x4 m = rootTrans.localToWorldMatrix;
				Vector3 outVec = m.MultiplyVector (new Vector3 (0f, 0f, -rootTrans.localPosition.z));
				rootTrans.localRotation = prevRotation;
				waypointQueue.Enqueue (previousTargetTile.transform.position + outVec);
				turnQueue.Enqueue (TurnType.UNKNOWN);
			} else if (turnType == TurnType.STRAIGHT) {
				// set waypoint to be a road edge location that needs to be crossed
				int fourIndicesIndex = 0;
				// Picks a corner of the target tile from fourIndices: index 0 for RIGHT and DOWN,
				// 1 for LEFT, 2 for UP.
				if (targetDir == GroundDirection.RIGHT) {
					fourIndicesIndex = 0;
				} else if (targetDir == GroundDirection.LEFT) {
					fourIndicesIndex = 1;
				} else if (targetDir == GroundDirection.DOWN) {
					fourIndicesIndex = 0;
				} else if (targetDir == GroundDirection.UP) {
					fourIndicesIndex = 2;
				}
				Vector3 p = groundScript.GetCurrentVertexForIndex (targetTile.fourIndices [fourIndicesIndex]);
				// Keeping the vehicle's own z for horizontal moves, or its x and y for vertical
				// ones, places the point on the vehicle's current line of travel at that tile
				// edge.
				if (targetDir == GroundDirection.LEFT || targetDir == GroundDirection.RIGHT) {
					p.z = this.transform.position.z;
				} else {
					p.y = this.transform.position.y;
					p.x = this.transform.position.x;
				}
				waypointQueue.Enqueue (p);
				turnQueue.Enqueue (turnType);
			}

			waypointQueue.Enqueue (targetTile.transform.position);
			turnQueue.Enqueue (turnType);

			return waypointQueue;
		}

		/// <summary>
		/// Runs one queued turn: UNKNOWN ends at once and leaves the agent running, while other
		/// turns take the agent off, rotate around the pivot, wait where crossings require it, turn
		/// the agent back on and may run the bridge animation. STRAIGHT has zero duration, so it
		/// skips rotation and only waits.
		/// </summary>
		private IEnumerator AnimateTurnRoutine (TurnType turn)
		{
			if (turn == TurnType.UNKNOWN) {
				yield break;
			}
			// disable nav agent movement during animation
			navAgent.enabled = false;

			isTurning = false;

			Vector3 pivotVec = GetPivotPointForDirections (previousTargetDir, targetDir, previousTargetTile);
			// The rotation axis is the radial normal of the tile being left, computed as in Start.
			Vector3 previousTargetTileNormal = previousTargetTile.transform.position - new Vector3 (0f, 0f, previousTargetTile.transform.position.z);


			float elapsedTime = 0f;
			float animDuration = 0f;
			float rotationTotal = 0f;
			// REVERSE turns -180 degrees over 3 s, RIGHT 90 over 1.5 s and LEFT -90 over 1.5 s,
			// which is 60 degrees per second in each case.
			if (turn == TurnType.REVERSE) {
				animDuration = 3f;
				rotationTotal = -180f;
			} else if (turn == TurnType.RIGHT) {
				animDuration = 1.5f;
				rotationTotal = 90f;
			} else if (turn == TurnType.LEFT) {
				animDuration = 1.5f;
				rotationTotal = -90f;
			}

			// LEFT when the tile being left lies to the RIGHT of the target, so the vehicle is
			// moving leftward; every other case counts as RIGHT.
			GroundDirection vehicleDirection = GroundDirection.RIGHT;
			if (groundScript.GetAdjacentTileFromDirection (GroundDirection.RIGHT, targetTile) == previousTargetTile) {
				vehicleDirection = GroundDirection.LEFT;
			}

			// A rightward vehicle about to turn right onto a 030 tile waits until that building's
			// isOn flag clears before rotating.
			if (turn == TurnType.RIGHT &&
				vehicleDirection == GroundDirection.RIGHT &&
				targetTile.building != null &&
				targetTile.building.recipe != null &&
				targetTile.building.recipe.id == "030") {
				while (targetTile != null && (targetTile.building != null && targetTile.building.isOn)) {
					yield return null;
				}
			}

			while (elapsedTime < animDuration) {
				float deltaTime = Time.deltaTime;
				elapsedTime += Time.deltaTime;

				// Clamps the last step so the summed angle equals rotationTotal; for example,
				// RIGHT at elapsed 1.48 with a 0.05 s frame reaches 1.53, so only 0.02 s, or 1.2
				// degrees, is applied.
				if (elapsedTime >= animDuration) {
					deltaTime = Mathf.Clamp (deltaTime - (elapsedTime - animDuration), 0f, float.PositiveInfinity);
				}

				transform.RotateAround (pivotVec,
					previousTargetTileNormal,
					(rotationTotal / animDuration) * deltaTime);

				yield return null;
			}
			isTurning = false;
			// Snaps to the exact heading for the new targetDir, removing any rounding left by the
			// incremental rotation.
			OrientVehicle ();

			// The tile checked for a blocking crossing depends on travel direction: the target
			// when moving right, the tile being left when moving left.
			TileView roadblockTile = targetTile;
			if (vehicleDirection == GroundDirection.LEFT) {
				roadblockTile = previousTargetTile;
			}

			if (turn == TurnType.STRAIGHT) {
				float railroadWaitPositionTolerance = 0.18f;
				if (vehicleDirection == GroundDirection.LEFT) {
					railroadWaitPositionTolerance = 0.30f;
				}

				// wait for railroad to move to place first, otherwise we may overlap train car with railroad rails
				if (roadblockTile != null &&
					roadblockTile.building != null &&
					roadblockTile.building.recipe.id == "030") {
					// The agent drives on until it is within the tolerance of its current waypoint
					// with at most one waypoint left, then stops; child animators freeze while
					// isOn holds and resume afterwards.
					navAgent.enabled = true;
					while (roadblockTile != null && (roadblockTile.building != null && roadblockTile.building.recipe.id == "030" && (navAgent.GetDistanceFromTarget () > railroadWaitPositionTolerance || navAgent.targetVecQueue != null && navAgent.targetVecQueue.Count > 1))) {
						yield return null;
					}
					navAgent.enabled = false;

					PauseChildAnimators (true);

					while (roadblockTile != null && ((roadblockTile.building != null && roadblockTile.building.isOn))) {
						yield return null;
					}

					PauseChildAnimators (false);
				}
			} else if (turn == TurnType.REVERSE) {
				// wait for railroad to be open before making a U-turn
				while (roadblockTile != null && (roadblockTile.building != null && roadblockTile.building.isOn)) {
					yield return null;
				}
			} else if (turn == TurnType.LEFT && vehicleDirection == GroundDirection.RIGHT) {
				// wait for railroad to be open before making a left turn
				while (roadblockTile != null && (roadblockTile.building != null && roadblockTile.building.isOn)) {
					yield return null;
				}
			}

			// re-enabled nav agent after turn is finished
			navAgent.enabled = true;

			// special handling for traveling over/under bridges
			if (targetTile.building != null && targetTile.building.recipe != null) {
				if (targetTile.building.recipe.id == "021" || targetTile.building.recipe.id == "022") {
					// check if targetTile is a turn or alignment road/bridge
					bool connectedLeft = false;
					bool connectedRight = false;
					bool connectedTop = false;
					bool connectedBottom = false;
					targetTile.building.GetBuildingConnections (out connectedLeft, out connectedRight, out connectedTop, out connectedBottom);

					// True when the tile connects both vertically and horizontally, as a turn
					// does; only tiles without that combination run the rise-and-tilt animation.
					bool hasMultipleConnections = ((connectedTop && (connectedLeft || connectedRight)) || (connectedBottom && (connectedLeft || connectedRight)));

					if (!hasMultipleConnections) {
						// wait for the vehicle to be close to center of tile before starting to animate the vehicle root
						while (navAgent.targetVecQueue.Count > 1) {
							yield return null;
						}
						// The distance wait is skipped when the previous tile is also 021 or 022,
						// so consecutive bridge tiles start their animation without waiting to
						// reach the centre.
						while (navAgent.GetDistanceFromTarget () > 0.1f && previousTargetTile.building != null && (previousTargetTile.building.recipe.id != "021" && previousTargetTile.building.recipe.id != "022")) {
							yield return null;
						}
						// A previous bridge animation on this vehicle must finish first, since
						// both tween the same root transform.
						while (isGoingOverBridge) {
							yield return null;
						}
						yield return null;
						isGoingOverBridge = true;

						// start from the default root transform
						rootTrans.localEulerAngles = originalRootTransLocalEulerAngles;
						rootTrans.localPosition = originalRootTransLocalPosition;

						// Rises 0.08 on local y over 1.2 s while tilting to 15 degrees and back in
						// two ping-pong iterations of 0.6 s; after 1.5 s it sinks by the same
						// amount with the opposite tilt, and the final reset removes any drift
						// left by the relative tweens.
						GoTweenConfig riseConfig = new GoTweenConfig ().setIterations (1).setDelay (0f).localPosition (new Vector3 (0f, 0.08f, 0f), true);
						Go.to (rootTrans, 1.2f, riseConfig);

						GoTweenConfig tiltUpConfig = new GoTweenConfig ().setIterations (2, GoLoopType.PingPong).setEaseType (GoEaseType.QuadOut).setDelay (0f).localEulerAngles (new Vector3 (0f, 0f, 15f), true);
						Go.to (rootTrans, 0.6f, tiltUpConfig);
						yield return new WaitForSeconds (1.5f);

						yield return null;
						GoTweenConfig sinkConfig = new GoTweenConfig ().setIterations (1).setDelay (0f).localPosition (new Vector3 (0f, -0.08f, 0f), true);
						Go.to (rootTrans, 1.2f, sinkConfig);

						GoTweenConfig tiltDownConfig = new GoTweenConfig ().setIterations (2, GoLoopType.PingPong).setEaseType (GoEaseType.QuadOut).setDelay (0f).localEulerAngles (new Vector3 (0f, 0f, -15f), true);
						Go.to (rootTrans, 0.6f, tiltDownConfig);

						yield return new WaitForSeconds (1.2f);

						rootTrans.localEulerAngles = originalRootTransLocalEulerAngles;
						rootTrans.localPosition = originalRootTransLocalPosition;

						isGoingOverBridge = false;
					}
				}
			}

			// close railroad blockade
			if (targetTile.GetComponentInChildren<RailroadCrossing> () != null) {
				targetTile.GetComponentInChildren<RailroadCrossing> ().Close ();
			}
		}

		/// <summary>
		/// Maps the old and new travel directions to a relative turn; for example, RIGHT then DOWN
		/// is a RIGHT turn, and LEFT then RIGHT is a REVERSE. An unmatched prevDir uses the DOWN
		/// row, and an unmatched nextDir leaves UNKNOWN.
		/// </summary>
		private TurnType GetTurnTypeForDirections (GroundDirection prevDir, GroundDirection nextDir)
		{
			TurnType turnType = TurnType.UNKNOWN;
			switch (prevDir) {
			case GroundDirection.LEFT:
				switch (nextDir) {
				case GroundDirection.LEFT:
					turnType = TurnType.STRAIGHT;
					break;
				case GroundDirection.RIGHT:
					turnType = TurnType.REVERSE;
					break;
				case GroundDirection.UP:
					turnType = TurnType.RIGHT;
					break;
				case GroundDirection.DOWN:
					turnType = TurnType.LEFT;
					break;
				}
				break;
			case GroundDirection.RIGHT:
				switch (nextDir) {
				case GroundDirection.LEFT:
					turnType = TurnType.REVERSE;
					break;
				case GroundDirection.RIGHT:
					turnType = TurnType.STRAIGHT;
					break;
				case GroundDirection.UP:
					turnType = TurnType.LEFT;
					break;
				case GroundDirection.DOWN:
					turnType = TurnType.RIGHT;
					break;
				}
				break;
			case GroundDirection.UP:
				switch (nextDir) {
				case GroundDirection.LEFT:
					turnType = TurnType.LEFT;
					break;
				case GroundDirection.RIGHT:
					turnType = TurnType.RIGHT;
					break;
				case GroundDirection.UP:
					turnType = TurnType.STRAIGHT;
					break;
				case GroundDirection.DOWN:
					turnType = TurnType.REVERSE;
					break;
				}
				break;
			case GroundDirection.DOWN:
			default:
				switch (nextDir) {
				case GroundDirection.LEFT:
					turnType = TurnType.RIGHT;
					break;
				case GroundDirection.RIGHT:
					turnType = TurnType.LEFT;
					break;
				case GroundDirection.UP:
					turnType = TurnType.REVERSE;
					break;
				case GroundDirection.DOWN:
					turnType = TurnType.STRAIGHT;
					break;
				}
				break;
			}
			return turnType;
		}

		/// <summary>
		/// Cars rotate right turns around a corner vertex of currentTile, and left turns and
		/// reversals around its centre after first driving to the pivot waypoint; other types
		/// rotate every quarter turn around a corner. Straight moves return zero, which goes unused
		/// because their rotation loop does not run.
		/// </summary>
		private Vector3 GetPivotPointForDirections (GroundDirection prevDir, GroundDirection nextDir, TileView currentTile)
		{
			Vector3 pivotVec = Vector3.zero;

			if (type == VehicleType.CAR) {
				switch (prevDir) {
				case GroundDirection.LEFT:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = Vector3.zero;
						break;
					case GroundDirection.RIGHT:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.UP:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.upperRightIndex);
						break;
					case GroundDirection.DOWN:
						pivotVec = currentTile.transform.position;
						break;
					}
					break;
				case GroundDirection.RIGHT:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.RIGHT:
						pivotVec = Vector3.zero;
						break;
					case GroundDirection.UP:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.DOWN:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.lowerLeftIndex);
						break;
					}
					break;
				case GroundDirection.UP:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.RIGHT:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.lowerRightIndex);
						break;
					case GroundDirection.UP:
						pivotVec = Vector3.zero;
						break;
					case GroundDirection.DOWN:
						pivotVec = currentTile.transform.position;
						break;
					}
					break;
				case GroundDirection.DOWN:
				default:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.upperLeftIndex);
						break;
					case GroundDirection.RIGHT:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.UP:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.DOWN:
						pivotVec = Vector3.zero;
						break;
					}
					break;
				}
			} else {
				switch (prevDir) {
				case GroundDirection.LEFT:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = Vector3.zero;
						break;
					case GroundDirection.RIGHT:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.UP:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.upperRightIndex);
						break;
					case GroundDirection.DOWN:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.lowerRightIndex);
						break;
					}
					break;
				case GroundDirection.RIGHT:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.RIGHT:
						pivotVec = Vector3.zero;
						break;
					case GroundDirection.UP:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.upperLeftIndex);
						break;
					case GroundDirection.DOWN:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.lowerLeftIndex);
						break;
					}
					break;
				case GroundDirection.UP:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.lowerLeftIndex);
						break;
					case GroundDirection.RIGHT:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.lowerRightIndex);
						break;
					case GroundDirection.UP:
						pivotVec = Vector3.zero;
						break;
					case GroundDirection.DOWN:
						pivotVec = currentTile.transform.position;
						break;
					}
					break;
				case GroundDirection.DOWN:
				default:
					switch (nextDir) {
					case GroundDirection.LEFT:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.upperLeftIndex);
						break;
					case GroundDirection.RIGHT:
						pivotVec = groundScript.GetCurrentVertexForIndex (currentTile.upperRightIndex);
						break;
					case GroundDirection.UP:
						pivotVec = currentTile.transform.position;
						break;
					case GroundDirection.DOWN:
						pivotVec = Vector3.zero;
						break;
					}
					break;
				}
			}

			return pivotVec;
		}

		public void OrientVehicle ()
		{
			// Angle in degrees from the world +y axis to the vehicle's xy position, measured about
			// the z axis; for example, (1,0) gives 90, and (0,-1) gives 180, which the y<0 branch
			// maps to -180.
			Vector2 tilePos = this.transform.position;
			float tileMag = tilePos.magnitude;
			Vector2 upwardVec = new Vector2 (0f, tileMag);

			float rads = Mathf.Atan2 (upwardVec.y, upwardVec.x) - Mathf.Atan2 (tilePos.y, tilePos.x);
			float degreeAngle = rads * Mathf.Rad2Deg;

			if (tilePos.y < 0f) {
				// use modulus for angles
				degreeAngle = (degreeAngle % 360f) - 360f;
			}

			Vector3 rotationVec = this.transform.eulerAngles;
			// Yaw faces the travel direction, and the radial angle is applied on x for horizontal
			// travel and on z for vertical travel, with signs chosen per direction; an unlisted
			// targetDir keeps the current Euler angles.
			if (targetDir == GroundDirection.LEFT) {
				rotationVec.y = 90f;
				rotationVec.x = degreeAngle;
				rotationVec.z = 0;
			} else if (targetDir == GroundDirection.RIGHT) {
				rotationVec.y = 270f;
				rotationVec.x = -degreeAngle;
				rotationVec.z = 0;
			} else if (targetDir == GroundDirection.UP) {
				rotationVec.y = 180f;
				rotationVec.x = 0f;
				rotationVec.z = degreeAngle;
			} else if (targetDir == GroundDirection.DOWN) {
				rotationVec.y = 0f;
				rotationVec.x = 0f;
				rotationVec.z = -degreeAngle;
			}
			this.transform.eulerAngles = rotationVec;
		}

		/// <summary>
		/// Yaw-only counterpart of OrientVehicle; it reads the parameter rather than the field of
		/// the same name, and an unlisted direction returns zero.
		/// </summary>
		public Vector3 GetRotationForGroundDirection (GroundDirection targetDir)
		{
			if (targetDir == GroundDirection.LEFT) {
				return new Vector3 (0f, 90f, 0f);
			} else if (targetDir == GroundDirection.RIGHT) {
				return new Vector3 (0f, 270f, 0f);
			} else if (targetDir == GroundDirection.UP) {
				return new Vector3 (0f, 180f, 0f);
			} else if (targetDir == GroundDirection.DOWN) {
				return new Vector3 (0f, 0f, 0f);
			}
			return Vector3.zero;
		}

		public TileView GetPreviousTargetTile ()
		{
			return previousTargetTile;
		}

		public TileView GetTargetTile ()
		{
			return targetTile;
		}

		private void PauseChildAnimators (bool pause)
		{
			// GetComponentsInChildren includes this object's own Animator, so all animation on the
			// vehicle stops while it waits at a crossing.
			Animator[] allAnimators = GetComponentsInChildren<Animator> ();
			foreach (Animator a in allAnimators) {
				a.enabled = !pause;
			}
		}

	}

}
