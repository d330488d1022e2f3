/*
 * Lets a Yarn setActive command show or hide one serialized object; text that bool.TryParse
 * rejects, such as "1", hides it.
 */
using SDD.Events;
using UnityEngine;
using Yarn.Unity;

public class YarnSetObjectActive : MonoBehaviour
{
    public bool IsActive
    {
        get
        {
            // Reads false when a parent is inactive, even if the target itself is set active.
            return targetObject.activeInHierarchy;
        }
    }
    [SerializeField]
    private GameObject targetObject;

    [YarnCommand("setActive")]
    public void SetObjectActive(string value)
    {
        bool val = false;
        bool.TryParse(value, out val);
        if (val)
        {
            targetObject.SetActive(true);
        }
        else
        {
            targetObject.SetActive(false);
        }
    }

    public void SetObjectActive(bool value)
    {
        targetObject.SetActive(value);
    }

}
