/*
 * Handles one trade-status event for a broker/investor pair and brings every piece of account
 * state in line with it: status maps, auto-login flags, published topics, open dialogs and the
 * account lists shown on screen. The synchronous part logs the event, handles special broker IDs,
 * updates the status maps, publishes the settlement and account-update topics, and queues work on
 * other threads. The UI part runs later through the control's Dispatcher. It finds or creates the
 * AccountListItem (and, when MainWindowPostfix is "4", the ConnectionData), then enumerates the
 * sub-accounts through TradeAccountAPI.GetAccount. Most maps are keyed by strings built from the
 * IDs: "BrokerID,InventorID" for dict_conn, dict_account and hash_trade_account, and
 * "BrokerID-InventorID" for the status maps. BrokerID may be a comma-joined list of sub-broker
 * IDs, and each sub-ID is also registered as an alias key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;

namespace APPManager.SystemManager
{
public partial class TradeAccount : UserControl
{
/// <summary>
/// Status values tested here are -1, 0, 1 and 2. Status 2 is the value that starts
/// DoGeneralQueryAfterTradeAccountLogined and moves items into the login lists. Status 1 joins 2
/// for the login grid but joins 0 for stackPanel2. Status -1 only removes entries. The method runs
/// on the thread that raises the event, so anything touching WPF elements is posted to the
/// Dispatcher or to MainContent.sync.
/// </summary>
private void TradeAccountAPI_OnTradeStatus(string BrokerID, string InventorID, string InventorName, int Status)
{
// The same IsTW split appears throughout: under IsTW the investor ID and name go through
// Util.MaskID before being written to the log, otherwise they are logged as received.
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] BrokerID=" + BrokerID + " InventorID=" + Util.MaskID(InventorID) + " InventorName=" + Util.MaskID(InventorName) + " Status=" + Status);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] BrokerID=" + BrokerID + " InventorID=" + InventorID + " InventorName=" + InventorName + " Status=" + Status);
}

try {
// This broker ID literal is not a real account. InventorID selects one of three MainContent
// counter fields and Status is stored there as-is. An unknown InventorID changes nothing, and the
// method always returns without touching any other state.
if (BrokerID == "tradecc") {
switch (InventorID) {
case "S":
MainContent.trade_count_s = Status;
break;
case "F":
MainContent.trade_count_f = Status;
break;
case "O":
MainContent.trade_count_o = Status;
break;
}
return;
}
else if (Common.IsTW && Status == 0) {
// Under IsTW a status of 0 also clears the announcement window's messages. This is posted at
// Background priority because the event thread may not own the window. Errors are logged inside
// the callback, since the outer try has already exited by then.
this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() => {
try {
if (MainContent.announceWin != null) {
MainContent.announceWin.ClearMessage();
}
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
}));
}

// On status 0, any open dialog in the "expire, need change" list whose broker_acc equals the full
// "BrokerID-InventorID" key is closed. The key is the composite one, so for "B1,B2" only a window
// keyed "B1,B2-X" matches. The loop is posted through MainContent.sync so the windows are closed
// on their own thread.
if (Status == 0)
MainContent.sync.Post(delegate(object state) {
try {
foreach (DialogWindow win in DialogWindow.list_90DAYSEXPIRENEEDCHANGE_dialogWindow) {
if (win != null && win.IsLoaded && win.broker_acc == BrokerID + "-" + InventorID) {
win.Close();
}
}
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
}, null);

// On status 1, a pending entry in dict_brokerGroupAcc_autoLogin for "group-InventorID" is consumed
// exactly once. The group comes from the first sub-broker, so "B1,B2" looks up
// GetBrokerGroup("B1"). If the stored value was 0, auto-login is switched back on for the full
// BrokerID. Any other stored value is just discarded.
if (Status == 1) {
string BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
int values;
if (dict_brokerGroupAcc_autoLogin.TryGetValue(BrokerGroup + "-" + InventorID, out values)) {
int removed;
dict_brokerGroupAcc_autoLogin.TryRemove(BrokerGroup + "-" + InventorID, out removed);
if (values == 0) {
MainContent.TradeAccountAPI.SetAutoLogin(BrokerID, InventorID, 1);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 恢復自動重連 SetAutoLogin BrokerID=" + BrokerID + " InventorID=" + Util.MaskID(InventorID) + " AutoLogin=" + 1);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 恢復自動重連 SetAutoLogin BrokerID=" + BrokerID + " InventorID=" + InventorID + " AutoLogin=" + 1);
}
}
}
}

// These system broker IDs return before any list, map or topic is touched. They still pass through
// the counter, announcement, dialog and auto-login steps above, because those run first.
if (BrokerID == "OrderMaster" || BrokerID == "MrAutoTrading")//系統使用 過濾訊息
return;

// The exclusion setting is a plain string and Contains is a substring test. For example, BrokerID
// "B1" is excluded when the setting holds "B1,B2", and also when it holds "B10".
string broker_names = Func.GetAppGlobalPermanentData("ExculdeTradeAccountBrokerIDs", "");
if (!string.IsNullOrEmpty(broker_names) && broker_names.Contains(BrokerID))
return;
if (BrokerID == "" || InventorID == "")
return;

ConnectionData connData;
// If a connection entry already exists, its display name is refreshed from the event and listeners
// get UpdateAccountName with the "BrokerGroup-InventorID" key. This happens before the status
// bookkeeping, so a name change is sent even when a later check returns early.
if (dict_conn.TryGetValue(BrokerID + "," + InventorID, out connData)) {
connData.InventorName = InventorName;
Func.SendMessage(this, MessageType.TradeStatusChanged, connData.BrokerGroup + "-" + connData.InventorID, "UpdateAccountName");
}

// need_clear_select_brokerid is a field reset on every event. It is set only in the
// UseLastBrokerID == "0" mode, and the Dispatcher callback later reads it to decide whether to
// clear the connection's SelectBrokerID.
need_clear_select_brokerid = false;
string UseLastBrokerID = Func.GetAppGlobalPermanentData("UseLastBrokerID", "1");
if (UseLastBrokerID == "0") {
// The broker group is derived from the first sub-broker ID, falling back to that raw ID when
// GetBrokerGroup returns an empty string. For example, "B1,B2" with no group for B1 gives "B1",
// and "B3" whose group is "G" gives "G".
string BrokerGroup = "";
if (BrokerID.IndexOf(",") > 0) {
BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID.Split(',')[0]);
if (BrokerGroup == "")
BrokerGroup = BrokerID.Split(',')[0];
} else {
BrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
if (BrokerGroup == "")
BrokerGroup = BrokerID;
}
if (dict_brokerGroupAcc_status.ContainsKey(BrokerGroup + "-" + InventorID)) {
// A drop from 1 or 2 to 0 for the same group and investor is what sets the flag. A first event or
// a 0 following 0 leaves it false.
if (dict_brokerGroupAcc_status[BrokerGroup + "-" + InventorID] == 2 || dict_brokerGroupAcc_status[BrokerGroup + "-" + InventorID] == 1) {
if (Status == 0) {
need_clear_select_brokerid = true;
}
}
}
// The new status is always recorded afterwards, so the next event compares against this one.
dict_brokerGroupAcc_status[BrokerGroup + "-" + InventorID] = Status;
}

// Any status other than 2 forgets the stored main-broker status. It is removed under the composite
// key and under each sub-broker key, e.g. "B1,B2-X", "B1-X" and "B2-X". The next status 2 is
// therefore treated as new rather than a repeat.
if (Status != 2) {
if (dict_mainBrokerAcc_status.ContainsKey(BrokerID + "-" + InventorID)) {
dict_mainBrokerAcc_status.Remove(BrokerID + "-" + InventorID);
}
string[] bs = BrokerID.Split(',');
for (int i = 0; i < bs.Length; i++) {
string item = bs[i];
if (dict_mainBrokerAcc_status.ContainsKey(item + "-" + InventorID)) {
dict_mainBrokerAcc_status.Remove(item + "-" + InventorID);
}
}
}
else {
// A status 2 that repeats the stored 2 for the same key is a duplicate. Only the connection's
// AutoLogin flag is re-read, on a new background thread, and the method returns. The settlement
// topic, the account-update topic and all UI work are skipped. The first 2 falls through to the
// else branch and is stored.
if (dict_mainBrokerAcc_status.ContainsKey(BrokerID + "-" + InventorID) && dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] == Status) {
if (dict_conn.ContainsKey(BrokerID + "," + InventorID)) {
new Thread(new ThreadStart(() => {
try {
// The connection is read again inside the thread, because the dictionary entry may have been
// replaced by the time the thread runs.
ConnectionData conn = dict_conn[BrokerID + "," + InventorID];
string selectBrokerID = conn.SelectBrokerID;
if (string.IsNullOrEmpty(selectBrokerID)) {
// An empty SelectBrokerID falls back to the first sub-broker of the connection's BrokerID. The
// same fallback is used everywhere GetAutoLogin or GetAccountStatus is called.
selectBrokerID = conn.BrokerID.Split(',')[0];
}
conn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(selectBrokerID, conn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "1 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(conn.InventorID) + " AutoLogin=" + conn.AutoLogin);
} else {
Func.SystemLogger(LogStatus.System, this, "1 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + conn.InventorID + " AutoLogin=" + conn.AutoLogin);
}
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
})).Start();
}
return;
} else {
dict_mainBrokerAcc_status[BrokerID + "-" + InventorID] = Status;
}
}
if (Status == 2) {
// For accounts listed for automatic settlement checking, the first status 2 publishes the
// CTP_SETTLEMENT topic. Its string parameter is "BrokerID-InventorID,OK". The return value is not
// inspected.
if (MainContent.list_autoCheckSettlement_account.Contains(BrokerID + "-" + InventorID)) {
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "(auto) send topic CTP_SETTLEMENT lParam=0 strParam=" + BrokerID + "-" + Util.MaskID(InventorID) + ",OK");
}
else {
Func.SystemLogger(LogStatus.System, this, "(auto) send topic CTP_SETTLEMENT lParam=0 strParam=" + BrokerID + "-" + InventorID + ",OK");
}
object returnValue = "";
MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, BrokerID + "-" + InventorID + ",OK", ref returnValue);
}

// With UseLastBrokerID off, the remembered broker per investor is wiped. Otherwise this investor
// is mapped to the BrokerID that reached status 2, and the map is saved at once.
if (UseLastBrokerID == "0") {
dict_last_acc_broker.Clear();
} else {
dict_last_acc_broker[InventorID] = BrokerID;
SaveLastBroker();
}
}

try {
// Every event that gets this far is published on App_TradeAccountUpdate as a one-element JSON
// array. An example is [{"BrokerID":"B1","InventorID":"X","InventorName":"N","Status":2}]. The
// masked copy built under IsTW is only logged; the topic always carries jsonData1 with the
// unmasked values.
Newtonsoft.Json.Linq.JArray jsonArr = new Newtonsoft.Json.Linq.JArray();
Newtonsoft.Json.Linq.JObject trade_json = new Newtonsoft.Json.Linq.JObject();
trade_json["BrokerID"] = BrokerID;
trade_json["InventorID"] = InventorID;
trade_json["InventorName"] = InventorName;
trade_json["Status"] = Status;
jsonArr.Add(trade_json);
string jsonData1 = jsonArr.ToString(Newtonsoft.Json.Formatting.None);

if (Common.IsTW) {
Newtonsoft.Json.Linq.JArray jsonArr2 = new Newtonsoft.Json.Linq.JArray();
Newtonsoft.Json.Linq.JObject trade_json2 = new Newtonsoft.Json.Linq.JObject();
trade_json2["BrokerID"] = BrokerID;
trade_json2["InventorID"] = Util.MaskID(InventorID);
trade_json2["InventorName"] = Util.MaskID(InventorName);
trade_json2["Status"] = Status;
jsonArr2.Add(trade_json2);
string jsonData2 = jsonArr2.ToString(Newtonsoft.Json.Formatting.None);
Func.SystemLogger(LogStatus.System, this, "send topic App_TradeAccountUpdate " + 1 + " " + jsonData2);
} else {
Func.SystemLogger(LogStatus.System, this, "send topic App_TradeAccountUpdate " + 1 + " " + jsonData1);
}
object returnValue = "";
MainContent.memberAPI.TopicPublish("App_TradeAccountUpdate", 1, jsonData1, ref returnValue);
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}

// Everything below touches windows, panels and shared collections, so it is queued at Background
// priority on the control's Dispatcher. It runs after this method has returned, and its exceptions
// are caught by its own handler, not the outer one.
this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() => {
try {
// sp holds the sub-broker IDs; a BrokerID without commas gives a single element.
string[] sp = BrokerID.Split(',');

if (Status == 0) {
try {
// Change-password windows are keyed per sub-broker, so each "item-InventorID" is closed and
// removed from the map. Exceptions here are swallowed so the remaining steps still run.
foreach (string item in sp) {
var key = item + "-" + InventorID;
if (MainContent.dict_changePwd_win.ContainsKey(key)) {
MainContent.dict_changePwd_win[key].Close();
MainContent.dict_changePwd_win.Remove(key);
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] close first need change password window broker_acc=" + key);
}
}
} catch (Exception) {
}
}

if (Status == 0) {
try {
// The list is copied with ToList before iterating because closing a window can change
// DialogWindow.list_all_dialogWindow. Only dialogs of types 100 to 102 whose broker_acc equals the
// full composite key are closed.
foreach (var v in DialogWindow.list_all_dialogWindow.ToList()) {
var win = v as DialogWindow;
if (win != null && v != null && v.IsLoaded == true) {
if (win.m_type == 100 || win.m_type == 101 || win.m_type == 102) { // TRADE.SMCert window
if (win.broker_acc == BrokerID + "-" + InventorID) {
win.Close();
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] close TRADE.SMCert window broker_acc=" + BrokerID + "-" + InventorID);
}
}
}
}
} catch (Exception) {
}
}

// Binding-account bookkeeping is keyed per sub-broker. On status 2 each matching entry is removed
// and a BindingTradeAccountResult with Status is sent once per removed entry.
if (BrokerID.Contains(",")) {
if (Status == 2) {
foreach (string item in sp) {
if (dict_binding_account_status.ContainsKey(item + "-" + InventorID)) {
dict_binding_account_status.Remove(item + "-" + InventorID);

Func.SendMessage(this, MessageType.TradeStatusChanged, Status, "BindingTradeAccountResult");
}
}
} else {
// For statuses other than 2, an existing binding entry is updated and announced only when its
// stored value differs, and removed on status 0. If any sub-broker had an entry, the rest of the
// callback is skipped: such an account never reaches the list or connection updates.
bool isBindingAccount = false;
foreach (string item in sp) {
if (dict_binding_account_status.ContainsKey(item + "-" + InventorID)) {
isBindingAccount = true;
if (dict_binding_account_status[item + "-" + InventorID] != Status) {
dict_binding_account_status[item + "-" + InventorID] = Status;
Func.SendMessage(this, MessageType.TradeStatusChanged, Status, "BindingTradeAccountResult");
}
if (Status == 0) {
dict_binding_account_status.Remove(item + "-" + InventorID);
}
}
}
if (isBindingAccount)
return;

if (Status == 0) {
foreach (string item in sp) {
// The key set is copied before assigning into the hashtable, so the key snapshot stays fixed while
// the loop writes. Each matching "item,InventorID" entry is replaced with an empty list.
foreach (var key in hash_trade_account.Keys.Cast<string>().ToList()) {
if (key == item + "," + InventorID) {
List<string> list = new List<string>();
hash_trade_account[key] = list;
if (list.Count > 0) {
Func.SendMessage(this, MessageType.TradeStatusChanged, null, "UpdateBrokerName");
}
}
}
foreach (var key in hash_trade_account2.Keys.Cast<string>().ToList()) {
// The second table uses a three-part key that includes InventorName, so only the entry with the
// same name as this event is emptied.
if (key == item + "," + InventorID + "," + InventorName) {
List<string> list = new List<string>();
hash_trade_account2[key] = list;
}
}
}
foreach (string item in sp) {
try {
// On status 0, open authentication windows for each "item-InventorID" key are closed. The key
// lists are copied first in case closing removes entries from dict_win.
foreach (string key2 in AuthenticationTwoStepWindow.dict_win.Keys.ToList()) {
if (key2 == item + "-" + InventorID) {
var win = AuthenticationTwoStepWindow.dict_win[key2];
win.Close();
}
}
foreach (string key2 in AuthenticationWindow.dict_win.Keys.ToList()) {
if (key2 == item + "-" + InventorID) {
var win = AuthenticationWindow.dict_win[key2];
win.Close();
}
}
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
}
}
}
} else {
// The single-broker branch repeats the binding logic with the whole BrokerID as the key. It has
// the same early return when the account is a binding account.
if (Status == 2) {
if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID)) {
dict_binding_account_status.Remove(BrokerID + "-" + InventorID);

Func.SendMessage(this, MessageType.TradeStatusChanged, Status, "BindingTradeAccountResult");
}
} else {
bool isBindingAccount = false;
if (dict_binding_account_status.ContainsKey(BrokerID + "-" + InventorID)) {
isBindingAccount = true;
if (dict_binding_account_status[BrokerID + "-" + InventorID] != Status) {
dict_binding_account_status[BrokerID + "-" + InventorID] = Status;
Func.SendMessage(this, MessageType.TradeStatusChanged, Status, "BindingTradeAccountResult");
}
if (Status == 0) {
dict_binding_account_status.Remove(BrokerID + "-" + InventorID);
}
}
if (isBindingAccount)
return;
}
// On status 0, authentication windows keyed by the whole "BrokerID-InventorID" are closed. Unlike
// the multi-broker branch, no hash_trade_account entry is emptied here.
if (Status == 0) {
try {
foreach (string key2 in AuthenticationTwoStepWindow.dict_win.Keys.ToList()) {
if (key2 == BrokerID + "-" + InventorID) {
var win = AuthenticationTwoStepWindow.dict_win[key2];
win.Close();
}
}
foreach (string key2 in AuthenticationWindow.dict_win.Keys.ToList()) {
if (key2 == BrokerID + "-" + InventorID) {
var win = AuthenticationWindow.dict_win[key2];
win.Close();
}
}
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
}
}

// An account queued for deletion is deleted on its next status event, and the callback stops
// there. BrokerID.Contains(key) is a substring test, so the key "B1" matches inside "B1,B2".
foreach (string key in ConnectionWindow.dict_delete_broker_account.Keys) {
string value = ConnectionWindow.dict_delete_broker_account[key];
if (BrokerID.Contains(key) && InventorID == value) {
MainContent.connWin.DeleteAccount(key, value);
if(Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 重複綁定帳號，不要顯示到列表中 BrokerID=" + key + " InventorID=" + Util.MaskID(value));
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 重複綁定帳號，不要顯示到列表中 BrokerID=" + key + " InventorID=" + value);
}
return;
}
}

// Status -1 only removes entries. In mode "4" the first matching connection is dropped from each
// grid list and the grid height is recalculated. Otherwise the first matching AccountListItem is
// dropped from each stack panel. Matching uses the same substring test on BrokerID, and nothing is
// created or updated.
if (Status == -1) {
if (MainContent.MainWindowPostfix == "4") {
foreach (var conn in ConnectionWindow.connDatas.Cast<ConnectionData>().ToList()) {
if (BrokerID.Contains(conn.BrokerID) && InventorID == conn.InventorID) {
ConnectionWindow.connDatas.Remove(conn);
break;
}
}
foreach (var conn in ConnectionWindow.connDatas_login.Cast<ConnectionData>().ToList()) {
if (BrokerID.Contains(conn.BrokerID) && InventorID == conn.InventorID) {
ConnectionWindow.connDatas_login.Remove(conn);
break;
}
}
ConnectionWindow.self.UpdateDataGridHeight();
} else {
foreach (var item in stackPanel1.Children.Cast<AccountListItem>().ToList()) {
if (BrokerID.Contains(item.brokerID) && InventorID == item.account) {
stackPanel1.Children.Remove(item);
break;
}
}
foreach (var item in stackPanel2.Children.Cast<AccountListItem>().ToList()) {
if (BrokerID.Contains(item.brokerID) && InventorID == item.account) {
stackPanel2.Children.Remove(item);
break;
}
}
}
return;
}

// curConn is only assigned when MainWindowPostfix is "4". Every later use of it sits behind the
// same check, and the stack panels are used instead in the other mode.
AccountListItem accItem = null;
ConnectionData curConn = null;
// First case: an item is already registered under this exact BrokerID. It is re-pointed at the
// current BrokerID and refreshed in place.
if (dict_account.ContainsKey(BrokerID + "," + InventorID)) {
accItem = dict_account[BrokerID + "," + InventorID];
accItem.brokerID = BrokerID;
if (MainContent.MainWindowPostfix == "4") {
// In mode "4" this indexer assumes dict_conn holds the same key as dict_account. The registration
// steps below always write both together.
curConn = dict_conn[BrokerID + "," + InventorID];
curConn.BrokerID = BrokerID;
if (need_clear_select_brokerid) {
curConn.SelectBrokerID = "";
}
}

// When the broker's adapter name has the prefix tested here, this broker becomes
// MainContent.sim_broker and the account cannot be deleted. A query is sent through
// memberAPI.DoSomething only when permission queries are enabled and QueryAddress is empty.
if (dict_broker_adapter.ContainsKey(accItem.brokerID) && dict_broker_adapter[accItem.brokerID].StartsWith("AlgoTradeSIM")) {
MainContent.sim_broker = accItem.brokerID;
if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "") {
object returnValue = "";
MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref returnValue);
System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
}

accItem.canDelete = false;
if (MainContent.MainWindowPostfix == "4") {
curConn.CanDelete = false;
}
} else {
// Otherwise the account is deletable. The exception is mode "4" when the ConnectType1 property
// equals this connection's broker group and login_id equals the investor; then both the connection
// and the list item are marked non-deletable.
accItem.canDelete = true;
if (MainContent.MainWindowPostfix == "4") {
if (Func.GetAppCommonProperty("ConnectType1", "").ToString() == curConn.BrokerGroup && MainContent.login_id == curConn.InventorID) {
curConn.CanDelete = false;
accItem.canDelete = false;
} else {
curConn.CanDelete = true;
}
}
}

// The display name maps each sub-broker through dict_broker_name, keeping the raw ID when it has
// no name, and joins the parts with commas. For example, "B1,B2" where only B1 is named "Alpha"
// gives "Alpha,B2".
string brokerName = "";
for (int i = 0; i < sp.Length; i++) {
if (dict_broker_name.ContainsKey(sp[i])) {
if (brokerName.Length > 0)
brokerName = brokerName + ",";
brokerName = brokerName + dict_broker_name[sp[i]];
} else {
if (brokerName.Length > 0)
brokerName = brokerName + ",";
brokerName = brokerName + sp[i];
}
}
accItem.brokerName = brokerName;
if (MainContent.MainWindowPostfix == "4") {
curConn.BrokerName = GetDisplayBrokerName(curConn);
}

if (MainContent.MainWindowPostfix == "4") {
// The connection takes the new status, and AutoLogin and AccountStatus are re-read from the API
// for the selected broker, or the first sub-broker when none is selected.
curConn.Status = Status;
string selectBrokerID = curConn.SelectBrokerID;
if (string.IsNullOrEmpty(selectBrokerID)) {
selectBrokerID = curConn.BrokerID.Split(',')[0];
}
curConn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(selectBrokerID, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 2 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + curConn.AutoLogin);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 2 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + curConn.AutoLogin);
}
curConn.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(selectBrokerID, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 2 AccountStatus=" + curConn.AccountStatus + " BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID));
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 2 AccountStatus=" + curConn.AccountStatus + " BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID);
}
// A connection is placed in a grid list only when it is in neither list yet: status 1 or 2 goes to
// connDatas_login and anything else to connDatas. A connection already present in either list
// stays where it is.
if (false == ConnectionWindow.connDatas_login.Contains(curConn) && false == ConnectionWindow.connDatas.Contains(curConn)) {
if (Status == 1 || Status == 2) {
if (ConnectionWindow.connDatas_login.Contains(curConn) == false)
ConnectionWindow.connDatas_login.Add(curConn);
} else {
if (ConnectionWindow.connDatas.Contains(curConn) == false)
ConnectionWindow.connDatas.Add(curConn);
}
}
ConnectionWindow.self.UpdateDataGridHeight();
// AutoCheckSettlement mirrors membership of "BrokerID-InventorID" in
// MainContent.list_autoCheckSettlement_account, as 1 or 0.
if (MainContent.list_autoCheckSettlement_account.Contains(curConn.BrokerID + "-" + curConn.InventorID)) {
curConn.AutoCheckSettlement = 1;
} else {
curConn.AutoCheckSettlement = 0;
}
// Under the system-name and version-type checks here, a status of 2 forces auto-login on if the
// API reports any value other than 1.
if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == 2) {
int autoLoginStatus = MainContent.TradeAccountAPI.GetAutoLogin(selectBrokerID, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 3 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + autoLoginStatus);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 3 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + autoLoginStatus);
}
if (autoLoginStatus != 1) {
MainContent.TradeAccountAPI.SetAutoLogin(selectBrokerID, curConn.InventorID, 1);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + 1);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + 1);
}
}
}
} else {
// In panel mode, status 2 moves the item out of stackPanel2 and, if it is not yet in stackPanel1,
// passes it to AddToAccountList. Statuses 0 and 1 do the reverse. Other values change the item's
// status field but leave the panels alone.
accItem.status = Status;
if (Status == 2) {
if (stackPanel2.Children.Contains(accItem))
stackPanel2.Children.Remove(accItem);
if (stackPanel1.Children.Contains(accItem) == false)
AddToAccountList(accItem);
} else if (Status == 0 || Status == 1) {
if (stackPanel1.Children.Contains(accItem))
stackPanel1.Children.Remove(accItem);
if (stackPanel2.Children.Contains(accItem) == false)
AddToAccountList(accItem);
}
if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) {
if (Status == 2) {
int autoLoginStatus = MainContent.TradeAccountAPI.GetAutoLogin(accItem.brokerID, accItem.account);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 4 GetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + Util.MaskID(accItem.account) + " AutoLogin=" + autoLoginStatus);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] 4 GetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + autoLoginStatus);
}
if (autoLoginStatus != 1) {
MainContent.TradeAccountAPI.SetAutoLogin(accItem.brokerID, accItem.account, 1);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + Util.MaskID(accItem.account) + " AutoLogin=" + 1);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + 1);
}
}
}
}
}

// GetAccount called with index -1 and a null item returns the sub-account count. Each index then
// fills the same reused _accItem, so after the loop _accItem describes the last sub-account. A
// count of 0 skips the loop entirely.
TCTradeAccountAPILib.AccountItem _accItem = Common.Get_TCTradeAccountAPILib_AccountItem();
List<string> li = new List<string>();
int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);
List<string> list = new List<string>();
bool need_switch_live_demo = false;
for (int i = 0; i < count; i++) {
MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, _accItem);
// Each sub-account number is mapped back to this investor, and its order exchange is stored under
// "BrokerID-Account" using the sub-account's own BrokerID.
dict_account_inventorID[_accItem.Account] = InventorID;
accItem.BrokerType = _accItem.BrokerType;
string level = _accItem.GetItemData("Level");
// Each entry is the comma-joined string "Account,AccountName,AccountType,Status,BrokerID", and li
// later becomes the hashtable value for this account.
li.Add(_accItem.Account + "," + _accItem.AccountName + "," + _accItem.AccountType + "," + _accItem.Status + "," + _accItem.BrokerID);
dict_orderExchange[_accItem.BrokerID + "-" + _accItem.Account] = _accItem.OrderExchange;
var acc = _accItem.Account;
if (Common.IsTW) {
acc = Util.MaskID(_accItem.Account);
}
Func.SendMessage(this, MessageType.TradeStatusChanged, _accItem.Account, "I4_UpdateAccountID");
Func.SystemLogger(LogStatus.System, this, "Account=" + acc + " AccountName=" + _accItem.AccountName + " AccountType=" + _accItem.AccountType + " Status=" + _accItem.Status + " BrokerID=" + _accItem.BrokerID + " BrokerType=" + _accItem.BrokerType + " Level=" + level);

// Sub-accounts whose own status is 2 trigger the general query, but only when QuoteAPI exists;
// otherwise the skip is logged.
if (_accItem.Status == 2) {
if (MainContent.QuoteAPI != null) {
DoGeneralQueryAfterTradeAccountLogined(_accItem.BrokerID, _accItem.Account);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery");
}
}

// need_switch_live_demo limits this to the first sub-account of a status-2 event, and only when
// TCSystemName has the prefix tested here. If the account needs a trade password and MainContent
// holds none after GetTradePassword, the broker-account key is recorded and the password window is
// shown.
if (Func.GetAppGlobalPermanentData("TCSystemName", "").StartsWith("TORTEZO") && Status == 2 && need_switch_live_demo == false) {
need_switch_live_demo = true;
MainContent.NeedTradePassword = _accItem.GetItemData("NeedTradePassword");
if (MainContent.NeedTradePassword == "1") {
MainContent.GetTradePassword();
if (MainContent.TradePassword == "") {
MainContent.NeedTradePassword_BrokerAcc = _accItem.BrokerID + "-" + _accItem.Account;
MainContent.ShowTradePasswordWindow(_accItem.BrokerID + "-" + _accItem.Account, false, false);
}
}
}

if (MainContent.MainWindowPostfix == "4") {
curConn.BrokerType = _accItem.BrokerType;
// AccountType accumulates distinct values by substring test. For example, sub-accounts of type
// "S", "F" and "S" give "SF".
if (curConn.AccountType.Contains(_accItem.AccountType) == false) {
curConn.AccountType = curConn.AccountType + _accItem.AccountType;
}
// An empty Level leaves the previous value in place.
if (level != "") {
curConn.Level = level;
}
}

list.Add(_accItem.BrokerID + "-" + _accItem.Account);
string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(_accItem.BrokerID);
dict_broker_group[_accItem.BrokerID] = brokerGroup;
// The group status is overwritten per sub-account, so when several share a group the last one
// enumerated wins.
dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = _accItem.Status;
// The show name "Account (AccountName)" is set only the first time a group-account key is seen.
// Risk settings reload only then, and only for alert accounts.
if (dict_showName.ContainsKey(brokerGroup + "-" + _accItem.Account) == false) {
dict_showName[brokerGroup + "-" + _accItem.Account] = _accItem.Account + " (" + _accItem.AccountName + ")";
if (list_tradeAlertAccount.Contains(brokerGroup + "-" + _accItem.Account)) {
RiskSetting.self.Reload();
}
}
}
// Both hashtables receive the same list instance, so the two entries always hold the same
// contents.
hash_trade_account[BrokerID + "," + InventorID] = li;
hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = li;
if (li.Count > 0) {
Func.SendMessage(this, MessageType.TradeStatusChanged, null, "UpdateBrokerName");
}

// With no sub-accounts, nothing is stored for dict_brokerAcc_subAcc. On status 0, every
// sub-broker's group status is set to 0, so "B1,B2" zeroes the entries for the groups of B1 and
// B2.
if (list.Count > 0) {
dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list;
} else {
if (Status == 0) {
if (BrokerID.Contains(",")) {
string[] sp2 = BrokerID.Split(',');
foreach (string subBrokerID in sp2) {
string brokerGroup_0 = MainContent.TradeAccountAPI.GetBrokerGroup(subBrokerID);
dict_subBrokerAcc_status[brokerGroup_0 + "-" + InventorID] = 0;
}
} else {
string brokerGroup_0 = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
dict_subBrokerAcc_status[brokerGroup_0 + "-" + InventorID] = 0;
}
}
}

// If the account info page is showing this exact item, its fields are refreshed. BrokerType is
// taken from _accItem, which after the loop holds the last sub-account.
if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItem) {
AccountInfoPage.self.status = Status;
AccountInfoPage.self.brokerID = BrokerID;
AccountInfoPage.self.brokerName = brokerName;
AccountInfoPage.self.BrokerType = _accItem.BrokerType;
AccountInfoPage.self.UpdateAccountInfo(false);
}
} else {

// Second case: no item exists under the composite key. The first sub-broker that already has one
// lends it, and the composite key is aliased to it. Any sub-brokers still unmapped are then
// pointed at the same item. In mode "4" the connection is aliased the same way, plus a
// "BrokerGroup,InventorID" key when a group is known.
if (BrokerID.Contains(",")) {
for (int i = 0; i < sp.Length; i++) {
if (dict_account.ContainsKey(sp[i] + "," + InventorID)) {
accItem = dict_account[sp[i] + "," + InventorID];
dict_account[BrokerID + "," + InventorID] = accItem;
if (MainContent.MainWindowPostfix == "4") {
curConn = dict_conn[sp[i] + "," + InventorID];
dict_conn[BrokerID + "," + InventorID] = curConn;
if (!string.IsNullOrEmpty(curConn.BrokerGroup)) {
dict_conn[curConn.BrokerGroup + "," + curConn.InventorID] = curConn;
}
if (need_clear_select_brokerid) {
curConn.SelectBrokerID = "";
}
}
for (int j = 0; j < sp.Length; j++) {
if (dict_account.ContainsKey(sp[j] + "," + InventorID) == false) {
dict_account[sp[j] + "," + InventorID] = accItem;
if (MainContent.MainWindowPostfix == "4") {
dict_conn[sp[j] + "," + InventorID] = curConn;
if (!string.IsNullOrEmpty(curConn.BrokerGroup)) {
dict_conn[curConn.BrokerGroup + "," + curConn.InventorID] = curConn;
}
}
}
}
break;
}
}
}

string brokerName = "";
for (int i = 0; i < sp.Length; i++) {
if (dict_broker_name.ContainsKey(sp[i])) {
if (brokerName.Length > 0)
brokerName = brokerName + ",";
brokerName = brokerName + dict_broker_name[sp[i]];
} else {
if (brokerName.Length > 0)
brokerName = brokerName + ",";
brokerName = brokerName + sp[i];
}
}

// Third case: no item exists under any key, so a new list item is built. In mode "4" a
// ConnectionData is built too, and neither is registered until the end of this branch.
if (accItem == null) {
accItem = new AccountListItem();
accItem.brokerID = BrokerID;
accItem.brokerName = brokerName;
accItem.account = InventorID;
accItem.accountName = InventorName;

if (MainContent.MainWindowPostfix == "4") {
curConn = new ConnectionData(BrokerID, InventorID, InventorName, Status);
var brokerStatus = "";
try {
// Status-info keys starting with the prefix tested here are split on '|' into "broker:account"
// segments. A segment matching this connection's selected broker (or its group) and investor sets
// LightStatus to 0 and stops that key's scan.
foreach (var key2 in MainContent.dict_statusInfo.Keys.ToList()) {
if (key2.StartsWith("TradeErrorList")) {
foreach (var segment in key2.Split('|')) {
if (segment.Contains(":")) {
var tmp = segment.Split(':');
var brokerId = tmp[0];
var acc = tmp[1];
var brokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(curConn.SelectBrokerID);
if (curConn.SelectBrokerID == brokerId || brokerGroup2 == brokerId) {
if (curConn.InventorID == acc) {
curConn.LightStatus = 0;
break;
}
}
}
}
}
}
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
brokerStatus = curConn.SelectBrokerID;
if (string.IsNullOrEmpty(brokerStatus)) {
brokerStatus = curConn.BrokerID.Split(',')[0];
}
// When either password option is enabled, auto-login is turned off for a newly created connection
// before its flag is read back.
if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1") {
MainContent.TradeAccountAPI.SetAutoLogin(brokerStatus, curConn.InventorID, 0);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "需要 通訊密碼 動態口令 SetAutoLogin BrokerID=" + brokerStatus + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + 0 + " (because of EnableCommunicationPassword=" + Common.EnableCommunicationPassword + " EnableDynamicPassword=" + Common.EnableDynamicPassword + ")");
} else {
Func.SystemLogger(LogStatus.System, this, "需要 通訊密碼 動態口令 SetAutoLogin BrokerID=" + brokerStatus + " InventorID=" + curConn.InventorID + " AutoLogin=" + 0 + " (because of EnableCommunicationPassword=" + Common.EnableCommunicationPassword + " EnableDynamicPassword=" + Common.EnableDynamicPassword + ")");
}
curConn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerStatus, curConn.InventorID);
}
curConn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(brokerStatus, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "5 GetAutoLogin BrokerID=" + brokerStatus + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + curConn.AutoLogin);
} else {
Func.SystemLogger(LogStatus.System, this, "5 GetAutoLogin BrokerID=" + brokerStatus + " InventorID=" + curConn.InventorID + " AutoLogin=" + curConn.AutoLogin);
}
if (MainContent.list_autoCheckSettlement_account.Contains(curConn.BrokerID + "-" + curConn.InventorID)) {
curConn.AutoCheckSettlement = 1;
} else {
curConn.AutoCheckSettlement = 0;
}
curConn.BrokerName = GetDisplayBrokerName(curConn);
curConn.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(brokerStatus, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "1 AccountStatus=" + curConn.AccountStatus + " BrokerID=" + brokerStatus + " InventorID=" + Util.MaskID(curConn.InventorID));
} else {
Func.SystemLogger(LogStatus.System, this, "1 AccountStatus=" + curConn.AccountStatus + " BrokerID=" + brokerStatus + " InventorID=" + curConn.InventorID);
}
// UpdateAutoExtend runs only for connections created here, after AutoLogin, AccountStatus and
// BrokerName are filled.
UpdateAutoExtend(curConn);
}
if (dict_broker_adapter.ContainsKey(accItem.brokerID) && dict_broker_adapter[accItem.brokerID].StartsWith("AlgoTradeSIM")) {
MainContent.sim_broker = accItem.brokerID;
if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "") {
object returnValue = "";
MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref returnValue);
System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
}

accItem.canDelete = false;
if (MainContent.MainWindowPostfix == "4") {
curConn.CanDelete = false;
}
} else {
accItem.canDelete = true;
if (MainContent.MainWindowPostfix == "4") {
if (Func.GetAppCommonProperty("ConnectType1", "").ToString() == curConn.BrokerGroup && MainContent.login_id == curConn.InventorID) {
curConn.CanDelete = false;
accItem.canDelete = false;
} else {
curConn.CanDelete = true;
}
}
}

if (MainContent.MainWindowPostfix == "4") {
curConn.Status = Status;
string selectBrokerID = curConn.SelectBrokerID;
if (string.IsNullOrEmpty(selectBrokerID)) {
selectBrokerID = curConn.BrokerID.Split(',')[0];
}
curConn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(selectBrokerID, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "6 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + curConn.AutoLogin);
} else {
Func.SystemLogger(LogStatus.System, this, "6 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + curConn.AutoLogin);
}
// The grid placement rule matches the first case, except that the grid height is recalculated only
// when a connection joins the login list.
if (ConnectionWindow.connDatas_login.Contains(curConn) == false && ConnectionWindow.connDatas.Contains(curConn) == false) {
if (Status == 1 || Status == 2) {
if (ConnectionWindow.connDatas_login.Contains(curConn) == false) {
ConnectionWindow.connDatas_login.Add(curConn);
}
ConnectionWindow.self.UpdateDataGridHeight();
} else {
if (ConnectionWindow.connDatas.Contains(curConn) == false)
ConnectionWindow.connDatas.Add(curConn);
}
}
if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == 2) {
int autoLoginStatus = MainContent.TradeAccountAPI.GetAutoLogin(selectBrokerID, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "7 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + autoLoginStatus);
} else {
Func.SystemLogger(LogStatus.System, this, "7 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + autoLoginStatus);
}
if (autoLoginStatus != 1) {
MainContent.TradeAccountAPI.SetAutoLogin(selectBrokerID, curConn.InventorID, 1);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + 1);
} else {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + 1);
}
}
}
} else {
// A new item in panel mode is passed to AddToAccountList for status 0, 1 or 2. Other status values
// leave it unshown.
if (Status == 2) {
accItem.status = Status;
AddToAccountList(accItem);
} else if (Status == 0 || Status == 1) {
accItem.status = Status;
AddToAccountList(accItem);
}
if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) {
if (Status == 2) {
int autoLoginStatus = MainContent.TradeAccountAPI.GetAutoLogin(accItem.brokerID, accItem.account);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "8 GetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + Util.MaskID(accItem.account) + " AutoLogin=" + autoLoginStatus);
} else {
Func.SystemLogger(LogStatus.System, this, "8 GetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + autoLoginStatus);
}
if (autoLoginStatus != 1) {
MainContent.TradeAccountAPI.SetAutoLogin(accItem.brokerID, accItem.account, 1);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + Util.MaskID(accItem.account) + " AutoLogin=" + 1);
} else {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + 1);
}
}
}
}
}

// The enumeration repeats the first case's steps. One difference is at the password prompt, where
// NeedTradePassword_BrokerAcc is set whenever a password is needed, even if one is already held.
TCTradeAccountAPILib.AccountItem _accItem = Common.Get_TCTradeAccountAPILib_AccountItem();
List<string> li = new List<string>();
int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);

List<string> list = new List<string>();
bool need_switch_live_demo = false;
for (int i = 0; i < count; i++) {
MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, _accItem);
dict_account_inventorID[_accItem.Account] = InventorID;
accItem.BrokerType = _accItem.BrokerType;
string level = _accItem.GetItemData("Level");
li.Add(_accItem.Account + "," + _accItem.AccountName + "," + _accItem.AccountType + "," + _accItem.Status + "," + _accItem.BrokerID);
dict_orderExchange[_accItem.BrokerID + "-" + _accItem.Account] = _accItem.OrderExchange;
var acc = _accItem.Account;
if (Common.IsTW) {
acc = Util.MaskID(_accItem.Account);
}
Func.SendMessage(this, MessageType.TradeStatusChanged, _accItem.Account, "I4_UpdateAccountID");
Func.SystemLogger(LogStatus.System, this, "Account=" + acc + " AccountName=" + _accItem.AccountName + " AccountType=" + _accItem.AccountType + " Status=" + _accItem.Status + " BrokerID=" + _accItem.BrokerID + " BrokerType=" + _accItem.BrokerType + " Level=" + level);

if (_accItem.Status == 2) {
if (MainContent.QuoteAPI != null) {
DoGeneralQueryAfterTradeAccountLogined(_accItem.BrokerID, _accItem.Account);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery");
}
}

if (Func.GetAppGlobalPermanentData("TCSystemName", "").StartsWith("TORTEZO") && Status == 2 && need_switch_live_demo == false) {
need_switch_live_demo = true;
MainContent.NeedTradePassword = _accItem.GetItemData("NeedTradePassword");
if (MainContent.NeedTradePassword == "1") {
MainContent.GetTradePassword();
MainContent.NeedTradePassword_BrokerAcc = _accItem.BrokerID + "-" + _accItem.Account;
if (MainContent.TradePassword == "") {
MainContent.ShowTradePasswordWindow(_accItem.BrokerID + "-" + _accItem.Account, false, false);
}
}
}

if (MainContent.MainWindowPostfix == "4") {
curConn.BrokerType = _accItem.BrokerType;
if (curConn.AccountType.Contains(_accItem.AccountType) == false) {
curConn.AccountType = curConn.AccountType + _accItem.AccountType;
}
if (level != "") {
curConn.Level = level;
}
}

list.Add(_accItem.BrokerID + "-" + _accItem.Account);
string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(_accItem.BrokerID);
dict_broker_group[_accItem.BrokerID] = brokerGroup;
dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = _accItem.Status;
if (dict_showName.ContainsKey(brokerGroup + "-" + _accItem.Account) == false) {
dict_showName[brokerGroup + "-" + _accItem.Account] = _accItem.Account + " (" + _accItem.AccountName + ")";
if (list_tradeAlertAccount.Contains(brokerGroup + "-" + _accItem.Account)) {
RiskSetting.self.Reload();
}
}
}
hash_trade_account[BrokerID + "," + InventorID] = li;
hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = li;
if (li.Count > 0) {
Func.SendMessage(this, MessageType.TradeStatusChanged, null, "UpdateBrokerName");
}

if (list.Count > 0) {
dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list;
} else {
if (Status == 0) {
if (BrokerID.Contains(",")) {
string[] sp2 = BrokerID.Split(',');
foreach (string subBrokerID in sp2) {
string brokerGroup_0 = MainContent.TradeAccountAPI.GetBrokerGroup(subBrokerID);
dict_subBrokerAcc_status[brokerGroup_0 + "-" + InventorID] = 0;
}
} else {
string brokerGroup_0 = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
dict_subBrokerAcc_status[brokerGroup_0 + "-" + InventorID] = 0;
}
}
}
// The new item is registered only after enumeration. In mode "4" the connection is registered
// under the composite key and, when a group is known, under "BrokerGroup,InventorID".
dict_account[BrokerID + "," + InventorID] = accItem;
if (MainContent.MainWindowPostfix == "4") {
dict_conn[BrokerID + "," + InventorID] = curConn;
if (!string.IsNullOrEmpty(curConn.BrokerGroup)) {
dict_conn[curConn.BrokerGroup + "," + curConn.InventorID] = curConn;
}
}
} else {
// The borrowed item's broker ID and name now describe the composite BrokerID, not the sub-broker
// it was first registered under.
accItem.brokerID = BrokerID;
accItem.brokerName = brokerName;
if (MainContent.MainWindowPostfix == "4") {
curConn.BrokerID = BrokerID;
curConn.BrokerName = GetDisplayBrokerName(curConn);
}

if (dict_broker_adapter.ContainsKey(accItem.brokerID) && dict_broker_adapter[accItem.brokerID].StartsWith("AlgoTradeSIM")) {
MainContent.sim_broker = accItem.brokerID;
if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "") {
object returnValue = "";
MainContent.memberAPI.DoSomething(2, 0, MainContent.sim_broker, ref returnValue);
System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
}

accItem.canDelete = false;
if (MainContent.MainWindowPostfix == "4") {
curConn.CanDelete = false;
}
} else {
accItem.canDelete = true;
if (MainContent.MainWindowPostfix == "4") {
if (Func.GetAppCommonProperty("ConnectType1", "").ToString() == curConn.BrokerGroup && MainContent.login_id == curConn.InventorID) {
curConn.CanDelete = false;
accItem.canDelete = false;
} else {
curConn.CanDelete = true;
}
}
}

if (MainContent.MainWindowPostfix == "4") {
curConn.Status = Status;
string selectBrokerID = curConn.SelectBrokerID;
if (string.IsNullOrEmpty(selectBrokerID)) {
selectBrokerID = curConn.BrokerID.Split(',')[0];
}
curConn.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(selectBrokerID, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "9 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + curConn.AutoLogin);
} else {
Func.SystemLogger(LogStatus.System, this, "9 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + curConn.AutoLogin);
}
if (ConnectionWindow.connDatas_login.Contains(curConn) == false && ConnectionWindow.connDatas.Contains(curConn) == false) {
if (Status == 1 || Status == 2) {
if (ConnectionWindow.connDatas_login.Contains(curConn) == false)
ConnectionWindow.connDatas_login.Add(curConn);
ConnectionWindow.self.UpdateDataGridHeight();
} else {
if (ConnectionWindow.connDatas.Contains(curConn) == false)
ConnectionWindow.connDatas.Add(curConn);
}
}
if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Status == 2) {
int autoLoginStatus = MainContent.TradeAccountAPI.GetAutoLogin(selectBrokerID, curConn.InventorID);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "10 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + autoLoginStatus);
} else {
Func.SystemLogger(LogStatus.System, this, "10 GetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + autoLoginStatus);
}
if (autoLoginStatus != 1) {
MainContent.TradeAccountAPI.SetAutoLogin(selectBrokerID, curConn.InventorID, 1);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + Util.MaskID(curConn.InventorID) + " AutoLogin=" + 1);
} else {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + selectBrokerID + " InventorID=" + curConn.InventorID + " AutoLogin=" + 1);
}
}
}
} else {
// A borrowed item is only moved between panels when it currently sits in the other one; an item in
// neither panel is not added here.
if (Status == 2) {
accItem.status = Status;
if (stackPanel2.Children.Contains(accItem)) {
stackPanel2.Children.Remove(accItem);
AddToAccountList(accItem);
}
} else if (Status == 0 || Status == 1) {
accItem.status = Status;
if (stackPanel1.Children.Contains(accItem)) {
stackPanel1.Children.Remove(accItem);
AddToAccountList(accItem);
}
}
if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) {
if (Status == 2) {
int autoLoginStatus = MainContent.TradeAccountAPI.GetAutoLogin(accItem.brokerID, accItem.account);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "11 GetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + Util.MaskID(accItem.account) + " AutoLogin=" + autoLoginStatus);
} else {
Func.SystemLogger(LogStatus.System, this, "11 GetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + autoLoginStatus);
}
if (autoLoginStatus != 1) {
MainContent.TradeAccountAPI.SetAutoLogin(accItem.brokerID, accItem.account, 1);
if (Common.IsTW) {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + Util.MaskID(accItem.account) + " AutoLogin=" + 1);
} else {
Func.SystemLogger(LogStatus.System, this, "SetAutoLogin BrokerID=" + accItem.brokerID + " InventorID=" + accItem.account + " AutoLogin=" + 1);
}
}
}
}
}

// This enumeration has no trade-password step, but otherwise fills the same maps, hashtables and
// connection fields as the other two.
TCTradeAccountAPILib.AccountItem _accItem = Common.Get_TCTradeAccountAPILib_AccountItem();
List<string> li = new List<string>();
int count = MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, -1, null);

List<string> list = new List<string>();
for (int i = 0; i < count; i++) {
MainContent.TradeAccountAPI.GetAccount(BrokerID, InventorID, i, _accItem);
dict_account_inventorID[_accItem.Account] = InventorID;
accItem.BrokerType = _accItem.BrokerType;
string level = _accItem.GetItemData("Level");
li.Add(_accItem.Account + "," + _accItem.AccountName + "," + _accItem.AccountType + "," + _accItem.Status + "," + _accItem.BrokerID);
dict_orderExchange[_accItem.BrokerID + "-" + _accItem.Account] = _accItem.OrderExchange;
var acc = _accItem.Account;
if (Common.IsTW) {
acc = Util.MaskID(_accItem.Account);
}
Func.SendMessage(this, MessageType.TradeStatusChanged, _accItem.Account, "I4_UpdateAccountID");
Func.SystemLogger(LogStatus.System, this, "Account=" + acc + " AccountName=" + _accItem.AccountName + " AccountType=" + _accItem.AccountType + " Status=" + _accItem.Status + " BrokerID=" + _accItem.BrokerID + " BrokerType=" + _accItem.BrokerType + " Level=" + level);

if (_accItem.Status == 2) {
if (MainContent.QuoteAPI != null) {
DoGeneralQueryAfterTradeAccountLogined(_accItem.BrokerID, _accItem.Account);
} else {
Func.SystemLogger(LogStatus.System, this, "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery");
}
}

if (MainContent.MainWindowPostfix == "4") {
curConn.BrokerType = _accItem.BrokerType;
if (curConn.AccountType.Contains(_accItem.AccountType) == false) {
curConn.AccountType = curConn.AccountType + _accItem.AccountType;
}
if (level != "") {
curConn.Level = level;
}
}

list.Add(_accItem.BrokerID + "-" + _accItem.Account);
string brokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(_accItem.BrokerID);
dict_broker_group[_accItem.BrokerID] = brokerGroup;
dict_subBrokerAcc_status[brokerGroup + "-" + InventorID] = _accItem.Status;
if (dict_showName.ContainsKey(brokerGroup + "-" + _accItem.Account) == false) {
dict_showName[brokerGroup + "-" + _accItem.Account] = _accItem.Account + " (" + _accItem.AccountName + ")";
if (list_tradeAlertAccount.Contains(brokerGroup + "-" + _accItem.Account)) {
RiskSetting.self.Reload();
}
}
}
hash_trade_account[BrokerID + "," + InventorID] = li;
hash_trade_account2[BrokerID + "," + InventorID + "," + InventorName] = li;
if (li.Count > 0) {
Func.SendMessage(this, MessageType.TradeStatusChanged, null, "UpdateBrokerName");
}

if (list.Count > 0) {
dict_brokerAcc_subAcc[BrokerID + "-" + InventorID] = list;
} else {
if (Status == 0) {
if (BrokerID.Contains(",")) {
string[] sp2 = BrokerID.Split(',');
foreach (string subBrokerID in sp2) {
string brokerGroup_0 = MainContent.TradeAccountAPI.GetBrokerGroup(subBrokerID);
dict_subBrokerAcc_status[brokerGroup_0 + "-" + InventorID] = 0;
}
} else {
string brokerGroup_0 = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerID);
dict_subBrokerAcc_status[brokerGroup_0 + "-" + InventorID] = 0;
}
}
}

if (AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accItem) {
AccountInfoPage.self.status = Status;
AccountInfoPage.self.brokerID = BrokerID;
AccountInfoPage.self.brokerName = brokerName;
AccountInfoPage.self.BrokerType = _accItem.BrokerType;
AccountInfoPage.self.UpdateAccountInfo(false);
}
}
}

// Every sub-broker ID not yet mapped is pointed at this item, and in mode "4" at its connection. A
// later event for "B2" alone then finds the item that "B1,B2" used.
if (BrokerID.Contains(",")) {
for (int i = 0; i < sp.Length; i++) {
if (dict_account.ContainsKey(sp[i] + "," + InventorID) == false) {
dict_account[sp[i] + "," + InventorID] = accItem;
if (MainContent.MainWindowPostfix == "4") {
dict_conn[sp[i] + "," + InventorID] = curConn;
if (!string.IsNullOrEmpty(curConn.BrokerGroup)) {
dict_conn[curConn.BrokerGroup + "," + curConn.InventorID] = curConn;
}
}
}
}
}

// Whatever case ran, the quote connection status is refreshed in mode "4". The connection status
// is sent, and listeners get UpdateAccountList. Early returns above skip these steps.
if (MainContent.MainWindowPostfix == "4") {
QuoteAccountEX.UpdateConnectQuoteStatus();
}
MainContent.self.SendConnectionStatus();
Func.SendMessage(this, MessageType.TradeStatusChanged, null, "UpdateAccountList");
} catch (Exception ex) {
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
}));
} catch (Exception ex) {
// This handler only covers the synchronous part. Failures inside the posted callbacks and the
// background thread are logged by their own handlers.
Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
}
}
}
}
