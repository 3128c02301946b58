/*
 * Holds one spread row for data binding: guid, name, color brush, time, selection flag, a
 * back-reference to itself and a per-symbol quantity map. Each setter returns early when the value
 * is unchanged; otherwise it stores the value and raises PropertyChanged. Renaming reaches past
 * the UI: the Name setter passes the item to Common.ModifySpreadName, which writes the new name
 * under the item's Guid section of OrderSpread.ini when that file exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace SpreadManager
{
    public class SpreadItem : INotifyPropertyChanged
    {
        private string _Guid;
        private string _Name;
        private string _Time;
        private bool _Selected;
        private object _dataObj;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public Dictionary<string, int> dict_SymbolQty = new Dictionary<string, int>();
        public SolidColorBrush _SpreadColor = Brushes.Gray;

        /// <summary>
        /// Fields are assigned directly, so building an item raises no notifications and writes
        /// nothing to the INI file. The color string is parsed by WPF's BrushConverter (a name such
        /// as "Red" or "#FFFF0000"); the as cast leaves the brush null if the result is not a
        /// SolidColorBrush.
        /// </summary>
        public SpreadItem( string guid, string name,string color,string time)
        {
            // dataObj points back at the item itself, so a binding to dataObj reaches the row's
            // own object.
            _dataObj = this;
            _Guid = guid;
            _Name = name;
            _SpreadColor = new BrushConverter().ConvertFromString(color) as SolidColorBrush;
            _Time = time;
        }

        /// <summary>
        /// Always reads as empty and discards writes.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        public string Guid
        {
            get { return this._Guid; }
            set
            {
                if (this._Guid == value) return;
                this._Guid = value;
                Notify("Guid");
            }
        }

        public string Name
        {
            get { return this._Name; }
            set
            {
                // Assigning the same name returns here, so neither a notification nor an INI write
                // happens.
                if (this._Name == value) return;
                this._Name = value;
                Notify("Name");

                // Runs after Notify, so bound views already show the new name when the file is
                // written.
                Common.ModifySpreadName(this);
            }
        }

        public string Time
        {
            get { return this._Time; }
            set
            {
                if (this._Time == value) return;
                this._Time = value;
                Notify("Time");
            }
        }

        public SolidColorBrush SpreadColor
        {
            get { return this._SpreadColor; }
            set
            {
                if (this._SpreadColor == value) return;
                this._SpreadColor = value;
                Notify("SpreadColor");
            }
        }

        public bool Selected
        {
            get { return this._Selected; }
            set
            {
                if (this._Selected == value) return;
                this._Selected = value;
                Notify("Selected");
            }
        }

        public object dataObj
        {
            get { return this._dataObj; }
            set
            {
                if (this._dataObj == value) return;
                this._dataObj = value;
                Notify("dataObj");
            }
        }
    }
}
