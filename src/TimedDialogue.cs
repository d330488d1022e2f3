using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedDialogue : MonoBehaviour
{
    public float waitSeconds;
    public string startNode;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(IEStartDialogue());
    }

    IEnumerator IEStartDialogue()
    {
        yield return new WaitForSeconds(waitSeconds);
        // Uses whichever DialogueRunner is found after the delay; with several runners the choice
        // is not fixed.
        FindObjectOfType<Yarn.Unity.DialogueRunner>().StartDialogue(startNode);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
