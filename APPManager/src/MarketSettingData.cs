/*
 * Holds the order settings of one symbol for a data-bound row and recomputes defaults whenever the
 * order type changes. Setting OrderType raises change events for OrderType and OrderTypeIndex,
 * then calls ChangeSettingByOrderType. That method looks the symbol up in
 * MarketConvertSetting.dict_acc_setting_default under the ALL key and derives the default time in
 * force, the tick switch, the tick value and which time-in-force choices are visible. The
 * list_orderType field decides which order-type choices show; because it is a plain list, a caller
 * that changes it must call SetOrderTypeVisibility so bindings re-read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace APPManager
{
    public class MarketSettingData : INotifyPropertyChanged
    {
        private string _Symbol = "";
        private string _Name = "";
        private int _OrderType;
        private int _TimeInForce;
        private int _EnableTick;
        private int _Tick;
        private bool _Enable = true;
        //自動跳轉有效時間
        public bool needChangeSettingByOrderType = true;
        /// <summary>
        /// Order-type codes offered for this symbol; each OrderTypeVisibility getter checks it for
        /// its own code.
        /// </summary>
        public List<int> list_orderType = new List<int>();

        /// <summary>
        /// These start at Visibility's default value, Visible, until an order type with a bracketed
        /// list collapses the choices it leaves out.
        /// </summary>
        private Visibility _TimeInForceVisibility_1;
        private Visibility _TimeInForceVisibility_2;
        private Visibility _TimeInForceVisibility_3;

        /// <summary>
        /// dataobj starts as a reference to this object; under Common.IsTW the row begins disabled,
        /// otherwise enabled.
        /// </summary>
        public MarketSettingData(string symbol, string name)
        {
            _dataobj = this;
            this._Symbol = symbol;
            this._Name = name;
            if (Common.IsTW)
            {
                _Enable = false;
            }
        }

        /// <summary>
        /// Raises change events for all six order-type visibility properties so bindings re-read
        /// list_orderType; the getters keep no state of their own.
        /// </summary>
        public void SetOrderTypeVisibility()
        {
            Notify("OrderTypeVisibility_100");
            Notify("OrderTypeVisibility_10");
            Notify("OrderTypeVisibility_11");
            Notify("OrderTypeVisibility_22");
            Notify("OrderTypeVisibility_23");
            Notify("OrderTypeVisibility_101");
        }

        /// <summary>
        /// Does nothing unless the defaults table has an ALL entry containing this symbol. When the
        /// entry is found, the visibility flags change at once, but the three values are written
        /// only while needChangeSettingByOrderType is true.
        /// </summary>
        public void ChangeSettingByOrderType()
        {
            if (MarketConvertSetting.dict_acc_setting_default.ContainsKey("ALL"))
            {
                if (MarketConvertSetting.dict_acc_setting_default["ALL"].ContainsKey(Symbol))
                {
                    string setting = MarketConvertSetting.dict_acc_setting_default["ALL"][Symbol];
                    // Splits on commas that are not inside square brackets: the lookahead rejects
                    // a comma when a closing bracket comes before any opening one. Only the second
                    // field is read; it holds plus-separated items of the form
                    // orderType:timeInForce:enableTick:tick.
                    string[] settingarry = Regex.Split(setting, @",(?![^\[]*\])");
                    // Values applied when no item matches the current order type: time in force
                    // -1, tick switch 0, tick 0.
                    int i_OrderType = -1;
                    int i_TimeInForce = -1;
                    int i_EnableTick = 0;
                    int i_Tick = 0;
                    if (settingarry.Length > 1)
                    {
                        foreach (string item in settingarry[1].Split('+'))
                        {
                            string[] split = item.Split(':');
                            if (split.Length == 0)
                                continue;

                            // A failed parse sets i_OrderType to 0 and the item is passed over;
                            // the first item whose code equals OrderType is used, and the loop
                            // stops there.
                            if (int.TryParse(split[0], out i_OrderType))
                            {
                                if (i_OrderType == this.OrderType)
                                {
                                    // A bracketed list limits the visible choices to the codes 1,
                                    // 2 or 3 it names, and its first entry is the default. For
                                    // example, item 10:[2,1]:1:5 with OrderType 10 shows choices 2
                                    // and 1, collapses 3, and gives TimeInForce 2, EnableTick 1
                                    // and Tick 5.
                                    if (split.Length > 1 && split[1].StartsWith("["))
                                    {
                                        string[] arry = split[1].Replace("[", "").Replace("]", "").Split(',');
                                        TimeInForceVisibility_1 = Visibility.Collapsed;
                                        TimeInForceVisibility_2 = Visibility.Collapsed;
                                        TimeInForceVisibility_3 = Visibility.Collapsed;
                                        for (int i = 0; i < arry.Length; i++)
                                        {
                                            string timeinforce = arry[i];
                                            if (i == 0) //只處理TimeInForce第1個值, 也就是預設值.
                                            {
                                                // If the first entry does not parse, TryParse leaves
                                                // 0 here rather than the initial -1.
                                                int.TryParse(timeinforce, out i_TimeInForce);
                                            }

                                            if (timeinforce == "1")
                                            {
                                                TimeInForceVisibility_1 = Visibility.Visible;
                                            }
                                            else if (timeinforce == "2")
                                            {
                                                TimeInForceVisibility_2 = Visibility.Visible;
                                            }
                                            else if (timeinforce == "3")
                                            {
                                                TimeInForceVisibility_3 = Visibility.Visible;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A plain value shows all three choices and is itself the
                                        // default; item 11:3 gives TimeInForce 3 and, with no
                                        // further fields, EnableTick 0 and Tick 0.
                                        this.TimeInForceVisibility_1 = Visibility.Visible;
                                        this.TimeInForceVisibility_2 = Visibility.Visible;
                                        this.TimeInForceVisibility_3 = Visibility.Visible;

                                        if (split.Length > 1)
                                            int.TryParse(split[1], out i_TimeInForce);
                                    }

                                    if (split.Length > 2)
                                        int.TryParse(split[2], out i_EnableTick);
                                    if (split.Length > 3)
                                        int.TryParse(split[3], out i_Tick);
                                    break;
                                }
                            }
                        }
                    }

                    if (needChangeSettingByOrderType)
                    {
                        this.TimeInForce = i_TimeInForce;
                        this.EnableTick = i_EnableTick;
                        this.Tick = i_Tick;
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        //用於畫面上顯示成一行，與最左邊標題名稱
        public string RowTitle
        {
            get { return ""; } set { }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;

                _Symbol = value;
                this.Notify("Symbol");
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;

                _Name = value;
                this.Notify("Name");
            }
        }

        /// <summary>
        /// Changing the order type re-reads the defaults table, which may overwrite TimeInForce,
        /// EnableTick and Tick; assigning the current value again does nothing.
        /// </summary>
        public int OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType == value)
                    return;

                _OrderType = value;
                this.Notify("OrderType");
                this.Notify("OrderTypeIndex");

                ChangeSettingByOrderType();
            }
        }

        /// <summary>
        /// Maps the order-type codes 100, 10, 11, 22, 23 and 101 to positions 0 to 5, the order
        /// SetOrderTypeVisibility also uses; any other code gives -1. The setter ignores writes, so
        /// the index can only follow OrderType.
        /// </summary>
        public int OrderTypeIndex
        {
            get
            {
                int i = -1;
                switch (OrderType)
                {
                    case 100:
                        i = 0;
                        break;
                    case 10:
                        i = 1;
                        break;
                    case 11:
                        i = 2;
                        break;
                    case 22:
                        i = 3;
                        break;
                    case 23:
                        i = 4;
                        break;
                    case 101:
                        i = 5;
                        break;
                }
                return i;
            }
            set
            {

            }
        }

        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value)
                    return;

                _TimeInForce = value;
                this.Notify("TimeInForce");
            }
        }

        /// <summary>
        /// Also notifies TickVisibility, whose getter is derived from this value.
        /// </summary>
        public int EnableTick
        {
            get { return _EnableTick; }
            set
            {
                if (_EnableTick == value)
                    return;

                _EnableTick = value;
                this.Notify("EnableTick");
                this.Notify("TickVisibility");
            }
        }

        public int Tick
        {
            get { return _Tick; }
            set
            {
                if (_Tick == value)
                    return;

                _Tick = value;
                this.Notify("Tick");
            }
        }


        /// <summary>
        /// Visible only when EnableTick is exactly 1; any other value gives Hidden, which keeps the
        /// space in the layout. Writes are ignored.
        /// </summary>
        public Visibility TickVisibility
        {
            get { if (this.EnableTick == 1)return Visibility.Visible; else return Visibility.Hidden; }
            set { }
        }

        #region Visibility
        /// <summary>
        /// Visible when list_orderType holds 100, otherwise Collapsed; writes are ignored, so
        /// updates reach bindings only through SetOrderTypeVisibility. The next five properties do
        /// the same for their own codes.
        /// </summary>
        public Visibility OrderTypeVisibility_100
        {
            get
            {
                if (list_orderType.Contains(100))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }
        public Visibility OrderTypeVisibility_10
        {
            get
            {
                if (list_orderType.Contains(10))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }
        public Visibility OrderTypeVisibility_11
        {
            get
            {
                if (list_orderType.Contains(11))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }
        public Visibility OrderTypeVisibility_22
        {
            get
            {
                if (list_orderType.Contains(22))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }
        public Visibility OrderTypeVisibility_23
        {
            get
            {
                if (list_orderType.Contains(23))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }
        public Visibility OrderTypeVisibility_101
        {
            get
            {
                if (list_orderType.Contains(101))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }

        /// <summary>
        /// Written by ChangeSettingByOrderType; notifies only when the value actually changes.
        /// </summary>
        public Visibility TimeInForceVisibility_1
        {
            get
            {
                return _TimeInForceVisibility_1;
            }
            set
            {
                if (_TimeInForceVisibility_1 == value)
                    return;

                _TimeInForceVisibility_1 = value;
                this.Notify("TimeInForceVisibility_1");
            }
        }

        public Visibility TimeInForceVisibility_2
        {
            get
            {
                return _TimeInForceVisibility_2;
            }
            set
            {
                if (_TimeInForceVisibility_2 == value)
                    return;

                _TimeInForceVisibility_2 = value;
                this.Notify("TimeInForceVisibility_2");
            }
        }

        public Visibility TimeInForceVisibility_3
        {
            get
            {
                return _TimeInForceVisibility_3;
            }
            set
            {
                if (_TimeInForceVisibility_3 == value)
                    return;

                _TimeInForceVisibility_3 = value;
                this.Notify("TimeInForceVisibility_3");
            }
        }

        #endregion Visibility
        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                if (_Enable == value)
                    return;

                _Enable = value;
                this.Notify("Enable");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private object _dataobj;
        /// <summary>
        /// Public handle that the constructor points at this object; a caller may replace it.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }
        #endregion
    }
}
