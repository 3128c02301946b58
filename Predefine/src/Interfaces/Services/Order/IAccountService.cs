/*
 * Declares account lookups of the order service and the shape of hedge pool records. The lookups
 * find an account by key or by broker, account, exchange and symbol type, and give its allowed
 * time-in-force values.
 */
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    /// <summary>
    /// Account lookups of the order service.
    /// </summary>
    public interface IAccountService
    {
        /// <summary>
        /// Looks the account up by its single key string; the overload below builds the lookup from
        /// broker, account, order exchange and symbol type.
        /// </summary>
        TradingAccount GetTradingAccount(string accountKey);
        TradingAccount GetTradingAccount(string brokerId, string accountId, string orderExchange, SymbolType symbolType);
        /// <summary>
        /// The string overloads return time in force as text. The list overloads narrow the result
        /// to one OrderType. synthetic defaults to 0 in every overload.
        /// </summary>
        string GetTimeInForce(TradingAccount tradingAccount, string symbol, int synthetic = 0);
        string GetTimeInForce(string brokerId, string accountId, string symbol, int synthetic = 0);
        List<TimeInForce> GetTimeInForce(TradingAccount tradingAccount, string symbol, OrderType orderType, int synthetic = 0);
        List<TimeInForce> GetTimeInForce(string brokerId, string accountId, string symbol, OrderType orderType, int synthetic = 0);
    }

    /// <summary>
    /// Common shape of hedge pool records so stores can index them by pool.
    /// </summary>
    public interface IHedgePoolTemplate
    {
        /// <summary>
        /// ToPoolKey gives the key stores index the record by. update takes values from another
        /// record, and clone returns a new one.
        /// </summary>
        string ToPoolKey();
        void update(IHedgePoolTemplate hedgePool);
        IHedgePoolTemplate clone();
    }
}
