/*
 * Persists strategy settings to INI files and provides shared helpers for the strategy items.
 * SaveStrategy writes an item's fields into a section named by its Guid in the strategy file. The
 * two UpdateHistoryName overloads copy a strategy's name into every history section whose name
 * starts with that Guid. ConvertFromHOT resolves hot-month symbol aliases, and
 * ShowNewOrderPlaceCountMessage shows a modal order-rate notice that the user can turn off. The
 * static paths and account list are shared by all callers.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace StrategySetting
{
    public static class Common
    {
        /// <summary>
        /// Path of the strategy INI file. SaveStrategy fills it in on first use while it is still
        /// empty.
        /// </summary>
        public static string file = "";

        /// <summary>
        /// Path of the history INI file. Both update methods do nothing while no file exists at
        /// this path.
        /// </summary>
        public static string file_history = "";
        public static List<TradingAccount> list_tradingAccount = new List<TradingAccount>();

        public static void SaveStrategy(StrategyItem item)
        {
            // The path is set only once, so a value assigned elsewhere beforehand is kept.
            if (string.IsNullOrEmpty(file))
            {
                System.IO.FileInfo finfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                // The strategy file sits in the same directory as the entry assembly's executable.
                file = finfo.Directory.FullName + "\\OrderStrategy.ini";
            }
            // Settings are written only into a file that already exists. When it is absent, the
            // call returns without saving anything.
            if (System.IO.File.Exists(file))
            {
                TCoreAPI.Util.WriteString(item.Guid, "Name", item.Name.ToString(), file, "utf-8");
                TCoreAPI.Util.WriteString(item.Guid, "SetQty", item.Qty.ToString(), file, "utf-8");
                TCoreAPI.Util.WriteString(item.Guid, "PriceType", item.PriceType.ToString(), file, "utf-8");
                // Stored as "1" or "0", which is the form the StrategyItem constructor reads back.
                TCoreAPI.Util.WriteString(item.Guid, "Sliced", item.EnableSliced ? "1" : "0", file, "utf-8");
                TCoreAPI.Util.WriteString(item.Guid, "PositionEffect", item.PositionEffect.ToString(), file, "utf-8");
            }
        }

        public static void UpdateHistoryName(StrategyItem item)
        {
            if (System.IO.File.Exists(file_history))
            {
                string[] sections = TCoreAPI.Util.ReadSections(file_history);
                if (sections != null)
                {
                    foreach (var s in sections)
                    {
                        // This is a prefix match, so every history section whose name begins with
                        // the Guid is renamed, not only an exact match.
                        if (s.StartsWith(item.Guid))
                        {
                            TCoreAPI.Util.WriteString(s, "Name", item.Name, file_history, "utf-8");
                        }
                    }
                }
            } 
        }

        public static void UpdateHistoryName(string StrategyGuid)
        {
            if (System.IO.File.Exists(file_history))
            {
                // The name is read from this Guid's section of the strategy file. An empty string
                // is used when the key is absent.
                string name = TCoreAPI.Util.ReadString(StrategyGuid, "Name", "", file, "utf-8");
                string[] sections = TCoreAPI.Util.ReadSections(file_history);
                if (sections != null)
                {
                    foreach (var s in sections)
                    {
                        if (s.StartsWith(StrategyGuid))
                        {
                            TCoreAPI.Util.WriteString(s, "Name", name, file_history, "utf-8");
                        }
                    }
                }
            }
        }

        public static string ConvertFromHOT(string strSymbol)
        {
            string ret = strSymbol;
            string[] ss = strSymbol.Split('.');
            // Only symbols with at least five dot-separated parts are examined, and the fifth part
            // selects the lookup. For example, "A.B.C.D.HOT" is resolved through "HotMonth" and
            // "A.B.C.D.HOT2" through "HotMonth2". "A.B.C" is returned unchanged.
            if (ss.Length > 4)
            {
                if (ss[4] == "HOT")
                {
                    ret = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth", strSymbol);
                }
                else if (ss[4] == "HOT2")
                {
                    ret = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth2", strSymbol);
                }
            }

            return ret;
        }

        public static void ShowNewOrderPlaceCountMessage(FrameworkElement element)
        {
            // Any exception from reading settings or showing the dialog is caught and ignored, so
            // the caller continues.
            try
            {
                // Starts from the app-wide stored flag, which defaults to "0", so the notice stays
                // hidden unless some setting reads "1".
                string strYesOrNo = I4Framework.Func.GetAppGlobalPermanentData("ShowNewOrderPlaceCountMessage", "0");
                string iniFilePath = Prop.AppGlobalRootPath + "UserSetting.ini";
                if (File.Exists(iniFilePath))
                {
                    var setting = TCoreAPI.Util.ReadString("Common", "ShowNewOrderPlaceCountMessage", "", iniFilePath);
                    // A non-empty value in the user's UserSetting.ini overrides the app-wide flag.
                    if (!string.IsNullOrEmpty(setting))
                        strYesOrNo = setting;
                }

                if (strYesOrNo == "1")
                {
                    var dialogWindow = new TCoreAPI.DialogWindow(false)
                    {
                        Width = 350,
                        Height = 200,
                        Owner = Window.GetWindow(element),
                        txtBlock1 = { Text = Func.GetResource("CommonDialogMsg.1", "触发每秒下单数限制设定，程式开启自适应，延迟发单。").ToString() },
                        btn_no = { Visibility = Visibility.Collapsed },
                        checkBox = {
                            Visibility = Visibility.Visible, Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示").ToString()
                        }
                    };
                    dialogWindow.ShowDialog();
                    // Ticking the checkbox writes "0" to the user setting, which suppresses the
                    // notice on later calls.
                    if (dialogWindow.checkBox.IsChecked == true)
                    {
                        TCoreAPI.Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", "0", iniFilePath);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
