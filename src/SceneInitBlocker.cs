/*
 * Keeps a CanvasGroup blocker up until the SDD event manager raises SceneInitialized, then fades
 * it to transparent over half a second and deactivates it. SetUpdate(true) runs the fade on
 * unscaled time. The listener lives from Awake to OnDestroy.
 */
using Yarn.Unity;
using UnityEngine;
using DG.Tweening;
using SDD.Events;

public class SceneInitBlocker : MonoBehaviour
{
    [SerializeField] private CanvasGroup initialBlocker;

    private void Awake()
    {
        SDD.Events.EventManager.Instance.AddListener<SceneEvents.SceneInitialized>(OnSceneInitialized);
    }

    private void OnDestroy()
    {
        SDD.Events.EventManager.Instance.RemoveListener<SceneEvents.SceneInitialized>(OnSceneInitialized);
    }

    private void OnSceneInitialized(SceneEvents.SceneInitialized e)
    {
        initialBlocker.DOFade(0, 0.5f).OnComplete(() =>
        {
            initialBlocker.gameObject.SetActive(false);
        }).SetUpdate(true);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
