/*
 * Binds a UI slider to either the music or the sound-effect volume. Awake reads the saved value
 * from PlayerPrefs and applies it to both the slider and the sound manager. OnValueChanged applies
 * each new value, saves it and plays a click. Music is set on the "bgm" tag and through
 * SetVolumeMusic, while effects use only the "sfx" tag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VolumeSlider : MonoBehaviour
{
    public enum SoundType
    {
        BGM,
        SFX
    }

    public SoundType Type;

    private Slider slider;

    private void Awake()
    {
        slider = GetComponent<Slider>();
        // The listener is added before slider.value is assigned below. Setting a different saved
        // value therefore also runs OnValueChanged, including its click sound.
        slider.onValueChanged.AddListener(OnValueChanged);

        switch (Type)
        {
            case SoundType.BGM:
                {
                    // With no saved key, GetFloat returns 0.
                    var soundSavedValue = PlayerPrefs.GetFloat("BGM_Volume");
                    Debug.Log("BGM Volume:" + soundSavedValue);
                    slider.value = soundSavedValue;
                    SoundManager.Instance.SetVolumeTag("bgm", soundSavedValue);
                    SoundManager.SetVolumeMusic(soundSavedValue);
                    break;
                }
            case SoundType.SFX:
                {
                    var soundSavedValue = PlayerPrefs.GetFloat("SFX_Volume");
                    Debug.Log("SFX Volume:" + soundSavedValue);
                    slider.value = soundSavedValue;
                    SoundManager.Instance.SetVolumeTag("sfx", soundSavedValue);
                    break;
                }
            default:
                // Reached only by an enum value outside BGM and SFX, such as a cast integer.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Every change is saved at once, so dragging the slider writes PlayerPrefs and plays a click
    /// on each step.
    /// </summary>
    private void OnValueChanged(float volume)
    {
        if (Type == SoundType.SFX)
        {
            SoundManager.Instance.SetVolumeTag("sfx", volume);
            PlayerPrefs.SetFloat("SFX_Volume", volume);
        }
        else if (Type == SoundType.BGM)
        {
            SoundManager.Instance.SetVolumeTag("bgm", volume);
            SoundManager.SetVolumeMusic(volume);
            PlayerPrefs.SetFloat("BGM_Volume", volume);
        }
        SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
    }

    private void Update()
    {
        
    }
}
