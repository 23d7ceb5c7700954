// Replacement for UniRx.Triggers: observables of a GameObject's life-cycle messages.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx.Triggers
{
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        private readonly List<IDisposable> disposeOnDestroy = new List<IDisposable>();
        private readonly Subject<Unit> onDestroy = new Subject<Unit>();

        public void AddDisposableOnDestroy(IDisposable disposable) => disposeOnDestroy.Add(disposable);

        public IObservable<Unit> OnDestroyAsObservable() => onDestroy;

        private void OnDestroy()
        {
            onDestroy.OnNext(Unit.Default);
            onDestroy.OnCompleted();
            foreach (var d in disposeOnDestroy) d.Dispose();
        }
    }
}
