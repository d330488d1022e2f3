/*
 * Copies the global dialogue start and end events onto the CharacterNonInterruption on the same
 * object: it sets that component's IsTalking flag and raises its matching callback. The listeners
 * are registered in Start and removed in OnDestroy, so the object needs a CharacterNonInterruption
 * before the first event arrives.
 */
using SDD.Events;
using UnityEngine;
using UnityEngine.Events;

public class MMNonInterruptionSetter : MonoBehaviour
{
    private CharacterNonInterruption _characterNonInterruption;

    void Start()
    {
        this._characterNonInterruption = this.GetComponent<CharacterNonInterruption>();
        EventManager.Instance.AddListener<CharacterTalkEvents.DialogueStartEvent>(OnDialogueStarted);
        EventManager.Instance.AddListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
    }

    private void OnDestroy()
    {
        EventManager.Instance.RemoveListener<CharacterTalkEvents.DialogueStartEvent>(OnDialogueStarted);
        EventManager.Instance.RemoveListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
    }

    void OnDialogueEnded(CharacterTalkEvents.DialogueEndEvent e)
    {
        // The flag is set before the callback runs, so handlers see the new value.
        this._characterNonInterruption.IsTalking = false;
        this._characterNonInterruption.OnDialogueEnded?.Invoke();
    }

    void OnDialogueStarted(CharacterTalkEvents.DialogueStartEvent e)
    {
        this._characterNonInterruption.IsTalking = true;
        this._characterNonInterruption.OnDialogueStarted?.Invoke();
    }

    void Update()
    {
        
    }
}
