/*
 * Moves a scene object to the position of another named object, either from a Yarn "teleport"
 * command or from code; both paths look objects up with GameObject.Find and do nothing if either
 * object is missing.
 */
using UnityEngine;
using Yarn.Unity;

public class CharTeleporter : MonoBehaviour
{
    public DialogueRunner dialogueRunner;
    
    public void Start()
    {
        dialogueRunner.AddCommandHandler(
            "teleport",            // the name of the command
            Teleport // the method to run
        );
    }

    /// <summary>
    /// Expects at least two parameters: the name of the object to move and the name of the object
    /// whose position it takes.
    /// </summary>
    private void Teleport(string[] parameters)
    {
        var targetCharacterName = parameters[0];
        var targetPosition = parameters[1];

        var target = GameObject.Find(targetCharacterName);
        var targetPositionObj = GameObject.Find(targetPosition);
        
        if (target != null && targetPositionObj != null)
        {
            target.transform.position = targetPositionObj.transform.position;
        }
    }
    
    public void Teleport(GameObject targetCharacter, string targetPosition)
    {
        var targetPositionObj = GameObject.Find(targetPosition);
        
        if (targetCharacter != null && targetPositionObj != null)
        {
            targetCharacter.transform.position = targetPositionObj.transform.position;
        }
    }
}
