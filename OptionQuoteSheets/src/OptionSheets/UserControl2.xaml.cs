/*
 * Code-behind for a tabbed WPF view whose tabs show quote-table data held by the control set in
 * the MainControl dependency property. A tab with a Tag and no Content is filled on first
 * selection through deferred dispatcher calls, and the chosen tab index is kept across Unloaded
 * and Loaded. Tab visibility is read from UserSetting.ini as Tag:True/False pairs and can be
 * changed later through ColumnSettingWindow. Five parallel handlers rescale Gamma, Vanna, $Gamma,
 * $Vanna and $Speed by tick or percent multipliers. They write the resulting strings into
 * MainControl dictionaries and table cells, then save the chosen unit per exchange and class code.
 * Most handlers log exceptions at Critical level instead of letting them reach the dispatcher.
 */
using I4Framework;
using Newtonsoft.Json;
using OptionSheets.Views;
using Puzzle.Predefine.Domains;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// UserControl2.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        // 伽瑪不同單位的小數位數
        public const int greeks_digit = 4;
        /// <summary>
        /// Plain Greeks round to greeks_digit (four places) and the dollar Greeks round to whole
        /// units with this value. Math.Round on decimal uses round-half-to-even by default, so a
        /// dollar figure of 12.5 shows as 12 and 13.5 shows as 14.
        /// </summary>
        public const int dollar_greeks_digit = 0;
        /// <summary>
        /// Holds the column-setting window between clicks so btn_tabSetting_Click can reuse one
        /// instance. Once that window is closed and IsLoaded is false, the next click creates a new
        /// one.
        /// </summary>
        public OptionQuoteSheets.Views.ColumnSettingWindow win;

        public UserControl2()
        {
            // InitializeComponent has to come first: RestoreColumnSetting walks tabControl.Items,
            // and the localization block writes to named elements that exist only after the XAML
            // is loaded.
            this.InitializeComponent();
            // Tab visibility is applied here at once, but the first-tab selection is only queued
            // on the dispatcher. That selection therefore runs after this constructor has set the
            // loading text and headers below.
            RestoreColumnSetting();

            text_loading2.Text = I4Framework.Func.GetResource("OptionSheets.UserControlQuote.k11", "资料刷新中...").ToString();


            #region Localization
            // The headers set here also matter to ModifyColumnSetting, which compares a
            // plain-string tab header with each column-setting Name. Renaming a resource text
            // changes what that comparison has to match.
            tabItem_TodayNetPosition.Header = I4Framework.Func.GetResource(
                "OptionSheets.TodayNetPosition", "净成交").ToString();
            text_tick.Text = I4Framework.Func.GetResource(
                "OptionSheets.Tick", "档").ToString();
            tabItem_wingModel.Header = I4Framework.Func.GetResource(
                "OptionSheets.WingModel", "拟合波动率(%)").ToString();
            tabItem_TradeVolume.Header = I4Framework.Func.GetResource(
                "OptionSheets.TradeVolume", "市场成交量").ToString();
            tabItem_OI.Header = I4Framework.Func.GetResource(
                "OptionSheets.OI", "市场持仓量").ToString();
            tabItem_TodayPosition.Header = I4Framework.Func.GetResource(
                "OptionSheets.TodayPosition", "今仓").ToString();
            btn_tabSetting.Content = I4Framework.Func.GetResource(
                "OptionSheets.TabSetting", "页签设定").ToString();
            #endregion
        }

        /// <summary>
        /// 取得或設定:產品
        /// </summary>
        public OptionSheets.Views.MainControl MainControl
        {
            // The value defaults to null per the registered metadata.
            // comboBox_count_SelectionChanged and the five Greek OK handlers return early while it
            // is null. Other handlers dereference it inside their try blocks.
            get { return (OptionSheets.Views.MainControl)GetValue(MainControlProperty); }
            set { SetValue(MainControlProperty, value); }
        }
        // Using a DependencyProperty as the backing store for MainControl.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MainControlProperty =
            DependencyProperty.Register("MainControl", typeof(OptionSheets.Views.MainControl), typeof(UserControl2), new PropertyMetadata(null));



        #region 事件
        private void btn_resetIV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ResetIV runs before ResetIVAlert is given an empty string. An exception from
                // either call is logged at Critical and is not passed to the dispatcher.
                MainControl.ResetIV();
                MainControl.ResetIVAlert("");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Public entry point that stores the bid/ask volume display mode on MainControl and saves
        /// it. Passing the value already set returns at once, so the INI file is written only on a
        /// real change. The key is ShowBidAskVolume_ followed by the exchange code, a comma and the
        /// class code. While m_classTypeInfo is null only the in-memory value changes.
        /// </summary>
        public void ShowBidAskVolume(int showBidAskVolume)
        {
            try
            {
                if (MainControl.ShowBidAskVolume == showBidAskVolume) return;
                MainControl.ShowBidAskVolume = showBidAskVolume;
                // This local has the same name and the same path as the m_strFile field declared
                // further down.
                string m_strFile = Prop.AppRootPath + @"UserSetting.ini";
                if (MainControl.m_classTypeInfo != null)
                {
                    // The number is written as text by concatenating it with an empty string. A
                    // mode of 2 is stored as "2".
                    Util.WriteString("OptionQuoteSheets", "ShowBidAskVolume_" + MainControl.m_classTypeInfo.ExchangeInfo.Code + "," + MainControl.m_classTypeInfo.Code, MainControl.ShowBidAskVolume + "", m_strFile);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The settings window is kept on MainControl rather than on this control. A new one is
        /// made only when none exists or the old one has been closed, and only a new window is sent
        /// to page 2. A window that is still open keeps the page it is showing.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainControl.settingWin == null || MainControl.settingWin.IsLoaded == false)
                {
                    MainControl.settingWin = new SettingWindow(MainControl);
                    MainControl.settingWin.ShowPage(2);
                }

                // Owner is reassigned on every click to the window that hosts this control. Show
                // is modeless, so the quote sheet stays usable while the settings window is open.
                MainControl.settingWin.Owner = Window.GetWindow(this);
                MainControl.settingWin.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_TransWay_Click(object sender, RoutedEventArgs e)
        {
            // The overlay is made visible before the call so it covers the view while DoTransWay
            // works. This handler does not collapse border_loading again.
            border_loading.Visibility = Visibility.Visible;
            MainControl.DoTransWay();
        }

        string SelectedTag = "";
        bool isFirstTimeChange = true;
        /// <summary>
        /// Last selected tab index, -1 until any selection is seen. The selection handler and
        /// UserControl_Unloaded write it, and UserControl_Loaded reads it to restore the tab when
        /// the control is attached again.
        /// </summary>
        int selectedIndex = -1;
        /// <summary>
        /// sender and e are never read, which lets RestoreColumnSetting call this handler directly
        /// with nulls. A tab is loaded only when its Tag is set and its Content is still null, and
        /// the Tag text is what m_quoteTable.SetData receives.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the tab list is empty or being cleared. Returning here
            // leaves selectedIndex and the selector borders untouched.
            if (tabControl.SelectedItem == null) return;

            // All five unit-selector borders are hidden on every tab change, so a selector opened
            // on the previous tab never stays over the new one.
            GammaTypeBorder.Visibility = Visibility.Collapsed;
            VannaTypeBorder.Visibility = Visibility.Collapsed;
            DGammaTypeBorder.Visibility = Visibility.Collapsed;
            DVannaTypeBorder.Visibility = Visibility.Collapsed;
            DSpeedTypeBorder.Visibility = Visibility.Collapsed;

            TabItem tabItem = tabControl.SelectedItem as TabItem;
            // Recorded before the content checks, so switching to a tab that is already filled
            // still updates the index that UserControl_Loaded restores.
            selectedIndex = tabControl.SelectedIndex;

            if (border_loading2 != null)
            {
                // The overlay is shown before the deferred load. It is collapsed inside the
                // deferred callback, or on the early return below when there is nothing to load.
                border_loading2.Visibility = Visibility.Visible;
            }
            // The early return collapses border_loading2, since no deferred load will hide it.
            if (tabItem == null || tabItem.Tag == null || tabItem.Content != null)
            {
                Logger.Debug(this, "[tabControl_SelectionChanged] tabItem is null or tabItem.Tag is null or tabItem.Content not null");
                if (border_loading2 != null) border_loading2.Visibility = Visibility.Collapsed;
                return;
            }

            // The tag is copied into a local before deferral. The queued callback therefore loads
            // the tab selected now, even if the selection changes again before the callback runs.
            string tag = tabItem.Tag.ToString();

            // ContextIdle ranks below Render among WPF dispatcher priorities, so the overlay made
            // visible above is drawn before SetData occupies the UI thread. The same callback
            // collapses the overlay as soon as the load returns.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                MainControl.m_quoteTable.SetData(tag);
                if (border_loading2 != null)
                {
                    border_loading2.Visibility = Visibility.Collapsed;
                }
            }));

            // ApplicationIdle ranks below ContextIdle, so ResetColumnWidth runs only after the
            // SetData callback queued just above has finished.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
            {
                MainControl.ResetColumnWidth();
            }));
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the click to MainControl.Test. Unlike most handlers here, it has no
            // try/catch around the call.
            MainControl.Test();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is detached while SelectedIndex is restored, so the restore itself does
            // not trigger a load. Removing it before adding it back keeps repeated Loaded events
            // from leaving two subscriptions.
            tabControl.SelectionChanged -= new SelectionChangedEventHandler(this.tabControl_SelectionChanged);
            // An index of -1 means no tab has been selected yet, so the first tab is used. For
            // example, a control unloaded on tab 3 comes back on tab 3.
            if (selectedIndex >= 0)
            {
                tabControl.SelectedIndex = selectedIndex;
            }
            else
            {
                tabControl.SelectedIndex = 0;
            }
            tabControl.SelectionChanged += new SelectionChangedEventHandler(this.tabControl_SelectionChanged);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The index is saved before the handler is detached. Selection changes that happen
            // while the control is out of the tree then start no loads and do not overwrite the
            // saved index.
            selectedIndex = tabControl.SelectedIndex;
            tabControl.SelectionChanged -= new SelectionChangedEventHandler(this.tabControl_SelectionChanged);
            
        }
        #endregion

        /// <summary>
        /// 顯示價平 N 檔
        /// </summary>
        private void comboBox_count_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while MainControl is unset, because ShowCount is called on it below.
            if (MainControl == null) return;

            // showStrike becomes true when any CheckBox inside comboBox_strike's items is checked.
            // Items that are not ComboBoxItems, or that do not hold a CheckBox, are skipped. A
            // null IsChecked counts as unchecked because the test is == true.
            bool showStrike = false;
            foreach (object item in comboBox_strike.Items)
            {
                var item2 = item as ComboBoxItem;
                if (item2 != null)
                {
                    var i = item2.Content as CheckBox;
                    if (i != null)
                    {
                        if (i.IsChecked == true)
                        {
                            showStrike = true;
                        }
                    }
                }
            }
            int count = 0;
            // The selected item's Tag is parsed as an int. Tag "5" calls ShowCount(5, showStrike).
            // A Tag that is not a number, such as the entry for all strikes, falls back to 999.
            if (int.TryParse((comboBox_count.SelectedItem as ComboBoxItem).Tag.ToString(), out count)) MainControl.ShowCount(count, showStrike);
            else MainControl.ShowCount(999, showStrike);
        }

        #region 點一下，下拉時捲動到定位
        /// <summary>
        /// DropDownOpened
        /// </summary>
        private void comboBox_strike_DropDownOpened(object sender, EventArgs e)
        {
            // The scroll is queued rather than run inline, so it executes after the DropDownOpened
            // handlers have returned. With two or fewer items nothing is scrolled.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (comboBox_strike.Items.Count > 2)
                {
                    comboBox_strike.ScrollToCenterOfView(comboBox_strike.Items[2]);//0,1是下拉之前那一刻會scroll到的位置
                }
            }));
        }      
        #endregion

        #region 點一下改變狀態

        /// <summary>
        /// Double-clicking the Gamma tab shows its unit selector and hides the Vanna one, so at
        /// most one of the two plain-Greek selectors is open.
        /// </summary>
        private void TabItem_Gamma_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                GammaTypeBorder.Visibility = Visibility.Visible;
                VannaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The reverse of the Gamma case: shows the Vanna selector and hides the Gamma selector.
        /// </summary>
        private void TabItem_Vanna_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                GammaTypeBorder.Visibility = Visibility.Collapsed;
                VannaTypeBorder.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Vomma has no unit selector in this control. Double-clicking its tab only closes the
        /// Gamma and Vanna selectors.
        /// </summary>
        private void TabItem_Vomma_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                GammaTypeBorder.Visibility = Visibility.Collapsed;
                VannaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies viewModel.GammaTypeIndex. It relabels text_gamma, rewrites dict_Gamma for every
        /// symbol in list_sub_symbol, and pushes each value into the Gamma table column. It then
        /// saves the index and resizes columns. comboBox_gammaType_SelectionChanged also calls it
        /// with null arguments, so a new unit takes effect as soon as it is picked.
        /// </summary>
        private void GammaType_OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainControl == null)
                {
                    return;
                }
                int index = MainControl.viewModel.GammaTypeIndex;
                // The label switch and the value switch below share one index mapping: 0 original,
                // 1 to 3 are tick multiples of 1, 10 and 100, and 4 and 5 are 0.1% and 1% of
                // price. A new unit needs a case in both switches.
                switch (index)
                {
                    case 0: // 原始格式
                        text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.Ori", "Gamma").ToString();
                        break;
                    case 1:
                        text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.tick.1", "1 tick Gamma").ToString();
                        break;
                    case 2:
                        text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.tick.10", "10 tick Gamma").ToString();
                        break;
                    case 3:
                        text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.tick.100", "100 tick Gamma").ToString();
                        break;
                    case 4:
                        text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.per.01", "0.1% Gamma").ToString();
                        break;
                    case 5:
                        text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.per.1", "1% Gamma").ToString();
                        break;
                    default:
                        text_gamma.Text = I4Framework.Func.GetResource("OptionSheets.Gamma.Ori", "Gamma").ToString();
                        break;
                }

                #region 画评价资料
                // Every subscribed symbol is rewritten, not only the visible rows. One try wraps
                // the whole handler, so an exception on any symbol ends the loop and skips the
                // settings write and the column resize. A symbol missing from dict_symbol_month is
                // one such case.
                foreach (string symbol in MainControl.list_sub_symbol)
                {
                    long num_gamma_long;//伽瑪純數字
                    // TryGetValue sets the out value to 0 on a miss. Without this reset, a symbol
                    // with no gamma would show as 0 rather than as the "-" that the scaled cases
                    // print for long.MinValue.
                    if (MainControl.dict_gamma_long.TryGetValue(symbol, out num_gamma_long) == false)
                    {
                        num_gamma_long = long.MinValue;
                    }
                    // Gamma is kept as a long with ten implied decimal places, so 25000000000
                    // becomes 2.5 and -5000000000 becomes -0.5.
                    decimal num_gamma_decimal = (decimal)num_gamma_long / 10000000000;//10 位小數 decimal
                    string underlyingG = Common.GetUnderlyingG(symbol);
                    // An underlying with no tick-size entry uses "1". If the stored text does not
                    // parse, TryParse leaves tick_size at 0, and every tick-based case then shows
                    // 0.
                    string tick_size_q = MainControl.m_dicUnderlying_TickSize.ContainsKey(underlyingG) ? MainControl.m_dicUnderlying_TickSize[underlyingG] : "1";
                    decimal tick_size = 0;
                    decimal.TryParse(tick_size_q, out tick_size);
                    // The underlying price uses the same ten-decimal fixed point: 180000000000000
                    // becomes 18000. With no entry the price is 1, so the percent cases then scale
                    // gamma by 0.001 or 0.01 alone.
                    decimal underlyingPrice_TradingHours = MainControl.dict_tradingPrice_long.ContainsKey(underlyingG) ? ((decimal)MainControl.dict_tradingPrice_long[underlyingG]) / 10000000000 : 1;


                    // Worked numbers, with gamma 2.5, tick size 0.5 and price 18000. Case 1 gives
                    // 1.25, case 2 gives 12.5 and case 3 gives 125. Case 4 gives 2.5 × 18000 ×
                    // 0.001 = 45 and case 5 gives 450. Each result is rounded to greeks_digit
                    // places and stored as a string.
                    switch (index)
                    {
                        case 0:  // 原始格式
                            // The original-format string is copied unchanged. This case needs the
                            // symbol to be present in dict_Gamma_Ori and ignores the long.MinValue
                            // marker.
                            MainControl.dict_Gamma[symbol] = MainControl.dict_Gamma_Ori[symbol];
                            break;
                        case 1:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_Gamma[symbol] = Math.Round(num_gamma_decimal * tick_size * 1, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Gamma[symbol] = "-";
                            }
                            break;
                        case 2:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_Gamma[symbol] = Math.Round(num_gamma_decimal * tick_size * 10, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Gamma[symbol] = "-";
                            }
                            break;
                        case 3:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_Gamma[symbol] = Math.Round(num_gamma_decimal * tick_size * 100, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Gamma[symbol] = "-";
                            }
                            break;
                        case 4:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_Gamma[symbol] = Math.Round(num_gamma_decimal * underlyingPrice_TradingHours * 0.001M, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Gamma[symbol] = "-";
                            }
                            break;
                        case 5:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_Gamma[symbol] = Math.Round(num_gamma_decimal * underlyingPrice_TradingHours * 0.01M, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Gamma[symbol] = "-";
                            }
                            break;
                        default:  // 原始格式
                            MainControl.dict_Gamma[symbol] = MainControl.dict_Gamma_Ori[symbol];
                            break;
                    }

                    // key selects the entry in dict_quoteTableDatas. xb is SetColor's second
                    // argument and is 0 for every cell this handler writes.
                    string key = "Gamma";
                    int xb = 0;

                    // The symbol is split on dots. Field 5 is compared with "C" and "P", and
                    // fields 6 onward are joined again with dots to form the strike text. If
                    // fields 6 and 7 are "12" and "5", the strike text is "12.5".
                    string[] splitData = symbol.Split('.');
                    string yearMonth = MainControl.dict_symbol_month[symbol];
                    // The SetPRIADJ text is appended to the strike text, and the result is the key
                    // into dict_strikeString_to_strikeDecimal. The same strike can therefore map
                    // to different decimals under different SetPRIADJ values.
                    string priadj = GetSetPRIADJ(symbol);
                    string strikeString_PRIADJ = "";
                    for (int i = 6; i < splitData.Length; i++)
                    {
                        if (strikeString_PRIADJ != "")
                        {
                            strikeString_PRIADJ += ".";
                        }
                        strikeString_PRIADJ += splitData[i];
                    }
                    decimal strikeDecimal = MainControl.dict_strikeString_to_strikeDecimal[(strikeString_PRIADJ + priadj)];
                    // The strike's position in list_strike is the row passed to SetData and
                    // SetColor. IndexOf gives -1 when the strike is not in the list.
                    int strikeDecimalInt = MainControl.list_strike.IndexOf(strikeDecimal);
                    int yearMonthInt = MainControl.list_month.IndexOf(yearMonth);
                    int xaxis = 0;
                    // Each month in list_month takes six columns. Calls go to column month×6+1 and
                    // puts to month×6+4, so for the month at index 2 a call lands in column 13 and
                    // a put in column 16. The Count check skips any cell whose column lies beyond
                    // the table's column list.
                    if (MainControl.dict_quoteTableDatas.ContainsKey(key))
                    {
                        if (splitData[5].Equals("C"))
                        {
                            xaxis = yearMonthInt * 6 + 1;
                        }
                        else if (splitData[5].Equals("P"))
                        {
                            xaxis = yearMonthInt * 6 + 4;
                        }
                        if (MainControl.dict_quoteTableDatas[key].Count > xaxis)
                        {
                            MainControl.dict_quoteTableDatas[key][xaxis].SetData(strikeDecimalInt, MainControl.dict_Gamma[symbol]);
                            MainControl.dict_quoteTableDatas[key][xaxis].SetColor(strikeDecimalInt, xb);
                        }
                    }
                }
                #endregion

                // The index is saved in UserSetting.ini under GammaTypeIndex_ followed by the
                // exchange code, an underscore and the class code, so each product keeps its own
                // unit. Nothing is saved while m_classTypeInfo is null, although the cells have
                // already been rewritten.
                if (MainControl.m_classTypeInfo != null)
                {
                    Util.WriteString("OptionQuoteSheets", "GammaTypeIndex_" + MainControl.m_classTypeInfo.ExchangeInfo.Code + "_" + MainControl.m_classTypeInfo.Code, string.Format("{0}", MainControl.viewModel.GammaTypeIndex), strUserSetting);
                }

                // The cell texts have just changed, so column widths are recalculated only after
                // every symbol has been written.
                MainControl.ResetColumnWidth();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Follows the same flow as GammaType_OKButton_Click, applied to dict_vanna_long,
        /// dict_Vanna and the "Vanna" table. It labels text_vanna and saves under VannaTypeIndex_
        /// keys. Index 0 and any index outside 1 to 5 copy dict_Vanna_Ori unchanged.
        /// </summary>
        private void VannaType_OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainControl == null)
                {
                    return;
                }
                int index = MainControl.viewModel.VannaTypeIndex;
                switch (index)
                {
                    case 0: // 原始格式
                        text_vanna.Text = I4Framework.Func.GetResource("OptionSheets.Vanna.Ori", "Vanna").ToString();
                        break;
                    case 1:
                        text_vanna.Text = I4Framework.Func.GetResource("OptionSheets.Vanna.tick.1", "1 tick Vanna").ToString();
                        break;
                    case 2:
                        text_vanna.Text = I4Framework.Func.GetResource("OptionSheets.Vanna.tick.10", "10 tick Vanna").ToString();
                        break;
                    case 3:
                        text_vanna.Text = I4Framework.Func.GetResource("OptionSheets.Vanna.tick.100", "100 tick Vanna").ToString();
                        break;
                    case 4:
                        text_vanna.Text = I4Framework.Func.GetResource("OptionSheets.Vanna.per.01", "0.1% Vanna").ToString();
                        break;
                    case 5:
                        text_vanna.Text = I4Framework.Func.GetResource("OptionSheets.Vanna.per.1", "1% Vanna").ToString();
                        break;
                    default:
                        text_vanna.Text = I4Framework.Func.GetResource("OptionSheets.Vanna.Ori", "Vanna").ToString();
                        break;
                }

                #region 画评价资料
                foreach (string symbol in MainControl.list_sub_symbol)
                {
                    long num_vanna_long;//Vanna純數字
                    // The reset matters because TryGetValue leaves 0 on a miss. long.MinValue is
                    // what the scaled cases turn into "-".
                    if (MainControl.dict_vanna_long.TryGetValue(symbol, out num_vanna_long) == false)
                    {
                        num_vanna_long = long.MinValue;
                    }
                    // Ten implied decimals, as with gamma: -3500000000 becomes -0.35.
                    decimal num_vanna_decimal = (decimal)num_vanna_long / 10000000000;//10 位小數 decimal
                    string underlyingG = Common.GetUnderlyingG(symbol);
                    string tick_size_q = MainControl.m_dicUnderlying_TickSize.ContainsKey(underlyingG) ? MainControl.m_dicUnderlying_TickSize[underlyingG] : "1";
                    decimal tick_size = 0;
                    decimal.TryParse(tick_size_q, out tick_size);
                    decimal underlyingPrice_TradingHours = MainControl.dict_tradingPrice_long.ContainsKey(underlyingG) ? ((decimal)MainControl.dict_tradingPrice_long[underlyingG]) / 10000000000 : 1;


                    // With vanna -0.35 and tick size 0.2, case 1 gives -0.07 and case 3 gives -7.
                    // With price 18000, case 5 gives -0.35 × 18000 × 0.01 = -63. All results are
                    // rounded to four places.
                    switch (index)
                    {
                        case 0:  // 原始格式
                            // Like the Gamma handler, the original text is copied as stored and
                            // needs an entry in dict_Vanna_Ori for the symbol.
                            MainControl.dict_Vanna[symbol] = MainControl.dict_Vanna_Ori[symbol];
                            break;
                        case 1:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_Vanna[symbol] = Math.Round(num_vanna_decimal * tick_size * 1, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Vanna[symbol] = "-";
                            }
                            break;
                        case 2:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_Vanna[symbol] = Math.Round(num_vanna_decimal * tick_size * 10, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Vanna[symbol] = "-";
                            }
                            break;
                        case 3:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_Vanna[symbol] = Math.Round(num_vanna_decimal * tick_size * 100, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Vanna[symbol] = "-";
                            }
                            break;
                        case 4:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_Vanna[symbol] = Math.Round(num_vanna_decimal * underlyingPrice_TradingHours * 0.001M, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Vanna[symbol] = "-";
                            }
                            break;
                        case 5:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_Vanna[symbol] = Math.Round(num_vanna_decimal * underlyingPrice_TradingHours * 0.01M, greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_Vanna[symbol] = "-";
                            }
                            break;
                        default:  // 原始格式
                            MainControl.dict_Vanna[symbol] = MainControl.dict_Vanna_Ori[symbol];
                            break;
                    }

                    string key = "Vanna";
                    int xb = 0;

                    // The same symbol layout as in the Gamma handler: field 5 is the C/P side and
                    // fields 6 onward rebuild the strike text.
                    string[] splitData = symbol.Split('.');
                    string yearMonth = MainControl.dict_symbol_month[symbol];
                    string priadj = GetSetPRIADJ(symbol);
                    string strikeString_PRIADJ = "";
                    for (int i = 6; i < splitData.Length; i++)
                    {
                        if (strikeString_PRIADJ != "")
                        {
                            strikeString_PRIADJ += ".";
                        }
                        strikeString_PRIADJ += splitData[i];
                    }
                    decimal strikeDecimal = MainControl.dict_strikeString_to_strikeDecimal[(strikeString_PRIADJ + priadj)];
                    int strikeDecimalInt = MainControl.list_strike.IndexOf(strikeDecimal);
                    int yearMonthInt = MainControl.list_month.IndexOf(yearMonth);
                    int xaxis = 0;
                    // Calls are written to column month×6+1 and puts to month×6+4 of the Vanna
                    // table, and only when that column exists.
                    if (MainControl.dict_quoteTableDatas.ContainsKey(key))
                    {
                        if (splitData[5].Equals("C"))
                        {
                            xaxis = yearMonthInt * 6 + 1;
                        }
                        else if (splitData[5].Equals("P"))
                        {
                            xaxis = yearMonthInt * 6 + 4;
                        }
                        if (MainControl.dict_quoteTableDatas[key].Count > xaxis)
                        {
                            MainControl.dict_quoteTableDatas[key][xaxis].SetData(strikeDecimalInt, MainControl.dict_Vanna[symbol]);
                            MainControl.dict_quoteTableDatas[key][xaxis].SetColor(strikeDecimalInt, xb);
                        }
                    }
                }
                #endregion

                // Saved under VannaTypeIndex_ with the exchange and class codes, in the same file
                // as the other unit indices.
                if (MainControl.m_classTypeInfo != null)
                {
                    Util.WriteString("OptionQuoteSheets", "VannaTypeIndex_" + MainControl.m_classTypeInfo.ExchangeInfo.Code + "_" + MainControl.m_classTypeInfo.Code, string.Format("{0}", MainControl.viewModel.VannaTypeIndex), strUserSetting);
                }

                MainControl.ResetColumnWidth();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Computes dollar gamma as gamma × point value × underlying price, then scales it by the
        /// chosen unit. Unlike the plain Gamma handler, case 0 and the default use this computed
        /// value rounded to whole units, not an original-format string. They show "-" for a symbol
        /// with no fixed-point gamma.
        /// </summary>
        private void DGammaType_OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainControl == null)
                {
                    return;
                }
                int index = MainControl.viewModel.DGammaTypeIndex;
                switch (index)
                {
                    case 0: // 原始格式
                        text_dgamma.Text = I4Framework.Func.GetResource("OptionSheets.DGamma.Ori", "$Gamma").ToString();
                        break;
                    case 1:
                        text_dgamma.Text = I4Framework.Func.GetResource("OptionSheets.DGamma.tick.1", "1 tick $Gamma").ToString();
                        break;
                    case 2:
                        text_dgamma.Text = I4Framework.Func.GetResource("OptionSheets.DGamma.tick.10", "10 tick $Gamma").ToString();
                        break;
                    case 3:
                        text_dgamma.Text = I4Framework.Func.GetResource("OptionSheets.DGamma.tick.100", "100 tick $Gamma").ToString();
                        break;
                    case 4:
                        text_dgamma.Text = I4Framework.Func.GetResource("OptionSheets.DGamma.per.01", "0.1% $Gamma").ToString();
                        break;
                    case 5:
                        text_dgamma.Text = I4Framework.Func.GetResource("OptionSheets.DGamma.per.1", "1% $Gamma").ToString();
                        break;
                    default:
                        text_dgamma.Text = I4Framework.Func.GetResource("OptionSheets.DGamma.Ori", "$Gamma").ToString();
                        break;
                }

                #region 画评价资料
                foreach (string symbol in MainControl.list_sub_symbol)
                {
                    long num_gamma_long;//伽瑪純數字
                    // Reset to long.MinValue on a miss, because TryGetValue would leave 0, which
                    // would compute to a dollar gamma of 0 instead of "-".
                    if (MainControl.dict_gamma_long.TryGetValue(symbol, out num_gamma_long) == false)
                    {
                        num_gamma_long = long.MinValue;
                    }
                    decimal num_gamma_decimal = (decimal)num_gamma_long / 10000000000;//10 位小數 decimal
                    string underlyingG = Common.GetUnderlyingG(symbol);
                    string tick_size_q = MainControl.m_dicUnderlying_TickSize.ContainsKey(underlyingG) ? MainControl.m_dicUnderlying_TickSize[underlyingG] : "1";
                    decimal tick_size = 0;
                    decimal.TryParse(tick_size_q, out tick_size);
                    decimal underlyingPrice_TradingHours = MainControl.dict_tradingPrice_long.ContainsKey(underlyingG) ? ((decimal)MainControl.dict_tradingPrice_long[underlyingG]) / 10000000000 : 1;

                    // GetPointValue is called once per symbol. Example: gamma 2.5, point value 50
                    // and price 18000 give 2.5 × 50 × 18000 = 2,250,000 as the unscaled dollar
                    // gamma.
                    decimal pointValue = MainControl.GetPointValue(symbol);
                    decimal num_DGamma_decimal = num_gamma_decimal * pointValue * underlyingPrice_TradingHours;
                    // This pre-rounded string is used only by case 0 and the default. The other
                    // cases round their own scaled products.
                    string num_DGamma_double = Math.Round(num_DGamma_decimal, dollar_greeks_digit).ToString();

                    // Tick cases multiply the dollar figure again by tick size × 1, 10 or 100.
                    // Percent cases multiply it by the price once more and by 0.001 or 0.01. With
                    // the numbers above and tick size 0.5, case 2 gives 11,250,000 and case 4
                    // gives 2,250,000 × 18000 × 0.001 = 40,500,000.
                    switch (index)
                    {
                        case 0:  // 原始格式
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_DGamma[symbol] = num_DGamma_double;
                            }
                            else
                            {
                                MainControl.dict_DGamma[symbol] = "-";
                            }
                            break;
                        case 1:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_DGamma[symbol] = Math.Round(num_DGamma_decimal * tick_size * 1, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DGamma[symbol] = "-";
                            }
                            break;
                        case 2:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_DGamma[symbol] = Math.Round(num_DGamma_decimal * tick_size * 10, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DGamma[symbol] = "-";
                            }
                            break;
                        case 3:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_DGamma[symbol] = Math.Round(num_DGamma_decimal * tick_size * 100, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DGamma[symbol] = "-";
                            }
                            break;
                        case 4:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_DGamma[symbol] = Math.Round(num_DGamma_decimal * underlyingPrice_TradingHours * 0.001M, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DGamma[symbol] = "-";
                            }
                            break;
                        case 5:
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_DGamma[symbol] = Math.Round(num_DGamma_decimal * underlyingPrice_TradingHours * 0.01M, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DGamma[symbol] = "-";
                            }
                            break;
                        default:  // 原始格式
                            if (num_gamma_long != long.MinValue)
                            {
                                MainControl.dict_DGamma[symbol] = num_DGamma_double;
                            }
                            else
                            {
                                MainControl.dict_DGamma[symbol] = "-";
                            }
                            break;
                    }

                    // This table key carries the dollar sign. It is the same text as the "$Gamma"
                    // tag handled in TextBlock_MouseDown.
                    string key = "$Gamma";
                    int xb = 0;

                    // Cell placement is the same as in the plain handlers: strike text from fields
                    // 6 onward plus SetPRIADJ gives the row, and the month index times six, plus 1
                    // or 4, gives the column.
                    string[] splitData = symbol.Split('.');
                    string yearMonth = MainControl.dict_symbol_month[symbol];
                    string priadj = GetSetPRIADJ(symbol);
                    string strikeString_PRIADJ = "";
                    for (int i = 6; i < splitData.Length; i++)
                    {
                        if (strikeString_PRIADJ != "")
                        {
                            strikeString_PRIADJ += ".";
                        }
                        strikeString_PRIADJ += splitData[i];
                    }
                    decimal strikeDecimal = MainControl.dict_strikeString_to_strikeDecimal[(strikeString_PRIADJ + priadj)];
                    int strikeDecimalInt = MainControl.list_strike.IndexOf(strikeDecimal);
                    int yearMonthInt = MainControl.list_month.IndexOf(yearMonth);
                    int xaxis = 0;
                    if (MainControl.dict_quoteTableDatas.ContainsKey(key))
                    {
                        if (splitData[5].Equals("C"))
                        {
                            xaxis = yearMonthInt * 6 + 1;
                        }
                        else if (splitData[5].Equals("P"))
                        {
                            xaxis = yearMonthInt * 6 + 4;
                        }
                        if (MainControl.dict_quoteTableDatas[key].Count > xaxis)
                        {
                            MainControl.dict_quoteTableDatas[key][xaxis].SetData(strikeDecimalInt, MainControl.dict_DGamma[symbol]);
                            MainControl.dict_quoteTableDatas[key][xaxis].SetColor(strikeDecimalInt, xb);
                        }
                    }
                }
                #endregion

                // Saved under DGammaTypeIndex_ with the exchange and class codes.
                if (MainControl.m_classTypeInfo != null)
                {
                    Util.WriteString("OptionQuoteSheets", "DGammaTypeIndex_" + MainControl.m_classTypeInfo.ExchangeInfo.Code + "_" + MainControl.m_classTypeInfo.Code, string.Format("{0}", MainControl.viewModel.DGammaTypeIndex), strUserSetting);
                }

                MainControl.ResetColumnWidth();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The dollar-vanna version of DGammaType_OKButton_Click: vanna × point value × underlying
        /// price, scaled by the same six cases. Results go into dict_DVanna and the "$Vanna" table,
        /// and the index is saved under DVannaTypeIndex_ keys.
        /// </summary>
        private void DVannaType_OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainControl == null)
                {
                    return;
                }
                int index = MainControl.viewModel.DVannaTypeIndex;
                switch (index)
                {
                    case 0: // 原始格式
                        text_dvanna.Text = I4Framework.Func.GetResource("OptionSheets.DVanna.Ori", "$Vanna").ToString();
                        break;
                    case 1:
                        text_dvanna.Text = I4Framework.Func.GetResource("OptionSheets.DVanna.tick.1", "1 tick $Vanna").ToString();
                        break;
                    case 2:
                        text_dvanna.Text = I4Framework.Func.GetResource("OptionSheets.DVanna.tick.10", "10 tick $Vanna").ToString();
                        break;
                    case 3:
                        text_dvanna.Text = I4Framework.Func.GetResource("OptionSheets.DVanna.tick.100", "100 tick $Vanna").ToString();
                        break;
                    case 4:
                        text_dvanna.Text = I4Framework.Func.GetResource("OptionSheets.DVanna.per.01", "0.1% $Vanna").ToString();
                        break;
                    case 5:
                        text_dvanna.Text = I4Framework.Func.GetResource("OptionSheets.DVanna.per.1", "1% $Vanna").ToString();
                        break;
                    default:
                        text_dvanna.Text = I4Framework.Func.GetResource("OptionSheets.DVanna.Ori", "$Vanna").ToString();
                        break;
                }

                #region 画评价资料
                foreach (string symbol in MainControl.list_sub_symbol)
                {
                    long num_vanna_long;//Vanna純數字
                    // Without this reset a missing vanna would come back from TryGetValue as 0 and
                    // show as a dollar value of 0.
                    if (MainControl.dict_vanna_long.TryGetValue(symbol, out num_vanna_long) == false)
                    {
                        num_vanna_long = long.MinValue;
                    }
                    decimal num_vanna_decimal = (decimal)num_vanna_long / 10000000000;//10 位小數 decimal
                    string underlyingG = Common.GetUnderlyingG(symbol);
                    string tick_size_q = MainControl.m_dicUnderlying_TickSize.ContainsKey(underlyingG) ? MainControl.m_dicUnderlying_TickSize[underlyingG] : "1";
                    decimal tick_size = 0;
                    decimal.TryParse(tick_size_q, out tick_size);
                    decimal underlyingPrice_TradingHours = MainControl.dict_tradingPrice_long.ContainsKey(underlyingG) ? ((decimal)MainControl.dict_tradingPrice_long[underlyingG]) / 10000000000 : 1;

                    decimal pointValue = MainControl.GetPointValue(symbol);
                    // With vanna -0.35, point value 50 and price 18000, the unscaled dollar vanna
                    // is -0.35 × 50 × 18000 = -315,000.
                    decimal num_DVanna_decimal = num_vanna_decimal * pointValue * underlyingPrice_TradingHours;
                    // Rounded to whole units with half-to-even, so -315,000.5 would show as
                    // -315000 and -315,001.5 as -315002.
                    string num_DVanna_double = Math.Round(num_DVanna_decimal, dollar_greeks_digit).ToString();


                    // The mapping is the same as for $Gamma. With the numbers above, case 5 gives
                    // -315,000 × 18000 × 0.01 = -56,700,000, and case 1 with tick size 0.2 gives
                    // -63,000.
                    switch (index)
                    {
                        case 0:  // 原始格式
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_DVanna[symbol] = num_DVanna_double;
                            }
                            else
                            {
                                MainControl.dict_DVanna[symbol] = "-";
                            }
                            break;
                        case 1:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_DVanna[symbol] = Math.Round(num_DVanna_decimal * tick_size * 1, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DVanna[symbol] = "-";
                            }
                            break;
                        case 2:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_DVanna[symbol] = Math.Round(num_DVanna_decimal * tick_size * 10, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DVanna[symbol] = "-";
                            }
                            break;
                        case 3:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_DVanna[symbol] = Math.Round(num_DVanna_decimal * tick_size * 100, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DVanna[symbol] = "-";
                            }
                            break;
                        case 4:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_DVanna[symbol] = Math.Round(num_DVanna_decimal * underlyingPrice_TradingHours * 0.001M, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DVanna[symbol] = "-";
                            }
                            break;
                        case 5:
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_DVanna[symbol] = Math.Round(num_DVanna_decimal * underlyingPrice_TradingHours * 0.01M, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DVanna[symbol] = "-";
                            }
                            break;
                        default:  // 原始格式
                            if (num_vanna_long != long.MinValue)
                            {
                                MainControl.dict_DVanna[symbol] = num_DVanna_double;
                            }
                            else
                            {
                                MainControl.dict_DVanna[symbol] = "-";
                            }
                            break;
                    }

                    string key = "$Vanna";
                    int xb = 0;

                    // Row and column come from the symbol fields as in the other handlers. A put
                    // goes four columns into its month's block of six.
                    string[] splitData = symbol.Split('.');
                    string yearMonth = MainControl.dict_symbol_month[symbol];
                    string priadj = GetSetPRIADJ(symbol);
                    string strikeString_PRIADJ = "";
                    for (int i = 6; i < splitData.Length; i++)
                    {
                        if (strikeString_PRIADJ != "")
                        {
                            strikeString_PRIADJ += ".";
                        }
                        strikeString_PRIADJ += splitData[i];
                    }
                    decimal strikeDecimal = MainControl.dict_strikeString_to_strikeDecimal[(strikeString_PRIADJ + priadj)];
                    int strikeDecimalInt = MainControl.list_strike.IndexOf(strikeDecimal);
                    int yearMonthInt = MainControl.list_month.IndexOf(yearMonth);
                    int xaxis = 0;
                    if (MainControl.dict_quoteTableDatas.ContainsKey(key))
                    {
                        if (splitData[5].Equals("C"))
                        {
                            xaxis = yearMonthInt * 6 + 1;
                        }
                        else if (splitData[5].Equals("P"))
                        {
                            xaxis = yearMonthInt * 6 + 4;
                        }
                        if (MainControl.dict_quoteTableDatas[key].Count > xaxis)
                        {
                            MainControl.dict_quoteTableDatas[key][xaxis].SetData(strikeDecimalInt, MainControl.dict_DVanna[symbol]);
                            MainControl.dict_quoteTableDatas[key][xaxis].SetColor(strikeDecimalInt, xb);
                        }
                    }
                }
                #endregion

                // Saved under DVannaTypeIndex_ with the exchange and class codes.
                if (MainControl.m_classTypeInfo != null)
                {
                    Util.WriteString("OptionQuoteSheets", "DVannaTypeIndex_" + MainControl.m_classTypeInfo.ExchangeInfo.Code + "_" + MainControl.m_classTypeInfo.Code, string.Format("{0}", MainControl.viewModel.DVannaTypeIndex), strUserSetting);
                }

                MainControl.ResetColumnWidth();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The $Speed version of the dollar handlers. The value comes from dict_speed_long and is
        /// multiplied by point value and underlying price, with the same tick and percent cases.
        /// Case 0 and the default show the unscaled dollar figure rounded to whole units, and "-"
        /// when no speed is stored.
        /// </summary>
        private void DSpeedType_OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainControl == null)
                {
                    return;
                }
                int index = MainControl.viewModel.DSpeedTypeIndex;
                switch (index)
                {
                    case 0: // 原始格式
                        text_dspeed.Text = I4Framework.Func.GetResource("OptionSheets.DSpeed.Ori", "$Speed").ToString();
                        break;
                    case 1:
                        text_dspeed.Text = I4Framework.Func.GetResource("OptionSheets.DSpeed.tick.1", "1 tick $Speed").ToString();
                        break;
                    case 2:
                        text_dspeed.Text = I4Framework.Func.GetResource("OptionSheets.DSpeed.tick.10", "10 tick $Speed").ToString();
                        break;
                    case 3:
                        text_dspeed.Text = I4Framework.Func.GetResource("OptionSheets.DSpeed.tick.100", "100 tick $Speed").ToString();
                        break;
                    case 4:
                        text_dspeed.Text = I4Framework.Func.GetResource("OptionSheets.DSpeed.per.01", "0.1% $Speed").ToString();
                        break;
                    case 5:
                        text_dspeed.Text = I4Framework.Func.GetResource("OptionSheets.DSpeed.per.1", "1% $Speed").ToString();
                        break;
                    default:
                        text_dspeed.Text = I4Framework.Func.GetResource("OptionSheets.DSpeed.Ori", "$Speed").ToString();
                        break;
                }

                #region 画评价资料
                foreach (string symbol in MainControl.list_sub_symbol)
                {
                    string speed = "";
                    MainControl.dict_Speed_Ori.TryGetValue(symbol, out speed);

                    // Initialized to long.MinValue, but TryGetValue overwrites the variable with 0
                    // on a miss. The reset just below is what keeps a missing speed marked.
                    long num_speed_long = long.MinValue;//Speed純數字
                    if (MainControl.dict_speed_long.TryGetValue(symbol, out num_speed_long) == false)
                    {
                        num_speed_long = long.MinValue;
                    }
                    // Ten implied decimals: 12000000 becomes 0.0012.
                    decimal num_speed_decimal = (decimal)num_speed_long / 10000000000;//10 位小數 decimal

                    string underlyingG = Common.GetUnderlyingG(symbol);
                    string tick_size_q = MainControl.m_dicUnderlying_TickSize.ContainsKey(underlyingG) ? MainControl.m_dicUnderlying_TickSize[underlyingG] : "1";
                    decimal tick_size = 0;
                    decimal.TryParse(tick_size_q, out tick_size);
                    decimal underlyingPrice_TradingHours = MainControl.dict_tradingPrice_long.ContainsKey(underlyingG) ? ((decimal)MainControl.dict_tradingPrice_long[underlyingG]) / 10000000000 : 1;
                    decimal pointValue = MainControl.GetPointValue(symbol);

                    // With speed 0.0012, point value 50 and price 18000 this is 1080. Case 3 with
                    // tick size 0.5 gives 1080 × 0.5 × 100 = 54,000.
                    decimal num_DSpeed_decimal = num_speed_decimal * pointValue * underlyingPrice_TradingHours;
                    string num_DSpeed_double = Math.Round(num_DSpeed_decimal, dollar_greeks_digit).ToString();

                    // The case layout matches the $Gamma handler. Every case, including 0 and the
                    // default, checks the long.MinValue marker first.
                    switch (index)
                    {
                        case 0:  // 原始格式
                            if (num_speed_long != long.MinValue)
                            {
                                MainControl.dict_DSpeed[symbol] = num_DSpeed_double;
                            }
                            else
                            {
                                MainControl.dict_DSpeed[symbol] = "-";
                            }
                            break;
                        case 1:
                            if (num_speed_long != long.MinValue)
                            {
                                MainControl.dict_DSpeed[symbol] = Math.Round(num_DSpeed_decimal * tick_size * 1, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DSpeed[symbol] = "-";
                            }
                            break;
                        case 2:
                            if (num_speed_long != long.MinValue)
                            {
                                MainControl.dict_DSpeed[symbol] = Math.Round(num_DSpeed_decimal * tick_size * 10, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DSpeed[symbol] = "-";
                            }
                            break;
                        case 3:
                            if (num_speed_long != long.MinValue)
                            {
                                MainControl.dict_DSpeed[symbol] = Math.Round(num_DSpeed_decimal * tick_size * 100, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DSpeed[symbol] = "-";
                            }
                            break;
                        case 4:
                            if (num_speed_long != long.MinValue)
                            {
                                MainControl.dict_DSpeed[symbol] = Math.Round(num_DSpeed_decimal * underlyingPrice_TradingHours * 0.001M, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DSpeed[symbol] = "-";
                            }
                            break;
                        case 5:
                            if (num_speed_long != long.MinValue)
                            {
                                MainControl.dict_DSpeed[symbol] = Math.Round(num_DSpeed_decimal * underlyingPrice_TradingHours * 0.01M, dollar_greeks_digit).ToString();
                            }
                            else
                            {
                                MainControl.dict_DSpeed[symbol] = "-";
                            }
                            break;
                        default:  // 原始格式
                            if (num_speed_long != long.MinValue)
                            {
                                MainControl.dict_DSpeed[symbol] = num_DSpeed_double;
                            }
                            else
                            {
                                MainControl.dict_DSpeed[symbol] = "-";
                            }
                            break;
                    }

                    string key = "$Speed";
                    int xb = 0;

                    // The symbol fields map to row and column exactly as in the other four
                    // handlers, so the table layout has to stay the same for all of them.
                    string[] splitData = symbol.Split('.');
                    string yearMonth = MainControl.dict_symbol_month[symbol];
                    string priadj = GetSetPRIADJ(symbol);
                    string strikeString_PRIADJ = "";
                    for (int i = 6; i < splitData.Length; i++)
                    {
                        if (strikeString_PRIADJ != "")
                        {
                            strikeString_PRIADJ += ".";
                        }
                        strikeString_PRIADJ += splitData[i];
                    }
                    decimal strikeDecimal = MainControl.dict_strikeString_to_strikeDecimal[(strikeString_PRIADJ + priadj)];
                    int strikeDecimalInt = MainControl.list_strike.IndexOf(strikeDecimal);
                    int yearMonthInt = MainControl.list_month.IndexOf(yearMonth);
                    int xaxis = 0;
                    if (MainControl.dict_quoteTableDatas.ContainsKey(key))
                    {
                        if (splitData[5].Equals("C"))
                        {
                            xaxis = yearMonthInt * 6 + 1;
                        }
                        else if (splitData[5].Equals("P"))
                        {
                            xaxis = yearMonthInt * 6 + 4;
                        }
                        if (MainControl.dict_quoteTableDatas[key].Count > xaxis)
                        {
                            MainControl.dict_quoteTableDatas[key][xaxis].SetData(strikeDecimalInt, MainControl.dict_DSpeed[symbol]);
                            MainControl.dict_quoteTableDatas[key][xaxis].SetColor(strikeDecimalInt, xb);
                        }
                    }
                }
                #endregion

                // Saved under DSpeedTypeIndex_ with the exchange and class codes.
                if (MainControl.m_classTypeInfo != null)
                {
                    Util.WriteString("OptionQuoteSheets", "DSpeedTypeIndex_" + MainControl.m_classTypeInfo.ExchangeInfo.Code + "_" + MainControl.m_classTypeInfo.Code, string.Format("{0}", MainControl.viewModel.DSpeedTypeIndex), strUserSetting);
                }

                MainControl.ResetColumnWidth();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the SetPRIADJ text for a symbol. Util.GetSingleInstrumentInfo is asked only when
        /// the symbol is not yet cached. The answer is stored in MainControl's static
        /// dict_SetPRIADJ, which every control instance shares. Later calls for that symbol return
        /// the cached text without asking again.
        /// </summary>
        private string GetSetPRIADJ(string symbol)
        {
            string priadj = "";
            if (Views.MainControl.dict_SetPRIADJ.TryGetValue(symbol, out priadj))
            {
                return priadj;
            }
            priadj = Util.GetSingleInstrumentInfo("SetPRIADJ", symbol);
            Views.MainControl.dict_SetPRIADJ[symbol] = priadj;
            return priadj;
        }

        private void GammaType_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel only closes the Gamma selector. It neither recomputes anything nor
                // restores an earlier index.
                GammaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void VannaType_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes only the Vanna selector and leaves its values and saved index as they
                // are.
                VannaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void Button_GammaTypeBorder_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                // The close button does the same as GammaType_CancelButton_Click.
                GammaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void Button_VannaTypeBorder_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                // The close button does the same as VannaType_CancelButton_Click.
                VannaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void comboBox_gammaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each selection change applies the unit at once by calling the OK handler with null
            // arguments, which the handler never reads.
            GammaType_OKButton_Click(null, null);
        }
        private void comboBox_VannaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A Vanna unit is applied as soon as it is picked, with no OK click needed.
            VannaType_OKButton_Click(null, null);
        }

        /// <summary>
        /// Instance field initializers run before the constructor body, so this path is set before
        /// any handler runs. It names the same UserSetting.ini file as m_strFile.
        /// </summary>
        string strUserSetting = Prop.AppRootPath + @"UserSetting.ini";
        private void btn_tabSetting_Click(object sender, RoutedEventArgs e)
        {
            // A window that is still loaded is reused, and its parent is pointed back at this
            // control. A closed one is replaced with a new window built with this control.
            if (win == null || win.IsLoaded == false)
            {
                win = new OptionQuoteSheets.Views.ColumnSettingWindow(this);
            }
            else
            {
                win.parent = this;
            }
            Window win2 = Window.GetWindow(this);
            win.Owner = win2;
            // ShowDialog is modal and blocks this handler until the column-setting window closes.
            win.ShowDialog();
        }

        /// <summary>
        /// Public entry that applies ColumnSettingWindow.colDatas to the tabs. A tab whose header
        /// matches an entry's Name is shown when Check is true and collapsed otherwise. Tabs with
        /// no matching entry keep their current visibility. The break means only the first matching
        /// entry counts.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var item in tabControl.Items)
                {
                    TabItem tabItem = item as TabItem;
                    if (tabItem != null && tabItem.Header != null)
                    {
                        foreach (var datum in OptionQuoteSheets.Views.ColumnSettingWindow.colDatas)
                        {
                            // A StackPanel header is matched by the text of its first child, which
                            // must be a TextBlock. Any other header is matched by its string form
                            // or by its Tag.
                            var sp = tabItem.Header as StackPanel;
                            if (sp != null)
                            {
                                var tb = sp.Children[0] as TextBlock;
                                if (tb != null && tb.Text == datum.Name)
                                {
                                    tabItem.Visibility = datum.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                            else if (tabItem.Header.ToString() == datum.Name || tabItem.Tag.ToString() == datum.Name)
                            {
                                tabItem.Visibility = datum.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                // If the selected tab has just been hidden, selection moves to the next visible
                // tab after it and wraps to the start. With five tabs, tab 2 selected and tabs 2
                // and 3 hidden, tab 4 is chosen. If tab 4 is hidden too, the first visible of tabs
                // 0 and 1 is chosen. When nothing is visible the hidden tab stays selected.
                TabItem selectedItem = tabControl.SelectedItem as TabItem;
                if (selectedItem.Visibility == Visibility.Collapsed)
                {
                    int index = tabControl.Items.IndexOf(selectedItem);
                    int indexNext = -1;
                    for (int i = index + 1; i < tabControl.Items.Count; i++)
                    {
                        TabItem tempItem = tabControl.Items[i] as TabItem;
                        if (tempItem.Visibility == Visibility.Visible)
                        {
                            indexNext = i;
                            // Setting SelectedItem raises SelectionChanged. While the handler is
                            // attached, a tab that has no content yet is loaded through
                            // tabControl_SelectionChanged.
                            tabControl.SelectedItem = tempItem;
                            break;
                        }
                    }
                    if (indexNext < 0)
                    {
                        for (int i = 0; i < index; i++)
                        {
                            TabItem tempItem = tabControl.Items[i] as TabItem;
                            if (tempItem.Visibility == Visibility.Visible)
                            {
                                tabControl.SelectedItem = tempItem;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same file path as strUserSetting. Like that field, it is set by an initializer before
        /// the constructor calls RestoreColumnSetting.
        /// </summary>
        string m_strFile = Prop.AppRootPath + @"UserSetting.ini";
        /// <summary>
        /// 還原欄位設定
        /// </summary>
        private void RestoreColumnSetting()
        {
            // Reads saved tab visibility from key OptionQuoteSheets_UserColumnSetting2 in section
            // OptionQuoteSheets, and only when the file exists. The text is comma-separated
            // Tag:value pairs, and any value other than exactly "True" hides the tab.
            // "A:True,B:False" shows the tab tagged A and collapses the one tagged B. Tags with no
            // matching tab are ignored.
            try
            {
                string jsonStr = "";
                if (System.IO.File.Exists(m_strFile))
                {
                    jsonStr = Util.ReadString("OptionQuoteSheets", "OptionQuoteSheets_UserColumnSetting2", "", m_strFile);                    
                }
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    string[] jsonStrArray = jsonStr.Split(',');
                    string[] checkKeyValue = null;
                    foreach (var jsonStrOne in jsonStrArray)
                    {
                        // An entry without a colon throws on checkKeyValue[1]. The outer catch
                        // logs it, earlier entries stay applied, and the deferred first-tab
                        // selection below is never queued.
                        checkKeyValue = jsonStrOne.Split(':');
                        var tabKey = checkKeyValue[0];
                        var tabValue = checkKeyValue[1] == "True" ? true : false;
                        foreach (TabItem tabItem in tabControl.Items)
                        {
                            // Matching is by Tag only, so each TabItem in the list needs a Tag for
                            // this comparison.
                            if (tabItem.Tag.ToString() == tabKey)
                            {
                                tabItem.Visibility = tabValue ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                //讓下加碼停在第一個出現的開放頁籤上，並且自動重抓合約與計算greek
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    // Runs after the constructor has returned and selects the first visible tab.
                    // The handler is then called directly with nulls because WPF raises no
                    // SelectionChanged when that tab is already selected, and the tab would
                    // otherwise stay unloaded.
                    try
                    {
                        foreach (TabItem tabItem in tabControl.Items)
                        {
                            if (tabItem.Visibility == Visibility.Visible)
                            {
                                tabControl.SelectedItem = tabItem;
                                tabControl_SelectionChanged(null, null);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    return;
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_DGammaTypeBorder_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes only the $Gamma selector, without recomputing or restoring anything.
                DGammaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void comboBox_dGammaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A $Gamma unit is applied as soon as it is picked, through the OK handler called with
            // nulls.
            DGammaType_OKButton_Click(null, null);
        }

        private void Button_DVannaTypeBorder_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes only the $Vanna selector. Values already written stay as they are.
                DVannaTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void comboBox_dVannaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A $Vanna unit is applied as soon as it is picked.
            DVannaType_OKButton_Click(null, null);
        }
        private void Button_DSpeedTypeBorder_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes only the $Speed selector.
                DSpeedTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void comboBox_dSpeedType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A $Speed unit is applied as soon as it is picked.
            DSpeedType_OKButton_Click(null, null);
        }





        private void TabItem_DGamma_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The three dollar-Greek selectors are mutually exclusive: double-clicking $Gamma
                // shows its border and hides the $Vanna and $Speed borders.
                DGammaTypeBorder.Visibility = Visibility.Visible;
                DVannaTypeBorder.Visibility = Visibility.Collapsed;
                DSpeedTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void TabItem_DVanna_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Shows the $Vanna selector and hides the other two dollar selectors.
                DGammaTypeBorder.Visibility = Visibility.Collapsed;
                DVannaTypeBorder.Visibility = Visibility.Visible;
                DSpeedTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TabItem_DVomma_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // $Vomma has no selector in this control, so double-clicking its tab closes all
                // three dollar selectors.
                DGammaTypeBorder.Visibility = Visibility.Collapsed;
                DVannaTypeBorder.Visibility = Visibility.Collapsed;
                DSpeedTypeBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TabItem_DSpeed_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Shows the $Speed selector and hides the $Gamma and $Vanna selectors.
                DGammaTypeBorder.Visibility = Visibility.Collapsed;
                DVannaTypeBorder.Visibility = Visibility.Collapsed;
                DSpeedTypeBorder.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This is the shared handler for header TextBlocks. The sender's Tag chooses the
                // selector to open, with the same visibility rules as the double-click handlers. A
                // Tag outside the seven listed changes nothing. A sender that is not a TextBlock,
                // or has no Tag, throws and is logged.
                switch (((TextBlock)sender).Tag.ToString())
                {
                    case "Gamma":
                        GammaTypeBorder.Visibility = Visibility.Visible;
                        VannaTypeBorder.Visibility = Visibility.Collapsed;
                        break;
                    case "Vanna":
                        GammaTypeBorder.Visibility = Visibility.Collapsed;
                        VannaTypeBorder.Visibility = Visibility.Visible;
                        break;
                    case "Vomma":
                        GammaTypeBorder.Visibility = Visibility.Collapsed;
                        VannaTypeBorder.Visibility = Visibility.Collapsed;
                        break;

                    case "$Gamma":
                        DGammaTypeBorder.Visibility = Visibility.Visible;
                        DVannaTypeBorder.Visibility = Visibility.Collapsed;
                        DSpeedTypeBorder.Visibility = Visibility.Collapsed;
                        break;
                    case "$Vanna":
                        DGammaTypeBorder.Visibility = Visibility.Collapsed;
                        DVannaTypeBorder.Visibility = Visibility.Visible;
                        DSpeedTypeBorder.Visibility = Visibility.Collapsed;
                        break;
                    case "$Vomma":
                        DGammaTypeBorder.Visibility = Visibility.Collapsed;
                        DVannaTypeBorder.Visibility = Visibility.Collapsed;
                        DSpeedTypeBorder.Visibility = Visibility.Collapsed;
                        break;
                    case "$Speed":
                        DGammaTypeBorder.Visibility = Visibility.Collapsed;
                        DVannaTypeBorder.Visibility = Visibility.Collapsed;
                        DSpeedTypeBorder.Visibility = Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        public static bool bTest = false;
    }
}
