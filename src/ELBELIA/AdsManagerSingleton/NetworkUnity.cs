/*
 * Wraps the Unity Ads SDK as one AdNetwork that shows rewarded "video" ads. Init starts the SDK
 * with a game id and keeps the list of placements. IsAdAvailable searches those placements in
 * rotation, plus the SDK's default placement, and leaves placementIndex on the first one that is
 * ready. PlayAd depends on that search: it shows the ad at that index, advances the rotation, and
 * the SDK's result callback reports the finish through AdFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
namespace ELBELIA.AdsManagerSingleton {
	public class NetworkUnity : AdNetwork {
		public string _gameId;
		string[] _placements;
		/// <summary>
		/// Index into _placements of the next placement to try; -1 means the SDK's default
		/// placement.
		/// </summary>
		private int placementIndex;
		/// <summary>
		/// Shared by both Init methods, so the SDK is started once; InitVideo still reads its
		/// placements after InitTracking.
		/// </summary>
		private bool configured = false;
		public NetworkUnity(NetworkParams[] parameters) : base(parameters) { }

		public override void InitTracking(String[] parameters)
		{
			if (configured)
				return;
			_gameId = parameters[0];
			DebugLog("Init Tracking with gameId: " + this._gameId);
			Advertisement.Initialize(_gameId, enableTestMode);
			configured = true;
		}

		public override void InitVideo(String[] parameters)
		{
			if (configured && _placements != null)
				return;
			this._gameId = parameters [0];
			DebugLog("Init Video with gameId: " + this._gameId);
			// parameters[0] is the game id and the rest are placement ids, so {id, "a", "b"} gives
			// _placements = {"a", "b"}.
			this._placements = new string[parameters.Length-1];
			for (int i = 0; i < this._placements.Length; i++) {
				this._placements [i] = parameters [i + 1];
			}
			if (string.IsNullOrEmpty (this._gameId)) {
				DebugLog("Failed to initialize Unity Ads. Game ID is null or empty.");
			} else if (!Advertisement.isSupported) {
				DebugLog("Unable to initialize Unity Ads. Platform not supported.");
			} else if (Advertisement.isInitialized) {
				DebugLog("Unity Ads is already initialized.");
			} else {
				DebugLog("Unity: Initialize Unity Ads using Game ID {0} with Test Mode {1}.", this._gameId, this.enableTestMode ? "enabled" : "disabled");
				Advertisement.Initialize(this._gameId, enableTestMode);
				configured = true;
			}
		}

		/// <summary>
		/// placeId is not used to choose a placement, and any adType other than "video" returns
		/// false.
		/// </summary>
		public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false){
			if (!Advertisement.isInitialized || _placements == null)
				return false;
			bool available = false;
			switch (adType) {
			case "video":
				// Runs Length + 1 checks so that each placement and the default are tried once.
				// With 2 placements and placementIndex at 1, the order is 1, then -1 (the
				// default), then 0.
				for (int i = 0; i <= _placements.Length; i++) {
					if (placementIndex >= _placements.Length)
						placementIndex = -1;
					available = placementIndex < 0 ? Advertisement.IsReady () : Advertisement.IsReady (_placements [placementIndex]);
					if (!available) {
						placementIndex++;
						if (placementIndex >= _placements.Length)
							placementIndex = -1;
					} else {
						break;
					}
				}
				if (!available) {
					DebugLog ("Video is NOT available");
				} else {
					DebugLog ("Video is available");
				}
				break;
			}
			return available;
		}

		public override bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null){
			bool ret = false;
			switch (adType) {
			case "video":
				// This call also moves placementIndex onto the ready placement that is shown
				// below.
				if (IsAdAvailable(placeId, adType) && _placements != null) {
					DebugLog ("Play Video");
					ret = true;
					startedPlaceId = placeId;
					ShowOptions options = new ShowOptions();
					options.resultCallback = OnVideoFinished;
					if (placementIndex < 0) {
						Advertisement.Show (options);
					} else {
						Advertisement.Show (_placements [placementIndex], options);
					}
					// Advancing after a show spreads plays across placements. The wrap goes to 0,
					// not -1, so the default placement is reached only through IsAdAvailable's
					// search.
					placementIndex++;
					if (placementIndex >= _placements.Length)
						placementIndex = 0;
				} else {
					DebugLog ("Can't Play Video, Not Available");
				}
				break;
			}
			return ret;
		}

		void OnVideoFinished (UnityEngine.Advertisements.ShowResult result) {
			switch (result) {
				case UnityEngine.Advertisements.ShowResult.Finished:
					DebugLog("Video completed.");
					break;
				case UnityEngine.Advertisements.ShowResult.Skipped:
					DebugLog("Video was skipped.");
					break;
				case UnityEngine.Advertisements.ShowResult.Failed:
					DebugLog("Video failed to show.");
					break;
			}
			// Whether the ad finished, was skipped or failed, the started placement is reported
			// once and then cleared, so a repeated callback is ignored.
			if (startedPlaceId != null) {
				AdFinished (startedPlaceId);
				startedPlaceId = null;
			}
		}
	}
}
