/*
 * Backs the option strategy view with bindable state: four grid collections, the account and
 * product combo boxes, start and stop times, order-pricing parameters, and check-box flags with
 * their label colors. Most properties keep their values in one OpenLotteryData model object and
 * raise a change notification only when the value really changes. The order parameters are also
 * copied as strings into the parent view's m_dicData under fixed keys. SetServiceEvents builds the
 * grid views, hooks the order service's account updates and the quote service's topic messages,
 * and loads the accounts once; UnSetServiceEvents removes those hooks. An account update rebuilds
 * the account list and restores a selection, while a strategy-order topic message is parsed as
 * JSON and handed to the parent view's ReportUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows;

namespace OptionLottery.ViewModels
{
    /// <summary>
    /// Relies on its parent view for the account lists, the shared parameter dictionary, the
    /// running flag and the log tag, so parent must be assigned before setup, the parameter setters
    /// or any logging run.
    /// </summary>
    public class OpenLotteryViewModel : ViewModelBase
    {
        /// <summary>
        /// The owning view. OnAccountUpdate reads m_bIsStart, m_listAccount, both account
        /// dictionaries and m_strSelectAccount from it. The parameter setters write to its
        /// m_dicData, TradeAPI_OnSetTopic calls its ReportUpdate, and WriteLog reads its
        /// m_strHashCode.
        /// </summary>
        public Views.OpenLotteryView parent;
        /// <summary>
        /// An account display name to reselect after the next account refresh. OnAccountUpdate uses
        /// it once and then sets it to null. It is skipped, and left in place, whenever
        /// parent.m_strSelectAccount is non-empty.
        /// </summary>
        public string m_strSaveAccount;

        #region UI上的DataGrid
        /// <summary>
        /// Each grid collection setter compares by reference, so assigning the same instance raises
        /// nothing. Changes to the items themselves are reported by the ObservableCollection, not
        /// by this property.
        /// </summary>
        public ObservableCollection<StrategyDataViewModel> listStrategyDataGrid
        {
            get { return _listStrategyDataGrid; }
            set
            {
                if (_listStrategyDataGrid == value) return;
                _listStrategyDataGrid = value;
                OnPropertyChanged("listStrategyDataGrid");
            }
        }

        public ObservableCollection<ReportDataViewModel> listPositionDataGrid
        {
            get { return _listPositionDataGrid; }
            set
            {
                if (_listPositionDataGrid == value) return;
                _listPositionDataGrid = value;
                OnPropertyChanged("listPositionDataGrid");
            }
        }

        public ObservableCollection<OrderDataViewModel> listOrderRecordDataGrid
        {
            get { return _listOrderRecordDataGrid; }
            set
            {
                if (_listOrderRecordDataGrid == value) return;
                _listOrderRecordDataGrid = value;
                OnPropertyChanged("listOrderRecordDataGrid");
            }
        }

        public ObservableCollection<ScannerDataViewModel> listScannerRecordDataGrid
        {
            get { return _listScannerRecordDataGrid; }
            set
            {
                if (_listScannerRecordDataGrid == value) return;
                _listScannerRecordDataGrid = value;
                OnPropertyChanged("listScannerRecordDataGrid");
            }
        }

        /// <summary>
        /// Unlike the properties further down, this text has its own field rather than living in
        /// the model.
        /// </summary>
        public string CalPSText
        {
            get { return _CalPSText; }
            set
            {
                if (_CalPSText == value) return;
                _CalPSText = value;
                OnPropertyChanged("CalPSText");
            }
        }

        /// <summary>
        /// The collections start empty rather than null, so the grids and the views made in
        /// SetServiceEvents always have an instance to wrap. If a collection is replaced later,
        /// m_PositionDataGridView and the other views keep wrapping the instance that was present
        /// when SetServiceEvents ran.
        /// </summary>
        private ObservableCollection<StrategyDataViewModel> _listStrategyDataGrid = new ObservableCollection<StrategyDataViewModel>();
        private ObservableCollection<ReportDataViewModel> _listPositionDataGrid = new ObservableCollection<ReportDataViewModel>();
        private ObservableCollection<OrderDataViewModel> _listOrderRecordDataGrid = new ObservableCollection<OrderDataViewModel>();
        private ObservableCollection<ScannerDataViewModel> _listScannerRecordDataGrid = new ObservableCollection<ScannerDataViewModel>();

        /// <summary>
        /// Default explanatory text for the price-calculation area. The embedded \n breaks it onto
        /// two lines in the bound text element.
        /// </summary>
        private string _CalPSText = "即時試算價格使用【雲端運算之相關選擇權數\n據】來估算【理論價格】作為委託價格使用。";
        #endregion

        /// <summary>
        /// The one backing store for almost every bindable property below. The getters read
        /// straight from it, and the setters write to it before raising notifications, so it holds
        /// the current screen state.
        /// </summary>
        private Models.OpenLotteryData m_objModel = new Models.OpenLotteryData();

        /// <summary>
        /// Leaves parent unset. The owning view must assign parent before calling SetServiceEvents
        /// or setting any parameter property, because those paths dereference it.
        /// </summary>
        public OpenLotteryViewModel()
        {
        }

        /// <summary>
        /// 初始化DataGrid的過濾規則
        /// </summary>
        public ListCollectionView m_PositionDataGridView { set; get; }
        /// <summary>
        /// These stay null until SetServiceEvents runs. Each one wraps the default view of its
        /// matching collection, so a filter or sort applied through it changes that shared default
        /// view.
        /// </summary>
        public ListCollectionView m_OrderDataGridView { set; get; }
        public ListCollectionView m_ScannerDataGridView { set; get; }

        /// <summary>
        /// 設定所有事件
        /// </summary>
        public void SetServiceEvents()
        {
            // Any exception from dispatching or subscribing is logged and swallowed, so the caller
            // gets no signal, and the hooks added before the failing step stay in place.
            try
            {
                // Dispatcher.Invoke blocks until the delegate has run on the UI thread, so the
                // three views exist before the subscriptions below. Background priority lets
                // pending rendering and input run first. GetDefaultView returns the view WPF
                // shares for a collection; for an ObservableCollection this is a
                // ListCollectionView, which the casts depend on.
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(delegate
                    {
                        m_PositionDataGridView = (ListCollectionView)CollectionViewSource.GetDefaultView(listPositionDataGrid);
                        m_OrderDataGridView = (ListCollectionView)CollectionViewSource.GetDefaultView(listOrderRecordDataGrid);
                        m_ScannerDataGridView = (ListCollectionView)CollectionViewSource.GetDefaultView(listScannerRecordDataGrid);
                    }));
                // Subscribing happens under a lock on the order service object, the same object
                // UnSetServiceEvents locks, so setup and teardown don't interleave. Because +=
                // adds one more handler on each call, pair each SetServiceEvents with one
                // UnSetServiceEvents. Calling it twice would make every account update and topic
                // message run twice.
                lock (OptionLotteryModule.m_objIOrderService)
                {
                    OptionLotteryModule.m_objIOrderService.OnAccountUpdate += OnAccountUpdate;

                    // Called once directly so the account combo box is filled right away, instead
                    // of waiting for the service to raise its first update.
                    OnAccountUpdate();

                    OptionLotteryModule.m_objQuoteService.OnSetTopic += TradeAPI_OnSetTopic;
                    // This topic string must match the one TradeAPI_OnSetTopic filters on and the
                    // one UnSetServiceEvents unsubscribes. Otherwise messages are ignored or the
                    // subscription is left open.
                    OptionLotteryModule.m_objQuoteService.TopicSub("MSG.NewStrategyOrder");
                }
            }
            catch (Exception ex)
            {
                // The interpolation calls the exception's ToString, so the log gets the type, the
                // message and the stack trace. The true flag marks the entry as an exception.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 帳號資訊更新
        /// </summary>
        public void OnAccountUpdate()
        {
            // Every change to bound combo-box state goes through Dispatcher.Invoke, so this method
            // can be called from a non-UI thread. Exceptions are logged and swallowed.
            try
            {
                // While the parent reports m_bIsStart, the whole refresh is skipped and the
                // account list and selection stay as they were. An update that arrives in that
                // state is dropped, not queued.
                if (!parent.m_bIsStart)
                {
                    // Locking parent.m_listAccount stops other code that locks the same list from
                    // seeing it half rebuilt between the Clear below and the last Add.
                    lock (parent.m_listAccount)
                    {
                        //全部帳號
                        List<Puzzle.Predefine.Domains.Services.Order.TradingAccount> tmpList = OptionLotteryModule.m_objIOrderService.GetTradingAccount();

                        // The list and both dictionaries are emptied first, so accounts the
                        // service no longer returns disappear instead of lingering from the
                        // previous refresh.
                        parent.m_listAccount.Clear();
                        parent.m_dicShowAccount_AccountID.Clear();
                        parent.m_dicShowAccount_BrokerID.Clear();
                        // Starts as null, and concatenating null with a string gives that string.
                        // Two accounts named A and B produce ", A, B" for the log line below. With
                        // no accounts it stays null, and the log line ends right after its label.
                        string strAccountText = null;
                        #region UI clear 
                        // Synchronous, so the combo box is empty before any item is added back in
                        // the loop.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            listAccountComboBox.Clear();
                        });
                        #endregion
                        // One pass per account, in the order the service returns them. The display
                        // name is the key in both dictionaries and the combo-box text. If two
                        // accounts share a display name, the list and the combo box get two
                        // entries, but the dictionaries keep only the later account's AccountId
                        // and BrokerId, because the indexer overwrites.
                        foreach (var item in tmpList)
                        {
                            string strName = item.DisplayName;
                            parent.m_listAccount.Add(strName);
                            strAccountText += ", " + strName;
                            parent.m_dicShowAccount_AccountID[strName] = item.AccountId;
                            parent.m_dicShowAccount_BrokerID[strName] = item.BrokerId;
                            // A new item object for each account. The restore code below matches
                            // items by their ComboBoxItem text and then selects that exact object.
                            ComboBoxDataViewModel ChildList = new ComboBoxDataViewModel() { ComboBoxItem = strName };
                            #region UI Add Item
                            // Each Add is dispatched on its own and waits for completion, so the
                            // items appear in the service's order.
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                listAccountComboBox.Add(ChildList);
                            });
                            #endregion
                        }

                        // Logged inside the lock after the loop, listing every display name in
                        // service order.
                        WriteLog("Account Update：" + strAccountText);
                        
                        #region UI UnSelect
                        // Clears the selection before any restore attempt. If no saved name
                        // matches, the combo box ends with nothing selected.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            AccountComboBoxIndex = -1;
                        });
                        #endregion
                        // A name chosen in the parent takes priority. When it is set, the search
                        // runs against it and the method returns without looking at
                        // m_strSaveAccount, which stays unchanged for a later refresh.
                        if (!string.IsNullOrEmpty(parent.m_strSelectAccount))
                        {
                            // Each item before the match resets the index to -1 again; on the
                            // match, the item itself is selected and the loop stops. Example: with
                            // items A, B and C and a selected name of C, the index is reset twice
                            // and then C is selected. With no match, the selection stays empty.
                            foreach (ComboBoxDataViewModel accountItem in listAccountComboBox)
                            {
                                // Equals on strings is an exact, case-sensitive ordinal
                                // comparison, so acct1 does not match ACCT1.
                                if (accountItem.ComboBoxItem.Equals(parent.m_strSelectAccount))
                                {
                                    #region UI Select
                                    Application.Current.Dispatcher.Invoke(delegate
                                    {
                                        AccountComboBoxItem = accountItem;
                                    });
                                    #endregion
                                    break;
                                }
                                #region UI UnSelect
                                Application.Current.Dispatcher.Invoke(delegate
                                {
                                    AccountComboBoxIndex = -1;
                                });
                                #endregion
                            }
                            return;
                        }

                        // Used only when the parent has no selection. It restores a remembered
                        // account once: the same search runs, then the name is cleared.
                        if (!string.IsNullOrEmpty(m_strSaveAccount))
                        {
                            foreach (ComboBoxDataViewModel accountItem in listAccountComboBox)
                            {
                                if (accountItem.ComboBoxItem.Equals(m_strSaveAccount))
                                {
                                    #region UI Select
                                    Application.Current.Dispatcher.Invoke(delegate
                                    {
                                        AccountComboBoxItem = accountItem;
                                    });
                                    #endregion
                                    break;
                                }
                                #region UI UnSelect
                                Application.Current.Dispatcher.Invoke(delegate
                                {
                                    AccountComboBoxIndex = -1;
                                });
                                #endregion
                            }
                            // Cleared even when no item matched, so a name that is missing from
                            // this refresh is not tried again next time.
                            m_strSaveAccount = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Receives every topic message the quote service raises, but acts only on
        /// MSG.NewStrategyOrder. That message's strParam carries JSON, which Json.NET parses and
        /// passes to parent.ReportUpdate. Malformed JSON, or any failure inside ReportUpdate, ends
        /// in the catch below and is only logged.
        /// </summary>
        public void TradeAPI_OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                if (strTopic.Equals("MSG.NewStrategyOrder"))
                {
                    // The raw parameter is logged before parsing, so a message that later fails
                    // still shows up in the log with its content.
                    WriteLog("TradeAPI_OnSetTopic : " + strTopic + ", Param : " + strParam);
                    // The dynamic cast makes the call to ReportUpdate bind at run time against the
                    // parsed object's actual type rather than against object.
                    parent.ReportUpdate((dynamic)Newtonsoft.Json.JsonConvert.DeserializeObject(strParam));
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 解開所有事件
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                // Removes the same two handlers SetServiceEvents added and unsubscribes the same
                // topic, under the same lock on the order service object.
                lock (OptionLotteryModule.m_objIOrderService)
                {
                    OptionLotteryModule.m_objIOrderService.OnAccountUpdate -= OnAccountUpdate;

                    OptionLotteryModule.m_objQuoteService.OnSetTopic -= TradeAPI_OnSetTopic;
                    OptionLotteryModule.m_objQuoteService.TopicUnsub("MSG.NewStrategyOrder");
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged and swallowed like those in setup, so a partial
                // teardown is not reported to the caller.
                WriteLog($"{ex}", true);
            }
        }

        #region 屬性
        /// <summary>
        /// A plain pass-through to the model. Like nearly every property below, it returns before
        /// notifying when the new value equals the stored one.
        /// </summary>
        public string StrategyTypeText
        {
            set
            {
                if (m_objModel.StrategyTypeText == value) return;
                m_objModel.StrategyTypeText = value;
                OnPropertyChanged("StrategyTypeText");
            }
            get
            {
                return m_objModel.StrategyTypeText;
            }
        }

        /// <summary>
        /// Also raises DigitalTime, because DigitalTime has no storage of its own and is computed
        /// from this value. Without the second notification, a bound digital display would go
        /// stale.
        /// </summary>
        public TimePicker.AnalogueTime SelectClockTime
        {
            set
            {
                if (m_objModel.SelectClockTime == value) return;
                m_objModel.SelectClockTime = value;
                OnPropertyChanged("SelectClockTime");
                OnPropertyChanged("DigitalTime");
            }
            get
            {
                return m_objModel.SelectClockTime;
            }
        }

        /// <summary>
        /// A converted view of SelectClockTime. Reading converts with ToDigitalTime; writing
        /// converts back with ToAnalogueTime and goes through SelectClockTime's setter, so the
        /// change check and both notifications happen there.
        /// </summary>
        public TimePicker.DigitalTime DigitalTime
        {
            get
            {
                return SelectClockTime.ToDigitalTime();
            }

            set
            {
                SelectClockTime = value.ToAnalogueTime();
            }
        }

        /// <summary>
        /// Setting a start time may replace the value with a default, and it always resets StopTime
        /// to one minute after the stored start. If the assigned value equals the current one,
        /// nothing happens, not even the StopTime reset.
        /// </summary>
        public DateTime StartTime
        {
            set
            {
                if (m_objModel.StartTime == value) return;
                m_objModel.StartTime = value;
                // The time of day is reduced to an HHmm integer for the range checks, and the date
                // part is ignored. Example: 13:45 becomes 1345.
                string strStartTime = value.ToString("HHmm");
                int nStartTime = 0;
                int.TryParse(strStartTime, out nStartTime);
                // Start times from 455 through 844 and from 1340 through 1499 are replaced; 845,
                // 1339 and 1500 themselves pass. Example: 06:30 gives 630, which falls in the
                // first range and is replaced. The single & evaluates both sides but gives the
                // same result as &&.
                if ((nStartTime < 845 & nStartTime > 454) || (nStartTime > 1339 & nStartTime < 1500))
                {
                    string strNowTime = DateTime.Now.ToString("HHmm");
                    int nNowTime = 0;
                    int.TryParse(strNowTime, out nNowTime);
                    DateTime dtTmp = new DateTime();
                    // The replacement depends on the current clock: 15:00 when the clock reads
                    // 1505 or later, otherwise 08:45. Example: assigning 14:10 while the clock
                    // reads 10:00 stores 08:45; the same assignment at 16:00 stores 15:00.
                    if (nNowTime >= 1505)
                    {
                        // DateTime.TryParse of a bare time fills in today's date, so the stored
                        // start is today at that time, whatever date the assigned value carried.
                        DateTime.TryParse("15:00", out dtTmp);
                    }
                    else
                    {
                        DateTime.TryParse("08:45", out dtTmp);
                    }
                    // Written straight to the model rather than through this setter, so the
                    // replacement does not re-run the range check.
                    m_objModel.StartTime = dtTmp;
                }
                // Reads StartTime back, so the reset uses the replacement value when one was
                // applied. It goes through the StopTime setter, whose checks then run against that
                // start. Example: a start of 10:00 gives a stop of 10:01. StartTime's own
                // notification is raised only after StopTime has settled.
                StopTime = StartTime.AddMinutes(1);
                OnPropertyChanged("StartTime");
            }
            get
            {
                return m_objModel.StartTime;
            }
        }

        public string StartTime_Start
        {
            set
            {
                if (m_objModel.StartTime_Start == value) return;
                m_objModel.StartTime_Start = value;
                OnPropertyChanged("StartTime_Start");
            }
            get
            {
                return m_objModel.StartTime_Start;
            }
        }

        public string StartTime_End
        {
            set
            {
                if (m_objModel.StartTime_End == value) return;
                m_objModel.StartTime_End = value;
                OnPropertyChanged("StartTime_End");
            }
            get
            {
                return m_objModel.StartTime_End;
            }
        }

        /// <summary>
        /// The assigned stop is stored first and then checked against the start by HHmm time of
        /// day. If it falls outside the window allowed for that start, it is replaced by the start
        /// plus one minute. The notification carries whichever value survives.
        /// </summary>
        public DateTime StopTime
        {
            set
            {
                if (m_objModel.StopTime == value) return;
                m_objModel.StopTime = value;

                string strStartTime = StartTime.ToString("HHmm");
                int nStartTime = 0;
                int.TryParse(strStartTime, out nStartTime);

                // Read back through the getter, so this is the value just stored above.
                string strStopTime = StopTime.ToString("HHmm");
                int nStopTime = 0;
                int.TryParse(strStopTime, out nStopTime);

                // For a start from 845 through 1339, the stop must be later than the start and no
                // later than 1340. Example: with a start of 09:00, a stop of 08:30 or 13:45
                // becomes 09:01, while 13:40 is kept.
                if (nStartTime >= 845 && nStartTime <= 1339)
                {
                    if (nStopTime <= nStartTime)
                    {
                        m_objModel.StopTime = StartTime.AddMinutes(1);
                    }
                    else if (nStopTime > 1340)
                    {
                        m_objModel.StopTime = StartTime.AddMinutes(1);
                    }
                }
                else if (nStartTime >= 1500)
                {
                    // For a start of 1500 or later, a stop later than the start is kept. A stop at
                    // or before the start is kept only when its HHmm is 455 or less, so the window
                    // can run past midnight. Example: with a start of 15:00, a stop of 03:00 is
                    // kept and a stop of 10:00 becomes 15:01.
                    if (nStopTime <= nStartTime)
                    {
                        if (nStopTime > 455)
                        {
                            m_objModel.StopTime = StartTime.AddMinutes(1);
                        }
                    }
                }
                else if (nStartTime <= 454 && nStopTime <= nStartTime)
                {
                    // For a start of 454 or earlier, a stop at or before the start is replaced.
                    // Example: a start of 02:00 with a stop of 01:30 gives 02:01.
                    m_objModel.StopTime = StartTime.AddMinutes(1);
                }
                else if (nStartTime < 455)
                {
                    // Reached only for a start of 454 or earlier with a later stop. The stop is
                    // kept up to 455 and replaced beyond it. Example: with a start of 01:00, a
                    // stop of 04:00 is kept and a stop of 05:00 becomes 01:01.
                    if (nStopTime <= 2400 && nStopTime > 455)
                    {
                        m_objModel.StopTime = StartTime.AddMinutes(1);
                    }
                }
                // For a start between 455 and 844 or between 1340 and 1499, no branch matches and
                // the stop is kept as assigned. A start set through the StartTime setter is moved
                // out of those ranges first.
                OnPropertyChanged("StopTime");
            }
            get
            {
                return m_objModel.StopTime;
            }
        }

        public string StopTime_Start
        {
            set
            {
                if (m_objModel.StopTime_Start == value) return;
                m_objModel.StopTime_Start = value;
                OnPropertyChanged("StopTime_Start");
            }
            get
            {
                return m_objModel.StopTime_Start;
            }
        }

        public string StopTime_End
        {
            set
            {
                if (m_objModel.StopTime_End == value) return;
                m_objModel.StopTime_End = value;
                OnPropertyChanged("StopTime_End");
            }
            get
            {
                return m_objModel.StopTime_End;
            }
        }

        /// <summary>
        /// Each order parameter from here through CalendarDays is also copied into parent.m_dicData
        /// under its own key, which can differ from the property name; this one is Cash. The copy
        /// happens only when the value changes, so a setter that returns early leaves the
        /// dictionary entry as it was.
        /// </summary>
        public string MarginDistribute
        {
            set
            {
                if (m_objModel.MarginDistribute == value) return;
                m_objModel.MarginDistribute = value;
                parent.m_dicData["Cash"] = m_objModel.MarginDistribute;
                OnPropertyChanged("MarginDistribute");
            }
            get
            {
                return m_objModel.MarginDistribute;
            }
        }

        /// <summary>
        /// OptionRangeStart writes the OpenPriceDn entry, and OptionRangeStop below writes
        /// OpenPriceUp.
        /// </summary>
        public string OptionRangeStart
        {
            set
            {
                if (m_objModel.OptionRangeStart == value) return;
                m_objModel.OptionRangeStart = value;
                parent.m_dicData["OpenPriceDn"] = m_objModel.OptionRangeStart;
                OnPropertyChanged("OptionRangeStart");
            }
            get
            {
                return m_objModel.OptionRangeStart;
            }
        }

        public string OptionRangeStop
        {
            set
            {
                if (m_objModel.OptionRangeStop == value) return;
                m_objModel.OptionRangeStop = value;
                parent.m_dicData["OpenPriceUp"] = m_objModel.OptionRangeStop;
                OnPropertyChanged("OptionRangeStop");
            }
            get
            {
                return m_objModel.OptionRangeStop;
            }
        }

        /// <summary>
        /// The four strike-price fields use their own property names as dictionary keys, unlike
        /// most other parameters here.
        /// </summary>
        public string StrikePriceInD
        {
            set
            {
                if (m_objModel.StrikePriceInD == value) return;
                m_objModel.StrikePriceInD = value;
                parent.m_dicData["StrikePriceInD"] = m_objModel.StrikePriceInD;
                OnPropertyChanged("StrikePriceInD");
            }
            get
            {
                return m_objModel.StrikePriceInD;
            }
        }

        public string StrikePriceInU
        {
            set
            {
                if (m_objModel.StrikePriceInU == value) return;
                m_objModel.StrikePriceInU = value;
                parent.m_dicData["StrikePriceInU"] = m_objModel.StrikePriceInU;
                OnPropertyChanged("StrikePriceInU");
            }
            get
            {
                return m_objModel.StrikePriceInU;
            }
        }

        public string StrikePriceOutD
        {
            set
            {
                if (m_objModel.StrikePriceOutD == value) return;
                m_objModel.StrikePriceOutD = value;
                parent.m_dicData["StrikePriceOutD"] = m_objModel.StrikePriceOutD;
                OnPropertyChanged("StrikePriceOutD");
            }
            get
            {
                return m_objModel.StrikePriceOutD;
            }
        }

        public string StrikePriceOutU
        {
            set
            {
                if (m_objModel.StrikePriceOutU == value) return;
                m_objModel.StrikePriceOutU = value;
                parent.m_dicData["StrikePriceOutU"] = m_objModel.StrikePriceOutU;
                OnPropertyChanged("StrikePriceOutU");
            }
            get
            {
                return m_objModel.StrikePriceOutU;
            }
        }

        /// <summary>
        /// Stored under the Price key. TargetUpOrDownPoint and TargetUpOrDownPer below use
        /// UnderlyingChangePoint and UnderlyingChangePer.
        /// </summary>
        public string OrderPriceCustom
        {
            set
            {
                if (m_objModel.OrderPriceCustom == value) return;
                m_objModel.OrderPriceCustom = value;
                parent.m_dicData["Price"] = m_objModel.OrderPriceCustom;
                OnPropertyChanged("OrderPriceCustom");
            }
            get
            {
                return m_objModel.OrderPriceCustom;
            }
        }

        public string TargetUpOrDownPoint
        {
            set
            {
                if (m_objModel.TargetUpOrDownPoint == value) return;
                m_objModel.TargetUpOrDownPoint = value;
                parent.m_dicData["UnderlyingChangePoint"] = m_objModel.TargetUpOrDownPoint;
                OnPropertyChanged("TargetUpOrDownPoint");
            }
            get
            {
                return m_objModel.TargetUpOrDownPoint;
            }
        }

        public string TargetUpOrDownPer
        {
            set
            {
                if (m_objModel.TargetUpOrDownPer == value) return;
                m_objModel.TargetUpOrDownPer = value;
                parent.m_dicData["UnderlyingChangePer"] = m_objModel.TargetUpOrDownPer;
                OnPropertyChanged("TargetUpOrDownPer");
            }
            get
            {
                return m_objModel.TargetUpOrDownPer;
            }
        }

        /// <summary>
        /// VolatilityImpliedPer goes to AdjustIV, and VolatilityCustom below goes to Volatility, so
        /// the two volatility inputs sit in separate entries.
        /// </summary>
        public string VolatilityImpliedPer
        {
            set
            {
                if (m_objModel.VolatilityImpliedPer == value) return;
                m_objModel.VolatilityImpliedPer = value;

                parent.m_dicData["AdjustIV"] = m_objModel.VolatilityImpliedPer;
                OnPropertyChanged("VolatilityImpliedPer");
            }
            get
            {
                return m_objModel.VolatilityImpliedPer;
            }
        }

        public string VolatilityCustom
        {
            set
            {
                if (m_objModel.VolatilityCustom == value) return;
                m_objModel.VolatilityCustom = value;
                parent.m_dicData["Volatility"] = m_objModel.VolatilityCustom;
                OnPropertyChanged("VolatilityCustom");
            }
            get
            {
                return m_objModel.VolatilityCustom;
            }
        }

        /// <summary>
        /// RiskFreeRate is stored as RF and CashDividendRate below as DY. All values stay the raw
        /// text as typed, with no number check.
        /// </summary>
        public string RiskFreeRate
        {
            set
            {
                if (m_objModel.RiskFreeRate == value) return;
                m_objModel.RiskFreeRate = value;
                parent.m_dicData["RF"] = m_objModel.RiskFreeRate;
                OnPropertyChanged("RiskFreeRate");
            }
            get
            {
                return m_objModel.RiskFreeRate;
            }
        }

        public string CashDividendRate
        {
            set
            {
                if (m_objModel.CashDividendRate == value) return;
                m_objModel.CashDividendRate = value;
                parent.m_dicData["DY"] = m_objModel.CashDividendRate;
                OnPropertyChanged("CashDividendRate");
            }
            get
            {
                return m_objModel.CashDividendRate;
            }
        }

        /// <summary>
        /// OrderUpperlimit maps to PriceUp and OrderLowerlimit below to PriceDown.
        /// </summary>
        public string OrderUpperlimit
        {
            set
            {
                if (m_objModel.OrderUpperlimit == value) return;
                m_objModel.OrderUpperlimit = value;
                parent.m_dicData["PriceUp"] = m_objModel.OrderUpperlimit;
                OnPropertyChanged("OrderUpperlimit");
            }
            get
            {
                return m_objModel.OrderUpperlimit;
            }
        }

        public string OrderLowerlimit
        {
            set
            {
                if (m_objModel.OrderLowerlimit == value) return;
                m_objModel.OrderLowerlimit = value;
                parent.m_dicData["PriceDown"] = m_objModel.OrderLowerlimit;
                OnPropertyChanged("OrderLowerlimit");
            }
            get
            {
                return m_objModel.OrderLowerlimit;
            }
        }

        /// <summary>
        /// The text is parsed as an integer only to cap it. Anything above 365 is stored and
        /// published as 365, so typing 400 shows 365 after the notification, and TDays receives
        /// 365. Text that doesn't parse counts as 0 and is kept exactly as typed, as are negative
        /// numbers.
        /// </summary>
        public string TradeDays
        {
            set
            {
                if (m_objModel.TradeDays == value) return;
                m_objModel.TradeDays = value;
                int nTradeDays = 0;
                int.TryParse(m_objModel.TradeDays, out nTradeDays);
                if (nTradeDays > 365)
                {
                    m_objModel.TradeDays = "365";
                }
                parent.m_dicData["TDays"] = m_objModel.TradeDays;
                OnPropertyChanged("TradeDays");
            }
            get
            {
                return m_objModel.TradeDays;
            }
        }

        /// <summary>
        /// Same 365 cap as TradeDays, written to the CDays entry.
        /// </summary>
        public string CalendarDays
        {
            set
            {
                if (m_objModel.CalendarDays == value) return;
                m_objModel.CalendarDays = value;
                int nCalendarDays = 0;
                int.TryParse(m_objModel.CalendarDays, out nCalendarDays);
                if (nCalendarDays > 365)
                {
                    m_objModel.CalendarDays = "365";
                }
                parent.m_dicData["CDays"] = m_objModel.CalendarDays;
                OnPropertyChanged("CalendarDays");
            }
            get
            {
                return m_objModel.CalendarDays;
            }
        }

        /// <summary>
        /// From here down to the strike-price check boxes, the settings, display texts, selectors
        /// and colors live only in the model and are not copied into parent.m_dicData.
        /// </summary>
        public string SettingStopDealLimitPriceTick
        {
            set
            {
                if (m_objModel.SettingStopDealLimitPriceTick == value) return;
                m_objModel.SettingStopDealLimitPriceTick = value;
                OnPropertyChanged("SettingStopDealLimitPriceTick");
            }
            get
            {
                return m_objModel.SettingStopDealLimitPriceTick;
            }
        }

        public string SettingCloasPosInfoByProfitLimitPriceTick
        {
            set
            {
                if (m_objModel.SettingCloasPosInfoByProfitLimitPriceTick == value) return;
                m_objModel.SettingCloasPosInfoByProfitLimitPriceTick = value;
                OnPropertyChanged("SettingCloasPosInfoByProfitLimitPriceTick");
            }
            get
            {
                return m_objModel.SettingCloasPosInfoByProfitLimitPriceTick;
            }
        }

        /// <summary>
        /// The profit, loss, cost and PnL texts below are stored as given, with no parsing or
        /// formatting here.
        /// </summary>
        public string TextBoxProfit
        {
            set
            {
                if (m_objModel.TextBoxProfit == value) return;
                m_objModel.TextBoxProfit = value;
                OnPropertyChanged("TextBoxProfit");
            }
            get
            {
                return m_objModel.TextBoxProfit;
            }
        }

        public string TextBoxLoss
        {
            set
            {
                if (m_objModel.TextBoxLoss == value) return;
                m_objModel.TextBoxLoss = value;
                OnPropertyChanged("TextBoxLoss");
            }
            get
            {
                return m_objModel.TextBoxLoss;
            }
        }

        public string TextCost
        {
            set
            {
                if (m_objModel.TextCost == value) return;
                m_objModel.TextCost = value;
                OnPropertyChanged("TextCost");
            }
            get
            {
                return m_objModel.TextCost;
            }
        }

        public string TextPnL
        {
            set
            {
                if (m_objModel.TextPnL == value) return;
                m_objModel.TextPnL = value;
                OnPropertyChanged("TextPnL");
            }
            get
            {
                return m_objModel.TextPnL;
            }
        }

        /// <summary>
        /// Stores whichever brush the caller supplies; no setter in this class picks this color.
        /// </summary>
        public Brush TextPnL_Foreground
        {
            set
            {
                if (m_objModel.TextPnL_Foreground == value) return;
                m_objModel.TextPnL_Foreground = value;
                OnPropertyChanged("TextPnL_Foreground");
            }
            get
            {
                return m_objModel.TextPnL_Foreground;
            }
        }

        /// <summary>
        /// This selector and the five objectType_OrderPrice selectors after it only store the
        /// integer and notify, with no range check and no effect on any brush or enable flag.
        /// </summary>
        public int objectType_CallOrPut
        {
            set
            {
                if (m_objModel.objectType_CallOrPut == value) return;
                m_objModel.objectType_CallOrPut = value;
                OnPropertyChanged("objectType_CallOrPut");
            }
            get
            {
                return m_objModel.objectType_CallOrPut;
            }
        }

        public int objectType_OrderPriceCusOrCal
        {
            set
            {
                if (m_objModel.objectType_OrderPriceCusOrCal == value) return;
                m_objModel.objectType_OrderPriceCusOrCal = value;
                OnPropertyChanged("objectType_OrderPriceCusOrCal");
            }
            get
            {
                return m_objModel.objectType_OrderPriceCusOrCal;
            }
        }

        public int objectType_OrderPriceTarget
        {
            set
            {
                if (m_objModel.objectType_OrderPriceTarget == value) return;
                m_objModel.objectType_OrderPriceTarget = value;
                OnPropertyChanged("objectType_OrderPriceTarget");
            }
            get
            {
                return m_objModel.objectType_OrderPriceTarget;
            }
        }

        public int objectType_OrderPriceTargetUpOrDown
        {
            set
            {
                if (m_objModel.objectType_OrderPriceTargetUpOrDown == value) return;
                m_objModel.objectType_OrderPriceTargetUpOrDown = value;
                OnPropertyChanged("objectType_OrderPriceTargetUpOrDown");
            }
            get
            {
                return m_objModel.objectType_OrderPriceTargetUpOrDown;
            }
        }

        public int objectType_OrderPriceVolatility
        {
            set
            {
                if (m_objModel.objectType_OrderPriceVolatility == value) return;
                m_objModel.objectType_OrderPriceVolatility = value;
                OnPropertyChanged("objectType_OrderPriceVolatility");
            }
            get
            {
                return m_objModel.objectType_OrderPriceVolatility;
            }
        }

        public int objectType_OrderPriceExpiryDate
        {
            set
            {
                if (m_objModel.objectType_OrderPriceExpiryDate == value) return;
                m_objModel.objectType_OrderPriceExpiryDate = value;
                OnPropertyChanged("objectType_OrderPriceExpiryDate");
            }
            get
            {
                return m_objModel.objectType_OrderPriceExpiryDate;
            }
        }

        /// <summary>
        /// Selector value 2 colors the deal-limit text with the checked radio-button brush; every
        /// other value uses the enabled-text brush. CheckBoxDealIsChecked repeats this choice when
        /// it is turned on and overrides it with the disabled brush when it is turned off.
        /// </summary>
        public int objectType_SettingDealPrice
        {
            set
            {
                if (m_objModel.objectType_SettingDealPrice == value) return;
                m_objModel.objectType_SettingDealPrice = value;
                if (m_objModel.objectType_SettingDealPrice == 2)
                {
                    Setting_Stop_Deal_Limit_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
                }
                else
                {
                    Setting_Stop_Deal_Limit_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
                }
                OnPropertyChanged("objectType_SettingDealPrice");
            }
            get
            {
                return m_objModel.objectType_SettingDealPrice;
            }
        }

        /// <summary>
        /// Same two-brush rule for the profit-based close limit: value 2 picks the checked brush,
        /// anything else the enabled-text brush.
        /// </summary>
        public int objectType_SettingCloasPosInfoByProfit
        {
            set
            {
                if (m_objModel.objectType_SettingCloasPosInfoByProfit == value) return;
                m_objModel.objectType_SettingCloasPosInfoByProfit = value;
                if (m_objModel.objectType_SettingCloasPosInfoByProfit == 2)
                {
                    Setting_CloasPosInfoByProfit_Limit_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
                }
                else
                {
                    Setting_CloasPosInfoByProfit_Limit_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
                }
                OnPropertyChanged("objectType_SettingCloasPosInfoByProfit");
            }
            get
            {
                return m_objModel.objectType_SettingCloasPosInfoByProfit;
            }
        }

        /// <summary>
        /// OnAccountUpdate sets this on the UI thread to restore a selection. The comparison is by
        /// reference, so assigning a different item object with the same text still counts as a
        /// change.
        /// </summary>
        public ComboBoxDataViewModel AccountComboBoxItem
        {
            set
            {
                if (m_objModel.AccountComboBoxItem == value) return;
                m_objModel.AccountComboBoxItem = value;
                OnPropertyChanged("AccountComboBoxItem");
            }
            get
            {
                return m_objModel.AccountComboBoxItem;
            }
        }

        /// <summary>
        /// OnAccountUpdate writes -1 here to clear the selection before and during its restore
        /// search.
        /// </summary>
        public int AccountComboBoxIndex
        {
            set
            {
                if (m_objModel.AccountComboBoxIndex == value) return;
                m_objModel.AccountComboBoxIndex = value;
                OnPropertyChanged("AccountComboBoxIndex");
            }
            get
            {
                return m_objModel.AccountComboBoxIndex;
            }
        }

        /// <summary>
        /// OnAccountUpdate rebuilds this collection in place with Clear and Add rather than
        /// assigning a new one, so bindings keep the same instance.
        /// </summary>
        public ObservableCollection<ComboBoxDataViewModel> listAccountComboBox
        {
            set
            {
                if (m_objModel.listAccountComboBox == value) return;
                m_objModel.listAccountComboBox = value;
                OnPropertyChanged("listAccountComboBox");
            }
            get
            {
                return m_objModel.listAccountComboBox;
            }
        }

        /// <summary>
        /// The product selection and list are stored and notified only; nothing in this class fills
        /// or reads them.
        /// </summary>
        public ComboBoxDataViewModel ProductComboBoxItem
        {
            set
            {
                if (m_objModel.ProductComboBoxItem == value) return;
                m_objModel.ProductComboBoxItem = value;
                OnPropertyChanged("ProductComboBoxItem");
            }
            get
            {
                return m_objModel.ProductComboBoxItem;
            }
        }

        public ObservableCollection<ComboBoxDataViewModel> listProductComboBox
        {
            set
            {
                if (m_objModel.listProductComboBox == value) return;
                m_objModel.listProductComboBox = value;
                OnPropertyChanged("listProductComboBox");
            }
            get
            {
                return m_objModel.listProductComboBox;
            }
        }

        /// <summary>
        /// Each weekday check box switches its label color between the checked and unchecked
        /// brushes whenever its state changes. Tuesday through Friday below follow the same rule
        /// with their own brush properties.
        /// </summary>
        public bool CheckBoxMonIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxMonIsChecked == value) return;
                m_objModel.CheckBoxMonIsChecked = value;
                if (m_objModel.CheckBoxMonIsChecked)
                {
                    CheckBox_StartTime_Mon_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StartTime_Mon_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxMonIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxMonIsChecked;
            }
        }

        public bool CheckBoxTueIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxTueIsChecked == value) return;
                m_objModel.CheckBoxTueIsChecked = value;
                if (m_objModel.CheckBoxTueIsChecked)
                {
                    CheckBox_StartTime_Tue_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StartTime_Tue_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxTueIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxTueIsChecked;
            }
        }

        public bool CheckBoxWedIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxWedIsChecked == value) return;
                m_objModel.CheckBoxWedIsChecked = value;
                if (m_objModel.CheckBoxWedIsChecked)
                {
                    CheckBox_StartTime_Wed_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StartTime_Wed_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxWedIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxWedIsChecked;
            }
        }

        public bool CheckBoxThuIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxThuIsChecked == value) return;
                m_objModel.CheckBoxThuIsChecked = value;
                if (m_objModel.CheckBoxThuIsChecked)
                {
                    CheckBox_StartTime_Thu_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StartTime_Thu_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxThuIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxThuIsChecked;
            }
        }

        public bool CheckBoxFriIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxFriIsChecked == value) return;
                m_objModel.CheckBoxFriIsChecked = value;
                if (m_objModel.CheckBoxFriIsChecked)
                {
                    CheckBox_StartTime_Fri_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StartTime_Fri_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxFriIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxFriIsChecked;
            }
        }

        /// <summary>
        /// The start-enable box drives CheckBox_StartTime_Start_Foreground. The stop-enable box
        /// below drives CheckBox_StopTime_Start_Foreground, and the cancel-order box drives
        /// CheckBox_StopTime_CancelOrder_Foreground.
        /// </summary>
        public bool CheckBoxStartIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxStartIsChecked == value) return;
                m_objModel.CheckBoxStartIsChecked = value;
                if (m_objModel.CheckBoxStartIsChecked)
                {
                    CheckBox_StartTime_Start_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StartTime_Start_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxStartIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxStartIsChecked;
            }
        }

        public bool CheckBoxStopIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxStopIsChecked == value) return;
                m_objModel.CheckBoxStopIsChecked = value;
                if (m_objModel.CheckBoxStopIsChecked)
                {
                    CheckBox_StopTime_Start_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StopTime_Start_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxStopIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxStopIsChecked;
            }
        }

        public bool CheckBoxCancelOrderIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxCancelOrderIsChecked == value) return;
                m_objModel.CheckBoxCancelOrderIsChecked = value;
                if (m_objModel.CheckBoxCancelOrderIsChecked)
                {
                    CheckBox_StopTime_CancelOrder_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_StopTime_CancelOrder_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxCancelOrderIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxCancelOrderIsChecked;
            }
        }

        /// <summary>
        /// Turning this on enables the deal-limit setting and picks its color from
        /// objectType_SettingDealPrice: 2 gives the checked brush, anything else the enabled-text
        /// brush. Turning it off disables the setting and forces the disabled-text brush, whatever
        /// the selector holds.
        /// </summary>
        public bool CheckBoxDealIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxDealIsChecked == value) return;
                m_objModel.CheckBoxDealIsChecked = value;
                if (m_objModel.CheckBoxDealIsChecked)
                {
                    SettingDealLimitEnable = true;
                    CheckBox_StopTime_Deal_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                    if (m_objModel.objectType_SettingDealPrice == 2)
                    {
                        Setting_Stop_Deal_Limit_Foreground = OptionLotteryModule.RadioButton_IsChecked_Foreground;
                    }
                    else
                    {
                        Setting_Stop_Deal_Limit_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
                    }
                }
                else
                {
                    SettingDealLimitEnable = false;
                    CheckBox_StopTime_Deal_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                    Setting_Stop_Deal_Limit_Foreground = OptionLotteryModule.Text_Enabled_Flase_Foreground;
                }
                OnPropertyChanged("CheckBoxDealIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxDealIsChecked;
            }
        }

        /// <summary>
        /// The three strike-price check boxes keep at least one box checked: unchecking the last
        /// checked box turns it back on, so the stored value is true even though false was
        /// assigned. Example: if At is the only checked box, setting At to false leaves it true and
        /// writes true to IsStrikePriceAt.
        /// </summary>
        public bool CheckBoxStrikePriceAtIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxStrikePriceAtIsChecked == value) return;
                m_objModel.CheckBoxStrikePriceAtIsChecked = value;

                #region 當【價平】【價內】【價外】都沒選時，自動勾選【價平】
                // Tested after the new value is stored, so it sees the combined state of all three
                // boxes.
                if (!m_objModel.CheckBoxStrikePriceAtIsChecked && !m_objModel.CheckBoxStrikePriceInIsChecked && !m_objModel.CheckBoxStrikePriceOutIsChecked)
                {
                    m_objModel.CheckBoxStrikePriceAtIsChecked = true;
                }
                #endregion

                if (m_objModel.CheckBoxStrikePriceAtIsChecked)
                {
                    CheckBox_StrikePrice_At_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                    // The dictionary holds the lowercase strings true and false, not bool values.
                    parent.m_dicData["IsStrikePriceAt"] = "true";
                }
                else
                {
                    CheckBox_StrikePrice_At_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                    parent.m_dicData["IsStrikePriceAt"] = "false";
                }
                // Raised even when the value was forced back to true, so bindings read the value
                // again and can show the box as checked.
                OnPropertyChanged("CheckBoxStrikePriceAtIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxStrikePriceAtIsChecked;
            }
        }

        /// <summary>
        /// Same at-least-one rule as CheckBoxStrikePriceAtIsChecked; this setter turns In back on
        /// and writes IsStrikePriceIn.
        /// </summary>
        public bool CheckBoxStrikePriceInIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxStrikePriceInIsChecked == value) return;
                m_objModel.CheckBoxStrikePriceInIsChecked = value;

                #region 當【價平】【價內】【價外】都沒選時，自動勾選【價內】
                if (!m_objModel.CheckBoxStrikePriceAtIsChecked && !m_objModel.CheckBoxStrikePriceInIsChecked && !m_objModel.CheckBoxStrikePriceOutIsChecked)
                {
                    m_objModel.CheckBoxStrikePriceInIsChecked = true;
                }
                #endregion

                if (m_objModel.CheckBoxStrikePriceInIsChecked)
                {
                    CheckBox_StrikePrice_In_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                    parent.m_dicData["IsStrikePriceIn"] = "true";
                }
                else
                {
                    CheckBox_StrikePrice_In_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                    parent.m_dicData["IsStrikePriceIn"] = "false";
                }
                OnPropertyChanged("CheckBoxStrikePriceInIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxStrikePriceInIsChecked;
            }
        }

        /// <summary>
        /// Same rule again for Out, written to IsStrikePriceOut. Each of the three setters can only
        /// turn its own box back on.
        /// </summary>
        public bool CheckBoxStrikePriceOutIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxStrikePriceOutIsChecked == value) return;
                m_objModel.CheckBoxStrikePriceOutIsChecked = value;

                #region 當【價平】【價內】【價外】都沒選時，自動勾選【價外】
                if (!m_objModel.CheckBoxStrikePriceAtIsChecked && !m_objModel.CheckBoxStrikePriceInIsChecked && !m_objModel.CheckBoxStrikePriceOutIsChecked)
                {
                    m_objModel.CheckBoxStrikePriceOutIsChecked = true;
                }
                #endregion

                if (m_objModel.CheckBoxStrikePriceOutIsChecked)
                {
                    CheckBox_StrikePrice_Out_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                    parent.m_dicData["IsStrikePriceOut"] = "true";
                }
                else
                {
                    CheckBox_StrikePrice_Out_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                    parent.m_dicData["IsStrikePriceOut"] = "false";
                }
                OnPropertyChanged("CheckBoxStrikePriceOutIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxStrikePriceOutIsChecked;
            }
        }

        /// <summary>
        /// The profit and loss boxes only switch their label colors and do not write to
        /// parent.m_dicData.
        /// </summary>
        public bool CheckBoxProfitIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxProfitIsChecked == value) return;
                m_objModel.CheckBoxProfitIsChecked = value;
                if (m_objModel.CheckBoxProfitIsChecked)
                {
                    CheckBox_Profit_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_Profit_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxProfitIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxProfitIsChecked;
            }
        }

        public bool CheckBoxLossIsChecked
        {
            set
            {
                if (m_objModel.CheckBoxLossIsChecked == value) return;
                m_objModel.CheckBoxLossIsChecked = value;
                if (m_objModel.CheckBoxLossIsChecked)
                {
                    CheckBox_Loss_Foreground = OptionLotteryModule.CheckBox_IsCheck_True_Foreground;
                }
                else
                {
                    CheckBox_Loss_Foreground = OptionLotteryModule.CheckBox_IsCheck_False_Foreground;
                }
                OnPropertyChanged("CheckBoxLossIsChecked");
            }
            get
            {
                return m_objModel.CheckBoxLossIsChecked;
            }
        }

        /// <summary>
        /// The foreground properties from here on store whichever brush the check-box setters pass
        /// in. The early return compares by reference, since Brush does not overload ==.
        /// </summary>
        public Brush CheckBox_StartTime_Mon_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StartTime_Mon_Foreground == value) return;
                m_objModel.CheckBox_StartTime_Mon_Foreground = value;
                OnPropertyChanged("CheckBox_StartTime_Mon_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StartTime_Mon_Foreground;
            }
        }

        public Brush CheckBox_StartTime_Tue_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StartTime_Tue_Foreground == value) return;
                m_objModel.CheckBox_StartTime_Tue_Foreground = value;
                OnPropertyChanged("CheckBox_StartTime_Tue_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StartTime_Tue_Foreground;
            }
        }

        public Brush CheckBox_StartTime_Wed_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StartTime_Wed_Foreground == value) return;
                m_objModel.CheckBox_StartTime_Wed_Foreground = value;
                OnPropertyChanged("CheckBox_StartTime_Wed_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StartTime_Wed_Foreground;
            }
        }

        public Brush CheckBox_StartTime_Thu_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StartTime_Thu_Foreground == value) return;
                m_objModel.CheckBox_StartTime_Thu_Foreground = value;
                OnPropertyChanged("CheckBox_StartTime_Thu_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StartTime_Thu_Foreground;
            }
        }

        public Brush CheckBox_StartTime_Fri_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StartTime_Fri_Foreground == value) return;
                m_objModel.CheckBox_StartTime_Fri_Foreground = value;
                OnPropertyChanged("CheckBox_StartTime_Fri_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StartTime_Fri_Foreground;
            }
        }

        public Brush CheckBox_StartTime_Start_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StartTime_Start_Foreground == value) return;
                m_objModel.CheckBox_StartTime_Start_Foreground = value;
                OnPropertyChanged("CheckBox_StartTime_Start_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StartTime_Start_Foreground;
            }
        }

        public Brush CheckBox_StopTime_Start_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StopTime_Start_Foreground == value) return;
                m_objModel.CheckBox_StopTime_Start_Foreground = value;
                OnPropertyChanged("CheckBox_StopTime_Start_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StopTime_Start_Foreground;
            }
        }

        public Brush CheckBox_StopTime_CancelOrder_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StopTime_CancelOrder_Foreground == value) return;
                m_objModel.CheckBox_StopTime_CancelOrder_Foreground = value;
                OnPropertyChanged("CheckBox_StopTime_CancelOrder_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StopTime_CancelOrder_Foreground;
            }
        }

        public Brush CheckBox_StopTime_Deal_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StopTime_Deal_Foreground == value) return;
                m_objModel.CheckBox_StopTime_Deal_Foreground = value;
                OnPropertyChanged("CheckBox_StopTime_Deal_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StopTime_Deal_Foreground;
            }
        }

        public Brush CheckBox_StrikePrice_At_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StrikePrice_At_Foreground == value) return;
                m_objModel.CheckBox_StrikePrice_At_Foreground = value;
                OnPropertyChanged("CheckBox_StrikePrice_At_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StrikePrice_At_Foreground;
            }
        }

        public Brush CheckBox_StrikePrice_In_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StrikePrice_In_Foreground == value) return;
                m_objModel.CheckBox_StrikePrice_In_Foreground = value;
                OnPropertyChanged("CheckBox_StrikePrice_In_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StrikePrice_In_Foreground;
            }
        }

        public Brush CheckBox_StrikePrice_Out_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_StrikePrice_Out_Foreground == value) return;
                m_objModel.CheckBox_StrikePrice_Out_Foreground = value;
                OnPropertyChanged("CheckBox_StrikePrice_Out_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_StrikePrice_Out_Foreground;
            }
        }

        public Brush CheckBox_Profit_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_Profit_Foreground == value) return;
                m_objModel.CheckBox_Profit_Foreground = value;
                OnPropertyChanged("CheckBox_Profit_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_Profit_Foreground;
            }
        }

        public Brush CheckBox_Loss_Foreground
        {
            set
            {
                if (m_objModel.CheckBox_Loss_Foreground == value) return;
                m_objModel.CheckBox_Loss_Foreground = value;
                OnPropertyChanged("CheckBox_Loss_Foreground");
            }
            get
            {
                return m_objModel.CheckBox_Loss_Foreground;
            }
        }

        /// <summary>
        /// Stored and notified only; the button text is chosen by whoever assigns it.
        /// </summary>
        public string AddStrategyButtonText
        {
            set
            {
                if (m_objModel.AddStrategyButtonText == value) return;
                m_objModel.AddStrategyButtonText = value;
                OnPropertyChanged("AddStrategyButtonText");
            }
            get
            {
                return m_objModel.AddStrategyButtonText;
            }
        }

        public bool OrderPriceCalEnabled
        {
            set
            {
                if (m_objModel.OrderPriceCalEnabled == value) return;
                m_objModel.OrderPriceCalEnabled = value;
                OnPropertyChanged("OrderPriceCalEnabled");
            }
            get
            {
                return m_objModel.OrderPriceCalEnabled;
            }
        }

        /// <summary>
        /// Written by CheckBoxDealIsChecked, so it follows that check box each time the box
        /// changes.
        /// </summary>
        public bool SettingDealLimitEnable
        {
            set
            {
                if (m_objModel.SettingDealLimitEnable == value) return;
                m_objModel.SettingDealLimitEnable = value;
                OnPropertyChanged("SettingDealLimitEnable");
            }
            get
            {
                return m_objModel.SettingDealLimitEnable;
            }
        }

        /// <summary>
        /// This brush and the three OrderPrice foregrounds below are not set by any setter in this
        /// class; they change only when assigned from outside.
        /// </summary>
        public Brush OrderPriceCalEnabledForeground
        {
            set
            {
                if (m_objModel.OrderPriceCalEnabledForeground == value) return;
                m_objModel.OrderPriceCalEnabledForeground = value;
                OnPropertyChanged("OrderPriceCalEnabledForeground");
            }
            get
            {
                return m_objModel.OrderPriceCalEnabledForeground;
            }
        }

        public Brush OrderPrice_TargetUpOrDown_Point_Foreground
        {
            set
            {
                if (m_objModel.OrderPrice_TargetUpOrDown_Point_Foreground == value) return;
                m_objModel.OrderPrice_TargetUpOrDown_Point_Foreground = value;
                OnPropertyChanged("OrderPrice_TargetUpOrDown_Point_Foreground");
            }
            get
            {
                return m_objModel.OrderPrice_TargetUpOrDown_Point_Foreground;
            }
        }

        public Brush OrderPrice_TargetUpOrDown_Per_Foreground
        {
            set
            {
                if (m_objModel.OrderPrice_TargetUpOrDown_Per_Foreground == value) return;
                m_objModel.OrderPrice_TargetUpOrDown_Per_Foreground = value;
                OnPropertyChanged("OrderPrice_TargetUpOrDown_Per_Foreground");
            }
            get
            {
                return m_objModel.OrderPrice_TargetUpOrDown_Per_Foreground;
            }
        }

        public Brush OrderPrice_VolatilityImplied_Per_Foreground
        {
            set
            {
                if (m_objModel.OrderPrice_VolatilityImplied_Per_Foreground == value) return;
                m_objModel.OrderPrice_VolatilityImplied_Per_Foreground = value;
                OnPropertyChanged("OrderPrice_VolatilityImplied_Per_Foreground");
            }
            get
            {
                return m_objModel.OrderPrice_VolatilityImplied_Per_Foreground;
            }
        }

        /// <summary>
        /// Written by both objectType_SettingDealPrice and CheckBoxDealIsChecked, so whichever
        /// setter ran last decides the brush.
        /// </summary>
        public Brush Setting_Stop_Deal_Limit_Foreground
        {
            set
            {
                if (m_objModel.Setting_Stop_Deal_Limit_Foreground == value) return;
                m_objModel.Setting_Stop_Deal_Limit_Foreground = value;
                OnPropertyChanged("Setting_Stop_Deal_Limit_Foreground");
            }
            get
            {
                return m_objModel.Setting_Stop_Deal_Limit_Foreground;
            }
        }

        /// <summary>
        /// Within this class, only objectType_SettingCloasPosInfoByProfit writes this brush.
        /// </summary>
        public Brush Setting_CloasPosInfoByProfit_Limit_Foreground
        {
            set
            {
                if (m_objModel.Setting_CloasPosInfoByProfit_Limit_Foreground == value) return;
                m_objModel.Setting_CloasPosInfoByProfit_Limit_Foreground = value;
                OnPropertyChanged("Setting_CloasPosInfoByProfit_Limit_Foreground");
            }
            get
            {
                return m_objModel.Setting_CloasPosInfoByProfit_Limit_Foreground;
            }
        }
        #endregion

        /// <summary>
        /// Prefixes each message with the class name, the parent's m_strHashCode and the calling
        /// member's name, which CallerMemberName supplies at compile time. bIsException is passed
        /// through unchanged to OptionLotteryModule.WriteLog. Example: for a parent hash h, the
        /// account refresh logs [OpenLotteryViewModel][h][OnAccountUpdate]Account Update：, A, B.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName]string strCaller = null)
        {
            OptionLotteryModule.WriteLog("[OpenLotteryViewModel][" + parent.m_strHashCode + "][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}
