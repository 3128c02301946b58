/*
 * Exposes one account name from a ComboBoxData model for binding. Its setter skips equal strings
 * and raises a change notification only on a real change.
 */
using System.Collections.Concurrent;
using StrategyPositionModule.Model;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using System.Windows;

namespace StrategyPositionModule.ViewModels
{
    /// <summary>
    /// ViewModel 风险组
    /// </summary>
    public class ComboBoxDataViewModel : ViewModelBase
    {
        private ComboBoxData m_objModel = new ComboBoxData();

        public ComboBoxDataViewModel()
        {
        }

        public string AccountName
        {
            get { return m_objModel.AccountName; }
            set
            {
                if (m_objModel.AccountName == value)
                {
                    return;
                }

                m_objModel.AccountName = value;
                OnPropertyChanged("AccountName");
            }
        }
    }
}
