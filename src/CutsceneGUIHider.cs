/*
 * Fades a list of UI canvas groups out when the cutscene controller reports a load, and back in
 * when it reports that all are destroyed. Start subscribes both handlers. It first searches the
 * scene for a controller when none was assigned in the Inspector.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CutsceneGUIHider : MonoBehaviour
{
    [SerializeField] private CutsceneController cutsceneController;

    public List<CanvasGroup> canvasGroups = new List<CanvasGroup>();

    private void Start()
    {
        if (cutsceneController == null)
        {
            cutsceneController = FindObjectOfType<CutsceneController>();
        }
        cutsceneController.OnLoaded += Cutscene_OnLoaded;
        cutsceneController.OnAllDestroyed += Cutscene_OnAllDestroyed;
    }

    private void Cutscene_OnAllDestroyed()
    {
        for (int i = 0; i < canvasGroups.Count; i++)
        {
            // Each fade takes 0.3 seconds and tweens only alpha, so the groups' interactable and
            // raycast settings are left as they were.
            canvasGroups[i].DOFade(1f, 0.3f);
        }
    }

    private void Cutscene_OnLoaded()
    {
        for (int i = 0; i < canvasGroups.Count; i++)
        {
            canvasGroups[i].DOFade(0f, 0.3f);
        }
    }

    private void Update()
    {
        
    }
}
