/*
 * Wires the spread report into the host application when the module is initialized. OnInitialized
 * fills four static properties, the container, a logger, the quote service and the current user's
 * global settings, and each one is set only while it is still null, so the values from the first
 * call stay for the life of the process. It then creates a SpreadReportView, reads the
 * ViewAttribute on that view type, and updates the SpreadReport entry in the Transaction group of
 * the main menu. RegisterTypes adds nothing to the container.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadReportModule.Views;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using Application = System.Windows.Application;
using CommonServiceLocator;

namespace SpreadReportModule
{
    /// <summary>
    /// модуль это dll файл.
    /// </summary>
    public class SpreadReportModule : IModule
    {
        /// <summary>
        /// uid идентификация dll файла.
        /// </summary>
        private static readonly Guid guid = Guid.NewGuid();
        /// <summary>
        /// Container that the first OnInitialized call received, kept as a static so the rest of
        /// the module can resolve services.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        /// <summary>
        /// логер для сбора информации.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }

        /// <summary>
        /// службы по работе с котировками.
        /// </summary>
        public static IQuoteService QuoteService { get; private set; }

        /// <summary>
        /// глабальные настройки текущего пользователя.
        /// </summary>
        public static IGobalSetting GobalSetting { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each null check keeps values that are already set, so a second call with a different
            // container does not replace them.
            if (ContainerProvider == null)
                ContainerProvider = containerProvider;

            if (CommonLogs == null)
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            // Resolved through the global ServiceLocator, not the container passed in, so
            // ServiceLocator.Current must be set up before this runs.
            if (QuoteService == null)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

            if (GobalSetting == null)
                GobalSetting = containerProvider.Resolve<IGobalSetting>();

            SpreadReportView spreadReportViewer = new SpreadReportView(containerProvider.Resolve<IEventPlatformFactory>());
            // GetCustomAttribute returns null when the type has no ViewAttribute, and the cast
            // then gives null rather than throwing.
            Attribute attribute = Attribute.GetCustomAttribute(typeof(SpreadReportView), typeof(ViewAttribute));
            ViewAttribute viewAttribute = (ViewAttribute)attribute;

            var regionManager = containerProvider.Resolve<IRegionManager>();
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The manager for the main menu is looked up by the name its own factory reports.
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // The enum value cast to int is both the lookup key and MenuGroupItemIndex; the
            // context gives the view type, the 1000x600 default size and the 300x200 minimum for
            // the window.
            menuManager.UpdateMenuItem(MenuGroup.Transaction, (int)MenuGroupItems.SpreadReport, new MenuContext {
                WindowTitle = "SpreadReportView",
                Group = MenuGroup.Transaction,
                WidgetType = MenuGroupItems.SpreadReport,
                MenuGroupItemIndex = (int)(MenuGroupItems.SpreadReport),
                ControlName = "SpreadReportView",

                Width = 1000,
                Height = 600,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = typeof(SpreadReportView),
                RegionTypeGroup = "ReportGroup",
            });
        }

        /// <summary>
        /// Nothing is registered; the services used above come from other modules.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
