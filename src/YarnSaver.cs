/*
 * Registers the Yarn commands saveGame and resetSaveData, which forward to SaveManager's Save and
 * ResetData so that dialogue can save or clear progress; parameters are ignored.
 */
using UnityEngine;
using Yarn.Unity;

public class YarnSaver : MonoBehaviour
{
    public DialogueRunner dialogueRunner;
    
    // Start is called before the first frame update
    void Start()
    {
        dialogueRunner.AddCommandHandler("saveGame", SaveGame);
        dialogueRunner.AddCommandHandler("resetSaveData", ResetSaveData);
    }

    void ResetSaveData(string[] parameters)
    {
        SaveManager.Instance.ResetData();
    }

    void SaveGame(string[] parameters)
    {
        SaveManager.Instance.Save();
    }
}
