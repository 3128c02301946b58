/*
 * Handles the main window's mini mode, widget tab selection, the help menu, log housekeeping and
 * diagnostics for the widgets container control. The mini-mode and maximize clicks set the shared
 * MiniMode flag, which the width adjustment and deactivation handler then read. MinimizeAllWidget
 * and RestoreAllWidget share a dictionary of saved tab indexes, so a restore brings back what the
 * last minimize recorded. ClearLog and PackLog run on worker threads and marshal any UI work back
 * through the Dispatcher; ClearLog can overwrite PackLogDays from an ini file, and PackLog then
 * uses that value to choose which files to export. Framework messages and profile callbacks both
 * resolve a control's hash code to its name through dict_hashCode_controlName before calling
 * SendProfileData.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WidgetsContainer.ViewModels;
using WPF.MDI;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Widens the main window in mini mode so every app icon and header element fits, and never
        /// narrows it. Any exception, including a missing title label, is swallowed and leaves the
        /// width unchanged.
        /// </summary>
        private void ChangeMiniModeWindowWidth()
        {
            try
            {
                // MiniMode is set to 1 by the mini-mode click and to 0 by the maximize click, so
                // this only resizes while the window is in mini mode.
                if (MiniMode == 1)
                {
                    // The title label is looked up by name on the main window, and its width only
                    // counts while it is visible.
                    Label label = (I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label);

                    // x is the shortfall: required width minus current width. Each icon in either
                    // stack panel counts as 28, and 120 is a fixed margin. Example: 5 + 3 icons
                    // give 224, plus logo 40, visible label 100 and menu 60, plus 120, is 544;
                    // with a 500-wide window x is 44.
                    double x = (stackPanel_app.Children.Count + stackPanel_app_mc.Children.Count) * 28 + img_logo.ActualWidth + (label.Visibility == System.Windows.Visibility.Visible ? label.ActualWidth : 0) + PART_Menu.ActualWidth + 120 - Application.Current.MainWindow.ActualWidth;
                    // A zero or negative shortfall means everything already fits, and the window
                    // is left as it is.
                    if (x > 0)
                    {
                        Application.Current.MainWindow.Width += x;
                    }
                }
            }
            catch { }
        }

        private void Img_app_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void Menu_newPage_Opened(object sender, RoutedEventArgs e)
        {
            GetRecent();
        }

        /// <summary>
        /// Deselects the tab in every MDI child and records the previous selection, so
        /// RestoreAllWidget can later reselect it. Calling it twice in a row overwrites the saved
        /// index with -1.
        /// </summary>
        private void MinimizeAllWidget()
        {
            try
            {
                foreach (MdiChild item in PART_MdiContainer.Children)
                {
                    if (item.PART_TabControl != null)
                    {
                        // The indexer adds or overwrites the entry for this child, so the
                        // dictionary always holds the most recent selection.
                        dict_MdiChild_SelectedIndex[item] = item.PART_TabControl.SelectedIndex;
                        // An index of -1 leaves the tab control with no selected tab.
                        item.PART_TabControl.SelectedIndex = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Reselects each child's tab using the index that MinimizeAllWidget saved. Entries are
        /// read but never removed here.
        /// </summary>
        private void RestoreAllWidget()
        {
            try
            {
                foreach (MdiChild item in PART_MdiContainer.Children)
                {
                    // Minimized children and children without a tab control are skipped, so they
                    // keep whatever selection they have.
                    if (item.WindowState != WindowState.Minimized && item.PART_TabControl != null)
                    {
                        if (dict_MdiChild_SelectedIndex.ContainsKey(item))
                        {
                            item.PART_TabControl.SelectedIndex = dict_MdiChild_SelectedIndex[item];
                        }
                        else
                        {
                            // A child that was never recorded, such as one added after the last
                            // minimize, falls back to its first tab.
                            item.PART_TabControl.SelectedIndex = 0;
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
        /// Switches into mini mode. Before that, MDI container size-change handling is turned off,
        /// but only for a multi-widget app whose window is in the Normal state.
        /// </summary>
        private void I4F_MainWindowMiniMode_Click(object sender, RoutedEventArgs e)
        {
            if (!bSingleWidgetApp && PART_MdiContainer != null && thisWindow.WindowState == System.Windows.WindowState.Normal)
            {
                PART_MdiContainer.EnableMdiContainerSizeChanged(false);
            }
            // The flag must be set before ChangeMode runs, because ChangeMiniModeWindowWidth and
            // MainWindow_Deactivated read it.
            MiniMode = 1;
            CommonLogs.Debug(this, "ChangeMode...3");

            ChangeMode(true);
        }

        /// <summary>
        /// Leaves mini mode, but only when mini mode is currently on; otherwise the click is left
        /// unhandled.
        /// </summary>
        private void I4F_MainWindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (MiniMode == 1)
            {
                if (!bSingleWidgetApp && PART_MdiContainer != null && thisWindow.WindowState == System.Windows.WindowState.Normal)
                {
                    PART_MdiContainer.EnableMdiContainerSizeChanged(false);
                }
                MiniMode = 0;

                CommonLogs.Debug(this, "ChangeMode...4");
                ChangeMode(true);

                // Marking the routed event handled stops it from bubbling further once mini mode
                // has been left.
                e.Handled = true;
                // previous_windowState is restored only after ChangeMode has run, so the window
                // returns to the state it had before mini mode.
                Application.Current.MainWindow.WindowState = previous_windowState;
            }
        }

        /// <summary>
        /// Keeps the mini-mode window above other windows after it loses activation.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            if (MiniMode == 1)
            {
                // Assigning true while Topmost is already true would not change the property, so
                // the false-then-true pair makes the window apply its topmost placement again.
                Application.Current.MainWindow.Topmost = false;
                Application.Current.MainWindow.Topmost = true;
                CommonLogs.Debug(this, "[MainWindow_Deactivated] MainWindow.Topmost=" + Application.Current.MainWindow.Topmost.ToString());
            }
        }

        /// <summary>
        /// Deletes every file in WorkSpace whose name matches a file in Pages. Example: Pages holds
        /// A.xml and B.xml, WorkSpace holds A.xml and C.xml, so only WorkSpace\A.xml is deleted.
        /// Only the top level of each folder is scanned.
        /// </summary>
        public void MenuItem_restoreDefaultPage_Click_from_MiniMode(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> presetFiles = new List<string>();
                // AppRootPath is joined without a separator, so it must already end with one for
                // this path to point inside the root.
                string presetFolder = $"{I4Framework.Prop.AppRootPath}Pages";
                if (Directory.Exists(presetFolder))
                {
                    var files = Directory.GetFiles(presetFolder);
                    if (files.Length > 0)
                    {
                        foreach (var file in files)
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            string fileName = fileInfo.Name;
                            presetFiles.Add(fileName);
                        }
                    }
                }
                // With no preset files nothing is deleted, even when WorkSpace has content.
                if (presetFiles.Count > 0)
                {
                    string workSpaceFolder = $"{I4Framework.Prop.AppRootPath}WorkSpace";
                    if (Directory.Exists(workSpaceFolder))
                    {
                        var files = Directory.GetFiles(workSpaceFolder);
                        if (files.Length > 0)
                        {
                            foreach (var file in files)
                            {
                                FileInfo fileInfo = new FileInfo(file);
                                string fileName = fileInfo.Name;
                                // Names are compared with the default string equality of
                                // List.Contains, which is case-sensitive.
                                if (presetFiles.Contains(fileName))
                                {
                                    // A failed delete throws out of the whole loop into the catch,
                                    // so files already deleted stay deleted and the rest are left
                                    // in place.
                                    File.Delete(file);
                                }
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

        private void Btn_lockScreen_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Dispatches a Help menu click on the menu item's Tag string. An unknown tag does nothing,
        /// and so does a sender that is not a MenuItem.
        /// </summary>
        public void MenuItem_Help_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The Tag must be set on every item that routes here, because ToString is called
                // on it directly.
                var tag = menuItem.Tag.ToString();
                switch (tag)
                {
                    case "APIDocument":
                        // Most cases publish a topic through _quoteService with 0 and an empty
                        // string as arguments, and they do nothing when the service is null.
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowAPIDocument", 0, "");
                        break;
                    case "CommissionStandards":
                        // The URL comes from global permanent data with an empty default, so no
                        // process is started when it is not configured.
                        string url = I4Framework.Func.GetAppGlobalPermanentData("CommissionStandardsUrl", "", false);
                        if (!string.IsNullOrEmpty(url))
                        {
                            ProcessStartInfo sInfo = new ProcessStartInfo(url);
                            Process.Start(sInfo);
                        }
                        break;
                    case "ErrorReport":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowErrorReportWindow", 0, "");
                        break;
                    case "ErrorReportList":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowErrorReportListWindow", 0, "");
                        // Opening the error report list also hides the view model's update
                        // indicator, and this happens even when the service is null.
                        viewModel.ErrorReportListUpdateVisibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "Help":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowHelpWindow", 0, "");
                        break;
                    case "Manual":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowManual", 0, "");
                        break;
                    case "OnlineService":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowOnlineService", 0, "");
                        break;
                    case "PackLog":
                        // PackLog runs locally, not through a topic, and returns at once because
                        // its work is done on a worker thread.
                        PackLog();
                        break;
                    case "RemoteDesktop":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowRemoteDesktop", 0, "");
                        break;
                    case "School":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowSchool", 0, "");
                        break;
                    case "WebSite":
                        if (_quoteService != null)
                            _quoteService.TopicPublish("App_ShowWebSite", 0, "");
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes old log files on a worker thread. A child window returns at once, so only the
        /// main instance cleans up.
        /// </summary>
        private void ClearLog()
        {
            // Child windows return here, so the cleanup runs only in the main instance.
            if (isChildWindow)
                return;
            // The thread is created without setting IsBackground, so it stays a foreground thread
            // and keeps the process alive until the cleanup finishes.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Trace.WriteLine("[ClearLog] start");
                    string ini = I4Framework.Prop.AppGlobalRootPath + "TCoreRelease\\Configs\\CheckSetting.ini";
                    if (File.Exists(ini))
                    {
                        // The current PackLogDays and BackupDays are passed as defaults, so a
                        // missing key leaves each value unchanged.
                        string days = TCoreAPI.Util.ReadString("LOG", "Days", PackLogDays.ToString(), ini, "utf-8", 1024);
                        string backupDays = TCoreAPI.Util.ReadString("LOG", "BackupDays", BackupDays.ToString(), ini, "utf-8", 1024);
                        int days_int = 0;
                        // Each value is updated only when its text parses as an int. PackLogDays
                        // changed here also changes which files PackLog exports later.
                        if (int.TryParse(days, out days_int))
                        {
                            PackLogDays = days_int;
                        }
                        int backupDays_int = 0;
                        if (int.TryParse(backupDays, out backupDays_int))
                        {
                            BackupDays = backupDays_int;
                        }
                    }
                    Trace.WriteLine("[ClearLog] PackLogDays=" + PackLogDays.ToString());
                    Trace.WriteLine("[ClearLog] BackupDays=" + BackupDays.ToString());
                    //清理日志
                    string logFolder = I4Framework.Prop.AppRootPath + "Logs";
                    // Only the top level of Logs is scanned, and the cleanup is skipped when the
                    // folder does not exist.
                    if (Directory.Exists(logFolder))
                    {
                        DirectoryInfo rootDirInfo = new DirectoryInfo(logFolder);
                        FileInfo[] files = rootDirInfo.GetFiles("*.*");
                        int totalDelCount = 0;
                        int totalDelSizeKBs = 0;
                        foreach (FileInfo fileInfo in files)
                        {
                            try
                            {
                                DateTime filetime = fileInfo.LastWriteTime;
                                DateTime nowtime = DateTime.Now;
                                // Sizes are truncated to whole KB, so files smaller than 1 KB add
                                // 0 to the reported total.
                                int size = (int)(fileInfo.Length / 1024);
                                // TimeSpan.Days counts whole days only. With BackupDays 7, a file
                                // last written 8 days 3 hours ago gives 8 and is deleted, while
                                // one written 7 days 23 hours ago gives 7 and is kept.
                                if ((nowtime - filetime).Days > BackupDays)
                                {
                                    totalDelCount++;
                                    totalDelSizeKBs += size;
                                    File.Delete(fileInfo.FullName);
                                }
                            }
                            catch { continue; }
                        }
                        Trace.WriteLine("[ClearLog] total delete " + totalDelCount.ToString() + " files and " + totalDelSizeKBs.ToString() + " KB");
                    }
                }
                catch (Exception)
                {

                }
            }));
            // The method returns at once, and the count of deleted files is only written to the
            // trace.
            thread.Start();
        }

        /// <summary>
        /// Exports recent logs into a folder on the desktop, packs that folder into an archive next
        /// to it, removes the folder and reports the result. All file work runs on a worker thread,
        /// and the dialogs are created through the Dispatcher.
        /// </summary>
        private void PackLog()
        {
            //弹窗
            TCoreAPI.DialogWindow dialog_start = null;
            try
            {
                // The closure captures dialog_start, which is shared between the dispatcher
                // callback that opens the progress dialog and the one that later closes it.
                Thread thread1 = new Thread(new ThreadStart(delegate ()
                {
                    // The window must be created on the UI thread, so it is queued with
                    // BeginInvoke and the worker continues copying without waiting for the dialog.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            dialog_start = new TCoreAPI.DialogWindow(false);
                            dialog_start.txtBlock1.Text = I4Framework.Func.GetResource("WidgetsContainer.PackingLog", "导出日志中...").ToString();
                            dialog_start.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                            dialog_start.btn_ok.Visibility = System.Windows.Visibility.Collapsed;
                            // The main window becomes the owner only once it has loaded; otherwise
                            // the dialog gets its own taskbar button.
                            if (Application.Current.MainWindow.IsLoaded)
                            {
                                dialog_start.Owner = Application.Current.MainWindow;
                            }
                            else
                            {
                                dialog_start.ShowInTaskbar = true;
                            }
                            // Show returns at once, so the topmost status of all windows is
                            // switched back on right after the progress dialog appears.
                            Common.SetAllWindowTopmostStatus(false);
                            dialog_start.Topmost = true;
                            dialog_start.Show();
                            Common.SetAllWindowTopmostStatus(true);
                        }
                        catch (Exception ex_dialog_start)
                        {
                            CommonLogs.Error(this, ex_dialog_start);
                        }
                    }));

                    // The staging folder name is built from TCSystemName, "_Logs_" and a
                    // yyyyMMdd_HHmmss timestamp, so two exports within the same second share a
                    // name.
                    CommonLogs.Debug(this, "[PackLog] start");
                    string desktop_path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    DateTime now = DateTime.Now;
                    string time = now.ToString("yyyyMMdd_HHmmss");
                    //创建目录
                    string logPack = desktop_path + "\\" + I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_Logs_" + time;
                    // Directory.Delete without the recursive flag only removes an empty folder. A
                    // populated folder throws, the error is logged, and the existing folder is
                    // reused.
                    try
                    {
                        if (Directory.Exists(logPack))
                        {
                            Directory.Delete(logPack);
                        }
                    }
                    catch (Exception ex1)
                    {
                        CommonLogs.Error(this, ex1);
                    }
                    try
                    {
                        // Each step has its own try, so a failure to create the folder is logged
                        // and the following regions still run and log their own errors.
                        if (!Directory.Exists(logPack))
                        {
                            Directory.CreateDirectory(logPack);
                        }
                    }
                    catch (Exception ex1)
                    {
                        CommonLogs.Error(this, ex1);
                    }
                    //产品层日志 start
                    #region 产品层日志 start

                    CommonLogs.Debug(this, "[PackLog] system event");
                    #region Application
                    try
                    {
                        // The wevtutil "epl" command exports events from the Application log into
                        // this .evtx file, and /ow:true overwrites an existing file.
                        string application_evtx = logPack + "\\system_event_log_Application.evtx";
                        string targetProNameOrPath = Assembly.GetEntryAssembly().Location;
                        FileInfo fileInfo = new FileInfo(targetProNameOrPath);

                        Process cmd_run = new Process();
                        cmd_run.StartInfo.UseShellExecute = false;
                        cmd_run.StartInfo.CreateNoWindow = true;
                        cmd_run.StartInfo.FileName = "wevtutil.exe";
                        // The XPath query keeps levels 1 to 3, which are critical, error and
                        // warning, from the last 86400000 ms, that is, 24 hours.
                        string application_wevtutil = $"epl Application \"{application_evtx}\" /ow:true /q:\"*[System[(Level=1 or Level=2 or Level=3) and TimeCreated[timediff(@SystemTime) <= 86400000]]]\"";
                        cmd_run.StartInfo.Arguments = application_wevtutil;
                        cmd_run.Start();
                        // Close releases the Process object once wevtutil has been started.
                        cmd_run.Close();
                    }
                    catch (Exception ex2)
                    {
                        CommonLogs.Error(this, ex2);
                    }
                    #endregion
                    #region System
                    try
                    {
                        // This exports the System log with the same level and 24-hour filter as
                        // the Application export.
                        string system_evtx = logPack + "\\system_event_log_System.evtx";
                        string targetProNameOrPath = Assembly.GetEntryAssembly().Location;
                        FileInfo fileInfo = new FileInfo(targetProNameOrPath);

                        Process cmd_run = new Process();
                        cmd_run.StartInfo.UseShellExecute = false;
                        cmd_run.StartInfo.CreateNoWindow = true;
                        cmd_run.StartInfo.FileName = "wevtutil.exe";
                        string system_wevtutil = $"epl System \"{system_evtx}\" /ow:true /q:\"*[System[(Level=1 or Level=2 or Level=3) and TimeCreated[timediff(@SystemTime) <= 86400000]]]\"";
                        cmd_run.StartInfo.Arguments = system_wevtutil;
                        cmd_run.Start();
                        cmd_run.Close();
                    }
                    catch (Exception ex2)
                    {
                        CommonLogs.Error(this, ex2);
                    }
                    #endregion

                    #region App
                    CommonLogs.Debug(this, "[PackLog] all app logs");
                    try
                    {
                        // Each subfolder of AppFiles is treated as one app, and its name becomes
                        // the app's folder under App in the staging folder.
                        DirectoryInfo rootDirInfo = new DirectoryInfo($"{I4Framework.Prop.AppManagerPath}AppFiles");
                        // The whole loop shares one try, so an exception with any app ends the App
                        // region for all remaining apps.
                        foreach (DirectoryInfo subDirInfo in rootDirInfo.GetDirectories())
                        {
                            string appSortName = subDirInfo.Name;
                            string appLogFolder = $"{subDirInfo.FullName}\\Release\\Logs";
                            // An app's log folder is created in the staging folder only when the
                            // app's Logs folder exists and holds files.
                            if (Directory.Exists(appLogFolder))
                            {
                                var files = Directory.GetFiles(appLogFolder);
                                if (files.Length > 0)
                                {
                                    string appLogPackFolder = $"{logPack}\\App\\{appSortName}";
                                    if (!Directory.Exists(appLogPackFolder))
                                    {
                                        Directory.CreateDirectory(appLogPackFolder);
                                    }
                                    foreach (var file in files)
                                    {
                                        FileInfo fileInfo = new FileInfo(file);
                                        DateTime filetime = fileInfo.LastWriteTime;


                                        // Only whole days count. With PackLogDays 3, a file last
                                        // written 3 days 20 hours ago gives 3 and is copied, while
                                        // one written 4 days ago is skipped.
                                        if ((DateTime.Now - filetime).Days <= PackLogDays)
                                        {
                                            CommonLogs.Debug(this, "[PackLog] FullName=" + fileInfo.FullName + " Length=" + (fileInfo.Length / 1024).ToString() + " KB");
                                            //日志文件太大了，File.Copy 会卡死
                                            string sourceFilePath = file;
                                            string destFilePath = appLogPackFolder + "\\" + fileInfo.Name;
                                            // The copy streams the file through a 1 MB buffer
                                            // instead of loading it whole.
                                            byte[] numArray = new byte[1048576];
                                            int bytesread = 0;
                                            // FileShare.ReadWrite lets the source open even while
                                            // another process still has the log open for writing.
                                            using (FileStream fileStream = new FileStream(sourceFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                                            {
                                                using (BufferedStream bufferedStream1 = new BufferedStream(fileStream))
                                                {
                                                    // FileMode.Create truncates any file already at the
                                                    // destination, so reusing a staging folder
                                                    // overwrites copies with the same name.
                                                    using (FileStream fileStream2 = new FileStream(destFilePath, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite))
                                                    {
                                                        using (BufferedStream bufferedStream2 = new BufferedStream(fileStream2))
                                                        {
                                                            // Read returns 0 only at end of stream, so the loop
                                                            // copies every byte in chunks of up to 1 MB.
                                                            while (true)
                                                            {
                                                                bytesread = bufferedStream1.Read(numArray, 0, numArray.Length);
                                                                if (bytesread == 0)
                                                                    break;
                                                                bufferedStream2.Write(numArray, 0, bytesread);
                                                            }
                                                            bufferedStream2.Flush();
                                                        }
                                                    }
                                                }
                                            }
                                            // Both timestamps are copied from the source, so the
                                            // exported files keep their original write and
                                            // creation times.
                                            File.SetLastWriteTime(destFilePath, fileInfo.LastWriteTime);
                                            File.SetCreationTime(destFilePath, fileInfo.CreationTime);
                                        }
                                    }
                                }
                            }
                            // WorkSpace files are copied whatever their age, unlike the logs
                            // above, which are filtered by PackLogDays.
                            string appWsFolder = $"{subDirInfo.FullName}\\Release\\WorkSpace";
                            if (Directory.Exists(appWsFolder))
                            {
                                var files = Directory.GetFiles(appWsFolder);
                                if (files.Length > 0)
                                {
                                    // WorkSpace copies go into a WorkSpace subfolder under the
                                    // app's folder in the staging folder.
                                    string appLogPackFolder = $"{logPack}\\App\\{appSortName}\\WorkSpace";
                                    if (!Directory.Exists(appLogPackFolder))
                                    {
                                        Directory.CreateDirectory(appLogPackFolder);
                                    }
                                    foreach (var file in files)
                                    {
                                        FileInfo fileInfo = new FileInfo(file);

                                        CommonLogs.Debug(this, "[PackLog] FullName=" + fileInfo.FullName + " Length=" + (fileInfo.Length / 1024).ToString() + " KB");
                                        //日志文件太大了，File.Copy 会卡死
                                        string sourceFilePath = file;
                                        string destFilePath = appLogPackFolder + "\\" + fileInfo.Name;
                                        byte[] numArray = new byte[1048576];
                                        int bytesread = 0;
                                        using (FileStream fileStream = new FileStream(sourceFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                                        {
                                            using (BufferedStream bufferedStream1 = new BufferedStream(fileStream))
                                            {
                                                using (FileStream fileStream2 = new FileStream(destFilePath, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite))
                                                {
                                                    using (BufferedStream bufferedStream2 = new BufferedStream(fileStream2))
                                                    {
                                                        while (true)
                                                        {
                                                            bytesread = bufferedStream1.Read(numArray, 0, numArray.Length);
                                                            if (bytesread == 0)
                                                                break;
                                                            bufferedStream2.Write(numArray, 0, bytesread);
                                                        }
                                                        bufferedStream2.Flush();
                                                    }
                                                }
                                            }
                                        }
                                        File.SetLastWriteTime(destFilePath, fileInfo.LastWriteTime);
                                        File.SetCreationTime(destFilePath, fileInfo.CreationTime);
                                    }
                                }
                            }

                            // These two symbol lists are copied from the app's Release folder when
                            // they exist. Their target folder is the app folder, which is created
                            // here when no logs created it above.
                            List<string> lstFiles = new List<string>() { "QuoteSymbols.txt", "GreeksSymbols.txt" };
                            foreach (string txtfile in lstFiles)
                            {
                                // The file is looked for directly in the app's Release folder, not
                                // in Logs or WorkSpace.
                                string appFile = subDirInfo.FullName + "\\Release\\" + txtfile;
                                if (File.Exists(appFile))
                                {
                                    string appPackFolder = $"{logPack}\\App\\{appSortName}";
                                    if (!Directory.Exists(appPackFolder))
                                    {
                                        Directory.CreateDirectory(appPackFolder);
                                    }
                                    FileInfo fileInfo = new FileInfo(appFile);
                                    CommonLogs.Debug(this, "[PackLog] FullName=" + fileInfo.FullName + " Length=" + (fileInfo.Length / 1024).ToString() + " KB");
                                    //日志文件太大了，File.Copy 会卡死
                                    string sourceFilePath = appFile;
                                    string destFilePath = appPackFolder + "\\" + fileInfo.Name;
                                    byte[] numArray = new byte[1048576];
                                    int bytesread = 0;
                                    using (FileStream fileStream = new FileStream(sourceFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                                    {
                                        using (BufferedStream bufferedStream1 = new BufferedStream(fileStream))
                                        {
                                            using (FileStream fileStream2 = new FileStream(destFilePath, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite))
                                            {
                                                using (BufferedStream bufferedStream2 = new BufferedStream(fileStream2))
                                                {
                                                    while (true)
                                                    {
                                                        bytesread = bufferedStream1.Read(numArray, 0, numArray.Length);
                                                        if (bytesread == 0)
                                                            break;
                                                        bufferedStream2.Write(numArray, 0, bytesread);
                                                    }
                                                    bufferedStream2.Flush();
                                                }
                                            }
                                        }
                                    }
                                    File.SetLastWriteTime(destFilePath, fileInfo.LastWriteTime);
                                    File.SetCreationTime(destFilePath, fileInfo.CreationTime);
                                }
                            }
                        }
                    }
                    catch (Exception ex3)
                    {
                        CommonLogs.Error(this, ex3);
                    }
                    #endregion

                    #region TCore
                    CommonLogs.Debug(this, "[PackLog] TCore logs");
                    try
                    {
                        // TCore logs come from TCoreRelease under AppManagerPath and use the same
                        // PackLogDays filter and streamed copy as the app logs.
                        string tcoreLogFolder = $"{I4Framework.Prop.AppManagerPath}TCoreRelease\\Logs";
                        if (Directory.Exists(tcoreLogFolder))
                        {
                            var files = Directory.GetFiles(tcoreLogFolder);
                            if (files.Length > 0)
                            {
                                string tcoreLogPackFolder = $"{logPack}\\TCore";
                                if (!Directory.Exists(tcoreLogPackFolder))
                                {
                                    Directory.CreateDirectory(tcoreLogPackFolder);
                                }
                                foreach (var file in files)
                                {
                                    FileInfo fileInfo = new FileInfo(file);
                                    DateTime filetime = fileInfo.LastWriteTime;
                                    // Files older than PackLogDays whole days are skipped, so an
                                    // empty TCore folder can remain in the staging folder.
                                    if ((DateTime.Now - filetime).Days <= PackLogDays)
                                    {
                                        CommonLogs.Debug(this, "[PackLog] FullName=" + fileInfo.FullName + " Length=" + (fileInfo.Length / 1024).ToString() + " KB");
                                        //日志文件太大了，File.Copy 会卡死
                                        string sourceFilePath = file;
                                        string destFilePath = tcoreLogPackFolder + "\\" + fileInfo.Name;
                                        byte[] numArray = new byte[1048576];
                                        int bytesread = 0;
                                        using (FileStream fileStream = new FileStream(sourceFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                                        {
                                            using (BufferedStream bufferedStream1 = new BufferedStream(fileStream))
                                            {
                                                using (FileStream fileStream2 = new FileStream(destFilePath, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite))
                                                {
                                                    using (BufferedStream bufferedStream2 = new BufferedStream(fileStream2))
                                                    {
                                                        while (true)
                                                        {
                                                            bytesread = bufferedStream1.Read(numArray, 0, numArray.Length);
                                                            if (bytesread == 0)
                                                                break;
                                                            bufferedStream2.Write(numArray, 0, bytesread);
                                                        }
                                                        bufferedStream2.Flush();
                                                    }
                                                }
                                            }
                                        }
                                        File.SetLastWriteTime(destFilePath, fileInfo.LastWriteTime);
                                        File.SetCreationTime(destFilePath, fileInfo.CreationTime);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex4)
                    {
                        CommonLogs.Error(this, ex4);
                    }
                    #endregion
                    #region AppManager
                    CommonLogs.Debug(this, "[PackLog] AppManager logs");
                    try
                    {
                        // AppManager logs use the same filter and copy steps, and the results go
                        // into an AppManager folder in the staging folder.
                        string ammLogFolder = $"{I4Framework.Prop.AppManagerPath}Logs";
                        if (Directory.Exists(ammLogFolder))
                        {
                            var files = Directory.GetFiles(ammLogFolder);
                            if (files.Length > 0)
                            {
                                string ammLogPackFolder = $"{logPack}\\AppManager";
                                if (!Directory.Exists(ammLogPackFolder))
                                {
                                    Directory.CreateDirectory(ammLogPackFolder);
                                }
                                foreach (var file in files)
                                {
                                    FileInfo fileInfo = new FileInfo(file);
                                    DateTime filetime = fileInfo.LastWriteTime;
                                    if ((DateTime.Now - filetime).Days <= PackLogDays)
                                    {
                                        CommonLogs.Debug(this, "[PackLog] FullName=" + fileInfo.FullName + " Length=" + (fileInfo.Length / 1024).ToString() + " KB");
                                        //日志文件太大了，File.Copy 会卡死
                                        string sourceFilePath = file;
                                        string destFilePath = ammLogPackFolder + "\\" + fileInfo.Name;
                                        byte[] numArray = new byte[1048576];
                                        int bytesread = 0;
                                        using (FileStream fileStream = new FileStream(sourceFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                                        {
                                            using (BufferedStream bufferedStream1 = new BufferedStream(fileStream))
                                            {
                                                using (FileStream fileStream2 = new FileStream(destFilePath, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite))
                                                {
                                                    using (BufferedStream bufferedStream2 = new BufferedStream(fileStream2))
                                                    {
                                                        while (true)
                                                        {
                                                            bytesread = bufferedStream1.Read(numArray, 0, numArray.Length);
                                                            if (bytesread == 0)
                                                                break;
                                                            bufferedStream2.Write(numArray, 0, bytesread);
                                                        }
                                                        bufferedStream2.Flush();
                                                    }
                                                }
                                            }
                                        }
                                        File.SetLastWriteTime(destFilePath, fileInfo.LastWriteTime);
                                        File.SetCreationTime(destFilePath, fileInfo.CreationTime);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex5)
                    {
                        CommonLogs.Error(this, ex5);
                    }
                    #endregion
                    //产品层日志 end
                    #endregion

                    //打包
                    string pack_file_name = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_Logs_" + time + ".7z";
                    CommonLogs.Debug(this, "[PackLog] pack_file_name=" + pack_file_name);
                    // PackFiles gets the staging folder, the desktop as target and the base name
                    // without extension. Its bool result decides both the message shown and
                    // whether Explorer is opened.
                    bool ret = Common.PackFiles(logPack, desktop_path, I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_Logs_" + time, true);
                    // The staging folder is deleted whether packing succeeded or not, so on
                    // failure no exported files remain.
                    Common.DeleteDirectory(logPack, null);
                    CommonLogs.Debug(this, "[PackLog] PackFiles ret=" + ret.ToString());

                    // ContextIdle is a lower priority than the Normal used for the progress
                    // dialog, and that dialog was queued earlier, so it is normally already shown
                    // when this runs; the null and IsLoaded checks cover a dialog that failed to
                    // open.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            //关闭弹框
                            if (dialog_start != null && dialog_start.IsLoaded)
                            {
                                dialog_start.Close();
                            }
                            //弹窗
                            TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                            // The success text includes the full archive path built from the
                            // desktop path and the same TCSystemName and timestamp used for
                            // packing.
                            if (ret)
                            {
                                dialog.txtBlock1.Text = I4Framework.Func.GetResource("WidgetsContainer.PackLogSuccess", "导出日志成功").ToString() + Environment.NewLine + desktop_path + "\\" + I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_Logs_" + time + ".7z";
                            }
                            else
                            {
                                dialog.txtBlock1.Text = I4Framework.Func.GetResource("WidgetsContainer.PackLogFailed", "导出日志失败").ToString();
                            }
                            dialog.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                            if (Application.Current.MainWindow.IsLoaded)
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }
                            else
                            {
                                dialog.ShowInTaskbar = true;
                            }
                            Common.SetAllWindowTopmostStatus(false);
                            // ShowDialog blocks until the user closes the result dialog, so the
                            // topmost status of all windows is restored only afterwards.
                            dialog.ShowDialog();
                            Common.SetAllWindowTopmostStatus(true);

                            // Explorer is opened only after the dialog closes and only on success,
                            // because the archive exists only then.
                            if (ret)
                            {
                                //打开目录
                                var param = $"/select, \"" + desktop_path + "\\" + pack_file_name + "\"";
                                // The /select switch opens the desktop folder in Explorer with the
                                // archive highlighted.
                                Process.Start("explorer.exe", param);
                            }
                        }
                        catch (Exception ex_dialog)
                        {
                            CommonLogs.Error(this, ex_dialog);
                        }
                    }));
                    CommonLogs.Debug(this, "[PackLog] end");
                }));
                // PackLog returns once the thread starts, so the outer catch only covers creating
                // and starting the thread.
                thread1.Start();
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Handles framework messages by their Group name and ignores any other group. Any
        /// exception, including a null Group or a sender that is not a FrameworkElement, is logged
        /// rather than thrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Statistics are reported only for senders whose hash code is in
                // dict_hashCode_controlName, and -1 is passed as the first argument.
                if (Group.ToString() == "M2_WidgetStatistics")
                {
                    // The sender's hash code is the key shared with OnSendProfileData and
                    // dict_hashCode_controlName.
                    int child_hashcode = (sender as FrameworkElement).GetHashCode();
                    string child_profileData = MsgData.ToString();
                    string controlName;
                    if (dict_hashCode_controlName.TryGetValue(child_hashcode, out controlName))
                    {
                        SendProfileData(-1, controlName, child_hashcode, child_profileData);
                    }
                }
                else if (Group.ToString() == "M2_ReportMonitorMessage")
                {
                    // Alert messages are matched by exact text against the alerts already shown.
                    string msg = MsgData.ToString();
                    bool isExist = false;
                    //检查是否有重复的，有重复的就更新时间就行
                    foreach (ReportMonitorAlertItem child in stackPanel_reportMonitorAlert.Children)
                    {
                        // A duplicate only restarts its 3000 hide timer, so repeated messages keep
                        // a single alert visible instead of stacking copies.
                        if (child.text_msg.Text == msg)
                        {
                            isExist = true;
                            child.StartHideTimer(3000);
                            break;
                        }
                    }
                    //没有重复的则新加一条
                    if (!isExist)
                    {
                        ReportMonitorAlertItem item = new ReportMonitorAlertItem();
                        item.text_msg.Text = msg;
                        // A new alert is inserted at index 0, so the newest alert appears at the
                        // top of the panel.
                        stackPanel_reportMonitorAlert.Children.Insert(0, item);
                        item.StartHideTimer(3000);
                    }
                }
                else if (Group.ToString() == "M2_SaveReportMonitorAlertHistory")
                {
                    // Child windows return here, so only the main instance writes to the history
                    // file.
                    if (isChildWindow)
                        return;     //子窗口不执行下以下代码

                    string msg = MsgData.ToString();
                    // The append flag adds one line per message to ReportMonitorAlertHistoryFile
                    // and keeps the earlier history.
                    using (StreamWriter writer = new StreamWriter(ReportMonitorAlertHistoryFile, true))
                    {
                        writer.WriteLine(msg);
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Logs the file version of every .dll and .exe in the app root, Modules and Widgets
        /// folders on a worker thread. Subfolders are not scanned.
        /// </summary>
        private void ScanDlls()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    List<string> lstFolder = new List<string>();
                    // AppRootPath is expected to end with a separator, because the other two
                    // folders are appended to it directly.
                    lstFolder.Add($"{I4Framework.Prop.AppRootPath}");
                    lstFolder.Add($"{I4Framework.Prop.AppRootPath}Modules");
                    lstFolder.Add($"{I4Framework.Prop.AppRootPath}Widgets");
                    foreach (var folder in lstFolder)
                    {
                        if (Directory.Exists(folder))
                        {
                            // The extension test lowercases the full path first, so DLL and EXE in
                            // any case match.
                            List<string> lstFiles = Directory.GetFiles(folder, "*.*").Where<string>((string file) => { return file.ToLower().EndsWith("dll") || file.ToLower().EndsWith("exe"); }).ToList<string>();
                            foreach (string file in lstFiles)
                            {
                                FileInfo fi = new FileInfo(file);
                                // A file without version information gives a null FileVersion,
                                // which concatenates as empty text after the "v".
                                FileVersionInfo version = FileVersionInfo.GetVersionInfo(file);
                                CommonLogs.Debug(this, "[ScanDlls] " + fi.FullName + " v" + version.FileVersion);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }));
            thread.Start();
        }

        /// <summary>
        /// Forwards a profile request carried as a Tuple&lt;int, int&gt;. Item1 is passed through
        /// as the first argument and Item2 is the control hash code; any other object is ignored.
        /// </summary>
        private void OnSendProfileData(object obj)
        {
            Tuple<int, int> data = obj as Tuple<int, int>;
            if (data != null)
            {
                string controlName = "";
                // Unlike the statistics path in OnFrameworkMessageEx, an unknown hash code is
                // still reported, with an empty control name.
                if (dict_hashCode_controlName.ContainsKey(data.Item2))
                {
                    controlName = dict_hashCode_controlName[data.Item2];
                }
                // Example: Tuple(5, 12345) with no mapping for 12345 calls SendProfileData(5, "",
                // 12345, "").
                SendProfileData(data.Item1, controlName, data.Item2, "");
            }

        }
    }
}
