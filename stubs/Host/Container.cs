// Host stand-in: the plugin attribute, the service registry and locator, the object builder,
// and the one dependency-injection container behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance) where T : class;
        void RegisterInstance<T>() where T : class;
    }

    public class PluginSpec
    {
        public PluginSpec(string name) { Name = name; }
        public string Name { get; }
    }

    public class PluginContext
    {
        public PluginContext(PluginSpec spec, string contentDir, string assemblyDir)
        {
            Spec = spec;
            ContentDir = contentDir;
            AssemblyDir = assemblyDir;
        }

        public PluginSpec Spec { get; }
        public string ContentDir { get; }
        public string AssemblyDir { get; }
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>() where T : class;
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>() where T : class;
    }
}

namespace Finkit.ManicTime.Shared
{
    using Finkit.ManicTime.Shared.Plugins;

    /// <summary>The one container: constructor injection, one shared instance per type.</summary>
    public class Container : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        readonly Dictionary<Type, object> shared = new Dictionary<Type, object>();
        readonly Dictionary<Type, List<object>> registered = new Dictionary<Type, List<object>>();
        readonly object gate = new object();

        public Container()
        {
            RegisterInstance(this);
            Add(typeof(IServiceRegistry), this);
            Add(typeof(IServiceLocator), this);
            Add(typeof(IObjectBuilder), this);
        }

        public void RegisterInstance<T>(T instance) where T : class => Add(typeof(T), instance);

        public void RegisterInstance<T>() where T : class => Resolve(typeof(T));

        public T GetInstance<T>() where T : class => (T)Resolve(typeof(T));

        public T Build<T>() where T : class => (T)Resolve(typeof(T));

        /// <summary>Every instance registered under the type, in the order of registration.</summary>
        public IReadOnlyList<T> GetAllInstances<T>()
        {
            lock (gate)
                return registered.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToList() : new List<T>();
        }

        void Add(Type type, object instance)
        {
            lock (gate)
            {
                if (!registered.TryGetValue(type, out var list))
                    registered[type] = list = new List<object>();
                if (!list.Contains(instance))
                    list.Add(instance);
                shared[type] = instance;
            }
        }

        public object Resolve(Type type) => Resolve(type, Array.Empty<object>());

        /// <summary>The shared instance of the type, built with the given values offered to its constructor first.</summary>
        public object Resolve(Type type, object[] given)
        {
            lock (gate)
            {
                if (shared.TryGetValue(type, out var existing))
                    return existing;
                if (type.IsInterface || type.IsAbstract)
                    throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");
                var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                    ?? throw new InvalidOperationException($"{type.FullName} has no public constructor.");
                var arguments = constructor.GetParameters()
                    .Select(p => given.FirstOrDefault(p.ParameterType.IsInstanceOfType) ?? Resolve(p.ParameterType))
                    .ToArray();
                object instance;
                try
                {
                    instance = constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                shared[type] = instance;
                return instance;
            }
        }
    }
}
