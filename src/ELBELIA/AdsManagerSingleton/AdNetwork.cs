/*
 * Subclasses override the Init hooks and the ad methods. AdsManager asks each network
 * IsAdAvailable and then calls PlayAd, and a network reports the end of a shown ad through
 * AdFinished, which passes the place id on to AdsManager.Instance. DebugLog prefixes each message
 * with the concrete network's type name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELBELIA.AdsManagerSingleton
{
    /// <summary>
    /// The base of every ad network: Initialize hands each settings entry to the Init method of its
    /// type; the base has no ads.
    /// </summary>
    public class AdNetwork
    {
        /// <summary>
        /// Defaults to true in development builds and false in release builds.
        /// </summary>
        public bool enableTestMode = Debug.isDebugBuild;
        public string startedPlaceId;

        public AdNetwork()
        {
        }

        public AdNetwork(NetworkParams[] parameters)
        {
            Initialize(parameters);
        }

        public void Initialize(NetworkParams[] parameters)
        {
            // A null array does nothing, and an entry whose type matches none of the cases is
            // skipped without a message.
            if (parameters == null) return;
            foreach (NetworkParams p in parameters) {
                switch (p.type) {
                case "tracking": InitTracking(p.parameters); break;
                case "video": InitVideo(p.parameters); break;
                case "image": InitImage(p.parameters); break;
                case "banner": InitBanner(p.parameters); break;
                case "corner": InitCorner(p.parameters); break;
                }
            }
        }

        public virtual void InitTracking(string[] parameters) { }
        public virtual void InitVideo(string[] parameters) { }
        public virtual void InitImage(string[] parameters) { }
        public virtual void InitBanner(string[] parameters) { }
        public virtual void InitCorner(string[] parameters) { }

        public virtual bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
        {
            return false;
        }

        public virtual bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null)
        {
            return false;
        }

        public virtual void CancelAds() { }

        protected void AdFinished(string placeId)
        {
            // Instance finds the manager in the scene, or makes a new one if none exists, so this
            // call always reaches a manager.
            AdsManager.Instance.AdFinished(placeId);
        }

        protected void DebugLog(string format, params object[] args)
        {
            // With no args the format is logged as it is, so braces in a plain message never reach
            // string.Format; for example, DebugLog("{x}") logs "TypeName: {x}".
            MyDebug.Log(GetType().Name + ": " + (args.Length > 0 ? string.Format(format, args) : format));
        }
    }
}
