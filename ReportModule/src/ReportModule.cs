using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace ReportModule
{
    /// <summary>
    /// Prism module of the order report. It registers no menu entry of its own (the report is shown
    /// inside OrderFillsView and TQuoteOrderBoxView); it hands the shared services to
    /// ReportView, ReportViewModel and EditOrderWindow through these static properties.
    /// </summary>
    public class ReportModule : IModule
    {
        public static IQuoteService QuoteService { get; private set; }
        public static IEventPlatformFactory EventPlatform { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            EventPlatform = containerProvider.Resolve<IEventPlatformFactory>();
            if (CommonLogs == null) CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (QuoteService == null) QuoteService = containerProvider.Resolve<IQuoteServiceFactory>().FetchQuoteService();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
