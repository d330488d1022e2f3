using CharacterTalkEvents;
using SDD.Events;
using UnityEngine;
using Yarn.Unity;

/// <summary>
/// Starts the main dialogue for NPCs and tells everyone when it starts and ends. The main runner
/// lives in VNScene, which loads after the level, so it is looked up by its tag when needed.
/// </summary>
public class LevelLoader : MonoBehaviour
{
    private DialogueRunner mainDialogueRunner;
    private bool wasRunning;

    public bool IsDialogRunning => MainDialogueRunner != null && MainDialogueRunner.IsDialogueRunning;

    private DialogueRunner MainDialogueRunner
    {
        get
        {
            if (mainDialogueRunner == null)
            {
                var runnerObject = GameObject.FindWithTag("MainDialogueRunner");
                if (runnerObject != null)
                {
                    mainDialogueRunner = runnerObject.GetComponent<DialogueRunner>();
                }
            }

            return mainDialogueRunner;
        }
    }

    private void Start()
    {
        EventManager.Instance.AddListener<NPCStartDialogueEvent>(OnNPCStartDialogue);
    }

    private void OnDestroy()
    {
        EventManager.Instance.RemoveListener<NPCStartDialogueEvent>(OnNPCStartDialogue);
    }

    private void OnNPCStartDialogue(NPCStartDialogueEvent e)
    {
        if (MainDialogueRunner != null)
        {
            MainDialogueRunner.StartDialogue(e.Node);
            CheckDialogueRunning();
        }
    }

    private void Update()
    {
        CheckDialogueRunning();
    }

    /// <summary>
    /// Watched every frame, so a runner that stops (or is unloaded with VNScene) raises the end
    /// event at most a frame late.
    /// </summary>
    private void CheckDialogueRunning()
    {
        var running = IsDialogRunning;
        if (running == wasRunning)
        {
            return;
        }

        wasRunning = running;
        if (running)
        {
            EventManager.Instance.Raise(new DialogueStartEvent());
        }
        else
        {
            EventManager.Instance.Raise(new DialogueEndEvent());
        }
    }
}
