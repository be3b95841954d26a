// Stand-in for UnityEngine.Analytics (Unity engine): nothing is sent; every call answers AnalyticsDisabled.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only Ok and AnalyticsDisabled exist here; Unity's enum also has values such as
    /// NotInitialized and InvalidData.
    /// </summary>
    public enum AnalyticsResult { Ok = 0, AnalyticsDisabled = 2 }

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
