using CommonServiceLocator;
using Prism.Commands;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Windows;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// 股票商品选择器ViewModel
    /// </summary>
    class StocksClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        /// <summary>
        /// Fixed to Stocks, so the base class takes the single-type path and SymbolTypeList stays
        /// unused.
        /// </summary>
        public override SymbolType SymbolType { get; } = SymbolType.Stocks;

        /// <summary>Used by the view's XAML; takes the symbol info service from the locator.</summary>
        public StocksClassTypeInfoPickerViewModel() : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<ISymbolInfoService>()) { }

        public StocksClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
