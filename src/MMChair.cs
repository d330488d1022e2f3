/*
 * Passes the sit start and end from CharacterSit on to UnityEvents set in the inspector, so each
 * chair can react; Start and Update are empty.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.Events;

public class MMChair : MonoBehaviour
{    
    public UnityEvent OnStartSit = new UnityEvent();
    public UnityEvent OnEndSit = new UnityEvent();

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void StartSit()
    {
        this.OnStartSit?.Invoke();
    }

    public void EndSit()
    {
       this.OnEndSit?.Invoke();
    }
}
