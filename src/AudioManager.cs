using UnityEngine;

/// <summary>
/// Plays the game's music and sounds from Resources/Sounds. It lives on the DontDestroy object, so the mute
/// states it keeps hold across scenes.
/// </summary>
public class AudioManager : MonoBehaviour {

    public static AudioManager instance = null;

    private AudioSource mMusicSource;
    private AudioSource mSoundSource;

    void Awake()
    {
        instance = this;
        mMusicSource = gameObject.AddComponent<AudioSource>();
        mMusicSource.loop = true;
        mSoundSource = gameObject.AddComponent<AudioSource>();
    }

    public void SetMusicMute(bool mute)
    {
        mMusicSource.mute = mute;
    }

    public void SetSoundMute(bool mute)
    {
        mSoundSource.mute = mute;
    }

    public void PlayButtonSound()
    {
        PlaySound("button");
    }

    private void PlaySound(string clipName)
    {
        mSoundSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + clipName));
    }
}
