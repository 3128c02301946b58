/*
 * Holds the shared static state of the login and launcher application (login modes, credentials,
 * server choice, references to login window controls, and settings read once from the permanent
 * global store) together with helpers that act on that state. Check90_for_ML asks a configured URL
 * about the given ID and, on a "|1|" reply, shows a dialog that either opens a change-password
 * page or calls a second URL to keep the old password. Pass codes and TW member IDs are stored as
 * per-character IceEncode results joined by '|', and DecodePassCode and GetMemberID reverse that
 * by decoding each piece. GetMemberID caches each decoded result under its encoded form.
 * ImportAllSetting copies files staged under ImportFiles into the application folders on the UI
 * context and then deletes the staged copies. IceEncode and IceDecode wrap AES with a fixed key
 * and IV, and SetIVPriceChangeTypeToTCore sends merged per-product change settings to the member
 * API as JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using System.Diagnostics;
using static I4Framework.Define;

namespace APPManager
{
	public static partial class Common
	{
    /// <summary>
    /// DecodePassCode overwrites this field with its decoded text, so it holds the '|'-joined
    /// encoded form only until that call runs.
    /// </summary>
    public static string pass_code = "<PASS_CODE>";
    public static string mc_service_key = "<MC_SERVICE_KEY>";
    /// <summary>
    /// Computed once at type initialization. IceEncode and IceDecode below use the private
    /// CryptoKey field, not this one.
    /// </summary>
    public static string cryptoKey = Common.CreateMD5Hash("<AES_KEY_SEED>"); // this is for AES key

    /// <summary>
    /// Each name list below pairs with an Is flag that starts false. Among these flags, the code
    /// here reads only IsTW.
    /// </summary>
    public static string[] M2_TCSystemName = new string[] { "AlgoMaster", "AlgoM2", "MCVolTrader", "M2", "M2Lite", "TCVolTrader" };
    public static bool IsM2 = false;
    
    /// <summary>
    /// IsTW switches GetMemberID and SetMemberID to the '|'-joined encoded MemberID format, and it
    /// makes ImportAllSetting mask the login ID in its log.
    /// </summary>
    public static string[] TW_TCSystemName = new string[] { "ICE", "HN", "FB", "TORTEZO", "CYVEMEX", "ML", "SolviTec", "SmartWin", "SVIP", "S999", "IBFF" };
    public static bool IsTW = false;

    public static string[] TC4_TCSystemName = new string[] { "TC4", "ICEM2", "JALVIRIOVIP" };
    public static bool IsTC4 = false;

    public static bool hasMCPermission = false;
    public static bool isWeakPwd = false;
    public static bool isGuest = false;

    /// <summary>
    /// Password fields in their saved forms and working forms. They start empty and are filled by
    /// the login flow.
    /// </summary>
    public static string pwd_save_ice = "";
    public static string pwd_save_rsa = "";
    public static bool autoLogin = false;
    public static DialogWindow loadingDialog = null;

    public static string TradeBrokerID = ""; // 直連下單用

    public static string pwd_md5 = "";
    public static string pwd_ice = "";
    public static string pwd_rsa = "";

    public static string tac_server = "";
    public static string tac_region = "";
    public static string id = "";
    public static string pwd = "";
    public static string tac_server_name = "";
    /// <summary>
    /// Untyped Hashtable, so readers must cast every value they take out.
    /// </summary>
    public static Hashtable hash_cgi_data = new Hashtable();
    public static LoginData loginData = new LoginData();
    public static int loginType = 0; // 0:一般登入 1:經代登入 2:輸入身份登入 3:指紋登入 4:臉辨識登入
    public static int LoginMCPRO = 0; // 0:行情 1:看盤 2:一般下單 3:快速下單
    public static int loginType2 = 0; // 0:無 1:一般登入 2:快速下單登入 3:經代登入 4:營業員登入
    public static string LoginBO3 = "0";
    public static int SimType = -1; // 0:無 1:一般登入 -1:指紋辨識登入
    public static List<string> list_mobile_section_title = new List<string>();
    public static List<string> list_mobile_section = new List<string>();
    public static string login_window_title = "";
    private static string cef_patch_file_name = "M2Cef_patch";
    private static string cef_patch_file = "";
    private static string Master2_BrowserMode = ""; //0:Default 1:WebView2 2:WebBrowser 預設為空字串 值3讓MC啟動下次走WebView2
    private static string CefPatchInstallVer = "";
    private static string CefPatchServerVer = "";
    public static Dictionary<string, string> dict_product_name = new Dictionary<string, string>();

        // VER_P_CONFIG.xml
        public static string[] all_mc_system_name = new string[] { "MCTrader", "MCTraderUAT", "MCTrader8s", "MCTraderIntl", "MCTraderJY", "JALRELOR", "MCTrader12", "MCTrader2UAT", "MCTrader2" ,"MCTrader14","MCTrader14UAT" };
		public static bool install_teamviewer_enable_mcgo = false;
    public static string oem_enable_auto_login = "0"; // oem 登入參數

		public static VersionType version_type = VersionType.None;
		/// <summary>
		/// Shared lock for code that updates XML settings. Writers and readers of those files need
		/// to take it, or concurrent updates can interleave.
		/// </summary>
		public static ReaderWriterLock _readerWriterLock_updateXml = new ReaderWriterLock();

    /// <summary>
    /// These settings are read from permanent global data once, at type initialization, with the
    /// default shown when no value is stored. A later change to the stored value is not seen until
    /// the process starts again.
    /// </summary>
    public static string EnableCommunicationPassword = I4Framework.Func.GetAppGlobalPermanentData("EnableCommunicationPassword", "0", false);
    public static string EnableDynamicPassword = I4Framework.Func.GetAppGlobalPermanentData("EnableDynamicPassword", "0", false);
    public static string EnablePIN = I4Framework.Func.GetAppGlobalPermanentData("EnablePIN", "0", false);
    /// <summary>
    /// Delimiter for fields inside the PIN HTTP content. It is several characters long, so the
    /// content is split on the whole string, not on single characters.
    /// </summary>
    public static string separator_PIN = "|#$@|"; // PIN碼http內容的分隔符        
    public static string strPINSamePwd = "SAME";
    public static string separator_Quote = "\\\\|||//";
    /// <summary>
    /// Evaluated once at startup from the current Windows identity. It does not change if the
    /// process's rights change later.
    /// </summary>
    public static bool IsInRole_Administrator = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
    public static string UseLocalLogin = I4Framework.Func.GetAppGlobalPermanentData("UseLocalLogin", "0", false);
    public static int QuoteType = 1;
    public static string AppStoreServletMethod = I4Framework.Func.GetAppGlobalPermanentData("AppStoreServletMethod", "POST", false);

        public static string mc_root64 = "";
        public static string mc_root32 = "";
        public static string mc_exe64 = "";
        public static string mc_exe32 = "";
        public static string MultiChartsDLLPermission = "0"; //0:多視窗啟動MC,1:MC單開
        public static bool TCTradeAccountAPI_is_ready = true; // MC toolbar ready 是否完成
        public static string MC_Backtesting_Edition = "0"; // "1":策略高手, "2":回測證照終身版

        /// <summary>
        /// Concurrent, so several threads can record COM versions without locking. Each name maps
        /// to the highest VER_V value seen so far.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_COM = new ConcurrentDictionary<string, string>(); // name, highest VER_V value

        public static string HtmlAnnounceDisplayMode = I4Framework.Func.GetAppGlobalPermanentData("HtmlAnnounceDisplayMode", "0", false); // "0": ICONByM2, "1": news.php URI, "2": announce.php URI

        /// <summary>
        /// Keyed lookup of certificate URLs. It starts empty and is filled elsewhere during startup
        /// or login.
        /// </summary>
        public static Dictionary<string, string> dict_CertificateUrl = new Dictionary<string, string>();
        public static string BrokerGroup = ""; 
        public static string SessionKey = "";

        public static int BDMode = 0; // -1:輔導模式, 1:demo模式

        public static DialogWindow dialog_cef_download = null;
        private static int ProgressPercentage = -1;
        public static string netRelease = "";
        public static string netVersion = "";
        public static double workingArea_left = 0d;
        public static double workingArea_right = 0d;
        public static double workingArea_top = 0d;
        public static double workingArea_bottom = 0d;
        /// <summary>
        /// References to login window controls, stored here so static helpers can read or fill
        /// them. They are null until the login window assigns them.
        /// </summary>
        public static CheckBox m_checkbox_rememberPwd = null;
        public static TextBox m_text_id = null;
        public static PasswordBox m_text_pwd = null;
        public static TextBox m_text_captcha = null;
        public static ComboBox m_combobox_server = null;
        public static ComboBox m_combobox_group = null;
        public static ComboBox m_combobox_connect = null;
        public static Captcha m_captcha = null;
        public static PasswordBox m_text_pwd2 = null;
        public static PasswordBox m_text_pwd3 = null;
        public static bool bLoginGuest = false;
        public static bool bLoginMobileGuest = false;
        public static bool isCTP = false;
        private static int pack_file_size = 9;
        private static string smtpServer = "smtp.gmail.com";
        private static int smtpPort = 587;
        private static string mailAccount = "smtpauth@sender.example";
        private static string mailPwd = "<SMTP_PASSWORD>";
        public static string SessionType = "";
        public static string tcore_exefile = "";
        public static int capacity = 512;
        private static string[] mc_hotfix_version_32 = new string[] { "9.1.12898.400", "12.0.19610.400" };
        private static string[] mc_hotfix_version_64 = new string[] { "9.1.12899.400", "12.0.19611.400" };
        private static string[] mc_hotfix_version_32_3 = new string[] { "12.0.20441.400" };
        private static string[] mc_hotfix_version_64_3 = new string[] { "12.0.20442.400" };
        private static string[] mc_hotfix_version_64_4 = new string[] { "14.0.25442.400", "14.0.25525.400" };
        private static bool bFirstTimeMC = true;
        public static bool flag_RegisterTCoreComponents = false;
        private static string RenderModeSoftwareOnly = "";
        /// <summary>
        /// Both counts default to 14.
        /// </summary>
        public static int PackLogDays = 14;
        public static int BackupDays = 14;
        public static string MyIP = "";

        /// <summary>
        /// Does nothing when CheckNinetyUrl is not configured. Otherwise it sends a GET with the ID
        /// and MyIP as query values and reads the reply as Big5 text. Only a reply starting with
        /// "|1|" leads to any action. Every exception, including network failure, is logged and
        /// swallowed, so login goes on either way.
        /// </summary>
        public static void Check90_for_ML(string id)
        {
            try
            {
                string checkNinetyUrl = I4Framework.Func.GetAppGlobalPermanentData("CheckNinetyUrl", "", false);
                if (string.IsNullOrEmpty(checkNinetyUrl)) return;
                // Example: if CheckNinetyUrl is "base" and id is "A1", this gives
                // "base?idno=A1&channel=d&ip=" followed by MyIP. When MyIP is still empty, the ip
                // parameter is sent blank. The values are appended exactly as given.
                string url = checkNinetyUrl + "?idno=" + id + "&channel=d&ip=" + MyIP;
                I4Framework.Func.SystemLogger(LogStatus.DEBUG, MainContent.loginWin, new string[] { "[Check90_for_ML] checkUrl=" + url });
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.KeepAlive = false;
                // Disables the 100-Continue handshake, so the request goes out in one round trip.
                req.ServicePoint.Expect100Continue = false;
                req.ContentType = "text/plain";
                using (var stream = ((HttpWebResponse)req.GetResponse()).GetResponseStream())
                {
                    if (stream == null)
                    {
                        stream.Close();
                        return;
                    }

                    // The reply is decoded as Big5, so Traditional Chinese text in it reads
                    // correctly. The same encoding object is captured by the Cancel handler below.
                    Encoding _encoding_big5 = Encoding.GetEncoding("BIG5");
                    StreamReader read = new StreamReader(stream, _encoding_big5);
                    string strResult = read.ReadToEnd();
                    read.Close();
                    stream.Close();

                    if (strResult == null)
                        return;
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, MainContent.loginWin, new string[] { "[Check90_for_ML] checkNinety response ok data=" + strResult });

                    // Only the prefix is compared, so any text after "|1|" is ignored.
                    if (strResult.StartsWith("|1|"))
                    {
                        // Show is non-modal, and this method returns while the dialog stays open.
                        // The handlers are attached after Show, but clicks cannot arrive before
                        // this UI-thread method finishes, so none are missed.
                        DialogWindow win = new DialogWindow(110, true, "", "", true);
                        win.Topmost = true;
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.Show();

                        // OK opens the change-password page only when ChangePwdUrl is configured.
                        // The dialog closes in both cases.
                        win.btn_ok.Click += delegate (object sender, RoutedEventArgs r)
                        {
                            Logger.Debug(MainContent.loginWin, "[Check90_for_ML] 立即變更密碼");
                            // 立即變更密碼
                            string changePwdUrl = I4Framework.Func.GetAppGlobalPermanentData("ChangePwdUrl", "", false);
                            if (!string.IsNullOrEmpty(changePwdUrl))
                            {
                                MainContent.self.ShowWebPage(MainContent.loginWin, changePwdUrl, false, false);
                            }
                            win.Close();
                        };
                        // Cancel reports to CheckPwdContUrl, using the same query format as the
                        // first request. The reply is read but not used.
                        win.btn_cancel.Click += delegate (object sender, RoutedEventArgs r)
                        {
                            Logger.Debug(MainContent.loginWin, "[Check90_for_ML] 沿用舊密碼");
                            string checkPwdContinueUrl = I4Framework.Func.GetAppGlobalPermanentData("CheckPwdContUrl", "", false);
                            if (!string.IsNullOrEmpty(checkPwdContinueUrl))
                            {
                                string continueUrl = checkPwdContinueUrl + "?idno=" + id + "&channel=d&ip=" + MyIP;
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, MainContent.loginWin, new string[] { "[Check90_for_ML] continueUrl=" + continueUrl });
                                // This call has its own try block, so a network failure is logged
                                // and win.Close below still runs.
                                try
                                {
                                    HttpWebRequest req2 = (HttpWebRequest)WebRequest.Create(continueUrl);
                                    req2.Method = "GET";
                                    req2.KeepAlive = false;
                                    req2.ServicePoint.Expect100Continue = false;
                                    req2.ContentType = "text/plain";
                                    using (var stream2 = ((HttpWebResponse)req2.GetResponse()).GetResponseStream())
                                    {
                                        if (stream2 == null)
                                        {
                                            stream2.Close();
                                        }
                                        else
                                        {
                                            StreamReader read2 = new StreamReader(stream2, _encoding_big5);
                                            string strResult2 = read2.ReadToEnd();
                                            read2.Close();
                                            stream2.Close();
                                        }
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex2.Message + System.Environment.NewLine + ex2.StackTrace });
                                }
                            }
                            win.Close();
                        };
                    }
                    else if (strResult.StartsWith("|0|"))
                    {
                        // The "|0|" and "|-1|" replies end the check with no dialog. Any other
                        // reply also ends silently.
                        return;
                    }
                    else if (strResult.StartsWith("|-1|"))
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the first request or from reading the reply ends up here.
                I4Framework.Func.SystemLogger(LogStatus.ERROR, null, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Reverses the format that EncodePassCode produces. It splits pass_code on '|', decodes
        /// each piece with memberAPI.IceDecode, and concatenates the results back into pass_code.
        /// Example: "e1|e2" becomes the decode of e1 followed by the decode of e2. A second call
        /// would decode the text that is already decoded.
        /// </summary>
        public static void DecodePassCode()
        {
            string pwd_code = pass_code;
            string pwd_decode = "";
            string[] pwd_split = pwd_code.Split(new char[] { '|' });
            foreach (string s in pwd_split)
            {
                string d = MainContent.memberAPI.IceDecode(s);
                pwd_decode += d;
            }
            pass_code = pwd_decode;
        }

        /// <summary>
        /// Encodes each character on its own with memberAPI.IceEncode and joins the pieces with
        /// '|', with no leading or trailing separator. Example: "ab" gives IceEncode(97) + "|" +
        /// IceEncode(98). Empty input returns "".
        /// </summary>
        public static string EncodePassCode(string passcode)
        {
            string pwd_encode = "";
            foreach (char ch in passcode)
            {
                if (pwd_encode.Length > 0)
                {
                    pwd_encode += "|";
                }
                // Convert.ToSByte throws OverflowException for any character above 127, so a
                // non-ASCII character aborts the whole encoding and nothing is returned.
                sbyte charVal = Convert.ToSByte(ch);
                pwd_encode += MainContent.memberAPI.IceEncode(charVal);
            }
            return pwd_encode;
        }

        /// <summary>
        /// Mirrors the whole tree under sourcePath into targetPath and overwrites files that
        /// already exist there. Every path is mapped by a text Replace of sourcePath with
        /// targetPath. Example: source "C:\A", target "D:\B", file "C:\A\x\f.ini" maps to
        /// "D:\B\x\f.ini". The target root itself is never created here, so it must already exist
        /// if the source holds top-level files.
        /// </summary>
        public static void CopyFilesRecursively(string sourcePath, string targetPath, bool bLog = false)
        {
            if (bLog)
            {
                Logger.Debug("Common", "[CopyFilesRecursively] sourcePath=" + sourcePath + " targetPath=" + targetPath + " start");
            }
            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                // All folders are created before any file is copied, so File.Copy always finds its
                // destination folder.
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                if (bLog)
                {
                    Logger.Debug("Common", "[CopyFilesRecursively] " + newPath + " --> " + newPath.Replace(sourcePath, targetPath));
                }
                // Overwrite is true, so existing target files are replaced. Target files that have
                // no source counterpart are left in place.
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
            }
        }

        public static void ExportAllSetting(string param = null)
        {
        }

        /// <summary>
        /// Runs its whole body through MainContent.sync.Send, which blocks the caller until the UI
        /// context has finished the import. Only the call with bWarning false does any work; with
        /// true, only the start is logged. Errors are logged, and whatever was copied or deleted
        /// before the error stays that way.
        /// </summary>
        public static void ImportAllSetting(bool bWarning = true, bool onlyIniFile = false)
        {
            Logger.Debug("Common", "[ImportAllSetting] start");

            MainContent.sync.Send((_) =>
            {
                try
                {
                    if (!bWarning)
                    {
                        DirectoryInfo dirMain = new DirectoryInfo(I4Framework.Prop.AppGlobalRootPath + "ImportFiles");
                        if (dirMain.Exists)
                        {
                            string login_id = "";
                            DirectoryInfo[] dirMain_sub = dirMain.GetDirectories();
                            // Only the first subfolder of ImportFiles is processed. Any others are
                            // left untouched.
                            if (dirMain_sub.Count() > 0)
                            {
                                // Example: ImportFiles\A123\ExportFiles\... gives login_id "A123".
                                // ImportFiles\ExportFiles\... gives an empty login_id, and that
                                // folder becomes the import source itself.
                                login_id = dirMain_sub[0].Name; // 登入帳號
                                if (login_id == "ExportFiles")
                                {
                                    login_id = "";
                                }
                                // Under TW, the ID is written to the log only in masked form.
                                if (Common.IsTW)
                                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[ImportAllSetting] login_id=" + Util.MaskID(login_id) });
                                else
                                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[ImportAllSetting] login_id=" + login_id });

                                DirectoryInfo dirImport = new DirectoryInfo(dirMain_sub[0].FullName + @"\ExportFiles");
                                if (string.IsNullOrEmpty(login_id))
                                {
                                    dirImport = dirMain_sub[0];
                                }
                                DirectoryInfo[] dirImport_sub = dirImport.GetDirectories();
                                FileInfo[] filesImport = dirImport.GetFiles();
                                List<string> splitINI = new List<string>();

                                string tempId = "";

                                if (string.IsNullOrEmpty(tempId))
                                {                                    
                                    // Top-level files go straight to the global root, replacing
                                    // files of the same name. The staged copy is deleted only on a
                                    // full import.
                                    foreach (FileInfo fi in filesImport)
                                    {
                                        File.Copy(fi.FullName, I4Framework.Prop.AppGlobalRootPath + fi.Name, true);
                                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[ImportAllSetting] 1 " + fi.FullName + " --> " + I4Framework.Prop.AppGlobalRootPath + fi.Name });
                                        if (!onlyIniFile)
                                            fi.Delete();
                                    }
                                }

                                // With onlyIniFile, subfolders are neither copied nor deleted, and
                                // the staged folders remain for a later full import.
                                if (!onlyIniFile)
                                {
                                    foreach (DirectoryInfo di in dirImport_sub) // e.g. TCoreRelease_SmartWinII, Resources_SmartWinII
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[ImportAllSetting] 3 " + di.FullName });
                                        if (di.Name == "TCoreRelease")
                                        {                                            
                                            // 刪除shared的db檔(e.g.SIMPLIFIED.db)
                                            string storageFolder = di.FullName + @"\Configs\Storage";
                                            
                                            string subFolder = "";
                                            List<string> list_sharedDB = new List<string>();
                                            // subFolder ends up holding the last first-level
                                            // folder name visited. list_sharedDB gathers
                                            // second-level names from all of them, and the loop
                                            // below joins each gathered name with that one folder.
                                            if (Directory.Exists(storageFolder))
                                            {
                                                DirectoryInfo dirImport_tmp = new DirectoryInfo(storageFolder);                                               
                                                foreach (DirectoryInfo subDir in dirImport_tmp.GetDirectories())
                                                {
                                                    subFolder = subDir.Name;
                                                    foreach (DirectoryInfo subSubDir in subDir.GetDirectories())
                                                    {
                                                        list_sharedDB.Add(subSubDir.Name);
                                                    }
                                                }                                                
                                            }
                                            // The matching local database folders are deleted
                                            // before copying because CopyFilesRecursively only
                                            // adds and overwrites. Without this, stale files would
                                            // remain mixed with the imported ones. Example: a
                                            // staged Storage\S\D removes
                                            // <root>TCoreRelease\Configs\Storage\S\D first.
                                            if (!string.IsNullOrEmpty(subFolder))
                                            {
                                                foreach (string sharedDB in list_sharedDB)
                                                {
                                                    string target = I4Framework.Prop.AppGlobalRootPath + "TCoreRelease\\Configs\\Storage\\" + subFolder + "\\" + sharedDB;
                                                    if (Directory.Exists(target))
                                                    {
                                                        DeleteDirectory(target, "Common.ImportAllSetting");
                                                    }
                                                }
                                            }

                                            I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[ImportAllSetting] 4 " + di.FullName + " --> " + I4Framework.Prop.AppGlobalRootPath + "TCoreRelease" });
                                            CopyFilesRecursively(di.FullName, I4Framework.Prop.AppGlobalRootPath + "TCoreRelease", true);
                                        }                                        
                                        else if (string.IsNullOrEmpty(tempId))
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[ImportAllSetting] 5 " + di.FullName + " --> " + MainContent.AppFilesPath + di.Name });
                                            // Every folder other than TCoreRelease is copied under
                                            // AppFilesPath, keeping its own name.
                                            CopyFilesRecursively(di.FullName, MainContent.AppFilesPath + di.Name, true);
                                        }
                                        else
                                        {
                                            I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[ImportAllSetting] 6 " + di.FullName + " --> " + MainContent.AppFilesPath + tempId });
                                            CopyFilesRecursively(di.FullName, MainContent.AppFilesPath + tempId, true);
                                        }
                                        // Each staged folder is deleted right after it is copied,
                                        // so a later import does not apply it again.
                                        DeleteDirectory(di.FullName, "Common.ImportAllSetting");
                                    }

                                    // When login_id is empty, dirImport is the first subfolder
                                    // itself, and this call removes it. The per-login parent
                                    // folder exists, and is deleted, only when there is a
                                    // login_id.
                                    DeleteDirectory(dirImport.FullName, "Common.ImportAllSetting");
                                    if (!string.IsNullOrEmpty(login_id))
                                    {
                                        DeleteDirectory(dirMain_sub[0].FullName, "Common.ImportAllSetting");
                                    }
                                }

                                // Saves user settings even when no login folder was found, in
                                // which case login_id is "".
                                MainContent.self.SaveUserSetting(login_id);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception("Common", ex);
                }
            }, null);
        }

        /// <summary>
        /// Handler for process standard output. Each line is passed to Trace, including the final
        /// null that marks the end of the stream.
        /// </summary>
        static void Process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Trace.WriteLine(e.Data);
        }

        /// <summary>
        /// Set by the error handler below. Once true, it stays true.
        /// </summary>
        static bool error_flag = false;
        static void Process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Blank lines and the null that ends the stream do not count as errors.
            if (e.Data != null && e.Data.Trim().Length > 0)
            {
                error_flag = true;
                Trace.WriteLine(e.Data);
            }
        }
        
        /// <summary>
        /// The UTF-8 bytes of this string become the AES key. Their length must be 16, 24 or 32, or
        /// the Key setter throws, and the encrypt and decrypt helpers then return "".
        /// </summary>
        private static string CryptoKey = CreateMD5Hash("<AES_KEY_SEED>"); // this is for AES key

        /// <summary>
        /// Encrypts the UTF-8 bytes of Source with AES and returns Base64. The IV is the 16-byte
        /// MD5 of a fixed seed, and the key is fixed too. So the same input always gives the same
        /// output, and IceDecode with the same key and IV reverses it. This works on whole strings,
        /// unlike memberAPI.IceEncode, which takes single characters.
        /// </summary>
        public static string IceEncode(string Source)
        {
            MD5CryptoServiceProvider Md5Crypto = new MD5CryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBtes = Md5Crypto.ComputeHash(Encoding.UTF8.GetBytes("<AES_IV_SEED>"));

            return DoAesEncrypt(Source, keyBytes, ivBtes);
        }

        /// <summary>
        /// Reverse of IceEncode. It returns "" for bad Base64, wrong padding, or text made with
        /// another key, so callers cannot tell an empty plaintext from a failure.
        /// </summary>
        public static string IceDecode(string Source)
        {
            MD5CryptoServiceProvider Md5Crypto = new MD5CryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(CryptoKey);
            byte[] ivBtes = Md5Crypto.ComputeHash(Encoding.UTF8.GetBytes("<AES_IV_SEED>"));
            
            return DoAesDecrypt(Source, keyBytes, ivBtes);
        }
        private static string DoAesEncrypt(string Source, byte[] keyBytes, byte[] ivBtes)
        {
            string rasString = "";
            try
            {
                AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider();
                aesCryptoServiceProvider.Key = keyBytes;
                aesCryptoServiceProvider.IV = ivBtes;

                byte[] source = Encoding.UTF8.GetBytes(Source);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (var cryptStream = new CryptoStream(ms, aesCryptoServiceProvider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptStream.Write(source, 0, source.Length);
                        // FlushFinalBlock writes the last padded block. The array is taken inside
                        // the CryptoStream using block, because disposing that stream also closes
                        // the MemoryStream.
                        cryptStream.FlushFinalBlock();
                        rasString = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return rasString;
        }

        private static string DoAesDecrypt(string Source, byte[] keyBytes, byte[] ivBtes)
        {
            string rasString = "";
            try
            {
                AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider();
                aesCryptoServiceProvider.Key = keyBytes;
                aesCryptoServiceProvider.IV = ivBtes;

                // A non-Base64 input throws FormatException here, which leaves the result as "".
                byte[] source = Convert.FromBase64String(Source);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (var cryptStream = new CryptoStream(ms, aesCryptoServiceProvider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptStream.Write(source, 0, source.Length);
                        // Final padding is checked here. A wrong key or IV usually throws here,
                        // which leaves the result as "".
                        cryptStream.FlushFinalBlock();
                        rasString = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return rasString;
        }

        /// <summary>
        /// Cache from the stored, encoded MemberID to its decoded value. It is concurrent because
        /// GetMemberID can be called from several threads.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_memberID = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Returns the cached value when the stored MemberID has been decoded before. Outside TW,
        /// the stored value is returned as it is and is not cached. Under TW, a value with '|'
        /// after its first character is split, and each piece is decoded with memberAPI.IceDecode.
        /// If decoding throws, the encoded text is returned as it is.
        /// </summary>
        public static string GetMemberID()
        {
            string encodedID = ((object)I4Framework.Func.GetAppCommonProperty("MemberID", "")).ToString();

            string id = "";
            if (dict_memberID.TryGetValue(encodedID, out id))
            {
                return id;
            }

            try
            {
                if (IsTW)
                {
                    string unmask_id = "";
                    // IndexOf greater than 0 requires the separator to appear after the first
                    // character. Without a '|', the stored text is used unchanged as the ID.
                    if (encodedID.IndexOf("|") > 0)
                    {
                        string[] encodedID_arr = encodedID.Split('|');
                        foreach (string encodedID_sub in encodedID_arr)
                        {
                            string d = MainContent.memberAPI.IceDecode(encodedID_sub);
                            unmask_id += d;
                        }
                    }
                    else
                    {
                        unmask_id = encodedID;
                    }                    
                    
                    // The cache is keyed by the encoded text, so a new SetMemberID value produces
                    // a new key instead of reading a stale entry.
                    dict_memberID[encodedID] = unmask_id;
                    return unmask_id;
                }
                else
                {
                    return encodedID;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
                return encodedID;
            }
        }

        /// <summary>
        /// Writes MemberID in the same format GetMemberID expects. Under TW, each character is
        /// IceEncoded and the pieces are joined with '|', while null or empty input is stored as
        /// "". Outside TW, the ID is stored as given. There is no try block, so a non-ASCII
        /// character makes Convert.ToSByte throw to the caller before anything is stored.
        /// </summary>
        public static void SetMemberID(string id)
        {
            if (IsTW)
            {
                if (string.IsNullOrEmpty(id))
                {
                    I4Framework.Func.SetAppCommonProperty("MemberID", "", false, null);
                }
                else
                {
                    string encodedID = "";
                    foreach (char ch in id)
                    {
                        if (encodedID.Length > 0)
                        {
                            encodedID += "|";
                        }
                        sbyte charVal = Convert.ToSByte(ch);
                        encodedID += MainContent.memberAPI.IceEncode(charVal);
                    }
                    I4Framework.Func.SetAppCommonProperty("MemberID", encodedID, false, null);
                }
            }
            else
            {
                I4Framework.Func.SetAppCommonProperty("MemberID", id, false, null);
            }
        }

        /// <summary>
        /// Does nothing when quotePreference is null. It reloads the preferences once if the
        /// defaults are empty, then builds one product-to-value map for IV_CHANGE and one for
        /// CHANGE. Both are sent to the member API as compact JSON. An exception is logged, and the
        /// service values not yet sent stay as they were.
        /// </summary>
        public static void SetIVPriceChangeTypeToTCore()
        {
            try
            {
                if (MainContent.quotePreference != null)
                {
                    if (MainContent.quotePreference.dict_product_setting_default.Count == 0)
                    {
                        MainContent.quotePreference.Reload(false);
                    }

                    Dictionary<string, string> ivChangeTypes = new Dictionary<string, string>();
                    Dictionary<string, string> priceChangeTypes = new Dictionary<string, string>();

                    // Defaults are loaded first so that the custom entries below can replace them
                    // key by key.
                    foreach (string key in MainContent.quotePreference.dict_product_setting_default.Keys)
                    {
                        string ivChange = MainContent.quotePreference.dict_product_setting_default[key]["IV_CHANGE"];
                        ivChangeTypes[key] = ivChange;
                        string priceChange = MainContent.quotePreference.dict_product_setting_default[key]["CHANGE"];
                        priceChangeTypes[key] = priceChange;
                    }
                    // Example: if the default for product P has IV_CHANGE "0" and the custom
                    // setting for P has "1", P is sent as "1". Products with only a default keep
                    // the default.
                    foreach (string key in MainContent.quotePreference.dict_product_setting.Keys)
                    {
                        string ivChange = MainContent.quotePreference.dict_product_setting[key]["IV_CHANGE"];
                        ivChangeTypes[key] = ivChange; // 自定設定會覆蓋 1.中文檔 2.TCore設定 3.各商品預設改變
                        string priceChange = MainContent.quotePreference.dict_product_setting[key]["CHANGE"];
                        priceChangeTypes[key] = priceChange;
                    }

                    JObject ivChangeJson = new JObject();
                    JObject priceChangeJson = new JObject();
                    foreach (KeyValuePair<string, string> entry in ivChangeTypes)
                    {
                        // The match is on any occurrence of "-2" in the key, so a key such as
                        // "X-20" is also left out.
                        if (!entry.Key.Contains("-2")) // -2:當沖
                        {
                            ivChangeJson[entry.Key] = entry.Value;
                        }
                    }

                    foreach (KeyValuePair<string, string> entry in priceChangeTypes)
                    {
                        if (!entry.Key.Contains("-2")) // -2:當沖
                        {
                            priceChangeJson[entry.Key] = entry.Value;
                        }
                    }

                    // Formatting.None gives single-line text such as {"P":"1"} for
                    // SetGeneralService.
                    string ivChangeText = ivChangeJson.ToString(Newtonsoft.Json.Formatting.None);
                    string priceChangeText = priceChangeJson.ToString(Newtonsoft.Json.Formatting.None);
                    MainContent.memberAPI.SetGeneralService("IV_CHANGE_TYPE", ivChangeText);
                    MainContent.memberAPI.SetGeneralService("PRICE_CHANGE_TYPE", priceChangeText);
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[SetGeneralService] IV_CHANGE_TYPE = " + ivChangeText });
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, "Common", new string[] { "[SetGeneralService] PRICE_CHANGE_TYPE = " + priceChangeText });
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
        }
	}
}
