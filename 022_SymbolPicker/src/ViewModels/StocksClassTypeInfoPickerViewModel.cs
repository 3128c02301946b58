using CommonServiceLocator;
using Prism.Commands;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Ecoders;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.WPF.Base.ViewModels;
using SymbolPicker.Models;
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

        public StocksClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
