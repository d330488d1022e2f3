/*
 * A selectable settings control that picks the screen's full-screen mode from a list of toggles,
 * each paired with a mode. Awake checks the toggle that matches the current mode, and applies the
 * first listed mode when none matches. While the control is selected, Update steps left or right
 * through the list on horizontal input and turns on the neighbouring toggle. SetFullScreen and
 * SetWindowed take a toggle's boolean value and apply their mode, with a click sound, only when
 * that value is true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FullScreenSwitcher : Selectable
{
    [Serializable]
    public class ToggleModel
    {
        public FullScreenMode State;
        public Toggle Item;
    }

    public List<ToggleModel> Toggles = new List<ToggleModel>();
    private int selectedIndex = 0;

    private bool Selected;

    private void Awake()
    {
        var index = Toggles.FindIndex(x => x.State == Screen.fullScreenMode);
        if (index < 0)
        {
            Screen.fullScreenMode = Toggles[0].State;
            index = 0;
        }
        // SetIsOnWithoutNotify marks the toggle without firing its change event, so startup plays
        // no sound and does not reapply the mode.
        Toggles[index].Item.SetIsOnWithoutNotify(true);
    }

    private bool isAxisInUse;
    private void Update()
    {
        if (Selected)
        {
            float axis = Input.GetAxisRaw("Horizontal");
            // isAxisInUse makes a held stick or key count as one step. It is set after a move and
            // cleared only when the raw axis returns to exactly zero.
            if (axis != 0 && !isAxisInUse)
            {
                if (axis < 0)
                {
                    Debug.Log("Kiri");
                    var index = Toggles.FindIndex(x => x.State == Screen.fullScreenMode);
                    // At the ends the index is clamped, not wrapped. For example, with three
                    // toggles at index 0, a left press stays on 0.
                    if (index > 0)
                    {
                        index--;
                    }
                    // Setting isOn through the property fires the toggle's change event, unlike
                    // the silent set in Awake.
                    Toggles[index].Item.isOn = true;
                    SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
                }
                else if (axis > 0)
                {
                    Debug.Log("Kanan");
                    var index = Toggles.FindIndex(x => x.State == Screen.fullScreenMode);
                    if (index < Toggles.Count - 1)
                    {
                        index++;
                    }
                    Toggles[index].Item.isOn = true;
                    SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
                }

                isAxisInUse = true;
            }
            if (axis == 0)
            {
                isAxisInUse = false;
            }
        }
        
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        // Selected gates Update, so only the focused control reacts to horizontal input.
        Selected = true;
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        Selected = false;
    }

    public void SetFullScreen(bool value)
    {
        if (value)
        {
            SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public void SetWindowed(bool value)
    {
        if (value)
        {
            SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
            Screen.fullScreenMode = FullScreenMode.Windowed;
        }
        
    }
}
