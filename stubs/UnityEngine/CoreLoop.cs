// Stand-in for the Unity player loop (Unity itself can't be had here): a deterministic clock (Time), the lifecycle
// calls in Unity's order, coroutines, Invoke, deferred Destroy, Debug output, and the scenes (SceneManager).
// Engine is the stand-in's own driver: the player program and the tests advance frames and time through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Behaviour> _startQueue = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        static int _building;
        static readonly List<Object> _built = new List<Object>();

        public static event Action Update;
        public static event Action Reset;
        public static float FrameTime = 1f / 30f;
        public static string DataPath = "src";
        public static Action<string> LogSink = Console.WriteLine;
        public static readonly List<string> Errors = new List<string>();
        public static bool Quitted { get; private set; }
        public static GameObject[] AllObjects => Objects.ToArray();

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static void Advance(float seconds)
        {
            for (float end = Time.unscaledTime + seconds - FrameTime / 2; Time.unscaledTime < end;) Frame();
        }

        public static void Frame()
        {
            // Each frame advances the clock by the fixed FrameTime, so deltaTime never varies in
            // this stub, unlike Unity, where it follows the real frame rate.
            Time.Tick(FrameTime);
            SceneManager.RunPending();
            RunStarts();
            // In this stub, fixed steps catch up without any cap, while Unity stops after
            // Time.maximumDeltaTime worth of steps in one frame. Time.time and Time.deltaTime also
            // keep their frame values during FixedUpdate here, whereas Unity returns fixedTime and
            // fixedDeltaTime inside FixedUpdate.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Resume(c => c.Wait is WaitForFixedUpdate);
            }
            RunStarts();
            Broadcast("Update");
            Resume(Ready);
            foreach (var d in Update?.GetInvocationList() ?? new Delegate[0]) Guard((Action)d);
            Broadcast("LateUpdate");
            Resume(c => c.Wait is WaitForEndOfFrame);
            foreach (var d in _destroyQueue.Where(d => d.Value <= Time.time).ToList())
            {
                _destroyQueue.Remove(d);
                DestroyNow(d.Key);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.WaitFrame >= Time.frameCount) return false;
            switch (c.Wait)
            {
                case WaitForSeconds w: return Time.time >= c.ResumeAt;
                case WaitForFixedUpdate _: return false;
                case WaitForEndOfFrame _: return false;
                case Coroutine other: return other.Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void RunStarts()
        {
            while (_startQueue.Count > 0)
            {
                var list = _startQueue.ToList();
                _startQueue.Clear();
                foreach (var b in list.Where(b => b && b.isActiveAndEnabled && !b._started))
                {
                    b._started = true;
                    Call(b, "Start");
                }
            }
        }

        static IEnumerable<T> Live<T>() where T : Behaviour =>
            Objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<T>().ToList());

        static void Broadcast(string message)
        {
            foreach (var b in Live<MonoBehaviour>())
                if (b && b.isActiveAndEnabled && b._started) Call(b, message);
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var mb in Live<MonoBehaviour>())
                foreach (var co in mb._coroutines.ToList())
                    if (!co.Done && mb && mb.gameObject.activeInHierarchy && ready(co)) Step(co);
        }

        internal static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                var top = co.Stack.Peek();
                bool moved = false;
                Guard(() => moved = top.MoveNext());
                if (!moved)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) co.Stop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.Stack.Push(nested); continue; }
                co.Wait = y;
                co.WaitFrame = y is WaitForEndOfFrame || y is WaitForFixedUpdate ? -1 : Time.frameCount;
                if (y is WaitForSeconds w) co.ResumeAt = Time.time + w.Seconds;
                return;
            }
        }

        internal static MethodInfo Method(Type type, string name)
        {
            var key = type.FullName + ":" + name;
            if (_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).LastOrDefault();
            return _methods[key] = m;
        }

        internal static bool Call(object target, string name, object arg = null)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object result = null;
            Guard(() => result = m.Invoke(target, ps.Length == 0 ? null : new[] { arg }));
            if (result is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            return true;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Debug.LogException(inner);
            }
        }

        public static IDisposable Building()
        {
            _building++;
            return new Scope(() =>
            {
                if (--_building > 0) return;
                var list = _built.ToList();
                _built.Clear();
                foreach (var o in list) if (o is GameObject g) Activate(g); else Activate((Component)o);
            });
        }
        class Scope : IDisposable { readonly Action _a; public Scope(Action a) { _a = a; } public void Dispose() => _a(); }

        public static GameObject Prefab(GameObject go)
        {
            foreach (var g in go.Walk(true).ToList()) { g._asset = true; Objects.Remove(g); }
            return go;
        }

        internal static void Activate(GameObject go)
        {
            if (_building > 0) { _built.Add(go); return; }
            foreach (var g in go.Walk(false).ToList())
                foreach (var c in g._components.ToList()) Activate(c);
        }

        internal static void Activate(Component c)
        {
            if (_building > 0) { _built.Add(c); return; }
            if (!(c is Behaviour b) || !c.gameObject.activeInHierarchy || c._destroyed) return;
            if (!b._awoken) { b._awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b._onEnabled && b.gameObject.activeInHierarchy && !b._destroyed)
            {
                b._onEnabled = true;
                Call(b, "OnEnable");
                if (!b._started) _startQueue.Add(b);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b._onEnabled) return;
            b._onEnabled = false;
            Call(b, "OnDisable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToList())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform t in go.transform) Deactivate(t.gameObject);
        }

        internal static void QueueDestroy(Object obj, float at) => _destroyQueue.Add(new KeyValuePair<Object, float>(obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in go.transform) DestroyNow(t.gameObject);
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var c in go._components.ToList()) Kill(c);
                go.transform.parent?.Children.Remove(go.transform);
                Objects.Remove(go);
                go._destroyed = true;
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                if (c is Behaviour b) Disable(b);
                Kill(c);
                c.gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c is Behaviour b && b._awoken) Call(b, "OnDestroy");
            c._destroyed = true;
        }

        public static void SendToAll(string message, object arg = null)
        {
            foreach (var b in Live<MonoBehaviour>()) Call(b, message, arg);
        }
        public static void Pause(bool paused) => SendToAll("OnApplicationPause", paused);
        public static void Quit()
        {
            if (Quitted) return;
            SendToAll("OnApplicationQuit");
            // Then every object is destroyed, as Unity does when the player closes.
            foreach (var g in Objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            Quitted = true;
        }

        public static void ResetAll()
        {
            foreach (var g in Objects) { g._destroyed = true; foreach (var c in g._components) c._destroyed = true; }
            Objects.Clear(); _startQueue.Clear(); _destroyQueue.Clear(); _built.Clear(); Errors.Clear();
            _building = 0; Quitted = false;
            Time.Restart();
            Random.InitState(0);
            SceneManager.Restart();
            Reset?.Invoke();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// In this stub, this follows the simulated unscaled clock, unlike Unity, where
        /// realtimeSinceStartup reads the real time elapsed since the player started.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        internal static void Tick(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }
        internal static void Restart()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.LogSink?.Invoke(message?.ToString() ?? "Null");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        /// <summary>
        /// In this stub, warnings and errors go to the same sink as plain logs, marked only by a
        /// text prefix, unlike Unity, which leaves the message unchanged and records the log type
        /// separately.
        /// </summary>
        public static void LogWarning(object message) => Log("Warning: " + message);
        public static void LogError(object message)
        {
            Engine.Errors.Add(message?.ToString());
            Log("Error: " + message);
        }
        public static void LogException(Exception e) => LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class SceneData
    {
        public string Name; public bool Loaded;
    }

    public struct Scene
    {
        internal readonly SceneData Data;
        internal Scene(SceneData data) { Data = data; }
        public string name => Data?.Name;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static readonly List<SceneData> _loaded = new List<SceneData>();
        static readonly List<Action> _pending = new List<Action>();
        static SceneData _active = new SceneData { Name = "", Loaded = true };
        internal static readonly SceneData DontDestroy = new SceneData { Name = "DontDestroyOnLoad", Loaded = true };
        internal static SceneData Target => _building ?? _active;
        static SceneData _building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void Register(string name, Action build) => _builders[name] = build;

        public static int sceneCount => _loaded.Count;
        public static Scene GetActiveScene() => new Scene(_active);
        public static Scene GetSceneAt(int index) => new Scene(_loaded[index]);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!_builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new SceneOperation();
            _pending.Add(() =>
            {
                Load(sceneName, mode);
                op.Done();
            });
            return op;
        }
        class SceneOperation : AsyncOperation { internal void Done() => Complete(); }

        internal static void RunPending()
        {
            while (_pending.Count > 0)
            {
                var list = _pending.ToList();
                _pending.Clear();
                foreach (var a in list) a();
            }
        }

        static void Unload(SceneData s)
        {
            if (s == null || !s.Loaded) return;
            foreach (var g in Engine.Objects.Where(g => g.transform.parent == null && g._scene == s).ToList()) Engine.DestroyNow(g);
            s.Loaded = false;
            _loaded.Remove(s);
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in _loaded.ToList()) Unload(s);
                foreach (var g in Engine.Objects.Where(g => g.transform.parent == null && g._scene == _active).ToList()) Engine.DestroyNow(g);
            }
            var data = new SceneData { Name = name, Loaded = true };
            _loaded.Add(data);
            if (mode == LoadSceneMode.Single) _active = data;
            using (Engine.Building())
            {
                _building = data;
                try { _builders[name](); } finally { _building = null; }
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        internal static void Restart()
        {
            _loaded.Clear(); _pending.Clear();
            _active = new SceneData { Name = "", Loaded = true };
            sceneLoaded = null;
        }
    }
}
