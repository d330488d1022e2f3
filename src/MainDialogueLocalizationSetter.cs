using UnityEngine;
using Yarn.Unity;
using I2.Loc;

public class MainDialogueLocalizationSetter : MonoBehaviour
{
    Yarn.Unity.DialogueRunner dialogueRunner;

    // Start is called before the first frame update
    void Start()
    {
        dialogueRunner = GetComponent<Yarn.Unity.DialogueRunner>();
        if (dialogueRunner != null)
        {
            // The language is set before the string table is added, since the table is chosen by
            // textLanguage.
            dialogueRunner.textLanguage = LocalizationManager.CurrentLanguageCode;
            dialogueRunner.AddStringTable(dialogueRunner.yarnScripts[0]);
        }

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
