// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject):
// Unity itself can't be had here. Lifecycle and messages are delivered by Engine (CoreLoop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    /// <summary>
    /// Only one of Unity's HideFlags values is defined.
    /// </summary>
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        static int _nextId;
        internal int _id = ++_nextId;
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }
        /// <summary>
        /// This gives the short type name, where Unity's ToString shows the full one with its
        /// namespace, such as UnityEngine.GameObject.
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o == null ? _destroyed : ReferenceEquals(this, o);
        public override int GetHashCode() => _id;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        public static Object Instantiate(Object original) => Clone(original, null);

        static Object Clone(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = (original as GameObject) ?? (original as Component)?.gameObject;
            if (go == null)
            {
                // A non-scene object such as a ScriptableObject is copied shallowly, so its
                // arrays, lists and nested objects stay shared with the original; Unity copies its
                // serialized fields anew.
                var copy = (Object)original.MemberwiseClone();
                copy._id = ++_nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = Cloner.CloneHierarchy(go, map);
            root.name = go.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            Engine.Activate(root);
            return original is GameObject ? root : map[original];
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = (target as GameObject) ?? (target as Component)?.gameObject;
            // This moves the root of whatever hierarchy the object is in, whereas Unity applies
            // DontDestroyOnLoad only to root objects and warns otherwise.
            if (go != null) go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroy);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var live = Engine.Objects.Where(g => g.activeInHierarchy).ToList();
            if (type == typeof(GameObject)) return live.ToArray();
            // Only components on active scene objects are found, so a ScriptableObject or other
            // non-component type never is, though Unity also returns such objects once they are
            // loaded.
            return live.SelectMany(g => g._components).Where(c => type.IsInstanceOfType(c)).Cast<Object>().ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true, _asset;
        internal SceneManagement.SceneData _scene;
        Transform _transform;

        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _scene = SceneManagement.SceneManager.Target;
            _transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(_transform);
            Engine.Objects.Add(this);
            foreach (var t in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform))) AddComponent(t);
            Engine.Activate(this);
        }
        internal GameObject(string name, bool bare) { this.name = name; }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
            if (c is Transform t) _transform = t;
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_destroyed && !_asset && _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws for a tag not defined in its
        /// tag list and logs an error when CompareTag is given one.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string t) => tag == t;

        internal void MoveToScene(SceneManagement.SceneData s)
        {
            _scene = s;
            foreach (Transform c in transform) c.gameObject.MoveToScene(s);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!was && activeInHierarchy) Engine.Activate(this);
            else if (was && !activeInHierarchy) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(_transform is RectTransform))
            {
                var rt = new RectTransform();
                rt.CopyFrom(_transform);
                _components[_components.IndexOf(_transform)] = rt;
                rt._gameObject = this;
                _transform = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Activate(c);
            return c;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g._components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject._components.OfType<T>());
            return list.ToArray();
        }

        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !(_asset && _activeSelf)) yield break;
            yield return this;
            foreach (Transform c in transform.Children.ToList())
                foreach (var g in c.gameObject.Walk(includeInactive)) yield return g;
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in _components.ToList())
                if (c is MonoBehaviour mb && Engine.Call(mb, methodName, value)) any = true;
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var g in Engine.Objects.Where(o => o.activeInHierarchy && o.name == parts[0] && (!name.StartsWith("/") || o.transform.parent == null)))
            {
                var t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1).ToArray()));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get { return _gameObject?.name; } set { if (_gameObject != null) _gameObject.name = value; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        public bool CompareTag(string t) => _gameObject.CompareTag(t);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => _gameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _awoken, _onEnabled, _started;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_gameObject != null && _gameObject.activeInHierarchy)
                {
                    if (value) Engine.Activate(this); else Engine.Disable(this);
                }
            }
        }
        internal void SetEnabledSilently(bool value) { _enabled = value; }
        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            _coroutines.Add(co);
            Engine.Step(co);
            return co;
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopAllCoroutines() { foreach (var c in _coroutines.ToList()) c.Stop(); }

        public static void print(object message) => Debug.Log(message);
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal float ResumeAt;
        internal int WaitFrame;
        internal bool Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { Owner = owner; Stack.Push(root); }
        internal void Stop() { Done = true; Owner?._coroutines.Remove(this); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float Seconds; public WaitForSeconds(float seconds) { Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>
    /// This has no progress, priority or allowSceneActivation, and it is done only when Complete is
    /// called; Unity finishes such operations in the background.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> _completed;
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else _completed += value; }
            remove { _completed -= value; }
        }
        internal protected void Complete()
        {
            if (isDone) return;
            isDone = true;
            _completed?.Invoke(this);
        }
    }

    static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneObject(src, map, pairs);
            foreach (var p in pairs)
                for (var t = p.Key.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Serialized(f)) Set(f, p.Value, Copy(f.GetValue(p.Key), map));
            return root;
        }

        static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, _activeSelf = src._activeSelf, _scene = SceneManagement.SceneManager.Target };
            map[src] = go;
            foreach (var c in src._components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                go.Attach(copy);
                map[c] = copy;
                if (c is Transform t) ((Transform)copy).CopyFrom(t);
                else pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            Engine.Objects.Add(go);
            foreach (Transform child in src.transform.Children.ToList())
                CloneObject(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static readonly object Skip = new object();
        static void Set(FieldInfo f, object target, object value) { if (value != Skip) f.SetValue(target, value); }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            // A null field of a serializable class type stays null in the clone, whereas Unity's
            // serializer gives the clone a fresh instance.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map), i);
                return n;
            }
            var type = v.GetType();
            if (v is IList l && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(type);
                foreach (var e in l) n.Add(Copy(e, map));
                return n;
            }
            if (!type.IsSerializable || typeof(Delegate).IsAssignableFrom(type) || v is IDictionary) return Skip;
            var c = Activator.CreateInstance(type, true);
            // Every instance field of a nested serializable object is copied, private ones
            // included; Unity copies only public or [SerializeField] fields there and leaves the
            // rest as the new instance's constructor set them.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) Set(f, c, Copy(f.GetValue(v), map));
            return c;
        }
    }
}
