using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// The product selector window's picker: the exchanges (filtered by symbol type), the symbols
    /// of ClassInfo sorted by Symbol, and the symbols the user selected (a list, or null when none).
    /// </summary>
    class SymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        public ObservableCollection<ExchangeInfo> ExchangeItemsSource { get; } = new ObservableCollection<ExchangeInfo>();
        public List<SymbolInfoBase> SelectedSymbolInfos { get; set; } = new List<SymbolInfoBase>();

        /// <summary>Lists the exchanges of the given symbol types (all when none is given), sorted by code.</summary>
        public void FilterExchangeInfos(List<SymbolType> symbolTypes)
        {
            ExchangeItemsSource.Clear();
            ExchangeItemsSource.AddRange((symbolInfoService.GetAllExchangeInfos() ?? new List<ExchangeInfo>())
                .Where(e => symbolTypes == null || symbolTypes.Count == 0 || symbolTypes.Contains(e.SymbolType)).OrderBy(e => e.Code));
        }

        public override object GetAllSymbol()
        {
            return this.ItemsSource.ToList();
        }

        public override object GetSelected()
        {
            return SelectedSymbolInfos.Count > 0 ? SelectedSymbolInfos.ToList() : null;
        }

        protected override void InitializeItemsSource()
        {
            this.ItemsSource.Clear();
            if (this.ClassInfo == null)
                return;
            List<SymbolInfoBase> sortList = this.ClassInfo.SymbolInfoDictionary.Values.ToList();
            sortList.Sort(new SymbolComparer());
            this.ItemsSource.AddRange(sortList);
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
