/*
 * Scrolls the credits object between two anchors using a normalized position t that advances each
 * frame and can be scrubbed with the vertical axis.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreditsRoller : MonoBehaviour
{
    public Transform startPos;
    public Transform endPos;
    public Transform creditsObject;

    public float speed = 0.01f;
    public float autoScrollSpeed = 0.1f;

    Vector3 creditsPos;
    float verticalAxisInput;

    [Range(0f, 1f)]
    public float t;
    
    void Start()
    {        
    }
    
    void Update()
    {
        // Only y is set; the x and z of creditsPos stay at zero.
        creditsPos.y = Mathf.Lerp(startPos.localPosition.y, endPos.localPosition.y, t);
        creditsObject.localPosition = creditsPos;

        verticalAxisInput = Input.GetAxis("Player1_Vertical");
        // Input beyond the 0.2 dead zone moves t by verticalAxisInput * speed each frame, not
        // scaled by time; otherwise t auto-scrolls, taking 10 seconds from 0 to 1 at the default
        // 0.1.
        if (Mathf.Abs(verticalAxisInput) > 0.2f)
        {
            t += verticalAxisInput * speed;    
        }
        else
        {
            t += autoScrollSpeed * Time.deltaTime;    
        }
        
        // At the end the credits wrap back to the start.
        if (t >= 1)
        {
            t = 0;
        }
    }
}
