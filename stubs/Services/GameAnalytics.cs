// Stand-in for the GameAnalytics SDK's analytics service: each event is written as one line.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void Initialize()
        {
        }

        public static void NewDesignEvent(string eventName) => Debug.Log("GameAnalytics: design " + eventName);

        public static void NewDesignEvent(string eventName, float eventValue) => Debug.Log("GameAnalytics: design " + eventName + " " + eventValue);

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02) =>
            Debug.Log("GameAnalytics: progression " + progressionStatus + " " + progression01 + " " + progression02);
    }
}
