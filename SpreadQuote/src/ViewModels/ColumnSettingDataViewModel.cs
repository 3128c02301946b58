/*
 * Exposes a ColumnSettingData to bindings, filled from the constructor, and raises PropertyChanged
 * only when a setter receives a value different from the stored one.
 */
using SpreadQuote.Models;

namespace SpreadQuote.ViewModels
{
    internal class ColumnSettingDataViewModel : ViewModelBase
    {
        private ColumnSettingData m_objModel = new ColumnSettingData();
        public ColumnSettingDataViewModel(string strName, bool bCheck)
        {
            m_objModel.Name = strName;
            m_objModel.Check = bCheck;
        }

        public string Name
        {
            get
            {
                return m_objModel.Name;
            }
            set
            {
                // An equal value returns early, so bound views are not notified of assignments
                // that change nothing.
                if (m_objModel.Name == value) return;

                m_objModel.Name = value;

                OnPropertyChanged("Name");
            }
        }

        public bool Check
        {
            get
            {
                return m_objModel.Check;
            }
            set
            {
                if (m_objModel.Check == value) return;

                m_objModel.Check = value;

                OnPropertyChanged("Check");
            }
        }
    }
}
