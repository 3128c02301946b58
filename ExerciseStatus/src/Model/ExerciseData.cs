/*
 * Holds the fields of one exercise request as plain auto-properties with no change notification;
 * every value is text except the button flag and the row visibility.
 */
using System.Windows;

namespace ExerciseStatus.Model
{
    /// <summary>
    /// The values of one exercise request row; ViewModels.ExerciseDataViewModel wraps it.
    /// </summary>
    public class ExerciseData
    {
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string ShowAccount { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string Symbol { get; set; }
        public string Volume { get; set; }
        public string OffsetFlag { get; set; }
        public string HedgeFlag { get; set; }
        public string ActionType { get; set; }
        public string PosiDirection { get; set; }
        public string ReservePositionFlag { get; set; }
        public string CloseFlag { get; set; }
        public string RequestID { get; set; }
        public string ExchangeID { get; set; }
        public string ExchangeInstID { get; set; }
        public string TradingDay { get; set; }
        public string SettlementID { get; set; }
        public string InsertDate { get; set; }
        public string InsertTime { get; set; }
        public string CancelTime { get; set; }
        public string ExecResult { get; set; }
        public string StatusMsg { get; set; }
        public string ExecOrderSysID { get; set; }
        public string ExecStatus { get; set; }
        public string UpdateTime { get; set; }
        public string SetPRIADJ { get; set; }
        public string SelfCloseFlag { get; set; }
        public string Product { get; set; }
        public string IsOffset { get; set; }
        public string SelfCloseRef { get; set; }
        public string Underlying { get; set; }
        public string Contract { get; set; }
        public string ContractName { get; set; }
        /// <summary>
        /// Defaults to false, so the row's button stays disabled until this is set.
        /// </summary>
        public bool BtnEnable { get; set; }
        /// <summary>
        /// Starts Visible, so a new row shows until something hides it.
        /// </summary>
        public Visibility RowVisibility { get; set; } = Visibility.Visible;
    }
}
