/*
 * Holds one column's name and shown flag as a bindable item. The constructor sets both fields
 * without raising events, and later changes through Name or Show raise PropertyChanged only when
 * the value really differs.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace DeltaSpiritLevel
{
    /// <summary>
    /// ColumnSelect
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        #region protected member

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void Notify(string propName)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        #region member

        private bool _Show;
        private String _Name;


        public ColumnData(String name, bool show)
        {
            _Name = name; _Show = show;
        }

        public String RowTitle
        {
            get
            {
                // Always an empty string, and the setter discards whatever is assigned.
                return "";
            }
            set // not in use, however IReport requires it
            {
            }
        }
        public bool Show
        {
            get { return _Show; }
            set
            {
                // An equal value returns early, so re-assigning the same flag raises no event.
                if (_Show == value) return;
                _Show = value;
                Notify("Show");
            }
        }
        public String Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value) return;
                _Name = value;
                Notify("Name");
            }
        }
        #endregion
    }
}
