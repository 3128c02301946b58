/*
 * Reacts to application-wide framework messages for the TQuote option board and keeps its call,
 * strike-price and put grids in step with them. OnFrameworkMessageEx switches on the message group
 * string and changes column settings, font size, order-selection checkboxes, bar values, working
 * quantities and header text, mostly by writing to the shared row objects in Common. Setting
 * changes are saved by adding a token to SaveColumnSettingQueue and starting or resuming one
 * lazily created worker. Layout work is posted to the Dispatcher so it runs after pending layout.
 * FindTargetPrice averages a put-call parity estimate across strikes, and SetHighLowPrice marks
 * where a high and low price fall on the strike ladder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Threading;
using Order;
using I4Framework;
using TCoreAPI;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Xceed.Wpf.Toolkit;
using System.Runtime.CompilerServices;

namespace OptionTrader
{
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Fits the call and put grid columns to their content, then decides whether horizontal
        /// scrolling is needed. When everything fits, it replaces the measured pixel widths with
        /// star weights so the columns stretch to fill the viewer in the same proportions. The work
        /// runs on the Dispatcher, not inline, because it reads ActualWidth, which is only valid
        /// after layout has run.
        /// </summary>
        private void SetScrollBarVisibility()
        {
            try
            {
                // Posts the same work twice: first at ContextIdle and then at the lower
                // ApplicationIdle priority. The second pass measures again after any layout caused
                // by the first pass has settled.
                for (int i = 0; i <= 1; i++)
                {
                    DispatcherPriority priority = DispatcherPriority.ContextIdle;
                    if (i == 0)
                    {
                        priority = DispatcherPriority.ContextIdle;
                    }
                    else
                    {
                        priority = DispatcherPriority.ApplicationIdle;
                    }
                    this.Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                    {
                        try
                        {
                            // Setting a column to width 0 and then to Auto makes it measure its
                            // content again, instead of keeping a width left over from an earlier
                            // star or pixel setting.
                            foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                            {
                                col.Width = new DataGridLength(0.0);
                                col.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                            {
                                col.Width = new DataGridLength(0.0);
                                col.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            // Forces a synchronous layout pass so that the ActualWidth values read
                            // below reflect the Auto widths just set.
                            this.dataGrid_Call.UpdateLayout();
                            this.dataGrid_Put.UpdateLayout();

                            // ColumnSync "1" means the put grid mirrors the call grid, so one
                            // width table built from the call columns sizes both grids. Any other
                            // value sizes each grid from its own columns.
                            if (this.ColumnSync.Equals("1"))
                            {
                                bool scrollBarVisible = true;
                                // Maps each visible call column header to its measured pixel
                                // width. It is used below to turn widths into proportional star
                                // weights, and put columns are looked up in it by their header
                                // text.
                                Dictionary<string, double> dict_width = new Dictionary<string, double>();
                                double total_col_width_all = 0.0;
                                foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                                {
                                    if (col.Visibility == Visibility.Visible)
                                    {
                                        total_col_width_all += col.ActualWidth;
                                        dict_width[col.Header.ToString()] = col.ActualWidth;
                                    }
                                }

                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetScrollBarVisibility] total_col_width=" + total_col_width_all.ToString() + " scrollViewer_Call.ActualWidth=" + scrollViewer_Call.ActualWidth.ToString());

                                // The 2-pixel margin leaves room for borders. Example: columns
                                // totalling 300 in a 302-wide viewer give 300 <= 300, so the
                                // scroll bars are disabled; in a 301-wide viewer they stay
                                // visible.
                                if (total_col_width_all <= scrollViewer_Call.ActualWidth - 2.0)
                                {
                                    scrollBarVisible = false;
                                }
                                else
                                {
                                    scrollBarVisible = true;
                                }
                                // In synchronized mode all three scroll bars share one setting, so
                                // the price, call and put panels scroll or stretch together.
                                if (scrollBarVisible) // scrollbar visible
                                {
                                    dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                    scrollViewer_Call.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                    scrollViewer_Put.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                }
                                else // scrollbar disable
                                {
                                    dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                    scrollViewer_Call.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                    scrollViewer_Put.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

                                    // Converts each pixel width into a star share of the total.
                                    // Example: visible widths 60 and 40 (total 100) become 0.6*
                                    // and 0.4*, which keeps their ratio while filling the
                                    // available width.
                                    foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                                    {
                                        if (col.Visibility == Visibility.Visible)
                                        {
                                            col.Width = new DataGridLength(0.0);
                                            double tmp = dict_width[col.Header.ToString()] / total_col_width_all;
                                            col.Width = new DataGridLength(tmp, DataGridLengthUnitType.Star);
                                        }
                                    }
                                    // Put columns reuse the call widths by header name so matching
                                    // columns line up across the strike column. The put IV column
                                    // has the header "PIV" and takes the width stored under "CIV".
                                    // Any other put header must also exist among the visible call
                                    // headers, or the lookup throws and the inner catch logs it.
                                    foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                                    {
                                        if (col.Visibility == Visibility.Visible)
                                        {
                                            col.Width = new DataGridLength(0.0);
                                            double tmp = 0.0;
                                            if (col.Header.ToString() == "PIV")
                                            {
                                                tmp = dict_width["CIV"] / total_col_width_all;
                                            }
                                            else
                                            {
                                                tmp = dict_width[col.Header.ToString()] / total_col_width_all;
                                            }
                                            col.Width = new DataGridLength(tmp, DataGridLengthUnitType.Star);
                                        }
                                    }

                                    this.dataGrid_Call.UpdateLayout();
                                    this.dataGrid_Put.UpdateLayout();
                                }
                            }
                            else
                            {
                                // Independent mode: the call and put grids are measured and
                                // converted separately, each against its own total.
                                bool scrollBarVisible = true;
                                Dictionary<string, double> dict_width_call = new Dictionary<string, double>();
                                Dictionary<string, double> dict_width_put = new Dictionary<string, double>();
                                double total_col_width_call = 0.0;
                                double total_col_width_put = 0.0;
                          
                                foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                                {
                                    if (col.Visibility == Visibility.Visible)
                                    {
                                        total_col_width_call += col.ActualWidth;
                                        dict_width_call[col.Header.ToString()] = col.ActualWidth;
                                    }
                                }
                                foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                                {
                                    if (col.Visibility == Visibility.Visible)
                                    {
                                        total_col_width_put += col.ActualWidth;
                                        dict_width_put[col.Header.ToString()] = col.ActualWidth;
                                    }
                                }
                              
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetScrollBarVisibility] total_col_width=" + total_col_width_call.ToString() + " scrollViewer_Call.ActualWidth=" + scrollViewer_Call.ActualWidth.ToString());

                                // This call-side check controls the price grid and the call
                                // viewer. The put side is decided separately below, so one side
                                // can scroll while the other stretches.
                                if (total_col_width_call <= scrollViewer_Call.ActualWidth - 2.0)
                                {
                                    scrollBarVisible = false;
                                }
                                else 
                                {
                                    scrollBarVisible = true;
                                }
                                if (scrollBarVisible) // scrollbar visible
                                {
                                    dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                    scrollViewer_Call.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                }
                                else // scrollbar disable
                                {
                                    dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                    scrollViewer_Call.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

                                    // Same proportional conversion as in synchronized mode, but it
                                    // divides by the call total only.
                                    foreach (DataGridTextColumn col in dataGrid_Call.Columns)
                                    {
                                        if (col.Visibility == Visibility.Visible)
                                        {
                                            col.Width = new DataGridLength(0.0);
                                            double tmp = dict_width_call[col.Header.ToString()] / total_col_width_call;
                                            col.Width = new DataGridLength(tmp, DataGridLengthUnitType.Star);
                                        }
                                    }
                                    this.dataGrid_Call.UpdateLayout();
                                }
                                // The flag is reused and set again here for the put side. The put
                                // total is compared with scrollViewer_Call's width, using the same
                                // 2-pixel margin.
                                if (total_col_width_put <= scrollViewer_Call.ActualWidth - 2.0)
                                {
                                    scrollBarVisible = false;
                                }
                                else
                                {
                                    scrollBarVisible = true;
                                }
                                if (scrollBarVisible) // scrollbar visible
                                {
                                    scrollViewer_Put.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                                }
                                else // scrollbar disable
                                {
                                    scrollViewer_Put.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                    // Star weights for the put grid come from its own width table,
                                    // so its columns may be ordered or sized differently from the
                                    // call grid.
                                    foreach (DataGridTextColumn col in dataGrid_Put.Columns)
                                    {
                                        if (col.Visibility == Visibility.Visible)
                                        {
                                            col.Width = new DataGridLength(0.0);
                                            double tmp = dict_width_put[col.Header.ToString()] / total_col_width_put;
                                            col.Width = new DataGridLength(tmp, DataGridLengthUnitType.Star);
                                        }
                                    }
                                    this.dataGrid_Put.UpdateLayout();
                                }
                            }
                            // Runs a final layout of the whole control after either branch so that
                            // the new star widths and scroll bar states apply before the next
                            // render.
                            this.myGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            // Errors inside the posted work are logged here, because the outer try
                            // only covers the posting itself, not the later execution on the
                            // Dispatcher.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Central handler for framework broadcasts. Group selects the action, and MsgData carries
        /// a payload whose shape depends on the group: a string, a list, or a comma-separated
        /// record. Any exception, including a payload of the wrong shape, is caught at the bottom
        /// and logged, so one bad message doesn't stop later ones.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string group_str = Group.ToString();
                switch (group_str)
                {
                    case "ChangeStyle":
                        // MsgData "0" asks for the default style, and any other value asks for the
                        // extended style. If the stored AppExtendedResources value already matches
                        // the request, the handler returns without a prompt.
                        if (MsgData.ToString() == "0")
                        {
                            if (Common.strAppExtendedResources == "")
                            {
                                return;
                            }
                            else
                            {
                                // A modal dialog with only a confirm button tells the user the
                                // style applies on the next start. The setting is written only
                                // when the dialog returns true.
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = System.Windows.Application.Current.MainWindow;
                                dialog.btn_no.Visibility = Visibility.Collapsed;
                                dialog.txtBlock1.Text = Func.GetResource("OptionTrader.k1410", "Style setting will take effect next time APP starting.");
                                dialog.Width = 350;
                                dialog.ShowDialog();
                                if (dialog.DialogResult != null && (bool)dialog.DialogResult)
                                {
                                    Func.SetAppCommonProperty("AppExtendedResources", "", false, null);
                                }
                                return;
                            }
                        }
                        else
                        {
                            if (Common.strAppExtendedResources != "")  // 控件TQuotePlus需要重启application
                            {
                                return;
                            }
                            else
                            {
                                DialogWindow dialog = new DialogWindow(false);
                                dialog.Owner = System.Windows.Application.Current.MainWindow;
                                dialog.btn_no.Visibility = Visibility.Collapsed;
                                dialog.txtBlock1.Text = Func.GetResource("OptionTrader.k1410", "Style setting will work next time start app.");
                                dialog.Width = 350;
                                dialog.ShowDialog();
                                if (dialog.DialogResult != null && (bool)dialog.DialogResult)
                                {
                                    // Storing "A" turns on extended resources, and an empty string
                                    // turns them off, as the check above reads them.
                                    Func.SetAppCommonProperty("AppExtendedResources", "A", false, null);
                                }
                                return;
                            }
                        }
                    // Restores defaults. The display-index handlers are removed first, so that
                    // reordering columns during the restore doesn't trigger those handlers, and
                    // they are attached again at the end of the case.
                    case "OptionTrader_ResetToDefault"://reset
                        this.dataGrid_Call.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                        this.dataGrid_Put.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);

                        // Writes the User section with null key and value, and then reads each
                        // setting below from the Default section of the same file.
                        Util.WriteString("User", null, null, this.user_setting_file, "utf-8");
                        this.RestoreColumnSetting();
                        this.ColumnSync = Util.ReadString("Default", "ColumnSync", "", this.user_setting_file, "utf-8", 1024);
                        this.ColumnSymmetry = Util.ReadString("Default", "ColumnSymmetry", "", this.user_setting_file, "utf-8", 1024);
                        // Column order is applied before SetScrollBarVisibility, because the
                        // scroll bar pass measures the columns in their final order and
                        // visibility.
                        this.SetColumnOrderFromCall();
                        this.SetScrollBarVisibility();
                        string str_sort_setting = Util.ReadString("Default", "StrikePriceSortType", "", this.user_setting_file, "utf-8", 1024);
                        this.ChangeStrikePriceSort(str_sort_setting);
                        // The default values given here ("1", "OpenInterest", "0") are used when
                        // the Default section has no entry.
                        Common.BarValueShowHide = Util.ReadString("Default", "TQuoteBarValueShowHide", "1", this.user_setting_file, "utf-8", 1024);
                        Common.BarValuePropertyName = Util.ReadString("Default", "BarValuePropertyName", "OpenInterest", this.user_setting_file, "utf-8", 1024);
                        this.ChangeBarValue();

                        Common.UpdateChangeColor = Util.ReadString("Default", "TQuoteUpdateChangeColor", "0", this.user_setting_file, "utf-8", 1024);
                        
                        // Dropping the settings window instance means a new one is built the next
                        // time it is opened, so it shows the restored values.
                        setting_win = null; // reset to default的時候清空設定視窗的實體
                        // Saving is done in the background: a token is added to the queue, and the
                        // single worker is created and started on first use, or resumed after
                        // that.
                        this.SaveColumnSettingQueue.Enqueue("SaveColumnSetting");
                        if (this.worker_SaveColumnSetting == null)
                        {
                            this.worker_SaveColumnSetting = new Worker_SaveColumnSetting(this);
                            this.worker_SaveColumnSetting.Start();
                        }
                        else
                        {
                            this.worker_SaveColumnSetting.Resume();
                        }
                        this.dataGrid_Call.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Call_ColumnDisplayIndexChanged);
                        this.dataGrid_Put.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(dataGrid_Put_ColumnDisplayIndexChanged);
                        break;
                    case "OrderManager_UpdatePosition":
                        AddUpdatePositionValueQueue();
                        break;
                    // Reads the new size from the settings window's numeric control and stores it
                    // in the static TQuote.fontsize, so it is shared across instances, before
                    // applying it to all three grids.
                    case "OptionTrader_ChangeFontSize": 
                        int fontsize = (int) setting_win.int_fontsize.Value;
                        TQuote.fontsize = fontsize;
                        this.dataGrid_Price.FontSize = (double)fontsize;
                        this.dataGrid_Call.FontSize = TQuote.fontsize;
                        this.dataGrid_Put.FontSize = TQuote.fontsize;

                        // The row button heights follow the font size so that price-row tech
                        // buttons and the call/put bid/ask buttons grow with the text.
                        foreach (PriceData data in Common.priceDatas)
                        {
                            data.TechButtonHeight = fontsize;
                        }
                        foreach (OptionData data in Common.optionDatasCall)
                        {
                            data.BidAskButtonMaxHeight = fontsize; //設定TQuotePlus的height最大值
                        }
                        foreach (OptionData data in Common.optionDatasPut)
                        {
                            data.BidAskButtonMaxHeight = fontsize;
                        }
                        this.SaveColumnSettingQueue.Enqueue("SaveColumnSetting");
                        if (this.worker_SaveColumnSetting == null)
                        {
                            this.worker_SaveColumnSetting = new Worker_SaveColumnSetting(this);
                            this.worker_SaveColumnSetting.Start();
                        }
                        else
                        {
                            this.worker_SaveColumnSetting.Resume();
                        }
                        // Column widths in the price grid are reset after idle so they fit the new
                        // font. Columns 2 and 4 are cleared to 0 and then set to Auto so they
                        // measure again. Columns 0, 1, 5 and 6 share the remaining space equally
                        // as 1* each. Column 3, whose header SetLeftDay writes, is left as it is.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                this.dataGrid_Price.Columns[2].Width = new DataGridLength(0.0);
                                this.dataGrid_Price.Columns[4].Width = new DataGridLength(0.0);
                                this.dataGrid_Price.Columns[0].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                                this.dataGrid_Price.Columns[1].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                                this.dataGrid_Price.Columns[2].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                this.dataGrid_Price.Columns[4].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                this.dataGrid_Price.Columns[5].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                                this.dataGrid_Price.Columns[6].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                                this.dataGrid_Price.UpdateLayout();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        // Called after the price-grid work is queued. Its own posts run at
                        // ContextIdle and ApplicationIdle, so its ContextIdle pass comes before
                        // the price-grid pass queued above.
                        SetScrollBarVisibility();
                        break;
                    case "OptionTrader_ChangeColumnShowHide":
                        // The sync and symmetry flags are taken as "1"/"0" strings from the
                        // settings window checkboxes and stored before the show/hide change is
                        // applied, so later layout passes see the same values.
                        this.ColumnSync = (setting_win.checkbox_sync.IsChecked == true ? "1" : "0");
                        this.ColumnSymmetry = (setting_win.checkbox_symmetry.IsChecked == true ? "1" : "0");
                        this.ChangeColumnShowHide(this.ColumnSync, this.ColumnSymmetry);
                        break;
                    case "OptionTrader_ChangeStrikePriceSort":
                        string sort_setting = MsgData.ToString();
                        this.ChangeStrikePriceSort(sort_setting);                        
                        break;
                    // MsgData is a two-item list: the option row and a buy/sell code. Code 1 means
                    // buy, and any other number means sell. Rows that already hold a position are
                    // skipped.
                    case "OptionTrader_AddOrderToTQuote":
                        List<object> list_data = MsgData as List<object>;
                        OptionData od_base = list_data[0] as OptionData;
                        if (od_base.Position != 0)
                        {
                            return;
                        }
                        int bs = int.Parse(list_data[1].ToString());
                            if (od_base != null)
                            {
                                // Finds the price row at the option's strike and ticks the
                                // matching checkbox. CallPut "c" (any case) means call, and
                                // anything else means put. The break stops at the first row with
                                // that strike.
                                foreach (PriceData data in Common.priceDatas)
                                {
                                    if (data.Price == od_base.StrikePrice && od_base.CallPut != null)
                                    {
                                        if (od_base.CallPut.ToLower() == "c")
                                        {
                                            if (bs == 1)
                                            {
                                                data.CheckBuyCall = true;
                                            }
                                            else
                                            {
                                                data.CheckSellCall = true;
                                            }
                                            break;
                                        }
                                        else
                                        {
                                            if (bs == 1)
                                            {
                                                data.CheckBuyPut = true;
                                            }
                                            else
                                            {
                                                data.CheckSellPut = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        // Scenario type 1 also refreshes the order type. Buy/sell locking is
                        // applied in every scenario.
                        if(Common.scenarioType == 1)
                        {
                            this.SetOrderType();
                        }
                        LockBuySell();
                        break;
                    case "OptionTrader_TQuoteClassificationsUpdate":
                        LockBuySell();
                        // Flags Common for a reload after the classifications change. The buy/sell
                        // lock is applied first.
                        Common.isreload = true;
                        break;
                    case "OptionTrader_DeleteOrder":
                        // MsgData is "strike,callput,bs". Example: "10000,c,2" clears
                        // CheckSellCall on the 10000 row. If the strike doesn't parse, it stays 0
                        // and only a row priced 0 would match; a bs that is not a number throws
                        // and is logged.
                        string[] s_msgData = MsgData.ToString().Split(',');
                        decimal deleteStrikePrice = 0.0m;
                        decimal.TryParse(s_msgData[0], out deleteStrikePrice);
                        string deleteCallPut = s_msgData[1];
                        int deleteBS = int.Parse(s_msgData[2]);
                        foreach (PriceData data in Common.priceDatas)
                        {
                            if (data.Price == deleteStrikePrice)
                            {
                                if (deleteCallPut.ToLower() == "c")
                                {
                                    if (deleteBS == 1)
                                    {
                                        data.CheckBuyCall = false;
                                    }
                                    else
                                    {
                                        data.CheckSellCall = false;
                                    }
                                    break;
                                }
                                else
                                {
                                    if (deleteBS == 1)
                                    {
                                        data.CheckBuyPut = false;
                                    }
                                    else
                                    {
                                        data.CheckSellPut = false;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    // Clears all four order checkboxes on every price row, which undoes every
                    // earlier AddOrderToTQuote selection.
                    case "OptionTrader_DeleteAllOrder":
                        foreach (PriceData data in Common.priceDatas)
                        {
                            data.CheckBuyCall = false;
                            data.CheckSellCall = false;
                            data.CheckBuyPut = false;
                            data.CheckSellPut = false;
                        }
                        break;
                    case "OptionTrader_UnSubSymbols":
                        List<string> list_symbols = MsgData as List<string>;
                        UnSubQuote(list_symbols);
                        break;
                    case "OptionTrader_EnableBuySell":
                        foreach(PriceData data in Common.priceDatas)
                        {
                            data.EnableBuyCall = true;
                            data.EnableSellCall = true;
                            data.EnableBuyPut = true;
                            data.EnableSellPut = true;
                        }
                        break;
                    case "OptionTrader_DisableBuySell":
                        // When noDisableCheckBox is set, the checkboxes stay enabled. Otherwise
                        // they are disabled only in scenario type 1, and in other scenarios the
                        // message has no effect.
                        if (noDisableCheckBox)  // M2版面不會disable checkbox
                        {
                            return;
                        }
                        else if (Common.scenarioType == 1)
                        {
                            foreach (PriceData data in Common.priceDatas)
                            {
                                data.EnableBuyCall = false;
                                data.EnableSellCall = false;
                                data.EnableBuyPut = false;
                                data.EnableSellPut = false;
                            }
                        }
                        break;
                    case "OptionTrader_SetATM":
                        // In M2 mode the ATM message is ignored. Otherwise it triggers a new
                        // leverage and premium-rate calculation.
                        if (Common.IsM2)
                        {
                            break;
                        }
                        else
                        {
                            UpdateLeverageAndPremiumRate();
                        }
                        break;
                    case "OptionTrader_ChangeExchange":
                        this.RestoreColumnSetting(); // 切換商品就看是不是需要restore column
                        break;
                    case "OptionTrader_ChangeBarValue":
                        ChangeBarValue();
                        break;
                    case "OptionTrader_ClearBarValue":
                        foreach (OptionData data in Common.optionDatasCall)
                        {
                            // Zeroes the bar value on every call and put row. The bar value
                            // property chosen by ChangeBarValue is not changed.
                            data.BarValue = 0.0;
                        }
                        foreach (OptionData data in Common.optionDatasPut)
                        {
                            data.BarValue = 0.0;
                        }
                        break;
                    case "OptionTrader_UpdateHV_W26":
                        // Break-even rates are updated for this message only outside M2 mode.
                        if (Common.IsM2)
                        {
                            break;
                        }
                        else
                        {
                            UpdateBreakEvenRate();
                            break;
                        }
                    case "OptionTrader_ChangeHeaderEndDate":
                        // Refreshes the remaining-days header first. It then stores the new end
                        // date and builds a two-line label, with the end date on the second line,
                        // for the shared end-date display.
                        SetLeftDay();
                        enddate = MsgData.ToString();
                        Common.enddata.EndDateValue = "交易日/日历日剩余天数" + Environment.NewLine + "到期日:" + enddate;
                        break;
                    // Both the trader and the order manager groups go to the same queue, so
                    // working quantities are refreshed whichever side sends the change.
                    case "OptionTrader_UpdateWorkBuySellQty":
                    case "OrderManager_UpdateWorkBuySellQty":
                        this.AddUpdateWorkBuySellQtyQueue();
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds the "trading days/calendar days" text from the shared counters and posts it to
        /// column 3 of the price grid on the UI thread. Example: 5 trading and 7 calendar days give
        /// "5/7" followed by the localized day label. Exceptions are swallowed, so the header keeps
        /// its old text on failure.
        /// </summary>
        private void SetLeftDay()
        {
            string enddatestring;
            try
            {
                enddatestring = Common.left_day_option_TDate.ToString() + "/" + Common.left_day_option.ToString() +Func.GetResource("OptionTrader.k0247", "Day");
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.dataGrid_Price.Columns[3].Header = enddatestring;
                }));
            }
            catch (Exception)
            {
              
            }
        }
        /// <summary>
        /// Its object parameter matches a timer callback. The queue acts as a dirty flag: the
        /// method returns at once if nothing was queued, and otherwise clears the queue so a burst
        /// of events causes one refresh.
        /// </summary>
        private void UpdateWorkBuySellQty(object state)
        {
            try
            {
                if (this.queue_UpdateWorkBuySellQty.Count > 0)  // 有底層事件近來,才需要清掉
                {
                    this.queue_UpdateWorkBuySellQty.Clear();
                }
                else
                {
                    return;
                }

                // The timer is disposed and set to null after it fires with work, so it doesn't
                // fire again until it is created anew.
                if (this.timer_UpdateWorkBuySellQty != null)
                {
                    this.timer_UpdateWorkBuySellQty.Dispose();
                    this.timer_UpdateWorkBuySellQty = null;
                }

                // Aggregation runs on a new thread so the shared order dictionaries are walked off
                // the UI thread. Results are written straight onto the row objects.
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // Call rows are zeroed before the account check, so their old values are
                        // cleared even when there is no trade account.
                        foreach (OptionData data in Common.optionDatasCall)
                        {
                            data.WorkBuyQty = 0;
                            data.WorkSellQty = 0;
                        }
                        if (Common.m_trade_account != null)
                        {
                            // Keys are "BrokerID-Account". The current account comes first, and
                            // then each account listed under it in accountGroupDetail is added
                            // once, skipping duplicates, so no account's orders are counted twice.
                            List<string> list_accounts = new List<string>();
                            list_accounts.Add(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account);
                            if (AccountSelector.accountGroupDetail.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account)) // 父帳號必然會被子帳號查詢,但母帳號如果做為子或孫帳號,是可能沒被查到的
                            {
                                foreach (string acc in AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account])
                                {
                                    if (!list_accounts.Contains(acc))
                                    {
                                        list_accounts.Add(acc);
                                    }
                                }
                            }
                            // Working quantities are summed per symbol over every report of every
                            // collected account. Example: account A holds report r1 for 3 on
                            // symbol X, and sub-account B holds r2 for 2 on X, so X gets a buy
                            // total of 5. Reports with no symbol mapping are skipped.
                            Dictionary<string, int> dict_symbol_workBuyQty = new Dictionary<string, int>();
                            Dictionary<string, int> dict_symbol_workSellQty = new Dictionary<string, int>();
                            foreach (string acc in list_accounts)
                            {
                                if (Order.Common.dict_acc_reportID_workBuyQty.ContainsKey(acc))
                                {
                                    foreach (string reportID in Order.Common.dict_acc_reportID_workBuyQty[acc].Keys)
                                    {
                                        if (Order.Common.dict_reportID_symbol.ContainsKey(reportID))
                                        {
                                            string symbol = Order.Common.dict_reportID_symbol[reportID];
                                            if (dict_symbol_workBuyQty.ContainsKey(symbol))
                                            {
                                                dict_symbol_workBuyQty[symbol] += Order.Common.dict_acc_reportID_workBuyQty[acc][reportID];
                                            }
                                            else
                                            {
                                                dict_symbol_workBuyQty[symbol] = Order.Common.dict_acc_reportID_workBuyQty[acc][reportID];
                                            }
                                        }
                                    }
                                }
                                if (Order.Common.dict_acc_reportID_workSellQty.ContainsKey(acc))
                                {
                                    foreach (string reportID in Order.Common.dict_acc_reportID_workSellQty[acc].Keys)
                                    {
                                        if (Order.Common.dict_reportID_symbol.ContainsKey(reportID))
                                        {
                                            string symbol = Order.Common.dict_reportID_symbol[reportID];
                                            if (dict_symbol_workSellQty.ContainsKey(symbol))
                                            {
                                                dict_symbol_workSellQty[symbol] += Order.Common.dict_acc_reportID_workSellQty[acc][reportID];
                                            }
                                            else
                                            {
                                                dict_symbol_workSellQty[symbol] = Order.Common.dict_acc_reportID_workSellQty[acc][reportID];
                                            }
                                        }
                                    }
                                }
                            }
                            // Every call and put row is written, not only those with orders.
                            // Symbols that have no working orders get 0, which clears counts left
                            // from the previous refresh.
                            foreach (OptionData data in Common.optionDatasCall)
                            {
                                if (dict_symbol_workBuyQty.ContainsKey(data.Symbol))
                                {
                                    data.WorkBuyQty = dict_symbol_workBuyQty[data.Symbol];
                                }
                                else
                                {
                                    data.WorkBuyQty = 0;
                                }
                                if (dict_symbol_workSellQty.ContainsKey(data.Symbol))
                                {
                                    data.WorkSellQty = dict_symbol_workSellQty[data.Symbol];
                                }
                                else
                                {
                                    data.WorkSellQty = 0;
                                }
                            }
                            foreach (OptionData data in Common.optionDatasPut)
                            {
                                if (dict_symbol_workBuyQty.ContainsKey(data.Symbol))
                                {
                                    data.WorkBuyQty = dict_symbol_workBuyQty[data.Symbol];
                                }
                                else
                                {
                                    data.WorkBuyQty = 0;
                                }
                                if (dict_symbol_workSellQty.ContainsKey(data.Symbol))
                                {
                                    data.WorkSellQty = dict_symbol_workSellQty[data.Symbol];
                                }
                                else
                                {
                                    data.WorkSellQty = 0;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                })).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Estimates one underlying price by averaging the put-call parity value over matched
        /// strikes: (call - put) * e^(r*t) + strike. list_call and list_put are paired by index,
        /// and list_put must have at least as many items as list_call. Empty lists return 0.
        /// </summary>
        public decimal FindTargetPrice(List<OptionData> list_call, List<OptionData> list_put)
        {
            decimal target_price = 0.0m;
            decimal total_price = 0.0m;
            for (int i = 0; i < list_call.Count; i++)
            {
                OptionData call = list_call[i];
                OptionData put = list_put[i];
                // TradePrice
                decimal call_price = 0.0m;
                decimal.TryParse(call.TradingPrice, out call_price);
                if (call_price == 0.0m)
                {
                    decimal bid = 0.0m;
                    decimal ask = 0.0m;
                    decimal.TryParse(call.Bid, out bid);
                    decimal.TryParse(call.Ask, out ask);
                    if (bid != 0.0m && ask != 0.0m)
                    {
                        call_price = (bid + ask) / 2.0m;
                    }
                    else
                    {
                        decimal.TryParse(call.ReferencePrice, out call_price);
                    }
                }
                decimal put_price = 0.0m;
                // The put price is taken in the same order.
                decimal.TryParse(put.TradingPrice, out put_price);
                if (put_price == 0.0m)
                {
                    decimal bid = 0.0m;
                    decimal ask = 0.0m;
                    decimal.TryParse(put.Bid, out bid);
                    decimal.TryParse(put.Ask, out ask);
                    if (bid != 0.0m && ask != 0.0m)
                    {
                        put_price = (bid + ask) / 2.0m;
                    }
                    else
                    {
                        decimal.TryParse(put.ReferencePrice, out put_price);
                    }
                }
                // t comes from Common.CalcTime of the selected left days, and r is the shared
                // market rate. Both are the same for every pair, so the growth factor is the same
                // each time round the loop.
                double t = Common.CalcTime(Common.select_left_day);
                double r = Common.market_rate;
                // Example: call 120, put 80, strike 10000, r 0.02, t 0.1 give 40 * e^0.002 (about
                // 1.002) + 10000, about 10040.08. This value is added to the total and divided by
                // the pair count below.
                total_price += (call_price - put_price) * (decimal)Math.Exp(r * t) + call.StrikePrice;
            }
            if (list_call.Count != 0)
            {
                target_price = total_price / list_call.Count;
            }
            return target_price;
        }
        /// <summary>
        /// Marks where the high and low prices fall on the strike ladder. A price equal to a strike
        /// lights that row's second marker. A price between two strikes lights the upper row's
        /// first marker for the high and the lower row's second marker for the low. Prices beyond
        /// either end mark the end row.
        /// </summary>
        public void SetHighLowPrice(decimal high, decimal low)
        {
            try
            {
                // Every marker is hidden first, in parallel over a snapshot of the rows, so marks
                // from the previous high/low never remain.
                Parallel.ForEach(Common.dict_priceDatas.Values.ToList(), priceData =>
                {
                    priceData.HighVisibility1 = Visibility.Collapsed;
                    priceData.HighVisibility2 = Visibility.Collapsed;
                    priceData.LowVisibility1 = Visibility.Collapsed;
                    priceData.LowVisibility2 = Visibility.Collapsed;
                });

                // A zero or negative high or low leaves all markers hidden.
                if ((high <= 0.0m) || (low <= 0.0m))
                {
                    return;
                }
                // setHigh and setLow are set only on the between-strikes and out-of-range
                // branches. An exact match does not set them, so the loop keeps scanning after an
                // exact hit.
                bool setHigh = false;
                bool setLow = false;
                for (int i = 0; i < Common.list_price.Count; i++)
                {
                    decimal price = Common.list_price[i];
                    // The checks treat list_price as ascending. Example: strikes 100, 105, 110 and
                    // high 107; at index 1, 105 < 107 < 110, so row 110 gets HighVisibility1.
                    if (price == high)  // 一定會有最高與最低
                    {
                        Common.dict_priceDatas[price].HighVisibility2 = Visibility.Visible;
                    }
                    else if (i == 0)
                    {
                        if (high < price)
                        {
                            Common.dict_priceDatas[price].HighVisibility1 = Visibility.Visible;
                            setHigh = true;
                        }
                    }
                    else if (i == Common.list_price.Count - 1)  // 最後一個
                    {
                        if (price < high)
                        {
                            Common.dict_priceDatas[price].HighVisibility2 = Visibility.Visible;
                            setHigh = true;
                        }
                    }
                    else
                    {
                        // The between case uses the next strike, so it runs only for indexes that
                        // have a following element. Indexes 0 and Count-1 are handled above.
                        decimal next_price = Common.list_price[i + 1];
                        if (price < high && high < next_price)
                        {
                            Common.dict_priceDatas[next_price].HighVisibility1 = Visibility.Visible;
                            setHigh = true;
                        }
                    }
                    // The low checks follow the same pattern. With strikes 100, 105, 110 and low
                    // 107, index 1 gives 105 < 107 < 110, so row 105 gets LowVisibility2, the
                    // marker under the lower neighbour.
                    if (price == low)
                    {
                        Common.dict_priceDatas[price].LowVisibility2 = Visibility.Visible;
                    }
                    else if (i == 0)
                    {
                        if (low < price)
                        {
                            Common.dict_priceDatas[price].LowVisibility1 = Visibility.Visible;
                            setLow = true;
                        }
                    }
                    else if (i == Common.list_price.Count - 1)  // 最後一個
                    {
                        if (price < low)
                        {
                            Common.dict_priceDatas[price].LowVisibility2 = Visibility.Visible;
                            setLow = true;
                        }
                    }
                    else
                    {
                        decimal next_price = Common.list_price[i + 1];
                        if (price < low && low < next_price)
                        {
                            Common.dict_priceDatas[price].LowVisibility2 = Visibility.Visible;
                            setLow = true;
                        }
                    }
                    // Stops early once both a high and a low marker have been placed by the
                    // between-strikes or out-of-range branches.
                    if (setHigh && setLow)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
