/*
 * Two WPF value converters that pick foreground brushes from integer codes. FGColorConverter
 * chooses among FlashOrderBoxView's static foreground values by cell type; with parameter "1" it
 * chooses by whether a count is zero instead. ForegroundConverter maps a numeric colour code,
 * optionally qualified by a numeric parameter, to fixed brushes, theme resources, or colours read
 * by property key through Func.GetAppCommonProperty. Both are one-way. Unmatched codes end in a
 * default brush, but wherever a code is read, a value that does not unbox to int throws.
 */
using FlashOrderBox.Views;
using I4Framework;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FlashOrderBox.Converter
{
	internal class FGColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and empty parameters are treated alike. Parameter "1" switches to count mode,
            // and any other text skips both branches and falls to the Par foreground.
            string arg = "";

            if (parameter != null)
                arg = parameter.ToString();

            if (arg == "")
            {
                int CellType = (int)value;

                switch (CellType)
                {
                    case (int)OptionTrader_CellType.Par:
                        return FlashOrderBoxView.OM_FG_Par;
                    case (int)OptionTrader_CellType.Up:
                        return FlashOrderBoxView.OM_FG_Up;
                    case (int)OptionTrader_CellType.Down:
                        return FlashOrderBoxView.OM_FG_Down;
                    case (int)OptionTrader_CellType.UpperLimit:
                        return FlashOrderBoxView.OM_FG_UpperLimit;
                    case (int)OptionTrader_CellType.LowerLimit:
                        return FlashOrderBoxView.OM_FG_LowerLimit;
                    // Unknown cell types fall back to Par, matching BGColorConverter's background
                    // fallback.
                    default:
                        return FlashOrderBoxView.OM_FG_Par;
                }
            }
            else if (arg == "1")
            {
                //계약수
                int number = (int)value;

                // Any non-zero count, negative included, is drawn white. The as cast yields null
                // if the resource is not a SolidColorBrush.
                if (number == 0)
                    return Func.GetResource("DataGridFG") as SolidColorBrush;//값이 0이면 DataGridFG
                else
                    return Brushes.White;
            }

            // Reached only for a non-empty parameter other than "1".
            return FlashOrderBoxView.OM_FG_Par;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

	/// <summary>
	/// Fixed colours are parsed once into static brushes shared by every conversion. Configurable
	/// colours are looked up and parsed into a new brush on each call.
	/// </summary>
	internal class ForegroundConverter : IValueConverter
    {
        static readonly SolidColorBrush brush_555555 = new BrushConverter().ConvertFrom("#555555") as SolidColorBrush;
        static readonly SolidColorBrush brush_888888 = new BrushConverter().ConvertFrom("#888888") as SolidColorBrush;
        static readonly SolidColorBrush brush_0B7BAF = new BrushConverter().ConvertFrom("#0B7BAF") as SolidColorBrush;
        static readonly SolidColorBrush brush_902525 = new BrushConverter().ConvertFrom("#902525") as SolidColorBrush;
        static readonly SolidColorBrush brush_EA8223 = new BrushConverter().ConvertFrom("#EA8223") as SolidColorBrush;
        public object Convert(object value, Type typeTarget, object param, CultureInfo culture)
        {
            // A null code returns transparent before the int cast, so unset cells draw nothing
            // instead of throwing.
            if (value == null) return Brushes.Transparent;

            int colorValue = (int)value;
            int iParam = 0;

            if (param != null)
            {
                // When the parameter is not an integer, int.TryParse leaves iParam at 0, so a
                // malformed parameter behaves like no parameter.
                int.TryParse(param.ToString(), out iParam);
            }

            // Mode 0 is the main palette. Codes missing from the switch, for example 8 or 17, fall
            // out to the final transparent return.
            if (iParam == 0)
            {
                switch (colorValue)
                {
                    case -1:
                        return Brushes.DarkGray;
                    case 0:
                        return Brushes.Transparent;
                    case 1:
                        return brush_0B7BAF;
                    case 2:
                        // Code 2 is the only one that depends on the theme: "Dark" gives #555555,
                        // and any other setting gives #888888.
                        return FlashOrderBoxView.AppExtendedResources == "Dark" ? brush_555555 : brush_888888;
                    case 3:
                        return brush_902525;
                    case 4:
                        return Brushes.Black;
                    case 5:
                        return Brushes.Silver;
                    case 6:
                        return Brushes.White;
                    case 7:
                        return Brushes.Gray;
                    case 11:
                        // Codes 11, 12, 15, 18, 19, 24, 25, 40, 41, 80, 81, 91 and 92 each pass a
                        // property key and a hex colour string to GetAppCommonProperty.
                        // BrushConverter then parses the ToString of the result, creating a new
                        // brush on each call.
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_BidHighLightColor", "#0D96D6").ToString());
                    case 12:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_AskHighLightColor", "#D23636").ToString());

                    case 13:
                        // Codes 13, 14 and 82 share the DataGridFG theme resource; the as cast
                        // yields null if that resource is not a SolidColorBrush.
                        return Func.GetResource("DataGridFG") as SolidColorBrush;

                    case 14:
                        return Func.GetResource("DataGridFG") as SolidColorBrush;

                    case 15:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_PriceNonTradedForegroundColor", "#808080").ToString());

                    case 16:
                        // Codes 0, 16, 42 and 43 are explicitly transparent, so they look the same
                        // as unknown codes.
                        return Brushes.Transparent;

                    case 18:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_BidHighLightForegroundColor", "#FFFFFF").ToString());

                    case 19:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_AskHighLightForegroundColor", "#FFFFFF").ToString());

                    case 24:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_HighPrice", "#D0492D").ToString());

                    case 25:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_LowPrice", "#2FAEE8").ToString());

                    case 40:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_MouseWheelLine", "#FFA500").ToString());

                    case 41:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_CenterLine", "#383838").ToString());
                    
                    case 42:
                        return Brushes.Transparent;

                    case 43:
                        return Brushes.Transparent;

                    case 79:
                        return brush_EA8223;

                    case 80:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_Up", "#FF666D").ToString());

                    case 81:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_Down", "#68AC4E").ToString());

                    case 82:
                        return Func.GetResource("DataGridFG") as SolidColorBrush;

                    case 91:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_BidColor", "#902525").ToString());

                    case 92:
                        return new BrushConverter().ConvertFrom(Func.GetAppCommonProperty("FastOrderBox_AskColor", "#0B7BAF").ToString());
                }
            }
			else if(iParam == 1)
			{
				// Mode 1 inverts the emphasis: code 2 is white, and every other code, listed or
				// not, uses DataGridFG.
				switch(colorValue)
				{
					case 2:
						return Brushes.White;
					default:
						return Func.GetResource("DataGridFG") as SolidColorBrush;
				}
			}

            // Reached for unmatched codes in mode 0 and for any parameter other than 0 or 1, such
            // as "2".
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type typeTarget, object param, CultureInfo culture)
        {
            // One-way only; writing back throws.
            throw new NotSupportedException();
        }
    }
}
