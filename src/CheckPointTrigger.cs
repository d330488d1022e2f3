/*
 * Saves the game through SaveManager each time the ButtonActivated zone on the same object
 * activates; without such a zone it does nothing.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;

public class CheckPointTrigger : MonoBehaviour
{
    ButtonActivated dialogueZone;

    private void Start() 
    {
        this.dialogueZone = GetComponent<ButtonActivated>();
        if (this.dialogueZone != null)
        {
            this.dialogueZone.OnActivation.AddListener(delegate 
            {
                SaveManager.Instance.Save();
            });
        }
    }
}
