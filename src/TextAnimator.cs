using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Has no behaviour; adding it to an object changes nothing.
/// </summary>
public class TextAnimator : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
