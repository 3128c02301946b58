/*
 * Downloads an app's versioned zip into the Update folder under AppRootPath and records the new
 * version in update.xml. Download acts only if update.xml exists. It completes at once when the
 * zip is already there, skips a name-version pair already in flight, aborts other versions of the
 * same app, then calls the Ex or the plain servlet. The static list_downloading_key and
 * dict_webreq track in-flight downloads across instances. The callback streams the body to a temp
 * file with progress reports, moves it into place, updates update.xml and raises
 * OnDownloadCompletedEvent.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace APPManager.Download
{
    class AppManagerBinary
    {
        /// <summary>
        /// These four fields are copies of the Download arguments; the callbacks rebuild the
        /// "name-version" key and the update.xml entries from them, so a second Download on the
        /// same instance overwrites what an earlier pending callback will use.
        /// </summary>
        private string name = "";
        /// <summary>
        /// The update.xml key for the new version; the matching current-version key is made by
        /// replacing "NewVer" with "CurrVer", e.g. "FooNewVer" becomes "FooCurrVer".
        /// </summary>
        private string verkey = "";
        private string server_ver = "";
        private string curr_ver = "";
        private System.Text.Encoding encoding;

        public event DownloadCompletedDelegate OnDownloadCompletedEvent;  // event for app download completed
        public delegate void DownloadCompletedDelegate(object sender, System.EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;  // event for all download failed event
        public delegate void DownloadFailedDelegate(object sender, System.EventArgs e);
        public WebRequestHelper webReq;

        /// <summary>
        /// Static and shared by all instances: holds "name-version" keys such as "Foo-1.2.0" for
        /// downloads in flight, kept in step with dict_webreq.
        /// </summary>
        public static List<string> list_downloading_key = new List<string>();
        /// <summary>
        /// Maps the same keys to the helper doing the transfer, so that a request for another
        /// version can abort it.
        /// </summary>
        public static ConcurrentDictionary<string, WebRequestHelper> dict_webreq = new ConcurrentDictionary<string, WebRequestHelper>();

        public void Download(string Name, string Version, string VerKey, string CurrVersion)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[Download] Name=" + Name + " Version=" + Version + " CurrVersion=" + CurrVersion + " useAppManagerBinaryEx=" + MainContent.useAppManagerBinaryEx);

            // update.xml is the precondition: if it is missing, nothing is downloaded and no event
            // fires.
            string updateLockFile = Prop.AppRootPath + "update.xml";
            if (!System.IO.File.Exists(updateLockFile))
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[Download] update.xml not exist!!");
                return;
            }

            name = Name;
            server_ver = Version;
            curr_ver = CurrVersion;
            verkey = VerKey;
            // An unknown encoding name makes GetEncoding throw here, outside the try, so the
            // exception leaves Download before any request starts.
            encoding = System.Text.Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());

            string updateDir = "";
            updateDir = Prop.AppRootPath + "Update\\";

            // The target is named name.version.zip, e.g. Update\Foo.1.2.0.zip; if it exists, the
            // package counts as already downloaded.
            string checkFileName = updateDir + name + "." + server_ver + ".zip";
            if (File.Exists(checkFileName))
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[Download] File already downloaded!! (" + checkFileName + ") Skip downloading...");

                if (File.Exists(updateLockFile))
                {
                    // Records the version as if freshly downloaded: the CurrVer key is seeded with
                    // "0.0.0" when absent, NewVer is set to the server version, then completion is
                    // raised synchronously.
                    var updateXml = Common.ReadUpdateXml();
                    if (!updateXml.ContainsKey(verkey.Replace("NewVer", "CurrVer")))
                    {
                        updateXml[verkey.Replace("NewVer", "CurrVer")] = "0.0.0";
                    }
                    updateXml[verkey] = server_ver;

                    Common.WriteUpdateXml(updateXml);
                }
                OnDownloadCompletedEvent(this, null);
                return;
            }

            // The same name and version is already in flight, so this call returns without raising
            // any event on this instance.
            if (list_downloading_key.Contains(name + "-" + server_ver))
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[Download] " + name + "-" + server_ver + " is downloading...... please wait");
                return;
            }

            // ToList copies the keys so entries can be removed inside the loop; any other version
            // of this app is aborted and dropped, e.g. starting Foo-1.3.0 cancels Foo-1.2.0.
            foreach (var key in list_downloading_key.ToList())
            {
                if (key.StartsWith(name + "-"))
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[Download] abort other version downloading......");

                    dict_webreq[key].AbortDownloading();
                    WebRequestHelper tempWebReq;
                    dict_webreq.TryRemove(key, out tempWebReq);
                    list_downloading_key.Remove(key);
                }
            }

            try
            {
                this.webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");

                // The Ex servlet also receives the current version and is used only when enabled
                // and curr_ver is non-empty; otherwise the plain servlet gets the target version
                // alone.
                if (MainContent.useAppManagerBinaryEx && curr_ver != "")
                {
                    Dictionary<string, object> jsonDict = new Dictionary<string, object>();
                    jsonDict["NAME"] = Name;
                    jsonDict["SVERSION"] = server_ver;
                    jsonDict["CVERSION"] = curr_ver;
                    jsonDict["USER"] = MainContent.login_id;
                    // TS is local time as 14 digits, yyyyMMddHHmmss, formatted with the invariant
                    // culture so digits and calendar do not depend on the user's locale.
                    jsonDict["TS"] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                    // An empty server version returns before the key is registered and raises no
                    // event.
                    if (server_ver == "")
                    {
                        return;
                    }

                    // The key is registered before the request is sent, so a concurrent Download
                    // of the same version sees it as in flight.
                    list_downloading_key.Add(Name + "-" + server_ver);
                    dict_webreq[Name + "-" + server_ver] = this.webReq;

                    Func.SystemLogger(LogStatus.DEBUG, this, "[Download] call servlet AppManagerBinaryEx " + name + "-" + server_ver);

                    var jsonReq = Newtonsoft.Json.JsonConvert.SerializeObject(jsonDict);
                    this.webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    this.webReq.Servlet(jsonReq, "AppManagerBinaryEx", AppManagerBinaryFileFinishWebRequest, false, method: Common.AppStoreServletMethod);
                }
                else
                {
                    Dictionary<string, object> jsonDict = new Dictionary<string, object>();
                    jsonDict["NAME"] = Name;
                    jsonDict["VERSION"] = server_ver;
                    jsonDict["USER"] = MainContent.login_id;
                    jsonDict["TS"] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                    if (server_ver == "")
                    {
                        return;
                    }

                    list_downloading_key.Add(Name + "-" + server_ver);
                    dict_webreq[Name + "-" + server_ver] = this.webReq;

                    Func.SystemLogger(LogStatus.DEBUG, this, "[Download] call servlet AppManagerBinary " + name + "-" + server_ver);

                    var jsonReq = Newtonsoft.Json.JsonConvert.SerializeObject(jsonDict);
                    this.webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    this.webReq.Servlet(jsonReq, "AppManagerBinary", AppManagerBinaryFileFinishWebRequest, false, method: Common.AppStoreServletMethod);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // A synchronous failure is reported with null args.
                OnFailedEvent(this, null);
            }
        }

        /// <summary>
        /// Sets the shared CheckSystemUpdateSync.downloadError flag and frees the key so a retry
        /// can start; OnFailedEvent is raised outside the try, so it fires even if the cleanup
        /// throws.
        /// </summary>
        private void webReq_OnRequestFailedEvent(object sender, System.EventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[webReq_OnRequestFailedEvent] " + name + "-" + server_ver);
                CheckSystemUpdateSync.downloadError = true;

                if (list_downloading_key.Contains(name + "-" + server_ver))
                {
                    list_downloading_key.Remove(name + "-" + server_ver);
                }
                if (dict_webreq.ContainsKey(name + "-" + server_ver))
                {
                    WebRequestHelper tempWebReq;
                    dict_webreq.TryRemove(name + "-" + server_ver, out tempWebReq);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            OnFailedEvent(this, null);
        }

        /// <summary>
        /// The in-flight key is freed first, so from here on a new Download of the same version may
        /// start while this body is still streaming.
        /// </summary>
        private void AppManagerBinaryFileFinishWebRequest(IAsyncResult result)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] " + name + "-" + server_ver);

                list_downloading_key.Remove(name + "-" + server_ver);

                WebRequestHelper tempWebReq;
                dict_webreq.TryRemove(name + "-" + server_ver, out tempWebReq);

                string appBinaryPath = "";
                appBinaryPath = Prop.AppRootPath + "Update\\";

                WebRequestState requestState = (WebRequestState)(result.AsyncState);

                WebRequest request = (((WebRequestState)result.AsyncState).request);

                string temp_resp_info = "";
                string temp_resp_info_size = "";

                using (HttpWebResponse response = (HttpWebResponse)(request.EndGetResponse(result)))
                {
                    // The response and its ContentLength are stored on the shared WebRequestState,
                    // which the progress reports below read.
                    requestState.response = response;

                    temp_resp_info = response.StatusDescription;
                    requestState.totalBytes = requestState.response.ContentLength;
                    temp_resp_info_size = requestState.response.ContentLength.ToString();

                    double totalbytes = 0;
                    // ContentLength is -1 when the server sends none; totalbytes is then not
                    // positive, and the loop below takes the size from a header whose name starts
                    // with "attatchment-size".
                    Double.TryParse(temp_resp_info_size, out totalbytes);

                    var headers = response.Headers;
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] ===========header start===========");

                    foreach (string k in headers)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, k + ": " + headers[(string)k].ToString());

                        if (k.ToLower().StartsWith("attatchment-size") && totalbytes <= 0)
                        {
                            temp_resp_info_size = headers[(string)k].ToString();
                            Double.TryParse(temp_resp_info_size, out totalbytes);
                        }
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] ===========header end=============");

                    try
                    {
                        // Size in MB to three decimals, e.g. 5242880 bytes gives 5; used only for
                        // the log, so any failure is ignored.
                        var m_MB = Math.Round((Convert.ToDouble(totalbytes) / 1024.0 / 1024.0), 3);
                        Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] " + name + "-" + server_ver + " size:" + temp_resp_info_size + " (" + m_MB.ToString() + "MB)");
                    }
                    catch (Exception ex)
                    {
                    }

                    // respInfoCB receives the status description and the size text, which may come
                    // from the header, while totalBytes on the state still holds ContentLength.
                    if (temp_resp_info != "")
                    {
                        requestState.respInfoCB(temp_resp_info, temp_resp_info_size);
                    }

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (System.IO.Stream responseStream = response.GetResponseStream())
                        {
                            //先建立暫存檔案
                            string temp_filename = System.IO.Path.GetTempFileName();
                            // The body goes to a temp file first, so a partial download never
                            // appears under the final zip name.
                            var fs = System.IO.File.Create(temp_filename);

                            try
                            {
                                int totalBytesRead = 0;
                                int bytesRead = 0;
                                byte[] buf = new byte[1024 * 8]; //一次讀取8KB進行下載
                                while ((bytesRead = responseStream.Read(buf, 0, buf.Length)) > 0)
                                {
                                    fs.Write(buf, 0, bytesRead);
                                    totalBytesRead += bytesRead;
                                    requestState.bytesRead = totalBytesRead;

                                    //計算下載檔案進度
                                    double progressPercent = (double)requestState.bytesRead / (double)requestState.totalBytes * 100;
                                    TimeSpan duration = DateTime.Now - requestState.transferStart;
                                    double speedKBperSec = (requestState.bytesRead * 100f) / (duration.TotalMilliseconds * 1024);

                                    // progCB runs once per chunk with the bytes received so far,
                                    // the percentage and the speed.
                                    requestState.progCB(requestState.bytesRead, progressPercent, speedKBperSec);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] " + name + "-" + server_ver + " received:" + requestState.bytesRead.ToString() + "/" + requestState.totalBytes.ToString());
                                }

                                fs.Close();
                                responseStream.Close();
                                response.Close();

                                // The UPD member action is logged once the body has been fully
                                // read, before the zip is moved and before update.xml is checked.
                                LogMemberAction LogMemAct = new LogMemberAction();
                                LogMemAct.LogAction(MainContent.login_id, name, server_ver, MainContent.AppRegions, "UPD");

                                if (!System.IO.Directory.Exists(appBinaryPath))
                                {
                                    System.IO.Directory.CreateDirectory(appBinaryPath);
                                }

                                // An empty body counts as a failure; the finally block still
                                // removes the temp file.
                                if (totalBytesRead > 0)
                                {
                                    //將Temp檔搬移至APP目錄
                                    string filename = appBinaryPath + name + "." + server_ver + ".zip";
                                    // The move happens only when the target does not exist yet; if
                                    // another download created it in the meantime, this temp file
                                    // is just deleted in finally.
                                    if (filename != "" && !System.IO.File.Exists(filename))
                                    {
                                        if (System.IO.File.Exists(filename))
                                        {
                                            System.IO.File.Delete(filename);
                                        }
                                        System.IO.File.Move(temp_filename, filename);
                                    }

                                    //讀取Update.xml準備寫入
                                    if (System.IO.File.Exists(Prop.AppRootPath + "update.xml"))
                                    {
                                        // Same recording as Download's already-downloaded path; if
                                        // update.xml has disappeared, the zip stays but no
                                        // completion event is raised.
                                        Property<string, string> updateXml = Common.ReadUpdateXml();
                                        if (!updateXml.ContainsKey(verkey.Replace("NewVer", "CurrVer")))
                                        {
                                            updateXml[verkey.Replace("NewVer", "CurrVer")] = "0.0.0";
                                        }
                                        updateXml[verkey] = server_ver;

                                        Common.WriteUpdateXml(updateXml);

                                        Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] OnDownloadCompletedEvent " + name + "-" + server_ver);

                                        OnDownloadCompletedEvent(this, null);
                                    }
                                }
                                else
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] download error!!! bytesRead=0");
                                    OnFailedEvent(this, null);
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors while writing, moving or updating report the stack trace
                                // text, and the temp file is still cleaned up in finally.
                                OnFailedEvent(this, new I4EventArgs(Define.Status.ERROR, ex.StackTrace));
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            finally
                            {
                                try
                                {
                                    fs.Close();   //此時的fs可能已關閉, 但未關閉無法清除temp_filename
                                    // After a successful Move the temp path no longer exists, and
                                    // File.Delete does not throw for a missing file.
                                    System.IO.File.Delete(temp_filename);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A non-OK status raises failure with null args; the in-flight key was
                        // already freed above.
                        OnFailedEvent(this, null);
                        response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // Failures outside the file block end here, including the WebException that
                // EndGetResponse throws for an error HTTP status.
                OnFailedEvent(this, null);
            }
        }
    }
}
