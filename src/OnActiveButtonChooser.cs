/*
 * Focuses a chosen button each time its object is enabled. It waits one frame first, so the
 * selection happens after the current frame's enabling work.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OnActiveButtonChooser : MonoBehaviour
{
    [SerializeField] private Button selectedButton;
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    private void OnEnable()
    {
        StartCoroutine(SelectContinueButtonLater());
    }

    System.Collections.IEnumerator SelectContinueButtonLater()
    {
        yield return null;

        selectedButton.Select();
        // Clearing the selection before setting it again makes the event system deselect and then
        // reselect the button, even if it was already current.
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
    }
}
