/*
 * Lets the player place decorative air objects in the sky and shifts them with screen drags. A
 * press and release with no drag in between, while an air element is selected, raycasts onto this
 * view's collider and spawns that element's prefab, unless a thought bubble lies behind the point,
 * in which case the bubble's click signal fires instead. Spawned objects are tracked per type and
 * trimmed to a per-type limit, oldest first, each removal fading the object before destruction.
 * The collider is enabled only while an air element is selected.
 */
using UnityEngine;
using strange.extensions.command.impl;
using strange.extensions.mediation.impl;
using strange.extensions.context.api;
using System.Collections.Generic;
using TabTale;
using TabTale.Plugins;
using TabTale.Analytics;
using UnityEngine.EventSystems;
using TabTale.CityBuilders;
using System.Collections;

namespace TabTale.CityBuilders
{
	public class SkyView : GameView
	{
		[Inject]
		public GeneralParameterConfigModel generalParameterConfigModel { get; set; }

		[Inject]
		public NewAirObjectSignal newAirObjectSignal { get; set; }

		[Inject]
		public DestroyedAirObjectSignal destroyedAirObjectSignal { get; set; }

		[Inject]
		public ScreenDraggedSignal screenDraggedSignal { get; set; }

		[Inject]
		public ScreenEndedDragSignal screenEndedDragSignal { get; set; }

		[Inject]
		public ElementClickedSignal elementClickedSignal { get; set; }

		[Inject]
		public AirElementClickedSignal airElementClickedSignal { get; set; }

		[Inject]
		public AirElementConsumedSignal airElementConsumedSignal { get; set; }

		[Inject]
		public AirElementConsumedOnLoadSignal airElementConsumedOnLoadSignal { get; set; }

		[Inject]
		public RewardClickedSignal rewardClickedSignal { get; set; }

		[Inject]
		public ThoughtBubbleClickedSignal thoughtBubbleClickedSignal { get; set; }

		[Inject]
		public ElementSelector elementSelector { get; set; }

		[Inject]
		public SoundManager soundManager { get; set; }

		[Inject]
		public TutorialStateModel tutorialStateModel { get; set; }

		[Inject]
		public IAnalyticsService analytics { get; set; }

		/// <summary>
		/// Live air objects per type in placement order; index 0 is the oldest and is the first
		/// removed when the cap is exceeded.
		/// </summary>
		private Dictionary<AirElementType, List<AirObjectView>> airObjectsByType;

		[Range(0, 1)]
		public float groundParallaxSpeed = 1;
		[Range(0, 10)]
		public float airObjectsParallaxSpeed = 1;

		public int individualAirObjectLimit = 5;

		/// <summary>
		/// Builds a new flat list on every read, so callers iterate a snapshot that later removals
		/// from the per-type lists do not change.
		/// </summary>
		public List<AirObjectView> allAirObjects
		{
			get
			{
				List<AirObjectView> airObjects = new List<AirObjectView>();
				foreach (List<AirObjectView> airObjectsOfType in airObjectsByType.Values)
				{
					foreach (AirObjectView airObject in airObjectsOfType)
					{
						airObjects.Add(airObject);
					}
				}
				return airObjects;
			}
		}

		private static SkyView _instance;
		/// <summary>
		/// Looked up lazily by the GameObject name SkyView and cached; while no such object exists
		/// it returns null and searches again on the next read.
		/// </summary>
		public static SkyView Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject gameObject = GameObject.Find("SkyView");
					if (gameObject != null)
						_instance = gameObject.GetComponent<SkyView>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Set on pointer down and cleared by a drag start or any sky drag, so OnPointerUp places
		/// an object only for a tap.
		/// </summary>
		private bool shouldTriggerClick;

		public void OnBeginDrag()
		{
			shouldTriggerClick = false;
		}

		public void OnDrag(BaseEventData eventData)
		{
			// Drags are forwarded only after the tutorial, but OnBeginDrag still clears the tap
			// flag during it.
			if (tutorialStateModel.IsFinished)
			{
				var pointerEventData = (PointerEventData)eventData;
				screenDraggedSignal.Dispatch(pointerEventData.delta);
			}
		}

		public void OnEndDrag(BaseEventData eventData)
		{
			if (tutorialStateModel.IsFinished)
			{
				var pointerEventData = (PointerEventData)eventData;
				screenEndedDragSignal.Dispatch(pointerEventData.delta.x);
			}
		}

		public void OnPointerDown()
		{
			shouldTriggerClick = true;
			if (tutorialStateModel.IsFinished)
			{
				screenEndedDragSignal.Dispatch(0);
			}
		}

		public void OnPointerUp()
		{
			if (shouldTriggerClick)
			{
				shouldTriggerClick = false;

				// The event is logged before placement is tried, even when placement then hits a
				// thought bubble or finds no prefab.
				if (elementSelector.IsAirElementSelected())
				{
					analytics.LogEvent("Decorations_Used", "Used", elementSelector.GetSelectedAirElement().ToString());
					AddAirObject(elementSelector.GetSelectedAirElement());
				}
			}
		}

		protected override void OnRegister()
		{
			base.OnRegister();

			screenDraggedSignal.AddListener(OnScreenDragged);
			elementClickedSignal.AddListener(OnElementSelected);
			airElementClickedSignal.AddListener(OnAirElementSelected);
			rewardClickedSignal.AddListener(OnRewardSelected);

			// Starts true so a release before any press still counts as a tap.
			shouldTriggerClick = true;
		}

		private void OnScreenDragged(Vector2 delta)
		{
			OnSkyDragged(delta.x);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();

			// Removes exactly the listeners added in OnRegister.
			screenDraggedSignal.RemoveListener(OnScreenDragged);
			elementClickedSignal.RemoveListener(OnElementSelected);
			airElementClickedSignal.RemoveListener(OnAirElementSelected);
			rewardClickedSignal.RemoveListener(OnRewardSelected);
		}

		protected override void Awake()
		{
			base.Awake();

			airObjectsByType = new Dictionary<AirElementType, List<AirObjectView>>();
		}

		protected override void Start()
		{
			base.Start();

			// The collider that receives placement raycasts stays off until an air element is
			// selected.
			GetComponent<BoxCollider>().enabled = false;
		}

		private void OnSkyDragged(float x)
		{
			shouldTriggerClick = false;

			foreach (AirObjectView airObject in allAirObjects)
			{
				// Offset is a ground term plus a depth-scaled air term. For x = 10 with both
				// speeds at 1, depth 1 gives 0.1 + 0.01 = 0.11 and depth 2 gives 0.1 + 0.005 =
				// 0.105, so higher skyDepthIndex values move less.
				float diff = x * 0.01f * groundParallaxSpeed;
				diff += x * 0.001f / airObject.skyDepthIndex * SkyView.Instance.airObjectsParallaxSpeed;
				Vector3 offset = new Vector3(diff, 0, 0);
				airObject.SetOffset(offset);
			}
		}

		private void OnElementSelected(GroundElementType type)
		{
			if (type != GroundElementType.None)
			{
				// Selecting a ground element turns sky placement off; None leaves the collider as
				// it is.
				GetComponent<BoxCollider>().enabled = false;
			}
		}

		private void OnAirElementSelected(AirElementType type)
		{
			// Any real air element enables the collider and None disables it; this is the only
			// handler that turns placement on.
			if (type != AirElementType.None)
			{
				GetComponent<BoxCollider>().enabled = true;
			}
			else
			{
				GetComponent<BoxCollider>().enabled = false;
			}
		}

		private void OnRewardSelected(RewardItemType type)
		{
			if (type != RewardItemType.None)
			{
				GetComponent<BoxCollider>().enabled = false;
			}
		}

		private void AddAirObject(AirElementType type)
		{
			// Casts through everything under the mouse and acts on the first hit that belongs to a
			// SkyView.
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			foreach (RaycastHit hit in hits)
			{
				SkyView skyView = hit.collider.GetComponent<SkyView>();
				if (skyView != null)
				{
					// A second ray starts 2 units beyond the sky hit along the same direction to
					// find thought bubbles behind the sky's collider; hitting one forwards the tap
					// to the bubble and places nothing.
					Ray secondRay = new Ray(hit.point + (ray.direction * 2), ray.direction);
					RaycastHit[] secondHits = Physics.RaycastAll(secondRay);
					foreach (RaycastHit secondHit in secondHits)
					{
						ThoughtBubbleView thoughtBubbleView = secondHit.collider.GetComponentInParent<ThoughtBubbleView>();
						if (thoughtBubbleView != null)
						{
							thoughtBubbleClickedSignal.Dispatch(thoughtBubbleView);
							return;
						}
					}
					// Tapped objects get depth index 1 and a lifetime from TempOrnamentDuration,
					// 180 if it is not configured; the break means one tap places at most one
					// object.
					AddAirObject(type, hit.point, 1, generalParameterConfigModel.GetInt("TempOrnamentDuration", 180), false);
					break;
				}
			}
		}

		public void AddAirObject(AirElementType airElementType, Vector3 location, int skyDepthIndex, int secondsLeft, bool loadingScene)
		{
			// A null result, from an unmapped type or a prefab that fails to load, makes the whole
			// call do nothing: no sound, no signals, no tracking.
			AirObjectView airObjectView = GetAirObject(airElementType);
			if (airObjectView != null)
			{
				PlaySound("UI/generic_button-click2");

				airObjectView.airElementType = airElementType;
				// Parented without keeping world position, then given the world location, after
				// which only local z is replaced.
				airObjectView.transform.SetParent(transform, false);
				airObjectView.transform.localScale = Vector3.one;
				airObjectView.transform.position = location;
				airObjectView.skyDepthIndex = skyDepthIndex;
				airObjectView.secondsLeft = secondsLeft;

				Vector3 initialPos = airObjectView.transform.localPosition;
				// Local z is randomised between -0.6 and -0.4, so objects do not all share one
				// depth.
				Vector3 posWithDepth = new Vector3(initialPos.x, initialPos.y, Random.Range(-0.6f, -0.4f));
				airObjectView.transform.localPosition = posWithDepth;

				newAirObjectSignal.Dispatch(airObjectView);

				// Objects restored while loading the scene report through the on-load signal
				// instead of the normal consumed signal.
				if (!loadingScene)
				{
					airElementConsumedSignal.Dispatch(airElementType);
				}
				else
				{
					airElementConsumedOnLoadSignal.Dispatch(airElementType);
				}

				// StartCoroutine runs CapAirObjects up to its first yield at once, so the object
				// is in airObjectsByType before this method returns.
				StartCoroutine(CapAirObjects(airObjectView));
			}
		}

		public void RemoveAirObject(AirObjectView airObjectView)
		{
			if (airObjectView != null)
			{
				// Untracked and announced before the fade, so counts and listeners update at once
				// while the object stays visible for one more second.
				airObjectsByType[airObjectView.airElementType].Remove(airObjectView);
				destroyedAirObjectSignal.Dispatch(airObjectView);

				// Fade logic.
				SpriteRenderer[] sprites = airObjectView.gameObject.GetComponentsInChildren<SpriteRenderer>();
				// Each sprite and each mesh material tweens its alpha to zero over one second, the
				// same time as the delayed Destroy below.
				foreach (SpriteRenderer sprite in sprites)
				{
					GoTweenConfig loadingFadeConfig = new GoTweenConfig()
						.colorProp("color", new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0));
					Go.to(sprite, 1, loadingFadeConfig);
				}
				MeshRenderer[] meshes = airObjectView.gameObject.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer mesh in meshes)
				{
					GoTweenConfig loadingFadeConfig = new GoTweenConfig()
						.colorProp("color", new Color(mesh.material.color.r, mesh.material.color.g, mesh.material.color.b, 0));
					Go.to(mesh.material, 1, loadingFadeConfig);
				}

				GameObject.Destroy(airObjectView.gameObject, 1);
			}
		}

		private AirObjectView GetAirObject(AirElementType type)
		{
			AirObjectView airObject = null;

			// Builds a Resources path from the type; an unlisted type leaves only the folder path,
			// and if nothing loads as a GameObject the method returns null.
			string prefabName = "Prefabs/AirObjects/";
			if (type == AirElementType.AirBalloonYellow)
				prefabName += "AirBalloonYellow";
			else if (type == AirElementType.AirBalloonPink)
				prefabName += "AirBalloonPink";
			else if (type == AirElementType.BirdGreen)
				prefabName += "BirdGreen";
			else if (type == AirElementType.BirdRed)
				prefabName += "BirdRed";
			else if (type == AirElementType.CloudHeart)
				prefabName += "CloudHeart";
			else if (type == AirElementType.CloudSpiral)
				prefabName += "CloudSpiral";
			else if (type == AirElementType.Rainbow)
				prefabName += "Rainbow";
			else if (type == AirElementType.ZeppelinGreen)
				prefabName += "ZeppelinGreen";
			else if (type == AirElementType.ZeppelinPink)
				prefabName += "ZeppelinPink";
			else if (type == AirElementType.AirplaneOrange)
				prefabName += "AirplaneOrange";
			else if (type == AirElementType.AirplaneWhite)
				prefabName += "AirplaneWhite";
			else if (type == AirElementType.AirplanePink)
				prefabName += "AirplanePink";
			UnityEngine.Object prefab = Resources.Load(prefabName);
			GameObject prefabObj = prefab as GameObject;
			if (prefabObj != null)
			{
				GameObject airObjectInstance = GameObject.Instantiate(prefabObj);
				if (airObjectInstance != null)
				{
					airObject = airObjectInstance.GetComponent<AirObjectView>();
				}
			}

			return airObject;
		}

		/// <summary>
		/// Registers the object under its type, then removes the oldest of that type, one per
		/// frame, while the count exceeds individualAirObjectLimit. With the limit at 5, placing a
		/// sixth object of a type removes the first one placed; other types are unaffected.
		/// </summary>
		private IEnumerator CapAirObjects(AirObjectView airObjectView)
		{
			// Caps amount of a limited element.
			AirElementType type = airObjectView.airElementType;
			if (!airObjectsByType.ContainsKey(type))
			{
				airObjectsByType.Add(type, new List<AirObjectView>());
			}
			airObjectsByType[type].Add(airObjectView);
			while (airObjectsByType[type].Count > individualAirObjectLimit)
			{
				// RemoveAirObject takes the object out of this list, which is what lets the loop
				// end.
				RemoveAirObject(airObjectsByType[type][0]);
				yield return null;
			}
		}

		private void PlaySound(string path)
		{
			// The sound manager takes a list, so the single path is wrapped and played on the Main
			// layer.
			List<string> sounds = new List<string>();
			sounds.Add(path);
			soundManager.PlaySound(sounds, SoundLayer.Main);
		}
	}
}
