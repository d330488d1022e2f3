/*
 * Exposes Yarn dialogue commands that move this object, set the facing of its Corgi Engine
 * Character, or ask for an activation change. Yarn passes every argument as a string, so object
 * names are resolved with GameObject.Find and durations are parsed with float.TryParse. Start must
 * run first because the facing commands use the Character component it caches.
 */
using DG.Tweening;
using UnityEngine;
using Yarn.Unity;

public class MainCharaVNObjectMover : MonoBehaviour
{
    private Vector3 initialLocalScale;

    private MoreMountains.CorgiEngine.Character corgiCharacter;

    private void Start()
    {
        corgiCharacter = GetComponent<MoreMountains.CorgiEngine.Character>();

        initialLocalScale = transform.localScale;
    }

    void Update()
    {
    }
    
    [YarnCommand("move")]
    public void Move(string destinationName, string duration)
    {
        var go = GameObject.Find(destinationName);

        if (go != null)
        {
            // If duration does not parse, durVal stays 0 and the tween has zero length; an unknown
            // destination name skips the move entirely.
            float.TryParse(duration, out var durVal);
            transform.DOMove(go.transform.position, durVal).SetEase(Ease.Linear);
        }
    }
    
    
    [YarnCommand("moveAndSetActive")]
    public void Move(string destinationName, string isActive, string duration)
    {
        var go = GameObject.Find(destinationName);

        if (go != null)
        {
            float.TryParse(duration, out var durVal);
            // The activation change is chained to OnComplete, so it happens only once the object
            // has arrived.
            transform.DOMove(go.transform.position, durVal).SetEase(Ease.Linear).OnComplete(() =>
            {
                SetActive(isActive);
            });
        }
    }

    [YarnCommand("face")]
    public void Face(string face)
    {
        // The comparison ignores case, so "Left" and "LEFT" both work; any other word leaves the
        // facing unchanged.
        if (face.ToLower() == "left")
        {
            corgiCharacter.Face(MoreMountains.CorgiEngine.Character.FacingDirections.Left);
        }
        else if (face.ToLower() == "right")
        {
            corgiCharacter.Face(MoreMountains.CorgiEngine.Character.FacingDirections.Right);
        }
    }

    [YarnCommand("faceTo")]
    public void FaceTo(string targetObjectName)
    {
        var go = GameObject.Find(targetObjectName);
        if (go == null)
        {
            return;
        }
        
        // When both x positions are equal, neither branch runs and the current facing is kept.
        if (go.transform.position.x < transform.position.x)
        {
            corgiCharacter.Face(MoreMountains.CorgiEngine.Character.FacingDirections.Left);
        }
        else if (go.transform.position.x > transform.position.x)
        {
            corgiCharacter.Face(MoreMountains.CorgiEngine.Character.FacingDirections.Right);
        }
    }
    
    [YarnCommand("setActive")]
    public void SetActive(string active)
    {
        Debug.LogError("Unimplemented");
    }
}
