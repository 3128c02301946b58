/*
 * Wires this order-entry control to the shared quote API and keeps its order-type, iceberg and
 * expiry displays in step with server data. Connect gets the quote API on a background thread,
 * hooks its config, quote, topic and server-time events, and on first setup registers four
 * framework messages that OrderBox_Unloaded later removes. subsymbol subscribes the current symbol
 * and its underlying unless they are already in m_list_subSymbol, then reads the contract expiry
 * and shows or hides a near-expiry banner through the dispatcher. OnServerTimeDiff repeats that
 * day count from the stored m_end_date whenever the server-adjusted date changes. Config callbacks
 * fill the BreakRefMultiple, BreakRefPercent and TASPriceLimit maps, and topic updates reload
 * sliced and iceberg settings before calling ShowHideIceberg.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using System.Diagnostics;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Sets whether the iceberg time-in-force item and its panels are shown. Whenever the
        /// iceberg item is hidden while selected, the selection falls back to index 0, so a hidden
        /// entry never stays selected. Nothing changes when NewOrderBox_Jalrelor is "1".
        /// </summary>
        private void ShowHideIceberg()
        {
            // Any exception here is logged with its stack trace and swallowed, so a failed
            // visibility update leaves the combo and panels as they were at the point of failure.
            try
            {
                if (NewOrderBox_Jalrelor != "1")
                {
                    // When sliced settings are turned off globally, the iceberg item and both the
                    // iceberg and variance panels are hidden whatever nowenable or the ROD state
                    // say, and the method stops there.
                    if (I4Framework.Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "0")
                    {
                        foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                        {
                            if (item.Tag.ToString() == "Iceberg")
                            {
                                stackPanel_Variance.Visibility = Visibility.Collapsed;
                                item.Visibility = Visibility.Collapsed;
                                if (combobox_TimeInForce.SelectedItem == item)
                                    combobox_TimeInForce.SelectedIndex = 0;
                            }
                        }
                        stackPanel_iceberg.Visibility = Visibility.Collapsed;
                        stackPanel_Variance.Visibility = Visibility.Collapsed;
                        return;
                    }
                    // nowenable is set to 1 in Connect once an account subscription has been made;
                    // only then is the iceberg panel shown. Nothing in this method collapses it
                    // again except the sliced-settings-off branch above.
                    if (nowenable == 1)
                    {
                        stackPanel_iceberg.Visibility = Visibility.Visible;
                    }
                    // While ROD is visible, now_iceberg_enable alone decides the iceberg item: 0
                    // hides it and resets the selection, any other value shows it. Both branches
                    // return, so the final hide loop below runs only when ROD is not visible.
                    if (orderData.RODVisibility == Visibility.Visible)
                    {
                        if (now_iceberg_enable == 0)
                        {
                            foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                            {
                                if (item.Tag.ToString() == "Iceberg")
                                {
                                    stackPanel_Variance.Visibility = Visibility.Collapsed;
                                    item.Visibility = Visibility.Collapsed;
                                    if (combobox_TimeInForce.SelectedItem == item)
                                        combobox_TimeInForce.SelectedIndex = 0;
                                }
                            }
                            return;
                        }
                        else
                        {
                            // Only the item is made visible here; the variance panel is left as it
                            // is, and QuoteAPI_OnSetTopic opens it when the iceberg item ends up
                            // selected.
                            foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                            {
                                if (item.Tag.ToString() == "Iceberg")
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                            return;
                        }
                    }
                    // ROD not visible: iceberg is never offered, so the item is hidden and a
                    // selected iceberg entry falls back to index 0, as in the branches above.
                    foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                    {
                        if (item.Tag.ToString() == "Iceberg")
                        {
                            stackPanel_Variance.Visibility = Visibility.Collapsed;
                            item.Visibility = Visibility.Collapsed;
                            if (combobox_TimeInForce.SelectedItem == item)
                                combobox_TimeInForce.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Chooses the order-type item, and for m_type 2 also the position-effect item, from the
        /// preset m_OrderTypeSelect. m_type 0 changes nothing; 1 picks an order type; 2 first picks
        /// a position effect by m_covered and then an order type. Errors are logged and swallowed.
        /// </summary>
        private void SetOrderTypeAndTimeInForce()
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"[SetOrderTypeAndTimeInForce] m_type={m_type} m_covered={m_covered}");
                if (m_type == 0)
                    return;
                else if (m_type == 1)
                {
                    // Clearing the selection first means that choosing the same item again still
                    // registers as a selection change.
                    combobox_OrderType.SelectedIndex = -1;
                    if (combobox_OrderType.Items.Count > 0)
                    {
                        string strtag = "0";
                        // Maps the preset index to an order-type tag. Presets 1 and 25 give "11"
                        // when the order-type matrix has a JOIN key and "599" otherwise; preset 2
                        // gives "10" with a HIT key, else "499". Any unlisted preset keeps the
                        // default "0", which in practice ends in the index-0 fallback unless an
                        // item carries that tag.
                        switch (m_OrderTypeSelect)
                        {
                            case 0:
                                strtag = "2";
                                break;
                            case 1:
                            case 25:
                                if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                    strtag = "599";
                                else
                                    strtag = "11";
                                break;
                            case 2:
                                if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                    strtag = "499";
                                else
                                    strtag = "10";
                                break;
                            case 3:
                                strtag = "699";
                                break;
                            case 4:
                                strtag = "15";
                                break;
                        }
                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"[SetOrderTypeAndTimeInForce] 0 strtag={strtag}");

                        bool bempty = false;
                        // Only a visible item with the exact tag is chosen. Iterating over a
                        // ToList copy keeps the loop independent of the live Items collection
                        // while SelectedItem changes. Example: preset 2 with no HIT key gives tag
                        // "499", and if that item is hidden the selection falls back to index 0.
                        foreach (ComboBoxItem item in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                        {
                            if (item.Tag.ToString() == strtag && item.Visibility == Visibility.Visible)
                            {
                                combobox_OrderType.SelectedItem = item;
                                bempty = true;
                                break;
                            }
                        }
                        if (bempty == false)
                            combobox_OrderType.SelectedIndex = 0;
                    }
                }
                else if (m_type == 2)
                {

                    // Position-effect and covered-order presets apply only when coverage is
                    // enabled in the app settings; otherwise this branch changes nothing, not even
                    // the order type.
                    if (I4Framework.Func.GetAppGlobalPermanentData("EnableCoverage", "1", false) != "1") return;

                    // A positive m_covered selects position-effect item 4, otherwise item 3, and
                    // each is chosen only if it is visible. Both indexing lines assume the combo
                    // holds at least five items.
                    if (m_covered > 0)
                    {
                        if ((combobox_PositionEffect.Items[4] as ComboBoxItem).Visibility == Visibility.Visible)
                            combobox_PositionEffect.SelectedIndex = 4;
                    }
                    else
                    {
                        if ((combobox_PositionEffect.Items[3] as ComboBoxItem).Visibility == Visibility.Visible)
                            combobox_PositionEffect.SelectedIndex = 3;
                    }
                    combobox_OrderType.SelectedIndex = -1;
                    if (combobox_OrderType.Items.Count > 0)
                    {
                        // The same mapping as the m_type 1 branch, except that unlisted presets
                        // default to tag "2" instead of "0".
                        string strtag = "2";
                        switch (m_OrderTypeSelect)
                        {
                            case 0:
                                strtag = "2";
                                break;
                            case 1:
                            case 25:
                                if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                    strtag = "599";
                                else
                                    strtag = "11";
                                break;
                            case 2:
                                if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                    strtag = "499";
                                else
                                    strtag = "10";
                                break;
                            case 3:
                                strtag = "699";
                                break;
                            case 4:
                                strtag = "15";
                                break;
                        }
                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"[SetOrderTypeAndTimeInForce] 1 strtag={strtag}");

                        bool bempty = false;
                        foreach (ComboBoxItem item in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                        {
                            if (item.Tag.ToString() == strtag && item.Visibility == Visibility.Visible)
                            {
                                combobox_OrderType.SelectedItem = item;
                                bempty = true;
                                break;
                            }
                        }
                        // Unlike the m_type 1 branch, the fallback here is the first visible order
                        // type rather than index 0. That matters when
                        // NewOrderBox_UpdateEnableCoverQty has hidden most order types for covered
                        // orders.
                        if (bempty == false)
                        {
                            foreach (ComboBoxItem item in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    combobox_OrderType.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Removes the four message handlers registered during Connect's first-time setup, so a
        /// later message cannot reach this control after it unloads.
        /// </summary>
        private void OrderBox_Unloaded(object sender, RoutedEventArgs e)
        {
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_ChangeSymbol");
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_ChangeAccount");
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_OnAccountUpdate");
            I4Framework.Func.UnRegisterMessage(this, "NewOrderBox_UpdateEnableCoverQty");
        }

        /// <summary>
        /// Subscribes quotes and greeks for the current symbol and quotes for its underlying, then
        /// works out how many days remain until a futures or options contract expires. It does
        /// nothing unless orderData exists and Bconn was set by Connect. It is called from
        /// Connect's background thread, so every UI change is queued through the dispatcher.
        /// </summary>
        private void subsymbol()
        {
            try
            {
                if (orderData != null && Bconn == true)
                {
                    issub = true;
                    if (orderData.Symbol != "")
                    {
                        // When trade-cost checking is enabled, the check is shown only for symbols
                        // beginning with "TC.O" and hidden for all others. With the setting off,
                        // the visibility is left unchanged.
                        if (I4Framework.Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) == "1")
                        {
                            if (orderData.Symbol.StartsWith("TC.O"))
                                orderData.CheckTradeCostVisibility = Visibility.Visible;
                            else
                                orderData.CheckTradeCostVisibility = Visibility.Collapsed;
                        }
                        // The symbol is added to m_list_subSymbol before the subscribe call runs,
                        // so a symbol is not subscribed again by this method even if that first
                        // call returned an error code.
                        if (!m_list_subSymbol.Contains(orderData.Symbol))
                        {
                            m_list_subSymbol.Add(orderData.Symbol);
                            // The subscription runs on its own thread, but Join blocks the caller
                            // until it ends, so subsymbol returns only after both SubSymbol and
                            // SubGreeks have completed. Return codes are only logged.
                            Thread thread = new Thread(() =>
                            {
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"SubSymbol:{orderData.Symbol}");
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"SubGreeks:{orderData.Symbol}");
                                var ret_sub_symbol = Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"SubSymbol ret={ret_sub_symbol}");
                                var ret_sub_greeks = Quote.SubGreeks(QuoteAPI, orderData.Symbol);
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"SubGreeks ret={ret_sub_greeks}");
                            });
                            thread.Start();
                            thread.Join();
                        }
                    }
                    // The underlying gets a quote subscription only, with no greeks, and the same
                    // once-only guard through m_list_subSymbol.
                    if (symbol_underlying != "")
                    {
                        if (!m_list_subSymbol.Contains(symbol_underlying))
                        {
                            m_list_subSymbol.Add(symbol_underlying);
                            Thread thread = new Thread(() =>
                            {
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"SubSymbolUnderlying:{symbol_underlying}");
                                var ret_sub_underlying = Quote.SubSymbol(QuoteAPI, 1, symbol_underlying);
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"SubSymbol Underlying ret={ret_sub_underlying}");
                            });
                            thread.Start();
                            thread.Join();
                        }
                    }
                    // Only futures ("TC.F.") and options ("TC.O.") symbols have an expiry checked.
                    // Note that this test uses orderData.Symbol, while the banner text below
                    // chooses its wording from m_symbol.
                    if (orderData.Symbol.StartsWith("TC.F.") || orderData.Symbol.StartsWith("TC.O."))
                    {
                        string retUnknown = QuoteAPI.GetExpirationDate(orderData.Symbol);
                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"Symbol = {orderData.Symbol} EndDate = {retUnknown}");
                        string t = "";
                        try
                        {
                            // An expiry string of at least 8 characters is read as a four-digit
                            // year, month and day. Characters 2 to 7 are reformatted as two-digit
                            // year, month and day separated by slashes, so the stored m_end_date
                            // is 8 characters long. A shorter string is kept in t and ignored,
                            // leaving m_end_date, m_left_day and the banner unchanged.
                            if (retUnknown.Length >= 8)
                            {
                                t = retUnknown.Substring(2, 2) + "/" + retUnknown.Substring(4, 2) + "/" + retUnknown.Substring(6, 2);
                                // The day count and banner are recalculated only when the expiry
                                // differs from the stored one, so repeated calls for the same
                                // contract do no UI work.
                                if (m_end_date != t)
                                {
                                    m_end_date = t;
                                    // Local time is shifted by the server offset in seconds and
                                    // round-tripped through a date-only string, which drops the
                                    // time of day. t2 rebuilds a four-digit year by prefixing
                                    // "20". The subtraction therefore counts whole calendar days.
                                    // For example, an expiry three days after the server date
                                    // gives m_left_day 3.
                                    DateTime t1 = Convert.ToDateTime(DateTime.Now.AddSeconds(diff_servertime).ToString("yyyy/MM/dd"));
                                    DateTime t2 = Convert.ToDateTime("20" + t);
                                    m_left_day = (t2 - t1).Days;
                                    symbolData.LeftDay = m_left_day;
                                    // With m_left_day 3 and min_left_day 5, the warning grid and
                                    // first message panel are shown with the expiry and days left.
                                    // A value above min_left_day hides the first panel instead.
                                    if (m_left_day <= min_left_day)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            grid_msg.Visibility = Visibility.Visible;
                                            stackPanel_msg1.Visibility = Visibility.Visible;
                                            text_endDate.Text = m_end_date;
                                            if (m_symbol.StartsWith("TC.F."))
                                            {
                                                text_context.Text = Func.GetResource("NewOrderBox.k67", "期货合约临近到期日").ToString();
                                            }
                                            else if (m_symbol.StartsWith("TC.O."))
                                            {
                                                text_context.Text = Func.GetResource("NewOrderBox.k39", "期权合约临近到期日").ToString();
                                            }
                                            text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
                                            I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, $"m_left_day <= mIn_left_day Symbol = {orderData.Symbol} EndDate = {text_leftday.Text}");
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            // grid_msg also hosts stackPanel_msg2, so the grid is
                                            // hidden only when that second message is not showing
                                            // either.
                                            if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                                grid_msg.Visibility = Visibility.Collapsed;
                                            stackPanel_msg1.Visibility = Visibility.Collapsed;
                                        }));
                                    }
                                }
                            }
                            else
                            {
                                t = retUnknown;
                            }
                        }
                        catch (Exception ex)
                        {
                            m_end_date = "";
                            m_left_day = -1;
                            symbolData.LeftDay = m_left_day;
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, $"quote.Symbol={orderData.Symbol} quote.EndDate={retUnknown}");
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                    grid_msg.Visibility = Visibility.Collapsed;
                                stackPanel_msg1.Visibility = Visibility.Collapsed;
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region API回调事件
        /// <summary>
        /// 更新授时补差
        /// </summary>
        /// <param name="TimeDiff"></param>
        private void OnServerTimeDiff(int TimeDiff)
        {
            try
            {
                // Stores the offset for subsymbol's later day counts. The day count here is
                // recomputed only when the server-adjusted date differs from server_date, so
                // repeated offset updates within one day change nothing.
                diff_servertime = TimeDiff;
                Trace.WriteLine("[memberAPI_OnServerTimeDiff] " + TimeDiff);
                DateTime t1 = Convert.ToDateTime(DateTime.Now.AddSeconds(TimeDiff).ToString("yyyy/MM/dd"));
                if (server_date != t1.ToString("yyyy/MM/dd"))
                {
                    server_date = t1.ToString("yyyy/MM/dd");
                    // m_end_date is either empty or in the 8-character two-digit-year format
                    // written by subsymbol, so this check skips the recalculation when no valid
                    // expiry is known.
                    if (m_end_date.Length < 6)
                        return;
                    if (m_symbol.StartsWith("TC.F.") || m_symbol.StartsWith("TC.O."))
                    {
                        DateTime t2 = Convert.ToDateTime("20" + m_end_date);
                        // This uses the same whole-day arithmetic and min_left_day threshold as
                        // subsymbol, so the banner keeps counting down across midnight without a
                        // new expiry lookup.
                        m_left_day = (t2 - t1).Days;
                        symbolData.LeftDay = m_left_day;
                        if (m_left_day <= min_left_day)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                grid_msg.Visibility = Visibility.Visible;
                                stackPanel_msg1.Visibility = Visibility.Visible;
                                text_endDate.Text = m_end_date;
                                if (m_symbol.StartsWith("TC.F."))
                                {
                                    text_context.Text = Func.GetResource("NewOrderBox.k67", "期货合约临近到期日").ToString();
                                }
                                else if (m_symbol.StartsWith("TC.O."))
                                {
                                    text_context.Text = Func.GetResource("NewOrderBox.k39", "期权合约临近到期日").ToString();
                                }
                                text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                    grid_msg.Visibility = Visibility.Collapsed;
                                stackPanel_msg1.Visibility = Visibility.Collapsed;
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// API连接
        /// </summary>
        private void Connect()
        {
            // The first call, while QuoteAPI is still null, does all setup on a background thread.
            // Later calls only resubscribe the topic and symbols on the calling thread.
            // GetOrderTypeMatrix then runs on the caller's thread without waiting for that
            // background thread.
            try
            {
                if (QuoteAPI == null)
                {
                    Thread thread = new Thread(() =>
                    {
                        // If the global quote API is not yet available, the thread ends without
                        // doing anything and QuoteAPI stays null, so the next call to Connect
                        // tries again.
                        QuoteAPI = Func.GetGlobalData("QuoteAPI") as TCQuoteAPIEx;
                        if (QuoteAPI != null)
                        {
                            Bconn = true;
                            Func.UpdateUI();
                            QuoteAPI.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
                            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                            // An empty topic marks first-time setup. Assigning it here makes the
                            // message registrations below run only once per control instance, even
                            // if a later Connect starts this thread again.
                            if (string.IsNullOrEmpty(topic))
                            {
                                topic = "App_OrderBox_" + GetHashCode();
                                NewOrderBox_Jalrelor = Func.GetClientGlobalData("NewOrderBox_Jalrelor") as string;
                                // Unless NewOrderBox_Jalrelor is "1", sliced settings are either
                                // disabled at once through budongxuan and by collapsing the
                                // slice-type and ROD options, or loaded on the UI thread keyed by
                                // the fund name. ShowHideIceberg runs only after those settings
                                // have been read.
                                if (NewOrderBox_Jalrelor != "1")
                                {
                                    if (I4Framework.Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "0")
                                    {
                                        budongxuan();
                                        orderData.SliceTypeVisibility = orderData.RODVisibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                                        {
                                            SlicedSetting(QuoteAPI.FundName, m_symbol);
                                            IcebergSetting(QuoteAPI.FundName, m_symbol);
                                            ShowHideIceberg();
                                        }));
                                    }
                                }
                                string Menu = I4Framework.Func.GetClientConfigData("ClientControl.xml", "Interface.Menu");
                                string[] sArray = Menu.Split(',');
                                // Shows the flash entry when any comma-separated menu entry ends
                                // with "(FLASH)", compared without regard to case. Nothing here
                                // hides it again.
                                foreach (string str in sArray)
                                {
                                    if (str.ToUpper().EndsWith("(FLASH)"))
                                        orderData.FlashEntryVis = Visibility.Visible;
                                }
                                Func.RegisterMessage(this, "NewOrderBox_ChangeSymbol", new Func.MsgEventHandler(e =>
                                {
                                    ControlCtrl ui = e.Sender as ControlCtrl;
                                    if (ui != null)
                                    {
                                        // Acts only when the incoming symbol differs from the
                                        // current one. The topic is unsubscribed before the symbol
                                        // changes and subscribed again after subsymbol, and the T3
                                        // spread values are reset to 0 so none are carried over
                                        // from the old symbol.
                                        if (orderData.Symbol != (ui.CustomControlData as OrderBoxParam).Symbol)
                                        {
                                            QuoteAPI.TopicDes(topic);
                                            issub = false;
                                            orderData.T3SpreadMid = 0;
                                            orderData.T3SpreadMin = 0;
                                            orderData.T3SpreadMax = 0;
                                            orderData.Symbol = (ui.CustomControlData as OrderBoxParam).Symbol;
                                            orderData.SymbolChanged((ui.CustomControlData as OrderBoxParam).Symbol, ((ui.CustomControlData as OrderBoxParam).childControlCtrl as NoSymbol).pc.id, ((ui.CustomControlData as OrderBoxParam).childControlCtrl as NoSymbol).pc.Symbol_id);
                                            subsymbol();
                                            QuoteAPI.TopicSub(topic);
                                        }
                                    }
                                }));
                                Func.RegisterMessage(this, "NewOrderBox_ChangeAccount", new Func.MsgEventHandler(e =>
                                {
                                    // Account reloading happens only while nowenable is 0. isempty
                                    // is captured before OnInitComponentCommand runs, so it
                                    // reflects whether OptionUp held anything before the init
                                    // step.
                                    if (nowenable == 0)
                                    {
                                        bool isempty = false;
                                        if (orderData.OptionUp == null || orderData.OptionUp.Count == 0)
                                            isempty = true;
                                        orderData.OnInitComponentCommand.Execute(null);
                                        Thread thread1 = new Thread(() =>
                                        {
                                            // Checks the trade-server connection up to 20 times,
                                            // two seconds apart, so for roughly 40 seconds at
                                            // most. On connection it either runs the
                                            // account-changed command or, when the option list
                                            // started empty, clears the four position and option
                                            // collections. If no connection is made, it only logs
                                            // each attempt.
                                            for (int i = 0; i < 20; i++)
                                            {
                                                if (Func.ServerIsConnect())
                                                {
                                                    if (!isempty)
                                                        orderData.OnAccountChangedCommand.Execute(null);
                                                    else
                                                    {
                                                        orderData.Positionup.Clear();
                                                        orderData.Postiondown.Clear();
                                                        orderData.OptionUp.Clear();
                                                        orderData.OptionDown.Clear();
                                                    }
                                                    break;
                                                }
                                                Thread.Sleep(2000);
                                                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "未从交易服务器获取到合约和资金,尝试第" + (i + 1).ToString() + "次");
                                            }
                                        });
                                        thread1.Start();
                                    }
                                    // Unless LoginEmptyAccountVis is "1", a new CheckTradeAPI is
                                    // wired to the account-update and topic handlers, stored as
                                    // the account control, and asked for this control's broker
                                    // group and account.
                                    if (Func.GetAppGlobalPermanentData("LoginEmptyAccountVis", "") != "1")
                                    {
                                        CheckTradeAPI checkTradeAPI = new CheckTradeAPI();
                                        checkTradeAPI.OnAccountUpdate += new CheckTradeAPI.OnAccountUpdateEventHandler(this.memberAPI_OnAccountUpdate);
                                        checkTradeAPI.OnSetTopic += CheckTradeAPI_OnSetTopic;
                                        orderData.AccountCtrl = checkTradeAPI;
                                        checkTradeAPI.RequestOrderBox_v2(orderData.BrokerGroup, orderData.Account);
                                    }
                                }));
                                Func.RegisterMessage(this, "NewOrderBox_OnAccountUpdate", new Func.MsgEventHandler(e =>
                                {
                                    if (orderData != null)
                                    {
                                        // Only an account with a broker group and account but no
                                        // fund name triggers a reconnect and an account
                                        // subscription. Success is marked by nowenable 1, which
                                        // also stops NewOrderBox_ChangeAccount from reloading the
                                        // account.
                                        if ((orderData.FundName == "" || orderData.FundName == null) && orderData.BrokerGroup != "" && orderData.Account != "")
                                        {
                                            Reconnect();
                                            QuoteAPI.SubCAApp_Account($"{orderData.BrokerGroup}-{orderData.Account}");
                                            nowenable = 1;
                                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "Reconnect()");
                                        }
                                    }
                                }));
                                Func.RegisterMessage(this, "NewOrderBox_UpdateEnableCoverQty", new Func.MsgEventHandler(e =>
                                {
                                    try
                                    {
                                        if (combobox_PositionEffect.SelectedIndex != -1)
                                        {
                                            // Nothing happens until a position effect is selected.
                                            // Its tag is passed on first, and the set of order
                                            // types is then rebuilt from m_covered.
                                            orderData.CoverageOffsetFlagChanged((combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());

                                            if (m_covered > 0) // 设置为平仓单
                                            {
                                                foreach (ComboBoxItem item in combobox_OrderType.Items)
                                                {
                                                    item.Visibility = Visibility.Collapsed;
                                                }
                                                // For covered orders, only types whose tag occurs in
                                                // the slash-joined list stay visible. The test is a
                                                // substring search on the whole string, not a
                                                // comparison against the split entries.
                                                var selects = combobox_OrderType.Items.Cast<ComboBoxItem>().Where(item =>
                                                {
                                                    return "2/15/25/12/1/4/17/3/11/10".IndexOf(item.Tag.ToString()) >= 0;
                                                });
                                                foreach (ComboBoxItem item in selects)
                                                    item.Visibility = Visibility.Visible;
                                            }
                                            else // 显示所有交易策略可用
                                            {
                                                foreach (ComboBoxItem item in combobox_OrderType.Items)
                                                {
                                                    item.Visibility = Visibility.Visible;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                            //判断当前内盘是否有该盘口权限
                            string strQueryName = "";
                            // Permission keys include the fund name when the API uses a token,
                            // otherwise they do not. Each key is subscribed only if GetUserConfig
                            // has nothing cached for it yet, so repeat setups do not subscribe
                            // twice.
                            if (QuoteAPI.IsToken)
                            {
                                strQueryName = "DCore.Payment." + QuoteAPI.FundName + ".Permission." + m_symbol;
                                if (QuoteAPI.GetUserConfig(strQueryName) == null)
                                    QuoteAPI.SubUserConfig(strQueryName, 2);
                                strQueryName = "DCore.Payment." + QuoteAPI.FundName + ".Permission.SEARCH." + m_symbol;
                                if (QuoteAPI.GetUserConfig(strQueryName) == null)
                                    QuoteAPI.SubUserConfig(strQueryName, 2);
                            }
                            else
                            {
                                strQueryName = "DCore.Payment.Permission." + m_symbol;
                                if (QuoteAPI.GetUserConfig(strQueryName) == null)
                                    QuoteAPI.SubUserConfig(strQueryName, 2);
                                strQueryName = "DCore.Payment.Permission.SEARCH." + m_symbol;
                                if (QuoteAPI.GetUserConfig(strQueryName) == null)
                                    QuoteAPI.SubUserConfig(strQueryName, 2);
                            }
                            strQueryName = "Common.Interface.EnableMarket";
                            if (QuoteAPI.GetUserConfig(strQueryName) == null)
                                QuoteAPI.SubUserConfig(strQueryName, 2);

                            strQueryName = "DCore.User.Group";
                            if (QuoteAPI.GetUserConfig(strQueryName) == null)
                                QuoteAPI.SubUserConfig(strQueryName, 2);
                            strQueryName = "DCore.User.Account";
                            if (QuoteAPI.GetUserConfig(strQueryName) == null)
                                QuoteAPI.SubUserConfig(strQueryName, 2);
                            subsymbol();
                            // The topic and account are subscribed only if the quote API is
                            // already connected at this point. Broker groups 5 and 8 are matched
                            // exactly by wrapping the group in '&' delimiters; they reconnect and
                            // subscribe the account, while every other group requests trust
                            // accounts. Either way nowenable becomes 1.
                            if (QuoteAPI.IsConnected())
                            {
                                QuoteAPI.OnTopicUpdate += QuoteAPI_OnSetTopic;
                                QuoteAPI.TopicSub(topic);
                                if (!string.IsNullOrEmpty(QuoteAPI.FundName) && orderData.BrokerGroup != "" && orderData.Account != "")
                                {
                                    if ("&5&8&".IndexOf("&" + orderData.BrokerGroup + "&") >= 0)
                                    {
                                        Reconnect();
                                        // For broker group 5, a 10-character account starting with
                                        // "1" loses that first character. For example, account
                                        // "1234567890" is subscribed as "5-234567890".
                                        if (orderData.BrokerGroup == "5" && orderData.Account.Length == 10 && orderData.Account.StartsWith("1"))
                                            QuoteAPI.SubCAApp_Account(orderData.BrokerGroup + "-" + orderData.Account.Substring(1));
                                        else
                                            QuoteAPI.SubCAApp_Account(orderData.BrokerGroup + "-" + orderData.Account);
                                    }
                                    else
                                        QuoteAPI.ReqTrustAccount();
                                    nowenable = 1;
                                }
                            }
                            // The server-time handler is added only on this background path, after
                            // the topic and account subscriptions, so OnServerTimeDiff works from
                            // whatever expiry subsymbol stored just before.
                            QuoteAPI.OnServerTimeDiff += OnServerTimeDiff;
                            Func.UpdateUI();
                        }
                    });
                    thread.Start();
                }
                else
                {
                    QuoteAPI.TopicSub(topic);
                    subsymbol();
                }
                GetOrderTypeMatrix();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles user-config pushes. A successful login subscribes to and queries three config
        /// keys. Each later reply whose data begins with "2" has "||" collapsed to "|" and is split
        /// on "|", and the second field is read as JSON. For example, "2||{\"X\":3}" yields the map
        /// {X: 3}.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            if (strQueryName == "DCORE.LOGIN.STATUS")
            {
                if (strData == "OK")
                {
                    QuoteAPI.SubUserConfig("BreakRefMultiple", 2);
                    QuoteAPI.QueryUserConfig("BreakRefMultiple", 2);
                    QuoteAPI.SubUserConfig("BreakRefPercent", 2);
                    QuoteAPI.QueryUserConfig("BreakRefPercent", 2);
                    QuoteAPI.SubUserConfig("TASPriceLimit", 2);
                    QuoteAPI.QueryUserConfig("TASPriceLimit", 2);
                }
            }
            else if (strQueryName == "BreakRefMultiple")
            {
                if (strData.StartsWith("2"))
                {
                    var arr = strData.Replace("||", "|").Split('|');
                    // Entries are merged into the existing map, so symbols in the reply overwrite
                    // their old values and symbols missing from the reply keep theirs. A reply
                    // with no second field makes arr[1] throw, and this handler has no catch
                    // around it.
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, int>>(arr[1]);

                    if (dict != null)
                    {
                        foreach (var symbol in dict.Keys)
                        {
                            BreakRefMultiple[symbol] = dict[symbol];
                        }
                    }
                }
            }
            else if (strQueryName == "BreakRefPercent")
            {
                if (strData.StartsWith("2"))
                {
                    var arr = strData.Replace("||", "|").Split('|');
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, decimal>>(arr[1]);
                    if (dict != null)
                    {
                        foreach (var symbol in dict.Keys)
                        {
                            BreakRefPercent[symbol] = dict[symbol];
                        }
                    }
                }
            }
            else if (strQueryName == "TASPriceLimit")
            {
                if (strData.StartsWith("2"))
                {
                    var arr = strData.Replace("||", "|").Split('|');
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(arr[1]);

                    if (dict != null)
                    {
                        foreach (var symbol in dict.Keys)
                        {
                            try
                            {
                                // Each value must hold two comma-separated decimals. For example,
                                // "1.5,2.5" stores the list [1.5, 2.5]. A value with fewer fields
                                // or one that fails to parse is skipped, and any exception for one
                                // symbol is swallowed so the remaining symbols are still
                                // processed.
                                string[] strarrPriceField = dict[symbol].Split(',');
                                decimal t1, t2;
                                if (strarrPriceField.Length > 1 && decimal.TryParse(strarrPriceField[0], out t1) && decimal.TryParse(strarrPriceField[1], out t2))
                                {
                                    if (!TASPriceLimit.ContainsKey(symbol))
                                    {
                                        TASPriceLimit[symbol] = new List<decimal>();
                                    }
                                    TASPriceLimit[symbol] = new List<decimal> { t1, t2 };
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes no action for any topic.
        /// </summary>
        private void TradeAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
        }
        /// <summary>
        /// A notice on this control's own topic reloads sliced and iceberg settings on the UI
        /// thread, keyed by "BrokerGroup-Account" instead of the fund name that Connect uses. It
        /// returns early when sliced settings are disabled. App_MarketConvertUpdate notices rebuild
        /// the order-type matrix.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                if (strTopic == topic)
                {
                    var m = I4Framework.Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false);
                    if (m == "0")
                        return;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                    {
                        SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                        IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                        ShowHideIceberg();
                        // ShowHideIceberg runs first, so the iceberg controls are enabled only if
                        // the selected item is still a visible Iceberg entry. The disclose
                        // quantity and slice type are then restored from now_iceberg_qty and
                        // now_iceberg_type.
                        var cbitem = (combobox_TimeInForce.SelectedItem as ComboBoxItem);
                        if (cbitem.Tag.ToString() == "Iceberg" && cbitem.Visibility == Visibility.Visible)
                        {
                            checkBox_iceberg.Visibility = Visibility.Collapsed;
                            intUpDown_disclose.IsEnabled = true;
                            ComboBox_slice.IsEnabled = true;
                            stackPanel_Variance.Visibility = Visibility.Visible;
                            stackPanel_iceberg.Visibility = Visibility.Visible;
                            intUpDown_disclose.Value = now_iceberg_qty;
                            ComboBox_slice.SelectedIndex = now_iceberg_type;
                        }
                    }));
                }
                else if (strTopic == "App_MarketConvertUpdate")
                {
                    GetOrderTypeMatrix();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Takes no action when the control loads.
        /// </summary>
        private void OrderBox_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
