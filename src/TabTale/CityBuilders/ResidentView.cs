/*
 * Spawns resident characters on a ground grid and makes them wander from vertex to vertex,
 * sometimes pausing to dance or stepping into a building. CreateResident picks a random prefab,
 * registers it in the shared list and seeds its tiles and vertex index; Start then places it on
 * that vertex and asks SetRandomDestination for a first step. SetRandomDestination filters the
 * adjacent vertices through CanWalkTowards and hands the chosen vertex to the nav agent's queue.
 * Each arrival reported by the agent leads back to SetRandomDestination and may start a building
 * visit, which WalkIntoBuilding and WalkOutOfBuilding carry out over the building's entrance path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class ResidentView : GameView
	{
		//
		// Identities
		//

		const string characterPrefabBasePath = "Prefabs/Residents/";

		/// <summary>
		/// CreateResident never reads or sets this enum; it indexes characterPrefabNames directly.
		/// </summary>
		public enum Identity
		{
			BoyBlonde,
			BoyBlue,
			BoyBrown,
			GirlBlonde,
			GirlPurple,
			GirlRed,
			Gumball,
			GumStick
		}

		/// <summary>
		/// Each name is appended to characterPrefabBasePath and loaded with Resources.Load;
		/// CreateResident picks one of the eight uniformly.
		/// </summary>
		static readonly IList<string> characterPrefabNames = new ReadOnlyCollection<string>(new List<string>
		{
			"CharacterBoyBlonde",
			"CharacterBoyBlue",
			"CharacterBoyBrown",
			"CharacterGirlBlonde",
			"CharacterGirlPurple",
			"CharacterGirlRed",
			"CharacterGumball",
			"CharacterGumStick"
		});

		//
		// State Tracking
		//

		public enum ResidentAnimatorState
		{
			Idle,
			Walk,
			Wave
		}

		/// <summary>
		/// The list is created on first access; CreateResident adds to it, while DestroyResident
		/// and OnDestroy both remove, and List.Remove on a missing entry just returns false.
		/// </summary>
		static List<ResidentView> _allResidents;

		public static List<ResidentView> allResidents
		{
			get
			{
				if (_allResidents == null)
				{
					_allResidents = new List<ResidentView> ();

				}
				return _allResidents;
			}
		}

		[SerializeField]
		private Animator animator;
		public Identity identity;

		Ground groundScript;
		AvatarNavAgent navAgent;
		GroundDirection currentDir;
		TileView currentTile;
		TileView targetTile;

		int previousTargetIdx = -1;
		int _targetIdx = -1;

		/// <summary>
		/// The setter keeps the index being replaced, so SetRandomDestination can pass both the
		/// current and the previous vertex to the ground query. Both start at -1 until
		/// CreateResident sets the first one.
		/// </summary>
		int targetIdx
		{
			get
			{
				return _targetIdx;
			}
			set
			{
				previousTargetIdx = _targetIdx;
				_targetIdx = value;
			}
		}

		public bool interactingWithBuilding { get; private set; }

		/// <summary>
		/// The constants can be used before their declaration because they are compile-time values;
		/// each entry is written to the animator's DiscoMove integer.
		/// </summary>
		int[] discoMoves = new int[] {DISCO_DANCE_LOOP, DISCO_MOVE1, DISCO_MOVE2};
		private const int DISCO_DANCE_LOOP = 0;
		private const int DISCO_MOVE1 = 1;
		private const int DISCO_MOVE2 = 2;

		/// <summary>
		/// OnEnable uses navAgent, which works because Unity runs Awake before OnEnable on the same
		/// object.
		/// </summary>
		protected override void Awake()
		{
			base.Awake ();
			groundScript = Ground.Instance;
			navAgent = GetComponent<AvatarNavAgent> ();
		}

		protected override void Start()
		{
			base.Start();
			// Start needs currentTile from CreateResident. The vector is the tile position with z
			// zeroed, e.g. tile (3,4,7) gives up (3,4,0), so the resident stands pointing away
			// from the world z axis.
			Vector3 wonkyUp = (currentTile.transform.position - new Vector3 (0, 0, currentTile.transform.position.z));
			transform.up = wonkyUp;
			transform.SetParent (groundScript.transform, true);
			// Instantiation, then CreateResident's assignments, then this line, in that order, so
			// targetIdx is already the building tile's lowerLeftIndex here.
			transform.position = groundScript.GetCurrentVertexForIndex (targetIdx);
			SetRandomDestination ();

			// A resident spawned while a disco is already playing joins it at once.
			if (DiscoView.Instance != null && DiscoView.Instance.IsPlaying ()) {
				DiscoStarted ();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy ();
			allResidents.Remove (this);
		}

		void OnEnable()
		{
			navAgent.onTargetReached += HandleTargetReached;
		}

		void OnDisable()
		{
			navAgent.onTargetReached -= HandleTargetReached;
		}

		/// <summary>
		/// A false flag while interactingWithBuilding is set is handled as the end of the entrance
		/// path. The resident is idled and shrunk to zero scale, and the building's animation is
		/// started. Its completion callback walks the resident back out.
		/// </summary>
		void HandleTargetReached(bool realTargetReached)
		{
			if (realTargetReached)
			{
				StartCoroutine (HandleTargetReachedRoutine ());
			}
			else if (interactingWithBuilding)
			{
				SetAnimatorState (ResidentAnimatorState.Idle);
				transform.localScale = Vector3.zero;

				HumanBuildingInteractionLauncher interaction = GetCurrentTile().building.GetHumanBuildingInteraction();
				interaction.StartAnimation(OnHumanBuildingInteractionComplete);
			}
		}

		/// <summary>
		/// When the animator object is active, there is a 25% chance (values 0 to 24 of 0 to 99) to
		/// stop and pick a dance move. The pause lasts 4 to 8 seconds facing the camera if Disco is
		/// on, otherwise 1 to 3 seconds. A new destination is chosen in every case.
		/// </summary>
		IEnumerator HandleTargetReachedRoutine()
		{
			if (animator.gameObject.activeSelf)
			{
				//Stand around randomly
				int disco = UnityEngine.Random.Range (0, 100);
				if (disco < 25)
				{
					animator.SetBool("Walk", false);
					animator.SetInteger("DiscoMove",discoMoves[UnityEngine.Random.Range(0, discoMoves.Length)]);
					if ( animator.GetBool("Disco") )
					{
						TurnToCamera ();
						yield return new WaitForSeconds (UnityEngine.Random.Range(4f, 8f));
					}
					else
					{
						yield return new WaitForSeconds (UnityEngine.Random.Range(1f, 3f));
					}
				}
			}

			//Look to intersection 
			SetRandomDestination ();

			// Walk is only switched on if the agent is enabled, since the Idle state disables it.
			if (navAgent.enabled)
			{
				animator.SetBool ("Walk", true);
			}

			// Runs after the new destination is set, so the interaction checks the tile the
			// resident is now leaving from.
			StartCoroutine(StartInteractionWithBuilding ());
		}

		public static void CreateResident(BuildingView bv)
		{
			int randomCharacterIndex = UnityEngine.Random.Range(0, characterPrefabNames.Count);
			string characterResourceName = characterPrefabNames[randomCharacterIndex];
			string fullPath = characterPrefabBasePath + characterResourceName;
			GameObject residentPrefab = Resources.Load (fullPath) as GameObject;

			GameObject instance = GameObject.Instantiate (residentPrefab);
			ResidentView resident = instance.GetComponent<ResidentView> ();
			allResidents.Add(resident);

			resident.currentTile = bv.parentTile;
			resident.targetTile = bv.parentTile;
			resident.targetIdx = bv.parentTile.lowerLeftIndex;
			// Ground's scale is applied before Start reparents the resident under the ground while
			// keeping its world transform.
			resident.transform.localScale = Ground.Instance.Scale;
		}

		public static void DestroyResident(ResidentView resident)
		{
			allResidents.Remove (resident);
			GameObject.Destroy (resident.gameObject);
		}

		public TileView GetCurrentTile()
		{
			return currentTile;
		}

		/// <summary>
		/// The road runs along a tile edge. For horizontal movement the neighbouring tile is below
		/// currentTile, for vertical movement it is to the left, and for any other direction the
		/// result is null.
		/// </summary>
		public TileView GetAdjacentTileToPath()
		{
			TileView adjacentTileToRoad = null;
			if (currentDir == GroundDirection.LEFT || currentDir == GroundDirection.RIGHT)
			{
				adjacentTileToRoad = groundScript.GetAdjacentTileFromDirection(GroundDirection.DOWN, currentTile);
			}
			else if (currentDir == GroundDirection.UP || currentDir == GroundDirection.DOWN)
			{
				adjacentTileToRoad = groundScript.GetAdjacentTileFromDirection(GroundDirection.LEFT, currentTile);
			}
			return adjacentTileToRoad;
		}

		/// <summary>
		/// Looks at the two tiles on either side of the edge being walked. The walk is refused if
		/// both belong to the same special building. It is allowed if either tile, building or
		/// recipe is missing. Otherwise it is refused when both recipes can be traveled by car,
		/// boat or train.
		/// </summary>
		private bool CanWalkTowards(int fromIdx, int toIdx, TileView startTile, GroundDirection walkDir)
		{
			TileView adjacentTileToPath =  null;
			if (walkDir == GroundDirection.LEFT || walkDir == GroundDirection.RIGHT)
			{
				adjacentTileToPath = groundScript.GetAdjacentTileFromDirection(GroundDirection.DOWN, startTile);
			}
			else if (walkDir == GroundDirection.UP || walkDir == GroundDirection.DOWN)
			{
				adjacentTileToPath = groundScript.GetAdjacentTileFromDirection(GroundDirection.LEFT, startTile);
			}

			//If both tiles that are being considered are part of the same special building, we can't take this walk.
			if (startTile != null && adjacentTileToPath != null)
			{
				TileView specialBuildingTile;
				// The special building is taken from startTile if it has one, else from the
				// neighbour, and the walk is blocked only when both tiles name that same main
				// tile.
				if (startTile.specialBuildingMainTile != null)
					specialBuildingTile = startTile.specialBuildingMainTile;
				else
					specialBuildingTile = adjacentTileToPath.specialBuildingMainTile;

				if ( specialBuildingTile != null )
				{
					if ( startTile.specialBuildingMainTile == specialBuildingTile &&
						 adjacentTileToPath.specialBuildingMainTile == specialBuildingTile)
						 return false;
				}
			}

			List<Recipe> recipes = new List<Recipe>(2);
		    if (startTile == null ||
			    adjacentTileToPath == null ||
			    startTile.building == null ||
			    adjacentTileToPath.building == null || 
			    startTile.building.recipe == null ||
			    adjacentTileToPath.building.recipe == null)
            {
                return true;
            }
		    recipes.Add(startTile.building.recipe);
		    recipes.Add(adjacentTileToPath.building.recipe);
		    List<VehicleType> vehicleTypesThatDontWorkOverRivers = new List<VehicleType>()
		    {
		        VehicleType.CAR,
		        VehicleType.BOAT,
                VehicleType.TRAIN
		    };

            foreach (VehicleType vehicleType in vehicleTypesThatDontWorkOverRivers)
            {
                if (Recipe.CanBeTraveledByType(recipes[0], vehicleType) && Recipe.CanBeTraveledByType(recipes[1], vehicleType))
                {
                    return false;
                }
            }
			return true;
		}
			
		/// <summary>
		/// Candidates are drawn at random; a refused one is removed and the draw repeats, so every
		/// candidate is tried at most once. The start tile is the tile the edge belongs to. Moving
		/// right or up, it is the current targetTile; moving left or down, it is the neighbour in
		/// that direction.
		/// </summary>
		public void SetRandomDestination()
		{
			List<int> likelyVertices;
			List<GroundDirection> likelyDirs;
			groundScript.GetAdjacentVertexIndices(out likelyVertices, out likelyDirs, targetIdx, true, previousTargetIdx);
		
			//Pick a random next Tile. Make sure the nextTile is walkable
			while (likelyVertices.Count > 0) 
			{
				int choice = UnityEngine.Random.Range(0, likelyVertices.Count);
				GroundDirection dir = likelyDirs[choice];

				TileView nextStartTile = null;
				TileView nextEndTile = null;

				if (dir == GroundDirection.RIGHT || dir == GroundDirection.UP)
				{
					nextStartTile = targetTile;
				}

				nextEndTile = groundScript.GetAdjacentTileFromDirection(dir, targetTile);
	
				if (dir == GroundDirection.LEFT || dir == GroundDirection.DOWN)
				{
					nextStartTile = nextEndTile;
				}

				if (CanWalkTowards(targetIdx, likelyVertices[choice], nextStartTile, dir) == false)
				{
					//We can't walk towards the one we just tried, there is a path there though, so pruning
					likelyVertices.RemoveAt(choice);
					likelyDirs.RemoveAt(choice);
				}
				else
				{
					// Update state tracking
					currentDir = dir;
					currentTile = nextStartTile;
					targetTile = nextEndTile;
					targetIdx = likelyVertices[choice];

					// The queue is replaced rather than appended, so the agent heads only for the
					// newly chosen vertex.
					navAgent.targetVecQueue = new Queue<Vector3> ();
					navAgent.targetVecQueue.Enqueue (groundScript.GetCurrentVertexForIndex (targetIdx));
					return;
				}
			}

			// Failed to find anywhere to go, we're in trouble, destroy character
			DestroyResident(this);
		}

		/// <summary>
		/// The change is applied at the end of the frame, not at the call.
		/// </summary>
		public void SetAnimatorState(ResidentAnimatorState state)
		{
			StartCoroutine (SetAnimatorStateCoroutine (state));
		}

		private IEnumerator SetAnimatorStateCoroutine(ResidentAnimatorState state)
		{
			yield return new WaitForEndOfFrame ();
			if (state == ResidentAnimatorState.Idle)
			{
				// Idle stops the agent and picks a random dance move, which only shows if Disco is
				// on.
				navAgent.enabled = false;
				animator.SetBool ("Walk", false);
				animator.SetInteger ("DiscoMove",discoMoves[UnityEngine.Random.Range(0, discoMoves.Length)]);

				if ( animator.GetBool("Disco") )
				{
					TurnToCamera ();
				}
			}
			else if (state == ResidentAnimatorState.Walk)
			{
				navAgent.enabled = true;
				animator.SetBool ("Walk", true);
			}
			else if (state == ResidentAnimatorState.Wave)
			{
				animator.SetTrigger ("Wave");
				navAgent.enabled = false;
			}
		}

		/// <summary>
		/// Faces +z with the same radial up vector as in Start, e.g. position (0,5,2) gives up
		/// (0,5,0).
		/// </summary>
		public void TurnToCamera()
		{
			Vector3 wonkyUp = (transform.position - new Vector3 (0, 0, transform.position.z));
			Quaternion wonkyRot = Quaternion.LookRotation(new Vector3(0, 0, 1), wonkyUp);
			transform.rotation = wonkyRot;
		}

		/// <summary>
		/// Half of the arrivals end here. The rest continue only if the tile has a building with an
		/// interaction that accepts this resident, and the resident stands on the entrance side. An
		/// UP entrance needs the building's z greater than the resident's, and a DOWN entrance
		/// needs it smaller.
		/// </summary>
		private IEnumerator StartInteractionWithBuilding()
		{
			float percentage = .5f; // 50%
			if(UnityEngine.Random.Range(0f, 1f) >= percentage)
				yield break;
			
			yield return new WaitForEndOfFrame();
			
			TileView tile = GetCurrentTile();
			if (tile == null || tile.building == null)
			{
				yield break;
			}

			HumanBuildingInteractionLauncher humanBuildingInteraction = tile.building.GetHumanBuildingInteraction ();
			if (humanBuildingInteraction == null || humanBuildingInteraction.ShouldShowHumanInteraction (this) == false)
			{
				yield break;
			}
			
			if (humanBuildingInteraction.entranceDirection == GroundDirection.UP)
			{
				if (tile.building.transform.position.z <= transform.position.z)
				{
					yield break;
				}
			}
			else if (humanBuildingInteraction.entranceDirection == GroundDirection.DOWN)
			{
				if (tile.building.transform.position.z >= transform.position.z)
				{
					yield break;
				}
			}

			yield return StartCoroutine (WalkIntoBuilding(humanBuildingInteraction));
		}

		private void OnHumanBuildingInteractionComplete(HumanBuildingInteractionLauncher launcher)
		{
			StartCoroutine (WalkOutOfBuilding (launcher));
		}

		/// <summary>
		/// The entrance points go into the agent's temporary queue. The current position is put in
		/// front of the main queue, so the main queue now begins where the detour started.
		/// </summary>
		private IEnumerator WalkIntoBuilding(HumanBuildingInteractionLauncher launcher)
		{
			interactingWithBuilding = true;

			Queue<Vector3> tempTargetVecQueue = new Queue<Vector3> ();
			foreach (Transform t in launcher.entrancePath)
			{
				tempTargetVecQueue.Enqueue (t.position);
			}

			navAgent.tempTargetVecQueue = tempTargetVecQueue;
			//Interject the current move
			Vector3 currentVec = transform.position;
			List<Vector3> existingQueue = navAgent.targetVecQueue.ToList ();
			existingQueue.Insert (0, currentVec);
			navAgent.targetVecQueue = new Queue<Vector3> (existingQueue);
			yield return null;
		}

		/// <summary>
		/// Clears the interaction flag and restores unit scale. The entrance path is queued in
		/// reverse, last point first, to lead back out, and the Walk state re-enables the agent.
		/// </summary>
		private IEnumerator WalkOutOfBuilding(HumanBuildingInteractionLauncher launcher)
		{
			interactingWithBuilding = false;

			transform.localScale = Vector3.one;

			Queue<Vector3> tempTargetVecQueue = new Queue<Vector3> ();
			for (int i = launcher.entrancePath.Count - 1; i >= 0; --i)
			{
				Transform point = launcher.entrancePath[i];
				tempTargetVecQueue.Enqueue (point.position);
			}
			navAgent.tempTargetVecQueue = tempTargetVecQueue;
			SetAnimatorState (ResidentAnimatorState.Walk);

			yield return null;
		}

		/// <summary>
		/// The loop runs at least once and lerps by elapsed time over duration; the last step can
		/// fall short of 1 because the loop exits once time reaches duration.
		/// </summary>
		private IEnumerator Scale(Vector3 from, Vector3 to, float duration)
		{
			float totalTimeSpent = 0f;
			do
			{
				transform.localScale = Vector3.Lerp (from, to, totalTimeSpent / duration);
				totalTimeSpent += Time.deltaTime;
				yield return null;
			} while (totalTimeSpent < duration);
		}

		/// <summary>
		/// Sets the animator's Disco bool, which the arrival routine and the Idle state read to
		/// choose dance and camera facing.
		/// </summary>
		public void DiscoStarted()
		{
			animator.SetBool ("Disco", true);
		}

		public void DiscoEnded()
		{
			animator.SetBool ("Disco", false);
		}
	}
}
