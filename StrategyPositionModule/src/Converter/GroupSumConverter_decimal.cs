/*
 * Turns one dollar Greek from a group's total row into display text for a WPF binding, with the
 * converter parameter choosing the Greek. Convert scans the group's items, keeps the value from
 * rows flagged as totals and sends non-zero results to the order service's formatter. ConvertBack
 * leaves the source unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using System.Collections.ObjectModel;
using StrategyPositionModule.ViewModels;

namespace StrategyPositionModule.Converter
{
    public class GroupSumConverter_decimal : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string parameter throws here; a null parameter matches no case, so the result
            // is "0".
            string sParameter = (string)parameter;
            ReadOnlyObservableCollection<object> objList = value as ReadOnlyObservableCollection<object>;
            // A value of any other type, including null, shows as an empty string rather than "0".
            if (objList == null)
            {
                return "";
            }
            decimal sum = 0;

            foreach (object item in objList)
            {
                // Every item must be a PositionDataViewModel, or the cast throws.
                var control = (PositionDataViewModel)item;
                // Only total rows count; ordinary position rows are skipped.
                if (control.bIsTotal == true)
                {
                    // Each match assigns rather than adds, so with two total rows the later one
                    // wins; an unknown parameter leaves sum at 0.
                    switch (sParameter)
                    {
                        case "DDelta":
                            sum = control.DDelta;
                            break;

                        case "DGamma":
                            sum = control.DGamma;
                            break;

                        case "PctDGamma":
                            sum = control.PctDGamma;
                            break;

                        case "DVega":
                            sum = control.DVega;
                            break;

                        case "DTheta":
                            sum = control.DTheta;
                            break;

                        case "DRho":
                            sum = control.DRho;
                            break;

                        case "DCharm":
                            sum = control.DCharm;
                            break;

                        case "DVanna":
                            sum = control.DVanna;
                            break;

                        case "PctDVanna":
                            sum = control.PctDVanna;
                            break;

                        case "DVomma":
                            sum = control.DVomma;
                            break;
                        case "DSpeed":
                            sum = control.DSpeed;
                            break;

                        case "DZomma":
                            sum = control.DZomma;
                            break;

                    }
                }
            }

            // Zero bypasses the formatter and shows as plain "0".
            if (sum == 0)
                return "0";

            return StrategyPositionModule.m_objIOrderService.ConvertToDollarGreeksString(sum);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing keeps WPF from writing back, so the binding is effectively
            // one-way.
            return Binding.DoNothing;
        }

    }
}
