/*
 * Shows every IndicatorTypeEnum value in a list box built in code, and raises OnIndicatorsSelected
 * with the view and the chosen value whenever the selection moves to an indicator.
 */
using System;
using System.Windows.Controls;
using TechnologyChart.DataStruct;
using TechnologyChart.ViewModels;

namespace TechnologyChart.Views
{
    /// <summary>
    /// The indicator picker: a list of the indicator kinds; choosing one raises
    /// OnIndicatorsSelected with it.
    /// </summary>
    public class IndicatorsSelectView : UserControl
    {
        public IndicatorsSelectView()
        {
            var viewModel = new IndicatorsSelectViewModel();
            // Enum.GetValues returns the values sorted by their numeric value, which sets the list
            // order.
            foreach (IndicatorTypeEnum indicatorType in Enum.GetValues(typeof(IndicatorTypeEnum)))
            {
                viewModel.ItemsSource.Add(indicatorType);
            }

            var listBox = new ListBox { ItemsSource = viewModel.ItemsSource, MinWidth = 160 };
            listBox.SelectionChanged += (s, e) =>
            {
                // A cleared selection gives null, which fails the pattern, so no event fires.
                // Clicking the item already selected raises no SelectionChanged either.
                if (listBox.SelectedItem is IndicatorTypeEnum indicatorType)
                {
                    OnIndicatorsSelected?.Invoke(this, indicatorType);
                }
            };
            DataContext = viewModel;
            Content = listBox;
        }

        public event Action<IndicatorsSelectView, IndicatorTypeEnum> OnIndicatorsSelected;
    }
}
