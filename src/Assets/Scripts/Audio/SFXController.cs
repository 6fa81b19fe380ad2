/*
 * Loads sound-effect clips from Resources in named banks and plays them through one shared
 * AudioSource. On Init a coroutine reads the JSON audio table into AudioDataManager, then loads
 * each listed bank in turn, and IsLoaded becomes true only after the last one. Playback by bank
 * and ID looks clips up in LoadedAudioBanks. A separate list of LoadedAudioClip entries tracks
 * clips loaded one by one and the sources playing them. Update prunes that list on each unpaused
 * frame, and StopAudio and PauseAudio act on every source it holds.
 */
using LitJson;
using JalraTra.Core.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SFXController : Singleton<SFXController>
{
    #region Public Types

    /// <summary>
    /// Tracks one clip's load state along with the AudioSources currently playing it; it starts in
    /// Loading and moves to Loaded or Error.
    /// </summary>
    public class LoadedAudioClip
    {
        public LoadedAudioClip(string assetBundleName, string assetName)
        {
            AssetBundleName = assetBundleName;
            // A null or empty asset name is stored as empty, so FindLoadedAudioClip's Equals call
            // on AssetName never meets null.
            AssetName = !string.IsNullOrEmpty(assetName) ? assetName : string.Empty;
            CurrentState = State.Loading;
            PlayingSources = new List<AudioSource>();
        }

        public enum State
        {
            Loading,
            Loaded,
            Error
        }

        public State CurrentState { get; private set; }

        public string AssetBundleName { get; private set; }

        public string AssetName { get; private set; }

        public AudioClip AudioClip { get; private set; }

        public List<AudioSource> PlayingSources { get; private set; }

        public void SetAudioClip(AudioClip audioClip)
        {
            AudioClip = audioClip;
            CurrentState = State.Loaded;
        }

        public void AddAudioSource(AudioSource audioSource)
        {
            PlayingSources.Add(audioSource);
        }

        public void RemoveAudioSource(AudioSource audioSource)
        {
            PlayingSources.Remove(audioSource);
        }

        public void SetError()
        {
            CurrentState = State.Error;
        }
    }

    /// <summary>
    /// PlaySFX passes each name's ToString as the sound ID in the Common bank, so Cash plays the
    /// record with ID "Cash". A name with no matching ID throws.
    /// </summary>
    public enum SFXNames
    {
        NavBackward,
        NavForward,
        OptionClick,
        Toggle,
        PopUp,
        Cash,
        Diamond,
        CollectBubbles,
        DragPoof,
        TapOogi,
        TubDropSplash
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Maps each bank name to a map from sound ID to that sound's record and clip. It stays null
    /// until the first LoadAudioBank call starts running.
    /// </summary>
    public Dictionary<string, Dictionary<string, KeyValuePair<AudioDataManager.SFXAudioData, AudioClip>>> LoadedAudioBanks { get; private set; }
    public bool IsLoaded
    {
        get { return _IsLoaded; }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// As an iterator, this body does not run until the coroutine is advanced, so the
    /// already-loaded exception is raised there rather than at the call.
    /// </summary>
    public IEnumerator LoadAudioBank(string bank)
    {
        if (LoadedAudioBanks == null)
            LoadedAudioBanks = new Dictionary<string, Dictionary<string, KeyValuePair<AudioDataManager.SFXAudioData, AudioClip>>>();

        if (LoadedAudioBanks.ContainsKey(bank)) throw new Exception("[SFX] Specified bank already loaded!");

        // Filter SFX in bank
        List<AudioDataManager.SFXAudioData> batchSFX = AudioDataManager.Instance.GetSFXInBank(bank);

        string assetBundlePath = "Audio/SFX/" + bank;

        Dictionary<string, KeyValuePair<AudioDataManager.SFXAudioData, AudioClip>> dataClipPairs = new Dictionary<string, KeyValuePair<AudioDataManager.SFXAudioData, AudioClip>>();

        // Clips load one at a time, and each request is awaited frame by frame before the next
        // starts. A missing file leaves the clip null, but the pair is still stored. A repeated ID
        // within one bank makes Dictionary.Add throw.
        foreach (var sfx in batchSFX)
        {
            ResourceRequest resource = Resources.LoadAsync<AudioClip>(assetBundlePath + "/" + sfx.FileName);

            while (!resource.isDone)
                yield return null;

            var clip = resource.asset as AudioClip;

            dataClipPairs.Add(sfx.ID, new KeyValuePair<AudioDataManager.SFXAudioData, AudioClip>(sfx, clip));
        }

        // The bank is registered only after all of its clips finish, so PlayOneShot on it throws
        // until then.
        LoadedAudioBanks.Add(bank, dataClipPairs);
    }

    /// <summary>
    /// Empties the bank's inner map and removes the bank. Throws if the bank is not currently
    /// loaded.
    /// </summary>
    public void UnloadAudioBank(string bank)
    {
        if (!LoadedAudioBanks.ContainsKey(bank)) throw new Exception("[SFX] Specified bank doesn't exist.");

        var audioData = LoadedAudioBanks[bank];

        audioData.Clear();
        LoadedAudioBanks.Remove(bank);
    }

    public void PlayOneShot(string bank, string sfx)
    {
        if (!LoadedAudioBanks.ContainsKey(bank)) throw new Exception("[SFX] Specified bank doesn't exist.");

        var sfxBank = LoadedAudioBanks[bank];

        if (!sfxBank.ContainsKey(sfx)) throw new Exception("[SFX] Specified sfx doesn't exist.");

        AudioClip audioClip = sfxBank[sfx].Value;

        // Every one-shot shares this controller's AudioSource at a 0.5 volume scale, so
        // SetSoundEnabled mutes them all together.
        _AudioSource.PlayOneShot(audioClip, 0.5f);
    }

    public void PlaySFX(SFXNames name)
    {
        PlayOneShot("Common", name.ToString());
    }

    /// <summary>
    /// Stops the shared source and each tracked source that still exists, then drops every tracked
    /// entry, including entries still Loading.
    /// </summary>
    public void StopAudio()
    {
        _AudioSource.Stop();

        for (int c = 0; c < _LoadedAudioClips.Count; c++)
        {
            LoadedAudioClip loadedAudioClip = _LoadedAudioClips[c];

            for (int i = 0; i < loadedAudioClip.PlayingSources.Count; i++)
            {
                AudioSource audioSource = loadedAudioClip.PlayingSources[i];

                if (audioSource)
                {
                    audioSource.Stop();
                }
            }
        }

        _LoadedAudioClips.Clear();
    }

    /// <summary>
    /// The flag also freezes Update's pruning, because paused sources report isPlaying as false and
    /// would otherwise be dropped before they could be unpaused.
    /// </summary>
    public void PauseAudio(bool pause)
    {
        _IsPaused = pause;

        for (int c = 0; c < _LoadedAudioClips.Count; c++)
        {
            LoadedAudioClip loadedAudioClip = _LoadedAudioClips[c];

            for (int i = 0; i < loadedAudioClip.PlayingSources.Count; i++)
            {
                AudioSource audioSource = loadedAudioClip.PlayingSources[i];

                if (pause)
                {
                    audioSource.Pause();
                }
                else
                {
                    audioSource.UnPause();
                }
            }
        }
    }

    public void SetSoundEnabled(bool on)
    {
        _AudioSource.volume = on ? 1.0f : 0.0f;
    }

    #endregion

    #region Private Methods

    protected override void Init()
    {
        base.Init();

        _AudioSource = GetComponent<AudioSource>();
        StartCoroutine(LoadDataAndCommonAudio());
    }

    private void Update()
    {
        if (!_IsPaused)
        {
            for (int c = 0; c < _LoadedAudioClips.Count; c++)
            {
                LoadedAudioClip loadedAudioClip = _LoadedAudioClips[c];

                for (int i = 0; i < loadedAudioClip.PlayingSources.Count; i++)
                {
                    AudioSource audioSource = loadedAudioClip.PlayingSources[i];

                    // Unity's bool conversion treats destroyed sources as false, so they are
                    // pruned along with finished ones. The i-- stops the element that shifts into
                    // slot i from being skipped.
                    if (!audioSource || !audioSource.isPlaying)
                    {
                        loadedAudioClip.PlayingSources.RemoveAt(i);
                        i--;
                    }
                }

                // Only Loaded entries with no remaining sources are removed; Loading and Error
                // entries stay in the list.
                if (loadedAudioClip.CurrentState == LoadedAudioClip.State.Loaded && loadedAudioClip.PlayingSources.Count == 0)
                {
                    _LoadedAudioClips.RemoveAt(c);
                    c--;
                }
            }
        }
    }

    /// <summary>
    /// The JSON table must be parsed before any bank loads, because LoadAudioBank asks
    /// AudioDataManager for each bank's records. Each yield on a nested iterator lets Unity finish
    /// that bank before the next one starts.
    /// </summary>
    private IEnumerator LoadDataAndCommonAudio()
    {
        // JSON audio data
        string audioDataPath = "Audio/Data/audio";
        ResourceRequest resource = Resources.LoadAsync<TextAsset>(audioDataPath);

        while (!resource.isDone)
            yield return null;

        string audioData = (resource.asset as TextAsset).text;
        AudioDataManager.Instance.LoadSFXJSON(JsonMapper.ToObject(audioData));

        yield return LoadAudioBank("Common");
        yield return LoadAudioBank("TapTime");
        yield return LoadAudioBank("Oogi");
        yield return LoadAudioBank("PerkPurchase");
        yield return LoadAudioBank("Store");
        yield return LoadAudioBank("HostVO");
        yield return LoadAudioBank("RoiVO");
        yield return LoadAudioBank("Ghosts");

        _IsLoaded = true;
    }

    /// <summary>
    /// Does nothing unless the entry is Loading. The path is the bundle name, a slash, then the
    /// asset name. A missing asset logs a warning and marks the entry Error instead of Loaded.
    /// </summary>
    private IEnumerator LoadAudioClip(LoadedAudioClip loadedAudioClip)
    {
        if (loadedAudioClip.CurrentState == LoadedAudioClip.State.Loading)
        {
            ResourceRequest resource = Resources.LoadAsync<AudioClip>(loadedAudioClip.AssetBundleName + "/" + loadedAudioClip.AssetName);

            while (!resource.isDone)
                yield return null;

            AudioClip audioClip = resource.asset as AudioClip;

            if (audioClip)
            {
                loadedAudioClip.SetAudioClip(audioClip);
            }
            else
            {
                Logging.LogWarning("SFXController.LoadAudioClip(string, string, AssetManager.Source): Could not find an AudioClip asset [" + loadedAudioClip.AssetName + "] in AssetBundle [" + loadedAudioClip.AssetBundleName + "].");
                loadedAudioClip.SetError();
            }
        }
    }

    /// <summary>
    /// Returns the entry whose bundle and asset names both match, or creates one, starts its load
    /// and adds it to the list. The returned entry may still be Loading, with AudioClip null.
    /// </summary>
    private LoadedAudioClip FindLoadedAudioClip(string assetBundleName, string assetName)
    {
        LoadedAudioClip loadedAudioClip = _LoadedAudioClips.Find(x => x.AssetBundleName.Equals(assetBundleName) && x.AssetName.Equals(assetName));

        if (loadedAudioClip == null)
        {
            loadedAudioClip = new LoadedAudioClip(assetBundleName, assetName);
            StartCoroutine(LoadAudioClip(loadedAudioClip));
            _LoadedAudioClips.Add(loadedAudioClip);
        }

        return loadedAudioClip;
    }

    #endregion

    #region Private Fields

    private AudioSource _AudioSource;
    private List<AudioSource> _AvailableSources = new List<AudioSource>();
    private List<LoadedAudioClip> _LoadedAudioClips = new List<LoadedAudioClip>();
    private bool _IsPaused;
    private bool _IsLoaded;

    #endregion
}
