/*
 * Builds an ad from a hashtable of values, and missing keys keep their default values. When the
 * garbage collector finalizes an ad that has a non-empty Id, it queues a destroy call for that Id
 * on the shared game object.
 */
using System.Collections;
using System;

namespace AdColony {
	/// <summary>
	/// An interstitial ad. Access this class via Ad.InterstitialAd.
	/// </summary>
	public class InterstitialAd {	
		public string ZoneId;
		public bool Expired;
		public string Id;

		public InterstitialAd(System.Collections.Hashtable values) {
			if (values != null) { 
				if (values.ContainsKey("zone_id")) {
					ZoneId = values["zone_id"] as string;
				}

				if (values.ContainsKey("expired")) {
					Expired = Convert.ToBoolean(values["expired"]);
				}

				if (values.ContainsKey("id")) {
					Id = values["id"] as string;
				}
			}
		}

		/// <summary>
		/// Finalizers run on the garbage collector's thread, so the destroy is queued rather than
		/// called here.
		/// </summary>
		~InterstitialAd() {
			if (IsValid()) {
				Ads.SharedGameObject.EnqueueAction(()=>{
					Ads.DestroyAd(Id);
				});
			}
		}

		private bool IsValid() {
			return !String.IsNullOrEmpty(Id);
		}
	}
}
