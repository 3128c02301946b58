/*
 * Holds order-box settings (stop and OCO ratios, trailing-stop points, and on/off switches for
 * OCO, trailing and chase) as bindable state. Setters store a changed value and raise
 * PropertyChanged. The switch and type setters also notify read-only Visibility properties, so the
 * view shows or collapses the related controls. Those visibilities are computed on each read from
 * EnableOCO, EnableTrailing and TrailingType.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace FlashOrderBox.DataModels
{
    public class OrderSettingViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call here passes the property name explicitly. A misspelt name leaves the matching
        /// binding stale.
        /// </summary>
        protected void Notify([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// 強制平倉比例
        /// </summary>
        private string _Stop = "";

        /// <summary>
        /// OCO預約比例
        /// </summary>
        private string _OCO = "";

        /// <summary>
        /// 移動停損點數
        /// </summary>
        private string _Trailing = "";

        /// <summary>
        /// 啟動 OCO 功能
        /// </summary>
        private bool _EnableOCO = false;

        /// <summary>
        /// 啟動 移動停損 功能
        /// </summary>
        private bool _EnableTrailing = false;

        /// <summary>
        /// 啟動追價功能
        /// </summary>
        private bool _EnableChase = false;

        /// <summary>
        /// 停損類型 (0:停損 1:停損限價(預設) 2:停損和停損限價)
        /// </summary>
        private int _TrailingType = 1;

        public OrderSettingViewModel()
        {
        }

        /// <summary>
        /// 強制平倉比例
        /// </summary>
        public string Stop
        {
            get { return this._Stop; }
            // Stop, OCO and Trailing are kept as raw text with no parsing or range check. Any
            // conversion happens wherever they are read.
            set
            {
                if (this._Stop == value)
                    return;
                this._Stop = value;
                this.Notify("Stop");
            }
        }

        /// <summary>
        /// OCO預約比例
        /// </summary>
        public string OCO
        {
            get { return this._OCO; }
            set
            {
                if (this._OCO == value)
                    return;
                this._OCO = value;
                this.Notify("OCO");
            }
        }

        /// <summary>
        /// 移動停損點數
        /// </summary>
        public string Trailing
        {
            get { return this._Trailing; }
            set
            {
                if (this._Trailing == value)
                    return;
                this._Trailing = value;
                this.Notify("Trailing");
            }
        }

        /// <summary>
        /// 啟動 OCO 功能
        /// </summary>
        public bool EnableOCO
        {
            get { return this._EnableOCO; }
            // Also notifies GridOCOVisibility, whose value depends on this flag.
            set
            {
                if (this._EnableOCO == value)
                    return;
                this._EnableOCO = value;
                this.Notify("EnableOCO");
                this.Notify("GridOCOVisibility");
            }
        }

        /// <summary>
        /// 啟動 移動停損 功能
        /// </summary>
        public bool EnableTrailing
        {
            get { return this._EnableTrailing; }
            // Both trailing text visibilities depend on this flag, so both are re-announced.
            set
            {
                if (this._EnableTrailing == value)
                    return;
                this._EnableTrailing = value;
                this.Notify("EnableTrailing");
                this.Notify("TrailingLimitTextVisibility");
                this.Notify("TrailingStopTextVisibility");
            }
        }

        /// <summary>
        /// 停損類型 (0:停損 1:停損限價(預設) 2:停損和停損限價)
        /// </summary>
        public int TrailingType
        {
            get { return this._TrailingType; }
            // Values outside 0 to 2 are stored as given. In that case both trailing texts read
            // Collapsed.
            set
            {
                if (this._TrailingType == value)
                    return;
                this._TrailingType = value;
                this.Notify("TrailingType");
                this.Notify("TrailingLimitTextVisibility");
                this.Notify("TrailingStopTextVisibility");
            }
        }

        public Visibility GridOCOVisibility
        {
            get
            {
                if (EnableOCO)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }

            set { }
        }

        public Visibility TrailingLimitTextVisibility
        {
            get
            {
                // Visible only while trailing is on and the type is 1 or 2. For example, type 0
                // with trailing on collapses this text.
                if (EnableTrailing && (TrailingType == 1 || TrailingType == 2))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }

        public Visibility TrailingStopTextVisibility
        {
            get
            {
                // Visible while trailing is on and the type is 0 or 2. Type 2 therefore shows both
                // texts, and turning trailing off hides both.
                if (EnableTrailing && (TrailingType == 0 || TrailingType == 2))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set { }
        }

        /// <summary>
        /// 啟動追價功能
        /// </summary>
        public bool EnableChase
        {
            get { return _EnableChase; }
            // Raises a notification only for itself. No visibility depends on it.
            set
            {
                if (_EnableChase == value)
                    return;

                _EnableChase = value;
                Notify("EnableChase");
            }
        }
    }
}
