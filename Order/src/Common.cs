/*
 * Shared state and helpers for the order screens, kept in one static class. Static collections and
 * dictionaries hold margin, report, position, exercise and account data, and settings read at type
 * load. The three margin helpers take _marginDataLock around each change to marginDatas. The
 * methods export a grid to CSV, send stock and futures or options orders through
 * ToggleButtons.TradeAPI, split spread symbols and build their display names, and create engine
 * data objects through a loader DLL, with a registered COM class as the fallback.
 * GetTCoreExeFilepath, GetQuotePreferenceSetting and GetUnderlyingO cache what they read, so later
 * calls can skip the registry, file and instrument lookups.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;

namespace Order
{
    public static partial class Common
    {
        #region [Field]
        #region dllimport
        /// <summary>
        /// SetLastError is on, so a failure code could be read through Marshal.GetLastWin32Error
        /// after the call. The Get*Item methods below ignore the returned bool, so when this call
        /// fails the search path stays as it was and the LoadApi call that follows decides the
        /// outcome.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);
        /// <summary>
        /// Takes the engine folder and an object name string and returns a COM object as IDispatch.
        /// The Get*Item methods call it only on their worker threads and cast the result straight
        /// to a wrapper interface, so a failed load shows up there as null or as a cast exception.
        /// </summary>
        [DllImport("ApiLoader64.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);
        [DllImport("ApiLoader64.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void FreeApiLib();
        /// <summary>
        /// Declared as an IUnknown-based interface, so the marshaler can return the loaded object
        /// without late binding. The methods in this file only cast what LoadApi returns to a
        /// wrapper type and call none of the members listed here.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatch
        {
            /// <summary>
            /// COM calls these members by their slot position in the vtable, not by name. They must
            /// stay in this order; adding, removing or reordering one would shift every slot after
            /// it.
            /// </summary>
            [PreserveSig]
            int GetTypeInfoCount();
            [return: MarshalAs(UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(
                [In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                [In, MarshalAs(UnmanagedType.U4)] int lcid);
            /// <summary>
            /// SizeParamIndex = 2 points at cNames, so both rgszNames and rgDispId are marshaled
            /// with cNames elements, and the caller must allocate rgDispId with that length.
            /// </summary>
            void GetIDsOfNames(
                [In] ref Guid riid,
                [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)
        ]
        string[] rgszNames,
                [In, MarshalAs(UnmanagedType.U4)] int cNames,
                [In, MarshalAs(UnmanagedType.U4)] int lcid,
                [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)] int[] rgDispId);
        }
        #endregion
        #region Parameter
        public static string[] M2_TCSystemName = new string[] { "AlgoMaster", "AlgoM2", "MCVolTrader", "M2", "M2Lite" };
        public static bool IsM2 = false;
        /// <summary>
        /// Cache for SetRenderModeSoftwareOnly. Only the text "1" turns software rendering on; any
        /// other stored value leaves rendering as it is.
        /// </summary>
        private static string Master2_RenderModeSoftwareOnly = "";
        /// <summary>
        /// Starts true, so each Get*Item method first tries the loader DLL on a worker thread. When
        /// set to false, they go straight to the registered COM class and also skip their "new api"
        /// log line.
        /// </summary>
        public static bool ApiLoader_is_ready = true;
        public static bool TCTradeAPI_is_ready = true;
        #endregion

        #region Common
        /// <summary>
        /// Kept as the text "0" or "1", not as a bool. ColumnSettingWindow's constructor overwrites
        /// it with the stored MarginIsInteger value each time a settings window is built.
        /// </summary>
        public static string isDecimal = "0";
        /// <summary>
        /// ColumnSettingWindow's constructor sets this with Convert.ToInt32 on the stored
        /// AvgPriceShowDigitLength text. A stored value that is not a whole number makes that
        /// conversion throw in the constructor.
        /// </summary>
        public static int ShowDigitLength = 0;
        public static string ShortDollarGreeks = "0";
        public static SumMarginData SummarginData = new SumMarginData();
        public static SummaryPositionData SumPositionData = new SummaryPositionData();
        public static SummaryPositionData SumPositionData2 = new SummaryPositionData();
        /// <summary>
        /// An extension method, so callers write amount.Normalize(). Dividing by one cannot
        /// overflow, so even values near decimal's limits come back unchanged apart from the scale.
        /// </summary>
        public static Decimal Normalize(this Decimal value)
        {
            // Dividing by 1 with 33 decimal places forces the result's scale to the smallest that
            // still holds the value, so trailing zeros drop: 1.500m becomes 1.5 and 2.000m becomes
            // 2. The value itself never changes, only the printed form.
            return value / 1.000000000000000000000000000000000m; ;
        }
        #region ########## US ##########
        /// <summary>
        /// This initializer and the ones that follow run once, when Common is first touched. A
        /// later change to DefaultMarginCurrency in the stored properties is not seen here unless
        /// something assigns the field again. The default is "CNY".
        /// </summary>
        public static string MarginCurreccy = Func.GetAppCommonProperty("DefaultMarginCurrency", "CNY").ToString();//8.5
        public static string PositionnCurreccy = Func.GetAppCommonProperty("DefaultPositionCurrency", "CNY").ToString();//8.5
        /// <summary>
        /// ColumnSettingWindow compares this with "Dark" to apply the BlackWindow style. Like the
        /// fields above, it is read only once at type load.
        /// </summary>
        public static string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        #endregion
        #region ######### base currency ##########
        public static string BaseCurrencyString = "BaseCurrency";
        #endregion

        /// <summary>
        /// Read once at type load. CalcRisk tests this cached text against "1" on every call, so
        /// the ratio direction follows the value at startup, not later changes to the stored
        /// setting.
        /// </summary>
        public static string MarginLevelCal = Func.GetAppGlobalPermanentData("MarginLevelCal", "1");
        #endregion

        #region Setting
        /// <summary>
        /// Plain string concatenation, so AppGlobalRootPath must already end with a path separator
        /// for this to point inside that folder.
        /// </summary>
        public static string user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";
        /// <summary>
        /// The display-type strings and the decimal multiples below start out matching ("0" with 1,
        /// "100" with 100). Nothing in this file keeps each pair in step, so code that changes one
        /// must also change its partner.
        /// </summary>
        public static string IVDisplayType = "0";
        public static string DeltaDisplayType = "100";
        public static decimal iv_multiple = 1;
        public static decimal delta_multiple = 100;
        #endregion

        /// <summary>
        /// PrintLog copies this list and list_all_position with ToList before looping over them.
        /// </summary>
        public static List<MarginData> list_all_margin = new List<MarginData>();
        public static List<ReportData> list_all_report = new List<ReportData>();
        public static List<PositionData> list_all_position_temp = new List<PositionData>();
        public static List<PositionData> list_all_position = new List<PositionData>();
        public static List<PositionData> list_all_position2 = new List<PositionData>();
        public static ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
        public static ObservableCollection<PositionData> positionDatasSum = new ObservableCollection<PositionData>();
        public static ObservableCollection<PositionData> positionDatas2 = new ObservableCollection<PositionData>();
        public static ObservableCollection<ExerciseData> exerciseDatas = new ObservableCollection<ExerciseData>();
        public static ObservableCollection<LockReportData> lockReportDatas = new ObservableCollection<LockReportData>();
        public static ObservableCollection<CoverQtyData> coverQtyDatas = new ObservableCollection<CoverQtyData>();
        public static ObservableCollection<MarginData> marginDatas = new ObservableCollection<MarginData>();
        public static List<ClosedPositionData> closedPositionDatas = new List<ClosedPositionData>();
        public static ObservableCollection<CombReportData> combReportDatas = new ObservableCollection<CombReportData>();
        public static ObservableCollection<CommonGenerayQueryData> autoExerciseDatas = new ObservableCollection<CommonGenerayQueryData>();
        public static ObservableCollection<PositionData> optPositionDatas = new ObservableCollection<PositionData>();
        public static ObservableCollection<ClosedPositionData> closedPositionSummary = new ObservableCollection<ClosedPositionData>();
        public static Dictionary<string, ClosedPositionData> dic_closedPositionSummary = new Dictionary<string, ClosedPositionData>();
        public static Dictionary<string, bool> dict_broker_acc_hasBaseCurrency = new Dictionary<string, bool>();//12w1
        public static List<UserControl2> list_uc2 = new List<UserControl2>();
        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> dict_groupID_showAcc = new Dictionary<string, List<string>>();
        /// <summary>
        /// Default digit counts: four for each Greek, two for IV.
        /// </summary>
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_Rho = 4;
        public static int frac_IV = 2;

        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// GetSubBrokerAccountList reads this map. The key is a group ID, and each value lists
        /// members written as "broker:acc". Entries without a colon are skipped there.
        /// </summary>
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();

        public static ConcurrentDictionary<string, RPTExecutionReport> reportMap = new ConcurrentDictionary<string, RPTExecutionReport>();

        public static ConcurrentDictionary<string, ADIMargin> marginMap = new ConcurrentDictionary<string, ADIMargin>();

        /// <summary>
        /// Thread-safe maps for per-account profit figures. Concurrent readers and writers need no
        /// extra locking for single operations on them.
        /// </summary>
        public static ConcurrentDictionary<string, decimal> m_dict_AccPL = new ConcurrentDictionary<string, decimal>();
        public static ConcurrentDictionary<string, decimal> m_dict_AccPLFuture = new ConcurrentDictionary<string, decimal>();

        public static ConcurrentDictionary<string, ReportData> dict_reportData = new ConcurrentDictionary<string, ReportData>();
        public static ConcurrentDictionary<string, MarginData> dict_marginData = new ConcurrentDictionary<string, MarginData>();

        /// <summary>
        /// Unlike the ConcurrentDictionary maps above, these and the account-table maps below are
        /// plain Dictionary objects with no locking of their own. Writes from more than one thread
        /// need outside coordination.
        /// </summary>
        public static Dictionary<string, decimal> m_dict_AccMVO = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_AccMVS = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_AccOTEnPL = new Dictionary<string, decimal>();//12w3
        #region AccountTable

        public static Dictionary<string, int> m_dict_Status = new Dictionary<string, int>();
        public static Dictionary<string, decimal> m_dict_UsedMargin = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_FrozenMargin = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_Commission = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_OpenAmount = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_CloseAmount = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_CloseProfitByDate = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_CloseProfitByTrade = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_PreMargin = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_FrozenCash = new Dictionary<string, decimal>();//OpenOrderFrozenCost2
        public static Dictionary<string, decimal> m_dict_CashIn = new Dictionary<string, decimal>();//withdraw-deposit
        public static Dictionary<string, decimal> m_dict_StrikeFrozen = new Dictionary<string, decimal>();//execution frozen
        public static Dictionary<string, decimal> m_dict_StrikeFrozenAmount = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_AbandonFrozen = new Dictionary<string, decimal>();//execution frozen

        //Combination Preview
        public static Dictionary<string, decimal> m_dict_CombLongPosition = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_CombShortPosition = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_CombLongFrozen = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_CombShortFrozen = new Dictionary<string, decimal>();

        
        public static List<string> list_filter_position_symbol = new List<string>();
        public static Dictionary<string, string> dict_broker_id_name = new Dictionary<string, string>();
        public static double ColsedPositionHeight = 90;
        #endregion

        public static Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();
        public static Dictionary<string, string> dict_reportID_symbol = new Dictionary<string, string>();
        public static Dictionary<string, Dictionary<string, int>> dict_acc_reportID_workBuyQty = new Dictionary<string, Dictionary<string, int>>();
        public static Dictionary<string, Dictionary<string, int>> dict_acc_reportID_workSellQty = new Dictionary<string, Dictionary<string, int>>();
        public static ConcurrentDictionary<string, ExerciseData> dict_exerciseData = new ConcurrentDictionary<string, ExerciseData>();
        public static Dictionary<string, FastOrderBox.FastOrderBoxMainWindow> dict_orderWin = new Dictionary<string, FastOrderBox.FastOrderBoxMainWindow>();
        public static ConcurrentDictionary<string, List<string>> dict_symbolLookUp = new ConcurrentDictionary<string, List<string>>();
        #endregion

        /// <summary>
        /// Skips a row that Contains already finds, so calling this twice with the same object adds
        /// it once. Contains uses MarginData's Equals, which compares references unless that class
        /// overrides it. The from argument is only written to the debug log.
        /// </summary>
        public static void AddMarginData(MarginData data, string from)
        {
            try
            {
                // All three margin helpers take this same lock, so an add, a remove and a clear
                // never overlap one another. Code that changes marginDatas without this lock is
                // not covered by it.
                lock (_marginDataLock)
                {
                    if (!marginDatas.Contains(data))
                    {
                        marginDatas.Add(data);
                        TCoreAPI.Logger.Debug("Common", "[AddMarginData] marginDatas add from=" + from + " BrokerID=" + data.BrokerID + " Account=" + data.Account
                            + "CurrencyToClient=" + data.CurrencyToClient + " CurrencyToSystem=" + data.CurrencyToSystem + " OB=" + data.OB);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Remove returns false and changes nothing when the row is absent. The debug line is
        /// written either way, so the log can show removes that had no effect.
        /// </summary>
        public static void RemoveMarginData(MarginData data, string from)
        {
            try
            {
                lock (_marginDataLock)
                {
                    marginDatas.Remove(data);
                    TCoreAPI.Logger.Debug("Common", "[RemoveMarginData] marginDatas remove from=" + from + " BrokerID=" + data.BrokerID + " Account=" + data.Account
                        + "CurrencyToClient=" + data.CurrencyToClient + " CurrencyToSystem=" + data.CurrencyToSystem + " OB=" + data.OB);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Clear raises one Reset notification to bound views instead of one Remove per row.
        /// </summary>
        public static void ClearMarginData()
        {
            try
            {
                lock (_marginDataLock)
                {
                    marginDatas.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Declared after the methods that use it. As a static readonly field it is initialized
        /// with the class, before any of those methods can run.
        /// </summary>
        private static readonly object _marginDataLock = new object();

        /// <summary>
        /// Does nothing, not even logging, when TradeAPI is null. Otherwise it makes exactly two
        /// DoSomething calls: the first with 12 and 1, the second with 12 and is32or64 when that is
        /// 32 or 64, or with 12 and 1 again for any other value. result is reset before each call
        /// and is not read afterward.
        /// </summary>
        public static void RegisterTCoreDLL(int is32or64)
        {
            try
            {
                if (ToggleButtons.TradeAPI != null)
                {
                    Func.SystemLogger(LogStatus.Info, null, "[RegisterTCoreDLL] start is32or64=" + is32or64);
                    object result = null;
                    ToggleButtons.TradeAPI.DoSomething(12, 1, "", ref result);
                    if (is32or64 == 32 || is32or64 == 64)
                    {
                        result = null;
                        ToggleButtons.TradeAPI.DoSomething(12, is32or64, "", ref result);
                    }
                    else
                    {
                        result = null;
                        ToggleButtons.TradeAPI.DoSomething(12, 1, "", ref result);
                    }
                    Func.SystemLogger(LogStatus.Info, null, "[RegisterTCoreDLL] end");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Output goes through Trace, so the lines appear only where a trace listener is attached,
        /// for example a debugger's output window.
        /// </summary>
        public static void PrintLog()
        {
            try
            {
                Trace.WriteLine("╔════════════════════════════════════════════════════");
                // The list is copied with ToList before the loop, so another thread adding or
                // removing positions while logging does not throw a collection-modified error
                // inside the foreach.
                foreach (PositionData data in list_all_position.ToList())
                {
                    // An exception from this lookup or its PointValue is caught at the end of the
                    // method. The rest of the position dump and the whole margin section are then
                    // skipped.
                    string point_value = Util.GetInstrumentInfo(data.Symbol).PointValue;
                    // Stored prices are scaled by 10^10 here, so a raw AvgPrice of 1234500000000
                    // logs as 123.45. The same factor applies to the long and short average prices
                    // below.
                    decimal AvgPrice = data.AvgPrice / 10000000000m;
                    decimal LongAvgPrice = data.LongAvgPrice / 10000000000m;
                    decimal ShortAvgPrice = data.ShortAvgPrice / 10000000000m;
                    Trace.WriteLine("╠ [PrintLog] (Position) ●HasPrice=" + data.HasPrice + " ●Account=" + data.Account + " ●AccountName=" + data.AccountName + " ●BrokerID=" + data.BrokerID
                        + " ●Symbol=" + data.Symbol
                        + " ●TradingPrice=" + data.TradingPrice + " ●ReferencePrice=" + data.ReferencePrice + " ●point_value=" + point_value
                        + " ●Qty=" + data.Qty
                        + " ●Side=" + data.Side + " ●SumLongQty=" + data.SumLongQty + " ●SumShortQty=" + data.SumShortQty
                        + " ●MarketValue=" + data.MarketValue + " ●AvgPrice=" + AvgPrice + " ●PositionCost=" + data.PositionCost
                        + " ●LongAvgPrice=" + LongAvgPrice + " ●ShortAvgPrice=" + ShortAvgPrice + " ●DayPL=" + data.DayPL + " ●OpenPL=" + data.OpenPL);
                }
                Trace.WriteLine("╚════════════════════════════════════════════════════");

                Trace.WriteLine("╔════════════════════════════════════════════════════");
                // Copied with ToList for the same reason as the position list above.
                foreach (MarginData data in list_all_margin.ToList())
                {
                    Trace.WriteLine("╠ [PrintLog] (Margin) Account=" + data.Account + " AccountName=" + data.AccountName + " BrokerID=" + data.BrokerID
                        + " CurrencyToClient=" + data.CurrencyToClient + " CurrencyToSystem=" + data.CurrencyToSystem);
                    // Each margin line logs the formula behind the field next to the value of
                    // every term, so a wrong Dynamic, ExcessEquity or NetLiquidityValue can be
                    // traced to the term that caused it from the log alone.
                    Trace.WriteLine("╠ [PrintLog] (Margin) 1. Dynamic(" + data.Dynamic + ") = EndingBalance(" + data.EndingBalance
                        + ") + GrossPL(" + data.GrossPL + ") + OpenTradeEquityFuture(" + data.OpenTradeEquityFuture + ") + OptionPremium(" + data.OptionPremium + ") + CashIn(" + data.CashIn + ") - Commission(" + data.Commission + ") + MVS(" + data.MVS + ")");
                    Trace.WriteLine("╠ [PrintLog] (Margin) 2. ExcessEquity(" + data.ExcessEquity + ") = Dynamic(" + data.Dynamic
                        + ") - CurrMargin(" + data.CurrMargin + ") - FrozenMargin(" + data.FrozenMargin + ") - FrozenCommission(" + data.FrozenCommission  + ") - DeliveryMargin(" + data.DeliveryMargin + ") - FrozenCash(" + data.FrozenCash + ") + Credit(" + data.Credit + ")");
                    Trace.WriteLine("╠ [PrintLog] (Margin) 3. NetLiquidityValue(" + data.NetLiquidityValue
                        + ") = Dynamic(" + data.Dynamic + ") + MVO(" + data.MVO + ") + MVS(" + data.MVS + ")");
                }
                Trace.WriteLine("╚════════════════════════════════════════════════════");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A new Regex is compiled on every call. "12.5" and "-3" pass, and "1e5" fails because 'e'
        /// is outside the allowed set. A null text makes IsMatch throw ArgumentNullException, which
        /// nothing here catches.
        /// </summary>
        public static bool IsTextAllowed_Num(string text)
        {
            // Only digits, dot and minus are allowed, but their order is not checked: "1-2.3.4"
            // passes. An empty string also passes, because nothing in it matches the disallowed
            // set.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// "3.14" passes, and "-5" fails because of the minus sign.
        /// </summary>
        public static bool IsTextAllowed_PosNum(string text)
        {
            // Same as IsTextAllowed_Num but without the minus sign; an empty string passes.
            Regex regex = new Regex("[^0-9.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// "42" passes, and "10.5" fails because of the dot.
        /// </summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            // Digits only; an empty string passes.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Writes the visible text and template columns of a grid to a CSV file the user picks, in
        /// on-screen column order. type picks the row class: 0 MarginData, 1 ReportData, 2 and 6
        /// PositionData, 3 and 5 ClosedPositionData, 4 ExerciseData. Any other type still writes
        /// the header and the separators, but no cell values. Errors are logged and the export
        /// stops.
        /// </summary>
        public static void ExportCsv(DataGrid dataGrid, string name, int type)
        {
            try
            {
                // Holds only the header line. It is built by repeated string concatenation in the
                // same column order as the row strings.
                string csv = "";
                List<string> rows = new List<string>();
                // There is one row string for each grid item, and it grows one column at a time.
                // rows[y] must stay at the same index as Items[y].
                for (int i = 0; i < dataGrid.Items.Count; ++i) { string str = ""; rows.Add(str); }
                // The outer loop counts display positions. For each one, the inner loop finds the
                // single visible column shown there, so the file follows the order the user sees,
                // not the order the columns were declared in. When a column at some position is
                // hidden, nothing is written for that position. The next visible column still adds
                // its leading comma, because displayIndex is greater than 0, so an extra empty field can
                // appear.
                for (int displayIndex = 0; displayIndex < dataGrid.Columns.Count; ++displayIndex)
                {
                    // For each display position, this walks the columns in declaration order
                    // again. With 20 columns that is 400 column checks before any cell is read.
                    foreach (var e in dataGrid.Columns)
                    {
                        DataGridTextColumn col = e as DataGridTextColumn;
                        if (col != null && col.Visibility == Visibility.Visible && col.DisplayIndex == displayIndex)
                        {
                            if (displayIndex > 0)
                                csv += ",";
                            // The header text is written as it is, with no quoting. A header that
                            // contains a comma will shift the columns in the file.
                            csv = csv + col.Header;
                            int index = dataGrid.Columns.IndexOf(col);
                            for (int y = 0; y < dataGrid.Items.Count; y++)
                            {
                                string str = rows[y];
                                if (displayIndex > 0)
                                {
                                    str = str + ",";
                                }
                                // type is tested again for every cell, not once per export.
                                // Branches 2 and 6 run the same code on PositionData, and branches
                                // 3 and 5 run the same code on ClosedPositionData.
                                if (type == 0)
                                {
                                    MarginData dgi = dataGrid.Items[y] as MarginData;
                                    Binding binding = col.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        // The property is looked up by the binding path name. A
                                        // nested path such as "A.B", or a row that is not a
                                        // MarginData, makes this throw, and the whole export then
                                        // ends in the outer catch.
                                        var value = dgi.GetType().GetProperty(propertyName).GetValue(dgi, null);
                                        // A null value adds nothing after the comma already
                                        // written, so the row still gets an empty field and stays
                                        // aligned with the header. Each rows entry starts as "",
                                        // so the ?? fallbacks never change anything.
                                        if (value != null)
                                        {
                                            // Margin values always go out as ="value" with
                                            // thousands commas removed, so a spreadsheet keeps
                                            // them as text and does not reformat them.
                                            str = str + "=\"" + value.ToString().Replace(",", "") + "\"";
                                        }
                                        else
                                        {
                                            str = str ?? "";
                                        }
                                    }
                                    else
                                    {
                                        str = str ?? "";
                                    }
                                }
                                else if (type == 1)
                                {
                                    ReportData dgi = dataGrid.Items[y] as ReportData;
                                    Binding binding = col.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        var value = dgi.GetType().GetProperty(propertyName).GetValue(dgi, null);
                                        if (value != null)
                                        {
                                            // Commas are removed before the leading-zero check.
                                            // "1,234" is written as 1234, while "0,123" becomes
                                            // "0123" and is then wrapped as ="0123".
                                            string tempValue = value.ToString().Replace(",", "");
                                            // Only values that look like integers with a leading
                                            // zero, such as "0123", get wrapped as ="0123", so the
                                            // leading zero survives when the file is opened in a
                                            // spreadsheet. "0", decimals such as "0.5", and times
                                            // such as "09:30" are written as they are.
                                            if (tempValue.StartsWith("0") && !tempValue.Contains(".") && !tempValue.Contains(":") && tempValue != "0")
                                            {
                                                str = str + "=\"" + tempValue + "\"";
                                            }
                                            else
                                            {
                                                str = str + tempValue;
                                            }
                                        }
                                        else
                                        {
                                            str = str ?? "";
                                        }
                                    }
                                    else
                                    {
                                        str = str ?? "";
                                    }
                                }
                                else if (type == 2)
                                {
                                    // Same leading-zero rule as the report branch. Unlike margin
                                    // values, most position values are written without the ="..."
                                    // wrapping.
                                    PositionData dgi = dataGrid.Items[y] as PositionData;
                                    Binding binding = col.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        var value = dgi.GetType().GetProperty(propertyName).GetValue(dgi, null);
                                        if (value != null)
                                        {
                                            string tempValue = value.ToString().Replace(",", "");
                                            if (tempValue.StartsWith("0") && !tempValue.Contains(".") && !tempValue.Contains(":") && tempValue != "0")
                                            {
                                                str = str + "=\"" + tempValue + "\"";
                                            }
                                            else
                                            {
                                                str = str + tempValue;
                                            }
                                        }
                                        else
                                        {
                                            str = str ?? "";
                                        }
                                    }
                                    else
                                    {
                                        str = str ?? "";
                                    }
                                }
                                else if (type == 3)
                                {
                                    ClosedPositionData dgi = dataGrid.Items[y] as ClosedPositionData;
                                    Binding binding = col.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        var value = dgi.GetType().GetProperty(propertyName).GetValue(dgi, null);
                                        if (value != null)
                                        {
                                            string tempValue = value.ToString().Replace(",", "");
                                            if (tempValue.StartsWith("0") && !tempValue.Contains(".") && !tempValue.Contains(":") && tempValue != "0")
                                            {
                                                str = str + "=\"" + tempValue + "\"";
                                            }
                                            else
                                            {
                                                str = str + tempValue;
                                            }
                                        }
                                        else
                                        {
                                            str = str ?? "";
                                        }
                                    }
                                    else
                                    {
                                        str = str ?? "";
                                    }
                                }
                                else if (type == 4)
                                {
                                    ExerciseData dgi = dataGrid.Items[y] as ExerciseData;
                                    Binding binding = col.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        var value = dgi.GetType().GetProperty(propertyName).GetValue(dgi, null);
                                        if (value != null)
                                        {
                                            string tempValue = value.ToString().Replace(",", "");
                                            if (tempValue.StartsWith("0") && !tempValue.Contains(".") && !tempValue.Contains(":") && tempValue != "0")
                                            {
                                                str = str + "=\"" + tempValue + "\"";
                                            }
                                            else
                                            {
                                                str = str + tempValue;
                                            }
                                        }
                                        else
                                        {
                                            str = str ?? "";
                                        }
                                    }
                                    else
                                    {
                                        str = str ?? "";
                                    }
                                }
                                else if (type == 5)
                                {
                                    ClosedPositionData dgi = dataGrid.Items[y] as ClosedPositionData;
                                    Binding binding = col.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        var value = dgi.GetType().GetProperty(propertyName).GetValue(dgi, null);
                                        if (value != null)
                                        {
                                            string tempValue = value.ToString().Replace(",", "");
                                            if (tempValue.StartsWith("0") && !tempValue.Contains(".") && !tempValue.Contains(":") && tempValue != "0")
                                            {
                                                str = str + "=\"" + tempValue + "\"";
                                            }
                                            else
                                            {
                                                str = str + tempValue;
                                            }
                                        }
                                        else
                                        {
                                            str = str ?? "";
                                        }
                                    }
                                    else
                                    {
                                        str = str ?? "";
                                    }
                                }
                                else if (type == 6)
                                {
                                    PositionData dgi = dataGrid.Items[y] as PositionData;
                                    Binding binding = col.Binding as Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string propertyName = binding.Path.Path;
                                        var value = dgi.GetType().GetProperty(propertyName).GetValue(dgi, null);
                                        if (value != null)
                                        {
                                            string tempValue = value.ToString().Replace(",", "");
                                            if (tempValue.StartsWith("0") && !tempValue.Contains(".") && !tempValue.Contains(":") && tempValue != "0")
                                            {
                                                str = str + "=\"" + tempValue + "\"";
                                            }
                                            else
                                            {
                                                str = str + tempValue;
                                            }
                                        }
                                        else
                                        {
                                            str = str ?? "";
                                        }
                                    }
                                    else
                                    {
                                        str = str ?? "";
                                    }
                                }
                                // Strings are immutable, so the extended cell text must be stored
                                // back into rows here, or it is lost.
                                rows[y] = str;
                            }
                            // After a matching text column the search for this display position
                            // stops. Because of this break, the template-column check below runs
                            // only for entries that did not match here.
                            break;
                        }
                        //combobox export csv
                        DataGridTemplateColumn col2 = e as DataGridTemplateColumn;
                        // A DataGridTextColumn fails this as cast, and a matching text column has
                        // already hit break, so only template columns reach this branch.
                        if (col2 != null && col2.Visibility == Visibility.Visible && col2.DisplayIndex == displayIndex)
                        {
                            if (displayIndex > 0)
                                csv += ",";
                            csv = csv + col2.Header;
                            int index2 = dataGrid.Columns.IndexOf(col2);
                            for (int y2 = 0; y2 < dataGrid.Items.Count; y2++)
                            {
                                string str = rows[y2];
                                if (displayIndex > 0)
                                {
                                    str = str + ",";
                                }
                                // Template columns have no binding to read, so they are matched by
                                // their localized header text. Only four report columns are
                                // filled; for any other template column, and for any type other
                                // than 1, the cell stays empty.
                                if (type == 1 && col2.Header != null)
                                {
                                    ReportData dgi = dataGrid.Items[y2] as ReportData;
                                    // Logged once per row of this column, not once per column.
                                    Logger.Debug(null, "[ExportCsv] col2.Header=" + col2.Header);
                                    // Each header comparison fetches the resource again for every
                                    // row. If two keys resolve to the same text, the first branch
                                    // in this chain wins.
                                    if (col2.Header.ToString() == Func.GetResource("TradeReport.k20", "").ToString())
                                    {
                                        // These properties are already display strings; only their
                                        // commas are removed. A null property would make Replace
                                        // throw, which ends the export in the outer catch.
                                        str += dgi.OrderQtyString.Replace(",", "");
                                    }
                                    else if (col2.Header.ToString() == Func.GetResource("TradeReport.k22", "").ToString())
                                    {
                                        str += dgi.OrderPrice.Replace(",", "");
                                    }
                                    else if (col2.Header.ToString() == Func.GetResource("TradeReport.k221", "").ToString())
                                    {
                                        str += dgi.StopPrice.Replace(",", "");
                                    }
                                    else if (col2.Header.ToString() == Func.GetResource("TradeReport.k65", "").ToString())
                                    {
                                        str += dgi.LeavesQtyString.Replace(",", "");
                                    }
                                }
                                rows[y2] = str;
                            }
                            break;
                        }
                    }
                }
                // The Windows Forms dialog is modal and blocks this thread until the user closes
                // it. All row text is built before the dialog is shown, so cancelling discards
                // that work.
                System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog1.Filter = "CSV File|*.csv";
                // SpecialFolder.Personal resolves to the user's Documents folder.
                saveFileDialog1.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFileDialog1.Title = Func.GetResource("TradeReport.k62", "Export CSV").ToString();
                saveFileDialog1.FileName = name + ".csv";
                // When the user cancels the dialog, nothing is written.
                if (saveFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)//保留客戶選擇 2016
                {
                    return;
                }
                string filename = "";
                // After OK, the file name is checked once more; an empty name also returns without
                // writing.
                if (saveFileDialog1.FileName != "")
                {
                    filename = saveFileDialog1.FileName;
                }
                else
                {
                    return;
                }
                try
                {
                    // FileMode.Create replaces any existing file. The file is written as UTF-8,
                    // with the header line first and then one line per grid item. If writing
                    // fails, the error is shown to the user in a message box.
                    StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.ReadWrite), System.Text.Encoding.UTF8);
                    // WriteLine ends each line with Environment.NewLine. With Encoding.UTF8,
                    // StreamWriter first writes a byte order mark that identifies the file as
                    // UTF-8.
                    sw.WriteLine(csv);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        sw.WriteLine(rows[i]);
                    }
                    // Close flushes the buffered text to disk and releases the file. Without it,
                    // the file could be left short or empty.
                    sw.Close();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends a stock order through the trade API. Nothing is sent when the account or the
        /// broker is empty, or when the API is not connected. A negative return code opens a modal
        /// error dialog that shows the symbol name.
        /// </summary>
        public static void NewOrderStock(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce)
        {
            try
            {
                // The check is against "" only; a null account or broker passes it and is handed
                // on to the order object.
                if (Account == "" || BrokerID == "")
                {
                    return;
                }
                // The inner try logs failures while building or sending the order. The outer try
                // only catches what escapes that, such as a failure inside the logging itself.
                try
                {
                    // A fresh order object is created from its COM class ID on every call. If that
                    // class is not registered, creation throws and the inner catch logs it, so no
                    // order is sent.
                    NOPStock Order = (NOPStock)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("26A9FCF9-93E2-486F-8139-A3D2772957B9")));
                    Order.Symbol = Symbol;
                    Order.BrokerID = BrokerID;
                    Order.Account = Account;
                    Order.OrderQty = Qty;
                    // UserKey1 carries the member ID, and UserKey3 is always the literal
                    // "OrderTicket".
                    Order.UserKey1 = Member.MemberID;
                    Order.UserKey3 = "OrderTicket";
                    Order.TimeInForce = TimeInForce;
                    Order.OrderType = OrderType;
                    // OrderTypes 1 and 20 to 24 send a price of "0". 2 sends a limit price. 3 and
                    // 4 send a stop price, and 4 also sends a limit price; both set Synthetic to
                    // 0. 5 and 6 are sent as types 3 and 4 with Synthetic set to 1. For other
                    // OrderTypes, Price and StopPrice are not set here.
                    switch (OrderType)
                    {
                        case 1:
                            Order.Price = "0";
                            break;
                        case 2:
                            // Prices are turned from display text into the engine's integer trade
                            // units for each symbol, using Util.ConvertToTrade.
                            long p = Util.ConvertToTrade(Symbol, Price);
                            Order.Price = p.ToString();
                            break;
                        // Only the stop price is converted here; the limit price is sent as "0".
                        case 3:
                            Order.Synthetic = 0;
                            long p2 = Util.ConvertToTrade(Symbol, StopPrice);
                            Order.StopPrice = p2.ToString();
                            Order.Price = "0";
                            break;
                        case 4:
                            Order.Synthetic = 0;
                            long p3 = Util.ConvertToTrade(Symbol, StopPrice);
                            Order.StopPrice = p3.ToString();
                            long p4 = Util.ConvertToTrade(Symbol, Price);
                            Order.Price = p4.ToString();
                            break;
                        case 5:
                            Order.OrderType = 3;
                            Order.Synthetic = 1;
                            long p5 = Util.ConvertToTrade(Symbol, StopPrice);
                            Order.StopPrice = p5.ToString();
                            Order.Price = "0";
                            break;
                        case 6:
                            Order.OrderType = 4;
                            Order.Synthetic = 1;
                            long p6 = Util.ConvertToTrade(Symbol, StopPrice);
                            Order.StopPrice = p6.ToString();
                            long p7 = Util.ConvertToTrade(Symbol, Price);
                            Order.Price = p7.ToString();
                            break;

                        case 20:
                            Order.Price = "0";
                            break;
                        case 21:
                            Order.Price = "0";
                            break;
                        case 22:
                            Order.Price = "0";
                            break;
                        case 23:
                            Order.Price = "0";
                            break;
                        case 24:
                            Order.Price = "0";
                            break;
                    }



                    string str = "";
                    // Side is copied as given. Only the JSON message text below depends on whether
                    // it matches Buy or Sell.
                    Order.Side = Side;
                    if (Side == Define.SIDE.Buy) str = "Buy";
                    else if (Side == Define.SIDE.Sell) str = "Sell";
                    str += " Qty=" + Qty;

                    var jo = new JObject();
                    jo["MSG"] = str;
                    // UserKey2 carries a compact JSON object whose MSG field holds the side and
                    // the quantity, for example {"MSG":"Buy Qty=10"}. For a side other than 1 or
                    // 2, the side word is left out.
                    Order.UserKey2 = jo.ToString(Newtonsoft.Json.Formatting.None);


                    // With no TradeAPI, the order is built and then dropped: nothing is sent,
                    // logged or shown.
                    if (ToggleButtons.TradeAPI != null)
                    {
                        // NewOrder2 returns an int code. Negative values are handled as errors
                        // below; zero or positive values are only logged.
                        int ret = ToggleButtons.TradeAPI.NewOrder2((int)TC_OrderMessageType.omtNewRequest_STK, Order);
                        // This log is written before ret is checked, so every send, successful or
                        // not, leaves one line with all order fields.
                        Func.SystemLogger(LogStatus.Info, Application.Current, "[New Order] ret=" + ret
                        + " ●[Symbol]" + Order.Symbol.ToString()
                        + " ●[BrokerID]" + Order.BrokerID.ToString()
                        + " ●[Account]" + Order.Account.ToString()
                        + " ●[OrderQty]" + Order.OrderQty.ToString()
                        + " ●[UserKey1]" + Order.UserKey1.ToString()
                        + " ●[UserKey2]" + Order.UserKey2.ToString()
                        + " ●[UserKey3]" + Order.UserKey3.ToString()
                        + " ●[Side]" + Order.Side.ToString()
                        + " ●[OrderType]" + Order.OrderType.ToString()
                        + " ●[TimeInForce]" + Order.TimeInForce.ToString()
                        + " ●[Price]" + Order.Price.ToString()
                        + " ●[StopPrice]" + Order.StopPrice.ToString()
                        + " ●[ExtCommands]" + Order.ExtCommands.ToString()
                        + " ●[Synthetic]" + Order.Synthetic.ToString());

                        if (ret < 0)
                        {
                            // The symbol name and the error text are looked up only on failure,
                            // for the dialog.
                            string name = Util.GetSymbolName(Order.Symbol);
                            string msg = Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(LogStatus.Info, Application.Current, "[New Order] error message = " + msg + " symbol = " + Order.Symbol);
                            // ShowDialog blocks this call until the user closes the dialog, so the
                            // method returns only after that.
                            DialogWindow window = new DialogWindow(6, true, "", "");
                            window.Owner = Prop.MainWindow;
                            window.text1.Text = msg + Environment.NewLine + "(" + name + ")";
                            window.ShowDialog();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works like NewOrderStock, but builds a futures or options order. It also sets
        /// PositionEffect, SlicedType and DiscloseQty, and sends it with the FUT_OPT message type.
        /// Unlike the stock version, there is only one catch block here.
        /// </summary>
        public static void NewOrderFutureOption(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce
            , int PositionEffect, int SlicedType, int DiscloseQty)
        {
            // A single try covers building, sending and the error dialog. Any failure there is
            // logged, and no further steps run.
            try
            {
                if (Account == "" || BrokerID == "")
                {
                    return;
                }
                // As in the stock version, a new COM order object is created on every call from
                // its class ID.
                NOPFutOpt Order = (NOPFutOpt)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("FD1350F3-7D1B-4DAF-840F-B7BF6DE06607")));
                Order.Symbol = Symbol;
                Order.BrokerID = BrokerID;
                Order.Account = Account;
                Order.OrderQty = Qty;
                Order.UserKey1 = Member.MemberID;
                Order.UserKey3 = "OrderTicket";
                Order.TimeInForce = TimeInForce;
                // PositionEffect, SlicedType and DiscloseQty are passed through unchanged. The
                // switch below only rewrites OrderType for cases 5 and 6.
                Order.PositionEffect = PositionEffect;

                Order.OrderType = OrderType;
                Order.SlicedType = SlicedType;
                Order.DiscloseQty = DiscloseQty;

                // Same price rules as NewOrderStock. 0.ToString() gives "0", the same as the
                // literal used there.
                switch (OrderType)
                {
                    case 1:
                        Order.Price = "0";
                        break;
                    case 2:
                        long p = Util.ConvertToTrade(Symbol, Price);
                        Order.Price = p.ToString();
                        break;
                    case 3:
                        Order.Synthetic = 0;
                        long p2 = Util.ConvertToTrade(Symbol, StopPrice);
                        Order.StopPrice = p2.ToString();
                        Order.Price = 0.ToString();
                        break;
                    case 4:
                        Order.Synthetic = 0;
                        long p3 = Util.ConvertToTrade(Symbol, StopPrice);
                        Order.StopPrice = p3.ToString();
                        long p4 = Util.ConvertToTrade(Symbol, Price);
                        Order.Price = p4.ToString();
                        break;
                    // The inner braces only limit scope. Case 5 still sends type 3 with Synthetic
                    // 1 and a price of "0".
                    case 5:
                        Order.OrderType = 3;
                        Order.Synthetic = 1;
                        long p5 = Util.ConvertToTrade(Symbol, StopPrice);
                        {
                            Order.StopPrice = p5.ToString();
                            Order.Price = 0.ToString();
                        }
                        break;
                    case 6:
                        Order.OrderType = 4;
                        Order.Synthetic = 1;
                        long p6 = Util.ConvertToTrade(Symbol, StopPrice);
                        {
                            Order.StopPrice = p6.ToString();
                            long p7 = Util.ConvertToTrade(Symbol, Price);
                            Order.Price = p7.ToString();
                        }
                        break;
                    case 20:
                        Order.Price = "0";
                        break;
                    case 21:
                        Order.Price = "0";
                        break;
                    case 22:
                        Order.Price = "0";
                        break;
                    case 23:
                        Order.Price = "0";
                        break;
                    case 24:
                        Order.Price = "0";
                        break;
                }


                string str = "";
                Order.Side = Side;
                if (Side == Define.SIDE.Buy) str = "Buy";
                else if (Side == Define.SIDE.Sell) str = "Sell";
                str += " Qty=" + Qty;

                var jo = new JObject();
                jo["MSG"] = str;
                Order.UserKey2 = jo.ToString(Newtonsoft.Json.Formatting.None);


                if (ToggleButtons.TradeAPI != null)
                {
                    // Sent with the FUT_OPT request type, while NewOrderStock uses the STK type
                    // with the same NewOrder2 call.
                    int ret = ToggleButtons.TradeAPI.NewOrder2((int)TC_OrderMessageType.omtNewRequest_FUT_OPT, Order);//11w3
                    { 
                        // TouchPrice, TouchField, TouchCondition, GroupType and GroupID are not
                        // set above, so this line logs whatever values the new COM object starts
                        // with.
                        Func.SystemLogger(LogStatus.Info, Application.Current, "[New Order] ret=" + ret
                        + " ●[Symbol]" + Order.Symbol.ToString()
                        + " ●[BrokerID]" + Order.BrokerID.ToString()
                        + " ●[Account]" + Order.Account.ToString()
                        + " ●[OrderQty]" + Order.OrderQty.ToString()
                        + " ●[UserKey1]" + Order.UserKey1.ToString()
                        + " ●[UserKey2]" + Order.UserKey2.ToString()
                        + " ●[UserKey3]" + Order.UserKey3.ToString()
                        + " ●[Side]" + Order.Side.ToString()
                        + " ●[OrderType]" + Order.OrderType.ToString()
                        + " ●[PositionEffect]" + Order.PositionEffect.ToString()
                        + " ●[TimeInForce]" + Order.TimeInForce.ToString()
                        + " ●[Price]" + Order.Price.ToString()
                        + " ●[StopPrice]" + Order.StopPrice.ToString()
                        + " ●[TouchPrice]" + Order.TouchPrice.ToString()
                        + " ●[TouchField]" + Order.TouchField.ToString()
                        + " ●[TouchCondition]" + Order.TouchCondition.ToString()
                        + " ●[GroupType]" + Order.GroupType.ToString()
                        + " ●[GroupID]" + Order.GroupID.ToString()
                        + " ●[ExtCommands]" + Order.ExtCommands.ToString()
                        + " ●[Synthetic]" + Order.Synthetic.ToString()//12w4
                        + " ●[SlicedType]" + Order.SlicedType.ToString()
                        + " ●[DiscloseQty]" + Order.DiscloseQty.ToString());

                        if (ret < 0)
                        {
                            string name = Util.GetSymbolName(Order.Symbol);
                            string msg = Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(LogStatus.Info, Application.Current, "[New Order] error message = " + msg + " symbol = " + Order.Symbol);
                            DialogWindow window = new DialogWindow(6, true, "", "");
                            window.Owner = Prop.MainWindow;
                            window.text1.Text = msg + Environment.NewLine + "(" + name + ")";
                            window.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public static void RestoreDataGridColumnInfo(DataGrid dg, string param, object obj)
        {
        }

        /// <summary>
        /// Saves each column's DisplayIndex in declaration order, joined by commas. With three
        /// columns and the second dragged to the front, the saved text is "1,0,2". The property is
        /// set first; then a SaveAppCommonProperty message is sent with param as its last argument.
        /// </summary>
        public static void SaveDataGridColumnInfo(DataGrid dg, string param, object obj)
        {
            try
            {
                List<int> columnStatusList = new List<int>();
                foreach (var column in dg.Columns)
                {
                    columnStatusList.Add(column.DisplayIndex);
                }
                Func.SetAppCommonProperty(param, String.Join(",", columnStatusList.ToArray()));
                Func.SendMessage(obj, MessageType.SaveAppCommonProperty, null, param);

            }
            catch (Exception e)
            {
                // Message and stack trace go to the log as two separate entries.
                Func.SystemLogger(LogStatus.Error, obj, e.Message);
                Func.SystemLogger(LogStatus.Error, obj, e.StackTrace);
            }
        }

        /// <summary>
        /// Returns a color class for a price compared with a reference. 0 means neutral, 1 above, 2
        /// below, 3 at or above the upper limit, 4 at or below the lower limit. Int64.MinValue
        /// stands for "no value" and always gives 0. A value of 0 also gives 0.
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            int result = 0;
            int color_type = type;
            if (value == Int64.MinValue)
            {
                return result;
            }
            // Limits of 0 or MinValue are treated as missing. In that case the check falls back to
            // the plain above or below comparison, so 3 and 4 are never returned.
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                color_type = 0;
            }
            // Compares only with the reference. With reference 100, a value of 105 gives 1, 95
            // gives 2, and 100 gives 0.
            if (color_type == 0)
            {
                if (value == 0)
                {
                    result = 0;
                }
                else if (value == reference)
                {
                    result = 0;
                }
                else if (value > reference)
                {
                    result = 1;
                }
                else if (value < reference)
                {
                    result = 2;
                }
            }
            else if (color_type == 1)
            {
                if (value == 0)
                {
                    result = 0;
                }
                else if (value == reference)
                {
                    result = 0;
                }
                else if (value >= upper)
                {
                    result = 3;
                }
                else if (value <= lower)
                {
                    result = 4;
                }
                else if (value > reference)
                {
                    result = 1;
                }
                else if (value < reference)
                {
                    result = 2;
                }
            }
            else if (color_type == 2)
            {
                result = 0;
            }
            else
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Splits a spread symbol "legA^suffixB" into two leg symbols. It only runs when the symbol
        /// contains "^" after its first character and both outputs are still empty, so values set
        /// earlier are kept. For example, "TC.F2.X.Y.M1^M2" gives "TC.F.X.Y.M1" and "TC.F.X.Y.M2".
        /// Leg B uses the first three dot parts of leg A. A "TC.FO." symbol is split into one
        /// option leg and one futures leg; which is which depends on whether leg A contains ".C."
        /// or ".P.". Any exception is swallowed, and the outputs keep whatever was assigned before
        /// it.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            try
            {
                // IndexOf > 0 rejects a symbol with no '^' and also one that starts with '^'. Only
                // the first two pieces of the split are used, so text after a second '^' is
                // ignored.
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    string[] split = _Symbol.Split('^');
                    // Option first leg: "TC.FO.X.C.Y^Z" gives leg A "TC.O.X.C.Y" and leg B
                    // "TC.F.X.Z". Without ".C." or ".P.", "TC.FO.X.Y^Z" gives "TC.F.X.Y" and
                    // "TC.O.X.Z". The third dot part of leg A is reused in leg B.
                    if (split[0].StartsWith("TC.FO."))
                    {
                        if (split[0].Contains(".C.") || split[0].Contains(".P."))
                        {
                            _SymbolA = split[0].Replace("TC.FO", "TC.O");
                            string[] split2 = _SymbolA.Split('.');
                            _SymbolB = "TC.F." + split2[2] + "." + split[1];
                        }
                        else
                        {
                            _SymbolA = split[0].Replace("TC.FO", "TC.F");
                            string[] split2 = _SymbolA.Split('.');
                            _SymbolB = "TC.O." + split2[2] + "." + split[1];
                        }
                    }
                    else
                    {
                        // Both Replace calls run, and neither is tied to the start of the text, so
                        // either prefix is rewritten wherever it occurs in leg A.
                        _SymbolA = split[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] split2 = _SymbolA.Split('.');
                        // Leg A needs at least three dot parts. "TC.F^M2" leaves leg A as "TC.F";
                        // then split2[2] throws, the catch swallows it, and leg B stays "".
                        _SymbolB = split2[0] + "." + split2[1] + "." + split2[2] + "." + split[1];
                    }
                }
            }
            catch (Exception p)
            {
            }
        }
        //10W1
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            // Fills _Product and _ProductName in three stages. First a spread-type name is
            // resolved. Then the names come either from the plain symbol and its legs, or from the
            // spread name followed by the leg names. Last, empty results fall back and stock names
            // are trimmed. The caller supplies the legs, for example as filled by GetSymbolAB.
            try
            {
                string spreadName = "";
                // For "TC.F.X.M1", the third dot part is X. The first resource key tried is the
                // spread-type key followed by "." and that part, so a product-specific name wins
                // over the generic one.
                string[] currencyInfo = _Symbol.Split('.');
                if (currencyInfo.Length >= 3)
                {
                    string pp = currencyInfo[2];
                    // The third dot part of the symbol selects a spread-type resource for each
                    // product.
                    spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + pp, "").ToString();
                }
                // A non-empty _SpreadTypeString replaces whatever the resource lookup found.
                if (!string.IsNullOrEmpty(_SpreadTypeString))
                {
                    spreadName = _SpreadTypeString;
                }
                // Falls back to the generic key for the spread type alone. Both lookups give ""
                // when the key is missing.
                if (spreadName == "")
                {
                    spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
                }




                // No spread type, type "0", or no resolvable name: the symbol is treated as a
                // plain instrument or as an unnamed spread.
                if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(spreadName))
                {
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        // Both legs must be non-empty. With either one empty, the raw symbol
                        // becomes the product, and _ProductName stays as passed in until the
                        // fallback checks at the end.
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            string pA = Util.GetProductShowName(_SymbolA);
                            string pB = Util.GetProductShowName(_SymbolB);
                            _Product = pA + " & " + pB;

                            string pA2 = Util.GetSymbolName(_SymbolA);
                            string pB2 = Util.GetSymbolName(_SymbolB);
                            _ProductName = pA2 + " & " + pB2;
                        }
                        else
                        {
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        // A plain symbol takes its display product and symbol name directly from
                        // Util.
                        _Product = Util.GetProductShowName(_Symbol);
                        _ProductName = Util.GetSymbolName(_Symbol);
                    }
                }
                else
                {
                    // Both outputs start as the spread name. Leg details are appended to each
                    // separately below.
                    _Product = spreadName;
                    _ProductName = spreadName;
                    string pA = Util.GetProductShowName(_SymbolA);
                    string pB = Util.GetProductShowName(_SymbolB);
                    if (pA != "" && pB != "")
                    {
                        // With spread name "Cal" and legs showing "AA" and "BB", the product
                        // becomes "Cal AA & BB".
                        _Product = _Product + " " + pA + " & " + pB;
                    }
                    else//FC500^US.ERU5   pa sa pb突然漏.
                    {
                        // When the leg lookups return nothing, both halves of the raw "^" symbol
                        // are used. Only the dot parts from index 3 onward of the first half are
                        // kept. For example, "TC.F.X.AB.C^D" gives "AB.C & D".
                        string[] parts = _Symbol.Split('^');
                        if (parts.Length > 1)
                        {
                            pA = parts[0];
                            string[] firstSplit = pA.Split('.');
                            if (firstSplit.Length > 3)
                            {
                                pA = "";
                                for (int i = 3; i < firstSplit.Length; i++)
                                {
                                    if (pA.Length > 0)
                                    {
                                        pA += ".";
                                    }
                                    pA += firstSplit[i];
                                }
                            }
                            if (pA == "")
                            {
                                pA = parts[0];
                            }
                            pB = parts[1];
                            _Product = _Product + " " + pA + " & " + pB;
                        }
                        else
                        {
                            // A named spread type on a symbol without '^': the product shown for
                            // the whole symbol replaces the spread name. The raw symbol is used
                            // only when that is empty too.
                            string product = Util.GetProductShowName(_Symbol);
                            if (product != "")
                            {
                                _Product = product;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }
                    // The name side repeats the product logic, but uses symbol names instead of
                    // product display names, with the same raw-symbol fallback.
                    string pA2 = Util.GetSymbolName(_SymbolA);
                    string pB2 = Util.GetSymbolName(_SymbolB);
                    if (pA2 != "" && pB2 != "")
                    {
                        _ProductName = _ProductName + " " + pA2 + " & " + pB2;
                    }
                    else
                    {
                        string[] parts = _Symbol.Split('^');
                        if (parts.Length > 1)
                        {
                            pA2 = parts[0];
                            string[] firstSplit = pA2.Split('.');
                            if (firstSplit.Length > 3)
                            {
                                pA2 = "";
                                for (int i = 3; i < firstSplit.Length; i++)
                                {
                                    if (pA2.Length > 0)
                                    {
                                        pA2 += ".";
                                    }
                                    pA2 += firstSplit[i];
                                }
                            }
                            if (pA2 == "")
                            {
                                pA2 = parts[0];
                            }
                            pB2 = parts[1];
                            _ProductName = _ProductName + " " + pA2 + " & " + pB2;
                        }
                        else
                        {
                            string az = Util.GetSymbolName(_Symbol);
                            if (az != "")
                            {
                                _ProductName = az;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }

                // When reached, these fallbacks leave neither output empty as long as _Symbol is
                // non-empty: the product falls back to the symbol, and the name falls back to the
                // product.
                if (_Product == "")
                {
                    _Product = _Symbol;
                }
                if (_ProductName == "")
                {
                    _ProductName = _Product;
                }
                // For stock symbols, the product text is removed from the front of the name, so
                // the same words are not shown twice.
                if (_Symbol.StartsWith("TC.S"))
                {
                    // Replace removes every occurrence of the product followed by a space, not
                    // only a leading one. With product "ABC", the name "ABC Corp" becomes "Corp".
                    _ProductName = _ProductName.Replace(_Product + " ", "");
                }
            }
            catch (Exception p)
            {
            }
        }

        /// <summary>
        /// Expands a comma-separated list. A known group ID is replaced by its members as
        /// "broker-acc", built from entries stored as "broker:acc". Member entries without a colon
        /// are skipped. Any other item passes through as it is. If an exception occurs, the items
        /// gathered so far are returned.
        /// </summary>
        public static List<string> GetSubBrokerAccountList(string broker_acc)
        {
            List<string> rtn = new List<string>();
            try
            {
                // Items are not trimmed. With "G1,B-9", where G1 maps to ["B1:A1","B2:A2"], the
                // result is ["B1-A1","B2-A2","B-9"]; " G1" with a leading space would pass through
                // unexpanded. A null input throws here and returns an empty list.
                string[] groups = broker_acc.Split(',');
                foreach (string group in groups)
                {
                    if (accountGroupDetail.ContainsKey(group))
                    {
                        List<string> li = accountGroupDetail[group];
                        // Duplicates are kept: an account listed under two requested groups
                        // appears twice in the result.
                        foreach (string subAcc in li)
                        {
                            // Only the first two parts are used, so "B1:A1:X" gives "B1-A1".
                            string[] bAcc = subAcc.Split(':');
                            if (bAcc.Length > 1)
                            {
                                string broker = bAcc[0];
                                string acc = bAcc[1];
                                rtn.Add(broker + "-" + acc);
                            }
                        }
                    }
                    else
                    {
                        rtn.Add(group);
                    }
                }
            }
            catch (Exception p)
            {
            }
            return rtn;
        }

		#region 3w2
		// 防止使用者能輸入任意數字，如5營養午餐，使用者必須要能10.48元
		public static void CheckInputValueVaild(Object obj)
		{
			// Clamps the control's value into Minimum to Maximum and writes both Value and Text
			// back. With Minimum 1, Maximum 100 and Value 250, the control ends at 100. If Value,
			// Maximum or Minimum is null, reading .Value throws, and the empty catch leaves the
			// control as it was.
			try
			{
				// Only these three up-down types are handled; any other object is left untouched.
				if (obj is IntegerUpDown)
				{
					int Value = (((IntegerUpDown)obj).Value).Value;
					int Maximun = (((IntegerUpDown)obj).Maximum).Value;
					int Minimum = (((IntegerUpDown)obj).Minimum).Value;
					int vaild = Value;
					if (vaild > Maximun) vaild = Maximun;
					if (vaild < Minimum) vaild = Minimum;
					((IntegerUpDown)obj).Value = vaild;
					((IntegerUpDown)obj).Text = vaild.ToString();
				}
				else if (obj is DecimalUpDown)
				{
					decimal Value = (((DecimalUpDown)obj).Value).Value;
					decimal Maximun = (((DecimalUpDown)obj).Maximum).Value;
					decimal Minimum = (((DecimalUpDown)obj).Minimum).Value;
					decimal vaild = Value;
					if (vaild > Maximun) vaild = Maximun;
					if (vaild < Minimum) vaild = Minimum;
					((DecimalUpDown)obj).Value = vaild;
					((DecimalUpDown)obj).Text = vaild.ToString();
				}
				else if (obj is DoubleUpDown)
				{
					// NaN compares false against both limits, so a NaN value is written back
					// unchanged.
					double Value = (((DoubleUpDown)obj).Value).Value;
					double Maximun = (((DoubleUpDown)obj).Maximum).Value;
					double Minimum = (((DoubleUpDown)obj).Minimum).Value;
					double vaild = Value;
					if (vaild > Maximun) vaild = Maximun;
					if (vaild < Minimum) vaild = Minimum;
					((DoubleUpDown)obj).Value = vaild;
					((DoubleUpDown)obj).Text = vaild.ToString();
				}
			}
			catch (Exception e)
			{
			}
		}
		#endregion

		#region 3w2 check trade cost
		/// <summary>
		/// Asks the engine for a trade-cost check, but only for an opening order (positionEffect 1)
		/// with a positive volume and non-empty symbol, broker and account, when the feature flag
		/// is "1" and the API is present. It returns the new request ID, and returns null when no
		/// request was sent. The result comes back asynchronously and can be matched to the request
		/// by that ID.
		/// </summary>
		public static string DoCheckTradeCost(string brokerID, string account, string symbol, int volume, string price, int orderType, int positionEffect, int timeInForce)
        {
            // Logs the request exactly as received, before any mapping.
            Func.SystemLogger(LogStatus.Info, "Common", "[DoCheckTradeCost] brokerID=" + brokerID + " account=" + account + " symbol=" + symbol + " volume=" + volume + " price=" + price + " orderType=" + orderType + " positionEffect=" + positionEffect + " timeInForce=" + timeInForce);
            // The flag is read from stored data on every call. Any value other than "1" makes the
            // method return null without sending.
            string enable = Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0");
            string id = null;
            try
            {
                if (enable == "1" && positionEffect == 1 && volume > 0 && !string.IsNullOrEmpty(symbol) && !string.IsNullOrEmpty(brokerID) && !string.IsNullOrEmpty(account) && ToggleButtons.TradeAPI != null)
                {
                    // The parse checks the text only; when it succeeds, the original text, not the
                    // parsed decimal, is sent. Parsing uses the current culture's number format.
                    decimal d;
                    // A price that does not parse is sent as "0" instead of blocking the check.
                    if (!decimal.TryParse(price, out d))
                    {
                        price = "0";
                    }
                    // Complex order types are mapped to the plain ones the check accepts: the
                    // market-style types become 1, and the limit, POV and iceberg types become 2.
                    if (orderType == (int)TC_ComplexOrderType.cotSlicedMarket || orderType == (int)TC_ComplexOrderType.cotDmaMarket)
                    {
                        orderType = 1;
                    }
                    else if (orderType == (int)TC_ComplexOrderType.cotSlicedLimit || orderType == (int)TC_ComplexOrderType.cotDmaLimit)
                    {
                        orderType = 2;
                    }
                    else if (orderType == (int)TC_ComplexOrderType.cotPov || orderType == (int)TC_ComplexOrderType.cotIceberg)
                    {
                        orderType = 2;
                    }
                    // A new GUID in its default hyphenated form, so each request gets a distinct
                    // ID.
                    id = Guid.NewGuid().ToString();
                    // For example:
                    // "SYMBOL=S&VOLUME=10&ORDERTYPE=2&PRICE=12.5&POSITIONEFFECT=1&ID=" followed by
                    // the GUID. Values are joined as they are, with no escaping.
                    string param = "SYMBOL=" + symbol + "&VOLUME=" + volume + "&ORDERTYPE=" + orderType + "&PRICE=" + price + "&POSITIONEFFECT=" + positionEffect + "&ID=" + id;
                    int flag = 1;
                    string query = "CheckTradeCost";
                    // The account is addressed as "broker-account", the same dash form that
                    // GetSubBrokerAccountList produces.
                    string accMask = brokerID + "-" + account;
                    // GeneralQuery's return value is not read, and this method does not wait for
                    // the answer.
                    ToggleButtons.TradeAPI.GeneralQuery(flag, query, param, 1, accMask);
                    Func.SystemLogger(LogStatus.Info, "Common", "[DoGeneralQuery] GeneralQuery queryName="+query+" param="+param+" accMask="+accMask);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
            }
            // The exit log shows the mapped orderType and any replaced price, not the caller's
            // originals.
            Func.SystemLogger(LogStatus.Info, "Common", "[DoCheckTradeCost] brokerID=" + brokerID + " account=" + account + " symbol=" + symbol + " volume=" + volume + " orderType=" + orderType + " price=" + price + " positionEffect=" + positionEffect + " --> id=" + id);
            return id;
        }
        #endregion



        /// <summary>
        /// Holds the dispatcher captured by Initialize, so worker-thread code can hand actions to
        /// that thread.
        /// </summary>
        public static class DispatcherHelper
		{
			#region CheckBeginInvokeOnUI

			public static void CheckBeginInvokeOnUI(Action action)
			{
				// On the UI thread the action runs at once and in order. From any other thread it
				// is queued and runs later. Initialize must run first on the UI thread; otherwise
				// UIDispatcher is null and this call throws.
				if (UIDispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
				{
					action();
					return;
				}
				// BeginInvoke returns at once. An exception thrown by the action is raised later
				// on the dispatcher thread, not to this caller.
				UIDispatcher.BeginInvoke(action);
			}

			#endregion
			/// <summary>
			/// Assigned only by Initialize; the setter is private.
			/// </summary>
			public static Dispatcher UIDispatcher { get; private set; }
			public static void Initialize()
			{
				// The first caller's dispatcher is kept. Later calls, even from other threads,
				// change nothing.
				if (UIDispatcher != null)
					return;
				UIDispatcher = Dispatcher.CurrentDispatcher;
			}
		}

        /// <summary>
        /// The flag is shared by the whole process. With it on, each element passed in switches
        /// only its own window's composition target.
        /// </summary>
        public static void SetRenderModeSoftwareOnly(FrameworkElement fe)
        {
            try
            {
                // The setting is read once and cached. An empty stored value would cause it to be
                // read again on the next call.
                if (string.IsNullOrEmpty(Master2_RenderModeSoftwareOnly))
                {
                    Master2_RenderModeSoftwareOnly = Func.GetAppGlobalPermanentData("Master2_RenderModeSoftwareOnly", "0");
                }
                if (Master2_RenderModeSoftwareOnly == "1")
                {
                    Logger.Debug("Common", "[SetRenderModeSoftwareOnly] " + fe);
                    // This only has an effect once the element is in a window with an HWND. Before
                    // that, FromVisual returns null and the call does nothing.
                    var hwndSource = PresentationSource.FromVisual(fe) as HwndSource;
                    if (hwndSource != null)
                    {
                        // SoftwareOnly makes WPF render this window on the CPU, without hardware
                        // acceleration.
                        hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here are logged and not passed on, so a failed switch leaves rendering as
                // it was.
                Logger.Exception("Common", e);
            }
        }

        /// <summary>
        /// Loads the position object through the engine's own ApiLoader64.dll when it is available,
        /// and otherwise falls back to the registered COM class. The other Get*Item methods below
        /// follow the same pattern.
        /// </summary>
        public static ADIPosition GetPositionItem()
        {
            ADIPosition o = null;
            if (ApiLoader_is_ready)
            {
                // The load runs on a new thread, and the caller waits for it with Join. Any
                // failure inside is logged, o stays null, and the COM fallback below is used.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        // GetTCoreExeFilepath is called twice. Once a path is found, it returns
                        // the cached value, so both calls see the same file.
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            // The loader is expected in the Components folder beside the engine
                            // executable. When it is missing, nothing is loaded and the COM
                            // fallback runs.
                            string dll = fi.DirectoryName + @"\Components\ApiLoader64.dll";
                            if (File.Exists(dll))// 12w2
                            {
                                // The Components folder is added to the DLL search path, so the
                                // loader and its dependencies are found there. This setting
                                // applies to the whole process.
                                SetDllDirectory(fi.DirectoryName + @"\Components");//12w3
                                IDispatch obj = LoadApi(fi.DirectoryName, "TCore.TradeDataPositionItem.1");
                                // The cast performs a COM QueryInterface for the wrapper
                                // interface. If the object does not support it, the
                                // InvalidCastException is caught below, o stays null, and the
                                // fallback runs.
                                o = (ADIPosition)obj;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                // A new Thread gets an MTA apartment by default, whatever the caller's apartment
                // is. The object created there is then returned to and used on the caller's
                // thread.
                t.Start();
                t.Join();
            }
            // Nothing catches a failure here. If the COM class is not registered, the exception
            // goes to the caller.
            if (o == null)
            {
                o = (ADIPosition)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("D5F1627F-0150-45C4-86EB-6FAAC952775C")));//new
                // The "new api" line is logged only when the loader was tried and gave nothing.
                if (ApiLoader_is_ready)
                    Func.SystemLogger(LogStatus.Info, "Common", "[GetPositionItem] new api");
            }
            return o;
        }

        /// <summary>
        /// Same steps as GetPositionItem, with the margin object name and the margin class ID.
        /// </summary>
        public static ADIMargin GetMarginItem()
        {
            ADIMargin o = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(() =>
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            string dll = fi.DirectoryName + @"\Components\ApiLoader64.dll";
                            if (File.Exists(dll))// 12w2
                            {
                                SetDllDirectory(fi.DirectoryName + @"\Components");//12w3
                                IDispatch obj = LoadApi(fi.DirectoryName, "TCore.TradeDataMarginItem.1");
                                o = (ADIMargin)obj;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                t.Start();
                t.Join();
            }
            if (o == null)
            {
                o = (ADIMargin)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("000F4D92-9D84-4B59-AFEF-8EBCDE144D36")));//new
                if (ApiLoader_is_ready)
                    Func.SystemLogger(LogStatus.Info, "Common", "[GetMarginItem] new api");
            }
            return o;
        }

        /// <summary>
        /// Same steps as GetPositionItem, for the account object.
        /// </summary>
        public static ADIAccount GetAccountItem()
        {
            ADIAccount o = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(() =>
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            string dll = fi.DirectoryName + @"\Components\ApiLoader64.dll";
                            if (File.Exists(dll))// 12w1
                            {
                                SetDllDirectory(fi.DirectoryName + @"\Components");//12w1
                                IDispatch obj = LoadApi(fi.DirectoryName, "TCore.TradeDataAccount.1");
                                o = (ADIAccount)obj;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                t.Start();
                t.Join();
            }
            if (o == null)
            {
                o = (ADIAccount)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("758B63D4-D8C9-492B-AB2B-A1014AAC1FA3")));//new
                if (ApiLoader_is_ready)
                    Func.SystemLogger(LogStatus.Info, "Common", "[GetAccountItem] new api");
            }
            return o;
        }

        /// <summary>
        /// Same steps as GetPositionItem. Unlike the position, margin and account versions, it also
        /// logs when the loader succeeds.
        /// </summary>
        public static TimeAndSalesItem GetTimeAndSalesItem()
        {
            TimeAndSalesItem o = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(() =>
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            string dll = fi.DirectoryName + @"\Components\ApiLoader64.dll";
                            if (File.Exists(dll))// 12w1
                            {
                                SetDllDirectory(fi.DirectoryName + @"\Components");//12w1
                                IDispatch obj = LoadApi(fi.DirectoryName, "TCore.QuoteDataTimeAndSalesItem.1");
                                o = (TimeAndSalesItem)obj;
                                Func.SystemLogger(LogStatus.Info, "Common", "[GetTimeAndSalesItem] use ApiLoader.dll");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                t.Start();
                t.Join();
            }
            if (o == null)
            {
                o = (TimeAndSalesItem)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("36180946-1A4F-43F0-8621-E232E6A78ED4")));//tsItem new
                if (ApiLoader_is_ready)
                    Func.SystemLogger(LogStatus.Info, "Common", "[GetTimeAndSalesItem] new api");
            }
            return o;
        }
        /// <summary>
        /// Same steps as GetTimeAndSalesItem, including the success log, for the price-by-volume
        /// object.
        /// </summary>
        public static PriceByVolumeItem GetPriceByVolumeItem()
        {
            PriceByVolumeItem o = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(() =>
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            string dll = fi.DirectoryName + @"\Components\ApiLoader64.dll";
                            if (File.Exists(dll))// 12w2
                            {
                                SetDllDirectory(fi.DirectoryName + @"\Components");//12w3
                                IDispatch obj = LoadApi(fi.DirectoryName, "TCore.QuoteDataPriceByVolumeItem.1");
                                o = (PriceByVolumeItem)obj;
                                Func.SystemLogger(LogStatus.Info, "Common", "[GetPriceByVolumeItem] use ApiLoader.dll");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                t.Start();
                t.Join();
            }
            if (o == null)
            {
                o = (PriceByVolumeItem)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("43480A74-349B-4CAB-9416-BEF0932BF3CD")));
                if (ApiLoader_is_ready)
                    Func.SystemLogger(LogStatus.Info, "Common", "[GetPriceByVolumeItem] new api");
            }
            return o;
        }

        //12w4
        public static RPTExecutionReport GetReportItem()
        {
            RPTExecutionReport o = null;
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(() =>
                {
                    try
                    {
                        if (File.Exists(GetTCoreExeFilepath()))
                        {
                            FileInfo fi = new FileInfo(GetTCoreExeFilepath());
                            string dll = fi.DirectoryName + @"\Components\ApiLoader64.dll";
                            if (File.Exists(dll))// 12w1
                            {
                                SetDllDirectory(fi.DirectoryName + @"\Components");//12w1
                                IDispatch obj = LoadApi(fi.DirectoryName, "TCore.TradeRptExecutionReportItem.1");
                                o = (RPTExecutionReport)obj;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Error, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
                t.Start();
                t.Join();
            }
            if (o == null)
            {
                o = (RPTExecutionReport)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("C4D0CDB7-8F21-4752-AF97-025ADC7B7FD9")));//new
                if (ApiLoader_is_ready)
                    Func.SystemLogger(LogStatus.Info, "Common", "[GetReportItem] new api");
            }
            return o;
        }

        /// <summary>
        /// Empty until a file is found. It is public, so other code can read it, and setting it
        /// back to "" makes the next GetTCoreExeFilepath call search again.
        /// </summary>
        public static string tcore_exefile = "";
        /// <summary>
        /// Finds the engine executable once and caches it. It first reads the registry key for the
        /// system name, with "_SIM" added for SIM sessions, then the WOW6432Node copy for 32-bit
        /// installs, then TCore.exe and then TCore64.exe under the app root. If none of these
        /// exists, it returns "". An empty cache means the search runs again on the next call.
        /// </summary>
        public static string GetTCoreExeFilepath()
        {
            try
            {
                if (string.IsNullOrEmpty(tcore_exefile))
                {
                    // With stored system name "X" and session type "SIM", the registry key read is
                    // for "X_SIM".
                    string tcsysName = Func.GetAppGlobalPermanentData("TCSystemName", "");
                    string sessionType = Func.GetAppGlobalPermanentData("SessionType", "");
                    if (sessionType == "SIM")
                    {
                        tcsysName = Func.GetAppGlobalPermanentData("TCSystemName", "") + "_SIM";
                    }
                    object a;
                    //3w2
                    a = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + tcsysName, "TCore", "");
                    if (a != null)
                    {
                        tcore_exefile = a.ToString();
                        Func.SystemLogger(LogStatus.Info, "Common", @"[GetTCoreExeFilepath] HKEY_LOCAL_MACHINE\Software\JALRELOR\" + tcsysName);
                    }
                    else //32bit on 64bit;
                    {
                        a = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + tcsysName, "TCore", "");
                        if (a != null)
                        {
                            tcore_exefile = a.ToString();
                            Func.SystemLogger(LogStatus.Info, "Common", @"[GetTCoreExeFilepath] HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + tcsysName);
                        }
                    }

                    // Reached with an empty path when neither registry lookup gave text.
                    if (string.IsNullOrEmpty(tcore_exefile))
                    {
                        tcore_exefile = Prop.AppGlobalRootPath + @"TCoreRelease\TCore.exe";
                    }
                    // A registry path that points to a missing file skips the first root-path
                    // fallback and goes straight to the second one.
                    if (!File.Exists(tcore_exefile))
                    {
                        tcore_exefile = Prop.AppGlobalRootPath + @"TCoreRelease\TCore64.exe";//1w1
                    }
                    if (!File.Exists(tcore_exefile))
                    {
                        tcore_exefile = "";
                    }
                    Func.SystemLogger(LogStatus.Info, "Common", "[GetTCoreExeFilepath] tcore_exefile=" + tcore_exefile);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, "Common", ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // "" after a failed search or an exception. The Get*Item methods then find no file and
            // use the COM fallback.
            return tcore_exefile;
        }

        /// <summary>
        /// Int64.MinValue stands for "no value" and counts as 0. When MarginLevelCal is "1" the
        /// result is margin divided by equity, for example 200/1000 = 0.2; otherwise it is equity
        /// divided by margin, 1000/200 = 5. A zero divisor gives 0 instead of throwing.
        /// </summary>
        public static decimal CalcRisk(decimal CurrMargin, decimal Dynamic)
        {
            decimal result = 0;
            try
            {
                // Int64.MinValue converts to decimal exactly, so this sentinel test is exact. With
                // Dynamic -500, margin 200 and MarginLevelCal "1", the result is -0.4.
                decimal inCurrMargin = CurrMargin == Int64.MinValue ? 0 : CurrMargin;
                decimal inDynamic = Dynamic == Int64.MinValue ? 0 : Dynamic;
                if (MarginLevelCal == "1")
                {
                    if (inDynamic != 0)
                    {
                        result = inCurrMargin / inDynamic;
                    }
                }
                else
                {
                    if (inCurrMargin != 0)
                    {
                        result = inDynamic / inCurrMargin;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, "Common", ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// The TW version reads dict_brokerAcc_account, and every other version reads
        /// dict_brokerAcc_showName, both keyed by "broker-account". The fallback rules after the
        /// lookup are the same for both. An account without a dash, such as "12345", comes back
        /// unchanged, while "-5" gives "5".
        /// </summary>
        public static string GetShowAccount(string BrokerID, string Account)
        {
            string result = "";
            try
            {
                if (ToggleButtons.VersionType == "TW")
                {
                    if (ToggleButtons.dict_brokerAcc_account.ContainsKey(BrokerID + "-" + Account))
                    {
                        result = ToggleButtons.dict_brokerAcc_account[BrokerID + "-" + Account];
                    }
                    else if ((Account.StartsWith("1998_") || Account.StartsWith("1999_")))
                    {
                        result = Account;
                    }
                    else
                    {
                        // For an unmapped account, the part before the first "-" is removed:
                        // "B-12-3" becomes "12-3". Accounts starting with "1998_" or "1999_" are
                        // kept whole.
                        string a = Account;
                        string[] list = a.Split('-');
                        if (list.Length > 1)
                        {
                            string tempa = "";
                            for (int ai = 1; ai < list.Length; ai++)
                            {
                                if (tempa.Length > 0)
                                {
                                    tempa = tempa + "-";
                                }
                                tempa = tempa + list[ai];
                            }
                            result = tempa;
                        }
                        else
                        {
                            result = Account;
                        }
                    }

                }
                else
                {
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(BrokerID + "-" + Account))
                    {
                        result = ToggleButtons.dict_brokerAcc_showName[BrokerID + "-" + Account];
                    }
                    else if ((Account.StartsWith("1998_") || Account.StartsWith("1999_")))
                    {
                        result = Account;
                    }
                    else
                    {
                        string a = Account;
                        string[] list = a.Split('-');
                        if (list.Length > 1)
                        {
                            string tempa = "";
                            for (int ai = 1; ai < list.Length; ai++)
                            {
                                if (tempa.Length > 0)
                                {
                                    tempa = tempa + "-";
                                }
                                tempa = tempa + list[ai];
                            }
                            result = tempa;
                        }
                        else
                        {
                            result = Account;
                        }
                    }
                }
            }
            catch
            {

            }
            // A null Account throws at StartsWith, and the empty catch then returns "".
            return result;
        }

        /// <summary>
        /// Two-level caches: the outer key is an INI section name, such as the first three dot
        /// parts of a symbol, and the inner map holds that section's keys and values.
        /// </summary>
        public static ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_default_quote = new ConcurrentDictionary<string, Dictionary<string, string>>();
        public static ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_user_quote = new ConcurrentDictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Looks up a preference by the first three dot parts of the symbol. The user file wins
        /// over the default file. Both INI files are read again only when the key is not found in
        /// the cache. The symbol needs at least three dot parts; otherwise it throws, the error is
        /// logged, and "" is returned.
        /// </summary>
        public static string GetQuotePreferenceSetting(string symbol, string key)
        {
            string sValue = "";

            try
            {
                string tag = "";
                string[] parts = symbol.Split('.');
                // "TC.F.X.M1" gives the tag "TC.F.X". Dot parts after the third never take part in
                // the lookup.
                tag = parts[0] + "." + parts[1] + "." + parts[2];

                Dictionary<string, string> key2value = new Dictionary<string, string>();
                key2value = new Dictionary<string, string>();
                if (dictString2dic_user_quote.ContainsKey(tag))
                {
                    key2value = dictString2dic_user_quote[tag];
                    if (key2value.ContainsKey(key))
                    {
                        sValue = key2value[key];
                    }
                }
                // Emptiness is tested, not presence, so a key that the user file sets to "" falls
                // through to the default file.
                if (string.IsNullOrEmpty(sValue))
                {
                    if (dictString2dic_default_quote.ContainsKey(tag))
                    {
                        key2value = dictString2dic_default_quote[tag];
                        if (key2value.ContainsKey(key))
                        {
                            sValue = key2value[key];
                        }
                    }
                }
                // Reached whenever both caches give nothing, including for a key that is in
                // neither file. Such lookups reread both files on every call.
                if (string.IsNullOrEmpty(sValue))
                {
                    string fname = "";
                    // The default file is loaded before the user file. Each section read replaces
                    // its cached map as a whole, so keys removed from a file drop out of the
                    // cache. Sections removed from a file stay cached.
                    fname = Prop.AppManagerPath + "QuotePreference_default.ini";
                    if (File.Exists(fname))
                    {
                        string[] tags = Util.ReadSections(fname);
                        if (tags != null)
                        {
                            foreach (var tag1 in tags.ToList())
                            {
                                string[] keys = Util.ReadKeys(tag1, fname);
                                if (keys != null)
                                {
                                    key2value = new Dictionary<string, string>();
                                    foreach (var key1 in keys.ToList())
                                    {
                                        key2value[key1] = Util.ReadValue(tag1, key1, fname, "");
                                    }
                                    dictString2dic_default_quote[tag1] = key2value;
                                }
                            }
                        }
                    }
                    fname = Prop.AppManagerPath + "QuotePreference.ini";
                    if (File.Exists(fname))
                    {
                        string[] tags = Util.ReadSections(fname);
                        if (tags != null)
                        {
                            foreach (var tag1 in tags.ToList())
                            {
                                string[] keys = Util.ReadKeys(tag1, fname);
                                if (keys != null)
                                {
                                    key2value = new Dictionary<string, string>();
                                    foreach (var key1 in keys.ToList())
                                    {
                                        key2value[key1] = Util.ReadValue(tag1, key1, fname, "");
                                    }
                                    dictString2dic_user_quote[tag1] = key2value;
                                }
                            }
                        }
                    }
                    // After the reload, the lookup order is the same as above: user file first,
                    // then default file.
                    key2value = new Dictionary<string, string>();
                    if (dictString2dic_user_quote.ContainsKey(tag))
                    {
                        key2value = dictString2dic_user_quote[tag];
                        if (key2value.ContainsKey(key))
                        {
                            sValue = key2value[key];
                        }
                    }
                    if (string.IsNullOrEmpty(sValue))
                    {
                        if (dictString2dic_default_quote.ContainsKey(tag))
                        {
                            key2value = dictString2dic_default_quote[tag];
                            {
                                // IV_CHANGE and CHANGE default to "1" for a tag that is in the
                                // default file but does not set them. The value is written into
                                // the cached dictionary.
                                if (!key2value.ContainsKey("IV_CHANGE"))
                                {
                                    key2value["IV_CHANGE"] = "1";
                                }
                                if (!key2value.ContainsKey("CHANGE"))
                                {
                                    key2value["CHANGE"] = "1";
                                }
                            }
                            if (key2value.ContainsKey(key))
                            {
                                sValue = key2value[key];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
            return sValue;
        }

        /// <summary>
        /// Maps each symbol to its Underlying.O instrument value, as read by GetUnderlyingO.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_underlyingO = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Caches the underlying for each symbol, including an empty result, so an instrument with
        /// no underlying is looked up only once.
        /// </summary>
        public static string GetUnderlyingO(string symbol)
        {
            string ret = "";
            // The check and the write are separate steps, so two threads that miss at once both
            // run the lookup, and the later write wins. A null symbol makes TryGetValue throw
            // ArgumentNullException, which is not caught here.
            if (!dict_underlyingO.TryGetValue(symbol, out ret))
            {
                ret = Util.GetSingleInstrumentInfo("Underlying.O", symbol);
                dict_underlyingO[symbol] = ret;
            }
            return ret;
        }
    }

}
