/*
 * Registers the Yarn command openMainMenu. It pauses through a CorgiEngine event, destroys the
 * persistent dialogue object, unloads the VN scene and then loads the main menu.
 */
using Cysharp.Threading.Tasks;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using SDD.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarn.Unity;

public class YarnSceneSwitcher : MonoBehaviour
{
    public DialogueRunner dialogueRunner;

    // Start is called before the first frame update
    void Start()
    {
        dialogueRunner.AddCommandHandler("openMainMenu", OpenMainMenu);
    }

    async void OpenMainMenu(string[] parameters)
    {
        CorgiEngineEvent.Trigger(CorgiEngineEventTypes.Pause);
        PersistentDialogue.Instance.Unload();
        // The main menu loads only after the VN scene has finished unloading.
        await SceneManager.UnloadSceneAsync("Core/Scenes/VNScene");
        LoadingSceneManager.LoadScene("Core/Scenes/MainMenu");
    }
}
