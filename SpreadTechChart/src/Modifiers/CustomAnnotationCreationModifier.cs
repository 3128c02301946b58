/*
 * Extends SciChart's MVVM trading-annotation creation modifier for annotations that implement
 * IMovable and take several clicks. A left click converts the mouse point to a date and price
 * through the axes' coordinate calculators, then either sets the annotation's first point or
 * reports creation done, and finally advances it with MoveNext. While an annotation is
 * initializing, mouse moves drag its second point. A right click removes the annotation being
 * drawn unless it is a brush annotation. Every handler swallows exceptions, so a failed conversion
 * or cast does not propagate to the chart.
 */
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using SciChart.Charting.DrawingTools.TradingModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;
using SpreadTechChart.ViewModels.CompositeAnnotations.Interfaces;
using System;

namespace SpreadTechChart.Modifiers
{
    class CustomAnnotationCreationModifier : TradingAnnotationCreationModifierMvvm
    {
        public override void OnModifierMouseUp(ModifierMouseArgs mouseButtonEventArgs)
        {
            try
            {
                base.OnModifierMouseUp(mouseButtonEventArgs);
                if (mouseButtonEventArgs.MouseButtons == MouseButtons.Left)
                {
                    if (Annotation is IMovable movabCompositPriceAnnotation)
                    {
                        // The X axis must give a category calculator over DateTime, and the Y axis
                        // a double calculator. With any other axis types, the extra left-click
                        // handling is skipped without error.
                        if (XAxis?.GetCurrentCoordinateCalculator() is ICategoryCoordinateCalculator<DateTime> xCalculator)
                        {
                            if (YAxis?.GetCurrentCoordinateCalculator() is ICoordinateCalculator<double> yCalculator)
                            {
                                // StartMoving picks the branch: true stores the click as X1/Y1,
                                // false calls OnAnnotationCreated. MoveNext runs in both cases.
                                if (movabCompositPriceAnnotation.StartMoving())
                                {
                                    var x1 = xCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.X);
                                    var y1 = yCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.Y);

                                    (movabCompositPriceAnnotation as IAnnotationViewModel).X1 = x1;
                                    (movabCompositPriceAnnotation as IAnnotationViewModel).Y1 = y1;
                                }
                                else
                                {
                                    OnAnnotationCreated();
                                }

                                movabCompositPriceAnnotation.MoveNext();
                            }
                        }
                    }
                }

                // The in-progress annotation is removed from the bound collection, and
                // OnAnnotationCreated is called. Brush annotations are left in place.
                if (mouseButtonEventArgs.MouseButtons == MouseButtons.Right)
                {
                    if (!(Annotation is BrushAnnotationViewModel))
                    {
                        AnnotationViewModelsCollection.Remove(Annotation);
                        OnAnnotationCreated();
                    }
                }
            }
            catch { }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs mouseButtonEventArgs)
        {
            try
            {
                // The base handler is wrapped only so that its exceptions are dropped.
                base.OnModifierMouseDown(mouseButtonEventArgs);
            }
            catch { }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs mouseButtonEventArgs)
        {
            try
            {
                base.OnModifierMouseMove(mouseButtonEventArgs);
                // Only annotations still initializing follow the cursor. Each move writes the
                // converted point into X2/Y2.
                if (Annotation is IMovable movabCompositPriceAnnotation && movabCompositPriceAnnotation.IsInitializing)
                {
                    if (XAxis.GetCurrentCoordinateCalculator() is ICategoryCoordinateCalculator<DateTime> xCalculator)
                    {
                        if (YAxis.GetCurrentCoordinateCalculator() is ICoordinateCalculator<double> yCalculator)
                        {
                            var x1 = xCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.X);
                            var y1 = yCalculator.GetDataValue(mouseButtonEventArgs.MousePoint.Y);

                            (movabCompositPriceAnnotation as IAnnotationViewModel).X2 = x1;
                            (movabCompositPriceAnnotation as IAnnotationViewModel).Y2 = y1;
                        }
                    }
                }
            }
            catch { }
        }
    }
}
