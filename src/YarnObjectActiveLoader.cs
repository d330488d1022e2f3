/*
 * Keeps TargetObject's active state tied to a Yarn boolean variable: true applies SetActive, false
 * or unset applies its opposite. The variable storage is found once and kept in a static field
 * shared by all loaders. Registration happens in Awake if a scene named VNScene is already loaded,
 * or later on the VNScene loaded event, and the vnSceneRegistered flag keeps it to one
 * subscription. On registering, the current value is applied at once; each later set of the
 * variable reapplies it.
 */
using SDD.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarn.Unity;


public class YarnObjectActiveLoader : MonoBehaviour
{
    public static InMemoryVariableStorage variableStorage;
    public string Variable;
    public bool SetActive;
    public GameObject TargetObject;
    bool vnSceneRegistered;

    InMemoryVariableStorage GetVariableStorage()
    {
        if (variableStorage == null)
        {
            variableStorage = FindObjectOfType<InMemoryVariableStorage>();
        }
        return variableStorage;
    }
    private void Awake()
    {
        for(int i = 0; i < SceneManager.sceneCount; i++)
        {
            if(SceneManager.GetSceneAt(i).name == "VNScene")
            {
                RegisterVNSceneListener();
            }
        }
        EventManager.Instance.AddListener<SceneEvents.VNSceneLoadedEvent>(OnVNSceneLoaded);
    }

    void RegisterVNSceneListener()
    {
        if (vnSceneRegistered == false)
        {
            var storage = GetVariableStorage();
            storage.OnSetValue += Storage_OnSetValue;
            var val = storage.GetValue(Variable);
            if (object.Equals(val,Yarn.Value.NULL)== false)
            {
                Storage_OnSetValue(Variable, val);
            }
            else
            {
                TargetObject.SetActive(SetActive == false);
            }
            vnSceneRegistered = true;
        }
    }

    private void OnDestroy()
    {
        EventManager.Instance.RemoveListener<SceneEvents.VNSceneLoadedEvent>(OnVNSceneLoaded);
        // The storage outlives this scene, so its handler is dropped with this loader.
        if (variableStorage != null)
            variableStorage.OnSetValue -= Storage_OnSetValue;
    }

    private void OnVNSceneLoaded(SceneEvents.VNSceneLoadedEvent e)
    {
        RegisterVNSceneListener();
    }

    private void Storage_OnSetValue(string variablename, Yarn.Value value)
    {
        // The storage reports every variable it sets, so other names are ignored.
        if(variablename == Variable)
        {
            if (value.AsBool)
            {
                TargetObject.SetActive(SetActive);
            }
            else
            {
                TargetObject.SetActive(SetActive == false);
            }
        }
    }

    void Update()
    {
        
    }
}
