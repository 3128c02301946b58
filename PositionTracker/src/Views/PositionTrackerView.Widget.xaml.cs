/*
 * Part of the PositionTrackerView widget class that handles event-platform messages and the widget
 * host interfaces. SetChannelId subscribes three handlers: OnEventPlatformMessage on the platform
 * fetched by this widget's channel Guid, SummaryPositionGreeksUpdate on the PositionService
 * platform, and FilterAccount on the FilterAccount platform. Dispose removes those subscriptions
 * along with the grid and image handlers. OnEventPlatformMessage and SetNewTabParameter both turn
 * a list of ClassTypeInfo into symbol collections on the view model, fill selectKeyMap and tag the
 * widget. Either one sets _FirstLoaded, after which add-tab requests open new tabs through
 * mdiWindow instead of reloading this view. SummaryPositionGreeksUpdate rebuilds mapMonthGreeks,
 * keyed by account and month, and then feeds the view model's update queues.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PositionTracker.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Util = TCoreAPI.Util;
using static I4Framework.Define;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;

#endregion Using Directives

namespace PositionTracker.Views
{
    /// <summary>
    /// PositionTrackerView 的互動邏輯
    /// </summary>
    public partial class PositionTrackerView : UserControl, INotifyPropertyChanged, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget, IMasterOpenWidget
    {
        #region EventPlatform

        /// <summary>
        /// 商品選取與帳號篩選訊息處理
        /// </summary>
        /// <param name="obj"></param>
        private void OnEventPlatformMessage(object obj)
        {
            // Only messages carrying this widget's channel Guid are handled; any message whose
            // Guid differs from GetChannelId, or that is not an EventPlatformArgs, falls through
            // and nothing happens.
            if (obj is EventPlatformArgs argsfirst && argsfirst.Guid == GetChannelId())
            {
                EventPlatformChannelEnum channel = argsfirst.EventPlatformChannel;
                switch (channel)
                {
                    // The whole message object goes to FilterAccount, the same handler that
                    // SetChannelId subscribes directly to the FilterAccount platform.
                    case EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                        FilterAccount(obj);
                        break;
                    case EventPlatformChannelEnum.AddNewTab:
                        PositionTrackerModule.WriteLog("[ClassTypeInfoSelected] [" + this.GetHashCode() + "] ", (int)NLoggerLevel.Info);
                        // Only AddNewTabEventPlatformArgs can carry the add-tab flag; any other
                        // args type counts as false, so its list is loaded into this view instead
                        // of opening tabs.
                        bool bAddNewTab = (obj is AddNewTabEventPlatformArgs) ? ((AddNewTabEventPlatformArgs)obj).IsAddNewTab : false;
                        // isMergeTab is overwritten on every AddNewTab message, before
                        // any branching, so everything below sees the value carried by the current
                        // message.
                        isMergeTab = (obj is AddNewTabEventPlatformArgs) ? ((AddNewTabEventPlatformArgs)obj).IsMergeTab : false;
                        // The merge choice is persisted in UserSetting.ini under the application
                        // root, written with this.Session and the key IsMergeTab as "1" or "0".
                        // The stored value therefore depends on Session, which the all-positions
                        // startup switches to a different name.
                        string s_userSetting = Prop.AppRootPath + @"UserSetting.ini";
                        Util.WriteString(this.Session, "IsMergeTab", isMergeTab ? "1" : "0", s_userSetting, "utf-8");
                        // Once the view has loaded its first selection (_FirstLoaded), an add-tab
                        // request opens new tabs and leaves this view's content alone. Otherwise a
                        // List<ClassTypeInfo> in Args is loaded into this view by the else-if
                        // branch below.
                        if (bAddNewTab && this._FirstLoaded)
                        {
                            // This branch accepts any IList<ClassTypeInfo>, while the loading
                            // branch below needs an actual List<ClassTypeInfo>. If Args is
                            // neither, the message does nothing beyond persisting the merge flag.
                            if (argsfirst.Args is IList<ClassTypeInfo> classType)
                            {
                                // Merged mode, or a single class, opens one tab holding the whole
                                // list. Unmerged with several classes opens one tab per class,
                                // each with a one-element list; for example, three classes produce
                                // three AddTab calls.
                                if (isMergeTab || classType.Count == 1)
                                {
                                    this.mdiWindow.AddTab(classType, "", true);
                                }
                                else
                                {
                                    for (int mergeIndex = 0; mergeIndex < classType.Count; mergeIndex++)
                                    {
                                        List<ClassTypeInfo> list_option = new List<ClassTypeInfo>();
                                        list_option.Add(classType[mergeIndex]);
                                        this.mdiWindow.AddTab(list_option, "", true);
                                    }
                                }
                            }
                        }
                        else if (argsfirst.Args is List<ClassTypeInfo> selectClass)
                        {
                            // Setting _FirstLoaded here routes the next AddNewTab message that has
                            // IsAddNewTab true into the tab-opening branch above.
                            this._FirstLoaded = true;
                            if (isMergeTab)
                            {
                                // dicResult serves only as a seen-set, so that each monitor symbol
                                // is added to ListSymbol once.
                                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                                List<string> ListSymbol = new List<string>();

                                // A single class is loaded in full, registering every distinct
                                // product found in its symbols. Several classes register only one
                                // product each, in the loop further down.
                                if (selectClass.Count == 1)
                                {
                                    // SymbolType Operations is reported as Otc. The key joins
                                    // type, exchange code and class code with dots; for example,
                                    // type Futures, exchange "X" and code "Y" give "Futures.X.Y".
                                    string type = (selectClass[0].SymbolType == SymbolType.Operations) ? SymbolType.Otc.ToString() : selectClass[0].SymbolType.ToString();
                                    string key = type + "." + selectClass[0].ExchangeInfo.Code + "." + selectClass[0].Code;
                                    string keyDefault = "";
                                    if (selectClass[0].SymbolInfoHashSet.Count > 0)
                                    {
                                        // selectKeyMap[key] gets the third and fourth
                                        // dot-separated fields of the first symbol's underlying;
                                        // for example, "A.B.C.D.E" gives "C.D". With three or
                                        // fewer fields, nothing is written and any earlier entry
                                        // for key stays.
                                        string selectDefault = Util.GetUnderlying(PositionTrackerModule.GetFirstSymbol(selectClass[0]));
                                        if (selectDefault.Split('.').Length > 3)
                                        {
                                            string defaultselect = selectDefault.Split('.')[2] + "." + selectDefault.Split('.')[3];
                                            this.selectKeyMap[key] = defaultselect;
                                        }
                                    }
                                    if (selectClass[0].SymbolInfoHashSet.Count > 0)
                                    {
                                        // For TX options, one collection is registered per
                                        // distinct fourth field across all of the class's symbols,
                                        // named "Options.TWF." plus that field. Each uses the ICM
                                        // name of the first symbol that produced it, and
                                        // list_istSysSymbol stops repeats. Every symbol here is
                                        // expected to have at least four dot-separated parts.
                                        if (PositionTrackerModule.GetFirstSymbol(selectClass[0]).Contains("TC.O.TWF.TX"))
                                        {
                                            if (selectClass[0].SymbolInfoHashSet.Count > 0)
                                            {
                                                List<string> list_istSysSymbol = new List<string>();
                                                foreach (SymbolInfoBase nSymbol in selectClass[0].SymbolInfoHashSet)
                                                {
                                                    string strList = "Options.TWF." + nSymbol.Symbol.Split('.')[3];
                                                    if (!list_istSysSymbol.Contains(strList))
                                                    {
                                                        list_istSysSymbol.Add(strList);
                                                        this.viewModel.setSymbolCollect(strList, selectClass[0], GetIcmName(nSymbol.Symbol));
                                                    }
                                                }
                                            }
                                        }
                                        else if (PositionTrackerModule.GetFirstSymbol(selectClass[0]).Contains("TC.F.TWF.MX"))
                                        {
                                            if (selectClass[0].SymbolInfoHashSet.Count > 0)
                                            {
                                                List<string> list_istSysSymbol = new List<string>();
                                                foreach (SymbolInfoBase nSymbol in selectClass[0].SymbolInfoHashSet)
                                                {
                                                    string strList = "Futures.TWF." + nSymbol.Symbol.Split('.')[3];
                                                    if (!list_istSysSymbol.Contains(strList))
                                                    {
                                                        list_istSysSymbol.Add(strList);
                                                        this.viewModel.setSymbolCollect(strList, selectClass[0], GetIcmName(nSymbol.Symbol));
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other product gets a single collection under
                                            // key, with the ICM name of the first symbol as its
                                            // default. This is the only branch that fills
                                            // keyDefault.
                                            keyDefault = GetIcmName(PositionTrackerModule.GetFirstSymbol(selectClass[0]));
                                            this.viewModel.setSymbolCollect(key, selectClass[0], keyDefault);
                                        }
                                    }
                                    // The view model UI is initialised only after every collection
                                    // has been registered. The return skips the multi-class loop
                                    // below.
                                    this.viewModel.InitUI();
                                    this.viewModel.setSubTitle();
                                    SetTag(selectClass[0].Name);
                                    return;
                                }

                                // Several merged classes load into this one view. Each class
                                // contributes at most one collection, and the monitor symbols
                                // decide whether the view gets a tag.
                                for (int i = 0; i < selectClass.Count; i++)
                                {
                                    PositionTrackerModule.WriteLog($@"[OnEventPlatformMessage]{selectClass[i].Name}, {selectClass[i].Code}, {selectClass[i].ClissifyName}, {selectClass[i].ExchangeInfo.Code}", (int)NLoggerLevel.Debug);

                                    string type = (selectClass[i].SymbolType == SymbolType.Operations) ? SymbolType.Otc.ToString() : selectClass[i].SymbolType.ToString();
                                    string key = type + "." + selectClass[i].ExchangeInfo.Code + "." + selectClass[i].Code;

                                    if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                    {
                                        string selectDefault = Util.GetUnderlying(PositionTrackerModule.GetFirstSymbol(selectClass[i]));
                                        if (selectDefault.Split('.').Length > 3)
                                        {
                                            string defaultselect = selectDefault.Split('.')[2] + "." + selectDefault.Split('.')[3];
                                            this.selectKeyMap[key] = defaultselect;
                                        }
                                    }

                                    string keyDefault = "";
                                    if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                    {
                                        if (PositionTrackerModule.GetFirstSymbol(selectClass[i]).Contains("TC.O.TWF.TX"))
                                        {
                                            if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                            {
                                                // Unlike the single-class path, only the TXO product
                                                // is registered here, from the first symbol whose
                                                // fourth field is TXO. If no symbol matches, the
                                                // class registers nothing.
                                                foreach (SymbolInfoBase nSymbol in selectClass[i].SymbolInfoHashSet)
                                                {
                                                    string strList = "Options.TWF." + nSymbol.Symbol.Split('.')[3];
                                                    if (strList == "Options.TWF.TXO")
                                                    {
                                                        this.viewModel.setSymbolCollect(strList, selectClass[i], GetIcmName(nSymbol.Symbol));
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else if (PositionTrackerModule.GetFirstSymbol(selectClass[i]).Contains("TC.F.TWF.MX"))
                                        {
                                            if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                            {
                                                foreach (SymbolInfoBase nSymbol in selectClass[i].SymbolInfoHashSet)
                                                {
                                                    string strList = "Futures.TWF." + nSymbol.Symbol.Split('.')[3];
                                                    // Likewise only MXF is registered, from the first
                                                    // symbol that matches; the loop then breaks.
                                                    if (strList == "Futures.TWF.MXF")
                                                    {
                                                        this.viewModel.setSymbolCollect(strList, selectClass[i], GetIcmName(nSymbol.Symbol));
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            keyDefault = GetIcmName(PositionTrackerModule.GetFirstSymbol(selectClass[i]));
                                            this.viewModel.setSymbolCollect(key, selectClass[i], keyDefault);
                                        }
                                    }

                                    // Commodity classes monitor the ICM name of the first symbol's
                                    // underlying, or the class name when the class has no symbols.
                                    // Other types use keyDefault. keyDefault is still empty for TX
                                    // options, MX futures and symbol-less classes, so those fall
                                    // back to the class name.
                                    if (type == SymbolType.Commodity.ToString())
                                    {
                                        if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                        {
                                            _sMonitorSymbol = GetIcmName(Util.GetSingleInstrumentInfo("Underlying", PositionTrackerModule.GetFirstSymbol(selectClass[i])));
                                        }
                                        else
                                        {
                                            _sMonitorSymbol = selectClass[i].Name;
                                        }
                                    }
                                    else
                                    {
                                        if (!Utility.IsNullOrEmpty(keyDefault))
                                        {
                                            _sMonitorSymbol = keyDefault;
                                        }
                                        else
                                        {
                                            _sMonitorSymbol = selectClass[i].Name;
                                        }
                                    }
                                    // _sMonitorSymbol is a field, so after the loop it holds the
                                    // value from the last class. ListSymbol keeps each distinct
                                    // value once, in order.
                                    if (!dicResult.ContainsKey(_sMonitorSymbol))
                                    {
                                        ListSymbol.Add(_sMonitorSymbol);
                                        dicResult.Add(_sMonitorSymbol, _sMonitorSymbol);
                                    }
                                }
                                this.viewModel.InitUI();
                                this.viewModel.setSubTitle();
                                // The tag is set only when every class resolves to the same
                                // monitor symbol, for example two classes that both resolve to one
                                // underlying. With two or more distinct symbols, SetTag is not
                                // called.
                                if (ListSymbol.Count == 1)
                                {
                                    SetTag(ListSymbol[0]);
                                }
                            }
                            else
                            {
                                // In unmerged mode, only the first class loads into this view.
                                // Each further class is opened in its own tab as a one-element
                                // list.
                                for (int i = 0; i < selectClass.Count; i++)
                                {
                                    PositionTrackerModule.WriteLog($@"[OnEventPlatformMessage]{selectClass[i].Name}, {selectClass[i].Code}, {selectClass[i].ClissifyName}, {selectClass[i].ExchangeInfo.Code}", (int)NLoggerLevel.Debug);
                                    // The first class goes through the same steps as the
                                    // single-class merged path, including the per-product TX and
                                    // MX registration, but there is no return, so the loop
                                    // continues.
                                    if (i == 0)
                                    {
                                        string type = (selectClass[i].SymbolType == SymbolType.Operations) ? SymbolType.Otc.ToString() : selectClass[i].SymbolType.ToString();
                                        string key = type + "." + selectClass[i].ExchangeInfo.Code + "." + selectClass[i].Code;
                                        string keyDefault = "";
                                        if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                        {
                                            string selectDefault = Util.GetUnderlying(PositionTrackerModule.GetFirstSymbol(selectClass[i]));
                                            if (selectDefault.Split('.').Length > 3)
                                            {
                                                string defaultselect = selectDefault.Split('.')[2] + "." + selectDefault.Split('.')[3];
                                                this.selectKeyMap[key] = defaultselect;
                                            }
                                        }
                                        if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                        {
                                            if (PositionTrackerModule.GetFirstSymbol(selectClass[i]).Contains("TC.O.TWF.TX"))
                                            {
                                                if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                                {
                                                    List<string> list_istSysSymbol = new List<string>();
                                                    foreach (SymbolInfoBase nSymbol in selectClass[i].SymbolInfoHashSet)
                                                    {
                                                        string strList = "Options.TWF." + nSymbol.Symbol.Split('.')[3];
                                                        if (!list_istSysSymbol.Contains(strList))
                                                        {
                                                            list_istSysSymbol.Add(strList);
                                                            this.viewModel.setSymbolCollect(strList, selectClass[i], GetIcmName(nSymbol.Symbol));
                                                        }
                                                    }
                                                }
                                            }
                                            else if (PositionTrackerModule.GetFirstSymbol(selectClass[i]).Contains("TC.F.TWF.MX"))
                                            {
                                                if (selectClass[i].SymbolInfoHashSet.Count > 0)
                                                {
                                                    List<string> list_istSysSymbol = new List<string>();
                                                    foreach (SymbolInfoBase nSymbol in selectClass[i].SymbolInfoHashSet)
                                                    {
                                                        string strList = "Futures.TWF." + nSymbol.Symbol.Split('.')[3];
                                                        if (!list_istSysSymbol.Contains(strList))
                                                        {
                                                            list_istSysSymbol.Add(strList);
                                                            this.viewModel.setSymbolCollect(strList, selectClass[i], GetIcmName(nSymbol.Symbol));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                keyDefault = GetIcmName(PositionTrackerModule.GetFirstSymbol(selectClass[i]));
                                                this.viewModel.setSymbolCollect(key, selectClass[i], keyDefault);
                                            }
                                        }
                                        // InitUI, setSubTitle and SetTag run for the first class
                                        // before any of the remaining classes are handed to
                                        // AddTab.
                                        this.viewModel.InitUI();
                                        this.viewModel.setSubTitle();
                                        SetTag(selectClass[i].Name);
                                    }
                                    else
                                    {
                                        // Each extra class gets its own list, so every new tab
                                        // loads exactly one class.
                                        List<ClassTypeInfo> list_option = new List<ClassTypeInfo>();
                                        list_option.Add(selectClass[i]);
                                        this.mdiWindow.AddTab(list_option, "", true);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Accepts either a (session, account, summary) tuple or an (account, summary) tuple; the
        /// two-item form keeps the default session "All". Any other payload leaves accountNo empty
        /// and is ignored. Exceptions are logged through Func.SystemLogger and not rethrown.
        /// </summary>
        private void SummaryPositionGreeksUpdate(object obj)
        {
            try
            {
                string accountNo = "";
                string session = "All";
                UnderlyingSumPosGreeks _underlyingSumPosGreeks = null;
                if (obj is Tuple<string, string, UnderlyingSumPosGreeks> arags)
                {
                    session = arags.Item1;
                    accountNo = arags.Item2;
                    _underlyingSumPosGreeks = arags.Item3;
                }
                else if (obj is Tuple<string, UnderlyingSumPosGreeks> arags2)
                {
                    accountNo = arags2.Item1;
                    _underlyingSumPosGreeks = arags2.Item2;
                }
                // Nothing happens without an account number and a summary. An empty dctSummmary
                // returns before Clear, so the previously stored month Greeks stay in place.
                if (accountNo.Length > 0 && _underlyingSumPosGreeks != null)
                {
                    if (_underlyingSumPosGreeks.dctSummmary.Count() == 0)
                    {
                        return;
                    }
                    // Clear replaces the whole map, so only the months of the account in the
                    // latest message remain. Keys take the form account-month; for example,
                    // account "123" with month key "M1" gives "123-M1".
                    mapMonthGreeks.Clear();
                    // An empty session, which only the three-item tuple can supply, skips filling.
                    // The map then stays empty, so updateMonthGreeks is not called, but the
                    // grouping and subtotal steps below still run.
                    if (session.Length > 0)
                    {
                        foreach (var month in _underlyingSumPosGreeks.dctSummmary.Keys)
                        {
                            string key = string.Format("{0}-{1}", accountNo, month);
                            mapMonthGreeks[key] = _underlyingSumPosGreeks.dctSummmary[month];
                        }
                    }
                    if (mapMonthGreeks.Count() > 0)
                    {
                        // The month update runs only when at least one account-month entry was
                        // written.
                        viewModel.updateMonthGreeks(session, true);
                    }
                    // An "update" marker is queued first, and then the grouping worker is resumed
                    // if it exists, so the queue already holds the work when the worker runs. A
                    // subtotal recalculation is queued afterwards.
                    viewModel.UpdateGroupingSummaryQueue.Enqueue("update");
                    if (viewModel.groupingSummary_Update != null)
                    {
                        viewModel.groupingSummary_Update.Resume();
                    }
                    viewModel.AddCalcSubTotalQueue(1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, $@"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
        #endregion EventPlatform

        #region IMasterWidget介面實作與滑鼠按鍵相關、事件處理
        /// <summary>
        /// 取得MdiWindow物件
        /// </summary>
        public IMdiWindow MdiWindow
        {
            get
            {
                // Returns whatever SetMdiWindow stored last; this is null until it has been
                // called.
                return mdiWindow;
            }
        }

        /// <summary>
        /// 取得Widget的Guid
        /// </summary>
        /// <returns>Guid</returns>
        /// <see cref="IChannelObject#GetChannelId()"/>
        public Guid GetChannelId()
        {
            return this.channel;
        }

        /// <summary>
        /// 設定Widget的Guid
        /// </summary>
        /// <param name="channel">Guid</param>
        /// <see cref="IChannelObject#SetChannelId(Guid)"/>
        public void SetChannelId(Guid channel)
        {
            // The Guid is stored before the platform is fetched, so OnEventPlatformMessage's Guid
            // check compares against the new channel as soon as messages arrive.
            this.channel = channel;

            // Each handler is removed from the previous platform object before resubscribing, so
            // calling SetChannelId again does not leave a second subscription behind.
            if (this.eventPlatform != null)
                this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            // The channel platform is fetched by the Guid's string form, so widgets with different
            // Guids get different platforms. PositionService and FilterAccount are fetched by enum
            // value.
            this.eventPlatform = PositionTrackerModule.EventPlatform.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(OnEventPlatformMessage);

            if (this.eventPlatformPositionService != null)
                this.eventPlatformPositionService.Unsubscribe(this.SummaryPositionGreeksUpdate);
            this.eventPlatformPositionService = PositionTrackerModule.EventPlatform.FetchEventPlatform(EventPlatformChannelEnum.PositionService);
            this.eventPlatformPositionService.Subscribe(this.SummaryPositionGreeksUpdate);
            if (this.eventPlatformFilterAccount != null)
                this.eventPlatformFilterAccount.Unsubscribe(FilterAccount);
            this.eventPlatformFilterAccount = PositionTrackerModule.EventPlatform.FetchEventPlatform(EventPlatformChannelEnum.FilterAccount);
            // FilterAccount is thus reachable two ways: directly from this platform, and through
            // the EventPlatformChannel_FilterAccount case in OnEventPlatformMessage.
            eventPlatformFilterAccount.Subscribe(FilterAccount);
        }

        /// <summary>
        /// 設定MdiWindow物件
        /// </summary>
        /// <param name="mdiWindow">IMdiWindow介面型態</param>
        /// <see cref="IWidget#SetMdiWindow(IMdiWindow)"/>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            // The stored window is the one OnEventPlatformMessage later uses for AddTab, so it has
            // to be set before an add-tab message arrives.
            this.mdiWindow = mdiWindow;
        }

        /// <summary>
        /// 新分頁設定參數
        /// </summary>
        /// <param name="mdiWindow">Guid </param>
        /// <param name="parameter">參數物件</param>
        /// <see cref="IAddNewTabWidget#SetNewTabParameter(IMdiWindow, Object)"/>
        public void SetNewTabParameter(IMdiWindow mdiWindow, Object parameter)
        {
            try
            {
                // StartUpParam "1" switches this widget to the all-positions mode. It changes the
                // Session name (also the section used when the merge flag is saved), removes the
                // hide-no-position-month menu item, shows the hedge button and sets m_PositionType
                // to All. The control changes go through sync.Send.
                if (mdiWindow.StartUpParam == "1")
                {
                    this.Session = "PositionTracker_AllPosition";
                    sync.Send((object param) =>
                    {
                        list_menuItem.Remove(item_hideNoPosMonth);
                        this.btn_hedge.Visibility = Visibility.Visible;
                    }, null);
                    this.m_PositionType = PositionType.All;
                }
                // A parameter that is not a List<ClassTypeInfo> loads nothing; any all-positions
                // switch above still applies.
                List<ClassTypeInfo> classinfo = parameter as List<ClassTypeInfo>;
                if (classinfo != null)
                {
                    List<string> ListSymbol = new List<string>();
                    Dictionary<string, string> dicResult = new Dictionary<string, string>();
                    if (classinfo != null)
                    {
                        // As in the message handler, this marks the view as loaded, so later
                        // add-tab requests open new tabs.
                        this._FirstLoaded = true;
                        // Follows the single-class path of OnEventPlatformMessage with two
                        // differences: there is no MX futures branch, so MX classes take the
                        // generic key path, and setSubTitle is not called.
                        if (classinfo.Count == 1)
                        {
                            // Builds the same type.exchange.code key as the message handler, with
                            // Operations mapped to Otc.
                            string type = (classinfo[0].SymbolType == SymbolType.Operations) ? SymbolType.Otc.ToString() : classinfo[0].SymbolType.ToString();
                            string key = type + "." + classinfo[0].ExchangeInfo.Code + "." + classinfo[0].Code;

                            string keyDefault = "";
                            if (classinfo[0].SymbolInfoHashSet.Count > 0)
                            {
                                // Fills selectKeyMap from the third and fourth fields of the first
                                // symbol's underlying, only when it has more than three fields.
                                string selectDefault = Util.GetUnderlying(PositionTrackerModule.GetFirstSymbol(classinfo[0]));
                                if (selectDefault.Split('.').Length > 3)
                                {
                                    string defaultselect = selectDefault.Split('.')[2] + "." + selectDefault.Split('.')[3];
                                    this.selectKeyMap[key] = defaultselect;
                                }
                            }
                            if (classinfo[0].SymbolInfoHashSet.Count > 0)
                            {
                                // A TX option class registers one collection per distinct
                                // "Options.TWF." product found in its symbols.
                                if (PositionTrackerModule.GetFirstSymbol(classinfo[0]).Contains("TC.O.TWF.TX"))
                                {
                                    if (classinfo[0].SymbolInfoHashSet.Count > 0)
                                    {
                                        List<string> list_istSysSymbol = new List<string>();
                                        foreach (SymbolInfoBase nSymbol in classinfo[0].SymbolInfoHashSet)
                                        {
                                            string strList = "Options.TWF." + nSymbol.Symbol.Split('.')[3];
                                            if (!list_istSysSymbol.Contains(strList))
                                            {
                                                list_istSysSymbol.Add(strList);
                                                this.viewModel.setSymbolCollect(strList, classinfo[0], GetIcmName(nSymbol.Symbol));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // All other classes with symbols register one collection under
                                    // key, using the first symbol's ICM name as the default.
                                    keyDefault = GetIcmName(PositionTrackerModule.GetFirstSymbol(classinfo[0]));
                                    this.viewModel.setSymbolCollect(key, classinfo[0], keyDefault);
                                }
                            }
                            this.viewModel.InitUI();
                            SetTag(classinfo[0].Name);
                        }
                        else
                        {
                            // Several classes are always loaded into this one view here, whatever
                            // isMergeTab holds. The merged-mode logic is reused, except that there
                            // is no MX branch.
                            for (int i = 0; i < classinfo.Count; i++)
                            {
                                PositionTrackerModule.WriteLog($@"[OnEventPlatformMessage]{classinfo[i].Name}, {classinfo[i].Code}, {classinfo[i].ClissifyName}, {classinfo[i].ExchangeInfo.Code}", (int)NLoggerLevel.Debug);

                                string type = (classinfo[i].SymbolType == SymbolType.Operations) ? SymbolType.Otc.ToString() : classinfo[i].SymbolType.ToString();
                                string key = type + "." + classinfo[i].ExchangeInfo.Code + "." + classinfo[i].Code;

                                if (classinfo[i].SymbolInfoHashSet.Count > 0)
                                {
                                    string selectDefault = Util.GetUnderlying(PositionTrackerModule.GetFirstSymbol(classinfo[i]));
                                    if (selectDefault.Split('.').Length > 3)
                                    {
                                        string defaultselect = selectDefault.Split('.')[2] + "." + selectDefault.Split('.')[3];
                                        this.selectKeyMap[key] = defaultselect;
                                    }
                                }

                                string keyDefault = "";
                                if (classinfo[i].SymbolInfoHashSet.Count > 0)
                                {
                                    if (PositionTrackerModule.GetFirstSymbol(classinfo[i]).Contains("TC.O.TWF.TX"))
                                    {
                                        if (classinfo[i].SymbolInfoHashSet.Count > 0)
                                        {
                                            List<string> list_istSysSymbol = new List<string>();
                                            foreach (SymbolInfoBase nSymbol in classinfo[i].SymbolInfoHashSet)
                                            {
                                                string strList = "Options.TWF." + nSymbol.Symbol.Split('.')[3];
                                                // Only the TXO product is registered for a TX option
                                                // class, from the first matching symbol.
                                                if (strList == "Options.TWF.TXO")
                                                {
                                                    this.viewModel.setSymbolCollect(strList, classinfo[i], GetIcmName(nSymbol.Symbol));
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        keyDefault = GetIcmName(PositionTrackerModule.GetFirstSymbol(classinfo[i]));
                                        this.viewModel.setSymbolCollect(key, classinfo[i], keyDefault);
                                    }
                                }

                                // The monitor symbol follows the same rules as the merged loop:
                                // Commodity uses the underlying's ICM name or the class name;
                                // other types use keyDefault or the class name.
                                if (type == SymbolType.Commodity.ToString())
                                {
                                    if (classinfo[i].SymbolInfoHashSet.Count > 0)
                                    {
                                        _sMonitorSymbol = GetIcmName(Util.GetSingleInstrumentInfo("Underlying", PositionTrackerModule.GetFirstSymbol(classinfo[i])));
                                    }
                                    else
                                    {
                                        _sMonitorSymbol = classinfo[i].Name;
                                    }
                                }
                                else
                                {
                                    if (!Utility.IsNullOrEmpty(keyDefault))
                                    {
                                        _sMonitorSymbol = keyDefault;
                                    }
                                    else
                                    {
                                        _sMonitorSymbol = classinfo[i].Name;
                                    }
                                }
                                // Duplicate monitor symbols are skipped, so ListSymbol counts the
                                // distinct values.
                                if (!dicResult.ContainsKey(_sMonitorSymbol))
                                {
                                    ListSymbol.Add(_sMonitorSymbol);
                                    dicResult.Add(_sMonitorSymbol, _sMonitorSymbol);
                                }
                            }
                            // The UI is initialised once after all classes are registered. The tag
                            // is set only when exactly one distinct monitor symbol resulted.
                            this.viewModel.InitUI();
                            if (ListSymbol.Count == 1)
                            {
                                SetTag(ListSymbol[0]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during setup is logged through Func.SystemLogger and not rethrown,
                // so the tab stays open with whatever was registered before the failure.
                Func.SystemLogger(LogStatus.ERROR, this, $@"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// 開啟Widget設定參數
        /// </summary>
        /// <param name="openWidgetEventPlatformArgs">開啟參數</param>
        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // Same all-positions switch as in SetNewTabParameter, but for widgets opened through
            // OpenWidgetEventPlatformArgs. Here the position type and Session are set before the
            // control changes.
            if (openWidgetEventPlatformArgs.StartUpParam == "1")
            {
                this.m_PositionType = PositionType.All;
                this.Session = "PositionTracker_AllPosition";
                sync.Send((object param) =>
                {
                    list_menuItem.Remove(item_hideNoPosMonth);
                    this.btn_hedge.Visibility = Visibility.Visible;
                }, null);
            }
        }

        /// <summary>
        /// 取得設定字串
        /// </summary>
        /// <returns>設定字串</returns>
        /// <see cref="IMasterWidget#GetSettingString()"/>
        public string GetSettingString()
        {
            // The setting string is built from this.Tag.ToString(), so Tag must be non-null by the
            // time the host asks for settings.
            return viewModel.GetSettingString(this.Tag.ToString()); ;
        }

        public void Dispose()
        {
            // Teardown first unregisters the four reset messages, then clears
            // PositionTrackerEventPlatform and drops the three platform subscriptions. After that
            // it disposes the view model and detaches the grid and image handlers.
            Func.UnRegisterMessage(this, "PositionTracker_ResetToTotalDefault");
            Func.UnRegisterMessage(this, "PositionTracker_ResetToSubTotalDefault");
            Func.UnRegisterMessage(this, "PositionTracker_ResetToDefault");
            Func.UnRegisterMessage(this, "PositionTracker_ResetToMonthDefault");

            this.PositionTrackerEventPlatform = null;

            // The null-conditional calls let Dispose run even if SetChannelId was never called and
            // no platform was fetched.
            this.eventPlatform?.Unsubscribe(OnEventPlatformMessage);
            this.eventPlatformPositionService?.Unsubscribe(SummaryPositionGreeksUpdate);
            this.eventPlatformFilterAccount?.Unsubscribe(FilterAccount);
            // The view model is disposed only after the platform handlers are gone, since
            // SummaryPositionGreeksUpdate and the load paths call into it.
            this.viewModel.Dispose();
            // Each grid and image event handler attached elsewhere in the class is removed here by
            // the same method reference, so the controls no longer hold this view through those
            // delegates.
            this.TotalGrid.ColumnDisplayIndexChanged -= this.TotalGrid_ColumnDisplayIndexChanged;
            this.SubtotalGrid.ColumnDisplayIndexChanged -= this.SubtotalGrid_ColumnDisplayIndexChanged;
            this.TotalGrid.MouseRightButtonUp -= this.TotalGrid_MouseRightButtonUp;
            this.TotalGrid.ContextMenuOpening -= this.TotalGrid_ContextMenuOpening;
            this.TotalGrid.PreviewMouseLeftButtonDown -= this.TotalGrid_PreviewMouseLeftButtonDown;
            this.TotalGrid.PreviewMouseLeftButtonUp -= this.TotalGrid_PreviewMouseLeftButtonUp;
            this.DetailGrid.SelectedCellsChanged -= this.DetailGrid_SelectedCellsChanged;
            this.DetailGrid.ColumnDisplayIndexChanged -= this.DetailGrid_ColumnDisplayIndexChanged;
            this.DetailGrid.MouseRightButtonUp -= this.DetailGrid_MouseRightButtonUp;
            this.DetailGrid.ContextMenuOpening -= DetailGrid_ContextMenuOpening;
            this.DetailGrid.MouseLeftButtonUp -= this.DetailGrid_MouseLeftButtonUp;
            this.DetailGrid.PreviewMouseLeftButtonDown -= this.DetailGrid_PreviewMouseLeftButtonDown;
            this.DetailGrid.PreviewMouseLeftButtonUp -= this.DetailGrid_PreviewMouseLeftButtonUp;
            this.GreeksImg.MouseLeftButtonDown -= this.GreeksImg_MouseLeftButtonDown;
            this.CalImg.MouseLeftButtonDown -= this.CalImg_MouseLeftButtonDown;
            this.ReSetImg.MouseLeftButtonDown -= this.ReSetImg_MouseLeftButtonDown;
        }
        #endregion
    }
}
