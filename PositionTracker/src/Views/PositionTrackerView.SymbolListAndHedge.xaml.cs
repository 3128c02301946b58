/*
 * Drives the hedge-product picker popup and the hedge-quantity workflow of the position tracker.
 * Opening the picker resolves a starting symbol, then GetSymbolList fills the month strip and
 * symbol list on a background thread and sends every control change through the dispatcher.
 * Picking a symbol stores it as the hedge of the current summary (m_sumPos), switches the Greeks
 * subscription and queues StartCalcHedgeQty. CalcHedgeQty drains that queue on a worker, sums the
 * position deltas read from the detail grid and writes a signed HedgeQty back to each summary. The
 * hedge button writes all non-zero hedges to an INI section and asks the platform to open an order
 * widget, while PositionListSort rebuilds the position list with each group's summary row ahead of
 * its details.
 */
using Newtonsoft.Json;
using PositionTracker.DataModels;
using PositionTracker.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace PositionTracker.Views
{
    /// <summary>
    /// Interaction logic for PositionTrackerView.xaml
    /// </summary>
    public partial class PositionTrackerView : UserControl, IMasterWidget, IDisposable, IChannelObject
    {
        /// <summary>
        /// Serializes the background bodies of overlapping GetSymbolList calls, so one thread has
        /// posted all of its UI actions before the next thread starts posting its own.
        /// </summary>
        private readonly object m_symbolListLock = new object();
        /// <summary>
        /// Rebuilds the picker's month strip and symbol list for a month and a filter (cp). The
        /// work runs on a new thread and every control change goes through Dispatcher.BeginInvoke.
        /// These actions share one priority and run in posting order, so the clear runs first and
        /// the re-attach of SelectionChanged runs last. An empty month or cp leaves the stored
        /// m_month or m_cp unchanged, but the local parameters are still used for filtering.
        /// </summary>
        private void GetSymbolList(string month, string cp)
        {
            var work = new Thread(() =>
            {
                lock (m_symbolListLock)
                try
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // SelectionChanged is detached while items are added, so setting
                        // SelectedItem in code below does not pick a hedge symbol. The last queued
                        // action attaches it again.
                        listBox.SelectionChanged -= ListBox_SelectionChanged;
                        stackPanel_month.Children.Clear();
                        
                        listBox.Items.Clear();

                    }));

                    // Only non-empty values overwrite the remembered month and filter;
                    // Item_MouseLeftButtonDown later reuses m_cp.
                    if (!string.IsNullOrEmpty(month))
                    {
                        m_month = month;
                    }
                    if (!string.IsNullOrEmpty(cp))
                    {
                        m_cp = cp;
                    }

                    // classTypeInfo stays null when the selected symbol has four or fewer
                    // dot-separated parts, and the method then returns with the lists left
                    // cleared.
                    ClassTypeInfo classTypeInfo = null;
                    string real_symbol = viewModel.SelectedSymbolInfo.Symbol;
                    string[] arr_symbol = viewModel.SelectedSymbolInfo.Symbol.Split('.');
                    // The fifth dot-separated part is read as the month; for a five-part symbol
                    // ending in HOT, arr_symbol[4] is "HOT".
                    if (arr_symbol.Length > 4)
                    {
                        string symbolMonth = arr_symbol[4];
                        // A HOT or HOT2 symbol is resolved to the concrete contract named in the
                        // instrument info, and the class type comes from that contract rather than
                        // from the selected symbol.
                        if (symbolMonth == "HOT")
                        {
                            real_symbol = TCoreAPI.Util.GetInstrumentInfo(viewModel.SelectedSymbolInfo.Symbol).HotMonth;
                            // A requested month of HOT or HOT2 is replaced by the month part of
                            // the resolved contract, so later month matching and selection use a
                            // real month.
                            if (month == "HOT" || month == "HOT2")
                            {
                                month = real_symbol.Split('.')[4];
                            }
                            SymbolInfoBase hotInfo = PositionTrackerModule.SymbolInfoService.GetSymbolInfo(real_symbol);
                            classTypeInfo = PositionTrackerModule.SymbolInfoService.GetClassTypeInfo(hotInfo.ExchangeInfo.Code, hotInfo.ClassTypeInfo.Code, hotInfo.SymbolType.ToString());
                        }
                        else if (symbolMonth == "HOT2")
                        {
                            real_symbol = TCoreAPI.Util.GetInstrumentInfo(viewModel.SelectedSymbolInfo.Symbol).HotMonth2;
                            if (month == "HOT" || month == "HOT2")
                            {
                                month = real_symbol.Split('.')[4];
                            }
                            SymbolInfoBase hot2Info = PositionTrackerModule.SymbolInfoService.GetSymbolInfo(real_symbol);
                            classTypeInfo = PositionTrackerModule.SymbolInfoService.GetClassTypeInfo(hot2Info.ExchangeInfo.Code, hot2Info.ClassTypeInfo.Code, hot2Info.SymbolType.ToString());
                        }
                        else
                        {
                            SymbolInfoBase selectedInfo = viewModel.SelectedSymbolInfo;
                            classTypeInfo = PositionTrackerModule.SymbolInfoService.GetClassTypeInfo(selectedInfo.ExchangeInfo.Code, selectedInfo.ClassTypeInfo.Code, selectedInfo.SymbolType.ToString());
                        }
                    }
                    if (classTypeInfo == null)
                    {
                        return;
                    }

                    // Symbols starting with TC.O, or a month of 000000, use the month-strip view;
                    // other TC.F symbols get a flat contract list; any other symbol adds nothing
                    // to either list.
                    if (real_symbol.StartsWith("TC.O") || month == "000000")
                    {
                        // Each iteration has its own _month variable, so every queued closure tags
                        // and labels its own month. The header drops the first two characters, so
                        // a month of "202406" shows as "2406".
                        foreach (string _month in classTypeInfo.MonthList)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                MonthItem item = new MonthItem();
                                item.Tag = _month;
                                item.MouseLeftButtonDown += Item_MouseLeftButtonDown;
                                item.viewModel.Header = _month.Substring(2);
                                stackPanel_month.Children.Add(item);
                                // In underlying mode (cp "U") the month items are still created,
                                // but they are hidden.
                                if (cp == "U")
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                                if (_month == month)
                                {
                                    item.viewModel.IsSelected = true;
                                }
                            }));
                        }

                        // A cp of "U" lists distinct underlyings instead of contracts; any other
                        // value acts as a substring filter on symbol strings.
                        if (cp == "U")
                        {
                            List<string> underlyingList = new List<string>();
                            // Exchange codes containing CFFEX take UnderlyingFList. Others take
                            // UnderlyingList, which is swapped for the class's sorted future
                            // symbols when its first entry starts with TC.F and that lookup
                            // returns at least one symbol. A failed lookup is swallowed and the
                            // original list is kept.
                            if (classTypeInfo.ExchangeInfo.Code.Contains("CFFEX"))
                            {
                                underlyingList = classTypeInfo.UnderlyingFList.Distinct().ToList();
                            }
                            else
                            {
                                underlyingList = classTypeInfo.UnderlyingList.Distinct().ToList();
                                if (underlyingList[0].StartsWith("TC.F"))
                                {
                                    try
                                    {
                                        List<string> futureSymbols = PositionTrackerModule.SymbolInfoService.GetClassTypeInfo(classTypeInfo.ExchangeInfo.Code, classTypeInfo.Code, SymbolType.Future.ToString()).SymbolInfoDictionary.Keys.ToList();
                                        futureSymbols.Sort();
                                        if (futureSymbols.Count > 0)
                                        {
                                            underlyingList = futureSymbols;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            foreach (string underlying in underlyingList)
                            {
                                // Entries containing TC.F.U_ or .000000 are left out of the
                                // underlying list.
                                if (!underlying.Contains("TC.F.U_") && !underlying.Contains(".000000"))
                                {
                                    SymbolInfoBase symbolInfo = PositionTrackerModule.SymbolInfoService.GetSymbolInfo(underlying);
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        SymbolItem item = new SymbolItem();
                                        item.viewModel.Name = symbolInfo.Name;
                                        item.viewModel.Symbol = symbolInfo.Symbol;
                                        item.viewModel.SymbolName = symbolInfo.SymbolName;
                                        item.viewModel.ShortName = symbolInfo.ShortName;
                                        item.viewModel.TradeSymbol = symbolInfo.TradeSymbol;
                                        listBox.Items.Add(item);
                                    }));
                                }
                            }
                        }
                        else
                        {
                            // A contract is listed only when its symbol contains cp and its month
                            // part, plus any price-adjust text, equals month.
                            foreach (SymbolInfoBase symbolInfo in classTypeInfo.SymbolInfoHashSet)
                            {
                                if (symbolInfo.Symbol.Contains(cp))
                                {
                                    string[] parts = symbolInfo.Symbol.Split('.');
                                    string symbolMonth = "";
                                    if (parts.Length > 4)
                                    {
                                        symbolMonth = parts[4];
                                    }
                                    // Price-adjust text from SetPRIADJ is appended to the month
                                    // part unless the third part is SSE or SZSE, which compare on
                                    // the bare month. For example, month part 2406 with adjust
                                    // text X compares as 2406X.
                                    string priceAdjust = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", symbolInfo.Symbol);
                                    if (!string.IsNullOrEmpty(priceAdjust))
                                    {
                                        string exchange = "";
                                        if (parts.Length > 2)
                                        {
                                            exchange = parts[2];
                                        }
                                        if (exchange != "SSE" && exchange != "SZSE")
                                        {
                                            symbolMonth += priceAdjust;
                                        }
                                    }
                                    if (symbolMonth == month)
                                    {
                                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            SymbolItem item = new SymbolItem();
                                            item.viewModel.Name = symbolInfo.Name;
                                            item.viewModel.Symbol = symbolInfo.Symbol;
                                            // The hedge type chosen in the popup sets the display
                                            // name. For Future the two listed prefixes and the
                                            // -C-/-P- segments are stripped; otherwise the name is
                                            // shown unchanged.
                                            if (select_callputitem == "Future")
                                            {
                                                item.viewModel.SymbolName = symbolInfo.SymbolName.Replace("购 ", "").Replace("沽 ", "").Replace("-C-", "-").Replace("-P-", "-");
                                            }
                                            else
                                            {
                                                item.viewModel.SymbolName = symbolInfo.SymbolName;
                                            }
                                            item.viewModel.ShortName = symbolInfo.ShortName;
                                            item.viewModel.TradeSymbol = symbolInfo.TradeSymbol;
                                            listBox.Items.Add(item);
                                        }));
                                    }
                                }
                            }
                        }
                    }
                    else if (real_symbol.StartsWith("TC.F"))
                    {
                        // For TC.F.TWF symbols every contract in the class is listed in key order,
                        // skipping entries that are not FutureSymbolInfo or have an empty Month.
                        // The entry equal to real_symbol is selected and scrolled into view.
                        if (real_symbol.StartsWith("TC.F.TWF"))
                        {
                            List<string> keys = classTypeInfo.SymbolInfoDictionary.Keys.ToList();
                            keys.Sort();
                            foreach (string key in keys)
                            {
                                SymbolInfoBase symbolInfo = classTypeInfo.SymbolInfoDictionary[key];
                                if (symbolInfo != null)
                                {
                                    FutureSymbolInfo futureInfo = symbolInfo as FutureSymbolInfo;
                                    if (futureInfo != null && !string.IsNullOrEmpty(futureInfo.Month))
                                    {
                                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            // An exception while building one item is swallowed
                                            // here instead of reaching the dispatcher's
                                            // unhandled-exception handling.
                                            try
                                            {
                                                SymbolItem item = new SymbolItem();
                                                item.viewModel.Name = symbolInfo.Name;
                                                item.viewModel.Symbol = symbolInfo.Symbol;
                                                item.viewModel.SymbolName = symbolInfo.SymbolName.Replace("购 ", "").Replace("沽 ", "").Replace("-C-", "-").Replace("-P-", "-");
                                                item.viewModel.ShortName = symbolInfo.ShortName;
                                                item.viewModel.TradeSymbol = symbolInfo.TradeSymbol;
                                                listBox.Items.Add(item);
                                                if (symbolInfo.Symbol == real_symbol)
                                                {
                                                    listBox.SelectedItem = item;
                                                    listBox.ScrollIntoView(item);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Other futures get one candidate per listed month by swapping the
                            // month part. With month 2406 and otherMonth 2409, a symbol ending
                            // ".2406" becomes one ending ".2409". String.Replace changes every
                            // occurrence of "." + month, and months without symbol info are
                            // skipped.
                            foreach (string otherMonth in classTypeInfo.MonthList)
                            {
                                string monthSymbol = real_symbol.Replace("." + month, "." + otherMonth);
                                SymbolInfoBase symbolInfo = PositionTrackerModule.SymbolInfoService.GetSymbolInfo(monthSymbol);
                                if (symbolInfo != null)
                                {
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            SymbolItem item = new SymbolItem();
                                            item.viewModel.Name = symbolInfo.Name;
                                            item.viewModel.Symbol = symbolInfo.Symbol;
                                            item.viewModel.SymbolName = symbolInfo.SymbolName.Replace("购 ", "").Replace("沽 ", "").Replace("-C-", "-").Replace("-P-", "-");
                                            item.viewModel.ShortName = symbolInfo.ShortName;
                                            item.viewModel.TradeSymbol = symbolInfo.TradeSymbol;
                                            listBox.Items.Add(item);
                                            if (symbolInfo.Symbol == real_symbol)
                                            {
                                                listBox.SelectedItem = item;
                                                listBox.ScrollIntoView(item);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }));
                                }
                            }
                        }
                    }

                    // This is queued after all additions, so it runs once the list is filled: with
                    // nothing selected the list scrolls to its first item, and the handler is
                    // attached again.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        if (listBox.SelectedItem == null && listBox.Items.Count > 0)
                        {
                            listBox.ScrollIntoView(listBox.Items[0]);
                        }
                        listBox.SelectionChanged += ListBox_SelectionChanged;
                    }));
                }

                catch (Exception)
                {
                }
            });
            // The call returns at once; the lists change only as the dispatcher runs the queued
            // actions.
            work.Start();
        }
        /// <summary>
        /// Makes the clicked month the only selected one and reloads the symbol list for it with
        /// the remembered filter m_cp. Clicking a month that is already selected does nothing.
        /// </summary>
        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MonthItem item = sender as MonthItem;

                if (!item.viewModel.IsSelected)
                {
                    item.viewModel.IsSelected = true;
                    foreach (MonthItem myitem in stackPanel_month.Children)
                    {
                        if (myitem != item)
                        {
                            myitem.viewModel.IsSelected = false;
                        }
                    }

                    string month = item.Tag.ToString();

                    GetSymbolList(month, m_cp);

                }
            }
            catch (Exception err)
            {
                TCoreAPI.Logger.Exception(this, err);
            }
        }
        /// <summary>
        /// Sets the picked symbol as the hedge of m_sumPos, switches the Greeks subscription and
        /// queues a hedge recalculation. It then closes the popup after 0.2 s and re-fits the hedge
        /// column. This runs only for a non-null selection; a symbol without symbol info still
        /// closes the popup but leaves m_sumPos untouched.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox.SelectedItem != null)
                {
                    SymbolItem myitem = listBox.SelectedItem as SymbolItem;
                    if (!string.IsNullOrEmpty(myitem.viewModel.Symbol))
                    {
                        SymbolInfoBase symbolInfoBase = PositionTrackerModule.SymbolInfoService.GetSymbolInfo(myitem.viewModel.Symbol);

                        if (m_sumPos != null && symbolInfoBase != null)
                        {
                            // The type is set first, and both subscription checks below read it.
                            m_sumPos.HedgeSymbolType = select_callputitem;

                            if (m_sumPos.HedgeSymbol != symbolInfoBase.Symbol)
                            {
                                // Greeks are subscribed with this view's hash code as the key.
                                // When the hedge leaves a TC.O option, that subscription is
                                // dropped and the old delta is cleared, because CalcHedgeQty
                                // divides by HedgeSymbolDelta.
                                if (m_sumPos.HedgeSymbol.StartsWith("TC.O") && m_sumPos.HedgeSymbolType == "Option")
                                {
                                    PositionTrackerModule.QuoteService.UnSubGreeksEx(m_sumPos.HedgeSymbol, this.GetHashCode().ToString(), "");
                                    m_sumPos.HedgeSymbolDelta = "";
                                }
                                m_sumPos.HedgeSymbol = symbolInfoBase.Symbol;
                            }
                            // An Option hedge on a TC.O symbol needs a delta in HedgeSymbolDelta;
                            // without a parsable non-zero value the Option branch of CalcHedgeQty
                            // leaves the quantity at 0.
                            if (m_sumPos.HedgeSymbol.StartsWith("TC.O") && m_sumPos.HedgeSymbolType == "Option")
                            {
                                PositionTrackerModule.QuoteService.SubGreeksEx(m_sumPos.HedgeSymbol, this.GetHashCode().ToString(), "");
                            }

                            this.StartCalcHedgeQty(m_sumPos);
                        }
                    }
                    // Any pending close from MouseLeave is cancelled. The short DispatcherTimer
                    // below closes the popup instead and stops itself after its first tick.
                    if (timer_leave != null)
                    {
                        timer_leave.Dispose();
                        timer_leave = null;
                    }
                    DispatcherTimer _timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.2) };
                    _timer.Tick += (object _sender, EventArgs _e) =>
                    {
                        PART_ExtendPopup.IsOpen = false;
                        _timer.Stop();
                    };
                    _timer.Start();

                    // Setting the width to 0 and then back to Auto makes the column measure itself
                    // again against the new hedge product text.
                    sync.Post((_) =>
                    {
                        col_HedgeProduct.Width = new DataGridLength(0);
                        col_HedgeProduct.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                    }, null);

                }
            }
            catch (Exception err)
            {
                TCoreAPI.Logger.Exception(this, err);
            }
        }
        /// <summary>
        /// Queues a summary for hedge calculation, skipping it if it is already queued. The worker
        /// is created and started on first use and resumed on later calls, so one worker object is
        /// reused.
        /// </summary>
        public void StartCalcHedgeQty(PositionSummary sumPos)
        {
            if (!queue_CalcHedgeQty.Contains(sumPos))
            {
                queue_CalcHedgeQty.Enqueue(sumPos);
            }

            if (worker_CalcHedgeQty == null)
            {
                this.worker_CalcHedgeQty = new Worker_CalcHedgeQty(this);
                this.worker_CalcHedgeQty.Start();
            }
            else
            {
                this.worker_CalcHedgeQty.Resume();
            }
        }

        /// <summary>
        /// Drains the hedge queue. For each summary it collects the matching detail rows, sums
        /// their deltas and turns the sum into a signed HedgeQty: positive to buy, negative to
        /// sell. It waits one second first and stops when the queue is empty or a null entry is
        /// dequeued. An exception for one summary is logged and the loop goes on with the next.
        /// </summary>
        public void CalcHedgeQty()
        {
            Thread.Sleep(1000);

            while (true)
            {
                PositionSummary myItem;
                if (!queue_CalcHedgeQty.TryDequeue(out myItem))
                {
                    break;
                }

                try
                {
                    if (myItem == null)
                    {
                        break;
                    }
                    else
                    {
                        //改成POSITION分開計算
                        string _SelectedSubTotalTitle = myItem.Title;

                        List<PositionData> list = new List<PositionData>();
                        // WPF controls must be read on their own thread, so the rows are copied
                        // into list through a synchronous Dispatcher.Invoke before the calculation
                        // continues on this thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (PositionData data in this.DetailGrid.Items)
                            {
                                if (viewModel.FilterPositionBySubTotal(data, _SelectedSubTotalTitle))
                                {
                                    // An empty account filter accepts every row; otherwise the
                                    // row's BrokerID-AccountID pair must be in it. Rows missing a
                                    // symbol, broker or account are skipped.
                                    if(list_filter_account.Count <= 0 || list_filter_account.Contains(data.BrokerID + "-" + data.AccountID))
                                    {
                                        if (!string.IsNullOrEmpty(data.Symbol) && !string.IsNullOrEmpty(data.BrokerID)  && !string.IsNullOrEmpty(data.AccountID))
                                        {
                                            list.Add(data);
                                        }
                                    }
                                }
                            }
                        }));

                        int hedgeQty = 0;
                        decimal sumPositionDelta = 0;
                        string pointValueOptionDelta = "";
                        string pointValueUnderlyingFutureDelta = "";
                        foreach (PositionData item in list)
                        {
                            // TC.S rows always count. Other rows are skipped when
                            // DoNotCalcTodayExpirePosition is on and TDate is 1 or less. Only
                            // shown rows count, and a delta that does not parse adds nothing.
                            if (item.Symbol.StartsWith("TC.S") || !viewModel.DoNotCalcTodayExpirePosition || item.TDate > 1)
                            {
                                if (item.IsShow)
                                {
                                    decimal delta = 0;
                                    if (decimal.TryParse(item.ShowPositionDeltaString, out delta))
                                    {
                                        sumPositionDelta += delta;
                                    }
                                    // Point values are overwritten row by row, so the last counted
                                    // TC.O row and the last other row decide them.
                                    if (item.Symbol.StartsWith("TC.O"))
                                    {
                                        pointValueOptionDelta = TCoreAPI.Util.GetInstrumentInfo(item.Symbol).PointValue;
                                    }
                                    else
                                    {
                                        pointValueUnderlyingFutureDelta = TCoreAPI.Util.GetInstrumentInfo(item.Symbol).PointValue;
                                    }
                                }
                            }
                        }
                        //用sum的數字除hedge的delta (if huadge is underlying不用除)
                        int buysell = 0;
                        // A net long delta is hedged by selling (2), and anything else by buying
                        // (1), unless an option hedge has a negative delta, which reverses the
                        // side. A zero sum therefore counts as a buy with quantity 0.
                        if (sumPositionDelta > 0)
                        {
                            buysell = 2;
                        }
                        else
                        {
                            buysell = 1;
                        }

                        decimal pointvalue = 0;
                        // The non-option point value is used only when no TC.O row was counted;
                        // otherwise the option point value wins. An unparsable value leaves 0.
                        if (pointValueUnderlyingFutureDelta != "" && pointValueOptionDelta == "")
                        {
                            decimal.TryParse(pointValueUnderlyingFutureDelta, out pointvalue);
                        }
                        else
                        {
                            decimal.TryParse(pointValueOptionDelta, out pointvalue);
                        }

                        decimal hedgeSymbolPointValue = 0;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(myItem.HedgeSymbol).PointValue, out hedgeSymbolPointValue);
                        // Underlying hedge: summed delta times point value, divided by the hedge
                        // symbol's point value, with TC.S hedges rounded to lots of 100. Sum 25.6,
                        // point value 10 and hedge point value 1 give 256, so TC.S yields
                        // round(2.56)*100 = 300 and others 256. Math.Round on decimal rounds
                        // halves to even. A hedge point value of 0 leaves the quantity 0.
                        if (myItem.HedgeSymbolType == "Underlying")
                        {
                            if (hedgeSymbolPointValue != 0)
                            {
                                if (myItem.HedgeSymbol.StartsWith("TC.S"))
                                {
                                    hedgeQty = (int)Math.Round(sumPositionDelta * pointvalue / hedgeSymbolPointValue / 100) * 100;
                                }
                                else
                                {
                                    hedgeQty = (int)Math.Round(sumPositionDelta * pointvalue / hedgeSymbolPointValue);
                                }
                            }
                        }
                        else if (myItem.HedgeSymbolType == "Future")
                        {
                            // Future hedge: the summed delta itself, rounded, is the quantity.
                            hedgeQty = (int)Math.Round(sumPositionDelta);
                        }
                        else
                        {
                            // Option hedge: the delta sum divided by the hedge option's delta. Sum
                            // 12 with delta -0.4 gives -30; the positive sum chose side 2, the
                            // negative delta flips it to 1, and HedgeQty becomes +30. A missing,
                            // unparsable or zero delta leaves the quantity 0.
                            decimal HedgeSymbolDelta = 0;
                            if (decimal.TryParse(myItem.HedgeSymbolDelta, out HedgeSymbolDelta))
                            {
                                if (HedgeSymbolDelta != 0)
                                {
                                    hedgeQty = (int)Math.Round(sumPositionDelta / HedgeSymbolDelta);
                                    if (HedgeSymbolDelta < 0)
                                    {
                                        buysell = buysell == 1 ? 2 : 1;
                                    }
                                }
                            }

                        }

                        // Only the side sets the sign; Math.Abs gives the size. A result outside
                        // the int range throws on the cast and is logged by the catch below.
                        if (buysell == 1)
                        {
                            myItem.HedgeQty = Math.Abs(hedgeQty);
                        }
                        else
                        {
                            myItem.HedgeQty = -Math.Abs(hedgeQty);
                        }

                    }

                }
                catch (Exception e)
                {
                    TCoreAPI.Logger.Exception(this, e);
                }
            }

        }

        /// <summary>
        /// Picks the picker's starting symbol: the first entry of the AHOT class type for the
        /// current summary's exchange and security. SelectedSymbolInfo is cleared first. With no
        /// summary or no class type, or when the lookup throws (First on an empty set is logged),
        /// ShowPopup then closes the popup instead of opening it.
        /// </summary>
        private void btn_chooseHedgeProduct_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            viewModel.SelectedSymbolInfo = null;
            try
            {
                if (m_sumPos != null)
                {
                    ClassTypeInfo classTypeInfo = PositionTrackerModule.SymbolInfoService.GetClassTypeInfo(m_sumPos.Exchange, m_sumPos.Security, SymbolType.AHOT.ToString());
                    if (classTypeInfo != null)
                    {
                        string symbol = classTypeInfo.SymbolInfoHashSet.First().Symbol;
                        SymbolInfoBase symbolInfo = PositionTrackerModule.SymbolInfoService.GetSymbolInfo(symbol);
                        if (symbolInfo != null)

                        {
                            viewModel.SelectedSymbolInfo = symbolInfo;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
            ShowPopup(button);
        }
        /// <summary>
        /// Opens the picker under the button when a symbol is selected and the popup is closed, and
        /// fills it through GetSymbolList. Otherwise it cancels any pending close timer and closes
        /// the popup. TC.S and TC.F.U_ symbols return early and leave the popup as it is.
        /// </summary>
        private void ShowPopup(Button btn)
        {
            if (viewModel.SelectedSymbolInfo != null && !PART_ExtendPopup.IsOpen)
            {
                if (viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.S") || viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.F.U_"))
                {
                    return;
                }
                string cp = "";
                string month = "";
                // TC.O symbols show the cp selector and start with cp ".C." and callItem selected;
                // other symbols hide it and pass an empty filter.
                if (viewModel.SelectedSymbolInfo.Symbol.StartsWith("TC.O"))
                {
                    stackPanel_cp.Visibility = Visibility.Visible;
                    cp = ".C.";
                    callItem.viewModel.IsSelected = true;
                    underlyintItem.viewModel.IsSelected = false;
                }
                else
                {
                    stackPanel_cp.Visibility = Visibility.Collapsed;
                }

                // The first listed month of the class type is the starting month; an empty string
                // hides the month strip.
                month = viewModel.SelectedSymbolInfo.ClassTypeInfo.MonthList[0];

                stackPanel_month.Visibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(month))
                {
                    stackPanel_month.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_month.Visibility = Visibility.Collapsed;
                }
                GetSymbolList(month, cp);
                if (timer_leave != null)
                {
                    timer_leave.Dispose();
                    timer_leave = null;
                }
                PART_ExtendPopup.PlacementTarget = btn;
                PART_ExtendPopup.Placement = PlacementMode.Bottom;
                PART_ExtendPopup.IsOpen = true;
                // Once the popup is open, callputItem_MouseLeftButtonDown is called with
                // underlyintItem as sender and null event args.
                this.callputItem_MouseLeftButtonDown(underlyintItem, null);

                return;
            }
            else
            {
                if (timer_leave != null)
                {
                    timer_leave.Dispose();
                    timer_leave = null;
                }
            }


            PART_ExtendPopup.IsOpen = false;
        }
        /// <summary>
        /// Leaving the button schedules ClosePupop once after 500 ms. A new leave replaces any
        /// pending timer, and opening the popup or picking a symbol cancels it.
        /// </summary>
        private void btn_chooseHedgeProduct_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            timer_leave = new Timer(ClosePupop, null, 500, 0);
        }
        /// <summary>
        /// The timer invokes this on a thread-pool thread, so the popup is closed through sync.Send
        /// and not touched directly.
        /// </summary>
        private void ClosePupop(object obj)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            sync.Send((_) =>
            {
                PART_ExtendPopup.IsOpen = false;

            }, null);
        }
        /// <summary>
        /// Writes each summary row with a hedge symbol and a non-zero HedgeQty into one section of
        /// OrderStrategy.ini beside the entry assembly. It then sends the strategy order message
        /// and opens the order widget. Nothing is written or opened when no row qualifies.
        /// </summary>
        private void btn_hedge_Click(object sender, RoutedEventArgs e)
        {
            FileInfo info = new FileInfo(Assembly.GetEntryAssembly().Location);
            string path = (info.Directory.FullName) + "\\OrderStrategy.ini";
            bool addItem = false;
            // The entry name is the strategy name followed by a yyMMdd_HHmmss timestamp.
            string name = strStrategyName + "_" + DateTime.Now.ToString("yyMMdd_HHmmss"); 
            string symbolAll = "";
            string qtyAll = "";

            Guid uuid = Guid.NewGuid();
            // The section key is the GUID's base64 text with /, + and = removed, so each click
            // writes a new section.
            string GuidString = Regex.Replace(Convert.ToBase64String(uuid.ToByteArray()), "[/+=]", "");

            foreach (PositionSummary item in this.SubtotalGrid.Items)
            {
                if (!string.IsNullOrEmpty(item.HedgeSymbol) && item.HedgeQty != 0)
                {
                    // Symbols and quantities are joined with commas in matching order: rows X (5)
                    // and Y (-3, not Future) give Symbol "X,Y" and Qty "5,-3".
                    if (symbolAll.Length > 0)
                    {
                        symbolAll += ",";
                    }

                    if (qtyAll.Length > 0)
                    {
                        qtyAll += ",";
                    }

                    // A Future hedge is written as two legs: the chosen symbol and its ".P."
                    // counterpart, the put leg with the opposite signed quantity.
                    if (item.HedgeSymbolType == "Future")
                    {
                        symbolAll += item.HedgeSymbol + "," + item.HedgeSymbol.Replace(".C.", ".P.");

                        qtyAll += item.HedgeQty.ToString() + "," + (-item.HedgeQty).ToString();
                    }
                    else
                    {
                        symbolAll += item.HedgeSymbol;
                        qtyAll += item.HedgeQty.ToString();
                    }
                    addItem = true;
                }
            }
            if (addItem)
            {
                TCoreAPI.Util.WriteString(GuidString, "Name", name, path, "utf-8");
                TCoreAPI.Util.WriteString(GuidString, "Symbol", symbolAll, path, "utf-8");
                TCoreAPI.Util.WriteString(GuidString, "Qty", qtyAll, path, "utf-8");

                // The message carries the section key written just above.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Strategy_Order_Manual, GuidString, "UpdateOrderStrategy");

                //打開實盤或者是個人化頁面的下單小窗
                var arg = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                arg.Args = MenuGroupItems.MenuItem_StrategyOrderReal_Java;
                arg.SyncSymbol = false;
                arg.SetChannel(EventPlatformChannelEnum.EP_Open_Widget_MasterPage);
                arg.AddNewWindow = true;

                PositionTrackerModule.EventPlatform.FetchEventPlatform(arg.EventPlatformChannel).Publish(arg);
            }
        }
        /// <summary>
        /// Marking the tunnelling wheel event handled stops it before it reaches the combo box.
        /// </summary>
        private void comboBox_subTotalType_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Any selection in this grid sets the view model's summary to its first item, whichever
        /// row was selected.
        /// </summary>
        private void TotalGrid_total_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TotalGrid_total.SelectedIndex != -1)
            {
                viewModel.SubTitleSelectedSummary = TotalGrid_total.Items[0] as PositionSummary;
            }
        }
        /// <summary>
        /// Keeps the two total grids in step: row 0 here selects row 0 there, and any other
        /// selection clears it.
        /// </summary>
        private void TotalGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TotalGrid.SelectedIndex == 0)
            {
                TotalGrid_total.SelectedIndex = 0;
            }
            else
            {
                TotalGrid_total.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Rebuilds PositionLists so that each group's summary row comes before its detail rows,
        /// optionally sorting the details by the clicked column. The work holds a lock on
        /// PositionLists and runs synchronously on the UI thread, and bIsSorting is true while it
        /// runs.
        /// </summary>
        public void PositionListSort(DataGridColumn dataGridColumn = null)
        {
            try
            {
                bIsSorting = true;
                lock (viewModel.PositionLists)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // 目前所有Key
                        var groupNames = new Dictionary<string, List<PositionData>>();

                        // 目前合計的部位
                        var curGroups = new Dictionary<string, PositionData>();

                        // 過濾
                        var srcDatas = viewModel.PositionLists.Distinct().ToList();
                        // Distinct removes repeated references first. Detail rows are bucketed by
                        // GroupName; for summary rows (IsGroup) the last one with each name is
                        // kept.
                        foreach (var data in srcDatas)
                        {
                            if (!data.IsGroup)
                            {
                                // 加入群組
                                if (!groupNames.ContainsKey(data.GroupName))
                                    groupNames.Add(data.GroupName, new List<PositionData>());
                                groupNames[data.GroupName].Add(data);
                                continue;
                            }

                            curGroups[data.GroupName] = data;
                        }

                        // A summary row is re-added only when its group has at least one detail
                        // row, because the loops below walk the detail group names.
                        viewModel.PositionLists.Clear();
                        TCoreAPI.Logger.Debug(this, "[PositionListSort] PositionLists.Clear");

                        // 先填入最前面的群組
                        if (dataGridColumn == null)
                        {
                            // 各組小計放到第一筆
                            foreach (var item in groupNames.Keys)
                            {
                                // With no column, details keep the order they had in the old list.
                                if (curGroups.ContainsKey(item))
                                {
                                    viewModel.PositionLists.Add(curGroups[item]);
                                }

                                // 明細
                                foreach (var data in groupNames[item])
                                {
                                    TCoreAPI.Logger.Debug(this, "(sort)5............. add " + data.Symbol);
                                    viewModel.PositionLists.Add(data);
                                }
                            }
                        }
                        else if (dataGridColumn.SortMemberPath.Equals(""))
                        {
                            // An empty SortMemberPath gives the same unsorted result as a null
                            // column.
                            foreach (var item in groupNames.Keys)
                            {
                                if (curGroups.ContainsKey(item))
                                {
                                    viewModel.PositionLists.Add(curGroups[item]);
                                }

                                // 明細
                                foreach (var data in groupNames[item])
                                {
                                    TCoreAPI.Logger.Debug(this, "(sort)7............. add " + data.Symbol);
                                    viewModel.PositionLists.Add(data);
                                }
                            }
                        }
                        else
                        {
                            // 排序
                            foreach (var result in groupNames.Keys)
                            {
                                if (curGroups.ContainsKey(result))
                                {
                                    viewModel.PositionLists.Add(curGroups[result]);
                                }

                                var lstPositionList = groupNames[result];
                                // OrderBy is stable, so rows the comparer treats as equal keep
                                // their earlier order; the comparer gets m_intDetailSortCount and
                                // the column's SortMemberPath.
                                var eResult = lstPositionList.OrderBy(x => x, new SmartPositionListSorter(m_intDetailSortCount, dataGridColumn.SortMemberPath));

                                foreach (var data in eResult)
                                {
                                    TCoreAPI.Logger.Debug(this, "(sort)6............. add " + data.Symbol);
                                    viewModel.PositionLists.Add(data);
                                }
                            }
                        }

                        bIsSorting = false;
                    }));
                }
                // This count is logged after the lock is released, on the calling thread.
                PositionTrackerModule.WriteLog(string.Format("[PositionListSort][PositionListsCount][After] : {0}", viewModel.PositionLists.Count), (int)NLoggerLevel.Debug);
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
