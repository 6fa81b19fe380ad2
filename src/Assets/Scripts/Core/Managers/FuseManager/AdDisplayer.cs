/*
 * Handles a single rewarded-video zone for the UI. It keeps an AdAvailable flag up to date and,
 * when asked, shows the ad through the FuseManager singleton. Start subscribes to FuseManager's
 * availability responses and preloads. Update preloads again every 30 seconds while no ad is
 * ready. ShowVideo shows a spinner and runs a coroutine that waits up to a timeout for an ad. When
 * the ad is shown, it mutes music and sound effects and subscribes to FuseManager's reward, close
 * and failure events. These subscriptions last for one ad only: the close and failure handlers
 * remove all three, restore audio, preload the next ad and raise this component's own events.
 */
using System.Collections;
using System.Collections.Generic;
using FuseMisc;
using JalraTra.Core.Common;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdDisplayer : MonoBehaviour {
    public delegate void BasicDelegate(AdDisplayer adDisplayer);
    public delegate void RewardDelegate(AdDisplayer adDisplayer, Dictionary<string,float> rewards);


    public event BasicDelegate OnAdWillClose;
    public event BasicDelegate OnAdFailedToDisplay;
    public event RewardDelegate OnRewardedAdComplete;

    public string FuseZoneID;

    /// <summary>
    /// Serialized but not read anywhere in this class.
    /// </summary>
    [SerializeField]
    public string DefaultEditorRewardID;
    [SerializeField]
    public int DefaultEditorRewardValue;

    public MusicPlayer _MusicPlayer;

    [SerializeField]
    public float CheckInterval = 0.5f;
    private float TimeoutTime = 5f;

    /// <summary>
    /// Not read anywhere. Sound is restored from the saved SoundEnabled setting instead.
    /// </summary>
    private bool _SoundOn = false;
    
    #region PROPERTIES ####################################################################################

    public bool AdAvailable {
        get; private set;
    }

    #endregion

    #region UNITY METHODS #####################################################################################

    void Start() {
        Singleton<FuseManager>.Instance.OnAdAvailablityResponse += this.OnAdReady;
        this.PreloadAd();
    }

    void OnDestroy() {
        // Removes the handler only while FuseManager is initialized, so destroying this component
        // during teardown does not touch an uninitialized manager.
        if (FuseManager.Initialized) {
            Singleton<FuseManager>.Instance.OnAdAvailablityResponse -= this.OnAdReady;
        }
    }

    private float _PollTime = 0f;
    private float _MaxPollTime = 30.0f;
    private void Update() {
        // _PollTime only moves forward while no ad is available, and it is not reset when one
        // arrives. An ad that is lost later therefore triggers a reload after the remaining part
        // of the 30 s.
        if (!this.AdAvailable) {
            this._PollTime += Time.deltaTime;
            if (this._PollTime >= this._MaxPollTime) {
                this._PollTime = 0f;
                // Artificial "ad reloading" so that the ad display doesn't get stuck
                this.PreloadAd();
            }
        }
    }

    #endregion

    #region PUBLIC METHODS ##################################################################################

    public void ShowVideo() {
        // The spinner stays on until TryToShowAd times out or a close or failure handler turns it
        // off.
        Singleton<Spinner>.Instance.SetActive(true);
        StartCoroutine(this.TryToShowAd());
    }

    #endregion

    #region EVENT LISTENER ################################################################################## 

    private void HandleRewardedAdComplete( RewardedInfo rewardedInfo ) {

        Dictionary<string, float> rewards = new Dictionary<string, float>( );

        // A null reward item leaves the dictionary empty, but OnRewardedAdComplete still fires.
        if ( rewardedInfo.RewardItem != null ) {
            rewards.Add(rewardedInfo.RewardItem, (float)rewardedInfo.RewardAmount);
        }

        if ( this.OnRewardedAdComplete != null ) {
            this.OnRewardedAdComplete( this, rewards );
        }

        AnalyticsManager analyticsManager = Singleton<AnalyticsManager>.Instance;

        string eventName = "WatchedAd";
        Dictionary<string, object> eventData = new Dictionary<string, object>( );
        eventData.Add("AdZone",this.FuseZoneID);
        eventData.Add("RewardItem",rewardedInfo.RewardItem);
        eventData.Add("RewardAmount",rewardedInfo.RewardAmount);
        // This event has three entries, so AnalyticsManager sends it only to Unity Analytics and
        // not to Tenjin.
        analyticsManager.TrackEvent( eventName , eventData );
    }

    private void HandleAdWillClose() {

        Singleton<Spinner>.Instance.SetActive(false);
        // The handlers are removed as soon as the ad closes, so a later ad shown by another
        // displayer for this shared FuseManager does not reach this one.
        Singleton<FuseManager>.Instance.OnRewardedAdCompletedWithObject -= this.HandleRewardedAdComplete;
        Singleton<FuseManager>.Instance.OnAdWillClose -= this.HandleAdWillClose;
        Singleton<FuseManager>.Instance.OnAdFailedToDisplay -= this.HandleAdFailedToDisplay;

        this.PreloadAd( );
        
        if ( this._MusicPlayer != null ) {
            this._MusicPlayer.Resume( );
        }

        // Sound goes back to the saved preference, not unconditionally on, because it was switched
        // off while the ad played.
        Singleton<SFXController>.Instance.SetSoundEnabled( Singleton<PrideRixSave>.Instance.SoundEnabled );

        if (this.OnAdWillClose != null) {
            this.OnAdWillClose(this);
        }
    }
    private void HandleAdFailedToDisplay() {

        Singleton<Spinner>.Instance.SetActive(false);
        Singleton<FuseManager>.Instance.OnRewardedAdCompletedWithObject -= this.HandleRewardedAdComplete;
        Singleton<FuseManager>.Instance.OnAdWillClose -= this.HandleAdWillClose;
        Singleton<FuseManager>.Instance.OnAdFailedToDisplay -= this.HandleAdFailedToDisplay;
        
        //Show an error popup!
        Singleton<ErrorAnswerPopup>.Instance.OpenPopup(
            Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailableTitle"),
            Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailable"),
            Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"),
            null
        );

        // Resumes music here too, since TryToShowAd paused it before the show that failed.
        if ( this._MusicPlayer != null ) {
            this._MusicPlayer.Resume( );
        }

        Singleton<SFXController>.Instance.SetSoundEnabled( Singleton<PrideRixSave>.Instance.SoundEnabled );

        if (this.OnAdFailedToDisplay != null) {
            this.OnAdFailedToDisplay(this);
        }

        this.PreloadAd( );
    }

    #endregion

    #region PRIVATE METHODS #################################################################################
    IEnumerator TryToShowAd() {
        // Each attempt preloads first. The loop then accepts either the flag updated by OnAdReady
        // or a direct query to FuseManager.
        this.PreloadAd();
        float time = 0f;
        while (time < this.TimeoutTime) {
              if (AdAvailable || Singleton<FuseManager>.Instance.IsAdAvailableForZoneID(this.FuseZoneID) ) {

                if (this._MusicPlayer == null) {
                    this._MusicPlayer = Camera.main.GetComponent<MusicPlayer>();
                }

                if ( this._MusicPlayer != null ) {
                    this._MusicPlayer.Pause( );
                }

                Singleton<SFXController>.Instance.SetSoundEnabled(false);


                // Removing before adding keeps exactly one subscription per event, even if an
                // earlier show never reached a close or failure handler.
                Singleton<FuseManager>.Instance.OnRewardedAdCompletedWithObject -= this.HandleRewardedAdComplete;
                Singleton<FuseManager>.Instance.OnRewardedAdCompletedWithObject += this.HandleRewardedAdComplete;
                
                Singleton<FuseManager>.Instance.OnAdWillClose -= this.HandleAdWillClose;
                Singleton<FuseManager>.Instance.OnAdWillClose += this.HandleAdWillClose;
                
                Singleton<FuseManager>.Instance.OnAdFailedToDisplay -= this.HandleAdFailedToDisplay;
                Singleton<FuseManager>.Instance.OnAdFailedToDisplay += this.HandleAdFailedToDisplay;

                // Handlers and audio are set up before the show, so callbacks that arrive right
                // away are still handled.
                Singleton<FuseManager>.Instance.ShowAdForZoneName(this.FuseZoneID);
                yield break;
              }
            yield return new WaitForSeconds (this.CheckInterval);
            time += this.CheckInterval;
        }

        // On timeout, music was never paused and no handlers were added, so only the spinner, an
        // error popup and the failure event are needed.
        Singleton<Spinner>.Instance.SetActive(false);

        //Show an error popup!
        Singleton<ErrorAnswerPopup>.Instance.OpenPopup(
            Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailableTitle"),
            Singleton<StringLocalization>.Instance.GetString("string_Error_NoAdsAvailable"),
            Singleton<StringLocalization>.Instance.GetString("string_Generic_OkButton"),
            null
        );

        if (this.OnAdFailedToDisplay != null) {
            this.OnAdFailedToDisplay(this);
        }
    }
    #endregion

    #region PRIVATE METHODS #################################################################################

    private void PreloadAd() {
        // The flag is cleared first, so an ad shown earlier does not count as ready. It is then
        // set from FuseManager's current answer and later updated by OnAdReady.
        this.AdAvailable = false;

        Singleton<FuseManager>.Instance.PreloadAdForZoneName(this.FuseZoneID );
        this.AdAvailable = Singleton<FuseManager>.Instance.IsAdAvailableForZoneID(this.FuseZoneID);

    }

    #endregion

    #region EVENT LISTENERS ###############################################################################

    /// <summary>
    /// Any availability response from FuseManager sets this flag, because the bool carries no zone
    /// ID.
    /// </summary>
    private void OnAdReady( bool ready ) {
        this.AdAvailable = ready;
    }

    #endregion
}
