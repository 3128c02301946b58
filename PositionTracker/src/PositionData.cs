/*
 * Keeps one grid row for each account and instrument holding, and turns Position data into display
 * texts, colours, sort keys and derived figures. The constructor writes identity fields straight
 * into backing fields, infers the type and strike text, builds GroupName and SortString, and ends
 * by calling the Position overload of Update. Later refreshes arrive through either Update
 * overload, and GreeksUpdate rebuilds the Show... texts after the Greeks mode changes. The setters
 * for today's buy and sell quantities, both of today's average prices and lContractPrice rerun
 * CalcTdProfit. Every notice passes through Notify, which IsLoaded gates, and every row shares two
 * static dictionaries.
 */
using CommonServiceLocator;
using I4Framework;
using static I4Framework.Define;
using PositionTracker.ViewModels;
using PositionTracker.Views;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using TCoreAPI;

namespace PositionTracker
{
    /// <summary>
    /// One grid row for one account's holding in one instrument. Values arrive through the
    /// constructor and the Update overloads. Most setters store and notify only on a real change,
    /// and every notice goes through Notify, which stays silent while IsLoaded is false.
    /// </summary>
    public class PositionData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every row in the process and keyed by symbol. It is concurrent because rows
        /// can be built on different threads, and entries are never removed here.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentDictionary<string, string> dict_chinses_symbol_name = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Public backing field of IsShow. Writing it directly skips the summary queue work in the
        /// setter and raises no notice.
        /// </summary>
        public bool _IsShow = true;
        /// <summary>
        /// Public backing field of IsVisibility. Direct writes raise no notice.
        /// </summary>
        public bool _IsVisibility = true;
        /// <summary>
        /// Holds the last ten-second slot logged per "symbol,account" key. It is shared by all
        /// rows, so two rows for the same pair share one throttle.
        /// </summary>
        private static ConcurrentDictionary<string, int> dict_quote_log = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Reads or writes a property by name through reflection, with a lookup on every call. An
        /// empty name reads as an empty string. An unknown name reads as the boxed int 0, not null,
        /// so callers that sum or compare see zero. A null name throws NullReferenceException from
        /// Equals.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                // The lookup type is fixed to PositionData. A PositionSummary reached through a
                // PositionData reference therefore reads its own columns, such as QtyDelta or
                // TotalPos, as 0 here. Only the indexer that PositionSummary declares with new
                // searches that type's properties first, and a caller gets it only when it holds a
                // PositionSummary reference.
                Type myType = typeof(PositionData);

                if (propertyName.Equals(""))
                {
                    return "";
                }

                // GetProperty(string) matches public properties by exact, case-sensitive name. A
                // column name of "quantity" finds nothing and reads as the boxed 0, not as the
                // Quantity value, so a sorter or summer that gets the casing wrong quietly sees
                // zero instead of failing.
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                if (myPropInfo == null)
                {
                    return 0;
                }
                else
                {
                    // GetValue boxes the result, so the type a caller gets depends on the column:
                    // a boxed decimal, int or bool, a string or a brush. A text property that
                    // still holds null comes back as null rather than "". Code that compares or
                    // sums across columns has to handle both the mixed types and the nulls.
                    return myPropInfo.GetValue(this, null);

                }
            }
            // The setter has no such guards. An unknown name leaves myPropInfo null and throws
            // NullReferenceException. A property without a setter, such as QtyTimeValueString,
            // throws ArgumentException. The value is not converted to the property's type.
            set
            {
                Type myType = typeof(PositionData);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                myPropInfo.SetValue(this, value, null);
            }
        }
        /// <summary>
        /// Handlers run synchronously inside Notify, on whichever thread called the setter. A
        /// setter reached from a worker thread, such as the Update overloads or CalcTdProfit,
        /// raises its notice on that worker thread and not on the UI thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every change notice passes through here. While IsLoaded is false, notices are dropped,
        /// not queued. A value changed in that window shows only after something raises its name
        /// again.
        /// </summary>
        protected void Notify(string propName)
        {
            // An empty propName follows the PropertyChangedEventArgs convention that every
            // property has changed. PositionSummary uses it through Notify(string.Empty) to
            // refresh a whole summary row at once. Those calls are also dropped while IsLoaded is
            // false.
            if (this.PropertyChanged != null && IsLoaded)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Shallow copy. The clone shares ViewModel and all string and brush references. It also
        /// copies the PropertyChanged delegate, so it raises notices to the same subscribers as the
        /// source. dataObj is copied as well and still points at the source row, not at the clone.
        /// </summary>
        public PositionData Clone()
        {
            // MemberwiseClone copies every field of the runtime type. Cloning a PositionSummary
            // therefore returns a PositionSummary that shares the source's Positions collection
            // and Children list, so adding an entry to one shows in the other. The clone also
            // takes the source's current IsLoaded, IsShow and IsExpanded states.
            return (PositionData)MemberwiseClone();
        }

        /// <summary>
        /// Raises change notices for six price texts without changing any value, so bound cells
        /// read them again. Only AvgPriceString is computed on read, from the tick size and
        /// Common.ShowDigitLength; the other five are stored strings.
        /// </summary>
        public void SetAvgDigit()
        {
            Notify("LongAvgPriceString");
            Notify("TdSellAvgPriceString");
            Notify("TdBuyAvgPriceString");
            Notify("OpenPriceString");
            // AvgPriceString reads the tick size and Common.ShowDigitLength on every get, so
            // raising its name is enough to show a new digit setting. The other five names only
            // make bindings read stored texts again, and those texts do not change here.
            Notify("AvgPriceString");
            Notify("ShortAvgPriceString");
        }

        /// <summary>
        /// Empty row with every field at its initializer. PositionKey stays null, so both Update
        /// overloads return at once unless the incoming key is also null.
        /// </summary>
        public PositionData()
        {
        }

        /// <summary>
        /// Builds the row from a Position. Backing fields are assigned directly, so construction
        /// raises no notices for them. ViewModel is set first because Update, called last, reads
        /// its Greeks mode. dicAccountMarketPremium is keyed by "BrokerID-AccountID".
        /// </summary>
        public PositionData(Position pos, ConcurrentDictionary<string, decimal> dicAccountMarketPremium, PositionTracker.ViewModels.PositionTrackerViewModel _viewModel)
        {
            // dataObj starts as the row itself.
            _dataObj = this;
            // The ViewModel setter calls Notify, but no handler can be attached while the
            // constructor runs, so this assignment raises nothing. It must still come before
            // Update, which reads ViewModel.m_GreeksType to choose between raw and premium-scaled
            // texts.
            ViewModel = _viewModel;
            // This is the only write to _PositionKey, because the PositionKey setter discards
            // values. It must come before the closing Update call, which returns at once when the
            // position's key differs from this field. If it were moved below that call, the row
            // would be built with no market or risk values.
            _PositionKey = pos.ToPositionKey();
            _BrokerID = pos.BrokerID;
            _Account = pos.AccountID;
            _AccountName = pos.AccountName;
            // _StrikePrice keeps the position's raw strike text, and _Strike gets the trimmed form
            // further down. For an option with no strike text, _StrikePrice is later rebuilt from
            // the numeric strike, after _Strike has already been derived.
            _StrikePrice = pos.StrikeString;
            _CallPut = pos.CallPut;
            _Exchange = pos.Exchange;
            // Product2 takes the position's product code unchanged. Product, set later, is the
            // security code with any price-adjust suffix removed. The two can differ, and only
            // Product feeds GroupName.
            _Product2 = pos.Product;
            // _ProductName must be set before the name lookup below, because the fallback reads
            // ProductShowName.
            _ProductName = pos.ProductShowName;
            // Trading days are fetched for every symbol except those starting "TC.S". Those rows
            // keep TDate at int.MaxValue.
            if (!pos.Symbol.StartsWith("TC.S"))
            {
                // This writes the backing field, so no TDate notice is raised. The Position
                // overload of Update fetches the count again through the setter for the same
                // non-"TC.S" symbols, so both paths end with the quote service's current figure.
                _TDate = PositionTrackerModule.QuoteService.GetTradeingDays(pos.Symbol);
            }
            // Any failure in the name lookup is swallowed. ChineseContractName keeps its ""
            // default and the row is still built.
            try
            {
                string cachedName;
                // The name cache is shared by all rows, so the quote service is asked once per
                // symbol unless two rows race on the first lookup.
                if (dict_chinses_symbol_name.TryGetValue(pos.Symbol, out cachedName))
                {
                    ChineseContractName = cachedName;
                }
                else
                {
                    string lookupName = PositionTrackerModule.QuoteService.SymbolLookup(-4, pos.Symbol);
                    // The service result is cached before the fallback is applied, so the cache
                    // holds exactly what the lookup returned, even an empty text. A later row for
                    // the same symbol takes that cached value on the branch above and does not
                    // fall back to ProductShowName.
                    dict_chinses_symbol_name[pos.Symbol] = lookupName;
                    // This fallback relies on _ProductName, which is assigned above; moving that
                    // assignment below this block would leave the fallback empty.
                    if (string.IsNullOrEmpty(lookupName))
                    {
                        lookupName = ProductShowName;
                    }
                    ChineseContractName = lookupName;
                }
            }
            catch
            {
            }
            // _Symbol must be set before the prefix inference below and before the closing Update.
            // That call's quantity and price setters start CalcTdProfit, which looks up the point
            // value by Symbol, and its last step fetches TDate for Symbol.
            _Symbol = pos.Symbol;
            _Month = pos.Month;
            AccountID = pos.AccountID;
            // AccountID and SymbolType are auto-properties, so these writes raise no notices.
            // GreeksUpdate later joins AccountID with BrokerID to find the account premium, so
            // AccountID must match the account part of the keys in the premium dictionary.
            SymbolType = pos.SymbolType;
            // The prefix fills in the type only when the position reports None. A symbol with none
            // of the three prefixes stays None.
            if (SymbolType == SymbolType.None && _Symbol != null)
            {
                if (_Symbol.StartsWith("TC.S"))
                {
                    SymbolType = SymbolType.Stock;
                }
                else if (_Symbol.StartsWith("TC.F"))
                {
                    SymbolType = SymbolType.Futures;
                }
                else if (_Symbol.StartsWith("TC.O"))
                {
                    SymbolType = SymbolType.Options;
                }
            }
            // Sets the display category from the type the position reported. An option whose
            // CallPut is neither "C" nor "P" keeps the default PosSymbolType.
            switch (pos.SymbolType)
            {
                // The switch tests pos.SymbolType, not the property just inferred. A row whose
                // type came only from its "TC.S", "TC.F" or "TC.O" prefix therefore keeps the
                // default PosSymbolType, even though SymbolType now names a type.
                case SymbolType.Stock:
                    this.PosSymbolType = PosSymbolType.Stock;
                    break;
                case SymbolType.Futures:
                    this.PosSymbolType = PosSymbolType.Futures;
                    break;
                case SymbolType.Options:
                    // The comparison is exact and case-sensitive, so a CallPut of "c" or "p"
                    // matches neither test and the option row keeps the default PosSymbolType.
                    if (pos.CallPut == "C")
                    {
                        this.PosSymbolType = PosSymbolType.OptionsCall;
                    }
                    else if (pos.CallPut == "P")
                    {
                        this.PosSymbolType = PosSymbolType.OptionsPut;
                    }
                    break;
            }
            // Normalises the option strike text. Trailing zeros, and then the dot, are trimmed
            // only when a dot is present, so whole strikes keep their zeros. The order matters:
            // trimming the dot first would leave "18000.00" untouched. "18000.00" becomes "18000",
            // and "1,250.50" becomes "1250.5" once the comma is removed below.
            if (SymbolType == SymbolType.Options)
            {
                // IndexOf(".") > 0 needs at least one character before the dot. A text such as
                // ".50" takes the else branch and keeps its trailing zero, while "0.50" is trimmed
                // to "0.5".
                if (_StrikePrice.IndexOf(".") > 0)
                {
                    _Strike = pos.StrikeString.TrimEnd('0');
                    _Strike = _Strike.TrimEnd('.');
                }
                else
                {
                    _Strike = _StrikePrice;
                }
                // The comma is removed whether or not the strike had a decimal part.
                if (_Strike.IndexOf(",") > 0)
                {
                    // Once a comma is found after the first character, Replace removes every
                    // comma, so "1,234,500" becomes "1234500". A text whose only comma is its
                    // first character keeps it.
                    _Strike = _Strike.Replace(",", "");
                }
            }
            else
            {
                // Non-options take the strike text unchanged.
                _Strike = pos.StrikeString;
            }
            // The field's initializer already holds FG_Par, so this write changes nothing visible
            // and raises no notice. The row starts with the neutral time-value colour on either
            // path.
            _FTimeValueColor = PositionTrackerView.FG_Par;
            string priceAdjust = "";
            // Only options read the price-adjust suffix. For other types priceAdjust stays "", and
            // Product is the security unchanged.
            if (pos.SymbolType == SymbolType.Options)
            {
                // GetInstrumentInfo is asked only for options. SetPRIADJ gives the suffix text
                // that the Product step below removes from the security code.
                priceAdjust = TCoreAPI.Util.GetInstrumentInfo(pos.Symbol).SetPRIADJ;
                // When the position gives no strike text, it is rebuilt from pos.Strike divided by
                // 1,000,000. _Strike was already derived above, so only _StrikePrice receives this
                // value.
                if (Utility.IsNullOrEmpty(_StrikePrice))
                {
                    _StrikePrice = string.Format("{0}", (pos.Strike / 1000000L).ToString());
                }
            }
            // Product is the security code without its price-adjust suffix, and it forms part of
            // GroupName. With priceAdjust "X", "ABC_X" becomes "ABC" and "ABCX" becomes "ABC".
            if (Utility.IsNullOrEmpty(priceAdjust))
            {
                _Product = pos.Security;
            }
            else if (pos.Security.EndsWith("_" + priceAdjust))
            {
                _Product = pos.Security.Substring(0, pos.Security.Length - (priceAdjust.Length + 1));
            }
            else
            {
                // This branch cuts the last priceAdjust.Length characters without comparing them
                // to the suffix.
                _Product = pos.Security.Substring(0, pos.Security.Length - priceAdjust.Length);
            }
            // Security is an auto-property and only stores the full code. GroupName below is built
            // from the trimmed _Product, not from this value.
            Security = pos.Security;
            // GroupName is "type.exchange.product", for example "Options.EX.ABC". It uses the type
            // after the prefix inference above.
            GroupName = string.Format("{0}.{1}.{2}", SymbolType.ToString(), pos.Exchange, _Product);
            if (SymbolType == SymbolType.Options)
            {
                // Options are ordered further by month, raw pos.Strike and CallPut, as in
                // "Options.EX.ABC.<month>.<strike>.C". Other types use group and month only. The
                // key is compared as text.
                SortString = string.Format("{0}.{1}.{2}.{3}", GroupName, _Month, pos.Strike.ToString(), _CallPut);
            }
            else
            {
                // Non-option rows of the same group and month share one SortString. Their order
                // relative to each other then depends on how the sorting code breaks ties.
                SortString = string.Format("{0}.{1}", GroupName, _Month);
            }
            // Loads all market, quantity and risk values. It needs _PositionKey and ViewModel to
            // be set already.
            Update(pos, dicAccountMarketPremium);
        }

        /// <summary>
        /// Writes one debug line of option risk texts per symbol and account, throttled to
        /// ten-second slots.
        /// </summary>
        private void LogQuoteData(Position pos)
        {
            // Encodes the time as HHMMSS with the seconds floored to a multiple of ten, so
            // 14:05:37 gives 140530. A line is logged whenever the slot differs from the last one
            // stored for the key, so at most once per key per ten-second slot.
            int timeSlot = DateTime.Now.Hour * 10000 + DateTime.Now.Minute * 100 + DateTime.Now.Second / 10 * 10;
            string logKey = pos.Symbol + "," + pos.AccountID;
            if (!dict_quote_log.ContainsKey(logKey) || dict_quote_log[logKey] != timeSlot)
            {
                dict_quote_log[logKey] = timeSlot;
                Logger.Debug(this, "[LogQuoteData] Symbol=" + pos.Symbol + " DDelta=" + pos.DDelta.ToString() + " DDeltaString=" + pos.DDeltaString + " DSkewDeltaString=" + pos.DSkewDeltaString + " DGammaString=" + pos.DGammaString + " PctDGammaString=" + pos.PctDGammaString + " DThetaString=" + pos.DThetaString + " DVegaString=" + pos.DVegaString);
            }
        }

        /// <summary>
        /// Refreshes this row from a fresh Position. Values go through the property setters, so
        /// those with change checks raise their own notices. Auto-properties such as Quantity, the
        /// Qty...String texts and PositionDeltaString raise nothing here. The PositionData
        /// overload, by contrast, notifies them explicitly at the end.
        /// </summary>
        public void Update(Position pos, ConcurrentDictionary<string, decimal> dicAccountMarketPremium)
        {
            // An exception anywhere below is logged and ends the update. Values assigned before it
            // keep their new values, so the row can be left partly refreshed.
            try
            {
                // A position with another key is ignored without logging, so a caller can pass
                // each update to every row.
                if (_PositionKey != pos.ToPositionKey())
                {
                    return;
                }
                // AvgPrice's setter also notifies AvgPriceString, so the tick-formatted text
                // refreshes with the price. An unchanged price raises neither notice.
                AvgPrice = pos.AveragePrice;
                LongAvgPrice = pos.LongAvgPrice;
                ShortAvgPrice = pos.ShortAvgPrice;
                // FrozenMargin receives formatted text. Its getter parses it again and reformats
                // it according to Common.Detail_int.
                FrozenMargin = pos.FrozenMarginString;
                // Commission goes straight into the backing field and raises nothing.
                _Commission = pos.CommissionString;
                // YdOrgQty, EstCommission, YdOrgPnL and YdOrgPnLString have private setters. The
                // Update overloads are the only code in this class that fills them.
                YdOrgQty = pos.YdOrgQty;
                // Inside this class the name binds to PositionData.EstCommission, even when the
                // row is a PositionSummary. That type's own EstCommission and YdOrgPnL are
                // separate properties, which this line and the next do not touch and which
                // ClearAll resets on its own.
                EstCommission = pos.EstCommission;
                YdOrgPnL = pos.YdOrgPnL;
                YdOrgPnLString = pos.YdOrgPnLString;
                // Each settlement setter also notifies its Sort_ property, so the numeric sort key
                // of the column refreshes with the text.
                SettlementPrice = pos.SettlementPriceString;
                PrevSettlementPrice = pos.PrevSettlementPriceString;
                Quantity = pos.Quantity;
                SumLongQty = pos.SumLongQty;
                SumShortQty = pos.SumShortQty;
                TodayLongQty = pos.TodayLongQty;
                TodayShortQty = pos.TodayShortQty;
                TodayQty = pos.TodayQty;
                YdLongQty = pos.YdLongQty;
                YdShortQty = pos.YdShortQty;
                TdOpenQty = pos.TdOpenQty;
                TodayNetQty = pos.TodayNetQty;
                // The setters of TodayBuyQty, TodaySellQty and the two average prices each rerun
                // CalcTdProfit. TdProfit is therefore recomputed up to four times in this block,
                // and the early runs see part-updated inputs. Only the run triggered by
                // TdSellAvgPrice sees all four new values.
                TodayBuyQty = pos.TodayBuyQty;
                TodaySellQty = pos.TodaySellQty;
                // The total is taken from the position's counts, not from the properties set just
                // above. Buying 3 and selling 2 gives 5 even when one of those setters returned
                // early because its value did not change.
                TodayTotalQty = pos.TodayBuyQty + pos.TodaySellQty;
                TdBuyAvgPrice = pos.TodayBuyAvgPrice;
                // The average price text is stored as the position gives it. It is not derived
                // from the decimal set on the previous line, so the two can use different
                // rounding.
                TdBuyAvgPriceString = pos.TodayBuyAvgPriceString;
                TdSellAvgPrice = pos.TodaySellAvgPrice;
                TdSellAvgPriceString = pos.TodaySellAvgPriceString;
                WorkingLong = pos.WorkingLong;
                WorkingShort = pos.WorkingShort;
                Covered = pos.Covered;
                LongAvgPriceString = pos.LongAvgPriceString;
                ShortAvgPriceString = pos.ShortAvgPriceString;
                OpenPriceString = pos.OpenPriceString;
                MarketPriceString = pos.MarketPriceString;
                // DTimeValue's setter notifies only "QtyDTimeValue". LongTimeValue and
                // ShortTimeValue below notify their formatted Qty texts instead of their own
                // names.
                DTimeValue = pos.TimeValue;
                LongTimeValue = pos.LongTimeValue;
                ShortTimeValue = pos.ShortTimeValue;
                // When DDelta changes, its setter rewrites QtyDeltaString2 through
                // DecimalToDisplay. The plain assignment further down then overwrites it, so the
                // later line decides what is stored.
                DDelta = pos.DDelta;
                DSkewDelta = pos.DSkewDelta;
                PctDGamma = pos.PctDGamma;
                DGamma = pos.DGamma;
                // DVega raises no notice. In this overload the vega column refreshes through the
                // ShowQtyVegaString setter further down, and only when that text changes.
                DVega = pos.DVega;
                DTheta = pos.DTheta;
                DRho = pos.DRho;
                DCharm = pos.DCharm;
                DVanna = pos.DVanna;
                PctVanna = pos.PctDVanna;
                DVomma = pos.DVomma;
                DSpeed = pos.DSpeed;
                DZomma = pos.DZomma;
                // LongTheta and ShortTheta are auto-properties that get the same values as
                // DLongTheta and DShortTheta below. Only the D pair notifies, and only the D pair
                // feeds LongGTRatio and ShortGTRatio.
                LongTheta = pos.DLongTheta;
                ShortTheta = pos.DShortTheta;
                _QtyTimeValueString = pos.TimeValueString;
                // PositionDeltaString and PositionGammaString have private setters.
                // QtyPositionDelta and QtyPositionGamma parse them on every read, so a text that
                // does not parse sorts as 0.
                PositionDeltaString = pos.PosDeltaString;
                PositionGammaString = pos.PosGammaString;
                // QtyDeltaString and the other raw Qty... texts are auto-properties, so these
                // writes raise nothing. GreeksUpdate later reads them again to rebuild the Show...
                // texts when the mode changes.
                QtyDeltaString = pos.DDeltaString;
                // Delta is scaled by 0.01 and printed with decimal's own ToString, which keeps the
                // product's scale. DDelta 1234.5 gives "12.345" and DDelta 100 gives "1.00". This
                // line must stay above the premium block, which parses QtyDeltaString2 rather than
                // a field of pos.
                QtyDeltaString2 = (pos.DDelta * 0.01M).ToString();
                SkewDeltaString = pos.DSkewDeltaString;
                QtyGammaString = pos.PctDGammaString;
                QtyGammaString2 = pos.DGammaString;
                QtyVegaString = pos.DVegaString;
                QtyThetaString = pos.DThetaString;
                QtyRhoString = pos.DRhoString;
                DCharmString = pos.DCharmString;
                DVannaString = pos.DVannaString;
                PctDVannaString = pos.PctDVannaString;
                DVommaString = pos.DVommaString;
                DSpeedString = pos.DSpeedString;
                DZommaString = pos.DZommaString;
                // The Today... decimals notify on change. Their text forms a few lines below are
                // copied separately and are not derived from these values.
                TodayDDelta = pos.TdDDelta;
                TodayDTheta = pos.TdDTheta;
                TodayDVega = pos.TdDVega;
                TodayPctDGamma = pos.PctTdDGamma;
                TodayDDeltaString = pos.TdDDeltaString;
                TodayDThetaString = pos.TdDThetaString;
                TodayDVegaString = pos.TdDVegaString;
                TodayPctDGammaString = pos.PctTdDGammaString;
                // Each of these four setters notifies one of the GT ratios, so LongGTRatio and
                // ShortGTRatio both refresh within this block whenever their inputs change.
                DLongGamma = pos.DLongGamma;
                DShortGamma = pos.DShortGamma;
                DLongTheta = pos.DLongTheta;
                DShortTheta = pos.DShortTheta;
                // The unscaled position delta text is shown in both Greeks modes, because neither
                // branch below writes ShowPositionDeltaString.
                ShowPositionDeltaString = pos.PosDeltaString;
                // parsed is reused for every field. A text that does not parse sets it to 0, so
                // that column shows "0" instead of keeping its old value.
                decimal parsed = 0;
                // Original-value (Ori) mode shows the position's texts as they are. Any other mode, including
                // a null ViewModel, shows them divided by the account premium.
                if (ViewModel != null && ViewModel.m_GreeksType == PositionTrackerViewModel.GreeksType.Ori)
                {
                    ShowPositionGammaString = pos.PosGammaString;
                    ShowQtyDeltaString = pos.DDeltaString;
                    // This is the same expression that filled QtyDeltaString2 above, so in Ori
                    // mode the raw and the shown hundredth-delta texts are identical.
                    ShowQtyDeltaString2 = (pos.DDelta * 0.01M).ToString();
                    ShowSkewDeltaString = pos.DSkewDeltaString;
                    ShowQtyGammaString = pos.PctDGammaString;
                    ShowQtyGammaString2 = pos.DGammaString;
                    ShowQtyVegaString = pos.DVegaString;
                    ShowQtyThetaString = pos.DThetaString;
                    ShowQtyRhoString = pos.DRhoString;
                    ShowDCharmString = pos.DCharmString;
                    ShowDVannaString = pos.DVannaString;
                    ShowPctDVannaString = pos.PctDVannaString;
                    ShowDVommaString = pos.DVommaString;
                    ShowDSpeedString = pos.DSpeedString;
                    ShowDZommaString = pos.DZommaString;
                }
                else
                {
                    // The dictionary is already concurrent. The lock makes these blocks exclusive
                    // across rows and against any other code that locks the same dictionary
                    // instance.
                    lock (dicAccountMarketPremium)
                    {
                        // The key joins the position's broker and account with "-", so broker "B1"
                        // and account "A1" look up "B1-A1". A premium stored under any other form
                        // of key is not found, and the Show... texts then stay as they were.
                        string accountKey = pos.BrokerID + "-" + pos.AccountID;
                        decimal premium;
                        // Scaling runs only with a usable premium. The long.MinValue marker is
                        // skipped, and so is 0, to avoid DivideByZeroException. Without a usable
                        // premium the Show... texts keep whatever they held before, possibly from
                        // the other mode. ShowPositionDeltaString is never divided.
                        if (dicAccountMarketPremium.TryGetValue(accountKey, out premium) && premium != long.MinValue && premium != 0)
                        {
                            decimal.TryParse(pos.PosGammaString, out parsed);
                            // The quotient is printed unrounded with all its significant digits.
                            // 2500 / 50000 gives "0.05", and 1 / 3 gives
                            // "0.3333333333333333333333333333". Parsing follows the current
                            // culture, which accepts thousands separators.
                            ShowPositionGammaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DDeltaString, out parsed);
                            ShowQtyDeltaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(QtyDeltaString2, out parsed);
                            // Worked example: DDelta 1234.5 gives QtyDeltaString2 "12.345". With a
                            // premium of 1000, the shown text becomes "0.012345".
                            ShowQtyDeltaString2 = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DSkewDeltaString, out parsed);
                            ShowSkewDeltaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.PctDGammaString, out parsed);
                            ShowQtyGammaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DGammaString, out parsed);
                            ShowQtyGammaString2 = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DVegaString, out parsed);
                            ShowQtyVegaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DThetaString, out parsed);
                            ShowQtyThetaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DRhoString, out parsed);
                            ShowQtyRhoString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DCharmString, out parsed);
                            ShowDCharmString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DVannaString, out parsed);
                            ShowDVannaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.PctDVannaString, out parsed);
                            ShowPctDVannaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DVommaString, out parsed);
                            ShowDVommaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DSpeedString, out parsed);
                            ShowDSpeedString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DZommaString, out parsed);
                            ShowDZommaString = string.Format("{0}", parsed / premium);
                        }
                    }
                }
                FloatProfitByDateString = pos.FloatProfitByDateString;
                FloatProfitByTradeString = pos.FloatProfitByTradeString;
                // CloseProfitByDate stores the text in _CloseProfitByDateString, while the next
                // line writes the decimal field _CloseProfitByDate. The two share a name but not
                // storage.
                CloseProfitByDate = pos.CloseProfitByDateString;
                _CloseProfitByDate = pos.CloseProfitByDate;
                // FloatProfitByDate, FloatProfitByTrade and the two DCloseProfit decimals are
                // auto-properties copied as given. They raise no notices and keep any
                // decimal.MinValue marker the position carries.
                FloatProfitByDate = pos.FloatProfitByDate;
                FloatProfitByTrade = pos.FloatProfitByTrade;
                DCloseProfitByDate = pos.CloseProfitByDate;
                DCloseProfitByTrade = pos.CloseProfitByTrade;
                // decimal.MinValue marks a missing figure in Position. The decimal copies turn it
                // into 0, while the text versions are copied as they are.
                TodayProfit = pos.TodayProfit == decimal.MinValue ? 0 : pos.TodayProfit;
                TodayProfitString = pos.TodayProfitString;
                TdBSPnLString = pos.TdBSPnLString;
                TdBSTheoPnL = pos.TdBSTheoPnL == decimal.MinValue ? 0 : pos.TdBSTheoPnL;
                YdOrgTheoPnL = pos.YdTheoPnL == decimal.MinValue ? 0 : pos.YdTheoPnL;
                TheoyPNL = pos.TheoPnL == decimal.MinValue ? 0 : pos.TheoPnL;
                TheoyPNLString = pos.TheoPnLString;
                TdBSPnL = pos.TdBSPnL;
                UsedMarginString = pos.UsedMarginString;
                // UsedMargin's setter notifies on change. UsedMarginString above is an
                // auto-property and raises nothing in this overload.
                UsedMargin = pos.UsedMargin;
                // Trading days are fetched again on every update for non-stock symbols, so TDate
                // follows the quote service.
                if (!Symbol.StartsWith("TC.S"))
                {
                    TDate = PositionTrackerModule.QuoteService.GetTradeingDays(Symbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies values from another row with the same key. Only the fields listed here are
        /// copied. ShortAvgPrice, FrozenMargin, both settlement prices, commission, PctVanna,
        /// PositionGammaString, the Today... decimals and ShowPositionGammaString keep this row's
        /// values.
        /// </summary>
        public void Update(PositionData pos, ConcurrentDictionary<string, decimal> dicAccountMarketPremium)
        {
            // As in the Position overload, an exception is logged and ends the copy partway, so
            // fields assigned before it keep their new values.
            try
            {
                // A null pos throws on this first access. The exception is caught and logged, and
                // this row is left exactly as it was.
                if (_PositionKey != pos.PositionKey)
                {
                    return;
                }
                // Reading the source's private _AvgPrice is allowed between instances of the same
                // class. It holds the same value as pos.AvgPrice, so the result is the same as
                // copying the property.
                AvgPrice = pos._AvgPrice;
                LongAvgPrice = pos.LongAvgPrice;
                Quantity = pos.Quantity;
                SumLongQty = pos.SumLongQty;
                SumShortQty = pos.SumShortQty;
                TodayLongQty = pos.TodayLongQty;
                TodayShortQty = pos.TodayShortQty;
                TodayQty = pos.TodayQty;
                YdLongQty = pos.YdLongQty;
                YdShortQty = pos.YdShortQty;
                YdOrgQty = pos.YdOrgQty;
                // pos is typed PositionData, so this reads PositionData.EstCommission even when
                // the source is a PositionSummary. That type's hiding EstCommission is a separate
                // value and is not copied.
                EstCommission = pos.EstCommission;
                YdOrgPnL = pos.YdOrgPnL;
                YdOrgPnLString = pos.YdOrgPnLString;
                TdOpenQty = pos.TdOpenQty;
                TodayNetQty = pos.TodayNetQty;
                // Each of these quantity setters, and the two average-price setters a few lines
                // below, can rerun CalcTdProfit. TdProfit is therefore recomputed with partly
                // copied inputs until TdSellAvgPrice, the last of them, is set.
                TodayBuyQty = pos.TodayBuyQty;
                TodaySellQty = pos.TodaySellQty;
                TodayTotalQty = pos.TodayBuyQty + pos.TodaySellQty;
                TdBuyAvgPrice = pos.TdBuyAvgPrice;
                TdSellAvgPrice = pos.TdSellAvgPrice;
                TdBuyAvgPriceString = pos.TdBuyAvgPriceString;
                TdSellAvgPriceString = pos.TdSellAvgPriceString;
                WorkingLong = pos.WorkingLong;
                WorkingShort = pos.WorkingShort;
                Covered = pos.Covered;
                LongAvgPriceString = pos.LongAvgPriceString;
                ShortAvgPriceString = pos.ShortAvgPriceString;
                OpenPriceString = pos.OpenPriceString;
                MarketPriceString = pos.MarketPriceString;
                DTimeValue = pos.DTimeValue;
                LongTimeValue = pos.LongTimeValue;
                ShortTimeValue = pos.ShortTimeValue;
                // When the value changes, DDelta's setter rewrites QtyDeltaString2 through
                // DecimalToDisplay. The later copy of the source's QtyDeltaString2 then overwrites
                // that text, so the source decides what is stored.
                DDelta = pos.DDelta;
                DSkewDelta = pos.DSkewDelta;
                PctDGamma = pos.PctDGamma;
                DGamma = pos.DGamma;
                DVega = pos.DVega;
                DTheta = pos.DTheta;
                DRho = pos.DRho;
                DCharm = pos.DCharm;
                DVanna = pos.DVanna;
                DVomma = pos.DVomma;
                DSpeed = pos.DSpeed;
                DZomma = pos.DZomma;
                // The source's LongTheta and ShortTheta hold what its own Position update copied
                // into them, the same figures as its DLongTheta and DShortTheta.
                LongTheta = pos.LongTheta;
                ShortTheta = pos.ShortTheta;
                _QtyTimeValueString = pos._QtyTimeValueString;
                PositionDeltaString = pos.PositionDeltaString;
                QtyDeltaString = pos.QtyDeltaString;
                QtyDeltaString2 = pos.QtyDeltaString2;
                SkewDeltaString = pos.SkewDeltaString;
                QtyGammaString = pos.QtyGammaString;
                QtyGammaString2 = pos.QtyGammaString2;
                QtyVegaString = pos.QtyVegaString;
                QtyThetaString = pos.QtyThetaString;
                QtyRhoString = pos.QtyRhoString;
                DCharmString = pos.DCharmString;
                DVannaString = pos.DVannaString;
                PctDVannaString = pos.PctDVannaString;
                DVommaString = pos.DVommaString;
                DSpeedString = pos.DSpeedString;
                DZommaString = pos.DZommaString;
                TodayDDeltaString = pos.TodayDDeltaString;
                TodayDThetaString = pos.TodayDThetaString;
                TodayDVegaString = pos.TodayDVegaString;
                TodayPctDGammaString = pos.TodayPctDGammaString;
                DLongGamma = pos.DLongGamma;
                DShortGamma = pos.DShortGamma;
                DLongTheta = pos.DLongTheta;
                DShortTheta = pos.DShortTheta;
                // ShowPositionDeltaString is copied unscaled in both modes.
                ShowPositionDeltaString = pos.PositionDeltaString;
                decimal parsed = 0;
                if (ViewModel != null && ViewModel.m_GreeksType == PositionTrackerViewModel.GreeksType.Ori)
                {
                    ShowQtyDeltaString = pos.QtyDeltaString;
                    ShowQtyDeltaString2 = pos.QtyDeltaString2;
                    ShowSkewDeltaString = pos.SkewDeltaString;
                    ShowQtyGammaString = pos.QtyGammaString;
                    ShowQtyGammaString2 = pos.QtyGammaString2;
                    ShowQtyVegaString = pos.QtyVegaString;
                    ShowQtyThetaString = pos.QtyThetaString;
                    ShowQtyRhoString = pos.QtyRhoString;
                    ShowDCharmString = pos.DCharmString;
                    ShowDVannaString = pos.DVannaString;
                    ShowPctDVannaString = pos.PctDVannaString;
                    ShowDVommaString = pos.DVommaString;
                    ShowDSpeedString = pos.DSpeedString;
                    ShowDZommaString = pos.DZommaString;
                }
                else
                {
                    lock (dicAccountMarketPremium)
                    {
                        string accountKey = pos.BrokerID + "-" + pos.AccountID;
                        decimal premium;
                        if (dicAccountMarketPremium.TryGetValue(accountKey, out premium) && premium != long.MinValue && premium != 0)
                        {
                            // Worked example: a QtyDeltaString of "250" with a premium of 50 gives
                            // ShowQtyDeltaString "5", and "12.5" gives "0.25".
                            decimal.TryParse(pos.QtyDeltaString, out parsed);
                            ShowQtyDeltaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.QtyDeltaString2, out parsed);
                            ShowQtyDeltaString2 = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.SkewDeltaString, out parsed);
                            ShowSkewDeltaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.QtyGammaString, out parsed);
                            ShowQtyGammaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.QtyGammaString2, out parsed);
                            ShowQtyGammaString2 = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.QtyVegaString, out parsed);
                            ShowQtyVegaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.QtyThetaString, out parsed);
                            ShowQtyThetaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.QtyRhoString, out parsed);
                            ShowQtyRhoString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DCharmString, out parsed);
                            ShowDCharmString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DVannaString, out parsed);
                            ShowDVannaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.PctDVannaString, out parsed);
                            ShowPctDVannaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DVommaString, out parsed);
                            ShowDVommaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DSpeedString, out parsed);
                            ShowDSpeedString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(pos.DZommaString, out parsed);
                            ShowDZommaString = string.Format("{0}", parsed / premium);
                        }
                    }
                }
                // FloatProfitByTradeString's setter recolours FTheoryBPLColor from the source's
                // text. FloatProfitByDateString only stores its text.
                FloatProfitByDateString = pos.FloatProfitByDateString;
                FloatProfitByTradeString = pos.FloatProfitByTradeString;
                // The source's getter returns "-" for a blank or missing text, so a blank arrives
                // here as "-".
                CloseProfitByDate = pos.CloseProfitByDate;
                _CloseProfitByDate = pos._CloseProfitByDate;
                FloatProfitByDate = pos.FloatProfitByDate;
                FloatProfitByTrade = pos.FloatProfitByTrade;
                DCloseProfitByDate = pos.DCloseProfitByDate;
                DCloseProfitByTrade = pos.DCloseProfitByTrade;
                // There is no decimal.MinValue check here. The Position overload already replaced
                // that marker with 0 when it filled the source row.
                TodayProfit = pos.TodayProfit;
                TodayProfitString = pos.TodayProfitString;
                TdBSPnLString = pos.TdBSPnLString;
                TdBSTheoPnL = pos.TdBSTheoPnL;
                YdOrgTheoPnL = pos.YdOrgTheoPnL;
                TheoyPNL = pos.TheoyPNL;
                TheoyPNLString = pos.TheoyPNLString;
                TdBSPnL = pos.TdBSPnL;
                UsedMarginString = pos.UsedMarginString;
                UsedMargin = pos.UsedMargin;
                // The prefix test reads the source's Symbol, while the fetch is made for this
                // row's Symbol.
                if (!pos.Symbol.StartsWith("TC.S"))
                {
                    TDate = PositionTrackerModule.QuoteService.GetTradeingDays(Symbol);
                }
                // These names are raised explicitly because many fields above are auto-properties
                // that notify nothing. Names whose setter also notified are raised twice, which is
                // harmless. All of them are still dropped while IsLoaded is false.
                Notify("Quantity");
                Notify("SumLongQty");
                Notify("SumShortQty");
                Notify("LongAvgPriceString");
                Notify("ShortAvgPriceString");
                Notify("OpenPriceString");
                Notify("MarketPriceString");
                Notify("PositionDeltaString");
                Notify("QtyDeltaString");
                Notify("QtyDeltaString2");
                Notify("QtyGammaString");
                Notify("QtyGammaString2");
                Notify("QtyVegaString");
                Notify("QtyThetaString");
                Notify("QtyRhoString");
                Notify("DCharmString");
                Notify("DVannaString");
                Notify("PctDVannaString");
                Notify("DVommaString");
                Notify("DSpeedString");
                Notify("DZommaString");
                Notify("QtyTimeValueString");
                Notify("FloatProfitByDateString");
                Notify("FloatProfitByTradeString");
                Notify("TheoyPNLString");
                Notify("TodayProfitString");
                // OrderNumbers, DealNumbers and DeleteNumbers are properties of PositionSummary,
                // not of this class. These three notices match a bound property only when the row
                // is a PositionSummary.
                Notify("OrderNumbers");
                Notify("DealNumbers");
                Notify("DeleteNumbers");
                Notify("YdOrgQty");
                Notify("EstCommission");
                Notify("YdOrgPnL");
                Notify("YdOrgPnLString");
                Notify("UsedMarginString");
                Notify("UsedMargin");
                // The TDate setter already notifies on a change. This line repeats the notice so
                // that an unchanged count is also pushed to the grid.
                Notify("TDate");
                Notify("ShowPositionDeltaString");
                Notify("ShowQtyDeltaString");
                Notify("ShowQtyDeltaString2");
                Notify("ShowQtyGammaString");
                Notify("ShowQtyGammaString2");
                Notify("ShowQtyVegaString");
                Notify("ShowQtyThetaString");
                Notify("ShowQtyRhoString");
                Notify("ShowDCharmString");
                Notify("ShowDVannaString");
                Notify("ShowPctDVannaString");
                Notify("ShowDVommaString");
                Notify("ShowDSpeedString");
                Notify("ShowDZommaString");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Recomputes the Show... texts from the stored raw texts and notifies them all, so a
        /// change of m_GreeksType shows without waiting for new data. ShowSkewDeltaString and
        /// ShowPositionGammaString are not touched here and keep what the last Update set.
        /// </summary>
        public void GreeksUpdate(ConcurrentDictionary<string, decimal> dicAccountMarketPremium)
        {
            try
            {
                // This copies the stored raw text, so the position delta is shown unscaled in both
                // modes here too.
                ShowPositionDeltaString = PositionDeltaString;
                decimal parsed = 0;
                if (ViewModel != null && ViewModel.m_GreeksType == PositionTrackerViewModel.GreeksType.Ori)
                {
                    ShowQtyDeltaString = QtyDeltaString;
                    ShowQtyDeltaString2 = QtyDeltaString2;
                    ShowQtyGammaString = QtyGammaString;
                    ShowQtyGammaString2 = QtyGammaString2;
                    ShowQtyVegaString = QtyVegaString;
                    ShowQtyThetaString = QtyThetaString;
                    ShowQtyRhoString = QtyRhoString;
                    ShowDCharmString = DCharmString;
                    ShowDVannaString = DVannaString;
                    ShowPctDVannaString = PctDVannaString;
                    ShowDVommaString = DVommaString;
                    ShowDSpeedString = DSpeedString;
                    ShowDZommaString = DZommaString;
                }
                else
                {
                    lock (dicAccountMarketPremium)
                    {
                        // Uses this row's own broker and account, the same key the Update
                        // overloads use.
                        string accountKey = BrokerID + "-" + AccountID;
                        decimal premium;
                        // Without a usable premium the Show... texts keep their previous values,
                        // but the notices below still fire for every one of them.
                        if (dicAccountMarketPremium.TryGetValue(accountKey, out premium) && premium != long.MinValue && premium != 0)
                        {
                            // On a row that has not been updated, the raw texts are null and
                            // TryParse fails. With a usable premium, each Show... text then
                            // becomes "0" rather than staying empty.
                            decimal.TryParse(QtyDeltaString, out parsed);
                            ShowQtyDeltaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(QtyDeltaString2, out parsed);
                            ShowQtyDeltaString2 = string.Format("{0}", parsed / premium);
                            // Worked example: a QtyGammaString of "1,200" parses as 1200 under a
                            // culture that groups with commas, and a premium of 400 gives "3".
                            decimal.TryParse(QtyGammaString, out parsed);
                            ShowQtyGammaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(QtyGammaString2, out parsed);
                            ShowQtyGammaString2 = string.Format("{0}", parsed / premium);
                            decimal.TryParse(QtyVegaString, out parsed);
                            ShowQtyVegaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(QtyThetaString, out parsed);
                            ShowQtyThetaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(QtyRhoString, out parsed);
                            ShowQtyRhoString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(DCharmString, out parsed);
                            ShowDCharmString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(DVannaString, out parsed);
                            ShowDVannaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(PctDVannaString, out parsed);
                            ShowPctDVannaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(DVommaString, out parsed);
                            ShowDVommaString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(DSpeedString, out parsed);
                            ShowDSpeedString = string.Format("{0}", parsed / premium);
                            decimal.TryParse(DZommaString, out parsed);
                            ShowDZommaString = string.Format("{0}", parsed / premium);
                        }
                    }
                }
                // The setters above notify only on a change. These lines repeat the notice so
                // cells refresh even when a text is unchanged.
                Notify("ShowPositionDeltaString");
                Notify("ShowQtyDeltaString");
                Notify("ShowQtyDeltaString2");
                Notify("ShowQtyGammaString");
                Notify("ShowQtyGammaString2");
                Notify("ShowQtyVegaString");
                Notify("ShowQtyThetaString");
                Notify("ShowQtyRhoString");
                Notify("ShowDCharmString");
                Notify("ShowDVannaString");
                Notify("ShowPctDVannaString");
                Notify("ShowDVommaString");
                Notify("ShowDSpeedString");
                Notify("ShowDZommaString");
            }
            catch (Exception ex)
            {
                // Only the error is logged. Show... texts assigned before the failure keep their
                // new values, and the notices after the failing point are not raised.
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private PositionTracker.ViewModels.PositionTrackerViewModel _ViewModel;
        /// <summary>
        /// Null is allowed. The Greeks mode then counts as non-monetary, and IsShow and IsExpanded
        /// skip their view-model work.
        /// </summary>
        public PositionTracker.ViewModels.PositionTrackerViewModel ViewModel
        {
            get { return _ViewModel; }
            set
            {
                _ViewModel = value;
                // There is no equality check, so assigning the same view model again still raises
                // "ViewModel".
                Notify("ViewModel");
            }
        }
        /// <summary>
        /// 分組報價編號(分組用)
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Group header rows and normal rows are told apart only by IsGroup. The empty setter lets
        /// two-way bindings write without error.
        /// </summary>
        public Visibility VisibilityGroupRow
        {
            get
            {
                if (IsGroup)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set { }
        }

        /// <summary>
        /// This is always the opposite of VisibilityGroupRow. For either IsGroup value, one of the
        /// two is Visible and the other Collapsed.
        /// </summary>
        public Visibility VisibilityNormalRow
        {
            get
            {
                if (IsGroup)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set { }
        }

        private bool _isGroup;
        /// <summary>
        /// Notifies the two Visibility properties but not IsGroup itself.
        /// </summary>
        public bool IsGroup
        {
            get { return _isGroup; }
            set
            {
                if (_isGroup == value)
                    return;
                _isGroup = value;
                Notify("VisibilityGroupRow");
                Notify("VisibilityNormalRow");
            }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // Returning before the dispatcher call means that setting the current value again
                // neither expands anything nor raises a notice.
                if (_IsExpanded == value)
                    return;
                _IsExpanded = value;
                if (ViewModel != null)
                {
                    // Invoke is synchronous. From a worker thread the caller blocks until DoExpand
                    // has run on the UI thread; from the UI thread it runs inline. The new value
                    // is stored first so DoExpand sees it, and IsExpanded is notified only after
                    // DoExpand returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Logger.Debug(this, "DoExpand from IsExpanded");
                        ViewModel.DoExpand(this);
                    });
                }
                Notify("IsExpanded");
            }
        }
        private bool _isBlock;
        /// <summary>
        /// Raises no notice on change.
        /// </summary>
        public bool IsBlock
        {
            get { return _isBlock; }
            set
            {
                if (_isBlock == value)
                    return;
                _isBlock = value;
            }
        }
        /// <summary>
        /// Public field. A direct write matches the setter, since neither raises a notice.
        /// </summary>
        public bool _isLoaded = true;
        /// <summary>
        /// This flag gates every notice raised through Notify, and its own setter raises nothing.
        /// Turning it back on does not replay what was missed. SetAvgDigit, GreeksUpdate or the
        /// PositionData overload of Update push fresh notices.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }
            set
            {
                if (_isLoaded == value)
                    return;
                _isLoaded = value;
            }
        }
        /// <summary>
        /// 分組子層數
        /// </summary>
        public int ChidlRows { get; set; }

        /// <summary>
        /// The full security code from the position. Product holds the same text with any
        /// price-adjust suffix removed.
        /// </summary>
        public string Security { get; set; }

        /// <summary>
        /// Holds the type the position reported, or the type inferred from the symbol prefix when
        /// the position reported None.
        /// </summary>
        public SymbolType SymbolType { get; set; }
        /// <summary>
        /// In this class it is assigned only by the constructor's switch. It keeps its enum default
        /// for types other than Stock, Futures and Options, and for options whose CallPut is
        /// neither "C" nor "P".
        /// </summary>
        public PosSymbolType PosSymbolType { get; set; }
        /// <summary>
        /// An auto-property. The private _EndDate field declared further down is separate storage
        /// and does not back it.
        /// </summary>
        public string EndDate { get; set; }
        
        /// <summary>
        /// Raw risk texts as the position gave them; the Show... properties hold what the grid
        /// displays. These are auto-properties, so assigning them raises nothing.
        /// </summary>
        public string QtyDeltaString { get; set; }
        public string SkewDeltaString { get; set; }
        public string QtyGammaString { get; set; }
        public string QtyDeltaString2 { get; set; }
        public string QtyGammaString2 { get; set; }
        public string QtyVegaString { get; set; }
        public string QtyThetaString { get; set; }
        public string QtyRhoString { get; set; }
        // 2nd order Greeks
        public string DCharmString { get; set; }
        public string DVannaString { get; set; }
        public string PctDVannaString { get; set; }
        public string DVommaString { get; set; }
        public string DSpeedString { get; set; }
        public string DZommaString { get; set; }
        // Show Monetary Greeks
        private string _ShowQtyDeltaString;
        public string ShowQtyDeltaString
        {
            get
            {
                return _ShowQtyDeltaString;
            }
            set
            {
                if (_ShowQtyDeltaString == value)
                {
                    return;
                }
                _ShowQtyDeltaString = value;
                Notify("ShowQtyDeltaString");
            }
        }
        private string _ShowSkewDeltaString;
        public string ShowSkewDeltaString
        {
            get
            {
                return _ShowSkewDeltaString;
            }
            set
            {
                if (_ShowSkewDeltaString == value)
                {
                    return;
                }
                _ShowSkewDeltaString = value;
                Notify("ShowSkewDeltaString");
            }
        }
        private string _ShowQtyGammaString;
        public string ShowQtyGammaString
        {
            get
            {
                return _ShowQtyGammaString;
            }
            set
            {
                if (_ShowQtyGammaString == value)
                {
                    return;
                }
                _ShowQtyGammaString = value;
                Notify("ShowQtyGammaString");
            }
        }
        private string _ShowQtyDeltaString2;
        public string ShowQtyDeltaString2
        {
            get
            {
                return _ShowQtyDeltaString2;
            }
            set
            {
                if (_ShowQtyDeltaString2 == value)
                {
                    return;
                }
                _ShowQtyDeltaString2 = value;
                Notify("ShowQtyDeltaString2");
            }
        }
        private string _ShowQtyGammaString2;
        public string ShowQtyGammaString2
        {
            get
            {
                return _ShowQtyGammaString2;
            }
            set
            {
                if (_ShowQtyGammaString2 == value)
                {
                    return;
                }
                _ShowQtyGammaString2 = value;
                Notify("ShowQtyGammaString2");
            }
        }
        private string _ShowQtyVegaString;
        public string ShowQtyVegaString
        {
            get
            {
                return _ShowQtyVegaString;
            }
            set
            {
                if (_ShowQtyVegaString == value)
                {
                    return;
                }
                _ShowQtyVegaString = value;
                Notify("ShowQtyVegaString");
            }
        }
        private string _ShowQtyThetaString;
        public string ShowQtyThetaString
        {
            get
            {
                return _ShowQtyThetaString;
            }
            set
            {
                if (_ShowQtyThetaString == value)
                {
                    return;
                }
                _ShowQtyThetaString = value;
                Notify("ShowQtyThetaString");
            }
        }
        private string _ShowQtyRhoString;
        public string ShowQtyRhoString
        {
            get
            {
                return _ShowQtyRhoString;
            }
            set
            {
                if (_ShowQtyRhoString == value)
                {
                    return;
                }
                _ShowQtyRhoString = value;
                Notify("ShowQtyRhoString");
            }
        }
        private string _ShowDCharmString;
        public string ShowDCharmString
        {
            get
            {
                return _ShowDCharmString;
            }
            set
            {
                if(_ShowDCharmString == value)
                {
                    return;
                }
                _ShowDCharmString = value;
                Notify("ShowDCharmString");
            }
        }
        private string _ShowDVannaString;
        public string ShowDVannaString
        {
            get
            {
                return _ShowDVannaString;
            }
            set
            {
                if (_ShowDVannaString == value)
                {
                    return;
                }
                _ShowDVannaString = value;
                Notify("ShowDVannaString");
            }
        }
        private string _ShowPctDVannaString;
        public string ShowPctDVannaString
        {
            get
            {
                return _ShowPctDVannaString;
            }
            set
            {
                if (_ShowPctDVannaString == value)
                {
                    return;
                }
                _ShowPctDVannaString = value;
                Notify("ShowPctDVannaString");
            }
        }
        private string _ShowDVommaString;
        public string ShowDVommaString
        {
            get
            {
                return _ShowDVommaString;
            }
            set
            {
                if (_ShowDVommaString == value)
                {
                    return;
                }
                _ShowDVommaString = value;
                Notify("ShowDVommaString");
            }
        }
        private string _ShowDSpeedString;
        public string ShowDSpeedString
        {
            get
            {
                return _ShowDSpeedString;
            }
            set
            {
                if (_ShowDSpeedString == value)
                {
                    return;
                }
                _ShowDSpeedString = value;
                Notify("ShowDSpeedString");
            }
        }
        private string _ShowPositionDeltaString;
        public string ShowPositionDeltaString
        {
            get
            {
                return _ShowPositionDeltaString;
            }
            set
            {
                if (_ShowPositionDeltaString == value)
                {
                    return;
                }
                _ShowPositionDeltaString = value;
                Notify("ShowPositionDeltaString");
            }
        }
        private string _ShowPositionGammaString;
        public string ShowPositionGammaString
        {
            get
            {
                return _ShowPositionGammaString;
            }
            set
            {
                if (_ShowPositionGammaString == value)
                {
                    return;
                }
                _ShowPositionGammaString = value;
                Notify("ShowPositionGammaString");
            }
        }
        private string _ShowDZommaString;
        public string ShowDZommaString
        {
            get {
                return _ShowDZommaString;
            }
            set
            {
                if(_ShowDZommaString == value)
                {
                    return;
                }
                _ShowDZommaString = value;
                Notify("ShowDZommaString");
            }
        }
        /// <summary>
        /// TheoyPNLString holds the position's text as given, while TheoyPNL gets 0 in place of
        /// decimal.MinValue. A missing figure therefore reads 0 in the decimal and whatever text
        /// the position supplied here.
        /// </summary>
        private string _TheoyPNLString;
        public string TheoyPNLString
        {
            get
            {
                return _TheoyPNLString;
            }
            set
            {
                if (_TheoyPNLString == value)
                    return;
                _TheoyPNLString = value;
                Notify("TheoyPNLString");
            }
        }
        // 2nd order Greeks
        public decimal DCharm { get; set; }
        /// <summary>
        /// These second-order decimals are auto-properties, so assigning them raises nothing.
        /// PositionSummary.SumPositions adds DCharm, DVanna, DVomma, DSpeed and DZomma over the
        /// detail rows held by a sub-title row.
        /// </summary>
        public decimal DVanna { get; set; }
        public decimal DVomma { get; set; }
        public decimal DSpeed { get; set; }
        public decimal DZomma { get; set; }

        public System.Windows.Media.SolidColorBrush DefaultPLColor { get; set; }
        /// <summary>
        /// These figures are auto-properties, so their values change without notices. The matching
        /// ...String texts carry what is displayed.
        /// </summary>
        public decimal FloatProfitByDate { get; set; }
        public decimal FloatProfitByTrade { get; set; }
        public decimal DCloseProfitByDate { get; set; }
        public decimal DCloseProfitByTrade { get; set; }
        public int TodayNetQty { get; set; }
        public int WorkingLong { get; set; }
        public int WorkingShort { get; set; }

        /// <summary>
        /// An auto-property. The private _OpenPrice field declared further down is separate storage
        /// and does not back it.
        /// </summary>
        public decimal OpenPrice { get; set; }
        public decimal LongTheta { get; set; }
        public decimal ShortTheta { get; set; }

        /// <summary>
        /// TdBSPnL is copied as the position gives it. TdBSTheoPnL and YdOrgTheoPnL have
        /// decimal.MinValue replaced by 0 in the Position overload of Update.
        /// </summary>
        public decimal TdBSPnL { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public decimal YdOrgTheoPnL { get; set; }
        private string _FloatProfitByDateString;
        /// <summary>
        /// Raises no notice on change.
        /// </summary>
        public string FloatProfitByDateString
        {
            get
            {
                return _FloatProfitByDateString;
            }
            set
            {
                if (_FloatProfitByDateString == value)
                {
                    return;
                }
                _FloatProfitByDateString = value;
            }
        }
        private string _FloatProfitByTradeString;
        /// <summary>
        /// The setter recolours FTheoryBPLColor by sign but does not notify its own name. Text that
        /// does not parse counts as 0 and is painted neutral.
        /// </summary>
        public string FloatProfitByTradeString
        {
            get
            {
                return _FloatProfitByTradeString;
            }
            set
            {
                if (_FloatProfitByTradeString == value)
                {
                    return;
                }
                _FloatProfitByTradeString = value;
                decimal decFloPoint = 0;
                decimal.TryParse(_FloatProfitByTradeString, out decFloPoint);

                // A text of "-1,200.50" parses as negative under a culture that groups with
                // commas, so it paints FG_Down. A "-" does not parse, so it paints FG_Par.
                if (decFloPoint > 0)
                {
                    FTheoryBPLColor = PositionTrackerView.FG_Up;
                }
                else if (decFloPoint == 0)
                {
                    FTheoryBPLColor = PositionTrackerView.FG_Par;
                }
                else
                {
                    FTheoryBPLColor = PositionTrackerView.FG_Down;
                }
            }
        }

        /// <summary>
        /// Set from pos.AccountID in the constructor. Account holds the same value through its own
        /// backing field, and GreeksUpdate builds the premium key from BrokerID and this property.
        /// </summary>
        public string AccountID { get; set; }
        /// <summary>
        /// An auto-property. Sort_QtyString exposes it as a decimal for sorting, and the
        /// PositionData overload of Update notifies it by name, since assigning it raises nothing.
        /// </summary>
        public int Quantity { get; set; }
        private decimal _TheoyPNL;
        public decimal TheoyPNL
        {
            get
            {
                return _TheoyPNL;
            }
            set
            {
                if (_TheoyPNL == value)
                    return;
                _TheoyPNL = value;
                Notify("TheoyPNL");
            }
        }
        #region 交易單輸入框用資料物件
        private object _dataObj;
        /// <summary>
        /// The constructor that takes a Position starts it as the row itself. The parameterless
        /// constructor leaves it null.
        /// </summary>
        public object dataObj
        {
            get
            {
                return _dataObj;
            }
            set
            {
                // For object operands, == compares references. Assigning the same instance raises
                // nothing even if that object's contents have changed.
                if (_dataObj == value)
                {
                    return;
                }
                _dataObj = value;
                Notify("dataObj");
            }
        }
        #endregion
        #region 成交損益

        private decimal _TdProfit;
        /// <summary>
        /// The backing field holds the raw product of price, quantity and point value, and the
        /// getter divides it by 10,000,000,000. A value read back is therefore not the value
        /// written: setting 25,000,000,000 reads back as 2.5. The equality check in the setter
        /// compares raw values.
        /// </summary>
        public decimal TdProfit
        {
            // For the balanced example in CalcTdProfit, a raw value of 750 reads back as
            // 0.000000075.
            get { return _TdProfit / 10000000000M; }
            set
            {
                if (_TdProfit == value) return;
                _TdProfit = value;
                Notify("TdProfit");
                // The colour uses the scaled value. Dividing by a positive constant keeps the
                // sign, so the colour still matches the raw figure.
                decimal value2 = TdProfit;
                if (value2 > 0)
                {
                    FTdProfitColor = PositionTrackerView.FG_Up;
                }
                else if (value2 == 0)
                {
                    FTdProfitColor = PositionTrackerView.FG_Par;
                }
                else
                {
                    FTdProfitColor = PositionTrackerView.FG_Down;
                }

                Notify("TdProfitString");
            }
        }
        private System.Windows.Media.SolidColorBrush _FTdProfitColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FTdProfitColor
        {
            get
            {
                return _FTdProfitColor;
            }
            set
            {
                if (_FTdProfitColor == value)
                {
                    return;
                }
                _FTdProfitColor = value;
                Notify("FTdProfitColor");
            }
        }

        /// <summary>
        /// -1 means no contract price yet. While the price is not positive, the unbalanced cases of
        /// CalcTdProfit return early and leave TdProfit unchanged.
        /// </summary>
        private decimal _lContractPrice = -1;
        public decimal lContractPrice
        {
            get
            {
                return _lContractPrice;
            }
            set
            {
                if (_lContractPrice == value)
                {
                    return;
                }
                _lContractPrice = value;

                // The notice is raised before the recalculation, so a binding sees the new price
                // even when CalcTdProfit returns early or fails.
                Notify("lContractPrice");
                // A new contract price reprices only the unmatched part of today's trades. The
                // balanced case does not depend on it.
                CalcTdProfit();
            }
        }

        /// <summary>
        /// Today's trading profit. Matched buy and sell quantity is valued at the two average
        /// prices. Any unmatched side is marked against lContractPrice. The total is multiplied by
        /// the instrument point value. If this fails, for example on a null Symbol, the three
        /// prices are logged and TdProfit keeps its old value.
        /// </summary>
        private void CalcTdProfit()
        {
            try
            {
                // Point values are cached per symbol in Common.PointValues and shared by all rows.
                // The lock covers only the Add.
                if (!Common.PointValues.ContainsKey(Symbol))
                {
                    lock (Common.PointValues)
                    {
                        // Convert.ToDecimal turns the instrument's PointValue into the multiplier
                        // that all three branches below use.
                        Common.PointValues.Add(Symbol, Convert.ToDecimal(TCoreAPI.Util.GetInstrumentInfo(Symbol).PointValue));
                    }
                }
                // A negative average price counts as 0.
                decimal sellPrice = TdSellAvgPrice < 0 ? 0 : TdSellAvgPrice;
                decimal buyPrice = TdBuyAvgPrice < 0 ? 0 : TdBuyAvgPrice;
                // Equal quantities include the starting state where both are 0. A row with no
                // trades today computes (sell price - buy price) * 0 * point value = 0 without
                // needing a contract price.
                if (TodayBuyQty == TodaySellQty)
                {
                    // Balanced day. Buy 3 at 100, sell 3 at 105, point value 50 gives (105 - 100)
                    // * 3 * 50 = 750. With no trades both quantities are 0 and the result is 0.
                    TdProfit = (sellPrice - TdBuyAvgPrice) * TodaySellQty * Common.PointValues[Symbol];
                }
                else if (TodayBuyQty < TodaySellQty)
                {
                    if (lContractPrice <= 0)
                    {
                        return;
                    }
                    // More sold than bought, so the extra sold units are valued against the
                    // contract price. Buy 2 at 100, sell 5 at 105, contract 103, point value 50
                    // gives ((105 - 100) * 2 + (105 - 103) * 3) * 50 = 800.
                    TdProfit = ((sellPrice - buyPrice) * TodayBuyQty + (sellPrice - lContractPrice) * Math.Abs(TodayBuyQty - TodaySellQty)) * Common.PointValues[Symbol];
                }
                else
                {
                    if (lContractPrice <= 0)
                    {
                        return;
                    }
                    // More bought than sold. Buy 5 at 100, sell 2 at 105, contract 103, point
                    // value 50 gives ((105 - 100) * 2 + (103 - 100) * 3) * 50 = 950.
                    TdProfit = ((sellPrice - buyPrice) * TodaySellQty + (lContractPrice - buyPrice) * Math.Abs(TodayBuyQty - TodaySellQty)) * Common.PointValues[Symbol];
                }
            }
            catch (Exception ex)
            {
                // Labels and values are joined without separators, so the line reads like
                // "TdBuyAvgPrice100TdSellAvgPrice105lContractPrice-1". The sender passed is null
                // rather than this row.
                Func.SystemLogger(LogStatus.Error, null, new string[] { "TdBuyAvgPrice" + TdBuyAvgPrice.ToString() + "TdSellAvgPrice" + TdSellAvgPrice.ToString() + "lContractPrice" + lContractPrice.ToString() });
                Func.SystemLogger(LogStatus.Error, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        /// <summary>
        /// Always empty; the setter discards writes.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        private bool _HasPrice;
        public bool HasPrice
        {
            get { return _HasPrice; }
            set
            {
                if (_HasPrice == value)
                    return;
                _HasPrice = value;
                Notify("HasPrice");
            }
        }
        /// <summary>
        /// Changing visibility makes the view model rebuild group summaries. A hide queues "clear"
        /// ahead of "update". The summary worker is created and started on first use and resumed
        /// afterwards. Subtotals are then queued, and hedge quantities are recalculated when a sum
        /// position exists. The IsShow notice is raised even when the value did not change.
        /// </summary>
        public bool IsShow
        {
            get { return _IsShow; }
            set
            {
                if (_IsShow != value)
                {
                    _IsShow = value;
                    if (ViewModel != null)
                    {
                        if (!IsShow)
                        {
                            ViewModel.UpdateGroupingSummaryQueue.Enqueue("clear");
                        }
                        ViewModel.UpdateGroupingSummaryQueue.Enqueue("update");
                        if (ViewModel.groupingSummary_Update == null)
                        {
                            ViewModel.groupingSummary_Update = new GroupingSummary_Update(ViewModel);
                            ViewModel.groupingSummary_Update.Start();
                        }
                        else
                        {
                            ViewModel.groupingSummary_Update.Resume();
                        }
                        ViewModel.AddCalcSubTotalQueue(1);
                        if (ViewModel.view.m_sumPos != null)
                        {
                            ViewModel.view.StartCalcHedgeQty(ViewModel.view.m_sumPos);
                        }
                    }
                }
                Notify("IsShow");
            }
        }

        /// <summary>
        /// Notifies on every write, changed or not.
        /// </summary>
        public bool IsVisibility
        {
            get { return _IsVisibility; }
            set
            {
                if (_IsVisibility != value)
                {
                    _IsVisibility = value;
                }
                Notify("IsVisibility");
            }
        }
        private float _Last;
        /// <summary>
        /// The value is stored as a float and compared with float equality. Two prices that round
        /// to the same float raise no notice.
        /// </summary>
        public float Last
        {
            get
            {
                return _Last;
            }
            set
            {
                if (_Last == value)
                {
                    return;
                }
                _Last = value;
                Notify("Last");
            }
        }
        private string _PositionKey;
        /// <summary>
        /// Fixed at construction from the Position, and writes are ignored. Both Update overloads
        /// compare against it.
        /// </summary>
        public string PositionKey
        {
            get { return _PositionKey; }
            set { }
        }
        private string _Account;
        /// <summary>
        /// Both Account and AccountName raise "ShowAccount" instead of their own names.
        /// </summary>
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value)
                    return;
                _Account = value;
                Notify("ShowAccount");
            }
        }
        private string _AccountName;
        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                if (_AccountName == value)
                    return;
                _AccountName = value;
                Notify("ShowAccount");
            }
        }

        private string _Product = "";
        /// <summary>
        /// The constructor writes _Product directly, and GroupName and SortString are built once
        /// from it there. Setting Product later raises a notice but rebuilds neither key.
        /// </summary>
        public string Product       // 商品分組用
        {
            get { return _Product; }
            set
            {
                if (_Product == value)
                    return;
                _Product = value;
                Notify("Product");
            }
        }

        private string _Product2 = "";
        public string Product2      // 商品代號(排序用)
        {
            get { return _Product2; }
            set
            {
                if (_Product2 == value)
                    return;
                _Product2 = value;
                Notify("Product2");
            }
        }

        private string _ProductName = "";
        /// <summary>
        /// The notice names "ProductName", not ProductShowName, so a binding to ProductShowName is
        /// not refreshed by this setter.
        /// </summary>
        public string ProductShowName    // 商品代號
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value)
                    return;
                _ProductName = value;
                Notify("ProductName");
            }
        }

        private string _ChineseContractName = "";
        /// <summary>
        /// Filled once in the constructor, from the shared name cache or, on a symbol's first
        /// lookup that returns nothing, from ProductShowName.
        /// </summary>
        public string ChineseContractName    // 商品中文名稱
        {
            get { return _ChineseContractName; }
            set
            {
                if (_ChineseContractName == value)
                    return;
                _ChineseContractName = value;
                Notify("ChineseContractName");
            }
        }


        private string _Underlying;
        public string Underlying       // 標的物
        {
            get { return _Underlying; }
            set
            {
                if (_Underlying == value)
                    return;
                _Underlying = value;
                Notify("Underlying");
            }
        }

        private string _LongShort;
        /// <summary>
        /// The setter takes a code, but the getter returns display text. "1" reads as the localised
        /// "Buy" followed by a full-width space, "2" as "Sell" preceded by one, and anything else
        /// as "". Reading the value and writing it back therefore stores the text, not the code.
        /// </summary>
        public string LongShort       // 買賣方向
        {
            get
            {
                if (_LongShort == "1")
                    return string.Format("{0}　", Func.GetResource("TradeReport.k49", "Buy"));
                else if (_LongShort == "2")
                    return string.Format("　{0}", Func.GetResource("TradeReport.k50", "Sell"));
                else
                    return "";
            }
            set
            {
                if (_LongShort == value)
                    return;
                _LongShort = value;
                Notify("LongShort");
            }
        }
        /// <summary>
        /// Lets the quantity column sort by number rather than by text.
        /// </summary>
        public decimal Sort_QtyString { get { return Quantity; } set { } }

        private decimal _AvgPrice;
        public decimal AvgPrice       //均價
        {
            get { return _AvgPrice; }
            set
            {
                if (_AvgPrice == value)
                    return;
                _AvgPrice = value;
                Notify("AvgPrice");
                Notify("AvgPriceString");
            }
        }
        /// <summary>
        /// Shows AvgPrice with as many decimals as the tick size has, plus Common.ShowDigitLength.
        /// </summary>
        public string AvgPriceString
        {
            get
            {
                // A local variable named Symbol shadows the property. The leg substitution below
                // therefore changes only the symbol used for the tick lookup, not the row's own
                // Symbol.
                string Symbol = this.Symbol;
                // For symbols containing "TC.F2", "TC.O2" or "TC.FO", the tick size comes from leg
                // SymbolA, or from SymbolB when A is empty.
                if (Symbol.Contains("TC.F2") || Symbol.Contains("TC.O2") || Symbol.Contains("TC.FO"))
                {
                    // An empty SymbolA falls through to SymbolB. When both are empty, the spread
                    // symbol itself is looked up.
                    if (this.SymbolA != "")
                    {
                        Symbol = this.SymbolA;
                    }
                    else if (this.SymbolB != "")
                    {
                        Symbol = this.SymbolB;
                    }
                }
                // The instrument info is fetched on every read of the column and is not cached on
                // the row.
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(Symbol);
                // iTickSizeDigits stays at -1 when the tick size does not parse.
                int iTickSizeDigits = -1; decimal TickSizeCheck = 0;
                if (decimal.TryParse(info.TickSize, out TickSizeCheck))
                {
                    // Decimals are counted from the parsed decimal's text, which keeps trailing
                    // zeros. "0.05" gives 2, "0.050" gives 3 and "1" gives 0. With ShowDigitLength
                    // 1 and a 0.05 tick, 12.5 prints as "12.500".
                    string sTickSizeCheck = TickSizeCheck.ToString();
                    if (sTickSizeCheck.IndexOf('.') > 0)
                        iTickSizeDigits = sTickSizeCheck.Length - sTickSizeCheck.IndexOf('.') - 1;
                    else
                        iTickSizeDigits = 0;
                }
                // With ShowDigitLength 2, a tick of "0.25" gives 2 + 2 = 4 digits, so an AvgPrice
                // of 101.5 is formatted with "N4" as "101.5000".
                int digits = iTickSizeDigits + Common.ShowDigitLength;

                // "N" formatting uses the current culture's separators.
                return AvgPrice.ToString("N" + digits);
            }
            // Writes are discarded. The text always comes from AvgPrice and the tick size.
            set
            {

            }
        }
        private bool _TheoryPLRound;
        /// <summary>
        /// Notifies "TheoryPL", not its own name.
        /// </summary>
        public bool TheoryPLRound
        {
            get { return _TheoryPLRound; }
            set
            {
                if (_TheoryPLRound == value)
                    return;
                _TheoryPLRound = value;
                Notify("TheoryPL");
            }
        }

        private System.Windows.Media.SolidColorBrush _TheoryBPLColor = PositionTrackerView.BG_Par;
        public System.Windows.Media.SolidColorBrush TheoryBPLColor
        {
            get
            {
                return _TheoryBPLColor;
            }
            set
            {
                if (_TheoryBPLColor == value)
                {
                    return;
                }
                _TheoryBPLColor = value;
                Notify("TheoryBPLColor");
            }
        }
        private decimal _OpenPL;
        public decimal OpenPL
        {
            get
            {
                return _OpenPL;
            }
            set
            {
                if (_OpenPL == value)
                {
                    return;
                }
                // OpenPLString and Sort_OpenPL are derived from OpenPL, so they are notified with
                // it.
                _OpenPL = value;
                Notify("OpenPL");
                Notify("OpenPLString");
                Notify("Sort_OpenPL");
                // ColorOTE codes: 0 flat, 1 positive, 2 negative.
                if (_OpenPL == 0)
                {
                    ColorOTE = 0;
                }
                else if (_OpenPL > 0)
                {
                    ColorOTE = 1;
                }
                else
                {
                    ColorOTE = 2;
                }

                // OpenCost returns formatted text, which parses back under the current culture;
                // "-" fails to parse, leaves 0 and shows "-". The percent takes the sign of OpenPL
                // over the absolute cost. OpenPL 500 with cost 10,000 gives "5.00%", and -500
                // gives "-5.00%". With Common.Detail_int set, the cost was rounded to a whole
                // number before this division.
                decimal dOpenCost = 0;
                decimal.TryParse(this.OpenCost, out dOpenCost);
                if (dOpenCost == 0)           // (open cost == 0)表示剛開倉，尚未有開倉成本資訊，無法計算，則顯示為 "-"
                {
                    this.OpenPLPercent = "-";
                }
                else if (_OpenPL == long.MinValue)
                {
                    this.OpenPLPercent = "-";
                }
                else
                {
                    this.OpenPLPercent = string.Format("{0:F2}%", (this._OpenPL / Math.Abs(dOpenCost)) * 100);
                }
            }
        }

        /// <summary>
        /// long.MinValue marks a missing figure and shows "-". Common.Detail_int chooses whole
        /// numbers; otherwise the culture's default number of decimals is used.
        /// </summary>
        public string OpenPLString
        {
            get
            {
                if (_OpenPL == long.MinValue)
                    return "-";
                if (Common.Detail_int)
                {
                    // N0 rounds to whole units for display, so 1234.5 shows as "1,235" under a
                    // culture that groups with commas.
                    return _OpenPL.ToString("N0");

                }
                else
                {
                    return this._OpenPL.ToString("N");

                }
            }
            set
            {
            }
        }
        /// <summary>
        /// Sort_... properties give the grid a number for each text column. Their setters discard
        /// writes.
        /// </summary>
        public decimal Sort_OpenPL
        {
            // Returns the raw decimal, so a missing figure held as long.MinValue sorts as a very
            // large negative number, not as "-".
            get
            {
                return OpenPL;
            }
            set
            {
            }
        }
        private bool _DTimeValueRound;
        public bool DTimeValueRound
        {
            get { return _DTimeValueRound; }
            set
            {
                if (_DTimeValueRound == value)
                    return;
                _DTimeValueRound = value;
                Notify("QtyDTimeValue");
            }
        }

        /// <summary>
        /// There is no setter. Both Update overloads fill the backing field directly, and the
        /// indexer cannot write this property.
        /// </summary>
        private string _QtyTimeValueString;
        public string QtyTimeValueString
        {
            get { return _QtyTimeValueString; }
        }
        /// <summary>
        /// This text and the three beside it are formatted on every read with "N" and the current
        /// culture. None of them has storage of its own.
        /// </summary>
        public string QtyLongTimeValue { get { return LongTimeValue.ToString("N"); } }
        public string QtyShortTimeValue { get { return ShortTimeValue.ToString("N"); } }
        public string QtyTheta_LongTimeValue { get { return Theta_LongTimeValue.ToString("N"); } }
        public string QtyTheta_ShortTimeValue { get { return Theta_ShortTimeValue.ToString("N"); } }
        private decimal _DTimeValue = 0;
        /// <summary>
        /// Notifies only "QtyDTimeValue".
        /// </summary>
        public decimal DTimeValue
        {
            get { return _DTimeValue; }
            set
            {
                if (_DTimeValue == value)
                    return;
                _DTimeValue = value;
                Notify("QtyDTimeValue");
            }
        }
        private System.Windows.Media.SolidColorBrush _TimeValueColor = PositionTrackerView.BG_Par;
        public System.Windows.Media.SolidColorBrush TimeValueColor
        {
            get
            {
                return _TimeValueColor;
            }
            set
            {
                if (_TimeValueColor == value)
                {
                    return;
                }
                _TimeValueColor = value;
                Notify("TimeValueColor");
            }
        }
        private System.Windows.Media.SolidColorBrush _FTimeValueColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FTimeValueColor
        {
            get
            {
                return _FTimeValueColor;
            }
            set
            {
                if (_FTimeValueColor == value)
                {
                    return;
                }
                _FTimeValueColor = value;
                Notify("FTimeValueColor");
            }
        }
        private decimal _LongTimeValue;
        public decimal LongTimeValue
        {
            get { return _LongTimeValue; }
            set
            {
                if (_LongTimeValue == value)
                    return;
                _LongTimeValue = value;
                // Notifies the formatted text QtyLongTimeValue, not LongTimeValue itself.
                Notify("QtyLongTimeValue");
            }
        }
        private decimal _ShortTimeValue;
        public decimal ShortTimeValue
        {
            get { return _ShortTimeValue; }
            set
            {
                if (_ShortTimeValue == value)
                    return;
                _ShortTimeValue = value;
                Notify("QtyShortTimeValue");
            }
        }
        private decimal _Theta_LongTimeValue;
        public decimal Theta_LongTimeValue
        {
            get { return _Theta_LongTimeValue; }
            set
            {
                if (_Theta_LongTimeValue == value)
                    return;
                _Theta_LongTimeValue = value;
                Notify("QtyTheta_LongTimeValue");
            }
        }
        private decimal _Theta_ShortTimeValue;
        public decimal Theta_ShortTimeValue
        {
            get { return _Theta_ShortTimeValue; }
            set
            {
                if (_Theta_ShortTimeValue == value)
                    return;
                _Theta_ShortTimeValue = value;
                Notify("QtyTheta_ShortTimeValue");
            }
        }

        /// <summary>
        /// Starts as "-", so Sort_OpenPLPercent reads 0 until OpenPL first changes.
        /// </summary>
        private string _OpenPLPercent = "-";
        public string OpenPLPercent
        {
            get { return _OpenPLPercent; }
            set
            {
                if (_OpenPLPercent == value)
                    return;
                _OpenPLPercent = value;
                Notify("OpenPLPercent");
                Notify("Sort_OpenPLPercent");
            }
        }
        /// <summary>
        /// "%" is stripped before parsing. "-" or any other text that does not parse sorts as 0.
        /// </summary>
        public decimal Sort_OpenPLPercent
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(OpenPLPercent == null ? "" : OpenPLPercent.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private decimal _DayPL;
        public string DayPLString
        {
            get
            {
                // The long.MinValue marker converts exactly to decimal, so only a value of exactly
                // -9,223,372,036,854,775,808 shows "-".
                if (_DayPL == long.MinValue)
                    return "-";

                if (Common.Detail_int)
                {
                    return this._DayPL.ToString("N0");

                }
                else
                {
                    return this._DayPL.ToString("N");

                }
            }
            set
            {
            }
        }
        /// <summary>
        /// Both start at decimal.MinValue, the missing-value marker used elsewhere in this class.
        /// </summary>
        public decimal oridaypl = decimal.MinValue;
        public decimal oriopenpl = decimal.MinValue;
        private string _DayPLPercent = "-";
        public string DayPLPercent
        {
            get { return _DayPLPercent; }
            set
            {
                if (_DayPLPercent == value)
                    return;
                _DayPLPercent = value;
                Notify("DayPLPercent");
                Notify("Sort_DayPLPercent");
            }
        }
        public decimal Sort_DayPLPercent
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(DayPLPercent == null ? "" : DayPLPercent.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _NetPLPercent = "-";
        /// <summary>
        /// The setter also notifies Sort_NetPLPercent, which strips "%" before parsing, so "12.50%"
        /// sorts as 12.50.
        /// </summary>
        public string NetPLPercent
        {
            get { return _NetPLPercent; }
            set
            {
                if (_NetPLPercent == value)
                    return;
                _NetPLPercent = value;
                Notify("NetPLPercent");
                Notify("Sort_NetPLPercent");
            }
        }
        public decimal Sort_NetPLPercent
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(NetPLPercent == null ? "" : NetPLPercent.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private bool _BtnEnable;
        public bool BtnEnable
        {
            get
            {
                return _BtnEnable;
            }
            set
            {
                if (_BtnEnable == value)
                {
                    return;
                }
                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }

        private string _BrokerID;
        /// <summary>
        /// GreeksUpdate builds the premium key from this value and AccountID, as
        /// "BrokerID-AccountID", so changing it redirects later premium lookups.
        /// </summary>
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }
        private int _Side;
        /// <summary>
        /// Liquidation reads Ask or Bid according to Side, but this setter notifies only "Side". A
        /// change of side shows in the liquidation cell once Bid or Ask next changes.
        /// </summary>
        public int Side
        {
            get
            {
                return _Side;
            }
            set
            {
                if (_Side == value)
                {
                    return;
                }
                _Side = value;
                Notify("Side");
            }
        }

        private string _SortString;
        /// <summary>
        /// Raises no notice. The constructor sets it once from GroupName, the month and, for
        /// options, the raw strike and CallPut.
        /// </summary>
        public string SortString
        {
            get
            {
                return _SortString;
            }
            set
            {
                if (_SortString == value)
                    return;
                _SortString = value;
            }
        }

        private string _Symbol;
        /// <summary>
        /// A change of symbol does not fetch TDate again; the next Update does. CalcTdProfit adds a
        /// point value for the new symbol on its next run.
        /// </summary>
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }
        private string _SymbolA;
        /// <summary>
        /// AvgPriceString reads SymbolA for spread symbols, but this setter does not notify
        /// AvgPriceString.
        /// </summary>
        public string SymbolA
        {
            get
            {
                return _SymbolA;
            }
            set
            {
                if (_SymbolA == value)
                {
                    return;
                }
                _SymbolA = value;
                Notify("SymbolA");
            }
        }
        private string _SymbolB;
        public string SymbolB
        {
            get
            {
                return _SymbolB;
            }
            set
            {
                if (_SymbolB == value)
                {
                    return;
                }
                _SymbolB = value;
                Notify("SymbolB");
            }
        }
        private string _CurrencyToSystem;
        public string CurrencyToSystem
        {
            get
            {
                return _CurrencyToSystem;
            }
            set
            {
                if (_CurrencyToSystem == value)
                {
                    return;
                }
                _CurrencyToSystem = value;
                Notify("CurrencyToSystem");
            }
        }

        /// <summary>
        /// int.MaxValue means trading days were never fetched, as for symbols starting "TC.S".
        /// </summary>
        private int _TDate = int.MaxValue;
        public int TDate
        {
            get
            {
                return _TDate;
            }
            set
            {
                if (_TDate == value)
                {
                    return;
                }
                _TDate = value;
                Notify("TDate");
            }
        }

        private string _ShowTradingPrice;
        public string ShowTradingPrice
        {
            get
            {
                return _ShowTradingPrice;
            }
            set
            {
                if (_ShowTradingPrice == value)
                {
                    return;
                }
                _ShowTradingPrice = value;
                Notify("ShowTradingPrice");
                Notify("Sort_ShowTradingPrice");
            }
        }
        /// <summary>
        /// ShowTradingPrice is parsed as it stands, without stripping "%".
        /// </summary>
        public decimal Sort_ShowTradingPrice
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(ShowTradingPrice, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _UpperLimitPrice;
        public string UpperLimitPrice
        {
            get
            {
                return _UpperLimitPrice;
            }
            set
            {
                if (_UpperLimitPrice == value)
                {
                    return;
                }
                _UpperLimitPrice = value;
                Notify("UpperLimitPrice");
                Notify("Sort_UpperLimitPrice");
            }
        }
        public decimal Sort_UpperLimitPrice
        {
            get
            {
                decimal decValue = 0;
                // A null text is parsed as "" and, like any text that fails to parse, sorts as 0.
                // Every Sort_ property built this way behaves the same.
                decimal.TryParse(UpperLimitPrice == null ? "" : UpperLimitPrice.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _LowerLimitPrice;
        public string LowerLimitPrice
        {
            get
            {
                return _LowerLimitPrice;
            }
            set
            {
                if (_LowerLimitPrice == value)
                {
                    return;
                }
                _LowerLimitPrice = value;
                Notify("LowerLimitPrice");
                Notify("Sort_LowerLimitPrice");
            }
        }
        public decimal Sort_LowerLimitPrice
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(LowerLimitPrice == null ? "" : LowerLimitPrice.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _Change;
        public string Change
        {
            get
            {
                return _Change;
            }
            set
            {
                if (_Change == value)
                {
                    return;
                }
                _Change = value;
                Notify("Change");
                Notify("Sort_Change");
            }
        }
        public decimal Sort_Change
        {
            get
            {
                decimal decValue = 0;
                // Change texts carry "▲" or "▼" markers and "%", which are stripped before
                // parsing.
                decimal.TryParse(Change == null ? "" : Change.Replace("%", "").Replace("▼", "").Replace("▲", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _ChangePercent;
        /// <summary>
        /// Unlike the properties around it, this one has no Sort_ counterpart and notifies only its
        /// own name.
        /// </summary>
        public string ChangePercent
        {
            get
            {
                return _ChangePercent;
            }
            set
            {
                if (_ChangePercent == value)
                {
                    return;
                }
                _ChangePercent = value;
                Notify("ChangePercent");
            }
        }
        private string _MarketPriceString;
        public string MarketPriceString
        {
            get { return _MarketPriceString; }
            set
            {
                if (_MarketPriceString == value)
                {
                    return;
                }
                _MarketPriceString = value;
                Notify("MarketPriceString");
            }
        }
        /// <summary>
        /// Parses MarketPriceString with "%" removed, so "1,250.5" sorts as 1250.5 under a culture
        /// that groups with commas.
        /// </summary>
        public decimal Sort_MarketValue
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(MarketPriceString == null ? "" : MarketPriceString.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _Bid;
        public string Bid
        {
            get
            {
                return _Bid;
            }
            set
            {
                if (_Bid == value)
                {
                    return;
                }
                _Bid = value;
                Notify("Bid");
                Notify("Sort_Bid");
                Notify("Liquidation");

            }
        }

        private System.Windows.Media.SolidColorBrush _Par_Color = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush Par_Color
        {
            get { return _Par_Color; }
            set
            {
                if (_Par_Color == value)
                {
                    return;
                }
                _Par_Color = value;
                Notify("Par_Color");
            }
        }

        public decimal Sort_Bid
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(Bid == null ? "" : Bid.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {

            }
        }
        private string _Ask;
        public string Ask
        {
            get
            {
                return _Ask;
            }
            set
            {
                if (_Ask == value)
                {
                    return;
                }
                _Ask = value;
                Notify("Ask");
                Notify("Sort_Ask");
                Notify("Liquidation");

            }
        }
        public decimal Sort_Ask
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(Ask == null ? "" : Ask.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {

            }
        }

        private decimal _TodayProfit;
        public decimal TodayProfit
        {
            get
            {
                return _TodayProfit;
            }
            set
            {
                if (_TodayProfit == value)
                {
                    return;
                }
                _TodayProfit = value;
                Notify("TodayProfit");
            }
        }
        private string _TodayProfitString;
        public string TodayProfitString
        {
            get
            {
                return _TodayProfitString;
            }
            set
            {
                if (_TodayProfitString == value)
                {
                    return;
                }
                _TodayProfitString = value;
                Notify("TodayProfitString");
            }
        }
        private string _TdBSPnLString;
        public string TdBSPnLString
        {
            get
            {
                return _TdBSPnLString;
            }
            set
            {
                if (_TdBSPnLString == value)
                {
                    return;
                }
                _TdBSPnLString = value;
                Notify("TdBSPnLString");
            }
        }
        private string _Mid;
        public string Mid
        {
            get
            {
                return _Mid;
            }
            set
            {
                if (_Mid == value)
                {
                    return;
                }
                _Mid = value;
                Notify("Mid");
                Notify("Sort_Mid");
            }
        }
        #region 開倉理論損益
        private System.Windows.Media.SolidColorBrush _FTheoryBPLColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FTheoryBPLColor
        {
            get
            {
                return _FTheoryBPLColor;
            }
            set
            {
                if (_FTheoryBPLColor == value)
                {
                    return;
                }
                _FTheoryBPLColor = value;
                Notify("FTheoryBPLColor");
            }
        }
        private System.Windows.Media.SolidColorBrush _TheoryPLColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush TheoryPLColor
        {
            get
            {
                return _TheoryPLColor;
            }
            set
            {
                if (_TheoryPLColor == value)
                {
                    return;
                }
                _TheoryPLColor = value;
                Notify("TheoryPLColor");
            }
        }
        #endregion

        private string _Liquidation;
        /// <summary>
        /// Side 1 reads Ask and any other side reads Bid. The stored field is never read, which is
        /// why the Bid and Ask setters raise the Liquidation notice themselves.
        /// </summary>
        public string Liquidation
        {
            get
            {
                // The Buy member of Puzzle.Predefine.Domains.Side is cast to int so it can be
                // compared with the int stored in Side.
                if (Side == (int)Puzzle.Predefine.Domains.Side.Buy)
                {
                    return Ask;
                }
                else
                {
                    return Bid;
                }
            }
            set
            {
                if (_Liquidation == value)
                {
                    return;
                }
                _Liquidation = value;
                Notify("Liquidation");
                Notify("Sort_Liquidation");
            }
        }
        /// <summary>
        /// A blank or "-" shows "-". Any other text is parsed and reformatted according to
        /// Common.Detail_int, and Sort_RealValue then parses that formatted text.
        /// </summary>
        private string _RealValue;
        public string RealValue
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_RealValue) || _RealValue == "-")
                    return "-";
                decimal doubleCheck;
                decimal.TryParse(_RealValue, out doubleCheck);
                if (Common.Detail_int)
                {
                    return doubleCheck.ToString("N0");
                }
                else
                {
                    return doubleCheck.ToString("N");
                }
            }
            set
            {
                if (_RealValue == value)
                {
                    return;
                }
                _RealValue = value;
                Notify("RealValue");
                Notify("Sort_RealValue");
            }
        }

        public decimal Sort_RealValue
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(RealValue == null ? "" : RealValue.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }

        private string _FrozenMargin;
        public string FrozenMargin
        {
            get
            {

                if (string.IsNullOrWhiteSpace(_FrozenMargin) || _FrozenMargin == "-")
                    return "-";
                decimal decFrozenMargin = 0;
                // Worked example: "12345.678" shows as "12,346" with Common.Detail_int and as
                // "12,345.68" without it, under a culture that groups with commas and uses two
                // default decimals.
                decimal.TryParse(_FrozenMargin, out decFrozenMargin);

                if (Common.Detail_int)
                {
                    return decFrozenMargin.ToString("N0");
                }
                else
                {
                    return decFrozenMargin.ToString("N");
                }
            }
            set
            {
                if (_FrozenMargin == value)
                {
                    return;
                }
                _FrozenMargin = value;
                Notify("FrozenMargin");
                Notify("Sort_FrozenMargin");
            }
        }
        public decimal Sort_FrozenMargin
        {
            get
            {
                decimal decValue = 0;
                // Parses the formatted text, so with Common.Detail_int on the sort key is the
                // rounded whole number, and "-" gives 0.
                decimal.TryParse(FrozenMargin == null ? "" : FrozenMargin.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _FutureChange;
        public string FutureChange
        {
            get
            {
                return _FutureChange;
            }
            set
            {
                if (_FutureChange == value)
                {
                    return;
                }
                _FutureChange = value;
                Notify("FutureChange");
                Notify("Sort_FutureChange");
            }
        }

        public string RHotUnderlying { get; set; }       // 關聯期貨
        public string HotUnderlying { get; set; }        // 選擇期貨

        public decimal Sort_FutureChange
        {
            get
            {
                decimal decValue = 0;
                // Uses the same stripping as Sort_Change, so "▲1.5%" sorts as 1.5.
                decimal.TryParse(FutureChange == null ? "" : FutureChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _FutureChangePercent;
        public string FutureChangePercent
        {
            get
            {
                return _FutureChangePercent;
            }
            set
            {
                if (_FutureChangePercent == value)
                {
                    return;
                }
                _FutureChangePercent = value;
                Notify("FutureChangePercent");
                Notify("Sort_FutureChangePercent");
            }
        }
        public decimal Sort_FutureChangePercent
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(FutureChangePercent == null ? "" : FutureChangePercent.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {

            }
        }
        private string _ReferencePrice;
        public string ReferencePrice
        {
            get
            {
                return _ReferencePrice;
            }
            set
            {
                if (_ReferencePrice == value)
                {
                    return;
                }
                _ReferencePrice = value;
                Notify("ReferencePrice");
                Notify("Sort_ReferencePrice");
            }
        }
        public decimal Sort_ReferencePrice
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(ReferencePrice == null ? "" : ReferencePrice.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private string _PrevSettlementPrice;
        public string PrevSettlementPrice
        {
            get
            {
                return _PrevSettlementPrice;
            }
            set
            {
                if (_PrevSettlementPrice == value)
                {
                    return;
                }
                _PrevSettlementPrice = value;
                Notify("PrevSettlementPrice");
                Notify("Sort_PrevSettlementPrice");
            }
        }
        public decimal Sort_PrevSettlementPrice
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(PrevSettlementPrice == null ? "" : PrevSettlementPrice.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {

            }
        }

        private string _SettlementPrice;
        public string SettlementPrice
        {
            get
            {
                return _SettlementPrice;
            }
            set
            {
                if (_SettlementPrice == value)
                {
                    return;
                }
                _SettlementPrice = value;
                Notify("SettlementPrice");
                Notify("Sort_SettlementPrice");
            }
        }
        public decimal Sort_SettlementPrice
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(SettlementPrice == null ? "" : SettlementPrice.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {

            }
        }
        private System.Windows.Media.SolidColorBrush _ColorSettlementPrice = PositionTrackerView.FG_Par;

        private string _SettlementPriceChange;
        public string SettlementPriceChange
        {
            get
            {
                return _SettlementPriceChange;
            }
            set
            {
                if (_SettlementPriceChange == value)
                {
                    return;
                }
                _SettlementPriceChange = value;
                Notify("SettlementPriceChange");
                Notify("Sort_SettlementPriceChange");
            }
        }
        public decimal Sort_SettlementPriceChange
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(SettlementPriceChange == null ? "" : SettlementPriceChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out decValue);
                return decValue;
            }
            set
            {

            }
        }
        private string _SettlementPriceChangePercent;
        public string SettlementPriceChangePercent
        {
            get
            {
                return _SettlementPriceChangePercent;
            }
            set
            {
                if (_SettlementPriceChangePercent == value)
                {
                    return;
                }
                _SettlementPriceChangePercent = value;
                Notify("SettlementPriceChangePercent");
                Notify("Sort_SettlementPriceChangePercent");
            }
        }
        public decimal Sort_SettlementPriceChangePercent
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(SettlementPriceChangePercent == null ? "" : SettlementPriceChangePercent.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }

        // colors
        private int _ColorNetPL;
        public int ColorNetPL
        {
            get
            {
                return _ColorNetPL;
            }
            set
            {
                if (_ColorNetPL == value)
                {
                    return;
                }
                _ColorNetPL = value;
                Notify("ColorNetPL");
            }
        }
        private int _ColorPositionCost;
        public int ColorPositionCost
        {
            get
            {
                return _ColorPositionCost;
            }
            set
            {
                if (_ColorPositionCost == value)
                {
                    return;
                }
                _ColorPositionCost = value;
                Notify("ColorPositionCost");
            }
        }
        private int _ColorOpenCost;
        public int ColorOpenCost
        {
            get
            {
                return _ColorOpenCost;
            }
            set
            {
                if (_ColorOpenCost == value)
                {
                    return;
                }
                _ColorOpenCost = value;
                Notify("ColorOpenCost");
            }
        }
        private int _ColorSide;
        public int ColorSide
        {
            get
            {
                return _ColorSide;
            }
            set
            {
                if (_ColorSide == value)
                {
                    return;
                }
                _ColorSide = value;
                Notify("ColorSide");
            }
        }
        private int _ColorQty;
        public int ColorQty
        {
            get
            {
                return _ColorQty;
            }
            set
            {
                if (_ColorQty == value)
                {
                    return;
                }
                _ColorQty = value;
                Notify("ColorQty");
            }
        }
        private int _ColorTheory;
        public int ColorTheory
        {
            get
            {
                return _ColorTheory;
            }
            set
            {
                if (_ColorTheory == value)
                {
                    return;
                }
                _ColorTheory = value;
                Notify("ColorTheory");
            }
        }
        private int _ColorMid;
        public int ColorMid
        {
            get
            {
                return _ColorMid;
            }
            set
            {
                if (_ColorMid == value)
                {
                    return;
                }
                _ColorMid = value;
                Notify("ColorMid");
            }
        }
        private int _ColorBid;
        public int ColorBid
        {
            get
            {
                return _ColorBid;
            }
            set
            {
                if (_ColorBid == value)
                {
                    return;
                }
                _ColorBid = value;
                Notify("ColorBid");
                // The liquidation cell follows Bid or Ask, so each of the two colour setters
                // notifies ColorLiquidation as well as its own name.
                Notify("ColorLiquidation");
            }
        }
        private int _ColorAsk;
        public int ColorAsk
        {
            get
            {
                return _ColorAsk;
            }
            set
            {
                if (_ColorAsk == value)
                {
                    return;
                }
                _ColorAsk = value;
                Notify("ColorAsk");
                Notify("ColorLiquidation");
            }
        }

        private int _ColorOTE;
        public int ColorOTE
        {
            get
            {
                return _ColorOTE;
            }
            set
            {
                if (_ColorOTE == value)
                {
                    return;
                }
                _ColorOTE = value;
                Notify("ColorOTE");
            }
        }

        private bool _IsFilter = false;
        public bool IsFilter
        {
            get
            {
                return _IsFilter;
            }
            set
            {
                if (_IsFilter == value)
                {
                    return;
                }
                _IsFilter = value;
                Notify("IsFilter");
                // A change also sends a PropertyChanged message tagged
                // "OrderManager_FilterPositionSymbol" through Func.SendMessage, with this row as
                // sender. An unchanged value sends nothing.
                Func.SendMessage(this, MessageType.PropertyChanged, null, "OrderManager_FilterPositionSymbol");
            }
        }
        private string _CallPut;
        /// <summary>
        /// Set from the position in the constructor through its backing field. The constructor's
        /// option tests read pos.CallPut, not this property.
        /// </summary>
        public string CallPut
        {
            get
            {
                return _CallPut;
            }
            set
            {
                if (_CallPut == value)
                {
                    return;
                }
                _CallPut = value;
                Notify("CallPut");
            }

        }
        private string _IV;
        public string IV
        {
            get
            {
                return _IV;
            }
            set
            {
                if (_IV == value)
                {
                    return;
                }
                _IV = value;
                Notify("IV");
                Notify("Sort_IV");
            }
        }
        public decimal Sort_IV
        {
            get
            {
                decimal decValue = 0;
                // An IV text such as "23.4%" sorts as 23.4.
                decimal.TryParse(IV == null ? "" : IV.Replace("%", ""), out decValue);
                return decValue;
            }
            set
            {
            }
        }
        private decimal _Delta;
        public decimal Sort_Delta
        {
            get
            {
                return _Delta;
            }
            set
            {
            }
        }
        private decimal _Gamma;
        public decimal Sort_Gamma
        {
            get
            {
                return _Gamma;
            }
            set
            {
            }
        }
        private decimal _Theta;
        public decimal Sort_Theta
        {
            get
            {
                return _Theta;
            }
            set
            {
            }
        }
        private decimal _Vega;
        public decimal Sort_Vega
        {
            get
            {
                return _Vega;
            }
            set
            {
            }
        }
        private decimal _Rho; // 利率風險(Rho)
        public decimal Sort_Rho
        {
            get
            {
                return _Rho;
            }
            set
            {
            }
        }
        /// <summary>
        /// The decimal close profit, copied by both Update overloads. No public property exposes
        /// it.
        /// </summary>
        private decimal _CloseProfitByDate; // 平倉盈利_按日

        //******** Greeks ********
        private decimal _TodayDDelta;
        public decimal TodayDDelta
        {
            get
            {
                return _TodayDDelta;
            }
            set
            {
                if(_TodayDDelta == value)
                {
                    return;
                }
                _TodayDDelta = value;
                Notify("TodayDDelta");
            }
        }
        private decimal _TodayDTheta;
        public decimal TodayDTheta
        {
            get
            {
                return _TodayDTheta;
            }
            set
            {
                if(_TodayDTheta == value)
                {
                    return;
                }
                _TodayDTheta = value;
                Notify("TodayDTheta");
            }
        }
        private decimal _TodayDVega;
        public decimal TodayDVega
        {
            get
            {
                return _TodayDVega;
            }
            set
            {
                if(_TodayDVega == value)
                {
                    return;
                }
                _TodayDVega = value;
                Notify("TodayDVega");
            }
        }
        private decimal _TodayPctDGamma = 0;
        public decimal TodayPctDGamma
        {
            get
            {
                return _TodayPctDGamma;
            }
            set
            {
                if(_TodayPctDGamma == value)
                {
                    return;
                }
                _TodayPctDGamma = value;
                Notify("TodayPctDGamma");
            }
        }
        private string _TodayDDeltaString;
        public string TodayDDeltaString
        {
            get
            {
                return _TodayDDeltaString;
            }
            set
            {
                if(_TodayDDeltaString == value)
                {
                    return;
                }
                _TodayDDeltaString = value;
                Notify("TodayDDeltaString");
            }
        }
        private string _TodayDThetaString;
        public string TodayDThetaString
        {
            get
            {
                return _TodayDThetaString;
            }
            set
            {
                if(_TodayDThetaString == value)
                {
                    return;
                }
                _TodayDThetaString = value;
                Notify("TodayDThetaString");
            }
        }
        private string _TodayDVegaString;
        public string TodayDVegaString
        {
            get
            {
                return _TodayDVegaString;
            }
            set
            {
                if(_TodayDVegaString == value)
                {
                    return;
                }
                _TodayDVegaString = value;
                Notify("TodayDVegaString");
            }
        }
        private string _TodayPctDGammaString;
        public string TodayPctDGammaString
        {
            get
            {
                return _TodayPctDGammaString;
            }
            set
            {
                if(_TodayPctDGammaString == value)
                {
                    return;
                }
                _TodayPctDGammaString = value;
                Notify("TodayPctDGammaString");
            }
        }
        /// <summary>
        /// Notifies QtyDDelta and refreshes QtyDeltaString2 as display text; that assignment raises
        /// nothing.
        /// </summary>
        private decimal _DDelta;
        public decimal DDelta
        {
            get
            {
                return _DDelta;
            }
            set
            {
                if(_DDelta == value)
                {
                    return;
                }
                _DDelta = value;
                Notify("QtyDDelta");
                // Example: DDelta 1234.5 passes 12.345 to DecimalToDisplay, and that text stays
                // until an Update overwrites QtyDeltaString2.
                this.QtyDeltaString2 = ViewModels.PositionTrackerViewModel.DecimalToDisplay(_DDelta * 0.01M);
            }
        }
        private decimal _DSkewDelta = 0;
        public decimal DSkewDelta
        {
            get
            {
                return _DSkewDelta;
            }
            set
            {
                if(_DSkewDelta == value)
                {
                    return;
                }
                _DSkewDelta = value;
                Notify("DSkewDelta");
            }
        }
        private System.Windows.Media.SolidColorBrush _DDeltaColor = PositionTrackerView.BG_Par;
        public System.Windows.Media.SolidColorBrush DDeltaColor
        {
            get
            {
                return _DDeltaColor;
            }
            set
            {
                if (_DDeltaColor == value)
                {
                    return;
                }
                _DDeltaColor = value;
                Notify("DDeltaColor");
            }
        }
        private System.Windows.Media.SolidColorBrush _FDDeltaColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FDDeltaColor
        {
            get
            {
                return _FDDeltaColor;
            }
            set
            {
                if (_FDDeltaColor == value)
                {
                    return;
                }
                _FDDeltaColor = value;
                Notify("FDDeltaColor");
            }
        }
        private bool _DDeltaRound;
        public bool DDeltaRound
        {
            get
            {
                return _DDeltaRound;
            }
            set
            {
                if (_DDeltaRound == value)
                    return;
                _DDeltaRound = value;
                Notify("QtyDDelta");
            }
        }
        /// <summary>
        /// Shows "-" when _DDelta is zero. In whole-number mode the value is first rounded half away
        /// from zero, so -2.5 gives "-3". Otherwise it shows two decimals.
        /// </summary>
        public string QtyDDelta
        {
            get
            {
                if (System.Convert.ToDecimal(_DDelta) == 0)
                {
                    return "-";
                }

                if (Common.Detail_int)
                {
                    return Math.Round(_DDelta, MidpointRounding.AwayFromZero).ToString("N0");
                }
                else
                {
                    // N2 keeps two decimals with the culture's grouping, so 1234.567 shows as
                    // "1,234.57" under a culture that groups with commas.
                    return this._DDelta.ToString("N2");
                }
            }
        }
        private decimal _PctDGamma = 0;
        /// <summary>
        /// Notifies "QtyDGamma" rather than its own name. DGammaRound notifies the same name.
        /// </summary>
        public decimal PctDGamma
        {
            get { return _PctDGamma; }
            set
            {
                if (_PctDGamma == value)
                    return;
                _PctDGamma = value;
                Notify("QtyDGamma");
            }
        }
        // 2nd order Greeks
        private decimal _PctVanna = 0;
        public decimal PctVanna
        {
            get { return _PctVanna; }
            set
            {
                if (_PctVanna == value)
                    return;
                _PctVanna = value;
                Notify("PctVanna");
            }
        }
        private System.Windows.Media.SolidColorBrush _DGammaColor = PositionTrackerView.BG_Par;
        public System.Windows.Media.SolidColorBrush DGammaColor
        {
            get
            {
                return _DGammaColor;
            }
            set
            {
                if (_DGammaColor == value)
                {
                    return;
                }
                _DGammaColor = value;
                Notify("DGammaColor");
            }
        }
        private System.Windows.Media.SolidColorBrush _FDGammaColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FDGammaColor
        {
            get
            {
                return _FDGammaColor;
            }
            set
            {
                if (_FDGammaColor == value)
                {
                    return;
                }
                _FDGammaColor = value;
                Notify("FDGammaColor");
            }
        }
        
        private decimal _DGamma = 0.0M;
        /// <summary>
        /// GTRatio depends on gamma, so the setter notifies it too.
        /// </summary>
        public decimal DGamma
        {
            get { return _DGamma; }
            set
            {
                if (_DGamma == value)
                    return;
                _DGamma = value;
                Notify("DGamma");
                Notify("GTRatio");
            }
        }
        private bool _DGammaRound;
        public bool DGammaRound
        {
            get { return _DGammaRound; }
            set
            {
                if (_DGammaRound == value)
                    return;
                _DGammaRound = value;
                Notify("QtyDGamma");
            }
        }
        private decimal _DLongGamma = 0.0M;
        /// <summary>
        /// LongGTRatio uses DLongGamma and DLongTheta, so both setters notify it. The short pair
        /// does the same for ShortGTRatio.
        /// </summary>
        public decimal DLongGamma
        {
            get { return _DLongGamma; }
            set
            {
                if (_DLongGamma == value)
                    return;
                _DLongGamma = value;
                Notify("DLongGamma");
                Notify("LongGTRatio");
            }
        }
        private decimal _DShortGamma = 0.0M;
        public decimal DShortGamma
        {
            get { return _DShortGamma; }
            set
            {
                if (_DShortGamma == value)
                    return;
                _DShortGamma = value;
                Notify("DShortGamma");
                Notify("ShortGTRatio");
            }
        }
        private decimal _DLongTheta = 0.0M;
        public decimal DLongTheta
        {
            get { return _DLongTheta; }
            set
            {
                if (_DLongTheta == value)
                    return;
                _DLongTheta = value;
                Notify("DLongTheta");
                Notify("LongGTRatio");
            }
        }
        private decimal _DShortTheta = 0.0M;
        public decimal DShortTheta
        {
            get { return _DShortTheta; }
            set
            {
                if (_DShortTheta == value)
                    return;
                _DShortTheta = value;
                Notify("DShortTheta");
                Notify("ShortGTRatio");
            }
        }
        /// <summary>
        /// Gamma over theta, rounded to two places with decimal's default banker's rounding. 0.125
        /// gives "0.12", and 3 over -1.5 gives "-2". If either figure is 0 the result is "-"; a
        /// zero theta would otherwise throw DivideByZeroException.
        /// </summary>
        public string GTRatio
        {
            get
            {
                if (DGamma != 0 && DTheta != 0)
                    return Math.Round((DGamma / DTheta), 2).ToString();
                else
                    return "-";
            }
            set
            {
            }
        }

        public string LongGTRatio
        {
            get
            {
                // The long side follows the same rule: a gamma of 0.6 over a theta of -0.2 gives
                // "-3", and a zero on either side gives "-".
                if (DLongGamma != 0 && DLongTheta != 0)
                    return Math.Round((DLongGamma / DLongTheta), 2).ToString();
                else
                    return "-";
            }
            set
            {
            }
        }

        public string ShortGTRatio
        {
            get
            {
                if (DShortGamma != 0 && DShortTheta != 0)
                    return Math.Round((DShortGamma / DShortTheta), 2).ToString();
                else
                    return "-";
            }
            set
            {
            }
        }

        public decimal QtyPositionDelta
        {
            get
            {
                decimal decValue = 0;
                // A null or unparsable PositionDeltaString leaves decValue at 0.
                decimal.TryParse(PositionDeltaString, out decValue);
    
                return decValue;
            }
            set { }
        }
        private System.Windows.Media.SolidColorBrush _PositionDeltaColor = PositionTrackerView.BG_Par;
        public System.Windows.Media.SolidColorBrush PositionDeltaColor
        {
            get
            {
                return _PositionDeltaColor;
            }
            set
            {
                if (_PositionDeltaColor == value)
                {
                    return;
                }
                _PositionDeltaColor = value;
                Notify("PositionDeltaColor");
            }
        }
        private System.Windows.Media.SolidColorBrush _FPositionDeltaColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FPositionDeltaColor
        {
            get
            {
                return _FPositionDeltaColor;
            }
            set
            {
                if (_FPositionDeltaColor == value)
                {
                    return;
                }
                _FPositionDeltaColor = value;
                Notify("FPositionDeltaColor");
            }
        }
        private bool _PositionDeltaRound;
        public bool PositionDeltaRound
        {
            get { return _PositionDeltaRound; }
            set
            {
                if (_PositionDeltaRound == value)
                    return;
                _PositionDeltaRound = value;
                Notify("PositionDelta");
            }
        }

        /// <summary>
        /// These have private setters. Outside code can read them, but only this class fills them,
        /// through the Update overloads.
        /// </summary>
        public string PositionDeltaString { get; private set; }
        public string PositionGammaString { get; private set; }
        public int SumLongQty { get; private set; }
        public int SumShortQty { get; private set; }
        public int TdOpenQty { get; private set; }
        public int YdOrgQty { get; private set; }
        /// <summary>
        /// PositionSummary hides this with its own settable EstCommission. Code holding a
        /// PositionData reference reads this one.
        /// </summary>
        public decimal EstCommission { get; private set; }
        public decimal YdOrgPnL { get; private set; }
        public string YdOrgPnLString { get; private set; }

        /// <summary>
        /// Parses PositionGammaString, which only the Position overload of Update fills. A row
        /// refreshed only from another row keeps the gamma it had before.
        /// </summary>
        public decimal QtyPositionGamma
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(PositionGammaString, out decValue);

                return decValue;
            }
            set { }
        }
        private System.Windows.Media.SolidColorBrush _DVegaColor = PositionTrackerView.BG_Par;
        public System.Windows.Media.SolidColorBrush DVegaColor
        {
            get
            {
                return _DVegaColor;
            }
            set
            {
                if (_DVegaColor == value)
                {
                    return;
                }
                _DVegaColor = value;
                Notify("DVegaColor");
            }
        }
        private System.Windows.Media.SolidColorBrush _FDVegaColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FDVegaColor
        {
            get
            {
                return _FDVegaColor;
            }
            set
            {
                if (_FDVegaColor == value)
                {
                    return;
                }
                _FDVegaColor = value;
                Notify("FDVegaColor");
            }
        }
        private decimal _DVega;
        /// <summary>
        /// DVega, DVegaRound and DThetaRound raise no notice on change.
        /// </summary>
        public decimal DVega
        {
            get
            {
                return _DVega;
            }
            set
            {
                if (_DVega == value) return;
                _DVega = value;
            }
        }
        private bool _DVegaRound;
        public bool DVegaRound
        {
            get
            {
                return _DVegaRound;
            }
            set
            {
                if (_DVegaRound == value) return;
                _DVegaRound = value;
            }
        }

        private System.Windows.Media.SolidColorBrush _DThetaColor = PositionTrackerView.BG_Par;
        public System.Windows.Media.SolidColorBrush DThetaColor
        {
            get
            {
                return _DThetaColor;
            }
            set
            {
                if (_DThetaColor == value)
                {
                    return;
                }
                _DThetaColor = value;
                Notify("DThetaColor");
            }
        }
        private System.Windows.Media.SolidColorBrush _FDThetaColor = PositionTrackerView.FG_Par;
        public System.Windows.Media.SolidColorBrush FDThetaColor
        {
            get
            {
                return _FDThetaColor;
            }
            set
            {
                if (_FDThetaColor == value)
                {
                    return;
                }
                _FDThetaColor = value;
                Notify("FDThetaColor");
            }
        }
        private decimal _DTheta;
        /// <summary>
        /// GTRatio depends on theta, so this setter notifies it as well as QtyDTheta.
        /// </summary>
        public decimal DTheta
        {
            get
            {
                return _DTheta;
            }
            set
            {
                if (_DTheta == value) return;
                _DTheta = value;
                Notify("QtyDTheta");
                Notify("GTRatio");
            }
        }
        private bool _DThetaRound;
        public bool DThetaRound
        {
            get
            {
                return _DThetaRound;
            }
            set
            {
                if (_DThetaRound == value) return;
                _DThetaRound = value;
            }
        }

        private decimal _DRho;
        public decimal DRho
        {
            get
            {
                return _DRho;
            }
            set
            {
                if (_DRho == value) return;
                _DRho = value;
                Notify("QtyRho");
                Notify("QtyDRho");
            }
        }
        private int _BidVolume;
        public int BidVolume       // Bid Volume(委賣B量)(總委賣量)
        {
            get
            {
                return _BidVolume;
            }
            set
            {
                if (_BidVolume == value)
                {
                    return;
                }
                _BidVolume = value;
                Notify("BidVolume");
            }
        }

        private int _AskVolume;
        public int AskVolume       // Ask Volume(委買S量)(總委買量)
        {
            get
            {
                return _AskVolume;
            }
            set
            {
                if (_AskVolume == value)
                {
                    return;
                }
                _AskVolume = value;
                Notify("AskVolume");
            }
        }
        /// <summary>
        /// The raw strike text from the constructor, or, for an option without one, the text
        /// rebuilt from pos.Strike. Strike exposes the trimmed form.
        /// </summary>
        private string _StrikePrice;
        private string _Month;
        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                if (_Month == value)
                {
                    return;
                }
                _Month = value;
                Notify("Month");
            }
        }
        private decimal _TimeValue;
        private string _PositionCost;
        private string _TradingPrice;

        private int _ColorFuture;

        public bool _IsHedge;
        private decimal _OpenPrice;
        private string _NetPL;
        private string _EndDate;
        private string _HV20;
        private string _BIV;
        private string _SIV;
        private string _PIV;
        private string _MarketValue;
        private string _Theory;
        private string _Future;
        private string _FutureName;
        private string _FutureTradingPrice;
        private string _FutureSettlementPrice;
        private string _FuturePrevSettlementPrice;
        private string _Commission;
        private int _ColorDelta;
        private int _ColorGamma;
        private int _ColorTheta;
        private int _ColorVega;
        private int _ColorRho;
        private int _ColorTrade;
        private int _ColorUpper;
        private int _ColorLower;
        private int _ColorChange;
        private int _ColorValue;
        private int _ColorDayPL;
        private int _ColorOpenPL;
        private int _ColorAvgPrice;
        private bool _IsAnalysis;
        private bool _EnableAnalysis;
        private string _UID;
        private string _StrategyNo;
        private string _Strategy;
        private string _GroupPrice;
        private int _GroupQty;
        /// <summary>
        /// These Visibility fields start at Visibility.Visible, the enum's zero value, until their
        /// setters write them.
        /// </summary>
        private Visibility _ExpanderVisibility;
        private Visibility _ExerciseVisibility1;
        private Visibility _ExerciseVisibility2;
        private Visibility _ExerciseVisibility3;
        private Visibility _ExerciseVisibility4;
        private Visibility _TimeCloseVisibility;
        private string _SecurityName;
        private int _LeftDay;
        private int _FrozenAmount;
        private int _AvailableAmount;
        private int _LongFrozen;
        private int _ShortFrozen;
        private decimal _LongFrozenAmount;
        private decimal _ShortFrozenAmount;
        private int _OpenVolume;
        private int _CloseVolume;
        private string _OpenAmount;
        private string _CloseAmount;
        private string _OpenCost;
        private int _StrikeFrozen;
        private string _StrikeFrozenAmount;
        private int _AbandonFrozen;
        private int _CombLongPosition;
        private int _CombShortPosition;
        private int _CombLongFrozen;
        private int _CombShortFrozen;
        private int _Covered;
        private bool _IsDetail;
        private int _TodayLongQty;
        private int _TodayShortQty;
        private int _TodayQty;
        private int _YdLongQty;
        private int _YdShortQty;
        private decimal _TdBuyAvgPrice;
        private decimal _TdSellAvgPrice;
        private string _TdBuyAvgPriceString;
        private string _TdSellAvgPriceString;
        private decimal _LongAvgPrice;
        private string _LongAvgPriceString;
        private decimal _ShortAvgPrice;
        private string _ShortAvgPriceString;
        private string _OpenPriceString;
        private int _WorkingLong;
        private int _WorkingShort;
        private string _Time;
        private string _Exchange;
        private string _Strike;
        private decimal _InOutValue = decimal.MinValue;
        private string _ProductType;
        private string _SpreadType;
        private string _OptionStyle;
        public int ValueType;
        public int itemCount;
        private string _CloseProfitByDateString;
        private string _CloseProfitByTrade;
        private string _PreMargin;
        private string _FrozenCash;
        private string _CashIn;
        private int _Lock_ExecFrozen;
        private int _LongAvailable;
        private int _ShortAvailable;
        private int _TodayBuyQty;
        private int _TodaySellQty;
        private int _TodayTotalQty;
        private decimal _UsedMargin;
        private string _MarksChg;
        private int _PLTrading;
        private string _MarksMargin;
        private string _IVChg;
        private string _SL;
        private string _TP;
        private string _PLMark;
        public string PLMark
        {
            get
            {
                return _PLMark;
            }
            set
            {
                if (_PLMark == value)
                {
                    return;
                }
                _PLMark = value;
                Notify("PLMark");
            }
        }
        /// <summary>
        /// An auto-property copied as given. The UsedMargin decimal beside it notifies on change,
        /// while this text is refreshed only by the explicit notice in the PositionData overload.
        /// </summary>
        public string UsedMarginString { get; set; }
        public decimal UsedMargin
        {
            get
            {
                return _UsedMargin;
            }
            set
            {
                if (_UsedMargin == value)
                {
                    return;
                }
                _UsedMargin = value;
                Notify("UsedMargin");
            }
        }
        public string MarksChg
        {
            get
            {
                return _MarksChg;
            }
            set
            {
                if (_MarksChg == value)
                {
                    return;
                }
                _MarksChg = value;
                Notify("MarksChg");
            }
        }
        public int PLTrading
        {
            get
            {
                return _PLTrading;
            }
            set
            {
                if (_PLTrading == value)
                {
                    return;
                }
                _PLTrading = value;
                Notify("PLTrading");
            }
        }
        /// <summary>
        /// Follows the same rule as the other money texts: a blank or "-" shows "-", and anything
        /// else is parsed and reformatted, so non-blank text that fails to parse shows zero.
        /// </summary>
        public string MarksMargin
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_MarksMargin) || _MarksMargin == "-")
                    return "-";
                decimal decMarksMargin = 0;
                decimal.TryParse(_MarksMargin, out decMarksMargin);
                if (Common.Detail_int)
                {
                    return decMarksMargin.ToString("N0");
                }
                else
                {
                    return decMarksMargin.ToString("N");
                }
            }
            set
            {
                if (_MarksMargin == value)
                {
                    return;
                }
                _MarksMargin = value;
                Notify("MarksMargin");
            }
        }
        public string IVChg
        {
            get
            {
                return _IVChg;
            }
            set
            {
                if (_IVChg == value)
                {
                    return;
                }
                _IVChg = value;
                Notify("IVChg");
            }
        }
        public string SL
        {
            get
            {
                return _SL;
            }
            set
            {
                if (_SL == value)
                {
                    return;
                }
                _SL = value;
                Notify("SL");
            }
        }
        public string TP
        {
            get
            {
                return _TP;
            }
            set
            {
                if (_TP == value)
                {
                    return;
                }
                _TP = value;
                Notify("TP");
            }
        }
        public string CurrencyToClient
        {
            get
            {
                return _CurrencyToClient;
            }
            set
            {
                if (_CurrencyToClient == value)
                {
                    return;
                }
                _CurrencyToClient = value;
                Notify("CurrencyToClient");
            }
        }
        private string _CurrencyToClient;
        public bool IsDetail
        {
            get
            {
                return _IsDetail;
            }
            set
            {
                if (_IsDetail == value)
                {
                    return;
                }
                _IsDetail = value;
                Notify("IsDetail");
            }
        }
        public string StrategyNo
        {
            get
            {
                return _StrategyNo;
            }
            set
            {
                if (_StrategyNo == value)
                {
                    return;
                }
                _StrategyNo = value;
                Notify("StrategyNo");
            }
        }
        public string Strategy
        {
            get
            {
                return _Strategy;
            }
            set
            {
                if (_Strategy == value)
                {
                    return;
                }
                _Strategy = value;
                Notify("Strategy");
            }
        }
        public int GroupQty
        {
            get
            {
                return _GroupQty;
            }
            set
            {
                if (_GroupQty == value)
                {
                    return;
                }
                _GroupQty = value;
                Notify("GroupQty");
            }
        }
        public string UID
        {
            get
            {
                return _UID;
            }
            set
            {
                if (_UID == value)
                {
                    return;
                }
                _UID = value;
                Notify("UID");
            }
        }
        public string GroupPrice
        {
            get
            {
                return _GroupPrice;
            }
            set
            {
                if (_GroupPrice == value)
                {
                    return;
                }
                _GroupPrice = value;
                Notify("GroupPrice");
            }
        }
        public Visibility ExpanderVisibility
        {
            get
            {
                return _ExpanderVisibility;
            }
            set
            {
                if (_ExpanderVisibility == value)
                {
                    return;
                }
                _ExpanderVisibility = value;
                Notify("ExpanderVisibility");
            }
        }
        public Visibility ExerciseVisibility1
        {
            get
            {
                return _ExerciseVisibility1;
            }
            set
            {
                if (_ExerciseVisibility1 == value)
                {
                    return;
                }
                _ExerciseVisibility1 = value;
                Notify("ExerciseVisibility1");
            }
        }
        public Visibility ExerciseVisibility2
        {
            get
            {
                return _ExerciseVisibility2;
            }
            set
            {
                if (_ExerciseVisibility2 == value)
                {
                    return;
                }
                _ExerciseVisibility2 = value;
                Notify("ExerciseVisibility2");
            }
        }
        public Visibility ExerciseVisibility3
        {
            get
            {
                return _ExerciseVisibility3;
            }
            set
            {
                if (_ExerciseVisibility3 == value)
                {
                    return;
                }
                _ExerciseVisibility3 = value;
                Notify("ExerciseVisibility3");
            }
        }
        public Visibility ExerciseVisibility4
        {
            get
            {
                return _ExerciseVisibility4;
            }
            set
            {
                if (_ExerciseVisibility4 == value)
                {
                    return;
                }
                _ExerciseVisibility4 = value;
                Notify("ExerciseVisibility4");
            }
        }
        public Visibility TimeCloseVisibility
        {
            get
            {
                return _TimeCloseVisibility;
            }
            set
            {
                if (_TimeCloseVisibility == value)
                {
                    return;
                }
                _TimeCloseVisibility = value;
                Notify("TimeCloseVisibility");
            }
        }
        public string SecurityName
        {
            get
            {
                return _SecurityName;
            }
            set
            {
                if (_SecurityName == value)
                {
                    return;
                }
                _SecurityName = value;
                Notify("SecurityName");
            }
        }
        public int LeftDay
        {
            get
            {
                return _LeftDay;
            }
            set
            {
                if (_LeftDay == value)
                {
                    return;
                }
                _LeftDay = value;
                Notify("LeftDay");
            }
        }
        public int LongFrozen
        {
            get
            {
                return _LongFrozen;
            }
            set
            {
                if (_LongFrozen == value)
                {
                    return;
                }
                _LongFrozen = value;
                Notify("LongFrozen");
            }
        }
        public int ShortFrozen
        {
            get
            {
                return _ShortFrozen;
            }
            set
            {
                if (_ShortFrozen == value)
                {
                    return;
                }
                _ShortFrozen = value;
                Notify("ShortFrozen");
            }
        }
        public decimal LongFrozenAmount
        {
            get
            {
                return _LongFrozenAmount;
            }
            set
            {
                if (_LongFrozenAmount == value)
                {
                    return;
                }
                _LongFrozenAmount = value;
                Notify("LongFrozenAmount");
                // This string must match the property name LongFrozenAmountStriing exactly,
                // spelling included.
                Notify("LongFrozenAmountStriing");
            }
        }
        public decimal ShortFrozenAmount
        {
            get
            {
                return _ShortFrozenAmount;
            }
            set
            {
                if (_ShortFrozenAmount == value)
                {
                    return;
                }
                _ShortFrozenAmount = value;
                Notify("ShortFrozenAmount");
                Notify("ShortFrozenAmountString");
            }
        }
        public string LongFrozenAmountStriing
        {
            get
            {
                // decimal.MinValue marks a missing amount and shows as "-".
                if (LongFrozenAmount == decimal.MinValue)
                    return "-";
                if (Common.Detail_int)
                {
                    return LongFrozenAmount.ToString("N0");
                }
                else
                {
                    return LongFrozenAmount.ToString("N");
                }
            }
        }
        public string ShortFrozenAmountString
        {
            get
            {
                if (ShortFrozenAmount == decimal.MinValue)
                    return "-";
                if (Common.Detail_int)
                {
                    return ShortFrozenAmount.ToString("N0");
                }
                else
                {
                    return ShortFrozenAmount.ToString("N");
                }
            }
        }
        public int OpenVolume
        {
            get
            {
                return _OpenVolume;
            }
            set
            {
                if (_OpenVolume == value)
                {
                    return;
                }
                _OpenVolume = value;
                Notify("OpenVolume");
            }
        }
        public int CloseVolume
        {
            get
            {
                return _CloseVolume;
            }
            set
            {
                if (_CloseVolume == value)
                {
                    return;
                }
                _CloseVolume = value;
                Notify("CloseVolume");
            }
        }
        public string OpenAmount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_OpenAmount) || _OpenAmount == "-")
                    return "-";
                decimal decOpenAmount = 0;
                decimal.TryParse(_OpenAmount, out decOpenAmount);
                if (Common.Detail_int)
                {
                    return decOpenAmount.ToString("N0");
                }
                else
                {
                    return decOpenAmount.ToString("N");
                }
            }
            set
            {
                if (_OpenAmount == value)
                {
                    return;
                }
                _OpenAmount = value;
                Notify("OpenAmount");
            }
        }
        public string CloseAmount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CloseAmount) || _CloseAmount == "-")
                    return "-";
                decimal decCloseAmount = 0;
                decimal.TryParse(_CloseAmount, out decCloseAmount);
                if (Common.Detail_int)
                {
                    return decCloseAmount.ToString("N0");
                }
                else
                {
                    return decCloseAmount.ToString("N");
                }
            }
            set
            {
                if (_CloseAmount == value)
                {
                    return;
                }
                _CloseAmount = value;
                Notify("CloseAmount");
            }
        }
        /// <summary>
        /// OpenPL's setter parses this formatted text to compute OpenPLPercent, and this setter
        /// notifies only "OpenCost". A cost set after OpenPL therefore does not refresh the
        /// percent.
        /// </summary>
        public string OpenCost
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_OpenCost) || _OpenCost == "-")
                    return "-";
                decimal decOpenCost = 0;
                decimal.TryParse(_OpenCost, out decOpenCost);
                if (Common.Detail_int)
                {
                    return decOpenCost.ToString("N0");
                }
                else
                {
                    return decOpenCost.ToString("N");
                }
            }
            set
            {
                if (_OpenCost == value)
                {
                    return;
                }
                _OpenCost = value;
                Notify("OpenCost");
            }
        }

        /// <summary>
        /// Sort_OpenAmount parses the formatted text and Sort_OpenCost parses the raw one. Both
        /// give 0 for "-".
        /// </summary>
        public decimal Sort_OpenAmount
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(OpenAmount, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        public decimal Sort_CloseAmount
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(CloseAmount, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        public decimal Sort_OpenCost
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(_OpenCost, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        /// <summary>
        /// Returns the stored text without reformatting, unlike the other money texts. A blank text
        /// shows "-".
        /// </summary>
        public string CloseProfitByDate
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CloseProfitByDateString) || _CloseProfitByDateString == "-")
                    return "-";

                return _CloseProfitByDateString;
            }
            set
            {
                if (_CloseProfitByDateString == value)
                {
                    return;
                }
                _CloseProfitByDateString = value;
                Notify("CloseProfitByDate");
            }
        }
        public string CloseProfitByTrade
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CloseProfitByTrade) || _CloseProfitByTrade == "-")
                    return "-";
                decimal decCloseProfitByTrade = 0;
                decimal.TryParse(_CloseProfitByTrade, out decCloseProfitByTrade);
                // decimal.MinValue marks a missing figure here and shows as 0, not "-".
                if (decCloseProfitByTrade == decimal.MinValue)
                    decCloseProfitByTrade = 0;
                if (Common.Detail_int)
                {
                    return decCloseProfitByTrade.ToString("N0");
                }
                else
                {
                    return decCloseProfitByTrade.ToString("N");
                }
            }
            set
            {
                if (_CloseProfitByTrade == value)
                {
                    return;
                }
                _CloseProfitByTrade = value;
                Notify("CloseProfitByTrade");
            }
        }
        public decimal Sort_CloseProfitByTrade
        {
            get
            {
                decimal decValue = 0;
                // Parses the raw text, so a value marked decimal.MinValue sorts as that minimum
                // while the displayed text shows 0.
                decimal.TryParse(_CloseProfitByTrade, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        /// <summary>
        /// Displayed through Sort_PreMargin. A non-blank text that fails to parse shows as 0.
        /// </summary>
        public string PreMargin
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_PreMargin) || _PreMargin == "-")
                    return "-";

                if (Common.Detail_int)
                {
                    return Sort_PreMargin.ToString("N0");
                }
                else
                {
                    return Sort_PreMargin.ToString("N");
                }
            }
            set
            {
                if (_PreMargin == value)
                {
                    return;
                }
                _PreMargin = value;
                Notify("PreMargin");
            }
        }
        public decimal Sort_PreMargin
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(_PreMargin, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        public string FrozenCash
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_FrozenCash) || _FrozenCash == "-")
                    return "-";

                if (Common.Detail_int)
                {
                    return Sort_FrozenCash.ToString("N0");
                }
                else
                {
                    return Sort_FrozenCash.ToString("N");
                }
            }
            set
            {
                if (_FrozenCash == value)
                {
                    return;
                }
                _FrozenCash = value;
                Notify("FrozenCash");
            }
        }
        public decimal Sort_FrozenCash
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(_FrozenCash, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        public string CashIn
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_CashIn) || _CashIn == "-")
                    return "-";

                if (Common.Detail_int)
                {
                    return Sort_CashIn.ToString("N0");
                }
                else
                {
                    return Sort_CashIn.ToString("N");
                }
            }
            set
            {
                if (_CashIn == value)
                {
                    return;
                }
                _CashIn = value;
                Notify("CashIn");
            }
        }
        public decimal Sort_CashIn
        {
            get
            {
                decimal decValue = 0;
                decimal.TryParse(_CashIn, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        public int StrikeFrozen
        {
            get
            {
                return _StrikeFrozen;
            }
            set
            {
                if (_StrikeFrozen == value)
                {
                    return;
                }
                _StrikeFrozen = value;
                Notify("StrikeFrozen");
            }
        }
        public string StrikeFrozenAmount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_StrikeFrozenAmount) || _StrikeFrozenAmount == "-")
                    return "-";
                decimal decStrikeFrozenAmount = 0;
                decimal.TryParse(_StrikeFrozenAmount, out decStrikeFrozenAmount);
                if (Common.Detail_int)
                {
                    return decStrikeFrozenAmount.ToString("N0");
                }
                else
                {
                    return decStrikeFrozenAmount.ToString("N");
                }
            }
            set
            {
                if (_StrikeFrozenAmount == value)
                {
                    return;
                }
                _StrikeFrozenAmount = value;
                Notify("StrikeFrozenAmount");
            }
        }
        public decimal Sort_StrikeFrozenAmount
        {
            get
            {
                decimal decValue = 0;
                // Parses the formatted text, as Sort_OpenAmount does, so "-" sorts as 0.
                decimal.TryParse(StrikeFrozenAmount, out decValue);
                return decValue;
            }
            set
            {
            }
        }
        public int AbandonFrozen
        {
            get
            {
                return _AbandonFrozen;
            }
            set
            {
                if (_AbandonFrozen == value)
                {
                    return;
                }
                _AbandonFrozen = value;
                Notify("AbandonFrozen");
            }
        }
        public int CombLongPosition
        {
            get
            {
                return _CombLongPosition;
            }
            set
            {
                if (_CombLongPosition == value)
                {
                    return;
                }
                _CombLongPosition = value;
                Notify("CombLongPosition");
            }
        }
        public int CombShortPosition
        {
            get
            {
                return _CombShortPosition;
            }
            set
            {
                if (_CombShortPosition == value)
                {
                    return;
                }
                _CombShortPosition = value;
                Notify("CombShortPosition");
            }
        }
        public int CombLongFrozen
        {
            get
            {
                return _CombLongFrozen;
            }
            set
            {
                if (_CombLongFrozen == value)
                {
                    return;
                }
                _CombLongFrozen = value;
                Notify("CombLongFrozen");
            }
        }
        public int CombShortFrozen
        {
            get
            {
                return _CombShortFrozen;
            }
            set
            {
                if (_CombShortFrozen == value)
                {
                    return;
                }
                _CombShortFrozen = value;
                Notify("CombShortFrozen");
            }
        }
        public int Covered
        {
            get
            {
                return _Covered;
            }
            set
            {
                if (_Covered == value)
                {
                    return;
                }
                _Covered = value;
                Notify("Covered");
            }
        }
        public int TodayLongQty
        {
            get
            {
                return _TodayLongQty;
            }
            set
            {
                if (_TodayLongQty == value)
                {
                    return;
                }
                _TodayLongQty = value;
                Notify("TodayLongQty");
            }
        }
        public int TodayShortQty
        {
            get
            {
                return _TodayShortQty;
            }
            set
            {
                if (_TodayShortQty == value)
                {
                    return;
                }
                _TodayShortQty = value;
                Notify("TodayShortQty");
            }
        }
        public int TodayQty
        {
            get
            {
                return _TodayQty;
            }
            set
            {
                if (_TodayQty == value)
                {
                    return;
                }
                _TodayQty = value;
                Notify("TodayQty");
            }
        }
        public int YdLongQty
        {
            get
            {
                return _YdLongQty;
            }
            set
            {
                if (_YdLongQty == value)
                {
                    return;
                }
                _YdLongQty = value;
                Notify("YdLongQty");
            }
        }
        public int YdShortQty
        {
            get
            {
                return _YdShortQty;
            }
            set
            {
                if (_YdShortQty == value)
                {
                    return;
                }
                _YdShortQty = value;
                Notify("YdShortQty");
            }
        }
        public decimal TdBuyAvgPrice
        {
            get
            {
                return _TdBuyAvgPrice;
            }
            set
            {
                if (_TdBuyAvgPrice == value)
                {
                    return;
                }
                _TdBuyAvgPrice = value;
                // Changing either average price reruns CalcTdProfit. TdBuyAvgPrice raises no
                // notice for its own name.
                CalcTdProfit();
            }
        }
        public string TdBuyAvgPriceString
        {
            get
            {
                return _TdBuyAvgPriceString;
            }
            set
            {
                if (_TdBuyAvgPriceString == value)
                {
                    return;
                }
                _TdBuyAvgPriceString = value;
                Notify("TdBuyAvgPriceString");
            }
        }
        public decimal TdSellAvgPrice
        {
            get
            {
                return _TdSellAvgPrice;
            }
            set
            {
                if (_TdSellAvgPrice == value)
                {
                    return;
                }
                _TdSellAvgPrice = value;
                // TdSellAvgPrice notifies its text's name rather than its own, then reruns
                // CalcTdProfit.
                Notify("TdSellAvgPriceString");
                CalcTdProfit();
            }
        }
        public string TdSellAvgPriceString
        {
            get
            {
                return _TdSellAvgPriceString;
            }
            set
            {
                if (_TdSellAvgPriceString == value)
                {
                    return;
                }
                _TdSellAvgPriceString = value;
                Notify("TdSellAvgPriceString");
            }
        }

        public decimal LongAvgPrice
        {
            get
            {
                return _LongAvgPrice;
            }
            set
            {
                if (_LongAvgPrice == value)
                {
                    return;
                }
                _LongAvgPrice = value;
                // LongAvgPriceString is notified too, although that text is stored separately and
                // not derived from this value.
                Notify("LongAvgPrice");
                Notify("LongAvgPriceString");
            }
        }
        public string LongAvgPriceString
        {
            get
            {
                return _LongAvgPriceString;
            }
            set
            {
                if (_LongAvgPriceString == value)
                {
                    return;
                }
                _LongAvgPriceString = value;
                Notify("LongAvgPriceString");
            }
        }
        public decimal ShortAvgPrice
        {
            get
            {
                return _ShortAvgPrice;
            }
            set
            {
                if (_ShortAvgPrice == value)
                {
                    return;
                }
                _ShortAvgPrice = value;
                Notify("ShortAvgPrice");
                Notify("ShortAvgPriceString");
            }
        }
        public string ShortAvgPriceString
        {
            get
            {
                return _ShortAvgPriceString;
            }
            set
            {
                if (_ShortAvgPriceString == value)
                {
                    return;
                }
                _ShortAvgPriceString = value;
                Notify("ShortAvgPriceString");
            }
        }
        public string OpenPriceString
        {
            get
            {
                return _OpenPriceString;
            }
            set
            {
                if (_OpenPriceString == value)
                {
                    return;
                }
                _OpenPriceString = value;
                Notify("OpenPriceString");
            }
        }
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                if (_Exchange == value)
                {
                    return;
                }
                _Exchange = value;
                Notify("Exchange");
            }
        }
        public string ProductType
        {
            get
            {
                return _ProductType;
            }
            set
            {
                if (_ProductType == value)
                {
                    return;
                }
                _ProductType = value;
                Notify("ProductType");
            }
        }
        public string SpreadType
        {
            get
            {
                return _SpreadType;
            }
            set
            {
                if (_SpreadType == value)
                {
                    return;
                }
                _SpreadType = value;
                Notify("SpreadType");
            }
        }
        public string Strike
        {
            get
            {
                return _Strike;
            }
            set
            {
                if (_Strike == value)
                {
                    return;
                }
                _Strike = value;
                Notify("Strike");
            }
        }

        /// <summary>
        /// The default decimal.MinValue shows as "-" until a value is set.
        /// </summary>
        public decimal InOutValue
        {
            get
            {
                return _InOutValue;
            }
            set
            {
                if (_InOutValue == value)
                {
                    return;
                }
                _InOutValue = value;
                Notify("InOutValue");
                Notify("InOutValueString");
            }
        }

        public string InOutValueString
        {
            get
            {
                if (InOutValue == decimal.MinValue)
                    return "-";
                if (Common.Detail_int)
                {
                    return InOutValue.ToString("N0");
                }
                else
                {
                    return InOutValue.ToString("N");
                }
            }
            set
            {
            }
        }
        public int Lock_ExecFrozen
        {
            get
            {
                return _Lock_ExecFrozen;
            }
            set
            {
                if (_Lock_ExecFrozen == value)
                {
                    return;
                }
                _Lock_ExecFrozen = value;
                Notify("Lock_ExecFrozen");
            }
        }
        public int TodayBuyQty
        {
            get
            {
                return _TodayBuyQty;
            }
            set
            {
                if (_TodayBuyQty == value)
                {
                    return;
                }
                // The notice comes before the recalculation, so a bound quantity updates even when
                // CalcTdProfit returns early or fails.
                _TodayBuyQty = value;
                Notify("TodayBuyQty");
                CalcTdProfit();
            }
        }
        public int TodaySellQty
        {
            get
            {
                return _TodaySellQty;
            }
            set
            {
                if (_TodaySellQty == value)
                {
                    return;
                }
                _TodaySellQty = value;
                Notify("TodaySellQty");
                CalcTdProfit();
            }
        }
        /// <summary>
        /// Filled by the Update overloads as today's buys plus today's sells.
        /// </summary>
        public int TodayTotalQty
        {
            get
            {
                return _TodayTotalQty;
            }
            set
            {
                if (_TodayTotalQty == value)
                {
                    return;
                }
                _TodayTotalQty = value;
                Notify("TodayTotalQty");
            }
        }
        public string OptionStyle
        {
            get
            {
                return _OptionStyle;
            }
            set
            {
                if (_OptionStyle == value)
                {
                    return;
                }
                _OptionStyle = value;
                Notify("OptionStyle");
            }
        }
    }
}
