/*
 * Holds three integer counters for data binding; each setter stores a changed value and then
 * reports it through PropertyChanged under the property's own name, so bound views refresh only on
 * real changes.
 */
using System.ComponentModel;
namespace APPManager
{
    public class FloatingModeData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region 通知中心
        /// <summary>
        /// 触发唯一通知的属性
        /// </summary>
        protected void Notify(string propName)
        {
            // With no subscriber the event is null, so nothing is raised.
            if (this.PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// All three counters start at zero and change only through their property setters, which
        /// keeps every change announced.
        /// </summary>
        private int _OrderCount = 0;
        private int _FillCount = 0;
        private int _WashCount = 0;
        #endregion

        #region 绑定属性

        /// <summary>
        /// 获取或設置_OrderCount中存储的값
        /// </summary>
        public int OrderCount
        {
            get
            {
                return _OrderCount;
            }
            set
            {
                // Assigning the current value returns early: setting OrderCount to 5 twice raises
                // one notification, not two.
                if (_OrderCount == value)
                    return;
                _OrderCount = value;
                this.Notify("OrderCount");
            }
        }
        /// <summary>
        /// 获取或設置_FillCount中存储的값
        /// </summary>
        public int FillCount
        {
            get
            {
                return _FillCount;
            }
            set
            {
                if (_FillCount == value)
                    return;
                _FillCount = value;
                this.Notify("FillCount");
            }
        }
        /// <summary>
        /// 获取或設置_WashCount中存储的값
        /// </summary>
        public int WashCount
        {
            get
            {
                return _WashCount;
            }
            set
            {
                if (_WashCount == value)
                    return;
                _WashCount = value;
                // The name passed to Notify must match the property name exactly, or bindings on
                // WashCount will not refresh.
                this.Notify("WashCount");
            }
        }
        #endregion
    }
}
