using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using TechnologyChart.Interface;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// One chart pane: its series, Y axes and drawn annotations. Drawing: SetAnnotationTypeExecute
    /// picks the annotation kind the next mouse drag draws; AddAnnotation (called by the pane's
    /// view when a drawing is finished) puts it in the pane and on the undo stack, and raises
    /// OnAnnotationCreated so the chart leaves drawing mode. Deleting annotations can be undone too.
    /// </summary>
    public abstract class SciChartSurfaceViewModelBase : BindableBase
    {
        private readonly IDoUndoManager doUndoManager;
        private Type annotationViewModelType;
        private bool isShow;
        private readonly System.Collections.Generic.List<IAnnotationViewModel> drawnAnnotations = new System.Collections.Generic.List<IAnnotationViewModel>();

        protected SciChartSurfaceViewModelBase(IMouseCursorProvider mouseCursorProvider, IDoUndoManager doUndoManager)
        {
            MouseCursorProvider = mouseCursorProvider;
            this.doUndoManager = doUndoManager;
        }

        public event Action OnAnnotationCreated;

        public IMouseCursorProvider MouseCursorProvider { get; }

        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; } = new ObservableCollection<IRenderableSeriesViewModel>();

        public ObservableCollection<IAxisViewModel> YAxisViewModels { get; } = new ObservableCollection<IAxisViewModel>();

        public ObservableCollection<IAnnotationViewModel> Annotations { get; } = new ObservableCollection<IAnnotationViewModel>();

        /// <summary>
        /// The surface the pane's view shows; set by the view once it is loaded.
        /// </summary>
        public ISciChartSurface SciChartSurface { get; set; }

        public Type AnnotationViewModelType
        {
            get => annotationViewModelType;
            private set => SetProperty(ref annotationViewModelType, value);
        }

        public bool IsShow
        {
            get => isShow;
            set => SetProperty(ref isShow, value);
        }

        public void SetAnnotationTypeExecute(Type annotationViewModelType)
        {
            AnnotationViewModelType = annotationViewModelType;
        }

        public void AddAnnotation(IAnnotationViewModel annotation)
        {
            drawnAnnotations.Add(annotation);
            doUndoManager.Do(doUndoManager.GetDoUndoItemItem(() => Annotations.Add(annotation), () => Annotations.Remove(annotation)), false);
            AnnotationViewModelType = null;
            OnAnnotationCreated?.Invoke();
        }

        public void SetAllAnnotationVisibility(bool isHidden)
        {
            foreach (var annotation in Annotations)
            {
                annotation.IsHidden = isHidden;
            }
        }

        public void DeleteAllAnnotations()
        {
            DeleteAnnotations(Annotations.Where(IsDrawn).ToList());
        }

        public void DeleteSelectedAnnotations()
        {
            DeleteAnnotations(Annotations.Where(a => IsDrawn(a) && a.IsSelected).ToList());
        }

        public virtual void Release()
        {
            AnnotationViewModelType = null;
        }

        private void DeleteAnnotations(System.Collections.Generic.List<IAnnotationViewModel> annotations)
        {
            if (annotations.Count == 0)
            {
                return;
            }

            doUndoManager.Do(doUndoManager.GetDoUndoItemItem(
                () => annotations.ForEach(a => Annotations.Remove(a)),
                () => annotations.ForEach(a => Annotations.Add(a))), false);
        }

        /// <summary>
        /// The last-price lines of the symbol series sit in the same list but are not drawings.
        /// </summary>
        private bool IsDrawn(IAnnotationViewModel annotation)
        {
            return drawnAnnotations.Contains(annotation);
        }
    }
}
