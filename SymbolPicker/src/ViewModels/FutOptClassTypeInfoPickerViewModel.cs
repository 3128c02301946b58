using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;

namespace SymbolPicker.ViewModels
{
    class FutOptClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        /// <summary>
        /// Unknown: the picker spans the types of SymbolTypeList.
        /// </summary>
        public override SymbolType SymbolType { get; } = SymbolType.Unknown;

        /// <summary>
        /// Picks both options and futures, in that order.
        /// </summary>
        public override List<SymbolType> SymbolTypeList
        {
            get;
        } = new List<SymbolType>() { SymbolType.Option, SymbolType.Futures };

        /// <summary>Used by the view's XAML; takes the symbol info service from the locator.</summary>
        public FutOptClassTypeInfoPickerViewModel() : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<ISymbolInfoService>()) { }

        public FutOptClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
