/*
 * A single setting row used by the monitor panels: a label plus an alert value (TPrice), a second
 * value (DPrice), two flags (TC, SC) and two colours. Each setter ignores an unchanged value,
 * raises PropertyChanged for the markup bindings and, once a view model is attached, pushes the
 * row's full current state to it. MonitorType picks the view model method: 0 calls
 * ChangeTotalMonitorSetting with five values and 1 calls ChangeClassifiMonitorSetting with seven.
 * Claaifi tells the view model which setting the row stands for.
 */
using PositionTracker.ViewModels;
using System.ComponentModel;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace PositionTracker
{
    /// <summary>
    /// Interaction logic for MonitorControl.xaml
    /// </summary>
    public partial class MonitorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Left null until the owning panel assigns it; while null every setter only stores the
        /// value and notifies bindings.
        /// </summary>
        public PositionTrackerViewModel viewModel;
        /// <summary>
        /// Sent with every setting-change call; Non is the default until the owning panel assigns a
        /// classification.
        /// </summary>
        public TotalMonitorClassification Claaifi = TotalMonitorClassification.Non;
        /// <summary>
        /// Any value other than 0 or 1 makes the setters notify bindings but call neither view
        /// model method.
        /// </summary>
        public int MonitorType = 0;
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there is a subscriber.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private decimal _TPrice;
        /// <summary>
        /// Typical setter: an equal value returns early, so no notification and no view model call
        /// happen; otherwise the value is stored, bindings are notified, then the whole row is
        /// forwarded.
        /// </summary>
        public decimal TPrice
        {
            get { return _TPrice; }
            set
            {
                if (_TPrice == value)
                    return;
                _TPrice = value;
                this.Notify("TPrice");
                if (this.viewModel != null)
                {
                    switch (this.MonitorType)
                    {
                        case 0:
                            // The five-argument call leaves out DPrice and DownColor, so for
                            // MonitorType 0 those two values never reach the view model.
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, 
                                this.SC, this.DPrice,this.DownColor);
                            break;
                    }
                }
            }
        }
        private decimal _DPrice;
        /// <summary>
        /// Forwarded only for MonitorType 1; for MonitorType 0 a change updates this control and
        /// its bindings only.
        /// </summary>
        public decimal DPrice
        {
            get { return _DPrice; }
            set
            {
                if (_DPrice == value)
                    return;
                _DPrice = value;
                this.Notify("DPrice");
                if (this.viewModel != null && this.MonitorType == 1)
                {
                    this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor,
                        this.SC, this.DPrice, this.DownColor);
                }
            }
        }
        private bool _TC = false;
        public bool TC
        {
            get { return _TC; }
            set
            {
                if (_TC == value)
                    return;
                _TC = value;
                this.Notify("TC");
                if (this.viewModel != null)
                {
                    switch (this.MonitorType)
                    {
                        case 0:
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor,
                                this.SC, this.DPrice, this.DownColor);
                            break;
                    }
                }
            }
        }
        private bool _SC = false;
        public bool SC
        {
            get { return _SC; }
            set
            {
                if (_SC == value)
                    return;
                _SC = value;
                this.Notify("SC");
                if (this.viewModel != null)
                {
                    switch (this.MonitorType)
                    {
                        case 0:
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor,
                                this.SC, this.DPrice, this.DownColor);
                            break;
                    }
                }
            }
        }
        private string _ParaContent = "";
        /// <summary>
        /// Label text only: it notifies bindings but never calls the view model.
        /// </summary>
        public string ParaContent
        {
            get { return _ParaContent; }
            set
            {
                if (_ParaContent == value)
                    return;
                _ParaContent = value;
                this.Notify("ParaContent");
            }
        }
        /// <summary>
        /// Both colours start as red, so a restored red value matches the current one and fires no
        /// change call.
        /// </summary>
        private Color _SelectColor = Colors.Red;
        public Color SelectColor
        {
            get { return _SelectColor; }
            set
            {
                if (_SelectColor == value)
                    return;
                _SelectColor = value;
                this.Notify("SelectColor");
                if (this.viewModel != null)
                {
                    switch (this.MonitorType)
                    {
                        case 0:
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor,
                              this.SC, this.DPrice, this.DownColor);
                            break;
                    }
                }
            }
        }
        private Color _DownColor = Colors.Red;
        public Color DownColor
        {
            get { return _DownColor; }
            set
            {
                if (_DownColor == value)
                    return;
                _DownColor = value;
                this.Notify("DownColor");
                if (this.viewModel != null && this.MonitorType == 1)
                {
                    this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor,
                        this.SC, this.DPrice, this.DownColor);
                }
            }
        }
        #endregion
        public MonitorControl()
        {
            InitializeComponent();
            // Binds the markup to this control's own properties; Notify is what refreshes those
            // bindings.
            this.DataContext = this;
            // The colour picker's choices come from ColorTemplate and are filled in after
            // InitializeComponent has created colorPicker.
            this.colorPicker.AvailableColors = ColorTemplate.GetAvailableColorList();
            this.colorPicker.StandardColors = ColorTemplate.GetStandardColorList();
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            var color = new SolidColorBrush(this.colorPicker.SelectedColor.Value);
        }

    }
}
