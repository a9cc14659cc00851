// Stand-in for the AdColony SDK's Unity scripts (an ad service): configuring reports the zones,
// a request gives a new interstitial, a shown ad opens and closes; the callbacks run on the next frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace AdColony
{
    public enum AdOrientationType { AdColonyOrientationPortrait, AdColonyOrientationLandscape, AdColonyOrientationAll }

    public class AppOptions
    {
        public bool DisableLogging;
        public AdOrientationType AdOrientation;
    }

    public class AdOptions
    {
        public bool ShowPrePopup;
        public bool ShowPostPopup;
    }

    public class Zone
    {
        public string Identifier;
    }

    public class Ads : MonoBehaviour
    {
        public static event Action<List<Zone>> OnConfigurationCompleted;
        public static event Action<InterstitialAd> OnRequestInterstitial;
        public static event Action OnRequestInterstitialFailed;
        public static event Action<InterstitialAd> OnOpened;
        public static event Action<InterstitialAd> OnClosed;
        public static event Action<InterstitialAd> OnExpiring;

        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static Ads shared;

        /// <summary>The SDK's object in the scene; actions queued on it run on the next frame.</summary>
        public static Ads SharedGameObject
        {
            get
            {
                if (shared == null) shared = new GameObject("AdColony").AddComponent<Ads>();
                return shared;
            }
        }

        public void EnqueueAction(Action action) { queue.Enqueue(action); }

        void Update()
        {
            while (queue.TryDequeue(out Action action)) action();
        }

        public static void Configure(string appId, AppOptions appOptions, params string[] zoneIds)
        {
            Debug.Log("AdColony.Configure: " + appId + " zones " + string.Join(",", zoneIds));
            var zones = new List<Zone>();
            foreach (string id in zoneIds) zones.Add(new Zone { Identifier = id });
            SharedGameObject.EnqueueAction(() => OnConfigurationCompleted?.Invoke(zones));
        }

        public static void RequestInterstitialAd(string zoneId, AdOptions adOptions)
        {
            var values = new Hashtable { { "zone_id", zoneId }, { "id", Guid.NewGuid().ToString() }, { "expired", false } };
            // Every request succeeds here, so OnRequestInterstitialFailed and OnExpiring are never
            // raised; the SDK raises them when no ad is filled or an ad expires.
            SharedGameObject.EnqueueAction(() => OnRequestInterstitial?.Invoke(new InterstitialAd(values)));
        }

        public static void ShowAd(InterstitialAd ad)
        {
            Debug.Log("AdColony.ShowAd: " + ad.ZoneId);
            // The ad opens and closes on the same frame here; the SDK keeps it on screen until the
            // player closes it.
            SharedGameObject.EnqueueAction(() => { OnOpened?.Invoke(ad); OnClosed?.Invoke(ad); });
        }

        public static void DestroyAd(string id) { Debug.Log("AdColony.DestroyAd: " + id); }
    }
}
