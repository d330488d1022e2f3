/*
 * Forwards the UI select event for its GameObject to OnSelected, passing the GameObject and event
 * data; with no handler attached nothing happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollViewButton : MonoBehaviour, ISelectHandler
{
    public _OnSelected OnSelected;

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(gameObject, eventData);
    }

    public delegate void _OnSelected(GameObject go, BaseEventData eventData);
}
