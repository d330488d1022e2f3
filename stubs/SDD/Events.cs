// Stand-in for the SDD.Events event bus (Event base class and EventManager).
using System;
using System.Collections.Generic;

namespace SDD.Events
{
    public class Event { }

    public class EventManager
    {
        public static EventManager Instance { get; } = new EventManager();

        readonly Dictionary<Type, List<(Delegate key, Action<Event> call)>> listeners = new Dictionary<Type, List<(Delegate, Action<Event>)>>();

        internal static void StandInReset() => Instance.listeners.Clear();

        public void AddListener<T>(Action<T> handler) where T : Event
        {
            if (!listeners.TryGetValue(typeof(T), out var list)) listeners[typeof(T)] = list = new List<(Delegate, Action<Event>)>();
            if (list.FindIndex(x => x.key.Equals(handler)) < 0) list.Add((handler, e => handler((T)e)));
        }

        public void RemoveListener<T>(Action<T> handler) where T : Event
        {
            if (listeners.TryGetValue(typeof(T), out var list)) list.RemoveAll(x => x.key.Equals(handler));
        }

        public void Raise(Event e)
        {
            if (!listeners.TryGetValue(e.GetType(), out var list)) return;
            foreach (var l in list.ToArray())
                if (list.Contains(l)) l.call(e);
        }
    }
}
