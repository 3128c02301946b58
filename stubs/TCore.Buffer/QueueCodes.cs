// Stand-in for the trading core's COM API (the quote buffer's codes, namespace TCore.Buffer): the subscription
// queue's data types and actions. The data-type numbers are the ones RenneTix's own code subscribes and reads with
// (DequeueSubUnsub, OnQuoteData): 1 quote, 2 match list, 6 greeks, 20 second greeks,
// 700 seconds, 1000/1100 smiles.
namespace TCore.Buffer
{
    public enum QueueDataType
    {
        DataQueueTypeTimeAndSale = 1,
        DataQueueTypeTimeAndSaleBreakpoint = 2,
        DataQueueTypeGreeks = 6,
        DataQueueType1SecExtend = 20,
        DataQueueType1Sec = 700,
        DataQueueTypeTimeSeriesStatistics = 1000,
        DataQueueTypeTimeSeriesStatisticsDay = 1100
    }

    public enum QueueDataAction { DataQueueActionSubscribe = 1, DataQueueActionUnsubscribe = 2 }
}
