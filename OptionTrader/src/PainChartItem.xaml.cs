/*
 * Provides a chart item control that binds to its own PainChartItemData instance. That data holds
 * call and put amounts measured against a maximum, plus open interest and volume figures. It
 * derives three Ratio values from Max, Call and Put. Setting Max, Call or Put raises their own
 * name and also the names of every Ratio that depends on them, so bound layouts recompute without
 * callers notifying anything themselves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace OptionTrader
{
    /// <summary>
    ///PainChartItem.xaml 的互動邏輯
    /// </summary>
    public partial class PainChartItem : UserControl
    {
        /// <summary>
        /// DataContext is taken from this object once, in the constructor. Callers should update
        /// the chart by setting properties on it, because assigning a new instance to the field
        /// does not rebind the control.
        /// </summary>
        public PainChartItemData data = new PainChartItemData();
        public PainChartItem()
        {
            InitializeComponent();
            this.DataContext = data;
        }
    }

    public class PainChartItemData : INotifyPropertyChanged
    {
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        public PainChartItemData()
        {
            // Max starts at 1, so a fresh item with zero Call and Put reports a Ratio1 of 1 rather
            // than 0.
            _Max = 1;
            _Call = 0;
            _Put = 0;
            _Price = 0;
            _CallOI = 0;
            _CallVolume = 0;
            _PutOI = 0;
            _PutVolume = 0;
        }

        private decimal _Max;
        private decimal _Call;
        private decimal _Put;
        private decimal _Price;
        private Int32 _CallOI;
        private Int32 _CallVolume;
        private Int32 _PutOI;
        private Int32 _PutVolume;

        public decimal Max
        {
            get
            {
                return _Max;
            }
            set
            {
                if (_Max == value) return;
                _Max = value;
                Notify("Max");
                // Ratio1 depends on Max, so it is re-announced here.
                Notify("Ratio1");
            }
        }

        public decimal Call
        {
            get
            {
                return _Call;
            }
            set
            {
                if (_Call == value) return;
                _Call = value;
                Notify("Call");
                // Call feeds both Ratio1 (the remainder) and Ratio2 (a mirror of Call).
                Notify("Ratio1");
                Notify("Ratio2");
            }
        }

        public decimal Put
        {
            get
            {
                return _Put;
            }
            set
            {
                if (_Put == value) return;
                _Put = value;
                Notify("Put");
                // Put feeds Ratio1 and its mirror, Ratio3.
                Notify("Ratio1");
                Notify("Ratio3");
            }
        }

        public decimal Price
        {
            get
            {
                return _Price;
            }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }

        public Int32 CallOI
        {
            get
            {
                return _CallOI;
            }
            set
            {
                if (_CallOI == value) return;
                _CallOI = value;
                Notify("CallOI");
            }
        }

        public Int32 CallVolume
        {
            get
            {
                return _CallVolume;
            }
            set
            {
                if (_CallVolume == value) return;
                _CallVolume = value;
                Notify("CallVolume");
            }
        }

        public Int32 PutOI
        {
            get
            {
                return _PutOI;
            }
            set
            {
                if (_PutOI == value) return;
                _PutOI = value;
                Notify("PutOI");
            }
        }

        public Int32 PutVolume
        {
            get
            {
                return _PutVolume;
            }
            set
            {
                if (_PutVolume == value) return;
                _PutVolume = value;
                Notify("PutVolume");
            }
        }

        public decimal Ratio1
        {
            get
            {
                // This is the part of Max left after Call and Put, clamped at zero. With Max 100,
                // Call 30 and Put 50 it returns 20, and the three ratios sum to Max. With Call 60
                // and Put 50 the sum exceeds Max, so it returns 0 and only Call and Put remain.
                if (Max >= Call + Put) return Max - Call - Put;
                else return 0;
            }
        }

        public decimal Ratio2
        {
            get
            {
                // Mirrors Call under a Ratio name; its change events come from the Call setter.
                return Call;
            }
        }

        public decimal Ratio3
        {
            get
            {
                return Put;
            }
        }
    }
}
