// Stand-in for the trading core's COM API (interop library TCTradeAccountAPILib): the broker's servers behind it can't be had, so
// these members keep in memory what the program sets and sends, and give back only that.
using System;
using System.Collections.Generic;

namespace TCTradeAccountAPILib
{
    public partial class TradeAccount
    {
        public void DoSomething<T3>(object a0, object a1, object a2, ref T3 a3) { Store.Call(this, "DoSomething", a0, a1, a2, a3); }
        public int GetAccount(object a0, object a1, object a2, object a3) { return Store.Get<int>(this, "GetAccount", a0, a1, a2, a3); }
        public string GetAccountPassword(object a0, object a1) { return Store.Get<string>(this, "GetAccountPassword", a0, a1); }
        public dynamic GetAccountStatus(object a0, object a1) { return Store.Get<dynamic>(this, "GetAccountStatus", a0, a1); }
        public int GetAutoLogin(object a0, object a1) { return Store.Get<int>(this, "GetAutoLogin", a0, a1); }
        public dynamic GetBroker(object a0, object a1) { return Store.Get<dynamic>(this, "GetBroker", a0, a1); }
        public string GetBrokerGroup(object a0) { return Store.Get<string>(this, "GetBrokerGroup", a0); }
        public void GetInvestor(object a0, object a1) { Store.Call(this, "GetInvestor", a0, a1); }
        public string GetPermission(object a0, object a1) { return Store.Get<string>(this, "GetPermission", a0, a1); }
        public void ResetAccountPassword(object a0, object a1) { Store.Call(this, "ResetAccountPassword", a0, a1); }
        public void SetAutoLogin(object a0, object a1, object a2) { Store.Call(this, "SetAutoLogin", a0, a1, a2); }
        public void TopicPublish<T3>(object a0, object a1, object a2, ref T3 a3) { Store.Call(this, "TopicPublish", a0, a1, a2, a3); }
        public void TopicPublish(object a0, object a1, object a2, object a3) { Store.Call(this, "TopicPublish", a0, a1, a2, a3); }
    }

    public partial class TradeAlertItem
    {
        public string Account { get; set; }
        public int Action { get; set; }
        public string AlertID { get; set; }
        public int ConditionType { get; set; }
        public string Exchange { get; set; }
        public string Extend { get; set; }
        public string Frequency { get; set; }
        public int Interval { get; set; }
        public int Side { get; set; }
        public int Status { get; set; }
        public string Symbol { get; set; }
        public string SymbolType { get; set; }
        public int Trades { get; set; }
        public string UserKey { get; set; }
    }

    public partial class AccountItem
    {
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
        public string BrokerID { get; set; }
        public dynamic BrokerType { get; set; }
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
        public string InvestorID { get; set; }
        public string InvestorName { get; set; }
        public string OrderExchange { get; set; }
        public int Status { get; set; }
    }

    public partial class InvestorItem
    {
        public dynamic Adapter { get; set; }
        public string BrokerID { get; set; }
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
        public string InvestorID { get; set; }
    }

    public partial class GroupAccountItem
    {
        public string GetGroupName() { return Store.Get<string>(this, "GetGroupName"); }
        public int GetGrpAcctOrdType() { return Store.Get<int>(this, "GetGrpAcctOrdType"); }
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
        public int GetSubAccountCount() { return Store.Get<int>(this, "GetSubAccountCount"); }
        public int GetSubAccountItem(object a0, object a1) { return Store.Get<int>(this, "GetSubAccountItem", a0, a1); }
        public int UserAdd { get; set; }
    }

    public partial class BrokerItem
    {
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public dynamic CanChangePassword { get; set; }
        public string GetItemData(object a0) { return Store.Get<string>(this, "GetItemData", a0); }
    }
}
