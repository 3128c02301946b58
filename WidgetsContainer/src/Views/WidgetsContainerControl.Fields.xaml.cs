/*
 * Holds the shared static state of the widgets container control: lookup tables for regions, child
 * windows and views, working-area bounds, and per-window state records. Three helpers run at load
 * time. One puts the user-info view at the front of the main window's button panel, one clears the
 * cached TVChart guid in the user settings file, and one publishes a load-finished status through
 * the quote API. The nested worker's thread takes window-state jobs from sendProfileDataQueue and
 * merges each into the JSON profile read for ProfileKey. It then raises onPackage and writes the
 * merged profile back to the global INI section.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using TCoreService;
using WPF.MDI;
using TCQuoteWrapperAPILib;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using Dictionary = System.Collections.Generic.Dictionary<string, string>;
using Label = System.Windows.Controls.Label;

namespace WidgetsContainer.Views
{
    [TemplatePart(Name = "PART_MdiContainer", Type = typeof(MdiContainer))]
    [TemplatePart(Name = "PART_Menu", Type = typeof(Menu))]
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Shared with the nested worker, which logs its Dispose and constructor failures through
        /// this same logger.
        /// </summary>
        private static readonly ICommonLogs CommonLogs = WidgetsContainerModule.CommonLogs;
        public static WidgetsContainerControl self = null;
        /// <summary>
        /// Lowercased once when the type initializes; the worker uses this value as the JSON
        /// property that holds the array of window entries, and inside the string that yields the
        /// profile connection id.
        /// </summary>
        public static string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName").ToLower();
        private static string browserMode = Func.GetAppGlobalPermanentData("Master2_BrowserMode", "0");
        public static bool isChildWindow = false;
        public static WorkSpaceSettings workSpaceSettings = null;
        private static System.Windows.Window thisWindow = null;
        /// <summary>
        /// Captured once, as a string, at type initialization.
        /// </summary>
        private static string CurrentProcessId = Process.GetCurrentProcess().Id.ToString();
        public static string VIP_NAME = "";
        public static string DCoreExpireAt_API = "";
        public static string DCoreExpireAt_PD = "";
        public static bool IsApiUser = false;
        private static string VersionType = Func.GetAppGlobalPermanentData("VersionType");
        public static double StickyDistance = 15;
        public static Dictionary<string, string> dict_regionType_title = new Dictionary<string, string>();   //使用MenuCode紀錄打開哪些Region(畫面)
        public static Dictionary<string, string> dict_regionType_title2 = new Dictionary<string, string>();   //紀錄打開Region時, 該region使用哪個檔號
        public static Dictionary<int, string> dict_mdichild_widgetTitle = new Dictionary<int, string>();   //紀錄mdiCconatiner的child對應的widget, 設定視窗使用

        public static Dictionary<string, MenuContext> dict_regionType_menuContext = new Dictionary<string, MenuContext>();    //記錄每個region的target資訊(傳TArgument的Target=o)

        public static Dictionary<string, string> dict_StartUpParam = new Dictionary<string, string>();   //記錄使用者打開的StartUpParam
        public static Dictionary<string, string> dict_NewChildWindow = new Dictionary<string, string> { };  //檢查是否已有該視窗，用mdiContainer的話有該方法

        public static Dictionary<string, List<FrameworkElement>> dict_RegionTypeView = new Dictionary<string, List<FrameworkElement>>();
        public static Dictionary<string, FrameworkElement> dict_sourceGuid_RegionTypeView = new Dictionary<string, FrameworkElement>();

        #region workingArea
        private static double workingArea_left = 0;
        private static double workingArea_right = 0;
        private static double workingArea_top = 0;
        private static double workingArea_bottom = 0;

        private static List<double> list_workingArea_h = new List<double>();
        private static List<double> list_workingArea_v = new List<double>();
        #endregion
        public static bool IsAutoResize = true;

        #region 紀錄視窗stateCode
        /// <summary>
        /// Keyed by window hash code; a type-1 job walks every key here to find windows missing
        /// from the profile, and the stored value's control-name part comes from this table.
        /// </summary>
        private static Dictionary<int, string> dict_hashCode_controlName = new Dictionary<int, string>();
        /// <summary>
        /// Uses the same hash-code keys; a window is added to the profile only when its value here
        /// matches the job's start-up parameter, ignoring case.
        /// </summary>
        private static Dictionary<int, string> dict_hashCode_startUpParam = new Dictionary<int, string>();
        /// <summary>
        /// Built from the raw system name, not the lowercased field, so a system name "Abc" gives
        /// the key "M2_Status_Abc" while the JSON property inside the profile is "abc".
        /// </summary>
        private static string ProfileKey = $"M2_Status_{Func.GetAppGlobalPermanentData("TCSystemName")}";
        #endregion



        /// <summary>
        /// Each item is (job type, window hash code as a decimal string, state, start-up
        /// parameter); type 1 adds missing windows, and any other type rewrites the state of the
        /// entry whose key equals Item2.
        /// </summary>
        private static ConcurrentQueue<Tuple<int, string, int, string>> sendProfileDataQueue = new ConcurrentQueue<Tuple<int, string, int, string>>();
        private static Worker_SendProfileData worker_SendProfileData = null;

        private void InsertUserInfoIntoTitleBar()
        {
            try
            {
                // Only the main window receives the user info view; child windows skip the insert.
                if (!isChildWindow)
                {
                    if ((I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as System.Windows.Controls.StackPanel) != null)
                    {
                        // The Parent check keeps the single shared view from being inserted a
                        // second time, which WPF refuses because an element can have only one
                        // logical parent.
                        if (UserInfoView.self.Parent == null)
                        {
                            (I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as System.Windows.Controls.StackPanel).Children.Insert(0, UserInfoView.self);
                        }
                    }
                }
            }
            catch (Exception r)
            {
                // Errors are logged and swallowed, so a missing panel or view does not stop
                // loading.
                Func.SystemLogger(LogStatus.Exception, this, r.Message + Environment.NewLine + r.StackTrace);
            }
        }

        private void ClearTVChartGuidCache()
        { //清除緩存
            try
            {
                if (isChildWindow == false)
                {
                    CommonLogs.Debug(this, string.Format("clear TVChart TVChart_ExistGuid in {0}", UserSettingINI));
                    // Passes null as the TVChart_ExistGuid value in the user settings file; only
                    // the main window does this, so opening a child window leaves the cached guids
                    // alone.
                    TCoreAPI.Util.WriteString("TVChart", "TVChart_ExistGuid", null, UserSettingINI);
                }
            }
            catch (Exception exception)
            {
                CommonLogs.Error(this, exception);
            }
        }

        private void PublishLoadEndStatus() //回Core視窗載入完成
        {
            // Blocks the calling thread for 50 ms before publishing.
            System.Threading.Thread.Sleep(50);
            CommonLogs.Debug(this, "[SendLoadOKToTCore] TopicPublish HISTORYCACHE_STATUS 4");
            object statusValue = "";
            // The value returned through the ref argument is not read.
            ConnectChecker.QuoteAPI.TopicPublish("HISTORYCACHE_STATUS", 4, "", ref statusValue);
        }

        public class Worker_SendProfileData
        {
            #region 事件
            /// <summary>
            /// Raised on the worker thread: twice for an update job (first with the array, then
            /// with the whole profile) and once for an add job, so UI handlers must marshal to the
            /// dispatcher.
            /// </summary>
            public event EventPackageHandler onPackage;
            #endregion
            public Thread thread { set; get; } = null;
            private TCQuoteAPIEx QuoteAPI;
            /// <summary>
            /// Loop flag for Do; clearing it ends the loop once the current iteration finishes.
            /// </summary>
            public bool onWork = false;

            public void Dispose()
            {
                try

                {
                    if (null != thread)
                    {
                        // Aborts and joins before clearing onWork, so the flag is false only after
                        // the old thread has stopped and Resume can build a new one.
                        thread.Abort();
                        thread.Join();
                        thread = null;
                    }
                    onWork = false;
                    QuoteAPI = null;

                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }

            /// <summary>
            /// Binds the worker to the shared ConnectChecker.QuoteAPI.
            /// </summary>
            public Worker_SendProfileData() : this(ConnectChecker.QuoteAPI)
            {
            }

            public void Start()
            {
                // Runs only the thread the constructor made; after Dispose the thread is null and
                // this does nothing, and a second call throws ThreadStateException from
                // Thread.Start.
                thread?.Start();
            }

            /// <summary>Starts the worker again after Dispose; while it works it takes new jobs from the queue itself.</summary>
            public void Resume()
            {
                if (!onWork)
                {
                    // A finished thread cannot be restarted, so Resume always builds a fresh one.
                    thread = new Thread(new ThreadStart(Do)) { IsBackground = true, Name = "SendProfileData" };
                    onWork = true;
                    thread.Start();
                }
            }

            public Worker_SendProfileData(TCQuoteAPIEx quoteAPI)
            {
                try
                {
                    this.QuoteAPI = quoteAPI;
                    // The thread is created but not started; Start or Resume must run it, and
                    // onWork is already true so Do's loop proceeds once it starts.
                    thread = new Thread(new ThreadStart(Do));
                    thread.IsBackground = true;
                    thread.Name = "SendProfileData";
                    onWork = true;
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }

            private void Do()
            {
                while (onWork)
                {
                    try
                    {
                        // Polls instead of blocking; the continue still runs the finally block, so
                        // an empty queue is checked about every 25 ms (5 here plus 20 there).
                        if (sendProfileDataQueue.TryDequeue(out var queueData) != true)
                        {
                            System.Threading.Thread.Sleep(5);
                            continue;
                        }
                        int queueJobType = queueData.Item1;
                        int queueState = queueData.Item3;
                        string queueStartUpParam = queueData.Item4;
                        string connectionId = ConnectChecker.MD5_32ByWindow(string.Format("{0}_{1}", TCSystemName, "StartProfile"));
                        // The profile is fetched again for every job, so each job merges into the
                        // stored profile rather than into the previous job's object.
                        string nowJsonProfile = Func.GetProfile(ProfileKey, connectionId);
                        JObject nowJsonProfileObject;
                        // A blank profile starts a new object; malformed JSON throws from Parse,
                        // and that job is logged and dropped.
                        if (nowJsonProfile.Trim() == "")
                        {
                            nowJsonProfileObject = new JObject();
                        }
                        else
                        {
                            nowJsonProfileObject = JObject.Parse(nowJsonProfile);
                        }
                        // Guarantees the array under the system name exists before either branch
                        // casts it to JArray.
                        if (null == nowJsonProfileObject.GetValue(TCSystemName))
                        {
                            JArray addJArray = new JArray();
                            nowJsonProfileObject.Add(new JProperty(TCSystemName, addJArray));
                        }
                        if (queueJobType == 1)
                        {
                            // Add job: each known window absent from the array gets one new entry;
                            // windows already present are left untouched.
                            foreach (int hashCode in dict_hashCode_controlName.Keys)
                            {
                                JArray nowJArray = (JArray)nowJsonProfileObject.GetValue(TCSystemName);
                                Boolean found = false;
                                foreach (JObject jobject in nowJArray)
                                {
                                    foreach (JProperty jprop in jobject.Properties())
                                    {
                                        int name = int.Parse(jprop.Name);
                                        // Compares every property name in every entry object with
                                        // the current hash code; a non-numeric name makes
                                        // int.Parse throw and drops the job.
                                        if (int.Parse(name.ToString()) == hashCode)
                                        {
                                            JProperty oldJson = jobject.Property(name.ToString());
                                            found = true;
                                        }
                                    }
                                }

                                if (found)
                                {
                                    continue;
                                }
                                else
                                {
                                    // When the job's state is 0, the window named in Item2 is not
                                    // added.
                                    if (queueState == 0)
                                    {
                                        if (hashCode == int.Parse(queueData.Item2))
                                        {
                                            continue;
                                        }
                                    }

                                    int state = queueState; //0=Close 1=Open 2=Undock 3=Dockdown 4=Maximized
                                    // Throws KeyNotFoundException if a hash code in
                                    // dict_hashCode_controlName has no start-up parameter
                                    // recorded, which ends the job in the catch.
                                    String startUpParam = dict_hashCode_startUpParam[hashCode];
                                    if (startUpParam.ToLower() == queueStartUpParam.ToLower())
                                    {
                                        state = queueState;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    JObject model = new JObject();
                                    // The interpolated zeros are literal, so hash 123, control
                                    // "ChartView" and state 1 produce {"123":
                                    // "0_0_0_0_0_ChartView_1"}.
                                    model.Add(new JProperty($"{hashCode}", $"{0}_{0}_{0}_{0}_{0}_{dict_hashCode_controlName[hashCode]}_{state}"));
                                    nowJArray.Add(model);
                                }
                            }
                        }
                        else
                        {
                            JArray nowJArray = (JArray)nowJsonProfileObject.GetValue(TCSystemName);
                            int index = 0;
                            foreach (JObject jobject in nowJArray)
                            {
                                foreach (JProperty jprop in jobject.Properties())
                                {
                                    int hashCode = int.Parse(jprop.Name);
                                    JProperty oldJson = jobject.Property(hashCode.ToString());
                                    if (hashCode == int.Parse(queueData.Item2))
                                    {
                                        // Keeps the first six underscore fields and replaces the
                                        // seventh with the job state; for example,
                                        // "0_0_0_0_0_ChartView_1" with state 3 becomes
                                        // "0_0_0_0_0_ChartView_3".
                                        String newVal = oldJson.Value.ToString().Split('_')[0] + "_"
                                            + oldJson.Value.ToString().Split('_')[1] + "_"
                                            + oldJson.Value.ToString().Split('_')[2] + "_"
                                            + oldJson.Value.ToString().Split('_')[3] + "_"
                                            + oldJson.Value.ToString().Split('_')[4] + "_"
                                            + oldJson.Value.ToString().Split('_')[5] + "_"
                                            + queueState; //0=undock 1=Dockdown 2=Maximized 3=Minimized 4=Restore 5=Close 6=Open

                                        oldJson.Value = newVal;

                                        if (null != onPackage)
                                        {
                                            onPackage(nowJArray);
                                        }
                                        index++;
                                        // Leaves only this object's property loop; the outer loop
                                        // keeps scanning, so a later object with the same key is
                                        // rewritten too.
                                        break;
                                    }
                                    index++;
                                }
                            }
                        }
                        // Sends the whole profile object after either branch.
                        if (null != onPackage)
                        {
                            onPackage(nowJsonProfileObject);  //上傳JObject才行
                        }

                        // The merged profile is stored as indented JSON text under ProfileKey in
                        // the global INI section.
                        TCoreAPI.Util.WriteString(IniSet.Global, ProfileKey, nowJsonProfileObject.ToString());
                    }
                    catch (Exception error)
                    {
                        // Any failure drops the dequeued job after logging; it is not requeued.
                        Func.SystemLogger(LogStatus.Error, this, error.ToString());
                    }
                    finally
                    {
                        // Runs after every iteration, including failed jobs and empty polls, so at
                        // most about 50 jobs are handled per second.
                        System.Threading.Thread.Sleep(20);
                    }
                }
            }
        }
    }
}
