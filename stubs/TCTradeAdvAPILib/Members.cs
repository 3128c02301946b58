// Stand-in for the trading core's COM API (interop library TCTradeAdvAPILib): the broker's servers behind it can't be had, so
// these members keep in memory what the program sets and sends, and give back only that.
using System;
using System.Collections.Generic;

namespace TCTradeAdvAPILib
{
    public partial class TradeAdvAPI
    {
        public string GetExtendOrderSetup(object a0, object a1, object a2) { return Store.Get<string>(this, "GetExtendOrderSetup", a0, a1, a2); }
        public void GetOrderStatusAlert(object a0) { Store.Call(this, "GetOrderStatusAlert", a0); }
        public string GetQuoteAlert(object a0) { return Store.Get<string>(this, "GetQuoteAlert", a0); }
        public int GetQuoteAlertCount() { return Store.Get<int>(this, "GetQuoteAlertCount"); }
        public int GetSimPosition<T1>(object a0, ref T1 a1) { return Store.Get<int>(this, "GetSimPosition", a0, a1); }
        public int GetSimPositionCount() { return Store.Get<int>(this, "GetSimPositionCount"); }
        public int GetSyntheticOrderAction() { return Store.Get<int>(this, "GetSyntheticOrderAction"); }
        public string GetTradeCustom(object a0, object a1, object a2) { return Store.Get<string>(this, "GetTradeCustom", a0, a1, a2); }
        public void SetExtendOrderSetup(object a0, object a1, object a2, object a3, object a4) { Store.Call(this, "SetExtendOrderSetup", a0, a1, a2, a3, a4); }
        public void SetOrderStatusAlert(object a0) { Store.Call(this, "SetOrderStatusAlert", a0); }
        public void SetSimPosition(object a0, object a1, object a2) { Store.Call(this, "SetSimPosition", a0, a1, a2); }
        public void SetSyntheticOrderAction(object a0) { Store.Call(this, "SetSyntheticOrderAction", a0); }
        public void SetTradeCustom(object a0, object a1, object a2) { Store.Call(this, "SetTradeCustom", a0, a1, a2); }
    }

    public partial class OrderSecurityItem
    {
        public string Account { get; set; }
        public int Action { get; set; }
        public string AlertID { get; set; }
        public int OcDelayTime { get; set; }
        public int OpenLimit { get; set; }
        public int Status { get; set; }
        public string Symbol { get; set; }
        public string UserKey { get; set; }
    }

    public partial class OrderStatusItems
    {
        public int AllFilled { get; set; }
        public int Fail { get; set; }
        public int OrderSuccess { get; set; }
        public int SomeFilled { get; set; }
        public int TimeOut { get; set; }
        public int TimeOutFilled { get; set; }
        public dynamic TimeOutFilledSecond { get; set; }
        public dynamic TimeOutSecond { get; set; }
    }
}
