/*
 * Holds one character's speech-bubble anchor and color and its name, taken from the GameObject. It
 * reports whether a dialogue is running through a LevelLoader that it finds lazily and keeps.
 */
using UnityEngine;

public class CharacterTalk : MonoBehaviour
{
    private string characterName;

    [UnityEngine.Serialization.FormerlySerializedAs("bubbleTalkLocation")]
    public Transform BubbleTalkLocation;

    public Color BubbleColor = Color.white;

    LevelLoader levelLoader;

    void Start()
    {
        this.characterName = this.gameObject.name;
    }

    private void OnDestroy()
    {

    }

    void Update()
    {
        
    }

    /// <summary>
    /// Returns false while no LevelLoader exists in the scene.
    /// </summary>
    public bool IsTalking()
    {
        if (this.levelLoader == null)
        {
            this.levelLoader = FindObjectOfType<LevelLoader>();
        }

        return this.levelLoader != null && levelLoader.IsDialogRunning;
    }
}
