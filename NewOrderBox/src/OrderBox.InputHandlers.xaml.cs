/*
 * Handles input for the order entry control. It filters typed characters per field, warns when a
 * price is not a multiple of the price interval, and runs paged symbol lookups whose results
 * refill the contract drop-down on the UI thread. It also sends lock, unlock and cover-quantity
 * queries through the trade API. Most handlers read and write the shared orderData and symbolList.
 * The static helpers read INI files through a shared capacity value that grows as needed, and they
 * cache quote settings and underlying lookups in static dictionaries shared by all instances.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using I4Framework;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media.Animation;
using System.Collections.Concurrent;
using System.IO;
using Xceed.Wpf.Toolkit;
using static I4Framework.Define;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {

        #region Event

        private void textBox_contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if (symbolList.Count > 0)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Return The Value only Int Type (including "-")
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed_Int(string text)
        {
            // The pattern matches any run of characters outside digits and '-', so the text passes
            // only when no such run exists. Only characters are checked, not where they sit: "1-2"
            // passes, and an empty string passes because nothing matches.
            Regex regex = new Regex("[^0-9-]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Return The Value only Number (including "-" and ".") Type
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed_Num(string text)
        {
            // Same check as IsTextAllowed_Int but also allows '.', so "-1.5" passes and "1e3"
            // fails on the 'e'. The position and count of '.' and '-' are not checked.
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Return The Value only Positive Number (including ".") Type
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed_PosNum(string text)
        {
            // Allows only digits and '.', so any '-' rejects the text. This is the default filter
            // for price boxes when negative prices are not enabled.
            Regex regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Return The Value only Positive Int
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed_PosInt(string text)
        {
            // Digits only. Used by the quantity, stop-loss and stop-profit boxes, so a sign or
            // decimal point typed there is dropped.
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// 只能輸入數字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // PreviewTextInput sees each piece of typed text before the control takes it. Setting
            // Handled to true discards it, so rejected keystrokes never reach the box.
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// 只能輸入數字、小數、正負號
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_limitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Negative prices are allowed only when the current symbol contains "TC.F" or IsTAS is
            // set. Every other symbol gets the positive-number filter below.
            if (m_symbol.Contains("TC.F") || IsTAS)
            {
                e.Handled = !IsTextAllowed_Num(e.Text);
                return;
            }

            e.Handled = !IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// 只能輸入數字、小數、正負號
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same symbol-dependent rule as the limit price box: '-' is accepted only for "TC.F"
            // symbols or when IsTAS is set.
            if (m_symbol.Contains("TC.F") || IsTAS)
            {
                e.Handled = !IsTextAllowed_Num(e.Text);
                return;
            }

            e.Handled = !IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// 只能輸入數字、小數、正負號
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_stopPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Stop price follows the same rule, so all three price boxes accept the same
            // characters for a given symbol.
            if (m_symbol.Contains("TC.F") || IsTAS)
            {
                e.Handled = !IsTextAllowed_Num(e.Text);
                return;
            }

            e.Handled = !IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// 只能輸入數字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_stopLoss_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// 只能輸入數字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_stopProfit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_tick_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Unlike the other integer boxes, the tick box accepts '-', so tick offsets can be
            // negative.
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        /// <summary>
        /// Determines whether the specified command is permitted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The character filters only see typed text. Blocking copy, cut and paste keeps
            // clipboard text out of the boxes this handler is attached to.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// do not change by mouse up/down key or mouse scroll or command in this combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing every key means arrows and other keys cannot change the selection, so the
            // value changes only through the drop-down list.
            e.Handled = true;
        }

        /// <summary>
        /// do not change by mouse up/down key or mouse scroll or command in this combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Swallowing the wheel stops scrolling over a closed combo box from changing its
            // selection by accident.
            e.Handled = true;
        }

        #endregion Event

        #region Func

        private void DoSymbolLookup(string symbol, string p)
        {
            try
            {
                // Turns the one-based page text p into the zero-based index sent in the request.
                // For example, p = "3" sends "2||count||symbol". Text that does not parse leaves
                // page at 0 and sends "-1".
                int page = 0;
                int.TryParse(p, out page);
                p = (page - 1).ToString();

                // The flag is set only around the synchronous query and CheckPageNum. It is
                // cleared at the end of this method, before the queued list update below has run.
                isDoSymbolLookup = true;
                List<string> StrList = null;

                // An empty symbol sends no request, so StrList stays null.
                if (symbol != "")
                {
                    // The request string has the form "page||pageSize||symbol", with
                    // listResultCount as the page size.
                    StrList = Quote.SymbolLookup(QuoteAPI, 0, p + "||" + listResultCount.ToString() + "||" + symbol);
                }

                this.CheckPageNum();

                // The list and drop-down are updated through the dispatcher at ContextIdle
                // priority, so the refill runs on the UI thread after pending higher-priority
                // work.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        symbolList.Clear();

                        // 0-TotalCount, 1-Symbol, 2-SymbolName
                        for (int i = 1; i < StrList.Count && i <= listResultCount; i++)
                        {
                            string[] Items = StrList[i].Split(',');
                            // Rows with fewer than two comma-separated fields are skipped, and
                            // fields after the second are ignored.
                            if (Items.Length > 1)
                            {
                                SymbolLookupData data = new SymbolLookupData(Items[0], Items[1]);
                                symbolList.Add(data);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // The drop-down is opened after the list is refilled, and only when it is
                    // closed, so an already open list is not toggled.
                    if (!textBox_contract.IsDropDownOpen)
                    {
                        textBox_contract.IsDropDownOpen = true;
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            isDoSymbolLookup = false;
        }

        public void DoSymbolLookup(string symbol)
        {
            try
            {
                // PageCount is reset first, so a failed, empty or zero-count reply leaves it at 0.
                PageCount = 0;

                isDoSymbolLookup = true;
                int page = 0;
                // The page comes from PageSelectedValue and is sent as page - 1. For example, a
                // selected value of "1" requests index 0.
                int.TryParse(PageSelectedValue, out page);

                List<string> StrList = null;

                if (symbol != "")
                {
                    StrList = Quote.SymbolLookup(QuoteAPI, 0, page - 1 + "||" + listResultCount.ToString() + "||" + symbol);
                }

                TotalCount = 0;
                if (StrList != null && StrList.Count > 0)
                {
                    // The first reply entry is parsed as the total number of matches. Text that
                    // does not parse leaves TotalCount at 0.
                    int.TryParse(StrList[0], out TotalCount);
                }

                // PageCount is the total divided by the page size, rounded up. For example, with a
                // page size of 20, a total of 40 gives 2 pages and a total of 45 gives 45 / 20 + 1
                // = 3.
                if (TotalCount % listResultCount == 0 && TotalCount != 0 && StrList != null)
                {
                    PageCount = TotalCount / listResultCount;
                }
                else if (TotalCount % listResultCount != 0 && TotalCount != 0 && StrList != null)
                {
                    PageCount = TotalCount / listResultCount + 1;
                }

                this.CheckPageNum();

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    // With no reply, an empty reply, or a first entry containing "(null)" in any
                    // letter case, the list is emptied and the drop-down closed instead of showing
                    // old matches.
                    if (StrList == null || StrList.Count() == 0 || StrList[0].ToLower().Contains("(null)"))
                    {
                        symbolList.Clear();

                        textBox_contract.IsDropDownOpen = false;

                        return;
                    }

                    try
                    {
                        symbolList.Clear();

                        // 0-TotalCount, 1-Symbol, 2-SymbolName
                        for (int i = 1; i < StrList.Count && i <= listResultCount; i++)
                        {
                            string[] Items = StrList[i].Split(',');
                            if (Items.Length > 1)
                            {
                                SymbolLookupData data = new SymbolLookupData(Items[0], Items[1]);
                                symbolList.Add(data);
                            }
                        }


                        if (!textBox_contract.IsDropDownOpen)
                        {
                            textBox_contract.IsDropDownOpen = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            isDoSymbolLookup = false;
        }

        /// <summary>
        /// when mouse hover quantity textblock, show tooltip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock tb = sender as TextBlock;
                if (tb != null)
                {
                    // .Value.Value throws if either up-down has no value; the catch below logs
                    // that and leaves the tooltip unchanged.
                    int initialPrice = intUpDown_disclose.Value.Value;
                    int N = intUpDown_Variance.Value.Value;
                    // The range is the disclosed value plus or minus N percent, cut to whole
                    // numbers. For example, 10 with N = 15 gives 8.5 and 11.5, shown as 8 and 11.
                    double x = initialPrice - (initialPrice * (double)N / 100);
                    double y = initialPrice + (initialPrice * (double)N / 100);
                    int X = (int)x;
                    int Y = (int)y;
                    // Both bounds are raised to at least 1. For example, 10 with N = 120 gives -2
                    // for the lower bound, which is shown as 1.
                    if (X <= 0) { X = 1; }
                    if (Y <= 0) { Y = 1; }

                    // The text comes from resource "NewOrderBox.k70" with the placeholders [N],
                    // [X] and [Y] replaced. An empty default means a missing resource shows
                    // nothing.
                    tb.ToolTip = Func.GetResource("NewOrderBox.k70", "").ToString().Replace("[N]", N.ToString()).Replace("[X]", X.ToString()).Replace("[Y]", Y.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// when mouse hover ratio intUpDown, show tooltip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_ratio_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                IntegerUpDown ud = sender as IntegerUpDown;
                if (ud != null)
                {
                    // Same range calculation as the quantity tooltip, so both tooltips show the
                    // same numbers for the same inputs.
                    int initialPrice = intUpDown_disclose.Value.Value;
                    int N = intUpDown_Variance.Value.Value;
                    double x = initialPrice - (initialPrice * (double)N / 100);
                    double y = initialPrice + (initialPrice * (double)N / 100);
                    int X = (int)x;
                    int Y = (int)y;
                    if (X <= 0) { X = 1; }
                    if (Y <= 0) { Y = 1; }

                    ud.ToolTip = Func.GetResource("NewOrderBox.k70", "").ToString().Replace("[N]", N.ToString()).Replace("[X]", X.ToString()).Replace("[Y]", Y.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 檢查輸入的Price是否符合最小變動價位的倍數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_limitPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Symbols starting with "TC.S.TWS" skip the interval check entirely.
                if (orderData.Symbol.StartsWith("TC.S.TWS"))
                {
                    return;
                }

                decimal price;
                // This box reads its text from sender, while the other two price boxes read their
                // named text box. Text that does not parse becomes 0, and 0 % interval is 0, so it
                // never raises the warning.
                decimal.TryParse((sender as TextBox).Text, out price);

                // Decimal remainder checks that the price is a multiple of the interval. With an
                // interval of 0.05, 10.15 passes and 10.12 leaves 0.02 and shows the warning. An
                // interval of 0 throws DivideByZeroException, which the catch below logs.
                if (price % m_priceInterval != 0)
                {
                    DialogWindow dw = new DialogWindow(false);
                    dw.SizeToContent = SizeToContent.Manual;
                    dw.Height = 150;
                    dw.Width = 300;
                    dw.checkBox.Visibility = Visibility.Hidden;
                    // The dialog is owned by the parent Window when this control sits directly in
                    // one; otherwise it is owned by the application's main window.
                    Window ow = (this.Parent as Window);
                    if (ow != null)
                    {
                        dw.Owner = ow;
                    }
                    else
                    {
                        dw.Owner = Application.Current.MainWindow;
                    }
                    dw.btn_no.Visibility = Visibility.Hidden;
                    dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();

                    // ShowDialog blocks until the user closes the message. Focus has already left
                    // the box, and the entered price is not changed.
                    dw.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 檢查輸入的StopPrice是否符合最小變動價位的倍數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_stopPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (orderData.Symbol.StartsWith("TC.S.TWS"))
                {
                    return;
                }

                decimal price;
                // Same multiple-of-interval rule as the limit price, applied to the stop price
                // text.
                decimal.TryParse(textBox_stopPrice.Text, out price);

                if (price % m_priceInterval != 0)
                {
                    DialogWindow dw = new DialogWindow(false);
                    dw.SizeToContent = SizeToContent.Manual;
                    dw.Height = 150;
                    dw.Width = 300;
                    dw.checkBox.Visibility = Visibility.Hidden;
                    Window ow = (this.Parent as Window);
                    if (ow != null)
                    {
                        dw.Owner = ow;
                    }
                    else
                    {
                        dw.Owner = Application.Current.MainWindow;
                    }
                    dw.btn_no.Visibility = Visibility.Hidden;
                    dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();

                    dw.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 檢查輸入的Price是否符合最小變動價位的倍數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_price_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (orderData.Symbol.StartsWith("TC.S.TWS"))
                {
                    return;
                }

                decimal price;
                // Same multiple-of-interval rule, applied to the order price text.
                decimal.TryParse(textBox_price.Text, out price);

                if (price % m_priceInterval != 0)
                {
                    DialogWindow dw = new DialogWindow(false);
                    dw.SizeToContent = SizeToContent.Manual;
                    dw.Height = 150;
                    dw.Width = 300;
                    dw.checkBox.Visibility = Visibility.Hidden;
                    Window ow = (this.Parent as Window);
                    if (ow != null)
                    {
                        dw.Owner = ow;
                    }
                    else
                    {
                        dw.Owner = Application.Current.MainWindow;
                    }
                    dw.btn_no.Visibility = Visibility.Hidden;
                    dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();

                    dw.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void combobox_account_DropDownOpened(object sender, EventArgs e)
        {
            isComboboxAccountDropDown = true;
        }

        /// <summary>
        /// 解圈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_UnLock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int volume = 0;
                int maxVolume = 0;
                // Text that does not parse leaves volume or maxVolume at 0.
                int.TryParse(this.textBox_volume.Text, out volume);
                int.TryParse(this.textBox_MaxUnLockvolume.Text, out maxVolume);
                // Rejects a volume of 0 or less, and a volume above the unlock maximum when that
                // maximum parses. For example, a volume of 5 with a maximum of 3 shows the dialog.
                // When the maximum text is not a number, only the positive-volume check applies.
                if (volume <= 0 || int.TryParse(this.textBox_MaxUnLockvolume.Text, out maxVolume) && volume > maxVolume)
                {
                    DialogWindow dw = new DialogWindow(false);
                    dw.Owner = this.Parent as Window;
                    dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k93.1", "Over Max Unlock Volume").ToString();
                    dw.checkBox.Visibility = Visibility.Hidden;
                    dw.btn_no.Visibility = Visibility.Hidden;
                    dw.ShowDialog();
                    return;
                }
                // Action type "0" marks an unlock request; btn_Lock_Click sends "1" through the
                // same method.
                DoCoverLock("0", volume);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 鎖碼
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int volume = 0;
                int maxVolume = 0;
                // Lock uses the same checks as unlock, but compares against textBox_MaxLockvolume.
                int.TryParse(this.textBox_volume.Text, out volume);
                int.TryParse(this.textBox_MaxLockvolume.Text, out maxVolume);
                if (volume <= 0 || int.TryParse(this.textBox_MaxLockvolume.Text, out maxVolume) && volume > maxVolume)
                {
                    DialogWindow dw = new DialogWindow(false);
                    dw.Owner = this.Parent as Window;
                    dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k93.2", "Over Max Lock Volume").ToString();
                    dw.checkBox.Visibility = Visibility.Hidden;
                    dw.btn_no.Visibility = Visibility.Hidden;
                    dw.ShowDialog();
                    return;
                }
                DoCoverLock("1", volume);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DoCoverLock(string ActionType, int Volumn)
        {
            try
            {
                // A request needs an account in orderData, plus either a selected account item or
                // a typed account name.
                if (orderData.Account == "" || (combobox_account.SelectedItem == null && textBox_accountname.Text == ""))
                {
                    DialogWindow dw = new DialogWindow(false);
                    dw.SizeToContent = SizeToContent.Manual;
                    dw.Height = 150;
                    dw.Width = 300;
                    dw.checkBox.Visibility = Visibility.Hidden;
                    OrderBoxWindow ow = (this.Parent as OrderBoxWindow);
                    if (ow != null)
                    {
                        dw.Owner = ow;
                    }
                    else
                    {
                        dw.Owner = Application.Current.MainWindow;
                    }
                    dw.btn_no.Visibility = Visibility.Hidden;
                    dw.txtBlock1.Text = Func.GetResource("NewOrderBox.k36", "Please login account.").ToString();
                    dw.ShowDialog();
                    // When the control sits in an OrderBoxWindow, a missing account closes that
                    // window after the message. UnSubAll runs before WindowClose.
                    if (ow != null)
                    {
                        UnSubAll();
                        ow.WindowClose();
                    }
                    return;
                }
                // The account mask has the form "BrokerID-Account".
                string accMask = orderData.BrokerID + "-" + orderData.Account;
                // For example, symbol S, volume 2 and action "1" give
                // "SYMBOL=S&VOLUME=2&ACTIONTYPE=1". The query is sent with extend 1 under the name
                // COVER_LOCK.
                string param = "SYMBOL=" + orderData.Symbol + "&VOLUME=" + Volumn + "&ACTIONTYPE=" + ActionType;
                string queryName = "COVER_LOCK";
                int extend = 1;
                MutilControl.TradeAPI.GeneralQuery(extend, queryName, param, 1, accMask);
                Func.SystemLogger(LogStatus.DEBUG, this, "[DoCoverLock] GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + accMask);
                // The window closes after sending only when both AutoHide and
                // auto_close_order_window are set and the parent is an OrderBoxWindow.
                if (this.AutoHide)
                {
                    if (auto_close_order_window)
                    {
                        OrderBoxWindow ow = (this.Parent as OrderBoxWindow);
                        if (ow != null)
                        {
                            UnSubAll();
                            ow.WindowClose();
                            //主視窗縮圖時，OrderBox執行關閉，記憶體放掉後，焦點會跑到畫面側邊的Bundle標籤的位置
                            //強制將焦點移回主視窗
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DoCoverQty()
        {
            try
            {
                // Without an account or a symbol, no query is sent and the method returns
                // silently.
                if (orderData.Account == "" || (combobox_account.SelectedItem == null && textBox_accountname.Text == ""))
                {
                    return;
                }
                if (orderData.Symbol == "")
                {
                    return;
                }

                List<string> accmasklist = new List<string>();
                // An account that has an entry in accountGroupDetail is expanded into that entry's
                // member masks, so one COVER_QTY query goes out per member. Otherwise only the
                // single "BrokerID-Account" mask is queried.
                if (MutilControl.accountGroupDetail.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                {
                    accmasklist = MutilControl.accountGroupDetail[orderData.BrokerID + "-" + orderData.Account].ToList();
                }
                else
                {
                    accmasklist.Add(orderData.BrokerID + "-" + orderData.Account);
                }

                foreach (string accMask in accmasklist)
                {
                    // The parameter carries an empty symbol, and extend is 0 here, unlike the
                    // extend of 1 used by DoCoverLock.
                    string param = "SYMBOL=";
                    string queryName = "COVER_QTY";
                    int extend = 0;
                    MutilControl.TradeAPI.GeneralQuery(extend, queryName, param, 1, accMask);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DoCoverQty] GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + accMask);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion Func

        private void buttonSpinner_volume_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // Each spin changes the volume by exactly 1 in the spin's direction.
                int step = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    step = 1;
                }
                else
                {
                    step = -1;
                }

                int v = 0;
                // Text that is not a number counts as 0, so spinning up from "abc" gives 1.
                int.TryParse(this.textBox_volume.Text, out v);

                v = step + v;
                // The volume never goes below 0: spinning down from 0 stays at 0.
                if (v < 0)
                {
                    v = 0;
                }
                this.textBox_volume.Text = v.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public static string[] ReadSections(string filePath)
        {
            while (true)
            {
                char[] chars = new char[capacity];
                // With null section and key, GetPrivateProfileString fills the buffer with all
                // section names separated by '\0'. A result of 0 means no sections or no readable
                // file, and null is returned.
                int size = GetPrivateProfileString(null, null, "", chars, capacity, filePath);
                if (size == 0)
                {
                    return null;
                }

                // The Win32 call returns capacity - 2 when the names do not fit. Only a smaller
                // size means the full list was read.
                if (size < capacity - 2)
                {
                    string text = new string(chars, 0, size);
                    string[] sections = text.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    return sections;
                }

                // capacity is static, so doubling it also enlarges the buffers used by later calls
                // of ReadSections, ReadKeys, ReadValue and ReadKeyValuePairs.
                capacity *= 2;
            }
        }

        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            StringBuilder sbReturnString = new StringBuilder(capacity);
            // Reads once at the current capacity with no retry. Values longer than the buffer come
            // back truncated, and a missing key returns defaultValue.
            GetPrivateProfileString(section, key, defaultValue, sbReturnString, sbReturnString.Capacity, filePath);
            return sbReturnString.ToString();
        }

        public static string[] ReadKeys(string section, string filePath)
        {
            while (true)
            {
                char[] chars = new char[capacity];
                // A null key with a given section lists that section's key names, '\0'-separated.
                // The same grow-and-retry loop as ReadSections applies, and an empty result
                // returns null.
                int size = GetPrivateProfileString(section, null, "", chars, capacity, filePath);

                if (size == 0)
                {
                    return null;
                }

                if (size < capacity - 2)
                {
                    string text = new string(chars, 0, size);
                    string[] keys = text.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    return keys;
                }

                capacity *= 2;
            }
        }

        /// <summary>
        /// 委託回合次數Validate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IntegerUpDown_KeyUp1(object sender, KeyEventArgs e)
        {
            // The round count is written to orderData.RetryTimes here only when the typed value is
            // at or below Minimum. It is then forced up to Minimum: with a minimum of 1, typing 0
            // or clearing the box sets 1. If Minimum is null, the comparison is false and nothing
            // changes.
            IntegerUpDown iupd = sender as IntegerUpDown;

            try
            {
                int v = 0;
                int.TryParse(iupd.Text, out v);

                if (v <= iupd.Minimum)
                {
                    v = iupd.Minimum.Value;
                    orderData.RetryTimes = v;

                    iupd.Text = v.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 委託間隔秒數Validate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IntegerUpDown_KeyUp2(object sender, KeyEventArgs e)
        {
            IntegerUpDown iupd = sender as IntegerUpDown;

            try
            {
                int v = 0;
                // Same rule as IntegerUpDown_KeyUp1, but the clamped value goes to
                // orderData.RetryTimeInterval.
                int.TryParse(iupd.Text, out v);

                if (v <= iupd.Minimum)
                {
                    v = iupd.Minimum.Value;
                    orderData.RetryTimeInterval = v;

                    iupd.Text = v.ToString();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void textBox_limitPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void textBox_price_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The price is capped only for TAS, when both limits differ from long.MinValue and the
            // box is not empty.
            if (IsTAS && PriceUpLimit != long.MinValue && PriceDnLimit != long.MinValue && !string.IsNullOrEmpty(textBox_price.Text))
            {
                // The comparison happens in trade units from Util.ConvertToTrade. For example,
                // with limits of 100 and 200 in those units, 250 becomes 200 and 50 becomes 100
                // before being converted back for display.
                var price = Util.ConvertToTrade(orderData.Symbol, textBox_price.Text);
                // cap to upper/lower limit according to config
                var capCheck = price;
                capCheck = Math.Min(capCheck, PriceUpLimit);
                capCheck = Math.Max(capCheck, PriceDnLimit);

                //if cap == price prevent insert the same number to prevent call TextChange again
                if (capCheck != price)
                    textBox_price.Text = Util.ConvertToDisplay(orderData.Symbol, capCheck);
            }
        }

        private void checkBox_checkTradeCost_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current orderData.CheckTradeCost as "1" or "0" under section NewOrderBox,
            // key CheckTradeCost, in the user settings file.
            Util.WriteString("NewOrderBox", "CheckTradeCost", orderData.CheckTradeCost ? "1" : "0", user_setting_file, "utf-8");
        }

        public static string[] ReadKeyValuePairs(string section, string filePath)
        {
            while (true)
            {
                // The buffer size is capacity * 2 bytes, two bytes for each UTF-16 character.
                IntPtr chars = Marshal.AllocCoTaskMem(capacity * 2);
                // Each entry in the section comes back as a "key=value" string, '\0'-separated. A
                // result of 0 returns null, and a result of capacity - 2 means the buffer was too
                // small.
                int size = GetPrivateProfileSection(section, chars, capacity, filePath);

                if (size == 0)
                {
                    Marshal.FreeCoTaskMem(chars);
                    return null;
                }

                if (size < capacity - 2)
                {
                    // The native buffer is freed before returning and before each retry. Split
                    // keeps empty entries because no RemoveEmptyEntries option is passed.
                    string pairs = Marshal.PtrToStringAuto(chars, size - 1);
                    Marshal.FreeCoTaskMem(chars);
                    String[] pairsArray = pairs.Split(new Char[] { '\0' });
                    return pairsArray;
                }

                Marshal.FreeCoTaskMem(chars);
                capacity *= 2;
            }
        }

        /// <summary>
        /// 海期使用미니에스앤피500FuturesOct22,미니에스앤피500FuturesDec22選擇權會有問題
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="symboltype"></param>
        /// <returns></returns>
        private string ConvertSymbol(string symbol, int symboltype)
        {
            string result = symbol;
            try
            {
                // Only symbol type 34 is rewritten. The first three dot-separated parts are kept
                // and ".TYPE34" is appended, so "A.B.C.D" becomes "A.B.C.TYPE34".
                if (symboltype == 34)
                {
                    var items = symbol.Split('.');
                    // Symbols with fewer than three parts are returned unchanged. Any exception is
                    // swallowed and also returns the input.
                    if (items.Length >= 3)
                    {
                        result = string.Format("{0}.{1}.{2}.TYPE{3}", items[0], items[1], items[2], symboltype);
                    }
                    Logger.Debug(this, $"[ConvertSymbol] symbol={symbol} symboltype={symboltype} --> {result}");
                }
            }
            catch
            {
            }
            return result;
        }

        public static string GetQuotePreferenceSetting(string symbol, string key)
        {
            string SettingValue = "";
            try
            {
                string InstkindSetting = "";
                string[] symbol_arr = symbol.Split('.');
                // Settings are keyed by the first three dot-separated parts of the symbol, so
                // "A.B.C.D" uses "A.B.C". A symbol with fewer than three parts throws, is logged,
                // and returns "".
                InstkindSetting = symbol_arr[0] + "." + symbol_arr[1] + "." + symbol_arr[2];

                Dictionary<string, string> dic_Setting = new Dictionary<string, string>();
                dic_Setting = new Dictionary<string, string>();
                // User settings are checked first, then defaults. An empty string counts as not
                // found, so an empty user value falls through to the default.
                if (dictString2dic_user_quote.ContainsKey(InstkindSetting))
                {
                    dic_Setting = dictString2dic_user_quote[InstkindSetting];
                    if (dic_Setting.ContainsKey(key))
                    {
                        SettingValue = dic_Setting[key];
                    }
                }

                if (string.IsNullOrEmpty(SettingValue) &&
                    dictString2dic_default_quote.ContainsKey(InstkindSetting))
                {
                    dic_Setting = dictString2dic_default_quote[InstkindSetting];
                    if (dic_Setting.ContainsKey(key))
                    {
                        SettingValue = dic_Setting[key];
                    }
                }

                //解析檔案
                if (string.IsNullOrEmpty(SettingValue))
                {
                    string filePath = I4Framework.Prop.AppManagerPath + "QuotePreference_default.ini";
                    if (File.Exists(filePath))
                    {
                        string[] Sections = Util.ReadSections(filePath);
                        if (Sections != null)
                        {
                            foreach (string Setting_key in Sections.ToList())
                            {
                                string[] keys = Util.ReadKeys(Setting_key, filePath);
                                if (keys != null)
                                {
                                    dic_Setting = new Dictionary<string, string>();
                                    foreach (string Setting_value in keys.ToList())
                                    {
                                        dic_Setting[Setting_value] = Util.ReadValue(Setting_key, Setting_value, filePath, "");
                                    }
                                    dictString2dic_default_quote[Setting_key] = dic_Setting;
                                }
                            }
                        }
                    }
                    filePath = I4Framework.Prop.AppManagerPath + "QuotePreference.ini";
                    if (File.Exists(filePath))
                    {
                        string[] Sections = Util.ReadSections(filePath);
                        if (Sections != null)
                        {
                            foreach (string Setting_key in Sections.ToList())
                            {
                                string[] keys = Util.ReadKeys(Setting_key, filePath);
                                if (keys != null)
                                {
                                    dic_Setting = new Dictionary<string, string>();
                                    foreach (string Setting_value in keys.ToList())
                                    {
                                        dic_Setting[Setting_value] = Util.ReadValue(Setting_key, Setting_value, filePath, "");
                                    }
                                    dictString2dic_user_quote[Setting_key] = dic_Setting;
                                }
                            }
                        }
                    }
                    //錯誤防呆:USER未設定時，使用DEFAULTSETTING
                    dic_Setting = new Dictionary<string, string>();
                    // After the reload, the lookup repeats in the same user-then-default order.
                    if (dictString2dic_user_quote.ContainsKey(InstkindSetting))
                    {
                        dic_Setting = dictString2dic_user_quote[InstkindSetting];
                        if (dic_Setting.ContainsKey(key))
                        {
                            SettingValue = dic_Setting[key];
                        }
                    }

                    if (string.IsNullOrEmpty(SettingValue) &&
                        dictString2dic_default_quote.ContainsKey(InstkindSetting))
                    {
                        dic_Setting = dictString2dic_default_quote[InstkindSetting];

                        //檢查指定欄位
                        if (!dic_Setting.ContainsKey("IV_CHANGE"))
                        {
                            dic_Setting["IV_CHANGE"] = "1";
                        }
                        if (!dic_Setting.ContainsKey("CHANGE"))
                        {
                            dic_Setting["CHANGE"] = "1";
                        }

                        if (dic_Setting.ContainsKey(key))
                        {
                            SettingValue = dic_Setting[key];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
            return SettingValue;
        }

        #region 股期相關，判斷股票代碼、去查詢連動標的的標的代碼
        public static string GetUnderlyingO(string symbol)
        {
            string value = "";
            // Each symbol is looked up through Util.GetSingleInstrumentInfo at most once. The
            // result is cached even when empty, so later calls for that symbol return the stored
            // value without a new lookup.
            if (!dict_underlyingO.TryGetValue(symbol, out value))
            {
                value = Util.GetSingleInstrumentInfo("Underlying.O", symbol);
                dict_underlyingO[symbol] = value;
            }
            return value;
        }
        #endregion
    }
}
