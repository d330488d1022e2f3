// Stand-in for Unity's event system (UnityEngine.EventSystems): selection, select/deselect/pointer-enter handlers, Submit clicks.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        internal static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;
        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }

        void OnEnable() => systems.Add(this);
        void OnDisable() => systems.Remove(this);

        /// <summary>
        /// Only a Submit press is handled here, and it calls onClick on the selected object's
        /// Button directly. Unity's event system hands input to an input module, which also moves
        /// the selection by navigation and sends pointer events.
        /// </summary>
        void Update()
        {
            if (current != this || selected == null || !Input.GetButtonDown("Submit")) return;
            var button = selected.GetComponent<Button>();
            if (button != null && button.IsActive() && button.IsInteractable()) button.onClick.Invoke();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (ReferenceEquals(selected, this.selected)) return;
            alreadySelecting = true;
            try
            {
                Send<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
                this.selected = selected;
                Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally { alreadySelecting = false; }
        }

        internal static void Send<T>(GameObject target, Action<T> call)
        {
            if (target == null) return;
            foreach (var c in target.components.ToArray())
                if (c is T handler && !c.destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)) call(handler);
        }
    }
}
