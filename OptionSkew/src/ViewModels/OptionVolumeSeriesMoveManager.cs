/*
 * Defines a MoveDirection attached property for buttons that turns a click into moving the
 * OptionVolumeSeriesViewModel held in the button's Tag from its pane to another pane. Changing the
 * property unhooks the click handler for the old direction and hooks the one for the new
 * direction, so through this property a button carries at most one of the four handlers. Top and
 * Bottom move the series into the neighbouring pane of OptionVolumeChartItemsSource and do nothing
 * at either end. NewTop and NewBottom create a new pane, move the series into it and insert it
 * just before or after the current pane. Every move goes through the series' MovePane.
 */
using OptionSkew.Utilities;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;

namespace OptionSkew.ViewModels
{
    public class OptionVolumeSeriesMoveManager : BindableBase
    {
        public static readonly DependencyProperty MoveDirectionProperty =
            DependencyProperty.RegisterAttached("MoveDirection", typeof(MoveDirection), typeof(OptionVolumeSeriesMoveManager),
                new PropertyMetadata(MoveDirection.None, new PropertyChangedCallback(OnMoveDirectionChanged)));

        [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Primitives.ButtonBase))]
        public static void SetMoveDirection(Button element, MoveDirection value)
        {
            element.SetValue(MoveDirectionProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.Primitives.ButtonBase))]
        public static MoveDirection GetMoveDirection(Button element)
        {
            return (MoveDirection)element.GetValue(MoveDirectionProperty);
        }

        private static void OnMoveDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only Button targets get handlers; on any other object the value is stored but no
            // click is wired.
            if (d is Button button)
            {
                RemoveClickEvent(button, (MoveDirection)e.OldValue);
                AddClickEvent(button, (MoveDirection)e.NewValue);
            }
        }

        private static void RemoveClickEvent(Button button, MoveDirection direction)
        {
            switch (direction)
            {
                case MoveDirection.Top:
                    button.Click -= MoveTopButton_Clicked;
                    return;

                case MoveDirection.Bottom:
                    button.Click -= MoveBottomButton_Clicked;
                    return;

                case MoveDirection.NewTop:
                    button.Click -= MoveNewTopButton_Clicked;
                    return;

                case MoveDirection.NewBottom:
                    button.Click -= MoveNewBottomButton_Clicked;
                    return;

                // Directions without a handler, such as the default None, leave the button's click
                // handlers unchanged.
                default:
                    return;
            }
        }

        private static void AddClickEvent(Button button, MoveDirection direction)
        {
            switch (direction)
            {
                case MoveDirection.Top:
                    button.Click += MoveTopButton_Clicked;
                    return;

                case MoveDirection.Bottom:
                    button.Click += MoveBottomButton_Clicked;
                    return;

                case MoveDirection.NewTop:
                    button.Click += MoveNewTopButton_Clicked;
                    return;

                case MoveDirection.NewBottom:
                    button.Click += MoveNewBottomButton_Clicked;
                    return;

                default:
                    return;
            }
        }

        private static void MoveNewBottomButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (TryGetSeries(sender, out OptionVolumeSeriesViewModel series))
            {
                // A pane with a single series is left alone. Moving that series out would empty
                // the pane, RemoveSeries would then remove it, and the new pane would only replace
                // it.
                if (series.Pane.HoldingSeriesViewModel.Count < 2)
                {
                    return;
                }
                // The index is taken before the move. Because the pane holds two or more series,
                // it survives MovePane and i still points at it. With panes P0, P1, P2 and the
                // series on P1, i is 1 and the new pane goes in at 2, right below P1.
                int i = series.OptionSkewViewModel.OptionVolumeChartItemsSource.IndexOf(series.Pane);
                OptionVolumeChartViewModel newPane = new OptionVolumeChartViewModel(series.OptionSkewViewModel);
                series.MovePane(newPane);
                series.OptionSkewViewModel.InsertChartPane(i + 1, newPane);
            }
        }

        private static void MoveNewTopButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (TryGetSeries(sender, out OptionVolumeSeriesViewModel series))
            {
                if (series.Pane.HoldingSeriesViewModel.Count < 2)
                {
                    return;
                }
                int i = series.OptionSkewViewModel.OptionVolumeChartItemsSource.IndexOf(series.Pane);
                OptionVolumeChartViewModel newPane = new OptionVolumeChartViewModel(series.OptionSkewViewModel);
                series.MovePane(newPane);
                // Inserting at i itself places the new pane above the current one, for example at
                // 1 ahead of P1.
                series.OptionSkewViewModel.InsertChartPane(i, newPane);
            }
        }

        private static void MoveBottomButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (TryGetSeries(sender, out OptionVolumeSeriesViewModel series))
            {
                int i = series.OptionSkewViewModel.OptionVolumeChartItemsSource.IndexOf(series.Pane);
                // The last pane has nothing below it, so the click does nothing there. If the
                // series was alone on its pane, that pane is removed after the move: moving from
                // P0, where it was alone, into P1 leaves only P1.
                if (i < series.OptionSkewViewModel.OptionVolumeChartItemsSource.Count - 1)
                {
                    series.MovePane(series.OptionSkewViewModel.OptionVolumeChartItemsSource[i + 1]);
                }
            }
        }

        private static void MoveTopButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (TryGetSeries(sender, out OptionVolumeSeriesViewModel series))
            {
                int i = series.OptionSkewViewModel.OptionVolumeChartItemsSource.IndexOf(series.Pane);
                // The first pane has nothing above it, so an index of 0 leaves the series where it
                // is.
                if (i > 0)
                {
                    series.MovePane(series.OptionSkewViewModel.OptionVolumeChartItemsSource[i - 1]);
                }
            }
        }

        private static bool TryGetSeries(object sender, out OptionVolumeSeriesViewModel series)
        {
            // The series comes from the button's Tag; a sender that is not a Button, or a Tag of
            // another type, makes the handlers do nothing.
            if (sender is Button button && button.Tag is OptionVolumeSeriesViewModel series2)
            {
                series = series2;
                return true;
            }
            series = null;
            return false;
        }
    }
}
