/*
 * Holds a list of account-name entries for a risk group selector, plus the selected entry as a
 * plain model object.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using StrategyPositionModule.Model;
using I4Framework;
using System.Windows;

namespace StrategyPositionModule.ViewModels
{
    /// <summary>
    /// ViewModel 风险组
    /// </summary>
    class RiskGroupViewModel : ViewModelBase
    {
       
        /// <summary>
        /// An auto-property, so setting the selection raises no change notification.
        /// </summary>
        public ComboBoxData SelectAccountName { get; set; }
        public ObservableCollection<ComboBoxDataViewModel> listComboBox
        {
            get
            {
                return this._listcombobox;
            }
            set
            {
                // The check compares references, so only assigning a different collection object
                // notifies. Items added to or removed from the current list are reported by the
                // ObservableCollection itself.
                if (this._listcombobox == value)
                {
                    return;
                }

                this._listcombobox = value;
                OnPropertyChanged("listComboBox");
            }
        }
        public ObservableCollection<ComboBoxDataViewModel> _listcombobox =  new ObservableCollection<ComboBoxDataViewModel>();
    }
}
