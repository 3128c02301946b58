/*
 * All setup runs in OnInitialized, which Prism calls after RegisterTypes. Until then the three
 * static service properties are null, so any static read, WriteLog included, must come after
 * module initialization. After the services are stored, the view is tied to its region name and
 * the window-menu slot is updated to open that region.
 */
using CommonServiceLocator;
using PositionAnalyzerPortfolio.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionAnalyzerPortfolio
{
    /// <summary>
    /// Prism module of the portfolio position analyzer, the class its view models name: it keeps the language
    /// support, log and quote service they read statically and registers the main view with its region and a
    /// menu entry, the way its sibling PositionAnalyzer does.
    /// </summary>
    public class PositionAnalyzerPortfolioModule : IModule
    {
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static IQuoteService QuoteService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            // The quote service comes through the global ServiceLocator and a factory rather than
            // through containerProvider, so it depends on that locator having been set up.
            QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            // This region name must match RegionName in the MenuContext below, or the menu entry
            // would point at a region this view is not registered in.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("PositionAnalyzerPortfolioView", typeof(PositionAnalyzerPortfolioView));
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
            // The entry is updated in the group and slot given by
            // MenuGroupItems.PositionAnalyzerPortfolio, and that same value is repeated as
            // MenuGroupItemIndex and WidgetType inside the context.
            menuManager.FetchMenuManager(menuManager.GetMainMenuName())
                .UpdateMenuItem(MenuGroup.WindowMenu, (int)MenuGroupItems.PositionAnalyzerPortfolio, new MenuContext
                {
                    WindowTitle = "PositionAnalyzerPortfolio",
                    MenuGroupItemIndex = (int)MenuGroupItems.PositionAnalyzerPortfolio,
                    WidgetType = MenuGroupItems.PositionAnalyzerPortfolio,
                    Group = MenuGroup.WindowMenu,
                    RegionName = "PositionAnalyzerPortfolioView",
                    ControlName = "PositionAnalyzerPortfolio",
                    Width = 1000.0,
                    Height = 600.0,
                    RegionType = typeof(PositionAnalyzerPortfolioView)
                });
        }

        /// <summary>
        /// Registers nothing, so every service this module resolves must already be registered in
        /// the container by something else.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public static void WriteLog(string strMsg, bool? bIsException = false)
        {
            // Only an explicit true goes to Fatal; false and null both log as Info. Either way the
            // message gets the module tag with no separating space, so "x" is written as
            // "[PositionAnalyzerPortfolio]x".
            if (bIsException == true)
            {
                CommonLogs.Fatal("[PositionAnalyzerPortfolio]" + strMsg);
            }
            else
            {
                CommonLogs.Info("[PositionAnalyzerPortfolio]" + strMsg);
            }
        }
    }
}
