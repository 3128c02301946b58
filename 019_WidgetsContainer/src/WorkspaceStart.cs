using Predefine.Interfaces.Infrastructure.Config;
using Prism.Ioc;
using Prism.Unity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.IO;
using WidgetsContainer.Services;
using WidgetsContainer.Views;

namespace WidgetsContainer
{
    /// <summary>
    /// The start of the workspace app ("Master2"): the shell calls Start when it hosts that app id. It
    /// bootstraps Prism (container, service locator, region manager, event aggregator), registers the host
    /// services under their interfaces, initializes every module of the catalog, and creates the workspace
    /// control the shell puts into its main window.
    /// </summary>
    public static class WorkspaceStart
    {
        /// <summary>The IModule classes of the parts in the build, in start order; each part adds its line.</summary>
        public static readonly List<Type> ModuleCatalog = new List<Type>
        {
            typeof(WidgetsContainerModule),
        };

        /// <summary>Bootstraps Prism with the host services and the catalog's modules.</summary>
        public static PrismBootstrapper Bootstrap(string configPath)
        {
            PrismBootstrapper bootstrapper = new PrismBootstrapper();
            IContainerExtension container = bootstrapper.Container;
            container.RegisterInstance(typeof(ICommonLogsFactory), new CommonLogsFactory());
            container.RegisterInstance(typeof(IEventPlatformFactory), new EventPlatformFactory());
            container.RegisterInstance(typeof(IMenuManagerFactory), new MenuManagerFactory());
            container.RegisterInstance(typeof(ILanguageSupport), new LanguageSupport());
            container.RegisterInstance(typeof(IConfigStore), new ConfigStore(configPath));
            container.RegisterInstance(typeof(IGobalSetting), new GobalSetting());
            foreach (Type moduleType in ModuleCatalog)
            {
                bootstrapper.ModuleCatalog.AddModule(moduleType);
            }
            bootstrapper.Run();
            return bootstrapper;
        }

        /// <summary>Bootstraps with the config kept in WorkSpace\Config next to the entry exe, and creates the workspace control.</summary>
        public static WidgetsContainerControl Start()
        {
            string root = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            Bootstrap(Path.Combine(root, "WorkSpace", "Config"));
            return new WidgetsContainerControl();
        }
    }
}
