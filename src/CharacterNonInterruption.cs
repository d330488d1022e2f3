using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// On the player: whether a dialogue holds it, kept by MMNonInterruptionSetter, which also invokes
/// the events.
/// </summary>
public class CharacterNonInterruption : MonoBehaviour
{
    public bool IsTalking;
    public UnityEvent OnDialogueStarted = new UnityEvent();
    public UnityEvent OnDialogueEnded = new UnityEvent();
}
