/*
 * Drives the lock report screen: it listens to the order service for account changes, lock report
 * batches and general-query replies, and turns them into the bound lists the view shows. Account
 * changes fill account_map and trigger a COVER_QTY query per eligible account; replies are parsed
 * from JSON into dict_queryCoverQtyResult, which SetCoverQtyData or UpdateCoverQtyData then copy
 * into the grid and account list on the view's dispatcher. Lock report records arrive in batches
 * that replace either the whole grid or one account's rows. SetServiceEvents needs parent set
 * first, and UnSetServiceEvents detaches the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Prism.Mvvm;
using Prism.Commands;
using System.Windows.Threading;
using Puzzle.Predefine.Domains.Services.Order;
using LockReport.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LockReport.ViewModels
{
    public class LockReportViewModel : ViewModelBase
    {
        /// <summary>
        /// The owning view; its Dispatcher marshals every list change to the UI thread, and it also
        /// shows error dialogs and holds the two quantity text boxes. It must be assigned before
        /// any service event arrives.
        /// </summary>
        public LockReportView parent;

        /// <summary>
        /// Account resolved from the selected combo item; kept in step by SelectAccountIndex.
        /// </summary>
        TradingAccount _SelectTradingAccount = null;

        /// <summary>
        /// Bound rows of the cover-quantity grid; the getter returns the public backing field, so
        /// code that writes _listcoverqtydatagrid directly raises no notice.
        /// </summary>
        public ObservableCollection<CoverQtyDataViewModel> listCoverQtyDatagrid
        {
            get
            {
                return (ObservableCollection<CoverQtyDataViewModel>)_listcoverqtydatagrid;
            }
            set
            {
                if (_listcoverqtydatagrid == value)
                    return;
                _listcoverqtydatagrid = value;
                OnPropertyChanged("listCoverQtyDatagrid");
            }
        }

        /// <summary>
        /// Lock report rows, newest first, filled by OnLockReportData.
        /// </summary>
        public ObservableCollection<LockReportDataViewModel> listLockReportDatagrid
        {
            get
            {
                return (ObservableCollection<LockReportDataViewModel>)_listlockreportdatagrid;
            }
            set
            {
                if (_listlockreportdatagrid == value)
                    return;
                _listlockreportdatagrid = value;
                OnPropertyChanged("listLockReportDatagrid");
            }
        }

        /// <summary>
        /// Product choices; this class only clears this list, and UpdateCoverQtyData reads an
        /// item's Tag as a symbol.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListProduct
        {
            get
            {
                return _listproduct;
            }
            set
            {
                if (_listproduct == value)
                    return;
                _listproduct = value;
                OnPropertyChanged("ListProduct");
            }
        }

        /// <summary>
        /// Index into ListProduct, -1 for none; UpdateCoverQtyData uses it to decide which row's
        /// quantities go into the text boxes.
        /// </summary>
        public int SelectProductIndex
        {
            get
            {
                return _selectProductIndex;
            }
            set
            {
                if (_selectProductIndex == value)
                    return;

                _selectProductIndex = value;
                OnPropertyChanged("SelectProductIndex");
            }
        }

        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get
            {
                return _listAccount;
            }
            set
            {
                if (_listAccount == value)
                    return;
                _listAccount = value;
                OnPropertyChanged("ListAccount");
            }
        }

        public TradingAccount SelectTradingAccount
        {
            get
            {
                return _SelectTradingAccount;
            }
            set
            {
                if (_SelectTradingAccount == value)
                    return;

                _SelectTradingAccount = value;
                OnPropertyChanged("SelectTradingAccount");
            }
        }

        /// <summary>
        /// Index into ListAccount, -1 for none. Setting it also resolves SelectTradingAccount
        /// through the item's Tag, which holds an account_map key.
        /// </summary>
        public int SelectAccountIndex
        {
            get
            {
                return _selectAccountIndex;
            }
            set
            {
                if (_selectAccountIndex == value)
                    return;

                _selectAccountIndex = value;
                OnPropertyChanged("SelectAccountIndex");
                // A non-negative index must be a valid position in ListAccount and its Tag must be
                // an account_map key, or the lookups throw; e.g. index 0 with Tag "B1-A1" selects
                // account_map["B1-A1"].
                if (SelectAccountIndex >= 0)
                {
                    ComboBoxItem item = ListAccount[SelectAccountIndex];
                    SelectTradingAccount = account_map[item.Tag.ToString()];
                }
                else
                {
                    SelectTradingAccount = null;
                }

            }
        }

        /// <summary>
        /// Known trading accounts keyed "BrokerId-AccountId", e.g. broker "B1" and account "A1"
        /// give "B1-A1". This class only adds entries and never replaces or removes them.
        /// </summary>
        public Dictionary<string, TradingAccount> account_map = new Dictionary<string, TradingAccount>();

        /// <summary>
        /// Cache of parsed cover-quantity rows per account key; the reply handler writes it and the
        /// two grid builders read it, each under a lock on the dictionary itself.
        /// </summary>
        public Dictionary<string, List<CoverQtyDataViewModel>> dict_queryCoverQtyResult = new Dictionary<string, List<CoverQtyDataViewModel>>();

        public ObservableCollection<CoverQtyDataViewModel> _listcoverqtydatagrid = new ObservableCollection<CoverQtyDataViewModel>();

        public ObservableCollection<LockReportDataViewModel> _listlockreportdatagrid = new ObservableCollection<LockReportDataViewModel>();

        ObservableCollection<ComboBoxItem> _listproduct = new ObservableCollection<ComboBoxItem>();

        int _selectProductIndex = -1;

        ObservableCollection<ComboBoxItem> _listAccount = new ObservableCollection<ComboBoxItem>();

        int _selectAccountIndex = -1;

        /// <summary>
        /// True between lock report batches: the next record opens a new batch and decides what to
        /// clear; set back to true by the record flagged isLast.
        /// </summary>
        bool bUpdateLockReportEnd = true;

        /// <summary>
        /// Set before a full requery so the first record of the next batch clears the whole grid
        /// instead of one account's rows.
        /// </summary>
        bool bRequeryLockReport = false;

        public LockReportViewModel()
        {
        }

        /// <summary>
        /// Subscribes the three handlers under a lock on the shared order service, then requests
        /// lock report data with the requery flag set so the reply replaces the grid. Calling
        /// OnAccountUpdate directly loads accounts and starts cover-quantity queries without
        /// waiting for an account event. Exceptions are logged, not rethrown.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                lock (LockReportModule.OrderService)
                {
                    LockReportModule.OrderService.OnGeneralQueryReturn += OnGeneralQueryReturn;
                    LockReportModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                    LockReportModule.OrderService.OnLockReportData += OnLockReportData;

                    // Set before the query so a reply that arrives quickly already sees it.
                    bRequeryLockReport = true;
                    LockReportModule.OrderService.QueryLockReportData("", "", "100", false);

                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SetServiceEvents:{0}", ex), true);
            }
        }

        /// <summary>
        /// Detaches the handlers SetServiceEvents attached, under the same lock; errors are only
        /// logged.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                lock (LockReportModule.OrderService)
                {
                    LockReportModule.OrderService.OnGeneralQueryReturn -= OnGeneralQueryReturn;
                    LockReportModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                    LockReportModule.OrderService.OnLockReportData -= OnLockReportData;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("UnSetServiceEvents:{0}", ex), true);
            }
        }

        /// <summary>
        /// Handles one lock report record on whatever thread the service raises it. The row view
        /// model is built on that thread and the grid change is queued to the UI dispatcher. The
        /// record's "BrokerID-Account" key must already be in account_map, since its DisplayName is
        /// read with the indexer.
        /// </summary>
        private void OnLockReportData(LockReportData lockReport, string txid, bool isLast)
        {
            WriteLog(string.Format("OnLockReportData:Symbol={0} isLast={1} TradingAccount={2} OrderID={3}", lockReport.Symbol, isLast, lockReport.BrokerID + "-" + lockReport.Account, lockReport.OrderID), false);

            LockReportDataViewModel data = new LockReportDataViewModel(lockReport.LoginID, lockReport.UserName, account_map[lockReport.BrokerID + "-" + lockReport.Account].DisplayName,
                                                                        lockReport.BrokerID, lockReport.BrokerName, lockReport.Account, lockReport.AccountName, lockReport.Symbol, lockReport.Volume, lockReport.OrderID,
                                                                        lockReport.ActionType, lockReport.ExchangeID, lockReport.ExchangeInstID, lockReport.InsertDate, lockReport.InsertTime, lockReport.UpdateTime,
                                                                        lockReport.ExecResult, lockReport.StatusMsg, lockReport.LockStatus);
            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                // Only the first record of a batch clears anything. Example: a batch of three
                // records for account B1-A1 with isLast on the third: the first removes the old
                // B1-A1 rows and inserts, the second and third just insert, and the third reopens
                // the flag for the next batch.
                if (bUpdateLockReportEnd)
                {
                    bUpdateLockReportEnd = false;
                    // A requery, or a reply tagged with the same "100" string QueryLockReportData
                    // was given, replaces every row; any other batch replaces only rows of its own
                    // broker and account.
                    if (bRequeryLockReport || txid == "100")
                    {
                        listLockReportDatagrid.Clear();
                        bRequeryLockReport = false;
                    }
                    else
                    {
                        // Iterates a copy because removing from the collection being enumerated
                        // would throw.
                        List<LockReportDataViewModel> old_List = listLockReportDatagrid.Cast<LockReportDataViewModel>().ToList<LockReportDataViewModel>();
                        foreach (LockReportDataViewModel vm in old_List)
                        {
                            if (vm.BrokerID == lockReport.BrokerID && vm.Account == lockReport.Account)
                            {
                                listLockReportDatagrid.Remove(vm);
                            }
                        }
                    }
                }
                // Inserting at index 0 puts later records above earlier ones, so a batch appears
                // in reverse arrival order.
                listLockReportDatagrid.Insert(0, data);

                if (isLast)
                {
                    bUpdateLockReportEnd = true;
                }
            }));
        }

        /// <summary>
        /// Handles replies to GeneralQuery. COVER_QTY replaces the cached rows of one account and
        /// rebuilds the whole grid; COVER_QTY_UPDATE refreshes symbols already cached for that
        /// account and patches the grid in place. Other query names are only logged.
        /// </summary>
        private void OnGeneralQueryReturn(int lIndex, string strQueryName, object varQueryResult)
        {
            if (strQueryName == "COVER_QTY")
            {
                // An error text opens a dialog only when lIndex is 1, the index QueryCoverQty
                // sends. The text is upper-cased and every "ERROR:" removed, then its leading code
                // picks the dialog: "Error:-400 ..." becomes "-400 ..." and selects 15; a code
                // matching none of the four leaves -1.
                if (varQueryResult.ToString().ToUpper().StartsWith("ERROR") && lIndex == 1)
                {
                    string message = varQueryResult.ToString().ToUpper().Replace("ERROR:", "");
                    int btn_index = -1;
                    if (message.StartsWith("-300"))
                    {
                        btn_index = 14;
                    }
                    else if (message.StartsWith("-400"))
                    {
                        btn_index = 15;
                    }
                    else if (message.StartsWith("0"))
                    {
                        btn_index = 16;
                    }
                    else if (message.StartsWith("-500"))
                    {
                        btn_index = 17;
                    }
                    parent.ShowDialogWindow(btn_index);
                }
                else if (varQueryResult != null)
                {
                    // The reply is read as a JSON object with ACCOUNT, the account key, and Data,
                    // an array of rows; without a non-empty ACCOUNT the reply is ignored.
                    JObject json_obj = JsonConvert.DeserializeObject(varQueryResult.ToString()) as JObject;
                    String acct_mask = "";
                    if (json_obj["ACCOUNT"] != null)
                    {
                        acct_mask = json_obj["ACCOUNT"].ToString();
                    }
                    if (acct_mask != "")
                    {
                        JArray List_json_obj = (json_obj["Data"] as JArray);
                        // The lock guards only the if/else that follows; SetCoverQtyData runs
                        // after it is released.
                        lock (dict_queryCoverQtyResult)
                        if (List_json_obj.Count == 0)
                        {
                            // An empty Data array drops the account from the cache, so its rows
                            // disappear on the next rebuild.
                            dict_queryCoverQtyResult.Remove(acct_mask);
                        }
                        else
                        {
                            if (dict_queryCoverQtyResult.ContainsKey(acct_mask))
                            {
                                // An existing list is cleared and refilled, so the reply fully
                                // replaces the account's rows.
                                dict_queryCoverQtyResult[acct_mask].Clear();
                            }
                            else
                            {
                                dict_queryCoverQtyResult[acct_mask] = new List<CoverQtyDataViewModel>();
                            }
                            foreach (JToken jt_json_obj in List_json_obj)
                            {
                                JObject json_vm = (JObject)jt_json_obj;
                                String symbol = "";
                                if (json_vm["SYMBOL"] != null)
                                {
                                    symbol = json_vm["SYMBOL"].ToString();
                                }
                                // Rows whose symbol starts with "TC.S.SZSE" are skipped and never
                                // cached.
                                if (!symbol.StartsWith("TC.S.SZSE"))
                                {
                                    String enableCoverQty = "";
                                    Int32 enableCoverQty_value = 0;
                                    if (json_vm["ENABLE_COVER_QTY"] != null)
                                    {
                                        enableCoverQty = json_vm["ENABLE_COVER_QTY"].ToString();
                                    }
                                    // The numeric value falls back to 0 whenever parsing fails.
                                    // Example: "1500" gives 1500 and text "1500"; a missing field
                                    // gives 0 and "-"; the Int64.MinValue text overflows Int32,
                                    // giving 0 and "-"; another out-of-range value gives 0 but
                                    // keeps its text.
                                    Int32.TryParse(enableCoverQty, out enableCoverQty_value);
                                    if (enableCoverQty == "" || enableCoverQty == Int64.MinValue.ToString())
                                    {
                                        enableCoverQty = "-";
                                    }
                                    String enableStk = "";
                                    Int32 enableStk_value = 0;
                                    if (json_vm["ENABLE_STK"] != null)
                                    {
                                        enableStk = json_vm["ENABLE_STK"].ToString();
                                    }
                                    // Same parsing and "-" rule as ENABLE_COVER_QTY.
                                    Int32.TryParse(enableStk, out enableStk_value);
                                    if (enableStk == "" || enableStk == Int64.MinValue.ToString())
                                    {
                                        enableStk = "-";
                                    }
                                    // The account key from the reply must be in account_map, since
                                    // its DisplayName is read with the indexer.
                                    CoverQtyDataViewModel coverQtyData = new CoverQtyDataViewModel(acct_mask, account_map[acct_mask].DisplayName, symbol, enableCoverQty_value, enableStk_value, enableCoverQty, enableStk);
                                    dict_queryCoverQtyResult[acct_mask].Add(coverQtyData);
                                }
                            }
                        }
                        // Rebuilds the grid and account list from the whole cache, even when Data
                        // was empty.
                        SetCoverQtyData();
                    }
                }
            }
            else if (strQueryName == "COVER_QTY_UPDATE")
            {
                // Same error handling and dialog choice as for COVER_QTY.
                if (varQueryResult.ToString().ToUpper().StartsWith("ERROR") && lIndex == 1)
                {
                    string message = varQueryResult.ToString().ToUpper().Replace("ERROR:", "");
                    int btn_index = -1;
                    if (message.StartsWith("-300"))
                    {
                        btn_index = 14;
                    }
                    else if (message.StartsWith("-400"))
                    {
                        btn_index = 15;
                    }
                    else if (message.StartsWith("0"))
                    {
                        btn_index = 16;
                    }
                    else if (message.StartsWith("-500"))
                    {
                        btn_index = 17;
                    }
                    parent.ShowDialogWindow(btn_index);
                }
                else if (varQueryResult != null)
                {
                    JObject json_obj = JsonConvert.DeserializeObject(varQueryResult.ToString()) as JObject;
                    String acct_mask = "";
                    if (json_obj["ACCOUNT"] != null)
                    {
                        acct_mask = json_obj["ACCOUNT"].ToString();
                    }
                    if (acct_mask != "")
                    {
                        JArray List_json_obj = (json_obj["Data"] as JArray);
                        lock (dict_queryCoverQtyResult)
                        if (List_json_obj.Count > 0)
                        {
                            // An unseen account gets an empty list, so the update loop below has
                            // nothing to replace for it.
                            if (!dict_queryCoverQtyResult.ContainsKey(acct_mask))
                            {
                                dict_queryCoverQtyResult[acct_mask] = new List<CoverQtyDataViewModel>();
                            }
                            foreach (JToken jt_json_obj in List_json_obj)
                            {
                                JObject json_vm = (JObject)jt_json_obj;
                                String symbol = "";
                                if (json_vm["SYMBOL"] != null)
                                {
                                    symbol = json_vm["SYMBOL"].ToString();
                                }
                                if (!symbol.StartsWith("TC.S.SZSE"))
                                {
                                    String enableCoverQty = "";
                                    Int32 enableCoverQty_value = 0;
                                    if (json_vm["ENABLE_COVER_QTY"] != null)
                                    {
                                        enableCoverQty = json_vm["ENABLE_COVER_QTY"].ToString();
                                    }
                                    Int32.TryParse(enableCoverQty, out enableCoverQty_value);
                                    if (enableCoverQty == "" || enableCoverQty == Int64.MinValue.ToString())
                                    {
                                        enableCoverQty = "-";
                                    }
                                    String enableStk = "";
                                    Int32 enableStk_value = 0;
                                    if (json_vm["ENABLE_STK"] != null)
                                    {
                                        enableStk = json_vm["ENABLE_STK"].ToString();
                                    }
                                    Int32.TryParse(enableStk, out enableStk_value);
                                    if (enableStk == "" || enableStk == Int64.MinValue.ToString())
                                    {
                                        enableStk = "-";
                                    }
                                    CoverQtyDataViewModel coverQtyData = new CoverQtyDataViewModel(acct_mask, account_map[acct_mask].DisplayName, symbol, enableCoverQty_value, enableStk_value, enableCoverQty, enableStk);
                                    // Only a symbol already cached for this account is replaced,
                                    // by removing the old entry and appending the new one; a
                                    // symbol not yet cached is not added. The loop walks a copy so
                                    // the list can change during it.
                                    List<CoverQtyDataViewModel> old_List = dict_queryCoverQtyResult[acct_mask].ToList<CoverQtyDataViewModel>();
                                    foreach (CoverQtyDataViewModel vm in old_List)
                                    {
                                        if (vm.Symbol == coverQtyData.Symbol)
                                        {
                                            dict_queryCoverQtyResult[acct_mask].Remove(vm);
                                            dict_queryCoverQtyResult[acct_mask].Add(coverQtyData);
                                        }
                                    }
                                }
                            }
                            
                        }
                        // Patches only this account's grid rows instead of rebuilding everything.
                        UpdateCoverQtyData(acct_mask);
                    }
                }
            }

            // Every reply is logged, including names this handler does not process, such as
            // COVER_LOCK sent by DoCoverLock.
            WriteLog("OnGeneralQueryReturn:strQueryName=" + strQueryName, false);
        }

        /// <summary>
        /// Loads the service's trading accounts into account_map, adding keys not seen before and
        /// leaving existing entries untouched, then requeries cover quantities for all known
        /// accounts.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                IList<TradingAccount> tradingAccount = LockReportModule.OrderService.GetTradingAccount();

                foreach (TradingAccount acct in tradingAccount)
                {
                    if (!account_map.ContainsKey(acct.BrokerId + "-" + acct.AccountId))
                    {
                        account_map.Add(acct.BrokerId + "-" + acct.AccountId, acct);
                    }
                }
                QueryCoverQty();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("OnAccountUpdate:{0}", ex), true);
            }
        }

        /// <summary>
        /// Queues a clear of the grid and both combo lists on the UI thread, then sends one
        /// COVER_QTY query per known account that is not in the KR group and has AccountType "O".
        /// An empty symbol sends "SYMBOL=" with no value; replies come back through
        /// OnGeneralQueryReturn.
        /// </summary>
        public void QueryCoverQty(String symbol = "")
        {
            WriteLog("[QueryCoverQty] start", false);
            try
            {
                parent.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    listCoverQtyDatagrid.Clear();
                    ListAccount.Clear();
                    ListProduct.Clear();
                }));

                foreach (TradingAccount acct in account_map.Values)
                {
                    if (acct.AccountGroupType != Puzzle.Predefine.Domains.Services.Order.AccountGroupType.KR && acct.AccountType == "O")
                    {
                        string param = "SYMBOL=" + symbol;
                        String queryName = "COVER_QTY";
                        int lIndex = 1;
                        // The last argument is the "BrokerId-AccountId" key, the same form the
                        // reply handler looks up in account_map.
                        LockReportModule.OrderService.GeneralQuery(lIndex, queryName, param, 1, acct.BrokerId + "-" + acct.AccountId);
                        WriteLog("QueryCoverQty: GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + acct.BrokerId + "-" + acct.AccountId, false);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("QueryCoverQty:{0}", ex), true);
            }
        }

        /// <summary>
        /// Rebuilds the grid and account list from scratch on the UI thread out of the whole cache,
        /// under the dictionary lock. Accounts with an empty key or no rows are skipped; each
        /// remaining account found in account_map gets one combo item tagged with its key. Rows are
        /// copied into new view models, so grid rows do not share objects with the cache.
        /// </summary>
        public void SetCoverQtyData()
        {
            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    listCoverQtyDatagrid.Clear();
                    ListAccount.Clear();
                    ListProduct.Clear();
                    lock (dict_queryCoverQtyResult)
                    foreach (String acct_mask in dict_queryCoverQtyResult.Keys)
                    {
                        if (acct_mask == "") continue;
                        List<CoverQtyDataViewModel> List_json_obj = dict_queryCoverQtyResult[acct_mask];
                        if (List_json_obj.Count == 0) continue;
                        if (account_map.ContainsKey(acct_mask))
                        {
                            TradingAccount trading_account = account_map[acct_mask];
                            Boolean is_exist_item = false;
                            foreach (ComboBoxItem item in ListAccount)
                            {
                                if (item.Tag.ToString() == acct_mask)
                                {
                                    is_exist_item = true;
                                }
                            }
                            if (!is_exist_item)
                            {
                                ComboBoxItem cbbitem = new ComboBoxItem();
                                cbbitem.Content = trading_account.DisplayName;
                                cbbitem.Tag = acct_mask;
                                ListAccount.Add(cbbitem);
                            }
                        }

                        foreach (CoverQtyDataViewModel data in List_json_obj)
                        {
                            CoverQtyDataViewModel coverQtyData = new CoverQtyDataViewModel(acct_mask, account_map[acct_mask].DisplayName, data.Symbol, data.EnableCoverQty, data.EnableStk, data.EnableCoverQtyString, data.EnableStkString);
                            listCoverQtyDatagrid.Add(coverQtyData);
                        }
                    }
                    // Selects the first account when accounts exist and none is chosen yet, which
                    // also sets SelectTradingAccount.
                    if (ListAccount.Count > 0 && SelectAccountIndex == -1)
                    {
                        SelectAccountIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("SetCoverQtyData:{0}", ex), true);
                }
            }));
        }

        public void UpdateLockReport()
        {
        }

        /// <summary>
        /// Merges one account's cached rows into the existing grid on the UI thread without
        /// clearing it. A row matching on BrokerAccount and Symbol is updated in place; otherwise a
        /// new row is appended. Adds the account's combo item if missing.
        /// </summary>
        public void UpdateCoverQtyData(string account)
        {
            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    lock (dict_queryCoverQtyResult)
                    foreach (String acct_mask in dict_queryCoverQtyResult.Keys)
                    {
                        if(acct_mask != account)
                            continue;

                        List<CoverQtyDataViewModel> List_json_obj = dict_queryCoverQtyResult[acct_mask];
                        if (List_json_obj.Count == 0) continue;
                        if (account_map.ContainsKey(acct_mask))
                        {
                            TradingAccount trading_account = account_map[acct_mask];
                            Boolean is_exist_item = false;
                            foreach (ComboBoxItem item in ListAccount)
                            {
                                if (item.Tag.ToString() == acct_mask)
                                {
                                    is_exist_item = true;
                                }
                            }
                            if (!is_exist_item)
                            {
                                ComboBoxItem cbbitem = new ComboBoxItem();
                                cbbitem.Content = trading_account.DisplayName;
                                cbbitem.Tag = acct_mask;
                                ListAccount.Add(cbbitem);
                            }
                        }
                        // Runs before rows are merged, so a first account is selected as soon as
                        // it appears.
                        if (ListAccount.Count > 0 && SelectAccountIndex == -1)
                        {
                            SelectAccountIndex = 0;
                        }
                        foreach (CoverQtyDataViewModel data in List_json_obj)
                        {
                            CoverQtyDataViewModel coverQtyData = new CoverQtyDataViewModel(acct_mask, account_map[acct_mask].DisplayName, data.Symbol, data.EnableCoverQty, data.EnableStk, data.EnableCoverQtyString, data.EnableStkString);
                            Boolean is_exist_item = false;
                            foreach (CoverQtyDataViewModel item in listCoverQtyDatagrid)
                            {
                                if (item.BrokerAccount == coverQtyData.BrokerAccount && item.Symbol == coverQtyData.Symbol)
                                {
                                    is_exist_item = true;
                                    item.EnableCoverQty = coverQtyData.EnableCoverQty;
                                    item.EnableCoverQtyString = coverQtyData.EnableCoverQtyString;
                                    item.EnableStk = coverQtyData.EnableStk;
                                    item.EnableStkString = coverQtyData.EnableStkString;
                                    break;
                                }
                            }

                            if (!is_exist_item)
                            {
                                listCoverQtyDatagrid.Add(coverQtyData);
                            }

                            //update current select item value
                            if (SelectAccountIndex != -1 && SelectProductIndex != -1)
                            {
                                // Both indices must be valid positions in their lists; when the
                                // selected account and product match this row, the text boxes get
                                // its display strings, "-" for missing values.
                                ComboBoxItem selectAccount = ListAccount[SelectAccountIndex];
                                ComboBoxItem selectProduct = ListProduct[SelectProductIndex];
                                if (selectAccount.Tag.ToString() == acct_mask && selectProduct.Tag.ToString() == coverQtyData.Symbol)
                                {
                                    parent.text_enableStk.Text = coverQtyData.EnableStkString;
                                    parent.text_enableCoverQty.Text = coverQtyData.EnableCoverQtyString;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("UpdateCoverQtyData:{0}", ex), true);
                }
            }));
        }

        /// <summary>
        /// Sends a COVER_LOCK general query for one account key. An empty account key or symbol, or
        /// a quantity of zero or less, returns without sending. Example: symbol "S", qty 10 and
        /// ActionType "A" give param "SYMBOL=S&amp;VOLUME=10&amp;ACTIONTYPE=A".
        /// </summary>
        public void DoCoverLock(String ActionType, String broker_acc, String symbol, int qty)
        {
            try
            {
                if (broker_acc == "" || symbol == "" || qty <= 0)
                {
                    return;
                }
                string param = "SYMBOL=" + symbol + "&VOLUME=" + qty.ToString() + "&ACTIONTYPE=" + ActionType;
                String queryName = "COVER_LOCK";
                int lIndex = 1;
                LockReportModule.OrderService.GeneralQuery(lIndex, queryName, param, 1, broker_acc);
                WriteLog("[DoCoverLock] GeneralQuery queryName=" + queryName + " param=" + param + " accMask=" + broker_acc, false);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("DoCoverLock:{0}", ex), true);
            }
        }

        /// <summary>
        /// Flags a full requery, then asks for lock report data again, so the first record of the
        /// next batch clears the whole grid.
        /// </summary>
        public void ReQueryLock()
        {
            bRequeryLockReport = true;
            LockReportModule.OrderService.QueryLockReportData("", "", "100", false);
        }

        /// <summary>
        /// Prefixes the class tag so module log lines show their source.
        /// </summary>
        private void WriteLog(String strMsg, Boolean bIsException = false)
        {
            LockReportModule.WriteLog("[LockReportViewModel]" + strMsg, bIsException);
        }
    }
}
