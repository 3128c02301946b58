/*
 * Handles clicks and scrolling on a grid of PositionData rows. It opens the order, exercise and
 * settings windows and runs a shared popup filter for the product, account and currency columns.
 * Clicking a filter icon sets filter_type, rebuilds the popup's checkbox rows and, if the popup
 * was closed, snapshots the committed list into its matching temp list. Checkbox clicks edit the
 * committed list directly; OK commits, restyles the column header and calls SetFilter and
 * AddQueue_PositionDataSumChange, while Cancel copies the snapshot back. The other handlers record
 * expander state, shift group-row toggles on horizontal scroll and store the chosen sum currency
 * in Common.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using I4Framework;
using System.Windows.Media;
using TCoreAPI;
using System.Windows.Media.Animation;
using System.Linq;
using FastOrderBox;
using System.Diagnostics;
using System.Windows.Threading;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        #region 事件函式

        /// <summary>
        /// 開啟交易視窗
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The handler is shared by grids that tell their action apart only through Tag, so
                // a sender that is not a Grid, or a Grid without a Tag, does nothing.
                Grid gd = sender as Grid;
                
                if (null != gd && null != gd.Tag)
                {
                    // The current grid selection is read, not the clicked row; when nothing is
                    // selected or the item is not a PositionData, null is passed on to
                    // ShowOrderBox unchanged.
                    PositionData OP_Order = (this.myDataGrid.SelectedItem as PositionData);
                    // Tag "1" calls ShowOrderBox with 2 as its second argument and Tag "2" with 1;
                    // any other Tag value falls through and nothing opens.
                    if(gd.Tag.ToString() == "1")
                    {
                        this.ShowOrderBox(OP_Order, 2, 0);
                    }
                    else if (gd.Tag.ToString() == "2")
                    {
                        this.ShowOrderBox(OP_Order, 1, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every handler in this file ends the same way: the exception's message and stack
                // trace are logged as an error and the exception is not rethrown, so a failed
                // click ends quietly.
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 開啟交易視窗
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;

                // Button counterpart of the Grid handler above, with the same Tag-to-argument
                // mapping, so either control opens the same order window for the selected row.
                if (null != btn && null != btn.Tag)
                {
                    PositionData OP_Order = (this.myDataGrid.SelectedItem as PositionData);
                    if (btn.Tag.ToString() == "1")
                    {
                        this.ShowOrderBox(OP_Order, 2, 0);
                    }
                    else if (btn.Tag.ToString() == "2")
                    {
                        this.ShowOrderBox(OP_Order, 1, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 行權
        /// </summary>
        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                // The position comes from the image's own Tag, not from the grid selection, so the
                // icon acts on the row it sits in.
                PositionData pd = img.Tag as PositionData;
                // Only a strictly positive CanExerciseQty opens the exercise window; zero or a
                // negative value logs a warning with the symbol and quantity and shows a
                // DialogWindow instead.
                if (pd.CanExerciseQty > 0)
                {
                    // 開啟行權視窗
                    ExerciseWindow win = new ExerciseWindow(pd);
                    // ShowDialog blocks until the exercise window closes, so this handler returns
                    // only after the user is done with it.
                    win.ShowDialog();
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.Warn, this, new string[] { "[Image_MouseLeftButtonUp_positive] 可行权数量不足 Symbol=" + pd.Symbol + " CanExerciseQty=" + pd.CanExerciseQty });
                    // The dialog is owned by the application's main window, so WPF keeps it above
                    // that window while it is open.
                    DialogWindow win = new DialogWindow(10, true);
                    win.Owner = System.Windows.Application.Current.MainWindow;
                    win.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 棄權
        /// </summary>
        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                // As in the exercise handler, the row comes from the image's Tag.
                PositionData pd = img.Tag as PositionData;

                // With no check on quantity, this writes the same warning text as the exercise
                // handler's else branch and shows the same DialogWindow.
                Func.SystemLogger(Define.LogStatus.Warn, this, new string[] { "[Image_MouseLeftButtonUp_negative] 可行权数量不足 Symbol=" + pd.Symbol+ " CanExerciseQty=" + pd.CanExerciseQty }); ;

                DialogWindow win = new DialogWindow(10, true );
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Rebuilds the popup's list of checkboxes for the column named by the clicked icon's Tag
        /// ("product", "account" or "currency") and opens the popup if it is closed; an icon
        /// without a Tag only re-anchors the popup and empties its list.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;

                // The popup is anchored to the icon that was clicked, so it appears beside the
                // column being filtered.
                this.floatingFilter.PlacementTarget = img;
                // The list is emptied on every click, so each click, even on the same icon,
                // rebuilds every row from the current lists and positions.
                this.stackPanel_product.Children.Clear();

                if (img.Tag != null) //目前做控管: 篩選的欄位都需要設定Tag
                {
                    // filter_type is the state that checkBox_Click, the select-all box, OK and
                    // Cancel all read to decide which of the three lists they work on.
                    this.filter_type = img.Tag.ToString(); //更改篩選欄位時，要同步改變filter_type
                    if (this.filter_type == "product") //產品名稱
                    {
                        #region 產品名稱篩選

                        // Sorting in place keeps the committed symbols alphabetical, and they are
                        // listed first, already checked, so the user can untick them.
                        this.list_filter_symbol.Sort();
                        // Holds symbols of displayed positions that are not yet in the filter; it
                        // is local to this click and rebuilt every time.
                        List<string> list_symbol_candidate = new List<string>();

                        //先顯示出已經被選擇過的產品名稱，為了讓使用者能夠取消選擇
                        foreach (string m_symbol in this.list_filter_symbol) 
                        {
                            // Each row is a horizontal StackPanel whose first child is its
                            // CheckBox; checkBox_Click and checkBox_filterAll_Click read
                            // Children[0] and depend on that layout.
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            // The raw symbol goes in Tag, and that is what checkBox_Click adds to
                            // or removes from the list; Content is only display text.
                            cb.Tag = m_symbol;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += this.checkBox_Click;

                            string priceAdjustmentFactor = "";
                            priceAdjustmentFactor = TCoreAPI.Util.GetInstrumentInfo(m_symbol).SetPRIADJ;

                            // The checkbox shows the product display name from TCoreAPI rather
                            // than the raw symbol.
                            cb.Content = TCoreAPI.Util.GetProductShowName(m_symbol);

                            string symbolName = TCoreAPI.Util.GetSymbolName(m_symbol);
                            // The symbol name is appended in parentheses only when it is non-empty
                            // and the symbol starts with "TC.S"; other symbols show the product
                            // name alone.
                            if (!String.IsNullOrEmpty(symbolName) && m_symbol.StartsWith("TC.S"))
                            {
                                cb.Content += ("(" + symbolName + ")");
                            }

                            // Under the "Dark" theme the text uses the DataGridFG resource brush;
                            // under any other theme the checkbox keeps its default foreground.
                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            this.stackPanel_product.Children.Add(sp);
                        }

                        //目前在顯示的持倉產品名稱
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            if (pd.IsShow)//目前畫面在顯示的持倉
                            {
                                // A symbol becomes a candidate only if it is not already filtered,
                                // the current groupID has an entry in dict_groupID_showAcc, that
                                // entry contains the position's "BrokerID-Account" key (for
                                // example "B1-123"), and the symbol is not already a candidate.
                                if (!this.list_filter_symbol.Contains(pd.Symbol) && //篩選清單中無此產品
                                   Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) &&
                                   Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pd.BrokerID + "-" + pd.Account) && //目前帳戶
                                   !list_symbol_candidate.Contains(pd.Symbol))
                                { //目前畫面在顯示的持倉產品沒出現過
                                    list_symbol_candidate.Add(pd.Symbol);
                                }
                            }
                        }

                        // Candidates are sorted on their own, so the popup shows checked symbols
                        // alphabetically and then unchecked ones alphabetically.
                        list_symbol_candidate.Sort();

                        //顯示目前在畫面中顯示的持倉產品名稱
                        foreach (string m_symbol in list_symbol_candidate) 
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            // Candidate rows are built like the committed ones but left unchecked,
                            // and they join the filter only when clicked.
                            CheckBox cb = new CheckBox();
                            cb.Tag = m_symbol;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += this.checkBox_Click;

                            string priceAdjustmentFactor = "";
                            priceAdjustmentFactor = TCoreAPI.Util.GetInstrumentInfo(m_symbol).SetPRIADJ;

                            cb.Content = TCoreAPI.Util.GetProductShowName(m_symbol);

                            string symbolName = TCoreAPI.Util.GetSymbolName(m_symbol);
                            if (!String.IsNullOrEmpty(symbolName) && m_symbol.StartsWith("TC.S"))
                            {
                                cb.Content += ("(" + symbolName + ")");
                            }

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            this.stackPanel_product.Children.Add(sp);
                        }

                        // The snapshot of the committed selection is taken only when the popup
                        // goes from closed to open, and Cancel restores the committed list from
                        // it. While the popup stays open, this temp list keeps the snapshot taken
                        // when it opened.
                        if (!this.floatingFilter.IsOpen)
                        {
                            // The snapshot block runs only on the closed-to-open transition; a
                            // click while the popup is open rebuilds the rows but keeps the
                            // earlier snapshot.
                            this.floatingFilter.IsOpen = true;
                            // The select-all checkbox is relabelled from a resource string for
                            // this column each time the popup opens.
                            this.checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();

                            //待取消選擇的清單 = 篩選清單
                            this.list_filter_symbol_temp.Clear();
                            foreach (string m_symbol in this.list_filter_symbol)
                            {
                                this.list_filter_symbol_temp.Add(m_symbol);
                            }
                        }

                        #endregion
                    }
                    else if (this.filter_type == "account")//帳戶名稱
                    {
                        #region 帳戶名稱篩選

                        // Committed account keys are sorted and listed first, checked, just like
                        // symbols.
                        this.list_filter_brokerAcc.Sort();
                        List<string> list_brokerAcc_candidate = new List<string>();

                        //先顯示出已經被選擇過的帳戶名稱，為了讓使用者能夠取消選擇
                        foreach (string m_broken in this.list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            // Tag holds the raw "BrokerID-Account" key that the account filter
                            // list stores.
                            cb.Tag = m_broken;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += this.checkBox_Click;

                            TextBlock txtblock = new TextBlock();

                            // For display, the first dash-separated part is replaced by the
                            // broker's name and the rest is joined back with dashes; for example
                            // "B1-123-X" shows as GetBrokerName("B1") + "-123-X", and a key with
                            // no dash is shown unchanged.
                            string[] acc = m_broken.Split('-');
                            if (acc.Length > 1)
                            {
                                string brokerId = acc[0];
                                string broker_name = TCoreAPI.Util.GetBrokerName(brokerId);
                                string account_info = broker_name;
                                for (int i = 1; i < acc.Length; i++)
                                {
                                    account_info += ("-" + acc[i]);
                                }
                                txtblock.Text = account_info;
                            }
                            else {
                                txtblock.Text = m_broken;
                            }

                            // A TextBlock is used as Content rather than a plain string.
                            cb.Content = txtblock;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            this.stackPanel_product.Children.Add(sp);
                        }

                        //目前在顯示的持倉帳戶名稱
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            // The key is built for every position, shown or not, but only
                            // positions with IsShow are considered.
                            string m_broken = pd.BrokerID + "-" + pd.Account;

                            if (pd.IsShow)//目前畫面在顯示的持倉
                            {
                                // Same four checks as the product branch, except that the
                                // candidate value is the account key itself.
                                if (!this.list_filter_brokerAcc.Contains(m_broken) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(m_broken) && !list_brokerAcc_candidate.Contains(m_broken))
                                { //目前畫面在顯示的持倉帳戶名稱沒出現過
                                    list_brokerAcc_candidate.Add(m_broken);
                                }
                            }
                        }

                        // Unchecked account candidates are sorted and follow the checked ones.
                        list_brokerAcc_candidate.Sort();

                        //顯示目前在畫面中顯示的持倉帳戶名稱
                        foreach (string m_broken in list_brokerAcc_candidate)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = m_broken;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += this.checkBox_Click;

                            TextBlock txtblock = new TextBlock();

                            // Same display conversion as for committed accounts: broker name
                            // first, then the remaining dash-separated parts.
                            string[] acc = m_broken.Split('-');
                            if (acc.Length > 1)
                            {
                                string brokerId = acc[0];
                                string broker_name = TCoreAPI.Util.GetBrokerName(brokerId);
                                string account_info = broker_name;
                                for (int i = 1; i < acc.Length; i++)
                                {
                                    account_info += ("-" + acc[i]);
                                }
                                txtblock.Text = account_info;
                            }
                            else
                            {
                                txtblock.Text = m_broken;
                            }

                            cb.Content = txtblock;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            this.stackPanel_product.Children.Add(sp);
                        }

                        // Same closed-to-open guard as the product branch, here for
                        // list_filter_brokerAcc_temp.
                        if (!this.floatingFilter.IsOpen)
                        {
                            this.floatingFilter.IsOpen = true;
                            this.checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();

                            //待取消選擇的清單 = 篩選清單
                            this.list_filter_brokerAcc_temp.Clear();
                            foreach (string m_broker in this.list_filter_brokerAcc)
                            {
                                this.list_filter_brokerAcc_temp.Add(m_broker);
                            }
                        }

                        #endregion
                    }
                    else if (this.filter_type == "currency") //貨幣幣值
                    {
                        #region 貨幣幣值

                        // Committed currencies are sorted and listed first, checked.
                        this.list_filter_currency.Sort();
                        List<string> list_currency_candidate = new List<string>();

                        //先顯示出已經被選擇過的貨幣幣值，為了讓使用者能夠取消選擇
                        foreach (string m_currency in this.list_filter_currency)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = m_currency;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += this.checkBox_Click;

                            // Currency codes are shown as they are, with no lookup.
                            cb.Content = m_currency;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            this.stackPanel_product.Children.Add(sp);
                        }

                        //目前在顯示的貨幣幣值
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            // The currency value filtered on is the position's CurrencyToClient.
                            string m_currency = pd.CurrencyToClient;
                            if (pd.IsShow)//目前畫面在顯示的持倉
                            {
                                // A currency is offered only if its position is shown, is not
                                // already filtered, belongs to an account in the current group's
                                // shown set and is not already a candidate.
                                if (!this.list_filter_currency.Contains(m_currency) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pd.BrokerID + "-" + pd.Account) && !list_currency_candidate.Contains(m_currency))
                                { //目前畫面在顯示的貨幣幣值沒出現過
                                    list_currency_candidate.Add(m_currency);
                                }
                            }
                        }

                        // Unchecked currency candidates are sorted and follow the checked ones.
                        list_currency_candidate.Sort();

                        //顯示目前在畫面中顯示的貨幣幣值
                        foreach (string m_currency in list_currency_candidate)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = m_currency;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += this.checkBox_Click;

                            cb.Content = m_currency;


                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            this.stackPanel_product.Children.Add(sp);
                        }
                        // Same closed-to-open guard, here snapshotting list_filter_currency into
                        // its temp list.
                        if (!this.floatingFilter.IsOpen)
                        {
                            this.floatingFilter.IsOpen = true;
                            // This resource key is the same one btn_filter_ok_Click compares
                            // against column headers to find the currency column.
                            this.checkBox_filterAll.Content = Func.GetResource("PositionReport.k42", "").ToString();

                            //待取消選擇的清單 = 篩選清單
                            this.list_filter_currency_temp.Clear();
                            foreach (string m_currency in this.list_filter_currency)
                            {
                                this.list_filter_currency_temp.Add(m_currency);
                            }
                        }

                        #endregion
                    }
                }
            


             // Marking the mouse event handled stops it routing further up the element tree; it is
             // set even when the icon has no Tag, but not when an exception skips to the catch.
             e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 產品勾選
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Called for every row checkbox built above; its Tag holds the raw value for the
                // list named by filter_type.
                CheckBox cb = sender as CheckBox;

                if (cb.Tag != null)
                {
                    #region 更新篩選清單
                    // Changes go straight into the committed list while the popup is open, which
                    // is why an open-time snapshot is needed for Cancel to undo them.
                    if (this.filter_type == "product")
                    {
                        string m_symbol = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            // The Contains check keeps each list free of duplicates, and a value
                            // is removed only if present, so repeated clicks cannot corrupt the
                            // list.
                            if (!this.list_filter_symbol.Contains(m_symbol))
                            {
                                this.list_filter_symbol.Add(m_symbol);
                            }
                        }
                        else if (this.list_filter_symbol.Contains(m_symbol))
                        {
                            this.list_filter_symbol.Remove(m_symbol);
                        }
                    }
                    else if (this.filter_type == "account")
                    {
                        string m_broker = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!this.list_filter_brokerAcc.Contains(m_broker))
                            {
                                this.list_filter_brokerAcc.Add(m_broker);
                            }
                        }
                        else if (this.list_filter_brokerAcc.Contains(m_broker))
                        {
                            this.list_filter_brokerAcc.Remove(m_broker);
                        }
                    }
                    else if (this.filter_type == "currency")
                    {
                        string m_currency = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!this.list_filter_currency.Contains(m_currency))
                            {
                                this.list_filter_currency.Add(m_currency);
                            }
                        }
                        else if (this.list_filter_currency.Contains(m_currency))
                        {
                            this.list_filter_currency.Remove(m_currency);
                        }
                    }
                    #endregion

                    #region 檢驗是否應該選擇「全選」
                    // Select-all ends up checked exactly when no row is unchecked; with no rows at
                    // all the loop never runs and it becomes checked.
                    bool bl = true;
                    foreach (StackPanel sp in this.stackPanel_product.Children)
                    {
                        // Relies on each row's first child being its CheckBox, as the popup
                        // builder arranges.
                        CheckBox cb_check = sp.Children[0] as CheckBox;
                        if(cb_check.IsChecked == false)
                        {
                            bl = false;
                            break;
                        }
                    }

                    if(bl)
                    {
                        this.checkBox_filterAll.IsChecked = true;
                    }
                    else
                    {
                        this.checkBox_filterAll.IsChecked = false;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 离开DataGrid焦点
        /// </summary>
        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// 產品篩選 - OK
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            // Logs which filter column is being committed before anything changes.
            Logger.Debug(this, "[btn_filter_ok_Click] filter_type=" + this.filter_type);

            try
            {
                // The popup closes first; the rest only commits and restyles.
                this.floatingFilter.IsOpen = false;
                if (this.filter_type == "product")
                {
                    #region 產品名稱篩選
                    // Emptying the snapshot means the current list, as edited by the checkboxes,
                    // is now the committed filter.
                    this.list_filter_symbol_temp.Clear();

                    Logger.Debug(this, "[btn_filter_ok_Click] list_filter_symbol=" + String.Join(",", list_filter_symbol));

                    // A non-empty symbol filter gives the header the "…Style2" variant and an
                    // empty one the plain style; the "Dark" theme uses the "_white" variant of
                    // either.
                    if (this.list_filter_symbol.Count > 0)
                    {
                        Style style_head_productName = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_head_productName = this.Resources["ProductColumnHeaderStyle2_white"] as Style;
                        }
                        // The product column is taken by position as index 4, so reordering the
                        // grid's columns would restyle a different header.
                        this.myDataGrid.Columns[4].HeaderStyle = style_head_productName; //修改標頭樣式
                    }
                    else
                    {
                        Style style_head_productName = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_head_productName = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        }
                        this.myDataGrid.Columns[4].HeaderStyle = style_head_productName;
                    }

                    #endregion
                }
                else if (this.filter_type == "account") 
                {
                    #region 帳戶名稱篩選
                    this.list_filter_brokerAcc_temp.Clear();

                    // Logs the committed account keys as a comma-joined list.
                    Logger.Debug(this, "[btn_filter_ok_Click] list_filter_brokerAcc=" + String.Join(",", list_filter_brokerAcc));

                    if (this.list_filter_brokerAcc.Count > 0)
                    {
                        Style style_head_brokerAcc = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_head_brokerAcc = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }
                        // The account column is taken by position as index 3, with the same
                        // non-empty/empty and theme choice as for products.
                        this.myDataGrid.Columns[3].HeaderStyle = style_head_brokerAcc; //修改標頭樣式
                    }
                    else
                    {
                        Style style_head_brokerAcc = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style_head_brokerAcc = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        this.myDataGrid.Columns[3].HeaderStyle = style_head_brokerAcc;
                    }

                    #endregion
                }
                else if (this.filter_type == "currency") //貨幣幣值
                {
                    #region 貨幣幣值

                    this.list_filter_currency_temp.Clear();

                    Logger.Debug(this, "[btn_filter_ok_Click] list_filter_currency=" + String.Join(",", list_filter_currency));

                    if (this.list_filter_currency.Count > 0)
                    {
                        // The currency column has no fixed index; it is found as the first
                        // DataGridTextColumn whose header text equals the resource string used for
                        // the popup's select-all label.
                        foreach (object cols in this.myDataGrid.Columns)
                        {
                            DataGridTextColumn dcol = cols as DataGridTextColumn;

                            // A column that is not a DataGridTextColumn, or whose header differs
                            // from that text, is skipped, so if no header matches no style
                            // changes.
                            if (dcol != null && dcol.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style style_head_currency = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style_head_currency = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                }
                                dcol.HeaderStyle = style_head_currency;
                                break;
                            }

                        }
                    }
                    else
                    {
                        // The empty-filter path searches the same way and restores the plain
                        // currency header style.
                        foreach (object cols in this.myDataGrid.Columns)
                        {
                            DataGridTextColumn dcol = cols as DataGridTextColumn;

                            if (dcol != null && dcol.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style style_head_currency = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style_head_currency = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                }
                                dcol.HeaderStyle = style_head_currency;
                                break;
                            }

                        }
                    }

                    #endregion
                }

                // The clear button depends on all three lists, not only the one just committed: it
                // stays visible while any filter holds at least one value.
                if (this.list_filter_currency.Count == 0 && this.list_filter_symbol.Count == 0 && this.list_filter_brokerAcc.Count == 0)
                {
                    this.btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.btn_clearFilter.Visibility = Visibility.Visible;
                }

                // OK is the only place in this file that calls SetFilter and queues the sum
                // update, so checkbox edits reach the grid only when OK is pressed.
                this.SetFilter(null);
                this.AddQueue_PositionDataSumChange();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 選擇「全選」
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            // By the time Click fires, WPF has already toggled IsChecked, so the branch below
            // reads the new state.
            try
            {
                //全選
                if (this.checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel sp in this.stackPanel_product.Children)
                    {
                        // Each row's first child is its CheckBox; rows without one are skipped.
                        CheckBox cb = sp.Children[0] as CheckBox;

                        if(cb != null)
                        {
                            cb.IsChecked = true;
                            // Whatever the filter type, the Tag holds the raw value for that list;
                            // the variable name is shared by all three branches.
                            string m_symbol = cb.Tag.ToString();

                            // Every listed value is added to the list for the current filter_type
                            // if missing, so checked committed rows and unchecked candidates all
                            // end up filtered.
                            if (this.filter_type == "product")
                            {
                                if (!this.list_filter_symbol.Contains(m_symbol))
                                {
                                    this.list_filter_symbol.Add(m_symbol);
                                }
                            }
                            else if(this.filter_type =="account")
                            {
                                if(!this.list_filter_brokerAcc.Contains(m_symbol))
                                {
                                    this.list_filter_brokerAcc.Add(m_symbol);
                                }
                            }
                            else if (this.filter_type == "currency")
                            {
                                if (!this.list_filter_currency.Contains(m_symbol))
                                {
                                    this.list_filter_currency.Add(m_symbol);
                                }
                            }

                        }
                    }
                }
                else//取消全選
                {
                    // Clearing the whole list matches unticking every row, because every committed
                    // value for the current filter_type is listed in the popup.
                    if (this.filter_type == "product")
                    {
                        this.list_filter_symbol.Clear();
                    }
                    else if(this.filter_type == "account")
                    {
                        this.list_filter_brokerAcc.Clear();
                    }
                    else if (this.filter_type == "currency")
                    {
                        this.list_filter_currency.Clear();
                    }

                    // The row checkboxes are unticked after the list is cleared, so the display
                    // matches the emptied list.
                    foreach (StackPanel sp in this.stackPanel_product.Children)
                    {
                        CheckBox cb = sp.Children[0] as CheckBox;

                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 產品篩選 - Cancel
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Replaces the committed list with the snapshot taken when the popup opened,
                // undoing every checkbox and select-all change made since.
                if (this.filter_type == "product")
                {
                    this.list_filter_symbol.Clear();

                    foreach (string m_symbol in this.list_filter_symbol_temp)
                    {
                        this.list_filter_symbol.Add(m_symbol);
                    }
                }
                else if (this.filter_type == "account")
                {
                    // Same restore for account keys from list_filter_brokerAcc_temp.
                    this.list_filter_brokerAcc.Clear();

                    foreach (string m_broker in this.list_filter_brokerAcc_temp)
                    {
                        this.list_filter_brokerAcc.Add(m_broker);
                    }
                }
                else if (this.filter_type == "currency")
                {
                    // Same restore for currencies from list_filter_currency_temp.
                    this.list_filter_currency.Clear();

                    foreach (string m_currency in this.list_filter_currency_temp)
                    {
                        this.list_filter_currency.Add(m_currency);
                    }
                }

                // Closing without SetFilter or a header restyle leaves the grid as last applied by
                // OK.
                this.floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {}
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Records this expander's open state in IsExpandConverter.dict under its Tag text; the
            // indexer adds a missing key or overwrites an existing one, and an expander without a
            // Tag records nothing.
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string tag = expander.Tag.ToString();
                Converter.IsExpandConverter.dict[tag] = true;
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Counterpart of Expander_Expanded, storing false under the same Tag key.
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string tag = expander.Tag.ToString();
                Converter.IsExpandConverter.dict[tag] = false;
            }
        }

        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Reacts only while the grid is grouped and only to horizontal scrolling;
            // vertical-only changes report a HorizontalChange of 0 and are ignored.
            DataGrid header = (DataGrid)sender;
            if (header.IsGrouping && e.HorizontalChange != 0)
            {
                // The absolute HorizontalOffset, not the change, is passed down, so each call sets
                // margins from scratch and does not add them up.
                TraverseVisualTree(header, e.HorizontalOffset);
            }
        }

        /// <summary>
        /// 將水平位移應用在grouprow
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="offset"></param>
        private void TraverseVisualTree(DependencyObject reference, double offset)
        {
            // Walks the visual tree depth first; a node with no children ends that branch.
            int count = VisualTreeHelper.GetChildrenCount(reference);

            if (count == 0)
                return;

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(reference, i);
                // CheckBox derives from ToggleButton, so it is excluded explicitly; only other
                // ToggleButtons are moved.
                if (child is ToggleButton)
                {
                    if (!(child is CheckBox))
                    {
                        ToggleButton tb = (ToggleButton)child;
                        // The left margin is set to the scroll offset; for example, scrolling
                        // right by 120 gives a margin of 120, moving the toggle right by as much
                        // as the content moved left.
                        tb.Margin = new Thickness(offset, 0, 0, 0);
                    }
                }
                else
                    TraverseVisualTree(child, offset);
            }
        }

        private void Cbx_Currency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection, the currency is reset to an empty string and the sums are
                // queued again.
                if (Cbx_Currency.SelectedItem != null)
                {
                    String str = Cbx_Currency.SelectedItem.ToString();
                    if (str != null)
                    {
                        // Selecting the currency already in use returns early, so an unchanged
                        // value never queues a sum recalculation.
                        if (Common.PositionnCurreccy == str.ToString()) {
                            return;
                        }
                        // The new selection is stored in the shared Common.PositionnCurreccy
                        // before the sum update is queued.
                        Common.PositionnCurreccy = str.ToString();
                    }
                    else
                    {
                        Common.PositionnCurreccy = "";
                    }
                    AddQueue_PositionDataSumChange();
                }
                else {
                    Common.PositionnCurreccy = "";
                    AddQueue_PositionDataSumChange();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 持倉設定 - 整併單
        /// </summary>
        private void Btn_assemble_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The settings window is built with this control's m_broker_acc value.
                PositionAssembleSettingWindow settingWin = new PositionAssembleSettingWindow(this.m_broker_acc);
                // Window.GetWindow returns null when the control is not hosted in a window; the
                // main window then becomes the owner.
                Window win = Window.GetWindow(this);

                if (win == null)
                    settingWin.Owner = System.Windows.Application.Current.MainWindow;
                else
                    settingWin.Owner = win;

                // The settings window is modal, so this handler returns only after it closes.
                settingWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
    }
}
