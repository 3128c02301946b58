/*
 * Wraps a TabItemData model so a tab's header text and hosted UserControl can be bound. It raises
 * a change notice only when a value actually changes.
 */
using OptionLottery.Models;
using System.Windows.Controls;

namespace OptionLottery.ViewModels
{
    public class TabItemViewModel : ViewModelBase
    {

        #region  宣告區

        private TabItemData m_objModel = new TabItemData();
        public string Header
        {
            get { return m_objModel.Header; }
            set
            {
                // When the same header is assigned again, nothing is raised, which avoids needless
                // refreshes of the binding.
                if (m_objModel.Header != value)
                {
                    m_objModel.Header = value;
                    OnPropertyChanged("Header");
                }
            }
        }
        public UserControl userControl
        {
            get { return m_objModel.userControl; }
            set
            {
                // This compares references, so assigning the same control instance again raises no
                // notice.
                if (m_objModel.userControl != value)
                {
                    m_objModel.userControl = value;
                    OnPropertyChanged("userControl");
                }
            }
        }



        #endregion


        /// <summary>
        /// 數值更新
        /// </summary>
        /// <param name="strTabName"></param>
        /// <param name="userControl"></param>
        public void Update(string strTabName, UserControl userControl)
        {
            // Setting through the properties, not the model, means each changed value raises its
            // own notice: first Header, then userControl.
            this.Header = strTabName;
            this.userControl = userControl;

        }



    }
}
