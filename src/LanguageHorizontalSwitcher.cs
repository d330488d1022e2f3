/*
 * A selectable control that cycles through the languages listed in a SupportedLang asset using
 * horizontal input. It shows the chosen language's label and raises OnSetLanguage with its id.
 * Start shows the current localization language when the list is non-empty. While the control is
 * selected, Update moves one entry left or right with wrap-around and calls SetLanguage.
 * SetLanguage updates CurrentLanguageId, then the label, then notifies listeners.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LanguageHorizontalSwitcher : Selectable
{
    public delegate void _OnSetLanguage(string languageId);

    public bool Selected;
    public TextMeshProUGUI LanguageLabel;
    [SerializeField] private SupportedLang supportedLang;
    public string CurrentLanguageId;
    private bool isAxisInUse;

    /// <summary>
    /// SettingScreen subscribes a listener here that passes the id on to the localization manager.
    /// </summary>
    public _OnSetLanguage OnSetLanguage;

    private void Start()
    {
        if (supportedLang.Languages.Count > 0)
        {
            SetLanguage(LocalizationManager.CurrentLanguageCode);
        }        
    }

    /// <summary>
    /// Searches linearly and stops at the first match, so duplicate ids resolve to the earliest
    /// entry in the list.
    /// </summary>
    private void SetLanguage(string languageId)
    {
        SupportedLang.Language language = null;
        for(int i = 0; i < supportedLang.Languages.Count; i++)
        {
            if(supportedLang.Languages[i].languageId == languageId)
            {
                language = supportedLang.Languages[i];
                break;
            }
        }
        CurrentLanguageId = language.languageId;
        LanguageLabel.text = language.label;
        // Listeners are notified after the label changes, including on the call from Start, so
        // they also learn the initial language.
        OnSetLanguage?.Invoke(languageId);
    }

    private void Update()
    {
        if (Selected)
        {
            float axis = Input.GetAxisRaw("Horizontal");
            // isAxisInUse lets a held direction move only one entry. It is cleared only when the
            // raw axis reads exactly zero again.
            if (axis != 0 && !isAxisInUse)
            {
                if(axis < 0)
                {
                    //Left
                    Debug.Log("Kiri");
                    var index = supportedLang.Languages.FindIndex(x => x.languageId == CurrentLanguageId);
                    if(index > 0)
                    {
                        index--;
                    }
                    else
                    {
                        // Wraps around: at index 0 a left press goes to the last entry. For
                        // example, with four languages, index 0 becomes 3.
                        index = supportedLang.Languages.Count - 1;
                    }
                    SetLanguage(supportedLang.Languages[index].languageId);
                    SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
                }
                else if(axis > 0)
                {
                    //Right
                    Debug.Log("Kanan");
                    var index = supportedLang.Languages.FindIndex(x => x.languageId == CurrentLanguageId);
                    if (index < supportedLang.Languages.Count - 1)
                    {
                        index++;
                    }
                    else
                    {
                        // At the last index a right press wraps to 0. For example, with four
                        // languages, index 3 becomes 0.
                        index = 0;
                    }
                    SetLanguage(supportedLang.Languages[index].languageId);
                    SoundManager.PlaySFX("SFX", "sfx", "sfx_click2");
                }

                isAxisInUse = true;
            }

            if(axis == 0)
            {
                isAxisInUse = false;
            }
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        Debug.Log("Wah terselect");
        // Selected gates Update, so horizontal input changes the language only while this control
        // has focus.
        Selected = true;
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        Selected = false;
    }
}
