/*
 * Wraps one ComboBoxData model so a bound view can use its ComboBoxItem text. Reads pass straight
 * through to the model. Writes update the model and raise a change notification through the base
 * class only when the text actually differs.
 */
namespace OptionLottery.ViewModels
{
    #region Using Directives
    using OptionLottery.Models;   
    #endregion

    /// <summary>
    /// ComboBoxDataViewModel
    /// </summary>
    public class ComboBoxDataViewModel : ViewModelBase
    {
        #region property

        /// <summary>
        /// ComboBoxItem
        /// </summary>
        public string ComboBoxItem
        {
            get
            {
                return m_objModel.ComboBoxItem;
            }
            set
            {
                // Equal strings, including both null, return here, so a no-op assignment raises no
                // notification.
                if (m_objModel.ComboBoxItem == value)
                {
                    return;
                }

                m_objModel.ComboBoxItem = value;
                OnPropertyChanged("ComboBoxItem");
            }
        }


        /// <summary>
        /// m_objModel
        /// </summary>
        ComboBoxData m_objModel = new OptionLottery.Models.ComboBoxData();


        #endregion

        #region public

        /// <summary>
        /// default Constructor
        /// </summary>
        public ComboBoxDataViewModel()
        {
        }

        #endregion

    }
}
