// Stand-in for UniRx.Triggers (the UniRx library can't be had here): hidden components that turn Unity messages into observables.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx.Triggers
{
    /// <summary>
    /// Lacks UniRx's OnDestroyAsObservable, and disposables come only through an internal Add.
    /// </summary>
    public sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        readonly List<IDisposable> _disposables = new List<IDisposable>();

        internal void Add(IDisposable disposable) => _disposables.Add(disposable);

        void OnDestroy()
        {
            var items = _disposables.ToArray();
            _disposables.Clear();
            foreach (var item in items) item.Dispose();
        }
    }

    /// <summary>
    /// Only OnTriggerEnter is turned into a stream here, while UniRx's trigger also gives
    /// OnTriggerStay and OnTriggerExit streams.
    /// </summary>
    public sealed class ObservableTriggerTrigger : MonoBehaviour
    {
        readonly List<IObserver<Collider>> _enter = new List<IObserver<Collider>>();

        internal IObservable<Collider> OnTriggerEnterAsObservable() => Observable.Create<Collider>(o =>
        {
            _enter.Add(o);
            return Disposable.Create(() => _enter.Remove(o));
        });

        void OnTriggerEnter(Collider other)
        {
            foreach (var o in _enter.ToArray()) o.OnNext(other);
        }

        void OnDestroy()
        {
            var observers = _enter.ToArray();
            _enter.Clear();
            foreach (var o in observers) o.OnCompleted();
        }
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Collider> OnTriggerEnterAsObservable(this Component component)
        {
            var trigger = component.GetComponent<ObservableTriggerTrigger>();
            if (!trigger) trigger = component.gameObject.AddComponent<ObservableTriggerTrigger>();
            return trigger.OnTriggerEnterAsObservable();
        }
    }
}
