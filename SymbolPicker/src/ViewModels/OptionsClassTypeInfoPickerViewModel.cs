/*
 * Picker view model limited to option symbols: it fixes SymbolType to Option and passes the symbol
 * info service to the class-type picker base.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    class OptionsClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType
        {
            get;
        } = SymbolType.Option;

        public OptionsClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
