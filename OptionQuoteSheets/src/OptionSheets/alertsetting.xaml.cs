/*
 * Edits per-month call and put alert thresholds (IV up and down, volume, break-price ticks and
 * percent) in a grid and pushes them into dictionaries held by the owning MainControl. On first
 * load, ResetData reads the default values from UserSetting.ini into the top spinners and builds
 * one call row and one put row per month, filling each row from those dictionaries. Row edits,
 * check boxes and the set-all button all go through ChangeSetting. ChangeSetting rebuilds the
 * dictionaries from checked rows only, then saves, resets alerts and broadcasts an update on a new
 * thread. Each default spinner writes its value back to the ini file when it changes, and a
 * separate check box toggles bid/ask volume display.
 */
using I4Framework;
using OptionSheets.Views;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OptionSheets
{
    /// <summary>
    /// AlertSetting.xaml 的互動邏輯
    /// </summary>
    public partial class AlertSetting : UserControl
    {
        /// <summary>
        /// Shared owner whose alert dictionaries this control both reads (ResetData) and rewrites
        /// (ChangeSetting); also used for the month list, class info and the bid/ask display.
        /// </summary>
        private Views.MainControl MainControl { get; set; }

        /// <summary>
        /// Holds two rows per month, call first and then put, in the order of
        /// MainControl.list_month; it is the grid's ItemsSource, so rows added or cleared here show
        /// up directly in the grid.
        /// </summary>
        public ObservableCollection<AlertData> AlertDatas { get; } = new ObservableCollection<AlertData>();

        public AlertSetting(Views.MainControl mainControl)
        {
            MainControl = mainControl;

            InitializeComponent();

            dataGrid.ItemsSource = AlertDatas;

            // Both the text block and column 5 use resource key k16, while column 6 uses k18,
            // whose default text adds a percent sign.
            text_breakPriceTick.Text = Func.GetResource("OptionSheets.AlertSettingWindow.k16", "熔断预警跳数").ToString();
            text_breakPricePercent.Text = Func.GetResource("OptionSheets.AlertSettingWindow.k17", "熔断预警幅度").ToString();

            // Column indices 5 and 6 are the break-price tick and percent columns;
            // UserControl_Loaded hides these same indices, so reordering the XAML columns means
            // updating both places.
            dataGrid.Columns[5].Header = Func.GetResource("OptionSheets.AlertSettingWindow.k16", "熔断预警跳数").ToString();
            dataGrid.Columns[6].Header = Func.GetResource("OptionSheets.AlertSettingWindow.k18", "熔断预警幅度(%)").ToString();
        }

        public void ResetData()
        {
            try
            {
                // Detaches the write-back handlers first, because assigning the spinner values
                // below would otherwise raise ValueChanged and rewrite the ini file with the
                // values just read; they are reattached at the end of the try block.
                decUpDown_ivUp.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_ivUp_ValueChanged);
                decUpDown_ivDown.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_ivDown_ValueChanged);
                intUpDown_volume.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_volume_ValueChanged);
                intUpDown_breakPriceTick.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_breakPriceTick_ValueChanged);
                intUpDown_breakPricePercent.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_breakPricePercent_ValueChanged);

                AlertDatas.Clear();

                // Fallback defaults are "2" for IV max and min, "100" for volume and "0" for both
                // break-price settings; these apply when the key is absent from UserSetting.ini.
                string strMax = TCoreAPI.Util.ReadString("OptionQuoteSheets", "AlertIVMax", "2", userSettingFile, "utf-8", 1024);
                string strMin = TCoreAPI.Util.ReadString("OptionQuoteSheets", "AlertIVMin", "2", userSettingFile, "utf-8", 1024);
                string intVolume = TCoreAPI.Util.ReadString("OptionQuoteSheets", "AlertVolume", "100", userSettingFile, "utf-8", 1024);
                string breakPriceTick = TCoreAPI.Util.ReadString("OptionQuoteSheets", "BreakPriceTick", "0", userSettingFile, "utf-8", 1024);
                string breakPricePercent = TCoreAPI.Util.ReadString("OptionQuoteSheets", "BreakPricePercent", "0", userSettingFile, "utf-8", 1024);

                decimal numMax = default(decimal);
                decimal numMin = default(decimal);
                int numVolume = 0;
                int num_breakPriceTick = 0;
                int num_breakPricePercent = 0;

                // A value that fails to parse leaves its variable at 0, so a corrupt entry shows
                // as 0 in the spinner rather than throwing.
                decimal.TryParse(strMax, out numMax);
                decimal.TryParse(strMin, out numMin);
                int.TryParse(intVolume, out numVolume);
                int.TryParse(breakPriceTick, out num_breakPriceTick);
                int.TryParse(breakPricePercent, out num_breakPricePercent);

                decUpDown_ivUp.Value = numMax;
                decUpDown_ivDown.Value = numMin;
                intUpDown_volume.Value = numVolume;
                intUpDown_breakPriceTick.Value = num_breakPriceTick;
                intUpDown_breakPricePercent.Value = num_breakPricePercent;


                // Keys are the month plus ".C" or ".P"; for a month "M" the call row looks up
                // "M.C" and the put row "M.P". A row is marked checked only when its key exists in
                // dict_alert_iv_up, which ChangeSetting fills for checked rows only.
                foreach (string month in MainControl.list_month)
                {
                    AlertData data_call = new AlertData(month, "C");
                    AlertData data_put = new AlertData(month, "P");

                    if (MainControl.dict_alert_iv_up.ContainsKey(month + ".C"))
                    {
                        data_call.IsChecked = true;
                        data_call.IVUp = MainControl.dict_alert_iv_up[month + ".C"];
                    }
                    if (MainControl.dict_alert_iv_up.ContainsKey(month + ".P"))
                    {
                        data_put.IsChecked = true;
                        data_put.IVUp = MainControl.dict_alert_iv_up[month + ".P"];
                    }
                    // The IV-down, volume and break-price lookups do not touch IsChecked; a row
                    // missing from a dictionary keeps whatever AlertData's constructor gave it.
                    if (MainControl.dict_alert_iv_down.ContainsKey(month + ".C"))
                    {
                        data_call.IVDown = MainControl.dict_alert_iv_down[month + ".C"];
                    }
                    if (MainControl.dict_alert_iv_down.ContainsKey(month + ".P"))
                    {
                        data_put.IVDown = MainControl.dict_alert_iv_down[month + ".P"];
                    }
                    if (MainControl.dict_alert_volume.ContainsKey(month + ".C"))
                    {
                        data_call.Volume = MainControl.dict_alert_volume[month + ".C"];
                    }
                    if (MainControl.dict_alert_volume.ContainsKey(month + ".P"))
                    {
                        data_put.Volume = MainControl.dict_alert_volume[month + ".P"];
                    }

                    if (MainControl.dict_alert_break_price_tick.ContainsKey(month + ".C"))
                    {
                        data_call.BreakPriceTick = MainControl.dict_alert_break_price_tick[month + ".C"];
                    }
                    if (MainControl.dict_alert_break_price_tick.ContainsKey(month + ".P"))
                    {
                        data_put.BreakPriceTick = MainControl.dict_alert_break_price_tick[month + ".P"];
                    }
                    if (MainControl.dict_alert_break_price_percent.ContainsKey(month + ".C"))
                    {
                        data_call.BreakPricePercent = MainControl.dict_alert_break_price_percent[month + ".C"];
                    }
                    if (MainControl.dict_alert_break_price_percent.ContainsKey(month + ".P"))
                    {
                        data_put.BreakPricePercent = MainControl.dict_alert_break_price_percent[month + ".P"];
                    }

                    AlertDatas.Add(data_call);
                    AlertDatas.Add(data_put);
                }

                // Syncs the select-all box to the rebuilt rows before the handlers are reattached.
                UpdateSelectAllStatus();

                decUpDown_ivUp.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_ivUp_ValueChanged);
                decUpDown_ivDown.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_ivDown_ValueChanged);
                intUpDown_volume.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_volume_ValueChanged);
                intUpDown_breakPriceTick.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_breakPriceTick_ValueChanged);
                intUpDown_breakPricePercent.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.intUpDown_breakPricePercent_ValueChanged);
            }
            catch (Exception ex)
            {
                // Any failure here is logged and the method exits, so the handlers detached above
                // stay detached.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void IntegerUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks the typed text whenever Common.IsTextAllowed_PosInt rejects it.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void IntegerUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasted text does not pass through the PreviewTextInput filter, so clipboard commands
            // are cancelled outright to keep non-numeric text out.
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void decimalUpDown_ivUP_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the five default spinner values into every row, whether checked or not, persists
        /// them, and then calls ChangeSetting so checked rows take effect.
        /// </summary>
        private void btn_setAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If any spinner is empty, Value.Value throws InvalidOperationException; the catch
                // then only traces it, so no row or file is changed.
                decimal ivUp = decUpDown_ivUp.Value.Value;
                decimal ivDown = decUpDown_ivDown.Value.Value;
                int volume = intUpDown_volume.Value.Value;
                int breakPriceTick = intUpDown_breakPriceTick.Value.Value;
                // The percent spinner is an integer control, but AlertData.BreakPricePercent is
                // assigned as a decimal, so the value is cast.
                decimal breakPricePercent = (decimal)intUpDown_breakPricePercent.Value.Value;

                foreach (AlertData data in AlertDatas)
                {
                    data.IVUp = ivUp;
                    data.IVDown = -ivDown;
                    data.Volume = volume;
                    data.BreakPriceTick = breakPriceTick;
                    data.BreakPricePercent = breakPricePercent;
                }

                var decIVUp = decUpDown_ivUp.Value.Value;
                var decIVDown = decUpDown_ivDown.Value.Value;
                var intVolume = intUpDown_volume.Value.Value;
                var intBreakPriceTick = intUpDown_breakPriceTick.Value.Value;
                var intBreakPricePercent = intUpDown_breakPricePercent.Value.Value;


                TCoreAPI.Util.WriteString("OptionQuoteSheets", "AlertIVMax", decIVUp.ToString(), userSettingFile, "utf-8");
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "AlertIVMin", decIVDown.ToString(), userSettingFile, "utf-8");
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "AlertVolume", intVolume.ToString(), userSettingFile, "utf-8");
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "BreakPriceTick", intBreakPriceTick.ToString(), userSettingFile, "utf-8");
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "BreakPricePercent", intBreakPricePercent.ToString(), userSettingFile, "utf-8");


                // Runs after the ini writes; at this point every row holds the same thresholds,
                // but only checked rows reach MainControl.
                ChangeSetting();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks Enter as handled so the key press does not bubble further up from the spinner.
        /// </summary>
        private void intUpDown_ivUp_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        private void intUpDown_ivDown_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        private void intUpDown_volume_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets every row to the select-all state, then re-applies, so clearing it empties all five
        /// MainControl dictionaries.
        /// </summary>
        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (AlertData data in AlertDatas)
                {
                    data.IsChecked = checkBox_selectAll.IsChecked.Value;
                }

                ChangeSetting();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }

        /// <summary>
        /// After a single row is toggled, refreshes the select-all box and re-applies the
        /// dictionaries.
        /// </summary>
        private void checkBox_isChecked_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectAllStatus();

            ChangeSetting();
        }

        /// <summary>
        /// Select-all is checked only when no row is unchecked; with no rows the loop never runs,
        /// so it ends up checked.
        /// </summary>
        private void UpdateSelectAllStatus()
        {
            try
            {
                bool isAll = true;

                foreach (AlertData data in AlertDatas)
                {
                    if (data.IsChecked == false)
                    {
                        isAll = false;
                        break;
                    }
                }

                checkBox_selectAll.IsChecked = isAll;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds rather than patches: all five dictionaries are cleared and only checked rows
        /// are written back. So unchecking a row removes its key everywhere, and ResetData later
        /// shows that row unchecked.
        /// </summary>
        private void ChangeSetting()
        {
            try
            {
                // The dictionaries are filled on the calling thread before the worker thread
                // starts, so the save and resets below see the complete set.
                if (MainControl != null)
                {
                    MainControl.dict_alert_iv_up.Clear();
                    MainControl.dict_alert_iv_down.Clear();
                    MainControl.dict_alert_volume.Clear();
                    MainControl.dict_alert_break_price_tick.Clear();
                    MainControl.dict_alert_break_price_percent.Clear();

                    foreach (AlertData data in AlertDatas)
                    {
                        if (data.IsChecked)
                        {
                            MainControl.dict_alert_iv_up[data.Month + "." + data.CP] = data.IVUp;
                            MainControl.dict_alert_iv_down[data.Month + "." + data.CP] = data.IVDown;
                            MainControl.dict_alert_volume[data.Month + "." + data.CP] = data.Volume;
                            MainControl.dict_alert_break_price_tick[data.Month + "." + data.CP] = data.BreakPriceTick;
                            MainControl.dict_alert_break_price_percent[data.Month + "." + data.CP] = data.BreakPricePercent;
                        }
                    }

                    // A new thread runs per call, so the save, the three alert resets and the
                    // broadcast stay off the calling thread; failures there are logged, not
                    // rethrown.
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            MainControl.SaveAlertSetting();

                            MainControl.ResetIVAlert("");
                            MainControl.ResetVolumeAlert("");
                            MainControl.ResetBreakPriceAlert("");

                            if (MainControl.m_classTypeInfo != null)
                            {
                                // Message payload is "exchangeCode,classCode", telling other
                                // components which class's alert setting changed; it is skipped
                                // while no class info is loaded.
                                Func.SendMessage(MainControl, Define.MessageType.OptionQuoteSheets, MainControl.m_classTypeInfo.ExchangeInfo.Code + "," + MainControl.m_classTypeInfo.Code, "OptionQuoteSheets_UpdateAlertSetting");
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })).Start();

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Makes ResetData and the exchange-based column hiding run only on the first Loaded event,
        /// even if the control is loaded again.
        /// </summary>
        bool firstLoaded = true;

        /// <summary>
        /// Plain string concatenation, so Prop.AppRootPath must already end with a path separator.
        /// </summary>
        string userSettingFile = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Write-back handler for the IV-max spinner; it only persists the default to the ini file
        /// and does not touch rows or MainControl.
        /// </summary>
        private void intUpDown_ivUp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var intIVUp = decUpDown_ivUp.Value.Value;

                TCoreAPI.Util.WriteString("OptionQuoteSheets", "AlertIVMax", intIVUp.ToString(), userSettingFile, "utf-8");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_ivDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // An empty spinner makes Value.Value throw; the exception is traced and nothing is
                // written.
                var intIVDown = decUpDown_ivDown.Value.Value;
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "AlertIVMin", intIVDown.ToString(), userSettingFile, "utf-8");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var intVolume = intUpDown_volume.Value.Value;
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "AlertVolume", intVolume.ToString(), userSettingFile, "utf-8");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Row-level change handler: a null new value (a cleared field) is ignored, and any other
        /// value re-applies all checked rows to MainControl.
        /// </summary>
        private void decimalUpDown_ivUP_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            ChangeSetting();
        }

        private void decimalUpDown_ivDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            ChangeSetting();
        }

        private void intUpDown_volume_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            ChangeSetting();
        }

        /// <summary>
        /// The bid/ask check box is synced from MainControl on every load, while data loading
        /// happens only once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the value 1 means shown; any other value unchecks the box.
                if (MainControl.ShowBidAskVolume == 1)
                {
                    checkBox_showBidAsk.IsChecked = true;
                }
                else
                {
                    checkBox_showBidAsk.IsChecked = false;
                }

                if (firstLoaded)
                {
                    firstLoaded = false;

                    ResetData();

                    // Break-price settings apply only to SSE and SZSE classes. For other exchanges
                    // the text block and columns 5 and 6 are hidden, and columns 1 to 4 are
                    // re-spread with star widths (column 1 at 1.2 shares, the rest at 1) to fill
                    // the freed space.
                    if(MainControl.m_classTypeInfo.ExchangeInfo.Code != "SSE" && MainControl.m_classTypeInfo.ExchangeInfo.Code != "SZSE")
                    {
                        text_breakPriceTick.Visibility = Visibility.Hidden;
                        dataGrid.Columns[5].Visibility = Visibility.Hidden;
                        dataGrid.Columns[6].Visibility = Visibility.Hidden;

                        dataGrid.Columns[1].Width = new DataGridLength(1.2, DataGridLengthUnitType.Star);
                        dataGrid.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        dataGrid.Columns[3].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        dataGrid.Columns[4].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void intUpDown_breakPriceTick_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Persists the default break-price tick spinner to the ini file; it is detached and
        /// reattached by ResetData like the other write-back handlers.
        /// </summary>
        private void intUpDown_breakPriceTick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var intBreakPriceTick = intUpDown_breakPriceTick.Value.Value;
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "BreakPriceTick", intBreakPriceTick.ToString(), userSettingFile, "utf-8");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_breakPricePercent_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Persists the integer percent spinner as BreakPricePercent, the same key ResetData reads
        /// back with int.TryParse.
        /// </summary>
        private void intUpDown_breakPricePercent_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var intBreakPricePercent = intUpDown_breakPricePercent.Value.Value;
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "BreakPricePercent", intBreakPricePercent.ToString(), userSettingFile, "utf-8");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_showBidAsk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The initial -1 is always replaced, with 1 for checked and 0 for unchecked,
                // matching how UserControl_Loaded reads ShowBidAskVolume.
                int showBidAsk = -1;
                if (checkBox_showBidAsk.IsChecked.Value)
                {
                    showBidAsk = 1;
                }
                else
                {
                    showBidAsk = 0;
                }

                if (MainControl != null)
                {
                    // Updates the display through uc2 and then notifies other components with the
                    // same "exchangeCode,classCode" payload as ChangeSetting, under a separate
                    // message name.
                    MainControl.uc2.ShowBidAskVolume(showBidAsk);

                    if (MainControl.m_classTypeInfo != null)
                    {
                        Func.SendMessage(MainControl, Define.MessageType.OptionQuoteSheets, MainControl.m_classTypeInfo.ExchangeInfo.Code + "," + MainControl.m_classTypeInfo.Code, "OptionQuoteSheets_UpdateShowBidAskVolume");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same clipboard block as the other spinners, attached to the break-price tick input.
        /// </summary>
        private void decimalUpDown_breakPriceTick_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
               e.Command == ApplicationCommands.Cut ||
               e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ignores a cleared value and otherwise pushes all checked rows to MainControl through
        /// ChangeSetting.
        /// </summary>
        private void decimalUpDown_breakPriceTick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            ChangeSetting();
        }

        private void decimalUpDown_breakPricePercent_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ignores a cleared value and otherwise re-applies checked rows, the same as the other
        /// row-level handlers.
        /// </summary>
        private void decimalUpDown_breakPricePercent_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            ChangeSetting();
        }
    }
}
