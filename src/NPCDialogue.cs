/*
 * When the CorgiEngine button zone on this object is activated, raises an NPC start-dialogue event
 * for talkToNode, unless the LevelLoader reports that a dialogue is already running.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class NPCDialogue : MonoBehaviour
{
    ButtonActivated dialogueZone;
    MMChair mmChair;
    public string talkToNode;

    LevelLoader levelLoader;

    // Start is called before the first frame update
    void Start()
    {
        dialogueZone = GetComponent<ButtonActivated>();
        mmChair = GetComponent<MMChair>();
        // Objects that also carry an MMChair get no listener, so activating them starts no
        // dialogue from here.
        if(dialogueZone != null && mmChair == null)
        {
            dialogueZone.OnActivation.AddListener(() =>
            {
                if(levelLoader == null)
                {
                    // The LevelLoader is found on the first activation, not in Start.
                    levelLoader = FindObjectOfType<LevelLoader>();
                }

                if (!levelLoader.IsDialogRunning)
                {
                    StartNode(talkToNode);
                }
            });
        }
    }

    public void StartNode(string targetNode)
    {
        SDD.Events.EventManager.Instance.Raise(new CharacterTalkEvents.NPCStartDialogueEvent(targetNode));
    }
}
