/*
 * Runs a WPF panel for exercise agreements. It lists non-group trading accounts, sends
 * "ExeAgreement" general queries to the order service for the selected account, and shows the
 * replies either as strategy choices or as a table loaded from a comma-separated file. It also
 * keeps a second grid of long positions whose symbols contain "TC.O", subscribing to quotes for
 * each row's symbol and underlying and pushing prices into the rows. Service callbacks arrive off
 * the UI thread, so most UI work is posted through the view's Dispatcher, and the subscription
 * list and position grid are guarded by a reader-writer lock. Choosing an account through
 * SelectAccountIndex drives the whole reload: unsubscribe, load strategies, request table data,
 * and query positions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ExeAgreement.Model;
using I4Framework;
using Prism.Commands;
using Puzzle.Predefine.Constants.Services.Order;
using Puzzle.Predefine.Constants.Warning;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace ExeAgreement.ViewModels
{
    public class ExeAgreementViewModel : ViewModelBase
    {
        /// <summary>
        /// The view this model drives. It must be assigned before SetServiceEvents runs or an
        /// account is selected, because nearly every path uses it for the Dispatcher or for named
        /// controls such as myDataGrid, myDataGrid2 and the combo boxes.
        /// </summary>
        public Views.ExeAgreementView parent;
        /// <summary>
        /// Created by OnPosition, with this model, the first time a position update is signalled
        /// after the initial query batch. Later updates only resume it.
        /// </summary>
        Worker_Position worker_Position;
        /// <summary>
        /// Guards m_subSymbolList and the position grid between the quote callback, which
        /// enumerates under a read lock, and Feed or UnSubAll. Feed adds and removes rows and
        /// subscriptions under the write lock. The lock is created without recursion support, so
        /// code holding it must not re-enter it.
        /// </summary>
        ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Makes OnPosition's insert and PositionUpdate's snapshot-then-clear mutually exclusive.
        /// The ConcurrentDictionary alone does not make ToList followed by Clear atomic, so without
        /// this lock an update written between those two calls would be lost.
        /// </summary>
        ReaderWriterLockSlim readerWriterLockPosition = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps "BrokerId-AccountId" to the raw comma-separated configuration reply whose first
        /// field is that same key. OnGeneralQueryReturn fills it, and SetStrategy parses it. An
        /// account found here is not queried again when it is reselected.
        /// </summary>
        public Dictionary<string, string> dict_acc_info = new Dictionary<string, string>();
        /// <summary>
        /// Holds the latest pending position for each position key. Several updates to one position
        /// before the next drain collapse into the last one, so Feed sees at most one entry per key
        /// per snapshot.
        /// </summary>
        public ConcurrentDictionary<string, Position> m_dicPositionData = new ConcurrentDictionary<string, Position>();
        /// <summary>
        /// Acts only as a wake-up signal; the token's text is never read. OnPosition enqueues
        /// "update" only when the queue looks empty, and PositionUpdate consumes one token and then
        /// processes every pending position at once.
        /// </summary>
        public ConcurrentQueue<string> PositionQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Display prices keyed by quote symbol, kept only for symbols that matched a row in the
        /// position grid. When a row's own symbol ticks, the cached price of its FutureSymbol is
        /// copied into the row. It is read and written from the quote callback without a lock.
        /// </summary>
        public Dictionary<string, QuoteDataModel> dictFutureQuote = new Dictionary<string, QuoteDataModel>();

        /// <summary>
        /// Sent as the request index on every GeneralQuery. OnGeneralQueryReturn drops replies
        /// carrying any other index, so other listeners of the same service do not feed this panel.
        /// </summary>
        int selfHash = 0;
        /// <summary>
        /// Symbols this model has subscribed to on the quote service. Feed adds a new row's symbol
        /// and its underlying, and entries are removed when a row empties, when a quote matches no
        /// row, or by UnSubAll. Membership is also Feed's test for whether a symbol is already
        /// known.
        /// </summary>
        public List<string> m_subSymbolList = new List<string>();
        /// <summary>
        /// Taken from field 1 of the account configuration, where "-1" turns it off. When it is
        /// false, DoQuery sends an empty VOLUME and SetStrategy asks the view to hide the quantity
        /// entry through SetVisible(1, false).
        /// </summary>
        public bool need_qty = true;
        /// <summary>
        /// Zero-based index, taken from configuration field 2, of the table column whose value
        /// CancelExercise sends as ID. A value of -1 (missing or non-numeric field) sends an empty
        /// ID, and values from 0 to 49 select Col0 to Col49.
        /// </summary>
        int idx_id = -1;

        /// <summary>
        /// The table rows parsed from the data file. ShowDataFromFile clears and refills this same
        /// instance, and myDataGrid.ItemsSource is assigned to it only once. The setter raises a
        /// change notice only when a different collection is assigned.
        /// </summary>
        public ObservableCollection<ExeAgreementDataViewModel> listExeAgreementDataGrid
        {
            get { return this._listexeagreementdatagrid; }
            set
            {
                if (this._listexeagreementdatagrid != value)
                {
                    this._listexeagreementdatagrid = value;
                    this.OnPropertyChanged("listExeAgreementDataGrid");
                }
            }
        }
        /// <summary>
        /// The position rows. Feed replaces this with a newly sorted collection each time a row is
        /// added and then sets myDataGrid2.ItemsSource to it by hand, so any code keeping a
        /// reference to the old instance goes on seeing the stale collection.
        /// </summary>
        public ObservableCollection<PositionDataViewModel> listExeAgreementDataGrid2
        {
            get { return this._listexeagreementdatagrid2; }
            set
            {
                if (this._listexeagreementdatagrid2 != value)
                {
                    this._listexeagreementdatagrid2 = value;
                    this.OnPropertyChanged("listExeAgreementDataGrid2");
                }
            }
        }

        public ObservableCollection<ExeAgreementDataViewModel> _listexeagreementdatagrid = new ObservableCollection<ExeAgreementDataViewModel>();

        /// <summary>
        /// Public backing field for the position grid. Feed's replacement happens through the
        /// property, so this field and the property stay the same instance.
        /// </summary>
        public ObservableCollection<PositionDataViewModel> _listexeagreementdatagrid2 = new ObservableCollection<PositionDataViewModel>();

        /// <summary>
        /// Strategy choices. Each item's Content is the display name and its Tag is the strategy id
        /// string, which DoExercise reads back as STRATEGY_ID. SetStrategy and QueryStrategy clear
        /// and rebuild it in place.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listStrategy = new ObservableCollection<ComboBoxItem>();
        /// <summary>
        /// Select Strategy
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListStrategy
        {
            get { return _listStrategy; }
            set
            {
                if (_listStrategy == value)
                {
                    return;
                }
                _listStrategy = value;
                OnPropertyChanged("ListStrategy");
            }
        }

        /// <summary>
        /// SetStrategy sets this to 0 whenever at least one strategy was loaded. The value -1 means
        /// no selection.
        /// </summary>
        int _selectStrategyIndex = -1;
        /// <summary>
        /// Select the index of Strategy
        /// </summary>
        public int SelectStrategyIndex
        {
            get { return _selectStrategyIndex; }
            set
            {
                if (_selectStrategyIndex == value)
                {
                    return;
                }
                _selectStrategyIndex = value;
                OnPropertyChanged("SelectStrategyIndex");
            }
        }

        /// <summary>
        /// Product choices built from the position grid. Tag holds the row's Symbol and Content its
        /// Product, and DoExercise sends Tag as SYMBOL when the default-strategy box is unchecked.
        /// </summary>
        ObservableCollection<ComboBoxItem> _listProduct = new ObservableCollection<ComboBoxItem>();
        /// <summary>
        /// List Product
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListProduct
        {
            get { return _listProduct; }
            set
            {
                if (_listProduct == value)
                {
                    return;
                }
                _listProduct = value;
                OnPropertyChanged("ListProduct");
            }
        }

        /// <summary>
        /// UpdateListProduct sets this to 0 only while it is still negative and the list is
        /// non-empty. Removing products does not reset it.
        /// </summary>
        int _selectProductIndex = -1;
        /// <summary>
        /// Select the index of product
        /// </summary>
        public int SelectProductIndex
        {
            get { return _selectProductIndex; }
            set
            {
                if (_selectProductIndex == value)
                {
                    return;
                }
                _selectProductIndex = value;
                OnPropertyChanged("SelectProductIndex");
            }
        }

        /// <summary>
        /// One item per distinct account display name. Each item's Tag holds the TradingAccount,
        /// which the SelectAccountIndex setter reads back. OnAccountUpdate replaces this list
        /// wholesale.
        /// </summary>
        ObservableCollection<ComboBoxItem> _listAccount = new ObservableCollection<ComboBoxItem>();
        /// <summary>
        /// List IDs
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount == value)
                {
                    return;
                }
                _listAccount = value;
                OnPropertyChanged("ListAccount");
            }
        }

        /// <summary>
        /// The account that every query and filter uses. "BrokerId-AccountId" built from it is the
        /// key into dict_acc_info, the account argument of GeneralQuery, and the match test in
        /// Feed, ShowDataFromFile and OnGeneralQueryReturn. It is null when no account is selected,
        /// and several of those paths dereference it without a check; the resulting exceptions end
        /// in their catch blocks.
        /// </summary>
        TradingAccount _SelectTradingAccount = null;
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount == value)
                {
                    return;
                }
                _SelectTradingAccount = value;
                OnPropertyChanged("SelectTradingAccount");
            }
        }

        /// <summary>
        /// Changing this index switches the whole panel to another account. Setting the same value
        /// again does nothing, because of the equality check.
        /// </summary>
        int _selectAccountIndex = -1;
        /// <summary>
        /// Select the index of ID
        /// </summary>
        public int SelectAccountIndex
        {
            get { return _selectAccountIndex; }
            set
            {
                if (_selectAccountIndex == value)
                {
                    return;
                }
                _selectAccountIndex = value;
                OnPropertyChanged("SelectAccountIndex");

                // Drops the old account's quote subscriptions on a separate thread. That work runs
                // alongside the rest of this setter, so it can overlap the new account's loading.
                UnSubAll();

                // A non-negative index reads ListAccount directly, so it must be below
                // ListAccount.Count. For example, index 0 takes the first item's Tag as the
                // account.
                if (SelectAccountIndex >= 0)
                {
                    var selectedItem = ListAccount[SelectAccountIndex];
                    SelectTradingAccount = selectedItem.Tag as TradingAccount;
                }
                else
                {
                    SelectTradingAccount = null;
                }
                // With a cached configuration the strategy list is rebuilt locally. Otherwise
                // QueryStrategy clears it and asks the service, and the reply reaches SetStrategy
                // through OnGeneralQueryReturn. With a null account, QueryStrategy only clears the
                // list.
                if (SelectTradingAccount != null && dict_acc_info.ContainsKey(SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId))
                {
                    SetStrategy();
                }
                else
                {
                    QueryStrategy();
                }
                // Asks for the agreement table of the new account. The reply is expected to be a
                // file path, which OnGeneralQueryReturn hands to ShowDataFromFile.
                QueryData();

                // View work is posted to the UI thread: the view clears its data, a full position
                // query is sent, and the position grid is rebound. Because m_bIsQuery is already
                // false after the first batch, positions from this reload go straight into the
                // signalled update path.
                parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    parent.ClearData();
                    ReloadPosition(true);
                    parent.myDataGrid2.ItemsSource = listExeAgreementDataGrid2;
                }));
            }
        }

        /// <summary>
        /// Visibility of the "all markets" radio button. SetStrategy sets it from whether the
        /// configuration's market field lists ALL.
        /// </summary>
        private bool _bRbtnAllVisible = true;
        /// <summary>
        /// IsRbtnAllVisible
        /// </summary>
        public bool BRbtnAllVisible
        {
            get { return _bRbtnAllVisible; }
            set
            {
                if (_bRbtnAllVisible == value)
                {
                    return;
                }
                _bRbtnAllVisible = value;
                OnPropertyChanged("BRbtnAllVisible");
            }
        }

        /// <summary>
        /// Visibility of the SSE radio button. SetStrategy sets it from whether the market field
        /// lists SSE.
        /// </summary>
        private bool _bRbtnSSEVisible = true;
        /// <summary>
        /// IsRbtnSSEVisible
        /// </summary>
        public bool BRbtnSSEVisible
        {
            get { return _bRbtnSSEVisible; }
            set
            {
                if (_bRbtnSSEVisible == value)
                {
                    return;
                }
                _bRbtnSSEVisible = value;
                OnPropertyChanged("BRbtnSSEVisible");
            }
        }

        /// <summary>
        /// Visibility of the SZSE radio button. SetStrategy sets it from whether the market field
        /// lists SZSE.
        /// </summary>
        private bool _bRbtnSZSEVisible = true;
        /// <summary>
        /// IsRbtnSZSEVisible
        /// </summary>
        public bool BRbtnSZSEVisible
        {
            get { return _bRbtnSZSEVisible; }
            set
            {
                if (_bRbtnSZSEVisible == value)
                {
                    return;
                }
                _bRbtnSZSEVisible = value;
                OnPropertyChanged("BRbtnSZSEVisible");
            }
        }

        /// <summary>
        /// Captures the hash once, so every GeneralQuery sends the same index and every reply check
        /// compares against it.
        /// </summary>
        public ExeAgreementViewModel()
        {
            this.selfHash = GetHashCode();
        }

        /// <summary>
        /// Attaches the query, account, position and quote handlers, then runs OnAccountUpdate
        /// straight away to fill the account list. Locking on OrderService orders this against
        /// UnSetServiceEvents. Calling it twice attaches each handler twice, and each event then
        /// runs its handler twice.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                lock (ExeAgreementModule.OrderService)
                {
                    ExeAgreementModule.OrderService.OnGeneralQueryReturn += OnGeneralQueryReturn;
                    ExeAgreementModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                    ExeAgreementModule.OrderService.OnPosition += OnPosition;
                    ExeAgreementModule.QuoteService.OnQuoteData += QuoteService_OnQuoteData;
                    OnAccountUpdate();
                }
            }
            catch (Exception exp)
            {
                WriteLog(string.Format("SetServiceEvents:{0}", exp), true);
            }
        }

        /// <summary>
        /// Detaches the general-query, account and quote handlers under the same lock that
        /// SetServiceEvents takes. Failures are logged rather than thrown.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                lock (ExeAgreementModule.OrderService)
                {
                    ExeAgreementModule.OrderService.OnGeneralQueryReturn -= OnGeneralQueryReturn;
                    ExeAgreementModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                    ExeAgreementModule.QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
                }
            }
            catch (Exception exp)
            {
                WriteLog(string.Format("UnSetServiceEvents:{0}", exp), true);
            }
        }

        /// <summary>
        /// True until the first position batch ends with IsLast. Until then positions are only
        /// stored and no update is signalled. Nothing in this class sets it back to true.
        /// </summary>
        bool m_bIsQuery = true;

        /// <summary>
        /// Stores each position in the pending dictionary and, once the initial query is done,
        /// signals and starts or resumes the worker. For example, if the first query returns three
        /// positions with IsLast on the third, all three are stored, and the third call clears the
        /// flag before the check further down, so it also signals the worker.
        /// </summary>
        void OnPosition(Position position, string symbol, bool IsLast)
        {
            try
            {
                // A null position is tolerated only during the initial query, where it can still
                // carry IsLast. Later, a null position throws at the symbol check and is logged.
                if (m_bIsQuery)
                {
                    if (IsLast)
                    {
                        m_bIsQuery = false;
                    }
                    if (position == null)
                    {
                        return;
                    }
                }
                // Only symbols containing "TC.O" are kept. Any other position, or one with a null
                // Symbol, is dropped before it reaches the dictionary.
                if (position.Symbol == null || !position.Symbol.Contains("TC.O"))
                {
                    return;
                }
                // Keying by ToPositionKey means a newer update for the same position overwrites an
                // older one that has not been drained yet.
                string position_key = position.ToPositionKey();
                readerWriterLockPosition.EnterWriteLock();
                m_dicPositionData[position_key] = position;
                readerWriterLockPosition.ExitWriteLock();

                if (!m_bIsQuery)
                {
                    // Bursts of updates collapse into roughly one token, because the dictionary,
                    // not the queue, carries the data. The count check and the enqueue are not
                    // atomic, so two tokens can occasionally be queued; the second drain then
                    // finds nothing pending and does nothing.
                    if (PositionQueue.Count == 0)
                        PositionQueue.Enqueue("update");
                    // The worker is built lazily with this model and started once. After that it
                    // is only resumed on each new signal.
                    if (worker_Position == null)
                    {
                        worker_Position = new Worker_Position(this);
                        worker_Position.Start();
                    }
                    else
                    {
                        worker_Position.Resume();
                    }
                }
            }
            catch(Exception exp)
            {
                WriteLog(string.Format("OnPosition:{0}", exp), true);
            }
        }

        /// <summary>
        /// On a new thread, unsubscribes every symbol in m_subSymbolList while holding the read
        /// lock, then empties the list after releasing it. Feed must therefore subscribe again to
        /// anything the next account needs. Exceptions are logged on that thread.
        /// </summary>
        void UnSubAll()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    readerWriterLockSlim.EnterReadLock();
                    foreach (string item in m_subSymbolList)
                    {
                        ExeAgreementModule.QuoteService.UnSubSymbol(item);
                    }
                    readerWriterLockSlim.ExitReadLock();
                    m_subSymbolList.Clear();
                }
                catch (Exception exp)
                {
                    WriteLog(string.Format("UnSubAll:{0}", exp), true);
                }
            }));
            t.Start();
        }
        #region ExeAgreementModule.QuoteService_OnQuoteData
        /// <summary>
        /// Applies one quote to the position rows. The displayed price is TradingPrice, then
        /// ReferencePrice if that is not above zero, then YClosedPrice. For example, TradingPrice 0
        /// with ReferencePrice 12500 shows 12500 after Util.ConvertToDisplay. A quote that matches
        /// no row unsubscribes its symbol.
        /// </summary>
        void QuoteService_OnQuoteData(string symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quoteData)
        {
            try
            {
                // bIsUpdate records whether any row used this quote. price keeps the last fallback
                // value that was computed, and stays 0 when nothing matched.
                bool bIsUpdate = false;
                long price = 0;
                readerWriterLockSlim.EnterReadLock();
                // The read lock keeps Feed from adding or removing rows, or replacing the
                // collection, while this loop enumerates it.
                foreach (PositionDataViewModel item in listExeAgreementDataGrid2)
                {
                    if (quoteData.Symbol == item.Symbol)
                    {
                        price = quoteData.TradingPrice;
                        if (price <= 0)
                        {
                            price = quoteData.ReferencePrice;
                        }
                        if (price <= 0)
                        {
                            price = quoteData.YClosedPrice;
                        }
                        item.TradingPrice = Util.ConvertToDisplay(quoteData.Symbol, price);

                        // The colour is computed from the raw TradingPrice, not the fallback
                        // price, together with the reference and limit prices. The leading 1 is
                        // passed through as given.
                        item.ColorTrade = ExeAgreementModule.getColorType(1, quoteData.TradingPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                        // The cached display price of this row's FutureSymbol is copied in, so the
                        // row shows it even if that symbol has not ticked since the row was
                        // created.
                        if (dictFutureQuote.ContainsKey(item.FutureSymbol))
                        {
                            item.FutureTradingPrice = dictFutureQuote[item.FutureSymbol].TradingPrice;
                        }
                        bIsUpdate = true;
                        // The first row whose own Symbol matches ends the scan. A FutureSymbol
                        // match does not stop it, so every row sharing that future symbol before
                        // the break gets the price.
                        break;
                    }
                    else if (quoteData.Symbol == item.FutureSymbol)
                    {
                        price = quoteData.TradingPrice;
                        if (price <= 0)
                        {
                            price = quoteData.ReferencePrice;
                        }
                        if (price <= 0)
                        {
                            price = quoteData.YClosedPrice;
                        }
                        item.FutureTradingPrice = Util.ConvertToDisplay(quoteData.Symbol, price);
                        bIsUpdate = true;
                    }
                }
                readerWriterLockSlim.ExitReadLock();
                // An existing cache entry is overwritten with the new display price. A new entry
                // is added only when some row used the quote, so the cache holds only symbols that
                // matter to the grid.
                if (dictFutureQuote.ContainsKey(quoteData.Symbol))
                {
                    dictFutureQuote[quoteData.Symbol].TradingPrice = Util.ConvertToDisplay(quoteData.Symbol, price);
                }
                else
                {
                    if (bIsUpdate)
                    {
                        QuoteDataModel item = new QuoteDataModel();
                        item.TradingPrice = Util.ConvertToDisplay(quoteData.Symbol, price);
                        dictFutureQuote.Add(quoteData.Symbol, item);
                    }
                }
                // A quote matching no row's Symbol or FutureSymbol removes that symbol from the
                // subscription list under the write lock, unsubscribes it outside the lock, and
                // drops its cached price. Subscriptions left over from removed rows therefore stop
                // on their next tick.
                if (!bIsUpdate)
                {
                    readerWriterLockSlim.EnterWriteLock();
                    m_subSymbolList.Remove(quoteData.Symbol);
                    readerWriterLockSlim.ExitWriteLock();
                    ExeAgreementModule.QuoteService.UnSubSymbol(quoteData.Symbol);
                    dictFutureQuote.Remove(quoteData.Symbol);
                }
            }
            catch (Exception exp)
            {
                WriteLog(string.Format("OnQuoteData:{0}", exp), true);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the account list. It first clears the selection, swaps in an empty list, and
        /// fetches accounts on the calling thread. Then, on the UI thread at ContextIdle priority,
        /// it adds each non-group account and selects the first one, which runs the full
        /// account-switch path.
        /// </summary>
        void OnAccountUpdate()
        {
            List<TradingAccount> list_acc;
            try
            {
                // Setting -1 first runs the setter's reset path whenever a selection existed, and
                // it guarantees that the later assignment of 0 counts as a change and reloads.
                SelectAccountIndex = -1;
                ListAccount = new ObservableCollection<ComboBoxItem>();
                list_acc = ExeAgreementModule.OrderService.GetTradingAccount();
                parent.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    foreach (TradingAccount item in list_acc)
                    {
                        if (item.AccountGroupType == AccountGroupType.GROUP)
                        {
                            continue;
                        }
                        string DisplayName = item.DisplayName;
                        bool exist = false;
                        // Accounts are deduplicated by display text, so the first account with a
                        // given DisplayName wins. For example, two accounts both shown as "A" give
                        // one item whose Tag is the first account.
                        foreach (var acc_item in ListAccount)
                        {
                            if (acc_item.Content.ToString() == DisplayName)
                            {
                                exist = true;
                                break;
                            }
                        }
                        if (!exist)
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Tag = item;
                            comboBoxItem.Content = DisplayName;
                            ListAccount.Add(comboBoxItem);
                        }
                    }
                    // Choosing index 0 triggers the setter, which loads strategies, table data and
                    // positions for that account. An empty list leaves the selection at -1.
                    if (ListAccount.Count > 0)
                    {
                        SelectAccountIndex = 0;
                    }
                    else
                    {
                        SelectAccountIndex = -1;
                    }
                }));
            }
            catch (Exception exp)
            {
                WriteLog(string.Format("OnAccountUpdate:{0}", exp), true);
            }
        }

        #region ExeAgreementModule.OnGeneralQueryReturn
        /// <summary>
        /// Handles "ExeAgreement" replies carrying this instance's index. Replies starting with
        /// "ERROR" in any case are dropped after the name is logged. A reply naming an existing
        /// file is table data. Any other reply is account configuration: it is cached under its
        /// first comma field and applied only when that key matches the selected account.
        /// </summary>
        void OnGeneralQueryReturn(int lIndex, string strQueryName, Object varQueryResult)
        {
            try
            {
                WriteLog("OnGeneralQueryReturn:strQueryName=" + strQueryName, false);
                if ("ExeAgreement".Equals(strQueryName) && varQueryResult != null && lIndex == selfHash)
                {
                    if (!varQueryResult.ToString().ToUpper().StartsWith("ERROR"))
                    {
                        // The same reply channel carries both kinds of answer, and File.Exists is
                        // what tells them apart. A data path that does not exist on this machine
                        // would therefore be treated as configuration.
                        if (File.Exists(varQueryResult.ToString()))
                        {
                            ShowDataFromFile(varQueryResult.ToString());
                        }
                        else
                        {
                            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                // The strategy list is cleared on every configuration reply, even
                                // one for another account. In that case it stays empty until
                                // SetStrategy runs for the selected account.
                                ListStrategy.Clear();
                                // The first comma field is the account key. For example,
                                // "B-1,1,0,,7:Alpha" is cached under "B-1".
                                string acc_str = varQueryResult.ToString().Split(',')[0];
                                dict_acc_info[acc_str] = varQueryResult.ToString();
                                if (SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId == acc_str)
                                {
                                    SetStrategy();
                                }
                            }));
                        }
                    }
                }
            }
            catch(Exception exp)
            {
                WriteLog(string.Format("OnGeneralQueryReturn:{0}", exp), true);
            }
        }
        #endregion

        #region Btn_cancel_Click
        /// <summary>
        /// Sends a cancel request for the row selected in myDataGrid. SYMBOL is Col0, ID is the
        /// column chosen by idx_id, and VOLUME is empty. With no row selected, item is null and the
        /// resulting exception is logged. The reply comes back through OnGeneralQueryReturn.
        /// </summary>
        public void CancelExercise()
        {
            try
            {
                ExeAgreementDataViewModel item = parent.myDataGrid.SelectedItem as ExeAgreementDataViewModel;

                string symbol = item.Col0;
                int actionType = (int)EnumExeAgreement.Cancel;

                string strcommand = "ACTIONTYPE=" + actionType.ToString() + "&SYMBOL=" + symbol;
                // For example, with idx_id 3 the command becomes
                // "ACTIONTYPE=<cancel>&SYMBOL=<Col0>&ID=<Col3>&VOLUME=". An idx_id of 50 or more
                // matches no case and sends an empty ID.
                if (idx_id >= 0)
                {
                    string idvalue = "";
                    switch (idx_id)
                    {
                        case 0:
                            idvalue = item.Col0;
                            break;
                        case 1:
                            idvalue = item.Col1;
                            break;
                        case 2:
                            idvalue = item.Col2;
                            break;
                        case 3:
                            idvalue = item.Col3;
                            break;
                        case 4:
                            idvalue = item.Col4;
                            break;
                        case 5:
                            idvalue = item.Col5;
                            break;
                        case 6:
                            idvalue = item.Col6;
                            break;
                        case 7:
                            idvalue = item.Col7;
                            break;
                        case 8:
                            idvalue = item.Col8;
                            break;
                        case 9:
                            idvalue = item.Col9;
                            break;
                        case 10:
                            idvalue = item.Col10;
                            break;
                        case 11:
                            idvalue = item.Col11;
                            break;
                        case 12:
                            idvalue = item.Col12;
                            break;
                        case 13:
                            idvalue = item.Col13;
                            break;
                        case 14:
                            idvalue = item.Col14;
                            break;
                        case 15:
                            idvalue = item.Col15;
                            break;
                        case 16:
                            idvalue = item.Col16;
                            break;
                        case 17:
                            idvalue = item.Col17;
                            break;
                        case 18:
                            idvalue = item.Col18;
                            break;
                        case 19:
                            idvalue = item.Col19;
                            break;
                        case 20:
                            idvalue = item.Col20;
                            break;
                        case 21:
                            idvalue = item.Col21;
                            break;
                        case 22:
                            idvalue = item.Col22;
                            break;
                        case 23:
                            idvalue = item.Col23;
                            break;
                        case 24:
                            idvalue = item.Col24;
                            break;
                        case 25:
                            idvalue = item.Col25;
                            break;
                        case 26:
                            idvalue = item.Col26;
                            break;
                        case 27:
                            idvalue = item.Col27;
                            break;
                        case 28:
                            idvalue = item.Col28;
                            break;
                        case 29:
                            idvalue = item.Col29;
                            break;
                        case 30:
                            idvalue = item.Col30;
                            break;
                        case 31:
                            idvalue = item.Col31;
                            break;
                        case 32:
                            idvalue = item.Col32;
                            break;
                        case 33:
                            idvalue = item.Col33;
                            break;
                        case 34:
                            idvalue = item.Col34;
                            break;
                        case 35:
                            idvalue = item.Col35;
                            break;
                        case 36:
                            idvalue = item.Col36;
                            break;
                        case 37:
                            idvalue = item.Col37;
                            break;
                        case 38:
                            idvalue = item.Col38;
                            break;
                        case 39:
                            idvalue = item.Col39;
                            break;
                        case 40:
                            idvalue = item.Col40;
                            break;
                        case 41:
                            idvalue = item.Col41;
                            break;
                        case 42:
                            idvalue = item.Col42;
                            break;
                        case 43:
                            idvalue = item.Col43;
                            break;
                        case 44:
                            idvalue = item.Col44;
                            break;
                        case 45:
                            idvalue = item.Col45;
                            break;
                        case 46:
                            idvalue = item.Col46;
                            break;
                        case 47:
                            idvalue = item.Col47;
                            break;
                        case 48:
                            idvalue = item.Col48;
                            break;
                        case 49:
                            idvalue = item.Col49;
                            break;
                    }
                    // The chosen column value is appended as-is, with no escaping. A value
                    // containing '&' or '=' therefore changes how the command reads.
                    strcommand = strcommand + "&ID=" + idvalue;
                }
                else
                {
                    strcommand = strcommand + "&ID=";
                }
                strcommand = strcommand + "&VOLUME=";
                string query_name = "ExeAgreement";
                int len = selfHash;
                // The request carries selfHash as its index and "BrokerId-AccountId" as its
                // account, which is what OnGeneralQueryReturn and the service use to route the
                // reply.
                ExeAgreementModule.OrderService.GeneralQuery(len, query_name, strcommand, (int)EnumGeneralQuery.StrategyManager,
                    SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
            }
            catch(Exception exp)
            {
                WriteLog(string.Format("CancelExercise:{0}", exp), true);
            }            
        }
        #endregion

        #region Btn_ok_Click
        /// <summary>
        /// Builds an execute request from the view's controls and passes it to DoQuery, which
        /// checks the inputs and sends it. Any exception, such as an empty quantity box, is logged
        /// and no request is sent.
        /// </summary>
        public void DoExercise()
        {
            try
            {
                string symbol = "";
                bool IsDefaultStrategy = parent.checkBox_defaultStrategy.IsChecked == true;
                // With the default strategy checked, the market radio buttons pick the symbol: all
                // gives "", SSE gives "TC.O.SSE", SZSE gives "TC.O.SZSE". If none of them is
                // checked, the symbol stays "".
                if (IsDefaultStrategy)
                {
                    if (parent.radioButton_all.IsChecked == true)
                    {
                        symbol = "";
                    }
                    else if (parent.radioButton_sse.IsChecked == true)
                    {
                        symbol = "TC.O.SSE";
                    }
                    else if (parent.radioButton_szse.IsChecked == true)
                    {
                        symbol = "TC.O.SZSE";
                    }
                }
                else
                {
                    // Otherwise the selected product's Tag, a position symbol, is used. An empty
                    // Tag aborts with a log entry. No selection at all leaves the symbol "" and
                    // carries on.
                    if (parent.combobox_product.SelectedItem != null)
                    {
                        symbol = (parent.combobox_product.SelectedItem as ComboBoxItem).Tag.ToString();
                        if (string.IsNullOrEmpty(symbol))
                        {
                            WriteLog("Btn_ok_Click:Symbol is Null");
                            return;
                        }
                    }
                }

                string strategyid = "";
                if (parent.combobox_strategy.SelectedItem != null)
                {
                    ComboBoxItem t = parent.combobox_strategy.SelectedItem as ComboBoxItem;
                    if (t.Tag != null)
                    {
                        strategyid = t.Tag.ToString();
                    }
                }
                // intUpDown_qty.Value is a nullable int, so reading .Value on an empty box throws
                // InvalidOperationException, which the catch below logs.
                int qty = parent.intUpDown_qty.Value.Value;
                if (IsDefaultStrategy)
                {
                    // The default strategy forces quantity 1, which passes DoQuery's qty check.
                    // DoQuery then sends an empty VOLUME for the default strategy anyway.
                    qty = 1;
                }
                decimal value = 0;
                // Parsing uses the current culture. Text that fails to parse leaves value at 0,
                // which DoQuery rejects with an error dialog.
                Decimal.TryParse(parent.textBox_strategyValue.Text, out value);
                DoQuery(symbol, strategyid, value, qty, (int)EnumExeAgreement.Execute);
            }
            catch(Exception exp)
            {
                WriteLog(string.Format("DoExercise:{0}", exp), true);
            }
        }
        #endregion

        string m_txid = "";
        /// <summary>
        /// Requests all positions with empty filters, passing this instance's hash as the
        /// transaction id. Results arrive through OnPosition.
        /// </summary>
        public void ReloadPosition(bool isServerQuery)
        {
            m_txid = GetHashCode().ToString();
            ExeAgreementModule.OrderService.QueryPosition(string.Empty, string.Empty, string.Empty, null, m_txid, isServerQuery);
        }

        /// <summary>
        /// Consumes one signal token and feeds every pending position to Feed. If the queue is
        /// empty, or a token arrives after its positions were already drained, nothing happens.
        /// </summary>
        public void PositionUpdate(object state)
        {
            try
            {
                string action;
                if (PositionQueue.Count > 0)
                {
                    if (PositionQueue.TryDequeue(out action))
                    {
                        List<Position> list = null;
                        // The count check runs outside the lock. A position inserted just after it
                        // is still seen, either by this snapshot or by the next signal.
                        if (m_dicPositionData.Count > 0)
                        {
                            // The snapshot and the clear run under the write lock, so an
                            // OnPosition insert cannot land between them and be wiped out unseen.
                            readerWriterLockPosition.EnterWriteLock();
                            list = m_dicPositionData.Values.ToList();
                            m_dicPositionData.Clear();
                            readerWriterLockPosition.ExitWriteLock();
                        }
                        if (list != null)
                        {
                            foreach (var item in list)
                            {
                                Feed(item);
                            }
                        }
                    }
                }
            }
            catch(Exception exp)
            {
                WriteLog(string.Format("PositionUpdate:{0}", exp), true);
            }
            
        }
        /// <summary>
        /// Applies one position to the grid on the UI thread, reached through a thread-pool task.
        /// Separate Feed calls are not ordered relative to each other, so rows created in one batch
        /// may appear in any order before the sort.
        /// </summary>
        void Feed(Position position)
        {
            Task.Run(() =>
            {
                parent.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    try
                    {
                        bool bIsUpdated = false;
                        bool IsEmpty = false;
                        PositionDataViewModel removeitem = null;

                        // Positions belonging to any account other than the selected one are
                        // ignored. A null selected account throws here and is logged.
                        if (position.BrokerID+"-"+ position.AccountID != SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId)
                        {
                            return;
                        }
                        if (!position.Symbol.Contains("TC.O"))
                        {
                            return;
                        }
                        // A symbol that is not yet subscribed gets a row only if SumLongQty and
                        // LongAvailable are both at least 1. For example, a new symbol with
                        // SumLongQty 5 and LongAvailable 0 is dropped and never gets a row.
                        if (!m_subSymbolList.Contains(position.Symbol))
                        {
                            if (position.SumLongQty < 1 || position.LongAvailable < 1)
                            {
                                return;
                            }
                        }
                        // An existing row is updated in place first. If either quantity is now
                        // exactly 0, it is also marked for removal.
                        foreach (PositionDataViewModel item in listExeAgreementDataGrid2)
                        {
                            if (position.Symbol == item.Symbol)
                            {
                                if (position.SumLongQty == 0 || position.LongAvailable == 0)
                                {
                                    IsEmpty = true;
                                    removeitem = item;
                                }
                                item.Update(position);
                                bIsUpdated = true;
                                break;
                            }
                        }

                        // Removal happens under the write lock. If the row's own symbol is
                        // subscribed, it leaves the list and is unsubscribed after the lock is
                        // released, so the quote handler's read lock does not wait on the service
                        // call.
                        if (IsEmpty && listExeAgreementDataGrid2.Contains(removeitem))
                        {
                            readerWriterLockSlim.EnterWriteLock();
                            listExeAgreementDataGrid2.Remove(removeitem);

                            if (m_subSymbolList.Contains(position.Symbol))
                            {
                                m_subSymbolList.Remove(position.Symbol);
                                readerWriterLockSlim.ExitWriteLock();
                                ExeAgreementModule.QuoteService.UnSubSymbol(position.Symbol);
                            }
                            else
                            {
                                readerWriterLockSlim.ExitWriteLock();
                            }
                        }

                        // A new row is added, the grid is rebuilt sorted by Symbol in descending
                        // order and rebound, and the row's symbol and underlying are recorded
                        // under the lock. Only the ones not already listed are subscribed, outside
                        // the lock, and the product list is then refreshed.
                        if (!bIsUpdated)
                        {
                            PositionDataViewModel item = new PositionDataViewModel();
                            item.Update(position);
                            bool isSubSymbol = false;
                            bool isSubUnderlying = false;

                            readerWriterLockSlim.EnterWriteLock();
                            listExeAgreementDataGrid2.Add(item);
                            // Sorting produces a new collection rather than reordering in place.
                            // For example, rows "A" and "B" end up as "B", "A". The write lock
                            // keeps this swap from happening while a quote is being applied to the
                            // old collection.
                            listExeAgreementDataGrid2 = new ObservableCollection<PositionDataViewModel>(listExeAgreementDataGrid2.OrderByDescending(p => p.Symbol));
                            parent.myDataGrid2.ItemsSource = listExeAgreementDataGrid2;
                            if (!m_subSymbolList.Contains(position.Symbol))
                            {
                                m_subSymbolList.Add(position.Symbol);
                                isSubSymbol = true;
                            }
                            if (!m_subSymbolList.Contains(position.Underlying))
                            {
                                m_subSymbolList.Add(position.Underlying);
                                isSubUnderlying = true;
                            }
                            readerWriterLockSlim.ExitWriteLock();
                            if (isSubSymbol)
                                ExeAgreementModule.QuoteService.SubSymbol(position.Symbol);
                            if (isSubUnderlying)
                                ExeAgreementModule.QuoteService.SubSymbol(position.Underlying);

                            UpdateListProduct();
                        }
                    }
                    catch (Exception exp)
                    {
                        WriteLog(string.Format("Feed:{0}", exp), true);
                    }
                }));
            });
        }

        /// <summary>
        /// Brings ListProduct in line with the position grid on the UI thread. It removes products
        /// whose Tag no longer matches a row, adds one product per row symbol not yet listed, and
        /// selects the first product if nothing is selected. In this class it runs after Feed adds
        /// a row.
        /// </summary>
        void UpdateListProduct()
        {
            parent.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                try
                {
                    // The loop enumerates a copy, because removing items from an
                    // ObservableCollection while enumerating it throws.
                    foreach (ComboBoxItem lp_item in ListProduct.ToList())
                    {
                        bool notInGrid = true;
                        foreach (PositionDataViewModel item in listExeAgreementDataGrid2)
                        {
                            if (lp_item.Tag.ToString() == item.Symbol)
                            {
                                notInGrid = false;
                                break;
                            }
                        }
                        if (notInGrid)
                        {
                            ListProduct.Remove(lp_item);
                        }
                    }
                    for (int i = 0; i < listExeAgreementDataGrid2.Count; i++)
                    {
                        PositionDataViewModel item = listExeAgreementDataGrid2[i];
                        bool bExist = false;
                        foreach (ComboBoxItem lp_item in ListProduct)
                        {
                            if (lp_item.Tag.ToString() == item.Symbol)
                            {
                                bExist = true;
                                break;
                            }
                        }
                        if (!bExist)
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Tag = item.Symbol;
                            comboBoxItem.Content = item.Product;
                            ListProduct.Add(comboBoxItem);
                        }
                    }
                    if (ListProduct.Count > 0)
                    {
                        if (SelectProductIndex < 0)
                            SelectProductIndex = 0;
                    }
                }
                catch (Exception exp)
                {
                    WriteLog(string.Format("UpdateListProduct:{0}", exp), true);
                }
            }));
        }

        /// <summary>
        /// Parses the cached configuration for the selected account. Field 1 sets need_qty, field 2
        /// sets idx_id, field 3 may be a colon-separated market list, and the remaining fields are
        /// "id:name" strategies. For example, "B-1,1,0,SSE:SZSE,7:Alpha,8:Beta" keeps the quantity
        /// box, sets idx_id to 0, hides "all", shows SSE and SZSE, and lists Alpha (7) and Beta (8)
        /// with Alpha selected.
        /// </summary>
        void SetStrategy()
        {
            try
            {
                ListStrategy.Clear();
                if (dict_acc_info.ContainsKey(SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId))
                {

                    // A reply with fewer than four fields throws when field 3 is read, and the
                    // exception is logged. By then the strategy list is left empty, although
                    // need_qty and idx_id may already have been updated.
                    string[] fields = dict_acc_info[SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId].Split(',');
                    need_qty = true;
                    //1:Need input quantity as default -1:Normal
                    if (fields[1] == "-1")
                    {
                        need_qty = false;
                    }
                    // The view is asked to show or hide its quantity input to match need_qty. The
                    // number 1 is passed through as given.
                    parent.SetVisible(1, need_qty);

                    idx_id = -1;
                    // A non-numeric field 2 resets idx_id to -1, so CancelExercise then sends an
                    // empty ID.
                    if (!int.TryParse(fields[2], out idx_id))
                    {
                        idx_id = -1;
                    }

                    int nstep = 3;

                    // Field 3 counts as the market field when it is empty or contains ALL, SSE or
                    // SZSE as a substring. Strategies then start at field 4; otherwise field 3 is
                    // the first strategy.
                    if (fields[3] == "" || fields[3].Contains("ALL") || fields[3].Contains("SSE") || fields[3].Contains("SZSE"))
                    {
                        nstep = 4;
                        string marketField = fields[3];
                        // An empty or blank market field calls SetVisible(2, false) and leaves the
                        // three radio-button flags unchanged.
                        if (string.IsNullOrEmpty(marketField.Trim()))
                        {
                            parent.SetVisible(2, false);
                        }
                        else
                        {
                            // Each market is matched as a whole colon-separated token. For
                            // example, "ALL:SZSE" shows "all" and SZSE and hides SSE.
                            string[] marklist = marketField.Split(':');
                            BRbtnAllVisible = marklist.Contains("ALL");
                            BRbtnSSEVisible = marklist.Contains("SSE");
                            BRbtnSZSEVisible = marklist.Contains("SZSE");
                        }
                    }

                    for (int index = nstep; index < fields.Length; index++)
                    {
                        // An entry without a colon throws when its name is read, which ends the
                        // loop. Strategies added before it stay in the list, but no selection is
                        // made.
                        var idAndName = fields[index].Split(':');
                        string id = idAndName[0];
                        string name = idAndName[1];
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        comboBoxItem.Content = name;
                        comboBoxItem.Tag = id;
                        ListStrategy.Add(comboBoxItem);
                    }
                    if (ListStrategy.Count > 0)
                    {
                        SelectStrategyIndex = 0;
                    }

                }
            }
            catch (Exception exp)
            {
                WriteLog(string.Format("SetStrategy:{0}", exp), true);
            }
        }

        /// <summary>
        /// Loads the agreement table from a file on the UI thread. The file name without its
        /// extension must contain an underscore, and the text after the first part and its
        /// underscore must equal the selected "BrokerId-AccountId". Lines starting with "**" are
        /// skipped, lines starting with "*" set headers, and every other line is a data row.
        /// </summary>
        public void ShowDataFromFile(string file)
        {
            try
            {
                parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // The table is cleared before any check, so a missing file or a file for
                        // another account leaves it empty.
                        listExeAgreementDataGrid.Clear();
                        if (File.Exists(file))
                        {
                            FileInfo infofile = new FileInfo(file);
                            string name = infofile.Name.Replace(infofile.Extension, "");
                            string[] info = name.Split('_');
                            if (info.Length >= 2)
                            {
                                // For example, "data_B-1.csv" becomes the name "data_B-1" and the
                                // account "B-1", which must match the selected account for
                                // anything to load.
                                string ACCOUNT = name.Replace(info[0] + "_", "");
                                if (SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId == ACCOUNT)
                                {
                                    int row_Count = 0;
                                    using (StreamReader sr = new StreamReader(file))
                                    {
                                        string content;
                                        while ((content = sr.ReadLine()) != null)
                                        {
                                            // The "**" test must come before the "*" test, because
                                            // every "**" line also starts with "*".
                                            if (content.StartsWith("**"))
                                            {
                                                continue;
                                            }
                                            if (content.StartsWith("*"))
                                            {
                                                string strHeader = content.Substring(1);
                                                string[] strHeaders = strHeader.Split(',');
                                                // row_Count is overwritten by each header or data
                                                // line, so after the loop it holds the field count
                                                // of the last such line read, and that count decides
                                                // which columns are shown.
                                                row_Count = strHeaders.Length;
                                                for (int mi = 0; mi < strHeaders.Length; mi++)
                                                {
                                                    string header = strHeaders[mi];
                                                    // Header field n goes to column n+1, and column 0
                                                    // keeps its own header. More headers than columns
                                                    // beyond the first throws, and the exception aborts
                                                    // the load after it is logged.
                                                    parent.myDataGrid.Columns[mi + 1].Header = header;
                                                }
                                            }
                                            else
                                            {
                                                // The row is split on every comma, with no handling
                                                // of quoted fields, so a value containing a comma
                                                // shifts all the fields after it.
                                                string[] slist = content.Split(',');
                                                row_Count = slist.Length;
                                                // Every missing field defaults to "", so a short row
                                                // still builds a full item. Fields past the fiftieth
                                                // are ignored.
                                                string datacolumn0 = "";
                                                if (slist.Length > 0)
                                                {
                                                    datacolumn0 = slist[0];
                                                }
                                                string datacolumn1 = "";
                                                if (slist.Length > 1)
                                                {
                                                    datacolumn1 = slist[1];
                                                }
                                                string datacolumn2 = "";
                                                if (slist.Length > 2)
                                                {
                                                    datacolumn2 = slist[2];
                                                }
                                                string datacolumn3 = "";
                                                if (slist.Length > 3)
                                                {
                                                    datacolumn3 = slist[3];
                                                }
                                                string datacolumn4 = "";
                                                if (slist.Length > 4)
                                                {
                                                    datacolumn4 = slist[4];
                                                }
                                                string datacolumn5 = "";
                                                if (slist.Length > 5)
                                                {
                                                    datacolumn5 = slist[5];
                                                }
                                                string datacolumn6 = "";
                                                if (slist.Length > 6)
                                                {
                                                    datacolumn6 = slist[6];
                                                }
                                                string datacolumn7 = "";
                                                if (slist.Length > 7)
                                                {
                                                    datacolumn7 = slist[7];
                                                }
                                                string datacolumn8 = "";
                                                if (slist.Length > 8)
                                                {
                                                    datacolumn8 = slist[8];
                                                }
                                                string datacolumn9 = "";
                                                if (slist.Length > 9)
                                                {
                                                    datacolumn9 = slist[9];
                                                }
                                                string datacolumn10 = "";
                                                if (slist.Length > 10)
                                                {
                                                    datacolumn10 = slist[10];
                                                }
                                                string datacolumn11 = "";
                                                if (slist.Length > 11)
                                                {
                                                    datacolumn11 = slist[11];
                                                }
                                                string datacolumn12 = "";
                                                if (slist.Length > 12)
                                                {
                                                    datacolumn12 = slist[12];
                                                }
                                                string datacolumn13 = "";
                                                if (slist.Length > 13)
                                                {
                                                    datacolumn13 = slist[13];
                                                }
                                                string datacolumn14 = "";
                                                if (slist.Length > 14)
                                                {
                                                    datacolumn14 = slist[14];
                                                }
                                                string datacolumn15 = "";
                                                if (slist.Length > 15)
                                                {
                                                    datacolumn15 = slist[15];
                                                }
                                                string datacolumn16 = "";
                                                if (slist.Length > 16)
                                                {
                                                    datacolumn16 = slist[16];
                                                }
                                                string datacolumn17 = "";
                                                if (slist.Length > 17)
                                                {
                                                    datacolumn17 = slist[17];
                                                }
                                                string datacolumn18 = "";
                                                if (slist.Length > 18)
                                                {
                                                    datacolumn18 = slist[18];
                                                }
                                                string datacolumn19 = "";
                                                if (slist.Length > 19)
                                                {
                                                    datacolumn19 = slist[19];
                                                }
                                                string datacolumn20 = "";
                                                if (slist.Length > 20)
                                                {
                                                    datacolumn20 = slist[20];
                                                }
                                                string datacolumn21 = "";
                                                if (slist.Length > 21)
                                                {
                                                    datacolumn21 = slist[21];
                                                }
                                                string datacolumn22 = "";
                                                if (slist.Length > 22)
                                                {
                                                    datacolumn22 = slist[22];
                                                }
                                                string datacolumn23 = "";
                                                if (slist.Length > 23)
                                                {
                                                    datacolumn23 = slist[23];
                                                }
                                                string datacolumn24 = "";
                                                if (slist.Length > 24)
                                                {
                                                    datacolumn24 = slist[24];
                                                }
                                                string datacolumn25 = "";
                                                if (slist.Length > 25)
                                                {
                                                    datacolumn25 = slist[25];
                                                }
                                                string datacolumn26 = "";
                                                if (slist.Length > 26)
                                                {
                                                    datacolumn26 = slist[26];
                                                }
                                                string datacolumn27 = "";
                                                if (slist.Length > 27)
                                                {
                                                    datacolumn27 = slist[27];
                                                }
                                                string datacolumn28 = "";
                                                if (slist.Length > 28)
                                                {
                                                    datacolumn28 = slist[28];
                                                }
                                                string datacolumn29 = "";
                                                if (slist.Length > 29)
                                                {
                                                    datacolumn29 = slist[29];
                                                }
                                                string datacolumn30 = "";
                                                if (slist.Length > 30)
                                                {
                                                    datacolumn30 = slist[30];
                                                }
                                                string datacolumn31 = "";
                                                if (slist.Length > 31)
                                                {
                                                    datacolumn31 = slist[31];
                                                }
                                                string datacolumn32 = "";
                                                if (slist.Length > 32)
                                                {
                                                    datacolumn32 = slist[32];
                                                }
                                                string datacolumn33 = "";
                                                if (slist.Length > 33)
                                                {
                                                    datacolumn33 = slist[33];
                                                }
                                                string datacolumn34 = "";
                                                if (slist.Length > 34)
                                                {
                                                    datacolumn34 = slist[34];
                                                }
                                                string datacolumn35 = "";
                                                if (slist.Length > 35)
                                                {
                                                    datacolumn35 = slist[35];
                                                }
                                                string datacolumn36 = "";
                                                if (slist.Length > 36)
                                                {
                                                    datacolumn36 = slist[36];
                                                }
                                                string datacolumn37 = "";
                                                if (slist.Length > 37)
                                                {
                                                    datacolumn37 = slist[37];
                                                }
                                                string datacolumn38 = "";
                                                if (slist.Length > 38)
                                                {
                                                    datacolumn38 = slist[38];
                                                }
                                                string datacolumn39 = "";
                                                if (slist.Length > 39)
                                                {
                                                    datacolumn39 = slist[39];
                                                }
                                                string datacolumn40 = "";
                                                if (slist.Length > 40)
                                                {
                                                    datacolumn40 = slist[40];
                                                }
                                                string datacolumn41 = "";
                                                if (slist.Length > 41)
                                                {
                                                    datacolumn41 = slist[41];
                                                }
                                                string datacolumn42 = "";
                                                if (slist.Length > 42)
                                                {
                                                    datacolumn42 = slist[42];
                                                }
                                                string datacolumn43 = "";
                                                if (slist.Length > 43)
                                                {
                                                    datacolumn43 = slist[43];
                                                }
                                                string datacolumn44 = "";
                                                if (slist.Length > 44)
                                                {
                                                    datacolumn44 = slist[44];
                                                }
                                                string datacolumn45 = "";
                                                if (slist.Length > 45)
                                                {
                                                    datacolumn45 = slist[45];
                                                }
                                                string datacolumn46 = "";
                                                if (slist.Length > 46)
                                                {
                                                    datacolumn46 = slist[46];
                                                }
                                                string datacolumn47 = "";
                                                if (slist.Length > 47)
                                                {
                                                    datacolumn47 = slist[47];
                                                }
                                                string datacolumn48 = "";
                                                if (slist.Length > 48)
                                                {
                                                    datacolumn48 = slist[48];
                                                }
                                                string datacolumn49 = "";
                                                if (slist.Length > 49)
                                                {
                                                    datacolumn49 = slist[49];
                                                }
                                                // The right-aligned style is looked up once for each
                                                // data row and applied to any column whose value is
                                                // normalized below.
                                                Style RightAlignedCellStyle = Func.GetResource("RightAlignedCellStyle", null) as Style;
                                                // A value with '.' after its first character and
                                                // ending in "00" is parsed as a decimal and replaced
                                                // by the string form of Util.Normalize. Data field n
                                                // styles column n, whereas headers go to n+1. For
                                                // example, "0.100" qualifies, but ".500" (dot at
                                                // index 0) and "1.50" do not. A value that fails to
                                                // parse keeps its text, but its column is still
                                                // right-aligned, and the style stays on that column
                                                // for later rows and loads.
                                                if (datacolumn0.IndexOf('.')>0 && datacolumn0.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn0, out d))
                                                    {
                                                        datacolumn0 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[0].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn1.IndexOf('.') > 0 && datacolumn1.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn1, out d))
                                                    {
                                                        datacolumn1 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[1].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn2.IndexOf('.') > 0 && datacolumn2.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn2, out d))
                                                    {
                                                        datacolumn2 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[2].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn3.IndexOf('.') > 0 && datacolumn3.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn3, out d))
                                                    {
                                                        datacolumn3 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[3].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn4.IndexOf('.') > 0 && datacolumn4.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn4, out d))
                                                    {
                                                        datacolumn4 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[4].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn5.IndexOf('.') > 0 && datacolumn5.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn5, out d))
                                                    {
                                                        datacolumn5 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[5].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn6.IndexOf('.') > 0 && datacolumn6.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn6, out d))
                                                    {
                                                        datacolumn6 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[6].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn7.IndexOf('.') > 0 && datacolumn7.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn7, out d))
                                                    {
                                                        datacolumn7 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[7].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn8.IndexOf('.') > 0 && datacolumn8.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn8, out d))
                                                    {
                                                        datacolumn8 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[8].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn9.IndexOf('.') > 0 && datacolumn9.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn9, out d))
                                                    {
                                                        datacolumn9 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[9].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn10.IndexOf('.') > 0 && datacolumn10.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn10, out d))
                                                    {
                                                        datacolumn10 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[10].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn11.IndexOf('.') > 0 && datacolumn11.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn11, out d))
                                                    {
                                                        datacolumn11 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[11].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn12.IndexOf('.') > 0 && datacolumn12.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn12, out d))
                                                    {
                                                        datacolumn12 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[12].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn13.IndexOf('.') > 0 && datacolumn13.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn13, out d))
                                                    {
                                                        datacolumn13 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[13].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn14.IndexOf('.') > 0 && datacolumn14.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn14, out d))
                                                    {
                                                        datacolumn14 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[14].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn15.IndexOf('.') > 0 && datacolumn15.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn15, out d))
                                                    {
                                                        datacolumn15 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[15].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn16.IndexOf('.') > 0 && datacolumn16.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn16, out d))
                                                    {
                                                        datacolumn16 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[16].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn17.IndexOf('.') > 0 && datacolumn17.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn17, out d))
                                                    {
                                                        datacolumn17 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[17].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn18.IndexOf('.') > 0 && datacolumn18.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn18, out d))
                                                    {
                                                        datacolumn18 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[18].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn19.IndexOf('.') > 0 && datacolumn19.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn19, out d))
                                                    {
                                                        datacolumn19 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[19].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn20.IndexOf('.') > 0 && datacolumn20.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn20, out d))
                                                    {
                                                        datacolumn20 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[20].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn21.IndexOf('.') > 0 && datacolumn21.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn21, out d))
                                                    {
                                                        datacolumn21 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[21].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn22.IndexOf('.') > 0 && datacolumn22.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn22, out d))
                                                    {
                                                        datacolumn22 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[22].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn23.IndexOf('.') > 0 && datacolumn23.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn23, out d))
                                                    {
                                                        datacolumn23 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[23].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn24.IndexOf('.') > 0 && datacolumn24.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn24, out d))
                                                    {
                                                        datacolumn24 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[24].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn25.IndexOf('.') > 0 && datacolumn25.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn25, out d))
                                                    {
                                                        datacolumn25 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[25].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn26.IndexOf('.') > 0 && datacolumn26.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn26, out d))
                                                    {
                                                        datacolumn26 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[26].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn27.IndexOf('.') > 0 && datacolumn27.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn27, out d))
                                                    {
                                                        datacolumn27 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[27].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn28.IndexOf('.') > 0 && datacolumn28.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn28, out d))
                                                    {
                                                        datacolumn28 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[28].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn29.IndexOf('.') > 0 && datacolumn29.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn29, out d))
                                                    {
                                                        datacolumn29 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[29].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn30.IndexOf('.') > 0 && datacolumn30.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn30, out d))
                                                    {
                                                        datacolumn30 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[30].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn31.IndexOf('.') > 0 && datacolumn31.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn31, out d))
                                                    {
                                                        datacolumn31 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[31].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn32.IndexOf('.') > 0 && datacolumn32.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn32, out d))
                                                    {
                                                        datacolumn32 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[32].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn33.IndexOf('.') > 0 && datacolumn33.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn33, out d))
                                                    {
                                                        datacolumn33 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[33].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn34.IndexOf('.') > 0 && datacolumn34.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn34, out d))
                                                    {
                                                        datacolumn34 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[34].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn35.IndexOf('.') > 0 && datacolumn35.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn35, out d))
                                                    {
                                                        datacolumn35 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[35].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn36.IndexOf('.') > 0 && datacolumn36.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn36, out d))
                                                    {
                                                        datacolumn36 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[36].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn37.IndexOf('.') > 0 && datacolumn37.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn37, out d))
                                                    {
                                                        datacolumn37 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[37].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn38.IndexOf('.') > 0 && datacolumn38.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn38, out d))
                                                    {
                                                        datacolumn38 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[38].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn39.IndexOf('.') > 0 && datacolumn39.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn39, out d))
                                                    {
                                                        datacolumn39 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[39].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn40.IndexOf('.') > 0 && datacolumn40.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn40, out d))
                                                    {
                                                        datacolumn40 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[40].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn41.IndexOf('.') > 0 && datacolumn41.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn41, out d))
                                                    {
                                                        datacolumn41 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[41].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn42.IndexOf('.') > 0 && datacolumn42.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn42, out d))
                                                    {
                                                        datacolumn42 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[42].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn43.IndexOf('.') > 0 && datacolumn43.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn43, out d))
                                                    {
                                                        datacolumn43 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[43].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn44.IndexOf('.') > 0 && datacolumn44.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn44, out d))
                                                    {
                                                        datacolumn44 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[44].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn45.IndexOf('.') > 0 && datacolumn45.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn45, out d))
                                                    {
                                                        datacolumn45 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[45].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn46.IndexOf('.') > 0 && datacolumn46.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn46, out d))
                                                    {
                                                        datacolumn46 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[46].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn47.IndexOf('.') > 0 && datacolumn47.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn47, out d))
                                                    {
                                                        datacolumn47 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[47].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn48.IndexOf('.') > 0 && datacolumn48.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn48, out d))
                                                    {
                                                        datacolumn48 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[48].CellStyle = RightAlignedCellStyle;
                                                }
                                                if (datacolumn49.IndexOf('.') > 0 && datacolumn49.EndsWith("00"))
                                                {
                                                    decimal d = 0;
                                                    if (Decimal.TryParse(datacolumn49, out d))
                                                    {
                                                        datacolumn49 = Util.Normalize(d).ToString();
                                                    }
                                                    parent.myDataGrid.Columns[49].CellStyle = RightAlignedCellStyle;
                                                }
                                                // The account string is passed ahead of the fifty
                                                // field values, in field order.
                                                var item = new ExeAgreementDataViewModel(ACCOUNT, datacolumn0, datacolumn1, datacolumn2, datacolumn3, datacolumn4, datacolumn5, datacolumn6, datacolumn7, datacolumn8, datacolumn9, datacolumn10,
                                                    datacolumn11, datacolumn12, datacolumn13, datacolumn14, datacolumn15, datacolumn16, datacolumn17, datacolumn18, datacolumn19, datacolumn20,
                                                    datacolumn21, datacolumn22, datacolumn23, datacolumn24, datacolumn25, datacolumn26, datacolumn27, datacolumn28, datacolumn29, datacolumn30,
                                                    datacolumn31, datacolumn32, datacolumn33, datacolumn34, datacolumn35, datacolumn36, datacolumn37, datacolumn38, datacolumn39, datacolumn40,
                                                    datacolumn41, datacolumn42, datacolumn43, datacolumn44, datacolumn45, datacolumn46, datacolumn47, datacolumn48, datacolumn49);
                                                listExeAgreementDataGrid.Add(item);
                                            }
                                        }
                                    }
                                    // Columns 1 through row_Count are shown at auto width, except
                                    // that a column whose header reads "Symbol" is collapsed to
                                    // zero width. Every column after those is collapsed. For
                                    // example, row_Count 3 shows columns 1 to 3 and hides columns
                                    // 4 onward. Column 0 is not touched here.
                                    for (int mi = 1; mi < parent.myDataGrid.Columns.Count; mi++)
                                    {
                                        if (mi < row_Count + 1)
                                        {
                                            if (parent.myDataGrid.Columns[mi].Header.ToString() == "Symbol")
                                            {
                                                parent.myDataGrid.Columns[mi].Visibility = System.Windows.Visibility.Collapsed;
                                                parent.myDataGrid.Columns[mi].Width = new DataGridLength(0);
                                            }
                                            else
                                            {
                                                parent.myDataGrid.Columns[mi].Visibility = System.Windows.Visibility.Visible;
                                                parent.myDataGrid.Columns[mi].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                            }
                                        }
                                        else
                                        {
                                            parent.myDataGrid.Columns[mi].Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                    }
                                    // The table collection is bound only once. Later loads refill
                                    // that same instance, so the binding stays valid.
                                    if (parent.myDataGrid.ItemsSource == null)
                                    {
                                        parent.myDataGrid.ItemsSource = listExeAgreementDataGrid;
                                    }
                                    parent.myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                                    // After a load with at least one row, the grid scrolls back to
                                    // the first row.
                                    if (listExeAgreementDataGrid.Count > 0)
                                    {
                                        parent.myDataGrid.ScrollIntoView(parent.myDataGrid.Items[0]);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        WriteLog(string.Format("ShowDataFromFileDisPatcher:{0}", exp), true);
                    }
                }));
            }
            catch (Exception exp)
            {
                WriteLog(string.Format("ShowDataFromFile:{0}", exp), true);
            }
        }

        /// <summary>
        /// Clears the strategy list on the UI thread and, if an account is selected, sends a
        /// configuration request with empty parameters. The reply arrives as a non-file answer in
        /// OnGeneralQueryReturn, which caches it and calls SetStrategy.
        /// </summary>
        void QueryStrategy()
        {
            parent.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                ListStrategy.Clear();
            }));
            if (SelectTradingAccount != null)
            {
                //acationtype == -1 just readconfig 
                string strcommand = "ACTIONTYPE=-1" + "&SYMBOL=" + "&EXEAGREEMENT_TYPE=&EXEAGREEMENT_VALUE=&VOLUME=";

                string query_name = "ExeAgreement";
                int len = selfHash;
                ExeAgreementModule.OrderService.GeneralQuery(len, query_name, strcommand, (int)EnumGeneralQuery.StrategyManager,
                    SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
            }
        }

        /// <summary>
        /// Clears the table on the UI thread and, if an account is selected, sends a GetData
        /// request. The reply is expected to be a file path, which ShowDataFromFile loads.
        /// </summary>
        void QueryData()
        {
            parent.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                listExeAgreementDataGrid.Clear();
            }));
            if (SelectTradingAccount != null)
            {
                string strcommand = "ACTIONTYPE=" + (int)EnumExeAgreement.GetData;

                string query_name = "ExeAgreement";
                int len = selfHash;
                ExeAgreementModule.OrderService.GeneralQuery(len, query_name, strcommand, (int)EnumGeneralQuery.StrategyManager,
                    SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
            }
        }

        /// <summary>
        /// Checks the inputs and sends an agreement request. An empty strategy shows the
        /// missing-strategy warning. No account, a quantity of 0 or less, or a value of 0 or less
        /// shows a modal error dialog instead. Otherwise the command is built and sent under
        /// selfHash.
        /// </summary>
        public void DoQuery(string symbol, string strategy, decimal value, int qty, int actionType)
        {
            if (string.IsNullOrEmpty(strategy))
            {
                parent.ShowDialogWindow((int)EnumWarningCode.OE_StrategyNotExisted);
                return;
            }
            if (SelectAccountIndex == -1 || qty <= 0 || value <= 0)
            {
                WriteLog(string.Format("[DoGeneralQuery] GeneralQuery param invalid!! strategy={0} value={1} qty={2} actionType={3}",
                    strategy, value, qty, actionType), false);
                // The error dialog belongs to the main window, shows only its OK button, and takes
                // its text from resource key k22, falling back to the built-in English string.
                DialogWindow dwin = new DialogWindow(false)
                {
                    Owner = Application.Current.MainWindow,
                    txtBlock1 = { Text = Func.GetResource("OrderManager.DialogWindow.k22", "Setting value error!!").ToString() },
                    btn_no = { Visibility = Visibility.Collapsed },
                    btn_ok = { Margin = new Thickness(0) },
                };
                dwin.ShowDialog();
                return;
            }


            string strcommand = "ACTIONTYPE=" + actionType.ToString() + "&SYMBOL=" + symbol;
            if (actionType == (int)EnumExeAgreement.Execute)
            {
                // For example, Execute with symbol "X", strategy "7", value 1.5, quantity 2,
                // need_qty true and the default box unchecked sends
                // "ACTIONTYPE=<execute>&SYMBOL=X&STRATEGY_ID=7&STRATEGY_VALUE=1.5&VOLUME=2". The
                // decimal is formatted in the current culture.
                strcommand = strcommand + "&STRATEGY_ID=" + strategy + "&STRATEGY_VALUE=" + value.ToString();
            }
            if (actionType == (int)EnumExeAgreement.Cancel)
            {
                // For Cancel with a configured id column, only an empty "&ID=" is added here.
                // CancelExercise builds its own command containing the real ID instead of calling
                // this method.
                if (idx_id >= 0)
                {
                    strcommand = strcommand + "&ID=";
                }
            }
            // VOLUME is empty when the default strategy is checked or the account's configuration
            // turned off need_qty. Only otherwise does it carry the entered quantity.
            if (parent.checkBox_defaultStrategy.IsChecked == true)
            {
                strcommand = strcommand + "&VOLUME=";
            }
            else
            {
                if (need_qty)
                {
                    strcommand = strcommand + "&VOLUME=" + qty.ToString();
                }
                else
                {
                    strcommand = strcommand + "&VOLUME=";
                }
            }

            string query_name = "ExeAgreement";
            int len = selfHash;
            ExeAgreementModule.OrderService.GeneralQuery(len, query_name, strcommand, (int)EnumGeneralQuery.StrategyManager,
                SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
        }

        /// <summary>
        /// Prefixes the message with the class tag and forwards it, together with the exception
        /// flag, to the module's logger.
        /// </summary>
        void WriteLog(string strMsg, bool bIsException = false)
        {
            ExeAgreementModule.WriteLog("[ExeAgreementViewModel]" + strMsg, bIsException);
        }
    }
}
