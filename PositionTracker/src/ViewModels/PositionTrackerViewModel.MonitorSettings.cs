/*
 * Applies user changes to alert and ranking settings, and keeps a top-Rankend ranking of positions
 * per column, painting the ranked cells in the grid. ChangeTotalMonitorSetting and
 * ChangeClassifiMonitorSetting copy one classification's options into TMonitor or CTMonitor and
 * mark them for saving. ChangeDetailMonitorSetting either raises Resort or queues every tracked
 * position key into _mapCalRank and resumes _RankUpdate. DoUpdateRank drains that queue, rebuilds
 * each DetailMonitor's RankList and raises the shared Resort flag when an order changed. It then
 * calls ReSortDetail, which repaints the top rows from a worker thread through the dispatcher,
 * while RemoveDetail and the RemoveDetailColor overloads take rows and colors back out.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using PositionTracker.DataModels;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace PositionTracker.ViewModels
{
#pragma warning disable CS1591 const string skipping
    public partial class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Stores the enable switch and a brush for one classification in TMonitor and flags
        /// TMonitor for saving; price and IsPlaySound are not written to TMonitor by any case.
        /// </summary>
        public void ChangeTotalMonitorSetting(TotalMonitorClassification TC ,decimal price , bool IsMonitor , System.Windows.Media.Color Col,bool IsPlaySound)
        {
            // While RTIsinit is true the call returns before anything changes, so TMonitor is
            // neither updated nor marked for saving.
            if (RTIsinit) return;
            // The save flag is set before the switch, so OpenPL, which changes no field here, and
            // an unlisted classification that hits the default return still leave TMonitor marked
            // as needing a save.
            TMonitor.isNeedSave = true;
            switch (TC)
            {
                case TotalMonitorClassification.DDelta:
                    TMonitor.CDDelta = IsMonitor;
                    // Each call builds a new SolidColorBrush from Col instead of changing the
                    // existing brush, so anything bound to DDeltaC sees a new object; the cases
                    // below follow the same pattern.
                    TMonitor.DDeltaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DGamma:
                    TMonitor.CDGamma = IsMonitor;
                    TMonitor.DGammaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DTheta:
                    TMonitor.CDTheta = IsMonitor;
                    TMonitor.DThetaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DVega:
                    TMonitor.CDVega = IsMonitor;
                    TMonitor.DVegaC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.DRho:
                    TMonitor.CDRho = IsMonitor;
                    TMonitor.DRhoC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.TimeValue:
                    TMonitor.CTimeValue = IsMonitor;
                    TMonitor.TimeValueC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.LongTimeValue:
                    TMonitor.CLongTimeValue = IsMonitor;
                    TMonitor.LongTimeValueC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.ShortTimeValue:
                    TMonitor.CShortTimeValue = IsMonitor;
                    TMonitor.ShortTimeValueC = new SolidColorBrush(Col);
                    break;
                case TotalMonitorClassification.OpenPL:
                    break;
                default:
                    return;

            }
        }


        /// <summary>
        /// Stores a full alert setup for one classification in CTMonitor, flags CTMonitor for
        /// saving and then hands it to the first contract summary so that summary can apply it.
        /// </summary>
        public void ChangeClassifiMonitorSetting(TotalMonitorClassification TC, decimal price, bool IsMonitor, System.Windows.Media.Color Col,bool IsPlaySound,decimal dlimit, System.Windows.Media.Color dCol)
        {
            // CTIsinit guards CTMonitor the same way RTIsinit guards TMonitor: while it is true
            // nothing is stored, flagged or forwarded.
            if (CTIsinit) return;
            CTMonitor.isNeedSave = true;
            // Every case writes six values for its classification: the enable switch, a brush from
            // Col, the sound switch, the price value, the dlimit value and a second brush from
            // dCol.
            switch(TC)
            {
                case TotalMonitorClassification.DDelta:

                    CTMonitor.CDDelta = IsMonitor;
                    CTMonitor.DDeltaC = new SolidColorBrush(Col);
                    CTMonitor.SDDelta = IsPlaySound;
                    CTMonitor.DDelta = price;
                    CTMonitor.LDDelta = dlimit;
                    CTMonitor.LDDeltaC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.DGamma:
                    CTMonitor.CDGamma = IsMonitor;
                    CTMonitor.DGammaC = new SolidColorBrush(Col);
                    CTMonitor.SDGamma = IsPlaySound;
                    CTMonitor.DGamma = price;
                    CTMonitor.LDGamma = dlimit;
                    CTMonitor.LDGammaC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.DTheta:
                    CTMonitor.CDTheta= IsMonitor;
                    CTMonitor.DThetaC = new SolidColorBrush(Col);
                    CTMonitor.SDTheta = IsPlaySound;
                    CTMonitor.DTheta = price;
                    CTMonitor.LDTheta = dlimit;
                    CTMonitor.LDThetaC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.DVega:
                    CTMonitor.CDVega = IsMonitor;
                    CTMonitor.DVegaC = new SolidColorBrush(Col);
                    CTMonitor.SDVega = IsPlaySound;
                    CTMonitor.DVega = price;
                    CTMonitor.LDVega = dlimit;
                    CTMonitor.LDVegaC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.DRho:
                    CTMonitor.CDRho = IsMonitor;
                    CTMonitor.DRhoC = new SolidColorBrush(Col);
                    CTMonitor.SDRho = IsPlaySound;
                    CTMonitor.DRho = price;
                    CTMonitor.LDRho = dlimit;
                    CTMonitor.LDRhoC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.OpenPL:
                    CTMonitor.COpenPL = IsMonitor;
                    CTMonitor.OpenPLC = new SolidColorBrush(Col);
                    CTMonitor.SOpenPL = IsPlaySound;
                    CTMonitor.OpenPL = price;
                    CTMonitor.LOpenPL = dlimit;
                    CTMonitor.LOpenPLC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.TimeValue:
                    CTMonitor.CTimeValue = IsMonitor;
                    CTMonitor.TimeValueC = new SolidColorBrush(Col);
                    CTMonitor.STimeValue = IsPlaySound;
                    CTMonitor.TimeValue = price;
                    CTMonitor.LTimeValue = dlimit;
                    CTMonitor.LTimeValueC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.LongTimeValue:
                    CTMonitor.CLongTimeValue = IsMonitor;
                    CTMonitor.LongTimeValueC = new SolidColorBrush(Col);
                    CTMonitor.SLongTimeValue = IsPlaySound;
                    CTMonitor.LongTimeValue = price;
                    CTMonitor.LLongTimeValue = dlimit;
                    CTMonitor.LLongTimeValueC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.ShortTimeValue:
                    CTMonitor.CShortTimeValue = IsMonitor;
                    CTMonitor.ShortTimeValueC = new SolidColorBrush(Col);
                    CTMonitor.SShortTimeValue = IsPlaySound;
                    CTMonitor.ShortTimeValue = price;
                    CTMonitor.LShortTimeValue = dlimit;
                    CTMonitor.LShortTimeValueC = new SolidColorBrush(dCol);
                    break;
                case TotalMonitorClassification.FloatProfitByDate:
                    // The classifications from here to the end of the switch are stored only when
                    // the global BDMode is 1. In any other mode CTMonitor's fields for them stay
                    // as they were, yet isNeedSave is already set and the forward below still
                    // runs.
                    if (PositionTrackerModule.GobalSetting.BDMode == 1)
                    {
                        CTMonitor.CFloatProfitByDate = IsMonitor;
                        CTMonitor.FloatProfitByDateC = new SolidColorBrush(Col);
                        CTMonitor.SFloatProfitByDate = IsPlaySound;
                        CTMonitor.FloatProfitByDate = price;
                        CTMonitor.LFloatProfitByDate = dlimit;
                        CTMonitor.LFloatProfitByDateC = new SolidColorBrush(dCol);
                    }
                    break;
                case TotalMonitorClassification.TodayProfit:
                    if (PositionTrackerModule.GobalSetting.BDMode == 1)
                    {
                        CTMonitor.CTodayProfit = IsMonitor;
                        CTMonitor.TodayProfitC = new SolidColorBrush(Col);
                        CTMonitor.STodayProfit = IsPlaySound;
                        CTMonitor.TodayProfit = price;
                        CTMonitor.LTodayProfit = dlimit;
                        CTMonitor.LTodayProfitC = new SolidColorBrush(dCol);
                    }
                    break;
                case TotalMonitorClassification.CloseProfitByTrade:
                    if (PositionTrackerModule.GobalSetting.BDMode == 1)
                    {
                        CTMonitor.CCloseProfitByTrade = IsMonitor;
                        CTMonitor.CloseProfitByTradeC = new SolidColorBrush(Col);
                        CTMonitor.SCloseProfitByTrade = IsPlaySound;
                        CTMonitor.CloseProfitByTrade = price;
                        CTMonitor.LCloseProfitByTrade = dlimit;
                        CTMonitor.LCloseProfitByTradeC = new SolidColorBrush(dCol);
                    }
                    break;
                case TotalMonitorClassification.TdBSPnL:
                    if (PositionTrackerModule.GobalSetting.BDMode == 1)
                    {
                        CTMonitor.CTdBSPnL = IsMonitor;
                        CTMonitor.TdBSPnLC = new SolidColorBrush(Col);
                        CTMonitor.STdBSPnL = IsPlaySound;
                        CTMonitor.TdBSPnL = price;
                        CTMonitor.LTdBSPnL = dlimit;
                        CTMonitor.LTdBSPnLC = new SolidColorBrush(dCol);
                    }
                    break;
                case TotalMonitorClassification.TheoyPNL:
                    if (PositionTrackerModule.GobalSetting.BDMode == 1)
                    {
                        CTMonitor.CTheoyPNL = IsMonitor;
                        CTMonitor.TheoyPNLC = new SolidColorBrush(Col);
                        CTMonitor.STheoyPNL = IsPlaySound;
                        CTMonitor.TheoyPNL = price;
                        CTMonitor.LTheoyPNL = dlimit;
                        CTMonitor.LTheoyPNLC = new SolidColorBrush(dCol);
                    }
                    break;
                case TotalMonitorClassification.YdOrgPnL:
                    if (PositionTrackerModule.GobalSetting.BDMode == 1)
                    {
                        CTMonitor.CYdOrgPnL = IsMonitor;
                        CTMonitor.YdOrgPnLC = new SolidColorBrush(Col);
                        CTMonitor.SYdOrgPnL = IsPlaySound;
                        CTMonitor.YdOrgPnL = price;
                        CTMonitor.LYdOrgPnL = dlimit;
                        CTMonitor.LYdOrgPnLC = new SolidColorBrush(dCol);
                    }
                    break;
            }
            // Only the first entry of _positionSummariesByContract receives the updated CTMonitor;
            // the Count check keeps index 0 from throwing when there are no summaries, in which
            // case nothing is forwarded.
            if (_positionSummariesByContract.Count > 0)
                _positionSummariesByContract[0].SetMonitor(TC, CTMonitor);
        }

        /// <summary>
        /// Flags detail settings for saving, then either asks for a repaint of the current ranks or
        /// queues every tracked position for a full re-ranking.
        /// </summary>
        public void ChangeDetailMonitorSetting( DetailMonitorClassification Class)
        {
            
                // isDetailSave is set before the PositionLists null check, so the change is
                // flagged for saving even when there are no rows to rank yet.
                isDetailSave = true;
                if (PositionLists == null) return;
                bool IsCal = true;
                // With classification Non and a first ranking list that already holds exactly
                // Rankend entries, no recalculation is queued; Resort is raised so the next
                // ReSortDetail call repaints the existing ranks instead.
                if(Class == DetailMonitorClassification.Non && DetailRankingList.Count > 0)
                {
                    if (DetailRankingList[0].RankList.Count == Rankend)
                    {
                        Resort = true;
                        IsCal = false;
                    }
                }
                if (IsCal)
                {
                    // The list is copied with ToList before the loop so rows added or removed
                    // elsewhere during enumeration cannot break the iterator. Each key goes into
                    // _mapCalRank under its lock, the same lock DoUpdateRank takes to drain it,
                    // and a key already queued is not added twice.
                    foreach (var item in _postrackList.ToList())
                    {
                        lock (_mapCalRank)
                        {
                            if (!_mapCalRank.ContainsKey(item.PositionKey))
                                _mapCalRank[item.PositionKey] = item.PositionKey;
                        }
                    }
                    // _RankUpdate is resumed only after the loop, so every key is already in
                    // _mapCalRank by the time it runs.
                    _RankUpdate.Resume();
                }
            
        }

        /// <summary>
        /// Chooses black or white text for a background by weighted brightness, using the 0.299,
        /// 0.587 and 0.114 luma weights on R, G and B. A score of 178 or more gives black. For
        /// example, white (255,255,255) scores 255 and gets black, while pure red (255,0,0) scores
        /// about 76.2 and gets white.
        /// </summary>
        private static SolidColorBrush GetFontColor(Color bg)
        {
            double textTransparency = bg.R * 0.299 + bg.G * 0.587 + bg.B * 0.114;
            if (textTransparency >= 178)
                return PositionTracker.Views.PositionTrackerView.Black;
            else
                return PositionTracker.Views.PositionTrackerView.White;
        }
        /// <summary>
        /// 刪除Detail
        /// </summary>
        /// <param name="key"></param>
        public void RemoveDetail(string key)
        {
            try
            {
                // A null key returns at once, before any lock is taken or any lookup is made.
                if (key == null) return;
                // The whole removal runs under the _mapPositionKey lock, the same lock
                // DoUpdateRank holds while it checks a key and clones its row, so the two cannot
                // interleave on one key.
                lock (_mapPositionKey)
                {
                    if (_mapPositionKey.ContainsKey(key) && PositionLists != null)
                    {
                        PositionData accRow = PositionLists.FirstOrDefault(p => p.PositionKey == key);
                        if (accRow != null)
                        {
                            // The row leaves _postrackList on the calling thread and PositionLists
                            // through Dispatcher.Invoke, which blocks until the UI thread has
                            // removed it. Both lists are therefore updated before the key is
                            // dropped.
                            _postrackList.Remove(accRow);
                            Application.Current.Dispatcher.Invoke(() => {
                                PositionLists.Remove(accRow);
                            });
                        }
                        // The key is removed from _mapPositionKey even when no row was found in
                        // PositionLists; ReSortDetail treats a missing row whose key is gone as
                        // one to skip rather than retry.
                        string tp;
                        _mapPositionKey.TryRemove(key, out tp);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as errors with the stack trace and not rethrown, so a failed
                // removal does not propagate to the caller.
                PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)NLoggerLevel.Error);
    }
        }
        /// <summary>
        /// Repaints the ranked cells only when Resort is set. The flag is cleared first, so a
        /// ranking change made while this pass runs raises it again for the next call.
        /// </summary>
        private void ReSortDetail()
        {
            try
            {
                if (Resort)
                {
                    Resort = false;
                    List<DetailMonitor> RList = null;
                    // DetailRankingList is copied under its lock so the worker thread walks a
                    // fixed list of monitors even if the original changes.
                    lock (DetailRankingList)
                    {

                        RList = DetailRankingList.ToList();
                    }
                    if (RList != null)
                    {
                        // Painting runs on a new thread for each call, so the caller returns while
                        // rows are looked up; every color change is then posted back to the UI
                        // thread.
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                foreach (var caDetailMonitor in RList)
                                {
                                    // clearrankcolor wipes the old colors only when Rankend has
                                    // changed since the last paint, so ranks that are still
                                    // present are simply painted over.
                                    clearrankcolor(caDetailMonitor);
                                    
                                        // Only the first Rankend entries are painted, and the
                                        // break stops early on a shorter list; for example,
                                        // Rankend 5 with 3 entries paints indexes 0 to 2.
                                        for (int i = 0; i < Rankend; i++)
                                        {


                                            if (caDetailMonitor.RankList.Count <= i) { break; }
                                            // li copies i because the dispatched lambda runs
                                            // later, after the shared loop variable has moved on.
                                            var li = i;
                                            var key = caDetailMonitor.RankList[i].PData.PositionKey;
                                            // The row is searched in a ToList copy of
                                            // PositionLists, taken on this worker thread for each
                                            // entry.
                                            PositionData accRow = PositionLists.ToList().FirstOrDefault(p => p.PositionKey == key);
                                            // A missing row whose key is still in _mapPositionKey
                                            // raises Resort and ends the whole thread, leaving the
                                            // remaining entries and monitors for the next
                                            // ReSortDetail. A missing row whose key is gone
                                            // belongs to a removed position and is skipped.
                                            if (accRow == null)
                                            {
                                                if (_mapPositionKey.ContainsKey(key))
                                                {

                                                    Resort = true;
                                                    return;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                            // BeginInvoke returns at once, so the loop goes on
                                            // before the color is applied. Background priority
                                            // queues the update behind input and rendering work on
                                            // the UI thread.
                                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                            {
                                                SolidColorBrush bg;
                                                // The list may have shrunk before this runs, so its
                                                // length is checked again under the lock. A rank
                                                // still present takes DetailColorList[li] as its
                                                // background, converted by BrushConverter; otherwise
                                                // the cell falls back to BG_Par.
                                                lock (caDetailMonitor.RankList)
                                                {
                                                    if (caDetailMonitor.RankList.Count > li)
                                                        bg = (SolidColorBrush)new BrushConverter().ConvertFrom(DetailColorList[li]);
                                                    else
                                                        bg = PositionTracker.Views.PositionTrackerView.BG_Par;
                                                }

                                                // Each ranking classification sets its column's
                                                // Round flag, its background and a readable
                                                // foreground from GetFontColor. Any other
                                                // classification leaves the row as it is but is
                                                // still logged.
                                                switch (caDetailMonitor.Classification)
                                                {

                                                    case DetailMonitorClassification.DDetlaRank:
                                                        accRow.DDeltaRound = true;
                                                        accRow.DDeltaColor = bg;
                                                        accRow.FDDeltaColor = GetFontColor(bg.Color);

                                                        break;
                                                    case DetailMonitorClassification.DGammaRank:
                                                        accRow.DGammaRound = true;
                                                        accRow.DGammaColor = bg;
                                                        accRow.FDGammaColor = GetFontColor(bg.Color);

                                                        break;
                                                    case DetailMonitorClassification.PositionDataRank:
                                                        accRow.PositionDeltaRound = true;
                                                        accRow.PositionDeltaColor = bg;
                                                        accRow.FPositionDeltaColor = GetFontColor(bg.Color);

                                                        break;
                                                    case DetailMonitorClassification.DThetaRank:
                                                        accRow.DThetaRound = true;
                                                        accRow.DThetaColor = bg;
                                                        accRow.FDThetaColor = GetFontColor(bg.Color);

                                                        break;
                                                    case DetailMonitorClassification.DVegaRank:
                                                        accRow.DVegaRound = true;
                                                        accRow.DVegaColor = bg;
                                                        accRow.FDVegaColor = GetFontColor(bg.Color);

                                                        break;
                                                    case DetailMonitorClassification.DTimeValueRank:
                                                        accRow.DTimeValueRound = true;
                                                        accRow.TimeValueColor = bg;
                                                        accRow.FTimeValueColor = GetFontColor(bg.Color);

                                                        break;
                                                    case DetailMonitorClassification.TheoryPLRank:
                                                        accRow.TheoryPLRound = true;
                                                        accRow.TheoryBPLColor = bg;
                                                        accRow.FTheoryBPLColor = GetFontColor(bg.Color);

                                                        break;
                                                    default:

                                                        break;


                                                }
                                                // The debug line always reports DDeltaColor,
                                                // whatever column this monitor ranks.
                                                PositionTrackerModule.WriteLog("[OnPositionTrack] ChgColor:" + accRow.Symbol + ", " + accRow.QtyDeltaString + ", " + accRow.Quantity.ToString() + ", " + accRow.DDeltaColor.Color.ToString(), (int)NLoggerLevel.Debug);
                                            }));

                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors on the worker thread are logged here because no other
                                // handler sees them once the thread has started.
                                PositionTrackerModule.logManager.Error(this, ex);
                            }
                        });
                        thread.Start();
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // This catch covers only the setup on the calling thread; failures inside the
                // thread are caught in the lambda.
                PositionTrackerModule.logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Clears DM's rank colors only when Rankend differs from OriRankend, then records the new
        /// Rankend in OriRankend. Nothing happens while PositionLists is null.
        /// </summary>
        private void clearrankcolor(DetailMonitor DM)
        {
            if (PositionLists == null) return;
            if(OriRankend != Rankend)
            {
                RemoveDetailColor(DM);
                OriRankend = Rankend;
            }
        }
        /// <summary>
        /// Resets the ranked column of every row in DM's RankList to BG_Par and FG_Par and clears
        /// its Round flag, holding the RankList lock so entries cannot change mid-loop. For
        /// TheoryPLRank the foreground returns to the row's own DefaultPLColor instead of FG_Par.
        /// Keys with no row in PositionLists are skipped, and the row properties are set on the
        /// calling thread.
        /// </summary>
        public void RemoveDetailColor(DetailMonitor DM)
        {
            

            lock(DM.RankList)
            {
                foreach (var item in DM.RankList)
                {
                    var key = item.PData.PositionKey;
                    PositionData accRow = PositionLists.FirstOrDefault(p => p.PositionKey == key);
                    if (accRow != null)
                    {
                        switch (DM.Classification)
                        {
                            case (DetailMonitorClassification.DDetlaRank):
                                accRow.DDeltaRound = false;
                                accRow.DDeltaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                                accRow.FDDeltaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                                break;
                            case (DetailMonitorClassification.DGammaRank):
                                accRow.DGammaRound = false;
                                accRow.DGammaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                                accRow.FDGammaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                                break;
                            case (DetailMonitorClassification.PositionDataRank):
                                accRow.PositionDeltaRound = false;
                                accRow.PositionDeltaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                                accRow.FPositionDeltaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                                break;
                            case (DetailMonitorClassification.DThetaRank):
                                accRow.DThetaRound = false;
                                accRow.DThetaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                                accRow.FDThetaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                                break;
                            case (DetailMonitorClassification.DVegaRank):
                                accRow.DVegaRound = false;
                                accRow.DVegaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                                accRow.FDVegaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                                break;
                            case (DetailMonitorClassification.DTimeValueRank):
                                accRow.DTimeValueRound = false;
                                accRow.TimeValueColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                                accRow.FTimeValueColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                                break;
                            case (DetailMonitorClassification.TheoryPLRank):
                                accRow.TheoryPLRound = false;
                                accRow.TheoryBPLColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                                accRow.FTheoryBPLColor = accRow.DefaultPLColor;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }  

        }
        /// <summary>
        /// Single-row form of the reset above: it finds the row for key and restores only the
        /// column for DMC. It takes no lock of its own, and DoUpdateRank calls it while already
        /// holding the monitor's RankList lock.
        /// </summary>
        public void RemoveDetailColor(string key,DetailMonitorClassification DMC)
        {
            PositionData accRow = PositionLists.FirstOrDefault(p => p.PositionKey == key);
            if (accRow != null)
            {
                switch (DMC)
                {
                    case (DetailMonitorClassification.DDetlaRank):
                        accRow.DDeltaRound = false;
                        accRow.DDeltaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                        accRow.FDDeltaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                        break;
                    case (DetailMonitorClassification.DGammaRank):
                        accRow.DGammaRound = false;
                        accRow.DGammaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                        accRow.FDGammaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                        break;
                    case (DetailMonitorClassification.PositionDataRank):
                        accRow.PositionDeltaRound = false;
                        accRow.PositionDeltaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                        accRow.FPositionDeltaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                        break;
                    case (DetailMonitorClassification.DThetaRank):
                        accRow.DThetaRound = false;
                        accRow.DThetaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                        accRow.FDThetaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                        break;
                    case (DetailMonitorClassification.DVegaRank):
                        accRow.DVegaRound = false;
                        accRow.DVegaColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                        accRow.FDVegaColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                        break;
                    case (DetailMonitorClassification.DTimeValueRank):
                        accRow.DTimeValueRound = false;
                        accRow.TimeValueColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                        accRow.FTimeValueColor = PositionTracker.Views.PositionTrackerView.FG_Par;
                        break;
                    case (DetailMonitorClassification.TheoryPLRank):
                        accRow.TheoryPLRound = false;
                        accRow.TheoryBPLColor = PositionTracker.Views.PositionTrackerView.BG_Par;
                        accRow.FTheoryBPLColor = accRow.DefaultPLColor;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Runs the keys queued in _mapCalRank against every DetailMonitor's top-Rankend list, then
        /// calls ReSortDetail once so any changed order is repainted.
        /// </summary>
        private void DoUpdateRank()
        {
            List<string> UpdateKey = null;
            // The queue is copied and cleared in one locked step. Keys queued while this pass runs
            // are kept for the next pass, so none is lost or handled twice.
            lock (_mapCalRank)
            {
                if (_mapCalRank.Count > 0)
                {
                    UpdateKey = _mapCalRank.Values.ToList();
                    _mapCalRank.Clear();
                }
            }

            if (UpdateKey != null)
            {
                List<DetailMonitor> dr = null;
                // DetailRankingList is snapshotted under its lock, the same way as in
                // ReSortDetail.
                lock (DetailRankingList)
                {
                    dr = DetailRankingList.ToList();
                }
                if (dr == null) { return; }

                foreach (var item in UpdateKey)
                {
                    PositionData pd = null;
                    // Under the _mapPositionKey lock, a key that is still tracked is looked up in
                    // _postrackList, and the row's Clone result is what gets ranked and stored in
                    // RankList. Keys that RemoveDetail dropped in the meantime give no row and are
                    // skipped.
                    lock (_mapPositionKey)
                    {
                        if (_mapPositionKey.ContainsKey(item))
                        {
                            PositionData accRow = _postrackList.FirstOrDefault(p => p.PositionKey == item);
                            if (accRow != null)
                            {
                                pd = accRow.Clone();
                            }
                        }
                    }
                    if (pd != null && dr != null)
                    {
                        foreach (var caDetailMonitor in dr)
                        {
                            try
                            {

                                // 終止排序
                                if(Rankend == 0)
                                {
                                    // With Rankend at 0 each monitor's colors are cleared and its
                                    // ranking is left untouched; the RankList entries stay in
                                    // place.
                                    RemoveDetailColor(caDetailMonitor);
                                    continue;
                                }

                                // The ranking value comes from the display string for the
                                // monitor's column. decimal.TryParse leaves 0 when parsing fails,
                                // and a blank or "-" string becomes -10000000000 so it sorts below
                                // real values. For example, "12.5" ranks as 12.5, "abc" as 0 and
                                // "-" as -10000000000; an unlisted classification keeps 0.
                                decimal iPrice = 0;
                                // IsResort records whether this key changed the order of this
                                // monitor's list.
                                bool IsResort = false;
                                switch (caDetailMonitor.Classification)
                                {
                                    case (DetailMonitorClassification.DDetlaRank):
                                        decimal.TryParse(pd.QtyDeltaString, out iPrice);
                                        if (String.IsNullOrWhiteSpace(pd.QtyDeltaString) || pd.QtyDeltaString == "-")
                                            iPrice = -10000000000;
                                        break;
                                    case (DetailMonitorClassification.DGammaRank):
                                        decimal.TryParse(pd.QtyGammaString, out iPrice);
                                        if (String.IsNullOrWhiteSpace(pd.QtyGammaString) || pd.QtyGammaString == "-")
                                            iPrice = -10000000000;
                                        break;
                                    case (DetailMonitorClassification.PositionDataRank):
                                        decimal.TryParse(pd.PositionDeltaString, out iPrice);
                                        if (String.IsNullOrWhiteSpace(pd.PositionDeltaString) || pd.PositionDeltaString == "-")
                                            iPrice = -10000000000;
                                        break;
                                    case (DetailMonitorClassification.DThetaRank):
                                        decimal.TryParse(pd.QtyThetaString, out iPrice);
                                        if (String.IsNullOrWhiteSpace(pd.QtyThetaString) || pd.QtyThetaString == "-")
                                            iPrice = -10000000000;
                                        break;
                                    case (DetailMonitorClassification.DVegaRank):
                                        decimal.TryParse(pd.QtyVegaString, out iPrice);
                                        if (String.IsNullOrWhiteSpace(pd.QtyVegaString) || pd.QtyVegaString == "-")
                                            iPrice = -10000000000;
                                        break;
                                    case (DetailMonitorClassification.DTimeValueRank):
                                        decimal.TryParse(pd.QtyTimeValueString, out iPrice);
                                        if (String.IsNullOrWhiteSpace(pd.QtyTimeValueString) || pd.QtyTimeValueString == "-")
                                            iPrice = -10000000000;
                                        break;
                                    case (DetailMonitorClassification.TheoryPLRank):
                                        decimal.TryParse(pd.FloatProfitByDateString, out iPrice);
                                        if (String.IsNullOrWhiteSpace(pd.FloatProfitByDateString) || pd.FloatProfitByDateString == "-")
                                            iPrice = -10000000000;
                                        break;
                                }

                                // mapData serves as the set of keys currently in RankList: it is
                                // checked for membership and kept in step with each add, replace
                                // and trim below.
                                lock (caDetailMonitor.RankList)
                                {
                                    // The contract is not on the board yet.
                                    if (!caDetailMonitor.mapData.ContainsKey(pd.PositionKey))
                                    {
                                        // insert
                                        if (caDetailMonitor.RankList.Count < Rankend)
                                        {
                                            // Below capacity the key is added and the list is
                                            // re-sorted descending; for example, Rankend 3 with
                                            // [9, 5] and a new 7 gives [9, 7, 5].
                                            caDetailMonitor.mapData.Add(pd.PositionKey, iPrice);
                                            caDetailMonitor.RankList.Add(new numanddata { Value = iPrice, PData = pd });
                                            caDetailMonitor.RankList = caDetailMonitor.RankList.OrderByDescending(x => x.Value).ToList();
                                            IsResort = true;

                                        }
                                        else // If the current data beats the last entry, the last entry is replaced with the current data.
                                        {
                                            // At capacity a newcomer enters only by strictly
                                            // beating the entry at index Rankend - 1, so a tie
                                            // keeps the existing entry. With Rankend 3 and [9, 5,
                                            // 2], a new 4 drops the 2, clears its cell color and
                                            // gives [9, 5, 4]; a new 1 changes nothing.
                                            if (caDetailMonitor.RankList[Rankend - 1].Value < iPrice)
                                            {
                                                //Remove the last entry's color
                                                var tkey = caDetailMonitor.RankList[Rankend - 1].PData.PositionKey;
                                                RemoveDetailColor(tkey, caDetailMonitor.Classification);
                                                // Replace the last entry with the current data
                                                caDetailMonitor.mapData.Remove(tkey);
                                                caDetailMonitor.mapData.Add(pd.PositionKey, iPrice);
                                                caDetailMonitor.RankList[Rankend - 1] = new numanddata { Value = iPrice, PData = pd };
                                                caDetailMonitor.RankList = caDetailMonitor.RankList.OrderByDescending(x => x.Value).ToList();
                                                IsResort = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Remove entries beyond the ranking end
                                        while (caDetailMonitor.RankList.Count > Rankend)
                                        {
                                            // Trimming from the end drops the lowest values first
                                            // and clears their colors and mapData keys. For
                                            // example, five entries with Rankend 3 lose the last
                                            // two.
                                            var tkey = caDetailMonitor.RankList[caDetailMonitor.RankList.Count - 1].PData.PositionKey;
                                            RemoveDetailColor(tkey, caDetailMonitor.Classification);
                                            caDetailMonitor.mapData.Remove(tkey);
                                            caDetailMonitor.RankList.RemoveAt(caDetailMonitor.RankList.Count - 1);
                                        }
                                        if (caDetailMonitor.RankList.Count > 0)
                                        {
                                            // A known entry is updated only when its value
                                            // changed, and Resort is raised only if the re-sort
                                            // moved it to another index, so a value change that
                                            // keeps the order does not by itself cause a repaint.
                                            numanddata tdetail = caDetailMonitor.RankList.FirstOrDefault(x => x.PData.PositionKey == pd.PositionKey);
                                            if (tdetail.Value != iPrice)
                                            {

                                                tdetail.Value = iPrice;
                                                var ori = caDetailMonitor.RankList.IndexOf(tdetail);
                                                caDetailMonitor.RankList = caDetailMonitor.RankList.OrderByDescending(x => x.Value).ToList();
                                                if (ori != caDetailMonitor.RankList.IndexOf(tdetail))
                                                    IsResort = true;
                                            }
                                        }
                                    }
                                    // Within this class Resort is cleared only by ReSortDetail;
                                    // this method sets it only to true, so a raise from an earlier
                                    // key is never undone by a later one.
                                    if (IsResort)
                                        Resort = IsResort;
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failure for one monitor is logged with its stack trace, and
                                // the loop moves on to the next monitor and key.
                                I4Framework.Func.SystemLogger(LogStatus.Error, null, "Ranklist " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                }
                // ReSortDetail runs once after all queued keys are processed and repaints only if
                // some key raised Resort.
                ReSortDetail();

            }
        }
#pragma warning restore CS1591
    }
}
