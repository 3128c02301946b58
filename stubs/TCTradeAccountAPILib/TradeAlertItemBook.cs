// Stand-in for the trading core's COM API (interop library TCTradeAccountAPILib): the TradeAlertItem entries the program sets are kept
// in memory (action 1 adds with a new AlertID, 2 changes, 3 deletes one, -1 deletes an account's, -2 deletes all)
// and handed back by account and symbol.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TCTradeAccountAPILib
{
    public partial class TradeAccount
    {
        private readonly List<TradeAlertItem> _tradeAlertItems = new List<TradeAlertItem>();
        private int _nextTradeAlertId;

        public void SetTradeAlert(object a0)
        {
            TradeAlertItem item = a0 as TradeAlertItem;
            if (item == null) return;
            lock (_tradeAlertItems)
            {
                switch (item.Action)
                {
                    case 1:
                        var added = new TradeAlertItem();
                        _nextTradeAlertId++;
                        item.AlertID = _nextTradeAlertId.ToString(CultureInfo.InvariantCulture);
                        Store.CopyTo(item, added);
                        _tradeAlertItems.Add(added);
                        break;
                    case 2:
                        int index = _tradeAlertItems.FindIndex(x => x.AlertID == item.AlertID);
                        if (index >= 0) Store.CopyTo(item, _tradeAlertItems[index]);
                        break;
                    case 3:
                        _tradeAlertItems.RemoveAll(x => x.AlertID == item.AlertID);
                        break;
                    case -1:
                        _tradeAlertItems.RemoveAll(x => x.Account == item.Account);
                        break;
                    case -2:
                        _tradeAlertItems.Clear();
                        break;
                }
            }
        }

        private List<TradeAlertItem> TradeAlertItemsOf(object account, object symbol)
        {
            string a = Convert.ToString(account, CultureInfo.InvariantCulture);
            string s = Convert.ToString(symbol, CultureInfo.InvariantCulture);
            return _tradeAlertItems.FindAll(x => x.Account == a && (string.IsNullOrEmpty(s) || x.Symbol == s));
        }

        /// <summary>The symbols of the kept trade alerts, joined by ';'.</summary>
        public string GetTradeAlertSymbolList()
        {
            lock (_tradeAlertItems)
            {
                var symbols = new List<string>();
                foreach (TradeAlertItem item in _tradeAlertItems)
                {
                    if (!symbols.Contains(item.Symbol)) symbols.Add(item.Symbol);
                }
                return string.Join(";", symbols);
            }
        }

        public int GetTradeAlertItemCount(object a0, object a1)
        {
            lock (_tradeAlertItems) { return TradeAlertItemsOf(a0, a1).Count; }
        }

        public void GetTradeAlert(object a0, object a1, object a2, object a3)
        {
            lock (_tradeAlertItems)
            {
                List<TradeAlertItem> found = TradeAlertItemsOf(a0, a1);
                int index = Convert.ToInt32(a2, CultureInfo.InvariantCulture);
                if (index >= 0 && index < found.Count) Store.CopyTo(found[index], a3);
            }
        }
    }
}
