/*
 * Shows one table of quote rows in a WPF DataGrid and turns clicks on its cells into trading
 * symbols. The table is looked up by key (title_tag) in MainControl.dict_quoteTableDatas. Each
 * month occupies six consecutive rows: a head row at offset 0, rows tagged "C" at offsets 1 and 2,
 * another row at 3, and rows tagged "P" at 4 and 5. Grid column DisplayIndex minus one indexes
 * MainControl.list_strike. SetData copies the shared rows into the grid on the dispatcher, and
 * left clicks and cell selections build symbols that go into MainControl's buy and sell lists. A
 * right click stores the clicked symbol and side, which the context menu then publishes as an
 * OpenWidgetEventPlatformArgs on the multi-widget channel.
 */
using System;
using System.Collections.Concurrent;// Collections that support concurrent operations.
using System.Collections.Generic;// Provides interfaces and classes for working with generic collections.
using System.Collections.ObjectModel;// Defines a generic collection that allows for index-based referencing and supports data binding.
using System.Collections.Specialized;// Provides base interfaces and classes for implementing collection-based data structures.
using System.Globalization;// Specifies information about the region, language, country, calendar, and culture conventions that are used to format and interpret dates, numbers, and currency.
using System.IO;// Read and write files.
using System.Linq;
using System.Net.WebSockets;// Provides client and server classes for the WebSocket protocol.
using System.Reflection;// Retrieves information about loaded assemblies and the types within, and can create and invoke object types at runtime.
using System.Runtime.InteropServices;// Provides a wide variety of members that support COM interop and platform invoke services.
using System.Runtime.Remoting.Contexts;// Provides classes to create and manage context boundaries.
using System.Threading;// Provides managed synchronization constructs that can be used in lieu of traditional operating system synchronization.
using System.Threading.Tasks;// Simplifies the process of adding parallelism and concurrency to applications.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;// Data binding.
using System.Windows.Documents;// Support document.
using System.Windows.Input;// Handling various forms of user input.
using System.Windows.Media;// Provides classes and functions for creating virtual and animated graphics in Windows applications.
using System.Windows.Media.Media3D;// 3D.
using System.Windows.Navigation;// Provides functionality for navigating to localized resources for the current culture.
using I4Framework;
using Newtonsoft.Json.Linq; // JObject
using Puzzle.Predefine.Domains; // OpenWidgetEventPlatformArgs.
using Puzzle.Predefine.Enum.Menu;// MenuEnum.
using System.Windows.Threading;
using System.Windows.Media.Effects;
using TCoreAPI;
using OptionSheets.Views;

namespace OptionSheets
{
    /// <summary>
    /// UserControlQuoteTable.xaml 的互動邏輯
    /// </summary>
    public partial class UserControlQuoteTable : UserControl
    {
        /// <summary>
        /// Gets or sets main control UI.
        /// </summary>
        public MainControl MainControl { get; set; }

        /// <summary>
        /// Captured from the thread that builds the control; it is null if no context is installed
        /// on that thread.
        /// </summary>
        readonly SynchronizationContext synchronizationContext;

        /// <summary>
        /// Shared module logger, used by most catch blocks here; SetData's catch blocks log through
        /// TCoreAPI.Logger instead.
        /// </summary>
        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = OptionQuoteSheets.OptionQuoteSheetsModule.CommonLogs;
        /// <summary>
        /// Static, so every instance shares one map from widget key to menu caption. Each
        /// constructor re-reads widget_menu.txt into it and overwrites existing keys.
        /// CreateContextMenu only offers widgets whose key is present, so an empty map gives an
        /// empty menu.
        /// </summary>
        private static Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();

        /// <summary>
        /// Parent of the condition-order submenu. It is null unless CreateContextMenu added it, and
        /// DataGrid_ContextMenuOpening rebuilds its children each time the menu opens.
        /// </summary>
        MenuItem item_conOrderList_top = null;
        /// <summary>
        /// Stays true until the first SetData pass reaches the last row. At that point JumpToATM is
        /// queued once and this flag is cleared, so later SetData calls do not scroll.
        /// </summary>
        bool isFirstSetData = true;

        /// <summary>
        /// Set by SetData when MainControl.dict_quoteTableDatas has no entry yet for the requested
        /// tag; the tag itself is stored in strWaitForSetDataTag. Nothing in this class resets
        /// them, so whoever reads them must.
        /// </summary>
        public bool bWaitForSetData;
        public string strWaitForSetDataTag;

        /// <summary>
        /// Strike index (DisplayIndex minus one) and row of the last selected cell examined by
        /// DataGrid_SelectedCellsChanged, or -1 when nothing was selected.
        /// </summary>
        int select_col = -1;
        int select_row = -1;

        public UserControlQuoteTable()
        {
            // 取得GUI Thread的參考值，用來實作像同步處理一般的非同步訊息傳遞。
            synchronizationContext = SynchronizationContext.Current;



            // InitializeComponent creates dataGrid, so every handler hookup below must come after
            // it.
            InitializeComponent();




            // SelectionChanged, MouseLeftButtonDown and Loaded are hooked to handlers with empty
            // bodies. The working logic lives in SelectedCellsChanged, MouseLeftButtonUp and
            // MouseDoubleClick.
            dataGrid.SelectionChanged += this.DataGrid_SelectionChanged;
            dataGrid.MouseLeftButtonDown += this.DataGrid_MouseLeftButtonDown;
            dataGrid.MouseLeftButtonUp += this.DataGrid_MouseLeftButtonUp;
            dataGrid.MouseDoubleClick += this.DataGrid_MouseDoubleClick;
            this.Loaded += UserControlQuoteTable_Loaded;
            dataGrid.SelectedCellsChanged += this.DataGrid_SelectedCellsChanged;


            try
            {
                // Captions are read from a file under the culture folder, so the menu text follows
                // the application's language.
                string path = I4Framework.Prop.AppCulturePath + "widget_menu.txt";

                if (System.IO.File.Exists(path))
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        string? line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Each line is split on commas, and the first two fields give key and
                            // caption; for example "OrderTicket,Order Ticket" maps OrderTicket to
                            // "Order Ticket". Lines without a comma are skipped, and any fields
                            // after the second are ignored.
                            string[] tmp = line.ToString().Split(',');

                            if (tmp.Length > 1)
                            {
                                // Indexer assignment means a later line with the same key replaces
                                // the earlier caption instead of throwing.
                                dict_widget_name[tmp[0]] = tmp[1];
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure is logged and construction continues with whatever keys were
                // loaded before the error.
                commonLogs.Error(this, e);
            }
        

            // Built only after the map is filled, because every menu item depends on
            // dict_widget_name. The menu is built once; afterwards only the condition-order
            // submenu changes.
            dataGrid.ContextMenu = CreateContextMenu();

            // 建立事件處理程序
            dataGrid.ContextMenuOpening += DataGrid_ContextMenuOpening;
        }

        /// <summary>
        /// Runs before the grid's context menu appears and refreshes the condition-order submenu.
        /// It reads the right-click state stored by dataGrid_MouseRightButtonUp on the preceding
        /// mouse-up.
        /// </summary>
        void DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Nothing to refresh when the CondOrderList entry was not created.
                if (item_conOrderList_top != null)
                {
                    // 建立新的集合來進行迭代以進行其他操作 保證 在迭代過程中修改不會影響到枚舉
                    var tempItemList = item_conOrderList_top.Items.Cast<Object>().ToList();
                    foreach (var item in tempItemList)
                    {
                        MenuItem menuItem = item as MenuItem;
                        if (menuItem != null)
                        {
                            // Keeps only the fixed settings entry tagged CondOrderList and drops
                            // template items added at the previous opening, so templates do not
                            // pile up. Children that are not MenuItems, or that have a null Tag,
                            // stay in place.
                            if (menuItem.Tag != null && menuItem.Tag.ToString() != "CondOrderList")
                            {
                                item_conOrderList_top.Items.Remove(item);
                            }
                        }
                    }

                    // Each INI section is one template. Its Name value becomes the caption with
                    // every dot removed, and the section name goes in Tag for
                    // Item_condOrderList_template_Click.
                    string templatePath = I4Framework.Prop.AppRootPath + "ConditionOrderTemplate.ini";
                    if (File.Exists(templatePath))
                    {
                        // A null section list adds no template items, leaving only the settings
                        // entry.
                        string[]? sections = TCoreAPI.Util.ReadSections(templatePath);

                        if (sections != null)
                        {
                            foreach (string section in sections)
                            {
                                string template_name = TCoreAPI.Util.ReadString(section, "Name", "", templatePath, "utf-8", 1024);

                                MenuItem item2 = new MenuItem();
                                item2.Header = template_name.Replace(".", "");
                                item2.Tag = section;
                                item2.FontSize = 13;
                                item2.Click += Item_condOrderList_template_Click;

                                // Inserting at Count - 1 keeps the settings entry last; with
                                // sections S1 and S2 the submenu reads S1, S2, then the settings
                                // entry.
                                item_conOrderList_top.Items.Insert(item_conOrderList_top.Items.Count - 1, item2);
                            }
                        }
                    }

                    // The caption is rewritten only when a data row was right-clicked.
                    // right_click_side 0 appends the buy resource text in brackets and 1 appends
                    // the sell text. A right click on a column header leaves the previous caption
                    // in place.
                    if (temp_option_data != null)
                    {
                        string menu_name = "";
                        if (dict_widget_name.ContainsKey("CondOrderList"))
                        {
                            menu_name = dict_widget_name["CondOrderList"];
                        }
                        else
                        {
                            menu_name = "CondOrderList";
                        }

                        if (right_click_side == 0)
                        {
                            menu_name = menu_name + " (" + I4Framework.Func.GetResource("OptionSheets.OrderConfirmWindow.k10", "买入").ToString() + ")";
                        }
                        else if (right_click_side == 1)
                        {
                            menu_name = menu_name + " (" + I4Framework.Func.GetResource("OptionSheets.OrderConfirmWindow.k11", "卖出").ToString() + ")";
                        }

                        item_conOrderList_top.Header = menu_name;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the menu once from dict_widget_name and the global Master2_DisableWidgetList
        /// string. A widget appears only when its key is in the map and its token is absent from
        /// the disable string. That test is a substring match, so a token anywhere in the string
        /// hides the item. Each item's Tag is the token item_Click switches on, which differs from
        /// the map key for FlashOrderBoxView (tag FlashOrderBox) and TimeAndSalesView (tag
        /// TimeAndSales).
        /// </summary>
        ContextMenu CreateContextMenu()
        {
            var contextMenu = new ContextMenu();

            try
            {
                string strDisableWidgetList = I4Framework.Func.GetAppGlobalPermanentData("Master2_DisableWidgetList", "", false);

                // Each block below has the same shape: a key and disable test, a caption from the
                // map, a Tag, font size 13 and the shared item_Click handler.
                if (dict_widget_name.ContainsKey("CondOrderList") && strDisableWidgetList.Contains("CondOrderList") == false)
                {
                    // Add first menu item directly to the context menu
                    item_conOrderList_top = new MenuItem();

                    if (dict_widget_name.ContainsKey("CondOrderList"))
                    {
                        item_conOrderList_top.Header = dict_widget_name["CondOrderList"];
                    }
                    else
                    {
                        item_conOrderList_top.Header = "CondOrderList";
                    }

                    item_conOrderList_top.FontSize = 13;

                    // The fixed settings entry tagged CondOrderList; DataGrid_ContextMenuOpening
                    // keeps it and inserts template items ahead of it.
                    var menuItem = new MenuItem();
                    menuItem.Header = I4Framework.Func.GetResource("CondOrderList.EnterSettingWindow", "进入设置").ToString();
                    menuItem.Tag = "CondOrderList";
                    menuItem.FontSize = 13;
                    menuItem.Click += this.item_Click;

                    item_conOrderList_top.Items.Add(menuItem);

                    contextMenu.Items.Add(item_conOrderList_top);
                }

                if (dict_widget_name.ContainsKey("OrderTicket") && strDisableWidgetList.Contains("OrderTicket") == false)
                {
                    var menuItem = new MenuItem();
                    if (dict_widget_name.ContainsKey("OrderTicket"))
                    {
                        menuItem.Header = dict_widget_name["OrderTicket"];
                    }
                    else
                    {
                        menuItem.Header = "OrderTicket";
                    }

                    menuItem.Tag = "OrderTicket";
                    menuItem.FontSize = 13;
                    menuItem.Click += this.item_Click;

                    contextMenu.Items.Add(menuItem);
                }

                if (dict_widget_name.ContainsKey("FlashOrderBoxView") && strDisableWidgetList.Contains("FlashOrderBox") == false)
                {
                    var menuItem = new MenuItem();
                    if (dict_widget_name.ContainsKey("FlashOrderBoxView"))
                    {
                        menuItem.Header = dict_widget_name["FlashOrderBoxView"];
                    }
                    else
                    {
                        menuItem.Header = "FlashOrderBoxView";
                    }

                    menuItem.Tag = "FlashOrderBox";
                    menuItem.FontSize = 13;
                    menuItem.Click += this.item_Click;

                    contextMenu.Items.Add(menuItem);
                }

                if (dict_widget_name.ContainsKey("TechChartView") && strDisableWidgetList.Contains("TechChartView") == false)
                {
                    var menuItem = new MenuItem();
                    if (dict_widget_name.ContainsKey("TechChartView"))
                    {
                        menuItem.Header = dict_widget_name["TechChartView"];
                    }
                    else
                    {
                        menuItem.Header = "TechChartView";
                    }

                    menuItem.Tag = "TechChartView";
                    menuItem.FontSize = 13;
                    menuItem.Click += this.item_Click;

                    contextMenu.Items.Add(menuItem);
                }

                if (dict_widget_name.ContainsKey("TVChartView") && strDisableWidgetList.Contains("TVChartView") == false)
                {
                    var menuItem = new MenuItem();
                    if (dict_widget_name.ContainsKey("TVChartView"))
                    {
                        menuItem.Header = dict_widget_name["TVChartView"];
                    }
                    else
                    {
                        menuItem.Header = "TVChartView";
                    }

                    menuItem.Tag = "TVChartView";
                    menuItem.FontSize = 13;
                    menuItem.Click += this.item_Click;

                    contextMenu.Items.Add(menuItem);
                }

                if (dict_widget_name.ContainsKey("TimeAndSalesView") && strDisableWidgetList.Contains("TimeAndSales") == false)
                {
                    var menuItem = new MenuItem();
                    if (dict_widget_name.ContainsKey("TimeAndSalesView"))
                    {
                        menuItem.Header = dict_widget_name["TimeAndSalesView"];
                    }
                    else
                    {
                        menuItem.Header = "TimeAndSalesView";
                    }

                    menuItem.Tag = "TimeAndSales";
                    menuItem.FontSize = 13;
                    menuItem.Click += this.item_Click;

                    contextMenu.Items.Add(menuItem);
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }

            // If an exception stops the build partway, the items added before it still make up the
            // menu.
            return contextMenu;
        }

        /// <summary>
        /// Publishes a condition-order widget request for the right-clicked symbol with the chosen
        /// template. It needs a data row to have been right-clicked and a selected trading account;
        /// without an account it shows a modal notice with a single button and publishes nothing.
        /// </summary>
        private void Item_condOrderList_template_Click(object sender, RoutedEventArgs e)
        {

            // Tag holds the INI section name assigned in DataGrid_ContextMenuOpening.
            string template_key = (sender as MenuItem).Tag.ToString();

            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol) && !string.IsNullOrEmpty(template_key))
            {
                // The account check comes before any args are built, so a missing account
                // publishes nothing.
                if (MainControl.SelectTradingAccount == null)
                {
                    new TCoreAPI.DialogWindow(false)
                    {
                        Owner = System.Windows.Window.GetWindow(this),
                        txtBlock1 = { Text = I4Framework.Func.GetResource("OptionSheets.NoTradingAccount", "请设定交易账号").ToString() },
                        btn_no = { Visibility = Visibility.Collapsed }
                    }.ShowDialog();

                    return;
                }

                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                eventArgs.Symbol = right_click_symbol;
                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.WidgetCondOrderList;

                if (MainControl.SelectTradingAccount != null)
                {
                    eventArgs.BrokerId = MainControl.SelectTradingAccount.BrokerId;
                    eventArgs.AccountId = MainControl.SelectTradingAccount.AccountId;
                }

                // right_click_side becomes a signed quantity: buy rows give Lots 1 and sell rows
                // give -1. Any other value leaves Lots unset.
                if (right_click_side == 0) // 買
                {
                    eventArgs.Lots = 1;
                }
                else if (right_click_side == 1)    // 賣
                {
                    eventArgs.Lots = -1;
                }

                // Param carries the template as compact JSON; for section T1 it is
                // {"template":"T1"}.
                JObject jobject = new JObject();
                jobject["template"] = template_key;
                eventArgs.Param = jobject.ToString(Newtonsoft.Json.Formatting.None);

                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                // The event goes to the MultiWidgetChannel platform taken from MainControl's
                // factory. SetChannel must run first, because the lookup reads
                // eventArgs.EventPlatformChannel.
                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
            }
        }

        /// <summary>
        /// Handles every fixed menu item by its Tag. Each case acts only when the last right click
        /// hit a data row and produced a symbol. It builds an OpenWidgetEventPlatformArgs for
        /// right_click_symbol with the matching MenuGroupItems value and publishes it on
        /// MultiWidgetChannel. OrderTicket and FlashOrderBox also carry a price, the view model's
        /// SyncSymbol and the account; the chart and TimeAndSales cases force SyncSymbol to false.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem? item = sender as MenuItem;

                if (item != null && item.Tag != null)
                {
                    string tag = item.Tag.ToString();

                    switch (tag)
                    {
                        case "OrderTicket":

                            // Like every case here, this one requires temp_option_data and a
                            // non-empty right_click_symbol. dataGrid_MouseRightButtonUp leaves
                            // both set only after a right click on a data row.
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                decimal d_temp;
                                // Price prefers dict_symbol_tradingPrice divided by
                                // 10,000,000,000, so a stored 12345000000000 becomes 1234.5.
                                // Otherwise the dict_mid string is parsed. If neither has the
                                // symbol, or parsing fails, Price stays unset.
                                if (MainControl.dict_symbol_tradingPrice.ContainsKey(right_click_symbol))
                                {
                                    eventArgs.Price = (decimal)MainControl.dict_symbol_tradingPrice[right_click_symbol] / 10000000000;
                                }
                                else if (MainControl.dict_mid.ContainsKey(right_click_symbol) && decimal.TryParse(MainControl.dict_mid[right_click_symbol], out d_temp))
                                {
                                    eventArgs.Price = d_temp;
                                }

                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.OrderTicket;

                                // SyncSymbol follows the view model's setting here, whereas the
                                // chart cases force it to false.
                                eventArgs.SyncSymbol = MainControl.viewModel.SyncSymbol;

                                // Account fields are filled only when an account is selected;
                                // unlike the template click, no account is required.
                                if (MainControl.SelectTradingAccount != null)
                                {
                                    eventArgs.BrokerId = MainControl.SelectTradingAccount.BrokerId;
                                    eventArgs.AccountId = MainControl.SelectTradingAccount.AccountId;
                                }

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }
                            break;

                        case "FlashOrderBox":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                decimal d_temp;
                                // Same price lookup order as OrderTicket: trading price first,
                                // then the parsed mid.
                                if (MainControl.dict_symbol_tradingPrice.ContainsKey(right_click_symbol))
                                {
                                    eventArgs.Price = (decimal)MainControl.dict_symbol_tradingPrice[right_click_symbol] / 10000000000;
                                }
                                else if (MainControl.dict_mid.ContainsKey(right_click_symbol) && decimal.TryParse(MainControl.dict_mid[right_click_symbol], out d_temp))
                                {
                                    eventArgs.Price = d_temp;
                                }

                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.FlashOrderBoxView;

                                eventArgs.SyncSymbol = MainControl.viewModel.SyncSymbol;

                                if (MainControl.SelectTradingAccount != null)
                                {
                                    eventArgs.BrokerId = MainControl.SelectTradingAccount.BrokerId;
                                    eventArgs.AccountId = MainControl.SelectTradingAccount.AccountId;
                                }

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }
                            break;
                        case "TrendChart":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                // TrendChart and CandlestickChart differ from the other chart
                                // cases only in the MenuGroupItems value they send.
                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.ViewChart;

                                eventArgs.SyncSymbol = false;

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }
                            break;

                        case "CandlestickChart":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.ViewChart24H;

                                eventArgs.SyncSymbol = false;

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }
                            break;

                        case "TechChartView":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.TechChartView;

                                eventArgs.SyncSymbol = false;

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }
                            break;
                        case "TVChartView":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.TVChartView;

                                eventArgs.SyncSymbol = false;

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }

                            break;
                        case "TimeAndSales":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.TimeAndSales;

                                eventArgs.SyncSymbol = false;

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }
                            break;

                        // The plain CondOrderList entry opens the widget with the side as Lots
                        // but, unlike template items, sends no Param.
                        case "CondOrderList":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                var eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this);
                                eventArgs.Symbol = right_click_symbol;
                                eventArgs.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.WidgetCondOrderList;

                                if (MainControl.SelectTradingAccount != null)
                                {
                                    eventArgs.BrokerId = MainControl.SelectTradingAccount.BrokerId;
                                    eventArgs.AccountId = MainControl.SelectTradingAccount.AccountId;
                                }

                                if (right_click_side == 0) // 買
                                {
                                    eventArgs.Lots = 1;
                                }
                                else if (right_click_side == 1)    // 賣
                                {
                                    eventArgs.Lots = -1;
                                }

                                eventArgs.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.MultiWidgetChannel);

                                MainControl.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
                            }
                            break;
                    }
                }
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// Binds this control to the table stored under tag, starting work on a new thread. The
        /// thread returns early, setting bWaitForSetData and strWaitForSetDataTag, when no data
        /// exists yet. Otherwise it queues two ContextIdle dispatcher operations: one that adds
        /// columns and calls ShowHideSetPRIADJPrice, and one that copies rows. Equal priority keeps
        /// them in queue order, so the columns exist before rows are filled.
        /// </summary>
        public void SetData(string tag)
        {
            new System.Threading.Thread(delegate ()
            {
                try
                {
                    // title_tag is assigned on the worker thread before the data check, so the
                    // control reports the new tag even while it is waiting.
                    title_tag = tag;

                    if (MainControl.dict_quoteTableDatas.ContainsKey(tag) == false)
                    {
                        strWaitForSetDataTag = tag;

                        bWaitForSetData = true;

                        return;
                    }

                    ObservableCollection<QuoteTableData> datas = null;
                    // datas is MainControl's shared collection, read by reference. The grid gets
                    // its own ObservableCollection the first time, but it holds the same row
                    // objects.
                    datas = this.MainControl.dict_quoteTableDatas[this.title_tag];

                    // BeginInvoke returns at once, so the worker thread ends after queuing; the
                    // row copy itself runs on the UI thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        this.MainControl.AddColumns(this);

                        this.MainControl.ShowHideSetPRIADJPrice(this);
                    }));

                    // Rows are copied in groups of item_count. With 5, item6 stays null and each
                    // pass handles indexes i to i + 4; 12 rows take passes at 0, 5 and 10, and the
                    // last pass fills two.
                    int item_count = 5;

                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            ObservableCollection<QuoteTableData>? dataGridItemsSource = this.dataGrid.ItemsSource as ObservableCollection<QuoteTableData>;

                            // Reusing an existing collection lets a repeat SetData overwrite rows
                            // by index instead of replacing ItemsSource.
                            if (dataGridItemsSource == null)
                            {
                                dataGridItemsSource = new ObservableCollection<QuoteTableData>();

                                this.dataGrid.ItemsSource = dataGridItemsSource;
                            }

                            // With datas empty the loop body never runs, and only SetRowVisibility
                            // follows.
                            for (int i = 0; i < datas.Count; i += item_count)
                            {
                                QuoteTableData item1 = null;
                                QuoteTableData item2 = null;
                                QuoteTableData item3 = null;
                                QuoteTableData item4 = null;
                                QuoteTableData item5 = null;
                                QuoteTableData item6 = null;

                                if (item_count >= 1)
                                {
                                    if (i <= datas.Count - 1)
                                    {
                                        item1 = datas[i];
                                    }
                                }
                                if (item_count >= 2)
                                {
                                    if (i + 1 <= datas.Count - 1)
                                    {
                                        item2 = datas[i + 1];
                                    }
                                }
                                if (item_count >= 3)
                                {
                                    if (i + 2 <= datas.Count - 1)
                                    {
                                        item3 = datas[i + 2];
                                    }
                                }
                                if (item_count >= 4)
                                {
                                    if (i + 3 <= datas.Count - 1)
                                    {
                                        item4 = datas[i + 3];
                                    }
                                }
                                if (item_count >= 5)
                                {
                                    if (i + 4 <= datas.Count - 1)
                                    {
                                        item5 = datas[i + 4];
                                    }
                                }
                                if (item_count >= 6)
                                {
                                    if (i + 4 <= datas.Count - 1)
                                    {
                                        item6 = datas[i + 5];
                                    }
                                }

                                if (item1 != null)
                                {
                                    // An index already present in the grid's collection is
                                    // replaced; otherwise the row is appended. Groups run in
                                    // order, so each append lands at the index being filled.
                                    if (i <= dataGridItemsSource.Count - 1)
                                    {
                                        dataGridItemsSource[i] = item1;
                                    }
                                    else
                                    {
                                        dataGridItemsSource.Add(item1);
                                    }
                                }

                                if (item2 != null)
                                {
                                    if (i + 1 <= dataGridItemsSource.Count - 1)
                                    {
                                        dataGridItemsSource[i + 1] = item2;
                                    }
                                    else
                                    {
                                        dataGridItemsSource.Add(item2);
                                    }
                                }

                                if (item3 != null)
                                {
                                    if (i + 2 <= dataGridItemsSource.Count - 1)
                                    {
                                        dataGridItemsSource[i + 2] = item3;
                                    }
                                    else
                                    {
                                        dataGridItemsSource.Add(item3);
                                    }
                                }

                                if (item4 != null)
                                {
                                    if (i + 3 <= dataGridItemsSource.Count - 1)
                                    {
                                        dataGridItemsSource[i + 3] = item4;
                                    }
                                    else
                                    {
                                        dataGridItemsSource.Add(item4);
                                    }
                                }

                                if (item5 != null)
                                {
                                    if (i + 4 <= dataGridItemsSource.Count - 1)
                                    {
                                        dataGridItemsSource[i + 4] = item5;
                                    }
                                    else
                                    {
                                        dataGridItemsSource.Add(item5);
                                    }
                                }
                                if (item6 != null)
                                {
                                    if (i + 4 <= dataGridItemsSource.Count - 1)
                                    {
                                        dataGridItemsSource[i + 5] = item6;
                                    }
                                    else
                                    {
                                        dataGridItemsSource.Add(item6);
                                    }
                                }

                                // With a non-empty month filter, each copied row is visible only
                                // if its Month is listed. An empty filter leaves RowVisibility
                                // untouched here and lets SetRowVisibility decide.
                                if (this.MainControl.list_month_show.Count > 0)
                                {
                                    if (item1 != null)
                                    {
                                        if (this.MainControl.list_month_show.Contains(item1.Month) == false)
                                        {
                                            item1.RowVisibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item1.RowVisibility = Visibility.Visible;
                                        }
                                    }

                                    if (item2 != null)
                                    {
                                        if (this.MainControl.list_month_show.Contains(item2.Month) == false)
                                        {
                                            item2.RowVisibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item2.RowVisibility = Visibility.Visible;
                                        }
                                    }

                                    if (item3 != null)
                                    {
                                        if (this.MainControl.list_month_show.Contains(item3.Month) == false)
                                        {
                                            item3.RowVisibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item3.RowVisibility = Visibility.Visible;
                                        }
                                    }

                                    if (item4 != null)
                                    {
                                        if (this.MainControl.list_month_show.Contains(item4.Month) == false)
                                        {
                                            item4.RowVisibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item4.RowVisibility = Visibility.Visible;
                                        }
                                    }

                                    if (item5 != null)
                                    {
                                        if (this.MainControl.list_month_show.Contains(item5.Month) == false)
                                        {
                                            item5.RowVisibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item5.RowVisibility = Visibility.Visible;
                                        }
                                    }

                                    if (item6 != null)
                                    {
                                        if (this.MainControl.list_month_show.Contains(item6.Month) == false)
                                        {
                                            item6.RowVisibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            item6.RowVisibility = Visibility.Visible;
                                        }
                                    }
                                }

                                // Detects the group that holds the final row of datas. On the
                                // first fill only, JumpToATM is queued at ApplicationIdle, a lower
                                // priority than this ContextIdle work, so it runs after this
                                // operation finishes.
                                if (item1 == datas.Last() || item2 == datas.Last() || item3 == datas.Last() || item4 == datas.Last() || item5 == datas.Last() || item6 == datas.Last())
                                {
                                    try
                                    {
                                        // isFirstSetData is read and cleared on the UI thread
                                        // inside this dispatcher operation.
                                        if (this.isFirstSetData)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                                            {
                                                // The call goes to MainControl.JumpToATM with
                                                // MainControl's own m_index.
                                                this.MainControl.JumpToATM(this.MainControl.m_index);
                                            }));

                                            this.isFirstSetData = false;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        TCoreAPI.Logger.Exception(this, e);
                                    }
                                }
                            }

                            // Applies the six-row visibility pattern to the shared collection
                            // after the copy.
                            this.SetRowVisibility(tag);
                        }
                        catch (Exception e)
                        {
                            TCoreAPI.Logger.Exception(this, e);
                        }
                    }));
                }
                catch (Exception e)
                {
                    TCoreAPI.Logger.Exception(this, e);
                }
            }).Start();
        }

        /// <summary>
        /// Walks the shared collection for tag in steps of six, reading each group's head row. If
        /// the month filter is non-empty and the head's Month is not listed, only that head row is
        /// collapsed. Otherwise all six rows are shown for WingModel; for other tags, every row
        /// except offset 3 is shown. If the collection length is not a multiple of six, index + 5
        /// runs past the end and the resulting exception is logged.
        /// </summary>
        void SetRowVisibility(string tag)
        {
            try
            {
                // Uses the shared collection, not the grid's copy; both hold the same row objects,
                // so visibility changes appear in the grid.
                ObservableCollection<QuoteTableData> datas = this.MainControl.dict_quoteTableDatas[tag];

                for (int i = 0; i < datas.Count; i += 6)
                {
                    QuoteTableData item = datas[i];

                    if (MainControl.list_month_show.Count > 0 && MainControl.list_month_show.Contains(item.Month) == false)
                    {
                        item.RowVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // IndexOf returns i for a row object that appears once, so the index % 6
                        // test passes for every head row.
                        int index = datas.IndexOf(item);
                        if (index % 6 == 0)
                        {
                            if (tag == "WingModel")
                            {
                                datas[index].RowVisibility = Visibility.Visible;
                                datas[index + 1].RowVisibility = Visibility.Visible;
                                datas[index + 2].RowVisibility = Visibility.Visible;
                                datas[index + 3].RowVisibility = Visibility.Visible;
                                datas[index + 4].RowVisibility = Visibility.Visible;
                                datas[index + 5].RowVisibility = Visibility.Visible;
                            }
                            else
                            {
                                datas[index].RowVisibility = Visibility.Visible;
                                datas[index + 1].RowVisibility = Visibility.Visible;
                                datas[index + 2].RowVisibility = Visibility.Visible;
                                datas[index + 3].RowVisibility = Visibility.Collapsed;
                                datas[index + 4].RowVisibility = Visibility.Visible;
                                datas[index + 5].RowVisibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Symbol chosen by the last left click or selection, used by DataGrid_MouseDoubleClick;
        /// empty means no tradable cell was hit.
        /// </summary>
        string m_symbol = "";
        /// <summary>
        /// Key of this control's table in MainControl.dict_quoteTableDatas, assigned by SetData.
        /// Handlers compare it with each key to tell this table from the others.
        /// </summary>
        public string title_tag = "";

        /// <summary>
        /// Row index and DisplayIndex of the last left-clicked cell. The strike index is m_col - 1
        /// because the first column has no strike.
        /// </summary>
        int m_row = -1;
        int m_col = -1;
        /// <summary>
        /// Set when DataGrid_SelectedCellsChanged finds a selected cell; the next
        /// DataGrid_MouseLeftButtonUp clears it and returns without acting.
        /// </summary>
        bool isExtendSelectionMode = false;

        int m_side = 0;
        /// <summary>
        /// Row data of the cell last pressed, set by Grid_MouseLeftButtonDown and read on the
        /// following mouse-up.
        /// </summary>
        QuoteTableData m_data = null;

        /// <summary>
        /// Set by dataGrid_MouseRightButtonUp when the right click landed on a column header.
        /// </summary>
        bool isColumnHeader = false;

        /// <summary>
        /// Rebuilds the selection across tables from the grid's selected cells. Holding Ctrl alone
        /// skips it, leaving Ctrl-click toggling to the mouse-up handler. Otherwise every row of
        /// every table is unmarked and the bounding rectangle of the selected cells is found. Each
        /// tradable cell in that rectangle on a visible, non-head row of this table is then marked
        /// and added to MainControl's buy or sell list. The last symbol found goes to SetBuySymbol
        /// or SetSellSymbol.
        /// </summary>
        void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    return;
                }

                foreach (string tag in MainControl.dict_quoteTableDatas.Keys)
                {
                    foreach (QuoteTableData item in MainControl.dict_quoteTableDatas[tag])
                    {
                        // Clears indexes 0 through list_strike.Count, which is one more slot than
                        // there are strikes.
                        for (int i = 0; i < MainControl.list_strike.Count + 1; i++)
                        {
                            item.SetSelected(i, 0);
                        }
                    }
                }

                // A bound of -1 means no valid cell has been seen yet.
                int selected_first_row = -1;
                int selected_last_row = -1;
                int selected_first_col = -1;
                int selected_last_col = -1;

                select_col = -1;
                select_row = -1;

                for (int i = 0; i < this.dataGrid.SelectedCells.Count; i++)
                {
                    // DisplayIndex minus one makes the first column -1, which the col >= 0 test
                    // keeps out of the rectangle.
                    int col = this.dataGrid.SelectedCells[i].Column.DisplayIndex - 1;

                    // A selected cell for which GetCell returns no DataGridCell is left out of the
                    // rectangle.
                    DataGridCell cell = DataGridHelper.GetCell(this.dataGrid.SelectedCells[i]);

                    if (cell != null)
                    {
                        int row = DataGridHelper.GetRowIndex(cell);

                        select_col = col;
                        select_row = row;

                        if (col >= 0 && row >= 0)
                        {
                            // Tracks the minimum and maximum row and column over all valid cells.
                            // Cells at (row 7, col 3) and (row 10, col 5) give rows 7 to 10 and
                            // columns 3 to 5, and every cell in that box is then processed,
                            // whether or not it was selected.
                            if (selected_first_row == -1 || selected_first_row > row)
                            {
                                selected_first_row = row;
                            }
                            if (selected_last_row == -1 || selected_last_row < row)
                            {
                                selected_last_row = row;
                            }
                            if (selected_first_col == -1 || selected_first_col > col)
                            {
                                selected_first_col = col;
                            }
                            if (selected_last_col == -1 || selected_last_col < col)
                            {
                                selected_last_col = col;
                            }
                        }
                    }
                }

                if (selected_first_row >= 0 && selected_last_row >= 0 && selected_first_col >= 0 && selected_last_col >= 0)
                {
                    isExtendSelectionMode = true;
                }

                // Both lists are emptied and refilled from the rectangle.
                MainControl.list_buy_symbol.Clear();
                MainControl.list_sell_symbol.Clear();

                int side = 0;

                string _symbol = "";

                // With no valid cell both bounds stay -1, so the loop runs once with c = -1 and
                // every row fails the range test.
                for (int c = selected_first_col; c <= selected_last_col; c++)
                {
                    foreach (string tag in MainControl.dict_quoteTableDatas.Keys)
                    {
                        if (tag == this.title_tag)
                        {
                            foreach (QuoteTableData item in MainControl.dict_quoteTableDatas[tag])
                            {
                                if (item.RowVisibility == Visibility.Collapsed)
                                {
                                    continue;
                                }

                                // The row index comes from IndexOf in the shared collection, which
                                // matches the grid row while both hold the same rows in the same
                                // order.
                                int row = MainControl.dict_quoteTableDatas[tag].IndexOf(item);

                                // Rows outside the rectangle and head rows at offset 0 are
                                // skipped. row / 6 then picks the month: row 13 is offset 1 of
                                // month index 2.
                                if (!(row >= selected_first_row && row <= selected_last_row) || row % 6 == 0)
                                {
                                    continue;
                                }

                                string month = MainControl.list_month[row / 6];

                                if (!(c <= MainControl.list_strike.Count - 1))
                                {
                                    continue;
                                }

                                decimal strikePrice = MainControl.list_strike[c];

                                string strikeTag = "";
                                if (row % 6 == 1 || row % 6 == 2)
                                {
                                    strikeTag = "C";
                                }
                                else if (row % 6 == 4 || row % 6 == 5)
                                {
                                    strikeTag = "P";
                                }

                                string symbol = "";

                                // A symbol exists only when dict_month_strike_productType has the
                                // key month.strike. The symbol is product.YYMM.tag.strike, where
                                // YYMM is the first six characters of month. When
                                // strike_strikePrice_map has the strike, its mapped string with
                                // m_SetPRIADJ removed is parsed and printed with G29, which drops
                                // trailing zeros, so 17000.00 prints as 17000. Product OPT, month
                                // 202406, a C row and strike 17000 give OPT.202406.C.17000.
                                if (MainControl.dict_month_strike_productType.ContainsKey(month + "." + strikePrice.ToString()))
                                {
                                    string YYMM = month.Substring(0, 6);

                                    if (MainControl.strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = MainControl.dict_month_strike_productType[month + "." + strikePrice.ToString()] + "." + YYMM + "." + strikeTag + "." + decimal.Parse(MainControl.strike_strikePrice_map[strikePrice].Replace(MainControl.m_SetPRIADJ, "")).ToString("G29");
                                    }
                                    else
                                    {
                                        symbol = MainControl.dict_month_strike_productType[month + "." + strikePrice.ToString()] + "." + YYMM + "." + strikeTag + "." + strikePrice.ToString();
                                    }
                                }

                                if (symbol != "")
                                {
                                    _symbol = symbol;

                                    item.SetSelected(c, 1);

                                    if (tag == this.title_tag)
                                    {
                                        // Offsets 1 and 4 are buy rows and offsets 2 and 5 are
                                        // sell rows. Offset 3 leaves side unchanged, so side keeps
                                        // the value from the last symbol processed.
                                        if (row % 6 == 1 || row % 6 == 4)
                                        {
                                            side = (int)EnumClass.OrderSide.BUY;
                                        }
                                        else if (row % 6 == 2 || row % 6 == 5)
                                        {
                                            side = (int)EnumClass.OrderSide.SELL;
                                        }

                                        if (side == (int)EnumClass.OrderSide.BUY)
                                        {
                                            if (MainControl.list_buy_symbol.Contains(symbol))
                                            {
                                                MainControl.list_buy_symbol.Remove(symbol);
                                            }
                                            else
                                            {
                                                MainControl.list_buy_symbol.Add(symbol);
                                            }
                                        }
                                        else if (side == (int)EnumClass.OrderSide.SELL)
                                        {
                                            if (MainControl.list_sell_symbol.Contains(symbol))
                                            {
                                                MainControl.list_sell_symbol.Remove(symbol);
                                            }
                                            else
                                            {
                                                MainControl.list_sell_symbol.Add(symbol);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Only the last symbol reached is forwarded to MainControl, with that row's side.
                // The scan runs column by column left to right, and top to bottom within each
                // column.
                m_symbol = "";

                if (_symbol != "")
                {
                    m_symbol = _symbol;

                    if (side == (int)EnumClass.OrderSide.BUY)
                    {
                        MainControl.SetBuySymbol(_symbol);
                    }
                    else if (side == (int)EnumClass.OrderSide.SELL)
                    {
                        MainControl.SetSellSymbol(_symbol);
                    }
                }
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// Opens the order box with the symbol and side stored by the last mouse-up; m_symbol is
        /// empty when no tradable cell was hit.
        /// </summary>
        void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.MainControl.ShowOrderBox(m_symbol, m_side);
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// Handles a plain or Ctrl left click on a single cell, relying on m_data from the
        /// preceding Grid_MouseLeftButtonDown. It builds the cell's symbol and side into m_symbol
        /// and m_side and marks the cell in this table on the UI thread. A background thread then
        /// marks the same row and column in every other table and sends the symbol to SetBuySymbol
        /// or SetSellSymbol.
        /// </summary>
        void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A selection change has already handled this gesture, so the click is consumed
                // once and the flag reset.
                if (isExtendSelectionMode)
                {
                    isExtendSelectionMode = false;

                    return;
                }

                // Cleared before hit testing, so a click outside any tradable cell leaves the
                // double-click handler with no symbol.
                this.m_symbol = "";
                this.m_side = 0;

                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Climbs from the hit element to the enclosing cell or column header; a click on
                // neither ends here.
                while (dep != null && !(dep is System.Windows.Controls.DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }

                // ContainerFromElement maps the hit element to its DataGridRow, so GetIndex yields
                // the item index the six-row layout is based on.
                DataGridRow row = ItemsControl.ContainerFromElement((System.Windows.Controls.DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                m_row = row.GetIndex();


                // A click on a column header takes no action here.
                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                }
                else if (dep is DataGridCell)
                {
                    var cell = dep as DataGridCell;
                    m_col = cell.Column.DisplayIndex;

                    if (m_data != null)
                    {
                        // Rows whose RowColor is 5 ignore clicks.
                        if (m_data.RowColor == 5)
                        {
                            return;
                        }

                        // DisplayIndex 0 is the first column, which has no strike.
                        if ((m_col - 1) < 0)
                        {
                            return;
                        }

                        decimal strikePrice = this.MainControl.list_strike[m_col - 1];

                        // Same row arithmetic as the selection handler: m_row / 6 picks the month,
                        // and m_row % 6 picks the C/P tag and the side.
                        string month = this.MainControl.list_month[m_row / 6];
                        string strikeTag = "";
                        if (m_row % 6 == 1 || m_row % 6 == 2)
                        {
                            strikeTag = "C";
                        }
                        else if (m_row % 6 == 4 || m_row % 6 == 5)
                        {
                            strikeTag = "P";
                        }


                        int side = 0;
                        if (m_row % 6 == 1 || m_row % 6 == 4)
                        {
                            side = (int)EnumClass.OrderSide.BUY;
                        }
                        else if (m_row % 6 == 2 || m_row % 6 == 5)
                        {
                            side = (int)EnumClass.OrderSide.SELL;
                        }

                        m_side = side;

                        bool multiple_select = false;

                        m_symbol = "";
                        string symbol = "";



                        // The symbol is built as in DataGrid_SelectedCellsChanged, with the
                        // six-character YYMM prefix.
                        if (MainControl.dict_month_strike_productType.ContainsKey(month + "." + strikePrice.ToString()))
                        {
                            string YYMM = month.Substring(0, 6);

                            if (MainControl.strike_strikePrice_map.ContainsKey(strikePrice))
                            {
                                symbol = MainControl.dict_month_strike_productType[month + "." + strikePrice.ToString()] + "." + YYMM + "." + strikeTag + "." + decimal.Parse(MainControl.strike_strikePrice_map[strikePrice].Replace(MainControl.m_SetPRIADJ, "")).ToString("G29");
                            }
                            else
                            {
                                symbol = MainControl.dict_month_strike_productType[month + "." + strikePrice.ToString()] + "." + YYMM + "." + strikeTag + "." + strikePrice.ToString();
                            }

                            m_symbol = symbol;

                            // Ctrl alone makes the click add to, or toggle out of, the existing
                            // selection instead of replacing it.
                            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                multiple_select = true;
                            }

                            // A plain click unmarks every row of this table and empties both lists
                            // before the clicked symbol is added.
                            if (multiple_select == false)
                            {
                                if (MainControl.dict_quoteTableDatas.ContainsKey(this.title_tag))
                                {
                                    foreach (QuoteTableData item in MainControl.dict_quoteTableDatas[this.title_tag])
                                    {
                                        for (int i = 0; i < MainControl.list_strike.Count + 1; i++)
                                        {
                                            item.SetSelected(i, 0);
                                        }
                                    }
                                }

                                MainControl.list_buy_symbol.Clear();
                                MainControl.list_sell_symbol.Clear();
                            }

                            // Toggle: a symbol already in the list, which only Ctrl makes
                            // possible, is removed; otherwise it is added.
                            if (side == (int)EnumClass.OrderSide.BUY)
                            {
                                if (MainControl.list_buy_symbol.Contains(symbol))
                                {
                                    MainControl.list_buy_symbol.Remove(symbol);
                                }
                                else
                                {
                                    MainControl.list_buy_symbol.Add(symbol);
                                }
                            }
                            else if (side == (int)EnumClass.OrderSide.SELL)
                            {
                                if (MainControl.list_sell_symbol.Contains(symbol))
                                {
                                    MainControl.list_sell_symbol.Remove(symbol);
                                }
                                else
                                {
                                    MainControl.list_sell_symbol.Add(symbol);
                                }
                            }

                            // The clicked cell is marked even when a Ctrl-click removed its symbol
                            // from the list.
                            m_data.SetSelected(m_col - 1, 1);
                        }

                        // No symbol means the month and strike have no dictionary entry, so other
                        // tables and MainControl are left untouched.
                        if (symbol == "")
                        {
                            return;
                        }

                        // The new thread uses the locals multiple_select, side and symbol captured
                        // here, so the UI handler returns without waiting for the other tables to
                        // update.
                        new System.Threading.Thread(delegate ()
                        {
                            try
                            {
                                if (multiple_select == false)
                                {
                                    foreach (string tag in MainControl.dict_quoteTableDatas.Keys)
                                    {
                                        if (tag == this.title_tag)
                                        {
                                            continue;
                                        }

                                        foreach (QuoteTableData item in MainControl.dict_quoteTableDatas[tag])
                                        {
                                            for (int i = 0; i < MainControl.list_strike.Count + 1; i++)
                                            {
                                                item.SetSelected(i, 0);
                                            }
                                        }
                                    }
                                }

                                foreach (string tag in MainControl.dict_quoteTableDatas.Keys)
                                {
                                    if (tag == this.title_tag)
                                    {
                                        continue;
                                    }

                                    // Every other table is indexed with this table's m_row, so all
                                    // tables must share the six-row layout and have at least m_row
                                    // + 1 rows.
                                    MainControl.dict_quoteTableDatas[tag][m_row].SetSelected(m_col - 1, 1);
                                }

                                if (side == (int)EnumClass.OrderSide.BUY)
                                {

                                    MainControl.SetBuySymbol(symbol);


                                }
                                else if (side == (int)EnumClass.OrderSide.SELL)
                                {

                                    MainControl.SetSellSymbol(symbol);

                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }).Start();
                    }
                }
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// Empty; the pressed row's data is captured by Grid_MouseLeftButtonDown instead.
        /// </summary>
        void DataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        void UserControlQuoteTable_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Receives the press on a cell's inner Grid, whose Tag carries its QuoteTableData row, and
        /// stores that row in m_data for DataGrid_MouseLeftButtonUp. A sender that is not a Grid
        /// throws, and the exception is logged.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grd = sender as Grid;
                m_data = grd.Tag as QuoteTableData;
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// Marking the request handled stops the grid's ScrollViewer from scrolling to an element
        /// that asks to be brought into view, such as a newly focused cell.
        /// </summary>
        private void DataGrid_Documents_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Scrolls so that column index is in view on the hot month's row, and centres that row
        /// vertically. Nothing happens for a negative index or when MainControl.IsVertical is "1".
        /// </summary>
        public void JumpToATM(int index)
        {
            try
            {
                int row = 0;
                int firstIndex = 0;
                int lastIndex = 0;

                if (index < 0)
                {
                    return;
                }

                if (MainControl.IsVertical == "1")
                {
                    return;
                }

                row = 0;

                // The target row is offset 2 of the hot month's group, or of the first group when
                // HotMonth is empty or not in list_month. HotMonth at position 3 gives row 3 * 6 +
                // 2 = 20, which is then capped at the last item.
                if (MainControl.HotMonth != "")
                {
                    row = MainControl.list_month.IndexOf(MainControl.HotMonth);
                }

                if (row < 0)
                {
                    row = 0;
                }

                row = row * 6 + 2;

                if (row > this.dataGrid.Items.Count - 1)
                {
                    row = this.dataGrid.Items.Count - 1;
                }

                // Requires at least one item; the cap above already keeps row in range.
                if (this.dataGrid.Items.Count > row && this.dataGrid.Items.Count > 0)
                {
                    object item_object = this.dataGrid.Items[row];

                    // Estimates how many columns fit by taking 100 pixels off the width and
                    // allowing 80 per column; a 900-pixel grid gives (900 - 100) / 80 = 10.
                    int column_count = (int)((this.dataGrid.ActualWidth - 100) / 80);

                    // The target window runs from index - column_count / 2 + 2 to index +
                    // column_count / 2 + 1, and the upper end is capped at the last column; index
                    // 20 with 10 columns gives 17 to 26.
                    lastIndex = index + column_count / 2 + 1;

                    if (lastIndex > dataGrid.Columns.Count - 1)
                    {
                        lastIndex = dataGrid.Columns.Count - 1;
                    }

                    firstIndex = index - column_count / 2 + 2;

                    if (firstIndex > dataGrid.Columns.Count - 1)
                    {
                        firstIndex = dataGrid.Columns.Count - 1;
                    }

                    // Both current edges are measured before scrolling so that the direction can
                    // be chosen.
                    int currentFirstVisibleIndex = GetFirstVisibleColumnIndex();
                    int currentLastVisibleIndex = GetLastVisibleColumnIndex();

                    // If the current left edge lies before the window, scrolling to the window's
                    // last column moves the view right; otherwise scrolling to its first column
                    // brings the left part into view.
                    if (currentFirstVisibleIndex < firstIndex)
                    {
                        DataGridColumn column = dataGrid.Columns[lastIndex];

                        dataGrid.ScrollIntoView(item_object, column);
                    }
                    else if (currentLastVisibleIndex > lastIndex || currentFirstVisibleIndex >= firstIndex)
                    {
                        DataGridColumn column = dataGrid.Columns[firstIndex];

                        dataGrid.ScrollIntoView(item_object, column);
                    }

                    QuoteTableData row_data = dataGrid.Items[row] as QuoteTableData;
                  
                    // Vertical placement is done separately, by the ItemsControlExtensions helper,
                    // on the row's data item.
                    ItemsControlExtensions.ScrollToCenterOfView(this.dataGrid, row_data);
                }
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }
       
        /// <summary>
        /// Returns the first visible column whose right edge passes the horizontal scroll offset,
        /// found by adding up ActualWidth of visible columns. Widths 100, 80 and 80 with offset 150
        /// give index 1: 100 is not past 150, but 180 is. Hidden columns add no width but still
        /// count in the returned index. Falls back to 0 when no ScrollViewer is found or on error.
        /// </summary>
        private int GetFirstVisibleColumnIndex()
        {
            try
            {
                ScrollViewer scrollViewer = this.GetScrollViewer(this.dataGrid);
                if (scrollViewer != null)
                {
                    double horizontalOffset = scrollViewer.HorizontalOffset;
                    double accumulatedWidth = 0;

                    for (int i = 0; i < this.dataGrid.Columns.Count; i++)
                    {
                        if (this.dataGrid.Columns[i].Visibility == Visibility.Visible)
                        {
                            if (accumulatedWidth + this.dataGrid.Columns[i].ActualWidth > horizontalOffset)
                            {
                                return i;
                            }
                            accumulatedWidth += this.dataGrid.Columns[i].ActualWidth;
                        }
                    }
                }
            }
            catch
            {

            }

            return 0;
        }

        /// <summary>
        /// Returns the first visible column whose right edge reaches the offset plus the viewport
        /// width, meaning the column at the right edge of the view. Widths 100, 80, 80 and 80 with
        /// offset 0 and viewport 250 give 2, where the running sum reaches 260. Falls back to the
        /// last column index when no column gets there, when no ScrollViewer is found, or on error.
        /// </summary>
        private int GetLastVisibleColumnIndex()
        {
            try
            {
                ScrollViewer scrollViewer = this.GetScrollViewer(this.dataGrid);
                if (scrollViewer != null)
                {
                    double horizontalOffset = scrollViewer.HorizontalOffset;
                    double viewportWidth = scrollViewer.ViewportWidth;
                    double accumulatedWidth = 0;

                    for (int i = 0; i < this.dataGrid.Columns.Count; i++)
                    {
                        if (this.dataGrid.Columns[i].Visibility == Visibility.Visible)
                        {
                            accumulatedWidth += this.dataGrid.Columns[i].ActualWidth;
                            if (accumulatedWidth >= horizontalOffset + viewportWidth)
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return this.dataGrid.Columns.Count - 1;
        }

        /// <summary>
        /// Depth-first search of the visual tree. Returns o itself if it is a ScrollViewer,
        /// otherwise the first one found among its descendants in child order, or null when there
        /// is none.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer)
                return (ScrollViewer)o;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);
                var sv = this.GetScrollViewer(child);

                if (sv != null)
                    return sv;
            }

            return null;
        }

        /// <summary>
        /// Every message type falls through to the default branch, so a message routed here changes
        /// nothing.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            switch (MsgType)
            {
                default:
                    break;
            }
        }

        /// <summary>
        /// Blanks the text of columns 0 through list_strike.Count in every non-head row of this
        /// control's table, leaving offset-0 rows intact. A title_tag with no entry throws
        /// KeyNotFoundException, which is logged.
        /// </summary>
        public void ClearData()
        {
            try
            {
                ObservableCollection<QuoteTableData> datas = this.MainControl.dict_quoteTableDatas[this.title_tag];

                foreach (QuoteTableData item in datas)
                {
                    // Head rows are found by their position in the shared collection, using
                    // IndexOf modulo six.
                    if (datas.IndexOf(item) % 6 != 0)
                    {
                        for (int i = 0; i < this.MainControl.list_strike.Count + 1; i++)
                        {
                            item.SetData(i, "");
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// The expander on a group's head row, whose Tag is that row's QuoteTableData, flips the
        /// visibility of rows below it. Tables listed in only_one_call_put_key toggle offsets 1 and
        /// 3; other tables toggle offsets 1 through 4. Each row flips on its own, so rows that
        /// differed before still differ afterwards.
        /// </summary>
        private void PART_Expander_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ObservableCollection<QuoteTableData> quoteTableDataItemsSource = (ObservableCollection<QuoteTableData>)this.MainControl.dict_quoteTableDatas[title_tag];

                Control control = sender as Control;

                if (control.Tag != null)
                {
                    QuoteTableData quoteTableData = control.Tag as QuoteTableData;

                    if (quoteTableData != null)
                    {
                        int index = quoteTableDataItemsSource.IndexOf(quoteTableData);

                        if (MainControl.only_one_call_put_key.Contains(title_tag))
                        {
                            quoteTableDataItemsSource[index + 1].RowVisibility = (quoteTableDataItemsSource[index + 1].RowVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                            quoteTableDataItemsSource[index + 3].RowVisibility = (quoteTableDataItemsSource[index + 3].RowVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else
                        {
                            quoteTableDataItemsSource[index + 1].RowVisibility = (quoteTableDataItemsSource[index + 1].RowVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                            quoteTableDataItemsSource[index + 2].RowVisibility = (quoteTableDataItemsSource[index + 2].RowVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                            quoteTableDataItemsSource[index + 3].RowVisibility = (quoteTableDataItemsSource[index + 3].RowVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                            quoteTableDataItemsSource[index + 4].RowVisibility = (quoteTableDataItemsSource[index + 4].RowVisibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }

                // Marking the click handled stops it from bubbling on to the grid.
                e.Handled = true;
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// State of the last right click, read by the context menu handlers: the row data (null
        /// when no data row was hit), the side (0 for buy, 1 for sell) and the symbol (empty when
        /// none could be built).
        /// </summary>
        QuoteTableData temp_option_data = null;
        int right_click_side = 0;
        string right_click_symbol = "";

        /// <summary>
        /// Resolves the right-clicked cell into right_click_symbol and right_click_side before the
        /// context menu opens. The event is marked handled when nothing is hit, on a head row, on
        /// the first column, or when no symbol can be built, which keeps the menu from opening in
        /// those cases. A column-header click only sets isColumnHeader.
        /// </summary>
        private void dataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;

                isColumnHeader = false;

                right_click_symbol = "";

                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while (dep != null && (!(dep is DataGridCell)) && (!(dep is System.Windows.Controls.Primitives.DataGridColumnHeader)))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    e.Handled = true;
                    return;
                }

                // A column-header right click leaves temp_option_data null, so the menu's actions
                // do nothing for it.
                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    isColumnHeader = true;
                }
                else if (dep is DataGridCell)
                {
                    var cell = dep as DataGridCell;
                    int col = cell.Column.DisplayIndex;

                    // Continues up from the cell to its DataGridRow to get the item index.
                    while (dep != null && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }

                    DataGridRow row = dep as DataGridRow;

                    if (row != null)
                    {
                        int index = FindRowIndex(row);

                        // Offset-0 head rows have no symbol, and handling the event there blocks
                        // the menu.
                        if (index % 6 != 0)
                        {
                            QuoteTableData row_data = this.dataGrid.Items[index] as QuoteTableData;

                            if (row_data != null)
                            {
                                temp_option_data = row_data;

                                if ((col - 1) < 0)
                                {
                                    e.Handled = true;
                                    return;
                                }

                                // col - 1 indexes list_strike and index / 6 indexes list_month, as
                                // in the left-click path.
                                decimal strikePrice = MainControl.list_strike[col - 1];

                                string month = MainControl.list_month[index / 6];

                                string strikeTag = "";

                                if (index % 6 == 1 || index % 6 == 2)
                                {
                                    strikeTag = "C";
                                }
                                else if (index % 6 == 4 || index % 6 == 5)
                                {
                                    strikeTag = "P";
                                }

                                // Side defaults to buy. Offsets 2 and 5 switch it to sell, and
                                // offset 3 keeps buy with an empty C/P tag.
                                right_click_side = 0; // 買

                                if (index % 6 == 1 || index % 6 == 4)
                                {
                                    right_click_side = 0; // 買
                                }
                                else if (index % 6 == 2 || index % 6 == 5)
                                {
                                    right_click_side = 1; // 賣
                                }

                                right_click_symbol = "";

                                // Unlike the left-click handlers, this symbol uses the whole month
                                // string rather than its first six characters.
                                if (this.MainControl.dict_month_strike_productType.ContainsKey(month + "." + strikePrice.ToString()))
                                {
                                    if (MainControl.strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        right_click_symbol = this.MainControl.dict_month_strike_productType[month + "." + strikePrice.ToString()] + "." + month + "." + strikeTag + "." + decimal.Parse(this.MainControl.strike_strikePrice_map[strikePrice].Replace(MainControl.m_SetPRIADJ, "")).ToString("G29");
                                    }
                                    else
                                    {
                                        right_click_symbol = this.MainControl.dict_month_strike_productType[month + "." + strikePrice.ToString()] + "." + month + "." + strikeTag + "." + strikePrice.ToString();
                                    }
                                }

                                if (string.IsNullOrEmpty(right_click_symbol))
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                commonLogs.Error(this, ee);
            }
        }

        /// <summary>
        /// Maps a row container back to its item index in the owning DataGrid; IndexFromContainer
        /// returns -1 for a container that grid did not generate.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return index;
        }

        /// <summary>
        /// Gives a TextBlock a tooltip with its full text when the text has 10 or more characters,
        /// and removes it otherwise. It runs again each time the block's size changes.
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;

            if (tb == null)
            {
                return;
            }

            // The threshold counts characters, not rendered width.
            if (tb.Text.Length >= 10)
            {
                ToolTipService.SetToolTip(tb, tb.Text);
            }
            else
            {
                ToolTipService.SetToolTip(tb, null);
            }
        }
    }
}
