/*
 * Shows a dialog for exercising, or giving up exercise of, long option positions, and sends the
 * chosen action to the trade API as a key=value request string. When the window loads it fills the
 * account list from the shared position list. Picking an account fills the position list, and
 * picking a position binds that position to the panels, sets quantity limits and subscribes to its
 * quote so the option style can arrive later and re-evaluate the buttons. In combination mode a
 * second list offers opposite call/put positions that match the first leg, and submitting joins
 * both symbols into one combined symbol. The chosen legs and the last request's symbol and account
 * are kept in static fields, which every instance shares; closing the window clears the legs.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using static I4Framework.Define;
using Xceed.Wpf.Toolkit;
using System.Threading;
using System.Windows.Threading;
using CommonControl;

namespace Order
{
    /// <summary>
    /// Interaction logic for ExerciseWindow.xaml
    /// </summary>
    public partial class ExerciseWindow : Window
    {
        /// <summary>
        /// First leg. The constructor sets it, and each position selection replaces it. Every
        /// handler reads it, and the Closing handler sets it back to null. Because it is static, a
        /// second open window would overwrite it.
        /// </summary>
        private static PositionData data = null;
        /// <summary>
        /// Second leg of a combination exercise. It is non-null only while a leg is selected in
        /// combobox_position2, and being non-null makes btn_ok_Click build a combined symbol.
        /// </summary>
        private static PositionData data2 = null;
        /// <summary>
        /// 1 means single exercise and 2 means combination exercise. RadioButton_Click switches it.
        /// In mode 2 the account handler lists only SSE/SZSE positions, and selecting a position
        /// rebuilds the second-leg list.
        /// </summary>
        private int m_exercise_type = 1;

        /// <summary>
        /// The incoming position is stored before Loaded runs, so the Loaded handler can preselect
        /// its account. That selection then cascades into the position list.
        /// </summary>
        public ExerciseWindow(PositionData pd)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            this.Owner = Application.Current.MainWindow;
            data = pd;
            this.Loaded += new RoutedEventHandler(ExerciseWindow_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(ExerciseWindow_Closing);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_giveUp.Click += new RoutedEventHandler(btn_giveUp_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            // These public statics are overwritten with the symbol and "BrokerID-Account" of each
            // request that is sent, so they reflect the latest request only.
            m_symbol = "";
            m_broker_acc = "";
            // Selecting an account repopulates combobox_position, which fires this handler. The
            // combo boxes therefore update in the order account, then position, then second leg.
            combobox_position.SelectionChanged += new SelectionChangedEventHandler(combobox_position_SelectionChanged); ;
            combobox_position2.SelectionChanged += Combobox_position2_SelectionChanged;
            combobox_account.SelectionChanged += new SelectionChangedEventHandler(combobox_account_SelectionChanged);
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            if (QuoteAPI == null)
            {
                new Thread((ThreadStart)delegate {
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }).Start();
            }
            // The setting defaults to "1", so the combination-exercise radio button is visible
            // unless a stored value other than "1" exists.
            string enable = Func.GetAppGlobalPermanentData("EnableExerciseCombPosition", "1", false);
            if (enable == "1")
            {
                radioBtn_combPosition.Visibility = System.Windows.Visibility.Visible;
            }
            else
            { 
                radioBtn_combPosition.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        

        /// <summary>
        /// Drops the quote subscription and clears the shared static legs, so a window opened later
        /// does not start with positions from this one.
        /// </summary>
        private void ExerciseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try{
                // An empty sub_symbol means no symbol is subscribed at the moment.
                if (QuoteAPI != null && sub_symbol!="")
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, sub_symbol);
                }

                data = null;
                data2 = null;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Quote callback used only to learn a contract's OptionStyle. UI work is posted through
        /// the window's Dispatcher because WPF controls may only be touched on their own thread.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                // Only option-contract quote packets are looked at; every other data type or
                // symbol type is ignored.
                if (DataType == (int)DS_DATA_TYPE.QUOTE && SymbolType == (int)TC.TCSYMBOLTYPE.TC_OPTIONCONTRACT)
                {
                    TCQuoteWrapperAPILib.QuoteDataOption quote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                    // A quote for any symbol other than the one currently subscribed is answered
                    // by unsubscribing that symbol, which cleans up leftovers from earlier
                    // selections.
                    if (quote.Symbol == sub_symbol)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                        {
                            try
                            {
                                // The position is read from the selection at the time the posted
                                // delegate runs, not from the time the quote arrived.
                                ComboBoxItem cbi = combobox_position.SelectedItem as ComboBoxItem;
                                if (cbi != null && cbi.Tag != null)
                                {
                                    PositionData pd = cbi.Tag as PositionData;

                                    Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnQuoteData] Symbol=" + quote.Symbol + " OptionStyle=" + quote.OptionStyle);
                                    // An empty style means it is not known yet, so the
                                    // subscription stays open. Once a style arrives it is stored
                                    // on the position, the symbol is unsubscribed, and the button
                                    // state is worked out again.
                                    if (quote.OptionStyle != "" )
                                    {
                                        pd.OptionStyle = quote.OptionStyle;
                                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                                        UpdatePositionCanExerciseStatus(pd);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        });
                    }
                    else
                    {
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
           
        }

        /// <summary>
        /// Sends a give-up request with ACTIONTYPE=2 for the quantity in intUpDown_qty. The finally
        /// block closes the window on every path, including after the user declines the
        /// confirmation.
        /// </summary>
        private void btn_giveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Positions with ValueType 1 first ask for confirmation using the
                // ExerciseWindow.k09 resource text.
                if (data.ValueType == 1)
                {
                    //弹框是否确认放弃行权
                    TCoreAPI.DialogWindow dlg = new TCoreAPI.DialogWindow(false);
                    dlg.Owner = Application.Current.MainWindow;
                    dlg.txtBlock1.Text = Func.GetResource("ExerciseWindow.k09", "").ToString();
                    dlg.ShowDialog();
                    // Only an explicit false result cancels; a dialog closed without any result
                    // lets the request go ahead.
                    if (dlg.DialogResult.HasValue && dlg.DialogResult != true)
                    {
                        return;
                    }
                }
                // If the spinner has no value, reading Value throws; the exception is logged and
                // the window still closes.
                int qty = intUpDown_qty.Value.Value;//需要放弃行权的手数
                if (ToggleButtons.TradeAPI != null)
                {
                    // Example: symbol S, quantity 3 and CanExerciseQty 5 give
                    // "SYMBOL=S&VOLUME=3&ACTIONTYPE=2&LONGQTY=5", to which a CLOSE parameter is
                    // added below.
                    string req_str = "SYMBOL=" + data.Symbol + "&VOLUME=" + qty + "&ACTIONTYPE=2&LONGQTY=" + data.CanExerciseQty;
                    m_symbol = data.Symbol;
                    m_broker_acc = data.BrokerID + "-" + data.Account;
                    // CLOSE is 1 when the close-type panel is hidden, and 2, 3 or 4 for the T, Y
                    // or Auto radio buttons. If the panel is visible but none is checked, no CLOSE
                    // is added.
                    if (stackPanel_type.Visibility != System.Windows.Visibility.Visible)//非上期能源，传1，能能全平			
                    {
                        req_str += "&CLOSE=1";
                    }
                    else if (radioBtn_t.IsChecked == true)	//对应UI上的選T，传2
                    {
                        req_str += "&CLOSE=2";
                    }
                    else if (radioBtn_y.IsChecked == true)	//对应UI上的選Y，传3 
                    {
                        req_str += "&CLOSE=3";
                    }
                    else if (radioBtn_auto.IsChecked == true)	//对应UI上的A，传4
                    {
                        req_str += "&CLOSE=4";
                    }
                    // The request id is always 1. The account argument has the "BrokerID-Account"
                    // form, which also appears in the account combo Tags.
                    int m_reqId = 1;
                    ToggleButtons.TradeAPI.GeneralQuery(m_reqId, "ExecEtfOptExercise", req_str, 1, m_broker_acc);
                    Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + req_str + " " + m_broker_acc);
                }
                return;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            finally
            { 
                this.Close(); 
            }
        }
        /// <summary>
        /// Binds the newly selected position and sets the visible panels, the quote subscription,
        /// the quantity limits and the button state from its symbol prefix and quantities.
        /// </summary>
        private void combobox_position_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbi = combobox_position.SelectedItem as ComboBoxItem;
                // Clearing the items in the account handler lands here with no selection; bindings
                // are dropped and both action buttons are disabled.
                if (cbi == null || cbi.Tag == null)
                {
                    text_security.DataContext = null;
                    grid1.DataContext = null;
                    grid_qty.DataContext = null;
                    btn_ok.IsEnabled = false;
                    btn_giveUp.IsEnabled = false;
                    text_msg.Visibility = System.Windows.Visibility.Collapsed;
                    text_msg2.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                PositionData pd = cbi.Tag as PositionData;
                // The static leg is replaced, so later clicks and key handlers act on this
                // position.
                data = pd;
                // The single/combination choice is offered only for SSE and SZSE symbols, the same
                // prefixes the account handler keeps in combination mode.
                if (data.Symbol.StartsWith("TC.O.SSE") || data.Symbol.StartsWith("TC.O.SZSE") )
                {
                    stackPanel_exerciseType.Visibility = System.Windows.Visibility.Visible;
                }
                else
                { 
                    stackPanel_exerciseType.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The T/Y/Auto panel is shown for SHFE and INE symbols; its visibility and choice
                // decide the CLOSE value in the requests.
                if (data.Symbol.StartsWith("TC.O.SHFE") || data.Symbol.StartsWith("TC.O.INE"))
                {
                    stackPanel_type.Visibility = System.Windows.Visibility.Visible;  //上期能源平仓标识选择Y、T、Auto
                }
                else
                {
                    stackPanel_type.Visibility = System.Windows.Visibility.Collapsed;  //上期能源平仓标识选择Y、T、Auto
                }
                // The previous symbol is unsubscribed before the new one is subscribed, so at most
                // one symbol is subscribed here at any time. The reply is handled in
                // QuoteAPI_OnQuoteData.
                if (QuoteAPI != null)
                {
                    if (sub_symbol != "")//先取消原有合约订阅
                    {
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, sub_symbol);
                    }
                    sub_symbol = pd.Symbol;
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, sub_symbol);   //订阅持仓合约行情//用于获取合约的OptionStyle，以判断美式期权是否到期日可行权
                }
                text_security.DataContext = data;
                grid1.DataContext = data;
                grid_qty.DataContext = data;
                // The close-flag panel is shown for SHFE and GFEX. When it is visible,
                // btn_ok_Click sends the selected item's Tag as CLOSEFLAG; otherwise it sends
                // CLOSEFLAG=1.
                if (data.Symbol.StartsWith("TC.O.SHFE") || data.Symbol.StartsWith("TC.O.GFEX"))  //上期所及广期所
                {
                    stackPanel_closeflag.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    stackPanel_closeflag.Visibility = System.Windows.Visibility.Collapsed;
                }
                // Example: a CanExerciseQty of 5 sets the spinner maximum to 5, the label to "5"
                // and the starting value to 5.
                int canExerVol = data.CanExerciseQty;
                // For CZCE, Maximum is set to CanExerciseQty, and the KeyUp handler also clamps
                // typed values to it.
                if (data.Symbol.Contains(".CZCE."))  //郑州期货，最大行权数等于可行权数
                {
                    intUpDown_qty.Maximum = canExerVol;
                    text_maxQty1.Text = canExerVol.ToString();
                    intUpDown_qty.Value = canExerVol;
                }
                else if (data.Symbol.Contains(".SSE.") || data.Symbol.Contains(".SZSE."))  
                {
                    intUpDown_qty.Maximum = canExerVol;
                    text_maxQty1.Text = canExerVol.ToString();
                    intUpDown_qty.Value = canExerVol;
                }
                else
                {
                    intUpDown_qty.Maximum = canExerVol;
                    text_maxQty1.Text = canExerVol.ToString();
                    intUpDown_qty.Value = canExerVol;
                }

                // An item whose text starts with "-" is treated as a short position: both buttons
                // are disabled and only text_msg2 is shown.
                if (cbi.Content.ToString().StartsWith("-"))//空头持仓
                {
                    btn_ok.IsEnabled = false;
                    btn_giveUp.IsEnabled = false;
                    text_msg.Visibility = System.Windows.Visibility.Collapsed;
                    text_msg2.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    UpdatePositionCanExerciseStatus(pd);
                    // In combination mode the second-leg list depends on the first leg, so it is
                    // rebuilt on every new first-leg choice.
                    if (m_exercise_type == 2)
                    {
                        SetLeg2();
                    }
                    
                }   
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Fills combobox_position2 with second legs for data taken from the selected account. A
        /// leg must be a different position with the opposite CallPut, the same Month, underlying,
        /// PointValue and SetPRIADJ, be shown, and have CanExerciseQty above 0.
        /// </summary>
        private void SetLeg2()
        {
            try 
            {
                ComboBoxItem cbiAccount = combobox_account.SelectedItem as ComboBoxItem;
                // Clearing the list drops any selection, which runs
                // Combobox_position2_SelectionChanged and resets data2 if a leg was selected.
                combobox_position2.Items.Clear();
                if (cbiAccount != null)
                {
                    PositionData pd = data;
                    string underlyingSymbol = Util.GetUnderlying(pd.Symbol);
                    decimal basicvalue1 = 0;
                    // A point value that fails to parse stays 0, so two contracts with unparsable
                    // values count as equal.
                    decimal.TryParse(Util.GetInstrumentInfo(pd.Symbol).PointValue, out basicvalue1);
                    decimal strikePrice1 = 0;
                    decimal.TryParse(pd.StrikePrice, out strikePrice1);
                    // Iterates over a copy of the shared position list rather than the list
                    // itself.
                    List<PositionData> pdlist = Common.list_all_position.ToList();
                    for (int index = 0; index < pdlist.Count; index++)
                    {
                        PositionData posData = pdlist[index];
                        if (cbiAccount.Tag.ToString() == posData.BrokerID + "-" + posData.Account)
                        {
                            if (posData.ExerciseVisibility1 == System.Windows.Visibility.Visible || posData.ExerciseVisibility2 == System.Windows.Visibility.Visible ||
                                posData.ExerciseVisibility3 == System.Windows.Visibility.Visible || posData.ExerciseVisibility4 == System.Windows.Visibility.Visible)
                            {

                                if (pd != posData && pd.CallPut != posData.CallPut && pd.Month == posData.Month)
                                {
                                    string underlyingSymbol_new = Util.GetUnderlying(posData.Symbol);
                                    if (underlyingSymbol == underlyingSymbol_new)
                                    {
                                        decimal basicvalue2 = 0;
                                        decimal.TryParse(Util.GetInstrumentInfo(posData.Symbol).PointValue, out basicvalue2);
                                        if (basicvalue1 == basicvalue2)
                                        {
                                            decimal strikePrice2 = 0;
                                            decimal.TryParse(posData.StrikePrice, out strikePrice2);
                                            // A call leg needs a second leg with a higher strike,
                                            // and a non-call leg needs one with a lower strike.
                                            // Example: a call at 3.0 accepts a put at 3.2, and a
                                            // put at 3.2 accepts a call at 3.0.
                                            if ((pd.CallPut == "C" && strikePrice1 < strikePrice2) || (pd.CallPut != "C" && strikePrice1 > strikePrice2))
                                            {
                                                string adjFlag1 = Util.GetInstrumentInfo(pd.Symbol).SetPRIADJ;
                                                string adjFlag2 = Util.GetInstrumentInfo(posData.Symbol).SetPRIADJ;
                                                if (adjFlag1 == adjFlag2 && posData.IsShow)
                                                {
                                                    if (posData.ExerciseVisibility1 == System.Windows.Visibility.Visible || posData.ExerciseVisibility3 == System.Windows.Visibility.Visible)
                                                    {
                                                        if (posData.CanExerciseQty > 0)
                                                        {
                                                            ComboBoxItem cbi = new ComboBoxItem();
                                                            cbi.Tag = posData;
                                                            cbi.Content = ((posData.CanExerciseQty > 0 ? "+" : "-")) + posData.CanExerciseQty + " " + posData.Product;
                                                            this.combobox_position2.Items.Add(cbi);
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
                    // Selecting index 0 fires the second-leg handler, which sets data2. The
                    // quantity limit is then the smaller of the two legs' CanExerciseQty; for
                    // example, 5 and 3 give a maximum and value of 3.
                    if (combobox_position2.Items.Count > 0)
                    {
                        combobox_position2.SelectedIndex = 0;
                        stackPanel_qty1.Visibility = System.Windows.Visibility.Collapsed;
                        stackPanel_qty2.Visibility = System.Windows.Visibility.Visible;
                        stackPanel_buttons.IsEnabled = true;
                        ComboBoxItem cbi2 = combobox_position2.SelectedItem as ComboBoxItem;
                        PositionData pd2 = cbi2.Tag as PositionData;
                        intUpDown_qty2.Maximum = Math.Min(pd.CanExerciseQty, pd2.CanExerciseQty);

                        intUpDown_qty2.Value = intUpDown_qty2.Maximum;
                        text_maxQty2.Text = intUpDown_qty2.Maximum.ToString();

                        text_noMatchSymbol.Visibility = System.Windows.Visibility.Collapsed;
                        combobox_position2.IsEnabled = true;
                    }
                    else
                    {
                        // With no matching leg, the single-quantity panel returns, the no-match
                        // text is shown and the button panel is disabled, so a combination cannot
                        // be submitted.
                        stackPanel_qty1.Visibility = System.Windows.Visibility.Visible;
                        stackPanel_qty2.Visibility = System.Windows.Visibility.Collapsed;
                        stackPanel_buttons.IsEnabled = false;
                        text_noMatchSymbol.Visibility =System.Windows.Visibility.Visible;
                        combobox_position2.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Keeps data2 and the combination quantity limit in step with the second-leg choice; with
        /// no selection, data2 is null and btn_ok_Click falls back to the single symbol.
        /// </summary>
        private void Combobox_position2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbi = combobox_position2.SelectedItem as ComboBoxItem;
                if (cbi == null || cbi.Tag == null)
                {
                    data2 = null;
                    return;
                }
                PositionData pd = cbi.Tag as PositionData;
                data2 = pd;
                intUpDown_qty2.Maximum = Math.Min(data.CanExerciseQty, data2.CanExerciseQty);//取两组Leg的可行权Qty的最小值来做为最大值
                intUpDown_qty2.Value = intUpDown_qty2.Maximum;
                text_maxQty2.Text = intUpDown_qty2.Maximum.ToString();
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Enables or disables the action buttons from the option style. Style "0" is allowed only
        /// when the OrderManager_CanExerciseAnyTime property is "1" or LeftDay is 0. Any other
        /// style, including an empty one before the quote arrives, enables both buttons.
        /// </summary>
        private void UpdatePositionCanExerciseStatus(PositionData pd)
        {
            try
            {
                //美式期权(标的物美式期权)到期日之前均可行权
                string canExerciseAnyTime = Func.GetAppCommonProperty("OrderManager_CanExerciseAnyTime", "").ToString();
                if (pd.OptionStyle == "0")
                {
                    if (canExerciseAnyTime == "1")
                    {
                        btn_ok.IsEnabled = true;
                        btn_giveUp.IsEnabled = true;
                        text_msg.Visibility = System.Windows.Visibility.Collapsed;
                        text_msg2.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        // With style "0" and days still left, the buttons stay disabled and
                        // text_msg explains why.
                        if (pd.LeftDay == 0)
                        {
                            btn_ok.IsEnabled = true;
                            btn_giveUp.IsEnabled = true;
                            text_msg.Visibility = System.Windows.Visibility.Collapsed;
                            text_msg2.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            btn_ok.IsEnabled = false;
                            btn_giveUp.IsEnabled = false;
                            text_msg.Visibility = System.Windows.Visibility.Visible;
                            text_msg2.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    btn_ok.IsEnabled = true;
                    btn_giveUp.IsEnabled = true;
                    text_msg.Visibility = System.Windows.Visibility.Collapsed;
                    text_msg2.Visibility = System.Windows.Visibility.Collapsed;
                }
                // For SSE and SZSE the give-up button and its note text_msg4 are hidden; other
                // exchanges show them.
                if (pd.Symbol.StartsWith("TC.O.SSE") || pd.Symbol.StartsWith("TC.O.SZSE"))  //上交所上证50ETF期权、深交所300ETF期权
                {
                    btn_giveUp.Visibility = System.Windows.Visibility.Collapsed;//不能放弃行权
                    text_msg4.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    btn_giveUp.Visibility = System.Windows.Visibility.Visible;
                    text_msg4.Visibility = System.Windows.Visibility.Visible;
                }
                text_msg3.Visibility = System.Windows.Visibility.Collapsed;
                // Sets the lower bound that intUpDown_qty_KeyUp uses when it clamps typed input.
                intUpDown_qty.Minimum = 1;//最小为1
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the account list from positions that are shown, have exercise visibility 1 or 3,
        /// and have CanExerciseQty above 0, with one entry per broker and account. It then selects
        /// the account of the starting position, which cascades into filling the positions.
        /// </summary>
        private void ExerciseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                List<String> brokerAccountList = new List<string>();
                Dictionary<String, String> account_name_list = new Dictionary<string, string>();
                int selectedIndex = -1;
                List<PositionData> pdlist = Common.list_all_position.ToList();
                for (int index = 0; index < pdlist.Count; index++)
                {
                    PositionData posData = pdlist[index];
                    if (posData.IsShow)
                    {
                        if (posData.ExerciseVisibility1 == System.Windows.Visibility.Visible || posData.ExerciseVisibility3 == System.Windows.Visibility.Visible)
                        {
                            if (posData.CanExerciseQty > 0)
                            {
                                // The comma-joined key is split again below; each ComboBoxItem Tag
                                // uses the "BrokerID-Account" form that the other handlers compare
                                // against.
                                string brokeraccount = posData.BrokerID + "," + posData.Account;
                                if (!brokerAccountList.Contains(brokeraccount))
                                {
                                    brokerAccountList.Add(brokeraccount);
                                    // The ShowAccount of the first position seen for each account
                                    // becomes the display text.
                                    account_name_list[brokeraccount] = posData.ShowAccount;
                                }
                            }
                        }
                    }
                }
                if (selectedIndex >= 0)
                {
                    combobox_position.SelectedIndex = selectedIndex;
                }

                // Sorting the keys orders the account list by broker and then by account.
                brokerAccountList.Sort();
                foreach (String broker_account in brokerAccountList)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    String[] brokerAccountParts = broker_account.Split(',');
                    String broker = brokerAccountParts[0];
                    String account = brokerAccountParts[1];
                    cbi.Tag = broker + "-" + account;
                    cbi.Content = account_name_list[broker_account];
                    combobox_account.Items.Add(cbi);
                    // Selecting the starting position's account raises
                    // combobox_account_SelectionChanged, which fills and selects the positions.
                    if (data.BrokerID == broker && data.Account == account)
                    {
                        combobox_account.SelectedItem = cbi;
                    }
                }

                // The main window's icon is copied onto this dialog.
                this.Icon = Application.Current.MainWindow.Icon;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the first-leg list for the selected account and selects a position.
        /// RadioButton_Click also calls it directly with null event args after changing the mode.
        /// </summary>
        private void combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbi = combobox_account.SelectedItem as ComboBoxItem;
                int selectedIndex = -1;
                // Both position lists are cleared, so any earlier second-leg selection goes away
                // with the account.
                combobox_position.Items.Clear();
                combobox_position2.Items.Clear();
                if (cbi != null)
                {
                    List<PositionData> pdlist = Common.list_all_position.ToList();
                    for (int index = 0; index < pdlist.Count; index++)
                    {//contain option positions
                        PositionData posData = pdlist[index];
                        if (cbi.Tag.ToString() ==  posData.BrokerID + "-" + posData.Account)
                        {
                            if (posData.ExerciseVisibility1 == System.Windows.Visibility.Visible || posData.ExerciseVisibility2 == System.Windows.Visibility.Visible ||
                                posData.ExerciseVisibility3 == System.Windows.Visibility.Visible || posData.ExerciseVisibility4 == System.Windows.Visibility.Visible)
                            {
                                // In combination mode only SSE and SZSE positions are listed.
                                if (m_exercise_type == 2 && !posData.Symbol.StartsWith("TC.O.SSE") && !posData.Symbol.StartsWith("TC.O.SZSE"))//组合行权
                                {
                                    continue;
                                }
                                if (posData.IsShow)
                                {
                                    if (posData.ExerciseVisibility1 == System.Windows.Visibility.Visible || posData.ExerciseVisibility3 == System.Windows.Visibility.Visible)
                                    {
                                        if (posData.CanExerciseQty > 0)
                                        {
                                            ComboBoxItem comboboxItem = new ComboBoxItem();
                                            comboboxItem.Tag = posData;
                                            comboboxItem.Content = ((posData.CanExerciseQty > 0 ? "+" : "-")) + posData.CanExerciseQty + " " + posData.Product;
                                            this.combobox_position.Items.Add(comboboxItem);
                                            // Reference comparison finds the current static leg in
                                            // the new list so it stays selected; otherwise the
                                            // first item is chosen.
                                            if (posData == data)
                                            {
                                                selectedIndex = combobox_position.Items.Count - 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (selectedIndex >= 0)
                {
                    combobox_position.SelectedIndex = selectedIndex;
                }
                else if (combobox_position.Items.Count > 0)
                {
                    combobox_position.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;  //用于获取合约的OptionStyle
        private static String sub_symbol = "";//等于持仓信息的合约ID
        public static String m_broker_acc = "";
        public static String m_symbol = "";

        /// <summary>
        /// Sends an exercise request with ACTIONTYPE=1, or gives up everything when the quantity is
        /// 0. The window closes in finally unless a no-quantity message was shown, so declined
        /// confirmations also close it.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            bool isShowMsgNotClosed = false;
            try
            {
                if (m_exercise_type == 1)
                {
                    // In single mode, a position with nothing to exercise shows DialogWindow
                    // message 10 and leaves the window open.
                    if (data.CanExerciseQty <= 0)
                    {
                        isShowMsgNotClosed = true;
                        DialogWindow dialog = new DialogWindow(10, true, "", "");
                        dialog.Owner = this;
                        dialog.ShowDialog();
                        return;
                    }

                }
                else if (stackPanel_qty2.Visibility == System.Windows.Visibility.Visible)
                {
                    // In combination mode with the second-quantity panel showing, a limit of 0 or
                    // less gets the same message.
                    if (intUpDown_qty2.Maximum <= 0)
                    {
                        isShowMsgNotClosed = true;
                        DialogWindow dialog = new DialogWindow(10, true, "", "");
                        dialog.Owner = this;
                        dialog.ShowDialog();
                        return;
                    }
                }

                // The single-leg quantity; combination requests replace it with the second
                // spinner's value below.
                int qty = intUpDown_qty.Value.Value;
                // A quantity of 0 gives up the whole CanExerciseQty. Unlike the give-up button, no
                // CLOSE parameter is added here.
                if (qty == 0)//放弃行权
                {
                    if (data.ValueType == 1)
                    {
                        //弹框是否确认放弃行权
                        TCoreAPI.DialogWindow dlg = new TCoreAPI.DialogWindow(false);
                        dlg.Owner = Application.Current.MainWindow;
                        dlg.txtBlock1.Text = Func.GetResource("ExerciseWindow.k09", "").ToString();
                        dlg.ShowDialog();
                        if (dlg.DialogResult.HasValue && dlg.DialogResult != true)
                        {
                            return;
                        }
                    }
                    if (ToggleButtons.TradeAPI != null)
                    {
                        string req_str = "SYMBOL=" + data.Symbol + "&VOLUME=" + data.CanExerciseQty + "&ACTIONTYPE=2&LONGQTY=" + data.CanExerciseQty;
                        m_symbol = data.Symbol;
                        m_broker_acc = data.BrokerID + "-" + data.Account;

                        int m_reqId = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(m_reqId, "ExecEtfOptExercise", req_str, 1, m_broker_acc);
                        Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + req_str + " " + m_broker_acc);

                    }
                    return;
                }
                // Positions with ValueType 2 show exercise notice dialog 18 first; only an
                // explicit false result cancels.
                if (data.ValueType == 2)
                {
                    //弹框提示行权说明
                    DialogWindow dlg = new DialogWindow(18, true, "", "");
                    dlg.Owner = Application.Current.MainWindow;
                    dlg.ShowDialog();
                    if (dlg.DialogResult.HasValue && dlg.DialogResult != true)
                    {
                        return;
                    }
                }

                // Both the auto-exercise branch and the manual branch below build the request in
                // the same way, so a format change has to be made in both.
                if (checkBox_autoExercise.IsChecked == true)
                {
                    if (ToggleButtons.TradeAPI != null)
                    {
                        string req_str = "";
                        // Combined symbol example: call "TC.O.X.P.M.C.K1" and put
                        // "TC.O.X.P.M.P.K2" share the prefix "TC.O.X.". That gives
                        // "TC.O.X.P.M.C.K1^P.M.P.K2", which becomes "TC.O2.X.P.M.C.K1^P.M.P.K2".
                        if (data != null && data2 != null)//构建组合行权的Symbol
                        {
                            //*组合行权.设定期权代码中间"^"去除前缀一样的合约ID                                                                              
                            string call_symbol = "";
                            string put_symbol = "";
                            // The first leg counts as the call only if its symbol contains ".C.";
                            // otherwise the second leg is taken as the call.
                            if (data.Symbol.Contains(".C."))
                            {
                                call_symbol = data.Symbol;
                                put_symbol = data2.Symbol;
                            }
                            else
                            {
                                call_symbol = data2.Symbol;
                                put_symbol = data.Symbol;
                            }
                            string exerciseid01 = call_symbol + "^";
                            string[] symbolParts = call_symbol.Split('.');
                            string str = symbolParts[0] + "." + symbolParts[1] + "." + symbolParts[2] + ".";
                            exerciseid01 += put_symbol.Replace(str, "");
                            exerciseid01 = exerciseid01.Replace("TC.O.", "TC.O2.");
                            req_str = "SYMBOL=" + exerciseid01;
                            m_symbol = exerciseid01;
                            // A combination uses the second spinner's quantity, which is capped at
                            // the smaller leg's CanExerciseQty.
                            qty = intUpDown_qty2.Value.Value;
                        }
                        else if (data != null)
                        {
                            req_str = "SYMBOL=" + data.Symbol;
                            m_symbol = data.Symbol;
                        }
                        // LONGQTY always carries the first leg's CanExerciseQty, even for a
                        // combination.
                        req_str += "&VOLUME=" + qty + "&ACTIONTYPE=1&LONGQTY=" + data.CanExerciseQty;
                        if (stackPanel_closeflag.Visibility == System.Windows.Visibility.Visible)
                        {//对应UI上的下拉框选项，默认选择标准单
                            ComboBoxItem cbi = comboBox_closeflag.SelectedItem as ComboBoxItem;
                            if (cbi != null)
                            {
                                req_str += "&CLOSEFLAG=" + cbi.Tag.ToString();
                            }
                        }
                        else
                        {
                            req_str += "&CLOSEFLAG=1";  //为空给1标准单，郑州传1或null都是标准单2273
                        }
                        if (stackPanel_type.Visibility != System.Windows.Visibility.Visible)//非上期能源，传1，能能全平			
                        {
                            req_str += "&CLOSE=1";
                        }
                        else if (radioBtn_t.IsChecked == true)	//对应UI上的選T，传2
                        {
                            req_str += "&CLOSE=2";
                        }
                        else if (radioBtn_y.IsChecked == true)	//对应UI上的選Y，传3 
                        {
                            req_str += "&CLOSE=3";
                        }
                        else if (radioBtn_auto.IsChecked == true)	//对应UI上的A，传4
                        {
                            req_str += "&CLOSE=4";
                        }
                        // The account is always taken from the first leg; both legs come from the
                        // same account list.
                        m_broker_acc = data.BrokerID + "-" + data.Account;
                        int m_reqId = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(m_reqId, "ExecEtfOptExercise", req_str, 1, m_broker_acc);
                        Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + req_str + " " + m_broker_acc);
                    }
                }
                else//manual exercise
                {
                    if (ToggleButtons.TradeAPI != null)
                    {
                        string req_str = "";
                        // Same combined-symbol construction as the auto-exercise branch above.
                        if (data != null && data2 != null)//构建组合行权的Symbol
                        {
                            //*组合行权.设定期权代码中间"^"去除前缀一样的合约ID                                                                              
                            string call_symbol = "";
                            string put_symbol = "";
                            if (data.Symbol.Contains(".C."))
                            {
                                call_symbol = data.Symbol;
                                put_symbol = data2.Symbol;
                            }
                            else
                            {
                                call_symbol = data2.Symbol;
                                put_symbol = data.Symbol;
                            }
                            string exerciseid01 = call_symbol + "^";
                            string[] symbolParts = call_symbol.Split('.');
                            string str = symbolParts[0] + "." + symbolParts[1] + "." + symbolParts[2] + ".";
                            exerciseid01 += put_symbol.Replace(str, "");
                            exerciseid01 = exerciseid01.Replace("TC.O.", "TC.O2.");
                            req_str = "SYMBOL=" + exerciseid01;
                            m_symbol = exerciseid01;
                            // As above, the second spinner sets the combination quantity.
                            qty = intUpDown_qty2.Value.Value;
                        }
                        else if (data != null)
                        {
                            req_str = "SYMBOL=" + data.Symbol;
                            m_symbol = data.Symbol;
                        }
                        // As above, the volume, the action type and the first leg's LONGQTY.
                        req_str += "&VOLUME=" + qty + "&ACTIONTYPE=1&LONGQTY=" + data.CanExerciseQty;
                        if (stackPanel_closeflag.Visibility == System.Windows.Visibility.Visible)
                        {//对应UI上的下拉框选项，默认选择标准单
                            ComboBoxItem cbi = comboBox_closeflag.SelectedItem as ComboBoxItem;
                            if (cbi != null)
                            {
                                req_str += "&CLOSEFLAG=" + cbi.Tag.ToString();
                            }
                        }
                        else
                        {
                            req_str += "&CLOSEFLAG=1";  //为空给1标准单，郑州传1或null都是标准单2273
                        }
                        // Same CLOSE mapping as in btn_giveUp_Click.
                        if (stackPanel_type.Visibility != System.Windows.Visibility.Visible)//非上期能源，传1，能能全平			
                        {
                            req_str += "&CLOSE=1";
                        }
                        else if (radioBtn_t.IsChecked == true)	//对应UI上的選T，传2
                        {
                            req_str += "&CLOSE=2";
                        }
                        else if (radioBtn_y.IsChecked == true)	//对应UI上的選Y，传3 
                        {
                            req_str += "&CLOSE=3";
                        }
                        else if (radioBtn_auto.IsChecked == true)	//对应UI上的A，传4
                        {
                            req_str += "&CLOSE=4";
                        }
                        m_broker_acc = data.BrokerID + "-" + data.Account;
                        int m_reqId = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(m_reqId, "ExecEtfOptExercise", req_str, 1, m_broker_acc);
                        Func.SystemLogger(LogStatus.Debug, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + req_str + " " + m_broker_acc);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // Only the no-quantity message path keeps the window open so the user can correct
                // the choice.
                if (!isShowMsgNotClosed)
                {
                    this.Close();
                }
                
            }
        }

        /// <summary>
        /// Hooks up the close button and the draggable title bar of the custom window template; any
        /// part the template lacks is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                {
                    btnClose.Click += new RoutedEventHandler(btn_close_Click);
                }
                Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titleBar != null)
                {
                    titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the borderless window by dragging its title bar.
            DragMove();
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clamps typed quantities. The upper bound is CanExerciseQty for CZCE and LongAvailable
        /// for other exchanges; the lower bound is the spinner Minimum. Text that is not a number
        /// parses to 0 and is raised to the Minimum. Example: typing 9 with LongAvailable 4 resets
        /// the value to 4.
        /// </summary>
        private void intUpDown_qty_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                int positionQty = 0;
                int.TryParse(this.intUpDown_qty.Text, out positionQty);
                if (data.Symbol.Contains(".CZCE."))
                {
                    if (positionQty > data.CanExerciseQty)
                    {
                        positionQty = data.CanExerciseQty;
                        intUpDown_qty.Value = positionQty;
                        intUpDown_qty.Text = positionQty.ToString();
                        e.Handled = true;
                    }
                    else if (positionQty < intUpDown_qty.Minimum.Value)
                    {
                        positionQty = intUpDown_qty.Minimum.Value;
                        intUpDown_qty.Value = positionQty;
                        intUpDown_qty.Text = positionQty.ToString();
                        e.Handled = true;
                    }
                }
                else
                {
                    if (positionQty > data.LongAvailable)
                    {
                        positionQty = data.LongAvailable;
                        intUpDown_qty.Value = positionQty;
                        intUpDown_qty.Text = positionQty.ToString();
                        e.Handled = true;
                    }
                    else if (positionQty < intUpDown_qty.Minimum.Value)
                    {
                        positionQty = intUpDown_qty.Minimum.Value;
                        intUpDown_qty.Value = positionQty;
                        intUpDown_qty.Text = positionQty.ToString();
                        e.Handled = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Clamps the combination quantity between the spinner's Minimum and the Maximum set from
        /// the smaller leg's CanExerciseQty.
        /// </summary>
        private void intUpDown_qty2_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                int positionQty = 0;
                int.TryParse(this.intUpDown_qty2.Text, out positionQty);
                if (positionQty > intUpDown_qty2.Maximum.Value)
                {
                    positionQty = intUpDown_qty2.Maximum.Value;
                    intUpDown_qty2.Value = positionQty;
                    intUpDown_qty2.Text = positionQty.ToString();
                    e.Handled = true;
                }
                else if (positionQty < intUpDown_qty2.Minimum.Value)
                {
                    positionQty = intUpDown_qty2.Minimum.Value;
                    intUpDown_qty2.Value = positionQty;
                    intUpDown_qty2.Text = positionQty.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The Escape key closes the dialog without sending anything.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Switches between single exercise (Tag "1") and combination exercise (Tag "2"). The mode
        /// is set before the account lists are refilled, so the SSE/SZSE filter and the second-leg
        /// rebuild see the new mode.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                RadioButton rb = (sender as RadioButton);
                if (rb.Tag.ToString() == "1")
                {
                    text_noMatchSymbol.Visibility = System.Windows.Visibility.Collapsed;
                    combobox_position2.IsEnabled = true;
                    m_exercise_type = 1;
                    // Refills the positions for the current account under single mode, then hides
                    // the second-leg grid and clears data2, so the request uses one symbol.
                    combobox_account_SelectionChanged(combobox_account,null);
                    grid2.Visibility = System.Windows.Visibility.Collapsed;
                    combobox_position2.Items.Clear();
                    stackPanel_qty1.Visibility = System.Windows.Visibility.Visible;
                    stackPanel_qty2.Visibility = System.Windows.Visibility.Collapsed;
                    data2 = null;
                    stackPanel_buttons.IsEnabled = true;
                    // The first leg may have changed during the refill, so the button state is
                    // worked out again for the current data.
                    UpdatePositionCanExerciseStatus(data);
                }
                else if (rb.Tag.ToString() == "2")  //组合行权
                {
                    text_noMatchSymbol.Visibility = System.Windows.Visibility.Collapsed;
                    combobox_position2.IsEnabled = true;
                    m_exercise_type = 2;
                    combobox_account_SelectionChanged(combobox_account, null);
                    grid2.Visibility = System.Windows.Visibility.Visible;
                    // Fills the second-leg list after the first-leg list has been filled under
                    // combination mode.
                    SetLeg2();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

       

         
    }
}
