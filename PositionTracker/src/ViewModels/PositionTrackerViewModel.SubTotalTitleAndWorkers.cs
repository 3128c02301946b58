/*
 * Builds the subtotal group label for a position row or a position summary according to the
 * subtotal mode selected on the view, declares static state shared by the view model, and defines
 * five worker classes that each rerun one view-model update on a thread of its own. Symbol-based
 * labels are cut from the dot-separated parts of a symbol: the fourth part, sometimes followed by
 * four characters taken from the fifth. Each worker runs its update once as soon as it is started,
 * then blocks until Resume is called, and checks its shutdown flag after each pass. The two
 * GetSubTotalTitle overloads hold the same logic, so a change to one must be matched in the other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using PositionTracker.DataModels;
using PositionTracker.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;

namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Returns the subtotal label for a detail row, or "" when the mode is unmatched or the
        /// symbol is empty. Each branch assigns title only as its final step, so an exception from
        /// a malformed symbol is logged and "" is returned.
        /// </summary>
        public string GetSubTotalTitle(PositionData p)
        {
            string title = "";
            try
            {
                // The mode is read from the view on every call, so changing the view's
                // m_SubtotalType changes the labels on the next recalculation.
                switch (view.m_SubtotalType)
                {
                    case PositionTrackerView.SubtotalType.Underlying:
                        {
                            if (p.SymbolType == SymbolType.Future)
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    // Futures are grouped by their own symbol: for
                                    // A.B.C.ABC.12345678, sym[3] is ABC and sym[4].Substring(2, 4)
                                    // is 3456, giving "ABC 3456". Fewer than five parts, or a
                                    // fifth part shorter than six characters, throws and ends in
                                    // the catch.
                                    string[] sym = p.Symbol.Split('.');
                                    title = sym[3] + " " + sym[4].Substring(2, 4);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    // Other types are grouped by the underlying that
                                    // Util.GetUnderlying returns; an empty result leaves the title
                                    // empty.
                                    string UL = Util.GetUnderlying(p.Symbol);
                                    if (!string.IsNullOrEmpty(UL))
                                    {
                                        string[] sym = UL.Split('.');
                                        // An underlying starting with TC.F gets the same
                                        // fourth-part-plus-four-characters label as a future; any
                                        // other underlying is labelled by its fourth part alone.
                                        if (UL.StartsWith("TC.F"))
                                            title = sym[3] + " " + sym[4].Substring(2, 4);
                                        else
                                            title = sym[3];
                                    }
                                }
                            }
                        }
                        break;
                    case PositionTrackerView.SubtotalType.Contract:
                        {
                            // Options and futures are grouped per contract; every other type gets
                            // only the fourth part of its own symbol.
                            if (p.SymbolType == SymbolType.Option || p.SymbolType == SymbolType.Future)
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    // A non-empty SetPRIADJ value for the symbol means the fourth
                                    // part may end with that value, and the branches below strip
                                    // it.
                                    string sPA = Util.GetSingleInstrumentInfo("SetPRIADJ", p.Symbol);
                                    string[] sym = p.Symbol.Split('.');
                                    if (string.IsNullOrEmpty(sPA))
                                    {
                                        title = sym[3] + " " + sym[4].Substring(2, 4);
                                    }
                                    else
                                    {
                                        //不考慮AI SYM,UL有PA
                                        if (sym[3].EndsWith(sPA))
                                        {
                                            // The underscore form is tested first. With sPA X:
                                            // ABC_X becomes "ABC 3456X" (underscore and suffix
                                            // cut, suffix moved to the end), ABCX becomes "ABC
                                            // 3456" (suffix only cut), and ABC, lacking the
                                            // suffix, stays "ABC 3456".
                                            if (sym[3].EndsWith("_" + sPA))
                                            {
                                                title = sym[3].Substring(0, sym[3].Length - (sPA.Length + 1)) + " " + sym[4].Substring(2, 4) + sPA;
                                            }
                                            else
                                            {
                                                title = sym[3].Substring(0, sym[3].Length - (sPA.Length)) + " " + sym[4].Substring(2, 4);
                                            }
                                        }
                                        else
                                        {
                                            title = sym[3] + " " + sym[4].Substring(2, 4);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    string[] sym = p.Symbol.Split('.');
                                    title = sym[3];
                                }
                            }
                        }
                        break;
                    case PositionTrackerView.SubtotalType.Account:
                        // Account and Exchange modes copy the field as is, so a null field gives a
                        // null title rather than "".
                        title = p.AccountID;
                        break;
                    case PositionTrackerView.SubtotalType.Exchange:
                        title = p.Exchange;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
            return title;
        }
        /// <summary>
        /// Same rules as the PositionData overload, applied to an aggregated summary; unlike that
        /// overload, it is private to the class.
        /// </summary>
        string GetSubTotalTitle(PositionSummary p)
        {
            string title = "";
            try
            {
                switch (view.m_SubtotalType)
                {
                    case PositionTrackerView.SubtotalType.Underlying:
                        {
                            if (p.SymbolType == SymbolType.Future)
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    string[] sym = p.Symbol.Split('.');
                                    title = sym[3] + " " + sym[4].Substring(2, 4);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    string UL = Util.GetUnderlying(p.Symbol);
                                    if (!string.IsNullOrEmpty(UL))
                                    {
                                        string[] sym = UL.Split('.');
                                        if (UL.StartsWith("TC.F"))
                                            title = sym[3] + " " + sym[4].Substring(2, 4);
                                        else
                                            title = sym[3];
                                    }
                                }
                            }
                        }
                        break;
                    case PositionTrackerView.SubtotalType.Contract:
                        {
                            if (p.SymbolType == SymbolType.Option || p.SymbolType == SymbolType.Future)
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    string sPA = Util.GetSingleInstrumentInfo("SetPRIADJ", p.Symbol);
                                    string[] sym = p.Symbol.Split('.');
                                    if (string.IsNullOrEmpty(sPA))
                                    {
                                        title = sym[3] + " " + sym[4].Substring(2, 4);
                                    }
                                    else
                                    {
                                        //不考慮AI SYM,UL有PA
                                        if (sym[3].EndsWith(sPA))
                                        {
                                            if (sym[3].EndsWith("_" + sPA))
                                            {
                                                title = sym[3].Substring(0, sym[3].Length - (sPA.Length + 1)) + " " + sym[4].Substring(2, 4) + sPA;
                                            }
                                            else
                                            {
                                                title = sym[3].Substring(0, sym[3].Length - (sPA.Length)) + " " + sym[4].Substring(2, 4);
                                            }
                                        }
                                        else
                                        {
                                            title = sym[3] + " " + sym[4].Substring(2, 4);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(p.Symbol))
                                {
                                    string[] sym = p.Symbol.Split('.');
                                    title = sym[3];
                                }
                            }
                        }
                        break;
                    case PositionTrackerView.SubtotalType.Account:
                        title = p.AccountID;
                        break;
                    case PositionTrackerView.SubtotalType.Exchange:
                        title = p.Exchange;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
            return title;
        }

        /// <summary>
        /// Static, so a single list is shared by every PositionTrackerViewModel instance in the
        /// process.
        /// </summary>
        public static List<TradingAccount> accountGroupMap = new List<TradingAccount>();
        /// <summary>
        /// Keyed by string at both levels; the outer map is concurrent, while the inner Dictionary
        /// values have no locking of their own here.
        /// </summary>
        public static ConcurrentDictionary<string, Dictionary<string, SumPosGreeks>> _mapAccToMonthGreeks = new ConcurrentDictionary<string, Dictionary<string, SumPosGreeks>>();

        public static bool RTIsinit = true;
        public static bool CTIsinit = true;
        public static TotalMonitor TMonitor = new TotalMonitor();
        //明細顏色設定區
        public static System.Collections.Generic.List<string> DetailColorList = new System.Collections.Generic.List<string>();
        public static int Rankend = 3;
        private static int OriRankend = 3;
        private static bool Resort = false;

        public static bool isDetailSave = false;
        public enum GreeksType
        {
            Ori,
            Per
        }

        enum SortType
        {
            Normal,
            Descending,
            Ascending,
            Absolute
        }
    }

    /// <summary>
    /// Calls ViewModel.SummaryUpdate(null) on a dedicated thread, one pass for each signal of
    /// _pauseEvent.
    /// </summary>
    internal class Summary_Update
    {
        PositionTrackerViewModel ViewModel;
        Thread _thread;
        /// <summary>
        /// Manual-reset, so once set it stays set, and every later check in Job sees the shutdown.
        /// </summary>
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Created signalled, so the first pass runs as soon as the thread starts. Being
        /// auto-reset, it rearms after each wait, so several Resume calls made during one pass lead
        /// to a single further pass.
        /// </summary>
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Summary_Update(PositionTrackerViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }


        /// <summary>
        /// Shutdown is tested only after an update returns, so a pass that has started is completed
        /// before the loop exits.
        /// </summary>
        public void Job()
        {
            do
            {
                // Blocks with no timeout until Resume or Stop signals the event.
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.SummaryUpdate(null);

            } while (_shutdownEvent.WaitOne(0) == false);

        }

        public void Start()
        {
            // IsBackground is not set, so this is a foreground thread that keeps the process alive
            // until Stop ends its loop.
            _thread = new Thread(Job);
            _thread.Start();

        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Shutdown is set before the thread is woken, so the extra pass caused by the wake-up is
        /// the last one; Join then blocks the caller until that pass ends. Start must have run
        /// first, or _thread is null.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    /// <summary>
    /// Same start, pause and shutdown scheme as Summary_Update, driving
    /// ViewModel.MonthGreeksUpdate(null).
    /// </summary>
    internal class MonthGreeks_Update
    {
        PositionTrackerViewModel ViewModel;
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public MonthGreeks_Update(PositionTrackerViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }


        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.MonthGreeksUpdate(null);

            } while (_shutdownEvent.WaitOne(0) == false);

        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();

        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    /// <summary>
    /// Same scheme as Summary_Update, driving ViewModel.GroupingSummaryUpdate(null).
    /// </summary>
    public class GroupingSummary_Update
    {
        PositionTrackerViewModel ViewModel;
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public GroupingSummary_Update(PositionTrackerViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }


        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.GroupingSummaryUpdate(null);

            } while (_shutdownEvent.WaitOne(0) == false);

        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();

        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    /// <summary>
    /// Same scheme, driving ViewModel.CalcSubTotal(), except that Stop signals and returns without
    /// waiting for the thread.
    /// </summary>
    public class SubTotalSummary_Update
    {
        PositionTrackerViewModel ViewModel;
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public SubTotalSummary_Update(PositionTrackerViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }


        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.CalcSubTotal();

            } while (_shutdownEvent.WaitOne(0) == false);

        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();

        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Returns at once, so the final pass caused by the wake-up may still be running after this
        /// call.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
        }
    }

    /// <summary>
    /// Same scheme as Summary_Update, driving ViewModel.UpdateRiskRate().
    /// </summary>
    public class RiskRate_Update
    {
        PositionTrackerViewModel ViewModel;
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public RiskRate_Update(PositionTrackerViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }


        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.UpdateRiskRate();

            } while (_shutdownEvent.WaitOne(0) == false);

        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();

        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
