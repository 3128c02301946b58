// TradeAccount.SetOrderSecurity, called after a trade-alert command message: refreshes the order
// security rules of one account and symbol from the trading core, as Setting.GetOrderSecuritySettingFromTCore
// reads them for all accounts.
using System;
using I4Framework;

namespace APPManager.SystemManager
{
    public partial class TradeAccount
    {
        public void SetOrderSecurity(string broker_acc, string symbol)
        {
            try
            {
                if (MainContent.TradeAdvAPI == null)
                    return;
                int count = MainContent.TradeAdvAPI.GetSecurityItemCount(broker_acc, symbol);
                for (int i = 0; i < count; i++)
                {
                    TCTradeAdvAPILib.OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                    MainContent.TradeAdvAPI.GetOrderSecurity(broker_acc, symbol, i, item);
                    dict_orderSecurityID[item.AlertID] = item;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
