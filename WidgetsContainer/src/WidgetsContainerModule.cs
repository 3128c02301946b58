using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Culture;
using WPF.MDI;

namespace WidgetsContainer
{
    /// <summary>
    /// The workspace's own module: keeps the container and the host services that WidgetsContainerControl
    /// and the MDI windows reach statically, once the workspace start has registered them.
    /// </summary>
    public class WidgetsContainerModule : IModule
    {
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            ContainerProvider = containerProvider;
            EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            MdiContainer.EventPlatformFactory = EventPlatformFactory;
        }
    }
}
