/*
 * Drains a concurrent queue of account keys. For each account it fetches every position item from
 * the trading API by index, filters it, decodes it into a PositionData row and hands the row on,
 * while shared per-symbol dictionaries record whether anything changed. The API marks absent
 * values with long.MinValue or int.MinValue and sends most amounts as integers scaled by 10^10
 * (market price by 10^6), so each field is decoded against that marker. After the item loop, rows
 * of the account that were not seen this pass are zeroed and removed, and refresh and
 * reload-finished messages are sent. On a COM-type failure the account is queued again,
 * registration calls run, and one nested drain runs on the same thread, guarded by a thread-static
 * flag.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Xceed.Wpf.Toolkit;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// 報價交易介面
    /// </summary>
    public partial class ToggleButtons
    {
        /// <summary>
        /// Per-thread flag: each thread running DequeuePosition has its own copy, starting false.
        /// It only stops a COM-error retry on the same thread from nesting a second drain; drains
        /// on other threads are not affected by it.
        /// </summary>
        [ThreadStatic]
        private static bool m_isRetryingPosition;

        /// <summary>
        /// Drains the queue until TryDequeue finds it empty, so one call can handle several
        /// accounts, including any queued while it runs. The state argument is not read here except
        /// to pass it to the nested retry call.
        /// </summary>
        public void DequeuePosition(object state)
        {
            while (true)
            {
                string AccMask;
                // An empty queue ends the call. Entries queued again by the catch block below are
                // picked up by this same loop or by the nested call.
                if (realTimePositionQueue.TryDequeue(out AccMask) == false)
                    break;

                // This try covers one whole account. An exception that escapes the per-item
                // handler, for example from the stale-row cleanup or the messaging after it, is
                // logged, and the loop moves on to the next queued account instead of ending.
                try
                {
                    // A null entry is skipped without any message.
                    if (AccMask != null)
                    {
                        // An account with no recorded item count is dropped silently. It is then
                        // never taken off list_showLoading_position, and no reload-finished
                        // message is sent for it.
                        if (dict_position_accMask_itemCount.ContainsKey(AccMask))
                        {
                            // Number of position items the API holds for this account; items are
                            // fetched by index 0 to iTotal−1. With 0 the item loop does nothing,
                            // and every row of the account counts as stale in the cleanup after
                            // the loop.
                            int iTotal = dict_position_accMask_itemCount[AccMask];

                            // Fixed selector passed unchanged to every GetAccountData call below
                            // and echoed in its failure log.
                            int dataType = 7;
                            // Built up as AccMask followed by one "|symbol,sl=...,..." segment per
                            // fetched item. At the end it is compared with the last string logged
                            // for this account, so an identical snapshot is not logged twice.
                            string strLog = AccMask;

                            // Symbols that reached the row-building step this pass. After the
                            // loop, any row of this account whose symbol is missing here is zeroed
                            // and removed. Items with an empty symbol, zero-quantity items and
                            // hidden sub-positions never get in.
                            List<string> list_position_symbol = new List<string>();
                            // Set when a tracked per-symbol value is new or differs from the
                            // stored one, or when a stale row is removed. It alone decides whether
                            // OrderManager_PositionDataSumChange is sent.
                            bool isChanged = false;

                            // Each index is fetched and handled in its own try. A failure on one
                            // item skips only that item, and the remaining indexes still run.
                            for (int i = 0; i < iTotal; ++i)
                            {
                                try
                                {
                                    // One position object is kept in m_adiPosition and reused for
                                    // every index and every account. Only the first use fetches it
                                    // from Common.GetPositionItem; later uses call
                                    // GetItemData("ClearAllData") on it before it is filled again.
                                    // Because the field is shared, the nested retry call also
                                    // works on this same object.
                                    if (m_adiPosition == null)
                                        m_adiPosition = Common.GetPositionItem();
                                    else
                                        m_adiPosition.GetItemData("ClearAllData");

                                    var position = m_adiPosition;
                                    // If the factory returned no object, this index is logged and
                                    // skipped. Since m_adiPosition is still null, the next index
                                    // calls the factory again.
                                    if (position == null)
                                    {
                                        Func.SystemLogger(LogStatus.debug, this,
                                            "new ADIPosition failed, position is null");
                                        continue;
                                    }

                                    // Fills the reused object with item i of this account. Any
                                    // result other than 1 is logged with its inputs and the item
                                    // is skipped. Its symbol is then not added to
                                    // list_position_symbol, so its existing row counts as stale
                                    // below.
                                    int ret = TradeAPI.GetAccountData(dataType, i, AccMask, position);
                                    if (ret != 1)
                                    {
                                        Func.SystemLogger(LogStatus.debug, this,
                                            "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                                        continue;
                                    }

                                    if (position == null)
                                    {
                                        Func.SystemLogger(LogStatus.debug, this,
                                            "GetAccountData ADIPosition failed, position is null AccMask=" + AccMask);
                                        continue;
                                    }

                                    // Combination long and short counts arrive as strings. An
                                    // empty or non-numeric value ends as 0, because TryParse
                                    // writes 0 when it fails.
                                    int iCombLongPosition = 0;
                                    int iCombShortPosition = 0;
                                    string CombLongPosition = position.GetItemData("CombLongPosition");
                                    string CombShortPosition = position.GetItemData("CombShortPosition");
                                    int.TryParse(CombLongPosition, out iCombLongPosition);
                                    int.TryParse(CombShortPosition, out iCombShortPosition);

                                    // Same string-to-int pattern for the self-close volumes; an
                                    // unparsable value becomes 0.
                                    int iLongSelfCloseVolume = 0;
                                    int iShortSelfCloseVolume = 0;
                                    string LongSelfCloseVolume = position.GetItemData("LongSelfCloseVolume");
                                    string ShortSelfCloseVolume = position.GetItemData("ShortSelfCloseVolume");
                                    int.TryParse(LongSelfCloseVolume, out iLongSelfCloseVolume);
                                    int.TryParse(ShortSelfCloseVolume, out iShortSelfCloseVolume);

                                    // The log segment is added before the empty-symbol and
                                    // sub-position checks, so skipped items still appear in the
                                    // debug log. Per the code, sl and ss are the long and short
                                    // sums, q is quantity, la and sa are long and short available,
                                    // lf and sf are long and short frozen, and u is the
                                    // underlying.
                                    strLog += "|" + position.Symbol + ",sl=" + position.SumLongQty + ",ss=" + position.SumShortQty +
                                        ",q=" + position.Quantity + ",la=" + position.LongAvailable + ",sa" + position.ShortAvailable +
                                        ",lf=" + position.LongFrozen + ",sf=" + position.ShortFrozen + ",u=" + Util.GetUnderlying(position.Symbol);

                                    // An empty symbol is skipped here and never reaches
                                    // list_position_symbol.
                                    if (position.Symbol == "")
                                        continue;

                                    // Outside the "TW" version, symbols containing TC.F2, TC.O2 or
                                    // TC.FO are dropped outright. The sub-position branch below
                                    // therefore only runs under "TW".
                                    if (VersionType != "TW")
                                    {
                                        if (position.Symbol.Contains("TC.F2") || position.Symbol.Contains("TC.O2") || position.Symbol.Contains("TC.FO"))
                                        {
                                            //子部位不顯示
                                            continue;
                                        }
                                    }

                                    // Under "TW", a sub-position with any long, short or net
                                    // quantity above zero goes on to be built like a normal row.
                                    // One with none of these is hidden and zeroed in
                                    // Common.list_all_position2 instead.
                                    if (position.Symbol.Contains("TC.F2") || position.Symbol.Contains("TC.O2") || position.Symbol.Contains("TC.FO"))
                                    {
                                        //子部位

                                        //該帳號為了避免同一個券商API登入時會估算重覆部位，目前下單不會下到此帳號，資訊只有顯示用的，證券始終差一倍
                                        if (position.SumLongQty > 0 || position.SumShortQty > 0 || position.Quantity > 0)
                                        {
                                            //繼續往下做
                                        }
                                        else
                                        {
                                            #region 子部位刪除部分更新資料

                                            // Iterates over a copy of the list. Only the first row
                                            // with the same Account and Symbol is hidden and
                                            // zeroed; BrokerID is not compared here. The market
                                            // value is recomputed after the long and short sums
                                            // are cleared, so it reflects the zero quantities.
                                            foreach (PositionData temp in Common.list_all_position2.ToList())
                                            {
                                                if (temp.Account == position.Account && temp.Symbol == position.Symbol)
                                                {
                                                    temp.IsShow = false;
                                                    temp.Qty = 0;
                                                    temp.SumLongQty = 0;
                                                    temp.SumShortQty = 0;
                                                    temp.CalcMarketValue();
                                                    temp.TQty = 0;
                                                    temp.YQty = 0;
                                                    break;
                                                }
                                            }

                                            #endregion 子部位刪除部分更新資料
                                            // The hidden sub-position is not added to
                                            // list_position_symbol.
                                            continue;
                                        }
                                    }
                                    else if (position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                    {
                                        #region 父部位刪除部分更新資料

                                        // Here a normal position has neither a long nor a short
                                        // sum above zero. The first row in
                                        // Common.list_all_position with the same broker, account
                                        // and symbol is zeroed, and its market value is
                                        // recomputed. Because the symbol is not added to
                                        // list_position_symbol, the stale-row cleanup after the
                                        // loop then removes that same row.
                                        foreach (PositionData temp in Common.list_all_position.ToList())
                                        {
                                            if (temp.BrokerID == position.BrokerID && temp.Account == position.Account && temp.Symbol == position.Symbol)
                                            {
                                                temp.Qty = 0;
                                                temp.SumLongQty = 0;
                                                temp.SumShortQty = 0;
                                                temp.CalcMarketValue();
                                                break;
                                            }
                                        }

                                        #endregion 父部位刪除部分更新資料
                                        continue;
                                    }

                                    // Only items that passed every filter are recorded, and that
                                    // is what keeps their rows out of the cleanup after the loop.
                                    list_position_symbol.Add(position.Symbol);

                                    #region 取得配置於商品管理-進出價設定的進出價

                                    // Entry and exit price adjustment configured for the
                                    // instrument; it is passed to the row unchanged.
                                    string strPriAdj = Util.GetInstrumentInfo(position.Symbol).SetPRIADJ;
                                    #endregion 取得配置於商品管理-進出價設定的進出價

                                    string symbolShow = "";

                                    if (symbolShow == "")
                                    {
                                        // The display name is what the row shows, while
                                        // position.Symbol is passed separately and used as the key
                                        // everywhere else.
                                        symbolShow = Util.GetProductShowName(position.Symbol);
                                    }

                                    // Stays the current local time when the API gives no usable
                                    // trade time.
                                    DateTime transactTime = DateTime.Now;
                                    try
                                    {
                                        int intTransactDate = position.TransactDate;
                                        int intTransactTime = position.TransactTime;

                                        // Both parts are checked against the marker; int.MinValue
                                        // in either one keeps the fallback.
                                        if (intTransactDate != int.MinValue && intTransactTime != int.MinValue)
                                        {
                                            // The date is split as yyyyMMdd and the time as
                                            // HHmmss, and both are read as UTC. For example, a
                                            // time of 93015 gives hour 9, minute 30 and second 15.
                                            // An out-of-range part makes the DateTime constructor
                                            // throw; the empty catch swallows that and leaves the
                                            // fallback.
                                            transactTime = new DateTime(intTransactDate / 10000, (intTransactDate % 10000) / 100, intTransactDate % 100, intTransactTime / 10000, (intTransactTime % 10000) / 100, intTransactTime % 100, System.DateTimeKind.Utc);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // A UTC trade time is shifted to the machine's time zone. The
                                    // DateTime.Now fallback is already local, so ToLocalTime
                                    // leaves it unchanged. Only the time of day is kept.
                                    string strTransactTime = transactTime.ToLocalTime().ToString("HH:mm:ss");

                                    // Expiration date string for the symbol, passed to the row
                                    // unchanged.
                                    string symbolExpirationDate = Util.GetExpirationDate(position.Symbol);

                                    string spreadType = position.GetItemData("SpreadType");
                                    // An empty spread type is stored as "0", so the row never
                                    // carries an empty code.
                                    if (spreadType == "") spreadType = "0";

                                    string spreadTypeString = position.GetItemData("SpreadTypeString");

                                    // Kept as raw strings for now. They are compared as text for
                                    // change detection below, and parsed into scaled decimals
                                    // further down.
                                    string FloatProfitByDate = position.GetItemData("FloatProfitByDate");
                                    string FloatProfitByTrade = position.GetItemData("FloatProfitByTrade");

                                    #region 紀錄是否需刷新介面

                                    // Change tracking: each of these six dictionaries keeps the
                                    // last value seen per Account+Symbol key, a plain
                                    // concatenation with no separator. A first sighting or a
                                    // differing value sets isChanged and stores the new value.
                                    // Each check-and-write sits under its own dictionary's lock,
                                    // so the read and the write stay together.
                                    lock (dict_accountSymbol_FloatProfitByDate)
                                    {
                                        if (!dict_accountSymbol_FloatProfitByDate.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_FloatProfitByDate[position.Account + position.Symbol] != FloatProfitByDate)
                                        {
                                            isChanged = true;
                                            dict_accountSymbol_FloatProfitByDate[position.Account + position.Symbol] = FloatProfitByDate;
                                        }
                                    }

                                    lock (dict_accountSymbol_FloatProfitByTrade)
                                    {
                                        if (!dict_accountSymbol_FloatProfitByTrade.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_FloatProfitByTrade[position.Account + position.Symbol] != FloatProfitByTrade)
                                        {
                                            isChanged = true;
                                            dict_accountSymbol_FloatProfitByTrade[position.Account + position.Symbol] = FloatProfitByTrade;
                                        }
                                    }

                                    // Quantity changes set isChanged even when both profits are
                                    // unchanged; for example, a stored 3 against a new SumLongQty
                                    // of 5.
                                    lock (dict_accountSymbol_SumLongQty)
                                    {
                                        if (!dict_accountSymbol_SumLongQty.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_SumLongQty[position.Account + position.Symbol] != position.SumLongQty)
                                        {
                                            isChanged = true;
                                            dict_accountSymbol_SumLongQty[position.Account + position.Symbol] = position.SumLongQty;
                                        }
                                    }

                                    lock (dict_accountSymbol_SumShortQty)
                                    {
                                        if (!dict_accountSymbol_SumShortQty.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_SumShortQty[position.Account + position.Symbol] != position.SumShortQty)
                                        {
                                            isChanged = true;
                                            dict_accountSymbol_SumShortQty[position.Account + position.Symbol] = position.SumShortQty;
                                        }
                                    }

                                    lock (dict_accountSymbol_LongAvailable)
                                    {
                                        if (!dict_accountSymbol_LongAvailable.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_LongAvailable[position.Account + position.Symbol] != position.LongAvailable)
                                        {
                                            isChanged = true;
                                            dict_accountSymbol_LongAvailable[position.Account + position.Symbol] = position.LongAvailable;
                                        }
                                    }

                                    lock (dict_accountSymbol_ShortAvailable)
                                    {
                                        if (!dict_accountSymbol_ShortAvailable.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_ShortAvailable[position.Account + position.Symbol] != position.ShortAvailable)
                                        {
                                            isChanged = true;
                                            dict_accountSymbol_ShortAvailable[position.Account + position.Symbol] = position.ShortAvailable;
                                        }
                                    }

                                    #endregion 紀錄是否需刷新介面

                                    #region 當日盯市浮動損益

                                    // long.MinValue is the absence marker. An empty string, or the
                                    // text of long.MinValue, leaves the decimal at that marker.
                                    // Otherwise the scaled integer is divided by 10^10, so
                                    // "25000000000" gives 2.5. A non-numeric string ends as 0
                                    // rather than the marker.
                                    string tdBSPnL = position.GetItemData("TodayProfit");
                                    decimal _tdBSPnL = long.MinValue;
                                    if (tdBSPnL != "")
                                    {
                                        if (tdBSPnL != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tdBSPnL, out _tdBSPnL);
                                            _tdBSPnL /= 10000000000m;
                                        }
                                    }

                                    #endregion 浮動損益

                                    #region 當日損益

                                    // Same decoding as TodayProfit: a missing value stays
                                    // long.MinValue, and any other value is the raw number divided
                                    // by 10^10.
                                    string tdBSPnL2 = position.GetItemData("TdBSPnL");
                                    decimal _tdBSPnL2 = long.MinValue;
                                    if (tdBSPnL2 != "")
                                    {
                                        if (tdBSPnL2 != long.MinValue.ToString())
                                        {
                                            decimal.TryParse(tdBSPnL2, out _tdBSPnL2);
                                            _tdBSPnL2 /= 10000000000m;
                                        }
                                    }

                                    #endregion 當日損益

                                    #region 當日買成交均價

                                    // The average buy and sell prices stay raw longs and are not
                                    // scaled. long.MinValue is kept when the value is missing, and
                                    // a non-numeric string gives 0.
                                    string tdBuyAvgPrice = position.GetItemData("TdBuyAvgPrice");
                                    long _tdBuyAvgPrice = long.MinValue;
                                    if (tdBuyAvgPrice != "")
                                    {
                                        if (tdBuyAvgPrice != long.MinValue.ToString())
                                        {
                                            long.TryParse(tdBuyAvgPrice, out _tdBuyAvgPrice);
                                        }
                                    }

                                    #endregion 當日買成交均價

                                    #region 當日賣成交均價

                                    string tdSellAvgPrice = position.GetItemData("TdSellAvgPrice");
                                    long _tdSellAvgPrice = long.MinValue;
                                    if (tdSellAvgPrice != "")
                                    {
                                        if (tdSellAvgPrice != long.MinValue.ToString())
                                        {
                                            long.TryParse(tdSellAvgPrice, out _tdSellAvgPrice);
                                        }
                                    }

                                    #endregion 當日賣成交均價

                                    #region 委託投保碼

                                    // Raw hedge flag strings, passed to the row unchanged.
                                    string hedgeFlag = position.GetItemData("HedgeFlag");
                                    string hedgeFlag2 = position.GetItemData("HedgeFlag2");

                                    #endregion 委託投保碼

                                    #region 浮動損益

                                    // The floating profits use the same marker rule. Empty or the
                                    // long.MinValue text gives long.MinValue; anything else is
                                    // divided by 10^10, so "-3000000000" gives -0.3.
                                    decimal floatProfitByDate = 0;
                                    decimal floatProfitByTrade = 0;
                                    if (FloatProfitByDate == "" || FloatProfitByDate == long.MinValue.ToString())
                                    {
                                        floatProfitByDate = long.MinValue;
                                    }
                                    else
                                    {
                                        decimal.TryParse(FloatProfitByDate, out floatProfitByDate);
                                        floatProfitByDate /= 10000000000m;
                                    }
                                    if (FloatProfitByTrade == "" || FloatProfitByTrade == long.MinValue.ToString())
                                    {
                                        floatProfitByTrade = long.MinValue;
                                    }
                                    else
                                    {
                                        decimal.TryParse(FloatProfitByTrade, out floatProfitByTrade);
                                        floatProfitByTrade /= 10000000000m;
                                    }

                                    #endregion 浮動損益

                                    #region 開倉均價

                                    // Open prices are raw longs. TryParse always writes its out
                                    // value, so an empty or non-numeric string yields 0 here
                                    // rather than the initial long.MinValue.
                                    string LongOpenPrice = position.GetItemData("LongOpenPrice");
                                    string ShortOpenPrice = position.GetItemData("ShortOpenPrice");
                                    long longOpenPrice = long.MinValue, shortOpenPrice = long.MinValue;
                                    long.TryParse(LongOpenPrice, out longOpenPrice);
                                    long.TryParse(ShortOpenPrice, out shortOpenPrice);

                                    #endregion 開倉均價

                                    #region 組合ID

                                    // Option combination fields. The enable amount parses to 0
                                    // when it is empty or not numeric.
                                    string optCombID = position.GetItemData("OptCombID");
                                    string optCombCode = position.GetItemData("OptCombCode");
                                    string optCombEnableAmount = position.GetItemData("OptCombEnableAmount");

                                    int iOptCombEnableAmount = 0;
                                    int.TryParse(optCombEnableAmount, out iOptCombEnableAmount);

                                    #endregion 組合ID

                                    #region 期權的希臘字母

                                    // The Greeks are read as scaled longs. Here long.MinValue maps
                                    // to 0 instead of being kept as a marker, as the margin fields
                                    // do; any other value is divided by 10^10, so a $Delta of
                                    // 5000000000 gives 0.5.
                                    long dDelta = position.GetItemVal("$Delta");
                                    long dPctDGamma = position.GetItemVal("1Pct$Gamma");
                                    long dDVega = position.GetItemVal("$Vega");
                                    long dDTheta = position.GetItemVal("$Theta");
                                    long dDRho = position.GetItemVal("$Rho");

                                    decimal cDDelta = 0;
                                    decimal cDPctDGamma = 0;
                                    decimal cDDVega = 0;
                                    decimal cDDTheta = 0;
                                    decimal cDDRho = 0;

                                    if (dDelta != long.MinValue)
                                    {
                                        cDDelta = dDelta / 10000000000m;
                                    }

                                    if (dPctDGamma != long.MinValue)
                                    {
                                        cDPctDGamma = dPctDGamma / 10000000000m;
                                    }

                                    if (dDVega != long.MinValue)
                                    {
                                        cDDVega = dDVega / 10000000000m;
                                    }

                                    if (dDTheta != long.MinValue)
                                    {
                                        cDDTheta = dDTheta / 10000000000m;
                                    }

                                    if (dDRho != long.MinValue)
                                    {
                                        cDDRho = dDRho / 10000000000m;
                                    }

                                    #endregion 期權的希臘字母

                                    // Builds the row. Today's and yesterday's net quantities are
                                    // long minus short, so TodayLongQty 5 and TodayShortQty 2 give
                                    // 3. Money fields keep long.MinValue when absent and are
                                    // otherwise divided by 10^10. Count fields turn the int or
                                    // long minimum into 0. Strike and settlement prices become ""
                                    // when absent and a display string otherwise.
                                    var p = new PositionData(position.Account, symbolShow, position.Side.ToString(),
                                        position.Quantity,
                                        position.TodayLongQty - position.TodayShortQty,
                                        position.YdLongQty - position.YdShortQty,
                                        position.SumLongQty, position.SumShortQty,
                                        position.AvgPrice, position.LongAvgPrice, position.ShortAvgPrice,
                                        floatProfitByDate, floatProfitByTrade,
                                        position.BrokerID, position.Symbol,
                                        position.SymbolA, position.SymbolB, position.CurrencyToSystem,
                                        position.AccountName,
                                        position.UsedMargin == long.MinValue ? long.MinValue
                                        : position.UsedMargin / 10000000000m,
                                        position.FrozenMargin == long.MinValue ? long.MinValue
                                        : position.FrozenMargin / 10000000000m,
                                        position.Commission == long.MinValue ? long.MinValue
                                        : position.Commission / 10000000000m,
                                        position.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.StrikePrice),
                                        position.CallPut,
                                        position.SettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.SettlementPrice),
                                        position.PrevSettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(position.Symbol, position.PrevSettlementPrice),
                                        "", "", "", 0, true, 0,
                                        position.LongFrozen <= int.MinValue ? 0 : position.LongFrozen,
                                        position.ShortFrozen <= int.MinValue ? 0 : position.ShortFrozen,
                                        position.LongFrozenAmount <= long.MinValue ? 0 : position.LongFrozenAmount,
                                        position.ShortFrozenAmount <= long.MinValue ? 0 : position.ShortFrozenAmount,
                                        position.OpenVolume <= int.MinValue ? 0 : position.OpenVolume,
                                        position.CloseVolume <= int.MinValue ? 0 : position.CloseVolume,
                                        position.PositionCost == long.MinValue ? long.MinValue
                                        : position.PositionCost / 10000000000m,
                                        position.OpenCost == long.MinValue ? long.MinValue
                                        : position.OpenCost / 10000000000m,
                                        position.OpenAmount == long.MinValue ? long.MinValue
                                        : position.OpenAmount / 10000000000m,
                                        position.CloseAmount == long.MinValue ? long.MinValue
                                        : position.CloseAmount / 10000000000m,
                                        position.CloseProfitByDate == long.MinValue ? long.MinValue
                                        : position.CloseProfitByDate / 10000000000m,
                                        position.CloseProfitByTrade == long.MinValue ? long.MinValue
                                        : position.CloseProfitByTrade / 10000000000m,
                                        position.PreMargin == long.MinValue ? long.MinValue
                                        : position.PreMargin / 10000000000m,
                                        position.FrozenCash == long.MinValue ? long.MinValue
                                        : position.FrozenCash / 10000000000m,
                                        position.CashIn == long.MinValue ? long.MinValue
                                        : position.CashIn / 10000000000m,
                                        position.StrikeFrozen <= int.MinValue ? 0 : position.StrikeFrozen,
                                        position.StrikeFrozenAmount == long.MinValue ? long.MinValue
                                        : position.StrikeFrozenAmount / 10000000000m,
                                        position.AbandonFrozen <= int.MinValue ? 0 : position.AbandonFrozen,
                                        iCombLongPosition <= int.MinValue ? 0 : iCombLongPosition,
                                        iCombShortPosition <= int.MinValue ? 0 : iCombShortPosition,
                                        position.CombLongFrozen <= int.MinValue ? 0 : position.CombLongFrozen,
                                        position.CombShortFrozen <= int.MinValue ? 0 : position.CombShortFrozen,
                                        position.Covered <= int.MinValue ? 0 : position.Covered,
                                        position.TodayLongQty <= int.MinValue ? 0 : position.TodayLongQty,
                                        position.TodayShortQty <= int.MinValue ? 0 : position.TodayShortQty,
                                        position.YdLongQty <= int.MinValue ? 0 : position.YdLongQty,
                                        position.YdShortQty <= int.MinValue ? 0 : position.YdShortQty,
                                        position.WorkingLong <= int.MinValue ? 0 : position.WorkingLong,
                                        position.WorkingShort <= int.MinValue ? 0 : position.WorkingShort,
                                        strTransactTime,
                                        position.Lock_ExecFrozen <= int.MinValue ? 0 : position.Lock_ExecFrozen,
                                        position.LongAvailable <= int.MinValue ? 0 : position.LongAvailable,
                                        position.ShortAvailable <= int.MinValue ? 0 : position.ShortAvailable,
                                        position.TdBuyQty <= int.MinValue ? 0 : position.TdBuyQty,
                                        position.TdSellQty <= int.MinValue ? 0 : position.TdSellQty,
                                        position.TdTotalQty <= int.MinValue ? 0 : position.TdTotalQty,
                                        position.OpenPrice, position.Exchange, symbolExpirationDate,
                                        spreadType,
                                        spreadTypeString,
                                        iLongSelfCloseVolume <= int.MinValue ? 0 : iLongSelfCloseVolume,
                                        iShortSelfCloseVolume <= int.MinValue ? 0 : iShortSelfCloseVolume,
                                        strPriAdj,
                                        optCombID,
                                        optCombCode,
                                        iOptCombEnableAmount <= int.MinValue ? 0 : iOptCombEnableAmount,
                                        hedgeFlag, hedgeFlag2, position.BrokerName)
                                    {
                                        // Values decoded above that the constructor does not take
                                        // are set here. The Greeks are 0 when absent, while the
                                        // profits and average prices keep long.MinValue.
                                        LongOpenPrice = longOpenPrice,
                                        ShortOpenPrice = shortOpenPrice,

                                        TodayProfit = _tdBSPnL,
                                        TdBSPnL = _tdBSPnL2,
                                        TdBuyAvgPrice = _tdBuyAvgPrice,
                                        TdSellAvgPrice = _tdSellAvgPrice,

                                        DDelta = cDDelta,
                                        PctDGamma = cDPctDGamma,
                                        DTheta = cDDTheta,
                                        DVega = cDDVega,
                                        DRho = cDDRho
                                    };

                                    #region 持倉Delta

                                    // Position delta is divided by 10^10 and rounded to 4 places
                                    // away from zero. For example, 2500000 gives 0.00025 and then
                                    // 0.0003. A missing value gives 0.
                                    long posDelta = position.GetItemVal("PosDelta");
                                    if (posDelta != long.MinValue)
                                    {
                                        p.PosDelta = Math.Round(posDelta / 10000000000m, 4, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        p.PosDelta = 0;
                                    }

                                    #endregion 持倉Delta

                                    #region 取得商品中文名稱

                                    // A non-empty lookup result replaces ChineseContractName. An
                                    // empty or null result leaves whatever the constructor set.
                                    string chineseName = UserControl4.QuoteAPI.SymbolLookup(-4, position.Symbol);
                                    if (!String.IsNullOrEmpty(chineseName))
                                    {
                                        p.ChineseContractName = chineseName;
                                    }

                                    #endregion 取得商品中文名稱

                                    #region 交易API Wrapper會與持倉推送的保證金與手續費有差異，是由交易API Wrapper試算，交易API Wrapper 的定義為CTCM_MGN會要存資料到緩衝區
                                    
                                    #region 已用保證金

                                    // Each of these dictionaries is keyed by Account+Symbol. When
                                    // it holds an entry, that entry overrides the value the
                                    // constructor took from the pushed position; with no entry,
                                    // the pushed value stays. The single out variable _usedMargin
                                    // is reused for every lookup.
                                    decimal _usedMargin = 0;
                                    if (Common.m_dict_UsedMargin.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.UsedMargin = _usedMargin;
                                    }

                                    #endregion 已用保證金

                                    #region 凍結保證金

                                    if (Common.m_dict_FrozenMargin.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.FrozenMargin = _usedMargin;
                                    }

                                    #endregion 凍結保證金

                                    #region 手續費

                                    if (Common.m_dict_Commission.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.Commission = _usedMargin;
                                    }

                                    #endregion 手續費

                                    #region 開倉金額

                                    if (Common.m_dict_OpenAmount.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.OpenAmount = _usedMargin;
                                    }

                                    #endregion 開倉金額

                                    #region 平倉金額

                                    if (Common.m_dict_CloseAmount.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CloseAmount = _usedMargin;
                                    }

                                    #endregion 平倉金額

                                    #region 逐日盯市平倉損益

                                    if (Common.m_dict_CloseProfitByDate.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CloseProfitByDate = _usedMargin;
                                    }

                                    #endregion 逐日盯市平倉損益

                                    #region 逐筆對沖平倉損益

                                    if (Common.m_dict_CloseProfitByTrade.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CloseProfitByTrade = _usedMargin;
                                    }

                                    #endregion 逐筆對沖平倉損益

                                    #region 昨日保證金

                                    if (Common.m_dict_PreMargin.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.PreMargin = _usedMargin;
                                    }

                                    #endregion 昨日保證金

                                    #region 凍結權利金

                                    if (Common.m_dict_FrozenCash.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.FrozenCash = _usedMargin;
                                    }

                                    #endregion 凍結權利金

                                    #region 權利金收支

                                    if (Common.m_dict_CashIn.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CashIn = _usedMargin;
                                    }

                                    #endregion 權利金收支

                                    #region 行權凍結

                                    // Values assigned to int properties are cast, which drops any
                                    // fraction, so 3.9 becomes 3. A value outside the int range
                                    // makes the cast throw an OverflowException; the per-item
                                    // catch then handles it, and the row is not handed on.
                                    if (Common.m_dict_StrikeFrozen.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.StrikeFrozen = (int)_usedMargin;
                                    }

                                    #endregion 行權凍結

                                    #region 行權凍結金額

                                    if (Common.m_dict_StrikeFrozenAmount.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.StrikeFrozenAmount = _usedMargin;
                                    }

                                    #endregion 行權凍結金額

                                    #region 棄權凍結

                                    if (Common.m_dict_AbandonFrozen.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.AbandonFrozen = (int)_usedMargin;
                                    }

                                    #endregion 棄權凍結

                                    #region 組合多頭庫存

                                    if (Common.m_dict_CombLongPosition.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CombLongPosition = (int)_usedMargin;
                                    }

                                    #endregion 組合多頭庫存

                                    #region 組合空頭庫存

                                    if (Common.m_dict_CombShortPosition.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CombShortPosition = (int)_usedMargin;
                                    }

                                    #endregion 組合空頭庫存

                                    #region 組合多頭凍結

                                    if (Common.m_dict_CombLongFrozen.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CombLongFrozen = (int)_usedMargin;
                                    }

                                    #endregion 組合多頭凍結

                                    #region 組合空頭凍結

                                    if (Common.m_dict_CombShortFrozen.TryGetValue(p.Account + p.Symbol, out _usedMargin))
                                    {
                                        p.CombShortFrozen = (int)_usedMargin;
                                    }

                                    #endregion 組合空頭凍結

                                    #endregion 交易API Wrapper會與持倉推送的保證金與手續費有差異，是由交易API Wrapper試算，交易API Wrapper 的定義為CTCM_MGN會要存資料到緩衝區

                                    #region 空單的成本要是負值

                                    // Short rows always carry a non-positive cost. Both 1500 and
                                    // -1500 become -1500, and an absent cost (long.MinValue)
                                    // becomes 0 rather than staying a marker.
                                    if (position.Side == Define.SIDE.Sell)
                                    {
                                        decimal positionCost = p.PositionCost == long.MinValue ? 0 : p.PositionCost;
                                        p.PositionCost = -Math.Abs(positionCost);
                                    }

                                    #endregion 空單的成本要是負值

                                    #region 取得成交與庫存匯率與幣別 for有跨幣商品-出金幣別會是結算幣別，入金幣別會有成交幣別因此會有成交與庫存匯率

                                    // With a usable rate, the client currency is set to the system
                                    // currency, and the rate is parsed from a second GetItemData
                                    // call; a non-numeric value gives 0. Without one, the client
                                    // currency comes from the instrument info and the rate is set
                                    // to long.MinValue.
                                    string exchangeRate = position.GetItemData("ExchangeRate");
                                    if (exchangeRate != long.MinValue.ToString() &&
                                        exchangeRate != "")
                                    {
                                        decimal.TryParse(position.GetItemData("ExchangeRate"), out decimal _exchangeRate);

                                        p.CurrencyToClient = p.CurrencyToSystem;
                                        p.ExchangeRate = _exchangeRate;
                                    }
                                    else
                                    {
                                        p.CurrencyToClient = Util.GetInstrumentInfo(position.Symbol).Currency;
                                        p.ExchangeRate = long.MinValue;
                                    }

                                    #endregion 取得成交與庫存匯率與幣別 for有跨幣商品-出金幣別會是結算幣別，入金幣別會有成交幣別因此會有成交與庫存匯率

                                    #region 市值

                                    // Market price uses a 10^6 scale, not 10^10, so "2500000"
                                    // gives 2.5 for all three values, and "-2500000" gives -2.5
                                    // with an absolute value of 2.5. Empty or the long.MinValue
                                    // text sets all three to the marker.
                                    string mp = position.GetItemData("MarketPrice");
                                    decimal m = 0;
                                    decimal.TryParse(mp, out m);
                                    if (mp != "" && mp != long.MinValue.ToString())
                                    {
                                        p.MarketValue = m / 1000000;
                                        p.AbsMarketValue = Math.Abs(m / 1000000);
                                        p.SumNetMarketValue = m / 1000000;
                                    }
                                    else
                                    {
                                        p.MarketValue = long.MinValue;
                                        p.AbsMarketValue = long.MinValue;
                                        p.SumNetMarketValue = long.MinValue;
                                    }

                                    #endregion 市值

                                    #region 下頁面訂閱Delta

                                    // The row stores a reference to itself in dataobj.
                                    p.dataobj = p;

                                    // Symbols starting with TC.F. or TC.S. get a fixed delta of
                                    // one. DeltaLong 10000000000 is 1 at the 10^10 scale, and
                                    // Delta is 1 formatted with Common.frac_Delta decimals, so
                                    // frac_Delta 2 gives "1.00". Other symbols keep what the
                                    // constructor set.
                                    if (p.Symbol.StartsWith("TC.F.") || p.Symbol.StartsWith("TC.S."))
                                    {
                                        p.DeltaLong = 10000000000;
                                        p.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                    }

                                    #endregion 下頁面訂閱Delta

                                    #region 更新部位總和資料

                                    // Called once per built item with a BrokerID-Account key, so
                                    // an account with several items triggers it several times per
                                    // pass.
                                    SendTotalPLToMargin(position.BrokerID + "-" + position.Account);

                                    #endregion 更新部位總和資料

                                    // Hands the finished row on, so every field and override above
                                    // must already be set on p before this call.
                                    SendMessageToUC4(p, true);

                                    // Only a present TodayProfit updates the closed-position
                                    // summary, keyed BrokerID-Account-Symbol. An absent key is not
                                    // created.
                                    if (_tdBSPnL != long.MinValue)
                                    {
                                        string key = position.BrokerID + "-" + position.Account + "-" + position.Symbol;
                                        if (Common.dic_closedPositionSummary.ContainsKey(key))
                                        {
                                            Common.dic_closedPositionSummary[key].TodayProfit = _tdBSPnL;
                                        }
                                    }
                                    // After each successful item the error-message flag is sent as
                                    // 0. The catch below sends 1 only for the COM-type error.
                                    Func.SendMessage(this, MessageType.CustomMessage, 0, "OrderManager_ShowPositionCOMErrorMsg");
                                }
                                catch (Exception e)
                                {
                                    // Per-item failure: it is logged with its stack trace, then
                                    // handled by kind. In every case the loop goes on with the
                                    // next index of this account.
                                    Func.SystemLogger(LogStatus.critical, this,
                                        e.Message + Environment.NewLine + e.StackTrace);

                                    //直接現實trans fail並重輯資料
                                    if (e.Message.Contains("COM") && e.Message.Contains("CLSID") ||
                                        e.Message.Contains("D5F1627F-0150-45C4-86EB-6FAAC952775C"))
                                    {
                                        // The account is queued again once only, and not by the
                                        // retry itself, so repeated failures end.
                                        if (!m_isRetryingPosition && !realTimePositionQueue.Contains(AccMask))
                                        {
                                            // The Contains check enumerates the concurrent queue,
                                            // so an entry for this account that is already waiting
                                            // is not added a second time.
                                            realTimePositionQueue.Enqueue(AccMask);
                                        }

                                        // Flag 1 is sent first. The two registration calls and a
                                        // 100 ms pause follow, and then the nested drain runs on
                                        // this same thread.
                                        Func.SendMessage(this, MessageType.CustomMessage, 1, "OrderManager_ShowPositionCOMErrorMsg");
                                        Common.RegisterTCoreDLL(32);
                                        Common.RegisterTCoreDLL(64);
                                        Thread.Sleep(100);

                                        // Only one nested call runs at a time. It drains the whole
                                        // queue, including this account, before returning. The outer
                                        // loop then carries on with the remaining indexes of this account.
                                        if (!m_isRetryingPosition)
                                        {
                                            m_isRetryingPosition = true;
                                            try
                                            {
                                                // Inside the nested call m_isRetryingPosition is
                                                // true, so a COM error there neither queues the
                                                // account again nor nests again. The finally resets
                                                // the flag even if the nested call throws.
                                                DequeuePosition(state);
                                            }
                                            finally
                                            {
                                                m_isRetryingPosition = false;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        Func.SendMessage(this, MessageType.CustomMessage, 0, "OrderManager_ShowPositionCOMErrorMsg");
                                    }
                                }
                            }

                            // The latest string for each account is stored, so a snapshot
                            // identical to the previous one for that account is not logged again.
                            if (!dict_rt_position_log_string.ContainsKey(AccMask) || dict_rt_position_log_string[AccMask] != strLog)
                            {
                                Func.SystemLogger(LogStatus.debug, this, "7strLog=" + strLog);
                                dict_rt_position_log_string[AccMask] = strLog;
                            }

                            // Stale-row cleanup. It iterates over a copy, which allows Remove
                            // inside the loop. A row matches when its BrokerID-Account equals
                            // AccMask and its symbol was not recorded this pass; this includes
                            // rows zeroed above and rows whose fetch failed. Each removal zeroes
                            // the quantities, sets isChanged and drops the symbol's six tracking
                            // entries, so a later reappearance counts as a change.
                            foreach (PositionData temp in Common.list_all_position.ToList())
                            {
                                if (temp.BrokerID + "-" + temp.Account == AccMask && !list_position_symbol.Contains(temp.Symbol))
                                {
                                    temp.Qty = 0;
                                    temp.SumLongQty = 0;
                                    temp.SumShortQty = 0;
                                    Common.list_all_position.Remove(temp);

                                    isChanged = true;

                                    lock (dict_accountSymbol_FloatProfitByDate)
                                    {
                                        if (dict_accountSymbol_FloatProfitByDate.ContainsKey(temp.Account + temp.Symbol))
                                        {
                                            dict_accountSymbol_FloatProfitByDate.Remove(temp.Account + temp.Symbol);
                                        }
                                    }

                                    lock (dict_accountSymbol_FloatProfitByTrade)
                                    {
                                        if (dict_accountSymbol_FloatProfitByTrade.ContainsKey(temp.Account + temp.Symbol))
                                        {
                                            dict_accountSymbol_FloatProfitByTrade.Remove(temp.Account + temp.Symbol);
                                        }
                                    }

                                    lock (dict_accountSymbol_SumLongQty)
                                    {
                                        if (dict_accountSymbol_SumLongQty.ContainsKey(temp.Account + temp.Symbol))
                                        {
                                            dict_accountSymbol_SumLongQty.Remove(temp.Account + temp.Symbol);
                                        }
                                    }

                                    lock (dict_accountSymbol_SumShortQty)
                                    {
                                        if (dict_accountSymbol_SumShortQty.ContainsKey(temp.Account + temp.Symbol))
                                        {
                                            dict_accountSymbol_SumShortQty.Remove(temp.Account + temp.Symbol);
                                        }
                                    }

                                    lock (dict_accountSymbol_LongAvailable)
                                    {
                                        if (dict_accountSymbol_LongAvailable.ContainsKey(temp.Account + temp.Symbol))
                                        {
                                            dict_accountSymbol_LongAvailable.Remove(temp.Account + temp.Symbol);
                                        }
                                    }

                                    lock (dict_accountSymbol_ShortAvailable)
                                    {
                                        if (dict_accountSymbol_ShortAvailable.ContainsKey(temp.Account + temp.Symbol))
                                        {
                                            dict_accountSymbol_ShortAvailable.Remove(temp.Account + temp.Symbol);
                                        }
                                    }
                                }
                            }

                            // Sent at most once per account pass, however many symbols changed or
                            // were removed.
                            if (isChanged)
                            {
                                Func.SendMessage(this, MessageType.CustomMessage, null, "OrderManager_PositionDataSumChange");
                            }

                            #region 更新OrderManager 浮動算式的結果

                            try
                            {
                                // Rows of this account in Common.positionDatas whose symbol was
                                // not recorded are zeroed at once under the lock. Their removal is
                                // queued to the object's Dispatcher and runs later, outside this
                                // lock. Rows marked IsTopMost stay in the collection with zero
                                // quantities. Each foreach iteration captures its own position
                                // variable, so each queued removal targets its own row.
                                lock (Common.positionDatas)
                                {
                                    foreach (PositionData position in Common.positionDatas.Cast<PositionData>().ToList())
                                    {
                                        if (position.BrokerID + "-" + position.Account == AccMask)
                                        {
                                            if (!list_position_symbol.Contains(position.Symbol))
                                            {
                                                position.Qty = 0;
                                                position.SumLongQty = 0;
                                                position.SumShortQty = 0;

                                                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                                                {
                                                    try
                                                    {
                                                        if (!position.IsTopMost)
                                                        {
                                                            Common.positionDatas.Remove(position);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(LogStatus.critical, this,
                                                            ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }
                                                }));
                                            }

                                            // A filtered row whose quantities are all zero,
                                            // including one zeroed just above, frees its symbol
                                            // from Common.list_filter_position_symbol. The filter
                                            // message is sent only when the symbol was actually in
                                            // that list.
                                            if (position.IsFilter &&
                                                position.Qty == 0 && position.SumLongQty == 0 && position.SumShortQty == 0 )
                                            {
                                                if (Common.list_filter_position_symbol.Contains(position.Symbol))
                                                {
                                                    Common.list_filter_position_symbol.Remove(position.Symbol);
                                                    Func.SendMessage(this,
                                                        MessageType.CustomMessage, null, "OrderManager_FilterPositionSymbol");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure in this block is logged, and the refresh messages
                                // below still run.
                                Func.SystemLogger(LogStatus.critical, this,
                                    e.Message + Environment.NewLine + e.StackTrace);
                            }

                            #endregion 更新OrderManager 浮動算式的結果

                            // These refresh messages go out on every pass, changed or not: one
                            // general refresh, then one for each non-empty group ID in
                            // Common.dict_groupID_showAcc.
                            Func.SendMessage(this, MessageType.CustomMessage, "", "OrderManager_UpdatePosition");
                            Func.SendMessage(this, MessageType.CustomMessage, null, "OrderManager_RefreshPositionData");
                            foreach (string groupID in Common.dict_groupID_showAcc.Keys)
                            {
                                if (groupID != "")
                                {
                                    Func.SendMessage(this, MessageType.CustomMessage,
                                        groupID, "OrderManager_RefreshPositionData");
                                }
                            }

                            // For any non-negative count, including 0, the account leaves the
                            // loading list. The reload-finished message is sent only once that
                            // list is empty; while other accounts are still loading, nothing is
                            // sent.
                            if (iTotal >= 0)
                            {
                                if (list_showLoading_position.Contains(AccMask))
                                {
                                    list_showLoading_position.Remove(AccMask);
                                    Func.SystemLogger(LogStatus.debug, this, "list_showLoading_position remove acc=" + AccMask);
                                }

                                if (list_showLoading_position.Count == 0)
                                {
                                    Func.SendMessage(this, MessageType.CustomMessage, null, "OrderManager_PositionReloadOK");
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Account-level failure: it is logged, and the while loop continues with the
                    // next queued account.
                    Func.SystemLogger(LogStatus.critical, this,
                        e.Message + Environment.NewLine + e.StackTrace);
                }
            }
        }

    }
}
