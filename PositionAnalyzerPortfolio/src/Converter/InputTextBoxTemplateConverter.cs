/*
 * Picks a text box control template from a bound value. "0" or an empty string selects the
 * disabled template, and anything else, including null, selects the on-focus one. Both templates
 * are fetched once from the style manager when the class is first used.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

using CommonServiceLocator;

using Puzzle.Predefine.Interfaces.Infrastructure.Style;

namespace PositionAnalyzerPortfolio.Converter;

[ValueConversion(typeof(string), typeof(ControlTemplate))]
internal class InputTextBoxTemplateConverter : IValueConverter
{
    /// <summary>
    /// Both stay null when no service locator provider is set at type initialization, and Convert
    /// then returns null.
    /// </summary>
    private static readonly ControlTemplate loginWindowTextBoxTemplateDisabled;
    private static readonly ControlTemplate loginWindowTextBoxTemplateOnfocus;

    static InputTextBoxTemplateConverter()
    {
        if (ServiceLocator.IsLocationProviderSet)
        {
            IStyleManager styleManager = ServiceLocator.Current.GetInstance<IStyleManager>();
            loginWindowTextBoxTemplateDisabled = styleManager.GetControlTemplate("LoginWindowTextBoxTemplateDisabled");
            loginWindowTextBoxTemplateOnfocus = styleManager.GetControlTemplate("LoginWindowTextBoxTemplateOnfocus");
        }
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null)
        {
            if (value.ToString() == "0" || value.ToString() == string.Empty)
            {
                return loginWindowTextBoxTemplateDisabled;
            }
            else
            {
                return loginWindowTextBoxTemplateOnfocus;
            }
        }

        return loginWindowTextBoxTemplateOnfocus;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Bindings using this converter must be one-way, since converting back throws.
        throw new NotImplementedException();
    }
}
