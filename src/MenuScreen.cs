/*
 * Shows and hides a menu panel by fading its canvas group. Show can also move the main camera to a
 * set position, and it chooses which child gets keyboard or gamepad focus. Awake records every
 * child transform, including inactive ones, so Update can remember the last focused object
 * belonging to this menu. Update also moves a pointer to the focused object's height, and Escape
 * invokes the exit button's click handlers. Show and Hide share one fade tween and kill any
 * running fade before starting theirs.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuScreen : MonoBehaviour
{
    public Button exitButton;

    public GameObject StartObject;
    public GameObject LastSelectedObject;

    /// <summary>
    /// Filled once in Awake, so children added later are not treated as part of this menu.
    /// </summary>
    private HashSet<Transform> childMemory = new HashSet<Transform>();

    public GameObject Pointer;
    public CanvasGroup canvasGroup;

    public Transform CamPos;

    public UnityEvent OnShow;
    public UnityEvent OnHide;

    public bool RetainLastSelectedObject;

    private void Awake()
    {
        var childs = GetComponentsInChildren<Transform>(true);

        for(int i = 0; i < childs.Length; i++)
        {
            childMemory.Add(childs[i]);
        }
    }

    private void OnEnable()
    {
    }

    Tween fadeTween;

    public void Show()
    {
        gameObject.SetActive(true);
        // Killing the old fade matters for a pending Hide: its completion callback deactivates the
        // object and would otherwise switch the panel off after Show.
        if (fadeTween != null && fadeTween.IsActive())
        {
            fadeTween.Kill();
            fadeTween = null;
        }
        fadeTween = canvasGroup.DOFade(1f, 0.25f)
                               .SetUpdate(true);
        if (CamPos != null)
        {
            Camera.main.transform.DOMove(CamPos.position, 0.5f)
                                 .SetEase(Ease.OutQuart)
                                 .SetUpdate(true);
        }

        // When RetainLastSelectedObject is set, focus returns to the last child selected on this
        // menu. It falls back to StartObject when nothing was recorded yet.
        if (RetainLastSelectedObject)
        {
            if(LastSelectedObject != null)
            {
                EventSystem.current.SetSelectedGameObject(LastSelectedObject);
                var button = LastSelectedObject.GetComponent<Button>();
                
                if(button != null)
                {
                    button.Select();
                }
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(StartObject);
            }

        }
        else
        {
            EventSystem.current.SetSelectedGameObject(StartObject);
        }
        OnShow?.Invoke();
    }

    public void Hide()
    {
        if (fadeTween != null && fadeTween.IsActive())
        {
            fadeTween.Kill();
            fadeTween = null;
        }
        fadeTween = canvasGroup.DOFade(0f, 0.25f)
                               .OnComplete(() => gameObject.SetActive(false))
                               .SetUpdate(true);
        OnHide?.Invoke();
    }

    private void Update()
    {
        var curObj = EventSystem.current.currentSelectedGameObject;
        if(Pointer != null && curObj != null)
        {
            // Only the pointer's y follows the selection; its x and z stay where they are.
            Pointer.transform.position = new Vector3(Pointer.transform.position.x, curObj.transform.position.y, Pointer.transform.position.z); 
        }

        // Objects outside this menu's hierarchy are ignored, so focus elsewhere does not overwrite
        // the remembered selection.
        if (curObj != null && childMemory.Contains(curObj.transform))
        {
            LastSelectedObject = curObj;
        }

        if (Input.GetKeyDown(KeyCode.Escape) && gameObject.activeInHierarchy)
        {
            if(exitButton != null)
            {
                exitButton.onClick?.Invoke();
            }          
        }
    }
}
