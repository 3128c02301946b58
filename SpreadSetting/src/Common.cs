/*
 * Static helpers and shared state for spread settings. SaveSpread writes a spread definition to an
 * INI file as keys under a section named by the item's Guid. ConvertFromHOT turns a HOT or HOT2
 * continuous symbol into the contract it currently maps to. GetAccount maps a symbol's exchange
 * and product prefix to an account key and looks that key up in list_tradingAccount.
 * ShowNewOrderPlaceCountMessage shows a dialog about the order-rate limit, and the user can turn
 * it off. SaveSpread sets file and file_account on its first call when file is empty. GetAccount
 * reads file_account and list_tradingAccount, so both must be populated before it can return an
 * account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;
using System.Windows;

namespace SpreadSetting
{
    public static class Common
    {
        /// <summary>
        /// Saves one spread as nine keys in the INI section named by item.Guid. Saving the same
        /// Guid again overwrites those keys rather than adding a section.
        /// </summary>
        public static void SaveSpread(SpreadItem item)
        {
            // The path is set only when file is empty, so a path assigned earlier is kept. Both
            // path fields then point to OrderSpread.ini in the entry assembly's directory.
            if (string.IsNullOrEmpty(file))
            {
                System.IO.FileInfo Fi = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                file = Fi.Directory.FullName + "\\OrderSpread.ini";
                file_account = Fi.Directory.FullName + "\\OrderSpread.ini";
            }
            Util.WriteString(item.Guid, "Name", item.Name.ToString(), file);
            Util.WriteString(item.Guid, "SpreadSymbol", item.SpreadSymbol.ToString(), file);
            // Symbol and Qty hold the dictionary's keys and values joined by commas. A dictionary
            // enumerates Keys and Values in matching order, so the nth symbol pairs with the nth
            // quantity; for example, two legs give "A,B" and "1,2".
            Util.WriteString(item.Guid, "Symbol", string.Join(",", item.dict_SymbolQty.Keys.ToList()), file);
            Util.WriteString(item.Guid, "Qty", string.Join(",", item.dict_SymbolQty.Values.ToList()), file);
            // The spread's own quantity is stored as SetQty, because the Qty key already holds the
            // per-leg quantities.
            Util.WriteString(item.Guid, "SetQty", item.Qty.ToString(), file);
            Util.WriteString(item.Guid, "Formula", item.Formula, file);
            Util.WriteString(item.Guid, "PriceType", item.PriceType.ToString(), file);
            // Stored as "1" only when EnableSliced is exactly true; anything else writes "0".
            Util.WriteString(item.Guid, "Sliced", (item.EnableSliced == true ? "1" : "0"), file);
            Util.WriteString(item.Guid, "PositionEffect", item.PositionEffect.ToString(), file);
        }

        /// <summary>
        /// INI file that SaveSpread writes spread definitions to. It stays empty until assigned.
        /// </summary>
        public static string file = "";
        /// <summary>
        /// Cache of trading accounts that GetAccount searches. Callers must fill it, otherwise
        /// GetAccount returns null.
        /// </summary>
        public static List<Puzzle.Predefine.Domains.Services.Order.TradingAccount> list_tradingAccount = new List<Puzzle.Predefine.Domains.Services.Order.TradingAccount>();
        /// <summary>
        /// INI file whose ACCOUNT section GetAccount reads. SaveSpread sets it to the same path as
        /// file.
        /// </summary>
        public static string file_account = "";
        public static string file_history = "";
        /// <summary>
        /// Resolves a continuous symbol to a concrete one. For example, "TC.F.SHFE.rb.HOT" splits
        /// into five parts, part four is "HOT", so the HotMonth lookup supplies the result.
        /// </summary>
        public static string ConvertFromHOT(string strSymbol)
        {
            string strResult = strSymbol;
            string[] ss = strSymbol.Split('.');
            // Symbols with fewer than five dot-separated parts, or any fifth part other than HOT
            // or HOT2, are returned unchanged.
            if(ss.Length>4)
            {
                if (ss[4] == "HOT")
                {
                    strResult = Util.GetSingleInstrumentInfo("HotMonth", strSymbol);
                }
                else if (ss[4] == "HOT2")
                {
                    strResult = Util.GetSingleInstrumentInfo("HotMonth2", strSymbol);
                }
            }
            return strResult;
        }

        /// <summary>
        /// Returns the account configured for the symbol's exchange and product type, or null when
        /// no prefix matches, the key is empty, or no acceptable account is found.
        /// </summary>
        public static Puzzle.Predefine.Domains.Services.Order.TradingAccount GetAccount(string symbol)
        {
            Puzzle.Predefine.Domains.Services.Order.TradingAccount result = null;
            string accountkey = "";
            // The first matching prefix wins. Futures and options on SSE and SZSE share one "FO"
            // key, while the other exchanges keep separate F and O keys.
            if (symbol.StartsWith("TC.S.SSE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "SSE.S", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.SSE") || symbol.StartsWith("TC.O.SSE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "SSE.FO", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.CFFEX"))
            {
                accountkey = Util.ReadString("ACCOUNT", "CFFEX.F", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.O.CFFEX"))
            {
                accountkey = Util.ReadString("ACCOUNT", "CFFEX.O", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.S.SZSE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "SZSE.S", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.SZSE") || symbol.StartsWith("TC.O.SZSE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "SZSE.FO", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.SHFE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "SHFE.F", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.O.SHFE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "SHFE.O", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.DCE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "DCE.F", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.O.DCE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "DCE.O", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.CZCE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "CZCE.F", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.O.CZCE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "CZCE.O", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.INE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "INE.F", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.O.INE"))
            {
                accountkey = Util.ReadString("ACCOUNT", "INE.O", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.F.GFEX"))
            {
                accountkey = Util.ReadString("ACCOUNT", "GFEX.F", "", file_account, "utf-8", 1024);
            }
            else if (symbol.StartsWith("TC.O.GFEX"))
            {
                accountkey = Util.ReadString("ACCOUNT", "GFEX.O", "", file_account, "utf-8", 1024);
            }

            // An empty key skips the search entirely and leaves result null.
            if (!string.IsNullOrEmpty(accountkey))
            {
                foreach (var obj in list_tradingAccount)
                {
                    // The stored key has the form BrokerId-AccountId, and only the first account
                    // whose concatenation matches is considered.
                    if (obj.BrokerId + "-" + obj.AccountId == accountkey)
                    {
                        // Non-group accounts are returned directly. Group accounts are returned
                        // unless their order type is Internal_Simulation or UNGroupingAllocation.
                        if (obj.AccountGroupType == Puzzle.Predefine.Domains.Services.Order.AccountGroupType.Group)
                        {
                            if (obj.GrpAcctOrdType == Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.Internal_Simulation
                                || obj.GrpAcctOrdType == Puzzle.Predefine.Domains.Services.Order.GrpAcctOrdTypeType.UNGroupingAllocation)
                            {
                                // Stops the search with result still null, so a later entry with
                                // the same key is never tried.
                                break;
                            }
                            result = obj;
                            break;
                        }
                        else
                        {
                            result = obj;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Shows the order-rate-limit notice only when the setting resolves to "1". Any exception
        /// is swallowed, so a failure only means the dialog does not appear.
        /// </summary>
        public static void ShowNewOrderPlaceCountMessage(FrameworkElement element)
        {
            try
            {
                // The global value, defaulting to "0", applies only when UserSetting.ini is
                // missing or has no value for this key.
                string result = I4Framework.Func.GetAppGlobalPermanentData("ShowNewOrderPlaceCountMessage", "0", true);
                // No separator is added, so AppGlobalRootPath must already end with one.
                string filePath = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
                if (System.IO.File.Exists(filePath))
                {
                    string isched = Util.ReadString("Common", "ShowNewOrderPlaceCountMessage", "", filePath);
                    if (!string.IsNullOrEmpty(isched))
                    {
                        result = isched;
                    }
                }
                if (result == "1")
                {
                    // A modal notice with the No button hidden and a "don't show again" checkbox.
                    // The window that contains element owns it.
                    DialogWindow dia = new DialogWindow(false)
                    {
                        Width = 350D,
                        Height = 200D,
                        Owner = Window.GetWindow(element),
                        txtBlock1 = { Text = I4Framework.Func.GetResource("CommonDialogMsg.1", "触发每秒下单数限制设定，程式开启自适应，延迟发单。").ToString() },
                        btn_no = { Visibility = Visibility.Collapsed },
                        checkBox = { Visibility = Visibility.Visible, Content = I4Framework.Func.GetResource("CommonDialogMsg.2", "下次不再提示").ToString() },
                    };
                    // ShowDialog blocks until the dialog closes, so the checkbox state read next
                    // is the user's final choice.
                    dia.ShowDialog();
                    if (dia.checkBox.IsChecked == true)
                    {
                        // Writing "0" makes the UserSetting.ini value override the global setting,
                        // so later calls skip the dialog.
                        Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", "0", filePath);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
