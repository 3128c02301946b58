/*
 * Shows a dialog for exercising or abandoning option positions, and sends each request as a query
 * string through PositionModule.OrderService.GeneralQuery with the "ExecEtfOptExercise" command.
 * Data flows down a chain of selections. Loaded builds the account list from
 * m_defaultPositionView.symbolPositionMap and selects the passed position's account. The account
 * selection fills the position list. The position selection binds details, sets quantity limits
 * and decides which buttons are enabled. In combination mode (m_intEcerciseType 2), SetLeg2 fills
 * a second-leg list with opposite call/put positions. Quote events for the symbol in
 * m_strSubSymbol refresh the exercise status, and Closing removes the quote handler that the
 * constructor added.
 */
using I4Framework;
using PositionModule.DataStruct;
using PositionModule.Models;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using Path = System.IO.Path;

namespace PositionModule.Views
{
    /// <summary>
    /// ExerciseWindow
    /// </summary>
    public partial class ExerciseWindow : System.Windows.Window
    {
        /// <summary>
        /// Main (first-leg) position. It starts as the position passed to the constructor, is
        /// replaced whenever Combobox_Position selects a new item, and is set to null on closing.
        /// Every request reads its symbol, broker, account and CanExerciseQty.
        /// </summary>
        public PositionViewData m_position;
        /// <summary>
        /// Second-leg position used only in combination mode. It is set from Combobox_Position2,
        /// and RadioButton_Click sets it to null when switching back to single mode.
        /// </summary>
        public PositionViewData m_position2;
        /// <summary>
        /// Exercise mode: 1 for a single position, 2 for a call/put combination. RadioButton_Click
        /// sets it from the radio button's Tag. It controls the position filter in
        /// Combobox_Account_SelectionChanged, whether SetLeg2 runs, and which quantity checks
        /// Button_OK_Click applies.
        /// </summary>
        public int m_intEcerciseType = 1;
        /// <summary>
        /// Source of every account and position shown. symbolPositionMap is keyed by symbol, and
        /// each value's Values collection holds PositionViewData entries that are scanned in full
        /// each time a list is rebuilt.
        /// </summary>
        public DefaultPositionView m_defaultPositionView;
        /// <summary>
        /// Only quotes whose Symbol equals this value are acted on. It is null until a position is
        /// selected, so earlier quotes are ignored.
        /// </summary>
        public string m_strSubSymbol;
        /// <summary>
        /// Target account in "Broker-Account" form. It is rebuilt from m_position just before each
        /// GeneralQuery call.
        /// </summary>
        public string m_strBrokerAcc;
        /// <summary>
        /// Symbol text of the last request built. In combination mode this is the joined two-leg
        /// form, not a single contract.
        /// </summary>
        public string m_strPositionSymbol;
        /// <summary>
        /// The position must belong to one of the accounts that Loaded will list; otherwise no
        /// account is selected and the position list stays empty.
        /// </summary>
        public ExerciseWindow(PositionViewData position, DefaultPositionView defaultPositionView)
        {
            // Must run before the later lines, because they use RadioBtn_CombPosition, which only
            // exists after the XAML is loaded.
            InitializeComponent();

            // Owning the main window keeps this dialog above it and lets Loaded copy the main
            // window's icon.
            Owner = System.Windows.Application.Current.MainWindow;

            m_position = position;
            m_defaultPositionView = defaultPositionView;

            // The quote handler is attached immediately and detached only in
            // ExerciseWindow_Closing, so quotes can arrive before Loaded has built the lists.
            // QuoteService_OnQuoteData ignores them while m_strSubSymbol is still null.
            SetServiceEvents();

            // The account and position lists are filled on Loaded rather than here, so the combo
            // boxes already exist and selection-changed handlers fire in the normal order.
            Loaded += ExerciseWindow_Loaded;
            Closing += ExerciseWindow_Closing;

            // When the app's extended-resources property is "Dark", the dark window style is
            // applied; any other value keeps the default style.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
            }

            // The combination radio button is shown when the global flag is "1", which is also the
            // default when the flag is unset; any other value hides it, leaving only
            // single-position exercise.
            if (Func.GetAppGlobalPermanentData("EnableExerciseCombPosition", "1") == "1")
            {
                RadioBtn_CombPosition.Visibility = Visibility.Visible;
            }
            else
            {
                RadioBtn_CombPosition.Visibility = Visibility.Collapsed;
            }

        }

        #region SetServiceEvents / UnSetServiceEvents
        /// <summary>
        /// 设置行情接口事件
        /// </summary>
        private void SetServiceEvents()
        {
            // Errors are logged and swallowed, so the window still opens, but without live
            // OptionStyle updates.
            try
            {
                // Locking the shared quote service object serializes this subscription with any
                // other code that locks the same object while changing its handlers.
                lock (PositionModule.m_objQuoteService)
                {
                    PositionModule.m_objQuoteService.OnQuoteData += QuoteService_OnQuoteData;
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 取消设置行情接口事件
        /// </summary>
        private void UnSetServiceEvents()
        {
            try
            {
                // Uses the same lock as SetServiceEvents, so detaching cannot interleave with
                // attaching on another thread.
                lock (PositionModule.m_objQuoteService)
                {
                    // Without this removal the service would keep calling into a closed window and
                    // keep it reachable.
                    PositionModule.m_objQuoteService.OnQuoteData -= QuoteService_OnQuoteData;
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 接收行情数据
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="quoteData"></param>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            // Runs on whatever thread the quote service raises its event on. Only the UI work is
            // pushed to the dispatcher.
            try
            {
                // The comparison uses quoteData.Symbol, not the symbol argument. Equals with a
                // null m_strSubSymbol returns false, so nothing happens before a position has been
                // picked.
                if (quoteData.Symbol.Equals(m_strSubSymbol) == true)
                {
                    // Dispatcher.Invoke runs the block synchronously on the UI thread, because it
                    // reads the combo box and enables or disables buttons. The quote thread waits
                    // until the block finishes.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // Reads the currently selected item rather than m_position. The two
                            // normally coincide, because selecting an item assigns m_position.
                            ComboBoxItem cbi = Combobox_Position.SelectedItem as ComboBoxItem;
                            if (cbi != null && cbi.Tag != null)
                            {
                                PositionViewData position = cbi.Tag as PositionViewData;

                                Func.SystemLogger(Define.LogStatus.Info, this, "[QuoteAPI_OnQuoteData] Symbol=" + quoteData.Symbol + " OptionStyle=" + quoteData.OptionStyle);

                                // An empty OptionStyle carries no information and is skipped. A
                                // non-empty one is stored on the position and immediately
                                // re-evaluates which buttons are enabled.
                                if (quoteData.OptionStyle != "")
                                {
                                    position.OptionStyle = quoteData.OptionStyle;
                                    UpdatePositionCanExerciseStatus(position);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }
        #endregion

        /// <summary>
        /// 选择行权类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The two radio buttons are told apart only by Tag "1" or "2". A sender that is not a
            // RadioButton throws and is logged by the catch.
            try
            {
                RadioButton rb = sender as RadioButton;

                // Single mode: the second-leg area is hidden and its items cleared, the single
                // quantity box is shown, and m_position2 is dropped so later requests use one
                // symbol.
                if (rb.Tag.ToString().Equals("1"))
                {
                    TextBlock_noMatchSymbol.Visibility = Visibility.Collapsed;
                    Combobox_Position2.IsEnabled = true;
                    // The mode is set before the account handler is called, because that handler
                    // filters the position list by m_intEcerciseType.
                    m_intEcerciseType = 1;
                    // Calling the handler directly with null event args rebuilds the position list
                    // for the current account; the handler never reads its e argument.
                    Combobox_Account_SelectionChanged(Combobox_Account, null);
                    grid2.Visibility = Visibility.Collapsed;
                    Combobox_Position2.Items.Clear();

                    StackPanel_Qty1.Visibility = Visibility.Visible;
                    StackPanel_Qty2.Visibility = Visibility.Collapsed;
                    m_position2 = null;
                    // Re-enables the buttons that SetLeg2 may have disabled when no second leg
                    // matched.
                    StackPanel_Buttons.IsEnabled = true;
                    // Recomputes the OK and Give-up button states for the main position, because
                    // the mode switch may have left them disabled.
                    UpdatePositionCanExerciseStatus(m_position);
                }
                else if (rb.Tag.ToString().Equals("2"))
                {
                    // Hides any earlier "no matching symbol" notice; SetLeg2 shows it again if no
                    // second leg is found.
                    TextBlock_noMatchSymbol.Visibility = Visibility.Collapsed;
                    Combobox_Position2.IsEnabled = true;

                    // Combination mode. With the mode set to 2, the account refresh keeps only SSE
                    // and SZSE positions, and SetLeg2 then looks for a second leg for whatever is
                    // now m_position.
                    m_intEcerciseType = 2;
                    Combobox_Account_SelectionChanged(Combobox_Account, null);
                    grid2.Visibility = Visibility.Visible;

                    // Selecting a position in the refreshed list already runs SetLeg2 in this
                    // mode. This second call just rebuilds the same list, because SetLeg2 clears
                    // its items first.
                    SetLeg2();
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 手动输入时判断数量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_Qty_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs after each key release and corrects the typed text in place. The limits are
            // CanExerciseQty for CZCE contracts, because their spinner Maximum is int.MaxValue,
            // and LongAvailable for all others.
            try
            {
                int inputValue = 0;
                // Text that does not parse leaves inputValue at 0, which then snaps up to Minimum.
                // UpdatePositionCanExerciseStatus sets Minimum to 1.
                int.TryParse(intUpDown_Qty.Text, out inputValue);
                // Example: a CZCE position with CanExerciseQty 5 and typed text "8" becomes 5,
                // while typed "abc" becomes 1 once Minimum is 1.
                if (m_position.Symbol.Contains(".CZCE."))
                {
                    if (inputValue > m_position.CanExerciseQty)
                    {
                        inputValue = m_position.CanExerciseQty;
                        intUpDown_Qty.Value = inputValue;
                        intUpDown_Qty.Text = inputValue.ToString();
                        e.Handled = true;
                    }
                    else if (inputValue < intUpDown_Qty.Minimum)
                    {
                        inputValue = intUpDown_Qty.Minimum.Value;
                        intUpDown_Qty.Value = inputValue;
                        intUpDown_Qty.Text = inputValue.ToString();
                        e.Handled = true;
                    }
                }
                else
                {
                    // For non-CZCE contracts the cap is LongAvailable, not CanExerciseQty, even
                    // though the spinner's own Maximum was set to CanExerciseQty.
                    if (inputValue > m_position.LongAvailable)
                    {
                        inputValue = m_position.LongAvailable;
                        intUpDown_Qty.Value = inputValue;
                        intUpDown_Qty.Text = inputValue.ToString();
                        e.Handled = true;
                    }
                    else if (inputValue < intUpDown_Qty.Minimum)
                    {
                        inputValue = intUpDown_Qty.Minimum.Value;
                        intUpDown_Qty.Value = inputValue;
                        intUpDown_Qty.Text = inputValue.ToString();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Clamps the second-leg quantity between the spinner's Minimum and Maximum. Maximum is the
        /// smaller of the two legs' exercisable quantities, so 6 and 4 cap typed input at 4.
        /// </summary>
        private void intUpDown_Qty2_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                int inputValue = 0;
                int.TryParse(intUpDown_Qty2.Text, out inputValue);
                // With a null Maximum or Minimum the comparison is false and the value is left as
                // typed.
                if (inputValue > intUpDown_Qty2.Maximum)
                {
                    inputValue = intUpDown_Qty2.Maximum.Value;
                    intUpDown_Qty2.Value = inputValue;
                    intUpDown_Qty2.Text = inputValue.ToString();
                    e.Handled = true;
                }
                else if (inputValue < intUpDown_Qty2.Minimum)
                {
                    inputValue = intUpDown_Qty2.Minimum.Value;
                    intUpDown_Qty2.Value = inputValue;
                    intUpDown_Qty2.Text = inputValue.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Builds the account list from positions that are shown, have exercise visibility 1 or 3,
        /// and have a positive CanExerciseQty. Accounts with nothing to exercise are never offered.
        /// </summary>
        private void ExerciseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> accList = new List<string>();
                // Maps each "broker,account" key to its display text. Only the first position seen
                // for an account sets the text.
                Dictionary<string, string> showAccountDict = new Dictionary<string, string>();

                foreach (string symbol in m_defaultPositionView.symbolPositionMap.Keys)
                {
                    foreach (PositionViewData p in m_defaultPositionView.symbolPositionMap[symbol].Values)
                    {
                        if (p.IsShow)
                        {
                            if (p.ExerciseVisibility1 == Visibility.Visible || p.ExerciseVisibility3 == Visibility.Visible)
                            {
                                if (p.CanExerciseQty > 0)
                                {
                                    string ba = p.BrokerID + "," + p.AccountID;
                                    // The list is used as a set, so each broker/account pair
                                    // appears once no matter how many positions it holds.
                                    if (!accList.Contains(ba))
                                    {
                                        accList.Add(ba);
                                        showAccountDict[ba] = p.ShowAccount;
                                    }
                                }
                            }
                        }
                    }
                }

                // Sorted on the joined "broker,account" text, so entries group by broker and then
                // order by account.
                accList.Sort();

                foreach (string ba in accList)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    // The comma-joined key is split back into its parts and the Tag is rewritten
                    // with a hyphen, matching the "Broker-Account" text that
                    // Combobox_Account_SelectionChanged and SetLeg2 compare against.
                    string[] sss = ba.Split(',');
                    string broker = sss[0];
                    string account = sss[1];
                    cbi.Tag = broker + "-" + account;
                    cbi.Content = showAccountDict[ba];
                    Combobox_Account.Items.Add(cbi);
                    if (m_position.BrokerID.Equals(broker) == true && m_position.AccountID.Equals(account) == true)
                    {
                        // Selecting the passed position's account fires
                        // Combobox_Account_SelectionChanged, which fills the position list and
                        // reselects m_position. If no account matches, nothing is selected and the
                        // dialog stays empty.
                        Combobox_Account.SelectedItem = cbi;
                    }
                }

                // The icon is copied here because the template used by the dark style may not set
                // one.
                Icon = System.Windows.Application.Current.MainWindow.Icon;
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Detaches the quote handler on every close path: OK, Give-up, Cancel and the template's
        /// close button all end in Close.
        /// </summary>
        private void ExerciseWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                UnSetServiceEvents();

                // Dropping the reference after unsubscribing means any late handler code sees a
                // null main position.
                m_position = null;
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 点击发送行权申请
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Tracks whether a validation warning was shown. The finally block closes the window
            // only when it is false, so a warning leaves the dialog open for correction, while
            // every other outcome, including a user declining a confirmation, closes it.
            bool isWarning = false;
            try
            {
                // In single mode the main position must still have exercisable quantity.
                // CanExerciseQty 0 shows the "not enough" warning and keeps the window open.
                if (m_intEcerciseType == 1)
                {
                    if (m_position.CanExerciseQty <= 0)
                    {
                        isWarning = true;
                        Window window = Window.GetWindow(this);

                        DialogWindow pDialog = new DialogWindow(false);
                        pDialog.Owner = window;
                        pDialog.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k13", "Long avaliable qty is not enough").ToString();
                        pDialog.btn_no.Visibility = Visibility.Collapsed;
                        pDialog.ShowDialog();
                        return;
                    }
                }
                else
                {
                    // In combination mode the check applies only when the second-leg quantity
                    // panel is visible, meaning a second leg was found. A Maximum of 0 or less
                    // means one leg has nothing to exercise.
                    if (StackPanel_Qty2.Visibility == Visibility.Visible)
                    {
                        if (intUpDown_Qty2.Maximum <= 0)
                        {
                            isWarning = true;
                            Window window = Window.GetWindow(this);

                            DialogWindow pDialog = new DialogWindow(false);
                            pDialog.Owner = window;
                            pDialog.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k13", "Long avaliable qty is not enough").ToString();
                            pDialog.btn_no.Visibility = Visibility.Collapsed;
                            pDialog.ShowDialog();
                            return;
                        }
                    }
                }

                // A null spinner value throws here, and the exception is logged. The finally block
                // then closes the window without sending anything.
                var volume = intUpDown_Qty.Value.Value;
                // A quantity of 0 in the main box is treated as abandoning the exercise rather
                // than as exercising nothing.
                if (volume == 0)
                {
                    //放弃行权
                    if (m_position.ValueType == 1)
                    {
                        Window window = Window.GetWindow(this);
                        DialogWindow pDialog = new DialogWindow(false);
                        pDialog.Owner = window;
                        pDialog.txtBlock1.Text = Func.GetResource("ExerciseWindow.k09", "是否放弃实值合约行权？")
                            .ToString();
                        pDialog.btn_ok.Content =
                            (Func.GetResource("ExerciseWindow.ErrorDialog.Yes", "是").ToString());
                        pDialog.btn_no.Content =
                            (Func.GetResource("ExerciseWindow.ErrorDialog.No", "否").ToString());

                        pDialog.ShowDialog();
                        if (pDialog.DialogResult.HasValue)
                        {
                            bool isFiilter = pDialog.DialogResult.Value;

                            if (isFiilter == false)
                            {
                                return;
                            }
                        }
                    }

                    // Abandon requests send the full CanExerciseQty, not the spinner value. For
                    // example, symbol S with CanExerciseQty 3 gives
                    // "SYMBOL=S&VOLUME=3&ACTIONTYPE=2&LONGQTY=3", sent without CLOSEFLAG or CLOSE
                    // fields.
                    string para = "SYMBOL=" + m_position.Symbol + "&VOLUME=" + m_position.CanExerciseQty.ToString() + "&ACTIONTYPE=2&LONGQTY=" + m_position.CanExerciseQty.ToString();
                    m_strPositionSymbol = m_position.Symbol;
                    //发送到对应的券商账户
                    m_strBrokerAcc = m_position.BrokerID + "-" + m_position.AccountID;

                    int OrderQryID = 1;
                    // GeneralQuery receives the command name, the parameter string and the
                    // "Broker-Account" target; the literal 1 values are passed as they stand.
                    PositionModule.OrderService.GeneralQuery(OrderQryID, "ExecEtfOptExercise", para, 1, m_strBrokerAcc);

                    Func.SystemLogger(Define.LogStatus.Info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + para + " " + m_strBrokerAcc);
                }
                else
                {
                    //行权
                    if (m_position.ValueType == 2)
                    {
                        Window window = Window.GetWindow(this);
                        DialogWindow pDialog = new DialogWindow(false);
                        pDialog.Owner = window;
                        pDialog.txtBlock1.Text = Func.GetResource("ExerciseWindow.k08", "是否申请虚值合约行权？")
                            .ToString();
                        pDialog.btn_ok.Content =
                            (Func.GetResource("ExerciseWindow.ErrorDialog.Yes", "是").ToString());
                        pDialog.btn_no.Content =
                            (Func.GetResource("ExerciseWindow.ErrorDialog.No", "否").ToString());

                        pDialog.ShowDialog();
                        if (pDialog.DialogResult.HasValue)
                        {
                            bool isFiilter = pDialog.DialogResult.Value;

                            if (isFiilter == false)
                            {
                                return;
                            }
                        }
                    }


                    // Builds the request the same way as the unchecked branch below: SYMBOL,
                    // VOLUME, ACTIONTYPE=1 and LONGQTY, then CLOSEFLAG and CLOSE.
                    if (CheckBox_AutoExercise.IsChecked == true)
                    {
                        string para = null;
                        // With a second leg selected, the two symbols are joined into one
                        // combination symbol and the quantity comes from the second-leg spinner
                        // instead of the main one.
                        if (m_position != null && m_position2 != null)
                        {
                            string LongPosition = null;
                            string ShortPosition = null;

                            // The leg whose symbol contains ".C." is placed first as the long
                            // side. If the main position is not a call, the second leg goes first
                            // instead.
                            if (m_position.Symbol.Contains(".C."))
                            {
                                LongPosition = m_position.Symbol;
                                ShortPosition = m_position2.Symbol;
                            }
                            else
                            {
                                LongPosition = m_position2.Symbol;
                                ShortPosition = m_position.Symbol;
                            }

                            // Example: long "TC.O.SSE.A.C.1" and short "TC.O.SSE.A.P.2". The
                            // prefix from the first three dot-separated parts is "TC.O.SSE.", so
                            // the short leg shortens to "A.P.2". After the "TC.O." to "TC.O2."
                            // replacement, the result is "TC.O2.SSE.A.C.1^A.P.2".
                            string s = LongPosition + "^";
                            string[] vt = LongPosition.Split('.');
                            string prefix = vt[0] + "." + vt[1] + "." + vt[2] + ".";
                            s += ShortPosition.Replace(prefix, "");
                            s = s.Replace("TC.O.", "TC.O2.");
                            para = "SYMBOL=" + s;
                            m_strPositionSymbol = s;
                            // Replaces the main-box quantity read earlier. Combination requests
                            // are sized by the second-leg spinner, which is capped at the smaller
                            // leg's exercisable quantity.
                            volume = intUpDown_Qty2.Value.Value;
                        }
                        else if (m_position != null)
                        {
                            para = "SYMBOL=" + m_position.Symbol;
                            m_strPositionSymbol = m_position.Symbol;
                        }
                        // LONGQTY always reports the main position's CanExerciseQty, even for a
                        // combination where VOLUME comes from the second-leg spinner.
                        para += "&VOLUME=" + volume.ToString() + "&ACTIONTYPE=1&LONGQTY=" + m_position.CanExerciseQty.ToString();

                        // CLOSEFLAG comes from the combo box when its panel is shown, which is for
                        // SHFE, DCE and GFEX symbols. The field is left out if nothing is selected
                        // there, and is fixed at 1 when the panel is hidden.
                        if (StackPanel_CloseFlag.Visibility == Visibility.Visible)
                        {
                            ComboBoxItem cbi = Combobox_CloseFlag.SelectedItem as ComboBoxItem;
                            if (cbi != null)
                            {
                                para += "&CLOSEFLAG=" + cbi.Tag.ToString();
                            }
                        }
                        else
                        {
                            para += "&CLOSEFLAG=1";
                        }

                        // CLOSE is 1 when the type panel is hidden, which is for anything other
                        // than SHFE and INE. Otherwise it is 2, 3 or 4 for the T, Y or Auto radio
                        // button, and it is left out if none of them is checked.
                        if (StackPanel_Type.Visibility != Visibility.Visible)
                        {
                            para += "&CLOSE=1";
                        }
                        else if (RadioBtn_T.IsChecked == true)
                        {
                            para += "&CLOSE=2";
                        }
                        else if (RadioBtn_Y.IsChecked == true)
                        {
                            para += "&CLOSE=3";
                        }
                        else if (RadioBtn_Auto.IsChecked == true)
                        {
                            para += "&CLOSE=4";
                        }

                        //发送到对应的券商账户
                        m_strBrokerAcc = m_position.BrokerID + "-" + m_position.AccountID;
                        int OrderQryID = 1;
                        PositionModule.OrderService.GeneralQuery(OrderQryID, "ExecEtfOptExercise", para, 1, m_strBrokerAcc);

                        Func.SystemLogger(Define.LogStatus.Info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + para + " " + m_strBrokerAcc);
                    }
                    else
                    {
                        // Same parameter layout as the checked branch above: combination symbol
                        // and second-leg volume when a second leg exists, then LONGQTY, CLOSEFLAG
                        // and CLOSE, sent to the main position's account.
                        string para = null;
                        if (m_position != null && m_position2 != null)
                        {
                            string LongPosition = null;
                            string ShortPosition = null;

                            if (m_position.Symbol.Contains(".C."))
                            {
                                LongPosition = m_position.Symbol;
                                ShortPosition = m_position2.Symbol;
                            }
                            else
                            {
                                LongPosition = m_position2.Symbol;
                                ShortPosition = m_position.Symbol;
                            }

                            string s = LongPosition + "^";
                            string[] vt = LongPosition.Split('.');
                            string prefix = vt[0] + "." + vt[1] + "." + vt[2] + ".";
                            s += ShortPosition.Replace(prefix, "");
                            // The same prefix stripping and "TC.O." to "TC.O2." rewrite as the
                            // checked branch, so both produce identical combination symbols.
                            s = s.Replace("TC.O.", "TC.O2.");
                            para = "SYMBOL=" + s;
                            m_strPositionSymbol = s;

                            volume = intUpDown_Qty2.Value.Value;
                        }
                        else if (m_position != null)
                        {
                            para = "SYMBOL=" + m_position.Symbol;

                            m_strPositionSymbol = m_position.Symbol;
                        }
                        para += "&VOLUME=" + volume.ToString() + "&ACTIONTYPE=1&LONGQTY=" + m_position.CanExerciseQty.ToString();

                        // Uses the same CLOSEFLAG rule as the other branch: the selected tag when
                        // the panel is shown, nothing if none is selected, and 1 when the panel is
                        // hidden.
                        if (StackPanel_CloseFlag.Visibility == Visibility.Visible)
                        {
                            ComboBoxItem cbi = Combobox_CloseFlag.SelectedItem as ComboBoxItem;
                            if (cbi != null)
                            {
                                para += "&CLOSEFLAG=" + cbi.Tag.ToString();
                            }
                        }
                        else
                        {
                            para += "&CLOSEFLAG=1";
                        }

                        if (StackPanel_Type.Visibility != Visibility.Visible)
                        {
                            para += "&CLOSE=1";
                        }
                        else if (RadioBtn_T.IsChecked == true)
                        {
                            para += "&CLOSE=2";
                        }
                        else if (RadioBtn_Y.IsChecked == true)
                        {
                            para += "&CLOSE=3";
                        }
                        else if (RadioBtn_Auto.IsChecked == true)
                        {
                            para += "&CLOSE=4";
                        }

                        //发送到对应的券商账户
                        m_strBrokerAcc = m_position.BrokerID + "-" + m_position.AccountID;

                        int OrderQryID = 1;
                        PositionModule.OrderService.GeneralQuery(OrderQryID, "ExecEtfOptExercise", para, 1, m_strBrokerAcc);

                        Func.SystemLogger(Define.LogStatus.Info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + para + " " + m_strBrokerAcc);
                    }
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
            finally
            {
                // Runs after a successful send, after a user declines a confirmation, and after an
                // exception. Only the two validation warnings above keep the dialog open.
                if (!isWarning)
                {
                    Close();
                }
            }

        }

        /// <summary>
        /// 点击放弃行权
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Giveup_Click(object sender, RoutedEventArgs e)
        {
            // Give-up always closes the window in its finally block, including when the user
            // answers "no" to the confirmation or m_position is null.
            try
            {
                if (m_position != null)
                {
                    // Only ValueType 1 positions ask for confirmation before abandoning; others
                    // are sent straight away.
                    if (m_position.ValueType == 1)
                    {
                        Window window = Window.GetWindow(this);
                        DialogWindow pDialog = new DialogWindow(false);
                        pDialog.Owner = window;
                        pDialog.txtBlock1.Text = Func.GetResource("ExerciseWindow.k09", "是否放弃实值合约行权？")
                            .ToString();
                        pDialog.btn_ok.Content =
                            (Func.GetResource("ExerciseWindow.ErrorDialog.Yes", "是").ToString());
                        pDialog.btn_no.Content =
                            (Func.GetResource("ExerciseWindow.ErrorDialog.No", "否").ToString());

                        pDialog.ShowDialog();
                        if (pDialog.DialogResult.HasValue)
                        {
                            bool isFiilter = pDialog.DialogResult.Value;

                            if (isFiilter == false)
                            {
                                return;
                            }
                        }
                    }

                    // Unlike the zero-quantity path in Button_OK_Click, Give-up sends the spinner
                    // value as VOLUME. For example, a spinner at 2 with CanExerciseQty 5 gives
                    // VOLUME=2&ACTIONTYPE=2&LONGQTY=5.
                    int qty = intUpDown_Qty.Value.Value;

                    string para = "SYMBOL=" + m_position.Symbol + "&VOLUME=" + qty.ToString() + "&ACTIONTYPE=2&LONGQTY=" + m_position.CanExerciseQty.ToString();
                    m_strPositionSymbol = m_position.Symbol;
                    //发送到对应的券商账户
                    m_strBrokerAcc = m_position.BrokerID + "-" + m_position.AccountID;

                    // The same CLOSE rule as the exercise path is applied, but no CLOSEFLAG is
                    // added to Give-up requests.
                    if (StackPanel_Type.Visibility != Visibility.Visible)
                    {
                        para += "&CLOSE=1";
                    }
                    else if (RadioBtn_T.IsChecked == true)
                    {
                        para += "&CLOSE=2";
                    }
                    else if (RadioBtn_Y.IsChecked == true)
                    {
                        para += "&CLOSE=3";
                    }
                    else if (RadioBtn_Auto.IsChecked == true)
                    {
                        para += "&CLOSE=4";
                    }

                    int OrderQryID = 1;
                    PositionModule.OrderService.GeneralQuery(OrderQryID, "ExecEtfOptExercise", para, 1, m_strBrokerAcc);

                    Func.SystemLogger(Define.LogStatus.Info, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + para + " " + m_strBrokerAcc);
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// 点击取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }


        /// <summary>
        /// 选择合约
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Combobox_Position_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Called whenever the main position list changes selection, including when
            // Combobox_Account_SelectionChanged clears and refills it. It keeps m_position, the
            // bound details and the quantity limits in step with the chosen item.
            try
            {
                ComboBoxItem cbi = Combobox_Position.SelectedItem as ComboBoxItem;

                // With no usable item, the bindings are cleared and both action buttons are
                // disabled, so nothing can be sent for a stale position.
                if (cbi == null || cbi.Tag == null)
                {
                    TextBlock_Security.DataContext = null;
                    grid1.DataContext = null;
                    Grid_Qty.DataContext = null;
                    Button_OK.IsEnabled = false;
                    Button_Giveup.IsEnabled = false;
                    TextBlock_Msg.Visibility = Visibility.Collapsed;
                    TextBlock_Msg2.Visibility = Visibility.Collapsed;
                    return;
                }
                PositionViewData position = cbi.Tag as PositionViewData;
                // Every later request, and every later SetLeg2 call, uses this newly selected
                // position.
                m_position = position;

                // The exercise-type choice (single or combination) is offered only for SSE and
                // SZSE options. These are also the only symbols the combination mode keeps.
                if (m_position.Symbol.StartsWith("TC.O.SSE") || m_position.Symbol.StartsWith("TC.O.SZSE"))
                {
                    StackPanel_ExerciseType.Visibility = Visibility.Visible;
                }
                else
                {
                    StackPanel_ExerciseType.Visibility = Visibility.Collapsed;
                }

                // The CLOSE radio group is shown only for SHFE and INE options. Button_OK_Click
                // and Button_Giveup_Click read this panel's visibility to choose CLOSE 1 or 2 to
                // 4.
                if (m_position.Symbol.StartsWith("TC.O.SHFE") || m_position.Symbol.StartsWith("TC.O.INE"))
                {
                    StackPanel_Type.Visibility = Visibility.Visible;
                }
                else
                {
                    StackPanel_Type.Visibility = Visibility.Collapsed;
                }

                // Redirects QuoteService_OnQuoteData to react to quotes for the newly selected
                // contract.
                m_strSubSymbol = m_position.Symbol;

                TextBlock_Security.DataContext = m_position;
                grid1.DataContext = m_position;
                Grid_Qty.DataContext = m_position;

                // The CLOSEFLAG selector is shown for SHFE, DCE and GFEX options, and
                // Button_OK_Click reads its visibility to decide how CLOSEFLAG is sent.
                if (m_position.Symbol.StartsWith("TC.O.SHFE") || m_position.Symbol.StartsWith("TC.O.DCE")
                    || m_position.Symbol.StartsWith("TC.O.GFEX"))
                {
                    StackPanel_CloseFlag.Visibility = Visibility.Visible;
                }
                else
                {
                    StackPanel_CloseFlag.Visibility = Visibility.Collapsed;
                }

                int CanExerQty = m_position.CanExerciseQty;
                // For CZCE the box's Maximum is left unbounded. Typed values are instead capped at
                // CanExerciseQty in the KeyUp handler, while the spinner itself is not bounded
                // above here.
                if (m_position.Symbol.Contains(".CZCE."))
                {
                    intUpDown_Qty.Maximum = int.MaxValue;
                    TextBlock_MaxQty1.Text = CanExerQty.ToString();
                    intUpDown_Qty.Value = CanExerQty;
                }
                else if (m_position.Symbol.Contains(".SSE.") || m_position.Symbol.Contains(".SZSE."))
                {
                    intUpDown_Qty.Maximum = CanExerQty;
                    TextBlock_MaxQty1.Text = CanExerQty.ToString();
                    intUpDown_Qty.Value = CanExerQty;
                }
                else
                {
                    intUpDown_Qty.Maximum = CanExerQty;
                    TextBlock_MaxQty1.Text = CanExerQty.ToString();
                    intUpDown_Qty.Value = CanExerQty;
                }

                // A label starting with "-" marks a non-positive exercisable quantity. Both
                // buttons are then disabled and TextBlock_Msg2 is shown instead of the usual
                // status check.
                if (cbi.Content.ToString().StartsWith("-"))
                {
                    Button_OK.IsEnabled = false;
                    Button_Giveup.IsEnabled = false;
                    TextBlock_Msg.Visibility = Visibility.Collapsed;
                    TextBlock_Msg2.Visibility = Visibility.Visible;
                }
                else
                {
                    // Otherwise the option style and days left decide the button states. In
                    // combination mode the second-leg list is then rebuilt to match the new main
                    // position.
                    UpdatePositionCanExerciseStatus(m_position);

                    if (m_intEcerciseType == 2)
                    {
                        SetLeg2();
                    }
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 更新行权状态
        /// </summary>
        private void UpdatePositionCanExerciseStatus(PositionViewData position)
        {
            try
            {
                // The app property "PositionModule_CanExerciseAnyTime" set to "1" lets OptionStyle
                // "0" positions be exercised at any time. Its default "0" limits them to LeftDay
                // 0.
                string PositionModule_CanExerciseAnyTime = Func.GetAppCommonProperty("PositionModule_CanExerciseAnyTime", "0").ToString();
                // Only OptionStyle "0" is restricted: without the override, LeftDay must be 0,
                // otherwise both buttons are disabled and TextBlock_Msg is shown. Every other
                // style enables both buttons. A null OptionStyle throws here, and the catch logs
                // it, leaving the controls unchanged.
                if (position.OptionStyle.Equals("0"))
                {
                    if (PositionModule_CanExerciseAnyTime == "1")
                    {
                        Button_OK.IsEnabled = true;
                        Button_Giveup.IsEnabled = true;
                        TextBlock_Msg.Visibility = Visibility.Collapsed;
                        TextBlock_Msg2.Visibility = Visibility.Collapsed;
                    }
                    else if (position.LeftDay == 0)
                    {
                        Button_OK.IsEnabled = true;
                        Button_Giveup.IsEnabled = true;
                        TextBlock_Msg.Visibility = Visibility.Collapsed;
                        TextBlock_Msg2.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Button_OK.IsEnabled = false;
                        Button_Giveup.IsEnabled = false;
                        TextBlock_Msg.Visibility = Visibility.Visible;
                        TextBlock_Msg2.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    Button_OK.IsEnabled = true;
                    Button_Giveup.IsEnabled = true;
                    TextBlock_Msg.Visibility = Visibility.Collapsed;
                    TextBlock_Msg2.Visibility = Visibility.Collapsed;
                }

                // The Give-up button and its note TextBlock_Msg4 are hidden for SSE and SZSE
                // options. For those, abandoning is only reachable through a zero quantity in
                // Button_OK_Click.
                if (position.Symbol.StartsWith("TC.O.SSE") || position.Symbol.StartsWith("TC.O.SZSE"))
                {
                    Button_Giveup.Visibility = Visibility.Collapsed;
                    TextBlock_Msg4.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Button_Giveup.Visibility = Visibility.Visible;
                    TextBlock_Msg4.Visibility = Visibility.Visible;
                }

                // TextBlock_Msg3 is always hidden, whatever the position.
                TextBlock_Msg3.Visibility = Visibility.Collapsed;
                // A minimum of 1 makes intUpDown_Qty_KeyUp raise typed values below 1, including
                // unparsable text, to 1.
                intUpDown_Qty.Minimum = 1;
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 设置套利腿
        /// </summary>
        private void SetLeg2()
        {
            // Fills the second-leg list with positions that can pair with m_position: same
            // account, opposite call/put, same month, same underlying, equal point value, a strike
            // on the correct side, and equal price adjustment. The candidate must also be shown
            // and exercisable.
            try
            {
                ComboBoxItem cbi = Combobox_Account.SelectedItem as ComboBoxItem;
                // Cleared before any check, so with no account selected the list simply stays
                // empty and nothing else changes.
                Combobox_Position2.Items.Clear();
                if (cbi != null)
                {
                    PositionViewData mainPvd = m_position;
                    string strUnderlying = Util.GetUnderlying(mainPvd.Symbol);
                    decimal mainPointValue = 0;
                    // A point value that does not parse stays 0, so two contracts whose point
                    // values both fail to parse count as equal.
                    decimal.TryParse(Util.GetInstrumentInfo(mainPvd.Symbol).PointValue, out mainPointValue);
                    decimal mainStrike = 0;
                    decimal.TryParse(mainPvd.StrikeString, out mainStrike);

                    foreach (string symbol in m_defaultPositionView.symbolPositionMap.Keys)
                    {
                        foreach (PositionViewData pvd in m_defaultPositionView.symbolPositionMap[symbol].Values)
                        {
                            // Candidates must belong to the account chosen in Combobox_Account,
                            // compared in the "Broker-Account" Tag format built by Loaded.
                            if (cbi.Tag.ToString() == pvd.BrokerID + "-" + pvd.AccountID)
                            {
                                if (pvd.ExerciseVisibility1 == Visibility.Visible || pvd.ExerciseVisibility2 == Visibility.Visible
                                    || pvd.ExerciseVisibility3 == Visibility.Visible || pvd.ExerciseVisibility4 == Visibility.Visible)
                                {
                                    // Skips the main position itself, then keeps only contracts of
                                    // the opposite call/put type, the same month and the same
                                    // underlying.
                                    if (mainPvd.Equals(pvd) == false)
                                    {
                                        if (mainPvd.CallPut.Equals(pvd.CallPut) == false)
                                        {
                                            if (mainPvd.Month.Equals(pvd.Month))
                                            {
                                                string strUnderlying2 = Util.GetUnderlying(pvd.Symbol);
                                                if (strUnderlying.Equals(strUnderlying2))
                                                {
                                                    decimal pointValue2 = 0;
                                                    decimal.TryParse(Util.GetInstrumentInfo(pvd.Symbol).PointValue, out pointValue2);
                                                    if (mainPointValue.Equals(pointValue2))
                                                    {
                                                        decimal strike2 = 0;
                                                        decimal.TryParse(pvd.StrikeString, out strike2);
                                                        // Strike rule: a call main leg needs a higher strike
                                                        // on the other leg, and a put main leg needs a lower
                                                        // one. For example, with a call at 3.0, a put at 3.2
                                                        // is kept and a put at 2.8 is skipped.
                                                        if (mainPvd.CallPut.Equals("C"))
                                                        {
                                                            if (mainStrike >= strike2)
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (mainStrike <= strike2)
                                                            {
                                                                continue;
                                                            }
                                                        }

                                                        string adjust1 = Util.GetInstrumentInfo(mainPvd.Symbol).SetPRIADJ;
                                                        string adjust2 = Util.GetInstrumentInfo(pvd.Symbol).SetPRIADJ;
                                                        // Both legs must share the same SetPRIADJ value from
                                                        // their instrument info; the comparison is exact
                                                        // string equality.
                                                        if (adjust1.Equals(adjust2))
                                                        {
                                                            if (pvd.IsShow)
                                                            {
                                                                if (pvd.ExerciseVisibility1 == Visibility.Visible || pvd.ExerciseVisibility3 == Visibility.Visible)
                                                                {
                                                                    if (pvd.CanExerciseQty > 0)
                                                                    {
                                                                        ComboBoxItem cbi1 = new ComboBoxItem();
                                                                        cbi1.Tag = pvd;
                                                                        // Only quantities above 0 reach this line, so the
                                                                        // sign is always "+". The label reads as "+N
                                                                        // Product".
                                                                        cbi1.Content = (pvd.CanExerciseQty > 0 ? "+" : "-") + pvd.CanExerciseQty.ToString() + " " + pvd.Product;
                                                                        Combobox_Position2.Items.Add(cbi1);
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
                        }
                    }

                    // When matches exist, the first one is selected, the combination quantity
                    // panel replaces the single one, and the second-leg spinner starts at the
                    // smaller of the two legs' CanExerciseQty. For example, 5 and 3 give a maximum
                    // and value of 3.
                    if (Combobox_Position2.Items.Count > 0)
                    {
                        // Setting SelectedIndex raises Combobox_Position2_SelectionChanged, which
                        // assigns m_position2 and sets the same limit as the lines below.
                        Combobox_Position2.SelectedIndex = 0;

                        StackPanel_Qty1.Visibility = Visibility.Collapsed;
                        StackPanel_Qty2.Visibility = Visibility.Visible;

                        StackPanel_Buttons.IsEnabled = true;

                        PositionViewData pvd = (Combobox_Position2.SelectedItem as ComboBoxItem).Tag as PositionViewData;
                        intUpDown_Qty2.Maximum = Math.Min(mainPvd.CanExerciseQty, pvd.CanExerciseQty);
                        intUpDown_Qty2.Value = intUpDown_Qty2.Maximum;
                        TextBlock_MaxQty2.Text = intUpDown_Qty2.Maximum.ToString();

                        TextBlock_noMatchSymbol.Visibility = Visibility.Collapsed;
                        Combobox_Position2.IsEnabled = true;
                    }
                    else
                    {
                        // With no match, the single quantity panel is restored, the action buttons
                        // are disabled and the "no matching symbol" note is shown. As a result, a
                        // combination request cannot be sent.
                        StackPanel_Qty1.Visibility = Visibility.Visible;
                        StackPanel_Qty2.Visibility = Visibility.Collapsed;
                        StackPanel_Buttons.IsEnabled = false;

                        TextBlock_noMatchSymbol.Visibility = Visibility.Visible;
                        Combobox_Position2.IsEnabled = false;
                    }
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }
        /// <summary>
        /// 选择合约
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Combobox_Position2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Called whenever the second-leg list changes selection; a null item clears
                // m_position2 so requests fall back to the main symbol.
                ComboBoxItem cbi = Combobox_Position2.SelectedItem as ComboBoxItem;
                if (cbi == null || cbi.Tag == null)
                {
                    m_position2 = null;
                    return;
                }
                PositionViewData position = cbi.Tag as PositionViewData;
                m_position2 = position;

                // The combined quantity is limited by the smaller leg. For example, main 6 and
                // second 2 set the maximum, the value and the shown text to 2.
                intUpDown_Qty2.Maximum = Math.Min(m_position.CanExerciseQty, m_position2.CanExerciseQty);
                intUpDown_Qty2.Value = intUpDown_Qty2.Maximum;
                TextBlock_MaxQty2.Text = intUpDown_Qty2.Maximum.ToString();
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 选择账号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Combobox_Account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the main position list for the selected account, and also clears the
            // second-leg list. RadioButton_Click calls it directly to refilter after a mode
            // change.
            try
            {
                ComboBoxItem cbi = Combobox_Account.SelectedItem as ComboBoxItem;

                int selectIndex = -1;

                Combobox_Position.Items.Clear();
                Combobox_Position2.Items.Clear();

                if (cbi != null)
                {
                    foreach (string symbol in m_defaultPositionView.symbolPositionMap.Keys)
                    {
                        foreach (PositionViewData pvd in m_defaultPositionView.symbolPositionMap[symbol].Values)
                        {
                            if (cbi.Tag.ToString() == pvd.BrokerID + "-" + pvd.AccountID)
                            {
                                if (pvd.ExerciseVisibility1 == Visibility.Visible || pvd.ExerciseVisibility2 == Visibility.Visible
                                    || pvd.ExerciseVisibility3 == Visibility.Visible || pvd.ExerciseVisibility4 == Visibility.Visible)
                                {
                                    // In combination mode only SSE and SZSE options are listed,
                                    // because only they can be paired by SetLeg2.
                                    if (m_intEcerciseType == 2)
                                    {
                                        if (!pvd.Symbol.StartsWith("TC.O.SSE") && !pvd.Symbol.StartsWith("TC.O.SZSE"))
                                        {
                                            continue;
                                        }
                                    }

                                    // The same visibility and positive-quantity filters as Loaded,
                                    // so every account listed there has at least one entry here.
                                    if (pvd.IsShow)
                                    {
                                        if (pvd.ExerciseVisibility1 == Visibility.Visible || pvd.ExerciseVisibility3 == Visibility.Visible)
                                        {
                                            if (pvd.CanExerciseQty > 0)
                                            {
                                                ComboBoxItem cbi1 = new ComboBoxItem();
                                                cbi1.Tag = pvd;
                                                cbi1.Content = (pvd.CanExerciseQty > 0 ? "+" : "-") + pvd.CanExerciseQty.ToString() + " " + pvd.Product;
                                                Combobox_Position.Items.Add(cbi1);

                                                // Reference comparison keeps the current m_position
                                                // selected when it is in this account's list.
                                                // Otherwise the first entry is chosen.
                                                if (pvd == m_position)
                                                {
                                                    selectIndex = Combobox_Position.Items.Count - 1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (selectIndex >= 0)
                {
                    // Changing SelectedIndex raises Combobox_Position_SelectionChanged, which
                    // assigns m_position and sets the quantity limits and button states.
                    Combobox_Position.SelectedIndex = selectIndex;
                }
                else
                {
                    if (Combobox_Position.Items.Count > 0)
                    {
                        Combobox_Position.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ee)
            {
                PositionModule.CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the custom template's close button and title bar when the applied style provides
        /// parts named PART_Close and PART_TITLEBAR. A template without them is skipped silently.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                var btnClose = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
                if (btnClose != null)
                {
                    btnClose.Click += btn_close_Click;
                }

                var titleBar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
                if (titleBar != null)
                {
                    titleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger
                    (Define.LogStatus.Error, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by the custom title bar. DragMove needs the left button
            // held, which this MouseLeftButtonDown handler ensures.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing here still runs ExerciseWindow_Closing, so the quote handler is detached
            // just as with the dialog's own buttons.
            this.Close();
        }
    }
}
