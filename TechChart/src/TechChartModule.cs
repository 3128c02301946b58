/*
 * Prism module that, when initialized, fills the class's static service properties from the
 * container, logs this assembly's file version and registers a chart window entry with the main
 * menu manager. Other code in the module reads these static properties directly. For example, the
 * export dialog takes LanguageSupport from here. WriteLog depends on CommonLogs, so it works only
 * after OnInitialized has assigned that property.
 */
using System;
using System.Reflection;
using System.Windows;
using TechChart.Views;
using System.Diagnostics;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using Prism.Ioc;
using Prism.Modularity;
using CommonServiceLocator;
namespace TechChart
{
    /// <summary>
    /// Module entry
    /// </summary>
    public class TechChartModule : IModule
    {
        /// <summary>
        /// Each property is assigned only while it is still null, so a later OnInitialized call
        /// keeps the first instances. The private setters mean only this class assigns them.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IGreeksService GreekServices { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {

            //Menu registration
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            if (QuoteService == null)
            {
                // Unlike the other services, this one comes from the global ServiceLocator through
                // its factory rather than from containerProvider.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (CommonLogs == null)
            {
                // This must be assigned before the WriteLog call below, because WriteLog calls
                // CommonLogs directly.
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (GreekServices == null)
            {
                GreekServices = containerProvider.Resolve<IGreeksService>();
            }
            if(SymbolInfoService == null)
            {
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }
            if(EventPlatformFactory == null)
            {
                EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            }
            if(LanguageSupport == null)
            {
                LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            }
            if(GobalSetting == null)
            {
                GobalSetting = containerProvider.Resolve<IGobalSetting>();
            }



            // The version string is read from the file version resource of the file this assembly
            // was loaded from.
            string vsesion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            WriteLog(" Version: [" + vsesion + "]");

            // Updates the item at index TechChartViewType in OpenedWindowsRegion. The context
            // gives the chart view's region name and a default size of 834 by 504, with a minimum
            // of 814 by 450, placed at 0,0.
            menuManager.UpdateMenuItem(
                MenuGroup.OpenedWindowsRegion,
                (int)MenuGroupItems.TechChartViewType,
                new MenuContext
                {
                    WindowTitle = nameof(TechChartView),
                    WidgetType = MenuGroupItems.TechChartView,
                    Group = MenuGroup.FINItemRegion,
                    RegionName = "ContentRegionTechChart",
                    MenuGroupItemIndex = (int)MenuGroupItems.TechChartViewType,
                    ControlName = nameof(TechChartView),
                    Width = 834,
                    Height = 504,
                    MinWidth = 814,
                    MinHeight = 450,
                    Left = 0,
                    Top = 0,
                    RegionType = typeof(TechChartView),
                    MdiChildTitleRegionType = MenuGroupItems.ContentRegion_MdiChildTitle.ToString(),
                    MdiChildMaskRegionType = MenuGroupItems.ContentRegion_MdiChildMask.ToString(),
                    SingleInstance = false
                });
        }

        /// <summary>
        /// Nothing is registered here. The module only resolves services in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }

        /// <summary>
        /// Log
        /// </summary>
        /// <param name="msg">Log content</param>
        /// <param name="isException">Is it an abnormal log?</param>
        public static void WriteLog(string msg, bool isException = false)
        {
            // The flag picks Fatal or Info, and both prefix the message, so " Version: [x]" is
            // logged as "[TechChart] Version: [x]".
            if (isException)
            {
                CommonLogs.Fatal("[TechChart]" + msg);
            }
            else
            {
                CommonLogs.Info("[TechChart]" + msg);
            }
        }
    }
}
