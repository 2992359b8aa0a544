/*
 * Plays one-shot sounds and a looping BGM through two AudioSources on one created GameObject, and
 * saves the sound and BGM on/off switches. Each source getter calls CreateSources first, so the
 * sources exist before use and start muted according to the saved switches.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// 音效与背景音乐, 开关存档 (sound_switch / bgm_switch, 默认开)
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    private const string SOUND_SWITCH = "sound_switch";
    private const string BGM_SWITCH = "bgm_switch";
    private const float REDUCED_BGM_VOLUME = 0.3f;

    private AudioSource soundSource;
    private AudioSource bgmSource;

    public void PlaySound(string name)
    {
        AudioClip clip = LoadClip(name);
        if (clip != null)
            GetSoundSource().PlayOneShot(clip);
    }

    public void StopSound()
    {
        GetSoundSource().Stop();
    }

    public void PlayBGM()
    {
        AudioSource source = GetBGMSource();
        source.volume = 1f;
        // Volume is restored before the isPlaying check. Calling this after ReduceBGM therefore
        // brings the volume back without restarting the track.
        if (source.isPlaying)
            return;
        source.clip = LoadClip(SoundName.BGM);
        source.Play();
    }

    public void ReduceBGM()
    {
        GetBGMSource().volume = REDUCED_BGM_VOLUME;
    }

    public bool GetSoundSwitch()
    {
        return GameData.GetInstance().GetBool(SOUND_SWITCH, true);
    }

    public bool GetBGMSwitch()
    {
        return GameData.GetInstance().GetBool(BGM_SWITCH, true);
    }

    public bool ChangeSoundConfig()
    {
        // Flips the saved value, mutes the live source to match, and returns the new state.
        bool isOn = !GetSoundSwitch();
        GameData.GetInstance().SetBool(SOUND_SWITCH, isOn);
        GetSoundSource().mute = !isOn;
        return isOn;
    }

    public bool ChangeBGMConfig()
    {
        bool isOn = !GetBGMSwitch();
        GameData.GetInstance().SetBool(BGM_SWITCH, isOn);
        GetBGMSource().mute = !isOn;
        return isOn;
    }

    //没有音频文件时同 Unity 播放空音频: 只打警告
    private AudioClip LoadClip(string name)
    {
        try
        {
            return ResourceManager.LoadAudioClip(name, true);
        }
        catch (FileNotFoundException e)
        {
            // Only FileNotFoundException is caught; other load errors still propagate.
            Debug.LogWarning(e.Message);
            return null;
        }
    }

    private AudioSource GetSoundSource()
    {
        CreateSources();
        return soundSource;
    }

    private AudioSource GetBGMSource()
    {
        CreateSources();
        return bgmSource;
    }

    //首次使用或场景切换销毁后重建
    private void CreateSources()
    {
        // Only soundSource is checked; both sources sit on the same object, so they are created
        // and destroyed together.
        if (soundSource != null)
            return;
        GameObject go = new GameObject("SoundManager");
        soundSource = go.AddComponent<AudioSource>();
        soundSource.mute = !GetSoundSwitch();
        bgmSource = go.AddComponent<AudioSource>();
        bgmSource.loop = true;
        bgmSource.mute = !GetBGMSwitch();
    }
}
