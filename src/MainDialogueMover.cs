/*
 * Drives the main dialogue panel. Option buttons are mirrored from DialogueUI, and line text
 * arrives from DialogueCharacterMover when a line is routed to the panel. The speaker's name stays
 * in RunningDialogue until the panel reports its talk finished or the panel object is disabled.
 */
using CharacterTalkEvents.YarnUtilities;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Yarn.OptionSet;
using Yarn.Unity;
using System;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class MainDialogueMover : MonoBehaviour
{
    [SerializeField]
    private DialogueUI dialogueUI;

    [SerializeField]
    private MainDialogueUI mainDialogueUI;

    private void Start()
    {
        dialogueUI.onCreateOptionButton.AddListener(OnCreateOptionButton);
        // Options chosen in a bubble end here too, so the panel keeps no buttons of that choice.
        dialogueUI.onOptionsEnd.AddListener(mainDialogueUI.ClearOptionsButton);
    }

    void OnCreateOptionButton(string optionText, Option option, Action action)
    {
        // The wrapped callback runs the choice first and then empties the panel's buttons.
        mainDialogueUI.CreateOptionButton(optionText, option, () =>
        {
            action();
            mainDialogueUI.ClearOptionsButton();
        });
    }

    public void OnLineStartNameAndStory(string charaName, string story)
    {
        // Both removal paths below take the name out again, so whichever happens first ends the
        // entry.
        dialogueUI.RunningDialogue.Add(charaName);
        mainDialogueUI.OnTalkFinished = () =>
        {
            dialogueUI.RunningDialogue.Remove(charaName);
            mainDialogueUI.OnTalkFinished = null;
        };
        mainDialogueUI.gameObject.OnDisableAsObservable().Subscribe(target =>
        {
            dialogueUI.RunningDialogue.Remove(charaName);
        });
        mainDialogueUI.SetTextContent(story);
        var fitter = mainDialogueUI.SizeFitter;
        // Toggling the fitter and forcing the canvas update resizes the panel to the new text
        // within this frame.
        fitter.enabled = false;
        fitter.enabled = true;
        fitter.SetLayoutHorizontal();
        fitter.SetLayoutVertical();
        Canvas.ForceUpdateCanvases();
    }

    void Update()
    {

    }
}
