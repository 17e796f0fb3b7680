/*
 * Keeps a single sound object across scene loads, with sc pointing at it. The win, perfect and
 * fail clips play as one-shots on SoundSource, and the music and sound volumes are set separately.
 */
using UnityEngine;

/// <summary>
/// This is the single persistent sound object with the music and the sound sources.
/// </summary>
public class SoundController : MonoBehaviour
{
    public static SoundController sc;

    public AudioSource MusicSource;
    public AudioSource SoundSource;
    public AudioClip winClip;
    public AudioClip perfectClip;
    public AudioClip failClip;

    void Awake()
    {
        // The first instance keeps its object over scene loads. Any later instance destroys its
        // own object, so it never replaces sc.
        if (sc == null)
        {
            DontDestroyOnLoad(gameObject);
            sc = this;
        }
        else if (sc != this)
        {
            Destroy(gameObject);
        }
    }

    public void SetSoundVolume(float volume)
    {
        SoundSource.volume = volume;
    }

    public void SetMusicVolume(float volume)
    {
        MusicSource.volume = volume;
    }

    public void PlayWin()
    {
        SoundSource.PlayOneShot(winClip);
    }

    public void PlayPerfect()
    {
        SoundSource.PlayOneShot(perfectClip);
    }

    public void PlayFail()
    {
        SoundSource.PlayOneShot(failClip);
    }
}
