/*
 * Awake adds two AudioSource components to this object, a looping one for music and one for
 * effects, and puts itself in the static instance that other scripts call through. Each public
 * Play method names a clip under Sounds. Music replaces the looping source's clip and restarts it,
 * while effects go through PlayOneShot, so several can overlap. Muting is set on a source rather
 * than on a clip, so it holds for every later clip played through that source.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the game's music and sounds from Resources/Sounds. It lives on the DontDestroy object, so the mute
/// states it keeps hold across scenes.
/// </summary>
public class AudioManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake; callers that run before this object wakes see null.
    /// </summary>
    public static AudioManager instance = null;

    private AudioSource mMusicSource;
    private AudioSource mSoundSource;

    void Awake()
    {
        instance = this;
        // Both sources are created here, so the mute setters and Play methods need Awake to have
        // run first.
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

    public void PlayMapMusic()
    {
        PlayMusic("map_music");
    }

    public void PlayInGameMusic()
    {
        PlayMusic("ingame_music");
    }

    public void PlayButtonSound()
    {
        PlaySound("button");
    }

    public void PlaySelectMapStar(int starNo)
    {
        // The star number is appended to the clip name: starNo 2 plays Sounds/map_star2.
        PlaySound("map_star" + starNo);
    }

    public void PlayLevelUnlock()
    {
        PlaySound("level_unlock");
    }

    public void PlayHeartFullSound()
    {
        PlaySound("heart_full");
    }

    public void PlayPopWindowSoundWithDelay(float seconds)
    {
        // The coroutine runs on this component, so the delayed sound is lost if the object is
        // destroyed or deactivated before the wait ends.
        StartCoroutine(DelayPlaySound("pop_window", seconds));
    }

    public void PlayIntroSound()
    {
        PlaySound("intro");
    }

    public void PlayInGameStar(int starNo)
    {
        PlaySound("ingame_star" + starNo);
    }

    public void PlayBeeSwimSound()
    {
        PlaySound("bee_swim");
    }

    public void PlayBombSound()
    {
        PlaySound("bomb");
    }

    public void PlayColorBombSound()
    {
        PlaySound("color_bomb");
    }

    public void PlayCrossLineBlastSound()
    {
        PlaySound("cross_line_blast");
    }

    public void PlayElectricSound()
    {
        PlaySound("electric");
    }

    public void PlayLineBlastSound()
    {
        PlaySound("line_blast");
    }

    public void PlayRabbit1Sound()
    {
        PlaySound("rabbit1");
    }

    public void PlayRestMoveToPropSound()
    {
        PlaySound("rest_move_to_prop");
    }

    public void PlayRotateWheelSound()
    {
        PlaySound("rotate_wheel");
    }

    public void PlayCreateItemSound()
    {
        PlaySound("create_item");
    }

    public void PlayTwoUFOBlastSound()
    {
        PlaySound("two_ufo_blast");
    }

    private IEnumerator DelayPlaySound(string clipName, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        PlaySound(clipName);
    }

    private void PlayMusic(string clipName)
    {
        mMusicSource.clip = Resources.Load<AudioClip>("Sounds/" + clipName);
        mMusicSource.Play();
    }

    private void PlaySound(string clipName)
    {
        mSoundSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + clipName));
    }
}
