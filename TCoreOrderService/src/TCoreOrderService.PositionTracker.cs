/*
 * Turns position-tracker summaries into published events and maintains the service's position
 * caches. SendPositionTracker parses a '|'-separated batch of JSON objects and groups each
 * object's scaled greeks, P&L and counters by its Underly value and then by its Subkey. It then
 * publishes one tuple per underlying on the PositionService event channel; ProcessJObjectProperty
 * does the fixed-point scaling for every decimal field. RemovePositions and RemoveCombPositions
 * drop cached positions for an account, either whole or per symbol, from _grpacctpositions,
 * _positions or _positions_comb while holding _PositionLock as writer. TradeAdvAPI_OnCommandMsg
 * only logs connect and disconnect notices from the trade API.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using TCoreOrderService.Command;
namespace TCoreOrderService
{
    /// <summary>
    /// 交易服務; also the position service (IPositionService) that PositionTracker's view model is handed: it publishes the
    /// position tracker's greeks (SendPositionTracker).
    /// </summary>
    public partial class TCoreOrderService : Puzzle.Predefine.Interfaces.Services.Order.IAccountService, IProcessMessageService, IOrderService, Puzzle.Predefine.Interfaces.Services.PositionService.IPositionService
    {
        /// <summary>
        /// Works in two phases: the first loop only fills dctUnderlyingData and the second loop
        /// publishes. Any exception while parsing a piece (malformed JSON, non-numeric text where a
        /// number is read, a repeated Subkey) reaches the outer catch before anything is published,
        /// so the whole batch is dropped. An exception during publishing leaves the underlyings
        /// already sent in place.
        /// </summary>
        public void SendPositionTracker(string posTrackerData)
        {
            try
            {
                // Keyed by the raw Underly string; each value holds one SumPosGreeks per Subkey
                // for that underlying.
                var dctUnderlyingData = new Dictionary<string, UnderlyingSumPosGreeks>();

                // Empty pieces from leading, trailing or doubled separators, as in
                // "{...}||{...}|", are skipped by the whitespace check. A null input throws here
                // and is only logged.
                foreach (var jsonObject in posTrackerData.Split('|'))
                {
                    if (!string.IsNullOrWhiteSpace(jsonObject))
                    {
                        // 解析JSON字符串为JObject
                        var jsonObj = JsonConvert.DeserializeObject(jsonObject);

                        // 确保反序列化成功且是JObject类型
                        if (jsonObj is JObject jobj)
                        {
                            // 取出summary下面的内容
                            string underlyString = jobj["Underly"]?.ToString();
                            string subkeyString = jobj["Subkey"]?.ToString();
                            // Objects lacking either Underly or Subkey are dropped silently.
                            // Non-object JSON, such as an array or a bare number, has already
                            // fallen through the type check above.
                            if (!string.IsNullOrEmpty(underlyString) && !string.IsNullOrEmpty(subkeyString))
                            {
                                UnderlyingSumPosGreeks underlyingData;
                                // The first object seen for an underlying creates its container;
                                // later objects with the same Underly add to that container.
                                if (!dctUnderlyingData.TryGetValue(underlyString, out underlyingData))
                                {
                                    underlyingData = new UnderlyingSumPosGreeks();
                                    dctUnderlyingData.Add(underlyString, underlyingData);
                                }
                                var sumPosGreeks = new SumPosGreeks();
                                // Dictionary.Add throws on a Subkey already present under the same
                                // Underly, which aborts the whole batch via the outer catch. The
                                // SumPosGreeks is stored before its fields are filled, so the
                                // calls below populate the object that is already registered.
                                underlyingData.dctSummmary.Add(subkeyString, sumPosGreeks);

                                // Each call reads one fixed-point integer field; an absent or
                                // JSON-null key leaves the property at its default. The last
                                // argument is the display text used for the long.MinValue
                                // sentinel.
                                ProcessJObjectProperty(jobj, "EstCommission", (d, s) => { sumPosGreeks.EstCommission = d; sumPosGreeks.EstCommissionString = s; }, "");

                                // Underlying-level delta fields use "-" as the sentinel text,
                                // while the option-level fields below use an empty string.
                                ProcessJObjectProperty(jobj, "Underly$Delta", (d, s) => { sumPosGreeks.Underlying_D_Delta = d; sumPosGreeks.Underlying_D_DeltaString = s; }, "-");
                                ProcessJObjectProperty(jobj, "UnderlyTd$Delta", (d, s) => { sumPosGreeks.Underlying_D_TdDelta = d; sumPosGreeks.Underlying_D_TdDeltaString = s; }, "-");
                                ProcessJObjectProperty(jobj, "UnderlyYd$Delta", (d, s) => { sumPosGreeks.Underlying_D_YdOrgDelta = d; sumPosGreeks.Underlying_D_YdOrgDeltaString = s; }, "-");
                                ProcessJObjectProperty(jobj, "Underly$SkewDelta", (d, s) => { sumPosGreeks.Underlying_D_SkewDelta = d; sumPosGreeks.Underlying_D_SkewDeltaString = s; }, "-");
                                ProcessJObjectProperty(jobj, "UnderlyTd$SkewDelta", (d, s) => { sumPosGreeks.Underlying_D_TdSkewDelta = d; sumPosGreeks.Underlying_D_TdSkewDeltaString = s; }, "-");
                                ProcessJObjectProperty(jobj, "UnderlyYd$SkewDelta", (d, s) => { sumPosGreeks.Underlying_D_YdOrgSkewDelta = d; sumPosGreeks.Underlying_D_YdOrgSkewDeltaString = s; }, "-");

                                // Option-level dollar greeks with the default 10^10 scale; each Td
                                // key fills a Td property and each Yd key fills a YdOrg property.
                                ProcessJObjectProperty(jobj, "$Delta", (d, s) => { sumPosGreeks.D_Delta = d; sumPosGreeks.D_DeltaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Delta", (d, s) => { sumPosGreeks.D_TdDelta = d; sumPosGreeks.D_TdDeltaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Yd$Delta", (d, s) => { sumPosGreeks.D_YdOrgDelta = d; sumPosGreeks.D_YdOrgDeltaString = s; }, "");
                                ProcessJObjectProperty(jobj, "$SkewDelta", (d, s) => { sumPosGreeks.D_SkewDelta = d; sumPosGreeks.D_SkewDeltaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$SkewDelta", (d, s) => { sumPosGreeks.D_TdSkewDelta = d; sumPosGreeks.D_TdSkewDeltaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Yd$SkewDelta", (d, s) => { sumPosGreeks.D_YdOrgSkewDelta = d; sumPosGreeks.D_YdOrgSkewDeltaString = s; }, "");
                                ProcessJObjectProperty(jobj, "$Gamma", (d, s) => { sumPosGreeks.D_Gamma = d; sumPosGreeks.D_GammaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Gamma", (d, s) => { sumPosGreeks.D_TdGamma = d; sumPosGreeks.D_TdGammaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Yd$Gamma", (d, s) => { sumPosGreeks.D_YdOrgGamma = d; sumPosGreeks.D_YdOrgGammaString = s; }, "");
                                ProcessJObjectProperty(jobj, "1Pct$Gamma", (d, s) => { sumPosGreeks.D_1PctGamma = d; sumPosGreeks.D_1PctGammaString = s; }, "");
                                ProcessJObjectProperty(jobj, "1PctTd$Gamma", (d, s) => { sumPosGreeks.D_1PctTdGamma = d; sumPosGreeks.D_1PctTdGammaString = s; }, "");
                                ProcessJObjectProperty(jobj, "1PctYd$Gamma", (d, s) => { sumPosGreeks.D_1PctYdOrgGamma = d; sumPosGreeks.D_1PctYdOrgGammaString = s; }, "");
                                ProcessJObjectProperty(jobj, "$Theta", (d, s) => { sumPosGreeks.D_Theta = d; sumPosGreeks.D_ThetaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Theta", (d, s) => { sumPosGreeks.D_TdTheta = d; sumPosGreeks.D_TdThetaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Yd$Theta", (d, s) => { sumPosGreeks.D_YdOrgTheta = d; sumPosGreeks.D_YdOrgThetaString = s; }, "");
                                ProcessJObjectProperty(jobj, "$Vega", (d, s) => { sumPosGreeks.D_Vega = d; sumPosGreeks.D_VegaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Vega", (d, s) => { sumPosGreeks.D_TdVega = d; sumPosGreeks.D_TdVegaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Yd$Vega", (d, s) => { sumPosGreeks.D_YdOrgVega = d; sumPosGreeks.D_YdOrgVegaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Sqrt$Vega", (d, s) => { sumPosGreeks.D_SqrtVega = d; sumPosGreeks.D_SqrtVegaString = s; }, "");
                                ProcessJObjectProperty(jobj, "TdSqrt$Vega", (d, s) => { sumPosGreeks.D_TdSqrtVega = d; sumPosGreeks.D_TdSqrtVegaString = s; }, "");
                                ProcessJObjectProperty(jobj, "YdSqrt$Vega", (d, s) => { sumPosGreeks.D_YdSqrtVega = d; sumPosGreeks.D_YdSqrtVegaString = s; }, "");
                                ProcessJObjectProperty(jobj, "$Rho", (d, s) => { sumPosGreeks.D_Rho = d; sumPosGreeks.D_RhoString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Rho", (d, s) => { sumPosGreeks.D_TdRho = d; sumPosGreeks.D_TdRhoString = s; }, "");
                                ProcessJObjectProperty(jobj, "Yd$Rho", (d, s) => { sumPosGreeks.D_YdOrgRho = d; sumPosGreeks.D_YdOrgRhoString = s; }, "");
                                ProcessJObjectProperty(jobj, "$Charm", (d, s) => { sumPosGreeks.D_Charm = d; sumPosGreeks.D_CharmString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Charm", (d, s) => { sumPosGreeks.D_TdCharm = d; sumPosGreeks.D_TdCharmString = s; }, "");
                                ProcessJObjectProperty(jobj, "$Vanna", (d, s) => { sumPosGreeks.D_Vanna = d; sumPosGreeks.D_VannaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Vanna", (d, s) => { sumPosGreeks.D_TdVanna = d; sumPosGreeks.D_TdVannaString = s; }, "");
                                ProcessJObjectProperty(jobj, "1Pct$Vanna", (d, s) => { sumPosGreeks.D_1PctVanna = d; sumPosGreeks.D_1PctVannaString = s; }, "");
                                ProcessJObjectProperty(jobj, "1PctTd$Vanna", (d, s) => { sumPosGreeks.D_1PctTdVanna = d; sumPosGreeks.D_1PctTdVannaString = s; }, "");
                                ProcessJObjectProperty(jobj, "$Vomma", (d, s) => { sumPosGreeks.D_Vomma = d; sumPosGreeks.D_VommaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Vomma", (d, s) => { sumPosGreeks.D_TdVomma = d; sumPosGreeks.D_TdVommaString = s; }, "");
                                // Speed is scaled by 10^12 instead of the default 10^10, so a raw
                                // 3000000000000 becomes 3. The display string is still built from
                                // the unscaled raw value, because the formatter receives intValue
                                // and not the quotient.
                                ProcessJObjectProperty(jobj, "$Speed", (d, s) => { sumPosGreeks.D_Speed = d; sumPosGreeks.D_SpeedString = s; }, "", 1000000000000m);
                                ProcessJObjectProperty(jobj, "Td$Speed", (d, s) => { sumPosGreeks.D_TdSpeed = d; sumPosGreeks.D_TdSpeedString = s; }, "", 1000000000000m);
                                ProcessJObjectProperty(jobj, "$Zomma", (d, s) => { sumPosGreeks.D_Zomma = d; sumPosGreeks.D_ZommaString = s; }, "");
                                ProcessJObjectProperty(jobj, "Td$Zomma", (d, s) => { sumPosGreeks.D_TdZomma = d; sumPosGreeks.D_TdZommaString = s; }, "");

                                // Time value uses the default scale; JSON TimeValue fills
                                // TotalTimeValue, so key and property names differ here.
                                ProcessJObjectProperty(jobj, "TimeValue", (d, s) => { sumPosGreeks.TotalTimeValue = d; sumPosGreeks.TotalTimeValueString = s; }, "");
                                ProcessJObjectProperty(jobj, "TdTimeValue", (d, s) => { sumPosGreeks.TdTimeValue = d; sumPosGreeks.TdTimeValueString = s; }, "");
                                ProcessJObjectProperty(jobj, "YdTimeValue", (d, s) => { sumPosGreeks.YdOrgTimeValue = d; sumPosGreeks.YdOrgTimeValueString = s; }, "");

                                // JSON PnL and TdPnL fill TotalPnL and TdBSPnL, and the Theo
                                // variants follow the same mapping.
                                ProcessJObjectProperty(jobj, "PnL", (d, s) => { sumPosGreeks.TotalPnL = d; sumPosGreeks.TotalPnLString = s; }, "");
                                ProcessJObjectProperty(jobj, "TdPnL", (d, s) => { sumPosGreeks.TdBSPnL = d; sumPosGreeks.TdBSPnLString = s; }, "");
                                ProcessJObjectProperty(jobj, "YdPnL", (d, s) => { sumPosGreeks.YdOrgPnL = d; sumPosGreeks.YdOrgPnLString = s; }, "");
                                ProcessJObjectProperty(jobj, "TheoPnL", (d, s) => { sumPosGreeks.TotalTheoPnL = d; sumPosGreeks.TotalTheoPnLString = s; }, "");
                                ProcessJObjectProperty(jobj, "TdTheoPnL", (d, s) => { sumPosGreeks.TdBSTheoPnL = d; sumPosGreeks.TdBSTheoPnLString = s; }, "");
                                ProcessJObjectProperty(jobj, "YdTheoPnL", (d, s) => { sumPosGreeks.YdOrgTheoPnL = d; sumPosGreeks.YdOrgTheoPnLString = s; }, "");
                                // Here the text is the quotient rounded to a whole number with
                                // group separators. A raw 123456789012345 gives 12345.6789012345
                                // as the decimal and "12,346" as text under an en-US culture,
                                // since "N0" follows the current culture.
                                ProcessJObjectProperty(
                                   jobj,
                                   "FloatPnL",
                                   (d, s) => { sumPosGreeks.TotalFloatPnL = d; sumPosGreeks.TotalFloatPnLString = s; }, // This is the setter
                                   "", // emptyString is assigned to this parameter
                                   10000000000m, // divisor is assigned to this parameter
                                   v => (v / 10000000000m).ToString("N0") // This is your formatForDisplay function
                                );

                                // Same 10^10 scale and whole-number text as FloatPnL.
                                ProcessJObjectProperty(
                                    jobj,
                                    "ClosePnL",
                                    (d, s) => { sumPosGreeks.TotalClosePnL = d; sumPosGreeks.TotalClosePnLString = s; }, // This is the setter
                                    "", // emptyString is assigned to this parameter
                                    10000000000m, // divisor is assigned to this parameter
                                    v => (v / 10000000000m).ToString("N0") // This is your formatForDisplay function
                                );

                                // Counters are copied as plain integers with no scaling and no
                                // sentinel check. A missing key leaves the default, while
                                // non-numeric text throws and aborts the batch.
                                if (jobj["CallOI"] != null)
                                    sumPosGreeks.D_CallOI = (int)jobj["CallOI"];

                                if (jobj["TdCallOI"] != null)
                                    sumPosGreeks.D_TdCallOI = (int)jobj["TdCallOI"];

                                if (jobj["YdCallOI"] != null)
                                    sumPosGreeks.D_YdOrgCallOI = (int)jobj["YdCallOI"];

                                if (jobj["PutOI"] != null)
                                    sumPosGreeks.D_PutOI = (int)jobj["PutOI"];

                                if (jobj["TdPutOI"] != null)
                                    sumPosGreeks.D_TdPutOI = (int)jobj["TdPutOI"];

                                if (jobj["YdPutOI"] != null)
                                    sumPosGreeks.D_YdOrgPutOI = (int)jobj["YdPutOI"];

                                if (jobj["LongOI"] != null)
                                    sumPosGreeks.D_LongOI = (int)jobj["LongOI"];

                                if (jobj["ShortOI"] != null)
                                    sumPosGreeks.D_ShortOI = (int)jobj["ShortOI"];

                                // Unlike the Yd keys above, these JSON names carry the full YdOrg
                                // prefix, so the sender must use these exact spellings.
                                if (jobj["YdOrgLongOI"] != null)
                                    sumPosGreeks.D_YdOrgLongOI = (int)jobj["YdOrgLongOI"];

                                if (jobj["YdOrgShortOI"] != null)
                                    sumPosGreeks.D_YdOrgShortOI = (int)jobj["YdOrgShortOI"];

                                if (jobj["YdOrgLongOIUnderly"] != null)
                                    sumPosGreeks.D_YdOrgLongOIUnderly = (int)jobj["YdOrgLongOIUnderly"];

                                if (jobj["YdOrgShortOIUnderly"] != null)
                                    sumPosGreeks.D_YdOrgShortOIUnderly = (int)jobj["YdOrgShortOIUnderly"];

                                if (jobj["CallPos"] != null)
                                    sumPosGreeks.D_CallPos = (int)jobj["CallPos"];

                                if (jobj["PutPos"] != null)
                                    sumPosGreeks.D_PutPos = (int)jobj["PutPos"];

                                if (jobj["TdOpenQty"] != null)
                                    sumPosGreeks.D_TdOpenQty = (int)jobj["TdOpenQty"];

                                if (jobj["TdCloseQty"] != null)
                                    sumPosGreeks.D_TdCloseQty = (int)jobj["TdCloseQty"];

                                if (jobj["BuyFill"] != null)
                                    sumPosGreeks.D_BuyFill = (int)jobj["BuyFill"];

                                if (jobj["SellFill"] != null)
                                    sumPosGreeks.D_SellFill = (int)jobj["SellFill"];

                                if (jobj["BSFill"] != null)
                                    sumPosGreeks.D_BSFill = (int)jobj["BSFill"];

                                // Order, deal and delete counters come in plain, Opt and Underly
                                // variants, each copied to the property of the same name.
                                if (jobj["OrderNumbers"] != null)
                                    sumPosGreeks.OrderNumbers = (int)jobj["OrderNumbers"];

                                if (jobj["DealNumbers"] != null)
                                    sumPosGreeks.DealNumbers = (int)jobj["DealNumbers"];

                                if (jobj["DeleteNumbers"] != null)
                                    sumPosGreeks.DeleteNumbers = (int)jobj["DeleteNumbers"];

                                if (jobj["OrderNumbersOpt"] != null)
                                    sumPosGreeks.OrderNumbersOpt = (int)jobj["OrderNumbersOpt"];

                                if (jobj["DealNumbersOpt"] != null)
                                    sumPosGreeks.DealNumbersOpt = (int)jobj["DealNumbersOpt"];

                                if (jobj["DeleteNumbersOpt"] != null)
                                    sumPosGreeks.DeleteNumbersOpt = (int)jobj["DeleteNumbersOpt"];

                                if (jobj["OrderNumbersUnderly"] != null)
                                    sumPosGreeks.OrderNumbersUnderly = (int)jobj["OrderNumbersUnderly"];

                                if (jobj["DealNumbersUnderly"] != null)
                                    sumPosGreeks.DealNumbersUnderly = (int)jobj["DealNumbersUnderly"];

                                if (jobj["DeleteNumbersUnderly"] != null)
                                    sumPosGreeks.DeleteNumbersUnderly = (int)jobj["DeleteNumbersUnderly"];

                                // Same 10^10 scale and "N0" text, so the fraction is dropped from
                                // the display: a raw 12000000000 gives 1.2 as the decimal and "1"
                                // as text.
                                ProcessJObjectProperty(
                                   jobj,
                                   "PosFillRatio",
                                   (d, s) => { sumPosGreeks.PosFillRatio = d; sumPosGreeks.PosFillRatioString = s; }, // This is the setter
                                   "", // emptyString is assigned to this parameter
                                   10000000000m, // divisor is assigned to this parameter
                                   v => (v / 10000000000m).ToString("N0") // This is your formatForDisplay function
                                );
                            }
                        }
                    }
                }


                // Runs only after every piece has parsed. Publish order follows Dictionary
                // enumeration, which is not specified.
                foreach (var kvp in dctUnderlyingData)
                {
                    var underlying = kvp.Key; // 底层 host:buID:index:underlyingID
                    UnderlyingSumPosGreeks sumPosGreeks = kvp.Value;

                    string host = "";
                    string otkey;

                    // Only the first ':' splits the key: "h1:2:0:TX" gives host "h1" and otkey
                    // "2:0:TX". A key with no ':' keeps host empty and uses the whole key as
                    // otkey.
                    int idx = underlying.IndexOf(':');

                    if (idx != -1)
                    {
                        host = underlying.Substring(0, idx);
                        otkey = underlying.Substring(idx + 1);
                    }
                    else
                    {
                        otkey = underlying;
                    }

                    var tuple = Tuple.Create(host, otkey, sumPosGreeks);
                    // Each underlying is published as a Tuple of host, otkey and sums on the
                    // PositionService channel (PositionTracker, PositionMonitor); subscribers must match this exact tuple type.
                    eventPlatformDictionary[EventPlatformChannelEnum.PositionService].Publish(tuple);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers get no signal that a batch was
                // dropped or only partly published.
                _logManager.Error(this, ex);
            }
        }

        // 处理 JSON 属性，赋值到 SumPosGreeks 类中的属性
        private void ProcessJObjectProperty(JObject jobj, string key, Action<decimal, string> setter, string emptyString, decimal divisor = 10000000000m, Func<long, string> customFormatter = null)
        {
            // Converts one fixed-point integer field into a decimal and text pair for setter. A
            // missing key or JSON null skips the setter entirely; any other token is cast to long,
            // which throws for non-numeric text.
            var token = jobj[key];
            if (token != null && token.Type != JTokenType.Null)
            {
                var intValue = (long)token;
                // long.MinValue marks a field with no value. The setter receives it undivided as
                // the decimal, together with emptyString, so consumers must test for that exact
                // number rather than a scaled one.
                if (intValue == long.MinValue)
                {
                    setter(long.MinValue, emptyString);
                }
                else
                {
                    // Normal path: the decimal is raw divided by divisor, so 25000000000 with the
                    // default 10^10 gives 2.5. The text comes from customFormatter when one is
                    // given, otherwise from ConvertToDollarGreeksString, and both receive the raw
                    // long.
                    setter(intValue / divisor, customFormatter != null ? customFormatter(intValue) : ConvertToDollarGreeksString(intValue));
                }
            }
        }


        public string GetAccountKey(TradingAccount account)
        {
            // The key is whatever TradingAccount.ToString returns, so the key format is defined by
            // that type.
            return account.ToString();
        }
        /// <summary>
        /// 依帳戶清除舊有部位
        /// </summary>
        /// <param name="command"></param>
        private void RemovePositions(RemoveAccountPositionsCommand command)
        {
            // The outer dictionaries are indexed by this key; the inner dictionaries use
            // Position.KeyFormat keys.
            var accountKey = command.ToAccountKey();
            // A timeout of -1 waits indefinitely. The inner Dictionary<string, Position> values
            // are not thread-safe, and the edits to them below happen under this writer lock.
            _PositionLock.AcquireWriterLock(-1);
            try
            {
                // PositionType 1 targets _grpacctpositions and 0 targets _positions; any other
                // value matches neither branch and removes nothing.
                if (command.PositionType == 1)  //Comb
                {
                    // With no symbols the whole account is cleared: first the exact key, then
                    // every outer key that contains "BrokerID-AccountID" as a substring.
                    if (command.Symbols == null || command.Symbols.Count == 0)
                    {
                        if (_grpacctpositions.ContainsKey(accountKey))
                        {
                            Dictionary<string, Position> dicPosition;
                            _grpacctpositions.TryRemove(accountKey, out dicPosition);
                        }

                        //By Broker and Account ID
                        var excludeData = string.Format("{0}-{1}", command.BrokerID, command.AccountID);
                        // Matching keys are gathered first and removed in a second loop, so the
                        // enumeration never runs over entries being removed.
                        var toBeDelGrpActs = new List<string>();
                        foreach (var posKvp in _grpacctpositions)
                        {
                            if (posKvp.Key.Contains(excludeData))
                            {
                                toBeDelGrpActs.Add(posKvp.Key);
                            }
                        }
                        foreach (var del in toBeDelGrpActs)
                        {
                            Dictionary<string, Position> dicPosition;
                            _grpacctpositions.TryRemove(del, out dicPosition);
                        }
                    }
                    else
                    {
                        // With symbols, only inner entries are removed. The account's outer entry
                        // stays even if emptied, other keys for the same broker and account are
                        // untouched, and an unknown accountKey makes this a no-op.
                        if (_grpacctpositions.ContainsKey(accountKey))
                        {
                            foreach (var symbol in command.Symbols)
                            {
                                // Inner keys follow Position.KeyFormat with exchange, symbol,
                                // broker and account in that order; the command's single Exchange
                                // applies to every listed symbol.
                                var key = string.Format(Position.KeyFormat, command.Exchange, symbol, command.BrokerID, command.AccountID);
                                if (_grpacctpositions[accountKey].ContainsKey(key))
                                {
                                    _grpacctpositions[accountKey].Remove(key);
                                }
                            }
                        }
                    }
                }
                else 
                {
                    if (command.PositionType == 0) //From Plac
                    {
                        if (command.Symbols == null || command.Symbols.Count == 0)
                        {
                            if (_positions.ContainsKey(accountKey))
                            {
                                Dictionary<string, Position> dicPosition;
                                _positions.TryRemove(accountKey, out dicPosition);

                            }
                            // The count logged is taken after the exact-key removal but before the
                            // broker-account sweep below.
                            _logManager.Info(string.Format("RemovePositions remove:{0}, [{1}] ", _positions.Count, accountKey));
                            //By Broker and Account ID
                            var excludeData = string.Format("{0}-{1}", command.BrokerID, command.AccountID);
                            var toBeDelGrpActs = new List<string>();
                            foreach (var posKvp in _positions)
                            {
                                if (posKvp.Key.Contains(excludeData))
                                {
                                    toBeDelGrpActs.Add(posKvp.Key);
                                }
                            }
                            foreach (var del in toBeDelGrpActs)
                            {
                                Dictionary<string, Position> dicPosition;
                                _positions.TryRemove(del, out dicPosition);
                            }
                        }
                        else
                        {
                            // Same per-symbol removal as the PositionType 1 branch, applied to
                            // _positions.
                            if (_positions.ContainsKey(accountKey))
                            {
                                foreach (var symbol in command.Symbols)
                                {
                                    var key = string.Format(Position.KeyFormat, command.Exchange, symbol, command.BrokerID, command.AccountID);
                                    if (_positions[accountKey].ContainsKey(key))
                                    {
                                        _positions[accountKey].Remove(key);
                                    }
                                }
                            }
                        }
                    }
                } 
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }

            // The release sits after the try/catch rather than in a finally. Because the catch
            // logs without rethrowing, control normally reaches it.
            _PositionLock.ReleaseWriterLock();
        }

        /// <summary>
        /// 依帳戶清除舊有部位
        /// </summary>
        /// <param name="command"></param>
        private void RemoveCombPositions(RemoveAccountCombPositionsCommand command)
        {
            // Same procedure as the PositionType 0 branch of RemovePositions but on
            // _positions_comb, with no PositionType check. Its log text still reads
            // RemovePositions.
            var accountKey = command.ToAccountKey();
            _PositionLock.AcquireWriterLock(-1);
            try
            {
                if (command.Symbols == null || command.Symbols.Count == 0)
                {
                    if (_positions_comb.ContainsKey(accountKey))
                    {
                        Dictionary<string, Position> dicPosition;
                        _positions_comb.TryRemove(accountKey, out dicPosition);

                    }
                    _logManager.Info(string.Format("RemovePositions remove:{0}, [{1}] ", _positions_comb.Count, accountKey));
                    //By Broker and Account ID
                    var excludeData = string.Format("{0}-{1}", command.BrokerID, command.AccountID);
                    var toBeDelGrpActs = new List<string>();
                    foreach (var posKvp in _positions_comb)
                    {
                        if (posKvp.Key.Contains(excludeData))
                        {
                            toBeDelGrpActs.Add(posKvp.Key);
                        }
                    }
                    foreach (var del in toBeDelGrpActs)
                    {
                        Dictionary<string, Position> dicPosition;
                        _positions_comb.TryRemove(del, out dicPosition);
                    }
                }
                else
                {
                    // Per-symbol removal keeps the account's outer entry in _positions_comb, even
                    // when it is left empty.
                    if (_positions_comb.ContainsKey(accountKey))
                    {
                        foreach (var symbol in command.Symbols)
                        {
                            var key = string.Format(Position.KeyFormat, command.Exchange, symbol, command.BrokerID, command.AccountID);
                            if (_positions_comb[accountKey].ContainsKey(key))
                            {
                                _positions_comb[accountKey].Remove(key);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }

            // Paired with the acquire above; as in RemovePositions, it runs after the catch.
            _PositionLock.ReleaseWriterLock();
        }

        #region TCore tradeAdapi event


        /// <summary>
        /// Only MsgType 2 is acted on: code 0 logs a disconnect and code 1 a connect, each prefixed
        /// with _shortID. Code 11 returns before any check, and every other type or code is ignored
        /// without logging.
        /// </summary>
        private void TradeAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2 && MsgCode == 11)
            {
                return;
            }
            if (MsgType == 2)
            {
                if (MsgCode == 0)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAdvAPI Disconnected", _shortID));
                }
                else if (MsgCode == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAdvAPI Connected", _shortID));
                }
            }
        }
        #endregion

    }
}
