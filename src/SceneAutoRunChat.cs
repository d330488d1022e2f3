/*
 * Keeps its container hidden until a scene named VNScene is loaded. It then gives the dialogue
 * runner the InMemoryVariableStorage found in the loaded scenes and shows the container. Awake
 * checks the scenes already loaded, and the VNSceneLoadedEvent listener handles a later load.
 */
using UnityEngine;
using Yarn.Unity;

public class SceneAutoRunChat : MonoBehaviour
{
    [SerializeField] DialogueRunner dialogueRunner;
    [SerializeField] GameObject container;

    private void Awake()
    {
        container.gameObject.SetActive(false);
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
        {
            if (UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name == "VNScene")
            {
                // This runs once for each loaded scene with that name.
                RegisterVariableStorage();
            }
        }

        SDD.Events.EventManager.Instance.AddListener<SceneEvents.VNSceneLoadedEvent>(OnVNSceneLoaded);
    }

    private void OnDestroy()
    {
        SDD.Events.EventManager.Instance.RemoveListener<SceneEvents.VNSceneLoadedEvent>(OnVNSceneLoaded);
    }

    void RegisterVariableStorage()
    {
        var variableStorage = FindObjectOfType<InMemoryVariableStorage>();
        // When no storage is found, the runner keeps its current one and the container is still
        // shown.
        if (variableStorage != null)
        {
            dialogueRunner.variableStorage = variableStorage;
        }
        container.gameObject.SetActive(true);
    }

    private void OnVNSceneLoaded(SceneEvents.VNSceneLoadedEvent e)
    {
        RegisterVariableStorage();
    }
}
