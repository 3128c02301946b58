/*
 * A class-type picker fixed to futures: SymbolType is overridden to Futures, and the symbol info
 * service reaches the base constructor either directly or, for the parameterless constructor, from
 * the service locator.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;

namespace SymbolPicker.ViewModels
{
    class FuturesClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType { get; } = SymbolType.Futures;
        /// <summary>Used by the view's XAML; takes the symbol info service from the locator.</summary>
        public FuturesClassTypeInfoPickerViewModel() : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<ISymbolInfoService>()) { }

        public FuturesClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService)
            : base(symbolInfoService)
        {
        }
    }
}
