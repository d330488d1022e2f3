/*
 * Advances Yarn dialogue on its own once a script command switches auto talk on. Start registers
 * the startAutoTalk and stopAutoTalk command handlers and subscribes to the line-finished event.
 * Each such event while auto talk is on starts a coroutine that waits the configured time and then
 * marks the current line complete on the dialogue UI. The isAutoTalking flag is shared by the two
 * handlers and the coroutine, and the talk controller is told of every switch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Yarn.Unity;

public class AutoTalk : MonoBehaviour
{
    public DialogueRunner dialogueRunner;
    public DialogueUI dialogueUI;
    public MainTalkController mainTalkController;
    public float AutoTalkWaitDuration = 1f;
    /// <summary>
    /// Built once in Start from AutoTalkWaitDuration, so changing that duration later does not
    /// change the wait between lines.
    /// </summary>
    WaitForSeconds wait;
    private bool isAutoTalking = false;
    public void Start()
    {
        
        wait = new WaitForSeconds(AutoTalkWaitDuration);
        dialogueRunner.AddCommandHandler("startAutoTalk", StartAutoTalk);
        dialogueRunner.AddCommandHandler("stopAutoTalk", StopAutoTalk);
        SDD.Events.EventManager.Instance.AddListener<CharacterTalkEvents.YarnUtilities.AutoTalk.AutoTalkLineFinishEvent>(OnLineFinished);
    }

    private void OnDestroy()
    {
        SDD.Events.EventManager.Instance.RemoveListener<CharacterTalkEvents.YarnUtilities.AutoTalk.AutoTalkLineFinishEvent>(OnLineFinished);
    }

    private void OnLineFinished(CharacterTalkEvents.YarnUtilities.AutoTalk.AutoTalkLineFinishEvent e)
    {
        if (isAutoTalking)
        {
            StartCoroutine(WaitAndMarkComplete());
        }
    }

    IEnumerator WaitAndMarkComplete()
    {
        yield return wait;
        // A wait still pending when auto talk stops completes nothing.
        if (isAutoTalking)
            dialogueUI.MarkLineComplete();
    }

    private void StopAutoTalk(string[] parameters)
    {
        isAutoTalking = false;
        mainTalkController.SetAutoTalking(false);
    }


    private void StartAutoTalk(string[] parameters)
    { 
        MainTalkController.Instance.SetAutoTalkAfterWait(AutoTalkWaitDuration);
        isAutoTalking = true;
        mainTalkController.SetAutoTalking(true);
    }

    void Update()
    {
        
    }
}
