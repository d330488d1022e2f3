/*
 * Drives one overheard-conversation panel that has its own DialogueRunner. StartDialogue starts a
 * node, or resumes it after re-typing if it is already running. Show and Hide fade the canvas
 * group over half a second, and Hide deactivates the object when its fade ends.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

public class Overhear : MonoBehaviour
{
    public bool WasVisible = false;
    [SerializeField] CanvasGroup canvasGroup;
    public DialogueRunner dialogueRunner;
    public DialogueUI dialogueUi;
    public DialogueCharacterMover dialogueCharacterMover;
    Coroutine waitAndContinueDialogueRoutine;
    Tween fadeTween;

    public void ContinueLine()
    {
        // These one-second waits are not tracked, so each repeated call marks one more line
        // complete.
        StartCoroutine(WaitAndContinueLine());
    }

    IEnumerator WaitAndContinueLine()
    {
        yield return new WaitForSeconds(1f);
        dialogueUi.MarkLineComplete();
    }

    IEnumerator WaitAndContinueDialogue()
    {
        yield return new WaitForSeconds(2f);
        dialogueRunner.ContinueDialogue();
    }

    public void StartDialogue(string nodeName)
    {
        // A second start on a running runner does not restart the node; it resumes it.
        if (dialogueRunner.IsDialogueRunning)
        {
            ContinueDialogue();
            return;
        }

        dialogueRunner.StartDialogue(nodeName);
    }

    public void ContinueDialogue()
    {
        dialogueCharacterMover.RetypeAllDialogues();
        // Only one delayed continue is pending at a time, so calling again restarts the two-second
        // wait.
        if (waitAndContinueDialogueRoutine != null)
            StopCoroutine(waitAndContinueDialogueRoutine);
        waitAndContinueDialogueRoutine = StartCoroutine(WaitAndContinueDialogue());
    }
    public void Show()
    {
        canvasGroup.alpha = 0f;
        gameObject.SetActive(true);
        // A fade-out still running from Hide is stopped, so it cannot deactivate the shown object.
        fadeTween?.Kill();
        fadeTween = canvasGroup.DOFade(1f, 0.5f);
    }

    public void Hide()
    {
        // Killing the previous tween stops a fade-in from Show from running against this fade-out.
        fadeTween?.Kill();
        fadeTween = canvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
}
