/*
 * Loads the VNScene scene additively at startup, waits for it to finish plus one end of frame,
 * then raises VNSceneLoadedEvent. It then finds the runner tagged MainDialogueRunner. For a saved
 * game, it restores the save before running node Init; for a new game, it runs Init, waits
 * waitSeconds, then runs Start.
 */
using System.Collections;
using Core.Scripts;
using SceneEvents;
using SDD.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarn.Unity;

public class SceneVNLoader : MonoBehaviour
{
    /// <summary>
    /// Delay in seconds between the Init and Start nodes on a new game.
    /// </summary>
    public float waitSeconds;
    public bool CallStartNodeAtStart = true;
    public bool LoadSaveGameDataAtStart;
    public string startNode;
    
    [Header("DebugVN")]
    public string DebugRunNode;
    public bool DoDebugRunNode;
    private void Start()
    {
        StartCoroutine(LoadScene());
    }

    private void Update()
    {

    }

    IEnumerator LoadScene()
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("VNScene", LoadSceneMode.Additive);
        asyncLoad.allowSceneActivation = true;
        yield return asyncLoad;

        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        // Lets the newly loaded scene finish its frame before the event is raised and the tagged
        // runner is looked up.
        yield return new WaitForEndOfFrame();

        EventManager.Instance.Raise(new VNSceneLoadedEvent());

        var dialogueRunner = GameObject.FindGameObjectWithTag("MainDialogueRunner").GetComponent<DialogueRunner>();
        
        if (GameStatics.LoadSavedData)
        {
            //Important: Check for dialogue event so that it is no longer Title but VN
            EventManager.Instance.Raise(new SceneInitialized());
            
            //Load Save Data
            SaveManager.Instance.LoadData();
            SaveManager.Instance.ApplyLoadedData();
            
            dialogueRunner.StartDialogue("Init");
            // Cleared so a later run of this loader starts a new game unless the flag is set
            // again.
            GameStatics.LoadSavedData = false;

        }
        else
        {
            dialogueRunner.StartDialogue("Init"); 
            yield return new WaitForSeconds(waitSeconds);
            // Looked up again after the wait, so the tagged object is fetched afresh.
            dialogueRunner = GameObject.FindGameObjectWithTag("MainDialogueRunner").GetComponent<DialogueRunner>();

            dialogueRunner.StartDialogue("Start");
        }

        yield return null;
    }
}
