using SDD.Events;
using UnityEngine;

public class ChatThreadCommandHandler : MonoBehaviour
{
    public Yarn.Unity.DialogueRunner dialogueRunner;
    public void Start()
    {
        dialogueRunner.AddCommandHandler(
            "receiveChat",            // the name of the command
            ReceiveChatThread // the method to run
        );
    }

    /// <summary>
    /// Yarn command: receiveChat &lt;node&gt;. The parameter is a node name; the thread id is
    /// worked out later from that node's tags.
    /// </summary>
    private void ReceiveChatThread(string[] parameters)
    {
        var threadId = parameters[0];
        
        // send event that chat thread is started
        EventManager.Instance.Raise(new CellPhoneEvents.NewChatEvent(threadId));
    }
}
