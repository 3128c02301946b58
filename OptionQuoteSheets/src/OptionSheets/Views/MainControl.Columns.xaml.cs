/*
 * Part of the main control that lays out the quote grid. It holds shared lookup tables, theme
 * brushes and data-key lists, and it adds, shows or hides strike columns and month rows.
 * AddColumns appends one column per entry of list_strike after a leading title column, binding
 * each one to a matching Data index. ShowHideColumns maps each column back to its strike, filters
 * it by the two strike selections and by strike_strikePrice_map, then scrolls to m_index when no
 * strike is selected. ShowHideMonth filters rows by month and by their place in each run of six
 * rows, depending on the table's title_tag.
 */
using Newtonsoft.Json;
using OptionQuoteSheets.Properties;
using OptionQuoteSheets.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;

namespace OptionSheets.Views
{
    public partial class MainControl : SimpleSymbolWidget
    {
        #region 欄位屬性定義

        /// <summary>
        /// 系列月對應波動率強置的對應表,EX:201906.10500
        /// </summary>
        public static Dictionary<string, string> dict_SetPRIADJ = new Dictionary<string, string>();

        /// <summary>
        /// 商品對應最小價格變動單位. EX:TX.0.01
        /// </summary>
        public static Dictionary<string, decimal> dict_PointValue = new Dictionary<string, decimal>();

        /// <summary>
        /// Static, so one factory is shared by every instance; it starts as null.
        /// </summary>
        public static Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory = null;

        /// <summary>
        /// 用來記錄到OrderManager交易的帳號
        /// </summary>
        public static Dictionary<int, string> dict_mdiWindow_accMask = new Dictionary<int, string>();
        /// <summary>
        /// 用來記錄到OrderManager交易的帳號是否鎖定
        /// </summary>
        public static Dictionary<int, bool> dict_mdiWindow_isLockAccount = new Dictionary<int, bool>();

        #region 前景色

        /// <summary>
        /// Each brush is resolved once, when the class is first initialised, so a resource later
        /// replaced with another brush is not picked up. The as-cast leaves a field null if the
        /// resource is missing or is not a SolidColorBrush.
        /// </summary>
        public static System.Windows.Media.Brush brush_OM_FG_Par = I4Framework.Func.GetResource("OM_FG_Par", null) as System.Windows.Media.SolidColorBrush;
        public static System.Windows.Media.Brush brush_OM_FG_Up = I4Framework.Func.GetResource("OM_FG_Up", null) as System.Windows.Media.SolidColorBrush;
        public static System.Windows.Media.Brush brush_OM_FG_Down = I4Framework.Func.GetResource("OM_FG_Down", null) as System.Windows.Media.SolidColorBrush;
        public static System.Windows.Media.Brush brush_OM_FG_UpperLimit = I4Framework.Func.GetResource("OM_FG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
        public static System.Windows.Media.Brush brush_OM_FG_LowerLimit = I4Framework.Func.GetResource("OM_FG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;

        public static System.Windows.Media.Brush brush_TextFG = I4Framework.Func.GetResource("TextFG", null) as System.Windows.Media.SolidColorBrush;
        public static System.Windows.Media.Brush brush_BuyFG = I4Framework.Func.GetResource("BuyFG", null) as System.Windows.Media.SolidColorBrush;
        public static System.Windows.Media.Brush brush_SellFG = I4Framework.Func.GetResource("SellFG", null) as System.Windows.Media.SolidColorBrush;

        public static System.Windows.Media.Brush brush_DataGridBG2 = I4Framework.Func.GetResource("DataGridBG2", null) as System.Windows.Media.SolidColorBrush;


        #region 上下限色階

        public static System.Windows.Media.Brush brush_OM_BG_UpperLimit = I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as System.Windows.Media.SolidColorBrush;
        public static System.Windows.Media.Brush brush_OM_BG_LowerLimit = I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as System.Windows.Media.SolidColorBrush;


        #endregion

        #region 標示價外的色階,因公用設限上下限,所以往外延伸
        public static System.Windows.Media.Brush brush_OS_BG_OutPrice = I4Framework.Func.GetResource("OS_BG_OutPrice", null) as System.Windows.Media.SolidColorBrush;

        #endregion


        #endregion

        #region key

        /// <summary>
        /// 要顯示的欄位
        /// </summary>
        public static string[] arr_data_key = new string[] { "BIV_SIV", "Bid_Ask", "TradingPrice_IV", "TV", "ATV", "Position", "TodayPosition", "TodayNetPosition", "BIV_SIV_Change", "Delta", "Gamma", "Theta", "Vega", "Charm", "Vanna", "Vomma", "$Speed", "Zomma", "WingModel", "TradeVolume", "OI", "SkewDelta", "$Gamma", "$Vanna", "$Vomma" };

        /// <summary>
        /// 只有單call或單put的key
        /// </summary>
        public static string[] only_one_call_put_key = new string[] { "Delta", "Gamma", "Theta", "Vega", "Charm", "Vanna", "Vomma", "$Speed", "Zomma", "TradeVolume", "OI", "SkewDelta", "$Gamma", "$Vanna", "$Vomma" };


        #endregion

        #region UserSetting

        /// <summary>
        /// 使用者個人化設定的存檔路徑,包含大商品代號與商品參數的連動
        /// </summary>
        private static readonly string user_setting = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// 取得共用資料夾內的使用者個人化設定的存檔路徑,包含波動率強置的連動
        /// </summary>
        private static readonly string global_user_setting = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";

        #endregion

        #endregion

        /// <summary>
        /// Shows or hides every strike column. Column 0 holds the row titles and is never touched;
        /// any other column's display index minus one is its position in list_strike. A column is
        /// visible only when its strike passes the selection filter and, unless ShowSetPRIADJ is
        /// true, is not a key of strike_strikePrice_map.
        /// </summary>
        public void ShowHideColumns()
        {
            try
            {
                // The foreach cast needs every grid column to be a DataGridTextColumn, as
                // AddColumns creates them; any other column type makes the cast throw, which the
                // catch below logs.
                foreach (DataGridTextColumn column in uc2.quoteTable.dataGrid.Columns) 
                {
                    if (column.DisplayIndex != 0)
                    {
                        // For example, a column at display index 3 stands for list_strike[2];
                        // display order, not the order of the Columns collection, decides the
                        // strike.
                        int index = column.DisplayIndex - 1;
                        // A column with a display index past the end of list_strike has no
                        // strike, so it is hidden.
                        if (index >= list_strike.Count)
                        {
                            column.Visibility = System.Windows.Visibility.Hidden;
                            continue;
                        }
                        decimal strike = list_strike[index];
                        if (index >= 0)
                        {
                            // With both selections empty no strike filter applies; otherwise a
                            // strike must appear in list_strike_show1 or list_strike_show2 to be a
                            // candidate.
                            if (list_strike_show1.Count == 0 && list_strike_show2.Count == 0)
                            {
                                if (viewModel.ShowSetPRIADJ == false)
                                {
                                    // Strikes present in strike_strikePrice_map stay hidden while
                                    // ShowSetPRIADJ is false; the same check repeats in the
                                    // filtered branch below.
                                    if (strike_strikePrice_map.ContainsKey(strike))
                                    {
                                        column.Visibility = System.Windows.Visibility.Hidden;
                                    }
                                    else
                                    {
                                        column.Visibility = System.Windows.Visibility.Visible;
                                    }

                                }
                                else
                                {
                                    column.Visibility = System.Windows.Visibility.Visible;
                                }
                         
                            }
                            else
                            {
                                if (list_strike_show1.Contains(strike) || list_strike_show2.Contains(strike))
                                {
                                    if (viewModel.ShowSetPRIADJ == false)
                                    {
                                        if (strike_strikePrice_map.ContainsKey(strike))
                                        {
                                            column.Visibility = System.Windows.Visibility.Hidden;
                                        }
                                        else
                                        {
                                            column.Visibility = System.Windows.Visibility.Visible;
                                        }

                                    }
                                    else
                                    {
                                        column.Visibility = System.Windows.Visibility.Visible;
                                    }


                                }
                                else
                                {
                                    // A strike outside both selections is hidden whatever
                                    // ShowSetPRIADJ says.
                                    column.Visibility = System.Windows.Visibility.Hidden;
                                }
                            }

                        }
                    }
                }
                // The jump to m_index runs only when no strike filter is active, and only after
                // every column has been updated.
                if (list_strike_show1.Count == 0 && list_strike_show2.Count == 0)
                {
                    JumpToATM(m_index);
                }
            }
            catch (Exception e)
            {
                // A failure is logged and ends the pass, so columns after the failing one keep
                // their previous visibility and the jump is skipped.
                TCoreAPI.Logger.Exception(this, e);
            }

        }

        /// <summary>
        /// Appends columns until the grid has one more column than list_strike has strikes, the
        /// extra one being the leading title column. Nothing is removed, so a grid that already has
        /// enough columns is left as it is.
        /// </summary>
        public void AddColumns(UserControlQuoteTable uc_quote_table)
        {
            int x = 0;
            // Each column takes its cell style from the quote table's "DataCellStyleTemplate" resource; without it, or if the body keeps throwing, no column is added and this loop never ends.
            while (list_strike.Count + 1 > uc_quote_table.dataGrid.Columns.Count)
            {
                try
                {
                    int nowCount = uc_quote_table.dataGrid.Columns.Count;
                    if (uc_quote_table.Resources.Contains("DataCellStyleTemplate"))
                    {
                        DataGridTextColumn column = new DataGridTextColumn();
                        // Every strike column gets a fixed width of 80 device-independent pixels.
                        column.Width = new System.Windows.Controls.DataGridLength(80);
                        var style = uc_quote_table.Resources["DataCellStyleTemplate"] as System.Windows.Style;
                        column.CellStyle = style;
                        // The binding follows the column count at the time of adding: the first
                        // column binds to Title and column n binds to Data[n-1]. An empty grid
                        // with three strikes therefore gets Title, Data[0], Data[1] and Data[2].
                        column.Binding = new System.Windows.Data.Binding(nowCount == 0 ? "Title" : "Data[" + (nowCount - 1) + "]");
                        uc_quote_table.dataGrid.Columns.Add(column);
                        decimal strike = list_strike[x];
                    }
                    x++;
                }
                catch (Exception ex)
                {
                    // A failed pass is only logged; the while condition is checked again, so the
                    // next pass retries with the same column count.
                    this.logger.Error(this, ex);
                }
            }
        }
        /// <summary>
        /// Shows or collapses every row of the quote grid by setting its RowVisibility. A row's
        /// place in its run of six, the item index mod 6, decides what the current title_tag shows:
        /// keys in only_one_call_put_key keep places 0, 1 and 4, WingModel keeps all six, and every
        /// other key hides place 3. When list_month_show has entries, rows of months not in it are
        /// collapsed instead.
        /// </summary>
        public void ShowHideMonth()
        {

            foreach (QuoteTableData item in m_quoteTable.dataGrid.Items)
            {
                if (list_month_show.Count == 0)
                {
                    // IndexOf gives the row's position in the full item list, collapsed rows
                    // included. For example, row 9 has place 9 % 6 = 3, so it is collapsed for
                    // Bid_Ask but shown for WingModel.
                    int key_index = m_quoteTable.dataGrid.Items.IndexOf(item); ;
                    if (only_one_call_put_key.Contains(uc2.quoteTable.title_tag))
                    {
                        if (key_index % 6 == 0 || key_index % 6 == 1 || key_index % 6 == 4)
                        {
                            item.RowVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            item.RowVisibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (uc2.quoteTable.title_tag == "WingModel")
                        {
                            item.RowVisibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            if (key_index % 6 == 3)
                            {
                                item.RowVisibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                item.RowVisibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }

                }
                else
                {
                    // With a month filter, a row of a listed month gets the same place-based rule
                    // as above, and any other row is collapsed.
                    if (list_month_show.Contains(item.Month))
                    {
                        int key_index = m_quoteTable.dataGrid.Items.IndexOf(item); ;
                        if (only_one_call_put_key.Contains(uc2.quoteTable.title_tag))
                        {
                            if (key_index % 6 == 0 || key_index % 6 == 1 || key_index % 6 == 4)
                            {
                                item.RowVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                item.RowVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            if (uc2.quoteTable.title_tag == "WingModel")
                            {
                                item.RowVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                if (key_index % 6 == 3)
                                {
                                    item.RowVisibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    item.RowVisibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        item.RowVisibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the grid to the row index held in m_index through JumpToATM, as ShowHideColumns
        /// does when no strike is selected.
        /// </summary>
        public void Test()
        {
            int temp = m_index;
            JumpToATM(temp);
        }
    }






}
