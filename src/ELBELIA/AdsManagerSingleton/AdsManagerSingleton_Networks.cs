/*
 * Adapters here plug several ad and analytics SDKs into the shared AdNetwork base: AdColony
 * interstitial video, AppsFlyer tracking, Audience Network interstitials and banners, and
 * NetworkRalnolor, which picks image and corner items from configuration dictionaries.
 * NetworkFlurry, NetworkGoogle and NetworkTapjoy add nothing to the base. The ad adapters follow
 * one pattern: the Init methods set up the SDK and start loading, IsAdAvailable reads the cached
 * load state, and PlayAd shows the ad and stores the place in startedPlaceId. The SDK's close
 * callback then passes that place to AdFinished and clears it. NetworkRalnolor keeps its show,
 * chance and run counters in PlayerPrefs, so its choices persist across sessions.
 */
#region OFFLINE ADS MANAGER

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using AudienceNetwork;

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Keeps at most one loaded AdColony interstitial in Ad and spreads requests over the
    /// configured zones in turn; every load, expiry and close goes through the SDK's static events,
    /// which InitVideo subscribes to.
    /// </summary>
    public class NetworkAdColony3 : AdNetwork
    {
        private string _appId;
        /// <summary>
        /// Zone identifiers to request from; replaced by the SDK's reported zones once
        /// configuration completes.
        /// </summary>
        private string[] _zones;
        /// <summary>
        /// Index of the zone the next RequestAd uses; it wraps back to 0 after the last zone.
        /// </summary>
        private int zoneIndex;
        
        /// <summary>
        /// Set after the first Configure call from either Init method, so later calls can skip
        /// configuring again.
        /// </summary>
        private bool configured;
        private AdColony.InterstitialAd Ad;
        
        /// <summary>
        /// Retry budget for failed requests. It is only decremented, so over the object's lifetime
        /// at most two failures trigger a new request.
        /// </summary>
        private int failsCount = 2;
        
        public NetworkAdColony3(NetworkParams[] parameters) : base(parameters)
        {
            
        }
        
        /// <summary>
        /// Configures the SDK with an empty zone list, so no ads are requested from this path;
        /// parameters[0] must hold the app id.
        /// </summary>
        public override void InitTracking(string[] parameters)
        {
            if (configured) return;
            this._appId = parameters[0];
            this._zones = new string[] { };
            DebugLog("Init Tracking with appId: " + _appId);
            AdColony.AppOptions appOptions = new AdColony.AppOptions();
            appOptions.DisableLogging = !enableTestMode;
            appOptions.AdOrientation = AdColony.AdOrientationType.AdColonyOrientationAll;
            AdColony.Ads.Configure(_appId, appOptions, _zones);
            configured = true;
        }
        
        public override void InitVideo(string[] parameters)
        {
            // Skips only when a configuration with zones already exists. If InitTracking ran
            // first, _zones is empty, so InitVideo still runs, adds the zones and registers the
            // event handlers.
            if (configured && _zones.Length > 0) return;
            _appId = parameters[0];
            // Parameter layout is [appId, zone1, zone2, ...]. For example, three parameters give
            // two zones, copied from indexes 1 and 2.
            _zones = new string[parameters.Length - 1];
            for (var ii = 0; ii < _zones.Length; ii++) {
                _zones[ii] = parameters[ii + 1];
            }
            DebugLog("Init Video with appId: " + _appId);
            // When configuration completes, the SDK's list of active zones replaces _zones, the
            // rotation restarts at 0 and the first ad is requested. A null or empty list leaves
            // _zones as it was and requests nothing.
            AdColony.Ads.OnConfigurationCompleted += (delegate(List<AdColony.Zone> zones_) {
                DebugLog(" Ads.OnConfigurationCompleted called");
                if (zones_ == null || zones_.Count <= 0) {
                    DebugLog(" Configure Failed");
                    return;
                }
                DebugLog(" Configure Succeeded.");
                this._zones = new string[zones_.Count];
                // The loop runs backwards but writes each identifier to the same index, so _zones
                // keeps the SDK's order.
                for (int ii = zones_.Count - 1; ii >= 0; ii--) {
                    DebugLog("active zone: " + zones_[ii].Identifier);
                    this._zones[ii] = zones_[ii].Identifier;
                }
                zoneIndex = 0;
                RequestAd();
            });
            // The loaded ad is cached here; IsAdAvailable and PlayAd read it from this field.
            AdColony.Ads.OnRequestInterstitial += (delegate(AdColony.InterstitialAd ad_) {
                DebugLog("Ads.OnRequestInterstitial called");
                Ad = ad_;
            });
            // Each failure requests again from the next zone while the budget lasts. With the
            // initial value of 2, the third failure stops the retries.
            AdColony.Ads.OnRequestInterstitialFailed += (delegate() {
                DebugLog("Ads.OnRequestInterstitialFailed called");
                if (this.failsCount > 0) {
                    this.failsCount--;
                    this.RequestAd();
                }
            });
            AdColony.Ads.OnOpened += delegate(AdColony.InterstitialAd ad_) {
                DebugLog("Ads.OnOpened called");
            };
            // Reports the finished place only when PlayAd started it, then preloads the next ad
            // for the following PlayAd.
            AdColony.Ads.OnClosed += delegate(AdColony.InterstitialAd ad_) {
                DebugLog("Ads.OnClosed called, expired: " + ad_.Expired);
                if (startedPlaceId != null) {
                    AdFinished(startedPlaceId);
                    startedPlaceId = null;
                }
                RequestAd();
            };
            // Requests a replacement before the current ad expires. RequestAd clears Ad first, so
            // the video reads as unavailable until OnRequestInterstitial delivers the new one.
            AdColony.Ads.OnExpiring += delegate(AdColony.InterstitialAd ad_) {
                DebugLog("Ads.OnExpiring called");
                RequestAd();
            };
            // Uses the same app options as InitTracking, so logging is enabled only in test mode.
            AdColony.AppOptions appOptions = new AdColony.AppOptions();
            appOptions.DisableLogging = !enableTestMode;
            appOptions.AdOrientation = AdColony.AdOrientationType.AdColonyOrientationAll;
            AdColony.Ads.Configure(_appId, appOptions, _zones);
            configured = true;
        }
        
        /// <summary>
        /// Clears the cached ad and asks for one from the current zone, then advances the rotation.
        /// With three zones and zoneIndex 2, zones[2] is requested and zoneIndex wraps to 0.
        /// </summary>
        private void RequestAd()
        {
            DebugLog("Request Ad");
            // Clearing the ad before the request means nothing is shown from a stale ad while the
            // request is in progress; with no zones the method stops here and Ad stays null.
            Ad = null;
            if (_zones.Length == 0) {
                return;
            }
		    AdColony.AdOptions options = new AdColony.AdOptions();
		    options.ShowPrePopup = false;
		    options.ShowPostPopup = false;
            AdColony.Ads.RequestInterstitialAd(_zones[zoneIndex], options);
            zoneIndex++;
            if (zoneIndex >= _zones.Length) {
                zoneIndex = 0;
            }
        }
        
        /// <summary>
        /// Recognises only the "video" type; any other adType returns false.
        /// </summary>
        public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
        {
            bool returnValue = false;
            switch (adType) {
            case "video":
                // An ad counts as available only while it is loaded and not yet expired.
                returnValue = Ad != null && !Ad.Expired;
                if (!returnValue) DebugLog("Video is NOT available");
                else DebugLog("Video is available");
                break;
            }
            return returnValue;
        }

        /// <summary>
        /// Shows the cached ad only if IsAdAvailable passes; the ad stays in Ad until OnClosed or
        /// OnExpiring requests a new one.
        /// </summary>
        public override bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null)
        {
            bool returnValue = false;
            switch (adType) {
            case "video":
                if (IsAdAvailable(placeId, adType)) {
                    DebugLog("Play Video");
                    returnValue = true;
                    AdColony.Ads.ShowAd(Ad);
                    // Remembered so the OnClosed handler can report this place to AdFinished.
                    startedPlaceId = placeId;
                } else DebugLog("Can't Play Video Not Available");
                break;
            }
            return returnValue;
        }
    }
}
#endregion

#region AF ANALYTICS

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Tracking-only adapter that passes the keys to the AppsFlyer SDK and defines no ad types of
    /// its own.
    /// </summary>
    public class NetworkAppsFlyer : AdNetwork
    {
        public string _apiKey;
        public string _appId;
        public string _devKey;
        
        private bool configured;
        
        public NetworkAppsFlyer(NetworkParams[] parameters) : base(parameters)
        {
            
        }
        /// <summary>
        /// Expects [apiKey, appId, devKey]. With fewer than three entries it returns without
        /// setting configured, so a later call with full parameters can still initialise.
        /// </summary>
        public override void InitTracking(string[] parameters)
        {
            if (configured) return;
            if (parameters.Length < 3) {
                return;
            }
            _apiKey = parameters[0];
            _appId = parameters[1];
            DebugLog("Init Tracking with api key: " + _apiKey + ", app id: " + _appId);
            // The key and app id are set before init is called with the dev key; debug mode
            // follows enableTestMode.
            AppsFlyer.setAppsFlyerKey(_apiKey);
            AppsFlyer.setIsDebug(enableTestMode);
            AppsFlyer.setAppID(_appId);
            _devKey = parameters[2];
            AppsFlyer.init(_devKey);
            configured = true;
        }
    }
}
#endregion

#region FACE BOOK ADS

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Wraps Audience Network interstitials ("image") and a 50-pixel-high banner ("banner"). Each
    /// is loaded once at init, and the interstitial is reloaded after every close.
    /// </summary>
    public class NetworkFacebook : AdNetwork
    {
        /// <summary>
        /// GameObject passed to Register on every interstitial and banner that is created.
        /// </summary>
        private GameObject _handler;
        
        private string _imagePlacementId;
        private InterstitialAd interstitialAd;
        /// <summary>
        /// Set by the load callback and cleared in PlayAd, so each loaded interstitial is shown at
        /// most once.
        /// </summary>
        private bool _imageLoaded;

        private string _bannerPlacementId;
        private string _bPosition;
        private AdView bannerAdView;
        /// <summary>
        /// Set when the banner loads and never cleared here, so a loaded banner can be shown again
        /// on later PlayAd calls.
        /// </summary>
        private bool _bannerLoaded;
        
        /// <summary>
        /// Registers the test devices only in test mode, then hands the parameters to the base
        /// Initialize.
        /// </summary>
        public NetworkFacebook(GameObject handler, NetworkParams[] parameters)
        {
            _handler = handler;
            if(enableTestMode)
            {
                AudienceNetwork.AdSettings.AddTestDevice("TEST_DEVICE_ID_1");
                AudienceNetwork.AdSettings.AddTestDevice("TEST_DEVICE_ID_2");
            }
            Initialize(parameters);
        }
        
        /// <summary>
        /// parameters[0] is the interstitial placement id; a null or empty id logs the problem and
        /// leaves interstitialAd null, so "image" stays unavailable.
        /// </summary>
        public override void InitImage(string[] parameters)
        {
            _imagePlacementId = parameters[0];
            DebugLog("Init Image with imagePlacementId: " + _imagePlacementId);
            if (string.IsNullOrEmpty(_imagePlacementId)) {
                DebugLog("Failed to initialize Image. placementId is null or empty.");
                return;
            }

            InitImageWithUnitId(_imagePlacementId);
        }
        
        /// <summary>
        /// Expects [placementId, position]; parameters[1] is read before the id check, so the array
        /// needs two entries.
        /// </summary>
        public override void InitBanner(string[] parameters)
        {
            _bannerPlacementId = parameters[0];
            _bPosition = parameters[1];
            DebugLog("Init Image with bannerPlacementId: " + _bannerPlacementId);
            if (string.IsNullOrEmpty(_bannerPlacementId)) {
                DebugLog("Failed to initialize Banner. placementId is null or empty.");
                return;
            }

            InitBannerWithUnitId(_bannerPlacementId, _bPosition);
        }

        public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
        {
            bool returnValue = false;
            switch (adType) {
            case "image":
                // Both checks are needed: the failure callback nulls interstitialAd, and a freshly
                // created ad is not shown until its load callback fires.
                returnValue = interstitialAd != null && _imageLoaded;
                if (!returnValue) DebugLog("Image is NOT available.");
                else DebugLog("Image is available.");
                break;
            case "banner":
                returnValue = bannerAdView != null && _bannerLoaded;
                if (!returnValue) DebugLog("Banner is NOT available.");
                else DebugLog("Banner is available.");
                break;
            }
            return returnValue;
        }

        public override bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null)
        {
            bool returnValue = false;
            switch (adType) {
            case "image":
                // _imageLoaded is cleared before Show, so another PlayAd before the close callback
                // returns false instead of showing the same ad twice.
                if (interstitialAd != null && _imageLoaded) {
                    DebugLog("Image Show");
                    returnValue = true;
                    startedPlaceId = placeId;
                    _imageLoaded = false;
                    interstitialAd.Show();
                }
                break;
            case "banner":
                if (bannerAdView != null && _bannerLoaded) {
                    DebugLog("Banner Show");
                    returnValue = true;
                    startedPlaceId = placeId;
                    bannerAdView.Show(100);
                }
                break;
            }
            return returnValue;
        }

        /// <summary>
        /// Creates an interstitial for the placement, wires its callbacks and starts loading. The
        /// close callback calls this method again, so a new ad is always loading after each show,
        /// while a load failure disposes the ad and does not retry.
        /// </summary>
        private void InitImageWithUnitId(string adUnitId)
        {
            DebugLog("Initialize Image using placementId: " + adUnitId);
            interstitialAd = new InterstitialAd (adUnitId);
            // Register the appropriate event handlers.
            interstitialAd.Register (_handler);
            interstitialAd.InterstitialAdDidLoad = (delegate() {
                DebugLog("Image ad loaded.");
                _imageLoaded = true;
            });
            interstitialAd.InterstitialAdDidFailWithError = (delegate(string error) {
                DebugLog("Image ad failed to load with error: " + error);
                // After disposal the field is nulled so IsAdAvailable and PlayAd see no ad.
                interstitialAd.Dispose();
                interstitialAd = null;
            });
            interstitialAd.InterstitialAdWillLogImpression = (delegate() {
                DebugLog("Image ad logged impression.");
            });
            interstitialAd.InterstitialAdDidClick = (delegate() {
                DebugLog("Image ad clicked.");
            });
            // Reports the finished place first, then disposes the closed ad and rebuilds from the
            // stored _imagePlacementId to preload the next one.
            interstitialAd.InterstitialAdDidClose = (delegate() {
                DebugLog("Image ad closed.");
                if (startedPlaceId != null) {
                    AdFinished(startedPlaceId);
                    startedPlaceId = null;
                }
                interstitialAd.Dispose();
                InitImageWithUnitId(_imagePlacementId);
            });
            interstitialAd.LoadAd ();
        }
        
        /// <summary>
        /// Creates and loads the banner once. A load failure disposes it and sets the field to
        /// null, with no reload, so "banner" stays unavailable afterwards.
        /// </summary>
        private void InitBannerWithUnitId(string placementId, string bPosition)
        {
            Debug.Log("Initialize Banner using placementId: " + placementId);
            bannerAdView = new AdView(placementId, AdSize.BANNER_HEIGHT_50);

            // Register the banner's event handlers.
            bannerAdView.Register(_handler);
            bannerAdView.AdViewDidLoad = (delegate() {
                DebugLog("Banner loaded.");
                _bannerLoaded = true;
            });
            bannerAdView.AdViewDidFailWithError = (delegate(string error) {
                DebugLog("Banner failed to load with error: " + error);
                bannerAdView.Dispose();
                bannerAdView = null;
            });
            bannerAdView.AdViewWillLogImpression = (delegate() {
                DebugLog("Banner logged impression.");
            });
            bannerAdView.AdViewDidClick = (delegate() {
                DebugLog("Banner clicked.");
            });
            bannerAdView.AdViewDidFinishClick = (delegate() {
                DebugLog("Banner finish click.");
            });
            bannerAdView.LoadAd();
        }
    }
}
#endregion

#region FLURRY ADS

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Adds no behaviour to AdNetwork, and its constructor receives no network parameters.
    /// </summary>
    public class NetworkFlurry : AdNetwork
    {
        public NetworkFlurry()
        {
            
        }
    }
}
#endregion

#region GOOGLE ADS

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Adds no behaviour to AdNetwork, and its constructor receives no network parameters.
    /// </summary>
    public class NetworkGoogle : AdNetwork
    {
        public NetworkGoogle()
        {
            
        }
    }
}
#endregion

#region RALNOLOR ADS

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Shows locally stored pictures ("image" full screen, "corner" overlays) chosen from
    /// configured item dictionaries. Items are filtered by place, app version, show limits, run
    /// counters and file presence, ranked by priority, and rotated by per-item chance counters kept
    /// in PlayerPrefs.
    /// </summary>
    public class NetworkRalnolor : AdNetwork
    {
        /// <summary>
        /// Maps an ad type ("image", "corner") to its items. Each item is a dictionary with keys
        /// such as hmItemId, pic, base, action, places, version, max, chance, runs, priority,
        /// close, disable and delay.
        /// </summary>
        private Dictionary<string, List<Dictionary<string, string>>> _hmData;
        /// <summary>
        /// Global settings used as fallbacks for items, among them reset, c_time, affTkn, cmpTkn,
        /// disable and delay.
        /// </summary>
        private Dictionary<string, string> _hmSettings;
        /// <summary>
        /// Controllers currently on screen. Items shown by them are excluded from selection, and
        /// CancelAds closes them all; the capacity of 5 is only an initial size.
        /// </summary>
        private List<HMImageController> hmItems = new List<HMImageController>(5);

        public NetworkRalnolor(Dictionary<string, string> hmSettings, Dictionary<string, List<Dictionary<string, string>>> hmData, NetworkParams[] parameters)
        {
            _hmSettings = hmSettings;
            _hmData = hmData;
            // A reset value of 1 wipes the stored per-item counters before Initialize runs the
            // Init methods.
            if (_hmSettings.ContainsKey("reset") && _hmSettings["reset"].ToInt() == 1) {
                ResetAllSettings();
            }
            Initialize(parameters);
        }
        
        /// <summary>
        /// Prefetches the item each of five fixed places would pick, with checkFile false so items
        /// whose picture is not downloaded yet still qualify. Selection can reset chance counters
        /// as a side effect.
        /// </summary>
        public override void InitImage(string[] parameters)
        {
            if (!_hmData.ContainsKey("image") || _hmData["image"].Count == 0) {
                return;
            }
            string[] places = new string[]{"p_watch_image", "p_game_over", "p_startup", "p_return_main", "p_alert"};
            List<Dictionary<string, string>> hmImagesToDownload = new List<Dictionary<string, string>>(places.Length);
            foreach (string place in places) {
                Dictionary<string, string> hmData = HasHmItemToShow("image", place, false);
                // Contains compares references, so one item chosen for several places is queued
                // once.
                if (hmData != null && !hmImagesToDownload.Contains(hmData)) {
                    hmImagesToDownload.Add(hmData);
                }
            }
            DownloadImages(hmImagesToDownload);
        }

        /// <summary>
        /// Downloads the pictures of all corner items up front, without any eligibility filtering.
        /// </summary>
        public override void InitCorner(string[] parameters)
        {
            if (!_hmData.ContainsKey("corner") || _hmData["corner"].Count == 0) {
                return;
            }
            DownloadImages(_hmData["corner"]);
        }
        
        /// <summary>
        /// incrementRuns counts this request as a run of the place before eligibility is checked,
        /// so availability checks drive the run-based rules.
        /// </summary>
        public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
        {
            return HasHmItemToShow(adType, placeId, true, incrementRuns) != null;
        }
        
        public override bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null)
        {
            DebugLog("PlayAd: " + adType);
            bool returnValue = ShowHmItem(adType, placeId, parameters);
            // Corners do not set startedPlaceId, so only image items lead to an AdFinished call
            // when they close.
            if (adType != "corner" && returnValue) {
                startedPlaceId = placeId;
            }
            return returnValue;
        }
        
        public override void CancelAds()
        {
            // Iterating from the end keeps the indexes valid if closing a controller removes it
            // from hmItems through HmItemClosed.
            for (int ii = hmItems.Count - 1; ii >= 0; ii--) {
                HMImageController hmItem = hmItems[ii];
                hmItem.BtnClosePressed();
            }
        }
        
        /// <summary>
        /// Deletes the run, show and chance counters of every item that has an hmItemId. The
        /// place-level run counters written by HasHmItemToShow are keyed by place id and are not
        /// touched here.
        /// </summary>
        private void ResetAllSettings()
        {
            foreach (List<Dictionary<string, string>> items in _hmData.Values) {
                foreach (Dictionary<string, string> imageData in items) {
                    if (imageData.ContainsKey("hmItemId")) {
                        PlayerPrefs.DeleteKey("am.kAdsSettingsHappyImageRuns_" + imageData["hmItemId"]);
                        PlayerPrefs.DeleteKey("am.kAdsSettingsHappyItemShows_" + imageData["hmItemId"]);
                        PlayerPrefs.DeleteKey("am.kAdsSettingsHappyItemChance_" + imageData["hmItemId"]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Downloads one item's picture from its base when the file is not already under basePath.
        /// Items missing base or pic, or with a non-local name, are ignored.
        /// </summary>
        private void DownloadImage(Dictionary<string, string> imageData)
        {
            string imageBase = imageData.ContainsKey("base") ? imageData["base"] : null;
            string imagePic = imageData.ContainsKey("pic") ? imageData["pic"] : null;
            if (imagePic == null || imageBase == null || !IsLocalImageName(imagePic)) {
                return;
            }
            string filePath = Singleton<AdsManager>.Instance.basePath + imagePic;
            if (!File.Exists(filePath)) {
                Singleton<AdsManager>.Instance.DownloadAndSaveImage(imageBase, imagePic);
            }
        }

        /// <summary>
        /// Like DownloadImage for a whole list, but listCheck ensures that several items sharing a
        /// picture path start only one download.
        /// </summary>
        private void DownloadImages(List<Dictionary<string, string>> imagesList)
        {
            List<string> listCheck = new List<string>(imagesList.Count);
            foreach (Dictionary<string, string> imageData in imagesList) {
                string imageBase = imageData.ContainsKey("base") ? imageData["base"] : null;
                string imagePic = imageData.ContainsKey("pic") ? imageData["pic"] : null;
                if (imagePic == null || imageBase == null || !IsLocalImageName(imagePic)) {
                    continue;
                }
                string filePath = Singleton<AdsManager>.Instance.basePath + imagePic;
                if (!listCheck.Contains(filePath) && !File.Exists(filePath)) {
                    listCheck.Add(filePath);
                    Singleton<AdsManager>.Instance.DownloadAndSaveImage(imageBase, imagePic);
                }
            }
        }
        
        /// <summary>
        /// Accepts only relative names without invalid path characters or ".." segments, so
        /// basePath + pic points inside basePath. For example, "ads/a.png" passes, while
        /// "ads/../a.png" and rooted paths fail.
        /// </summary>
        private static bool IsLocalImageName(string pic)
        {
            if (string.IsNullOrEmpty(pic) || pic.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(pic)) {
                return false;
            }
            foreach (string part in pic.Split('/', '\\')) {
                if (part == "..") {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Matches str against tokens where "-x" excludes, and "+x" or a bare "x" includes. The
        /// first token that matches decides; if none match, the result is true only when there is
        /// no include token. For example, ["+p_startup", "-p_alert"] rejects "p_alert" and
        /// "p_game_over" but accepts "p_startup", while ["-p_alert"] accepts "p_game_over". Tokens
        /// must be non-empty because pm[0] is read.
        /// </summary>
        private bool FitPlusMinus(string str, string[] pmArray)
        {
            bool hasPlus = false;
            foreach (string pm in pmArray) {
                if (pm[0] == '-') {
                    string nPm = pm.Substring(1, pm.Length - 1);
                    if (nPm == str) {
                        return false;
                    }
                } else {
                    hasPlus = true;
                    string nPm = pm[0] == '+' ? pm.Substring(1, pm.Length - 1) : pm;
                    if (nPm == str) {
                        return true;
                    }
                }
            }
            return !hasPlus;
        }
        
        /// <summary>
        /// Returns the item to show for this type and place, or null. Candidates are filtered,
        /// sorted by priority with random tie-breaking, and the first one whose chance counter is
        /// below its chance wins. When every candidate is used up, all their chance counters reset
        /// to 0.
        /// </summary>
        private Dictionary<string, string> HasHmItemToShow(string adType, string placeId, bool checkFile = true, bool incrementRuns = false)
        {
            if (incrementRuns) {
                // The place's run counter uses the same key prefix as the per-item run threshold,
                // with the place id in place of the item id.
                int savedRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + placeId) + 1;
                PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + placeId, savedRuns);
            }
            
            if (!_hmData.ContainsKey(adType)) {
                return null;
            }
            List<Dictionary<string, string>> hmImagesList = _hmData[adType];
            if (hmImagesList == null) {
                return null;
            }
            
            string applicationVersion = Application.version;
            
            List<Dictionary<string, string>> itemsList = new List<Dictionary<string, string>>(hmImagesList.Count);
            foreach (Dictionary<string, string> imageData in hmImagesList) {
                string hmItemId = imageData.ContainsKey("hmItemId") ? imageData["hmItemId"] : null;
                string imagePic = imageData.ContainsKey("pic") ? imageData["pic"] : null;
                // One item missing pic, hmItemId or action makes the whole lookup return null, not
                // just skip that item.
                if (imagePic == null || hmItemId == null || !imageData.ContainsKey("action")) {
                    return null;
                }
                if (!IsLocalImageName(imagePic)) {
                    continue;
                }
                
                // Reference comparison with the on-screen controllers, so an item is never offered
                // twice while it is displayed.
                if (hmItems.Exists(hmi => hmi.imageData == imageData)) {
                    DebugLog("hmItems.Contains: " + hmItemId);
                    continue;
                }
                
                if (imageData.ContainsKey("places")) {
                    string[] places = imageData["places"].Split(' ');
                    if (!FitPlusMinus(placeId, places)) {
                        DebugLog("placeId do not FitPlusMinus: " + placeId);
                        continue;
                    }
                }

                if (imageData.ContainsKey("version")) {
                    string[] versions = imageData["version"].Split(' ');
                    if (!FitPlusMinus(applicationVersion, versions)) {
                        DebugLog("version do not FitPlusMinus: " + applicationVersion);
                        continue;
                    }
                }

                // A missing or zero max means unlimited showings; otherwise the lifetime show
                // count written by ShowHmItem caps it.
                int imageMax = imageData.ContainsKey("max") ? imageData["max"].ToInt() : 0;
                if (imageMax > 0) {
                    int savedImageShows = PlayerPrefs.GetInt("am.kAdsSettingsHappyItemShows_" + hmItemId);
                    if (savedImageShows >= imageMax) {
                        DebugLog("shows >= imageMax: " + savedImageShows + " " + imageMax);
                        continue;
                    }
                }

                // A missing chance defaults to "0", so an item must have a positive chance to be
                // eligible.
                string imageChance = imageData.ContainsKey("chance") ? imageData["chance"] : "0";
                int imageChanceValue = imageChance.ToInt();
                if (imageChanceValue <= 0) {
                    DebugLog("imageChanceValue <= 0: " + imageChanceValue);
                    continue;
                }

                int happyImageRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + placeId);
                int savedRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId);
                // The item's run value works as a threshold: the item is eligible only once the
                // place's run count reaches it. A value of -1, set by the disable handling,
                // excludes the item until the counters are reset.
                if (savedRuns < 0 || savedRuns > happyImageRuns) {
                    DebugLog("savedRuns < 0 || savedRuns > happyItemRuns: " + savedRuns + " " + happyImageRuns);
                    continue;
                }

                int imageRuns = imageData.ContainsKey("runs") ? imageData["runs"].ToInt() : 0;
                // runs is the minimum number of place runs before first display. With runs 5 and a
                // place count of 3, the item is skipped.
                if (imageRuns > happyImageRuns) {
                    DebugLog("runs > happyItemRuns: " + imageRuns + " " + happyImageRuns);
                    continue;
                }
                
                if (checkFile) {
                    string filePath = Singleton<AdsManager>.Instance.basePath + imagePic;
                    if (!File.Exists(filePath)) {
                        DebugLog("File is not Exists " + filePath);
                        continue;
                    }
                }
                
                // Inserts before the first entry with lower priority, or, at an equal priority,
                // with a 50% chance at each equal entry. For example, with priorities [5, 3] a new
                // 3 goes before the existing 3 on a coin flip, otherwise at the end.
                int imagePriority = imageData.ContainsKey("priority") ? imageData["priority"].ToInt() : 0;
                bool inserted = false;
                for (int ii = 0; ii < itemsList.Count; ii++) {
                    int p = itemsList[ii].ContainsKey("priority") ? itemsList[ii]["priority"].ToInt() : 0;
                    if (imagePriority > p || imagePriority == p && UnityEngine.Random.value < 0.5f) {
                        itemsList.Insert(ii, imageData);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted) {
                    itemsList.Add(imageData);
                }
            }

            if (itemsList.Count == 0) {
                return null;
            }

            // In the first pass the first candidate with chance left wins. If none has any left,
            // the second pass zeroes every candidate's chance counter and picks again. The
            // counters are raised in ShowHmItem, so chance is the number of showings per cycle:
            // with A (chance 2) ahead of B (chance 1), the order is A, A, B, then the cycle
            // restarts. The reset also happens during availability checks and prefetches.
            for (int ii = 0; ii < 2; ii++) {
                if (ii == 1) {
                    foreach (var hmData in itemsList) {
                        PlayerPrefs.SetInt("am.kAdsSettingsHappyItemChance_" + hmData["hmItemId"], 0);
                    }
                }
                foreach (var hmData in itemsList) {
                    int imageChance = hmData.ContainsKey("chance") ? hmData["chance"].ToInt() : 0;
                    int savedChance = PlayerPrefs.GetInt("am.kAdsSettingsHappyItemChance_" + hmData["hmItemId"]);
                    if (savedChance >= imageChance) {
                        DebugLog("savedChance >= imageChance " + savedChance + " " + imageChance);
                        continue;
                    }
                    return hmData;
                }
            }
            
            return null;
        }
        
        private bool ShowHmItem(string adType, string placeId, Dictionary<string, string> parameters = null)
        {
            DebugLog("ShowHmItem: " + adType + " " + placeId);
            
            // Selection is repeated here with checkFile true, so only an item whose picture exists
            // on disk is shown.
            Dictionary<string, string> hmData = HasHmItemToShow(adType, placeId, true);
            if (hmData == null) return false;
            
            string filePath = Singleton<AdsManager>.Instance.basePath + hmData["pic"];
            HMImageController img = null;
            if (adType == "image") {
                img = HMImageController.ShowImage(filePath);
            } else if (adType == "corner") {
                // For corners, parameters must not be null, since its keys are read directly;
                // image items ignore it.
                int position = parameters.ContainsKey("am.kAdsSettingsPlacePosition") ? parameters["am.kAdsSettingsPlacePosition"].ToInt() : 0;
                int animation = parameters.ContainsKey("am.kAdsSettingsPlaceAnimation") ? parameters["am.kAdsSettingsPlaceAnimation"].ToInt() : 0;
                Vector2 offset = parameters.ContainsKey("am.kAdsSettingsPlaceOffset") ? parameters["am.kAdsSettingsPlaceOffset"].ToVector2() : Vector2.zero;
                // Without a c_time setting, -1 is passed as the hide time.
                float hideTime = _hmSettings.ContainsKey("c_time") ? _hmSettings["c_time"].ToFloat() : -1;
                img = HMImageController.ShowCorner(filePath, position, animation, offset, hideTime);
            }
            
            if (img != null) {
                // Registering the controller excludes this item from later selections until it
                // closes, and routes its close to HmItemClosed.
                hmItems.Add(img);
                img.imageData = hmData;
                img.placeId = placeId;
                img.imageClosedCallback = HmItemClosed;
                
                // Raising the chance and show counters after a successful display moves the
                // rotation to the next candidate and counts toward max.
                string imageChanceKey = "am.kAdsSettingsHappyItemChance_" + hmData["hmItemId"];
                int savedImageChance = PlayerPrefs.GetInt(imageChanceKey) + 1;
                PlayerPrefs.SetInt(imageChanceKey, savedImageChance);

                string imageShowsKey = "am.kAdsSettingsHappyItemShows_" + hmData["hmItemId"];
                int savedImageShows = PlayerPrefs.GetInt(imageShowsKey) + 1;
                PlayerPrefs.SetInt(imageShowsKey, savedImageShows);
                
                // After the counters change, this looks up the next item, ignoring file presence,
                // so its picture can start downloading before it is needed.
                Dictionary<string, string> nextHmData = HasHmItemToShow(adType, placeId, false);
                if (nextHmData != null) {
                    DownloadImage(nextHmData);
                }
                
                string[] act = nextHmData != null && nextHmData.ContainsKey("action") ? nextHmData["action"].Split(':') : null;
                if (act != null && act.Length > 1 && act[0] == "image") {
                    // Rejoining with ':' keeps ids that contain colons. For example, "image:a:b"
                    // yields the id "a:b", whose picture is then prefetched so a click can show
                    // it.
                    string imageId = string.Join(":", act, 1, act.Length - 1);
                    List<Dictionary<string, string>> hmImagesList = _hmData.ContainsKey("image") ? _hmData["image"] : null;
                    if (hmImagesList != null) {
                        foreach (Dictionary<string, string> imageData in hmImagesList) {
                            string hmItemId = imageData.ContainsKey("hmItemId") ? imageData["hmItemId"] : null;
                            if (imageId == hmItemId) {
                                DownloadImage(imageData);
                                break;
                            }
                        }
                    }
                }
                
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Runs when a shown controller closes. It reports the started place, drops the controller
        /// from hmItems, then performs the item's click action or, on a plain close, its close
        /// action.
        /// </summary>
        private void HmItemClosed(HMImageController imageController, bool clicked)
        {
            DebugLog("HmItemClosed: " + clicked);
            
            if (startedPlaceId != null) {
                AdFinished(startedPlaceId);
                startedPlaceId = null;
            }

            hmItems.Remove(imageController);
            
            string action = null;
            string actionId = null;
            
            if (clicked) {
                string[] act = imageController.imageData["action"].Split(':');
                action = act[0];
                if (act.Length > 1) {
                    actionId = string.Join(":", act, 1, act.Length - 1);
                }
            } else {
                // On a plain close, the whole close value becomes the action without an argument,
                // so "delay" there uses the default of 3 runs.
                action = imageController.imageData.ContainsKey("close") ? imageController.imageData["close"] : null;
            }
            
            string hmItemId = imageController.imageData["hmItemId"];
            if (action != null) {
                bool handled = false;
                if (action == "close") {
                    // do nothing
                } else if (action == "disable") {
                    // -1 fails the run check in HasHmItemToShow, so the item is never chosen again
                    // until the counters are reset.
                    PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, -1);
                } else if (action == "delay") {
                    // Moves the item's threshold ahead of the place's current run count. For
                    // example, 10 runs plus the default 3 make the item eligible again at 13.
                    int value = String.IsNullOrEmpty(actionId) ? 3 : actionId.ToInt();
                    int happyItemRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + imageController.placeId);
                    PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, happyItemRuns + value);
                } else if (action == "url" && !String.IsNullOrEmpty(actionId)) {
                    DebugLog("Open url: " + actionId);
                    // Appends the item's affTkn, or failing that the global one, as an "at" query
                    // parameter unless the URL already has one; cmpTkn is handled the same way as
                    // "ct".
                    if (!actionId.Contains("&at=")) {
                        string afTkn = null;
                        if (imageController.imageData.ContainsKey("affTkn")) {
                            afTkn = imageController.imageData["affTkn"];
                        } else if (_hmSettings.ContainsKey("affTkn")) {
                            afTkn = _hmSettings["affTkn"];
                        }
                        if (afTkn != null) {
                            actionId += "&at=" + afTkn;
                        }
                    }
                    if (!actionId.Contains("&ct=")) {
                        string cmpTkn = null;
                        if (imageController.imageData.ContainsKey("cmpTkn")) {
                            cmpTkn = imageController.imageData["cmpTkn"];
                        } else if (_hmSettings.ContainsKey("cmpTkn")) {
                            cmpTkn = _hmSettings["cmpTkn"];
                        }
                        if (cmpTkn != null) {
                            actionId += "&ct=" + cmpTkn;
                        }
                    }
                    Application.OpenURL(actionId);
                    handled = true;
                } else if (action == "message" && !String.IsNullOrEmpty(actionId)) {
                    // A "message" action is treated as handled without any further step here.
                    handled = true;
                } else if (action == "image" && !String.IsNullOrEmpty(actionId)) {
                    List<Dictionary<string, string>> hmImagesList = _hmData.ContainsKey("image") ? _hmData["image"] : null;
                    if (hmImagesList != null) {
                        foreach (Dictionary<string, string> imageData in hmImagesList) {
                            string imageHmItemId = imageData.ContainsKey("hmItemId") ? imageData["hmItemId"] : null;
                            if (actionId == imageHmItemId) {
                                if (IsLocalImageName(imageData["pic"])) {
                                    string filePath = Singleton<AdsManager>.Instance.basePath + imageData["pic"];
                                    HMImageController img = HMImageController.ShowImage(filePath);
                                    if (img != null) {
                                        hmItems.Add(img);
                                        img.imageData = imageData;
                                        img.placeId = imageController.placeId;
                                        img.imageClosedCallback = HmItemClosed;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    handled = true;
                } else if (action == "place" && !String.IsNullOrEmpty(actionId)) {
                    // Starts whatever is configured for the named place through the AdsManager.
                    AdsManager.Instance.StartAdAtPlace(actionId);
                    handled = true;
                }
                // Only url, message, image and place actions reach this step; close, disable and
                // delay do not. The item's own disable or delay value takes precedence over the
                // global setting.
                if (handled) {
                    bool isDisabled = false;
                    if (imageController.imageData.ContainsKey("disable")) {
                        isDisabled = imageController.imageData["disable"].ToInt() == 1;
                    } else if (_hmSettings.ContainsKey("disable")) {
                        isDisabled = _hmSettings["disable"].ToInt() == 1;
                    }
                    if (isDisabled) {
                        PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, -1);
                    } else {
                        int hmDelay = 0;
                        if (imageController.imageData.ContainsKey("delay")) {
                            hmDelay = imageController.imageData["delay"].ToInt();
                        } else if (_hmSettings.ContainsKey("delay")) {
                            hmDelay = _hmSettings["delay"].ToInt();
                        }
                        // A positive delay pushes the item's run threshold past the place's
                        // current count. For example, a delay of 2 at 7 runs makes the item
                        // eligible again at 9.
                        if (hmDelay > 0) {
                            int happyItemRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + imageController.placeId);
                            PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, happyItemRuns + hmDelay);
                        }
                    }
                }
            }
        }
    }
}
#endregion

#region TAPJOY ADS

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Adds no behaviour to AdNetwork, and its constructor receives no network parameters.
    /// </summary>
    public class NetworkTapjoy : AdNetwork
    {
        public NetworkTapjoy()
        {
            
        }
    }
}
#endregion
