/*
 * For a place id, the manager reads the ad type from placesSettings and tries the networks in list
 * order. The first network whose IsAdAvailable answers true plays the ad with the place's
 * settings, and its result is returned. Networks report the end of an ad through AdFinished, which
 * raises OnAdFinished. DownloadAndSaveImage fetches a file in a coroutine and writes it under
 * persistentDataPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// Plays ads at the game's places from the networks that the game adds, in their order.
    /// </summary>
    public class AdsManager : Singleton<AdsManager>
    {
        public const string kPlaceType = "am.kAdsSettingsPlaceType";

        /// <summary>Raised with the place id when an ad started there has finished.</summary>
        public event Action<string> OnAdFinished;

        public List<AdNetwork> networks = new List<AdNetwork>();

        /// <summary>Per place id, its "am.kAdsSettingsPlace..." settings; kPlaceType gives its ad type.</summary>
        public Dictionary<string, Dictionary<string, string>> placesSettings = new Dictionary<string, Dictionary<string, string>>();

        public string basePath
        {
            get { return Application.persistentDataPath + Path.DirectorySeparatorChar; }
        }

        public bool StartAdAtPlace(string placeId)
        {
            Dictionary<string, string> settings;
            // A place with no settings, or settings without kPlaceType, plays nothing.
            if (!placesSettings.TryGetValue(placeId, out settings) || !settings.ContainsKey(kPlaceType)) {
                MyDebug.Log("AdsManager: no ad type for place " + placeId);
                return false;
            }
            string adType = settings[kPlaceType];
            foreach (AdNetwork network in networks) {
                if (network.IsAdAvailable(placeId, adType, true)) {
                    // Only the first available network is asked to play; if its PlayAd returns
                    // false, false is returned and the later networks are not tried.
                    return network.PlayAd(placeId, adType, settings);
                }
            }
            MyDebug.Log("AdsManager: no " + adType + " ad for place " + placeId);
            return false;
        }

        public void AdFinished(string placeId)
        {
            MyDebug.Log("AdsManager: ad finished at " + placeId);
            // The null check covers the case where nobody has subscribed yet.
            if (OnAdFinished != null) {
                OnAdFinished(placeId);
            }
        }

        public void DownloadAndSaveImage(string imageBase, string imagePic)
        {
            // imagePic is both the tail of the URL and the relative file name. For example, a base
            // ending in "/" with the pic "img/ad.png" is saved as basePath + "img/ad.png".
            StartCoroutine(DownloadAndSave(imageBase + imagePic, basePath + imagePic));
        }

        IEnumerator DownloadAndSave(string url, string filePath)
        {
            using (WWW www = new WWW(url)) {
                // Polls once a frame until the download ends, whether it succeeded or failed.
                while (!www.isDone) {
                    yield return null;
                }
                if (!string.IsNullOrEmpty(www.error)) {
                    MyDebug.Log("AdsManager: download of " + url + " failed: " + www.error);
                    yield break;
                }
                // Creates any subfolders named in imagePic first; WriteAllBytes then replaces a
                // file already at that path.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllBytes(filePath, www.bytes);
                MyDebug.Log("AdsManager: saved " + filePath);
            }
        }
    }
}
