/*
 * Resolves per-symbol iceberg and sliced order settings for the order box from INI files under
 * Prop.AppManagerPath. Each lookup first picks a section. That is the section named by the
 * broker/account string when some section name contains it, and otherwise "ALL". It then tries
 * keys in a fixed order: the exact symbol, a product wildcard built from the symbol's first four
 * dot-separated parts, and a category key chosen by symbol prefix. IcebergSetting searches the
 * user file IcebergSetting.ini first and falls back to GetDefauleIcebergSetting on the default
 * file. It then parses the comma-separated result into the now_iceberg_* fields and the variance
 * spinner. GetDefauleSlicedSetting runs the same search on the sliced default file and returns the
 * raw string unparsed.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Diagnostics;

using I4Framework;
using NewOrderBox;

using TCoreAPI;

using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;
using System.Dynamic;

namespace NewOrderBox {
    public partial class OrderBox : UserControl {
        /// <summary>
        /// Looks up the iceberg setting string for a broker/account and symbol in
        /// IcebergSetting_default.ini and returns it unparsed. It returns an empty string when the
        /// file is missing, the section list is null, no key matches, or any step inside the try
        /// throws; the exception is logged. IcebergSetting calls this both as a fallback after the
        /// user file and as the only source when the user file is absent.
        /// </summary>
        private string GetDefauleIcebergSetting(string broker_acc, string symbol)
        {
            // The file name is appended with no separator, so Prop.AppManagerPath must already end
            // with one for the file to be found inside that directory.
            string filePath = Prop.AppManagerPath + "IcebergSetting_default.ini";
            // Stays empty unless a key test passes and its value is read; callers treat an empty
            // string as "no setting found".
            string result = "";
            string brokerid_and_account = broker_acc;
            // The symbol is split on dots to build the product wildcard; a null symbol throws
            // here, before the try block below.
            List<string> sym_tmp_list = (symbol.Split('.')).ToList<string>();
            // Keeps the first four parts and appends ".*". For example, "A.B.C.D.E" gives
            // "A.B.C.D.*", and "A.B.C.D" gives "A.B.C.D.*" as well. With fewer than four parts the
            // wildcard is empty and is replaced by the symbol itself on the next line, so the
            // product step just repeats the exact-symbol step.
            string strProduct = (sym_tmp_list.Count < 4) ? "" : sym_tmp_list[0] + "." + sym_tmp_list[1] + "." + sym_tmp_list[2] + "." + sym_tmp_list[3] + "." + "*";
            if (strProduct == "") strProduct = symbol;

            string path = filePath;
            try
            {
                if (File.Exists(path) == true)
                {
                    // The absolute path is what every later ReadSections, ReadKeys and ReadValue
                    // call receives.
                    path = new FileInfo(path).FullName;
                    // A null section list skips the whole search and leaves the result empty.
                    string[] sections = ReadSections(path);
                    if (sections != null)
                    {
                        string[] keys;
                        // A null or "-" account means no account-specific section is searched; the
                        // else branch goes straight to the "ALL" section.
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            // The section test is a substring match, so any section name
                            // containing the account string qualifies, but keys are then read from
                            // the section named exactly by that string. When no section name
                            // contains it, the "ALL" section is used instead.
                            if (sections == null || sections.Any(s => s.Contains(brokerid_and_account)) == true)
                            {
                                // A null key list from the account section ends the search with an
                                // empty result; it does not fall back to "ALL".
                                keys = ReadKeys(brokerid_and_account, path);
                                if (keys != null)
                                {
                                    // Keys are tried in priority order: exact symbol, then product
                                    // wildcard, then a category key by prefix. The first test that
                                    // passes ends the search even if the value it reads is empty.
                                    // The tests are substring matches on key names, while
                                    // ReadValue is called with the exact name.
                                    if (keys.Any(s => s.Contains(symbol)) == true)
                                    {
                                        result = ReadValue(brokerid_and_account, symbol, path, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)) == true)
                                    {
                                        result = ReadValue(brokerid_and_account, strProduct, path, "");
                                    } else if(symbol.StartsWith("TC.F") == true)
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")) == true)
                                            result = ReadValue(brokerid_and_account, "FUTURE", path, "");
                                    } else if(symbol.StartsWith("TC.O") == true)
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")) == true)
                                            result = ReadValue(brokerid_and_account, "OPTION", path, "");
                                    } else if(symbol.StartsWith("TC.S.") == true)
                                    {
                                        keys = ReadKeys(brokerid_and_account, path);
                                        // Util.GetBondsType splits stock symbols into three
                                        // handled cases: "" reads the STOCK key, "0" reads BOND,
                                        // and "1" reads a key named by a fixed symbol prefix. Any
                                        // other return value leaves the result empty.
                                        string tmpStockType = Util.GetBondsType(symbol);
                                        if (tmpStockType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")) == true)
                                                result = ReadValue(brokerid_and_account, "STOCK", path, "");
                                        }
                                        else if (tmpStockType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")) == true)
                                                result = ReadValue(brokerid_and_account, "BOND", path, "");
                                        }
                                        else if (tmpStockType == "1")
                                        {
                                            // For type "1" the key is read without first testing
                                            // that it exists, and a symbol containing neither
                                            // prefix gets no value.
                                            if(symbol.Contains("TC.S.SSE.204"))
                                                result = ReadValue(brokerid_and_account, "TC.S.SSE.204", path, "");
                                            else if(symbol.Contains("TC.S.SZSE.131"))
                                                result = ReadValue(brokerid_and_account, "TC.S.SZSE.131", path, "");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No section name contains the account, so the same key order runs
                                // against the "ALL" section.
                                keys = ReadKeys("ALL", path);
                                if (keys != null)
                                {
                                    if (keys.Any(s => s.Contains(symbol)) == true)
                                        result = ReadValue("ALL", symbol, path, "");
                                    else if (keys.Any(s => s.Contains(strProduct)) == true)
                                        result = ReadValue("ALL", strProduct, path, "");
                                    else if (symbol.StartsWith("TC.F") == true)
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")) == true)
                                            result = ReadValue("ALL", "FUTURE", path, "");
                                    }
                                    else if (symbol.StartsWith("TC.O") == true)
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")) == true)
                                            result = ReadValue("ALL", "OPTION", path, "");
                                    }
                                    else if (symbol.StartsWith("TC.S.") == true)
                                    {
                                        string tmpStockType = Util.GetBondsType(symbol);
                                        if (tmpStockType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")) == true)
                                                result = ReadValue("ALL", "STOCK", path, "");
                                        }
                                        else if (tmpStockType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")) == true)
                                                result = ReadValue("ALL", "BOND", path, "");
                                        }
                                        else if (tmpStockType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                                result = ReadValue("ALL", "TC.S.SSE.204", path, "");
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                                result = ReadValue("ALL", "TC.S.SZSE.131", path, "");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Account is null or "-": only the "ALL" section is consulted, with
                            // the same key order as the account branch.
                            keys = ReadKeys("ALL", path);
                            if (keys != null)
                            {
                                if (keys.Any(s => s.Contains(symbol)) == true)
                                    result = ReadValue("ALL", symbol, path, "");
                                else if (keys.Any(s => s.Contains(strProduct)) == true)
                                    result = ReadValue("ALL", strProduct, path, "");
                                else if (symbol.StartsWith("TC.F") == true)
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")) == true)
                                        result = ReadValue("ALL", "FUTURE", path, "");
                                }
                                else if (symbol.StartsWith("TC.O") == true)
                                {
                                    if (keys.Any(s => s.Contains("OPTION")) == true)
                                        result = ReadValue("ALL", "OPTION", path, "");
                                }
                                else if (symbol.StartsWith("TC.S.") == true)
                                {
                                    string tmpStockType = Util.GetBondsType(symbol);
                                    if (tmpStockType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")) == true)
                                            result = ReadValue("ALL", "STOCK", path, "");
                                    }
                                    else if (tmpStockType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")) == true)
                                            result = ReadValue("ALL", "BOND", path, "");
                                    }
                                    else if (tmpStockType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                            result = ReadValue("ALL", "TC.S.SSE.204", path, "");
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                            result = ReadValue("ALL", "TC.S.SZSE.131", path, "");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                // The result is assigned only after ReadValue returns, so any exception caught
                // here leaves it empty; the error is logged, not rethrown.
                Func.SystemLogger(Define.LogStatus.NORMAL, this, e.Message + Environment.NewLine + e.StackTrace);
            }

            // Returns the raw "name:value,..." text, or an empty string; parsing is left to
            // IcebergSetting.
            return result;
        }

        /// <summary>
        /// Loads the iceberg parameters for a broker/account and symbol into now_iceberg_enable,
        /// now_iceberg_type, now_iceberg_qty and now_iceberg_ratio, and shows the ratio in
        /// intUpDown_Variance. A value from the user file wins over the default file. When neither
        /// file yields a value the fields are reset to 0, 0, 1, 1. When neither file exists,
        /// nothing changes apart from a log entry.
        /// </summary>
        private void IcebergSetting(string broker_acc,string symbol) {
            try {
                // An empty symbol returns at once, leaving the current iceberg fields and spinner
                // as they were. A null symbol passes this test, fails at the Split below, and is
                // logged by the outer catch.
                if (symbol == "") return;

                // IcebergSetting.ini 內放使用者自訂的設定
                string filePath = Prop.AppManagerPath + "IcebergSetting.ini";
                // IcebergSetting_default.ini 內放預設的設定
                string filePath_default = Prop.AppManagerPath + "IcebergSetting_default.ini";

                // For symbolType 34 the symbol is rewritten by ConvertSymbol before any lookup.
                // Both the user file and the default-file fallback are therefore searched with the
                // converted form.
                if (symbolType == 34)
                {
                    symbol = ConvertSymbol(symbol, symbolType);
                }

                // Stays empty unless the user file produces a value; emptiness decides whether the
                // default file is consulted below.
                string result = "";
                List<string> sym_tmp_list = (symbol.Split('.')).ToList<string>();
                // Same product wildcard as in GetDefauleIcebergSetting, built from the possibly
                // converted symbol: four or more parts give "P1.P2.P3.P4.*", fewer give the symbol
                // itself.
                string strProduct = (sym_tmp_list.Count < 4) ? "" : sym_tmp_list[0] + "." + sym_tmp_list[1] + "." + sym_tmp_list[2] + "." + sym_tmp_list[3] + "." + "*";

                if (strProduct == "") strProduct = symbol;
                string brokerid_and_account = broker_acc;
                // Only the user file's existence decides this branch; the default file is reached
                // through GetDefauleIcebergSetting, which makes its own existence check.
                if (File.Exists(filePath) == true) {
                    filePath = new FileInfo(filePath).FullName;
                    // A null section list leaves the result empty, which then sends the lookup on
                    // to the default file.
                    string[] sections = ReadSections(filePath);
                    if (sections != null) {
                        string[] keys;
                        // Same section choice as the default lookup: a null or "-" account skips
                        // straight to "ALL".
                        if (brokerid_and_account != null && brokerid_and_account != "-") {
                            // The substring test decides between the account's own section and
                            // "ALL"; a matched account section never falls through to "ALL" even
                            // when none of its keys match.
                            if (sections == null || sections.Any(s => s.Contains(brokerid_and_account)) == true) {
                                keys = ReadKeys(brokerid_and_account, filePath);
                                if (keys != null) {
                                    // First passing test wins: exact symbol, product wildcard,
                                    // then category. An empty value read here is not retried at a
                                    // lower priority within this file, but it still triggers the
                                    // default-file fallback.
                                    if (keys.Any(s => s.Contains(symbol)) == true)
                                    {
                                        result = ReadValue(brokerid_and_account, symbol, filePath, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)) == true)
                                    {
                                        result = ReadValue(brokerid_and_account, strProduct, filePath, "");
                                    }
                                    else if (symbol.StartsWith("TC.F") == true)
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")) == true)
                                            result = ReadValue(brokerid_and_account, "FUTURE", filePath, "");
                                    }
                                    else if (symbol.StartsWith("TC.O") == true)
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")) == true)
                                            result = ReadValue(brokerid_and_account, "OPTION", filePath, "");
                                    }
                                    else if (symbol.StartsWith("TC.S.") == true)
                                    {
                                        // Stock subtype picks STOCK, BOND or a fixed-prefix key;
                                        // other subtype values leave the result empty.
                                        string tmpStockType = Util.GetBondsType(symbol);
                                        if (tmpStockType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")) == true)
                                                result = ReadValue(brokerid_and_account, "STOCK", filePath, "");
                                        }
                                        else if (tmpStockType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")) == true)
                                                result = ReadValue(brokerid_and_account, "BOND", filePath, "");
                                        }
                                        else if (tmpStockType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                                result = ReadValue(brokerid_and_account, "TC.S.SSE.204", filePath, "");
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                                result = ReadValue(brokerid_and_account, "TC.S.SZSE.131", filePath, "");
                                        }
                                    }
                                }
                            }
                            else {
                                // Account given but no section name contains it: the "ALL" section
                                // is searched with the same order.
                                keys = ReadKeys("ALL", filePath);
                                if (keys != null) {
                                    if (keys.Any(s => s.Contains(symbol)) == true) {
                                        result = ReadValue("ALL", symbol, filePath, "");
                                    }
                                    else if (keys.Any(s => s.Contains(strProduct)) == true) {
                                        result = ReadValue("ALL", strProduct, filePath, "");
                                    }
                                    else if (symbol.StartsWith("TC.F") == true)
                                    {
                                        if (keys.Any(s => s.Contains("FUTURE")) == true)
                                            result = ReadValue("ALL", "FUTURE", filePath, "");
                                    }
                                    else if (symbol.StartsWith("TC.O") == true)
                                    {
                                        if (keys.Any(s => s.Contains("OPTION")) == true)
                                            result = ReadValue("ALL", "OPTION", filePath, "");
                                    }
                                    else if (symbol.StartsWith("TC.S.") == true)
                                    {
                                        // Same subtype split as the account branch, but against
                                        // "ALL".
                                        string tmpStockType = Util.GetBondsType(symbol);
                                        if (tmpStockType == "")
                                        {
                                            if (keys.Any(s => s.Contains("STOCK")) == true)
                                                result = ReadValue("ALL", "STOCK", filePath, "");
                                        }
                                        else if (tmpStockType == "0")
                                        {
                                            if (keys.Any(s => s.Contains("BOND")) == true)
                                                result = ReadValue("ALL", "BOND", filePath, "");
                                        }
                                        else if (tmpStockType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                                result = ReadValue("ALL", "TC.S.SSE.204", filePath, "");
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                                result = ReadValue("ALL", "TC.S.SZSE.131", filePath, "");
                                        }
                                    }
                                }
                            }
                        }
                        else {
                            // No usable account: only "ALL" is searched.
                            keys = ReadKeys("ALL", filePath);
                            if (keys != null) {
                                if (keys.Any(s => s.Contains(symbol)) == true) {
                                    result = ReadValue("ALL", symbol, filePath, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)) == true) {
                                    result = ReadValue("ALL", strProduct, filePath, "");
                                }
                                else if (symbol.StartsWith("TC.F") == true)
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")) == true)
                                        result = ReadValue("ALL", "FUTURE", filePath, "");
                                }
                                else if (symbol.StartsWith("TC.O") == true)
                                {
                                    if (keys.Any(s => s.Contains("OPTION")) == true)
                                        result = ReadValue("ALL", "OPTION", filePath, "");
                                }
                                else if (symbol.StartsWith("TC.S.") == true)
                                {
                                    // Stock subtype handling mirrors the other two branches.
                                    string tmpStockType = Util.GetBondsType(symbol);
                                    if (tmpStockType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")) == true)
                                            result = ReadValue("ALL", "STOCK", filePath, "");
                                    }
                                    else if (tmpStockType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")) == true)
                                            result = ReadValue("ALL", "BOND", filePath, "");
                                    }
                                    else if (tmpStockType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                            result = ReadValue("ALL", "TC.S.SSE.204", filePath, "");
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                            result = ReadValue("ALL", "TC.S.SZSE.131", filePath, "");
                                    }
                                }
                            }
                        }
                    }
                    // An empty result from the user file falls back to the default file. That
                    // covers no section, no matching key or an empty value. The fallback uses the
                    // original broker/account and the possibly converted symbol.
                    if (result == "") {
                        result = GetDefauleIcebergSetting(broker_acc, symbol);
                    }

                    if (result != "") {
                        // The value is a comma-separated list of name:value items read by position
                        // as enable, type, qty and ratio. Only the text between the first and any
                        // second colon is converted. For example, "a:1,b:2,c:500,d:3" gives enable
                        // 1, type 2, qty 500 and ratio 3.
                        string[] retValueAry = result.Split(',');
                        try {
                            // A list with fewer than four items leaves the remaining fields at
                            // their previous values, not at the reset defaults; for example,
                            // "a:1,b:0" changes only enable and type. An item without a colon, or
                            // with non-integer text, throws here. The fields already assigned keep
                            // their new values, the rest keep their old ones, and the error is
                            // logged.
                            if (retValueAry.Length >= 1) now_iceberg_enable = Convert.ToInt32(retValueAry[0].Split(':')[1]);
                            if (retValueAry.Length >= 2) now_iceberg_type = Convert.ToInt32(retValueAry[1].Split(':')[1]);
                            if (retValueAry.Length >= 3) now_iceberg_qty = Convert.ToInt32(retValueAry[2].Split(':')[1]);
                            if (retValueAry.Length >= 4) now_iceberg_ratio = Convert.ToInt32(retValueAry[3].Split(':')[1]);
                        } catch (Exception e) {
                            Func.SystemLogger(Define.LogStatus.NORMAL, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }
                    else {
                        // No value in either file: the fields are reset to enable 0, type 0, qty 1
                        // and ratio 1.
                        now_iceberg_enable = 0;
                        now_iceberg_type = 0;
                        now_iceberg_qty = 1;
                        now_iceberg_ratio = 1;
                    }

                    // The spinner is set on every path through this branch, even after a parse
                    // error, so it shows whatever ratio the fields ended up holding.
                    intUpDown_Variance.Value = now_iceberg_ratio;
                }
                else if (File.Exists(filePath_default) == true) {

                    // 如果 IcebergSetting.ini 找不到就使用 預設值
                    result = GetDefauleIcebergSetting(broker_acc, symbol);

                    // The user file is absent, so only the default file decides; its result is
                    // parsed and applied exactly as in the branch above.
                    if (result != "") {
                        string[] retValueAry = result.Split(',');
                        try {
                            // Same positional parse: fewer items keep older values, and a
                            // malformed item stops the parse with the earlier fields already
                            // assigned.
                            if (retValueAry.Length >= 1) now_iceberg_enable = Convert.ToInt32(retValueAry[0].Split(':')[1]);
                            if (retValueAry.Length >= 2) now_iceberg_type = Convert.ToInt32(retValueAry[1].Split(':')[1]);
                            if (retValueAry.Length >= 3) now_iceberg_qty = Convert.ToInt32(retValueAry[2].Split(':')[1]);
                            if (retValueAry.Length >= 4) now_iceberg_ratio = Convert.ToInt32(retValueAry[3].Split(':')[1]);
                        } catch (Exception e) {
                            Func.SystemLogger(Define.LogStatus.NORMAL, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }
                    else {
                        // Nothing in the default file either: the same reset to 0, 0, 1, 1.
                        now_iceberg_enable = 0;
                        now_iceberg_type = 0;
                        now_iceberg_qty = 1;
                        now_iceberg_ratio = 1;
                    }

                    // Updated after both the parse and the reset paths, so the spinner matches
                    // now_iceberg_ratio.
                    intUpDown_Variance.Value = now_iceberg_ratio;
                }
                else
                {
                    // Neither file exists: the fields and spinner keep their current values and
                    // only this attention-level entry is written.
                    Func.SystemLogger(Define.LogStatus.ATTENTION, this, "[IcebergSetting] FileNotExist");
                }
            } catch (Exception e) {
                // Catches errors from the Split, ConvertSymbol, the user-file reads or the spinner
                // assignment; fields assigned before the error keep their new values.
                Func.SystemLogger(Define.LogStatus.NORMAL, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns the raw sliced-order setting string for a broker/account and symbol from
        /// SlicedSetting_default.ini. It uses the same section choice and key priority as the
        /// iceberg lookups, and returns an empty string when nothing matches or an error inside the
        /// try is logged. Unlike IcebergSetting, it does no parsing and applies no symbolType
        /// conversion; callers receive the string as stored.
        /// </summary>
        private string GetDefauleSlicedSetting(string broker_acc, string symbol)
        {

            // As with the iceberg files, the name is appended straight onto Prop.AppManagerPath.
            string filePath = Prop.AppManagerPath + "SlicedSetting_default.ini";
            string path = filePath;

            path = new FileInfo(path).FullName;
            // The section list is read before the file's existence is tested, and outside the try
            // block; the search below runs only when the list is non-null and the file exists.
            string[] sections = ReadSections(path);
            string[] keys;
            string result = "";
            List<string> sym_tmp_list = (symbol.Split('.')).ToList<string>();
            // Product wildcard from the first four dot-separated parts plus ".*", or the symbol
            // itself when it has fewer than four parts.
            string strProduct = (sym_tmp_list.Count < 4) ? "" : sym_tmp_list[0] + "." + sym_tmp_list[1] + "." + sym_tmp_list[2] + "." + sym_tmp_list[3] + "." + "*";
            if (strProduct == "") strProduct = symbol;
            string brokerid_and_account = broker_acc;
            try
            {
                // Both conditions must hold, so a missing file or an unreadable section list
                // returns an empty string.
                if (sections != null && File.Exists(filePath) == true)
                {
                    // A null or "-" account goes straight to the "ALL" section in the else branch.
                    if (brokerid_and_account != null && brokerid_and_account != "-")
                    {
                        // Substring match on section names; keys are then read from the section
                        // named exactly by the account string.
                        if (sections.Any(s => s.Contains(brokerid_and_account)) == true)
                        {
                            // A null key list here ends the search empty, with no fallback to
                            // "ALL".
                            keys = ReadKeys(brokerid_and_account, path);
                            if (keys != null)
                            {
                                // First passing test wins even if its value is empty: exact
                                // symbol, product wildcard, then the category by prefix.
                                if (keys.Any(s => s.Contains(symbol)) == true)
                                {
                                    result = ReadValue(brokerid_and_account, symbol, path, "");
                                }
                                else if (keys.Any(s => s.Contains(strProduct)) == true)
                                {
                                    result = ReadValue(brokerid_and_account, strProduct, path, "");
                                }
                                else if (symbol.StartsWith("TC.F") == true)
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")) == true)
                                        result = ReadValue(brokerid_and_account, "FUTURE", path, "");
                                }
                                else if (symbol.StartsWith("TC.O") == true)
                                {
                                    if (keys.Any(s => s.Contains("OPTION")) == true)
                                        result = ReadValue(brokerid_and_account, "OPTION", path, "");
                                }
                                else if (symbol.StartsWith("TC.S.") == true)
                                {
                                    // The stock subtype from Util.GetBondsType picks STOCK for "",
                                    // BOND for "0", and a fixed-prefix key for "1". Other values
                                    // leave the result empty.
                                    string tmpStockType = Util.GetBondsType(symbol);
                                    if (tmpStockType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")) == true)
                                            result = ReadValue(brokerid_and_account, "STOCK", path, "");
                                    }
                                    else if (tmpStockType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")) == true)
                                            result = ReadValue(brokerid_and_account, "BOND", path, "");
                                    }
                                    else if (tmpStockType == "1")
                                    {
                                        // This key is read without a presence check; a "1"-type
                                        // symbol containing neither prefix returns empty.
                                        if (symbol.Contains("TC.S.SSE.204"))
                                            result = ReadValue(brokerid_and_account, "TC.S.SSE.204", path, "");
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                            result = ReadValue(brokerid_and_account, "TC.S.SZSE.131", path, "");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No section name contains the account: the search moves to "ALL" with
                            // the same key order.
                            keys = ReadKeys("ALL", path);
                            if (keys != null)
                            {
                                if (keys.Any(s => s.Contains(symbol)) == true)
                                    result = ReadValue("ALL", symbol, path, "");
                                else if (keys.Any(s => s.Contains(strProduct)) == true)
                                    result = ReadValue("ALL", strProduct, path, "");
                                else if (symbol.StartsWith("TC.F") == true)
                                {
                                    if (keys.Any(s => s.Contains("FUTURE")) == true)
                                        result = ReadValue("ALL", "FUTURE", path, "");
                                }
                                else if (symbol.StartsWith("TC.O") == true)
                                {
                                    if (keys.Any(s => s.Contains("OPTION")) == true)
                                        result = ReadValue("ALL", "OPTION", path, "");
                                }
                                else if (symbol.StartsWith("TC.S.") == true)
                                {
                                    // Same subtype split, but reading from "ALL".
                                    string tmpStockType = Util.GetBondsType(symbol);
                                    if (tmpStockType == "")
                                    {
                                        if (keys.Any(s => s.Contains("STOCK")) == true)
                                            result = ReadValue("ALL", "STOCK", path, "");
                                    }
                                    else if (tmpStockType == "0")
                                    {
                                        if (keys.Any(s => s.Contains("BOND")) == true)
                                            result = ReadValue("ALL", "BOND", path, "");
                                    }
                                    else if (tmpStockType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                            result = ReadValue("ALL", "TC.S.SSE.204", path, "");
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                            result = ReadValue("ALL", "TC.S.SZSE.131", path, "");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No usable account: only the "ALL" section is consulted.
                        keys = ReadKeys("ALL", path);
                        if (keys != null)
                        {
                            if (keys.Any(s => s.Contains(symbol)) == true)
                                result = ReadValue("ALL", symbol, path, "");
                            else if (keys.Any(s => s.Contains(strProduct)) == true)
                                result = ReadValue("ALL", strProduct, path, "");
                            else if (symbol.StartsWith("TC.F") == true)
                            {
                                if (keys.Any(s => s.Contains("FUTURE")) == true)
                                    result = ReadValue("ALL", "FUTURE", path, "");
                            }
                            else if (symbol.StartsWith("TC.O") == true)
                            {
                                if (keys.Any(s => s.Contains("OPTION")) == true)
                                    result = ReadValue("ALL", "OPTION", path, "");
                            }
                            else if (symbol.StartsWith("TC.S.") == true)
                            {
                                // Stock subtype handling mirrors the account branch.
                                string tmpStockType = Util.GetBondsType(symbol);
                                if (tmpStockType == "")
                                {
                                    if (keys.Any(s => s.Contains("STOCK")) == true)
                                        result = ReadValue("ALL", "STOCK", path, "");
                                }
                                else if (tmpStockType == "0")
                                {
                                    if (keys.Any(s => s.Contains("BOND")) == true)
                                        result = ReadValue("ALL", "BOND", path, "");
                                }
                                else if (tmpStockType == "1")
                                {
                                    if (symbol.Contains("TC.S.SSE.204"))
                                        result = ReadValue("ALL", "TC.S.SSE.204", path, "");
                                    else if (symbol.Contains("TC.S.SZSE.131"))
                                        result = ReadValue("ALL", "TC.S.SZSE.131", path, "");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The result is assigned only after a ReadValue returns, so any exception caught
                // here leaves it empty; the error is logged.
                Func.SystemLogger(Define.LogStatus.NORMAL, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            // Returns the raw setting text or an empty string; interpreting its fields is left to
            // the caller.
            return result;
        }

        }
}
