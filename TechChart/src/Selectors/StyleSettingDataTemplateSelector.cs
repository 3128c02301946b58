using System.Windows;
using System.Windows.Controls;
using TechChart.Models;

namespace TechChart.Selectors
{
    /// <summary>
    /// Picks the data template for a style-setting item by its model type, from four templates
    /// assigned through properties.
    /// </summary>
    public class StyleSettingDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ColorSettingTemplate { get; set; }

        public DataTemplate ValueSettingTemplate { get; set; }

        public DataTemplate ThicknessSettingTemplate { get; set; }

        public DataTemplate NumComboBoxSettingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Checks run in order and the first match wins; any other item, including null, gets
            // ValueSettingTemplate.
            if(item is ColorSettingModel)
            {
                return ColorSettingTemplate;
            }
            else if(item is ThicknessSettingModel)
            {
                return ThicknessSettingTemplate;
            }
            else if(item is NumComboBoxSettingModel)
            {
                return NumComboBoxSettingTemplate;
            }
            else
            {
                return ValueSettingTemplate;
            }
        }
    }
}
