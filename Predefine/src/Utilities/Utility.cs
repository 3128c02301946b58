/*
 * Collects independent static helpers: option symbol building, WPF tree walking, local network and
 * port checks, decimal digit counting, time and date parsing, OCX registration, GZip+Base64 string
 * packing, enum flag splitting, zip creation, and XML/JSON conversion. Two helpers keep shared
 * static state. SplitEnum caches each enum type's value array in a dictionary. The JSON reader
 * resolves an IGobalSetting from the service locator on first use and caches it for every later
 * call. That JSON reader also removes layout entries the current permissions deny before it
 * deserializes.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities.JsonClass;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace Puzzle.Predefine.Utilities
{
    public static class Utility
    {
        /// <summary>
        /// With all three 32-bit parts set to -1, sign negative and scale 0, this is
        /// -79228162514264337593543950335, which equals decimal.MinValue. It is the sentinel that
        /// IsNullDecimal compares against.
        /// </summary>
        public static readonly decimal NullDecimalValue = new decimal(-1, -1, -1, true, 0);
        public const string NotAnnouncedString1 = "--";
        public const string NotAnnouncedString2 = "N.A.";
        /// <summary>
        /// Maps each enum type to the array of its values. SplitEnum fills it on first use of a
        /// type.
        /// </summary>
        private static Dictionary<Type, Array> _enumItemDictionary = new Dictionary<Type, Array>();
        private static readonly System.Text.RegularExpressions.Regex dateTimeFormat = new System.Text.RegularExpressions.Regex(@"\d");
        /// <summary>
        /// Filled lazily by DeserializableFromJson and then reused for the rest of the process.
        /// </summary>
        private static IGobalSetting _gobalSetting = null;

        /// <summary>
        /// Builds one MixSymbolInfo per month, with a symbol of the form
        /// "TC.O.&lt;exchange&gt;.&lt;class&gt;.&lt;month&gt;". Example: CZCE, class SR, month
        /// "202405" gives "TC.O.CZCE.SR.202405". A month such as "202405xx" is not an integer, so
        /// it gives "TC.O.CZCE.SR_MS.202405".
        /// </summary>
        public static List<MixSymbolInfo> GetMixSymbolList(ClassTypeInfo typeInfo)
        {
            var monthList = typeInfo.MonthList;
            var underlyingFList = typeInfo.UnderlyingFList;
            var underlyingList = typeInfo.UnderlyingList;
            // Only MonthList and UnderlyingFList are compared. UnderlyingList is read at the same
            // index, so it must be at least as long as MonthList, or the loop throws.
            if (monthList.Count != underlyingFList.Count)
            {
                throw new Exception("MonthList and UnderlyingFList count is not equal, MonthList: "
                    + string.Join(", ", monthList) + ", UnderlyingFList: " + string.Join(", ", underlyingFList));
            }

            List<MixSymbolInfo> mixSymbolInfos = new List<MixSymbolInfo>();

            for (int i = 0; i < monthList.Count; i++)
            {
                string month = monthList[i];
                string underlying = underlyingList[i];
                string underlyingF = underlyingFList[i];

                string symbol = "TC.O." + typeInfo.ExchangeInfo.Code + ".";
                if(typeInfo.ExchangeInfo.Code == "CZCE" && typeInfo.Code == "SR" && !int.TryParse(month, out _))
                {
                    symbol += "SR_MS";
                }
                else
                {
                    symbol += typeInfo.Code;
                }
                // A non-integer month is cut to its first six characters, so it must have at least
                // six characters or Substring throws.
                if (!int.TryParse(month, out _))
                {
                    symbol = symbol + "." + month.Substring(0, 6);
                }
                else
                {
                    symbol = symbol + "." + month;
                }

                mixSymbolInfos.Add(new MixSymbolInfo(underlying, underlyingF, symbol, month));
            }

            return mixSymbolInfos;
        }

        /// <summary>
        /// Searches depth-first for the first descendant of type T. Each child is tested before its
        /// own children are searched, and null is returned when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Checks a snapshot of the active TCP listeners and then the UDP listeners on all local
        /// addresses. It returns true when any of them uses the port, whatever address it is bound
        /// to.
        /// </summary>
        public static bool IsPortListening(int port)
        {
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();

            var tcpListeners = ipProperties.GetActiveTcpListeners();

            foreach (var endPoint in tcpListeners)
            {
                if (endPoint.Port == port)
                {
                    return true;
                }
            }

            var udpListeners = ipProperties.GetActiveUdpListeners();

            foreach (var endPoint in udpListeners)
            {
                if (endPoint.Port == port)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsNullDecimal(decimal dec)
        {
            // This is exact equality, so only the sentinel itself counts as null; no other
            // negative value does.
            if (dec == Utility.NullDecimalValue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts decimal places by multiplying by 10 until the value is whole. Example: 1.25 is
        /// not whole, then 12.5 is not, then 125 is, so the result is 2. Trailing zeros do not
        /// count (1.50 gives 1), and nine or more places are capped at 8. The divisor stays 1
        /// throughout. An overflow while multiplying a very large value is caught and gives -1.
        /// </summary>
        public static int GetDigits(decimal val)
        {
            try
            {
                decimal tmpDecimalVal1 = Decimal.One;
                for (int i = 0; i <= 8; i++)
                {
                    if (val % tmpDecimalVal1 == 0)
                    {
                        return i;
                    }
                    val *= 10;
                }
                return 8;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Returns today at hh:mm:ss if that time is still ahead of now; otherwise it returns the
        /// same time tomorrow, and an exact match also moves to tomorrow. Out-of-range parts make
        /// the DateTime constructor throw.
        /// </summary>
        public static DateTime GetNextCloseTime(int hh, int mm, int ss)
        {
            DateTime today = DateTime.Today;
            DateTime tomorrow = today.AddDays(1);
            DateTime todayCloseTime = new DateTime(today.Year, today.Month, today.Day, hh, mm, ss);
            DateTime nextCloseTime = DateTime.Now;
            if (todayCloseTime > DateTime.Now)
            {
                nextCloseTime = todayCloseTime;
            }
            else
            {
                nextCloseTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, hh, mm, ss);
            }
            return nextCloseTime;
        }

        /// <summary>
        /// Reads an HHmmss integer. Example: "93005" gives hour 9, minute (93005 - 90000) / 100 =
        /// 30, second 5. Each part that is out of range is reset to 0 on its own, and the method
        /// still returns true: "256000" gives hour 25 and minute 60, both reset to 0. The ref
        /// values are left untouched when the string is not an integer.
        /// </summary>
        public static bool ParseTimeValue(string strTime, ref int iHour, ref int iMinute, ref int iSecond)
        {
            int iTime = 0;
            if (!Int32.TryParse(strTime, out iTime))
            {
                return false;
            }
            else
            {
                iHour = iTime / 10000;
                iMinute = (iTime - iHour * 10000) / 100;
                iSecond = iTime % 100;

                if (iSecond < 0 || iSecond >= 60)
                {
                    iSecond = 0;
                }

                if (iMinute < 0 || iMinute >= 60)
                {
                    iMinute = 0;
                }

                if (iHour < 0 || iHour >= 24)
                {
                    iHour = 0;
                }

                return true;
            }
        }

        public static string GetEmptyStringIfIsNull(string oriStr)
        {
            if (oriStr == null)
            {
                return string.Empty;
            }
            return oriStr;
        }

        /// <summary>
        /// Returns the host's first IPv4 address, or null when there is none or the DNS lookup
        /// throws.
        /// </summary>
        public static IPAddress GetLocalIPAddress()
        {
            try
            {
                var addresses = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (var ip in addresses)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Prefers the first IPv4 address that is not link-local (169.254.x.x). If every IPv4
        /// address is link-local, it returns the last one seen. It returns an empty string when
        /// there is no IPv4 address or on any error.
        /// </summary>
        public static string GetLocalIPAddressString()
        {
            try
            {
                string strLocalIP = string.Empty;

                var addresses = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (var ip in addresses)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        strLocalIP = ip.ToString();
                        if (!(strLocalIP.StartsWith("169.254")))
                        {
                            return strLocalIP;
                        }
                    }
                }
                return strLocalIP;
            }
            catch
            {
                return string.Empty;
            }
        }

        #region 注册ocx控件

        /// <summary>
        /// 全局公共方法
        /// 注册一个ocx控件
        /// </summary>
        /// <param name="ocxPath"></param>
        /// <returns></returns>
        public static string RegisterOcx(string ocxPath)
        {
            // Starts regsvr32 in silent mode with the "runas" verb, which needs UseShellExecute
            // and raises an elevation prompt, and waits for it to exit. It returns "" once the
            // process has run, whatever its exit code. It returns the exception message if the
            // start fails, for example when the prompt is declined.
            try
            {
                Process p = new Process();
                p.StartInfo.UseShellExecute = true;  // 获取应用程序管理员权限
                p.StartInfo.Verb = "runas";
                p.StartInfo.FileName = "regsvr32.exe";
                p.StartInfo.Arguments = "/s \"" + ocxPath + "\"";
                p.Start();
                p.WaitForExit();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Returns true when the id is found as a key under Wow6432Node\CLSID, CLSID or TypeLib of
        /// HKEY_CLASSES_ROOT. A registry error is traced and gives false.
        /// </summary>
        public static bool IsAlreadyRegistered(string clsid)
        {
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
                {
                    RegistryKey reg = hklm.OpenSubKey(@"Wow6432Node\CLSID\" + clsid) ?? hklm.OpenSubKey(@"CLSID\" + clsid);
                    if (reg != null)
                    {
                        // Only the key that was found is disposed here; the base key is disposed
                        // by the using block.
                        reg.Dispose();
                        return true;
                    }
                    reg = hklm.OpenSubKey(@"TypeLib\" + clsid) ?? hklm.OpenSubKey(@"CLSID\" + clsid);
                    if (reg != null)
                    {
                        reg.Dispose();
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        #endregion

        #region 字符串压缩

        /// <summary>
        /// 压缩字符串
        /// </summary>
        /// <param name="text">需要压缩的字符串</param>
        /// <returns>压缩后的字符串</returns>
        public static string ZipString(string text)
        {
            //Transform string into byte[]  
            byte[] byteArray = System.Text.Encoding.Unicode.GetBytes(text);

            //prepare for compress
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // leaveOpen is true because disposing the GZipStream writes its final block. The
            // memory stream has to stay open so it can be read afterwards.
            using (System.IO.Compression.GZipStream sw = new GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
            {
                //Compress
                sw.Write(byteArray, 0, byteArray.Length);
            }

            //Transform byte[] zip data to string
            ms.Position = 0;
            byte[] compressedBytes = new byte[ms.Length];
            ms.Read(compressedBytes, 0, compressedBytes.Length);

            // The output is Base64 of a 4-byte length prefix, in BitConverter byte order, followed
            // by the gzip data. UnZipString relies on this layout.
            var gZipBuffer = new byte[compressedBytes.Length + 4];
            System.Buffer.BlockCopy(compressedBytes, 0, gZipBuffer, 4, compressedBytes.Length);
            // The prefix stores the UTF-16 byte count, not the character count, so "ab" stores 4.
            System.Buffer.BlockCopy(System.BitConverter.GetBytes(byteArray.Length), 0, gZipBuffer, 0, 4);
            return System.Convert.ToBase64String(gZipBuffer);
        }

        /// <summary>
        /// 解压字符串
        /// </summary>
        /// <param name="compressedText">被压缩后的字符串</param>
        /// <returns>原始字符串</returns>
        public static string UnZipString(string compressedText)
        {
            //Transform string into byte[] 
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);

            // Decompression needs the prefix written by ZipString. Input that is not Base64, or
            // that is null, throws before any decompression.
            using (var ms = new MemoryStream())
            {
                //取长度  
                int dataLength = System.BitConverter.ToInt32(gZipBuffer, 0);
                // The 4-byte length prefix is skipped, and only the gzip data is copied in.
                ms.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                byte[] buffer = new byte[dataLength];

                // The stream is rewound so the GZipStream reads from the start of the data just
                // written.
                ms.Position = 0;
                using (var zipStream = new GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
                {
                    int offset = 0;
                    int read;
                    // Read may return fewer bytes than asked for, so it is repeated until the
                    // buffer is full or the stream ends. If the stream ends early, the remaining
                    // zero bytes decode as trailing '\0' characters.
                    while (offset < buffer.Length && (read = zipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }

                var unZipText = Encoding.Unicode.GetString(buffer, 0, buffer.Length);
                return unZipText;
            }
        }

        #endregion

        /// <summary>
        /// Splits a flags value into every nonzero member whose bits are all present. Example: with
        /// A=1, B=2, C=4 and AB=3, the value 3 yields {A, B, AB}. The value is converted to int, so
        /// enums with values outside the int range throw.
        /// </summary>
        public static HashSet<T> SplitEnum<T>(this T enums)
        {
            Type type = enums.GetType();
            if (!type.IsEnum)
                throw new ArgumentException(string.Format("Type {0} is not an enum.", type));
            HashSet<T> values = new HashSet<T>();
            if (!_enumItemDictionary.ContainsKey(type))
                _enumItemDictionary.Add(type, System.Enum.GetValues(type));
            Array eumItems = _enumItemDictionary[type];
            int current = (int)Convert.ChangeType(enums, typeof(int));
            foreach (T item in eumItems)
            {
                int itemValue = (int)Convert.ChangeType(item, typeof(int));
                if (itemValue != 0 && (current & itemValue) == itemValue)
                    values.Add(item);
            }
            return values;
        }

        /// <summary>
        /// Returns true for null, and for any object whose ToString gives null or an empty string,
        /// such as an empty StringBuilder.
        /// </summary>
        public static bool IsNullOrEmpty(this object obj)
        {
            return obj == null || string.IsNullOrEmpty(obj.ToString());
        }

        /// <summary>
        /// Uses the format as a positional mask. Each character of dateString goes to the year,
        /// month or day buffer according to the format character at the same index, and every other
        /// format character is skipped. For example, with "dd/MM/yyyy" the day comes from positions
        /// 0–1, the month from 3–4 and the year from 6–9. A "yy" mask gives a year such as 24,
        /// taken literally.
        /// </summary>
        public static DateTime ToDateTime(string dateString, string format = "yyyyMMdd", DateTimeKind dateTimeKind = DateTimeKind.Local)
        {
            var yearStringSB = new StringBuilder();
            var monthStringSB = new StringBuilder();
            var daysStringSB = new StringBuilder();
            // The loop runs over dateString, so a dateString longer than the format throws
            // IndexOutOfRangeException, which is not caught.
            for (int i = 0; i < dateString.Length; i++)
            {
                char formatChar = format[i];
                switch (formatChar)
                {
                    case 'M':
                        monthStringSB.Append(dateString[i]);
                        break;
                    case 'd':
                        daysStringSB.Append(dateString[i]);
                        break;
                    case 'y':
                        yearStringSB.Append(dateString[i]);
                        break;
                }
            }
            // A missing or non-numeric part returns default(DateTime), which is DateTime.MinValue.
            if (!int.TryParse(yearStringSB.ToString(), out var year)) return default;
            if (!int.TryParse(monthStringSB.ToString(), out var month)) return default;
            if (!int.TryParse(daysStringSB.ToString(), out var days)) return default;

            DateTime result;
            try
            {
                // An impossible combination, such as month 13, throws here and is turned into
                // default(DateTime).
                result = new DateTime(year, month, days, 0, 0, 0, dateTimeKind);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                return default;
            }

            return result;
        }

        /// <summary>
        /// For content elements it returns only logical parents, first from ContentOperations and
        /// then from FrameworkContentElement.Parent, never a visual parent. For framework elements
        /// it tries the logical Parent and falls back to the visual parent. Any other object goes
        /// straight to VisualTreeHelper, which throws for objects that are neither Visual nor
        /// Visual3D.
        /// </summary>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
                return null;

            //handle content elements separately
            if (child is ContentElement contentElement)
            {
                var parent = ContentOperations.GetParent(contentElement);

                if (parent != null)
                {
                    return parent;
                }

                return contentElement is FrameworkContentElement fce ? fce.Parent : null;
            }

            //also try searching for parent in framework elements (such as DockPanel, etc)
            if (child is FrameworkElement frameworkElement)
            {
                var parent = frameworkElement.Parent;

                if (parent != null)
                {
                    return parent;
                }
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Writes the zip under a random name in the user's temp folder and returns its full path.
        /// The caller owns that file and must delete it when done.
        /// </summary>
        public static string CreateZipFromDirectory(string sourcePath)
        {
            FileInfo fi = GetTempFileInfo(".zip");
            System.IO.Compression.ZipFile.CreateFromDirectory(sourcePath, fi.FullName);
            return fi.FullName;
        }
        public static void CreateZipFromDirectory(string sourcePath, string targetFile)
        {
            // The archive is built in the temp folder and then moved. MoveTo fails if targetFile
            // already exists.
            var zipFile = new FileInfo(CreateZipFromDirectory(sourcePath));
            zipFile.MoveTo(targetFile);
        }
        private static FileInfo GetTempFileInfo(string extension)
        {
            // A missing dot is added, so "zip" becomes ".zip". The "N" format gives 32 hex digits
            // without hyphens.
            if (!extension.StartsWith(".")) extension = extension.Insert(0, ".");
            return new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension));
        }

        /// <summary>
        /// A new XmlSerializer is created for T on each call. Malformed XML, or XML whose root does
        /// not match T, makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static T DeserializableFromXml<T>(string data)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(T));
            TextReader reader = new StringReader(data);
            return (T)deserializer.Deserialize(XmlReader.Create(reader));
        }

        public static string SerializableToXml(object obj)
        {
            // Serializes with obj's runtime type, so members of a derived class are included.
            // Because the writer is a StringWriter, the XML declaration states utf-16.
            XmlSerializer xsz = new XmlSerializer(obj.GetType());
            var ss = new StringWriter();
            xsz.Serialize(ss, obj);
            return ss.GetStringBuilder().ToString();
        }

        /// <summary>
        /// 将字符串数据转换为对应的对象类型
        /// </summary>
        public static T DeserializableFromJson<T>(this string data)
        {
            // The service locator is queried before any parsing, even for input without layouts,
            // so it must be configured before the first call.
            if (_gobalSetting == null)
            {
                _gobalSetting = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGobalSetting>();
            }
            object result = null;
            try
            {
                //数据预处理
                string jsonData = data;
                try
                {
                    // The layout filtering below applies only when the input is non-empty JSON
                    // whose top level is an object.
                    if (!string.IsNullOrEmpty(data))
                    {
                        var parseObj = JsonConvert.DeserializeObject(data);
                        if (parseObj != null)
                        {
                            var jObj = parseObj as JObject;
                            if (jObj != null)
                            {
                                //保存不需要的Setting
                                List<JObject> arrSettingRemove = new List<JObject>();
                                //Layout菜单处理
                                if (jObj["LayoutSettingCollection"] != null)
                                {
                                    // The collection is parsed into a separate JArray, which is
                                    // edited and then assigned back at the end. If the value is
                                    // not an array, Parse throws, and the catch falls back to the
                                    // original text.
                                    var arrLayoutSettings = JArray.Parse(jObj["LayoutSettingCollection"].ToString());
                                    if (arrLayoutSettings != null && arrLayoutSettings.Count > 0)
                                    {
                                        // Any element that is not a JSON object makes this cast
                                        // throw, and the original text is used.
                                        foreach (JObject layoutSettingInfo in arrLayoutSettings)
                                        {
                                            if (layoutSettingInfo["MenuContextList"] != null)
                                            {
                                                var arrControlSettings = JArray.Parse(layoutSettingInfo["MenuContextList"].ToString());
                                                if (arrControlSettings != null && arrControlSettings.Count > 0)
                                                {
                                                    foreach (JObject controlSettingInfo in arrControlSettings)
                                                    {
                                                        if (controlSettingInfo["ControlName"] != null)
                                                        {
                                                            var strControlName = controlSettingInfo["ControlName"].ToString();
                                                            // A layout is dropped as soon as one of its controls
                                                            // has permission "" or "0". The break keeps that
                                                            // layout from being added twice.
                                                            if (_gobalSetting.GetWidgetPermission(strControlName) == "" || _gobalSetting.GetWidgetPermission(strControlName) == "0")
                                                            {
                                                                arrSettingRemove.Add(layoutSettingInfo);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        //移除无权限菜单
                                        if (arrSettingRemove.Count > 0)
                                        {
                                            // Entries are removed only after the loop, because
                                            // removing them while enumerating the same JArray
                                            // would break the enumeration.
                                            foreach (JObject
                                            remove in arrSettingRemove)
                                            {
                                                arrLayoutSettings.Remove(remove);
                                            }
                                        }
                                        // This is reached only for a non-empty array. An empty one
                                        // leaves jsonData as the original text.
                                        jObj["LayoutSettingCollection"] = arrLayoutSettings;
                                        jsonData = jObj.ToString(Newtonsoft.Json.Formatting.None);
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the filtering falls back to the unmodified input.
                    jsonData = data;
                }
                data = jsonData;
                // If deserialization fails, result stays null and (T)result returns null for a
                // reference T. For a value-type T, casting null throws outside the try.
                result = JsonConvert.DeserializeObject(data, typeof(T));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return (T)result;
        }
        /// <summary>
        /// 将对象类型转换为json字符串类型
        /// </summary>
        public static string SerializableToJson(this object obj)
        {
            // Uses Json.NET's default settings. A failure, such as a self-referencing loop, is
            // traced and gives "". A null obj gives "null".
            string result = "";
            try
            {
                result = JsonConvert.SerializeObject(obj);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return result;
        }
    }
}
