/*
 * Registers fadeOut and fadeIn as Yarn commands that take a completion callback and pass the
 * duration, color and callback on to GlobalFader.
 */
using UnityEngine;
using Yarn.Unity;

public class MMFadeCaller : MonoBehaviour
{
    public DialogueRunner dialogueRunner;

    public void Awake()
    {
        dialogueRunner.AddCommandHandler("fadeOut", FadeOut);
        dialogueRunner.AddCommandHandler("fadeIn", FadeIn);
    }

    void FadeOut(string[] parameters, System.Action onComplete)
    {
        float time;
        // An unparsable duration becomes 0, and the color is "black" unless a second parameter
        // gives one; a missing first parameter makes indexing throw.
        float.TryParse(parameters[0], out time);
        string color = null;
        if (parameters.Length > 1)
        {
            color = parameters[1];
        }
        else
        {
            color = "black";
        }
        GlobalFader.Instance.FadeOut(time, color, onComplete);
    }

    void FadeIn(string[] parameters, System.Action onComplete)
    {
        float time;
        float.TryParse(parameters[0], out time);
        string color = null;
        if (parameters.Length > 1)
        {
            color = parameters[1];
        }
        else
        {
            color = "black";
        }
        GlobalFader.Instance.FadeIn(time, color, onComplete);
    }
}
