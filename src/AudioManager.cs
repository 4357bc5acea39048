using UnityEngine;
using System.Collections;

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

    public void PlayIntroSound()
    {
        PlaySound("intro");
    }

    public void PlayInGameStar(int starNo)
    {
        PlaySound("star" + starNo);
    }

    public void PlayPopWindowSoundWithDelay(float delay)
    {
        StartCoroutine(PlaySoundWithDelay("popWindow", delay));
    }

    public void PlayBeeSwimSound()
    {
        PlaySound("beeSwim");
    }

    public void PlayBombSound()
    {
        PlaySound("bomb");
    }

    public void PlayColorBombSound()
    {
        PlaySound("colorBomb");
    }

    public void PlayCrossLineBlastSound()
    {
        PlaySound("crossLineBlast");
    }

    public void PlayElectricSound()
    {
        PlaySound("electric");
    }

    public void PlayLineBlastSound()
    {
        PlaySound("lineBlast");
    }

    public void PlayRabbit1Sound()
    {
        PlaySound("rabbit1");
    }

    public void PlayRestMoveToPropSound()
    {
        PlaySound("restMoveToProp");
    }

    public void PlayRotateWheelSound()
    {
        PlaySound("rotateWheel");
    }

    private IEnumerator PlaySoundWithDelay(string clipName, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlaySound(clipName);
    }

    private void PlaySound(string clipName)
    {
        mSoundSource.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + clipName));
    }
}
