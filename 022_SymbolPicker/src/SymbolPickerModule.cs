using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;

namespace SymbolPicker
{
    /// <summary>
    /// The pickers' module: the quote service they share, and the exchanges the user has expanded in
    /// the option, futures and stock class trees (kept while the workspace runs, so a picker opens
    /// with the same exchanges expanded).
    /// </summary>
    public class SymbolPickerModule : IModule
    {
        public static IQuoteService QuoteService { get; private set; }
        public static List<string> ListExchandedExchangeCode_OPT { get; } = new List<string>();
        public static List<string> ListExchandedExchangeCode_FUT { get; } = new List<string>();
        public static List<string> ListExchandedExchangeCode_STK { get; } = new List<string>();

        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (QuoteService == null)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
