/*
 * Filters and regroups the position rows of the tracker view model and keeps the bound
 * PositionLists collection in step with the result. FilterColumn is driven by a column filter
 * button: it offers the distinct contract, account or exchange values in a dialog, stores the
 * confirmed choice in FilterContact, FilterAccount or FilterExchange, and restyles that column's
 * header. FilterUpdate then passes _postrackList through DataFilter and rebuilds it as group
 * header rows, each followed by its members. It sets each row's IsVisibility from the selected
 * subtotal summary and from the header's expand state, which is carried in m_bIsExpand. Rows shown
 * but absent from the new result are hidden, not removed. New or changed rows are added or
 * replaced on the UI dispatcher, and grouping summary work is queued for the
 * GroupingSummary_Update worker. FilterPositionBySubTotal is the per-row subtotal test that every
 * visibility decision shares.
 */
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Notifications;
using Puzzle.Predefine.Utilities;
using PositionTracker.DataModels;
using PositionTracker.Views;
using TCoreAPI;
using I4Framework;
using System.Windows.Controls;

namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Takes an array of exactly two elements, a ToggleButton and a column key string; any
        /// other shape, or a key other than "Contract0", "Account" or "Exchange", makes the call do
        /// nothing.
        /// </summary>
        private void FilterColumn(object obj)
        {
            Array paramArray = obj as Array;
            if (null != paramArray && 2 == paramArray.Length)
            {
                object item = paramArray.GetValue(0);
                ToggleButton tb = item as ToggleButton;

                if (null != tb)
                {
                    string paraCol = paramArray.GetValue(1) as string;

                    if (null != paraCol)
                    {
                        if (paraCol == "Contract0")
                        {
                            // Builds one dialog item per distinct Product2 value, in order of
                            // first appearance, so rows with A, B, A give the items A and B.
                            var flist = _postrackList.Select(p => p.Product2).Distinct().Select(p => new Puzzle.Predefine.Common.SimpleListItem(p)).ToList();

                            // Re-ticks the values already in FilterContact so the dialog reopens
                            // with the previous choice. A stored value that no longer occurs in
                            // any row gets no item, so it drops out of the filter after the next
                            // confirm.
                            if (FilterContact.Count > 0)
                            {
                                foreach (SimpleListItem item1 in flist)
                                {
                                    if (FilterContact.Contains(item1.Text)) item1.IsSelected = true;
                                }
                            }
                            // The dialog title comes from an application resource; a missing
                            // resource gives an empty title instead of null.
                            string sTitle = Application.Current.TryFindResource("PositionReport.k04.1") as string;
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = sTitle == null ? string.Empty : sTitle,
                                AllItems = new ObservableCollection<SimpleListItem>(flist)
                            },
                                returned =>
                                {
                                    // Only a confirmed dialog replaces the stored filter. If the
                                    // confirmed selection is empty, the list becomes empty, and
                                    // DataFilter treats an empty list as no restriction on
                                    // contracts.
                                    if (returned.Confirmed)
                                    {
                                        FilterContact = returned.SelectedItems.Select(p => p.Text).ToList();
                                    }
                                    // The toggle button shows as checked when the returned
                                    // notification holds at least one selected item.
                                    tb.IsChecked = 0 < returned.SelectedItems.Count();

                                    // Finds the grid column whose header text equals the localized
                                    // "PositionReport.k04" resource, with "Contract0" as its
                                    // fallback, so the style matches the header the user actually
                                    // sees.
                                    foreach (DataGridColumn column in view.DetailGrid.Columns)
                                    {
                                        if (column.Header != null && column.Header.ToString() == I4Framework.Func.GetResource("PositionReport.k04", "Contract0").ToString())
                                        {
                                            // The column that is currently sorted keeps a sort
                                            // header style. A sort count of 1, 2 or 3 is passed on
                                            // to SetDetailColumnHeaderStyle, and any other count
                                            // leaves the style as it is.
                                            if (column == view.m_sortDetailColumn) // this determines which column is sorted
                                            {

                                                switch (view.m_intDetailSortCount)
                                                {
                                                    case 1:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 1);

                                                            break;

                                                        }
                                                    case 2:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 2);


                                                            break;

                                                        }
                                                    case 3:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 3);

                                                            break;

                                                        }
                                                    default:
                                                        {


                                                            break;


                                                        }
                                                }
                                            }
                                            else
                                            {
                                                // An unsorted column only shows whether a filter is
                                                // active: the has-filter style when something is
                                                // selected, otherwise the normal style.
                                                if (returned.SelectedItems.Count() > 0)
                                                    column.HeaderStyle = view.FindResource("FilterColumnHeaderStyle_HasFilter_Normal") as Style;
                                                else
                                                    column.HeaderStyle = view.FindResource("FilterColumnHeaderStyle_Normal") as Style;
                                            }
                                            // Stops after the first column with a matching header.
                                            break;
                                        }
                                    }
                                });
                        }
                        else if (paraCol == "Account")
                        {
                            // Same flow as the contract branch, keyed on AccountID and stored in
                            // FilterAccount.
                            var flist = _postrackList.Select(p => p.AccountID).Distinct().Select(p => new Puzzle.Predefine.Common.SimpleListItem(p)).ToList();
                            if (FilterAccount.Count > 0)
                            {
                                foreach (SimpleListItem item1 in flist)
                                {
                                    if (FilterAccount.Contains(item1.Text)) item1.IsSelected = true;
                                }
                            }
                            string sTitle = Application.Current.TryFindResource("ReportModule.Account") as string;
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = sTitle == null ? string.Empty : sTitle,
                                AllItems = new ObservableCollection<SimpleListItem>(flist)
                            },
                                returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        FilterAccount = returned.SelectedItems.Select(p => p.Text).ToList();
                                    }
                                    tb.IsChecked = 0 < returned.SelectedItems.Count();

                                    foreach (DataGridColumn column in view.DetailGrid.Columns)
                                    {
                                        // The account column is found by its "PositionReport.k03"
                                        // header resource, with "Account" as its fallback.
                                        if (column.Header != null && column.Header.ToString() == I4Framework.Func.GetResource("PositionReport.k03", "Account").ToString())
                                        {
                                            if (column == view.m_sortDetailColumn) // this determines which column is sorted
                                            {

                                                switch (view.m_intDetailSortCount)
                                                {
                                                    case 1:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 1);

                                                            break;

                                                        }
                                                    case 2:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 2);


                                                            break;

                                                        }
                                                    case 3:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 3);

                                                            break;

                                                        }
                                                    default:
                                                        {


                                                            break;


                                                        }
                                                }
                                            }
                                            else
                                            {
                                                if (returned.SelectedItems.Count() > 0)
                                                    column.HeaderStyle = view.FindResource("FilterColumnHeaderStyle_HasFilter_Normal") as Style;
                                                else
                                                    column.HeaderStyle = view.FindResource("FilterColumnHeaderStyle_Normal") as Style;
                                            }
                                            break;
                                        }
                                    }
                                });
                        }
                        else if (paraCol == "Exchange")
                        {
                            // Same flow again, keyed on Exchange and stored in FilterExchange.
                            var flist = _postrackList.Select(p => p.Exchange).Distinct().Select(p => new Puzzle.Predefine.Common.SimpleListItem(p)).ToList();

                            if (FilterExchange.Count > 0)
                            {
                                foreach (SimpleListItem item1 in flist)
                                {
                                    if (FilterExchange.Contains(item1.Text)) item1.IsSelected = true;
                                }
                            }
                            string sTitle = Application.Current.TryFindResource("ReportModule.Exchange") as string;
                            FilterDialogConfirm.Raise(new FilterDialogConfirmNotification()
                            {
                                Title = sTitle == null ? string.Empty : sTitle,
                                AllItems = new ObservableCollection<SimpleListItem>(flist)
                            },
                                returned =>
                                {
                                    if (returned.Confirmed)
                                    {
                                        FilterExchange = returned.SelectedItems.Select(p => p.Text).ToList();
                                    }
                                    tb.IsChecked = 0 < returned.SelectedItems.Count();

                                    foreach (DataGridColumn column in view.DetailGrid.Columns)
                                    {
                                        // The exchange column is found by its "PositionReport.k97"
                                        // header resource, with "Exchange" as its fallback.
                                        if (column.Header != null && column.Header.ToString() == I4Framework.Func.GetResource("PositionReport.k97", "Exchange").ToString())
                                        {
                                            if (column == view.m_sortDetailColumn) // this determines which column issorted
                                            {

                                                switch (view.m_intDetailSortCount)
                                                {
                                                    case 1:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 1);

                                                            break;

                                                        }
                                                    case 2:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 2);


                                                            break;

                                                        }
                                                    case 3:
                                                        {

                                                            view.SetDetailColumnHeaderStyle(column.Header.ToString(), 3);

                                                            break;

                                                        }
                                                    default:
                                                        {


                                                            break;


                                                        }
                                                }
                                            }
                                            else
                                            {
                                                if (returned.SelectedItems.Count() > 0)
                                                    column.HeaderStyle = view.FindResource("FilterColumnHeaderStyle_HasFilter_Normal") as Style;
                                                else
                                                    column.HeaderStyle = view.FindResource("FilterColumnHeaderStyle_Normal") as Style;
                                            }
                                            break;
                                        }
                                    }
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The command is created on first access and then reused. Executing it runs FilterUpdate
        /// with both flags false, so it takes the non-UI path with no forced summary rebuild.
        /// </summary>
        public ICommand FilterCommand
        {
            get
            {
                if (this._filterCommand == null)
                {
                    this._filterCommand = new RelayCommand(new Action(this.DoFilterUpdate));
                }
                return this._filterCommand;
            }
        }


        /// <summary>
        /// A row passes when each non-empty filter list contains the row's matching value; an empty
        /// list places no restriction. For example, with FilterAccount = ["A1"], a row with
        /// AccountID "A2" fails and the later checks are skipped.
        /// </summary>
        public bool DataFilter(PositionData rd)
        {
            bool isVisibility = true;
            if (FilterContact.Count > 0 && !FilterContact.Contains(rd.Product2)) isVisibility = false;
            if (isVisibility && FilterAccount.Count > 0 && !FilterAccount.Contains(rd.AccountID)) isVisibility = false;
            if (isVisibility && FilterExchange.Count > 0 && !FilterExchange.Contains(rd.Exchange)) isVisibility = false;
            // When the view shows all position types, the row must also fall inside the selected
            // subtotal.
            if (isVisibility && view.m_PositionType == PositionTrackerView.PositionType.All)
            {
                isVisibility = isVisibility && FilterPositionBySubTotal(rd);
            }

            return isVisibility;
        }

        /// <summary>
        /// Parameterless wrapper so the method can back a RelayCommand.
        /// </summary>
        private void DoFilterUpdate()
        {
            FilterUpdate();
        }

        /// <summary>
        /// isUI picks between two paths. The UI path also inserts missing group header rows and
        /// queues a summary update when a new member row appears. The other path calls
        /// StartSortGrid and logs any exception. bAcctFilter additionally forces a
        /// clear-then-update of the grouping summaries.
        /// </summary>
        public void FilterUpdate(bool isUI = false, bool bAcctFilter = false)
        {
            //тЁѕтЈќтЙЌТхЂтІЋУ│ЄТќЎ
            List<PositionData> filterPosTracklist = _postrackList.ToList();
            //Т║ЇТ░и№ЄђТ║ЇС║ЋуЁђТ▓љУЋЦТц┐Т▒Бт╝АС╣ъТ▒їС╗░тъќжб╝У▓ХуАюжб╝Тц┐Т▒Бт╝ААуЂіТ┐ёуЂіТю▓сЂдуЁЏС╗ЂТ│х
            if (FilterContact.Count + FilterAccount.Count + FilterExchange.Count > 0)
            {
                // Filtering runs only when at least one of the three lists is non-empty; otherwise
                // every row is kept, and subtotal narrowing happens later through IsVisibility.
                List<PositionData> newFilterList = new List<PositionData>();
                foreach (var rd in filterPosTracklist)
                {
                    if (DataFilter(rd)) newFilterList.Add(rd);
                }
                filterPosTracklist = newFilterList.ToList();
            }
            //тѕЮтДІуАЈТ╝┐Т▓цт┤ЙтѕЌУГ»ТЌЦТќЎт╝ФТљќ
            foreach (var item in filterPosTracklist)
            {
                // Forces the third dot-separated segment of GroupName to equal the row's Product.
                // For example, "Futures.TWF.MX" with Product "MXF" becomes "Futures.TWF.MXF". Any
                // segments after the third are dropped.
                if (!string.IsNullOrEmpty(item.GroupName) && item.GroupName.Split('.').Length >= 3 && item.GroupName.Split('.')[2] != item.Product)
                {
                    item.GroupName = item.GroupName.Split('.')[0] + "." + item.GroupName.Split('.')[1] + "." + item.Product;
                }
            }
            //Тќ╝тѕЮтДІтїќGroupingТ╝┐ТЙЪтѕЮтђЉТфћТИњтЂЦ
            if (filterPosTracklist.Count > 0)
            {
                
                // Groups the rows by GroupName, while newGroupKey records the order in which each
                // group is first seen. Each group's list starts with its header row, followed by
                // its members in input order. Rows a(G1), b(G2), c(G1) become [G1 header, a, c, G2
                // header, b].
                Dictionary<string, List<PositionData>> newdicData = new Dictionary<string, List<PositionData>>();
                List<string> newGroupKey = new List<string>();
                foreach(var pos in filterPosTracklist)
                {
                    // Rows without a group name are logged and left out of the rebuilt list
                    // entirely.
                    if (pos.GroupName.IsNullOrEmpty())
                    {
                        PositionTrackerModule.WriteLog($"[FilterUpdate] null:{pos.PositionKey}", (int)NLoggerLevel.Error);
                        continue;
                    }
                    List<PositionData> targetData = null;
                    if (newdicData.ContainsKey(pos.GroupName))
                    {
                        targetData = newdicData[pos.GroupName];
                    }
                    else
                    {
                        targetData = new List<PositionData>();
                        newdicData.Add(pos.GroupName, targetData);

                        // Header rows are taken from _groupList when one exists, so their
                        // IsExpanded state survives repeated runs. A missing header is created
                        // expanded and remembered there.
                        var gp = _groupList.FirstOrDefault(p => p.GroupName == pos.GroupName);
                        if (gp == null)
                        {
                            gp = new PositionData();

                            gp.GroupName = pos.GroupName;
                            gp.IsGroup = true;
                            gp.IsExpanded = true;
                            gp.ViewModel = this;

                            _groupList.Add(gp);
                        }
                        newGroupKey.Add(pos.GroupName);
                        targetData.Add(gp);
                    }

                    if (targetData != null)
                    {
                        targetData.Add(pos);
                    }
                }

                // Replaces the filtered list with the grouped order. The expand logic below
                // depends on this order, because each header must come before its members.
                filterPosTracklist.Clear();
                foreach (string gp in newGroupKey)
                {
                    foreach (var pos in newdicData[gp])
                    {
                        filterPosTracklist.Add(pos);
                    }
                }
            }

            // newPositionTracklist holds every row this run decides on; rows in PositionLists that
            // are not in it get hidden at the end. addList holds rows not yet present in
            // PositionLists.
            var newPositionTracklist = new List<PositionData>();
            var addList = new List<PositionData>();
            // This branch applies when a subtotal title is selected, when no summary row is
            // selected, or when the selected summary's Section is "ALL".
            if(!String.IsNullOrEmpty(SelectedSubTotalTitle) || SubTitleSelectedSummary == null || SubTitleSelectedSummary.Section == "ALL")
            {

                //тѕЮтДІуАЈТ┐їТ▓цТЙЃТ╝┐сЂЪтѕЮтЇџтЮђтЋородбЕсЂљт«ЏТ║ЇС╝ЋтЂ┐Т▓юуЏќТ┐ёРўєуЂѕт╝от╝▓СИ«(TotalGroupУГ╣тѕЮтЇџтЮђуЂѕт╝о)
                foreach (var pd in filterPosTracklist)
                {
                    // A row with an empty Product is treated as a header, and its IsExpanded value
                    // is carried in m_bIsExpand to the member rows that follow it. The field keeps
                    // its value between calls.
                    if (String.IsNullOrEmpty(pd.Product) && !pd.IsExpanded)
                        m_bIsExpand = false;
                    else if (String.IsNullOrEmpty(pd.Product) && pd.IsExpanded)
                        m_bIsExpand = true;

                    // Members of a collapsed group are hidden and never queued in addList.
                    if (!m_bIsExpand && !String.IsNullOrEmpty(pd.Product))
                    {
                        pd.IsVisibility = false;
                    }
                    else
                    {
                        //Т▓цтѕЮтЇџтЮђуЂџС╝єт╝фС╗ЙуЏєт╝тЮђтЋородбЕсЂљТ║ЇТ░итѕЮтЇџТ▓љу«Џт╝уЃЈТ░░
                        if (view.m_PositionType == PositionTrackerView.PositionType.All)
                        {
                            var filterBySubTotal = FilterPositionBySubTotal(pd);
                            pd.IsVisibility = filterBySubTotal;
                        }
                        else
                        {
                            pd.IsVisibility = true;
                        }

                        // A row whose PositionKey is not yet in PositionLists is queued for
                        // insertion. Each lookup scans a fresh copy of the whole list.
                        if (PositionLists.ToList().FirstOrDefault(p => p.PositionKey == pd.PositionKey) == null)
                        {
                            addList.Add(pd);
                        }
                    }
                    // Every row is recorded, hidden or not, so the final pass does not hide it a
                    // second time.
                    newPositionTracklist.Add(pd);
                }
            }
            else
            {
                // A specific summary row is selected. Rows that match it are recorded, and all
                // others stay out of newPositionTracklist and are hidden by the final pass. This
                // branch queues nothing in addList, so no rows are inserted here.
                foreach (var pd in filterPosTracklist)
                {
                    // In single mode a row matches only when both its Month and its GroupName
                    // equal the selected summary's Section and GroupName.
                    if (_isSingle)
                    {
                        if ((SubTitleSelectedSummary.Section == pd.Month) && (SubTitleSelectedSummary.GroupName == pd.GroupName))
                        {
                            if (view.m_PositionType == PositionTrackerView.PositionType.All)
                            {
                                pd.IsVisibility = FilterPositionBySubTotal(pd);
                            }
                            else
                            {
                                pd.IsVisibility = true;
                            }
                            newPositionTracklist.Add(pd);
                        }
                    }
                    else
                    {
                        // When m_strType names both options and futures, TX option rows are
                        // matched against a summary that mentions "Options.TWF.TX" in its Section
                        // or its GroupName.
                        if ((pd.GroupName.Contains("Options.TWF.TX") && m_strType.Contains("Options") && m_strType.Contains("Futures")))
                        {
                            if (SubTitleSelectedSummary.Section.Contains("Options.TWF.TX") || (!string.IsNullOrEmpty(SubTitleSelectedSummary.GroupName) && SubTitleSelectedSummary.GroupName.Contains("Options.TWF.TX")))
                            {
                                // A non-group summary keeps only the rows of its month. A group
                                // summary keeps the whole group, using the same expand-state
                                // handling as above.
                                if(SubTitleSelectedSummary.IsGroup == false)
                                {
                                    if (SubTitleSelectedSummary.Section == pd.Month)
                                    {
                                        if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                        {
                                            pd.IsVisibility = FilterPositionBySubTotal(pd);
                                        }
                                        else
                                        {
                                            pd.IsVisibility = true;
                                        }
                                        newPositionTracklist.Add(pd);
                                    }
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(pd.Product) && !pd.IsExpanded)
                                        m_bIsExpand = false;
                                    else if (String.IsNullOrEmpty(pd.Product) && pd.IsExpanded)
                                        m_bIsExpand = true;

                                    if (!m_bIsExpand && !String.IsNullOrEmpty(pd.Product))
                                    {
                                        pd.IsVisibility = false;
                                    }
                                    else
                                    {
                                        if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                        {
                                            pd.IsVisibility = FilterPositionBySubTotal(pd);
                                        }
                                        else
                                        {
                                            pd.IsVisibility = true;
                                        }
                                    }
                                    newPositionTracklist.Add(pd);
                                }

                                // Indexing segment 2 is within range because any name that
                                // contains "Options.TWF.TX" has at least three dot-separated
                                // segments. A member whose third segment equals its Product is
                                // moved into the "Options.TWF.TXO" group.
                                if (pd.GroupName.Split('.')[2] == pd.Product && pd.Product != "")
                                {
                                    pd.GroupName = "Options.TWF.TXO";

                                }
                                // Skips the generic matching below, so a row is never recorded
                                // twice.
                                continue;
                            }
                        }
                        // Same treatment for MX futures rows, which are regrouped under
                        // "Futures.TWF.MXF".
                        if ((pd.GroupName.Contains("Futures.TWF.MX") && m_strType.Contains("Options") && m_strType.Contains("Futures")))
                        {
                            if (SubTitleSelectedSummary.Section.Contains("Futures.TWF.MX") || !string.IsNullOrEmpty(SubTitleSelectedSummary.GroupName) && SubTitleSelectedSummary.GroupName.Contains("Futures.TWF.MX"))
                            {
                                if(SubTitleSelectedSummary.IsGroup == false)
                                {
                                    if (SubTitleSelectedSummary.Section == pd.Month)
                                    {
                                        if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                        {
                                            pd.IsVisibility = FilterPositionBySubTotal(pd);
                                        }
                                        else
                                        {
                                            pd.IsVisibility = true;
                                        }
                                        newPositionTracklist.Add(pd);
                                    }
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(pd.Product) && !pd.IsExpanded)
                                        m_bIsExpand = false;
                                    else if (String.IsNullOrEmpty(pd.Product) && pd.IsExpanded)
                                        m_bIsExpand = true;

                                    if (!m_bIsExpand && !String.IsNullOrEmpty(pd.Product))
                                    {
                                        pd.IsVisibility = false;
                                    }
                                    else
                                    {
                                        if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                        {
                                            pd.IsVisibility = FilterPositionBySubTotal(pd);
                                        }
                                        else
                                        {
                                            pd.IsVisibility = true;
                                        }
                                    }
                                    newPositionTracklist.Add(pd);
                                }

                                if (pd.GroupName.Split('.')[2] == pd.Product && pd.Product != "")
                                    pd.GroupName = "Futures.TWF.MXF";

                                continue;
                            }
                        }

                        // Generic non-group summary: a row is kept when its Month equals the
                        // summary's Section and its GroupName equals the summary's GroupName.
                        if (SubTitleSelectedSummary != null && SubTitleSelectedSummary.IsGroup == false)
                        {
                            if (SubTitleSelectedSummary.Section == pd.Month && SubTitleSelectedSummary.GroupName == pd.GroupName)
                            {
                                if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                {
                                    pd.IsVisibility = FilterPositionBySubTotal(pd);
                                }
                                else
                                {
                                    pd.IsVisibility = true;
                                }
                                newPositionTracklist.Add(pd);
                            }
                        }
                        else
                        {
                            // Generic group summary: collapsed members are recorded as hidden.
                            // Expanded or header rows are kept only when the summary's Section
                            // equals the row's GroupName.
                            if (String.IsNullOrEmpty(pd.Product) && !pd.IsExpanded)
                                m_bIsExpand = false;
                            else if (String.IsNullOrEmpty(pd.Product) && pd.IsExpanded)
                                m_bIsExpand = true;

                            if (!m_bIsExpand && !String.IsNullOrEmpty(pd.Product))
                            {
                                pd.IsVisibility = false;
                                newPositionTracklist.Add(pd);
                            }
                            else
                            {
                                if (SubTitleSelectedSummary != null && SubTitleSelectedSummary.Section == pd.GroupName)
                                {
                                    if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                    {
                                        pd.IsVisibility = FilterPositionBySubTotal(pd);
                                    }
                                    else
                                    {
                                        pd.IsVisibility = true;
                                    }
                                    newPositionTracklist.Add(pd);
                                }
                            }
                        }
                    }
                }
            }
            //¤ђљС┐«ТЋБУЂ┐РўіуЏўТ▓цтЇџТ▓цТЅфС╣ъздђ Summary___Visibility TotalGroup
            foreach (var pd in PositionLists.ToList())
            {
                // Rows already displayed that this run did not record are hidden rather than
                // removed, so they keep their place in the collection.
                if (!newPositionTracklist.Contains(pd))
                {
                    pd.IsVisibility = false;
                }
            }

            if(isUI)
            { 
                // Enqueues "clear" before "update" so the summaries are rebuilt from nothing. The
                // worker is created and started only once; after that it is resumed.
                if (bAcctFilter)
                {

                    UpdateGroupingSummaryQueue.Enqueue("clear");

                    UpdateGroupingSummaryQueue.Enqueue("update");

                    if (groupingSummary_Update == null)
                    {
                        groupingSummary_Update = new GroupingSummary_Update(this);
                        groupingSummary_Update.Start();
                    }
                    else
                    {
                        groupingSummary_Update.Resume();
                    }


                    // Each summary flagged isNeedUpdate is notified once, and its flag is reset so
                    // it is not notified again.
                    foreach (var item in SubTitleSummary)
                    {
                        if (item.isNeedUpdate)
                        {
                            item.NotifyUpdate(this);
                            item.isNeedUpdate = false;
                        }
                    }
                }
                bool addNewData = false;

                // Invoke runs synchronously on the UI thread, so addNewData is already set when it
                // is checked after this block.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (PositionData pd in addList)
                    {
                        // A row with a null Symbol is handled as a group header and is added only
                        // when no header with the same GroupName is already in the list.
                        if (pd.Symbol == null)
                        {
                            PositionData sameGP = PositionLists.ToList().FirstOrDefault(p => p.GroupName == pd.GroupName && p.IsGroup == true);
                            if (sameGP == null)
                            {
                                #region Test
                                Logger.Debug(this, "2............. add Gruop " + pd.GroupName);
                                #endregion

                                if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                {
                                    pd.IsVisibility = pd.IsVisibility && FilterPositionBySubTotal(pd);
                                }
                                PositionLists.Add(pd);

                            }
                        }
                        else
                        {
                            // Before a member row is added, any headers in _groupList with the
                            // same group name are added first, so the member appears under a
                            // header.
                            PositionData sameGP = PositionLists.ToList().FirstOrDefault(p => p.GroupName == pd.GroupName && p.IsGroup == true);
                            if (sameGP == null)
                            {
                                _groupList.ForEach(p =>
                                {
                                    if (p.GroupName == pd.GroupName)
                                    {
                                        #region Test
                                        Logger.Debug(this, "3............. add Group " + p.Symbol + " " + p.GroupName);
                                        #endregion


                                        if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                        {
                                            p.IsVisibility = p.IsVisibility && FilterPositionBySubTotal(p);
                                        }
                                        PositionLists.Add(p);
                                    }
                                });
                            }

                            // A member row is identified by Symbol, BrokerID and AccountID. A new
                            // row is appended and marks that summaries need an update; an existing
                            // row is replaced at the same index, so its position in the grid does
                            // not change.
                            PositionData sameHD1 = PositionLists.ToList().FirstOrDefault(p => p.Symbol == pd.Symbol && p.BrokerID == pd.BrokerID && p.AccountID == pd.AccountID);
                            if (sameHD1 == null)
                            {

                                #region Test
                                Logger.Debug(this, "3............. add " + pd.Symbol);
                                #endregion

                                if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                {
                                    pd.IsVisibility = pd.IsVisibility && FilterPositionBySubTotal(pd);
                                }
                                PositionLists.Add(pd);

                                addNewData = true;
                            }
                            else
                            {
                                if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                {
                                    pd.IsVisibility = pd.IsVisibility && FilterPositionBySubTotal(pd);
                                }
                                PositionLists[PositionLists.IndexOf(sameHD1)] = pd;
                            }
                        }
                    }
                }));

                // Only the appending of a new member row queues a summary "update"; replacements
                // do not.
                if (addNewData)
                {
                    UpdateGroupingSummaryQueue.Enqueue("update");

                    if (groupingSummary_Update == null)
                    {
                        groupingSummary_Update = new GroupingSummary_Update(this);
                        groupingSummary_Update.Start();
                    }
                    else
                    {
                        groupingSummary_Update.Resume();
                    }
                }
            }
            else
            {
                // Non-UI path: failures are logged and not rethrown to the caller.
                try
                {
                    if (bAcctFilter)
                    {

                        UpdateGroupingSummaryQueue.Enqueue("clear");

                        UpdateGroupingSummaryQueue.Enqueue("update");

                        if (groupingSummary_Update == null)
                        {
                            groupingSummary_Update = new GroupingSummary_Update(this);
                            groupingSummary_Update.Start();
                        }
                        else
                        {
                            groupingSummary_Update.Resume();
                        }


                        foreach (var item in SubTitleSummary)
                        {
                            if (item.isNeedUpdate)
                            {
                                item.NotifyUpdate(this);
                                item.isNeedUpdate = false;
                            }
                        }
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (PositionData pd in addList)
                        {
                            // Unlike the UI path, this path adds no group headers; each row is
                            // only added or replaced by its Symbol, BrokerID and AccountID
                            // identity.
                            PositionData sameHD1 = PositionLists.FirstOrDefault(p => p.Symbol == pd.Symbol && p.BrokerID == pd.BrokerID && p.AccountID == pd.AccountID);
                            if (sameHD1 == null)
                            {
                                #region Test
                                Logger.Debug(this, "4............. add " + pd.Symbol);
                                #endregion

                                if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                {
                                    pd.IsVisibility = pd.IsVisibility && FilterPositionBySubTotal(pd);
                                }
                                PositionLists.Add(pd);
                            }
                            else
                            {
                                if (view.m_PositionType == PositionTrackerView.PositionType.All)
                                {
                                    pd.IsVisibility = pd.IsVisibility && FilterPositionBySubTotal(pd);
                                }
                                PositionLists[PositionLists.IndexOf(sameHD1)] = pd;
                            }
                        }
                    }));

                    if (addList.Count > 0)
                    {
                        StartSortGrid();
                    }
                }
                catch (Exception e)
                {
                    // The message and stack trace are written to the module log at error level.
                    PositionTrackerModule.WriteLog(e.Message + Environment.NewLine + e.StackTrace, (int)NLoggerLevel.Error);
                }
            }
        }

        /// <summary>
        /// ТфбТЪЦТюгСИфС╗ётЇџС╗▓Тб╝у┤їТ║ЇТ▓дТєфТЎЅС╗юТЏџуЎ«
        /// </summary>
        /// <param name="pd">Т╗юТЌдТ▓љтЁхТ▓цТЅфС╣ъздђ</param>
        /// <returns></returns>
        public bool FilterPositionBySubTotal(PositionData pd, string _SelectedSubTotalTitle ="")
        {
            // Returns true unless the view shows all position types and a subtotal title is in
            // effect. A non-empty argument overrides the SelectedSubTotalTitle property.
            if (view.m_PositionType == PositionTrackerView.PositionType.All)
            {
                string tmpStr = SelectedSubTotalTitle;
                if (!string.IsNullOrEmpty(_SelectedSubTotalTitle))
                {
                    tmpStr = _SelectedSubTotalTitle;
                }

                if (!string.IsNullOrEmpty(tmpStr))
                {
                    if(pd.IsGroup == true)
                    {
                        // A header row passes when "GroupName," occurs in SelectedSubTotltSection.
                        // The trailing comma keeps a name from matching a longer name that starts
                        // with it: "Futures.TWF.MX," is not found in "Futures.TWF.MXF,".
                        return SelectedSubTotltSection.Contains(pd.GroupName + ",");
                    }

                    // Category and Contract subtotals both compare the row's GetSubTotalTitle with
                    // the title. Account and Exchange subtotals compare the row's AccountID or
                    // Exchange directly.
                    if (view.m_SubtotalType == PositionTrackerView.SubtotalType.Category)
                    {
                        return GetSubTotalTitle(pd) == tmpStr;
                    }
                    //Т▓цтѕЮтЇџтЅХТ╝ЇуЎ╗
                    if (view.m_SubtotalType == PositionTrackerView.SubtotalType.Contract)
                    {
                        return GetSubTotalTitle(pd) == tmpStr;
                    }
                    //Т▓цтѕЮтЇџу┤їуЎ«
                    if (view.m_SubtotalType == PositionTrackerView.SubtotalType.Account)
                    {
                        return tmpStr == pd.AccountID;
                    }
                    //уЁЁТ┐ЏТ▓цтЇџу┤їУ╣ЃуЁЁТ╗ЇтЋородбЕсЂљсЂдТ▓џС╣ЮТ╗ЇУГ║ТєфСИљтЮ╝ТЏџуЎ«
                    if (view.m_SubtotalType == PositionTrackerView.SubtotalType.Exchange)
                    {
                        return tmpStr == pd.Exchange;
                    }
                }
            }
            // Any subtotal type not handled above, or an empty title, leaves the row visible.
            return true;
        }


        private void StartSortGrid(int delay = 1000)
        {
        }

        //Sort---------------------------------------------------
        private void SortGrid(Object state)
        {
            // Returns at once while the view is already sorting or a query is running. The (object
            // state) parameter fits the timer callback shape.
            if (view.bIsSorting || this._isQuery)
            {
                return;
            }
            Logger.Debug(this, "[SortGrid] start");
            try
            {
                // Re-sorts by whichever column the view has recorded as the sorted detail column;
                // a failure is logged and does not propagate.
                view.PositionListSort(view.m_sortDetailColumn);
            }
            catch (Exception e)
            {
                PositionTrackerModule.logManager.Error(this, e);
            }
        }
        //-------------------------------------------------------
    }
}
