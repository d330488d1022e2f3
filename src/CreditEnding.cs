/*
 * Once, at Start, replaces every "{name}" in the ending text with the player's Steam persona name.
 */
using Steamworks;
using TMPro;
using UnityEngine;

public class CreditEnding : MonoBehaviour
{
    public TextMeshPro endingText;

    void Start()
    {
        endingText.text = endingText.text.Replace("{name}", SteamFriends.GetPersonaName());
    }

    void Update()
    {

    }
}
