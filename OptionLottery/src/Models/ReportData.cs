/*
 * Holds one report row for an order's fills, position and profit or loss, mostly as text. Unfilled
 * values show "-", and identifiers and message type start as null.
 */
using System.Windows.Media;


namespace OptionLottery.Models
{
    public class ReportData
    {


        public string Symbol;


        public string Date = "-";
        public string Time = "-";


        public string Last = "-";
        public string OrderPrice = "-";
        public string Qty = "-";
        public string CumQty = "-";
        public string AvgPrice = "-";
        public string LeavesQty = "-";
        public string ExecType = "-";


        public string UpdateDate = "-";
        public string UpdateTime = "-";


        public string CloseQty = "-";
        public string Position = "-";
        public string CloseAvgPrice = "-";
        public string ProfitLast = "-";


        public string ProfitPnL = "-";
        /// <summary>
        /// Starts with the Foreground_Par brush, which is also the default color for the strategy's
        /// own profit or loss text.
        /// </summary>
        public Brush ProfitPnL_Foreground = OptionLotteryModule.Foreground_Par;


        public string StrategyType;


        public string StrategyID;
        public string StrategySN;
        public string MsgType;


        public string ShowStrategyID;


    }
}
