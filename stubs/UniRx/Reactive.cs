// Replacement for UniRx: its subjects, reactive properties and commands, disposables and the
// operators the project calls, handing on to System.Reactive. Time-based operators run on the
// engine's main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;
using RxDisposable = System.Reactive.Disposables.Disposable;

namespace UniRx
{
    [Serializable]
    public readonly struct Unit : IEquatable<Unit>
    {
        public static Unit Default => default;
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    public interface ISubject<TSource, TResult> : IObserver<TSource>, IObservable<TResult> { }

    public interface ISubject<T> : ISubject<T, T> { }

    public class Subject<T> : ISubject<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public bool HasObservers => inner.HasObservers;
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
        bool HasValue { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    /// <summary>
    /// Gives its current value to each new subscriber, then every change.
    /// </summary>
    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        [NonSerialized] private readonly System.Reactive.Subjects.Subject<T> changes = new System.Reactive.Subjects.Subject<T>();
        [SerializeField] private T value;

        public ReactiveProperty() : this(default) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            HasValue = true;
        }

        internal ReactiveProperty(IObservable<T> source, bool hasInitial)
        {
            HasValue = hasInitial;
            // This subscription to source is never disposed, so it keeps setting Value after
            // Dispose, where UniRx's ReactiveProperty disposes its source connection on Dispose.
            source.Subscribe(v => Value = v);
        }

        public bool HasValue { get; private set; }

        public T Value
        {
            get => value;
            set
            {
                if (HasValue && EqualityComparer<T>.Default.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T newValue)
        {
            value = newValue;
            HasValue = true;
            changes.OnNext(newValue);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (HasValue) observer.OnNext(value);
            return changes.Subscribe(observer);
        }

        /// <summary>
        /// A subscriber that comes after Dispose still gets the current value and then OnCompleted,
        /// where UniRx sends it only OnCompleted.
        /// </summary>
        public void Dispose() => changes.OnCompleted();

        public override string ToString() => value?.ToString() ?? "null";
    }

    /// <summary>
    /// Unlike UniRx's ReadOnlyReactiveProperty, which has no setter, this one inherits
    /// ReactiveProperty's settable Value and SetValueAndForceNotify.
    /// </summary>
    public class ReadOnlyReactiveProperty<T> : ReactiveProperty<T>, IReadOnlyReactiveProperty<T>
    {
        public ReadOnlyReactiveProperty(IObservable<T> source) : base(source, false) { }
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    public interface IReactiveCommand<T> : IObservable<T>
    {
        IReadOnlyReactiveProperty<bool> CanExecute { get; }
        bool Execute(T parameter);
    }

    /// <summary>
    /// Publishes each executed parameter while CanExecute is true.
    /// </summary>
    public class ReactiveCommand<T> : IReactiveCommand<T>, IDisposable
    {
        private readonly Subject<T> trigger = new Subject<T>();
        private readonly ReactiveProperty<bool> canExecute;

        public ReactiveCommand() : this(true) { }

        public ReactiveCommand(bool initialValue)
        {
            canExecute = new ReactiveProperty<bool>(initialValue);
        }

        public ReactiveCommand(IObservable<bool> canExecuteSource, bool initialValue = true) : this(initialValue)
        {
            // Dispose leaves this subscription running, so a later value from canExecuteSource can
            // make CanExecute true again, where UniRx disposes it.
            canExecuteSource.Subscribe(v => canExecute.Value = v);
        }

        public IReadOnlyReactiveProperty<bool> CanExecute => canExecute;

        public bool Execute(T parameter)
        {
            if (!canExecute.Value) return false;
            trigger.OnNext(parameter);
            return true;
        }

        public IDisposable Subscribe(IObserver<T> observer) => trigger.Subscribe(observer);

        public void Dispose()
        {
            trigger.OnCompleted();
            canExecute.Value = false;
        }
    }

    public class ReactiveCommand : ReactiveCommand<Unit>
    {
        public ReactiveCommand() { }
        public ReactiveCommand(IObservable<bool> canExecuteSource, bool initialValue = true) : base(canExecuteSource, initialValue) { }
        public bool Execute() => Execute(Unit.Default);
    }

    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();

        public CompositeDisposable() { }
        public CompositeDisposable(params IDisposable[] disposables)
        {
            foreach (var d in disposables) inner.Add(d);
        }

        public bool IsDisposed => inner.IsDisposed;
        public int Count => inner.Count;
        public bool IsReadOnly => false;

        /// <summary>
        /// After Dispose, an added item is disposed at once.
        /// </summary>
        public void Add(IDisposable item) => inner.Add(item);
        public bool Remove(IDisposable item) => inner.Remove(item);
        public void Clear() => inner.Clear();
        public bool Contains(IDisposable item) => inner.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
        public void Dispose() => inner.Dispose();
        public IEnumerator<IDisposable> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = RxDisposable.Empty;
        public static IDisposable Create(Action disposeAction) => RxDisposable.Create(disposeAction);
        public static IDisposable CreateWithState<TState>(TState state, Action<TState> disposeAction) =>
            RxDisposable.Create(state, disposeAction);
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>
        /// Disposed when the GameObject is destroyed.
        /// </summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            // A new ObservableDestroyTrigger is added on every call, where UniRx reuses one
            // already on the GameObject, and a null gameObject throws here instead of the
            // disposable being disposed at once as in UniRx.
            gameObject.AddComponent<Triggers.ObservableDestroyTrigger>().AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable =>
            disposable.AddTo(component.gameObject);
    }

    /// <summary>
    /// Stands in the way of no other overload: the Subscribe methods below take it as a last,
    /// optional parameter, so where System.Reactive's Subscribe (namespace System) is also in scope
    /// it is chosen, and where it is not, these hand on to it.
    /// </summary>
    public struct UniRxSubscribeTag { }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, UniRxSubscribeTag tag = default) =>
            System.ObservableExtensions.Subscribe(source);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, UniRxSubscribeTag tag = default) =>
            System.ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, UniRxSubscribeTag tag = default) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted, UniRxSubscribeTag tag = default) =>
            System.ObservableExtensions.Subscribe(source, onNext, onCompleted);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted, UniRxSubscribeTag tag = default) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
    }

    public static class Scheduler
    {
        /// <summary>
        /// Runs work on the engine's main thread, in a frame.
        /// </summary>
        public static readonly IScheduler MainThread = new SynchronizationContextScheduler(EngineLoop.Context, false);
    }

    public static class Observable
    {
        public static IObservable<T> Return<T>(T value) => Rx.Return(value);
        public static IObservable<T> Empty<T>() => Rx.Empty<T>();
        public static IObservable<T> Never<T>() => Rx.Never<T>();
        public static IObservable<T> Throw<T>(Exception error) => Rx.Throw<T>(error);
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(sources);
        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, Scheduler.MainThread);
        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, Scheduler.MainThread);

        /// <summary>
        /// The frame count, in the Update phase of every frame.
        /// </summary>
        public static IObservable<long> EveryUpdate() => EveryFrame(LoopPhase.Update);

        internal static IObservable<long> EveryFrame(LoopPhase phase) => Rx.Create<long>(observer =>
        {
            var stopped = false;
            void Tick()
            {
                if (stopped) return;
                // Each value is Time.frameCount, where UniRx's EveryUpdate counts up from 0 at
                // subscription.
                observer.OnNext(Time.frameCount);
                EngineLoop.Schedule(phase, Tick);
            }
            EngineLoop.Schedule(phase, Tick);
            return RxDisposable.Create(() => stopped = true);
        });

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds) => Rx.Merge(seconds.Prepend(first));
        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) => Rx.Merge(sources);
        public static IObservable<T> Merge<T>(this IObservable<IObservable<T>> sources) => Rx.Merge(sources);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);
        /// <summary>
        /// An empty source just completes here, where UniRx's First ends with an
        /// InvalidOperationException error.
        /// </summary>
        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.Take(source, 1);
        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Take(Rx.Where(source, predicate), 1);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, Scheduler.MainThread);
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Rx.AsObservable(source);
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => Unit.Default);
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => Rx.Switch(sources);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<TR> Zip<T1, T2, TR>(this IObservable<T1> first, IObservable<T2> second, Func<T1, T2, TR> selector) => Rx.Zip(first, second, selector);
        public static IObservable<T> Concat<T>(this IObservable<T> first, IObservable<T> second) => Rx.Concat(first, second);
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => Rx.StartWith(source, value);

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source) => new ReactiveProperty<T>(source, false);
        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source) => new ReadOnlyReactiveProperty<T>(source);

        /// <summary>
        /// Reads the property every frame and publishes it when it changes (and once at first),
        /// until the source object is destroyed or collected.
        /// </summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source,
            Func<TSource, TProperty> propertySelector) where TSource : class
        {
            var reference = new WeakReference<TSource>(source);
            return Rx.DistinctUntilChanged(Rx.Select(Rx.TakeWhile(Rx.StartWith(EveryFrame(LoopPhase.Update), 0L), _ => Alive(reference)),
                _ => reference.TryGetTarget(out var target) ? propertySelector(target) : default));

            static bool Alive(WeakReference<TSource> weak) =>
                weak.TryGetTarget(out var target) && !(target is UnityEngine.Object o && o == null);
        }
    }
}
