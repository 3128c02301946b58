/*
 * Handles the tray-side messaging and file chores of the main content control. System and app
 * messages are filtered by settings and by a per-app version memory, appended to a log file on a
 * pool thread, mirrored into an open message-log viewer and shown as a timed popup on the UI
 * dispatcher. Update notices recorded in the system and app update tables drive the tray icon
 * swap, the update hint border and the taskbar overlay count. Framework messages routed through
 * OnFrameworkMessageEx start apps by id, which ExecRunAsApp resolves from each app's AppInfo.xml
 * before calling ExecuteApp. Static helpers copy folders, extract archives with an external 7z.exe
 * whose error output sets a shared flag, stop processes under AppFiles, build a redirect URL, and
 * save the app order and a Start Menu shortcut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.Ports;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using I4Framework;
using Serializable = I4Framework.Serializable;
using TCoreAPI;
using CefSharp;
using CefSharp.Wpf;
using System.Net.Sockets;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using APPManager.Download;
using System.Drawing;
using System.Globalization;
using Microsoft.Win32;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using System.Diagnostics.Eventing.Reader;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Appends one message as a single bracketed line to Logs\SystemMessageLog.txt under the
        /// global root. The list must hold at least eight entries in the order
        /// ShowSystemTrayMessage builds them: appid, title, text, type, code, date, time, url. A
        /// shorter list throws on indexing, and that error is only logged.
        /// </summary>
        private void WriteSystemMessageLog(List<string> list_msg)
        {
            try
            {
                // writeLock serialises writers, because each log write is queued on a thread-pool
                // thread and several can run at once against the same file opened in append mode.
                lock (writeLock)
                {
                    string appid = list_msg[0];
                    string title = list_msg[1];
                    string msg = list_msg[2];
                    string type = list_msg[3];
                    string code = list_msg[4];
                    string date = list_msg[5];
                    string time = list_msg[6];
                    string url = list_msg[7];

                    // With append set to true, the file is created if absent and each line is
                    // added at its end. The writer is disposed after every message, so the file is
                    // not held open between calls. A missing Logs folder throws and ends in the
                    // catch below.
                    using (StreamWriter sw = new StreamWriter(Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt", true))
                    {
                        // The default stamp is the current local time with milliseconds, such as
                        // "03/14 09:05:07.123". The invariant culture keeps the separators fixed
                        // whatever the OS locale is.
                        string fullTime = DateTime.Now.ToString("MM/dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                        // Only when both the caller's date and time are non-empty do they replace
                        // the clock stamp, with ".000" added so every line has the same shape. For
                        // example, "03/14" and "09:05:07" give "03/14 09:05:07.000". Supplying
                        // just one of them keeps the clock value.
                        if (date != "" && time != "")
                        {
                            fullTime = date + " " + time + ".000";
                        }
                        // Line breaks become the "{,}" token so each message stays on one log
                        // line. CRLF is replaced first, so "a\r\nb" becomes "a{,}b" instead of
                        // leaving a stray carriage return.
                        string msg2 = msg.Replace("\r\n", "{,}").Replace("\n", "{,}").Trim();

                        // The field order is time, type, code, source, title, url, then the text
                        // without brackets. An example is "[03/14
                        // 09:05:07.000][0][0][AppManager][Update][]ready 1.2". An empty appid is
                        // written as AppManager.
                        string line = string.Format("[{0}][{1}][{2}][{3}][{4}][{5}]{6}", fullTime, type, code, appid == "" ? "AppManager" : appid, title, url, msg2);

                        sw.WriteLine(line);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a short list or an IO error, is logged and swallowed, so it
                // never escapes the pool work item.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Adds an announcement to one shared AnnouncementWindow. A new window is created only when
        /// none exists or the previous one is no longer loaded, so later announcements accumulate
        /// in the same window.
        /// </summary>
        public void ShowAnnouncement(string date, string time, string title, string msg, string url)
        {
            try
            {
                bool first_time = false;
                if (announceWin == null || !announceWin.IsLoaded)
                {
                    first_time = true;
                    announceWin = new AnnouncementWindow();
                } 
                // The titles NOTICE and TRADINGNOTICE are matched case-insensitively and swapped
                // for localized resource text, with the given literal used when the key is
                // missing. Any other title passes through unchanged.
                if (title.ToUpper() == "NOTICE")
                {
                    title = Func.GetResource("APPM.Notice", "通知").ToString();
                }
                else if (title.ToUpper() == "TRADINGNOTICE")
                {
                    title = Func.GetResource("APPM.TradingNotice"/*交易通知*/, "交易通知").ToString();
                }
                announceWin.AddMessage(date, time, title, msg, url);
                announceWin.Topmost = true;

                // The window is added to the shared dialog list on every call, even when the same
                // instance is reused.
                DialogWindow.list_all_dialogWindow.Add(announceWin);

                announceWin.Show();

                // The window is positioned only when it was just created, and only after Show. It
                // is anchored to the bottom-left of the work area, the screen minus the taskbar,
                // using its Height. On later messages a window the user has moved stays where it
                // is.
                if (first_time)
                {
                    Rect rc = SystemParameters.WorkArea;
                    announceWin.Left = rc.Left;
                    announceWin.Top = rc.Bottom - announceWin.Height;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// This is the central entry for tray notices. It drops repeated update notices for the
        /// same version and records pending updates. It then queues the log write, applies the
        /// alert settings, and on the UI dispatcher feeds the log viewer and shows a popup. Because
        /// all UI work is posted through Dispatcher.BeginInvoke, it can be called from any thread.
        /// </summary>
        public void ShowSystemTrayMessage(string title, string info, string url = "", string appid = "", string appver = "",
        bool newOnSale = false, int type = 0, int code = 0, string brokerName = "", string account = "", string msgDate = "", string msgTime = "", bool showPopMessage = true,
        string titleColor = m_titleColor, string contentColor = m_contentColor, string bgColor = m_bgColor)
        {
            try
            {
                Trace.WriteLine("[ShowSystemTrayMessage] title=" + title + " info=" + info + " appid=" + appid + " appver=" + appver +
                    " newOnSale=" + newOnSale.ToString() + " type=" + type.ToString() + " code=" + code.ToString() + " brokerName=" + brokerName +
                    " account=" + account + " msgDate=" + msgDate + " msgTime=" + msgTime + " showPopMessage=" + showPopMessage.ToString());

                // When the local login setting is "1", only type 1 messages continue; all others
                // are dropped before they are even logged.
                if (Common.UseLocalLogin == "1" && type != 1)
                {
                    return;
                }

                bool showMsg = true;
                // A notice that carries both an appid and a version is suppressed when that same
                // version was already alerted for the app. For example, a second "AppA 2.0" is
                // dropped while "AppA 2.1" passes. If either value is empty, no repeat check
                // applies.
                if (appid != "" && appver != "")
                {
                    if (alertAppid.ContainsKey(appid) && alertAppid[appid].ToString() == appver)
                    {
                        showMsg = false;
                    }
                }

                if (showMsg)
                {
                    // Notices not flagged newOnSale that have an appid are remembered as alerted
                    // and counted as pending updates. The four system component ids go into
                    // hash_update_system and every other id into hash_update_app.
                    // ChangeSystemTrayIcon and the overlay count both read these tables. Notices
                    // flagged newOnSale are never recorded, so they are never suppressed as
                    // repeats.
                    if (!newOnSale && !string.IsNullOrEmpty(appid))
                    {
                        alertAppid[appid] = appver;
                        if (appid == "AppManager" || appid == "SettingFile" || appid == "PermanentData" || appid == "TCore")
                            hash_update_system[appid] = appver;
                        else
                            hash_update_app[appid] = appver;
                    }

                    // The version is appended after a space, so an empty appver leaves a trailing
                    // space, for example "ready 1.2" or "ready ".
                    string msg = info + " " + appver;
                    // msgDate and msgTime override the clock values independently here. The log
                    // writer, by contrast, needs both to be present before it replaces its own
                    // stamp.
                    string time = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    string date = DateTime.Now.ToString("MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                    if (msgDate != "")
                    {
                        date = msgDate;
                    }
                    if (msgTime != "")
                    {
                        time = msgTime;
                    }

                    // This order is the positional contract WriteSystemMessageLog reads by index,
                    // so both places must change together.
                    List<string> list_msg = new List<string>();
                    list_msg.Add(appid);
                    list_msg.Add(title);
                    list_msg.Add(msg);
                    list_msg.Add(type.ToString());
                    list_msg.Add(code.ToString());
                    list_msg.Add(date);
                    list_msg.Add(time);
                    list_msg.Add(url);
                    //Do nice logging of message here
                    ThreadPool.QueueUserWorkItem(new WaitCallback(WriteSystemMessageLogCallBack), list_msg);

                    // The log write is queued before these filters, so messages filtered out below
                    // are still written to the file. AppManager and TCore version notices obey
                    // SystemUpdateAlertMessage. Every other id, including SettingFile and
                    // PermanentData, obeys AppUpdateAlertMessage. Both default to "1".
                    if (appver != "")
                    {
                        if (appid == "AppManager" || appid == "TCore")
                        {
                            if (Func.GetAppCommonProperty("SystemUpdateAlertMessage", "1").ToString() != "1")
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (Func.GetAppCommonProperty("AppUpdateAlertMessage", "1").ToString() != "1")
                            {
                                return;
                            }
                        }
                    }

                    // Messages with no appid and a type other than 3 or 6 are checked against
                    // SystemAlertMessage, unless both type and code are 0. A value of "1" shows
                    // everything. "2" drops any positive code except 2000, while code 0 or a
                    // negative code still shows. Any other value drops the message. For example,
                    // with "2", code 1500 is dropped and code 2000 is shown.
                    if(type != 3 && type != 6 && appid == "")
                    {
                        if (type != 0 || code != 0)
                        {
                            //系統登入 2000與程式更新顯示
                            string SystemAlertMessage = Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString();
                            if (SystemAlertMessage == "1")
                            {
                                //全部顯示
                            }
                            else if (SystemAlertMessage == "2")
                            {
                                if (code > 0 && code != 2000)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                    

                    

                    // Everything from here touches WPF controls, so it is posted to the dispatcher
                    // at Background priority. The lambda captures the final msg, date and time
                    // computed above.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        try
                        {
                            // An open log viewer receives every message that reaches this point,
                            // including those that end below without a popup. Types 3, 6 and 8 are
                            // passed to it as type 9.
                            if (systemMessageLogWindow != null && systemMessageLogWindow.IsLoaded && systemMessageLogViewer != null)
                            {
                                int msgType = type;
                                if (type == 3 || type == 6 || type == 8)
                                {
                                    msgType = 9;
                                }
                                systemMessageLogViewer.AddLogItem(title, msg, time, date, appid == "" ? "AppManager" : appid, msgType, code, url, true);
                            }
                            // Type 5, type 1 with code 1, and calls with showPopMessage false all
                            // stop after the viewer update, so no popup appears for them.
                            if (type == 5)
                            {
                                return;
                            }
                            if (type == 1 && code == 1)
                            {
                                return;
                            }
                            if (!showPopMessage)
                            {
                                return;
                            }

                            // Besides the visible title, text and time, the popup carries appid,
                            // version, type, code, broker name and account as fields.
                            SystemTrayMessageBox mbox = new SystemTrayMessageBox();
                            mbox.appid = appid;
                            mbox.ver = appver;
                            mbox.txt_appname.Text = title;
                            mbox.txt_info.Text = msg;
                            mbox.txt_time.Text = time;
                            mbox.msgType = type.ToString();
                            mbox.msgCode = code.ToString();
                            mbox.brokerName = brokerName;
                            mbox.account = account;

                            // Colour strings go through BrushConverter, which accepts named
                            // colours or hex such as "#FF202020". One unparsable value throws,
                            // skips the colours after it and is only logged, so the popup still
                            // shows with default colours.
                            try
                            {
                                if (!string.IsNullOrEmpty(titleColor))
                                    mbox.txt_appname.Foreground = new BrushConverter().ConvertFromString(titleColor) as SolidColorBrush;
                                if (!string.IsNullOrEmpty(contentColor))
                                    mbox.txt_info.Foreground = new BrushConverter().ConvertFromString(contentColor) as SolidColorBrush;
                                if (!string.IsNullOrEmpty(bgColor))
                                    mbox.border_bg.Background = new BrushConverter().ConvertFromString(bgColor) as SolidColorBrush;
                            }
                            catch (Exception dex)
                            {
                                Logger.Exception(this, dex);
                            }

                            bool findApp = false;

                            // Icon lookup runs only for real app ids. AppManager, TCore and an
                            // empty id always end up with the main window icon.
                            if(appid != "" && appid != "AppManager" && appid != "TCore")
                            {
                                try
                                {
                                    // The layout mode decides which panel is searched. A matching
                                    // item whose image is null is passed over and the search goes
                                    // on.
                                    if (NewAppManager == "1")
                                    {
                                        foreach (AppListItemSmall appListItemSmall in AppManagement.self.stackPanel.Children)
                                        {
                                            if (appListItemSmall.appId == appid)
                                            {
                                                if (appListItemSmall.image.Source != null)
                                                {
                                                    mbox.image.Source = appListItemSmall.image.Source;
                                                    findApp = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else if (NewAppManager == "2" || MainWindowPostfix == "4")
                                    {
                                        if (AppList3.self != null)
                                        {
                                            foreach (AppListItemBig2 appListItem in AppList3.self.wrapPanel.Children)
                                            {
                                                if (appListItem.appId == appid)
                                                {
                                                    if (appListItem.image.Source != null)
                                                    {
                                                        mbox.image.Source = appListItem.image.Source;
                                                        findApp = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The classic list is searched whenever it exists, even after
                                    // a match above, so a match here replaces the image already
                                    // chosen.
                                    if (AppList.self != null)
                                    {
                                        foreach (object obj in AppList.self.stackPanel1.Children)
                                        {
                                            AppListItem appListItem = obj as AppListItem;
                                            if (appListItem != null)
                                            {
                                                if (appListItem.appId == appid)
                                                {
                                                    if (appListItem.image.Source != null)
                                                    {
                                                        mbox.image.Source = appListItem.image.Source;
                                                        findApp = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // break only leaves the first loop, so this second panel
                                        // is still searched, and a match here overrides one found
                                        // in stackPanel1.
                                        foreach (object obj in AppList.self.stackPanel2.Children)
                                        {
                                            AppListItem appListItem = obj as AppListItem;
                                            if (appListItem != null)
                                            {
                                                if (appListItem.appId == appid)
                                                {
                                                    if (appListItem.image.Source != null)
                                                    {
                                                        mbox.image.Source = appListItem.image.Source;
                                                        findApp = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure, for example a child that is not the type a
                                    // foreach casts to, falls back to the main window icon instead
                                    // of keeping a partial result.
                                    findApp = false;
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                }
                            }

                            if (!findApp)
                            {
                                mbox.image.Source = Prop.MainWindow.Icon;
                            }
                            
                            // The popup host is forced open and kept open. Its stack panel holds a
                            // single message, so a new notice replaces any popup still showing and
                            // restarts its hide timer with SystemTrayMessageTimeout.
                            notifyWin.StaysOpen = true;
                            notifyWin.IsOpen = true;
                            messageBoxContainer.msg_stackPanel.Children.Clear();
                            messageBoxContainer.msg_stackPanel.Children.Add(mbox);
                            mbox.StartHideTimer(SystemTrayMessageTimeout);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[ShowSystemTrayMessage] " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// This is a one-shot timer callback. It disposes and clears its own GC_Timer before
        /// forcing a full collection, so GC_Timer must be non-null when it runs.
        /// </summary>
        public void DoGC(object state)
        {
            GC_Timer.Dispose();
            GC_Timer = null;
            GC.Collect();
        }

        /// <summary>
        /// Switches the tray icon between its normal and update states on the UI dispatcher. A true
        /// update forces the update state. A false value restores the normal icon only when both
        /// pending-update tables are empty, and otherwise reapplies the update state. Both paths
        /// end by sending the app update count.
        /// </summary>
        public void ChangeSystemTrayIcon(bool update)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[ChangeSystemTrayIcon] update=" + update.ToString());
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (update)
                    {
                        // With no AppListURL, the EvviViaOEM version type and IsM2 false, an
                        // existing AppLogoUpdate.ico is set directly, and a missing one falls back
                        // to SetSystemTrayTimer(0, 150). In layout mode "2" or postfix "4" the
                        // timer is always used. Otherwise the icon changes only if the file
                        // exists.
                        if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                        {
                            if (File.Exists(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico"))
                            {
                                if(m_notifyIcon != null) m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                            }
                            else
                            {
                                SetSystemTrayTimer(0, 150);
                            }
                        }
                        else if (NewAppManager == "2" || MainWindowPostfix == "4")
                        {
                            SetSystemTrayTimer(0, 150);
                        }
                        else if (File.Exists(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico"))
                        {
                            if (m_notifyIcon != null) m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                        }

                        border_update_hint.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // The tray timer is disposed before AppLogo.ico is restored, so it cannot
                        // change the icon again afterwards.
                        if (hash_update_app.Count == 0 && hash_update_system.Count == 0)
                        {
                            if (sysTrayTimer != null)
                            {
                                sysTrayTimer.Dispose();
                                sysTrayTimer = null;
                            }
                            if (m_notifyIcon != null) m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogo.ico");

                            border_update_hint.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // Unlike the update branch above, this condition does not look at
                            // AppListURL.
                            if (Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                            {
                                if (File.Exists(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico"))
                                {
                                    if (m_notifyIcon != null) m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                                }
                                else
                                {
                                    SetSystemTrayTimer(0, 150);
                                }
                            }
                            else if (NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                SetSystemTrayTimer(0, 150);
                            }
                            else if (File.Exists(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico"))
                            {
                                if (m_notifyIcon != null) m_notifyIcon.Icon = new System.Drawing.Icon(Prop.AppDictionariesAPath + "Images\\AppLogoUpdate.ico");
                            }
                            border_update_hint.Visibility = Visibility.Visible;
                        }
                    }
                    // Only the app table count is sent with RefreshUpdateCount, so system updates
                    // are not part of that number. The overlay count, in contrast, adds both
                    // tables.
                    Func.SendMessage(this, Define.MessageType.FrameworkMessageEx, hash_update_app.Count, "RefreshUpdateCount");
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Copies every file of source into destDirectory, creating the folder if needed and
        /// overwriting existing files. With recursive set, it descends into subfolders. It returns
        /// 1 when everything copied and 0 if any file, folder or listing failed. A failure never
        /// stops the remaining copies.
        /// </summary>
        public static int CopyTo(DirectoryInfo source, string destDirectory, bool recursive)
        {
            int result = 1;
            try
            {
                DirectoryInfo destination = new DirectoryInfo(destDirectory);
                if (!destination.Exists)
                    destination.Create();
                FileInfo[] files = source.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo file = files[i];
                    try
                    {
                        // The target is built with a backslash join, and overwrite true replaces a
                        // file that already exists.
                        file.CopyTo(destination.FullName + "\\" + file.Name, true);
                    }
                    catch (Exception ex)
                    {
                        result = 0;
                        Func.SystemLogger(Define.LogStatus.ERROR, null, "檔案複製失敗 " + destination.FullName + "\\" + file.Name);
                        Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }

                if (recursive)
                {
                    foreach (DirectoryInfo directory in source.GetDirectories())
                    {
                        try
                        {
                            // A 0 from any subfolder sticks, because a later 1 never resets
                            // result. For example, results 1, 0, 1 from three subfolders give 0.
                            int newResult = CopyTo(directory, destination.FullName + "\\" + directory.Name, recursive);
                            if (newResult == 0)
                            {
                                result = newResult;
                            }
                        }
                        catch (Exception)
                        {
                            result = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = 0;
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Extracts an archive by running 7z.exe from the 7z folder under the app root, blocking
        /// until the tool exits. It returns true only when the tool exists, the run finishes
        /// without an exception, and no non-blank text reached its error stream. The encoding
        /// parameter is not used. An empty path returns false at once.
        /// </summary>
        public static bool UnZip(string zipFilePath, string destinationPath, System.Text.Encoding encoding)
        {
            // The static error_flag is cleared here and is set only by process7z_ErrorDataReceived
            // during the run.
            error_flag = 0;
            if (zipFilePath != string.Empty)
            {
                try
                {
                    string destinationDir = destinationPath;
                    if (!Directory.Exists(destinationDir))
                    {
                        Directory.CreateDirectory(destinationDir);
                    }

                    string ddir = destinationDir;
                    string fzip = zipFilePath;
                    string szip = Prop.AppRootPath + "7z\\7z.exe";
                    if (File.Exists(szip))
                    {
                        Process process7z = new Process();
                        process7z.StartInfo.FileName = szip;
                        // x extracts and keeps folder paths. -o names the output folder with no
                        // space before it. -y answers yes to prompts such as overwrites. -bsp1
                        // sends progress to standard output. Both paths are quoted so spaces in
                        // them work.
                        process7z.StartInfo.Arguments = "x \"" + fzip + "\" -o\"" + ddir + "\" -y -bsp1";
                        process7z.StartInfo.UseShellExecute = false;
                        // Both streams are redirected and read asynchronously, so the child cannot
                        // stall on a full pipe. Output lines have no handler and are discarded.
                        process7z.StartInfo.RedirectStandardOutput = true;
                        process7z.StartInfo.RedirectStandardError = true;
                        process7z.StartInfo.CreateNoWindow = true;
                        process7z.ErrorDataReceived += process7z_ErrorDataReceived;
                        process7z.Start();
                        process7z.BeginErrorReadLine();
                        process7z.BeginOutputReadLine();
                        // WaitForExit with no timeout also waits for the redirected asynchronous
                        // streams to end. That means every error line has been handled before
                        // error_flag is read.
                        process7z.WaitForExit();
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, Application.Current, "解壓縮失敗 7z.exe 不存在");
                        return false;
                    }
                    
                    // The exit code is never checked; only text on the error stream counts as a
                    // failure.
                    if(error_flag == 1)
                    {
                        return false;
                    }
                    return true;

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs once per error-stream line. A null Data marks the end of the stream and blank lines
        /// are ignored, so only a line with visible text marks the extraction as failed.
        /// </summary>
        private static void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Trace.WriteLine("[process7z_ErrorDataReceived] " + e.Data);
                if (e.Data != null)
                {
                    if (e.Data.Trim().Length > 0)
                    {
                        error_flag = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Deletes every file directly in path, not in subfolders, whose full path contains
        /// filename, comparing case-insensitively by upper-casing both. Because the folder part of
        /// the path is included in the test, a name that matches part of the folder deletes every
        /// file there. An empty filename matches all files.
        /// </summary>
        public void DeleteZipFile(string path, string filename)
        {
            string[] DirectoryFiles = Directory.GetFiles(path);
            foreach (string file in DirectoryFiles)
            {
                if (file.ToUpper().Contains(filename.ToUpper()))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Dispatches framework messages by their Group string, which must not be null. Depending
        /// on the group, MsgData is a List&lt;string&gt;, an app id or a string array.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {

                // The overlay shows the sum of both pending-update tables. For example, 2 app
                // updates and 1 system update show "3".
                if (Group.ToString() == "UpdateAppCountText")
                {
                    SetOverLayIcon((hash_update_app.Count + hash_update_system.Count).ToString());
                }
                else if (Group.ToString() == "TCWebSocket_SystemTrayMessage")
                {
                    // Only the first two strings, title and text, are used. Since type and code
                    // are both 0 and there is no appid, the SystemAlertMessage filter is skipped.
                    List<string> list_msg = MsgData as List<string>;
                    if (list_msg != null)
                    {
                        ShowSystemTrayMessage(list_msg[0], list_msg[1], "", "", "", false, 0, 0, "", "", "", "", true, m_titleColor, m_contentColor, m_bgColor);
                    }
                }
                else if (Group.ToString() == "TCWebSocket_ExecApp")
                {
                    string appId = MsgData.ToString();
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ExecRunAsApp] 4");
                    ExecRunAsApp(appId);
                }
                else if (Group.ToString() == "I4_APP_RUN")
                {
                    // param[0] is the command. "ShowMainWindow [page]" shows the window and
                    // optionally a page. "run appId [Logout|CloseSystem|First]" handles the system
                    // commands or starts an app.
                    string[] param = (string[])MsgData;
                    Func.SystemLogger(Define.LogStatus.INFO, this, "MsgData=" + String.Join(" ", param));
                    if (param[0] == "ShowMainWindow")
                    {
                        ShowMainWindow(true);
                        if (param.Count() > 1)
                        {
                            int pageIndex = -1;
                            // For example, "ShowMainWindow 2" opens page 2, while "0" or a
                            // non-number only shows the window.
                            if (Int32.TryParse(param[1], out pageIndex))
                            {
                                if (pageIndex >= 1)
                                {
                                    ShowPage(pageIndex, 1);
                                }
                            }
                        }
                    }
                    else if (param[0] == "run")
                    {
                        // Only a single app id is accepted; a comma-separated list is logged and
                        // rejected.
                        if (param[1].Contains(","))
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "run 參數錯誤!! " + param[1]);
                            return;
                        }
                        string appId = param[1];
                        // appid_shortcut and runAppFromShortcut are cleared only after
                        // ExecRunAsApp runs below. When the start is deferred, they stay set.
                        appid_shortcut = appId;
                        if (appId == "SystemManager")
                        {
                            if (param.Length > 2 && param[2] == "Logout")
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "[OnFrameworkMessageEx] SystemManager Logout call TCLogInOut");
                                TCLogInOut(true, -1);
                            }
                            else if (param.Length > 2 && param[2] == "CloseSystem")
                            {
                                Func.SystemLogger(Define.LogStatus.INFO, this, "CloseSystem from OnFrameworkMessageEx run SystemManager CloseSystem");
                                CloseSystem(false, true, true, true);
                            }
                        }
                        else
                        {
                            runAppFromShortcut = true;
                            // Unless the third argument is "First", a request that arrives with no
                            // login starts the member API and the TCore connection.
                            if (param.Count() <= 2 || param[2] != "First")
                            {
                                if (login_id == "")
                                {
                                    PrepareMemberAPI();
                                    ConnectTCore(false);
                                }
                            }

                            // A windowSate of -3 blocks launching. Before login completes, the id
                            // is queued once in hash_ranas_app, with duplicates ignored, instead
                            // of being started.
                            if (login_id != "" && windowSate != -3)
                            {
                                if (!SYSTEM_STATUS_LOGINOK)
                                {
                                    if (hash_ranas_app.ContainsKey(appId) == false)
                                    {
                                        hash_ranas_app.Add(appId, appId);
                                    }
                                }
                                else
                                {
                                    if (param.Count() > 2)
                                    {
                                        // "First" hides the main window before the app starts.
                                        if (param[2] == "First")
                                        {
                                            Application.Current.MainWindow.Hide();
                                        }
                                    }
                                    Func.SystemLogger(Define.LogStatus.INFO, this, "[ExecRunAsApp] 5");
                                    ExecRunAsApp(appId);
                                    runAppFromShortcut = false;
                                    appid_shortcut = "";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resolves an installed app id to its executable and launches it through ExecuteApp.
        /// run_as_appid is set before any check, so it changes even when nothing starts. A login is
        /// required. A missing AppInfo.xml, or one whose map comes back null, calls
        /// ReDownloadErrorApp instead.
        /// </summary>
        public void ExecRunAsApp(string appId, string exec_param = "", bool setOwner = true, string layout_name = "")
        {
            try
            {
                run_as_appid = appId;
                Func.SystemLogger(Define.LogStatus.INFO, this, "設定 run_as_appid 變數 " + run_as_appid);
                Func.SystemLogger(Define.LogStatus.INFO, this, "[ExecRunAsApp] appId=" + appId + " exec_param=" + exec_param + " setOwner=" + setOwner.ToString());
                if (login_id == "")
                {
                    return;
                }
                string appdir = appPath + appId + "\\";
                if (File.Exists(appdir + "AppInfo.xml") == false)
                {
                    ReDownloadErrorApp(appId);
                    return;
                }

                string fullExePath = "";
                string name = "";
                string cate = "";
                string force = "";

                // Master2 still needs AppInfo.xml to exist, but its contents are not read. Fixed
                // values point at Debug\I4Framework.exe in its folder.
                if (appId == "Master2")
                {
                    fullExePath = appdir + "Debug\\I4Framework.exe";
                    name = "Master2";
                    cate = "8";
                    force = "0";
                }
                else
                {
                    Serializable.Property<String, String> info = AppInfo.GetAppInfoMap(appdir + "AppInfo.xml", this, true);
                    if (info == null)
                    {
                        ReDownloadErrorApp(appId);
                        return;
                    }
                    // APPDIR, APPEXE and APPNAME are read without a presence check. For app "X"
                    // with APPDIR "bin" and APPEXE "x.exe", the path is appPath + "X\bin\x.exe". A
                    // dict_appName entry overrides APPNAME. CATE defaults to empty and FORCE to
                    // "0".
                    fullExePath = appdir + info["APPDIR"] + "\\" + info["APPEXE"];
                    name = info["APPNAME"];
                    if (dict_appName.ContainsKey(appId))
                    {
                        name = dict_appName[appId];
                    }
                    cate = info.ContainsKey("CATE") ? info["CATE"] : "";
                    force = info.ContainsKey("FORCE") ? info["FORCE"] : "0";
                }

                Func.SystemLogger(Define.LogStatus.INFO, this, "[ExecRunAsApp] ExecuteApp " + appId);
                ExecuteApp(fullExePath, appId, cate, "", name, false, force, true, null, null, "", exec_param, setOwner, layout_name: layout_name);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[ExecRunAsApp] " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds every process whose main module lies under the AppFiles folder of the install.
        /// Each one's path is written to OpenAppList.txt in the users root, then the process is
        /// killed and awaited. The file is rewritten on every call, so finding no processes leaves
        /// it empty.
        /// </summary>
        public static void KillAndSaveAllRunningApps()
        {
            List<Process> pids = new List<Process>();
            Process[] processes = Process.GetProcesses();
            foreach (Process proc in processes)
            {
                try
                {
                    // MainModule throws for processes it cannot inspect, such as those of other
                    // users or system processes, and these are skipped. The prefix comparison is
                    // case-sensitive.
                    if (proc.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles"))
                    {
                        pids.Add(proc);
                    }
                }
                catch (Exception)
                {
                }
            }
            var fout = new StreamWriter(Prop.AppUsersRootPath + "OpenAppList.txt");
            if (pids.Count > 0)
            {
                // Each path is written before its process is killed.
                foreach (Process p in pids)
                {
                    fout.WriteLine(p.MainModule.FileName);
                    p.Kill();
                    p.WaitForExit();
                }
                // The grey overlay is cleared only when at least one process was stopped.
                GrayWindow(false);
            }
            fout.Close();
        }

        /// <summary>
        /// Shows or hides the main window's DisableWindowBorder, looked up by name. It does nothing
        /// when IsM2 is set or the element is absent. It touches UI, so it must run on the UI
        /// thread.
        /// </summary>
        public static void GrayWindow(bool enable)
        {
            if (Common.IsM2)
            {
                return;
            }
            try
            {
                Border disableWindowBorder = Application.Current.MainWindow.FindName("DisableWindowBorder") as Border;
                if (disableWindowBorder == null)
                {
                    return;
                }
                if (enable)
                {
                    disableWindowBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    disableWindowBorder.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the ReDirUrl template. [param1] is the url, [param2] the user id, [param3]
        /// Common.pwd_md5, and [LOCALE] url_locale. [param4] is an MD5 of today's local date as
        /// yyyyMMdd, then uid, pwd_md5 and url. That value changes at each local midnight. uid
        /// falls back to loginData.Id when login_id is empty. The method returns "" on failure.
        /// </summary>
        public static string GetUrl(string url)
        {
            try
            {
                string formatReDirUrl = Func.GetAppGlobalPermanentData("ReDirUrl", "", false);
                string uid = login_id == "" ? Common.loginData.Id : login_id;
                string sec3 = Common.CreateMD5Hash("" + DateTime.Today.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture) + uid + Common.pwd_md5 + url);
                return formatReDirUrl.Replace("[param1]", url).Replace("[param2]", uid).Replace("[param3]", Common.pwd_md5).Replace("[param4]", sec3).Replace("[LOCALE]", url_locale);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return "";
        }

        /// <summary>
        /// Only in layout mode "1", saves the app ids of list_appListItemBig in list order as a
        /// comma-separated AppItemOrder, skipping null entries. For example, A, null, B gives
        /// "A,B".
        /// </summary>
        public static void SaveAppItemOrder()
        {
            try
            {
                if (NewAppManager == "1")
                {
                    string str = "";
                    foreach (AppListItemBig appListItemBig in list_appListItemBig)
                    {
                        if (appListItemBig != null)
                        {
                            if (str.Length > 0) str += ",";
                            str += appListItemBig.appId;
                        }
                    }
                    Func.SetAppCommonProperty("AppItemOrder", str, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes an all-users Start Menu shortcut when ShowApps is "1", the process is in the
        /// administrator role and StartMenuName is set. The file name is StartMenuName plus the
        /// Postfix value for the current culture plus ".lnk". Only the exception message is logged
        /// on failure.
        /// </summary>
        private void CreateAPPMShortCut()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("ShowApps", "1", false) == "1")
                {
                    // Writing to the all-users Common Programs folder needs administrator rights.
                    if (Common.IsInRole_Administrator)
                    {
                        string linkTitle = Func.GetAppGlobalPermanentData("StartMenuName", "", false);
                        if (linkTitle == "")
                        {
                            return;
                        }
                        string allUsersPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
                        string startMenulinkFile = allUsersPath + "\\" + linkTitle + Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false) + ".lnk";
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[CreateAPPMShortCut] startMenulinkFile=" + startMenulinkFile);
                        I4Framework.ShellLink shortcut = new I4Framework.ShellLink();
                        shortcut.Target = Prop.AppRootPath + AppManagerExeName;
                        // For these two executable names, the shortcut points at Launcher.exe
                        // instead, but only when that file exists in the root.
                        if (shortcut.Target.Contains("MCTrader.exe") && File.Exists(Prop.AppRootPath + "Launcher.exe"))
                        {
                            shortcut.Target = Prop.AppRootPath + "Launcher.exe";
                        }
                        if (shortcut.Target.Contains("JALRELOR.exe") && File.Exists(Prop.AppRootPath + "Launcher.exe"))
                        {
                            shortcut.Target = Prop.AppRootPath + "Launcher.exe";
                        }
                        shortcut.WorkingDirectory = Prop.AppRootPath;
                        shortcut.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                        // The culture-specific AppLogo.ico is used only if present, with its path
                        // written in forward slashes.
                        var iconpath = Prop.AppRootPath + I4Framework.Prop.AppCulture + "\\Dictionaries\\Images\\AppLogo.ico";
                        if (File.Exists(iconpath))
                        {
                            shortcut.IconPath = iconpath.Replace('\\', '/');
                        }
                        shortcut.Save(startMenulinkFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message);
            }
        }

        /// <summary>
        /// Renders count through the OverlayIcon data template into a 16x16 bitmap and sets it as
        /// the taskbar overlay; "" or "0" clears it. A missing taskbarItemInfo makes this a no-op,
        /// and other failures are only logged.
        /// </summary>
        private void SetOverLayIcon(string count)
        {
            try
            {
                System.Windows.Shell.TaskbarItemInfo taskbarItemInfo = Application.Current.MainWindow.FindName("taskbarItemInfo") as System.Windows.Shell.TaskbarItemInfo;
                if (taskbarItemInfo != null)
                {
                    if (count == "" || count == "0")
                    {
                        taskbarItemInfo.Overlay = null;
                    }
                    else
                    {
                        int width = 16;
                        int height = 16;
                        string text = count; ;
                        var renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height,
                            96, 96, System.Windows.Media.PixelFormats.Default);
                        var overlay = new ContentControl();
                        overlay.ContentTemplate = (DataTemplate)Application.Current.MainWindow.Resources["OverlayIcon"];
                        overlay.Content = text;
                        // The control is never part of the visual tree, so Arrange lays it out to
                        // the 16x16 area to give it a size before rendering. At 96 DPI, one unit
                        // is one pixel.
                        overlay.Arrange(new Rect(0, 0, width, height));
                        renderTargetBitmap.Render(overlay);
                        taskbarItemInfo.Overlay = renderTargetBitmap;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
