/*
 * Resolves a default slice-mode string for a broker group, account and symbol from an INI file,
 * and also routes incoming quotes and queues symbols for user Greeks calculation. The INI lookup
 * goes from the most specific key to the least specific: a section for the broker group and
 * account, or else the "ALL" section, and inside it the exact symbol, then a product wildcard,
 * then a section-wide category key. Quotes are passed to a handler chosen by symbol type, and
 * option quotes are dropped until the isSubedQuote flag is set. Symbols for Greeks go into a queue
 * that one lazily created Worker_UserGreeks consumes, and the worker is resumed on each later
 * request.
 */
using I4Framework;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using Prism.Regions;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Interfaces.Infrastructure;

namespace OptionSheets.Views
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : SimpleSymbolWidget
    {
        #region Method
        /// <summary>
        /// Returns the configured slice mode, or an empty string when the file, section or key is
        /// missing or the lookup throws. The caller gets no signal that tells a missing setting
        /// apart from a failure.
        /// </summary>
        private string GetDefauleSlicedSetting(string brokergroup, string account, string symbol)
        {
            string INI_PATH = I4Framework.Prop.AppManagerPath + "SlicedSetting_default.ini";
            // Turns the path into an absolute one so the INI helpers get the same full path
            // whatever the process working directory is.
            INI_PATH = new System.IO.FileInfo(INI_PATH).FullName;
            string[] sections = TCoreAPI.Util.ReadSections(INI_PATH);
            string[] keys;
            string slicemode = "";

            // Builds a product wildcard from the first four dot-separated parts, so "TC.O.A.B.C.D"
            // gives "TC.O.A.B.*". A symbol with fewer than four parts keeps strProduct empty, and
            // the next step makes it the symbol itself.
            List<string> list = symbol.Split('.').ToList();
            string strProduct = "";
            if (list.Count >= 4)
                strProduct = list[0] + "." + list[1] + "." + list[2] + "." + list[3] + ".*";
            if (strProduct == "")
                strProduct = symbol;
            // With broker group "G" and account "1" this gives "G-1". When both are empty it gives
            // "-", which the check below treats as having no account and sends to the "ALL"
            // section.
            string brokergroup_and_account = brokergroup + "-" + account;

            try
            {
                // Sections are read before the file is checked for existence, so both a null
                // section list and a missing file skip the lookup and return "".
                if (sections != null && System.IO.File.Exists(INI_PATH))
                {
                    if (brokergroup_and_account != null && brokergroup_and_account != "-")
                    {
                        // The section match is a substring test, so any section name that contains
                        // "G-1" counts as a hit, while the ReadKeys call below reads only the
                        // section named exactly "G-1". Once this branch is taken, a missing key
                        // leaves the result empty. It does not fall back to the "ALL" section.
                        if (sections.Any(s => s.Contains(brokergroup_and_account)))
                        {
                            keys = TCoreAPI.Util.ReadKeys(brokergroup_and_account, INI_PATH);
                            if (keys != null)
                            {
                                // The exact symbol is tried first, then the product wildcard, so a
                                // per-symbol entry overrides a product-wide one. Only when neither
                                // key is present does the chain fall through to the category keys
                                // chosen by symbol prefix.
                                if (keys.Any(s => s.Contains(symbol)))
                                {
                                    slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, symbol, INI_PATH, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)))
                                {
                                    slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, strProduct, INI_PATH, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    // Futures fall back to a single "FUTURE" key, and options
                                    // below fall back to "OPTION" in the same way.
                                    if (keys.Any(s => s.Contains("FUTURE")))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, "FUTURE", INI_PATH, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (keys.Any(s => s.Contains("OPTION")))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, "OPTION", INI_PATH, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    // GetBondsType picks the key for "TC.S." symbols: "" selects
                                    // "STOCK", "0" selects "BOND", and "1" selects one of two
                                    // literal prefix keys. Any other return value leaves the
                                    // result empty.
                                    string BondsType = TCoreAPI.Util.GetBondsType(symbol);
                                    if (BondsType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, "STOCK", INI_PATH, "");
                                        }
                                    }
                                    else if (BondsType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, "BOND", INI_PATH, "");
                                        }
                                    }
                                    else if (BondsType == "1")
                                    {
                                        // For this type only the two literal prefixes are looked
                                        // up, each as a key of the same name. A symbol that
                                        // contains neither one gets no value.
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, "TC.S.SSE.204", INI_PATH, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue(brokergroup_and_account, "TC.S.SZSE.131", INI_PATH, "");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When no section matches the broker group and account, the "ALL"
                            // section is searched with the same order of steps as above.
                            keys = TCoreAPI.Util.ReadKeys("ALL", INI_PATH);
                            if (keys != null)
                            {
                                if (keys.Any(s => s.Contains(symbol)))
                                {
                                    slicemode = TCoreAPI.Util.ReadValue("ALL", symbol, INI_PATH, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)))
                                {
                                    slicemode = TCoreAPI.Util.ReadValue("ALL", strProduct, INI_PATH, "");
                                }
                                else if (symbol.StartsWith("TC.F"))
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue("ALL", "FUTURE", INI_PATH, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O"))
                                {
                                    if (keys.Any(s => s.Contains("OPTION")))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue("ALL", "OPTION", INI_PATH, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S."))
                                {
                                    string BondsType = TCoreAPI.Util.GetBondsType(symbol); ;
                                    if (BondsType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue("ALL", "STOCK", INI_PATH, "");
                                        }
                                    }
                                    else if (BondsType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue("ALL", "BOND", INI_PATH, "");
                                        }
                                    }
                                    else if (BondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue("ALL", "TC.S.SSE.204", INI_PATH, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            slicemode = TCoreAPI.Util.ReadValue("ALL", "TC.S.SZSE.131", INI_PATH, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty broker group and account go straight to the "ALL" section,
                        // again with the same order of steps.
                        keys = TCoreAPI.Util.ReadKeys("ALL", INI_PATH);
                        if (keys != null)
                        {
                            if (keys.Any(s => s.Contains(symbol)))
                            {
                                slicemode = TCoreAPI.Util.ReadValue("ALL", symbol, INI_PATH, "");
                            }
                            else if (keys.Any(s => s.Contains(strProduct)))
                            {
                                slicemode = TCoreAPI.Util.ReadValue("ALL", strProduct, INI_PATH, "");
                            }
                            else if (symbol.StartsWith("TC.F"))
                            {
                                if (keys.Any(s => s.Contains("FUTURE")))
                                {
                                    slicemode = TCoreAPI.Util.ReadValue("ALL", "FUTURE", INI_PATH, "");
                                }
                            }
                            else if (symbol.StartsWith("TC.O"))
                            {
                                if (keys.Any(s => s.Contains("OPTION")))
                                {
                                    slicemode = TCoreAPI.Util.ReadValue("ALL", "OPTION", INI_PATH, "");
                                }
                            }
                            else if (symbol.StartsWith("TC.S."))
                            {
                                string BondsType = TCoreAPI.Util.GetBondsType(symbol); ;
                                if (BondsType == "")
                                {
                                    if (keys.Any(s => s.Contains("STOCK")))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue("ALL", "STOCK", INI_PATH, "");
                                    }
                                }
                                else if (BondsType == "0")
                                {
                                    if (keys.Any(s => s.Contains("BOND")))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue("ALL", "BOND", INI_PATH, "");
                                    }
                                }
                                else if (BondsType == "1")
                                {
                                    if (symbol.Contains("TC.S.SSE.204"))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue("ALL", "TC.S.SSE.204", INI_PATH, "");
                                    }
                                    else if (symbol.Contains("TC.S.SZSE.131"))
                                    {
                                        slicemode = TCoreAPI.Util.ReadValue("ALL", "TC.S.SZSE.131", INI_PATH, "");
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller still gets whatever
                // slicemode held when the lookup failed, which is normally "".
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return slicemode;
        }

        /// <summary>
        /// Handles incoming quote data by dispatching on quoteData.SymbolType rather than on the
        /// Symbol string. Types other than stock, future and option are ignored.
        /// </summary>
        private void QuoteAPI_OnQuoteData(string Symbol, Puzzle.Predefine.Domains.Services.Quote.QuoteData quoteData)
        {
            try
            {
                switch (quoteData.SymbolType)
                {
                    case Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock:
                        this.StockQuoteDataHandler(quoteData);
                        break;
                    case Puzzle.Predefine.Domains.Services.Quote.SymbolType.Future:
                        this.FutureQuoteDataHandler(quoteData);
                        break;
                    case Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option:
                        // Option quotes that arrive before isSubedQuote is set are dropped rather
                        // than queued, so the option handler sees only data from after that point.
                        if (!this.isSubedQuote)
                            return;

                        this.OptionQuoteDataHandler(quoteData);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any handler are logged here and not passed back to the quote
                // source, so one bad quote does not break delivery of later quotes.
                this.logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Queues a symbol for user Greeks calculation and makes sure the background worker is
        /// running. Calling it several times with the same symbol while it is still queued adds
        /// only one entry.
        /// </summary>
        public void StartCalcUserGreeks(string symbol)
        {
            // The symbol is enqueued only when it is not already in the queue, so repeated
            // requests before the worker reaches it do not cause repeated calculations.
            if (!queue_calcUserGreeks.Contains(symbol))
                queue_calcUserGreeks.Enqueue(symbol);

            // The worker is created and started on the first call only, and gets this control so
            // it can reach the queue.
            if (this.worker_UserGreeks == null)
            {
                this.worker_UserGreeks = new Worker_UserGreeks(this);
                this.worker_UserGreeks.Start();
            }
            else
            {
                // Later calls resume the existing worker rather than creating a second one, so the
                // queue has a single consumer.
                this.worker_UserGreeks.Resume();
            }
        }
        #endregion
    }
}
