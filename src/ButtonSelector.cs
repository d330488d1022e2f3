/*
 * Tracks which of its child Buttons is selected in the EventSystem and makes mouse hover act as
 * selection. Initialize gathers every child Button once, including inactive ones, and subscribes
 * to each one's pointer-enter stream. SelectButton lets other scripts set the selection directly,
 * and Update records the latest selection that belongs to the gathered set.
 */
using System.Collections.Generic;
using Core.Scripts.MainMenu;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSelector : MonoBehaviour
{
    private GameObject lastSelectedButton;

    private List<Button> buttons = new List<Button>();

    private List<GameObject> buttonsGO = new List<GameObject>();

    private void Start()
    {
        // buttons is created at declaration, so this in effect only checks that Initialize has not
        // already filled it.
        if (buttons == null || buttons.Count <= 0)
        {
            Initialize();
        }
    }

    private Button currentSelectedPointer;

    public void SelectButton(Button button)
    {
        EventSystem.current.SetSelectedGameObject(button.gameObject);
        button.Select();
        currentSelectedPointer = button;
    }

    void Initialize()
    {
        buttons.AddRange(GetComponentsInChildren<Button>(true));

        for (int i = 0; i < buttons.Count; i++)
        {
            var button = buttons[i];
            buttonsGO.Add(button.gameObject);

            button.OnPointerEnterAsObservable().Subscribe(x =>
            {
                // SetSelectedGameObject does nothing when the object is already selected, so
                // clearing first makes the hovered button get fresh deselect and select events.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(button.gameObject);
                currentSelectedPointer = button;
            });
        }
    }

    public void OnHovered()
    {
        SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
    }

    // Update is called once per frame
    void Update()
    {
        // Selections outside the gathered buttons, including null, leave lastSelectedButton
        // unchanged.
        if (buttonsGO.Contains(EventSystem.current.currentSelectedGameObject))
        {
            lastSelectedButton = EventSystem.current.currentSelectedGameObject;
        }
    }
}
