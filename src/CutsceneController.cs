using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Loads cutscene prefabs from Addressables under itself and destroys them again; the main
/// dialogue panel goes to defaultDialoguePosition unless the cutscene has a Talk point.
/// </summary>
public class CutsceneController : MonoBehaviour
{
    private static CutsceneController _instance;
    /// <summary>
    /// Found on first access and cached; while none exists, every access searches the scenes again
    /// and returns null.
    /// </summary>
    public static CutsceneController Instance { get => _instance == null ? _instance = FindObjectOfType<CutsceneController>() : _instance; }

    public RectTransform defaultDialoguePosition;

    public event Action OnLoaded;
    public event Action OnAllDestroyed;

    private readonly List<GameObject> cutscenes = new List<GameObject>();

    /// <summary>
    /// The cutscene loaded last, or null when there is none or it is inactive.
    /// </summary>
    public GameObject GetCurrentActiveCutscene()
    {
        var cutscene = cutscenes.Count > 0 ? cutscenes[cutscenes.Count - 1] : null;
        return cutscene != null && cutscene.activeInHierarchy ? cutscene : null;
    }

    public void LoadCutscene(string key)
    {
        Addressables.LoadAssetAsync<GameObject>(key).Completed += obj =>
        {
            if (obj.Result == null)
            {
                Debug.LogError("Cutscene was null:" + key);
                return;
            }

            cutscenes.Add(Instantiate(obj.Result, transform));
            OnLoaded?.Invoke();
        };
    }

    public void DestroyAllCutscenes()
    {
        foreach (var cutscene in cutscenes)
        {
            Destroy(cutscene);
        }

        cutscenes.Clear();
        OnAllDestroyed?.Invoke();
    }
}
