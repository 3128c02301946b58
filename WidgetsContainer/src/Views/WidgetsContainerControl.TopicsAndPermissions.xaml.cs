/*
 * Reacts to broadcast topic notifications and turns stored permission flags into visible menu
 * entries for this control. OnSetTopic branches on the topic string. It rebuilds the
 * installed-application menu lists, records replay date, time, speed and data type, and updates
 * the connection light, the greeks flags, the web-site title and the update indicator.
 * UpdateWidgetPermissionByPermanentData copies persisted Enable* flags and mode switches into
 * _gobalSetting.WidgetPermission. UpdateMenuItemByWidgetPermission then reads those entries to
 * reveal menu items and tidy separators, so it only reflects keys written before it runs. Work
 * that creates or changes WPF elements is queued on the Dispatcher at ContextIdle rather than done
 * inline.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using WPF.MDI;
using Puzzle.Predefine.Constants;
using System.Reflection;
using System.Xml.Linq;
using WidgetsContainer.ViewModels;
using System.Management;
using Puzzle.Predefine.Services;
using Prism.Regions;

namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Handles one topic notification, where lParam and strParam mean something different for
        /// each topic; a topic that matches no branch does nothing. The whole body sits in one try,
        /// so a malformed payload in any branch is logged and swallowed, and any entries not yet
        /// processed in that call are dropped.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                // Republishes the notification through the event platform with this control and
                // its guid as arguments, so listeners can tell which container raised it.
                if (strTopic == "App_MarketConvertUpdate")
                {
                    //用EventPlatform發出全域通知：
                    if (this.orderTypeMatrixUpdateEventPlatform != null)
                    {
                        EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, this.guid);
                        orderTypeMatrixUpdateEventPlatform.Publish(eventPlatformArgs);
                    }
                }
                else if (strTopic == "App_InstalledMCAppList")
                {
                    CommonLogs.Debug(this, "[OnSetTopic] App_InstalledMCAppList strParam=" + strParam);

                    // The flag is set before any parsing, so only the first payload of this topic
                    // is ever processed for the life of the control, even if that payload later
                    // fails.
                    if (this.flag_App_InstalledMCAppList) return;   //避免重複執行
                    this.flag_App_InstalledMCAppList = true;

                    // Each comma-separated entry holds pipe-separated fields exe|name|tag. For
                    // example "C:\a.exe|Alpha|A1,C:\b.exe|Beta|B1" yields two entries. An entry
                    // with fewer than three fields throws on indexing, and the outer catch ends
                    // the loop.
                    List<string> list = strParam.Split(',').ToList(); //exe名稱;appname名稱
                    // The lists are cleared only when at least one of them is still empty; if both
                    // are already filled, the payload is ignored.
                    if (list_menu_apps_mc.Count > 0 && list_menu_apps_mc2.Count > 0) return;    //已經套過一次了，就不再做了
                    list_menu_apps_mc.Clear();
                    list_menu_apps_mc2.Clear();
                    foreach (var item in list)
                    {
                        var appFields = item.Split('|');
                        var exe = appFields[0];
                        var name = appFields[1];
                        var tag = appFields[2];

                        // The tag-to-name mapping is recorded for every entry, whether or not the
                        // executable exists, and a later entry with the same tag overwrites an
                        // earlier name.
                        this.dict_mc_exe_name[tag] = name;

                        // Menu items are only created for executables present on disk, because the
                        // icon below is extracted from the file itself.
                        if (File.Exists(exe))
                        {
                            // Menu items are WPF objects, so building them is queued on the UI
                            // dispatcher; the lambda captures this entry's exe, name and tag,
                            // which are declared inside the loop.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    //視窗
                                    var alreadyAdded = false;
                                    foreach (var menuItem in this.list_menu_apps_mc)
                                    {
                                        // Treats an item as already present if its tag matches
                                        // either the plain "MC:exe" form or the "MC:tag,exe" form
                                        // this method writes.
                                        if (menuItem.Tag.ToString() == ("MC:" + exe) || menuItem.Tag.ToString() == ("MC:" + tag + "," + exe))
                                        {
                                            alreadyAdded = true;
                                            break;
                                        }
                                    }
                                    if (alreadyAdded == false)
                                    {
                                        MenuItem MenuItem = new MenuItem();
                                        MenuItem.Header = name;
                                        // The tag combines both identifiers, e.g. tag A1 and exe
                                        // C:\a.exe give "MC:A1,C:\a.exe".
                                        MenuItem.Tag = "MC:" + tag + "," + exe;

                                        //加icon
                                        ImageSource icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.ExtractAssociatedIcon(exe).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                        // Wraps the icon associated with the executable, converted
                                        // to a WPF bitmap source, in a 16x16 Image used as the
                                        // menu icon.
                                        System.Windows.Controls.Image imgIcon = new System.Windows.Controls.Image();
                                        imgIcon.Source = icon;
                                        imgIcon.Height = 16;
                                        imgIcon.Width = 16;
                                        MenuItem.Icon = imgIcon;

                                        this.list_menu_apps_mc.Add(MenuItem);
                                    }

                                    //視窗>應用程式
                                    alreadyAdded = false;
                                    // Same duplicate check for the second list, whose items differ
                                    // only in using font size 13.
                                    foreach (var menuItem in this.list_menu_apps_mc2)
                                    {
                                        if (menuItem.Tag.ToString() == ("MC:" + exe) || menuItem.Tag.ToString() == ("MC:" + tag + "," + exe))
                                        {
                                            alreadyAdded = true;
                                            break;
                                        }
                                    }
                                    if (alreadyAdded == false)
                                    {
                                        MenuItem MenuItem = new MenuItem();
                                        MenuItem.FontSize = 13;
                                        MenuItem.Header = name;
                                        MenuItem.Tag = "MC:" + tag + "," + exe;

                                        ImageSource icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.ExtractAssociatedIcon(exe).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                        System.Windows.Controls.Image imgIcon = new System.Windows.Controls.Image();
                                        imgIcon.Source = icon;
                                        imgIcon.Height = 16;
                                        imgIcon.Width = 16;
                                        MenuItem.Icon = imgIcon;

                                        this.list_menu_apps_mc2.Add(MenuItem);

                                    }

                                    //調整最左上的Title上的圖示
                                    this.WindowTitleAddMCAppIcon();

                                    // Runs after every queued entry, so the title icons and
                                    // mini-mode width are recomputed once per added application.
                                    ChangeMiniModeWindowWidth();
                                }
                                catch (Exception ex)
                                {
                                    // A failure for one entry, such as icon extraction, is logged
                                    // here and does not stop the callbacks queued for other
                                    // entries.
                                    CommonLogs.Error(this, ex);
                                }

                            }));
                        }
                    }
                }
                else if (strTopic == "App_InstalledAppidList")
                {
                    // Payload is a comma-separated list of app ids. Unlike the previous topic,
                    // both lists are cleared and rebuilt each time this arrives, under a lock on
                    // list_menu_apps.
                    List<string> list = strParam.Split(',').ToList(); //appid
                    lock (this.list_menu_apps)
                    {
                        this.list_menu_apps.Clear();
                        this.list_menu_apps2.Clear();
                        foreach (var appid in list)
                        {
                            // The running application is never listed in its own menu.
                            if (appid == Prop.AppID) continue;

                            // The root path is concatenated directly, so it must end with a
                            // separator; e.g. root "D:\Root\" and appid "X1" give
                            // "D:\Root\AppFiles\X1".
                            var appdir = Prop.AppGlobalRootPath + "AppFiles\\" + appid;

                            //AppInfo.xml
                            var appname = "";
                            var appxml = Path.Combine(appdir, "AppInfo.xml");
                            if (File.Exists(appxml))
                            {
                                // Takes the first property element whose key attribute is APPNAME;
                                // if none exists, appname stays empty.
                                var appname2 = XDocument.Load(appxml)
                                    .Descendants("property")
                                    .Where(e => (string)e.Attribute("key") == "APPNAME")    //取得APPINFO的 key="APPNAME"
                                    .FirstOrDefault();                                      //取第一個(理論上也只有一個)

                                if (appname2 != null)
                                {
                                    // Reads the element's last attribute, so the value must come
                                    // after key in the XML; e.g. <property key="APPNAME"
                                    // value="Quotes"/> yields "Quotes".
                                    appname = appname2.LastAttribute.Value.ToString();      //取value屬性
                                }
                            }

                            // Apps without a readable name are skipped. An empty strParam or a
                            // trailing comma produces an empty id, which is skipped here as well.
                            if (appid != "" && appname != "")
                            {
                                // Queues the item creation on the UI thread; the lambda captures
                                // appid, appname and appdir from this iteration.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        var alreadyAdded = false;
                                        foreach (var item in this.list_menu_apps)
                                        {
                                            // Items are identified only by their "APPID:" tag, so
                                            // the same id is never added twice to a list.
                                            if (item.Tag.ToString() == ("APPID:" + appid))
                                            {
                                                alreadyAdded = true;
                                                break;
                                            }
                                        }
                                        //掛到MenuItem下
                                        if (alreadyAdded == false)
                                        {
                                            MenuItem MenuItem = new MenuItem();
                                            MenuItem.Header = appname;  //TASK0035352 "視窗選單進入應用程式是模糊的" 顯示應用程式名稱
                                            MenuItem.Tag = "APPID:" + appid;

                                            //加app icon
                                            var appimg = Path.Combine(appdir, "AppImg.png");
                                            // The icon is optional; without AppImg.png the item is
                                            // shown with its text alone.
                                            if (File.Exists(appimg))
                                            {
                                                System.Windows.Controls.Image imgIcon = new System.Windows.Controls.Image();
                                                imgIcon.Source = Func.GetImageFromFile(this, appimg, System.Drawing.Imaging.ImageFormat.Png, true);
                                                imgIcon.Height = 16;
                                                imgIcon.Width = 16;
                                                MenuItem.Icon = imgIcon;
                                            }
                                            this.list_menu_apps.Add(MenuItem);
                                        }

                                        //掛到>視窗>應用程式下
                                        alreadyAdded = false;
                                        // Same check and construction for the submenu list, whose
                                        // items use font size 13.
                                        foreach (var item in this.list_menu_apps2)
                                        {
                                            if (item.Tag.ToString() == "APPID:" + appid)
                                            {
                                                alreadyAdded = true;
                                                break;
                                            }
                                        }

                                        if (alreadyAdded == false)
                                        {
                                            MenuItem MenuItem = new MenuItem();
                                            MenuItem.FontSize = 13;
                                            MenuItem.Header = appname;
                                            MenuItem.Tag = "APPID:" + appid;

                                            var appimg = Path.Combine(appdir, "AppImg.png");
                                            if (File.Exists(appimg))
                                            {
                                                System.Windows.Controls.Image imgIcon = new System.Windows.Controls.Image();
                                                imgIcon.Source = Func.GetImageFromFile(this, appimg, System.Drawing.Imaging.ImageFormat.Png, true); ;
                                                imgIcon.Height = 16;
                                                imgIcon.Width = 16;
                                                MenuItem.Icon = imgIcon;
                                            }
                                            this.list_menu_apps2.Add(MenuItem);
                                        }

                                        //調整最左上的Title上的圖示
                                        this.WindowTitleAddAppIcon();
                                        // Recomputed after each application entry, like the
                                        // executable branch above.
                                        ChangeMiniModeWindowWidth();
                                    }
                                    catch (Exception ex)
                                    {
                                        CommonLogs.Error(this, ex);
                                    }
                                }));
                            }
                        }
                        // Both lists are sorted by their tag string with the default comparer, and
                        // the fields are replaced with new List instances.
                        this.list_menu_apps = this.list_menu_apps.OrderBy(x =>
                        {
                            return x.Tag.ToString();
                        }).ToList();
                        this.list_menu_apps2 = this.list_menu_apps2.OrderBy(x =>
                        {
                            return x.Tag.ToString();
                        }).ToList();
                    }
                }
                else if (strTopic == "App_OnServerTimeDiff")
                {
                    // Stores the server time difference passed in lParam; strParam is not used.
                    this.timeDiff = lParam;
                }
                else if (strTopic == "App_OnReplayDate")
                {
                    var wdate = "";
                    // An empty date is ignored, so the previous replay date stays in effect.
                    if (string.IsNullOrEmpty(strParam)) return;

                    // Logs only when the date changes, which keeps repeated identical
                    // notifications out of the log.
                    if (this.log_ReplayDate != strParam)
                    {
                        this.log_ReplayDate = strParam;
                        CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayDate strParam=" + strParam);
                    }
                    this.replayDate = strParam;
                    wdate = this.replayDate;
                    if (!String.IsNullOrEmpty(wdate))
                    {
                        // Pushes the date to the view model for the menu display.
                        this.viewModel.UpdateMenuDate(replayDate);

                        //== Local端，顯示系統時間(TOPICId.App_OnReplayDate)
                        if (this._gobalSetting.QuoteType == QuoteTypeEnum.Local)
                        {
                            // The local-date text is made visible through the dispatcher so the
                            // element is changed on its owning thread; it is never hidden again
                            // here.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                text_localDate.Visibility = System.Windows.Visibility.Visible;
                            }));
                        }
                        //==
                    }
                }
                else if (strTopic == "App_OnReplayTime")
                {
                    if (string.IsNullOrEmpty(strParam)) return;

                    //log此topic的值
                    try
                    {
                        // The log comparison uses only the first five characters, so for values
                        // like "09:30:15" and "09:30:47" only the first is logged, giving at most
                        // one line per distinct prefix.
                        if (strParam.Length > 5)
                        {
                            if (this.log_ReplayTime != strParam.Substring(0, 5))
                            {
                                this.log_ReplayTime = strParam.Substring(0, 5);
                                CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayTime strParam=" + strParam);
                            }
                        }
                        else
                        {
                            if (this.log_ReplayTime != strParam)
                            {
                                this.log_ReplayTime = strParam;
                                CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayTime strParam=" + strParam);
                            }
                        }
                    }
                    catch (Exception) { }
                    //==

                    this.replaySecond = 0;

                    // The raw time string is stored and the counter counts every notification
                    // received, whether or not it was logged.
                    this.replayTime = strParam;
                    this.replayTimeCount += 1;
                    if (!String.IsNullOrEmpty(this.replayTime))
                    {
                        // 如果计时器已经存在，则先释放它
                        if (this.menuTimeTimer != null)
                        {
                            // Any existing menu timer is disposed and cleared on each time update,
                            // leaving the view model to show the new time.
                            this.menuTimeTimer.Dispose();
                            this.menuTimeTimer = null;
                        }

                        //顯示桌面日期上的秒數
                        this.viewModel.UpdateReplayMenuTime(this.replayTime);
                    }
                }
                else if (strTopic == "App_OnReplaySpeed")
                {
                    // Empty speeds are ignored; otherwise the speed is kept locally and mirrored
                    // into the global setting for other consumers.
                    if (string.IsNullOrEmpty(strParam)) return;

                    if (this.log_ReplaySpeed != strParam)
                    {
                        this.log_ReplaySpeed = strParam;
                        CommonLogs.Debug(this, "[OnSetTopic] App_OnReplaySpeed strParam=" + strParam);
                    }
                    this.replaySpeed = strParam;
                    this._gobalSetting.ReplaySpeed = this.replaySpeed;
                }
                else if (strTopic == "App_OnReplayDataType")
                {
                    // Same pattern as speed: ignore empty input, log on change, and store the
                    // value in the global setting.
                    if (string.IsNullOrEmpty(strParam)) return;

                    if (this.log_ReplayDataType != strParam)
                    {
                        this.log_ReplayDataType = strParam;
                        CommonLogs.Debug(this, "[OnSetTopic] App_OnReplayDataType strParam=" + strParam);
                    }
                    this._gobalSetting.ReplayDataType = strParam;
                }
                else if (strTopic == "App_ConnectionStatus")
                {
                    // Connection status is passed to the view model unchanged, with strParam and
                    // lParam as received.
                    this.viewModel.SetLightColor(strParam, lParam);
                }
                else if (strTopic == "App_GreeksList")
                {
                    String greeksList = strParam;
                    Boolean flagOG = false;
                    Boolean flagTG = false;
                    if (!String.IsNullOrEmpty(greeksList))
                    {
                        // Entries are semicolon-separated. Any entry starting with "DCoreGreeks"
                        // sets HasOG and any other entry sets HasTG; e.g. "DCoreGreeksA;Other"
                        // sets both. An empty list leaves all three settings untouched.
                        String[] greeksArray = greeksList.Split(';');
                        foreach (String greek in greeksArray)
                        {
                            if (greek.StartsWith("DCoreGreeks")) { flagOG = true; }
                            else { flagTG = true; }
                        }
                        this._gobalSetting.GreeksList = greeksList;
                        this._gobalSetting.HasOG = flagOG;
                        this._gobalSetting.HasTG = flagTG;
                    }
                }
                else if (strTopic == "App_WebSiteTitle")
                {
                    // The title is stored on the view model first, then copied to the menu header
                    // on the UI thread.
                    this.viewModel.WebSiteTitle = strParam;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        this.menuItem_WebSite.Header = this.viewModel.WebSiteTitle;
                    }));
                }
                else if (strTopic == "AppManager_Command")
                {
                    //line上有App被丟，主GUI要顯示有升級的功能
                    if (lParam == 6)
                    {
                        // lParam 6 shows the system-update indicator without inspecting strParam.
                        this.viewModel.SystemUpdateVisibility = Visibility.Visible;
                    }
                    //表示自己這支App更新了
                    else if (lParam == 1 || lParam == 2)
                    {
                        // For lParam 1 or 2, strParam must be JSON; invalid JSON throws and is
                        // logged by the outer catch. The indicator is shown only when both appid
                        // and ver are present and appid equals this application's id.
                        JObject o = JObject.Parse(strParam);
                        if (o != null)
                        {
                            var appid = "";
                            var ver = "";
                            if (o["appid"] != null) { appid = o["appid"].ToString(); }
                            if (o["ver"] != null) { ver = o["ver"].ToString(); }
                            if (!string.IsNullOrEmpty(appid) && !string.IsNullOrEmpty(ver) && appid == Prop.AppID)
                            {
                                this.viewModel.SystemUpdateVisibility = Visibility.Visible;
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
        /// Loads persisted Enable* flags into WidgetPermission. Most default to "0" and one
        /// defaults to "1" when nothing is stored. Keys with a ",N" suffix match the ControlName
        /// plus startup-parameter lookup in UpdateMenuItemByWidgetPermission. Each assignment
        /// overwrites whatever value the key held before.
        /// </summary>
        private void UpdateWidgetPermissionByPermanentData()
        {

            //(1.1)持倉額度查詢 (QueryHoldLimit)
            var value1 = Func.GetAppGlobalPermanentData("EnableQueryHoldLimit", "0", false);
            _gobalSetting.WidgetPermission["QueryHoldLimit"] = value1;

            //(1.2)持倉部位排序(QueryRiskPositionView) 預設關閉
            var value2 = Func.GetAppGlobalPermanentData("EnableRiskPosition", "0", false);
            _gobalSetting.WidgetPermission["QueryRiskPositionView"] = value2;

            //(1.3)風險監控 (QueryRiskView) 預設關閉
            var value3 = Func.GetAppGlobalPermanentData("EnableQueryRisk", "0", false);
            _gobalSetting.WidgetPermission["QueryRiskView"] = value3;



            //(2) 客戶端私有資料,用來存放系統保留變數
            //(2.1) 自動行權 (ExeAgreement) （原本是訂閱StockExeAgreement，改为走标准的订阅交易的形式，就是"ExeAgreement"功能）
            var value21 = Func.GetAppGlobalPermanentData("EnableAutoExercise", "0", false);
            _gobalSetting.WidgetPermission["ExeAgreement"] = value21;

            //(2.2)歷史委托（QueryHistoryOrderView,1）
            var value22 = Func.GetAppGlobalPermanentData("EnableQueryHistoryOrder", "0", false);
            // Keys such as "QueryHistoryOrderView,1" and ",2" let one control carry separate
            // permissions per startup parameter.
            _gobalSetting.WidgetPermission["QueryHistoryOrderView,1"] = value22;

            //(2.3)歷史成交 (QueryHistoryOrderView,2)
            var value23 = Func.GetAppGlobalPermanentData("EnableQueryHistoryFilled", "0", false);
            _gobalSetting.WidgetPermission["QueryHistoryOrderView,2"] = value23;

            //(2.4)對账单查询 (QueryDeliver,0)
            var value24 = Func.GetAppGlobalPermanentData("EnableQueryStatement", "0", false);
            _gobalSetting.WidgetPermission["QueryDeliver,0"] = value24;

            //(2.5)入金出金查询 -（QueryDeliver,1）
            var value25 = Func.GetAppGlobalPermanentData("EnableQueryDeliver", "0", false);
            _gobalSetting.WidgetPermission["QueryDeliver,1"] = value25;

            //(2.6)鎖定持仓 (LockReport)
            var value26 = Func.GetAppGlobalPermanentData("EnableLockReport", "0", false);
            _gobalSetting.WidgetPermission["LockReport"] = value26;

            //(2.8) 2024/09/14 - (ClosedPositionView)
            var value28 = Func.GetAppGlobalPermanentData("EnableClosedPosition", "1", false);
            // Defaults to "1", so this widget is enabled unless a stored value turns it off.
            _gobalSetting.WidgetPermission["ClosedPositionView"] = value28;

            //(2.12) 2024/09/14 - BD-ForwardExchange (有關遠期，大致上有以下：ForwardExchangeView、AmendSAPForward、TradeView-BDForward、OrderCenterView-BDForward、OrderCenterView-BDSAPForward、RiskView-BDForward、StatementView-BDForward、OrderSummaryView-BDForward )
            foreach (var item in this.BDMode_widgets)
            {
                // Every widget in BDMode_widgets is forced to "1" when BDMode is 1 and to "0" for
                // any other value, overriding earlier entries for the same keys.
                if (this._gobalSetting.BDMode == 1)
                {
                    _gobalSetting.WidgetPermission[item] = "1";
                }
                else
                {
                    _gobalSetting.WidgetPermission[item] = "0";
                }
            }

            // MC開通帳戶分組功能
            if (TCSystemName.StartsWith("mctrader"))
            {
                // Only ever sets "1"; when the name does not start with "mctrader", the key keeps
                // whatever value it already had.
                _gobalSetting.WidgetPermission["TradeAccountGroup"] = "1";
            }

            //(3) 系統監控設定，依系統監控設定
            if (_gobalSetting.GetWidgetPermission("SystemMonitorSetting") == "1")
            {
                // The system-monitor menu follows the SystemMonitorSetting permission, which this
                // method reads but does not write.
                this.menuItem_SystemMonitor.Visibility = Visibility.Visible;
            }
            else
            {
                this.menuItem_SystemMonitor.Visibility = Visibility.Collapsed;

                //清空setting檔
                try
                {
                    // When monitoring is not permitted, SystemMonitorSetting.ini beside the entry
                    // assembly is emptied rather than deleted; any error while doing so is
                    // ignored.
                    FileInfo MyFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    var path = MyFileInfo.Directory.FullName + "\\SystemMonitorSetting.ini";
                    if (File.Exists(path))
                    {
                        File.WriteAllText(path, string.Empty);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reveals widget menu items allowed by WidgetPermission, then hides separators that no
        /// longer enclose visible items. Everything runs on the dispatcher at ContextIdle.
        /// </summary>
        private void UpdateMenuItemByWidgetPermission()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    // Only items that are not yet visible are examined, and this pass only ever
                    // makes items visible, so calling it again never hides anything.
                    foreach (var menu in list_widget_menu)
                    {
                        System.Windows.Controls.MenuItem MenuItem = menu;
                        if (MenuItem != null && MenuItem != null && MenuItem.Items.Count > 0)
                        {
                            foreach (var item in MenuItem.Items)
                            {
                                var mi = item as System.Windows.Controls.MenuItem;
                                if (mi != null && mi.Visibility != System.Windows.Visibility.Visible)
                                {
                                    // Items without a MenuContext tag, such as plain entries or
                                    // separators, are left as they are.
                                    var menucontext = mi.Tag as MenuContext;
                                    if (menucontext != null)
                                    {
                                        //存取dict_StartUpParam參數，判斷是否為常用選項
                                        var startupParam = "";
                                        // dict_StartUpParam is keyed by header text; a missing
                                        // header leaves startupParam null, which the next check
                                        // treats like empty.
                                        dict_StartUpParam.TryGetValue(mi.Header.ToString(), out startupParam);
                                        if (!string.IsNullOrEmpty(startupParam))
                                        {
                                            // When a combined key exists it alone decides; e.g.
                                            // ControlName "QueryHistoryOrderView" with startup
                                            // parameter "2" checks "QueryHistoryOrderView,2".
                                            // Otherwise the plain ControlName permission is used.
                                            if (_gobalSetting.WidgetPermission.ContainsKey(menucontext.ControlName + ',' + startupParam))
                                            {
                                                // Any value other than "" or "0" counts as enabled,
                                                // so "1" or any other text shows the item.
                                                if (_gobalSetting.GetWidgetPermission(menucontext.ControlName + ',' + startupParam) != "" && _gobalSetting.GetWidgetPermission(menucontext.ControlName + ',' + startupParam) != "0")
                                                {
                                                    //非開啟分頁才有，有開啟分頁的不開啟window
                                                    var isnewchildwindow = "";
                                                    dict_NewChildWindow.TryGetValue(menucontext.ControlName + mi.Header.ToString(), out isnewchildwindow);
                                                    // dict_NewChildWindow is keyed by ControlName and
                                                    // header joined without a separator; a value of "2"
                                                    // keeps the item hidden even when permitted.
                                                    if (isnewchildwindow != "2")
                                                    {
                                                        mi.Visibility = System.Windows.Visibility.Visible;
                                                        // The parent menu is revealed together with its
                                                        // first permitted child.
                                                        MenuItem.Visibility = System.Windows.Visibility.Visible;
                                                        CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + menucontext.ControlName + " " + mi.Header?.ToString());
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Fallback when no combined key exists: the
                                                // permission of the control as a whole decides.
                                                if (_gobalSetting.GetWidgetPermission(menucontext.ControlName) != "" && _gobalSetting.GetWidgetPermission(menucontext.ControlName) != "0")
                                                {
                                                    //非開啟分頁才有，有開啟分頁的不開啟window
                                                    var isnewchildwindow = "";
                                                    dict_NewChildWindow.TryGetValue(menucontext.ControlName + mi.Header.ToString(), out isnewchildwindow);
                                                    if (isnewchildwindow != "2")
                                                    {
                                                        mi.Visibility = System.Windows.Visibility.Visible;
                                                        MenuItem.Visibility = System.Windows.Visibility.Visible;
                                                        CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + menucontext.ControlName + " " + mi.Header?.ToString());
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Items with no startup parameter are decided by the
                                            // control's own permission only.
                                            if (_gobalSetting.GetWidgetPermission(menucontext.ControlName) != "" && _gobalSetting.GetWidgetPermission(menucontext.ControlName) != "0")
                                            {
                                                //非開啟分頁才有，有開啟分頁的不開啟window
                                                var isnewchildwindow = "";
                                                dict_NewChildWindow.TryGetValue(menucontext.ControlName + mi.Header.ToString(), out isnewchildwindow);
                                                if (isnewchildwindow != "2")
                                                {
                                                    mi.Visibility = System.Windows.Visibility.Visible;
                                                    MenuItem.Visibility = System.Windows.Visibility.Visible;
                                                    CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + menucontext.ControlName + " " + mi.Header?.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //處理MenuItem分隔線
                    try
                    {
                        // Separator pass: for each pair of consecutive separators, the later one
                        // is shown only if a visible MenuItem lies between them. The first
                        // separator in a menu is never changed.
                        foreach (System.Windows.Controls.MenuItem menu in list_widget_menu)
                        {
                            if (menu != null)
                            {
                                List<int> list_seperator_index = new List<int>();
                                for (int i = 0; i < menu.Items.Count; i++)
                                {
                                    if (menu.Items[i] is System.Windows.Controls.Separator)
                                    {
                                        list_seperator_index.Add(i);
                                    }
                                }

                                // With separators at indexes [2,5,9], items 3–4 decide separator 5
                                // and items 6–8 decide separator 9; a single separator is left
                                // alone.
                                if (list_seperator_index.Count > 1) //前後個至少有兩個分隔線才檢查
                                {
                                    for (int i = 0; i < list_seperator_index.Count; i++)
                                    {
                                        var index = list_seperator_index[i];

                                        // The last separator has no successor, so it only acts as
                                        // the closing boundary of the previous pair.
                                        if (index != list_seperator_index.Last())
                                        {
                                            var index2 = list_seperator_index[i + 1];
                                            bool hasVisibleItem = false;
                                            // Scans only the items strictly between the two
                                            // separators and stops at the first visible MenuItem.
                                            for (int s = index + 1; s < index2; s++)
                                            {
                                                var item = menu.Items[s] as MenuItem;
                                                if (item != null)
                                                {
                                                    if (item.Visibility == Visibility.Visible)
                                                    {
                                                        hasVisibleItem = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            // index2 comes from the separator index list, so this
                                            // cast finds the separator recorded there.
                                            var sep = menu.Items[index2] as System.Windows.Controls.Separator;
                                            if (hasVisibleItem == false)
                                            {
                                                sep.Visibility = Visibility.Collapsed;
                                            }
                                            else
                                            {
                                                sep.Visibility = Visibility.Visible;
                                            }
                                        }
                                    }
                                }

                            }

                        }
                    }
                    catch { }


                }
                catch (Exception ex)
                {
                    // Errors from the visibility pass are logged; separator errors are swallowed
                    // by their own catch.
                    CommonLogs.Error(this, ex);
                }


                //帳戶分組功能
                if (_gobalSetting.GetWidgetPermission("TradeAccountGroup") == "1")
                {
                    // Runs after the try/catch, so the account-group menu and button are shown
                    // even if the earlier pass failed; unlike widget items, only the exact value
                    // "1" enables it.
                    this.menuItem_groupAcc.Visibility = Visibility.Visible;
                    CommonLogs.Debug(this, "[UpdateWidgetPermission] show " + menuItem_groupAcc.Header?.ToString());
                    this.btn_tradeGroup.Visibility = Visibility.Visible;
                }
            }));
        }
    }
}
