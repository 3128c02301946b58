/*
 * Bindable wrapper around one ComboBoxData month entry; each setter writes through to the model
 * and notifies only on a real change. EditSpread fills Month with the shortened, possibly labelled
 * text and RealMonth with the month string as given.
 */
using SpreadQuote.Models;

namespace SpreadQuote.ViewModels
{
    public class ComboBoxDataViewModel : ViewModelBase
    {
        private ComboBoxData m_objModel = new ComboBoxData();
        public string Month
        {
            get
            {
                return m_objModel.Month;
            }
            set
            {
                if (m_objModel.Month == value) return;

                m_objModel.Month = value;

                OnPropertyChanged("Month");
            }
        }

        public string RealMonth
        {
            get
            {
                return m_objModel.RealMonth;
            }
            set
            {
                if (m_objModel.RealMonth == value) return;

                m_objModel.RealMonth = value;

                OnPropertyChanged("RealMonth");
            }
        }
    }
}
