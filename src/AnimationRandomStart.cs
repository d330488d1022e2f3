using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Restarts each animator's current state at a random point so copies of the same object don't
/// animate in lockstep.
/// </summary>
public class AnimationRandomStart : MonoBehaviour
{

    [SerializeField]
    private List<Animator> animators = new List<Animator>();


    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnEnable()
    {
        // If we don't have any animators specified, just find the one attached to this gameobject
        if (animators.Count == 0)
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                animators.Add(animator);
            }
        }

        // Calculate the normalised time for all animators this gameobject contains
        float normalisedTime = Random.Range(0f, 1f);
        foreach(Animator animator in animators)
        {
            // Layer index -1 lets Unity pick the layer; every animator shares one random offset so
            // a multi-part rig stays in sync with itself.
            animator.Play(animator.GetCurrentAnimatorStateInfo(0).fullPathHash, -1, normalisedTime);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
