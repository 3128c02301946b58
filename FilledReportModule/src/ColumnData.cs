/*
 * Holds one row of the column-settings list, a column name and whether it is checked. Each setter
 * raises PropertyChanged only when the value really changes, so a bound grid row and checkbox stay
 * in step with it. The constructor writes the fields directly, so building a row raises no event.
 */
namespace FilledReportModule
{
    using System.ComponentModel;

    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Check;
        private string _Name;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public ColumnData(string name, bool call)
        {
            this._Name = name;
            this._Check = call;
        }

        public string RowTitle { get { return ""; } set { } }

        public bool Check
        {
            get { return _Check; }
            set
            {
                // Returning on an equal value keeps a repeated set, such as select-all over rows
                // already checked, from raising change events.
                if (_Check == value)
                    return;
                _Check = value;
                Notify("Check");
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
                Notify("Name");
            }
        }
    }
}
