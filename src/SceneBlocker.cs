using Yarn.Unity;
using UnityEngine;
using UnityEngine.UI;

public class SceneBlocker : MonoBehaviour
{
    [SerializeField] private Image image;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// These commands toggle only the Image component. The GameObject itself stays active.
    /// </summary>
    [YarnCommand("show")]
    public void Show()
    {
        image.enabled = true;
    }

    [YarnCommand("hide")]
    public void Hide()
    {
        image.enabled = false;
    }
}
