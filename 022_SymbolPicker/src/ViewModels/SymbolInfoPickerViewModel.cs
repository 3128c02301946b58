using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Returns null for both all symbols and selection, and loading adds nothing, so ItemsSource
    /// always stays empty.
    /// </summary>
    class SymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        public override object GetAllSymbol()
        {
            return null;
        }

        public override object GetSelected()
        {
            return null;
        }

        protected override void InitializeItemsSource()
        {
            
        }

        protected override void OnSymbolInfoUpdate()
        {
            this.InitializeItemsSource();
        }

        public ObservableCollection<SymbolInfoBase> ItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();
        private readonly object uiThreadLockObject = new object();

        public SymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService)
            :base(symbolInfoService)
        {
            // Same lock pattern as the other pickers, so bindings accept updates from worker
            // threads.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this.ItemsSource, uiThreadLockObject);  // 多线程更新UI对象
        }

        public override void ShowMonthItem()
        {
            // do nothing
            return;
        }
    }
}
