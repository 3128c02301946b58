/*
 * Holds one summary row whose values are set freely and then published in a single notification,
 * so a full row refresh costs one change event rather than one per field. Numbers start at 0 and
 * the text figures at "-", the same defaults ClearAll restores. The few display strings are
 * computed on every read from the numbers, so they pick up new values whenever NotifyUpdate fires.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System.ComponentModel;

namespace PositionMonitor.DataModels
{
    /// <summary>
    /// One summed-greeks row of the monitor: a month (Security) or "Total", for the "Position" or
    /// "Day" section. PositionMonitorViewModel.setMonthData fills it from a SumPosGreeks and calls
    /// NotifyUpdate once for the whole row.
    /// </summary>
    public class PositionSummary : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Position and Type are fixed here for the life of the row. Title is set here too but can
        /// be changed later.
        /// </summary>
        public PositionSummary(Position position, int type, string title)
        {
            Position = position;
            Type = type;
            Title = title;
        }

        public Position Position { get; }
        public int Type { get; }
        public string Title { get; set; }
        public string Security { get; set; }
        public string Section { get; set; }
        public bool isBlock { get; set; }
        public bool IsVisibility { get; set; }

        public decimal QtyDelta { get; set; }
        public decimal QtyDelta2 { get; set; }
        public decimal QtyGamma { get; set; }
        public decimal QtyGamma2 { get; set; }
        public decimal QtyVega { get; set; }
        public decimal QtyTheta { get; set; }
        public decimal QtyRho { get; set; }
        public decimal QtyCharm { get; set; }
        public decimal QtyVanna { get; set; }
        public decimal PctVanna { get; set; }
        public decimal QtyVomma { get; set; }
        public decimal QtySpeed { get; set; }
        public decimal QtyZomma { get; set; }
        public decimal SqrtVega { get; set; }
        public decimal QtyTimeValue { get; set; }
        public decimal UnderlyPctDelta { get; set; }
        public decimal EstCommission { get; set; }
        public decimal PosFillRatio { get; set; }
        public int TodayNetQty { get; set; }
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
        /// <summary>
        /// These text figures use "-" as their empty value, so a row shows "-" rather than 0 until
        /// they are filled.
        /// </summary>
        public string CallOI { get; set; } = "-";
        public string PutOI { get; set; } = "-";
        public string NetOI { get; set; } = "-";
        public string YdOrgNetQty { get; set; } = "-";
        public string PNL { get; set; } = "-";
        public string TheoPNL { get; set; } = "-";

        /// <summary>
        /// These getters store nothing and format on each read, so the display changes only when a
        /// notification makes the binding read them again.
        /// </summary>
        public string OpenQtyString { get { return OpenQty.ToString(); } }
        public string CallPosString { get { return CallPos.ToString(); } }
        public string PutPosString { get { return PutPos.ToString(); } }
        public string TotalPosString { get { return TotalPos.ToString(); } }
        /// <summary>
        /// The commission text comes from PositionMonitorViewModel's static DecimalToDisplay, so
        /// its format follows that method.
        /// </summary>
        public string EstCommissionString { get { return ViewModels.PositionMonitorViewModel.DecimalToDisplay(EstCommission); } }

        /// <summary>
        /// Blanks every value (an account change or a recompute starts from empty rows).
        /// </summary>
        public void ClearAll()
        {
            // Title, Security, Section, isBlock, IsVisibility, Position and Type are left
            // untouched, so a cleared row keeps its identity and placement.
            QtyDelta = QtyDelta2 = QtyGamma = QtyGamma2 = QtyVega = QtyTheta = QtyRho = 0;
            QtyCharm = QtyVanna = PctVanna = QtyVomma = QtySpeed = QtyZomma = SqrtVega = 0;
            QtyTimeValue = UnderlyPctDelta = EstCommission = PosFillRatio = 0;
            TodayNetQty = TodayFillQty = RightQty = TotalQty = OpenQty = 0;
            OrderNumbers = DealNumbers = DeleteNumbers = CallPos = PutPos = TotalPos = 0;
            CallOI = PutOI = NetOI = YdOrgNetQty = PNL = TheoPNL = "-";
            // Raised once after all the resets, so bindings redraw once instead of once per field.
            NotifyUpdate();
        }

        /// <summary>
        /// Tells the bindings that every value of the row changed.
        /// </summary>
        public void NotifyUpdate()
        {
            // An empty property name tells WPF bindings that every property of the object changed,
            // so each bound cell rereads its value. With no subscribers, the null-conditional call
            // does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
