/*
 * Holds the position view's shared static state (brushes from the app resources, the user-settings
 * path, the strategy name, a thread-safe greeks total map, tool-window references and a reload
 * flag) together with its mode enums, plus a comparer that orders position rows by a column's
 * displayed text. Because every field is static, all view instances read and write the same
 * values. The comparer turns each cell's text into a number where it can, and falls back to text
 * order when neither cell parses.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;

using I4Framework;
using static I4Framework.Define;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Prism;
using Prism.Regions;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using CommonServiceLocator;

namespace PositionTracker.Views
{
    public partial class PositionTrackerView : UserControl, INotifyPropertyChanged, IMasterWidget, IDisposable
    {
        #region 变量
        /// <summary>
        /// Resolved once, when the type is first set up; the `as` cast leaves a field null if the
        /// resource is not a SolidColorBrush.
        /// </summary>
        public static SolidColorBrush FG_Par = Func.GetResource("OM_FG_Par") as SolidColorBrush;
        public static SolidColorBrush BG_Par = Func.GetResource("OM_BG_Par") as SolidColorBrush;
        public static SolidColorBrush FG_Up = Func.GetResource("OM_FG_Up") as SolidColorBrush;
        public static SolidColorBrush FG_Down = Func.GetResource("OM_FG_Down") as SolidColorBrush;
        /// <summary>
        /// White and Black are built in code, so they do not depend on any resource lookup.
        /// </summary>
        public static SolidColorBrush White = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        public static SolidColorBrush Black = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));

        private static Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();
        /// <summary>
        /// Plain concatenation adds no separator, so AppRootPath must already end with one.
        /// </summary>
        public static string user_setting_file = Prop.AppRootPath + @"UserSetting.ini";
        


        #endregion

        #region calculate
        /// <summary>
        /// Static, so every view instance shares these single window references.
        /// </summary>
        private static ComputeTool Cwin = null;
        public static ColumnSettingWindow setting_win = null;
        #endregion

        #region calculate
        //持仓统计总和
        public static ConcurrentDictionary<string, SumPosGreeks> mapMonthGreeks = new ConcurrentDictionary<string, SumPosGreeks>();
        #endregion

        public static bool bIsReloading = false;
        

        /// <summary>
        /// 只包含普通持仓和全部持仓
        /// </summary>
        public enum PositionType
        {
            /// <summary>
            /// 普通持仓
            /// </summary>
            Normal,
            /// <summary>
            /// 总持仓
            /// </summary>
            All,
            // Tested by the risk-rate queue and the column settings; nothing in this version opens
            // the view in these modes.
            NoEquityOption,
            fromMaster
        }

        public enum SubtotalType
        {
            /// <summary>
            /// 标的依赖分类
            /// </summary>
            Underlying,
            /// <summary>
            /// 合约类型
            /// </summary>
            Contract,
            /// <summary>
            /// 账户分类
            /// </summary>
            Account,
            /// <summary>
            /// 交易所分类
            /// </summary>
            Exchange,
            // Tested by the sub-total filter; the sub-total combo box offers only the four above.
            Category
        };

        /// <summary>
        /// Read once, at type setup, with the given default when nothing is stored; later changes
        /// to the stored value are not seen here.
        /// </summary>
        private static string strStrategyName = Func.GetAppGlobalPermanentData("PositionTracker.StrategyName", "总持仓避险单", false).ToString();
 

        /// <summary>
        /// 希腊字母的计算方式
        /// </summary>
        private enum SortType
        {
            /// <summary>
            /// Ordinals run 0 to 3; the sorter's direction values 2 and 3 behave like Ascending and
            /// Absolute.
            /// </summary>
            Normal,//正常
            Descending,//正数从大到小，负数从正数出发
            Ascending,//负数从大到小，正数从负数出发
            Absolute//绝对值从大到小
        }
    }

    #region 排序方法
    /// <summary>
    /// Sorter
    /// </summary>
    public class SmartPositionListSorter : IComparer<object>
    {
        /// <summary>
        /// the column name with which sort
        /// </summary>
        private string _colName;     

        /// <summary>
        /// Anyone can read this, but only the constructor sets it. A value of 2 sorts ascending, 3
        /// compares absolute values in descending order, and any other value sorts descending.
        /// </summary>
        public int _directionType { get; private set; }
       

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="directionType">排序方向</param>
        public SmartPositionListSorter(int directionType, string colName)
        {
            try
            {
                _directionType = directionType;
                _colName = colName;
               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }           
                   

        /// <summary>
        /// Compare
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(object x, object y)
        {
            try
            {
                // A non-PositionData argument becomes null here. The indexer call below then
                // throws, the catch logs it, and the pair counts as equal.
                PositionData pdx = x as PositionData;
                PositionData pdy = y as PositionData;
                string valx = null;
                string valy = null;
                // Empty cells get a sentinel at the far end of the chosen direction. Direction 2
                // uses +9999999999, which sorts last ascending; any other direction uses
                // -9999999999, which sorts last descending. Either way, blank rows end up at the
                // bottom.
                if (pdx[_colName] == null || string.IsNullOrEmpty(pdx[_colName].ToString()))
                {   //如果此数据为空，则根据排序的方向决定
                    if (_directionType == 2) //soring direction is up
                    {
                        valx = "9999999999";
                    }
                    else
                    {
                        valx = "-9999999999";
                    }
                }
                else valx = pdx[_colName].ToString();

                // A lone "-" means the cell has no number, so it gets the same sentinel as an
                // empty cell.
                if (valx.Equals("-")) //不包含数值
                {
                    if (_directionType == 2) //soring direction is up
                    {
                        valx = "9999999999";
                    }
                    else
                    {
                        valx = "-9999999999";
                    }
                }

                if (pdy[_colName] == null || string.IsNullOrEmpty(pdy[_colName].ToString()))
                {   //如果此数据为空，则根据排序的方向决定
                    if (_directionType == 2) //soring direction is up
                    {
                        valy = "9999999999";
                    }
                    else
                    {
                        valy = "-9999999999";
                    }
                }
                else valy = pdy[_colName].ToString();

                if (valy.Equals("-")) //不包含数值
                {
                    if (_directionType == 2) //soring direction is up
                    {
                        valy = "9999999999";
                    }
                    else
                    {
                        valy = "-9999999999";
                    }
                }

                //剔除掉符号
                //涨跌指标
                if (valx.Contains("▲"))
                {
                    // The arrow marks the sign. For example, "▼1.5%" becomes "-1.5%", and after
                    // the percent step it becomes "-1.5".
                    valx = valx.Split('▲')[1];
                }
                else if (valx.Contains("▼"))
                {
                    valx = "-" + valx.Split('▼')[1];
                }

                if (valy.Contains("▲"))
                {
                    valy = valy.Split('▲')[1];
                }
                else if (valy.Contains("▼"))
                {
                    valy = "-" + valy.Split('▼')[1];
                }

                //百分比
                if (valx.Contains("%"))
                {
                    // This drops the final character, so it only works when the percent sign is
                    // last, as in "12.5%" → "12.5".
                    valx = valx.Remove(valx.Length - 1, 1);
                }

                if (valy.Contains("%"))
                {
                    valy = valy.Remove(valy.Length - 1, 1);
                }

                //绝对值
                if (_directionType == 3)
                {
                    // The sentinel keeps its minus so that blank rows still sort last. Any other
                    // value loses its leading character, so "-1.5" becomes "1.5".
                    if (valx.Contains('-') && !valx.Equals("-9999999999"))
                    {
                        valx = valx.Remove(0, 1);
                    }

                    if (valy.Contains('-') && !valy.Equals("-9999999999"))
                    {
                        valy = valy.Remove(0, 1);
                    }
                }
                decimal x_val, y_val;
                // A failed parse leaves the out value at 0. If only one side parses, the other
                // side is compared as zero.
                bool x_flag = decimal.TryParse(valx, out x_val);
                bool y_flag = decimal.TryParse(valy, out y_val);

                // This is reachable only when stripping left nothing, such as a lone "▲" or "%".
                // That row goes after the other whatever the direction, and if both are empty the
                // result is 1.
                if (valx.Equals("-") || String.IsNullOrEmpty(valx))
                    return 1;

                if (valy.Equals("-") || String.IsNullOrEmpty(valy))
                    return -1;

                // When neither side is numeric, the strings are compared with String.CompareTo,
                // which is culture-aware, and the order is reversed unless the direction is 2.
                if (!x_flag && !y_flag)
                {
                    if (_directionType == 2)
                        return valx.CompareTo(valy);
                    else
                        return valy.CompareTo(valx);
                }
                else
                {
                    // Example with direction 3: "-7" and "5" become 7 and 5, so y.CompareTo(x)
                    // returns negative and 7 comes first.
                    if (_directionType == 2)
                        return x_val.CompareTo(y_val);
                    else
                        return y_val.CompareTo(x_val);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Only reached after a logged exception, so a failed comparison leaves the pair
            // treated as equal.
            return 0;
        }
    }
    #endregion


}
