/*
 * Shows one background stage at a time, loading stage prefabs from Addressables on first use and
 * keeping the instances for reuse. A StageManagerEvent calls SetStageActive, which uses the stage
 * name as both cache key and address. LoadStage hides the current stage, switches to the requested
 * one, sets its active state, then raises StageManagerReadyEvent; for an uncached key this happens
 * inside the load callback. ClearStages destroys every cached instance.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using SDD.Events;
public class StageManager : MonoBehaviour
{
    /// <summary>
    /// Holds instantiated stages keyed by name; currentStage points at the one switched to last.
    /// </summary>
    [SerializeField]
    private Dictionary<string, GameObject> stages = new Dictionary<string, GameObject>();
    GameObject currentStage;
    void Start()
    {
        EventManager.Instance.AddListener<StageManagerEvent>(OnStageManager);
    }

    private void OnDestroy()
    {
        EventManager.Instance.RemoveListener<StageManagerEvent>(OnStageManager);
    }

    private void OnStageManager(StageManagerEvent e)
    {
        SetStageActive(e.stageName, e.isActive);
    }

    /// <summary>
    /// 背景を設定する
    /// </summary>
    public void SetStageActive(string stageName, bool isActive)
    {
        LoadStage(stageName, stageName, isActive);
    }
    private void ResetCurrentStage()
    {
        if (currentStage != null)
        {
            currentStage.gameObject.SetActive(false);
            currentStage = null;
        }
    }
    public void LoadStage(string key, string addressablePath, bool isActive)
    {
        if (stages.ContainsKey(key))
        {
            ResetCurrentStage();
            currentStage = stages[key];
            stages[key].SetActive(isActive);
            EventManager.Instance.Raise(new StageManagerReadyEvent());
        }
        else
        {
            // The callback runs later, so two requests for the same uncached key can both load;
            // the later one then takes the stage the first has cached.
            Addressables.LoadAssetAsync<GameObject>(addressablePath).Completed += obj =>
            {
                // If the key was cached while this load was pending, recursing takes the cached
                // branch and reuses that instance instead of adding a duplicate key.
                if (stages.ContainsKey(key))
                {
                    LoadStage(key, addressablePath, isActive);
                    return;
                }
                if (obj.Result == null)
                {
                    Debug.LogError("Game object was null:" + addressablePath);
                }
                else
                {
                    ResetCurrentStage();
                    var stage = Instantiate(obj.Result, this.transform);
                    stages.Add(key, stage);
                    stage.SetActive(isActive);
                    currentStage = stage;
                }

                // Raised even when the load returned null, so listeners waiting for it are not
                // left waiting.
                EventManager.Instance.Raise(new StageManagerReadyEvent());
            };
        }
    }

    public void ClearStages()
    {
        foreach (KeyValuePair<string, GameObject> kvp in stages)
        {
            Destroy(kvp.Value);
        }
        stages.Clear();
    }
}

public class StageManagerEvent : Event
{
    public string stageName;
    public bool isActive;
    public StageManagerEvent(string stageName, bool isActive)
    {
        this.stageName = stageName;
        this.isActive = isActive;
    }
}

public class StageManagerReadyEvent : Event
{
}
