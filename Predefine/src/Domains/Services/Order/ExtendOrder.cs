/*
 * Plain property bag with no behaviour: it pairs a monitored account and security with the login,
 * broker, account and symbol to order on, and holds the delta condition as text plus a user key.
 */
namespace Puzzle.Predefine.Domains.Services.Order
{
    public class ExtendOrder
    {
        public long DataType { get; set; }
        public string LoginID { get; set; }
        public string BrokerID { get; set; }
        public string MonitorAccount { get; set; }
        public string MonitorSecurity { get; set; }
        public string OrderLoginID { get; set; }
        public string OrderBrokerID { get; set; }
        public string OrderAccount { get; set; }
        public string OrderSymbol { get; set; }
        public string ConditionDelta { get; set; }
        public string UserKey { get; set; }
    }
}
