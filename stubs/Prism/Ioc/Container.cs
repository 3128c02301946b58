// Stand-in for Prism: Prism.Ioc, the container interfaces that the modules receive (IContainerRegistry in
// RegisterTypes, IContainerProvider in OnInitialized). Implemented over the Unity container by
// Prism.Unity.UnityContainerExtension.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);
    }

    public interface IContainerProvider
    {
        /// <summary>Builds or returns the registered instance of the type. Each of the given dependencies is handed
        /// to the constructor for the parameters whose type it is, in place of what the container holds.</summary>
        object Resolve(Type type, params object[] dependencies);

        T Resolve<T>(params object[] dependencies);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    /// <summary>The container that the program started with, for the stand-in's own use (regions and
    /// ViewModelLocator build views and view models through it).</summary>
    internal static class ContainerLocator
    {
        internal static IContainerProvider Current { get; set; }

        internal static object Create(Type type)
            => Current != null ? Current.Resolve(type) : Activator.CreateInstance(type, true);
    }
}
