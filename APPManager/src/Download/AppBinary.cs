/*
 * Downloads an app package from the store servlet, streams it to a temporary file while reporting
 * progress, and then either extracts it with 7z.exe into the app's folder or keeps it as a
 * versioned zip for a later update. Download copies its arguments into instance fields, builds a
 * JSON request and passes AppBinaryFileFinishWebRequest to WebRequestHelper.Servlet as the
 * completion callback. That callback reads the fields back, saves the bytes, raises
 * OnDownloadCompletedEvent, and extracts or copies the zip. It then rewrites the installed
 * metadata and raises OnInstalledCompletedEvent, or OnFailedEvent on any failing path. appCate and
 * statusCode are not set by Download, so a caller assigns them beforehand or the defaults "0" and
 * empty apply. The static UpdateAppInfo, MakeIcon and PictureToIcon work on their own and are also
 * called at the end of an install.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using I4Framework.Serializable;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections;
using System.Xml.Linq;
using System.Security.Cryptography;
using Image = System.Drawing.Image;
using Formatting = System.Xml.Formatting;

namespace APPManager.Download {
    /// <summary>
    /// Each instance serves one download at a time: the asynchronous callback reads the fields that
    /// Download wrote, so a second Download on the same instance before the first completes
    /// replaces the values the first callback sees.
    /// </summary>
    class AppBinary {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised as soon as the whole body is on disk and before any extraction, so a listener can
        /// get this event and OnFailedEvent for the same download.
        /// </summary>
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;

        public delegate void DownloadFailedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised on every failure path: request failure, a non-OK status, a missing extractor,
        /// extraction or stderr errors, a failed UpdateAppInfo, a missing AppInfo.xml, and any
        /// caught exception. All three events are invoked directly, so each needs a subscriber
        /// before Download is called.
        /// </summary>
        public event DownloadFailedDelegate OnFailedEvent;

        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised only after UpdateAppInfo returns true for a non-negative category, so controller
        /// packages never raise it.
        /// </summary>
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;

        /// <summary>
        /// Sent as "RV" in the plain AppBinary request and not used in the AppBinaryEx request.
        /// </summary>
        public bool IsReview = false;
        public string appSid = "";
        public string appUid = "";
        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        public string currVersion = "";
        public string exeFileName = "";
        /// <summary>
        /// Parsed as an integer wherever it is used, and a negative value marks a controller that
        /// lives under MainContent.controllerPath. TryParse turns text that is not a number into 0,
        /// but the keep-zip branch uses int.Parse, which throws there and ends in OnFailedEvent.
        /// </summary>
        public string appCate = "0";
        public string timeStamp = "";
        private Image appImage;
        public Encoding appEncoding;
        /// <summary>
        /// When false, the downloaded zip is copied beside the other apps as appId_version.zip and
        /// is not extracted.
        /// </summary>
        private bool needUnzipFile = true;
        private string action;
        public bool isController = false;
        /// <summary>
        /// Passed to UpdateAppInfo, where "06" or "08" sets ReviewVer to "1" and any other value
        /// sets it to "0".
        /// </summary>
        public string statusCode = "";
        /// <summary>
        /// Created fresh by every Download call, and the failure handler is attached to that new
        /// helper only.
        /// </summary>
        public WebRequestHelper webReq;
        /// <summary>
        /// Reset to false before each 7z run, set by the stderr handler, and checked after
        /// WaitForExit, so any stderr output fails the install.
        /// </summary>
        private bool isErrorDataReceived;

        /// <summary>
        /// Stores the arguments, picks one of two request forms, and returns as soon as the request
        /// is dispatched; the outcome arrives later through AppBinaryFileFinishWebRequest and the
        /// events. time_out is passed through unchanged, with -1 as the default.
        /// </summary>
        public void Download(string AppId, string AppName, string AppVersion, string CurrentVersion, string TimeStamp, Image AppImage, string act, string uid, string sid, bool isReview, Encoding encode = null, bool needUnzipFile = true, int time_out = -1)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[Download] AppId=" + AppId + " AppName=" + AppName + " AppVersion="+ AppVersion + " CurrentVersion="+CurrentVersion + " TimeStamp =" + TimeStamp + " act=" + act + " uid=" + uid + " isReview=" + isReview.ToString());
            appId = AppId;
            // A name registered in MainContent.dict_appName replaces the AppName argument, so
            // logs, metadata and tray messages use the registered name.
            if(MainContent.dict_appName.ContainsKey(AppId))
            {
                AppName = MainContent.dict_appName[AppId];
            }
            appName = AppName;
            appVersion = AppVersion;
            currVersion = CurrentVersion;
            appImage = AppImage;
            action = act;
            appUid = uid;
            appSid = sid;
            timeStamp = TimeStamp;
            this.needUnzipFile = needUnzipFile;
            IsReview = isReview;
            if (encode == null)
            {
                // With no encoding given, the "AppBinaryEncoding" app property is read with
                // "UTF-8" as its default. This runs before the try block, so an unknown encoding
                // name throws to the caller instead of raising OnFailedEvent.
                appEncoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
            }
            else
            {
                appEncoding = encode;
            }
            
            

            try
            {
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                webReq.appid = appId;
                // The AppBinaryEx form, which sends both the server and the client version, is
                // used only when MainContent.useAppBinaryEx is on and a current version is known.
                // A fresh install with currVersion "" always uses the plain AppBinary form with
                // ID, RV and VER.
                if (MainContent.useAppBinaryEx && currVersion != "")
                {
                    // TS is the local time as fourteen digits (yyyyMMddHHmmss) in the invariant
                    // culture, so the format does not depend on the user's regional settings.
                    string postData = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "APPID", AppId},
                        { "SVERSION", AppVersion },
                        { "CVERSION", currVersion },
                        { "USER", MainContent.login_id },
                        { "TS", DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) }
                    });
                    // The handler is attached before Servlet is called, so a failure reported
                    // while the request is being started still reaches OnFailedEvent.
                    webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    // Both request forms share the same completion callback; the form only changes
                    // the servlet name and the JSON fields.
                    webReq.Servlet(postData, "AppBinaryEx", AppBinaryFileFinishWebRequest, false, Common.AppStoreServletMethod, time_out);
                }
                else
                {
                    string postData = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "ID", AppId},
                        { "RV", isReview },
                        { "VER", AppVersion },
                        { "USER", MainContent.login_id },
                        { "TS", DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) }
                    });

                    webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    webReq.Servlet(postData, "AppBinary", AppBinaryFileFinishWebRequest, false, Common.AppStoreServletMethod, time_out);
                }
            } catch( Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + "\r\n" + e.StackTrace);
                // Any exception while building or sending the request is logged and reported
                // through OnFailedEvent with null event arguments.
                OnFailedEvent(this, null);
            }
        }

        /// <summary>
        /// Passes the helper's failure on with this object as the sender and null arguments, so
        /// listeners always see the AppBinary and never the helper.
        /// </summary>
        void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            OnFailedEvent(this, null);
        }

        /// <summary>
        /// Completion callback that runs the whole install pipeline. It resolves the target folder
        /// from appCate, ends the response, logs the headers, works out the size, streams the body
        /// to a temporary file, and then extracts or keeps the zip. It then rewrites
        /// SettingInfo.xml or AppInfo.xml. The outer catch turns any unexpected exception into
        /// OnFailedEvent, and each early return has already raised that event.
        /// </summary>
        private void AppBinaryFileFinishWebRequest(IAsyncResult result)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[AppBinaryFileFinishWebRequest] start " + appId);
            try
            {
                string save_path = "";
                int cate = 0;
                int.TryParse(this.appCate, out cate);
                // Example: appCate "-1" with appId "X1" gives controllerPath + "X1\", while "0" or
                // text that is not a number gives AppFilesPath + "X1\". The trailing backslash
                // matters later for the process-path prefix match.
                if (cate < 0)
                {
                    save_path = MainContent.controllerPath + appId + "\\";
                }
                else
                {
                    save_path = MainContent.AppFilesPath + appId + "\\";
                }
                WebRequestState req = (WebRequestState)result.AsyncState;
                WebRequest request = req.request;
                string descrip = "";
                string x_size = "";
                bool IsFirstDownload = false;
                // Disposing the response at the end of this using block closes it even on the
                // early returns inside.
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result))
                {
                    req.response = response;
                    descrip = response.StatusDescription;
                    // ContentLength is -1 when the server sends no length, so x_size becomes "-1"
                    // and size_d stays at or below zero, which lets the attatchment-size header
                    // supply the size below.
                    req.totalBytes = req.response.ContentLength;
                    x_size = req.response.ContentLength.ToString();
                    double size_d = 0;
                    double.TryParse(x_size, out size_d);
                    WebHeaderCollection header = response.Headers;
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] ===========header start===========");
                    foreach (string key in header)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, key + ": " + header[key]);
                        // The header name is matched as a case-insensitive prefix, and once a
                        // header gives a positive size, size_d is above zero and later matching
                        // headers are ignored.
                        if(key.ToLower().StartsWith("attatchment-size") && size_d <= 0)
                        {
                            x_size = header[key].ToString();
                            double.TryParse(x_size, out size_d);
                        }
                    }
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] ===========header end=============");
                    try
                    {
                        // Size is only logged. For example, 3,145,728 bytes divided by 1,048,576
                        // gives 3.000 MB after rounding to three decimals, and the empty catch
                        // keeps a logging problem from stopping the download.
                        double size_mb = Math.Round(Convert.ToDouble(size_d) / (1024*1024), 3);
                        Func.SystemLogger(LogStatus.DEBUG, this, "[AppManagerBinaryFileFinishWebRequest] " + appId + " size:" + x_size + " ("+ size_mb.ToString() + "MB)");
                    }
                    catch (Exception e1)
                    {

                    }
                    if (descrip != "")
                    {
                        // respInfoCB receives the status description and the size text, which may
                        // come from Content-Length or from the header, and it is skipped when the
                        // description is empty.
                        req.respInfoCB(descrip, x_size);
                    }
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var streamResponse = response.GetResponseStream())
                        {
                            req.streamResponse = streamResponse;
                            // GetTempFileName creates a zero-byte file with a unique name, and
                            // File.Create then truncates and reopens it for writing.
                            string file2Read = Path.GetTempFileName();
                            FileStream fs = File.Create(file2Read);

                            try
                            {
                                // Bytes received so far
                                int bytesSize = 0;
                                // Holds the byte count of the latest Read; the loop ends when Read
                                // returns 0 at the end of the body.
                                int num = 0;
                                // Streamed response buffer
                                byte[] downBuffer = new byte[8192];
                                // Donwlaod file block-by-block (Stream it!)
                                while ((num = streamResponse.Read(downBuffer, 0, downBuffer.Length)) > 0)
                                {
                                        // Write file block to local filesystem

                                        fs.Write(downBuffer, 0, num);
                                        bytesSize += num;
                                        req.bytesRead = bytesSize;
                                        // Percentage is bytes read over totalBytes, the
                                        // Content-Length, times 100. For example, 4,096 of 8,192
                                        // bytes gives 50.
                                        double percentage = (double)req.bytesRead / (double)req.totalBytes * 100;
                                        TimeSpan ts = DateTime.Now - req.transferStart;
                                        // Derived from the start time stored in the request state.
                                        // For example, 102,400 bytes after 1,000 ms gives
                                        // 102,400*100/(1,000*1,024) = 10.0.
                                        double kbps = req.bytesRead == 0 ? 0 : ((req.bytesRead * 100.0) / (ts.TotalMilliseconds * 1024.0));
                                        req.progCB(req.bytesRead, percentage, kbps);
                                        Func.SystemLogger(LogStatus.DEBUG, this, "[AppBinaryFileFinishWebRequest] " + appId + " received:" + req.bytesRead.ToString() + "/" + req.totalBytes.ToString());
                                        // The value sent is the percentage times 100, so 50 % goes
                                        // out as 5000 to the "UpdateDownloadingProgress" listener.
                                        Func.SendMessage(this, MessageType.GENERAL, percentage * 100, "UpdateDownloadingProgress");
                                }

                                // When the above code has ended, close the streams
                                fs.Close();
                                // The file stream is closed before extraction or copying so that
                                // 7z.exe and File.Copy can open the temporary file.
                                streamResponse.Close();
                                response.Close();

                                // The member action is logged once the whole body has arrived and
                                // before extraction, so it is recorded even when the install later
                                // fails.
                                LogMemberAction logMemberAction = new LogMemberAction();
                                logMemberAction.LogAction(MainContent.login_id, appId, appVersion, MainContent.AppRegions, action);
                                Func.SystemLogger(LogStatus.DEBUG, this, "[AppBinaryFileFinishWebRequest] OnDownloadCompletedEvent " + appId);
                                // Download completion is announced here, before the cancel check,
                                // so a cancelled download still raises this event and then neither
                                // installs nor fails.
                                OnDownloadCompletedEvent(this, null);
                                if (needUnzipFile)
                                {
                                    // When DownloadingApp.cancelDownload is set, extraction is
                                    // skipped and the finally block deletes the temporary file, so
                                    // the bytes are discarded.
                                    if (!DownloadingApp.cancelDownload)
                                    {
                                        // An existing folder means an update: processes started
                                        // from it are killed so their files can be overwritten,
                                        // and old logs are archived before extraction replaces the
                                        // files. A missing folder marks a first install, which
                                        // later adds the app to favorites.
                                        if (Directory.Exists(save_path))
                                        {
                                            CheckAppProcessAndKill(save_path);
                                            BackupAppLog();
                                        }
                                        else
                                        {
                                            IsFirstDownload = true;
                                        }
                                        // Unzipping the Zip file .... 
                                        // destDir 為輸出路徑 zipPath 為 正確zip檔路徑
                                        try
                                        {
                                            string destDir = save_path;
                                            string zipPath = file2Read;

                                            // The extractor is expected under Prop.AppRootPath in
                                            // a 7z subfolder; without it the install fails.
                                            string cmdPath = Prop.AppRootPath + "7z\\7z.exe";

                                            if (File.Exists(cmdPath))
                                            {
                                                // The unzip bar message name carries the appId, so
                                                // each download drives its own bar, starting at 0.
                                                Func.SendMessage(this, MessageType.GENERAL, 0, "UpdateUnzipProgressBarValue" + appId);
                                                // First initalize and configure the process
                                                isErrorDataReceived = false;
                                                // The arguments run "x" to extract with full paths
                                                // into destDir, "-y" to answer yes to overwrite
                                                // prompts, and "-bsp1" to send progress to stdout,
                                                // which process7z_OutputDataReceived parses.
                                                Process process = new Process();

                                                // Set the name of the EXE file 
                                                process.StartInfo.FileName = cmdPath;

                                                // Set the command line arguments for the EXE file
                                                process.StartInfo.Arguments = "x \"" + zipPath + "\" -o\"" + destDir + "\" -y -bsp1";

                                                // Configure/optimize stream reading for speed
                                                process.StartInfo.UseShellExecute = false;
                                                // Both streams are redirected and read
                                                // asynchronously; reading them keeps the child from
                                                // blocking on a full pipe and lets stderr output be
                                                // detected.
                                                process.StartInfo.RedirectStandardOutput = true;
                                                process.StartInfo.RedirectStandardError = true;
                                                process.StartInfo.CreateNoWindow = true;

                                                // Subscribe to the event handlers for error and data redirection
                                                process.OutputDataReceived += new DataReceivedEventHandler(process7z_OutputDataReceived);
                                                process.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);

                                                // Start the process, and then start an asyncrhonous
                                                // read of the buffer so our StreamReader will do its thing
                                                process.Start();
                                                process.BeginOutputReadLine();
                                                // The asynchronous reads must start after Start; the
                                                // handlers then run on other threads while this
                                                // thread waits.
                                                process.BeginErrorReadLine();

                                                // Wait for the process to end, probably not necessary
                                                // but guarantees there will be no synchronization issues
                                                process.WaitForExit();
                                                // After the process exits, the bar is set to 100
                                                // whatever percentage was last parsed, and then the
                                                // thread pauses for 300 ms.
                                                Func.SendMessage(this, MessageType.GENERAL, 100, "UpdateUnzipProgressBarValue" + appId);
                                                Thread.Sleep(300);
                                            }
                                            else
                                            {
                                                // A missing extractor fails the install; the return
                                                // still runs the finally block, which deletes the
                                                // temporary file.
                                                Func.SystemLogger(LogStatus.DEBUG, this, "解壓縮失敗 7z.exe 不存在");
                                                OnFailedEvent(this,null);
                                                return;
                                            }
                                        }
                                        catch (Exception er)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, "解壓縮失敗" + Environment.NewLine + er.Message + Environment.NewLine + er.StackTrace);
                                            // A failure to start or run the extractor is reported
                                            // with an I4EventArgs that carries the stack trace,
                                            // unlike the other failure paths, which pass null.
                                            OnFailedEvent(this, new I4EventArgs(I4Framework.Define.Status.EXCEPTION, er.StackTrace));
                                            response.Close();
                                            return;
                                        }

                                        // Any non-blank stderr line counts as failure even if
                                        // extraction otherwise finished. Files that were already
                                        // written stay in place, and the old logs have already
                                        // been archived.
                                        if (isErrorDataReceived)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, "有檔案無法覆蓋，解壓縮失敗");
                                            OnFailedEvent(this, null);
                                            response.Close();
                                            return;
                                        }
                                        Func.SystemLogger(LogStatus.DEBUG, this, "App解壓縮成功 " + appId);
                                        
                                        try
                                        {
                                            // A leftover appId.bak.zip under AppFilesPath is
                                            // removed only after a clean extraction, and any error
                                            // while deleting it is ignored.
                                            if (File.Exists(MainContent.AppFilesPath + appId + ".bak.zip"))
                                            {
                                                File.Delete(MainContent.AppFilesPath + appId + ".bak.zip");
                                            }
                                        }
                                        catch(Exception e)
                                        {
                                            
                                        }

                                    }

                                }
                                else
                                {
                                    // In the keep-zip branch, every .zip in the category folder
                                    // whose name starts with appId is deleted first. The name is
                                    // matched as a prefix, so appId "AB" also removes "ABC_1.zip".
                                    // The download is then copied as appId_version.zip, for
                                    // example "AB_1.2.zip".
                                    string dir = "";
                                    if (int.Parse(appCate) < 0)
                                    {
                                        dir = MainContent.controllerPath;
                                    }
                                    else
                                    {
                                        dir = MainContent.AppFilesPath;
                                    }
                                    DirectoryInfo dirInfo = new DirectoryInfo(dir);
                                    foreach (FileInfo file in dirInfo.GetFiles())
                                    {
                                        if (file.Extension.ToLower() == ".zip" && file.Name.StartsWith(appId))
                                        {
                                            File.Delete(file.FullName);
                                        }
                                    }
                                    // Overwrite is true, so a zip of the same version left from an
                                    // earlier run is replaced.
                                    File.Copy(file2Read, dir + appId + "_" + appVersion + ".zip", true);
                                    // UI work is queued on the main window's dispatcher without
                                    // waiting, so this thread reaches the finally block at once.
                                    // That does not matter here because the copy has already
                                    // finished.
                                    MainContent.self.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(
                                    delegate ()
                                    {
                                        try
                                        {
                                            bool hasApp = false;
                                            // Each tab of page8 carries a Hashtable in its Tag
                                            // with APPID, NAME and optionally UC. When the app is
                                            // open as a UserControl, the tab header gets a "Need
                                            // update" suffix.
                                            foreach (TabItem page in MainContent.page8.tabControl.Items)
                                            {
                                                Hashtable info = page.Tag as Hashtable;
                                                if (info != null && info["APPID"].ToString() == appId)
                                                {
                                                    hasApp = true;
                                                    if (info.ContainsKey("UC") && info["UC"] is UserControl)
                                                    {
                                                        page.Header = info["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update") + ")";
                                                    }
                                                }
                                            }
                                            if (hasApp)
                                            {
                                                // The restart notice is shown when any tab matches
                                                // the app, including tabs whose Tag has no
                                                // UserControl.
                                                MainContent.self.ShowSystemTrayMessage(appName, Func.GetResource("APPM.k1301", "Please restart system to update").ToString(), "", appId, appVersion, false, 0, 0, "", "", "", "", true, "#EA5A15", "#000000", "#ffffff");
                                            }
                                        }
                                        catch(Exception e)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                            OnFailedEvent(this, new I4EventArgs(I4Framework.Define.Status.EXCEPTION, e.StackTrace));
                                        }


                                    }));
                                }
                            }
                            catch (Exception e)
                            {
                                // This catch covers streaming, extraction set-up and the keep-zip
                                // copy; its return skips the metadata step, but the finally block
                                // still runs.
                                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                                OnFailedEvent(this, new I4EventArgs(I4Framework.Define.Status.EXCEPTION, e.StackTrace));
                                return;
                            }
                            finally
                            {
                                // On every path out of this block the file stream is closed again,
                                // the temporary file is deleted with errors ignored, and the
                                // request is aborted. After this point only the extracted files or
                                // the copied zip remain.
                                fs.Close();
                                try { File.Delete(file2Read); } catch (Exception) { }

                                if (request != null)
                                {
                                    request.Abort();
                                    request = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any status other than OK that gets this far, such as another 2xx code,
                        // aborts the request and fails without reading the body.
                        if (request != null)
                        {
                            request.Abort();
                            request = null;
                        }
                        OnFailedEvent(this, null);
                        response.Close();
                        return;
                    }
                }

                //unzip 
                try
                {


                    // The metadata step runs after the response is released. It also runs in the
                    // keep-zip branch, where save_path is the existing install folder, so an app
                    // that is already installed has its AppInfo.xml rewritten with the new
                    // version.
                    if (!DownloadingApp.cancelDownload)
                    {
                        int appCategory = 0;
                        Int32.TryParse(appCate, out appCategory);
                        if (appCategory < 0)
                        {
                            //controller
                            string setting_info_file = save_path + "SettingInfo.xml";
                            // For a controller, only the VERSION entry of SettingInfo.xml is
                            // rewritten. A missing file is skipped silently, and no event is
                            // raised either way.
                            if (File.Exists(setting_info_file))
                            {
                                Property<string, string> article = new Property<string, string>();
                                XmlTextReader load_reader = new XmlTextReader(setting_info_file);
                                article.ReadXml(load_reader);
                                load_reader.Close();
                                article["VERSION"] = appVersion;
                                XmlTextWriter xmlWriter = new XmlTextWriter(setting_info_file, Encoding.UTF8);
                                xmlWriter.Formatting = Formatting.Indented;
                                article.WriteXml(xmlWriter);
                                xmlWriter.Close();
                            }
                        }
                        else
                        {
                            // item file
                            string appinfoFileName = save_path + "AppInfo.xml";
                            Func.SystemLogger(LogStatus.DEBUG, this, "[AppBinaryFileFinishWebRequest] write AppInfo.xml " + appinfoFileName + " appVersion=" + appVersion);
                            if (File.Exists(appinfoFileName))
                            {
                                // Example: statusCode "06" marks the version as a review build in
                                // AppInfo.xml, and a false result, such as a missing main exe,
                                // fails the install.
                                bool isUpdated = UpdateAppInfo(appinfoFileName, appId, appName, appVersion, appCate, timeStamp, this.appUid, this.statusCode, this.appSid, this.appImage);
                                 // UpdateXPL runs whether or not UpdateAppInfo succeeded.
                                 MainContent.self.UpdateXPL(appId, "");
                                if (isUpdated)
                                {
                                    try
                                    {
                                        // AppInfo.xml is read again after UpdateAppInfo wrote it,
                                        // so the values come from the file as just saved.
                                        Property<string, string> appMap = AppInfo.GetAppInfoMap(appinfoFileName, this, true);
                                        if (appMap.ContainsKey("AfterInstallExe"))
                                        {
                                            // The after-install exe is resolved under AppFilesPath
                                            // + appId + APPDIR, and a listed name that is missing
                                            // on disk is skipped.
                                            string afterInstallExe = MainContent.AppFilesPath + appId + "\\" + appMap["APPDIR"] + "\\" + appMap["AfterInstallExe"];
                                            if (File.Exists(afterInstallExe))
                                            {
                                                // The after-install exe runs at most once per
                                                // product version. The last version run is kept in
                                                // AfterInstallExeVer.txt as a "name=version" line.
                                                bool excAfterInstall = true;
                                                string pv = FileVersionInfo.GetVersionInfo(afterInstallExe).ProductVersion;
                                                string afterInstallVerCtrlFile = MainContent.AppFilesPath + appId + "\\AfterInstallExeVer.txt";
                                                if(File.Exists(afterInstallVerCtrlFile))
                                                {
                                                    StreamReader sr = new StreamReader(afterInstallVerCtrlFile);

                                                    string line = null;
                                                    string oldPV = "";
                                                    try
                                                    {
                                                        // The first line whose text before '=' equals the
                                                        // exe name supplies oldPV. If that line has no '=',
                                                        // reading sp[1] throws, the empty catch leaves oldPV
                                                        // empty, and the exe runs.
                                                        while ((line = sr.ReadLine()) != null)
                                                        {
                                                            var sp = line.Split('=');
                                                            if(sp[0] == appMap["AfterInstallExe"])
                                                            {
                                                                oldPV = sp[1];
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    catch(Exception ex)
                                                    {

                                                    }

                                                    sr.Close();

                                                    if (oldPV == pv)
                                                    {
                                                        excAfterInstall = false;
                                                    }
                                                }

                                                if(excAfterInstall)                                                
                                                {
                                                    try
                                                    {
                                                        // The control file is rewritten with this single
                                                        // line, so lines for any other exe names are
                                                        // dropped; the version is recorded before the exe
                                                        // runs.
                                                        using (StreamWriter sw = new StreamWriter(afterInstallVerCtrlFile))
                                                        {
                                                            string process = string.Format("{0}={1}", appMap["AfterInstallExe"], pv);
                                                            sw.WriteLine(process);
                                                        }
                                                    }
                                                    catch(Exception e)
                                                    {

                                                    }

                                                    Func.SystemLogger(LogStatus.DEBUG, this, "execute AfterInstallExe " + afterInstallExe);
                                                    // The exe is started with "/q /norestart", and
                                                    // WaitForExit blocks this callback until it ends, so
                                                    // the installed event waits for it.
                                                    ProcessStartInfo psi = new ProcessStartInfo(afterInstallExe, "/q /norestart");
                                                    Process proc = Process.Start(psi);
                                                    proc.WaitForExit();
                                                }
                                                
                                            }
                                        }
                                    }
                                    catch(Exception e)
                                    {

                                    }

                                    // Raised even when the after-install step threw, because that
                                    // catch swallows the exception.
                                    OnInstalledCompletedEvent(this, null);
                                    if(IsFirstDownload)
                                    {
                                        // Only a first install, one with no app folder before
                                        // extraction, is added to favorites.
                                        MainContent.self.AddToFavorite(appId, true);
                                    }
                                }
                                else
                                {
                                    OnFailedEvent(this, null);
                                    return;
                                }
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, "[AppBinaryFileFinishWebRequest] AppInfo.xml not exist " + appinfoFileName);
                                // The cancel flag is cleared and the localized message "APPM.k911"
                                // is shown before the failure event.
                                DownloadingApp.cancelDownload = false;
                                MessageBox.Show(Func.GetResource("APPM.k911", null).ToString());
                                OnFailedEvent(this, null);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                    OnFailedEvent(this, null);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                OnFailedEvent(this, null);
            }
        }
        /// <summary>
        /// Runs on a background thread for each stderr line; a null Data marks the end of the
        /// stream and is ignored. Whitespace-only lines do not count, and any other text sets
        /// isErrorDataReceived for the check after WaitForExit.
        /// </summary>
        private void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Trace.WriteLine("[process7z_ErrorDataReceived] " +e.Data);
                if (e.Data != null && e.Data.Trim().Length > 0)
                {
                    isErrorDataReceived = true;
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Parses 7z progress lines on a background thread: the text before the first '%' is read
        /// as a double. For example, " 45% 12 - a.dll" sends 45 to this app's unzip bar, while
        /// lines without a number before the '%' are ignored.
        /// </summary>
        private void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (e.Data != null && e.Data.Length > 0 && e.Data.IndexOf("%") >= 0)
                {
                    //[7z] 1% 4646 - infosupport.dll
                    string[] progressFields = e.Data.Split('%');
                    double percent = 0;
                    if (Double.TryParse(progressFields[0], out percent))
                    {
                        Func.SendMessage(this, MessageType.GENERAL, percent, "UpdateUnzipProgressBarValue"+appId);
                    }
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
            }
        }
        /// <summary>
        /// Draws img into a size-by-size bitmap and returns it as an icon. When keepAspectRatio is
        /// set and the image is not square, the image is scaled to fit and centred, leaving the
        /// rest of the square transparent.
        /// </summary>
        public static Icon MakeIcon(Image img, int size, bool keepAspectRatio)
        {
            Bitmap square = new Bitmap(size, size); // create new bitmap
            Graphics g = Graphics.FromImage(square); // allow drawing to it

            int x, y, w, h; // dimensions for new image

            if (!keepAspectRatio || img.Height == img.Width)
            {
                // just fill the square
                x = y = 0; // set x and y to 0
                w = h = size; // set width and height to size
            }
            else
            {
                // work out the aspect ratio
                float r = (float)img.Width / (float)img.Height;

                // set dimensions accordingly to fit inside size^2 square
                if (r > 1)
                { //w is bigger, so divide h by r
                    // Example: a 200x100 image at size 96 gives r = 2, so w = 96, h = 48 and y =
                    // (96 - 48) / 2 = 24.
                    w = size;
                    h = (int)((float)size / r);
                    x = 0; y = (size - h) / 2; //center
                }
                else
                { //h is bigger, so multiply w by r
                    // Example: a 100x200 image at size 96 gives r = 0.5, so w = 48, h = 96 and x =
                    // 24.
                    w = (int)((float)size * r);
                    h = size;
                    y = 0; x = (size - w) / 2; //center
                }
            }

            // make the image shrink nicely by using HighQualityBicubic mode
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, x, y, w, h); // draw image with specified dimensions
            g.Flush(); // make sure all drawing operations are complete

            return Icon.FromHandle(square.GetHicon()); // get icon from new bitmap
        }
        /// <summary>
        /// Loads picturefile and writes a 96-pixel icon with kept aspect ratio to iconfile. Errors
        /// are logged and not thrown, so the caller cannot tell whether the icon was written.
        /// </summary>
        public static void PictureToIcon(string picturefile, string iconfile, int iconsize)
        {
            try
            {
                Icon ICON = MakeIcon(Image.FromFile(picturefile, true), 96, true);
                FileStream fileStream = File.Create(iconfile);
                ICON.Save(fileStream);
                fileStream.Close();

                ICON.Dispose();
            }
            catch (System.Exception error)
            {
                Func.SystemLogger(LogStatus.ERROR, null, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Rewrites AppInfo.xml after an install: it updates name, version, date, category,
        /// timestamp, UID and review fields, checks the main exe, and recomputes SIGN, RUNKEY and
        /// ServiceKey. It then saves the file, registers the exe, patches the .config files and
        /// saves the image and icon. It returns false when the file or the main exe is missing, or
        /// on any exception, and true only after the whole sequence has run.
        /// </summary>
        public static bool UpdateAppInfo(string appinfoFileName, string appId, string appName, string appVersion, string appCate, string timeStamp, string appUid, string statusCode, string appSid, Image appImage)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, null, "[UpdateAppInfo] appinfoFileName=" + appinfoFileName + " appId=" + appId + " appVersion=" + appVersion);
                if (File.Exists(appinfoFileName))
                {
                    // load the file so we can check version info
                    Property<string, string> article = new Property<string, string>();
                    XmlTextReader load_reader = new XmlTextReader(appinfoFileName);
                    article.ReadXml(load_reader);
                    load_reader.Close();
                    article["APPNAME"] = appName;
                    article["APPVER"] = appVersion;
                    // DATE uses DateTime.ToString with the current culture, so its format follows
                    // the machine's regional settings.
                    article["DATE"] = DateTime.Now.ToString();
                    article["CATE"] = appCate;
                    article["TIMESTAMP"] = timeStamp;
                    // An empty appUid keeps the UID already stored in the file.
                    if (appUid != "")
                    {
                        article["UID"] = appUid;
                    }
                    string path = MainContent.AppFilesPath + appId + "\\";
                    string fileName = path + article["APPDIR"] + "\\" + article["APPEXE"];
                    if (statusCode == "06" || statusCode == "08")
                    {
                        article["ReviewVer"] = "1";
                    }
                    else
                    {
                        article["ReviewVer"] = "0";
                    }
                    article["StatusCode"] = statusCode;
                    FileInfo fileinfo = new FileInfo(fileName);

                    // A missing main exe returns false before the file is written, so all changes
                    // made above are discarded and the user sees the "APPM.k910" message.
                    if (!fileinfo.Exists)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, null, article["APPEXE"] + " not exist");
                        MessageBox.Show(article["APPEXE"] + Func.GetResource("APPM.k910", null).ToString());
                        return false;
                    }
                    StringBuilder sb = new StringBuilder();
                    // SIGN is the Base64 MD5 of UTF-8 text made of the exe path with the
                    // Prop.AppRootPath-length prefix removed, then the version, then the file
                    // length. For example, "Apps\X1\bin\a.exe" with "1.0" and 2048 bytes hashes
                    // "Apps\X1\bin\a.exe1.02048".
                    sb.Append(fileName.Substring(Prop.AppRootPath.Length)).Append(appVersion);
                    sb.Append(fileinfo.Length);
                    MD5 md5 = MD5.Create();
                    byte[] bs = Encoding.UTF8.GetBytes(sb.ToString());
                    article["SIGN"] = Convert.ToBase64String(md5.ComputeHash(bs));
                    byte[] bs1 = Encoding.UTF8.GetBytes(appId + appSid);
                    // RUNKEY is the Base64 MD5 of appId followed by appSid, and the same MD5
                    // instance is reused for both hashes.
                    article["RUNKEY"] = Convert.ToBase64String(md5.ComputeHash(bs1));
                    article["APPID"] = appId;
                    // ServiceKey holds the result of Common.RSAEncrypt on appSid; the same value
                    // is also written into each .config below.
                    article["ServiceKey"] = Common.RSAEncrypt(appSid);

                    List<string> dirs = new List<string>();
                    // EXELIST is a comma-separated list of exe names under APPDIR, and entries
                    // that are blank after trimming are skipped; their .config files are patched
                    // after the main one.
                    if (article.ContainsKey("EXELIST"))
                    {
                        string[] exeList = article["EXELIST"].Split(',');
                        for (int e = 0; e < exeList.Length; e++)
                        {
                            if (exeList[e].Trim().Length > 0)
                            {
                                dirs.Add(path + article["APPDIR"] + "\\" + exeList[e]);
                            }
                        }
                    }


                    // now write the file
                    XmlTextWriter xmlWriter = new XmlTextWriter(appinfoFileName, Encoding.UTF8);
                    // The whole file is rewritten with UTF-8 and indentation, replacing its
                    // earlier contents.
                    xmlWriter.Formatting = Formatting.Indented;
                    article.WriteXml(xmlWriter);
                    xmlWriter.Close();

                    try
                    {
                        // A registry write failure is logged and shown in a message box but does
                        // not make the update fail.
                        Func.WriteRegistry(appUid, fileName);
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
                        MessageBox.Show(e.ToString());
                    }

                    // In the main exe's .config, each setting named AppManager,
                    // AppManagerRegister, AppManagerRegion, AppID, AppVersion or ServiceKey gets
                    // its value element replaced. Each match saves the file straight away, and
                    // missing settings are skipped. An exception is logged and stops the remaining
                    // settings, but the update still succeeds.
                    string config_file = fileName + ".config";
                    if (File.Exists(config_file))
                    {
                        try
                        {
                            XDocument xDoc = XDocument.Load(config_file);
                            XElement setElement = xDoc.Descendants("setting")
                                                      .Where(e => (string)e.Attribute("name") == "AppManager")
                                                      .FirstOrDefault();
                            if (setElement != null)
                            {
                                setElement.Element("value").Value = Prop.AppRootPath;
                                xDoc.Save(config_file);
                            }
                            setElement = xDoc.Descendants("setting")
                                                      .Where(e => (string)e.Attribute("name") == "AppManagerRegister")
                                                      .FirstOrDefault();
                            if (setElement != null)
                            {
                                setElement.Element("value").Value = Prop.AppID;
                                xDoc.Save(config_file);
                            }
                            setElement = xDoc.Descendants("setting")
                                                      .Where(e => (string)e.Attribute("name") == "AppManagerRegion")
                                                      .FirstOrDefault();
                            if (setElement != null)
                            {
                                // The region comes from the global permanent data key "REGIONS",
                                // with an empty default.
                                setElement.Element("value").Value = Func.GetAppGlobalPermanentData("REGIONS","",false).ToString();
                                xDoc.Save(config_file);
                            }
                            setElement = xDoc.Descendants("setting")
                                                      .Where(e => (string)e.Attribute("name") == "AppID")
                                                      .FirstOrDefault();
                            if (setElement != null)
                            {
                                setElement.Element("value").Value = appId;
                                xDoc.Save(config_file);
                            }
                            setElement = xDoc.Descendants("setting")
                                                      .Where(e => (string)e.Attribute("name") == "AppVersion")
                                                      .FirstOrDefault();
                            if (setElement != null)
                            {
                                setElement.Element("value").Value = appVersion;
                                xDoc.Save(config_file);
                            }
                            setElement = xDoc.Descendants("setting")
                                                      .Where(e => (string)e.Attribute("name") == "ServiceKey")
                                                      .FirstOrDefault();
                            if (setElement != null)
                            {
                                setElement.Element("value").Value = Common.RSAEncrypt(appSid);
                                xDoc.Save(config_file);
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }

                    
                    // Each extra exe's .config gets AppManager, ServiceKey, and an AppID made of
                    // appId, a dot and the exe's file name. For example, appId "X1" and "tool.exe"
                    // give "X1.tool.exe".
                    foreach(var file in dirs)
                    {
                        config_file = file + ".config";
                        if (File.Exists(config_file))
                        {
                            string apName = (new FileInfo(file)).Name;
                            try
                            {
                                XDocument xDoc = XDocument.Load(config_file);
                                XElement setElement = xDoc.Descendants("setting")
                                                          .Where(e => (string)e.Attribute("name") == "AppManager")
                                                          .FirstOrDefault();
                                if (setElement != null)
                                {
                                    setElement.Element("value").Value = Prop.AppRootPath;
                                    xDoc.Save(config_file);
                                }
                                setElement = xDoc.Descendants("setting")
                                                          .Where(e => (string)e.Attribute("name") == "AppID")
                                                          .FirstOrDefault();
                                if (setElement != null)
                                {
                                    setElement.Element("value").Value = appId +"."+ apName;
                                    xDoc.Save(config_file);
                                }
                                setElement = xDoc.Descendants("setting")
                                                          .Where(e => (string)e.Attribute("name") == "ServiceKey")
                                                          .FirstOrDefault();
                                if (setElement != null)
                                {
                                    setElement.Element("value").Value = Common.RSAEncrypt(appSid);
                                    xDoc.Save(config_file);
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }
                    }


                    // now save the image 
                    string pngFile = path + "AppImg.png";
                    // AppImg.png is overwritten on every call that supplies an image.
                    if (appImage != null) appImage.Save(pngFile, System.Drawing.Imaging.ImageFormat.Png);

                    // If it didn't supply one, use this image we just saved for that purpose
                    if (!article.ContainsKey("APPICO") && appImage != null)
                    {
                        bool dirty = false;
                        // Convert
                        string iconPath = path + "AppImg.ico";
                        if (!File.Exists(iconPath) && !dirty)
                        {
                            APPManager.Download.AppBinary.PictureToIcon(pngFile, iconPath, appImage.Size.Width);
                        }
                    }

                    return true;
                }
                // False means AppInfo.xml was not found; nothing is written in that case.
                return false;

            }
            catch (System.Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
                return false;
            }
        }
        private void LogFinishWebRequest(IAsyncResult result)
        {
        }

        /// <summary>
        /// Kills every process whose executable path starts with app_path. WMI Win32_Process rows
        /// are joined to Process.GetProcesses by id to get each path. If the WMI query fails, each
        /// process's MainModule path is checked instead, and processes whose module cannot be read
        /// are skipped.
        /// </summary>
        private void CheckAppProcessAndKill(string app_path)
        {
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
                    foreach (var process in query)
                    {
                        try
                        {
                            // The prefix match is case-sensitive. The trailing backslash in
                            // app_path keeps a folder "X1\" from matching processes under "X10\".
                            if(process.Path != null && process.Path.StartsWith(app_path))
                            {
                                process.Process.Kill();
                                Func.SystemLogger(LogStatus.DEBUG, this, "[CheckAppProcessAndKill] kill process " + process.Path);
                            }
                        }
                        catch(Exception ee)
                        {

                        }
                    }
                }
            }
            catch(Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                foreach (Process process in Process.GetProcesses())
                {
                    try
                    {
                        if (process.MainModule.FileName.StartsWith(app_path))
                        {
                            process.Kill();
                            Func.SystemLogger(LogStatus.DEBUG, this, "[CheckAppProcessAndKill] kill process " + process.MainModule.FileName);
                        }
                    }catch(Exception ee)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Archives old app logs before an update. Files in APPDIR\Logs whose last write is more
        /// than 7 whole days ago are moved to Logs_Old, zipped into AppFilesPath\appId_Logs\, and
        /// Logs_Old is then removed. Any error is logged and the update goes on.
        /// </summary>
        private void BackupAppLog()
        {
            try
            {
                string save_path = "";
                int cate = 0;
                Int32.TryParse(appCate, out cate);
                if (cate < 0)
                {
                    save_path = MainContent.controllerPath + appId + "\\";
                }
                else
                {
                    save_path = MainContent.AppFilesPath + appId + "\\";
                }
                string appinfoFileName = save_path + "AppInfo.xml";
                if (File.Exists(appinfoFileName))
                {
                    // load the file so we can check version info
                    Property<string, string> article = new Property<string, string>();
                    XmlTextReader load_reader = new XmlTextReader(appinfoFileName);
                    article.ReadXml(load_reader);
                    load_reader.Close();
                    string app_log_dir = save_path + article["APPDIR"] + "\\Logs";
                    if (Directory.Exists(app_log_dir))
                    {
                        string log_old_dir = app_log_dir+"_Old\\";
                        // A leftover Logs_Old is emptied first, so the archive holds only the
                        // files moved in this run.
                        if (Directory.Exists(log_old_dir))
                        {
                            Common.DeleteAllContentInDirectory(log_old_dir);
                        }
                        DirectoryInfo info = new DirectoryInfo(app_log_dir);
                        FileInfo[] f = info.GetFiles();
                        if (f != null)
                        {
                            foreach(FileInfo fi in f)
                            {
                                // Days is truncated, so a file last written 8 days ago is moved,
                                // while one written 7 days and 23 hours ago stays.
                                if (DateTime.Now.Subtract(fi.LastWriteTime).Days > 7)
                                {
                                    if(!Directory.Exists(log_old_dir))
                                    {
                                        Directory.CreateDirectory(log_old_dir);
                                    }
                                    File.Move(fi.FullName, log_old_dir+fi.Name);
                                }
                            }
                        }
                        if (Directory.Exists(log_old_dir))
                        {
                            // The archive folder is always under AppFilesPath, even for a
                            // controller whose logs sit under controllerPath.
                            string save_dir = MainContent.AppFilesPath + appId + "_Logs\\";
                            if (!Directory.Exists(save_dir))
                            {
                                Directory.CreateDirectory(save_dir);
                            }
                            // The zip name joins appId, "_Logs_ " with its trailing space, and the
                            // time as yyyyMMdd_HHmmss in the invariant culture.
                            string zipName = appId + "_Logs_ " + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                            Common.PackFiles(log_old_dir, save_dir, zipName, false);
                            Func.SystemLogger(LogStatus.DEBUG, this,"[BackupAppLog] app 超過 7 天舊 log 備份成功 --> " + zipName);

                            Common.DeleteAllContentInDirectory(log_old_dir);
                            Common.DeleteDirectory(log_old_dir);
                            Func.SystemLogger(LogStatus.DEBUG, this, "[BackupAppLog] app 超過 7 天舊 log 刪除成功");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
