/*
 * Collects quote alert messages that arrive as JSON strings and shows them in a data grid, latest
 * time first, with one row per alert ID. SetData parses a message and drops cancelled or already
 * cleared ones. It then turns the numeric touch time and date from UTC into local text, looks up
 * display names for the field and condition, and adds or updates a QuoteAlertData row. The rows,
 * their sorted view and the list of cleared keys are static, so every window instance and caller
 * shares them; SetData and the clear button both lock on the row collection. Closing the window
 * only hides it, so the instance keeps living and keeps receiving data.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    public partial class QuoteAlertWindow : Window
    {
        /// <summary>
        /// Points at the most recently constructed window; each constructor overwrites it, so only
        /// the last one built is reachable here.
        /// </summary>
        public static QuoteAlertWindow self = null;
        #region Data
        /// <summary>
        /// Backing rows for the grid, shared by all instances; SetData and Btn_clear_Click lock on
        /// this object before reading or changing it.
        /// </summary>
        public static ObservableCollection<QuoteAlertData> quoteAlertDatas = new ObservableCollection<QuoteAlertData>();
        /// <summary>
        /// Sorted wrapper over quoteAlertDatas; each constructor creates a new one, so this holds
        /// the view of whichever instance was built last.
        /// </summary>
        public static System.Windows.Data.ListCollectionView view = null;
        /// <summary>
        /// Keys of rows removed by the clear button, each being the AlertID followed by the raw
        /// touch time, e.g. "A7" and "93015" give "A793015". SetData checks incoming messages
        /// against it, so a cleared alert with the same raw time does not come back, while the same
        /// AlertID with a new time does. Entries are only ever added.
        /// </summary>
        public static List<string> list_delete_id_time = new List<string>();

        #endregion
        public QuoteAlertWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            self = this;

            // Borrows the main window's icon when there is one; otherwise falls back to the logo
            // file under the dictionaries path.
            if (Prop.MainWindow != null)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            if (this.Icon == null)
            {
                Uri bm = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(bm);
            }

            // Called directly so that the close button and title bar found in the template at this
            // point get their handlers.
            OnApplyTemplate();

            view = new System.Windows.Data.ListCollectionView(quoteAlertDatas);
            // Time holds zero-padded HH:mm:ss text, so a descending string sort puts later times
            // first; the date is not part of the sort, so rows from different days are ordered by
            // clock time alone.
            view.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));

            dataGrid.ItemsSource = view;
            this.Loaded += QuoteAlertWindow_Loaded;
            this.Closing += QuoteAlertWindow_Closing;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
        }

        private void QuoteAlertWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window and its rows alive, so it can be shown again,
            // and the static rows keep filling while it is hidden.
            this.Hide();
            e.Cancel = true;
        }

        private void QuoteAlertWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Parses one alert message and merges it into the shared rows. Each known JSON property is
        /// read as text, and missing ones stay empty. Nothing is added when Status is "-1", when
        /// TouchTime is empty, or when AlertID plus the raw TouchTime is in the cleared list.
        /// Exceptions are logged, not rethrown.
        /// </summary>
        public void SetData(string data)
        {
            try
            {
                // Valid JSON that is not an object makes jObject null, and the first indexer call
                // then throws into the outer catch, which logs it.
                JObject jObject = Newtonsoft.Json.JsonConvert.DeserializeObject(data) as JObject;

                string Symbol = "";
                string TouchDate = "";
                string TouchTimeData = "";
                string TouchField = "";
                string TouchCondition = "";
                string TouchValue = "";
                string Touch = "";
                string Status = "";
                string AlertID = "";

                if (jObject["Symbol"] != null)
                {
                    Symbol = jObject["Symbol"].ToString();
                }
                if (jObject["Touch"] != null)
                {
                    Touch = jObject["Touch"].ToString();
                }
                if (jObject["TouchDate"] != null)
                {
                    TouchDate = jObject["TouchDate"].ToString();
                }
                if (jObject["TouchTime"] != null)
                {
                    TouchTimeData = jObject["TouchTime"].ToString();
                }
                if (jObject["TouchField"] != null)
                {
                    TouchField = jObject["TouchField"].ToString();
                }
                if (jObject["TouchCondition"] != null)
                {
                    TouchCondition = jObject["TouchCondition"].ToString();
                }
                if (jObject["TouchValue"] != null)
                {
                    TouchValue = jObject["TouchValue"].ToString();
                }
                if (jObject["Touch"] != null)
                {
                    Touch = jObject["Touch"].ToString();
                }
                if (jObject["Status"] != null)
                {
                    Status = jObject["Status"].ToString();
                }
                if (jObject["AlertID"] != null)
                {
                    AlertID = jObject["AlertID"].ToString();
                }

                // Only the last decimal digit of a numeric field code is kept, e.g. "12" becomes
                // "2"; that digit picks the resource key and decides whether values get price
                // formatting.
                if (int.TryParse(TouchField, out int fieldData))
                {
                    TouchField = (fieldData % 10).ToString();
                }

                // A message with Status "-1" is ignored entirely, and any existing row for that
                // AlertID stays as it is.
                if (Status == "-1")
                {
                    return;
                }

                // TouchTimeData keeps the raw value for the cleared-list key, while TouchTime and
                // sTouchDate are rewritten for display.
                string TouchTime = TouchTimeData;
                string sTouchDate = TouchDate;
                if (TouchTime != "")
                {
                    try
                    {
                        // A colon-free value of up to six characters is read as HHmmss: 93015
                        // gives 93015/10000%100 = 9, 93015/100%100 = 30 and 93015%100 = 15, so
                        // "09:30:15". A value that fails int parsing passes through unchanged.
                        if (TouchTime != "" && TouchTime.Length <= 6 && TouchTime.IndexOf(':') < 0)
                        {
                            if (int.TryParse(TouchTime, out int sTouchTime))
                            {
                                TouchTime = string.Format("{0:00}:{1:00}:{2:00}",
                                    sTouchTime / 10000 % 100, sTouchTime / 100 % 100, sTouchTime % 100);

                            }
                        }

                        // A date of at least eight characters is taken as yyyyMMdd and becomes
                        // yyyy/MM/dd; anything after the eighth character is dropped.
                        if (sTouchDate.Length >= 8)
                        {
                            sTouchDate = sTouchDate.Substring(0, 4) + "/" + sTouchDate.Substring(4, 2) + "/" + sTouchDate.Substring(6, 2);
                        }

                        if (sTouchDate != "" && sTouchDate != "-")
                        {
                            try
                            {
                                // Only a ten-character date, which the reformatted one is, gets
                                // combined with the time, treated as UTC and converted to local
                                // time. Both date and time then come from the local value, so near
                                // midnight the local date can differ from the incoming one. At any
                                // other length the time stays as formatted above.
                                if (sTouchDate.Length == 10)
                                {
                                    DateTime dateUtc = DateTime.SpecifyKind(DateTime.Parse(sTouchDate + " " + TouchTime), DateTimeKind.Utc);

                                    DateTime dateLocal = dateUtc.ToLocalTime();
                                    sTouchDate = dateLocal.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                                    TouchTime = dateLocal.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                                }
                            }
                            catch (Exception)
                            {
                                // If the combined text does not parse, the row is still added, but
                                // with an empty Time.
                                TouchTime = "";
                            }
                        }
                        else
                        {
                            // An empty date or "-" goes through the local helper below instead.
                            stringLocalTimeReturn();
                        }

                        // Sets the date to "-", then parses it joined with the time as UTC and
                        // converts the result to local HH:mm:ss; any parse failure leaves
                        // TouchTime empty.
                        void stringLocalTimeReturn()
                        {
                            try
                            {
                                sTouchDate = "-";
                                TouchTime = DateTime.SpecifyKind(DateTime.Parse(sTouchDate + " " + TouchTime), DateTimeKind.Utc)
                                            .ToLocalTime().ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch (Exception)
                            {
                                TouchTime = "";
                            }
                        }
                        // Compared with the raw time so that it matches the key Btn_clear_Click
                        // builds from each row's TouchTime, which also holds the raw value.
                        if (list_delete_id_time.Contains(AlertID + TouchTimeData))
                        {
                            return;
                        }

                        // Both resource lookups fall back to the field code when no entry exists.
                        string fieldStr = Func.GetResource("TouchField.k" + TouchField, TouchField).ToString();
                        string conditionStr = Func.GetResource("TouchCondition.k" + TouchCondition, TouchField).ToString();
                        string valueStr = TouchValue;
                        string touchStr = Touch;

                        // For field codes 1 to 3, the threshold and touched values are integers
                        // that get converted to display text for the symbol; text that does not
                        // parse as Int64 is shown as received.
                        if (TouchField == "1" || TouchField == "2" || TouchField == "3")
                        {
                            if (Int64.TryParse(TouchValue, out Int64 TouchValue_))
                            {
                                valueStr = TCoreAPI.Util.ConvertToDisplay(Symbol, TouchValue_);
                            }
                            if (Int64.TryParse(Touch, out Int64 Touch_))
                            {
                                touchStr = TCoreAPI.Util.ConvertToDisplay(Symbol, Touch_);
                            }
                        }

                        // E.g. field text F, condition text C, threshold V and touched value T
                        // give Condition "F C V" and Quote "F T".
                        string condition = fieldStr + " " + conditionStr + " " + valueStr;
                        string quote = fieldStr + " " + touchStr;
                        lock (quoteAlertDatas)
                        {
                            bool exist = false;
                            foreach (QuoteAlertData oldqa in quoteAlertDatas)
                            {
                                // Keeps one row per AlertID. A repeat overwrites Time (with the
                                // converted TouchTime), Condition and Quote in place. TouchDate,
                                // TouchTime and Symbol keep their first values, so the clear key
                                // stays the one from the first insert.
                                if (oldqa.AlertID == AlertID)
                                {
                                    exist = true;
                                    oldqa.Time = TouchTime;
                                    oldqa.Condition = condition;
                                    oldqa.Quote = quote;
                                    break;
                                }
                            }

                            if (!exist)
                            {
                                // TouchTime receives the raw TouchTimeData and Time receives the
                                // converted text; the clear button relies on the raw one.
                                QuoteAlertData qa = new QuoteAlertData(AlertID, TouchDate, TouchTimeData, TouchTime, Symbol, condition, quote);
                                quoteAlertDatas.Add(qa);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wires the template's close button and title bar, when they exist, to the hide and drag
        /// handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button closeBtn = this.GetTemplateChild("PART_Close") as Button;
            if (closeBtn != null)
            {
                closeBtn.Click += btn_close_Click;
            }
            Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, as the Closing handler does, and hands focus back to the
            // application's main window.
            this.Hide();
            Application.Current.MainWindow.Activate();
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not down; that case is logged
                // instead of propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Empties the grid and records each row's AlertID plus raw TouchTime so SetData skips
        /// repeats of those exact alerts; the Contains check keeps the list free of duplicate keys.
        /// </summary>
        private void Btn_clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lock (quoteAlertDatas)
                {
                    foreach (QuoteAlertData qa in quoteAlertDatas)
                    {
                        if (!list_delete_id_time.Contains(qa.AlertID + qa.TouchTime))
                        {
                            list_delete_id_time.Add(qa.AlertID + qa.TouchTime);
                        }
                    }
                    quoteAlertDatas.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
    /// <summary>
    /// Row model for the alert grid; its setters raise PropertyChanged so bound cells refresh when
    /// SetData updates a row in place.
    /// </summary>
    public class QuoteAlertData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name and does nothing while there are no
        /// subscribers.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Always reads as empty and ignores writes.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }
        private string _AlertID = "";
        public string AlertID
        {
            get
            {
                return _AlertID;
            }
            set
            {
                // As in the other setters below, the notification fires even when the value is
                // unchanged; only the assignment is skipped.
                if (_AlertID != value)
                    _AlertID = value;

                this.Notify("AlertID");
            }
        }
        private string _TouchDate = "";
        public string TouchDate
        {
            get
            {
                return _TouchDate;
            }
            set
            {
                if (_TouchDate != value)
                    _TouchDate = value;

                this.Notify("TouchDate");
            }
        }
        private string _TouchTime = "";
        public string TouchTime
        {
            get
            {
                return _TouchTime;
            }
            set
            {
                if (_TouchTime != value)
                    _TouchTime = value;

                this.Notify("TouchTime");
            }
        }
        private string _Time = "";
        public string Time
        {
            get
            {
                return _Time;
            }
            set
            {
                if (_Time != value)
                    _Time = value;

                this.Notify("Time");
            }
        }
        private string _Symbol = "";
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol != value)
                    _Symbol = value;

                this.Notify("Symbol");
                // Product is derived from Symbol, so its listeners are told as well.
                this.Notify("Product");
            }
        }
        private string _Condition = "";
        public string Condition
        {
            get
            {
                return _Condition;
            }
            set
            {
                if (_Condition != value)
                    _Condition = value;

                this.Notify("Condition");
            }
        }
        private string _Quote = "";
        public string Quote
        {
            get
            {
                return _Quote;
            }
            set
            {
                if (_Quote != value)
                    _Quote = value;

                this.Notify("Quote");
            }
        }

        /// <summary>
        /// Returns the name TCoreAPI gives for the symbol, or the raw symbol when the symbol is
        /// empty or the lookup returns empty. Writes are ignored.
        /// </summary>
        public string Product
        {
            get
            {
                if (Symbol != "")
                {
                    string result = TCoreAPI.Util.GetSymbolName(Symbol);
                    if (result != "")
                    {
                        return result;
                    }
                }
                return Symbol;
            }
            set { }
        }
        object _dataobj;
        public object dataobj
        {
            get { return this._dataobj; }
            set { this._dataobj = value; }
        }

        public QuoteAlertData(string alertid, string touchdate, string touchtime, string time, string symbol, string condition, string quote)
        {
            // Backing fields are set directly, so building a row raises no change notifications;
            // dataobj points back at the row itself.
            _dataobj = this;
            _AlertID = alertid;
            _TouchDate = touchdate;
            _TouchTime = touchtime;
            _Time = time;
            _Symbol = symbol;
            _Condition = condition;
            _Quote = quote;
        }
    }
}
