/*
 * Code-behind for a price-ladder order widget. It sizes a grid of price rows to the control's
 * height, fills those rows with prices around a centre price, and turns clicks on bid or ask cells
 * into plain or spread orders. It also sets the order quantity from trade preferences and builds
 * the options context menu. Most methods share QuoteDataGridItemsSource, nGridDataCount and
 * nCenterPrice, and re-centre through the same sequence: UpdateListPriceUnit,
 * UpdateBidAskList_Greeks_Color, UpdateBidAskGrid, then UpdatePriceListData. ResetData builds the
 * rows first and sets alreadyResetData when it finishes; the shrink path of ChangeSize waits for
 * that flag. Exceptions are logged through commonLogs instead of being thrown to WPF.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FlashOrderBox.DataModels;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        ///     委託選項下拉選單
        /// </summary>
        private void Menu_Opened(object sender, RoutedEventArgs e)
        {
            // Rebuilds the menu each time it opens, from the items held in list_menuItem, so the
            // menu always matches that list's order. If sender is not a ContextMenu, the Clear
            // call throws, and the error is caught and logged below.
            try
            {
                var contextMenu = sender as ContextMenu;
                // Only this menu is cleared; items still parented by another ContextMenu are
                // detached inside the loop.
                contextMenu.Items.Clear();

                var ss = list_menuItem;
                foreach (var item in ss)
                {
                    var menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        // A WPF element can have only one logical parent, and adding one that
                        // still has a parent throws. Each item is therefore first removed from
                        // whichever ContextMenu owns it.
                        var parent = menuItem.Parent as ContextMenu;
                        if (parent != null)
                        {
                            parent.Items.Remove(menuItem);
                        }

                        // An item whose parent is not a ContextMenu, such as a submenu, keeps that
                        // parent, so it is skipped here rather than added.
                        if (menuItem.Parent == null)
                        {
                            contextMenu.Items.Add(menuItem);
                        }
                    }
                    else
                    {
                        // Separators get the same detach-then-add treatment as MenuItems. Other
                        // element types in list_menuItem are ignored.
                        var separator = item as Separator;
                        if (separator != null)
                        {
                            var parent = separator.Parent as ContextMenu;
                            if (parent != null)
                            {
                                parent.Items.Remove(separator);
                            }

                            if (separator.Parent == null)
                            {
                                contextMenu.Items.Add(separator);
                            }
                        }
                    }
                }

                // The greeks entry is shown when no symbol info is loaded yet, or when the symbol
                // starts with "TC.O". Any other symbol hides it.
                if (m_symbolInfoBase != null)
                {
                    if (m_symbolInfoBase.Symbol.StartsWith("TC.O"))
                    {
                        menuItem_greeks.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        menuItem_greeks.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    menuItem_greeks.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void Item3_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the checked state of this menu item onto the MenuItem stored in its Tag,
            // then runs the shared Item_Click logic on that target. A null Tag does nothing.
            var menuItem = sender as MenuItem;

            if (menuItem.Tag != null)
            {
                var iChild = menuItem.Tag as MenuItem;

                iChild.IsChecked = menuItem.IsChecked;
                // Passes the target item as sender and null event args, so Item_Click must not
                // read its RoutedEventArgs.
                Item_Click(iChild, null);
            }
        }

        private void Item2_Click(object sender, RoutedEventArgs e)
        {
            // Same forwarding as Item3_Click: copies IsChecked onto the Tag's MenuItem and calls
            // Item_Click on it.
            var menuItem = sender as MenuItem;

            if (menuItem.Tag != null)
            {
                var iChild = menuItem.Tag as MenuItem;
                iChild.IsChecked = menuItem.IsChecked;
                Item_Click(iChild, null);
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the number setter's operating type matters here. The six
            // quick-quantity buttons then have their captions recomputed for set mode versus the
            // other mode.
            if ((e.PropertyName == "NumberSetterOperatingType"))
            {
                // Set mode is the Set enum value; every other operating type counts as not set
                // mode for CheckNumberButtonContent.
                var isSetMode = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set;
                btn_1.Content = CheckNumberButtonContent(isSetMode, btn_1.Content);
                btn_5.Content = CheckNumberButtonContent(isSetMode, btn_5.Content);
                btn_10.Content = CheckNumberButtonContent(isSetMode, btn_10.Content);
                btn_20.Content = CheckNumberButtonContent(isSetMode, btn_20.Content);
                btn_50.Content = CheckNumberButtonContent(isSetMode, btn_50.Content);
                btn_100.Content = CheckNumberButtonContent(isSetMode, btn_100.Content);
            }
        }

        private void SettingFontSize()
        {
            // FontSizeConverter accepts plain numbers or unit strings. For example, "12" gives 12,
            // and "12pt" gives 16 device-independent units. An unparsable setting throws out of
            // this method.
            m_fontSize = (double)new System.Windows.FontSizeConverter().ConvertFrom(FastOrderBox_DataGridFontSize);
        }

        private void ChangeSize()
        {
            // Recomputes how many price rows fit the grid, then grows or trims the row collection
            // and re-centres it. It runs at ContextIdle from the show/hide handlers, after layout
            // has produced the new ActualHeight.
            try
            {
                int OldnGridDataCount = nGridDataCount;

                // One header row and 2 pixels are taken off the height, and the rest is divided by
                // the row height, rounding up. For example, with height 302 and row height 20,
                // 280/20 = 14 rows. With height 310, 288/20 = 14.4, so the count is 15.
                if (((myDataGrid.ActualHeight - m_rowHeight - 2) % m_rowHeight).Equals(0))
                {
                    nGridDataCount = (int)((myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight);
                }
                else
                {
                    nGridDataCount = (int)((myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight) + 1;
                }

                // Growing always falls through to the rebuild. Shrinking or keeping the size
                // passes several guards first, so a redundant rebuild does not redraw the ladder.
                if (OldnGridDataCount >= nGridDataCount)//縮小或沒有改變
                {
                    // The first shrink after loading is skipped once, because ResetData already
                    // built the rows for the initial size.
                    if (isFirstTimeChangeSize)//若fastorder視窗大小一開始讀取是縮小視窗,就跳過,因為已在re setdata重新呈現
                    {
                        isFirstTimeChangeSize = false;
                        return;
                    }
                    else//若fastorder視窗大小(x,y)改變或x軸放大
                    {
                        // nGridDataCount_old starts at 0. The first pass through here only records
                        // the count, and returns if rows already exist.
                        if (nGridDataCount_old == 0)//nGridDataCount_old初始=0
                        {
                            nGridDataCount_old = nGridDataCount;
                            if (QuoteDataGridItemsSource.Count > 0)//若行數>0
                            {
                                return;
                            }
                        }
                        else if (nGridDataCount_old == nGridDataCount)//x軸放大或不變
                        {
                            return;
                        }

                        nGridDataCount_old = nGridDataCount;

                        // The shrink rebuild waits until ResetData's posted work has set
                        // alreadyResetData. Otherwise it could race the background fill.
                        if (!alreadyResetData)//判斷是否已經ResetData
                        {
                            return;
                        }
                    }
                }

                #region Set Price

                if (QuoteDataGridItemsSource != null)
                {
                    // With an empty collection, a full set of rows is created with the default
                    // cell colours and the current font size.
                    if (QuoteDataGridItemsSource.Count == 0)
                    {
                        QuoteDataViewModel _myData;

                        for (int i = 0; i < nGridDataCount; i++)
                        {
                            _myData = new QuoteDataViewModel(this)
                            {
                                Cursor_TypeR = Cursors.Hand,
                                Cursor_TypeG = Cursors.Hand,
                                Color_Bid = 3,
                                Color_Ask = 1,
                                Color_TBid = 19,
                                Color_TAsk = 18,
                                Font_Size = m_fontSize,
                                Highlightdigit = highlightdigit,
                                Symbol = Symbol
                            };
                            // ini() is called before each row is added to the collection.
                            _myData.ini();
                            QuoteDataGridItemsSource.Add(_myData);
                        }
                    }
                    else
                    {
                        // New rows are inserted at index 0, so growing adds rows at the top. For
                        // example, going from 14 to 16 rows inserts two rows before the existing
                        // first row.
                        if (nGridDataCount > QuoteDataGridItemsSource.Count)
                        {
                            var nLoop = QuoteDataGridItemsSource.Count;
                            for (int i = 0; i < (nGridDataCount - nLoop); i++)
                            {
                                var _myData = new QuoteDataViewModel(this)
                                {
                                    Cursor_TypeR = Cursors.Hand,
                                    Cursor_TypeG = Cursors.Hand,
                                    Color_Bid = 3,
                                    Color_Ask = 1,
                                    Color_TBid = 19,
                                    Color_TAsk = 18,
                                    Highlightdigit = highlightdigit,
                                    Symbol = Symbol
                                };
                                _myData.ini();

                                QuoteDataGridItemsSource.Insert(0, _myData);
                            }
                        }
                        else if (nGridDataCount < QuoteDataGridItemsSource.Count)
                        {
                            // Shrinking removes rows from index 0, so the top rows go first. The
                            // Count check keeps RemoveAt from running on an empty list.
                            var nLoop = QuoteDataGridItemsSource.Count;
                            for (int i = 0; i < (nLoop - nGridDataCount); i++)
                            {
                                if (QuoteDataGridItemsSource.Count > 0)
                                {
                                    QuoteDataGridItemsSource.RemoveAt(0);
                                }
                            }
                        }
                    }

                    // Resets colour codes and font size on the rows, so rows reused after a resize
                    // lose stale highlighting. The loop bound is Count - 1, so the last row is not
                    // touched.
                    for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                    {
                        QuoteDataGridItemsSource[i].Color_Bid = 3;
                        QuoteDataGridItemsSource[i].Color_Ask = 1;
                        QuoteDataGridItemsSource[i].Color_Price = 16;
                        QuoteDataGridItemsSource[i].Color_Down = 0;
                        QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                    }

                    // Re-centring needs a known centre price and a symbol. long.MinValue marks a
                    // centre price that has not been set.
                    if ((nCenterPrice != long.MinValue) && (Symbol != ""))
                    {
                        UpdateListPriceUnit(nCenterPrice, Symbol);
                        UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                        UpdateBidAskGrid();


                        // Runs the shared re-centre sequence in its usual order, so the price
                        // column, bid/ask/greeks colours and grid cells are refreshed against the
                        // new row count.
                        UpdatePriceListData(Symbol);
                    }
                }

                #endregion Set Price
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void InitializeAccountDataViewModel()
        {
            // Creates the single blank account row that the position grid binds to. The spread
            // quantity and P&L fields start at zero or empty until account data arrives.
            try
            {
                SelectedAccount = new AccountDataViewModel();
                SelectedAccount.AccountDataClear();

                viewModel.SpreadQty = 0;
                viewModel.SpreadSumLongQty = 0;
                viewModel.SpreadSumShortQty = 0;
                viewModel.SpreadPnl = "";
                viewModel.SpreadPnl2 = "";
                viewModel.SpreadQty_AllAccount = 0;
                viewModel.SpreadPnl_AllAccount = "";

                // The row is appended to accountDataViewModels, so each call adds another row to
                // the bound collection.
                accountDataViewModels.Add(SelectedAccount);
                dataGrid_position.ItemsSource = accountDataViewModels;
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        private void InitializeQuoteSummaryDataViewModel()
        {
            // Creates an empty quote summary. The same object is the buy/sell button panel's
            // DataContext and the only row of the quote grid, so both views show the same values.
            try
            {
                QuoteSummary = new QuoteSummaryDataViewModel("");
                QuoteSummary.ClearData();
                grid_buy_sell_button.DataContext = QuoteSummary;
                quoteSummaryDataViewModels.Add(QuoteSummary);
                dataGrid_quote.ItemsSource = quoteSummaryDataViewModels;
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        private void InitializeOrderSettingViewModel()
        {
            try
            {
                // A construction error is logged, and OrderSetting then keeps its previous value.
                OrderSetting = new OrderSettingViewModel();
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        private void GetTradePreferenceSetting(string symbol)
        {
            // Chooses the starting order quantity and step size for a symbol. It uses, in order:
            // the quantity already in memory, the saved layout quantity, the preference quantity,
            // and a default. The preference lookup runs three times, once for each field.
            try
            {
                string Price = Util.GetTradePreferenceSetting(symbol).PRICE;
                int OrderQty = Util.GetTradePreferenceSetting(symbol).ORDER_QTY;

                // For a virtual group account with random allocation, the preference quantity is
                // replaced by the sentinel -999. This forces the branch below that ignores
                // layoutSave.
                if (m_tradingAccount?.AccountGroupType == AccountGroupType.Virtual && m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.RandomAllocation)
                {
                    OrderQty = -999;
                }

                int _change_qty = Util.GetTradePreferenceSetting(symbol).CHANGE_QTY;

                commonLogs.Debug(this, "[GetTradePreferenceSetting] CHANGE_QTY = " + _change_qty.ToString());
                commonLogs.Debug(this, "[GetTradePreferenceSetting] ORDER_QTY = " + OrderQty.ToString());
                commonLogs.Debug(this, "[GetTradePreferenceSetting] PRICE = " + Price);

                //new order symbol, then reset qty
                if (preference_tradingAccount == null)
                {
                    preference_tradingAccount = m_tradingAccount;
                }
                else if (preference_tradingAccount != m_tradingAccount)
                {
                    preference_tradingAccount = m_tradingAccount;
                    this.m_qty = 0;
                }

                // Likewise, a new symbol clears m_qty. The first symbol seen is just recorded.
                if (string.IsNullOrEmpty(preference_symbol))
                {
                    preference_symbol = symbol;
                }
                else if (preference_symbol != symbol)
                {
                    preference_symbol = symbol;
                    this.m_qty = 0;
                }

                // A positive in-memory quantity wins over every saved or preferred value.
                if (this.m_qty > 0)
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = m_qty;
                }
                else
                {
                    //當成組合單下下單數量模式時無法切換回來
                    if (this.layoutSave.OrderQty <= 0 || OrderQty == -999)  //第一次啟動(記憶體無資料)
                    {
                        // A positive preference quantity is used when there is one. Otherwise the
                        // default is 100 for symbols starting with "TC.S" and 1 for all others.
                        // With the -999 sentinel, the preference never qualifies, so a
                        // random-allocation group on a "TC.S" symbol gets 100.
                        if (OrderQty > 0)
                        {
                            this.viewModel.NumberSetterControlViewModel.CurrentNumber = OrderQty;
                        }
                        else
                        {
                            if (symbol.StartsWith("TC.S"))
                            {
                                this.viewModel.NumberSetterControlViewModel.CurrentNumber = 100;
                            }
                            else
                            {
                                this.viewModel.NumberSetterControlViewModel.CurrentNumber = 1;
                            }
                        }

                        // Writes the chosen quantity back to layoutSave, so the next call takes
                        // the else branch, unless the -999 sentinel is set.
                        layoutSave.OrderQty = viewModel.NumberSetterControlViewModel.CurrentNumber;
                    }
                    else
                    {
                        this.viewModel.NumberSetterControlViewModel.CurrentNumber = layoutSave.OrderQty;
                    }
                }

                //增減量
                if (_change_qty > 0)
                {
                    this.IncrementQty = _change_qty;
                }
                else
                {
                    this.IncrementQty = 1;
                }

                //檔級下單數量跟著組合下單數量改
                UpdateGroupAccountOrderQty(-1);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void ResetData2()
        {
            // Runs at most once per instance, guarded by bRestData2. It redraws the ladder around
            // m_price.
            if (bRestData2)
            {
                return;
            }

            bRestData2 = true;

            if ((m_price > 0) && (!string.IsNullOrEmpty(m_symbol)))
            {
                // The decimal price is scaled by 10^10 into the long form that UpdateListPriceUnit
                // takes; the cast truncates. For example, m_price 1.5 becomes 15000000000.
                long price = (long)(m_price * 10000000000);
                UpdateListPriceUnit(price, m_symbol);
                UpdateBidAskList_Greeks_Color(m_symbol, AskPriceVolume, BidPriceVolume, true);
            }
        }

        private void ResetData()
        {
            // One-shot guard. Once isResetData is set, later calls return at once. The shrink path
            // of ChangeSize depends on alreadyResetData, which is set near the end of this
            // method's posted work.
            if (isResetData)
            {
                return;
            }

            isResetData = true;

            try
            {
                ClearDataGrid();

                // Reads the symbol from m_symbolInfoBase while the null test is on symbolInfo, so
                // both must be loaded for this block. A failure is caught by the outer handler.
                if (symbolInfo != null)
                {
                    if (m_symbolInfoBase.Symbol.StartsWith(@"TC.F.INE.scTAS"))
                    {
                        IsTAS = true;
                    }
                    else
                    {
                        IsTAS = false;
                    }

                    // Strategy symbols get one pair of resource strings for the bid and offer
                    // headers, and every other symbol type gets another. The text is set at
                    // ContextIdle on the UI thread.
                    if (symbolInfo.SymbolType == SymbolType.ByStrategy)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                        {
                            viewModel.BidShow = I4Framework.Func.GetResource("FastOrderBox.k005", null).ToString();
                            viewModel.OfferShow = I4Framework.Func.GetResource("FastOrderBox.k006", null).ToString();
                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                        {
                            viewModel.BidShow = I4Framework.Func.GetResource("FastOrderBox.k007", null).ToString();
                            viewModel.OfferShow = I4Framework.Func.GetResource("FastOrderBox.k008", null).ToString();
                        }));
                    }
                }

                // Same row-count formula as ChangeSize: height minus one header row and 2 pixels,
                // divided by the row height and rounded up.
                if (((myDataGrid.ActualHeight - m_rowHeight - 2) % m_rowHeight).Equals(0))
                {
                    nGridDataCount = (int)((myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight);
                }
                else
                {
                    nGridDataCount = (int)((myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight) + 1;
                }

                // Builds or updates the rows on a worker thread. Collection adds and trims are
                // posted to the dispatcher when not on the UI thread, so the bound
                // ObservableCollection-style source is changed on the UI thread.
                new Thread(() =>
                {
                    try
                    {
                        // The middle row holds m_price. With 15 rows, center is 7: row 0 gets a
                        // tick offset of 7, row 7 gets m_price, and row 14 gets -7.
                        // Util.GetPriceByTick turns each offset into a price.
                        int center = nGridDataCount / 2;

                        long mprice = (long)(m_price * 10000000000);

                        // Rows below the old count are updated in place. Only indexes at or past
                        // it create new rows.
                        var old_nGridDataCount = QuoteDataGridItemsSource.Count;
                        bool bAddRow = false;

                        #region Set Price

                        {
                            for (int i = 0; i < nGridDataCount; i++)
                            {
                                if (i > (old_nGridDataCount - 1))
                                {
                                    var myData = new QuoteDataViewModel(this);

                                    myData.Color_Bid = 3;
                                    myData.Color_Ask = 1;
                                    myData.Color_TBid = 19;

                                    myData.Font_Size = m_fontSize;
                                    myData.Color_TAsk = 18;
                                    myData.Highlightdigit = highlightdigit;
                                    myData.Symbol = Symbol;

                                    myData.Price = "";
                                    myData.PriceLong = 0;

                                    myData.ini();

                                    // Without a positive m_price, new rows keep an empty Price and
                                    // PriceLong 0, to be filled later by UpdateListPriceUnit.
                                    if (m_price > 0)
                                    {
                                        var pos = center - i;
                                        if (pos == 0)
                                        {
                                            myData.Price = m_price.ToString();
                                        }
                                        else
                                        {
                                            var price = Util.GetPriceByTick(m_symbol, m_price, pos);
                                            // A non-positive tick price leaves that row's Price
                                            // empty instead of showing it.
                                            if (price > 0)
                                            {
                                                myData.Price = price.ToString();
                                            }
                                        }
                                    }

                                    // bAddRow makes the posted step below call
                                    // UpdateListPriceUnit, so new rows get their long prices.
                                    bAddRow = true;

                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        QuoteDataGridItemsSource.Add(myData);
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                                        {
                                            QuoteDataGridItemsSource.Add(myData);
                                        }));
                                    }
                                }
                                else
                                {
                                    if (m_price > 0)
                                    {
                                        var pos = center - i;
                                        if (pos == 0)
                                        {
                                            QuoteDataGridItemsSource[i].Price = m_price.ToString();
                                        }
                                        else
                                        {
                                            var price = Util.GetPriceByTick(m_symbol, m_price, pos);
                                            if (price > 0)
                                            {
                                                QuoteDataGridItemsSource[i].Price = price.ToString();
                                            }
                                        }
                                    }
                                }
                            }

                            try
                            {
                                // Trims from the end down to the new count. The trim is posted at
                                // ContextIdle, so it runs after the Normal-priority adds posted
                                // above.
                                if (this.Dispatcher.CheckAccess())
                                {
                                    while (QuoteDataGridItemsSource.Count > nGridDataCount)
                                    {
                                        QuoteDataGridItemsSource.Remove(QuoteDataGridItemsSource.Last());
                                    }
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                                    {
                                        while (QuoteDataGridItemsSource.Count > nGridDataCount)
                                        {
                                            QuoteDataGridItemsSource.Remove(QuoteDataGridItemsSource.Last());
                                        }
                                    }));
                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }

                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                            {
                                try
                                {
                                    // The price list is rebuilt only when it has never been set or
                                    // rows were added. An unchanged row set keeps its prices.
                                    if (bNotYetSetPriceList || bAddRow)
                                    {
                                        UpdateListPriceUnit(nCenterPrice, Symbol);
                                    }

                                    //設datagrid ItemsSource
                                    if (null == myDataGrid.ItemsSource)
                                    {
                                        myDataGrid.ItemsSource = QuoteDataGridItemsSource;
                                    }

                                    // Marks the ladder as built, which lets ChangeSize's shrink
                                    // path rebuild it.
                                    alreadyResetData = true;
                                }
                                catch (Exception ex)
                                {
                                    commonLogs.Error(this, ex);
                                }
                            }));
                        }

                        #endregion Set Price

                        // Cell styles are applied at ApplicationIdle, below ContextIdle, so they
                        // run after the rows and ItemsSource are in place. The column indexes
                        // assume the fixed column layout of the grid.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                            new System.Threading.ThreadStart(delegate
                            {
                                try
                                {
                                    myDataGrid.Columns[0].CellStyle = Resources["CellStyleReportBuy"] as Style;
                                    myDataGrid.Columns[1].CellStyle = Resources["CellStyleBid"] as Style;
                                    myDataGrid.Columns[2].CellStyle = Resources["CellStylePrice"] as Style;
                                    myDataGrid.Columns[3].CellStyle = Resources["CellStyleAsk"] as Style;
                                    myDataGrid.Columns[4].CellStyle = Resources["CellStyleReportSell"] as Style;
                                    myDataGrid.Columns[6].CellStyle = Resources["CellStyleTradeQuantity"] as Style;

                                    //CellStyleVol, CellStyleUpVol, CellStyleDnVol
                                    //PS: bug 19432 拿掉 Vol,UpVol,DnVol 欄位
                                    if (IsSpread == false)
                                    {
                                        myDataGrid.Columns[7].CellStyle = Resources["CellStyleVol"] as Style;
                                        myDataGrid.Columns[8].CellStyle = Resources["CellStyleUpVol"] as Style;
                                        myDataGrid.Columns[9].CellStyle = Resources["CellStyleDnVol"] as Style;
                                    }

                                    // Column 5 shows the selected greek. A SelectedGreeks value
                                    // other than the six listed leaves that column's style
                                    // unchanged.
                                    switch (SelectedGreeks)
                                    {
                                        case "IV":
                                            myDataGrid.Columns[5].CellStyle = Resources["CellStyleIV"] as Style;
                                            break;

                                        case "Delta":
                                            myDataGrid.Columns[5].CellStyle = Resources["CellStyleDelta"] as Style;
                                            break;

                                        case "Gamma":
                                            myDataGrid.Columns[5].CellStyle = Resources["CellStyleGamma"] as Style;
                                            break;

                                        case "Theta":
                                            myDataGrid.Columns[5].CellStyle = Resources["CellStyleTheta"] as Style;
                                            break;

                                        case "Vega":
                                            myDataGrid.Columns[5].CellStyle = Resources["CellStyleVega"] as Style;
                                            break;

                                        case "Rho":
                                            myDataGrid.Columns[5].CellStyle = Resources["CellStyleRho"] as Style;
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    commonLogs.Error(this, ex);
                                }
                            }));
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }).Start();

                // Posted from the calling thread, independent of the worker, so the report reload
                // does not wait for the row fill to finish.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                {
                    ReLoadReport();
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void Grid_MouseLeftButtonDown_Bid(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking the bid side does nothing unless buying is enabled on the view model.
                if (!viewModel.EnableBuy)
                {
                    return;
                }

                Grid grid = sender as Grid;

                // The price comes from the cell's Tag. An empty Tag or one of two spaces marks a
                // row with no price. If Tag is null, ToString throws here and the catch logs it.
                if ((grid == null) || (grid.Tag.ToString() == "") || (grid.Tag.ToString() == "  "))
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();
                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Bid] strPrice = " + strPrice.ToString());

                // If the Tag text is not a number, the Tag may be the row view model itself, and
                // its Price string is used instead.
                if (!decimal.TryParse(strPrice, out decimal price))
                {
                    if (grid.Tag is QuoteDataViewModel n)
                    {
                        strPrice = n.Price;
                    }
                }

                if (decimal.TryParse(strPrice, out price))
                {
                    // Spread symbols send spread orders. All others go through NewOrder with the
                    // same first two arguments.
                    if (IsSpread)
                    {
                        //新的spread order, 清掉舊的group id
                        dict_price_groupID.Clear();

                        if (viewModel.OrderMultiple > 0)
                        {
                            var _SpreadChaseMode = false;
                            var _SpreadAddOrderMode = false;

                            // Sends OrderCopy spread orders. With more than one copy, chase and
                            // add-order modes are on for all of them. For example, OrderCopy 3
                            // sends three orders with both flags true, 1 sends one with both
                            // false, and 0 sends none.
                            if (viewModel.OrderCopy > 1)
                            {
                                _SpreadChaseMode = true;
                                _SpreadAddOrderMode = true;
                            }

                            for (int i = 0; i < viewModel.OrderCopy; i++)
                            {
                                NewSpreadOrder(2, 1, strPrice, _SpreadChaseMode, _SpreadAddOrderMode);
                            }
                        }
                    }
                    else
                    {
                        NewOrder(2, 1, strPrice);
                    }

                    // After any order, change-price mode is turned off and each row's change
                    // cursors are restored to the normal buy and sell cursors.
                    ChangeOrderPrice = 0;
                    enableChangePrice = false;
                    for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                    {
                        QuoteDataGridItemsSource[i].ChangeBuyPriceCursor = QuoteDataGridItemsSource[i].BuyCursor;
                        QuoteDataGridItemsSource[i].ChangeSellPriceCursor = QuoteDataGridItemsSource[i].SellCursor;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void Grid_MouseLeftButtonDown_Ask(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Mirror of the bid handler for the ask side. It needs selling enabled and passes
                // 2 as NewOrder's second argument where the bid handler passes 1.
                if (!viewModel.EnableSell)
                {
                    return;
                }

                Grid grid = sender as Grid;

                if ((grid == null) || (grid.Tag.ToString() == "") || (grid.Tag.ToString() == "  "))
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();
                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Ask] strPrice = " + strPrice.ToString());

                if (!decimal.TryParse(strPrice, out decimal price))
                {
                    if (grid.Tag is QuoteDataViewModel n)
                    {
                        strPrice = n.Price;
                    }
                }

                // Same price resolution as the bid side: Tag text first, then the row view model's
                // Price.
                if (decimal.TryParse(strPrice, out price))
                {
                    if (IsSpread)
                    {
                        //新的spread order, 清掉舊的group id
                        dict_price_groupID.Clear();

                        // Spread sending is skipped entirely unless OrderMultiple is positive.
                        if (viewModel.OrderMultiple > 0)
                        {
                            var _SpreadChaseMode = false;
                            var _SpreadAddOrderMode = false;

                            if (viewModel.OrderCopy > 1)
                            {
                                _SpreadChaseMode = true;
                                _SpreadAddOrderMode = true;
                            }

                            for (int i = 0; i < viewModel.OrderCopy; i++)
                            {
                                NewSpreadOrder(2, 2, strPrice, _SpreadChaseMode, _SpreadAddOrderMode);
                            }
                        }
                    }
                    else
                    {
                        NewOrder(2, 2, strPrice);
                    }

                    // Leaves change-price mode and restores the normal cursors, as after a bid
                    // order.
                    ChangeOrderPrice = 0;
                    enableChangePrice = false;
                    for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                    {
                        QuoteDataGridItemsSource[i].ChangeBuyPriceCursor = QuoteDataGridItemsSource[i].BuyCursor;
                        QuoteDataGridItemsSource[i].ChangeSellPriceCursor = QuoteDataGridItemsSource[i].SellCursor;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void Grid_MouseLeftButtonDown_Price(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click on the price column re-centres on the last traded price. Any
                // click there cancels change-price mode.
                if (!(sender is Grid grid))
                {
                    return;
                }

                if (e.ClickCount == 2)
                {
                    ToLastPrice();
                }

                ChangeOrderPrice = 0;
                enableChangePrice = false;
                for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                {
                    QuoteDataGridItemsSource[i].ChangeBuyPriceCursor = QuoteDataGridItemsSource[i].BuyCursor;
                    QuoteDataGridItemsSource[i].ChangeSellPriceCursor = QuoteDataGridItemsSource[i].SellCursor;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        public bool ToMidPrice()
        {
            try
            {
                // Returns true only when the ladder was redrawn around midPrice. When the
                // do-not-auto-centre setting is "1" and the mouse is over the grid, it returns
                // false.
                if ((FlashOrderBox_DoNotAutoCenterPriceWhenCursorInGrid == @"1") && (mouseInDataGrid))
                {
                    return false;
                }

                // With merged ticks, the centre row's long price is compared with nCenterPrice.
                // nCenterPrice is not reassigned here, so the redraw around midPrice leaves it
                // unchanged.
                if (nMergeTick > 1)
                {
                    // An m_nCenter outside the row range throws, is logged, and the method returns
                    // false.
                    if (QuoteDataGridItemsSource[m_nCenter].PriceLong != nCenterPrice)
                    {
                        UpdateListPriceUnit(midPrice, Symbol);
                        UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                        UpdateBidAskGrid();
                        UpdatePriceListData(Symbol);
                        return true;
                    }
                }
                else
                {
                    // Without tick merging, nCenterPrice becomes midPrice and the ladder is
                    // redrawn only when the two differ.
                    if (nCenterPrice != midPrice)
                    {
                        nCenterPrice = midPrice;
                        UpdateListPriceUnit(midPrice, Symbol);
                        UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                        UpdateBidAskGrid();
                        UpdatePriceListData(Symbol);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

            return false;
        }

        /// <summary>
        ///     中間
        /// </summary>
        public void ToLastPrice(bool bForce = false)
        {
            try
            {
                // Redraws only when the centre is not already the last traded price, unless bForce
                // asks for a redraw anyway.
                if ((nCenterPrice != tradingPrice) || bForce)
                {
                    // nCenterPrice is assigned before the update calls because UpdateListPriceUnit
                    // builds the rows from it.
                    nCenterPrice = tradingPrice;
                    UpdateListPriceUnit(nCenterPrice, Symbol);
                    UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                    UpdateBidAskGrid();
                    UpdatePriceListData(Symbol);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Takes no action on mouse move.
        /// </summary>
        private void grid_report_sell_SL_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void grid_report_sell_S_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void grid_report_sell_L_MouseMove(object sender, MouseEventArgs e)
        {
            // Records the price and side under the pointer in strRpWinPrice and nRpSide. The side
            // is read from the text colour of the first child: a Viewbox holding a TextBlock.
            try
            {
                Grid grid = (Grid)sender;

                if (grid.Tag == null)
                {
                    return;
                }

                strRpWinPrice = grid.Tag.ToString();
                TextBlock t = ((Viewbox)grid.Children[0]).Child as TextBlock;

                // A SolidColorBrush prints as its #AARRGGBB string. One colour maps to side 1,
                // another to side 2, and any other colour maps to 0.
                switch (t.Foreground.ToString())
                {
                    case "#FFD0492D":
                        nRpSide = 1;
                        break;

                    case "#FF68AC4E":
                        nRpSide = 2;
                        break;

                    default:
                        nRpSide = 0;
                        break;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void HidTop_Click(object sender, RoutedEventArgs e)
        {
            // Resizing is deferred to ContextIdle, after layout, so ChangeSize reads the grid's
            // new ActualHeight.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
            {
                ChangeSize();
            }));
        }

        private void ShowTop_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
            {
                ChangeSize();
            }));
        }

        private void HidBottom_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the cancel panel gives the ladder more height. The deferred ChangeSize then
            // adds rows to fill it.
            CancelGrid.Visibility = Visibility.Collapsed;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
            {
                ChangeSize();
            }));
        }

        private void ShowBottom_Click(object sender, RoutedEventArgs e)
        {
            // Showing the cancel panel takes height from the ladder, so the deferred ChangeSize
            // trims rows.
            CancelGrid.Visibility = Visibility.Visible;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
            {
                ChangeSize();
            }));
        }

        /// <summary>
        /// Takes no action on button release. Among these report-grid handlers, only
        /// grid_report_sell_L_MouseMove has a body.
        /// </summary>
        private void grid_report_buy_SL_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void grid_report_buy_S_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void grid_report_buy_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void grid_report_sell_SL_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void grid_report_sell_S_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void grid_report_sell_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void grid_report_buy_SL_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void grid_report_buy_S_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }
}
