/*
 * Manages the layout files and the settings tabs of controller programs, and reacts to download
 * and install events. Restoring asks for confirmation, then deletes UserSetting.ini and copies the
 * layout template over the user layout. It also resets listed common properties to their defaults,
 * deletes every trade-alert and order-security entry except those keyed "ALL", signals the rest of
 * the program and restarts. Importing and exporting copy AppLayout_<name>.txt to or from a
 * user-chosen file; import then kills running apps and reloads the layout when a user is logged
 * in. AddSystemSetting builds page8 tabs from the folders under controllerPath, and
 * UpdateControllerList prunes them against list_controller. First-launch install handlers remove
 * the app from update_queue and advance it with CheckUpdateQueue2; normal install handlers launch
 * or un-gray, then rebuild the tabs.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的交互逻辑
    /// </summary>
    public partial class MainContent : UserControl
    {
        //  還原預設版型
        void RestoreDefaultSetting(string layoutName = "Default")
        {
            // The whole reset runs inside one try, so any exception is logged with its message and
            // stack trace and the reset simply stops where it failed.
            try
            {
                // The constructor arguments are passed as they stand; this dialog is the
                // confirmation, and nothing is reset unless it closes with a true result.
                DialogWindow dialogWindow = new DialogWindow(69, true, "", "", true);
                // Setting Owner can throw if the main window cannot serve as owner. The catch then
                // turns the dialog into a standalone window: centred, shown in the taskbar and
                // given its own title.
                try
                {
                    // An owner is set only when the main window is meant to be shown
                    // (DoNotShowMainWindow is not "1") and is already loaded; otherwise the dialog
                    // stays unowned.
                    if (DoNotShowMainWindow != "1")
                        if (Application.Current.MainWindow.IsLoaded == true)
                            dialogWindow.Owner = Application.Current.MainWindow;
                    // With MainWindowPostfix "4" the dialog opens centred on the screen instead of
                    // at its default position.
                    if (MainWindowPostfix == "4")
                        dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                catch (Exception e1)
                {
                    dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialogWindow.ShowInTaskbar = true;
                    // The title is the login window title resource (falling back to the App.Name
                    // resource), followed by a culture-specific postfix read from global permanent
                    // data, e.g. key "Postfix.<AppCulture>".
                    dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }
                // When Common.IsTW is true the dialog is kept above all other windows.
                if (Common.IsTW == true)
                    dialogWindow.Topmost = true;

                // ShowDialog blocks until the dialog closes. DialogResult stays null if the dialog
                // closes without a result, so only an explicit true answer leads to the reset.
                dialogWindow.ShowDialog();
                if (dialogWindow.DialogResult.HasValue == true)
                {
                    if (dialogWindow.DialogResult.Value == true)
                    {
                        //  清除UserSetting.ini
                        try
                        {
                            // File.Delete does not throw for a missing file, so a first reset is
                            // harmless. Other failures, such as a locked file, are logged and the
                            // reset carries on.
                            File.Delete(Prop.AppGlobalRootPath + "UserSetting.ini");
                        }
                        catch (Exception e1)
                        {
                            Logger.Exception(this, e1);
                        }

                        //  複製預設版型到自選
                        string sourceFileName = "";
                        // The template is named AppLayout_<layoutName>_Default.txt; for "Default"
                        // this is AppLayout_Default_Default.txt, copied over
                        // AppLayout_Default.txt. If there is no template, the user layout is left
                        // as it is.
                        sourceFileName = Prop.AppRootPath + "AppLayout_" + layoutName + "_Default.txt";
                        if (File.Exists(sourceFileName) == true)
                        {
                            string destFileName = "";
                            destFileName = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                            // The third argument true overwrites the existing user layout file.
                            File.Copy(sourceFileName, destFileName, true);
                            Func.SystemLogger(LogStatus.DEBUG, this, "[RestoreDefaultLayout] copy " + sourceFileName + " -> " + destFileName);
                        }

                        //  清除系統自訂的顯示資訊
                        string[] arr_removeDataKey = new string[]
                        {
                            //  自訂的字體大小
                            "FontSize"                          ,
                          //  是否檢查關閉APP的提示視窗
                            "CloseOption"                       ,
                          //  自訂的各種validate設定
                            "AlertMarketNoResponseTime"         ,
                            "AlertOrderNoResponseTime"          ,
                            "AlertMarketNoResponse"             ,
                            "AlertOrderSuccess"                 ,
                            "AlertOrderSuccessSound"            ,
                            "AlertOrderFail"                    ,
                            "AlertOrderFailSound"               ,
                            "AlertPartCum"                      ,
                            "AlertAllCum"                       ,
                            "AlertAllCumSound"                  ,
                            "AutoUpdateApp"                     ,
                          //  不允許螢幕保護和待機
                            "NoScreenSaver"                     ,
                            "NoSuspend"                         ,
                          //  系統通知保留時間(當關閉APP後，重開時顯示"按F2進入系統管理")
                            "SystemTrayMessageTimeout"          ,
                          //  系統及更新 - 當系統訊息與應用軟體發生不吻合時警示訊息
                            "SystemAlertMessage"                ,
                          //  新應用軟體發布時提示訊息通知
                            "NewAppAlertMessage"                ,
                          //  系統更新時提示訊息通知
                            "SystemUpdateAlertMessage"          ,
                          //  應用軟體更新時提示訊息通知
                            "AppUpdateAlertMessage"             ,
                          //  熱鍵設定
                            "LayoutHotKey"                      ,
                            //  Enable or disable the LayoutHotKey
                            "LayoutHotKeyEnable"                , 
                                
                            "AutoRun"                           ,
                            "BrokerMode"                        ,
                            "LockWorkStation"                   ,
                            "LockIdleTime"
                        };
                        // Each listed key is written back with its registered common default. A
                        // key whose default is null keeps its current value, so a key without a
                        // default is never blanked.
                        foreach (var key in arr_removeDataKey)
                        {
                            var defaultValue = Func.GetAppCommonDefaultProperty(key);
                            if (defaultValue != null)
                            {
                                string value = defaultValue.ToString();
                                Func.SetAppCommonProperty(key, value, false);
                            }
                        }

                        //  清除所有訂閱中的商品和帳號
                        foreach (var key in SystemManager.TradeAccount.dict_tradeAlertItem.Keys.ToList())
                        {
                            // First pass: for every account key, delete each trade-alert item
                            // except rows whose Symbol is "ALL". The account entries themselves
                            // stay until the second pass. The key list was copied with ToList so
                            // the dictionary can change during the loop.
                            foreach (var tradeAlertItem in SystemManager.TradeAccount.dict_tradeAlertItem[key])
                            {
                                if (tradeAlertItem.Symbol == "ALL")
                                    continue;
                                SystemManager.TradeAccount.self.DeleteTradeAlertItem(tradeAlertItem);
                                // Keeps the per-account symbol list in step with the deleted item.
                                // The symbol is removed only when both the account key and the
                                // symbol are present, so missing entries are skipped rather than
                                // raising an error.
                                if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) == true && SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Contains(tradeAlertItem.Symbol) == true)
                                {
                                    SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Remove(tradeAlertItem.Symbol);
                                }
                            }
                        }
                        // The same first pass for order-security items held in
                        // SystemManager.Setting. Their symbols are removed from the same
                        // trade-alert symbol dictionary used above, since both share account keys.
                        foreach (var key in SystemManager.Setting.dict_orderSecurityItem.Keys.ToList())
                        {
                            foreach (var orderSecurityItem in SystemManager.Setting.dict_orderSecurityItem[key])
                            {
                                if (orderSecurityItem.Symbol == "ALL")
                                    continue;
                                SystemManager.TradeAccount.self.DeleteOrderSecurity(orderSecurityItem);
                                if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) == true && SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Contains(orderSecurityItem.Symbol) == true)
                                {
                                    SystemManager.TradeAccount.dict_tradeAlertSymbolList[key].Remove(orderSecurityItem.Symbol);
                                }
                            }
                        }

                        // Second pass: drop every account entry except the one keyed "ALL".
                        // Because the keys were copied with ToList first, Remove inside the loop
                        // is allowed. Afterwards only an "ALL" entry can remain.
                        foreach (var key in SystemManager.TradeAccount.dict_tradeAlertItem.Keys.ToList())
                        {
                            if (key == "ALL")
                                continue;

                            // list_tradeAlertAccount is shared, so it is changed only under its
                            // own lock. The persisted TradeAlertAccount value is rewritten only
                            // when an account was actually removed. Example: with [A,B,C],
                            // removing B stores "A,C".
                            lock (SystemManager.TradeAccount.list_tradeAlertAccount)
                            {
                                if (SystemManager.TradeAccount.list_tradeAlertAccount.Contains(key) == true)
                                {
                                    SystemManager.TradeAccount.list_tradeAlertAccount.Remove(key);
                                    Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", SystemManager.TradeAccount.list_tradeAlertAccount));
                                }
                            }
                            // The "ALL"-symbol rows skipped in the first pass are deleted here
                            // too, before the item list is cleared and the key removed.
                            foreach (var tradeAlert in SystemManager.TradeAccount.dict_tradeAlertItem[key])
                            {
                                SystemManager.TradeAccount.self.DeleteTradeAlertItem(tradeAlert);
                            }
                            SystemManager.TradeAccount.dict_tradeAlertItem[key].Clear();
                            SystemManager.TradeAccount.dict_tradeAlertItem.Remove(key);
                            if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) == true)
                            {
                                SystemManager.TradeAccount.dict_tradeAlertSymbolList.Remove(key);
                            }
                        }
                        // The same account cleanup for order-security entries, using the same lock
                        // and the same persisted TradeAlertAccount list.
                        foreach (var key in SystemManager.Setting.dict_orderSecurityItem.Keys.ToList())
                        {
                            if (key == "ALL")
                                continue;

                            lock (SystemManager.TradeAccount.list_tradeAlertAccount)
                            {
                                if (SystemManager.TradeAccount.list_tradeAlertAccount.Contains(key) == true)
                                {
                                    SystemManager.TradeAccount.list_tradeAlertAccount.Remove(key);
                                    Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", SystemManager.TradeAccount.list_tradeAlertAccount));
                                }
                            }
                            foreach (var orderSecurity in SystemManager.Setting.dict_orderSecurityItem[key])
                            {
                                SystemManager.TradeAccount.self.DeleteOrderSecurity(orderSecurity);
                            }
                            SystemManager.Setting.dict_orderSecurityItem[key].Clear();
                            SystemManager.Setting.dict_orderSecurityItem.Remove(key);
                            if (SystemManager.TradeAccount.dict_tradeAlertSymbolList.ContainsKey(key) == true)
                            {
                                SystemManager.TradeAccount.dict_tradeAlertSymbolList.Remove(key);
                            }
                        }

                        // These signals go out only after the local dictionaries are cleared, so
                        // receivers drop their symbol and account items after the data has already
                        // been removed here.
                        Func.SendMessage(this, MessageType.Signal, null, "APPM_RemoveAllSymbolItem");
                        Func.SendMessage(this, MessageType.Signal, null, "APPM_RemoveAllAccountItem");

                        // The restart comes last so it starts from the layout file and properties
                        // just reset; the false argument is passed as it stands.
                        ReStartAppManager(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; a failed reset leaves every step that already
                // ran in effect.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        //  匯入版型
        void ImportLayout(string layoutName = "Default", string importFileName = "")
        {
            // Any exception during import is logged below and not rethrown.
            try
            {
                string sourceFileName = "";
                // With no file name given, the user picks a .txt file in a WinForms open dialog
                // starting in the Personal (Documents) folder. A file name from the caller skips
                // the dialog.
                if (string.IsNullOrEmpty(importFileName) == true)
                {
                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    openFileDialog.Filter = "Text file|*.txt";
                    openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    openFileDialog.Title = Func.GetResource("APPM.TW.k3201.03", "Import").ToString();

                    // Cancelling leaves sourceFileName empty, and the check below returns without
                    // changing anything.
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        sourceFileName = openFileDialog.FileName;
                    }
                }
                else
                {
                    sourceFileName = importFileName;
                }

                if (sourceFileName == "")
                    return;
                // A path that does not exist is silently ignored: no copy and no reload.
                if (File.Exists(sourceFileName) == true)
                {
                    string destFileName = "";
                    destFileName = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                    // Overwrites AppLayout_<layoutName>.txt, e.g. AppLayout_Default.txt. The
                    // _Default template is not touched, so a later restore can still return to it.
                    File.Copy(sourceFileName, destFileName, true);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[ImportLayout] copy " + sourceFileName + " -> " + destFileName);

                    Logger.Debug("MainContent", "call KillProcess 37");
                    // Running apps are killed after the copy so the imported layout can be loaded
                    // from scratch; the flags are passed as they stand.
                    KillProcess("Apps", false, false, false);
                    // The layout is reloaded only while a user is logged in (login_id not empty).
                    // run_as_appid is cleared first; otherwise the imported file is just left in
                    // place.
                    if (login_id != "")
                    {
                        run_as_appid = "";
                        LoadDefaultAppLayout();
                        Func.SystemLogger(LogStatus.DEBUG, this, "LoadDefaultAppLayout...........7");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        //  匯出版型
        void ExportLayout(string layoutName = "Default", string exportFileName = "")
        {
            // Any exception during export, including a failed copy, is logged below and not
            // rethrown.
            try
            {
                //  匯出之前先儲存Layout
                if (page9 != null)
                {
                    // When page9 exists, a worker thread publishes command 7 on the
                    // AppManager_Command topic, waits one second, then saves the layout named
                    // "Default". Join blocks the caller until that thread finishes, so the copy
                    // below reads the freshly saved file. Errors inside the thread are swallowed.
                    Thread t = new Thread(() =>
                    {
                        try
                        {
                            object param = "";
                            memberAPI.TopicPublish("AppManager_Command", 7, "", ref param);
                            Thread.Sleep(1000);
                            page9.SaveLayout("Default", false);
                        }
                        catch (Exception)
                        {
                        }
                    });
                    t.Start();
                    t.Join();
                }

                string destFileName = "";
                string sourceFileName = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
                // Without an export name, export happens only if the layout file exists. The save
                // dialog then starts in Personal with AppLayout_<layoutName>.txt as the proposed
                // name.
                if (string.IsNullOrEmpty(exportFileName))
                {
                    if (File.Exists(sourceFileName) == false)
                        return;
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Filter = "Text File|*.txt";
                    saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    saveFileDialog.FileName = "AppLayout_" + layoutName + ".txt";
                    //  "選擇你儲存檔案的路徑"
                    //  "Select where you want to save the file"
                    saveFileDialog.Title = Func.GetResource("APPM.TW.k3201.04", "Export").ToString();
                    // Cancelling or an empty name leaves destFileName empty, so the method returns
                    // before copying or showing the confirmation.
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (saveFileDialog.FileName != "")
                        {
                            destFileName = saveFileDialog.FileName;
                        }
                        else
                            return;
                    }
                }
                else
                {
                    // A caller-supplied destination is used directly. The source file is not
                    // checked on this path, so a missing source makes File.Copy throw, and the
                    // catch below logs it.
                    destFileName = exportFileName;
                }

                if (destFileName == "")
                    return;
                // Overwrites any existing file at the destination.
                File.Copy(sourceFileName, destFileName, true);
                Func.SystemLogger(LogStatus.DEBUG, this, "[ExportLayout] copy " + sourceFileName + " -> " + destFileName);

                //  於匯出檔案後提示
                var dialogWindow = new DialogWindow(68, true, "", "", true);
                // Same owner and centring fallback as the restore dialog. This dialog only
                // confirms the export, and its result is not read.
                try
                {
                    if (DoNotShowMainWindow != "1")
                        if (Application.Current.MainWindow.IsLoaded == true)
                            dialogWindow.Owner = Application.Current.MainWindow;
                    if (MainWindowPostfix == "4")
                        dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                catch (Exception e1)
                {
                    dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialogWindow.ShowInTaskbar = true;
                    dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }
                if (Common.IsTW == true)
                    dialogWindow.Topmost = true;
                // Shown modally after the copy; the method ends when the user closes it.
                dialogWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //  取得最新的控制程式列表
        void UpdateControllerList()
        {
            // Without the settings page there are no controller tabs to prune.
            if (page8 == null)
                return;
            // BeginInvoke queues the work on the UI thread and returns at once, because tab items
            // can only be changed there.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    // Tabs to remove are collected first and removed afterwards, because Items
                    // cannot change while being enumerated.
                    List<TabItem> arr_removedTabItem = new List<TabItem>();
                    foreach (TabItem tabItem in page8.tabControl.Items)
                    {
                        if (tabItem.Tag != null)
                        {
                            Hashtable hashItem = tabItem.Tag as Hashtable;
                            if (hashItem != null)
                            {
                                // A tab is removed when its APPID is no longer in list_controller.
                                // Tabs without a Hashtable tag are always kept.
                                if (list_controller.Contains<object>(hashItem["APPID"]) == false)
                                {
                                    arr_removedTabItem.Add(tabItem);
                                }
                            }
                        }
                    }
                    foreach (TabItem tabItem in arr_removedTabItem)
                    {
                        page8.tabControl.Items.Remove(tabItem);
                    }
                    // When pruning empties the tab control, btn11 is hidden. If the settings page
                    // is on screen at that moment, ShowPage(1, 1) moves away from the now empty
                    // page.
                    if (page8.tabControl.Items.Count == 0 && btn11.Visibility == Visibility.Visible)
                    {
                        btn11.Visibility = Visibility.Collapsed;
                        if (Context.Content == page8)
                        {
                            ShowPage(1, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// A normal update failed: this only un-grays the main window, on the UI thread.
        /// </summary>
        private void downloadingWindow_OnFailedEvent(object sender, EventArgs e) //-->一般更新失败
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    GrayWindow(false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        /// <summary>
        /// A first-launch update failed: the app is dropped from update_queue and the queue moves
        /// on, exactly as after a successful install, so one failure does not stall the rest.
        /// </summary>
        private void downloadingWindow_OnFailedEvent2(object sender, EventArgs e) //-->第一次启动时更新失败
        {
            try
            {
                APPManager.Download.DownloadingApp downloadingApp = sender as APPManager.Download.DownloadingApp;
                if (downloadingApp != null)
                {
                    // Contains is checked before Remove. If the sender is not a DownloadingApp,
                    // the queue is left unchanged but is still advanced below.
                    if (update_queue.Contains(downloadingApp.appId))
                        update_queue.Remove(downloadingApp.appId);
                }
            }
            catch (Exception ex)
            {
            }

            // The call sits outside the try, so the queue advances even if removing the entry
            // threw.
            Logger.Debug(this, "CheckUpdateQueue2.............2");
            CheckUpdateQueue2();
        }
        /// <summary>
        /// Nothing happens when a normal download finishes; the follow-up work is done on install
        /// completion.
        /// </summary>
        private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e) //-->一般更新下載完畢
        {

        }
        /// <summary>
        /// Nothing happens when a first-launch download finishes; the queue advances in the failure
        /// and install-completed handlers.
        /// </summary>
        private void downloadingWindow_OnDownloadCompletedEvent2(object sender, EventArgs e) //-->第一次启动时更新下載完畢
        {

        }
        /// <summary>
        /// After a normal install, an app waiting in hash_waitToExec_app is launched with a LoadApp
        /// signal. Otherwise, or if the sender is not a DownloadingApp, the main window is
        /// un-grayed on the UI thread.
        /// </summary>
        private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e) //-->一般更新安装完畢
        {
            APPManager.Download.DownloadingApp downloadingApp = sender as APPManager.Download.DownloadingApp;
            if (downloadingApp != null)
            {
                if (hash_waitToExec_app.ContainsKey(downloadingApp.appId))
                {
                    Func.SendMessage(this, MessageType.Signal, downloadingApp.appId, "LoadApp");
                }
                else
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                    {
                        try
                        {
                            GrayWindow(false);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    try
                    {
                        GrayWindow(false);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }

            // Runs in every case, so a newly installed controller gets its settings tab. The
            // rebuild itself is queued on the UI thread.
            AddSystemSetting();
        }
        /// <summary>
        /// After a first-launch install, the app leaves update_queue and CheckUpdateQueue2
        /// continues with the next queued item.
        /// </summary>
        private void downloadingWindow_OnInstalledCompletedEvent2(object sender, EventArgs e) //-->第一次启动时更新安装完畢
        {
            try
            {
                APPManager.Download.DownloadingApp downloadingApp = sender as APPManager.Download.DownloadingApp;
                if (downloadingApp != null)
                {
                    if (update_queue.Contains(downloadingApp.appId))
                        update_queue.Remove(downloadingApp.appId);
                }
            }
            catch (Exception ex)
            {
            }

            Logger.Debug(this, "CheckUpdateQueue2.............3");
            CheckUpdateQueue2();
        }

        private void AddSystemSetting()
        {
            // This runs on the UI thread because it creates tab items. Tabs already shown for a
            // controller are replaced by the ones built here. An empty AppCulture value adds no tab at all.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    // The AppCulture value names a subfolder inside each controller folder, e.g.
                    // controllerPath\<APPID>\<culture>\info.xml.
                    string appCulturePostfix = Func.GetAppGlobalPermanentData("AppCulture", "", false);

                    DirectoryInfo di = new DirectoryInfo(controllerPath);
                    // Each subdirectory of controllerPath is one controller, and its folder name
                    // is the APPID. Each folder has its own try, so one bad folder is logged and
                    // the others are still processed.
                    foreach (var fi in di.GetDirectories())
                    {
                        try
                        {
                            if (appCulturePostfix != "" && Directory.Exists(fi.FullName + @"\" + appCulturePostfix) == true)
                            {
                                //  載入Setting視窗
                                var appInfo = Download.AppInfo.GetAppInfoMap(fi.FullName + @"\" + appCulturePostfix + @"\info.xml", this);
                                // info.xml must provide NAME and COMPONENT. They are
                                // comma-separated lists matched by index: NAME "A,B" with
                                // COMPONENT "NS.CA,NS.CB" gives two tabs. A shorter COMPONENT list
                                // throws at the missing index, and the rest of that folder is
                                // skipped.
                                if (appInfo != null && appInfo.ContainsKey("NAME") && appInfo.ContainsKey("COMPONENT"))
                                {
                                    List<TabItem> arr_oldTabItem = new List<TabItem>();
                                    foreach (TabItem oldTabItem in page8.tabControl.Items)
                                    {
                                        Hashtable oldHashItem = oldTabItem.Tag as Hashtable;
                                        if (oldHashItem != null && fi.Name.Equals(oldHashItem["APPID"]))
                                            arr_oldTabItem.Add(oldTabItem);
                                    }
                                    foreach (TabItem oldTabItem in arr_oldTabItem)
                                        page8.tabControl.Items.Remove(oldTabItem);
                                    string[] arr_itemName = appInfo["NAME"].Split(',');
                                    string[] arr_itemComponent = appInfo["COMPONENT"].Split(',');
                                    for (int i = 0; i < arr_itemName.Length; i++)
                                    {
                                        string itemName = arr_itemName[i];
                                        string itemComponent = arr_itemComponent[i];

                                        string itemDLL = "";
                                        // The DLL is the last .dll file listed at the top level of
                                        // the controller folder, or empty if there is none. Every
                                        // item of that controller uses the same DLL.
                                        foreach (var fi1 in fi.GetFiles())
                                        {
                                            if (fi1.Extension.ToLower() == ".dll")
                                            {
                                                itemDLL = fi1.FullName;
                                            }
                                        }
                                        // isDefault is set to 0 here, so the tab-building branch
                                        // below runs for each item.
                                        int isDefault = 0;
                                        Hashtable hashItem = new Hashtable();
                                        // The tag carries APPID, NAME, COMPONENT, DLL, RESOURCE
                                        // (the culture folder) and PATH. UpdateControllerList and
                                        // tabItem_Loaded read APPID and NAME from it.
                                        hashItem["APPID"] = fi.Name;
                                        hashItem["NAME"] = itemName;
                                        hashItem["COMPONENT"] = itemComponent;
                                        hashItem["DLL"] = itemDLL;
                                        hashItem["RESOURCE"] = fi.FullName + @"\" + appCulturePostfix;
                                        hashItem["PATH"] = fi.FullName;

                                        if (isDefault == 0)
                                        {
                                            TabItem tabItem = new TabItem();
                                            tabItem.Header = itemName;
                                            tabItem.Tag = hashItem;
                                            // The Loaded handler re-checks the update marker each
                                            // time the tab is loaded, not only when it is created.
                                            tabItem.Loaded += tabItem_Loaded;
                                            //  資源
                                            string resourcesPath = hashItem["RESOURCE"].ToString();
                                            // The controller's string and style dictionaries are
                                            // loaded before its control is created, so the control
                                            // can resolve them.
                                            Func.LoadResourceDictionary(resourcesPath + @"\Setting.Strings.xaml");
                                            Func.LoadResourceDictionary(resourcesPath + @"\Setting.Styles.xaml");
                                            // Creates the COMPONENT class from the DLL. A null
                                            // result or a non-UserControl leaves the tab without
                                            // content, but the tab is still added.
                                            object retObj = Func.LoadAssemblyClass(itemDLL, itemComponent);
                                            if (retObj != null)
                                            {
                                                UserControl userControl = retObj as UserControl;
                                                if (userControl != null)
                                                {
                                                    // The control gets its culture resource folder
                                                    // through its Tag under "PATH".
                                                    Hashtable hashParam = new Hashtable();
                                                    hashParam["PATH"] = hashItem["RESOURCE"].ToString();

                                                    userControl.Tag = hashParam;
                                                    tabItem.Content = userControl;

                                                    // Any .zip directly in controllerPath whose name
                                                    // starts with the APPID marks the tab. Example:
                                                    // APPID "Ctl1" with "Ctl1_2.zip" gives the header
                                                    // "<NAME>(Need update)", using the localized
                                                    // APPM.k1302 text.
                                                    DirectoryInfo di_1 = new DirectoryInfo(controllerPath);
                                                    foreach (var fi2 in di_1.GetFiles())
                                                    {
                                                        if (fi2.Extension.ToLower() == ".zip" && fi2.Name.StartsWith(hashItem["APPID"].ToString()))
                                                        {
                                                            tabItem.Header = hashItem["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            // Every built tab is added, with or without content,
                                            // and btn11 is made visible so the settings page can
                                            // be reached.
                                            page8.tabControl.Items.Add(tabItem);
                                            btn11.Visibility = Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in one controller folder is logged with tag 1, and the
                            // loop moves on to the next folder.
                            Func.SystemLogger(LogStatus.ERROR, this, "[AddSystemSetting] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Tag 2 marks a failure outside the per-folder loop, such as an unreadable
                    // controllerPath; no tabs are added after it.
                    Func.SystemLogger(LogStatus.ERROR, this, "[AddSystemSetting] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        /// <summary>
        /// Loaded can fire each time the tab enters the visual tree, e.g. on tab switches. The
        /// header is then rebuilt from the .zip files present at that moment. The handler only ever
        /// adds the marker and never removes it.
        /// </summary>
        private void tabItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TabItem tabItem = sender as TabItem;
                if (tabItem != null && tabItem.Tag != null)
                {
                    Hashtable hashParam = tabItem.Tag as Hashtable;
                    if (hashParam != null)
                    {
                        // Uses the same rule as in AddSystemSetting: a .zip in controllerPath
                        // whose name starts with the tab's APPID.
                        DirectoryInfo di1 = new DirectoryInfo(controllerPath);
                        foreach (var fi2 in di1.GetFiles())
                        {
                            if (fi2.Extension.ToLower() == ".zip" && fi2.Name.StartsWith(hashParam["APPID"].ToString()))
                            {
                                tabItem.Header = hashParam["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the header keeps its previous text.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
