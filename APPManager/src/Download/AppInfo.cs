/*
 * Requests one app's store metadata and reads local app descriptor XML files. Download posts the
 * app id, review flag and current culture to the AppInfoList servlet; webReq_OnResponseEvent
 * decodes the reply, copies each INFO entry into the public fields, syncs FORCE into a local
 * AppInfo.xml and raises OnCompletedEvent. GetAppInfoMap works independently of any download:
 * under a static lock it loads a descriptor, adds the full executable path and, when asked,
 * compares the stored signature with a hash of path, version and file size.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace APPManager.Download
{
    class AppInfo
    {
        /// <summary>
        /// The public fields start empty (force_update starts as "0") and are overwritten only by a
        /// successful response, so after a failure they keep their previous values.
        /// </summary>
        public string appId = "";
        public string appDescription = "";
        public string appOwner = "";
        public string appCompany = "";
        public string appURL = "";
        public string appMail = "";
        public string zipEncodeName = "";
        public string appVersion = "";
        public string appUpdateInfo = "";
        public string appDeveloper = "";
        public string serviceid = "";
        public string statusCode = "";
        public string force_update = "0";
        public string appCate = "";

        public event DownloadCompletedDelegate OnCompletedEvent;  // event for app download completed
        public delegate void DownloadCompletedDelegate(object sender, System.EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;  // event for app download failed
        public delegate void DownloadFailedDelegate(object sender, System.EventArgs e);
        public WebRequestHelper webReq;
        /// <summary>
        /// Static, so GetAppInfoMap calls from every instance and thread read descriptor files one
        /// at a time.
        /// </summary>
        private static object appinfolock = new object();

        public void Download(string AppId, bool isReview, int time_out = -1)
        {
            this.appId = AppId;

            try
            {
                this.webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                this.webReq.appid = appId;

                // The server takes a list of ids; only one is sent here, but the response loop
                // handles every entry returned.
                List<String> ids = new List<String>();
                ids.Add(AppId);

                // The stored culture name has dashes turned into underscores, e.g. "zh-TW" becomes
                // "zh_TW"; if it is unset, the empty default is sent.
                var rLang = Func.GetAppGlobalPermanentData("AppCulture", "").ToString().Replace('-', '_');
                var jsonDict = new System.Collections.Generic.Dictionary<String, Object>{
                    {"IDS", ids},
                    {"RV", isReview},
                    {"LANG", rLang}
                };
                var jsonReq = Newtonsoft.Json.JsonConvert.SerializeObject(jsonDict);

                this.webReq.OnRequestFailedEvent += WebReq_OnRequestFailedEvent;
                // With this call the callback receives the HttpWebResponse itself rather than an
                // IAsyncResult, and the fourth argument is true where the icon request passes
                // false.
                this.webReq.Servlet(jsonReq, "AppInfoList", webReq_OnResponseEvent, true, method: Common.AppStoreServletMethod, timeout: time_out);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                // Here the failure args carry only the stack trace text, not the exception.
                OnFailedEvent(this, new I4EventArgs(Define.Status.ERROR, ex.StackTrace));
            }
        }

        /// <summary>
        /// Request failures are reported with null EventArgs, so handlers must not assume they
        /// receive I4EventArgs.
        /// </summary>
        private void WebReq_OnRequestFailedEvent(object sender, System.EventArgs e)
        {
            OnFailedEvent(this, null);
        }

        /// <summary>
        /// Has no try/catch of its own, so an unknown charset, malformed JSON or a missing key
        /// throws out to whatever invoked the callback, and neither event is raised.
        /// </summary>
        private void webReq_OnResponseEvent(HttpWebResponse response)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                using (System.IO.Stream responseStream = response.GetResponseStream())
                {
                    string respString = null;
                    // Only an exact "gzip" Content-Encoding is decompressed; either way the text
                    // is decoded with the charset the response declares.
                    if (response.ContentEncoding == "gzip")
                    {
                        System.IO.StreamReader reader = new System.IO.StreamReader(new System.IO.Compression.GZipStream(responseStream, System.IO.Compression.CompressionMode.Decompress), System.Text.Encoding.GetEncoding(response.CharacterSet));
                        respString = reader.ReadToEnd();
                        reader.Close();
                    }
                    else
                    {
                        System.IO.StreamReader reader = new System.IO.StreamReader(responseStream, System.Text.Encoding.GetEncoding(response.CharacterSet));
                        respString = reader.ReadToEnd();
                        reader.Close();
                    }

                    responseStream.Close();
                    response.Close();

                    if (respString != null)
                    {
                        // The reply must be a JSON object whose values are arrays, and it must
                        // have an INFO key, or the indexer throws KeyNotFoundException.
                        var jsonDicts = JsonConvert.DeserializeObject<Dictionary<String, JArray>>(respString);
                        foreach (var jo_o in jsonDicts["INFO"])
                        {
                            var jo = (JObject)jo_o;
                            // Each property value is cast to string, so numbers and booleans
                            // become their text, while a nested object or array throws.
                            var jsonDict = jo.Properties().ToDictionary(p => p.Name, p => (String)p.Value);
                            // Every key read below must be present. With several INFO entries,
                            // each one overwrites the same fields, so the last entry wins.
                            this.appDescription = jsonDict["DES"];
                            this.appOwner = jsonDict["OWN"];
                            this.appCompany = jsonDict["COM"];
                            this.appURL = jsonDict["URL"];
                            this.appMail = jsonDict["MAIL"];
                            this.appVersion = jsonDict["VER"];
                            this.appUpdateInfo = jsonDict["UPD"];
                            this.appDeveloper = jsonDict["RNAME"];
                            this.serviceid = jsonDict["SID"];
                            this.force_update = jsonDict["FORCE"];
                            this.appCate = jsonDict["CATE"];
                            this.statusCode = jsonDict["COD"];

                            // A relative path, so the file is looked up in the process's current
                            // directory; if it is missing, the sync is skipped.
                            var appInfoPath = "" + "AppInfo.xml";
                            if (File.Exists(appInfoPath))
                            {
                                var AppData = new Property<String, String>();

                                var AppDataReader = new System.Xml.XmlTextReader(appInfoPath);
                                AppData.ReadXml(AppDataReader);
                                AppDataReader.Close();

                                // The file is rewritten only when FORCE is absent or different,
                                // e.g. stored "0" and server "1" triggers a write, while equal
                                // values leave the file untouched.
                                if (!AppData.ContainsKey("FORCE") || AppData["FORCE"] != force_update)
                                {
                                    AppData["FORCE"] = force_update;

                                    using (var AppDataWriter = new System.Xml.XmlTextWriter(appInfoPath, System.Text.Encoding.UTF8))
                                    {
                                        AppDataWriter.Formatting = System.Xml.Formatting.Indented;
                                        AppData.WriteXml(AppDataWriter);
                                        AppDataWriter.Close();
                                    }
                                }
                            }

                            // A null or empty ZE falls back to the AppBinaryEncoding property with
                            // default "UTF-8", the same property AppManagerBinary reads.
                            if (String.IsNullOrEmpty(jsonDict["ZE"]))
                            {
                                this.zipEncodeName = Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString();
                            }
                            else
                            {
                                this.zipEncodeName = jsonDict["ZE"];
                            }
                        }
                    }

                    // Raised even when INFO is an empty array, in which case no field changes.
                    OnCompletedEvent(this, null);
                }
            }
            else
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, response.ToString());
                // A non-OK status is logged and then reported with null args.
                OnFailedEvent(this, null);
                response.Close();
            }
        }

        /// <summary>
        /// Reads every node, so a truncated or malformed file is caught before ReadXml parses it;
        /// only well-formedness is checked, not which keys exist.
        /// </summary>
        private static bool IsValidXml(String xmlFile)
        {
            using (var reader = new System.Xml.XmlTextReader(xmlFile))
            {
                try
                {
                    while (reader.Read())
                    {
                    }
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the descriptor's key/value map with FULLEXENAME added. It returns null when the
        /// file is missing or malformed, when signing is required and the executable is missing or
        /// its signature does not match, or when any exception occurs.
        /// </summary>
        public static Property<String, String> GetAppInfoMap(string AppInfoFileName, object caller, Boolean NeedSign = true)
        {
            var fi = new FileInfo(AppInfoFileName);
            if (!fi.Exists)
            {
                return null;
            }

            // The lock covers validation, parsing and hashing, so one slow file delays every other
            // caller.
            lock (appinfolock)
            {
                try
                {
                    if (!IsValidXml(fi.FullName))
                    {
                        return null;
                    }

                    var AppData = new Property<String, String>();
                    using (var reader = new System.Xml.XmlTextReader(fi.FullName))
                    {
                        AppData.ReadXml(reader);
                        reader.Close();
                    }

                    // Built as descriptor dir \ APPDIR \ APPEXE, e.g. C:\Apps\Foo\AppInfo.xml with
                    // APPDIR "bin" and APPEXE "foo.exe" gives C:\Apps\Foo\bin\foo.exe.
                    var AppEntryPoint = fi.DirectoryName + "\\" + AppData["APPDIR"] + "\\" + AppData["APPEXE"];
                    AppData["FULLEXENAME"] = AppEntryPoint;

                    // The signature is checked only when the caller passes NeedSign and UseRunKey
                    // is "1"; otherwise the map is returned as soon as it is parsed.
                    if (NeedSign && MainContent.UseRunKey == "1")
                    {
                        var fie = new FileInfo(AppEntryPoint);

                        if (!fie.Exists)
                        {
                            return null;
                        }

                        var tmp = new StringBuilder();
                        // The hash input is the exe path relative to AppRootPath, then APPVER,
                        // then the exe size in bytes, e.g. "Foo\bin\foo.exe" + "1.2.0" + "40960".
                        // A path shorter than AppRootPath makes Substring throw, and the method
                        // returns null through the catch.
                        tmp.Append(AppEntryPoint.Substring(Prop.AppRootPath.Length)).Append(AppData["APPVER"]);
                        tmp.Append(fie.Length);

                        var sMD5 = MD5.Create();
                        var temp = Encoding.UTF8.GetBytes(tmp.ToString());
                        // The Base64 text of the MD5 digest of those UTF-8 bytes is what must
                        // equal the descriptor's SIGN value.
                        string myHash = Convert.ToBase64String(sMD5.ComputeHash(temp));

                        //在簽章一致的情況下才回報為可執行AP
                        //在release版中透過DebugMode.txt不驗證簽章
                        if (AppData["SIGN"] == myHash || File.Exists(Prop.AppRootPath + "DebugMode.txt") || MainContent.UseRunKey == "0")
                        {
                            return AppData;
                        }
                        else
                        {
                            // On a mismatch the method only logs, then falls through to the final
                            // return null.
                            Func.SystemLogger(Define.LogStatus.DEBUG, caller, "[GetAppInfoMap] 1 应用程式签章错误(" + fi.DirectoryName + ")");
                        }
                    }
                    else
                    {
                        return AppData;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including an unreadable file, is logged under the caller and
                    // yields null.
                    Func.SystemLogger(Define.LogStatus.DEBUG, caller, "[GetAppInfoMap] 2 " + AppInfoFileName);
                    Func.SystemLogger(Define.LogStatus.ERROR, caller, "[GetAppInfoMap] 2 " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }

            return null;
        }
    }
}
