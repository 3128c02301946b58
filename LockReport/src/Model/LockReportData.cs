/*
 * Plain field holder for one lock report record, with every value kept as a string. The order
 * service passes these to LockReportViewModel.OnLockReportData, which copies them into a
 * LockReportDataViewModel row for the grid.
 */
namespace LockReport.Model
{
    public class LockReportData
    {
        public string RowTitle;
        public string LoginID;
        public string UserName;
        public string BrokerID;
        public string BrokerName;
        public string Account;
        public string AccountName;
        public string Symbol;
        public string Volume;
        public string OrderID;
        public string ActionType;
        public string ActionTypeString;
        public string ExchangeID;
        public string ExchangeInstID;
        public string InsertDate;
        public string InsertTime;
        public string UpdateTime;
        public string ExecResult;
        public string StatusMsg;
        public string LockStatus;
        public string LockStatusString;
        public string ShowAccount;
        public string ProductName;
    }
}
