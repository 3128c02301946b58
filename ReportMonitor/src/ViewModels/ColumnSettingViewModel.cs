/*
 * Wraps a ColumnSettingData model so a column's name and checked state can be bound. Each setter
 * writes through to the model and calls OnPropertyChanged only when the value actually differs.
 */
using ReportMonitor.Models;

namespace ReportMonitor.ViewModels
{
    class ColumnSettingViewModel : ViewModelBase
    {
        public string Name
        {
            get
            {
                return this.m_objModel.Name;
            }
            set
            {
                if (this.m_objModel.Name == value)
                    return;
                this.m_objModel.Name = value;
                this.OnPropertyChanged("Name");
            }
        }
        public bool Check
        {
            get
            {
                return this.m_objModel.Check;
            }
            set
            {
                if (this.m_objModel.Check == value)
                    return;
                this.m_objModel.Check = value;
                this.OnPropertyChanged("Check");
            }
        }

        ColumnSettingData m_objModel = new ColumnSettingData();
        public ColumnSettingViewModel(string name, bool check)
        {
            // The constructor writes the model fields directly rather than through the setters, so
            // building an instance raises no change notifications.
            this.m_objModel.Name = name;
            this.m_objModel.Check = check;
        }
    }
}
