using TMPro;
using UnityEngine;

/// <summary>
/// Passes text to the TMP text beside it; StoryLog measures its lines through it.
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

    public void SyncText(string text)
    {
        GetComponent<TMP_Text>().text = text;
    }

    public void ForceMeshRefresh()
    {
        GetComponent<TMP_Text>().ForceMeshUpdate();
    }
}
