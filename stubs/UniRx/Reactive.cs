// Stand-in for UniRx's ReactiveProperty, ReactiveCollection, CompositeDisposable and Subscribe (UniRx).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public struct Unit { public static readonly Unit Default; }

    public struct CollectionAddEvent<T>
    {
        public int Index { get; }
        public T Value { get; }
        public CollectionAddEvent(int index, T value) { Index = index; Value = value; }
    }

    internal class StandInSubject<T> : IObservable<T>
    {
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        public virtual IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            return new StandInDisposable(() => observers.Remove(observer));
        }
        public void Next(T value) { foreach (var o in observers.ToArray()) o.OnNext(value); }
        public void Clear() { foreach (var o in observers.ToArray()) o.OnCompleted(); observers.Clear(); }
    }

    internal class StandInDisposable : IDisposable
    {
        Action dispose;
        public StandInDisposable(Action dispose) { this.dispose = dispose; }
        public void Dispose() { dispose?.Invoke(); dispose = null; }
    }

    internal class StandInObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        public StandInObserver(Action<T> onNext) { this.onNext = onNext; }
        public void OnNext(T value) => onNext(value);
        public void OnError(Exception error) => throw error;
        public void OnCompleted() { }
    }

    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly StandInSubject<T> changes = new StandInSubject<T>();
        T value;
        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changes.Next(value);
            }
        }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return changes.Subscribe(observer);
        }
    }

    public class ReactiveCollection<T> : Collection<T>
    {
        readonly StandInSubject<CollectionAddEvent<T>> adds = new StandInSubject<CollectionAddEvent<T>>();
        public IObservable<CollectionAddEvent<T>> ObserveAdd() => adds;
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            adds.Next(new CollectionAddEvent<T>(index, item));
        }
    }

    public class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> items = new List<IDisposable>();
        /// <summary>
        /// Adding after Dispose only stores the item here; UniRx's CompositeDisposable disposes it
        /// at once.
        /// </summary>
        public void Add(IDisposable item) => items.Add(item);
        public void Dispose() { foreach (var d in items) d.Dispose(); items.Clear(); }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(new StandInObserver<T>(onNext));

        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}
