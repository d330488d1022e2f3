/*
 * Registers the Yarn commands allowPause and disallowPause, which turn pausing on or off in both
 * the CharacterPause ability and the PauseMenuController. Each component is found on first use and
 * cached. A component that is not found is skipped and searched for again on the next call. Both
 * commands ignore their parameters.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;
using Yarn.Unity;

public class YarnInputAllow : MonoBehaviour
{
    public DialogueRunner dialogueRunner;

    CharacterPause characterPause;
    PauseMenuController pauseMenuController;

    // Start is called before the first frame update
    void Start()
    {
        dialogueRunner.AddCommandHandler("allowPause", AllowPause);
        dialogueRunner.AddCommandHandler("disallowPause", DisallowPause);
    }

    void DisallowPause(string[] parameters)
    {
        if (characterPause == null)
        {
            characterPause = FindObjectOfType<CharacterPause>();
        }
        if (characterPause != null)
        {
            // Both places are set on each call, so the two flags match whenever both components
            // exist.
            characterPause.AbilityPermitted = false;
        }

        if (pauseMenuController == null)
        {
            pauseMenuController = FindObjectOfType<PauseMenuController>();
        }
        if (pauseMenuController != null)
        {
            pauseMenuController.AllowPaused = false;
        }
    }

    void AllowPause(string[] parameters)
    {
        if (characterPause == null)
        {
            characterPause = FindObjectOfType<CharacterPause>();
        }
        if (characterPause != null)
            characterPause.AbilityPermitted = true;

        if (pauseMenuController == null)
        {
            pauseMenuController = FindObjectOfType<PauseMenuController>();
        }
        if (pauseMenuController != null)
        {
            pauseMenuController.AllowPaused = true;
        }
    }
}
