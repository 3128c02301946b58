/*
 * Chooses the text brush for a cell in the Greeks data grid. A boxed decimal is coloured by its
 * sign, using the up brush when positive and the down brush when negative. Any other value is read
 * as a row name, and only when the converter parameter equals ColumnName.GAP is it looked up in
 * four static sets of row names to pick a category brush. Every other case returns the default
 * brush. The static constructor reads the theme brushes from Application.Current resources and
 * fills the sets once, before the first conversion, so application resources must be reachable
 * when the class is first used.
 */
using PositionAnalyzer.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace PositionAnalyzer.Converter
{
    /// <summary>
    /// GreeksDataGrid Cell Foreground 转换器
    /// </summary>
    [ValueConversion(typeof(object), typeof(SolidColorBrush))]
    public class GreeksDataGridCellForegroundConverter : IValueConverter
    {
        private readonly Regex r = new Regex(@"-?\d+\.?\d+");

        /// <summary>
        /// CurrentPNL
        /// </summary>
        static readonly SolidColorBrush CurrentPNL = new SolidColorBrush(Color.FromRgb(171, 116, 23));

        /// <summary>
        /// ForwardPNL
        /// </summary>
        static readonly SolidColorBrush ForwardPNL = new SolidColorBrush(Color.FromRgb(112, 141, 84));

        /// <summary>
        /// ShockUp
        /// </summary>
        static readonly SolidColorBrush ShockUp = new SolidColorBrush(Color.FromRgb(39, 112, 157));

        /// <summary>
        /// ShockDown
        /// </summary>
        static readonly SolidColorBrush ShockDown = new SolidColorBrush(Color.FromRgb(123, 138, 127));

        /// <summary>
        /// 上涨颜色，红色
        /// </summary>
        static readonly SolidColorBrush UpColor = null;

        /// <summary>
        /// 下跌颜色，绿色
        /// </summary>
        static readonly SolidColorBrush DownColor = null;

        /// <summary>
        /// 自定义颜色
        /// </summary>
        static readonly Brush PureColor = Brushes.White;

        /// <summary>
        /// currentPNLRowNameSet
        /// </summary>
        static readonly HashSet<string> currentPNLRowNameSet = new HashSet<string>();

        /// <summary>
        /// forwardPNLRowNameSet
        /// </summary>
        static readonly HashSet<string> forwardPNLRowNameSet = new HashSet<string>();

        /// <summary>
        /// volShockUpRowNameSet
        /// </summary>
        static readonly HashSet<string> volShockUpRowNameSet = new HashSet<string>();

        /// <summary>
        /// volShockDownRowNameSet
        /// </summary>
        static readonly HashSet<string> volShockDownRowNameSet = new HashSet<string>();

        /// <summary>
        /// 初始化
        /// </summary>
        static GreeksDataGridCellForegroundConverter()
        {
            // The "as" casts give null when a resource exists but is not a SolidColorBrush.
            // FindResource itself throws when a key is missing, so the red and green fallbacks
            // below cover only the wrong-type case.
            UpColor = Application.Current.FindResource("OM_FG_Up") as SolidColorBrush;
            DownColor = Application.Current.FindResource("OM_FG_Down") as SolidColorBrush;

            // This replaces the White initialiser and has no fallback. If the resource is not a
            // Brush, PureColor becomes null, and Convert then returns null as its default.
            PureColor = Application.Current.FindResource("PositionAnalyzer.MajorFG") as Brush;

            // Keeps the sign colouring working when the theme gives no usable brush: red for up
            // and green for down, as the field comments say.
            if (UpColor == null)
            {
                UpColor = Brushes.Red;
            }

            if (DownColor == null)
            {
                DownColor = Brushes.Green;
            }

            // Each set holds every name twice, once bare and once prefixed with
            // RowName.SimsHeader. A row carrying the prefix then gets the same category brush as
            // the plain row.
            currentPNLRowNameSet.Add(RowName.ROW_CURRENT_PNL);
            currentPNLRowNameSet.Add(RowName.ROW_FLOAT_PROFIT_BY_TRADE);

            currentPNLRowNameSet.Add(RowName.SimsHeader + RowName.ROW_CURRENT_PNL);
            currentPNLRowNameSet.Add(RowName.SimsHeader + RowName.ROW_FLOAT_PROFIT_BY_TRADE);

            forwardPNLRowNameSet.Add(RowName.ROW_FORWARD_PNL);
            forwardPNLRowNameSet.Add(RowName.ROW_FORWARD_PNL_BY_TRADE);

            forwardPNLRowNameSet.Add(RowName.SimsHeader + RowName.ROW_FORWARD_PNL);
            forwardPNLRowNameSet.Add(RowName.SimsHeader + RowName.ROW_FORWARD_PNL_BY_TRADE);

            volShockUpRowNameSet.Add(RowName.ROW_VOL_SHOCK_UP_DELTA);
            volShockUpRowNameSet.Add(RowName.ROW_VOL_SHOCK_UP_GAMMA);
            volShockUpRowNameSet.Add(RowName.ROW_VOL_SHOCK_UP_THETA);
            volShockUpRowNameSet.Add(RowName.ROW_VOL_SHOCK_UP_VEGA);
            volShockUpRowNameSet.Add(RowName.ROW_VOL_SHOCK_UP_RHO);
            volShockUpRowNameSet.Add(RowName.ROW_VOL_SHOCK_UP_PNL);

            volShockUpRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_UP_DELTA);
            volShockUpRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_UP_GAMMA);
            volShockUpRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_UP_THETA);
            volShockUpRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_UP_VEGA);
            volShockUpRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_UP_RHO);
            volShockUpRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_UP_PNL);

            volShockDownRowNameSet.Add(RowName.ROW_VOL_SHOCK_DOWN_DELTA);
            volShockDownRowNameSet.Add(RowName.ROW_VOL_SHOCK_DOWN_GAMMA);
            volShockDownRowNameSet.Add(RowName.ROW_VOL_SHOCK_DOWN_THETA);
            volShockDownRowNameSet.Add(RowName.ROW_VOL_SHOCK_DOWN_VEGA);
            volShockDownRowNameSet.Add(RowName.ROW_VOL_SHOCK_DOWN_RHO);
            volShockDownRowNameSet.Add(RowName.ROW_VOL_SHOCK_DOWN_PNL);

            volShockDownRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_DOWN_DELTA);
            volShockDownRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_DOWN_GAMMA);
            volShockDownRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_DOWN_THETA);
            volShockDownRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_DOWN_VEGA);
            volShockDownRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_DOWN_RHO);
            volShockDownRowNameSet.Add(RowName.SimsHeader + RowName.ROW_VOL_SHOCK_DOWN_PNL);
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value skips every check and gets the default brush.
            if (value != null)
            {
                // This is an exact type test. Only a boxed decimal takes the sign branch. A boxed
                // double such as 3.5 goes to the row-name branch as "3.5", matches no set, and so
                // gets the default brush.
                if (value.GetType() == typeof(decimal))
                {
                    decimal tempValue = (decimal)value;
                    // Example: -1.2m returns DownColor and 2m returns UpColor. A value of 0m
                    // matches neither test, leaves the decimal branch and falls through to
                    // PureColor.
                    if (tempValue < 0)
                    {
                        return DownColor;
                    }
                    else if (tempValue > 0)
                    {
                        return UpColor;
                    }
                }
                else
                {
                    string rowName = value.ToString();
                    // Category brushes apply only in the GAP column. In any other column, or with
                    // a null parameter, a recognised row name still gets the default brush.
                    if (!string.IsNullOrEmpty(rowName) && parameter != null && parameter.ToString() == ColumnName.GAP)
                    {
                        // The first matching set wins, checked in the order current PnL, forward
                        // PnL, shock down, shock up. A name added to two sets takes the brush of
                        // the earlier one.
                        if (currentPNLRowNameSet.Contains(rowName))
                        {
                            return CurrentPNL;
                        }
                        else if (forwardPNLRowNameSet.Contains(rowName))
                        {
                            return ForwardPNL;
                        }
                        else if (volShockDownRowNameSet.Contains(rowName))
                        {
                            return ShockDown;
                        }
                        else if (volShockUpRowNameSet.Contains(rowName))
                        {
                            return ShockUp;
                        }
                    }
                }
            }

            // This shared fallback covers null input, zero decimals, names not in any set and
            // non-GAP columns.
            return PureColor;
        }

        /// <summary>
        /// 类型回溯
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion runs one way only. Returning null means no brush is ever turned back
            // into a source value.
            return null;
        }
    }
}
