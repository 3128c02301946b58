/*
 * Prism module that, when initialized, stores a quote service (made by a factory from the service
 * locator) and a symbol info service (resolved from the container) in static properties. It then
 * shows SymbolSearchControl in several named regions. Each service is assigned only while still
 * null, so a repeated initialization keeps the first instances. The views can then reach both
 * services through the class.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolSearch.Views;

namespace SymbolSearch
{
    public class SymbolSearchModule : IModule
    {
        /// <summary>
        /// Static with a private setter, so every reader shares one instance and only OnInitialized
        /// assigns it.
        /// </summary>
        public static IQuoteService QuoteService { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (QuoteService == null)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

            if (SymbolInfoService == null)
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();

            // Region names are the enum members' names via ToString, so renaming a member renames
            // its region.
            containerProvider.Resolve<IRegionManager>()
                .RegisterViewWithRegion(MenuGroupItems.SymbolSearch.ToString(), typeof(SymbolSearchControl));
            // The masks of the single-symbol widgets take the same search: TimeAndSales (also its title region),
            // CandlestickChart and TechnologyChart, FlashOrderBox's ladders (also their title region), TechChart.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.miSubViewName.ToString(), typeof(SymbolSearchControl));
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.WidgetDragMdiMaskBar.ToString(), typeof(SymbolSearchControl));
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.Empty.ToString(), typeof(SymbolSearchControl));
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.ContentRegion_MdiChildMask.ToString(), typeof(SymbolSearchControl));
        }

        /// <summary>
        /// Nothing is registered here; ISymbolInfoService and IRegionManager must already be
        /// resolvable when OnInitialized runs.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
