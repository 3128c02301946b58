/*
 * Backs the panel that shows the underlying quote of an option chain. Assigning Symbol
 * unsubscribes the old symbol. It then subscribes live quotes, greeks and a user-defined HV/IV
 * feed, or, in snapshot mode, asks for snapshot quotes and greeks on the parent's snapshot date.
 * Quote-service events reach the handlers attached by SetServiceEvents. Each handler drops data
 * for any symbol or key other than the current one and copies the fields into bindable properties
 * that notify the view. Changes to ChangeLong, PreIVLong and YClosedPriceLong each recompute SD,
 * and the HOT conversion leaves IsHOT set for later ConvertToHOT calls.
 */
using System;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;

namespace OptionChains.ViewModels
{
    public class TargetQuoteViewModel : BindableBase
    {
        /// <summary>
        /// The Symbol setter dereferences parent and view.parent, so both must be assigned before
        /// Symbol is first set. The handlers also use view.parent for the snapshot date and the
        /// shared last-price dictionary.
        /// </summary>
        public Views.OptionChainsView parent;
        public Views.TargetQuoteView view;

        /// <summary>
        /// A fixed per-instance id appended to the user-defined subscription key. Two panels on the
        /// same symbol get distinct keys, and SubSymbol and UnSubSymbol build the same key from it.
        /// </summary>
        private Guid guid = Guid.NewGuid();

        private bool _SyncSymbol;
        private string _Symbol;
        private string _RealSymbol;

        private decimal _TradingPrice;
        private string _TradingPriceString;
        private string _TradingPriceChange;

        private string _Change = "";
        /// <summary>
        /// long.MinValue is the "not received yet" marker, like _PreIVLong and _YClosedPriceLong
        /// below. CalcSD shows "-" until all three hold real values.
        /// </summary>
        private long _ChangeLong = long.MinValue;
        private string _ChangePercent = "";

        private string _BidString;
        private string _AskString;
        private int _BidVolume;
        private int _AskVolume;

        private string _HighString;
        private string _LowString;

        private string _HV_W4String;
        private string _HV_W8String;
        private string _HV_W13String;
        private string _HV_W26String;
        private string _IV_30String;
        private string _IV_60String;
        private string _IV_90String;

        private int _Position_Underlying;
        private int _Available_Underlying;
        private int _Position_SIM_Underlying;

        private string _IV = "";
        private string _IVChangeString = "";
        private long _PreIVLong = long.MinValue;

        private string _IVChange = "";
        private string _IVChangePercent = "";

        private string _HV_30String;
        private string _HV_60String;
        private string _HV_90String;

        private long _YClosedPriceLong = long.MinValue;

        private string _SD;

        /// <summary>
        /// Number of decimals CalcSD uses for SD; 2 gives the format "{0:F2}".
        /// </summary>
        private int frac_IV = 2;

        /// <summary>
        /// ColorTrade is 0 for neutral, 1 when Change contains ▲ and 2 when it contains ▼.
        /// ColorTrade2 takes the flag returned by Util.GetPriceChangeStringAndColor.
        /// </summary>
        private int _ColorTrade;
        private int _ColorTrade2;
        private int _ColorIV;
        private int _ColorIVChangeString;

        /// <summary>
        /// 0 for a plain symbol, 1 for a HOT alias, 2 for a HOT2 alias. ConvertFromHOT writes it
        /// and ConvertToHOT reads it, so it reflects the last symbol that was converted.
        /// </summary>
        private int IsHOT = 0;

        /// <summary>
        /// Key of the current user-defined subscription, empty until SubSymbol succeeds.
        /// OnUserDefineData accepts only data under this key. UnSubSymbol builds the key again from
        /// the symbol and guid and does not clear this field.
        /// </summary>
        string ud_quote_sub_key = "";

        public bool SyncSymbol
        {
            get { return _SyncSymbol; }
            set { SetProperty(ref _SyncSymbol, value); }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                // The equality check stops a repeated assignment from unsubscribing and
                // resubscribing the same symbol.
                if (_Symbol == value)
                    return;

                // Runs before SetProperty because it needs the old symbol. A null or empty old
                // symbol is skipped inside UnSubSymbol. This live unsubscribe also runs in
                // snapshot mode.
                UnSubSymbol(_Symbol);

                SetProperty(ref _Symbol, value);
                // Live subscription only outside snapshot mode; SubSymbol itself ignores an empty
                // symbol.
                if (view.parent.isSnapShot == false)
                {
                    SubSymbol(_Symbol);
                }

                // Snapshot requests need a non-empty symbol and use the parent's SnapShotDate. The
                // snapshot handler later checks that date again.
                if (view.parent.isSnapShot == true && !string.IsNullOrEmpty(_Symbol))
                {
                    OptionChainsModule.QuoteService.SubSnapshotSymbol(_Symbol, view.parent.SnapShotDate);
                    OptionChainsModule.QuoteService.SubSnapshotGreeks(_Symbol, view.parent.SnapShotDate);
                }

                // The HOT conversion must run after the subscriptions, because it also records
                // IsHOT, and ConvertToHOT depends on that value later. A null symbol stays null.
                RealSymbol = ConvertFromHOT(_Symbol);

                // Refreshes the real and simulated underlying position quantities through the view
                // model of the parent's target-quote view.
                parent.tQuoteView.viewModel.UpdateUnderlyingPositionQty();
                parent.tQuoteView.viewModel.UpdateUnderlyingSIMPositionQty();

                // Clearing the symbol skips the greeks summary refresh and leaves
                // parent.target_symbol at its previous value.
                if (string.IsNullOrEmpty(_Symbol) == false)
                {
                    parent.UpdateSummaryPositionGreeks(false);
                }

                if (string.IsNullOrEmpty(_Symbol) == false)
                {
                    parent.target_symbol = _Symbol;
                    OptionChainsModule.CommonLogs.Debug(this, "target_symbol=" + parent.target_symbol);
                }
            }
        }
        /// <summary>
        /// The resolved contract for Symbol: the HotMonth or HotMonth2 value for a HOT or HOT2
        /// alias, otherwise the symbol itself.
        /// </summary>
        public string RealSymbol
        {
            get { return _RealSymbol; }
            set
            {
                if (_RealSymbol == value)
                    return;

                SetProperty(ref _RealSymbol, value);
            }
        }
        public decimal TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (_TradingPrice == value)
                    return;

                SetProperty(ref _TradingPrice, value);
            }
        }
        public string TradingPriceString
        {
            get { return _TradingPriceString; }
            set
            {
                if (_TradingPriceString == value)
                    return;

                SetProperty(ref _TradingPriceString, value);
            }
        }
        /// <summary>
        /// Tick-direction text from the last live price comparison. Snapshot quotes clear it.
        /// </summary>
        public string TradingPriceChange
        {
            get { return _TradingPriceChange; }
            set
            {
                if (_TradingPriceChange == value)
                    return;

                SetProperty(ref _TradingPriceChange, value);
            }
        }

        public string Change
        {
            get { return _Change; }
            set
            {
                if (_Change == value)
                    return;

                SetProperty(ref _Change, value);
            }
        }
        /// <summary>
        /// CalcSD runs only on a real change because of the equality check. A new quote sets
        /// ChangeLong and then YClosedPriceLong, so SD can be recomputed twice for one quote.
        /// </summary>
        public long ChangeLong
        {
            get { return _ChangeLong; }
            set
            {
                if (_ChangeLong == value)
                    return;

                SetProperty(ref _ChangeLong, value);
                CalcSD();
            }
        }
        public string ChangePercent
        {
            get { return _ChangePercent; }
            set
            {
                if (_ChangePercent == value)
                    return;

                SetProperty(ref _ChangePercent, value);
            }
        }

        public string BidString
        {
            get { return _BidString; }
            set
            {
                if (_BidString == value)
                    return;

                SetProperty(ref _BidString, value);
            }
        }
        public string AskString
        {
            get { return _AskString; }
            set
            {
                if (_AskString == value)
                    return;

                SetProperty(ref _AskString, value);
            }
        }
        public int BidVolume
        {
            get { return _BidVolume; }
            set
            {
                if (_BidVolume == value)
                    return;

                SetProperty(ref _BidVolume, value);
            }
        }
        public int AskVolume
        {
            get { return _AskVolume; }
            set
            {
                if (_AskVolume == value)
                    return;

                SetProperty(ref _AskVolume, value);
            }
        }

        public string HighString
        {
            get { return _HighString; }
            set
            {
                if (_HighString == value)
                    return;

                SetProperty(ref _HighString, value);
            }
        }
        public string LowString
        {
            get { return _LowString; }
            set
            {
                if (_LowString == value)
                    return;

                SetProperty(ref _LowString, value);
            }
        }

        public string HV_W4String
        {
            get { return _HV_W4String; }
            set
            {
                if (_HV_W4String == value)
                    return;

                SetProperty(ref _HV_W4String, value);
            }
        }

        public string HV_W8String
        {
            get { return _HV_W8String; }
            set
            {
                if (_HV_W8String == value)
                    return;

                SetProperty(ref _HV_W8String, value);
            }
        }

        public string HV_W13String
        {
            get { return _HV_W13String; }
            set
            {
                if (_HV_W13String == value)
                    return;

                SetProperty(ref _HV_W13String, value);
            }
        }

        public string HV_W26String
        {
            get { return _HV_W26String; }
            set
            {
                if (_HV_W26String == value)
                    return;

                SetProperty(ref _HV_W26String, value);
            }
        }

        public string IV_30String
        {
            get { return _IV_30String; }
            set
            {
                if (_IV_30String == value)
                    return;

                SetProperty(ref _IV_30String, value);
            }
        }

        public string IV_60String
        {
            get { return _IV_60String; }
            set
            {
                if (_IV_60String == value)
                    return;

                SetProperty(ref _IV_60String, value);
            }
        }

        public string IV_90String
        {
            get { return _IV_90String; }
            set
            {
                if (_IV_90String == value)
                    return;

                SetProperty(ref _IV_90String, value);
            }
        }

        public int Position_Underlying
        {
            get { return _Position_Underlying; }
            set
            {
                if (_Position_Underlying == value)
                    return;

                SetProperty(ref _Position_Underlying, value);
            }
        }

        public int Available_Underlying
        {
            get { return _Available_Underlying; }
            set
            {
                if (_Available_Underlying == value)
                    return;

                SetProperty(ref _Available_Underlying, value);
            }
        }

        public int Position_SIM_Underlying
        {
            get { return _Position_SIM_Underlying; }
            set
            {
                if (_Position_SIM_Underlying == value)
                    return;

                SetProperty(ref _Position_SIM_Underlying, value);
            }
        }

        public string IV
        {
            get { return _IV; }
            set
            {
                if (_IV == value)
                    return;

                SetProperty(ref _IV, value);
            }
        }
        public string IVChangeString
        {
            get { return _IVChangeString; }
            set
            {
                if (_IVChangeString == value)
                    return;

                SetProperty(ref _IVChangeString, value);
            }
        }
        /// <summary>
        /// Prior IV as a fixed-point long. While it stays long.MinValue, SD stays "-".
        /// </summary>
        public long PreIVLong
        {
            get { return _PreIVLong; }
            set
            {
                if (_PreIVLong == value)
                    return;

                SetProperty(ref _PreIVLong, value);
                CalcSD();
            }
        }

        public string IVChange
        {
            get { return _IVChange; }
            set
            {
                if (_IVChange == value)
                    return;

                SetProperty(ref _IVChange, value);
            }
        }
        public string IVChangePercent
        {
            get { return _IVChangePercent; }
            set
            {
                if (_IVChangePercent == value)
                    return;

                SetProperty(ref _IVChangePercent, value);
            }
        }

        public string HV_30String
        {
            get { return _HV_30String; }
            set
            {
                if (_HV_30String == value)
                    return;

                SetProperty(ref _HV_30String, value);
            }
        }

        public string HV_60String
        {
            get { return _HV_60String; }
            set
            {
                if (_HV_60String == value)
                    return;

                SetProperty(ref _HV_60String, value);
            }
        }

        public string HV_90String
        {
            get { return _HV_90String; }
            set
            {
                if (_HV_90String == value)
                    return;

                SetProperty(ref _HV_90String, value);
            }
        }

        public long YClosedPriceLong
        {
            get { return _YClosedPriceLong; }
            set
            {
                if (_YClosedPriceLong == value)
                    return;

                SetProperty(ref _YClosedPriceLong, value);
                CalcSD();
            }
        }

        /// <summary>
        /// Text result of CalcSD: the day's change in daily standard deviations, or "-" when it
        /// can't be computed.
        /// </summary>
        public string SD
        {
            get { return _SD; }
            set
            {
                if (_SD == value)
                    return;

                SetProperty(ref _SD, value);
            }
        }

        public int ColorTrade
        {
            get { return _ColorTrade; }
            set
            {
                if (_ColorTrade == value)
                    return;

                SetProperty(ref _ColorTrade, value);
            }
        }
        public int ColorTrade2
        {
            get { return _ColorTrade2; }
            set
            {
                if (_ColorTrade2 == value)
                    return;

                SetProperty(ref _ColorTrade2, value);
            }
        }

        public int ColorIV
        {
            get { return _ColorIV; }
            set
            {
                if (_ColorIV == value)
                    return;

                SetProperty(ref _ColorIV, value);
            }
        }
        public int ColorIVChangeString
        {
            get { return _ColorIVChangeString; }
            set
            {
                if (_ColorIVChangeString == value)
                    return;

                SetProperty(ref _ColorIVChangeString, value);
            }
        }

        /// <summary>
        /// Each call adds every handler again, so calling it twice without UnSetServiceEvents
        /// delivers each event twice.
        /// </summary>
        public void SetServiceEvents()
        {
            OptionChainsModule.QuoteService.OnInitialized += OnInitialized;
            OptionChainsModule.QuoteService.OnQuoteData += OnQuoteData;
            OptionChainsModule.QuoteService.OnUserDefineData += OnUserDefineData;
            OptionChainsModule.QuoteService.OnSnapshotQuoteData += QuoteService_OnSnapshotQuoteData;
            OptionChainsModule.QuoteService.OnSnapshotGreeksData += QuoteService_OnSnapshotGreeksData;
        }

        public void UnSetServiceEvents()
        {
            OptionChainsModule.QuoteService.OnInitialized -= OnInitialized;
            OptionChainsModule.QuoteService.OnQuoteData -= OnQuoteData;
            OptionChainsModule.QuoteService.OnUserDefineData -= OnUserDefineData;
            OptionChainsModule.QuoteService.OnSnapshotQuoteData -= QuoteService_OnSnapshotQuoteData;
            OptionChainsModule.QuoteService.OnSnapshotGreeksData -= QuoteService_OnSnapshotGreeksData;
        }

        protected void OnInitialized()
        {
        }

        /// <summary>
        /// Ignores snapshots for other symbols or for dates other than the parent's current
        /// snapshot date. Replies for an older request are dropped this way.
        /// </summary>
        private void QuoteService_OnSnapshotQuoteData(string symbol, string date, QuoteData quote)
        {
            if (symbol != this.Symbol)
                return;

            if (date != view.parent.SnapShotDate)
                return;

            // A snapshot has no previous live tick to compare with, so the tick-change text is
            // cleared, not left stale.
            TradingPriceChange = "";

            TradingPriceString = quote.TradingPriceString;

            BidString = quote.BidString;
            AskString = quote.AskString;
            BidVolume = quote.BidVolume;
            AskVolume = quote.AskVolume;

            HighString = quote.HighPriceString;
            LowString = quote.LowPriceString;

            Change = quote.ChangeString;
            ChangeLong = quote.Change;

            // The quote's percent string is not used for snapshots; "(-)" is shown instead.
            ChangePercent = "(-)";

            YClosedPriceLong = quote.YClosedPrice;

            // The change arrow decides the color. For example, "▲1.25" gives 1, "▼0.50" gives 2,
            // and empty or arrowless text gives 0.
            if (string.IsNullOrEmpty(Change))
                ColorTrade = 0;
            else if (Change.IndexOf("▲") >= 0)
                ColorTrade = 1;
            else if (Change.IndexOf("▼") >= 0)
                ColorTrade = 2;
            else
                ColorTrade = 0;
        }

        private void OnQuoteData(string symbol, QuoteData quote)
        {
            if (symbol != this.Symbol)
                return;

            TradingPriceString = quote.TradingPriceString;

            BidString = quote.BidString;
            AskString = quote.AskString;
            BidVolume = quote.BidVolume;
            AskVolume = quote.AskVolume;

            HighString = quote.HighPriceString;
            LowString = quote.LowPriceString;

            Change = quote.ChangeString;
            ChangeLong = quote.Change;

            // Wraps the service's percent text in parentheses, so a value P is shown as "(P)".
            ChangePercent = "(" + quote.ChangePercentString + ")";

            YClosedPriceLong = quote.YClosedPrice;

            if (string.IsNullOrEmpty(Change))
                ColorTrade = 0;
            else if (Change.IndexOf("▲") >= 0)
                ColorTrade = 1;
            else if (Change.IndexOf("▼") >= 0)
                ColorTrade = 2;
            else
                ColorTrade = 0;


            // Compares this price with the previous price for the same symbol, kept in the parent
            // view's dictionary. If there is no entry, TryGetValue sets oldTradingPriceString to
            // null.
            string newTradingPriceString = quote.TradingPriceString;
            string oldTradingPriceString = "";
            view.parent.dict_symbol_tradingPriceString.TryGetValue(quote.Symbol, out oldTradingPriceString);

            int priceFlag = 0;
            string priceChange = "";
            Util.GetPriceChangeStringAndColor(oldTradingPriceString, newTradingPriceString, ref priceChange, ref priceFlag);

            // A negative flag keeps the previous TradingPriceChange and ColorTrade2.
            if (priceFlag >= 0)
            {
                TradingPriceChange = priceChange;
                ColorTrade2 = priceFlag;
            }

            // Stored only after the comparison. Writing it first would make the old and new prices
            // always equal.
            view.parent.dict_symbol_tradingPriceString[quote.Symbol] = quote.TradingPriceString;
        }

        private void QuoteService_OnSnapshotGreeksData(string arg1, string arg2, GreeksData arg3)
        {
        }

        /// <summary>
        /// Computes how many daily standard deviations today's change is, where one daily deviation
        /// is close times IV divided by the square root of 365. The inputs are fixed-point longs
        /// scaled by 10^10.
        /// </summary>
        private void CalcSD()
        {
            if (ChangeLong != long.MinValue &&
                YClosedPriceLong != long.MinValue &&
                PreIVLong != long.MinValue)
            {
                // Example: ChangeLong 2×10^10 gives 2.0, YClosedPriceLong 100×10^10 gives 100 and
                // PreIVLong 2×10^9 gives 0.2. The daily deviation is 100×0.2/19.105 ≈ 1.0468, so
                // SD = 2/1.0468 ≈ 1.9105, shown as "1.91".
                decimal DChangeLong = (decimal)ChangeLong / 10000000000;
                decimal DYClosedPriceLong = (decimal)YClosedPriceLong / 10000000000;
                decimal DIV = (decimal)PreIVLong / 10000000000;

                // A zero close or zero IV would divide by zero, so "-" is shown instead.
                if (DYClosedPriceLong * DIV == 0)
                {
                    SD = "-";
                }
                else
                {
                    // Math.Sqrt works in double; its result is cast to decimal so the whole
                    // calculation stays in decimal.
                    decimal ss = DChangeLong / (((DYClosedPriceLong * DIV) / (decimal)Math.Sqrt(365.0)));
                    SD = string.Format("{0:F" + frac_IV.ToString() + "}", ss);
                }
            }
            else
            {
                // Any input still at long.MinValue means not all data has arrived.
                SD = "-";
            }
        }

        /// <summary>
        /// Matches on the per-instance key rather than the symbol, so only this panel's
        /// user-defined feed is accepted. RTHV1–3 fill the HV 30/60/90 properties and GVX1–3 fill
        /// the IV 30/60/90 properties, in order.
        /// </summary>
        private void OnUserDefineData(string symbol, UserDefineData quote)
        {
            if (symbol != ud_quote_sub_key)
                return;

            HV_30String = quote.RTHV1String.ToString();
            HV_60String = quote.RTHV2String.ToString();
            HV_90String = quote.RTHV3String.ToString();

            IV_30String = quote.GVX1String;
            IV_60String = quote.GVX2String;
            IV_90String = quote.GVX3String;
        }

        /// <summary>
        /// Subscribes the live quote, the greeks with an empty second argument, and a user-defined
        /// HV/IV expression. For symbol S the key is "UD.AEQ.S.&lt;guid&gt;". A null or empty
        /// symbol subscribes nothing and leaves ud_quote_sub_key unchanged.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return;

            OptionChainsModule.QuoteService.SubSymbol(symbol);
            OptionChainsModule.QuoteService.SubGreeks(symbol, "");

            string ud_expression = "TargetSymbol=" + symbol + ";IVAge=1,30,60,90;RTHV=1,30,60,90";
            ud_quote_sub_key = "UD.AEQ." + symbol + "." + guid.ToString();
            OptionChainsModule.QuoteService.SubUserDefine(ud_quote_sub_key, ud_expression);
        }

        /// <summary>
        /// Reverses SubSymbol with the same quote, greeks, key and expression values so the service
        /// can match the earlier subscription. Null or empty does nothing.
        /// </summary>
        public void UnSubSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return;

            OptionChainsModule.QuoteService.UnSubSymbol(symbol);
            OptionChainsModule.QuoteService.UnSubGreeks(symbol, "");
            string ud_expression = "TargetSymbol=" + symbol + ";IVAge=1,30,60,90;RTHV=1,30,60,90";
            OptionChainsModule.QuoteService.UnSubUserDefine("UD.AEQ." + symbol + "." + guid.ToString(), ud_expression);
        }

        /// <summary>
        /// Resolves a rolling front-month alias to a concrete contract. The symbol is split on
        /// dots, and a fifth segment of "HOT" or "HOT2" is replaced by the instrument's HotMonth or
        /// HotMonth2. IsHOT is reset to 0 on every call, so it always describes the last symbol
        /// converted. Symbols with fewer than five segments, and null, are returned unchanged.
        /// </summary>
        private string ConvertFromHOT(string strSymbol)
        {
            string strResult = strSymbol;
            IsHOT = 0;
            string[] idx = (strSymbol ?? "").Split('.');
            if (idx.Length > 4)
            {
                if (idx[4] == "HOT")
                {
                    IsHOT = 1;
                    // The result is the HotMonth value as a whole, not the original symbol with
                    // one segment swapped.
                    strResult = Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (idx[4] == "HOT2")
                {
                    IsHOT = 2;
                    strResult = Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }
            return strResult;
        }

        /// <summary>
        /// Turns a concrete contract back into its alias using IsHOT from the last ConvertFromHOT,
        /// so the result depends on the current Symbol. With IsHOT 0, or fewer than five segments,
        /// the input is returned unchanged.
        /// </summary>
        public string ConvertToHOT(string strSymbol)
        {
            string strResult = strSymbol;
            if (IsHOT > 0)
            {
                string[] idx = strResult.Split('.');
                if (idx.Length > 4)
                {
                    // Example: with IsHOT 1, "X.Y.Z.W.M1" takes "M1" as the month and becomes
                    // "X.Y.Z.W.HOT".
                    string tmp_contractmonth = idx[4];
                    if (IsHOT == 1)
                    {
                        // string.Replace swaps every occurrence of "." plus the month in the
                        // symbol, not just the fifth segment.
                        strResult = strResult.Replace("." + tmp_contractmonth, ".HOT");
                    }
                    else if (IsHOT == 2)
                    {
                        strResult = strResult.Replace("." + tmp_contractmonth, ".HOT2");
                    }
                }
            }
            return strResult;
        }
    }
}
