/*
 * Sets up the settings menu at Awake and wires the language switcher's event to the localization
 * manager. When the SupportedLang asset is localized, the language selector is shown and becomes
 * the menu's first focus.
 */
using I2.Loc;
using UnityEngine;

public class SettingScreen : MonoBehaviour
{
    public MenuScreen menuScreen;
    [SerializeField] private SupportedLang supportedLang;

    public GameObject LangSelectorContainer;
    public GameObject LangSelector;
    public GameObject Music;


    private void Awake()
    {
        LangSelector.GetComponentInChildren<LanguageHorizontalSwitcher>(true).OnSetLanguage += id => LocalizationManager.CurrentLanguageCode = id;
        if (supportedLang.Localized)
        {
            LangSelectorContainer.gameObject.SetActive(true);
            menuScreen.StartObject = LangSelector;
        }
        else
        {
            // When not localized, the selector is hidden, focus starts on the music control, and
            // the language is fixed to "en-US".
            LangSelectorContainer.gameObject.SetActive(false);
            menuScreen.StartObject = Music;
            LocalizationManager.CurrentLanguageCode = "en-US";
        }
    }

    private void Update()
    {
        
    }
}
