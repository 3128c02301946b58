namespace SpreadTechChart.Models
{
    /// <summary>
    /// Exec type codes of a spread report (SpreadReport.ExecType) that the trade panel counts as
    /// working, read by SpreadTradePanelViewModel.IsReportValid. The names that the
    /// order service's own list of the trading core's codes holds (TCoreOrderService's
    /// TCoreExecType: New 0, PartialFill 1, Stopped 7, PendingNew 10) take its codes;
    /// REPLACED_NEW, SENT, STATUS and SUSPENDED hold values no
    /// report carries and match nothing.
    /// </summary>
    internal static class ExecType
    {
        public const int NEW = 0;
        public const int PARTIAL_FILL = 1;
        public const int STOPPED = 7;
        public const int PENDING_NEW = 10;
        public const int REPLACED_NEW = -1;
        public const int SENT = -2;
        public const int STATUS = -3;
        public const int SUSPENDED = -4;
    }
}
