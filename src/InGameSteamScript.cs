using UnityEngine;
using Steamworks;

/// <summary>
/// The handle must stay in a field, because a Steamworks.NET callback stops firing once its
/// Callback object is garbage collected.
/// </summary>
public class InGameSteamScript : MonoBehaviour
{
    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    // Start is called before the first frame update
    void Start()
    {
        // Registering while Steam is not initialized would fail, so without Steam nothing is
        // hooked up.
        if (SteamManager.Initialized)
        {
            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
    }
}
