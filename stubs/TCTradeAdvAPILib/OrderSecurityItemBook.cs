// Stand-in for the trading core's COM API (interop library TCTradeAdvAPILib): the OrderSecurityItem entries the program sets are kept
// in memory (action 1 adds with a new AlertID, 2 changes, 3 deletes one, -1 deletes an account's, -2 deletes all)
// and handed back by account and symbol.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TCTradeAdvAPILib
{
    public partial class TradeAdvAPI
    {
        private readonly List<OrderSecurityItem> _orderSecurityItems = new List<OrderSecurityItem>();
        private int _nextOrderSecurityId;

        public void SetOrderSecurity(object a0)
        {
            OrderSecurityItem item = a0 as OrderSecurityItem;
            if (item == null) return;
            lock (_orderSecurityItems)
            {
                switch (item.Action)
                {
                    case 1:
                        var added = new OrderSecurityItem();
                        _nextOrderSecurityId++;
                        item.AlertID = _nextOrderSecurityId.ToString(CultureInfo.InvariantCulture);
                        Store.CopyTo(item, added);
                        _orderSecurityItems.Add(added);
                        break;
                    case 2:
                        int index = _orderSecurityItems.FindIndex(x => x.AlertID == item.AlertID);
                        if (index >= 0) Store.CopyTo(item, _orderSecurityItems[index]);
                        break;
                    case 3:
                        _orderSecurityItems.RemoveAll(x => x.AlertID == item.AlertID);
                        break;
                    case -1:
                        _orderSecurityItems.RemoveAll(x => x.Account == item.Account);
                        break;
                    case -2:
                        _orderSecurityItems.Clear();
                        break;
                }
            }
        }

        private List<OrderSecurityItem> OrderSecurityItemsOf(object account, object symbol)
        {
            string a = Convert.ToString(account, CultureInfo.InvariantCulture);
            string s = Convert.ToString(symbol, CultureInfo.InvariantCulture);
            return _orderSecurityItems.FindAll(x => x.Account == a && (string.IsNullOrEmpty(s) || x.Symbol == s));
        }

        public int GetSecurityItemCount(object a0, object a1)
        {
            lock (_orderSecurityItems) { return OrderSecurityItemsOf(a0, a1).Count; }
        }

        public void GetOrderSecurity(object a0, object a1, object a2, object a3)
        {
            lock (_orderSecurityItems)
            {
                List<OrderSecurityItem> found = OrderSecurityItemsOf(a0, a1);
                int index = Convert.ToInt32(a2, CultureInfo.InvariantCulture);
                if (index >= 0 && index < found.Count) Store.CopyTo(found[index], a3);
            }
        }
    }
}
