/*
 * Initializes the quote widget module. On first initialization it caches the container provider, a
 * quote service and a logger in static properties shared by every instance. It then logs the
 * assembly file version and updates the widget's menu entry with its window size, region name and
 * view type. Each static property is filled only while it is null, so later calls keep the first
 * values. WriteLog needs the logger, which OnInitialized sets before its first log call.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StockQuote.Views;
using System;
using System.Diagnostics;
using System.Reflection;

namespace StockQuote
{
    public class StockQuoteModule : IModule
    {
        public static IContainerProvider m_objContainerProvider { get; private set; }
        public static ICommonLogs m_objCommonLogs { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            
            // The container provider must be stored first, because the logger lookup below
            // resolves its factory through this property rather than through the parameter.
            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = containerProvider;
            }
            //初始化API物件
            if (m_objQuoteService == null)
            {
                // The quote service comes from the global service locator, not from the container
                // passed in.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (m_objCommonLogs == null)
            {
                m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            WriteLog("Version:" + fileVersion.FileVersion);

            var menuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            
            // Updates the stock quote widget item of the main menu. The window opens at the
            // top-left corner at 750 by 573 and cannot shrink below 450 by 273.
            menuFactory.FetchMenuManager(menuFactory.GetMainMenuName()).UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.MenuItem, (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.WidgetStockQuote, new MenuContext
            {
                WindowTitle = "StockQuote",
                Group = Puzzle.Predefine.Enum.Menu.MenuGroup.MenuItem,
                RegionName = "ContentRegionStockQuote",
                ControlName = "StockQuote",
                Width = 750,
                Height = 573,
                MinWidth = 450,
                MinHeight = 273,
                Left=0,
                Top=0,
                RegionType = typeof(StockQuoteView),
                MdiChildMaskRegionType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.Window.ToString()

            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
        /// <summary>
        /// 寫日誌
        /// </summary>
        /// <param name="strMsg">log內容</param>
        /// <param name="bIsException">是否為例外事件</param>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {

            // The exception flag selects the log level: Fatal when true, Info otherwise. Both
            // prefix the message with the module tag.
            if (true == bIsException)
            {
                m_objCommonLogs.Fatal("[StockQuote]" + strMsg);
            }
            else
            {
                m_objCommonLogs.Info("[StockQuote]" + strMsg);
            }

        }

    }

}
