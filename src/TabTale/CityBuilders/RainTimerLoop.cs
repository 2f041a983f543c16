/*
 * Ticks the RainTimer on each unpaused frame and reacts to rain signals. A start spawns a
 * RainEmitter under the city view and schedules its gradual stop after rainDuration seconds. A
 * stop tells the current emitter to fade out or vanish at once.
 */
using System.Collections;
using UnityEngine;

namespace TabTale.CityBuilders
{
	public class RainTimerLoop : GameView
	{
		private const string rainEmitterPrefabName = "Prefabs/Weather/RainEmitter";

		[Inject]
		public RainTimer rainTimer { get; set; }
		[Inject]
		public RainStartSignal rainStartSignal { get; set; }
		[Inject]
		public RainStopSignal rainStopSignal { get; set; }

		protected override void OnRegister()
		{
			base.OnRegister();
			rainStartSignal.AddListener(AddRain);
			rainStopSignal.AddListener(RemoveRain);
		}

		protected override void OnUnRegister()
		{
			base.OnUnRegister();
			rainStartSignal.RemoveListener(AddRain);
			rainStopSignal.RemoveListener(RemoveRain);
		}

		void Update()
		{
			// Paused frames skip the tick. Because the deadline is wall-clock time, rain that fell
			// due during a pause starts on the first frame after it.
			if(Time.timeScale != 0)
			{
				rainTimer.Update();
			}
		}

		/// <summary>
		/// WaitForSeconds uses scaled time, so the 15 s default stretches while the game is slowed
		/// or paused.
		/// </summary>
		IEnumerator StopRaining(int duration = RainTimer.rainDuration) 
		{
			yield return new WaitForSeconds(duration);
			rainStopSignal.Dispatch(false);
		}

		void AddRain() 
		{
			// Any existing emitter is stopped immediately first, so only the new one rains.
			RemoveRain(true);

			GameObject rainEmitterPrefab = Resources.Load(rainEmitterPrefabName) as GameObject;
			if(rainEmitterPrefab != null)
			{
				GameObject rainObj = Instantiate(rainEmitterPrefab);
				if(rainObj != null)
				{
					rainObj.name = "RainEmitter";
					rainObj.transform.parent = CityViewController.Instance.transform;
					rainObj.transform.localScale = Vector3.one;
					rainObj.transform.localPosition = Vector3.zero;
					rainObj.GetComponent<Rainfall>().StartRainfall();
				}
			}

			// The stop is scheduled even when the prefab failed to load; RemoveRain then finds
			// nothing.
			StartCoroutine(StopRaining());
		}

		void RemoveRain(bool immediately)
		{
			// Looks up the emitter by the name AddRain assigns.
			GameObject rainObj = GameObject.Find("RainEmitter");
			if(rainObj != null)
			{
				rainObj.GetComponent<Rainfall>().StopRainfall(immediately);
			}
		}

	}
}
