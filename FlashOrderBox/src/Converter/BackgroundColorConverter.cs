/*
 * Turns a bound number into a GridLength star weight, chosen by the converter parameter, so a grid
 * column or row can be sized as a bar. The default parameter instead yields a vertical grey
 * gradient brush. Several cases read the value as a band code: its integer part picks whether the
 * case gives any width, and the distance from the band's floor, or one minus it, becomes the star
 * weight. A null value short-circuits to a transparent brush whatever the parameter, so the
 * returned type depends on both inputs. Conversion is one-way only.
 */
using FlashOrderBox.Views;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FlashOrderBox.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked before the parameter switch, so a null source gives a brush even for cases
            // that otherwise return GridLength.
            if (value == null)
                return Brushes.Transparent;
            // The parameter must be a string; a null parameter reaches default, and a non-string
            // one makes this cast throw.
            switch((string)parameter)
            {
                case "VolumePOC":
                    {
                        // Every numeric case unboxes to double, so the source property must itself
                        // be a double; a boxed int would throw here.
                        double valueTemp = (double)value;
                        // Only the bands [14,15) and [4,5) produce width, as value minus the band
                        // floor: 14.25 gives 0.25* and 4.5 gives 0.5*. Zero, negatives, 15 and
                        // above, and every other band collapse the column to zero.
                        if (valueTemp <= 0) return new GridLength(0);
                        else if (valueTemp >= 15) return new GridLength(0);
                        else if (valueTemp >= 14) return new GridLength(Math.Abs(valueTemp - 14), GridUnitType.Star);
                        else if (valueTemp >= 13) return new GridLength(0);
                        else if (valueTemp >= 10) return new GridLength(0);
                        else if (valueTemp >= 5) return new GridLength(0);
                        else if (valueTemp >= 4) return new GridLength(Math.Abs(valueTemp - 4), GridUnitType.Star);
                        else return new GridLength(0);
                    }
                case "VolumeVA":
                    {
                        double valueTemp = (double)value;
                        // Only [13,14) and [3,4) produce width: 13.4 gives about 0.4* and 3.75
                        // gives 0.75*. The [14,15), [10,13), [5,10) and [4,5) branches, and
                        // everything below 3, return zero.
                        if (valueTemp <= 0) return new GridLength(0);
                        else if (valueTemp >= 15) return new GridLength(0);
                        else if (valueTemp >= 14) return new GridLength(0);
                        else if (valueTemp >= 13) return new GridLength(Math.Abs(valueTemp - 13), GridUnitType.Star);
                        else if (valueTemp >= 10) return new GridLength(0);
                        else if (valueTemp >= 5) return new GridLength(0);
                        else if (valueTemp >= 4) return new GridLength(0);
                        else if (valueTemp >= 3) return new GridLength(Math.Abs(valueTemp - 3), GridUnitType.Star);
                        else return new GridLength(0);
                    }
                case "VolumeVWAP":
                    {
                        double valueTemp = (double)value;
                        // Only values of 15 and above, and the band [5,10), produce width: 15.5
                        // gives 0.5*, and 7 gives 2*, because neither branch is capped at one
                        // unit.
                        if (valueTemp <= 0) return new GridLength(0);
                        else if (valueTemp >= 15) return new GridLength(Math.Abs(valueTemp - 15), GridUnitType.Star);
                        else if (valueTemp >= 14) return new GridLength(0);
                        else if (valueTemp >= 13) return new GridLength(0);
                        else if (valueTemp >= 10) return new GridLength(0);
                        else if (valueTemp >= 5) return new GridLength(Math.Abs(valueTemp - 5), GridUnitType.Star);
                        else if (valueTemp >= 4) return new GridLength(0);
                        else return new GridLength(0);
                    }
                case "CurrentTradesBack":
                    {
                        double valueTemp = (double)value;
                        // Width is one minus the value, only for (0,2): 0.25 gives 0.75* and 1.5
                        // gives 0.5*. From 2 up the column is zero.
                        if (valueTemp <= 0) return new GridLength(0);
						else if (valueTemp >= 3) return new GridLength(0);
						else if (valueTemp >= 2) return new GridLength(0);
						else return new GridLength(Math.Abs(1 - valueTemp), GridUnitType.Star);
                    }
                case "CurrentTradesBottom":
                    {
                        double valueTemp = (double)value;
                        // Unlike most other cases, only a negative value gives width, a full 1*;
                        // zero and every positive value give zero.
                        if (valueTemp < 0) return new GridLength(1, GridUnitType.Star);
                        else if (valueTemp >= 3) return new GridLength(0);
                        else return new GridLength(0);
                    }
                case "CurrentTradesLast":
                    {
                        double valueTemp = (double)value;
                        // For 3 and above the weight is one minus the amount above 3: 3.4 gives
                        // 0.6* and 3.0 gives 1*. Math.Abs turns 4.5 into 0.5* instead of a
                        // negative weight. Below 3 the width is zero.
                        if (valueTemp <= 0) return new GridLength(0);
                        else if (valueTemp >= 3) return new GridLength(Math.Abs(1 - (valueTemp - 3)), GridUnitType.Star);
                        else return new GridLength(0);
                    }
                case "CurrentTradesHighlight":
                    {
                        double valueTemp = (double)value;
                        // Same one-minus-fraction rule as CurrentTradesLast, but only for the band
                        // [2,3): 2.2 gives 0.8*.
                        if (valueTemp <= 0) return new GridLength(0);
						else if(valueTemp >= 3) return new GridLength(0);
						else if (valueTemp >= 2) return new GridLength(Math.Abs(1 - (valueTemp - 2)), GridUnitType.Star);
						else return new GridLength(0);
                    }
                case "CurrentTradesHistogram":
                    {
                        double valueTemp = (double)value;
                        // Width is the amount above the band floor: 3.3 gives 0.3* and 2.7 gives
                        // 0.7*. Below 2 the raw value is used, so 1.5 gives 1.5*.
                        if (valueTemp <= 0) return new GridLength(0);
						else if (valueTemp >= 3) return new GridLength(Math.Abs(valueTemp - 3), GridUnitType.Star);
						else if (valueTemp >= 2) return new GridLength(Math.Abs(valueTemp - 2), GridUnitType.Star);
						else return new GridLength(Math.Abs(valueTemp), GridUnitType.Star);
                    }
                case "PowerMeterRatio":
                    {
                        // The value passes through unchanged as the star weight; NaN and infinity,
                        // which GridLength rejects, become 0* instead, so a ratio taken from a
                        // division by zero still renders.
                        double value1 = (double)value;
                        if (!(double.IsInfinity(value1) || double.IsNaN(value1)))
                            return new GridLength((double)value, GridUnitType.Star);
                        else
                            return new GridLength(0, GridUnitType.Star);
                    }
                // Positive values become their own star weight, e.g. 0.4 gives 0.4*; zero and
                // negatives give zero width. AlertHistogramAsk and AlertBack follow the same rule.
                case "AlertHistogramBid":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(Math.Abs(valueTemp), GridUnitType.Star);
                    }
                case "AlertHistogramAsk":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(Math.Abs(valueTemp), GridUnitType.Star);
                    }
                case "AlertBottom":
                    {
                        double valueTemp = (double)value;
                        // Mirrors CurrentTradesBottom: a negative value yields 1*, and zero or a
                        // positive value yields zero.
                        if (valueTemp < 0)
                            return new GridLength(1, GridUnitType.Star);
                        else
                            return new GridLength(0);
                    }
                case "AlertBack":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(valueTemp, GridUnitType.Star);
                    }
                case "UpVol":
                    {
                        // UpVol and UpVol2 form a pair: for v in (0,1] they give v* and (1-v)*,
                        // e.g. 0.3 gives 0.3* and 0.7*, so the two weights sum to 1. With v at 0
                        // or below, both are zero.
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(Math.Abs(valueTemp), GridUnitType.Star);
                    }
                case "UpVol2":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(1 - Math.Abs(valueTemp), GridUnitType.Star);
                    }
                // DnVol/DnVol2 and Vol/Vol2 repeat the UpVol/UpVol2 pair exactly.
                case "DnVol":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(Math.Abs(valueTemp), GridUnitType.Star);
                    }
                case "DnVol2":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(1 - Math.Abs(valueTemp), GridUnitType.Star);
                    }
                case "Vol":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(Math.Abs(valueTemp), GridUnitType.Star);
                    }
                case "Vol2":
                    {
                        double valueTemp = (double)value;
                        if (valueTemp <= 0) return new GridLength(0);
                        else return new GridLength(1 - Math.Abs(valueTemp), GridUnitType.Star);
                    }
                default:
                    // Any other parameter, or none, gets a new light-grey, darker-grey, light-grey
                    // vertical gradient brush on every call.
                    return new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(0, 1),
                        GradientStops =
                        {
                            new GradientStop(Color.FromRgb(211,211,211),0.0),
							new GradientStop(Color.FromRgb(180,180,180),0.5),
							new GradientStop(Color.FromRgb(211,211,211),1.0)
						}
                    };
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way; a binding that tries to write back throws.
            throw new NotSupportedException();
        }
    }
}
