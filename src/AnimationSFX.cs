/*
 * Plays sound effects through SoundManager, either a named clip or one that
 * SoundManager.LoadFromGroup picks from a group, on the audio group last set by SetNextAudioGroup.
 */
using UnityEngine;

public class AnimationSFX : MonoBehaviour
{
    string nextAudioGroup;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetNextAudioGroup(string audioGroup)
    {
        nextAudioGroup = audioGroup;
    }

    public void PlaySFX(string sfxName)
    {
        // The chosen group persists across calls; if none has been set it falls back to "SFX" and
        // keeps that value for later calls.
        if (string.IsNullOrEmpty(nextAudioGroup))
        {
            nextAudioGroup = "SFX";
        }
        SoundManager.PlaySFX(nextAudioGroup, "sfx", sfxName);
    }

    public void PlaySFXGroup(string sfxGroupName)
    {
        if (string.IsNullOrEmpty(nextAudioGroup))
        {
            nextAudioGroup = "SFX";
        }
        SoundManager.PlaySFX(nextAudioGroup, "sfx", SoundManager.LoadFromGroup(sfxGroupName));
    }
}
