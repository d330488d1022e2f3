namespace Core.Scripts.MainMenu
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// One row of a scroll view; passes on the selection of any ScrollViewButton under it, with
    /// itself as the item.
    /// </summary>
    public class ScrollViewItem : MonoBehaviour
    {
        public _OnSelected OnSelected;

        private void Awake()
        {
            foreach (var button in GetComponentsInChildren<ScrollViewButton>(true))
            {
                button.OnSelected += (go, eventData) => OnSelected?.Invoke(this, go, eventData);
            }
        }

        public delegate void _OnSelected(ScrollViewItem item, GameObject go, BaseEventData eventData);
    }
}
