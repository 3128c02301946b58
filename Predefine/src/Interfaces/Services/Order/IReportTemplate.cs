/*
 * Describes a report record with a settable Key and three derived lookup strings, each combining
 * the identifiers named in its own summary.
 */
namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IReportTemplate
    {
        string Key { get; set; }

        /// <summary>
        /// 获取整合了brokerID/accountID的key
        /// </summary>
        string ToAccountKey();

        /// <summary>
        /// 获取整合了brokerID/accountID/exchange/symbol的索引key
        /// </summary>
        string ToChannelKey();

        /// <summary>
        /// 获取整合了brokerID/accountID/reportID的key
        /// </summary>
        string ToReportKey();
    }
}
