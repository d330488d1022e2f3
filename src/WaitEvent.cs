/*
 * Lets a Yarn script pause on the waitEvent command until a YarnWaitEventTrigger with the same
 * name is raised through the SDD event manager. Triggers are stored in a list, so a trigger raised
 * before the command runs still lets the command pass; each pass consumes the stored trigger.
 */
using SDD.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitEvent : MonoBehaviour
{
    public Yarn.Unity.DialogueRunner dialogueRunner;

    List<string> triggeredEvents = new List<string>();

    public class YarnWaitEventTrigger : SDD.Events.Event
    {
        public string Trigger;
        public YarnWaitEventTrigger(string trigger)
        {
            Trigger = trigger;
        }
    }

    [Header("Debug")]
    public bool TestTriggerEvent;
    public string TestEvent;


    public void Start()
    {
        EventManager.Instance.AddListener<YarnWaitEventTrigger>(OnYarnWaitTriggered);
        dialogueRunner.AddCommandHandler("waitEvent", CheckWaitEvent);
    }

    private void Update()
    {
        if (TestTriggerEvent)
        {
            // Inspector debug switch: ticking TestTriggerEvent raises TestEvent once, and the
            // switch then resets itself.
            TestTriggerEvent = false;
            EventManager.Instance.Raise(new YarnWaitEventTrigger(TestEvent));
        }
    }

    private void OnDestroy()
    {
        EventManager.Instance.RemoveListener<YarnWaitEventTrigger>(OnYarnWaitTriggered);
    }

    private void OnYarnWaitTriggered(YarnWaitEventTrigger e)
    {
        // Duplicates are dropped, so raising the same name twice before it is waited on releases
        // only one wait.
        if (!triggeredEvents.Contains(e.Trigger))
        {
            triggeredEvents.Add(e.Trigger);
        }
    }

    private void CheckWaitEvent(string[] parameters, System.Action onComplete)
    {
        // The first parameter is the trigger name, so the command needs at least one parameter.
        var waitedTrigger = parameters[0];
        StartCoroutine(DoWaitEvent(waitedTrigger, onComplete));
    }

    IEnumerator DoWaitEvent(string waitedTrigger, System.Action onComplete)
    {
        // Polls once per frame; the dialogue stays blocked until onComplete runs.
        while (!triggeredEvents.Contains(waitedTrigger))
        {
            yield return null;
        }

        // After this removal, a later wait on the same name needs a new trigger.
        triggeredEvents.Remove(waitedTrigger);
        onComplete();
        yield return null;
    }
}
