/*
 * View model for one legend entry of a chart: the name, colour, thickness, value text and
 * visibility of a line or a column series. Each bound property writes straight through to a
 * ChartLineControl model and raises PropertyChanged only when the value really changes. One of the
 * Initial overloads must run first, because it links the entry to its SciChart series (and, for a
 * line, to its axis-marker annotation). Style and visibility changes reach the chart only after
 * that link is made. The commands do no deleting, editing or axis moving of their own; they raise
 * events that carry the entry's Name, so listeners must find the series by that name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Utilities;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.PaletteProviders;

namespace M2UIControl.ViewModels
{
    /// <summary>
    /// 線段狀態 (圖例) 的 ViewModel：一條線或一組柱狀的名稱、顏色、粗細、數值與可見性，
    /// 並把使用者的操作 (顯示/隱藏、刪除、編輯、設定、換 Y 軸) 交給 TechnicalChartViewModel。
    /// </summary>
    public class ChartLineControlViewModel : ViewModelBase
    {
        /// <summary>線段名稱、是否可見</summary>
        public event Action<string, bool> VisibleChanged;

        /// <summary>
        /// Raised only by DeleteLineCommand, with the current Name; nothing is removed here.
        /// </summary>
        public event Action<string> RequestDeleteLine;

        public event Action<string> RequestEditLine;

        public event Action<string> RequestLineSetting;

        /// <summary>線段名稱、目標 Y 軸 Id</summary>
        public event Action<string, string> MoveYAxis;

        /// <summary>
        /// SolidColorBrush has no equality operator, so this compares references; SetLineStyle
        /// always builds a new brush and therefore always raises the change.
        /// </summary>
        public SolidColorBrush LineColor
        {
            get => m_objModel.LineColor;
            set
            {
                if (m_objModel.LineColor == value)
                    return;
                m_objModel.LineColor = value;
                this.RaisePropertyChanged();
            }
        }

        public string Name
        {
            get => m_objModel.Name;
            set
            {
                if (m_objModel.Name == value)
                    return;
                m_objModel.Name = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Display text only; nothing in this class assigns it.
        /// </summary>
        public string Value
        {
            get => m_objModel.Value;
            set
            {
                if (m_objModel.Value == value)
                    return;
                m_objModel.Value = value;
                this.RaisePropertyChanged();
            }
        }

        public int LineThickness
        {
            get => m_objModel.LineThickness;
            set
            {
                if (m_objModel.LineThickness == value)
                    return;
                m_objModel.LineThickness = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsLineVisible
        {
            get => m_objModel.IsLineVisible;
            set
            {
                if (m_objModel.IsLineVisible == value)
                    return;
                m_objModel.IsLineVisible = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Also the CanExecute condition of MoveRightYAxisCommand.
        /// </summary>
        public bool CanMoveRightYAxis
        {
            get => m_objModel.CanMoveRightYAxis;
            set
            {
                if (m_objModel.CanMoveRightYAxis == value)
                    return;
                m_objModel.CanMoveRightYAxis = value;
                this.RaisePropertyChanged();
            }
        }

        public bool CanMoveLeftYAxis
        {
            get => m_objModel.CanMoveLeftYAxis;
            set
            {
                if (m_objModel.CanMoveLeftYAxis == value)
                    return;
                m_objModel.CanMoveLeftYAxis = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A plain auto-property: it is not stored in the model and raises no change.
        /// </summary>
        public SeriesStyleType StyleType { get; set; }

        /// <summary>
        /// 掛在這條線上的標註，線段隱藏或刪除時一併處理
        /// </summary>
        public List<IAnnotationViewModel> Annotations { get; } = new List<IAnnotationViewModel>();

        public ICommand LineVisibleChangedCommand { get; }

        public ICommand DeleteLineCommand { get; }

        public ICommand EditLineCommand { get; }

        public ICommand LineSettingCommand { get; }

        public ICommand MoveLeftYAxisCommand { get; }

        public ICommand MoveRightYAxisCommand { get; }

        public ChartLineControlViewModel()
        {
            // Every command ignores its parameter; if two entries share a Name, listeners of these
            // events cannot tell them apart.
            LineVisibleChangedCommand = new DelegateCommand<object>(_ => OnLineVisibleChanged());
            DeleteLineCommand = new DelegateCommand<object>(_ => RequestDeleteLine?.Invoke(Name));
            EditLineCommand = new DelegateCommand<object>(_ => RequestEditLine?.Invoke(Name));
            LineSettingCommand = new DelegateCommand<object>(_ => RequestLineSetting?.Invoke(Name));
            // Moving left targets the secondary axis and moving right the primary axis; each
            // command is enabled only while the line sits on the other axis.
            MoveLeftYAxisCommand = new DelegateCommand<object>(_ => OnMoveYAxis(GlobalDefine.SecondaryAxisId), () => CanMoveLeftYAxis);
            MoveRightYAxisCommand = new DelegateCommand<object>(_ => OnMoveYAxis(GlobalDefine.PrimaryAxisId), () => CanMoveRightYAxis);
        }

        /// <summary>
        /// 線段：綁定線與它的 Y 軸標記，套用顏色 (粗細 1) 與可見性。
        /// </summary>
        public void Initial(string strName, Color daColor, bool bIsLineVisible,
            LineRenderableSeriesViewModel objRenderable, AxisMarkerAnnotationViewModel objAnnotation)
        {
            Name = strName;
            // The series and marker are stored before SetLineStyle and SetLineVisible run, so both
            // calls reach the chart and not just the model; the thickness is always reset to 1
            // here.
            m_objRenderable = objRenderable;
            m_objAnnotation = objAnnotation;
            // If the series' YAxisId matches neither known axis id, both move commands stay
            // disabled.
            UpdateMoveYAxis(objRenderable.YAxisId);
            SetLineStyle(daColor, 1);
            SetLineVisible(bIsLineVisible);
        }

        /// <summary>
        /// 柱狀：顏色由 paletteProvider 決定。
        /// </summary>
        public void Initial(string strName, ColumnRenderableSeriesViewModel objRenderable, IPaletteProvider paletteProvider)
        {
            Name = strName;
            m_objRenderable = objRenderable;
            objRenderable.PaletteProvider = paletteProvider;
            UpdateMoveYAxis(objRenderable.YAxisId);
            SetLineVisible(true);
        }

        /// <summary>
        /// The model is always updated, while the series only once Initial has run; for example, a
        /// red colour with thickness 2 gives a new red brush, LineThickness 2, and Stroke red with
        /// StrokeThickness 2 on the series.
        /// </summary>
        public void SetLineStyle(Color objColor, int iThickness)
        {
            LineColor = new SolidColorBrush(objColor);
            LineThickness = iThickness;

            if (m_objRenderable != null)
            {
                m_objRenderable.Stroke = objColor;
                m_objRenderable.StrokeThickness = iThickness;
            }
        }

        /// <summary>
        /// Unlike the check-box path, this raises no VisibleChanged, so changes made in code are
        /// not reported to listeners.
        /// </summary>
        public void SetLineVisible(bool bIsVisible)
        {
            IsLineVisible = bIsVisible;
            ApplyVisible();
        }

        private void OnLineVisibleChanged()
        {
            // The check box has already written IsLineVisible through its binding.
            ApplyVisible();
            // Listeners hear of the change only after the series and annotations have been
            // updated.
            VisibleChanged?.Invoke(Name, IsLineVisible);
        }

        /// <summary>
        /// The series uses IsVisible while the annotations use IsHidden, so the annotations take
        /// the inverse value; hidden lines hide every attached annotation too.
        /// </summary>
        private void ApplyVisible()
        {
            if (m_objRenderable != null)
                m_objRenderable.IsVisible = IsLineVisible;
            if (m_objAnnotation != null)
                m_objAnnotation.IsHidden = !IsLineVisible;
            foreach (var objAnnotation in Annotations)
                objAnnotation.IsHidden = !IsLineVisible;
        }

        /// <summary>
        /// The move flags change before listeners run, so the commands already point the other way;
        /// the series' own YAxisId is not changed here.
        /// </summary>
        private void OnMoveYAxis(string strAxisId)
        {
            UpdateMoveYAxis(strAxisId);
            MoveYAxis?.Invoke(Name, strAxisId);
        }

        private void UpdateMoveYAxis(string strAxisId)
        {
            // The primary axis stands on the right: a line there can move left, and back.
            CanMoveLeftYAxis = strAxisId == GlobalDefine.PrimaryAxisId;
            // For example, a line on the secondary axis gives CanMoveLeftYAxis false and
            // CanMoveRightYAxis true.
            CanMoveRightYAxis = strAxisId == GlobalDefine.SecondaryAxisId;
        }

        /// <summary>
        /// Owned by this view model and never replaced; every bound property reads and writes it.
        /// </summary>
        private readonly ChartLineControl m_objModel = new ChartLineControl();

        /// <summary>
        /// Typed as the base series so that line and column series both fit; null until Initial
        /// runs, which is why the style and visibility code checks it.
        /// </summary>
        private BaseRenderableSeriesViewModel m_objRenderable;

        private AxisMarkerAnnotationViewModel m_objAnnotation;
    }
}
