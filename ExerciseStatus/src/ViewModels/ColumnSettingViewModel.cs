/*
 * Wraps a ColumnSettingData record holding a column's name and checked flag. Change notifications
 * fire only when a value actually differs. RowTitle is a plain property and raises no
 * notification.
 */
using ExerciseStatus.Model;

namespace ExerciseStatus.ViewModels
{
    public class ColumnSettingViewModel: ViewModelBase
    {

        ColumnSettingData m_objModel = new ColumnSettingData();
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
                // Returning early on an equal value keeps bound controls from getting redundant
                // change notifications.
                if (m_objModel.Name == value) return;
                m_objModel.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool Check
        {
            get { return m_objModel.Check; }
            set
            {
                if (m_objModel.Check == value) return;
                m_objModel.Check = value;
                OnPropertyChanged("Check");
            }
        }

        public string RowTitle { get; set; }
    }
}
