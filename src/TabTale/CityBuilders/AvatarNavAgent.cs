/*
 * Walks an object toward queued waypoints using a small state machine run in Update. Assigning
 * either queue sets the state to TARGET_ACQUIRED, which becomes MOVING on the next Update.
 * Waypoints in tempTargetVecQueue are visited first. When that queue empties, onTargetReached
 * fires with false, and walking resumes on targetVecQueue if it still holds points. Emptying
 * targetVecQueue fires the event with true.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
	public class AvatarNavAgent : MonoBehaviour
	{
		public event Action<bool> onTargetReached;

	    /// <summary>
	    /// A waypoint counts as reached within this world distance.
	    /// </summary>
	    const float targetThreshold = 0.01f;

	    enum NavAgentState
	    {
	        UNKNOWN = 0,
	        TARGET_ACQUIRED = 1,
	        MOVING = 2,
	        REACHED_TARGET = 3,
	        REACHED_TEMP_TARGET = 4,
	        AWAITING_NEW_TARGET = 5
	    }

	    Transform groundTransform;
	    NavAgentState currentState;
        Queue<Vector3> _targetVecQueue;
		Queue<Vector3> _tempTargetVecQueue;

	    public Queue<Vector3> targetVecQueue
	    {
	        get
	        {
	            return _targetVecQueue;
	        }
	        set
	        {
	            // Assigning a queue, even the current one, puts the state machine back to its
	            // first step.
	            currentState = NavAgentState.TARGET_ACQUIRED;
	            _targetVecQueue = value;
	        }
	    }

		public Queue<Vector3> tempTargetVecQueue
		{
			get
			{
				return _tempTargetVecQueue;
			}
			set
			{
				currentState = NavAgentState.TARGET_ACQUIRED;
				_tempTargetVecQueue = value;
			}
		}

		// Use this for initialization
		void Awake ()
		{
			groundTransform = Ground.Instance.transform;
		}

        void Update()
        {
            if (currentState == NavAgentState.TARGET_ACQUIRED)
            {
                currentState = NavAgentState.MOVING;
            }

            if (currentState == NavAgentState.MOVING)
            {
                MoveToTargetVector();
            }

            if (currentState == NavAgentState.REACHED_TARGET || currentState == NavAgentState.REACHED_TEMP_TARGET)
            {
				bool reachedFinal = currentState == NavAgentState.REACHED_TARGET;
	            currentState = NavAgentState.AWAITING_NEW_TARGET;

                if (onTargetReached != null)
				{
					onTargetReached(reachedFinal);
				}

                // After the last temporary waypoint, walking goes on only if real waypoints
                // remain; otherwise the agent waits for a new queue.
                if (!reachedFinal && targetVecQueue.Count > 0)
				{
					currentState = NavAgentState.MOVING;
				}
            }
        }

        // basic agent algorithm, use standard navigation tools to build a real agent
        void MoveToTargetVector()
        {
			Vector3 targetVec;
			// if there is a temp target, it takes action over the real targets
			if (tempTargetVecQueue != null && tempTargetVecQueue.Count > 0)
			{
				targetVec = tempTargetVecQueue.Peek();				
			}else
			{
				// When there are no temporary waypoints, targetVecQueue must be set and non-empty
				// here, because Queue.Peek throws on an empty queue.
				targetVec = targetVecQueue.Peek();
			}

            if (Vector3.Distance(transform.position, targetVec) > targetThreshold)
            {               
				// The agent moves one sixth of a world unit per second and turns at up to 256
				// degrees per second.
				transform.position = Vector3.MoveTowards(transform.position, targetVec, Time.deltaTime / 6f);
				// The up vector is the agent's position with z set to 0, and the forward axis
				// points from the target back toward the agent.
				Vector3 meUp = transform.position - new Vector3(0, 0, transform.position.z);
				Quaternion lookDir = Quaternion.LookRotation(transform.position - targetVec, meUp); 
                transform.rotation = Quaternion.RotateTowards(transform.rotation, lookDir, Time.deltaTime * 256f);
            }
            else
            {
				if (tempTargetVecQueue != null && tempTargetVecQueue.Count > 0)
				{
					tempTargetVecQueue.Dequeue();
					//if the temp queue is empty, switch back to the real one
					if(tempTargetVecQueue.Count == 0)
					{
						currentState = NavAgentState.REACHED_TEMP_TARGET;
					}else
					{
						// Recursing at once heads for the next waypoint in the same frame, so any
						// waypoints already within targetThreshold are all consumed in one Update.
						MoveToTargetVector();
					}
				}else
				{
					targetVecQueue.Dequeue();
					if (targetVecQueue.Count == 0)
					{
						currentState = NavAgentState.REACHED_TARGET;
					}
					else
					{
						MoveToTargetVector();
					}
				}
            }
        }
	}
}
