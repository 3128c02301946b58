/*
 * Turns each position push from the trade API into Position records and feeds the changed ones to
 * the order workspace, one command per record. A call names a feed type, an account mask and a row
 * count. Each row is read into one of three reused ADIPosition buffers, copied into a fresh
 * Position, and compared by key with the RtUptID and GreeksUptID stored by earlier calls to decide
 * which field groups are rebuilt and whether the record is queued at all. Update IDs, product
 * names, per-mask log summaries and per-mask counts all live in shared dictionaries that persist
 * between calls, so the result of one push depends on the pushes before it. Records are collected
 * in read order, then counted, summarized in the log, sorted and fed, with the last one flagged.
 */
using I4Framework;
using Newtonsoft.Json;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Windows;
using TCoreAPI;
using TCTradeWrapperAPILib;

using TCoreOrderService.Command;
using TCoreOrderService.Context;
namespace TCoreOrderService
{
    public partial class TCoreOrderService : Puzzle.Predefine.Interfaces.Services.Order.IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        /// <summary>
        /// Handles one position push from the trade API for one account mask. Type 7 is
        /// RealTimePosition, 8 and 11 are the combination feeds, 35 is GetSimPosition, and
        /// ZTradePosition has its own branch. Each row is read through a reused ADIPosition buffer,
        /// turned into a fresh Position, and queued to the order workspace. A Position is queued
        /// only when its RtUptID or GreeksUptID differs from the last one seen for its key. Any
        /// exception is logged and swallowed, so one bad row drops the rest of that push.
        /// </summary>
        public void OnPositionUpdate(int type, string accountMask, int count, bool bSim)
        {
            try
            {
                // An empty batch is the only signal that an account has no positions left. For
                // type 7 it raises OnPositionRemove for every account whose "BrokerId-AccountId"
                // equals the mask. Other types with count 0 are ignored.
                if (count == 0)
                {
                    if (type == (int)RpcReturnValueType.RealTimePosition)
                    {
                        string strLog = "";
                        // ToList snapshots the account values so the loop does not enumerate a
                        // collection that other threads may change.
                        foreach (TradingAccount account in _accounts.Values.ToList())
                        {
                            // The mask is compared with the account's broker id and account id
                            // joined by a hyphen, the same form later built as brokerAccount for
                            // each row. Example: broker "B1" with account "A9" matches the mask
                            // "B1-A9" and nothing else, so several accounts only match together if
                            // they share both ids.
                            if (account.BrokerId + "-" + account.AccountId == accountMask)
                            {
                                // Null goes in the first and last arguments, so subscribers get
                                // only the broker and account ids. Each matching account raises
                                // its own event. With no subscribers the null-conditional call
                                // does nothing, and the loop still finishes.
                                OnPositionRemove?.Invoke(null, account.BrokerId, account.AccountId, null);
                            }
                        }
                        strLog = accountMask;
                        // For an empty type-7 batch the log string is the bare mask. It is logged
                        // only when a previous entry for this mask exists and differs, so a mask
                        // never seen before writes no log line here.
                        if (dict_rt_position_log_string.ContainsKey(accountMask) == true)
                        {
                            // The stored summary is compared by value, so pushing the same empty
                            // batch twice logs at most once. A mask that first logged a full
                            // summary and then empties logs here once, because the bare mask
                            // differs from that summary.
                            if (dict_rt_position_log_string[accountMask] != strLog)
                            {
                                _logManager.Debug(this, "[OnPositionUpdate] 7strLog=" + strLog);
                                // Storing the bare mask means the next non-empty type-7 push for
                                // this mask always differs from it and is therefore logged by the
                                // summary check near the end.
                                dict_rt_position_log_string[accountMask] = strLog;
                            }
                        }
                    }
                    // Returning here skips the trade API check, the count tables, the count events
                    // and the feed. An empty push therefore never raises OnPositionCount with
                    // zero, and dict_position_count keeps whatever the last non-empty push stored.
                    return;
                }
                else
                {
                    // Type 6 batches with rows are ignored entirely.
                    if (type == 6)
                    {
                        return;
                    }
                }

                // Without a trade API nothing is read. A non-empty batch then produces no
                // positions, no counts and no log.
                if (_tradeApi != null)
                {
                    // positionList is local to this call, so every push starts empty. Only rows
                    // that pass every filter below and carry a changed update ID are added, which
                    // makes its final size the number of changed rows rather than the number of
                    // rows read.
                    List<Position> positionList = new List<Position>();

                    // strLog accumulates a one-line summary of every row, keyed by account mask.
                    // It is written to the debug log only when it differs from the last summary
                    // for that mask and feed, so repeated identical pushes do not flood the log.
                    string strLog = accountMask;

                    // Type 11 returns the same OptCombID and Symbol twice and never sends an empty
                    // batch. The cached combination rows for this account mask are therefore
                    // dropped before the new batch is read.
                    if (type == (int)RpcReturnValueType.GetUscCombPosition) //11=cc 同一OptCombID相同Symbol返回2次(寫死不反回0筆)
                    {
                        // TryRemove drops the whole entry for this mask and ignores whether one
                        // existed. The removed value is discarded, and nothing in this method
                        // reads _positions_comb again, so the entry stays absent after this call.
                        if (_positions_comb.TryRemove(accountMask, out var dummyItem))
                        {
                        }
                    }

                    // i is the row index handed to GetAccountData, so rows are requested in order
                    // from 0 up to count minus 1. A negative count makes the loop body never run,
                    // like a count of zero would, but it still passes the early return above.
                    for (int i = 0; i < count; i++)
                    {
                        // position only ever points at one of the shared buffer objects, never at
                        // a new one. Every value this row needs must therefore be read before the
                        // next GetAccountData call refills the same buffer.
                        TCTradeWrapperAPILib.ADIPosition position = null;
                        // There are three separate reusable buffers: one for simulated rows, one
                        // for combination types 8 and 11, and one for everything else. A
                        // combination push and a plain push can be in flight without overwriting
                        // each other's buffer. Two calls of the same kind share one buffer,
                        // though.
                        if (bSim == true)
                        {
                            // The buffer is created lazily through GetPositionItem on first use
                            // and kept in the field afterwards. From then on it is only cleared
                            // and refilled, so its object lives across rows and across calls.
                            if (m_adiSimPosition == null)
                            {
                                m_adiSimPosition = GetPositionItem();
                            }
                            else
                            {
                                // "ClearAllData" resets the reused buffer before the next fill.
                                // Without it, fields the back end leaves unset on this row would
                                // keep the previous row's values.
                                m_adiSimPosition.GetItemData("ClearAllData");
                            }
                            position = m_adiSimPosition;
                        }
                        else
                        {
                            // bSim is tested first, so a simulated row uses the simulated buffer
                            // whatever its type. Only non-simulated rows of type 8 or 11 reach the
                            // combination buffer.
                            if (type == (int)RpcReturnValueType.UsomCombPosition || type == (int)RpcReturnValueType.GetUscCombPosition)
                            {
                                if (m_adiCombPosition == null)
                                {
                                    m_adiCombPosition = GetPositionItem();
                                }
                                else
                                {
                                    m_adiCombPosition.GetItemData("ClearAllData");
                                }
                                position = m_adiCombPosition;
                            }
                            else
                            {
                                // Every other non-simulated type, including type 7 and
                                // ZTradePosition, shares m_adiPosition. Two such pushes running at
                                // once would fill the same object.
                                if (m_adiPosition == null)
                                {
                                    m_adiPosition = GetPositionItem();
                                }
                                else
                                {
                                    m_adiPosition.GetItemData("ClearAllData");
                                }
                                position = m_adiPosition;
                            }
                        }

                        // GetAccountData fills the shared buffer in place. A return of 0 ends the
                        // loop early, so rows after it are not read even if count was larger. Rows
                        // already collected are still logged and fed.
                        int ret = _tradeApi.GetAccountData(type, i, accountMask, position);
                        if (ret == 0)
                        {
                            break;
                        }

                        // The "unknow" check comes before the key is built and before any update
                        // ID is stored. Such rows leave no trace in the tracking tables, the log
                        // summary, the counts or the feed.
                        if (position.Symbol.Contains("unknow"))
                        {
                            continue;
                        }

                        // These identity values are copied out of the buffer once here and reused
                        // for the log line, the key, the show-name lookup and the Position fields,
                        // so later reads cannot see a different value.
                        string exchange = position.Exchange;
                        string symbol = position.Symbol;
                        string brokerId = position.BrokerID;
                        string account = position.Account;
                        string secType = position.SecurityType;

                        // The five quantities are taken from typed properties of the buffer. All
                        // of them go into the log line, but which ones reach the Position depends
                        // on the feed type: type 7 copies the sums, combination feeds derive them
                        // from Side, and ZTradePosition zeroes them.
                        int quantity = position.Quantity;
                        int longQty = position.SumLongQty;
                        int shortQty = position.SumShortQty;
                        int longAvail = position.LongAvailable;
                        int shortAvail = position.ShortAvailable;

                        // Combination feeds log only the TC.F2, TC.O2 and TC.FO symbols. These are
                        // the same symbols kept by the combination branch further down.
                        if (type == (int)RpcReturnValueType.UsomCombPosition || type == (int)RpcReturnValueType.GetUscCombPosition)
                        {
                            if (symbol.Contains("TC.F2") || symbol.Contains("TC.O2") || symbol.Contains("TC.FO"))
                            {
                                // Each logged row appends "|symbol,L=..,S=..,Q=..,LA=..,SA=..".
                                // Example: symbol X with long 5, short 2, quantity 3,
                                // long-available 5 and short-available 2 appends
                                // "|X,L=5,S=2,Q=3,LA=5,SA=2". The order of rows in the summary
                                // follows the back end, not the later sort.
                                strLog = strLog + "|" + symbol + ",L=" + longQty.ToString() + ",S=" + shortQty.ToString() + ",Q=" + quantity.ToString() + ",LA=" + longAvail.ToString() + ",SA=" + shortAvail.ToString();
                            }
                        }
                        else
                        {
                            // Non-combination rows are summarized before any filter runs, so rows
                            // later dropped by the multi-leg check or by a missing exchange,
                            // broker or account still appear in the log line.
                            strLog = strLog + "|" + symbol + ",L=" + longQty.ToString() + ",S=" + shortQty.ToString() + ",Q=" + quantity.ToString() + ",LA=" + longAvail.ToString() + ",SA=" + shortAvail.ToString();
                        }

                        string key = string.Empty;
                        // Multi-leg rows add OptCombID to the key, so two combinations on the same
                        // symbol and account get separate Position keys. They also get separate
                        // update-ID tracking.
                        bool isMultiLegs = IsMultiLegs(secType);
                        if (isMultiLegs)
                        {
                            // Position.KeyFormat2 receives OptCombID as its fifth argument, read
                            // as a string from the buffer, while KeyFormat below receives only the
                            // exchange, symbol, broker and account. This key is the one used for
                            // every update-ID lookup and is stored on the record as Key.
                            key = string.Format(Position.KeyFormat2, exchange, symbol, brokerId, account, position.GetItemData("OptCombID"));
                        }
                        else
                        {
                            key = string.Format(Position.KeyFormat, exchange, symbol, brokerId, account);
                        }

                        // brokerAccount uses the same hyphen-joined form as accountMask, and it is
                        // the key looked up in _accountsShowName under the reader lock below.
                        string brokerAccount = $"{brokerId}-{account}";
                        //ATSAPI原始帳號先找出來

                        string ShowName_likeOrigin = "";
                        // The reader lock must be released on every path. The try/catch keeps a
                        // lookup failure from skipping ReleaseReaderLock, and the waiting time is
                        // unbounded (-1). If the show name is absent, the raw account id is used.
                        _AccountLock.AcquireReaderLock(-1);
                        try
                        {
                            ShowName_likeOrigin = _accountsShowName.ContainsKey(brokerAccount) ? _accountsShowName[brokerAccount] : account;
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _AccountLock.ReleaseReaderLock();

                        // Which combination feed is trusted depends on TCTradeAPI_is_ready. When
                        // ready, only type 11 keeps multi-leg rows, because the other front end
                        // splits combinations into legs. When not ready, only type 8 keeps them.
                        // Keeping both would count a combination twice.
                        if (TCTradeAPI_is_ready)
                        {
                            //cc才要濾comb的 其它不用 因為rk前置會拆
                            if (isMultiLegs && type != (int)RpcReturnValueType.GetUscCombPosition)
                            {
                                // When ready, multi-leg rows of every type except 11 stop here,
                                // including type 8, type 7 and simulated rows. Their update ID is
                                // not touched, because the ID tables are read only after this
                                // point.
                                continue;
                            }
                        }
                        else
                        {
                            // When not ready, multi-leg rows of type 7, type 11, type 35 and
                            // ZTradePosition all stop here, and only type 8 carries multi-leg rows
                            // further.
                            if (isMultiLegs && type != (int)RpcReturnValueType.UsomCombPosition)
                            {
                                continue;
                            }
                        }

                        // A fresh Position for every row means no field carries over from an
                        // earlier push. All change detection therefore lives in the update-ID
                        // dictionaries, not in the record, and any field a branch below does not
                        // set stays at its default.
                        Position pos = new Position();

                        // ZTradePosition has its own complete mapping. Multi-leg rows are skipped
                        // here, and all quantity totals are forced to zero. Only the today and
                        // yesterday figures are carried over.
                        if (type == (int)RpcReturnValueType.ZTradePosition)
                        {
                            if (isMultiLegs == true)
                            {
                                continue;
                            }

                            DateTime transactionTime = DateTime.Now;

                            //申报的时间，UTC结构，具体数据格式为（Date*10000+time）例如2019-03-15 12:34:56存成20190315123456
                            try
                            {
                                int nTransactDate = position.TransactDate;
                                int nTransactTime = position.TransactTime;

                                // int.MinValue marks an unset date or time, and DateTime.Now is
                                // kept then. Example: date 20190315 with time 123456 gives
                                // 2019-03-15 12:34:56 UTC, which is then converted to local time.
                                // An out-of-range value throws inside the try block and also
                                // leaves DateTime.Now.
                                if (nTransactDate != int.MinValue && nTransactTime != int.MinValue)
                                {
                                    // Worked split of the packed values: 20190315 / 10000 gives
                                    // 2019, (20190315 % 10000) / 100 gives 3 and 20190315 % 100
                                    // gives 15; 123456 likewise gives 12, 34 and 56. A month of 13
                                    // or an hour of 25 makes the constructor throw, and the empty
                                    // catch keeps DateTime.Now.
                                    transactionTime = new DateTime(nTransactDate / 10000, (nTransactDate % 10000) / 100, nTransactDate % 100,
                                               nTransactTime / 10000, (nTransactTime % 10000) / 100, nTransactTime % 100, DateTimeKind.Utc);
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // When the fallback DateTime.Now is used, its Kind is Local, so
                            // ToLocalTime leaves it unchanged. Only a parsed UTC value is shifted.
                            pos.TransactionTimeUTC = transactionTime.ToLocalTime();

                            pos.iUpdateType = type;
                            // Key is the same string used for the update-ID tables, so a queued
                            // record can always be matched to its tracking entry.
                            pos.Key = key;

                            pos.BrokerID = brokerId;
                            pos.AccountID = account;
                            pos.Exchange = exchange;
                            pos.Symbol = symbol;
                            pos.TradeSymbol = position.GetItemData("Instrument");
                            // If the back end sends no Instrument, the trade symbol is looked up
                            // from the symbol. A failed lookup is logged and leaves TradeSymbol
                            // empty instead of aborting the row.
                            if (string.IsNullOrEmpty(pos.TradeSymbol))
                            {
                                try
                                {
                                    // GetInstrumentInfo is given the full symbol, and only its
                                    // Instrument property is kept. If the call or the property
                                    // read throws, the error is logged and the row carries on with
                                    // no trade symbol.
                                    var instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                                    pos.TradeSymbol = instrumentInfo.Instrument;
                                }
                                catch (Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                            }

                            // An empty string stands for a key never seen before. A first row
                            // whose RtUptID is also empty therefore compares equal and is treated
                            // as unchanged, while any non-empty first ID counts as a change.
                            string strOldRtUptID = "";
                            // Only string equality is tested, so any different ID counts as a
                            // change, whether it is larger, smaller or shorter than the stored
                            // one.
                            string strNewRtUptID = position.GetItemData("RtUptID");
                            if (_dctPosKeyToRtUpdID.ContainsKey(key))
                            {
                                strOldRtUptID = _dctPosKeyToRtUpdID[key];
                            }
                            // The new RtUptID is stored before the comparison. The next push for
                            // the same key therefore compares against this row even if the current
                            // row is later skipped.
                            _dctPosKeyToRtUpdID[key] = strNewRtUptID; //更新最新的UpdID

                            // An unchanged RtUptID means the static fields below were not rebuilt.
                            // This Position is a new object, so those fields stay at their
                            // defaults on the queued record. Consumers must check bRtUpdate before
                            // using them.
                            if (strNewRtUptID == strOldRtUptID)
                            {
                                // A row with an unchanged RtUptID can still be queued later if its
                                // GreeksUptID changed. It then arrives with default static fields,
                                // as the comment above says.
                                pos.bRtUpdate = false;
                            }
                            else
                            {
                                pos.bRtUpdate = true;

                                // The fields from here to the end of this branch, covering login,
                                // show name, security, symbol type, today and yesterday counts,
                                // contract terms and time values, are filled only when RtUptID
                                // changed.
                                pos.LoginID = position.LoginID;

                                pos.ShowAccount = ShowName_likeOrigin;

                                pos.Security = position.Security;
                                // GetSymbolType maps the raw SecurityType string read from the
                                // buffer earlier, the same value that decided isMultiLegs.
                                pos.SymbolType = GetSymbolType(secType);

                                //現貨position
                                pos.Quantity = 0;
                                pos.SumLongQty = 0;
                                pos.SumShortQty = 0;
                                pos.CombLongPosition = 0;
                                pos.CombShortPosition = 0;

                                pos.TodayBuyQty = position.TdBuyQty;
                                pos.TodaySellQty = position.TdSellQty;
                                pos.TodayTotalQty = position.TdTotalQty;

                                // TodayNetQty is derived from the two today fields just set.
                                // Example: buy 7 and sell 3 give 4, and buy 2 with sell 5 gives
                                // -3, so the sign carries the direction.
                                pos.TodayNetQty = pos.TodayBuyQty - pos.TodaySellQty;

                                pos.TodayLongQty = position.TodayLongQty;
                                pos.TodayShortQty = position.TodayShortQty;
                                // TodayQty is today's long minus today's short, for example 6 long
                                // and 2 short give 4. It uses different buffer fields from
                                // TodayNetQty above, so the two can differ.
                                pos.TodayQty = pos.TodayLongQty - pos.TodayShortQty;

                                pos.OpenVolume = position.OpenVolume;
                                pos.CloseVolume = position.CloseVolume;
                                // OpenAmount and CloseAmount are converted to decimals with the
                                // row's symbol passed to TCoreConvertToDecimal. The l-prefixed
                                // fields keep raw longs, and the display strings for these amounts
                                // are built later, outside this branch.
                                pos.OpenAmount = TCoreConvertToDecimal(pos.Symbol, position.OpenAmount);
                                pos.CloseAmount = TCoreConvertToDecimal(pos.Symbol, position.CloseAmount);
                                pos.lOpenAmount = position.OpenAmount;
                                pos.lCloseAmount = position.OpenAmount;

                                pos.Exchange = position.Exchange;
                                pos.Security = position.Security;
                                pos.Security2 = position.Security2;
                                pos.Month = position.Month;
                                pos.Month2 = position.Month2;
                                pos.CallPut = position.CallPut;
                                pos.CallPut2 = position.CallPut2;
                                pos.Strike = position.StrikePrice;
                                // Both strikes use display format -1, the one used for strikes and
                                // settlement prices throughout this method, and each string is
                                // built from the raw buffer value.
                                pos.StrikeString = TCoreConvertToDisplay(pos.Symbol, position.StrikePrice, -1);
                                pos.Strike2 = position.StrikePrice2;
                                pos.Strike2String = TCoreConvertToDisplay(pos.Symbol, position.StrikePrice2, -1);

                                // GetItemVal returns a long, and the cast stores it as an int
                                // count. The yesterday net is long minus short, for example 8 and
                                // 3 give 5.
                                pos.YdOrgLongQty = (int)position.GetItemVal("YdOrgLongQty");
                                pos.YdOrgShortQty = (int)position.GetItemVal("YdOrgShortQty");
                                pos.YdOrgQty = pos.YdOrgLongQty - pos.YdOrgShortQty;

                                pos.TdOpenQty = (int)position.GetItemVal("TdOpenQty");
                                pos.TdCloseQty = (int)position.GetItemVal("TdCloseQty");

                                //疊各類時間價值時，才刷新
                                long TimeValue = position.GetItemVal("TimeValue");
                                long LongTimeValue = position.GetItemVal("LongTimeValue");
                                long ShortTimeValue = position.GetItemVal("ShortTimeValue");
                                long TdTimeValue = position.GetItemVal("TdTimeValue");
                                long YdOrgTimeValue = position.GetItemVal("YdOrgTimeValue");

                                // pos is new for every row, so its Ori_ fields start at the
                                // default. These comparisons normally pass, except when the
                                // incoming value equals that default.
                                if (pos.Ori_TimeValue != TimeValue)
                                {
                                    // Ori_TimeValue is assigned before the two conversions because
                                    // both of them read the stored field, not the local. The
                                    // decimal and the string therefore always agree with the raw
                                    // value on the record.
                                    pos.Ori_TimeValue = TimeValue;
                                    pos.TimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TimeValue);
                                    pos.TimeValueString = ConvertToDollarGreeksString(pos.Ori_TimeValue);
                                }

                                if (pos.Ori_LongTimeValue != LongTimeValue)
                                {
                                    pos.Ori_LongTimeValue = LongTimeValue;
                                    pos.LongTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_LongTimeValue);
                                    pos.LongTimeValueString = ConvertToDollarGreeksString(pos.Ori_LongTimeValue);
                                }

                                if (pos.Ori_ShortTimeValue != ShortTimeValue)
                                {
                                    pos.Ori_ShortTimeValue = ShortTimeValue;
                                    pos.ShortTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_ShortTimeValue);
                                    pos.ShortTimeValueString = ConvertToDollarGreeksString(pos.Ori_ShortTimeValue);
                                }

                                if (pos.Ori_TdTimeValue != TdTimeValue)
                                {
                                    pos.Ori_TdTimeValue = TdTimeValue;
                                    pos.TdTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdTimeValue);
                                    pos.TdTimeValueString = ConvertToDollarGreeksString(pos.Ori_TdTimeValue);
                                }

                                // YdOrgTimeValue from the buffer lands in the Ori_YdTimeValue,
                                // YdTimeValue and YdTimeValueString fields, so the source name and
                                // the Position field names do not match one to one.
                                if (pos.Ori_YdTimeValue != YdOrgTimeValue)
                                {
                                    pos.Ori_YdTimeValue = YdOrgTimeValue;
                                    pos.YdTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdTimeValue);
                                    pos.YdTimeValueString = ConvertToDollarGreeksString(pos.Ori_YdTimeValue);
                                }
                            }//end RtUptID changed


                            // As with RtUptID, an empty old ID stands for a key never seen before,
                            // and both tables live in the same live dictionaries that type 7 uses.
                            string strOldGreeksUptID = "";
                            string strNewGreeksUptID = position.GetItemData("GreeksUptID");
                            if (_dctPosKeyToGreeksUpdID.ContainsKey(key))
                            {
                                strOldGreeksUptID = _dctPosKeyToGreeksUpdID[key];
                            }
                            // Greeks are tracked by their own GreeksUptID per key, independent of
                            // RtUptID. A row can carry new greeks with stale static fields, or the
                            // reverse.
                            _dctPosKeyToGreeksUpdID[key] = strNewGreeksUptID; //更新最新的UpdID

                            if (strNewGreeksUptID == strOldGreeksUptID)
                            {
                                // When both flags end up false the row is still built from the
                                // unconditional fields below, but the check near the end of the
                                // loop keeps it out of positionList, so that work is discarded.
                                pos.bGreeksUpdate = false;
                            }
                            else
                            {
                                pos.bGreeksUpdate = true;

                                // The raw PosDelta is stored in lPosDelta even when it is the
                                // long.MinValue marker. The marker therefore survives on the
                                // record while PosDelta itself shows 0.
                                long lPosDelta = position.GetItemVal("PosDelta");
                                pos.lPosDelta = lPosDelta;
                                if (lPosDelta != long.MinValue)
                                {
                                    // PosDelta and PosGamma arrive scaled by _tenBillion and are
                                    // rounded to 4 places, with midpoints rounded away from zero.
                                    // For example, 12345678901 becomes 1.2346. long.MinValue means
                                    // "no value" and is shown as 0.
                                    pos.PosDelta = Math.Round((decimal)lPosDelta / _tenBillion, 4, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    pos.PosDelta = 0;
                                }

                                long lTdPosDelta = position.GetItemVal("TdPosDelta");
                                // TdPosDelta and YdPosDelta go through TCoreConvertToDecimal with
                                // the symbol, not through the _tenBillion division and four-place
                                // rounding applied to PosDelta, so the three deltas can be scaled
                                // differently.
                                pos.TdPosDelta = TCoreConvertToDecimal(pos.Symbol, lTdPosDelta);

                                long lYdPosDelta = position.GetItemVal("YdOrgPosDelta");
                                pos.YdPosDelta = TCoreConvertToDecimal(pos.Symbol, lYdPosDelta);

                                // PosGamma follows the PosDelta rule: division by _tenBillion,
                                // four decimals rounded away from zero, with long.MinValue shown
                                // as 0 and kept raw in lPosGamma.
                                long lPosGamma = position.GetItemVal("PosGamma");
                                pos.lPosGamma = lPosGamma;
                                if (lPosGamma != long.MinValue)
                                {
                                    pos.PosGamma = Math.Round((decimal)lPosGamma / _tenBillion, 4, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    pos.PosGamma = 0;
                                }

                                // The delta and gamma strings are built from the rounded decimals
                                // through Normalize, while the today and yesterday delta strings
                                // come straight from the raw longs through TCoreConvertToDisplay.
                                pos.PosDeltaString = Normalize(pos.PosDelta).ToString();

                                pos.TdPosDeltaString = TCoreConvertToDisplay(pos.Symbol, lTdPosDelta);
                                pos.YdPosDeltaString = TCoreConvertToDisplay(pos.Symbol, lYdPosDelta);

                                pos.PosGammaString = Normalize(pos.PosGamma).ToString();


                                // Dollar deltas are read by their $-prefixed item names, together
                                // with their Td and YdOrg variants and the skew delta, before any
                                // of them is compared.
                                long lDDelta = position.GetItemVal("$Delta");
                                long lTdDDelta = position.GetItemVal("Td$Delta");
                                long lYdDDelta = position.GetItemVal("YdOrg$Delta");
                                long lDSkewDelta = position.GetItemVal("$SkewDelta");

                                // Every dollar greek follows one pattern: store the raw long in
                                // its Ori_ field, then build the decimal and the display string
                                // from that stored value. A raw value equal to the fresh
                                // Position's default skips all three, leaving the defaults in
                                // place.
                                if (pos.Ori_DDelta != lDDelta)
                                {
                                    pos.Ori_DDelta = lDDelta;
                                    pos.DDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DDelta);
                                    pos.DDeltaString = ConvertToDollarGreeksString(pos.Ori_DDelta);
                                }

                                if (pos.Ori_TdDDelta != lTdDDelta)
                                {
                                    pos.Ori_TdDDelta = lTdDDelta;
                                    pos.TdDDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDDelta);
                                    pos.TdDDeltaString = ConvertToDollarGreeksString(pos.Ori_TdDDelta);
                                }

                                if (pos.Ori_YdDDelta != lYdDDelta)
                                {
                                    pos.Ori_YdDDelta = lYdDDelta;
                                    pos.YdDDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDDelta);
                                    pos.YdDDeltaString = ConvertToDollarGreeksString(pos.Ori_YdDDelta);
                                }

                                // $SkewDelta lands in Ori_DSkewDelta, DSkewDelta and
                                // DSkewDeltaString, the same three forms as the other dollar
                                // deltas.
                                if (pos.Ori_DSkewDelta != lDSkewDelta)
                                {
                                    pos.Ori_DSkewDelta = lDSkewDelta;
                                    pos.DSkewDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DSkewDelta);
                                    pos.DSkewDeltaString = ConvertToDollarGreeksString(pos.Ori_DSkewDelta);
                                }

                                // Gamma has five raw values, total, long, short, today and
                                // yesterday, and each has its own Ori_ field, so each one is
                                // compared and filled on its own.
                                long lDGamma = position.GetItemVal("$Gamma");
                                long lDLongGamma = position.GetItemVal("$LongGamma");
                                long lDShortGamma = position.GetItemVal("$ShortGamma");
                                long lTdDGamma = position.GetItemVal("Td$Gamma");
                                long lYdDGamma = position.GetItemVal("YdOrg$Gamma");

                                if (pos.Ori_DGamma != lDGamma)
                                {
                                    pos.Ori_DGamma = lDGamma;
                                    pos.DGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DGamma);
                                    pos.DGammaString = ConvertToDollarGreeksString(pos.Ori_DGamma);
                                }

                                if (pos.Ori_DLongGamma != lDLongGamma)
                                {
                                    pos.Ori_DLongGamma = lDLongGamma;
                                    pos.DLongGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DLongGamma);
                                    pos.DLongGammaString = ConvertToDollarGreeksString(pos.Ori_DLongGamma);
                                }

                                if (pos.Ori_DShortGamma != lDShortGamma)
                                {
                                    pos.Ori_DShortGamma = lDShortGamma;
                                    pos.DShortGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DShortGamma);
                                    pos.DShortGammaString = ConvertToDollarGreeksString(pos.Ori_DShortGamma);
                                }

                                if (pos.Ori_TdDGamma != lTdDGamma)
                                {
                                    pos.Ori_TdDGamma = lTdDGamma;
                                    pos.TdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDGamma);
                                    pos.TdDGammaString = ConvertToDollarGreeksString(pos.Ori_TdDGamma);
                                }

                                if (pos.Ori_YdDGamma != lYdDGamma)
                                {
                                    pos.Ori_YdDGamma = lYdDGamma;
                                    pos.YdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDGamma);
                                    pos.YdDGammaString = ConvertToDollarGreeksString(pos.Ori_YdDGamma);
                                }


                                // The 1Pct item names map to Pct-prefixed fields; the leading
                                // digit is dropped from the property names, so 1Pct$Gamma becomes
                                // Ori_PctDGamma, PctDGamma and PctDGammaString.
                                long l1PctDGamma = position.GetItemVal("1Pct$Gamma");
                                long l1PctTdDGamma = position.GetItemVal("1PctTd$Gamma");
                                long l1PctYdDGamma = position.GetItemVal("1PctYdOrg$Gamma");

                                if (pos.Ori_PctDGamma != l1PctDGamma)
                                {
                                    pos.Ori_PctDGamma = l1PctDGamma;
                                    pos.PctDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctDGamma);
                                    pos.PctDGammaString = ConvertToDollarGreeksString(pos.Ori_PctDGamma);
                                }

                                if (pos.Ori_PctTdDGamma != l1PctTdDGamma)
                                {
                                    pos.Ori_PctTdDGamma = l1PctTdDGamma;
                                    pos.PctTdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctTdDGamma);
                                    pos.PctTdDGammaString = ConvertToDollarGreeksString(pos.Ori_PctTdDGamma);
                                }

                                if (pos.Ori_PctYdDGamma != l1PctYdDGamma)
                                {
                                    pos.Ori_PctYdDGamma = l1PctYdDGamma;
                                    pos.PctYdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctYdDGamma);
                                    pos.PctYdDGammaString = ConvertToDollarGreeksString(pos.Ori_PctYdDGamma);
                                }

                                // Vega has total, today and yesterday values only, with no long
                                // and short split, unlike gamma and theta.
                                long lDVega = position.GetItemVal("$Vega");
                                long lTdDVega = position.GetItemVal("Td$Vega");
                                long lYdDVega = position.GetItemVal("YdOrg$Vega");

                                if (pos.Ori_DVega != lDVega)
                                {
                                    pos.Ori_DVega = lDVega;
                                    pos.DVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVega);
                                    pos.DVegaString = ConvertToDollarGreeksString(pos.Ori_DVega);
                                }

                                if (pos.Ori_TdDVega != lTdDVega)
                                {
                                    pos.Ori_TdDVega = lTdDVega;
                                    pos.TdDVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDVega);
                                    pos.TdDVegaString = ConvertToDollarGreeksString(pos.Ori_TdDVega);
                                }

                                if (pos.Ori_YdDVega != lYdDVega)
                                {
                                    pos.Ori_YdDVega = lYdDVega;
                                    pos.YdDVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDVega);
                                    pos.YdDVegaString = ConvertToDollarGreeksString(pos.Ori_YdDVega);
                                }

                                // Theta has the same five-way split as gamma: total, long, short,
                                // today and yesterday, each tracked separately.
                                long lDTheta = position.GetItemVal("$Theta");
                                long lDLongTheta = position.GetItemVal("$LongTheta");
                                long lDShortTheta = position.GetItemVal("$ShortTheta");

                                long lTdDTheta = position.GetItemVal("Td$Theta");
                                long lYdDTheta = position.GetItemVal("YdOrg$Theta");

                                if (pos.Ori_DTheta != lDTheta)
                                {
                                    pos.Ori_DTheta = lDTheta;
                                    pos.DTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DTheta);
                                    pos.DThetaString = ConvertToDollarGreeksString(pos.Ori_DTheta);
                                }

                                if (pos.Ori_DLongTheta != lDLongTheta)
                                {
                                    pos.Ori_DLongTheta = lDLongTheta;
                                    pos.DLongTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DLongTheta);
                                    pos.DLongThetaString = ConvertToDollarGreeksString(pos.Ori_DLongTheta);
                                }

                                if (pos.Ori_DShortTheta != lDShortTheta)
                                {
                                    pos.Ori_DShortTheta = lDShortTheta;
                                    pos.DShortTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DShortTheta);
                                    pos.DShortThetaString = ConvertToDollarGreeksString(pos.Ori_DShortTheta);
                                }

                                if (pos.Ori_TdDTheta != lTdDTheta)
                                {
                                    pos.Ori_TdDTheta = lTdDTheta;
                                    pos.TdDTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDTheta);
                                    pos.TdDThetaString = ConvertToDollarGreeksString(pos.Ori_TdDTheta);
                                }

                                if (pos.Ori_YdDTheta != lYdDTheta)
                                {
                                    pos.Ori_YdDTheta = lYdDTheta;
                                    pos.YdDTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDTheta);
                                    pos.YdDThetaString = ConvertToDollarGreeksString(pos.Ori_YdDTheta);
                                }

                                // Rho, like vega, has only total, today and yesterday values.
                                long lDRho = position.GetItemVal("$Rho");
                                long lTdDRho = position.GetItemVal("Td$Rho");
                                long lYdDRho = position.GetItemVal("YdOrg$Rho");

                                if (pos.Ori_DRho != lDRho)
                                {
                                    pos.Ori_DRho = lDRho;
                                    pos.DRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DRho);
                                    pos.DRhoString = ConvertToDollarGreeksString(pos.Ori_DRho);
                                }

                                if (pos.Ori_TdDRho != lTdDRho)
                                {
                                    pos.Ori_TdDRho = lTdDRho;
                                    pos.TdDRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDRho);
                                    pos.TdDRhoString = ConvertToDollarGreeksString(pos.Ori_TdDRho);
                                }

                                if (pos.Ori_YdDRho != lYdDRho)
                                {
                                    pos.Ori_YdDRho = lYdDRho;
                                    pos.YdDRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDRho);
                                    pos.YdDRhoString = ConvertToDollarGreeksString(pos.Ori_YdDRho);
                                }


                                // The higher-order dollar greeks have a single total each.
                                // 1Pct$Vanna is the only percentage variant among them, and $Speed
                                // is the only one scaled before conversion.
                                long lDCharm = position.GetItemVal("$Charm");
                                long lDVanna = position.GetItemVal("$Vanna");
                                long l1PctDVanna = position.GetItemVal("1Pct$Vanna");
                                long lDVomma = position.GetItemVal("$Vomma");
                                long lDSpeed = position.GetItemVal("$Speed");
                                long lDZomma = position.GetItemVal("$Zomma");

                                if (pos.Ori_DCharm != lDCharm)
                                {
                                    pos.Ori_DCharm = lDCharm;
                                    pos.DCharm = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DCharm);
                                    pos.DCharmString = ConvertToDollarGreeksString(pos.Ori_DCharm);
                                }

                                if (pos.Ori_DVanna != lDVanna)
                                {
                                    pos.Ori_DVanna = lDVanna;
                                    pos.DVanna = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVanna);
                                    pos.DVannaString = ConvertToDollarGreeksString(pos.Ori_DVanna);
                                }

                                if (pos.Ori_PctDVanna != l1PctDVanna)
                                {
                                    pos.Ori_PctDVanna = l1PctDVanna;
                                    pos.PctDVanna = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctDVanna);
                                    pos.PctDVannaString = ConvertToDollarGreeksString(pos.Ori_PctDVanna);
                                }

                                if (pos.Ori_DVomma != lDVomma)
                                {
                                    pos.Ori_DVomma = lDVomma;
                                    pos.DVomma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVomma);
                                    pos.DVommaString = ConvertToDollarGreeksString(pos.Ori_DVomma);
                                }

                                if (pos.Ori_DSpeed != lDSpeed)
                                {
                                    pos.Ori_DSpeed = lDSpeed;
                                    long lDSpeedTmp = pos.Ori_DSpeed;
                                    // $Speed is already multiplied by 0.01 upstream, so it is
                                    // divided by 100 before display to avoid applying the factor
                                    // twice. The long.MinValue "no value" marker is passed through
                                    // undivided so it stays recognisable. Integer division
                                    // truncates toward zero, for example 199 becomes 1.
                                    lDSpeedTmp = lDSpeedTmp == long.MinValue ? lDSpeedTmp : lDSpeedTmp / 100;
                                    pos.DSpeed = TCoreConvertToDecimal(pos.Symbol, lDSpeedTmp); // 在計算Speed時預設乘上0.01，因此在轉為顯示時避免重複乘因此除100
                                    pos.DSpeedString = ConvertToDollarGreeksString(lDSpeedTmp);
                                }

                                if (pos.Ori_DZomma != lDZomma)
                                {
                                    pos.Ori_DZomma = lDZomma;
                                    pos.DZomma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DZomma);
                                    pos.DZommaString = ConvertToDollarGreeksString(pos.Ori_DZomma);
                                }
                            }

                            // Working long and short quantities are assembled last, from the
                            // fields already set on pos.
                            GetWorkingQty(pos); //最後要組 WorkingLong WorkingShort

                            // Everything from here to the end of the ZTradePosition branch is set
                            // on every row, whether or not either update ID changed, so these
                            // fields are current even on a greeks-only record.
                            long lOpenAmount = position.OpenAmount;
                            long lCloseAmount = position.CloseAmount;
                            // These amount strings are built outside the RtUptID branch, while the
                            // decimal amounts are set only inside it. A row with an unchanged
                            // RtUptID therefore carries current strings next to default decimal
                            // amounts.
                            pos.OpenAmountString = TCoreConvertToDisplay(pos.Symbol, lOpenAmount);
                            pos.CloseAmountString = TCoreConvertToDisplay(pos.Symbol, lCloseAmount);

                            // HedgeFlag is copied as the raw string from the buffer, with no
                            // mapping.
                            pos.HedgeFlag = position.GetItemData("HedgeFlag");

                            // The estimated commission keeps three forms: a decimal from
                            // TCoreConvertToDecimal, the raw long in lEstCommission and a display
                            // string.
                            long EstCommission = position.GetItemVal("EstCommission");
                            pos.EstCommission = TCoreConvertToDecimal(pos.Symbol, EstCommission);
                            pos.lEstCommission = EstCommission;
                            pos.EstCommissionString = TCoreConvertToDisplay(pos.Symbol, EstCommission);

                            // Close profit by trade and by date each keep a decimal, a raw long
                            // and a display string, all from the same local so the three agree.
                            long lCloseProfitByTrade = position.CloseProfitByTrade;
                            long lCloseProfitByDate = position.CloseProfitByDate;
                            pos.CloseProfitByTrade = TCoreConvertToDecimal(pos.Symbol, lCloseProfitByTrade);
                            pos.lCloseProfitByTrade = lCloseProfitByTrade;
                            pos.CloseProfitByDate = TCoreConvertToDecimal(pos.Symbol, lCloseProfitByDate);
                            pos.lCloseProfitByDate = lCloseProfitByDate;
                            pos.CloseProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, lCloseProfitByTrade);
                            pos.CloseProfitByDateString = TCoreConvertToDisplay(pos.Symbol, lCloseProfitByDate);

                            // The seven PnL figures are read first, then converted in two passes
                            // with the symbol: all decimals, then all display strings.
                            long rtPnL_Plus_rtDPnL = position.GetItemVal("PnL");
                            long TdBSPnL = position.GetItemVal("TdBSPnL");
                            long TdBuyPnL = position.GetItemVal("TdBuyPnL");
                            long TdSellPnL = position.GetItemVal("TdSellPnL");
                            long YdOrgPnL = position.GetItemVal("YdOrgPnL");
                            long YdOrgLongPnL = position.GetItemVal("YdOrgLongPnL");
                            long YdOrgShortPnL = position.GetItemVal("YdOrgShortPnL");

                            pos.PnL = TCoreConvertToDecimal(pos.Symbol, rtPnL_Plus_rtDPnL);
                            pos.TdBSPnL = TCoreConvertToDecimal(pos.Symbol, TdBSPnL);
                            pos.TdBuyPnL = TCoreConvertToDecimal(pos.Symbol, TdBuyPnL);
                            pos.TdSellPnL = TCoreConvertToDecimal(pos.Symbol, TdSellPnL);
                            pos.YdOrgPnL = TCoreConvertToDecimal(pos.Symbol, YdOrgPnL);
                            pos.YdOrgLongPnL = TCoreConvertToDecimal(pos.Symbol, YdOrgLongPnL);
                            pos.YdOrgShortPnL = TCoreConvertToDecimal(pos.Symbol, YdOrgShortPnL);

                            pos.PnLString = TCoreConvertToDisplay(pos.Symbol, rtPnL_Plus_rtDPnL);
                            pos.TdBSPnLString = TCoreConvertToDisplay(pos.Symbol, TdBSPnL);
                            pos.TdBuyPnLString = TCoreConvertToDisplay(pos.Symbol, TdBuyPnL);
                            pos.TdSellPnLString = TCoreConvertToDisplay(pos.Symbol, TdSellPnL);
                            pos.YdOrgPnLString = TCoreConvertToDisplay(pos.Symbol, YdOrgPnL);
                            pos.YdOrgLongPnLString = TCoreConvertToDisplay(pos.Symbol, YdOrgLongPnL);
                            pos.YdOrgShortPnLString = TCoreConvertToDisplay(pos.Symbol, YdOrgShortPnL);


                            // The theoretical PnL values get their decimals here, one read and one
                            // conversion at a time, and their strings are built together in the
                            // block below from the same locals.
                            long lTheoPnL = position.GetItemVal("TheoPnL");
                            pos.TheoPnL = TCoreConvertToDecimal(pos.Symbol, lTheoPnL);

                            long lTdBSTheoPnL = position.GetItemVal("TdBSTheoPnL");
                            pos.TdBSTheoPnL = TCoreConvertToDecimal(pos.Symbol, lTdBSTheoPnL);

                            long lTdBuyTheoPnL = position.GetItemVal("TdBuyTheoPnL");
                            pos.TdBuyTheoPnL = TCoreConvertToDecimal(pos.Symbol, lTdBuyTheoPnL);

                            long lTdSellTheoPnL = position.GetItemVal("TdSellTheoPnL");
                            pos.TdSellTheoPnL = TCoreConvertToDecimal(pos.Symbol, lTdSellTheoPnL);

                            long lYdOrgTheoPnL = position.GetItemVal("YdOrgTheoPnL");
                            // YdOrgTheoPnL is stored as YdTheoPnL, and its long and short variants
                            // drop the Org part the same way, so the field names differ from the
                            // item names.
                            pos.YdTheoPnL = TCoreConvertToDecimal(pos.Symbol, lYdOrgTheoPnL);

                            long lYdOrgLongTheoPnL = position.GetItemVal("YdOrgLongTheoPnL");
                            pos.YdLongTheoPnL = TCoreConvertToDecimal(pos.Symbol, lYdOrgLongTheoPnL);

                            long lYdOrgShortTheoPnL = position.GetItemVal("YdOrgShortTheoPnL");
                            pos.YdShortTheoPnL = TCoreConvertToDecimal(pos.Symbol, lYdOrgShortTheoPnL);

                            pos.TheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTheoPnL);
                            pos.TdBSTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTdBSTheoPnL);
                            pos.TdBuyTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTdBuyTheoPnL);
                            pos.TdSellTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTdSellTheoPnL);
                            pos.YdTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lYdOrgTheoPnL);
                            pos.YdLongTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lYdOrgLongTheoPnL);
                            pos.YdShortTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lYdOrgShortTheoPnL);


                            // Here TheoMktVal goes through TCoreConvertToDecimal and
                            // TCoreConvertToDisplay only. The _tenBillion override used by type 7
                            // and type 35 is not applied to ZTradePosition records.
                            long theoMktVal = position.GetItemVal("TheoMktVal");
                            pos.TheoMktVal = TCoreConvertToDecimal(pos.Symbol, theoMktVal);
                            pos.lTheoMktVal = theoMktVal;
                            pos.TheoMktValString = TCoreConvertToDisplay(pos.Symbol, theoMktVal);

                            // Commission keeps the decimal and the raw long from the typed
                            // Commission property of the buffer.
                            pos.Commission = TCoreConvertToDecimal(pos.Symbol, position.Commission);
                            pos.lCommission = position.Commission;

                            // TodayProfit is read by item name and kept as decimal, raw long and
                            // display string.
                            long TodayProfit = position.GetItemVal("TodayProfit");
                            pos.TodayProfit = TCoreConvertToDecimal(pos.Symbol, TodayProfit);
                            pos.lTodayProfit = TodayProfit;
                            pos.TodayProfitString = TCoreConvertToDisplay(pos.Symbol, TodayProfit);

                            // EndTheoryByTrade, TheoPnLByTrade and Theory follow the same read,
                            // convert, display order as the type-7 greeks branch, but here they
                            // are refreshed on every row.
                            long lEndTheoryByTrade = position.GetItemVal("EndTheoryByTrade");
                            long lTheoPnLByTrade = position.GetItemVal("TheoPnLByTrade");
                            long lTheory = position.GetItemVal("Theory");

                            pos.EndTheoryByTrade = TCoreConvertToDecimal(pos.Symbol, lEndTheoryByTrade);
                            pos.TheoPnLByTrade = TCoreConvertToDecimal(pos.Symbol, lTheoPnLByTrade);
                            pos.Theory = TCoreConvertToDecimal(pos.Symbol, lTheory);

                            pos.EndTheoryByTradeString = TCoreConvertToDisplay(pos.Symbol, lEndTheoryByTrade);
                            pos.TheoPnLByTradeString = TCoreConvertToDisplay(pos.Symbol, lTheoPnLByTrade);
                            pos.TheoryString = TCoreConvertToDisplay(pos.Symbol, lTheory);

                            pos.CommissionString = TCoreConvertToDisplay(pos.Symbol, pos.Commission);

                            // CurrencyToClient comes from GetItemData by name, while Currency
                            // comes from the typed CurrencyToSystem property, so the two fields
                            // have different sources.
                            pos.CurrencyToClient = position.GetItemData("CurrencyToClient");
                            pos.Currency = position.CurrencyToSystem;
                        }
                        else
                        {
                            //只有cc有 需要分指數股個股格式(因為cc不像rk會拆)
                            pos.iUpdateType = type;
                            // Combination feeds carry no transaction time, so TransactionTimeUTC
                            // is filled only for the other types.
                            if (type != (int)RpcReturnValueType.UsomCombPosition && type != (int)RpcReturnValueType.GetUscCombPosition)
                            {
                                // The parsing matches the ZTradePosition branch, including the
                                // silent fallback to DateTime.Now when the date or time is unset
                                // or out of range, so types 7 and 35 always end up with some
                                // transaction time.
                                DateTime transactionTime = DateTime.Now;

                                //申报的时间，UTC结构，具体数据格式为（Date*10000+time）例如2019-03-15 12:34:56存成20190315123456
                                try
                                {
                                    int nTransactDate = position.TransactDate;
                                    int nTransactTime = position.TransactTime;

                                    if (nTransactDate != int.MinValue && nTransactTime != int.MinValue)
                                    {
                                        transactionTime = new DateTime(nTransactDate / 10000, (nTransactDate % 10000) / 100, nTransactDate % 100,
                                                   nTransactTime / 10000, (nTransactTime % 10000) / 100, nTransactTime % 100, DateTimeKind.Utc);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                pos.TransactionTimeUTC = transactionTime.ToLocalTime();
                            }


                            // The key set here is the one used for both update-ID checks below,
                            // and for the product and feed steps at the end of the loop.
                            pos.Key = key;

                            pos.BrokerID = brokerId;
                            pos.AccountID = account;
                            pos.Exchange = exchange;
                            pos.Symbol = symbol;
                            // Unlike the ZTradePosition branch, an empty Instrument is left empty
                            // here; there is no lookup by symbol.
                            pos.TradeSymbol = position.GetItemData("Instrument");


                            // sOlderUptID stays empty when the key is new in whichever table is
                            // chosen below, so a first sighting with a non-empty ID always counts
                            // as changed.
                            string sOlderUptID = "";
                            string sNewUptID = position.GetItemData("RtUptID");

                            // Simulated rows keep their own update-ID table. A simulated and a
                            // live position with the same key then do not suppress each other's
                            // updates.
                            if (type != (int)RpcReturnValueType.GetSimPosition)
                            {
                                // Types 7, 8 and 11 share _dctPosKeyToRtUpdID with ZTradePosition
                                // rows. When two of these feeds produce the same key, each
                                // compares against the ID stored by whichever ran last.
                                if (_dctPosKeyToRtUpdID.ContainsKey(key) == true)
                                {
                                    sOlderUptID = _dctPosKeyToRtUpdID[key];
                                }
                                _dctPosKeyToRtUpdID[key] = sNewUptID; //更新最新的UpdID
                            }
                            else
                            {
                                if (_dctSimKeyToRtUpdID.ContainsKey(key) == true)
                                {
                                    sOlderUptID = _dctSimKeyToRtUpdID[key];
                                }
                                _dctSimKeyToRtUpdID[key] = sNewUptID; //更新最新的UpdID
                            }

                            if (sNewUptID == sOlderUptID)
                            {
                                // For combination rows this false is overwritten with true further
                                // down, so it only holds for types 7 and 35.
                                pos.bRtUpdate = false;
                            }
                            else
                            {
                                // Identity, naming and contract fields are filled only when the
                                // RtUptID changed; otherwise they stay at the fresh Position's
                                // defaults.
                                pos.bRtUpdate = true;

                                pos.LoginID = position.LoginID;
                                pos.UserName = position.UserName;
                                pos.BrokerName = position.BrokerName;
                                pos.AccountName = position.AccountName;
                                pos.ShowAccount = ShowName_likeOrigin;

                                pos.SymbolType = GetSymbolType(secType);

                                // SymbolA and SymbolB are copied here and again in the combination
                                // region, where empty legs are then parsed from the symbol.
                                pos.SymbolA = position.SymbolA;
                                pos.SymbolB = position.SymbolB;
                                // SpreadType is copied raw here. Only the combination region
                                // replaces an empty value with "0", so types 7 and 35 can carry an
                                // empty spread type into the product key.
                                pos.SpreadType = position.GetItemData("SpreadType");
                                pos.SpreadTypeString = position.GetItemData("SpreadTypeString");


                                pos.Security = position.Security;
                                pos.Security2 = position.Security2;
                                pos.Month = position.Month;
                                pos.Month2 = position.Month2;
                                pos.CallPut = position.CallPut;
                                pos.CallPut2 = position.CallPut2;
                                pos.Strike = position.StrikePrice;
                                // StrikeString is built from pos.Strike, the value just copied,
                                // using display format -1.
                                pos.StrikeString = TCoreConvertToDisplay(pos.Symbol, pos.Strike, -1);
                                pos.Strike2 = position.StrikePrice2;
                                pos.Strike2String = TCoreConvertToDisplay(pos.Symbol, pos.Strike2, -1);

                                // IsMultiLegs reflects the row's security type here; the
                                // combination region later forces it to true.
                                pos.IsMultiLegs = isMultiLegs;
                                // Three sides are mapped separately: the row's own side and one
                                // for each leg.
                                pos.BSType = GetBSType(position.Side);
                                pos.BSType1 = GetBSType(position.Side1);
                                pos.BSType2 = GetBSType(position.Side2);
                                // Any side other than buy or sell gives an empty BuySell label.
                                if (pos.BSType == BSType.BS_Buy)
                                {
                                    pos.BuySell = I4Framework.Func.GetResource("TradeReport.k30", "买").ToString();
                                }
                                else if (pos.BSType == BSType.BS_Sell)
                                {
                                    pos.BuySell = I4Framework.Func.GetResource("TradeReport.k31", "卖").ToString();
                                }
                                else
                                {
                                    pos.BuySell = "";
                                }
                            }

                            // At most one of the three regions below runs per row, chosen by type.
                            // ZTradePosition rows never reach them because they took the other
                            // branch above.
                            if (type == (int)RpcReturnValueType.UsomCombPosition || type == (int)RpcReturnValueType.GetUscCombPosition)
                            {
                                #region 組合策略

                                // Only TC.F2, TC.O2 and TC.FO symbols are kept from combination
                                // feeds. Every kept combination row is forced to count as a static
                                // update, so it is always queued, whatever its RtUptID.
                                if (!symbol.Contains("TC.F2") && !symbol.Contains("TC.O2") && !symbol.Contains("TC.FO"))
                                {
                                    // The skip happens after the RtUptID was stored, so a dropped
                                    // combination row still moves the tracking table on for its
                                    // key.
                                    continue;
                                }

                                pos.bRtUpdate = true;

                                pos.IsMultiLegs = true;
                                pos.SymbolA = position.SymbolA;
                                pos.SymbolB = position.SymbolB;
                                // When the back end leaves either leg empty, both legs are parsed
                                // from the combination symbol.
                                if (string.IsNullOrEmpty(pos.SymbolA) || string.IsNullOrEmpty(pos.SymbolB))
                                {
                                    // GetSymbolAB receives both current legs by ref, so a leg it
                                    // does not assign keeps the value already read from the
                                    // buffer.
                                    string symbolA = pos.SymbolA;
                                    string symbolB = pos.SymbolB;
                                    GetSymbolAB(pos.Symbol, ref symbolA, ref symbolB);
                                    pos.SymbolA = symbolA;
                                    pos.SymbolB = symbolB;
                                }

                                string spreadType = position.GetItemData("SpreadType");
                                // An empty SpreadType becomes "0", so the product key and resource
                                // lookups always see a value.
                                if (spreadType == "")
                                {
                                    spreadType = "0";
                                }
                                string spreadTypeString = position.GetItemData("SpreadTypeString");
                                pos.SpreadType = spreadType;
                                pos.SpreadTypeString = spreadTypeString;

                                // OptCombID is the same buffer value that went into the multi-leg
                                // key through KeyFormat2, so it also separates combinations in the
                                // update-ID tables.
                                string optCombID = position.GetItemData("OptCombID");
                                string optCombCode = position.GetItemData("OptCombCode");
                                // Some rows carry GroupCode instead of OptCombCode.
                                if (optCombCode == "")
                                {
                                    optCombCode = position.GetItemData("GroupCode");
                                }
                                pos.OptCombID = optCombID;
                                pos.OptCombCode = optCombCode;
                                string optCombCodeString = "";

                                // The display name is looked up as
                                // "OptCombCodeString.<code>.<third dot segment>". The combination
                                // symbol is tried first, then leg A, then leg B. If none matches,
                                // the plain code key is used, which falls back to the raw code
                                // itself.
                                if (!string.IsNullOrEmpty(pos.Symbol))
                                {
                                    // Example: code C with symbol "TC.O2.X.Y" splits into four
                                    // parts, takes index 2 and tries the key
                                    // "OptCombCodeString.C.X". Symbols with fewer than three parts
                                    // skip this lookup without error.
                                    string[] arrFindCode = pos.Symbol.Split('.');
                                    if (arrFindCode.Length >= 3)
                                    {
                                        optCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + optCombCode + "." + arrFindCode[2], "").ToString();
                                    }
                                }

                                if (string.IsNullOrEmpty(optCombCodeString))
                                {
                                    if (!string.IsNullOrEmpty(pos.SymbolA))
                                    {
                                        string[] arrFindCode = pos.SymbolA.Split('.');
                                        if (arrFindCode.Length >= 3)
                                        {
                                            optCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + optCombCode + "." + arrFindCode[2], "").ToString();
                                        }
                                    }
                                }
                                if (string.IsNullOrEmpty(optCombCodeString))
                                {
                                    if (!string.IsNullOrEmpty(pos.SymbolB))
                                    {
                                        string[] arrFindCode = pos.SymbolB.Split('.');
                                        if (arrFindCode.Length >= 3)
                                        {
                                            optCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + optCombCode + "." + arrFindCode[2], "").ToString();
                                        }
                                    }
                                }

                                if (string.IsNullOrEmpty(optCombCodeString))
                                {
                                    optCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + optCombCode, optCombCode).ToString();
                                }

                                // The three combination counts are read as longs and cast to int
                                // counts.
                                pos.OptCombEnableAmount = (int)position.GetItemVal("OptCombEnableAmount");
                                pos.LongSelfCloseVolume = (int)position.GetItemVal("LongSelfCloseVolume");
                                pos.ShortSelfCloseVolume = (int)position.GetItemVal("ShortSelfCloseVolume");
                                pos.OptCombCodeString = optCombCodeString;


                                // Both hedge flags are copied as raw strings, one per leg.
                                pos.HedgeFlag = position.GetItemData("HedgeFlag");
                                pos.HedgeFlag2 = position.GetItemData("HedgeFlag2");


                                // Split margin and used margin each keep a decimal, a raw long and
                                // a display string, all from one local.
                                long lSplitMargin = position.GetItemVal("SplitMargin");
                                pos.SplitMargin = TCoreConvertToDecimal(pos.Symbol, lSplitMargin);
                                pos.lSplitMargin = lSplitMargin;
                                pos.SplitMarginString = TCoreConvertToDisplay(pos.Symbol, lSplitMargin);

                                long lUsedMargin = position.UsedMargin;
                                pos.UsedMargin = TCoreConvertToDecimal(pos.Symbol, lUsedMargin);
                                pos.lUsedMargin = lUsedMargin;
                                pos.UsedMarginString = TCoreConvertToDisplay(pos.Symbol, lUsedMargin);

                                // Side 1 is long. Every other side value gives a negative
                                // Quantity, with the full quantity counted on the short side only
                                // when Side is 2. Any other side value counts on neither side.
                                pos.Quantity = position.Side == 1 ? quantity : -1 * quantity;

                                // Example: Side 1 with quantity 4 gives Quantity 4, SumLongQty 4
                                // and SumShortQty 0; Side 2 gives -4, 0 and 4; any other side
                                // gives -4, 0 and 0.
                                int sumLongQty = position.Side == 1 ? quantity : 0;
                                int sumShortQty = position.Side == 2 ? quantity : 0;
                                pos.SumLongQty = sumLongQty;
                                pos.SumShortQty = sumShortQty;

                                #endregion
                            }
                            else if (type == (int)RpcReturnValueType.RealTimePosition)
                            {
                                #region type7

                                //原本只cc需要，因為cc流量大 如果用會造成log爆量
                                if (pos.bRtUpdate == true)
                                {
                                    //現貨position
                                    pos.OpenDateUTC = position.OpenDate;

                                    // Open and close volumes, amounts, commission, margins,
                                    // settlement prices and frozen amounts are rebuilt only on an
                                    // RtUptID change; otherwise they stay at defaults on this
                                    // record.
                                    pos.OpenVolume = position.OpenVolume;
                                    pos.CloseVolume = position.CloseVolume;

                                    // Each amount is read once into a tmp_ local, so the decimal
                                    // set here and the string built below come from the same raw
                                    // value.
                                    long tmp_OpenAmount = position.OpenAmount;
                                    pos.OpenAmount = TCoreConvertToDecimal(pos.Symbol, tmp_OpenAmount);
                                    long tmp_CloseAmount = position.CloseAmount;
                                    pos.CloseAmount = TCoreConvertToDecimal(pos.Symbol, tmp_CloseAmount);
                                    pos.lOpenAmount = position.OpenAmount;
                                    pos.lCloseAmount = position.OpenAmount;

                                    long tmp_Commission = position.Commission;
                                    pos.Commission = TCoreConvertToDecimal(pos.Symbol, tmp_Commission);
                                    pos.lCommission = tmp_Commission;

                                    // UsedMargin is set here and again in the greeks branch below,
                                    // so a greeks-only change still refreshes it.
                                    long tmp_UsedMargin = position.UsedMargin;
                                    pos.UsedMargin = TCoreConvertToDecimal(pos.Symbol, tmp_UsedMargin);
                                    pos.lUsedMargin = tmp_UsedMargin;
                                    // PreMargin keeps only a decimal and a display string; no raw
                                    // long field is set for it here.
                                    long tmp_PreMargin = position.PreMargin;
                                    pos.PreMargin = TCoreConvertToDecimal(pos.Symbol, tmp_PreMargin);
                                    long tmp_FrozenMargin = position.FrozenMargin;
                                    pos.FrozenMargin = TCoreConvertToDecimal(pos.Symbol, tmp_FrozenMargin);
                                    pos.lFrozenMargin = tmp_FrozenMargin;
                                    // The settlement prices are shown with format -1, the strike
                                    // format, rather than the default amount format.
                                    long tmp_SettlementPrice = position.SettlementPrice;
                                    pos.SettlementPrice = TCoreConvertToDecimal(pos.Symbol, tmp_SettlementPrice);
                                    long tmp_PrevSettlementPrice = position.PrevSettlementPrice;
                                    pos.PrevSettlementPrice = TCoreConvertToDecimal(pos.Symbol, tmp_PrevSettlementPrice);
                                    long tmp_LongFrozenAmount = position.LongFrozenAmount;
                                    pos.LongFrozenAmount = TCoreConvertToDecimal(pos.Symbol, tmp_LongFrozenAmount);
                                    long tmp_ShortFrozenAmount = position.ShortFrozenAmount;
                                    pos.ShortFrozenAmount = TCoreConvertToDecimal(pos.Symbol, tmp_ShortFrozenAmount);

                                    pos.CurrencyToClient = position.GetItemData("CurrencyToClient");
                                    pos.Currency = position.CurrencyToSystem;

                                    // All the display strings are built from the tmp_ locals after
                                    // the decimals are set.
                                    pos.OpenAmountString = TCoreConvertToDisplay(pos.Symbol, tmp_OpenAmount);
                                    pos.CloseAmountString = TCoreConvertToDisplay(pos.Symbol, tmp_CloseAmount);
                                    pos.CommissionString = TCoreConvertToDisplay(pos.Symbol, tmp_Commission);
                                    pos.UsedMarginString = TCoreConvertToDisplay(pos.Symbol, tmp_UsedMargin);
                                    pos.PreMarginString = TCoreConvertToDisplay(pos.Symbol, tmp_PreMargin);
                                    pos.FrozenMarginString = TCoreConvertToDisplay(pos.Symbol, tmp_FrozenMargin);

                                    pos.SettlementPriceString = TCoreConvertToDisplay(pos.Symbol, tmp_SettlementPrice, -1);
                                    pos.PrevSettlementPriceString = TCoreConvertToDisplay(pos.Symbol, tmp_PrevSettlementPrice, -1);
                                    pos.LongFrozenAmountString = TCoreConvertToDisplay(pos.Symbol, tmp_LongFrozenAmount);
                                    pos.ShortFrozenAmountString = TCoreConvertToDisplay(pos.Symbol, tmp_ShortFrozenAmount);


                                    pos.HedgeFlag = position.GetItemData("HedgeFlag");
                                    // Same sign rule as the combination region: Side 1 keeps the
                                    // quantity positive, and any other side makes it negative.
                                    pos.Quantity = position.Side == 1 ? quantity : -1 * quantity;
                                    pos.Covered = position.Covered;

                                    // Unlike the combination region, type 7 takes the long and
                                    // short sums straight from the buffer instead of deriving them
                                    // from Side.
                                    pos.SumLongQty = longQty;
                                    pos.SumShortQty = shortQty;

                                    // The combination positions are stored on the record and also
                                    // used just below to net SSE and SZSE symbols.
                                    pos.CombLongPosition = (int)position.GetItemVal("CombLongPosition");
                                    pos.CombShortPosition = (int)position.GetItemVal("CombShortPosition");

                                    pos.TodayLongQty = position.TodayLongQty;
                                    pos.TodayShortQty = position.TodayShortQty;
                                    pos.YdLongQty = position.YdLongQty;
                                    pos.YdShortQty = position.YdShortQty;

                                    // Working quantities come straight from the buffer here, while
                                    // ZTradePosition builds them through GetWorkingQty.
                                    pos.WorkingLong = position.WorkingLong;
                                    pos.WorkingShort = position.WorkingShort;

                                    pos.TodayBuyQty = position.TdBuyQty;
                                    pos.TodaySellQty = position.TdSellQty;
                                    pos.TodayTotalQty = position.TdTotalQty;
                                    pos.LongFrozen = position.LongFrozen;
                                    pos.ShortFrozen = position.ShortFrozen;

                                    pos.LongAvailable = longAvail;
                                    pos.ShortAvailable = shortAvail;

                                    pos.TodayNetQty = pos.TodayBuyQty - pos.TodaySellQty;

                                    pos.TodayQty = pos.TodayLongQty - pos.TodayShortQty;
                                    // YQty uses the buffer's yesterday fields, while YdOrgQty
                                    // below uses the YdOrg item values, so the two can differ.
                                    // Example: YdLong 5 and YdShort 2 give a YQty of 3.
                                    pos.YQty = position.YdLongQty - position.YdShortQty;
                                    pos.YdOrgLongQty = (int)position.GetItemVal("YdOrgLongQty");
                                    pos.YdOrgShortQty = (int)position.GetItemVal("YdOrgShortQty");
                                    pos.YdOrgQty = pos.YdOrgLongQty - pos.YdOrgShortQty;

                                    // For TC.S symbols the net quantity is long-available plus
                                    // working-short, and the side is always long.
                                    if (pos.Symbol.StartsWith("TC.S"))
                                    {
                                        // Example: long-available 100 and working-short 20 give a
                                        // NetQty of 120 and a NetSide of 1, whatever the sums are.
                                        pos.NetQty = pos.LongAvailable + pos.WorkingShort;
                                        pos.NetSide = 1;
                                    }
                                    else
                                    {
                                        // Local copies keep the combination deduction off the
                                        // SumLongQty and SumShortQty stored on the record.
                                        int sumLongQty = pos.SumLongQty;
                                        int sumShortQty = pos.SumShortQty;

                                        // On SSE and SZSE, quantities locked in combinations are
                                        // removed before netting. Example: long 10 with comb-long
                                        // 4, and short 3, gives net 3 long. If both sides are
                                        // equal, NetSide is left unset.
                                        if (pos.Symbol.Contains(".SSE.") || pos.Symbol.Contains(".SZSE."))
                                        {
                                            // Only positive combination counts are subtracted, so
                                            // zero or negative values leave the sums unchanged.
                                            if (pos.CombLongPosition > 0)
                                            {
                                                sumLongQty -= pos.CombLongPosition;
                                            }

                                            if (pos.CombShortPosition > 0)
                                            {
                                                sumShortQty -= pos.CombShortPosition;
                                            }
                                        }

                                        // Math.Abs makes NetQty a size, and the direction is
                                        // carried only by NetSide. Example: long 2 and short 9
                                        // give a NetQty of 7 and a NetSide of 2.
                                        pos.NetQty = Math.Abs(sumLongQty - sumShortQty);
                                        if (sumLongQty > sumShortQty)
                                        {
                                            pos.NetSide = 1;
                                        }
                                        else if (sumShortQty > sumLongQty)
                                        {
                                            pos.NetSide = 2;
                                        }
                                    }

                                    pos.TdOpenQty = (int)position.GetItemVal("TdOpenQty");
                                    pos.TdCloseQty = (int)position.GetItemVal("TdCloseQty");

                                    // Each price is stored as its raw long in the l-prefixed field
                                    // and as a decimal; the display strings follow in one block
                                    // further down.
                                    long lAveragePrice = position.AvgPrice;
                                    pos.lAveragePrice = lAveragePrice;
                                    pos.AveragePrice = TCoreConvertToDecimal(pos.Symbol, lAveragePrice);

                                    long lOpenPrice = position.OpenPrice;
                                    pos.lOpenPrice = lOpenPrice;
                                    pos.OpenPrice = TCoreConvertToDecimal(pos.Symbol, lOpenPrice);

                                    long lLongAvgPrice = position.LongAvgPrice;
                                    pos.lLongAvgPrice = lLongAvgPrice;
                                    pos.LongAvgPrice = TCoreConvertToDecimal(pos.Symbol, lLongAvgPrice);

                                    long lShortAvgPrice = position.ShortAvgPrice;
                                    pos.lShortAvgPrice = lShortAvgPrice;
                                    pos.ShortAvgPrice = TCoreConvertToDecimal(pos.Symbol, lShortAvgPrice);

                                    long lLongOpenPrice = position.GetItemVal("LongOpenPrice");
                                    pos.lLongOpenPrice = lLongOpenPrice;
                                    pos.LongOpenPrice = TCoreConvertToDecimal(pos.Symbol, lLongOpenPrice);

                                    long lShortOpenPrice = position.GetItemVal("ShortOpenPrice");
                                    pos.lShortOpenPrice = lShortOpenPrice;
                                    pos.ShortOpenPrice = TCoreConvertToDecimal(pos.Symbol, lShortOpenPrice);

                                    // TdBuyAvgPrice and TdSellAvgPrice are read here into the
                                    // TodayBuy and TodaySell fields, and read again below into the
                                    // TdBuyAvgPrice and TdSellAvgPrice fields.
                                    long lTodayBuyAvgPrice = position.GetItemVal("TdBuyAvgPrice");
                                    pos.lTodayBuyAvgPrice = lTodayBuyAvgPrice;
                                    pos.TodayBuyAvgPrice = TCoreConvertToDecimal(pos.Symbol, lTodayBuyAvgPrice);

                                    long lTodaySellAvgPrice = position.GetItemVal("TdSellAvgPrice");
                                    pos.lTodaySellAvgPrice = lTodaySellAvgPrice;
                                    pos.TodaySellAvgPrice = TCoreConvertToDecimal(pos.Symbol, lTodaySellAvgPrice);

                                    long lTodayNetAvgPrice = position.GetItemVal("TdNetAvgPrice");
                                    pos.lTodayNetAvgPrice = lTodayNetAvgPrice;
                                    pos.TodayNetAvgPrice = TCoreConvertToDecimal(pos.Symbol, lTodayNetAvgPrice);

                                    // Open cost and position cost are set here and again in the
                                    // greeks branch, so a greeks-only change refreshes them too.
                                    long OpenCost = position.OpenCost;
                                    pos.OpenCost = TCoreConvertToDecimal(pos.Symbol, OpenCost);
                                    pos.lOpenCost = position.OpenCost;

                                    long PositionCost = position.PositionCost;
                                    pos.PositionCost = TCoreConvertToDecimal(pos.Symbol, PositionCost);
                                    pos.lPositionCost = position.PositionCost;

                                    long tdBuyAvgPrice = position.GetItemVal("TdBuyAvgPrice");
                                    pos.TdBuyAvgPrice = TCoreConvertToDecimal(pos.Symbol, tdBuyAvgPrice);

                                    long tdSellAvgPrice = position.GetItemVal("TdSellAvgPrice");
                                    pos.TdSellAvgPrice = TCoreConvertToDecimal(pos.Symbol, tdSellAvgPrice);

                                    // The last argument of TCoreConvertToDisplay picks the format:
                                    // -1 for strikes and settlement prices, -2 for prices and -3
                                    // for costs. With no argument, the amount format is used.
                                    pos.AveragePriceString = TCoreConvertToDisplay(pos.Symbol, lAveragePrice, -2);
                                    pos.OpenPriceString = TCoreConvertToDisplay(pos.Symbol, lOpenPrice, -2);
                                    pos.LongAvgPriceString = TCoreConvertToDisplay(pos.Symbol, lLongAvgPrice, -2);
                                    pos.ShortAvgPriceString = TCoreConvertToDisplay(pos.Symbol, lShortAvgPrice, -2);

                                    pos.LongOpenPriceString = TCoreConvertToDisplay(pos.Symbol, lLongOpenPrice, -2);
                                    pos.ShortOpenPriceString = TCoreConvertToDisplay(pos.Symbol, lShortOpenPrice, -2);

                                    pos.TodayBuyAvgPriceString = TCoreConvertToDisplay(pos.Symbol, lTodayBuyAvgPrice, -2);
                                    pos.TodaySellAvgPriceString = TCoreConvertToDisplay(pos.Symbol, lTodaySellAvgPrice, -2);

                                    pos.TodayNetAvgPriceString = TCoreConvertToDisplay(pos.Symbol, lTodayNetAvgPrice, -2);

                                    pos.OpenCostString = TCoreConvertToDisplay(pos.Symbol, OpenCost, -3);
                                    pos.PositionCostString = TCoreConvertToDisplay(pos.Symbol, PositionCost, -3);

                                    pos.TdBuyAvgPriceString = TCoreConvertToDisplay(pos.Symbol, tdBuyAvgPrice, -2);
                                    pos.TdSellAvgPriceString = TCoreConvertToDisplay(pos.Symbol, tdSellAvgPrice, -2);
                                }


                                // Type 7 tracks greeks in the live table it shares with
                                // ZTradePosition, keyed by the same key as the RtUptID table.
                                string sOlderGreeksUpdID = "";
                                string sNewGreeksUpdID = position.GetItemData("GreeksUptID");
                                if (_dctPosKeyToGreeksUpdID.ContainsKey(key) == true)
                                {
                                    sOlderGreeksUpdID = _dctPosKeyToGreeksUpdID[key];
                                }
                                _dctPosKeyToGreeksUpdID[key] = sNewGreeksUpdID; //更新最新的GreeksUpdID

                                if (sNewGreeksUpdID == sOlderGreeksUpdID)
                                {
                                    pos.bGreeksUpdate = false;
                                }
                                else
                                {
                                    // Profits, used margin, PnL, position greeks, theoretical
                                    // values, market price, costs and percentages are rebuilt only
                                    // when GreeksUptID changed.
                                    pos.bGreeksUpdate = true;

                                    // All profit figures are read before any conversion, and each
                                    // then keeps a decimal, a raw long and a display string.
                                    long lFloatProfitByDate = position.GetItemVal("FloatProfitByDate");
                                    long lFloatProfitByTrade = position.GetItemVal("FloatProfitByTrade");
                                    long lCloseProfitByTrade = position.CloseProfitByTrade;
                                    long lCloseProfitByDate = position.CloseProfitByDate;
                                    long TodayProfit = position.GetItemVal("TodayProfit");
                                    long TotalProfit = position.GetItemVal("TotalProfit");

                                    // Long and short floating profits are read separately by date
                                    // and by trade, four values in all.
                                    long LongFloatProfitByDate = position.GetItemVal("LongFloatProfitByDate");
                                    long ShortFloatProfitByDate = position.GetItemVal("ShortFloatProfitByDate");
                                    long LongFloatProfitByTrade = position.GetItemVal("LongFloatProfitByTrade");
                                    long ShortFloatProfitByTrade = position.GetItemVal("ShortFloatProfitByTrade");

                                    long lUsedMargin = position.UsedMargin;
                                    pos.UsedMargin = TCoreConvertToDecimal(pos.Symbol, lUsedMargin);
                                    pos.lUsedMargin = lUsedMargin;
                                    pos.UsedMarginString = TCoreConvertToDisplay(pos.Symbol, lUsedMargin);


                                    pos.FloatProfitByDate = TCoreConvertToDecimal(pos.Symbol, lFloatProfitByDate);
                                    pos.lFloatProfitByDate = lFloatProfitByDate;
                                    pos.FloatProfitByTrade = TCoreConvertToDecimal(pos.Symbol, lFloatProfitByTrade);
                                    pos.lFloatProfitByTrade = lFloatProfitByTrade;
                                    pos.CloseProfitByTrade = TCoreConvertToDecimal(pos.Symbol, lCloseProfitByTrade);
                                    pos.lCloseProfitByTrade = lCloseProfitByTrade;
                                    pos.CloseProfitByDate = TCoreConvertToDecimal(pos.Symbol, lCloseProfitByDate);
                                    pos.lCloseProfitByDate = lCloseProfitByDate;
                                    pos.TodayProfit = TCoreConvertToDecimal(pos.Symbol, TodayProfit);
                                    pos.lTodayProfit = TodayProfit;
                                    pos.TotalProfit = TCoreConvertToDecimal(pos.Symbol, TotalProfit);
                                    pos.lTotalProfit = TotalProfit;

                                    pos.LongFloatProfitByDate = TCoreConvertToDecimal(pos.Symbol, LongFloatProfitByDate);
                                    pos.lLongFloatProfitByDate = LongFloatProfitByDate;
                                    pos.ShortFloatProfitByDate = TCoreConvertToDecimal(pos.Symbol, ShortFloatProfitByDate);
                                    pos.lShortFloatProfitByDate = ShortFloatProfitByDate;
                                    pos.LongFloatProfitByTrade = TCoreConvertToDecimal(pos.Symbol, LongFloatProfitByTrade);
                                    pos.lLongFloatProfitByTrade = LongFloatProfitByTrade;
                                    pos.ShortFloatProfitByTrade = TCoreConvertToDecimal(pos.Symbol, ShortFloatProfitByTrade);
                                    pos.lShortFloatProfitByTrade = ShortFloatProfitByTrade;


                                    pos.FloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, lFloatProfitByDate);
                                    pos.FloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, lFloatProfitByTrade);
                                    pos.CloseProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, lCloseProfitByTrade);
                                    pos.CloseProfitByDateString = TCoreConvertToDisplay(pos.Symbol, lCloseProfitByDate);
                                    pos.TodayProfitString = TCoreConvertToDisplay(pos.Symbol, TodayProfit);
                                    pos.TotalProfitString = TCoreConvertToDisplay(pos.Symbol, TotalProfit);

                                    pos.LongFloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, LongFloatProfitByDate);
                                    pos.ShortFloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, ShortFloatProfitByDate);
                                    pos.LongFloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, LongFloatProfitByTrade);
                                    pos.ShortFloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, ShortFloatProfitByTrade);


                                    // The PnL figures use the same item names and conversions as
                                    // the ZTradePosition branch, but here they are refreshed only
                                    // on a greeks change.
                                    long lrtPnL_Plus_rtDPnL = position.GetItemVal("PnL");
                                    long rtTdBSPnL = position.GetItemVal("TdBSPnL");
                                    long rtTdBuyPnL = position.GetItemVal("TdBuyPnL");
                                    long rtTdSellPnL = position.GetItemVal("TdSellPnL");
                                    long rtYdOrgPnL = position.GetItemVal("YdOrgPnL");
                                    long rtYdOrgLongPnL = position.GetItemVal("YdOrgLongPnL");
                                    long rtYdOrgShortPnL = position.GetItemVal("YdOrgShortPnL");

                                    pos.PnL = TCoreConvertToDecimal(pos.Symbol, lrtPnL_Plus_rtDPnL);
                                    pos.TdBSPnL = TCoreConvertToDecimal(pos.Symbol, rtTdBSPnL);
                                    pos.TdBuyPnL = TCoreConvertToDecimal(pos.Symbol, rtTdBuyPnL);
                                    pos.TdSellPnL = TCoreConvertToDecimal(pos.Symbol, rtTdSellPnL);
                                    pos.YdOrgPnL = TCoreConvertToDecimal(pos.Symbol, rtYdOrgPnL);
                                    pos.YdOrgLongPnL = TCoreConvertToDecimal(pos.Symbol, rtYdOrgLongPnL);
                                    pos.YdOrgShortPnL = TCoreConvertToDecimal(pos.Symbol, rtYdOrgShortPnL);

                                    pos.PnLString = TCoreConvertToDisplay(pos.Symbol, lrtPnL_Plus_rtDPnL);
                                    pos.TdBSPnLString = TCoreConvertToDisplay(pos.Symbol, rtTdBSPnL);
                                    pos.TdBuyPnLString = TCoreConvertToDisplay(pos.Symbol, rtTdBuyPnL);
                                    pos.TdSellPnLString = TCoreConvertToDisplay(pos.Symbol, rtTdSellPnL);
                                    pos.YdOrgPnLString = TCoreConvertToDisplay(pos.Symbol, rtYdOrgPnL);
                                    pos.YdOrgLongPnLString = TCoreConvertToDisplay(pos.Symbol, rtYdOrgLongPnL);
                                    pos.YdOrgShortPnLString = TCoreConvertToDisplay(pos.Symbol, rtYdOrgShortPnL);


                                    // Example: a raw PosDelta of -25000000000 becomes -2.5 after
                                    // the division by _tenBillion and rounding to four places.
                                    long lPosDelta = position.GetItemVal("PosDelta");
                                    pos.lPosDelta = lPosDelta;
                                    if (lPosDelta != long.MinValue)
                                    {
                                        pos.PosDelta = Math.Round((decimal)lPosDelta / _tenBillion, 4, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        pos.PosDelta = 0;
                                    }

                                    long lTdPosDelta = position.GetItemVal("TdPosDelta");
                                    pos.TdPosDelta = TCoreConvertToDecimal(pos.Symbol, lTdPosDelta);


                                    long lYdPosDelta = position.GetItemVal("YdOrgPosDelta");
                                    pos.YdPosDelta = TCoreConvertToDecimal(pos.Symbol, lYdPosDelta);

                                    long lPosGamma = position.GetItemVal("PosGamma");
                                    pos.lPosGamma = lPosGamma;
                                    if (lPosGamma != long.MinValue)
                                    {
                                        pos.PosGamma = Math.Round((decimal)lPosGamma / _tenBillion, 4, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        pos.PosGamma = 0;
                                    }


                                    // Theoretical PnL decimals and strings are built from the same
                                    // raw locals, first all the decimals and then all the strings.
                                    long lTheoPnL = position.GetItemVal("TheoPnL");
                                    pos.TheoPnL = TCoreConvertToDecimal(pos.Symbol, lTheoPnL);

                                    long lTdBSTheoPnL = position.GetItemVal("TdBSTheoPnL");
                                    pos.TdBSTheoPnL = TCoreConvertToDecimal(pos.Symbol, lTdBSTheoPnL);

                                    long lTdBuyTheoPnL = position.GetItemVal("TdBuyTheoPnL");
                                    pos.TdBuyTheoPnL = TCoreConvertToDecimal(pos.Symbol, lTdBuyTheoPnL);

                                    long lTdSellTheoPnL = position.GetItemVal("TdSellTheoPnL");
                                    pos.TdSellTheoPnL = TCoreConvertToDecimal(pos.Symbol, lTdSellTheoPnL);

                                    long lYdOrgTheoPnL = position.GetItemVal("YdOrgTheoPnL");
                                    pos.YdTheoPnL = TCoreConvertToDecimal(pos.Symbol, lYdOrgTheoPnL);

                                    long lYdOrgLongTheoPnL = position.GetItemVal("YdOrgLongTheoPnL");
                                    pos.YdLongTheoPnL = TCoreConvertToDecimal(pos.Symbol, lYdOrgLongTheoPnL);

                                    long lYdOrgShortTheoPnL = position.GetItemVal("YdOrgShortTheoPnL");
                                    pos.YdShortTheoPnL = TCoreConvertToDecimal(pos.Symbol, lYdOrgShortTheoPnL);


                                    pos.PosDeltaString = Normalize(pos.PosDelta).ToString();


                                    pos.TdPosDeltaString = TCoreConvertToDisplay(pos.Symbol, lTdPosDelta);
                                    // YdPosDeltaString reads YdOrgPosDelta from the buffer again
                                    // rather than using lYdPosDelta; both reads see the same
                                    // buffer contents.
                                    pos.YdPosDeltaString = TCoreConvertToDisplay(pos.Symbol, position.GetItemVal("YdOrgPosDelta"));

                                    pos.PosGammaString = Normalize(pos.PosGamma).ToString();


                                    pos.TheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTheoPnL);
                                    pos.TdBSTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTdBSTheoPnL);
                                    pos.TdBuyTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTdBuyTheoPnL);
                                    pos.TdSellTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lTdSellTheoPnL);
                                    pos.YdTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lYdOrgTheoPnL);
                                    pos.YdLongTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lYdOrgLongTheoPnL);
                                    pos.YdShortTheoPnLString = TCoreConvertToDisplay(pos.Symbol, lYdOrgShortTheoPnL);


                                    long theoMktVal = position.GetItemVal("TheoMktVal");
                                    pos.TheoMktVal = TCoreConvertToDecimal(pos.Symbol, theoMktVal);
                                    pos.lTheoMktVal = theoMktVal;
                                    pos.TheoMktValString = TCoreConvertToDisplay(pos.Symbol, theoMktVal);

                                    // This overrides the string and value just set from
                                    // TheoMktVal. long.MinValue shows "-" with a value of 0.
                                    // Otherwise the value is divided by _tenBillion and shown with
                                    // 0 or 2 decimals, depending on MarginIsIntegerType.
                                    var tmpValue = theoMktVal;
                                    if (tmpValue == long.MinValue)
                                    {
                                        pos.TheoMktValString = "-";
                                        pos.TheoMktVal = 0;
                                    }
                                    else
                                    {
                                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                                        {
                                            // Example with MarginIsIntegerType set to Yes: a raw
                                            // 123450000000000 divided by _tenBillion is 12345 and
                                            // shows as "12,345" where the current culture groups
                                            // with commas; with any other setting it shows
                                            // "12,345.00".
                                            pos.TheoMktValString = ((decimal)tmpValue / _tenBillion).ToString("N" + 0);
                                        }
                                        else
                                        {
                                            pos.TheoMktValString = ((decimal)tmpValue / _tenBillion).ToString("N" + 2);
                                        }

                                        pos.TheoMktVal = ((decimal)tmpValue / _tenBillion);
                                    }


                                    // EndTheory feeds EndTheoMktVal through the normal symbol
                                    // conversion, without the _tenBillion override applied to
                                    // TheoMktVal.
                                    long endTheory = position.GetItemVal("EndTheory");
                                    pos.EndTheoMktVal = TCoreConvertToDecimal(pos.Symbol, endTheory);
                                    pos.EndTheoMktValString = TCoreConvertToDisplay(pos.Symbol, endTheory);


                                    // MarketPrice is scaled by 1,000,000, not by _tenBillion. For
                                    // example, 12345670000 becomes 12,345.67, which keeps values
                                    // above ten million dollars in range.
                                    long marketPrice = position.GetItemVal("MarketPrice");
                                    pos.lMarketPrice = marketPrice;
                                    if (marketPrice == long.MinValue)
                                    {
                                        pos.MarketPriceString = "-";

                                        pos.MarketPrice = 0;
                                    }
                                    else
                                    {
                                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                                        {
                                            pos.MarketPriceString = ((decimal)marketPrice / 1000000).ToString("N" + 0); //大於千萬位美金的做法
                                        }
                                        else
                                        {
                                            pos.MarketPriceString = ((decimal)marketPrice / 1000000).ToString("N" + 2); //大於千萬位美金的做法
                                        }

                                        pos.MarketPrice = (decimal)marketPrice / 1000000;
                                    }


                                    long OpenCost = position.OpenCost;
                                    pos.OpenCost = TCoreConvertToDecimal(pos.Symbol, OpenCost);
                                    pos.lOpenCost = position.OpenCost;

                                    long PositionCost = position.PositionCost;
                                    pos.PositionCost = TCoreConvertToDecimal(pos.Symbol, PositionCost);
                                    pos.lPositionCost = position.PositionCost;


                                    // The percentage is profit divided by the absolute cost, times
                                    // 100, with two decimals. For example, profit 50 over cost
                                    // -1000 gives "5.00%". Zero profit or zero cost shows "-" and
                                    // avoids a division by zero.
                                    if (pos.FloatProfitByDate == 0 || pos.FloatProfitByDate == long.MinValue)
                                    {
                                        pos.FloatProfitByDatePercentString = "-";
                                    }
                                    else if (pos.PositionCost == 0 || pos.PositionCost == long.MinValue)
                                    {
                                        pos.FloatProfitByDatePercentString = "-";
                                    }
                                    else
                                    {
                                        // The format "#0.00" always shows two decimals and at
                                        // least one integer digit, so a very small ratio prints as
                                        // "0.00%".
                                        pos.FloatProfitByDatePercentString = (pos.FloatProfitByDate / Math.Abs(pos.PositionCost) * 100).ToString("#0.00") + "%";
                                    }

                                    if (pos.FloatProfitByTrade == 0 || pos.FloatProfitByTrade == long.MinValue)
                                    {
                                        pos.FloatProfitByTradePercentString = "-";
                                    }
                                    else if (pos.OpenCost == 0 || pos.OpenCost == long.MinValue)
                                    {
                                        pos.FloatProfitByTradePercentString = "-";
                                    }
                                    else
                                    {
                                        // The by-trade percentage divides by OpenCost where the
                                        // by-date one divides by PositionCost. Example: a profit
                                        // of -30 over an open cost of 600 gives "-5.00%".
                                        pos.FloatProfitByTradePercentString = (pos.FloatProfitByTrade / Math.Abs(pos.OpenCost) * 100).ToString("#0.00") + "%";
                                    }


                                    long lEndTheoryByTrade = position.GetItemVal("EndTheoryByTrade");
                                    long lTheoPnLByTrade = position.GetItemVal("TheoPnLByTrade");
                                    long lTheory = position.GetItemVal("Theory");

                                    pos.EndTheoryByTrade = TCoreConvertToDecimal(pos.Symbol, lEndTheoryByTrade);
                                    pos.TheoPnLByTrade = TCoreConvertToDecimal(pos.Symbol, lTheoPnLByTrade);
                                    pos.Theory = TCoreConvertToDecimal(pos.Symbol, lTheory);

                                    pos.EndTheoryByTradeString = TCoreConvertToDisplay(pos.Symbol, lEndTheoryByTrade);
                                    pos.TheoPnLByTradeString = TCoreConvertToDisplay(pos.Symbol, lTheoPnLByTrade);
                                    pos.TheoryString = TCoreConvertToDisplay(pos.Symbol, lTheory);
                                }

                                // These counts and the estimated commission are refreshed on every
                                // type-7 row, even when neither update ID changed.
                                long lEstCommission = position.GetItemVal("EstCommission");
                                pos.EstCommission = TCoreConvertToDecimal(pos.Symbol, lEstCommission);
                                pos.lEstCommission = lEstCommission;
                                pos.EstCommissionString = TCoreConvertToDisplay(pos.Symbol, lEstCommission);

                                pos.LockExecFrozen = position.Lock_ExecFrozen;

                                pos.OrderNumbers = (int)position.GetItemVal("OrderNumbers");
                                pos.DealNumbers = (int)position.GetItemVal("DealNumbers");
                                pos.DeleteNumbers = (int)position.GetItemVal("DeleteNumbers");

                                // These repeat the values already set inside the RtUptID branch,
                                // so available quantities are present even on rows whose static
                                // fields were not rebuilt.
                                pos.LongAvailable = longAvail;
                                pos.ShortAvailable = shortAvail;

                                #endregion
                            }
                            else if (type == (int)RpcReturnValueType.GetSimPosition)
                            {
                                #region type35

                                // Simulated greeks are tracked in _dctSimKeyToGreeksUpdID, so a
                                // live type-7 row with the same key does not reset the simulated
                                // comparison.
                                string sOlderGreeksUpdID = "";
                                string sNewGreeksUpdID = position.GetItemData("GreeksUptID");
                                if (_dctSimKeyToGreeksUpdID.ContainsKey(key) == true)
                                {
                                    sOlderGreeksUpdID = _dctSimKeyToGreeksUpdID[key];
                                }
                                _dctSimKeyToGreeksUpdID[key] = sNewGreeksUpdID; //更新最新的GreeksUpdID

                                if (sNewGreeksUpdID == sOlderGreeksUpdID)
                                {
                                    pos.bGreeksUpdate = false;
                                }
                                else
                                {
                                    pos.bGreeksUpdate = true;

                                    // Simulated rows set Quantity only when their greeks change,
                                    // and they use the raw quantity with no side sign.
                                    pos.Quantity = quantity;

                                    // PosDelta and PosGamma use the same _tenBillion rule as type
                                    // 7, but here each string is built right after its value
                                    // rather than in one block.
                                    long lPosDelta = position.GetItemVal("PosDelta");
                                    pos.lPosDelta = lPosDelta;
                                    if (lPosDelta != long.MinValue)
                                    {
                                        pos.PosDelta = Math.Round((decimal)lPosDelta / _tenBillion, 4, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        pos.PosDelta = 0;
                                    }

                                    pos.PosDeltaString = Normalize(pos.PosDelta).ToString();

                                    long lPosGamma = position.GetItemVal("PosGamma");
                                    pos.lPosGamma = lPosGamma;
                                    if (lPosGamma != long.MinValue)
                                    {
                                        pos.PosGamma = Math.Round((decimal)lPosGamma / _tenBillion, 4, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        pos.PosGamma = 0;
                                    }
                                    pos.PosGammaString = Normalize(pos.PosGamma).ToString();


                                    long theoMktVal = position.GetItemVal("TheoMktVal");
                                    pos.TheoMktVal = TCoreConvertToDecimal(pos.Symbol, theoMktVal);
                                    pos.lTheoMktVal = theoMktVal;
                                    pos.TheoMktValString = TCoreConvertToDisplay(pos.Symbol, theoMktVal);

                                    var tmpValue = theoMktVal;
                                    if (tmpValue == long.MinValue)
                                    {
                                        pos.TheoMktValString = "-";
                                        pos.TheoMktVal = 0;
                                    }
                                    else
                                    {
                                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                                        {
                                            pos.TheoMktValString = ((decimal)tmpValue / _tenBillion).ToString("N" + 0);
                                        }
                                        else
                                        {
                                            pos.TheoMktValString = ((decimal)tmpValue / _tenBillion).ToString("N" + 2);
                                        }

                                        pos.TheoMktVal = ((decimal)theoMktVal / _tenBillion);
                                    }


                                    // The local lTheory holds EndTheory here and feeds
                                    // EndTheoMktVal, not the Theory field.
                                    long lTheory = position.GetItemVal("EndTheory");
                                    pos.EndTheoMktVal = TCoreConvertToDecimal(pos.Symbol, lTheory);
                                    pos.EndTheoMktValString = TCoreConvertToDisplay(pos.Symbol, lTheory);


                                    // Simulated rows get their dollar greeks only inside this
                                    // GreeksUptID branch, while type 7 and combination rows get
                                    // them unconditionally in the common region below.
                                    long lDDelta = position.GetItemVal("$Delta");
                                    long lTdDDelta = position.GetItemVal("Td$Delta");
                                    long lYdDDelta = position.GetItemVal("YdOrg$Delta");
                                    long lDSkewDelta = position.GetItemVal("$SkewDelta");

                                    if (pos.Ori_DDelta != lDDelta)
                                    {
                                        pos.Ori_DDelta = lDDelta;
                                        pos.DDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DDelta);
                                        pos.DDeltaString = ConvertToDollarGreeksString(pos.Ori_DDelta);
                                    }

                                    if (pos.Ori_TdDDelta != lTdDDelta)
                                    {
                                        pos.Ori_TdDDelta = lTdDDelta;
                                        pos.TdDDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDDelta);
                                        pos.TdDDeltaString = ConvertToDollarGreeksString(pos.Ori_TdDDelta);
                                    }

                                    if (pos.Ori_YdDDelta != lYdDDelta)
                                    {
                                        pos.Ori_YdDDelta = lYdDDelta;
                                        pos.YdDDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDDelta);
                                        pos.YdDDeltaString = ConvertToDollarGreeksString(pos.Ori_YdDDelta);
                                    }

                                    if (pos.Ori_DSkewDelta != lDSkewDelta)
                                    {
                                        pos.Ori_DSkewDelta = lDSkewDelta;
                                        pos.DSkewDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DSkewDelta);
                                        pos.DSkewDeltaString = ConvertToDollarGreeksString(pos.Ori_DSkewDelta);
                                    }

                                    long lDGamma = position.GetItemVal("$Gamma");
                                    long lDLongGamma = position.GetItemVal("$LongGamma");
                                    long lDShortGamma = position.GetItemVal("$ShortGamma");
                                    long lTdDGamma = position.GetItemVal("Td$Gamma");
                                    long lYdDGamma = position.GetItemVal("YdOrg$Gamma");

                                    if (pos.Ori_DGamma != lDGamma)
                                    {
                                        pos.Ori_DGamma = lDGamma;
                                        pos.DGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DGamma);
                                        pos.DGammaString = ConvertToDollarGreeksString(pos.Ori_DGamma);
                                    }

                                    if (pos.Ori_DLongGamma != lDLongGamma)
                                    {
                                        pos.Ori_DLongGamma = lDLongGamma;
                                        pos.DLongGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DLongGamma);
                                        pos.DLongGammaString = ConvertToDollarGreeksString(pos.Ori_DLongGamma);
                                    }

                                    if (pos.Ori_DShortGamma != lDShortGamma)
                                    {
                                        pos.Ori_DShortGamma = lDShortGamma;
                                        pos.DShortGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DShortGamma);
                                        pos.DShortGammaString = ConvertToDollarGreeksString(pos.Ori_DShortGamma);
                                    }

                                    if (pos.Ori_TdDGamma != lTdDGamma)
                                    {
                                        pos.Ori_TdDGamma = lTdDGamma;
                                        pos.TdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDGamma);
                                        pos.TdDGammaString = ConvertToDollarGreeksString(pos.Ori_TdDGamma);
                                    }

                                    if (pos.Ori_YdDGamma != lYdDGamma)
                                    {
                                        pos.Ori_YdDGamma = lYdDGamma;
                                        pos.YdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDGamma);
                                        pos.YdDGammaString = ConvertToDollarGreeksString(pos.Ori_YdDGamma);
                                    }

                                    long l1PctDGamma = position.GetItemVal("1Pct$Gamma");
                                    long l1PctTdDGamma = position.GetItemVal("1PctTd$Gamma");
                                    long l1PctYdDGamma = position.GetItemVal("1PctYdOrg$Gamma");

                                    if (pos.Ori_PctDGamma != l1PctDGamma)
                                    {
                                        pos.Ori_PctDGamma = l1PctDGamma;
                                        pos.PctDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctDGamma);
                                        pos.PctDGammaString = ConvertToDollarGreeksString(pos.Ori_PctDGamma);
                                    }

                                    if (pos.Ori_PctTdDGamma != l1PctTdDGamma)
                                    {
                                        pos.Ori_PctTdDGamma = l1PctTdDGamma;
                                        pos.PctTdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctTdDGamma);
                                        pos.PctTdDGammaString = ConvertToDollarGreeksString(pos.Ori_PctTdDGamma);
                                    }

                                    if (pos.Ori_PctYdDGamma != l1PctYdDGamma)
                                    {
                                        pos.Ori_PctYdDGamma = l1PctYdDGamma;
                                        pos.PctYdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctYdDGamma);
                                        pos.PctYdDGammaString = ConvertToDollarGreeksString(pos.Ori_PctYdDGamma);
                                    }

                                    long lDVega = position.GetItemVal("$Vega");
                                    long lTdDVega = position.GetItemVal("Td$Vega");
                                    long lYdDVega = position.GetItemVal("YdOrg$Vega");

                                    if (pos.Ori_DVega != lDVega)
                                    {
                                        pos.Ori_DVega = lDVega;
                                        pos.DVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVega);
                                        pos.DVegaString = ConvertToDollarGreeksString(pos.Ori_DVega);
                                    }

                                    if (pos.Ori_TdDVega != lTdDVega)
                                    {
                                        pos.Ori_TdDVega = lTdDVega;
                                        pos.TdDVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDVega);
                                        pos.TdDVegaString = ConvertToDollarGreeksString(pos.Ori_TdDVega);
                                    }

                                    if (pos.Ori_YdDVega != lYdDVega)
                                    {
                                        pos.Ori_YdDVega = lYdDVega;
                                        pos.YdDVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDVega);
                                        pos.YdDVegaString = ConvertToDollarGreeksString(pos.Ori_YdDVega);
                                    }

                                    long lDTheta = position.GetItemVal("$Theta");
                                    long lDLongTheta = position.GetItemVal("$LongTheta");
                                    long lDShortTheta = position.GetItemVal("$ShortTheta");
                                    long lTdDTheta = position.GetItemVal("Td$Theta");
                                    long lYdDTheta = position.GetItemVal("YdOrg$Theta");

                                    if (pos.Ori_DTheta != lDTheta)
                                    {
                                        pos.Ori_DTheta = lDTheta;
                                        pos.DTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DTheta);
                                        pos.DThetaString = ConvertToDollarGreeksString(pos.Ori_DTheta);
                                    }

                                    if (pos.Ori_DLongTheta != lDLongTheta)
                                    {
                                        pos.Ori_DLongTheta = lDLongTheta;
                                        pos.DLongTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DLongTheta);
                                        pos.DLongThetaString = ConvertToDollarGreeksString(pos.Ori_DLongTheta);
                                    }

                                    if (pos.Ori_DShortTheta != lDShortTheta)
                                    {
                                        pos.Ori_DShortTheta = lDShortTheta;
                                        pos.DShortTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DShortTheta);
                                        pos.DShortThetaString = ConvertToDollarGreeksString(pos.Ori_DShortTheta);
                                    }

                                    if (pos.Ori_TdDTheta != lTdDTheta)
                                    {
                                        pos.Ori_TdDTheta = lTdDTheta;
                                        pos.TdDTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDTheta);
                                        pos.TdDThetaString = ConvertToDollarGreeksString(pos.Ori_TdDTheta);
                                    }

                                    if (pos.Ori_YdDTheta != lYdDTheta)
                                    {
                                        pos.Ori_YdDTheta = lYdDTheta;
                                        pos.YdDTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDTheta);
                                        pos.YdDThetaString = ConvertToDollarGreeksString(pos.Ori_YdDTheta);
                                    }

                                    long lDRho = position.GetItemVal("$Rho");
                                    long lTdDRho = position.GetItemVal("Td$Rho");
                                    long lYdDRho = position.GetItemVal("YdOrg$Rho");

                                    if (pos.Ori_DRho != lDRho)
                                    {
                                        pos.Ori_DRho = lDRho;
                                        pos.DRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DRho);
                                        pos.DRhoString = ConvertToDollarGreeksString(pos.Ori_DRho);
                                    }

                                    if (pos.Ori_TdDRho != lTdDRho)
                                    {
                                        pos.Ori_TdDRho = lTdDRho;
                                        pos.TdDRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDRho);
                                        pos.TdDRhoString = ConvertToDollarGreeksString(pos.Ori_TdDRho);
                                    }

                                    if (pos.Ori_YdDRho != lYdDRho)
                                    {
                                        pos.Ori_YdDRho = lYdDRho;
                                        pos.YdDRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDRho);
                                        pos.YdDRhoString = ConvertToDollarGreeksString(pos.Ori_YdDRho);
                                    }

                                    long lDCharm = position.GetItemVal("$Charm");
                                    long lDVanna = position.GetItemVal("$Vanna");
                                    long l1PctDVanna = position.GetItemVal("1Pct$Vanna");
                                    long lDVomma = position.GetItemVal("$Vomma");
                                    long lDSpeed = position.GetItemVal("$Speed");
                                    long lDZomma = position.GetItemVal("$Zomma");

                                    if (pos.Ori_DCharm != lDCharm)
                                    {
                                        pos.Ori_DCharm = lDCharm;
                                        pos.DCharm = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DCharm);
                                        pos.DCharmString = ConvertToDollarGreeksString(pos.Ori_DCharm);
                                    }

                                    if (pos.Ori_DVanna != lDVanna)
                                    {
                                        pos.Ori_DVanna = lDVanna;
                                        pos.DVanna = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVanna);
                                        pos.DVannaString = ConvertToDollarGreeksString(pos.Ori_DVanna);
                                    }

                                    if (pos.Ori_PctDVanna != l1PctDVanna)
                                    {
                                        pos.Ori_PctDVanna = l1PctDVanna;
                                        pos.PctDVanna = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctDVanna);
                                        pos.PctDVannaString = ConvertToDollarGreeksString(pos.Ori_PctDVanna);
                                    }

                                    if (pos.Ori_DVomma != lDVomma)
                                    {
                                        pos.Ori_DVomma = lDVomma;
                                        pos.DVomma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVomma);
                                        pos.DVommaString = ConvertToDollarGreeksString(pos.Ori_DVomma);
                                    }

                                    if (pos.Ori_DSpeed != lDSpeed)
                                    {
                                        pos.Ori_DSpeed = lDSpeed;
                                        long lDSpeedTmp = pos.Ori_DSpeed;
                                        lDSpeedTmp = lDSpeedTmp == long.MinValue ? lDSpeedTmp : lDSpeedTmp / 100;
                                        pos.DSpeed = TCoreConvertToDecimal(pos.Symbol, lDSpeedTmp); // 在計算Speed時預設乘上0.01，因此在轉為顯示時避免重複乘因此除100
                                        pos.DSpeedString = ConvertToDollarGreeksString(lDSpeedTmp);
                                    }

                                    if (pos.Ori_DZomma != lDZomma)
                                    {
                                        pos.Ori_DZomma = lDZomma;
                                        pos.DZomma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DZomma);
                                        pos.DZommaString = ConvertToDollarGreeksString(pos.Ori_DZomma);
                                    }

                                    // Simulated rows refresh time values only together with
                                    // greeks, while ZTradePosition ties them to an RtUptID change.
                                    long lTimeValue = position.GetItemVal("TimeValue");
                                    long lLongTimeValue = position.GetItemVal("LongTimeValue");
                                    long lShortTimeValue = position.GetItemVal("ShortTimeValue");
                                    long lTdTimeValue = position.GetItemVal("TdTimeValue");
                                    long lYdTimeValue = position.GetItemVal("YdOrgTimeValue");

                                    if (pos.Ori_TimeValue != lTimeValue)
                                    {
                                        pos.Ori_TimeValue = lTimeValue;
                                        pos.TimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TimeValue);
                                        pos.TimeValueString = ConvertToDollarGreeksString(pos.Ori_TimeValue);
                                    }

                                    if (pos.Ori_LongTimeValue != lLongTimeValue)
                                    {
                                        pos.Ori_LongTimeValue = lLongTimeValue;
                                        pos.LongTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_LongTimeValue);
                                        pos.LongTimeValueString = ConvertToDollarGreeksString(pos.Ori_LongTimeValue);
                                    }

                                    if (pos.Ori_ShortTimeValue != lShortTimeValue)
                                    {
                                        pos.Ori_ShortTimeValue = lShortTimeValue;
                                        pos.ShortTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_ShortTimeValue);
                                        pos.ShortTimeValueString = ConvertToDollarGreeksString(pos.Ori_ShortTimeValue);
                                    }

                                    if (pos.Ori_TdTimeValue != lTdTimeValue)
                                    {
                                        pos.Ori_TdTimeValue = lTdTimeValue;
                                        pos.TdTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdTimeValue);
                                        pos.TdTimeValueString = ConvertToDollarGreeksString(pos.Ori_TdTimeValue);
                                    }

                                    if (pos.Ori_YdTimeValue != lYdTimeValue)
                                    {
                                        pos.Ori_YdTimeValue = lYdTimeValue;
                                        pos.YdTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdTimeValue);
                                        pos.YdTimeValueString = ConvertToDollarGreeksString(pos.Ori_YdTimeValue);
                                    }

                                    // Only the by-date floating profit is kept for simulated rows;
                                    // every other profit field stays at its default.
                                    long lFloatProfitByDate = position.GetItemVal("FloatProfitByDate");
                                    pos.FloatProfitByDate = TCoreConvertToDecimal(pos.Symbol, lFloatProfitByDate);
                                    pos.lFloatProfitByDate = lFloatProfitByDate;
                                    pos.FloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, lFloatProfitByDate);
                                }

                                #endregion
                            }


                            // The dollar greeks and time values are copied for every combination
                            // and type-7 row, whatever the update IDs. A greeks-only change on
                            // these feeds still reaches the record.
                            if (type == (int)RpcReturnValueType.UsomCombPosition || type == (int)RpcReturnValueType.GetUscCombPosition || type == (int)RpcReturnValueType.RealTimePosition)
                            {
                                #region Common Greek
                                // The type-7 greeks branch sets no dollar greeks, so this region
                                // is their only source for types 7, 8 and 11, and it runs whatever
                                // either update ID says.
                                long lDDelta = position.GetItemVal("$Delta");
                                long lTdDDelta = position.GetItemVal("Td$Delta");
                                long lYdDDelta = position.GetItemVal("YdOrg$Delta");
                                long lDSkewDelta = position.GetItemVal("$SkewDelta");

                                if (pos.Ori_DDelta != lDDelta)
                                {
                                    pos.Ori_DDelta = lDDelta;
                                    pos.DDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DDelta);
                                    pos.DDeltaString = ConvertToDollarGreeksString(pos.Ori_DDelta);
                                }

                                if (pos.Ori_TdDDelta != lTdDDelta)
                                {
                                    pos.Ori_TdDDelta = lTdDDelta;
                                    pos.TdDDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDDelta);
                                    pos.TdDDeltaString = ConvertToDollarGreeksString(pos.Ori_TdDDelta);
                                }

                                if (pos.Ori_YdDDelta != lYdDDelta)
                                {
                                    pos.Ori_YdDDelta = lYdDDelta;
                                    pos.YdDDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDDelta);
                                    pos.YdDDeltaString = ConvertToDollarGreeksString(pos.Ori_YdDDelta);
                                }

                                if (pos.Ori_DSkewDelta != lDSkewDelta)
                                {
                                    pos.Ori_DSkewDelta = lDSkewDelta;
                                    pos.DSkewDelta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DSkewDelta);
                                    pos.DSkewDeltaString = ConvertToDollarGreeksString(pos.Ori_DSkewDelta);
                                }

                                long lDGamma = position.GetItemVal("$Gamma");
                                long lDLongGamma = position.GetItemVal("$LongGamma");
                                long lDShortGamma = position.GetItemVal("$ShortGamma");
                                long lTdDGamma = position.GetItemVal("Td$Gamma");
                                long lYdDGamma = position.GetItemVal("YdOrg$Gamma");

                                if (pos.Ori_DGamma != lDGamma)
                                {
                                    pos.Ori_DGamma = lDGamma;
                                    pos.DGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DGamma);
                                    pos.DGammaString = ConvertToDollarGreeksString(pos.Ori_DGamma);
                                }

                                if (pos.Ori_DLongGamma != lDLongGamma)
                                {
                                    pos.Ori_DLongGamma = lDLongGamma;
                                    pos.DLongGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DLongGamma);
                                    pos.DLongGammaString = ConvertToDollarGreeksString(pos.Ori_DLongGamma);
                                }

                                if (pos.Ori_DShortGamma != lDShortGamma)
                                {
                                    pos.Ori_DShortGamma = lDShortGamma;
                                    pos.DShortGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DShortGamma);
                                    pos.DShortGammaString = ConvertToDollarGreeksString(pos.Ori_DShortGamma);
                                }

                                if (pos.Ori_TdDGamma != lTdDGamma)
                                {
                                    pos.Ori_TdDGamma = lTdDGamma;
                                    pos.TdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDGamma);
                                    pos.TdDGammaString = ConvertToDollarGreeksString(pos.Ori_TdDGamma);
                                }

                                if (pos.Ori_YdDGamma != lYdDGamma)
                                {
                                    pos.Ori_YdDGamma = lYdDGamma;
                                    pos.YdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDGamma);
                                    pos.YdDGammaString = ConvertToDollarGreeksString(pos.Ori_YdDGamma);
                                }

                                // The percentage gammas use the same total, today and yesterday
                                // split as rho, with no long and short values.
                                long l1pctDGamma = position.GetItemVal("1Pct$Gamma");
                                long l1pctTdDGamma = position.GetItemVal("1PctTd$Gamma");
                                long l1pctYdDGamma = position.GetItemVal("1PctYdOrg$Gamma");

                                if (pos.Ori_PctDGamma != l1pctDGamma)
                                {
                                    pos.Ori_PctDGamma = l1pctDGamma;
                                    pos.PctDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctDGamma);
                                    pos.PctDGammaString = ConvertToDollarGreeksString(pos.Ori_PctDGamma);
                                }

                                if (pos.Ori_PctTdDGamma != l1pctTdDGamma)
                                {
                                    pos.Ori_PctTdDGamma = l1pctTdDGamma;
                                    pos.PctTdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctTdDGamma);
                                    pos.PctTdDGammaString = ConvertToDollarGreeksString(pos.Ori_PctTdDGamma);
                                }

                                if (pos.Ori_PctYdDGamma != l1pctYdDGamma)
                                {
                                    pos.Ori_PctYdDGamma = l1pctYdDGamma;
                                    pos.PctYdDGamma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctYdDGamma);
                                    pos.PctYdDGammaString = ConvertToDollarGreeksString(pos.Ori_PctYdDGamma);
                                }

                                long lDVega = position.GetItemVal("$Vega");
                                long lTdDVega = position.GetItemVal("Td$Vega");
                                long lYdDVega = position.GetItemVal("YdOrg$Vega");

                                if (pos.Ori_DVega != lDVega)
                                {
                                    pos.Ori_DVega = lDVega;
                                    pos.DVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVega);
                                    pos.DVegaString = ConvertToDollarGreeksString(pos.Ori_DVega);
                                }

                                if (pos.Ori_TdDVega != lTdDVega)
                                {
                                    pos.Ori_TdDVega = lTdDVega;
                                    pos.TdDVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDVega);
                                    pos.TdDVegaString = ConvertToDollarGreeksString(pos.Ori_TdDVega);
                                }

                                if (pos.Ori_YdDVega != lYdDVega)
                                {
                                    pos.Ori_YdDVega = lYdDVega;
                                    pos.YdDVega = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDVega);
                                    pos.YdDVegaString = ConvertToDollarGreeksString(pos.Ori_YdDVega);
                                }

                                long lDTheta = position.GetItemVal("$Theta");
                                long lDLongTheta = position.GetItemVal("$LongTheta");
                                long lDShortTheta = position.GetItemVal("$ShortTheta");
                                long lTdDTheta = position.GetItemVal("Td$Theta");
                                long lYdDTheta = position.GetItemVal("YdOrg$Theta");

                                if (pos.Ori_DTheta != lDTheta)
                                {
                                    pos.Ori_DTheta = lDTheta;
                                    pos.DTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DTheta);
                                    pos.DThetaString = ConvertToDollarGreeksString(pos.Ori_DTheta);
                                }

                                if (pos.Ori_DLongTheta != lDLongTheta)
                                {
                                    pos.Ori_DLongTheta = lDLongTheta;
                                    pos.DLongTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DLongTheta);
                                    pos.DLongThetaString = ConvertToDollarGreeksString(pos.Ori_DLongTheta);
                                }

                                if (pos.Ori_DShortTheta != lDShortTheta)
                                {
                                    pos.Ori_DShortTheta = lDShortTheta;
                                    pos.DShortTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DShortTheta);
                                    pos.DShortThetaString = ConvertToDollarGreeksString(pos.Ori_DShortTheta);
                                }

                                if (pos.Ori_TdDTheta != lTdDTheta)
                                {
                                    pos.Ori_TdDTheta = lTdDTheta;
                                    pos.TdDTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDTheta);
                                    pos.TdDThetaString = ConvertToDollarGreeksString(pos.Ori_TdDTheta);
                                }

                                if (pos.Ori_YdDTheta != lYdDTheta)
                                {
                                    pos.Ori_YdDTheta = lYdDTheta;
                                    pos.YdDTheta = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDTheta);
                                    pos.YdDThetaString = ConvertToDollarGreeksString(pos.Ori_YdDTheta);
                                }

                                long lDRho = position.GetItemVal("$Rho");
                                long lTdDRho = position.GetItemVal("Td$Rho");
                                long lYdDRho = position.GetItemVal("YdOrg$Rho");

                                if (pos.Ori_DRho != lDRho)
                                {
                                    pos.Ori_DRho = lDRho;
                                    pos.DRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DRho);
                                    pos.DRhoString = ConvertToDollarGreeksString(pos.Ori_DRho);
                                }

                                if (pos.Ori_TdDRho != lTdDRho)
                                {
                                    pos.Ori_TdDRho = lTdDRho;
                                    pos.TdDRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdDRho);
                                    pos.TdDRhoString = ConvertToDollarGreeksString(pos.Ori_TdDRho);
                                }

                                if (pos.Ori_YdDRho != lYdDRho)
                                {
                                    pos.Ori_YdDRho = lYdDRho;
                                    pos.YdDRho = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdDRho);
                                    pos.YdDRhoString = ConvertToDollarGreeksString(pos.Ori_YdDRho);
                                }

                                long lDCharm = position.GetItemVal("$Charm");
                                long lDVanna = position.GetItemVal("$Vanna");
                                long l1PctDVanna = position.GetItemVal("1Pct$Vanna");
                                long lDVomma = position.GetItemVal("$Vomma");
                                long lDSpeed = position.GetItemVal("$Speed");
                                long lDZomma = position.GetItemVal("$Zomma");

                                if (pos.Ori_DCharm != lDCharm)
                                {
                                    pos.Ori_DCharm = lDCharm;
                                    pos.DCharm = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DCharm);
                                    pos.DCharmString = ConvertToDollarGreeksString(pos.Ori_DCharm);
                                }

                                if (pos.Ori_DVanna != lDVanna)
                                {
                                    pos.Ori_DVanna = lDVanna;
                                    pos.DVanna = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVanna);
                                    pos.DVannaString = ConvertToDollarGreeksString(pos.Ori_DVanna);
                                }

                                if (pos.Ori_PctDVanna != l1PctDVanna)
                                {
                                    pos.Ori_PctDVanna = l1PctDVanna;
                                    pos.PctDVanna = TCoreConvertToDecimal(pos.Symbol, pos.Ori_PctDVanna);
                                    pos.PctDVannaString = ConvertToDollarGreeksString(pos.Ori_PctDVanna);
                                }

                                if (pos.Ori_DVomma != lDVomma)
                                {
                                    pos.Ori_DVomma = lDVomma;
                                    pos.DVomma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DVomma);
                                    pos.DVommaString = ConvertToDollarGreeksString(pos.Ori_DVomma);
                                }

                                if (pos.Ori_DSpeed != lDSpeed)
                                {
                                    pos.Ori_DSpeed = lDSpeed;
                                    long lDSpeedTmp = pos.Ori_DSpeed;
                                    lDSpeedTmp = lDSpeedTmp == long.MinValue ? lDSpeedTmp : lDSpeedTmp / 100;
                                    pos.DSpeed = TCoreConvertToDecimal(pos.Symbol, lDSpeedTmp); // 在計算Speed時預設乘上0.01，因此在轉為顯示時避免重複乘因此除100
                                    pos.DSpeedString = ConvertToDollarGreeksString(lDSpeedTmp);
                                }

                                if (pos.Ori_DZomma != lDZomma)
                                {
                                    pos.Ori_DZomma = lDZomma;
                                    pos.DZomma = TCoreConvertToDecimal(pos.Symbol, pos.Ori_DZomma);
                                    pos.DZommaString = ConvertToDollarGreeksString(pos.Ori_DZomma);
                                }

                                // Time values for types 7, 8 and 11 come only from this region;
                                // type 35 sets them in its greeks branch and ZTradePosition in its
                                // RtUptID branch.
                                long lTimeValue = position.GetItemVal("TimeValue");
                                long lLongTimeValue = position.GetItemVal("LongTimeValue");
                                long lShortTimeValue = position.GetItemVal("ShortTimeValue");
                                long lTdTimeValue = position.GetItemVal("TdTimeValue");
                                long lYdTimeValue = position.GetItemVal("YdOrgTimeValue");

                                if (pos.Ori_TimeValue != lTimeValue)
                                {
                                    pos.Ori_TimeValue = lTimeValue;
                                    pos.TimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TimeValue);
                                    pos.TimeValueString = ConvertToDollarGreeksString(pos.Ori_TimeValue);
                                }

                                if (pos.Ori_LongTimeValue != lLongTimeValue)
                                {
                                    pos.Ori_LongTimeValue = lLongTimeValue;
                                    pos.LongTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_LongTimeValue);
                                    pos.LongTimeValueString = ConvertToDollarGreeksString(pos.Ori_LongTimeValue);
                                }

                                if (pos.Ori_ShortTimeValue != lShortTimeValue)
                                {
                                    pos.Ori_ShortTimeValue = lShortTimeValue;
                                    pos.ShortTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_ShortTimeValue);
                                    pos.ShortTimeValueString = ConvertToDollarGreeksString(pos.Ori_ShortTimeValue);
                                }

                                if (pos.Ori_TdTimeValue != lTdTimeValue)
                                {
                                    pos.Ori_TdTimeValue = lTdTimeValue;
                                    pos.TdTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_TdTimeValue);
                                    pos.TdTimeValueString = ConvertToDollarGreeksString(pos.Ori_TdTimeValue);
                                }

                                if (pos.Ori_YdTimeValue != lYdTimeValue)
                                {
                                    pos.Ori_YdTimeValue = lYdTimeValue;
                                    pos.YdTimeValue = TCoreConvertToDecimal(pos.Symbol, pos.Ori_YdTimeValue);
                                    pos.YdTimeValueString = ConvertToDollarGreeksString(pos.Ori_YdTimeValue);
                                }
                                #endregion
                            }
                        }

                        // Product lookup runs only for rows with a static change. Other rows keep
                        // Product and ProductShowName at their defaults.
                        if (pos.bRtUpdate)
                        {
                            // Product names are cached by symbol, legs and spread type. They are
                            // resolved only on the first sighting.
                            string keyProduct = string.Format("{0}_{1}_{2}_{3}_{4}", pos.Symbol, pos.SymbolA, pos.SymbolB, pos.SpreadType, pos.SpreadTypeString);

                            if (!_productNameDict_.ContainsKey(keyProduct))
                            {
                                string productName = "";
                                string product = "";
                                // GetProductAndProductName fills product and productName through
                                // ref, starting from empty strings.
                                GetProductAndProductName(pos.Symbol, pos.SymbolA, pos.SymbolB, pos.SpreadType, pos.SpreadTypeString, ref product, ref productName);
                                // The product is cached on every first sighting, even when the
                                // name is not cached.
                                _productDict_[keyProduct] = product;
                                // When the resolved name equals the product code, the plain symbol
                                // name is used instead. This is skipped for symbols containing
                                // "^".
                                if (product == productName && pos.Symbol.IndexOf("^") == -1)
                                {
                                    productName = TCoreAPI.Util.GetSymbolName(pos.Symbol);
                                }

                                // A name is cached only when it differs from the product. Until
                                // one is cached, every later row with this key takes the lookup
                                // path again.
                                if (product != productName)
                                {
                                    _productNameDict_[keyProduct] = productName;
                                }

                                pos.Product = product;
                                pos.ProductShowName = productName;
                            }
                            else
                            {
                                // Both dictionaries are read here. A name entry implies a product
                                // entry, because the product is always stored before the name.
                                pos.Product = _productDict_[keyProduct];
                                pos.ProductShowName = _productNameDict_[keyProduct];
                            }
                        }

                        // Rows without an exchange, broker or account are dropped. They are still
                        // counted in the log string.
                        if (!string.IsNullOrEmpty(exchange) && !string.IsNullOrEmpty(brokerId) && !string.IsNullOrEmpty(account))
                        {
                            //add 2024-09-06 接ATS前置(RTD In Cache),每一個Symbol背Underlying屬性
                            if (pos.bRtUpdate && pos.Symbol.Contains(".F2.") == false && pos.Symbol.Contains(".O2.") == false)
                            {
                                // GetInstrumentInfo is called for every static update of a symbol
                                // that is not F2 or O2, and only its Underlying is kept.
                                string underlying = TCoreAPI.Util.GetInstrumentInfo(pos.Symbol).Underlying;
                                // F2 and O2 combination symbols get no underlying. Stock and
                                // future symbols with no underlying in the instrument info use
                                // themselves as their underlying.
                                if (underlying.IsNullOrEmpty())
                                {
                                    // Other kinds of symbol with no underlying keep whatever value
                                    // the instrument info returned.
                                    if (pos.Symbol.StartsWith("TC.S.") || pos.Symbol.StartsWith("TC.F."))
                                    {
                                        underlying = pos.Symbol;
                                    }
                                }

                                pos.Underlying = underlying;
                            }

                            // Only rows with a static or greeks change are queued. Unchanged rows
                            // never reach the workspace.
                            if (pos.bRtUpdate || pos.bGreeksUpdate)
                            {
                                // Rows are added in read order; sorting happens only after the
                                // loop ends.
                                positionList.Add(pos);
                            }
                        }
                    }


                    // The summaries for type 7, for ZTradePosition and for types 8 and 11 go to
                    // separate dictionaries, so one feed's summary never suppresses another's.
                    // Type 35 summaries are never logged.
                    if (type == (int)RpcReturnValueType.RealTimePosition)
                    {
                        // Unlike the empty-batch path, a mask with no previous entry is logged
                        // here.
                        if (dict_rt_position_log_string.ContainsKey(accountMask) == false || dict_rt_position_log_string[accountMask] != strLog)
                        {
                            _logManager.Debug(this, "[OnPositionUpdate] 7strLog=" + strLog);
                            dict_rt_position_log_string[accountMask] = strLog;
                        }
                    }
                    else if ((type == (int)RpcReturnValueType.ZTradePosition))
                    {
                        if (dict_z_position_log_string.ContainsKey(accountMask) == false || dict_z_position_log_string[accountMask] != strLog)
                        {
                            _logManager.Debug(this, "[OnPositionUpdate] 14strLog=" + strLog);
                            dict_z_position_log_string[accountMask] = strLog;
                        }
                    }
                    else if ((type == (int)RpcReturnValueType.UsomCombPosition || type == (int)RpcReturnValueType.GetUscCombPosition))
                    {
                        // Types 8 and 11 share dict_q_position_log_string, so alternating pushes
                        // with different content log every time.
                        if (dict_q_position_log_string.ContainsKey(accountMask) == false || dict_q_position_log_string[accountMask] != strLog)
                        {
                            // The combination summary is labelled 11 or 8 according to
                            // TCTradeAPI_is_ready, which matches the feed kept by the filter
                            // above.
                            if (TCTradeAPI_is_ready)
                            {
                                _logManager.Debug(this, "[OnPositionUpdate] 11strLog=" + strLog);
                            }
                            else
                            {
                                _logManager.Debug(this, "[OnPositionUpdate] 8strLog=" + strLog);
                            }
                            dict_q_position_log_string[accountMask] = strLog;
                        }
                    }

                    if (type == (int)RpcReturnValueType.RealTimePosition)
                    {
                        // The published count is the number of changed rows in this push, not the
                        // number of rows in the account.
                        dict_position_count[accountMask] = positionList.Count;

                        // OnPositionCount is raised on every non-empty type-7 push, with a count
                        // of 0 when no row changed.
                        OnPositionCount?.Invoke(accountMask, positionList.Count);
                    }
                    if (type == (int)RpcReturnValueType.UsomCombPosition || type == (int)RpcReturnValueType.GetUscCombPosition)
                    {
                        // Both combination types write the same count table and raise the same
                        // event.
                        dict_combPosition_count[accountMask] = positionList.Count;

                        OnCombPositionCount?.Invoke(accountMask, positionList.Count);
                    }

                    if (positionList.Count > 0)
                    {
                        // Rows are sorted by account and symbol, so the workspace receives them in
                        // a stable order. isLast marks the final row so the consumer knows the
                        // batch is complete.
                        positionList = positionList.OrderBy(x => x.AccountID + "-" + x.Symbol).ToList();
                        // OrderBy is stable, so rows with the same account and symbol stay in read
                        // order.
                        for (int i = 0; i < positionList.Count; i++)
                        {
                            var position = positionList[i];

                            // Combination feeds use AddAccountCombPositionCommand, and all other
                            // types use AddAccountPositionCommand. Both are keyed by the
                            // position's channel key.
                            if (type == (int)RpcReturnValueType.UsomCombPosition || type == (int)RpcReturnValueType.GetUscCombPosition)
                            {
                                // Example with three rows: only index 2 gets isLast set to true.
                                bool islast = i == positionList.Count - 1;
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountCombPositionCommand() { Position = position, isLast = islast } });
                            }
                            else
                            {
                                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountPositionCommand() { Position = position, isLast = i == positionList.Count - 1 } });
                            }
                        }

                        positionList.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // This string overload of Error prefixes the text with _shortID in brackets,
                // unlike the row-level catches, which pass this and the exception.
                _logManager.Error(string.Format("[{0}] TCoreOrderService OnPositionUpdate exception {1}", this._shortID, ex.ToString()));
            }//end try

        }
    }
}
