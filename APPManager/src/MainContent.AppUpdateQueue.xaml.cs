/*
 * Finds which installed apps need updating and starts those updates one at a time. It reads
 * installed versions from the AppInfo.xml file in each app folder under AppFilesPath and fetches
 * an app catalogue from the app-store server. PreLoadAppsIdFromServer parses that catalogue on a
 * worker thread into shared maps of server versions, update notes, names and forced versions.
 * LoadAppsIdFromServer shows the cached catalogue at once, fetches a fresh one in the background
 * and then arms forceUpdateTimer. The timer calls CheckForceUpdateQueue, which starts at most one
 * forced update per call, while CheckUpdateQueue and CheckUpdateQueue2 each take one entry from
 * update_queue per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;  
using I4Framework;
using I4Framework.Serializable;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Diagnostics;
using APPManager.Download;
using System.Windows.Interop;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using TCoreAPI;
using System.Security.AccessControl;
using System.Windows.Documents;
using System.Data;
using System.Windows.Media.Animation;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Created on the first SetForceUpdateTimer call and reused after that. Its callback,
        /// ForceUpdateApp, runs on a thread-pool thread, not the UI thread.
        /// </summary>
        public Timer forceUpdateTimer;
        /// <summary>
        /// The last accepted catalogue JSON, mirrored in the persisted "AppIdList" value. An empty
        /// string means none has been loaded yet.
        /// </summary>
        /// <summary>
        /// Maps an appid to the version a forced update must install. It is rebuilt by
        /// PreLoadAppsIdFromServer and drained by CheckForceUpdateQueue.
        /// </summary>
        /// <summary>
        /// -1 until the first failed pre-load records the server index to stop at.
        /// </summary>


        private static Dictionary<string, string> DetechInstallAppVersion()
        {
            // Result maps each folder name, used as the appid, to its APPVER value. A folder is
            // left out when it has no AppInfo.xml, the file cannot be read or the key is missing,
            // so the result can be empty but is never null. PreLoadAppsIdFromServer assigns this
            // result to dict_appid_install_ver.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[DetechInstallAppVersion] start");
                // Only direct subfolders are listed. If listing fails, for example because
                // AppFilesPath is missing, the outer catch logs the error and an empty map is
                // returned.
                foreach (string dir in Directory.GetDirectories(AppFilesPath))
                {
                    try
                    {
                        string appid = new DirectoryInfo(dir).Name;
                        // A name with a dot after its first character is skipped, so "1001.bak" is
                        // ignored. A name whose first character is a dot still passes, because
                        // IndexOf returns 0 and the test needs a value above 0.
                        if (appid.IndexOf('.') > 0)
                        {
                            continue;
                        }

                        // The path is built by joining the folder path, a backslash and the file
                        // name, so it follows Windows path rules.
                        string appInfoXmlFile = dir + "\\AppInfo.xml";
                        if (!File.Exists(appInfoXmlFile))
                        {
                            continue;
                        }

                        // A null map from the reader is treated the same as a missing file, and
                        // the folder is skipped.
                        Property<string, string> appInfos = Download.AppInfo.GetAppInfoMap(appInfoXmlFile, Application.Current, true);
                        if (appInfos == null)
                        {
                            continue;
                        }

                        if (!appInfos.ContainsKey("APPVER"))
                        {
                            continue;
                        }

                        // Uses an indexer assignment rather than Add, so setting the same appid
                        // twice overwrites the value instead of throwing.
                        dict[appid] = appInfos["APPVER"];
                        Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[DetechInstallAppVersion] " + appid + " " + appInfos["APPVER"]);
                    }
                    catch (Exception ex)
                    {
                        // The catch is inside the loop, so one unreadable folder is logged and
                        // skipped without ending the scan of the others.
                        Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[DetechInstallAppVersion] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in the outer scan are logged under a different tag from the one used by
                // the rest of this method.
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[PreDetectAppUpdates] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return dict;
        } 

        /// <summary>
        /// Runs the whole refresh on a new thread and returns at once, except on IsM2, where the
        /// caller waits. Each pass first rescans installed versions and then downloads and parses
        /// the catalogue. Any exception makes it switch servers and call itself again, up to the
        /// limit kept in PreLoadAppsIdFromServer_server_idx. Nothing is fetched unless
        /// NewAppManager is "2" or Common.IsTC4 is true.
        /// </summary>
        private static void PreLoadAppsIdFromServer()
        {
            var thread = new Thread(() =>
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[PreLoadAppsIdFromServer] start");

                    // The installed versions are replaced before the catalogue is parsed, so the
                    // forced-update checks below compare against what is on disk now.
                    dict_appid_install_ver = DetechInstallAppVersion();

                    if (NewAppManager == "2" || Common.IsTC4)
                    {
                        string server_url = ServerURL.Replace("https://", "").Replace("http://", "").Replace("/AppServlet/", "").Replace("/AppServlet", "").Replace("AppServlet/", "").Replace("AppServlet", "");
                        // An empty AppListURL setting leaves the url empty, and the whole fetch is
                        // skipped.
                        string url = Func.GetAppGlobalPermanentData("AppListURL", "", false).Replace("[AppManagerServer]", server_url);
                        Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[PreLoadAppsIdFromServer] AppListURL=" + url);

                        if (url != "")
                        {
                            // Language codes: culture zh-cht becomes "zh_tw", zh-chs becomes
                            // "zh_cn", and anything else becomes "en_us". The comparison ignores
                            // case because both sides are lower-cased.
                            String lang = "en_us";
                            if (Prop.AppCulture.ToLower() == "zh-cht")
                            {
                                lang = "zh_tw";
                            }
                            else if (Prop.AppCulture.ToLower() == "zh-chs")
                            {
                                lang = "zh_cn";
                            }

                            string region = "";
                            // Several comma-separated regions are chained with "&r=". Example:
                            // "1,2,3" becomes "1&r=2&r=3", which replaces [REGION]. A single value
                            // is used as it is.
                            string[] arr_regions = AppRegions.Split(',');
                            if (arr_regions.Length > 1)
                            {
                                foreach (var rg in arr_regions)
                                {
                                    if (region == "")
                                    {
                                        region += rg;
                                    }
                                    else
                                    {
                                        region = region + "&r=" + rg;
                                    }
                                }
                            }
                            else
                            {
                                region = AppRegions;
                            }

                            url = url.Replace("[REGION]", region).Replace("[LANG]", lang);

                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                            if (m_proxy != null)
                            {
                                request.Proxy = m_proxy;
                            }
                            request.Method = "GET";
                            request.KeepAlive = false;
                            request.ServicePoint.Expect100Continue = false;
                            request.ContentType = "text/plain";
                            // This pre-load allows 10 seconds, while LoadAppsIdFromServer allows
                            // 30 seconds for the same URL.
                            request.Timeout = 10000;

                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            {
                                using (Stream dataStream = response.GetResponseStream())
                                {
                                    if (dataStream == null)
                                    {
                                        dataStream.Close();
                                    }
                                    else
                                    {
                                        // Buffers the whole response body in memory, 4 KB at a
                                        // time, before decoding it.
                                        Byte[] buffer = new byte[4096];
                                        int bytesRead;
                                        MemoryStream ms = new MemoryStream();

                                        while ((bytesRead = dataStream.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            ms.Write(buffer, 0, bytesRead);
                                        }

                                        byte[] arrBuff = ms.ToArray();
                                        // The payload is first passed through Common.UnpackData.
                                        // If that result does not parse as JSON, the raw bytes are
                                        // decoded as UTF-8 instead, so either a packed or a plain
                                        // body is accepted.
                                        string data = Common.UnpackData(arrBuff);
                                        try
                                        {
                                            JsonConvert.DeserializeObject(data);
                                        }
                                        catch (Exception)
                                        {
                                            data = System.Text.Encoding.UTF8.GetString(arrBuff);
                                        }

                                        if (data != null)
                                        {
                                            // A new, non-blank response replaces json_appIdList
                                            // and is saved as the persistent "AppIdList" value. A
                                            // blank response keeps the previous catalogue, and
                                            // parsing below then uses that cached copy.
                                            if (!(json_appIdList == data) && data.Trim() != "")
                                            {
                                                Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[PreLoadAppsIdFromServer] get app list data ok!!");
                                                json_appIdList = data;
                                                Func.SetAppPermanentData("AppIdList", json_appIdList);
                                            }
                                            else
                                            {
                                                // This branch is reached when the response equals
                                                // the stored catalogue or is blank. Only "[]" is
                                                // written again, so an empty catalogue is still
                                                // saved.
                                                if (data.Trim() != "" && data.Trim() == "[]")
                                                {
                                                    json_appIdList = data;
                                                    Func.SetAppPermanentData("AppIdList", json_appIdList);
                                                }
                                            }

                                            // Parses json_appIdList rather than the response, so
                                            // the last accepted catalogue is used when the
                                            // response was blank. A value that is not a JSON array
                                            // skips the rebuild entirely.
                                            JArray jArr = JsonConvert.DeserializeObject(json_appIdList) as JArray;
                                            if (jArr != null)
                                            {
                                                foreach (JObject app_info in jArr)
                                                {
                                                    // The keys appid, appname, target_audience,
                                                    // force_update and category are read without null
                                                    // checks. If any is missing, ToString throws, the
                                                    // loop stops, and the outer catch switches servers
                                                    // and retries.
                                                    string appid = app_info["appid"].ToString();
                                                    string appName = app_info["appname"].ToString();
                                                    // A name held locally in dict_appName takes priority
                                                    // over the name from the server.
                                                    if (dict_appName.ContainsKey(appid))
                                                    {
                                                        appName = dict_appName[appid];
                                                    }
                                                    string target_audience = app_info["target_audience"].ToString();
                                                    string force_update = app_info["force_update"].ToString();
                                                    string category = app_info["category"].ToString();
                                                    string status_code = "0";
                                                    string version = "";
                                                    string update_info = "";
                                                    JToken app_tags = null;
                                                    if (app_info["tags"] != null)
                                                    {
                                                        app_tags = app_info["tags"];
                                                    }

                                                    bool isReviewapp = false;
                                                    JObject versionaInfoObj = null;
                                                    // A review build uses the "review" block when it
                                                    // exists and marks the entry with isReviewapp. Any
                                                    // other build, or an entry without that block, uses
                                                    // the "release" block.
                                                    if (isReviewVersion && app_info["review"] != null)
                                                    {
                                                        versionaInfoObj = app_info["review"] as JObject;
                                                        isReviewapp = true;
                                                    }

                                                    if (versionaInfoObj == null && app_info["release"] != null)
                                                    {
                                                        versionaInfoObj = app_info["release"] as JObject;
                                                    }

                                                    /* {
                                                     *    status_code:依 stats_status.sw_stats_status.status_code
                                                     *                  06 審核中
                                                     *                  08 審核未通過
                                                     *                  12 審核通過代表與 release
                                                     *    force_update: 0,
                                                     *    version: "1.0.24.0",
                                                     *    update_info: "2017/07/07更新\n更新內容說明"
                                                     * } */
                                                    if (versionaInfoObj != null)
                                                    {
                                                        // Fields from the chosen block override the
                                                        // defaults: status "0", an empty version and empty
                                                        // notes. Its force_update overrides the top-level
                                                        // value.
                                                        if (versionaInfoObj["status_code"] != null)
                                                        {
                                                            status_code = versionaInfoObj["status_code"].ToString();
                                                        }
                                                        if (versionaInfoObj["force_update"] != null)
                                                        {
                                                            force_update = versionaInfoObj["force_update"].ToString();
                                                        }
                                                        if (versionaInfoObj["version"] != null)
                                                        {
                                                            version = versionaInfoObj["version"].ToString();
                                                        }
                                                        if (versionaInfoObj["update_info"] != null)
                                                        {
                                                            update_info = versionaInfoObj["update_info"].ToString();
                                                        }
                                                    }

                                                    string install_version = "";
                                                    dict_appid_install_ver.TryGetValue(appid, out install_version);

                                                    // Status filter: an entry from a review block passes
                                                    // with status 06, 08 or 12, and an entry from a
                                                    // release block passes only with 12. Example: a
                                                    // release block with status "06", or no block at all
                                                    // (status "0"), is skipped and added to none of the
                                                    // maps.
                                                    if (isReviewapp)
                                                    {
                                                        if (!(status_code == "06" || status_code == "08" || status_code == "12"))
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    else if (status_code != "12")
                                                    {
                                                        continue;
                                                    }

                                                    // These maps are written with indexers and never
                                                    // cleared in this method. An app that stops passing
                                                    // the filter keeps the values it was given earlier.
                                                    dict_appid_server_ver[appid] = version;
                                                    dict_appid_update_info[appid] = update_info;
                                                    dict_appid_app_name[appid] = appName;

                                                    string forceBetaVersion = "";
                                                    string forceReleaseVersion = "";
                                                    if (app_info["forceBetaVersion"] != null)
                                                    {
                                                        forceBetaVersion = app_info["forceBetaVersion"].ToString();
                                                    }
                                                    if (app_info["forceReleaseVersion"] != null)
                                                    {
                                                        forceReleaseVersion = app_info["forceReleaseVersion"].ToString();
                                                    }
                                                    Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[PreLoadAppsIdFromServer] appid=" + appid + " forceBetaVersion=" + forceBetaVersion + " forceReleaseVersion=" + forceReleaseVersion + " server_ver=" + version + " install_ver=" + install_version + " force_update=" + force_update + " status_code=" + status_code);

                                                    string forceVersion = forceReleaseVersion;
                                                    if (isReviewVersion && !String.IsNullOrEmpty(forceBetaVersion))
                                                    {
                                                        if (String.IsNullOrEmpty(forceReleaseVersion))
                                                        {
                                                            forceVersion = forceBetaVersion;
                                                        }

                                                        if (!String.IsNullOrEmpty(forceReleaseVersion) && CompareVersion2(forceBetaVersion, forceReleaseVersion))
                                                        {
                                                            forceVersion = forceBetaVersion;
                                                        }
                                                    }

                                                    // Each app's old entry is removed before it is
                                                    // checked again, so an app whose forced version no
                                                    // longer applies drops out of the queue.
                                                    if (dict_force_update.ContainsKey(appid))
                                                    {
                                                        dict_force_update.Remove(appid);
                                                    }
                                                    // An app is queued only when it is installed with a
                                                    // known version and CompareVersion2(forceVersion,
                                                    // installed) is true. Apps that are not installed
                                                    // are never forced.
                                                    if (!String.IsNullOrEmpty(forceVersion) && dict_appid_install_ver.ContainsKey(appid) && !String.IsNullOrEmpty(dict_appid_install_ver[appid]) && CompareVersion2(forceVersion, dict_appid_install_ver[appid]))
                                                    {
                                                        dict_force_update[appid] = forceVersion;
                                                        Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[PreLoadAppsIdFromServer] appid=" + appid + " version=" + dict_appid_install_ver[appid] + " force_ver=" + forceVersion + " --> 需要強制更新");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[PreLoadAppsIdFromServer] data is null");
                                        }
                                    }
                                }
                            }
                            // Aborts the request after the response has been disposed, releasing
                            // its connection.
                            if (request != null)
                            {
                                request.Abort();
                                request = null;
                            }
                        }
                    }
                }
                catch (System.TimeoutException te)
                {
                    // Both catch blocks do the same thing. The first failure records the index
                    // returned by SwitchAppStoreServerUrl and retries. Later failures retry only
                    // while the new index differs from the recorded one. Example: if successive
                    // failures return 1, 2, 0 and then 1, the fourth failure does not retry.
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[PreLoadAppsIdFromServer] <TimeoutException> " + te.Message + Environment.NewLine + te.StackTrace);
                    Func.SystemLogger(Define.LogStatus.STAT, null, "do SwitchAppStoreServerUrl.....2");
                    // Each retry is a new call to PreLoadAppsIdFromServer, so it runs on another
                    // new thread.
                    int new_server_idx = MainContent.SwitchAppStoreServerUrl();
                    if (PreLoadAppsIdFromServer_server_idx == -1)
                    {
                        PreLoadAppsIdFromServer_server_idx = new_server_idx;
                        MainContent.PreLoadAppsIdFromServer();
                    }
                    else if (new_server_idx != PreLoadAppsIdFromServer_server_idx)
                    {
                        MainContent.PreLoadAppsIdFromServer();
                    }
                }
                catch (Exception ex)
                {
                    // General failures, including JSON and key errors from the parsing above, use
                    // the same switch-and-retry path as timeouts.
                    Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, "[PreLoadAppsIdFromServer] " + ex.Message + Environment.NewLine + ex.StackTrace);
                    Func.SystemLogger(Define.LogStatus.STAT, null, "do SwitchAppStoreServerUrl.....2");
                    int new_server_idx = MainContent.SwitchAppStoreServerUrl();
                    if (PreLoadAppsIdFromServer_server_idx == -1)
                    {
                        PreLoadAppsIdFromServer_server_idx = new_server_idx;
                        MainContent.PreLoadAppsIdFromServer();
                    }
                    else if (new_server_idx != PreLoadAppsIdFromServer_server_idx)
                    {
                        MainContent.PreLoadAppsIdFromServer();
                    }
                }
            });

            // The worker thread is set to the STA apartment before it starts, because the
            // apartment cannot be changed once a thread is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Retries call PreLoadAppsIdFromServer from inside the worker, so on IsM2 every retry
            // is joined too. The original caller then waits for the whole retry chain to finish.
            if (Common.IsM2)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// On the calling thread, it loads categories, restores the saved catalogue if none is in
        /// memory and sets AppRegions. A worker thread then fetches a fresh list, either by a GET
        /// to AppListURL or by a servlet request that sends installed versions, and arms the
        /// force-update timer. The key argument is used only by the servlet path, where it is sent
        /// as KEY.
        /// </summary>
        public void LoadAppsIdFromServer(string key="")
        {
            try
            {
                // This check includes MainWindowPostfix "4", which the fetch path below does not
                // check; the fetch uses Common.IsTC4 instead.
                if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    LoadCatetory();
                }

                // With no catalogue in memory, the saved "AppIdList" is shown right away, with
                // true as the second argument, before the fresh fetch runs. A read error leaves
                // the list empty.
                if (json_appIdList == "")
                {
                    try
                    {
                        json_appIdList = Func.GetAppPermanentData("AppIdList", "").ToString();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        json_appIdList = "";
                    }

                    if (!String.IsNullOrEmpty(json_appIdList))
                    {
                        UpdateAppListFromJsonString(json_appIdList, true, "");
                    }
                }

                // A system whose name starts with MCTrader and is not in Common.all_mc_system_name
                // reads MCPROREGIONS when LoginMCPRO is 1. All other cases read REGIONS. Both
                // default to "0". This must finish before the worker starts, because the worker
                // reads AppRegions.
                if (TCSystemName.StartsWith("MCTrader") && !Common.all_mc_system_name.Contains(TCSystemName))
                {
                    if (Common.LoginMCPRO == 1)
                    {
                        AppRegions = Func.GetAppGlobalPermanentData("MCPROREGIONS", "0", false).ToString();
                    }
                    else
                    {
                        AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                    }
                }
                else
                {
                    AppRegions = Func.GetAppGlobalPermanentData("REGIONS", "0", false).ToString();
                }

                // Everything below runs on a separate thread, so code in it that touches the UI
                // depends on the called methods to marshal to the dispatcher.
                Thread thread = new Thread(() =>
                {
                try
                {
                    // The URL is built the same way as in PreLoadAppsIdFromServer: host stripped
                    // from ServerURL, regions chained with "&r=", and language mapped to en_us,
                    // zh_tw or zh_cn.
                    if (NewAppManager == "2" || Common.IsTC4)
                    {
                        string server_url = ServerURL.Replace("https://", "").Replace("http://", "").Replace("/AppServlet/", "").Replace("/AppServlet", "").Replace("AppServlet/", "").Replace("AppServlet", "");
                        string url = Func.GetAppGlobalPermanentData("AppListURL", "", false).Replace("[AppManagerServer]", server_url);
                        Func.SystemLogger(Define.LogStatus.STAT, Application.Current, "[LoadAppsIdFromServer] AppListURL=" + url);

                        if (url != "")
                        {
                            String lang = "en_us";
                            if (Prop.AppCulture.ToLower() == "zh-cht")
                            {
                                lang = "zh_tw";
                            }
                            else if (Prop.AppCulture.ToLower() == "zh-chs")
                            {
                                lang = "zh_cn";
                            }

                            string region = "";
                            string[] arr_regions = AppRegions.Split(',');
                            if (arr_regions.Length > 1)
                            {
                                foreach (var rg in arr_regions)
                                {
                                    if (region == "")
                                    {
                                        region += rg;
                                    }
                                    else
                                    {
                                        region = region + "&r=" + rg;
                                    }
                                }
                            }
                            else
                            {
                                region = AppRegions;
                            }

                            url = url.Replace("[REGION]", region).Replace("[LANG]", lang);

                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                            if (m_proxy != null)
                            {
                                request.Proxy = m_proxy;
                            }
                            request.Method = "GET";
                            request.KeepAlive = false;
                            request.ServicePoint.Expect100Continue = false;
                            request.ContentType = "text/plain";
                            // Allows 30 seconds, three times the pre-load timeout.
                            request.Timeout = 30000;

                            // A failed fetch still calls UpdateAppListFromJsonString, with an
                            // empty string, and then switches servers. This method does not retry,
                            // and the timer below is still armed.
                            try
                            {
                                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                                {
                                    using (Stream dataStream = response.GetResponseStream())
                                    {
                                        if (dataStream == null)
                                        {
                                            dataStream.Close();
                                        }
                                        else
                                        {
                                            Byte[] buffer = new byte[4096];
                                            int bytesRead;
                                            MemoryStream ms = new MemoryStream();

                                            while ((bytesRead = dataStream.Read(buffer, 0, buffer.Length)) > 0)
                                            {
                                                ms.Write(buffer, 0, bytesRead);
                                            }

                                            byte[] arrBuff = ms.ToArray();
                                            // Uses the same decoding as the pre-load: unpack
                                            // first, then fall back to plain UTF-8 if the result
                                            // is not valid JSON.
                                            string data = Common.UnpackData(arrBuff);
                                            try
                                            {
                                                JsonConvert.DeserializeObject(data);
                                            }
                                            catch (Exception)
                                            {
                                                data = System.Text.Encoding.UTF8.GetString(arrBuff);
                                            }

                                            // Unlike the pre-load, the response goes straight to
                                            // the list update without being compared to
                                            // json_appIdList. Favourites are checked only after
                                            // the list has been rebuilt.
                                            UpdateAppListFromJsonString(data, false, url);
                                            CheckFavoriteApps();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logged with stage 0. Stage 1 is a per-folder scan error, stage 2
                                // an error in the worker and stage 3 an error on the calling
                                // thread.
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadAppsIdFromServer] 0 " + ex.Message + Environment.NewLine + ex.StackTrace);
                                UpdateAppListFromJsonString("", false, url);
                                Func.SystemLogger(Define.LogStatus.STAT, null, "do SwitchAppStoreServerUrl.....3");
                                SwitchAppStoreServerUrl();
                            }

                            if (request!=null) { request.Abort(); request = null; }
                        }
                    }
                    else
                    {
                        // Servlet path: scans folders with the same rules as
                        // DetechInstallAppVersion, but collects {ID, VER} dictionaries that are
                        // sent as IDS.
                        string[] dirs = Directory.GetDirectories(AppFilesPath);

                        List<Dictionary<string, string>> inapps = new List<Dictionary<string, string>>();
                        foreach (string dir in dirs)
                        {
                            try
                            {
                                string appid = new DirectoryInfo(dir).Name;
                                // A dotted folder name is skipped here for the same reason as in
                                // DetechInstallAppVersion.
                                if (appid.IndexOf('.') > 0)
                                {
                                    continue;
                                }

                                string appInfoXmlFile = dir + "\\AppInfo.xml";
                                if (!File.Exists(appInfoXmlFile))
                                {
                                    continue;
                                }

                                Property<string, string> appInfos = Download.AppInfo.GetAppInfoMap(appInfoXmlFile, this, true);
                                if (appInfos == null)
                                {
                                    continue;
                                }
                                if (!appInfos.ContainsKey("APPVER"))
                                {
                                    continue;
                                }

                                Dictionary<string, string> inappinfo = new Dictionary<string, string>();
                                inappinfo["ID"] = appid;
                                inappinfo["VER"] = appInfos["APPVER"];
                                inapps.Add(inappinfo);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadAppsIdFromServer] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }

                        WebRequestHelper webReq = new WebRequestHelper(ServerURL, "servlet", "00servlet");

                        var sendData = new Dictionary<string, object>();
                        sendData["IDS"] = inapps;
                        // Asks for the first page, index 0, of up to 150 entries. RV carries the
                        // review-build flag and REG carries the raw comma-separated AppRegions.
                        sendData["IDX"] = 0;
                        sendData["CNT"] = 150;
                        sendData["RV"] = isReviewVersion;
                        sendData["ALL"] = true;
                        sendData["REG"] = AppRegions;
                        sendData["KEY"] = key;
                        sendData["CATETYPE"] = "1";
                        sendData["CATE"] = "";
                        // The language code comes straight from the culture, so zh-CHT becomes
                        // "zh_cht", not the "zh_tw" used in the URL path. LANG is left out when
                        // the result is "en_us".
                        String lang = Prop.AppCulture.ToLower().Replace('-', '_');//en_us
                        if (lang != "en_us")
                        {
                            sendData["LANG"] = lang;
                        }

                        // SIDLIST is added only for systems whose name starts with TOUCAN.
                        if (TCSystemName.StartsWith("TOUCAN"))
                        {
                            sendData["SIDLIST"] = AppServiceKeyList;
                        }

                        string jsonRequest = JsonConvert.SerializeObject(sendData);

                        // The failure handler only writes a log line. It does not switch servers
                        // or clear the list.
                        webReq.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(webReq_OnRequestFailedEvent);

                        // Returns before the reply arrives. The reply, tagged "AppIdList", is
                        // handled by FinishWebRequest.
                        webReq.Servlet(jsonRequest, "AppIdList", new AsyncCallback(FinishWebRequest), true, Common.AppStoreServletMethod, -1);
                    }

                    // Both paths arm the timer, but on the servlet path this runs before the
                    // asynchronous reply has been processed. It is skipped when the worker's catch
                    // runs.
                    SetForceUpdateTimer(3000);
                }
                catch (Exception ex)
                {
                    // An error in the worker switches servers without retrying and without arming
                    // the force-update timer.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[LoadAppsIdFromServer] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
                    Func.SystemLogger(Define.LogStatus.STAT, null, "do SwitchAppStoreServerUrl.....4");
                    SwitchAppStoreServerUrl();
                }
                });

                // The apartment is set before Start because it cannot be changed once the thread
                // is running.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "[LoadAppsIdFromServer] 3 " + this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Attached to each servlet request. It records the failure and nothing else.
        /// </summary>
        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.STAT, this, "webReq_OnRequestFailedEvent");
        }
    
        /// <summary>
        /// Arms the force-update check unless the global EnableForceUpdate setting is "0" (the
        /// default is "1"). Calls from LoadAppsIdFromServer arrive on its worker thread.
        /// </summary>
        private void SetForceUpdateTimer(int dueTime = 3000)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, "[SetForceUpdateTimer] dueTime=" + dueTime);

                if (Func.GetAppGlobalPermanentData("EnableForceUpdate", "1", false) == "0")
                {
                    return;
                }
                // The first call fires after dueTime and then every 3600*1000/2 = 1,800,000 ms,
                // which is 30 minutes.
                if (forceUpdateTimer == null)
                {
                    forceUpdateTimer = new Timer(this.ForceUpdateApp, null, dueTime, 3600*1000/2);
                }
                else
                {
                    // Later calls reschedule the existing timer to fire once after 1000 ms. A
                    // period of 0 turns off periodic firing for that timer from then on.
                    forceUpdateTimer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It clears DownloadingApp.cancelDownload and then
        /// runs CheckForceUpdateQueue on the UI thread, because that method changes button states.
        /// Invoke blocks the pool thread until the check has finished.
        /// </summary>
        private void ForceUpdateApp(object state)
        {
            try
            {
                DownloadingApp.cancelDownload = false;
                // The inner catch logs errors from the check itself. The outer catch logs
                // dispatcher failures, such as an Invoke that cannot run.
                this.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                (ThreadStart)(() => {
                    try
                    {
                        CheckForceUpdateQueue();
                    }
                    catch (Exception ex) {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //在升級佇列的App若是已經在執行中 則從升級佇列移除
        private void RemoveFromUpdateQueue()
        {
            // Removes each queued appid whose app is running, meaning some process's main module
            // path starts with AppRootPath + "AppFiles\" + appid. Reading MainModule can throw for
            // processes this one cannot inspect, and the empty catch skips them.
            foreach (var proc in Process.GetProcesses())
            {
                try
                {
                    if (update_queue != null)
                    {
                        foreach (string appid in update_queue.ToList())
                        {
                            // Iterates over a copy of update_queue, so removing an item during the
                            // loop does not disturb the enumeration.
                            if (proc.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + appid))
                            {
                                update_queue.Remove(appid);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts at most one forced update per call, and only when AppList.self is null. Entries
        /// stay in dict_force_update while their app is running or has no matching list item, and
        /// are tried again on the next timer tick.
        /// </summary>
        public void CheckForceUpdateQueue()
        {
            try
            {
                //檢查強制升級
                Func.SystemLogger(Define.LogStatus.STAT, this, "[CheckForceUpdateQueue] dict_force_update.count=" + dict_force_update.Count);

                // When AppList.self exists, nothing happens and every entry is kept.
                if (AppList.self == null)
                {
                    // If any item is already updating, nothing new starts, so only one update runs
                    // at a time.
                    foreach (AppListItemSmall x in list_appListItemSmall)
                    {
                        if (x.isUpdateing)
                        {
                            return;
                        }
                    }

                    string appid = "";
                    // Iterates over a copy of the keys because the chosen entry is removed inside
                    // the loop.
                    foreach (string app_id in dict_force_update.Keys.ToList())
                    {
                        bool isAppRunning = false;

                        // Uses the same running check as RemoveFromUpdateQueue. Processes whose
                        // module path cannot be read are skipped.
                        foreach (var proc in Process.GetProcesses())
                        {
                            try
                            {
                                if (dict_force_update != null && proc.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + app_id))
                                {
                                    isAppRunning = true;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // An app that is running is passed over, so updates are never started
                        // while that app is open.
                        if (!isAppRunning)
                        {
                            foreach (AppListItemSmall x in list_appListItemSmall)
                            {
                                if (x.appId == app_id)
                                {
                                    x.btn_update.IsEnabled = false;
                                    x.btn_delete.IsEnabled = false;
                                    // The label is compared with the localized "Update" text, so
                                    // only a button showing that text changes to "Waiting". Any
                                    // other label is left alone.
                                    if (x.btn_update.Content.ToString() == Func.GetResource("APPM.k1804", "Update").ToString())
                                    {
                                        x.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                                    }
                                    appid = app_id;
                                    bool hideDiskInstallModalDialogWindow = false;
                                    bool showDownloadCompletedWindow = false;
                                    // The download-completed window is shown for TW builds or when
                                    // DoNotShowMainWindow is "1".
                                    if (Common.version_type == Common.VersionType.TW || DoNotShowMainWindow == "1")
                                    {
                                        showDownloadCompletedWindow = true;
                                    }

                                    Func.SystemLogger(Define.LogStatus.STAT, this, "[CheckForceUpdateQueue] 強制更新 " + app_id + " ver=" + dict_force_update[app_id]);
                                    // Passes the required version from dict_force_update, with
                                    // mode 2, the same mode CheckUpdateQueue uses for installed
                                    // apps.
                                    x.DoUpdate(dict_force_update[app_id], 2, false, false, showDownloadCompletedWindow, hideDiskInstallModalDialogWindow);
                                    // The entry is removed once DoUpdate has been called. Only a
                                    // later PreLoadAppsIdFromServer pass can add it back.
                                    dict_force_update.Remove(appid);
                                    Func.SystemLogger(Define.LogStatus.STAT, this, "[CheckForceUpdateQueue] " + app_id + " 已執行 DoUpdate --> 移除 dict_force_update");
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// On TW builds, the first call made while update_queue is empty loads the default layout
        /// when login_id is set, and then returns. The flag is cleared even when no one is logged
        /// in. After that, each call starts at most one queued update for the active list type and
        /// removes that entry from the queue.
        /// </summary>
        public void CheckUpdateQueue()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, "[CheckUpdateQueue] update_queue.count=" + update_queue.Count);

                // Later calls skip this check because isFirstLoadDefaultAppLayout has been set to
                // false, so the layout is loaded no more than once from here.
                if (Common.version_type == Common.VersionType.TW && isFirstLoadDefaultAppLayout && update_queue.Count <= 0)
                {
                    isFirstLoadDefaultAppLayout = false;
                    //為了顯示預設的Layout配置最後執行
                    if(login_id != "")
                    {
                        LoadDefaultAppLayout();
                        Func.SystemLogger(Define.LogStatus.STAT, this, "LoadDefaultAppLayout...........5");
                    }
                    return;
                }

                // NewAppManager "1" or "2", or MainWindowPostfix "4", uses list_appListItemSmall.
                // NewAppManager "0" uses the AppListItem rows in AppList.self.
                if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    //檢查升級佇列
                    foreach (AppListItemSmall x in list_appListItemSmall)
                    {
                        if (x.isUpdateing)
                        {
                            return;
                        }
                    }

                    string appid = "";
                    // Entries are taken in list order. One whose appid has no matching item stays
                    // queued and the next entry is tried.
                    foreach (string app_id in update_queue.ToList())
                    {
                        foreach (AppListItemSmall x in list_appListItemSmall)
                        {
                            if (x.appId == app_id)
                            {
                                appid = app_id;

                                bool fromQueue = true;
                                if (update_queue.Contains(app_id))
                                {
                                    fromQueue = false;
                                }

                                bool showDownloadCompletedWindow = false;
                                if (Common.version_type == Common.VersionType.TW || DoNotShowMainWindow=="1")
                                {
                                    showDownloadCompletedWindow = true;
                                }

                                //挑選一個從佇列取出
                                if (File.Exists(AppFilesPath + app_id + "\\" + "AppInfo.xml"))
                                {
                                    // Mode 2 is used when the app's AppInfo.xml exists, meaning it
                                    // is installed. Mode 1, used otherwise, passes fixed flags
                                    // instead of the computed ones.
                                    x.DoUpdate(null, 2, false, false, showDownloadCompletedWindow, fromQueue);
                                }
                                else
                                {
                                    x.DoUpdate(null, 1, false, false, false, true);
                                }

                                // Removed right after DoUpdate is called. The return then ends the
                                // call, so the next entry waits for the next call.
                                update_queue.Remove(appid);
                                return; //原本是break但是MainWindow.CheckUpdateQueue()迴圈關係 不需要交給MainWindow.CheckUpdateQueue()處理
                            }
                        }
                    }
                }
                else if (NewAppManager == "0")
                {
                    //檢查升級佇列
                    foreach (UIElement item in AppList.self.stackPanel1.Children)
                    {
                        // Children that are not AppListItem give null from the as cast and are
                        // skipped.
                        AppListItem x = item as AppListItem;
                        if (x != null && x.isUpdateing)
                        {
                            return;
                        }
                    }

                    string appid = "";
                    foreach (string app_id in update_queue.ToList())
                    {
                        foreach (UIElement item in AppList.self.stackPanel1.Children)
                        {
                            AppListItem x = item as AppListItem;
                            if (x != null && x.appId == app_id)
                            {
                                appid = app_id;
                                //挑選一個從佇列取出
                                if (File.Exists(AppFilesPath + app_id + "\\" + "AppInfo.xml"))
                                {
                                    // Uses the same rule as the other list: mode 2 when
                                    // AppInfo.xml exists, mode 1 otherwise.
                                    x.DoUpdate(2, false, false);
                                }
                                else
                                {
                                    x.DoUpdate(1, false, false);
                                }
                                update_queue.Remove(appid);
                                return; //原本是break但是MainWindow.CheckUpdateQueue()迴圈關係 不需要交給MainWindow.CheckUpdateQueue()處理
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles only the first appid in update_queue by opening a modal download window on the
        /// UI thread, then returns. The appid is not removed from update_queue in this method.
        /// </summary>
        public void CheckUpdateQueue2()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, "[CheckUpdateQueue2] update_queue.count=" + update_queue.Count);

                foreach (var appid in update_queue.ToList())
                {
                    // These indexers throw KeyNotFoundException when the appid is missing from any
                    // of the three maps. The outer catch logs that error, and no window opens.
                    string appVersion1 = dict_appid_install_ver[appid];
                    string appVersion2 = dict_appid_server_ver[appid];
                    string appname = dict_appid_app_name[appid];

                    // Wait blocks the calling thread until the dispatcher operation is done, which
                    // includes the whole time the modal ShowDialog is open.
                    this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    (ThreadStart)(() => {
                        try
                        {
                            // Passes the installed and server versions with status "12". Results
                            // come back through the three event handlers attached below.
                            Download.DownloadingApp downloadingWindow = new Download.DownloadingApp(appid, appname, appVersion1, appVersion2, "", "12", "", false, true, true);
                            downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            downloadingWindow.OnFailedEvent += new Download.DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent2);
                            downloadingWindow.OnDownloadCompletedEvent += new Download.DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent2);
                            downloadingWindow.OnInstalledCompletedEvent += new Download.DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent2);
                            downloadingWindow.ShowInTaskbar = true;
                            // ShowDialog blocks until the window closes. Any exception while
                            // building or showing it is swallowed by the empty catch.
                            downloadingWindow.ShowDialog();
                        }
                        catch (Exception)
                        {
                        }
                    })).Wait();

                    // Returning inside the loop limits each call to one queued app.
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
