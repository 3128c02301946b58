/*
 * Holds one row of the column-settings list: a column name and whether that column is shown. Each
 * setter raises PropertyChanged only when the value really changes, so a bound grid refreshes
 * without redundant events.
 */
using System.ComponentModel;

namespace OptionChains
{
    #region 栏位属性
    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Show;
        private string _Name;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name when at least one handler is
        /// attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        public ColumnData(string name, bool show)
        {
            this._Name = name;
            this._Show = show;
        }

    

        /// <summary>
        /// RowTitle always reads as an empty string and discards any value assigned to it.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        public bool Show
        {
            get { return this._Show; }
            set
            {
                if (this._Show != value)
                {
                    this._Show = value;
                    Notify("Show");
                }
            }
        }
        public string Name
        {
            get { return this._Name; }
            set
            {
                if (this._Name != value)
                {
                    this._Name = value;
                    Notify("Name");
                }
            }
        }

     

        #endregion
  
    }
}
