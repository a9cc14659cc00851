// Stand-ins for the AppsFlyer and Facebook SDKs' Unity scripts (analytics): they log what they are given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { Debug.Log("AppsFlyer.setAppsFlyerKey: " + key); }
    public static void setIsDebug(bool isDebug) { Debug.Log("AppsFlyer.setIsDebug: " + isDebug); }
    public static void setAppID(string appID) { Debug.Log("AppsFlyer.setAppID: " + appID); }
    public static void init(string devKey) { Debug.Log("AppsFlyer.init: " + devKey); }

    /// <summary>
    /// Unlike the AppsFlyer plugin, which reports this in-app event to AppsFlyer, this stub only
    /// writes it to the Unity console.
    /// </summary>
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("AppsFlyer.trackRichEvent: " + eventName + " " + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value)));
    }
}

namespace Facebook.Unity
{
    public static class FB
    {
        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            string extras = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Debug.Log("FB.LogPurchase: " + logPurchase + " " + currency + " " + extras);
        }
    }
}
