/*
 * On startup, applies the saved music and sound-effect volumes from PlayerPrefs to the sound
 * manager, and hides the cursor. A volume not yet saved gets a default of 1, which is also written
 * back. Ticking DebugReset at runtime clears all saved prefs once.
 */
using UnityEngine;

public class PlayerPrefLoader : MonoBehaviour
{
    public bool DebugReset;

    private void Awake()
    {
        var bgmData = PlayerPrefs.GetFloat("BGM_Volume", -1f);
        var sfxData = PlayerPrefs.GetFloat("SFX_Volume", -1f);

        // -1 is the missing-key default passed above, so any stored value at or below -1 is
        // treated as unsaved.
        if(bgmData <= -1f)
        {
            PlayerPrefs.SetFloat("BGM_Volume", 1f);
            SoundManager.SetVolumeMusic(1f);
            SoundManager.Instance.SetVolumeTag("bgm", 1f);
        }
        else
        {
            SoundManager.SetVolumeMusic(bgmData);
            SoundManager.Instance.SetVolumeTag("bgm", bgmData);
        }

        if(sfxData <= -1f)
        {
            PlayerPrefs.SetFloat("SFX_Volume", 1f);
            SoundManager.Instance.SetVolumeTag("sfx", 1f);
        }
        else
        {
            SoundManager.Instance.SetVolumeTag("sfx", sfxData);
        }

        Cursor.visible = false;
    }

    private void Update()
    {
        if (DebugReset)
        {
            // The flag is cleared before the wipe, so one tick deletes the prefs exactly once.
            DebugReset = false;
            PlayerPrefs.DeleteAll();
        }
    }
}
