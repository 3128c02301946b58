// Stand-in for the SciChart renderer: annotations, WPF controls that store their settings and draw nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum AnnotationCoordinateMode { Absolute, Relative }
    public enum VerticalAnchorPoint { Top, Center, Bottom }
    public enum HorizontalAnchorPoint { Left, Center }
    public enum LabelPlacement { Axis, Right, TopRight, BottomRight }

    /// <summary>The pixel positions of an annotation's two points.</summary>
    public struct AnnotationCoordinates
    {
        public double X1Coord { get; set; }
        public double Y1Coord { get; set; }
        public double X2Coord { get; set; }
        public double Y2Coord { get; set; }
    }

    public interface IAnnotation
    {
        event EventHandler Selected;
        event EventHandler Unselected;
    }

    public abstract class AnnotationBase : ContentControl, IAnnotation
    {
        /// <summary>
        /// Never raised in this stub; SciChart raises these when the annotation's selection
        /// changes.
        /// </summary>
        public event EventHandler Selected;
        public event EventHandler Unselected;
        /// <summary>
        /// These are plain properties here, not dependency properties as in SciChart, so a XAML
        /// binding cannot target them.
        /// </summary>
        public IComparable X1 { get; set; }
        public IComparable X2 { get; set; }
        public IComparable Y1 { get; set; }
        public IComparable Y2 { get; set; }
        public ISciChartSurface ParentSurface { get; set; }
        protected FrameworkElement AnnotationRoot { get; set; }

        /// <summary>Converts the data points to pixels with the given calculators and places the annotation there.</summary>
        public virtual void Update(ICoordinateCalculator<double> xCoordinateCalculator, ICoordinateCalculator<double> yCoordinateCalculator)
        {
            if (X1 == null || Y1 == null) return;
            PlaceAnnotation(new AnnotationCoordinates
            {
                X1Coord = xCoordinateCalculator.GetCoordinate(Convert.ToDouble(X1)),
                Y1Coord = yCoordinateCalculator.GetCoordinate(Convert.ToDouble(Y1)),
                X2Coord = xCoordinateCalculator.GetCoordinate(Convert.ToDouble(X2 ?? X1)),
                Y2Coord = yCoordinateCalculator.GetCoordinate(Convert.ToDouble(Y2 ?? Y1)),
            });
        }

        /// <summary>
        /// Empty in this stub, so Update positions nothing on screen; SciChart's annotations lay
        /// out their visuals at these pixel coordinates.
        /// </summary>
        protected virtual void PlaceAnnotation(AnnotationCoordinates coordinates) { }

        protected T GetAndAssertTemplateChild<T>(string childName) where T : class
            => GetTemplateChild(childName) as T ?? throw new InvalidOperationException($"Template child {childName} of type {typeof(T).Name} is missing");
    }

    public class CustomAnnotation : AnnotationBase { }
    public class TextAnnotation : AnnotationBase
    {
        public string Text { get; set; }
    }
    public class LineAnnotationForMvvm : AnnotationBase { }

    public class CompositeAnnotationForMvvm : AnnotationBase
    {
        public ObservableCollection<IAnnotation> Annotations { get; set; } = new ObservableCollection<IAnnotation>();
    }
}
