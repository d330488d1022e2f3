/*
 * Exposes sound playback to Yarn dialogue through four commands and to other code through
 * PlaySound, StopSound and SetVolume. Each sound is tracked by clip name in audioSources, so
 * playing the same name again reuses its AudioSource, and looping sources are also listed in
 * LoopingAudio. When a tracked source is destroyed, both collections drop it. Loading, playback,
 * fades and stops go through SoundManager.
 */
using DG.Tweening;
using SDD.Events;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Audio;
using Yarn.Unity;

public class YarnSoundManager : MonoBehaviour
{
    [SerializeField]
    public DialogueRunner dialogueRunner;
    /// <summary>
    /// Keyed by clip name, not by group, so the same clip played in two groups shares one source.
    /// </summary>
    Dictionary<string, AudioSource> audioSources = new Dictionary<string, AudioSource>(); 
    Tween setVolumeTween;
    AudioMixer gameAudioMixer;
    public List <AudioSource> LoopingAudio = new List<AudioSource> ();
    // Start is called before the first frame update
    void Start()
    {
        dialogueRunner.AddCommandHandler("playSound", Yarn_PlaySound);
        dialogueRunner.AddCommandHandler("playSoundLoop", Yarn_PlaySoundLoop);
        dialogueRunner.AddCommandHandler("stopSound", Yarn_StopSound);
        dialogueRunner.AddCommandHandler("stopAllSound", Yarn_StopAllSound);
    }

    void Yarn_PlaySoundLoop(string[] parameters)
    {
        var audioGroup = parameters[0];
        var sfxName = parameters[1];
        PlaySound(audioGroup, sfxName, true);
    }

    public AudioSource PlaySound(string audioGroup, string sfxName, bool loop = false, float fadeInDuration = 0.0f)
    {
        string channel = "";
        // Looping sounds use the bgm channel and others use sfx; the channel only matters when a
        // new source is created.
        if (loop)
        {
            channel = "bgm";
        }
        else
        {
            channel = "sfx";
        }
        AudioClip audioClip = SoundManager.Load(sfxName);
        AudioSource audioSource = null;
        // Reuse path: the existing source is reset, reactivated and routed to the first mixer
        // group whose path matches audioGroup. If no group matches, the source keeps its previous
        // routing.
        if (audioSources.TryGetValue(sfxName, out audioSource))
        {
            SoundManager.ResetSFXObject(audioSource.gameObject);
            audioSource.gameObject.SetActive(true);
            audioSource.Play();
            audioSource.loop = loop;
            if (gameAudioMixer == null)
                gameAudioMixer = Resources.Load("GameAudioMixer") as AudioMixer;
            AudioMixerGroup[] mixerGroups = gameAudioMixer.FindMatchingGroups(audioGroup);
            if (mixerGroups != null && mixerGroups.Length > 0)
            {
                audioSource.outputAudioMixerGroup = mixerGroups[0];
            }
            SoundManager.CrossIn(fadeInDuration, audioSource, null);
        }
        else
        {
            // New path: the source is created and registered, and the subscription removes it from
            // both collections when it is destroyed, so a later call creates a fresh source.
            audioSource = SoundManager.PlaySFX(audioGroup, channel, audioClip, loop, 0, float.MaxValue, float.MaxValue, new Vector3(), null);
            audioSources.Add(sfxName, audioSource);
            audioSource.OnDestroyAsObservable().Subscribe(x =>
            {
                audioSources.Remove(sfxName);
                LoopingAudio.Remove(audioSource);
            });
            SoundManager.CrossIn(fadeInDuration, audioSource);
            
        }
        // The Contains check keeps a single entry per source when a looping sound is played again.
        if (loop && !LoopingAudio.Contains(audioSource))
        {
            LoopingAudio.Add(audioSource);
        }
        return audioSource;
    }

    public void StopSound(string sfxName, float fadeOutDuration = 0.0f)
    {
        AudioSource audioSource;
        // Unknown names do nothing. The source leaves LoopingAudio at once but stays in
        // audioSources, so playing the name again reuses it.
        if (audioSources.TryGetValue(sfxName, out audioSource))
        {
            LoopingAudio.Remove(audioSource);
            SoundManager.CrossOut(fadeOutDuration, audioSource, delegate
            {
                SoundManager.StopSFXObject(audioSource);
            });
        }
    }

    public void SetVolume(string sfxName, float volume, float duration)
    {
        AudioSource audioSource;
        if (audioSources.TryGetValue(sfxName, out audioSource))
        {
            // One tween is shared, so a new call cancels any volume fade still running, even one
            // on a different sound.
            setVolumeTween?.Kill();
            setVolumeTween = DOTween.To(() => audioSource.volume, val => audioSource.volume = val, volume, duration).SetEase(Ease.Linear);
        }
    }

    public void Yarn_PlaySound(string[] parameters)
    {
        var audioGroup = parameters[0];
        var sfxName = parameters[1];
        // The optional third and fourth arguments are loop and fade-in seconds, and unparsable
        // values become false and 0; for example, the arguments Music, theme, true, 2 loop the
        // clip with a 2-second fade-in.
        var loop = "";
        if (parameters.Length > 2)
        {
            loop = parameters[2];
        }
        var fadeInDurationString = "";
        if (parameters.Length > 3)
        {
            fadeInDurationString = parameters[3];
        }

        bool loopBool;
        bool.TryParse(loop, out loopBool);

        float fadeInDuration;
        float.TryParse(fadeInDurationString, out fadeInDuration);

        if (parameters.Length > 3)
        {
            PlaySound(audioGroup, sfxName, loopBool, fadeInDuration);
        }
        else if (parameters.Length > 2)
        {
            PlaySound(audioGroup, sfxName, loopBool, 0f);
        }
        else if (parameters.Length <= 2)
        {
            PlaySound(audioGroup, sfxName, false, 0f);
        }
    }

    public void Yarn_StopSound(string[] parameters)
    {
        var sfxName = parameters[0];
        float fadeOutDuration = 0f;
        if (parameters.Length > 1)
        {
            // The optional second argument is the fade-out in seconds; if it is missing or
            // unparsable, the sound stops with no fade.
            float.TryParse(parameters[1], out fadeOutDuration);
        }

        StopSound(sfxName, fadeOutDuration);
    }

    public void Yarn_StopAllSound(string[] parameters)
    {
        // This method itself does not change audioSources or LoopingAudio.
        SoundManager.Stop();
    }
}
