/*
 * Holds two flags, IsShowOpen and IsShowClose, that a view can bind to and toggle. Each setter
 * writes the value through to a CheckBoxData model and raises a change notification named after
 * the property.
 */
using System.Collections.Concurrent;
using StrategyPositionModule.Model;
using I4Framework;
using System.Windows;

namespace StrategyPositionModule.ViewModels
{
    /// <summary>
    /// ViewModel 显示的列设置--- 开平仓
    /// </summary>
    public class CheckboxViewModel : ViewModelBase
    {
        private CheckBoxData m_objModel = new CheckBoxData();
       
        public CheckboxViewModel()
        {
        }

        public bool IsShowOpen
        {
            get { return m_objModel.IsShowOpen; }
            set
            {
                // An unchanged value returns early, so setting the same state again raises no
                // change notification.
                if (m_objModel.IsShowOpen == value)
                {
                    return;
                }

                m_objModel.IsShowOpen = value;
                OnPropertyChanged("IsShowOpen");
            }
        }

        public bool IsShowClose
        {
            get { return m_objModel.IsShowClose; }
            set
            {
                if (m_objModel.IsShowClose == value)
                {
                    return;
                }

                m_objModel.IsShowClose = value;
                OnPropertyChanged("IsShowClose");
            }
        }

    }
}
