// Stand-in for the trading core's COM API (interop library TCTradeAccountAPILib): the broker's servers behind it can't be had,
// so it keeps in memory what the program sends and raises the events the program listens for from that input.
namespace TCTradeAccountAPILib
{
    public partial class TradeAccount { }
    public partial class TradeAlertItem { }
    public partial class AccountItem { }
    public partial class InvestorItem { }
    public partial class GroupAccountItem { }
    public partial class BrokerItem { }
    public interface ITradeStatusResult
    {
        string BrokerID { get; }
        string InventorID { get; }
        string InventorName { get; }
        int Status { get; }
    }
    public enum TradeAlertItemAction { tcqDELETE = 3 }
    public enum TradeAlertStatus { ENABLE }
    public enum TradeAlertItemStatus { tcsDELETED }
    public enum TradeAlertConditionType { BTN_GOOD }
}
