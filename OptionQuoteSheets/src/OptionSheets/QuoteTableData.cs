/*
 * Two WPF view-model classes whose property setters mostly compare first and raise PropertyChanged
 * only when a value really changes. QuoteTableVerticalData keeps five fixed named slots per
 * attribute (text, change text, color code, alert codes, selection), which its Set methods reach
 * by index 0 to 4. It also derives a day count from EndDate and an averaged IV from four IV inputs
 * and a weight. QuoteTableData keeps the same kinds of attribute as parallel 200-element
 * observable collections: each Set method bounds-checks an index, writes the element in place and
 * announces the whole collection property. LeftDayString also reads the shared
 * MainControl.gobalSetting.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using OptionSheets.Views;
using System.Collections.ObjectModel;

namespace OptionSheets
{
    /// <summary>
    /// Holds five cells as separate properties, so a view binds to each cell by name rather than by
    /// index.
    /// </summary>
    public class QuoteTableVerticalData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached;
        /// the name must match a property name exactly for bindings to refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Routes a cell value to Data1..Data5 by zero-based index; indices outside 0 to 4 are
        /// silently ignored, and each property's own setter decides whether to notify.
        /// </summary>
        public void SetData(int index, string data)
        {
            switch (index)
            {
                case 0:
                    Data1 = data;
                    break;
                case 1:
                    Data2 = data;
                    break;
                case 2:
                    Data3 = data;
                    break;
                case 3:
                    Data4 = data;
                    break;
                case 4:
                    Data5 = data;
                    break;
            }
        }

        /// <summary>
        /// Only indices 0 and 3 have change-text properties (Data1_Change, Data4_Change); any other
        /// index, including 1, 2 and 4, is dropped without effect.
        /// </summary>
        public void SetDataChange(int index, string data)
        {
            switch (index)
            {
                case 0:
                    Data1_Change = data;
                    break;
                case 3:
                    Data4_Change = data;
                    break;
            }
        }

        /// <summary>
        /// Shifts a cell's color code by 10 without losing its base: type 0 removes the offset if
        /// present, type 1 adds it if absent, and other types do nothing. For example DataColor3 =
        /// 4 becomes 14 on SetColor2(2, 1), stays 14 on a second type 1 call, and returns to 4 on
        /// type 0.
        /// </summary>
        public void SetColor2(int index, int type)
        {
            if (type == 0)
            {
                switch (index)
                {
                    case 0:
                        // The >= 10 guard makes removal idempotent: 14 becomes 4, and a further
                        // type 0 call leaves 4.
                        if (DataColor1 >= 10)
                            DataColor1 -= 10;
                        break;
                    case 1:
                        if (DataColor2 >= 10)
                            DataColor2 -= 10;
                        break;
                    case 2:
                        if (DataColor3 >= 10)
                            DataColor3 -= 10;
                        break;
                    case 3:
                        if (DataColor4 >= 10)
                            DataColor4 -= 10;
                        break;
                    case 4:
                        if (DataColor5 >= 10)
                            DataColor5 -= 10;
                        break;
                }
            }
            else if (type == 1)
            {
                switch (index)
                {
                    case 0:
                        // The < 10 guard makes adding idempotent, so a second type 1 call on 14
                        // leaves 14 rather than 24.
                        if (DataColor1 < 10)
                            DataColor1 += 10;
                        break;
                    case 1:
                        if (DataColor2 < 10)
                            DataColor2 += 10;
                        break;
                    case 2:
                        if (DataColor3 < 10)
                            DataColor3 += 10;
                        break;
                    case 3:
                        if (DataColor4 < 10)
                            DataColor4 += 10;
                        break;
                    case 4:
                        if (DataColor5 < 10)
                            DataColor5 += 10;
                        break;
                }
            }
        }

        /// <summary>
        /// Overwrites a cell's color code outright, replacing any +10 offset that SetColor2
        /// applied; an index outside 0 to 4 is ignored.
        /// </summary>
        public void SetColor(int index, int color)
        {
            switch (index)
            {
                case 0:
                    DataColor1 = color;
                    break;
                case 1:
                    DataColor2 = color;
                    break;
                case 2:
                    DataColor3 = color;
                    break;
                case 3:
                    DataColor4 = color;
                    break;
                case 4:
                    DataColor5 = color;
                    break;
            }
        }

        /// <summary>
        /// Mirrors SetDataChange: only indices 0 and 3 have a change-color property, and other
        /// indices are ignored.
        /// </summary>
        public void SetColorChange(int index, int color)
        {
            switch (index)
            {
                case 0:
                    DataColor1_Change = color;
                    break;
                case 3:
                    DataColor4_Change = color;
                    break;
            }
        }

        /// <summary>
        /// Stores an IV alert code in the AlertStroke property of the indexed cell; out-of-range
        /// indices are ignored.
        /// </summary>
        public void SetIVAlert(int index, int color)
        {
            switch (index)
            {
                case 0:
                    AlertStroke1 = color;
                    break;
                case 1:
                    AlertStroke2 = color;
                    break;
                case 2:
                    AlertStroke3 = color;
                    break;
                case 3:
                    AlertStroke4 = color;
                    break;
                case 4:
                    AlertStroke5 = color;
                    break;
            }
        }

        /// <summary>
        /// Same routing as SetIVAlert, but into the AlertFill properties.
        /// </summary>
        public void SetVolumeAlert(int index, int color)
        {
            switch (index)
            {
                case 0:
                    AlertFill1 = color;
                    break;
                case 1:
                    AlertFill2 = color;
                    break;
                case 2:
                    AlertFill3 = color;
                    break;
                case 3:
                    AlertFill4 = color;
                    break;
                case 4:
                    AlertFill5 = color;
                    break;
            }
        }

        /// <summary>
        /// Type 0 always clears the cell's selection; any other type flips it, so two type 1 calls
        /// restore the starting state. Example: IsSelected2 false, SetSelected(1, 1) makes it true,
        /// SetSelected(1, 0) makes it false.
        /// </summary>
        public void SetSelected(int index, int type)
        {
            switch (index)
            {
                case 0:
                    IsSelected1 = type == 0 ? false : !IsSelected1;
                    break;
                case 1:
                    IsSelected2 = type == 0 ? false : !IsSelected2;
                    break;
                case 2:
                    IsSelected3 = type == 0 ? false : !IsSelected3;
                    break;
                case 3:
                    IsSelected4 = type == 0 ? false : !IsSelected4;
                    break;
                case 4:
                    IsSelected5 = type == 0 ? false : !IsSelected5;
                    break;
            }
        }

        private decimal _StrikePrice;
        /// <summary>
        /// Stored only: the setter raises no PropertyChanged, so a binding to StrikePrice sees a
        /// new value only when it reads the property again.
        /// </summary>
        public decimal StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                if (_StrikePrice != value)
                {
                    _StrikePrice = value;
                }
            }
        }
        /// <summary>
        /// Always reads as empty text and discards writes, so a binding to it, two-way included,
        /// never carries data.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        private string _Title = "";
        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    Notify("Title");
                }
            }
        }

        private string _Month = "";
        public string Month
        {
            get { return _Month; }
            set
            {
                if (_Month != value)
                {
                    _Month = value;
                    Notify("Month");
                }
            }
        }

        private string _EndDate = "";
        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (_EndDate != value)
                {
                    // _EndDate is stored before parsing, so if Convert.ToDateTime throws on text
                    // it cannot parse, the new text is kept but LeftDay1 and the notification are
                    // skipped and the exception propagates.
                    _EndDate = value;
                    DateTime dt = DateTime.Now;
                    // Parses with the current culture; a date without a time parses as midnight.
                    DateTime dt1 = Convert.ToDateTime(_EndDate);
                    // TimeSpan.Days truncates toward zero, then 1 is added. Example: now is 10:00
                    // on the 1st and EndDate is the 4th, so the span is 2 days 14 hours, Days is 2
                    // and LeftDay1 is 3. Setting LeftDay1 also refreshes LeftDayString.
                    LeftDay1 = dt1.Subtract(dt).Days+1;
                    Notify("EndDate");
                }
            }
        }

        private int _RowColor;
        
        /// <summary>
        /// Color codes per cell; slots 1 and 4 also have a separate code for their change text,
        /// matching the change setters that accept only indices 0 and 3.
        /// </summary>
        private int _DataColor1;
        private int _DataColor1_Change;
        private int _DataColor2;
        private int _DataColor3;
        private int _DataColor4;
        private int _DataColor4_Change;
        private int _DataColor5;


        /// <summary>
        /// IV alert codes per cell, written by SetIVAlert.
        /// </summary>
        private int _AlertStroke1;
        private int _AlertStroke2;
        private int _AlertStroke3;
        private int _AlertStroke4;
        private int _AlertStroke5;

        /// <summary>
        /// Volume alert codes per cell, written by SetVolumeAlert.
        /// </summary>
        private int _AlertFill1;
        private int _AlertFill2;
        private int _AlertFill3;
        private int _AlertFill4;
        private int _AlertFill5;

        /// <summary>
        /// Selection flags per cell, changed through SetSelected.
        /// </summary>
        private bool _IsSelected1;
        private bool _IsSelected2;
        private bool _IsSelected3;
        private bool _IsSelected4;
        private bool _IsSelected5;

        /// <summary>
        /// Cell texts start empty rather than null, so bindings show blank cells before the first
        /// SetData.
        /// </summary>
        private string _Data1 = "";
        public string Data1
        {
            get { return _Data1; }
            set
            {
                if (_Data1 != value)
                {
                    _Data1 = value;
                    Notify("Data1");
                }
            }
        }
        private string _Data1_Change = "";
        public string Data1_Change
        {
            get { return _Data1_Change; }
            set
            {
                if (_Data1_Change != value)
                {
                    _Data1_Change = value;
                    Notify("Data1_Change");
                }
            }
        }

        private string _Data2 = "";
        public string Data2
        {
            get { return _Data2; }
            set
            {
                if (_Data2 != value)
                {
                    _Data2 = value;
                    Notify("Data2");
                }
            }
        }

        private string _Data3 = "";
        public string Data3
        {
            get { return _Data3; }
            set
            {
                if (_Data3 != value)
                {
                    _Data3 = value;
                    Notify("Data3");
                }
            }
        }

        private string _Data4 = "";
        public string Data4
        {
            get { return _Data4; }
            set
            {
                if (_Data4 != value)
                {
                    _Data4 = value;
                    Notify("Data4");
                }
            }
        }
        private string _Data4_Change = "";
        public string Data4_Change
        {
            get { return _Data4_Change; }
            set
            {
                if (_Data4_Change != value)
                {
                    _Data4_Change = value;
                    Notify("Data4_Change");
                }
            }
        }

        private string _Data5 = "";
        public string Data5
        {
            get { return _Data5; }
            set
            {
                if (_Data5 != value)
                {
                    _Data5 = value;
                    Notify("Data5");
                }
            }
        }


        public int RowColor
        {
            get { return _RowColor; }
            set
            {
                if (_RowColor != value)
                {
                    _RowColor = value;
                    Notify("RowColor");
                }
            }
        }
        /// <summary>
        /// Bound color code for cell 1; SetColor writes it directly and SetColor2 shifts it by 10.
        /// </summary>
        public int DataColor1
        {
            get { return _DataColor1; }
            set
            {
                if (_DataColor1 != value)
                {
                    _DataColor1 = value;
                    Notify("DataColor1");
                }
            }
        }
        public int DataColor1_Change
        {
            get { return _DataColor1_Change; }
            set
            {
                if (_DataColor1_Change != value)
                {
                    _DataColor1_Change = value;
                    Notify("DataColor1_Change");
                }
            }
        }
        public int DataColor2
        {
            get { return _DataColor2; }
            set
            {
                if (_DataColor2 != value)
                {
                    _DataColor2 = value;
                    Notify("DataColor2");
                }
            }
        }
        public int DataColor3
        {
            get { return _DataColor3; }
            set
            {
                if (_DataColor3 != value)
                {
                    _DataColor3 = value;
                    Notify("DataColor3");
                }
            }
        }
        public int DataColor4
        {
            get { return _DataColor4; }
            set
            {
                if (_DataColor4 != value)
                {
                    _DataColor4 = value;
                    Notify("DataColor4");
                }
            }
        }
        public int DataColor4_Change
        {
            get { return _DataColor4_Change; }
            set
            {
                if (_DataColor4_Change != value)
                {
                    _DataColor4_Change = value;
                    Notify("DataColor4_Change");
                }
            }
        }
        public int DataColor5
        {
            get { return _DataColor5; }
            set
            {
                if (_DataColor5 != value)
                {
                    _DataColor5 = value;
                    Notify("DataColor5");
                }
            }
        }



        /// <summary>
        /// Each AlertStroke property raises its own name, so a view bound to one cell refreshes
        /// only that cell.
        /// </summary>
        public int AlertStroke1
        {
            get { return _AlertStroke1; }
            set
            {
                if (_AlertStroke1 != value)
                {
                    _AlertStroke1 = value;
                    Notify("AlertStroke1");
                }
            }
        }
        public int AlertStroke2
        {
            get { return _AlertStroke2; }
            set
            {
                if (_AlertStroke2 != value)
                {
                    _AlertStroke2 = value;
                    Notify("AlertStroke2");
                }
            }
        }
        public int AlertStroke3
        {
            get { return _AlertStroke3; }
            set
            {
                if (_AlertStroke3 != value)
                {
                    _AlertStroke3 = value;
                    Notify("AlertStroke3");
                }
            }
        }
        public int AlertStroke4
        {
            get { return _AlertStroke4; }
            set
            {
                if (_AlertStroke4 != value)
                {
                    _AlertStroke4 = value;
                    Notify("AlertStroke4");
                }
            }
        }
        public int AlertStroke5
        {
            get { return _AlertStroke5; }
            set
            {
                if (_AlertStroke5 != value)
                {
                    _AlertStroke5 = value;
                    Notify("AlertStroke5");
                }
            }
        }

        public int AlertFill1
        {
            get { return _AlertFill1; }
            set
            {
                if (_AlertFill1 != value)
                {
                    _AlertFill1 = value;
                    Notify("AlertFill1");
                }
            }
        }
        public int AlertFill2
        {
            get { return _AlertFill2; }
            set
            {
                if (_AlertFill2 != value)
                {
                    _AlertFill2 = value;
                    Notify("AlertFill2");
                }
            }
        }
        public int AlertFill3
        {
            get { return _AlertFill3; }
            set
            {
                if (_AlertFill3 != value)
                {
                    _AlertFill3 = value;
                    Notify("AlertFill3");
                }
            }
        }
        public int AlertFill4
        {
            get { return _AlertFill4; }
            set
            {
                if (_AlertFill4 != value)
                {
                    _AlertFill4 = value;
                    Notify("AlertFill4");
                }
            }
        }
        public int AlertFill5
        {
            get { return _AlertFill5; }
            set
            {
                if (_AlertFill5 != value)
                {
                    _AlertFill5 = value;
                    Notify("AlertFill5");
                }
            }
        }

        /// <summary>
        /// Selection flags notify individually; SetSelected reads the current value here to decide
        /// the toggle.
        /// </summary>
        public bool IsSelected1
        {
            get { return _IsSelected1; }
            set
            {
                if (_IsSelected1 != value)
                {
                    _IsSelected1 = value;
                    Notify("IsSelected1");
                }
            }
        }
        public bool IsSelected2
        {
            get { return _IsSelected2; }
            set
            {
                if (_IsSelected2 != value)
                {
                    _IsSelected2 = value;
                    Notify("IsSelected2");
                }
            }
        }
        public bool IsSelected3
        {
            get { return _IsSelected3; }
            set
            {
                if (_IsSelected3 != value)
                {
                    _IsSelected3 = value;
                    Notify("IsSelected3");
                }
            }
        }
        public bool IsSelected4
        {
            get { return _IsSelected4; }
            set
            {
                if (_IsSelected4 != value)
                {
                    _IsSelected4 = value;
                    Notify("IsSelected4");
                }
            }
        }
        public bool IsSelected5
        {
            get { return _IsSelected5; }
            set
            {
                if (_IsSelected5 != value)
                {
                    _IsSelected5 = value;
                    Notify("IsSelected5");
                }
            }
        }


        /// <summary>
        /// Day count derived from EndDate; setting it also notifies LeftDayString because that text
        /// is computed from it.
        /// </summary>
        private int _LeftDay1;
        public int LeftDay1
        {
            get { return _LeftDay1; }
            set
            {
                if (_LeftDay1 != value)
                {
                    _LeftDay1 = value;
                    Notify("LeftDay1");
                    Notify("LeftDayString");
                }
            }
        }
        
        
        /// <summary>
        /// Second day count. Nothing in this class derives it, so it changes only through this
        /// setter, and like LeftDay1 it refreshes LeftDayString.
        /// </summary>
        private int _LeftDay2;
        public int LeftDay2
        {
            get { return _LeftDay2; }
            set
            {
                if (_LeftDay2 != value)
                {
                    _LeftDay2 = value;
                    Notify("LeftDay2");
                    Notify("LeftDayString");
                }
            }
        }

        /// <summary>
        /// Builds the day label from the global LeftDayType: 0 shows LeftDay1, 1 shows LeftDay2,
        /// and any other value shows both as LeftDay1/LeftDay2, e.g. 3 and 2 give 剩3/2天. A change
        /// of LeftDayType alone raises no notification here, so the label updates on the next
        /// LeftDay1 or LeftDay2 change.
        /// </summary>
        public string LeftDayString
        {
            get
            {
                if (MainControl.gobalSetting.LeftDayType == 0)
                    return "剩" + LeftDay1.ToString() + "天";
                else if (MainControl.gobalSetting.LeftDayType == 1)
                    return "剩" + LeftDay2.ToString() + "天";
                else
                    return "剩" + LeftDay1.ToString() + "/" + LeftDay2.ToString() + "天";
            }
            // Writes are ignored; the value is always computed.
            set
            {

            }
        }


        /// <summary>
        /// Inputs to the averaged IV: a call and a put IV for two sets, plus a weight. All are set
        /// through properties that rerun CalcAvgIV on change.
        /// </summary>
        private decimal _CallIV1;
        private decimal _PutIV1;

        private decimal _CallIV2;
        private decimal _PutIV2;
        private decimal _ratio;

        /// <summary>
        /// Result of CalcAvgIV; the string properties show a negative value as a dash.
        /// </summary>
        private decimal _AvgIV;

        /// <summary>
        /// Formats AvgIV with the N format (two decimals and culture group separators by default),
        /// e.g. 22 gives IV:22.00%, while a negative value gives a dash. AvgIV's setter notifies
        /// this name.
        /// </summary>
        public string AvgIVString
        {
            get
            {
                if (AvgIV >= 0)
                    return "IV:" + AvgIV.ToString("N") + "%";
                else
                    return "-";
            }
            set { }
        }

        /// <summary>
        /// Like AvgIVString, but prefixed by a localized resource text and a space; for a negative
        /// AvgIV the IV part becomes a dash and the % suffix is still appended.
        /// </summary>
        public string AvgIVDetailString
        {
            get
            {
                return I4Framework.Func.GetResource("OptionSheets.k213", null).ToString() + " " +(AvgIV < 0 ? "-":  "IV:" + AvgIV.ToString("N")) + "%";
            }
            set { }
        }

        /// <summary>
        /// Each IV input recalculates the average only when its value changes, and none raises its
        /// own notification; views see the effect through AvgIV and its strings.
        /// </summary>
        public decimal PutIV1
        {
            get { return _PutIV1; }
            set
            {
                if (_PutIV1 != value)
                {
                    _PutIV1 = value;
                    CalcAvgIV();
                }
            }
        }

        public decimal CallIV1
        {
            get { return _CallIV1; }
            set
            {
                if (_CallIV1 != value)
                {
                    _CallIV1 = value;
                    CalcAvgIV();
                }
            }
        }

        public decimal PutIV2
        {
            get { return _PutIV2; }
            set
            {
                if (_PutIV2 != value)
                {
                    _PutIV2 = value;
                    CalcAvgIV();
                }
            }
        }

        public decimal CallIV2
        {
            get { return _CallIV2; }
            set
            {
                if (_CallIV2 != value)
                {
                    _CallIV2 = value;
                    CalcAvgIV();
                }
            }
        }

        /// <summary>
        /// Weight between the first and second IV pair: 0 uses only the first pair and 1 only the
        /// second; values outside 0 to 1 are not clamped.
        /// </summary>
        public decimal ratio
        {
            get { return _ratio; }
            set
            {
                if (_ratio != value)
                {
                    _ratio = value;
                    CalcAvgIV();
                }
            }
        }

        /// <summary>
        /// Also notifies the two formatted strings, since they store nothing and are computed from
        /// AvgIV.
        /// </summary>
        public decimal AvgIV
        {
            get { return _AvgIV; }
            set
            {
                if (_AvgIV != value)
                {
                    _AvgIV = value;
                    Notify("AvgIV");
                    Notify("AvgIVString");
                    Notify("AvgIVDetailString");
                }
            }
        }

        /// <summary>
        /// Mean of call and put IV, blended across the two pairs by ratio. Example: PutIV1 20,
        /// CallIV1 22, PutIV2 24, CallIV2 26 and ratio 0.25 give (42 × 0.75 + 50 × 0.25) / 2 =
        /// (31.5 + 12.5) / 2 = 22. Because each input setter calls this, setting inputs one by one
        /// yields intermediate averages until all are in.
        /// </summary>
        public void CalcAvgIV()
        {
            this.AvgIV = ((this.PutIV1 + this.CallIV1) * (1 - this.ratio) + (this.PutIV2 + this.CallIV2) * this.ratio) / 2;
        }

        /// <summary>
        /// Resets through the AvgIV property first so views are notified, then zeroes the inputs
        /// through their fields, bypassing the setters so CalcAvgIV does not run; with every input
        /// at zero, the stored average of 0 matches what CalcAvgIV would give.
        /// </summary>
        public void ClearIV()
        {
            this.AvgIV = 0;
            this._CallIV2 = 0;
            this._PutIV2 = 0;
            this._CallIV1 = 0;
            this._PutIV1 = 0;
            this._ratio = 0;
        }


        /// <summary>
        /// Cell text alignment, right by default.
        /// </summary>
        private HorizontalAlignment _DataAlign = HorizontalAlignment.Right;
        public HorizontalAlignment DataAlign
        {
            get { return _DataAlign; }
            set
            {
                if (_DataAlign != value)
                {
                    _DataAlign = value;
                    Notify("DataAlign");
                }
            }
        }


        /// <summary>
        /// Untyped holder with no notification; it starts null here, while QuoteTableData points
        /// its own copy at itself.
        /// </summary>
        private object _dataobj;

        public object dataobj
        {
            get { return _dataobj; }
            set 
            {
                _dataobj = value;
            }
        }
    }

    /// <summary>
    /// Row model for a wide grid: each attribute is a parallel ObservableCollection, and the
    /// constructor gives each one 200 slots, so index i in Data, DataColor, AlertFill and the rest
    /// describes the same cell.
    /// </summary>
    public class QuoteTableData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public entry to Notify, letting outside code announce a property after changing its
        /// contents directly rather than through the Set methods.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Bounds are checked against DataColor.Count; the constructor gives every collection 200
        /// slots, so indices 0 to 199 are accepted and others are ignored.
        /// </summary>
        public void SetATM1(int index, bool value)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (ATM1[index] != value)
                {
                    ATM1[index] = value;
                    Notify("ATM1");
                }
            }
        }

        /// <summary>
        /// Same as SetATM1, but bounds-checked against ATM2 itself.
        /// </summary>
        public void SetATM2(int index, bool value)
        {
            if (index >= 0 && index < ATM2.Count)
            {
                if (ATM2[index] != value)
                {
                    ATM2[index] = value;
                    Notify("ATM2");
                }
            }
        }

        /// <summary>
        /// Writes one cell text only when it differs (string comparison is by value), then
        /// announces the whole Data property; an unchanged value or an out-of-range index raises
        /// nothing. The element write also raises the collection's own change event.
        /// </summary>
        public void SetData(int index, string data)
        {
            if (index >= 0 && index < Data.Count)
            {
                if (Data[index] != data)
                {
                    Data[index] = data;
                    Notify("Data");
                }
            }
        }

        /// <summary>
        /// Change text per cell; any index in range is accepted, unlike the vertical model's two
        /// fixed slots.
        /// </summary>
        public void SetDataChange(int index, string data)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (Data_Change[index] != data)
                {
                    Data_Change[index] = data;
                    Notify("Data_Change");
                }
            }
        }


        public void SetNote(int index, string data)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (Note[index] != data)
                {
                    Note[index] = data;
                    Notify("Note");
                }
            }
        }

        /// <summary>
        /// Sets the second note and derives the alert visibility from it: null or empty text
        /// collapses the indicator, and any other text shows it. Example: SetNote2(5, "x") makes
        /// slot 5 Visible, and SetNote2(5, "") collapses it again. Both collections are announced.
        /// </summary>
        public void SetNote2(int index, string data)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (Note2[index] != data)
                {
                    Note2[index] = data;

                    if(string.IsNullOrEmpty(data))
                    {
                        TradingCurbAlertVisibility[index] = Visibility.Collapsed;
                    }
                    else
                    {
                        TradingCurbAlertVisibility[index] = Visibility.Visible;
                    }


                    Notify("Note2");
                    Notify("TradingCurbAlertVisibility");
                }
            }
        }


        /// <summary>
        /// Replaces a cell's color code; this class has no counterpart to the vertical model's
        /// SetColor2.
        /// </summary>
        public void SetColor(int index, int color)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (DataColor[index] != color)
                {
                    DataColor[index] = color;
                    Notify("DataColor");
                }
            }
        }

        public void SetColorChange(int index, int color)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (DataColor_Change[index] != color)
                {
                    DataColor_Change[index] = color;
                    Notify("DataColor_Change");
                }
            }
        }


        /// <summary>
        /// IV alert codes go to AlertStroke, as in the vertical model.
        /// </summary>
        public void SetIVAlert(int index, int color)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (AlertStroke[index] != color)
                {
                    AlertStroke[index] = color;
                    Notify("AlertStroke");
                }
            }
        }

        public void SetVolumeAlert(int index, int color)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (AlertFill[index] != color)
                {
                    AlertFill[index] = color;
                    Notify("AlertFill");
                }
            }
        }


        /// <summary>
        /// Writes the same AlertFill slot as SetVolumeAlert, so for one cell the later of the two
        /// calls decides the stored code.
        /// </summary>
        public void SetBreakPriceAlert(int index, int color)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                if (AlertFill[index] != color)
                {
                    AlertFill[index] = color;
                    Notify("AlertFill");
                }
            }
        }

        /// <summary>
        /// The new state is computed first, so a type 0 call on an unselected cell changes nothing
        /// and raises no notification; any non-zero type toggles.
        /// </summary>
        public void SetSelected(int index, int type)
        {
            if (index >= 0 && index < DataColor.Count)
            {
                bool isSelected = type == 0 ? false : !IsSelected[index];
                if (IsSelected[index] != isSelected)
                {
                    IsSelected[index] = isSelected;
                    Notify("IsSelected");
                }
            }
        }



        /// <summary>
        /// Always reads as empty and ignores writes.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        private string _Title = "";
        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    Notify("Title");
                }
            }
        }

        private string _Month = "";
        public string Month
        {
            get { return _Month; }
            set
            {
                if(_Month != value)
                {
                    _Month = value;
                    Notify("Month");
                }
            }
        }

        /// <summary>
        /// Parallel per-cell collections. Assigning a new collection through these setters raises
        /// no PropertyChanged; calling DoNotify with its name afterwards lets bindings pick up the
        /// new instance.
        /// </summary>
        public ObservableCollection<string> Data { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> Data_Change { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<int> DataColor { get; set; } = new ObservableCollection<int>();
        public ObservableCollection<int> DataColor_Change { get; set; } = new ObservableCollection<int>();
        public ObservableCollection<int> AlertStroke { get; set; } = new ObservableCollection<int>();
        public ObservableCollection<int> AlertFill { get; set; } = new ObservableCollection<int>();
        public ObservableCollection<bool> IsSelected { get; set; } = new ObservableCollection<bool>();
        public ObservableCollection<bool> ATM1 { get; set; } = new ObservableCollection<bool>();
        public ObservableCollection<bool> ATM2 { get; set; } = new ObservableCollection<bool>();
        public ObservableCollection<string> Note { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> Note2 { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<Visibility> TradingCurbAlertVisibility { get; set; } = new ObservableCollection<Visibility>();

        /// <summary>
        /// The row is shown by default.
        /// </summary>
        private Visibility _RowVisibility = Visibility.Visible;
        public Visibility RowVisibility
        {
            get { return _RowVisibility; }
            set 
            {
                if(_RowVisibility != value)
                {
                    _RowVisibility = value;
                    Notify("RowVisibility");
                }
            }
        }
        private int _RowColor;

        private FontWeight _TextFontWeight = FontWeights.Normal;

        private HorizontalAlignment _DataAlign = HorizontalAlignment.Right;

        /// <summary>
        /// Collapsed by default until set.
        /// </summary>
        private Visibility _ExpandarVisibility = Visibility.Collapsed;

        private string _EndDate = "";
        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (_EndDate != value)
                {
                    // Stored before parsing, so text that Convert.ToDateTime rejects leaves
                    // EndDate updated, LeftDay unchanged and the exception propagating.
                    _EndDate = value;
                    DateTime dt = DateTime.Now;
                    DateTime dt1 = Convert.ToDateTime(_EndDate);
                    // Same parsing as the vertical model's EndDate, but with no +1: now 10:00 on
                    // the 1st and EndDate the 4th give a span of 2 days 14 hours, so LeftDay is 2.
                    // A past date gives zero or a negative count.
                    LeftDay = dt1.Subtract(dt).Days;
                    Notify("EndDate");
                }
            }
        }
        private int _LeftDay;
        public int LeftDay
        {
            get { return _LeftDay; }
            set
            {
                if (_LeftDay != value)
                {
                    _LeftDay = value;
                    Notify("LeftDay");
                }
            }
        }

        public FontWeight TextFontWeight
        {
            get { return _TextFontWeight; }
            set
            {
                if (_TextFontWeight != value)
                {
                    _TextFontWeight = value;
                    Notify("TextFontWeight");
                }
            }
        }

        public int RowColor
        {
            get { return _RowColor; }
            set
            {
                if (_RowColor != value)
                {
                    _RowColor = value;
                    Notify("RowColor");
                }
            }
        }

        public HorizontalAlignment DataAlign
        {
            get { return _DataAlign; }
            set
            {
                if (_DataAlign != value)
                {
                    _DataAlign = value;
                    Notify("DataAlign");
                }
            }
        }

        public Visibility ExpandarVisibility
        {
            get { return _ExpandarVisibility; }
            set
            {
                if (_ExpandarVisibility != value)
                {
                    _ExpandarVisibility = value;
                    Notify("ExpandarVisibility");
                }
            }
        }

        private ImageSource _ExpanderImageSource;

        /// <summary>
        /// Compared by reference, so assigning a different but equivalent image source still
        /// notifies.
        /// </summary>
        public ImageSource ExpanderImageSource
        {
            get { return _ExpanderImageSource; }
            set
            {
                if (_ExpanderImageSource != value)
                {
                    _ExpanderImageSource = value;
                    Notify("ExpanderImageSource");
                }
            }
        }

        /// <summary>
        /// Pre-fills every collection with 200 default slots so the index-based setters can write
        /// in place; nothing in this class adds slots later, which fixes the usable index range at
        /// 0 to 199.
        /// </summary>
        public QuoteTableData()
        {
            // dataobj starts out referring to this row itself.
            _dataobj = this;
            for (int i = 0; i < 200; i++)
            {
                Data.Add("");
                Data_Change.Add("");
                DataColor.Add(0);
                DataColor_Change.Add(0);
                AlertStroke.Add(0);
                AlertFill.Add(0);
                IsSelected.Add(false);
                ATM1.Add(false);
                ATM2.Add(false);
                Note.Add("");
                Note2.Add("");
                TradingCurbAlertVisibility.Add(Visibility.Collapsed);
            }
        }


        /// <summary>
        /// Untyped holder; assignments are not compared and raise no notification.
        /// </summary>
        private object _dataobj;
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }
    }
}
