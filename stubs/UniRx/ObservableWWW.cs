// Stand-in for UniRx's ObservableWWW (the UniRx library can't be had here): wraps the stand-in WWW, polled once per frame.
using System;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {
        public static IObservable<string> Get(string url, Hash headers = null, IProgress<float> progress = null) =>
            Fetch(() => new WWW(url), progress, w => w.text);

        public static IObservable<byte[]> GetAndGetBytes(string url, Hash headers = null, IProgress<float> progress = null) =>
            Fetch(() => new WWW(url), progress, w => w.bytes);

        public static IObservable<AssetBundle> LoadFromCacheOrDownload(string url, int version) =>
            Fetch(() => WWW.LoadFromCacheOrDownload(url, version), null, w => w.assetBundle);

        // The result (or the WWW's error) arrives on a later frame, never during Subscribe, as with a coroutine.
        static IObservable<T> Fetch<T>(Func<WWW> start, IProgress<float> progress, Func<WWW, T> result) => Observable.Create<T>(o =>
        {
            var www = start();
            var reported = -1f;
            return FrameLoop.Every(() =>
            {
                if (progress != null && www.progress != reported) progress.Report(reported = www.progress);
                if (!www.isDone) return;
                if (www.error != null) o.OnError(new WWWErrorException(www.error));
                else { o.OnNext(result(www)); o.OnCompleted(); }
            });
        });
    }

    public class Hash : System.Collections.Generic.Dictionary<string, string> { }

    public class WWWErrorException : Exception
    {
        public WWWErrorException(string error) : base(error) { }
    }
}
