// Common's helpers: the product line, the trading core's API objects, update.xml, TLS and IE settings, RSA and MD5, INI files and screens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using I4Framework.Serializable;

namespace APPManager
{
    public static partial class Common
    {
        /// <summary>The product line a build belongs to; the code switches menus and behaviour on it.</summary>
        public enum VersionType
        {
            None,
            COMMON,
            TW,
            JALRELOR,
            MCTrader,
            EvviViaOEM,
            AlgoStars,
            AlgoStarsOEM,
            SolviTec,
            M2,
            FuturesOMS,
            Other
        }

        // The trading core's account and advanced APIs, created from their COM classes (stand-ins in stubs/).
        public static TCQuoteAccountAPILib.QuoteAccount GetQuoteAccountAPI()
        {
            return new TCQuoteAccountAPILib.QuoteAccount();
        }

        public static TCTradeAccountAPILib.TradeAccount GetTradeAccountAPI()
        {
            return new TCTradeAccountAPILib.TradeAccount();
        }

        public static TCQuoteAdvAPILib.QuoteAdvAPI GetQuoteAdvAPI()
        {
            return new TCQuoteAdvAPILib.QuoteAdvAPI();
        }

        public static TCTradeAdvAPILib.TradeAdvAPI GetTradeAdvAPI()
        {
            return new TCTradeAdvAPILib.TradeAdvAPI();
        }
    
        /// <summary>Reads SessionType (e.g. "SIM") from SessionType.ini: the last non-blank line of the file, "" without it.</summary>
        public static void GetSessionType()
        {
            string type = "";
            string file = I4Framework.Prop.AppRootPath + "SessionType.ini";
            if (File.Exists(file))
            {
                foreach (string row in File.ReadAllLines(file))
                {
                    if (row.Trim() != "")
                        type = row.Trim();
                }
            }
            SessionType = type;
        }

        /// <summary>The trading core's executable in TCoreRelease: TCore64.exe on a 64-bit Windows when present, else TCore.exe.</summary>
        public static string GetTCoreExeFilepath()
        {
            string folder = I4Framework.Prop.AppGlobalRootPath + "TCoreRelease\\";
            if (Environment.Is64BitOperatingSystem && File.Exists(folder + "TCore64.exe"))
                return folder + "TCore64.exe";
            return folder + "TCore.exe";
        }

        /// <summary>AES-encrypts a file (Base64 text, the same cipher as IceEncode) with the given key.</summary>
        public static void AesEncryptFile(string inputFile, string outputFile, string key)
        {
            File.WriteAllText(outputFile, DoAesEncrypt(File.ReadAllText(inputFile, Encoding.UTF8), Encoding.UTF8.GetBytes(key), UpdateXmlIV()), Encoding.UTF8);
        }

        /// <summary>Decrypts a file written by AesEncryptFile; the output is empty when the key does not fit.</summary>
        public static void AesDecryptFile(string inputFile, string outputFile, string key)
        {
            File.WriteAllText(outputFile, DoAesDecrypt(File.ReadAllText(inputFile, Encoding.UTF8).Trim(), Encoding.UTF8.GetBytes(key), UpdateXmlIV()), Encoding.UTF8);
        }

        private static byte[] UpdateXmlIV()
        {
            using (MD5 md5 = MD5.Create())
                return md5.ComputeHash(Encoding.UTF8.GetBytes("<AES_IV_SEED>"));
        }

        private static string UpdateXmlPath => I4Framework.Prop.AppRootPath + "update.xml";

        // update.xml is plain when its first line holds "<root>", else AES-encrypted (see DoSystemUpdate).
        private static bool UpdateXmlIsPlain()
        {
            string first = File.ReadLines(UpdateXmlPath).FirstOrDefault() ?? "";
            return first.Trim().ToLower().Contains("<root>");
        }

        /// <summary>The key/value properties of update.xml (versions and keys of the updater, trading core and app manager).</summary>
        public static Property<string, string> ReadUpdateXml()
        {
            var map = new Property<string, string>();
            _readerWriterLock_updateXml.AcquireReaderLock(-1);
            try
            {
                string text = File.ReadAllText(UpdateXmlPath, Encoding.UTF8);
                if (!UpdateXmlIsPlain())
                    text = DoAesDecrypt(text.Trim(), Encoding.UTF8.GetBytes(cryptoKey), UpdateXmlIV());
                foreach (XElement e in XDocument.Parse(text).Descendants("property"))
                    map[(string)e.Attribute("key")] = (string)e.Attribute("value") ?? "";
            }
            finally
            {
                _readerWriterLock_updateXml.ReleaseReaderLock();
            }
            return map;
        }

        /// <summary>Writes the properties back to update.xml, keeping it encrypted when it was.</summary>
        public static void WriteUpdateXml(Property<string, string> map)
        {
            _readerWriterLock_updateXml.AcquireWriterLock(-1);
            try
            {
                bool plain = !File.Exists(UpdateXmlPath) || UpdateXmlIsPlain();
                string text = new XDocument(new XElement("root", map.Select(kv => new XElement("property", new XAttribute("key", kv.Key), new XAttribute("value", kv.Value ?? ""))))).ToString();
                File.WriteAllText(UpdateXmlPath, plain ? text : DoAesEncrypt(text, Encoding.UTF8.GetBytes(cryptoKey), UpdateXmlIV()), Encoding.UTF8);
            }
            finally
            {
                _readerWriterLock_updateXml.ReleaseWriterLock();
            }
        }

        /// <summary>Creates update.xml with the keys the update check reads, all empty, when it is missing.</summary>
        public static void CreateUpdateXml()
        {
            if (File.Exists(UpdateXmlPath))
                return;
            var map = new Property<string, string>();
            foreach (string key in new[] { "UpdateManagerKey", "UpdateManagerCurrVer", "UpdateManagerNewVer", "TCoreKey", "TCoreCurrVer", "TCoreNewVer",
                "AppManagerKey", "AppManagerCurrVer", "AppManagerNewVer", "PermanentDataCurrVer", "PermanentDataNewVer", "FilesCurrVer", "FilesNewVer" })
                map[key] = "";
            WriteUpdateXml(map);
        }

        /// <summary>Whether the app manager runs in English.</summary>
        public static bool IsEN => I4Framework.Prop.AppCulture.StartsWith("en", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Copies I4Framework.PermanentData.xml to I4Framework.PermanentData_backup.xml while it is usable (it names
        /// the TCSystemName); MainContent restores from that copy when the file has lost it.
        /// </summary>
        public static void BackupPermanentData()
        {
            string file = I4Framework.Prop.AppRootPath + "I4Framework.PermanentData.xml";
            if (File.Exists(file) && !string.IsNullOrEmpty(I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false)))
                File.Copy(file, I4Framework.Prop.AppRootPath + "I4Framework.PermanentData_backup.xml", true);
        }

        /// <summary>Lets the app manager's web requests use TLS 1.2 and 1.1 besides the defaults.</summary>
        public static void SetTLS()
        {
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11;
        }

        /// <summary>Makes the embedded web browser of this program render as Internet Explorer 11 (per-user browser emulation key).</summary>
        public static void SetIEVersion()
        {
            string exe = Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                key.SetValue(exe, 11001, Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>Milliseconds before the first system-update check: SystemUpdateTimerTime of the permanent data, else the common property (600000).</summary>
        public static int GetSystemUpdateTimerTime()
        {
            int time = Convert.ToInt32(I4Framework.Func.GetAppGlobalPermanentData("SystemUpdateTimerTime", "0", false));
            if (time == 0)
                time = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("SystemUpdateTimerTime", "600000"));
            return time;
        }

        // Empty items of the trading core's COM libraries, filled by the caller and handed to the API.
        public static TCTradeAccountAPILib.TradeAlertItem Get_TCTradeAccountAPILib_TradeAlertItem() => new TCTradeAccountAPILib.TradeAlertItem();
        public static TCTradeAccountAPILib.AccountItem Get_TCTradeAccountAPILib_AccountItem() => new TCTradeAccountAPILib.AccountItem();
        public static TCTradeAccountAPILib.InvestorItem Get_TCTradeAccountAPILib_InvestorItem() => new TCTradeAccountAPILib.InvestorItem();
        public static TCTradeAccountAPILib.GroupAccountItem Get_TCTradeAccountAPILib_GroupAccountItem() => new TCTradeAccountAPILib.GroupAccountItem();
        public static TCTradeAccountAPILib.BrokerItem Get_TCTradeAccountAPILib_BrokerItem() => new TCTradeAccountAPILib.BrokerItem();
        public static TCTradeAdvAPILib.OrderSecurityItem Get_TCTradeAdvAPILib_OrderSecurityItem() => new TCTradeAdvAPILib.OrderSecurityItem();
        public static TCTradeAdvAPILib.OrderStatusItems Get_TCTradeAdvAPILib_OrderStatusItems() => new TCTradeAdvAPILib.OrderStatusItems();
        public static TCQuoteAdvAPILib.GreeksParameters Get_TCQuoteAdvAPILib_GreeksParameters() => new TCQuoteAdvAPILib.GreeksParameters();

        // The RSA key of the app service keys and saved passwords is not in the source: like the other secrets
        // of Common (pass_code, mc_service_key), it stands as a placeholder, so nothing is decrypted with it.
        private static string rsa_key_xml = "<RSA_KEY_XML>";

        /// <summary>Decrypts a Base64 RSA text with the app manager's key; "" when it can't (callers then use the text as given).</summary>
        public static string RSADecrypt(string text)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(rsa_key_xml);
                    return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(text), false));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>Encrypts a text with the app manager's RSA key to Base64; "" when it can't.</summary>
        public static string RSAEncrypt(string text)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(rsa_key_xml);
                    return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Refreshes MainContent.AppServiceKeyList, the service keys of the apps this member may run, from the member
        /// service; empty while no member API is there. ExecuteApp refuses an app whose key is not in it.
        /// </summary>
        public static void GetAppServiceKeyList()
        {
            try
            {
                MainContent.AppServiceKeyList = MainContent.memberAPI == null ? "" : (MainContent.memberAPI.GetGeneralService("AppServiceKeyList") ?? "").ToString();
            }
            catch (Exception)
            {
                MainContent.AppServiceKeyList = "";
            }
        }

        /// <summary>Lower-case hex MD5 of a text (UTF-8).</summary>
        public static string CreateMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Base64 of a text's UTF-8 bytes.</summary>
        public static string Base64Encrypt(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>Whether the current Windows user is an administrator (the callers pass false).</summary>
        public static bool IsCurrentUserAdmin(bool ask)
        {
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            return isAdmin;
        }

        /// <summary>The section names of an INI file, in file order; empty when the file is missing.</summary>
        public static string[] ReadSections(string iniPath)
        {
            if (!File.Exists(iniPath))
                return new string[0];
            return File.ReadAllLines(iniPath).Select(l => l.Trim()).Where(l => l.StartsWith("[") && l.EndsWith("]"))
                .Select(l => l.Substring(1, l.Length - 2)).ToArray();
        }

        /// <summary>The "key=value" lines of one INI section; null when the file or section is missing.</summary>
        public static string[] ReadKeyValuePairs(string section, string iniPath)
        {
            if (!File.Exists(iniPath))
                return null;
            var pairs = new List<string>();
            bool inSection = false, found = false;
            foreach (string raw in File.ReadAllLines(iniPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2), section, StringComparison.OrdinalIgnoreCase);
                    found |= inSection;
                }
                else if (inSection && line.Contains("=") && !line.StartsWith(";"))
                    pairs.Add(line);
            }
            return found ? pairs.ToArray() : null;
        }

        /// <summary>Writes one INI value (TCoreAPI's INI writer).</summary>
        public static void WriteString(string section, string key, string value, string iniPath, string encoding = "utf-8")
        {
            TCoreAPI.Util.WriteString(section, key, value, iniPath, encoding);
        }

        // The bounds of all screens' working areas together (GetAllWorkingArea), used to place windows.
        public static Rect AllWorkingArea = SystemParameters.WorkArea;

        public static void GetAllWorkingArea()
        {
            Rect all = Rect.Empty;
            foreach (Screen screen in Screen.AllScreens)
                all.Union(new Rect(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height));
            AllWorkingArea = all;
        }

        /// <summary>Moves a shown window to the centre of the screen the main window is on.</summary>
        public static void ShowWindowInCurrentScreen(Window win)
        {
            Window main = System.Windows.Application.Current.MainWindow;
            if (main != null && main != win)
            {
                var handle = new System.Windows.Interop.WindowInteropHelper(main).Handle;
                var area = Screen.FromHandle(handle).WorkingArea;
                if (!double.IsNaN(win.Width) && !double.IsNaN(win.Height))
                {
                    win.WindowStartupLocation = WindowStartupLocation.Manual;
                    win.Left = area.Left + (area.Width - win.Width) / 2;
                    win.Top = area.Top + (area.Height - win.Height) / 2;
                }
            }
        }
    }
}
