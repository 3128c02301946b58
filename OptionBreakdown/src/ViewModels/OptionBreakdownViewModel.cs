/*
 * Sums option greeks feed data across several contract months and turns it into totals,
 * percentages and call-to-put ratios for a WPF breakdown view. SetServiceEvents attaches handlers
 * to the quote and symbol-info services. SetUnderlying then resolves each month's underlying on a
 * background thread and subscribes to its greeks through SubSymbol, recording each subscribed
 * symbol in list_sub_symbols. Each OnGreeksData callback for a subscribed symbol stores that
 * month's latest figures in dictionaries keyed by month, sums them across months and assigns the
 * totals to properties whose setters recompute sums and ratio labels through UpdateRatio. Bar
 * objects on the view are updated through its dispatcher, and UnSetServiceEvents detaches the
 * handlers again.
 */
using Newtonsoft.Json.Linq;
using OptionBreakdown.Views;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.Diagnostics;

namespace OptionBreakdown.ViewModels
{
    /// <summary>
    /// The public properties are bound by the view. Each call and put pair has a setter that keeps
    /// a total and a ratio label up to date, so assigning the two sides in turn is enough to
    /// refresh the whole row.
    /// </summary>
    public class OptionBreakdownViewModel : BindableBase
    {
        //静态信息类引用
        private static readonly ICommonLogs commonLogs = OptionBreakdownModule.CommonLogs;

        //视图类
        public OptionBreakdownView view;

        /// <summary>
        /// Backing fields for the bound properties. Totals, ratio strings and bar widths are not
        /// set directly by the feed handler; the setters of the call and put inputs derive them.
        /// </summary>
        private long _CallVol = 0L;
        private long _PutVol = 0L;
        private long _TotalVol = 0L;
        /// <summary>
        /// Stays null until UpdateRatio first finds both volumes positive, so the bound label shows
        /// nothing before the first usable update.
        /// </summary>
        private string _RatioVol;
        /// <summary>
        /// These change values are decimals rather than longs because the handler stores
        /// percentage-point differences in them, and they can be negative.
        /// </summary>
        private decimal _CallVolChg = decimal.Zero;
        private decimal _CallVolChgPercent = decimal.Zero;
        private decimal _PutVolChg = decimal.Zero;
        private decimal _PutVolChgPercent = decimal.Zero;
        private decimal _TotalVolChg = decimal.Zero;
        private string _RatioVolChg;
        private long _CallOI = 0L;
        private long _PutOI = 0L;
        private long _TotalOI = 0L;
        private string _RatioOI;
        private long _CallOIChg = 0L;
        private decimal _CallOIChgPercent = 0M;
        private long _PutOIChg = 0L;
        private decimal _PutOIChgPercent = decimal.Zero;
        private long _TotalOIChg = 0L;
        private string _RatioOIChg;
        /// <summary>
        /// KDn and KUp hold the down-tick and up-tick parts of the call (C) and put (P) totals. Vol
        /// fields are contract volumes and Cnt fields are trade counts.
        /// </summary>
        private long _CKDnVol = 0L;
        private long _PKDnVol = 0L;
        private long _TotalKDnVol = 0L;
        private string _RatioKDnVol;
        private decimal _CKDnVolPercent = 0M;
        private decimal _PKDnVolPercent = 0M;
        private decimal _TotalKDnVolPercent = 0M;
        private long _CKUpVol = 0L;
        private long _PKUpVol = 0L;
        private long _TotalKUpVol = 0L;
        private string _RatioKUpVol;
        private decimal _CKUpVolPercent = 0M;
        private decimal _PKUpVolPercent = 0M;
        private decimal _TotalKUpVolPercent = 0M;
        private long _CKDnCnt = 0L;
        private long _PKDnCnt = 0L;
        private long _TotalKDnCnt = 0L;
        private string _RatioKDnCnt;
        private decimal _CKDnCntPercent = 0M;
        private decimal _PKDnCntPercent = 0M;
        private decimal _TotalKDnCntPercent = 0M;
        private long _CKUpCnt = 0L;
        private long _PKUpCnt = 0L;
        private long _TotalKUpCnt = 0L;
        private string _RatioKUpCnt;
        private decimal _CKUpCntPercent = 0M;
        private decimal _PKUpCntPercent = 0M;
        private decimal _TotalKUpCntPercent = 0M;
        /// <summary>
        /// Net-delta fields mix call and put tick counts; the handler fills them at the end of
        /// every update.
        /// </summary>
        private long _CNetDelta = 0L;
        private long _PNetDelta = 0L;
        private long _TotalNetDelta = 0L;
        private string _RatioNetDelta;
        /// <summary>
        /// Within this class the colour indicators are only ever written as 0, from the net-delta
        /// setters.
        /// </summary>
        private int _ColorCNetDelta = 0;
        private int _ColorPNetDelta = 0;
        private int _ColorTotalNetDelta = 0;

        /// <summary>
        /// Month to the raw '|'-separated symbol string that was last passed in for that month by
        /// SetUnderlying.
        /// </summary>
        private Dictionary<string, string> dict_m_s = new Dictionary<string, string>();
        /// <summary>
        /// Month to the underlying name resolved by Common.GetUnderlying. An empty string marks a
        /// month that has not been resolved yet, and a non-empty value stops further resolution for
        /// that month.
        /// </summary>
        private Dictionary<string, string> dict_Underlying = new Dictionary<string, string>();
        /// <summary>
        /// Month to the symbol that is actually subscribed. OnGreeksData compares incoming symbols
        /// against these values to decide which months a callback belongs to.
        /// </summary>
        private Dictionary<string, string> dict_Sub_Underlying = new Dictionary<string, string>();
        /// <summary>
        /// Every symbol passed to SubGreeks is appended here. OnGreeksData drops callbacks for any
        /// symbol not in this list.
        /// </summary>
        public List<string> list_sub_symbols = new List<string>();

        /// <summary>
        /// Star-sized grid widths for each call and put bar pair. They start at zero pixels, so the
        /// bars stay collapsed until UpdateRatio first sets them to star values.
        /// </summary>
        private GridLength _CallVolWidth = new GridLength(0d);
        private GridLength _PutVolWidth = new GridLength(0d);
        private GridLength _CallVolChgWidth = new GridLength(0d);
        private GridLength _PutVolChgWidth = new GridLength(0d);
        private GridLength _CallOIWidth = new GridLength(0d);
        private GridLength _PutOIWidth = new GridLength(0d);
        private GridLength _CallOIChgWidth = new GridLength(0d);
        private GridLength _PutOIChgWidth = new GridLength(0d);
        private GridLength _CKDnVolWidth = new GridLength(0d);
        private GridLength _PKDnVolWidth = new GridLength(0d);
        private GridLength _CKUpVolWidth = new GridLength(0d);
        private GridLength _PKUpVolWidth = new GridLength(0d);
        private GridLength _CKDnCntWidth = new GridLength(0d);
        private GridLength _PKDnCntWidth = new GridLength(0d);
        private GridLength _CKUpCntWidth = new GridLength(0d);
        private GridLength _PKUpCntWidth = new GridLength(0d);

        /// <summary>
        /// Recomputes one ratio label, and in most branches its two bar widths, from the current
        /// property values. type picks the pair: 0 volume, 1 volume change, 2 open interest, 3
        /// open-interest change, 4 down-tick volume, 5 up-tick volume, 6 down-tick count, 7 up-tick
        /// count, 8 net delta. Any other value does nothing. The setters of each pair call this
        /// method, so it runs twice per feed update for every pair.
        /// </summary>
        private void UpdateRatio(int type = 0)
        {
            if (type == 0)
            {
                // The ratio and widths are updated only when both sides are positive. When either
                // side is zero, the last label and widths stay on screen and are not cleared, and
                // the division by zero is avoided.
                if (CallVol > 0 && PutVol > 0)
                {
                    // t is the put count for each single call. It is used for both the label and
                    // the bar widths. The smaller side of the label is always written as 1.
                    // Example: CallVol 200, PutVol 500 gives t 2.5, label "1 : 2.5", and star
                    // widths 1 and 2.5.
                    double t = ((double)PutVol) / ((double)CallVol);
                    // When calls are not above puts, t is at least 1 and is shown directly after
                    // "1 : ". Round uses two decimals and ToString follows the current culture, so
                    // the decimal mark depends on the machine settings.
                    if (CallVol <= PutVol)
                    {
                        RatioVol = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        // Here calls exceed puts, so t is below 1 and its inverse is shown on the
                        // left instead. Example: CallVol 500, PutVol 200 gives t 0.4 and the label
                        // "2.5 : 1".
                        RatioVol = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    // Star widths split the row in the proportion 1 to t. With t 0.4 the call bar
                    // takes 1/1.4, about 71 percent, and the put bar about 29 percent.
                    CallVolWidth = new GridLength(1d, GridUnitType.Star);
                    PutVolWidth = new GridLength(t, GridUnitType.Star);
                }
            }
            else if (type == 1)
            {
                // Only this branch resets to "-" and equal widths when a side is zero. The change
                // values here are signed decimals, so t can be negative; the bar width uses its size.
                if (CallVolChg != decimal.Zero && PutVolChg != decimal.Zero)
                {
                    // Both inputs are signed, so t takes the sign of their quotient. Example:
                    // CallVolChg -3 and PutVolChg 3 give t -1.
                    double t = ((double)PutVolChg) / ((double)CallVolChg);
                    // The comparison is on signed values, so the chosen branch depends on sign as
                    // well as size. With CallVolChg -3 and PutVolChg 3 this branch runs and the
                    // label becomes "1 : -1".
                    if (CallVolChg <= PutVolChg)
                    {
                        RatioVolChg = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioVolChg = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    CallVolChgWidth = new GridLength(1d, GridUnitType.Star);
                    PutVolChgWidth = new GridLength(Math.Abs(t), GridUnitType.Star);
                }
                else
                {
                    // The "-" placeholder and equal halves are shown whenever either change is
                    // exactly zero, which includes the state before any feed data arrives.
                    RatioVolChg = "-";

                    CallVolChgWidth = new GridLength(1d, GridUnitType.Star);
                    PutVolChgWidth = new GridLength(1d, GridUnitType.Star);
                }
            }
            else if (type == 2)
            {
                // Open interest follows the same pattern as type 0: nothing changes unless both
                // totals are positive.
                if (CallOI > 0 && PutOI > 0)
                {
                    double t = ((double)PutOI) / ((double)CallOI);
                    if (CallOI <= PutOI)
                    {
                        RatioOI = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioOI = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    CallOIWidth = new GridLength(1d, GridUnitType.Star);
                    PutOIWidth = new GridLength(t, GridUnitType.Star);
                }
            }
            else if (type == 3)
            {
                // The handler stores absolute differences in CallOIChg and PutOIChg, so this
                // branch is skipped only when one side has no change at all.
                if (CallOIChg > 0 && PutOIChg > 0)
                {
                    double t = ((double)PutOIChg) / ((double)CallOIChg);
                    if (CallOIChg <= PutOIChg)
                    {
                        RatioOIChg = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioOIChg = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    CallOIChgWidth = new GridLength(1d, GridUnitType.Star);
                    PutOIChgWidth = new GridLength(t, GridUnitType.Star);
                }
            }
            else if (type == 4)
            {
                // Down-tick volume pair. Before the first positive pair the label stays null and
                // the bars keep their zero-pixel start widths.
                if (CKDnVol > 0 && PKDnVol > 0)
                {
                    double t = ((double)PKDnVol) / ((double)CKDnVol);
                    if (CKDnVol <= PKDnVol)
                    {
                        RatioKDnVol = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioKDnVol = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    CKDnVolWidth = new GridLength(1d, GridUnitType.Star);
                    PKDnVolWidth = new GridLength(t, GridUnitType.Star);
                }
            }
            else if (type == 5)
            {
                // Up-tick volume pair, using the same positive-only rule and the same "1 : t" or
                // "1/t : 1" layout.
                if (CKUpVol > 0 && PKUpVol > 0)
                {
                    double t = ((double)PKUpVol) / ((double)CKUpVol);
                    if (CKUpVol <= PKUpVol)
                    {
                        RatioKUpVol = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioKUpVol = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    CKUpVolWidth = new GridLength(1d, GridUnitType.Star);
                    PKUpVolWidth = new GridLength(t, GridUnitType.Star);
                }
            }
            else if (type == 6)
            {
                // Down-tick trade counts for calls and puts, compared in the same way as the
                // volume pairs.
                if (CKDnCnt > 0 && PKDnCnt > 0)
                {
                    double t = ((double)PKDnCnt) / ((double)CKDnCnt);
                    if (CKDnCnt <= PKDnCnt)
                    {
                        RatioKDnCnt = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioKDnCnt = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    CKDnCntWidth = new GridLength(1d, GridUnitType.Star);
                    PKDnCntWidth = new GridLength(t, GridUnitType.Star);
                }
            }
            else if (type == 7)
            {
                // Up-tick trade counts, compared in the same way.
                if (CKUpCnt > 0 && PKUpCnt > 0)
                {
                    double t = ((double)PKUpCnt) / ((double)CKUpCnt);
                    if (CKUpCnt <= PKUpCnt)
                    {
                        RatioKUpCnt = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioKUpCnt = Math.Round(1 / t, 2).ToString() + " : 1";
                    }

                    CKUpCntWidth = new GridLength(1d, GridUnitType.Star);
                    PKUpCntWidth = new GridLength(t, GridUnitType.Star);
                }
            }
            else if (type == 8)
            {
                // Net delta only updates its label; this pair has no width properties. Since
                // TotalNetDelta is a difference, it is not used here.
                if (CNetDelta > 0 && PNetDelta > 0)
                {
                    double t = ((double)PNetDelta) / ((double)CNetDelta);
                    if (CNetDelta <= PNetDelta)
                    {
                        RatioNetDelta = "1 : " + Math.Round(t, 2).ToString();
                    }
                    else
                    {
                        RatioNetDelta = Math.Round(1 / t, 2).ToString() + " : 1";
                    }
                }
            }
        }

        /// <summary>
        /// Total volume for calls summed across all months. The handler sets it before PutVol, so
        /// the first UpdateRatio call sees the old PutVol and the second one settles the final
        /// ratio.
        /// </summary>
        public long CallVol
        {
            get { return _CallVol; }
            // SetProperty stores the value and raises a change notification only when the value
            // differs. The total and the ratio are recomputed from the fields in any case, and
            // they must come after it so they read the new value.
            set { SetProperty(ref _CallVol, value); TotalVol = _CallVol + _PutVol; UpdateRatio(0); }
        }
        public long PutVol
        {
            get { return _PutVol; }
            set { SetProperty(ref _PutVol, value); TotalVol = _CallVol + _PutVol; UpdateRatio(0); }
        }
        /// <summary>
        /// The call and put setters overwrite this on every change, so a value assigned here
        /// directly lasts only until the next one. The handler also divides by it when working out
        /// the volume change.
        /// </summary>
        public long TotalVol
        {
            get { return _TotalVol; }
            set { SetProperty(ref _TotalVol, value); }
        }
        /// <summary>
        /// Holds text such as "1 : 2.5" or "2.5 : 1", built by UpdateRatio branch 0.
        /// </summary>
        public string RatioVol
        {
            get { return _RatioVol; }
            set { SetProperty(ref _RatioVol, value); }
        }

        public GridLength CallVolWidth
        {
            get { return _CallVolWidth; }
            set { SetProperty(ref _CallVolWidth, value); }
        }
        public GridLength PutVolWidth
        {
            get { return _PutVolWidth; }
            set { SetProperty(ref _PutVolWidth, value); }
        }
        /// <summary>
        /// Set from a percentage-point difference in the handler. Unlike the volume setters it does
        /// not update a total; TotalVolChg is assigned on its own.
        /// </summary>
        public decimal CallVolChg
        {
            get { return _CallVolChg; }
            set { SetProperty(ref _CallVolChg, value); UpdateRatio(1); }
        }
        public decimal CallVolChgPercent
        {
            get { return _CallVolChgPercent; }
            set { SetProperty(ref _CallVolChgPercent, value); }
        }
        public decimal PutVolChg
        {
            get { return _PutVolChg; }
            set { SetProperty(ref _PutVolChg, value); UpdateRatio(1); }
        }
        public decimal PutVolChgPercent
        {
            get { return _PutVolChgPercent; }
            set { SetProperty(ref _PutVolChgPercent, value); }
        }
        /// <summary>
        /// Holds today's total volume as a percentage of yesterday's, not a sum of the two change
        /// values.
        /// </summary>
        public decimal TotalVolChg
        {
            get { return _TotalVolChg; }
            set { SetProperty(ref _TotalVolChg, value); }
        }
        public string RatioVolChg
        {
            get { return _RatioVolChg; }
            set { SetProperty(ref _RatioVolChg, value); }
        }

        public GridLength CallVolChgWidth
        {
            get { return _CallVolChgWidth; }
            set { SetProperty(ref _CallVolChgWidth, value); }
        }
        public GridLength PutVolChgWidth
        {
            get { return _PutVolChgWidth; }
            set { SetProperty(ref _PutVolChgWidth, value); }
        }
        /// <summary>
        /// Total call open interest across months. Its setter keeps TotalOI and the open-interest
        /// ratio current, as the volume setters do.
        /// </summary>
        public long CallOI
        {
            get { return _CallOI; }
            set { SetProperty(ref _CallOI, value); TotalOI = _CallOI + _PutOI; UpdateRatio(2); }
        }
        public long PutOI
        {
            get { return _PutOI; }
            set { SetProperty(ref _PutOI, value); TotalOI = _CallOI + _PutOI; UpdateRatio(2); }
        }
        public long TotalOI
        {
            get { return _TotalOI; }
            set { SetProperty(ref _TotalOI, value); }
        }
        public string RatioOI
        {
            get { return _RatioOI; }
            set { SetProperty(ref _RatioOI, value); }
        }
        public GridLength CallOIWidth
        {
            get { return _CallOIWidth; }
            set { SetProperty(ref _CallOIWidth, value); }
        }
        public GridLength PutOIWidth
        {
            get { return _PutOIWidth; }
            set { SetProperty(ref _PutOIWidth, value); }
        }
        /// <summary>
        /// Absolute difference between today's and yesterday's summed call open interest, so it is
        /// never negative when set by the handler.
        /// </summary>
        public long CallOIChg
        {
            get { return _CallOIChg; }
            set { SetProperty(ref _CallOIChg, value); TotalOIChg = _CallOIChg + _PutOIChg; UpdateRatio(3); }
        }
        /// <summary>
        /// Size of the change relative to yesterday's open interest, in percent. It is zero when
        /// yesterday had none.
        /// </summary>
        public decimal CallOIChgPercent
        {
            get { return _CallOIChgPercent; }
            set { SetProperty(ref _CallOIChgPercent, value); }
        }
        public long PutOIChg
        {
            get { return _PutOIChg; }
            set { SetProperty(ref _PutOIChg, value); TotalOIChg = _CallOIChg + _PutOIChg; UpdateRatio(3); }
        }
        public decimal PutOIChgPercent
        {
            get { return _PutOIChgPercent; }
            set { SetProperty(ref _PutOIChgPercent, value); }
        }
        /// <summary>
        /// Sum of the two absolute changes, so a rise on one side and a fall on the other add
        /// together instead of cancelling.
        /// </summary>
        public long TotalOIChg
        {
            get { return _TotalOIChg; }
            set { SetProperty(ref _TotalOIChg, value); }
        }
        public string RatioOIChg
        {
            get { return _RatioOIChg; }
            set { SetProperty(ref _RatioOIChg, value); }
        }

        public GridLength CallOIChgWidth
        {
            get { return _CallOIChgWidth; }
            set { SetProperty(ref _CallOIChgWidth, value); }
        }
        public GridLength PutOIChgWidth
        {
            get { return _PutOIChgWidth; }
            set { SetProperty(ref _PutOIChgWidth, value); }
        }
        /// <summary>
        /// Summed call volume traded on down ticks. The matching percent is worked out by the
        /// handler before this is set.
        /// </summary>
        public long CKDnVol
        {
            get { return _CKDnVol; }
            set { SetProperty(ref _CKDnVol, value); TotalKDnVol = _CKDnVol + _PKDnVol; UpdateRatio(4); }
        }
        public long PKDnVol
        {
            get { return _PKDnVol; }
            set { SetProperty(ref _PKDnVol, value); TotalKDnVol = _CKDnVol + _PKDnVol; UpdateRatio(4); }
        }
        public long TotalKDnVol
        {
            get { return _TotalKDnVol; }
            set { SetProperty(ref _TotalKDnVol, value); }
        }
        public string RatioKDnVol
        {
            get { return _RatioKDnVol; }
            set { SetProperty(ref _RatioKDnVol, value); }
        }

        public GridLength CKDnVolWidth
        {
            get { return _CKDnVolWidth; }
            set { SetProperty(ref _CKDnVolWidth, value); }
        }
        public GridLength PKDnVolWidth
        {
            get { return _PKDnVolWidth; }
            set { SetProperty(ref _PKDnVolWidth, value); }
        }
        /// <summary>
        /// Down-tick call volume as a percentage of total call volume, filled by the handler. Its
        /// setter has no other effects.
        /// </summary>
        public decimal CKDnVolPercent
        {
            get { return _CKDnVolPercent; }
            set { SetProperty(ref _CKDnVolPercent, value); }
        }
        public decimal PKDnVolPercent
        {
            get { return _PKDnVolPercent; }
            set { SetProperty(ref _PKDnVolPercent, value); }
        }
        /// <summary>
        /// Down-tick volume of both sides as a percentage of combined call and put volume.
        /// </summary>
        public decimal TotalKDnVolPercent
        {
            get { return _TotalKDnVolPercent; }
            set { SetProperty(ref _TotalKDnVolPercent, value); }
        }

        /// <summary>
        /// Summed call volume traded on up ticks; its setter drives ratio type 5.
        /// </summary>
        public long CKUpVol
        {
            get { return _CKUpVol; }
            set { SetProperty(ref _CKUpVol, value); TotalKUpVol = _CKUpVol + _PKUpVol; UpdateRatio(5); }
        }
        public long PKUpVol
        {
            get { return _PKUpVol; }
            set { SetProperty(ref _PKUpVol, value); TotalKUpVol = _CKUpVol + _PKUpVol; UpdateRatio(5); }
        }
        public long TotalKUpVol
        {
            get { return _TotalKUpVol; }
            set { SetProperty(ref _TotalKUpVol, value); }
        }
        public string RatioKUpVol
        {
            get { return _RatioKUpVol; }
            set { SetProperty(ref _RatioKUpVol, value); }
        }

        public GridLength CKUpVolWidth
        {
            get { return _CKUpVolWidth; }
            set { SetProperty(ref _CKUpVolWidth, value); }
        }
        public GridLength PKUpVolWidth
        {
            get { return _PKUpVolWidth; }
            set { SetProperty(ref _PKUpVolWidth, value); }
        }
        /// <summary>
        /// Up-tick call volume as a percentage of total call volume.
        /// </summary>
        public decimal CKUpVolPercent
        {
            get { return _CKUpVolPercent; }
            set { SetProperty(ref _CKUpVolPercent, value); }
        }
        public decimal PKUpVolPercent
        {
            get { return _PKUpVolPercent; }
            set { SetProperty(ref _PKUpVolPercent, value); }
        }
        public decimal TotalKUpVolPercent
        {
            get { return _TotalKUpVolPercent; }
            set { SetProperty(ref _TotalKUpVolPercent, value); }
        }

        /// <summary>
        /// Summed count of call trades on down ticks; its setter drives ratio type 6.
        /// </summary>
        public long CKDnCnt
        {
            get { return _CKDnCnt; }
            set { SetProperty(ref _CKDnCnt, value); TotalKDnCnt = _CKDnCnt + _PKDnCnt; UpdateRatio(6); }
        }
        public long PKDnCnt
        {
            get { return _PKDnCnt; }
            set { SetProperty(ref _PKDnCnt, value); TotalKDnCnt = _CKDnCnt + _PKDnCnt; UpdateRatio(6); }
        }
        public long TotalKDnCnt
        {
            get { return _TotalKDnCnt; }
            set { SetProperty(ref _TotalKDnCnt, value); }
        }
        public string RatioKDnCnt
        {
            get { return _RatioKDnCnt; }
            set { SetProperty(ref _RatioKDnCnt, value); }
        }

        public GridLength CKDnCntWidth
        {
            get { return _CKDnCntWidth; }
            set { SetProperty(ref _CKDnCntWidth, value); }
        }
        public GridLength PKDnCntWidth
        {
            get { return _PKDnCntWidth; }
            set { SetProperty(ref _PKDnCntWidth, value); }
        }
        /// <summary>
        /// Down-tick share of the call up and down trade counts, not of volume.
        /// </summary>
        public decimal CKDnCntPercent
        {
            get { return _CKDnCntPercent; }
            set { SetProperty(ref _CKDnCntPercent, value); }
        }
        public decimal PKDnCntPercent
        {
            get { return _PKDnCntPercent; }
            set { SetProperty(ref _PKDnCntPercent, value); }
        }
        public decimal TotalKDnCntPercent
        {
            get { return _TotalKDnCntPercent; }
            set { SetProperty(ref _TotalKDnCntPercent, value); }
        }

        /// <summary>
        /// Summed count of call trades on up ticks; its setter drives ratio type 7.
        /// </summary>
        public long CKUpCnt
        {
            get { return _CKUpCnt; }
            set { SetProperty(ref _CKUpCnt, value); TotalKUpCnt = _CKUpCnt + _PKUpCnt; UpdateRatio(7); }
        }
        public long PKUpCnt
        {
            get { return _PKUpCnt; }
            set { SetProperty(ref _PKUpCnt, value); TotalKUpCnt = _CKUpCnt + _PKUpCnt; UpdateRatio(7); }
        }
        public long TotalKUpCnt
        {
            get { return _TotalKUpCnt; }
            set { SetProperty(ref _TotalKUpCnt, value); }
        }
        public string RatioKUpCnt
        {
            get { return _RatioKUpCnt; }
            set { SetProperty(ref _RatioKUpCnt, value); }
        }

        public GridLength CKUpCntWidth
        {
            get { return _CKUpCntWidth; }
            set { SetProperty(ref _CKUpCntWidth, value); }
        }
        public GridLength PKUpCntWidth
        {
            get { return _PKUpCntWidth; }
            set { SetProperty(ref _PKUpCntWidth, value); }
        }
        /// <summary>
        /// Up-tick share of the call up and down trade counts. It adds up with CKDnCntPercent to
        /// 100 whenever both counts are non-zero.
        /// </summary>
        public decimal CKUpCntPercent
        {
            get { return _CKUpCntPercent; }
            set { SetProperty(ref _CKUpCntPercent, value); }
        }
        public decimal PKUpCntPercent
        {
            get { return _PKUpCntPercent; }
            set { SetProperty(ref _PKUpCntPercent, value); }
        }
        public decimal TotalKUpCntPercent
        {
            get { return _TotalKUpCntPercent; }
            set { SetProperty(ref _TotalKUpCntPercent, value); }
        }

        public long CNetDelta
        {
            get { return _CNetDelta; }
            // The colour indicator is reset to 0 on every set, before the total is worked out
            // again.
            set { SetProperty(ref _CNetDelta, value); ColorCNetDelta = 0; TotalNetDelta = _CNetDelta - _PNetDelta; UpdateRatio(8); }
        }
        /// <summary>
        /// Holds the grouping of call down-tick counts and put up-tick counts. Setting it after
        /// CNetDelta leaves TotalNetDelta as the final difference.
        /// </summary>
        public long PNetDelta
        {
            get { return _PNetDelta; }
            set { SetProperty(ref _PNetDelta, value); ColorPNetDelta = 0; TotalNetDelta = _CNetDelta - _PNetDelta; UpdateRatio(8); }
        }
        /// <summary>
        /// Can be negative when PNetDelta is larger than CNetDelta, because it is a difference.
        /// </summary>
        public long TotalNetDelta
        {
            get { return _TotalNetDelta; }
            set { SetProperty(ref _TotalNetDelta, value); ColorTotalNetDelta = 0; }
        }
        public string RatioNetDelta
        {
            get { return _RatioNetDelta; }
            set { SetProperty(ref _RatioNetDelta, value); }
        }

        /// <summary>
        /// Integer colour indicators the view can bind to. They are reset to 0 whenever the
        /// matching net-delta value is set.
        /// </summary>
        public int ColorCNetDelta
        {
            get { return _ColorCNetDelta; }
            set { SetProperty(ref _ColorCNetDelta, value); }
        }
        public int ColorPNetDelta
        {
            get { return _ColorPNetDelta; }
            set { SetProperty(ref _ColorPNetDelta, value); }
        }
        public int ColorTotalNetDelta
        {
            get { return _ColorTotalNetDelta; }
            set { SetProperty(ref _ColorTotalNetDelta, value); }
        }

        /// <summary>
        /// Latest figures per month from the greeks feed. Each callback overwrites the entries of
        /// the months it matches, and the handler sums every entry to get the displayed totals. The
        /// Y dictionaries hold the feed's Y-prefixed figures, which the handler treats as the
        /// previous-day baseline.
        /// </summary>
        Dictionary<string, long> dict_CallVol = new Dictionary<string, long>(); 
        Dictionary<string, long> dict_PutVol  = new Dictionary<string, long>(); 
        Dictionary<string, long> dict_YCallVol = new Dictionary<string, long>();  
        Dictionary<string, long> dict_YPutVol  = new Dictionary<string, long>();  
        Dictionary<string, long> dict_CallVolChg = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutVolChg = new Dictionary<string, long>();

        Dictionary<string, long> dict_CallCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_YCallCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_YPutCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_CallCntChg = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutCntChg = new Dictionary<string, long>();

        /// <summary>
        /// Open interest per month, used the same way as the volume dictionaries.
        /// </summary>
        Dictionary<string, long> dict_CallOI = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutOI = new Dictionary<string, long>();
        Dictionary<string, long> dict_YCallOI = new Dictionary<string, long>();
        Dictionary<string, long> dict_YPutOI = new Dictionary<string, long>();
        Dictionary<string, long> dict_CallOIChg = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutOIChg = new Dictionary<string, long>();

        Dictionary<string, long> dict_CallSold = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutSold = new Dictionary<string, long>();
        Dictionary<string, long> dict_CallBought = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutBought = new Dictionary<string, long>();
        Dictionary<string, long> dict_CallDelta = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutDelta = new Dictionary<string, long>();
        Dictionary<string, long> dict_CallPremium = new Dictionary<string, long>();
        Dictionary<string, long> dict_PutPremium = new Dictionary<string, long>();

        /// <summary>
        /// Per-month up-tick and down-tick counts and volumes for calls; the P dictionaries below
        /// hold the same for puts.
        /// </summary>
        Dictionary<string, long> dict_CKUpCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_CKUpVol = new Dictionary<string, long>();
        Dictionary<string, long> dict_CKDnCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_CKDnVol = new Dictionary<string, long>();

        Dictionary<string, long> dict_PKUpCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_PKUpVol = new Dictionary<string, long>();
        Dictionary<string, long> dict_PKDnCnt = new Dictionary<string, long>();
        Dictionary<string, long> dict_PKDnVol = new Dictionary<string, long>();

        //初始化事件
        public void SetServiceEvents()
        {
            // Both handlers are added under a lock on the service object. UnSetServiceEvents must
            // remove the same handlers, or the view model stays referenced.
            lock (OptionBreakdownModule.QuoteService)
            {
                //增加报价接口 初始化完成通知回调
                OptionBreakdownModule.QuoteService.OnInitialized += QuoteService_OnInitialized;

                // Greeks data is the feed that drives every total in this view model. It arrives
                // through QuoteService_OnGreeksData.
                OptionBreakdownModule.QuoteService.OnGreeksData += QuoteService_OnGreeksData;
            }

            // The symbol-info service is locked on its own object, separately from the quote
            // service.
            lock (OptionBreakdownModule.SymbolInfoService)
            {
                OptionBreakdownModule.SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }
        }

        //取消初始化事件
        public void UnSetServiceEvents()
        {
            // Uses the same lock objects as SetServiceEvents, so attaching and detaching on the
            // same service do not interleave.
            lock (OptionBreakdownModule.QuoteService)
            {
                //增加报价接口 初始化完成通知回调
                OptionBreakdownModule.QuoteService.OnInitialized -= QuoteService_OnInitialized;

                // After this, greeks callbacks no longer reach the view model, but subscriptions
                // made through SubGreeks are not cancelled here.
                OptionBreakdownModule.QuoteService.OnGreeksData -= QuoteService_OnGreeksData;
            }

            lock (OptionBreakdownModule.SymbolInfoService)
            {
                // Detaches the symbol-info handler that SetServiceEvents attached.
                OptionBreakdownModule.SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            }
        }

        //订阅
        public void SetUnderlying(List<string> list_s, List<string> list_month)
        {
            // This try only covers creating and starting the thread. Work inside the thread is
            // covered by the inner try for each month.
            try
            {
                // The work runs on a new thread so the caller is not blocked. list_month must have
                // at least as many entries as list_s, because it is indexed in parallel with it.
                new Thread(() =>
                {
                    // Months are processed in list order, and each month can trigger a
                    // subscription and a title refresh before the next one starts.
                    for (int i = 0; i < list_s.Count; i++)
                    {
                        string s = list_s[i];
                        string month = list_month[i];

                        commonLogs.Debug(this, "SetUnderlying s=" + s + " month=" + month);

                        // The value is a '|'-separated list whose entries start with a symbol
                        // before a ','.
                        dict_m_s[month] = s;

                        // The split reads the value that was just stored, so it is the string
                        // passed in for this call.
                        string[] ss = dict_m_s[month].Split('|');

                        // A month seen for the first time is marked as unresolved with an empty
                        // string. A month resolved earlier keeps its value, which makes the loop
                        // below stop at once.
                        if (!dict_Underlying.ContainsKey(month)) dict_Underlying[month] = "";

                        try
                        {
                            for (int j = 0; j < ss.Length; j++)
                            {
                                // Only the part before the first ',' is used. An entry without a
                                // comma is used whole.
                                string symbol = ss[j].Split(',')[0];

                                // Each month is resolved only once. After an underlying is found
                                // for a month, later symbols and later calls with that month are
                                // skipped.
                                if (dict_Underlying[month] != "") break;

                                string n = "";
                                string m = "";
                                // Only n is read afterwards. An empty n means this entry gave no
                                // underlying, and the next entry in the list is tried.
                                Common.GetUnderlying(symbol, ref n, ref m);

                                commonLogs.Debug(this, "[SetUnderlying] symbol=" + symbol + " underlying=" + n);
                                if (!string.IsNullOrEmpty(n))
                                {
                                    dict_Underlying[month] = n;

                                    // This second lookup gives the symbol that is subscribed and
                                    // later matched against incoming greeks; it can differ from n.
                                    string c = TCoreAPI.Util.GetUnderlying_F(symbol);

                                    commonLogs.Debug(this, "[SetUnderlying] symbol=" + symbol + " underlying_f=" + c);
                                    dict_Sub_Underlying[month] = c;

                                    bool isLast = false;
                                    // isLast is true when this month matches the final entry of
                                    // list_month.
                                    if (list_month.Last() == month) isLast = true;

                                    // dict_Sub_Underlying for this month was written just above,
                                    // which SubSymbol needs because it reads that entry.
                                    SubSymbol(month, isLast);

                                    // The IsSSE flag is set from the first symbol that resolves.
                                    // Later months overwrite it.
                                    if (symbol.Contains(".SSE.") || symbol.Contains(".SZSE."))
                                    {
                                        // The exchange is read from the entry's text: a ".SSE." or
                                        // ".SZSE." marker turns the flag on.
                                        view.IsSSE = true;
                                    }
                                    else
                                    {
                                        view.IsSSE = false;
                                    }

                                    // Called after the flag is set, so the refreshed title can
                                    // take the flag into account.
                                    view.ChangeTitleString();

                                    // Stops at the first entry that resolves, so each month
                                    // subscribes to at most one symbol.
                                    break;
                                }
                            }
                        }
                        catch (Exception e) { commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace); }
                    }
                }).Start();
            }
            catch (Exception e) { commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace); }
        }

        //订阅
        private void SubSymbol(string month, bool isLast)
        {
            // Precondition: the month must already have an entry in dict_Sub_Underlying, or the
            // indexer throws. SetUnderlying writes it before calling this method.
            string symbol = dict_Sub_Underlying[month];

            commonLogs.Debug(this, "[SubSymbol] month=" + month + " symbol=" + symbol);
            // A symbol is added to the list on every subscription, so months that share an
            // underlying add it more than once.
            list_sub_symbols.Add(symbol);

            // The symbol goes into list_sub_symbols before the subscription is made, so a callback
            // that arrives immediately is not dropped by the filter.
            OptionBreakdownModule.QuoteService.SubGreeks(symbol, "");
        }

        //报价接口 初始化完成通知回调
        protected void QuoteService_OnInitialized()
        {
            // Runs when the quote service reports that it has finished initializing. Errors are
            // logged, not rethrown into the service.
            try
            {
                // The view is assigned from outside, so the handler skips the refresh until it has
                // been set.
                if (view != null)
                {
                    view.OnSymbolClassificationsUpdate();
                }
            }
            catch (Exception e) { commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace); }
        }

        //持仓量PCR数据变动
        private void QuoteService_OnGreeksData(string symbol, GreeksData greeks)
        {
            // Any exception in the steps below is logged, and the update stops at that point.
            // Properties already assigned keep their new values.
            try
            {
                // Data for symbols this widget did not subscribe to is dropped.
                if (!list_sub_symbols.Contains(symbol)) return;

                // A per-app GreeksType setting takes priority. When it is empty, the permanent
                // global value is used, with "REAL" as the default. Data of any other greeks type
                // is ignored.
                string GreeksType = I4Framework.Func.GetAppCommonProperty("GreeksType", "").ToString();
                // Both lookups return objects that are turned into strings, and the comparison
                // below is an exact, case-sensitive string match.
                if (GreeksType == "") GreeksType = I4Framework.Func.GetAppGlobalPermanentData("GreeksType", "REAL").ToString();
                if (greeks.GreeksType != GreeksType) return;

                // The keys are copied with ToList so the loop does not run over the live key
                // collection. More than one month can map to the same subscribed symbol, and each
                // one gets the same figures.
                foreach (string month in dict_Sub_Underlying.Keys.ToList())
                {
                    // Every month whose subscribed symbol matches is overwritten with the same
                    // greeks figures.
                    if (dict_Sub_Underlying.ContainsKey(month) && dict_Sub_Underlying[month] == symbol)
                    {
                        // The feed uses long.MinValue to mean there is no value. It is turned into
                        // 0 here so that the sums across months never add that sentinel.
                        dict_CallVol[month] = greeks.CallVol == long.MinValue ? 0 : greeks.CallVol;
                        dict_PutVol[month] = greeks.PutVol == long.MinValue ? 0 : greeks.PutVol;
                        dict_YCallVol[month] = greeks.YCallVol == long.MinValue ? 0 : greeks.YCallVol;
                        dict_YPutVol[month] = greeks.YPutVol == long.MinValue ? 0 : greeks.YPutVol;
                        dict_CallOI[month] = greeks.CallOI == long.MinValue ? 0 : greeks.CallOI;
                        dict_PutOI[month] = greeks.PutOI == long.MinValue ? 0 : greeks.PutOI;
                        dict_YCallOI[month] = greeks.YCallOI == long.MinValue ? 0 : greeks.YCallOI;
                        dict_YPutOI[month] = greeks.YPutOI == long.MinValue ? 0 : greeks.YPutOI;

                        dict_CKUpCnt[month] = greeks.CKUpCnt == long.MinValue ? 0 : greeks.CKUpCnt;
                        dict_CKUpVol[month] = greeks.CKUpVol == long.MinValue ? 0 : greeks.CKUpVol;
                        dict_CKDnCnt[month] = greeks.CKDnCnt == long.MinValue ? 0 : greeks.CKDnCnt;
                        dict_CKDnVol[month] = greeks.CKDnVol == long.MinValue ? 0 : greeks.CKDnVol;

                        dict_PKUpCnt[month] = greeks.PKUpCnt == long.MinValue ? 0 : greeks.PKUpCnt;
                        dict_PKUpVol[month] = greeks.PKUpVol == long.MinValue ? 0 : greeks.PKUpVol;
                        dict_PKDnCnt[month] = greeks.PKDnCnt == long.MinValue ? 0 : greeks.PKDnCnt;
                        dict_PKDnVol[month] = greeks.PKDnVol == long.MinValue ? 0 : greeks.PKDnVol;
                    }
                }

                //成交量Call
                long total_callvol = 0;
                // The totals add up every month that has ever received data. A month stays counted
                // after it is set, because nothing here removes entries.
                foreach (string month in dict_CallVol.Keys)
                {
                    // The summing loops start from zero, so a run with no months stored yields
                    // zero totals and the zero checks further down apply.
                    total_callvol = total_callvol + dict_CallVol[month];
                }

                //成交量Put
                long total_putvol = 0;
                foreach (string month in dict_PutVol.Keys)
                {
                    total_putvol = total_putvol + dict_PutVol[month];
                }

                // These two must be assigned before the change values, because the calculations
                // below divide by TotalVol, which only their setters update.
                CallVol = total_callvol;
                PutVol = total_putvol;

                //成交量变动Call
                long total_ycallvol = 0;
                foreach (string month in dict_YCallVol.Keys)
                {
                    total_ycallvol = total_ycallvol + dict_YCallVol[month];
                }

                //成交量变动Put
                long total_yputvol = 0;
                foreach (string month in dict_YPutVol.Keys)
                {
                    total_yputvol = total_yputvol + dict_YPutVol[month];
                }

                // Yesterday's volume summed over both sides, used as the baseline for the changes
                // below.
                long totalyvol = (total_ycallvol + total_yputvol);
                // Change in call share of volume, in percentage points: today's call share minus
                // yesterday's call share. Example: today 300 calls of 1000 total, yesterday 200 of
                // 800, gives (0.30 - 0.25) * 100 = 5. The result is zero when there is no volume
                // from yesterday or today.
                if (totalyvol > 0 && TotalVol != 0) { CallVolChg = ((((decimal)total_callvol) / ((decimal)TotalVol)) - (((decimal)total_ycallvol) / (decimal)totalyvol)) * 100M; }
                else CallVolChg = decimal.Zero;

                // Mirror of the call calculation. With the same example, put share 0.70 minus 0.75
                // gives -5, so when both totals are positive the call and put changes have equal
                // size and opposite sign.
                if (totalyvol > 0 && TotalVol != 0) { PutVolChg = ((((decimal)total_putvol) / ((decimal)TotalVol)) - (((decimal)total_yputvol) / (decimal)totalyvol)) * 100M; }
                else PutVolChg = decimal.Zero;

                // Today's total volume as a percentage of yesterday's total. Example: 1000 today
                // against 800 yesterday gives 125.
                if (totalyvol > 0) { TotalVolChg = (((decimal)TotalVol) / (decimal)totalyvol) * 100M; }
                else TotalVolChg = decimal.Zero;

                //持仓量Call
                long total_calloi = 0;
                // Open interest is summed the same way as volume, across every month stored so
                // far.
                foreach (string month in dict_CallOI.Keys)
                {
                    total_calloi = total_calloi + dict_CallOI[month];
                }

                //持仓量Put
                long total_putoi = 0;
                foreach (string month in dict_PutOI.Keys)
                {
                    total_putoi = total_putoi + dict_PutOI[month];
                }

                // Setting both sides refreshes TotalOI and the open-interest ratio before the
                // change values are worked out.
                CallOI = total_calloi;
                PutOI = total_putoi;

                //持仓量变动Call
                long total_ycalloi = 0;
                foreach (string month in dict_YCallOI.Keys)
                {
                    total_ycalloi = total_ycalloi + dict_YCallOI[month];
                }

                //持仓量变动Put
                long total_yputoi = 0;
                foreach (string month in dict_YPutOI.Keys)
                {
                    total_yputoi = total_yputoi + dict_YPutOI[month];
                }

                // The difference is taken as an absolute value, so a drop and a rise of the same
                // size look the same. This also keeps CallOIChg non-negative, so UpdateRatio(3)
                // can fire when it is above zero.
                CallOIChg = Math.Abs(total_calloi - total_ycalloi);
                // Example: today's call open interest 1200 against 1000 yesterday gives CallOIChg
                // 200 and a percent of 20. A fall to 800 gives the same 200 and 20.
                if (total_ycalloi == 0) CallOIChgPercent = decimal.Zero;
                else CallOIChgPercent = (((decimal)CallOIChg) / (decimal)total_ycalloi) * 100M;

                // The put side uses the same absolute difference and the same zero guard on
                // yesterday's total.
                PutOIChg = Math.Abs(total_putoi - total_yputoi);
                if (total_yputoi == 0) PutOIChgPercent = decimal.Zero;
                else PutOIChgPercent = (((decimal)PutOIChg) / (decimal)total_yputoi) * 100M;

                //跌成交量
                long total_ckdnvol = 0;
                // Down-tick volume totals for each side, summed over all stored months.
                foreach (string month in dict_CKDnVol.Keys)
                {
                    total_ckdnvol = total_ckdnvol + dict_CKDnVol[month];
                }
                long total_pkdnvol = 0;
                foreach (string month in dict_PKDnVol.Keys)
                {
                    total_pkdnvol = total_pkdnvol + dict_PKDnVol[month];
                }

                // Example: 250 down-tick calls out of 1000 call volume gives 25. Zero total call
                // volume gives zero instead of dividing.
                if (total_callvol == 0) CKDnVolPercent = decimal.Zero;
                else CKDnVolPercent = (((decimal)total_ckdnvol) / (decimal)total_callvol) * 100M;

                if (total_putvol == 0) PKDnVolPercent = decimal.Zero;
                else PKDnVolPercent = (((decimal)total_pkdnvol) / (decimal)total_putvol) * 100M;

                // The combined percent uses both sides together. It is not an average of the two
                // side percents.
                if ((total_callvol + total_putvol) == 0) TotalKDnVolPercent = decimal.Zero;
                else TotalKDnVolPercent = (((decimal)total_ckdnvol + (decimal)total_pkdnvol) / ((decimal)total_callvol + (decimal)total_putvol)) * 100M;

                // These setters trigger ratio type 4, and the percents above are already set by
                // then.
                CKDnVol = total_ckdnvol;
                PKDnVol = total_pkdnvol;

                // The view's bar objects are updated on the UI thread at ContextIdle. The totals
                // are captured locals, so later feed updates do not change these values.
                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    // Each side gets a down-tick part and a remainder bar; together they add up to
                    // that side's total volume.
                    view.class_CKDnVol.Volume = total_ckdnvol;
                    view.class_PKDnVol.Volume = total_pkdnvol;
                    // The complement bar is the part of total volume that is not on a down tick.
                    view.class_CKDnVolTotal.Volume = total_callvol - total_ckdnvol;
                    view.class_PKDnVolTotal.Volume = total_putvol - total_pkdnvol;

                    // Combined bars for both sides. Their sum equals total call plus put volume.
                    view.class_KDnVol.Volume = total_ckdnvol + total_pkdnvol;
                    view.class_KDnVolTotal.Volume = (total_callvol - total_ckdnvol) + (total_putvol - total_pkdnvol);
                }));

                //涨成交量
                long total_ckupvol = 0;
                // Up-tick volume totals, built the same way as the down-tick ones.
                foreach (string month in dict_CKUpVol.Keys)
                {
                    total_ckupvol = total_ckupvol + dict_CKUpVol[month];
                }
                long total_pkupvol = 0;
                foreach (string month in dict_PKUpVol.Keys)
                {
                    total_pkupvol = total_pkupvol + dict_PKUpVol[month];
                }
                // Up-tick call volume as a percentage of total call volume, with the same zero
                // guard.
                if (total_callvol == 0) CKUpVolPercent = decimal.Zero;
                else CKUpVolPercent = (((decimal)total_ckupvol) / (decimal)total_callvol) * 100M;

                if (total_putvol == 0) PKUpVolPercent = decimal.Zero;
                else PKUpVolPercent = (((decimal)total_pkupvol) / (decimal)total_putvol) * 100M;

                // Combined up-tick share of both sides' volume.
                if ((total_callvol + total_putvol) == 0) TotalKUpVolPercent = decimal.Zero;
                else TotalKUpVolPercent = (((decimal)total_ckupvol + (decimal)total_pkupvol) / ((decimal)total_callvol + (decimal)total_putvol)) * 100M;

                // Triggers ratio type 5 with the new up-tick totals.
                CKUpVol = total_ckupvol;
                PKUpVol = total_pkupvol;

                // Same dispatch pattern as the down-tick bars. Each queued delegate captures its
                // own totals.
                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    view.class_CKUpVol.Volume = total_ckupvol;
                    view.class_PKUpVol.Volume = total_pkupvol;
                    view.class_CKUpVolTotal.Volume = total_callvol - total_ckupvol;
                    view.class_PKUpVolTotal.Volume = total_putvol - total_pkupvol;

                    view.class_KUpVol.Volume = total_ckupvol + total_pkupvol;
                    view.class_KUpVolTotal.Volume = (total_callvol - total_ckupvol) + (total_putvol - total_pkupvol);
                }));

                //跌成交笔数
                long total_ckdncnt = 0;
                // Down-tick trade counts are summed first, and the up-tick counts follow, because
                // each percent below needs both.
                foreach (string month in dict_CKDnCnt.Keys)
                {
                    total_ckdncnt = total_ckdncnt + dict_CKDnCnt[month];
                }
                long total_pkdncnt = 0;
                foreach (string month in dict_PKDnCnt.Keys)
                {
                    total_pkdncnt = total_pkdncnt + dict_PKDnCnt[month];
                }
                //涨成交笔数
                long total_ckupcnt = 0;
                // The up-tick counts are needed here, before their own percents, as the
                // denominators of the down-tick shares.
                foreach (string month in dict_CKUpCnt.Keys)
                {
                    total_ckupcnt = total_ckupcnt + dict_CKUpCnt[month];
                }
                long total_pkupcnt = 0;
                foreach (string month in dict_PKUpCnt.Keys)
                {
                    total_pkupcnt = total_pkupcnt + dict_PKUpCnt[month];
                }

                // The share of down-tick trades among the up and down trades on that side.
                // Example: 30 down and 70 up gives 30. It is zero when there are no down trades.
                if ((total_ckdncnt) == 0) CKDnCntPercent = decimal.Zero;
                else CKDnCntPercent = (((decimal)total_ckdncnt) / (decimal)((total_ckdncnt) + (total_ckupcnt))) * 100M;

                // Put side of the same calculation. A non-zero down count keeps the denominator
                // above zero.
                if ((total_pkdncnt) == 0) PKDnCntPercent = decimal.Zero;
                else PKDnCntPercent = (((decimal)total_pkdncnt) / (decimal)((total_pkdncnt) + (total_pkupcnt))) * 100M;

                // Example: call 30 down and 70 up, put 20 down and 80 up gives 50 of 200, which is
                // 25.
                if ((total_ckdncnt + total_pkdncnt) == 0) TotalKDnCntPercent = decimal.Zero;
                else TotalKDnCntPercent = (((decimal)total_ckdncnt + (decimal)total_pkdncnt) / ((decimal)total_ckdncnt + (decimal)total_pkdncnt + (decimal)total_ckupcnt + (decimal)total_pkupcnt)) * 100M;

                // Triggers ratio type 6 from the summed down-tick counts.
                CKDnCnt = total_ckdncnt;
                PKDnCnt = total_pkdncnt;

                // Queued after the earlier volume updates at the same priority, so the bar objects
                // are updated in the order the handler queues them.
                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    view.class_CKDnCnt.Volume = total_ckdncnt;
                    view.class_PKDnCnt.Volume = total_pkdncnt;

                    // In this view both the part bar and the total bar are fed the same count.
                    view.class_CKDnCntTotal.Volume = total_ckdncnt;
                    view.class_PKDnCntTotal.Volume = total_pkdncnt;

                    // The combined part and total bars for down-tick counts also get the same
                    // value.
                    view.class_KDnCnt.Volume = total_ckdncnt + total_pkdncnt;
                    view.class_KDnCntTotal.Volume = total_ckdncnt + total_pkdncnt;
                }));

                // The share of up-tick trades among the up and down trades on that side.
                if ((total_ckupcnt) == 0) CKUpCntPercent = decimal.Zero;
                else CKUpCntPercent = (((decimal)total_ckupcnt) / (decimal)((total_ckdncnt) + (total_ckupcnt))) * 100M;

                // Put up-tick share of the put trade counts, with the same zero guard as the call
                // side.
                if ((total_pkupcnt) == 0) PKUpCntPercent = decimal.Zero;
                else PKUpCntPercent = (((decimal)total_pkupcnt) / (decimal)((total_pkdncnt) + (total_pkupcnt))) * 100M;

                // With the example above, 70 plus 80 up trades out of 200 gives 75, the complement
                // of the down share.
                if ((total_ckupcnt + total_pkupcnt) == 0) TotalKUpCntPercent = decimal.Zero;
                else TotalKUpCntPercent = (((decimal)total_ckupcnt + (decimal)total_pkupcnt) / ((decimal)total_ckdncnt + (decimal)total_pkdncnt + (decimal)total_ckupcnt + (decimal)total_pkupcnt)) * 100M;

                // Triggers ratio type 7 from the summed up-tick counts.
                CKUpCnt = total_ckupcnt;
                PKUpCnt = total_pkupcnt;

                // The up-tick count bars follow the same layout as the down-tick count bars.
                view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    view.class_CKUpCnt.Volume = total_ckupcnt;
                    view.class_PKUpCnt.Volume = total_pkupcnt;

                    // As with the down-tick counts, the part and total bars receive the same
                    // count.
                    view.class_CKUpCntTotal.Volume = total_ckupcnt;
                    view.class_PKUpCntTotal.Volume = total_pkupcnt;

                    view.class_KUpCnt.Volume = total_ckupcnt + total_pkupcnt;
                    view.class_KUpCntTotal.Volume = total_ckupcnt + total_pkupcnt;
                }));

                // Call up-tick counts and put down-tick counts are grouped on one side, and the
                // opposite pairs on the other. TotalNetDelta is their difference, not their sum.
                CNetDelta = total_ckupcnt + total_pkdncnt;
                // Example: call up 40 and put down 10 give CNetDelta 50; call down 20 and put up
                // 15 give PNetDelta 35. TotalNetDelta becomes 15, and since t is 0.7 the ratio
                // label is "1.43 : 1".
                PNetDelta = total_ckdncnt + total_pkupcnt;
            }
            catch (Exception e) { commonLogs.Error(this, e); }
        }

        //标的市场数据变动
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            // Symbol-info changes trigger the same view refresh as quote initialization, once a
            // view has been assigned.
            if (view != null)
            {
                view.OnSymbolClassificationsUpdate();
            }
        }
    }
}
