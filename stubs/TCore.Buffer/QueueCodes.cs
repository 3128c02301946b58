// Stand-in for the trading core's COM API (the quote buffer's codes, namespace TCore.Buffer): the subscription
// queue's data types and actions. The data-type numbers are those the quote stand-in (TCQuoteWrapperAPILib)
// subscribes and delivers with: 1 quote, 6 greeks.
namespace TCore.Buffer
{
    public enum QueueDataType
    {
        DataQueueType1Sec = 1,
        DataQueueType1SecExtend = 2,
        DataQueueTypeGreeks = 6,
        DataQueueTypeTimeAndSale = 7,
        DataQueueTypeTimeAndSaleBreakpoint = 8,
        DataQueueTypeTimeSeriesStatistics = 9,
        DataQueueTypeTimeSeriesStatisticsDay = 10
    }

    public enum QueueDataAction { DataQueueActionSubscribe = 1, DataQueueActionUnsubscribe = 2 }
}
