// Stand-in for UniRx's observable triggers: OnEnable/OnDisable/OnDestroy/OnPointerEnter AsObservable (UniRx.Triggers).
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public class ObservableStandInTrigger : MonoBehaviour, IPointerEnterHandler
    {
        internal readonly StandInSubject<Unit> enable = new StandInSubject<Unit>(), disable = new StandInSubject<Unit>(), destroy = new StandInSubject<Unit>();
        internal readonly StandInSubject<PointerEventData> pointerEnter = new StandInSubject<PointerEventData>();

        void Awake() { }
        void OnEnable() => enable.Next(Unit.Default);
        void OnDisable() => disable.Next(Unit.Default);
        void OnDestroy()
        {
            destroy.Next(Unit.Default);
            destroy.Clear(); enable.Clear(); disable.Clear(); pointerEnter.Clear();
        }
        public void OnPointerEnter(PointerEventData eventData) => pointerEnter.Next(eventData);

        internal static ObservableStandInTrigger Of(GameObject gameObject)
        {
            var t = gameObject.GetComponent<ObservableStandInTrigger>();
            if (t == null) t = gameObject.AddComponent<ObservableStandInTrigger>();
            return t;
        }
    }

    public static class ObservableTriggerExtensions
    {
        /// <summary>
        /// With a null GameObject or component these throw here, while UniRx returns an empty
        /// sequence, or a single value for OnDestroyAsObservable.
        /// </summary>
        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject) => ObservableStandInTrigger.Of(gameObject).enable;
        public static IObservable<Unit> OnDisableAsObservable(this GameObject gameObject) => ObservableStandInTrigger.Of(gameObject).disable;
        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject) => ObservableStandInTrigger.Of(gameObject).destroy;
        public static IObservable<Unit> OnEnableAsObservable(this Component component) => component.gameObject.OnEnableAsObservable();
        public static IObservable<Unit> OnDisableAsObservable(this Component component) => component.gameObject.OnDisableAsObservable();
        public static IObservable<Unit> OnDestroyAsObservable(this Component component) => component.gameObject.OnDestroyAsObservable();
        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this Component component) => ObservableStandInTrigger.Of(component.gameObject).pointerEnter;
    }
}
