/*
 * Registers the Yarn command gameInitialized, which raises a SceneInitialized event so that a
 * dialogue script can raise that event at a chosen point; parameters are ignored.
 */
using MoreMountains.CorgiEngine;
using SDD.Events;
using UnityEngine;
using Yarn.Unity;

public class YarnInitReady : MonoBehaviour
{
    public DialogueRunner dialogueRunner;

    CharacterPause characterPause;
    PauseMenuController pauseMenuController;

    // Start is called before the first frame update
    void Start()
    {
        dialogueRunner.AddCommandHandler("gameInitialized", GameInitialized);
    }

    void GameInitialized(string[] parameters)
    {
        EventManager.Instance.Raise(new SceneEvents.SceneInitialized());
    }
}
