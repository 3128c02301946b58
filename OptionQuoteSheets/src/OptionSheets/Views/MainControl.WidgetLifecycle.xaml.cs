/*
 * Runs the lifecycle of an option quote-sheet widget: switching trading accounts, handling
 * platform tab messages, saving and restoring layout settings, subscribing to quotes on load and
 * releasing them after unload, and clearing cached quote state. Platform messages, new-tab
 * parameters and layout restore all end in GetSymbolClassifications, each first showing the
 * loading overlay on the dispatcher. Per-window account state lives in dictionaries keyed by the
 * MdiWindow hash code, written on load and read back on restore. Unloading arms a one-shot timer
 * that drops quote and Greeks subscriptions after a delay. Loading again before it fires disposes
 * the timer, and loading after it fires subscribes again.
 */
using I4Framework;
using Newtonsoft.Json;
using OptionQuoteSheets;
using OptionQuoteSheets.ViewModels;
using Predefine.Interfaces.Infrastructure.Config;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace OptionSheets.Views
{
    public partial class MainControl : SimpleSymbolWidget
    {
        public void SetAccount(TradingAccount account)
        {
            ClearAccountData();
            // SelectTradingAccount is held at null while ApplyTradingAccount runs and is assigned
            // only afterwards, so the property has no account during that call.
            SelectTradingAccount = null;
            ApplyTradingAccount(account);
            SelectTradingAccount = account;

            // The filter list is rebuilt from scratch on every switch. Its entries are
            // "BrokerId-AccountId" strings, so broker 12 with account 345 gives "12-345".
            list_filter_account.Clear();
            if (uc1.checkBox_filterAccount.IsChecked == true)
            {
                if (SelectTradingAccount != null)
                {
                    // A sub-account group adds one key per sub-account, and any other account adds
                    // only its own key.
                    if (SelectTradingAccount.AccountGroupType == AccountGroupType.subaccont)
                    {
                        foreach (SubAccount subAccount in SelectTradingAccount.SubAccounts)
                        {
                            list_filter_account.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
                        }
                    }
                    else
                    {
                        list_filter_account.Add(SelectTradingAccount.BrokerId + "-" + SelectTradingAccount.AccountId);
                    }
                }

                // This runs whenever the filter checkbox is checked, even with no selected
                // account, in which case the list stays empty.
                DoFilterAccount();
            }

            // The Greeks report is recalculated after every account change, whether or not the
            // filter is on.
            CalcReportGreeks("");
        }

        /// <summary>
        /// Only messages on this widget's own channel with the AddNewTab type are
        /// handled here.
        /// </summary>
        protected override void OnEventPlatformMessage(dynamic obj)
        {
            // The as-cast turns any other payload into null, so anything that is not
            // EventPlatformArgs for this channel and the AddNewTab type is ignored.
            EventPlatformArgs args = obj as EventPlatformArgs;
            if (args != null && args.Guid == channel && args.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
            {
                bool isAddNewTab;

                AddNewTabEventPlatformArgs addNewTabEventPlatformArgs = args as AddNewTabEventPlatformArgs;
                // This is false unless the message is the AddNewTab subclass with its flag set.
                isAddNewTab = addNewTabEventPlatformArgs != null && addNewTabEventPlatformArgs.IsAddNewTab;

                IList<ClassTypeInfo> ClassType = args.Args as IList<ClassTypeInfo>;
                if (ClassType != null && ClassType.Count > 0)
                {
                    // With no class type loaded yet, or when new tabs are not requested, the first
                    // entry loads into this widget and the rest open as tabs. Example: three
                    // entries with m_classTypeInfo null load entry 0 here and send entries 1 and 2
                    // to AddTab. Otherwise every entry opens as a new tab.
                    if (m_classTypeInfo == null || isAddNewTab == false)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            uc2.border_loading.Visibility = Visibility.Visible;
                        }));
                        logger.Debug(this, "[OnEventPlatformMessage] start GetSymbolClassifications");
                        GetSymbolClassifications(ClassType[0]);
                        for (int i = 1; i < ClassType.Count; i++)
                        {
                            // The cast throws InvalidCastException if an entry is not a
                            // ClassificationsGroupInfo. Because the loop starts at 1, the third
                            // argument is false for each tab added here.
                            MdiWindow.AddTab(ClassType[i], ((ClassificationsGroupInfo)ClassType[i]).Name, i == 0);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < ClassType.Count; i++)
                        {
                            // In this branch only the first entry passes true as the third AddTab
                            // argument.
                            MdiWindow.AddTab(ClassType[i], ((ClassificationsGroupInfo)ClassType[i]).Name, i == 0);
                        }
                    }
                }
            }
        }

        public override void Dispose()
        {
            // The base is disposed first. Then the unload timer is disposed, so a pending delayed
            // unsubscribe will not start, and the service handlers are detached before
            // unsubscribing directly.
            base.Dispose();

            if (subSymbolTimer != null)
            {
                subSymbolTimer.Dispose();
                subSymbolTimer = null;
            }
            quoteService.OnQuoteData -= QuoteAPI_OnQuoteData;
            quoteService.OnSetTopic -= QuoteAPI_OnSetTopic;
            quoteService.OnGreeksData -= QuoteAPI_OnGreeksData;
            orderService.OnPosition -= OrderAPI_OnPosition;
            orderService.OnPositionRemove -= OrderAPI_OnPositionRemove;
            orderService.OnWorgingOrderQty -= OnWorgingOrderQty;
            symbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;

            UnSubQuote();
            UnSubGreeks();

            // Removes every I4Framework message registration held for this instance.
            I4Framework.Func.UnRegisterAllMessage(this);
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, dynamic parameter)
        {
            // The overlay is shown synchronously before the parameter is inspected. Only a
            // ClassTypeInfo parameter starts a classification load.
            Dispatcher.Invoke(new Action(() =>
            {
                uc2.border_loading.Visibility = Visibility.Visible; 
            }));
            ClassTypeInfo ClassType = parameter as ClassTypeInfo;
            if (ClassType != null)
            {
                logger.Debug(this, "[SetNewTabParameter] start GetSymbolClassifications");
                GetSymbolClassifications(ClassType);
            }
        }

        public override string GetSettingString()
        {
            LayoutSettingData setting = new LayoutSettingData();
            // Without a loaded class type only the tag is written, and the codes, alert key and
            // lock fields are left out of the saved string.
            if (m_classTypeInfo == null)
            {
                setting.Tag = NoSymbolString;
                return setting.Serializable();
            }

            setting.Tag = m_classTypeInfo.Name;
            setting.ExchangeInfoCode = m_classTypeInfo.ExchangeInfo.Code;
            setting.ClassTypeInfoCode = m_classTypeInfo.Code;
            setting.SymbolType = m_classTypeInfo.SymbolType.ToString();
            if (alertSettingData != null)
            {
                setting.AlertKey = alertSettingData.Key;
            }
            setting.IsLockAccount = viewModel.IsLockAccount;

            string lockAccMask;
            // The lock account mask is stored per window under the MdiWindow hash code. It is
            // saved only when this window has an entry.
            if (MdiWindow != null && dict_mdiWindow_accMask.TryGetValue(MdiWindow.GetHashCode(), out lockAccMask))
            {
                setting.LockAccMask = lockAccMask;
            }

            return setting.Serializable();
        }

        public override void SetSettingString(string setting)
        {
            logger.Debug(this, "[SetSettingString] " + setting);
            LayoutSettingData data = new LayoutSettingData();
            data = data.Deserializable<LayoutSettingData>(setting);
            // The title comes from the saved tag before anything else. A missing exchange or class
            // code then shows the search mask and restores nothing more.
            ChangeTitle(data.Tag);

            if (string.IsNullOrEmpty(data.ExchangeInfoCode) || string.IsNullOrEmpty(data.ClassTypeInfoCode))
            {
                mdiWindow.ShowSearchMask();
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    uc2.border_loading.Visibility = Visibility.Visible;
                }));
                ApplyLayoutSettingData(data);
                // Lock state is set later through BeginInvoke so it runs after the current
                // dispatcher work. A value already in dict_mdiWindow_isLockAccount for this window
                // takes precedence over the saved one.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    if (MdiWindow != null)
                    {
                        bool isLockAccount;
                        if (dict_mdiWindow_isLockAccount.TryGetValue(MdiWindow.GetHashCode(), out isLockAccount))
                        {
                            viewModel.IsLockAccount = isLockAccount;
                        }
                        else
                        {
                            viewModel.IsLockAccount = data.IsLockAccount;
                        }
                    }
                    else
                    {
                        viewModel.IsLockAccount = data.IsLockAccount;
                    }
                    // The saved mask is copied back into the per-window dictionary so that
                    // GetSettingString can write it out again.
                    if (MdiWindow != null && !string.IsNullOrEmpty(data.LockAccMask))
                    {
                        dict_mdiWindow_accMask[MdiWindow.GetHashCode()] = data.LockAccMask;
                    }
                });
            }
        }

        private void ApplyLayoutSettingData(LayoutSettingData data)
        {
            // The codes are stored in fields before the lookup. The alert config is loaded whether
            // or not the class type resolves, and a null lookup result stops everything after it.
            m_ExchangeInfo_code = data.ExchangeInfoCode;
            m_ClassTypeInfo_code = data.ClassTypeInfoCode;
            ClassTypeInfo ClassType = symbolInfoService.GetClassTypeInfo(m_ExchangeInfo_code, m_ClassTypeInfo_code, data.SymbolType);
            if (!string.IsNullOrEmpty(data.AlertKey))
            {
                alertSettingData = configStore.GetPublicConfig<AlertSettingData>(data.AlertKey);
            }
                        
            if (ClassType != null)
            {
                m_classTypeInfo = ClassType;
                // The Greeks type indexes are set from the class type before the account and
                // symbol data are loaded.
                SetGammaTypeIndex(m_classTypeInfo);
                SetVannaTypeIndex(m_classTypeInfo);
                SetDGammaTypeIndex(m_classTypeInfo);
                SetDVannaTypeIndex(m_classTypeInfo);
                SetDSpeedTypeIndex(m_classTypeInfo);
                
                if(m_classTypeInfo != null)
                {
                    // The default account mask is read from user_setting under
                    // "DefaultAccount_<exchange>_<class>", so exchange "X" and class "Y" give
                    // "DefaultAccount_X_Y". It is empty when no value is stored.
                    string _DefaultAccount_ = "DefaultAccount_" + m_classTypeInfo.ExchangeInfo.Code + "_" + m_classTypeInfo.Code;
                    m_accMask = TCoreAPI.Util.ReadString("OptionQuoteSheets", _DefaultAccount_, "", user_setting, "utf-8", 1024);
                }
                
                OnAccountUpdate();

                // This builds a sorted, comma-terminated list of symbol keys, so keys "B" and "A"
                // give "A,B,". The list is kept in old_SymbolList.
                string _SymbolList = "";
                List<string> keyList = m_classTypeInfo.SymbolInfoDictionary.Keys.ToList();
                keyList.Sort();
                foreach (string Symbol in keyList)
                    _SymbolList = _SymbolList + Symbol + ",";
                old_SymbolList = _SymbolList;

                // The display flags are read before the classification load, which runs last.
                GetShowSetPRIADJByClassType();
                GetShowBidAskVolumeByClassType();

                logger.Debug(this, "[ApplyLayoutSettingData] start GetSymbolClassifications");
                GetSymbolClassifications(m_classTypeInfo);
            }            
        }

        #region 基本方法

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A string Tag becomes the default title, which ClearQuoteData later writes back
                // into Tag.
                if (Tag != null)
                {
                    if (Tag is string tag)
                    {
                        defaultTitle = tag;
                    }
                }

                // Disposing a pending timer cancels the delayed unsubscribe when the control is
                // loaded again before TimeToUnSub elapses, for example when switching away from a
                // tab and back.
                if (subSymbolTimer != null)
                {
                    subSymbolTimer.Dispose();
                    subSymbolTimer = null;
                }
                //订阅报价
                if (list_sub_symbol.Count > 0 && isUnloaded)
                {
                    isUnloaded = false;
                    SubGreeks();
                    SubQuote();
                }

                SetSettingItem();
                // While the account is unlocked, the current account is recorded as this window's
                // mask in "BrokerId-AccountId" form.
                if (MdiWindow != null && !viewModel.IsLockAccount)
                {
                    if (viewModel.SelectTradingAccount != null)
                    {
                        dict_mdiWindow_accMask[MdiWindow.GetHashCode()] = viewModel.SelectTradingAccount.BrokerId + "-" + viewModel.SelectTradingAccount.AccountId;
                    }
                }

                // The first load restores the lock state later, removes the SkewDelta tab and
                // collapses the five Greeks expanders. Each later load only refreshes the account
                // data.
                if (isFirstLoaded)
                {
                    isFirstLoaded = false;
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        bool isLockAccount;
                        if (MdiWindow != null && dict_mdiWindow_isLockAccount.TryGetValue(MdiWindow.GetHashCode(), out isLockAccount))
                        {
                            viewModel.IsLockAccount = isLockAccount;
                        }
                    });

                    try
                    {
                        TabItem tab_skew = null;
                        // The match is on the tag text "SkewDelta". Removal waits until after the
                        // loop because changing Items during the foreach would throw.
                        foreach (TabItem ti in uc2.tabControl.Items)
                        {
                            if (ti.Tag != null)
                            {
                                if(ti.Tag.ToString() == "SkewDelta")
                                {
                                    tab_skew = ti;
                                    break;
                                }
                            }
                        }
                        if (tab_skew != null)
                        {
                            uc2.tabControl.Items.Remove(tab_skew);
                        }
                    }
                    catch { }

                    try
                    {
                        uc2.gamma_expander.Visibility = Visibility.Collapsed;
                        uc2.vanna_expander.Visibility = Visibility.Collapsed;
                        uc2.dspeed_expander.Visibility = Visibility.Collapsed;
                        uc2.dgamma_expander.Visibility = Visibility.Collapsed;
                        uc2.dvanna_expander.Visibility = Visibility.Collapsed;
                    }
                    catch { }
                }
                else
                {
                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The timer fires once, after gobalSetting.TimeToUnSub, with period Infinite. Its
            // callback runs on a thread-pool thread, sets isUnloaded and then unsubscribes quotes
            // and Greeks.
            subSymbolTimer = new System.Threading.Timer((obj) =>
            {
                isUnloaded = true;
                UnSubQuote();
                UnSubGreeks();

            }, null, gobalSetting.TimeToUnSub, Timeout.Infinite);
        }

        private void ClearData()
        {
            // Resets the per-class caches of months, strikes, prices, volumes, Greeks, implied
            // volatilities and ATM indexes. An exception logs and stops the clearing, leaving any
            // later collections as they were.
            try
            {
                m_SetPRIADJ = "";
                dict_month_enddate.Clear();
                HotMonth = "";
                list_strike.Clear();
                list_sub_symbol.Clear();
                list_month.Clear();
                dict_month_strke.Clear();
                dict_month_strike_productType.Clear();
                list_underlying.Clear();
                list_underlyingF.Clear();
                m_dicUnderlying_TickSize.Clear();
                dict_mid.Clear();
                dict_BIVChange.Clear();
                dict_SIVChange.Clear();
                dict_bid.Clear();
                dict_ask.Clear();
                dict_bidVolume.Clear();
                dict_askVolume.Clear();
                dict_BIV.Clear();
                dict_SIV.Clear();
                dict_tradingPrice_long.Clear();
                dict_settlementPrice_long.Clear();
                dict_upperLimitPrice_long.Clear();
                dict_lowerLimitPrice_long.Clear();
                dict_referencePrice_long.Clear();
                dict_opt_breakPrice_long.Clear();
                dict_opt_tradingPrice_long.Clear();
                dict_delta_long.Clear();
                dict_vega_long.Clear();
                dict_iv.Clear();
                dict_b_iv.Clear();
                dict_s_iv.Clear();
                dict_reset_iv.Clear();
                dict_tradQuantity.Clear(); 
                dict_btv.Clear();
                dict_stv.Clear();
                dict_biv.Clear();
                dict_siv.Clear();
                dict_EvaVol.Clear();

                dict_month_atm_index.Clear();
                dict_month_atm_index1.Clear();
                dict_month_atm_price.Clear();
                dict_month_atm_price1.Clear();
                dict_month_atm_price2.Clear();

                // Each month's quote table collection is emptied, but the month keys remain in
                // dict_quoteTableDatas.
                foreach (string month in dict_quoteTableDatas.Keys.ToList())
                {
                    dict_quoteTableDatas[month].Clear();
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        private void ClearQuoteData()
        {
            // Runs synchronously on the UI thread. It resets the title to defaultTitle and clears
            // and re-lays-out each tab hosting a UserControlQuoteTable, skipping any other tab
            // content.
            Dispatcher.Invoke(new System.Action(() =>
            {
                Tag = defaultTitle;
                foreach (TabItem tabItem in uc2.tabControl.Items)
                {
                    if (tabItem.Content != null)
                    {
                        UserControlQuoteTable ucQuoteTable = tabItem.Content as UserControlQuoteTable;
                        if (ucQuoteTable != null)
                        {
                            ucQuoteTable.ClearData();
                            ucQuoteTable.UpdateLayout();
                        }
                    }
                }
            }));
        }

        #endregion


        #region 设置参数显示

        /// <summary>
        /// 获取合约是否显示合約數是否調整
        /// </summary>
        private void GetShowSetPRIADJByClassType()
        {
            //根据设置表里面的标的名称确认是否显示合约数是否调整
            try
            {
                // When UserSetting.ini is missing, ShowSetPRIADJ keeps its current value.
                string FilePath = Prop.AppRootPath + "UserSetting.ini";
                if (System.IO.File.Exists(FilePath))
                {
                    string ShowSetPRIADJ = "1";

                    if (m_classTypeInfo != null)
                        ShowSetPRIADJ = TCoreAPI.Util.ReadString("OptionQuoteSheets", "ShowSetPRIADJ_" + m_classTypeInfo.ExchangeInfo.Code + "," + m_classTypeInfo.Code, "1", FilePath, "utf-8", 1024);

                    if (ShowSetPRIADJ == "1")
                        viewModel.ShowSetPRIADJ = true;
                    else
                        viewModel.ShowSetPRIADJ = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// 获取是否显示买卖量
        /// </summary>
        private void GetShowBidAskVolumeByClassType()
        {
            //根据设置表里面的标的名称确认是否显示买卖
            try
            {
                string FilePath = Prop.AppRootPath + "UserSetting.ini";
                // When UserSetting.ini is missing, ShowBidAskVolume keeps its current value.
                if (System.IO.File.Exists(FilePath))
                {
                    string showBidAskVolume = "0";

                    if (m_classTypeInfo != null)
                        showBidAskVolume = TCoreAPI.Util.ReadString("OptionQuoteSheets", "ShowBidAskVolume_" + m_classTypeInfo.ExchangeInfo.Code + "," + m_classTypeInfo.Code, "0", FilePath, "utf-8", 1024);

                    int showBidAskVolume_int = 0;
                    // Text that does not parse falls back to 0, so "2" gives 2 and "abc" gives 0.
                    if (!int.TryParse(showBidAskVolume, out showBidAskVolume_int))
                    {
                        showBidAskVolume_int = 0;
                    }

                    ShowBidAskVolume = showBidAskVolume_int;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        #endregion
    }
}
