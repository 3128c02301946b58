using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    /// <summary>
    /// InputTextBox 模板转换器
    /// </summary>
    [ValueConversion(typeof(string), typeof(ControlTemplate))]
    class InputTextBoxTemplateConverter : IValueConverter
    {
        #region Fields

        /// <summary>
        /// loginWindowTextBoxTemplateDisabled
        /// </summary>
        private static readonly ControlTemplate loginWindowTextBoxTemplateDisabled;

        /// <summary>
        /// loginWindowTextBoxTemplateOnfocus
        /// </summary>
        private static readonly ControlTemplate loginWindowTextBoxTemplateOnfocus;

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化
        /// </summary>
        static InputTextBoxTemplateConverter()
        {
            // Without a service locator both templates stay null, and Convert then returns null,
            // which the binding treats as having no template.
            if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
            {
                IStyleManager styleManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<IStyleManager>();
                loginWindowTextBoxTemplateDisabled = styleManager.GetControlTemplate("LoginWindowTextBoxTemplateDisabled");
                loginWindowTextBoxTemplateOnfocus = styleManager.GetControlTemplate("LoginWindowTextBoxTemplateOnfocus");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 正向转换
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The value is compared as text, so "0" and the empty string pick the other
                // template while "0.0" or " " do not.
                if (value.ToString() != "0" && value.ToString() != String.Empty)
                {
                    return loginWindowTextBoxTemplateOnfocus;
                }
                else
                {
                    return loginWindowTextBoxTemplateDisabled;
                }
            }
            else
            {
                // A null value is handled the same as a nonzero value, not the same as "0".
                return loginWindowTextBoxTemplateOnfocus;
            }
        }

        /// <summary>
        /// 反向转换
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Used one-way only; a two-way binding would throw here.
            throw new NotImplementedException();
        }
        #endregion
    }
}
