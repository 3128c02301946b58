/*
 * Shows realtime fund figures for one trading account in a WPF control, with one column per figure
 * that the user can show or hide. Column visibility is read in the constructor from a default INI
 * file and then from a user INI file, applied once on the first Loaded event, and changed
 * afterwards through a data-grid context menu whose clicks write back to the user INI file. A
 * second menu, the auto-refresh interval, is built from the app-manager INI files and handed to
 * the hosting MDI window; picking an interval stores it in the view model and in the app-manager
 * user file. The control attaches to the order service's account updates and to the quote
 * service's topic events in its constructor, and Dispose detaches both. The widget's saved state
 * is a small JSON object that records the selected account as "BrokerId-AccountId", and restoring
 * it reselects the matching entry in the account list.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using RealtimeFund.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;

namespace RealtimeFund.Views
{
    /// <summary>
    /// RealtimeFundView.xaml 的互動邏輯
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed.")]
    public partial class RealtimeFundView : UserControl, IAddNewTabWidget, IMasterWidget, IWidget
    {
        /// <summary>
        /// Read first in the constructor. Its values replace the field initializers and are then
        /// replaced in turn by the user file. Nothing in this class writes to it.
        /// </summary>
        public static readonly string user_setting_default_file = I4Framework.Prop.AppRootPath + "UserSetting_default.ini";

        /// <summary>
        /// Read after the default file, so its keys win. It is also the only file that SaveSetting
        /// writes column choices to.
        /// </summary>
        public static readonly string user_setting_file = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Supplies AutoRefreshTime and AutoRefreshTimeList. The interval list is read only from
        /// this file, never from the user app-manager file.
        /// </summary>
        public static readonly string user_setting_default_file_appm = I4Framework.Prop.AppManagerPath + "UserSetting_default.ini";

        /// <summary>
        /// Holds the user's AutoRefreshTime and may hold EnableAutoRefresh. SetSettingItem and
        /// Item_second_Click write here, and ContextMenu_Opened reads it back on every menu open.
        /// </summary>
        public static readonly string user_setting_file_appm = I4Framework.Prop.AppManagerPath + "UserSetting.ini";

        /// <summary>
        /// Fallback template for the auto-refresh menu header. When the resource lookup falls back
        /// to it, the String2 placeholder is replaced by the interval text. For example, 5000 ms
        /// becomes "自动更新 (5 秒)".
        /// </summary>
        public static string String1 { get { return "自动更新 ([SEC])"; } }

        /// <summary>
        /// Placeholder token that is replaced with the interval text or the "disabled" label in
        /// every auto-refresh header built in this class.
        /// </summary>
        public static string String2 { get { return "[SEC]"; } }
        /// <summary>
        /// INI section name used by every ReadString and WriteString call in this class, for column
        /// flags and auto-refresh keys alike.
        /// </summary>
        public static string user_setting_section { get { return "RealtimeFund"; } }
        /// <summary>
        /// Filled from the app common property on the first load, then written straight back to
        /// that property with the same value.
        /// </summary>
        private string ColumnVisible = "";

        /// <summary>
        /// Set only by SetChannelId and returned by GetChannelId. It stays Guid.Empty until the
        /// host assigns a channel.
        /// </summary>
        private Guid m_objChannel = Guid.Empty;

        /// <summary>
        /// Each setting_ field holds "1" to show its column; any other value hides it on first
        /// load. The initializers are the values used when neither INI file has the key.
        /// </summary>
        private string setting_AccountName = "1";

        private string setting_Mode = "0";

        private string setting_EndingBalance = "0";

        private string setting_GrossPL = "1";

        private string setting_FloatProfitByTrade = "1";

        private string setting_FloatProfitByDate = "1";

        private string setting_Commissions = "1";

        /// <summary>
        /// This flag alone does not show the column: on first load the EstCommission column is also
        /// collapsed when the global EnableCommissionSetting value is "0".
        /// </summary>
        private string setting_EstCommission = "0";

        private string setting_FrozenCommission = "0";

        private string setting_OptionPremium = "1";

        private string setting_CurrMargin = "1";

        private string setting_FrozenMargin = "0";

        private string setting_ExcessEquity = "1";

        private string setting_TotalEquity = "1";

        private string setting_Risk = "1";

        private string setting_MarketPremium = "1";

        private string setting_GrossOptionPL = "0";

        private string setting_OptionPremiumCoin = "1";

        private string setting_FrozenCash = "0";

        private string setting_PnL = "1";

        private string setting_TdBSPnL = "1";

        private string setting_CurrencyToClient = "1";

        private string setting_TheoMktVal = "0";

        private string setting_TheoMktValEquity = "0";

        /// <summary>
        /// The "BrokerId-AccountId" string taken from a restored widget setting. It is matched
        /// against the account list on the dispatcher.
        /// </summary>
        public string m_accMask = "";
        /// <summary>
        /// Holds the column-toggle items followed by the CopyRTD item. A non-empty list means the
        /// data-grid context menu has already been built for this instance.
        /// </summary>
        public List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// Holds only the auto-refresh parent item once it is built. This list is what gets passed
        /// to the MDI window's SetSettingItem.
        /// </summary>
        public List<MenuItem> list_menuItem2 = new List<MenuItem>();

        private static readonly ICommonLogs commonLogs = RealtimeFundModule.CommonLogs;
        /// <summary>
        /// Used only by the CopyRTD menu action, which copies the margin RTD for the selected
        /// account and currency.
        /// </summary>
        private readonly IRTDService rtdService;

        private IMdiWindow m_objMDIWindow;
        private RealtimeFundViewModel viewModel;
        private IOrderService _orderService;
        private IQuoteService _quoteService;
        /// <summary>
        /// The order matters. InitializeComponent must run first because the view model is taken
        /// from the DataContext that the XAML sets up. The view model then gets its back-reference
        /// and subscribes to its service events before the first account refresh runs.
        /// </summary>
        public RealtimeFundView(IRTDService rtdService)
        {
            InitializeComponent();
            viewModel = this.DataContext as RealtimeFundViewModel;
            viewModel.view = this;
            viewModel.SetServiceEvents();
            viewModel.OnAccountUpdate();
            this.rtdService = rtdService;
            this._orderService = RealtimeFundModule._orderService;
            // Account changes reported by the order service are routed through OnAccountUpdate,
            // which moves the refresh onto the UI thread.
            this._orderService.OnAccountUpdate += OnAccountUpdate;
            this._quoteService = RealtimeFundModule._quoteService;
            // The handler is attached before the topic is subscribed, so OnSetTopic is already in
            // place when App_MarginIsInteger events start arriving.
            this._quoteService.OnSetTopic += OnSetTopic;
            this._quoteService.TopicSub("App_MarginIsInteger");

            // A second refresh, this time through the dispatcher path, after both services are
            // wired.
            this.OnAccountUpdate();

            try
            {
                // Each ReadString passes the field's current value as its default. A key that is
                // missing from the file therefore keeps the built-in initializer.
                if (File.Exists(user_setting_default_file))
                {
                    setting_AccountName = TCoreAPI.Util.ReadString(user_setting_section, "AccountName", setting_AccountName, user_setting_default_file, "utf-8");
                    setting_Mode = TCoreAPI.Util.ReadString(user_setting_section, "Mode", setting_Mode, user_setting_default_file, "utf-8");
                    setting_EndingBalance = TCoreAPI.Util.ReadString(user_setting_section, "EndingBalance", setting_EndingBalance, user_setting_default_file, "utf-8");
                    setting_GrossPL = TCoreAPI.Util.ReadString(user_setting_section, "GrossPL", setting_GrossPL, user_setting_default_file, "utf-8");
                    setting_FloatProfitByTrade = TCoreAPI.Util.ReadString(user_setting_section, "FloatProfitByTrade", setting_FloatProfitByTrade, user_setting_default_file, "utf-8");
                    setting_FloatProfitByDate = TCoreAPI.Util.ReadString(user_setting_section, "FloatProfitByDate", setting_FloatProfitByDate, user_setting_default_file, "utf-8");
                    setting_Commissions = TCoreAPI.Util.ReadString(user_setting_section, "Commissions", setting_Commissions, user_setting_default_file, "utf-8");
                    setting_EstCommission = TCoreAPI.Util.ReadString(user_setting_section, "EstCommission", setting_EstCommission, user_setting_default_file, "utf-8");
                    setting_FrozenCommission = TCoreAPI.Util.ReadString(user_setting_section, "FrozenCommission", setting_FrozenCommission, user_setting_default_file, "utf-8");
                    setting_OptionPremium = TCoreAPI.Util.ReadString(user_setting_section, "OptionPremium", setting_OptionPremium, user_setting_default_file, "utf-8");
                    setting_CurrMargin = TCoreAPI.Util.ReadString(user_setting_section, "CurrMargin", setting_CurrMargin, user_setting_default_file, "utf-8");
                    setting_FrozenMargin = TCoreAPI.Util.ReadString(user_setting_section, "FrozenMargin", setting_FrozenMargin, user_setting_default_file, "utf-8");
                    setting_ExcessEquity = TCoreAPI.Util.ReadString(user_setting_section, "ExcessEquity", setting_ExcessEquity, user_setting_default_file, "utf-8");
                    setting_TotalEquity = TCoreAPI.Util.ReadString(user_setting_section, "TotalEquity", setting_TotalEquity, user_setting_default_file, "utf-8");
                    setting_Risk = TCoreAPI.Util.ReadString(user_setting_section, "Risk", setting_Risk, user_setting_default_file, "utf-8");
                    setting_MarketPremium = TCoreAPI.Util.ReadString(user_setting_section, "MarketPremium", setting_MarketPremium, user_setting_default_file, "utf-8");
                    setting_GrossOptionPL = TCoreAPI.Util.ReadString(user_setting_section, "GrossOptionPL", setting_GrossOptionPL, user_setting_default_file, "utf-8");
                    setting_OptionPremiumCoin = TCoreAPI.Util.ReadString(user_setting_section, "OptionPremiumCoin", setting_OptionPremiumCoin, user_setting_default_file, "utf-8");
                    setting_FrozenCash = TCoreAPI.Util.ReadString(user_setting_section, "FrozenCash", setting_FrozenCash, user_setting_default_file, "utf-8");
                    setting_PnL = TCoreAPI.Util.ReadString(user_setting_section, "PnL", setting_PnL, user_setting_default_file, "utf-8");
                    setting_TdBSPnL = TCoreAPI.Util.ReadString(user_setting_section, "TdBSPnL", setting_TdBSPnL, user_setting_default_file, "utf-8");
                    setting_CurrencyToClient = TCoreAPI.Util.ReadString(user_setting_section, "CurrencyToClient", setting_CurrencyToClient, user_setting_default_file, "utf-8");
                    setting_TheoMktVal = TCoreAPI.Util.ReadString(user_setting_section, "TheoMktVal", setting_TheoMktVal, user_setting_default_file, "utf-8");
                    setting_TheoMktValEquity = TCoreAPI.Util.ReadString(user_setting_section, "TheoMktValEquity", setting_TheoMktValEquity, user_setting_default_file, "utf-8");
                }
                // The user file is read second, and the defaults passed in are the values already
                // taken from the default file. The precedence is user file, then default file,
                // then initializer. For example, EstCommission starts as "0", becomes "1" if the
                // default file says so, and stays "1" when the user file has no such key.
                if (File.Exists(user_setting_file))
                {
                    setting_AccountName = TCoreAPI.Util.ReadString(user_setting_section, "AccountName", setting_AccountName, user_setting_file, "utf-8");
                    setting_Mode = TCoreAPI.Util.ReadString(user_setting_section, "Mode", setting_Mode, user_setting_file, "utf-8");
                    setting_EndingBalance = TCoreAPI.Util.ReadString(user_setting_section, "EndingBalance", setting_EndingBalance, user_setting_file, "utf-8");
                    setting_GrossPL = TCoreAPI.Util.ReadString(user_setting_section, "GrossPL", setting_GrossPL, user_setting_file, "utf-8");
                    setting_FloatProfitByTrade = TCoreAPI.Util.ReadString(user_setting_section, "FloatProfitByTrade", setting_FloatProfitByTrade, user_setting_file, "utf-8");
                    setting_FloatProfitByDate = TCoreAPI.Util.ReadString(user_setting_section, "FloatProfitByDate", setting_FloatProfitByDate, user_setting_file, "utf-8");
                    setting_Commissions = TCoreAPI.Util.ReadString(user_setting_section, "Commissions", setting_Commissions, user_setting_file, "utf-8");
                    setting_EstCommission = TCoreAPI.Util.ReadString(user_setting_section, "EstCommission", setting_EstCommission, user_setting_file, "utf-8");
                    setting_FrozenCommission = TCoreAPI.Util.ReadString(user_setting_section, "FrozenCommission", setting_FrozenCommission, user_setting_file, "utf-8");
                    setting_OptionPremium = TCoreAPI.Util.ReadString(user_setting_section, "OptionPremium", setting_OptionPremium, user_setting_file, "utf-8");
                    setting_CurrMargin = TCoreAPI.Util.ReadString(user_setting_section, "CurrMargin", setting_CurrMargin, user_setting_file, "utf-8");
                    setting_FrozenMargin = TCoreAPI.Util.ReadString(user_setting_section, "FrozenMargin", setting_FrozenMargin, user_setting_file, "utf-8");
                    setting_ExcessEquity = TCoreAPI.Util.ReadString(user_setting_section, "ExcessEquity", setting_ExcessEquity, user_setting_file, "utf-8");
                    setting_TotalEquity = TCoreAPI.Util.ReadString(user_setting_section, "TotalEquity", setting_TotalEquity, user_setting_file, "utf-8");
                    setting_Risk = TCoreAPI.Util.ReadString(user_setting_section, "Risk", setting_Risk, user_setting_file, "utf-8");
                    setting_MarketPremium = TCoreAPI.Util.ReadString(user_setting_section, "MarketPremium", setting_MarketPremium, user_setting_file, "utf-8");
                    setting_GrossOptionPL = TCoreAPI.Util.ReadString(user_setting_section, "GrossOptionPL", setting_GrossOptionPL, user_setting_file, "utf-8");
                    setting_OptionPremiumCoin = TCoreAPI.Util.ReadString(user_setting_section, "OptionPremiumCoin", setting_OptionPremiumCoin, user_setting_file, "utf-8");
                    setting_FrozenCash = TCoreAPI.Util.ReadString(user_setting_section, "FrozenCash", setting_FrozenCash, user_setting_file, "utf-8");
                    setting_PnL = TCoreAPI.Util.ReadString(user_setting_section, "PnL", setting_PnL, user_setting_file, "utf-8");
                    setting_TdBSPnL = TCoreAPI.Util.ReadString(user_setting_section, "TdBSPnL", setting_TdBSPnL, user_setting_file, "utf-8");
                    setting_CurrencyToClient = TCoreAPI.Util.ReadString(user_setting_section, "CurrencyToClient", setting_CurrencyToClient, user_setting_file, "utf-8");
                    setting_TheoMktVal = TCoreAPI.Util.ReadString(user_setting_section, "TheoMktVal", setting_TheoMktVal, user_setting_file, "utf-8");
                    setting_TheoMktValEquity = TCoreAPI.Util.ReadString(user_setting_section, "TheoMktValEquity", setting_TheoMktValEquity, user_setting_file, "utf-8");
                }
                // Sets the account label text from resources, with "名称" as the fallback.
                this.text_accountName.Text = I4Framework.Func.GetResource("RealtimeFund.Title.AccountName", "名称").ToString();
            }
            catch (Exception ex)
            {
                // If a read throws, the fields read so far keep their new values and the rest keep
                // their earlier ones. The failure is only logged.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the view model refresh synchronously on the UI thread and blocks
        /// the caller until it finishes. This works whether the order service raises the event on
        /// the UI thread or a worker thread. Nothing happens while viewModel is null.
        /// </summary>
        private void OnAccountUpdate()
        {
            if (viewModel != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    viewModel.OnAccountUpdate();
                }));
            }
        }

        /// <summary>
        /// Returns Guid.Empty until SetChannelId has been called.
        /// </summary>
        public System.Guid GetChannelId()
        {
            return m_objChannel;
        }

        /// <summary>
        /// Set either by SetMdiWindow or by SetNewTabParameter.
        /// </summary>
        public IMdiWindow MdiWindow
        {
            get { return m_objMDIWindow; }
        }

        /// <summary>
        /// Unsubscribes the view model's service events and detaches the handlers this view
        /// attached to the order and quote services.
        /// </summary>
        public void Dispose()
        {
            // Detaches the same three subscriptions the constructor made: the view model events,
            // account updates and topic events.
            this.viewModel.UnSetServiceEvents();
            this._orderService.OnAccountUpdate -= OnAccountUpdate;
            this._quoteService.OnSetTopic -= OnSetTopic;
        }

        /// <summary>
        /// Stores the channel that GetChannelId returns.
        /// </summary>
        public void SetChannelId(System.Guid guid)
        {
            m_objChannel = guid;
        }

        /// <summary>
        /// Builds the persisted widget state. With an account selected the result is, for example,
        /// {"AccMask":"B1-1001"} for broker B1 and account 1001. With no account it is "{}". If an
        /// exception is thrown it is logged and an empty string is returned.
        /// </summary>
        public string GetSettingString()
        {
            try
            {
                JObject jsonSetting = new JObject();
                if (this.viewModel.SelectTradingAccount != null)
                {
                    jsonSetting["AccMask"] = this.viewModel.SelectTradingAccount.BrokerId + "-" + this.viewModel.SelectTradingAccount.AccountId;
                }
                return jsonSetting.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

            return "";
        }

        /// <summary>
        /// Restores the account that GetSettingString saved. Input that parses to something other
        /// than a JSON object, or that lacks AccMask, changes nothing. Input that is not valid JSON
        /// is logged. The account lookup is queued on the dispatcher rather than run inline, so it
        /// runs on the UI thread after work already queued there.
        /// </summary>
        public void SetSettingString(string setting)
        {
            try
            {
                JObject jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject(setting) as JObject;
                if (jsonObj != null && jsonObj["AccMask"] != null)
                {
                    this.m_accMask = jsonObj["AccMask"].ToString();
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            // The first item whose TradingAccount gives the same
                            // "BrokerId-AccountId" string becomes the selection. If no item
                            // matches, the current selection stays as it is. Errors here are
                            // logged at Info level, not through commonLogs.
                            foreach (ComboBoxItem item in this.viewModel.ListAccount)
                            {
                                var ta = item.Tag as TradingAccount;
                                if (ta != null && ta.BrokerId + "-" + ta.AccountId == this.m_accMask)
                                {
                                    this.viewModel.SelectAccountIndex = this.viewModel.ListAccount.IndexOf(item);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Info, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Stores the window that SetSettingItem later hands the auto-refresh menu to.
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            m_objMDIWindow = mdiWindow;
        }

        /// <summary>
        /// Only the window is stored; the parameter argument is not read.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            m_objMDIWindow = mdiWindow;
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-attached to the
        /// visual tree. The isLoad guard applies the INI column flags only the first time, while
        /// SetSettingItem runs on every load and relies on its own guards.
        /// </summary>
        private void RealtimeFundView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoad)
            {
                this.isLoad = true;
                // Takes the app common property, with "" as the default, and stores it straight
                // back unchanged.
                this.ColumnVisible = (I4Framework.Func.GetAppCommonProperty("RealtimeFund_ColumnVisible", "")).ToString();

                I4Framework.Func.SetAppCommonProperty("RealtimeFund_ColumnVisible", ColumnVisible, false, null);

                ChangeGridVisibleByRecord();
                /* 讀檔 */
                if (setting_AccountName != "1")
                {
                    this.AccountName.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_Mode != "1")
                {
                    this.Mode.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Only the exact string "1" keeps a column visible. "0", an empty value or any
                // other text from the INI files collapses it. Columns whose flag is "1" keep the
                // visibility the XAML gives them.
                if (setting_EndingBalance != "1")
                {
                    this.EndingBalance.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_GrossPL != "1")
                {
                    this.GrossPL.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_FloatProfitByTrade != "1")
                {
                    this.FloatProfitByTrade.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_FloatProfitByDate != "1")
                {
                    this.FloatProfitByDate.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_Commissions != "1")
                {
                    this.Commissions.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_EstCommission != "1")
                {
                    this.EstCommission.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_FrozenCommission != "1")
                {
                    this.FrozenCommission.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_OptionPremium != "1")
                {
                    this.OptionPremium.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_CurrMargin != "1")
                {
                    this.CurrMargin.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_FrozenMargin != "1")
                {
                    this.FrozenMargin.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (setting_ExcessEquity != "1")
                {
                    this.ExcessEquity.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_TotalEquity != "1")
                {
                    this.TotalEquity.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_Risk != "1")
                {
                    this.Risk.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_MarketPremium != "1")
                {
                    this.MarketPremium.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_GrossOptionPL != "1")
                {
                    this.GrossOptionPL.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_OptionPremiumCoin != "1")
                {
                    this.OptionPremiumCoin.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_FrozenCash != "1")
                {
                    this.FrozenCash.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (setting_PnL != "1")
                {
                    this.PnL.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (setting_TdBSPnL != "1")
                {
                    this.TdBSPnL.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (setting_CurrencyToClient != "1")
                {
                    this.CurrencyToClient.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (setting_TheoMktVal != "1")
                {
                    this.TheoMktVal.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (setting_TheoMktValEquity != "1")
                {
                    this.TheoMktValEquity.Visibility = System.Windows.Visibility.Collapsed;
                }

                // This check runs after the setting flags, so EstCommission is collapsed whenever
                // the global flag is "0", even when its own setting is "1". SetSettingItem adds
                // the EstCommission menu item only when this flag is "1". With any other value the
                // column follows its setting but has no menu item to toggle it.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableCommissionSetting", "0", false) == "0")
                {
                    this.EstCommission.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // Safe to call on every load: the column menu is built only while list_menuItem is
            // empty, and the auto-refresh menu only while list_menuItem2 is empty.
            SetSettingItem();
        }

        /// <summary>
        /// Set on the first Loaded event and never reset.
        /// </summary>
        private bool isLoad = false;
        /// <summary>
        /// Clears the currency list before anything else. With no selection, or an item that has no
        /// Tag, it clears the displayed data, sets Tag to the column-setting title and stops.
        /// Otherwise it switches the view model's account, makes sure service events are attached,
        /// fetches fresh data and sets Tag to the account id. Exceptions go only to Trace.
        /// </summary>
        public void cbAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.viewModel.ListCurrencyToClient.Clear();

                if (this.cbAccount.SelectedItem == null || (cbAccount.SelectedItem as ComboBoxItem).Tag == null)
                {
                    this.viewModel.ClearShowRealtimeFundData();
                    this.Tag = (I4Framework.Func.GetResource("RealtimeFund.Title.k00", "Column Setting")).ToString();
                    //  紀錄Log
                    WriteLog(this, "cbAccount_SelectionChanged: null");
                    return;
                }

                this.viewModel.ChangeTradingAccount();

                WriteLog(this, "cbAccount_SelectionChanged:" + (cbAccount.SelectedItem as ComboBoxItem).Tag.ToString());

                // Service events may have been detached by Mode 1 or by another handler. They are
                // reattached here so the new account receives live updates.
                if (!viewModel.IsSetServiceEvents)
                {
                    this.viewModel.SetServiceEvents();
                }
                this.viewModel.GetRealtimeFundData();
                this.Tag = ((cbAccount.SelectedItem as ComboBoxItem).Tag as TradingAccount).AccountId;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches between live data (Mode 0) and the on-demand mode (Mode 1). The null check on
        /// btnQuery returns early when the event fires before the named button is connected, which
        /// can happen while the XAML is still being loaded.
        /// </summary>
        private void cbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.btnQuery == null)
                {
                    return;
                }

                WriteLog(this, "cbMode_SelectionChanged:" + (cbMode.SelectedItem as ComboBoxItem).Content.ToString());

                // The mode is chosen by comparing the item's displayed text with the k02 resource.
                // The combo box content must therefore use the same localized string, or every
                // selection falls through to Mode 0.
                if ((cbMode.SelectedItem as ComboBoxItem).Content.ToString() == I4Framework.Func.GetResource("RealtimeFund.cbMode.k02", null).ToString()) //平盤試算
                {
                    this.btnQuery.Visibility = Visibility.Visible;

                    // In Mode 1, live events are detached and SearchRealtimeFund runs once;
                    // further refreshes come only from btnQuery.
                    this.viewModel.Mode = 1;
                    if (viewModel.IsSetServiceEvents)
                    {
                        this.viewModel.UnSetServiceEvents();
                    }

                    this.viewModel.SearchRealtimeFund(null);
                }
                else
                {
                    this.btnQuery.Visibility = Visibility.Collapsed;
                    // Mode 0 hides the query button and re-attaches live events. It does not
                    // trigger a fetch itself.
                    this.viewModel.Mode = 0;
                    if (!viewModel.IsSetServiceEvents)
                    {
                        this.viewModel.SetServiceEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Repeats the one-off search used by Mode 1. The button is visible only in that mode.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.SearchRealtimeFund(null);
        }

        private void ShowSettingWindow()
        {
        }

        public void ChangeGridVisibleByRecord()
        {
        }

        /// <summary>
        /// Only the App_MarginIsInteger topic is acted on, and other topics are ignored. The view
        /// model is detached, its displayed data is cleared and it is attached again, in that
        /// order, so the clear happens while no service events are attached.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                if (strTopic == "App_MarginIsInteger")
                {
                    viewModel.UnSetServiceEvents();
                    viewModel.ClearShowRealtimeFundData();
                    viewModel.SetServiceEvents();
                    WriteLog(this, "Change App_MarginIsInteger");
                }                
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        #region 一般StorgyWay記錄處理
        /// <summary>
        /// 寫入Log紀錄
        /// </summary>
        /// <param name="csName"></param>
        /// <param name="strContext"></param>
        public void WriteLog(object csName, string strContext)
        {
            // The csName argument is ignored. Every entry is written at Debug level to the
            // module's shared log.
            commonLogs.Debug(strContext);
        }
        #endregion

        #region    ==== 設定相關 ====
        /// <summary>
        /// Builds the data-grid context menu of column toggles and the auto-refresh interval menu.
        /// Each column item's Tag does three jobs: it is the INI key that SaveSetting writes, the
        /// case label in Item_Click and, through that switch, the column it shows or hides. Adding
        /// a column means keeping all three in step with a new setting_ field and its reads in the
        /// constructor.
        /// </summary>
        private void SetSettingItem()
        {
            #region === 右鍵功能顯示相關 ===
            #region === 右鍵功能顯示相關 一般 ===

            // Building once per instance stops repeated Loaded events from adding duplicate items
            // and click handlers.
            if (list_menuItem.Count == 0)
            {
                MenuItem item = null;

                #region === 名稱 ===

                // Checkable items with StaysOpenOnClick let the user toggle several columns
                // without the menu closing. The initial tick mirrors the setting flag, where only
                // "1" counts as checked.
                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_AccountName == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.AccountName", "名称").ToString();
                item.Tag = ("AccountName");
                item.Click += Item_Click;

                #endregion === 名稱 ===
                #region === 模式 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_Mode == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k02", "模式").ToString();
                item.Tag = ("Mode");
                item.Click += Item_Click;

                #endregion ===  模式 ===
                #region === 静态权益 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_EndingBalance == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k03", "静态权益").ToString();
                item.Tag = ("EndingBalance");
                item.Click += Item_Click;

                #endregion === 静态权益 ===
                #region === 平仓盈亏 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_GrossPL == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k04", "平仓盈亏").ToString();
                item.Tag = ("GrossPL");
                item.Click += Item_Click;

                #endregion === 平仓盈亏 ===
                #region === 逐笔浮动盈亏 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_FloatProfitByTrade == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k21", "逐笔浮动盈亏").ToString();
                item.Tag = ("FloatProfitByTrade");
                item.Click += Item_Click;

                #endregion === 逐笔浮动盈亏 ===
                #region === 逐日浮动盈亏 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_FloatProfitByDate == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k22", "逐日浮动盈亏").ToString();
                item.Tag = ("FloatProfitByDate");
                item.Click += Item_Click;

                #endregion === 逐日浮动盈亏 ===
                #region === 手续费 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_Commissions == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k06", "手续费").ToString();
                item.Tag = ("Commissions");
                item.Click += Item_Click;

                #endregion === 手续费 ===
                #region === 估算手续费 ===

                // The EstCommission toggle exists only when the global EnableCommissionSetting
                // value is "1", so the menu can be one item shorter.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableCommissionSetting", "0", false) == "1")
                {
                    item = new MenuItem();
                    item.FontSize = 13;
                    list_menuItem.Add(item);
                    item.IsCheckable = true;
                    item.StaysOpenOnClick = true;
                    if (setting_EstCommission == "1")
                    {
                        item.IsChecked = true;
                    }

                    item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.EstCommission", "估算手续费").ToString();
                    item.Tag = ("EstCommission");
                    item.Click += Item_Click;
                }

                #endregion === 估算手续费 ===
                #region === 冻结手续费 === 

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_FrozenCommission == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k07", "冻结手续费").ToString();
                item.Tag = ("FrozenCommission");
                item.Click += Item_Click;

                #endregion === 冻结手续费 ===
                #region === 权利金收支 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_OptionPremium == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k08", "权利金收支").ToString();
                item.Tag = ("OptionPremium");
                item.Click += Item_Click;

                #endregion === 权利金收支 ===
                #region === 占用保证金 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_CurrMargin == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k10", "占用保证金").ToString();
                item.Tag = ("CurrMargin");
                item.Click += Item_Click;

                #endregion === 占用保证金 ===
                #region === 冻结权利金 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_FrozenMargin == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k11", "冻结权利金").ToString();
                item.Tag = ("FrozenMargin");
                item.Click += Item_Click;

                #endregion === 冻结权利金 ===
                #region === 可用资金 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_ExcessEquity == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k14", "可用资金").ToString();
                item.Tag = ("ExcessEquity");
                item.Click += Item_Click;

                #endregion === 可用资金 ===
                #region === 动态权益 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_TotalEquity == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k15", "动态权益").ToString();
                item.Tag = ("TotalEquity");
                item.Click += Item_Click;

                #endregion === 动态权益 ===
                #region === 风险度1(%) ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_Risk == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k16", "风险度1(%)").ToString();
                item.Tag = ("Risk");
                item.Click += Item_Click;

                #endregion === 风险度1(%) ===
                #region === 市值权益 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_MarketPremium == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k17", "市值权益").ToString();
                item.Tag = ("MarketPremium");
                item.Click += Item_Click;

                #endregion === 市值权益 ===
                #region === 期权平仓盈亏 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_GrossOptionPL == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k18", "期权平仓盈亏").ToString();
                item.Tag = ("GrossOptionPL");
                item.Click += Item_Click;

                #endregion === 期权平仓盈亏 ===
                #region === 期权市值 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_OptionPremiumCoin == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k19", "期权市值").ToString();
                item.Tag = ("OptionPremiumCoin");
                item.Click += Item_Click;

                #endregion === 期权市值 ===
                #region === 冻结资金 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_FrozenCash == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k20", "冻结资金").ToString();
                item.Tag = ("FrozenCash");
                item.Click += Item_Click;

                #endregion === 冻结资金 ===
                #region === 估算当日盈亏 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_PnL == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k24", "估算当日盈亏").ToString();
                item.Tag = ("PnL");
                item.Click += Item_Click;

                #endregion === 估算当日盈亏 ===
                #region === 估算日内盈亏 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_TdBSPnL == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k25", "估算日内盈亏").ToString();
                item.Tag = ("TdBSPnL");
                item.Click += Item_Click;

                #endregion === 估算日内盈亏 ===
                #region === 币别 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_CurrencyToClient == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k23", "币别").ToString();
                item.Tag = ("CurrencyToClient");
                item.Click += Item_Click;

                #endregion === 币别 ===
                #region === 期权理论市值 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_TheoMktVal == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k26", "期权理论市值").ToString();
                item.Tag = ("TheoMktVal");
                item.Click += Item_Click;

                #endregion === 期权理论市值 ===
                #region === 理论市值权益 ===

                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.IsCheckable = true;
                item.StaysOpenOnClick = true;
                if (setting_TheoMktValEquity == "1")
                {
                    item.IsChecked = true;
                }

                item.Header = I4Framework.Func.GetResource("RealtimeFund.Title.k27", "理论市值权益").ToString();
                item.Tag = ("TheoMktValEquity");
                item.Click += Item_Click;
                #endregion === 理论市值权益 ===

                // The column items go in first, then a separator, then CopyRTD. CopyRTD is added
                // to list_menuItem after the loop, so it is listed there but placed in the menu
                // separately. It is not checkable.
                var contexMenu = new ContextMenu();
                myDataGrid.ContextMenu = contexMenu;
                foreach (var mitem in list_menuItem)
                {
                    contexMenu.Items.Add(mitem);
                }
                contexMenu.Items.Add(new Separator());
                item = new MenuItem();
                item.FontSize = 13;
                list_menuItem.Add(item);
                item.Header = I4Framework.Func.GetResource("RealtimeFund.ContextMenu.CopyRTD", "复制 RTD 标签").ToString();
                item.Tag = "CopyRTD";
                item.Click += Item_Click;
                contexMenu.Items.Add(item);
            }
            #endregion === 右鍵功能顯示相關 一般 ===
            #region === 右鍵功能顯示相關 自動更新 ===
            // The auto-refresh menu is offered only when the global ShowSetting_MarginAutoRefresh
            // value is "1", which is also its default when the value is missing.
            if (I4Framework.Func.GetAppGlobalPermanentData("ShowSetting_MarginAutoRefresh", "1", false) == "1")
            {
                if (list_menuItem2.Count == 0)
                {
                    // The starting values are 0, meaning disabled, and the list "3000,5000,10000"
                    // in milliseconds. The default app-manager file can replace both. The user
                    // app-manager file can replace only the interval, using the value already read
                    // as its fallback.
                    int def_time = 0;
                    string fundSettingString = def_time.ToString();
                    string def_list = "3000,5000,10000";
                    if (File.Exists(user_setting_default_file_appm))
                    {
                        fundSettingString = TCoreAPI.Util.ReadString(user_setting_section, "AutoRefreshTime", def_time.ToString(), user_setting_default_file_appm, "utf-8");
                        def_list = TCoreAPI.Util.ReadString(user_setting_section, "AutoRefreshTimeList", "3000,5000,10000", user_setting_default_file_appm, "utf-8");
                    }
                    if (File.Exists(user_setting_file_appm))
                    {
                        fundSettingString = TCoreAPI.Util.ReadString(user_setting_section, "AutoRefreshTime", fundSettingString, user_setting_file_appm, "utf-8");
                    }

                    // A value that does not parse as an integer, for example "abc", falls back to
                    // 0, which disables auto-refresh.
                    int autotimeTimer = def_time;
                    if (!int.TryParse(fundSettingString, out autotimeTimer))
                    {
                        autotimeTimer = def_time;
                    }
                    // Intervals from 1 to 499 ms are raised to 5000 and saved back to the user
                    // app-manager file. For example, 200 becomes 5000. Zero and negative values
                    // skip this branch.
                    if (autotimeTimer > 0 && autotimeTimer < 500)
                    {
                        autotimeTimer = 5000;
                        TCoreAPI.Util.WriteString(user_setting_section, "AutoRefreshTime", autotimeTimer.ToString(), user_setting_file_appm, "utf-8");
                    }
                    else if (TCoreAPI.Util.ReadString(user_setting_section, "EnableAutoRefresh", "0", user_setting_file_appm, "utf-8") == "1")
                    {
                        // Reached only when the interval was not in 1–499. If the user app-manager
                        // file has EnableAutoRefresh "1", the interval is forced to 5000 and
                        // saved, whatever it was, 0 included.
                        autotimeTimer = 5000;
                        TCoreAPI.Util.WriteString(user_setting_section, "AutoRefreshTime", autotimeTimer.ToString(), user_setting_file_appm, "utf-8");
                    }
                    // After EnableAutoRefresh has been checked above, it is written with a null
                    // value each time this block runs.
                    TCoreAPI.Util.WriteString(user_setting_section, "EnableAutoRefresh", null, user_setting_file_appm, "utf-8");

                    // The view model receives the interval in milliseconds, and 0 means
                    // auto-refresh is off.
                    this.viewModel.AutoRefreshTime = autotimeTimer;

                    // The header shows the interval in seconds as a decimal. For example, 5000 /
                    // 1000 gives "5" and 1500 gives "1.5". The result is substituted for the
                    // placeholder in the template.
                    this.item_autoRefresh = new MenuItem();
                    list_menuItem2.Add(item_autoRefresh);
                    if (autotimeTimer == 0)
                    {
                        item_autoRefresh.Header = I4Framework.Func.GetResource("RealtimeFund.AutoRefresh", String1).ToString().Replace(String2, I4Framework.Func.GetResource("RealtimeFund.Disable", "不启用").ToString());
                    }
                    else
                    {
                        item_autoRefresh.Header = I4Framework.Func.GetResource("RealtimeFund.AutoRefresh", String1).ToString().Replace(String2, (((decimal)autotimeTimer) / 1000).ToString() + " " + I4Framework.Func.GetResource("RealtimeFund.Second", "秒").ToString());
                    }
                    // The entries are not trimmed. Under the default TryParse rules a value like "
                    // 5000" still parses for its header, but its Tag string never equals "5000",
                    // so it is never shown as checked.
                    List<string> autotimeSetting = def_list.Split(',').ToList();

                    // The "disabled" item carries Tag "0", which both the open-time check and the
                    // click handler treat as interval 0.
                    MenuItem menuItem9 = new MenuItem();
                    menuItem9.StaysOpenOnClick = true;
                    menuItem9.IsCheckable = true;
                    menuItem9.Tag = "0";
                    menuItem9.Header = I4Framework.Func.GetResource("RealtimeFund.Disable", "不启用").ToString();
                    if (autotimeTimer == 0)
                    {
                        menuItem9.IsChecked = true;
                    }
                    item_autoRefresh.Items.Add(menuItem9);
                    menuItem9.Click += Item_second_Click;

                    // Each entry's raw string becomes its Tag, and the parsed value only builds
                    // the header. An entry that does not parse shows "0 秒", and clicking it sets
                    // the interval to 0. An entry is pre-checked when its text equals the current
                    // interval, for example "10000" against 10000.
                    foreach (var time in autotimeSetting)
                    {
                        MenuItem autoItem = new MenuItem();
                        autoItem.StaysOpenOnClick = true;
                        autoItem.IsCheckable = true;
                        autoItem.Tag = time;
                        int t = 0;
                        int.TryParse(time, out t);
                        autoItem.Header = (((decimal)t) / 1000).ToString() + " " + I4Framework.Func.GetResource("RealtimeFund.Second", "秒").ToString();

                        if (time == autotimeTimer.ToString())
                        {
                            autoItem.IsChecked = true;
                        }

                        item_autoRefresh.Items.Add(autoItem);
                        autoItem.Click += Item_second_Click;
                    }
                }
                // Without a window set, nothing is handed over and no Opened handler is attached.
                // The menu list is still kept for a later load. With a window set, the list is
                // handed over again on every load.
                if (m_objMDIWindow != null)
                {
                    m_objMDIWindow.SetSettingItem(list_menuItem2);

                    // Queued at ContextIdle so that it runs after the window has placed the item
                    // into its menu. The handler is removed before it is added, so repeated loads
                    // leave exactly one Opened handler on that ContextMenu.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                    {
                        if (this.item_autoRefresh.Parent != null)
                        {
                            var ContextMenu = this.item_autoRefresh.Parent as ContextMenu;
                            if (ContextMenu != null)
                            {
                                ContextMenu.Opened -= ContextMenu_Opened;
                                ContextMenu.Opened += ContextMenu_Opened;
                            }
                        }
                    });
                }
            }
            #endregion === 右鍵功能顯示相關 自動更新 ===
            #endregion === 右鍵功能顯示相關 ===
        }

        /// <summary>
        /// Each time the menu opens, the interval is re-read from the app-manager files, default
        /// first and then user, so the ticks match what is saved. The 1–499 correction is not
        /// applied here. An item whose Tag equals the value is checked and its header copied into
        /// the parent. If no item matches, all items end up unchecked and the parent header is left
        /// as it was.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            int def_time = 0;
            string fundSettingString = def_time.ToString();
            if (File.Exists(user_setting_default_file_appm))
            {
                fundSettingString = TCoreAPI.Util.ReadString(user_setting_section, "AutoRefreshTime", def_time.ToString(), user_setting_default_file_appm, "utf-8");
            }
            if (File.Exists(user_setting_file_appm))
            {
                fundSettingString = TCoreAPI.Util.ReadString(user_setting_section, "AutoRefreshTime", fundSettingString, user_setting_file_appm, "utf-8");
            }

            int autotimeTimer = def_time;
            if (!int.TryParse(fundSettingString, out autotimeTimer))
            {
                autotimeTimer = def_time;
            }

            foreach (MenuItem item in item_autoRefresh.Items)
            {

                if (item.Tag != null && item.Tag.ToString() == autotimeTimer.ToString())
                {
                    item.IsChecked = true;
                    item_autoRefresh.Header = I4Framework.Func.GetResource("RealtimeFund.AutoRefresh", String1).ToString().Replace(String2, item.Header.ToString());
                }
                else
                {
                    item.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// The parent auto-refresh item, created in SetSettingItem. ContextMenu_Opened and
        /// Item_second_Click both expect it to exist.
        /// </summary>
        MenuItem item_autoRefresh;
        /// <summary>
        /// A checkable MenuItem flips IsChecked before Click is raised. Clicking the item that is
        /// already selected unchecks it, so this code re-checks it and saves nothing. Clicking
        /// another item arrives already checked: the header is updated, every sibling is unchecked,
        /// and the new interval goes to the view model and the user app-manager file.
        /// </summary>
        private void Item_second_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                if (!item.IsChecked)
                {
                    item.IsChecked = true;
                }
                else
                {
                    item_autoRefresh.Header = I4Framework.Func.GetResource("RealtimeFund.AutoRefresh", String1).ToString().Replace(String2, item.Header.ToString());
                    foreach (MenuItem menuItem9 in item_autoRefresh.Items)
                    {
                        if (menuItem9 != item)
                        {
                            menuItem9.IsChecked = false;
                        }
                    }

                    // A Tag that does not parse leaves t at 0, which disables auto-refresh and is
                    // saved as "0".
                    int t = 0;
                    int.TryParse(item.Tag.ToString(), out t);
                    this.viewModel.AutoRefreshTime = t;
                    TCoreAPI.Util.WriteString(user_setting_section, "AutoRefreshTime", t.ToString(), user_setting_file_appm, "utf-8");
                }
            }
        }

        /// <summary>
        /// IsChecked already holds the new state when Click runs. The state is saved first under
        /// the Tag key as "1" or "0", and then the matching setting_ field and column visibility
        /// are updated. This runs for any tagged item, so clicking CopyRTD also writes CopyRTD=0 to
        /// the user file.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                SaveSetting(item.Tag.ToString(), item.IsChecked);
                string isckd = item.IsChecked ? "1" : "0";
                switch (item.Tag.ToString())
                {
                    case "AccountName":
                        this.setting_AccountName = isckd;
                        if (item.IsChecked)
                        {
                            this.AccountName.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.AccountName.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "Mode":
                        this.setting_Mode = isckd;
                        if (item.IsChecked)
                        {
                            this.Mode.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.Mode.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "EndingBalance":
                        this.setting_EndingBalance = isckd;
                        if (item.IsChecked)
                        {
                            this.EndingBalance.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.EndingBalance.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "GrossPL":
                        this.setting_GrossPL = isckd;
                        if (item.IsChecked)
                        {
                            this.GrossPL.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.GrossPL.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "FloatProfitByTrade":
                        this.setting_FloatProfitByTrade = isckd;
                        if (item.IsChecked)
                        {
                            this.FloatProfitByTrade.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.FloatProfitByTrade.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "FloatProfitByDate":
                        this.setting_FloatProfitByDate = isckd;
                        if (item.IsChecked)
                        {
                            this.FloatProfitByDate.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.FloatProfitByDate.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "Commissions":
                        this.setting_Commissions = isckd;
                        if (item.IsChecked)
                        {
                            this.Commissions.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.Commissions.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "EstCommission":
                        this.setting_EstCommission = isckd;
                        if (item.IsChecked)
                        {
                            this.EstCommission.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.EstCommission.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "FrozenCommission":
                        this.setting_FrozenCommission = isckd;
                        if (item.IsChecked)
                        {
                            this.FrozenCommission.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.FrozenCommission.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "OptionPremium":
                        this.setting_OptionPremium = isckd;
                        if (item.IsChecked)
                        {
                            this.OptionPremium.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.OptionPremium.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "CurrMargin":
                        this.setting_CurrMargin = isckd;
                        if (item.IsChecked)
                        {
                            this.CurrMargin.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.CurrMargin.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "FrozenMargin":
                        this.setting_FrozenMargin = isckd;
                        if (item.IsChecked)
                        {
                            this.FrozenMargin.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.FrozenMargin.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "ExcessEquity":
                        this.setting_ExcessEquity = isckd;
                        if (item.IsChecked)
                        {
                            this.ExcessEquity.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.ExcessEquity.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "TotalEquity":
                        this.setting_TotalEquity = isckd;
                        if (item.IsChecked)
                        {
                            this.TotalEquity.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.TotalEquity.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "Risk":
                        this.setting_Risk = isckd;
                        if (item.IsChecked)
                        {
                            this.Risk.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.Risk.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "MarketPremium":
                        this.setting_MarketPremium = isckd;
                        if (item.IsChecked)
                        {
                            this.MarketPremium.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.MarketPremium.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "GrossOptionPL":
                        this.setting_GrossOptionPL = isckd;
                        if (item.IsChecked)
                        {
                            this.GrossOptionPL.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.GrossOptionPL.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "OptionPremiumCoin":
                        this.setting_OptionPremiumCoin = isckd;
                        if (item.IsChecked)
                        {
                            this.OptionPremiumCoin.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.OptionPremiumCoin.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "FrozenCash":
                        this.setting_FrozenCash = isckd;
                        if (item.IsChecked)
                        {
                            this.FrozenCash.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.FrozenCash.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "PnL":
                        this.setting_PnL = isckd;
                        if (item.IsChecked)
                        {
                            this.PnL.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.PnL.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "TdBSPnL":
                        this.setting_TdBSPnL = isckd;
                        if (item.IsChecked)
                        {
                            this.TdBSPnL.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.TdBSPnL.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "CurrencyToClient":
                        this.setting_CurrencyToClient = isckd;
                        if (item.IsChecked)
                        {
                            this.CurrencyToClient.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.CurrencyToClient.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "TheoMktVal":
                        this.setting_TheoMktVal = isckd;
                        if (item.IsChecked)
                        {
                            this.TheoMktVal.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.TheoMktVal.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "TheoMktValEquity":
                        this.setting_TheoMktValEquity = isckd;
                        if (item.IsChecked)
                        {
                            this.TheoMktValEquity.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            this.TheoMktValEquity.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    // Acts only when an account is selected. The selected currency is passed along
                    // with it.
                    case "CopyRTD":
                        if (this.viewModel.SelectTradingAccount != null)
                        {
                            this.rtdService.SetMarginRTDToClipboard(this.viewModel.SelectTradingAccount, this.viewModel.SelectCurrencyToClient);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes only to the user INI file. The next constructor run reads the value back from
        /// there ahead of the default file.
        /// </summary>
        private void SaveSetting(string key, bool value)
        {
            TCoreAPI.Util.WriteString(user_setting_section, key, value ? "1" : "0", user_setting_file, "utf-8");
        }

        /// <summary>
        /// With no selection, or an item without a Tag, it clears the displayed data and resets
        /// Tag, as the account handler does. When the list holds exactly one currency it returns
        /// without refetching. Otherwise it clears the data, makes sure service events are attached
        /// and fetches again for the new currency.
        /// </summary>
        private void cbCurrencyToClient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cbCurrencyToClient.SelectedItem == null || (cbCurrencyToClient.SelectedItem as ComboBoxItem).Tag == null)
                {
                    this.viewModel.ClearShowRealtimeFundData();
                    this.Tag = (I4Framework.Func.GetResource("RealtimeFund.Title.k00", "Column Setting")).ToString();
                    //  紀錄Log
                    WriteLog(this, "cbCurrencyToClient_SelectionChanged: null");
                    return;
                }

                if (this.cbCurrencyToClient.Items.Count == 1)
                {
                    return;
                }

                this.viewModel.ClearShowRealtimeFundData();
                if (!viewModel.IsSetServiceEvents)
                {
                    this.viewModel.SetServiceEvents();
                }
                this.viewModel.GetRealtimeFundData();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
