// Stand-in for the UnityDI container (the library can't be had here): registrations by type and name, property injection of [Dependency].
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityDI
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DependencyAttribute : Attribute { }

    public interface IDependent
    {
        void OnInjected();
    }

    // The container scene objects build themselves up from; the game's composition root sets it.
    public static class ContainerHolder
    {
        public static Container Container;
        static ContainerHolder() { Engine.Reset += () => Container = null; }
    }

    public class Container
    {
        readonly Dictionary<string, Func<object>> _registrations = new Dictionary<string, Func<object>>();

        public Container() { RegisterInstance(this); }

        static string Key(Type type, string name) => type.AssemblyQualifiedName + "|" + name;

        public Container RegisterInstance<T>(T instance, string name = null)
        {
            _registrations[Key(typeof(T), name)] = () => instance;
            return this;
        }

        public Container RegisterType<T>(string name = null, bool singleton = false) where T : class => RegisterType<T, T>(name, singleton);

        // Transient by default: each Resolve builds a new TTo; a singleton is built once, on first Resolve.
        public Container RegisterType<TFrom, TTo>(string name = null, bool singleton = false) where TTo : class, TFrom
        {
            object single = null;
            _registrations[Key(typeof(TFrom), name)] = () =>
            {
                if (single != null) return single;
                var made = Activator.CreateInstance(typeof(TTo), true);
                if (singleton) single = made;
                BuildUp(made);
                return made;
            };
            return this;
        }

        public T Resolve<T>(string name = null) => (T)Resolve(typeof(T), name);

        // Unregistered: a scene component is looked up among the live objects, a plain class is built and injected.
        public object Resolve(Type type, string name = null)
        {
            if (_registrations.TryGetValue(Key(type, name), out var make)) return make();
            if (name != null || type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException("UnityDI: nothing registered for " + type.FullName + (name == null ? "" : " named '" + name + "'"));
            if (typeof(Component).IsAssignableFrom(type)) return UnityEngine.Object.FindObjectOfType(type);
            var made = Activator.CreateInstance(type, true);
            BuildUp(made);
            return made;
        }

        public void BuildUp(object target)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (p.IsDefined(typeof(DependencyAttribute), true))
                        p.SetValue(target, Resolve(p.PropertyType), null);
            (target as IDependent)?.OnInjected();
        }
    }
}
