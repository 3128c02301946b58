using I4Framework;
using Newtonsoft.Json.Linq;
using NewOrderBox;
using Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using static I4Framework.Define;
using static TCoreAPI.Util;
using static TCoreAPI.Member;
using TCoreAPI;

namespace OptionTrader
{
    /// <summary>
    /// OptionOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OptionOrderBox : UserControl
    {
        /// <summary>
        /// The grid's item source, and the list that every total, description and send step reads.
        /// In spread mode its index 0 holds the synthetic TC.O2 row and the real legs follow it, so
        /// any code that reads orderDatas[0] or orderDatas[1] depends on that layout.
        /// </summary>
        public ObservableCollection<OrderData> orderDatas = new ObservableCollection<OrderData>();
        /// <summary>
        /// Owner for the warning and error dialogs. When it is null, the application's main window
        /// owns them instead. The exchange and position checks in btn_submit_Click close a window
        /// only when this field is set.
        /// </summary>
        public Window parent_window = null;

        /// <summary>
        /// The type argument decides which add-data message group is registered. A value other than
        /// 0 or 1 registers neither, so that instance gets rows only through calls such as the mode
        /// switch in ChangeNewOrderTypeSetting.
        /// </summary>
        public OptionOrderBox(int type = 0)
        {
            InitializeComponent();

            // The static self points at the most recently constructed box, so when two boxes exist
            // it names only the later one.
            self = this;

            // Because the source is an ObservableCollection, each Add, Insert, Remove or Clear on
            // orderDatas shows up in the grid without extra refresh code.
            myDataGrid.ItemsSource = orderDatas;
            // Both panels bind to the static sodata, so every instance of this control shows and
            // writes the same totals object. UpdatePointAndMargin running in one box changes what
            // another box displays.
            stackPanel.DataContext = sodata;
            stackPanel2.DataContext = sodata;

            // The resource texts carry a [DollarSign] placeholder that is replaced with the
            // currency symbol from Common. The same k1027 text is read again at the end of the
            // constructor to decide whether its label stays visible.
            text_EquityText.Text = Func.GetResource("OptionTrader.k1026", "").ToString().Replace("[DollarSign]", Common.DollarSign);
            text_ExcessEquityText.Text = Func.GetResource("OptionTrader.k1027", "").ToString().Replace("[DollarSign]", Common.DollarSign);

            // Selection is cleared after every change, so grid rows never stay highlighted.
            // BeginInvoke queues the unselect to run after the current SelectionChanged event has
            // finished, instead of clearing the selection inside that event.
            myDataGrid.SelectionChanged += (obj, e) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    myDataGrid.UnselectAll();
                }));
            };
            // The Loaded handler starts the first margin refresh and hooks the host window's
            // Closing event. That cannot be done here, because the control is not yet inside a
            // window.
            this.Loaded += OptionOrderBox_Loaded;
            btn_submit.Click += btn_submit_Click;
            btn_cancel.Click += btn_cancel_Click;
           
            // type picks which add-data message this instance listens for, so two boxes can be fed
            // separately.
            if (type == 0)
            {
                Func.RegisterMessage(this, "OptionTrader_AddOrderData");
            }
            else if (type == 1)
            {
                Func.RegisterMessage(this, "OptionTrader_AddOrderData2");
            }
            // These four groups are registered whatever the type argument is, so every box reacts
            // to cost, column, description and margin messages.
            Func.RegisterMessage(this, "OptionTrader_CalcCost");
            Func.RegisterMessage(this, "OptionTrader_ShowHidePriceColumn_OrderBox");
            Func.RegisterMessage(this, "OptionTrader_SetOrderBoxDescriptionText_OrderBox");
            Func.RegisterMessage(this, "OptionTrader_UpdateMarginData");

            // The single/spread selector is shown only for spread scenarios in trial mode with
            // spread orders enabled, and only when more than one analysis leg exists.
            if (Common.scenarioType == 1 && Common.array_spread.Contains(Common.scenarioSelect))
            {
                // Spread ordering needs either a non-ETF build or the SSE flag, plus the global
                // enable_spread_order switch.
                if ((!Common.is_ETF_Ver || Common.IsSSE) && Common.enable_spread_order)
                {
                    // The count runs over the global Common.orderDatas, not over this box's rows,
                    // because the box's own list is still empty while the constructor runs.
                    int analysisCount = 0;
                    foreach (OrderData od in Common.orderDatas)
                    {
                        if (od.IsAnalysis)
                        {
                            analysisCount++;
                        }
                    }
                    // With a single analysis leg there is nothing to combine, so the selector
                    // stays hidden.
                    if (analysisCount > 1)
                    {
                        stackPanel_newOrderType.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_newOrderType.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    stackPanel_newOrderType.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                stackPanel_newOrderType.Visibility = Visibility.Collapsed;
            }

            // In the dark theme the three group boxes take the OptionTrader_Group style. If that
            // resource is missing, nothing changes.
            if (Common.strAppExtendedResources == "Dark")
            {
                object style_group = Func.GetResource("OptionTrader_Group");
                if (style_group != null)
                {
                    groupBox_description.Style = style_group as Style;
                    groupBox_cost.Style = style_group as Style;
                    groupBox_equity.Style = style_group as Style;
                }
            }

            // The persisted setting defaults to "1", so the equity panel is visible unless another
            // value has been stored.
            if (Func.GetAppGlobalPermanentData("OptionTrader_ShowUsedMargin", "1", false) == "1")
            {
                stackPanel_equity.Visibility = Visibility.Visible;
            }
            else
            {
                stackPanel_equity.Visibility = Visibility.Collapsed;
            }

            // Fallback labels are added when those resource keys resolve to empty.
            if (Func.GetResource("NewOrderBox.k058", "").ToString() == "")
            {
                // Writing into this control's own Resources gives these keys a value at this
                // control's scope without changing the application-wide dictionary.
                this.Resources["NewOrderBox.k058"] = "自动(指定卖开)";
            }

            if (Func.GetResource("NewOrderBox.k059", "").ToString() == "")
            {
                this.Resources["NewOrderBox.k059"] = "自动(先平昨再开仓)";
            }

            string strRet = Func.GetResource("OptionTrader.k1027", "").ToString();
            // "NULLCOL" or empty for this resource hides the excess-equity label.
            if (string.IsNullOrEmpty(strRet) || strRet == "NULLCOL")
            {
                text_ExcessEquityText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Maps a group number to a fresh uid. btn_submit_Click writes it for each group header,
        /// and NewOrder reads it to build the GroupID. Entries are overwritten on the next submit
        /// and are never removed.
        /// </summary>
        private Dictionary<int, string> dict_uid = new Dictionary<int, string>();
        /// <summary>
        /// Maps a group number to the header's OrderQty. NewOrder signs it by the leg's side for
        /// the QTY field. A zero here leaves the GroupID unbuilt.
        /// </summary>
        private Dictionary<int, int> dict_qty = new Dictionary<int, int>();
        /// <summary>
        /// Maps a group number to the header's strike text. An empty string here also leaves the
        /// GroupID unbuilt.
        /// </summary>
        private Dictionary<int, string> dict_price = new Dictionary<int, string>();

        /// <summary>
        /// Static, so it is shared by all instances and outlives any one box. It holds the
        /// formatted cost, margin and market-value strings that the panels bind to, and CalcCost
        /// parses its Equity text back into a number.
        /// </summary>
        public static SOData sodata = new SOData();
        public static OptionOrderBox self = null;

        #region 追保計算
        /// <summary>
        /// Null while no margin refresh is pending. StartUpdateMarginTimer creates it, and
        /// UpdateExcessEquity disposes it and resets it to null as its first step.
        /// </summary>
        private Timer timer_updateMargin = null;
        /// <summary>
        /// Called from Loaded and from the OptionTrader_UpdateMarginData message. Several calls
        /// inside the 500 ms window collapse into one run, so a burst of margin updates causes a
        /// single recomputation.
        /// </summary>
        private void StartUpdateMarginTimer()
        {
            if (timer_updateMargin == null)
            {
                // A one-shot timer: it fires once after 500 ms. Later calls start nothing while a
                // run is pending; UpdateExcessEquity clears it, so a later message starts a new run.
                timer_updateMargin = new Timer(UpdateExcessEquity, null, 500, Timeout.Infinite);
            }
        }
        /// <summary>
        /// Runs on a timer thread. It reads shared margin data and then hands the final text to the
        /// dispatcher, because controls may only be touched on the UI thread.
        /// </summary>
        private void UpdateExcessEquity(object state)
        {
            // The whole body runs inside try because an exception escaping a thread-pool timer
            // callback would end the process. Here it is only logged.
            try
            {
                // Clearing the field before the work starts lets a StartUpdateMarginTimer call
                // that arrives while this run is still computing schedule another run.
                if (timer_updateMargin != null)
                {
                    timer_updateMargin.Dispose();
                    timer_updateMargin = null;
                }

                // With no trade account the label keeps its last value, and nothing runs again
                // until another margin message or load.
                if (Common.m_trade_account == null)
                {
                    return;
                }

                // Accounts are keyed as "BrokerID-Account". Margin rows, positions and group
                // entries are all matched in the same format.
                string accountKey = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;

                // Stays 0 when no margin row matches. The label then shows zero rather than
                // keeping an older value.
                decimal ExcessEquity = 0;

                // A group account sums excess equity over its children. A single account takes its
                // own value.
                if (AccountSelector.accountGroupDetail.ContainsKey(accountKey))
                {
                    // The child list belongs to the group key. Its entries are themselves
                    // "BrokerID-Account" strings, compared directly against the margin rows.
                    foreach (string account in AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account])
                    {
                        // Blank child entries are skipped, so they can never match a margin row.
                        if (!string.IsNullOrWhiteSpace(account))
                        {
                            bool isExistMulti = false;
                            int count = 0;
                            // This first pass only counts the rows for the child. The second pass
                            // picks a row based on that count.
                            foreach (Order.MarginData md in Order.Common.list_all_margin)
                            {
                                if (md.BrokerID + "-" + md.Account == account)
                                {
                                    count++;
                                }
                            }
                            // When an account has margin rows in more than one currency, only the
                            // base-currency row is used. With a single row, that row's currency is
                            // accepted.
                            if (count > 1)
                            {
                                isExistMulti = true;
                            }

                            // Each child contributes at most one row, because every match breaks
                            // out of the loop. For example, children with excess equity 100 and
                            // -20 sum to 80, and a child whose matching row holds decimal.MinValue
                            // adds 0.
                            foreach (Order.MarginData md in Order.Common.list_all_margin)
                            {
                                if (isExistMulti)
                                {
                                    if (md.BrokerID + "-" + md.Account == account && md.CurrencyToClient == Order.Common.BaseCurrencyString)
                                    {
                                        // decimal.MinValue marks a missing value. Such rows add
                                        // nothing, but they still end the search for that account.
                                        if (md.ExcessEquity != decimal.MinValue)
                                        {
                                            ExcessEquity += md.ExcessEquity;
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (md.BrokerID + "-" + md.Account == account)
                                    {
                                        if (md.ExcessEquity != decimal.MinValue)
                                        {
                                            ExcessEquity += md.ExcessEquity;
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The same two-pass search as for a group child, applied to the selected
                    // account's own key.
                    if (!string.IsNullOrWhiteSpace(accountKey))
                    {
                        bool isExistMulti = false;
                        int count = 0;
                        foreach (Order.MarginData md in Order.Common.list_all_margin)
                        {
                            if (md.BrokerID + "-" + md.Account == accountKey)
                            {
                                count++;
                            }
                        }
                        if (count > 1)
                        {
                            isExistMulti = true;
                        }

                        // When the account has several currency rows and none is in the base
                        // currency, no row matches and ExcessEquity stays 0.
                        foreach (Order.MarginData md in Order.Common.list_all_margin)
                        {
                            if (isExistMulti)
                            {
                                if (md.BrokerID + "-" + md.Account == accountKey && md.CurrencyToClient == Order.Common.BaseCurrencyString)
                                {
                                    if (md.ExcessEquity != decimal.MinValue)
                                    {
                                        ExcessEquity = md.ExcessEquity;
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (md.BrokerID + "-" + md.Account == accountKey)
                                {
                                    if (md.ExcessEquity != decimal.MinValue)
                                    {
                                        ExcessEquity = md.ExcessEquity;
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            // The closure captures the computed value. The "N" format applies the current
            // culture's group separators and default decimals, for example 1234.5 becomes 1,234.50
            // under an English culture.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {                
                        text_ExcessEquity.Text = ExcessEquity.ToString("N");
                }));
            }
            catch (Exception ex)
            {
                // The exception is logged and the label keeps its previous text. The timer field
                // was already cleared at the start, so the next margin message can start a new
                // run.
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Runs when the control has been placed into its window.
        /// </summary>
        private void OptionOrderBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first margin figure appears about 500 ms after load, because the work is
                // deferred to the timer.
                StartUpdateMarginTimer();

                // Market value is shown only if some leg is a stock (TC.S.). UpdatePointAndMargin
                // also hides it again.
                bool isExist_sSSE = false;
                // If no rows exist yet, nothing is made visible here, and the visibility is left
                // to UpdatePointAndMargin.
                foreach (OrderData od in orderDatas)
                {
                    if (od.Symbol.StartsWith("TC.S."))
                    {
                        isExist_sSSE = true;
                        break;
                    }
                }
                if (isExist_sSSE)
                {
                    sodata.MarketValueVisibility = Visibility.Visible;
                }

                // GetWindow returns null when the control has no host window. In that case Closing
                // is not hooked and the message groups stay registered.
                Window w = Window.GetWindow(this);
                if (w != null)
                {
                    // Registered on the host window's Closing rather than on Unloaded, so the
                    // message handlers are removed only when the window really closes.
                    w.Closing += Win_Closing;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the iceberg defaults for each leg. A trial calculation (scenarioType 1) discloses
        /// the full increment. Otherwise the account's INI section is used, falling back to the
        /// "ALL" section, in the order SlicedSetting.ini then SlicedSetting_default.ini.
        /// </summary>
        private void LoadSlicedSetting()
        {
            // Called after each add-data message. It changes only DiscloseQty, DiscloseQtyType
            // and, in trial mode, DiscloseQtyIncrement on the current rows. Whether a leg actually
            // slices is still decided by its EnableIceberg flag.
            try
            {
                // For example, a leg with QtyIncrement 5 gets DiscloseQtyIncrement 5,
                // DiscloseQtyType 0 and DiscloseQty 5.
                if (Common.scenarioType == 1)
                {
                    //試算的預設全量
                    foreach (OrderData od in orderDatas)
                    {
                        od.DiscloseQtyIncrement = od.QtyIncrement;
                        od.DiscloseQtyType = 0;
                        od.DiscloseQty = od.QtyIncrement;
                    }
                    return;
                }

                // Without a trade account no section can be named, so the INI defaults are
                // skipped.
                string sSearchSection = "";
                if (Common.m_trade_account != null)
                {
                    sSearchSection = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                }
                else
                {
                    return;
                }

                // The two files are tried in this order, so a value in SlicedSetting.ini takes
                // priority over one in the default file.
                List<string> list_fileName = new List<string>();
                if (Prop.AppManagerPath != "")
                {
                    list_fileName.Add(Prop.AppManagerPath + "SlicedSetting.ini");
                    list_fileName.Add(Prop.AppManagerPath + "SlicedSetting_default.ini");
                }
                else
                {
                    list_fileName.Add(Prop.AppRootPath + "SlicedSetting.ini");
                    list_fileName.Add(Prop.AppRootPath + "SlicedSetting_default.ini");
                }

                // For each leg the two files are tried in turn, and isFinded stops the search once
                // either file yields a value for that leg.
                foreach (OrderData od in orderDatas)
                {
                    bool isFinded = false;
                    foreach (string sFilepath in list_fileName)
                    {
                        if (!isFinded)
                        {
                            if (System.IO.File.Exists(sFilepath))
                            {
                                // A missing file is skipped. The section list is read again for
                                // every leg and every file.
                                string[] sectionArry = Common.ReadSections(sFilepath);
                                // If the account section is missing, sSearchSection is overwritten
                                // and stays "ALL" for all later legs and files in this call.
                                if (!sectionArry.Contains(sSearchSection))
                                {
                                    sSearchSection = "ALL";
                                }
                                // Section names are compared to sSearchSection exactly, so at most
                                // one section is used per file.
                                foreach (string sSection in sectionArry)
                                {
                                    if (sSection == sSearchSection)
                                    {
                                        // Key names are matched with ordinary string equality, so
                                        // a key's case must match the symbol exactly.
                                        string[] keyArry = Common.ReadKeys(sSection, sFilepath);
                                        string sSearchKey = od.Symbol;
                                        string[] sArry = od.Symbol.Split('.');
                                        // Symbols with more than four fields also match a wildcard
                                        // key made from the first four fields. For example,
                                        // A.B.C.D.E also matches A.B.C.D.*.
                                        if (sArry.Length > 4)
                                        {
                                            sSearchKey = sArry[0] + "." + sArry[1] + "." + sArry[2] + "." + sArry[3] + ".*";
                                        }
                                        string sKeyResult = null;
                                        // Key lookup order: exact symbol, then the wildcard, then
                                        // a product-class key (FUTURE, OPTION, STOCK, BOND, or one
                                        // of two bond-prefix keys).
                                        if (keyArry.Contains(od.Symbol))
                                        {
                                            sKeyResult = Common.ReadValue(sSection, od.Symbol, sFilepath, null);
                                        }
                                        else if (keyArry.Contains(sSearchKey))
                                        {
                                            sKeyResult = Common.ReadValue(sSection, sSearchKey, sFilepath, null);
                                        }
                                        else
                                        {
                                            string sKey = "";
                                            if (od.Symbol.StartsWith("TC.F."))
                                            {
                                                sKey = "FUTURE";
                                            }
                                            else if (od.Symbol.StartsWith("TC.O."))
                                            {
                                                sKey = "OPTION";
                                            }
                                            else if (od.Symbol.StartsWith("TC.S."))
                                            {
                                                // An empty result is treated as a stock and "0" as a
                                                // bond. "1" picks one of the two prefix keys. For
                                                // "1" with neither prefix, or for any other result,
                                                // sKey stays empty.
                                                string sTempType = GetBondsType(od.Symbol);
                                                if (sTempType == "")
                                                {
                                                    sKey = "STOCK";
                                                }
                                                else if (sTempType == "0")
                                                {
                                                    sKey = "BOND";
                                                }
                                                else if (sTempType == "1")
                                                {
                                                    if (od.Symbol.Contains("TC.S.SSE.204"))
                                                    {
                                                        sKey = "TC.S.SSE.204";
                                                    }
                                                    else if (od.Symbol.Contains("TC.S.SZSE.131"))
                                                    {
                                                        sKey = "TC.S.SZSE.131";
                                                    }
                                                }
                                            }
                                            if (keyArry.Contains(sKey))
                                            {
                                                sKeyResult = Common.ReadValue(sSection, sKey, sFilepath, null);
                                            }
                                        }
                                        // The value is comma-separated "NAME:value" pairs, such as
                                        // QTY:10,TYPE:1. Unknown names and non-numeric values are
                                        // ignored. A pair without ':' throws, and the catch ends
                                        // processing of all remaining legs.
                                        if (sKeyResult != null)
                                        {
                                            isFinded = true;
                                            // For example, "QTY:10,TYPE:1" sets DiscloseQty to 10
                                            // and DiscloseQtyType to 1. When the same name appears
                                            // twice, the later pair overwrites the earlier one.
                                            string[] settingArry = sKeyResult.Split(',');
                                            foreach (string str in settingArry)
                                            {
                                                string[] ss = str.Split(':');
                                                // Names are compared exactly, so "qty", or " QTY"
                                                // with a leading space, is ignored.
                                                if (ss[0] == "QTY")
                                                {
                                                    int qty = 0;
                                                    if (int.TryParse(ss[1], out qty))
                                                    {
                                                        od.DiscloseQty = qty;
                                                    }
                                                }
                                                else if (ss[0] == "TYPE")
                                                {
                                                    int type = 0;
                                                    if (int.TryParse(ss[1], out type))
                                                    {
                                                        od.DiscloseQtyType = type;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 事件
        /// <summary>
        /// Only unregisters the groups and restores the rows; it does not cancel the close. Both
        /// add-data groups are unregistered, including the one this instance never registered.
        /// </summary>
        private void Win_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Func.UnRegisterMessage(this, "OptionTrader_AddOrderData");
            Func.UnRegisterMessage(this, "OptionTrader_AddOrderData2");
            Func.UnRegisterMessage(this, "OptionTrader_CalcCost");
            Func.UnRegisterMessage(this, "OptionTrader_ShowHidePriceColumn_OrderBox");
            Func.UnRegisterMessage(this, "OptionTrader_SetOrderBoxDescriptionText_OrderBox");
            Func.UnRegisterMessage(this, "OptionTrader_UpdateMarginData");
            // The rows are given back with order type 2 enabled and prices shown, because
            // AddOrderData disabled them while they were in this box.
            foreach (OrderData od in orderDatas)
            {
                od.EnableOrderType2 = true;
                od.SetShowPrice(true, true);
            }
        }
        /// <summary>
        /// Cancel works only when the control's direct Parent is an OptionOrderBoxWindow. Hosted
        /// any other way, the button does nothing.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OptionOrderBoxWindow optionOrderBoxWindow = this.Parent as OptionOrderBoxWindow;
                if (optionOrderBoxWindow != null)
                {
                    try
                    {
                        // Setting DialogResult to false closes a window opened with ShowDialog. On
                        // a window opened with Show, WPF throws InvalidOperationException, and the
                        // catch closes the window instead.
                        optionOrderBoxWindow.DialogResult = false;
                    }
                    catch (Exception)
                    {
                        optionOrderBoxWindow.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs four checks in order: exchange, account type, market-order support and stock sell
        /// positions. Any failing check returns before an order is sent. After sending, the host
        /// window is closed and the main tab control is switched to the matching tab.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is built with true and both buttons hidden. It is shown modally, and
                // the submit stops.
                if (Common.m_trade_account == null)
                {
                    TCoreAPI.DialogWindow dw3 = new TCoreAPI.DialogWindow(true)
                    {
                        Owner = Application.Current.MainWindow,
                        btn_ok = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed },
                        txtBlock1 = { Text = Func.GetResource("OptionTrader.k1409", "Please login account").ToString() }
                    };
                    dw3.ShowDialog();
                    return;
                }

                // First pass: every leg's exchange (the third dot-separated field) must be
                // allowed. On failure, a dialog is shown, the window is closed, and nothing is
                // sent.
                foreach (OrderData od in orderDatas.ToList().Cast<OrderData>())
                {
                    try
                    {
                        // For TC.O.X.Y the third field is X. A symbol with fewer than three fields
                        // throws here, and the inner catch logs it and ends the submit.
                        string sMarketCode = od.Symbol.Split('.')[2];
                        if (!(Common.OrderExchange.Contains(sMarketCode)))
                        {
                            TCoreAPI.DialogWindow DialogWindow_Set = new TCoreAPI.DialogWindow(false);

                            if (parent_window != null)
                            {
                                DialogWindow_Set.Owner = parent_window;
                            }
                            else
                            {
                                DialogWindow_Set.Owner = Application.Current.MainWindow;
                            }

                            DialogWindow_Set.btn_no.Visibility = Visibility.Collapsed;
                            DialogWindow_Set.txtBlock1.Text = Func.GetResource("OptionTrader.k1406", "Account can not trade in this exchange.").ToString();
                            DialogWindow_Set.ShowDialog();
                            if (parent_window != null)
                            {
                                parent_window.Close();
                            }
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        return;
                    }
                }

                // Second pass: the account type must contain S, F or O for stock, future or option
                // legs. Other prefixes are not checked.
                foreach (OrderData od in orderDatas.ToList().Cast<OrderData>())
                {
                    // An empty message means the leg passes this check.
                    string tipMsg = "";
                    // AccountType is read as a string of letters. For example, an account type
                    // "FO" passes future and option legs and stops stock legs.
                    if (od.Symbol.StartsWith("TC.S"))
                    {
                        if (!Common.m_trade_account.AccountType.Contains("S"))
                        {
                            tipMsg = Func.GetResource("OptionTrader.NotSupportStock", "Account not support STOCK").ToString();
                        }
                    }
                    else if (od.Symbol.StartsWith("TC.F"))
                    {
                        if (!Common.m_trade_account.AccountType.Contains("F"))
                        {
                            tipMsg = Func.GetResource("OptionTrader.NotSupportFuture", "Account not support FUTURE").ToString();
                        }
                    }
                    else if (od.Symbol.StartsWith("TC.O"))
                    {
                        if (!Common.m_trade_account.AccountType.Contains("O"))
                        {
                            tipMsg = Func.GetResource("OptionTrader.NotSupportOption", "Account not support OPTION").ToString();
                        }
                    }

                    // Unlike the exchange check, this failure leaves the host window open.
                    if (!string.IsNullOrEmpty(tipMsg))
                    {
                        TCoreAPI.DialogWindow DialogWindow_Set = new TCoreAPI.DialogWindow(false);

                        if (parent_window != null)
                        {
                            DialogWindow_Set.Owner = parent_window;
                        }
                        else
                        {
                            DialogWindow_Set.Owner = Application.Current.MainWindow;
                        }

                        DialogWindow_Set.btn_no.Visibility = Visibility.Collapsed;
                        DialogWindow_Set.txtBlock1.Text = tipMsg;
                        DialogWindow_Set.ShowDialog();
                        return;
                    }
                }

                // Only the first market-order leg is checked. The loop breaks after it whatever
                // the answer. With several legs, the dialog names them generically instead of
                // naming one symbol.
                foreach (OrderData od in orderDatas)
                {
                    // OrderType 1 is the market type, as labelled in the send methods.
                    if (od.OrderType == 1)
                    {
                        // Query code 6 returns text that is compared to "FALSE" after uppercasing.
                        // Any other answer, including an empty string, lets the submit go on.
                        string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(Common.m_trade_account.BrokerID, Common.m_trade_account.Account, od.Symbol, 6).ToUpper();
                        Func.SystemLogger(LogStatus.Status12, this, "GetOrderTypeMatrix" + " BrokerID=" + Common.m_trade_account.BrokerID + " Account=" + Common.m_trade_account.Account + " Symbol=" + od.Symbol + " canMarket=" + canMarket);
                        if (canMarket.ToUpper() == "FALSE")
                        {
                            string symbol = TCoreAPI.Util.GetSymbolName(od.Symbol);
                            string name;
                            // Count() here counts all rows, including a spread row and group
                            // headers.
                            if (orderDatas.Count() == 1)
                            {
                                name = symbol;
                            }
                            else
                            {
                                name = Func.GetResource("OptionTrader.k1411", "部份商品").ToString();
                            }
                            
                            var dialog = TCoreAPI.Util.ShowDialogMessage(OrderSetType.Market, name, Window.GetWindow(this));

                            // Only an explicit false stops the submit. True or null goes on to the
                            // next check.
                            if (dialog.DialogResult != null && dialog.DialogResult == false)
                            {
                                return;
                            }
                        }
                        break;
                    }
                }

                // Stock sell legs need an open long position in the account, or in its child
                // accounts, with available amount >= OrderQty. Accounts in a manually built group
                // all have to match. Otherwise one match is enough.
                foreach (OrderData od in orderDatas.ToList().Cast<OrderData>())
                {
                    try
                    {
                        if (od.Symbol.StartsWith("TC.S.") && od.Side == Define.SIDE.Sell)//賣出
                        {
                            // Each matching position overwrites realQty and availableQty, so only
                            // list_matched carries a result out of the loop.
                            int realQty = 0;
                            int availableQty = 0;

                            List<string> list_asknew = new List<string>();

                            // The selected account key. It may name a group, and then the group's
                            // children are checked instead.
                            string parentKey = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;

                            bool isParent = false;
                            if (AccountSelector.accountGroupDetail.ContainsKey(parentKey))
                            {
                                isParent = true;
                            }

                            // For a group that was not built manually, one child with enough
                            // shares is sufficient.
                            bool isManualSetting = false;
                            if (isParent)
                            {
                                List<string> list_child;
                                // The children are copied into list_asknew, which the position
                                // scan matches against.
                                if (AccountSelector.accountGroupDetail.TryGetValue(parentKey, out list_child))
                                {
                                    list_asknew.AddRange(list_child);
                                }

                                int isManual;
                                // A stored value of 1 marks the group as manually built. Any other
                                // value, or a missing key, keeps the lenient one-match rule.
                                if (AccountSelector.dict_userAddGroup.TryGetValue(parentKey, out isManual))
                                {
                                    if (isManual == 1)
                                    {
                                        isManualSetting = true;
                                    }
                                }
                            }
                            else
                            {
                                list_asknew.Add(parentKey);
                            }

                            // Holds one entry per qualifying position row, so an account with two
                            // qualifying rows for the same symbol counts twice.
                            List<string> list_matched = new List<string>();

                            // positionDatas is locked and copied with ToList, so another thread
                            // can update positions while they are scanned.
                            lock (Order.Common.positionDatas)
                            {
                                foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                                {
                                    if (list_asknew.Contains(pd.BrokerID + "-" + pd.Account) && pd.Symbol == od.Symbol && pd.IsShow)
                                    {
                                        // Sell-side positions are negated, so only net longs count
                                        // toward list_matched.
                                        realQty = pd.Qty;
                                        if (pd.Side == Define.SIDE.Sell)
                                        {
                                            realQty = -pd.Qty;
                                        }

                                        // For example, a long position of 1000 with 600 available
                                        // passes an OrderQty of 500 and fails an OrderQty of 700.
                                        availableQty = pd.AvailableAmount;

                                        if (realQty > 0 && od.OrderQty <= availableQty)
                                        {
                                            list_matched.Add(pd.BrokerID + "-" + pd.Account);
                                        }
                                    }
                                }
                            }
                            // For example, a manual group with three children passes only if three
                            // rows matched, while a non-manual group passes with one.
                            bool isOK = false;
                            if ((isManualSetting && list_matched.Count == list_asknew.Count) || (!isManualSetting && list_matched.Count > 0))
                            {
                                isOK = true;
                            }

                            if (!isOK)
                            {
                                TCoreAPI.DialogWindow DialogWindow_Set = new TCoreAPI.DialogWindow(false);

                                if (parent_window != null)
                                {
                                    DialogWindow_Set.Owner = parent_window;
                                }
                                else
                                {
                                    DialogWindow_Set.Owner = Application.Current.MainWindow;
                                }

                                DialogWindow_Set.btn_no.Visibility = Visibility.Collapsed;
                                // [product] is replaced with the leg's Name.
                                DialogWindow_Set.txtBlock1.Text = Func.GetResource("OptionTrader.k1407", "[product] Available position not enough.").ToString().Replace("[product]", od.Name);
                                DialogWindow_Set.ShowDialog();
                                if (parent_window != null)
                                {
                                    parent_window.Close();
                                }
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        return;
                    }
                }
                
                // Spread mode sends one combined order for all rows. Otherwise, group headers
                // (!IsDetail) first record a uid, quantity and strike per Group, and then each
                // detail leg is sent. That makes the order of these steps required.
                if (Common.array_spread.Contains(Common.scenarioSelect) && Common.newOrderType == 1)
                {
                    // The list keeps the grid order, so the spread row at index 0 and the legs
                    // after it reach NewOrderSpread in the positions it reads.
                    List<OrderData> list_tOrderData = new List<OrderData>();
                    foreach (OrderData tempOrderData in orderDatas.ToList().Cast<OrderData>())
                    {
                        list_tOrderData.Add(tempOrderData);
                    }

                    // Shown once per submit, before sending, and only when at least one row
                    // exists.
                    if (orderDatas.Count > 0)
                    {
                        Common.ShowNewOrderPlaceCountMessage();
                    }

                    NewOrderSpread(list_tOrderData);
                }
                else
                {
                    // Rows with IsDetail false are headers, and their Group number is the
                    // dictionary key.
                    foreach (OrderData od in orderDatas.ToList().Cast<OrderData>())
                    {
                        if (!od.IsDetail)
                        {
                            {
                                // A new uid per group on each submit, so grouped legs from
                                // different submits never share a GroupID.
                                string uid = Guid.NewGuid().ToString("N");
                                // Two headers with the same Group number overwrite each other, so
                                // the last one wins.
                                dict_uid[od.Group] = uid;
                                dict_qty[od.Group] = od.OrderQty;
                                dict_price[od.Group] = od.StrikePrice_SetPRIADJ;
                            }
                        }
                    }

                    if (orderDatas.Count > 0)
                    {
                        Common.ShowNewOrderPlaceCountMessage();
                    }

                    // Headers are not sent. Each detail leg is sent with the default GroupType 0
                    // and an empty uid, so NewOrder takes its group data from the dictionaries
                    // filled above.
                    foreach (OrderData od in orderDatas.ToList().Cast<OrderData>())
                    {
                        if (od.IsDetail)
                        {
                            NewOrder(od);
                        }
                    }
                }

                // The window result is set even if some NewOrder calls failed, because NewOrder
                // reports errors through its own dialogs.
                OptionOrderBoxWindow w = this.Parent as OptionOrderBoxWindow;
                // When the parent is not an OptionOrderBoxWindow, the box stays open and the tab
                // is not switched.
                if (w != null)
                {
                    try
                    {
                        // True closes the dialog with a positive result for whatever code opened
                        // it.
                        w.DialogResult = true;
                    }
                    catch (Exception)
                    {
                        w.Close();
                    }

                    // FindName searches the main page's namescope. If the element is missing or is
                    // not a TabControl, the switch is skipped.
                    TabControl myTabControl = Prop.MainPage.FindName("myTabControl") as TabControl;
                    if (myTabControl != null)
                    {
                        foreach (TabItem tabItem in myTabControl.Items)
                        {
                            // Compares the header to the resource object by reference. It switches
                            // to the matching tab only when both are the same object.
                            if (tabItem.Header == Func.GetResource("OptionTrader.k0600", ""))
                            {
                                myTabControl.SelectedItem = tabItem;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sends one combined futures/options order for the whole spread. It expects the spread row
        /// at index 0 and legs from index 1 on. Price, side, symbol, quantity, order type, time in
        /// force, iceberg and position choice all come from the spread row.
        /// </summary>
        private void NewOrderSpread(List<OrderData> list_orderData)
        {
            try
            {
                if (Common.m_trade_account == null)
                {
                    TCoreAPI.DialogWindow dw3 = new TCoreAPI.DialogWindow(true)
                    {
                        Owner = Application.Current.MainWindow,
                        btn_ok = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed },
                        txtBlock1 = { Text = Func.GetResource("OptionTrader.k1409", "Please login account").ToString() }
                    };
                    dw3.ShowDialog();
                    return;
                }

                // The same futures/options order object that NewOrder uses for single legs, with
                // the extra SpreadType, Side1 and Side2 fields filled in.
                TCTradeWrapperAPILib.NOPFutOpt tOrder = new TCTradeWrapperAPILib.NOPFutOpt();
                
                // With more than two rows (the spread row plus two legs), the spread type comes
                // from the legs. Equal strike strings give type 3, and different strikes give type
                // 4. Leg sides come from rows 1 and 2.
                if (list_orderData.Count > 2)
                {
                    //2條腿
                    int SpreadType = 0;
                    int Side1 = 0;
                    int Side2 = 0;

                    // The strike texts are compared as strings, so "100" and "100.0" count as
                    // different strikes.
                    if (list_orderData[1].StrikePrice_SetPRIADJ == list_orderData[2].StrikePrice_SetPRIADJ)
                    {
                        //同價不同月
                        SpreadType = 3;// 正二價差
                    }
                    else
                    {
                        //同月不同價
                        SpreadType = 4;// 反二價差
                    }

                    // The sides are copied from the legs as they are, without the sign handling
                    // used for the combined price.
                    Side1 = list_orderData[1].Side;
                    Side2 = list_orderData[2].Side;

                    tOrder.SpreadType = SpreadType;
                    tOrder.Side1 = Side1;
                    tOrder.Side2 = Side2;
                }
                else
                {
                    //4條腿  //5條腿
                    switch (Common.scenarioSelect)
                    {
                        // A scenarioSelect that is not listed leaves SpreadType, Side1 and Side2
                        // unset by this method. With fewer than two rows, the list_orderData[1]
                        // read below throws, the catch logs it, and nothing is sent.
                        case "5":
                            tOrder.SpreadType = 3;// 正二價差
                            tOrder.Side1 = 1;
                            tOrder.Side2 = 1;
                            break;

                        case "6":
                            tOrder.SpreadType = 4;// 反二價差
                            tOrder.Side1 = 2;
                            tOrder.Side2 = 2;
                            break;

                        case "7":
                            tOrder.SpreadType = 1;// 四合一價差
                            tOrder.Side1 = 1;
                            tOrder.Side2 = 2;
                            break;

                        case "8": //多蝶^
                            tOrder.SpreadType = 1;// 四合一價差
                            tOrder.Side1 = 2;
                            tOrder.Side2 = 1;
                            break;

                        case "9": //空蝶^
                            tOrder.SpreadType = 1;// 四合一價差
                            tOrder.Side1 = 1;
                            tOrder.Side2 = 2;
                            break;

                        case "10":
                            tOrder.SpreadType = 1;// 四合一價差
                            tOrder.Side1 = 2;
                            tOrder.Side2 = 1;
                            break;

                        case "104":
                            tOrder.SpreadType = 3;// 正二價差
                            tOrder.Side1 = 1;
                            tOrder.Side2 = 1;
                            break;

                        case "106":
                            tOrder.SpreadType = 4;// 反二價差
                            tOrder.Side1 = 2;
                            tOrder.Side2 = 2;
                            break;

                        case "11":
                            tOrder.SpreadType = 4;// 反二價差
                            tOrder.Side1 = 1;
                            tOrder.Side2 = 1;
                            break;

                        case "12":
                            tOrder.SpreadType = 3;// 正二價差
                            tOrder.Side1 = 2;
                            tOrder.Side2 = 2;
                            break;
                    }
                }

                // The account is taken from the global selection at the moment of sending.
                tOrder.BrokerID = Common.m_trade_account.BrokerID;
                tOrder.Account = Common.m_trade_account.Account;

                // The limit price of the spread row (index 0) is scaled using the tick rules of
                // the first leg (index 1), because the synthetic TC.O2 symbol may not resolve.
                long bidPrice = ConvertToTrade(list_orderData[1].Symbol, list_orderData[0].LimitPrice);

                // For a market order this converted price stays in the request. The limit and stop
                // cases below overwrite it.
                tOrder.Price = bidPrice.ToString();
                // The spread row's side is the side of the last analysis leg, as set when
                // ChangeNewOrderTypeSetting built the row.
                tOrder.Side = list_orderData[0].Side;
                tOrder.Symbol = list_orderData[0].Symbol;
                tOrder.OrderQty = list_orderData[0].OrderQty;
                // The application-name resource goes into the order's Strategy field, and UserKey1
                // carries the member id.
                tOrder.Strategy = Func.GetResource("App.Name", "").ToString();
                tOrder.UserKey1 = TCoreAPI.Member.MemberID;
                // Every order sent from this control carries this same fixed extra command.
                tOrder.ExtCommands = "FitOrderFreq=1";

                // A PositionIndex outside 0 to 8 keeps this Open default.
                int PositionEffect = (int)PositionEffectType.Open;
                switch (list_orderData[0].PositionIndex)
                {
                    case 0://開倉
                        PositionEffect = (int)PositionEffectType.Open;
                        break;
                    case 1://自動
                        // 401 is a local marker for "auto", and it is never sent. The branch below
                        // replaces it with Open for buys and CloseYest for sells.
                        PositionEffect = 401;
                        break;
                    case 2://平倉
                        PositionEffect = (int)PositionEffectType.AutoClose;
                        break;
                    case 3://平昨倉
                        PositionEffect = (int)PositionEffectType.CloseYest;
                        break;
                    case 4://平今開
                        PositionEffect = (int)PositionEffectType.CoCo;
                        break;
                    case 5://平倉後開倉
                        PositionEffect = (int)PositionEffectType.CloseSurp;
                        break;
                    case 6:
                        // Index 6 maps straight to the raw value 3, not through
                        // PositionEffectType.
                        PositionEffect = 3;
                        break;
                    case 7://HKATS平倉
                        PositionEffect = (int)PositionEffectType.CloseYest_forHKATS;//10
                        break;
                    case 8://HKATS平倉後開倉
                        PositionEffect = (int)PositionEffectType.CloseYest_forHKATS_then_Open;//11;
                        break;
                }
                // For example, a sell spread row with PositionIndex 1 is sent with CloseYest, and
                // a buy row with the same index is sent with Open.
                if (PositionEffect == 401)
                {
                    if (list_orderData[0].Side == (int)SideType.Buy)
                    {
                        tOrder.PositionEffect = (int)PositionEffectType.Open;
                    }
                    else
                    {
                        tOrder.PositionEffect = (int)PositionEffectType.CloseYest;
                    }
                }
                else
                {
                    tOrder.PositionEffect = PositionEffect;
                }

                // An empty JSON object, so UserKey2 is sent as "{}".
                JObject jo = new JObject();
                tOrder.UserKey2 = jo.ToString(Newtonsoft.Json.Formatting.None);

                // Local codes such as 300, 400 and 699 are copied here first and translated by the
                // switch below.
                tOrder.OrderType = list_orderData[0].OrderType;

                #region 有效時間

                tOrder.TimeInForce = list_orderData[0].TimeInForce;

                #endregion

                // Capability string for this symbol, uppercased. Each order type below checks it
                // for "STOP:", "HIT:" and similar prefixes to decide between native and synthetic
                // handling.
                string ret = AccountSelector.TradeAPI.GetOrderTypeMatrix(tOrder.BrokerID, tOrder.Account, tOrder.Symbol, 0).ToUpper();
                Func.SystemLogger(LogStatus.Status12, this, "GetOrderTypeMatrix" + " BrokerID=" + tOrder.BrokerID + " Account=" + tOrder.Account + " Symbol=" + tOrder.Symbol + " ret=" + ret);

                // od is the spread row itself, so every conversion below uses the TC.O2 symbol.
                OrderData od = list_orderData[0];

                #region 觸發與停損

                switch (tOrder.OrderType)
                {
                    case 1://市價
                        break;

                    case 2://限價
                        // Limit replaces the price set above with the same value, converted this
                        // time with the spread symbol's own tick rules.
                        tOrder.Price = ConvertToTrade(od.Symbol, od.LimitPrice).ToString();
                        break;

                    case 3://停損
                        // Goes native when the broker lists STOP. Otherwise the stop is handled
                        // synthetically.
                        if (ret.Contains("STOP:"))
                        {
                            tOrder.Synthetic = (int)SyntheticType.No;
                        }
                        else
                        {
                            tOrder.Synthetic = (int)SyntheticType.Yes;
                        }
                        tOrder.StopPrice = ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;

                    // The capability string may list stop-limit under any of three spellings. Any
                    // one of them keeps the order native.
                    case 4://停損限價
                        if (ret.Contains("STOPLIMIT:") || ret.Contains("STOP_LIMIT:") || ret.Contains("STPLMT:"))
                        {
                            tOrder.Synthetic = (int)SyntheticType.No;
                        }
                        else
                        {
                            tOrder.Synthetic = (int)SyntheticType.Yes;
                        }
                        tOrder.Price = ConvertToTrade(od.Symbol, od.LimitPrice).ToString();
                        tOrder.StopPrice = ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;
                    // 300 and 400 are local codes. They are sent as types 3 and 4 and are always
                    // synthetic.
                    case 300://被套牢
                        tOrder.OrderType = 3;
                        tOrder.Synthetic = (int)SyntheticType.Yes;
                        tOrder.StopPrice = ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;
                    case 400://停損市
                        tOrder.OrderType = 4;
                        tOrder.Synthetic = (int)SyntheticType.Yes;
                        tOrder.Price = ConvertToTrade(od.Symbol, od.LimitPrice).ToString();
                        tOrder.StopPrice = ConvertToTrade(od.Symbol, od.StopPrice).ToString();
                        break;
                    // Types 7 and 8 are touch orders on the last traded price. Buys trigger at
                    // price >= touch, and every other side triggers at price <= touch.
                    case 7:
                        {
                            long tprice = ConvertToTrade(od.Symbol, od.StopPrice);
                            tOrder.TouchPrice = tprice.ToString();
                            tOrder.TouchField = 1;//LTP
                            if(od.Side == Define.SIDE.Buy)
                            {
                                tOrder.TouchCondition = (int)TouchCondition.LargeEqual;
                            }
                            else
                            {
                                tOrder.TouchCondition = (int)TouchCondition.LessEqual;
                            }
                        }
                        break;
                    // Type 8 adds a limit price to the touch trigger, while type 7 sends only the
                    // touch price.
                    case 8:
                        {
                            long tprice = ConvertToTrade(od.Symbol, od.StopPrice);
                            tOrder.TouchPrice = tprice.ToString();
                            long tprice2 = ConvertToTrade(od.Symbol, od.LimitPrice);
                            tOrder.Price = tprice2.ToString();
                            tOrder.TouchField = 1;//LTP
                            if (od.Side == Define.SIDE.Buy)
                            {
                                tOrder.TouchCondition = (int)TouchCondition.LargeEqual;
                            }
                            else
                            {
                                tOrder.TouchCondition = (int)TouchCondition.LessEqual;
                            }
                        };
                        break;
                    // When HIT is not supported, the order falls back to a limit at the opposite
                    // best price: ASK for buys, BID for sells.
                    case 10:
                        if (!ret.Contains("HIT:"))
                        {
                            tOrder.OrderType = 2;
                            if (tOrder.Side == Define.SIDE.Buy)
                            {
                                tOrder.Price = "ASK+0T";
                            }
                            else if (tOrder.Side == Define.SIDE.Sell)
                            {
                                tOrder.Price = "BID+0T";
                            }
                        }
                        break;

                    case 11:
                        // When JOIN is not supported, the order falls back to a limit at the
                        // same-side best price: BID for buys, ASK for sells.
                        if (!ret.Contains("JOIN:"))
                        {
                            tOrder.OrderType = 2;
                            if (tOrder.Side == Define.SIDE.Buy)
                            {
                                tOrder.Price = "BID+0T";
                            }
                            else if (tOrder.Side == Define.SIDE.Sell)
                            {
                                tOrder.Price = "ASK+0T";
                            }
                        }
                        break;

                    // MID has no side, so buys and sells alike fall back to a limit at "MID+0T".
                    case 15:
                        if (!ret.Contains("MID:"))
                        {
                            tOrder.OrderType = 2;
                            tOrder.Price = "MID+0T";
                        }
                        break;
                    // 699 is sent as a limit at the spread row's last traded price. The single-leg
                    // path uses "LAST+0T" instead.
                    case 699:
                        tOrder.OrderType = 2;
                        tOrder.Price = ConvertToTrade(od.Symbol, od.TradingPrice).ToString();
                        break;
                }

                #endregion

                #region 分批委託

                if (list_orderData[0].EnableIceberg)
                {
                    // A negative DiscloseQty marks type 1, and a positive value marks type 0. For
                    // example, a disclose of 5 with type 1 is sent as -5.
                    tOrder.SlicedType = 4;
                    if (list_orderData[0].DiscloseQtyType == 0)
                    {
                        tOrder.DiscloseQty = (list_orderData[0].DiscloseQty);
                    }
                    else
                    {
                        tOrder.DiscloseQty = -(list_orderData[0].DiscloseQty);
                    }
                }

                #endregion

                #region 委託量 & 數量試算

                int OrderQty = list_orderData[0].OrderQty;
                // A zero or negative quantity skips sending silently. Unlike NewOrder, the return
                // code here is only logged, never shown to the user.
                if (OrderQty > 0)
                {
                    tOrder.OrderQty = OrderQty;

                    int ret2 = AccountSelector.TradeAPI.NewOrder2((int)APIOrderType.Stadard, tOrder);
                    Func.SystemLogger(LogStatus.Status12, this, "[New Order Spread] ret=" + ret2
                            + " ●[Symbol]" + tOrder.Symbol.ToString()
                            + " ●[BrokerID]" + tOrder.BrokerID.ToString()
                            + " ●[Account]" + tOrder.Account.ToString()
                            + " ●[OrderQty]" + tOrder.OrderQty.ToString()
                            + " ●[UserKey1]" + tOrder.UserKey1.ToString()
                            + " ●[UserKey2]" + tOrder.UserKey2.ToString()
                            + " ●[Side]" + tOrder.Side.ToString()
                            + " ●[Side1]" + tOrder.Side1.ToString()
                            + " ●[Side2]" + tOrder.Side2.ToString()
                            + " ●[OrderType]" + tOrder.OrderType.ToString()
                            + " ●[PositionEffect]" + tOrder.PositionEffect.ToString()
                            + " ●[TimeInForce]" + tOrder.TimeInForce.ToString()
                            + " ●[Price]" + tOrder.Price.ToString()
                            + " ●[StopPrice]" + tOrder.StopPrice.ToString()
                            + " ●[TouchPrice]" + tOrder.TouchPrice.ToString()
                            + " ●[TouchField]" + tOrder.TouchField.ToString()
                            + " ●[TouchCondition]" + tOrder.TouchCondition.ToString()
                            + " ●[GroupType]" + tOrder.GroupType.ToString()
                            + " ●[GroupID]" + tOrder.GroupID.ToString()
                            + " ●[ExtCommands]" + tOrder.ExtCommands.ToString()
                            + " ●[Synthetic]" + tOrder.Synthetic.ToString()
                            + " ●[SlicedType]" + tOrder.SlicedType.ToString()
                            + " ●[DiscloseQty]" + tOrder.DiscloseQty.ToString()
                            + " ●[Variance]" + tOrder.Variance.ToString()
                            + " ●[SpreadType]" + tOrder.SpreadType.ToString()
                            );
                }

                #endregion
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sends one leg. Options and futures go through NOPFutOpt and the Stadard API, stocks
        /// through NOPStock and the Stock API. Any other symbol prefix sends nothing.
        /// </summary>
        private void NewOrder(OrderData data, int GroupType = 0, string uid = "")
        {
            try
            {
                // Checked again for each leg, so with no account the login dialog appears once for
                // every leg that is sent.
                if (Common.m_trade_account == null)
                {
                    TCoreAPI.DialogWindow dw3 = new TCoreAPI.DialogWindow(true)
                    {
                        Owner = Application.Current.MainWindow,
                        btn_ok = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed },
                        txtBlock1 = { Text = Func.GetResource("OptionTrader.k1409", "Please login account").ToString() }
                    };
                    dw3.ShowDialog();
                    return;
                }

                // Futures and options share this path and the Stadard API. The second branch
                // handles stocks.
                if (data.Symbol.StartsWith("TC.O.") || data.Symbol.StartsWith("TC.F."))
                {
                    TCTradeWrapperAPILib.NOPFutOpt tOrder = new TCTradeWrapperAPILib.NOPFutOpt();

                    tOrder.BrokerID = Common.m_trade_account.BrokerID;
                    tOrder.Account = Common.m_trade_account.Account;
                    tOrder.Symbol = data.Symbol;
                    tOrder.OrderQty = data.OrderQty;
                    tOrder.Strategy = Func.GetResource("App.Name", "").ToString();
                    tOrder.UserKey1 = TCoreAPI.Member.MemberID;
                    tOrder.ExtCommands = "FitOrderFreq=1";

                    JObject jo = new JObject();

                    tOrder.UserKey2 = jo.ToString(Newtonsoft.Json.Formatting.None);

                    tOrder.OrderType = data.OrderType;
                    tOrder.Side = data.Side;

                    #region 有效時間

                    tOrder.TimeInForce = data.TimeInForce;

                    #endregion

                    #region 開平倉

                    // Same PositionIndex mapping as NewOrderSpread, including the 401 marker for
                    // the auto choice. For example, a buy leg with index 1 is sent as Open and a
                    // sell leg as CloseYest.
                    int PositionEffect = (int)PositionEffectType.Open;
                    switch (data.PositionIndex)
                    {
                        case 0://開倉
                            PositionEffect = (int)PositionEffectType.Open;
                            break;
                        case 1://自動
                            PositionEffect = 401;
                            break;
                        case 2://平倉
                            PositionEffect = (int)PositionEffectType.AutoClose;
                            break;
                        case 3://平昨倉
                            PositionEffect = (int)PositionEffectType.CloseYest;
                            break;
                        case 4://平今開
                            PositionEffect = (int)PositionEffectType.CoCo;
                            break;
                        case 5://平倉後開倉
                            PositionEffect = (int)PositionEffectType.CloseSurp;
                            break;
                        case 6:
                            PositionEffect = 3;
                            break;
                        case 7://HKATS平倉
                            PositionEffect = (int)PositionEffectType.CloseYest_forHKATS;//10
                            break;
                        case 8://HKATS平倉後開倉
                            PositionEffect = (int)PositionEffectType.CloseYest_forHKATS_then_Open;//11;
                            break;
                    }
                    if (PositionEffect == 401)
                    {
                        if (data.Side == (int)SideType.Buy)
                        {
                            tOrder.PositionEffect = (int)PositionEffectType.Open;
                        }
                        else
                        {
                            tOrder.PositionEffect = (int)PositionEffectType.CloseYest;
                        }
                    }
                    else
                    {
                        tOrder.PositionEffect = PositionEffect;
                    }

                    #endregion

                    // The capability text for the leg's own symbol, uppercased so the Contains
                    // checks below match regardless of case.
                    string ret = AccountSelector.TradeAPI.GetOrderTypeMatrix(tOrder.BrokerID, tOrder.Account, tOrder.Symbol, 0).ToUpper();
                    Func.SystemLogger(LogStatus.Status12, this, "GetOrderTypeMatrix" + " BrokerID=" + tOrder.BrokerID + " Account=" + tOrder.Account + " Symbol=" + tOrder.Symbol + " ret=" + ret);

                    #region 觸發與停損

                    // A market order (1) leaves Price unset on this path, since nothing filled it
                    // before the switch.
                    switch (tOrder.OrderType)
                    {
                        case 1://市價
                            break;

                        // The row's limit price text is converted with the leg's tick rules into
                        // the long value the trade API takes.
                        case 2://限價
                            tOrder.Price = ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            break;

                        case 3://停損
                            if (ret.Contains("STOP:"))
                            {
                                tOrder.Synthetic = (int)SyntheticType.No;
                            }
                            else
                            {
                                tOrder.Synthetic = (int)SyntheticType.Yes;
                            }
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;

                        case 4://停損限價
                            if (ret.Contains("STOPLIMIT:") || ret.Contains("STOP_LIMIT:") || ret.Contains("STPLMT:"))
                            {
                                tOrder.Synthetic = (int)SyntheticType.No;
                            }
                            else
                            {
                                tOrder.Synthetic = (int)SyntheticType.Yes;
                            }
                            tOrder.Price = ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 300://被套牢
                            tOrder.OrderType = 3;
                            tOrder.Synthetic = (int)SyntheticType.Yes;
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 400://停損市
                            tOrder.OrderType = 4;
                            tOrder.Synthetic = (int)SyntheticType.Yes;
                            tOrder.Price = ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 7:
                            {
                                long tprice = ConvertToTrade(data.Symbol, data.StopPrice);
                                tOrder.TouchPrice = tprice.ToString();
                                tOrder.TouchField = 1;//LTP
                                if (data.Side == Define.SIDE.Buy)
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LargeEqual;
                                }
                                else
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LessEqual;
                                }
                            }
                            break;
                        case 8:
                            {
                                long tprice = ConvertToTrade(data.Symbol, data.StopPrice);
                                tOrder.TouchPrice = tprice.ToString();
                                long tprice2 = ConvertToTrade(data.Symbol, data.LimitPrice);
                                tOrder.Price = tprice2.ToString();
                                tOrder.TouchField = 1;//LTP
                                if (data.Side == Define.SIDE.Buy)
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LargeEqual;
                                }
                                else
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LessEqual;
                                }
                            }
                            break;
                        // Same fallback as NewOrderSpread. Without HIT support a buy becomes a
                        // limit at ASK+0T and a sell a limit at BID+0T. A side that is neither
                        // gets no price here.
                        case 10:
                            if (!ret.Contains("HIT:"))
                            {
                                tOrder.OrderType = 2;
                                if (tOrder.Side == Define.SIDE.Buy)
                                {
                                    tOrder.Price = "ASK+0T";
                                }
                                else if (tOrder.Side == Define.SIDE.Sell)
                                {
                                    tOrder.Price = "BID+0T";
                                }
                            }
                            break;

                        case 11:
                            if (!ret.Contains("JOIN:"))
                            {
                                tOrder.OrderType = 2;
                                if (tOrder.Side == Define.SIDE.Buy)
                                {
                                    tOrder.Price = "BID+0T";
                                }
                                else if (tOrder.Side == Define.SIDE.Sell)
                                {
                                    tOrder.Price = "ASK+0T";
                                }
                            }
                            break;

                        case 15:
                            if (!ret.Contains("MID:"))
                            {
                                tOrder.OrderType = 2;
                                tOrder.Price = "MID+0T";
                            }
                            break;
                        // Sent as a limit whose price string names the last trade instead of a
                        // converted number.
                        case 699:
                            tOrder.OrderType = 2;
                            tOrder.Price = "LAST+0T";
                            break;
                    }

                    #endregion

                    #region 分批委託

                    // For example, a disclose of 5 is sent as 5 with type 0 and as -5 with type 1.
                    if (data.EnableIceberg)
                    {
                        tOrder.SlicedType = 4;
                        if (data.DiscloseQtyType == 0)
                        {
                            tOrder.DiscloseQty = (data.DiscloseQty);
                        }
                        else
                        {
                            tOrder.DiscloseQty = -(data.DiscloseQty);
                        }
                    }

                    #endregion

                    #region 組合委託

                    // An explicit group type with a uid takes priority. Otherwise, grouped legs
                    // use the uid, quantity and strike stored by btn_submit_Click for their group
                    // header.
                    if (GroupType != 0 && uid != "")
                    {
                        tOrder.GroupType = GroupType;
                        tOrder.GroupID = uid;
                    }
                    else if (data.Group > 0)
                    {
                        // Missing dictionary entries fall back to "", 0 and "", and any of them
                        // keeps the GroupID from being built.
                        string uID = "";
                        if (dict_uid.ContainsKey(data.Group))
                        {
                            uID = dict_uid[data.Group];
                        }
                        int qty = 0;
                        if (dict_qty.ContainsKey(data.Group))
                        {
                            qty = dict_qty[data.Group];
                        }
                        string price = "";
                        if (dict_price.ContainsKey(data.Group))
                        {
                            price = dict_price[data.Group];
                        }

                        // The GroupID string is built only if the header was recorded with a uid,
                        // a non-zero quantity and a strike. Even so, GroupType is set to 1 for any
                        // data.Group > 0. The QTY sign follows the leg side, for example a sell of
                        // 3 gives QTY=-3.
                        if (uID != "" && qty != 0 && price != "")
                        {
                            tOrder.GroupID = "GROUPID=" + uID + "|STRATEGY=" + data.StrategyNo + "|QTY=" + (data.Side == Define.SIDE.Buy ? qty : -qty) + "|PRICE=" + price;
                        }
                        tOrder.GroupType = 1;
                    }

                    #endregion

                    #region 委託量 & 數量試算

                    // A zero or negative quantity sends nothing and shows nothing.
                    int OrderQty = data.OrderQty;
                    if (OrderQty > 0)
                    {
                        tOrder.OrderQty = OrderQty;

                        // Sent through the Stadard API, and the full request is logged with the
                        // return code.
                        int ret2 = AccountSelector.TradeAPI.NewOrder2((int)APIOrderType.Stadard, tOrder);
                        Func.SystemLogger(LogStatus.Status12, this, "[New Order] ret=" + ret2
                            + " ●[Symbol]" + tOrder.Symbol.ToString()
                            + " ●[BrokerID]" + tOrder.BrokerID.ToString()
                            + " ●[Account]" + tOrder.Account.ToString()
                            + " ●[OrderQty]" + tOrder.OrderQty.ToString()
                            + " ●[UserKey1]" + tOrder.UserKey1.ToString()
                            + " ●[UserKey2]" + tOrder.UserKey2.ToString()
                            + " ●[Side]" + tOrder.Side.ToString()
                            + " ●[OrderType]" + tOrder.OrderType.ToString()
                            + " ●[PositionEffect]" + tOrder.PositionEffect.ToString()
                            + " ●[TimeInForce]" + tOrder.TimeInForce.ToString()
                            + " ●[Price]" + tOrder.Price.ToString()
                            + " ●[StopPrice]" + tOrder.StopPrice.ToString()
                            + " ●[TouchPrice]" + tOrder.TouchPrice.ToString()
                            + " ●[TouchField]" + tOrder.TouchField.ToString()
                            + " ●[TouchCondition]" + tOrder.TouchCondition.ToString()
                            + " ●[GroupType]" + tOrder.GroupType.ToString()
                            + " ●[GroupID]" + tOrder.GroupID.ToString()
                            + " ●[ExtCommands]" + tOrder.ExtCommands.ToString()
                            + " ●[Synthetic]" + tOrder.Synthetic.ToString()
                            + " ●[SlicedType]" + tOrder.SlicedType.ToString()
                            + " ●[DiscloseQty]" + tOrder.DiscloseQty.ToString()
                            + " ●[Variance]" + tOrder.Variance.ToString()
                            );
                        // A negative NewOrder2 result is an error code. It is turned into a
                        // message and shown modally.
                        if (ret2 < 0)
                        {
                            // GetNewOrderErrorMsg turns the code into text, which is logged and
                            // then shown in a dialog owned by parent_window or the main window.
                            // ShowDialog blocks, so the next leg is sent only after the user
                            // closes this dialog.
                            string msg = TCoreAPI.Util.GetNewOrderErrorMsg(ret2);
                            Func.SystemLogger(LogStatus.Status12, this, "[New Order] error message = " + msg);
                            TCoreAPI.DialogWindow DialogWindow_Set = new TCoreAPI.DialogWindow(false);

                            if (parent_window != null)
                            {
                                DialogWindow_Set.Owner = parent_window;
                            }
                            else
                            {
                                DialogWindow_Set.Owner = Application.Current.MainWindow;
                            }

                            DialogWindow_Set.txtBlock1.Text = msg;
                            DialogWindow_Set.btn_no.Visibility = Visibility.Collapsed;
                            DialogWindow_Set.ShowDialog();
                        }
                    }

                    #endregion
                }
                else if (data.Symbol.StartsWith("TC.S."))
                {
                    // Stocks use the stock order object. The log below carries no PositionEffect
                    // or touch fields for it.
                    TCTradeWrapperAPILib.NOPStock tOrder = new TCTradeWrapperAPILib.NOPStock();

                    tOrder.BrokerID = Common.m_trade_account.BrokerID;
                    tOrder.Account = Common.m_trade_account.Account;
                    tOrder.Symbol = data.Symbol;
                    tOrder.OrderQty = data.OrderQty;
                    tOrder.Strategy = Func.GetResource("App.Name", "").ToString();
                    tOrder.UserKey1 = TCoreAPI.Member.MemberID;
                    tOrder.ExtCommands = "FitOrderFreq=1";

                    JObject jo = new JObject();

                    tOrder.UserKey2 = jo.ToString(Newtonsoft.Json.Formatting.None);

                    tOrder.OrderType = data.OrderType;
                    tOrder.Side = data.Side;
                   
                    #region 有效時間

                    tOrder.TimeInForce = data.TimeInForce;

                    #endregion

                    string ret = AccountSelector.TradeAPI.GetOrderTypeMatrix(tOrder.BrokerID, tOrder.Account, tOrder.Symbol, 0).ToUpper();
                    Func.SystemLogger(LogStatus.Status12, this, "GetOrderTypeMatrix" + " BrokerID=" + tOrder.BrokerID + " Account=" + tOrder.Account + " Symbol=" + tOrder.Symbol + " ret=" + ret);

                    #region 觸發與停損

                    // Unlike the futures path, the market case here can stop the send after asking
                    // the user.
                    switch (tOrder.OrderType)
                    {
                        case 1://市價
                            // Stocks check market-order support again here. The check in
                            // btn_submit_Click stops at the first market-order leg, so this covers
                            // the rest.
                            string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(tOrder.BrokerID, tOrder.Account, tOrder.Symbol, 6).ToUpper();
                            Func.SystemLogger(LogStatus.Status12, this, "GetOrderTypeMatrix" + " BrokerID=" + tOrder.BrokerID + " Account=" + tOrder.Account + " Symbol=" + tOrder.Symbol + " canMarket=" + canMarket);
                            if (canMarket.ToUpper() == "FALSE")
                            {
                                // The dialog names this leg's symbol, since it concerns a single
                                // leg.
                                string symbol = TCoreAPI.Util.GetSymbolName(tOrder.Symbol);
                                var w = TCoreAPI.Util.ShowDialogMessage(OrderSetType.Market, symbol, Window.GetWindow(this));

                                // Sending stops only when the dialog returned false. A null
                                // DialogResult lets the order continue.
                                if (w.DialogResult != null && w.DialogResult == false)
                                {
                                    return;
                                }
                            }
                            break;

                        case 2://限價
                            tOrder.Price = ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            break;

                        case 3://停損
                            if (ret.Contains("STOP:"))
                            {
                                tOrder.Synthetic = (int)SyntheticType.No;
                            }
                            else
                            {
                                tOrder.Synthetic = (int)SyntheticType.Yes;
                            }
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;

                        case 4://停損限價
                            if (ret.Contains("STOPLIMIT:") || ret.Contains("STOP_LIMIT:") || ret.Contains("STPLMT:"))
                            {
                                tOrder.Synthetic = (int)SyntheticType.No;
                            }
                            else
                            {
                                tOrder.Synthetic = (int)SyntheticType.Yes;
                            }
                            tOrder.Price = ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 300://被套牢
                            tOrder.OrderType = 3;
                            tOrder.Synthetic = (int)SyntheticType.Yes;
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 400://停損市
                            tOrder.OrderType = 4;
                            tOrder.Synthetic = (int)SyntheticType.Yes;
                            tOrder.Price = ConvertToTrade(data.Symbol, data.LimitPrice).ToString();
                            tOrder.StopPrice = ConvertToTrade(data.Symbol, data.StopPrice).ToString();
                            break;
                        case 7:
                            {
                                long tprice = ConvertToTrade(data.Symbol, data.StopPrice);
                                tOrder.TouchPrice = tprice.ToString();
                                tOrder.TouchField = 1;//LTP
                                if (data.Side == Define.SIDE.Buy)
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LargeEqual;
                                }
                                else
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LessEqual;
                                }
                            }
                            break;
                        case 8:
                            {
                                long tprice = ConvertToTrade(data.Symbol, data.StopPrice);
                                tOrder.TouchPrice = tprice.ToString();
                                long tprice2 = ConvertToTrade(data.Symbol, data.LimitPrice);
                                tOrder.Price = tprice2.ToString();
                                tOrder.TouchField = 1;//LTP
                                if (data.Side == Define.SIDE.Buy)
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LargeEqual;
                                }
                                else
                                {
                                    tOrder.TouchCondition = (int)TouchCondition.LessEqual;
                                }
                            }
                            break;
                        case 10:
                            if (!ret.Contains("HIT:"))
                            {
                                tOrder.OrderType = 2;
                                if (tOrder.Side == (int)SideType.Buy)
                                {
                                    tOrder.Price = "ASK+0T";
                                }
                                else if (tOrder.Side == (int)SideType.Sell)
                                {
                                    tOrder.Price = "BID+0T";
                                }
                            }
                            break;

                        case 11:
                            if (!ret.Contains("JOIN:"))
                            {
                                tOrder.OrderType = 2;
                                if (tOrder.Side == (int)SideType.Buy)
                                {
                                    tOrder.Price = "BID+0T";
                                }
                                else if (tOrder.Side == (int)SideType.Sell)
                                {
                                    tOrder.Price = "ASK+0T";
                                }
                            }
                            break;

                        case 15:
                            if (!ret.Contains("MID:"))
                            {
                                tOrder.OrderType = 2;
                                tOrder.Price = "MID+0T";
                            }
                            break;
                        case 699:
                            tOrder.OrderType = 2;
                            tOrder.Price = "LAST+0T";
                            break;
                    }

                    #endregion

                    #region 分批委託

                    if (data.EnableIceberg)
                    {
                        tOrder.SlicedType = 4;
                        if (data.DiscloseQtyType == 0)
                        {
                            tOrder.DiscloseQty = (data.DiscloseQty);
                        }
                        else
                        {
                            tOrder.DiscloseQty = -(data.DiscloseQty);
                        }
                    }

                    #endregion

                    #region 組合委託

                    // Same grouping rules as the futures path, including GroupType 1 for any
                    // positive Group.
                    if (GroupType != 0 && uid != "")
                    {
                        tOrder.GroupType = GroupType;
                        tOrder.GroupID = uid;
                    }
                    else if (data.Group > 0)
                    {
                        string uID = "";
                        if (dict_uid.ContainsKey(data.Group))
                        {
                            uID = dict_uid[data.Group];
                        }
                        int qty = 0;
                        if (dict_qty.ContainsKey(data.Group))
                        {
                            qty = dict_qty[data.Group];
                        }
                        string price = "";
                        if (dict_price.ContainsKey(data.Group))
                        {
                            price = dict_price[data.Group];
                        }

                        if (uID != "" && qty != 0 && price != "")
                        {
                            tOrder.GroupID = "GROUPID=" + uID + "|STRATEGY=" + data.StrategyNo + "|QTY=" + (data.Side == Define.SIDE.Buy ? qty : -qty) + "|PRICE=" + price;
                        }
                        tOrder.GroupType = 1;
                    }

                    #endregion

                    #region 委託量 & 數量試算

                    int OrderQty = data.OrderQty;
                    if (OrderQty > 0)
                    {
                        tOrder.OrderQty = OrderQty;

                        // Stocks go through the Stock API type instead of Stadard. A negative
                        // result is handled the same way as for futures.
                        int ret2 = AccountSelector.TradeAPI.NewOrder2((int)APIOrderType.Stock, tOrder);
                        Func.SystemLogger(LogStatus.Status12, this, "[New Order] ret=" + ret2
                            + " ●[Symbol]" + tOrder.Symbol.ToString()
                            + " ●[BrokerID]" + tOrder.BrokerID.ToString()
                            + " ●[Account]" + tOrder.Account.ToString()
                            + " ●[OrderQty]" + tOrder.OrderQty.ToString()
                            + " ●[UserKey1]" + tOrder.UserKey1.ToString()
                            + " ●[UserKey2]" + tOrder.UserKey2.ToString()
                            + " ●[Side]" + tOrder.Side.ToString()
                            + " ●[OrderType]" + tOrder.OrderType.ToString()
                            + " ●[TimeInForce]" + tOrder.TimeInForce.ToString()
                            + " ●[Price]" + tOrder.Price.ToString()
                            + " ●[StopPrice]" + tOrder.StopPrice.ToString()
                            + " ●[GroupType]" + tOrder.GroupType.ToString()
                            + " ●[GroupID]" + tOrder.GroupID.ToString()
                            + " ●[ExtCommands]" + tOrder.ExtCommands.ToString()
                            + " ●[Synthetic]" + tOrder.Synthetic.ToString()
                            + " ●[SlicedType]" + tOrder.SlicedType.ToString()
                            + " ●[DiscloseQty]" + tOrder.DiscloseQty.ToString()
                            + " ●[Variance]" + tOrder.Variance.ToString()
                            );
                        if (ret2 < 0)
                        {
                            string msg = TCoreAPI.Util.GetNewOrderErrorMsg(ret2);
                            Func.SystemLogger(LogStatus.Status12, this, "[New Order] error message = " + msg);
                            TCoreAPI.DialogWindow DialogWindow_Set = new TCoreAPI.DialogWindow(false);

                            if (parent_window != null)
                            {
                                DialogWindow_Set.Owner = parent_window;
                            }
                            else
                            {
                                DialogWindow_Set.Owner = Application.Current.MainWindow;
                            }

                            DialogWindow_Set.txtBlock1.Text = msg;
                            DialogWindow_Set.btn_no.Visibility = Visibility.Collapsed;
                            DialogWindow_Set.ShowDialog();
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 顯示商品內容
        /// <summary>
        /// Rebuilds the description panel from the current rows. It is called from the description
        /// message and after a mode switch.
        /// </summary>
        private void SetSetOrderBoxDescriptionText()
        {
            try
            {
                // Clearing first keeps lines from piling up, since SetDescriptionText only
                // appends.
                wrapPanel.Children.Clear();

                // Single mode writes one line per non-zero leg. Spread mode writes one line for
                // all rows, and only if the first row has a quantity.
                if (Common.newOrderType == 0)
                {
                    foreach (OrderData od in orderDatas)
                    {
                        if (od.OrderQty != 0)
                        {
                            SetDescriptionText(od, null);
                        }
                    }
                }
                else
                {
                    // A copy is passed because SetDescriptionText removes spread rows from the
                    // list it receives, while orderDatas itself must keep the spread row.
                    List<OrderData> temp_orderData = new List<OrderData>();
                    foreach (OrderData od in orderDatas)
                    {
                        temp_orderData.Add(od);
                    }
                    // In spread mode orderDatas[0] is the spread row. An empty box throws here,
                    // and the catch logs it, leaving the panel empty.
                    if (orderDatas[0].OrderQty != 0)
                    {
                        SetDescriptionText(null, temp_orderData);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A null list means the box is cleared: all rows and description lines are removed, and no
        /// totals are recomputed.
        /// </summary>
        private void AddOrderData(List<OrderData> list)
        {
            try
            {
                if (list != null)
                {
                    #region 試算總額

                    // In single mode each non-zero leg's OrderQty is reset to Qty before it is
                    // added. list_asknew is built here but not read afterward.
                    if (Common.newOrderType == 0)
                    {
                        List<string> list_asknew = new List<string>();

                        if (Common.m_trade_account != null)
                        {
                            list_asknew.Add(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account);

                            if (AccountSelector.accountGroupDetail.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                            {
                                foreach (string str in AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account])
                                {
                                    if (!list_asknew.Contains(str))
                                    {
                                        list_asknew.Add(str);
                                    }
                                }
                            }
                        }

                        // Rows with zero OrderQty are dropped, and the rest are added in list
                        // order.
                        foreach (OrderData od in list)
                        {
                            // For example, a leg with Qty 3 and OrderQty 1 is added with OrderQty
                            // 3, while a leg with OrderQty 0 is skipped even though its Qty is 3.
                            if (od.OrderQty != 0)
                            {
                                //下單口數
                                od.OrderQty = od.Qty;
                                od.EnableOrderType2 = false;
                                od.SetShowPrice(true, true);

                                // Price edits on the leg recalculate points and margin.
                                od.PriceChanged_Ins += UpdatePointAndMargin;
                                orderDatas.Add(od);
                                SetDescriptionText(od, null);
                            }
                        }
                    }
                    else
                    {
                        // In spread mode this message does not touch the grid rows, because those
                        // rows are built by ChangeNewOrderTypeSetting.
                        List<OrderData> temp_orderData = new List<OrderData>();
                        foreach (OrderData od in list)
                        {
                            temp_orderData.Add(od);
                        }
                        // Spread mode adds no rows here and only writes the description.
                        // temp_orderData[0] assumes the list is not empty.
                        if (temp_orderData[0].OrderQty != 0)
                        {
                            SetDescriptionText(null, temp_orderData);
                        }
                    }

                    // Refreshes column 9 for the newly added rows before the totals are shown.
                    ShowHidePriceColumn();
                    {
                        // Same formula as CalcCost: cost plus market value plus the parsed margin.
                        decimal total_cost = Common.CalcCost(orderDatas);

                        decimal total_market = Common.CalcMarketValue(orderDatas.ToList());

                        //計算預估保證金
                        decimal total_equity = 0;
                        // sodata.Equity still holds the value from the previous
                        // UpdatePointAndMargin call, since that call comes after this block. Text
                        // that does not parse counts as 0.
                        decimal.TryParse(sodata.Equity, out total_equity);

                        // Shown total = cost + market value + estimated margin. sodata.Equity is
                        // the "N"-formatted text from UpdatePointAndMargin, parsed back here. A
                        // non-negative total uses k1017, a negative one k10171, and both show the
                        // absolute value.
                        decimal total_temp = total_cost + total_market + total_equity;
                        if (total_temp >= 0)
                        {
                            text_cost.Text = Func.GetResource("OptionTrader.k1017", "").ToString().Replace("[money]", Math.Abs(total_temp).ToString("N"));
                        }
                        else
                        {
                            text_cost.Text = Func.GetResource("OptionTrader.k10171", "").ToString().Replace("[money]", Math.Abs(total_temp).ToString("N"));
                        }
                    }
                    #endregion

                    // Recomputes cost, margin and market value into sodata for the rows now
                    // present.
                    UpdatePointAndMargin();
                }
                else
                {
                    orderDatas.Clear();
                    wrapPanel.Children.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 訊息

        /// <summary>
        /// Called by the framework for each registered group. Group carries the group name and
        /// MsgData the payload, which only the add-data groups read.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {

                // The order matters: UpdatePointAndMargin refreshes sodata.Equity before CalcCost
                // parses it.
                if (Group.ToString() == "OptionTrader_SetOrderBoxDescriptionText_OrderBox")
                {
                    SetSetOrderBoxDescriptionText();
                    UpdatePointAndMargin();
                    CalcCost();
                }
                else if (Group.ToString() == "OptionTrader_AddOrderData" || Group.ToString() == "OptionTrader_AddOrderData2")
                {
                    // A payload that is not a List<OrderData> becomes null, and AddOrderData
                    // treats null as a request to clear the box.
                    List<OrderData> list = MsgData as List<OrderData>;
                    AddOrderData(list);
                    // Sliced settings are applied after the rows are added, because
                    // LoadSlicedSetting works on orderDatas.
                    LoadSlicedSetting();
                }
                else if (Group.ToString() == "OptionTrader_CalcCost")
                {
                    CalcCost();
                }
                else if (Group.ToString() == "OptionTrader_ShowHidePriceColumn_OrderBox")
                {
                    ShowHidePriceColumn();
                }
                else if (Group.ToString() == "OptionTrader_UpdateMarginData")
                {
                    // A margin message only schedules a refresh. The recalculation happens 500 ms
                    // later on the timer thread.
                    StartUpdateMarginTimer();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Recomputes the total-cost line from the rows and from the last margin text in
        /// sodata.Equity.
        /// </summary>
        private void CalcCost()
        {
            try
            {
                decimal total_cost = Common.CalcCost(orderDatas);

                decimal total_market = Common.CalcMarketValue(orderDatas.ToList());

                //計算預估保證金
                decimal total_equity = 0;
                decimal.TryParse(sodata.Equity, out total_equity);

                // For example, a cost of -500, a market value of 0 and a margin of 300 give -200,
                // shown with the k10171 text as 200.00.
                decimal total_temp = total_cost + total_market + total_equity;
                if (total_temp >= 0)
                {
                    text_cost.Text = Func.GetResource("OptionTrader.k1017", "").ToString().Replace("[money]", Math.Abs(total_temp).ToString("N"));
                }
                else
                {
                    text_cost.Text = Func.GetResource("OptionTrader.k10171", "").ToString().Replace("[money]", Math.Abs(total_temp).ToString("N"));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The column indexes are positions in the grid's column collection, so reordering the XAML
        /// columns changes which column is hidden or resized here.
        /// </summary>
        private void ShowHidePriceColumn()
        {
            try
            {
                // The flag is never cleared inside the loop, so one qualifying leg is enough to
                // show the column.
                bool isExistOrderTypeDefault = false;
                foreach (OrderData od in orderDatas)
                {
                    // Column 9 is shown only while a leg uses a stop or touch type (3, 4, 7, 8,
                    // 300, 400).
                    if (od.OrderType == 3 || od.OrderType == 4 || od.OrderType == 7 || od.OrderType == 8 || od.OrderType == 300 || od.OrderType == 400)
                    {
                        isExistOrderTypeDefault = true;
                    }
                }

                if (isExistOrderTypeDefault)
                {
                    myDataGrid.Columns[9].Visibility = Visibility.Visible;
                }
                else
                {
                    myDataGrid.Columns[9].Visibility = Visibility.Collapsed;
                }

                // Setting the width to 0 and then back to Auto forces the columns to re-measure to
                // their current content.
                myDataGrid.Columns[0].Width = 0;
                myDataGrid.Columns[7].Width = 0;
                myDataGrid.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                myDataGrid.Columns[7].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                myDataGrid.UpdateLayout();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Appends one TextBlock to wrapPanel per call, so callers clear the panel first when
        /// rebuilding. In single mode od must be set and list_od is ignored. In spread mode list_od
        /// must be set, and it is changed in place.
        /// </summary>
        private void SetDescriptionText(OrderData od, List<OrderData> list_od)
        {
            try
            {
                // Group headers (!IsDetail) never get a line.
                if (od != null && !od.IsDetail)
                {
                    return;
                }

                // The branch follows the global Common.newOrderType, not which of the two
                // arguments was passed.
                if (Common.newOrderType == 0)
                {
                    TextBlock text_description = new TextBlock();
                    text_description.TextWrapping = TextWrapping.Wrap;
                    text_description.Margin = new Thickness(3, 1, 3, 1);

                    // An empty CallPut marks a non-option leg: stocks (TC.S.) take k10162 and all
                    // other non-option legs take k10161. Options take k1016.
                    if (od.CallPut == "")
                    {
                        if (od.Symbol.StartsWith("TC.S."))
                        {
                            text_description.Text = Func.GetResource("OptionTrader.k10162", "").ToString();
                        }
                        else
                        {
                            text_description.Text = Func.GetResource("OptionTrader.k10161", "").ToString();
                        }
                    }
                    else
                    {
                        text_description.Text = Func.GetResource("OptionTrader.k1016", "").ToString();
                    }

                    // Stays empty when no suffix matches.
                    string tSetPRIADJ = "";
                    string[] tsymbol = od.Symbol.Split('.');
                    foreach (string tempSetPRIADJ in Common.SetPRIADJ)
                    {
                        // Takes the first SetPRIADJ suffix that the fourth symbol field ends with.
                        // This needs at least four fields in the symbol.
                        if (tsymbol[3].EndsWith(tempSetPRIADJ))
                        {
                            tSetPRIADJ = tempSetPRIADJ;
                            break;
                        }
                    }

                    // SSE uses its own call/put resource keys, k100311 and k100321. The other
                    // placeholders are filled the same way in both branches.
                    if (Common.IsSSE)
                    {
                        text_description.Text = text_description.Text.Replace("[buysell]", od.Side == Define.SIDE.Buy ? Func.GetResource("OptionTrader.k1024", "Buy").ToString() : Func.GetResource("OptionTrader.k1025", "Sell").ToString())
                            .Replace("[qty]", od.OrderQty.ToString()).Replace("[date]", od.EndDate)
                            .Replace("[product]", TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(od.Symbol, tSetPRIADJ))
                            .Replace("[callput]", od.CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k100311", "Call").ToString() : Func.GetResource("OptionTrader.k100321", "Put").ToString());
                    }
                    else
                    {
                        text_description.Text = text_description.Text.Replace("[buysell]", od.Side == Define.SIDE.Buy ? Func.GetResource("OptionTrader.k1024", "Buy").ToString() : Func.GetResource("OptionTrader.k1025", "Sell").ToString())
                            .Replace("[qty]", od.OrderQty.ToString()).Replace("[date]", od.EndDate)
                            .Replace("[product]", TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(od.Symbol, tSetPRIADJ))
                            .Replace("[callput]", od.CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k10031", "Call").ToString() : Func.GetResource("OptionTrader.k10032", "Put").ToString());
                    }

                    wrapPanel.Children.Add(text_description);
                }
                else
                {
                    // For example, a buy leg at 120 and a sell leg at 80 give bidPrice 40 in trade
                    // units. That is at least 0, so the line reads Buy.
                    string side = "";
                    long bidPrice = 0;
                    // Spread rows are removed from list_od, so list_od[0] and [1] below are the
                    // first two real legs. Buy prices add and sell prices subtract. A non-negative
                    // sum reads as Buy.
                    foreach (OrderData od2 in list_od.ToList())
                    {
                        if (od2.IsSpread)
                        {
                            list_od.Remove(od2);
                        }
                        else
                        {
                            long tBidPrice = ConvertToTrade(od2.Symbol, od2.LimitPrice);
                            if (od2.Side == Define.SIDE.Sell)
                            {
                                tBidPrice = -(tBidPrice);
                            }
                            bidPrice = bidPrice + tBidPrice;
                        }
                    }

                    if (bidPrice >= 0)
                    {
                        side = Func.GetResource("OptionTrader.k1024", "Buy").ToString();
                    }
                    else
                    {
                        side = Func.GetResource("OptionTrader.k1025", "Sell").ToString();
                    }

                    // The strategy name comes from a resource keyed by the scenario, such as
                    // Strategy.T5 for scenarioSelect "5". A missing key gives "".
                    string strategy = Func.GetResource("Strategy.T" + Common.scenarioSelect, "").ToString();

                    string tSetPRIADJ = "";
                    // list_od[0] and list_od[1] are the first two real legs after the spread rows
                    // were removed. A spread therefore needs at least two legs; with fewer, this
                    // throws and the catch logs it.
                    string[] tsymbol = list_od[0].Symbol.Split('.');
                    foreach (string tempSetPRIADJ in Common.SetPRIADJ)
                    {
                        if (tsymbol[3].EndsWith(tempSetPRIADJ))
                        {
                            tSetPRIADJ = tempSetPRIADJ;
                            break;
                        }
                    }

                    string tSetPRIADJ2 = "";
                    string[] tsymbol2 = list_od[1].Symbol.Split('.');
                    foreach (string tempSetPRIADJ in Common.SetPRIADJ)
                    {
                        if (tsymbol2[3].EndsWith(tempSetPRIADJ))
                        {
                            tSetPRIADJ2 = tempSetPRIADJ;
                            break;
                        }
                    }

                    // One line covers the whole spread, built from the k1043 template and its
                    // placeholders.
                    TextBlock textBlock = new TextBlock();
                    textBlock.TextWrapping = TextWrapping.Wrap;
                    textBlock.Margin = new Thickness(3, 1, 3, 1);
                    textBlock.Text = Func.GetResource("OptionTrader.k1043", "").ToString();
                    textBlock.Text = textBlock.Text.Replace("[buysell]", side).Replace("[qty]", list_od[0].OrderQty.ToString());
                    // The date comes from the second leg, while the quantity comes from the first.
                    textBlock.Text = textBlock.Text.Replace("[date]", list_od[1].EndDate);
                    textBlock.Text = textBlock.Text.Replace("[product1]", TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(list_od[0].Symbol, tSetPRIADJ));
                    textBlock.Text = textBlock.Text.Replace("[product2]", TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(list_od[1].Symbol, tSetPRIADJ2));
                    textBlock.Text = textBlock.Text.Replace("[callput1]", list_od[0].CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k10031", "Call").ToString() : Func.GetResource("OptionTrader.k10032", "Put").ToString());
                    textBlock.Text = textBlock.Text.Replace("[callput2]", list_od[1].CallPut.ToLower() == "c" ? Func.GetResource("OptionTrader.k10031", "Call").ToString() : Func.GetResource("OptionTrader.k10032", "Put").ToString());
                    textBlock.Text = textBlock.Text.Replace("[strategy]", strategy);
                    wrapPanel.Children.Add(textBlock);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 事件觸發
        /// <summary>
        /// Clicking the bid cell makes the leg a limit order at the current bid.
        /// ChangeOrderTypeByOrderType2 runs before the time in force and the price are set.
        /// </summary>
        private void text_bid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock txtBlock_bid = sender as TextBlock;
            if (txtBlock_bid != null)
            {
                OrderData od = txtBlock_bid.Tag as OrderData;
                od.ChangeOrderTypeByOrderType2();
                // Time in force 1 is set on each click, whatever the leg had before.
                od.TimeInForce = 1;
                od.LimitPrice = od.Bid;
            }
        }
        /// <summary>
        /// Same as the bid handler, but takes the ask price.
        /// </summary>
        private void text_ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock txtBlock_ask = sender as TextBlock;
            if (txtBlock_ask != null)
            {
                OrderData od = txtBlock_ask.Tag as OrderData;
                od.ChangeOrderTypeByOrderType2();
                od.TimeInForce = 1;
                od.LimitPrice = od.Ask;
            }
        }
        /// <summary>
        /// Tag is read through an as cast, so a tag of another type leaves the side unchanged.
        /// </summary>
        private void ComboBox_DropDownOpened_2(object sender, EventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                // The dropdown is closed right away and used as a buy/sell toggle: side 1 becomes
                // 2, and any other side becomes 1.
                cb.IsDropDownOpen = false;
                if (cb.Tag != null)
                {
                    OrderData od = cb.Tag as OrderData;
                    if (od != null)
                    {
                        if (od.Side == Define.SIDE.Buy)
                        {
                            od.Side = 2;
                        }
                        else
                        {
                            od.Side = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
        }
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Blocks the mouse wheel and keys so the selection can only change by clicking.
            e.Handled = true;
        }

        /// <summary>
        /// Every key is swallowed, not only the arrow keys, so the combo box cannot be changed from
        /// the keyboard at all.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The Tag holds the row the button sits on. Removing from the ObservableCollection updates
        /// the grid. The group dictionaries and the description panel are not changed here.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btnDel = sender as Button;
            OrderData od = btnDel.Tag as OrderData;
            if (od != null)
            {
                // Deleting a group header removes every row with the same Group. Deleting a detail
                // row removes only that row.
                if (od.IsDetail)
                {
                    orderDatas.Remove(od);
                }
                else
                {
                    foreach (OrderData od2 in orderDatas.ToList().Cast<OrderData>())
                    {
                        if (od2.Group == od.Group)
                        {
                            orderDatas.Remove(od2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The chosen type is stored on the row and read by the send methods' order-type switch on
        /// submit.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox ComboBox1 = sender as ComboBox;
                if (ComboBox1.SelectedItem != null && ComboBox1.Tag != null)
                {
                    ComboBoxItem item = ComboBox1.SelectedItem as ComboBoxItem;
                    OrderData od = ComboBox1.Tag as OrderData;
                    if (item != null && od != null)
                    {
                        // The item's Tag holds the numeric order type code, and int.Parse throws
                        // if it is not numeric.
                        od.OrderType = int.Parse(item.Tag.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Steps the limit price by one tick up or down. Text that does not parse starts from 0.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int i;

                if (e.Direction == SpinDirection.Increase)
                {
                    i = 1;
                }
                else
                {
                    i = -1;
                }

                // A spinner without an OrderData tag does nothing.
                ButtonSpinner sp = sender as ButtonSpinner;
                if (sp.Tag == null)
                {
                    return;
                }

                OrderData od = sp.Tag as OrderData;
                if (od == null)
                {
                    return;
                }

                // For the spread row, the tick table comes from the first leg in dataobj2,
                // matching how NewOrderSpread converts that row's price.
                if (od.IsSpread)
                {
                    decimal p = 0;
                    decimal.TryParse(od.LimitPrice, out p);
                    decimal p2 = GetPriceByTick((od.dataobj2 as List<OrderData>)[0].Symbol, p, i);
                    // Only a positive result is applied, so stepping down never sets a price of
                    // zero or below.
                    if (p2 > 0)
                    {
                        od.LimitPrice = p2.ToString();
                    }
                }
                else
                {
                    decimal p = 0;
                    decimal.TryParse(od.LimitPrice, out p);
                    decimal p2 = GetPriceByTick(od.Symbol, p, i);
                    if (p2 > 0)
                    {
                        od.LimitPrice = p2.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same stepping for the stop price. There is no spread branch, so the row's own symbol
        /// picks the tick size.
        /// </summary>
        private void buttonSpinner_price_Spin_1(object sender, SpinEventArgs e)
        {
            try
            {

                int i;

                if (e.Direction == SpinDirection.Increase)
                {
                    i = 1;
                }
                else
                {
                    i = -1;
                }

                ButtonSpinner sp = sender as ButtonSpinner;
                if (sp.Tag == null)
                {
                    return;
                }

                OrderData od = sp.Tag as OrderData;
                if (od == null)
                {
                    return;
                }

                decimal p = 0;
                decimal.TryParse(od.StopPrice, out p);
                decimal p2 = GetPriceByTick(od.Symbol, p, i);
                if (p2 > 0)
                {
                    od.StopPrice = p2.ToString();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The toggle is read back right after it is flipped, so the chain code below runs only
        /// when chaining was just turned on.
        /// </summary>
        private void image_chain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OrderData od = (sender as Image).Tag as OrderData;
                // When chaining turns on, DiscloseQtyType is set to -1 and then back, which
                // re-raises its change notification. The other chained legs then copy this leg's
                // iceberg flag.
                od.EnableIcebergChain = !od.EnableIcebergChain;
                if (od.EnableIcebergChain)
                {
                    int type = od.DiscloseQtyType;

                    od.DiscloseQtyType = -1;
                    od.DiscloseQtyType = type;

                    if (od.EnableIcebergChain)
                    {
                        foreach (OrderData od2 in orderDatas)
                        {
                            if (od2 != od && od2.EnableIcebergChain)
                            {
                                od2.EnableIceberg = od.EnableIceberg;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the clicked leg is chained, every other chained leg copies both its iceberg flag
        /// and its disclose type. Legs that are not chained are left alone.
        /// </summary>
        private void checkBox_enableIceberg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OrderData od = (sender as CheckBox).Tag as OrderData;
                if (od.EnableIcebergChain)
                {
                    foreach (OrderData od2 in orderDatas)
                    {
                        if (od2 != od && od2.EnableIcebergChain)
                        {
                            od2.EnableIceberg = od.EnableIceberg;
                            od2.DiscloseQtyType = od.DiscloseQtyType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Passes a new disclose quantity from one chained leg to the other chained legs that have
        /// iceberg enabled.
        /// </summary>
        private void intUpDown_discloseQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            try
            {
                OrderData od = ((sender as IntegerUpDown).Tag as OrderData);
                if (od != null && od.EnableIcebergChain)
                {
                    foreach (OrderData od2 in orderDatas)
                    {
                        if (od2 != od && od2.EnableIcebergChain && od2.EnableIceberg)
                        {
                            // When the two legs' types differ, nothing is copied. The cast
                            // truncates: 25 with increment 10 becomes 12 for a leg with increment
                            // 5, since 12.5 is cut to 12.
                            if (od2.DiscloseQtyType == 0 && od.DiscloseQtyType == 0)
                            {
                                // Type-0 disclose quantities are scaled by the ratio of the
                                // increments. For example, 20 with increment 10 becomes 10 for a
                                // leg with increment 5. Type 1 copies the value as is.
                                od2.DiscloseQty = (int)((double)od.DiscloseQty * od2.DiscloseQtyIncrement / od.DiscloseQtyIncrement);
                            }
                            else if (od2.DiscloseQtyType == 1 && od.DiscloseQtyType == 1)
                            {
                                od2.DiscloseQty = od.DiscloseQty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Reads only the radio buttons and Common.newOrderType, never sender or e.
        /// </summary>
        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switching to the mode that is already active does nothing.
                if (radioBtn_single.IsChecked == true)
                {
                    if (Common.newOrderType == 0)
                    {
                        return;
                    }
                    else
                    {
                        Common.newOrderType = 0;
                    }
                }
                else
                {
                    if (Common.newOrderType == 1)
                    {
                        return;
                    }
                    else
                    {
                        Common.newOrderType = 1;
                    }
                }

                // The rows are reshaped first and support is checked afterward. If the check
                // fails, the recursive call switches back and rebuilds the single-leg rows.
                ChangeNewOrderTypeSetting();

                // Only the switch into spread mode is checked against the trade API. Switching
                // back to single mode needs no check.
                if (Common.newOrderType == 1)
                {
                    foreach (OrderData od in orderDatas)
                    {
                        // Query code 0 asks for the capability string. A missing trade account
                        // throws here, and the outer catch logs it with the mode already switched.
                        string canMarket = AccountSelector.TradeAPI.GetOrderTypeMatrix(Common.m_trade_account.BrokerID, Common.m_trade_account.Account, od.Symbol, 0).ToUpper();
                        Func.SystemLogger(LogStatus.Status12, this, "[radioBtn_Click] GetOrderTypeMatrix" + " BrokerID=" + Common.m_trade_account.BrokerID + " Account=" + Common.m_trade_account.Account + " Symbol=" + od.Symbol + " ret=" + canMarket);
                        // An empty capability string means combined orders are not supported. The
                        // choice goes back to single mode, and the recursive call with null
                        // arguments rebuilds the single-leg rows.
                        if (canMarket == "")
                        {
                            TCoreAPI.DialogWindow DialogWindow_Set = new TCoreAPI.DialogWindow(false);

                            var parent = Window.GetWindow(this);
                            DialogWindow_Set.Owner = parent;

                            DialogWindow_Set.btn_no.Visibility = Visibility.Collapsed;
                            DialogWindow_Set.txtBlock1.Text = Func.GetResource("OptionTrader.k1412", "Not support this order.").ToString();
                            DialogWindow_Set.ShowDialog();

                            // Setting IsChecked from code does not raise Click, which is why the
                            // handler is called directly.
                            radioBtn_single.IsChecked = true;
                            radioBtn_Click(null, null);
                            return;
                        }
                    }
                }

                // Rebuilds the description lines and totals for whatever rows the mode now holds.
                SetSetOrderBoxDescriptionText();
                UpdatePointAndMargin();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reshapes orderDatas for the current Common.newOrderType. Single mode rebuilds one row
        /// per analysis leg. Spread mode adjusts the legs and inserts a synthetic spread row at
        /// index 0.
        /// </summary>
        private void ChangeNewOrderTypeSetting()
        {
            try
            {
                if (Common.newOrderType == 0)
                {
                    // Rebuilds the single-leg rows from scratch, using fresh copies of the
                    // analysis legs in Common.orderDatas. The constructor's quantity arguments are
                    // 0, so Qty and OrderQty are copied right after construction.
                    orderDatas.Clear();
                    List<OrderData> list_tempOrderData = new List<OrderData>();
                    foreach (OrderData od in Common.orderDatas.ToList().Cast<OrderData>())
                    {
                        if (od.IsAnalysis)
                        {
                            string strikePrice_SetPRIADJ = od.StrikePrice_SetPRIADJ;
                            OrderData tempOrderData = new OrderData(od.Symbol, od.Name, od.SecurityName, od.Side, od.Price, od.AvgPrice, 0, strikePrice_SetPRIADJ, od.CallPut, od.EndDate, od.IV, od.BIV, od.SIV, od.Delta, od.Gamma, od.Theta, od.Vega, od.Bid, od.Ask, od.TradingPrice, od.BidVolume, od.AskVolume, od.Position, od.ReferencePrice, od.IsDetail, od.StrategyNo, od.HV20, od.PIV, 0);
                            tempOrderData.Mid = od.Mid;
                            // The copy is marked IsOrderBox, and its dataobj points at the copy
                            // itself rather than at the source leg.
                            tempOrderData.IsOrderBox = true;
                            tempOrderData.dataobj = tempOrderData;
                            tempOrderData.Qty = od.Qty;
                            tempOrderData.OrderQty = od.OrderQty;
                            tempOrderData.Margin = od.Margin;
                            tempOrderData.OrderType = od.OrderType;
                            tempOrderData.OrderType2 = od.OrderType2;
                            tempOrderData.OrderTypeIndex = od.OrderTypeIndex;
                            tempOrderData.PositionEffect = od.PositionEffect;
                            tempOrderData.PositionIndex = od.PositionIndex;
                            tempOrderData.TimeInForce = od.TimeInForce;
                            // The order-type-2 combo is enabled again, undoing the lock that
                            // spread mode puts on CZCE legs.
                            tempOrderData.EnableOrderType2ComboBox = true;
                            list_tempOrderData.Add(tempOrderData);
                        }
                    }

                    // AddOrderData keeps only rows with OrderQty != 0, so legs copied with a zero
                    // quantity are dropped here.
                    AddOrderData(list_tempOrderData);

                    //放開交易方式
                    foreach (OrderData od in orderDatas)
                    {
                        // Single mode shows the MID/HIT/JOIN choices again that spread mode hid.
                        od.OrderType2Visibility_MID = Visibility.Visible;
                        od.OrderType2Visibility_HIT = Visibility.Visible;
                        od.OrderType2Visibility_JOIN = Visibility.Visible;
                    }
                }
                else
                {
                    // Only builds the spread row when none exists yet. This keeps a second TC.O2
                    // row from being inserted when spread mode is selected again.
                    bool isNotCanSpread = true;
                    // Only IsSpread on the existing rows is checked. The leg adjustments below run
                    // only when the spread row is being built.
                    foreach (OrderData od in orderDatas)
                    {
                        if (od.IsSpread)
                        {
                            isNotCanSpread = false;
                            break;
                        }
                    }

                    if (isNotCanSpread)
                    {
                        foreach (OrderData od in orderDatas)
                        {
                            if (od.IsAnalysis)
                            {
                                // Only CZCE option legs whose StrategyNo is in this list are
                                // reshaped here. Each such leg is limited to the Days
                                // time-in-force item, has ROD hidden and IOC/FOK shown, and gets
                                // its side and order-type-2 selectors locked.
                                string[] sNotComboLegType = new string[] { "5","11","12", "6","104","105","106" };
                                if (od.Symbol.StartsWith("TC.O.CZCE") && sNotComboLegType.Contains(od.StrategyNo))
                                {
                                    od.ChangeOrderTypeByOrderType2();
                                    foreach (ComboBoxItem cbItem in od.OrderTypeList)
                                    {
                                        // The comparison is on each item's Tag text, so every item
                                        // whose tag is not the Days value is hidden. Items are
                                        // hidden, not removed.
                                        if (cbItem.Tag.ToString() != ((int)TimeInForceType.Days).ToString())
                                        {
                                            cbItem.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    od.RODVisibility = Visibility.Collapsed;
                                    od.IOCVisibility = Visibility.Visible;
                                    od.FOKVisibility = Visibility.Visible;
                                    od.TimeInForce = (int)TimeInForceType.Days;
                                    od.EnableBuySell = false;
                                    od.EnableOrderType2ComboBox = false;
                                }

                                od.SetShowPrice(true, true);
                                // Called once per analysis leg, so after the loop the column's
                                // visibility reflects all rows.
                                ShowHidePriceColumn();
                                od.Notify("EnableLimitPrice");
                                od.Notify("OrderTypeVisibility");
                                od.Notify("TimeInForceVisibility");
                                od.Notify("PositionEffectVisibility");
                                od.Notify("IcebergVisibility");
                            }
                        }

                        // These accumulate signed sums in the trade units returned by
                        // ConvertToTrade.
                        int side = 0;
                        string symbol = "";
                        long TradingPrice = 0;
                        long LimitPrice = 0;
                        long Bid = 0;
                        long Ask = 0;
                        foreach (OrderData od in orderDatas)
                        {
                            if (od.IsAnalysis)
                            {
                                // An empty symbol marks the first analysis leg.
                                if (symbol == "")
                                {
                                    // Builds the combined spread symbol. The first leg gives
                                    // "TC.O2." plus its own fields from index 2 on. Each later leg
                                    // appends "^" plus its fields from index 3 on. For example,
                                    // legs A.B.X.Y.Z and A.B.X.Y2.Z2 give "TC.O2.X.Y.Z^Y2.Z2".
                                    symbol = "TC.O2";
                                    string[] symbolArry = od.Symbol.Split('.');
                                    for (int i = 2; i < symbolArry.Length; i++)
                                    {
                                        symbol = symbol + "." + symbolArry[i];
                                    }
                                }
                                else
                                {
                                    symbol = symbol + "^";
                                    string[] symbolArry = od.Symbol.Split('.');
                                    for (int i = 3; i < symbolArry.Length; i++)
                                    {
                                        if (i == 3)
                                        {
                                            symbol = symbol + symbolArry[i];
                                        }
                                        else
                                        {
                                            symbol = symbol + "." + symbolArry[i];
                                        }
                                    }
                                }
                                long tTradingPrice = ConvertToTrade(od.Symbol, od.TradingPrice);
                                long tLimitPrice = ConvertToTrade(od.Symbol, od.LimitPrice);
                                long tBid = ConvertToTrade(od.Symbol, od.Bid);
                                long tAsk = ConvertToTrade(od.Symbol, od.Ask);
                                // Sell legs are subtracted, so each combined price is buys minus
                                // sells in trade units. For example, buying at 120 and selling at
                                // 80 gives 40. Selling at 120 and buying at 80 gives -40, which
                                // the Math.Abs below turns into 40.
                                if (od.Side == Define.SIDE.Sell)
                                {
                                    tTradingPrice = -(tTradingPrice);
                                    tLimitPrice = -(tLimitPrice);
                                    tBid = -(tBid);
                                    tAsk = -(tAsk);
                                }
                                TradingPrice = TradingPrice + tTradingPrice;
                                LimitPrice = LimitPrice + tLimitPrice;
                                Bid = Bid + tBid;
                                Ask = Ask + tAsk;
                                // side ends up as the side of the last analysis leg, not a net
                                // side.
                                side = od.Side;
                            }
                        }

                        // After Math.Abs the sign is lost, so the spread row carries only
                        // magnitudes. SetDescriptionText works out buy or sell separately from the
                        // signed sum.
                        TradingPrice = Math.Abs(TradingPrice);
                        LimitPrice = Math.Abs(LimitPrice);
                        Bid = Math.Abs(Bid);
                        Ask = Math.Abs(Ask);

                        // The combined prices are converted back to display text with the first
                        // row's tick rules. orderDatas[0] is still the first leg here, because the
                        // spread row is inserted only at the end.
                        OrderData od1 = new OrderData(symbol, orderDatas[0].Name, orderDatas[0].SecurityName, side, ConvertToDisplay(orderDatas[0].Symbol, LimitPrice), "", 0, "", "", orderDatas[0].EndDate, "", "", "", "", "", "", "", ConvertToDisplay(orderDatas[0].Symbol, Bid), ConvertToDisplay(orderDatas[0].Symbol, Ask), "", 0, 0, 0, "", false, orderDatas[0].StrategyNo,"","",0);
                        od1.IsOrderBox = true;
                        od1.IsSpread = true;
                        od1.StrikePrice_SetPRIADJ_A = orderDatas[0].StrikePrice_SetPRIADJ_A;
                        // Takes field A from the first row and field B from the second row, so
                        // this assumes at least two legs are present.
                        od1.StrikePrice_SetPRIADJ_B = orderDatas[1].StrikePrice_SetPRIADJ_B;
                        od1.OrderTypeList = orderDatas[0].OrderTypeList;
                        od1.OrderTypeIndex = orderDatas[0].OrderTypeIndex;
                        od1.OrderType = orderDatas[0].OrderType;
                        od1.RODVisibility = orderDatas[0].RODVisibility;
                        od1.IOCVisibility = orderDatas[0].IOCVisibility;
                        od1.FOKVisibility = orderDatas[0].FOKVisibility;
                        od1.GISVisibility = orderDatas[0].GISVisibility;
                        od1.TimeInForce = orderDatas[0].TimeInForce;
                        od1.EnableBuySell = orderDatas[0].EnableBuySell;
                        od1.PriceVisibility = Visibility.Visible;
                        od1.OrderTypeVisibility = Visibility.Visible;
                        od1.LimitPriceVisibility = Visibility.Visible;
                        od1.TimeInForceVisibility = Visibility.Visible;
                        // Like the legs added by AddOrderData, the spread row keeps order type 2
                        // off.
                        od1.EnableOrderType2 = false;
                        od1.TradingPrice = ConvertToDisplay(orderDatas[0].Symbol, TradingPrice);
                        od1.LimitPrice = ConvertToDisplay(orderDatas[0].Symbol, LimitPrice);
                        // Quantity and iceberg settings are taken from the first leg, so the
                        // combined order is sent for that leg's quantity.
                        od1.OrderQty = orderDatas[0].OrderQty;
                        od1.Qty = orderDatas[0].Qty;
                        od1.CanUseIceberg = orderDatas[0].CanUseIceberg;
                        od1.QtyIncrement = orderDatas[0].QtyIncrement;
                        od1.DiscloseQtyIncrement = orderDatas[0].DiscloseQtyIncrement;
                        od1.DiscloseQty = orderDatas[0].DiscloseQty;
                        od1.DiscloseQtyMin = orderDatas[0].DiscloseQtyMin;
                        od1.DiscloseQtyMax = orderDatas[0].DiscloseQtyMax;
                        // Index 1 is the "auto" position choice. In NewOrderSpread it resolves to
                        // Open for buys and CloseYest for sells.
                        od1.PositionIndex = 1;
                        // The row points dataobj at itself, like the per-leg copies made in
                        // ChangeNewOrderTypeSetting.
                        od1.dataobj = od1;
                        // dataobj2 lists only the analysis legs, in grid order.
                        List<OrderData> list_orderData = new List<OrderData>();
                        foreach (OrderData od2 in orderDatas)
                        {
                            if (od2.IsAnalysis)
                            {
                                list_orderData.Add(od2);
                            }
                        }
                        // buttonSpinner_price_Spin reads dataobj2[0].Symbol to pick the tick table
                        // for this synthetic row, so the list must stay non-empty.
                        od1.dataobj2 = list_orderData;
                        // Notify is called for these names so bindings re-read them after IsSpread
                        // and the visibility fields changed.
                        od1.Notify("EnableLimitPrice");
                        od1.Notify("OrderTypeVisibility");
                        od1.Notify("TimeInForceVisibility");
                        od1.Notify("PositionEffectVisibility");
                        od1.Notify("IcebergVisibility");
                        // Price edits on the spread row refresh the totals, as they do for the
                        // legs.
                        od1.PriceChanged_Ins += UpdatePointAndMargin;

                        // Every leg gets a back-reference to the spread row before that row is
                        // inserted.
                        foreach (OrderData od in orderDatas)
                        {
                            od.dataobj_spread = od1;
                        }

                        // The spread row goes to index 0. NewOrderSpread then reads the side, type
                        // and quantity from list[0] and the legs from list[1] and after.
                        orderDatas.Insert(0, od1);
                    }

                    //隱藏交易方式
                    foreach (OrderData od in orderDatas)
                    {
                        od.OrderType2Visibility_MID = Visibility.Collapsed;
                        od.OrderType2Visibility_HIT = Visibility.Collapsed;
                        od.OrderType2Visibility_JOIN = Visibility.Collapsed;
                        // In spread mode the MID/HIT/JOIN choices are hidden and reset to Default,
                        // so no leg keeps a hidden order-type-2 choice.
                        od.OrderType2 = OrderType2.Default;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the cost, margin and market-value strings into the shared sodata. The bindings on
        /// the two panels show them, and CalcCost later parses sodata.Equity.
        /// </summary>
        private void UpdatePointAndMargin()
        {
            try
            {
                //成本
                decimal total_cost = Common.CalcCost(orderDatas);
                // The cost is shown as an absolute value, and the title (k1802 or k18021) carries
                // the sign.
                sodata.Point = Math.Abs(total_cost).ToString("N");
                // For example, a cost of -1500 shows 1,500.00 under k18021, while 1500 shows the
                // same number under k1802.
                if (total_cost >= 0)
                {
                    sodata.PointTitle = Func.GetResource("OptionTrader.k1802", "").ToString();
                }
                else
                {
                    sodata.PointTitle = Func.GetResource("OptionTrader.k18021", "").ToString();
                }

                //保證金Equity
                decimal total_margin = Common.CalcUsedMargin(orderDatas);
                sodata.Equity = total_margin.ToString("N");

                //集保市值
                bool isExist_sSSE = false;
                // Any stock leg turns the market-value section on. Otherwise the section is
                // hidden.
                foreach (OrderData od in orderDatas)
                {
                    if (od.Symbol.StartsWith("TC.S."))
                    {
                        isExist_sSSE = true;
                        break;
                    }
                }
                if (isExist_sSSE)
                {
                    sodata.MarketValueVisibility = Visibility.Visible;
                    // A negative value takes the k1037 title, and the number is shown as an
                    // absolute value.
                    decimal total_market = Common.CalcMarketValue(orderDatas.ToList());

                    if (total_market >= 0)
                    {
                        sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1036", "").ToString();
                    }
                    else
                    {
                        sodata.MarketValueTitle = Func.GetResource("OptionTrader.k1037", "").ToString();
                    }

                    sodata.MarketValue = Math.Abs(total_market).ToString("N");
                }
                else
                {
                    sodata.MarketValueVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Status1, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Typed text is rejected when IsTextAllowed_PosNum refuses it. Pasting is blocked
        /// separately in textBox_PreviewExecuted.
        /// </summary>
        private void text_limitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }
        private void text_StopPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }
        /// <summary>
        /// Disclose quantities accept only positive integer text.
        /// </summary>
        private void intUpDown_discloseQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy, cut and paste are blocked, so text can only come in through the filtered
            // typing handlers.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }

        /// <summary>
        /// Any exception here is swallowed without logging, unlike in the other handlers.
        /// </summary>
        private void comboBox_qtyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cbType = sender as ComboBox;
                OrderData od = cbType.Tag as OrderData;
                if (od != null)
                {
                    // -1 appears while the item list is being reset, so nothing is changed then.
                    if (cbType.SelectedIndex == -1)
                    {
                        return;
                    }
                    // Type 0 steps by the leg's quantity increment, and other types step by 1. The
                    // disclose quantity resets to one step.
                    if (cbType.SelectedIndex == 0)
                    {
                        // For example, a leg with QtyIncrement 10 that switches to type 0 gets
                        // increment 10 and DiscloseQty 10. Switching to another type gives
                        // increment 1 and DiscloseQty 1.
                        od.DiscloseQtyIncrement = od.QtyIncrement;
                    }
                    else
                    {
                        od.DiscloseQtyIncrement = 1;
                    }
                    od.DiscloseQty = od.DiscloseQtyIncrement;

                    // Each chained leg copies the type and then resets its own increment and
                    // quantity from its own QtyIncrement.
                    if (od.EnableIcebergChain)
                    {
                        foreach (OrderData od2 in orderDatas)
                        {
                            if (od2 != od && od2.EnableIcebergChain)
                            {
                                od2.DiscloseQtyType = od.DiscloseQtyType;
                                if (od2.DiscloseQtyType == 0)
                                {
                                    od2.DiscloseQtyIncrement = od2.QtyIncrement;
                                }
                                else
                                {
                                    od2.DiscloseQtyIncrement = 1;
                                }
                                od2.DiscloseQty = od2.DiscloseQtyIncrement;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Setting the width to 0 and then to Auto makes the position-effect column re-measure to
        /// the newly selected item's text.
        /// </summary>
        private void combobox_PositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //改變寬度還原回來
                this.col_positionEffect.Width = new DataGridLength(0);                
                this.col_positionEffect.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
            catch (Exception)
            { }
        }

        #endregion
    }

}
