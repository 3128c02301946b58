/*
 * Runs the code-behind of a price-ladder order widget: a grid of rows around a center price whose
 * bid and ask cells place orders when clicked. ResetData and ChangeSize size the row collection
 * QuoteDataGridItemsSource from the grid's pixel height and fill prices tick by tick around the
 * current price. ToMidPrice and ToLastPrice move the center and redraw through
 * UpdateListPriceUnit, UpdateBidAskList_Greeks_Color and UpdateBidAskGrid. When the row count does
 * not grow, ChangeSize leaves the rows alone until ResetData has set alreadyResetData.
 * GetTradePreferenceSetting picks the starting order quantity and step, and GetAccountOrderQty
 * asks the trading API for per-account quantities and writes them into accountDatas.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Properties;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TCoreAPI;
using Util = TCoreAPI.Util;
using Puzzle.Predefine;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// Interaction logic for FlashOrderBoxLite.xaml
    /// </summary>
    public partial class FlashOrderBoxLite : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Builds one request for the sub-accounts that match the symbol's market and sends it
        /// through TradeAPI.DoSomething with the values 10 and 1. It then copies the per-account
        /// quantities in the reply onto the matching accountDatas rows. Call it after
        /// m_tradingAccount, Symbol and the quantity in NumberSetterControlViewModel are set,
        /// because all three go into the request.
        /// </summary>
        public void GetAccountOrderQty()
        {
            List<string> list = new List<string>();
            foreach (var subAcct in m_tradingAccount.SubAccounts)
            {
                // A sub-account is kept when its AccountType contains the letter that matches the
                // symbol prefix: S with TC.S., F with TC.F., O with TC.O. The test is Contains,
                // not equality, so a type holding several letters can match several prefixes. A
                // symbol with none of these prefixes keeps no sub-account.
                if ((subAcct.AccountType.Contains("S") && Symbol.StartsWith("TC.S.")) ||
                    (subAcct.AccountType.Contains("F") && Symbol.StartsWith("TC.F.")) ||
                    (subAcct.AccountType.Contains("O") && Symbol.StartsWith("TC.O.")))
                {
                    // Each entry is broker|account|QtyOrMultiplier|4|True, because a bool
                    // interpolates as True. For example, two sub-accounts give B1|A1|2|4|True and
                    // B1|A2|3|4|True, which are later joined with ~.
                    list.Add($"{subAcct.BrokerId}|{subAcct.AccountId}|{subAcct.QtyOrMultiplier}|4|{true}");
                }
            }

            int orderQty = viewModel.NumberSetterControlViewModel.CurrentNumber;
            JObject jsonObj = new JObject();
            jsonObj["BrokerID"] = m_tradingAccount.BrokerId;
            jsonObj["Account"] = m_tradingAccount.AccountId;
            jsonObj["Symbol"] = Symbol;
            jsonObj["SubAcctOrdData"] = String.Join("~", list);
            // The sign of the entered quantity is dropped, so -5 and 5 both send "5".
            jsonObj["OrderQty"] = Math.Abs(orderQty).ToString();
            // Starts as an empty string, so the reply check below reads no data if the call leaves
            // it unchanged.
            object objResult = "";
            var para = jsonObj.ToString(Formatting.None);

            commonLogs.Debug(this, "[GetAccountOrderQty] " + "DoSomething 10 1 " + para);
            TradeAPI.DoSomething(10, 1, para, ref objResult);
            commonLogs.Debug(this, "[GetAccountOrderQty] " + $"DoSomething ret= {objResult.ToString()}");
            try
            {
                // A null or empty reply leaves every OrderQty as it was.
                if (objResult != null && !String.IsNullOrEmpty(objResult.ToString()))
                {
                    JArray Json_AccountOrderQty = JsonConvert.DeserializeObject(objResult.ToString()) as JArray;
                    // An empty array means no account got a quantity, so every row is set to 0 and
                    // the loop below has nothing to do.
                    if (Json_AccountOrderQty.Count == 0)
                    {
                        foreach (var ac in accountDatas)
                        {
                            ac.OrderQty = 0;
                        }
                    }

                    foreach (var item in Json_AccountOrderQty)
                    {
                        var brokerID = item["BrokerID"].ToString();
                        var account = item["Account"].ToString();
                        int oq = 0;
                        // Entries whose Multiple is not an integer are skipped, and their rows
                        // keep their old OrderQty.
                        if (int.TryParse(item["Multiple"].ToString(), out oq))
                        {
                            int qty = oq;
                            qty = oq;

                            // Every row with this broker and account is zeroed first, and then
                            // only the first of them gets the quantity. So with duplicate rows for
                            // one account, only the first keeps a value: two rows for B1/A1 with
                            // Multiple 3 end as 3 and 0.
                            foreach (var ac in accountDatas)
                            {
                                if (ac.BrokerID == brokerID && ac.Account == account)
                                {
                                    ac.OrderQty = 0;
                                }
                            }

                            foreach (var ac in accountDatas)
                            {
                                if (ac.BrokerID == brokerID && ac.Account == account)
                                {
                                    ac.OrderQty = qty;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse failures and missing keys in the reply are logged here. Rows already
                // updated before the failure keep their new values.
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The menu starts empty; Menu_Opened supplies its items each time it opens.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            menu.Opened += new System.Windows.RoutedEventHandler(this.Menu_Opened);
            menu.Closed += new System.Windows.RoutedEventHandler(this.Menu_Closed);

            return menu;
        }

        /// <summary>
        /// Emptying the closed menu detaches the shared items, so the next Opened, on this or
        /// another menu, can add them again.
        /// </summary>
        private void Menu_Closed(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as ContextMenu).Items.Clear();
                SetSettingItem();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void Menu_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                // A WPF element can have only one logical parent, so each shared item is first
                // removed from whatever ContextMenu holds it. Adding it while it still has a
                // parent would throw InvalidOperationException.
                ContextMenu menu = sender as ContextMenu;
                menu.Items.Clear();
                foreach (var obj in list_menuItem)
                {
                    MenuItem item = obj as MenuItem;
                    if (item != null)
                    {
                        ContextMenu tp = item.Parent as ContextMenu;
                        if (tp != null)
                        {
                            tp.Items.Remove(item);
                        }

                        // Items whose parent is something other than a ContextMenu, such as a
                        // submenu, stay where they are and are not added.
                        if (item.Parent == null)
                        {
                            menu.Items.Add(item);
                        }
                    }
                    else
                    {
                        // Entries that are neither a MenuItem nor a Separator are ignored.
                        Separator separator = obj as Separator;
                        if (separator != null)
                        {
                            ContextMenu tp = separator.Parent as ContextMenu;
                            if (tp != null)
                            {
                                tp.Items.Remove(separator);
                            }

                            if (separator.Parent == null)
                            {
                                menu.Items.Add(separator);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Copies the check state of the clicked item onto the MenuItem stored in its Tag, then
        /// runs Item_Click on that stored item with null event args. An item without a Tag does
        /// nothing.
        /// </summary>
        private void Item3_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem.Tag != null)
            {
                MenuItem item = menuItem.Tag as MenuItem;
                item.IsChecked = menuItem.IsChecked;
                Item_Click(item, null);
            }
        }

        /// <summary>
        /// Same path as Item3_Click: the Tag item takes this item's check state and goes through
        /// Item_Click.
        /// </summary>
        private void Item2_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem.Tag != null)
            {
                MenuItem item = menuItem.Tag as MenuItem;
                item.IsChecked = menuItem.IsChecked;
                Item_Click(item, null);
            }
        }

        /// <summary>
        /// Only a change of NumberSetterOperatingType is handled. All six quick-quantity buttons
        /// then get their labels recomputed by CheckNumberButtonContent, based on whether the
        /// setter is now in Set mode.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumberSetterOperatingType")
            {
                bool isset = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set;
                this.btn_1.Content = CheckNumberButtonContent(isset, this.btn_1.Content);
                this.btn_5.Content = CheckNumberButtonContent(isset, this.btn_5.Content);
                this.btn_10.Content = CheckNumberButtonContent(isset, this.btn_10.Content);
                this.btn_20.Content = CheckNumberButtonContent(isset, this.btn_20.Content);
                this.btn_50.Content = CheckNumberButtonContent(isset, this.btn_50.Content);
                this.btn_100.Content = CheckNumberButtonContent(isset, this.btn_100.Content);
            }
        }

        private void SettingFontSize()
        {
            // FontSizeConverter accepts plain numbers and unit suffixes, so "12" gives 12.0 and
            // "12pt" gives 16.0 device-independent units. A string it cannot read throws here,
            // outside any try.
            m_fontSize = (double)new System.Windows.FontSizeConverter().ConvertFrom(this.FastOrderBox_DataGridFontSize);
        }

        /// <summary>
        /// Recomputes how many rows fit in myDataGrid, grows or shrinks QuoteDataGridItemsSource to
        /// match, and then redraws around nCenterPrice. A count larger than last time goes straight
        /// to adjusting the rows. A stable or smaller count changes them only after ResetData has
        /// finished.
        /// </summary>
        private void ChangeSize()
        {
            try
            {
                int nDataCnt_old = nGridDataCount;

                // One row of m_rowHeight plus 2 pixels is set aside, and the rest is divided by
                // m_rowHeight and rounded up. For example, a height of 402 with 20-pixel rows
                // gives 380/20 = 19 exactly, while 390 gives 370/20 = 18.5, so 18 + 1 = 19.
                if (((double)(myDataGrid.ActualHeight - m_rowHeight - 2) % m_rowHeight).Equals(0))
                {
                    nGridDataCount = (int)((double)(myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight);
                }
                else
                {
                    nGridDataCount = (int)((double)(myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight) + 1;
                }

                // When the count is the same as or smaller than last time, several early returns
                // stop repeated resize events at one size from rebuilding the rows.
                if (nDataCnt_old >= nGridDataCount)
                {
                    // The first such call only clears the flag and returns.
                    if (isFirstTimeChangeSize)
                    {
                        isFirstTimeChangeSize = false;
                        return;
                    }

                    // A zero nGridDataCount_old means no count has been recorded yet. The count is
                    // recorded now, and the method returns if rows already exist.
                    if (nGridDataCount_old == 0)
                    {
                        nGridDataCount_old = nGridDataCount;
                        if (QuoteDataGridItemsSource.Count > 0)
                        {
                            return;
                        }
                    }
                    else if (nGridDataCount_old == nGridDataCount)
                    {
                        return;
                    }

                    nGridDataCount_old = nGridDataCount;
                    //重新填充, 由ResetData強制執行
                    if (!alreadyResetData)
                    {
                        return;
                    }
                }

                if (QuoteDataGridItemsSource != null)
                {
                    if (QuoteDataGridItemsSource.Count == 0)
                    {
                        // An empty list is filled with nGridDataCount fresh rows, appended in
                        // order.
                        QuoteDataViewModel newData = null;
                        for (int i = 0; i < nGridDataCount; i++)
                        {
                            newData = new QuoteDataViewModel(this);
                            newData.Cursor_TypeR = Cursors.Hand;
                            newData.Cursor_TypeG = Cursors.Hand;
                            newData.Color_Bid = 3;
                            newData.Color_Ask = 1;
                            newData.Color_TBid = 19;
                            newData.Color_TAsk = 18;
                            newData.Font_Size = m_fontSize;
                            newData.Highlightdigit = highlightdigit;
                            newData.Symbol = Symbol;
                            newData.ini();
                            QuoteDataGridItemsSource.Add(newData);
                        }
                    }
                    else if (nGridDataCount > QuoteDataGridItemsSource.Count)
                    {
                        // D1 holds the count before inserting, because Count grows inside the
                        // loop. New rows go in at index 0, the top; for example, 15 rows with 19
                        // needed inserts 4.
                        int D1 = QuoteDataGridItemsSource.Count;
                        for (int i = 0; i < nGridDataCount - D1; i++)
                        {
                            QuoteDataViewModel newData = new QuoteDataViewModel(this);
                            newData.Cursor_TypeR = Cursors.Hand;
                            newData.Cursor_TypeG = Cursors.Hand;
                            newData.Color_Bid = 3;
                            newData.Color_Ask = 1;
                            newData.Color_TBid = 19;
                            newData.Color_TAsk = 18;
                            newData.Highlightdigit = highlightdigit;
                            newData.Symbol = Symbol;
                            newData.ini();
                            QuoteDataGridItemsSource.Insert(0, newData);
                        }
                    }
                    else if (nGridDataCount < QuoteDataGridItemsSource.Count)
                    {
                        // Rows are removed from index 0, the top, until the count matches. The
                        // Count check guards against an already empty list.
                        int D1 = QuoteDataGridItemsSource.Count;
                        for (int i = 0; i < D1 - nGridDataCount; i++)
                        {
                            if (QuoteDataGridItemsSource.Count > 0)
                            {
                                QuoteDataGridItemsSource.RemoveAt(0);
                            }
                        }
                    }

                    // Resets colors and font on every row except the last, because the bound stops
                    // at Count - 1.
                    for (int z = 0; z < QuoteDataGridItemsSource.Count - 1; z++)
                    {
                        QuoteDataGridItemsSource[z].Color_Bid = 3;
                        QuoteDataGridItemsSource[z].Color_Ask = 1;
                        QuoteDataGridItemsSource[z].Color_Price = 16;
                        QuoteDataGridItemsSource[z].Color_Down = 0;
                        QuoteDataGridItemsSource[z].Font_Size = m_fontSize;
                    }

                    // Int64.MinValue means no center price is known yet. Prices, colors and the
                    // bid/ask grid are redrawn only when there is a center and a symbol.
                    if (nCenterPrice != Int64.MinValue && this.Symbol != "")
                    {
                        UpdateListPriceUnit(nCenterPrice, this.Symbol);
                        UpdateBidAskList_Greeks_Color(this.Symbol, AskPriceVolume, BidPriceVolume, true);
                        UpdateBidAskGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Creates a single cleared account row and binds it to dataGrid_position, so
        /// SelectedAccount is the object that grid shows.
        /// </summary>
        private void InitializeAccountDataViewModel()
        {
            try
            {
                SelectedAccount = new AccountDataViewModel();
                SelectedAccount.AccountDataClear();
                accountDataViewModels.Add(SelectedAccount);
                dataGrid_position.ItemsSource = accountDataViewModels;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Creates one cleared summary row with an empty symbol and binds it to dataGrid_quote.
        /// </summary>
        private void InitializeQuoteSummaryDataViewModel()
        {
            try
            {
                QuoteSummary = new QuoteSummaryDataViewModel("");
                QuoteSummary.ClearData();
                quoteSummaryDataViewModels.Add(QuoteSummary);
                dataGrid_quote.ItemsSource = quoteSummaryDataViewModels;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void InitializeOrderSettingViewModel()
        {
            try
            {
                OrderSetting = new OrderSettingViewModel();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Chooses the starting order quantity and step for the symbol. A remembered m_qty above 0
        /// wins. Otherwise, when the saved layout quantity is not positive or a group account uses
        /// EqualQ, it takes the preference ORDER_QTY, or a default of 100 for TC.S symbols and 1
        /// for others. In all remaining cases it uses the saved layout quantity.
        /// </summary>
        private void GetTradePreferenceSetting(string symbol)
        {
            try
            {
                // Each field is read with its own call to Util.GetTradePreferenceSetting for the
                // same symbol.
                var price = Util.GetTradePreferenceSetting(symbol).PRICE;

                int orderQty = Util.GetTradePreferenceSetting(symbol).ORDER_QTY;
                if (m_tradingAccount != null)
                {
                    if (m_tradingAccount.AccountGroupType == AccountGroupType.GrpAcct)
                    {
                        // -999 marks an EqualQ group account. Because it is not positive, the
                        // branch below skips both layoutSave.OrderQty and the preference and falls
                        // back to the default. For example, a TC.S symbol ends with 100, and
                        // layoutSave.OrderQty becomes 100.
                        if (m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.EqualQ)
                            orderQty = -999;
                    }
                }

                int changeQty = Util.GetTradePreferenceSetting(symbol).CHANGE_QTY;
                commonLogs.Debug(this, "[GetTradePreferenceSetting] CHANGE_QTY = " + changeQty.ToString());
                commonLogs.Debug(this, "[GetTradePreferenceSetting] ORDER_QTY = " + orderQty.ToString());
                commonLogs.Debug(this, "[GetTradePreferenceSetting] PRICE = " + price);

                // Switching to another account or symbol drops the remembered m_qty, so the new
                // one starts from its preference or layout value. The first call only records the
                // account and symbol.
                if (preference_tradingAccount == null)
                {
                    preference_tradingAccount = m_tradingAccount;
                }
                else if (preference_tradingAccount != m_tradingAccount)
                {
                    preference_tradingAccount = m_tradingAccount;
                    m_qty = 0;
                }

                if (String.IsNullOrEmpty(preference_symbol))
                {
                    preference_symbol = symbol;
                }
                else if (preference_symbol != symbol)
                {
                    preference_symbol = symbol;
                    m_qty = 0;
                }

                if (m_qty > 0)
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = m_qty;
                }
                else if (layoutSave.OrderQty <= 0 || orderQty == -999)
                {
                    if (orderQty > 0)
                    {
                        viewModel.NumberSetterControlViewModel.CurrentNumber = orderQty;
                    }
                    else
                    {
                        if (symbol.StartsWith("TC.S"))
                        {
                            viewModel.NumberSetterControlViewModel.CurrentNumber = 100;
                        }
                        else
                        {
                            viewModel.NumberSetterControlViewModel.CurrentNumber = 1;
                        }
                    }

                    // The chosen value is saved, so the next call takes the layout path unless the
                    // value is not positive or the account is EqualQ.
                    layoutSave.OrderQty = viewModel.NumberSetterControlViewModel.CurrentNumber;
                }
                else
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = layoutSave.OrderQty;
                }

                // A missing or non-positive CHANGE_QTY gives a step of 1.
                if (changeQty > 0)
                {
                    IncrementQty = changeQty;
                }
                else
                {
                    IncrementQty = 1;
                }

                // Called with -1 only after the quantity and step are set.
                UpdateGroupAccountOrderQty(-1);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private bool bProcessing = false;
        private bool bRestData2 = false;
        /// <summary>
        /// A one-shot redraw around m_price: after the first call bRestData2 stays true, and later
        /// calls return at once. The price is scaled by 10^10 into an Int64, so 12.5 gives
        /// 125000000000. Nothing happens while m_price is not positive or m_symbol is empty.
        /// </summary>
        private void ResetData2()
        {
            if (bRestData2)
            {
                return;
            }

            bRestData2 = true;
            if (m_price > 0 && !String.IsNullOrEmpty(m_symbol))
            {
                var newPrice = (Int64)((m_price) * 10000000000);
                UpdateListPriceUnit(newPrice, m_symbol);
                UpdateBidAskList_Greeks_Color(m_symbol, AskPriceVolume, BidPriceVolume, true);
            }
        }

        /// <summary>
        /// Rebuilds the ladder for the current symbol. It clears the grid, sets the TAS flag and
        /// the bid/offer captions, and sizes the rows the same way ChangeSize does. It then fills
        /// prices on a worker thread and posts UI work back to the dispatcher. It returns at once
        /// while isResetData is true, and sets that flag before doing any work.
        /// </summary>
        private void ResetData()
        {
            if (isResetData)
            {
                return;
            }

            isResetData = true;
            try
            {
                ClearDataGrid();

                if (symbolInfo != null)
                {
                    // IsTAS is true only for symbols starting with TC.F.INE.scTAS.
                    if (m_symbolInfoBase.Symbol.StartsWith("TC.F.INE.scTAS"))
                    {
                        IsTAS = true;
                    }
                    else
                    {
                        IsTAS = false;
                    }

                    // Options take one pair of resource captions and all other symbol types
                    // another. Both pairs are set later, at ContextIdle, on the UI thread.
                    if (symbolInfo.SymbolType == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            this.viewModel.BidShow = Func.GetResource("FastOrderBox.k005").ToString();
                            this.viewModel.OfferShow = Func.GetResource("FastOrderBox.k006").ToString();
                        }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            this.viewModel.BidShow = Func.GetResource("FastOrderBox.k007").ToString();
                            this.viewModel.OfferShow = Func.GetResource("FastOrderBox.k008").ToString();
                        }));
                    }
                }

                if (((double)(myDataGrid.ActualHeight - m_rowHeight - 2) % m_rowHeight).Equals(0))
                {
                    nGridDataCount = (int)((double)(myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight);
                }
                else
                {
                    nGridDataCount = (int)((double)(myDataGrid.ActualHeight - m_rowHeight - 2) / m_rowHeight) + 1;
                }

                // The worker walks rows 0 to nGridDataCount - 1 with nCenterIndex = nGridDataCount
                // / 2. Row i gets the price n = nCenterIndex - i ticks from m_price through
                // GetPriceByTick, and the center row gets m_price itself. For example, 19 rows
                // give center 9: row 0 uses n = 9, row 9 shows m_price, and row 18 uses n = -9.
                // When m_price is not positive, rows are added with empty prices.
                Thread tmp = new Thread(() =>
                {
                    try
                    {
                        int nCenterIndex = nGridDataCount / 2;
                        Int64 newPrice = (Int64)((m_price) * 10000000000);
                        int NoOfRowsInList = QuoteDataGridItemsSource.Count;

                        bool bAddRow = false;
                        for (int i = 0; i < nGridDataCount; i++)
                        {
                            // Indexes past the current count need a new row; existing rows only
                            // get their Price rewritten.
                            if (i > NoOfRowsInList - 1)
                            {
                                QuoteDataViewModel myData = new QuoteDataViewModel(this);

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
                                if (m_price > 0)
                                {
                                    //住下(以當下聚焦點爲基準)
                                    int n = nCenterIndex - i;

                                    if (n == 0)
                                    {
                                        myData.Price = m_price.ToString();
                                    }
                                    else
                                    {
                                        var price = TCoreAPI.Util.GetPriceByTick(m_symbol, m_price, n);
                                        // A price of 0 or less from GetPriceByTick leaves the
                                        // row's Price as it was, which is empty for a new row.
                                        if (price > 0)
                                        {
                                            myData.Price = price.ToString();
                                        }
                                    }
                                }

                                bAddRow = true;
                                // The worker runs on its own thread and does not own the
                                // dispatcher, so new rows are added through BeginInvoke, in order.
                                if (Dispatcher.CheckAccess())
                                {
                                    QuoteDataGridItemsSource.Add(myData);
                                }
                                else
                                {
                                    Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        QuoteDataGridItemsSource.Add(myData);
                                    }));
                                }
                            }
                            else
                            {
                                if (m_price > 0)
                                {
                                    int n = nCenterIndex - i;
                                    if (n == 0)
                                    {
                                        QuoteDataGridItemsSource[i].Price = m_price.ToString();
                                    }
                                    else
                                    {
                                        var price = TCoreAPI.Util.GetPriceByTick(m_symbol, m_price, n);
                                        if (price > 0)
                                        {
                                            QuoteDataGridItemsSource[i].Price = price.ToString();
                                        }
                                    }
                                }
                            }
                        }

                        // After the fill, surplus rows are trimmed from the end on the UI thread.
                        try
                        {
                            if (Dispatcher.CheckAccess())
                            {
                                while (QuoteDataGridItemsSource.Count > nGridDataCount)
                                {
                                    QuoteDataGridItemsSource.Remove(QuoteDataGridItemsSource.Last());
                                }
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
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

                        // Once the rows are in place, this recomputes prices around nCenterPrice
                        // if no list has been set yet or rows were added. It binds the grid the
                        // first time and sets alreadyResetData, which lets ChangeSize adjust the
                        // rows on later shrinks.
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
                        {
                            try
                            {
                                if (bNotYetSetPriceList | bAddRow)
                                {
                                    UpdateListPriceUnit(nCenterPrice, Symbol);
                                }

                                if (myDataGrid.ItemsSource == null)
                                {
                                    myDataGrid.ItemsSource = QuoteDataGridItemsSource;
                                }
                                this.alreadyResetData = true;
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }));

                        // Cell styles are applied at the lower ApplicationIdle priority, after the
                        // ContextIdle work, to columns 0 to 4 and 6; column 5 keeps its style. A
                        // missing column throws and is logged.
                        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                        {
                            try
                            {
                                myDataGrid.Columns[0].CellStyle = this.Resources["CellStyleReportBuy"] as Style;
                                myDataGrid.Columns[1].CellStyle = this.Resources["CellStyleBid"] as Style;
                                myDataGrid.Columns[2].CellStyle = this.Resources["CellStylePrice"] as Style;
                                myDataGrid.Columns[3].CellStyle = this.Resources["CellStyleAsk"] as Style;
                                myDataGrid.Columns[4].CellStyle = this.Resources["CellStyleReportSell"] as Style;
                                myDataGrid.Columns[6].CellStyle = this.Resources["CellStyleTradeQuantity"] as Style;
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }));
                    }
                    catch (Exception e)//匿名函數不接
                    {
                        commonLogs.Error(this, e);
                    }
                });
                tmp.Start();

                // ReLoadReport is queued from the calling thread right after the worker starts.
                // Whether it runs before or after the worker's posted updates depends on thread
                // timing.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new ThreadStart(() =>
                        {
                            ReLoadReport();
                        }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #region Events
        /// <summary>
        /// Places an order at the clicked bid cell's price when buying is enabled. It then leaves
        /// price-change mode and restores each row's change cursors to the normal buy and sell
        /// cursors.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Bid(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!viewModel.EnableBuy)
                {
                    return;
                }

                Grid grid = sender as Grid;
                // An empty or two-space tag marks a row with no price. A null Tag throws here and
                // is logged.
                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();
                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Bid] strPrice = " + strPrice.ToString());
                decimal price;
                // When the tag is not a number, it may be the row's QuoteDataViewModel, and that
                // row's Price is tried instead. Inside this block, viewModel names the row, not
                // the widget's field.
                if (!decimal.TryParse(strPrice, out price))
                {
                    QuoteDataViewModel viewModel = grid.Tag as QuoteDataViewModel;
                    if (viewModel != null)
                    {
                        strPrice = viewModel.Price;
                    }
                }
                // An unparsable price places no order and leaves price-change mode as it was.
                if (decimal.TryParse(strPrice, out price))
                {
                    NewOrder(2, 1, strPrice);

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

        /// <summary>
        /// Mirror of the bid handler, gated by EnableSell and passing 2 instead of 1 as the second
        /// argument to NewOrder.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Ask(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!viewModel.EnableSell)
                {
                    return;
                }

                Grid grid = sender as Grid;
                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();
                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Ask] strPrice = " + strPrice.ToString());
                decimal price;
                if (!decimal.TryParse(strPrice, out price))
                {
                    QuoteDataViewModel viewModel = grid.Tag as QuoteDataViewModel;
                    if (viewModel != null)
                    {
                        strPrice = viewModel.Price;
                    }
                }
                if (decimal.TryParse(strPrice, out price))
                {
                    NewOrder(2, 2, strPrice);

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

        /// <summary>
        /// A double click recenters the ladder on the last trade price. Every click, single or
        /// double, also leaves price-change mode.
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

        /// <summary>
        /// Recenters the ladder on midPrice and redraws it. Returns true only when the center
        /// actually moved. Returns false when it was already there, on an error, or when
        /// FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid is "1" while the mouse is over
        /// the grid, so the ladder does not shift under the cursor.
        /// </summary>
        public bool ToMidPrice()
        {
            try
            {
                if (FlashOrderBoxLite_DoNotAutoCenterPriceWhenCursorInGrid == "1" && mouseInDataGrid)//不要自動移動價格軸
                {
                    return false;
                }

                if (nCenterPrice != midPrice)
                {
                    nCenterPrice = midPrice;
                    UpdateListPriceUnit(midPrice, Symbol);
                    UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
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
        /// Same recentering as ToMidPrice but on tradingPrice, with no mouse check and no result.
        /// </summary>
        public void ToLastPrice()
        {
            try
            {
                if (nCenterPrice != tradingPrice)
                {
                    nCenterPrice = tradingPrice;
                    UpdateListPriceUnit(nCenterPrice, Symbol);
                    UpdateBidAskList_Greeks_Color(Symbol, AskPriceVolume, BidPriceVolume, true);
                    UpdateBidAskGrid();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void grid_report_sell_SL_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void grid_report_sell_S_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Records the hovered report cell's price from its Tag, plus a side from its text color: 1
        /// for the color marked buy, 2 for the one marked sell, 0 otherwise. The cell's first child
        /// must be a Viewbox around a TextBlock; any other shape throws and is logged.
        /// </summary>
        private void grid_report_sell_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid.Tag == null)
                {
                    return;
                }

                strRpWinPrice = grid.Tag.ToString();
                TextBlock textBlock = (grid.Children[0] as Viewbox).Child as TextBlock;
                if (textBlock.Foreground.ToString() == "#FFD0492D")//買
                {
                    nRpSide = 1;
                }
                else if (textBlock.Foreground.ToString() == "#FF68AC4E")//賣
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
        /// Resizing is deferred to ContextIdle, below the layout priorities, so ChangeSize reads
        /// ActualHeight after layout has applied the change.
        /// </summary>
        private void HidTop_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
            new ThreadStart(() =>
            {
                ChangeSize();
            }));
        }

        private void ShowTop_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
            new ThreadStart(() =>
            {
                ChangeSize();
            }));
        }

        /// <summary>
        /// Collapsing the cancel area gives its height to the ladder, so the deferred ChangeSize
        /// can add rows.
        /// </summary>
        private void HidBottom_Click(object sender, RoutedEventArgs e)
        {
            CancelGrid.Visibility = Visibility.Collapsed;
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
            new ThreadStart(() =>
            {
                ChangeSize();
            }));
        }

        /// <summary>
        /// Showing the cancel area again takes height back, and the deferred ChangeSize drops rows
        /// only once ResetData has finished.
        /// </summary>
        private void ShowBottom_Click(object sender, RoutedEventArgs e)
        {
            CancelGrid.Visibility = Visibility.Visible;
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
            new ThreadStart(() =>
            {
                ChangeSize();
            }));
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

        #endregion
    }
}
