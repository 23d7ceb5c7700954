// Replacement for UniRx.Triggers: observables of a GameObject's messages and pointer events, and of
// UI events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UniRx.Triggers
{
    public abstract class ObservableTriggerBase : MonoBehaviour { }

    public class ObservableDestroyTrigger : ObservableTriggerBase
    {
        private readonly List<IDisposable> disposeOnDestroy = new List<IDisposable>();
        private readonly Subject<Unit> onDestroy = new Subject<Unit>();

        /// <summary>
        /// If this is called after OnDestroy has run, the disposable is never disposed, and a later
        /// OnDestroyAsObservable subscriber gets only OnCompleted; UniRx disposes it at once and
        /// sends such a late subscriber one Unit.
        /// </summary>
        public void AddDisposableOnDestroy(IDisposable disposable) => disposeOnDestroy.Add(disposable);

        public IObservable<Unit> OnDestroyAsObservable() => onDestroy;

        private void OnDestroy()
        {
            onDestroy.OnNext(Unit.Default);
            onDestroy.OnCompleted();
            foreach (var d in disposeOnDestroy) d.Dispose();
        }
    }

    public class ObservableUpdateTrigger : ObservableTriggerBase
    {
        private readonly Subject<Unit> update = new Subject<Unit>();

        public IObservable<Unit> UpdateAsObservable() => update;

        private void Update() => update.OnNext(Unit.Default);
    }

    public class ObservablePointerDownTrigger : ObservableTriggerBase, IPointerDownHandler
    {
        private readonly Subject<PointerEventData> onPointerDown = new Subject<PointerEventData>();

        public IObservable<PointerEventData> OnPointerDownAsObservable() => onPointerDown;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => onPointerDown.OnNext(eventData);
    }

    public class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        private readonly Subject<PointerEventData> onPointerClick = new Subject<PointerEventData>();

        public IObservable<PointerEventData> OnPointerClickAsObservable() => onPointerClick;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => onPointerClick.OnNext(eventData);
    }

    public class ObservablePointerEnterTrigger : ObservableTriggerBase, IPointerEnterHandler
    {
        private readonly Subject<PointerEventData> onPointerEnter = new Subject<PointerEventData>();

        public IObservable<PointerEventData> OnPointerEnterAsObservable() => onPointerEnter;

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => onPointerEnter.OnNext(eventData);
    }

    public class ObservablePointerExitTrigger : ObservableTriggerBase, IPointerExitHandler
    {
        private readonly Subject<PointerEventData> onPointerExit = new Subject<PointerEventData>();

        public IObservable<PointerEventData> OnPointerExitAsObservable() => onPointerExit;

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => onPointerExit.OnNext(eventData);
    }

    public static class ObservableTriggerExtensions
    {
        private static T Trigger<T>(Component component) where T : Component =>
            component.GetComponent<T>() ?? component.gameObject.AddComponent<T>();

        public static IObservable<Unit> UpdateAsObservable(this Component component) =>
            Trigger<ObservableUpdateTrigger>(component).UpdateAsObservable();

        public static IObservable<Unit> OnDestroyAsObservable(this Component component) =>
            Trigger<ObservableDestroyTrigger>(component).OnDestroyAsObservable();

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component) =>
            Trigger<ObservablePointerDownTrigger>(component).OnPointerDownAsObservable();

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component) =>
            Trigger<ObservablePointerClickTrigger>(component).OnPointerClickAsObservable();
    }
}

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> AsObservable(this UnityEvent unityEvent) =>
            System.Reactive.Linq.Observable.FromEvent<UnityAction, Unit>(
                h => () => h(Unit.Default), unityEvent.AddListener, unityEvent.RemoveListener);

        public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent) =>
            System.Reactive.Linq.Observable.FromEvent<UnityAction<T>, T>(
                h => value => h(value), unityEvent.AddListener, unityEvent.RemoveListener);

        public static IObservable<Unit> OnClickAsObservable(this Button button) => button.onClick.AsObservable();

    }
}
