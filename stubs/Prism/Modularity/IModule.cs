// Stand-in for Prism: Prism.Modularity, the module contract that each widget part implements, and the catalog of
// modules that the program starts.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    /// <summary>The module types to start, in the order they were added.</summary>
    public class ModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IReadOnlyList<Type> Modules => _modules;

        public ModuleCatalog AddModule(Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
            {
                throw new ArgumentException(moduleType + " is not an IModule.", nameof(moduleType));
            }
            _modules.Add(moduleType);
            return this;
        }
    }
}
