/*
 * Attaching this component has no effect, because its Start, Update, OnEnable and OnDisable
 * methods are all empty.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class PauseScreenController : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        
    }

    private void OnEnable()
    {
        
    }

    private void OnDisable()
    {
        
    }
}
