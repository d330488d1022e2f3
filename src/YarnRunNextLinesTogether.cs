/*
 * Registers the Yarn command runNextLinesTogether, which passes its first argument as a count to
 * the DialogueUI's skipLineCount.
 */
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

public class YarnRunNextLinesTogether : MonoBehaviour
{
    public DialogueRunner dialogueRunner;
    public DialogueUI dialogueUI;

    int toSkipCount = 0;
    int currentCount = 0;

    public void Awake()
    {
        dialogueRunner.AddCommandHandler("runNextLinesTogether", LineSkipper);
    }

    void LineSkipper(string[] parameters)
    {
        toSkipCount = 0;
        // A numeric argument such as 3 sets skipLineCount to 3; a non-numeric argument leaves it
        // unchanged.
        if (int.TryParse(parameters[0], out toSkipCount))
        {
            dialogueUI.skipLineCount = toSkipCount;
        }
    }
}
