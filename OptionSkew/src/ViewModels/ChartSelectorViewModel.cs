/*
 * Binds one selector entry's name, line color, thickness and visibility to a call line, a put
 * line, their two label annotations and, when supplied, an option volume series. The property
 * values live in a ChartSelector model that the properties read and write. IsLineVisible pushes
 * visibility to the attached series each time it is set, and SetLineStyle pushes color and
 * thickness to every attached object. ColorChangeCommand opens a color dialog seeded with the
 * current style and applies the result through SetLineStyle.
 */
using ColorDialog;
using OptionSkew.Models;
using OptionSkew.Utilities;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartSeries;
using System.Windows.Input;
using System.Windows.Media;

namespace OptionSkew.ViewModels
{
	public class ChartSelectorViewModel : BindableBase
    {
        #region Fields
        private readonly ChartSelector m_objModel = new ChartSelector();
        private readonly LineRenderableSeriesViewModel m_objCallLine;
        private readonly LineRenderableSeriesViewModel m_objPutLine;
        private readonly LineAnnotationWithLabelsBaseViewModel m_objCallAnnotation;
        private readonly LineAnnotationWithLabelsBaseViewModel m_objPutAnnotation;
        private readonly OptionVolumeSeriesViewModel m_objOptionVolumeSeriesViewModel;
        private readonly RelayCommand m_objColorChangeCommand;
        #endregion

        #region Properties
        /// <summary>
        /// 콤보항목 명칭
        /// </summary>
        public string Name
        {
            get { return m_objModel.Name; }
            set
            {
                if (m_objModel.Name == value)
                    return;

                m_objModel.Name = value;
                RaisePropertyChanged();
            }
        }

        public SolidColorBrush LineColor
        {
            get { return m_objModel.LineColor; }
            set
            {
                if (m_objModel.LineColor == value)
                    return;

                m_objModel.LineColor = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLineVisible
        {
            get { return m_objModel.IsLineVisible; }
            set
            {
                // Unlike the other setters, this one has no equality check, so every assignment
                // re-applies visibility to the series and raises a notification.
                m_objModel.IsLineVisible = value;

                ProcessLineVisible();

                RaisePropertyChanged();
            }
        }

        public bool IsVisible
        {
            get { return m_objModel.IsVisible; }
            set
            {
                m_objModel.IsVisible = value;

                RaisePropertyChanged();
            }
        }

        public int LineThickness
        {
            get { return m_objModel.LineThickness; }
            set
            {
                if (m_objModel.LineThickness == value)
                    return;

                m_objModel.LineThickness = value;
                RaisePropertyChanged();
            }
        }

        public ICommand ColorChangeCommand { get { return m_objColorChangeCommand; } }
        #endregion

        #region Constructor
        public ChartSelectorViewModel(LineRenderableSeriesViewModel objCallLine, LineRenderableSeriesViewModel objPutLine, LineAnnotationWithLabelsBaseViewModel objCallAnnotation, LineAnnotationWithLabelsBaseViewModel objPutAnnotation)
		{
			m_objCallLine = objCallLine;
			m_objPutLine = objPutLine;
			m_objCallAnnotation = objCallAnnotation;
			m_objPutAnnotation = objPutAnnotation;

			// The line fields must be assigned before this line, because the setter calls
			// ProcessLineVisible on them. LineColor and LineThickness only update the model here,
			// so the series colors stay as given until SetLineStyle runs.
			IsLineVisible = false;
            IsVisible = true;
			LineColor = new SolidColorBrush(Colors.Red);
            LineThickness = 1;
			m_objColorChangeCommand = new RelayCommand(OnColorChange);
		}

        public ChartSelectorViewModel(LineRenderableSeriesViewModel objCallLine, LineRenderableSeriesViewModel objPutLine, LineAnnotationWithLabelsBaseViewModel objCallAnnotation, LineAnnotationWithLabelsBaseViewModel objPutAnnotation, OptionVolumeSeriesViewModel objOptionVolumeSeriesViewModel)
            : this(objCallLine, objPutLine, objCallAnnotation, objPutAnnotation)
        {
            // This is assigned after the chained constructor runs, so the initial IsLineVisible =
            // false is not applied to the volume series. Its visibility first follows this model
            // on the next IsLineVisible assignment.
            m_objOptionVolumeSeriesViewModel = objOptionVolumeSeriesViewModel;
        }
        #endregion

        #region Methods
        private void ProcessLineVisible()
        {
			m_objCallLine.IsVisible = IsLineVisible;
			m_objPutLine.IsVisible = IsLineVisible;

			// The volume series is optional; only the five-argument constructor supplies it.
			if (m_objOptionVolumeSeriesViewModel != null)
				m_objOptionVolumeSeriesViewModel.IsVisible = IsLineVisible;
		}

        private void OnColorChange()
        {
            var dialog = new SmallColorDialog(LineColor.Color, LineThickness);
            bool? bRes = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true applies the choice, so
            // cancelling or closing the dialog leaves the style unchanged.
            if (bRes == true)
            {
                SetLineStyle(dialog.SelectedColor, dialog.SelectedThickness);
            }
        }

        public void SetLineStyle(Color objColor, int iThickness)
        {
            // The model properties are updated first so bound controls show the new style. The
            // same color and thickness then go to every attached series.
            LineColor = new SolidColorBrush(objColor);
            LineThickness = iThickness;

            m_objCallLine.Stroke = objColor;
            m_objCallLine.StrokeThickness = iThickness;
            m_objCallLine.PointMarker.Stroke = objColor;
            m_objCallLine.PointMarker.Fill = objColor;
            // The call annotation uses the color at alpha 0xCC (204 of 255, about 80% opaque),
            // while the put annotation below uses 0x88 (136, about 53%), which tells the two
            // apart. Each label's text color is derived from the opaque color.
            m_objCallAnnotation.Stroke = Color.FromArgb(0xCC, objColor.R, objColor.G, objColor.B);
            m_objCallAnnotation.Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(objColor));

            m_objPutLine.Stroke = objColor;
            m_objPutLine.StrokeThickness = iThickness;
            m_objPutLine.PointMarker.Stroke = objColor;
            m_objPutLine.PointMarker.Fill = objColor;
            m_objPutAnnotation.Stroke = Color.FromArgb(0x88, objColor.R, objColor.G, objColor.B);
            m_objPutAnnotation.Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(objColor));

            // Volume
            if (m_objOptionVolumeSeriesViewModel != null)
            {
                m_objOptionVolumeSeriesViewModel.CallVolumeStackedColumn.Fill = new SolidColorBrush(objColor);
                // Call volume columns use the full color, and put columns use alpha 0x55 (85 of
                // 255, about 33%). For example, red (255,0,0) gives a put fill of ARGB
                // (85,255,0,0).
                m_objOptionVolumeSeriesViewModel.PutVolumeStackedColumn.Fill = new SolidColorBrush(Color.FromArgb(0x55, objColor.R, objColor.G, objColor.B));
            }
        }
        #endregion
    }
}
