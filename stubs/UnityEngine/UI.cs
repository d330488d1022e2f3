// Stand-in for Unity's UI widgets (UnityEngine.UI, plus Canvas and CanvasGroup): plain state and toggle groups, no drawing or layout.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public bool interactable = true;
        /// <summary>
        /// Only the field is read here. Unity's Selectable also answers false when a parent
        /// CanvasGroup has interactable off.
        /// </summary>
        public virtual bool IsInteractable() => interactable;
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        ToggleGroup m_Group;
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; if (value) m_Group?.NotifyToggleOn(this); onValueChanged.Invoke(value); }
        }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public ToggleGroup group
        {
            get => m_Group;
            // Joining a group while on does not turn the group's other toggles off. Unity's Toggle
            // notifies the group in that case.
            set { m_Group?.toggles.Remove(this); m_Group = value; m_Group?.toggles.Add(this); }
        }
    }

    // A toggle turned on in the group turns the group's others off, their listeners told.
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in toggles.ToArray()) if (other != toggle) other.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0, maxValue = 1;
        [SerializeField] float m_Value;
        public float value
        {
            get => m_Value;
            set { value = Mathf.Clamp(value, minValue, maxValue); if (value == m_Value) return; m_Value = value; onValueChanged.Invoke(value); }
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        public Scrollbar verticalScrollbar;
        [SerializeField] float m_Vertical = 1;
        public float verticalNormalizedPosition
        {
            // The value is kept as a plain number and moves no content. Unity works it out from
            // the content's bounds against the viewport.
            get => verticalScrollbar != null ? verticalScrollbar.value : m_Vertical;
            set { m_Vertical = Mathf.Clamp01(value); if (verticalScrollbar != null) verticalScrollbar.value = m_Vertical; }
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class VerticalLayoutGroup : LayoutGroup { }
}
