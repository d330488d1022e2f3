using UnityEngine;

public class YarnHintTrigger : MonoBehaviour
{
    public string HintText;
    public bool isLocalizationTerm;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void TriggerHint()
    {
        // With isLocalizationTerm set, HintText is a term key and the hint shows its translation
        // in the current language.
        if (!isLocalizationTerm)
            SDD.Events.EventManager.Instance.Raise(new HintEvents.ShowHint(HintText));
        else
        {
            var localizedTerm = I2.Loc.LocalizationManager.GetTermTranslation(HintText);
            SDD.Events.EventManager.Instance.Raise(new HintEvents.ShowHint(localizedTerm));
        }
    }
}
