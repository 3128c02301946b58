// Stand-in for the trading core's COM API (interop library TCMemberLoginAPILib): the broker's servers behind it can't be had, so
// these members keep in memory what the program sets and sends, and give back only that.
using System;
using System.Collections.Generic;

namespace TCMemberLoginAPILib
{
    public partial class MemberLoginAPI
    {
        public void AddTradeAccount(object a0, object a1, object a2, object a3) { Store.Call(this, "AddTradeAccount", a0, a1, a2, a3); }
        public void CoreQuit() { Store.Call(this, "CoreQuit"); }
        public void DoSomething<T3>(object a0, object a1, object a2, ref T3 a3) { Store.Call(this, "DoSomething", a0, a1, a2, a3); }
        public void DoSomething(object a0, object a1, object a2, object a3) { Store.Call(this, "DoSomething", a0, a1, a2, a3); }
        public string GetGeneralService(object a0) { return Store.Get<string>(this, "GetGeneralService", a0); }
        public string GetPermissionExpire(object a0) { return Store.Get<string>(this, "GetPermissionExpire", a0); }
        public void RemoveTradeAccount(object a0, object a1) { Store.Call(this, "RemoveTradeAccount", a0, a1); }
    }
}
