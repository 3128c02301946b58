/*
 * Holds the app-store update checks. AppManagerInfoSync turns the asynchronous servlet call into a
 * blocking one with a ManualResetEvent and returns key-to-version pairs, while CheckPackageUpdate
 * hands a newer version to AppManagerBinary. CheckSystemUpdateSync compares the current and new
 * versions recorded in update.xml and always raises MainContent.flag_CheckUpdate_0 when it
 * finishes. ShowUpdateDialog acts only on the result of an earlier CheckAvailableUpdate.
 * LogMemberAction posts an action record and ignores the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Controls;
using I4Framework;
using Newtonsoft.Json;

namespace APPManager.Download
{
    /// <summary>Asks the app store, synchronously, for the newest version of each update package key
    /// (servlet command "AppManagerInfo"; the reply is a JSON object key -> version).</summary>
    public class AppManagerInfoSync
    {
        public Dictionary<string, string> CheckAndDownload(string keys, string method)
        {
            var result = new Dictionary<string, string>();
            // The event starts unset, and either the failure handler or the response callback sets
            // it to release the wait below.
            var done = new ManualResetEvent(false);
            var webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
            webReq.OnRequestFailedEvent += (s, e) => done.Set();
            // The body is a JSON object with KEYS holding the keys text as passed and USER holding
            // the current login.
            string json = JsonConvert.SerializeObject(new Dictionary<string, object> { { "KEYS", keys }, { "USER", MainContent.login_id } });
            webReq.Servlet(json, "AppManagerInfo", (HttpWebResponse response) =>
            {
                try
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                        using (var reader = new StreamReader(response.GetResponseStream()))
                            result = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd()) ?? result;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message);
                }
                // Set runs after the try/catch, so a bad body or a read error still releases the
                // waiting caller.
                done.Set();
            }, false, method, 30000);
            // The wait allows 35 s against a 30 s request timeout. If it runs out, the empty
            // dictionary is returned, and a later callback only replaces the captured local, not
            // the object already returned.
            done.WaitOne(35000);
            return result;
        }
    }

    /// <summary>Downloads one update package (AppManagerBinary) when the server has a newer version.</summary>
    public class CheckPackageUpdate
    {
        public void DownloadBinary(string key, string serverVersion, string currentVersion)
        {
            // The key is passed both first and third, with the server version and the installed
            // version between them.
            new AppManagerBinary().Download(key, serverVersion, key, currentVersion);
        }
    }

    public class CheckUpdateManagerUpdate : CheckPackageUpdate { public static CheckUpdateManagerUpdate self; }
    public class CheckTCoreUpdate : CheckPackageUpdate { public static CheckTCoreUpdate self; }
    public class CheckAppManagerUpdate : CheckPackageUpdate { public static CheckAppManagerUpdate self; }
    public class CheckPermanentDataUpdate : CheckPackageUpdate { public static CheckPermanentDataUpdate self; }
    public class CheckFilesUpdate : CheckPackageUpdate { public static CheckFilesUpdate self; }

    /// <summary>The system update check before login: reads update.xml for a downloaded package newer than the
    /// installed one, releases the start (flag_CheckUpdate_0) and, when there is one, offers the update.</summary>
    public class CheckSystemUpdateSync
    {
        public static CheckSystemUpdateSync self;
        public static bool isDownloadingSystemUpdate = false;
        public static bool downloadError = false;
        public bool hasUpdate = false;

        public void CheckAvailableUpdate()
        {
            try
            {
                // A missing update.xml is created before it is read.
                if (!File.Exists(Prop.AppRootPath + "update.xml"))
                    Common.CreateUpdateXml();
                var para = Common.ReadUpdateXml();
                // hasUpdate is cleared before the scan, so a result from an earlier call does not
                // linger.
                hasUpdate = false;
                // Each name is looked up as name + "CurrVer" and name + "NewVer". Example:
                // TCoreCurrVer "1.0" and TCoreNewVer "1.1" set hasUpdate, while an empty or
                // missing NewVer, or one equal to CurrVer, does not. Any difference counts, not
                // only a higher version.
                foreach (string name in new[] { "UpdateManager", "TCore", "AppManager", "PermanentData", "Files" })
                {
                    string curr = para.ContainsKey(name + "CurrVer") ? para[name + "CurrVer"] : "";
                    string next = para.ContainsKey(name + "NewVer") ? para[name + "NewVer"] : "";
                    if (next != "" && next != curr)
                        hasUpdate = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // The flag is set in finally, so start-up goes on even when reading update.xml
                // throws.
                MainContent.flag_CheckUpdate_0 = true;
            }
        }

        public void ShowUpdateDialog()
        {
            // A MenuItem is built only to carry the "system_update" tag to menu_Click, with null
            // event args.
            if (hasUpdate)
                MainContent.self.menu_Click(new MenuItem { Tag = "system_update" }, null);
        }
    }

    /// <summary>Reports a member's app action (download, update, remote delete) to the app store (servlet command "LogMemberAction").</summary>
    public class LogMemberAction
    {
        public void LogAction(string user, string appId, string version, string regions, string action)
        {
            var webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
            string json = JsonConvert.SerializeObject(new Dictionary<string, object> { { "USER", user }, { "ID", appId }, { "VER", version }, { "REG", regions }, { "ACT", action } });
            // The callback is empty, so the reply and its status are ignored. The request method
            // comes from Common.AppStoreServletMethod rather than from a parameter.
            webReq.Servlet(json, "LogMemberAction", (HttpWebResponse response) => { }, false, Common.AppStoreServletMethod);
        }
    }
}
