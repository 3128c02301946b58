using PositionTracker.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace PositionTracker.DataModels
{
    /// <summary>
    /// A summary row of the tracker's grids: the sub-title rows (ALL, a product, a month or a group,
    /// which carry Section/Title and the detail rows they hold in Positions), the month-greeks rows
    /// (Security = month or "Total", Section = "Day"/"Position"/"Total"/"Sum"/"Title", filled by
    /// PositionTrackerViewModel.setMonthData) and the total row of the detail grid. It is a
    /// PositionData so the grids' columns bind to it as to a detail row.
    /// </summary>
    public class PositionSummary : PositionData
    {
        /// <summary>One detail row held by a sub-title row, under its position key.</summary>
        public class Entry
        {
            public string Key { get; set; }
            public PositionData Data { get; set; }
        }

        public PositionSummary(PositionData position, int type, string title)
        {
            Position = position;
            Type = type;
            Title = title;
        }

        /// <summary>
        /// A column of the row by name, as PositionData's indexer reads it, over this row's own
        /// values too (SmartPositionSummarySorter sorts the summary grids through it): "" for an
        /// empty name, 0 for an unknown one.
        /// </summary>
        public new object this[string propertyName]
        {
            get
            {
                if (propertyName.Equals(""))
                    return "";
                PropertyInfo info = typeof(PositionSummary).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    ?? typeof(PositionData).GetProperty(propertyName);
                return info == null ? 0 : info.GetValue(this, null);
            }
        }

        public PositionData Position { get; }
        /// <summary>0 for a month-greeks row, 1 for a sub-title or total row.</summary>
        public int Type { get; }
        public string Title { get; set; }
        public string Section { get; set; }
        public bool isBlock { get; set; }
        public bool isNeedUpdate { get; set; }
        public bool IsTotal { get; set; }
        public bool bIsExpanded { get; set; }
        public List<PositionSummary> Children { get; set; } = new List<PositionSummary>();
        public ObservableCollection<Entry> Positions { get; } = new ObservableCollection<Entry>();

        public decimal QtyDelta { get; set; }
        public decimal QtyDelta2 { get; set; }
        public decimal QtyGamma { get; set; }
        public decimal QtyGamma2 { get; set; }
        public decimal QtyVega { get; set; }
        public decimal QtyTheta { get; set; }
        public decimal QtyRho { get; set; }
        public decimal QtyCharm { get; set; }
        public decimal QtyVanna { get; set; }
        public decimal QtyVomma { get; set; }
        public decimal QtySpeed { get; set; }
        public decimal QtyZomma { get; set; }
        public decimal QtySprtVega { get; set; }
        public decimal QtyTimeValue { get; set; }
        public decimal SkewDelta { get; set; }
        public decimal RiskRate { get; set; }
        public new decimal EstCommission { get; set; }
        public new decimal YdOrgPnL { get; set; }
        public int TodayFillQty { get; set; }
        public int RightQty { get; set; }
        public int TotalQty { get; set; }
        public int OpenQty { get; set; }
        public int OrderNumbers { get; set; }
        public int DealNumbers { get; set; }
        public int DeleteNumbers { get; set; }
        public int CallPos { get; set; }
        public int PutPos { get; set; }
        public int TotalPos { get; set; }
        public int YdOrgTotalOI { get; set; }
        public string CallOI { get; set; } = "-";
        public string PutOI { get; set; } = "-";
        public string NetOI { get; set; } = "-";
        public string PNL { get; set; } = "-";
        public string TheoPNL { get; set; } = "-";

        /// <summary>The hedge picked for this row (PositionTrackerView.CalcHedgeQty sizes it).</summary>
        public string HedgeSymbol { get; set; } = "";
        public string HedgeSymbolType { get; set; } = "";
        public string HedgeSymbolDelta { get; set; } = "";
        public int HedgeQty { get; set; }

        /// <summary>The monitor thresholds this row is shown against (the first contract row only).</summary>
        public TotalMonitor Monitor { get; private set; }

        public void SetMonitor(TotalMonitorClassification classification, TotalMonitor monitor)
        {
            Monitor = monitor;
            Notify(string.Empty);
        }

        public void RestoreStatus(TotalMonitor monitor)
        {
            Monitor = monitor;
            Notify(string.Empty);
        }

        /// <summary>
        /// Sums the greeks of the detail rows held in Positions into this row, then refreshes it.
        /// </summary>
        public void SumPositions(PositionTrackerViewModel viewModel)
        {
            var rows = Positions.Select(p => p.Data).Where(p => p != null).ToList();
            QtyDelta = rows.Sum(p => p.DDelta);
            QtyDelta2 = QtyDelta * 0.01m;
            SkewDelta = rows.Sum(p => p.DSkewDelta);
            QtyGamma = rows.Sum(p => p.PctDGamma);
            QtyGamma2 = rows.Sum(p => p.DGamma);
            QtyVega = rows.Sum(p => p.DVega);
            QtyTheta = rows.Sum(p => p.DTheta);
            QtyRho = rows.Sum(p => p.DRho);
            QtyCharm = rows.Sum(p => p.DCharm);
            QtyVanna = rows.Sum(p => p.DVanna);
            QtyVomma = rows.Sum(p => p.DVomma);
            QtySpeed = rows.Sum(p => p.DSpeed);
            QtyZomma = rows.Sum(p => p.DZomma);
            NotifyUpdate(viewModel);
        }

        /// <summary>Blanks every summed value, then refreshes the row.</summary>
        public void ClearAll(PositionTrackerViewModel viewModel)
        {
            QtyDelta = QtyDelta2 = QtyGamma = QtyGamma2 = QtyVega = QtyTheta = QtyRho = 0;
            QtyCharm = QtyVanna = QtyVomma = QtySpeed = QtyZomma = QtySprtVega = QtyTimeValue = SkewDelta = 0;
            EstCommission = 0;
            TodayFillQty = RightQty = TotalQty = OpenQty = OrderNumbers = DealNumbers = DeleteNumbers = 0;
            CallPos = PutPos = TotalPos = YdOrgTotalOI = 0;
            CallOI = PutOI = NetOI = PNL = TheoPNL = "-";
            NotifyUpdate(viewModel);
        }

        /// <summary>Tells the bindings that every value of the row changed.</summary>
        public void NotifyUpdate(PositionTrackerViewModel viewModel)
        {
            Notify(string.Empty);
        }
    }
}
