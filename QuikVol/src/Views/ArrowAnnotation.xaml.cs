/*
 * A SciChart custom annotation whose button sets ShowDetailInfo on its ArrowAnnotationViewModel,
 * which it captures from DataContext when its template is applied.
 */
using System.Windows.Controls;
using System.Windows;
using SciChart.Charting.Visuals.Annotations;
using QuikVol.ViewModels;

namespace QuikVol.Views
{
    /// <summary>
    /// ArrowAnnotation.xaml 的交互逻辑
    /// </summary>
    public partial class ArrowAnnotation : CustomAnnotation
    {
        /// <summary>
        /// Captured only in OnApplyTemplate; stays null if the DataContext is not an
        /// ArrowAnnotationViewModel at that point.
        /// </summary>
        private ArrowAnnotationViewModel _viewModel;
        public ArrowAnnotation()
        {
            InitializeComponent();
        }
        public override void OnApplyTemplate()
        {
            if (DataContext is ArrowAnnotationViewModel context)
            {
                _viewModel = context;
            }
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Does nothing without a captured view model; it only ever sets the flag to true, never
        /// back.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.ShowDetailInfo = true;
            }
        }
    }
}
