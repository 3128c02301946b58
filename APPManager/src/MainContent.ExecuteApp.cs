/*
 * Launches an installed app after a fixed chain of gates, each of which can end the call with a
 * DialogWindow (suppressed in silent modes) and a return. The gates are service-key membership, an
 * update already running for the app, exe config and AppInfo data, an optional run-key hash, a
 * per-app instance limit, and forced or offered updates. A pre-launch exe and a once-per-version
 * after-install exe run next. The app is then woken from a pool of pre-started silent processes,
 * opened as a web link, or started anew, and a new process is recorded by process id in shared
 * dictionaries. Modal dialogs and direct WPF access mean callers must be on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Xml.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using I4Framework;
using Serializable = I4Framework.Serializable;
using TCoreAPI;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Every result is a side effect: nothing is returned, and exceptions are logged rather
        /// than thrown. exec_param is a comma-separated list of NAME=VALUE pairs; this method reads
        /// WINTYPE=CHILD, WINNAME, SILENTMODE=1 or 2, and PID from it, and the whole string is also
        /// appended to the launched command line. restoreOpenApp skips every file-based gate and
        /// defers the loading dialog until the new process is idle. A still-loaded loadingWin is
        /// reused instead of a new loading dialog, and it also turns off the failure cleanup that
        /// would close that dialog.
        /// </summary>
        public void ExecuteApp(string exeFileName, string appId, string appCate, string timeStamp, string appName = "App", bool restoreOpenApp = false, string force_update = "0", bool askUpdate = true, layout_appid app = null, DialogWindow loadingWin = null, string uid = "", string exec_param = "", bool setOwner = true, bool registerTCore = false, string layout_name = "", bool doNotShowLoading = false)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] start " + appId + " layout_name = " + layout_name);

            try
            {
                // A name registered in dict_appName replaces whatever the caller passed, so the
                // default "App" only appears in dialogs for unregistered ids.
                if (dict_appName.ContainsKey(appId))
                {
                    appName = dict_appName[appId];
                }

                // Modes 1 and 2 suppress most error dialogs and start the exe through
                // StartProcessNoActivate. Mode 2 processes are also kept in
                // dict_appid_silent_process_id as spares, which a later mode 0 launch of the same
                // app wakes instead of starting a new process.
                int silent_mode = 0;// 0:不是silent,1:silent window,2:silent FRWindow

                // Stays null unless exec_param asks for a child window. A non-null value skips
                // both the optional update prompt and the loading dialog.
                string ptype = null;

                // Snapshot of the call's arguments, stored per process id once a process starts.
                // It is taken after the dict_appName lookup but before the WINNAME suffix is added
                // and before an empty uid is replaced by a generated one, so it keeps those
                // earlier values.
                struct_ExecuteApp structExecApp = new struct_ExecuteApp()
                {
                    _exeFileName = exeFileName,
                    _appId = appId,
                    _appCate = appCate,
                    _timeStamp = timeStamp,
                    _appName = appName,
                    _restoreOpenApp = restoreOpenApp,
                    _force_update = force_update,
                    _askUpdate = askUpdate,
                    _app = app,
                    _loadingWin = loadingWin,
                    _uid = uid,
                    _exec_param = exec_param,
                    _setOwner = setOwner,
                    _registerTCore = registerTCore,
                    _layout_name = layout_name,
                    _doNotShowLoading = doNotShowLoading,
                };;

                // Parsing errors are swallowed, so a malformed exec_param just leaves ptype null
                // and silent_mode 0.
                try
                {

                    if (!String.IsNullOrEmpty(exec_param))
                    {
                        // A case-sensitive substring test, so WINTYPE=CHILD anywhere in the string
                        // counts. The loop then looks for a WINNAME pair and compares the name
                        // upper-cased. With the default name, "WINTYPE=CHILD,WINNAME=Quote" turns
                        // the app name into "App - Quote". An empty WINNAME value stops the search
                        // without adding a suffix.
                        if (exec_param.Contains("WINTYPE=CHILD"))
                        {
                            ptype = "CHILD";

                            foreach (var execParam in exec_param.Split(','))
                            {
                                var nameValue = execParam.Split('=');
                                if (nameValue.Length > 1 && nameValue[0].ToUpper() == "WINNAME")
                                {
                                    if (String.IsNullOrEmpty(nameValue[1]))
                                    {
                                        break;
                                    }
                                    appName += " - " + nameValue[1];
                                    break;
                                }
                            }
                        }
                        // These are checked in this order, so a string containing both
                        // SILENTMODE=1 and SILENTMODE=2 gets mode 1.
                        if (exec_param.Contains("SILENTMODE=1"))
                        {
                            silent_mode = 1;
                        }
                        else if (exec_param.Contains("SILENTMODE=2"))
                        {
                            silent_mode = 2;
                        }
                    }
                }
                catch (Exception ex) { }

                // Called first because the service-key gate below tests membership in
                // AppServiceKeyList.
                Common.GetAppServiceKeyList();

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "1 AppServiceKeyList = " + AppServiceKeyList);


                // Values come from AppFilesPath\appId\AppInfo.xml. The result can be null: only
                // the branches that test for null handle that case, and the argument step further
                // down reads it without a check.
                Serializable.Property<string, string> dict_info = APPManager.Download.AppInfo.GetAppInfoMap(AppFilesPath + appId + "\\AppInfo.xml", this, true);

                // The Master2 app bypasses both the service-key gate and the update-in-progress
                // gate.
                if (appId != "Master2")
                {
                    // The ServiceKey value is first passed through Common.RSADecrypt and, when
                    // that yields an empty string, used as stored. The app is refused when the
                    // resulting key is empty or not in AppServiceKeyList. With no AppInfo or no
                    // ServiceKey entry, this gate is skipped entirely.
                    if (dict_info != null && dict_info.ContainsKey("ServiceKey"))
                    {
                        string sc1 = Common.RSADecrypt(dict_info["ServiceKey"].ToString());
                        if (String.IsNullOrEmpty(sc1))
                        {
                            sc1 = dict_info["ServiceKey"].ToString();
                        }

                        if (String.IsNullOrEmpty(sc1) || !AppServiceKeyList.Contains(sc1))
                        {
                            // Only an interactive, visible launch shows the refusal dialog. Silent
                            // or loading-suppressed calls still return without starting anything.
                            if (!doNotShowLoading && silent_mode == 0)
                            {
                                DialogWindow dw = new DialogWindow(Define.DialogType.VERIFY_APP_NOT_IN_SERVICE_KEY, true, appName, "", true) { };
                                // Every dialog in this method uses the same ownership pattern. The
                                // main window becomes owner only when it is meant to be shown and
                                // is loaded, and window style "4" centres the dialog on screen. If
                                // touching the main window throws, the dialog centres itself,
                                // appears in the taskbar and gets a title built from the
                                // login-window title resource plus a culture-specific postfix, so
                                // it can still be found without an owner.
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                    {
                                        dw.Owner = Application.Current.MainWindow;
                                    }
                                    if (MainWindowPostfix == "4")
                                    {
                                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    dw.ShowInTaskbar = true;
                                    dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                }

                                dw.ShowDialog();
                                GrayWindow(false);
                            }
                            return;
                        }
                    }

                    // With the newer list UI, a launch is refused while the app's list item
                    // reports an update: isUpdateing set, the cancel button visible, or the id
                    // queued in update_queue. The foreach casts every stack-panel child to
                    // AppListItemSmall, so any other child type throws and ends the call in the
                    // outermost catch.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        foreach (AppListItemSmall _getAppListItem in AppManagement.self.stackPanel.Children)
                        {
                            if (_getAppListItem != null && _getAppListItem.appId == appId)
                            {
                                if (!_getAppListItem.isUpdateing && _getAppListItem.btn_cancel.Visibility != Visibility.Visible && !update_queue.Contains(appId))
                                {
                                    break;
                                }
                                else
                                {
                                    // Queued on the dispatcher rather than run inline, so the
                                    // method returns before the item shows its updating state.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { _getAppListItem.ShowAppUpdating(); }));
                                    return;
                                }
                            }
                        }
                    }
                }


                // current_pwd holds APPURL, and a non-empty value later sends the launch down the
                // web-link path. current_svr is the key passed on the command line, and config_svr
                // is the key used for the run-key hash. current_url "1" enables the login request
                // on the web path.
                string current_pwd = "";
                string current_svr = "";
                string config_svr = "";
                string current_url = "0";

                // Every file-based gate below, including the instance limit, updates and helper
                // exes, is skipped when restoring or when the exe is missing. Those launches go
                // straight to argument building.
                if (!restoreOpenApp && File.Exists(exeFileName))
                {
                    string configFile = exeFileName + ".config";

                    // With an exe.config present the gates are strict: read failures, a missing
                    // AppInfo and a bad run key all show dialogs. The branch for a missing config
                    // returns quietly when AppInfo is missing and has no run-key check.
                    if (File.Exists(configFile))
                    {
                        try
                        {
                            // The first setting element whose name attribute is ServiceKey
                            // supplies config_svr through its value child. When the config has no
                            // such setting, the AppInfo ServiceKey is used instead, with the same
                            // decrypt-then-raw fallback.
                            XElement appSetting = XDocument.Load(configFile)
                                .Descendants("setting")
                                 .Where(e => (string)e.Attribute("name") == "ServiceKey")
                               .FirstOrDefault();

                            if (appSetting == null)
                            {
                                // dict_info can still be null here, and the null check comes after
                                // this block. A null value therefore throws into the catch below
                                // and is reported as a config error rather than as a missing
                                // AppInfo.
                                if (dict_info.ContainsKey("ServiceKey"))
                                {
                                    config_svr = Common.RSADecrypt(dict_info["ServiceKey"].ToString());
                                    if (String.IsNullOrEmpty(config_svr))
                                    {
                                        config_svr = dict_info["ServiceKey"].ToString();
                                    }
                                }
                            }
                            else
                            {
                                config_svr = Common.RSADecrypt(appSetting.Element("value").Value);
                                if (String.IsNullOrEmpty(config_svr))
                                {
                                    config_svr = appSetting.Element("value").Value;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure reading the config, such as malformed XML or a setting
                            // with no value element, ends the launch. This dialog ignores
                            // silent_mode and doNotShowLoading, so it is shown even in silent
                            // launches.
                            DialogWindow dw = new DialogWindow(Define.DialogType.APP_CONFIG_ERROR, true, appName, "", true) { };
                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    dw.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex2)
                            {
                                dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dw.ShowInTaskbar = true;
                                dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                            }
                            dw.ShowDialog();
                            return;
                        }


                        // In a normal launch, a missing AppInfo shows a read-failure dialog and
                        // then calls ReDownloadErrorApp for the id. Silent launches only return.
                        if (dict_info == null)
                        {
                            if (silent_mode == 0)
                            {
                                DialogWindow dw = new DialogWindow(Define.DialogType.APP_APPDIR_READ_FAIL, true, appName, "", true) { };
                                try
                                {
                                    if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                    {
                                        dw.Owner = Application.Current.MainWindow;
                                    }
                                    if (MainWindowPostfix == "4")
                                    {
                                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    dw.ShowInTaskbar = true;
                                    dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                }
                                dw.ShowDialog();

                                ReDownloadErrorApp(appId);
                            }
                            return;
                        }

                        // An app flagged COMINGSOON=1 returns without any dialog. Nothing has been
                        // shown yet, so no cleanup is needed.
                        if (dict_info.ContainsKey("COMINGSOON") && dict_info["COMINGSOON"] == "1")
                        {
                            return;
                        }

                        if (dict_info.ContainsKey("APPDIR"))
                        {
                            string appDIR = dict_info["APPDIR"].ToString();
                        }

                        if (dict_info.ContainsKey("APPURL"))
                        {
                            current_pwd = dict_info["APPURL"].ToString();
                        }

                        if (dict_info.ContainsKey("URL"))
                        {
                            current_url = dict_info["URL"].ToString();
                        }

                        // Same decrypt-then-raw fallback as the other ServiceKey reads. This value
                        // is the one that goes into the command line.
                        if (dict_info.ContainsKey("ServiceKey"))
                        {
                            current_svr = Common.RSADecrypt(dict_info["ServiceKey"].ToString());
                            if (String.IsNullOrEmpty(current_svr))
                            {
                                current_svr = dict_info["ServiceKey"].ToString();
                            }
                        }

                        // When UseRunKey is "1", AppInfo must carry a RUNKEY equal to
                        // Base64(MD5(UTF-8 bytes of appId + config_svr)). MD5 gives 16 bytes, so a
                        // matching key is always 24 characters ending in "==". For appId "A1" and
                        // config_svr "K", the hash input is the three bytes of "A1K". A missing
                        // RUNKEY is treated the same as a wrong one.
                        if (UseRunKey == "1")
                        {
                            if (dict_info.ContainsKey("RUNKEY"))
                            {
                                string param_run_key = dict_info["RUNKEY"].ToString();
                                // The hash uses config_svr, which comes from the exe config when
                                // it has a ServiceKey setting, not the AppInfo-derived
                                // current_svr.
                                byte[] input3 = System.Text.Encoding.UTF8.GetBytes(appId + config_svr);
                                string run_key = Convert.ToBase64String(MD5.Create().ComputeHash(input3));

                                if (param_run_key != run_key)
                                {
                                    if (silent_mode == 0)
                                    {
                                        DialogWindow dw = new DialogWindow(Define.DialogType.APP_RUNKEY_ERROR, true, appName, "", true) { };
                                        try
                                        {
                                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                            {
                                                dw.Owner = Application.Current.MainWindow;
                                            }
                                            if (MainWindowPostfix == "4")
                                            {
                                                dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            dw.ShowInTaskbar = true;
                                            dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                        }
                                        dw.ShowDialog();
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                if (silent_mode == 0)
                                {
                                    DialogWindow dw = new DialogWindow(Define.DialogType.APP_RUNKEY_ERROR, true, appName, "", true) { };
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            dw.Owner = Application.Current.MainWindow;
                                        }
                                        if (MainWindowPostfix == "4")
                                        {
                                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        dw.ShowInTaskbar = true;
                                        dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                    }
                                    dw.ShowDialog();
                                }
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Without an exe.config, a missing AppInfo ends the launch silently, with
                        // no dialog and no re-download.
                        if (dict_info == null)
                        {
                            return;
                        }

                        if (dict_info.ContainsKey("COMINGSOON") && dict_info["COMINGSOON"] == "1")
                        {
                            return;
                        }

                        if (dict_info.ContainsKey("APPDIR"))
                        {
                            string appDIR = dict_info["APPDIR"].ToString();
                        }

                        if (dict_info.ContainsKey("APPURL"))
                        {
                            current_pwd = dict_info["APPURL"].ToString();
                        }

                        if (dict_info.ContainsKey("URL"))
                        {
                            current_url = dict_info["URL"].ToString();
                        }

                        if (dict_info.ContainsKey("ServiceKey"))
                        {
                            current_svr = Common.RSADecrypt(dict_info["ServiceKey"].ToString());
                            if (String.IsNullOrEmpty(current_svr))
                            {
                                current_svr = dict_info["ServiceKey"].ToString();
                            }
                        }
                    }
                    // Instance limit: running processes whose executable path starts with
                    // AppRootPath\AppFiles\appId are counted, and the launch is refused once the
                    // count reaches the limit. With a limit of 2 and two such processes, 2 >= 2
                    // blocks a third. Any exception in this block is swallowed and the launch
                    // proceeds.
                    if (dict_appid_instance_limit.ContainsKey(appId))
                    {
                        try
                        {
                            int count = 0;
                            try
                            {
                                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                using (var results = searcher.Get())
                                {
                                    // Joins the live process list with the WMI Win32_Process rows
                                    // by id to get each executable path. WMI reports ProcessId as
                                    // a uint, hence the double cast. A process that exits between
                                    // the two snapshots simply drops out of the join.
                                    var query = from p in Process.GetProcesses()
                                                join mo in results.Cast<ManagementObject>()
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
                                            if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId))
                                            {
                                                count++;
                                                continue;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If WMI fails, paths are read through Process.MainModule instead.
                                // Processes whose module cannot be read, commonly ones owned by
                                // other users or running elevated, throw and are skipped, so they
                                // are not counted.
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                foreach (Process pp in Process.GetProcesses())
                                {
                                    try
                                    {
                                        if (pp.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + appId))
                                        {
                                            count++;
                                        }
                                    }
                                    catch (Exception exx) { continue; }
                                }
                            }

                            if (count >= dict_appid_instance_limit[appId])
                            {
                                if (silent_mode == 0)
                                {
                                    DialogWindow dw = new DialogWindow(Define.DialogType.VERIFY_APP_OVER_INSTANCED, true, appName, "", true) { };

                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            dw.Owner = Application.Current.MainWindow;
                                        }
                                        if (MainWindowPostfix == "4")
                                        {
                                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        dw.ShowInTaskbar = true;
                                        dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                                    }

                                    dw.ShowDialog();
                                }
                                return;
                            }
                        }
                        catch (Exception ex) { }
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] " + appId + " dict_force_update.count=" + dict_force_update.Count.ToString());

                    // dict_force_update maps an app id to the version it must reach. An update is
                    // forced when the installed APPVER is empty or CompareVersion2(app_force_ver,
                    // app_curr_ver) returns true. Otherwise the entry is removed so later launches
                    // skip the comparison.
                    if (dict_force_update.ContainsKey(appId))
                    {
                        string app_force_ver = dict_force_update[appId];
                        string app_curr_ver = dict_info["APPVER"];
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] " + appId + " app_curr_ver=" + app_curr_ver + " app_force_ver=" + app_force_ver);

                        if (String.IsNullOrEmpty(app_curr_ver) || ((!String.IsNullOrEmpty(app_force_ver)) && (CompareVersion2(app_force_ver, app_curr_ver))))
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] " + appId + " 強制更新 " + app_force_ver);

                            // The dialog's result is not read, so after it closes the update
                            // starts whatever the user chose.
                            DialogWindow dw = new DialogWindow(Define.DialogType.APP_QUESTION_UPDATE, true, appName, "1", true) { };
                            dw.appId = appId;
                            dw.appName = appName;
                            dw.ExeFileName = exeFileName;
                            dw.appCate = appCate;
                            dw.timeStamp = timeStamp;
                            try
                            {
                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                {
                                    dw.Owner = Application.Current.MainWindow;
                                }
                                if (MainWindowPostfix == "4")
                                {
                                    dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dw.ShowInTaskbar = true;
                                dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                            }
                            if (MainWindowPostfix == "4")
                            {
                                dw.Topmost = true;
                            }

                            dw.ShowDialog();

                            // Marks the app as waiting to execute, and DoUpdate is asked to
                            // auto-execute afterwards. The mark is cleared only when a later
                            // launch actually starts a process.
                            hash_waitToExec_app[appId] = appId;

                            // The newer list UI passes the required version to DoUpdate; the older
                            // AppList items are called without a version.
                            if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                GrayWindow(false);
                                foreach (AppListItemSmall _getAppListItem in list_appListItemSmall)
                                {
                                    if (_getAppListItem.appId == appId)
                                    {
                                        _getAppListItem.DoUpdate(app_force_ver, install_type: 2, autoExec: true);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (object child in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem _getAppListItem = child as AppListItem;
                                    if (_getAppListItem != null && _getAppListItem.appId == appId)
                                    {
                                        _getAppListItem.DoUpdate(install_type: 2, autoExec: true);
                                        break;
                                    }
                                }
                            }

                            return;
                        }
                        else
                        {
                            dict_force_update.Remove(appId);

                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] " + appId + " 目前版本比強制更新版本還要新 --> 移除 dict_force_update");
                        }
                    }
                    else if (askUpdate && hash_update_app.Contains(appId) && String.IsNullOrEmpty(ptype))
                    {
                        // The optional update is offered only when the caller allows asking, the
                        // app is in hash_update_app, and the launch is not a child window. Unless
                        // the main window is hidden or style "4" is active, the main window is
                        // shown and activated first. It is made topmost when either the
                        // AppManagerTopmost or the MainWindowTopmost property is "1".
                        if (MainWindowPostfix != "4" && DoNotShowMainWindow != "1")
                        {
                            Prop.MainWindow.Show();
                            Prop.MainWindow.Activate();

                            if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1")
                            {
                                Application.Current.MainWindow.Topmost = true;
                            }

                            if (Func.GetAppCommonProperty("MainWindowTopmost", "0").ToString() == "1")
                            {
                                Application.Current.MainWindow.Topmost = true;
                            }
                        }

                        // The caller's force_update is passed through here, while the forced path
                        // always passes "1".
                        DialogWindow dw = new DialogWindow(Define.DialogType.APP_QUESTION_UPDATE, true, appName, force_update, true) { };
                        dw.appId = appId;
                        dw.appName = appName;
                        dw.ExeFileName = exeFileName;
                        dw.appCate = appCate;
                        dw.timeStamp = timeStamp;
                        try
                        {
                            if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                            {
                                dw.Owner = Application.Current.MainWindow;
                            }
                            if (MainWindowPostfix == "4")
                            {
                                dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception ex)
                        {
                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dw.ShowInTaskbar = true;
                            dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture).ToString();
                        }
                        if (MainWindowPostfix == "4")
                        {
                            dw.Topmost = true;
                        }

                        dw.ShowDialog();

                        // Only an explicit OK starts the update. Cancelling or closing the dialog
                        // leaves DialogResult false or null, and the current version is launched
                        // instead.
                        if (dw.DialogResult.HasValue && (dw.DialogResult.Value))
                        {
                            hash_waitToExec_app[appId] = appId;
                            if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                            {
                                GrayWindow(false);
                                foreach (AppListItemSmall _getAppListItem in list_appListItemSmall)
                                {
                                    if (_getAppListItem.appId == appId)
                                    {
                                        _getAppListItem.DoUpdate(null, install_type: 2, autoExec: true);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (object child in AppList.self.stackPanel1.Children)
                                {
                                    AppListItem _getAppListItem = child as AppListItem;
                                    if (_getAppListItem != null && _getAppListItem.appId == appId)
                                    {
                                        _getAppListItem.DoUpdate(install_type: 2, autoExec: true);
                                        break;
                                    }
                                }
                            }

                            return;
                        }
                    }

                    // PREEXE is resolved under AppFilesPath\appId\APPDIR and, if the file exists,
                    // started hidden with no window. The UI thread blocks in WaitForExit until it
                    // finishes, so the app never starts before its pre-step.
                    if (dict_info.ContainsKey("PREEXE"))
                    {
                        string preExe = AppFilesPath + appId + "\\" + dict_info["APPDIR"] + "\\" + dict_info["PREEXE"];

                        if (File.Exists(preExe))
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[ExecuteApp] start pre-execute " + preExe);


                            var execInfo1 = new ProcessStartInfo();
                            execInfo1.FileName = preExe;

                            FileInfo fi = new FileInfo(preExe);
                            execInfo1.WorkingDirectory = fi.DirectoryName;

                            execInfo1.UseShellExecute = false;
                            execInfo1.WindowStyle = ProcessWindowStyle.Hidden;
                            execInfo1.CreateNoWindow = true;

                            if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                            {
                                execInfo1.Verb = "runas";
                            }

                            var eprocess1 = Process.Start(execInfo1);
                            eprocess1.WaitForExit();
                            eprocess1.Close();

                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, "[ExecuteApp] end pre-execute " + preExe);
                        }

                    }

                    // AfterInstallExe runs at most once per product version.
                    // AfterInstallExeVer.txt in the app folder holds a "name=version" line, and
                    // the run is skipped when the line for this exe matches the file's
                    // ProductVersion. Example: the file says "setup.exe=1.2" and ProductVersion is
                    // 1.2, so nothing runs. After an update to 1.3, the file is rewritten to
                    // "setup.exe=1.3" and the exe runs with /q /norestart while the UI thread
                    // waits.
                    if (dict_info.ContainsKey("AfterInstallExe"))
                    {
                        string AfterInstallExe = AppFilesPath + appId + "\\" + dict_info["APPDIR"] + "\\" + dict_info["AfterInstallExe"];

                        if (File.Exists(AfterInstallExe))
                        {
                            bool execAfterInstallExe = true;
                            string fileVersion = FileVersionInfo.GetVersionInfo(AfterInstallExe).ProductVersion;

                            string versionFile = AppFilesPath + appId + "\\AfterInstallExeVer.txt";
                            if (File.Exists(versionFile))
                            {
                                StreamReader sr = new StreamReader(versionFile);
                                string line = null;
                                string version = "";
                                try
                                {
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        string[] tmpArray = line.Split('=');
                                        if (tmpArray[0] == dict_info["AfterInstallExe"])
                                        {
                                            version = tmpArray[1];
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                                sr.Close();
                                if (version == fileVersion)
                                {
                                    execAfterInstallExe = false;
                                }
                            }
                            // The version file is rewritten before the exe starts, so a run that
                            // fails is not retried until the product version changes. The writer
                            // replaces the whole file with the single current line.
                            if (execAfterInstallExe)
                            {
                                try
                                {
                                    using (StreamWriter sw = new StreamWriter(versionFile))
                                    {
                                        string ver = String.Format("{0}={1}", dict_info["AfterInstallExe"], fileVersion);
                                        sw.WriteLine(ver);
                                    }
                                }
                                catch (Exception ex) { }

                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "execute AfterInstallExe " + AfterInstallExe);

                                Process.Start(new ProcessStartInfo(AfterInstallExe, "/q /norestart")).WaitForExit();
                            }
                        }
                    }
                }


                // UpdateXPL runs for every launch that reaches this point, restores included. The
                // TW version always passes an empty layout name, matching the empty layout used in
                // its arguments and in dict_processId_layoutName.
                if (Common.version_type == Common.VersionType.TW)
                {
                    UpdateXPL(appId, "");
                }
                else
                {
                    UpdateXPL(appId, layout_name);
                }


                // Both variables are captured by the handlers below. Every failure path disposes
                // the timer and closes the dialog, but only when the caller did not supply a live
                // loadingWin.
                DialogWindow loadingDialog = null;
                System.Threading.Timer appLoadingTimer = null;

                try
                {
                    try
                    {
                        // Calls that suppress loading and child-window launches get no loading
                        // dialog. A live loadingWin from the caller is reused; otherwise a new
                        // APP_LOADING dialog is built and tagged with the exe path, except for
                        // child windows.
                        if (!doNotShowLoading && String.IsNullOrEmpty(ptype))
                        {
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                loadingDialog = new DialogWindow(Define.DialogType.APP_LOADING, false, appName, "", setOwner)
                                {
                                    appId = appId,
                                };

                                if (String.IsNullOrEmpty(exec_param))
                                {
                                    loadingDialog.Tag = exeFileName;
                                }
                                else if (!exec_param.Contains("WINTYPE=CHILD"))
                                {
                                    loadingDialog.Tag = exeFileName;
                                }

                                if (MainWindowPostfix == "4")
                                {
                                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }

                                if (setOwner)
                                {
                                    try
                                    {
                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                        {
                                            loadingDialog.Owner = Application.Current.MainWindow;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }

                                // When restoring, the dialog built above is never shown. The
                                // background thread after launch creates and shows a fresh one
                                // once the process is idle.
                                if (!restoreOpenApp && (loadingWin == null || !loadingWin.IsLoaded))
                                {
                                    loadingDialog.Show();
                                    loadingDialog.Activate();


                                    int stopAppDueTime = 5000;

                                    // One-shot timer: after 5000 ms, ShowStopAppLoadingButton is
                                    // called on a thread-pool thread with the dialog as its state.
                                    // A period of 0 means it never repeats.
                                    appLoadingTimer = new System.Threading.Timer(
                                        this.ShowStopAppLoadingButton, loadingDialog, stopAppDueTime, 0);
                                }
                            }
                            else
                            {
                                loadingDialog = loadingWin;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, "[ExecuteApp] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }


                    // An empty uid is replaced by a new GUID in "N" form, which is 32 hex digits
                    // without dashes. It goes on the command line and into hash_pid_uid.
                    if (uid == "")
                    {
                        uid = Guid.NewGuid().ToString("N");
                    }


                    var psinfo = new ProcessStartInfo();
                    FileInfo fi2 = new FileInfo(exeFileName);
                    psinfo.WorkingDirectory = fi2.DirectoryName;


                    psinfo.FileName = exeFileName;
                    string tmp_param = "";
                    string current_APPARG = null;
                    // Argument precedence: an APPARG entry in AppInfo is used verbatim, without
                    // uid or exec_param. Otherwise TickDownloader.exe gets its own format, and any
                    // other exe gets the standard argument string. dict_info must be non-null
                    // here; a null value throws into the catch at the end, which closes the
                    // loading window.
                    if (dict_info.TryGetValue("APPARG", out current_APPARG))
                    {
                        psinfo.Arguments = current_APPARG;
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, appId + " Arguments=" + psinfo.Arguments);
                    }
                    else if (psinfo.FileName.Contains("TickDownloader.exe"))
                    {
                        // isActive is 0 when loading is suppressed or the launch is silent. With
                        // tick_download_file_path "C:\t\a.txt" and a visible launch, the arguments
                        // are file|display "C:\t\a.txt&1".
                        int isActive = 1;
                        if (doNotShowLoading || silent_mode == 1 || silent_mode == 2)
                        {
                            isActive = 0;
                        }

                        psinfo.Arguments = "file|display \"" + tick_download_file_path + "&" + isActive + "\"";

                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "TickDownloader.exe Arguments=" + psinfo.Arguments);

                        #region 不論new_exec_mode   都會kill此process --> 所以要判斷之前是否有執行過此檔案
                        // Uses the same WMI join and MainModule fallback as the instance check to
                        // look for any running process whose path contains TickDownloader.exe. If
                        // one is found, the loading dialog is closed at once, but the launch still
                        // goes ahead.
                        bool notStart = true;
                        try
                        {
                            using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                            using (var results = searcher.Get())
                            {
                                var query = from p in Process.GetProcesses()
                                            join mo in results.Cast<ManagementObject>()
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
                                        if (item.Path != null && item.Path.Contains("TickDownloader.exe"))
                                        {
                                            notStart = false;
                                            break;
                                        }
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            foreach (Process pp in Process.GetProcesses())
                            {
                                try
                                {
                                    if (pp.MainModule.FileName.Contains("TickDownloader.exe"))
                                    {
                                        notStart = false;
                                        break;
                                    }
                                }
                                catch (Exception exx) { }
                            }
                        }
                        if (!notStart && loadingDialog != null)
                        {
                            loadingDialog.Close();
                            loadingDialog = null;
                        }
                        #endregion
                    }
                    else
                    {
                        // existFile is 1 when no layout_appid was passed and 0 when one was. The
                        // first argument token is the TCSystemName value, or Prop.AppID when
                        // DebugMode.txt exists in the root path.
                        int existFile = 1;
                        if (app != null)
                        {
                            existFile = 0;
                        }

                        string script_name = Func.GetAppGlobalPermanentData("TCSystemName", "");
                        string exec_pwd = "";

                        if (Common.version_type == Common.VersionType.TW)
                        {
                            // TW format: first token, space,
                            // appId,key,culture,login,existFile,exec_pwd (exec_pwd is always empty
                            // here), space, uid, space, "_". The non-TW form inserts
                            // Common.pwd_md5 after exec_pwd and ends with the layout name or "_".
                            // Non-TW example with token "S", appId "A", key "K", culture "en",
                            // login "u", existFile 1, uid "abc" and no layout: "S
                            // A,K,en,u,1,,<pwd_md5> abc _".
                            psinfo.Arguments = (File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : script_name) + " " + appId + "," + current_svr + "," + Prop.AppCulture + "," + login_id + "," + existFile + "," + exec_pwd + " " + uid + " _";
                            // tmp_param mirrors the arguments for logging only. The login is
                            // masked by TCoreAPI.Util.MaskID and, in the non-TW form, the password
                            // hash is replaced by ****.
                            tmp_param = (File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : script_name) + " " + appId + "," + current_svr + "," + Prop.AppCulture + "," + TCoreAPI.Util.MaskID(login_id) + "," + existFile + "," + exec_pwd + " " + uid + " _";
                        }
                        else
                        {
                            psinfo.Arguments = (File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : script_name) + " " + appId + "," + current_svr + "," + Prop.AppCulture + "," + login_id + "," + existFile + "," + exec_pwd + "," + Common.pwd_md5 + " " + uid + " " + (layout_name == "" ? "_" : layout_name);
                            tmp_param = (File.Exists(Prop.AppRootPath + "DebugMode.txt") ? Prop.AppID : script_name) + " " + appId + "," + current_svr + "," + Prop.AppCulture + "," + TCoreAPI.Util.MaskID(login_id) + "," + existFile + "," + exec_pwd + ",****" + " " + uid + " " + (layout_name == "" ? "_" : layout_name);
                        }

                        // The caller's exec_param becomes one more space-separated token at the
                        // end. It is never added to APPARG or TickDownloader arguments.
                        if (exec_param != "")
                        {
                            psinfo.Arguments += " " + exec_param;
                            tmp_param += " " + exec_param;
                        }
                    }


                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "start get PID exec_param=" + exec_param);
                    // parent_pid stays -1 unless exec_param has a valid numeric PID entry. Silent
                    // mode 1 needs it to tie the child to a live parent, and silent mode 2 only
                    // pools processes that have it.
                    int parent_pid = -1;
                    if (!string.IsNullOrEmpty(exec_param))
                    {
                        // 改為data code中有PID值比較
                        foreach (var execParam in exec_param.Split(','))
                        {
                            var nameValue = execParam.Split('=');
                            if (nameValue.Length > 1)
                            {
                                if (nameValue[0].ToUpper() == "WINTYPE")
                                {
                                    var wintype = nameValue[1].ToUpper();
                                }
                                else if (nameValue[0].ToUpper() == "PID")
                                {
                                    if (int.TryParse(nameValue[1], out parent_pid))
                                    {
                                        if (appId == "Master2")
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "PID=" + parent_pid.ToString());
                                            Process eprocess_pid = Process.GetProcessById(parent_pid);
                                            if (eprocess_pid != null)
                                            {
                                                // For Master2, the parent gets the same
                                                // eprocess_Exited handler as launched processes.
                                                // Removing before adding means repeated launches
                                                // with the same PID leave a single subscription,
                                                // because delegates for the same method and target
                                                // compare equal. If the PID no longer exists,
                                                // GetProcessById throws and the call ends in the
                                                // launch-phase catch.
                                                eprocess_pid.Exited -= new EventHandler(eprocess_Exited);
                                                eprocess_pid.EnableRaisingEvents = true;
                                                eprocess_pid.Exited += new EventHandler(eprocess_Exited);
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "PID process add eprocess_Exited");
                                            }
                                            else
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "PID process is null");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        parent_pid = -1;
                                    }
                                }

                            }
                        }
                    }


                    Process eprocess = null;
                    if (silent_mode == 0)
                    {
                        // A normal launch first tries this app's spare pool, taking ids from the
                        // front. An id whose process has exited makes GetProcessById throw; that
                        // is logged and the loop moves to the next id, since the failed id was
                        // already removed.
                        if (dict_appid_silent_process_id.ContainsKey(appId))
                        {
                            while (dict_appid_silent_process_id[appId].Count > 0)
                            {
                                try
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "get Process from silent process...");
                                    int pp = dict_appid_silent_process_id[appId][0];
                                    dict_appid_silent_process_id[appId].RemoveAt(0);
                                    eprocess = Process.GetProcessById(pp);
                                    if (eprocess != null)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception(this, ex);
                                }
                            }
                        }
                        if (eprocess != null)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] get Process from silent process --> OK (pid=" + eprocess.Id + ")");
                            // A spare is woken by publishing a message instead of starting a
                            // process. For pid 4321 and exec_param "WINNAME=X", the message is
                            // "WakeUpSilentWindow,PID=4321,PAGENAME=,WINNAME=X". The loading
                            // dialog is closed and the method returns without registering the pid
                            // again.
                            string strParam = "WakeUpSilentWindow" + "," +
                                "PID=" + eprocess.Id +
                                ",PAGENAME=" +
                                ",";
                            strParam += exec_param;
                            object errorMsg = null;
                            QuoteAPI.TopicPublish("ProcessMessageServiceTopicName",
                                                0,
                                                strParam,
                                                ref errorMsg);

                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] TopicPublish topic=ProcessMessageServiceTopicName strParam=" + strParam);

                            if (loadingDialog != null)
                            {
                                loadingDialog.Close();
                                loadingDialog = null;
                            }
                            return;
                        }
                    }
                    else if (silent_mode == 2)
                    {
                        int keep_window_count = 3;//產生幾個視窗
                        // Mode 2 stops creating spares once the pool holds PrepareWindowCount
                        // entries, 3 by default. If the stored value is not an integer, TryParse
                        // sets the count to 0, so no spare is added while the app has any pool
                        // entry, even an empty one.
                        int.TryParse(Func.GetAppGlobalPermanentData("PrepareWindowCount", keep_window_count.ToString()), out keep_window_count);
                        if (dict_appid_silent_process_id.ContainsKey(appId) && dict_appid_silent_process_id[appId].Count >= keep_window_count)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] 備用視窗已足夠，不要再產生");
                            return;
                        }
                    }

                    FileInfo fi1 = new FileInfo(exeFileName);
                    // Web path, taken for a .url file or an APPURL value. These launches are never
                    // registered by process id; each way out closes the loading UI, sends
                    // EnableAppListItem plus the id to the toolbar, and returns. psinfo still has
                    // its default shell settings here, because the hidden no-shell settings are
                    // applied only after this branch.
                    if (fi1.Extension.ToUpper() == ".URL" || current_pwd != "")
                    {
                        if (Func.GetAppGlobalPermanentData("EnableWebSocket", "0") == "1")
                        {
                            // With EnableWebSocket and URL both "1", the base address comes from
                            // the first line of the .url file that starts with "URL=" in any case,
                            // and a trailing slash is added. That address is used to POST USER and
                            // PSWD form fields to ts-web/ts-web/algo-key.jsp, with both values
                            // escaped by Uri.EscapeUriString.
                            if (current_url == "1")
                            {
                                try
                                {
                                    string theUri = "";
                                    StreamReader sr = new StreamReader(exeFileName);
                                    string line = null;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        if (line.ToUpper().StartsWith("URL="))
                                        {
                                            theUri = line.Substring(4);
                                            break;
                                        }
                                    }
                                    sr.Close();
                                    if (!theUri.EndsWith("/"))
                                    {
                                        theUri += "/";
                                    }
                                    HttpWebRequest w = (HttpWebRequest)WebRequest.Create(theUri + "ts-web/ts-web/algo-key.jsp");
                                    if (m_proxy != null)
                                    {
                                        w.Proxy = m_proxy;
                                    }
                                    w.Method = "POST";
                                    w.KeepAlive = false;
                                    w.ServicePoint.Expect100Continue = false;
                                    w.ContentType = "text/plain";
                                    string body = null;

                                    string param = Uri.EscapeUriString("USER") + "=" + Uri.EscapeUriString(login_id) + "&" + Uri.EscapeUriString("PSWD") + "=" + Uri.EscapeUriString(Common.pwd_md5);
                                    byte[] byteData = UTF8Encoding.UTF8.GetBytes(param);
                                    w.ContentType = "application/x-www-form-urlencoded";
                                    w.ContentLength = byteData.Length;
                                    using (Stream postStream = w.GetRequestStream())
                                    {
                                        postStream.Write(byteData, 0, byteData.Length);
                                    }
                                    using (WebResponse response = w.GetResponse())
                                    {
                                        body = new StreamReader(response.GetResponseStream()).ReadToEnd();//JSON格式
                                        sr.Close();
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, body);
                                        // The response is parsed as a JSON object. When it has
                                        // ALGO-X3-KEY, the browser is opened at the base address
                                        // plus ts-web/#c=login&e=key; without it, only a log line
                                        // is written and nothing opens.
                                        var objs = Newtonsoft.Json.JsonConvert.DeserializeObject(body);
                                        if (objs != null)
                                        {
                                            var o = (Newtonsoft.Json.Linq.JObject)objs;

                                            #region 大陸版.會判斷權限
                                            if (o["ALGO-X3-KEY"] != null)
                                            {
                                                var algokey = o["ALGO-X3-KEY"].ToString();
                                                theUri += "ts-web/#c=" + login_id + "&e=" + algokey;
                                                try
                                                {
                                                    Process.Start(new ProcessStartInfo(theUri));
                                                }
                                                catch (Exception ex1)
                                                {
                                                    // If starting the address through the shell fails,
                                                    // it is retried with a named browser executable. A
                                                    // failure there escapes to the Win32Exception
                                                    // handler below.
                                                    Process.Start("iexplore", theUri);
                                                }
                                            }
                                            else
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "ALGO-X3-KEY not exist!!");
                                            }
                                            #endregion
                                        }
                                    }
                                }
                                catch (System.ComponentModel.Win32Exception ex1)
                                {
                                    // Both handlers run the same cleanup as a normal web launch.
                                    // Only the log differs, and Win32 failures also log the native
                                    // error code.
                                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "(" + ex1.NativeErrorCode + ") " + ex1.Message + Environment.NewLine + ex1.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);

                                        if (appLoadingTimer != null)
                                        {
                                            appLoadingTimer.Dispose();
                                            appLoadingTimer = null;
                                        }
                                        if (loadingDialog != null)
                                        {
                                            loadingDialog.Close();
                                            loadingDialog = null;
                                        }
                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, Define.MessageType.TOOLBAR, null, "EnableAppListItem" + appId);
                                        }
                                    }
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[ExecuteApp] url=1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                    if (loadingWin == null || !loadingWin.IsLoaded)
                                    {
                                        GrayWindow(false);

                                        if (appLoadingTimer != null)
                                        {
                                            appLoadingTimer.Dispose();
                                            appLoadingTimer = null;
                                        }
                                        if (loadingDialog != null)
                                        {
                                            loadingDialog.Close();
                                            loadingDialog = null;
                                        }
                                        if (appId != "")
                                        {
                                            Func.SendMessage(this, Define.MessageType.TOOLBAR, null, "EnableAppListItem" + appId);
                                        }
                                    }
                                    return;
                                }

                                // Reached after the request completes without an exception,
                                // whether or not a browser was opened. The cleanup mirrors the
                                // failure handlers.
                                Logger.Debug(this, "[ExecuteApp] eprocess is null appid=" + appId);
                                if (loadingWin == null || !loadingWin.IsLoaded)
                                {
                                    GrayWindow(false);

                                    if (appLoadingTimer != null)
                                    {
                                        appLoadingTimer.Dispose();
                                        appLoadingTimer = null;
                                    }
                                    if (loadingDialog != null)
                                    {
                                        loadingDialog.Close();
                                        loadingDialog = null;
                                    }
                                    if (appId != "")
                                    {
                                        Func.SendMessage(this, Define.MessageType.TOOLBAR, null, "EnableAppListItem" + appId);
                                    }
                                }
                            }
                            else
                            {
                                // When URL is not "1", the .url file or exe is handed to
                                // Process.Start without tracking the resulting process.
                                Process.Start(psinfo);
                                if (loadingWin == null || !loadingWin.IsLoaded)
                                {
                                    GrayWindow(false);

                                    if (appLoadingTimer != null)
                                    {
                                        appLoadingTimer.Dispose();
                                        appLoadingTimer = null;
                                    }
                                    if (loadingDialog != null)
                                    {
                                        loadingDialog.Close();
                                        loadingDialog = null;
                                    }
                                    if (appId != "")
                                    {
                                        Func.SendMessage(this, Define.MessageType.TOOLBAR, null, "EnableAppListItem" + appId);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Process.Start(psinfo);
                            if (loadingWin == null || !loadingWin.IsLoaded)
                            {
                                GrayWindow(false);

                                if (appLoadingTimer != null)
                                {
                                    appLoadingTimer.Dispose();
                                    appLoadingTimer = null;
                                }
                                if (loadingDialog != null)
                                {
                                    loadingDialog.Close();
                                    loadingDialog = null;
                                }
                                if (appId != "")
                                {
                                    Func.SendMessage(this, Define.MessageType.TOOLBAR, null, "EnableAppListItem" + appId);
                                }
                            }
                        }
                        // Web launches return here in every case, so none of the process
                        // registration below applies to them.
                        return;
                    }

                    // Native launches run hidden, with no shell and no console window.
                    // Administrators on Windows version 6 or later also get the runas verb.
                    psinfo.UseShellExecute = false;
                    psinfo.WindowStyle = ProcessWindowStyle.Hidden;
                    psinfo.CreateNoWindow = true;
                    if (Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                    {
                        psinfo.Verb = "runas";
                    }

                    // Silent launches go through StartProcessNoActivate, and its id is used only
                    // when greater than 0. A 0 or negative result leaves eprocess null and takes
                    // the failure path.
                    if (silent_mode == 1 || silent_mode == 2)
                    {
                        int pid = StartProcessNoActivate(exeFileName, psinfo.Arguments, psinfo.WorkingDirectory);
                        if (pid > 0)
                        {
                            eprocess = Process.GetProcessById(pid);
                        }
                    }
                    else
                    {
                        // Logged arguments use tmp_param so the login and password hash stay out
                        // of the log. For APPARG or TickDownloader launches tmp_param is empty, so
                        // non-TW logs the raw arguments while TW logs an empty string.
                        if (Common.IsTW)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] Process.Start Verb=" + psinfo.Verb + " Arguments=" + tmp_param);
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] Process.Start Verb=" + psinfo.Verb + " Arguments=" + (String.IsNullOrEmpty(tmp_param) ? psinfo.Arguments : tmp_param));
                        }

                        eprocess = Process.Start(psinfo);
                    }

                    // EnableRaisingEvents must be set before Exited can fire for the process.
                    if (eprocess != null)
                    {
                        eprocess.EnableRaisingEvents = true;
                        eprocess.Exited += new EventHandler(eprocess_Exited);
                    }

                    // No process: dispose the timer, close the loading dialog and re-enable the
                    // app's list item through a toolbar message. All of this is skipped when the
                    // caller owns a live loadingWin.
                    if (eprocess == null)
                    {
                        Logger.Debug(this, "[ExecuteApp] eprocess is null appid=" + appId);
                        if (loadingWin == null || !loadingWin.IsLoaded)
                        {
                            GrayWindow(false);

                            if (appLoadingTimer != null)
                            {
                                appLoadingTimer.Dispose();
                                appLoadingTimer = null;
                            }
                            if (loadingDialog != null)
                            {
                                loadingDialog.Close();
                                loadingDialog = null;
                            }
                            if (appId != "")
                            {
                                Func.SendMessage(this, Define.MessageType.TOOLBAR, null, "EnableAppListItem" + appId);
                            }
                        }
                        return;
                    }
                    else
                    {
                        // On success, the wait-to-execute mark is cleared and the new id is mapped
                        // to the uid, the app id and the argument snapshot. These maps are keyed
                        // by OS process id, so an id reused after a process exits overwrites the
                        // older entries.
                        hash_waitToExec_app.Remove(appId);

                        hash_pid_uid[eprocess.Id] = uid;
                        dict_pid_appid[eprocess.Id] = appId;
                        dict_processID_execParam[eprocess.Id] = structExecApp;
                        Logger.Debug(this, "[ExecuteApp] dict_processID_execParam add " + eprocess.Id + " " + structExecApp._app?.ToString() + "," + structExecApp._appName);

                        #region silent process app
                        // Mode 1 children are recorded under their parent id without duplicates.
                        // If no parent id was given or the parent is gone, eprocess_parent stays
                        // null and the new child is killed at once.
                        if (silent_mode == 1)
                        {
                            try
                            {
                                if (parent_pid != -1)
                                {
                                    if (!dict_parent_child_process_id.ContainsKey(parent_pid))
                                    {
                                        List<int> tmp = new List<int>();
                                        dict_parent_child_process_id[parent_pid] = tmp;
                                    }
                                    if (!(dict_parent_child_process_id[parent_pid].Contains(eprocess.Id)))
                                    {
                                        dict_parent_child_process_id[parent_pid].Add(eprocess.Id);
                                    }
                                }
                            }
                            catch (Exception ex) { }


                            Process eprocess_parent = null;
                            try
                            {
                                if (parent_pid != -1)
                                {
                                    eprocess_parent = Process.GetProcessById(parent_pid);
                                }
                            }
                            catch (Exception ex) { }
                            if (eprocess_parent == null)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] parent process (" + parent_pid.ToString() + ") not exist --> kill child process(" + eprocess.Id + ")");
                                eprocess.Kill();
                                return;
                            }
                        }
                        else if (silent_mode == 2)
                        {
                            // Mode 2 processes join the app's spare pool only when a parent id was
                            // given. Others keep running but are never pooled.
                            try
                            {
                                if (parent_pid != -1)
                                {
                                    if (!dict_appid_silent_process_id.ContainsKey(appId))
                                    {
                                        List<int> tmp = new List<int>();
                                        dict_appid_silent_process_id[appId] = tmp;
                                    }
                                    if (!(dict_appid_silent_process_id[appId].Contains(eprocess.Id)))
                                    {
                                        dict_appid_silent_process_id[appId].Add(eprocess.Id);
                                    }
                                }
                            }
                            catch (Exception ex) { }
                        }
                        #endregion

                        if (Common.version_type == Common.VersionType.TW)
                        {
                            dict_processId_layoutName[eprocess.Id] = "";
                        }
                        else
                        {
                            dict_processId_layoutName[eprocess.Id] = layout_name;
                        }


                        IntPtr hwnd = IntPtr.Zero;


                        try
                        {
                            // A worker thread waits up to 10000 ms for the new process to become
                            // idle for input, then stores the loading dialog under its id in
                            // dict_pid_loadingWin. WaitForInputIdle throws for a process without a
                            // message loop or one that already exited; the exception is swallowed
                            // and the wait just ends early. On the success path, this method never
                            // closes the loading dialog itself.
                            Thread _thread = new Thread(() =>
                            {
                                if (eprocess != null)
                                {
                                    try
                                    {
                                        eprocess.WaitForInputIdle(10000);
                                    }
                                    catch (Exception ex) { }


                                    if (eprocess != null)
                                    {
                                        dict_pid_loadingWin[eprocess.Id] = loadingDialog;
                                        try
                                        {
                                            // Restores skipped the dialog earlier, so one is
                                            // created here on the dispatcher through a synchronous
                                            // Invoke, but only when the caller has no live
                                            // loadingWin. The lambda assigns the captured
                                            // loadingDialog local, which is why the id is stored a
                                            // second time inside the callback.
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                            if ((loadingWin == null || !loadingWin.IsLoaded) && restoreOpenApp)//如果restoreOpenApp=true就不會有loadingDialog
                                            {
                                                loadingDialog = new DialogWindow(Define.DialogType.APP_LOADING, false, appName, "", setOwner)
                                                {
                                                    appId = appId,
                                                };

                                                if (MainWindowPostfix == "4")
                                                {
                                                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }

                                                if (setOwner)
                                                {
                                                    try
                                                    {
                                                        if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                                        {
                                                            loadingDialog.Owner = Application.Current.MainWindow;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                    }
                                                }
                                                loadingDialog.Show();
                                                loadingDialog.Activate();
                                                dict_pid_loadingWin[eprocess.Id] = loadingDialog;
                                            }
                                            }));
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, appId + " dict_pid_loadingWin[" + eprocess.Id + "] = loadingDialog " + ex.Message);
                                        }
                                    }
                                }
                            });
                            // Runs as an MTA foreground thread, so it keeps the manager process
                            // alive until its wait finishes.
                            _thread.SetApartmentState(ApartmentState.MTA);
                            _thread.Start();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "[ExecuteApp] 5 " + ex.Message + Environment.NewLine + ex.StackTrace);

                            // If the thread cannot be started, the loading window is closed
                            // through the dispatcher.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { CloseProcessLoadingWindow(); }));
                        }
                    }
                }
                catch (System.ComponentModel.Win32Exception ex2)
                {
                    // Failures during the launch phase close the loading window through
                    // CloseProcessLoadingWindow on the dispatcher. Win32 failures also log the
                    // native error code.
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "(" + ex2.NativeErrorCode + ") " + ex2.Message + Environment.NewLine + ex2.StackTrace);

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { CloseProcessLoadingWindow(); }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[ExecuteApp] 6 " + ex.Message + Environment.NewLine + ex.StackTrace);

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => { CloseProcessLoadingWindow(); }));
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // The outer handlers only log. Everything after the gates has its own catch-all
                // above, so failures that reach these handlers happen before any loading dialog
                // exists and leave no window to close.
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[ExecuteApp] 7 " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
