/*
 * Handles the tab's control events and turns them into view state. Radio and toggle choices become
 * boolean fields or entries in m_dicData, and typed input is filtered and clamped. DataGrid header
 * clicks install custom sorters, and right clicks attach a column-reset menu. A clock overlay
 * edits ViewModel.StartTime or StopTime: m_bIsStartTime is set when the overlay opens and read
 * when the time is confirmed. Hover handlers swap brushes on the matching StrategyDataViewModel in
 * m_dicStrategyData. Profit and loss edits and check boxes post a request to ProfitAndLossQueue,
 * then start or resume one shared worker, and each handler logs and swallows its own exceptions
 * through WriteLog.
 */
using OptionLottery.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OptionLottery.Views
{
    /// <summary>
    /// 開啟抽獎分頁畫面
    /// </summary>
    public partial class OpenLotteryView : UserControl
    {
        #region 函數
        /// <summary>
        /// RadioButton_OrderPrice_Cal_Volatility_Custom-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_OrderPrice_Cal_Volatility_Custom_Checked(object sender, RoutedEventArgs e)
        {
            // Switching to the custom volatility source clears the implied-volatility flag. It
            // copies the view model's custom volatility into m_dicData under the Volatility key,
            // then sets the foreground brush of the implied-percent field from
            // OptionLotteryModule.
            try
            {
                m_bIsVolatilityImplied = false;
                m_dicData["Volatility"] = ViewModel.VolatilityCustom;

                if (ViewModel != null)
                {
                    ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLotteryModule.Text_Enabled_True_Foreground;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_Volatility_Custom_Checked");
            }
        }

        /// <summary>
        /// RadioButton_OrderPrice_Cal_ExpiryDate_Trade-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_OrderPrice_Cal_ExpiryDate_Trade_Checked(object sender, RoutedEventArgs e)
        {
            // Together with the Calendar handler below, this keeps m_bIsTradeDay matching the
            // checked expiry-date radio button: true here, false there.
            try
            {
                m_bIsTradeDay = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_ExpiryDate_Trade_Checked");
            }
        }

        /// <summary>
        /// RadioButton_OrderPrice_Cal_ExpiryDate_Calendar-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_OrderPrice_Cal_ExpiryDate_Calendar_Checked(object sender, RoutedEventArgs e)
        {
            // Clears m_bIsTradeDay; the Trade handler above sets it back to true, so the flag
            // follows whichever of the two radios was checked last.
            try
            {
                m_bIsTradeDay = false;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "RadioButton_OrderPrice_Cal_ExpiryDate_Calendar_Checked");
            }
        }

        /// <summary>
        /// RadioButton_Setting_StopDeal_Range-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Setting_StopDeal_Range_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// RadioButton_Setting_StopDeal_Limit-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Setting_StopDeal_Limit_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// RadioButton_Setting_StopDeal_Market-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Setting_StopDeal_Market_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// RadioButton_Setting_CloasPosInfoByProfit_Market-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Setting_CloasPosInfoByProfit_Market_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// RadioButton_Setting_CloasPosInfoByProfit_Limit-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Setting_CloasPosInfoByProfit_Limit_Checked(object sender, RoutedEventArgs e)
        {

        }
        
        /// <summary>
        /// RadioButton_Setting_CloasPosInfoByProfit_Range-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_Setting_CloasPosInfoByProfit_Range_Checked(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// PlusToggleButton-Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlusToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checking this toggle writes the text "false" under the IsAdjustIVPlus key of
            // m_dicData. MinusToggleButton_UnChecked writes "true" to the same key, so the most
            // recent of the two events decides the entry, and the value is stored as a string
            // rather than a bool.
            try
            {
                m_dicData["IsAdjustIVPlus"] = "false";
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "PlusToggleButton_Checked");
            }
        }

        /// <summary>
        /// MinusToggleButton-UnChecked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinusToggleButton_UnChecked(object sender, RoutedEventArgs e)
        {
            // Writes "true" under IsAdjustIVPlus, the counterpart of PlusToggleButton_Checked,
            // replacing whatever that handler stored.
            try
            {
                m_dicData["IsAdjustIVPlus"] = "true";
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MinusToggleButton_UnChecked");
            }
        }

        /// <summary>
        /// 下單價格抽獎-限價(加/減)切換(減)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingMPToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // For the order-price limit toggle the checked state means subtract (減), so
            // m_bIsLimitPricePlus becomes false; the Unchecked handler below restores true.
            try
            {
                m_bIsLimitPricePlus = false;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SettingMPToggleButton_Checked");
            }
        }

        /// <summary>
        /// 下單價格抽獎-限價(加/減)切換(加)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingMPToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecked means add (加); this and the Checked handler above are the only places in
            // this file that write m_bIsLimitPricePlus.
            try
            {
                m_bIsLimitPricePlus = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SettingMPToggleButton_Unchecked");
            }
        }

        /// <summary>
        /// 獲利時出場驗證機制-限價(加/減)切換(減)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingCloasPosInfoByProfitMPToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Same add/subtract toggle pattern, but for the close-on-profit limit price: checked
            // means subtract, so m_bIsCloasPosInfoByProfitLimitPricePlus becomes false.
            try
            {
                m_bIsCloasPosInfoByProfitLimitPricePlus = false;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SettingCloasPosInfoByProfitMPToggleButton_Checked");
            }
        }

        /// <summary>
        /// 獲利時出場驗證機制-限價(加/減)切換(加)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingCloasPosInfoByProfitMPToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecked means add, so the close-on-profit flag goes back to true.
            try
            {
                m_bIsCloasPosInfoByProfitLimitPricePlus = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SettingCloasPosInfoByProfitMPToggleButton_Unchecked");
            }
        }

        /// <summary>
        /// 整數TextBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IntegerValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects the composed text when it holds any character outside 0-9: setting e.Handled
            // to true stops that text from reaching the box. For example "7" passes, while "7a" or
            // "-" is refused. An empty composition matches nothing and is let through.
            try
            {
                Regex regex = new Regex("[^0-9]+");
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "IntegerValidationTextBox");
            }
        }

        /// <summary>
        /// 小數TextBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Lets through compositions made only of digits with at most one decimal point, such
            // as "5", "." or "2.5". Anything else, such as "-" or "e", is rejected by setting
            // e.Handled.
            try
            {
                Regex regex = new Regex(@"^[0-9]*(?:\.[0-9]*)?$");
                if (regex.IsMatch(e.Text))
                {
                    // A lone point is still refused when the box already contains one, so typing
                    // 1.2 and then another point leaves the text at 1.2. The check reads sender as
                    // a TextBox.
                    if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DecimalValidationTextBox");
            }
        }

        /// <summary>
        /// VolatilityImpliedPerTextBox-TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VolatilityImpliedPerTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Normalizes the implied-volatility percentage held in the view model to at most two
            // decimals and to the range 0 to 100. Each write-back replaces the property, which the
            // bound box then shows.
            try
            {
                if (ViewModel != null)
                {
                    // When more than two digits follow the point, the last character is dropped,
                    // e.g. 12.345 becomes 12.34. One character is removed per pass, which matches
                    // entry one keystroke at a time.
                    if (ViewModel.VolatilityImpliedPer.Contains('.')
                       && ViewModel.VolatilityImpliedPer.Split('.')[1].Length > 2)
                    {
                        ViewModel.VolatilityImpliedPer = ViewModel.VolatilityImpliedPer.Remove(ViewModel.VolatilityImpliedPer.Length - 1);
                    }

                    // The parse reads the already trimmed text. A failed parse, such as an empty
                    // field or a lone point, leaves dValue at 0, which passes both range checks
                    // unchanged.
                    decimal dValue = 0;
                    decimal.TryParse(ViewModel.VolatilityImpliedPer, out dValue);

                    // Values above 100 are clamped to exactly 100, e.g. 150 or 100.25 becomes
                    // "100".
                    if (dValue > 100)
                    {
                        ViewModel.VolatilityImpliedPer = "100";
                    }

                    // Negative values are raised to "0", so with the clamp above the stored
                    // percentage stays within 0 to 100.
                    if (dValue < 0)
                    {
                        ViewModel.VolatilityImpliedPer = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "VolatilityImpliedPerTextBox_TextChanged");
            }
        }

        /// <summary>
        /// 進剔價TextBox-TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_StrikePrice_InD_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the exact text "0" is replaced with "1", so this strike-price field cannot hold
            // a bare zero. Texts such as "00" or "05" are left as typed, and an empty field stays
            // empty.
            try
            {
                if (TextBox_StrikePrice_InD.Text.Equals("0"))
                {
                    TextBox_StrikePrice_InD.Text = "1";
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "TextBox_StrikePrice_InD_TextChanged");
            }
        }

        /// <summary>
        /// 進剔價TextBox-TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_StrikePrice_InU_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same zero-to-one replacement as the InD field, applied to the InU strike-price box.
            try
            {
                if (TextBox_StrikePrice_InU.Text.Equals("0"))
                {
                    TextBox_StrikePrice_InU.Text = "1";
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "TextBox_StrikePrice_InU_TextChanged");
            }
        }


        /// <summary>
        /// 進剔價TextBox-TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_StrikePrice_OutD_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same zero-to-one replacement, applied to the OutD strike-price box.
            try
            {
                if (TextBox_StrikePrice_OutD.Text.Equals("0"))
                {
                    TextBox_StrikePrice_OutD.Text = "1";
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "TextBox_StrikePrice_OutD_TextChanged");
            }
        }

        /// <summary>
        /// 進剔價TextBox-TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_StrikePrice_OutU_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same zero-to-one replacement, applied to the OutU strike-price box.
            try
            {
                if (TextBox_StrikePrice_OutU.Text.Equals("0"))
                {
                    TextBox_StrikePrice_OutU.Text = "1";
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "TextBox_StrikePrice_OutU_TextChanged");
            }
        }

        /// <summary>
        /// TextBox_Profit-TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Profit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Normalizes the take-profit text to at most two decimals and the range 0.1 to 1000.
            // It copies the result into ViewModel.TextBoxProfit and queues a profit/loss update
            // once both the profit and loss texts are filled.
            try
            {
                if (ViewModel != null)
                {
                    // The result is written back to sender, the profit TextBox that raised the
                    // event, rather than to a named control.
                    TextBox tb = sender as TextBox;
                    string strText = tb.Text;
                    string strText_Dec = null;

                    // strText_Dec keeps only the digits after the first point, cut to two when
                    // three are present: "12.345" gives "34". It stays null when there is no
                    // point, which later selects the whole-number branches.
                    if (strText.Contains('.'))
                    {
                        strText_Dec = strText.Split('.')[1];
                        if (strText_Dec.Length > 2)
                        {
                            strText_Dec = strText_Dec.Remove(strText_Dec.Length - 1, 1);
                        }
                    }

                    decimal dValue = 0;
                    // An unparsable text, such as an empty field or a trailing point alone, leaves
                    // dValue at 0.
                    decimal.TryParse(strText, out dValue);

                    //停利點最高為1000以下
                    if (dValue > 1000)
                    {
                        // Above 1000, a whole number becomes "1000", while a value with decimals
                        // keeps them on 999. For example 2000.5 becomes 999.5 and 1234.567 becomes
                        // 999.56, so the result stays within the limit.
                        tb.Text = string.IsNullOrEmpty(strText_Dec) ? "1000" : "999." + strText_Dec;
                    }
                    //停利點最低為0.1以上
                    else if (dValue == 0 && strText.Equals("0"))
                    {
                        // Only the exact text "0" is raised to "0.1". "0.0" or an empty field also
                        // parse to 0, but they fall to the else branch and are kept as typed.
                        tb.Text = "0.1";
                    }
                    else
                    {
                        // Otherwise the text is rebuilt from its integer part and the trimmed
                        // decimals, e.g. 12.345 becomes 12.34. Assigning tb.Text raises
                        // TextChanged again when the text differs, and that re-entered pass leaves
                        // an already normalized text as it is.
                        tb.Text = string.IsNullOrEmpty(strText_Dec) ? strText : strText.Split('.')[0] + "." + strText_Dec;
                    }

                    // The view model receives the corrected text, not the raw input, and the
                    // both-filled check below reads it from there.
                    ViewModel.TextBoxProfit = tb.Text;

                    //只有輸入值皆不為空，才進行停損停利點的更新
                    if (!string.IsNullOrEmpty(ViewModel.TextBoxProfit) && !string.IsNullOrEmpty(ViewModel.TextBoxLoss))
                    {
                        // Posts a SendProfitAndLoss request, then makes sure the worker runs. The
                        // first request creates a Worker_ProfitAndLoss bound to this view and
                        // starts it; later requests resume the existing worker. The request is
                        // enqueued before the worker is started or resumed.
                        ProfitAndLossQueue.Enqueue("SendProfitAndLoss");
                        if (worker_ProfitAndLoss == null)
                        {
                            worker_ProfitAndLoss = new Worker_ProfitAndLoss(this);
                            worker_ProfitAndLoss.Start();
                        }
                        else
                        {
                            worker_ProfitAndLoss.Resume();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "TextBox_Profit_TextChanged");
            }
        }

        /// <summary>
        /// TextBox_Loss-TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Loss_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same normalization as the profit handler, but with the range 0.1 to 100, and the
            // result is stored in ViewModel.TextBoxLoss.
            try
            {
                if (ViewModel != null)
                {
                    TextBox tb = sender as TextBox;
                    string strText = tb.Text;
                    string strText_Dec = null;

                    if (strText.Contains('.'))
                    {
                        // As for profit, only the first two decimals survive, e.g. "5.678" leaves
                        // strText_Dec as "67".
                        strText_Dec = strText.Split('.')[1];
                        if (strText_Dec.Length > 2)
                        {
                            strText_Dec = strText_Dec.Remove(strText_Dec.Length - 1, 1);
                        }
                    }

                    decimal dValue = 0;
                    decimal.TryParse(strText, out dValue);

                    //停損點最高為100以下
                    if (dValue > 100)
                    {
                        // Above 100, a whole number becomes "100", while a value with decimals
                        // keeps them on 99, e.g. 150.25 becomes 99.25.
                        tb.Text = string.IsNullOrEmpty(strText_Dec) ? "100" : "99." + strText_Dec;
                    }
                    //停損點最低為0.1以上
                    else if (dValue == 0 && strText.Equals("0"))
                    {
                        // Only the literal "0" becomes "0.1"; other zero forms pass through
                        // unchanged.
                        tb.Text = "0.1";
                    }
                    else
                    {
                        tb.Text = string.IsNullOrEmpty(strText_Dec) ? strText : strText.Split('.')[0] + "." + strText_Dec;
                    }

                    // The loss is stored before the both-filled check, so a loss edit triggers the
                    // update when a profit text is already present.
                    ViewModel.TextBoxLoss = tb.Text;

                    //只有輸入值皆不為空，才進行停損停利點的更新
                    if (!string.IsNullOrEmpty(ViewModel.TextBoxProfit) && !string.IsNullOrEmpty(ViewModel.TextBoxLoss))
                    {
                        // Same request-then-start-or-resume sequence as for profit. Each edit that
                        // passes the check adds one more request to the queue.
                        ProfitAndLossQueue.Enqueue("SendProfitAndLoss");
                        if (worker_ProfitAndLoss == null)
                        {
                            worker_ProfitAndLoss = new Worker_ProfitAndLoss(this);
                            worker_ProfitAndLoss.Start();
                        }
                        else
                        {
                            worker_ProfitAndLoss.Resume();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "TextBox_Loss_TextChanged");
            }
        }

        #region DataGrid - Sorting

        /// <summary>
        /// DataGrid_Strategy_Sorting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_Strategy_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's built-in sort, so SmartSort's
            // comparer alone decides the row order of the Strategy grid.
            try
            {
                e.Handled = true;
                SmartSort(sender, e.Column, "Strategy");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_Strategy_Sorting");
            }
        }

        /// <summary>
        /// DataGrid_Position_Sorting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_Position_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_Position_Sorting");
            }
        }

        /// <summary>
        /// DataGrid_OrderRecord_Sorting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_OrderRecord_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_OrderRecord_Sorting");
            }
        }

        /// <summary>
        /// DataGrid_ScannerRecord_Sorting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_ScannerRecord_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_ScannerRecord_Sorting");
            }
        }

        /// <summary>
        /// SmartSort
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataGridColumn"></param>
        /// <param name="dataGridType"></param>
        private void SmartSort(object sender, DataGridColumn dataGridColumn, string dataGridType)
        {
            // Toggles the column's direction and installs a matching comparer on the grid's
            // default collection view. A column with no direction yet, or a descending one,
            // becomes ascending; an ascending one becomes descending. Repeated clicks therefore go
            // Ascending, Descending, Ascending.
            try
            {
                dataGridColumn.SortDirection = dataGridColumn.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

                // The default view of ItemsSource is cast to ListCollectionView because CustomSort
                // is defined on that class. If the source yields another view type, the cast
                // throws and the catch logs it.
                var dataView = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource);

                // dataGridType selects the comparer class, and each comparer receives the new
                // direction and the column's SortMemberPath. SortDirection.Value is set just
                // above, so it is never null here. Assigning CustomSort re-sorts the view, while
                // an unmatched type leaves the current order.
                switch (dataGridType)
                {
                    case "Strategy":
                        dataView.CustomSort = new StrategySmartSorter(dataGridColumn.SortDirection.Value, dataGridColumn.SortMemberPath);
                        break;
                    case "Position":
                        dataView.CustomSort = new PositionSmartSorter(dataGridColumn.SortDirection.Value, dataGridColumn.SortMemberPath);
                        break;

                    case "Order":
                        dataView.CustomSort = new OrderSmartSorter(dataGridColumn.SortDirection.Value, dataGridColumn.SortMemberPath);
                        break;
                    case "Scanner":
                        dataView.CustomSort = new ScannerSmartSorter(dataGridColumn.SortDirection.Value, dataGridColumn.SortMemberPath);
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SmartSort");
            }
        }

        #endregion DataGrid - Sorting

        #region DataGrid - PreviewMouseRightButtonUp

        /// <summary>
        /// On each right-button release the shared menu is rebuilt for the Strategy grid and
        /// attached, so its reset item targets the Strategy columns.
        /// </summary>
        private void DataGrid_Strategy_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid_Strategy.ContextMenu = StrategyMenu("Strategy");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_Strategy_MouseRightButtonUp");
            }
        }

        /// <summary>
        /// Same menu rebuild for the Position grid; the Position type wires the reset item to
        /// Position_MenuReset_Click.
        /// </summary>
        private void DataGrid_Position_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid_Position.ContextMenu = StrategyMenu("Position");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_Position_MouseRightButtonUp");
            }
        }

        /// <summary>
        /// Same menu rebuild for the order-record grid, using the Order type.
        /// </summary>
        private void DataGrid_OrderRecord_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid_OrderRecord.ContextMenu = StrategyMenu("Order");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_OrderRecord_MouseRightButtonUp");
            }
        }

        /// <summary>
        /// Same menu rebuild for the scanner-record grid, using the Scanner type.
        /// </summary>
        private void DataGrid_ScannerRecord_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid_ScannerRecord.ContextMenu = StrategyMenu("Scanner");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DataGrid_ScannerRecord_MouseRightButtonUp");
            }
        }

        /// <summary>
        /// StrategyMenu
        /// </summary>
        /// <returns></returns>
        private ContextMenu StrategyMenu(string DataGridType)
        {
            // One menu field serves every grid. Its items are cleared and a single reset item is
            // added, so after a successful call the menu holds exactly one entry wired to the grid
            // named by DataGridType. Clearing drops the previous item together with its Click
            // subscription, so handlers do not pile up.
            try
            {
                if (menu.Items != null)
                {
                    menu.Items.Clear();
                }

                MenuItem item = new MenuItem();
                item.Header = I4Framework.Func.GetResource("OptionLottery.ColumnSetting.Reset", "重置欄位順序").ToString();
                item.Tag = "Reset";
                item.FontSize = 13;

                // Picks the reset handler for the grid; an unmatched DataGridType leaves the item
                // without any Click handler.
                switch (DataGridType)
                {
                    case "Strategy":
                        item.Click += Strategy_MenuReset_Click;
                        break;
                    case "Position":
                        item.Click += Position_MenuReset_Click;
                        break;
                    case "Order":
                        item.Click += Order_MenuReset_Click;
                        break;
                    case "Scanner":
                        item.Click += Scanner_MenuReset_Click;
                        break;
                }

                menu.Items.Add(item);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), false, "StrategyMenu");
            }
            // The menu is returned even when building it threw, so the caller still attaches
            // whatever items it holds.
            return menu;
        }

        /// <summary>
        /// Strategy_MenuReset_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Strategy_MenuReset_Click(object sender, RoutedEventArgs e)
        {
            // Resets the Strategy grid's column order in two steps. It writes the identity order
            // to the INI file, then asks the parent to apply column orders across its tabs. The
            // lock keeps these steps from interleaving with any other code that takes
            // m_objResetToDefaultLock.
            try
            {
                lock (m_objResetToDefaultLock)
                {
                    //1.寫回本地INI檔
                    string str_Strategy_ColumnOrder = "0";
                    // Builds the identity order as comma-separated indexes starting from "0", e.g.
                    // 5 columns give "0,1,2,3,4". A grid with no columns still yields "0".
                    for (int j = 1; j < DataGrid_Strategy.Columns.Count; j++)
                    {
                        str_Strategy_ColumnOrder += string.Format(",{0}", j);
                    }
                    // Stored in m_strFile as UTF-8 under section OptionLotteryColumnSetting, key
                    // OptionLottery_StrategyColumnOrder. The file write happens before the parent
                    // call, and both run inside the lock.
                    TCoreAPI.Util.WriteString("OptionLotteryColumnSetting",
                                              "OptionLottery_StrategyColumnOrder",
                                              str_Strategy_ColumnOrder, m_strFile, "utf-8");

                    //2.到主畫面將所有欄位順序重設
                    parent.SetAllTabStrategyColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Strategy_MenuReset_Click");
            }
        }

        /// <summary>
        /// Position_MenuReset_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Position_MenuReset_Click(object sender, RoutedEventArgs e)
        {
            // Same two-step reset for the Position grid: the identity order is written under key
            // OptionLottery_PositionColumnOrder, then SetAllTabPositionColumnOrder runs on the
            // parent.
            try
            {
                lock (m_objResetToDefaultLock)
                {
                    //1.寫回本地INI檔
                    string str_Position_ColumnOrder = "0";
                    for (int j = 1; j < DataGrid_Position.Columns.Count; j++)
                    {
                        str_Position_ColumnOrder += string.Format(",{0}", j);
                    }
                    TCoreAPI.Util.WriteString("OptionLotteryColumnSetting",
                                              "OptionLottery_PositionColumnOrder",
                                              str_Position_ColumnOrder, m_strFile, "utf-8");

                    //2.到主畫面將所有欄位順序重設
                    parent.SetAllTabPositionColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Position_MenuReset_Click");
            }
        }

        /// <summary>
        /// Order_MenuReset_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Order_MenuReset_Click(object sender, RoutedEventArgs e)
        {
            // Same two-step reset for the order-record grid, under key
            // OptionLottery_OrderColumnOrder, followed by SetAllTabOrderColumnOrder.
            try
            {
                lock (m_objResetToDefaultLock)
                {
                    //1.寫回本地INI檔
                    string str_Order_ColumnOrder = "0";
                    for (int j = 1; j < DataGrid_OrderRecord.Columns.Count; j++)
                    {
                        str_Order_ColumnOrder += string.Format(",{0}", j);
                    }
                    TCoreAPI.Util.WriteString("OptionLotteryColumnSetting",
                                              "OptionLottery_OrderColumnOrder",
                                              str_Order_ColumnOrder, m_strFile, "utf-8");

                    //2.到主畫面將所有欄位順序重設
                    parent.SetAllTabOrderColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Order_MenuReset_Click");
            }
        }

        /// <summary>
        /// Scanner_MenuReset_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Scanner_MenuReset_Click(object sender, RoutedEventArgs e)
        {
            // Same two-step reset for the scanner-record grid, under key
            // OptionLottery_ScannerColumnOrder, followed by SetAllTabScannerColumnOrder.
            try
            {
                lock (m_objResetToDefaultLock)
                {
                    //1.寫回本地INI檔
                    string str_Scanner_ColumnOrder = "0";
                    for (int j = 1; j < DataGrid_ScannerRecord.Columns.Count; j++)
                    {
                        str_Scanner_ColumnOrder += string.Format(",{0}", j);
                    }
                    TCoreAPI.Util.WriteString("OptionLotteryColumnSetting",
                                              "OptionLottery_ScannerColumnOrder",
                                              str_Scanner_ColumnOrder, m_strFile, "utf-8");

                    //2.到主畫面將所有欄位順序重設
                    parent.SetAllTabScannerColumnOrder();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Scanner_MenuReset_Click");
            }
        }

        #endregion

        #region 時間選擇器

        /// <summary>
        /// OpenStartTimeClock_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenStartTimeClock_Click(object sender, RoutedEventArgs e)
        {
            // Opens the clock overlay for the start time. The main grid is disabled while the
            // overlay shows. m_bIsStartTime tells AddClockButton_Click which property to fill, and
            // the clock is preset from the current StartTime.
            try
            {
                MainGrid.IsEnabled = false;
                ClockBorder.Visibility = Visibility.Visible;
                m_bIsStartTime = true;

                //開啟時間時鐘畫面，依照目前的TextBox參數進行設定
                string strHour_Minute = ViewModel.StartTime.ToString("HHmm");
                // HHmm gives four 24-hour digits, e.g. 13:45 becomes "1345". The first two are
                // read as the hour and the last two as the minute.
                int iHour = 0;
                OptionLottery.TimePicker.Meridiem Meridiem = OptionLottery.TimePicker.Meridiem.AM;
                int iHour2 = 0;
                int iMinute = 0;
                int.TryParse(strHour_Minute.Substring(0, 2), out iHour);
                // Converts to 12-hour form: hour 13 becomes 1 PM, 12 becomes 0 PM, and 0 stays 0
                // AM. Hours given to AnalogueTime from here are therefore 0 to 11.
                if (iHour >= 12)
                {
                    Meridiem = OptionLottery.TimePicker.Meridiem.PM;
                    iHour2 = iHour - 12;
                }
                else
                {
                    Meridiem = OptionLottery.TimePicker.Meridiem.AM;
                    iHour2 = iHour;
                }
                int.TryParse(strHour_Minute.Substring(2, 2), out iMinute);
                // A new AnalogueTime replaces the view model's clock value as a whole, rather than
                // the existing one being edited.
                ViewModel.SelectClockTime = new OptionLottery.TimePicker.AnalogueTime(iHour2, iMinute, Meridiem);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "OpenStartTimeClock_Click");
            }
        }

        /// <summary>
        /// OpenStopTimeClock_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenStopTimeClock_Click(object sender, RoutedEventArgs e)
        {
            // Same as the start-time opener, but preset from StopTime, with m_bIsStartTime cleared
            // so the confirmed time goes to StopTime.
            try
            {
                MainGrid.IsEnabled = false;
                ClockBorder.Visibility = Visibility.Visible;
                m_bIsStartTime = false;

                //開啟時間時鐘畫面，依照目前的TextBox參數進行設定
                string strHour_Minute = ViewModel.StopTime.ToString("HHmm");
                int iHour = 0;
                OptionLottery.TimePicker.Meridiem Meridiem = OptionLottery.TimePicker.Meridiem.AM;
                int iHour2 = 0;
                int iMinute = 0;
                // Same 24-to-12-hour split as for the start time, e.g. 09:30 gives hour 9 AM and
                // 21:30 gives hour 9 PM.
                int.TryParse(strHour_Minute.Substring(0, 2), out iHour);
                if (iHour >= 12)
                {
                    Meridiem = OptionLottery.TimePicker.Meridiem.PM;
                    iHour2 = iHour - 12;
                }
                else
                {
                    Meridiem = OptionLottery.TimePicker.Meridiem.AM;
                    iHour2 = iHour;
                }
                int.TryParse(strHour_Minute.Substring(2, 2), out iMinute);
                ViewModel.SelectClockTime = new OptionLottery.TimePicker.AnalogueTime(iHour2, iMinute, Meridiem);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "OpenStopTimeClock_Click");
            }
        }

        /// <summary>
        /// AMPMButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AMPMButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips AM and PM while keeping hour and minute, e.g. 3:20 AM becomes 3:20 PM. A fresh
            // AnalogueTime replaces the old value.
            try
            {
                //目前是上午則按按鈕後變成下午；目前是下午則按按鈕後變成上午
                if (ViewModel.SelectClockTime.Meridiem == OptionLottery.TimePicker.Meridiem.AM)
                {
                    ViewModel.SelectClockTime = new OptionLottery.TimePicker.AnalogueTime(ViewModel.SelectClockTime.Hour,
                                                                                          ViewModel.SelectClockTime.Minute,
                                                                                          OptionLottery.TimePicker.Meridiem.PM);
                }
                else
                {
                    ViewModel.SelectClockTime = new OptionLottery.TimePicker.AnalogueTime(ViewModel.SelectClockTime.Hour,
                                                                                          ViewModel.SelectClockTime.Minute,
                                                                                          OptionLottery.TimePicker.Meridiem.AM);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "AMPMButton_Click");
            }
        }

        /// <summary>
        /// Button_Clock_Close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Clock_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the overlay without applying anything: the main grid is enabled again,
                // and StartTime and StopTime keep their values.
                MainGrid.IsEnabled = true;
                ClockBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Button_Clock_Close");
            }
        }

        /// <summary>
        /// AddClockButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddClockButton_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                // Confirms the picked time. The overlay closes, the 12-hour value is turned back
                // into 24-hour text and parsed, and the result goes to StartTime or StopTime
                // depending on which opener ran last.
                MainGrid.IsEnabled = true;
                ClockBorder.Visibility = Visibility.Collapsed;
                string strTime = null;
                // PM adds 12 to the hour, e.g. 1 PM with minute 45 gives "13:45", and 0 PM gives
                // hour 12. AM keeps the hour as it is. The minute is formatted without zero
                // padding.
                if (ViewModel.SelectClockTime.Meridiem.Equals(OptionLottery.TimePicker.Meridiem.AM))
                {
                    strTime = string.Format("{0}:{1}", ViewModel.SelectClockTime.Hour, ViewModel.SelectClockTime.Minute);
                }
                else
                {
                    strTime = string.Format("{0}:{1}", ViewModel.SelectClockTime.Hour + 12, ViewModel.SelectClockTime.Minute);
                }
                // For a time-only text, DateTime.TryParse fills in today's date. On failure it
                // sets _Time to DateTime.MinValue, so the DateTime.Now seed does not survive a
                // failed parse.
                DateTime _Time = DateTime.Now;
                DateTime.TryParse(strTime, out _Time);

                // m_bIsStartTime was set by whichever opener showed the overlay, so this handler
                // relies on one of the two openers having run first.
                if (m_bIsStartTime)
                {
                    ViewModel.StartTime = _Time;
                }
                else
                {
                    ViewModel.StopTime = _Time;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "AddClockButton_Click");
            }
        }

        #endregion

        #region Button Animation

        /// <summary>
        /// 修改按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditButton_Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // Highlights the edit icon of a strategy row. The image's Tag holds that row's
            // StrategyDataViewModel, and the first entry of m_dicStrategyData that equals it gets
            // the mouse-over brush.
            try
            {
                Image image = sender as Image;
                if (image.Tag != null)
                {
                    StrategyDataViewModel strategyDataViewModel = image.Tag as StrategyDataViewModel;
                    if (strategyDataViewModel != null)
                    {
                        // Entries are compared with Equals, and the loop stops at the first match,
                        // so at most one entry's brush changes per event.
                        foreach (StrategyDataViewModel tmp in m_dicStrategyData.Values)
                        {
                            if (tmp.Equals(strategyDataViewModel))
                            {
                                tmp.EditButton_Brush = OptionLotteryModule.EditButton_IsMouseOver_True_Brush;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "EditButton_Image_MouseEnter");
            }
        }

        /// <summary>
        /// EditButton_Image_MouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditButton_Image_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal edit-icon brush, using the same Tag lookup as the MouseEnter
            // handler.
            try
            {
                Image image = sender as Image;
                if (image.Tag != null)
                {
                    StrategyDataViewModel strategyDataViewModel = image.Tag as StrategyDataViewModel;
                    if (strategyDataViewModel != null)
                    {
                        foreach (StrategyDataViewModel tmp in m_dicStrategyData.Values)
                        {
                            if (tmp.Equals(strategyDataViewModel))
                            {
                                tmp.EditButton_Brush = OptionLotteryModule.EditButton_IsMouseOver_False_Brush;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "EditButton_Image_MouseLeave");
            }
        }

        /// <summary>
        /// 複製按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyButton_Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same Tag lookup as the edit icon, setting the mouse-over brush of the copy icon.
            try
            {
                Image image = sender as Image;
                if (image.Tag != null)
                {
                    StrategyDataViewModel strategyDataViewModel = image.Tag as StrategyDataViewModel;
                    if (strategyDataViewModel != null)
                    {
                        foreach (StrategyDataViewModel tmp in m_dicStrategyData.Values)
                        {
                            if (tmp.Equals(strategyDataViewModel))
                            {
                                tmp.CopyButton_Brush = OptionLotteryModule.CopyButton_IsMouseOver_True_Brush;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CopyButton_Image_MouseEnter");
            }
        }

        /// <summary>
        /// CopyButton_Image_MouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyButton_Image_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal copy-icon brush on the matching strategy entry.
            try
            {
                Image image = sender as Image;
                if (image.Tag != null)
                {
                    StrategyDataViewModel strategyDataViewModel = image.Tag as StrategyDataViewModel;
                    if (strategyDataViewModel != null)
                    {
                        foreach (StrategyDataViewModel tmp in m_dicStrategyData.Values)
                        {
                            if (tmp.Equals(strategyDataViewModel))
                            {
                                tmp.CopyButton_Brush = OptionLotteryModule.CopyButton_IsMouseOver_False_Brush;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CopyButton_Image_MouseLeave");
            }
        }

        /// <summary>
        /// 刪除按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteButton_Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same Tag lookup, setting the mouse-over brush of the delete icon.
            try
            {
                Image image = sender as Image;
                if (image.Tag != null)
                {
                    StrategyDataViewModel strategyDataViewModel = image.Tag as StrategyDataViewModel;
                    if (strategyDataViewModel != null)
                    {
                        foreach (StrategyDataViewModel tmp in m_dicStrategyData.Values)
                        {
                            if (tmp.Equals(strategyDataViewModel))
                            {
                                tmp.DeleteButton_Brush = OptionLotteryModule.DeleteButton_IsMouseOver_True_Brush;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DeleteButton_Image_MouseEnter");
            }
        }

        /// <summary>
        /// DeleteButton_Image_MouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteButton_Image_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal delete-icon brush on the matching strategy entry.
            try
            {
                Image image = sender as Image;
                if (image.Tag != null)
                {
                    StrategyDataViewModel strategyDataViewModel = image.Tag as StrategyDataViewModel;
                    if (strategyDataViewModel != null)
                    {
                        foreach (StrategyDataViewModel tmp in m_dicStrategyData.Values)
                        {
                            if (tmp.Equals(strategyDataViewModel))
                            {
                                tmp.DeleteButton_Brush = OptionLotteryModule.DeleteButton_IsMouseOver_False_Brush;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "DeleteButton_Image_MouseLeave");
            }
        }

        #endregion

        #region 獲利出場/停損出場
        /// <summary>
        /// Checking the profit box posts a SendProfitAndLoss request and starts or resumes the
        /// shared worker. Unlike the text handlers, the request is posted without checking that
        /// both profit and loss texts are filled.
        /// </summary>
        private void CheckBox_Profit_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProfitAndLossQueue.Enqueue("SendProfitAndLoss");
                if (worker_ProfitAndLoss == null)
                {
                    worker_ProfitAndLoss = new Worker_ProfitAndLoss(this);
                    worker_ProfitAndLoss.Start();
                }
                else
                {
                    worker_ProfitAndLoss.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CheckBox_Profit_Checked");
            }
        }

        /// <summary>
        /// Checking the loss box posts the same request and starts the worker on first use or
        /// resumes it afterwards.
        /// </summary>
        private void CheckBox_Loss_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProfitAndLossQueue.Enqueue("SendProfitAndLoss");
                if (worker_ProfitAndLoss == null)
                {
                    worker_ProfitAndLoss = new Worker_ProfitAndLoss(this);
                    worker_ProfitAndLoss.Start();
                }
                else
                {
                    worker_ProfitAndLoss.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CheckBox_Loss_Checked");
            }
        }

        /// <summary>
        /// Unchecking the profit box also posts a request, so both states of the box lead to an
        /// update.
        /// </summary>
        private void CheckBox_Profit_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProfitAndLossQueue.Enqueue("SendProfitAndLoss");
                if (worker_ProfitAndLoss == null)
                {
                    worker_ProfitAndLoss = new Worker_ProfitAndLoss(this);
                    worker_ProfitAndLoss.Start();
                }
                else
                {
                    worker_ProfitAndLoss.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CheckBox_Profit_Unchecked");
            }
        }

        /// <summary>
        /// Unchecking the loss box posts a request in the same way, so each of the four check-box
        /// events queues one update.
        /// </summary>
        private void CheckBox_Loss_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ProfitAndLossQueue.Enqueue("SendProfitAndLoss");
                if (worker_ProfitAndLoss == null)
                {
                    worker_ProfitAndLoss = new Worker_ProfitAndLoss(this);
                    worker_ProfitAndLoss.Start();
                }
                else
                {
                    worker_ProfitAndLoss.Resume();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CheckBox_Loss_Unchecked");
            }
        }
        #endregion
        #endregion 函數
    }
}
