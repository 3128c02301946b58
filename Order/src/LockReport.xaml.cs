/*
 * Backs a two-tab panel. One grid lists lock report rows from Common.lockReportDatas; the other
 * lists per-account cover quantities from Common.coverQtyDatas, with account and product combo
 * boxes and a quantity box for sending lock and unlock requests. Framework messages drive it:
 * cover-quantity results arrive as JSON and are cached per account in dict_queryCoverQtyResult,
 * then either rebuilt wholesale into Common.coverQtyDatas by SetCoverQtyData or patched for one
 * account by UpdateCoverQtyData. Every outgoing request goes through
 * ToggleButtons.TradeAPI.GeneralQuery with a query name, a key=value parameter string and an
 * account mask. Both grids are filtered by the current ToggleButtons group and product type, which
 * are read again each time a view refreshes.
 */
using CommonControl;
using I4Framework;
using NewOrderBox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TCTradeWrapperAPILib;

namespace Order
{
    /// <summary>
    /// LockReport.xaml 的互動邏輯
    /// </summary>
    public partial class LockReport : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance, assigned in the constructor;
        /// constructing a second instance replaces it.
        /// </summary>
        public static LockReport self;
        /// <summary>
        /// Filtered view over Common.lockReportDatas bound to myDataGrid; SetFilter installs its
        /// predicate and each Refresh re-runs it against every row.
        /// </summary>
        ListCollectionView view;
        /// <summary>
        /// Filtered view over Common.coverQtyDatas bound to myDataGrid2; SetFilter2 installs its
        /// predicate.
        /// </summary>
        ListCollectionView view2;
        /// <summary>
        /// Loaded fires again each time the control re-enters the visual tree, for example when its
        /// tab is shown again, so this flag limits the filter and header setup in
        /// UserControl_Loaded to one run.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// Per-account cache of the latest cover-quantity rows, keyed by the ACCOUNT text of each
        /// result message. A full result replaces an account's list, an empty full result removes
        /// the account, and update messages patch rows by symbol. Common.coverQtyDatas and both
        /// combo boxes are derived from this cache, so clearing it, as QueryCoverQty does, empties
        /// the second grid on the next rebuild.
        /// </summary>
        public Dictionary<string, List<CoverQtyStruct>> dict_queryCoverQtyResult = new Dictionary<string, List<CoverQtyStruct>>();
        /// <summary>
        /// Sets up grid sizing and binds both grids to views over the shared collections. It then
        /// subscribes to the message groups handled in OnFrameworkMessageEx and attaches a context
        /// menu to each grid. The account selection handler is attached in code, and
        /// MyDataGrid2_SelectionChanged detaches and re-attaches this same delegate.
        /// </summary>
        public LockReport()
        {

            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            self = this;

            int fs = 14;
            int rh = 30;
            // int.TryParse writes 0 to the out variable when parsing fails, so the initial 14 and
            // 30 are overwritten and the checks below restore them. Example: a ColumnFontSize of
            // "abc" leaves fs at 0, which becomes 14. A value of "-2" also falls back to 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fs);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rh);
            if (fs <= 0)
            {
                fs = 14;
            }
            if (rh <= 0)
            {
                rh = 30;
            }
            this.myDataGrid.FontSize = fs;
            this.myDataGrid.RowHeight = rh;
            this.myDataGrid2.FontSize = fs;
            this.myDataGrid2.RowHeight = rh;

            // The views wrap the shared Common collections, so rows added or changed elsewhere
            // appear here; the filters installed later decide which rows are visible.
            view = new ListCollectionView(Common.lockReportDatas);
            this.myDataGrid.ItemsSource = view;

            view2 = new ListCollectionView(Common.coverQtyDatas);
            this.myDataGrid2.ItemsSource = view2;

            // Each group subscribed here is one of the names OnFrameworkMessageEx compares its
            // Group argument against.
            Func.RegisterMessage(this, "OrderManager_SetFilter");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_QueryCoverQty");
            Func.RegisterMessage(this, "OrderManager_QueryCoverQtyUpdate");
            Func.RegisterMessage(this, "OrderManager_RefreshLockReportData");
            Func.RegisterMessage(this, "OrderManager_DoCoverLock_Error");
            Func.RegisterMessage(this, "OrderManager_QueryCoverQty_Error");
            Func.RegisterMessage(this, "OrderManager_DoQueryCoverQty");
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_LockReportScrollIntoView");

            // CreateContentMenu builds a new ContextMenu on each call, so each grid gets its own
            // menu instance.
            this.myDataGrid.ContextMenu = CreateContentMenu();
            this.myDataGrid2.ContextMenu = CreateContentMenu();

            combobox_account.SelectionChanged += Combobox_account_SelectionChanged;
        }

        /// <summary>
        /// Runs only when the global EnableLockReport flag is "1", and then makes the hosting
        /// TabItem visible. With any other value it returns before the filters are installed or any
        /// query is sent, so both views stay unfiltered.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[UserControl_Loaded] start");
                string _enableLockReport = Func.GetAppGlobalPermanentData("EnableLockReport", "0");
                if(_enableLockReport == "1")
                {
                    if(Parent != null)
                    {
                        // Only a direct TabItem parent is made visible; if the control sits inside
                        // some other container, visibility is left as it is.
                        if(Parent is TabItem _parent)
                        {
                            _parent.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    return;
                }

                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // TargetSymbolList is a comma-separated symbol list. An empty value installs
                    // filters with no list, so Option mode falls back to prefix matching and
                    // Customize mode shows no rows.
                    string _symbols = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (_symbols == "")
                    {
                        SetFilter();
                        SetFilter2();
                    }
                    else
                    {
                        List<string> list_symbol = _symbols.Split(',').ToList();
                        SetFilter(list_symbol);
                        SetFilter2(list_symbol);
                    }

                    // Any literal backslash-n sequence in the resource text is turned into a real
                    // line break, so a tab header can span two lines.
                    tabItem_position.Header = Func.GetResource("LockReport.k17", "").ToString().Replace("\\n", Environment.NewLine);
                    tabItem_report.Header = Func.GetResource("LockReport.k18", "").ToString().Replace("\\n", Environment.NewLine);
                }
                // Refreshing on every load re-runs both filters against the current group and
                // product type, which may have changed while the control was unloaded.
                if (view != null) view.Refresh();
                if (view2 != null) view2.Refresh();
                // Cover quantities are queried only once the account map has entries. Otherwise
                // the query waits for an OrderManager_DoQueryCoverQty message or the reload
                // button.
                if (Common.accountMap.Count > 0)
                {
                    QueryCoverQty();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resends the lock query for the current group. Each group ID found among the keys of
        /// Common.accountMap becomes a BrokerID-Account mask built from its ADIAccount, and one
        /// ReQueryLock GeneralQuery with empty parameters is sent per mask. IDs absent from the
        /// account map are skipped. This method has no try block, so a group ID missing from
        /// dict_groupID_showAcc throws to the caller; Btn_reload_Click catches it after
        /// QueryCoverQty has already run.
        /// </summary>
        public void ReQueryLock()
        {
            List<string> accountMaskList = new List<string>();
            foreach (string _id in Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList())
            {
                foreach (string _acc in Common.accountMap.Keys.ToList())
                {
                    if (_acc == _id)
                    {
                        TCTradeWrapperAPILib.ADIAccount _item = Common.accountMap[_acc];
                        // The mask is rebuilt from the account record rather than taken from the
                        // key; for example, BrokerID B1 and Account 123 give "B1-123".
                        string _accountMask = _item.BrokerID + "-" + _item.Account + "";
                        accountMaskList.Add(_accountMask);
                    }
                }
            }
            foreach (string _id in accountMaskList)
            {
                string _queryName = "ReQueryLock";
                int _queryIndex = 1;
                ToggleButtons.TradeAPI.GeneralQuery(_queryIndex, _queryName, "", 1, _id);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ReQueryLock] GeneralQuery queryName=" + _queryName + " param= accMask=" + _id + "");
            }
        }
        /// <summary>
        /// Starts a fresh cover-quantity load. It empties the per-account cache, the shared grid
        /// rows and both combo boxes, then sends one COVER_QTY query per eligible account. The
        /// OrderManager_QueryCoverQty branch of OnFrameworkMessageEx is what refills the cache.
        /// Accounts are chosen in one of two ways, depending on whether a group is selected. An
        /// exception stops the loop and is logged, so accounts after the failing one are not
        /// queried.
        /// </summary>
        public void QueryCoverQty(string symbol = "") // ALL:
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty] start");
            try
            {
                // Because everything is cleared first, the grid and selectors stay empty until
                // results are handled, and accounts that return nothing keep no stale rows.
                dict_queryCoverQtyResult.Clear();
                Common.coverQtyDatas.Clear();
                combobox_account.Items.Clear();
                combobox_product.Items.Clear();


                // With no group selected, every account in Common.accountMap that has Status 2 and
                // AccountType "O" is queried. The method then returns without consulting any group
                // list.
                if (string.IsNullOrEmpty(ToggleButtons.groupID))
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]... ToggleButtons.groupID is null or empty");

                    foreach (string _acc in Common.accountMap.Keys)
                    {
                        if (Common.accountMap[_acc].Status == 2)
                        {

                            if (Common.accountMap[_acc].AccountType != "O")
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]... " + _acc + " AccountType=" + Common.accountMap[_acc].AccountType + " ---> do not query");
                                continue;
                            }
                            // The symbol is passed as given; the default empty string sends
                            // "SYMBOL=" for every account.
                            var _data = "SYMBOL=" + symbol + "";
                            string _queryName = "COVER_QTY";
                            int _queryIndex = 1;

                            ToggleButtons.TradeAPI.GeneralQuery(_queryIndex, _queryName, _data, 1, _acc);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]...3 GeneralQuery queryName=" + _queryName + " param=" + _data + " accMask=" + _acc + "");

                        }
                    }

                    return;
                }

                // With a group selected, accounts come from the group's show list, and a group ID
                // not present there sends nothing. Each account's type is looked up in
                // Common.accountGroupDetail under ToggleButtons.selectedGroupBrokerAccount instead
                // of in the account map.
                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                {
                    foreach (string _acc in Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList())
                    {
                        // 檢查狀態 order only to query that account type is order type
                        string AccTYPE = "";
                        try
                        {
                            if (string.IsNullOrEmpty(ToggleButtons.selectedGroupBrokerAccount) == false)
                            {
                                // Detail entries are colon-separated broker, account and type; for
                                // example, "B1:123:O" matches the account "B1-123" and yields type
                                // "O". If selectedGroupBrokerAccount is empty or no entry matches,
                                // AccTYPE stays empty and the account is skipped below.
                                List<string> accDetalList = Common.accountGroupDetail[ToggleButtons.selectedGroupBrokerAccount].ToList();
                                foreach (var accitem in accDetalList)
                                {
                                    string[] accsplitstring = accitem.Split(':');
                                    if (accsplitstring.Length > 1)
                                    {
                                        string broker = accsplitstring[0];
                                        string account = accsplitstring[1];
                                        string accType = accsplitstring[2];
                                        if (broker + "-" + account == _acc)
                                        {
                                            AccTYPE = accitem.Split(':')[2];
                                            break;
                                        }

                                    }
                                }


                            }
                        }
                        catch (Exception ex)
                        {
                            // A lookup exception is logged and leaves AccTYPE empty, so that one
                            // account is skipped instead of the whole loop stopping.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        if (AccTYPE != "O")
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]... selectedGroupBrokerAccount=" + ToggleButtons.selectedGroupBrokerAccount + " broker_acc=" + _acc + " AccountType=" + AccTYPE + " ---> do not query");
                            continue;
                        }

                        var _data = "SYMBOL=" + symbol + "";
                        string _queryName = "COVER_QTY";
                        int _queryIndex = 1;

                        ToggleButtons.TradeAPI.GeneralQuery(_queryIndex, _queryName, _data, 1, _acc);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]...2 GeneralQuery queryName=" + _queryName + " param=" + _data + " accMask=" + _acc + "");

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Single entry point for all subscribed framework messages. It compares the text of Group
        /// against each registered name and runs the matching branch; MsgData carries the payload,
        /// whose shape differs per group. Every branch runs inside one try, so a malformed payload
        /// is logged and the rest of that message is dropped. Examples of malformed payloads are a
        /// null where text is expected, bad JSON, or a size string without a second part.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The reload button follows the shared trade-button enable state; the lock and
                // unlock buttons are not changed here.
                if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_reload.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_RefreshLockReportData")
                {
                    // The cover-quantity rebuild runs for every refresh message; only the view
                    // refresh below is gated. When a group is selected, MsgData must name that
                    // same group, so a refresh for another group, or one with no group, is
                    // ignored. With no group selected, every refresh goes through.
                    SetCoverQtyData();
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "") return;
                        string groupID = MsgData.ToString();
                        if (groupID != ToggleButtons.groupID) return;
                    }
                    if (view != null) view.Refresh();
                    if (view2 != null) view2.Refresh();
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    foreach (LockReportData temp_report in Common.lockReportDatas)
                    {
                        // Re-resolves the product name of every lock report row from its symbol.
                        temp_report.ProductName = TCoreAPI.Util.GetSymbolName(temp_report.Symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    SetCoverQtyData();
                    // MsgData is the comma-separated symbol list used by the Option and Customize
                    // modes, and an empty string installs both filters with no list. Each call
                    // replaces the previous predicate.
                    string symbolStr = MsgData.ToString();
                    if (symbolStr == "")
                    {
                        SetFilter();
                        SetFilter2();
                    }
                    else
                    {
                        List<string> list_symbol = symbolStr.Split(',').ToList();
                        SetFilter(list_symbol);
                        SetFilter2(list_symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is "fontSize|rowHeight"; for example, "16|32" gives font size 16 and
                    // row height 32 on both grids.
                    string[] sa = MsgData.ToString().Split('|');
                    this.myDataGrid.FontSize = Convert.ToInt32(sa[0]);
                    this.myDataGrid.RowHeight = Convert.ToInt32(sa[1]);
                    this.myDataGrid2.FontSize = Convert.ToInt32(sa[0]);
                    this.myDataGrid2.RowHeight = Convert.ToInt32(sa[1]);

                    // Column widths are recomputed later, at ApplicationIdle priority, after the
                    // new font and row height have been laid out. Each width is set to 0 before
                    // Auto so the grid measures the column afresh. Otherwise an auto column would
                    // keep its larger previous width when the font shrinks.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Threading.ThreadStart(() => {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count(); i++)
                            {
                                myDataGrid.Columns[i].Width = 0.0;
                                myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();

                            for (int i = 0; i < myDataGrid2.Columns.Count(); i++)
                            {
                                myDataGrid2.Columns[i].Width = 0.0;
                                myDataGrid2.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid2.UpdateLayout();
                        }
                        catch (Exception exc)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "" + exc.Message + Environment.NewLine + exc.StackTrace);
                        }
                    }));

                }
                else if (Group.ToString() == "OrderManager_DoQueryCoverQty")
                {
                    // Lets another component request a full cover-quantity reload, which also
                    // clears the cache and the selectors.
                    QueryCoverQty();
                }
                else if (Group.ToString() == "OrderManager_QueryCoverQty")
                {
                    // Full result for one account, in JSON shaped like
                    // {"ACCOUNT":"...","Data":[{...}]}. An empty Data array removes the account
                    // from the cache. Otherwise its list is cleared and refilled, so rows absent
                    // from the new result disappear. Results without an ACCOUNT value are ignored,
                    // and each accepted result ends with a full rebuild by SetCoverQtyData.
                    if (MsgData != null)
                    {
                        JObject mJO = JsonConvert.DeserializeObject(MsgData.ToString()) as JObject;
                        string account = "";
                        if (mJO["ACCOUNT"] != null)
                        {
                            account = mJO["ACCOUNT"].ToString();
                        }
                        if (account != "")
                        {
                            JArray data = mJO["Data"] as JArray;
                            // A missing Data field makes data null; the resulting exception is
                            // logged, and neither the cache nor the grid is rebuilt.
                            if (data.Count == 0)
                            {
                                dict_queryCoverQtyResult.Remove(account);
                            }
                            else
                            {
                                if (dict_queryCoverQtyResult.ContainsKey(account))
                                {
                                    dict_queryCoverQtyResult[account].Clear();
                                }
                                else
                                {
                                    dict_queryCoverQtyResult[account] = new List<CoverQtyStruct>();
                                }
                                foreach (JObject item in data)
                                {
                                    string _symbol = "";
                                    if (item["SYMBOL"] != null)
                                    {
                                        _symbol = item["SYMBOL"].ToString();
                                    }
                                    // Symbols beginning with TC.S.SZSE are dropped here and never
                                    // reach the cache or the grid.
                                    if (_symbol.StartsWith("TC.S.SZSE"))
                                    {
                                        continue;
                                    }
                                    string _ENABLE_COVER_QTY_string = "";
                                    decimal _ENABLE_COVER_QTY = 0;
                                    if (item["ENABLE_COVER_QTY"] != null)
                                    {
                                        _ENABLE_COVER_QTY_string = item["ENABLE_COVER_QTY"].ToString();
                                    }
                                    // Text that does not parse as a decimal leaves the value at 0.
                                    // The display string becomes "-" when the field is absent or
                                    // equals the text of long.MinValue. That text still parses, to
                                    // the large negative value, but shows as "-", and the lock and
                                    // unlock checks test the string first, so they skip the limit.
                                    decimal.TryParse(_ENABLE_COVER_QTY_string, out _ENABLE_COVER_QTY);
                                    if (_ENABLE_COVER_QTY_string == "" || _ENABLE_COVER_QTY_string == long.MinValue.ToString())
                                    {
                                        _ENABLE_COVER_QTY_string = "-";
                                    }
                                    string _ENABLE_STK_string = "";
                                    decimal _ENABLE_STK = 0;
                                    if (item["ENABLE_STK"] != null)
                                    {
                                        _ENABLE_STK_string = item["ENABLE_STK"].ToString();
                                    }
                                    decimal.TryParse(_ENABLE_STK_string, out _ENABLE_STK);
                                    if (_ENABLE_STK_string == "" || _ENABLE_STK_string == long.MinValue.ToString())
                                    {
                                        _ENABLE_STK_string = "-";
                                    }
                                    // Numeric values are kept next to their display strings. The
                                    // strings feed the grid and the text boxes, and the numbers
                                    // feed the limit checks in the lock and unlock handlers.
                                    var _data = new CoverQtyStruct
                                    {
                                        SYMBOL = _symbol,
                                        ENABLE_COVER_QTY_string = _ENABLE_COVER_QTY_string,
                                        ENABLE_STK_string = _ENABLE_STK_string,
                                        ENABLE_COVER_QTY = _ENABLE_COVER_QTY,
                                        ENABLE_STK = _ENABLE_STK,
                                    };
                                    dict_queryCoverQtyResult[account].Add(_data);
                                }
                            }
                            SetCoverQtyData();
                        }

                    }
                }
                else if (Group.ToString() == "OrderManager_QueryCoverQtyUpdate")
                {
                    // Partial update for one account, with the same JSON shape. Each incoming row
                    // replaces the cached row with the same symbol, and the replacement moves to
                    // the end of the list. A symbol not already cached is not added by this
                    // branch. Afterwards only that account is merged into the grid through
                    // UpdateCoverQtyData, without clearing the selectors.
                    if (MsgData != null)
                    {
                        JObject mJO = JsonConvert.DeserializeObject(MsgData.ToString()) as JObject;
                        string account = "";
                        if (mJO["ACCOUNT"] != null)
                        {
                            account = mJO["ACCOUNT"].ToString();
                        }
                        if (account != "")
                        {
                            JArray data = mJO["Data"] as JArray;
                            // An empty Data array changes nothing here, unlike the full-result
                            // branch, which removes the account.
                            if (data.Count > 0)
                            {
                                if (!dict_queryCoverQtyResult.ContainsKey(account))
                                {
                                    dict_queryCoverQtyResult[account] = new List<CoverQtyStruct>();
                                }
                                foreach (JObject item in data)
                                {
                                    string _symbol = "";
                                    if (item["SYMBOL"] != null)
                                    {
                                        _symbol = item["SYMBOL"].ToString();
                                    }
                                    if (_symbol.StartsWith("TC.S.SZSE"))
                                    {
                                        continue;
                                    }
                                    string _ENABLE_COVER_QTY_string = "";
                                    int _ENABLE_COVER_QTY = 0;
                                    if (item["ENABLE_COVER_QTY"] != null)
                                    {
                                        _ENABLE_COVER_QTY_string = item["ENABLE_COVER_QTY"].ToString();
                                    }
                                    // Values here are parsed as int. A fractional or out-of-range
                                    // text such as "1.5", or the long.MinValue text, leaves 0,
                                    // while the display string keeps the original text or becomes
                                    // "-".
                                    int.TryParse(_ENABLE_COVER_QTY_string, out _ENABLE_COVER_QTY);
                                    if (_ENABLE_COVER_QTY_string == "" || _ENABLE_COVER_QTY_string == long.MinValue.ToString())
                                    {
                                        _ENABLE_COVER_QTY_string = "-";
                                    }
                                    string _ENABLE_STK_string = "";
                                    int _ENABLE_STK = 0;
                                    if (item["ENABLE_STK"] != null)
                                    {
                                        _ENABLE_STK_string = item["ENABLE_STK"].ToString();
                                    }
                                    int.TryParse(_ENABLE_STK_string, out _ENABLE_STK);
                                    if (_ENABLE_STK_string == "" || _ENABLE_STK_string == long.MinValue.ToString())
                                    {
                                        _ENABLE_STK_string = "-";
                                    }
                                    var data1 = new CoverQtyStruct
                                    {
                                        SYMBOL = _symbol,
                                        ENABLE_COVER_QTY_string = _ENABLE_COVER_QTY_string,
                                        ENABLE_STK_string = _ENABLE_STK_string,
                                        ENABLE_COVER_QTY = _ENABLE_COVER_QTY,
                                        ENABLE_STK = _ENABLE_STK,
                                    };

                                    // Iterating over a ToList copy lets the loop remove from and
                                    // add to the cached list without invalidating the enumerator.
                                    foreach (var item1 in dict_queryCoverQtyResult[account].ToList())
                                    {
                                        if (item1.SYMBOL == data1.SYMBOL)
                                        {
                                            dict_queryCoverQtyResult[account].Remove(item1);
                                            dict_queryCoverQtyResult[account].Add(data1);
                                        }
                                    }

                                }
                            }
                            // Runs even for an empty Data array; if the account is cached, its
                            // existing rows are pushed to the grid again unchanged.
                            UpdateCoverQtyData(account);
                        }

                    }
                }
                else if (Group.ToString() == "OrderManager_LockReportScrollIntoView")
                {
                    // Scrolls the lock report grid to the given row; a payload that is not a
                    // LockReportData is ignored.
                    if (MsgData is LockReportData _data)
                    {
                        myDataGrid.ScrollIntoView(_data);
                    }

                }
                else if (Group.ToString() == "OrderManager_DoCoverLock_Error")
                {
                    if (MsgData != null)
                    {
                        // The error text is upper-cased and any ERROR: prefix is removed, so
                        // "error:-300..." becomes "-300...", before it is mapped to a dialog.
                        string _msgType = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(_msgType);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryCoverQty_Error")
                {
                    if (MsgData != null)
                    {
                        string _msgType = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(_msgType);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Maps an error-code prefix to a DialogWindow message number and shows it modally over the
        /// main window. A prefix of -300 gives 14, -400 gives 15, text starting with 0 gives 16,
        /// and -500 gives 17. The work is queued on this control's dispatcher, so the dialog is
        /// created on the UI thread whichever thread delivered the message.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type + "");
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => {
                try
                {
                    int _code = -1;
                    if (msg_type.StartsWith("-300"))
                    {
                        _code = 14;
                    }
                    else if (msg_type.StartsWith("-400"))
                    {
                        _code = 15;
                    }
                    else if (msg_type.StartsWith("0"))
                    {
                        _code = 16;
                    }
                    else if (msg_type.StartsWith("-500"))
                    {
                        _code = 17;
                    }

                    // The -1 default fails this check, so unrecognised text produces no dialog.
                    if (_code > 0)
                    {
                        DialogWindow _dw = new DialogWindow(_code, true);
                        _dw.Owner = System.Windows.Application.Current.MainWindow;
                        _dw.ShowDialog();
                    }

                }
                catch (Exception exc)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "" + exc.Message + Environment.NewLine + exc.StackTrace);
                }
            }));
        }
        /// <summary>
        /// Merges one account's cached rows into the grid without clearing anything. It adds the
        /// account to the account combo box if it is missing and allowed, then updates matching
        /// grid rows in place and appends only new ones, so existing grid rows stay the same
        /// objects. If an updated row is the one selected in both combo boxes, its text boxes are
        /// refreshed as well. An account that is not cached, or has an empty list, leaves
        /// everything untouched.
        /// </summary>
        public void UpdateCoverQtyData(string account)
        {
            try
            {
                // The loop visits every key but acts only on the one equal to account.
                foreach (string _account in dict_queryCoverQtyResult.Keys)
                {
                    if(_account != account)
                    {
                        continue;
                    }
                    List<CoverQtyStruct> data = dict_queryCoverQtyResult[_account];
                    if (data.Count == 0)
                    {
                        continue;
                    }

                    // Update combobox_account
                    string _showName = _account;
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(_account))
                    {
                        _showName = ToggleButtons.dict_brokerAcc_showName[_account];
                    }

                    // Check the dup
                    bool haveDup = false;

                    // Tags hold the account string, so the duplicate check compares tags, not the
                    // display names taken from dict_brokerAcc_showName.
                    foreach (ComboBoxItem item in combobox_account.Items)
                    {
                        if (item.Tag.ToString() == _account)
                        {
                            haveDup = true;
                        }
                    }
                    if (!haveDup)
                    {
                        // Only accounts in the current group's show list are offered in the combo
                        // box. Their rows still go into the grid collection below, where the view2
                        // filter hides them.
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(_account))
                        {
                            ComboBoxItem comboItem = new ComboBoxItem();
                            comboItem.Content = _showName;
                            comboItem.Tag = _account;
                            combobox_account.Items.Add(comboItem);
                        }

                    }
                    // Selecting the first account raises Combobox_account_SelectionChanged. That
                    // handler fills the product list from Common.coverQtyDatas as it stands at
                    // this point, before this call's new rows are appended below.
                    if(combobox_account.Items.Count > 0 && combobox_account.SelectedIndex == -1)
                    {
                        combobox_account.SelectedIndex = 0;
                    }

                    foreach (CoverQtyStruct coverItem in data)
                    {
                        var _data = new CoverQtyData(_account,
                            coverItem.SYMBOL,
                            coverItem.ENABLE_COVER_QTY,
                            coverItem.ENABLE_STK,
                            coverItem.ENABLE_COVER_QTY_string,
                            coverItem.ENABLE_STK_string);

                        bool hasUpdate = false;
                        // A match on both account and symbol copies the new values into the
                        // existing row object instead of adding a second row.
                        foreach (CoverQtyData temp_data in Common.coverQtyDatas)
                        {
                            if (temp_data.BrokerAccount == _data.BrokerAccount && temp_data.Symbol == _data.Symbol)
                            {
                                hasUpdate = true;
                                temp_data.EnableCoverQty = _data.EnableCoverQty;
                                temp_data.EnableCoverQtyString = _data.EnableCoverQtyString;
                                temp_data.EnableStk = _data.EnableStk;
                                temp_data.EnableStkString = _data.EnableStkString;
                                break;
                            }
                        }
                        if (!hasUpdate)
                        {
                            Common.coverQtyDatas.Add(_data);
                        }

                        // Update view
                        if (combobox_account.SelectedItem != null && combobox_product.SelectedItem != null)
                        {
                            ComboBoxItem thisAccItem = combobox_account.SelectedItem as ComboBoxItem;
                            ComboBoxItem thisProductItem = combobox_product.SelectedItem as ComboBoxItem;
                            if (
                                thisAccItem.Tag.ToString() == _account
                                && thisProductItem.Tag.ToString() == _data.Symbol
                                )
                            {
                                text_enableStk.Text = _data.EnableStkString;
                                text_enableCoverQty.Text = _data.EnableCoverQtyString;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the grid rows and the account combo box from the whole cache. Everything is
        /// cleared, every non-empty account list adds its rows, and accounts in the current group's
        /// show list get a combo entry. Clearing the account combo box drops its selection, so the
        /// final check re-selects the first entry whenever one exists. Through
        /// Combobox_account_SelectionChanged, that refills the product list and selects its first
        /// product, so an earlier account and product choice is not kept across a rebuild.
        /// </summary>
        public void SetCoverQtyData()
        {
            try
            {
                Common.coverQtyDatas.Clear();
                combobox_account.Items.Clear();
                combobox_product.Items.Clear();
                foreach (string _account in dict_queryCoverQtyResult.Keys)
                {
                    // Entries with an empty account key are skipped.
                    if (_account == "") continue;
                    List<CoverQtyStruct> data = dict_queryCoverQtyResult[_account];

                    if(data.Count == 0)
                    {
                        continue;
                    }

                    // Update combobox_account
                    string _showName = _account;
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(_account))
                    {
                        _showName = ToggleButtons.dict_brokerAcc_showName[_account];
                    }

                    // Check the dup
                    bool haveDup = false;

                    foreach (ComboBoxItem item in combobox_account.Items)
                    {
                        if (item.Tag.ToString() == _account)
                        {
                            haveDup = true;
                        }
                    }
                    if (!haveDup)
                    {
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(_account))
                        {
                            ComboBoxItem comboItem = new ComboBoxItem();
                            comboItem.Content = _showName;
                            comboItem.Tag = _account;
                            combobox_account.Items.Add(comboItem);
                        }

                    }

                    foreach (CoverQtyStruct coverItem in data)
                    {
                        var _data = new CoverQtyData(_account, 
                            coverItem.SYMBOL, 
                            coverItem.ENABLE_COVER_QTY, 
                            coverItem.ENABLE_STK, 
                            coverItem.ENABLE_COVER_QTY_string, 
                            coverItem.ENABLE_STK_string);
                        // Rows are appended without a duplicate check because the collection was
                        // cleared at the start of this rebuild.
                        Common.coverQtyDatas.Add(_data);
                    }
                }
                if (combobox_account.Items.Count > 0 && combobox_account.SelectedIndex == -1)
                {
                    combobox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Installs the predicate for the lock report view, queued on the UI thread through the
        /// dispatcher. list_symbol is captured when the predicate is built, but
        /// ToggleButtons.groupID and productType are read each time a row is evaluated. A later
        /// Refresh therefore picks up a changed group or product type without calling this again. A
        /// row is shown only when its BrokerID-Account is in the current group's show list and its
        /// symbol passes the product-type test; a product type matching none of the branches hides
        /// every row.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view == null) return;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate ()
            {
                try
                {
                    view.Filter = delegate (object item)
                    {
                        if (item is LockReportData data)
                        {
                            if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                            {
                                if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account + ""))
                                {
                                    bool _result = true;
                                    // ALL passes every row of the group, Stock requires "TC.S." in
                                    // the symbol and Future requires "TC.F."; Option and Customize
                                    // are handled below.
                                    if (ToggleButtons.productType == (int)Common.ProductType.ALL)
                                    {
                                        // all
                                        return _result;
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Stock)
                                    {
                                        if (data.Symbol.Contains("TC.S."))
                                        {
                                            return _result;
                                        }
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Future)
                                    {
                                        if (data.Symbol.Contains("TC.F."))
                                        {
                                            return _result;
                                        }
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Option)
                                    {
                                        // Option with no list passes option and future symbols
                                        // alike. With a list, an option symbol always passes, and
                                        // any other symbol passes when its first four or first
                                        // three dot-separated parts are listed; for example,
                                        // "TC.F.X.Y.Z" yields "TC.F.X.Y" and "TC.F.X". A
                                        // non-option symbol with fewer than four parts fails.
                                        if (list_symbol == null || list_symbol.Count == 0)
                                        {
                                            if (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F."))
                                            {
                                                return _result;
                                            }
                                        }
                                        else
                                        {
                                            string[] splitSymbol = data.Symbol.Split('.');
                                            if (splitSymbol.Length >= 4)
                                            {
                                                string _filterSymbol1 = string.Format("{0}.{1}.{2}.{3}", splitSymbol[0], splitSymbol[1], splitSymbol[2], splitSymbol[3]);
                                                string _filterSymbol2 = string.Format("{0}.{1}.{2}", splitSymbol[0], splitSymbol[1], splitSymbol[2]);
                                                if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(_filterSymbol1) || list_symbol.Contains(_filterSymbol2))
                                                {
                                                    return _result;
                                                }
                                            }

                                        }
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Customize)
                                    {
                                        // Customize uses only the list, with the same four-part
                                        // and three-part prefixes and no option shortcut; with no
                                        // list, nothing passes.
                                        string[] splitSymbol = data.Symbol.Split('.');
                                        if (splitSymbol.Length >= 4)
                                        {
                                            string _filterSymbol1 = string.Format("{0}.{1}.{2}.{3}", splitSymbol[0], splitSymbol[1], splitSymbol[2], splitSymbol[3]);
                                            string _filterSymbol2 = string.Format("{0}.{1}.{2}", splitSymbol[0], splitSymbol[1], splitSymbol[2]);
                                            if (list_symbol != null && (list_symbol.Contains(_filterSymbol1) || list_symbol.Contains(_filterSymbol2)))
                                            {
                                                return _result;
                                            }
                                        }
                                    }
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                        return false;
                    };
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "" + e.Message + Environment.NewLine + e.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Applies the same rules as SetFilter to the cover quantity view, except that group
        /// membership is checked against BrokerAccount directly rather than against BrokerID and
        /// Account joined by a dash.
        /// </summary>
        private void SetFilter2(List<string> list_symbol = null)
        {
            if (view2 == null) return;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate ()
            {
                try
                {
                    view2.Filter = delegate (object item)
                    {
                        if (item is CoverQtyData data)
                        {
                            if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                            {
                                if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerAccount))
                                {
                                    bool _result = true;
                                    if (ToggleButtons.productType == (int)Common.ProductType.ALL)
                                    {
                                        // all
                                        return _result;
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Stock)
                                    {
                                        if (data.Symbol.Contains("TC.S."))
                                        {
                                            return _result;
                                        }
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Future)
                                    {
                                        if (data.Symbol.Contains("TC.F."))
                                        {
                                            return _result;
                                        }
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Option)
                                    {
                                        if (list_symbol == null || list_symbol.Count == 0)
                                        {
                                            if (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F."))
                                            {
                                                return _result;
                                            }
                                        }
                                        else
                                        {
                                            string[] splitSymbol = data.Symbol.Split('.');
                                            if (splitSymbol.Length >= 4)
                                            {
                                                string _filterSymbol1 = string.Format("{0}.{1}.{2}.{3}", splitSymbol[0], splitSymbol[1], splitSymbol[2], splitSymbol[3]);
                                                string _filterSymbol2 = string.Format("{0}.{1}.{2}", splitSymbol[0], splitSymbol[1], splitSymbol[2]);
                                                if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(_filterSymbol1) || list_symbol.Contains(_filterSymbol2))
                                                {
                                                    return _result;
                                                }
                                            }

                                        }
                                    }
                                    else if (ToggleButtons.productType == (int)Common.ProductType.Customize)
                                    {
                                        string[] splitSymbol = data.Symbol.Split('.');
                                        if (splitSymbol.Length >= 4)
                                        {
                                            string _filterSymbol1 = string.Format("{0}.{1}.{2}.{3}", splitSymbol[0], splitSymbol[1], splitSymbol[2], splitSymbol[3]);
                                            string _filterSymbol2 = string.Format("{0}.{1}.{2}", splitSymbol[0], splitSymbol[1], splitSymbol[2]);
                                            if (list_symbol != null && (list_symbol.Contains(_filterSymbol1) || list_symbol.Contains(_filterSymbol2)))
                                            {
                                                return _result;
                                            }
                                        }
                                    }
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                            return false;
                        return false;
                    };
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "" + e.Message + Environment.NewLine + e.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Builds a one-entry context menu whose item opens the column setting window; Tag 2 is the
        /// value subitem_Click checks for. If the label or icon fails to load, the error is logged
        /// and the menu is returned without that entry, since the Add comes last.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu _contextMenu = new ContextMenu();
            try
            {
                MenuItem item_setting = new MenuItem();
                item_setting.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                item_setting.Tag = 2;
                item_setting.FontSize = 14;
                item_setting.Click += new RoutedEventHandler(subitem_Click);
                var _img = new Image();
                _img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
                _img.Height = 16;
                _img.Width = 16;
                item_setting.Icon = _img;

                _contextMenu.Items.Add(item_setting);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + e.Message + Environment.NewLine + e.StackTrace);
            }
            return _contextMenu;
        }
        /// <summary>
        /// Dispatches menu clicks by the integer in the item's Tag, and only 2 does anything. A
        /// non-integer Tag throws and is logged. The mouse position is converted to screen
        /// coordinates before being handed to ShowSettingWindow.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int type = int.Parse(item.Tag.ToString());

                if (type == 2)
                {
                    Point point = Mouse.GetPosition(item);
                    Point point2 = item.PointToScreen(point);
                    ShowSettingWindow(point2);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens ColumnSettingWindow modally for this control, centred on its owner; the call
        /// blocks until the window closes.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow w = new ColumnSettingWindow(this);
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the cover-quantity query first and the lock re-query second; both only send
        /// requests. An exception from either, such as a group missing from dict_groupID_showAcc in
        /// ReQueryLock, is logged here.
        /// </summary>
        private void Btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                QueryCoverQty();
                ReQueryLock();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selecting a grid row syncs the combo boxes to it. The account combo is set to the row's
        /// account, and the product list is rebuilt from Common.coverQtyDatas for that account with
        /// the row's symbol selected. The account handler is detached meanwhile because it would
        /// clear the product list and pick the first product, overriding the row's symbol. If the
        /// row's account is not in the combo box, nothing changes.
        /// </summary>
        private void MyDataGrid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_account.SelectionChanged -= Combobox_account_SelectionChanged;
                if (myDataGrid2.SelectedItem is CoverQtyData _item)
                {
                    foreach (ComboBoxItem _acc in combobox_account.Items)
                    {
                        string temp_broker_acc = _acc.Tag.ToString();
                        if (temp_broker_acc == _item.BrokerAccount)
                        {
                            combobox_account.SelectedItem = _acc;
                            combobox_product.Items.Clear();
                            foreach (CoverQtyData _data in Common.coverQtyDatas)
                            {
                                if (_data.BrokerAccount == temp_broker_acc)
                                {
                                    ComboBoxItem comboItem = new ComboBoxItem();
                                    comboItem.Content = _data.Product;
                                    comboItem.Tag = _data.Symbol;
                                    combobox_product.Items.Add(comboItem);
                                    if(_item.Symbol == _data.Symbol)
                                    {
                                        // Selecting the product still raises
                                        // Combobox_product_SelectionChanged, which fills the text
                                        // boxes for this row and resets the quantity to 1.
                                        combobox_product.SelectedItem = comboItem;
                                    }
                                }
                            }
                            break;
                        }
                    }

                }
                combobox_account.SelectionChanged += Combobox_account_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the product list for the chosen account from Common.coverQtyDatas, using each
        /// row's Product as the label and its Symbol as the Tag, then selects the first product,
        /// which in turn fills the text boxes. When the selection is cleared, the product list is
        /// left empty.
        /// </summary>
        private void Combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_product.Items.Clear();

                if(combobox_account.SelectedItem == null)
                {
                    return;
                }

                if(combobox_account.SelectedItem is ComboBoxItem item)
                {
                    string broker_acc = item.Tag.ToString();
                    foreach (CoverQtyData _data in Common.coverQtyDatas)
                    {
                        if (_data.BrokerAccount == broker_acc)
                        {
                            ComboBoxItem comboItem = new ComboBoxItem();
                            comboItem.Content = _data.Product;
                            comboItem.Tag = _data.Symbol;
                            combobox_product.Items.Add(comboItem);
                        }
                    }
                }
                if (combobox_product.Items.Count > 0)
                {
                    combobox_product.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Shows the available stock and cover quantities for the selected account and symbol, and
        /// resets the quantity to 1. The text boxes are blanked first, so a missing selection or a
        /// pair with no matching row leaves them empty.
        /// </summary>
        private void Combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                text_enableStk.Text = "";
                text_enableCoverQty.Text = "";
                intUpDown_qty.Value = 1;

                if (combobox_account.SelectedItem == null)
                {
                    return;
                }

                if (combobox_product.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem thisAccItem = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem thisProductItem = combobox_product.SelectedItem as ComboBoxItem;


                string broker_acc = thisAccItem.Tag.ToString();
                string symbol = thisProductItem.Tag.ToString();

                foreach (CoverQtyData _data in Common.coverQtyDatas)
                {
                    if(_data.BrokerAccount == broker_acc && _data.Symbol == symbol)
                    {
                        text_enableStk.Text = _data.EnableStkString;
                        text_enableCoverQty.Text = _data.EnableCoverQtyString;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Validates and sends a lock request with ActionType "1" for the selected account, symbol
        /// and quantity. The quantity must be at least 1. When a cached row exists for the pair
        /// with a known EnableStk, the quantity may not exceed it; with EnableStk 5, a quantity of
        /// 6 shows the over-limit dialog and sends nothing. A "-" display string, or no matching
        /// row, skips the limit check.
        /// </summary>
        private void Btn_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (combobox_account.SelectedItem == null)
                {
                    return;
                }

                if (combobox_product.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem thisAccItem = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem thisProductItem = combobox_product.SelectedItem as ComboBoxItem;


                string broker_acc = thisAccItem.Tag.ToString();
                string symbol = thisProductItem.Tag.ToString();
                // Value.Value throws when the quantity box is empty; the exception is logged and
                // nothing is sent.
                int qty = intUpDown_qty.Value.Value;

                if (qty < 1)
                {
                    TCoreAPI.DialogWindow simpleAlarmWindow = new TCoreAPI.DialogWindow(false);
                    simpleAlarmWindow.Owner = Window.GetWindow(this);
                    simpleAlarmWindow.txtBlock1.Text = Func.GetResource("LockReport.k22", "Volume must bigger then zero").ToString();
                    simpleAlarmWindow.checkBox.Visibility = Visibility.Collapsed;
                    simpleAlarmWindow.btn_no.Visibility = Visibility.Collapsed;
                    simpleAlarmWindow.ShowDialog();
                    return;
                }

                foreach (CoverQtyData _data in Common.coverQtyDatas)
                {
                    if (_data.BrokerAccount == broker_acc && _data.Symbol == symbol)
                    {
                        //Max Lock Volume
                        if (_data.EnableStkString != "-" && qty > _data.EnableStk)
                        {
                            TCoreAPI.DialogWindow simpleAlarmWindow = new TCoreAPI.DialogWindow(false);
                            simpleAlarmWindow.Owner = Window.GetWindow(this);
                            simpleAlarmWindow.txtBlock1.Text = Func.GetResource("LockReport.k21", "Over Max Lock Volume").ToString();
                            simpleAlarmWindow.checkBox.Visibility = Visibility.Collapsed;
                            simpleAlarmWindow.btn_no.Visibility = Visibility.Collapsed;
                            simpleAlarmWindow.ShowDialog();
                            return;
                        }
                    }
                }
                
                DoCoverLock("1", broker_acc, symbol, qty);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors Btn_lock_Click for unlock requests with ActionType "0", except that the limit is
        /// EnableCoverQty instead of EnableStk. For example, with EnableCoverQty 3, a quantity of 4
        /// is refused with the over-unlock dialog.
        /// </summary>
        private void Btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (combobox_account.SelectedItem == null)
                {
                    return;
                }

                if (combobox_product.SelectedItem == null)
                {
                    return;
                }
                ComboBoxItem thisAccItem = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem thisProductItem = combobox_product.SelectedItem as ComboBoxItem;


                string broker_acc = thisAccItem.Tag.ToString();
                string symbol = thisProductItem.Tag.ToString();
                int qty = intUpDown_qty.Value.Value;

                if (qty < 1)
                {
                    TCoreAPI.DialogWindow simpleAlarmWindow = new TCoreAPI.DialogWindow(false);
                    simpleAlarmWindow.Owner = Window.GetWindow(this);
                    simpleAlarmWindow.txtBlock1.Text = Func.GetResource("LockReport.k22", "Volume must bigger then zero").ToString();
                    simpleAlarmWindow.checkBox.Visibility = Visibility.Collapsed;
                    simpleAlarmWindow.btn_no.Visibility = Visibility.Collapsed;
                    simpleAlarmWindow.ShowDialog();
                    return;
                }

                foreach (CoverQtyData _data in Common.coverQtyDatas)
                {
                    if (_data.BrokerAccount == broker_acc && _data.Symbol == symbol)
                    {
                        //Max can unlock qty
                        if (_data.EnableCoverQtyString != "-" && qty > _data.EnableCoverQty)
                        {
                            TCoreAPI.DialogWindow simpleAlarmWindow = new TCoreAPI.DialogWindow(false);
                            simpleAlarmWindow.Owner = Window.GetWindow(this);
                            simpleAlarmWindow.txtBlock1.Text = Func.GetResource("LockReport.k20", "Over max unlock volume").ToString();
                            simpleAlarmWindow.checkBox.Visibility = Visibility.Collapsed;
                            simpleAlarmWindow.btn_no.Visibility = Visibility.Collapsed;
                            simpleAlarmWindow.ShowDialog();
                            return;
                        }
                    }
                }
                DoCoverLock("0", broker_acc, symbol, qty);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the COVER_LOCK request for one account, with the parameters as a query string; for
        /// example, symbol S, quantity 3 and action "1" give
        /// "SYMBOL=S&amp;VOLUME=3&amp;ACTIONTYPE=1". An empty account or symbol, or a quantity of 0
        /// or less, sends nothing. Errors reported on OrderManager_DoCoverLock_Error are shown by
        /// ShowQueryFaileMessageWindow.
        /// </summary>
        private void DoCoverLock(string ActionType, string broker_acc, string symbol, int qty)
        {
            try
            {
                if (broker_acc == "" || symbol == "" || qty <= 0)
                {
                    return;
                }

                var _data = "SYMBOL=" + symbol + "&VOLUME=" + qty + "&ACTIONTYPE=" + ActionType + "";
                string _queryName = "COVER_LOCK";
                int _queryIndex = 1;

                ToggleButtons.TradeAPI.GeneralQuery(_queryIndex, _queryName, _data, 1, broker_acc);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[DoCoverLock] GeneralQuery queryName=" + _queryName + " param=" + _data + " accMask=" + broker_acc + "");

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks typed text as handled, so the quantity box never receives it, whenever
        /// Common.IsTextAllowed_PosInt does not accept it.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Copy, cut and paste are blocked because pasted text does not pass through
        /// PreviewTextInput, so paste would let text past the check above.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cached form of one cover-quantity result row, as stored in dict_queryCoverQtyResult.
        /// Each quantity has a numeric value used by the limit checks and a display string. The
        /// string is "-" when the field was missing or held the long.MinValue text, and the value
        /// is 0 when the text did not parse.
        /// </summary>
        public struct CoverQtyStruct
        {
            public decimal ENABLE_COVER_QTY;
            public decimal ENABLE_STK;
            public string ENABLE_COVER_QTY_string;
            public string ENABLE_STK_string;
            public string SYMBOL;
        }
    }
}
