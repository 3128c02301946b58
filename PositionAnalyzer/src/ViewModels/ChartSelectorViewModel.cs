using PositionAnalyzer.Utilities;
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using System.Collections.Generic;
using System.Windows.Media;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// A line of the chart as its legend shows it: the series takes the index-th style of the line style manager,
    /// and the annotations drawn for the line (break-even points) are kept so a redraw removes them with it.
    /// </summary>
    public class ChartSelectorViewModel : BindableBase
    {
        private readonly List<IAnnotationViewModel> m_arrAnnotations = new List<IAnnotationViewModel>();

        public ChartSelectorViewModel(BaseRenderableSeriesViewModel objSeries, int iIndex, LineStyleManager objLineStyleManager)
        {
            Series = objSeries;
            objSeries.Stroke = (Color)ColorConverter.ConvertFromString(objLineStyleManager.GetColor(iIndex));
            objSeries.StrokeThickness = objLineStyleManager.GetThickness(iIndex);
        }

        public BaseRenderableSeriesViewModel Series { get; }

        private string m_strName;
        public string Name
        {
            get => m_strName;
            set => SetProperty(ref m_strName, value);
        }

        public void AddAnnotation(IAnnotationViewModel objAnnotation)
        {
            m_arrAnnotations.Add(objAnnotation);
        }

        public List<IAnnotationViewModel> GetAnnotations()
        {
            return m_arrAnnotations;
        }
    }
}
