// Stand-in for the Audience Network SDK's Unity scripts (an ad service): an ad loads at once, is
// shown with its impression, and an interstitial closes at once.
using System;
using UnityEngine;

namespace AudienceNetwork
{
    public enum AdSize { BANNER_HEIGHT_50, BANNER_HEIGHT_90, RECTANGLE_HEIGHT_250 }

    public static class AdSettings
    {
        public static void AddTestDevice(string deviceID) { Debug.Log("AdSettings.AddTestDevice: " + deviceID); }
    }

    public class InterstitialAd : IDisposable
    {
        public string PlacementId { get; private set; }
        public Action InterstitialAdDidLoad, InterstitialAdWillLogImpression, InterstitialAdDidClick, InterstitialAdDidClose;
        public Action<string> InterstitialAdDidFailWithError;

        public InterstitialAd(string placementId) { PlacementId = placementId; }
        public void Register(GameObject gameObject) { }
        public void LoadAd() { InterstitialAdDidLoad?.Invoke(); }

        public bool Show()
        {
            Debug.Log("InterstitialAd.Show: " + PlacementId);
            InterstitialAdWillLogImpression?.Invoke();
            InterstitialAdDidClose?.Invoke();
            return true;
        }

        /// <summary>
        /// Empty here; in the SDK, Dispose releases the native ad.
        /// </summary>
        public void Dispose() { }
    }

    public class AdView : IDisposable
    {
        public string PlacementId { get; private set; }
        public Action AdViewDidLoad, AdViewWillLogImpression, AdViewDidClick, AdViewDidFinishClick;
        public Action<string> AdViewDidFailWithError;

        public AdView(string placementId, AdSize size) { PlacementId = placementId; }
        public void Register(GameObject gameObject) { }
        public void LoadAd() { AdViewDidLoad?.Invoke(); }

        /// <summary>
        /// Only logs and reports the impression here; the SDK places the banner on screen at y.
        /// </summary>
        public bool Show(double y)
        {
            Debug.Log("AdView.Show: " + PlacementId + " at " + y);
            AdViewWillLogImpression?.Invoke();
            return true;
        }

        public void Dispose() { }
    }
}

namespace AudienceNetwork.Utility
{
    internal interface IAdUtilityBridge
    {
        double deviceWidth();
        double deviceHeight();
        double width();
        double height();
        double convert(double deviceSize);
        void prepare();
    }

    /// <summary>The Android bridge: the screen's metrics, in pixels and density-independent points.</summary>
    internal class AdUtilityBridgeAndroid : AdUtilityBridge
    {
        public override double deviceWidth() { return Screen.width; }
        public override double deviceHeight() { return Screen.height; }
        public override double width() { return convert(deviceWidth()); }
        public override double height() { return convert(deviceHeight()); }
        public override double convert(double deviceSize) { return deviceSize / (Screen.dpi / 160.0); }
    }
}
