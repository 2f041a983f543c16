/*
 * Schedules rain against a deadline in Unix seconds. SetTimer arms the deadline and makes sure a
 * RainTimerLoop exists to call Update each frame. Update dispatches RainStartSignal once the
 * deadline passes, and isRaining follows the start and stop signals.
 */
using UnityEngine;
using System;

namespace TabTale.CityBuilders
{
	public class RainTimer
	{
		public const int rainInterval = 60;
		public const int rainDuration = 15;

		private int timeOfNextRain;
		private bool timersUp;
		private bool isRaining;

		[Inject]
		public RainStartSignal rainStartSignal { get; set; }
		[Inject]
		public RainStopSignal rainStopSignal { get; set; }

		[PostConstruct]
		public void Init()
		{
			rainStartSignal.AddListener(OnRainStart);
			rainStopSignal.AddListener(OnRainStop);
		}
			
		public void Update()
		{
			// timersUp stops repeated dispatches until SetTimer or Cancel changes it.
			if(!timersUp) 
			{
				int timeRemaining = timeOfNextRain - GetCurrentTimestamp();
				if(timeRemaining <= 0)
				{
					timeRemaining = 0;
					timersUp = true;
					rainStartSignal.Dispatch();
				}
			}
		} 
			
		/// <summary>
		/// The deadline is now plus remainingSeconds, so SetTimer() at timestamp 1000 fires on the
		/// first tick at or after 1060. The deadline uses wall-clock time, so time while nothing
		/// ticks still counts.
		/// </summary>
		public void SetTimer(int remainingSeconds = rainInterval)
		{
			timeOfNextRain = GetCurrentTimestamp() + remainingSeconds;
			timersUp = false;
		
			AddTimerLoop();
		}

		/// <summary>
		/// Disarms the timer and asks for an immediate stop of any rain.
		/// </summary>
		public void Cancel()
		{
			timersUp = true;
			rainStopSignal.Dispatch(true);
		}

		public bool IsRaining()
		{
			return isRaining;
		}

		/// <summary>
		/// Reuses an object named RainTimer if one exists and adds RainTimerLoop only if it is
		/// missing, so repeated SetTimer calls create no duplicates.
		/// </summary>
		private void AddTimerLoop()
		{
			GameObject rainTimerLoopObj = GameObject.Find("RainTimer");
			if(rainTimerLoopObj == null)
			{
				rainTimerLoopObj = new GameObject();
				rainTimerLoopObj.name = "RainTimer";
			}
			if(rainTimerLoopObj.GetComponent(typeof(RainTimerLoop)) == null)
			{
				rainTimerLoopObj.AddComponent(typeof (RainTimerLoop));
			}				
		}

		private int GetCurrentTimestamp()
		{
			DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Whole seconds since 1970 UTC; the fraction is truncated by the int cast.
			int cTimestamp = (int)(DateTime.UtcNow - epochStart).TotalSeconds;
			return cTimestamp;
		}

		private void OnRainStart()
		{
			isRaining = true;
		}

		private void OnRainStop(bool immediately)
		{
			isRaining = false;
		}

	}
}
