// Stand-in for Unity Analytics (UnityEngine.Analytics, the engine's analytics module): CustomEvent records each event with its data in a list (recordedEvents, stand-in only) instead of sending it. Not the real library; see README.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok = 0,
		NotInitialized = 1,
		AnalyticsDisabled = 2,
		TooManyItems = 3,
		SizeLimitReached = 4,
		TooManyRequests = 5,
		InvalidData = 6,
		UnsupportedPlatform = 7,
	}

	public static class Analytics
	{
		/// <summary>Stand-in only: the events sent, in order (name, data).</summary>
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> recordedEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			recordedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, new Dictionary<string, object>(eventData)));
			// Always Ok in this stub; Unity can return a failure result.
			return AnalyticsResult.Ok;
		}
	}
}
