/*
 * Holds the bindable state of the spread selector: the chosen spread GUID, a symbol, a mask
 * visibility, the list of combo box items and the selected index. Each setter goes through
 * SetProperty, so bound views are notified only when a value actually changes.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SpreadSelector.ViewModels
{
    public class SpreadSelectorControlViewModel:BindableBase
    {
        private string _SpreadGuid;

        public string SpreadGuid
        {
            get { return _SpreadGuid; }
            set { SetProperty(ref _SpreadGuid, value); }
        }

        private string _Symbol;

        public string Symbol
        {
            get { return _Symbol; }
            set { SetProperty(ref _Symbol, value); }
        }

        private Visibility _WasterMaskVisibility;

        public Visibility WasterMaskVisibility
        {
            get { return _WasterMaskVisibility; }
            set { SetProperty(ref _WasterMaskVisibility, value); }
        }

        private ObservableCollection<ComboBoxItem> _ListSpread = new ObservableCollection<ComboBoxItem>();

        public ObservableCollection<ComboBoxItem> ListSpread
        {
            get { return _ListSpread; }
            set { if(_ListSpread==value)
                {
                    return;
                }
                SetProperty(ref _ListSpread, value); }
        }

        /// <summary>
        /// Starts at -1 so that nothing is selected until a reload finds a section matching the
        /// remembered GUID.
        /// </summary>
        private int _SelectedSpreadIndex = -1;
        readonly object uiThreadLockObject1 = new object();



        public int SelectedSpreadIndex
        {
            get { return _SelectedSpreadIndex; }
            set
            {
                if(_SelectedSpreadIndex==value)
                {
                    return;
                }
                SetProperty(ref _SelectedSpreadIndex, value);
            }
        }

        public SpreadSelectorControlViewModel()
        {
          // Registers the lock with WPF so that ListSpread can be changed off the UI thread while
          // bound views read it under the same lock.
          BindingOperations.EnableCollectionSynchronization(ListSpread, uiThreadLockObject1);
        }

    }
}
