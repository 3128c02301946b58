// Stand-in for Prism: Prism.Unity, the Prism container interfaces over the real Unity container, and the locator
// that CommonServiceLocator's ServiceLocator.Current hands out.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Ioc;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension() : this(new UnityContainer())
        {
        }

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
            Instance.RegisterInstance(typeof(IContainerExtension), this);
            Instance.RegisterInstance(typeof(IContainerProvider), this);
            Instance.RegisterInstance(typeof(IContainerRegistry), this);
        }

        public IUnityContainer Instance { get; }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public T Resolve<T>(params object[] dependencies) => (T)Resolve(typeof(T), dependencies);

        /// <summary>
        /// Here each instance is offered under every base type and interface it has; Prism's
        /// Resolve takes explicit type and instance pairs instead.
        /// </summary>
        public object Resolve(Type type, params object[] dependencies)
        {
            var overrides = new List<ResolverOverride>();
            foreach (object dependency in dependencies ?? new object[0])
            {
                if (dependency == null)
                {
                    continue;
                }
                // A constructor parameter is matched by its declared type: offer the instance under each type it is.
                for (Type t = dependency.GetType(); t != null && t != typeof(object); t = t.BaseType)
                {
                    overrides.Add(new DependencyOverride(t, dependency));
                }
                foreach (Type i in dependency.GetType().GetInterfaces())
                {
                    overrides.Add(new DependencyOverride(i, dependency));
                }
            }
            return Instance.Resolve(type, overrides.ToArray());
        }
    }

    /// <summary>ServiceLocator.Current.GetInstance&lt;T&gt;() and GetAllInstances&lt;T&gt;() over the Unity container.</summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }
}
