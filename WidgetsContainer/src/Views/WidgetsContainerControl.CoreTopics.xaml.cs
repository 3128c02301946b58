/*
 * Connects this WPF container control to TCore through the quote API's topic channel. Outgoing
 * notices (window count, load finished) are published on short-lived background threads. Incoming
 * topics arrive in QuoteAPI_OnSetTopic, and any UI work is posted back through the Dispatcher or
 * the sync context. The layout dialogs drive SaveLayout2 and LoadLayout, and a layout saved in the
 * main process is re-sent as a SaveLayout_ message. Child windows run as separate processes,
 * started with a comma-separated argument string; messages carrying CHILD_WIN_PID let the main
 * process record their names, silent state and exits. A threading timer keeps recomputing the
 * expiry state shown in UserInfoView, and isChildWindow decides which side of each message a
 * process acts on.
 */
using Newtonsoft.Json;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services;
using TCoreService;
using WPF.MDI;
using Puzzle.Interfaces.Infrastructure;
using Prism.Events;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using Application = System.Windows.Application;
using BrushConverter = System.Windows.Media.BrushConverter;
using I4Func = I4Framework.Func;
using I4Prop = I4Framework.Prop;
using MenuItem = System.Windows.Controls.MenuItem;
using UserControl = System.Windows.Controls.UserControl;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// 通知TCore窗口已開啟數量
        /// </summary>
        /// <param name="count"></param>
        private void SendTotalWindowCountToTCore(int count)
        {
            // Only the main process reports the count; child processes skip it. The publish runs
            // on a new thread, so the caller returns without waiting on TopicPublish.
            if (isChildWindow == false)
            {
                var oThread = new Thread(() =>
                {
                    CommonLogs.Debug(this, "[SendTotalWindowCountToTCore] TopicPublish HISTORYCACHE_STATUS 3 " + count.ToString());
                    // TopicPublish takes its payload by ref as an object, so the int is boxed into
                    // a local first.
                    object value = count;
                    ConnectChecker.QuoteAPI.TopicPublish("HISTORYCACHE_STATUS", 3, "", ref value);
                });
                oThread.Start();
            }
        }

        /// <summary>
        /// 通知TCore APP己啟動完成
        /// </summary>
        private void SendLoadOKToTCore()
        {
            CommonLogs.Debug(this, "APP_LOAD_END");

            // Unlike the count notice, this one is sent by main and child processes alike. The new
            // thread sleeps 50 ms before publishing, and the caller does not wait for it.
            var oThread = new Thread(() =>
            {
                Thread.Sleep(50);
                CommonLogs.Debug(this, "[SendLoadOKToTCore] TopicPublish HISTORYCACHE_STATUS 4");
                // An empty string is the payload here; it still has to be an object local because
                // the parameter is passed by ref.
                object value = "";
                ConnectChecker.QuoteAPI.TopicPublish("HISTORYCACHE_STATUS", 4, "", ref value);
            });
            oThread.Start();
        }

        /// <summary>
        /// MdiChild開啟時的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            MdiChild mdiChild = sender as MdiChild;
            // Unsubscribing straight away limits this handler to the first Loaded of each child.
            // WPF raises Loaded again when an element re-enters the visual tree, which would
            // otherwise refocus and re-maximize the child.
            mdiChild.Loaded -= MdiChild_Loaded;

            // Flash order boxes, whether docked or in the detach list, load without taking focus;
            // every other child gets focus.
            if (list_flashOrderBox.Contains(mdiChild) == false && list_flashOrderBox_detach.Contains(mdiChild) == false)
            {
                mdiChild.Focus();
            }

            // Maximizing only happens when needStartRegionType is set. A null Tag, or a Tag that
            // isn't a List<MenuContext>, leaves isMaximize true, so such children are maximized.
            if (needStartRegionType == true)
            {
                var isMaximize = true;

                if (mdiChild.Tag != null)
                {
                    var listType = mdiChild.Tag as List<MenuContext>;
                    if (listType != null)
                    {
                        // Only the first MenuContext in the list is consulted. A tool window stays
                        // at normal size, and so does any region type whose text contains
                        // SymbolPicker.
                        if (listType[0].IsToolWindow)
                        {
                            isMaximize = false;
                        }
                        else
                        {
                            if (listType[0].RegionType.ToString().Contains("SymbolPicker"))
                            {
                                isMaximize = false;
                            }
                        }
                    }
                }

                if (isMaximize)
                {
                    // Calls the child's own maximize button handler with null arguments, the same
                    // path a click would take.
                    mdiChild.maximizeButton_Click(null, null); //畫面最大化
                }
            }
        }

        /// <summary>
        /// LAYOUT設定按下時的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveLayout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is kept in the layoutSettingWin field, and its view model is read
                // after ShowDialog returns to get the chosen layout.
                layoutSettingWin = new LayoutSettingWindow(1); //型態(1=儲存/2=讀取)
                layoutSettingWin.Owner = Window.GetWindow(this);
                // Topmost is turned off on all windows while the modal dialog is open and turned
                // back on after ShowDialog returns. If the dialog throws, the restore is skipped
                // and control goes to the catch.
                Common.SetAllWindowTopmostStatus(false);
                layoutSettingWin.ShowDialog();
                Common.SetAllWindowTopmostStatus(true);
                // DialogResult is a nullable bool. Only an explicit true goes on; false, or null
                // from closing the window, cancels without saving.
                if (layoutSettingWin.DialogResult != null && layoutSettingWin.DialogResult == true)
                {
                    var outString = "";
                    if (layoutSettingWin.viewModel.SelectLayout != null)
                    {
                        outString = layoutSettingWin.viewModel.SelectLayout.Tag.ToString();
                    }

                    // If no layout was selected, or its Tag text is empty, the save falls back to
                    // workSpaceName_last.
                    if (string.IsNullOrEmpty(outString))
                    {
                        outString = workSpaceName_last;
                    }

                    // The name is added to AllWorkSpace only once, so saving over an existing
                    // layout does not create a duplicate entry.
                    if (workSpaceSettings.AllWorkSpace.Contains(outString) == false)
                    {
                        workSpaceSettings.AllWorkSpace.Add(outString);
                    }

                    CommonLogs.Debug(this, "call SaveLayout2...........3");
                    // The layout is saved locally first, and only then is the name re-sent through
                    // TopicPublish.
                    SaveLayout2(outString);

                    //子視窗送出指令通知其它視窗一起存版面配置
                    if (isChildWindow == false)
                    {
                        // The SaveLayout_ prefix carries the name. Receivers take all the text
                        // after the first underscore, so a name that contains '_' reaches them
                        // whole.
                        TopicPublish("SaveLayout_" + outString);
                    }
                }
               
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// LOAD LAYOUT按下時的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadLayout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                layoutSettingWin = new LayoutSettingWindow(2); //型態(1=儲存/2=讀取)
                layoutSettingWin.Owner = Window.GetWindow(this);
                Common.SetAllWindowTopmostStatus(false);
                layoutSettingWin.ShowDialog();
                Common.SetAllWindowTopmostStatus(true);
                if (layoutSettingWin.DialogResult != null && layoutSettingWin.DialogResult == true)
                {
                    // All child windows are closed as soon as the dialog returns true, before the
                    // selection is checked. A confirmed dialog with no usable selection therefore
                    // still clears the children and loads nothing.
                    CloseAllChildWindow();

                    var outString = "";
                    if (layoutSettingWin.viewModel.SelectLayout != null)
                    {
                        outString = layoutSettingWin.viewModel.SelectLayout.Tag.ToString();
                    }

                    if (string.IsNullOrEmpty(outString) == false)
                    {
                        TCoreAPI.Logger.Debug(this, "LoadLayout.........12");
                        // The bool from LoadLayout in Layout mode is passed straight to
                        // ShowLoadLayoutErrorMsg.
                        var isOK = LoadLayout(outString, LoadLayoutType.Layout);
                        ShowLoadLayoutErrorMsg(isOK);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void StartChildProcessSilent()
        {
            // A silent child gets no layout, page or window name. It is started with silent mode 1
            // in the multi-widget app and 2 in a single-widget app; the CHILD_WIN_PID branch below
            // adds mode-1 children to list_silent_window_pid.
            if (bSingleWidgetApp == false)
            {
                StartChildProcess("", "", "", "", 1);
            }
            else
            {
                StartChildProcess("", "", "", "", 2);
            }
        }

        private void StartChildProcess(string layoutSettingFileName, string pageFileName, string window_name, string regionType = "", int silentMode = 0)
        {
            try
            {
                // Builds the start string for a child process and hands it to
                // MssageSender.StartChildWindow. Nothing is returned; a failure is only logged by
                // the catch.
                CommonLogs.Debug(this, "[StartChildProcess] pageFileName=" + pageFileName + " window_name=" + window_name + " regionType=" + regionType + " silentMode=" + silentMode.ToString());
                string AppArgs = "";
                string AppID = I4Prop.AppID;

                // If only a region type is given, the window name is looked up in
                // dict_regionType_title. An unknown region type leaves the name empty.
                if (string.IsNullOrEmpty(regionType) == false && string.IsNullOrEmpty(window_name) == true)
                {
                    string name = "";
                    if (dict_regionType_title.TryGetValue(regionType, out name))
                    {
                        window_name = name;
                    }
                }

                if (string.IsNullOrEmpty(window_name) == false)
                {
                    // Strips every "_last" and every space, so "My Chart_last" becomes "MyChart".
                    window_name = window_name.Replace("_last", "").Replace(" ", "");
                }

                // The format is AppID, then '?', then comma-joined items: the window type CHILD,
                // an empty StartArg, StartRegionType, window name, page name and silent mode. A
                // value that contains a comma would split into extra items for any reader that
                // splits on ','.
                MssageSender.StartChildWindow(AppID
                                             + "?" + WINTYPE + "CHILD" + ",StartArg=" + AppArgs
                                             + ",StartRegionType=" + regionType
                                             + "," + WINNAME + window_name
                                             + "," + PAGENAME + pageFileName
                                             + "," + SILENT_MODE + silentMode.ToString()
                                            );
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 設定到期提醒
        /// </summary>
        public void StartExpireTimer()
        {
            // The first call creates the timer. Later calls reuse it and reset its schedule, so
            // there is only ever one timer.
            if (timer_Expire == null)
            {
                // The callback runs on a thread-pool thread, first after 1000 ms and then every
                // 60000 ms, so SetExpireAlert must marshal any UI work itself.
                timer_Expire = new System.Threading.Timer(new System.Threading.TimerCallback(SetExpireAlert), null, 1000, 60000);
            }
            else
            {
                timer_Expire.Change(1000, 60000);
            }
        }

        /// <summary>
        /// Picks the earlier of the API and product expiry times and shows it as a date in
        /// UserInfoView. The remaining days are then sorted into expired, expiring or normal, and
        /// colours and status text change only when that class differs from m_expireType.
        /// </summary>
        private void SetExpireAlert(object state)
        {
            try
            {
                CommonLogs.Debug(this, "[SetExpireAlert] start DCoreExpireAt_API=" + DCoreExpireAt_API + " DCoreExpireAt_PD=" + DCoreExpireAt_PD + " IsApiUser=" + IsApiUser);
                // Returns only when neither value is set; null, empty and "False" all count as
                // unset. If just one is set, the other fails to parse below and becomes
                // 9999-12-31, so the set value always wins the comparison.
                if (string.IsNullOrEmpty(DCoreExpireAt_API) || DCoreExpireAt_API == "False")
                {
                    if (string.IsNullOrEmpty(DCoreExpireAt_PD) || DCoreExpireAt_PD == "False")
                    {
                        return;
                    }
                }

                DateTime dt_api = DateTime.Now;
                // A value must be exactly 14 digits, in year, month, day, hour, minute, second
                // order; anything else falls back to the far-future sentinel.
                if (DateTime.TryParseExact(DCoreExpireAt_API, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_api) == false)
                {
                    dt_api = DateTime.ParseExact("99991231000000", "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }

                DateTime dt_pd = DateTime.Now;
                if (DateTime.TryParseExact(DCoreExpireAt_PD, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_pd) == false)
                {
                    dt_pd = DateTime.ParseExact("99991231000000", "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                }

                DateTime dt_local = DateTime.Now;
                // When both times are equal, the API branch is taken and IsAPIDate becomes true.
                if (dt_api <= dt_pd)
                {
                    if (UserInfoView.self != null)
                    {
                        UserInfoView.self.viewModel.IsAPIDate = true;
                    }

                    // Parsed with DateTimeStyles.None, the value has Kind Unspecified, which
                    // ToLocalTime treats as UTC. The stored time is therefore shifted by the
                    // machine's UTC offset.
                    dt_local = dt_api.ToLocalTime();

                    // Only API users get the text_api update. It is posted through sync so it runs
                    // on the UI thread, and it reads IsAPIDate when it runs, not at the moment it
                    // is posted.
                    if (IsApiUser == true)
                    {
                        sync.Post(_ =>
                        {
                            if (UserInfoView.self.viewModel.IsAPIDate)
                                UserInfoView.self.text_api.Visibility = Visibility.Visible;
                            else
                                UserInfoView.self.text_api.Visibility = Visibility.Collapsed;
                        },
                            null);
                    }
                }
                else
                {
                    if (UserInfoView.self != null)
                    {
                        UserInfoView.self.viewModel.IsAPIDate = false;
                    }
                    dt_local = dt_pd.ToLocalTime();
                }

                if (UserInfoView.self != null)
                {
                    UserInfoView.self.viewModel.DCoreExpireAt = dt_local.ToString("yyyy'/'MM'/'dd");
                }

                // days is fractional. For example, 3.5 days left gives expireType 0, 0 or less
                // gives -1, and 7.0 or more stays 1.
                var days = dt_local.Subtract(DateTime.Now).TotalDays;
                CommonLogs.Debug(this, "[SetExpireAlert] days=" + days.ToString());
                int expireType = 1; //-1:已過期,0:將過期,1:正常

                if (days <= 0)
                {
                    expireType = -1;
                }
                else if (days < 7)
                {
                    expireType = 0;
                }
                CommonLogs.Debug(this, "[SetExpireAlert] days=" + days.ToString() + " expireType=" + expireType);
                if (UserInfoView.self != null)
                {
                    // The display is updated when the API date wins for an API user, or whenever
                    // the product date wins. When the API date wins for a non-API user, nothing
                    // changes and m_expireType keeps its old value.
                    if ((UserInfoView.self.viewModel.IsAPIDate && IsApiUser) || UserInfoView.self.viewModel.IsAPIDate == false)
                    {
                        // m_expireType holds the class last shown, so timer ticks that yield the
                        // same class leave brushes and text untouched.
                        if (m_expireType != expireType)
                        {
                            m_expireType = expireType;

                            if (m_expireType == -1)
                            {
                                UserInfoView.self.viewModel.DCoreExpireAt_BG = brush_expire2;
                                UserInfoView.self.viewModel.DCoreExpireAt_FG = Brushes.White;
                                UserInfoView.self.viewModel.DCoreExpireAt_Status = expire_string2;

                                CommonLogs.Debug(this, "[SetExpireAlert] DCoreExpireAt_Status=" + UserInfoView.self.viewModel.DCoreExpireAt_Status);
                            }
                            else if (m_expireType == 0)
                            {
                                UserInfoView.self.viewModel.DCoreExpireAt_BG = brush_expire1;
                                UserInfoView.self.viewModel.DCoreExpireAt_FG = Brushes.White;
                                UserInfoView.self.viewModel.DCoreExpireAt_Status = expire_string1;
                                CommonLogs.Debug(this, "[SetExpireAlert] DCoreExpireAt_Status=" + UserInfoView.self.viewModel.DCoreExpireAt_Status);
                            }
                            else
                            {
                                UserInfoView.self.viewModel.DCoreExpireAt_BG = Brushes.Transparent;

                                // In the normal class, the foreground goes back to the DataGridFG
                                // resource only when the theme isn't Dark; under Dark the previous
                                // foreground stays.
                                if (I4Func.GetAppCommonProperty("AppExtendedResources", "").ToString() != "Dark")
                                {
                                    UserInfoView.self.viewModel.DCoreExpireAt_FG = I4Func.GetResource("DataGridFG") as System.Windows.Media.SolidColorBrush;
                                }

                                UserInfoView.self.viewModel.DCoreExpireAt_Status = "";
                                CommonLogs.Debug(this, "[SetExpireAlert] DCoreExpireAt_Status=" + UserInfoView.self.viewModel.DCoreExpireAt_Status);
                            }

                            // text_status visibility is changed on the UI thread at ContextIdle,
                            // because this method runs on the timer thread. The delegate reads
                            // m_expireType when it runs.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                            {
                                if (m_expireType == -1 || m_expireType == 0)
                                {
                                    UserInfoView.self.text_status.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    UserInfoView.self.text_status.Visibility = Visibility.Collapsed;
                                }
                            });
                        }
                    }
                    else
                    {
                        CommonLogs.Debug(this, "[SetExpireAlert] UserInfoView.self is null");
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }


        /// <summary>
        /// AP 全域自訂事件
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="lParam"></param>
        /// <param name="obj"></param>
        /// <param name="pvParam"></param>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string obj, ref object pvParam)
        {
            try
            {
                // The first chain handles App_ topics that set flags or expiry data. After it,
                // only messages on ProcessMessageTopic go on, and their obj carries a command text
                // that the second chain matches by prefix or equality.
                if (strTopic == "App_Issue")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic);
                    viewModel.ErrorReportListUpdateVisibility = System.Windows.Visibility.Visible;
                }
                else if(strTopic== "App_VipApp")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    GetVipApp2(obj);
                }
                else if (strTopic == "App_DCoreExpireAt")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    // The product expiry string is stored, and the expiry timer is started or
                    // reset, except on mctrader systems, which use App_MCExpire instead.
                    DCoreExpireAt_PD = obj.ToString();

                    if(TCSystemName.StartsWith("mctrader") == false)
                    {
                        StartExpireTimer(); //開始 到期檢查
                    }
                }
                else if(strTopic== "App_MCExpire")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    if (TCSystemName.StartsWith("mctrader"))
                    {                        
                        // The payload is split on commas: "a,b" sets MCExpire to a and MCExpireAsp
                        // to b. A payload with no comma leaves MCExpireAsp empty, and Split always
                        // returns at least one item.
                        var list = obj.Split(',');
                        string mcexpire = "";
                        string mcaspexpire = "";
                        if (list.Length >= 1)
                        {
                            mcexpire = list[0];
                        }
                        if (list.Length >= 2)
                        {
                            mcaspexpire = list[1];
                        }

                        UserInfoView.self.viewModel.MCExpire = mcexpire;
                        UserInfoView.self.viewModel.MCExpireAsp = mcaspexpire;

                        // These labels are only ever made visible here, never collapsed; the
                        // change is posted through sync to the UI thread.
                        sync.Post(_ =>
                        {
                            if (string.IsNullOrEmpty(UserInfoView.self.viewModel.MCExpire) == false)
                            {
                                UserInfoView.self.text_MCExpire.Visibility = System.Windows.Visibility.Visible;
                            }
                            if (string.IsNullOrEmpty(UserInfoView.self.viewModel.MCExpireAsp) == false)
                            {
                                UserInfoView.self.text_MCExpireAsp.Visibility = System.Windows.Visibility.Visible;
                            }
                        },
                                    null);
                    }
                }
                else if(strTopic== "App_WingModel")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());
                    // Only the exact text "1" turns WingModel on; any other value, including
                    // "true", sets 0.
                    if (obj.ToString() == "1")
                    {
                        _gobalSetting.WingModel = 1;
                    }
                    else
                    {
                        _gobalSetting.WingModel = 0;
                    }

                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] set WingModel=" + _gobalSetting.WingModel);
                }
                else if(strTopic== "App_COM")
                {
                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " obj=" + obj.ToString());

                    if (obj != null)
                    {
                        var strCOM = obj.ToString();
                        
                        // The payload is a comma-separated list of key=value pairs, and only the
                        // values are checked. For example, "A=X,B=ZMQ" sets IsApiUser. Matching is
                        // exact and case-sensitive, and nothing here sets IsApiUser back to false.
                        var apis = new[] { "ZMQ", "ICEAPI", "ExcelLib" };

                        var comAPIs = strCOM.Split(',');
                        
                        foreach(var comAPI in comAPIs)
                        {
                            var spitList = comAPI.Split('=');

                            if(spitList.Length>1 && apis.Contains(spitList[1]))
                            {
                                IsApiUser = true;
                                break;
                            }
                        }

                        
                        TCoreAPI.Logger.Debug(this, "IsApiUser=" + IsApiUser);

                        // Becoming an API user starts or resets the expiry timer, so the API date
                        // is taken into account; mctrader systems are excluded.
                        if (IsApiUser == true && TCSystemName.StartsWith("mctrader") == false)
                        {
                            StartExpireTimer(); //開始 到期檢查
                        }
                    }
                }

                // Every topic other than ProcessMessageTopic stops here, including the App_ topics
                // already handled above.
                if (strTopic != ProcessMessageTopic)
                {
                    return;
                }

                CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] " + obj.ToString());

                if (obj == null)
                {
                    return;
                }

                var str_message = obj.ToString();

                if (str_message == CLOSE_WINDOW)
                {
                    // CLOSE_WINDOW ends only child processes, with exit code 0; the main process
                    // ignores it.
                    if (isChildWindow == false)
                    {
                        return;
                    }

                    Environment.Exit(0);
                }
                else if (str_message.StartsWith(SAVE_LAYOUT_FROM_CHILD)) //子視窗送出指令,用來要求在主視窗上開啟存版面的UI
                {
                    // Only the main process opens the save dialog. Dispatcher.Invoke blocks the
                    // thread that raised this event until the restore, bring-to-front and dialog
                    // work on the UI thread has finished.
                    if (isChildWindow == true)
                    {
                        return;
                    }

                    if (isChildWindow == false)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                                ShowTopMainWindow();

                                // The layout dialog opens only if SaveAllPage returns true.
                                if (SaveAllPage() == true)
                                {
                                    SaveLayout_Click(null, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }

                        });
                    }
                }
                else if (str_message.StartsWith(SAVE_LAYOUT_AND_CLOSE)) //子視窗送出指令,用來儲存版面與page,然後關閉子視窗
                {
                    // Only multi-widget child processes handle this. The AND_CLOSE and FROM_CHILD
                    // prefixes are tested before the plain SAVE_LAYOUT prefix, so if they share
                    // that prefix, moving the SAVE_LAYOUT test up would capture them.
                    if (isChildWindow == false)
                    {
                        return;
                    }

                    if (bSingleWidgetApp == true)
                    {
                        return;
                    }

                    var name = str_message.Split(new[] { '_' }, 2)[1];
                    // The page is saved before the layout, and both finish before the kill below.
                    SavePage(true);
                    CommonLogs.Debug(this, "call SaveLayout2...........5");
                    SaveLayout2(name);

                    // Only a child that has a pageName ends itself; other children stay open.
                    // Parent_process_Exited is detached first, and Kill then ends the process at
                    // once without running further code.
                    if (string.IsNullOrEmpty(pageName) == false)
                    {
                        if (this.parent_process != null)
                        {
                            parent_process.Exited -= Parent_process_Exited;
                        }
                        CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] kill self process");
                        Process.GetCurrentProcess().Kill();
                    }
                }
                else if (str_message.StartsWith(SAVE_LAYOUT)) //子視窗送出指令通知其它視窗一起存版面配置
                {
                    // Only child processes follow a layout save; each one saves its own layout
                    // under the name taken after the first underscore.
                    if (isChildWindow == false)
                    {
                        return;
                    }

                    var name = str_message.Split(new[] { '_' }, 2)[1];
                    CommonLogs.Debug(this, "call SaveLayout2...........4");
                    SaveLayout2(name);
                }
                else if (str_message.StartsWith(SAVE_PAGE))
                {
                    if (isChildWindow == false)
                    {
                        return;
                    }

                    // Expected form: the SAVE_PAGE prefix plus the page name, then ",PID=123".
                    // Only the child whose process id is 123 saves. Replace removes every
                    // occurrence of the prefix, not just the leading one.
                    var list = str_message.Split(',');
                    string page_name = "";
                    string process_id = "";

                    foreach (var item in list)
                    {
                        if (item.StartsWith(SAVE_PAGE))
                        {
                            page_name = item.Replace(SAVE_PAGE, string.Empty);
                        }
                        else if (item.StartsWith("PID="))
                        {
                            process_id = item.Replace("PID=", string.Empty);
                        }
                    }

                    if (string.IsNullOrEmpty(page_name) == false && string.IsNullOrEmpty(process_id) == false)
                    {
                        var pid = Process.GetCurrentProcess().Id;

                        if (pid.ToString() == process_id)
                        {
                            DoSavePage(page_name);
                        }
                    }
                }
                else if (str_message.StartsWith(CHANGE_NAME))
                {
                    // Only the main process records names. Later CHANGE_NAME messages for the same
                    // process id overwrite the earlier name.
                    if (isChildWindow == true)
                    {
                        return;
                    }
                    var list = str_message.Split(',');
                    string window_name = "";
                    string process_id = "";


                    foreach (var item in list)
                    {
                        if (item.StartsWith(CHANGE_NAME))
                        {
                            window_name = item.Replace(CHANGE_NAME, string.Empty);
                        }
                        else if (item.StartsWith("PID="))
                        {
                            process_id = item.Replace("PID=", string.Empty);
                        }
                    }

                    if (string.IsNullOrEmpty(window_name) == false && string.IsNullOrEmpty(process_id) == false)
                    {
                        dict_child_window_name[process_id] = window_name; //for taskbarwindow use!
                    }
                }
                else if (str_message == CHANGE_FAVORITE)
                {
                    // Any process that receives this reloads its favorite list, queued to the UI
                    // thread at ContextIdle.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                    {
                        LoadFavoriteList(); //重新得到favorite清單
                    });
                }
                else if (str_message.StartsWith(WAKE_UP_SILENT_WINDOW))
                {
                    if (isChildWindow == false)
                    {
                        return;
                    }

                    CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] strTopic=" + strTopic + " message=" + str_message);

                    // PID= and the page-name key are matched by prefix, while SYMBOL= and ACCOUNT=
                    // are matched anywhere in an item.
                    var list = str_message.Split(',');
                    var strProcessID = "";
                    var page_name = "";
                    string symbol_code = "";
                    string account = "";
                    foreach (var item in list)
                    {
                        if (item.StartsWith("PID="))
                        {
                            strProcessID = item.Replace("PID=", "");
                        }
                        else if (item.StartsWith(PAGENAME))
                        {
                            page_name = item.Replace(PAGENAME, "");
                        }
                        else if (item.Contains("SYMBOL="))
                        {
                            symbol_code = item.Replace("SYMBOL=", "");
                        }
                        else if (item.Contains("ACCOUNT="))
                        {
                            account = item.Replace("ACCOUNT=", "");
                        }
                    }

                    // The symbol and account are written to the INI under AutoLoadWiget before the
                    // process id check. Every child receiving the message with an AutoLoadWiget
                    // set writes them, not only the one being woken.
                    if (string.IsNullOrEmpty(symbol_code) == false && string.IsNullOrEmpty(AutoLoadWiget) == false)
                    {
                        TCoreAPI.Util.WriteString(AutoLoadWiget, "StartSymbol", symbol_code, UserSettingINI);
                        TCoreAPI.Util.WriteString(AutoLoadWiget, "StartAccount", account, UserSettingINI);
                    }

                    var pid = Process.GetCurrentProcess().Id;

                    // Only the child whose id matches wakes: silent mode is cleared, and the
                    // window is restored and shown.
                    if (pid.ToString() == strProcessID)
                    {
                        m_silent_mode = 0;

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            try
                            {
                                RestoreWindowSizeFromUserSetting(); //還原原視窗大小

                                ResolveAutoLoadWiget(); //start AutoLoadWiget

                                I4Prop.MainWindow.ShowActivated = true;
                                I4Prop.MainWindow.ShowInTaskbar = true;
                                ShowTopMainWindow();

                                if (string.IsNullOrEmpty(page_name) == false)
                                {
                                    TopicPublish(CHANGE_NAME + page_name + ",PID=" + Process.GetCurrentProcess().Id.ToString());

                                    // An existing file path is reduced to its file name minus
                                    // PAGE_FILE. Otherwise the text is used as the name and, if
                                    // needed, prefixed with PAGE_FILE; for example "abc" becomes
                                    // PAGE_FILE + "abc".
                                    if (File.Exists(page_name))
                                    {
                                        FileInfo fi = new FileInfo(page_name);
                                        pageName = fi.Name.Replace(PAGE_FILE, "");
                                        windowName = pageName;

                                        CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] WAKE_UP_SILENT_WINDOW 1 windowName=" + windowName);
                                    }
                                    else
                                    {
                                        pageName = page_name;
                                        windowName = page_name;
                                        CommonLogs.Debug(this, "[QuoteAPI_OnSetTopic] WAKE_UP_SILENT_WINDOW 2 windowName=" + windowName);
                                        if (page_name.StartsWith(PAGE_FILE) == false)
                                        {
                                            page_name = PAGE_FILE + page_name;
                                        }
                                    }

                                    // The page path is checked relative to the current directory
                                    // first. If it isn't there, the WorkSpace folder beside the
                                    // entry assembly is tried, and the page is then opened by
                                    // pageName.
                                    if (File.Exists(page_name))
                                    {
                                        OpenPage(page_name, false);
                                    }
                                    else
                                    {
                                        FileInfo info = new FileInfo(Assembly.GetEntryAssembly().Location);

                                        if (File.Exists(info.Directory.FullName + "\\WorkSpace\\" + page_name))
                                        {
                                            OpenPage(pageName, false);
                                        }
                                    }

                                    (I4Prop.MainWindow.FindName("I4F_MainWindowTitle") as System.Windows.Controls.Label).Content = windowName;
                                    Window.GetWindow(this).Title = windowName;
                                    SetWindowTitle();
                                }

                                // In a single-widget app, the first MDI child is made topmost.
                                if (bSingleWidgetApp)
                                {
                                    if (this.PART_MdiContainer != null)
                                    {
                                        this.PART_MdiContainer.Children[0].SetTopmost();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CommonLogs.Error(this, ex);
                            }
                        });

                        //try to prepare silent form 
                        var oThread = new Thread(() =>
                        {
                            // Publishes 0 to SilentModePlatform. The loop body then runs once:
                            // after 1 s it queues, on the UI thread, Prepare_FlashOrderBox_Count
                            // pairs of temporary flash order boxes (false then true) plus a
                            // temporary TV chart.
                            object param0 = Tuple.Create<int>(0);
                            SilentModePlatform.Publish(param0);
                            CommonLogs.Debug(this, "SilentModePlatform Publish 0");

                            for (int i = 0; i < 1; i++)
                            {
                                Thread.Sleep(1000);
                                // Wait blocks only this background thread, until the queued UI
                                // work has finished.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                                {
                                    try
                                    {
                                        I4Prop.MainWindow.ShowActivated = true;
                                        I4Prop.MainWindow.ShowInTaskbar = true;
                                        ShowTopMainWindow();

                                        for (int j = 0; j < Prepare_FlashOrderBox_Count; j++)
                                        {
                                            OpenTempFlashOrderBox(false, DispatcherPriority.ApplicationIdle);

                                            OpenTempFlashOrderBox(true, DispatcherPriority.ApplicationIdle);
                                        }

                                        OpenTempTVChartCef();
                                    }
                                    catch (Exception ex)
                                    {
                                        CommonLogs.Error(this, ex);
                                    }
                                }).Wait();
                            }
                        });

                        oThread.Start();
                        // Runs right after the thread starts, without waiting for it.
                        I4Func.ReloadAppCommonProperty(); //重新取得皮膚設定
                        if (bSingleWidgetApp)
                        {
                            PrepareSilentWindow(1);
                        }
                    }
                }
                else if (str_message.Contains("CHILD_WIN_PID="))
                {
                    // Only the main process tracks children. Each item is split on '=', and only
                    // items with a value are considered.
                    if (isChildWindow == true)
                    {
                        return;
                    }

                    var strChildPID = "";
                    var window_name = "";
                    var list = str_message.Split(',');
                    var silentMode = 0;
                    foreach (var item in list)
                    {
                        var item_key_value = item.Split('=');
                        if (item_key_value.Length > 1)
                        {
                            if (item_key_value[0] == "CHILD_WIN_PID")
                            {
                                strChildPID = item_key_value[1];
                            }
                            else if (item_key_value[0] == WINNAME.Replace("=", ""))
                            {
                                window_name = item_key_value[1];
                            }
                            else if (item_key_value[0] == SILENT_MODE.Replace("=", ""))
                            {
                                // If parsing fails, TryParse sets silentMode to 0, so the child is
                                // not counted as silent.
                                int.TryParse(item_key_value[1], out silentMode);
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(strChildPID) == false)
                    {
                        dict_child_window_name[strChildPID] = window_name; //for taskbarwindow use!

                        if(silentMode == 1)
                        {
                            list_silent_window_pid.Add(strChildPID);
                        }

                        int pid;
                        if (int.TryParse(strChildPID, out pid))
                        {
                            // GetProcessById throws ArgumentException when no process has that id;
                            // the outer catch then logs it.
                            var childProcess = Process.GetProcessById(pid);

                            if (childProcess != null)
                            {
                                // Removing the handler before adding it keeps a single handler
                                // even if the same child is reported twice. EnableRaisingEvents
                                // must be true for Exited to fire at all.
                                childProcess.Exited -= Child_process_Exited;
                                childProcess.EnableRaisingEvents = true;
                                childProcess.Exited += Child_process_Exited;

                                CommonLogs.Debug(this, "[ReceiveProcessMessage] add Child_process_Exited");
                            }
                            else
                            {
                                CommonLogs.Debug(this, "[ReceiveProcessMessage] child process is null");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Exited is raised on a thread-pool thread. The child's id is dropped from the silent
        /// list, and in the multi-widget app PrepareSilentWindow(1) is called.
        /// </summary>
        private void Child_process_Exited(object sender, EventArgs e)
        {
            var process = sender as Process;
            list_silent_window_pid.Remove(process.Id.ToString());

            if (bSingleWidgetApp == false)
            {
                PrepareSilentWindow(1);
            }
        }

        /// <summary>
        /// 呼叫MainWindow秀在最上層
        /// </summary>
        private void ShowTopMainWindow()
        {
            try
            {
                CommonLogs.Debug(this, "[ShowTopMainWindow] start");
                // BeginInvoke only queues the show and focus on the UI thread; the Win32 calls
                // below run at once on the calling thread, possibly before it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        I4Func.ShowMainWindow(false);
                        CommonLogs.Debug(this, "[ShowTopMainWindow] ShowMainWindow");
                        I4Prop.MainWindow.Focus();
                    }
                    catch(Exception ex)
                    {
                        CommonLogs.Error(this, ex);
                    }
                });

                IntPtr hWnd = Process.GetCurrentProcess().MainWindowHandle;

                // MainWindowHandle is zero when the process has no visible main window, and then
                // the Win32 steps are skipped.
                if (hWnd != IntPtr.Zero)
                {
                    keybd_event(0, 0, 0, 0);
                    I4Framework.Win32.ShowWindow(hWnd, 5);
                    CommonLogs.Debug(this, "[ShowTopMainWindow] ShowWindow");
                    I4Framework.Win32.SetForegroundWindow(hWnd);
                    CommonLogs.Debug(this, "[ShowTopMainWindow] SetForegroundWindow");
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
    }
}
