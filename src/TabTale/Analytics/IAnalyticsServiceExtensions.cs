/*
 * Lets callers log analytics events by passing parameters as a flat string list of alternating
 * keys and values. The list is paired up and turned into the dictionary that the IAnalyticsService
 * calls take. PairsFromList yields consecutive elements as key/value pairs, and the LogEvent and
 * LogEventBegin overloads all funnel into the timed variant.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Analytics
{
    #region Class: IAnalyticsServiceExtensions
	/// <summary>Provides extension methods to log analytics events from flat lists of key/value parameters.</summary>
    public static class IAnalyticsServiceExtensions
    {
		/// <summary>Logs an analytics event, with a list of parameters, the event can be timed.</summary>
		/// <param name="_this"></param>
		/// <param name="eventName"></param>
		/// <param name="timed"></param>
		/// <param name="eventParams"></param>
		public static void LogEvent(this IAnalyticsService _this, string eventName, bool timed, params string[] eventParams)
        {
            var pairs = eventParams.PairsFromList();
            // ToDictionary throws on a repeated key or a null key. Example:
            // "level","3","mode","hard" becomes {level: "3", mode: "hard"}, with each value boxed
            // as object.
            var parameters = pairs.ToDictionary(p => p.Key, p => (object)p.Value);
            _this.LogEvent(eventName, parameters, timed);
        }
		
		/// <summary>Logs an analytics event with a list of parameters.</summary>
        public static void LogEvent(this IAnalyticsService _this, string eventName, params string[] eventParams)
        {
            _this.LogEvent(eventName, false, eventParams);
        }
		
		/// <summary>Logs the beginning of an analytics event with a list of parameters.</summary>
        public static void LogEventBegin(this IAnalyticsService _this, string eventName, params string[] eventParams)
        {
            // Routes through the timed overload with timed set to true.
            _this.LogEvent(eventName, true, eventParams);
        }
		
		/// <summary>Logs the ending of a previously started analytics event with an optional list of parameters.</summary>
        public static void LogEventEnd(this IAnalyticsService _this, string eventName, params string[] eventParams)
        {
            var pairs = eventParams.PairsFromList();
            var parameters = pairs.ToDictionary(p => p.Key, p => (object)p.Value);
            // Pairs the parameters the same way as LogEvent, but hands them to EndLogEvent
            // instead.
            _this.EndLogEvent(eventName, parameters);
        }
    }
    #endregion
}
#region Class: KeyValuePairsUtils
namespace TabTale
{
    public static class KeyValuePairsUtils
    {
        public static IEnumerable<KeyValuePair<T, T>> PairsFromList<T>(this IEnumerable<T> _this)
        {
            using (var inner = _this.GetEnumerator())
            {
                while (inner.MoveNext())
                {
                    var key = inner.Current;
                    // An element with no partner ends the sequence unpaired, so a list of five
                    // items yields two pairs and drops the last one. Pairs are produced lazily,
                    // one per enumeration step.
                    if (inner.MoveNext())
                    {
                        var value = inner.Current;
                        yield return new KeyValuePair<T, T>(key, value);
                    }
                }
            }
        }
    }
}
#endregion
