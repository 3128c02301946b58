using System;
using System.IO;
using Prism.Ioc;

namespace FrontEnd.Tests.RenneTix
{
    /// <summary>
    /// The workspace's container as WorkspaceStart.Bootstrap sets it up (host and trading services), once per test run,
    /// with an empty module catalog: every module names its view, a WPF type, which Mono can't load.
    /// </summary>
    internal static class TradingServices
    {
        private static readonly Lazy<IContainerExtension> container = new Lazy<IContainerExtension>(() =>
        {
            WidgetsContainer.WorkspaceStart.ModuleCatalog.Clear();
            return WidgetsContainer.WorkspaceStart.Bootstrap(Path.Combine(Path.GetTempPath(), "FrontEnd.Tests.TradingServices")).Container;
        });

        public static T Get<T>()
        {
            return container.Value.Resolve<T>();
        }
    }
}
