using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>Settings, texts and dialogs shared by the order and quote parts.</summary>
    public static partial class Util
    {
        /// <summary>Kinds of order the confirm dialogs speak of.</summary>
        public enum OrderSetType
        {
            Market
        }

        /// <summary>The trade preference of a product class (TradePreference.ini, else TradePreference_default.ini).</summary>
        public class TradePreferenceInfo
        {
            public string PRICE = "";
            public int ORDER_QTY;
            public int CHANGE_QTY;
            public string POSITION_EFFECT = "";
            public string THEORY_PL_PRICE_TYPE = "";
        }

        /// <summary>An id for logs and titles with its middle hidden: "A123456789" gives "A12****789".</summary>
        public static string MaskID(string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length <= 2)
            {
                return id;
            }
            int keep = id.Length > 6 ? 3 : 1;
            return id.Substring(0, keep) + new string('*', id.Length - 2 * keep) + id.Substring(id.Length - keep);
        }

        /// <summary>
        /// The trade preference for a symbol. The section is the symbol's first three parts
        /// ("TC.F.TWF") when the default file has one, else FUTURE, OPTION or STOCK by the symbol's
        /// type; a value missing or empty in the user's file comes from the default file, except
        /// THEORY_PL_PRICE_TYPE and POSITION_EFFECT, which are "0" and "1" when missing from a
        /// section the user's file has.
        /// </summary>
        public static TradePreferenceInfo GetTradePreferenceSetting(string symbol)
        {
            var info = new TradePreferenceInfo();
            if (string.IsNullOrEmpty(symbol) || symbol.Split('.').Length < 3)
            {
                return info;
            }
            string[] parts = symbol.Split('.');
            string section = parts[0] + "." + parts[1] + "." + parts[2];
            string defaultFile = Prop.AppManagerPath + "TradePreference_default.ini";
            string userFile = Prop.AppManagerPath + "TradePreference.ini";
            if (!ReadSections(defaultFile).Contains(section))
            {
                if (symbol.StartsWith("TC.F"))
                {
                    section = "FUTURE";
                }
                else if (symbol.StartsWith("TC.O"))
                {
                    section = "OPTION";
                }
                else if (symbol.StartsWith("TC.S."))
                {
                    section = "STOCK";
                }
            }
            bool userSection = ReadSections(userFile).Contains(section);
            string read(string key, string fallback)
            {
                string value = ReadValue(section, key, userFile, "");
                if (value == "" && !(userSection && fallback != ""))
                {
                    value = ReadValue(section, key, defaultFile, "");
                }
                return value == "" ? fallback : value;
            }
            info.PRICE = read("PRICE", "");
            int.TryParse(read("ORDER_QTY", ""), out info.ORDER_QTY);
            int.TryParse(read("CHANGE_QTY", ""), out info.CHANGE_QTY);
            info.POSITION_EFFECT = read("POSITION_EFFECT", "1");
            info.THEORY_PL_PRICE_TYPE = read("THEORY_PL_PRICE_TYPE", "0");
            return info;
        }

        /// <summary>The account's sliced-order setting for a symbol ("TYPE:1,QTY:5"; "" when none).</summary>
        public static string GetSlicedSetting(string brokerGroup, string account, string symbol)
        {
            return GetOrderSplitSetting("SlicedSetting", brokerGroup, account, symbol);
        }

        /// <summary>The account's iceberg-order setting for a symbol ("TYPE:1,QTY:5,RATIO:10"; "" when none).</summary>
        public static string GetIcebergSetting(string brokerGroup, string account, string symbol)
        {
            return GetOrderSplitSetting("IcebergSetting", brokerGroup, account, symbol);
        }

        /// <summary>
        /// Looks in &lt;name&gt;.ini, then &lt;name&gt;_default.ini, in the account's section
        /// ("&lt;brokerGroup&gt;-&lt;account&gt;") or else "ALL", for the symbol, then the product
        /// ("TC.F.TWF.TXF.*"), then the product class (FUTURE, OPTION, STOCK, BOND or a repo prefix).
        /// </summary>
        private static string GetOrderSplitSetting(string name, string brokerGroup, string account, string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            string root = Prop.AppManagerPath != "" ? Prop.AppManagerPath : Prop.AppRootPath;
            string[] parts = symbol.Split('.');
            string product = parts.Length > 4 ? string.Join(".", parts.Take(4)) + ".*" : symbol;
            string kind = "";
            if (symbol.StartsWith("TC.F."))
            {
                kind = "FUTURE";
            }
            else if (symbol.StartsWith("TC.O."))
            {
                kind = "OPTION";
            }
            else if (symbol.StartsWith("TC.S."))
            {
                string bondsType = GetBondsType(symbol);
                kind = bondsType == "" ? "STOCK" : bondsType == "0" ? "BOND"
                    : symbol.Contains("TC.S.SSE.204") ? "TC.S.SSE.204" : symbol.Contains("TC.S.SZSE.131") ? "TC.S.SZSE.131" : "";
            }
            foreach (string file in new[] { root + name + ".ini", root + name + "_default.ini" })
            {
                string[] sections = ReadSections(file);
                string section = brokerGroup + "-" + account;
                if (!sections.Contains(section))
                {
                    section = "ALL";
                }
                string[] keys = ReadKeys(section, file);
                foreach (string key in new[] { symbol, product, kind })
                {
                    if (key != "" && keys.Contains(key))
                    {
                        return ReadValue(section, key, file, "");
                    }
                }
            }
            return "";
        }

        /// <summary>The broker's display name (resource "TCoreAPI.Broker.&lt;broker&gt;", else the broker id).</summary>
        public static string GetBrokerName(string broker)
        {
            return Text("TCoreAPI.Broker." + broker, broker);
        }

        /// <summary>The message for a negative result of a new-order call.</summary>
        public static string GetNewOrderErrorMsg(int code)
        {
            return Text("TCoreAPI.NewOrderError.k" + code, "New order failed (" + code + ")");
        }

        /// <summary>The reason of a rejected report: the core's text, with the error code when there is one.</summary>
        public static string ExecTypeTextToErrorMessage(string execTypeText, int errorCode)
        {
            string text = Text("TCoreAPI.ErrorCode.k" + errorCode, "");
            if (text == "")
            {
                text = execTypeText ?? "";
                if (errorCode != 0)
                {
                    text = text == "" ? errorCode.ToString() : text + " (" + errorCode + ")";
                }
            }
            return text;
        }

        public static string GetOrderTypeText(int orderType)
        {
            return Text("TCoreAPI.OrderType.k" + orderType, orderType.ToString());
        }

        public static string GetOrderTypeTextChinese(int orderType)
        {
            return Text("TCoreAPI.OrderTypeChinese.k" + orderType, GetOrderTypeText(orderType));
        }

        public static string GetTimeInForceText(int timeInForce)
        {
            return Text("TCoreAPI.TimeInForce.k" + timeInForce, timeInForce.ToString());
        }

        /// <summary>True when text holds digits only (a positive whole number being typed).</summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            return !Regex.IsMatch(text ?? "", "[^0-9]");
        }

        /// <summary>True when text holds digits and points only (a positive number being typed).</summary>
        public static bool IsTextAllowed_PosNum(string text)
        {
            return !Regex.IsMatch(text ?? "", "[^0-9.]");
        }

        /// <summary>Places a window in the middle of the screen area that holds the mouse.</summary>
        public static void ShowWindowInCurrentScreen(Window window)
        {
            var screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition).WorkingArea;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            double width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            double height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;
            window.Left = screen.Left + (screen.Width - width) / 2;
            window.Top = screen.Top + (screen.Height - height) / 2;
        }

        public static Window ShowDialogMessage(OrderSetType type, string param, Window owner)
        {
            return ShowDialogMessage((int)type, param, owner);
        }

        /// <summary>Shows the confirm message of a kind (resource "TCoreAPI.DialogMessage.k&lt;type&gt;", "[param]" filled in) and returns the closed dialog.</summary>
        public static Window ShowDialogMessage(int type, string param, Window owner = null)
        {
            var dialog = new DialogWindow(true);
            dialog.txtBlock1.Text = Text("TCoreAPI.DialogMessage.k" + type, "[param]").Replace("[param]", param);
            dialog.checkBox.Visibility = Visibility.Collapsed;
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
            }
            dialog.ShowDialog();
            return dialog;
        }

        /// <summary>Asks whether to go on with a market order the market does not take (message given by the caller).</summary>
        public static Window ShowMarketDialogMessage(string message, Window owner, string symbol)
        {
            if (string.IsNullOrEmpty(message))
            {
                return null;
            }
            var dialog = new DialogWindow(true);
            dialog.txtBlock1.Text = message + Environment.NewLine + "(" + GetSymbolName(symbol) + ")";
            dialog.checkBox.Visibility = Visibility.Collapsed;
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
            }
            dialog.ShowDialog();
            return dialog;
        }

        /// <summary>
        /// Decrypts a base64 RSA cipher (PKCS#1 v1.5) with the private key installed for the
        /// service key: the XML key file &lt;AppManagerPath&gt;ServiceKey.xml. None is shipped;
        /// without it, or when the text does not decrypt, the result is "".
        /// </summary>
        public static string RSADecrypt(string cipherText)
        {
            string keyFile = Prop.AppManagerPath + "ServiceKey.xml";
            if (string.IsNullOrEmpty(cipherText) || !File.Exists(keyFile))
            {
                return "";
            }
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(File.ReadAllText(keyFile));
                    return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipherText), false));
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is IOException)
            {
                return "";
            }
        }

        /// <summary>A culture resource string, or fallback when the host has none.</summary>
        private static string Text(string key, string fallback)
        {
            string text = Func.GetResource(key, fallback)?.ToString();
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }
}
