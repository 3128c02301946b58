/*
 * Picks the parameter panel template by chart type: CC_Chart items get CCTemplate, IVChart items
 * get IVTemplate, and anything else gets null, so this selector chooses no template for it.
 */
using System.Windows;
using System.Windows.Controls;
using VolatilityTrend2.Charts;

namespace VolatilityTrend2.Converters
{
    public class ParamTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CCTemplate { get; set; }
        public DataTemplate IVTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is CC_Chart)
            {
                return CCTemplate;
            }

            if (item is IVChart)
            {
                return IVTemplate;
            }

            return null;
        }
    }
}
