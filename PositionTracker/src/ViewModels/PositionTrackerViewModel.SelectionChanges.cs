/*
 * Rebuilds the per-month Greeks rows when the selected subtitle or group changes, fills one Greeks
 * row from aggregated figures, and prunes cached positions when the set of trading accounts
 * changes. OnSubTitleSelectedSummaryChanged reads _mapSelect and the selected summary to choose
 * visibility and a group name. It then lays MonthGreekSummaries out as three total rows plus four
 * rows per month, and passes a month-to-group map to a background worker that it starts lazily.
 * AccountUpdate prunes several shared maps and lists under locks, then queues refresh requests for
 * two other workers. Bound collections and column headers are changed through the application
 * dispatcher, and the filter properties re-run filtering when set.
 */
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using PositionTracker.DataModels;
using PositionTracker.Views;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Notifications;
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Application = System.Windows.Application;

namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        #region Event

        /// <summary>
        /// Rebuilds the month Greeks rows for the current subtitle selection. The collection is
        /// laid out as three total rows (indices 0 to 2), followed by four rows per month: Title,
        /// Day, Position and Total. The method ends by calling FilterUpdate(true, false). That call
        /// is skipped if an exception is caught and logged.
        /// </summary>
        public void OnSubTitleSelectedSummaryChanged() //MonthGreeksRow用                                     
        {
            // With no subtitle selected, the rows are hidden and left unchanged.
            if (SubTitleSelectedSummary == null)
            {
                MonthVisibility = Visibility.Hidden;
                return;
            }

            // The whole rebuild runs under a lock on the selected summary object. This serialises
            // runs that are triggered for the same selection.
            lock (SubTitleSelectedSummary)
            {
                try
                {
                    bool isVisibility = false;
                    // With exactly one selection entry, the month rows show only when the selected
                    // section is "ALL". Any other selection count always starts out visible.
                    if (_mapSelect.Count == 1)
                    {
                        if (_subTitleSelectedSummary.Section.Equals("ALL"))
                            isVisibility = true;
                        else
                            isVisibility = false;
                    }
                    else
                        isVisibility = true;

                    // A hidden result still reapplies the filter before returning, so the grids
                    // follow the new selection even though no rows are rebuilt.
                    if (isVisibility == false)
                    {
                        MonthVisibility = Visibility.Hidden;
                        FilterUpdate(true, false);
                        return;
                    }

                    MonthVisibility = Visibility.Visible;

                    // A non-group summary combined with a selection count other than one hides the
                    // rows. The rebuild still runs, so the data is ready if visibility changes
                    // later.
                    if (SubTitleSelectedSummary.IsGroup == false &&
                        _mapSelect.Count != 1)
                    {
                        MonthVisibility = Visibility.Hidden;
                    }

                    string GroupName = null;

                    // With one selection entry, the group name is that entry's key; the loop just
                    // reads the single key. Otherwise the selected summary's Section is used as
                    // the group name.
                    if (_mapSelect.Count == 1)
                    {
                        foreach (string Key in _mapSelect.Keys)
                        {
                            GroupName = Key;
                        }
                    }
                    else
                        GroupName = SubTitleSelectedSummary.Section;

                    // Groups whose names start with "Stock" or "Futures" hide the month rows, but
                    // the rows are still rebuilt below.
                    if (GroupName.StartsWith("Stock") || GroupName.StartsWith("Futures"))
                    {
                        MonthVisibility = Visibility.Hidden;
                    }

                    // The three open-interest column headers take their text from one pair of
                    // resource keys or another. The choice depends on whether the group name
                    // contains "SSE." or "SZSE.". Both sets fall back to the same English text.
                    if (GroupName.Contains("SSE.") || GroupName.Contains("SZSE."))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            view.col_CallOI.Header = Func.GetResource("PositionTracker.TGrid22", "Call OI").ToString();
                            view.col_PutOI.Header = Func.GetResource("PositionTracker.TGrid23", "Put OI").ToString();
                            view.col_NetOI.Header = Func.GetResource("PositionTracker.TGrid25", "Net OI").ToString();
                        });
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            view.col_CallOI.Header = Func.GetResource("PositionTracker.TGrid18", "Call OI").ToString();
                            view.col_PutOI.Header = Func.GetResource("PositionTracker.TGrid19", "Put OI").ToString();
                            view.col_NetOI.Header = Func.GetResource("PositionTracker.TGrid24", "Net OI").ToString();
                        });
                    }

                    // Replaces the three total rows at indices 0 to 2 with fresh, empty summaries.
                    // This indexing requires the collection to already hold at least three rows.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MonthGreekSummaries[0] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication04", "Day").ToString());
                        MonthGreekSummaries[0].Security = "Total";
                        MonthGreekSummaries[0].Section = "Day";
                        MonthGreekSummaries[0].isBlock = false;

                        MonthGreekSummaries[1] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication03", "Position").ToString());
                        MonthGreekSummaries[1].Security = "Total";
                        MonthGreekSummaries[1].Section = "Position";
                        MonthGreekSummaries[1].isBlock = false;

                        MonthGreekSummaries[2] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication01", "Total").ToString());
                        MonthGreekSummaries[2].Security = "Total";
                        MonthGreekSummaries[2].Section = "Sum";
                        MonthGreekSummaries[2].isBlock = false;
                    });

                    // Maps each month key to the group name. It is filled in the loop below and
                    // queued for the month Greeks worker.
                    Dictionary<string, string> MonthGreeksQueue = new Dictionary<string, string>();

                    // Only groups that have a month list get per-month rows; any other group falls
                    // through to the reset in the else branch.
                    if (_mapMonList.ContainsKey(GroupName))
                    {
                        bool bIsBlock = true;
                        List<string> Mon = _mapMonList[GroupName];
                        // Counts the month blocks currently present. For example, 15 rows give (15
                        // - 3) / 4 = 3 blocks.
                        int intCount = (MonthGreekSummaries.Count - 3) / 4;

                        // Too many blocks: the surplus rows are removed from the end. For example,
                        // 3 existing blocks and 2 months give (3 - 2) * 4 = 4 rows, indices 14
                        // down to 11 of 15. They are collected first and removed afterwards, so
                        // the loop bound does not shift while scanning.
                        if (intCount > Mon.Count)
                        {
                            int intLength = (intCount - Mon.Count) * 4;
                            List<PositionSummary> clearItem = new List<PositionSummary>();

                            for (int index = MonthGreekSummaries.Count - 1; index >= (MonthGreekSummaries.Count - intLength); index--)
                            {
                                clearItem.Add(MonthGreekSummaries[index]);
                            }

                            foreach (var item in clearItem)
                            {
                                // Each removal is marshalled to the UI thread. Dispatcher.Invoke
                                // is synchronous, so the row is gone before the next one is
                                // removed.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MonthGreekSummaries.Remove(item);
                                });
                            }
                        }
                        else if (intCount < Mon.Count)
                        {
                            // Too few blocks: four blank placeholder rows are appended per missing
                            // month. For example, 3 existing blocks and 5 months add 8 rows. The
                            // slots are then overwritten by index below.
                            int intLength = (Mon.Count - intCount) * 4;

                            for (int index = 0; index < intLength; index++)
                            {
                                // The placeholder is declared inside the loop, so each dispatcher
                                // lambda captures its own instance.
                                PositionSummary AddItem = new PositionSummary(new PositionData(), 0, "");

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MonthGreekSummaries.Add(AddItem);
                                });
                            }
                        }

                        // Month blocks start right after the three total rows. The index advances
                        // by four per month: three increments inside the block and one after it.
                        int intSummaryIndex = 3;

                        foreach (var item in Mon)
                        {
                            {
                                // Builds the lookup key "group.month". It is used to find the
                                // month's symbol in _mapMonthSymbol and its expiration date in
                                // _mapExpirationDate.
                                string strNode = string.Format("{0}.{1}",
                                                               GroupName,
                                                               item);

                                // Substring(2) drops the first two characters of the month key, so
                                // every month key must be at least two characters long.
                                string strTitle = item.Substring(2);

                                int intResult = 0;
                                string s = "";


                                // The days-left text depends on the global LeftDayType setting.
                                // Type 0 gives trading days, type 1 gives calendar days, and type
                                // 2 gives both as "trading/calendar". Any other value leaves the
                                // text empty.
                                if (PositionTrackerModule.GobalSetting.LeftDayType == 0)
                                {
                                    if (PositionTrackerModule._mapMonthSymbol.ContainsKey(strNode))
                                    {
                                        string Symbol = PositionTrackerModule._mapMonthSymbol[strNode];

                                        // Trading days from the quote service minus one, never
                                        // below zero. For example, a count of 1 gives 0, and a
                                        // count of 0 gives -1, which is clamped to 0. A month with
                                        // no symbol entry leaves the text empty.
                                        intResult = PositionTrackerModule.QuoteService.GetTradeingDays(Symbol) - 1;

                                        intResult = Math.Max(0, intResult);
                                        s = intResult.ToString();
                                    }
                                }
                                else if (PositionTrackerModule.GobalSetting.LeftDayType == 1)
                                {
                                    // Calendar days to the expiration date. This value is not
                                    // clamped, so a past date gives a negative number.
                                    if (PositionTrackerModule._mapExpirationDate.ContainsKey(strNode))
                                    {
                                        string Symbol = PositionTrackerModule._mapExpirationDate[strNode];

                                        // Takes characters 2 to 3, 4 to 5 and 6 to 7 of the stored
                                        // date and joins them with slashes. A "20" prefix is then
                                        // added to form a four-digit year. For example, "xx240315"
                                        // becomes "24/03/15" and is parsed as "2024/03/15". The
                                        // stored string needs at least eight characters.
                                        Symbol = Symbol.Substring(2, 2) + "/" + Symbol.Substring(4, 2) + "/" + Symbol.Substring(6, 2);

                                        DateTime dt = Convert.ToDateTime("20" + Symbol);
                                        DateTime dt2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));

                                        // Today's date is round-tripped through a "yyyy/MM/dd"
                                        // string so the time of day is dropped. The difference is
                                        // then a whole number of days.
                                        intResult = dt.Subtract(dt2).Days;
                                        s = intResult.ToString();

                                    }
                                }
                                else if (PositionTrackerModule.GobalSetting.LeftDayType == 2)
                                {
                                    // Both counts default to 0. When a month is missing from one
                                    // map, that half shows as 0 rather than being left out, for
                                    // example "0/12".
                                    int intResult1 = 0;
                                    int intResult2 = 0;

                                    if (PositionTrackerModule._mapMonthSymbol.ContainsKey(strNode))
                                    {
                                        string Symbol = PositionTrackerModule._mapMonthSymbol[strNode];

                                        intResult1 = PositionTrackerModule.QuoteService.GetTradeingDays(Symbol) - 1;

                                        intResult1 = Math.Max(0, intResult1);
                                    }

                                    if (PositionTrackerModule._mapExpirationDate.ContainsKey(strNode))
                                    {
                                        string Symbol = PositionTrackerModule._mapExpirationDate[strNode];

                                        Symbol = Symbol.Substring(2, 2) + "/" + Symbol.Substring(4, 2) + "/" + Symbol.Substring(6, 2);

                                        DateTime dt = Convert.ToDateTime("20" + Symbol);
                                        DateTime dt2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));

                                        intResult2 = dt.Subtract(dt2).Days;
                                    }

                                    // Joins the two counts as "trading/calendar". For example, 5
                                    // trading days and 7 calendar days give "5/7".
                                    s = intResult1.ToString() + "/" + intResult2.ToString();
                                }


                                // The title is the shortened month key followed by the day count
                                // and a localised day suffix, in parentheses. For example,
                                // "ab1234" with a count of 5 gives "1234  (5" + suffix + ")".
                                strTitle = string.Format("{0}  ({1}{2})",
                                                         item.Substring(2),
                                                         s,
                                                         Func.GetResource("OptionChains.column.47", "天").ToString());



                                // Writes the month's Title row. All four rows of the block carry
                                // the month key in Security and the same isBlock flag; their
                                // Section values are Title, Day, Position and Total.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MonthGreekSummaries[intSummaryIndex] = new PositionSummary(new PositionData(), 0, strTitle);
                                    MonthGreekSummaries[intSummaryIndex].Security = item;
                                    MonthGreekSummaries[intSummaryIndex].Section = "Title";
                                    MonthGreekSummaries[intSummaryIndex].isBlock = bIsBlock;
                                });

                                intSummaryIndex++;

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MonthGreekSummaries[intSummaryIndex] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication04", "日內").ToString());
                                    MonthGreekSummaries[intSummaryIndex].Security = item;
                                    MonthGreekSummaries[intSummaryIndex].Section = "Day";
                                    MonthGreekSummaries[intSummaryIndex].isBlock = bIsBlock;
                                });

                                intSummaryIndex++;

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MonthGreekSummaries[intSummaryIndex] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication03", "昨倉").ToString());
                                    MonthGreekSummaries[intSummaryIndex].Security = item;
                                    MonthGreekSummaries[intSummaryIndex].Section = "Position";
                                    MonthGreekSummaries[intSummaryIndex].isBlock = bIsBlock;
                                });

                                intSummaryIndex++;

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MonthGreekSummaries[intSummaryIndex] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication01", "合計").ToString());
                                    MonthGreekSummaries[intSummaryIndex].Security = item;
                                    MonthGreekSummaries[intSummaryIndex].Section = "Total";
                                    MonthGreekSummaries[intSummaryIndex].isBlock = bIsBlock;
                                });
                            }

                            intSummaryIndex++;

                            // The block flag alternates from month to month, starting as true, so
                            // neighbouring month blocks always carry opposite isBlock values.
                            bIsBlock = !bIsBlock;

                            // Dictionary.Add throws on a duplicate month key. The outer catch logs
                            // it, and the rows rebuilt so far stay as they are.
                            MonthGreeksQueue.Add(item, GroupName);
                        }

                        // Queues the month-to-group map. The month Greeks worker is created and
                        // started on first use and resumed on later calls.
                        UpdateMonthGreeksQueue.Enqueue(MonthGreeksQueue);

                        if (monthGreeks_Update == null)
                        {
                            monthGreeks_Update = new MonthGreeks_Update(this);
                            monthGreeks_Update.Start();
                        }
                        else
                            monthGreeks_Update.Resume();
                    }
                    else
                    {
                        // For a group without a month list, the collection is cleared and reduced
                        // to exactly three rows, which are reset as the Day, Position and Sum
                        // totals.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MonthGreekSummaries.Clear();
                        });

                        // Three blank rows are appended so the indexed writes below have slots to
                        // replace.
                        for (int index = 0; index < 3; index++)
                        {
                            PositionSummary AddItem = new PositionSummary(new PositionData(), 0, "");

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                MonthGreekSummaries.Add(AddItem);
                            });
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MonthGreekSummaries[0] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication04", "Day").ToString());
                            MonthGreekSummaries[0].Security = "Total";
                            MonthGreekSummaries[0].Section = "Day";
                            MonthGreekSummaries[0].isBlock = false;

                            MonthGreekSummaries[1] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication03", "Position").ToString());
                            MonthGreekSummaries[1].Security = "Total";
                            MonthGreekSummaries[1].Section = "Position";
                            MonthGreekSummaries[1].isBlock = false;

                            MonthGreekSummaries[2] = new PositionSummary(new PositionData(), 0, Func.GetResource("PositionTracker.Classfication01", "Total").ToString());
                            MonthGreekSummaries[2].Security = "Total";
                            MonthGreekSummaries[2].Section = "Sum";
                            MonthGreekSummaries[2].isBlock = false;
                        });
                    }

                    // Reapplies the filter after a successful rebuild, the same call the hidden
                    // path makes.
                    FilterUpdate(true, false);
                }
                catch (Exception ex)
                {
                    // Any failure during the rebuild is only logged at error level; the rows keep
                    // whatever state they reached.
                    PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)NLoggerLevel.Error);
                }
            }
        }

        /// <summary>
        /// A subtotal selection change only reapplies the filter, with the same arguments the
        /// subtitle handler uses.
        /// </summary>
        public void OnSubTotalSelectedSummaryChanged()
        {
            FilterUpdate(true, false);
        }



        /// <summary>
        /// Copies one set of aggregated Greeks into a display row and then notifies it. nType 1
        /// uses the full-position figures, 2 the intraday figures and 3 the yesterday-origin
        /// figures. Any other type changes no fields but still sends the notification. A null row
        /// does nothing.
        /// </summary>
        private void setMonthData(PositionSummary greekRow, SumPosGreeks sumGreeks, int nType)
        {
            try
            {
                // int.MinValue in the aggregated open-interest fields means "no value". Each case
                // below checks for it before using a number.
                if (greekRow != null)
                {
                    int intTotalOI = 0;
                    int intTotalOI2 = 0;

                    #region UI更新

                    // The three cases do not fill the same fields. Fields that a case does not
                    // assign keep their previous values on the row.
                    switch (nType)
                    {
                        case 1: //總持倉
                            greekRow.QtyDelta = sumGreeks.D_Delta;
                            // The second delta is always the first one scaled by 0.01. For
                            // example, 250 gives 2.5.
                            greekRow.QtyDelta2 = greekRow.QtyDelta * 0.01m;

                            greekRow.SkewDelta = sumGreeks.D_SkewDelta;
                            greekRow.QtyGamma2 = sumGreeks.D_Gamma;
                            greekRow.QtyGamma = sumGreeks.D_1PctGamma;
                            string sGammaValue = sumGreeks.D_1PctGammaString;

                            greekRow.QtyVega = sumGreeks.D_Vega;
                            greekRow.QtyTheta = sumGreeks.D_Theta;
                            greekRow.QtyRho = sumGreeks.D_Rho;
                            greekRow.QtyCharm = sumGreeks.D_Charm;
                            greekRow.QtyVanna = sumGreeks.D_Vanna;
                            greekRow.PctVanna = sumGreeks.D_1PctVanna;
                            greekRow.QtyVomma = sumGreeks.D_Vomma;
                            greekRow.QtySpeed = sumGreeks.D_Speed;
                            greekRow.QtyZomma = sumGreeks.D_Zomma;
                            greekRow.QtyTimeValue = sumGreeks.TotalTimeValue;

                            greekRow.TodayNetQty = sumGreeks.D_BSFill;
                            greekRow.TodayFillQty = sumGreeks.D_BuyFill + sumGreeks.D_SellFill;

                            // Missing call or put open interest shows "-" and is left out of the
                            // net figure. Net is call minus put, so 30 calls and 12 puts give
                            // "18". If both are missing, net shows "0".
                            if (sumGreeks.D_CallOI != int.MinValue)
                            {
                                intTotalOI += sumGreeks.D_CallOI;
                                greekRow.CallOI = sumGreeks.D_CallOI.ToString();
                            }
                            else
                            {
                                greekRow.CallOI = "-";
                            }

                            if (sumGreeks.D_PutOI != int.MinValue)
                            {
                                intTotalOI -= sumGreeks.D_PutOI;
                                greekRow.PutOI = sumGreeks.D_PutOI.ToString();
                            }
                            else
                            {
                                greekRow.PutOI = "-";
                            }

                            // Net open interest is written after both legs have been applied to
                            // the running total.
                            greekRow.NetOI = intTotalOI.ToString();

                            // Sums the absolute long and short values, skipping the sentinel. For
                            // example, long 5 and short -3 give 8.
                            if (sumGreeks.D_YdOrgLongOI != int.MinValue)
                                intTotalOI2 += Math.Abs(sumGreeks.D_YdOrgLongOI);

                            if (sumGreeks.D_YdOrgShortOI != int.MinValue)
                                intTotalOI2 += Math.Abs(sumGreeks.D_YdOrgShortOI);

                            greekRow.YdOrgTotalOI = intTotalOI2;

                            greekRow.PNL = sumGreeks.TotalPnLString;
                            greekRow.TheoPNL = sumGreeks.TotalTheoPnLString;

                            greekRow.RightQty = sumGreeks.D_LongOI;
                            // The total quantity is long plus short open interest, and the right
                            // quantity is the long side alone.
                            greekRow.TotalQty = sumGreeks.D_LongOI + sumGreeks.D_ShortOI;
                            greekRow.OpenQty = sumGreeks.D_TdOpenQty;

                            greekRow.OrderNumbers = sumGreeks.OrderNumbers;
                            greekRow.DealNumbers = sumGreeks.DealNumbers;
                            greekRow.DeleteNumbers = sumGreeks.DeleteNumbers;

                            greekRow.CallPos = sumGreeks.D_CallPos;
                            greekRow.PutPos = sumGreeks.D_PutPos;
                            greekRow.TotalPos = sumGreeks.D_CallPos + sumGreeks.D_PutPos;
                            greekRow.EstCommission = sumGreeks.EstCommission;
                            greekRow.YdOrgPnL = sumGreeks.YdOrgPnL;

                            greekRow.QtySprtVega = sumGreeks.D_SqrtVega;

                            break;
                        // The intraday case uses the Td fields for the Greeks but the same fill
                        // counts and order statistics as the full-position case.
                        case 2: //日內持倉
                            greekRow.QtyDelta = sumGreeks.D_TdDelta;
                            greekRow.QtyDelta2 = greekRow.QtyDelta * 0.01m;

                            greekRow.SkewDelta = sumGreeks.D_TdSkewDelta;
                            greekRow.QtyGamma2 = sumGreeks.D_TdGamma;
                            greekRow.QtyGamma = sumGreeks.D_1PctTdGamma;

                            greekRow.QtyVega = sumGreeks.D_TdVega;
                            greekRow.QtyTheta = sumGreeks.D_TdTheta;
                            greekRow.QtyRho = sumGreeks.D_TdRho;
                            greekRow.QtyCharm = sumGreeks.D_TdCharm;
                            greekRow.QtyVanna = sumGreeks.D_TdVanna;
                            greekRow.PctVanna = sumGreeks.D_1PctTdVanna;
                            greekRow.QtyVomma = sumGreeks.D_TdVomma;
                            greekRow.QtySpeed = sumGreeks.D_TdSpeed;
                            greekRow.QtyZomma = sumGreeks.D_TdZomma;
                            greekRow.QtyTimeValue = sumGreeks.TdTimeValue;

                            greekRow.TodayNetQty = sumGreeks.D_BSFill;
                            greekRow.TodayFillQty = sumGreeks.D_BuyFill + sumGreeks.D_SellFill;

                            // Here missing intraday open interest shows "0" rather than "-". Net
                            // open interest is not computed and shows "-".
                            greekRow.CallOI = sumGreeks.D_TdCallOI != int.MinValue ? sumGreeks.D_TdCallOI.ToString() : "0";
                            greekRow.PutOI = sumGreeks.D_TdPutOI != int.MinValue ? sumGreeks.D_TdPutOI.ToString() : "0";

                            greekRow.NetOI = "-";
                            greekRow.YdOrgTotalOI = 0;

                            // Today's portion is the current figure minus the yesterday-origin
                            // figure. For example, long 10 with a yesterday-origin long of 4 gives
                            // 6.
                            greekRow.RightQty = sumGreeks.D_LongOI - sumGreeks.D_YdOrgLongOI;
                            greekRow.TotalQty = (sumGreeks.D_LongOI + sumGreeks.D_ShortOI) - (sumGreeks.D_YdOrgLongOI + sumGreeks.D_YdOrgShortOI);
                            greekRow.OpenQty = sumGreeks.D_TdOpenQty;

                            greekRow.PNL = sumGreeks.TdBSPnLString;
                            greekRow.TheoPNL = sumGreeks.TdBSTheoPnLString;

                            greekRow.OrderNumbers = sumGreeks.OrderNumbers;
                            greekRow.DealNumbers = sumGreeks.DealNumbers;
                            greekRow.DeleteNumbers = sumGreeks.DeleteNumbers;

                            // Positions default to 0 when the intraday figure is the sentinel, and
                            // are shown as absolute values. For example, a call figure of -3 and a
                            // put figure of 2 give a total of 5.
                            int intCallPos = 0;
                            int intPutPos = 0;

                            if (sumGreeks.D_TdCallOI != int.MinValue)
                                intCallPos = sumGreeks.D_TdCallOI;

                            if (sumGreeks.D_TdPutOI != int.MinValue)
                                intPutPos = sumGreeks.D_TdPutOI;

                            greekRow.CallPos = Math.Abs(intCallPos);
                            greekRow.PutPos = Math.Abs(intPutPos);
                            greekRow.TotalPos = Math.Abs(intCallPos) + Math.Abs(intPutPos);
                            greekRow.EstCommission = sumGreeks.EstCommission;
                            greekRow.YdOrgPnL = sumGreeks.YdOrgPnL;

                            // This row gets decimal.MinValue for the square-root vega field
                            // instead of a computed value.
                            greekRow.QtySprtVega = decimal.MinValue;

                            break;
                        // The yesterday-origin case fills only delta, gamma, vega, theta, rho and
                        // time value among the Greeks. It follows the full-position rules for
                        // missing open interest and the net figure.
                        case 3: //昨倉持倉
                            greekRow.QtyDelta = sumGreeks.D_YdOrgDelta;
                            greekRow.QtyDelta2 = greekRow.QtyDelta * 0.01m;

                            greekRow.SkewDelta = sumGreeks.D_YdOrgSkewDelta;
                            greekRow.QtyGamma2 = sumGreeks.D_YdOrgGamma;
                            greekRow.QtyGamma = sumGreeks.D_1PctYdOrgGamma;

                            greekRow.QtyVega = sumGreeks.D_YdOrgVega;
                            greekRow.QtyTheta = sumGreeks.D_YdOrgTheta;
                            greekRow.QtyRho = sumGreeks.D_YdOrgRho;
                            greekRow.QtyTimeValue = sumGreeks.YdOrgTimeValue;

                            if (sumGreeks.D_YdOrgCallOI != int.MinValue)
                            {
                                intTotalOI += sumGreeks.D_YdOrgCallOI;
                                greekRow.CallOI = sumGreeks.D_YdOrgCallOI.ToString();
                            }
                            else
                            {
                                greekRow.CallOI = "-";
                            }

                            if (sumGreeks.D_YdOrgPutOI != int.MinValue)
                            {
                                intTotalOI -= sumGreeks.D_YdOrgPutOI;
                                greekRow.PutOI = sumGreeks.D_YdOrgPutOI.ToString();
                            }
                            else
                            {
                                greekRow.PutOI = "-";
                            }

                            greekRow.NetOI = intTotalOI.ToString();

                            // Right and total quantities use the yesterday-origin long and short
                            // figures directly, without the sentinel check used for the
                            // open-interest sums.
                            greekRow.RightQty = sumGreeks.D_YdOrgLongOI;
                            greekRow.TotalQty = sumGreeks.D_YdOrgLongOI + sumGreeks.D_YdOrgShortOI;

                            greekRow.PNL = sumGreeks.YdOrgPnLString;
                            greekRow.TheoPNL = sumGreeks.YdOrgTheoPnLString;

                            if (sumGreeks.D_YdOrgLongOI != int.MinValue)
                                intTotalOI2 += Math.Abs(sumGreeks.D_YdOrgLongOI);

                            if (sumGreeks.D_YdOrgShortOI != int.MinValue)
                                intTotalOI2 += Math.Abs(sumGreeks.D_YdOrgShortOI);

                            // Fields with no yesterday-origin value are set to their type's
                            // MinValue, the same value this method treats as "no value" on input.
                            greekRow.YdOrgTotalOI = 0;
                            greekRow.OpenQty = int.MinValue;

                            greekRow.CallPos = int.MinValue;
                            greekRow.PutPos = int.MinValue;
                            greekRow.TotalPos = int.MinValue;
                            greekRow.EstCommission = decimal.MinValue;
                            greekRow.YdOrgPnL = decimal.MinValue;

                            greekRow.QtySprtVega = decimal.MinValue;

                            break;
                    }

                    // A single notification after all fields are set lets the row publish its
                    // changes at once.
                    greekRow.NotifyUpdate(this);

                    #endregion UI更新
                }
            }
            catch (Exception ex)
            {
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)NLoggerLevel.Error);
            }
        }

        /// <summary>
        /// Re-reads the trading accounts and removes every cached position, key, list row and month
        /// Greeks entry whose broker-account pair is no longer present. It then queues a
        /// grouping-summary "clear" and a "SummaryUpdate", starting or resuming each worker.
        /// Failures are logged and stop the remaining steps.
        /// </summary>
        private void AccountUpdate()
        {
            try
            {
                List<TradingAccount> listAccount = PositionTrackerModule.OrderService.GetTradingAccount();

                // The active set is rebuilt from scratch on each call, as "BrokerId-AccountId"
                // strings.
                m_listBrokerAcc = new List<string>();

                foreach (var account in listAccount)
                {
                    m_listBrokerAcc.Add(account.BrokerId + "-" + account.AccountId);
                }

                // Position data keys are kept when any active pair appears anywhere inside them,
                // so a key need not equal the pair. The key list is copied first so entries can be
                // removed during the loop.
                lock (_mapPositionData)
                {
                    // Each account key is checked against every active pair. The check stops at
                    // the first pair contained in the key.
                    foreach (string sAccount in _mapPositionData.Keys.ToList())
                    {
                        bool exists = false;
                        foreach (string sBrokerAcc in m_listBrokerAcc)
                        {
                            if (sAccount.Contains(sBrokerAcc))
                            {
                                exists = true;
                                break;
                            }
                        }

                        if (!exists)
                        {
                            PositionData positionData;
                            _mapPositionData.TryRemove(sAccount, out positionData);
                        }
                    }
                }

                lock (_mapPositionKey)
                {
                    foreach (string sAccount in _mapPositionKey.Keys.ToList())
                    {
                        bool exists = false;
                        foreach (string sBrokerAcc in m_listBrokerAcc)
                        {
                            if (sAccount.Contains(sBrokerAcc))
                            {
                                exists = true;
                                break;
                            }
                        }

                        if (!exists)
                        {
                            string key;
                            _mapPositionKey.TryRemove(sAccount, out key);
                        }
                    }

                    // Tracked position rows are matched exactly on "BrokerID-Account". This
                    // pruning runs under the position-key lock.
                    foreach (PositionData Data in _postrackList.ToList())
                    {
                        if (!m_listBrokerAcc.Contains(Data.BrokerID + "-" + Data.Account))
                        {
                            _postrackList.Remove(Data);
                        }
                    }
                }

                // Month Greeks are keyed by the broker-account pair itself, so here the match is
                // exact equality rather than containment.
                lock (_mapAccToMonthGreeks)
                {
                    foreach (string sBrokerAcc in _mapAccToMonthGreeks.Keys.ToList())
                    {
                        if (!m_listBrokerAcc.Contains(sBrokerAcc))
                        {
                            Dictionary<string, SumPosGreeks> Dic;
                            _mapAccToMonthGreeks.TryRemove(sBrokerAcc, out Dic);
                        }
                    }
                }                    

                // When the detail grid has an items source, the list pruning runs on the UI thread
                // through the dispatcher; otherwise it runs on the calling thread. Both paths do
                // the same work.
                if (view.DetailGrid.ItemsSource != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            List<string> tmplist = new List<string>();
                            // Only rows with a symbol are checked against the active accounts.
                            // Rows without a symbol are skipped here, and the group names of
                            // surviving rows are collected.
                            foreach (PositionData Data in _positionList.ToList())
                                if (!string.IsNullOrEmpty(Data.Symbol))
                                {
                                    if (!m_listBrokerAcc.Contains(Data.BrokerID + "-" + Data.Account))
                                    {
                                        _positionList.Remove(Data);
                                    }
                                    else
                                    {
                                        if (!tmplist.Contains(Data.GroupName))
                                        {
                                            tmplist.Add(Data.GroupName);
                                        }
                                    }
                                }

                            // Any group row whose name no surviving position uses is removed from
                            // both the group list and the position list. For example, if every
                            // position in "G1" was pruned, the "G1" row goes too.
                            foreach (PositionData Data in _groupList.ToList())
                            {
                                if (!tmplist.Contains(Data.GroupName))
                                {
                                    _groupList.Remove(Data);
                                    _positionList.Remove(Data);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            PositionTrackerModule.logManager.Error(this, e);
                        }
                    }));
                }
                else
                {
                    // Same pruning as the dispatcher path, run directly on the current thread.
                    List<string> tmplist = new List<string>();
                    foreach (PositionData Data in _positionList.ToList())
                        if (!string.IsNullOrEmpty(Data.Symbol))
                        {
                            if (!m_listBrokerAcc.Contains(Data.BrokerID + "-" + Data.Account))
                            {
                                _positionList.Remove(Data);
                            }
                            else
                            {
                                if (!tmplist.Contains(Data.GroupName))
                                {
                                    tmplist.Add(Data.GroupName);
                                }
                            }
                        }

                    foreach (PositionData Data in _groupList.ToList())
                    {
                        if (!tmplist.Contains(Data.GroupName))
                        {
                            _groupList.Remove(Data);
                            _positionList.Remove(Data);
                        }
                    }
                }

                // Asks the grouping-summary worker to clear. The worker is created and started on
                // first use and resumed afterwards.
                UpdateGroupingSummaryQueue.Enqueue("clear");

                if (groupingSummary_Update == null)
                {
                    groupingSummary_Update = new GroupingSummary_Update(this);
                    groupingSummary_Update.Start();
                }
                else
                    groupingSummary_Update.Resume();

                // Then requests a summary refresh from the summary worker, using the same lazy
                // start-or-resume pattern.
                UpdateSummaryQueue.Enqueue("SummaryUpdate");

                if (summary_Update == null)
                {
                    summary_Update = new Summary_Update(this);
                    summary_Update.Start();
                }
                else
                    summary_Update.Resume();
            }
            catch (Exception e)
            {
                PositionTrackerModule.logManager.Error(this, e);
            }
        }

        #endregion Event

        #region Filter        

        /// <summary>
        /// Interaction request for the filter dialog's confirmation; only this class can replace
        /// it.
        /// </summary>
        public InteractionRequest<FilterDialogConfirmNotification> FilterDialogConfirm { get; private set; }

        /// <summary>
        /// Setting the contact filter always re-runs FilterUpdate(false, false), even when the
        /// value is unchanged.
        /// </summary>
        public List<string> FilterContact
        {
            get { return _filterContact; }
            set
            {
                SetProperty(ref _filterContact, value);
                // The result of SetProperty is not checked, so the filter is refreshed on every
                // assignment.
                FilterUpdate(false, false);  
            }
        }

        public List<string> FilterAccount
        {
            get { return _filterAccount; }
            set
            {
                // Assigning the same list instance is ignored. A new list instance with the same
                // contents still triggers FilterUpdate(false, true).
                if (_filterAccount == value)
                {
                    return;
                }

                SetProperty(ref _filterAccount, value);
                FilterUpdate(false, true);
            }
        }

        public List<string> FilterExchange
        {
            get { return _filterExchange; }
            set
            {
                SetProperty(ref _filterExchange, value);
                // The exchange filter refreshes through DoFilterUpdate rather than FilterUpdate.
                DoFilterUpdate();
            }
        }

        public RelayCommand<object> FilterColumnCommand
        {
            get
            {
                // The command is created on first access and then cached, so every binding gets
                // the same instance running FilterColumn.
                return _filterColumnCommand ?? (_filterColumnCommand = new RelayCommand<object>(FilterColumn));
            }
        }
        #endregion
    }
}
