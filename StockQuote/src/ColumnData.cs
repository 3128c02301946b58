/*
 * Holds one column's display name and visibility flag and raises PropertyChanged when either value
 * actually changes, so a bound view can rename, show or hide that column. Both setters return
 * early on an equal value, and the constructor writes the backing fields directly, so building an
 * instance raises no events.
 */
using System.ComponentModel;

namespace StockQuote
{
    public class ColumnData : INotifyPropertyChanged
    {
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Visible
        private bool _Visible;
        /// <summary>
        /// 是否顯示此欄位
        /// </summary>
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible == value)
                {
                    return;
                }

                _Visible = value;
                Notify("Visible");
            }
        }
        #endregion

        #region Name

        private string _Name;
        /// <summary>
        /// 欄位名稱
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                {
                    return;
                }

                _Name = value;
                Notify("Name");
            }
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged with the given property name. With no subscriber attached, the
        /// call does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="strName">欄位名稱</param>
        /// <param name="bVisible">是否顯示此欄位</param>
        public ColumnData(string strName, bool bVisible)
        {
            _Name = strName;
            _Visible = bVisible;
        }
    }
}
