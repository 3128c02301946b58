/*
 * Wraps a ComboBoxData model for binding: each property reads and writes the model's field and
 * raises change notification by name only when the new value differs.
 */
using PositionModule.DataStruct;

namespace PositionModule.ViewModels
{
    public class ComboBoxDataViewModel:ViewModelBase
    {
        ComboBoxData m_objModel = new ComboBoxData();
        public string ComboBoxName { get => m_objModel.ComboBoxName;
            set
            {
                if (m_objModel.ComboBoxName == value) return;
                m_objModel.ComboBoxName = value;
                OnPropertyChanged("ComboBoxName");
            }
        }

        public string Tag
        {
            get => m_objModel.Tag;
            set
            {
                if (m_objModel.Tag == value) return;
                m_objModel.Tag = value;
                OnPropertyChanged("Tag");
            }
        }

        public PositionViewData PositionTag
        {
            get => m_objModel.PositionTag;
            set
            {
                // Casting both sides to object compares references, so a different
                // PositionViewData instance with equal content still counts as a change.
                if ((object)m_objModel.PositionTag == (object)value) return;
                m_objModel.PositionTag = value;
                OnPropertyChanged("PositionTag");
            }
        }

        public ComboBoxDataViewModel()
        {
        }
    }
}
