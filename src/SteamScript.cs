/*
 * When Steam is initialized, logs the player's persona name, shows the app version with the Steam
 * build id in the version label, and logs each overlay open or close.
 */
using UnityEngine;
using Steamworks;
using TMPro;

public class SteamScript : MonoBehaviour
{
    public TextMeshProUGUI versionText;

    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    // Start is called before the first frame update
    void Start()
    {
        if (SteamManager.Initialized)
        {
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
            Debug.Log(SteamFriends.GetPersonaName());
            versionText.text = $"v{Application.version} ({SteamApps.GetAppBuildId()})";
        }
    }
    void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        // m_bActive is a byte flag; any nonzero value means the overlay opened.
        if (pCallback.m_bActive != 0)
        {
            Debug.Log("Steam Overlay has been activated");
        }
        else
        {
            Debug.Log("Steam Overlay has been closed");
        }
    }
}
