/*
 * Plays randomly chosen songs back to back on one AudioSource, with the volume scaled by the
 * save's sound setting. Playback begins only when PlayRandom or PlayClip is called. After that,
 * Update starts another random song each time a clip ends, and it may pick the same one again.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    [SerializeField]
    private AudioSource _Source;
    [SerializeField]
    private AudioClip[] _Songs;
    [SerializeField, Range(0, 1), Tooltip("Is that better, Sam?")]
    private float _MaxVolume = 1.0f;

    private bool _Playing;
    private bool _Paused;

    public void Start()
    {
        PrideRixSave.Instance.OnSoundVolumeChanged += RefreshVolume;
        // Applies the current setting as full volume or silence before any change event arrives.
        RefreshVolume(PrideRixSave.Instance.SoundEnabled ? 1.0f : 0.0f);
    }

    public void OnDestroy()
    {
        if (PrideRixSave.Instance != null)
        {
            PrideRixSave.Instance.OnSoundVolumeChanged -= RefreshVolume;
        }
    }

    public void Update()
    {
        // The _Paused check is needed because a paused AudioSource also reports isPlaying as
        // false.
        if (_Playing && !_Paused && !_Source.isPlaying)
        {
            _Playing = false;
            PlayRandom();
        }
    }

    public void PlayRandom()
    {
        // With no songs, Random.Range(0, 0) returns 0, which PlayClip's bounds check rejects.
        PlayClip(Random.Range(0, _Songs.Length));
    }

    public void PlayClip(int index)
    {
        if (index >= 0 && index < _Songs.Length)
        {
            _Source.clip = _Songs[index];
            _Source.loop = false;
            _Source.Play();
            _Playing = true;
        }
    }

    public void RefreshVolume(float volume)
    {
        // For example, volume 1 with _MaxVolume 0.6 gives 0.6.
        _Source.volume = volume * _MaxVolume;
    }

    public void Pause()
    {
        if (!_Paused)
        {
            _Source.Pause();
            _Paused = true;
        }
    }

    public void Resume()
    {
        if (_Paused)
        {
            _Source.UnPause();
            _Paused = false;
        }
    }
}
