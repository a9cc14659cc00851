// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service: once initialized every
// placement is ready, and a shown ad finishes at once and calls back.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            Debug.Log("Advertisement.Initialize: " + gameId + ", test mode " + testMode);
            isInitialized = true;
        }

        public static bool IsReady() { return isInitialized; }
        public static bool IsReady(string placementId) { return isInitialized; }

        public static void Show(ShowOptions options) { Show(null, options); }
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Advertisement.Show: " + (placementId ?? "default placement"));
            if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
        }
    }
}
