/*
 * Handles a trade-status callback from the trade account API and updates the app's shared static
 * account maps and its account views to match. The sender carries a comma-separated broker ID
 * list, an investor ID, an investor name and a status code. On status 0 it first closes
 * password-change, certificate and authentication windows keyed "broker-investor". Binding
 * requests held in dict_binding_account_status are answered next and can end the call, as can a
 * queued duplicate deletion, and status -1 only removes rows. Otherwise it finds or creates an
 * AccountListItem, plus a ConnectionData when MainWindowPostfix is "4", reads every sub-account
 * from the API into the shared dictionaries, and then broadcasts the connection status and an
 * account-list update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;

namespace APPManager.SystemManager
{
	/// <summary>
	/// TradeAccount.xaml 的互動邏輯
	/// </summary>
	public partial class TradeAccount : UserControl
	{
		/// <summary>
		/// Runs once for each OnTradeStatus event. The whole body sits in one try, so any exception
		/// is logged as an error and the remaining steps of that call are skipped, which can leave
		/// the shared dictionaries partly updated. Key formats differ by map: the binding, window,
		/// sub-account and status maps use "broker-investor", while dict_account, dict_conn and
		/// hash_trade_account use "broker,investor". Keep that distinction when adding lookups.
		/// </summary>
		private void TradeAccountAPI_OnTradeStatus(object sender, EventArgs e)
		{
			try
			{
				// The "as" cast gives null when the sender is not an ITradeStatusResult. The first
				// property access on the next line then throws, and the outer catch logs it.
				TCTradeAccountAPILib.ITradeStatusResult Result = sender as TCTradeAccountAPILib.ITradeStatusResult;
				// The raw event goes to both the debug trace and the system log before any
				// branching, so every callback is recorded even when a later step returns early.
				System.Diagnostics.Trace.WriteLine("TradeAccountAPI_OnTradeStatus BrokerID=" + Result.BrokerID + " InventorID=" + Result.InventorID + " Status=" + Result.Status + " " + Result.InventorName);
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Information, this, "[TradeAccountAPI_OnTradeStatus] BrokerID=" + Result.BrokerID + " InventorID=" + Result.InventorID + " Status=" + Result.Status + " " + Result.InventorName);

				// BrokerID may list several brokers joined by commas; "A,B" gives two entries. A
				// single broker gives a one-element array, which selects the single-broker
				// branches below.
				string[] arrBrokerID = Result.BrokerID.Split(',');

				if (Result.Status == 0) //連線關閉. 密碼錯誤嘗試多次也算Logout
				{
					// Exceptions raised while closing these windows are swallowed, so a failing
					// window cannot stop the rest of the status handling.
					try
				{
					// Each listed broker is checked on its own. For a multi-broker event "A,B"
					// with investor 9, the windows keyed "A-9" and "B-9" are both closed.
					foreach (string broker_id in arrBrokerID)
					{
						string key = broker_id + "-" + Result.InventorID;
						if(MainContent.dict_changePwd_win.ContainsKey(key))
						{
							// The entry is removed right after Close, so dict_changePwd_win does
							// not keep a closed window under that key.
							MainContent.dict_changePwd_win[key].Close();
							MainContent.dict_changePwd_win.Remove(key);
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] close first need change password window broker_acc=" + key);
						}
					}
				}catch(Exception){}
				}
				
				if (Result.Status == 0) //連線關閉. 密碼錯誤嘗試多次也算Logout
				{
					try
				{
						// ToList iterates over a snapshot, so changes made to
						// list_all_dialogWindow while dialogs close do not break the enumeration.
						foreach (Window diag in DialogWindow.list_all_dialogWindow.ToList())
					{
						DialogWindow diagWin = diag as DialogWindow;
						if (diagWin != null)
						{
							// Only dialogs that have been loaded are closed. Dialogs that were
							// created but not yet loaded are left as they are.
							if (diag != null && diag.IsLoaded)
							{
								// Only dialogs whose m_type is 100, 101 or 102 are considered.
								// Dialogs of any other type stay open.
								if (diagWin.m_type == 100 || diagWin.m_type == 101 || diagWin.m_type == 102)
								{
									// This match compares against the full, unsplit BrokerID. For
									// "A,B" with investor 9, a dialog whose broker_acc is "A,B-9"
									// matches, but one whose broker_acc is "A-9" does not.
									if (diagWin.broker_acc == Result.BrokerID + "-" + Result.InventorID)
									{
										diagWin.Close();
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] close TRADE.SMCert window broker_acc=" + Result.BrokerID + "-" + Result.InventorID);
									}
								}
							}
						}
					}
				}catch(Exception){}
				}
				
				// The binding bookkeeping follows. When the account is tracked in
				// dict_binding_account_status, a status change is reported through the
				// BindingTradeAccountResult command. With several brokers, each one is checked
				// under its own "broker-investor" key.
				if (arrBrokerID.Length > 1) //多券商帳號
				{
					// Status 2 ends the binding wait. Each matching key is removed, and one
					// BindingTradeAccountResult message is sent per matched broker, so "A,B" with
					// both keys tracked sends two messages.
					if (Result.Status == 2)
					{
						foreach (string broker_id in arrBrokerID)
						{
							if (TradeAccount.dict_binding_account_status.ContainsKey(broker_id + "-" + Result.InventorID) == true)
							{
								TradeAccount.dict_binding_account_status.Remove(broker_id + "-" + Result.InventorID);
								// The message carries the status code, so receivers can tell
								// success from failure without reading the binding map.
								I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, Result.Status, "BindingTradeAccountResult");
							}
						}
					}
					else
					{
						// have_binding records whether any broker in the list was tracked. If one
						// was, the method returns after the binding bookkeeping and skips every
						// list and dictionary update further down.
						bool have_binding = false;
						foreach (string broker_id in arrBrokerID)
						{
							if (TradeAccount.dict_binding_account_status.ContainsKey(broker_id + "-" + Result.InventorID) == true)
							{
								have_binding = true;
								// Only a change is reported. A stored 1 followed by another 1
								// sends nothing, while a stored 1 followed by 0 sends one message.
								if (TradeAccount.dict_binding_account_status[broker_id + "-" + Result.InventorID] != Result.Status) //狀態變化才回應出來
								{
									TradeAccount.dict_binding_account_status[broker_id + "-" + Result.InventorID] = Result.Status;
									I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, Result.Status, "BindingTradeAccountResult");
								}
								
								// Status 0 drops the key after the message is sent, so a later
								// event for the same account is no longer handled as a binding.
								if (Result.Status == 0)
									TradeAccount.dict_binding_account_status.Remove(broker_id + "-" + Result.InventorID);
							}

						}

						if (have_binding)
							return;

					
						// This block is reached only when no broker was tracked for binding. On
						// status 0, the cached sub-account lists for each broker are replaced by
						// empty lists.
						if (Result.Status == 0)
						{
							foreach (string broker_id in arrBrokerID)
							{
								// Cast<string> turns the non-generic key collection into strings.
								// ToList takes a copy, so writing into hash_trade_account inside
								// the loop does not disturb the enumeration.
								foreach (string key in TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
								{
									// Keys here join broker and investor with a comma, as in
									// "A,9", unlike the hyphenated window and binding keys above.
									if (key == broker_id + "," + Result.InventorID)
									{
										List<string> sub_accounts = new List<string>();
										TradeAccount.hash_trade_account[key] = sub_accounts;

										if (sub_accounts.Count > 0)
											I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, null, "UpdateBrokerName");
									}
								}
								// hash_trade_account2 keys also carry the investor name, as in
								// "A,9,Name". A match therefore needs InventorName to equal the
								// name that was stored when the entry was written.
								foreach (string key in TradeAccount.hash_trade_account2.Keys.Cast<string>().ToList())
								{
									if (key == broker_id + "," + Result.InventorID + "," + Result.InventorName)
									{
										List<string> sub_accounts = new List<string>();
										TradeAccount.hash_trade_account2[key] = sub_accounts;
									}
								}
							}
							
							// Each broker gets its own try. An exception while closing one
							// broker's authentication windows is logged, and the next broker is
							// still processed.
							foreach (string broker_id in arrBrokerID)
							{
								try
								{
									// dict_win keys use "broker-investor". The ToList snapshot
									// keeps the loop valid if closing a window changes dict_win.
									foreach (string key in AuthenticationTwoStepWindow.dict_win.Keys.ToList())
									{
										if (key == broker_id + "-" + Result.InventorID)
										{
											AuthenticationTwoStepWindow.dict_win[key].Close();
										}
									}
									
									foreach (string key in AuthenticationWindow.dict_win.Keys.ToList())
									{
										if (key == broker_id + "-" + Result.InventorID)
										{
											AuthenticationWindow.dict_win[key].Close();
										}
									}
								}
								catch (Exception ex)
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}
						}
					}
				}
				else
				{
					// The single-broker case repeats the multi-broker binding logic with one key,
					// such as "A-9".
					if (Result.Status == 2)
					{
						if (TradeAccount.dict_binding_account_status.ContainsKey(Result.BrokerID + "-" + Result.InventorID) == true)
						{
							TradeAccount.dict_binding_account_status.Remove(Result.BrokerID + "-" + Result.InventorID);
							// One message is sent for the single tracked key, and the key is
							// removed before that message goes out.
							I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, Result.Status, "BindingTradeAccountResult");
						}
					}
					else
					{
						bool have_binding = false;
						if (TradeAccount.dict_binding_account_status.ContainsKey(Result.BrokerID + "-" + Result.InventorID) == true)
						{
							have_binding = true;
							// As in the multi-broker branch, a repeated status sends nothing, and
							// status 0 clears the tracking entry after any message.
							if (TradeAccount.dict_binding_account_status[Result.BrokerID + "-" + Result.InventorID] != Result.Status) //狀態變化才回應出來
							{
								TradeAccount.dict_binding_account_status[Result.BrokerID + "-" + Result.InventorID] = Result.Status;
								I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, Result.Status, "BindingTradeAccountResult");
							}
							
							if (Result.Status == 0)
								TradeAccount.dict_binding_account_status.Remove(Result.BrokerID + "-" + Result.InventorID);
						}

						// Returns when the account was a binding target, so binding events never
						// create or move list rows.
						if (have_binding == true)
							return;
					}
					
					// On status 0, both the two-step and the one-step authentication windows for
					// "broker-investor" are closed. A failure is logged, not rethrown, so handling
					// continues.
					if(Result.Status == 0)
					{
						try
						{
							foreach (string key in AuthenticationTwoStepWindow.dict_win.Keys.ToList())
							{
								if (key == Result.BrokerID + "-" + Result.InventorID)
								{
									AuthenticationTwoStepWindow.dict_win[key].Close();
								}
							}
							
							foreach (string key in AuthenticationWindow.dict_win.Keys.ToList())
							{
								if (key == Result.BrokerID + "-" + Result.InventorID)
								{
									AuthenticationWindow.dict_win[key].Close();
								}
							}
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}
				}
				
				// Accounts queued in ConnectionWindow.dict_delete_broker_account are deleted as
				// soon as they report any status, and the handler then returns, so they never
				// reach the account lists. The broker test is a substring check on the BrokerID
				// string, while the investor test is exact; key "A" matches BrokerID "A,B".
				// Because the map is keyed by broker ID, it can hold at most one queued account
				// per broker.
				foreach (string brokerid in ConnectionWindow.dict_delete_broker_account.Keys)
				{
					string acc = ConnectionWindow.dict_delete_broker_account[brokerid];
					if (Result.BrokerID.Contains(brokerid) && Result.InventorID == acc)
					{
						MainContent.connWin.DeleteAccount(brokerid, acc);
						// When Common.IsTW is set, the investor ID is masked with Util.MaskID
						// before logging. The same masked and unmasked pair of log calls repeats
						// for every log line below that carries an ID.
						if(Common.IsTW)
						{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 重複綁定帳號，不要顯示到列表中 BrokerID=" + brokerid + " InventorID=" + TCoreAPI.Util.MaskID(acc));
						}else{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 重複綁定帳號，不要顯示到列表中 BrokerID=" + brokerid + " InventorID=" + acc);
						}
						// Returns on the first match, so at most one queued deletion is handled
						// per event.
						return;
					}
				}
				
				//判斷如果是未知的 status不有插入也不必刪除
                if (Result.Status == -1)
                {
                    // Status -1 never adds rows. It removes the matching row from whichever view
                    // is active and then returns. A MainWindowPostfix of "4" selects the grid view
                    // backed by connDatas and connDatas_login, and any other value uses the two
                    // stack panels.
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        //JALRELOR 帳號連線需要update表格
                        foreach (ConnectionData cd in ConnectionWindow.connDatas.Cast<ConnectionData>().ToList())
                        {
                            // The broker test is a substring check against BrokerID, and the loop
                            // breaks after the first hit, so at most one row is removed from each
                            // collection.
                            if (Result.BrokerID.Contains(cd.BrokerID) && Result.InventorID == cd.InventorID)
                            {
                                ConnectionWindow.connDatas.Remove(cd);
                                break;
                            }
                        }
                        
                        foreach (ConnectionData cd in ConnectionWindow.connDatas_login.Cast<ConnectionData>().ToList())
                        {
                            if (Result.BrokerID.Contains(cd.BrokerID) && Result.InventorID == cd.InventorID)
                            {
                                ConnectionWindow.connDatas_login.Remove(cd);
                                break;
                            }
                        }

                        // UpdateDataGridHeight is called after both removals, so the grid layout
                        // follows the new row counts.
                        ConnectionWindow.self.UpdateDataGridHeight();
                    }
                    else
                    {
                        // Cast<AccountListItem> requires every child of both panels to be an
                        // AccountListItem. A child of any other type throws InvalidCastException,
                        // which the outer handler catches. Further down, status 2 places items in
                        // stackPanel1, and statuses 0 and 1 place them in stackPanel2.
                        foreach (AccountListItem acc in this.stackPanel1.Children.Cast<AccountListItem>().ToList())
                        {
                            if (Result.BrokerID.Contains(acc.brokerID) && Result.InventorID == acc.account)
                            {
                                this.stackPanel1.Children.Remove(acc);
                                break;
                            }
                        }
                        foreach (AccountListItem acc in this.stackPanel2.Children.Cast<AccountListItem>().ToList())
                        {
                            if (Result.BrokerID.Contains(acc.brokerID) && Result.InventorID == acc.account)
                            {
                                this.stackPanel2.Children.Remove(acc);
                                break;
                            }
                        }
                    }
                    return;
                }

                // From here on, the event updates or creates the account row. accListItem and
                // connData start as null, and connData stays null unless MainWindowPostfix is "4".
                AccountListItem accListItem = null;
                ConnectionData connData = null;
				// This branch handles an existing account, whose exact BrokerID string and
				// investor are already registered. After a multi-broker event has been stored, the
				// key is the joined form, such as "A,B,9".
				if (TradeAccount.dict_account.ContainsKey(Result.BrokerID + "," + Result.InventorID))
				{
					accListItem = TradeAccount.dict_account[Result.BrokerID + "," + Result.InventorID];
					// brokerID is reassigned from the event, so the stored item follows the latest
					// broker list.
					accListItem.brokerID = Result.BrokerID;

					if (MainContent.MainWindowPostfix == "4")
					{
						// dict_conn is read without a ContainsKey check. Under postfix "4" it must
						// hold the same key as dict_account; a missing entry throws
						// KeyNotFoundException and ends the handler.
						connData = TradeAccount.dict_conn[Result.BrokerID + "," + Result.InventorID];
						connData.BrokerID = Result.BrokerID;
						// When the need_clear_select_brokerid field is set, the selected broker is
						// cleared, so the per-broker calls below fall back to the first broker in
						// BrokerID.
						if (need_clear_select_brokerid == true)
						{
							connData.SelectBrokerID = "";
						}
					}
					
					// The adapter name in dict_broker_adapter decides whether the account can be
					// deleted. An adapter that starts with the checked prefix records the
					// account's broker as MainContent.sim_broker and makes the account
					// non-deletable.
					if (TradeAccount.dict_broker_adapter.ContainsKey(accListItem.brokerID) && TradeAccount.dict_broker_adapter[accListItem.brokerID].StartsWith("AlgoTradeSIM"))
					{
						MainContent.sim_broker = accListItem.brokerID;
						// The member API query passes the broker with fixed function and request
						// codes. It runs only when permission queries are allowed, QueryAddress is
						// still empty and a broker was recorded.
						if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
						{
							TCMemberLoginAPILib.MemberLoginAPI memberAPI = MainContent.memberAPI;
							int iFunction = 2;
							int iRequestID = 0;
							string strParameter = MainContent.sim_broker;
							object objResult = "";
							memberAPI.DoSomething(iFunction, iRequestID, strParameter, ref objResult);
							System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
						}
						
						accListItem.canDelete = false; //正式環境 AlgoTradeSIM，只能登出，不能刪除
						if (MainContent.MainWindowPostfix == "4")
						{
							connData.CanDelete = false; //正式環境 AlgoTradeSIM，只能登出，不能刪除
						}
					}
					else
					{
						// Accounts are deletable by default. Under postfix "4", an account is
						// locked when its broker group equals the ConnectType1 app property and
						// its investor is the logged-in user. For example, group "G" with login
						// "9" and connData "G"/"9" sets canDelete to false on both objects.
						accListItem.canDelete = true;
						if (MainContent.MainWindowPostfix == "4")
						{
							//預設券商只能登出，不能刪除
							if ((I4Framework.Func.GetAppCommonProperty("ConnectType1", "")).ToString() == connData.BrokerGroup && MainContent.login_id == connData.InventorID)
							{
								//連登券商的登入券商-不能登出
								connData.CanDelete = false;
								accListItem.canDelete = false;
							}
							else
							{
								connData.CanDelete = true;
							}
						}
					}
					
					// Builds the display broker text. Each ID is replaced by its name from
					// dict_broker_name when one is known and kept as-is otherwise, and the results
					// are joined with commas. For "A,B" where only A is named "Alpha", the result
					// is "Alpha,B".
					string whichBrokerID = "";
					for(int i = 0; i < arrBrokerID.Length; ++i)
					{
						if (TradeAccount.dict_broker_name.ContainsKey(arrBrokerID[i]) == true)
						{
							if (whichBrokerID.Length > 0)
								whichBrokerID = whichBrokerID + ",";
							whichBrokerID = whichBrokerID + TradeAccount.dict_broker_name[arrBrokerID[i]];
						}
						else
						{
							if (whichBrokerID.Length > 0)
								whichBrokerID += ",";
							whichBrokerID = whichBrokerID + arrBrokerID[i];
						}
					}

					accListItem.brokerName = whichBrokerID;

					if (MainContent.MainWindowPostfix == "4")
					{
						// The grid row's name comes from GetDisplayBrokerName rather than from the
						// comma-joined text built above, which only the list item and the detail
						// page use.
						connData.BrokerName = this.GetDisplayBrokerName(connData);
					}

					if (MainContent.MainWindowPostfix == "4")
					{
						// Status is set first. sBrokerID then picks one broker for the per-broker
						// API calls: the selected broker if set, otherwise the first listed one,
						// so "A,B" gives "A".
						connData.Status = Result.Status;
						
						string sBrokerID = connData.SelectBrokerID;
		    			if (String.IsNullOrEmpty(sBrokerID))
						{
							sBrokerID = connData.BrokerID.Split(',')[0];
		    			}
						// The auto-login flag and the account status are read from the API again
						// on each event, so the grid shows the values the API currently reports.
						connData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
						if(Common.IsTW)
						{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 2 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + connData.AutoLogin);
						}else{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 2 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + connData.AutoLogin);
						}
						connData.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(sBrokerID, connData.InventorID);
						if(Common.IsTW)
						{							
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 2 AccountStatus=" + connData.AccountStatus + " BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID));
						}else{
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 2 AccountStatus=" + connData.AccountStatus + " BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID);
						}
						// A row is inserted only when it is in neither collection. A row already
						// present keeps its collection after a status change, and only its Status
						// property changes. New rows with status 1 or 2 go to connDatas_login, and
						// all other statuses go to connDatas.
						if ((ConnectionWindow.connDatas_login.Contains(connData) == false) && (ConnectionWindow.connDatas.Contains(connData) == false))
						{
							if (Result.Status == 1 || Result.Status == 2)
							{
								if (ConnectionWindow.connDatas_login.Contains(connData) == false)
									ConnectionWindow.connDatas_login.Add(connData);
							}
							else
							{
								if (ConnectionWindow.connDatas.Contains(connData) == false)
									ConnectionWindow.connDatas.Add(connData);
							}
						}
						// The height refresh runs on every event in this branch, whether or not a
						// row was inserted.
						ConnectionWindow.self.UpdateDataGridHeight();//连线状态同步更新

						// AutoCheckSettlement reflects whether "broker-investor" appears in
						// list_autoCheckSettlement_account. The key uses the full BrokerID, so a
						// joined list is looked up as "A,B-9".
						if (MainContent.list_autoCheckSettlement_account.Contains(connData.BrokerID + "-" + connData.InventorID))
							connData.AutoCheckSettlement = 1;
						else
							connData.AutoCheckSettlement = 0;

						//連登系統 登入的券商也要自動連線
						if((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Result.Status == 2)
						{
							// When the system name starts with the checked prefix, or version_type
							// matches, a status-2 event forces this account's auto-login to 1.
							// SetAutoLogin is called only when the value read back is not already
							// 1.
							int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
							if(Common.IsTW)
							{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 3 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + iAutoLogin);
							}else{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 3 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + iAutoLogin);
							}
							if(iAutoLogin != 1)
							{
								MainContent.TradeAccountAPI.SetAutoLogin(sBrokerID, connData.InventorID, 1);
								if(Common.IsTW)
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + 1);
								}else{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + 1);
								}
							}
						}
					}
					else
					{
						// In the panel view, status 2 moves the item from stackPanel2 into
						// stackPanel1, and status 0 or 1 moves it the other way. Status is
						// assigned before AddToAccountList, so the item carries the new status
						// when it is added. Any other status leaves both panels unchanged.
						accListItem.status = Result.Status;

						if (Result.Status == 2) //连接成功插入正常账户
						{
							if(this.stackPanel2.Children.Contains(accListItem)) //如果已在异常账号中则删除
							{
								this.stackPanel2.Children.Remove(accListItem);
							}
							if (!this.stackPanel1.Children.Contains(accListItem))
							{
								this.AddToAccountList(accListItem);
							}
						}
						else if (Result.Status == 0 || Result.Status == 1) //连接失败插入异常账户
						{
							if (this.stackPanel1.Children.Contains(accListItem)) //如果已在正常账号中则删除
							{
								this.stackPanel1.Children.Remove(accListItem);
							}
							if (!this.stackPanel2.Children.Contains(accListItem))
							{
								this.AddToAccountList(accListItem);
							}
						}
						
						//連登系統 登入的券商也要自動連線
						if((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Result.Status == 2)
						{
							// This view passes the item's whole brokerID string, which may be
							// comma-joined, to the auto-login calls, not a single selected broker.
							int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(accListItem.brokerID, accListItem.account);
							if(Common.IsTW)
							{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 4 GetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + TCoreAPI.Util.MaskID(accListItem.account) + " AutoLogin=" + iAutoLogin);
							}else{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] 4 GetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + accListItem.account + " AutoLogin=" + iAutoLogin);
							}
							if(iAutoLogin != 1)
							{
								MainContent.TradeAccountAPI.SetAutoLogin(accListItem.brokerID, accListItem.account, 1);
								if(Common.IsTW)
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + TCoreAPI.Util.MaskID(accListItem.account) + " AutoLogin=" + 1);
								}else{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] SetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + accListItem.account + " AutoLogin=" + 1);
								}
							}
						}
					}

					// The sub-account sync follows. GetAccount with index -1 and a null item gives
					// the count used as the loop bound. Each index from 0 to count-1 then fills
					// the same reused tcAccountItem. A count of 0 leaves every list below empty.
					TCTradeAccountAPILib.AccountItem tcAccountItem = Common.Get_TCTradeAccountAPILib_AccountItem();

					int iAccountCount = MainContent.TradeAccountAPI.GetAccount(Result.BrokerID, Result.InventorID, -1, null);
					List<string> sub_accounts = new List<string>();

					List<string> sub_account_brokerID_list = new List<string>();
					
					bool need_query_trade_password = false;
					for (int ii = 0; ii < iAccountCount; ii++)
					{
						MainContent.TradeAccountAPI.GetAccount(Result.BrokerID, Result.InventorID, ii, tcAccountItem);
						
						// dict_account_inventorID maps each sub-account number back to its
						// investor. If a sub-account number appears under two investors, the later
						// event's mapping is kept.
						TradeAccount.dict_account_inventorID[tcAccountItem.Account] = Result.InventorID;

						// BrokerType is overwritten for each sub-account, so the last
						// sub-account's type is the one kept.
						accListItem.BrokerType = tcAccountItem.BrokerType;
						
						string _sLevel = tcAccountItem.GetItemData("Level"); //有些證券商有
						
						// Each entry is a comma-joined record in the order account, name, type,
						// status, broker, for example "123,Name,F,2,A". Readers split it back in
						// that same order.
						sub_accounts.Add(string.Format(@"{0},{1},{2},{3},{4}", tcAccountItem.Account, tcAccountItem.AccountName, tcAccountItem.AccountType, tcAccountItem.Status, tcAccountItem.BrokerID));
						// The order exchange is stored under "broker-account" using the
						// sub-account's own BrokerID, not the event's joined list.
						TradeAccount.dict_orderExchange[tcAccountItem.BrokerID + "-" + tcAccountItem.Account] = tcAccountItem.OrderExchange;
						
						string _sAccount = tcAccountItem.Account;
						if(Common.IsTW)
						{
							_sAccount = TCoreAPI.Util.MaskID(tcAccountItem.Account);
						}

						// I4_UpdateAccountID is broadcast with the unmasked account number.
						// Masking applies only to the log line that follows.
						I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, tcAccountItem.Account, "I4_UpdateAccountID");
						I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "Account=" + _sAccount + " AccountName=" + tcAccountItem.AccountName + " AccountType=" + tcAccountItem.AccountType + " Status=" + tcAccountItem.Status + " BrokerID=" + tcAccountItem.BrokerID + " BrokerType=" + tcAccountItem.BrokerType + " Level=" + _sLevel });

						// The query depends on each sub-account's own status, not on the event
						// status. When QuoteAPI is null, it is skipped with a debug log.
						if (tcAccountItem.Status == 2) //登入成功再自动查询
						{
							if(MainContent.QuoteAPI != null)
							{
							this.DoGeneralQueryAfterTradeAccountLogined(tcAccountItem.BrokerID, tcAccountItem.Account);
							}
							else
							{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery");
							}
						}

						//TORTEZO EOS 的交易密碼
						if (I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "",false).StartsWith("TORTEZO") == true)
						{
							// For the system name checked from global data, only the first
							// sub-account of a status-2 event is examined, because
							// need_query_trade_password flips to true on that first pass. If
							// NeedTradePassword is "1" and GetTradePassword leaves TradePassword
							// empty, the prompt window opens for that sub-account.
							if (Result.Status == 2 && need_query_trade_password == false)
							{
								need_query_trade_password = true;
								MainContent.NeedTradePassword = tcAccountItem.GetItemData("NeedTradePassword");
								if (MainContent.NeedTradePassword == "1")
								{
									MainContent.GetTradePassword();
									if (MainContent.TradePassword == "")
									{
										// In this branch the pending broker-account is recorded
										// only when the prompt is shown. The new-item branch below
										// records it whenever a password is needed.
										MainContent.NeedTradePassword_BrokerAcc = tcAccountItem.BrokerID + "-" + tcAccountItem.Account;
										MainContent.ShowTradePasswordWindow(tcAccountItem.BrokerID + "-" + tcAccountItem.Account, false, false);
									}
								}
							}
						}
						
						if (MainContent.MainWindowPostfix == "4")
						{
							connData.BrokerType = tcAccountItem.BrokerType; //连登系统连线后劵商类型先赋值 否则 SmartPool 不能点加入账号 双击也不会显示账户明细
							
							// AccountType collects distinct types by string concatenation, so "F"
							// then "S" gives "FS". Contains is a substring test, so a type already
							// found inside the string is not appended again.
							if (connData.AccountType.Contains(tcAccountItem.AccountType) == false)
								connData.AccountType = connData.AccountType + tcAccountItem.AccountType;
							// Level is overwritten only by non-empty values, so a sub-account
							// without a level keeps the previous Level.
							if (_sLevel != "")
								connData.Level = _sLevel;
						}
						
						sub_account_brokerID_list.Add(tcAccountItem.BrokerID + "-" + tcAccountItem.Account);

						// The broker group is cached for each sub-account broker.
						// dict_subBrokerAcc_status is keyed by group and investor, so when several
						// sub-accounts share a group, the last one's status is stored.
						string _sBrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(tcAccountItem.BrokerID);
						TradeAccount.dict_broker_group[tcAccountItem.BrokerID] = _sBrokerGroup;
						TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup + "-" + Result.InventorID] = tcAccountItem.Status;
						
						// Display names are written once per "group-account", and later events
						// keep the first name. A newly named account that appears in
						// list_tradeAlertAccount triggers RiskSetting.self.Reload.
						if (TradeAccount.dict_showName.ContainsKey(_sBrokerGroup + "-" + tcAccountItem.Account) == false)
						{
							TradeAccount.dict_showName[_sBrokerGroup + "-" + tcAccountItem.Account] = tcAccountItem.Account + " (" + tcAccountItem.AccountName + ")";
							
							if (TradeAccount.list_tradeAlertAccount.Contains(_sBrokerGroup + "-" + tcAccountItem.Account))
							{
								//manager 风控设定
								RiskSetting.self.Reload();
							}
						}
					}

					// Both caches receive the same list instance, under "broker,investor" and
					// "broker,investor,name", so a change made through one key is visible through
					// the other.
					TradeAccount.hash_trade_account[Result.BrokerID + "," + Result.InventorID] = sub_accounts;
					
					TradeAccount.hash_trade_account2[Result.BrokerID + "," + Result.InventorID + "," + Result.InventorName] = sub_accounts;

					// UpdateBrokerName is broadcast only when at least one sub-account was read.
					if (sub_accounts.Count > 0)
						I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, null, "UpdateBrokerName");

					// dict_brokerAcc_subAcc is replaced only when sub-accounts exist. An empty
					// fetch keeps the previous list.
					if (sub_account_brokerID_list.Count > 0)
						TradeAccount.dict_brokerAcc_subAcc[Result.BrokerID + "-" + Result.InventorID] = sub_account_brokerID_list;
					else
					{
						// With no sub-accounts on a status-0 event, each broker's group is still
						// marked 0 for this investor. For "A,B", the group entries from
						// GetBrokerGroup("A") and from GetBrokerGroup("B") are both set to 0.
						if (Result.Status == 0) //如果是连线失败就不会收到OnTradeAccount 可能没有iAccountCount=0
						{
							if (arrBrokerID.Length > 1)
							{
								foreach(string bid in arrBrokerID)
								{
									string _sBrokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(bid);
									TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup2 + "-" + Result.InventorID] = 0;
								}
							}
							else
							{
								string _sBrokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(Result.BrokerID);
								TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup2 + "-" + Result.InventorID] = 0;
							}
						}
					}

					// The open detail page is refreshed only when it shows this same item,
					// compared by reference.
					if(AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accListItem) //刷新账户明细
					{
						AccountInfoPage.self.status = Result.Status;
						AccountInfoPage.self.brokerID = Result.BrokerID;
						AccountInfoPage.self.brokerName = whichBrokerID;
						// tcAccountItem still holds the last fetched sub-account, so BrokerType
						// comes from it. With no sub-accounts, it is whatever the fresh item from
						// Get_TCTradeAccountAPILib_AccountItem holds.
						AccountInfoPage.self.BrokerType = tcAccountItem.BrokerType;
						AccountInfoPage.self.UpdateAccountInfo(false);
					}
				}
				else
				{
					//-----多券商
					//儀錶板-客戶資料-該客戶有綁定多家券商，不該連線大的帳號，只能連線個別券商的帳號 [2019-01-15 2959]
					if (arrBrokerID.Length > 1)
					{
						// The joined key is unknown here. For a multi-broker event, the first
						// broker already registered on its own supplies the existing item, which
						// is then stored under the joined key and under every other listed broker.
						// For example, with "A,9" registered and event "A,B", dict_account gains
						// "A,B,9" and "B,9", both pointing to the same item.
						for (int jj = 0; jj < arrBrokerID.Length; jj++)
						{
							if (TradeAccount.dict_account.ContainsKey(arrBrokerID[jj] + "," + Result.InventorID))
							{
								accListItem = TradeAccount.dict_account[arrBrokerID[jj] + "," + Result.InventorID];
								TradeAccount.dict_account[Result.BrokerID + "," + Result.InventorID] = accListItem;

								if (MainContent.MainWindowPostfix == "4")
								{
									// As in the existing-account branch, dict_conn must hold the
									// same broker key. dict_conn also gets a "group,investor"
									// alias when BrokerGroup is non-empty.
									connData = TradeAccount.dict_conn[arrBrokerID[jj] + "," + Result.InventorID];
									TradeAccount.dict_conn[Result.BrokerID + "," + Result.InventorID] = connData;
									if (!string.IsNullOrEmpty(connData.BrokerGroup)) {
										TradeAccount.dict_conn[connData.BrokerGroup + "," + connData.InventorID] = connData;
									}
									if (need_clear_select_brokerid == true)
									{
										connData.SelectBrokerID = "";
									}
								}

								for (int k = 0; k < arrBrokerID.Length; k++)
								{
									if (!TradeAccount.dict_account.ContainsKey(arrBrokerID[k] + "," + Result.InventorID))
									{
										TradeAccount.dict_account[arrBrokerID[k] + "," + Result.InventorID] = accListItem;
										if (MainContent.MainWindowPostfix == "4")
										{
											TradeAccount.dict_conn[arrBrokerID[k] + "," + Result.InventorID] = connData;
											if (!string.IsNullOrEmpty(connData.BrokerGroup)) {
												TradeAccount.dict_conn[connData.BrokerGroup + "," + connData.InventorID] = connData;
											}
										}
									}
								}
								// Stops at the first registered broker, so exactly one existing
								// item is reused.
								break;
							}
						}
					}
					
					// This is the same display-name join as in the existing-account branch. The
					// same ID list gives the same text.
					string whichBrokerID = "";
					for(int i = 0; i < arrBrokerID.Length; ++i)
					{
						if (TradeAccount.dict_broker_name.ContainsKey(arrBrokerID[i]) == true)
						{
							if (whichBrokerID.Length > 0)
								whichBrokerID = whichBrokerID + ",";
							whichBrokerID = whichBrokerID + TradeAccount.dict_broker_name[arrBrokerID[i]];
						}
						else
						{
							if (whichBrokerID.Length > 0)
								whichBrokerID += ",";
							whichBrokerID = whichBrokerID + arrBrokerID[i];
						}
					}

					// A null item here means no listed broker was registered. A new item is built
					// from the event, and under postfix "4" a new ConnectionData is built as well.
					if (accListItem == null)
					{
						accListItem = new AccountListItem();
						accListItem.brokerID = Result.BrokerID;
						accListItem.brokerName = whichBrokerID;
						accListItem.account = Result.InventorID;
						accListItem.accountName = Result.InventorName;
						if (MainContent.MainWindowPostfix == "4")
						{
							connData = new ConnectionData(Result.BrokerID, Result.InventorID, Result.InventorName, Result.Status);
							#region 状态栏 LightStatus

							try
						{
							// Scans status-info keys that start with TradeErrorList. Each key is
							// split on '|' into "broker:account" pairs; a segment without ':' is
							// skipped. The key "TradeErrorList|A:9" yields broker "A" and account
							// "9".
							foreach(string key in MainContent.dict_statusInfo.Keys.ToList())
							{
								if(!key.StartsWith("TradeErrorList"))continue;
								
								foreach(string onemsg in key.Split('|'))
								{
									if(!onemsg.Contains(":"))continue;
									
									// 20:01
									string[] arrMsg = onemsg.Split(':');
									//? 20
									string broker = arrMsg[0];
									//? 01
									string account = arrMsg[1];
									
									string broker_group = MainContent.TradeAccountAPI.GetBrokerGroup(connData.SelectBrokerID);
									
									// A pair matches on either the selected broker ID itself or
									// that broker's group, together with an exact investor match,
									// and the match sets LightStatus to 0.
									if(connData.SelectBrokerID == broker || broker_group == broker)
									{
										//(Information, Warning, Error)  对应颜色 (绿色, 黄色, 红色)
										
										if(connData.InventorID == account)
										{
											//灯黄色
											connData.LightStatus = 0;
											// break ends only the pair loop for the current key.
											// The remaining TradeErrorList keys are still scanned.
											break;
										}
									}
								}
							}
						}catch(Exception ex)
						{
							// An error while scanning is logged, and setup of the new row
							// continues.
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
							#endregion
							#region JALRELOR 自动登陆 未确定
                            {
                                // New rows choose their per-broker ID the same way as existing
                                // ones: the selected broker if set, otherwise the first listed
                                // broker.
                                string sBrokerID = connData.SelectBrokerID;
                                if (String.IsNullOrEmpty(sBrokerID))
                                {
                                    sBrokerID = connData.BrokerID.Split(',')[0];
                                }
                                // When either the communication password or the dynamic password
                                // setting is "1", auto-login is forced to 0 for this account
                                // before the flag is read back.
                                if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1") //有启动通讯密码 or 动态口令
                                {
                                    MainContent.TradeAccountAPI.SetAutoLogin(sBrokerID, connData.InventorID, 0);
                                    if (Common.IsTW)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "需要 通訊密碼 動態口令 SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + 0 + " (because of EnableCommunicationPassword=" + Common.EnableCommunicationPassword + " EnableDynamicPassword=" + Common.EnableDynamicPassword + ")");
                                    }
                                    else
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "需要 通訊密碼 動態口令 SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + 0 + " (because of EnableCommunicationPassword=" + Common.EnableCommunicationPassword + " EnableDynamicPassword=" + Common.EnableDynamicPassword + ")");
                                    }
                                    connData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
                                }
                                connData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
                                if (Common.IsTW)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "5 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + connData.AutoLogin);
                                }
                                else
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "5 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + connData.AutoLogin);
                                }
                                // Same AutoCheckSettlement rule as for existing rows: membership
                                // of "broker-investor" with the full BrokerID.
                                if (MainContent.list_autoCheckSettlement_account.Contains(connData.BrokerID + "-" + connData.InventorID))
                                    connData.AutoCheckSettlement = 1;
                                else
                                    connData.AutoCheckSettlement = 0;
                                connData.BrokerName = this.GetDisplayBrokerName(connData);
                                connData.AccountStatus = MainContent.TradeAccountAPI.GetAccountStatus(sBrokerID, connData.InventorID);
                                if (Common.IsTW)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "1 AccountStatus=" + connData.AccountStatus + " BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID));
                                }
                                else
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "1 AccountStatus=" + connData.AccountStatus + " BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID);
                                }
                                // UpdateAutoExtend runs after the new row's name, auto-login and
                                // account status are filled in.
                                this.UpdateAutoExtend(connData);
                            }
							#endregion
						}

						// The same deletability rules as for an existing item are now applied to
						// the new item.
						if (TradeAccount.dict_broker_adapter.ContainsKey(accListItem.brokerID) && TradeAccount.dict_broker_adapter[accListItem.brokerID].StartsWith("AlgoTradeSIM"))
						{
							MainContent.sim_broker = accListItem.brokerID;
							if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
							{
								TCMemberLoginAPILib.MemberLoginAPI memberAPI = MainContent.memberAPI;
								int iFunction = 2;
								int iRequestID = 0;
								string strParameter = MainContent.sim_broker;
								object objResult = "";
								memberAPI.DoSomething(iFunction, iRequestID, strParameter, ref objResult);
								System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
							}
							
							accListItem.canDelete = false; //正式環境 AlgoTradeSIM，只能登出，不能刪除
							if (MainContent.MainWindowPostfix == "4")
							{
								connData.CanDelete = false; //正式環境 AlgoTradeSIM，只能登出，不能刪除
							}
						}
						else
						{
							accListItem.canDelete = true;
							if (MainContent.MainWindowPostfix == "4")
							{
								//預設券商只能登出，不能刪除
								if ((I4Framework.Func.GetAppCommonProperty("ConnectType1", "")).ToString() == connData.BrokerGroup && MainContent.login_id == connData.InventorID)
								{
									//連登券商的登入券商-不能登出
									connData.CanDelete = false;
									accListItem.canDelete = false;
								}
								else
								{
									connData.CanDelete = true;
								}
							}
						}
						
						if (MainContent.MainWindowPostfix == "4")
						{
							// The new row gets its status, and the per-broker ID is chosen again
							// with the same fallback before auto-login is read.
							connData.Status = Result.Status;
							
							string sBrokerID = connData.SelectBrokerID;
		    				if (String.IsNullOrEmpty(sBrokerID))
							{
								sBrokerID = connData.BrokerID.Split(',')[0];
		    				}
							connData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
							if(Common.IsTW)
							{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "6 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + connData.AutoLogin);
							}else{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "6 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + connData.AutoLogin);
							}
							// Insertion follows the same rule: statuses 1 and 2 go to
							// connDatas_login, and all others go to connDatas.
							if ((ConnectionWindow.connDatas_login.Contains(connData) == false) && (ConnectionWindow.connDatas.Contains(connData) == false))
							{
								if (Result.Status == 1 || Result.Status == 2)
								{
									if (ConnectionWindow.connDatas_login.Contains(connData) == false)
										ConnectionWindow.connDatas_login.Add(connData);
									// On this path the grid height is refreshed only after an
									// insert into the login collection.
									ConnectionWindow.self.UpdateDataGridHeight();//连线状态同步更新
								}
								else
								{
									if (ConnectionWindow.connDatas.Contains(connData) == false)
										ConnectionWindow.connDatas.Add(connData);
								}
							}

							//連登系統 登入的券商也要自動連線
							if((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Result.Status == 2)
							{
								int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
								if(Common.IsTW)
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "7 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + iAutoLogin);
								}else{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "7 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + iAutoLogin);
								}
								if(iAutoLogin != 1)
								{
									MainContent.TradeAccountAPI.SetAutoLogin(sBrokerID, connData.InventorID, 1);
									if(Common.IsTW)
									{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + 1);
									}else{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + 1);
									}
								}
							}
						}
						else
						{
							// A new panel item is added for status 0, 1 or 2. Any other status
							// keeps it out of both panels, although it is still registered in
							// dict_account below.
							if (Result.Status == 2)
							{
								accListItem.status = Result.Status;
								this.AddToAccountList(accListItem);
							}
							else if (Result.Status == 0 || Result.Status == 1)
							{
								accListItem.status = Result.Status;
								this.AddToAccountList(accListItem);
							}
							
							//連登系統 登入的券商也要自動連線
							if((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Result.Status == 2)
							{
								int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(accListItem.brokerID, accListItem.account);
								if(Common.IsTW)
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "8 GetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + TCoreAPI.Util.MaskID(accListItem.account) + " AutoLogin=" + iAutoLogin);
								}else{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "8 GetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + accListItem.account + " AutoLogin=" + iAutoLogin);
								}
								if(iAutoLogin != 1)
								{
									MainContent.TradeAccountAPI.SetAutoLogin(accListItem.brokerID, accListItem.account, 1);
									if(Common.IsTW)
									{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + TCoreAPI.Util.MaskID(accListItem.account) + " AutoLogin=" + 1);
									}else{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + accListItem.account + " AutoLogin=" + 1);
									}
								}
							}
						}

						// This is the same sub-account sync as for existing accounts, run for the
						// new item.
						TCTradeAccountAPILib.AccountItem tcAccountItem = Common.Get_TCTradeAccountAPILib_AccountItem();

						int iAccountCount = MainContent.TradeAccountAPI.GetAccount(Result.BrokerID, Result.InventorID, -1, null);
						List<string> sub_accounts = new List<string>();

						List<string> sub_account_brokerID_list = new List<string>();

						bool need_query_trade_password = false;
						
						for (int ii = 0; ii < iAccountCount; ii++)
						{
							MainContent.TradeAccountAPI.GetAccount(Result.BrokerID, Result.InventorID, ii, tcAccountItem);
							
							TradeAccount.dict_account_inventorID[tcAccountItem.Account] = Result.InventorID;

							accListItem.BrokerType = tcAccountItem.BrokerType;
							
							string  _sLevel = tcAccountItem.GetItemData("Level"); //有些證券商有
							
							sub_accounts.Add(string.Format(@"{0},{1},{2},{3},{4}", tcAccountItem.Account, tcAccountItem.AccountName, tcAccountItem.AccountType, tcAccountItem.Status, tcAccountItem.BrokerID));
							TradeAccount.dict_orderExchange[tcAccountItem.BrokerID + "-" + tcAccountItem.Account] = tcAccountItem.OrderExchange;
							
							string _sAccount = tcAccountItem.Account;
							
							if(Common.IsTW)
							{
								_sAccount = TCoreAPI.Util.MaskID(tcAccountItem.Account);
							}

							I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, tcAccountItem.Account, "I4_UpdateAccountID");
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "Account=" + _sAccount + " AccountName=" + tcAccountItem.AccountName + " AccountType=" + tcAccountItem.AccountType + " Status=" + tcAccountItem.Status + " BrokerID=" + tcAccountItem.BrokerID + " BrokerType=" + tcAccountItem.BrokerType + " Level=" + _sLevel });

							if (tcAccountItem.Status == 2) //登入成功再自动查询
							{
								if(MainContent.QuoteAPI != null)
								{
								this.DoGeneralQueryAfterTradeAccountLogined(tcAccountItem.BrokerID, tcAccountItem.Account);
								}
								else
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery");
								}
							}

							//TORTEZO EOS 的交易密碼
							if (I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "",false).StartsWith("TORTEZO") == true)
							{
								if (Result.Status == 2 && need_query_trade_password == false)
								{
									need_query_trade_password = true;
									MainContent.NeedTradePassword = tcAccountItem.GetItemData("NeedTradePassword");
									if (MainContent.NeedTradePassword == "1")
									{
										MainContent.GetTradePassword();
										// Here NeedTradePassword_BrokerAcc is set before the
										// empty-password test, so it is recorded even when a
										// stored password exists.
										MainContent.NeedTradePassword_BrokerAcc = tcAccountItem.BrokerID + "-" + tcAccountItem.Account;
										if (MainContent.TradePassword == "")
										{
											MainContent.ShowTradePasswordWindow(tcAccountItem.BrokerID + "-" + tcAccountItem.Account, false, false);
										}
									}
								}
							}
							
							if (MainContent.MainWindowPostfix == "4")
							{
								connData.BrokerType = tcAccountItem.BrokerType;
								if (connData.AccountType.Contains(tcAccountItem.AccountType) == false)
									connData.AccountType = connData.AccountType + tcAccountItem.AccountType;
								if (_sLevel != "")
									connData.Level = _sLevel;
							}
							
							sub_account_brokerID_list.Add(tcAccountItem.BrokerID + "-" + tcAccountItem.Account);

							string _sBrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(tcAccountItem.BrokerID);
							TradeAccount.dict_broker_group[tcAccountItem.BrokerID] = _sBrokerGroup;
							TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup + "-" + Result.InventorID] = tcAccountItem.Status;
							
							if (TradeAccount.dict_showName.ContainsKey(_sBrokerGroup + "-" + tcAccountItem.Account) == false)
							{
								TradeAccount.dict_showName[_sBrokerGroup + "-" + tcAccountItem.Account] = tcAccountItem.Account + " (" + tcAccountItem.AccountName + ")";
								
								if (TradeAccount.list_tradeAlertAccount.Contains(_sBrokerGroup + "-" + tcAccountItem.Account))
								{
									//manager 风控设定
									RiskSetting.self.Reload();
								}
							}
						}

						TradeAccount.hash_trade_account[Result.BrokerID + "," + Result.InventorID] = sub_accounts;
						
						TradeAccount.hash_trade_account2[Result.BrokerID + "," + Result.InventorID + "," + Result.InventorName] = sub_accounts;

						if (sub_accounts.Count > 0)
							I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, null, "UpdateBrokerName");

						if (sub_account_brokerID_list.Count > 0)
							TradeAccount.dict_brokerAcc_subAcc[Result.BrokerID + "-" + Result.InventorID] = sub_account_brokerID_list;
						else
						{
							if (Result.Status == 0) //如果是连线失败就不会收到OnTradeAccount 可能没有iAccountCount=0
							{
								if (arrBrokerID.Length > 1)
								{
									foreach(string bid in arrBrokerID)
									{
										string _sBrokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(bid);
										TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup2 + "-" + Result.InventorID] = 0;
									}
								}
								else
								{
									string _sBrokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(Result.BrokerID);
									TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup2 + "-" + Result.InventorID] = 0;
								}
							}
						}

						// The item is registered only after the sub-account pass. If an earlier
						// step throws, it stays out of dict_account, and the next event builds a
						// fresh item.
						TradeAccount.dict_account[Result.BrokerID + "," + Result.InventorID] = accListItem;

						if (MainContent.MainWindowPostfix == "4")
						{
							// dict_conn receives the joined key and, when BrokerGroup is set, a
							// "group,investor" alias that points to the same row.
							TradeAccount.dict_conn[Result.BrokerID + "," + Result.InventorID] = connData;
							if (!string.IsNullOrEmpty(connData.BrokerGroup)) {
								TradeAccount.dict_conn[connData.BrokerGroup + "," + connData.InventorID] = connData;
							}
						}
					}
					else
					{
						// This item was found through a sibling broker. Its broker list is
						// replaced with the event's, so "A" becomes "A,B", and the grid name is
						// recomputed.
						accListItem.brokerID = Result.BrokerID;
						accListItem.brokerName = whichBrokerID;
						if (MainContent.MainWindowPostfix == "4")
						{
							connData.BrokerID = Result.BrokerID; //BrokerID有变动，需更新
							connData.BrokerName = this.GetDisplayBrokerName(connData);
						}
						if (TradeAccount.dict_broker_adapter.ContainsKey(accListItem.brokerID) && TradeAccount.dict_broker_adapter[accListItem.brokerID].StartsWith("AlgoTradeSIM"))
						{
							MainContent.sim_broker = accListItem.brokerID;
							if (MainContent.canQueryPermission && MainContent.QueryAddress == "" && MainContent.sim_broker != "")
							{
								TCMemberLoginAPILib.MemberLoginAPI memberAPI = MainContent.memberAPI;
								int iFunction = 2;
								int iRequestID = 0;
								string strParameter = MainContent.sim_broker;
								object objResult = "";
								memberAPI.DoSomething(iFunction, iRequestID, strParameter, ref objResult);
								System.Diagnostics.Trace.WriteLine("memberAPI query " + MainContent.sim_broker + " " + DateTime.Now.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
							}
							
							accListItem.canDelete = false; //正式環境 AlgoTradeSIM，只能登出，不能刪除
							if (MainContent.MainWindowPostfix == "4")
							{
								connData.CanDelete = false; //正式環境 AlgoTradeSIM，只能登出，不能刪除
							}
						}
						else
						{
							accListItem.canDelete = true;
							if (MainContent.MainWindowPostfix == "4")
							{
								//預設券商只能登出，不能刪除
								if ((I4Framework.Func.GetAppCommonProperty("ConnectType1", "")).ToString() == connData.BrokerGroup && MainContent.login_id == connData.InventorID)
								{
									//連登券商的登入券商-不能登出
									connData.CanDelete = false;
									accListItem.canDelete = false;
								}
								else
								{
									connData.CanDelete = true;
								}
							}
						}
						
						if (MainContent.MainWindowPostfix == "4")
						{
							connData.Status = Result.Status;
							
							string sBrokerID = connData.SelectBrokerID;
		    				if (String.IsNullOrEmpty(sBrokerID))
							{
								sBrokerID = connData.BrokerID.Split(',')[0];
		    				}
							connData.AutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
							if(Common.IsTW)
							{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "9 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + connData.AutoLogin);
							}else{
								I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "9 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + connData.AutoLogin);
							}
							// The insert rule is unchanged. Rows found through a sibling usually
							// already sit in a collection, so typically only Status is refreshed.
							if ((ConnectionWindow.connDatas_login.Contains(connData) == false) && (ConnectionWindow.connDatas.Contains(connData) == false))
							{
								if (Result.Status == 1 || Result.Status == 2)
								{
									if (ConnectionWindow.connDatas_login.Contains(connData) == false)
										ConnectionWindow.connDatas_login.Add(connData);
									ConnectionWindow.self.UpdateDataGridHeight();//连线状态同步更新
								}
								else
								{
									if (ConnectionWindow.connDatas.Contains(connData) == false)
										ConnectionWindow.connDatas.Add(connData);
								}
							}

							//連登系統 登入的券商也要自動連線
							if((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Result.Status == 2)
							{
								int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(sBrokerID, connData.InventorID);
								if(Common.IsTW)
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "10 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + iAutoLogin);
								}else{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "10 GetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + iAutoLogin);
								}
								if(iAutoLogin != 1)
								{
									MainContent.TradeAccountAPI.SetAutoLogin(sBrokerID, connData.InventorID, 1);
									if(Common.IsTW)
									{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + TCoreAPI.Util.MaskID(connData.InventorID) + " AutoLogin=" + 1);
									}else{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + sBrokerID + " InventorID=" + connData.InventorID + " AutoLogin=" + 1);
									}
								}
							}
						}
						else
						{
							// Only Status is updated here. The item is re-added only when it had
							// to be moved out of the opposite panel, so an item that is in neither
							// panel stays out.
							if (Result.Status == 2) //连接成功插入正常账户
							{
								accListItem.status = Result.Status;
								if (this.stackPanel2.Children.Contains(accListItem)) //如果已在异常账号中则删除
								{
									this.stackPanel2.Children.Remove(accListItem);
									this.AddToAccountList(accListItem);
								}
							}
							else if (Result.Status == 0 || Result.Status == 1) //连接失败插入异常账户
							{
								accListItem.status = Result.Status;
								if (this.stackPanel1.Children.Contains(accListItem)) //如果已在正常账号中则删除
								{
									this.stackPanel1.Children.Remove(accListItem);
									this.AddToAccountList(accListItem);
								}
							}
							
							//連登系統 登入的券商也要自動連線
							if((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR) && Result.Status == 2)
							{
								int iAutoLogin = MainContent.TradeAccountAPI.GetAutoLogin(accListItem.brokerID, accListItem.account);
								if(Common.IsTW)
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "11 GetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + TCoreAPI.Util.MaskID(accListItem.account) + " AutoLogin=" + iAutoLogin);
								}else{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "11 GetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + accListItem.account + " AutoLogin=" + iAutoLogin);
								}
								if(iAutoLogin != 1)
								{
									MainContent.TradeAccountAPI.SetAutoLogin(accListItem.brokerID, accListItem.account, 1);
									if(Common.IsTW)
									{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + TCoreAPI.Util.MaskID(accListItem.account) + " AutoLogin=" + 1);
									}else{
										I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "SetAutoLogin BrokerID=" + accListItem.brokerID + " InventorID=" + accListItem.account + " AutoLogin=" + 1);
									}
								}
							}
						}

						// This sync pass has the same per-sub-account steps but no trade-password
						// check, and it does not re-register the item in dict_account.
						TCTradeAccountAPILib.AccountItem tcAccountItem = Common.Get_TCTradeAccountAPILib_AccountItem();

						int iAccountCount = MainContent.TradeAccountAPI.GetAccount(Result.BrokerID, Result.InventorID, -1, null);
						List<string> sub_accounts = new List<string>();

						List<string> sub_account_brokerID_list = new List<string>();
						
						for (int ii = 0; ii < iAccountCount; ii++)
						{
							MainContent.TradeAccountAPI.GetAccount(Result.BrokerID, Result.InventorID, ii, tcAccountItem);
							
							TradeAccount.dict_account_inventorID[tcAccountItem.Account] = Result.InventorID;

							accListItem.BrokerType = tcAccountItem.BrokerType;
							
							string  _sLevel = tcAccountItem.GetItemData("Level"); //有些證券商有
							
							sub_accounts.Add(string.Format(@"{0},{1},{2},{3},{4}", tcAccountItem.Account, tcAccountItem.AccountName, tcAccountItem.AccountType, tcAccountItem.Status, tcAccountItem.BrokerID));
							TradeAccount.dict_orderExchange[tcAccountItem.BrokerID + "-" + tcAccountItem.Account] = tcAccountItem.OrderExchange;
							
							string _sAccount = tcAccountItem.Account;
							
							if(Common.IsTW)
							{
								_sAccount = TCoreAPI.Util.MaskID(tcAccountItem.Account);
							}

							I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, tcAccountItem.Account, "I4_UpdateAccountID");
							I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "Account=" + _sAccount + " AccountName=" + tcAccountItem.AccountName + " AccountType=" + tcAccountItem.AccountType + " Status=" + tcAccountItem.Status + " BrokerID=" + tcAccountItem.BrokerID + " BrokerType=" + tcAccountItem.BrokerType + " Level=" + _sLevel });

							if (tcAccountItem.Status == 2) //登入成功再自动查询
							{
								if(MainContent.QuoteAPI != null)
								{
								this.DoGeneralQueryAfterTradeAccountLogined(tcAccountItem.BrokerID, tcAccountItem.Account);
								}
								else
								{
									I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[TradeAccountAPI_OnTradeStatus] QuoteAPI is null --> do not do GeneralQuery");
								}
							}
							
							if (MainContent.MainWindowPostfix == "4")
							{
								connData.BrokerType = tcAccountItem.BrokerType;
								if (connData.AccountType.Contains(tcAccountItem.AccountType) == false)
									connData.AccountType = connData.AccountType + tcAccountItem.AccountType;
								if (_sLevel != "")
									connData.Level = _sLevel;
							}

							sub_account_brokerID_list.Add(tcAccountItem.BrokerID + "-" + tcAccountItem.Account);

							string _sBrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(tcAccountItem.BrokerID);
							TradeAccount.dict_broker_group[tcAccountItem.BrokerID] = _sBrokerGroup;
							TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup + "-" + Result.InventorID] = tcAccountItem.Status;
							
							if (TradeAccount.dict_showName.ContainsKey(_sBrokerGroup + "-" + tcAccountItem.Account) == false)
							{
								TradeAccount.dict_showName[_sBrokerGroup + "-" + tcAccountItem.Account] = tcAccountItem.Account + " (" + tcAccountItem.AccountName + ")";
								
								if (TradeAccount.list_tradeAlertAccount.Contains(_sBrokerGroup + "-" + tcAccountItem.Account))
								{
									//manager 风控设定
									RiskSetting.self.Reload();
								}
							}
						}

						TradeAccount.hash_trade_account[Result.BrokerID + "," + Result.InventorID] = sub_accounts;
						
						TradeAccount.hash_trade_account2[Result.BrokerID + "," + Result.InventorID + "," + Result.InventorName] = sub_accounts;

						if (sub_accounts.Count > 0)
							I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, null, "UpdateBrokerName");

						if (sub_account_brokerID_list.Count > 0)
							TradeAccount.dict_brokerAcc_subAcc[Result.BrokerID + "-" + Result.InventorID] = sub_account_brokerID_list;
						else
						{
							if (Result.Status == 0) //如果是连线失败就不会收到OnTradeAccount 可能没有iAccountCount=0
							{
								if (arrBrokerID.Length > 1)
								{
									foreach(string bid in arrBrokerID)
									{
										string _sBrokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(bid);
										TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup2 + "-" + Result.InventorID] = 0;
									}
								}
								else
								{
									string _sBrokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(Result.BrokerID);
									TradeAccount.dict_subBrokerAcc_status[_sBrokerGroup2 + "-" + Result.InventorID] = 0;
								}
							}
						}
						
						// The detail page refresh uses the same reference test and the same
						// last-sub-account BrokerType as above.
						if(AccountInfoPage.self != null && AccountInfoPage.self.accountListItem != null && AccountInfoPage.self.accountListItem == accListItem)
						{
							AccountInfoPage.self.status = Result.Status;
							AccountInfoPage.self.brokerID = Result.BrokerID;
							AccountInfoPage.self.brokerName = whichBrokerID;
							AccountInfoPage.self.BrokerType = tcAccountItem.BrokerType;
							AccountInfoPage.self.UpdateAccountInfo(false);
						}
					}

					// Every listed broker not yet in dict_account is aliased to the item, so a
					// later single-broker lookup such as "B,9" finds it. Existing entries are
					// never overwritten.
					if (arrBrokerID.Length > 1)
					{
						for (int jj = 0; jj < arrBrokerID.Length; jj++)
						{
							if (!TradeAccount.dict_account.ContainsKey(arrBrokerID[jj] + "," + Result.InventorID))
							{
								TradeAccount.dict_account[arrBrokerID[jj] + "," + Result.InventorID] = accListItem;
								if (MainContent.MainWindowPostfix == "4")
								{
									TradeAccount.dict_conn[arrBrokerID[jj] + "," + Result.InventorID] = connData;
									if (!string.IsNullOrEmpty(connData.BrokerGroup)) {
										TradeAccount.dict_conn[connData.BrokerGroup + "," + connData.InventorID] = connData;
									}
								}
							}
						}
					}
				}
				
				// Under postfix "4", the quote-connection status is refreshed after the account
				// rows change.
				if (MainContent.MainWindowPostfix == "4")
				{
					QuoteAccountEX.UpdateConnectQuoteStatus();
				}

				// Paths that returned earlier skip these two broadcasts: binding, queued deletion
				// and status -1.
				MainContent.self.SendConnectionStatus();
				I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, null, "UpdateAccountList");
			}
			catch (Exception ex)
			{
				// Any exception in the handler ends up here with its message and stack trace
				// logged as an error. Nothing is rethrown to the event source.
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
        }
	}
}
