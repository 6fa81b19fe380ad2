/*
 * Supplies a fallback rewarded-video path through Unity Ads, switched on when the Fuse SDK reports
 * a login error. Initialize picks the Unity-typed entries from the serialized AdServices list, and
 * the last one becomes the active service. ShowAdForPlacement looks up a placement by name, shows
 * it, and stores that zone so the result callback knows which reward to grant. The show result and
 * later availability are reported back into the FuseManager singleton through its Handle methods,
 * so the displayers listening there see the backup ads as ordinary Fuse ads. A polling coroutine
 * per placement name tracks when a new ad becomes ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FuseMisc;
using UnityEngine;
using JalraTra.Core.Common;
using UnityEngine.Advertisements;
using UnityEngine.Events;

public class AdBackupManager : Singleton<AdBackupManager> {

    public enum AdServiceType {
        AdColony, Unity, AdMob
    }

    [Serializable]
    public class AdServiceInformation {

        #region CONSTRUCTORS ########################################################################################

        public AdServiceInformation() {
        }

        #endregion

        #region PROPERTIES ####################################################################################

        public bool Initialized {
            get;
            set;
        }
        #endregion

        // Public
        public AdServiceType Type;
        /// <summary>
        /// Only AndroidID is passed to Advertisement.Initialize. iOSID is not read here.
        /// </summary>
        public string AndroidID;
        public string iOSID;
        /// <summary>
        /// Each placement is looked up by Zone.Name, and its AndroidIdentifier is the id used with
        /// Unity Ads. Reward item and quantity are read from index 0 of the zone's reward lists.
        /// </summary>
        public List<FuseManager.Zone> AdPlacements = new List<FuseManager.Zone>();
    }

    public event Action<FuseManager.ZoneReward> OnRewardAwarded;

    public AdBackupManager.AdServiceInformation[] AdServices;

    private AdBackupManager.AdServiceInformation _UnityAdService;
    /// <summary>
    /// Set just before Advertisement.Show and cleared after the result is handled, so it refers to
    /// the ad currently on screen.
    /// </summary>
    private FuseManager.Zone _ActiveZone = null;

    /// <summary>
    /// Keyed by placement name, so each placement has at most one polling coroutine running. An
    /// entry is removed once its ad becomes available.
    /// </summary>
    private Dictionary<string, IEnumerator> _ZonePollCoroutines = new Dictionary<string, IEnumerator>();

    #region PROPERTIES ########################################################################################

    /// <summary>
    /// Becomes true after Initialize, even when no Unity entry exists or Unity Ads is unsupported.
    /// </summary>
    public bool UsingAdBackup {
        get; private set;
    }
    #endregion

    #region UNITY METHODS #####################################################################################

    void Start() {
        this.UsingAdBackup = false;

        FuseSDK.SessionLoginError += this.OnFuseConnectError;
    }

    #endregion

    #region EVENT HANDLERS ####################################################################################

    /// <summary>
    /// Subscribed in Start, so the backup system is set up only after a Fuse session login error.
    /// </summary>
    private void OnFuseConnectError(FuseError fuseError) {
        Debug.Log("[AdBackupManager] Could not connect to Fuse, using backup ad system: " + fuseError.ToString());
        this.Initialize();
    }
    #endregion

    #region PRIVATE METHODS ###################################################################################

    /// <summary>
    /// Checks every 2 seconds, with no limit on the number of tries. The loop ends only when the
    /// placement reports ready, which it passes to FuseManager as a successful availability
    /// response.
    /// </summary>
    private System.Collections.IEnumerator PollForAvailable(string zoneID) {
        while (true) {
            yield return new WaitForSeconds(2.0f);

            Debug.Log("[AdBackupManager] Polling for ads...");

            if (this.IsAdAvailableForZoneID(zoneID)) {
                // success
                Singleton<FuseManager>.Instance. HandleAdAvailabilityResponse(true, FuseError.NONE);
                this._ZonePollCoroutines.Remove(zoneID);
                yield break;
            }
        }
    }

    #endregion

    #region PUBLIC METHODS #####################################################################################

    public void Initialize() {
        Debug.Log("[AdBackupManager] Initializing Unity Ads");

        // Any entry whose type is not Unity is skipped. If several Unity entries exist, the last
        // one processed becomes _UnityAdService.
        foreach (AdBackupManager.AdServiceInformation adServiceInformation in this.AdServices) {
            switch (adServiceInformation.Type) {

                case AdBackupManager.AdServiceType.Unity:
                    this.InitializeUnityAds(adServiceInformation);
                    break;

            }
        }


        this.UsingAdBackup = true;
    }

    public void ShowAdForPlacement(string key) {
        Debug.Log("[AdBackupManager] Showing Unity Ads");
        // Returns before starting a poll when Unity Ads is not set up, so nothing is shown or
        // polled.
        if (this._UnityAdService == null || !this._UnityAdService.Initialized)
            return;

        this.ShowAdUnity(key);

        // Polling starts after the show so the next ad for this placement is announced once it
        // loads. The ContainsKey check stops a second show from starting a second poll.
        if (!this._ZonePollCoroutines.ContainsKey(key)) {
            var coroutine = this.PollForAvailable(key);
            this._ZonePollCoroutines.Add(key, coroutine);
            this.StartCoroutine(coroutine);
        }
    }

    public bool IsAdAvailableForZoneID(string zoneID) {
        Debug.Log("[AdBackupManager] IsAdAvailableForZoneID: " + zoneID);
 
        if (this._UnityAdService == null ||  !this._UnityAdService.Initialized)
            return false;

        // First throws if no placement has this name, so every zone ID asked about must appear in
        // the Unity entry's AdPlacements.
        FuseManager.Zone zone = this._UnityAdService.AdPlacements.First(q => q.Name.Equals(zoneID));
        string id = zone.AndroidIdentifier;

        return Advertisement.IsReady(id);
    }

    #endregion

    #region PRIVATE METHODS ###################################################################################

    private void InitializeUnityAds(AdBackupManager.AdServiceInformation adDescriptor) {
        this._UnityAdService = adDescriptor;
        // The descriptor is stored before this check, so on an unsupported platform
        // _UnityAdService is set but left uninitialized. Every public method then returns early.
        if (!Advertisement.isSupported) {
            adDescriptor.Initialized = false;
            return;
        }

        // Test mode follows Debug.isDebugBuild, so development builds request test ads.
        Advertisement.Initialize( adDescriptor.AndroidID,Debug.isDebugBuild );

        adDescriptor.Initialized = true;
    }

    private void ShowAdUnity(string placementKey) {
        if (this._UnityAdService == null || !this._UnityAdService.Initialized)
            return;

        var options = new ShowOptions();
        options.resultCallback = this.OnShowAdUnity;

        FuseManager.Zone zone = this._UnityAdService.AdPlacements.First(q => q.Name.Equals(placementKey));
        string id = zone.AndroidIdentifier;

        // Stored before showing because OnShowAdUnity reads this zone's rewards when the ad
        // finishes.
        this._ActiveZone = zone;

        Advertisement.Show(id, options);
    }

    private void OnShowAdUnity( ShowResult result) {
        // Only a finished ad grants the zone's first reward item and quantity. A skipped ad only
        // reports the close, and a failed ad reports the failure and then the close, so listeners
        // always get a close notice.
        if (result == ShowResult.Finished) {
            Debug.Log("[AdBackupManager] Reward awarded!");

            RewardedInfo data = new RewardedInfo();

            data.RewardItem   = this._ActiveZone.Rewards.Items[0];
            data.RewardAmount = this._ActiveZone.Rewards.Quantity[0];

            Singleton<FuseManager>.Instance.HandleRewardedAdCompletedWithObject( data );
            Singleton<FuseManager>.Instance.HandleAdWillClose();

        } else if (result == ShowResult.Skipped) {
            Singleton<FuseManager>.Instance.HandleAdWillClose();
        } else if (result == ShowResult.Failed) {
            Singleton<FuseManager>.Instance.HandleAdFailedToDisplay();
            Singleton<FuseManager>.Instance.HandleAdWillClose();
        }

        this._ActiveZone = null;
    }

    #endregion
}
