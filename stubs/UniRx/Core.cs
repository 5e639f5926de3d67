// Stand-in for UniRx's core types (the UniRx library can't be had here): own IObservable/IObserver/IProgress, Unit, disposables, Subscribe.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public interface IObservable<T> { IDisposable Subscribe(IObserver<T> observer); }

    public interface IObserver<T>
    {
        void OnNext(T value);
        void OnError(Exception error);
        void OnCompleted();
    }

    public interface IProgress<T> { void Report(T value); }

    public class Progress<T> : IProgress<T>
    {
        readonly Action<T> _handler;
        public Progress(Action<T> handler) { _handler = handler; }
        public void Report(T value) { _handler(value); }
    }

    public struct Unit { }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new Anonymous(null);
        public static IDisposable Create(Action dispose) => new Anonymous(dispose);

        sealed class Anonymous : IDisposable
        {
            Action _dispose;
            public Anonymous(Action dispose) { _dispose = dispose; }
            public void Dispose() { var d = _dispose; _dispose = null; d?.Invoke(); }
        }
    }

    public class CompositeDisposable : IDisposable
    {
        readonly List<IDisposable> _items = new List<IDisposable>();
        bool _disposed;

        /// <summary>
        /// A null item is accepted here, unlike UniRx, which throws ArgumentNullException. It is
        /// then stored and only reaches Dispose in Clear, where it throws NullReferenceException.
        /// </summary>
        public void Add(IDisposable item)
        {
            if (_disposed) item.Dispose();
            else _items.Add(item);
        }

        public void Clear()
        {
            var items = _items.ToArray();
            _items.Clear();
            foreach (var item in items) item.Dispose();
        }

        public void Dispose() { _disposed = true; Clear(); }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (!gameObject) { disposable.Dispose(); return disposable; }
            var trigger = gameObject.GetComponent<Triggers.ObservableDestroyTrigger>();
            if (!trigger) trigger = gameObject.AddComponent<Triggers.ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext = null, Action<Exception> onError = null) => Observable.Sub(source, onNext, onError, null);
    }

    // Observer that forwards to delegates, stops after the first OnError/OnCompleted and then disposes what it watches.
    // An error nobody handles is logged, as Unity logs an exception thrown out of a coroutine.
    sealed class Relay<T> : IObserver<T>, IDisposable
    {
        readonly Action<T> _next;
        readonly Action<Exception> _error;
        readonly Action _completed;
        IDisposable _upstream;
        bool _stopped;

        public Relay(Action<T> next, Action<Exception> error, Action completed) { _next = next; _error = error; _completed = completed; }

        public void Attach(IDisposable upstream)
        {
            if (_stopped) upstream.Dispose();
            else _upstream = upstream;
        }

        public void Dispose()
        {
            _stopped = true;
            var d = _upstream;
            _upstream = null;
            d?.Dispose();
        }

        public void OnNext(T value) { if (!_stopped) _next?.Invoke(value); }

        public void OnError(Exception error)
        {
            if (_stopped) return;
            _stopped = true;
            // With no onError given, this stub only logs the exception and stops, whereas UniRx's
            // Subscribe without onError rethrows it.
            try { if (_error != null) _error(error); else Debug.LogException(error); }
            finally { Dispose(); }
        }

        public void OnCompleted()
        {
            if (_stopped) return;
            _stopped = true;
            try { _completed?.Invoke(); }
            finally { Dispose(); }
        }
    }

    // Runs callbacks once per frame on the stand-in engine's Update; all are dropped when the engine resets.
    static class FrameLoop
    {
        static readonly List<Hook> _hooks = new List<Hook>();
        static bool _attached;

        public static IDisposable Every(Action tick)
        {
            if (!_attached)
            {
                _attached = true;
                Engine.Update += Run;
                Engine.Reset += () => _hooks.Clear();
            }
            var hook = new Hook { Tick = tick };
            _hooks.Add(hook);
            return hook;
        }

        static void Run()
        {
            foreach (var hook in _hooks.ToArray())
                if (!hook.Dead) hook.Tick();
        }

        sealed class Hook : IDisposable
        {
            public Action Tick;
            public bool Dead;
            public void Dispose() { Dead = true; _hooks.Remove(this); }
        }
    }
}
