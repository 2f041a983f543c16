// Stand-in for the publishing SDK's analytics (TabTale.Analytics): every event is written to the log.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Analytics
{
    public interface IAnalyticsService
    {
        void LogEvent(string eventName, IDictionary<string, object> eventParams, bool timed);
        void EndLogEvent(string eventName, IDictionary<string, object> eventParams);

        // Alternating keys and values (an odd last key is dropped), logged as an untimed event.
        void LogEvent(string eventName, params string[] eventParams)
        {
            var dict = new Dictionary<string, object>();
            for (int i = 0; i + 1 < eventParams.Length; i += 2) dict[eventParams[i]] = eventParams[i + 1];
            LogEvent(eventName, dict, false);
        }
    }

    public class AnalyticsService : IAnalyticsService
    {
        public void LogEvent(string eventName, IDictionary<string, object> eventParams, bool timed)
        {
            Debug.Log("Analytics: " + (timed ? "begin " : "") + eventName + Format(eventParams));
        }

        public void EndLogEvent(string eventName, IDictionary<string, object> eventParams)
        {
            Debug.Log("Analytics: end " + eventName + Format(eventParams));
        }

        static string Format(IDictionary<string, object> eventParams)
        {
            if (eventParams == null || eventParams.Count == 0) return "";
            return " {" + string.Join(", ", eventParams.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }
}
