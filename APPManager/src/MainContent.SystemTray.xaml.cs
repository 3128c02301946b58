/*
 * Handles MainContent's member-API topic callback, its per-account settlement windows, the
 * unpacking of controller archives, the tray balloon and tray menu, OS session ending, and several
 * button clicks. memberAPI_OnSetTopic does not handle a topic on the callback itself. It packs the
 * topic into a struct, puts it on TopicQueue and hands it to one TopicWorker, which is created on
 * first use and resumed after that. Each broker account gets one cached settlement window, filled
 * by publishing a CTP_SETTLEMENT request back through memberAPI. The tray menu is rebuilt on
 * m_notifyIcon, and its app submenu is repopulated each time it opens. On logoff or shutdown the
 * quote and trade APIs are disconnected before memberAPI.CoreQuit.
 */
using TCoreAPI;
using I4Framework;
using I4Framework.Serializable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using TCTradeAccountAPILib;
using TCMemberLoginAPILib;
using static I4Framework.Define;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using Image = System.Drawing.Image;
using TCQuoteAccountAPILib;
using TCQuoteWrapperAPILib;
using TCQuoteAdvAPILib;
using TCTradeAdvAPILib;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        //接收中登 Member 消息
        #region API.OnSetTopic

        private void memberAPI_OnSetTopic(string strTopic, Int32 lParam, string strParam, ref object pvParam)
        {
            // Every topic except REPLAY.SystemTimeChanged is logged on arrival. That topic is left
            // out of the debug log, so only the other topics show up there.
            if (strTopic != "REPLAY.SystemTimeChanged")
                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[memberAPI_OnSetTopic] strTopic=" + strTopic + " lParam=" + lParam.ToString() + " strParam=" + strParam });

            // json_str stays null when pvParam is null, and that null is what goes into the queued
            // struct.
            string json_str = null;
            if (pvParam != null)
            {
                // The payload is reduced to its string form here, so the worker receives text and
                // never the COM object passed by ref.
                json_str = pvParam.ToString();

                #region 做為除錯用 log，此值有可能很大筆資料，有必要時再打開 log
                // The payload is written to the debug log only when strParam is exactly
                // "ReportCount". For every other strParam the payload is never logged.
                if (strParam == "ReportCount") //不寫測試 log 主要是因為此值有可能很龐大，會浪費系統資源
                {
                    // In TW builds a fixed placeholder is logged instead of the payload, so no
                    // account data reaches the log.
                    if (Common.IsTW)
                    {
                        //2022.09.01 add!! 將 id 視為個資
                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[memberAPI_OnSetTopic] pvParam=(內容有 id 所以不顯示)" });
                    }
                    else
                    {
                        // In non-TW builds the whole payload string goes into the log, however
                        // long it is.
                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[memberAPI_OnSetTopic] pvParam=" + json_str });
                    }
                }
                #endregion
            }

            //2022.09.20，因為外部 ocx 非同步產生 topic 時，未來有可能會造成問題，統一改成由 queue worker 處理
            MemberAPIOnSetTopicStruct queueObj = new MemberAPIOnSetTopicStruct();
            // The struct copies the four callback values, with the payload already converted to a
            // string or null.
            queueObj.strTopic = strTopic;
            queueObj.lParam = lParam;
            queueObj.strParam = strParam;
            queueObj.pvparam = json_str;
            // Enqueue comes before the worker is started or resumed, so the worker always finds
            // this topic waiting when it runs.
            TopicQueue.Enqueue(queueObj);
            // worker_topic is created lazily on the first topic and reused after that. Later
            // topics only call Resume on it, so one worker drains TopicQueue.
            if (worker_topic == null)
            {
                // This branch runs only while worker_topic is still null, which is on the first
                // topic received.
                worker_topic = new TopicWorker();
                // Start is called once, right after construction. Every later topic goes through
                // the Resume branch.
                worker_topic.Start();
            }
            else
            {
                // Resume wakes the existing worker so it picks up the topic that was just queued.
                worker_topic.Resume();
            }
        }
        #endregion


        /// <summary>
        /// Opens or reuses the settlement window for one broker account and then asks for its data
        /// by publishing a CTP_SETTLEMENT topic. The data itself arrives later, through the topic
        /// path. Any exception is logged and not rethrown.
        /// </summary>
        public void ShowSettlementWindow(string broker_account)
        {
            // In TW builds broker_account is kept out of the log line, as with the topic payload
            // above.
            try
            {
                //券商
                if (Common.IsTW)
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ShowSettlementWindow]" });
                else
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[ShowSettlementWindow] broker_account=" + broker_account });

                //2022.06.27 add
                ShowSettlementWindow win = null;
                // dict_settlementWin keeps one window per broker_account string. A second request
                // for the same account reuses the existing window and does not open another.
                if (dict_settlementWin.ContainsKey(broker_account))
                {
                    // A reused window gets the same "account@:" message as a new one. Its selected
                    // date and DateString are cleared so the next settlement request is not tied
                    // to an earlier date.
                    win = dict_settlementWin[broker_account];
                    //2022.10.18 add
                    win.ShowMessage(broker_account + "@:");
                    //2023.01.11 add
                    win.select_date = "";
                    // Both the window's select_date and its settlementData.DateString are reset.
                    // Together they leave the window with no date selected.
                    win.settlementData.DateString = "";
                }
                else
                {
                    // A new window is built with the caption text broker_account + "@:". For
                    // account "A1" that gives "A1@:". The window is stored before it is shown, so
                    // a repeat call finds it.
                    win = new ShowSettlementWindow(broker_account + "@:");
                    dict_settlementWin[broker_account] = win;

                    #region 新視窗就需要設定 Icon 
                    // The main window's icon is copied later, on this control's dispatcher, and
                    // only if the main window has loaded by then. An unloaded main window leaves
                    // the settlement window with its default icon.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Only the icon copy sits inside this try, so a failure here is logged
                            // and does not stop the window from being shown.
                            if (Application.Current.MainWindow.IsLoaded)
                                win.Icon = Application.Current.MainWindow.Icon;
                        }
                        catch (Exception e)
                        {
                            // Errors from the deferred icon copy are logged here. They never reach
                            // the outer catch, because that code has already returned.
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                        }
                    }));
                    #endregion
                }

                #region 顯示視窗
                // Show and Activate must run on the window's own dispatcher. When the caller is on
                // another thread, both are posted there and run after this method continues.
                if (win.Dispatcher.CheckAccess())
                {
                    // On the owning thread the window is shown and brought to the front at once,
                    // before the timer starts.
                    win.Show();
                    win.Activate();
                }
                else
                {
                    // From another thread both calls are posted with Normal priority and run
                    // later, so StartTimer below may run before the window appears.
                    win.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Show and Activate share one try here, so a failure in either is
                            // logged and not rethrown.
                            win.Show();
                            win.Activate();
                        }
                        catch (Exception e)
                        {
                            // Errors from the posted show are logged here, since the outer catch
                            // can no longer see them.
                            I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
                        }
                    }));
                }
                #endregion

                // The window's timer is started on every call, whether the window is new or
                // reused.
                win.StartTimer();


                #region 模擬打 topic 方式取得結算單
                // The request is published the way an incoming topic would look: topic
                // CTP_SETTLEMENT, lParam 0, and strParam "account,Request". For account "A1" that
                // is "A1,Request". pvParam is passed by ref as an empty string.
                object pvParam = "";
                // strParam puts the account before ",Request", the same account string that keys
                // dict_settlementWin.
                string strParam = broker_account + ",Request";
                // The request is logged as manual, so it can be told apart from topics received
                // through memberAPI_OnSetTopic.
                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "(manual) send topic CTP_SETTLEMENT lParam=0 strParam=" + strParam });
                // Publishing through memberAPI lets the reply come back as a topic, which then
                // goes through the queue described above.
                memberAPI.TopicPublish("CTP_SETTLEMENT", 0, strParam, ref pvParam);
                #endregion
            }
            catch (Exception e)
            {
                // The whole method shares one catch. A failure in any step, including the lookup,
                // showing the window or publishing, is logged and the rest is skipped.
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// 解壓 UI Controller
        /// </summary>
        private void UnzipControllerFiles()
        {
            // One try covers the whole loop. An exception on any archive is logged and ends
            // processing, and later archives in the folder are left for the next call.
            try
            {
                // Returns early, doing nothing, when the controller folder does not exist.
                String controllerFolderPath = controllerPath;
                // controllerPath is used as the root for both reading archives and building each
                // controller's target folder.
                if (Directory.Exists(controllerFolderPath) == false)
                    return;
                // Only files directly in the controller folder are scanned. Subfolders are not
                // searched.
                DirectoryInfo controllerFolder = new DirectoryInfo(controllerFolderPath);
                // GetFiles runs before any archive is deleted, so the loop works on that snapshot
                // of the folder.
                foreach (FileInfo fileInfo in controllerFolder.GetFiles())
                {
                    // The extension check ignores case, so both .zip and .ZIP qualify.
                    if (fileInfo.Extension.ToLower() == ".zip")
                    {
                        // The part of the archive name before ".zip" is split on underscores.
                        // "Chart_1.2.zip" gives controller "Chart" and version "1.2". In
                        // "A_B_C.zip" only "A" and "B" are used.
                        String[] containFileName = fileInfo.Name.Substring(0, fileInfo.Name.IndexOf(".zip")).Split('_');
                        // The first part of the name is the controller name, which also becomes
                        // the target folder name.
                        String controllerName = containFileName[0];
                        // The second part of the name is the version, which is later written into
                        // SettingInfo.xml.
                        String controllerVersion = containFileName[1];
                        //若已有 controller 資料夾,則先刪除資料夾
                        {
                            // Every zip is extracted, whether or not the controller folder exists.
                            // An existing folder is removed first so no stale files survive
                            // extraction. controllerPath must end with a separator, because the
                            // name is appended directly.
                            if (Directory.Exists(controllerFolderPath + controllerName))
                                Common.DeleteDirectory(controllerFolderPath + controllerName, this);
                            // The encoding for names inside the archive comes from the
                            // AppBinaryEncoding app property, with UTF-8 as the default.
                            Encoding encode = System.Text.Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
                            // The archive is extracted into a folder named after the controller,
                            // under the controller root.
                            UnZip(fileInfo.FullName, controllerFolderPath + controllerName, encode);
                            // The archive is deleted after extraction, so the same zip is not
                            // unpacked again on the next call.
                            File.Delete(fileInfo.FullName);


                            //Update SettingInfo Version
                            String SettingInfoPath = controllerFolderPath + controllerName + "\\" + "SettingInfo.xml";
                            // The version is recorded only when the extracted controller contains
                            // SettingInfo.xml. Otherwise no version is written.
                            if (File.Exists(SettingInfoPath))
                            {
                                // The file is read fully and its reader closed before the same
                                // path is opened for writing.
                                Property<String, String> SettingInfo = new Property<string, string>();
                                // Reads SettingInfo.xml from the extracted folder.
                                XmlTextReader SettingInfoXmlReader = new XmlTextReader(SettingInfoPath);
                                // With XmlResolver set to null, the reader does not fetch external
                                // DTDs or entities while reading the file.
                                SettingInfoXmlReader.XmlResolver = null;
                                // ReadXml loads the file's entries into the property collection.
                                SettingInfo.ReadXml(SettingInfoXmlReader);
                                // The reader is closed before the writer opens the same file.
                                SettingInfoXmlReader.Close();
                                // VERSION is set from the archive file name, not from anything
                                // inside the archive. An existing value is replaced.
                                SettingInfo["VERSION"] = controllerVersion;
                                // The file is written back in UTF-8, whatever encoding it had
                                // before.
                                XmlTextWriter SettingInfoXmlWriter = new XmlTextWriter(SettingInfoPath, System.Text.Encoding.UTF8);
                                // The rewritten file is indented.
                                SettingInfoXmlWriter.Formatting = Formatting.Indented;
                                // WriteXml saves every entry read from the file, including the
                                // updated VERSION.
                                SettingInfo.WriteXml(SettingInfoXmlWriter);
                                // Closing the writer completes the file on disk.
                                SettingInfoXmlWriter.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace }); }
        }

        /// <summary>
        /// Handles visibility changes of this control for two jobs: showing the tray balloon once,
        /// and hiding the main window while nobody is logged in.
        /// </summary>
        private void MainContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //2021.04.27 實測 MainContent_IsVisibleChanged el=System.Windows.Controls.UserControl 會有不定次出現
            //2021.07.01 實測 win10 是 System.Windows.Controls.UserControl
            //           但 win7 是 UserControl,而非 System.Windows.Controls.UserControl
            //           但是 win7 時, .Content 是 System.Windows.Controls.UserControl
            if (isFirstTimeHideWindow == true && Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                // isFirstTimeHideWindow is cleared before the balloon is shown, so the balloon
                // appears only the first time the main window is found not visible.
                isFirstTimeHideWindow = false;
                // If the balloon cannot be shown yet, for example because m_notifyIcon is still
                // null, the flag is already cleared and it is not tried again from here.
                ShowNotifyIconBalloon();
            }

            //2021.07.01 add 若沒有顯示 logwin 時(show 時若無 LoggedInWindow 會自己轉顯示 ActiveWindow),要隱藏
            //2022.07.06 fix 目前看 MainContent_IsVisibleChanged 會觸發至少兩次, ex:首次切換APP 時,只看到工作列有Icon
            //           還沒看到 App window,所以可能兩次都 IsVisable 但實際上是先 Hide, 然後再 Show
            //           改成在 MainContent_IsVisibleChanged 內做 Hide
            //           因為經實測 ALT+TAB 後 MainWindow 可以自動捲回,所以不用擔心 MainWindow 丟失
            //2022.07.12 fix 會在畫面顯示就 Hide,無法正常登入應用程式
            //           改為在 login_id 賦值前 MainWindow.Visibility = Visible 時,不強迫 log out
            if (Application.Current.MainWindow.Visibility == Visibility.Visible && login_id == "")
            {
                #region fix  m1將sg_TCE_loginout_control_test.7z 丟入 Controller 資料夾中解壓縮後,在launch APPManager時出現後臺啟動覆蓋了登入畫面的問題
                // The hide is posted at ContextIdle, so it runs after pending layout and
                // rendering. That lets the window's show finish first, and the hide is the last
                // change applied.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                  {
                      // The try sits inside the posted callback, so a failing hide is logged from
                      // the dispatcher and not from this handler.
                      try
                      {
                      //2021.09.07
                      Prop.MainWindow.Hide();
                      }
                      catch (Exception ex) { I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace }); }
                  }));
                #endregion
            }
        }

        /// <summary>
        /// Shows the tray balloon with the version label and login window title. It does nothing in
        /// respawn mode or while m_notifyIcon has not been created. The method is static, so its
        /// errors are logged against Application.Current.
        /// </summary>
        public static void ShowNotifyIconBalloon()
        {
            try
            {
                // Nothing is shown in respawn mode.
                if (RespawnMode == true) return; //2022.09.13

                // A null m_notifyIcon means the tray icon does not exist yet, so the method
                // returns without error.
                if (m_notifyIcon == null)
                {
                    //ex, UseLocalLogin=0,未登入完成前 m_notifyIcon 不會被設定
                    return;
                }

                // The balloon text, title, icon and visibility are set only in this branch.
                if (RespawnMode == false)
                {
                    // The balloon text is the localized "Version:" label, then a new line, then
                    // Common.login_window_title.
                    m_notifyIcon.BalloonTipText = Func.GetResource("APPM.k927", "Version:") + Environment.NewLine + Common.login_window_title; ;
                    // The balloon title is a single space.
                    m_notifyIcon.BalloonTipTitle = " ";
                    // The balloon uses the Info icon.
                    m_notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    // The tray icon is made visible in both login modes. Only the balloon itself
                    // depends on UseLocalLogin.
                    m_notifyIcon.Visible = true;

                    // When UseLocalLogin is "1", the icon is made visible but no balloon is shown.
                    if (Common.UseLocalLogin == "1")
                    {
                        //模擬登入模式隱藏後,若使用者要在此 show popup window,Tooltip balloon 會一直停在下方
                        //經測試若把這個 Visible 拿掉,其實 Tooltip balloon 就不會遇到這個問題
                        //guess,UseLocalLogin = 0 在 Windows.Hide() Windows.Close() 後,訊息會誤認為是自己在訊息框
                    }
                    else
                    {
                        // The balloon is requested for 5000 ms.
                        m_notifyIcon.ShowBalloonTip(5000);
                    }
                }
            }
            catch (Exception e) { I4Framework.Func.SystemLogger(LogStatus.ERROR, Application.Current, new string[] { e.Message + Environment.NewLine + e.StackTrace }); }
        }

        /// <summary>
        /// On OS logoff or shutdown, disconnects the quote and trade APIs and then ends the member
        /// core. Any other end reason only writes the start and end log lines.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Logged for every session-ending reason, before the reason is checked.
            I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[SystemEvents_SessionEnding] start" });
            // Only Logoff and SystemShutdown are handled. Both cases run the same steps.
            switch (e.Reason)
            {
                // The user is logging off.
                case SessionEndReasons.Logoff:
                    //'User is logging off
                    if (memberAPI != null)
                    {
                        // The quote and trade APIs are disconnected when they exist. QuoteAdvAPI
                        // and QuoteAPI are disconnected only if their connected flags are set.
                        // Everything is disconnected before CoreQuit.
                        if (QuoteAccountAPI != null) QuoteAccountAPI.Disconnect();
                        // TradeAccountAPI is disconnected whenever it is not null, with no
                        // connected flag checked.
                        if (TradeAccountAPI != null) TradeAccountAPI.Disconnect();
                        // QuoteAdvAPI is disconnected only while quoteAdvAPI_connected is true.
                        if (QuoteAdvAPI != null && quoteAdvAPI_connected) QuoteAdvAPI.Disconnect();
                        // TradeAdvAPI is disconnected whenever it is not null.
                        if (TradeAdvAPI != null) TradeAdvAPI.Disconnect();
                        // QuoteAPI is disconnected only while quoteAPI_connected is true.
                        if (QuoteAPI != null && quoteAPI_connected) QuoteAPI.Disconnect();
                        // Written with Trace, separately from the system logger.
                        Trace.WriteLine("[SystemEvents_SessionEnding] Logoff CoreQuit");
                        // The 500 ms sleep blocks this handler between the disconnects and
                        // CoreQuit, giving the disconnects time to finish.
                        Thread.Sleep(500); //2022.09.21 add 在關閉前要多給 500ms 做善後工作
                        // CoreQuit is the last call, made after every API above has been
                        // disconnected.
                        memberAPI.CoreQuit();
                    }
                    // This line is logged even when memberAPI is null and nothing was
                    // disconnected.
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[SystemEvents_SessionEnding] OS Logoff" });
                    break;
                // The system is shutting down. The steps match the Logoff case.
                case SessionEndReasons.SystemShutdown:
                    //'System is shutting down
                    if (memberAPI != null)
                    {
                        // Same disconnect rules as for logoff: the two quote APIs are disconnected
                        // only if their connected flags are set.
                        if (QuoteAccountAPI != null) QuoteAccountAPI.Disconnect();
                        // TradeAccountAPI is disconnected whenever it is not null.
                        if (TradeAccountAPI != null) TradeAccountAPI.Disconnect();
                        // QuoteAdvAPI is disconnected only while quoteAdvAPI_connected is true.
                        if (QuoteAdvAPI != null && quoteAdvAPI_connected) QuoteAdvAPI.Disconnect();
                        // TradeAdvAPI is disconnected whenever it is not null.
                        if (TradeAdvAPI != null) TradeAdvAPI.Disconnect();
                        // QuoteAPI is disconnected only while quoteAPI_connected is true.
                        if (QuoteAPI != null && quoteAPI_connected) QuoteAPI.Disconnect();
                        // The Trace text differs from the logoff case, so the two paths can be
                        // told apart.
                        Trace.WriteLine("[SystemEvents_SessionEnding] SystemShutdown CoreQuit");
                        // Same 500 ms wait before CoreQuit as for logoff.
                        Thread.Sleep(500); //2022.09.21 add 在關閉前要多給 500ms 做善後工作
                        // CoreQuit runs last here as well.
                        memberAPI.CoreQuit();
                    }
                    // This line is logged even when memberAPI is null.
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[SystemEvents_SessionEnding] OS Shutdown" });
                    break;
            }
            // Logged for every reason, including reasons that are not handled.
            I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[SystemEvents_SessionEnding] end" });
        }

        /// <summary>
        /// Builds a new tray context menu, attaches it to m_notifyIcon, and fills it in a fixed
        /// order. Items leave out account-related entries when UseLocalLogin is "1". Nearly all
        /// items share mi_Click and differ by Tag. Some items are then disabled, and when the lock
        /// border is showing only Unlock and Close stay visible.
        /// </summary>
        private void CreateSystemTrayMenu2() //仿登出後 m_notifyIcon 無 ctxmenu 問題
        {
            // Errors are reported through Logger.Exception and not rethrown.
            try
            {
                // A new strip is created on each call. Items from any earlier menu are not carried
                // over.
                System.Windows.Forms.ContextMenuStrip contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
                // The strip is attached only when the tray icon exists.
                if (m_notifyIcon != null)
                {
                    //2023.01.01 add
                    m_notifyIcon.ContextMenuStrip = contextMenuStrip;
                }

                #region 改寫
                // The new strip was just created, so this block always runs.
                if (contextMenuStrip != null)
                {
                    //2016.01.27
                    if (Common.UseLocalLogin != "1")
                    {
                        // Added only when UseLocalLogin is not "1".
                        System.Windows.Forms.ToolStripMenuItem Module5 = new System.Windows.Forms.ToolStripMenuItem();
                        Module5.Text = Func.GetResource("APPM.k806", "Account management").ToString();
                        Module5.Tag = "4";
                        // Each menu image is loaded by file name from the Images folder under
                        // Prop.AppDictionariesAPath.
                        Module5.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_account.png");
                        // This item and the others built here share mi_Click. Their Tag values are
                        // what set them apart.
                        Module5.Click += new System.EventHandler(mi_Click);
                        // Items appear in the order they are added here.
                        contextMenuStrip.Items.Add(Module5);
                    }

                    // Added in both login modes.
                    System.Windows.Forms.ToolStripMenuItem Module4 = new System.Windows.Forms.ToolStripMenuItem();
                    Module4.Text = Func.GetResource("APPM.k805", "Quote service").ToString();
                    Module4.Tag = "3";
                    // Loaded from the same Images folder as the other items.
                    Module4.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_quote.png");
                    Module4.Click += new System.EventHandler(mi_Click);
                    // This item appears in both login modes.
                    contextMenuStrip.Items.Add(Module4);

                    // The apps entry depends on the version. M2 gets a submenu, and other versions
                    // get a single item only when ShowApps is "1".
                    if (Common.UseLocalLogin != "1")
                    {
                        // M2 builds get an apps parent item with a drop-down that is refilled each
                        // time it opens.
                        if (Common.IsM2)
                        {
                            // The parent item uses the same mi_Click handler, with Tag
                            // "m2_apps_management".
                            ToolStripMenuItem appMenus = new ToolStripMenuItem();
                            appMenus.Text = Func.GetResource("APPM.k814", "Apps management").ToString();
                            // The loop below disables any item with this Tag.
                            appMenus.Tag = "m2_apps_management";
                            appMenus.Click += new EventHandler(mi_Click);
                            // The parent item shows the apps image.
                            appMenus.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_apps.png");
                            // The parent item goes into the top-level menu.
                            contextMenuStrip.Items.Add(appMenus);

                            // This separator has an empty Tag, so the drop-down refresh keeps it.
                            ToolStripSeparator ts101 = new ToolStripSeparator();
                            ts101.Tag = "";
                            // The separator is added to the drop-down before the appstore item.
                            appMenus.DropDownItems.Add(ts101);

                            // The "appstore" item is the one the drop-down refresh keeps.
                            // Installed apps are inserted above the separator and this item.
                            ToolStripMenuItem appMenusNew = new ToolStripMenuItem();
                            appMenusNew.Text = Func.GetResource("APPM.k814", "Apps management").ToString();
                            // Tag "appstore" is what the refresh checks before removing items.
                            appMenusNew.Tag = "appstore";
                            appMenusNew.Click += new EventHandler(mi_Click);
                            appMenusNew.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_apps.png");
                            // The drop-down now holds just the separator and this item, until it
                            // is first opened.
                            appMenus.DropDownItems.Add(appMenusNew);

                            // The handler refills the drop-down each time it opens, and not only
                            // once here.
                            appMenus.DropDownOpening += Mi_DropDownOpening;
                        }
                        else if (ShowApps == "1")
                        {
                            // Non-M2 builds get a single apps item, added only when ShowApps is
                            // "1".
                            System.Windows.Forms.ToolStripMenuItem Module3 = new System.Windows.Forms.ToolStripMenuItem();
                            Module3.Text = Func.GetResource("APPM.k804", "Apps management").ToString();
                            // Tag "2" is one of the Tags the loop below disables.
                            Module3.Tag = "2";
                            Module3.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_apps.png");
                            Module3.Click += new System.EventHandler(mi_Click);
                            // This item goes directly into the top-level menu.
                            contextMenuStrip.Items.Add(Module3);
                        }
                    }

                    // Settings and Website are added only outside local-login mode.
                    if (Common.UseLocalLogin != "1")
                    {
                        // The Settings item.
                        System.Windows.Forms.ToolStripMenuItem Module2 = new System.Windows.Forms.ToolStripMenuItem();
                        Module2.Text = Func.GetResource("APPM.k803", "Settings").ToString();
                        // Tag "1" is one of the Tags the loop below disables.
                        Module2.Tag = "1";
                        // The Settings image is loaded from the Images folder.
                        Module2.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_setting.png"); //2021.09.02 fix
                        Module2.Click += new System.EventHandler(mi_Click);
                        // Settings is added after the apps entry.
                        contextMenuStrip.Items.Add(Module2);

                        // The Website item appears only when DisableWebSite is "0" (its default)
                        // and HelpSite1 is not empty.
                        if (Func.GetAppGlobalPermanentData("DisableWebSite", "0") == "0" && !String.IsNullOrEmpty(Func.GetAppGlobalPermanentData("HelpSite1", "")))
                        {
                            // The Website item.
                            System.Windows.Forms.ToolStripMenuItem Module1 = new System.Windows.Forms.ToolStripMenuItem();
                            Module1.Text = Func.GetResource("APPM.k802", "Website").ToString();
                            // Tag "0" is not in the disable list below, so this item stays
                            // enabled.
                            Module1.Tag = "0";
                            Module1.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_web.png");
                            Module1.Click += new System.EventHandler(mi_Click);
                            // Website is added after Settings.
                            contextMenuStrip.Items.Add(Module1);
                        }
                    }

                    // Help is added in both login modes.
                    System.Windows.Forms.ToolStripMenuItem help = new System.Windows.Forms.ToolStripMenuItem();
                    help.Text = Func.GetResource("APPM.k3204", "Help").ToString();
                    // Help uses Tag "help".
                    help.Tag = "help";
                    help.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_help.png");
                    help.Click += new System.EventHandler(mi_Click);
                    // Help is added after Settings and Website.
                    contextMenuStrip.Items.Add(help);

                    // Unlock exists only outside local-login mode.
                    if (Common.UseLocalLogin != "1")
                    {
                        // The Unlock item.
                        System.Windows.Forms.ToolStripMenuItem Unlock = new System.Windows.Forms.ToolStripMenuItem();
                        Unlock.Text = Func.GetResource("APPM.k808", "Unlock").ToString();
                        // Tag "unlock" is one of the two Tags the lock handling below keeps
                        // visible.
                        Unlock.Tag = "unlock";
                        Unlock.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_unlock.png");
                        Unlock.Click += new System.EventHandler(mi_Click);
                        // Unlock is added to the menu but hidden.
                        contextMenuStrip.Items.Add(Unlock);
                        // Unlock is added hidden. It becomes visible only through the lock-border
                        // check at the end of this method.
                        Unlock.Visible = false;
                    }

                    // The message log item is added in both login modes.
                    System.Windows.Forms.ToolStripMenuItem ViewLogs = new System.Windows.Forms.ToolStripMenuItem();
                    ViewLogs.Text = Func.GetResource("APPM.k811", "Message Log").ToString();
                    // Tag "log" is not in the disable list.
                    ViewLogs.Tag = "log";
                    ViewLogs.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_log.png");
                    ViewLogs.Click += new System.EventHandler(mi_Click);
                    // The message log item is added after Help and Unlock.
                    contextMenuStrip.Items.Add(ViewLogs);

                    // This separator divides the items above from the login and close items.
                    ToolStripSeparator ts100 = new ToolStripSeparator();
                    ts100.Tag = "";
                    // The separator is added in both login modes.
                    contextMenuStrip.Items.Add(ts100);

                    //2023.01.04 add fromCreateSystemTrayMenu
                    loginMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                    // loginMenuItem is created on every call and stored in the field, but its
                    // text, Tag, image and handler are set only in this branch.
                    if (Common.UseLocalLogin != "1")
                    {
                        // An empty login_id means no one is logged in, and the item reads "Log
                        // in".
                        if (login_id == "")
                            loginMenuItem.Text = Func.GetResource("APPM.k807", "Log in").ToString();
                        else
                        {
                            //2022.12.20 HA208 登入失敗 log out 時,Common.id 不會被 reset,所以會變成 top bar + login id 顯示都是已登入模樣
                            string id = "";
                            // The id shown depends on the version. M2 uses Common.id when
                            // login_status is 1 and login_id otherwise. Other versions use
                            // login_id when loginType is 0 and Common.id otherwise.
                            if(Common.version_type== Common.VersionType.M2)
                            {
                                // With login_status 1 the M2 id comes from Common.id.
                                if (Common.login_status == 1) id = Common.id;
                                else id = login_id;
                            }
                            else
                            {                               
                                // Outside M2, a loginType of 0 selects login_id.
                                if (Common.loginType == 0) id = login_id;
                                else id = Common.id;
                            }

                            //18020303 add
                            if (Func.GetAppGlobalPermanentData("MaskLoginID", "0") == "1")
                            {
                                // When MaskLoginID is "1", TW builds mask whichever id was chosen
                                // above.
                                if (Common.IsTW)
                                {
                                    // MaskID is applied to the id chosen above.
                                    id = TCoreAPI.Util.MaskID(id);
                                }
                                else if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                                {
                                    // TC4 and MCTrader builds mask Common.loginData.Id only when
                                    // it starts with "+886" or parses as a decimal. For example
                                    // "0912345678" is masked and replaces id, while a non-numeric
                                    // id leaves the earlier value unmasked.
                                    decimal d1;
                                    // The masked value here comes from Common.loginData.Id, not
                                    // from the id chosen above.
                                    if (Common.loginData.Id.StartsWith("+886") || decimal.TryParse(Common.loginData.Id, out d1))
                                        id = TCoreAPI.Util.MaskID(Common.loginData.Id);
                                }
                            }

                            // An empty id gives plain "Log out". Otherwise the id follows in
                            // parentheses, as in "Log out (A1)".
                            if (String.IsNullOrEmpty(id))
                                loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out").ToString();
                            else loginMenuItem.Text = Func.GetResource("APPM.k801", "Log out") + " (" + id + ")";
                        }

                        // Tag "loginout" is set only in this branch.
                        loginMenuItem.Tag = "loginout";
                        // The item uses the account image.
                        loginMenuItem.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_account.png");
                        // The item is wired to mi_Click like the others.
                        loginMenuItem.Click += new System.EventHandler(mi_Click);

                        //18020306 登出按鈕改藏起來
                        if (Func.GetAppGlobalPermanentData("ShowLogout", "0") == "1")
                            contextMenuStrip.Items.Add(loginMenuItem);
                    }

                    // Close is added last and in both login modes.
                    System.Windows.Forms.ToolStripMenuItem CloseSystem = new System.Windows.Forms.ToolStripMenuItem();
                    CloseSystem.Text = Func.GetResource("APPM.k809", "Close system").ToString();
                    // Tag "close" is one of the two Tags the lock handling keeps visible.
                    CloseSystem.Tag = "close";
                    CloseSystem.Image = Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_exit.png");
                    CloseSystem.Click += new System.EventHandler(mi_Click);
                    // Close is always the last item in the menu.
                    contextMenuStrip.Items.Add(CloseSystem);
                }

                // Walks the items of the menu attached to m_notifyIcon. Items tagged "1" to "5" or
                // "m2_apps_management" are disabled. Separators and drop-down children are not
                // touched.
                foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                {
                    // Separators are not ToolStripMenuItem, so they give null here and are
                    // skipped.
                    ToolStripMenuItem ts = item as ToolStripMenuItem;
                    if (ts != null)
                    {
                        // Items without a Tag are left as they are.
                        if (ts.Tag != null)
                        {
                            // Only these exact Tag strings are disabled.
                            if (ts.Tag.ToString() == "1" ||
                                ts.Tag.ToString() == "2" ||
                                ts.Tag.ToString() == "3" ||
                                ts.Tag.ToString() == "4" ||
                                ts.Tag.ToString() == "5" ||
                                ts.Tag.ToString() == "m2_apps_management")
                            {
                                // Disabled items stay in the menu, only greyed out.
                                ts.Enabled = false;
                            }
                        }
                    }
                }

                // The lock state is read from the LockWindowBorder element of Prop.MainWindow.
                // When it is visible, the menu is cut down to Unlock and Close.
                Border ucLocalLoginNone = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                // Nothing changes when the border is missing or not visible.
                if (ucLocalLoginNone != null && ucLocalLoginNone.Visibility == Visibility.Visible)
                {
                    // The items changed are those of the menu attached to m_notifyIcon.
                    if (m_notifyIcon.ContextMenuStrip != null)
                    {
                        // Walks the menu items again for the lock state.
                        foreach (var item in m_notifyIcon.ContextMenuStrip.Items)
                        {
                            // Separators give null and keep their visibility.
                            ToolStripMenuItem ts = item as ToolStripMenuItem;
                            // Items without a Tag are left unchanged.
                            if (ts != null && ts.Tag != null)
                            {
                                // Every tagged item other than unlock and close is hidden.
                                if (ts.Tag.ToString() != "unlock" && ts.Tag.ToString() != "close")
                                {
                                    // The hidden items stay in the menu, only not shown.
                                    ts.Visible = false;
                                }
                                else
                                {
                                    // This shows Unlock, which was added hidden above, and keeps
                                    // Close visible.
                                    ts.Visible = true;
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch(Exception ex)
            {
                // Errors go to Logger.Exception instead of the system logger used elsewhere in
                // this file.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the M2 apps drop-down each time it opens. It removes earlier app items and the
        /// MC separator, then inserts installed apps in stack-panel order, followed by an MC
        /// separator and MC launch items when the user holds the MC service key. Everything is
        /// inserted above the kept separator and "appstore" item.
        /// </summary>
        private void Mi_DropDownOpening(object sender, EventArgs e)
        {
            // Errors are logged through Logger.Exception.
            try
            {
                // The sender is the parent item whose drop-down is opening.
                ToolStripMenuItem tMultiMenu = sender as ToolStripMenuItem;
                // The items are copied with ToList, so removing them inside the loop does not
                // change the collection being walked.
                foreach (var item in tMultiMenu.DropDownItems.Cast<object>().ToList())
                {
                    // Separators give null here and fall through to the separator check.
                    ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                    // Every menu item except "appstore" is removed, which clears the app and MC
                    // entries added last time.
                    if (menuItem != null && menuItem.Tag.ToString() != "appstore")
                    {
                        // Removes an app or MC item left from the previous opening.
                        tMultiMenu.DropDownItems.Remove(menuItem);
                    }
                    else
                    {
                        // Only a separator tagged "mc_separator" is removed. The separator with an
                        // empty Tag is kept.
                        ToolStripSeparator tooltip = item as ToolStripSeparator;
                        // The Tag is checked for null before ToString on separators.
                        if (tooltip != null && tooltip.Tag != null && tooltip.Tag.ToString() == "mc_separator")
                        {
                            // Removes the MC separator added on the previous opening.
                            tMultiMenu.DropDownItems.Remove(tooltip);
                        }
                    }
                }

                // index counts insert positions from the top, so new items keep their order and
                // all land above the kept items.
                int index = 0;
                // App items are added only when AppManagement.self exists.
                if (AppManagement.self != null)
                {
                    // Each child of AppManagement's stack panel becomes one item. Its Tag holds
                    // appId, which App_Click later passes to ExecRunAsApp.
                    foreach (AppListItemSmall appListItemSmall in AppManagement.self.stackPanel.Children)
                    {
                        // One menu item per app.
                        ToolStripMenuItem appMenusNew = new ToolStripMenuItem();
                        // The item text is the app's appName.
                        appMenusNew.Text = appListItemSmall.appName;
                        // The Tag is the app's appId, with no "MC:" prefix.
                        appMenusNew.Tag = appListItemSmall.appId;
                        // App items use App_Click, not mi_Click.
                        appMenusNew.Click += new EventHandler(App_Click);

                        //圖片來源為 zip 檔中的 AppImg.png;另需製作 xxx_AppImg.png 給 TC_APPMANAGER 使用
                        string sAppImgFile = Prop.AppRootPath + "AppFiles\\" + appListItemSmall.appId + "\\AppImg.png";
                        // The menu image is loaded from a copy named "<appId>_AppImg.png" next to
                        // the app folder, not from AppImg.png itself.
                        string sAppUserImgFile = Prop.AppRootPath + "AppFiles\\" + appListItemSmall.appId + "_AppImg.png";
                        // Apps without AppImg.png get no image.
                        if (File.Exists(sAppImgFile))
                        {
                            //2022.11.18 image file cannot be copied over an existing file, solution
                            try
                            {
                                // An existing copy is deleted first, and the copy is also made
                                // with overwrite set.
                                if (File.Exists(sAppUserImgFile))
                                {
                                    // Deletes the old copy before copying.
                                    File.Delete(sAppUserImgFile);
                                }
                                // Any failure in deleting or copying is ignored, and the code goes
                                // on to load whatever copy exists.
                                File.Copy(sAppImgFile, sAppUserImgFile, true);
                            }
                            catch (Exception)
                            {
                            }

                            // Loaded from the "_AppImg.png" copy made above.
                            appMenusNew.Image = System.Drawing.Image.FromFile(Prop.AppRootPath + "AppFiles\\" + appListItemSmall.appId + "_AppImg.png");
                        }

                        // The new item goes at the current index, and index then moves on by one.
                        tMultiMenu.DropDownItems.Insert(index++, appMenusNew);
                    }
                }

                //m1 add
                Common.GetAppServiceKeyList();
                // The key list is logged after Common.GetAppServiceKeyList runs and before the
                // check below reads it.
                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "3 AppServiceKeyList = " + AppServiceKeyList });

                // MC items and their separator are added only when AppServiceKeyList contains
                // Common.mc_service_key.
                if (AppServiceKeyList.Contains(Common.mc_service_key)) //外觀選單只開給有權限的人
                {
                    // The separator is added only when there is at least one MC entry, even if
                    // none of the executables turn out to exist.
                    if (list_mc_exe_path.Count > 0)
                    {
                        // The MC separator.
                        ToolStripSeparator mc_sep = new ToolStripSeparator();
                        // Its Tag "mc_separator" is what the removal step above looks for next
                        // time.
                        mc_sep.Tag = "mc_separator";
                        // The separator goes after the app items.
                        tMultiMenu.DropDownItems.Insert(index++, mc_sep);
                    }

                    // Each entry has the form "exe path|menu text|app name". For example
                    // "a.exe|Chart|chart" gives an item labelled "Chart" with Tag "MC:chart".
                    foreach (string str_exe_path_sp in list_mc_exe_path)
                    {
                        // The entry is split on the pipe character.
                        string[] sp = str_exe_path_sp.Split('|');
                        // The first part is the executable path.
                        string exe_path = sp[0];
                        // The second part is the menu text.
                        string menu_txt = sp[1];
                        // The third part is the app name.
                        string app_name = sp[2];

                        // Entries whose executable is not found are skipped.
                        if (File.Exists(exe_path))
                        {
                            // One menu item per MC entry.
                            ToolStripMenuItem appMenusNew = new ToolStripMenuItem();
                            // The item text is the menu text from the entry.
                            appMenusNew.Text = menu_txt;
                            // The "MC:" prefix is what App_Click uses to route the item to
                            // ExecMCApp.
                            appMenusNew.Tag = "MC:" + app_name;
                            // MC items also use App_Click.
                            appMenusNew.Click += new EventHandler(App_Click);

                            // The item image is the icon associated with the executable.
                            Icon icon = Icon.ExtractAssociatedIcon(exe_path);

                            // The icon is converted to a bitmap for the menu.
                            appMenusNew.Image = icon.ToBitmap();

                            // MC items go after the separator, still above the kept items.
                            tMultiMenu.DropDownItems.Insert(index++, appMenusNew);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Logged through Logger.Exception.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Runs an app item from the drop-down. Tags starting with "MC:" go to Common.ExecMCApp,
        /// and any other Tag is taken as an app id for ExecRunAsApp.
        /// </summary>
        private void App_Click(object sender, EventArgs e)
        {
            // Errors are logged through Logger.Exception.
            try
            {
                // The sender is the clicked menu item.
                ToolStripMenuItem btn = sender as ToolStripMenuItem;

                // The prefix check is case-sensitive.
                if(btn.Tag.ToString().StartsWith("MC:"))
                {
                    // Passes the menu text and the Tag without its first three characters.
                    // "MC:chart" becomes "chart", and the last argument is 0.
                    Common.ExecMCApp(btn.Text, btn.Tag.ToString().Substring(3), 0);
                }
                else
                {
                    // For app items the Tag is the appId set when the drop-down was rebuilt.
                    string app_id = btn.Tag.ToString();
                    // Starts the app with that id.
                    ExecRunAsApp(app_id);
                }
            }
            catch(Exception ex)
            {
                // Logged through Logger.Exception.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The button's close path is logged before CloseSystem, so it can be told apart from other
        /// callers.
        /// </summary>
        private void btn10_Click(object sender, RoutedEventArgs e)
        {
            I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "CloseSystem from btn10_Click" });
            // Calls CloseSystem with these fixed flags.
            CloseSystem(false,true,true,true);
        }

        /// <summary>
        /// Clicking only disables btn4, with no other action.
        /// </summary>
        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            // Sets btn4's IsEnabled to false.
            btn4.IsEnabled = false;
        }

        /// <summary>
        /// Asks for confirmation in a modal dialog and runs DoSystemUpdate only when the dialog
        /// returns true.
        /// </summary>
        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            //for correct status
            self.UpdateConfirmDialogCount++;

            // DialogWindow is built with the arguments 1 and true.
            DialogWindow dialog = new DialogWindow(1, true);
            // The main window becomes the owner and is activated only when DoNotShowMainWindow is
            // not "1" and the main window has loaded. Otherwise the dialog has no owner.
            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
            {
                // The main window is set as the dialog's owner.
                dialog.Owner = Application.Current.MainWindow;
                // Brings the main window forward before the dialog opens.
                Application.Current.MainWindow.Activate();
            }

            //2023.01.08 change from mi_click
            if (MainWindowPostfix == "4")
            {
                // When MainWindowPostfix is "4", the dialog opens centred on the screen.
                dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }


            // This blocks until the dialog closes; its OK starts the update.
            if (dialog.ShowDialog() == true)
                DoSystemUpdate();
        }


        /// <summary>
        /// 執行新 AP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Errors are logged with the system logger.
            try
            {
                // The sender is the clicked button.
                Button btn = sender as Button;
                // A button with no Tag does nothing.
                if (btn.Tag != null)
                {
                    // -1 is only the starting value. ShowPage is called only when the Tag parses.
                    int ActivePageIndex = -1;
                    // The Tag must be an integer string. "2" calls ShowPage(2), and a non-numeric
                    // Tag is ignored.
                    if (int.TryParse(btn.Tag.ToString(), out ActivePageIndex))
                    {
                        // Shows the page at the parsed index.
                        ShowPage(ActivePageIndex); //1031 add
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown.
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
