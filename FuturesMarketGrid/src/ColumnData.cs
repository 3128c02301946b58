/*
 * Holds a column's name and visibility flag and raises PropertyChanged when either one actually
 * changes, so bound UI can refresh. The constructor sets both fields directly, so no events fire
 * during construction.
 */
using System.ComponentModel;

namespace FuturesMarketGrid
{
    public class ColumnData : INotifyPropertyChanged
    {
        #region Field

        private bool _bVisible;

        #endregion

        #region Event

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Method

        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed; with none attached the call
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public ColumnData(string name, bool bVisible)
        {
            _Name = name;
            _bVisible = bVisible;
        }
        #endregion

        #region Property

        public bool BVisible
        {
            get { return _bVisible; }
            set 
            { 
                // Assigning the current value returns early, so no notification fires and bindings
                // are not refreshed needlessly.
                if (_bVisible == value) return;
                _bVisible = value;
                Notify("BVisible"); 
            }
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set 
            {
                if(_Name == value) return;
                _Name = value; 
                Notify("Name"); 
            }
        }

        #endregion

    }
}
