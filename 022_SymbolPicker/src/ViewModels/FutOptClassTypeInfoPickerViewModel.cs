using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;

namespace SymbolPicker.ViewModels
{
    class FutOptClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        /// <summary>
        /// Picks both options and futures, in that order.
        /// </summary>
        public override List<SymbolType> SymbolTypeList
        {
            get;
        } = new List<SymbolType>() { SymbolType.Option, SymbolType.Futures };

        public FutOptClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
