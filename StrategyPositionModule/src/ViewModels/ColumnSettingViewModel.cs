/*
 * Wraps one column-setting entry, a name and a checked state, for binding in a list of columns.
 * Both values live in a ColumnSettingData model. Each setter raises a change notification only
 * when the value actually differs.
 */
using StrategyPositionModule.Model;
using System.Collections.Concurrent;

namespace StrategyPositionModule.ViewModels
{
    /// <summary>
    /// ViewModel 显示的列设置
    /// </summary>
    class ColumnSettingViewModel : ViewModelBase
    {
        private ColumnSettingData m_objModel = new ColumnSettingData();

        /// <summary>
        /// Writes straight to the model, bypassing the setters, so building an entry raises no
        /// change notifications.
        /// </summary>
        public ColumnSettingViewModel(string name, bool check)
        {
            m_objModel.Name = name;
            m_objModel.Check = check;
        }

        public string Name
        {
            get { return m_objModel.Name; }
            set
            {
                if (m_objModel.Name == value)
                {
                    return;
                }

                m_objModel.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool Check
        {
            get { return m_objModel.Check; }
            set
            {
                if (m_objModel.Check == value)
                {
                    return;
                }

                m_objModel.Check = value;
                OnPropertyChanged("Check");
            }
        }
    }
}
