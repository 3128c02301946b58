/*
 * Chart view state that every chart receives in its constructor, covering axis labels, the next
 * bar time window and the visible index range.
 */
using System;
using SciChart.Data.Model;
using VolatilityTrend2.Providers;

namespace VolatilityTrend2.Interfaces
{
    public interface IMainViewModelProperty
    {
        XAxisLabelProvider XAxisLabelProvider { get; set; }
        DateTime NextBarTimeFrom { get; set; }
        DateTime NextBarTimeTo { get; set; }

        /// <summary>
        /// Get-only here, so charts read this flag but cannot change it through this interface.
        /// </summary>
        bool IsFixedDays { get; }
        
        bool IsShowSecInterval { get; set; }
        int LowerBoundVisibleMin { get; set; }
        IndexRange VisibleRange { get; set; }
    }
}
