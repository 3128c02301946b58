/*
 * Handles the position detail grid's column sorting, the reset of the whole view, the subtotal
 * grouping switch, subtotal row selection, the extend popup's delayed close and the call/put
 * filter items. Sorting is driven by two shared fields, m_sortDetailColumn and
 * m_intDetailSortCount: each header click advances a per-column step that picks both the header
 * look and the order used by PositionListSort. Reset runs in two halves. The click handler sets
 * bIsReloading, enqueues a token and starts or resumes a Reset_Worker. Reset then drains the
 * queue, clears the view model's collections on the UI thread and restores every header to its
 * normal look.
 */
#region Using 引用命名空間

using System;
using System.Windows;
using I4Framework;
using static I4Framework.Define;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PositionTracker.DataModels;
using PositionTracker.ViewModels;
using Puzzle.Predefine.Interfaces;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Linq;
using Prism.Events;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using CommonServiceLocator;
using Puzzle.Predefine.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;

#endregion

namespace PositionTracker.Views
{
    public partial class PositionTrackerView : System.Windows.Controls.UserControl, INotifyPropertyChanged, IMasterWidget
    {
        #region 函式

        /// <summary>
        /// DataGrid - Sorting
        /// </summary>
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Every failure is written to the system log with its stack trace instead of reaching
            // the grid's event caller.
            try
            {
                if (e.Column == null)
                {
                    return;
                }

                // Marking the event handled stops the DataGrid's own sort, so the rows are ordered
                // only by PositionListSort below.
                e.Handled = true;
                string header = e.Column.Header.ToString();

                // 若不允許排序，則直接離開
                if (m_listUnSupportSortDetailHeader.Contains(header) == true)
                {
                    // The event is already marked handled, so a click on a column in this list
                    // changes neither the order nor the header look.
                    return;
                }

                // 頁籤為「明細」
                if (this.m_sortDetailColumn == null || this.m_sortDetailColumn.Equals(e.Column) == false)
                {
                    // 若為新欄位 則重置為第一次(鍵)
                    m_intDetailSortCount = 1;
                    // The old column's header is reset before m_sortDetailColumn moves on, because
                    // SetDetailColumnHeaderStyle always styles whatever m_sortDetailColumn holds
                    // at call time. On the first click, m_sortDetailColumn is null, so the reset
                    // call styles nothing.
                    if (m_sortDetailColumn != null)
                    {
                        header = m_sortDetailColumn.Header.ToString();
                    }
                    SetDetailColumnHeaderStyle(header, 0);
                    m_sortDetailColumn = e.Column;
                    header = e.Column.Header.ToString();
                    // A newly clicked column always starts at step 1, which is the Descending
                    // look.
                    SetDetailColumnHeaderStyle(header, 1);
                }
                else
                {
                    // 同欄位的狀況之下，累加排序次數
                    m_intDetailSortCount++;

                    // Columns that support an absolute order cycle through three steps: 1
                    // Descending, 2 Ascending, 3 Absolute, and a fourth click wraps back to 1. All
                    // other columns cycle through two steps, and a third click wraps to 1.
                    if (m_listSupportAbsoluteDetailHeader.Contains(header) == true)
                    {
                        // 若超過三次，則變為第一次(鍵)
                        if (m_intDetailSortCount == 4)
                        {
                            m_intDetailSortCount = 1;
                        }
                    }
                    else
                    {
                        // 若超過兩次，則變為第一次(鍵)
                        if (m_intDetailSortCount == 3)
                        {
                            m_intDetailSortCount = 1;
                        }
                    }

                    // The step number is passed straight through as the style type, so a step of 3
                    // can only occur for columns in the absolute list.
                    switch (m_intDetailSortCount)
                    {
                        case 1:
                            SetDetailColumnHeaderStyle(header, 1);
                            break;
                        case 2:
                            SetDetailColumnHeaderStyle(header, 2);
                            break;
                        case 3:
                            SetDetailColumnHeaderStyle(header, 3);
                            break;
                    }
                }

                
                // Reached for both a new column and a repeated click, after m_sortDetailColumn and
                // m_intDetailSortCount have been updated.
                PositionListSort(e.Column);
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        // Reset Button
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A click is ignored while a reset or a sort is running. bIsReloading stays true
                // until Reset finishes, including its five-second pause.
                if (bIsReloading || bIsSorting)
                {
                    return;
                }

                bIsReloading = true;

                // The view model's sort timer is disposed and cleared before the reset is queued,
                // so it cannot fire during the reset.
                if (viewModel.timer_sort != null)
                {
                    viewModel.timer_sort.Dispose();
                    viewModel.timer_sort = null;
                }
                // The token's text does not matter, because Reset only drains the queue. Several
                // queued tokens still produce a single reset pass.
                ResetQueue.Enqueue("reset");
                if (reset_Worker == null)
                {
                    // The worker is created on the first reset and kept afterwards; every later
                    // click resumes that same instance.
                    reset_Worker = new Reset_Worker(this);
                    reset_Worker.Start();
                }
                else
                {
                    reset_Worker.Resume();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        // Reset
        public void Reset(object state)
        {
            try
            {
                // Emptying the queue first means the tokens queued so far are absorbed by this
                // single pass.
                while (ResetQueue.TryDequeue(out string task))
                {

                }

                // A fresh GUID replaces the view model's txid on every reset.
                viewModel.txid = Guid.NewGuid().ToString();

                viewModel.ResetWorker();

                // The bound collections and the view model's maps and lists are cleared inside
                // Dispatcher.Invoke, so the clearing happens on the UI thread. The worker waits
                // until the clearing has finished.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    viewModel.MonthGreekSummaries.Clear();
                    viewModel.PositionLists.Clear();
                    Logger.Debug(this, "[Reset] PositionLists.Clear");

                    viewModel._mapPositionKey.Clear();
                    viewModel._groupList.Clear();
                    viewModel._postrackList.Clear();
                });
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResetSortHeaderStyle();
                });
                ResetSortHeaderStyle();

                // The UI is rebuilt only after the clearing above has finished, because
                // Dispatcher.Invoke blocks until then.
                viewModel.InitUI();
                viewModel.setSubTitle();
                // The flag stays set for five more seconds after the rebuild, and reset clicks are
                // rejected during that time.
                Thread.Sleep(5000);
                bIsReloading = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        // 重設明細與匯總的欄位顯示樣式
        public void ResetSortHeaderStyle()
        {
            try
            {
                string header = null;

                // The counters go back to 0 while the remembered columns are kept. The next click
                // on the same column therefore takes the repeat branch, raises the count to 1 and
                // shows Descending again.
                m_intSummarySortCount = 0;
                if (m_sortSummaryColumn != null)
                {
                    header = m_sortSummaryColumn.Header.ToString();
                    this.SetSummaryColumnHeaderStyle(header, 0);
                }

                m_intDetailSortCount = 0;
                if (m_sortDetailColumn != null)
                {
                    header = m_sortDetailColumn.Header.ToString();
                    this.SetDetailColumnHeaderStyle(header, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        // 設定明細欄位顯示樣式
        public void SetDetailColumnHeaderStyle(string header, int type)
        {
            try
            {
                string style = null;
                // The type maps 0 Normal, 1 Descending, 2 Ascending and 3 Absolute. For any other
                // value, style stays null and the resource key ends in a bare underscore.
                switch (type)
                {
                    case 0:
                        style = "Normal";
                        break;
                    case 1:
                        style = "Descending";
                        break;
                    case 2:
                        style = "Ascending";
                        break;
                    case 3:
                        style = "Absolute";
                        break;
                }

                // The header text only chooses which family of styles to use; the style is always
                // applied to m_sortDetailColumn. Nothing happens while no column is remembered.
                if (this.m_sortDetailColumn != null)
                {
                    // Headers are compared with localized resource text, so the match depends on
                    // the current language resources. Each branch builds a new Style based on the
                    // named resource with the step suffix, for example
                    // "GammaColumnHeaderStyle_Ascending".
                    if (header.Equals((I4Framework.Func.GetResource("PositionReport.k101", "持仓 Delta")).ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("PosDeltaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionReport.k102", "$Delta").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DDeltaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.1%Delta", "1%$Delta").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("1%DeltaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.Gamma", "$Gamma").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("GammaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionReport.k100", "1%$Gamma").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DGammaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionReport.k103", "$Theta").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DThetaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionReport.k104", "$Vega").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DVegaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionReport.k105", "$Rho").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DRhoColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.Charm", "$Charm").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DCharmColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.Vanna", "$Vanna").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DVannaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.1%Vanna", "1%Vanna").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("PctDVannaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.Vomma", "$Vomma").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DVommaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.Speed", "$Speed").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DSpeedColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.Zomma", "$Zomma").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DZommaColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionTracker.TGrid08", "$时间价值").ToString()))
                    {
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DTimeValueColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionReport.k97", "交易所").ToString()))
                    {
                        // The exchange column uses the filter style family. The HasFilter variant
                        // is chosen whenever viewModel.FilterExchange holds any entry.
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = viewModel.FilterExchange.Count > 0 ? TryFindResource("FilterColumnHeaderStyle_HasFilter_" + style) as Style : TryFindResource("FilterColumnHeaderStyle_" + style) as Style };
                    }
                    else if (header.Equals(I4Framework.Func.GetResource("PositionReport.k04", "合约").ToString()))
                    {
                        // The contract column makes the same choice, based on
                        // viewModel.FilterContact.
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = viewModel.FilterContact.Count > 0 ? TryFindResource("FilterColumnHeaderStyle_HasFilter_" + style) as Style : TryFindResource("FilterColumnHeaderStyle_" + style) as Style };
                    }
                    else
                    {
                        // Any header not listed above gets the generic DataGridColumnHeaderStyle
                        // family.
                        m_sortDetailColumn.HeaderStyle = new Style(typeof(DataGridColumnHeader)) { BasedOn = TryFindResource("DataGridColumnHeaderStyle_" + style) as Style };
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        // 合計類型變更
        private void comboBox_subTotalType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // The combo index is compared with the enum cast to an int, so the item order must
                // match SubtotalType: 0 Underlying, 1 Contract, 2 Account, 3 Exchange. Choosing
                // the current type again does nothing.
                if (comboBox_subTotalType.SelectedIndex != (int)m_SubtotalType)
                {
                    switch (comboBox_subTotalType.SelectedIndex)
                    {
                        case 0:
                            m_SubtotalType = SubtotalType.Underlying;
                            col_SubTotal_Title.Header = I4Framework.Func.GetResource("PositionTracker.SubTotal.UnderlyingTitle", "标的").ToString();
                            break;
                        case 1:
                            m_SubtotalType = SubtotalType.Contract;
                            col_SubTotal_Title.Header = I4Framework.Func.GetResource("PositionTracker.SubTotal.ContractTitle", "合约").ToString();
                            break;
                        case 2:
                            m_SubtotalType = SubtotalType.Account;
                            col_SubTotal_Title.Header = I4Framework.Func.GetResource("PositionTracker.SubTotal.AccountTitle", "账号").ToString();
                            break;
                        case 3:
                            m_SubtotalType = SubtotalType.Exchange;
                            col_SubTotal_Title.Header = I4Framework.Func.GetResource("PositionTracker.SubTotal.ExcahngeTitle", "交易所").ToString();
                            break;
                    }

                    if (viewModel != null)
                    {
                        viewModel.ClearSubTotalQueue();
                        foreach (var item in viewModel.SubTitleSummary2)
                        {
                            // Only hedge symbols starting with "TC.O" and typed "Option" are
                            // unsubscribed from Greeks. The subscriber key is this view's hash
                            // code.
                            if (item.HedgeSymbol.StartsWith("TC.O") && item.HedgeSymbolType == "Option")
                            {
                                PositionTrackerModule.QuoteService.UnSubGreeksEx(item.HedgeSymbol, this.GetHashCode().ToString(), "");
                            }
                        }

                        // The combo is disabled and the subtotal worker stopped before the summary
                        // list is cleared and the recalculation is queued.
                        comboBox_subTotalType.IsEnabled = false;
                        viewModel.StopSutTotalWorker();
                        viewModel.SubTitleSummary2.Clear();

                        //新增計算匯總
                        viewModel.AddCalcSubTotalQueue(3);
                    }
                    // The hedge product and hedge quantity columns get an auto width with a
                    // minimum of 50 for Underlying and Contract. For Account and Exchange they are
                    // shrunk to zero width. Only Underlying shows the hedge button.
                    if (m_SubtotalType == SubtotalType.Underlying || m_SubtotalType == SubtotalType.Contract)
                    {
                        // 只有欄位「標的」出現 對沖按鈕
                        if (m_SubtotalType == SubtotalType.Underlying)
                        {
                            btn_hedge.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            btn_hedge.Visibility = Visibility.Collapsed;
                        }

                        col_HedgeProduct.MinWidth = 50;
                        col_HedgeQty.MinWidth = 50;
                        col_HedgeProduct.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        col_HedgeQty.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                    }
                    else
                    {
                        btn_hedge.Visibility = Visibility.Collapsed;
                        col_HedgeProduct.MinWidth = 0;
                        col_HedgeQty.MinWidth = 0;
                        col_HedgeProduct.Width = new DataGridLength(0);
                        col_HedgeQty.Width = new DataGridLength(0);
                    }

                    // The remembered subtotal row is dropped, because the summary list it came
                    // from has been rebuilt.
                    m_sumPos = null;
                }
            }
            catch
            {
            }

        }

        // 小計選擇變更
        private void SubtotalGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception here is not caught. A selected item that is not a PositionSummary
            // would fail on item.Title.
            Logger.Debug(this, "SubtotalGrid.SelectedIndex=" + SubtotalGrid.SelectedIndex.ToString());
            if (SubtotalGrid.SelectedItem != null)
            {
                var item = SubtotalGrid.SelectedItem as PositionSummary;
                viewModel.SelectedSubTotalTitle = item.Title;
                viewModel.SelectedSubTotltSection = item.Section;
                m_sumPos = item;

                // Selecting a subtotal row clears the selection in the total grid and the detail
                // grid, so only one grid shows a selection at a time.
                TotalGrid.SelectedIndex = -1;
                DetailGrid.SelectedIndex = -1;
            }
            else
            {
                // With nothing selected, both view model fields become empty strings and m_sumPos
                // is cleared.
                viewModel.SelectedSubTotalTitle = "";
                viewModel.SelectedSubTotltSection = "";
                m_sumPos = null;
            }

            // The filter refresh runs on a new thread, so the selection handler returns at once;
            // it also runs when nothing is selected.
            new Thread(() => { viewModel.FilterUpdate(true, false); }).Start();
        }

        private void PART_ExtendPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
            // A one-shot timer calls ClosePupop after 500 ms; the period of 0 means it does not
            // repeat. Any earlier pending timer is disposed first, so only one close is ever
            // pending.
            timer_leave = new Timer(ClosePupop, null, 500, 0);
        }

        private void PART_ExtendPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            // Re-entering within 500 ms disposes the pending timer, so the popup stays open.
            if (timer_leave != null)
            {
                timer_leave.Dispose();
                timer_leave = null;
            }
        }

        private void PART_ExtendPopup_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void PART_ExtendPopup_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void callputItem_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CallPutItem item = sender as CallPutItem;
            // Clicking an item that is already selected does nothing, so a selection cannot be
            // cleared here.
            if (!item.viewModel.IsSelected)
            {
                item.viewModel.IsSelected = true;
                string mark = item.Tag.ToString();
                // The raw tag is stored before it is translated into a symbol mark below.
                select_callputitem = mark;
                // When "Option" is picked, every other item is deselected and any item tagged
                // "Call" is selected again, so Option and Call end up selected together.
                if (mark == "Option")
                {
                    foreach (CallPutItem wItem in stackPanel_cp.Children)
                    {
                        if (wItem != item)
                        {
                            if (wItem.Tag.ToString() != "Call" || wItem.Tag.ToString() != "Put")
                            {
                                wItem.viewModel.IsSelected = false;
                            }
                        }
                        if (wItem != item && wItem.Tag.ToString() == "Call")
                        {
                            wItem.viewModel.IsSelected = true;
                        }
                    }
                }
                else if (mark == "Call" || mark == "Put")
                {
                    // When "Call" or "Put" is picked, the other one is deselected and an "Option"
                    // item keeps its state.
                    foreach (CallPutItem wItem in stackPanel_cp.Children)
                    {
                        if (wItem != item)
                        {
                            if (wItem.Tag.ToString() != "Option")
                            {
                                wItem.viewModel.IsSelected = false;
                            }
                        }

                    }
                }
                else
                {
                    foreach (CallPutItem wItem in stackPanel_cp.Children)
                    {
                        if (wItem != item)
                        {
                            wItem.viewModel.IsSelected = false;
                        }
                    }
                }

                // The tag is turned into the mark passed to GetSymbolList: Call gives ".C.", Put
                // gives ".P.", Underlying gives "U", and Future and Option give ".C.". Underlying
                // and Future also hide the call and put items. Any other tag is passed on
                // unchanged.
                callItem.Visibility = Visibility.Visible;
                putItem.Visibility = Visibility.Visible;
                if (mark == "Call")
                {
                    mark = ".C.";
                }
                else if (mark == "Put")
                {
                    mark = ".P.";
                }
                else if (mark == "Underlying")
                {
                    mark = "U";
                    callItem.Visibility = Visibility.Collapsed;
                    putItem.Visibility = Visibility.Collapsed;
                }
                else if (mark == "Future")
                {
                    mark = ".C.";
                    callItem.Visibility = Visibility.Collapsed;
                    putItem.Visibility = Visibility.Collapsed;
                }
                else if (mark == "Option")
                {
                    mark = ".C.";
                    callItem.Visibility = Visibility.Visible;
                    putItem.Visibility = Visibility.Visible;
                }
                GetSymbolList(m_month, mark);

            }



        }
        #endregion
    }
}
