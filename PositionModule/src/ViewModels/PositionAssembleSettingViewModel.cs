/*
 * Backs a position-assemble settings view: each public property reads and writes a field of one
 * PositionAssembleSettingData instance and raises a change notification only when the value
 * differs. Account choices come from the order service. SetServiceEvents subscribes to its
 * account-update event and triggers a first load. Every update starts a background thread that,
 * under a private lock, filters the tradable accounts, fills the parent view's account list and
 * lookup dictionaries, then rebuilds the bound account combo box on the UI thread.
 * UnSetServiceEvents detaches the handler, and all failures are logged rather than thrown.
 */
using PositionModule.DataStruct;
using PositionModule.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Puzzle.Predefine.Domains.Services.Order;

namespace PositionModule.ViewModels
{
	public class PositionAssembleSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// View whose account list and dictionaries OnAccountUpdate fills. It must be assigned
        /// before SetServiceEvents runs. If it is null, the background load throws inside its try
        /// block and only a log entry results.
        /// </summary>
        public Views.PositionAssembleSettingView parent = null;

        /// <summary>
        /// Every property below follows the same pattern: the value lives in m_objModel, and the
        /// setter returns early when the new value equals the stored one under ==. This keeps
        /// redundant PropertyChanged events away from the bindings.
        /// </summary>
        public ObservableCollection<ComboBoxDataViewModel> listAccountComboBox { get { return m_objModel.listAccountComboBox; } set { if (m_objModel.listAccountComboBox == value) { return; } m_objModel.listAccountComboBox = value; OnPropertyChanged("listAccountComboBox"); } }
        public ComboBoxDataViewModel AccountComboBoxItem { get { return m_objModel.AccountComboBoxItem; } set { if (m_objModel.AccountComboBoxItem == value) { return; } m_objModel.AccountComboBoxItem = value; OnPropertyChanged("AccountComboBoxItem"); } }
        public int AccountComboBoxIndex { get { return m_objModel.AccountComboBoxIndex; } set { if (m_objModel.AccountComboBoxIndex == value) { return; } m_objModel.AccountComboBoxIndex = value; OnPropertyChanged("AccountComboBoxIndex"); } }

        public ObservableCollection<ComboBoxDataViewModel> listProductComboBox { get { return m_objModel.listProductComboBox; } set { if (m_objModel.listProductComboBox == value) { return; } m_objModel.listProductComboBox = value; OnPropertyChanged("listProductComboBox"); } }
        public ComboBoxDataViewModel ProductComboBoxItem { get { return m_objModel.ProductComboBoxItem; } set { if (m_objModel.ProductComboBoxItem == value) { return; } m_objModel.ProductComboBoxItem = value; OnPropertyChanged("ProductComboBoxItem"); } }
        public int ProductComboBoxIndex { get { return m_objModel.ProductComboBoxIndex; } set { if (m_objModel.ProductComboBoxIndex == value) { return; } m_objModel.ProductComboBoxIndex = value; OnPropertyChanged("ProductComboBoxIndex"); } }

        public ObservableCollection<ComboBoxDataViewModel> listStrategyComboBox { get { return m_objModel.listStrategyComboBox; } set { if (m_objModel.listStrategyComboBox == value) { return; } m_objModel.listStrategyComboBox = value; OnPropertyChanged("listStrategyComboBox"); } }
        public ComboBoxDataViewModel StrategyComboBoxItem { get { return m_objModel.StrategyComboBoxItem; } set { if (m_objModel.StrategyComboBoxItem == value) { return; } m_objModel.StrategyComboBoxItem = value; OnPropertyChanged("StrategyComboBoxItem"); } }
        public int StrategyComboBoxIndex { get { return m_objModel.StrategyComboBoxIndex; } set { if (m_objModel.StrategyComboBoxIndex == value) { return; } m_objModel.StrategyComboBoxIndex = value; OnPropertyChanged("StrategyComboBoxIndex"); } }

        public ObservableCollection<ComboBoxDataViewModel> listSymbolAComboBox { get { return m_objModel.listSymbolAComboBox; } set { if (m_objModel.listSymbolAComboBox == value) { return; } m_objModel.listSymbolAComboBox = value; OnPropertyChanged("listSymbolAComboBox"); } }
        public ComboBoxDataViewModel SymbolAComboBoxItem { get { return m_objModel.SymbolAComboBoxItem; } set { if (m_objModel.SymbolAComboBoxItem == value) { return; } m_objModel.SymbolAComboBoxItem = value; OnPropertyChanged("SymbolAComboBoxItem"); } }
        public int SymbolAComboBoxIndex { get { return m_objModel.SymbolAComboBoxIndex; } set { if (m_objModel.SymbolAComboBoxIndex == value) { return; } m_objModel.SymbolAComboBoxIndex = value; OnPropertyChanged("SymbolAComboBoxIndex"); } }

        public ObservableCollection<ComboBoxDataViewModel> listSymbolBComboBox { get { return m_objModel.listSymbolBComboBox; } set { if (m_objModel.listSymbolBComboBox == value) { return; } m_objModel.listSymbolBComboBox = value; OnPropertyChanged("listSymbolBComboBox"); } }
        public ComboBoxDataViewModel SymbolBComboBoxItem { get { return m_objModel.SymbolBComboBoxItem; } set { if (m_objModel.SymbolBComboBoxItem == value) { return; } m_objModel.SymbolBComboBoxItem = value; OnPropertyChanged("SymbolBComboBoxItem"); } }
        public int SymbolBComboBoxIndex { get { return m_objModel.SymbolBComboBoxIndex; } set { if (m_objModel.SymbolBComboBoxIndex == value) { return; } m_objModel.SymbolBComboBoxIndex = value; OnPropertyChanged("SymbolBComboBoxIndex"); } }

        public Visibility ProductTextVisibility { get { return m_objModel.ProductTextVisibility; } set { if (m_objModel.ProductTextVisibility == value) { return; } m_objModel.ProductTextVisibility = value; OnPropertyChanged("ProductTextVisibility"); } }

        public string SymbolInfoAText { get { return m_objModel.SymbolInfoAText; } set { if (m_objModel.SymbolInfoAText == value) { return; } m_objModel.SymbolInfoAText = value; OnPropertyChanged("SymbolInfoAText"); } }
        public string PointValueAText { get { return m_objModel.PointValueAText; } set { if (m_objModel.PointValueAText == value) { return; } m_objModel.PointValueAText = value; OnPropertyChanged("PointValueAText"); } }
        public string LongShortAText { get { return m_objModel.LongShortAText; } set { if (m_objModel.LongShortAText == value) { return; } m_objModel.LongShortAText = value; OnPropertyChanged("LongShortAText"); } }

        public string CallPutAText { get { return m_objModel.CallPutAText; } set { if (m_objModel.CallPutAText == value) { return; } m_objModel.CallPutAText = value; OnPropertyChanged("CallPutAText"); } }
        public string StrikePriceAText { get { return m_objModel.StrikePriceAText; } set { if (m_objModel.StrikePriceAText == value) { return; } m_objModel.StrikePriceAText = value; OnPropertyChanged("StrikePriceAText"); } }

        public string SymbolInfoBText { get { return m_objModel.SymbolInfoBText; } set { if (m_objModel.SymbolInfoBText == value) { return; } m_objModel.SymbolInfoBText = value; OnPropertyChanged("SymbolInfoBText"); } }
        public string PointValueBText { get { return m_objModel.PointValueBText; } set { if (m_objModel.PointValueBText == value) { return; } m_objModel.PointValueBText = value; OnPropertyChanged("PointValueBText"); } }
        public string LongShortBText { get { return m_objModel.LongShortBText; } set { if (m_objModel.LongShortBText == value) { return; } m_objModel.LongShortBText = value; OnPropertyChanged("LongShortBText"); } }

        public string CallPutBText { get { return m_objModel.CallPutBText; } set { if (m_objModel.CallPutBText == value) { return; } m_objModel.CallPutBText = value; OnPropertyChanged("CallPutBText"); } }
        public string StrikePriceBText { get { return m_objModel.StrikePriceBText; } set { if (m_objModel.StrikePriceBText == value) { return; } m_objModel.StrikePriceBText = value; OnPropertyChanged("StrikePriceBText"); } }

        public SolidColorBrush LongShortAForeground { get { return m_objModel.LongShortAForeground; } set { if (m_objModel.LongShortAForeground == value) { return; } m_objModel.LongShortAForeground = value; OnPropertyChanged("LongShortAForeground"); } }
        public SolidColorBrush CallPutAForeground { get { return m_objModel.CallPutAForeground; } set { if (m_objModel.CallPutAForeground == value) { return; } m_objModel.CallPutAForeground = value; OnPropertyChanged("CallPutAForeground"); } }

        public SolidColorBrush LongShortBForeground { get { return m_objModel.LongShortBForeground; } set { if (m_objModel.LongShortBForeground == value) { return; } m_objModel.LongShortBForeground = value; OnPropertyChanged("LongShortBForeground"); } }
        public SolidColorBrush CallPutBForeground { get { return m_objModel.CallPutBForeground; } set { if (m_objModel.CallPutBForeground == value) { return; } m_objModel.CallPutBForeground = value; OnPropertyChanged("CallPutBForeground"); } }

        public bool IntegerUpDownEnabled { get { return m_objModel.IntegerUpDownEnabled; } set { if (m_objModel.IntegerUpDownEnabled == value) { return; } m_objModel.IntegerUpDownEnabled = value; OnPropertyChanged("IntegerUpDownEnabled"); } }
        public int IntegerUpDownMaximum { get { return m_objModel.IntegerUpDownMaximum; } set { if (m_objModel.IntegerUpDownMaximum == value) { return; } m_objModel.IntegerUpDownMaximum = value; OnPropertyChanged("IntegerUpDownMaximum"); } }
        public int IntegerUpDownMinimum { get { return m_objModel.IntegerUpDownMinimum; } set { if (m_objModel.IntegerUpDownMinimum == value) { return; } m_objModel.IntegerUpDownMinimum = value; OnPropertyChanged("IntegerUpDownMinimum"); } }
        public int IntegerUpDownValue { get { return m_objModel.IntegerUpDownValue; } set { if (m_objModel.IntegerUpDownValue == value) { return; } m_objModel.IntegerUpDownValue = value; OnPropertyChanged("IntegerUpDownValue"); } }

        public bool OKButtonEnabled { get { return m_objModel.OKButtonEnabled; } set { if (m_objModel.OKButtonEnabled == value) { return; } m_objModel.OKButtonEnabled = value; OnPropertyChanged("OKButtonEnabled"); } }

        /// <summary>
        /// Single backing store for all bound state. It is created with the view model and never
        /// replaced, so the getters never see it as null.
        /// </summary>
        private PositionAssembleSettingData m_objModel = new PositionAssembleSettingData();

        // Serialises account loads so only one thread fills the parent collections at a time.
        private readonly object m_objAccountLock = new object();

        // 訂閱Service事件
        public void SetServiceEvents()
        {
            try
            {
                // Subscription and the first load request happen together under a lock on the
                // shared service object. OnAccountUpdate only starts a thread, so the real loading
                // runs after this lock is released.
                lock (PositionModule.OrderService)
                {
                    PositionModule.OrderService.OnAccountUpdate += OnAccountUpdate;
                    // Called directly so accounts that already existed before subscribing are
                    // loaded at once, without waiting for the service to raise its next update.
                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        // 解除訂閱Service事件
        public void UnSetServiceEvents()
        {
            try
            {
                lock (PositionModule.OrderService)
                {
                    // Uses the same method group as SetServiceEvents, so the handler added there
                    // is removed. Calling this without a prior subscribe does nothing to the
                    // event.
                    PositionModule.OrderService.OnAccountUpdate -= OnAccountUpdate;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region 事件實作
        /// <summary>
        /// 更新帳號事件
        /// </summary>
        private void OnAccountUpdate()
        {
            // A new thread is started on every update so the service call and filtering stay off
            // the caller's thread. Each UI change is marshalled back through the dispatcher.
            new Thread(() =>
            {
                // Overlapping updates queue here one at a time, so two threads never fill the
                // parent collections or the combo box at once.
                lock (m_objAccountLock)
                {
                try
                {
                    // Once the parent holds any account, later updates leave everything unchanged.
                    // In practice the list is loaded only on the first update that produces at
                    // least one account.
                    if (parent.m_listAccount.Count > 0)
                    {
                        return;
                    }

                    // 可交易帳號清單
                    List<TradingAccount> listTradingAccount = PositionModule.OrderService.GetTradingAccount();

                    // The parent list is known to be empty at this point. These clears mainly drop
                    // dictionary entries left from any earlier partial load.
                    parent.m_listAccount.Clear();
                    parent.m_dicShowAccount_AccountID.Clear();
                    parent.m_dicShowAccount_BrokerID.Clear();

                    // Starts as null. Concatenating onto null yields the text without a null
                    // marker, so two accounts "A" and "B" give ", A, B", with a leading comma.
                    string strListAccountID = null;

                    // The combo box collection is bound to the UI, so it is changed only through
                    // the dispatcher. Invoke is synchronous, which keeps these clears and adds in
                    // the same order as this thread issues them.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            this.listAccountComboBox.Clear();
                        }
                        catch (Exception ex)
                        {
                            TCoreAPI.Logger.Exception(this, ex);
                        }
                    });

                    // Each listed account passes two filters before it is shown. The display name
                    // is then the key that the combo box text and both dictionaries share.
                    foreach (TradingAccount objTradingAccount in listTradingAccount)
                    {
                        // 不樂透帳號
                        if (objTradingAccount.AccountGroupType == AccountGroupType.Lottery)
                        {
                            continue;
                        }

                        // Accounts whose AccountType is exactly "S" are also left out.
                        if (objTradingAccount.AccountType == "S")
                        {
                            continue;
                        }

                        string strAccountShow = objTradingAccount.DisplayName;

                        parent.m_listAccount.Add(strAccountShow);

                        strListAccountID += ", " + strAccountShow;

                        // Indexer assignment overwrites existing keys. If two accounts share a
                        // display name, the dictionaries keep the IDs of the last one.
                        parent.m_dicShowAccount_AccountID[strAccountShow] = objTradingAccount.AccountId;
                        parent.m_dicShowAccount_BrokerID[strAccountShow] = objTradingAccount.BrokerId;
                    }

                    // Logged even when nothing passed the filters. In that case strListAccountID
                    // is still null and the message carries no account names.
                    WriteLog("Account Update：" + (strListAccountID), false);

                    // When no account passed the filters, the combo box stays empty from the
                    // earlier clear and its index is not touched. The next update then tries to
                    // load again.
                    if (parent.m_listAccount.Count > 0)
                    {
                        // 畫面一開始會被綁定到index 0的項目
                        // 把帳號放到對應的ComboBox
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Cleared a second time right before refilling, so only the items
                                // added below remain in the combo box.
                                this.listAccountComboBox.Clear();
                            }
                            catch (Exception ex)
                            {
                                TCoreAPI.Logger.Exception(this, ex);
                            }
                        });

                        foreach (string itemShow in parent.m_listAccount)
                        {
                            // A separate item object is created in each iteration, so each
                            // dispatcher call adds its own entry. If one add fails, it is logged
                            // and the loop continues with the rest.
                            ComboBoxDataViewModel ChildList = new ComboBoxDataViewModel
                            {
                                ComboBoxName = itemShow,
                            };

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    this.listAccountComboBox.Add(ChildList);
                                }
                                catch (Exception ex)
                                {
                                    TCoreAPI.Logger.Exception(this, ex);
                                }
                            });
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Selects the first account, as the view expects at start. It
                                // falls back to -1 (no selection) if every add failed and the
                                // collection is empty.
                                this.AccountComboBoxIndex = listAccountComboBox.Count > 0 ? 0 : -1;
                            }
                            catch (Exception ex)
                            {
                                TCoreAPI.Logger.Exception(this, ex);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the dispatcher calls, such as a null parent or a
                    // failing service call. The thread then ends and releases the lock.
                    WriteLog(string.Format("{0}", ex), true);
                }
                }
            }).Start();
        }
        #endregion

        /// <summary>
        /// The caller name is filled in by the compiler. Calls made from inside OnAccountUpdate's
        /// lambdas report the enclosing member, so entries read like
        /// "[PositionAssembleSettingViewModel][OnAccountUpdate]Account Update：, A, B".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName]
        string strCaller = null)
        {
            PositionModule.WriteLog("[PositionAssembleSettingViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
