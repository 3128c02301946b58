/*
 * Checks the installed trading-core DLL versions, sets up the settings stores and connection
 * defaults, and manages a text file of report-monitor alert history. The static constructor
 * compares the file versions of three component DLLs against minimums and clears a readiness flag
 * for each one that is older. It then opens two XmlDictionary stores found relative to the base
 * directory and derives the system name, adding "_SIM" when SessionType.ini says SIM. It also
 * takes the host address and service ID from those stores when they hold a value, and defaults
 * three .ini paths to the entry assembly's folder. CleanOldHistory rewrites the alert file,
 * keeping recent or undated lines. ReadReportMonitorAlertHistoryFile parses each line on a new
 * thread and hands it to StoreReportMonitorAlertHistory.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Globalization;

using Puzzle.Predefine.Domains.Services.Order;

using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;


using I4Framework;
using Puzzle.Predefine.Domains.Services;


using System.IO.Pipes;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Newtonsoft.Json;
using System.Dynamic;
using Puzzle.Predefine.Interfaces.Services.Quote;
#endregion

namespace TCoreOrderService
{
    /// <summary>
    /// TCoreOrderService 交易服務
    /// </summary>
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static TCoreOrderService()
        {
            // Any exception outside the three guarded version checks is only written to Trace, and
            // the steps after it in this constructor are skipped, so those fields keep their
            // initial values.
            try
            {
                // Each DLL check has its own try with an empty catch, so a missing file or an
                // unparsable version skips only that check and the flag keeps its prior value.
                try
                {
                    // 获取交易核心的版本号。
                    string temp = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\Components\TCTradeWrapperAPI.dll";
                    // The plain file name is tried first and the "64" name is the fallback; if
                    // neither exists, no version is read and the flag is not touched.
                    if (!File.Exists(temp))
                    {
                        temp = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\Components\TCTradeWrapperAPI64.dll";
                    }
                    if (File.Exists(temp))
                    {
                        FileVersionInfo ver = FileVersionInfo.GetVersionInfo(temp);
                        string version = ver.FileVersion;
                        TCoreAPI.Logger.Debug("TCoreService", "TCTradeWrapperAPI.dll version=" + version);
                        Version fixVeQtyVersion = new Version("1.0.1.67");
                        Version runVeQtyVersion = new Version(version);
                        if (fixVeQtyVersion > runVeQtyVersion)
                        {
                            TCTradeWrapperAPI_is_ready = false;
                            TCoreAPI.Logger.Debug("OrderService", "TCTradeWrapperAPI.dll version=" + version + " is less than 1.0.1.67");
                        }

                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // 获取交易核心的版本号。
                    string temp = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\Components\ApiLoader.dll";
                    if (!File.Exists(temp))
                    {
                        temp = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\Components\ApiLoader64.dll";
                    }
                    if (File.Exists(temp))
                    {
                        FileVersionInfo ver = FileVersionInfo.GetVersionInfo(temp);
                        string version = ver.FileVersion;
                        TCoreAPI.Logger.Debug("TCoreService", "ApiLoader.dll version=" + version);
                        Version fixVeQtyVersion = new Version("1.0.0.20");
                        Version runVeQtyVersion = new Version(version);
                        if (fixVeQtyVersion > runVeQtyVersion)
                        {
                            ApiLoader_is_ready = false;
                            TCoreAPI.Logger.Debug("OrderService", "ApiLoader.dll version=" + version + " is less than 1.0.0.20");
                        }
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    // 获取交易核心的版本号。
                    string temp = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\Components\TCTradeAPI.dll";
                    if (!File.Exists(temp))
                    {
                        temp = I4Framework.Prop.AppGlobalRootPath + @"TCoreRelease\Components\TCTradeAPI64.dll";
                    }
                    if (File.Exists(temp))
                    {
                        FileVersionInfo ver = FileVersionInfo.GetVersionInfo(temp);
                        string version = ver.FileVersion;
                        TCoreAPI.Logger.Debug("TCoreService", "TCTradeAPI.dll version=" + version);
                        Version fixVeQtyVersion = new Version("1.0.6.77");
                        Version runVeQtyVersion = new Version(version);
                        if (fixVeQtyVersion > runVeQtyVersion)
                        {
                            TCTradeAPI_is_ready = false;
                            TCoreAPI.Logger.Debug("OrderService", "TCTradeAPI.dll version=" + version + " is less than 1.0.6.77");
                        }
                    }
                }
                catch (Exception)
                {
                }

                DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

                // The permanent-data store is looked for three directory levels above the base
                // directory and the app-info store one level above; the null-conditional chain
                // yields null when the path is too shallow.
                _xmlPermanentData_ = new XmlDictionary(dirInfo?.Parent?.Parent?.Parent?.FullName, PERMENENTDATA_FILE_NAME, (XName)PROPERTY_ENTRY);
                _xmlAppInfo_ = new XmlDictionary(dirInfo?.Parent?.FullName, APPINFO_FILE_NAME, PROPERTY_ENTRY);

                // 依照環境變數的設定，改變交易系統名，來進行交易連線
                string global_tc_name = I4Framework.Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "");
                // The last non-blank line of SessionType.ini wins: lines "REAL", "", "SIM" give
                // "SIM"; a missing file leaves it empty.
                string sessionType = "";
                string sessionTypeFile = I4Framework.Prop.AppManagerPath + "SessionType.ini";
                if (File.Exists(sessionTypeFile))
                {
                    string[] session_type_set = File.ReadAllLines(sessionTypeFile);
                    foreach (string session_type in session_type_set)
                    {
                        if (session_type.Trim() != "")
                            sessionType = session_type.Trim();
                    }
                }
                // The suffix is added only once, and both tests are case-sensitive, so "sim" does
                // not switch to the simulated system.
                if (sessionType == "SIM" && !global_tc_name.EndsWith("_SIM"))
                {
                    global_tc_name += "_SIM";
                }
                _systemName_ = global_tc_name;

                // 获取主机IP或者"." 。取不到時，採用預設设定
                string value_hostAddress = _xmlPermanentData_.LookupXml(GET_TCHOSTADDRESS);
                // A missing or empty entry leaves the default value of _hostAddress_ in place; the
                // service ID below follows the same rule.
                if (value_hostAddress != null && value_hostAddress.Length > 0)
                {
                    _hostAddress_ = value_hostAddress;
                }
                // 获取服务ID。取不到時，採用預設设定
                string value_services = _xmlAppInfo_.LookupXml(GET_SERVICE_KEY);
                if (value_services != null && value_services.Length > 0)
                {
                    _serviceID_ = value_services;
                }

                // Only paths still empty are filled, so a value set earlier is kept; all three
                // default to files beside the entry assembly.
                if (string.IsNullOrEmpty(OrderStrategyFile))
                {
                    FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                    OrderStrategyFile = fi.Directory.FullName + @"\OrderStrategy.ini";
                }
                if (string.IsNullOrEmpty(OrderSpreadFile))
                {
                    FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                    OrderSpreadFile = fi.Directory.FullName + @"\OrderSpread.ini";
                }
                if (string.IsNullOrEmpty(OrderStrategyHistoryFile))
                {
                    FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                    OrderStrategyHistoryFile = fi.Directory.FullName + @"\OrderStrategyHistory.ini";
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine(exc.Message + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// 文件大的时候，需要加快读取速度
        /// </summary>
        private void CleanOldHistory()
        {
            TCoreAPI.Logger.Debug(this, "[CleanOldHistory] start");
            // With no history file the method returns at once and the end message is not logged.
            if (System.IO.File.Exists(ReportMonitorAlertHistoryFile) == false)
                return;

            List<string> lines_new = new List<string>();
            // backDate is midnight seven days back: if today is day D, a line dated D-7 is kept
            // and one dated D-8 is dropped.
            int clean_days = 7; // 最多从hard disk读取最近7天的记录
            DateTime backDate;
            backDate = DateTime.Now.Date.AddDays(-clean_days);
            // read from file
            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(ReportMonitorAlertHistoryFile))
                {
                    // read until ReadLine returns null (end of stream)
                    string temp;
                    while ((temp = sr.ReadLine()) != null)
                    {
                        // Only the text before the first separator is parsed, using the current
                        // culture; lines with no separator or an unparsable date are kept
                        // unchanged, so nothing unrecognised is deleted.
                        int index = temp.IndexOf(separator);
                        if (index != -1)
                        {
                            DateTime dt;
                            // The text before the separator is [AlertDateTime]
                            if (DateTime.TryParse(temp.Substring(0, index), out dt))
                            {
                                if (dt.Date >= backDate)
                                {
                                    lines_new.Add(temp);
                                }
                            }
                            else
                            {
                                lines_new.Add(temp);
                            }
                        }
                        else
                        {
                            lines_new.Add(temp);
                        }
                    }
                }

                // The kept lines are held in memory and written after the using block has closed
                // the reader, so the same file can be overwritten; if reading fails, the file is
                // left as it was.
                System.IO.File.WriteAllLines(ReportMonitorAlertHistoryFile, lines_new);
            }
            catch (Exception exc)
            {
               _logManager.Error("TCoreOrderService", exc);
            }
            TCoreAPI.Logger.Debug(this, "[CleanOldHistory] end");
        }

        private void ReadReportMonitorAlertHistoryFile()
        {
            TCoreAPI.Logger.Debug(this, "[ReadReportMonitorAlertHistoryFile] start");
            // line_count is captured by the lambda and changed and read only on the worker thread.
            int line_count = 0;
            // Reading runs on a separate thread and the method returns right after Start, so
            // callers cannot assume the history is loaded when this call returns.
            Thread TreadAlertHistory = new Thread(() => {
                if (File.Exists(ReportMonitorAlertHistoryFile))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(ReportMonitorAlertHistoryFile))
                    {
                        try
                        {
                            string item;
                            while ((item = sr.ReadLine()) != null)
                            {
                                line_count++;

                                // A line needs at least seven separator-delimited fields: date,
                                // time, broker, account, account name, symbol, message; extra
                                // fields are ignored, and fewer throw, which ends the loop.
                                string[] parts = item.Split(new string[] { separator }, StringSplitOptions.None);
                                ReportMonitorAlertHistory alertHistory = new ReportMonitorAlertHistory();
                                
                                string date = parts[0];
                                string time = parts[1];
                                
                                // A "-" in the date selects yyyy-MM-dd, otherwise yyyy/MM/dd, each
                                // followed by HH:mm:ss; if parsing fails, AlertDateTime keeps its
                                // default and the record is still stored.
                                if (date.Contains("-"))
                                {
                                    DateTime dt;
                                    
                                    if (DateTime.TryParseExact(date + " " + time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                                    {
                                        alertHistory.AlertDateTime = dt;
                                    }
                                }
                                else
                                {
                                    DateTime dt;

                                    if (DateTime.TryParseExact(date + " " + time, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                                    {
                                        alertHistory.AlertDateTime = dt;
                                    }
                                }
                                alertHistory.BrokerID = parts[2];
                                alertHistory.Account = parts[3];
                                alertHistory.AccountName = parts[4];
                                alertHistory.Symbol = parts[5];
                                alertHistory.Msg = parts[6];

                                // Each record is passed on with false as the second argument, in
                                // the same order as the lines in the file.
                                StoreReportMonitorAlertHistory(alertHistory, false);
                            }
                        }
                        catch (Exception exc)
                        {
                            // An exception stops reading the rest of the file, but records already
                            // passed on remain stored.
                            _logManager.Error("TCoreOrderService", exc);
                        }
                        
                        // close the stream
                        sr.Close();
                    }
                }

                // The count includes a line that failed to parse, because it is incremented before
                // the split.
                TCoreAPI.Logger.Debug(this, "[ReadReportMonitorAlertHistoryFile] line_count="+line_count);
                return;
            });
            TreadAlertHistory.Start();
        }
    }
}
