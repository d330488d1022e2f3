using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    private string unloadTarget;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void LoadScene(string sceneName)
    {
        // Forwards the name unchanged; the actual loading is done by LoadingSceneManager.
        LoadingSceneManager.LoadScene(sceneName);
    }

    private void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
    {

    }
}
