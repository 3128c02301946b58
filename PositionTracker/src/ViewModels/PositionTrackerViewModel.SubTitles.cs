/*
 * Builds and maintains the per-contract subtitle rows of the position tracker from two selection
 * maps: `_mapSelect`, which maps a key to a security code, and `_mapSelectName`, which maps the
 * same key to a display title. `setSubTitle` turns the selection into `PositionSummary` rows,
 * subscribes to the order service's position event and issues a position query. `expandTitle`
 * inserts or removes month rows under a group row on a background thread. `GetSettingString` and
 * `SetSettingString` save and restore the selection and window sizing as JSON, and restoring calls
 * `InitUI` and then `setSubTitle`. Several setters push string tokens into concurrent queues and
 * start or resume update workers; `SummaryUpdate`, `MonthGreeksUpdate` and `GroupingSummaryUpdate`
 * each drain one queue and then refresh the summaries.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PositionTracker.DataModels;
using PositionTracker.ViewModels;
using PositionTracker.Views;
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;
using I4Framework;
using static I4Framework.Define;
using System.Windows.Media;
using System.Diagnostics;
using Prism.Mvvm;
using Prism;
using sColor = System.Drawing.Color;


namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        #region attr

        /// <summary>
        /// Held by every `expandTitle` thread, so two toggles never interleave their inserts and
        /// removals at the same row index.
        /// </summary>
        private readonly object _expandTitleLock = new object();

        /// <summary>
        /// Fills `PositionSummariesByContract` from the current selection, starts a position query,
        /// and drops detail positions that no longer belong to any selected key. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        public void setSubTitle()
        {
            try
            {
                // Proceeds only while the contract list holds at most one row, so a repeated call
                // does not add a second set of rows.
                if (this.PositionSummariesByContract.Count > 1)
                    return;

                // Runs with a non-empty selection or in All mode. In All mode with an empty
                // selection the loops add nothing, but the query is still issued.
                if (_mapSelect.Count > 0 || this.view.m_PositionType == PositionTrackerView.PositionType.All)
                {
                    // With exactly one selected key, rows are created per month directly instead
                    // of as a collapsible group.
                    if (_mapSelect.Count == 1)
                    {
                        foreach (var item in _mapSelect)
                        {
                            // The month list comes from the `_mapMonList` cache when present,
                            // otherwise from `PositionTrackerModule.getSymbolMonthList`.
                            List<string> yms = null;
                            if (_mapMonList.ContainsKey(item.Key))
                            {
                                yms = _mapMonList[item.Key];
                            }
                            else
                            {
                                yms = PositionTrackerModule.getSymbolMonthList(item.Key, false);
                            }
                            if (yms != null)
                            {
                                this._isSingle = true;
                                // `SubTitleSummary` is the same collection as
                                // `PositionSummariesByContract`, so the row with Security "ALL"
                                // found here is retitled with the selected name.
                                var sumIndex = SubTitleSummary.FirstOrDefault(p => p.Security == "ALL");
                                if (sumIndex != null)
                                    sumIndex.Title = _mapSelectName[item.Key];

                                foreach (var m in yms)
                                {
                                    if (!string.IsNullOrEmpty(m))
                                    {
                                        // The row title is the month string without its first two
                                        // characters. `Section` keeps the full month string and
                                        // `GroupName` the selection key, which lets month rows be
                                        // matched back to their selection.
                                        var contractRow = new PositionSummary(new PositionData(), 1, m.Substring(2));
                                        contractRow.Security = item.Value;
                                        contractRow.Section = m;
                                        contractRow.GroupName = item.Key;
                                        PositionSummariesByContract.Add(contractRow);
                                    }
                                }
                            }
                            else
                            {
                                // Without a month list, a single row titled with the display name
                                // is added, and its `Section` is the selection key itself.
                                PositionTrackerModule.WriteLog($"[setSubTitle] no Month!", (int)NLoggerLevel.Trace);
                                var contractRow = new PositionSummary(new PositionData(), 1, _mapSelectName[item.Key]);
                                contractRow.Security = item.Value;
                                contractRow.Section = item.Key;
                                PositionSummariesByContract.Add(contractRow);
                            }
                        }
                    }
                    else
                    {
                        // With several selections, one group row is added per key. Keys that have
                        // no display name in `_mapSelectName` are skipped.
                        foreach (var item in _mapSelect)
                        {
                            if (_mapSelectName.ContainsKey(item.Key))
                            {
                                var keys = item.Key.Split('.');
                                string title = _mapSelectName[item.Key];
                                var contractRow = new PositionSummary(new PositionData(), 1, title);
                                contractRow.Security = item.Value;
                                contractRow.Section = item.Key;
                                contractRow.IsGroup = true;
                                // The exchange is the second dot-separated segment of the key; for
                                // example, "Futures.TWF.MX" gives "TWF".
                                if (item.Key.Split('.').Length > 1)
                                    contractRow.Exchange = item.Key.Split('.')[1];
                                PositionSummariesByContract.Add(contractRow);
                            }
                        }
                        // Shows the expand column because these group rows can be toggled through
                        // `expandTitle`.
                        this.IsExpendColumnVisibility = true;
                    }
                    
                    // The query key combines "tracker-" with this instance's hash code. The
                    // handler is attached before `QueryPosition` is called, so results raised
                    // during the call reach `OrderService_OnPosition`.
                    this._isQuery = true;
                    string key = "tracker-" + GetHashCode().ToString();


                    PositionTrackerModule.WriteLog("[PositionTrack] query key:" + key, (int)NLoggerLevel.Debug);
                    PositionTrackerModule.OrderService.OnPosition += OrderService_OnPosition;
                    PositionTrackerModule.OrderService.QueryPosition("", "", "", null, key);
                }

                // Reomve 沒有部位的選項
                if (_mapSelect.Count > 0 && this.PositionLists != null)
                {
                    // Positions are matched by "Exchange.Product" against the selection keys.
                    // Unmatched keys are collected first and removed later on the UI dispatcher,
                    // since the collections are bound to the view.
                    List<string> removeList = new List<string>();
                    foreach (var position in this.PositionLists)
                    {
                        string tkey = position.Exchange + "." + position.Product;
                        if (!_mapSelect.ContainsKey(tkey))
                        {
                            removeList.Add(position.PositionKey);
                        }
                    }
                    if (removeList.Count > 0)
                    {
                        // The "ALL" row is looked up before dispatching, so the queued delegate
                        // removes entries from that same row.
                        var totalRow = SubTitleSummary.FirstOrDefault(p => p.Security == "ALL");
                        
                        view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                        {
                            foreach (var key in removeList)
                            {
                                RemoveDetail(key);
                                if(totalRow != null)
                                {
                                    // The total row keeps its own `Positions` list keyed by
                                    // position key, so entries are removed from it as well as from
                                    // the details.
                                    var removeRow = totalRow.Positions.FirstOrDefault(p => p.Key == key);
                                    if(removeRow != null)
                                        totalRow.Positions.Remove(removeRow);
                                }
                                
                            }
                            // Notifies the total row once, after all removals rather than per key.
                            if (totalRow != null)
                                totalRow.NotifyUpdate(this);
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                PositionTrackerModule.WriteLog(e.Message + Environment.NewLine + e.StackTrace, (int)NLoggerLevel.Error);
            }
        }

        /// <summary>
        /// Toggles the group row whose title is `sTitle` between expanded and collapsed. The work
        /// runs on a new thread under `_expandTitleLock`, and each collection change is marshalled
        /// synchronously with `Dispatcher.Invoke`, so the insert index stays valid between steps.
        /// </summary>
        public void expandTitle(string sTitle)
        {
            new Thread(() => { lock (_expandTitleLock) {
                try
                {
                    PositionSummary contractRow = null;
                    int nIdx = -1;
                    // Only the first row that both has the title and is a group row is used; month
                    // rows with the same title are ignored.
                    for (int i = 0; i < this.PositionSummariesByContract.Count; i++)
                    {
                        PositionSummary r = this.PositionSummariesByContract[i];
                        if (r.Title == sTitle && r.IsGroup)
                        {
                            nIdx = i;
                            contractRow = r;
                            break;
                        }
                    }
                    if (contractRow != null)
                    {
                        List<string> yms = null;
                        // Groups without cached months are left unchanged. Returning here leaves
                        // the lock block, which releases the lock.
                        if (_mapMonList.ContainsKey(contractRow.Section))
                        {
                            yms = _mapMonList[contractRow.Section];
                        }
                        else
                        {
                            return;
                        }
                        if (!contractRow.bIsExpanded)
                        {
                            List<PositionSummary> children = new List<PositionSummary>();
                            // Months are walked backwards and each is inserted at `nIdx + 1`, so
                            // they end up in list order. For example, [A,B,C] inserts C, then B
                            // above it, then A above B, giving A,B,C under the group.
                            for (int i = yms.Count - 1; i >= 0; i--)
                            {
                                string m = yms[i];
                                PositionData contract = new PositionData();
                                var subContractRow = new PositionSummary(contract, 1, m.Substring(2));
                                subContractRow.SymbolType = contractRow.SymbolType;
                                subContractRow.Security = contractRow.Security;
                                subContractRow.Section = m;
                                subContractRow.GroupName = contractRow.Section;
                                subContractRow.Exchange = contractRow.Exchange;
                                children.Add(subContractRow);
                                // `Invoke` blocks this thread until the UI thread has inserted the
                                // row, which keeps `nIdx + 1` pointing at the right position for
                                // the next insert.
                                Application.Current.Dispatcher.Invoke(() => {PositionSummariesByContract.Insert(nIdx + 1, subContractRow);});
                            }
                            contractRow.Children = children;
                            contractRow.bIsExpanded = true;
                            // Queues an update token and starts or resumes the grouping worker, so
                            // the new month rows get their figures.
                            UpdateGroupingSummaryQueue.Enqueue("update");
                            if (groupingSummary_Update == null)
                            {
                                groupingSummary_Update = new GroupingSummary_Update(this);
                                groupingSummary_Update.Start();
                            }
                            else
                            {
                                groupingSummary_Update.Resume();
                            }
                        }
                        else
                        {
                            // Collapsing removes as many rows directly below the group as there
                            // are months in the list, matching the count inserted on expansion.
                            contractRow.bIsExpanded = false;
                            contractRow.Children.Clear();
                            for (int i = 0; i < yms.Count; i++)
                            {
                                Application.Current.Dispatcher.Invoke(() => { PositionSummariesByContract.RemoveAt(nIdx + 1); });
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Errors from the background thread are logged through `logManager` because
                    // nothing awaits this thread.
                    PositionTrackerModule.logManager.Error(this, exception);
                }
            } }).Start();
        }
        /// <summary>
        /// Adds a key to the selection once; a key already present is ignored. Keys containing
        /// "Options.TWF.TX" or "Futures.TWF.MX" store their third dot segment (for example,
        /// "Futures.TWF.MX" stores "MX"). Other keys store the `Code` of `value` cast to
        /// `ClassificationsGroupInfo`.
        /// </summary>
        public void setSymbolCollect(string key, ClassTypeInfo value, string sName)
        {
            if (!_mapSelect.ContainsKey(key))
            {
                if (key.Contains("Options.TWF.TX"))
                {
                    _mapSelect[key] = key.Split('.')[2];
                }
                else if (key.Contains("Futures.TWF.MX"))
                {
                    _mapSelect[key] = key.Split('.')[2];
                }
                else 
                {
                    _mapSelect[key] = ((ClassificationsGroupInfo)value).Code;
                }

                // An empty `sName` falls back to the group's `Name`, which again requires `value`
                // to be a `ClassificationsGroupInfo`.
                if (Utility.IsNullOrEmpty(sName))
                {
                    _mapSelectName.Add(key, ((ClassificationsGroupInfo)value).Name);
                }
                else
                {
                    _mapSelectName.Add(key, sName);
                }

            }
        }

        /// <summary>
        /// Serializes the view's state as compact JSON. `Tag` is written only when non-empty.
        /// `SelKey`, `KeyMap` and `SelName` hold nested serialized strings. `SizeSetting` is
        /// "min,max" from the two toggle buttons, and `StartUpParam` is "1" only in All mode. Any
        /// exception yields an empty string.
        /// </summary>
        public string GetSettingString(string strTag)
        {
            try
            {
                JObject json = new JObject();
                if (!string.IsNullOrEmpty(strTag))
                    json["Tag"] = strTag;
                json["SelKey"] = Utility.SerializableToJson(this._mapSelect);
                json["KeyMap"] = Utility.SerializableToJson(this.view.selectKeyMap);
                json["SelName"] = Utility.SerializableToJson(this._mapSelectName);
                json["ActualHeight"] = $"{this.view.ActualHeight}";
                json["SizeSetting"] = $"{view.MinToggleButton.IsChecked},{view.MaxToggleButton.IsChecked}";
                if (this.view.m_PositionType == PositionTrackerView.PositionType.All)
                {
                    json["StartUpParam"] = "1";
                }
                return json.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                // The line number of the throwing frame is added to the log text.
                int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Error, this, e.Message + "  " + line + Environment.NewLine + e.StackTrace);
            }
            return string.Empty;
        }

        /// <summary>
        /// Restores state written by `GetSettingString`, or the older "#@#" form. `_mapSelect` and
        /// `view.selectKeyMap` are replaced by the stored values. With a non-empty selection the UI
        /// is rebuilt and `setSubTitle` runs; otherwise, when the position type is the default, the
        /// search mask is shown.
        /// </summary>
        public void SetSettingString(string setting)
        {
            try
            {
                JObject r = null;
                // 相容以前的 #@# 分隔
                if (setting.IndexOf("#@#") > 0)
                {
                    r = new JObject();
                    // In the older form, the first part is the selection and the optional second
                    // part is the names. A separator at index 0 is not treated as this form,
                    // because the test is `IndexOf > 0`.
                    string[] t = System.Text.RegularExpressions.Regex.Split(setting, @"#@#", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    r["SelKey"] = t[0];
                    if (t.Length > 1)
                    {
                        r["SelName"] = t[1];
                    }
                }
                else
                {
                    r = JsonConvert.DeserializeObject(setting) as JObject;
                }

                // 還原選取項目
                if (r["SelKey"] != null)
                {
                    this._mapSelect = Utility.DeserializableFromJson<ConcurrentDictionary<string, string>>(r["SelKey"].ToString());
                }
                if (r["KeyMap"] != null)
                {
                    this.view.selectKeyMap = Utility.DeserializableFromJson<Dictionary<string, string>>(r["KeyMap"].ToString());
                }
                // A missing or null selection becomes an empty dictionary, so the count check
                // below never sees null.
                if (this._mapSelect == null)
                {
                    this._mapSelect = new ConcurrentDictionary<string, string>();
                }

                if (this._mapSelect.Count > 0)
                {
                    this.view._FirstLoaded = true;

                    if (r["SelName"] != null)
                    {
                        this._mapSelectName = Utility.DeserializableFromJson<Dictionary<string, string>>(r["SelName"].ToString());
                        if (this._mapSelectName == null)
                        {
                            this._mapSelectName = new Dictionary<string, string>();
                        }

                        // With exactly one display name, that name becomes the view's `Tag`.
                        if (this._mapSelectName.Count == 1)
                        {
                            foreach (var item in this._mapSelectName)
                            {
                                this.view.Tag = item.Value;
                            }
                        }
                    }

                    if (r["SizeSetting"] != null)
                    {
                        if (r["ActualHeight"] != null)
                        {
                            this.view.m_ActualHeight = r["ActualHeight"].ToString();
                        }
                        // The minimize flag wins over maximize. "True,False" checks Min,
                        // "False,True" checks Max, and "False,False" changes neither.
                        string[] l = r["SizeSetting"].ToString().Split(',');
                        if (l[0] == "True")
                        {
                            this.view.MinToggleButton.IsChecked = true;
                        }
                        else if (l[1] == "True")
                        {
                            view.MaxToggleButton.IsChecked = true;
                        }
                    }

                    // `InitUI` runs before `setSubTitle`, so the subtitle rows are built after the
                    // UI has been initialised from the restored state.
                    InitUI();
                    setSubTitle();
                }
                else if (this.view.m_PositionType == default(PositionTrackerView.PositionType))
                {
                    this.view.mdiWindow.ShowSearchMask();
                }
            }
            catch (Exception e)
            {
                int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Error, this, e.Message + "  " + line + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Reports every symbol as existing, whatever is passed.
        /// </summary>
        public bool IsSymbolExist(string symbol)
        {
            return true;
        }

        #endregion

        #region command
        /// <summary>
        /// Gets the select all positions command.
        /// </summary>
        /// <value>
        /// The select all positions command.
        /// </value>
        public ICommand SelectAllCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                if (_selectAllCommand == null)
                    _selectAllCommand = new RelayCommand<object>(SelectAllPos, CanSelectAllPos);
                return _selectAllCommand;
            }
        }
        /// <summary>
        /// Indicates whether the select all positions command can be executed.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// Always <c>true</c>.
        /// </returns>
        private bool CanSelectAllPos(object obj)
        {
            return true;
        }

        /// <summary>
        /// Shows or hides all visible detail positions.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void SelectAllPos(object obj)
        {
            // The parameter's text is parsed as a bool. Text that does not parse leaves `b` false,
            // so such a parameter hides the rows.
            bool b;
            bool.TryParse(obj.ToString(), out b);

            // Only non-group rows with `IsVisibility` true change `IsShow`; group rows and hidden
            // rows keep their state.
            foreach (PositionData d in view.DetailGrid.Items)
            {
                if (d.IsGroup == false &&
                    d.IsVisibility == true)
                    d.IsShow = b;
            }
        }
        #endregion

        #region property
        public ObservableCollection<PositionData> PositionLists
        {
            get { return this._positionList; }
            set
            {
                // Skips assignment and notification when the same collection is set again.
                if (this._positionList == value)
                    return;

                // SetProperty assigns the field and raises the change notification.
                this.SetProperty(ref _positionList, value);
            }
        }

        public Visibility MonthVisibility
        {
            get { return _MonthVisibility; }
            set
            {
                if (_MonthVisibility == value)
                    return;
                SetProperty(ref _MonthVisibility, value);
                // Hiding the month section switches selection to the Detail tab, so a hidden tab
                // is not left selected.
                if (value !=  Visibility.Visible)
                {
                    this.DetailTabSelected = true;
                }
            }
        }

        public bool DetailTabSelected
        {
            get { return this._isDetail; }
            set
            {
                SetProperty(ref _isDetail, value);
            }
        }
        public bool MonthTabSelected
        {
            get { return this._isMonthGreeks; }
            set
            {
                SetProperty(ref _isMonthGreeks, value);
            }
        }
        public List<string> SubtitleList
        {
            get { return this._subtitleList; }
            set
            {
                SetProperty(ref _subtitleList, value);
            }
        }
        public List<TradingAccount> AccountList { get { return _accountList; } set { SetProperty(ref _accountList, value); } }
        /// <summary>
        /// Each change queues a token and starts or resumes the summary worker. `SummaryUpdate`
        /// drains the whole queue, so several quick changes lead to one refresh.
        /// </summary>
        public PositionSummary SubTitleSelectedSummary
        {
            get { return this._subTitleSelectedSummary; }
            set
            {
                SetProperty(ref _subTitleSelectedSummary, value);
                UpdateSummaryQueue.Enqueue("SummaryUpdate");

                if (summary_Update == null)
                {
                    summary_Update = new Summary_Update(this);
                    summary_Update.Start();
                }
                else
                {
                    summary_Update.Resume();
                }
                
                // 清空 subtotal 空選
                if (this.view.m_PositionType == PositionTrackerView.PositionType.All && this._subTitleSelectedSummary != null)
                {
                    SelectedSubTotalTitle = "";
                    this.view.SubtotalGrid.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Toggling this flag queues a subtotal recalculation and starts hedge quantity calculation
        /// for each row of `SubTitleSummaryView`. It also queues a grouping update, the same way
        /// `expandTitle` does.
        /// </summary>
        public bool DoNotCalcTodayExpirePosition
        {
            get { return _DoNotCalcTodayExpirePosition; }
            set
            {
                SetProperty(ref _DoNotCalcTodayExpirePosition, value);

                AddCalcSubTotalQueue(1);
                    foreach (var r in this.SubTitleSummaryView)
                    {
                        var ps = r as PositionSummary;
                        view.StartCalcHedgeQty(ps);
                    }

                UpdateGroupingSummaryQueue.Enqueue("update");
                if (groupingSummary_Update == null)
                {
                    groupingSummary_Update = new GroupingSummary_Update(this);
                    groupingSummary_Update.Start();
                }
                else
                {
                    groupingSummary_Update.Resume();
                }
            }
        }

        /// <summary>
        /// Waits 100 ms so that tokens arriving close together are gathered, empties the queue (the
        /// loop body is empty because `TryDequeue` does the work), then calls
        /// `OnSubTitleSelectedSummaryChanged` once.
        /// </summary>
        public void SummaryUpdate(object state)
        {
            try
            {
                Thread.Sleep(100);
                // 清除佇列
                string task;
                do
                {
                }
                while (UpdateSummaryQueue.TryDequeue(out task));

                OnSubTitleSelectedSummaryChanged();
            }
            catch (Exception e)
            {
                PositionTrackerModule.WriteLog(e.Message + Environment.NewLine + e.StackTrace, (int)NLoggerLevel.Error);
            }
        }

        public void MonthGreeksUpdate(object state)
        {
            try
            {
                System.Collections.Generic.Dictionary<string, string> task;
                // Each queued dictionary is processed in order. An empty dictionary is passed on
                // as null, and every subtitle row is notified after the queue is empty.
                while (UpdateMonthGreeksQueue.TryDequeue(out task))
                {
                    if (task.Count == 0)
                    {
                        DoUpdateMonthGreeks(null);
                    }
                    else
                    {
                        DoUpdateMonthGreeks(task);
                    }
                }
                if (SubTitleSummary != null)
                {
                    SubTitleSummary.ForEach(x =>
                    {
                        x.NotifyUpdate(this);
                    });
                }
            }
            catch (Exception e)
            {
                PositionTrackerModule.WriteLog(e.Message + Environment.NewLine + e.StackTrace, (int)NLoggerLevel.Error);
            }
        }

        /// <summary>
        /// Waits one second to gather tokens, then drains the queue. Any "clear" token clears every
        /// contract row; any other token triggers regrouping, row notification and a filter update.
        /// When both kinds are queued, clearing runs first.
        /// </summary>
        public void GroupingSummaryUpdate(object state)
        {
            try
            {
                Thread.Sleep(1000);
                bool bClear = false;
                bool bSummary = false;
                
                while (UpdateGroupingSummaryQueue.TryDequeue(out string taskX))
                {
                    if (taskX == "clear")
                    {
                        bClear = true;
                    }
                    else
                    {
                        bSummary = true;
                    }
                }
                if (bClear)
                {
                    PositionSummariesByContract.ForEach(x =>
                    {
                        x.ClearAll(this);
                    });
                }

                if (bSummary)
                {
                    DoContractGroupingSummary2(false);
                    SubTitleSummary.ForEach(x =>
                    {
                        x.NotifyUpdate(this);
                    });
                    FilterUpdate(true, false);
                }
            }
            catch (Exception e)
            {
                PositionTrackerModule.WriteLog(e.Message + Environment.NewLine + e.StackTrace, (int)NLoggerLevel.Error);
            }
        }

        /// <summary>
        /// `SubTitleSummary` and `PositionSummariesByContract` expose the same backing collection,
        /// so rows added through one appear in the other.
        /// </summary>
        public ObservableCollection<PositionSummary> SubTitleSummary => _positionSummariesByContract;
        public ObservableCollection<PositionSummary> SubTitleSummary_total => _positionSummariesByContract_total;
        public ObservableCollection<PositionSummary> SubTitleSummary2 => _positionSummariesByType;
        /// <summary>
        /// Unlike the other subtitle collections, this one is a collection view over the summaries
        /// grouped by type. Code enumerating it sees the view's current ordering and filtering
        /// rather than the raw collection.
        /// </summary>
        public ListCollectionView SubTitleSummaryView => _positionSummariesByTypeView;

        /// <summary>
        /// Gets or sets the positions by contract.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<PositionSummary> PositionSummariesByContract
        {
            get { return _positionSummariesByContract; }
            set
            {
                // As with the other collection properties, setting the same instance again raises
                // no change notification.
                if (_positionSummariesByContract == value)
                    return;
                SetProperty(ref _positionSummariesByContract, value);
            }
        }

        /// <summary>
        /// Gets or sets the positions
        /// </summary>
        public ObservableCollection<PositionSummary> PositionSummariesByContract_total
        {
            get { return _positionSummariesByContract_total; }
            set
            {
                if (_positionSummariesByContract_total == value)
                    return;
                SetProperty(ref _positionSummariesByContract_total, value);
            }
        }

        /// <summary>
        /// Gets or sets the positions by month.
        /// </summary>
        public ObservableCollection<PositionSummary> MonthGreekSummaries
        {
            get { return _positionSummariesByMonth; }
            set
            {
                if (_positionSummariesByMonth == value)
                    return;

                SetProperty(ref _positionSummariesByMonth, value);
            }
        }


        public bool IsHideNoPos
        {
            get { return this._isHideNoPos; }
            set
            {
                SetProperty(ref _isHideNoPos, value);
            }
        }
        public bool IsSingle
        {
            get { return this._isSingle; }
            set
            {
                SetProperty(ref _isSingle, value);
            }
        }
        public bool IsExpendColumnVisibility
        {
            get { return this._isExpendColumnVisibility; }
            set
            {
                SetProperty(ref _isExpendColumnVisibility, value);
            }
        }
        #endregion
    }
}
