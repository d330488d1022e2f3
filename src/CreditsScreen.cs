/*
 * Mirrors this component's enabled state onto creditsObject, showing it on enable and hiding it on
 * disable.
 */
using UnityEngine;

public class CreditsScreen : MonoBehaviour
{
    public GameObject creditsObject;
    
    private void OnEnable()
    {
        creditsObject.SetActive(true);
    }
    
    private void OnDisable()
    {
        creditsObject.SetActive(false);
    }
}
