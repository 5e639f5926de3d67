// Stand-in for UniRx's Observable factories and operators (the UniRx library can't be had here); timers run on the stand-in clock (Time.time).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        internal static IDisposable Sub<T>(IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            var relay = new Relay<T>(onNext, onError, onCompleted);
            relay.Attach(source.Subscribe(relay));
            return relay;
        }

        public static IObservable<long> Timer(TimeSpan dueTime) => Create<long>(o =>
        {
            var frame = Time.frameCount;
            var at = Time.time + (float)dueTime.TotalSeconds;
            return FrameLoop.Every(() =>
            {
                if (Time.frameCount <= frame || Time.time < at) return;
                o.OnNext(0);
                o.OnCompleted();
            });
        });

        public static IObservable<long> Interval(TimeSpan period) => Create<long>(o =>
        {
            var seconds = (float)period.TotalSeconds;
            var at = Time.time + seconds;
            long count = 0;
            return FrameLoop.Every(() =>
            {
                if (Time.time < at) return;
                at += seconds;
                o.OnNext(count++);
            });
        });

        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine) => Create<Unit>(o =>
        {
            var stopped = false;
            MainThreadDispatcher.Instance.StartCoroutine(Run(coroutine(), o, () => stopped));
            return Disposable.Create(() => stopped = true);
        });

        static IEnumerator Run(IEnumerator routine, IObserver<Unit> observer, Func<bool> stopped)
        {
            while (!stopped())
            {
                bool more;
                Exception error = null;
                try { more = routine.MoveNext(); }
                catch (Exception e) { more = false; error = e; }
                if (error != null) { observer.OnError(error); yield break; }
                if (!more) break;
                yield return routine.Current;
            }
            if (stopped()) yield break;
            observer.OnNext(default(Unit));
            observer.OnCompleted();
        }

        public static IObservable<T> Concat<T>(IEnumerable<IObservable<T>> sources) => Create<T>(o =>
        {
            var e = sources.GetEnumerator();
            IDisposable current = null;
            var disposed = false;
            Action next = null;
            next = () =>
            {
                if (disposed) return;
                if (!e.MoveNext()) { o.OnCompleted(); return; }
                current = Sub(e.Current, o.OnNext, o.OnError, next);
            };
            next();
            return Disposable.Create(() => { disposed = true; current?.Dispose(); });
        });

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) =>
            Create<T>(o => Sub(source, o.OnNext, o.OnError, () => { onCompleted(); o.OnCompleted(); }));

        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) =>
            Create<T>(o => Sub(source, o.OnNext, e => { onError(e); o.OnError(e); }, o.OnCompleted));

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => Create<T>(o =>
        {
            var seconds = (float)dueTime.TotalSeconds;
            var at = Time.time + seconds;
            var timer = FrameLoop.Every(() => { if (Time.time >= at) o.OnError(new TimeoutException()); });
            var sub = Sub(source, v => { at = Time.time + seconds; o.OnNext(v); }, o.OnError, o.OnCompleted);
            return Disposable.Create(() => { timer.Dispose(); sub.Dispose(); });
        });

        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Create<TR>(o =>
        {
            var has = false;
            var last = default(T);
            IDisposable then = null;
            var sub = Sub(source, v => { has = true; last = v; }, o.OnError, () =>
            {
                if (has) then = Sub(selector(last), o.OnNext, o.OnError, o.OnCompleted);
                else o.OnCompleted();
            });
            return Disposable.Create(() => { sub.Dispose(); then?.Dispose(); });
        });

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Create<T>(o => Sub(source, v => { if (predicate(v)) { o.OnNext(v); o.OnCompleted(); } }, o.OnError,
                () => o.OnError(new InvalidOperationException("sequence contains no matching element"))));

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) =>
            Create<Unit>(o => Sub(source, _ => o.OnNext(default(Unit)), o.OnError, o.OnCompleted));

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => Create<T>(o =>
        {
            var done = false;
            Action end = () => { if (done) return; done = true; finallyAction(); };
            var sub = Sub(source, o.OnNext, e => { try { o.OnError(e); } finally { end(); } }, () => { try { o.OnCompleted(); } finally { end(); } });
            return Disposable.Create(() => { sub.Dispose(); end(); });
        });

        /// <summary>
        /// throwOnError is ignored in this stub: an error only sets Error and HasError, whereas
        /// UniRx rethrows it from the yield instruction when the flag is true.
        /// </summary>
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError = false) =>
            new ObservableYieldInstruction<T>(source);

        sealed class AnonymousObservable<T> : IObservable<T>
        {
            readonly Func<IObserver<T>, IDisposable> _subscribe;
            public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { _subscribe = subscribe; }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                var relay = new Relay<T>(observer.OnNext, observer.OnError, observer.OnCompleted);
                relay.Attach(_subscribe(relay));
                return relay;
            }
        }
    }

    public static class ObserveExtensions
    {
        // Emits the current value at once, then each frame it changes; completes when a Unity source is destroyed.
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> selector)
            where TSource : class => Observable.Create<TProperty>(o =>
        {
            var unityObject = source as UnityEngine.Object;
            var last = selector(source);
            o.OnNext(last);
            return FrameLoop.Every(() =>
            {
                if ((object)unityObject != null && !unityObject) { o.OnCompleted(); return; }
                var value = selector(source);
                if (EqualityComparer<TProperty>.Default.Equals(value, last)) return;
                last = value;
                o.OnNext(value);
            });
        });
    }

    public static class AsyncOperationExtensions
    {
        // Emits the operation on the first frame it is done, then completes.
        public static IObservable<T> AsObservable<T>(this T asyncOperation) where T : AsyncOperation => Observable.Create<T>(o =>
        {
            bool live = true;
            asyncOperation.completed += op => { if (!live) return; o.OnNext(asyncOperation); o.OnCompleted(); };
            return Disposable.Create(() => live = false);
        });
    }

    public class ObservableYieldInstruction<T> : CustomYieldInstruction
    {
        internal ObservableYieldInstruction(IObservable<T> source)
        {
            Observable.Sub(source, v => Result = v, e => { Error = e; IsDone = true; }, () => IsDone = true);
        }

        public bool IsDone { get; private set; }
        public bool HasError => Error != null;
        public Exception Error { get; private set; }
        public T Result { get; private set; }

        public override bool keepWaiting => !IsDone;
    }

    // Hidden object that runs FromCoroutine's coroutines; made again if it was destroyed.
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher _instance;

        internal static MainThreadDispatcher Instance
        {
            get
            {
                if (_instance) return _instance;
                var go = new GameObject("MainThreadDispatcher");
                DontDestroyOnLoad(go);
                return _instance = go.AddComponent<MainThreadDispatcher>();
            }
        }
    }
}
