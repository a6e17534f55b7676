// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics, AnalyticsResult): custom events are recorded in
// memory (Analytics.RecordedEvents) and printed; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public class AnalyticsEventRecord
    {
        public string name;
        public Dictionary<string, object> data;
    }

    public static class Analytics
    {
        public static readonly List<AnalyticsEventRecord> RecordedEvents = new List<AnalyticsEventRecord>();

        /// <summary>
        /// Always returns Ok; Unity's CustomEvent can also return other results, such as
        /// NotInitialized or TooManyItems.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Dictionary<string, object> copy = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
            RecordedEvents.Add(new AnalyticsEventRecord { name = customEventName, data = copy });
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> kv in copy) parts.Add(kv.Key + "=" + kv.Value);
            Debug.Log("[Analytics] " + customEventName + " {" + string.Join(", ", parts.ToArray()) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
