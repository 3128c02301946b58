/*
 * Holds one margin account row as bindable properties, and every setter raises PropertyChanged
 * through Notify. The getters for type and status turn stored codes into localized display text,
 * while tradeAccount and tradeAccountName return their values unchanged. The constructor writes
 * the backing fields directly, so no change events fire for the initial values.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace APPManager.SystemManager
{
    public class MarginAccountItem : INotifyPropertyChanged
    {
        private string _tradeAccount;
        private string _tradeAccountName;
        private string _type;
        private string _status;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Always reads as an empty string and discards any value assigned to it.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public string type
        {
            get
            {
                // Each character gets a trailing ／, so "SFO" becomes "S／F／O／". Dropping the last
                // character gives "S／F／O", and each code letter is then replaced by its resource
                // text, e.g. "Stock／Future／Option" with the fallbacks. An empty code leaves a
                // zero-length string, for which Substring throws.
                string s = Regex.Replace(_type, ".{1}", "$0／").Trim();
                s = s.Substring(0, s.Length - 1);
                s = s.Replace("S", Func.GetResource("SM.k118.S", "Stock").ToString());
                s = s.Replace("F", Func.GetResource("SM.k118.F", "Future").ToString());
                s = s.Replace("O", Func.GetResource("SM.k118.O", "Option").ToString());
                return s;
            }
            set
            {
                _type = value;
                Notify("type");
            }
        }

        public string tradeAccount
        {
            get
            {
                return _tradeAccount;
            }
            set
            {
                _tradeAccount = value;
                Notify("tradeAccount");
            }
        }

        public string tradeAccountName
        {
            get
            {
                return _tradeAccountName;
            }
            set
            {
                _tradeAccountName = value;
                Notify("tradeAccountName");
            }
        }

        public string status
        {
            get
            {
                // A status code of "2" shows resource SM.k1191; every other value, including null,
                // shows SM.k1192.
                if (_status == "2")
                {
                    return Func.GetResource("SM.k1191", null).ToString();
                }
                else
                {
                    return Func.GetResource("SM.k1192", null).ToString();
                }
            }
            set
            {
                _status = value;
                Notify("status");
            }
        }

        public MarginAccountItem(string s_tradeAccount, string s_tradeAccountName, string s_type, string s_status)
        {
            _tradeAccount = s_tradeAccount;
            _tradeAccountName = s_tradeAccountName;
            _type = s_type;
            _status = s_status;
        }
    }
}
