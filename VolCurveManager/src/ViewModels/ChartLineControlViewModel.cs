using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using ColorDialog;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using VolCurveManager.Models;
using VolCurveManager.Utilities;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// One entry of a chart's line selector (legend): the line's name, colour, thickness and visibility.
    /// It styles the series and axis marker it is given, and raises ColorChanged when the user picks a
    /// new colour or thickness, so the chart can publish the style to its sibling charts.
    /// </summary>
    public class ChartLineControlViewModel : BindableBase
    {
        /// <summary>Line name, new colour, new thickness.</summary>
        public event Action<string, Color, int> ColorChanged;

        /// <summary>The palette the colour index of Initial is read from; shared by every line.</summary>
        private static readonly ColorManager m_objColorManager = new ColorManager();

        private readonly ChartLineControl m_objModel = new ChartLineControl();
        private LineRenderableSeriesViewModel m_objLineRenderable;
        private AxisMarkerAnnotationViewModel m_objAnnotation;
        private bool m_bIsShowAnnotation;
        private string m_strVarietyNameCode = "";
        private int m_iUniKey;

        public ChartLineControlViewModel()
        {
            ColorChangedCommand = new RelayCommand(OnColorChanged);
            LineVisibleChangedCommand = new RelayCommand(OnLineVisibleChanged);
        }

        public ICommand ColorChangedCommand { get; }
        public ICommand LineVisibleChangedCommand { get; }

        public SolidColorBrush LineColor
        {
            get => m_objModel.LineColor;
            set { m_objModel.LineColor = value; RaisePropertyChanged(); }
        }

        public string Name
        {
            get => m_objModel.Name;
            set { m_objModel.Name = value; RaisePropertyChanged(); }
        }

        public int LineThickness
        {
            get => m_objModel.LineThickness;
            set { m_objModel.LineThickness = value; RaisePropertyChanged(); }
        }

        public bool IsLineVisible
        {
            get => m_objModel.IsLineVisible;
            set { m_objModel.IsLineVisible = value; RaisePropertyChanged(); }
        }

        /// <summary>Binds the entry to its series and axis marker and gives it the palette colour at iColorIndex, thickness 1.</summary>
        public void Initial(string strVarietyNameCode, int iUniKey, string strName, int iColorIndex, bool bIsLineVisible,
            LineRenderableSeriesViewModel objLineRenderable, bool bIsShowAnnotation, AxisMarkerAnnotationViewModel objAnnotation)
        {
            try
            {
                m_strVarietyNameCode = strVarietyNameCode;
                m_iUniKey = iUniKey;
                m_objLineRenderable = objLineRenderable;
                m_objAnnotation = objAnnotation;
                m_bIsShowAnnotation = bIsShowAnnotation;
                Name = strName;
                IsLineVisible = bIsLineVisible;

                SetLineStyle(m_objColorManager.GetColor(iColorIndex), 1);
                OnLineVisibleChanged();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>Applies a colour and thickness to the entry, its series and its axis marker.</summary>
        public void SetLineStyle(Color daColor, int iThickness)
        {
            LineColor = new SolidColorBrush(daColor);
            LineThickness = iThickness;

            if (m_objLineRenderable != null)
            {
                m_objLineRenderable.Stroke = daColor;
                m_objLineRenderable.StrokeThickness = iThickness;
            }
            if (m_objAnnotation != null)
            {
                m_objAnnotation.Background = LineColor;
                m_objAnnotation.Foreground = new SolidColorBrush(m_objColorManager.CalculateForegroundColor(daColor));
            }
        }

        /// <summary>Shows or hides the line (and its marker), as a saved layout asks.</summary>
        public void SetLineVisible(bool bIsVisible)
        {
            IsLineVisible = bIsVisible;
            OnLineVisibleChanged();
        }

        private void OnColorChanged()
        {
            try
            {
                SmallColorDialog objDialog = new SmallColorDialog(LineColor.Color, LineThickness);
                if (objDialog.ShowDialog() == true)
                {
                    SetLineStyle(objDialog.SelectedColor, objDialog.SelectedThickness);
                    ColorChanged?.Invoke(Name, objDialog.SelectedColor, objDialog.SelectedThickness);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnLineVisibleChanged()
        {
            if (m_objLineRenderable != null)
                m_objLineRenderable.IsVisible = IsLineVisible;
            if (m_objAnnotation != null)
                m_objAnnotation.IsHidden = !(IsLineVisible && m_bIsShowAnnotation);
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][ChartLineControlViewModel]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
