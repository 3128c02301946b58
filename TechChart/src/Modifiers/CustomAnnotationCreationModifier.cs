/*
 * Extends the trading annotation creation modifier for IMovable annotations that are placed over
 * several clicks. Each left mouse up converts the click to axis data values and either sets the
 * first point or, when StartMoving returns false, reports creation; both cases then advance with
 * MoveNext. Mouse moves feed the second point while the annotation is initializing. A middle click
 * removes the annotation being drawn unless it is a brush. All three handlers swallow exceptions
 * from the base calls and from the conversions.
 */
using System;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using SciChart.Charting.DrawingTools.TradingModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Core.Utility.Mouse;
using TechChart.Annotations.Interfaces;

namespace TechChart.Modifiers
{
    /// <summary>
    /// Custom AnnotationCreationModifier with little modify
    /// </summary>
    internal class CustomAnnotationCreationModifier : TradingAnnotationCreationModifierMvvm
    {
        public override void OnModifierMouseUp(ModifierMouseArgs mouseButtonEventArgs)
        {
            try
            {
                base.OnModifierMouseUp(mouseButtonEventArgs);
                // The base handler runs first, so Annotation already reflects its handling of this
                // mouse up.
                if (mouseButtonEventArgs.MouseButtons == MouseButtons.Left)
                {
                    var movable = Annotation as IMovable;
                    if (movable != null)
                    {
                        // The X axis must be category-based with DateTime values. Otherwise a left
                        // click falls through to the middle-button check below, which does nothing
                        // for it.
                        var xAxisCoordinateCalculator = XAxis?.GetCurrentCoordinateCalculator() as ICategoryCoordinateCalculator<DateTime>;
                        if (xAxisCoordinateCalculator != null)
                        {
                            var yAxisCoordinateCalculator = YAxis?.GetCurrentCoordinateCalculator();
                            if (yAxisCoordinateCalculator != null)
                            {
                                // When StartMoving returns true, the click sets X1/Y1 as the first
                                // point. When it returns false, creation ends through
                                // OnAnnotationCreated.
                                if (movable.StartMoving())
                                {
                                    var x1 = xAxisCoordinateCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.X);
                                    var y1 = yAxisCoordinateCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.Y);
                                    (Annotation as IAnnotationViewModel).X1 = x1;
                                    (Annotation as IAnnotationViewModel).Y1 = y1;
                                }
                                else
                                {
                                    OnAnnotationCreated();
                                }
                                // MoveNext runs in both branches, and the return skips the
                                // middle-button check.
                                movable.MoveNext();
                                return;
                            }
                        }
                    }
                }

                // A middle click cancels the drawing: the annotation is removed from the
                // collection and OnAnnotationCreated is still raised. Brush annotations are
                // excluded.
                if (mouseButtonEventArgs.MouseButtons == MouseButtons.Middle && !(Annotation is BrushAnnotationViewModel))
                {
                    AnnotationViewModelsCollection.Remove(Annotation);
                    OnAnnotationCreated();
                }
            }
            catch
            {
                // ignored
            }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs mouseButtonEventArgs)
        {
            try
            {
                base.OnModifierMouseDown(mouseButtonEventArgs);
            }
            catch
            {
                // ignored
            }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs mouseButtonEventArgs)
        {
            try
            {
                base.OnModifierMouseMove(mouseButtonEventArgs);

                var movable = Annotation as IMovable;
                // Only while IsInitializing does the pointer drive X2/Y2, which gives a live
                // preview of the second point. Unlike mouse up, XAxis and YAxis are not
                // null-checked here, so a failure lands in the catch.
                if (movable != null && movable.IsInitializing)
                {
                    var xAxisCoordinateCalculator = XAxis.GetCurrentCoordinateCalculator() as ICategoryCoordinateCalculator<DateTime>;
                    if (xAxisCoordinateCalculator != null)
                    {
                        var yAxisCoordinateCalculator = YAxis.GetCurrentCoordinateCalculator();
                        if (yAxisCoordinateCalculator != null)
                        {
                            var x2 = xAxisCoordinateCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.X);
                            var y2 = yAxisCoordinateCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.Y);
                            (Annotation as IAnnotationViewModel).X2 = x2;
                            (Annotation as IAnnotationViewModel).Y2 = y2;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
