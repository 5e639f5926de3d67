// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): Unity itself can't be had here.
// Persistent calls are the ones Unity's inspector stores with the asset; the player adds them with AddPersistentListener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Stand-in only: an inspector-set call of target.methodName, with a fixed argument or, when null, the event's own arguments.
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToList())
            {
                if (!call.target) continue;
                var pass = call.argument != null ? new[] { call.argument } : args;
                var methods = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == call.methodName).ToList();
                var method = methods.FirstOrDefault(m => m.GetParameters().Length == pass.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (method == null) { Debug.LogError("UnityEvent: " + call.target.GetType().Name + " has no method " + call.methodName); continue; }
                method.Invoke(call.target, method.GetParameters().Length == 0 ? null : pass);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var c in _calls.ToList()) c();
        }
    }
}
