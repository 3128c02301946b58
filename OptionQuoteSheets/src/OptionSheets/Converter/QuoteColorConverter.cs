/*
 * Two multi-value converters pick a quote cell's text and background brushes. values[0] is an
 * ObservableCollection<int> of appearance codes and values[1] is a 1-based position in it. The
 * code at that position selects a brush, mostly from MainControl's static brushes. The text
 * converter accepts only a boxed int position, while the background converter parses the value's
 * text. A missing or non-positive position, or a missing collection, gives the par colour for text
 * and transparent for background.
 */
using OptionSheets.Views;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace OptionSheets.Converter
{
    /// <summary>
    /// 選擇權報價文字顏色
    /// </summary>
    internal class QuoteColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int _quote = -1;
            if (values[1] is int)
            {
                // values[1] is used only when it is a boxed int here, any other value gives the par
                // colour, while the background converter parses its text instead.
                _quote = (int)values[1];
            }
            // Turns the 1-based position into an index, e.g. 3 becomes 2; the default -1 becomes
            // -2 and takes the par branch.
            _quote--;

            if (_quote >= 0)
            {
                var memQApp = values[0] as ObservableCollection<int>;
                if (memQApp == null)
                    return MainControl.brush_OM_FG_Par;

                // The position must not exceed memQApp.Count, or the indexer throws
                // ArgumentOutOfRangeException.
                int _app = memQApp[_quote];
                Brush _colorResult = MainControl.brush_OM_FG_Par;
                // Codes n and n+10 share a colour, e.g. 2 and 12 both give down; 7 and 15–17 give
                // par.
                switch (_app)
                {
                    ///<value 0> Default </value>
                    ///<value 1> Up </value>
                    ///<value 2> Down </value>
                    ///<value 3> UpperLimit </value>
                    ///<value 4> LowerLimit </value>
                    ///<value 5> Orange </value>
                    ///<value 6> TextFG </value>
                    ///<value 8> Buy </value>
                    ///<value 9> Sell </value>
                    ///<value 10~19> 10 ~ 19 </value>
                    case 0:
                    case 10: _colorResult = MainControl.brush_OM_FG_Par; break;
                    case 1:
                    case 11: _colorResult = MainControl.brush_OM_FG_Up; break;
                    case 2:
                    case 12: _colorResult = MainControl.brush_OM_FG_Down; break;
                    case 3:
                    case 13: _colorResult = MainControl.brush_OM_FG_UpperLimit; break;
                    case 4:
                    case 14: _colorResult = MainControl.brush_OM_FG_LowerLimit; break;
                    case 5: _colorResult = Brushes.Orange; break;
                    case 6: _colorResult = MainControl.brush_TextFG; break;
                    case 8:
                    case 18: _colorResult = MainControl.brush_BuyFG; break;
                    case 9:
                    case 19: _colorResult = MainControl.brush_SellFG; break;
                    default: _colorResult = MainControl.brush_OM_FG_Par; break;
                }
                return _colorResult;
            }
            return MainControl.brush_OM_FG_Par;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// 選擇權報價背景顏色
    /// </summary>
    internal class QuoteColorConverterBG : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int _quote = -1;
            if (values[1] != null)
            {
                // Both 3 and "3" are accepted. Unparsable text makes TryParse set _quote to 0,
                // which becomes -1 and yields transparent.
                int.TryParse(values[1].ToString(), out _quote);
            }
            _quote--;

            if (_quote >= 0)
            {
                var memQApp = values[0] as ObservableCollection<int>;
                if (memQApp == null)
                    return Brushes.Transparent;

                // Same range rule as the text converter: a position beyond the collection throws.
                int _app = memQApp[_quote];
                Brush _colorResult = Brushes.Transparent;
                // Codes 0–2, 8 and 9 use the grid's second background, and 10–12, 18 and 19 the
                // out-price background. Limits 3/13 and 4/14 share backgrounds. Codes -1, 5 and 6
                // give transparent.
                switch (_app)
                {
                    ///<value -1> Transparent </value>
                    ///<value 0,1,2,8,9> DataGridBG2 </value>
                    ///<value 3> UpperLimit </value>
                    ///<value 4> LowerLimit </value>
                    ///<value 5,6> Transparent </value>
                    ///<value 10,11,12,18,19> OutPrice </value>
                    ///<value 13> UpperLimit </value>
                    ///<value 14> LowerLimit </value>


                    case -1: _colorResult = Brushes.Transparent; break;
                    case 0:
                    case 1:
                    case 2:
                    case 8:
                    case 9: _colorResult = MainControl.brush_DataGridBG2; break;
                    case 3: _colorResult = MainControl.brush_OM_BG_UpperLimit; break;
                    case 4: _colorResult = MainControl.brush_OM_BG_LowerLimit; break;
                    case 5:
                    case 6: _colorResult = Brushes.Transparent; break;
                    case 10:
                    case 11:
                    case 12:
                    case 18:
                    case 19: _colorResult = MainControl.brush_OS_BG_OutPrice; break;
                    case 13: _colorResult = MainControl.brush_OM_BG_UpperLimit; break;
                    case 14: _colorResult = MainControl.brush_OM_BG_LowerLimit; break;
                    // Codes with no case, such as 7 or 15–17, give white, unlike the text
                    // converter, which returns par for them.
                    default: _colorResult = Brushes.White; break;

                }
                return _colorResult;
            }
            return Brushes.Transparent;
        }

        /// <summary>
        /// Always throws, so this converter only suits one-way bindings.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
