using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LoadVNScene());
    }
    private IEnumerator LoadVNScene()
    {
        // Loaded additively so the current scene stays loaded beneath the visual-novel scene.
        var loadScene = SceneManager.LoadSceneAsync("VNScene", LoadSceneMode.Additive);
        yield return loadScene;
        while (loadScene.isDone == false)
        {
            Debug.Log(loadScene.progress);
        }
    }
    // Update is called once per frame
    void Update()
    {
        
    }


}
