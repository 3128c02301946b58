/*
 * Extends ExecutionReport so one strategy report can total the reports held in AllReports:
 * StrategyCumQty and StrategyLeavesQty sum their CumQty and LeavesQty. GetClone returns a
 * memberwise copy.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Services;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class StrategyReport :ExecutionReport
    {
        public Dictionary<string,StrategyReport> AllReports = new();
        /// <summary>
        /// A shallow copy of this report; the copy shares AllReports until it is given its own.
        /// </summary>
        public StrategyReport GetClone()
        {
            return (StrategyReport)MemberwiseClone();
        }
        public int StrategyCumQty
        {
            get
            {
                // Recomputed on every read from the direct entries only: reports with CumQty 2 and
                // 5 give 7, and an empty dictionary gives 0. Assigned values are discarded.
                int total = 0;
                foreach(var report in AllReports.Values)
                {
                    total += report.CumQty;
                }
                return total;
            }
            set { }
        }
        public int StrategyLeavesQty
        {
            get
            {
                int total = 0;
                foreach (var report in AllReports.Values)
                {
                    total += report.LeavesQty;
                }
                return total;
            }
            set { }
        }
    }
}
