/*
 * Drives a spread-order price ladder. It loads per-instrument quantity preferences from two INI
 * files, rebuilds the ladder rows to fit the grid height, turns clicks on bid and ask cells into
 * buy or sell spread orders, and cancels resting orders by side. Events are wired in
 * SubscriptionEvent. AcceptTradingAccount stores m_tradingAccount, which NewSpreadOrder requires
 * before it sends anything. ToMidPrice and ToLastPrice move nCenterPrice and rerun one fixed
 * refresh chain, while UI work that depends on layout is queued through the Dispatcher. Most
 * methods wrap their body in a catch that logs through commonLogs and does not rethrow.
 */
using I4Framework;
using I4Framework.Utilities;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using SpreadTrade.DataModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace SpreadTrade.Views
{
    /// <summary>
    /// SpreadTradeView.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadTradeView : SimpleSymbolWidget
    {
        /// <summary>
        /// Maps the symbol's prefix to a preference section name and merges the default and user
        /// INI files into per-section dictionaries. It then reads PRICE, ORDER_QTY and CHANGE_QTY
        /// from the matching section, logs them, and applies the two quantities.
        /// </summary>
        void GetTradePreferenceSetting(string symbol)
        {
            try
            {
                // Symbols matching none of the prefixes below keep this empty section name.
                string symboltype = "";

                // "TC.F" and "TC.O" carry no trailing dot, so StartsWith accepts any symbol that
                // begins with those four characters.
                if (symbol.StartsWith("TC.F"))
                {
                    symboltype = "FUTURE";
                }
                else if (symbol.StartsWith("TC.O"))
                {
                    symboltype = "OPTION";
                }
                else if (symbol.StartsWith("TC.S."))
                {
                    // TCoreAPI.Util.GetBondsType splits stock symbols: an empty result gives
                    // STOCK, "0" gives BOND, and "1" uses one of two exchange prefixes as the
                    // section name. Any other result, or "1" with neither prefix, leaves
                    // symboltype empty.
                    string strBondtype = TCoreAPI.Util.GetBondsType(symbol);
                    if (strBondtype == "")
                    {
                        symboltype = "STOCK";
                    }
                    else if (strBondtype == "0")
                    {
                        symboltype = "BOND";
                    }
                    else if (strBondtype == "1")
                    {
                        if (symbol.Contains("TC.S.SSE.204"))
                        {
                            symboltype = "TC.S.SSE.204";
                        }
                        else if (symbol.Contains("TC.S.SZSE.131"))
                        {
                            symboltype = "TC.S.SZSE.131";
                        }
                    }
                }

                #region 讀broker開啟的預設值

                // AppManagerPath is concatenated directly with the file name, so it has to end
                // with a path separator already.
                string subpath = Prop.AppManagerPath + "TradePreference_default.ini";
                Dictionary<string, string> dicValue = new Dictionary<string, string>();
                Dictionary<string, Dictionary<string, string>> dicSection = new Dictionary<string, Dictionary<string, string>>();

                // A missing file is skipped silently; if both files are missing, dicSection stays
                // empty and both quantities fall back to 1.
                if (System.IO.File.Exists(subpath))
                {
                    string[] sSecions = ReadSections(subpath);
                    // ReadSections and ReadKeys may return null, in which case that file or that
                    // section contributes nothing.
                    if (sSecions != null)
                    {
                        foreach (string section in sSecions.ToList())
                        {
                            string[] sKeys = ReadKeys(section, subpath);
                            if (sKeys != null)
                            {
                                // Each section gets a fresh dictionary before its keys are read,
                                // so dicSection entries never share one key map.
                                dicValue = new Dictionary<string, string>();
                                foreach (string key in sKeys.ToList())
                                {
                                    dicValue[key] = ReadValue(
                                    symboltype, key, subpath, "");
                                }

                                dicSection[section] = dicValue;
                            }
                        }
                    }
                }
                #endregion
                #region 讀開啟過值
                // The user file is read second, so a section present in both files replaces the
                // default section wholesale: keys that exist only in the default section are
                // dropped, not merged.
                subpath = Prop.AppManagerPath + "TradePreference.ini";

                if (System.IO.File.Exists(subpath))
                {
                    string[] sSecions = ReadSections(subpath);
                    if (sSecions != null)
                    {
                        foreach (string section in sSecions.ToList())
                        {
                            string[] sKeys = ReadKeys(section, subpath);
                            if (sKeys != null)
                            {
                                dicValue = new Dictionary<string, string>();
                                foreach (string key in sKeys.ToList())
                                {
                                    dicValue[key] = ReadValue(
                                    section, key, subpath, "");
                                }

                                dicSection[section] = dicValue;
                            }
                        }
                    }
                }
                #endregion

                // An empty string means "not configured" and selects the fallbacks below.
                string strPRICE = "";
                string strORDER_QTY = "";
                string strCHANGE_QTY = "";
                dicValue = new Dictionary<string, string>();
                if (dicSection.ContainsKey(symboltype))
                {
                    dicValue = dicSection[symboltype];
                    if (dicValue.ContainsKey("PRICE"))
                    {
                        strPRICE = dicValue["PRICE"];
                    }
                    if (dicValue.ContainsKey("ORDER_QTY"))
                    {
                        strORDER_QTY = dicValue["ORDER_QTY"];
                    }
                    if (dicValue.ContainsKey("CHANGE_QTY"))
                    {
                        strCHANGE_QTY = dicValue["CHANGE_QTY"];
                    }
                }

                commonLogs.Debug(this, "[GetTradePreferenceSetting] CHANGE_QTY = " + strCHANGE_QTY);
                commonLogs.Debug(this, "[GetTradePreferenceSetting] ORDER_QTY = " + strORDER_QTY);
                commonLogs.Debug(this, "[GetTradePreferenceSetting] PRICE = " + strPRICE);

                // For ORDER_QTY, an empty value sets CurrentNumber to 1 and "5" sets it to 5. A
                // non-numeric value such as "abc" fails TryParse and leaves CurrentNumber at its
                // previous value.
                if (strORDER_QTY != "")
                {
                    // 數量
                    int OrderQty = 0;
                    if (Int32.TryParse(strORDER_QTY, out OrderQty))
                    {
                        viewModel.NumberSetterControlViewModel.CurrentNumber = OrderQty;
                    }

                }
                else
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = 1;
                }

                // CHANGE_QTY goes through Convert.ToInt32, which throws FormatException on text
                // such as "abc". The catch below then logs it, IncrementQty keeps its old value,
                // and UpdateGroupAccountOrderQty is skipped.
                if (strCHANGE_QTY != "")
                {
                    IncrementQty = Convert.ToInt32(strCHANGE_QTY);
                }
                else
                {
                    IncrementQty = Convert.ToInt32(1);
                }
                // Runs only after both quantities are settled, so it sees the new CurrentNumber
                // and IncrementQty.
                UpdateGroupAccountOrderQty();
            }
            catch (Exception ex)
            {
                // A null symbol throws at the first StartsWith and also ends up here.
                commonLogs.Error(this, ex);
            }
        }

        #region ResetData

        /// <summary>
        /// Rebuilds the quote ladder for the current symbol. It clears the grid, relabels the
        /// bid/ask headers by symbol type, creates empty rows sized to the grid height, binds them,
        /// and queries spread reports.
        /// </summary>
        private void ResetData()
        {
            // Returns immediately while isResetData is true; the flag is set before any work, so a
            // nested call made during the reset also returns.
            if (isResetData)
            {
                return;
            }
            isResetData = true;
            try
            {
                ClearDataGrid();
                SetFirstPrice = false;

                if (symbolInfo != null)
                {
                    if (symbolInfo.SymbolType == SymbolType.Future)
                    {
                        // Futures use one pair of resource keys for the headers and every other
                        // type uses the other pair. When symbolInfo is null the headers keep their
                        // current text. The writes are queued at ContextIdle so they run after
                        // pending layout and input work.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                        {
                            this.viewModel.BidShow = I4Framework.Func.GetResource("FastOrderBox.k005").ToString();
                            this.viewModel.OfferShow = I4Framework.Func.GetResource("FastOrderBox.k006").ToString();
                        }
                        ));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                        {
                            this.viewModel.BidShow = I4Framework.Func.GetResource("FastOrderBox.k007").ToString();
                            this.viewModel.OfferShow = I4Framework.Func.GetResource("FastOrderBox.k008").ToString();
                        }
                        ));
                    }
                }

                // Sizes the row count from the grid height. Example with m_rowHeight 20:
                // ActualHeight 410 is not a multiple, and Round(400/20) = 20 gives 20-1+2 = 21
                // rows. ActualHeight 400 is a multiple; Round(390/20) = Round(19.5) = 20 under
                // Math.Round's default half-to-even rule, giving 20-1+1 = 20 rows.
                if (myDataGrid.ActualHeight % m_rowHeight == 0)
                {
                    nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 1;
                }
                else
                {
                    nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 2;
                }

                // A new collection is built rather than clearing the old one, and it only reaches
                // myDataGrid through the queued assignment below.
                QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();

                for (int i = 0; i < nGridDataCount; i++)
                {
                    // Every row starts with an empty Price and PriceLong 0, which
                    // myDataGrid_MouseMove treats as a blank row. ini() is called after the
                    // initializer has set these values.
                    QuoteDataViewModel newItem = new QuoteDataViewModel
                    {
                        Color_Bid = 3,
                        Color_Ask = 1,
                        Color_TBid = 19,
                        Font_Size = m_fontSize,
                        Color_TAsk = 18,
                        Highlightdigit = highlightdigit,
                        Symbol = SubedSymbol,
                        Price = "",
                        PriceLong = 0
                    };
                    newItem.ini();
                    QuoteDataGridItemsSource.Add(newItem);
                }

                // Binding is queued at Normal and the report query at the lower ContextIdle
                // priority. The dispatcher therefore runs the binding first, and QuerySpreadReport
                // starts with the new rows in place.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    this.myDataGrid.ItemsSource = QuoteDataGridItemsSource;
                }
                ));

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                {
                    QuerySpreadReport();
                }
                ));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion


        #region 雙擊下單 點價切換價 送出回報訂閱
        /// <summary>
        /// The clicked cell's Grid.Tag holds the price text. A tag of "" or two spaces ends without
        /// ordering; otherwise NewOrder is asked for side 1, which NewSpreadOrder sends as a buy.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Bid(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();

                // 追蹤
                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Bid] strPrice = " + strPrice.ToString());
                NewOrder(1, strPrice);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Mirrors the bid handler for ask cells; side 2 makes NewSpreadOrder send a sell.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Ask(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();

                // 追蹤
                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Ask] strPrice = " + strPrice.ToString());
                NewOrder(2, strPrice);

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Only a double click (ClickCount 2) recenters the ladder on the last traded price; single
        /// clicks do nothing.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Price(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!(sender is Grid))
                {
                    return;
                }

                if (e.ClickCount == 2)
                {
                    ToLastPrice();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        #region 中心點點價
        /// <summary>
        /// When nCenterPrice already equals midPrice, nothing is redrawn and false is returned.
        /// Otherwise nCenterPrice is moved and the price units, quantities, bid/ask volumes, colors
        /// and grid are refreshed in that order, returning true. An exception in the refresh is
        /// logged and returns false, with nCenterPrice already changed.
        /// </summary>
        public bool ToMidPrice()
        {
            try
            {
                if (nCenterPrice != midPrice)
                {
                    nCenterPrice = midPrice;
                    UpdateListPriceUnit(midPrice, SubedSymbol);
                    UpdateListQty();
                    UpdateBidAskList(SubedSymbol, AskPriceVolume, BidPriceVolume);
                    UpdateListColor(false);
                    UpdateBidAskGrid();
                    return true;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }

            return false;
        }

        /// <summary>
        /// Same refresh chain as ToMidPrice, but centered on tradingPrice and with no result; it
        /// does nothing when the ladder is already centered there.
        /// </summary>
        public void ToLastPrice()
        {
            try
            {
                if (nCenterPrice != tradingPrice)
                {
                    nCenterPrice = tradingPrice;
                    UpdateListPriceUnit(nCenterPrice, SubedSymbol);
                    UpdateListQty();
                    UpdateBidAskList(SubedSymbol, AskPriceVolume, BidPriceVolume);
                    UpdateListColor(false);
                    UpdateBidAskGrid();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        private void grid_report_sell_SL_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void grid_report_sell_S_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Stores the hovered report cell's Tag in strRpWinPrice. It reads the side from the
        /// foreground of the TextBlock inside the cell's first child Viewbox: nRpSide becomes 1 or
        /// 2 for the two listed colors and 0 otherwise. The match relies on
        /// SolidColorBrush.ToString giving the "#AARRGGBB" form.
        /// </summary>
        private void grid_report_sell_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                var g = sender as Grid;

                if (g.Tag == null)
                {
                    return;
                }
                strRpWinPrice = g.Tag.ToString();
                var textblock = ((sender as Grid).Children[0] as Viewbox).Child as TextBlock;
                if (textblock.Foreground.ToString() == "#FFD0492D")
                {
                    nRpSide = 1;
                }
                else if (textblock.Foreground.ToString() == "#FF68AC4E")
                {
                    nRpSide = 2;
                }
                else
                {
                    nRpSide = 0;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void HidTop_Click(object sender, RoutedEventArgs e)
        {
            //按鈕點擊後，Activated才會抓到正確的ActualHeight
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                ChangeSize();
            }
            ));

        }

        private void ShowTop_Click(object sender, RoutedEventArgs e)
        {
            //按鈕點擊後，Activated才會抓到正確的ActualHeight
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                ChangeSize();
            }
            ));

        }

        /// <summary>
        /// Visibility.Hidden, unlike Collapsed, keeps CancelGrid's layout space reserved; the
        /// resize is still deferred until layout has run.
        /// </summary>
        private void HidBottom_Click(object sender, RoutedEventArgs e)
        {
            this.CancelGrid.Visibility = Visibility.Hidden;

            //按鈕點擊後，Activated才會抓到正確的ActualHeight
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                ChangeSize();
            }
            ));

        }

        private void ShowBottom_Click(object sender, RoutedEventArgs e)
        {
            // The cancel buttons are shown before the deferred resize, so ChangeSize runs with
            // them visible.
            this.CancelGrid.Visibility = Visibility.Visible;
            //按鈕點擊後，Activated才會抓到正確的ActualHeight
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                ChangeSize();
            }
            ));
        }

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

        /// <summary>
        /// Same hover tracking as grid_report_sell_L_MouseMove, setting strRpWinPrice and nRpSide
        /// for the buy-side report cell.
        /// </summary>
        private void grid_report_buy_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                var g = sender as Grid;

                if (g.Tag == null)
                {
                    return;
                }
                strRpWinPrice = g.Tag.ToString();
                var textblock = ((sender as Grid).Children[0] as Viewbox).Child as TextBlock;
                if (textblock.Foreground.ToString() == "#FFD0492D")
                {
                    nRpSide = 1;
                }
                else if (textblock.Foreground.ToString() == "#FF68AC4E")
                {
                    nRpSide = 2;
                }
                else
                {
                    nRpSide = 0;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Undoes the hover highlight from myDataGrid_MouseMove by restoring normal weight and the
        /// base size m_fontSize.
        /// </summary>
        private void myDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                for (int i = 0; i < (QuoteDataGridItemsSource.Count() - 1); i++)
                {
                    QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                    QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Finds the cell and row under the pointer and returns early if either is missing. Every
        /// row whose Price equals the hovered row's Price becomes bold and enlarged, and other
        /// priced rows are reset. Rows with an empty Price are skipped and keep whatever style they
        /// had.
        /// </summary>
        private void myDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                var cell = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridCell>
                   (sender as UIElement,
                    e.GetPosition(myDataGrid));
                if (cell == null)
                {
                    return;
                }

                var row = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>
                  (sender as UIElement,
                   e.GetPosition(myDataGrid));
                if (row == null)
                {
                    return;
                }

                var item = row.DataContext as QuoteDataViewModel;
                if (item.Price == null)
                {
                    return;
                }

                for (int i = 0; i < (QuoteDataGridItemsSource.Count() - 1); i++)
                {
                    if (QuoteDataGridItemsSource[i].Price == "")
                    {
                        continue;
                    }

                    if (QuoteDataGridItemsSource[i].Price == item.Price)
                    {
                        QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Bold;
                        // FontSizeConverter turns FastOrderBox_DataGridMouseMoveFontSize into a
                        // double in device-independent pixels. Example: m_fontSize 12 plus a
                        // converted "2" gives 14.
                        QuoteDataGridItemsSource[i].Font_Size = m_fontSize + (double)new FontSizeConverter().ConvertFrom(FastOrderBox_DataGridMouseMoveFontSize);
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                        QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        public void ChangeCursor()
        {
            try
            {
                // Sets the hand cursor on both cursor properties of the ladder rows this loop
                // covers.
                for (int i = 0; i < (QuoteDataGridItemsSource.Count() - 1); i++)
                {
                    QuoteDataGridItemsSource[i].Cursor_TypeR = Cursors.Hand;
                    QuoteDataGridItemsSource[i].Cursor_TypeG = Cursors.Hand;
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #region 下/刪單

        /// <summary>
        /// Reads the quantity typed in textBox_qty. Text that is not an integer, such as "abc" or
        /// "", ends without ordering, as does 0 or a negative number. "3" leads to
        /// NewSpreadOrder(3, side, price). The initial 1 is always overwritten by TryParse.
        /// </summary>
        private void NewOrder(int side, string price)
        {
            try
            {
                // 數量
                int qty = 1;
                if (!Int32.TryParse(textBox_qty.Text, out qty))
                {
                    return;
                }

                if (qty > 0)
                {
                    commonLogs.Debug(this, "NewSpreadOrder " + "Symbol=" + SubedSymbol + " qty=" + qty.ToString() + " side=" + side.ToString() + " price=" + price);
                    NewSpreadOrder(qty, side, price);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// Builds and sends one spread order. It returns without sending when the symbol is empty,
        /// qty is not positive, price is null or empty, TradeAPI is null, or no account has been
        /// stored by AcceptTradingAccount.
        /// </summary>
        public void NewSpreadOrder(int qty, int side, string price)
        {
            try
            {
                if (SubedSymbol == string.Empty || qty <= 0 || string.IsNullOrEmpty(price))
                {
                    return;
                }

                if (TradeAPI == null)
                {
                    return;
                }

                if (m_tradingAccount == null)
                {
                    return;
                }

                try
                {
                    SpreadOrderData newOrder = new SpreadOrderData();
                    // Tags the order with this view's name in UserKey3.
                    newOrder.UserKey3 = "SpreadTradeView";
                    newOrder.BrokerId = m_tradingAccount.BrokerId;
                    newOrder.AccountId = m_tradingAccount.AccountId;
                    newOrder.Symbol = this.SubedSymbol;
                    newOrder.OrderQty = qty;

                    // Side 1 maps to BSType.B and side 2 to BSType.S; any other value is logged
                    // and nothing is sent.
                    if (side == 1)
                        newOrder.BSType = BSType.B;
                    else if (side == 2)
                        newOrder.BSType = BSType.S;
                    else
                    {
                        commonLogs.Error(this, "unknow Side = " + side.ToString());
                        return;
                    }

                    // The price goes out as the clicked cell's text, unparsed.
                    newOrder.Price = price;

                    TradeAPI.SendSpreadOrder(newOrder);
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion

        /// <summary>
        /// Switches the account used for orders. For a non-null account it copies the identity
        /// fields and symbol into SelectedAccount, shows the quantity field, and resets the order
        /// quantity to IncrementQty. With a null account the display stays cleared and
        /// NewSpreadOrder refuses to send until a non-null account arrives.
        /// </summary>
        private void AcceptTradingAccount(TradingAccount tradingAccount)
        {
            try
            {
                // Dispatcher.Invoke blocks until the clear finishes, so the display is empty
                // before m_tradingAccount changes.
                this.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        SelectedAccount.AccountDataClear();
                    }));

                m_tradingAccount = tradingAccount;

                if (tradingAccount != null)
                {
                    this.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                SelectedAccount.Account = tradingAccount.AccountId;
                                SelectedAccount.BrokerID = tradingAccount.BrokerId;
                                SelectedAccount.BrokerName = tradingAccount.BrokerName;
                                SelectedAccount.AccountDisplay = tradingAccount.DisplayName;
                                SelectedAccount.OrderExchange = tradingAccount.OrderExchange;
                                SelectedAccount.Symbol = SubedSymbol;
                                viewModel.QtyVisibility = Visibility.Visible;
                                viewModel.NumberSetterControlViewModel.CurrentNumber = this.IncrementQty;
                                accountDatas.Clear();
                            }));
                }

                // These run even when the account is null, and they run after m_tradingAccount is
                // assigned, so any of them that read it see the new account.
                GetMarketTIF();
                UpdatePosition();
                ReLoadReport();
                ClearBidAskQty();
                UpdateCancelButton();
                QuerySpreadReport();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Picks the account panel's color index pair from the position: both LongQty and ShortQty
        /// zero, only LongQty zero, or only ShortQty zero. When both are non-zero the colors stay
        /// as they were. The catch sits inside the queued callback because an exception there would
        /// not reach this method's caller.
        /// </summary>
        private void CheckMarginInfoVisible()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 6;
                        SelectedAccount.ColorForeground = 4;
                    }
                    else if (SelectedAccount.LongQty == 0)
                    {
                        SelectedAccount.ColorBackground = 1;
                        SelectedAccount.ColorForeground = 6;
                    }
                    else if (SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 3;
                        SelectedAccount.ColorForeground = 6;
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }
            ));
        }

        private void btnCancelSell_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(2);
        }

        private void btnCancelBuy_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(1);
        }

        private void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(0);
        }

        /// <summary>
        /// Cancels through TradeAPI.CancelSpreadOrder by ReportID. Side 0 cancels every report in
        /// reportHelper.AllSpreadReport, while 1 or 2 cancels only reports whose Side equals it.
        /// Example: CancelOrder(1) from the buy button skips every report with Side 2.
        /// </summary>
        private void CancelOrder(int side) //side 0:全部 1:內盤 2:外盤
        {
            try
            {
                if (side == 0)
                {
                   
                    foreach (SpreadReport report in reportHelper.AllSpreadReport)
                    {
                        TradeAPI.CancelSpreadOrder(report.ReportID);
                    }
                }
                else
                {
                    foreach (SpreadReport report in reportHelper.AllSpreadReport)
                    {
                        if (report.Side == side)
                        {
                            TradeAPI.CancelSpreadOrder(report.ReportID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #region 訂閱
        /// <summary>
        /// Attaches quote, symbol-info and trade events and wires the quantity controls and cancel
        /// buttons. Each += adds another subscription, so calling this twice makes every handler
        /// run twice per event. An exception at any line leaves all later handlers unattached.
        /// </summary>
        private void SubscriptionEvent()
        {
            try
            {
                QuoteAPI.OnQuoteData += this.QuoteAPI_OnQuoteData;
                QuoteAPI.OnGreeksData += this.QuoteAPI_OnGreeksData;
                this.SymbolInfoService.SymbolInfoUpdate += this.SymbolInfoService_SymbolInfoUpdate;

                TradeAPI.OnQuerySpreadReport += this.TradeAPI_OnQuerySpreadReport;
                TradeAPI.OnReportReset += this.TradeAPI_OnReportReset;
                TradeAPI.OnSpreadReport += this.TradeAPI_OnSpreadReport;
                TradeAPI.OnSpreadPosition += this.TradeAPI_OnSpreadPosition;
                TradeAPI.OnQuerySpreadPosition += this.TradeAPI_OnQuerySpreadPosition;

                // All quantity buttons share one left-click and one right-click handler, which
                // receive the pressed button as sender.
                btn_1.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseLeftButtonDown);
                btn_1.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseRightButtonDown);
                btn_5.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseLeftButtonDown);
                btn_5.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseRightButtonDown);
                btn_10.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseLeftButtonDown);
                btn_10.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseRightButtonDown);
                btn_20.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseLeftButtonDown);
                btn_20.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseRightButtonDown);
                btn_50.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseLeftButtonDown);
                btn_50.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseRightButtonDown);
                btn_100.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseLeftButtonDown);
                btn_100.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.btnQty_PreviewMouseRightButtonDown);

                textBox_qty.ContextMenu = null;   // 避免顯示WPF原始右鍵含cut/copy/paste/undo主選單
                textBox_qty.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_qty_GotKeyboardFocus);
                textBox_qty.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.textBox_qty_PreviewMouseLeftButtonDown);
                textBox_qty.PreviewMouseRightButtonDown += new MouseButtonEventHandler(this.textBox_qty_PreviewMouseRightButtonDown);
                textBox_qty.TextChanged += new TextChangedEventHandler(this.textBox_qty_TextChanged);
                // The six textBox_qty1 to textBox_qty6 fields share the same KeyDown, LostFocus
                // and LostKeyboardFocus handlers.
                textBox_qty1.KeyDown += new KeyEventHandler(this.textBox_qty_KeyDown);
                textBox_qty2.KeyDown += new KeyEventHandler(this.textBox_qty_KeyDown);
                textBox_qty3.KeyDown += new KeyEventHandler(this.textBox_qty_KeyDown);
                textBox_qty4.KeyDown += new KeyEventHandler(this.textBox_qty_KeyDown);
                textBox_qty5.KeyDown += new KeyEventHandler(this.textBox_qty_KeyDown);
                textBox_qty6.KeyDown += new KeyEventHandler(this.textBox_qty_KeyDown);
                textBox_qty1.LostFocus += new RoutedEventHandler(this.textBox_qty_LostFocus);
                textBox_qty2.LostFocus += new RoutedEventHandler(this.textBox_qty_LostFocus);
                textBox_qty3.LostFocus += new RoutedEventHandler(this.textBox_qty_LostFocus);
                textBox_qty4.LostFocus += new RoutedEventHandler(this.textBox_qty_LostFocus);
                textBox_qty5.LostFocus += new RoutedEventHandler(this.textBox_qty_LostFocus);
                textBox_qty6.LostFocus += new RoutedEventHandler(this.textBox_qty_LostFocus);
                textBox_qty1.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_qty_LostKeyboardFocus);
                textBox_qty2.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_qty_LostKeyboardFocus);
                textBox_qty3.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_qty_LostKeyboardFocus);
                textBox_qty4.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_qty_LostKeyboardFocus);
                textBox_qty5.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_qty_LostKeyboardFocus);
                textBox_qty6.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.textBox_qty_LostKeyboardFocus);

                btn_CancelALL.Click += new RoutedEventHandler(this.CancelAll_Click); //取消所有單
                btn_CancelBuy.Click += new RoutedEventHandler(this.btnCancelBuy_Click); //取消買單
                btn_CancelSell.Click += new RoutedEventHandler(this.btnCancelSell_Click);//取消賣單

                // PreviewMouseWheel is a tunneling event, so myDataGrid_PreviewMouseWheel sees
                // wheel input before the DataGrid's own scrolling handles it.
                this.myDataGrid.PreviewMouseWheel += new MouseWheelEventHandler(myDataGrid_PreviewMouseWheel);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion

        private void OnSymbolClassificationsUpdate()
        {
        }

        /// <summary>
        /// Attached to SymbolInfoService.SymbolInfoUpdate in SubscriptionEvent; it passes the
        /// notification on to OnSymbolClassificationsUpdate.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            this.OnSymbolClassificationsUpdate();
        }
    }
}
