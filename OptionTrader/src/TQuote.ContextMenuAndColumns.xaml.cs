/*
 * Builds the right-click menu of the option quote board, carries out its commands, and saves and
 * restores how the call and put grids show their columns. Every menu item carries a string Tag and
 * shares one Click handler, item_Click, which switches on that Tag and mostly acts on the row held
 * in temp_option_data. Column layout is written to user_setting_file as comma-separated lists
 * indexed by column position, and RestoreColumnSetting reads the same keys back, falling back to a
 * Default section. ChangeStrikePriceSort enqueues a save request and starts or resumes a worker,
 * and doSaveColumnSetting drains that queue before writing once. Each method logs its own
 * exceptions through Func.SystemLogger instead of rethrowing.
 */
using GreeksCalculators;
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;

namespace OptionTrader {
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl {

        /// <summary>
        /// Builds a fresh menu on each call. Items are told apart only by their Tag string, which
        /// item_Click switches on, so a new item needs a matching case there. If any step throws,
        /// the exception is logged and the menu is returned with only the items added before the
        /// failure.
        /// </summary>
        private System.Windows.Controls.ContextMenu CreateContextMenu()
        {
            System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu();
            try
            {
                MenuItem rfqItem = new MenuItem();
                rfqItem.Header = Func.GetResource("OptionTrader.k0509", "RFQ"); // "RFQ";               
                rfqItem.Tag = "RFQ";
                rfqItem.FontSize = 14f;
                var img2 = new Image();
                // Only the exact theme name Dark picks the white icon; any other value, including
                // an unset one, uses the standard icon.
                if (Common.strAppExtendedResources == "Dark")
                {
                    img2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/price_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
                else
                {
                    img2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/price.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
                img2.Height = 16;
                img2.Width = 16;
                rfqItem.Icon = img2;
                rfqItem.Click += item_Click;
                menu.Items.Add(rfqItem);

                // With a default of 1, the RFQ item shows unless the setting is exactly 0. The
                // item is always added and only its visibility changes.
                if (Func.GetAppGlobalPermanentData("EnableRTQ", "1", false) == "0")
                {
                    rfqItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    rfqItem.Visibility = Visibility.Visible;
                }

                MenuItem greeksCalcItem = new MenuItem();
                greeksCalcItem.Header = Func.GetResource("GreeksCalculator.Title.k00", "期權計算器") + ""; //"GreeksCalculator";
              
                greeksCalcItem.Tag = "GreeksCalc";
                greeksCalcItem.FontSize = 14f;
                
                greeksCalcItem.Click += item_Click;

                // The calculator item is still added when GreeksList is null or empty, just
                // collapsed, so the number of menu items does not depend on it.
                if (string.IsNullOrEmpty(GreeksList))
                {
                    greeksCalcItem.Visibility = Visibility.Collapsed;
                }
                menu.Items.Add(greeksCalcItem);
                
                // The tech chart item (tag 4) is left out entirely when Common.IsM2 is set, while
                // the chart item after it is added in both cases.
                if (!Common.IsM2)
                {

                    //技術指標
                    MenuItem item_tech = new MenuItem();
                    item_tech.Header = Func.GetResource("OptionTrader.k0503", "Tech Chart"); // "TechWindow";               
                    item_tech.Tag = "4";
                    item_tech.FontSize = 14f;
                    Image img_tech = new Image();
                    img_tech.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/A00007.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    img_tech.Height = 16d;
                    img_tech.Width = 16d;
                    item_tech.Icon = img_tech;
                    item_tech.Click += item_Click;
                    menu.Items.Add(item_tech);
                }



                MenuItem item_chart = new MenuItem();
                item_chart.Header = Func.GetResource("OptionTrader.k0504", "Chart"); // "K线图";               
                item_chart.Tag = "5";
                item_chart.FontSize = 14f;
                Image img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/chart.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img.Height = 16d;
                img.Width = 16d;
                item_chart.Icon = img;
                item_chart.Click += item_Click;
                menu.Items.Add(item_chart);

                // Same IsM2 gate as the tech chart item; the Flash tag is handled in item_Click
                // even when a selected row is missing.
                if (!Common.IsM2)
                {
                    MenuItem item_orderBox = new MenuItem();
                    item_orderBox.Header = Func.GetResource("OptionTrader.k0508", "Flash"); // "Flash";               
                    item_orderBox.Tag = "Flash";
                    item_orderBox.FontSize = 14f;
                    Image img_Flash = new Image();
                    img_Flash.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    img_Flash.Height = 16d;
                    img_Flash.Width = 16d;
                    item_orderBox.Icon = img_Flash;
                    item_orderBox.Click += item_Click;
                    menu.Items.Add(item_orderBox);
                }

                // Unlike EnableRTQ, this setting defaults to empty and the item is created only
                // when it equals 1, so a missing setting leaves it out of the menu.
                if (Func.GetAppGlobalPermanentData("EnableZJOptionReport", "", false) == "1")
                {
                    MenuItem zjOptionReportItem = new MenuItem();
                    zjOptionReportItem.Header = Func.GetResource("OptionTrader.k0510", "ZJ Option Report");
                    zjOptionReportItem.Tag = "ZJOptionReport";
                    zjOptionReportItem.FontSize = 14f;
                    Image img11 = new Image();
                    img11.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/A00137.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    img11.Height = 16d;
                    img11.Width = 16d;
                    zjOptionReportItem.Icon = img11;
                    zjOptionReportItem.Click += item_Click;
                    menu.Items.Add(zjOptionReportItem);
                }

                // Separators split the menu into symbol actions, view actions and the checkable
                // price-adjustment toggle at the end.
                menu.Items.Add(new Separator());

                MenuItem item1_1 = new MenuItem();
                item1_1.Header = Func.GetResource("OptionTrader.k0501", "Go ATM"); // "back to ATM";               
                item1_1.Tag = "2";
                item1_1.FontSize = 14f;
                var img12 = new Image();
                img12.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/backtocenter.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img12.Height = 16;
                img12.Width = 16;
                item1_1.Icon = img12;
                item1_1.Click += item_Click;
                menu.Items.Add(item1_1);

                MenuItem item2_2 = new MenuItem();
                item2_2.Header = Func.GetResource("OptionTrader.k0500", "Column Setting"); // "Column Setting";               
                item2_2.Tag = "1";
                item2_2.FontSize = 14f;
                Image img2_2 = new Image();
                img2_2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/table.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img2_2.Height = 16d;
                img2_2.Width = 16d;
                item2_2.Icon = img2_2;
                item2_2.Click += item_Click;
                menu.Items.Add(item2_2);
              
                menu.Items.Add(new Separator());

                // WPF flips IsChecked on a checkable item before raising Click, so item_Click
                // reads the new state. The initial tick mirrors Common.ShowSetPRIADJ, where only 1
                // counts as on.
                MenuItem item3_2 = new MenuItem();
                item3_2.IsCheckable = true;
                if (Common.ShowSetPRIADJ == "1")
                {
                    item3_2.IsChecked = true;
                }
                else
                {
                    item3_2.IsChecked = false;
                }
                item3_2.Header = Func.GetResource("OptionTrader.k0511", "Show SetPriADJ");
                item3_2.Tag = "SetPriADJ";
                item3_2.FontSize = 14f;
                item3_2.Click += item_Click;
                menu.Items.Add(item3_2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return menu;
        }

        /// <summary>
        /// Scrolls the price grid so that the row nearest the reference price sits in the centre of
        /// the view. The work is queued at ApplicationIdle priority, so it runs after pending
        /// higher-priority dispatcher work such as layout, and the method returns before any
        /// scrolling happens.
        /// </summary>
        private void JumpToATM()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate ()
            {
                try
                {
                   
                    decimal target = 0;

                    // ATMPriceType 0 uses only the underlying price, with no fallback. Any other
                    // type tries target_price first and falls back to target_price_future. A zero
                    // price counts as missing, so target stays 0 when nothing is set.
                    if (Common.ATMPriceType == 0)
                    {
                        if (Common.target_price_underlying != 0)
                        {
                            target = Common.target_price_underlying;
                        }
                    }
                    else if (Common.target_price != 0)
                    {
                        target = Common.target_price;
                    }
                    else if (Common.target_price_future != 0)
                    {
                        target = Common.target_price_future;
                    }

                    if (target != 0)
                    {
                        // Walks adjacent pairs of list_price, which the comparisons expect in
                        // ascending order. An exact match centres that row; otherwise the lower
                        // price of the pair that brackets the target is centred. Example: prices
                        // 100, 105, 110 and target 107 give cur 105 and next 110, so row 105 is
                        // centred. A target equal to the last price, or outside the range, matches
                        // no pair and nothing scrolls.
                        for (int i = 0; i < Common.list_price.Count - 1; i++)
                        {
                            decimal cur = Common.list_price[i];
                            decimal next = Common.list_price[i + 1];

                            if (cur == target)
                            {
                                // The lookup expects every price in list_price to have an entry in
                                // dict_priceDatas; a missing key throws and is logged by the catch
                                // below.
                                PriceData d = Common.dict_priceDatas[cur];
                                ItemsControlExtensions.ScrollToCenterOfView(dataGrid_Price, d);
                                break;
                            }
                            else if (cur < target && next > target)
                            {
                                PriceData d = Common.dict_priceDatas[cur];
                                Common.isScrollIntoView = true; //不要作動dataGrid_Price_ScrollChanged事件
                                ItemsControlExtensions.ScrollToCenterOfView(dataGrid_Price, d);
                                break;
                            }
                        }
                    }
                    else
                    {

                        // With no reference price, the middle entry at index Count / 2 is centred
                        // instead: five prices give index 2, and four prices also give index 2. An
                        // empty list throws here and is logged.
                        PriceData p = null;
                        decimal c = Common.list_price[Common.list_price.Count / 2];

                        p = Common.dict_priceDatas[c];

                        ItemsControlExtensions.ScrollToCenterOfView(self.dataGrid_Price, p);
                        ItemsControlExtensions.ScrollToCenterOfView(self.dataGrid_Price, p);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));


        }


        /// <summary>
        /// Refreshes by calling the option selector's month-change handler directly with a null
        /// sender and null arguments, so that handler must accept nulls. When Common.SetPRIADJ is
        /// empty it returns first and no refresh happens, whichever way the toggle was set.
        /// </summary>
        private void ShowSetPriADJ()
        {
            try
            {
                if (Common.SetPRIADJ.Count == 0)
                {
                    return;
                }

                OptionSelector.self.combobox_month_SelectionChanged(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared Click handler for the context-menu items. The action is chosen by the item's Tag;
        /// an unknown tag, a null Tag or a sender that is not a MenuItem does nothing. Most cases
        /// act on temp_option_data and return early when it is null.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menu = sender as MenuItem;

                if (menu != null && menu.Tag != null)
                {
                    string sTag = menu.Tag.ToString();

                    switch (sTag)
                    {
                        // Persists the toggle under the OptionTrader section of UserSetting.ini in
                        // the app root, then refreshes. The local user_setting_file declared here
                        // hides the field of the same name that the column methods use, so this
                        // write always goes to this path.
                        case "SetPriADJ":
                            if (menu.IsChecked)
                            {
                                Common.ShowSetPRIADJ = "1";
                            }
                            else
                            {
                                Common.ShowSetPRIADJ = "0";
                            }

                            string user_setting_file = Prop.AppRootPath + "UserSetting.ini";

                            Util.WriteString("OptionTrader", "ShowSetPRIADJ", Common.ShowSetPRIADJ, user_setting_file, "utf-8");

                            ShowSetPriADJ();
                            break;
                        // Opens the RFQ window for the selected symbol modally; ShowDialog blocks
                        // this handler until the window closes.
                        case "RFQ":
                            if (temp_option_data == null)
                            {
                                return;
                            }

                            RFQWindow wRFQ = new RFQWindow(temp_option_data.Symbol);
                            wRFQ.ShowDialog();
                            break;
                        case "GreeksCalc":
                            if (temp_option_data == null)
                            {
                                return;
                            }

                            // Passes only the symbol to the Greeks calculator; without a selected
                            // row nothing happens.
                            GreeksCalculators.MultiControl.SetData(temp_option_data.Symbol);

                            break;
                        // Registers the symbol through I4_AddSymbol, then launches app A00026 with
                        // the symbol after a question mark, so symbol X gives A00026?X. Without a
                        // selected row, no symbol is registered but the app is still launched with
                        // the bare string A00026?.
                        case "Flash":
                            string sym="";

                            if (temp_option_data != null)
                            {
                                sym = temp_option_data.Symbol;
                            }



                            if (sym != "")
                            {
                                TCoreAPI.DataObject dt1 = new TCoreAPI.DataObject();
                                dt1.Symbol = sym;
                                Func.SendMessage(this, Define.MessageType.ProgramExtension, dt1, "I4_AddSymbol");
                            }

                            Func.SendMessage(Application.Current, Define.MessageType.ProgramExtension, "A00026?" + sym, "I4_ExecApp");
                            break;
                        // Launches app A00137 with no symbol; the selected row is not used.
                        case "ZJOptionReport":
                            Func.SendMessage(System.Windows.Application.Current, Define.MessageType.ProgramExtension, "A00137", "I4_ExecApp");

                            break;
                        case "1":
                            ShowSettingWindow();
                            break;
                        case "2":
                            JumpToATM();
                            break;
                        // Opens an order box for the selected symbol. The app-wide property
                        // UseLastFiveOrderBox set to 1 selects ShowOrderBox2; any other value
                        // selects the four-argument ShowOrderBox.
                        case "3":
                            if (temp_option_data == null)
                            {
                                return;
                            }

                            if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                            {
                                Common.ShowOrderBox2(temp_option_data.Symbol, 1);
                            }
                            else
                            {
                                Common.ShowOrderBox(temp_option_data.Symbol, 1, 0, 0);
                            }

                            break;
                        // Opens the tech window, then broadcasts the symbol twice: as a DataObject
                        // carrying symbol and name under ChangeSymbol1, and as a plain string
                        // under MatchList.ChangeSymbol.
                        case "4":
                            {
                                if (temp_option_data == null)
                                {
                                    return;
                                }

                                Common.ShowTechWindow(temp_option_data.Symbol, temp_option_data.SecurityName, (true));

                                TCoreAPI.DataObject dt = new TCoreAPI.DataObject();
                                dt.Symbol = temp_option_data.Symbol;
                                dt.SecurityName = temp_option_data.SecurityName;
                                Func.SendMessage(this, Define.MessageType.ProgramExtension, dt, "ChangeSymbol1");


                                Func.SendMessage(this, Define.MessageType.ProgramExtension, temp_option_data.Symbol, "MatchList.ChangeSymbol");

                            }
                            break;
                        case "5":
                            if (temp_option_data == null)
                            {
                                return;
                            }

                            // Opens the day-trend chart for the selected symbol and its name.
                            TargetQuote.ShowDayTrendMultiChart(temp_option_data.Symbol, temp_option_data.SecurityName);
                            break;
                        case "6":
                            if (temp_option_data == null)
                            {
                                return;
                            }

                            // Sends the selected row to AddDeleteOrder with the arguments 1 and
                            // Add.
                            AddDeleteOrder(temp_option_data, "1", "Add");

                            break;
                        // Each strategy tag maps to a fixed code that is passed with the selected
                        // strike price. The mapping is not in order (71 to 1, 73 to 5, 74 to 11,
                        // 81 to 3), so check this table before adding a tag.
                        case "71":
                            StrategyItem.SetStrategy("1", temp_option_data.StrikePrice);
                            break;
                        case "72":
                            StrategyItem.SetStrategy("2", temp_option_data.StrikePrice);
                            break;
                        case "73":
                            StrategyItem.SetStrategy("5", temp_option_data.StrikePrice);
                            break;
                        case "74":
                            StrategyItem.SetStrategy("11", temp_option_data.StrikePrice);
                            break;
                        case "75":
                            StrategyItem.SetStrategy("7", temp_option_data.StrikePrice);
                            break;
                        case "76":
                            StrategyItem.SetStrategy("9", temp_option_data.StrikePrice);
                            break;
                        case "81":
                            StrategyItem.SetStrategy("3", temp_option_data.StrikePrice);
                            break;
                        case "82":
                            StrategyItem.SetStrategy("4", temp_option_data.StrikePrice);
                            break;
                        case "83":
                            StrategyItem.SetStrategy("12", temp_option_data.StrikePrice);
                            break;
                        case "84":
                            StrategyItem.SetStrategy("6", temp_option_data.StrikePrice);
                            break;
                        case "85":
                            StrategyItem.SetStrategy("10", temp_option_data.StrikePrice);
                            break;
                        case "86":
                            StrategyItem.SetStrategy("8", temp_option_data.StrikePrice);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Coalesces column-layout saves. The 500 ms sleep blocks the calling thread while further
        /// requests pile up in SaveColumnSettingQueue; then all of them are drained and one write
        /// is made. Example: three sort changes within half a second enqueue three entries but
        /// produce one save. If the queue is empty after the sleep, nothing is written.
        /// </summary>
        public void doSaveColumnSetting(object obj)
        {
            try
            {
                System.Threading.Thread.Sleep(500);

                if (SaveColumnSettingQueue.Count > 0)
                {
                    //將已經放在queue裡面的資料都取出來
                    string aConnectCallBackMessage;
                    // The empty-bodied loop keeps dequeuing until TryDequeue fails, so the queue
                    // is left empty and the dequeued values are discarded.
                    do { } while (SaveColumnSettingQueue.TryDequeue(out aConnectCallBackMessage));

                    //UI執行緒
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        //SaveColumnSetting
                        List<int> vis1 = new List<int>();
                        List<int> vis2 = new List<int>();

                        // The grid columns are read on the UI thread through the dispatcher, and
                        // the Wait after BeginInvoke blocks this method until the write finishes.
                        // Each list position is a column's index in Columns: vis1 holds 1 for
                        // visible and 0 otherwise, and vis2 holds its DisplayIndex. Example: three
                        // columns that are shown, hidden and shown at display positions 2, 0 and 1
                        // are saved as 1,0,1 and 2,0,1.
                        foreach (DataGridTextColumn c in dataGrid_Call.Columns)
                        {
                            vis1.Add((c.Visibility == Visibility.Visible) ? 1 : 0);
                            vis2.Add(c.DisplayIndex);
                        }

                        List<int> vis3 = new List<int>();
                        List<int> vis4 = new List<int>();
                        foreach (DataGridTextColumn c in dataGrid_Put.Columns)
                        {
                            vis3.Add((c.Visibility == Visibility.Visible) ? 1 : 0);
                            vis4.Add(c.DisplayIndex);
                        }

                        // Only the call grid's font size is stored; RestoreColumnSetting applies
                        // it to all three grids.
                        string s = dataGrid_Call.FontSize.ToString();

                        // RestoreColumnSetting reads these keys back from the User section, so the
                        // key names and list format must stay in step with it.
                        Util.WriteString("User", "ColumnVisibleCall", string.Join(",", vis1.ToArray()), user_setting_file, "utf-8");
                        Util.WriteString("User", "ColumnVisiblePut", string.Join(",", vis3.ToArray()), user_setting_file, "utf-8");
                        Util.WriteString("User", "ColumnOrderCall", string.Join(",", vis2.ToArray()), user_setting_file, "utf-8");
                        Util.WriteString("User", "ColumnOrderPut", string.Join(",", vis4.ToArray()), user_setting_file, "utf-8");
                        Util.WriteString("User", "ColumnFontSize", s, user_setting_file, "utf-8");

                        // ColumnSync and ColumnSymmetry are saved with the values they hold when
                        // this delegate runs, not when the save was requested.
                        Util.WriteString("User", "ColumnSync", ColumnSync, user_setting_file, "utf-8");
                        Util.WriteString("User", "ColumnSymmetry", ColumnSymmetry, user_setting_file, "utf-8");

                    })).Wait();


                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Recomputes the bar value of every call and put row from the column named by
        /// Common.BarValuePropertyName. The largest magnitude is then shared as the scale for all
        /// bars. The property name is persisted first, so it is kept even if the recomputation
        /// fails.
        /// </summary>
        private void ChangeBarValue()
        {
            try
            {
                Common.max_barValue = 0;

                Util.WriteString("User", "BarValuePropertyName", Common.BarValuePropertyName, user_setting_file, "utf-8");


                double max_barValueCall = 0;
                double max_barValuePut = 0;

                foreach (OptionData o in Common.optionDatasCall)
                {
                    // The property is found by reflection on each row's runtime type, so
                    // BarValuePropertyName must name an existing readable property. A missing
                    // property or a null value throws, and the pass stops at that row.
                    var value = o.GetType().GetProperty(Common.BarValuePropertyName).GetValue(o, null);

                    string barValue;

                    // Strips the up and down arrows and the percent sign before parsing, and the
                    // down arrow sets the sign: ▼1.5% becomes -1.5 and ▲2% becomes 2. Parsing
                    // follows the current culture's number format.
                    barValue = value.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();

                    double v = 0;

                    if (double.TryParse(barValue, out v))
                    {
                        if (value.ToString().Contains("▼"))
                        {
                            v = -v;
                        }

                        o.BarValue = v;
                    }
                    else
                    {
                        // Unparsable text gives a bar of 0. TryParse has already set v to 0, so
                        // such a row also leaves the maximum unchanged.
                        o.BarValue = 0;
                    }


                    // The maximum is taken over absolute values, so a large negative change scales
                    // the bars as much as a large positive one.
                    if (max_barValueCall < Math.Abs(v))
                    {
                        max_barValueCall = Math.Abs(v);
                    }
                }

                foreach (OptionData o in Common.optionDatasPut)
                {
                    var value = o.GetType().GetProperty(Common.BarValuePropertyName).GetValue(o, null);

                    string barValue;

                    barValue = value.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();

                    double v = 0;

                    if (double.TryParse(barValue, out v))
                    {
                        if (value.ToString().Contains("▼"))
                        {
                            v = -v;
                        }

                        o.BarValue = v;
                    }
                    else
                    {
                        o.BarValue = 0;
                    }


                    if (max_barValuePut < Math.Abs(v))
                    {
                        max_barValuePut = Math.Abs(v);
                    }
                }

                // One scale covers both sides: a call maximum of 3 and a put maximum of 2 give 3
                // to every row, so call and put bars are drawn against the same length.
                Common.max_barValue = Math.Max(max_barValueCall, max_barValuePut);

                // The scale is written to the rows held in the two dictionaries, while the bar
                // values above were set on the rows in the lists.
                foreach (OptionData o in Common.dict_optionDatas_call.Values)
                {
                    o.MaxBarValue = Common.max_barValue;
                }

                foreach (OptionData o in Common.dict_optionDatas_put.Values)
                {
                    o.MaxBarValue = Common.max_barValue;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sort type 1 sorts ascending and 2 sorts descending. The price view is sorted by Price
        /// and the two option views by StrikePrice, all in the same direction. Any other value
        /// leaves the sorts unchanged. The choice is written immediately, and a column-layout save
        /// is requested in every case.
        /// </summary>
        private void ChangeStrikePriceSort(string sort_type)
        {
            try
            {
                if (sort_type == "1")
                {
                    Util.WriteString("User", "StrikePriceSortType", "1", user_setting_file, "utf-8");

                    view1.SortDescriptions.Clear();
                    view1.SortDescriptions.Add(new System.ComponentModel.SortDescription("Price", System.ComponentModel.ListSortDirection.Ascending));

                    view2.SortDescriptions.Clear();
                    view2.SortDescriptions.Add(new System.ComponentModel.SortDescription("StrikePrice", System.ComponentModel.ListSortDirection.Ascending));

                    view3.SortDescriptions.Clear();
                    view3.SortDescriptions.Add(new System.ComponentModel.SortDescription("StrikePrice", System.ComponentModel.ListSortDirection.Ascending));
                }
                else if (sort_type == "2")
                {
                    Util.WriteString("User", "StrikePriceSortType", "2", user_setting_file, "utf-8");

                    view1.SortDescriptions.Clear();
                    view1.SortDescriptions.Add(new System.ComponentModel.SortDescription("Price", System.ComponentModel.ListSortDirection.Descending));

                    view2.SortDescriptions.Clear();
                    view2.SortDescriptions.Add(new System.ComponentModel.SortDescription("StrikePrice", System.ComponentModel.ListSortDirection.Descending));

                    view3.SortDescriptions.Clear();
                    view3.SortDescriptions.Add(new System.ComponentModel.SortDescription("StrikePrice", System.ComponentModel.ListSortDirection.Descending));
                }

                // Queues a save request, then creates and starts the worker on first use or
                // resumes the existing one. doSaveColumnSetting checks for this queued entry
                // before writing.
                SaveColumnSettingQueue.Enqueue("SaveColumnSetting");

                if (worker_SaveColumnSetting == null)
                {
                    worker_SaveColumnSetting = new Worker_SaveColumnSetting(this);
                    worker_SaveColumnSetting.Start();
                }
                else
                {
                    worker_SaveColumnSetting.Resume();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the visibility flags in ColumnSettingWindow.colDatas to both grids, using each
        /// setting's Call flag for the call grid and its Put flag for the put grid, then realigns
        /// the column order from the call grid.
        /// </summary>
        private void ChangeColumnShowHide(string ColumnSync, string ColumnSymmetry)
        {
            int CallShowCount = 0;
            int PutShowCount = 0;

            try
            {
                foreach (DataGridTextColumn dataGridTextColumn in dataGrid_Call.Columns)
                {
                    // A column takes the first setting whose name equals its header; columns with
                    // no match keep their current visibility. The combined CIV/PIV setting governs
                    // both the CIV and PIV columns, and for any other header continue moves on to
                    // the next setting.
                    foreach (ColumnData columnData in ColumnSettingWindow.colDatas)
                    {
                        if (columnData.Name == "CIV/PIV")
                        {
                            if (dataGridTextColumn.Header.ToString() != "CIV" && dataGridTextColumn.Header.ToString() != "PIV")
                            {
                                continue;
                            }

                            if (columnData.Call)
                            {
                                CallShowCount += 1;
                            }

                            dataGridTextColumn.Visibility = columnData.Call ? Visibility.Visible : Visibility.Collapsed;
                            break;

                        }
                        else if (dataGridTextColumn.Header.ToString() == columnData.Name)
                        {
                            if (columnData.Call)
                            {
                                CallShowCount += 1;
                            }

                            dataGridTextColumn.Visibility = columnData.Call ?
                                Visibility.Visible : Visibility.Collapsed;
                            break;
                        }



                    }
                }

                // Same matching as for the call grid, driven by each setting's Put flag.
                foreach (DataGridTextColumn dataGridTextColumn in dataGrid_Put.Columns)
                {
                    foreach (ColumnData columnData in ColumnSettingWindow.colDatas)
                    {
                        if (columnData.Name == "CIV/PIV")
                        {
                            if (dataGridTextColumn.Header.ToString() != "CIV" && dataGridTextColumn.Header.ToString() != "PIV")
                            {
                                continue;
                            }


                            if (columnData.Put)
                            {
                                PutShowCount += 1;
                            }

                            dataGridTextColumn.Visibility = columnData.Put ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                        else if (dataGridTextColumn.Header.ToString() == columnData.Name)
                        {
                            if (columnData.Put)
                            {
                                PutShowCount += 1;
                            }

                            dataGridTextColumn.Visibility = columnData.Put ?
                                Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                }

                // The display-index handlers are detached while SetColumnOrderFromCall reorders
                // the columns, so the programmatic moves do not trigger them, and are reattached
                // afterwards.
                dataGrid_Call.ColumnDisplayIndexChanged -= dataGrid_Call_ColumnDisplayIndexChanged;
                dataGrid_Put.ColumnDisplayIndexChanged -= dataGrid_Put_ColumnDisplayIndexChanged;
                SetColumnOrderFromCall();
                dataGrid_Call.ColumnDisplayIndexChanged += dataGrid_Call_ColumnDisplayIndexChanged;
                dataGrid_Put.ColumnDisplayIndexChanged += dataGrid_Put_ColumnDisplayIndexChanged;

                SetScrollBarVisibility();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the header captions, column visibility, column order and font size of the grids
        /// from user_setting_file, reading the formats that doSaveColumnSetting writes. A parse
        /// failure is logged and ends the restore at that step, so later settings keep their
        /// current values.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                // Header captions depend on Common.IsSSE; the non-SSE branch uses two different
                // resource keys that share the same fallback text.
                if (Common.IsSSE)
                {
                    text_Call.Text = Func.GetResource("OptionTrader.k0260", "认购期权 (Call)") + "";
                    text_Put.Text = Func.GetResource("OptionTrader.k0261", "认沽期权 (Put)") + "";
                }
                else
                {
                    text_Call.Text = Func.GetResource("OptionTrader.k0220", "净仓") + "";
                    text_Put.Text = Func.GetResource("OptionTrader.k0221", "净仓") + "";
                }

                // Each key is read from the User section first and, only when that is empty, from
                // the Default section of the same file, so user saves override the defaults key by
                // key. Each read is limited to 1024 characters.
                string sColumnVisibleCall = Util.ReadString("User", "ColumnVisibleCall", "", user_setting_file, "utf-8", 1024);
                string sColumnVisiblePut = Util.ReadString("User", "ColumnVisiblePut", "", user_setting_file, "utf-8", 1024);
                string sColumnOrderCall = Util.ReadString("User", "ColumnOrderCall", "", user_setting_file, "utf-8", 1024);
                string sColumnOrderPut = Util.ReadString("User", "ColumnOrderPut", "", user_setting_file, "utf-8", 1024);
                string sColumnFontSize = Util.ReadString("User", "ColumnFontSize", "", user_setting_file, "utf-8", 1024);

                if (string.IsNullOrEmpty(sColumnVisibleCall))
                {
                    sColumnVisibleCall = Util.ReadString("Default", "ColumnVisibleCall", "", user_setting_file, "utf-8", 1024);
                }

                if (string.IsNullOrEmpty(sColumnVisiblePut))
                {
                    sColumnVisiblePut = Util.ReadString("Default", "ColumnVisiblePut", "", user_setting_file, "utf-8", 1024);
                }

                if (string.IsNullOrEmpty(sColumnOrderCall))
                {
                    sColumnOrderCall = Util.ReadString("Default", "ColumnOrderCall", "", user_setting_file, "utf-8", 1024);
                }

                if (string.IsNullOrEmpty(sColumnOrderPut))
                {
                    sColumnOrderPut = Util.ReadString("Default", "ColumnOrderPut", "", user_setting_file, "utf-8", 1024);
                }

                if (string.IsNullOrEmpty(sColumnFontSize))
                {
                    sColumnFontSize = Util.ReadString("Default", "ColumnFontSize", "", user_setting_file, "utf-8", 1024);
                }

                // ExcludeColumn is a comma list of call-grid column indexes that are always
                // hidden, whatever was saved; it is ignored when Common.IsSSE is set. Empty
                // entries are dropped, and a non-numeric entry makes int.Parse throw.
                string sExcludeColumn = Func.GetAppCommonProperty("ExcludeColumn", "").ToString();
                List<int> vis5 = new List<int>();
                if (!Common.IsSSE)
                {
                    string[] s = sExcludeColumn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < s.Length; i++)
                    {
                        vis5.Add(int.Parse(s[i]));
                    }
                }

                if (sColumnVisibleCall != "")
                {
                    string[] sColumnVis1 = sColumnVisibleCall.Split(',');
                    List<string> Vis1 = new List<string>(sColumnVis1);
                    // A saved list shorter than the grid is padded at the end with hidden entries,
                    // and their indexes are appended to the order. Example: 10 saved entries and
                    // 12 columns append two 0 flags, and ,10,11 is added to the order string.
                    // Saved entries beyond the column count are ignored by the Count check below.
                    if (Vis1.Count < dataGrid_Call.Columns.Count)
                    {
                        for (int i = 1; i <= dataGrid_Call.Columns.Count - sColumnVis1.Length; i++)
                        {
                            Vis1.Add("0");
                            sColumnOrderCall = sColumnOrderCall + "," + (sColumnVis1.Length - 1 + i).ToString();
                        }
                    }
                    foreach (DataGridTextColumn dgc in dataGrid_Call.Columns)
                    {
                        int i = dataGrid_Call.Columns.IndexOf(dgc);
                        if (vis5.Contains(i))
                        {
                            dgc.Visibility = Visibility.Collapsed;
                        }
                        else if (Vis1.Count > i)
                        {
                            dgc.Visibility = (Vis1[i] == "0") ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }


                if (sColumnVisiblePut != "")
                {
                    string[] sColumnVis2 = sColumnVisiblePut.Split(',');
                    List<string> Vis2 = new List<string>(sColumnVis2);
                    // The put grid is padded at the front instead, and its order string gets a
                    // prefix. Example: 10 saved entries and 12 columns insert two 0 flags at index
                    // 0, and the prefix becomes 11,10, because each new index is placed before the
                    // previous one.
                    if (Vis2.Count < dataGrid_Put.Columns.Count)
                    {
                        for (int i = 1; i <= dataGrid_Put.Columns.Count - sColumnVis2.Length; i++)
                        {
                            Vis2.Insert(0, "0");
                            sColumnOrderPut = (sColumnVis2.Length - 1 + i).ToString() + "," + sColumnOrderPut;
                        }
                    }
                    foreach (DataGridTextColumn dgc in dataGrid_Put.Columns)
                    {
                        int i = dataGrid_Put.Columns.IndexOf(dgc);
                        // Excluded indexes are mirrored for the put grid: with 12 columns,
                        // excluded index 0 hides put column 11 and excluded index 2 hides put
                        // column 9.
                        if (vis5.Contains(dataGrid_Put.Columns.Count - 1 - i))
                        {
                            dgc.Visibility = Visibility.Collapsed;
                        }
                        else if (Vis2.Count > i)
                        {
                            dgc.Visibility = (Vis2[i] == "0") ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }

                // The saved list gives each column's DisplayIndex by column index. It is inverted
                // here so that aColumnOC maps each display position to a column index. Example:
                // 2,0,1 gives an aColumnOC of 1,2,0. A repeated or out-of-range value throws.
                if (sColumnOrderCall != "")
                {
                    string[] sColumnOC = sColumnOrderCall.Split(',');
                    int[] aColumnOC = new int[sColumnOC.Length];
                    for (int i = 0; i < sColumnOC.Length; i++)
                    {
                        aColumnOC[int.Parse(sColumnOC[i])] = i;
                    }
                    // Positions are assigned from 0 upward. Each column moved to position i comes
                    // from position i or later, so the shifting of the other columns never
                    // disturbs the positions already set. With 1,2,0, column 1 goes to position 0,
                    // column 2 to position 1, and column 0 ends at position 2.
                    for (int i = 0; i < aColumnOC.Length; i++)
                    {
                        dataGrid_Call.Columns[aColumnOC[i]].DisplayIndex = i;
                    }
                }

                if (sColumnOrderPut != "")
                {
                    string[] sColumnOP = sColumnOrderPut.Split(',');
                    int[] aColumnOP = new int[sColumnOP.Length];
                    for (int i = 0; i < sColumnOP.Length; i++)
                    {
                        aColumnOP[int.Parse(sColumnOP[i])] = i;
                    }
                    // The put grid's order is restored the same way, from the inverted list.
                    for (int i = 0; i < aColumnOP.Length; i++)
                    {
                        dataGrid_Put.Columns[aColumnOP[i]].DisplayIndex = i;
                    }
                }

                if (sColumnFontSize != "")
                {
                    // The font size is parsed as a whole number and raised to at least 11, so a
                    // saved 9 becomes 11. The same size also sets the button heights in every
                    // price row and option row.
                    fontsize = int.Parse(sColumnFontSize);

                    if (fontsize < 11)
                        fontsize = 11;

                    dataGrid_Price.FontSize = fontsize;
                    dataGrid_Call.FontSize = fontsize;
                    dataGrid_Put.FontSize = fontsize;

                    foreach (PriceData pd in Common.priceDatas)
                    {
                        pd.TechButtonHeight = fontsize;
                    }

                    foreach (OptionData od in Common.optionDatasCall)
                    {
                        od.BidAskButtonMaxHeight = fontsize;
                    }

                    foreach (OptionData od in Common.optionDatasPut)
                    {
                        od.BidAskButtonMaxHeight = fontsize;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
