// Stand-in for Prism: Prism.Unity.PrismBootstrapper, the start-up of a Prism program: one Unity container holding the
// region manager and the event aggregator, exposed through CommonServiceLocator, and the modules of the catalog,
// each built through the container and then given RegisterTypes and OnInitialized.
using System;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Unity
{
    public class PrismBootstrapper
    {
        public PrismBootstrapper()
        {
            var container = new UnityContainerExtension();
            Container = container;
            ContainerLocator.Current = container;
            container.RegisterInstance(typeof(IRegionManager), RegionManager.Current);
            container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            var locator = new UnityServiceLocatorAdapter(container.Instance);
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>Where the program registers its services before Run.</summary>
        public IContainerExtension Container { get; }

        public ModuleCatalog ModuleCatalog { get; } = new ModuleCatalog();

        /// <summary>Starts every module of the catalog, in order.</summary>
        public void Run()
        {
            foreach (Type moduleType in ModuleCatalog.Modules)
            {
                var module = (IModule)Container.Resolve(moduleType);
                module.RegisterTypes(Container);
                module.OnInitialized(Container);
            }
        }
    }
}
