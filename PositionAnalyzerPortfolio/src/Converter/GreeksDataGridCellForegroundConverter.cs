/*
 * Chooses a foreground brush for a Greeks grid cell. Decimal values get an up or down brush by
 * sign, taken from application resources, with red and green as fallbacks. Other values are read
 * as row names and are matched against four fixed sets to pick a row-group brush, but only in the
 * gap column. Everything else, including zero, gets the major foreground brush. The static
 * constructor reads its resources from Application.Current, so it needs an application to exist.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

using PositionAnalyzerPortfolio.Model;

namespace PositionAnalyzerPortfolio.Converter;

[ValueConversion(typeof(object), typeof(SolidColorBrush))]
public class GreeksDataGridCellForegroundConverter : IValueConverter
{
    /// <summary>
    /// Fixed row-group brushes for the gap column. The hex in each trailing comment is the same RGB
    /// triple.
    /// </summary>
    private static readonly SolidColorBrush CurrentPNL = new(Color.FromRgb(171, 116, 23));  //AB7417
    private static readonly SolidColorBrush ForwardPNL = new(Color.FromRgb(112, 141, 84));  //708D54
    private static readonly SolidColorBrush ShockUp = new(Color.FromRgb(39, 112, 157));   //27709D
    private static readonly SolidColorBrush ShockDown = new(Color.FromRgb(123, 138, 127));  //7B8A7F

    /// <summary>
    /// These starting values are replaced in the static constructor.
    /// </summary>
    private static readonly SolidColorBrush UpColor = null;
    private static readonly SolidColorBrush DownColor = null;
    private static readonly Brush PureColor = Brushes.White;

    /// <summary>
    /// Each set holds its group's row names both bare and with RowName.SimsHeader prefixed, so sim
    /// rows match too.
    /// </summary>
    private static readonly HashSet<string> currentPNLRowNameSet = [];
    private static readonly HashSet<string> forwardPNLRowNameSet = [];
    private static readonly HashSet<string> volShockUpRowNameSet = [];
    private static readonly HashSet<string> volShockDownRowNameSet = [];

    private readonly Regex r = new(@"-?\d+\.?\d+");

    static GreeksDataGridCellForegroundConverter()
    {
        // FindResource throws when a key is missing. The null checks below only catch a resource
        // that is not a SolidColorBrush.
        UpColor = Application.Current.FindResource("OM_FG_Up") as SolidColorBrush;
        DownColor = Application.Current.FindResource("OM_FG_Down") as SolidColorBrush;
        PureColor = Application.Current.FindResource("PositionAnalyzerPortfolio.MajorFG") as Brush;

        if (UpColor == null)
        {
            UpColor = Brushes.Red;
        }
        if (DownColor == null)
        {
            DownColor = Brushes.Green;
        }

        currentPNLRowNameSet.Add(RowName.ROW_CURRENT_PNL);
        currentPNLRowNameSet.Add(RowName.SimsHeader + RowName.ROW_CURRENT_PNL);

        forwardPNLRowNameSet.Add(RowName.ROW_FORWARD_PNL);
        forwardPNLRowNameSet.Add(RowName.SimsHeader + RowName.ROW_FORWARD_PNL);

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

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value != null)
        {
            // The exact type is compared, so a boxed double or int is not colored by sign and
            // falls to the row-name branch instead.
            if (value.GetType() == typeof(decimal))
            {
                decimal realValue = (decimal)value;

                // Example: -3.5m gives DownColor, 2m gives UpColor, and 0m falls through to
                // PureColor.
                if (realValue < decimal.Zero)
                {
                    return DownColor;
                }
                else if (realValue > decimal.Zero)
                {
                    return UpColor;
                }
            }
            else
            {
                string rowName = value.ToString();
                if (!string.IsNullOrEmpty(rowName))
                {
                    // Row-group colors apply only when the binding's parameter names the gap
                    // column. Other columns keep PureColor for text.
                    if (parameter != null && parameter.ToString() == ColumnName.COLUMN_NAME_GAP)
                    {
                        // Checks run in the order current, forward, shock down, shock up. A name
                        // in more than one set takes the first match.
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
        }

        return PureColor;
    }

    /// <summary>
    /// One-way only: returns null whatever is passed.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
