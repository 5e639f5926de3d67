/*
 * Analytics calls that only write to the Unity log, plus a count of chests kept in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DRARITEC.Statistics
{
    // Analytics sink: events go to the log.
    public static class StatsCollector
    {
        public static void LogEvent(string eventName, Dictionary<string, string> parameters = null)
        {
            // Null parameters give the bare event name; otherwise the pairs follow as " key=value,
            // key=value", for example "[Stats] Win level=3".
            var text = parameters == null ? string.Empty
                : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value).ToArray());
            Debug.Log("[Stats] " + eventName + text);
        }

        public static void BeginTimedEvent(string eventName)
        {
            Debug.Log("[Stats] begin " + eventName);
        }

        public static void SaveChestGained()
        {
            // GetInt gives 0 for a missing key, so the first chest logs a count of 1.
            var count = PlayerPrefs.GetInt("ChestsGained") + 1;
            PlayerPrefs.SetInt("ChestsGained", count);
            LogEvent("Chests_gained", new Dictionary<string, string> { { "count", count.ToString() } });
        }
    }
}
