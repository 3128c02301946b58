/*
 * Saves the position tracker's monitor settings to UserSetting.ini under the application root,
 * formats numbers and symbol types for display, and restarts or feeds the background update
 * workers. SaveCMonitor and SaveDetailMonitor write only when their dirty flag is set, and each
 * clears that flag before writing. The display helpers choose between the order service's
 * dollar-greeks text, integer or two-decimal number formats, or a percent format, based on the
 * global settings. ResetWorker stops each update worker, empties its queue and starts a new
 * instance. The subtotal worker is created on demand by AddCalcSubTotalQueue and discarded by
 * StopSutTotalWorker.
 */
using I4Framework;
using Prism.Commands;
using Prism.Mvvm;
using PositionTracker.Views;
using Puzzle.Predefine.Define;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Takes a snapshot of the CT monitor as five comma-joined lists of fifteen entries each.
        /// Every list uses the same metric order, from delta, gamma, theta, vega and rho through
        /// YdOrgPnL, and that shared order is the only thing linking an entry in one key to the
        /// same metric in another key.
        /// </summary>
        private void SaveCMonitor()
        {
            // Exceptions are logged, not rethrown. This includes exceptions from inside the
            // dispatcher delegate, because Dispatcher.Invoke rethrows them on the calling thread.
            try
            {
                List<int> Checklist = new List<int>();
                List<string> Colorlist = new List<string>();
                // Nothing is written unless the monitor exists and is marked dirty.
                if (CTMonitor != null && CTMonitor.isNeedSave == true)
                {
                    List<int> SChecklist = new List<int>();
                    List<decimal> Monitorlist = new List<decimal>();
                    List<decimal> Downlist = new List<decimal>();

                    // The monitor's properties are read and the file is written inside a
                    // synchronous Dispatcher.Invoke, so this method blocks until the UI thread has
                    // finished both. isNeedSave is cleared before anything is written, so a write
                    // that fails is not retried just because of this flag.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => {
                        CTMonitor.isNeedSave = false;
                        // Comparing with == true turns false into 0, and also null if the property
                        // is nullable.
                        Checklist.Add(CTMonitor.CDDelta == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CDGamma == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CDTheta == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CDVega == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CDRho == true ? 1 : 0);
                        Checklist.Add(CTMonitor.COpenPL == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CTimeValue == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CLongTimeValue == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CShortTimeValue == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CFloatProfitByDate == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CTodayProfit == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CCloseProfitByTrade == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CTdBSPnL == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CTheoyPNL == true ? 1 : 0);
                        Checklist.Add(CTMonitor.CYdOrgPnL == true ? 1 : 0);

                        // The S-prefixed flags form a second set of check flags in the same
                        // fifteen-metric order.
                        SChecklist.Add(CTMonitor.SDDelta == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SDGamma == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SDTheta == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SDVega == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SDRho == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SOpenPL == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.STimeValue == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SLongTimeValue == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SShortTimeValue == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SFloatProfitByDate == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.STodayProfit == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SCloseProfitByTrade == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.STdBSPnL == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.STheoyPNL == true ? 1 : 0);
                        SChecklist.Add(CTMonitor.SYdOrgPnL == true ? 1 : 0);

                        // Each color is stored as the text of its brush's Color, again in the same
                        // order.
                        Colorlist.Add(CTMonitor.DDeltaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DGammaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DThetaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DVegaC.Color.ToString());
                        Colorlist.Add(CTMonitor.DRhoC.Color.ToString());
                        Colorlist.Add(CTMonitor.OpenPLC.Color.ToString());
                        Colorlist.Add(CTMonitor.TimeValueC.Color.ToString());
                        Colorlist.Add(CTMonitor.LongTimeValueC.Color.ToString());
                        Colorlist.Add(CTMonitor.ShortTimeValueC.Color.ToString());
                        Colorlist.Add(CTMonitor.FloatProfitByDateC.Color.ToString());
                        Colorlist.Add(CTMonitor.TodayProfitC.Color.ToString());
                        Colorlist.Add(CTMonitor.CloseProfitByTradeC.Color.ToString());
                        Colorlist.Add(CTMonitor.TdBSPnLC.Color.ToString());
                        Colorlist.Add(CTMonitor.TheoyPNLC.Color.ToString());
                        Colorlist.Add(CTMonitor.YdOrgPnLC.Color.ToString());

                        // Monitorlist holds the unprefixed decimal values and Downlist below holds
                        // the L-prefixed ones, both in the fifteen-metric order.
                        Monitorlist.Add(CTMonitor.DDelta);
                        Monitorlist.Add(CTMonitor.DGamma);
                        Monitorlist.Add(CTMonitor.DTheta);
                        Monitorlist.Add(CTMonitor.DVega);
                        Monitorlist.Add(CTMonitor.DRho);
                        Monitorlist.Add(CTMonitor.OpenPL);
                        Monitorlist.Add(CTMonitor.TimeValue);
                        Monitorlist.Add(CTMonitor.LongTimeValue);
                        Monitorlist.Add(CTMonitor.ShortTimeValue);
                        Monitorlist.Add(CTMonitor.FloatProfitByDate);
                        Monitorlist.Add(CTMonitor.TodayProfit);
                        Monitorlist.Add(CTMonitor.CloseProfitByTrade);
                        Monitorlist.Add(CTMonitor.TdBSPnL);
                        Monitorlist.Add(CTMonitor.TheoyPNL);
                        Monitorlist.Add(CTMonitor.YdOrgPnL);

                        Downlist.Add(CTMonitor.LDDelta);
                        Downlist.Add(CTMonitor.LDGamma);
                        Downlist.Add(CTMonitor.LDTheta);
                        Downlist.Add(CTMonitor.LDVega);
                        Downlist.Add(CTMonitor.LDRho);
                        Downlist.Add(CTMonitor.LOpenPL);
                        Downlist.Add(CTMonitor.LTimeValue);
                        Downlist.Add(CTMonitor.LLongTimeValue);
                        Downlist.Add(CTMonitor.LShortTimeValue);
                        Downlist.Add(CTMonitor.LFloatProfitByDate);
                        Downlist.Add(CTMonitor.LTodayProfit);
                        Downlist.Add(CTMonitor.LCloseProfitByTrade);
                        Downlist.Add(CTMonitor.LTdBSPnL);
                        Downlist.Add(CTMonitor.LTheoyPNL);
                        Downlist.Add(CTMonitor.LYdOrgPnL);

                        // AppRootPath is joined to the file name with no separator added, so it
                        // has to end with one already.
                        string savename = I4Framework.Prop.AppRootPath + "UserSetting.ini";

                        // Each key is written by a separate call. If one write throws, the keys
                        // before it keep their new values and the rest are left unchanged.
                        TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_CTModifyCheck", String.Join(",", Checklist.ToArray()), savename, "utf-8");
                        TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_CTModifySCheck", String.Join(",", SChecklist.ToArray()), savename, "utf-8");
                        TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_CTModifySetting", String.Join(",", Monitorlist.ToArray()), savename, "utf-8");
                        TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_CTModifyColor", String.Join(",", Colorlist.ToArray()), savename, "utf-8");
                        TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_CTModifyDown", String.Join(",", Downlist.ToArray()), savename, "utf-8");
                    });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, (new string[] { ex.Message + Environment.NewLine + ex.StackTrace }));
            }
        }

        /// <summary>
        /// Writes Rankend, the distinct classifications in DetailRankingList and a copy of
        /// DetailColorList. Unlike SaveCMonitor, this method has no try/catch, so a failed write
        /// propagates to the caller after isDetailSave has already been cleared.
        /// </summary>
        private void SaveDetailMonitor()
        {
            if (isDetailSave == true)
            {
                isDetailSave = false;

                List<int> Classificationlist = new List<int>();
                // Each shared list is copied while its lock is held, and the locks are released
                // before the slower file writes. For example, classifications 2, 0, 2, 1 are
                // collected as "2,0,1", in the order they are first seen.
                lock (DetailRankingList)
                {
                    foreach(DetailMonitor detailex in DetailRankingList)
                    {
                        // Any is a linear scan, so deduplication costs O(n²) in the size of the
                        // ranking list.
                        if (Classificationlist.Any(x => x == (int)detailex.Classification) == false)
                            Classificationlist.Add((int)detailex.Classification);
                    }
                }

                List<string> Colorlist = new List<string>();
                lock (DetailColorList)
                {
                    foreach (string x in PositionTrackerViewModel.DetailColorList)
                        Colorlist.Add(x);
                }

                string savename = I4Framework.Prop.AppRootPath + "UserSetting.ini";
                // Rankend and the values joined below are converted to text with the current
                // culture.
                TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_DetailModifyCheck", Rankend.ToString(), savename, "utf-8");
                TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_DetailModifySetting", String.Join(",", Classificationlist.ToArray()), savename, "utf-8");
                TCoreAPI.Util.WriteString(this.view.Session, "PositionTracker_DetailModifyColor", String.Join(",", Colorlist.ToArray()), savename, "utf-8");
            }
        }

        /// <summary>
        /// Futures and stock labels come from localized resources. Options map to the literals Call
        /// and Put, Undefined maps to an empty string, and any other enum value falls through to
        /// "-".
        /// </summary>
        public static string SymbolTypeName(PosSymbolType Param)
        {
            string result = "-";
            switch (Param)
            {
                case PosSymbolType.Stock:
                    result = I4Framework.Func.GetResource("PositionModule.Stock", "证券").ToString();
                    break;

                case PosSymbolType.Futures:
                    result = I4Framework.Func.GetResource("PositionModule.Futures", "期货").ToString();
                    break;

                case PosSymbolType.OptionsCall:
                    result = "Call";
                    break;

                case PosSymbolType.OptionsPut:
                    result = "Put";
                    break;

                case PosSymbolType.Undefined:
                    result = "";
                    break;
            }
            return result;
        }

        /// <summary>
        /// When ShortDollarGreeks is 1, formatting is left to the order service. Otherwise the
        /// value uses the current culture. For example, 1234.567 becomes "1,235" under N0 and
        /// "1,234.57" under N2 in an en-US culture.
        /// </summary>
        public static string DecimalToDisplay(decimal dval)
        {
            if (PositionTrackerModule.GobalSetting.ShortDollarGreeks == 1)
            {
                return PositionTrackerModule.OrderService.ConvertToDollarGreeksString(dval);
            }
            else
            {
                if (PositionTrackerModule.GobalSetting.MarginIsIntegerType == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.Integer)
                    return dval.ToString("N0");
                else
                    return dval.ToString("N2");
            }
        }

        /// <summary>
        /// In Ori mode this gives the same result as GreeksToDisplayOri, and in any other mode the
        /// same as GreeksToDisplayPer.
        /// </summary>
        public string GreeksToDisplay(decimal greeks)
        {
            if (m_GreeksType == GreeksType.Ori)
            {
                if (PositionTrackerModule.GobalSetting.ShortDollarGreeks == 1)
                {
                    return PositionTrackerModule.OrderService.ConvertToDollarGreeksString(greeks);
                }
                else
                {
                    if (PositionTrackerModule.GobalSetting.MarginIsIntegerType == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.Integer)
                        return greeks.ToString("N0");
                    else
                        return greeks.ToString("N2");
                }
            }
            // P2 multiplies by 100. A freshly constructed NumberFormatInfo uses invariant
            // defaults, so the output does not depend on the current culture. Pattern 1 puts the
            // percent sign directly after the number, so 0.1234 gives "12.34%" and -0.05 gives
            // "-5.00%".
            return greeks.ToString("P2", new System.Globalization.NumberFormatInfo() { PercentPositivePattern = 1, PercentNegativePattern = 1 });
        }

        /// <summary>
        /// Same formatting as DecimalToDisplay, but as an instance method.
        /// </summary>
        public string GreeksToDisplayOri(decimal greeks)
        {
            if (PositionTrackerModule.GobalSetting.ShortDollarGreeks == 1)
            {
                return PositionTrackerModule.OrderService.ConvertToDollarGreeksString(greeks);
            }
            else
            {
                if (PositionTrackerModule.GobalSetting.MarginIsIntegerType == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.Integer)
                    return greeks.ToString("N0");
                else
                    return greeks.ToString("N2");
            }
        }

        /// <summary>
        /// Always formats as a percent, whatever m_GreeksType is.
        /// </summary>
        public string GreeksToDisplayPer(decimal greeks)
        {
            return greeks.ToString("P2", new System.Globalization.NumberFormatInfo() { PercentPositivePattern = 1, PercentNegativePattern = 1 });
        }

        /// <summary>
        /// For each worker the order is stop, drain, recreate, start, so a new worker never sees
        /// entries queued for the old one. The grouping, summary and month workers are stopped
        /// without a null check, so they must already exist. If any step throws, the workers after
        /// it are not restarted and the exception is only logged.
        /// </summary>
        public void ResetWorker()
        {
            try
            {
                if (_DataUpdate != null)
                {
                    _DataUpdate.Stop();
                }
                string dummy;
                // The dequeued value is discarded, so this loop only empties the queue.
                while (DataUpdateQueue.TryDequeue(out dummy)) { }
                _DataUpdate = new Worker();
                _DataUpdate.Start(DoUpdateContractSummary);

                groupingSummary_Update.Stop();
                while (UpdateGroupingSummaryQueue.TryDequeue(out dummy)) { }
                // "clear" is enqueued after the drain, so it is the first item the new grouping
                // worker finds in the queue.
                UpdateGroupingSummaryQueue.Enqueue("clear");
                groupingSummary_Update = new GroupingSummary_Update(this);
                groupingSummary_Update.Start();

                // The summary and month workers are restarted without draining any queue.
                summary_Update.Stop();
                summary_Update = new Summary_Update(this);
                summary_Update.Start();

                monthGreeks_Update.Stop();
                monthGreeks_Update = new MonthGreeks_Update(this);
                monthGreeks_Update.Start();
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Setting the field to null makes the next AddCalcSubTotalQueue call build and start a
        /// fresh worker instead of resuming this stopped one.
        /// </summary>
        public void StopSutTotalWorker()
        {
            if (subTotalSummary_Update != null)
            {
                subTotalSummary_Update.Stop();
                subTotalSummary_Update = null;
            }
        }

        /// <summary>
        /// The flag is turned off before the queue is drained, so later requests of types other
        /// than 3 are ignored until EnableSubTotalQueue is true again.
        /// </summary>
        public void ClearSubTotalQueue()
        {
            EnableSubTotalQueue = false;
            int value;
            while (CalcSubTotalQueue.TryDequeue(out value)) { }
        }

        /// <summary>
        /// Type 3 is queued even while queueing is disabled. After enqueueing, the worker is either
        /// created and started, or resumed if it already exists, so it always has the new entry to
        /// process.
        /// </summary>
        public void AddCalcSubTotalQueue(int type = 1)
        {
            if (EnableSubTotalQueue == false && type != 3)
                return;

            CalcSubTotalQueue.Enqueue(type);
            if (subTotalSummary_Update == null)
            {
                subTotalSummary_Update = new SubTotalSummary_Update(this);
                subTotalSummary_Update.Start();
            }
            else
                subTotalSummary_Update.Resume();
        }
    }
}
