/*
 * Controls a sky object that wraps horizontally when it reaches a border, stacks by height using a
 * sorting order shared across all instances, and can expire after a countdown. Each frame it casts
 * a ray forward and, on hitting a SkyViewBorder collider, mirrors its x position. Drags are
 * forwarded to the screen drag signal. A tap without a drag plays a punch animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TabTale.CityBuilders
{
	public class AirObjectView : GameView
	{
		public AirElementType airElementType;
		public int skyDepthIndex = 1;

		private bool shouldTriggerClick;
		private bool wrapInProgress;
		private int sortingOrder;
		/// <summary>
		/// Static and shared by all air objects so that no two of them get the same sorting order.
		/// Each instance frees its entry on destroy.
		/// </summary>
		private static Dictionary<int, int> usedSortingOrders;
		private int _secondsLeft;
		
		[Inject]
		public ScreenDraggedSignal screenDraggedSignal { get; set; }
		
		/// <summary>
		/// Each assignment starts its own countdown coroutine on the shared _secondsLeft.
		/// </summary>
		public int secondsLeft {
			set {
				_secondsLeft = value;
				StartCoroutine(TickSecondsRoutine());
			}
			get {
				return this._secondsLeft;
			}
		}

		private IEnumerator TickSecondsRoutine() {
			// Because of the pre-decrement, a value of 3 waits two seconds before removal. A value
			// of 1 or less removes the object during the setter call itself, before the first
			// yield.
			while(--_secondsLeft > 0) {
				yield return new WaitForSeconds(1f);
			}
			SkyView.Instance.RemoveAirObject(this);
		}

		protected override void Awake() {
			base.Awake();
			if (usedSortingOrders == null) {
				usedSortingOrders = new Dictionary<int, int>();
			}
		}
		
		//Use this for initialization
		protected override void Start()
		{
			base.Start();
			SetSortingOrder();
		}
		
		protected override void OnDestroy()
		{
			if (usedSortingOrders != null) {
				usedSortingOrders.Remove (sortingOrder);
			}
			base.OnDestroy();
		}
		
		private void Update() 
		{
			Ray ray = new Ray(transform.position, transform.forward.normalized);
			// Any border collider along the ray counts as outside, and the object wraps on that
			// frame.
			RaycastHit[] hits = Physics.RaycastAll(ray);
			bool isInsideBorder = true;
			foreach (RaycastHit hit in hits)
			{
				if (hit.collider.GetComponent<SkyViewBorder>() != null)
				{
					isInsideBorder = false;
					wrapInProgress = false;
					break;
				}
			}
			
			if (!isInsideBorder) {
				WrapAround();
			}
		}

		private void SetSortingOrder()
		{
			// The order works out to (0.5 - y) * 1000, so lower objects draw in front. For
			// example, y = 0.2 gives 300. Collisions are bumped up by one until a free slot is
			// found.
			float zPositionValue = transform.localPosition.y;
			zPositionValue += 1.5f;
			zPositionValue = 2 - zPositionValue;
			sortingOrder = (int)(zPositionValue * 1000);
			while (usedSortingOrders.ContainsKey(sortingOrder))
			{
				sortingOrder += 1;
			}
			usedSortingOrders.Add(this.sortingOrder, 1);
			SpriteRenderer[] spriteRenderers = this.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer spriteRenderer in spriteRenderers)
			{
				spriteRenderer.sortingOrder = this.sortingOrder;
			}
		}

		public void SetOffset(Vector3 offset) {
			transform.localPosition = transform.localPosition + offset;
		}
		
		/// <summary>
		/// Mirrors x and shrinks it by 5%, placing the object just inside the opposite side. For
		/// example, x = 10 becomes -9.5.
		/// </summary>
		private void WrapAround() {
			if (wrapInProgress == false) {
				wrapInProgress = true;
				Vector3 localPosition = transform.localPosition;
				float reduceFactor = localPosition.x * 0.95f;
				Vector3 wrappedPosition = new Vector3(-reduceFactor, localPosition.y, localPosition.z);
				transform.localPosition = wrappedPosition;
			}
		}
		
		public void OnDrag(BaseEventData eventData)
		{
			PointerEventData data = (PointerEventData)eventData;
			screenDraggedSignal.Dispatch(data.delta);
		}
		
		/// <summary>
		/// A drag cancels the pending click, so releasing after dragging does not punch.
		/// </summary>
		public void OnBeginDrag()
		{
			shouldTriggerClick = false;
		}
		
		public void OnPointerDown()
		{
			shouldTriggerClick = true;
		}
		
		public void OnPointerUp()
		{
			if (shouldTriggerClick) {
				shouldTriggerClick = false;
				if (Go.tweensWithTarget(transform).Count == 0)
				{
					GoTweenConfig tweenConfig = new GoTweenConfig().setEaseType(GoEaseType.Punch).scale(new Vector3(0.15f, 0.15f, 0.15f), true).setIterations(1, GoLoopType.PingPong);
					Go.to(transform, 0.5f, tweenConfig);
				}
			}
		}
	}
}
