using SDD.Events;
using UnityEngine;
using Yarn.Unity;

public class YarnWaitEventTrigger : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Raises the event WaitEvent records; the name must match the waitEvent parameter exactly,
    /// including case.
    /// </summary>
    public void TriggerYarnWaitEvent(string trigger)
    {
        EventManager.Instance.Raise(new WaitEvent.YarnWaitEventTrigger(trigger));
    }
}
