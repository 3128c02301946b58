/*
 * Routes platform and framework messages to the spread trading view and switches which spread it
 * displays. Platform events are filtered by channel: a new-tab event loads a spread's symbol and
 * name from a file, an account-change event picks the trading account, and a sync event toggles
 * the symbol-change subscription. ApplySpread drops the old symbol subscription and queues, at
 * ContextIdle dispatcher priority, the subscribe, report reload and position update for the new
 * symbol. It then publishes a spread-applied notice to the event platform and to the MDI window
 * title. ClearDataGrid resets every quote row and cached quote field to empty, zero or
 * long.MinValue.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using SpreadTrade.DataModels;
using TCoreAPI;

#endregion

namespace SpreadTrade.Views
{
    /// <summary>
    ///     SpreadTradeView.xaml 的交互逻辑
    /// </summary>

    public partial class SpreadTradeView
    {
        #region EventPlatformMessage

        /// <summary>
        /// Handles platform events for this view; the base handler always runs first, and messages
        /// whose Guid does not match this view's channel are dropped.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            base.OnEventPlatformMessage(obj);

            //处理Group中的通知消息
            EventPlatformArgs e = obj as EventPlatformArgs;
            if (!(e?.Guid == channel)) return;

            switch (e.EventPlatformChannel)
            {
                //GroupDataGrid需要应用信息
                case EventPlatformChannelEnum.EventPlatform_AddNewTab:
                    // Spread 數據已經都準備好，你可以任意使用  
                    if (e is AddNewTabEventPlatformArgs && e.Args is string)
                    {

                        // A null or empty string clears the grid and leaves; repeating the spread
                        // guid already shown does nothing, so the same tab event does not reload
                        // the data.
                        string strTemp = e.Args as string;
                        if (strTemp.IsNullOrEmpty())
                        {
                            //清除数据
                            ClearDataGrid();
                            return;
                        }
                        if (SpreadGuid == strTemp) break;
                        SpreadGuid = strTemp;

                        if (SpreadGuid.IsNullOrEmpty()) break;
                        // When the file is missing, SpreadGuid has already been updated but no
                        // symbol is applied and the mask stays as it is.
                        if (File.Exists(file))
                        {
                            // Reads from the section named by the spread guid, with an empty
                            // default and a 1024-character buffer; an empty symbol still runs
                            // ApplySpread, which then skips its notifications.
                            string symbol = Util.ReadString(SpreadGuid, "SpreadSymbol", "" , file, "utf-8", 1024);
                            SpreadName = Util.ReadString(SpreadGuid, "Name", "", file, "utf-8", 1024);

                            // Cleared before ApplySpread, as on every other path that applies a
                            // symbol or spread in this view.
                            isResetData = false;
                            ApplySpread(symbol);
                            // Tag is set through the dispatcher queue, so it is updated after this
                            // handler returns and not inside it.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                Tag = SpreadName;
                            }));
                          
                            if (mdiWindow != null)
                            {
                                mdiWindow.CloseMask(false);
                            }
                        }

                    }
                    break;
                //接受交易账户信息
                case EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account:
                    // Invoke is synchronous, so the old account data is cleared before any new
                    // account is applied below.
                    Dispatcher.Invoke(new Action(() => { SelectedAccount.AccountDataClear(); }));
                    // A pending broker/account pair takes priority over the account carried by the
                    // event; the first matching entry is applied and accepted.
                    if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                    {
                        List<TradingAccount> list = TradeAPI.GetTradingAccount();
                        foreach (TradingAccount acc in list)
                        {
                            if (acc.BrokerId == m_broker && acc.AccountId == m_account)
                            {
                                ApplyTradingAccount(acc);
                                AcceptTradingAccount(acc);
                                break;
                            }
                        }
                        // The pending pair is cleared even when no account matched, so later
                        // account changes use the event's own account.
                        m_broker = "";
                        m_account = "";
                    }
                    else
                    {
                        // Args that are not a TradingAccount arrive here as null.
                        AcceptTradingAccount(e.Args as TradingAccount);
                    }
               
                  
                    break;
                //Group Or Group下模式的时候走这里
                case EventPlatformChannelEnum.EventPlatformChannel_SetSyncSymbol:
                    // Ignored until the view is loaded.
                    SetSyncSymbolEventPlatformArgs args = e as SetSyncSymbolEventPlatformArgs;
                    if (args != null && isLoaded)
                    {
                        SyncSymbol = args.IsSync;
                        if (changeSymbolPlatform != null)
                        {
                            // Unsubscribing before any subscribe prevents OnChangeSymbol from
                            // being registered twice when sync is switched on repeatedly.
                            changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                            if (SyncSymbol)
                            {
                                changeSymbolPlatform.Subscribe(OnChangeSymbol);
                            }
                        }
                    }
                    break;
            }
        }

        //当交易模式发生更改的时候
        private void OnOrderTypeMatrixUpdate(object obj)
        {
            try
            {
                // Refreshes the time-in-force options; any failure is logged rather than passed to
                // the publisher.
                GetMarketTIF();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        //当已经获取到了需要的Symbol信息的时候
        private void OnChangeSymbol(object obj)
        {
            try
            {
                // Events whose Args are not a SymbolInfoBase are ignored.
                if (!(obj is EventPlatformArgs e)) return;
                SymbolInfoBase symbolInfo = e.Args as SymbolInfoBase;
                if (symbolInfo != null)
                {
                    isResetData = false;
                    ApplySymbol(symbolInfo);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion


        #region Private Method

        //交易账户信息推出
        private void ApplyAccount(TradingAccount tradingAccount)
        {
            //发送信息通知其他
            AccountApplyEventPlatformArgs args = new AccountApplyEventPlatformArgs(this, channel)
            {
                TradingAccount = tradingAccount
            };
            // Tells listeners on the same channel which trading account this view now uses.
            eventPlatform.Publish(args);
        }

        private void ApplySpread(string symbol)
        {
            
            // Before the first load, the symbol is only parked in temp_symbol and nothing is
            // subscribed, redrawn or published.
            m_symbol = symbol;
            if (!isFirstLoaded)
            {
                temp_symbol = symbol;
                return;
            }

            // Whether a symbol was subscribed has to be recorded before DoUnSubSymbol, because it
            // decides whether the queued work must reset the old data.
            bool hasSubedSymbol = true;
            if (string.IsNullOrEmpty(SubedSymbol))
            {
                hasSubedSymbol = false;
            }

            DoUnSubSymbol(SubedSymbol);

            // Account enable states are updated only once the view is loaded.
            if (isLoaded)
            {
               
                UpdateGroupAccountEnableStatus();
            }
           
            if (hasSubedSymbol)
            {
                // ContextIdle queues the reset and resubscribe behind higher-priority dispatcher
                // work, so they run after the title change and notifications below. Resetting
                // comes before subscribing so the new symbol's quotes are not mixed with leftover
                // data.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    ResetData();
                    DoSubSymbol(symbol);
                    ReLoadReport();
                    UpdatePosition();
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    DoSubSymbol(symbol);
                    ReLoadReport();
                    UpdatePosition();
                }));
            }
          
            ChangeWindowTitle();
            // An empty symbol still unsubscribes and updates the title but publishes nothing.
            if (string.IsNullOrEmpty(symbol)) return;

            //发通知
            SpreadApplyEventPlatformArgs e = new SpreadApplyEventPlatformArgs(this, channel);
            // The guid is used when present; otherwise the spread name is sent, as on the
            // framework-message path, which clears the guid.
            if (!SpreadGuid.IsNullOrEmpty())
            {
                e.SpreadGuid = SpreadGuid;
            }
            else
            {
                e.SpreadGuid = SpreadName;
            }
            if (eventPlatform != null)
                eventPlatform.Publish(e);
            
            // A separate args object is built for the MDI title, so the platform publish and the
            // title message do not share one instance.
            e = new SpreadApplyEventPlatformArgs(this, channel);
            if (!SpreadGuid.IsNullOrEmpty())
            {
                e.SpreadGuid = SpreadGuid;
            }
            else
            {
                e.SpreadGuid = SpreadName;
            }
            
            if (mdiWindow != null)
                mdiWindow.SendMessageToTitleContent(e);
        }

        /// <summary>
        /// Reacts only to the "ChangeSpreadSymbol" group and builds a display name from the quote
        /// symbol. Any format error, such as fewer than three dot-separated parts or no call/put
        /// marker, throws and is logged, and the spread is left unchanged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ChangeSpreadSymbol")
                {
                    string symbol = MsgData.ToString();
                    if (!string.IsNullOrEmpty(symbol))
                    {
                        // Example: "TC.SP.Algo.SpreadQuote.TC.O.AB.CD.202406.C.100" becomes
                        // "AB.CD.202406|100" after the prefixes are stripped and ".C." is turned
                        // into "|".
                        string _symbol = symbol.Replace("TC.SP.Algo.SpreadQuote.", "")
                            .Replace(".C.", "|").Replace(".P.", "|").Replace("TC.O.", "");
                        string[] tempArray = _symbol.Split('.');
                        // Drops the first two characters of the third part, so "AB.CD.202406|100"
                        // becomes "AB.CD.2406|100", and the split on "|" then gives "AB.CD.2406
                        // 100".
                        _symbol = _symbol.Replace("." + tempArray[2], "." + tempArray[2].Substring(2));
                        string[] arrayInfo = _symbol.Split('|');
                        _symbol = arrayInfo[0] + " " + arrayInfo[1];

                        SpreadName = _symbol;
                        isResetData = false;
                        // Clearing the guid makes ApplySpread publish SpreadName; the full
                        // original symbol, not the formatted name, is what gets subscribed.
                        SpreadGuid = "";
                        ApplySpread(symbol);
                        Tag = SpreadName;
                        if (mdiWindow != null)
                        {
                            mdiWindow.CloseMask(false);
                            mdiWindow.HideSearchMask();
                        }
                        // The position panel is hidden for spreads chosen this way.
                        border_position.Visibility = Visibility.Collapsed;
                        grid_position.Visibility = Visibility.Collapsed;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
        /// <summary>
        /// Returns the grid and all cached quote state to the state before any quote was received.
        /// If an exception is thrown partway through, it is logged and the reset may be left
        /// incomplete.
        /// </summary>
        private void ClearDataGrid()
        {
            try
            {
                // Clearing the saved quote data first keeps stale rows from being restored while
                // the visible rows are blanked.
                saveQuoteData.Clear();

                if (QuoteDataGridItemsSource != null)
                {
                    for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
                    {
                        QuoteDataGridItemsSource[i].PriceF = "";
                        QuoteDataGridItemsSource[i].Price = "";
                        QuoteDataGridItemsSource[i].PriceB = "";
                        // long.MinValue marks "no price", the same sentinel used below for best
                        // bid/ask and the other cached prices.
                        QuoteDataGridItemsSource[i].PriceLong = long.MinValue;

                        QuoteDataGridItemsSource[i].BidProfileRatio = 0;
                        QuoteDataGridItemsSource[i].AskProfileRatio = 0;

                        QuoteDataGridItemsSource[i].BidCurrentTradesRatio = 0;
                        QuoteDataGridItemsSource[i].AskCurrentTradesRatio = 0;
                        
                        QuoteDataGridItemsSource[i].BidSnapShot = "";
                        QuoteDataGridItemsSource[i].AskSnapShot = "";
                        
                        QuoteDataGridItemsSource[i].PricebyVol = "";
                        QuoteDataGridItemsSource[i].PriceVolBid = "";
                        QuoteDataGridItemsSource[i].PriceVolAsk = "";
                        
                        QuoteDataGridItemsSource[i].CurrentTradesBid = "";
                        QuoteDataGridItemsSource[i].CurrentTradesAsk = "";
                        
                        QuoteDataGridItemsSource[i].Bid = "";
                        QuoteDataGridItemsSource[i].Ask = "";
                        
                        QuoteDataGridItemsSource[i].Buy = "";
                        QuoteDataGridItemsSource[i].Sell = "";
                        
                        QuoteDataGridItemsSource[i].TradeQuantityString = "";
                        
                        QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        
                        QuoteDataGridItemsSource[i].CurrentTradesMax = 0;
                        QuoteDataGridItemsSource[i].PricebyVolMax = 0;
                        QuoteDataGridItemsSource[i].PriceVolMax = 0;

                        QuoteDataGridItemsSource[i].Color_CenterLine = 0;
                        
                        QuoteDataGridItemsSource[i].BuyWork = "";
                        QuoteDataGridItemsSource[i].BuyWork2 = "";
                        
                        QuoteDataGridItemsSource[i].BuyMatch = "";
                        QuoteDataGridItemsSource[i].BuyMatch2 = "";
                        
                        QuoteDataGridItemsSource[i].Alert = "";
                        
                        QuoteDataGridItemsSource[i].BidMarketRatio = 0;
                        QuoteDataGridItemsSource[i].AskMarketRatio = 0;
                        QuoteDataGridItemsSource[i].BidMarketRatio2 = 0;
                        QuoteDataGridItemsSource[i].AskMarketRatio2 = 0;

                        QuoteDataGridItemsSource[i].MarketMax = 0;
                        QuoteDataGridItemsSource[i].TradeQuantity = 0;
                        QuoteDataGridItemsSource[i].FlagOfBuySell = 0;
                        
                        // Order backgrounds go back to the default colour, while the OCO columns
                        // use their own clear values.
                        QuoteDataGridItemsSource[i].Color_OrderBack = (int)eColor.DefaultValue;
                        QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)eColor.DefaultValue;
                        QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)eColor.DefaultValue;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = (int)eColor.OCOBidClear;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = (int)eColor.OCOAskClear;
                        QuoteDataGridItemsSource[i].TradeVolume = "";

                    }
                }

                // Setting these flags again makes the next incoming quote be handled as the first
                // one, for example for the initial price setup.
                isFirstQuote = true;
                isFirstSetPrice = true;

                dict_price_time_ask.Clear();
                dict_price_time_bid.Clear();

                dictAskCurrentTrades.Clear();
                dictBidCurrentTrades.Clear();
                dictAskCurrentTrades_old.Clear();
                dictBidCurrentTrades_old.Clear();

                bestAsk = long.MinValue;
                bestBid = long.MinValue;
                tradingPrice = long.MinValue;
                midPrice = long.MinValue;
                simPrice = long.MinValue;
                highPrice = long.MinValue;
                lowPrice = long.MinValue;
                centerLinePrice = long.MinValue;

                last_centerLinePrice = long.MinValue;
                tradeVolume = 0;

                m_PriceVolMax = 0;
                m_PricebyVolMax = 0;
                m_MarketMax = 0;

                m_tradeVolume = 0;

                // A fixed past date replaces the previous value, so any comparison with it treats
                // the last day as not yet seen.
                yesterdayDate = new DateTime(2000, 1, 1);
                nCenterPrice = long.MinValue;

                m_currentTradesMax = 0;
                m_bidQuantity = 0;
                m_askQuantity = 0;
                m_flagOfBuySell = 0;

                tradingQuantity = 0;

                strBid = "";
                strAsk = "";
                // Bid and ask go back to the same long.MinValue "no price" sentinel as the other
                // cached prices.
                lBid = long.MinValue;
                lAsk = long.MinValue;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        #endregion

        #region 主要数据逻辑

        /// <summary>
        /// Greeks for any symbol other than the subscribed one are discarded; for the subscribed
        /// symbol nothing further happens here.
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, GreeksData greeks)
        {
            if (greeks.Symbol != SubedSymbol)
            {
                return;
            }
        }

        #endregion
    }
}
