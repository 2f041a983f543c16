/*
 * A lazily created singleton that outlives scene loads and forwards analytics events. The first
 * access to Instance creates a "TTCommon" GameObject, and Awake keeps it across scenes. Each log
 * method turns its flat key/value arguments into a dictionary. LogEvent sends with false,
 * LogStartEvent with true, and LogEndEvent calls EndLogEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.dispatcher.eventdispatcher.api;
using TabTale.Analytics;

namespace TabTale.CityBuilders
{
	public class TTCommon : GameView 
	{
		[Inject]
		public IAnalyticsService analyticsService { get; set; }

		private static TTCommon _instance;
		
		public static TTCommon Instance
		{ 
			get 
			{
				if (_instance == null) 
				{
					_instance = new GameObject("TTCommon").AddComponent<TTCommon>();
				}
				
				return _instance;
			}
		}
		
		protected override void Awake ()
		{
			base.Awake();

			DontDestroyOnLoad(this.gameObject);
		}
		
		public void LogEvent(string eventName, params string[] keyValuePairs)
		{
			IDictionary<string, object> dict = new Dictionary<string, object>();

			// Arguments pair up as key then value; for example, ("Store", "Clicks", "Get_Free")
			// logs "Store" with {Clicks: Get_Free}. The count must be even and the keys unique, or
			// Add and the index throw.
			for (int i = 0; i < keyValuePairs.Length; i+= 2)
			{
				dict.Add(keyValuePairs[i], keyValuePairs[i + 1]);
			}

			analyticsService.LogEvent (eventName, dict, false);
		}
		
		public void LogStartEvent(string eventName, params string[] keyValuePairs)
		{
			IDictionary<string, object> dict = new Dictionary<string, object>();

			for (int i = 0; i < keyValuePairs.Length; i+= 2)
			{
				dict.Add(keyValuePairs[i], keyValuePairs[i + 1]);
			}

			analyticsService.LogEvent (eventName, dict, true);
		}
		
		public void LogEndEvent(string eventName, params string[] keyValuePairs)
		{
			IDictionary<string, object> dict = new Dictionary<string, object>();

			for (int i = 0; i < keyValuePairs.Length; i+= 2)
			{
				dict.Add(keyValuePairs[i], keyValuePairs[i + 1]);
			}

			analyticsService.EndLogEvent (eventName, dict);
		}
	}
}
