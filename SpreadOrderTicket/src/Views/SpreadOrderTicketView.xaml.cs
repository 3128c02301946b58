/*
 * Drives a spread order ticket widget: it fills its labels from resources, loads a spread
 * definition (legs, per-leg quantities and accounts, decimal digits, formula) from an ini section
 * named by a GUID, builds one SymbolItemView row per leg, and sends buy and sell clicks to the
 * view model. Settings round-trip as JSON through GetSettingString and SetSettingString, and the
 * per-leg accounts restored there sit in m_BrokerAccountA to m_BrokerAccountE until LoadSpread's
 * queued row building applies them. Row building, the all-legs account list and the post-load
 * event are all queued on the dispatcher, so they run in priority and queue order after the
 * calling method returns. Two "all legs" combo boxes, one for account and one for position effect,
 * mirror the rows' choices and push a new choice back into every row; their handlers are detached
 * while the code sets them, so a programmatic selection does not rewrite the rows.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using Puzzle;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Ioc;
using Prism.Events;
using SpreadOrderTicket.ViewModels;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System;
using System.Windows.Threading;
using TCoreAPI;
using Puzzle.Predefine.Enum;
using System.Globalization;


namespace SpreadOrderTicket.Views
{
    /// <summary>
    /// SpreadOrderTicketView.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadOrderTicketView : SimpleSymbolWidget
    {
        /// <summary>
        /// Logger and symbol lookup come from static members of the module and are shared by every
        /// ticket instance.
        /// </summary>
        private static readonly ICommonLogs commonLogs = SpreadOrderTicket.SpreadOrderTicketModule.CommonLogs;
        private static readonly ISymbolInfoService symbolInfoService = SpreadOrderTicket.SpreadOrderTicketModule.SymbolInfoService;
        /// <summary>
        /// Section and file for the per-user ini that stores the order-confirm menu choice; every
        /// instance reads and writes the same key.
        /// </summary>
        public static string user_setting_section = "SpreadOrderTicket";
        public static string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
        public static string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        private static System.Windows.Media.SolidColorBrush brush_555555 = new System.Windows.Media.BrushConverter().ConvertFromString("#555555") as System.Windows.Media.SolidColorBrush;
        /// <summary>
        /// Taken from DataContext in the constructor; every method here assumes it is set.
        /// </summary>
        public SpreadOrderTicketViewModel viewModel;
        private bool isDisposed;
        /// <summary>
        /// Per-leg account strings restored by SetSettingString; LoadSpread uses a non-empty one
        /// instead of the ini account for the row with the matching ID, and a new spread from the
        /// event platform clears all five.
        /// </summary>
        private string m_BrokerAccountA = "";
        private string m_BrokerAccountB = "";
        private string m_BrokerAccountC = "";
        private string m_BrokerAccountD = "";
        private string m_BrokerAccountE = "";

        /// <summary>
        /// Items handed to the host window's settings menu; SetSettingItem fills it only while it
        /// is empty.
        /// </summary>
        System.Collections.Generic.List<System.Object> list_menuItem = new System.Collections.Generic.List<System.Object>();
        /// <summary>
        /// Checkable menu item whose state mirrors the SpreadShowOrderConfirmWindow key ("1"
        /// checked, anything else unchecked) in the user setting file.
        /// </summary>
        public MenuItem item_showOrderConfirm = new MenuItem();

        private MenuItem item_ReplaceChangePriceToNewOrder = new MenuItem();

        /// <summary>
        /// Last broker IDs and accounts per leg collected by GetSpreadAccount; a leg with no row or
        /// no TradingAccount ends up as an empty string.
        /// </summary>
        string BrokerIDA = "";
        string BrokerIDB = "";
        string BrokerIDC = "";
        string BrokerIDD = "";
        string BrokerIDE = "";
        string AccountA = "";
        string AccountB = "";
        string AccountC = "";
        string AccountD = "";
        string AccountE = "";
        public SpreadOrderTicketView()
        {
            // InitializeComponent must run first so DataContext is available; if it is not a
            // SpreadOrderTicketViewModel, the cast yields null and the next line throws.
            InitializeComponent();

            this.viewModel = this.DataContext as SpreadOrderTicketViewModel;
            // The view model gets a back-reference to this view before SetService runs.
            this.viewModel.view = this;
            this.viewModel.SetService();
            //  訂閱的訊息
            Func.RegisterMessage(this, "SpreadOrderTicket_ChangeSpreadShowOrderConfirmWindow", false);

            // Each label is fetched by resource key, with a literal supplied as the second
            // argument of GetResource.
            text_TrendChart.Text = Func.GetResource("SpreadOrderTicket.TrendChart", "实时走势图").ToString();
            text_OrderSetting.Text = Func.GetResource("SpreadOrderTicket.OrderSetting", "下单设定").ToString();
            text_SpreadName.Text = Func.GetResource("SpreadOrderTicket.SpreadName", "价差名称").ToString();
            text_Formula.Text = Func.GetResource("SpreadOrderTicket.Formula", "价差公式").ToString();
            text_OrderSpread.Text = Func.GetResource("SpreadOrderTicket.OrderSpread", "下单价差").ToString();
            text_StopProfitSpread.Text = Func.GetResource("SpreadOrderTicket.StopProfitSpread", "止盈价差").ToString();
            text_Copy.Text = Func.GetResource("SpreadOrderTicket.Copy", "下单份数").ToString();
            text_StopLossSpread.Text = Func.GetResource("SpreadOrderTicket.StopLossSpread", "止损价差").ToString();
            text_Multiple.Text = Func.GetResource("SpreadOrderTicket.Multiple", "下单倍数").ToString();
            text_Chase.Text = Func.GetResource("SpreadOrderTicket.Chase", "追单次数").ToString();
            text_OpenClose.Text = Func.GetResource("SpreadOrderTicket.OpenClose", "开平").ToString();
            // Text for three of the items in the all-legs position effect combo box.
            comboBoxItem_spread_auto.Content = Func.GetResource("SpreadOrderTicket.Auto", "自动 (优先平今)").ToString();
            comboBoxItem_spread_closeYesterdayThenOpen.Content = Func.GetResource("SpreadOrderTicket.CloseYesterdayThenOpen", "优先平昨再开今").ToString();
            comboBoxItem_spread_userDefine.Content = Func.GetResource("SpreadOrderTicket.UserDefine", "自定义").ToString();
            checkBox_Slice.Content = Func.GetResource("SpreadOrderTicket.Slice", "拆单").ToString();
            text_MaxQty.Text = Func.GetResource("SpreadOrderTicket.MaxQty", "逐笔最大委托数量").ToString();
            checkBox_StartTime.Content = Func.GetResource("SpreadOrderTicket.StartTime", "开始时间").ToString();
            checkBox_EndTime.Content = Func.GetResource("SpreadOrderTicket.EndTime", "结束时间").ToString();
            text_Contract.Text = Func.GetResource("SpreadOrderTicket.Contract", "下单合约").ToString();
            // The buy and sell captions appear twice because there are two symbol panels, which
            // LoadSpread fills with the same leg lists in mirrored order.
            text_buy1.Text = Func.GetResource("SpreadOrderTicket.Buy", "买:").ToString();
            text_sell1.Text = Func.GetResource("SpreadOrderTicket.Sell", "卖:").ToString();
            text_buy2.Text = Func.GetResource("SpreadOrderTicket.Buy", "买:").ToString();
            text_sell2.Text = Func.GetResource("SpreadOrderTicket.Sell", "卖:").ToString();
            btn_buy.Content = Func.GetResource("SpreadOrderTicket.Bid", "看多").ToString();
            btn_sell.Content = Func.GetResource("SpreadOrderTicket.Ask", "看空").ToString();
        }

        /// <summary>
        /// 取得設定字串
        /// </summary>
        /// <returns></returns>
        public override string GetSettingString()
        {
            // Stays empty when no spread is loaded or when building the JSON throws.
            string sReturn = "";
            try
            {
                JObject jo = new JObject();
                // Nothing is saved until a spread GUID exists, so a blank ticket persists as an
                // empty string.
                if (!string.IsNullOrEmpty(this.viewModel.SpreadGuid))
                {
                    jo["SpreadGuid"] = this.viewModel.SpreadGuid;

                    // Flags are stored as the strings "1" and "0", the form SetSettingString
                    // compares against.
                    jo["EnableStartTime"] = this.viewModel.EnableStartTime ? "1" : "0";
                    jo["EnableEndTime"] = this.viewModel.EnableEndTime ? "1" : "0";
                    // Only the 24-hour time of day is kept; the date part is dropped, so a start
                    // at 09:05 is saved as "09:05".
                    jo["StartTime"] = this.viewModel.StartTime.ToString("HH:mm");
                    jo["EndTime"] = this.viewModel.EndTime.ToString("HH:mm");

                    // One BrokerAccount key per row, chosen by the row ID letter A to E; legs
                    // without a row write no key.
                    foreach (var item in this.stackPanel_spreadSymbol.Children)
                    {
                        SymbolItemView control = item as SymbolItemView;
                        if (control != null)
                        {
                            string account = control.viewModel.BrokerAcc;
                            if (control.viewModel.ID == "A")
                            {
                                jo["BrokerAccountA"] = account;
                            }
                            else if (control.viewModel.ID == "B")
                            {
                                jo["BrokerAccountB"] = account;
                            }
                            else if (control.viewModel.ID == "C")
                            {
                                jo["BrokerAccountC"] = account;
                            }
                            else if (control.viewModel.ID == "D")
                            {
                                jo["BrokerAccountD"] = account;
                            }
                            else if (control.viewModel.ID == "E")
                            {
                                jo["BrokerAccountE"] = account;
                            }
                        }
                    }

                    // Compact single-line JSON, for example
                    // {"SpreadGuid":"…","EnableStartTime":"1","StartTime":"09:05",…,"BrokerAccountA":"…"}.
                    sReturn = jo.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return sReturn;
        }

        /// <summary>
        ///  設定設定值字串
        /// </summary>
        /// <param name="setting"></param>
        public override void SetSettingString(string setting)
        {
            try
            {
                // An empty or null setting leaves the ticket unchanged.
                if (string.IsNullOrEmpty(setting))
                {
                    return;
                }

                // A JSON array or other non-object makes jo null; the first indexer access then
                // throws, and the catch below logs it.
                JObject jo = JsonConvert.DeserializeObject(setting) as JObject;
                if (jo["SpreadGuid"] != null)
                {
                    string SpreadGuid = jo["SpreadGuid"].ToString();
                    // LoadSpread queues the row building on the dispatcher, so when this runs on
                    // the UI thread the accounts read further down are already stored in the
                    // fields when the rows are built.
                    this.LoadSpread(SpreadGuid);
                    // ContextIdle is lower priority than the Normal callbacks LoadSpread queues,
                    // so this announcement of the restored spread on the widget's channel runs
                    // after the rows exist.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                        () =>
                        {
                            try
                            {
                                SpreadApplyEventPlatformArgs agr = new SpreadApplyEventPlatformArgs(this, this.channel)
                                {
                                    SpreadGuid = SpreadGuid
                                };
                                if (this.eventPlatform != null)
                                {
                                    this.eventPlatform.Publish(agr);
                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }));
                }

                if (jo["EnableStartTime"] != null)
                {
                    string EnableStartTime = jo["EnableStartTime"].ToString();
                    // Any value other than "1" turns the option off.
                    this.viewModel.EnableStartTime = (EnableStartTime == "1") ? true : false;
                }

                if (jo["EnableEndTime"] != null)
                {
                    string EnableEndTime = jo["EnableEndTime"].ToString();
                    this.viewModel.EnableEndTime = (EnableEndTime == "1") ? true : false;
                }

                // Shared output variable for both time parses.
                DateTime dt;
                if (jo["StartTime"] != null)
                {
                    // The text must match "HH:mm" exactly; with no date in the text the current
                    // date is used, and text that does not parse leaves the existing time
                    // untouched.
                    if (DateTime.TryParseExact(jo["StartTime"].ToString(), "HH:mm",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        this.viewModel.StartTime = dt;
                    }
                }

                if (jo["EndTime"] != null)
                {
                    if (DateTime.TryParseExact(jo["EndTime"].ToString(), "HH:mm",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        this.viewModel.EndTime = dt;
                    }
                }

                // Accounts are only stored here; LoadSpread's queued row building applies them to
                // the matching leg.
                if (jo["BrokerAccountA"] != null)
                {
                    m_BrokerAccountA = jo["BrokerAccountA"].ToString();
                }

                if (jo["BrokerAccountB"] != null)
                {
                    m_BrokerAccountB = jo["BrokerAccountB"].ToString();
                }

                if (jo["BrokerAccountC"] != null)
                {
                    m_BrokerAccountC = jo["BrokerAccountC"].ToString();
                }

                if (jo["BrokerAccountD"] != null)
                {
                    m_BrokerAccountD = jo["BrokerAccountD"].ToString();
                }

                if (jo["BrokerAccountE"] != null)
                {
                    m_BrokerAccountE = jo["BrokerAccountE"].ToString();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {

        }

        /// <summary>
        /// The base handler runs first; only then is this widget's spread-setting message handled.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                base.OnEventPlatformMessage(obj);
                EventPlatformArgs agr = obj as EventPlatformArgs;
                if (agr != null)
                {
                    // Reacts only to spread-setting messages addressed to this widget's channel.
                    if ((agr.Guid == this.channel) &&
                    (agr.EventPlatformChannel == EventPlatformChannelEnum.OTAI_EVENTPLATFORMS_SPREADSYMBOL_SETTING))
                    {
                        // The payload must be a string; any other Args type is ignored.
                        string s = agr.Args as string;
                        if (s != null)
                        {
                            commonLogs.Debug(this, "[OnEventPlatformMessage] ............5-1 " + s);
                            // An empty payload means reload the current spread and keep the
                            // restored per-leg accounts.
                            if (string.IsNullOrEmpty(s))
                            {
                                if (!string.IsNullOrEmpty(this.viewModel.SpreadGuid))
                                {
                                    this.LoadSpread(this.viewModel.SpreadGuid);
                                }
                                return;
                            }
                            // A new spread GUID discards the saved per-leg accounts, so the new
                            // rows take their accounts from the ini file.
                            m_BrokerAccountA = "";
                            m_BrokerAccountB = "";
                            m_BrokerAccountC = "";
                            m_BrokerAccountD = "";
                            m_BrokerAccountE = "";
                            this.LoadSpread(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            // Side code 1 for the long button and 2 for the short button; NewOrder decides what
            // each code does.
            viewModel.NewOrder(1);
        }

        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            viewModel.NewOrder(2);
        }

        /// <summary>
        /// 讀取價差組合
        /// </summary>
        /// <param name="guid"></param>
        private void LoadSpread(string guid)
        {
            try
            {
                // The GUID is stored first because it names the ini section for every read below
                // and is what GetSettingString saves.
                viewModel.SpreadGuid = guid;
                // The spread definitions live in OrderSpread.ini beside the entry executable, one
                // section per spread GUID.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                string configfile = fileInfo.Directory.FullName + @"\OrderSpread.ini";
                string ss = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "Symbol", "", configfile, "utf-8", 1024);
                string sss = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "DisplayFormula", "", configfile, "utf-8", 1024);
                string formula = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "Formula", "", configfile, "utf-8", 1024);
                string Account = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "Account", "", configfile, "utf-8", 1024);
                string Qty = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "Qty", "", configfile, "utf-8", 1024);
                string Digit = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "Digit", "", configfile, "utf-8", 1024);
                // With no Symbol list, only SpreadGuid changes; rows, formula and tick size keep
                // their previous values.
                if (!string.IsNullOrEmpty(ss))
                {
                    // The old digit count is kept so the quote can be reformatted below when the
                    // precision changes.
                    int spread_tick_size_digit_Original = viewModel.spread_tick_size_digit;
                    // Symbols are comma separated; the first five fill SymbolA to SymbolE in
                    // order.
                    string[] s = ss.Split(',');
                    if (s.Length >= 1)
                    {
                        viewModel.SymbolA = s[0];
                    }
                    if (s.Length >= 2)
                    {
                        viewModel.SymbolB = s[1];
                    }
                    if (s.Length >= 3)
                    {
                        viewModel.SymbolC = s[2];
                    }
                    if (s.Length >= 4)
                    {
                        viewModel.SymbolD = s[3];
                    }
                    if (s.Length >= 5)
                    {
                        viewModel.SymbolE = s[4];
                    }
                    // Account (when non-empty) and Qty must list one entry per symbol in the same
                    // order, because the row loop indexes them by leg position.
                    string[] account_s = Account.Split(',');
                    string[] qty_s = Qty.Split(',');
                    {
                        int value;
                        // Digit is the number of decimal places of the spread price; a missing or
                        // non-numeric value becomes -1.
                        if (int.TryParse(Digit, out value))
                        {
                            viewModel.spread_tick_size_digit = value;
                        }
                        else
                        {
                            viewModel.spread_tick_size_digit = -1;
                        }

                        // TickSize is 10 to the power of minus Digit for 0 to 9, for example Digit
                        // "2" gives 0.01; -1 or any value above 9 leaves TickSize as it was.
                        switch (viewModel.spread_tick_size_digit)
                        {
                            case 0:
                                viewModel.TickSize = System.Decimal.One;
                                break;
                            case 1:
                                viewModel.TickSize = 0.1M;
                                break;
                            case 2:
                                viewModel.TickSize = 0.01M;
                                break;
                            case 3:
                                viewModel.TickSize = 0.001M;
                                break;
                            case 4:
                                viewModel.TickSize = 0.0001M;
                                break;
                            case 5:
                                viewModel.TickSize = 0.00001M;
                                break;
                            case 6:
                                viewModel.TickSize = 0.000001M;
                                break;
                            case 7:
                                viewModel.TickSize = 0.0000001M;
                                break;
                            case 8:
                                viewModel.TickSize = 0.00000001M;
                                break;
                            case 9:
                                viewModel.TickSize = 0.000000001M;
                                break;
                        }
                    }
                    // Display name and the spread's own quote symbol come from the same section.
                    viewModel.SpreadName = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "Name", "", configfile, "utf-8", 1024);
                    viewModel.SpreadSymbol = TCoreAPI.Util.ReadString(viewModel.SpreadGuid, "SpreadSymbol", "", configfile, "utf-8", 1024);

                    SpreadOrderTicket.SpreadOrderTicketModule.OrderService.GetTradingAccount();
                    // Rows are rebuilt in a Normal-priority dispatcher callback;
                    // SetAccountForAllSpread, called later in this method, queues at the same
                    // priority, so it runs after these rows exist.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        () =>
                        {
                            // The widget's Tag carries the spread name.
                            this.Tag = viewModel.SpreadName;
                            // All old rows are cleared and the all-legs account box stays hidden
                            // unless at least one leg is added.
                            this.stackPanel_spreadSymbol.Children.Clear();
                            comboBox_allSpreadAccount.Visibility = Visibility.Collapsed;
                            text_buy_symbols1.Text = "";
                            text_sell_symbols1.Text = "";
                            text_sell_symbols2.Text = "";
                            text_buy_symbols2.Text = "";
                            List<string> buy_list_s = new List<string>();
                            List<string> sell_list_s = new List<string>();
                            // A leg with a positive quantity goes to the buy list; zero, negative
                            // or unparsable quantities go to the sell list. With Symbol "X,Y" and
                            // Qty "1,-1", X is bought and Y sold.
                            for (int i = 0; i < s.Length; i++)
                            {
                                string symbol = s[i];
                                String account = "";
                                if (!string.IsNullOrEmpty(Account))
                                {
                                    account = account_s[i];
                                }

                                int qty = 0;
                                int.TryParse(qty_s[i], out qty);
                                if (qty > 0)
                                {
                                    buy_list_s.Add(symbol);
                                }
                                else
                                {
                                    sell_list_s.Add(symbol);
                                }

                                SymbolItemView item = new SymbolItemView(this);

                                // Row IDs follow leg position, A for the first leg through E for
                                // the fifth; settings and account lookups key on these letters.
                                switch (i)
                                {
                                    case 0:
                                        item.viewModel.ID = "A";
                                        break;
                                    case 1:
                                        item.viewModel.ID = "B";
                                        break;
                                    case 2:
                                        item.viewModel.ID = "C";
                                        break;
                                    case 3:
                                        item.viewModel.ID = "D";
                                        break;
                                    case 4:
                                        item.viewModel.ID = "E";
                                        break;
                                }

                                // A row gets an account only when the ini lists one for that leg;
                                // a saved non-empty account for the same ID replaces it, so a
                                // saved BrokerAccountB overrides the second ini entry.
                                if (!string.IsNullOrEmpty(account))
                                {
                                    if (item.viewModel.ID == "A" && !string.IsNullOrEmpty(m_BrokerAccountA))
                                    {
                                        item.viewModel.BrokerAcc = m_BrokerAccountA;
                                    }
                                    else if (item.viewModel.ID == "B" && !string.IsNullOrEmpty(m_BrokerAccountB))
                                    {
                                        item.viewModel.BrokerAcc = m_BrokerAccountB;
                                    }
                                    else if (item.viewModel.ID == "C" && !string.IsNullOrEmpty(m_BrokerAccountC))
                                    {
                                        item.viewModel.BrokerAcc = m_BrokerAccountC;
                                    }
                                    else if (item.viewModel.ID == "D" && !string.IsNullOrEmpty(m_BrokerAccountD))
                                    {
                                        item.viewModel.BrokerAcc = m_BrokerAccountD;
                                    }
                                    else if (item.viewModel.ID == "E" && !string.IsNullOrEmpty(m_BrokerAccountE))
                                    {
                                        item.viewModel.BrokerAcc = m_BrokerAccountE;
                                    }
                                    else
                                    {
                                        item.viewModel.BrokerAcc = account;
                                    }
                                }
                                // The symbol is assigned after the account, then the row is added
                                // in leg order.
                                item.viewModel.Symbol = symbol;
                                this.stackPanel_spreadSymbol.Children.Add(item);
                                comboBox_allSpreadAccount.Visibility = Visibility.Visible;
                            }

                            {
                                // Leg names are joined by newlines; a symbol the symbol info
                                // service does not know adds no name.
                                string buy_s = "";
                                string sell_s = "";
                                foreach (string ss2 in buy_list_s)
                                {
                                    if (buy_s.Length > 0)
                                    {
                                        buy_s += System.Environment.NewLine;
                                    }
                                    SymbolInfoBase symbolInfoBase = SpreadOrderTicketView.symbolInfoService.GetSymbolInfo(ss2);
                                    if (symbolInfoBase != null) buy_s += symbolInfoBase.SymbolName;
                                }

                                foreach (string ss2 in sell_list_s)
                                {
                                    if (sell_s.Length > 0)
                                    {
                                        sell_s += System.Environment.NewLine;
                                    }
                                    SymbolInfoBase symbolInfoBase = SpreadOrderTicketView.symbolInfoService.GetSymbolInfo(ss2);
                                    if (symbolInfoBase != null) sell_s += symbolInfoBase.SymbolName;
                                }

                                // The first panel shows the long side; the second mirrors it, so
                                // legs bought when going long are listed as sold when going short.
                                text_buy_symbols1.Text = buy_s;
                                text_sell_symbols1.Text = sell_s;
                                text_sell_symbols2.Text = buy_s;
                                text_buy_symbols2.Text = sell_s;
                            }
                        }));

                    // DisplayFormula takes precedence over Formula; with neither, the formula is
                    // empty.
                    viewModel.Formula = "";
                    if (!string.IsNullOrEmpty(sss))
                    {
                        viewModel.Formula = sss;
                    }
                    else if (!string.IsNullOrEmpty(formula))
                    {
                        viewModel.Formula = formula;
                    }

                    // Account syncing is deferred to the dispatcher so it works on the rows built
                    // above.
                    SetAccountForAllSpread();
                    SetPositionEffectForAllSpread();

                    // The last quote is reformatted only when both old and new digit counts are
                    // valid and differ, a spread symbol is set and a quote has arrived.
                    if (spread_tick_size_digit_Original != -1
                    && viewModel.spread_tick_size_digit != -1
                    && (spread_tick_size_digit_Original != viewModel.spread_tick_size_digit)
                    && (!string.IsNullOrEmpty(viewModel.SpreadSymbol))
                    && (viewModel.last_quoteData != null))
                    {
                        string bidString = viewModel.last_quoteData.BidString;
                        string askString = viewModel.last_quoteData.AskString;
                        decimal bid = 0;
                        decimal ask = 0;
                        // Unparsable prices become 0; with Digit 2, a bid of "12.347" becomes
                        // "12.35" and an unparsable one becomes "0.00".
                        decimal.TryParse(bidString, out bid);
                        decimal.TryParse(askString, out ask);
                        bidString = bid.ToString("F" + viewModel.spread_tick_size_digit.ToString());
                        askString = ask.ToString("F" + viewModel.spread_tick_size_digit.ToString());
                        viewModel.Bid = bidString;
                        viewModel.Ask = askString;

                        viewModel.TradingPrice = viewModel.last_quoteData.TradingPriceString;
                        decimal tradingPrice = 0;
                        decimal.TryParse(viewModel.TradingPrice, out tradingPrice);
                        viewModel.TradingPrice = tradingPrice.ToString("F" + viewModel.spread_tick_size_digit.ToString());

                        // SpreadPrice is parsed back from the formatted string, so it carries the
                        // new rounding.
                        decimal.TryParse(viewModel.TradingPrice, out tradingPrice);
                        viewModel.SpreadPrice = tradingPrice;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
    
        private void ApplySpread(string SpreadSymbol)
        {

        }

        /// <summary>
        /// 視窗Loaded時，載入設定值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at ContextIdle so it runs after loading work already queued; the current
            // GUID, empty if no spread is loaded, goes to the event platform and to the host
            // window.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                    () =>
                    {
                        try
                        {
                            SpreadApplyEventPlatformArgs agr = new SpreadApplyEventPlatformArgs(this, this.channel)
                            {
                                SpreadGuid = this.viewModel.SpreadGuid
                            };
                            if (this.eventPlatform != null)
                            {
                                this.eventPlatform.Publish(agr);
                            }

                            if (this.mdiWindow != null)
                            {
                                this.mdiWindow.SendMessage(agr);
                            }
                        }
                        catch (Exception ex)
                        {
                            commonLogs.Error(this, ex);
                        }
                    }));

            // The menu check comes from the user ini, and a missing key counts as "0".
            if (TCoreAPI.Util.ReadString(user_setting_section, "SpreadShowOrderConfirmWindow", "0", user_setting_file, "utf-8", 1024) == "1")
            {
                item_showOrderConfirm.IsChecked = true;
            }
            else
            {
                item_showOrderConfirm.IsChecked = false;
            }

            // Runs on every Loaded so the host window receives the menu items each time.
            SetSettingItem();
        }

        /// <summary>
        ///  設定SetSettingItem
        /// </summary>
        private void SetSettingItem()
        {
            // The empty-list check stops repeated Loaded events from adding the item or its Click
            // handler twice.
            if (list_menuItem.Count == 0)
            {
                list_menuItem.Add(item_showOrderConfirm);
                item_showOrderConfirm.IsCheckable = true;
                item_showOrderConfirm.StaysOpenOnClick = true;
                item_showOrderConfirm.Header = Func.GetResource("SpreadOrderTicket.ShowOrderConfirmWindow", "显示下单确认视窗").ToString();
                item_showOrderConfirm.Tag = "ShowOrderConfirmWindow";
                item_showOrderConfirm.Click += Item_Click;
            }

            if (this.mdiWindow != null)
            {
                this.mdiWindow.SetSettingItem2(list_menuItem);
            }
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // Only the confirm-window item is handled; because it is checkable, IsChecked already
            // holds the new state when Click fires.
            if ((item != null) && (item.Tag != null) && (item.Tag.ToString() == "ShowOrderConfirmWindow"))
            {
                if (item.IsChecked)
                {
                    TCoreAPI.Util.WriteString(user_setting_section, "SpreadShowOrderConfirmWindow", "1", user_setting_file, "utf-8");
                }
                else
                {
                    TCoreAPI.Util.WriteString(user_setting_section, "SpreadShowOrderConfirmWindow", "0", user_setting_file, "utf-8");
                }
                // The change is broadcast so other open tickets refresh their own menu item from
                // the ini file.
                Func.SendMessage(this, MessageType.Widget, null, "SpreadOrderTicket_ChangeSpreadShowOrderConfirmWindow");
            }
        }


        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A null Group throws here and the empty catch swallows it.
                if (Group.ToString() == "SpreadOrderTicket_ChangeSpreadShowOrderConfirmWindow")
                {
                    // The state is reread from the ini rather than from MsgData, which Item_Click
                    // sends as null.
                    if (TCoreAPI.Util.ReadString(user_setting_section, "SpreadShowOrderConfirmWindow", "0", user_setting_file, "utf-8", 1024) == "1")
                    {
                        item_showOrderConfirm.IsChecked = true;
                    }
                    else
                    {
                        item_showOrderConfirm.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 設定開平方式下拉選單值
        /// </summary>
        private void SetPositionEffectForAllSpread()
        {
            SetSelectedPositionEffectForAllSpread();
        }

        /// <summary>
        /// 設定選到的開平方式下拉選單值
        /// </summary>
        public void SetSelectedPositionEffectForAllSpread()
        {
            try
            {
                // The handler is detached so the programmatic selection below does not push a
                // value back into every row.
                comboBox_spread_positionEffect.SelectionChanged -= comboBox_allSpreadPositionEffect_SelectionChanged;
                bool diff = false; //  是否有不相同項目, false:相同, true:不相同
                string value_s = "";
                foreach (var item in this.stackPanel_spreadSymbol.Children)
                {
                    SymbolItemView control = item as SymbolItemView;
                    // Rows whose position effect index is negative are left out of the comparison.
                    if ((control != null) && (control.viewModel.PositionEffectIndex >= 0))
                    {
                        // Rows are compared by the Tag of their selected position effect item.
                        string value_ss = (control.comboBox_positionEffect.Items[control.viewModel.PositionEffectIndex] as ComboBoxItem).Tag.ToString();
                        if (value_s == "")
                        {
                            value_s = value_ss;
                        }
                        else
                        {
                            if (value_s != value_ss)
                            {
                                //  發現不相同項目
                                diff = true;
                                break;
                            }
                        }
                    }
                }

                if (diff)
                {
                    // Index 7 of the all-legs box is selected when the rows disagree.
                    comboBox_spread_positionEffect.SelectedIndex = 7;
                }
                else
                {
                    // When all rows agree, the item with the same Tag is selected; if no row had a
                    // selection, value_s is empty and only an item with an empty Tag could match.
                    foreach (ComboBoxItem item in comboBox_spread_positionEffect.Items)
                    {
                        if ((item.Tag != null) && (item.Tag.ToString() == value_s))
                        {
                            comboBox_spread_positionEffect.SelectedItem = item;
                            break;
                        }
                    }
                }

                comboBox_spread_positionEffect.SelectionChanged += comboBox_allSpreadPositionEffect_SelectionChanged;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 設定全部價差開平方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_allSpreadPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared selections and items without a Tag change nothing.
            if (comboBox_spread_positionEffect.SelectedItem == null)
            {
                return;
            }
            ComboBoxItem item = comboBox_spread_positionEffect.SelectedItem as ComboBoxItem;
            if (item.Tag == null)
            {
                return;
            }
            string value_s = item.Tag.ToString();
            // Each row selects its own item whose Tag matches; if several match, the last index
            // found wins.
            foreach (var child in this.stackPanel_spreadSymbol.Children)
            {
                SymbolItemView control = child as SymbolItemView;
                if (control != null)
                {
                    foreach (ComboBoxItem positionEffectItem in control.comboBox_positionEffect.Items)
                    {
                        if ((positionEffectItem.Tag != null) && (positionEffectItem.Tag.ToString() == value_s))
                        {
                            control.viewModel.PositionEffectIndex = control.comboBox_positionEffect.Items.IndexOf(positionEffectItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 設定全部價差帳號
        /// </summary>
        public void SetAccountForAllSpread()
        {
            // Deferred to the dispatcher so it runs on the UI thread after row building queued
            // earlier.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        // The handler is detached while the items are cleared and refilled so
                        // these changes do not reach the rows.
                        comboBox_allSpreadAccount.SelectionChanged -= comboBox_allSpreadAccount_SelectionChanged;
                        comboBox_allSpreadAccount.Items.Clear();
                        foreach (var arccountInfo in SpreadOrderTicket.SpreadOrderTicketModule.OrderService.GetTradingAccount())
                        {
                            // Group accounts are left out; each item's Tag keeps its
                            // TradingAccount for matching by broker and account ID.
                            if (arccountInfo.AccountGroupType != AccountGroupType.GROUP)
                            {
                                ComboBoxItem item = new ComboBoxItem();

                                item.Content = arccountInfo.DisplayName;
                                item.Tag = arccountInfo;
                                comboBox_allSpreadAccount.Items.Add(item);
                            }
                        }

                        // The multi-account item at index 0 is collapsed so the user cannot pick
                        // it, but it is selected when the legs use different accounts; its null
                        // Tag makes the selection handler return.
                        ComboBoxItem multiAccountItem = new ComboBoxItem();

                        multiAccountItem.Content = Func.GetResource("FlashOrderBox.MultiAccount", "多账戶").ToString();
                        multiAccountItem.Visibility = Visibility.Collapsed;
                        comboBox_allSpreadAccount.Items.Insert(0, multiAccountItem);

                        comboBox_allSpreadAccount.SelectionChanged += comboBox_allSpreadAccount_SelectionChanged;
                        // SetSelectedAccountForAllSpread detaches and reattaches the handler
                        // itself, so it ends up subscribed once.
                        SetSelectedAccountForAllSpread();
                    }));
        }

        /// <summary>
        /// 設定選到的價差帳號項目
        /// </summary>
        public void SetSelectedAccountForAllSpread()
        {
            try
            {
                // Detached so setting the selection here does not overwrite every row's account.
                comboBox_allSpreadAccount.SelectionChanged -= comboBox_allSpreadAccount_SelectionChanged;
                bool diff = false; //  是否有不相同項目, false:相同, true:不相同
                string value_s = "";
                foreach (var item in this.stackPanel_spreadSymbol.Children)
                {
                    SymbolItemView control = item as SymbolItemView;
                    if ((control != null) && (control.viewModel.TradingAccount != null))
                    {
                        // Accounts are compared as "BrokerId-AccountId", for example broker "B1"
                        // and account "1001" give "B1-1001".
                        string value_ss = control.viewModel.TradingAccount.BrokerId + "-" + control.viewModel.TradingAccount.AccountId;
                        if (value_s == "")
                        {
                            value_s = value_ss;
                        }
                        else
                        {
                            if (value_s != value_ss)
                            {
                                //  發現不相同項目
                                diff = true;
                                break;
                            }
                        }
                    }
                }

                // Rows with different accounts select the collapsed multi-account item at index 0.
                if (diff)
                {
                    //  發現不相同項目
                    comboBox_allSpreadAccount.SelectedIndex = 0;
                }
                else
                {
                    // With no row having an account, value_s is empty and never equals a key,
                    // which always contains "-", so the selection stays as it was.
                    foreach (ComboBoxItem item in comboBox_allSpreadAccount.Items)
                    {
                        if (item.Tag != null)
                        {
                            TradingAccount tradingAccount = item.Tag as TradingAccount;
                            if (tradingAccount != null)
                            {
                                if ((tradingAccount.BrokerId + "-" + tradingAccount.AccountId) == value_s)
                                {
                                    comboBox_allSpreadAccount.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }
                }

                comboBox_allSpreadAccount.SelectionChanged += comboBox_allSpreadAccount_SelectionChanged;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 設定全部價差
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_allSpreadAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_allSpreadAccount.SelectedItem == null)
            {
                return;
            }
            // The multi-account item has no Tag, so choosing it changes no row.
            ComboBoxItem item = comboBox_allSpreadAccount.SelectedItem as ComboBoxItem;
            if (item.Tag == null)
            {
                return;
            }
            TradingAccount tradingAccount = item.Tag as TradingAccount;
            string value_s = tradingAccount.BrokerId + "-" + tradingAccount.AccountId;
            foreach (var child in this.stackPanel_spreadSymbol.Children)
            {
                SymbolItemView control = child as SymbolItemView;
                if (control != null)
                {
                    // Matching depends on each row's account list item Tag converting to the same
                    // "BrokerId-AccountId" text.
                    foreach (ComboBoxItem accountItem in control.viewModel.TradingAccountList)
                    {
                        if ((accountItem.Tag != null) && (accountItem.Tag.ToString() == value_s))
                        {
                            control.viewModel.TradingAccountIndex = control.viewModel.TradingAccountList.IndexOf(accountItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current broker and account of each row into the per-leg fields and logs them.
        /// </summary>
        public void GetSpreadAccount()
        {
            string BrokerIDA2 = "";
            string BrokerIDB2 = "";
            string BrokerIDC2 = "";
            string BrokerIDD2 = "";
            string BrokerIDE2 = "";
            string AccountA2 = "";
            string AccountB2 = "";
            string AccountC2 = "";
            string AccountD2 = "";
            string AccountE2 = "";
            // Rows are matched by ID letter; legs without a row or a TradingAccount keep empty
            // strings.
            foreach (var item in this.stackPanel_spreadSymbol.Children)
            {
                SymbolItemView control = item as SymbolItemView;
                if (control != null)
                {
                    if (control.viewModel.TradingAccount == null)
                    {
                        commonLogs.Debug(this, "[GetSpreadAccount] " + control.viewModel.ID);
                    }
                    else
                    {
                        commonLogs.Debug(this, "[GetSpreadAccount] " + control.viewModel.ID + " " + control.viewModel.TradingAccount.AccountId);
                    }

                    if (control.viewModel.TradingAccount != null)
                    {
                        if (control.viewModel.ID == "A")
                        {
                            BrokerIDA2 = control.viewModel.TradingAccount.BrokerId;
                            AccountA2 = control.viewModel.TradingAccount.AccountId;
                        }
                        else if (control.viewModel.ID == "B")
                        {
                            BrokerIDB2 = control.viewModel.TradingAccount.BrokerId;
                            AccountB2 = control.viewModel.TradingAccount.AccountId;
                        }
                        else if (control.viewModel.ID == "C")
                        {
                            BrokerIDC2 = control.viewModel.TradingAccount.BrokerId;
                            AccountC2 = control.viewModel.TradingAccount.AccountId;
                        }
                        else if (control.viewModel.ID == "D")
                        {
                            BrokerIDD2 = control.viewModel.TradingAccount.BrokerId;
                            AccountD2 = control.viewModel.TradingAccount.AccountId;
                        }
                        else if (control.viewModel.ID == "E")
                        {
                            BrokerIDE2 = control.viewModel.TradingAccount.BrokerId;
                            AccountE2 = control.viewModel.TradingAccount.AccountId;
                        }
                    }
                }
            }

            // Each field simply takes the newly collected value, so after these checks all ten
            // fields equal their local counterparts.
            if (BrokerIDA != BrokerIDA2)
            {
                BrokerIDA = BrokerIDA2;
            }
            if (BrokerIDB != BrokerIDB2)
            {
                BrokerIDB = BrokerIDB2;
            }
            if (BrokerIDC != BrokerIDC2)
            {
                BrokerIDC = BrokerIDC2;
            }
            if (BrokerIDD != BrokerIDD2)
            {
                BrokerIDD = BrokerIDD2;
            }
            if (BrokerIDE != BrokerIDE2)
            {
                BrokerIDE = BrokerIDE2;
            }
            if (AccountA != AccountA2)
            {
                AccountA = AccountA2;
            }
            if (AccountB != AccountB2)
            {
                AccountB = AccountB2;
            }
            if (AccountC != AccountC2)
            {
                AccountC = AccountC2;
            }
            if (AccountD != AccountD2)
            {
                AccountD = AccountD2;
            }
            if (AccountE != AccountE2)
            {
                AccountE = AccountE2;
            }

            // Missing legs log as "-", so a two-leg spread logs like "B1-1001,B1-1002,-,-,-".
            commonLogs.Debug(this, "[GetSpreadAccount] " + $"{BrokerIDA}-{AccountA},{BrokerIDB}-{AccountB},{BrokerIDC}-{AccountC},{BrokerIDD}-{AccountD},{BrokerIDE}-{AccountE}");
        }
    }
}
