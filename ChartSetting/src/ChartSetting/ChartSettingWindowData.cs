/*
 * View model for the chart setting window. It holds the template list and its selection, the
 * visibility of the save dialog, and three selection lists for exchange, security and product.
 * Every setter raises PropertyChanged only when the value actually changes. Picking an exchange,
 * or an exchange together with a security, looks up the chosen entries in MainControl's lists. It
 * then calls MainControl.GetSymbolClassifications with "SYMSELECT" and those entries as filters.
 * All indexes start at -1.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ChartSetting
{
    public class ChartSettingWindowData : INotifyPropertyChanged
    {
        //------------------------------------
        public void DoNotify(string propName)
        {
            Notify(propName);
        }
        //------------------------------------
        private ObservableCollection<string> _TemplateList = new ObservableCollection<string>();
        /// <summary>
        /// -1 is the index a WPF selector uses to mean no selection, so nothing is selected until a
        /// value is assigned.
        /// </summary>
        private int _TemplateIndex = -1;
        private string _TemplateName ;
        //-------------------------------------------
        private Visibility _SaveDialogVisibility = Visibility.Collapsed;
        //-------------------------------------------
        //-------------------------------------------
        private ObservableCollection<string> _ExchangeList  = new ObservableCollection<string>();
        private int _ExchangeIndex = -1;

        private ObservableCollection<string> _SecurityList = new ObservableCollection<string>();
        private int _SecurityIndex = -1;

        private ObservableCollection<string> _ProductList = new ObservableCollection<string>();
        private int _ProductIndex = -1;
        //-------------------------------------------
        //Constructor
        public ChartSettingWindowData()
        {
        }
        //-------------------------------------------
        public ObservableCollection<string> TemplateList
        {
            set
            {
                // Compares references, so assigning the same collection instance raises nothing;
                // adds and removes inside the collection are reported by ObservableCollection
                // itself.
                if (_TemplateList != value)
                {
                    _TemplateList = value;
                    Notify("TemplateList");
                }
            }
            get { return _TemplateList; }
        }
        public int TemplateIndex
        {
            get { return _TemplateIndex; }
            set 
            {
                if (_TemplateIndex != value)
                {
                    _TemplateIndex = value;
                    Notify("TemplateIndex");
                }
            }
        }
        public string TemplateName
        {
            get { return _TemplateName; }
            set
            {
                if (_TemplateName != value)
                {
                    _TemplateName = value;
                    Notify("TemplateName");
                }
            }
        }
        //-------------------------------------------
        public Visibility SaveDialogVisibility
        {
            get { return _SaveDialogVisibility; }
            set
            {
                if (_SaveDialogVisibility != value)
                {
                    _SaveDialogVisibility = value;
                    Notify("SaveDialogVisibility");
                }
            }
        }
        //-------------------------------------------
        //-------------------------------------------
        //-------------------------------------------
        public ObservableCollection<string> ExchangeList { get { return _ExchangeList; } set { if (_ExchangeList != value) { _ExchangeList = value; Notify("ExchangeList"); } } }
        /// <summary>
        /// The index is applied to MainControl.list_exchange, not to ExchangeList. For example,
        /// setting 2 first notifies "ExchangeIndex", then reads list_exchange[2] and requests
        /// classifications filtered by that exchange alone, with the other four filters empty.
        /// Setting -1 only notifies and requests nothing.
        /// </summary>
        public int ExchangeIndex { get { return _ExchangeIndex; } set { if (_ExchangeIndex != value) { _ExchangeIndex = value; Notify("ExchangeIndex"); if (_ExchangeIndex >= 0) { string ex = MainControl.list_exchange[_ExchangeIndex]; MainControl.GetSymbolClassifications("SYMSELECT", ex, "", "", "", ""); } } } }
        //-------------------------------------------
        public ObservableCollection<string> SecurityList { get { return _SecurityList; } set { if (_SecurityList != value) { _SecurityList = value; Notify("SecurityList"); } } }
        /// <summary>
        /// The request runs only when both the exchange and security indexes are 0 or more, and it
        /// passes both selected strings with the last three filters empty. Changing ExchangeIndex
        /// does not reset SecurityIndex.
        /// </summary>
        public int SecurityIndex { get { return _SecurityIndex; } set { if (_SecurityIndex != value) { _SecurityIndex = value; Notify("SecurityIndex"); if ((_ExchangeIndex >= 0) && (_SecurityIndex >= 0)) { string ex = MainControl.list_exchange[_ExchangeIndex]; string se = MainControl.list_security[_SecurityIndex]; MainControl.GetSymbolClassifications("SYMSELECT", ex, se, "", "", ""); } } } }
        //-------------------------------------------
        public ObservableCollection<string> ProductList { get { return _ProductList; } set { if (_ProductList != value) { _ProductList = value; Notify("ProductList"); } } }
        /// <summary>
        /// Unlike the exchange and security indexes, a product selection only raises its
        /// notification and triggers no further lookup.
        /// </summary>
        public int ProductIndex { get { return _ProductIndex; } set { if (_ProductIndex != value) { _ProductIndex = value; Notify("ProductIndex"); } } }
        //-------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check avoids invoking the event when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
