/*
 * Holds static state and helpers shared by the option-chain view. The state covers settings,
 * rounding digits and expiry-day counters that other classes read and write. The helpers classify
 * prices into colour codes, convert instrument trading hours to local time, look up an underlying
 * symbol, search the WPF visual tree and create the quote and Greeks COM objects. Both COM
 * factories first try a loader DLL found through a registry path, then fall back to activation by
 * CLSID. Static fields initialize in declaration order when the class is first used, so YearDays
 * and the resource strings are computed at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using System.Threading;
using Microsoft.Win32;


namespace OptionChains
{
    public static class Common
    {
        private static RegionInfo myRI1 = new RegionInfo("CN");
        /// <summary>
        /// Computed once from myRI1 when the class is first used.
        /// </summary>
        public static string DollarSign = myRI1.CurrencySymbol;
        public static string base_currency = "BaseCurrency";//讀config的key，後面的value用"BaseCurrency" ();
        public static int S_count = 100;
        public static Double defalut_hv = 0;//(優先權低於Axis.HV軸)
        public static Double defalut_iv = 0.07;//(優先權低於Axis.IV軸)

        /// <summary>
        /// Adds a folder to the process DLL search path, so DLLs needed by the loaded API can be
        /// found in that folder.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]//設定DLL路徑供其它dll引用
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SetDllDirectory(String lpPathName);
        /// <summary>
        /// Loads the named API from the given TCore directory and returns it as an IDispatch
        /// pointer, which the callers cast to the typed COM interface.
        /// </summary>
        [DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern IDispatch LoadApi(string TCorePath,string DllName);
        [DllImport("ApiLoader64.dll")]
        static extern void FreeApiLib();

        /// <summary>
        /// COM declaration used as the return type of LoadApi; the methods follow the IDispatch
        /// vtable order, so they must not be reordered.
        /// </summary>
        [ComImport]
        [Guid("00020400-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IDispatch
        {
            int GetTypeInfoCount();
            [return: MarshalAs(UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo([In, MarshalAs(UnmanagedType.U4)] int iTInfo, [In, MarshalAs(UnmanagedType.U4)] int lcid);
            void GetIDsOfNames([In] ref Guid riid, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgszNames, [In, MarshalAs(UnmanagedType.U4)] int cNames, [In, MarshalAs(UnmanagedType.U4)] int lcid, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgDispId);  

        }


        #region IE_Color
        /// <param name="type">0[掛單=0用參考價判斷 1[掛單=0用漲跌停板判斷] 2[用揭示價單一組判斷,有掛單=0直接判斷為綠色]</param>
        /// <param name="value">判斷值</param>
        /// <param name="reference">參考價</param>
        /// <param name="upper">漲停</param>
        /// <param name="lower">跌停</param>
        /// <returns></returns>

        public static int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            // Returns a colour code: 0 neutral, 1 above reference, 2 below reference, 3 at or
            // above the upper limit, 4 at or below the lower limit; codes 3 and 4 come only from
            // type 1. Example with type 1, reference 100, upper 110 and lower 90: value 110 gives
            // 3, 105 gives 1, 95 gives 2 and 0 gives 0.
            int i_type = type;
            //各method參數如果為null或空字串，都會變成最小值(Int64.MinValue)
            if (value == Int64.MinValue)
            {
                return 0;
            }
            if (reference == Int64.MinValue)
            {
                return 0;
            }
            // Without usable limits (zero or unset), any type, including 2, falls back to the
            // reference-only rules of type 0.
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
                i_type = 0;
            if (i_type == 0)
            {
                // A zero value is shown neutral before any comparison is made.
                if (value == 0)
                    return 0;
                if (value == reference)
                    return 0;
                if (value > reference)
                    return 1;
                if (value < reference)
                    return 2;
            }
            else if (i_type == 1)
            {
                if (value == 0)
                    return 0;
                // The limit checks come before the reference comparison, so a hit on a limit wins
                // over a plain up or down move.
                if (value >= upper)
                    return 3;
                if (value <= lower)
                    return 4;
                if (value == reference)
                    return 0;
                if (value > reference)
                    return 1;
                if (value < reference)
                    return 2;
            }
            else
                return 0;
            return 0;
        }
        /// <summary>
        /// Uses the same codes as getColorType, but an unset reference (Int64.MinValue) is not
        /// rejected here, so under type 0 rules any nonzero set value compares greater and returns
        /// 1.
        /// </summary>
        public static int getColorType2(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            //Ask掛單發生斷線時，Bid會變成0(原值為-2147483648)，此時價格判斷會出錯
            //目前判斷該欄位為0時(代表無交易發生)，視為偏灰
            //但Bid也可能為0(即0委買、0委賣)
            int i_type = type;
            //各method參數如果為null或空字串，都會變成最小值(Int64.MinValue)
            if (value == Int64.MinValue)
            {
                return 0;
            }

            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                i_type = 0;
            }
            if (i_type == 0)
            {
                if (value == 0)
                    return 0;
                if (value == reference)
                    return 0;
                if (value > reference)
                    return 1;
                if (value < reference)
                    return 2;
            }
            else if (i_type == 1)
            {
                if (value == 0)
                    return 0;
                if (value >= upper)
                    return 3;
                if (value <= lower)
                    return 4;
                if (value == reference)
                    return 0;
                if (value > reference)
                    return 1;
                if (value < reference)
                    return 2;
            }
            else
                return 0;
            return 0;
        }

        #endregion

        #region 要修改驗證時間，因apiserver在UTC時間，底層TCore會轉為當地時間方便比對
        /// <summary>
        /// Rewrites TradableTime, a ';'-separated list of 'HH:mm~HH:mm' ranges, by treating each
        /// time as UTC and converting it to the machine's local zone, then returns Info. Example
        /// with a +08:00 local offset: '13:30~20:00' becomes '21:30~04:00'.
        /// </summary>
        public static Util.InstrumentInfo UTCToLocal(Util.InstrumentInfo Info)
        {
            //只能判斷HH:mm格式
            if (!string.IsNullOrWhiteSpace(Info.TradableTime))
            {
                String strTime = "";
                string[] splitTime = Info.TradableTime.Split(';');
                foreach (string stime in splitTime)
                {
                    string[] TimeRange = stime.Split('~');
                    if (TimeRange.Length > 1)
                    {
                        TimeRange[0].IndexOf(":");
                        // A time without ':' makes Substring throw, and that exception leaves this
                        // method unhandled.
                        int hour_intheday = Convert.ToInt32(TimeRange[0].Substring(0, TimeRange[0].IndexOf(":")));
                        int minute_intheday = Convert.ToInt32(TimeRange[0].Substring(TimeRange[0].IndexOf(":") + 1));
                        // The fixed date only carries the clock time; ToLocalTime treats this
                        // unspecified-kind value as UTC, and the date decides which
                        // daylight-saving rule applies.
                        DateTime d1 = new DateTime(2000, 12, 1, hour_intheday, minute_intheday, 0);
                        d1 = d1.ToLocalTime();
                        strTime += d1.ToString("HH:mm") + "~";
                        int hour_intheday2 = Convert.ToInt32(TimeRange[1].Substring(0, TimeRange[1].IndexOf(":")));
                        int minute_intheday2 = Convert.ToInt32(TimeRange[1].Substring(TimeRange[1].IndexOf(":") + 1));
                        DateTime d2 = new DateTime(2000, 12, 1, hour_intheday2, minute_intheday2, 0);
                        d2 = d2.ToLocalTime();
                        strTime += d2.ToString("HH:mm");
                    }
                    // A ';' is written after each segment whose text differs from the last
                    // segment; a segment lacking '~' adds only that separator.
                    if (stime != splitTime[splitTime.Length - 1])
                    {
                        strTime += ";";
                    }
                }
                Info.TradableTime = strTime;

            }

            if (!string.IsNullOrWhiteSpace(Info.SettlementTime))
            {
                // SettlementTime is parsed and reformatted to two-digit HH:mm without a zone
                // shift, so '9:5' becomes '09:05'.
                int hour = Convert.ToInt32(Info.SettlementTime.Substring(0, Info.SettlementTime.IndexOf(":")));
                int minute = Convert.ToInt32(Info.SettlementTime.Substring(Info.SettlementTime.IndexOf(":") + 1));
                DateTime d = new DateTime(2000, 12, 1, hour, minute, 0);
                Info.SettlementTime = d.ToString("HH:mm");

            }
            return Info;

        }
        #endregion 

        /// <summary>
        /// Sets _underlying from the symbol. It sets _future only when the underlying has one of
        /// the two prefixes and contains '.SSE.'; otherwise _future keeps the caller's value.
        /// Exceptions are logged and not rethrown, so the ref values can be left partly set.
        /// </summary>
        public static void GetUnderlying(string symbol, ref string _underlying, ref string _future)
        {
            try
            {
                _underlying = Util.GetUnderlying(symbol);//取得標的物, ex. TC.S.TWF.TX
                if (_underlying.StartsWith("TC.S.") || _underlying.StartsWith("TC.F.TWF."))
                {
                    if (_underlying.Contains(".SSE."))
                    {
                        _future = Util.GetUnderlying_F(symbol);//改抓期貨
                        Func.SystemLogger(LogStatus.Debug, null, "End [GetUnderlying] symbol=" + symbol + " Future =" + _future);
                    }
                }
                Func.SystemLogger(LogStatus.Debug, null, "End [GetUnderlying] symbol=" + symbol + " underlying=" + _underlying);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Exception, null, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public static void SetPrices(decimal price, List<decimal> list_price)
        {
        }

        /// <summary>
        /// Depth-first search for the first descendant of type T. Each child is tested and then
        /// searched before its later siblings. Returns null for a null root or when nothing
        /// matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject current) where T : DependencyObject
        {
            if (current == null)
            {
                return default(T);
            }
            int childCount = VisualTreeHelper.GetChildrenCount(current);
            for (int index = 0; index < childCount; index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(current, index);
                if (child is T)
                {
                    return (T)child;
                }
                T found = FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        #region  
        public static decimal target_reference_underlying = 0;//指定標的物參考價
        public static decimal target_upperlimit_underlying = 0;//標的物漲停
        public static decimal target_lowerlimit_underlying = 0;//標的物跌停
        public static decimal target_price = 0;//價格
        public static int tick_size_len_underlying = 0;//標的價格小數位數
        public static Double target_vix = 0;//指定VIX
        public static bool futureMonthShift = false;//顯示兩個月份
        public static int frac_Delta = 4;//Delta四捨五入
        public static int frac_Gamma = 4;//Gamma四捨五入
        public static int frac_Theta = 4;//Theta四捨五入
        public static int frac_Vega = 4;//Vega四捨五入
        public static int frac_Rho = 4;//Rho四捨五入
        public static int frac_IV = 2;//IV四捨五入
        public static int prob_digit = 2;//Prob四捨五入
        public static double price_text_length = 33;//動態調整價格欄位長度
        public static int diff_servertime = 0;//伺服器時間，和本機時間的差距
        public static string server_date = "";//伺服器日期
        public static string end_date = "";//最後結算日
        public static int left_day_max = 30;//最大剩餘天數
        public static int left_day = 0;//剩餘天數
        public static int left_day_future = 0;//若跨月，則在剩餘天數基礎上加上天數指向下個月份
        public static int select_left_day = 0;//選擇剩餘天數
        public static int analysis_type = 0;//損益圖分析方式 IV=0 貼現值=1
        public static int undate_type = -1;//定時更新
        public static int sigma_type = 0;//IV=0 User define=1
        public static decimal target_point_value = 0;//每點價值
        public static string option_style = "";//選擇權型態
        #endregion

        #region 選擇權合約詳細資訊
        public static int ATMPriceType = 0;//0:bid ask 1:Last
        #endregion

        #region 目前環境年度總天數
        /// <summary>
        /// Evaluated once at type initialization; diff_servertime is declared earlier, so its
        /// initial value of 0 is used rather than any later server offset.
        /// </summary>
        private static DateTime dt = DateTime.Now.AddSeconds(diff_servertime);
        private static DateTime startYear = new DateTime(dt.Year, 1, 1);
        private static DateTime endYear = new DateTime(dt.Year, 12, 31);
        /// <summary>
        /// Gives the days in the current year: 364 + 1 = 365, or 366 in a leap year.
        /// </summary>
        public static int YearDays = endYear.Subtract(startYear).Days + 1;
        #endregion

        #region 委託交易所清單
        public static List<string> OrderExchange = new List<string>();
        #endregion

        public static int fontsize = 13;

        public static string ColumnSymmetry = "1";
        #region[訊息]
        /// <summary>
        /// The localized unit labels are resolved once when the class is first used, with the given
        /// text as fallback.
        /// </summary>
        private static string d_string = Func.GetResource("OptionChains.Day", "天").ToString();
        private static string h_string = Func.GetResource("OptionChains.Hour", "小时").ToString();
        private static string m_string = Func.GetResource("OptionChains.Minute", "分").ToString();
        #endregion


        public static ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        public static ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public static ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();

        public static double delta_interval = 10;

        public static string BarValuePropertyName = "";
        public static string BarValueShowHide = "1";  //1顯示,0隱藏

        public static string UpdateChangeColor = "0";//更新顏色消失,1-->更新顏色消失,0-->停留時間為2秒(預設)

        public static bool needClearOrderDatas = true;//若是已經有Symbol了，就不需要Clear OrderDatas訊息(避免工作排程重新init連線之後，又Clear Order Data)

        public static List<Tuple<string, int>> oldOrderType = new List<Tuple<string, int>>();//最後委託類型

        public static string TCSystemName = "";

        /// <summary>
        /// Builds the quote API on a separate thread and blocks on Join until that thread ends, so
        /// QuoteAdvAPI is assigned before it is read below.
        /// </summary>
        public static TCQuoteAdvAPILib.QuoteAdvAPI GetQuoteAdvAPI()
        {
            TCQuoteAdvAPILib.QuoteAdvAPI QuoteAdvAPI = null;
            Thread ApiThread = new Thread(() =>
            {
                try
                {

                    //讀取行情主機相關設定System server路徑
                    string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName");
                    // This local variable shadows the static TCSystemName field, which stays
                    // unchanged; in a SIM session '_SIM' is appended to select the simulation
                    // registry key.
                    if (Func.GetAppGlobalPermanentData("SessionType") == "SIM")
                    {
                        TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName") + "_SIM";
                    }
                    // Registry.GetValue returns null when the key is absent and the default ""
                    // when only the value is missing; either way File.Exists is false and the
                    // loader path is skipped.
                    object tcore_path = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCSystemName, "TCore", "");
                    string tcorepath = "";
                    if (tcore_path != null)
                    {
                        tcorepath = tcore_path.ToString();
                    }
                    if (File.Exists(tcorepath))
                    {
                        FileInfo file = new FileInfo(tcorepath);
                        // The Components folder goes on the DLL search path before LoadApi runs,
                        // so the API's dependent DLLs can be found.
                        SetDllDirectory(file.DirectoryName + @"\Components");//設定DLL路徑供其它dll引用
                        IDispatch disp = LoadApi(file.DirectoryName, "TCQuoteAdvAPI64.dll");
                        // A cast failure or loader error is caught below and logged, leaving
                        // QuoteAdvAPI null.
                        QuoteAdvAPI = (TCQuoteAdvAPILib.QuoteAdvAPI)disp;
                        Func.SystemLogger(LogStatus.Debug, "Common", "[GetQuoteAdvAPI] use ApiLoader.dll");
                    }
                }
                catch (Exception exception) 
                {
                    Func.SystemLogger(LogStatus.Exception, "Common", exception.Message + Environment.NewLine + exception.StackTrace);
                }
            });
            ApiThread.Start();
            ApiThread.Join();

            // Fail safe init api
            if (QuoteAdvAPI == null)
            {
                // Fallback that creates the COM class registered under this CLSID; it runs
                // whenever the loader path failed or was skipped, and its own errors are not
                // caught.
                QuoteAdvAPI = (TCQuoteAdvAPILib.QuoteAdvAPI)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD72C177-CF3C-4D8C-A1E4-5552BF1B9688")));
                Func.SystemLogger(LogStatus.Debug, "Common", "[GetQuoteAdvAPI] new api");
            }
            return QuoteAdvAPI;
        }

        /// <summary>
        /// Follows the same load-then-fallback sequence as GetQuoteAdvAPI, but passes
        /// "GreeksParameters" to the loader and falls back to a different CLSID.
        /// </summary>
        public static TCQuoteAdvAPILib.GreeksParameters Get_TCQuoteAdvAPILib_GreeksParameters()
        {
            TCQuoteAdvAPILib.GreeksParameters greeksParam = null;
            Thread ApiThread = new Thread(() =>
            {
                try
                {
                    //讀取行情主機相關設定System server路徑
                    string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName");
                    if (Func.GetAppGlobalPermanentData("SessionType") == "SIM")
                    {
                        TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName") + "_SIM";
                    }
                    object tcore_path = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCSystemName, "TCore", "");
                    string tcorepath = "";
                    if (tcore_path != null)
                    {
                        tcorepath = tcore_path.ToString();
                    }
                    if (File.Exists(tcorepath))
                    {
                        FileInfo file = new FileInfo(tcorepath);
                        SetDllDirectory(file.DirectoryName + @"\Components");
                        IDispatch disp = LoadApi(file.DirectoryName, "GreeksParameters");
                        greeksParam = (TCQuoteAdvAPILib.GreeksParameters)disp;
                        Func.SystemLogger(LogStatus.Debug, "Common", "[Get_TCQuoteAdvAPILib_GreeksParameters] use ApiLoader.dll");
                    }
                }
                catch (Exception exception)
                {
                    Func.SystemLogger(LogStatus.Exception, "Common", exception.Message + Environment.NewLine + exception.StackTrace);
                }
            });
            ApiThread.Start();
            ApiThread.Join();

            // Fail safe init api
            if (greeksParam == null)
            {
                greeksParam = (TCQuoteAdvAPILib.GreeksParameters)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("247EE934-CA08-4D15-85B7-4096C95FB292")));
                Func.SystemLogger(LogStatus.Debug, "Common", "[Get_TCQuoteAdvAPILib_GreeksParameters] new api");
            }
            return greeksParam;
        }

        /// <summary>
        /// Reads the TradingDate field of the instrument info for the symbol through the TCore
        /// utility.
        /// </summary>
        public static string GetTradingDate(string symbol)
        {
            return TCoreAPI.Util.GetSingleInstrumentInfo("TradingDate", symbol);
        }
    }
}
