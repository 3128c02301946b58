/*
 * Handles framework messages for a position grid and keeps its totals, currency list and
 * right-click menu up to date. OnFrameworkMessageEx picks a branch from the Group string: it
 * changes the account, shows or hides the loading and error overlays, applies symbol filters,
 * refreshes the select-all analysis flag, resizes columns or asks for new totals. Requests for
 * totals are debounced. AddQueue_PositionDataSumChange arms a one-shot 500 ms
 * System.Threading.Timer that runs PositionDataSumChange, which clears the timer, sums the
 * positions of the visible accounts into Common.SumPositionData and posts currency-list changes to
 * the dispatcher. CreateContentMenu builds the grid's context menu, and
 * myDataGrid_MouseRightButtonUp records the clicked column index and row data in fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using I4Framework;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Drawing.Imaging;
using Path = System.Windows.Shapes.Path;
using System.Threading;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Compares Group.ToString() with each known group name in turn, and only the first match
        /// runs; unknown groups do nothing. Every branch sits inside one try, so an exception from
        /// a missing payload, a failed parse or a missing dictionary key is logged through
        /// Func.SystemLogger and does not reach the sender.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_ChangeAccount")
                {
                    if (MsgData != null)
                    {
                        // The account string is stored exactly as sent; a null payload becomes the
                        // empty string rather than staying null.
                        m_broker_acc = MsgData.ToString();
                    }
                    else
                    {
                        m_broker_acc = "";
                    }
                    // This only queues a recalculation, so several account or sum messages
                    // arriving within 500 ms lead to a single pass of PositionDataSumChange.
                    AddQueue_PositionDataSumChange();
                }
                else if (Group.ToString() == "OrderManager_ShowPositionCOMErrorMsg")
                {
                    // The loading overlay is hidden whatever the payload is; payloads other than
                    // "1" and "0" leave the error overlay as it was.
                    border_loading.Visibility = Visibility.Hidden;
                    if (MsgData.ToString() == "1")
                    {
                        border_error.Visibility = Visibility.Visible;
                    }
                    else if (MsgData.ToString() == "0")
                    {
                        border_error.Visibility = Visibility.Hidden;
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow")
                {
                    int msg_type=0;
                    // Only a payload that parses as an int opens the failure window; any other
                    // text is dropped without a message.
                    if (int.TryParse(MsgData.ToString(), out msg_type))
                    {
                        ShowQueryFaileMessageWindow(msg_type);
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingPosition")
                {
                    // Shows the loading overlay if any account shown for the current
                    // ToggleButtons.groupID is in list_showLoading_position; several matches just
                    // set the same values again. If groupID is not a key of dict_groupID_showAcc,
                    // the lookup throws and the outer catch logs it.
                    foreach (var item in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        if (ToggleButtons.list_showLoading_position.Contains(item))
                        {
                            border_loading.Visibility = Visibility.Visible;
                            string path = I4Framework.Prop.AppDictionariesRPath;
                            // The GIF is loaded through a siteoforigin pack URI, so the path is
                            // relative to the application's launch folder plus
                            // AppDictionariesRPath.
                            image_loading.GifSource = "pack://siteoforigin:,,,/" + path + @"Images/loading.gif";
                        }
                    }
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    //更新所有部位的商品名稱
                    foreach (var item in Common.list_all_position.ToList())
                    {
                        // The loop runs over a ToList copy, so changes to the shared position list
                        // during the loop do not invalidate the enumeration.
                        item.ProductName = TCoreAPI.Util.GetSymbolName(item.Symbol);
                        if (item.Symbol.StartsWith("TC.S"))
                        {
                            // For "TC.S" symbols the product code and a space are removed from the
                            // name, e.g. Product "2330" and name "2330 ABC" give "ABC"; Replace
                            // removes every occurrence, not only a leading one.
                            item.ProductName = item.ProductName.Replace(item.Product + " ", "");
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_PositionReloadOK")
                {
                    // reloadTimer is disposed and nulled so that later null checks see no pending
                    // reload timer.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    // The button caption is restored from the resource, with "Reload" as the
                    // fallback text.
                    btn_reload.Content = Func.GetResource("PositionReport.k002", "Reload").ToString();
                    border_loading.Visibility = Visibility.Hidden;
                }
                else if(Group.ToString() == "OrderManager_SetFilter")
                {
                    //加入過濾篩選
                    string symbols = MsgData.ToString();
                    // An empty payload clears the filter. Otherwise the text is split on commas
                    // without trimming, so "A,B" gives ["A","B"] but "A, B" gives ["A"," B"].
                    if (symbols == "")
                    {
                        //清除篩選
                        SetFilter(null);
                    }
                    else
                    {
                        List<string> myList = symbols.Split(',').ToList();
                        SetFilter(myList);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    string result = MsgData.ToString();
                    // Only the exact string "1" turns the analysis-all option on; any other
                    // payload turns it off.
                    this.sodata.EnableAnalysisAll = (result == "1") ? true : false;
                }
                else if (Group.ToString() == "OrderManager_RefreshPositionData" || Group.ToString() == "OrderManager_RefreshPositionData_Now" || Group.ToString() == "OrderManager_RefreshData")
                {
                    //目前Reload時會以針對同帳號群進行判斷是否要重load持倉資料
                    //所以在加入二次檢查
                    if(ToggleButtons.groupID != "")
                    {
                        // When a group is selected, a refresh must name that same group, and empty
                        // or foreign ids are ignored. When groupID is "", every refresh is
                        // applied.
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string id = MsgData.ToString();
                        if(id != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }
                    
                    // The select-all flag is reset to false and set again only if at least one row
                    // can be analysed and every such row is already analysed. Example:
                    // EnableAnalysis [T,T,F] with IsAnalysis [T,T,F] gives i=2 and true; if the
                    // second row were not analysed, the loop breaks and the flag stays false. With
                    // no analysable rows it stays false.
                    this.sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool allAnalysed = true;
                        int i = 0;
                        foreach (PositionData pd in myDataGrid.Items)
                        {
                            if (pd.EnableAnalysis)
                            {
                                i++;
                                if (!pd.IsAnalysis)
                                {
                                    allAnalysed = false;
                                    break;
                                }
                            }
                        }
                        if (i > 0)
                            this.sodata.IsAnalysisAll = allAnalysed;
                    }
                    //清除篩選
                    SetFilter(null);

                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // int.Parse throws on a non-numeric payload, which the outer catch logs,
                    // leaving productType unchanged.
                    int productType = int.Parse(MsgData.ToString());
                    ToggleButtons.productType = productType;
                }
                else if (Group.ToString() == "OrderManager_PositionColumnIndex")
                {
                    // The handler is detached while saved column positions are restored, so the
                    // column moves made by the restore do not reach
                    // myDataGrid_ColumnDisplayIndexChanged. It is attached again afterwards.
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    // Recalculating P/L is accepted here but does nothing.
                    return;
                }
                else if (Group.ToString() == "OrderManager_AddAllPosition")
                {
                    //部位暫存到欲送出的部位Order Panel
                    List<PositionData> li = new List<PositionData>();
                    
                    // Marks each analysable row that is not yet analysed and collects it; rows
                    // already analysed are skipped, so they are not sent a second time.
                    foreach (PositionData pd in myDataGrid.Items)
                    {
                            //部位如果已在Order Panel則不暫存
                            if (pd.EnableAnalysis)
                            {
                                if (!pd.IsAnalysis)
                                {
                                    pd.IsAnalysis = true;
                                    li.Add(pd);
                                }
                            }
                    }

                    // The list is sent even when it is empty, and the select-all flag is then set
                    // to true regardless.
                    Func.SendMessage(this, I4Framework.Define.MessageType.Event, li, "OrderManager_PositionAddAnalysis");
                    this.sodata.IsAnalysisAll = true;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // The trade buttons and the reload button are enabled together; the disable
                    // branch below turns both off.
                    stackPanel_buttons.IsEnabled = true;
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    stackPanel_buttons.IsEnabled = false;
                    btn_reload.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The payload has the form "font|rowHeight", e.g. "14|24" sets FontSize 14 and
                    // RowHeight 24. Fewer than two parts, or non-numeric parts, throw, and the
                    // outer catch logs the exception.
                    string[] sizes = MsgData.ToString().Split('|');

                    this.myDataGrid.FontSize = Convert.ToInt32(sizes[0]);
                    this.myDataGrid.RowHeight = Convert.ToInt32(sizes[1]);
                    // The control's RowHeight is copied from the grid so that both hold the same
                    // value.
                    RowHeight = this.myDataGrid.RowHeight;
                    // Column resizing is deferred to ApplicationIdle so that it runs after the new
                    // font and row height have been laid out. Setting each width to 0 before Auto
                    // makes the column measure again; assigning Auto to a column that is already
                    // Auto would not shrink it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                        new ThreadStart(
                            () => {
                                try
                                {
                                    for (int i = 0; i < myDataGrid.Columns.Count;i++)
                                    {
                                        myDataGrid.Columns[i].Width = new DataGridLength(0);
                                        myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                    }
                                    myDataGrid.UpdateLayout(); 
                                }
                                catch (Exception ex)
                                {
                                    // The deferred callback needs its own catch because the outer
                                    // try has already finished by the time it runs.
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            })
                        );
                }
                else if (Group.ToString() == "OrderManager_MarginDataSumChange" || Group.ToString() == "OrderManager_PositionDataSumChange")
                {
                    // Margin and position sum changes share the same debounced recalculation.
                    AddQueue_PositionDataSumChange();
                }
                else if (Group.ToString() == "OrderManager_ExecEtfOptExercise_Error" && MsgData != null)
                {
                    //顯示ETF選擇權Exercise error message視窗
                    string result = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                    // The code is uppercased before "ERROR:" is removed, so "error:-300x" becomes
                    // "-300X" and is matched against the -300 prefix.
                    ShowQueryFaileMessageWindow2(result, "ExecEtfOptExercise");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 顯示執行部位Exercise錯誤訊息視窗
        /// </summary>
        /// <param name="msg_type"></param>
        /// <param name="query_type"></param>
        private void ShowQueryFaileMessageWindow2(string msg_type, string query_type)
        {
            // Logs the code, then maps its prefix to a dialog type on the UI dispatcher, testing
            // in this order: "-300" gives 14, "-400" gives 15, "0" gives 16 and "-500" gives 17.
            // Any other prefix leaves -1, and no dialog is shown.
            Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(
                    () => {
                        try
                        {
                            int type = -1;
                            if (msg_type.StartsWith("-300"))
                            {
                                type = 14; //Server連線中斷 / 非同時段連線 
                            }
                            else if (msg_type.StartsWith("-400"))
                            {
                                type = 15; //網路服務商等待逾時
                            }
                            else if (msg_type.StartsWith("0")) //帳戶id錯誤
                            {
                                type = 16; //交易更新失敗
                            }
                            else if (msg_type.StartsWith("-500"))
                            {
                                type = 17; //其他錯誤資訊
                            }
                            if (type > 0)
                            {
                                var dialog = new DialogWindow(type, true, "", "");
                                // Setting the main window as Owner keeps the dialog above it and
                                // ties it to that window.
                                dialog.Owner = Application.Current.MainWindow;
                                string account = "";
                                if (query_type == "ExecEtfOptExercise")
                                {
                                    // An account is read only for ExecEtfOptExercise; other query
                                    // types leave it empty, so no account prefix is added.
                                    account = ExerciseWindow.m_broker_acc;
                                }
                                if (account != "")
                                {
                                    string broker_id = "";
                                    string acc = "";
                                    // The account is split at its first '-' only when that dash is
                                    // not at the start. Example: "B01-12345" gives broker "B01"
                                    // and account "12345", and if dict_broker_id_name maps B01 to
                                    // N, the text is prefixed with "N-12345 ". An unknown broker,
                                    // or no dash, prefixes the raw account string instead.
                                    if (account.IndexOf('-') > 0)
                                    {
                                        int idx = account.IndexOf('-');
                                        broker_id = account.Substring(0, idx);
                                        acc = account.Substring(idx + 1);
                                        if (Common.dict_broker_id_name.ContainsKey(broker_id))
                                        {
                                            broker_id = Common.dict_broker_id_name[broker_id];
                                            dialog.text1.Text = broker_id + "-" + acc + " " + dialog.text1.Text;
                                        }
                                        else
                                        {
                                            dialog.text1.Text = account + " " + dialog.text1.Text;
                                        }
                                    }
                                    else
                                    {
                                        dialog.text1.Text = account + " " + dialog.text1.Text;
                                    }
                                }
                                // A symbol containing '^' gets the "Comb Exercise" label and any
                                // other symbol the "Exercise" label; an empty m_symbol adds no
                                // label.
                                if(query_type == "ExecEtfOptExercise" && ExerciseWindow.m_symbol != "")
                                {
                                    if(ExerciseWindow.m_symbol.Contains("^"))
                                    {
                                        dialog.text1.Text += "：" + Func.GetResource("ExerciseWindow.k16", "Comb Exercise");
                                    } 
                                    else
                                    {
                                        dialog.text1.Text += "：" + Func.GetResource("ExerciseWindow.k15", "Exercise");
                                    }
                                }
                                // Opens the dialog as a modal window from inside the dispatcher
                                // callback.
                                dialog.ShowDialog();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
        }

        /// <summary>
        /// Creates a timer only if none is pending. Its due time is 500 ms and its period is 0, so
        /// it fires once. Further calls during the wait are absorbed, because PositionDataSumChange
        /// nulls the field only when it starts.
        /// </summary>
        private void AddQueue_PositionDataSumChange()
        {
            //每筆資料只會在500ms後更新一次ui
            if (timer_positionDataSumChangeQueue == null)
            {
                timer_positionDataSumChangeQueue = new System.Threading.Timer(new TimerCallback(PositionDataSumChange), null, 500, 0);
            }
        }
        /// <summary>
        /// 未平倉部位加總
        /// </summary>
        /// <param name="state"></param>
        public void PositionDataSumChange(object state)
        {
            //處理完後清空timer
            if (timer_positionDataSumChangeQueue != null)
            {
                // The timer is cleared before the work starts, so a change arriving during the
                // calculation arms a new timer and gets a fresh pass. The callback runs on a
                // thread-pool thread, which is why changes to UI-bound data go through the
                // Dispatcher below.
                timer_positionDataSumChangeQueue.Dispose();
                timer_positionDataSumChangeQueue = null;
            }

            try
            {
                // The group's visible accounts, as "broker-account" strings. A missing groupID key
                // throws, and the outer catch then skips all the totals.
                List<string> Showaccount =Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList();
                

                decimal openPL = 0;
                decimal dayPL = 0;
                try
                {
                    List<string> CurrencyToSystem = new List<string>();
                    // Margins are sorted by currency, so currencies that are new to
                    // currencyToSystems are appended in sorted order; entries already in the list
                    // keep their place.
                    List<MarginData> list_margin = Common.list_all_margin.OrderBy(x => x.CurrencyToSystem).ToList();
                    foreach (MarginData margin in list_margin.ToList())
                    {
                            // A margin counts only if its account is in the current group and,
                            // when an account filter is set, also in that filter.
                            if (Showaccount.Contains(margin.BrokerID + "-" + margin.Account))
                            {
                                if(this.list_filter_brokerAcc.Count > 0)
                                {
                                    //必須包含在過濾篩選名單中
                                    if(!this.list_filter_brokerAcc.Contains(margin.BrokerID + "-" + margin.Account))
                                    {
                                        continue;
                                    }
                                }

                                //所有幣值(包含 TWD,USD...)
                                {
                                    // The local list records the currencies seen on this thread,
                                    // duplicates included, while the UI-bound currencyToSystems is
                                    // changed only through the dispatcher.
                                    CurrencyToSystem.Add(margin.CurrencyToSystem);
                                    var dop = this.Dispatcher.BeginInvoke(
                                           DispatcherPriority.Normal,
                                            new ThreadStart(
                                            () =>
                                            {
                                                // The Contains check inside the UI callback keeps
                                                // currencyToSystems free of duplicates even when
                                                // several margins share a currency.
                                                if (!currencyToSystems.Contains(margin.CurrencyToSystem))
                                                {
                                                    currencyToSystems.Add(margin.CurrencyToSystem);
                                                }
                                            }
                                            ));
                                }
                            }                        
                    }
                    //刪除已不存在顯示的幣值
                    foreach (string currency in currencyToSystems.Cast<string>().ToList())
                    {
                        // Any currency shown in the list but not seen in this pass is removed on
                        // the UI thread.
                        if (!CurrencyToSystem.Contains(currency))
                        {
                            var dop = this.Dispatcher.BeginInvoke(
                                   DispatcherPriority.Normal,
                                    new ThreadStart(
                                    () =>
                                    {
                                        currencyToSystems.Remove(currency);
                                    }
                                    ));
                        }
                    }
                    // These selection callbacks are posted after the add and remove callbacks at
                    // the same priority, so they run after them. With no preferred currency, the
                    // first entry is selected, or -1 if the list is empty. Otherwise the preferred
                    // currency's index is used, falling back to 0: [TWD,USD] with "USD" gives 1,
                    // and with "JPY" gives 0.
                    if(Common.PositionnCurreccy == "")
                    {
                        this.Dispatcher.BeginInvoke(
                               DispatcherPriority.Normal,
                                new ThreadStart(
                                () =>
                                {
                                    if(currencyToSystems.Count <= 0)
                                    {
                                        positionDataContext.SelectCurrencyIndex = -1;
                                    }
                                    else
                                    {
                                        positionDataContext.SelectCurrencyIndex = 0;
                                    }
                                }
                                ));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(
                               DispatcherPriority.Normal,
                                new ThreadStart(
                                () =>
                                {
                                    int selectCurrencyIndex = currencyToSystems.IndexOf(Common.PositionnCurreccy);
                                    if(selectCurrencyIndex >= 0)
                                    {
                                        positionDataContext.SelectCurrencyIndex = selectCurrencyIndex;
                                    }else
                                    {
                                        positionDataContext.SelectCurrencyIndex = 0;
                                    }
                                }
                                ));
                    }
                }
                catch (Exception ex)
                {
                    // A currency-list failure is logged here so that the position sums below are
                    // still computed.
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // These running totals are filled by the loop below and copied to
                // Common.SumPositionData only if no exception occurs first.
                decimal Sum_SumLongQty = 0;
                decimal Sum_SumShortQty = 0;
                decimal Sum_Qty = 0;
                decimal Sum_MarketValue = 0;
                decimal Sum_UsedMargin = 0;
                decimal Sum_LongAvailable = 0;
                decimal Sum_ShortAvailable = 0;
                decimal Sum_TodayProfit = 0;
                decimal Sum_TdBSPnL = 0;
                decimal Sum_DDelta = 0;
                decimal Sum_PctDGamma = 0;
                decimal Sum_DTheta = 0;
                decimal Sum_DVega = 0;
                decimal Sum_DRho = 0;

                //持倉
                foreach (PositionData pd in Common.list_all_position.ToList())
                {                    
                    //如果不包含於篩選清單不加總
                        if (Showaccount.Contains(pd.BrokerID + "-" + pd.Account))
                        {
                        // The account filter and the symbol filter apply only when they are
                        // non-empty; a position must pass both to be summed.
                        if (this.list_filter_brokerAcc.Count > 0)
                        {
                            //必須包含在過濾篩選名單中
                            if (!this.list_filter_brokerAcc.Contains(pd.BrokerID + "-" + pd.Account))
                            {
                                continue;
                            }
                        }
                        if(this.list_filter_symbol.Count > 0)
                        {
                            if (!this.list_filter_symbol.Contains(pd.Symbol))
                            {
                                continue;
                            }
                        }

                        // Looks up the rate for a pair such as "USD/TWD". A rate that does not
                        // parse, or is zero or negative, becomes 1, so that position's P/L is
                        // added without conversion.
                        string HDTRate = TCoreAPI.Util.GetCurrencyExchangeRate(pd.CurrencyToSystem + "/" + Common.PositionnCurreccy);
                            decimal HDTRate_ = 0;
                            decimal.TryParse(HDTRate, out HDTRate_);
                            if (HDTRate_ <= 0)
                            {
                                HDTRate_ = 1;
                            }

                            // long.MinValue marks a missing value and counts as 0. Example: OpenPL
                            // 100 at rate 30 adds 3000 to openPL. Only open and day P/L are
                            // converted; the other sums below stay in each position's own units.
                            decimal DayPL = pd.DayPL == long.MinValue ? 0 : pd.DayPL;
                            decimal OpenPL = pd.OpenPL == long.MinValue ? 0 : pd.OpenPL;
                            //加總持倉盈虧
                            openPL += OpenPL * HDTRate_;
                            //加總今日損益
                            dayPL += DayPL * HDTRate_;

                            Sum_SumLongQty += pd.SumLongQty;
                            Sum_SumShortQty += pd.SumShortQty;
                            // The quantity is netted: Buy adds and any other side subtracts, so
                            // buying 5 and selling 3 gives 2.
                            if (pd.Side == Define.SIDE.Buy)
                            {
                                Sum_Qty += pd.Qty;
                            }
                            else
                            {
                                Sum_Qty -= pd.Qty;
                            }

                            // Fields holding the long.MinValue marker are left out of their sums
                            // rather than added as zero.
                            if (pd.MarketValue != long.MinValue)
                            {
                                Sum_MarketValue += pd.MarketValue;
                            }
                            if (pd.UsedMargin != long.MinValue)
                            {
                                Sum_UsedMargin += pd.UsedMargin;
                            }

                            //持倉已，決定可用多量
                            Sum_LongAvailable += pd.LongAvailable;
                            //持倉已，決定可用空量
                            Sum_ShortAvailable += pd.ShortAvailable;

                            if (pd.TodayProfit != long.MinValue)
                            {
                                Sum_TodayProfit += pd.TodayProfit;
                            }
                            if (pd.TdBSPnL != long.MinValue)
                            {
                                Sum_TdBSPnL += pd.TdBSPnL;
                            }

                            // The Greek values are added directly, with no marker check and no
                            // currency conversion.
                            Sum_DDelta += pd.DDelta;
                            Sum_PctDGamma += pd.PctDGamma;
                            Sum_DTheta += pd.DTheta;
                            Sum_DVega += pd.DVega;
                            Sum_DRho += pd.DRho;
                    }
                }
                
                // The totals are written from the timer thread in one block, after every position
                // has been summed.
                Common.SumPositionData.OpenPL = openPL;
                Common.SumPositionData.DayPL = dayPL;
                Common.SumPositionData.Sum_SumLongQty = Sum_SumLongQty;
                Common.SumPositionData.Sum_SumShortQty = Sum_SumShortQty;
                Common.SumPositionData.Sum_Qty = Sum_Qty;
                Common.SumPositionData.Sum_MarketValue = Sum_MarketValue;
                Common.SumPositionData.Sum_UsedMargin = Sum_UsedMargin;
                Common.SumPositionData.Sum_LongAvailable = Sum_LongAvailable;
                Common.SumPositionData.Sum_ShortAvailable = Sum_ShortAvailable;
                Common.SumPositionData.Sum_TodayProfit = Sum_TodayProfit;
                Common.SumPositionData.Sum_TdBSPnL = Sum_TdBSPnL;
                Common.SumPositionData.Sum_DDelta = Sum_DDelta;
                Common.SumPositionData.Sum_PctDGamma = Sum_PctDGamma;
                Common.SumPositionData.Sum_DTheta = Sum_DTheta;
                Common.SumPositionData.Sum_DVega = Sum_DVega;
                Common.SumPositionData.Sum_DRho = Sum_DRho;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tags hold ints or strings; subitem_Click decides the action from them. When
        /// OrderManager_Jalrelor is "1", the Open menu and all its children, including Order Box,
        /// are left out of the menu.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            // If building fails part way, the items added before the failure are still returned.
            ContextMenu cm = new ContextMenu();
            try
            {
                MenuItem subitem;

                MenuItem openItem = new MenuItem();
                openItem.Header = Func.GetResource("PositionReport.Menu.k00", "Open...").ToString();//開啟交易
                openItem.Tag = 0;
                openItem.FontSize = 14.0;
                openItem.Click += subitem_Click;

                if (this.OrderManager_Jalrelor != "1")
                {
                    cm.Items.Add(openItem);
                }
                // When Common.IsM2 is false, the MC chart entry is added only if TCSystemName
                // starts with "MCTrader", and the DomTrader entry only when OrderManager_Jalrelor
                // is not "1".
                if (!Common.IsM2)
                {
                    string ITCMProduct = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    if (ITCMProduct.StartsWith("MCTrader"))
                    {
                        MenuItem subitem2 = new MenuItem();
                        subitem2.Header = Func.GetResource("PositionReport.Menu.k02", "Open MC Chart").ToString();//開啟MCChart
                        subitem2.Tag = 6;
                        subitem2.FontSize = 14.0;

                        System.Windows.Controls.Image Icon = new System.Windows.Controls.Image();
                        Icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/MultiCharts.png", ImageFormat.Png);
                        Icon.Height = 16;
                        Icon.Width = 16;
                        subitem2.Icon = Icon;



                        subitem2.Click += subitem_Click;
                        openItem.Items.Add(subitem2);
                    }

                    if (this.OrderManager_Jalrelor != "1")
                    {
                        subitem = new MenuItem();
                        subitem.Header = Func.GetResource("PositionReport.Menu.k01", "DomTrader").ToString();
                        subitem.Tag = 5;
                        subitem.FontSize = 14.0;
                        System.Windows.Controls.Image Icon = new System.Windows.Controls.Image();
                        Icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/A00026.png", ImageFormat.Png);
                        Icon.Height = 16;
                        Icon.Width = 16;
                        subitem.Icon = Icon;
                        subitem.Click += subitem_Click;
                        openItem.Items.Add(subitem);
                    }
                }

                //加入OrderBox
                MenuItem subitem5 = new MenuItem();
                subitem5.Header = Func.GetResource("PositionReport.k88", "Order Box").ToString();
                subitem5.Tag = 4;
                subitem5.FontSize = 14.0;
                subitem5.Click += subitem_Click;
                System.Windows.Controls.Image Icon5 = new System.Windows.Controls.Image();
                Icon5.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/order_box.png", ImageFormat.Png);
                Icon5.Height = 16;
                Icon5.Width = 16;
                subitem5.Icon = Icon5;
                openItem.Items.Add(subitem5);

                if (this.OrderManager_Jalrelor != "1")
                {
                    // The separator after Open is added only when Open itself is shown, so the
                    // menu never starts with a separator.
                    cm.Items.Add(new Separator());
                }

                subitem = new MenuItem();
                subitem.Header = Func.GetResource("TradeReport.k60", "").ToString();
                subitem.Tag = 1;
                subitem.FontSize = 14.0;
                subitem.Click += subitem_Click;
                System.Windows.Controls.Image Icon2 = new System.Windows.Controls.Image();
                Icon2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/column_lock.png", ImageFormat.Png);
                Icon2.Height = 16;
                Icon2.Width = 16;
                subitem.Icon = Icon2;
                cm.Items.Add(subitem);

                MenuItem exportItem = new MenuItem();
                exportItem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                exportItem.Tag = 3;
                exportItem.FontSize = 14.0;
                exportItem.Click += subitem_Click;
                System.Windows.Controls.Image Icon3 = new System.Windows.Controls.Image();
                Icon3.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/csv.png", ImageFormat.Png);
                Icon3.Height = 16;
                Icon3.Width = 16;
                exportItem.Icon = Icon3;
                cm.Items.Add(exportItem);



                // The two RTD tag entries appear only when the OrderManagerRTD setting is "1"; its
                // default is "0".
                string OrderManagerRTD_Enable = Func.GetAppGlobalPermanentData("OrderManagerRTD", "0", false).ToString();
                if (OrderManagerRTD_Enable == "1")
                {
                    MenuItem item4_1 = new MenuItem();
                    item4_1.Header = Func.GetResource("TradeReport.k83", "Copy this RTD tag").ToString();//Copy RTD tag
                    item4_1.Tag = "rtd_this";
                    item4_1.FontSize = 14.0;
                    item4_1.Click += subitem_Click;
                    cm.Items.Add(item4_1);

                    MenuItem item4_2 = new MenuItem();
                    item4_2.Header = Func.GetResource("TradeReport.k82", "Copy all RTD tag").ToString();//Copy RTD tag
                    item4_2.Tag = "rtd";
                    item4_2.FontSize = 14.0;
                    item4_2.Click += subitem_Click;
                    cm.Items.Add(item4_2);
                }

                // The summary-row toggle appears only when OrderManager_PositionSummaryRow is "1".
                // Its check mark is read from IsShowTotalRow when the menu is built, and
                // IsCheckable lets WPF flip IsChecked on each click.
                string sumVisibiltyvalue = Func.GetAppGlobalPermanentData("OrderManager_PositionSummaryRow", "0", false).ToString();
                if(sumVisibiltyvalue == "1")
                {
                    MenuItem subitem1 = new MenuItem();
                    subitem1.Header = Func.GetResource("PositionReport.Menu.ShowSumRow", "显示首列加总").ToString(); //顯示首列加總
                    subitem1.IsChecked = this.positionDataContext.IsShowTotalRow;
                    subitem1.IsCheckable = true;
                    subitem1.Tag = "sum";
                    subitem1.FontSize = 14.0;
                    subitem1.Click += subitem_Click;
                    cm.Items.Add(subitem1);
                }

                cm.Items.Add(new Separator());
                MenuItem columnSettingItem = new MenuItem();
                columnSettingItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                columnSettingItem.Tag = 2;
                columnSettingItem.FontSize = 14.0;
                columnSettingItem.Click += subitem_Click;
                System.Windows.Controls.Image Icon6 = new System.Windows.Controls.Image();
                Icon6.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/tool.png", ImageFormat.Png);
                Icon6.Height = 16;
                Icon6.Width = 16;
                columnSettingItem.Icon = Icon6;
                cm.Items.Add(columnSettingItem);

                cm.Items.Add(new Separator());

                MenuItem logItem = new MenuItem();
                logItem.Header = Func.GetResource("Margin.k00", "Print log").ToString();
                logItem.Tag = "log";
                logItem.FontSize = 14.0;
                logItem.Click += subitem_Click;
                cm.Items.Add(logItem);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return cm;
        }


        private void myDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The row data is cleared first, so a right-click on a header or on empty space
                // leaves temp_position_data null.
                temp_position_data = null;

                var senderObject = e.OriginalSource as DependencyObject;
                // Walks up the visual tree from the element that was clicked until it reaches a
                // cell or a column header.
                while (senderObject != null && !(senderObject is System.Windows.Controls.DataGridCell) && !(senderObject is DataGridColumnHeader))
                    senderObject = VisualTreeHelper.GetParent(senderObject);

                // A click that is on neither a cell nor a header leaves frozenColumnIndex
                // unchanged.
                if (senderObject == null) return;

                if (senderObject is DataGridColumnHeader)
                {
                    var header = senderObject as DataGridColumnHeader;
                    // The display index, not the column's position in Columns, is stored, so it
                    // follows any reordering the user has done.
                    this.frozenColumnIndex = header.DisplayIndex;
                }
                else if (senderObject is System.Windows.Controls.DataGridCell)
                {
                    var cell = senderObject as System.Windows.Controls.DataGridCell;
                    this.frozenColumnIndex = cell.Column.DisplayIndex;

                    while (senderObject != null && !(senderObject is System.Windows.Controls.DataGridRow))
                        senderObject = VisualTreeHelper.GetParent(senderObject);

                    System.Windows.Controls.DataGridRow row = senderObject as System.Windows.Controls.DataGridRow;

                    if (row != null)
                    {
                        int DataRow = FindRowIndex(row);
                        // The row's item index picks the bound object. An item that is not
                        // PositionData yields null, which leaves temp_position_data null.
                        PositionData current_row_data = myDataGrid.Items[DataRow] as PositionData;

                        if (current_row_data != null)
                        {
                            temp_position_data = current_row_data;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds the DataGrid that owns the row container and asks its generator for the item
        /// index; IndexFromContainer returns -1 for an element that is not one of its containers.
        /// </summary>
        private int FindRowIndex(System.Windows.Controls.DataGridRow row)
        {
            System.Windows.Controls.DataGrid dataGrid =
                ItemsControl.ItemsControlFromItemContainer(row) as System.Windows.Controls.DataGrid;
            int index = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
            return index;
        }
    }
}
