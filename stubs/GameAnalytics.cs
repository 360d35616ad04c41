// Stand-in for the GameAnalytics SDK: design events are logged and kept, not sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static List<string> SentEvents = new List<string>();

        public static void Initialize() { }

        public static void NewDesignEvent(string eventName)
        {
            Debug.Log("GameAnalytics event: " + eventName);
            SentEvents.Add(eventName);
        }
    }
}
