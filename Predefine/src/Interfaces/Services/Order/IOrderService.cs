/*
 * Declares what a trading back end provides for accounts, positions, margin, order reports and
 * order entry. Most Query methods return void and take no callback, so the events declared here
 * are the only outputs this interface gives them. A few Query overloads take an Action callback
 * instead. Many events pass their payload together with a string and a bool. Query calls carry a
 * txid string, and account-scoped calls take broker and account IDs. GetAccountKey derives a
 * single string key from a TradingAccount.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IOrderService
    {
        event Action<bool> OnInitialized;
        event Action OnAccountUpdate;

        /// <summary>
        /// The three removal events share one shape, three strings and a list of strings, so a
        /// handler learns what to drop from identifiers alone and gets no Position object.
        /// </summary>
        event Action<string, string, string, List<string>> OnPositionRemove;
        event Action<string, string, string, List<string>> OnGrpAcctPositionRemove;
        event Action<string, string, string, List<string>> OnCombPositionRemove;

        event Action<Position, string, bool> OnPosition;
        /// <summary>
        /// Count events carry only a string and an int, apart from the per-item OnPosition and
        /// OnCombPosition streams.
        /// </summary>
        event Action<string, int> OnPositionCount;
        event Action<string, int> OnCombPositionCount;
        event Action<Position, string, bool> OnGrpAcctPosition;
        event Action<Position, string, bool> OnCombPosition;
        event Action<BalanceMargin, string, bool> OnBalanceMargin;
        event Action<HedgePool, string, bool> OnHedgePool;

        /// <summary>
        /// OnExecutionReport and OnQueryExecutionReport have identical signatures, so one handler
        /// method can be attached to both.
        /// </summary>
        event Action<ExecutionReport, string, bool> OnExecutionReport;
        event Action<ExecutionReport, string, bool> OnQueryExecutionReport;
        event Action<FilledReport, string, bool> OnFilledReport;
        event Action<SimPosition, bool> OnSimPosition;
        event Action<Position, string, bool> OnSpreadPosition;
        event Action<List<SimPosition>> OnQuerySimPosition;
        event Action<List<Position>> OnQuerySpreadPosition;

        event Action<List<Portfolio>> OnPortfolioUpdate;
        event Action<string, string, string> OnError;
        event Action OnReportReset;
        event Action OnSpreadReportReset;
        event Action OnSlicedReportReset;
        event Action<string, string, string, int, int> OnWorgingOrderQty;

        event Action<ExerciseData, string, bool> OnExerciseData;
        event Action<CombReportData, string, bool> OnCombReportData;

        event Action<ClosedPositionData, string, bool> OnClosedPositionData;
        event Action<LockReportData, string, bool> OnLockReportData;
        event Action<ReportMonitorData, string, bool> OnReportMonitorData;
        event Action<ReportMonitorAlert, string, bool> OnReportMonitorAlert;
        event Action<ReportMonitorAlert, string, bool> OnDeleteReportMonitorAlert;
        event Action<ReportMonitorAlertHistory, string, bool> OnReportMonitorAlertHistory;

        /// <summary>
        /// The payload is typed object, so handlers must cast it themselves. GeneralQuery likewise
        /// opens with an int index and a query name.
        /// </summary>
        event Action<int, string, object> OnGeneralQueryReturn;

        event Action<StrategyReport, string, bool> OnStrategyReport;
        event Action<StrategyReport, string, string, string, bool> OnQueryStrategyReport;

        event Action<SpreadReport, string, bool> OnSpreadReport;
        event Action<SpreadReport, string, bool> OnQuerySpreadReport;
        event Action<SlicedReport, string, bool> OnSlicedReport;
        event Action<SlicedReport, string, bool> OnQuerySlicedReport;
        event Action<Position, string, bool> OnStrategyPosition;

        string GetAccountKey(TradingAccount account);
        void QueryExecutionReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid);
        /// <summary>
        /// Results come back as a HashSet, so reports that are equal under ExecutionReport's Equals
        /// and GetHashCode end up as a single entry.
        /// </summary>
        void QueryActiveReports(string exchange, SymbolType symbolType, string brokerId, string accountId, HashSet<string> symbols, string txid, Action<HashSet<ExecutionReport>> callback);
        void QueryFilledReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid, Action<List<FilledReport>> callback);
        /// <summary>
        /// This overload and the next differ only by bFromServer. Here the flag is not passed, and
        /// the implementation decides.
        /// </summary>
        void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid);
        void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid, bool bFromServer);
        void QueryCombPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid);
        void QueryCombPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid, bool bFromServer);
        void QueryGrpAcctPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid);
        void QueryMargin(string brokerId, string accountId, string txid);
        void QueryWorkingOrderQty(string txid);
        void QueryStrategyReport(string StrategyGuid, string OrderGuid, string txid);
        void QuerySpreadReport(string Symbol, string txid);
        void QueryStrategyPosition(string StrategyID, HashSet<string> symbols, string txid);
        void QuerySpreadPosition(HashSet<string> symbols, string txid);
        void QuerySlicedReport(string Symbol, string txid);
        /// <summary>
        /// Overload of QueryMargin that also takes a callback receiving a single BalanceMargin.
        /// </summary>
        void QueryMargin(string brokerId, string accountId, string txid, Action<BalanceMargin> callback);
        void QueryHedgePool(string brokerId, string accountId, string txid);
        void QueryPortfolio(string txid, Action<List<Portfolio>> callback);
        void QueryExerciseData(string brokerId, string accountId, string txid);
        void QueryCombReportData(string brokerId, string accountId, string txid, bool bFromServer);

        /// <summary>
        /// In C#, a call with an empty argument list binds to the parameterless overload below, so
        /// the flag reaches this one only when a caller passes it.
        /// </summary>
        List<TradingAccount> GetTradingAccount(bool SingleExchangeMode = true);
        List<TradingAccount> GetTradingAccount();
        void QueryClosedPositionData(string brokerId, string accountId, string txid, bool bFromServer);
        void QueryLockReportData(string brokerId, string accountId, string txid, bool bFromServer);
        void QueryReportMonitorData(string brokerId, string accountId, string txid);
        void QueryReportMonitorAlert(string brokerId, string accountId, string txid);
        void QueryReportMonitorAlertHistory(string brokerId, string accountId, string txid, Action<List<ReportMonitorAlertHistory>> callback);
        void SendOrder(OrderData ordData);
        void SendSpreadOrder(SpreadOrderData ordData);
        void NewStrategyOrder(string strJson);

        void CancelLastOne(string brokerID, string account, string symbol);
        void CancelAllOrders(string brokerID, string account, string symbol);
        /// <summary>
        /// The close methods return an int and share defaults: OrderType.Undefined,
        /// TimeInForce.None, and null for objParam and list_sub_broker_acc. Implementations receive
        /// exactly these values whenever a caller omits them.
        /// </summary>
        int CloseAllPosition(string brokerID, string account, string symbol,
                            OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
                            List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true);
        int CloseNetPosition(string brokerID, string account, string symbol,
                            OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
                            List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true);
        /// <summary>
        /// QtyOfCloseNetPositionByPercent takes the same account, symbol and decimal percent and
        /// returns an int without placing an order type.
        /// </summary>
        int CloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent,
                             OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
                            List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true);
        int CloseNetPositionByQty(string brokerID, string account, string symbol, int qty,
                             OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
                            List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true);
        /// <summary>
        /// Unlike the other close and reverse calls, LockNetPosition returns nothing and has no
        /// showCancelCloseWorkingMsg parameter.
        /// </summary>
        void LockNetPosition(string brokerID, string account, string symbol,
                            OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
                            List<string> list_sub_broker_acc = null);
        int ReverseNetPosition(string brokerID, string account, string symbol,
                            OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null,
                            List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true);
        /// <summary>
        /// pos defaults to null, so callers may compute the quantity without supplying a Position.
        /// </summary>
        int QtyOfCloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent, Position pos = null);
        void ChangeOrderAction(OrderData ord, int Action);
        void CancelOrder(string reportId, string param = "");
        void CancelSpreadOrder(string reportId);
        void ChangeMarketOrder(OrderData ord);
        /// <summary>
        /// Returns a string, so the outcome of the trade-cost check is text rather than a bool.
        /// </summary>
        string DoCheckTradeCost(OrderData ord);
        #region Extend Order
        /// <summary>
        /// After creation, an extend order is addressed only by its ReportID string in the stop,
        /// delete and activate calls.
        /// </summary>
        void NewExtendOrder(ExtendOrder ord);
        void StopExtendOrder(string ReportID);
        void DeleteExtendOrder(string ReportID);
        void ActiveExtendOrder(string ReportID);
        #endregion

        #region Initialize
        void Initialize();
        #endregion Initialize

        #region SimPosition
        /// <summary>
        /// Both sim-position calls return void, and the only sim-position outputs declared are
        /// OnSimPosition and OnQuerySimPosition.
        /// </summary>
        void SetSimPosition(string Symbol, int Qty, string Param);
        void QuerySimPosition();
        /// <summary>
        /// GeneralQuery returns void, and OnGeneralQueryReturn is the one event whose payload is
        /// typed object.
        /// </summary>
        void GeneralQuery(int index, string queryName, string queryParam, int lContentEncodeType, string acctMask);
        #endregion

        #region 暂时放Order的辅助功能
        void ReQueryOrder();
        /// <summary>
        /// The two overloads take the price as a long or a decimal, plus a digit count, and return
        /// display text.
        /// </summary>
        string TCoreConvertToDisplay(string symbolkey, long lng, int digit);
        string TCoreConvertToDisplay(string symbolkey, decimal price, int digit);
        /// <summary>
        /// Three overloads accept a long, a decimal or a string, and each returns a string.
        /// </summary>
        string ConvertToDollarGreeksString(long price);
        string ConvertToDollarGreeksString(decimal price);
        string ConvertToDollarGreeksString(string price);
        List<string> GetSubOrderReportID(string ReportID);
        /// <summary>
        /// obj is passed by ref, so an implementation can replace the caller's object and hand a
        /// result back through it.
        /// </summary>
        void DoSomething(int funcType, int param1, string param2, ref object obj);
        /// <summary>
        /// Callers that set only the price fields get time_in_force -1 and zero for both touch
        /// parameters.
        /// </summary>
        void ReplaceOrder(int replaceExecType, string report_id, int qty, string symbol, decimal price,
            decimal stop_price, int time_in_force = -1, int touch_field = 0, int touch_condition = 0);
        string GetTradePreferenceSetting(string symbol, string key);
        int GetTradeDate(string symbol, int date, int time, int n);

        #endregion
        void CancelStrategyOrder(string strategyGuid, string orderGuid, string symbol, string brokerID, string accountID);
        /// <summary>
        /// price defaults to decimal.MinValue and timeInForce to -1, and these are the values an
        /// implementation sees whenever a caller leaves them out.
        /// </summary>
        void ChaseStrategyOrder(string strategyGuid, string orderGuid, string symbol, string brokerID, string accountID, int tick, decimal price = decimal.MinValue, int timeInForce = -1);
        /// <summary>
        /// od defaults to null, so a resend can be requested without new order data.
        /// </summary>
        void ResendStrategyOrder(string strategyGuid, string orderGuid, string symbol, string brokerID, string accountID, OrderData od = null);
        #region Risk Management
        bool CheckBreakRefPrice(string symbol, decimal price, decimal referencePrice, Int32 side);
        /// <summary>
        /// Any implementation must assign both out parameters before returning normally, so callers
        /// can read upPrice and downPrice without initializing them.
        /// </summary>
        void GetBreakRefUpDownPrice(string symbol, decimal price, decimal breakReferencePrice, out decimal upPrice, out decimal downPrice);
        /// <summary>
        /// side is an Int32 here and in CheckBreakRefPrice rather than an enum type.
        /// </summary>
        bool CheckOrderPriceShift(string broker_acc, string symbol,Int32 side ,decimal price, decimal tradingPrice, decimal bid, decimal ask, decimal mid, decimal breakPrice);
        bool GetNoMktTransByOrderMatrix(OrderData ord);
        string GetNoMarketTrans(string BrokerAccount, string Symbol);
        List<decimal> CalcSpreadPositionQty(List<string> list_symbol_accountKey);
        #endregion Risk Management

    }
}
