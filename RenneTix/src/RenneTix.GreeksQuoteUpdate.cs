/*
 * Copies one option-analytics update into a GreeksData record in place and rebuilds the columns
 * derived from it. The work relies on state held elsewhere in the partial class: list_PyIndex
 * names extra index fields, GreeksMultiple100 picks the display base for a few IV fields, the
 * frac_ fields set each figure's precision, and _logManager receives every caught exception. Each
 * value goes from quote to a raw field on gd and then to a display string. The derived pass
 * afterwards reads those fields and strings, including ones left by earlier calls, so results
 * depend on what earlier calls left on gd.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Xml.XPath;
using System.Runtime.Remoting.Messaging;
using Newtonsoft.Json;
using Prism.Events;
using CommonServiceLocator;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCQuoteWrapperAPILib;
using TCoreAPI;

namespace RenneTix
{
    public partial class RenneTix : IQuoteService, ISymbolInfoService
    {
        /// <summary>
        /// Copies the option analytics in quote into gd, setting each raw value and its display
        /// string. When bUpdAll is true it refreshes every known field plus every entry of
        /// list_PyIndex. Otherwise it refreshes only the fields named in list_strModified. Derived
        /// values such as skews, day-over-day changes and weight-scaled straddles are computed
        /// after the loop, and only when one of their inputs was refreshed in this call.
        /// </summary>
        protected void UpdateGreeksQuote(OptionGreeks quote, GreeksData gd, List<string> list_strModified, bool bUpdAll)
        {
            // Each flag marks a derived value whose inputs changed in this pass. The flags are
            // read only after the loop, so the derived values see every field updated in the same
            // call no matter what order the fields arrive in.
            bool bUpdStraddle = false;
            // Set only by YStraddle and StraddleWeight. It gates the previous-day straddle dollar
            // string and, together with bUpdStraddle, the straddle change block.
            bool bUpdYstraddle = false;
            // Set only by ATV. Besides the ATV dollar string it also gates the ATV change block,
            // so a new ATV on its own is enough to recompute that change.
            bool bUpdStraDollar = false;
            // Set only by YATV. It refreshes YATVDollarString and, like bUpdStraDollar, can start
            // the ATV change block on its own.
            bool bUpdYstraDollar = false;
            // Set by Calld and by Volatility, and read only by the call skew change block, which
            // compares CSkewString with YCSkewString.
            bool bUpdPPSkew = false;
            // Set by Putd and by Volatility, and read only by the put skew change block, which
            // compares PSkewString with YPSkewString.
            bool bUpdCPSkew = false;
            // For the C0_ and E0_ families each flag is set by its matching side. C0_Calld sets
            // this flag, C0_Putd sets bUpdC0PPSkew, and the E0_ pair works the same way.
            bool bUpdC0CPSkew = false;
            bool bUpdC0PPSkew = false;
            bool bUpdE0CPSkew = false;
            bool bUpdE0PPSkew = false;
            // Set by YCalld, PreImpVol and Volatility. Besides recomputing YCSkew it is the second
            // trigger of the call skew change block.
            bool bUpdYCPSkew = false;
            // Set by YPutd, PreImpVol and Volatility. Besides recomputing YPSkew it is the second
            // trigger of the put skew change block.
            bool bUpdYPPSkew = false;
            // Set only by PreImpVol and Volatility, whose display strings the Volatility change is
            // parsed from.
            bool bUpdVolChange = false;
            // Set by ImpVol, YCloseImpVol and PreImpVol. The ImpVol change can be measured against
            // either reference, depending on a per-symbol setting, so a change in any of the three
            // must trigger it.
            bool bUpdImpVolChange = false;
            // Set by FIV and YFIV, the two sides of the FIV change.
            bool bUpdFIVChange = false;

            // Both branches below assign a fresh list, so the loop never sees null and never
            // changes a list owned by a caller.
            List<string> list_strFields = null;

            // On a full refresh the field list is fixed rather than taken from the modification
            // list, so list_strModified is ignored.
            if (bUpdAll)
            {
                // A name in this list has an effect only if it matches a switch case exactly,
                // including case and punctuation such as "HV-w13" or "IV-Open", or is also in
                // list_PyIndex. Any other name passes through the loop without touching gd.
                list_strFields = new List<string>{
                    "Ask", "Bid", "Mid", "TDTime", "CDTime", "DTime", "MIV", "CTR", "YCTR", "PTR", "YPTR",
                    "BIV", "BIV2", "BIV3", "BIV4", "BIV5", "25FCIV", "25FPIV",
                    "Delta", "ExtVal", "TV", "BidTV", "AskTV", "ATV", "YTV", "YATV",
                    "TDate", "TDate2", "Gamma", "HV-w13", "HV-w26", "HV-w4", "HV-w52", "HV-w8", "ImpVol", "YCloseImpVol", "PreImpVol",
                    "IntVal", "Last", "Margin", "OI", "TradingHours", "PreOI", "Rho",
                    "SIV", "SIV2", "SIV3", "SIV4", "SIV5", "TheoVal", "Theta", "TradingDay",
                    "Putd", "Calld", "YPutd", "YCalld", "FIV", "Volatility", "Straddle", "YStraddle", "StraddleStrike", "StraddleWeight",
                    "25DCIV", "25DPIV", "10DCIV", "10DPIV", "UndOI", "UndVol", "Vega", "VIX", "Vol",
                    "CPIV", "CallOI", "YCallOI", "CallVol", "YCallVol", "PutOI", "YPutOI", "PutVol", "YPutVol",
                    "VIX1", "VIX2", "KUpCnt", "KUpVol", "KDnCnt", "KDnVol", "CKUpCnt", "CKUpVol", "CKDnCnt", "CKDnVol", "PKUpCnt", "PKUpVol", "PKDnCnt", "PKDnVol",
                    "LR", "RealLR", "OPR", "ROI", "BER", "Charm", "Vanna", "Vomma", "Speed", "Zomma",
                    "EndDate", "CalendarDays", "RCTR", "RPTR", "YRCTR", "YRPTR",
                    "10DYdCIV", "10DYdPIV", "25DYdCIV", "25DYdPIV", "25FYdCIV", "25FYdPIV", "YFIV", "ATMCIV", "ATMPIV", "TradingDate", "OpenDate",
                    "E0_ImpVol", "E0_PreImpVol", "E0_Delta", "E0_Gamma", "E0_Vega", "E0_Theta", "E0_Rho", "E0_Charm", "E0_Vanna", "E0_Vomma", "E0_Speed", "E0_Zomma",
                    "E0_Calld", "E0_Putd", "E0_RCTR", "E0_RPTR", "E0_Volatility", "E0_25DCIV", "E0_25DPIV", "E0_10DCIV", "E0_10DPIV", "E0_FIV", "E0_25FCIV", "E0_25FPIV",
                    "C0_ImpVol", "C0_PreImpVol", "C0_Delta", "C0_Gamma", "C0_Vega", "C0_Theta", "C0_Rho", "C0_Charm", "C0_Vanna", "C0_Vomma", "C0_Speed", "C0_Zomma",
                    "C0_Calld", "C0_Putd", "C0_RCTR", "C0_RPTR", "C0_Volatility", "C0_25DCIV", "C0_25DPIV", "C0_10DCIV", "C0_10DPIV", "C0_FIV", "C0_25FCIV", "C0_25FPIV", "25DCStraddle", "25DPStraddle", "25DCTV", "25DPTV",
                    "EvaVol", "UserVol", "IV-Open", "IV-High", "IV-Low", "CSkew-Open", "CSkew-High", "CSkew-Low", "PSkew-Open", "PSkew-High", "PSkew-Low", "IV-Count", "IV-AVG", "IV-SD", "IV-Rank", "IV-Percentile", "CSkew-Rank", "CSkew-Percentile", "PSkew-Rank", "PSkew-Percentile", "Spread-Rank", "Spread-Percentile",
                    "CRIV1", "CRIV2", "CIIV1", "CIIV2", "CIIV3", "PRIV1", "PRIV2", "PIIV1", "PIIV2", "PIIV3", "10DCStraddle", "10DPStraddle", "10DCTV", "10DPTV",
                    "CSkew",
                    "PSkew", "SkewDelta"
                    };

                // Index fields go onto the end of the list. The lookup at the top of the loop
                // fills them into the IndexVal and IndexString maps, and since none of them
                // matches a switch case, nothing else is set for them.
                foreach (string str in list_PyIndex)
                {
                    // Duplicates are not filtered, so a name that appears twice here is fetched
                    // and written twice with the same result.
                    list_strFields.Add(str);
                }
            }
            else
            {
                // An empty list is used when list_strModified is null, so the loop does nothing
                // and the derived block sees every flag still false.
                list_strFields = new List<string>();

                if (list_strModified != null)
                {
                    // Entries are taken in list order and repeats are kept. A null entry would
                    // throw from Split here, before the per-field try.
                    foreach (string str in list_strModified)
                    {
                        // Entries are expected to be "prefix:field". Only entries with the prefix
                        // "T" are kept. An entry with no ':' but whose whole text is "T" would
                        // make arr[1] throw here, and since this part is outside the per-field
                        // try, that exception leaves the method.
                        string[] arr = str.Split(':');

                        // Split keeps every part, so "T:Delta" yields Delta, "T:a:b" yields a with
                        // the rest ignored, and "Q:Delta" adds nothing. The comparison is exact
                        // and case-sensitive, so "t:Delta" is dropped as well.
                        if (arr[0] == "T")
                        {
                            list_strFields.Add(arr[1]);
                        }
                    }
                }
            }

            // Each field is handled inside its own try, so one failing field is logged and skipped
            // without stopping the fields after it. Any field that has already been written before
            // the failure keeps its new value.
            for (int i = 0; i < list_strFields.Count; i++)
            {
                try
                {
                    string strField = list_strFields[i];
                    // val starts at 0 for every field. Only the index lookup and the date, IV-SD,
                    // rank and percentile cases write to it; every other case stores straight into
                    // gd.
                    long val = 0;
                    string desc;
                    string strIndex;

                    // An index field is handled here and then still passes through the switch. Any
                    // name that is in list_PyIndex and is also a switch case is written twice.
                    if (list_PyIndex.Contains(strField))
                    {
                        // Index values are always formatted with base 3 and frac_IV, whatever the
                        // index. The raw value goes into IndexVal even when it is the
                        // long.MinValue marker for a missing value.
                        val = quote.GetGreeksValue(strField);
                        desc = IVConvertToDisplay(3, val, frac_IV, 0m);

                        // TrimStart removes any leading run of the characters 'I', '0' and '_',
                        // not the exact prefix "I0_". For example, "I0_IV" becomes "V" and "_0IX"
                        // becomes "X", so two index names can land on the same dictionary key.
                        strIndex = strField.TrimStart("I0_".ToCharArray());
                        gd.IndexVal[strIndex] = val;
                        gd.IndexString[strIndex] = desc;
                    }

                    // Each case reads from quote either through a typed property such as quote.Ask
                    // or through GetGreeksValue with the field text. It stores the raw value on gd
                    // first and then builds the display string from that stored value, so the
                    // string always matches the raw field set in the same pass.
                    switch (strField)
                    {
                        case "CalendarDays":
                            val = quote.GetGreeksValue("CalendarDays");
                            // long.MinValue marks a missing value throughout this method, and it
                            // is carried over here as int.MinValue. A present value is stored one
                            // lower than the source value; for example, 30 is stored as 29.
                            gd.CalendarDays = (val != long.MinValue) ? (int)val - 1 : int.MinValue;
                            break;

                        case "TradingDate":
                            val = quote.GetGreeksValue("TradingDate");
                            // TradingDate, OpenDate and EndDate are kept as received apart from
                            // the cast to int; only CalendarDays is shifted by one.
                            gd.TradingDate = (val != long.MinValue) ? (int)val : int.MinValue;
                            break;

                        case "OpenDate":
                            val = quote.GetGreeksValue("OpenDate");
                            gd.OpenDate = (val != long.MinValue) ? (int)val : int.MinValue;
                            break;

                        case "EndDate":
                            val = quote.GetGreeksValue("EndDate");
                            gd.EndDate = (val != long.MinValue) ? (int)val : int.MinValue;
                            break;

                        case "Ask":
                            // Ask and Bid come from typed properties of quote and are formatted
                            // per instrument, which is why gd.Symbol is passed to the formatter.
                            // The ImpVol change block also calls StartsWith on gd.Symbol, so a
                            // null symbol makes that block throw into the outer catch.
                            gd.Ask = quote.Ask;
                            gd.AskString = TCoreConvertToDisplay(gd.Symbol, gd.Ask);
                            break;

                        case "Bid":
                            gd.Bid = quote.Bid;
                            gd.BidString = TCoreConvertToDisplay(gd.Symbol, gd.Bid);
                            break;

                        case "Mid":
                            // The Mid field is stored in MidPrice and MidPriceString; no property
                            // named Mid is written here.
                            gd.MidPrice = quote.GetGreeksValue("Mid");
                            gd.MidPriceString = TCoreConvertToDisplay(gd.Symbol, gd.MidPrice);
                            break;

                        case "TDTime":
                            gd.TDTime = quote.GetGreeksValue("TDTime");
                            // All three time fields use mode 6 with a fixed precision of 4 rather
                            // than one of the frac_ settings.
                            gd.TDTimeString = GreeksConvertToDisplay(6, gd.TDTime, 4, 0m);
                            break;

                        case "CDTime":
                            gd.CDTime = quote.GetGreeksValue("CDTime");
                            gd.CDTimeString = GreeksConvertToDisplay(6, gd.CDTime, 4, 0m);
                            break;

                        case "DTime":
                            gd.DTime = quote.GetGreeksValue("DTime");
                            gd.DTimeString = GreeksConvertToDisplay(6, gd.DTime, 4, 0m);
                            break;

                        case "MIV":
                            // MIVString uses base 3 with frac_IV, and MIV sets no flag, so no
                            // derived value waits on it.
                            gd.MIV = quote.GetGreeksValue("MIV");
                            gd.MIVString = IVConvertToDisplay(3, gd.MIV, frac_IV, 0m);
                            // The margin display string comes from MIV and is passed through the
                            // decimal argument, with zero given for the raw value and the digit
                            // count.
                            gd.MarginString = GreeksConvertToDisplay(5, 0, 0, gd.MIV);
                            break;

                        case "CTR":
                            // CTR, PTR and all their Y, R, C0_ and E0_ variants use mode 1 with
                            // frac_IV and set no flag, so no derived value depends on them.
                            gd.CTR = quote.GetGreeksValue("CTR");
                            gd.CTRString = GreeksConvertToDisplay(1, gd.CTR, frac_IV, 0m);
                            break;

                        case "YCTR":
                            gd.YCTR = quote.GetGreeksValue("YCTR");
                            gd.YCTRString = GreeksConvertToDisplay(1, gd.YCTR, frac_IV, 0m);
                            break;

                        case "PTR":
                            gd.PTR = quote.GetGreeksValue("PTR");
                            gd.PTRString = GreeksConvertToDisplay(1, gd.PTR, frac_IV, 0m);
                            break;

                        case "YPTR":
                            gd.YPTR = quote.GetGreeksValue("YPTR");
                            gd.YPTRString = GreeksConvertToDisplay(1, gd.YPTR, frac_IV, 0m);
                            break;

                        case "RCTR":
                            gd.RCTR = quote.GetGreeksValue("RCTR");
                            gd.RCTRString = GreeksConvertToDisplay(1, gd.RCTR, frac_IV, 0m);
                            break;

                        case "C0_RCTR":
                            // The C0_ and E0_ prefixes mark parallel sets of the same figures.
                            // Each set has its own property pair on gd and is never mixed with the
                            // plain field.
                            gd.C0_RCTR = quote.GetGreeksValue("C0_RCTR");
                            gd.C0_RCTRString = GreeksConvertToDisplay(1, gd.C0_RCTR, frac_IV, 0m);
                            break;

                        case "E0_RCTR":
                            gd.E0_RCTR = quote.GetGreeksValue("E0_RCTR");
                            gd.E0_RCTRString = GreeksConvertToDisplay(1, gd.E0_RCTR, frac_IV, 0m);
                            break;

                        case "RPTR":
                            gd.RPTR = quote.GetGreeksValue("RPTR");
                            gd.RPTRString = GreeksConvertToDisplay(1, gd.RPTR, frac_IV, 0m);
                            break;

                        case "C0_RPTR":
                            gd.C0_RPTR = quote.GetGreeksValue("C0_RPTR");
                            gd.C0_RPTRString = GreeksConvertToDisplay(1, gd.C0_RPTR, frac_IV, 0m);
                            break;

                        case "E0_RPTR":
                            gd.E0_RPTR = quote.GetGreeksValue("E0_RPTR");
                            gd.E0_RPTRString = GreeksConvertToDisplay(1, gd.E0_RPTR, frac_IV, 0m);
                            break;

                        case "YRCTR":
                            gd.YRCTR = quote.GetGreeksValue("YRCTR");
                            gd.YRCTRString = GreeksConvertToDisplay(1, gd.YRCTR, frac_IV, 0m);
                            break;

                        case "YRPTR":
                            gd.YRPTR = quote.GetGreeksValue("YRPTR");
                            gd.YRPTRString = GreeksConvertToDisplay(1, gd.YRPTR, frac_IV, 0m);
                            break;

                        case "BIV":
                            // BIV, MIV, SIV and CPIV are shown with base 3, while the ATM, 25F and
                            // delta-point IVs below use base 1. The base is passed only to the
                            // display call, so changing it alters the string and never the raw
                            // value.
                            gd.BIV = quote.BIV;
                            gd.BIVString = IVConvertToDisplay(3, gd.BIV, frac_IV, 0m);
                            break;

                        case "ATMCIV":
                            // ATMCIV and ATMPIV use base 1 with frac_IV and feed no derived value.
                            gd.ATMCIV = quote.GetGreeksValue("ATMCIV");
                            gd.ATMCIVString = IVConvertToDisplay(1, gd.ATMCIV, frac_IV, 0m);
                            break;

                        case "ATMPIV":
                            gd.ATMPIV = quote.GetGreeksValue("ATMPIV");
                            gd.ATMPIVString = IVConvertToDisplay(1, gd.ATMPIV, frac_IV, 0m);
                            break;

                        case "25FCIV":
                            // The 25F fields land in properties with the number moved to the end,
                            // FCIV25 and FPIV25. Their Yd forms land in YFCIV25 and YFPIV25.
                            gd.FCIV25 = quote.GetGreeksValue("25FCIV");
                            gd.FCIV25String = IVConvertToDisplay(1, gd.FCIV25, frac_IV, 0m);
                            break;

                        case "C0_25FCIV":
                            gd.C0_FCIV25 = quote.GetGreeksValue("C0_25FCIV");
                            gd.C0_FCIV25String = IVConvertToDisplay(1, gd.C0_FCIV25, frac_IV, 0m);
                            break;

                        case "E0_25FCIV":
                            gd.E0_FCIV25 = quote.GetGreeksValue("E0_25FCIV");
                            gd.E0_FCIV25String = IVConvertToDisplay(1, gd.E0_FCIV25, frac_IV, 0m);
                            break;

                        case "25FPIV":
                            gd.FPIV25 = quote.GetGreeksValue("25FPIV");
                            gd.FPIV25String = IVConvertToDisplay(1, gd.FPIV25, frac_IV, 0m);
                            break;

                        case "C0_25FPIV":
                            gd.C0_FPIV25 = quote.GetGreeksValue("C0_25FPIV");
                            gd.C0_FPIV25String = IVConvertToDisplay(1, gd.C0_FPIV25, frac_IV, 0m);
                            break;

                        case "E0_25FPIV":
                            gd.E0_FPIV25 = quote.GetGreeksValue("E0_25FPIV");
                            gd.E0_FPIV25String = IVConvertToDisplay(1, gd.E0_FPIV25, frac_IV, 0m);
                            break;

                        case "25FYdCIV":
                            gd.YFCIV25 = quote.GetGreeksValue("25FYdCIV");
                            gd.YFCIV25String = IVConvertToDisplay(1, gd.YFCIV25, frac_IV, 0m);
                            break;

                        case "25FYdPIV":
                            gd.YFPIV25 = quote.GetGreeksValue("25FYdPIV");
                            gd.YFPIV25String = IVConvertToDisplay(1, gd.YFPIV25, frac_IV, 0m);
                            break;

                        case "Delta":
                            gd.Delta = quote.Delta;
                            // Delta-type values use mode 21 with frac_Delta digits. The same
                            // pairing is used for SkewDelta and for the C0_ and E0_ deltas.
                            gd.DeltaString = GreeksConvertToDisplay(21, gd.Delta, frac_Delta, 0m);
                            break;

                        case "SkewDelta":
                            gd.SkewDelta = quote.GetGreeksValue("SkewDelta");
                            gd.SkewDeltaString = GreeksConvertToDisplay(21, gd.SkewDelta, frac_Delta, 0m);
                            break;

                        case "ExtVal":
                            // ExtVal comes from a typed property and is formatted per instrument,
                            // like Ask and Bid.
                            gd.ExtVal = quote.ExtVal;
                            gd.ExtValString = TCoreConvertToDisplay(gd.Symbol, gd.ExtVal);
                            break;

                        case "TV":
                            // TV, BidTV and AskTV use the per-instrument price formatter, and none
                            // of them sets a flag. BidTV is stored as BTV and AskTV as STV.
                            gd.TV = quote.GetGreeksValue("TV");
                            gd.TVString = TCoreConvertToDisplay(gd.Symbol, gd.TV);
                            break;

                        case "BidTV":
                            gd.BTV = quote.GetGreeksValue("BidTV");
                            gd.BTVString = TCoreConvertToDisplay(gd.Symbol, gd.BTV);
                            break;

                        case "AskTV":
                            gd.STV = quote.GetGreeksValue("AskTV");
                            gd.STVString = TCoreConvertToDisplay(gd.Symbol, gd.STV);
                            break;

                        case "ATV":
                            gd.ATV = quote.GetGreeksValue("ATV");
                            gd.ATVString = TCoreConvertToDisplay(gd.Symbol, gd.ATV);
                            // ATV feeds both its weight-scaled dollar value and the ATV
                            // day-over-day change after the loop.
                            bUpdStraDollar = true;
                            break;

                        case "YTV":
                            gd.YTV = quote.GetGreeksValue("YTV");
                            // Here a missing value shows as an empty string, not "-", and the
                            // conversion goes through Util.ConvertToDisplay rather than
                            // TCoreConvertToDisplay.
                            gd.YTVString = (gd.YTV != long.MinValue) ? Util.ConvertToDisplay(gd.Symbol, gd.YTV) : "";
                            break;

                        case "YATV":
                            // YATV gets the same empty-string treatment as YTV. Its flag refreshes
                            // YATVDollarString and can start the ATV change block.
                            gd.YATV = quote.GetGreeksValue("YATV");
                            gd.YATVString = (gd.YATV != long.MinValue) ? Util.ConvertToDisplay(gd.Symbol, gd.YATV) : "";
                            bUpdYstraDollar = true;
                            break;

                        case "TDate":
                            gd.TDate = quote.GetGreeksValue("TDate");
                            // A missing value (long.MinValue) is kept as it is. Decrementing it
                            // would wrap around to long.MaxValue.
                            if (gd.TDate == long.MinValue)
                            {
                                //do nothing
                            }
                            else
                            {
                                gd.TDate--;
                            }
                            break;

                        case "TDate2":
                            gd.TDate2 = quote.GetGreeksValue("TDate2");
                            if (gd.TDate2 == long.MinValue)
                            {
                                //do nothing
                            }
                            else
                            {
                                // The source value is divided by 100 using integer division, then
                                // one is subtracted. For example, 2150 becomes 21 - 1 = 20.
                                gd.TDate2 = (gd.TDate2 / 100) - 1;
                            }
                            break;

                        case "Gamma":
                            // Gamma, Theta, Rho and Vega each come from a typed property and each
                            // has its own precision field. Changing one frac_ value affects only
                            // that Greek and its C0_ and E0_ forms.
                            gd.Gamma = quote.Gamma;
                            gd.GammaString = GreeksConvertToDisplay(3, gd.Gamma, frac_Gamma, 0m);
                            break;

                        case "HV-w13":
                            // The five historical-volatility windows are read from typed
                            // properties, not by name, and all use mode 3 with frac_IV.
                            gd.HV_W13 = quote.HV_W13;
                            gd.HV_W13String = GreeksConvertToDisplay(3, gd.HV_W13, frac_IV, 0m);
                            break;

                        case "HV-w26":
                            gd.HV_W26 = quote.HV_W26;
                            gd.HV_W26String = GreeksConvertToDisplay(3, gd.HV_W26, frac_IV, 0m);
                            break;

                        case "HV-w4":
                            gd.HV_W4 = quote.HV_W4;
                            gd.HV_W4String = GreeksConvertToDisplay(3, gd.HV_W4, frac_IV, 0m);
                            break;

                        case "HV-w52":
                            gd.HV_W52 = quote.HV_W52;
                            gd.HV_W52String = GreeksConvertToDisplay(3, gd.HV_W52, frac_IV, 0m);
                            break;

                        case "HV-w8":
                            gd.HV_W8 = quote.HV_W8;
                            gd.HV_W8String = GreeksConvertToDisplay(3, gd.HV_W8, frac_IV, 0m);
                            break;

                        case "ImpVol":
                            gd.ImpVol = quote.ImpVol;
                            int impVolBase = 1;
                            // The display base is 3 only when the field is in GreeksMultiple100
                            // and 1 otherwise. The IV-Open, IV-High, IV-Low and IV-AVG cases use
                            // the same pattern.
                            if (GreeksMultiple100.Contains(strField))
                            {
                                impVolBase = 3;
                            }
                            // The ImpVol change block parses ImpVolString back to a number after
                            // removing any '%'. The formatter must therefore keep producing
                            // numeric text for that change to come out right.
                            gd.ImpVolString = IVConvertToDisplay(impVolBase, gd.ImpVol, frac_IV, 0m);
                            // Any change to ImpVol means the ImpVol change must be recomputed
                            // after the loop.
                            bUpdImpVolChange = true;
                            break;

                        case "YCloseImpVol":
                            // When the IV_CHANGE setting is "0", YCloseImpVolString is the
                            // reference that the current ImpVol is compared with. It always uses
                            // base 3.
                            gd.YCloseImpVol = quote.GetGreeksValue("YCloseImpVol");
                            gd.YCloseImpVolString = IVConvertToDisplay(3, gd.YCloseImpVol, frac_IV, 0m);
                            bUpdImpVolChange = true;
                            break;

                        case "PreImpVol":
                            gd.PreImpVol = quote.PreImpVol;
                            gd.PreImpVolString = IVConvertToDisplay(3, gd.PreImpVol, frac_IV, 0m);
                            // PreVolatility has no source field of its own and always mirrors
                            // PreImpVol, formatted with base 1. This value is the prior figure the
                            // Volatility change is measured against.
                            gd.PreVolatility = gd.PreImpVol;
                            gd.PreVolatilityString = IVConvertToDisplay(1, gd.PreVolatility, frac_IV, 0m);
                            // PreImpVol is an input to the previous-day call and put skews, the
                            // Volatility change and the ImpVol change, so all four are marked for
                            // recomputation.
                            bUpdYCPSkew = true;
                            bUpdYPPSkew = true;
                            bUpdVolChange = true;
                            bUpdImpVolChange = true;
                            break;

                        case "IntVal":
                            gd.IntVal = quote.IntVal;
                            // IntVal follows the YTV convention: a missing value shows as an empty
                            // string rather than "-".
                            gd.IntValString = (gd.IntVal != long.MinValue) ? Util.ConvertToDisplay(gd.Symbol, gd.IntVal) : "";
                            break;

                        case "Last":
                            // Last, Margin, OI, PreOI, TradingDay, UndOI, UndVol, VIX and Vol are
                            // copied raw from typed properties and get no display string in this
                            // method.
                            gd.Last = quote.Last;
                            break;

                        case "Margin":
                            gd.Margin = quote.Margin;
                            break;

                        case "OI":
                            gd.OI = quote.OI;
                            break;

                        case "TradingHours":
                            // One field name refreshes two properties, so PreciseTime changes only
                            // when TradingHours is in the field list.
                            gd.PreciseTime = quote.PreciseTime;
                            gd.TradingHours = quote.TradingHours;
                            break;

                        case "PreOI":
                            gd.PreOI = quote.PreOI;
                            break;

                        case "Rho":
                            gd.Rho = quote.Rho;
                            gd.RhoString = GreeksConvertToDisplay(3, gd.Rho, frac_Rho, 0m);
                            break;

                        case "SIV":
                            gd.SIV = quote.SIV;
                            gd.SIVString = IVConvertToDisplay(3, gd.SIV, frac_IV, 0m);
                            break;

                        case "TheoVal":
                            gd.TheoVal = quote.TheoVal;
                            // As with MarginString, the value travels through the decimal
                            // argument, with zero raw value and zero digits. The text is then
                            // rounded below to the instrument's tick precision.
                            gd.TheoryString = GreeksConvertToDisplay(4, 0, 0, gd.TheoVal);

                            // An empty TheoryString means there is no value, and it is left empty
                            // without rounding.
                            if (gd.TheoryString != "")
                            {
                                //理论价四舍五入
                                int intDigit = -1;

                                try
                                {
                                    Util.InstrumentInfo inst = Util.GetInstrumentInfo(gd.Symbol);
                                    double dTickSize = 0;

                                    // TickSize is parsed with double.TryParse under the current
                                    // culture.
                                    if (double.TryParse(inst.TickSize, out dTickSize))
                                    {
                                        // The decimal count is read from double.ToString(). A tick
                                        // small enough to print in exponent form would have no '.'
                                        // and would count as 0 digits.
                                        string str = dTickSize.ToString();

                                        if (str.IndexOf('.') > 0)
                                        {
                                            // For a tick of 0.05, str is "0.05", the '.' sits at
                                            // index 1 and the length is 4, so intDigit = 4 - 1 - 1
                                            // = 2. A tick of 1 prints as "1", has no '.', and
                                            // gives 0 digits.
                                            intDigit = (str.Length - str.IndexOf('.') - 1);
                                        }
                                        else
                                        {
                                            intDigit = 0;
                                        }
                                    }
                                    else
                                    {
                                        // A TickSize that does not parse falls back to two
                                        // decimals.
                                        intDigit = 2;
                                    }
                                }
                                catch (Exception ex)
                                {   
                                    // The error is logged with its message and stack trace.
                                    // TheoVal and the unrounded TheoryString are already set and
                                    // stay as they are.
                                    _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                if (intDigit >= 0)
                                {
                                    decimal dec = 0m;
                                    // If TheoryString does not parse, dec stays 0 and the display
                                    // becomes zero formatted to intDigit places.
                                    decimal.TryParse(gd.TheoryString, out dec);

                                    // Rounding is half away from zero; for example, 12.345 with 2
                                    // digits gives 12.35.
                                    gd.TheoryString = String.Format("{0:F" + intDigit.ToString() + "}", Math.Round(dec, intDigit, MidpointRounding.AwayFromZero));
                                }
                            }
                            break;

                        case "Theta":
                            gd.Theta = quote.Theta;
                            // Theta uses frac_Theta; the C0_ and E0_ thetas use the same mode and
                            // precision.
                            gd.ThetaString = GreeksConvertToDisplay(3, gd.Theta, frac_Theta, 0m);
                            break;

                        case "TradingDay":
                            // Stored raw with no display string.
                            gd.TradingDay = quote.TradingDay;
                            break;

                        case "Putd":
                            gd.PutD = quote.GetGreeksValue("Putd");
                            gd.PutDString = GreeksConvertToDisplay(1, gd.PutD, frac_IV, 0m);
                            // Putd sets the CP skew flag and Calld sets the PP skew flag. These
                            // are the two flags that drive the call and put skew change blocks
                            // after the loop.
                            bUpdCPSkew = true;
                            break;

                        case "Calld":
                            gd.CallD = quote.GetGreeksValue("Calld");
                            // CallD itself is never passed to CPIVToCPSkew here. It only triggers
                            // the call skew change block, which works from CSkewString and
                            // YCSkewString.
                            gd.CallDString = GreeksConvertToDisplay(1, gd.CallD, frac_IV, 0m);
                            bUpdPPSkew = true;
                            break;

                        case "25DCStraddle":
                            gd.D25CStraddle = quote.GetGreeksValue("25DCStraddle");
                            // Straddle-type values, including Straddle and YStraddle, use
                            // TCoreConvertToDisplay2 for their display strings. The straddle
                            // change block reformats the raw values with TCoreConvertToDisplay
                            // before parsing them.
                            gd.D25CStraddleString = TCoreConvertToDisplay2(gd.Symbol, gd.D25CStraddle);
                            break;

                        case "25DPStraddle":
                            gd.D25PStraddle = quote.GetGreeksValue("25DPStraddle");
                            gd.D25PStraddleString = TCoreConvertToDisplay2(gd.Symbol, gd.D25PStraddle);
                            break;

                        case "10DCStraddle":
                            // The 10-delta cases pass strField to GetGreeksValue. Inside a case it
                            // equals the case label, so the result is the same as passing the
                            // literal name.
                            gd.D10CStraddle = quote.GetGreeksValue(strField);
                            gd.D10CStraddleString = TCoreConvertToDisplay2(gd.Symbol, gd.D10CStraddle);
                            break;

                        case "10DPStraddle":
                            gd.D10PStraddle = quote.GetGreeksValue(strField);
                            gd.D10PStraddleString = TCoreConvertToDisplay2(gd.Symbol, gd.D10PStraddle);
                            break;

                        case "25DCTV":
                            gd.D25CTV = quote.GetGreeksValue("25DCTV");
                            // The 25D and 10D TV fields use mode 1 with frac_IV, unlike TV, which
                            // uses the per-instrument price formatter.
                            gd.D25CTVString = GreeksConvertToDisplay(1, gd.D25CTV, frac_IV, 0m);
                            break;

                        case "25DPTV":
                            gd.D25PTV = quote.GetGreeksValue("25DPTV");
                            gd.D25PTVString = GreeksConvertToDisplay(1, gd.D25PTV, frac_IV, 0m);
                            break;

                        case "10DCTV":
                            gd.D10CTV = quote.GetGreeksValue(strField);
                            gd.D10CTVString = GreeksConvertToDisplay(1, gd.D10CTV, frac_IV, 0m);
                            break;

                        case "10DPTV":
                            gd.D10PTV = quote.GetGreeksValue(strField);
                            gd.D10PTVString = GreeksConvertToDisplay(1, gd.D10PTV, frac_IV, 0m);
                            break;

                        case "C0_Putd":
                            // C0_Putd sets bUpdC0PPSkew, so after the loop C0_PSkew is recomputed
                            // from C0_PutD and C0_Volatility.
                            gd.C0_PutD = quote.GetGreeksValue("C0_Putd");
                            gd.C0_PutDString = GreeksConvertToDisplay(1, gd.C0_PutD, frac_IV, 0m);
                            bUpdC0PPSkew = true;
                            break;

                        case "C0_Calld":
                            gd.C0_CallD = quote.GetGreeksValue("C0_Calld");
                            gd.C0_CallDString = GreeksConvertToDisplay(1, gd.C0_CallD, frac_IV, 0m);
                            bUpdC0CPSkew = true;
                            break;

                        case "E0_Putd":
                            // E0_Putd and E0_Calld feed E0_PSkew and E0_CSkew the same way,
                            // against E0_Volatility.
                            gd.E0_PutD = quote.GetGreeksValue("E0_Putd");
                            gd.E0_PutDString = GreeksConvertToDisplay(1, gd.E0_PutD, frac_IV, 0m);
                            bUpdE0PPSkew = true;
                            break;

                        case "E0_Calld":
                            gd.E0_CallD = quote.GetGreeksValue("E0_Calld");
                            gd.E0_CallDString = GreeksConvertToDisplay(1, gd.E0_CallD, frac_IV, 0m);
                            bUpdE0CPSkew = true;
                            break;

                        case "YPutd":
                            // YPutd and YCalld feed the previous-day skews, which are measured
                            // against PreImpVol after the loop.
                            gd.YPutD = quote.GetGreeksValue("YPutd");
                            gd.YPutDString = GreeksConvertToDisplay(1, gd.YPutD, frac_IV, 0m);
                            bUpdYPPSkew = true;
                            break;

                        case "YCalld":
                            gd.YCallD = quote.GetGreeksValue("YCalld");
                            gd.YCallDString = GreeksConvertToDisplay(1, gd.YCallD, frac_IV, 0m);
                            bUpdYCPSkew = true;
                            break;

                        case "CSkew":
                            gd.CSkew = quote.GetGreeksValue("CSkew");
                            // Skews are always shown with two decimals rather than the IV
                            // precision.
                            gd.CSkewString = GreeksConvertToDisplay(1, gd.CSkew, 2, 0m);
                            break;

                        case "PSkew":
                            gd.PSkew = quote.GetGreeksValue("PSkew");
                            gd.PSkewString = GreeksConvertToDisplay(1, gd.PSkew, 2, 0m);
                            break;

                        case "FIV":
                            // FIVString is later parsed with decimal.TryParse without stripping
                            // '%', unlike the Volatility and ImpVol strings. The FIV change
                            // therefore updates only when this text is a plain number.
                            gd.FIV = quote.GetGreeksValue("FIV");
                            gd.FIVString = IVConvertToDisplay(1, gd.FIV, frac_IV, 0m);
                            bUpdFIVChange = true;
                            break;

                        case "C0_FIV":
                            // The C0_ and E0_ FIVs set no flag, and no FIV change is derived for
                            // them.
                            gd.C0_FIV = quote.GetGreeksValue("C0_FIV");
                            gd.C0_FIVString = IVConvertToDisplay(1, gd.C0_FIV, frac_IV, 0m);
                            break;

                        case "E0_FIV":
                            gd.E0_FIV = quote.GetGreeksValue("E0_FIV");
                            gd.E0_FIVString = IVConvertToDisplay(1, gd.E0_FIV, frac_IV, 0m);
                            break;

                        case "YFIV":
                            gd.YFIV = quote.GetGreeksValue("YFIV");
                            // YFIVString is the reference side of the FIV change.
                            gd.YFIVString = IVConvertToDisplay(1, gd.YFIV, frac_IV, 0m);
                            bUpdFIVChange = true;
                            break;

                        case "Volatility":
                            gd.Volatility = quote.GetGreeksValue("Volatility");
                            gd.VolatilityString = IVConvertToDisplay(1, gd.Volatility, frac_IV, 0m);
                            // Volatility is an input to the previous-day skews, both current skew
                            // change blocks and the Volatility change, so all of them are marked.
                            bUpdYCPSkew = true;
                            bUpdYPPSkew = true;
                            bUpdVolChange = true;
                            bUpdCPSkew = true;
                            bUpdPPSkew = true;
                            break;

                        case "C0_Volatility":
                            // C0_Volatility and E0_Volatility set no flag. The C0_ and E0_ skews
                            // therefore pick up a new volatility only when their Calld or Putd
                            // field arrives in the same pass or a later one.
                            gd.C0_Volatility = quote.GetGreeksValue("C0_Volatility");
                            gd.C0_VolatilityString = IVConvertToDisplay(1, gd.C0_Volatility, frac_IV, 0m);
                            break;

                        case "E0_Volatility":
                            gd.E0_Volatility = quote.GetGreeksValue("E0_Volatility");
                            gd.E0_VolatilityString = IVConvertToDisplay(1, gd.E0_Volatility, frac_IV, 0m);
                            break;

                        case "Straddle":
                            // bUpdStraddle also refreshes the ATV and YATV dollar strings, because
                            // those blocks accept it as a trigger alongside their own flags.
                            gd.Straddle = quote.GetGreeksValue("Straddle");
                            gd.StraddleString = TCoreConvertToDisplay2(gd.Symbol, gd.Straddle);
                            bUpdStraddle = true;
                            break;

                        case "YStraddle":
                            gd.YStraddle = quote.GetGreeksValue("YStraddle");
                            // YStraddle sets bUpdYstraddle, which refreshes the previous-day
                            // dollar string and can start the straddle change block.
                            gd.YStraddleString = TCoreConvertToDisplay2(gd.Symbol, gd.YStraddle);
                            bUpdYstraddle = true;
                            break;

                        case "StraddleStrike":
                            gd.StraddleStrike = quote.GetGreeksValue("StraddleStrike");
                            // Uses the same mode 4 decimal-argument path as TheoVal, but without
                            // the tick rounding.
                            gd.StraddleStrikeString = GreeksConvertToDisplay(4, 0, 0, gd.StraddleStrike);
                            break;

                        case "StraddleWeight":
                            gd.StraddleWeight = quote.GetGreeksValue("StraddleWeight");
                            // The weight scales the straddle, ATV and YATV dollar figures, so a
                            // new weight refreshes them even if the straddle itself did not
                            // change.
                            bUpdStraddle = true;
                            bUpdYstraddle = true;
                            break;

                        case "25DCIV":
                            // All delta-point IVs here use base 1 with frac_IV and set no flag.
                            // This covers 25D and 10D, in their current, C0_, E0_ and Yd forms.
                            gd.CIV25D = quote.GetGreeksValue("25DCIV");
                            gd.CIV25DString = IVConvertToDisplay(1, gd.CIV25D, frac_IV, 0m);
                            break;

                        case "C0_25DCIV":
                            gd.C0_CIV25D = quote.GetGreeksValue("C0_25DCIV");
                            gd.C0_CIV25DString = IVConvertToDisplay(1, gd.C0_CIV25D, frac_IV, 0m);
                            break;

                        case "E0_25DCIV":
                            gd.E0_CIV25D = quote.GetGreeksValue("E0_25DCIV");
                            gd.E0_CIV25DString = IVConvertToDisplay(1, gd.E0_CIV25D, frac_IV, 0m);
                            break;

                        case "25DPIV":
                            gd.PIV25D = quote.GetGreeksValue("25DPIV");
                            gd.PIV25DString = IVConvertToDisplay(1, gd.PIV25D, frac_IV, 0m);
                            break;

                        case "C0_25DPIV":
                            gd.C0_PIV25D = quote.GetGreeksValue("C0_25DPIV");
                            gd.C0_PIV25DString = IVConvertToDisplay(1, gd.C0_PIV25D, frac_IV, 0m);
                            break;

                        case "E0_25DPIV":
                            gd.E0_PIV25D = quote.GetGreeksValue("E0_25DPIV");
                            gd.E0_PIV25DString = IVConvertToDisplay(1, gd.E0_PIV25D, frac_IV, 0m);
                            break;

                        case "10DCIV":
                            gd.CIV10D = quote.GetGreeksValue("10DCIV");
                            gd.CIV10DString = IVConvertToDisplay(1, gd.CIV10D, frac_IV, 0m);
                            break;

                        case "C0_10DCIV":
                            gd.C0_CIV10D = quote.GetGreeksValue("C0_10DCIV");
                            gd.C0_CIV10DString = IVConvertToDisplay(1, gd.C0_CIV10D, frac_IV, 0m);
                            break;

                        case "E0_10DCIV":
                            gd.E0_CIV10D = quote.GetGreeksValue("E0_10DCIV");
                            gd.E0_CIV10DString = IVConvertToDisplay(1, gd.E0_CIV10D, frac_IV, 0m);
                            break;

                        case "10DPIV":
                            gd.PIV10D = quote.GetGreeksValue("10DPIV");
                            gd.PIV10DString = IVConvertToDisplay(1, gd.PIV10D, frac_IV, 0m);
                            break;

                        case "C0_10DPIV":
                            gd.C0_PIV10D = quote.GetGreeksValue("C0_10DPIV");
                            gd.C0_PIV10DString = IVConvertToDisplay(1, gd.C0_PIV10D, frac_IV, 0m);
                            break;

                        case "E0_10DPIV":
                            gd.E0_PIV10D = quote.GetGreeksValue("E0_10DPIV");
                            gd.E0_PIV10DString = IVConvertToDisplay(1, gd.E0_PIV10D, frac_IV, 0m);
                            break;

                        case "25DYdCIV":
                            gd.YCIV25D = quote.GetGreeksValue("25DYdCIV");
                            gd.YCIV25DString = IVConvertToDisplay(1, gd.YCIV25D, frac_IV, 0m);
                            break;

                        case "25DYdPIV":
                            gd.YPIV25D = quote.GetGreeksValue("25DYdPIV");
                            gd.YPIV25DString = IVConvertToDisplay(1, gd.YPIV25D, frac_IV, 0m);
                            break;

                        case "10DYdCIV":
                            gd.YCIV10D = quote.GetGreeksValue("10DYdCIV");
                            gd.YCIV10DString = IVConvertToDisplay(1, gd.YCIV10D, frac_IV, 0m);
                            break;

                        case "10DYdPIV":
                            gd.YPIV10D = quote.GetGreeksValue("10DYdPIV");
                            gd.YPIV10DString = IVConvertToDisplay(1, gd.YPIV10D, frac_IV, 0m);
                            break;

                        case "UndOI":
                            // Stored raw from the typed property, with no display string.
                            gd.UndOI = quote.UndOI;
                            break;

                        case "UndVol":
                            gd.UndVol = quote.UndVol;
                            break;

                        case "Vega":
                            gd.Vega = quote.Vega;
                            // Vega uses frac_Vega, and the C0_ and E0_ vegas share it.
                            gd.VegaString = GreeksConvertToDisplay(3, gd.Vega, frac_Vega, 0m);
                            break;

                        case "VIX":
                            // VIX comes from a typed property, while VIX1 and VIX2 below are read
                            // by name.
                            gd.VIX = quote.VIX;
                            break;

                        case "Vol":
                            gd.Vol = quote.Vol;
                            break;

                        case "CPIV":
                            // CPIV uses base 3, like MIV and SIV.
                            gd.CPIV = quote.GetGreeksValue("CPIV");
                            gd.CPIVString = IVConvertToDisplay(3, gd.CPIV, frac_IV, 0m);
                            break;

                        case "CallOI":
                            // The call and put OI and volume fields, in current and Y forms, are
                            // stored raw with no display string and no scaling.
                            gd.CallOI = quote.GetGreeksValue("CallOI");
                            break;

                        case "YCallOI":
                            gd.YCallOI = quote.GetGreeksValue("YCallOI");
                            break;

                        case "CallVol":
                            gd.CallVol = quote.GetGreeksValue("CallVol");
                            break;

                        case "YCallVol":
                            gd.YCallVol = quote.GetGreeksValue("YCallVol");
                            break;

                        case "PutOI":
                            gd.PutOI = quote.GetGreeksValue("PutOI");
                            break;

                        case "YPutOI":
                            gd.YPutOI = quote.GetGreeksValue("YPutOI");
                            break;

                        case "PutVol":
                            gd.PutVol = quote.GetGreeksValue("PutVol");
                            break;

                        case "YPutVol":
                            gd.YPutVol = quote.GetGreeksValue("YPutVol");
                            break;

                        case "VIX1":
                            gd.VIX1 = quote.GetGreeksValue("VIX1");
                            break;

                        case "VIX2":
                            gd.VIX2 = quote.GetGreeksValue("VIX2");
                            break;

                        case "KUpCnt":
                            // The K counters and volumes are copied raw from GetGreeksValue with
                            // no scaling and no display string.
                            gd.KUpCnt = quote.GetGreeksValue("KUpCnt");
                            break;

                        case "KUpVol":
                            gd.KUpVol = quote.GetGreeksValue("KUpVol");
                            break;

                        case "KDnCnt":
                            gd.KDnCnt = quote.GetGreeksValue("KDnCnt");
                            break;

                        case "KDnVol":
                            gd.KDnVol = quote.GetGreeksValue("KDnVol");
                            break;

                        case "CKUpCnt":
                            gd.CKUpCnt = quote.GetGreeksValue("CKUpCnt");
                            break;

                        case "CKUpVol":
                            gd.CKUpVol = quote.GetGreeksValue("CKUpVol");
                            break;

                        case "CKDnCnt":
                            gd.CKDnCnt = quote.GetGreeksValue("CKDnCnt");
                            break;

                        case "CKDnVol":
                            gd.CKDnVol = quote.GetGreeksValue("CKDnVol");
                            break;

                        case "PKUpCnt":
                            gd.PKUpCnt = quote.GetGreeksValue("PKUpCnt");
                            break;

                        case "PKUpVol":
                            gd.PKUpVol = quote.GetGreeksValue("PKUpVol");
                            break;

                        case "PKDnCnt":
                            gd.PKDnCnt = quote.GetGreeksValue("PKDnCnt");
                            break;

                        case "PKDnVol":
                            gd.PKDnVol = quote.GetGreeksValue("PKDnVol");
                            break;

                        case "LR":
                            gd.LR = quote.GetGreeksValue("LR");
                            // LR uses mode 3 and RealLR mode 2, both with frac_IV; OPR, ROI and
                            // BER use mode 1.
                            gd.LRString = GreeksConvertToDisplay(3, gd.LR, frac_IV, 0m);
                            break;

                        case "RealLR":
                            gd.RealLR = quote.GetGreeksValue("RealLR");
                            gd.RealLRString = GreeksConvertToDisplay(2, gd.RealLR, frac_IV, 0m);
                            break;

                        case "OPR":
                            gd.OPR = quote.GetGreeksValue("OPR");
                            gd.OPRString = GreeksConvertToDisplay(1, gd.OPR, frac_IV, 0m);
                            break;

                        case "ROI":
                            gd.ROI = quote.GetGreeksValue("ROI");
                            gd.ROIString = GreeksConvertToDisplay(1, gd.ROI, frac_IV, 0m);
                            break;

                        case "BER":
                            gd.BER = quote.GetGreeksValue("BER");
                            gd.BERString = GreeksConvertToDisplay(1, gd.BER, frac_IV, 0m);
                            break;

                        case "Charm":
                            gd.Charm = quote.GetGreeksValue("Charm");
                            // Charm, Vanna, Vomma and Zomma use mode 3 with frac_Greeks, as do
                            // their C0_ and E0_ forms.
                            gd.CharmString = GreeksConvertToDisplay(3, gd.Charm, frac_Greeks, 0m);
                            break;

                        case "Vanna":
                            gd.Vanna = quote.GetGreeksValue("Vanna");
                            gd.VannaString = GreeksConvertToDisplay(3, gd.Vanna, frac_Greeks, 0m);
                            break;

                        case "Vomma":
                            gd.Vomma = quote.GetGreeksValue("Vomma");
                            gd.VommaString = GreeksConvertToDisplay(3, gd.Vomma, frac_Greeks, 0m);
                            break;

                        case "Speed":
                            gd.Speed = quote.GetGreeksValue("Speed");
                            // Speed is formatted with mode 2, while C0_Speed and E0_Speed use mode
                            // 3.
                            gd.SpeedString = GreeksConvertToDisplay(2, gd.Speed, frac_Greeks, 0m);

                            // Dollar speed is the scaled speed times the instrument's point value.
                            // For example, a raw 25000000000 with a point value of 50 gives 2.5 *
                            // 50 = 125. If the point value does not parse, the previous DSpeed is
                            // left as it was.
                            if (gd.Speed != long.MinValue)
                            {
                                decimal dec = 0m;
                                decimal dec_Speed;

                                // PointValue is parsed with decimal.TryParse under the current
                                // culture. This instrument lookup is separate from the one in the
                                // TheoVal case.
                                if (decimal.TryParse(Util.GetInstrumentInfo(gd.Symbol).PointValue, out dec))
                                {
                                    // Raw values carry 10 implied decimal places, which is why
                                    // they are divided by 10^10.
                                    dec_Speed = (decimal)gd.Speed / 10000000000m * dec;
                                    gd.DSpeed = dec_Speed;
                                    gd.DSpeedString = ConvertToDollarGreeksString(gd.DSpeed);
                                }
                            }
                            else
                            {
                                // A missing speed is passed on as long.MinValue so the formatter
                                // can show it as missing.
                                gd.DSpeed = long.MinValue;
                                gd.DSpeedString = ConvertToDollarGreeksString(gd.DSpeed);
                            }
                            break;

                        case "Zomma":
                            gd.Zomma = quote.GetGreeksValue("Zomma");
                            gd.ZommaString = GreeksConvertToDisplay(3, gd.Zomma, frac_Greeks, 0m);
                            break;

                        case "C0_ImpVol":
                            // The C0_ and E0_ implied vols always use base 3; GreeksMultiple100 is
                            // not consulted for them.
                            gd.C0_ImpVol = quote.GetGreeksValue("C0_ImpVol");
                            gd.C0_ImpVolString = IVConvertToDisplay(3, gd.C0_ImpVol, frac_IV, 0m);
                            break;

                        case "C0_PreImpVol":
                            gd.C0_PreImpVol = quote.GetGreeksValue("C0_PreImpVol");
                            gd.C0_PreImpVolString = IVConvertToDisplay(3, gd.C0_PreImpVol, frac_IV, 0m);
                            break;

                        case "E0_ImpVol":
                            gd.E0_ImpVol = quote.GetGreeksValue("E0_ImpVol");
                            gd.E0_ImpVolString = IVConvertToDisplay(3, gd.E0_ImpVol, frac_IV, 0m);
                            break;

                        case "E0_PreImpVol":
                            gd.E0_PreImpVol = quote.GetGreeksValue("E0_PreImpVol");
                            gd.E0_PreImpVolString = IVConvertToDisplay(3, gd.E0_PreImpVol, frac_IV, 0m);
                            break;

                        case "C0_Delta":
                            gd.C0_Delta = quote.GetGreeksValue("C0_Delta");
                            gd.C0_DeltaString = GreeksConvertToDisplay(21, gd.C0_Delta, frac_Delta, 0m);
                            break;

                        case "E0_Delta":
                            gd.E0_Delta = quote.GetGreeksValue("E0_Delta");
                            gd.E0_DeltaString = GreeksConvertToDisplay(21, gd.E0_Delta, frac_Delta, 0m);
                            break;

                        case "C0_Gamma":
                            gd.C0_Gamma = quote.GetGreeksValue("C0_Gamma");
                            gd.C0_GammaString = GreeksConvertToDisplay(3, gd.C0_Gamma, frac_Gamma, 0m);
                            break;

                        case "E0_Gamma":
                            gd.E0_Gamma = quote.GetGreeksValue("E0_Gamma");
                            gd.E0_GammaString = GreeksConvertToDisplay(3, gd.E0_Gamma, frac_Gamma, 0m);
                            break;

                        case "C0_Vega":
                            gd.C0_Vega = quote.GetGreeksValue("C0_Vega");
                            gd.C0_VegaString = GreeksConvertToDisplay(3, gd.C0_Vega, frac_Vega, 0m);
                            break;

                        case "E0_Vega":
                            gd.E0_Vega = quote.GetGreeksValue("E0_Vega");
                            gd.E0_VegaString = GreeksConvertToDisplay(3, gd.E0_Vega, frac_Vega, 0m);
                            break;

                        case "C0_Theta":
                            gd.C0_Theta = quote.GetGreeksValue("C0_Theta");
                            gd.C0_ThetaString = GreeksConvertToDisplay(3, gd.C0_Theta, frac_Theta, 0m);
                            break;

                        case "E0_Theta":
                            gd.E0_Theta = quote.GetGreeksValue("E0_Theta");
                            gd.E0_ThetaString = GreeksConvertToDisplay(3, gd.E0_Theta, frac_Theta, 0m);
                            break;

                        case "C0_Rho":
                            gd.C0_Rho = quote.GetGreeksValue("C0_Rho");
                            gd.C0_RhoString = GreeksConvertToDisplay(3, gd.C0_Rho, frac_Rho, 0m);
                            break;

                        case "E0_Rho":
                            gd.E0_Rho = quote.GetGreeksValue("E0_Rho");
                            gd.E0_RhoString = GreeksConvertToDisplay(3, gd.E0_Rho, frac_Rho, 0m);
                            break;

                        case "C0_Charm":
                            gd.C0_Charm = quote.GetGreeksValue("C0_Charm");
                            gd.C0_CharmString = GreeksConvertToDisplay(3, gd.C0_Charm, frac_Greeks, 0m);
                            break;

                        case "E0_Charm":
                            gd.E0_Charm = quote.GetGreeksValue("E0_Charm");
                            gd.E0_CharmString = GreeksConvertToDisplay(3, gd.E0_Charm, frac_Greeks, 0m);
                            break;

                        case "C0_Vanna":
                            gd.C0_Vanna = quote.GetGreeksValue("C0_Vanna");
                            gd.C0_VannaString = GreeksConvertToDisplay(3, gd.C0_Vanna, frac_Greeks, 0m);
                            break;

                        case "E0_Vanna":
                            gd.E0_Vanna = quote.GetGreeksValue("E0_Vanna");
                            gd.E0_VannaString = GreeksConvertToDisplay(3, gd.E0_Vanna, frac_Greeks, 0m);
                            break;

                        case "E0_Vomma":
                            // E0_Vomma uses mode 3 with frac_Greeks, like the other higher-order
                            // Greeks.
                            gd.E0_Vomma = quote.GetGreeksValue("E0_Vomma");
                            gd.E0_VommaString = GreeksConvertToDisplay(3, gd.E0_Vomma, frac_Greeks, 0m);
                            break;

                        case "C0_Speed":
                            gd.C0_Speed = quote.GetGreeksValue("C0_Speed");
                            gd.C0_SpeedString = GreeksConvertToDisplay(3, gd.C0_Speed, frac_Greeks, 0m);
                            break;

                        case "E0_Speed":
                            gd.E0_Speed = quote.GetGreeksValue("E0_Speed");
                            gd.E0_SpeedString = GreeksConvertToDisplay(3, gd.E0_Speed, frac_Greeks, 0m);
                            break;

                        case "C0_Zomma":
                            gd.C0_Zomma = quote.GetGreeksValue("C0_Zomma");
                            gd.C0_ZommaString = GreeksConvertToDisplay(3, gd.C0_Zomma, frac_Greeks, 0m);
                            break;

                        case "E0_Zomma":
                            gd.E0_Zomma = quote.GetGreeksValue("E0_Zomma");
                            gd.E0_ZommaString = GreeksConvertToDisplay(3, gd.E0_Zomma, frac_Greeks, 0m);
                            break;

                        case "EvaVol":
                            // EvaVol and UserVol are shown with base 3 and set no flag.
                            gd.EvaVol = quote.GetGreeksValue("EvaVol");
                            gd.EvaVolString = IVConvertToDisplay(3, gd.EvaVol, frac_IV, 0m);
                            break;

                        case "UserVol":
                            gd.UserVol = quote.GetGreeksValue("UserVol");
                            gd.UserVolString = IVConvertToDisplay(3, gd.UserVol, frac_IV, 0m);
                            break;

                        case "IV-Open":
                            gd.IV_Open = quote.GetGreeksValue(strField);

                            int IV_OpenBase = 1;
                            // The lookup uses the field text as received, dash included. An entry
                            // in GreeksMultiple100 must read "IV-Open" exactly to switch this
                            // field to base 3.
                            if (GreeksMultiple100.Contains(strField))
                            {
                                IV_OpenBase = 3;
                            }

                            gd.IV_OpenString = IVConvertToDisplay(IV_OpenBase, gd.IV_Open, frac_IV, 0m);
                            break;

                        case "IV-High":
                            gd.IV_High = quote.GetGreeksValue(strField);

                            int IV_HighBase = 1;
                            if (GreeksMultiple100.Contains(strField))
                            {
                                IV_HighBase = 3;
                            }
                            gd.IV_HighString = IVConvertToDisplay(IV_HighBase, gd.IV_High, frac_IV, 0m);
                            break;

                        case "IV-Low":
                            gd.IV_Low = quote.GetGreeksValue(strField);

                            int IV_LowBase = 1;
                            if (GreeksMultiple100.Contains(strField))
                            {
                                IV_LowBase = 3;
                            }
                            gd.IV_LowString = IVConvertToDisplay(IV_LowBase, gd.IV_Low, frac_IV, 0m);
                            break;

                        case "CSkew-Open":
                            gd.CSkew_Open = quote.GetGreeksValue(strField);

                            // A missing skew shows "-". Any other value is multiplied by 100
                            // before formatting.
                            if (gd.CSkew_Open == long.MinValue)
                            {
                                gd.CSkew_OpenString = "-";
                            }
                            else
                            {
                                // The multiplication is done on the long before formatting; for
                                // example, a raw 1234 is passed as 123400. The skew Open, High and
                                // Low cases all use mode 3 with frac_Greeks, while CSkew and PSkew
                                // themselves use mode 1 with 2 digits.
                                gd.CSkew_OpenString = GreeksConvertToDisplay(3, gd.CSkew_Open * 100, frac_Greeks, 0m);
                            }
                            break;

                        case "CSkew-High":
                            gd.CSkew_High = quote.GetGreeksValue(strField);

                            if (gd.CSkew_High == long.MinValue)
                            {
                                gd.CSkew_HighString = "-";
                            }
                            else
                            {
                                gd.CSkew_HighString = GreeksConvertToDisplay(3, gd.CSkew_High * 100, frac_Greeks, 0m);
                            }
                            break;

                        case "CSkew-Low":
                            gd.CSkew_Low = quote.GetGreeksValue(strField);

                            if (gd.CSkew_Low == long.MinValue)
                            {
                                gd.CSkew_LowString = "-";
                            }
                            else
                            {
                                gd.CSkew_LowString = GreeksConvertToDisplay(3, gd.CSkew_Low * 100, frac_Greeks, 0m);
                            }
                            break;

                        case "PSkew-Open":
                            gd.PSkew_Open = quote.GetGreeksValue(strField);

                            if (gd.PSkew_Open == long.MinValue)
                            {
                                gd.PSkew_OpenString = "-";
                            }
                            else
                            {
                                gd.PSkew_OpenString = GreeksConvertToDisplay(3, gd.PSkew_Open * 100, frac_Greeks, 0m);
                            }
                            break;


                        case "PSkew-High":
                            gd.PSkew_High = quote.GetGreeksValue(strField);

                            if (gd.PSkew_High == long.MinValue)
                            {
                                gd.PSkew_HighString = "-";
                            }
                            else
                            {
                                gd.PSkew_HighString = GreeksConvertToDisplay(3, gd.PSkew_High * 100, frac_Greeks, 0m);
                            }
                            break;

                        case "PSkew-Low":
                            gd.PSkew_Low = quote.GetGreeksValue(strField);

                            if (gd.PSkew_Low == long.MinValue)
                            {
                                gd.PSkew_LowString = "-";
                            }
                            else
                            {
                                gd.PSkew_LowString = GreeksConvertToDisplay(3, gd.PSkew_Low * 100, frac_Greeks, 0m);
                            }
                            break;

                        case "IV-Count":
                            // The count is carried with 10 implied decimals, so 50000000000 gives
                            // 5. A missing value (long.MinValue) is not treated specially here and
                            // truncates to a large negative count.
                            gd.IV_Count = (int)(quote.GetGreeksValue("IV-Count") / 10000000000m);
                            break;

                        case "IV-AVG":
                            gd.IV_AVG = quote.GetGreeksValue(strField);

                            int IV_AVGBase = 1;
                            if (GreeksMultiple100.Contains(strField))
                            {
                                IV_AVGBase = 3;
                            }
                            gd.IV_AVGString = IVConvertToDisplay(IV_AVGBase, gd.IV_AVG, frac_IV, 0m);
                            break;

                        case "IV-SD":
                            val = quote.GetGreeksValue(strField);

                            // Ranks and percentiles are stored as decimals rounded to frac_Greeks
                            // places. A missing value is stored unchanged as long.MinValue so that
                            // consumers can detect it.
                            if (val != long.MinValue)
                            {
                                // Math.Round on a decimal with no mode rounds a midpoint to even,
                                // unlike the away-from-zero rounding of TheoryString. For example,
                                // with frac_Greeks of 2, a raw 1250000000 becomes 0.125 and then
                                // 0.12.
                                gd.IV_SD = Math.Round((val / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.IV_SD = val;
                            }
                            break;

                        case "IV-Rank":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.IV_Rank = Math.Round((val / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.IV_Rank = val;
                            }
                            break;

                        case "IV-Percentile":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.IV_Percentile = Math.Round((quote.GetGreeksValue(strField) / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.IV_Percentile = val;
                            }
                            break;

                        case "CSkew-Rank":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.CSkew_Rank = Math.Round((quote.GetGreeksValue(strField) / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.CSkew_Rank = val;
                            }
                            break;

                        case "CSkew-Percentile":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.CSkew_Percentile = Math.Round((quote.GetGreeksValue(strField) / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.CSkew_Percentile = val;
                            }
                            break;

                        case "PSkew-Rank":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.PSkew_Rank = Math.Round((quote.GetGreeksValue(strField) / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.PSkew_Rank = val;
                            }
                            break;

                        case "PSkew-Percentile":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.PSkew_Percentile = Math.Round((quote.GetGreeksValue(strField) / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.PSkew_Percentile = val;
                            }
                            break;

                        case "Spread-Rank":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.Spread_Rank = Math.Round((quote.GetGreeksValue(strField) / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.Spread_Rank = val;
                            }
                            break;

                        case "Spread-Percentile":
                            val = quote.GetGreeksValue(strField);

                            if (val != long.MinValue)
                            {
                                gd.Spread_Percentile = Math.Round((quote.GetGreeksValue(strField) / 10000000000m), frac_Greeks);
                            }
                            else
                            {
                                gd.Spread_Percentile = val;
                            }
                            break;

                        case "CRIV1":
                            // The CRIV, CIIV, PRIV and PIIV fields all use base 3 with frac_IV and
                            // set no flag.
                            gd.CRIV1 = quote.GetGreeksValue(strField);
                            gd.CRIV1String = IVConvertToDisplay(3, gd.CRIV1, frac_IV, 0m);
                            break;

                        case "CRIV2":
                            gd.CRIV2 = quote.GetGreeksValue(strField);
                            gd.CRIV2String = IVConvertToDisplay(3, gd.CRIV2, frac_IV, 0m);
                            break;

                        case "CIIV1":
                            gd.CIIV1 = quote.GetGreeksValue(strField);
                            gd.CIIV1String = IVConvertToDisplay(3, gd.CIIV1, frac_IV, 0m);
                            break;

                        case "CIIV2":
                            gd.CIIV2 = quote.GetGreeksValue(strField);
                            gd.CIIV2String = IVConvertToDisplay(3, gd.CIIV2, frac_IV, 0m);
                            break;

                        case "CIIV3":
                            gd.CIIV3 = quote.GetGreeksValue(strField);
                            gd.CIIV3String = IVConvertToDisplay(3, gd.CIIV3, frac_IV, 0m);
                            break;

                        case "PRIV1":
                            gd.PRIV1 = quote.GetGreeksValue(strField);
                            gd.PRIV1String = IVConvertToDisplay(3, gd.PRIV1, frac_IV, 0m);
                            break;

                        case "PRIV2":
                            gd.PRIV2 = quote.GetGreeksValue(strField);
                            gd.PRIV2String = IVConvertToDisplay(3, gd.PRIV2, frac_IV, 0m);
                            break;

                        case "PIIV1":
                            gd.PIIV1 = quote.GetGreeksValue(strField);
                            gd.PIIV1String = IVConvertToDisplay(3, gd.PIIV1, frac_IV, 0m);
                            break;

                        case "PIIV2":
                            gd.PIIV2 = quote.GetGreeksValue(strField);
                            gd.PIIV2String = IVConvertToDisplay(3, gd.PIIV2, frac_IV, 0m);
                            break;

                        case "PIIV3":
                            gd.PIIV3 = quote.GetGreeksValue(strField);
                            gd.PIIV3String = IVConvertToDisplay(3, gd.PIIV3, frac_IV, 0m);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A flag is set after the values of its case. A field that throws before its
                    // flag line leaves that flag false, so nothing derived from that field is
                    // recomputed.
                    _logManager.Error(this, ex);
                }
            } //end of for

            // Derived values are computed after all fields are refreshed. Any failure here is
            // logged once, and the derived values after the failing one are not updated in this
            // call.
            try
            {
                // These are shared out-targets for every CPIVToCPSkew call below. An out argument
                // is always assigned by the call, so each block reads only its own result.
                string str_Change = "-";
                long val_Change = long.MinValue;

                //ATV、Straddle、YStraddle 實作美金計算
                {
                    //價平波跨乘上選擇權組合的權重
                    if (bUpdStraddle && gd.StraddleWeight > 0 && gd.Straddle != long.MinValue)
                    {
                        // The product is raw times weight and is not rescaled; mode 7 formats it
                        // for display.
                        decimal dec_Straddle = (decimal)gd.Straddle * (decimal)gd.StraddleWeight;

                        // Mode 7 takes the product through the decimal argument with zero raw
                        // value and zero digits, as for the other three dollar strings.
                        gd.StraddleDollarString = GreeksConvertToDisplay(7, 0, 0, dec_Straddle);
                    }

                    //前日價平波跨乘上選擇權組合的權重
                    if (bUpdYstraddle && gd.StraddleWeight > 0 && gd.YStraddle != long.MinValue)
                    {
                        // Only bUpdYstraddle drives this block, and a StraddleWeight change sets
                        // it too.
                        decimal dec_YStraddle = (decimal)gd.YStraddle * (decimal)gd.StraddleWeight;

                        gd.YStraddleDollarString = GreeksConvertToDisplay(7, 0, 0, dec_YStraddle);
                    }

                    //成交價平波跨乘上選擇權組合的權重
                    if ((bUpdStraDollar || bUpdStraddle) && gd.StraddleWeight > 0 && gd.ATV != long.MinValue)
                    {
                        decimal dec_ATV = (decimal)gd.ATV * (decimal)gd.StraddleWeight;

                        gd.ATVDollarString = GreeksConvertToDisplay(7, 0, 0, dec_ATV);
                    }

                    //前日成交價平波跨乘上選擇權組合的權重
                    if ((bUpdYstraDollar || bUpdStraddle) && gd.StraddleWeight > 0 && gd.YATV != long.MinValue)
                    {
                        decimal dec_YATV = (decimal)gd.YATV * (decimal)gd.StraddleWeight;

                        gd.YATVDollarString = GreeksConvertToDisplay(7, 0, 0, dec_YATV);
                    }

                    //成交價平波跨漲跌
                    if ((bUpdStraDollar || bUpdYstraDollar || bUpdStraddle) && gd.ATV != long.MinValue && gd.YATV != long.MinValue && gd.StraddleWeight > 0)
                    {
                        // ATVChanged is a difference of raw values. The display change is computed
                        // from the formatted decimals, so it matches what is shown on screen.
                        long val_ATVChanged = (gd.ATV - gd.YATV);
                        // For ATV 15000 and YATV 12000 the raw difference is 3000. The display
                        // strings come from the decimal change below, not from this long.
                        gd.ATVChanged = val_ATVChanged;
                        // YATV is reformatted here with TCoreConvertToDisplay, while YATVString
                        // was built with Util.ConvertToDisplay. The change is taken from these new
                        // texts.
                        string ATV_decString = TCoreConvertToDisplay(gd.Symbol, gd.ATV);
                        string YATV_decString = TCoreConvertToDisplay(gd.Symbol, gd.YATV);
                        // decimal.Parse throws if the display string is not numeric, and the outer
                        // catch then skips every derived value after this one.
                        decimal _ATV_dec = decimal.Parse(ATV_decString);
                        decimal _YATV_dec = decimal.Parse(YATV_decString);

                        // Every CalculateChangedValue call here passes the current figure first
                        // and the previous one second.
                        CalculateChangedValue(_ATV_dec, _YATV_dec, out string strChanged, out string strChangedPercent);
                        gd.ATVChangedString = strChanged;
                        gd.ATVChangedPercentString = strChangedPercent;

                        string strChanged2, strChangedPercent2;

                        // Both sides are scaled by the same weight, so the percent change equals
                        // the unweighted one and only the absolute change differs.
                        CalculateChangedValue(_ATV_dec * (decimal)gd.StraddleWeight, _YATV_dec * (decimal)gd.StraddleWeight, out strChanged2, out strChangedPercent2);
                        gd.ATVDollarChangedString = strChanged2;
                        gd.ATVDollarChangedPercentString = strChangedPercent2;
                    }

                    //價平波跨漲跌
                    if ((bUpdStraddle || bUpdYstraddle) && gd.Straddle != long.MinValue && gd.YStraddle != long.MinValue && gd.StraddleWeight > 0)
                    {
                        long val_StraddleChange = (gd.Straddle - gd.YStraddle);
                        // For Straddle 800 and YStraddle 750, StraddleChange is 50. The display
                        // changes then follow the same steps as the ATV change, unweighted and
                        // weighted.
                        gd.StraddleChange = val_StraddleChange;
                        string Straddle_decString = TCoreConvertToDisplay(gd.Symbol, gd.Straddle);
                        string YStraddle_decString = TCoreConvertToDisplay(gd.Symbol, gd.YStraddle);
                        decimal _Straddle_dec = decimal.Parse(Straddle_decString);
                        decimal _YStraddle_dec = decimal.Parse(YStraddle_decString);

                        CalculateChangedValue(_Straddle_dec, _YStraddle_dec, out string strChanged, out string strChangedPercent);
                        gd.StraddleChangeString = strChanged;
                        gd.StraddleChangePercentString = strChangedPercent;

                        CalculateChangedValue(_Straddle_dec * (decimal)gd.StraddleWeight, _YStraddle_dec * (decimal)gd.StraddleWeight, out string strChanged2, out string strChangedPercent2);
                        gd.StraddleDollarChangeString = strChanged2;
                        gd.StraddleDollarChangePercentString = strChangedPercent2;
                    }

                    if (bUpdYCPSkew)
                    {
                        // The previous-day skews compare the prior call and put figures against
                        // PreImpVol. The C0_ and E0_ skews below use their own Volatility fields
                        // instead.
                        CPIVToCPSkew(gd.YCallD, gd.PreImpVol, out str_Change, out val_Change);
                        gd.YCSkew = val_Change;
                        gd.YCSkewString = str_Change;
                    }

                    if (bUpdYPPSkew)
                    {
                        // This mirrors the call side with the previous-day put figure. A PreImpVol
                        // of long.MinValue is passed on to CPIVToCPSkew unchanged.
                        CPIVToCPSkew(gd.YPutD, gd.PreImpVol, out str_Change, out val_Change);
                        gd.YPSkew = val_Change;
                        gd.YPSkewString = str_Change;
                    }

                    if (bUpdC0CPSkew)
                    {
                        // The C0_ skews are measured against C0_Volatility. They use whatever
                        // C0_Volatility was last stored on gd, possibly by an earlier call.
                        CPIVToCPSkew(gd.C0_CallD, gd.C0_Volatility, out str_Change, out val_Change);
                        gd.C0_CSkew = val_Change;
                        gd.C0_CSkewString = str_Change;
                    }

                    if (bUpdC0PPSkew)
                    {
                        CPIVToCPSkew(gd.C0_PutD, gd.C0_Volatility, out str_Change, out val_Change);
                        gd.C0_PSkew = val_Change;
                        gd.C0_PSkewString = str_Change;
                    }

                    if (bUpdE0CPSkew)
                    {
                        // The E0_ skews likewise use E0_Volatility as their reference.
                        CPIVToCPSkew(gd.E0_CallD, gd.E0_Volatility, out str_Change, out val_Change);
                        gd.E0_CSkew = val_Change;
                        gd.E0_CSkewString = str_Change;
                    }
         
                    if (bUpdE0PPSkew)
                    {
                        CPIVToCPSkew(gd.E0_PutD, gd.E0_Volatility, out str_Change, out val_Change);
                        gd.E0_PSkew = val_Change;
                        gd.E0_PSkewString = str_Change;
                    }

                    // The change is computed from the display strings with '%' removed. A side
                    // that is empty or does not parse counts as 0.
                    if (bUpdVolChange)
                    {
                        decimal pre_vol_dec = 0m;
                        decimal vol_dec = 0m;

                        string strVolChange = "";
                        string strVolChangePercent = "";

                        // Both strings are checked with IsNullOrWhiteSpace before Replace, and
                        // TryParse signals bad text by returning false. This catch is therefore
                        // reached only by unexpected failures.
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(gd.PreVolatilityString))
                            {
                                // The '%' sign is removed first, so "24.00%" becomes "24.00" and
                                // parses to 24.00.
                                decimal.TryParse(gd.PreVolatilityString.Replace("%", ""), out pre_vol_dec);
                            }

                            if (!string.IsNullOrWhiteSpace(gd.VolatilityString))
                            {
                                decimal.TryParse(gd.VolatilityString.Replace("%", ""), out vol_dec);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        // Only this call passes frac_IV as a precision argument. For example, with
                        // VolatilityString "25.50%" the change is taken from 25.50 against the
                        // previous figure.
                        CalculateChangedValue(vol_dec, pre_vol_dec, out strVolChange, out strVolChangePercent, frac_IV);

                        gd.VolatilityChangeString = strVolChange;
                        gd.VolatilityChangePercentString = strVolChangePercent;
                    }

                    if (bUpdImpVolChange)
                    {
                        // Setting "1" measures the ImpVol change against PreImpVol and "0" against
                        // YCloseImpVol. Only symbols starting with "TC.O" read the stored
                        // preference, and any value other than "0" or "1" falls back to "1".
                        string strImpVolSetting = "1";

                        if (gd.Symbol.StartsWith("TC.O"))
                        {
                            // The preference is fetched on every pass through this block, keyed by
                            // the symbol and "IV_CHANGE".
                            strImpVolSetting = GetQuotePreferenceSetting(gd.Symbol, "IV_CHANGE");
                        }

                        if (strImpVolSetting != "1" && strImpVolSetting != "0")
                        {
                            strImpVolSetting = "1";
                        }

                        // If the chosen reference is missing, both change strings show "-" and no
                        // change is computed.
                        if (gd.PreImpVol == long.MinValue && strImpVolSetting == "1")
                        {
                            gd.ImpVolChangeString = "-";
                            gd.ImpVolChangePercentString = "-";
                        }
                        else if (gd.YCloseImpVol == long.MinValue && strImpVolSetting == "0")
                        {
                            gd.ImpVolChangeString = "-";
                            gd.ImpVolChangePercentString = "-";
                        }
                        else
                        {
                            decimal pImpVol_dec = 0m;
                            decimal impvol_dec = 0m;

                            string strImpVolChange = "";
                            string strImpVolChangePercent = "";

                            try
                            {
                                // Only one reference string is parsed, chosen by the setting. For
                                // example, with setting "0", ImpVolString "22%" and
                                // YCloseImpVolString "20%" give 22 against 20.
                                if (strImpVolSetting == "1" && !string.IsNullOrWhiteSpace(gd.PreImpVolString))
                                {
                                    decimal.TryParse(gd.PreImpVolString.Replace("%", ""), out pImpVol_dec);
                                }
                                else if (strImpVolSetting == "0" && !string.IsNullOrWhiteSpace(gd.YCloseImpVolString))
                                {
                                    decimal.TryParse(gd.YCloseImpVolString.Replace("%", ""), out pImpVol_dec);
                                }

                                if (!string.IsNullOrWhiteSpace(gd.ImpVolString))
                                {
                                    decimal.TryParse(gd.ImpVolString.Replace("%", ""), out impvol_dec);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            // This call passes no precision argument, unlike the Volatility
                            // change.
                            CalculateChangedValue(impvol_dec, pImpVol_dec, out strImpVolChange, out strImpVolChangePercent);
                            gd.ImpVolChangeString = strImpVolChange;
                            gd.ImpVolChangePercentString = strImpVolChangePercent;
                        }
                    }

                    // Both FIV sides must be present and numeric, otherwise the previous change
                    // strings are kept.
                    if (bUpdFIVChange && gd.FIVString != "-" && gd.YFIVString != "-")
                    {
                        decimal FIV_dec = 0m;
                        decimal YFIV_dec = 0m;

                        // For FIVString "18.5" and YFIVString "17.0" the change is taken from 18.5
                        // against 17.0. Text containing a '%' fails TryParse and leaves the old
                        // strings.
                        if (decimal.TryParse(gd.FIVString, out FIV_dec) && decimal.TryParse(gd.YFIVString, out YFIV_dec))
                        {
                            CalculateChangedValue(FIV_dec, YFIV_dec, out string strFIVChange, out string strFIVChangePercent);
                            gd.FIVChangeString = strFIVChange;
                            gd.FIVChangePercentString = strFIVChangePercent;
                        }
                    }

                    // Calld or Volatility start this block through bUpdPPSkew, and YCalld,
                    // PreImpVol or Volatility through bUpdYCPSkew. The "-" checks skip parsing
                    // when either side is missing.
                    if ((bUpdPPSkew || bUpdYCPSkew) && gd.CSkewString != "-" && gd.YCSkewString != "-")
                    {
                        // These Parse calls throw on any non-numeric string other than "-", and
                        // that exception skips every derived value after this block. The TryParse
                        // below reparses the same strings.
                        decimal CSkew_dec = decimal.Parse(gd.CSkewString);
                        decimal YCSkew_dec = decimal.Parse(gd.YCSkewString);

                        if (decimal.TryParse(gd.CSkewString, out CSkew_dec) && decimal.TryParse(gd.YCSkewString, out YCSkew_dec))
                        {
                            // For CSkewString "5.20" and YCSkewString "4.80" the change is taken
                            // from 5.20 against 4.80.
                            CalculateChangedValue(CSkew_dec, YCSkew_dec, out string strCSkewChange, out string strCSkewChangePercent);
                            gd.CSkewChangeString = strCSkewChange;
                            gd.CSkewChangePercentString = strCSkewChangePercent;
                        }
                    }

                    // The put skew change uses TryParse only, so a non-numeric string leaves the
                    // old change strings in place.
                    if ((bUpdCPSkew || bUpdYPPSkew) && gd.PSkewString != "-" && gd.YPSkewString != "-")
                    {
                        decimal PSkew_dec = 0;
                        decimal YPSkew_dec = 0;

                        // Putd or Volatility start this block through bUpdCPSkew, and YPutd,
                        // PreImpVol or Volatility through bUpdYPPSkew.
                        if (decimal.TryParse(gd.PSkewString, out PSkew_dec) && decimal.TryParse(gd.YPSkewString, out YPSkew_dec))
                        {
                            CalculateChangedValue(PSkew_dec, YPSkew_dec, out string strPSkewChange, out string strPSkewChangePercent);
                            gd.PSkewChangeString = strPSkewChange;
                            gd.PSkewChangePercentString = strPSkewChangePercent;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing is rolled back. Everything written to gd before the failure, in the loop
                // or in this block, keeps its new value.
                _logManager.Error(this, ex);
            }
        }
    }
}
