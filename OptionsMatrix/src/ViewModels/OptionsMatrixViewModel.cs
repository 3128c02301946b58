/*
 * Runs an option-quote matrix laid out as side-by-side panels, one per expiry month, each with
 * underlying, info, call and put parts. ApplyClassTypeInfo works in stages. A background step
 * rebuilds a month-to-strike cache of option symbols under a write lock, and dispatcher calls add
 * or remove panels and trim rows to the month and strike filters. Continuations then refill each
 * panel through PushData and request positions. PushData reads the cache under a read lock, so
 * refills started by the month commands and ChangeMonth can run on worker threads while a rebuild
 * is pending. Five observable collections stay index-aligned, and the shown months are held in
 * currentMonths, with hidden months split between two stacks.
 */
using I4Framework;
using OptionsMatrix.DataStruct;
using OptionsMatrix.Interface;
using OptionsMatrix.Views;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace OptionsMatrix.ViewModels
{
    /// <summary>
    /// The view field must be set before ApplyClassTypeInfo runs, because its stages post work to
    /// view.Dispatcher and call the view's check-item builders.
    /// </summary>
    public class OptionsMatrixViewModel : SharedSizeGroupModel, IService, IViewParameter, IDisposable
    {
        private readonly ICommonLogs logger = OptionsMatrix.OptionsMatrixModule.Logger;
        private readonly SynchronizationContext synchronizationContext;
        public OptionsMatrixView view;
        public List<string> list_filter_account = new List<string>();
        public Dictionary<string, Dictionary<string, int>> dict_acc_position = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, decimal>> dict_acc_pl = new Dictionary<string, Dictionary<string, decimal>>();
        public Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Number of panels the constructor creates and the starting capacity of currentMonths;
        /// ApplyClassTypeInfo later adds or removes panels to match the month list or month filter.
        /// </summary>
        private const int OptionsMatrixQuoteCount = 3;

        public double RowHeight { get; } = 20;

        /// <summary>
        /// Static, so it is shared by every instance. It holds sim positions keyed by symbol, and
        /// the two sim-position handlers store only symbols that start with "Page".
        /// </summary>
        public static new Dictionary<string, SimPosition> dict_acc_sim_position = new Dictionary<string, SimPosition>();

        private ClassTypeInfo classTypeInfo;
        public ClassTypeInfo ClassTypeInfo
        {
            get => classTypeInfo;
            set
            {
                // SetProperty returns false when the value is unchanged, so assigning the same
                // info again does not rebuild; a change rebuilds with no month or strike filter.
                if (this.SetProperty(ref this.classTypeInfo, value))
                {
                    this.ApplyClassTypeInfo(this.classTypeInfo);
                }
            }
        }

        /// <summary>
        /// One view model per month panel; the four collections below hold that panel's underlying,
        /// info, call and put parts at the same index, and every insert, move or removal is applied
        /// to all five together.
        /// </summary>
        public ObservableCollection<OptionsMatrixQuoteViewModel> QuoteItemsSource { get; } = new ObservableCollection<OptionsMatrixQuoteViewModel>();

        public ObservableCollection<IMatrixGrid> UnderlyingItemsSource { get; } = new ObservableCollection<IMatrixGrid>();

        public ObservableCollection<IOptionInfo> OptionInfoItemsSource { get; } = new ObservableCollection<IOptionInfo>();

        public ObservableCollection<IMatrixGrid> CallItemsSource { get; } = new ObservableCollection<IMatrixGrid>();

        public ObservableCollection<IMatrixGrid> PutItemsSource { get; } = new ObservableCollection<IMatrixGrid>();

        private readonly ReaderWriterLockSlim cacheReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Month → strike key → option symbols for that month and strike. It is rebuilt under the
        /// write lock in ApplyClassTypeInfo and read under the read lock in PushData. For SSE and
        /// SZSE symbols the key is Strike followed by Adj, otherwise Strike alone.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<OptionSymbolInfo>>> cacheItemsSource = new Dictionary<string, Dictionary<string, List<OptionSymbolInfo>>>();

        private ObservableCollection<Cell> strikeItemsSource;
        public ObservableCollection<Cell> StrikeItemsSource 
        {
            get => strikeItemsSource;
            // Sets the row order of every panel: PushData walks strikes in this collection's
            // order, so replacing it changes which rows the next refill produces and in what
            // order.
            set => this.SetProperty(ref strikeItemsSource, value);
        }

        /// <summary>
        /// Months the panels page through: the full month list, or a copy of the month filter once
        /// one is applied; ChangeMonth computes its window from indexes into this list.
        /// </summary>
        private List<string> monthsItemsSource;

        /// <summary>
        /// Months before the shown window, with the nearest one on top: PreviousMonthCommandExcute
        /// pops from it and NextMonthCommandExcute pushes the month it drops off the front.
        /// </summary>
        private readonly Stack<string> previousMonthStack = new Stack<string>();

        /// <summary>
        /// Months after the shown window: NextMonthCommandExcute pops from it and
        /// PreviousMonthCommandExcute pushes the month it drops off the end.
        /// </summary>
        private readonly Stack<string> nextMonthStack = new Stack<string>();

        /// <summary>
        /// Months shown now, in panel order: currentMonths[i] is the month loaded into
        /// QuoteItemsSource[i].
        /// </summary>
        private readonly List<string> currentMonths = new List<string>(OptionsMatrixQuoteCount);

        public string DefaultStartMonth { get; set; }

        /// <summary>
        /// Null while no month is shown, such as before the first refill completes.
        /// </summary>
        public string CurrentStartMonth { get => currentMonths.FirstOrDefault(); }

        private readonly RelayCommand previousMonthCommand;
        public ICommand PreviousMonthCommand => previousMonthCommand;

        private bool CanPreviousMonthCommandExcute()
        {
            // True only while at least one month lies before the shown window.
            return previousMonthStack.Count > 0;
        }

        private void PreviousMonthCommandExcute()
        {
            if (!CanPreviousMonthCommandExcute())
            {
                return;
            }
            // The UI collections and the month bookkeeping are updated here, on the calling
            // thread. Only the data refill runs in the background.
            var item = QuoteItemsSource[(QuoteItemsSource.Count - 1)];
            // The last panel moves to the front and is reused for the new first month. Example:
            // shown M2, M3, M4 with M1 on top of the previous stack gives shown M1, M2, M3, pushes
            // M4 onto the next stack, and refills the moved panel with M1.
            QuoteItemsSource.RemoveAt((QuoteItemsSource.Count - 1));
            QuoteItemsSource.Insert(0, item);
            UnderlyingItemsSource.RemoveAt((UnderlyingItemsSource.Count - 1));
            OptionInfoItemsSource.RemoveAt((OptionInfoItemsSource.Count - 1));
            CallItemsSource.RemoveAt((CallItemsSource.Count - 1));
            PutItemsSource.RemoveAt((PutItemsSource.Count - 1));
            UnderlyingItemsSource.Insert(0, item.UnderlyingItemsSource);
            OptionInfoItemsSource.Insert(0, item.OptionInfo);
            CallItemsSource.Insert(0, item.CallItemsSource);
            PutItemsSource.Insert(0, item.PutItemsSource);

            string lastMonth = currentMonths[(currentMonths.Count - 1)];
            currentMonths.RemoveAt((currentMonths.Count - 1));
            nextMonthStack.Push(lastMonth);
            string month = previousMonthStack.Pop();
            currentMonths.Insert(0, month);
            // The refill waits on the cache read lock if ApplyClassTypeInfo is rebuilding. The
            // continuation runs whether or not PushData threw, and raises CanExecuteChanged on
            // both commands because both stack counts changed.
            Task.Run(() =>
            {
                PushData(item, month);
            }).ContinueWith((task) =>
            {
                nextMonthCommand.RaiseCanExecuteChanged();
                previousMonthCommand.RaiseCanExecuteChanged();
            });
        }

        private readonly RelayCommand nextMonthCommand;
        public ICommand NextMonthCommand => nextMonthCommand;

        private bool CanNextMonthCommandExcute()
        {
            // True only while at least one month lies after the shown window.
            return nextMonthStack.Count > 0;
        }

        private void NextMonthCommandExcute()
        {
            if (!CanNextMonthCommandExcute())
            {
                return;
            }
            // Mirror of the previous-month path: the first panel moves to the end and is refilled
            // with the month popped from nextMonthStack, while the dropped first month goes onto
            // previousMonthStack.
            var item = QuoteItemsSource[0];
            QuoteItemsSource.RemoveAt(0);
            QuoteItemsSource.Add(item);
            UnderlyingItemsSource.RemoveAt(0);
            OptionInfoItemsSource.RemoveAt(0);
            CallItemsSource.RemoveAt(0);
            PutItemsSource.RemoveAt(0);
            UnderlyingItemsSource.Add(item.UnderlyingItemsSource);
            OptionInfoItemsSource.Add(item.OptionInfo);
            CallItemsSource.Add(item.CallItemsSource);
            PutItemsSource.Add(item.PutItemsSource);

            string firstMonth = currentMonths[0];
            currentMonths.RemoveAt(0);
            previousMonthStack.Push(firstMonth);
            string month = nextMonthStack.Pop();
            currentMonths.Add(month);
            Task.Run(() =>
            {
                PushData(item, month);
                // Unlike the previous-month path, every row of the moved panel's call, put and
                // underlying grids also gets Update after the refill.
                for (int i = 0; i < item.CallItemsSource.Rows.Count; i++)
                {
                    item.CallItemsSource.Rows[i].Update();
                }
                for (int i = 0; i < item.PutItemsSource.Rows.Count; i++)
                {
                    item.PutItemsSource.Rows[i].Update();
                }
                for (int i = 0; i < item.UnderlyingItemsSource.Rows.Count; i++)
                {
                    item.UnderlyingItemsSource.Rows[i].Update();
                }
            }).ContinueWith((task) =>
            {
                nextMonthCommand.RaiseCanExecuteChanged();
                previousMonthCommand.RaiseCanExecuteChanged();
            });
        }

        public void ChangeMonth(string month)
        {
            // A month already on screen needs no change.
            if (currentMonths.Contains(month))
            {
                return;
            }
            // A month found in neither stack is ignored.
            if (nextMonthStack.Contains(month) || previousMonthStack.Contains(month))
            {
                // The window size is the current panel count, read before the month lists are
                // cleared.
                int quoteCount = currentMonths.Count;
                currentMonths.Clear();
                previousMonthStack.Clear();
                nextMonthStack.Clear();
                int preindex = monthsItemsSource.IndexOf(month);
                // Clamps so a window of quoteCount months fits in the list. Example: six months
                // M1..M6, three panels, month M6 at index 5: the limit is 5 - 2 = 3, so preindex
                // becomes 3 and lastindex 5, showing M4..M6. Choosing M2 leaves preindex 1 and
                // shows M2..M4.
                if ((monthsItemsSource.Count - 1) - (quoteCount - 1) < preindex)
                {
                    preindex = (monthsItemsSource.Count - 1) - (quoteCount - 1);
                }
                int lastindex = preindex + quoteCount - 1;
                // Rebuilds all three lists from monthsItemsSource. Months before the window are
                // pushed in list order, so the nearest one ends on top of previousMonthStack. The
                // window goes into currentMonths, and later months go onto nextMonthStack.
                for (int i = 0; i < monthsItemsSource.Count; i++)
                {
                    string item = monthsItemsSource[i];
                    if (i < preindex)
                    {
                        previousMonthStack.Push(item);
                    }
                    else if (i > lastindex)
                    {
                        nextMonthStack.Push(item);
                    }
                    else
                    {
                        currentMonths.Add(item);
                    }
                }
                // Every panel is refilled, not only those whose month changed; currentMonths is
                // complete before the task starts.
                Task.Run(() =>
                {
                    for (int i = 0; i < quoteCount; i++)
                    {
                        var item = QuoteItemsSource[i];
                        PushData(item, currentMonths[i]);
                    }
                }).ContinueWith((task) =>
                {
                    nextMonthCommand.RaiseCanExecuteChanged();
                    previousMonthCommand.RaiseCanExecuteChanged();
                });
            }
        }

        public IOrderService OrderService { get; private set; }
        public IQuoteService QuoteService { get; private set; }
        public ISymbolInfoService SymbolInfoService { get; private set; }

        private int _SimPositionPageIndex = 0;
        public List<DefaultColumn> list_defaultCol = new List<DefaultColumn>();
        public List<string> list_all_month { get; set; } = new List<string> { };
        public List<string> list_all_strike { get; set; } = new List<string> { };

        public int SimPositionPageIndex
        {
            get => _SimPositionPageIndex;
            set
            {
                this.SetProperty(ref _SimPositionPageIndex, value);
                // The index must be a valid position in OptionsMatrixView.SimPositionPageList or
                // this lookup throws, after the new value has already been stored.
                string val_simple_pos = OptionsMatrixView.SimPositionPageList[this.SimPositionPageIndex];
                // The page name is written to each row and to each of its cells in the call, put
                // and underlying grids of every panel, then Update is called on that row.
                foreach (OptionsMatrixQuoteViewModel option in this.QuoteItemsSource)
                {
                    for (int i = 0; i < option.CallItemsSource.Rows.Count; ++i)
                    {
                        option.CallItemsSource.Rows[i].SimPositionPage = val_simple_pos;

                        foreach (QuoteCell cell in option.CallItemsSource.Rows[i].Cells)
                        {
                            cell.SimPositionPage = val_simple_pos;
                        }
                        option.CallItemsSource.Rows[i].Update();
                    }

                    for (int i = 0; i < option.PutItemsSource.Rows.Count; ++i)
                    {
                        option.PutItemsSource.Rows[i].SimPositionPage = val_simple_pos;

                        foreach (QuoteCell cell in option.PutItemsSource.Rows[i].Cells)
                        {
                            cell.SimPositionPage = val_simple_pos;
                        }
                        option.PutItemsSource.Rows[i].Update();
                    }

                    for (int i = 0; i < option.UnderlyingItemsSource.Rows.Count; ++i)
                    {
                        option.UnderlyingItemsSource.Rows[i].SimPositionPage = val_simple_pos;

                        foreach (QuoteCell cell in option.UnderlyingItemsSource.Rows[i].Cells)
                        {
                            cell.SimPositionPage = val_simple_pos;
                        }
                        option.UnderlyingItemsSource.Rows[i].Update();
                    }
                }
            }
        }

        /// <summary>
        /// Every non-empty option symbol PushData has placed in a panel, without duplicates; blank
        /// placeholders are left out.
        /// </summary>
        public List<string> list_all_symbol = new List<string>();
        /// <summary>
        /// Underlying names PushData collects from the first listed strike of each refilled month,
        /// without duplicates.
        /// </summary>
        public List<string> list_all_underlying = new List<string>();

        /// <summary>Made by OptionsMatrixView.xaml's DataContext, with the services the module resolved.</summary>
        public OptionsMatrixViewModel() : this(OptionsMatrixModule.OrderService, OptionsMatrixModule.QuoteService, OptionsMatrixModule.SymbolInfoService) { }

        public OptionsMatrixViewModel(IOrderService orderService, IQuoteService quoteService, ISymbolInfoService symbolInfoService)
        {
            this.synchronizationContext = SynchronizationContext.Current;
            this.ColumnSharedSizeGroup = "DataColumn";
            this.OrderService = orderService;
            this.QuoteService = quoteService;
            this.SymbolInfoService = symbolInfoService;
            this.OrderService.OnPositionRemove += OrderService_OnPositionRemove;
            this.OrderService.OnSimPosition += this.OnSimPosition;
            this.OrderService.OnQuerySimPosition += this.OnQuerySimPosition;
            // Each RelayCommand takes the execute action and its can-execute check; both are
            // raised again after each background refill.
            this.previousMonthCommand = new RelayCommand(o => this.PreviousMonthCommandExcute(), o => this.CanPreviousMonthCommandExcute());
            this.nextMonthCommand = new RelayCommand(o => this.NextMonthCommandExcute(), o => this.CanNextMonthCommandExcute());
            // Creates the initial panels and adds each panel's four parts to the parallel
            // collections at the same index as the panel.
            for (int i = 0; i < OptionsMatrixQuoteCount; i++)
            {
                var item = new OptionsMatrixQuoteViewModel(this, this, this.ColumnSharedSizeGroup, this, this.GetHashCode());
                QuoteItemsSource.Add(item);
                UnderlyingItemsSource.Add(item.UnderlyingItemsSource);
                OptionInfoItemsSource.Add(item.OptionInfo);
                CallItemsSource.Add(item.CallItemsSource);
                PutItemsSource.Add(item.PutItemsSource);
            }
        }

        private void OnSimPosition(SimPosition position, bool isLast)
        {
            // Only symbols starting with "Page" are kept; a later report for the same symbol
            // replaces the stored entry.
            if (!position.Symbol.StartsWith("Page"))
            {
                return;
            }
            OptionsMatrixViewModel.dict_acc_sim_position[position.Symbol] = position;
            logger.Debug($"[OnSimPosition] {position.Symbol} {position.Quantity}");
        }

        private void OnQuerySimPosition(List<SimPosition> list)
        {
            // Same filter and overwrite rule as OnSimPosition, applied to each entry of a query
            // reply.
            foreach (SimPosition position in list)
            {
                if (!position.Symbol.StartsWith("Page"))
                {
                    continue;
                }
                OptionsMatrixViewModel.dict_acc_sim_position[position.Symbol] = position;
                logger.Debug(this, $"[OnQuerySimPosition] {position.Symbol} {position.Quantity}");
            }
        }

        /// <summary>
        /// Months the current panels were built for, in panel order; compared with a new month
        /// filter to decide which panels to insert and which to delete.
        /// </summary>
        List<string> list_filter_month_old = null;
        private void OrderService_OnPositionRemove(string brokerId, string accountId, string exchange, List<string> symbolList)
        {

        }

        /// <summary>
        /// Null or empty filters mean no filter. The call returns at once. The work runs as three
        /// chained stages: first the cache rebuild with panel inserts and row trimming, then panel
        /// removal and refill, then the position queries.
        /// </summary>
        public void ApplyClassTypeInfo(ClassTypeInfo classTypeInfo, List<string> list_filter_month = null, List<string> list_filter_strike = null)
        {
            Task.Run(() =>
           {
               try
               {
                   // Held for the whole rebuild so PushData never reads a half-built cache. A null
                   // info leaves the cache empty and ends this stage, but both continuations still
                   // run.
                   this.cacheReaderWriterLockSlim.EnterWriteLock();
                   this.cacheItemsSource.Clear();
                   if (classTypeInfo == null)
                   {
                       return;
                   }

                   var symbolList = classTypeInfo.SymbolInfoHashSet.Cast<OptionSymbolInfo>().ToList();
                   for (int i = 0; i < symbolList.Count; i++)
                   {
                       var symbolInfo = symbolList[i];
                       if (!this.cacheItemsSource.ContainsKey(symbolInfo.Month))
                       {
                           this.cacheItemsSource[symbolInfo.Month] = new Dictionary<string, List<OptionSymbolInfo>>();
                       }

                       string exchange = "";
                       // The exchange is the third dot-separated segment of Symbol; a symbol with
                       // fewer than three segments gets an empty exchange and the plain strike
                       // key.
                       var arr_sym = symbolInfo.Symbol.Split('.');
                       if (arr_sym.Length > 2)
                       {
                           exchange = arr_sym[2];
                       }

                       // Appending Adj puts the same strike with different Adj values into
                       // separate keys, and so into separate rows.
                       if (exchange == "SSE" || exchange == "SZSE")
                       {
                           if (!this.cacheItemsSource[symbolInfo.Month].ContainsKey((symbolInfo.Strike + symbolInfo.Adj)))
                           {
                               this.cacheItemsSource[symbolInfo.Month][(symbolInfo.Strike + symbolInfo.Adj)] = new List<OptionSymbolInfo>();
                           }
                           this.cacheItemsSource[symbolInfo.Month][(symbolInfo.Strike + symbolInfo.Adj)].Add(symbolInfo);
                       }
                       else
                       {
                           if (!this.cacheItemsSource[symbolInfo.Month].ContainsKey(symbolInfo.Strike))
                           {
                               this.cacheItemsSource[symbolInfo.Month][symbolInfo.Strike] = new List<OptionSymbolInfo>();
                           }
                           this.cacheItemsSource[symbolInfo.Month][symbolInfo.Strike].Add(symbolInfo);
                       }

                   }
               }
               catch (Exception)
               {
               }
               finally
               {
                   // Checked because EnterWriteLock may have thrown before the lock was taken;
                   // ExitWriteLock on a lock that is not held would throw.
                   if (this.cacheReaderWriterLockSlim.IsWriteLockHeld)
                   {
                       this.cacheReaderWriterLockSlim.ExitWriteLock();
                   }

               }

               // The first call has no earlier list, so the full month list becomes the baseline a
               // month filter is compared against.
               if (this.list_filter_month_old == null || this.list_filter_month_old.Count == 0)
               {
                   list_filter_month_old = classTypeInfo.MonthList.ToList();
               }


               TCoreAPI.Logger.Debug(this, "=======================================");
               if (list_filter_month == null)
               {
                   TCoreAPI.Logger.Debug(this, "list_filter_month is null");
               }
               else
               {
                   TCoreAPI.Logger.Debug(this, "list_filter_month=" + String.Join(",", list_filter_month));
               }
               TCoreAPI.Logger.Debug(this, "list_filter_month_old=" + String.Join(",", list_filter_month_old));

               // Queued to the UI thread and not waited on. The strike dispatch below is queued
               // later at the same priority and waited on, so this one has run before the
               // background stage ends.
               this.view.Dispatcher.BeginInvoke((ThreadStart)delegate
               {
                   try
                   {
                       // The strike panel and month items stay disabled until the refill stage
                       // re-enables them.
                       view.stackPanel_strike.IsEnabled = false;
                       foreach (var item in view.comboBox_month.Items)
                       {
                           (item as System.Windows.Controls.ComboBoxItem).IsEnabled = false;
                       }

                       List<int> list_idx_add = new List<int>();


                       if (list_filter_month != null && list_filter_month.Count > 0)
                       {
                           // New panels are added only when the filter selects a month that is
                           // not in the old list. Each such month gets a panel at that
                           // month's position in the new filter.
                           if (list_filter_month.Any(m => !list_filter_month_old.Contains(m)))
                           {
                               foreach (var month in list_filter_month)
                               {
                                   // Example: old months M1, M3 and filter M1, M2, M3 give
                                   // list_idx_add = [1], so one new panel is inserted at index 1.
                                   int idx = list_filter_month.IndexOf(month);
                                   if (!list_filter_month_old.Contains(month))
                                   {
                                       list_idx_add.Add(idx);
                                   }
                               }
                               TCoreAPI.Logger.Debug(this, "list_idx_add=" + String.Join(",", list_idx_add));

                               foreach (int idx_insert in list_idx_add)
                               {
                                   var item = new OptionsMatrixQuoteViewModel(this, this, this.ColumnSharedSizeGroup, this, this.GetHashCode());
                                   QuoteItemsSource.Insert(idx_insert, item);
                                   UnderlyingItemsSource.Insert(idx_insert, item.UnderlyingItemsSource);
                                   OptionInfoItemsSource.Insert(idx_insert, item.OptionInfo);
                                   CallItemsSource.Insert(idx_insert, item.CallItemsSource);
                                   PutItemsSource.Insert(idx_insert, item.PutItemsSource);
                               }

                           }


                       }
                       else
                       {
                           // Without a month filter, panels are added until there is one per
                           // month. With as many panels or more, count is zero or negative and
                           // nothing is added. Example: 5 months and 3 panels add 2.
                           int count = classTypeInfo.MonthList.Count - this.CallItemsSource.Count;
                           for (int i = 0; i < count; i++)
                           {
                               var item = new OptionsMatrixQuoteViewModel(this, this, this.ColumnSharedSizeGroup, this, this.GetHashCode());
                               QuoteItemsSource.Add(item);
                               UnderlyingItemsSource.Add(item.UnderlyingItemsSource);
                               OptionInfoItemsSource.Add(item.OptionInfo);
                               CallItemsSource.Add(item.CallItemsSource);
                               PutItemsSource.Add(item.PutItemsSource);

                           }

                           // The full month list becomes the baseline for the next month filter.
                           list_filter_month_old = classTypeInfo.MonthList.ToList();
                       }


                   }
                   catch (Exception ex)
                   {
                       Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                   }

               }, null);

               // Paging and the refill use this full month list unless the refill stage replaces
               // it with the month filter.
               monthsItemsSource = classTypeInfo.MonthList.ToList();

               List<string> tempList = classTypeInfo.StrikeList.ToList();
               // Sorts list_all_strike in ascending numeric order; a strike that does not parse
               // compares as 0. Example: "9.5" sorts before "10".
               tempList.Sort((string strX, string strY) =>
               {
                   decimal x = 0;
                   decimal y = 0;
                   decimal.TryParse(strX, out x);
                   decimal.TryParse(strY, out y);
                   if (x > y)
                   {
                       return 1;
                   }
                   else if (x == y)
                   {
                       return 0;
                   }
                   else
                   {
                       return -1;
                   }
               });
               list_all_strike = tempList.ToList();
               // Prepare 勾选項目 strike & month
               this.view.AddStrikeCheckItem();
               // Called directly from the worker thread, unlike the panel changes, which go
               // through view.Dispatcher.
               this.view.AddMonthCheckItem(monthsItemsSource);

               // The strike column uses plain string order, not the numeric order used for
               // list_all_strike. PushData walks strikes in this order, so this sets the row order
               // in every panel. A strike filter limits it to the filtered strikes, so the refill
               // below does not bring the removed rows back.
               tempList = (list_filter_strike != null && list_filter_strike.Count > 0 ? list_filter_strike : classTypeInfo.StrikeList).ToList();
               // Example: this plain string sort puts "10" before "9.5".
               tempList.Sort();
               var strikeItems = tempList.ConvertAll((Converter<string, Cell>)delegate (string x)
               {
                   return new Cell
                   {
                       Value = x
                   };
               });
               var strikeItemsSource = new ObservableCollection<Cell>(strikeItems);
               // Assigned before this call's refill stage, which reads it in PushData.
               this.StrikeItemsSource = strikeItemsSource;
               // Waited on, so the background stage ends only after call and put rows outside the
               // strike filter are gone. The refill then rebuilds from the already filtered
               // StrikeItemsSource.
               this.view.Dispatcher.BeginInvoke((ThreadStart)delegate
               {
                   // Only the call and put grids are trimmed; the underlying grids keep their
                   // rows.
                   if (list_filter_strike != null && list_filter_strike.Count > 0)
                   {
                       foreach (OptionsMatrix.Interface.IMatrixGrid item in this.CallItemsSource)
                       {
                           // Iterates a copied list so rows can be removed from item.Rows inside
                           // the loop; each removed row is also disposed.
                           foreach (OptionsMatrix.Interface.IRow row in item.Rows.Cast<OptionsMatrix.Interface.IRow>().ToList())
                           {
                               bool found = false;
                               foreach (var item_strike in list_filter_strike)
                               {
                                   // A row stays when its symbol ends with any strike in list_filter_strike.
                                   if (row.Symbol.EndsWith(item_strike))
                                   {
                                       found = true;
                                       break;
                                   }
                               }
                               if (found == false)
                               {
                                   item.Rows.Remove(row);
                                   row.Dispose();
                               }

                           }
                       }
                       foreach (OptionsMatrix.Interface.IMatrixGrid item in this.PutItemsSource)
                       {
                           foreach (OptionsMatrix.Interface.IRow row in item.Rows.Cast<OptionsMatrix.Interface.IRow>().ToList())
                           {
                               bool found = false;
                               foreach (var item_strike in list_filter_strike)
                               {
                                   if (row.Symbol.EndsWith(item_strike))
                                   {
                                       found = true;
                                       break;
                                   }
                               }
                               if (found == false)
                               {
                                   item.Rows.Remove(row);
                                   row.Dispose();
                               }

                           }
                       }
                   }
               }, null).Wait();


           }).ContinueWith((task) =>
           {
               // Runs after the background stage whether it finished, returned early or threw.
               // currentMonths is rebuilt from scratch by the refill loop at the end of this
               // stage.
               this.currentMonths.Clear();
               int i = 0;

               if (list_filter_month != null && list_filter_month.Count > 0)
               {
                   monthsItemsSource.Clear();
                   // With a month filter, the panels page over the filtered months only.
                   monthsItemsSource = list_filter_month.ToList();
                   // 找出要刪除的index
                   List<int> list_idx_delete = new List<int>();
                   // Collects panel positions whose months the new filter drops. Example: old M1,
                   // M2, M3, M4 and filter M2, M4 give [0, 2], reversed to [2, 0].
                   foreach (var month in list_filter_month_old)
                   {
                       int idx = list_filter_month_old.IndexOf(month);
                       if (!list_filter_month.Contains(month))
                       {
                           list_idx_delete.Add(idx);
                       }
                   }
                   // Descending order keeps the remaining indexes valid. Removing index 2 first
                   // leaves index 0 in place, while removing 0 first would shift M3 down to index
                   // 1.
                   list_idx_delete.Sort();
                   list_idx_delete.Reverse();
                   TCoreAPI.Logger.Debug(this, "list_idx_delete=" + String.Join(",", list_idx_delete));
                   // Waited on so the panel count matches the filtered months before the refill
                   // loop pairs panels with months. If a removal throws, the rest is skipped and
                   // list_filter_month_old keeps its old value.
                   this.view.Dispatcher.BeginInvoke((ThreadStart)delegate
                   {
                       try
                       {
                           // 從大到小刪除
                           for (int idx_del = 0; idx_del < list_idx_delete.Count; idx_del++)
                           {
                               int value_index = list_idx_delete[idx_del];
                               QuoteItemsSource.RemoveAt(value_index);
                               UnderlyingItemsSource.RemoveAt(value_index);
                               OptionInfoItemsSource.RemoveAt(value_index);
                               CallItemsSource.RemoveAt(value_index);
                               PutItemsSource.RemoveAt(value_index);
                           }
                           list_filter_month_old = list_filter_month.ToList();
                       }
                       catch
                       {
                       }

                   }).Wait();
               }

               // Not waited on, so the selectors can be re-enabled while the refill below still
               // runs.
               this.view.Dispatcher.BeginInvoke((ThreadStart)delegate
                {

                    view.stackPanel_strike.IsEnabled = true;
                    foreach (var item in view.comboBox_month.Items)
                    {
                        (item as System.Windows.Controls.ComboBoxItem).IsEnabled = true;
                    }
                }, null);

               // Pairs panel i with month j in order and stops when either list ends, so any extra
               // panels keep their previous contents. Each filled month is recorded in
               // currentMonths in panel order.
               for (int j = 0; j < this.monthsItemsSource.Count && i < this.QuoteItemsSource.Count; i++, j++)
               {
                   OptionsMatrixQuoteViewModel optionsMatrixQuoteViewModel = this.QuoteItemsSource[i];
                   PushData(optionsMatrixQuoteViewModel, this.monthsItemsSource[j]);
                   this.currentMonths.Add(this.monthsItemsSource[j]);

               }

           }).ContinueWith((task) =>
           {
               // Position requests are sent only after the refill stage has finished.
               this.OrderService.QueryPosition(String.Empty, String.Empty, String.Empty, null, String.Empty);
               this.OrderService.QuerySimPosition();
           });
        }


        /// <summary>
        /// For each panel, first calls ClearPosition on every row of its underlying, call and put
        /// grids, and only then calls UpdatePosition on each cell of those rows. Runs on the
        /// calling thread without taking the cache lock.
        /// </summary>
        public void DoFilterAccount()
        {
            foreach (OptionsMatrixQuoteViewModel optionRetroMonth in this.QuoteItemsSource)
            {
                for (int i = 0; i < optionRetroMonth.UnderlyingItemsSource.Rows.Count; ++i)
                {
                    optionRetroMonth.UnderlyingItemsSource.Rows[i].ClearPosition();
                }

                for (int i = 0; i < optionRetroMonth.CallItemsSource.Rows.Count; ++i)
                {
                    optionRetroMonth.CallItemsSource.Rows[i].ClearPosition();
                }

                for (int i = 0; i < optionRetroMonth.PutItemsSource.Rows.Count; ++i)
                {
                    optionRetroMonth.PutItemsSource.Rows[i].ClearPosition();
                }

                for (int i = 0; i < optionRetroMonth.UnderlyingItemsSource.Rows.Count; ++i)
                {
                    foreach (QuoteCell cell in optionRetroMonth.UnderlyingItemsSource.Rows[i].Cells)
                    {
                        cell.UpdatePosition();
                    }
                }

                for (int i = 0; i < optionRetroMonth.CallItemsSource.Rows.Count; ++i)
                {
                    foreach (QuoteCell cell in optionRetroMonth.CallItemsSource.Rows[i].Cells)
                    {
                        cell.UpdatePosition();
                    }
                }

                for (int i = 0; i < optionRetroMonth.PutItemsSource.Rows.Count; ++i)
                {
                    foreach (QuoteCell cell in optionRetroMonth.PutItemsSource.Rows[i].Cells)
                    {
                        cell.UpdatePosition();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one panel's rows for a month. It walks StrikeItemsSource in order, adding that
        /// month's symbols for each strike or a blank call and put pair, then hands the whole list
        /// to the panel in one AddOptionSymbolInfos call. When the month is not cached, the panel
        /// is left untouched.
        /// </summary>
        private void PushData(OptionsMatrixQuoteViewModel optionsMatrixQuoteViewModel, string month)
        {
            // The read lock lets several refills run at once but waits while ApplyClassTypeInfo
            // rebuilds the cache; the early return inside try still releases it through finally.
            this.cacheReaderWriterLockSlim.EnterReadLock();
            try
            {
            if (!this.cacheItemsSource.ContainsKey(month))
            {
                return;
            }
            // Capacity assumes one call and one put per strike.
            List<OptionSymbolInfo> optionSymbolInfoList = new List<OptionSymbolInfo>(this.StrikeItemsSource.Count * 2);
            bool isFirst = false;
            bool isFirstUnderlying = false;
            for (int j = 0; j < this.StrikeItemsSource.Count; j++)
            {
                string key = this.StrikeItemsSource[j].Value;
                if (this.cacheItemsSource[month].ContainsKey(key))
                {
                    optionSymbolInfoList.AddRange(this.cacheItemsSource[month][key]);
                    // Only the first strike found for the month sets the panel's info header and
                    // underlying; later strikes only add symbols.
                    if (!isFirst)
                    {
                        isFirst = true;
                        optionsMatrixQuoteViewModel.OptionInfo.UpdateInfo(this.cacheItemsSource[month][key].First());
                    }

                    if (!isFirstUnderlying)
                    {
                        isFirstUnderlying = true;
                        OptionSymbolInfo firstOpt = this.cacheItemsSource[month][key].First();
                        string underlying = SymbolInfoService.GetUnderlying(firstOpt.Symbol);

                        // list_all_underlying and list_all_symbol grow across refills without
                        // duplicates and are not cleared here.
                        if (!list_all_underlying.Contains(underlying))
                        {
                            list_all_underlying.Add(underlying);
                        }
                        SymbolInfoBase optCurUnder_info = this.SymbolInfoService.GetSymbolInfo(firstOpt.Symbol);
                        string underlyingF = SymbolInfoService.GetUnderlyingF(firstOpt.Symbol);

                        // 如果該商品有PRIADJ（ex:000300），
                        if (!String.IsNullOrEmpty(TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", firstOpt.Symbol)))
                        {
                            // For such a symbol outside SSE and SZSE, the futures underlying is
                            // rebuilt from the option symbol's first five dot-separated segments
                            // with ".mix" appended, replacing the GetUnderlyingF result.
                            var arr_sym = firstOpt.Symbol.Split('.');
                            string exchange = "";
                            if (arr_sym.Length > 2)
                            {
                                exchange = arr_sym[2];
                            }
                            // 不為上海或深圳，
                            if (!(exchange == "SSE" || exchange == "SZSE"))
                            {
                                underlyingF = arr_sym[0] + "." + arr_sym[1] + "." + arr_sym[2] + "." + arr_sym[3] + "." + arr_sym[4] + ".mix";
                            }
                        }
                        if (!list_all_underlying.Contains(underlyingF))
                        {
                            list_all_underlying.Add(underlyingF);

                        }

                        // The G underlying is taken from the symbol info's own Symbol, not from
                        // the option symbol.
                        string underlyingG = TCoreAPI.Util.GetUnderlying_G(optCurUnder_info.Symbol);

                        optionsMatrixQuoteViewModel.AddUnderlying(optCurUnder_info, underlyingF, underlyingG);
                    }


                }
                else
                {
                    // A strike missing in this month still gets a blank call and put with no
                    // Symbol, so the panel keeps a row pair for that strike.
                    optionSymbolInfoList.Add(new OptionSymbolInfo
                    {
                        CallPutType = CallPutTypeEnum.ForCall
                    });
                    optionSymbolInfoList.Add(new OptionSymbolInfo
                    {
                        CallPutType = CallPutTypeEnum.ForPut
                    });
                }
            }
            optionsMatrixQuoteViewModel.AddOptionSymbolInfos(optionSymbolInfoList);

            foreach (var item in optionSymbolInfoList)
            {
                if (!String.IsNullOrEmpty(item.Symbol) && !list_all_symbol.Contains(item.Symbol))
                {
                    list_all_symbol.Add(item.Symbol);
                }
            }
            }
            finally
            {
                this.cacheReaderWriterLockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Disposes each panel currently in QuoteItemsSource and detaches the position-remove
        /// handler.
        /// </summary>
        public void Dispose()
        {
            foreach (OptionsMatrixQuoteViewModel optionRetroMonth in this.QuoteItemsSource)
            {
                optionRetroMonth.Dispose();
            }
            this.OrderService.OnPositionRemove -= OrderService_OnPositionRemove;
        }
    }
}
