/*
 * SciChart custom annotation that, when its button is clicked, sets ShowDetailInfo on the
 * ArrowAnnotationViewModel it took from its DataContext when the template was applied.
 */
using System.Windows;
using SciChart.Charting.Visuals.Annotations;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Views
{
    public partial class ArrowAnnotation : CustomAnnotation
    {
        private ArrowAnnotationViewModel _viewModel;

        public ArrowAnnotation()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            if (this.DataContext is ArrowAnnotationViewModel viewModel)
            {
                this._viewModel = viewModel;
            }
            base.OnApplyTemplate();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // If the DataContext was not that view model type when the template was applied, the
            // click does nothing.
            if (_viewModel != null)
                _viewModel.ShowDetailInfo = true;
        }
    }
}
