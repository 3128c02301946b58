/*
 * Shows a second product selector window. On creation it resolves the quote service through the
 * service locator, asks it for symbol classifications with "PROFOLIO" and empty filters, and
 * applies the dark style when the app is configured for it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CommonServiceLocator;
using I4Framework;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace WidgetsContainer
{
    /// <summary>
    /// ProductSelectorWindow2.xaml 的互動邏輯
    /// </summary>
    public partial class ProductSelectorWindow2 : Window
    {
        /// <summary>
        /// The field is static, so each new window overwrites the service that every instance sees.
        /// </summary>
        public static IQuoteService _quoteService;
        public ProductSelectorWindow2()
        {
            InitializeComponent();
            _quoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            if (_quoteService != null)
            {
                _quoteService.GetSymbolClassifications("PROFOLIO", "", "", "", "");
            }

            // DarkTheme Refactor
            if (string.Concat(Func.GetAppCommonProperty("AppExtendedResources", "")) == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }
    }
}
