using Yarn.Unity;
using UnityEngine;

public class SceneVNCaller : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void StartDialogue(string nodeName)
    {
        // The runner is looked up by tag on every call. The node name must exist in the loaded
        // Yarn program.
        var runner = GameObject.FindGameObjectWithTag("MainDialogueRunner").GetComponent<DialogueRunner>();
        runner.StartDialogue(nodeName);
    }
}
