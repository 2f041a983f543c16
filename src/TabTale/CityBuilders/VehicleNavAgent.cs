/*
 * Moves a vehicle through a queue of world-space waypoints, one step per frame, raising an event
 * at each waypoint and another when the queue empties. Assigning targetVecQueue arms the agent.
 * Update then moves it from acquired to moving, steps toward the queue head, and after arrival
 * leaves it awaiting a new target until the next assignment.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TabTale.CityBuilders
{
    public class VehicleNavAgent : MonoBehaviour
    {
        private enum NavAgentState { UNKNOWN, TARGET_ACQUIRED, MOVING, REACHED_TARGET, AWAITING_NEW_TARGET };

        private const float targetThreshold = 0.05f;
        public event System.Action onTargetReached;
        public event System.Action onWaypointReached;
        private Transform groundTransform;
        private VehicleView vehicleView;
        private NavAgentState currentState;

        private Queue<Vector3> _targetVecQueue;
        public Queue<Vector3> targetVecQueue
        {
            get
            {
                return _targetVecQueue;
            }

            set
            {
                // Any assignment restarts movement, even one that reuses the same queue. The queue
                // must not be empty, because MoveToTargetVector peeks it on the next Update.
                currentState = NavAgentState.TARGET_ACQUIRED;
                _targetVecQueue = value;
            }
        }

        private void Awake()
        {
            groundTransform = Ground.Instance.transform;
            vehicleView = gameObject.GetComponent<VehicleView>();
        }

        private void Update()
        {
            if (currentState == NavAgentState.TARGET_ACQUIRED) // lock on target acquired
                currentState = NavAgentState.MOVING;
            if (currentState == NavAgentState.MOVING) // still haven't reached the target
                MoveToTargetVector();
            if(currentState == NavAgentState.REACHED_TARGET) // destination reached
                currentState = NavAgentState.AWAITING_NEW_TARGET;
  
        }

        void MoveToTargetVector()
        {
            Vector3 targetVec = targetVecQueue.Peek();
            float distance = Vector3.Distance(transform.position, targetVec);
            if (distance > targetThreshold)
            {
                // Speed is fixed at one sixth of a unit per second and capped by the remaining
                // distance, so a step never overshoots. At 60 fps that is about 0.0028 per frame.
                float distanceThisFrame = Mathf.Min(Time.deltaTime / 6f, distance);
                Vector3 newPos = transform.position + (targetVec - transform.position).normalized * distanceThisFrame;
                transform.position = newPos;
            }
            else
            {
				// The waypoint is dequeued before onWaypointReached fires, so handlers see only
				// the waypoints still remaining.
				targetVecQueue.Dequeue();
                if(onWaypointReached != null)
                    onWaypointReached();
                if (targetVecQueue.Count == 0) // reached target
                {
					currentState = NavAgentState.REACHED_TARGET;
                    if (onTargetReached != null)
                        onTargetReached();
                }
					else
                    MoveToTargetVector(); // move on towards the next waypoint - done recursively to preserve order
            }
        }

        public float GetDistanceFromTarget()
        {
            // Peek throws on an empty queue, as it is after the final waypoint.
            Vector3 targetVec = targetVecQueue.Peek();
            return Vector3.Distance(transform.position, targetVec);
        }
    }
}
