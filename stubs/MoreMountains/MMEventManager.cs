// Stand-in for MoreMountains.Tools' MMEventManager, MMEventListener and their listening extensions.
using System;
using System.Collections.Generic;

namespace MoreMountains.Tools
{
    public interface MMEventListener<T>
    {
        void OnMMEvent(T eventType);
    }

    public static class MMEventManager
    {
        static readonly Dictionary<Type, List<object>> listeners = new Dictionary<Type, List<object>>();

        internal static void StandInReset() => listeners.Clear();

        public static void AddListener<T>(MMEventListener<T> listener)
        {
            if (!listeners.TryGetValue(typeof(T), out var list)) listeners[typeof(T)] = list = new List<object>();
            if (!list.Contains(listener)) list.Add(listener);
        }

        public static void RemoveListener<T>(MMEventListener<T> listener)
        {
            if (listeners.TryGetValue(typeof(T), out var list)) list.Remove(listener);
        }

        public static void TriggerEvent<T>(T newEvent)
        {
            if (!listeners.TryGetValue(typeof(T), out var list)) return;
            foreach (var l in list.ToArray())
                if (list.Contains(l)) ((MMEventListener<T>)l).OnMMEvent(newEvent);
        }
    }

    public static class EventRegister
    {
        public static void MMEventStartListening<T>(this MMEventListener<T> caller) => MMEventManager.AddListener(caller);
        public static void MMEventStopListening<T>(this MMEventListener<T> caller) => MMEventManager.RemoveListener(caller);
    }
}
