/*
 * Settings-panel handlers for system and cache options. Each option row works the same way:
 * clicking the grid row flips its checkbox in code and then calls the checkbox's Click handler by
 * hand, and that handler persists a "1"/"0" flag. Changing the history cache folder runs a longer
 * chain. The user picks a folder, a test file proves it is writable, the current data size and
 * free space are compared, a confirmation dialog is shown, and then MoveDBFiles stops
 * TickDownloader and hands off to CopyFolderContents. There, a worker thread copies files while a
 * UI DispatcherTimer polls a shared counter and the abort field flag_abort_db_move. When every
 * file is counted, the new path is saved and the app relaunches. The password entries route to a
 * web page, the in-app password dialog or Common.ChangePwd, depending on login and region flags.
 */
using TCoreAPI;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Forms;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Stores "1" or "0" under NoScreenSaver and then calls SetNoSystemSuspend. The property
        /// write comes first, so the new value is already stored when that call runs.
        /// </summary>
        private void checkBox_noScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Casting a null IsChecked (a three-state checkbox left indeterminate) to bool
                // throws InvalidOperationException. The catch below logs it and nothing is saved.
                if ((bool)checkBox_noScreenSaver.IsChecked)
                {
                    Func.SetAppCommonProperty("NoScreenSaver", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("NoScreenSaver", "0");
                }

                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Setting IsChecked from code does not raise the WPF Click event, so after flipping the
        /// box this row calls the Click handler itself to persist the change.
        /// </summary>
        private void grid_noScreenSaver_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox_noScreenSaver.IsChecked)
                {
                    checkBox_noScreenSaver.IsChecked = false;
                }
                else
                {
                    checkBox_noScreenSaver.IsChecked = true;
                }

                // The handler reads only the checkbox state, so null sender and args are enough.
                checkBox_noScreenSaver_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Same pattern as the screen-saver option, but under the NoSuspend key. Both options end
        /// in SetNoSystemSuspend.
        /// </summary>
        private void checkBox_noSuspend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((bool)checkBox_noSuspend.IsChecked)
                {
                    Func.SetAppCommonProperty("NoSuspend", "1");
                }
                else
                {
                    Func.SetAppCommonProperty("NoSuspend", "0");
                }

                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Flips checkBox_noSuspend and replays its Click handler, because a change made in code
        /// raises no Click.
        /// </summary>
        private void grid_noSuspend_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox_noSuspend.IsChecked)
                {
                    checkBox_noSuspend.IsChecked = false;
                }
                else
                {
                    checkBox_noSuspend.IsChecked = true;
                }

                checkBox_noSuspend_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }        
        
        /// <summary>
        /// The up-down value is in seconds; it is stored in milliseconds and clamped to at least
        /// one second. Example: 5 gives 5000, and 0 or -3 gives 1000. A null Value makes .Value
        /// throw, and the catch logs it without saving anything.
        /// </summary>
        private void intUpDown_messageDuration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int val = this.intUpDown_messageDuration.Value.Value;
                if (val < 1)
                {
                    val = 1;
                }

                // The same millisecond value goes into the static MainContent field, for immediate
                // use, and into the common property, so it persists.
                MainContent.SystemTrayMessageTimeout = val * 1000;
                Func.SetAppCommonProperty("SystemTrayMessageTimeout", MainContent.SystemTrayMessageTimeout.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Flips checkBox2 and then runs checkBox2_Click with null arguments, following the row
        /// pattern above.
        /// </summary>
        private void grid_updateBeta_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox2.IsChecked)
                {
                    checkBox2.IsChecked = false;
                }
                else
                {
                    checkBox2.IsChecked = true;
                }

                checkBox2_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Flips checkBox21 and replays checkBox21_Click.
        /// </summary>
        private void grid_systemUpdateNotify_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox21.IsChecked)
                {
                    checkBox21.IsChecked = false;
                }
                else
                {
                    checkBox21.IsChecked = true;
                }

                checkBox21_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Flips checkBox11 and replays checkBox11_Click.
        /// </summary>
        private void grid_appUpdateNotify_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox11.IsChecked)
                {
                    checkBox11.IsChecked = false;
                }
                else
                {
                    checkBox11.IsChecked = true;
                }

                checkBox11_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Flips checkBox_saveid and then runs checkBox_savepwd_Click, the same handler the
        /// password row below calls.
        /// </summary>
        private void Grid_rememberID_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox_saveid.IsChecked)
                {
                    checkBox_saveid.IsChecked = false;
                }
                else
                {
                    checkBox_saveid.IsChecked = true;
                }

                checkBox_savepwd_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Flips checkBox_savepwd and replays checkBox_savepwd_Click.
        /// </summary>
        private void grid_rememberPwd_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox_savepwd.IsChecked)
                {
                    checkBox_savepwd.IsChecked = false;
                }
                else
                {
                    checkBox_savepwd.IsChecked = true;
                }

                checkBox_savepwd_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlike the other rows, this one flips the model value Common.loginData.ForceLogin
        /// directly rather than a checkbox. checkBox_forceLogin_Click then writes that value out.
        /// </summary>
        private void Grid_forceLogin_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Common.loginData.ForceLogin = !Common.loginData.ForceLogin;

                checkBox_forceLogin_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes ForceLogin as "1" or "0" into the AppManager section of UserSetting.ini as UTF-8.
        /// Any failure is swallowed without logging, unlike the other handlers here.
        /// </summary>
        private void checkBox_forceLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The file name is appended with no separator, so AppRootPath must already end
                // with one.
                string path = Prop.AppRootPath + "UserSetting.ini";
                if (Common.loginData.ForceLogin)
                {
                    Util.WriteString("AppManager", "ForceLogin", "1", path, "utf-8");
                }
                else
                {
                    Util.WriteString("AppManager", "ForceLogin", "0", path, "utf-8");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Flips checkBox_autoRunMC and replays CheckBox_autoRunMC_Click.
        /// </summary>
        private void grid_autoRunMC_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox_autoRunMC.IsChecked)
                {
                    checkBox_autoRunMC.IsChecked = false;
                }
                else
                {
                    checkBox_autoRunMC.IsChecked = true;
                }

                CheckBox_autoRunMC_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Flips checkBox_autologin and replays checkBox_autologin_Click.
        /// </summary>
        private void grid_autoLogin_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if ((bool)checkBox_autologin.IsChecked)
                {
                    checkBox_autologin.IsChecked = false;
                }
                else
                {
                    checkBox_autologin.IsChecked = true;
                }

                checkBox_autologin_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Row clicks for the three clear actions forward to the button handlers with null
        /// arguments and have no try/catch of their own.
        /// </summary>
        private void grid_clearMC_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btn_clearMC_Click(null, null);
        }        
        
        private void grid_clearUserData_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btn_clearUserData_Click(null, null);
        }

        private void grid_clearData_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btn_clearData_Click(null, null);
        }

        /// <summary>
        /// There is no try/catch here, so an indeterminate checkbox or an exception from the
        /// handler propagates out of the mouse event.
        /// </summary>
        private void Grid_autoTimeRevise_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((bool)checkBox_autoTimeRevise.IsChecked)
            {
                checkBox_autoTimeRevise.IsChecked = false;
            }
            else
            {
                checkBox_autoTimeRevise.IsChecked = true;
            }

            CheckBox_autoTimeRevise_Click(null, null);
        }

        /// <summary>
        /// Relocates the history cache. The steps run in order: pick a folder, return if it is the
        /// same directory, prove it is writable, check free space against the current data size,
        /// ask for confirmation, then move. Each failed check shows its DialogWindow and returns
        /// without changing anything.
        /// </summary>
        private void Grid_cachePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    // The current folder is preselected only when it is set and still exists;
                    // otherwise the dialog opens at its default.
                    if (MainContent.History_DataPath != null && System.IO.Directory.Exists(MainContent.History_DataPath))
                    {
                        dialog.SelectedPath = MainContent.History_DataPath;
                    }
                    var result = dialog.ShowDialog();
                    // Both OK and Yes count as acceptance.
                    if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
                    {
                        string sourcePath = dialog.SelectedPath;
                        // A null History_DataPath makes this constructor throw, and the outer
                        // catch logs it. Comparing FullName lets two spellings of the same
                        // absolute path count as equal.
                        System.IO.DirectoryInfo oldPath = new System.IO.DirectoryInfo(MainContent.History_DataPath);
                        System.IO.DirectoryInfo newPath = new System.IO.DirectoryInfo(sourcePath);
                        if (oldPath.FullName == newPath.FullName)
                        {
                            return;
                        }

                        // Write probe: creates a GUID-named file so it cannot clash with existing
                        // files, closes it, checks it exists and deletes it. Any exception, such
                        // as access denied, leaves write_ok false.
                        bool write_ok = false;
                        try
                        {
                            var tmp_file = System.Guid.NewGuid().ToString();
                            var path = sourcePath + "\\tcore_test_file_" + tmp_file + ".txt";
                            System.IO.StreamWriter sw = new System.IO.StreamWriter(path);
                            string content = "";
                            sw.WriteLine(content);
                            sw.Close();
                            if (System.IO.File.Exists(path))
                            {
                                write_ok = true;
                                System.IO.File.Delete(path);
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        if (!write_ok)
                        {
                            // Owner setup used for every dialog in this file. The owner is set
                            // only when the parent window is loaded, and postfix "4" forces screen
                            // centering. If GetWindow returns null, reading IsLoaded throws, and
                            // the catch centers the dialog and puts it in the taskbar so the modal
                            // window can still be found.
                            var win = new DialogWindow(80, true);

                            try
                            {
                                Window parentWindow = Window.GetWindow(this);
                                if (parentWindow.IsLoaded == true)
                                {
                                    win.Owner = parentWindow;
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                            }

                            win.ShowDialog();

                            return;
                        }
                            
                        // From here on, the move is planned only if the chosen folder still
                        // exists.
                        if (System.IO.Directory.Exists(sourcePath))
                        {
                            // db_size is the byte total of the current cache tree, or 0 when the
                            // old folder is gone.
                            long db_size = 0;
                            if (System.IO.Directory.Exists(MainContent.History_DataPath))
                            {
                                db_size = DirSize(new System.IO.DirectoryInfo(MainContent.History_DataPath));
                            }
                            // The drive root is built from the first character, for example
                            // "E:\Cache" gives "E:\", the form DriveInfo.Name uses. A UNC path
                            // gives "\:\", which matches no drive, so GetTotalFreeSpace returns
                            // -1.
                            string drive = sourcePath.Substring(0, 1) + @":\";
                            long free_space = (long)GetTotalFreeSpace(drive);

                            Trace.WriteLine("db_size=" + db_size.ToString());
                            Trace.WriteLine("drive=" + drive);
                            Trace.WriteLine("free_space=" + free_space.ToString());

                            // Dialog 81 is shown and the move is refused when the existing data
                            // would not fit in the target drive's free space.
                            if (db_size > free_space)
                            {
                                var win = new DialogWindow(81, true);

                                try
                                {
                                    Window parentWindow = Window.GetWindow(this);
                                    if (parentWindow.IsLoaded == true)
                                    {
                                        win.Owner = parentWindow;
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }

                                win.ShowDialog();

                                return;
                            }

                            // The threshold is in GiB, and integer division truncates. Example:
                            // 29.9 GiB free becomes 29, which is below 30, so warning dialog 82
                            // appears. 30 GiB or more takes the plain confirmation dialog 79.
                            // Either path moves the files only when the dialog returns true.
                            int MAX_DB_SIZE = 30;
                            if ((free_space/1024/1024/1024) < MAX_DB_SIZE)
                            {
                                var win = new DialogWindow(82, true);

                                try
                                {
                                    // The [SIZE] placeholder in the dialog text is replaced with
                                    // the threshold before the dialog is shown.
                                    win.text3.Text = win.text3.Text.Replace("[SIZE]", MAX_DB_SIZE.ToString());
                                    
                                    Window parentWindow = Window.GetWindow(this);
                                    if (parentWindow.IsLoaded == true)
                                    {
                                        win.Owner = parentWindow;
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }

                                win.ShowDialog();

                                // A null or false DialogResult leaves the data where it is.
                                if (win.DialogResult.HasValue)
                                {
                                    if (win.DialogResult.Value)
                                    {
                                        MoveDBFiles(sourcePath);
                                    }
                                }
                            }
                            else
                            {
                                var win = new DialogWindow(79, true);

                                try
                                {
                                    Window parentWindow = Window.GetWindow(this);
                                    if (parentWindow.IsLoaded == true)
                                    {
                                        win.Owner = parentWindow;
                                    }

                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }

                                win.ShowDialog();

                                if (win.DialogResult.HasValue)
                                {
                                    if (win.DialogResult.Value)
                                    {
                                        MoveDBFiles(sourcePath);
                                    }
                                }
                            }                  
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prepares and starts the move. It publishes HISTORYCACHE_STATUS with lParam 0, stops any
        /// TickDownloader instances, and then picks the copy mode from the drive letters: mode 2
        /// for the same drive and mode 1 for different drives.
        /// </summary>
        private void MoveDBFiles(string path)
        {
            try
            {
                MainContent.memberAPI.TopicPublish("HISTORYCACHE_STATUS", 0, "", "");
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[MoveDBFiles] TopicPublish strTopic=HISTORYCACHE_STATUS lParam=0");

                // TickDownloader 如果啟動需先關閉他
                KillTickDownloader();


                // Only the first character of each path is compared, after upper-casing, so "d:\x"
                // and "D:\y" count as the same drive.
                string old_drive = (MainContent.History_DataPath).Substring(0, 1).ToUpper();
                string new_drive = path.Substring(0, 1).ToUpper();
                if (old_drive == new_drive)
                {
                    // 同一磁區則以複製再刪除實現抓貼
                    CopyFolderContents(MainContent.History_DataPath, path, 2);
                }
                else
                {
                    // 不同磁區則以複製實現抓貼
                    CopyFolderContents(MainContent.History_DataPath, path, 1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>    
        /// Copy all files of a directory to another directory.    
        /// </summary>    
        /// <param name="sourceFolder">Path of folder to copy from.</param>    
        /// <param name="destinationFolder">Path to folder to copy to.</param>    
        /// <returns>Whether succeeded or not.</returns>    
        private bool CopyFolderContents(string sourceFolder, string destinationFolder, int mode)
        {
            // flag is returned as soon as the worker thread has been started. A per-file failure
            // sets it only later, on that thread, so the return value reflects setup errors only.
            bool flag = true;
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[CopyFolderContents] sourceFolder=" + sourceFolder + " destinationFolder=" + destinationFolder + " mode=" + mode.ToString());

                // 統計檔案數量
                int copy_count = 0;
                // copy_count and copy_total are captured by both the timer lambda and the thread
                // lambda. The thread increments copy_count and the UI timer reads it. copy_total
                // counts every file in all subfolders.
                int copy_total = 0;

                if (System.IO.Directory.Exists(sourceFolder))
                {
                    // The directory tree is recreated before any file copies. Destination paths
                    // come from a textual Replace of the sourceFolder text inside each path.
                    copy_total = System.IO.Directory.GetFiles(sourceFolder, "*", System.IO.SearchOption.AllDirectories).Length;

                    //Copy all the subdirectories
                    string[] folders = System.IO.Directory.GetDirectories(sourceFolder, "*", System.IO.SearchOption.AllDirectories);
                    foreach (string folder in folders)
                    {
                        System.IO.Directory.CreateDirectory(folder.Replace(sourceFolder, destinationFolder));
                    }
                }

                // flag_abort_db_move is shared with the worker thread. It is reset here so an
                // abort from an earlier run does not stop this one.
                flag_abort_db_move = false;
                // With zero files, no progress window or timer is created, so nothing saves the
                // new path or relaunches. The thread still starts but finds nothing to copy.
                if (copy_total > 0)
                {
                    // 開啟進度視窗
                    var win = new DialogWindow(83, true, "", mode.ToString());

                    try
                    {
                        Window parentWindow = Window.GetWindow(this);
                        if (parentWindow.IsLoaded == true)
                        {
                            win.Owner = parentWindow;
                        }

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                    }

                    // Progress starts at 0 of copy_total. The text comes from resource APPM.k99050
                    // with [COUNT] and [TOTAL] substituted, for example "0" and "1200".
                    win.dialogData.ProgressTotal = copy_total;
                    win.dialogData.ProgressValue = 0;
                    win.text2.Text = Func.GetResource("APPM.k99050", "").ToString().Replace("[COUNT]", copy_count.ToString()).Replace("[TOTAL]", copy_total.ToString());

                    // 進度計時器
                    copy_count = 0;
                    // The timer runs on the UI dispatcher every 100 ms. Setting IsEnabled to true
                    // already starts it.
                    DispatcherTimer progressTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(0.1),
                        IsEnabled = true
                    };
                    // Each tick first refreshes the progress display. A DialogResult of true means
                    // the user cancelled: the worker is told to stop and the timer ends. With no
                    // DialogResult, finishing is detected when copy_count reaches copy_total. A
                    // DialogResult of false matches neither branch, so the timer keeps running.
                    progressTimer.Tick += (s, e) =>
                    {
                        // 更新進度到視窗
                        try
                        {
                            // The Tick handler already runs on the UI thread, so this Invoke runs
                            // the update synchronously.
                            Dispatcher.Invoke(() =>
                            {
                                win.dialogData.ProgressValue = copy_count;
                                win.text2.Text = Func.GetResource("APPM.k99050", "").ToString().Replace("[COUNT]", copy_count.ToString()).Replace("[TOTAL]", copy_total.ToString());
                            });
                        }
                        catch (Exception ex)
                        {
                        }

                        if (win.DialogResult.HasValue)
                        {
                            if (win.DialogResult.Value)
                            {
                                // 停止複製
                                flag_abort_db_move = true;

                                // 停止計時器
                                progressTimer.Stop();
                            }
                        }
                        else if (copy_count >= copy_total)
                        {
                            // The completion check is reached even when some files failed, because
                            // copy_count grows after every attempt, successful or not. The yes/no
                            // tray message's callback writes History_DataPath into
                            // GlobalProperties.ini and relaunches.
                            Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[CopyFolderContents] copy_count=" + copy_count.ToString() + " copy_total=" + copy_total.ToString());

                            // 停止計時器
                            progressTimer.Stop();

                            // 檔案複製完畢
                            MainContent.SystemTrayMessageYesOrNo(Func.GetResource("APPM.k370", this), Func.GetResource("APPM.set.k910", this), "Yes", delegate()
                            {
                                // 微群重新啟動
                                Func.SaveIniFile(Prop.AppUsersRootPath + "APPPath\\SystemManager\\GlobalProperties.ini", "History_DataPath", destinationFolder);
                                // RebootFlag is cleared before AppRelaunch. The new path has
                                // already been written to the ini file by this point.
                                MainContent.RebootFlag = false;
                                MainContent.AppRelaunch();
                            });
                            // The progress window is closed immediately; the relaunch waits for
                            // the user to answer the tray message.
                            win.CloseDialog();
                        }
                    };
                    progressTimer.Start();

                    // 顯示進度視窗
                    win.Show();

                    // 鎖進度視窗
                    grid_cachePath.IsEnabled = false;
                }
                                
                // The worker thread lists the files again and processes them one at a time. It
                // checks the abort flag before each file, so a cancel stops at a file boundary.
                // Threads created this way are foreground threads by default, so the process stays
                // alive until the loop ends.
                Thread MoveDataThread = new Thread(() =>
                {
                    // 檔案複製
                    if (System.IO.Directory.Exists(sourceFolder))
                    {
                        //Copy all the files
                        string[] files = System.IO.Directory.GetFiles(sourceFolder, "*", System.IO.SearchOption.AllDirectories);
                        foreach (string file in files)
                        {
                            if (flag_abort_db_move)
                            {
                                break;
                            }

                            DateTime dtStart = DateTime.UtcNow;

                            try
                            {
                                // Modes 1 and 2 both copy, overwriting any existing file, and then
                                // delete the source, so both are moves. Mode 2 also confirms the
                                // destination file exists before the delete and throws otherwise,
                                // which keeps the source. Mode 9 only copies, and any other mode
                                // does nothing per file.
                                if (mode == 1 || mode == 2)
                                {
                                    // 抓貼模式
                                    System.IO.File.Copy(file, file.Replace(sourceFolder, destinationFolder), true);
                                    if (mode == 2)
                                    {
                                        if (!System.IO.File.Exists(file.Replace(sourceFolder, destinationFolder)))
                                        {
                                            throw new Exception("碟備份失敗");
                                        }
                                    }

                                    if (System.IO.File.Exists(file))
                                    {
                                        System.IO.File.Delete(file);
                                    }
                                }
                                else if (mode == 9)
                                {
                                    // 複製模式
                                    System.IO.File.Copy(file, file.Replace(sourceFolder, destinationFolder), true);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed file is logged and the loop continues with the next
                                // file instead of stopping.
                                flag = false;
                                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            copy_count++;
                            DateTime dtEnd = DateTime.UtcNow;
                            TimeSpan tsCost = dtEnd - dtStart;
                        }
                    }
                });

                MoveDataThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Finds every running process named TickDownloader, records its executable path in
        /// tick_downloader_exe_path for StartTickDownloader, then kills each one and waits for it
        /// to exit. WMI supplies the path without touching Process.MainModule. The fallback loop
        /// uses MainModule, which can throw when the process bitness differs, and each such process
        /// is skipped in its own catch.
        /// </summary>
        private void KillTickDownloader()
        {
            try
            {
                List<Process> ProcessList = new List<Process>();

                // exception handler for 64/32 bit conflict
                try
                {
                    // Win32_Process is joined to Process.GetProcesses by id. WMI returns ProcessId
                    // as uint, hence the cast to uint before the cast to int.
                    using (var searcher = new System.Management.ManagementObjectSearcher
                       ("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    using (var results = searcher.Get())
                    {
                        var query =
                            from p in Process.GetProcesses()
                            join mo in results.Cast<System.Management.ManagementObject>()
                            on p.Id equals (int)(uint)mo["ProcessId"]
                            select new
                            {
                                Process = p,
                                Path = (string)mo["ExecutablePath"],
                                CommandLine = (string)mo["CommandLine"],
                            };

                        foreach (var item in query)
                        {
                            try
                            {
                                // ProcessName has no ".exe" suffix. When several instances run,
                                // the path of the last one matched is kept.
                                if (item.Process.ProcessName == "TickDownloader")
                                {
                                    ProcessList.Add(item.Process);

                                    tick_downloader_exe_path = item.Path;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);

                    // get all running process
                    foreach (Process proc in Process.GetProcesses())
                    {
                        try
                        {
                            if (proc.ProcessName == "TickDownloader")
                            {
                                ProcessList.Add(proc);
                                // MainModule.FileName can throw for a process it cannot open. The
                                // per-process catch skips that process, and if the throw happens
                                // after Add, it stays in the kill list.
                                tick_downloader_exe_path = proc.MainModule.FileName;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                #region kill all process
                List<Process> proc2 = ProcessList;
                if (proc2.Count > 0)
                {
                    foreach (Process item in proc2)
                    {
                        try
                        {                            
                            item.Kill();
                            // WaitForExit blocks until the process has ended, so the copy in
                            // MoveDBFiles starts only after every killed instance is gone.
                            item.WaitForExit();

                            Func.SystemLogger(I4Framework.Define.LogStatus.Info, System.Windows.Application.Current, "[KillTickDownloader] process is killed " + item.ProcessName);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Error, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Restarts TickDownloader from the path recorded at kill time, hidden and with no window.
        /// An empty path means nothing was killed, so nothing is started.
        /// </summary>
        private void StartTickDownloader()
        {
            try
            {
                if (tick_downloader_exe_path != "")
                {
                    System.IO.DirectoryInfo oldPath = new System.IO.DirectoryInfo(Prop.AppUsersRootPath);
                    // The argument file tick_download.txt is taken from the parent directory of
                    // AppUsersRootPath.
                    string filename = oldPath.Parent.FullName + @"\tick_download.txt";

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    System.IO.FileInfo fInfo = new System.IO.FileInfo(tick_downloader_exe_path);
                    startInfo.WorkingDirectory = fInfo.DirectoryName;
                    startInfo.FileName = tick_downloader_exe_path;
                    int tickDownloadOverwrite = 0;
                    // Builds, for example, file|display "C:\Users\tick_download.txt&0". The
                    // trailing 0 is the overwrite value, fixed here.
                    startInfo.Arguments = "file|display \"" + filename + "&" + tickDownloadOverwrite.ToString() + "\"";
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[StartTickDownloader] TickDownloader.exe Arguments=" + startInfo.Arguments);

                    // CreateNoWindow takes effect only when UseShellExecute is false.
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;
                    Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[StartTickDownloader] Process.Start Verb=" + startInfo.Verb + " Arguments=" + startInfo.Arguments);

                    Process.Start(startInfo);

                    // The path is cleared after launch, so a second call starts nothing until
                    // KillTickDownloader records a path again.
                    tick_downloader_exe_path = "";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recursively sums the file lengths in bytes. Example: two files of 10 and 20 bytes plus a
        /// subfolder holding 5 gives 35. An exception in one directory, such as access denied, ends
        /// that directory's sum early and returns a partial total.
        /// </summary>
        public static long DirSize(System.IO.DirectoryInfo d)
        {
            long Size = 0;
            try
            {
                System.IO.FileInfo[] fis = d.GetFiles();
                foreach (System.IO.FileInfo fi in fis)
                {
                    Size += fi.Length;
                }

                System.IO.DirectoryInfo[] dis = d.GetDirectories();
                foreach (System.IO.DirectoryInfo di in dis)
                {
                    Size += DirSize(di);
                }
            }
            catch (Exception ex)
            {
            }

            return Size;
        }

        /// <summary>
        /// Returns the free bytes of the ready drive whose Name equals driveName exactly, for
        /// example "C:\". The comparison is case-sensitive, and -1 comes back when no ready drive
        /// matches.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        private void grid_changePassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangeUserPassword();
        }
        private void grid_changePassword2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangeLoginPassword();
        }
        /// <summary>
        /// Opens the web page whose address is stored under ChangeLoginPasswordUrl, owned by this
        /// control's window. An unset key passes the empty default through unchanged.
        /// </summary>
        public void ChangeLoginPassword()
        {
            Logger.Debug(this, "[ChangeLoginPassword] start");

            try
            {
                string urlPath = Func.GetAppGlobalPermanentData("ChangeLoginPasswordUrl", "");
                MainContent.self.ShowWebPage(Window.GetWindow(this), urlPath, false, true);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }        
        
        /// <summary>
        /// Picks how the password is changed. LoginMCPRO 2 uses Common.ChangePwd. IsTW with an
        /// "IBFF" system name opens the ChangePwdUrl page, only if that URL is non-empty. A
        /// non-empty LoginWindowKey, or IsTW alone, shows the in-app dialog. Anything else falls
        /// back to Common.ChangePwd.
        /// </summary>
        public void ChangeUserPassword()
        {
            Logger.Debug(this, "[ChangeUserPassword] start");

            try
            {
                Logger.Debug(this, "[ChangeUserPassword] Common.LoginMCPRO=" + Common.LoginMCPRO.ToString());

                if(Common.LoginMCPRO == 2)
                {
                    Common.ChangePwd();
                } else
                {
                    string key = Func.GetAppGlobalPermanentData("LoginWindowKey", "");
                    Logger.Debug(this, "[ChangeUserPassword] LoginWindowKey=" + key + " Common.IsTW=" + Common.IsTW.ToString());

                    if (Common.IsTW && MainContent.TCSystemName.Contains("IBFF"))
                    {
                        string urlPath = Func.GetAppGlobalPermanentData("ChangePwdUrl", "");
                        if (!string.IsNullOrEmpty(urlPath))
                        {
                            MainContent.self.ShowWebPage(null, urlPath, false, true);
                        }
                    }
                    else if (key != "" || Common.IsTW)
                    {
                        // The main window is grayed before the modal dialog. It is un-grayed only
                        // when the dialog returns with a DialogResult value.
                        MainContent.GrayWindow(true);
                        var win = new DialogWindow_ChangePassword(1, false);

                        // The account is built as broker-id. loginType 0 takes the id from
                        // MainContent.login_id, and other types use Common.id.
                        if (Common.loginType == 0)
                        { 
                            win.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id;
                        }
                        else
                        {
                            win.m_broker_account = Common.TradeBrokerID + "-" + Common.id;
                        }

                        win.Title = Func.GetResource("APPM.k1910", "Change Password").ToString(); // 變更密碼
                        // For IsTW, the log line gets a copy of the account with the id passed
                        // through Util.MaskID, while the dialog still gets the full account. Other
                        // regions log win.m_broker_account as is.
                        if (Common.IsTW)
                        {
                            string maskAccount = "";
                            if (Common.loginType == 0)
                            {
                                maskAccount = Common.TradeBrokerID + "-" + Util.MaskID(MainContent.login_id);
                            }
                            else
                            {
                                maskAccount = Common.TradeBrokerID + "-" + Util.MaskID(Common.id);
                            }
                            Logger.Debug(this, "[ChangeUserPassword] show DialogWindow_ChangePassword m_broker_account=" + maskAccount);
                        }
                        else
                        {
                            Logger.Debug(this, "[ChangeUserPassword] show DialogWindow_ChangePassword m_broker_account=" + win.m_broker_account);
                        }
                        win.ShowDialog();

                        if (win.DialogResult.HasValue)
                        {
                            MainContent.GrayWindow(false);
                        }
                    }
                    else
                    {
                        Logger.Debug(this, "[ChangeUserPassword] call ChangePwd");

                        Common.ChangePwd();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
