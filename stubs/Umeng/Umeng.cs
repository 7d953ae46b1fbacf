// Stand-in for the UMeng analytics SDK (Umeng.Analytics, Umeng.GA): there is no analytics
// service here, so each call is recorded in the log ("[Umeng] Analytics.method(arg, ...)").
namespace Umeng
{
    public static class Analytics
    {
        internal static void Record(string call, params object[] args)
        {
            UnityEngine.Debug.Log(string.Format("[Umeng] {0}({1})", call, string.Join(", ", args)));
        }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId) { Record("Analytics.StartWithAppKeyAndChannelId", appKey, channelId); }
        public static void SetLogEnabled(bool value) { Record("Analytics.SetLogEnabled", value); }
        public static void onPause() { Record("Analytics.onPause"); }
        public static void onResume() { Record("Analytics.onResume"); }
        public static void onKillProcess() { Record("Analytics.onKillProcess"); }
        public static void Event(string eventId) { Record("Analytics.Event", eventId); }
        public static void Event(string eventId, string label) { Record("Analytics.Event", eventId, label); }
    }

    public static class GA
    {
        public static void StartLevel(string level) { Analytics.Record("GA.StartLevel", level); }
        public static void FinishLevel(string level) { Analytics.Record("GA.FinishLevel", level); }
    }
}
