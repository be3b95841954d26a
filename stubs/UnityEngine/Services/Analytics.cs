// Stand-in for UnityEngine.Analytics (Unity engine): nothing is sent; every call answers AnalyticsDisabled.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId) { return AnalyticsResult.AnalyticsDisabled; }
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult TutorialStart(string tutorialId, IDictionary<string, object> eventData = null) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult TutorialComplete(string tutorialId, IDictionary<string, object> eventData = null) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult LevelStart(int levelIndex, IDictionary<string, object> eventData = null) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult LevelComplete(int levelIndex, IDictionary<string, object> eventData = null) { return AnalyticsResult.AnalyticsDisabled; }
    }
}
