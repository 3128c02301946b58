/*
 * Drains a queue of member-API topic messages and acts on each by its topic string. Some cases
 * answer at once by publishing a reply topic through memberAPI.TopicPublish, some forward to other
 * handlers with Func.SendMessage, and most window work is posted to the control's Dispatcher so it
 * runs later on that thread. Each message carries the topic, an integer lParam and two strings,
 * strParam and pvparam, whose meaning differs per topic. The whole drain loop sits inside one try,
 * so an exception thrown synchronously by a case ends the loop and leaves the rest of the queue
 * for the next call. Exceptions inside posted callbacks are outside that try. The shared state is
 * the control's fields: cached replay values, update tables, open window references and process
 * lists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using APPManager.SystemManager;
using TCoreAPI;
using String = System.String;
using MyMessageBox = CommonControl.MyMessageBox;

namespace APPManager
{
    public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
		#region socket command

		/// <summary>
		/// Takes items off TopicQueue with TryDequeue until it reports none left, handling them in
		/// dequeue order. Each pass declares its own copies of the topic and parameters, so lambdas
		/// posted to the Dispatcher capture that message's values and not a later one's. A return
		/// inside the switch, used by the error-report cases, leaves the method at once, so any
		/// topics still queued wait for the next call.
		/// </summary>
		public void HandleMemberAPIOnSetTopic()
		{
			try
			{
				MemberAPIOnSetTopicStruct struArg;
				while (TopicQueue.TryDequeue(out struArg))
				{
					var strTopic = struArg.strTopic; var lParam = struArg.lParam; var strParam = struArg.strParam; var pvparam = struArg.pvparam;
					// topicRet is the ref slot that TopicPublish requires. Each publish resets it
					// first, to an empty string or to null, and its value is never read afterwards
					// here.
					object topicRet;

					switch (strTopic)
					{
						// CHECK.LOG acts only when lParam is 10; any other value is ignored.
						// Packing and upload run on a new thread so the drain loop is not held up,
						// and any failure there is swallowed without a log line.
						case "CHECK.LOG":

							if (lParam == 10)
							{
								new Thread(new ThreadStart(delegate {
									try
									{
										// The path is built by plain concatenation, so it names
										// the Logs\Upload folder only when AppRootPath ends with a
										// backslash.
										String strLogDir = Prop.AppRootPath + @"Logs\Upload";
										String strLogPath = Common.PackLog(strLogDir, true);

										JObject json = new JObject();
										// The packed file's path and the description both pass
										// through Common.Base64Encrypt before going into the JSON,
										// while ap and app_id stay plain text.
										json["log_path"] = Common.Base64Encrypt(strLogPath);
										json["ap"] = TCSystemName;
										json["app_id"] = "AppManager";
										json["desc"] = Common.Base64Encrypt("CHECK.LOG Auto Upload");
										System.IO.FileInfo fi = new System.IO.FileInfo(strLogPath);
										// The entry name joins a fixed prefix, TCSystemName and
										// the login window title with spaces. The compact JSON
										// from Formatting.None becomes the value handed to
										// QuoteAPI.SetUserConfig, with 6 as the middle argument,
										// and the same three items are logged.
										String name = "(自动上传) " + TCSystemName + " " + Common.login_window_title;
										String value = json.ToString(Formatting.None);

										QuoteAPI.SetUserConfig(name, 6, value);
										Func.SystemLogger(LogStatus.INFO, this, new String[] { "SetUserConfig " + name + " 6 " + value });
									}
									catch (Exception ex)
									{
									}
								})).Start();
							}
							break;
						// Reads DataType from the JSON in strParam and keeps it in ReplayDataType
						// for later App_GetReplayDataType requests. It also pushes the value out
						// at once as App_OnReplayDataType with lParam 0. A strParam that is not a
						// JSON object, or one that lacks DataType, throws here and ends the drain
						// loop through the outer catch.
						case "REPLAY.INFO":
							dynamic objRP = JsonConvert.DeserializeObject(struArg.strParam);

							if (objRP != null)
							{
								ReplayDataType = ((JObject)objRP)["DataType"].ToString();

								Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplayDataType " + ReplayDataType);
								topicRet = "";
								memberAPI.TopicPublish("App_OnReplayDataType", 0, ReplayDataType, ref topicRet); // 20220221

							}

							break;
						// The JSON carries the keys d, t and speed; a missing key makes ToString
						// throw on null and ends the drain loop. The steps run in order: decide
						// whether to log, then publish the date, the time and the speed
						// separately, each only when its own string is non-empty.
						case "REPLAY.SystemTimeChanged":
							{
								dynamic obj = JsonConvert.DeserializeObject(struArg.strParam);
								if (obj != null)
								{
									JObject o = (JObject)obj;

									String dateStr = o["d"].ToString();
									//20210908 系統時間修改, 如果指定 日期沒有修改, 時間和速度沒有改變把時間設為 0
									String timeStr = o["t"].ToString();
									//t = -1: 表示時間沒有改變, t >=0: 表示時間有改變
									Int32 timeInt = 0;
									// A t value that does not parse leaves timeInt at 0, so the
									// published time becomes "00:00:00".
									Int32.TryParse(timeStr, out timeInt);
									String speedStr = o["speed"].ToString();

									try
									{

										// Logging is throttled. The else-if chain compares the
										// date, then the first four characters of t, then the
										// speed, against the values last logged, and updates only
										// the first one that differs. A t shorter than four
										// characters makes Substring throw; the empty catch
										// absorbs it, so nothing is logged, but the publishing
										// below still runs.
										Boolean bLogOutput = false;

										if (dateStr != log_ReplayDate)
										{
											//20211027 日期沒跳過且日期沒有變
											log_ReplayDate = dateStr;
											bLogOutput = true;
										}
										else if (timeStr.Substring(0, 4) != log_ReplayTime)
										{
											//20211027 時間或速度有改變
											log_ReplayTime = timeStr.Substring(0, 4);
											bLogOutput = true;
										}
										else if (speedStr != log_ReplaySpeed)
										{

											log_ReplaySpeed = speedStr;
											bLogOutput = true;
										}

										if (bLogOutput)
										{
											// The log line shows the raw topic, lParam and
											// strParam rather than the parsed parts.
											Func.SystemLogger(LogStatus.INFO, this, "[memberAPI_OnSetTopic] strTopic=" + struArg.strTopic + " lParam=" + struArg.lParam + " strParam=" + struArg.strParam);
										}
									}
									catch (Exception ex)
									{
									}

									if (!String.IsNullOrEmpty(dateStr))
									{

										// The date is cached in serverTimeData before publishing,
										// so a later App_GetReplayDate returns the same value.
										serverTimeData.ReplayDate = dateStr;

										Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplayDate " + serverTimeData.ReplayDate);
										topicRet = "";
										memberAPI.TopicPublish("App_OnReplayDate", 0, serverTimeData.ReplayDate, ref topicRet); // 20220221

									}

									//20210908 系統時間修改, 如果日期沒有修改時間'沒有改變'把時間設為 0
									if (!String.IsNullOrEmpty(timeStr))
									{
										// Switching to the replay clock hides the local and server
										// clocks. This happens whenever t is non-empty, including
										// the "-1" value that marks an unchanged time.
										serverTimeData.LocalTimeVisibility = Visibility.Collapsed;
										serverTimeData.ServerTimeVisibility = Visibility.Collapsed;
										serverTimeData.ReplayTimeVisibility = Visibility.Visible;

										// t參數是毫秒時間
										timeStr = String.Format("{0:00}:{1:00}:{2:00}", timeInt / 10000000 % 100, timeInt / 100000 % 100, timeInt / 1000 % 100);
										serverTimeData.ReplayTime = timeStr;

										Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplayTime " + serverTimeData.ReplayTime);
										topicRet = "";
										memberAPI.TopicPublish("App_OnReplayTime", 0, serverTimeData.ReplayTime, ref topicRet); // 20220221

									}

									//20220320 增加速度回傳
									if (!String.IsNullOrEmpty(speedStr))
									{
										// The speed string is cached and published unchanged, with
										// no parsing.
										serverTimeData.ReplaySpeed = speedStr;

										Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplaySpeed " + serverTimeData.ReplaySpeed);
										topicRet = "";
										memberAPI.TopicPublish("App_OnReplaySpeed", 0, serverTimeData.ReplaySpeed, ref topicRet); // 20220221

									}
								}
							}
							break;
						// Replies with the stored time offset carried in lParam, while the string
						// is left empty.
						case "App_GetServerTimeDiff":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnServerTimeDiff " + timeDiff);
							topicRet = "";
							memberAPI.TopicPublish("App_OnServerTimeDiff", timeDiff, "", ref topicRet);
							break;
						// The App_Get cases answer from cached values without reparsing anything.
						// App_GetReplayDataType replies with lParam 1, while the push from
						// REPLAY.INFO uses lParam 0.
						case "App_GetReplayDate":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplayDate " + serverTimeData.ReplayDate);
							topicRet = "";
							memberAPI.TopicPublish("App_OnReplayDate", 0, serverTimeData.ReplayDate, ref topicRet);
							break;
						case "App_GetReplayTime":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplayTime " + serverTimeData.ReplayTime);
							topicRet = "";
							memberAPI.TopicPublish("App_OnReplayTime", 0, serverTimeData.ReplayTime, ref topicRet);
							break;
						case "App_GetReplaySpeed":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplaySpeed " + serverTimeData.ReplaySpeed);
							topicRet = "";
							memberAPI.TopicPublish("App_OnReplaySpeed", 0, serverTimeData.ReplaySpeed, ref topicRet);
							break;
						case "App_GetReplayDataType":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_OnReplayDataType " + ReplayDataType);
							topicRet = "";
							memberAPI.TopicPublish("App_OnReplayDataType", 1, ReplayDataType, ref topicRet); // 20220221
							break;
						// Every field is optional. A missing field keeps its default, "" or -1,
						// but a field that is present and not numeric makes Int32.TryParse write
						// 0. So -1 means the field was absent, and 0 can mean it was unreadable.
						// The values sit in locals created for this message, so the posted
						// callback gets this message's figures.
						case "GQuoteQuality":
							{
								dynamic objG = JsonConvert.DeserializeObject(strParam);
								if (objG != null)
								{
									JObject o = (JObject)objG;
									String ServerName = "";
									String ServerAddress = "";
									Int32 PingPongTime = -1;
									Int32 DnLimit = -1;
									Int32 UpLimit = -1;

									if (o["ServerName"] != null)
									{
										ServerName = o["ServerName"].ToString();
									}
									if (o["ServerAddress"] != null)
									{
										ServerAddress = o["ServerAddress"].ToString();
									}
									if (o["PingPongTime"] != null)
									{
										Int32.TryParse(o["PingPongTime"].ToString(), out PingPongTime);
									}
									if (o["DnLimit"] != null)
									{
										Int32.TryParse(o["DnLimit"].ToString(), out DnLimit);
									}
									if (o["UpLimit"] != null)
									{
										Int32.TryParse(o["UpLimit"].ToString(), out UpLimit);
									}

									// StatusBar.self is checked on the UI thread when the callback
									// runs, so if no status bar exists yet, this update is simply
									// dropped.
									this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
										if (StatusBar.self != null)
										{
											StatusBar.self.AddQuoteStatus(ServerName, ServerAddress, PingPongTime, DnLimit, UpLimit);
										}
										
									}));
								}
							}


							break;
						// Routes by the query name in strParam. QueryReserveInfo forwards pvparam
						// to the main message handler; QueryExecEtfOptExercise goes to
						// HandleGeneralQueryMessage with the name and pvparam. Any other name is
						// ignored.
						case "GENERAL.QUERY.RETURN":


							if (strParam == "QueryReserveInfo")
							{
                                Func.SendMessage(this, MessageType.Main, pvparam, "QueryReserveInfo");
							}
							else if (strParam == "QueryExecEtfOptExercise")
							{
								HandleGeneralQueryMessage(lParam, strParam, pvparam);
							}
							break;

						// Uses the same query name QueryExecEtfOptExercise that the
						// GENERAL.QUERY.RETURN and TCore.Common.Data cases check. strParam is
						// passed through unchanged as the query text, and nothing is sent while
						// QuoteAPI is null.
						case "Do_QueryExecEtfOptExercise":
							if (QuoteAPI != null)
							{
								String strQuery = strParam;
								QuoteAPI.GeneralQuery(1, "QueryExecEtfOptExercise", "", 1, strQuery);
								Func.SystemLogger(LogStatus.INFO, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + strQuery);
							}
							break;

						// The two branches exclude each other. lParam 0 with a null or empty
						// pvparam shows the dialog with only the third argument filled; lParam 1,
						// or any non-empty pvparam, shows it with only the second argument filled.
						// Any other lParam with an empty pvparam, for example 2 and "", shows
						// nothing.
						case "TRADE.VERTIFICATE":
							{
								if (lParam == 0 && (pvparam == null || pvparam == ""))
								{
									this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
										try
										{
											DialogWindow_BrokerTradeVer.Show("TRADE.VERTIFICATE", "", "TRADE.VERTIFICATE参数都是空,不自动换到核可系统登入画面。");
										}
										catch (Exception ex)
										{
											Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
										}
									}));
								}
								else if (lParam == 1 || (pvparam != null && pvparam != ""))
								{
									this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
										try
										{
											DialogWindow_BrokerTradeVer.Show("TRADE.VERTIFICATE", "TRADE.VERTIFICATE参数不是空,自动换到核可系统的登入页面裡关闭", "");
										}
										catch (Exception ex)
										{
											Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
										}
									}));
								}
							}
							break;

						// Builds a two-step authentication message from two sources: the third ':'
						// field of strParam gives the serial type, and the first ';' field of
						// pvparam gives the serial ID. For strParam "a:b:X" and pvparam "123;z",
						// it sends "123" under the name
						// AuthenticationTwoStepWindow_ShowSerialID_X. If either part is empty,
						// nothing is sent.
						case "TRADE.RSPVERTIFICATE":
							{
								String strSerialType = "";
								if (!String.IsNullOrEmpty(strParam))
								{
									String[] sa_param = strParam.Split(':');
									if (sa_param.Length > 2)
									{
										strSerialType = sa_param[2];
									}
								}

								String strSerialID = "";
								if (!String.IsNullOrEmpty(pvparam))
								{
									String[] sa_pvparam = pvparam.Split(';');
									// String.Split always returns at least one element, so this
									// test passes for any non-empty pvparam. A pvparam that starts
									// with ';' yields an empty ID, which the check below rejects.
									if (sa_pvparam.Length != 0)
									{
										strSerialID = sa_pvparam[0];
									}
								}

								if (!String.IsNullOrEmpty(strSerialType) && !String.IsNullOrEmpty(strSerialID))
								{
									Func.SendMessage(this, MessageType.Main, strSerialID, "AuthenticationTwoStepWindow_ShowSerialID_" + strSerialType);
								}
							}
							break;

						// The four password-change topics share one handler, which receives the
						// topic name itself and runs on the UI thread.
						case "TRADE.FIRSTNEEDCHANGE":
						case "TRADE.EXPIRENEEDCHANGE":
						case "TRADE.WEAKEXPIRENEEDCHANGE":
						case "TRADE.90DAYSEXPIRENEEDCHANGE":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								ShowTradePasswordNeedChange(strTopic, strParam, pvparam);
							}));
							break;

						// HandleTopicSMCert receives lParam and strParam only; pvparam is not
						// passed on.
						case "TRADE.SMCert":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								HandleTopicSMCert(lParam, strParam);
							}));
							break;

                        // Answers only for app IDs present in hash_update_app. The reply on
                        // AppManager_Command carries lParam 1 and a compact JSON with appid, the
                        // table's stored value as ver, and type 1. An unknown ID produces no
                        // reply, and errors are logged together with the topic and parameter.
                        case "App_CheckAppUpdate":
                            try
                            {
                                String strID = strParam;
                                if (this.hash_update_app.ContainsKey(strID))
                                {
                                    // 20220218 add ver
                                    JObject jObject = new JObject();
                                    jObject["appid"] = strID;
                                    jObject["ver"] = this.hash_update_app[strID].ToString();
                                    jObject["type"] = 1;

                                    Func.SystemLogger(LogStatus.INFO, this, "send topic AppManager_Command " + jObject.ToString(Formatting.None));
                                    topicRet = "";
                                    memberAPI.TopicPublish("AppManager_Command", 1, jObject.ToString(Formatting.None), ref topicRet);
                                }

                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                            break;
						// Sends AppManager_Command with lParam 6 and an empty string only when
						// hash_update_system2 holds at least one entry; otherwise there is no
						// reply.
						case "App_CheckSystemUpdate":
							try
							{
								if (hash_update_system2.Count > 0)
								{
									Func.SystemLogger(LogStatus.INFO, this, "send topic AppManager_Command " + "lParam=" + 6);
									topicRet = "";
									memberAPI.TopicPublish("AppManager_Command", 6, "", ref topicRet);
								}
							}
							catch (Exception ex)
							{
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
							break;
						// On the UI thread, the entry for the app ID in strParam is set to "0"
						// before UpdateAppNewVer2 runs, so an ID not yet in the table is added
						// first.
						case "App_UpdateApp":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
								hash_update_app[strParam] = "0";
								UpdateAppNewVer2();
							}));
							break;
						case "App_ExecApp":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
								HandleTopicExecApp(strParam);
							}));
							break;
						// strParam must hold at least two comma-separated fields, name then tag.
						// With fewer fields, arr_app[1] throws before anything is posted and the
						// drain loop ends. Extra fields are ignored.
						case "App_ExecMCApp":
							{
								String[] arr_app = strParam.Split(',');
								String name = arr_app[0];
								String tag = arr_app[1];

								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
									ExecMCAppSilently(name, tag);
								}));
							}
							break;
						// This case and the three after it pass the matching menu item as sender,
						// with null event args, to menu_Click. All four swallow any exception
						// without logging.
						case "App_ChangeHot": // 20220223 from mc.core.kmip.cs
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_mc_changeHot, null);
								}
								catch (Exception ex)
								{

								}
							}));
							break;
						case "App_AlertTopic":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_mc_alertTopic, null);
								}
								catch (Exception ex)
								{

								}
							}));
							break;
						case "App_ShowAnnouncement":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menu_announcement, null);
								}
								catch (Exception ex)
								{

								}
							}));
							break;
						case "App_RestoreDefaultSetting":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_restore_default_setting, null);
								}
								catch (Exception ex)
								{

								}
							}));
							break;
						// These three topics pass the topic name as the query name and strParam as
						// the data. GENERAL.QUERY.RETURN, by contrast, passes strParam and
						// pvparam.
						case "HOLD_PROMPT":
							HandleGeneralQueryMessage(lParam, strTopic, strParam);
							break;
						case "QueryExecEtfOptExercise":
							HandleGeneralQueryMessage(lParam, strTopic, strParam);
							break;
						case "COVER_SHORTAGE":
							HandleGeneralQueryMessage(lParam, strTopic, strParam);
							break;
						// The export target depends on two settings. The bare default name is kept
						// only when NewAppExtraSoftGold is "6" and the build is not TW; otherwise
						// Layout_Setting.tmp under appPath is used. Both exports write to that
						// same name.
						case "App_ExportLayout":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
								String file_name = "MC-TCViewPoint-I_Layout_Setting";
								// 20220120 使用 APPManager - > MC交易所 匯出 、 主機開關由原來的 AppExtra.SoftGold 改成 6
								if (NewAppExtraSoftGold != "6" || Common.IsTW)
								{
									file_name = appPath + "\\Layout_Setting.tmp";
								}

								ConvertData convert = new ConvertData();
								bool bResult = convert.ExportLayoutSetting(file_name);


								// 匯出網頁設定
								ConvertData convert2 = new ConvertData();
								bool bResult3 = convert2.ExportLayoutSettingUrl(file_name);

								// The location info gets 2 as its first argument, and the two
								// export results go into plain and plain2 as "True" or "False".
								// Its JSON text is spliced straight into a
								// window.icopyFileToString call, which is published on Exec_JS as
								// script text.
								LocationInfo info = Func.CreateLocationInfo(2, 0, 0, -1, -1);
								info.plain = bResult.ToString();
								info.plain2 = bResult3.ToString();
								info.json["file_name"] = file_name;
								String json_to_get_file = info.ToJson();


								// js取得檔案
								object result = "";
								memberAPI.TopicPublish("Exec_JS", 0, "window.icopyFileToString(" + json_to_get_file + ")", ref result); // 20220221
							}));
							break;
						// Import mirrors export: 3 is the first argument, lParam goes into the
						// location info, and strParam is the data to be written. When lParam is 1,
						// NavigateToQrcodeUrlWin runs first, then the write script is published on
						// Exec_JS.
						case "App_ImportLayout":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
								LocationInfo info = Func.CreateLocationInfo(3, 0, 0, lParam, -1);
								info.json["data"] = strParam;
								String json_to_save_file = info.ToJson();

								if (lParam == 1)
								{
									NavigateToQrcodeUrlWin("MC交易所"); // 會檢查不開啟網頁直接呼叫登入
								}

								// js儲存檔案
								object result = "";
								memberAPI.TopicPublish("Exec_JS", 0, "window.icopyStringToFile(" + json_to_save_file + ")", ref result); // 20220221
							}));

							break;
						#region group account
						// Opens the group account entry through menu_Click; failures are logged.
						case "App_ShowGroupAccountWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{

									menu_Click(menu_account_group, null);


								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						#endregion
						#region quote
						// Several cases use this single-instance pattern. The window is created
						// again when the field is null or no longer loaded, because a closed WPF
						// window cannot be shown again. Setting Topmost to true, then showing and
						// activating, then clearing Topmost brings the window to the front without
						// leaving it pinned above other windows.
						case "App_ShowQuoteConnectionWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									if (quoteWin == null || !quoteWin.IsLoaded)
									{
										quoteWin = new QuoteAccountWindow();
									}
									quoteWin.Topmost = true;
									quoteWin.Show();
									quoteWin.Activate();
									quoteWin.Topmost = false;

									Common.ShowWindowInCurrentScreen(quoteWin);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));

							break;
						case "App_ShowQuotePreferenceWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_quote_preference, null);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));

							break;

						#endregion
						#region trade
						// Same create-or-raise pattern for the connection window.
						case "App_ShowTradeAccountWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									if (connWin == null || !connWin.IsLoaded)
									{
										connWin = new ConnectionWindow();
									}
									connWin.Topmost = true;
									connWin.Show();
									connWin.Activate();
									connWin.Topmost = false;
									Common.ShowWindowInCurrentScreen(connWin);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						// Builds one JSON array from two lists. Logged-in entries use
						// SelectBrokerID as BrokerID, and entries in the other list use BrokerID.
						// Each list is iterated through a copy made with ToList. With both lists
						// empty, the reply is "[]". The array is published as
						// App_TradeAccountUpdate with lParam 1.
						case "App_GetTradeAccount":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									JArray jArr = new JArray();
									foreach (ConnectionData item in ConnectionWindow.connDatas_login.ToList())
									{
										String BrokerID2 = item.SelectBrokerID;
										String InventorID2 = item.InventorID;
										String InventorName2 = item.InventorName;
										Int32 Status2 = item.Status;

										JObject jObj = new JObject();
										jObj["BrokerID"] = BrokerID2;
										jObj["InventorID"] = InventorID2;
										jObj["InventorName"] = InventorName2;
										jObj["Status"] = Status2;
										jArr.Add(jObj);
									}

									foreach (ConnectionData item in ConnectionWindow.connDatas.ToList())
									{
										String BrokerID2 = item.BrokerID;
										String InventorID2 = item.InventorID;
										String InventorName2 = item.InventorName;
										Int32 Status2 = item.Status;

										JObject jObj = new JObject();
										jObj["BrokerID"] = BrokerID2;
										jObj["InventorID"] = InventorID2;
										jObj["InventorName"] = InventorName2;
										jObj["Status"] = Status2;
										jArr.Add(jObj);
									}

									String jObjTab = jArr.ToString(Formatting.None);

									Func.SystemLogger(LogStatus.INFO, this, "send topic App_TradeAccountUpdate " + 1 + " " + jObjTab);
									object result = "";
									memberAPI.TopicPublish("App_TradeAccountUpdate", 1, jObjTab, ref result);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						// The account in strParam is added to list_do_not_show_margin_center_url
						// on the calling thread, before the settlement window is posted. A repeat
						// of the same account leaves the list unchanged but still shows the
						// window.
						case "App_ShowSettlement":
							{
								String broker_account = strParam;
								if (!list_do_not_show_margin_center_url.Contains(broker_account))
								{
									list_do_not_show_margin_center_url.Add(broker_account);
									Func.SystemLogger(LogStatus.INFO, this, "list_do_not_show_margin_center_url add " + broker_account);
								}

								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
									HandleShowSettlementWindow(broker_account);
								}));
							}
							break;
						#region setting
						// In this region, most cases map one topic to one menu item through
						// menu_Click and log failures. App_ShowAdjustedPriceSetting swallows
						// failures instead.
						case "App_ShowSystemSettingWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menu_systemSetting, null);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						case "App_ShowReportMonitorSettingWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_report_monitor_setting, null);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						case "App_ShowRiskSettingWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_risk_setting, null);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						case "App_ShowChasingSettingWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_chasing_setting, null);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						case "App_ShowGeneralSettingWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_general_setting, null);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;

						case "App_ShowAdjustedPriceSetting":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_adjusted_price_setting, null);
								}
								catch (Exception ex)
								{

								}
							}));
							break;
						case "App_ShowTradePreferenceWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_trade_preference, null);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						// Unlike the other reuse cases, an existing loaded commission window has
						// Reload called before it is raised again.
						case "App_ShowCommissionSettingWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									if (commissionSettingWin == null || !commissionSettingWin.IsLoaded)
									{
										commissionSettingWin = new CommissionSettingWindow();
									}
									else
									{
										commissionSettingWin.Reload();
									}
									commissionSettingWin.Topmost = true;
									commissionSettingWin.Show();
									commissionSettingWin.Activate();
									commissionSettingWin.Topmost = false;
									Common.ShowWindowInCurrentScreen(commissionSettingWin);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}

							}));
							break;
						// The greeks window is built with an empty string argument and otherwise
						// follows the create-or-raise pattern, without a reload.
						case "App_ShowGreeksSettingWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									if (greeksSettingWin == null || !greeksSettingWin.IsLoaded)
									{
										greeksSettingWin = new GreeksSettingWindow2("");
									}
									greeksSettingWin.Topmost = true;
									greeksSettingWin.Show();
									greeksSettingWin.Activate();
									greeksSettingWin.Topmost = false;
									Common.ShowWindowInCurrentScreen(greeksSettingWin);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}

							}));
							break;
                        case "App_ShowMarketConvertSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                try
                                {
                                    menu_Click(menuItem_market_convert_setting, null);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;
                        case "App_ShowCertificateManagerWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                try
                                {
                                    menu_Click(menuItem_certificate_manager, null);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;
							
						#endregion
						// Replies with the stored DCoreExpireAt as the string, with lParam 1.
						case "App_GetDCoreExpireAt":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_DCoreExpireAt " + 1 + " " + DCoreExpireAt);
							topicRet = "";
							memberAPI.TopicPublish("App_DCoreExpireAt", 1, DCoreExpireAt, ref topicRet); // 20220221
							break;
						#region game
						case "App_ShowMCgo":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									menu_Click(menuItem_mcgo_setting, null);
								}
								catch (Exception ex)
								{

								}
							}));
							break;
						// The title is read from the resource key SM.k305 each time it is
						// requested.
						case "App_GetWebSiteTitle":
							String sTitle = Func.GetResource(@"SM.k305").ToString();
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_WebSiteTitle " + 1 + " " + sTitle);
							topicRet = "";
							memberAPI.TopicPublish("App_WebSiteTitle", 1, sTitle, ref topicRet);
							break;

						// Both expiry values are joined with a comma into one string,
						// member_expire first.
						case "App_GetMCExpire":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_MCExpire " + 1 + " " + member_expire + "," + member_expire_asp);
							topicRet = "";
							memberAPI.TopicPublish("App_MCExpire", 1, member_expire + "," + member_expire_asp, ref topicRet);
							break;

						case "App_GetWingModel":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_WingModel " + 1 + " " + WingModel);
							topicRet = "";
							memberAPI.TopicPublish("App_WingModel", 1, WingModel, ref topicRet);
							break;
						#endregion
						#endregion

						#region app
						// Replies with the cached VIP_APP string, with lParam 1.
						case "App_GetVipApp":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_VipApp " + 1 + " " + VIP_APP);
							topicRet = "";
							memberAPI.TopicPublish("App_VipApp", 1, VIP_APP, ref topicRet);
							break;

						// Collects the appId of every child of AppManagement.self.stackPanel, each
						// cast as AppListItemSmall, and publishes them comma-joined. When
						// AppManagement.self is null, the reply is an empty string.
						case "App_GetInstalledAppidList":
							this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
								//等待所有appid 載入完成
								List<string> list_appid = new List<string>();

								if (AppManagement.self != null)
								{
									foreach (AppListItemSmall info in AppManagement.self.stackPanel.Children)
									{
										list_appid.Add(info.appId);
									}
								}


								object result = "";
								memberAPI.TopicPublish("App_InstalledAppidList", 0, string.Join(",", list_appid), ref result);
							}));
							break;

						// Replies only when list_mc_exe_path has entries; an empty list gets no
						// answer at all, not an empty one.
						case "App_GetInstalledMCAppList":
							if (list_mc_exe_path.Count > 0)
							{
								topicRet = "";
								memberAPI.TopicPublish("App_InstalledMCAppList", 0, string.Join(",", list_mc_exe_path), ref topicRet);
							}

							break;

						// Forwards the request to the main message handler with null data.
						case "App_ChangeCloseOption":
							Func.SendMessage(this, MessageType.Main, null, "AppManager_ChangeCloseOption");
							break;

						case "App_ShowAppStore":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								ShowAppStore(strParam);
							}));
							break;

						#endregion


						#region other

						// Replies with strCOM as the string, with lParam 1.
						case "App_GetCOM":
							Func.SystemLogger(LogStatus.INFO, this, "send topic App_COM " + 1 + " " + strCOM);
							topicRet = "";
							memberAPI.TopicPublish("App_COM", 1, strCOM, ref topicRet); // 20220221
							break;
						// lParam 0 stops the engine and 1 starts it. Any other value, or a null
						// QuoteAdvAPI, does nothing.
						case "App_SetGreekEngineStatus":
							if (QuoteAdvAPI != null)
							{
								if (lParam == 0)
								{
									QuoteAdvAPI.StopGreekEngine();
								}
								else if (lParam == 1)
								{
									QuoteAdvAPI.StartGreekEngine();
								}
							}
							break;
						// The status integer is sent back as lParam with an empty string. Nothing
						// is sent unless both QuoteAdvAPI and memberAPI exist.
						case "App_GetGreekEngineStatus":
							if (QuoteAdvAPI != null)
							{
								int ret = QuoteAdvAPI.GreekEngineStatus();

								if (memberAPI != null)
								{
									topicRet = null;
									memberAPI.TopicPublish("App_GreekEngineStatus", ret, "", ref topicRet);
								}
							}
							break;
						// Sends QuoteAccountEX.GreeksList as the string payload, with lParam 0,
						// when memberAPI exists.
						case "App_GetGreeksList":
							if (memberAPI != null)
							{
								topicRet = null;
								memberAPI.TopicPublish("App_GreeksList", 0, QuoteAccountEX.GreeksList, ref topicRet);
							}
							break;
						#endregion

						#region message

						// Dispatches on the data name in strParam, with the value carried in
						// pvparam.
						case "TCore.Common.Data":


							if (strParam == "ReportCount")
							{
								String strReportCount = pvparam.ToString();

								if (Common.IsTW)
								{

									// 20210826 webrtc有開主機有id，所以並不會顯示
									Func.SystemLogger(LogStatus.INFO, Application.Current, "[memberAPI_OnSetTopic] ReportCount=(內容有 id 所以不顯示)");
								}
								else
								{

									Func.SystemLogger(LogStatus.INFO, Application.Current, "[memberAPI_OnSetTopic] ReportCount=" + strReportCount);
								}

								// Only a changed count is handled. It becomes ReportCount_data, is
								// pushed on reportCount_stack, and a one-shot timer is created if
								// none exists: due in 1000 ms, with period Timeout.Infinite.
								// Changed counts that arrive while PopReportCountTimer is set are
								// still pushed, but they start no second timer.
								if (ReportCount_data != strReportCount)
								{
									ReportCount_data = strReportCount;

									reportCount_stack.Push(strReportCount);

									if (PopReportCountTimer == null)
									{
										// 延遲 1 秒再 POP
										PopReportCountTimer = new System.Threading.Timer(PopReportCount, null, 1000, Timeout.Infinite);
									}

								}
							}
							else if (strParam == "MarketingCount")
							{
								// A non-numeric MarketingCount becomes 0. The value is stored in
								// m_MarketingCount and, when the floating mode data exists,
								// written to its WashCount.
								Int32 i_MarketingCount = 0;
								String strMarketingCount = pvparam.ToString();

								Func.SystemLogger(LogStatus.INFO, Application.Current, "[memberAPI_OnSetTopic] MarketingCount=" + strMarketingCount);

								if (!Int32.TryParse(strMarketingCount, out i_MarketingCount))
								{
									i_MarketingCount = 0;
								}

								m_MarketingCount = i_MarketingCount;

								if (FloatingModeUserControl.floatingModeData != null)
								{
									FloatingModeUserControl.floatingModeData.WashCount = i_MarketingCount;
								}
							}
							else if (strParam == "QueryExecEtfOptExercise")
							{
								HandleGeneralQueryMessage(lParam, strParam, pvparam);
							}

							break;
						case "TCore_Msg":
							{
								// Each ';' segment is one key=value pair. msgProcessID keeps the
								// last ProcessID seen, and a Count above 0 adds an entry for it.
								String[] sa_msg = strParam.Split(';');
								// Example: "ProcessID=100;Count=3;ProcessID=200;Count=0" yields
								// {100: 3}, since a zero count adds nothing. Order matters. A
								// Count before any ProcessID is filed under 0, or under the
								// previous ID; a repeated ID keeps its last count; a segment
								// without '=' is skipped.
								Dictionary<int, int> dict_pid_count = new Dictionary<int, int>();

								int msgProcessID = 0;
								int msgCount = 0;
								foreach (String msg in sa_msg)
								{
									String[] sa_kv = msg.Split('=');
									if (sa_kv.Length > 1)
									{
										if (sa_kv[0] == "ProcessID")
										{
											int.TryParse(sa_kv[1], out msgProcessID);
										}
										else if (sa_kv[0] == "Count")
										{
											int.TryParse(sa_kv[1], out msgCount);
										}
									}

									if (msgCount > 0)
									{
										dict_pid_count[msgProcessID] = msgCount;
										msgCount = 0;
									}
								}

								// Only process IDs known in dict_pid_appid are shown. processID
								// and count are per-iteration locals, so each posted callback
								// shows its own app's count.
								foreach (int pid in dict_pid_count.Keys)
								{
									int processID = pid;
									int count = dict_pid_count[processID];
									if (count > 0 && dict_pid_appid.ContainsKey(processID))
									{
										String appid = dict_pid_appid[processID];
										this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
											ShowAppMessageCount(appid, processID, count);
										}));
									}
								}
							}
							break;
						// On the UI thread, CloseSystem is called with the strategy-alert check
						// skipped.
						case "FORCE.SYSTEM.QUIT":

							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									bool DoNotCheckStrategyAlert = true;
									CloseSystem(DoNotCheckStrategyAlert);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						case "TRADE.VERTIFICATE_ERROR": // DoLogInTradeServer
							{
								String broker_acc = ""; //strParam becomes 40004xxxxxxx;ErrorCode:12(密碼錯誤)
								String acc = "";
								String errmsg = "";

								// The first ';' field is the broker account. The second field,
								// stripped of "ErrorCode:" and cut at "(", is the code, so
								// "ErrorCode:12(text)" gives "12" and the resource key
								// TCoreEventLog.k12. If that resource is empty, the raw second
								// field is shown instead. With a single field, both the code and
								// the message stay empty.
								List<String> sa_log_msg = strParam.Split(';').ToList();
								if (sa_log_msg.Count > 0)
								{
									broker_acc = sa_log_msg[0];
								}
								if (sa_log_msg.Count > 1)
								{
									acc = sa_log_msg[1].Replace("ErrorCode:", "");
									if (acc.IndexOf("(") >= 0)
									{
										acc = acc.Substring(0, acc.IndexOf("("));
									}

									errmsg = Func.GetResource("TCoreEventLog.k" + acc).ToString();
									if (errmsg == "")
									{
										errmsg = sa_log_msg[1];
									}
								}

								// Unless the whole strParam is GUEST in any letter case, two fixed
								// message texts end handling early. The first shows a warning,
								// except for code 7010002, and then closes the system. The second
								// does nothing in English builds and otherwise shows the trade
								// verification dialog. Any other message falls through to the
								// steps below.
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
									if (strParam.ToString().ToUpper() != "GUEST")
									{
										if (errmsg.Contains("角色不被允許登入"))
										{
											if (!acc.Equals("7010002"))
												MyMessageBox.Show(errmsg, Common.login_window_title, MessageBoxButton.OK, MessageBoxImage.Warning);
											CloseSystem(false, false);
											return;
										}
										else if (errmsg.Contains("主機發出授權過期通知, 須待下一次換證"))
										{
											if (Common.IsEN)
											{
												return;
											}
											DialogWindow_BrokerTradeVer.Show("TRADE.VERTIFICATE", "", "主機发出授权过期通知, 须待下一次换证");
											return;
										}
									}

									// When there is a broker account and local host support, the
									// error goes to a LocalConnectHostWindow instead of a message
									// box and is not logged here. In TW builds, code 7010002 shows
									// no box while m_login_window_first_load_time has a value;
									// other builds always show the box.
									if (broker_acc != "" && supportLocalConnectHost)
									{
										LocalConnectHostWindow lcwin = new LocalConnectHostWindow();
										lcwin.ShowAPIConnect(broker_acc, errmsg);
									}
									else
									{
										if (Common.IsTW)
										{
											// 20220207 增加一個判斷，禁止頻率過高跳視窗。
											// 是否是登入時跳出來的。
											if (!(acc.Equals("7010002") && m_login_window_first_load_time.HasValue))
											{
												MyMessageBox.Show(errmsg, Common.login_window_title, MessageBoxButton.OK, MessageBoxImage.Warning);
											}
										}
										else
										{
											MyMessageBox.Show(errmsg, Common.login_window_title, MessageBoxButton.OK, MessageBoxImage.Warning);
										}


										Func.SystemLogger(LogStatus.ERROR, this, broker_acc + " - TRADE.VERTIFICATE_ERROR - " + errmsg);
									}
								}));
							}
							break;
						// Acts only when logInWindow allows URL windows. An existing settlement
						// window is marked do_closing and closed before a new one is built, so
						// m_url_window always refers to the latest window. Both branches then set
						// the same owner and bring the window forward. Errors are swallowed.
						case "CTP_SETTLEMENT": // 20220216.H07.0012
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
								try
								{
									if (logInWindow.can_show_URL_window)
									{
										// CTPBOT 帳號 顯示結算單 20220208
										if (m_url_window == null)
										{
											m_url_window = new URL_window("" + " (" + Func.GetResource("SM.k200").ToString() + ") ", false, external_ip, "", ComboBoxConnectionMode.Text, login_window_width, login_window_height);

											DisableMinWindow();
											if (main_win != null)
											{
												main_win.MouseMove -= url_win_mouseMove_disable_min_window; // 這樣才不會重複加入
												main_win.MouseDown -= url_win_mouseDown_disable_min_window;

												main_win.MouseMove += url_win_mouseMove_disable_min_window;
												main_win.MouseDown += url_win_mouseDown_disable_min_window;
											}
										}
										else
										{
											m_url_window.do_closing = true;
											m_url_window.Close();

											m_url_window = new URL_window("" + " (" + Func.GetResource("SM.k200").ToString() + ") ", false, external_ip, "", ComboBoxConnectionMode.Text, login_window_width, login_window_height);

											DisableMinWindow();
											if (main_win != null)
											{
												main_win.MouseMove -= url_win_mouseMove_disable_min_window; // 這樣才不會重複加入
												main_win.MouseDown -= url_win_mouseDown_disable_min_window;

												main_win.MouseMove += url_win_mouseMove_disable_min_window;
												main_win.MouseDown += url_win_mouseDown_disable_min_window;
											}
										}
										m_url_window.Owner = connWin;
										m_url_window.Topmost = true;
										m_url_window.Show();
										m_url_window.Activate();
										m_url_window.Topmost = false;
										Common.ShowWindowInCurrentScreen(m_url_window);
									}
								}
								catch (Exception ex)
								{

								}
							}));

							break;
						// The result string is forwarded first, then split on commas. With at
						// least four fields, field 0 is compared with TradeBrokerID + "-" +
						// login_id and field 3 with "0". For "B-U,x,y,0", while TradeBrokerID is
						// "B" and login_id is "U", the stored MemberPwd2 property is cleared; any
						// other result leaves it alone.
						case "PASSWORD_UPDATE":
							Func.SendMessage(this, MessageType.Main, strParam, "ChangePwdResult");

							var pwdresult = (strParam).ToString().Split(',');
							if (pwdresult.Length >= 4)
							{

								var PwdBrokerID = pwdresult[0].Trim();
								var PwdResult = pwdresult[3].Trim();

								if (PwdResult == "0" && PwdBrokerID == Common.TradeBrokerID + "-" + login_id)
								{
									Func.SetAppCommonProperty("MemberPwd2", "", false, null);
								}
							}
							break;
						// Forwards the result string unchanged to the main message handler.
						case "CHECK_TRADE_PASSWORD_UPDATE":
							Func.SendMessage(this, MessageType.Main, strParam, "ChangeTradePwdResult");
							break;
						#region input keyboard
						// Runs on the calling thread, not through the Dispatcher. GetTradePassword
						// is called before the password window is shown for the ID in strParam.
						case "NEED_CHECK_TRADE_PASSWORD":
							{
								String strID = strParam;

								GetTradePassword();
								ShowTradePasswordWindow(strID);
							}
							break;
						#endregion
						#region setting
						// Expects strParam as JSON with Key and Value. If either field is missing,
						// the code throws; Logger.Exception logs the failure inside this case, so
						// the drain loop carries on. An empty key is skipped.
						case "App_SetAppGlobalPermanentData":
							try
							{
								if (!String.IsNullOrEmpty(strParam))
								{
									dynamic obj = JsonConvert.DeserializeObject(strParam);
									if (obj != null)
									{
										String key = ((JObject)obj)["Key"].ToString();
										String value = ((JObject)obj)["Value"].ToString();
										if (!string.IsNullOrEmpty(key))
										{
											// The read and the write for the key happen under one
											// writer lock, acquired with -1, so it waits without a
											// timeout.
											_PDataLock.AcquireWriterLock(-1);
											Func.GetAppGlobalPermanentData(key, value, true);
											Func.SetAppGlobalPermanentData(key, value);
											_PDataLock.ReleaseWriterLock();                                     
										}
									}
								}
							}
							catch (Exception ex)
							{
								TCoreAPI.Logger.Exception(this, ex);
							}

							break;
						#endregion
						#region connection status
						case "App_CheckConnectionStatus":
							try
							{
								SendConnectionStatus();
							}
							catch (Exception ex)
							{
								Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
							}
							break;
						#endregion


						#region error report
						// When DisableErrorReport is "1", the method returns here instead of
						// breaking, so the rest of the queue is left for the next call.
						case "App_ShowErrorReportWindow":
							if (Func.GetAppGlobalPermanentData("DisableErrorReport", "0", false) == "1")
							{
								TCoreAPI.Logger.Debug(this, "App_ShowErrorReportWindow DisableErrorReport=1");
								return;
							}
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									DialogWindow_ErrorReport dialog = new DialogWindow_ErrorReport(0, "", "");
									try
									{
										// With MainWindowPostfix "4", the dialog's owner is the
										// help window when that window is loaded, otherwise the
										// main window, and the dialog opens centered on screen. If
										// setting Owner throws, the dialog still opens, centered.
										if (MainWindowPostfix == "4")
										{
											if (helpWin != null && helpWin.IsLoaded)
											{
												dialog.Owner = helpWin;
											}
											else
											{
												dialog.Owner = Application.Current.MainWindow;
											}

											dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
										}
										else
										{
											dialog.Owner = Application.Current.MainWindow;
										}

									}
									catch (Exception ex)
									{
										// 若操作是按"幫助"時此錯誤反覆發生，會造成backendpanel 不作業 2021/11/23
										dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
									}
									dialog.Topmost = true;
									dialog.Show();
									dialog.Activate();
									dialog.Topmost = false;
									TCoreAPI.Logger.Debug(this, "App_ShowErrorReportWindow DialogWindow_ErrorReport.Show()");

									Common.ShowWindowInCurrentScreen(dialog);

								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));



							break;
						// Uses the same disable check with an early return, but logs nothing. The
						// list window is created only once, on a null check rather than IsLoaded,
						// and SetService runs only at creation. Every request reruns Query with an
						// empty string.
						case "App_ShowErrorReportListWindow":
							if (Func.GetAppGlobalPermanentData("DisableErrorReport", "0", false) == "1")
							{
								return;
							}

							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									if (errorReportListWin == null)
									{
										errorReportListWin = new ErrorReportListWindow();
										errorReportListWin.SetService();
									}
									errorReportListWin.Topmost = true;
									errorReportListWin.Show();
									errorReportListWin.Activate();
									errorReportListWin.Topmost = false;
									errorReportListWin.Query("");

									Common.ShowWindowInCurrentScreen(errorReportListWin);

								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));

							break;
						#endregion

						#region UpdateSystem
						// DoSystemUpdate is called directly on the draining thread.
						case "App_UpdateSystem":
							DoSystemUpdate();
							break;
						#endregion
						// The message is shown only while the SystemAlertMessage property is "1",
						// which is also its default.
						case "App_SystemTrayMessage":
							if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
							{
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
									ShowSystemTrayMessage(strParam, pvparam);
								}));
							}
							break;
						case "App_ShowSystemMessage":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								ShowSystemMessage(strParam, pvparam);
							}));
							break;
						case "App_ShowSystemMessageWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									ShowSystemMessageLog();

								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						// The page6 cases call its click handlers with null sender and args at
						// ContextIdle priority; nothing happens while page6 is null.
						case "App_ShowRemoteDesktop":
							this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
								if (page6 != null)
								{
									page6.grid_remoteDesktop_MouseLeftButtonUp(null, null);
								}
							}));
							break;
						case "App_ShowOnlineService":
							this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
								if (page6 != null)
								{
									page6.grid_onlineService_MouseLeftButtonUp(null, null);
								}
							}));
							break;
						case "App_ShowWebSite":
							this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
								if (page6 != null)
								{
									page6.grid1_MouseLeftButtonUp(null, null);
								}
							}));
							break;
						case "App_ShowManual":
							this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
								if (page6 != null)
								{
									page6.grid2_MouseLeftButtonUp(null, null);
								}
							}));
							break;
						case "App_ShowSchool":
							this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
								if (page6 != null)
								{
									page6.grid_school_MouseLeftButtonUp(null, null);
								}
							}));
							break;
						// Opens the address stored as APIDocumentUrl through Process.Start; an
						// empty setting does nothing.
						case "App_ShowAPIDocument":
							this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
								String strUrl = Func.GetAppGlobalPermanentData("APIDocumentUrl", "", false).ToString();
								if (strUrl != "")
								{
									Process.Start(new ProcessStartInfo(strUrl));
								}
							}));
							break;



						#endregion

						// ShowMainWindow gets the same arguments that SYSTEM_EXIT uses before
						// closing.
						case "App_ShowMainWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
								try
								{
									ShowMainWindow(true, -1, -1, -1, false, false);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
						case "App_ShowHelpWindow":
							this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
								try
								{
									if (helpWin == null || !helpWin.IsLoaded)
									{
										helpWin = new HelpWindow();
									}
									helpWin.Topmost = true;
									helpWin.Show();
									helpWin.Activate();
									helpWin.Topmost = false;

									Common.ShowWindowInCurrentScreen(helpWin);
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}));
							break;
                        // A second-level switch on strParam; unknown commands are ignored.
                        case "App_AppManagerConsole":
                            switch (struArg.strParam)
                            {
                                // Two operations are posted at the same priority, and the
                                // Dispatcher runs same-priority operations in order. First, every
                                // window except the main one is hidden and the main window is
                                // shown; then CloseSystem runs with three true arguments.
                                case "SYSTEM_EXIT":
									{
										this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
											try
											{
												foreach (Window win in Application.Current.Windows)
												{
													if (win != Application.Current.MainWindow)
													{
														win.Hide();
													}
												}
												ShowMainWindow(true, -1, -1, -1, false, false);
											}
											catch (Exception ex)
											{
												Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
											}
										}));

										Func.SystemLogger(LogStatus.INFO, this, "CloseSystem from App_AppManagerConsole SYSTEM_EXIT");
										this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
											try
											{
												bool DoNotCheckStrategyAlert = true;
												CloseSystem(DoNotCheckStrategyAlert, true, true);
											}
											catch (Exception ex)
											{
												Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
											}
										}));

									}
                                    break;
                                // In TW builds with DoNotCloseSystemWhenAppRunning set to "1", the
                                // system closes only when CheckAppRunning, given pvparam or "",
                                // returns false; otherwise the request is dropped. In all other
                                // cases, CloseSystem runs with that flag passed as false.
                                case "SYSTEM_EXIT_FORCE":
									{
										Func.SystemLogger(LogStatus.INFO, this, "CloseSystem from App_AppManagerConsole SYSTEM_EXIT_FORCE");

										String strDoNotCloseSystemWhenAppRunning = Func.GetAppGlobalPermanentData("DoNotCloseSystemWhenAppRunning", "0");
										Func.SystemLogger(LogStatus.INFO, Application.Current, "CloseSystem from App_AppManagerConsole SYSTEM_EXIT_FORCE DoNotCloseSystemWhenAppRunning=" + strDoNotCloseSystemWhenAppRunning);

										if (Common.IsTW && strDoNotCloseSystemWhenAppRunning == "1")
										{
											String strFinancialProduct = "";
											if (!String.IsNullOrEmpty(struArg.pvparam))
											{
												strFinancialProduct = struArg.pvparam;
											}

											if (!CheckAppRunning(strFinancialProduct))
											{
												this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
													try
													{
														bool DoNotCheckStrategyAlert = true;
														bool DoNotCloseSystemWhenAppRunning = false;
														CloseSystem(DoNotCheckStrategyAlert, DoNotCloseSystemWhenAppRunning, true);

													}
													catch (Exception ex)
													{
														Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
													}
												}));
											}
										}
										else
										{
											this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
												try
												{

													bool DoNotCheckStrategyAlert = true;
													bool DoNotCloseSystemWhenAppRunning = false;
													CloseSystem(DoNotCheckStrategyAlert, DoNotCloseSystemWhenAppRunning, true);

												}
												catch (Exception ex)
												{
													Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
												}
											}));
										}
									}
									break;
                                // Logs out on the UI thread through TCLogInOut with false and -1.
                                case "LOG_OUT": //登出帳號
									{
										this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
											try
											{
												Func.SystemLogger(LogStatus.INFO, this, "[HandleMemberAPIOnSetTopic] LOG_OUT call TCLogInOut");

												TCLogInOut(false, -1);

											}
											catch (Exception ex)
											{
												Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
											}
										}));
									}
									break;
                                // Calls ReStartAppManager(false) on the UI thread.
                                case "RESTART_APPMANAGER":
									{
										this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
											try
											{
												Func.SystemLogger(LogStatus.INFO, this, "[HandleMemberAPIOnSetTopic] RESTART_APPMANAGER call ReStartAppManager");

												ReStartAppManager(false);

											}
											catch (Exception ex)
											{
												Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
											}
										}));
									}
									break;
                                // Calls Common.ImportAllSetting(false) directly on the draining
                                // thread.
                                case "IMPORT_SETTING": //20211022 匯入設定
									{
										Func.SystemLogger(LogStatus.INFO, this, "[HandleMemberAPIOnSetTopic] IMPORT_SETTING call ReStartAppManager");

										Common.ImportAllSetting(false);
									}
									break;
                                default:
                                    break;
                            }
                            break;

                        // strParam is "OK,<folder>", and processes are closed only when the first
                        // field is exactly OK. Matching is by path prefix under AppRootPath plus
                        // AppFiles\, so "A0007" also matches a folder named "A00078". Each match
                        // is killed and waited for in turn, then removed from list_wait_app_close.
                        case "App_CloseApp":
                            {
                                String[] a_param = struArg.strParam.Split(',');

                                if (a_param.Length > 1)
                                {
                                    if (a_param[0] == "OK")
                                    {
                                        String strNeedClose = a_param[1];

                                        List<Process> list_close_process = new List<Process>();

                                        try
                                        {

                                            // WMI supplies the executable path of every process,
                                            // joined to Process.GetProcesses by process ID;
                                            // processes without a path are skipped. If the WMI
                                            // query fails, the fallback reads each process's
                                            // MainModule and skips any process where that throws.
                                            using (ManagementObjectSearcher mos = new ManagementObjectSearcher($"SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                            using (var results = mos.Get())
                                            {
                                                foreach (var item in Process.GetProcesses().Join(results.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new
                                                {
                                                    Process = p,
                                                    Path = (string)mo["ExecutablePath"],
                                                    CommandLine = (string)mo["CommandLine"],
                                                }))
                                                {
                                                    try
                                                    {
                                                        if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + strNeedClose))
                                                        {
                                                            list_close_process.Add(item.Process);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {

                                                    }

                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                            Process[] pros = Process.GetProcesses();
                                            foreach (Process pro in pros)
                                            {
                                                try
                                                {

                                                    if (pro.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + strNeedClose))
                                                    {
                                                        list_close_process.Add(pro);
                                                    }

                                                }
                                                catch (Exception ex2)
                                                {

                                                }
                                            }

                                        }


                                        if (list_close_process.Count > 0)
                                        {
                                            foreach (Process pro in list_close_process)
                                            {
                                                try
                                                {
                                                    pro.Kill();
                                                    // WaitForExit has no timeout, so the draining thread
                                                    // blocks until each killed process has ended.
                                                    pro.WaitForExit();

                                                    Func.SystemLogger(LogStatus.INFO, Application.Current, strNeedClose + " process is killed");
                                                    if (list_wait_app_close.Contains(pro))
                                                    {
                                                        list_wait_app_close.Remove(pro);
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            break;

                        // Runs the same kill sequence for the fixed ID A00078, triggered only when
                        // strParam is exactly "OK". Afterwards, when hash_update_app holds that ID
                        // and NewAppManager is "1" or "2", or MainWindowPostfix is "4", its list
                        // item is found and updated.
                        case "App_CloseApp_TickDownloader":
                            if (strParam == "OK")
                            {
                                String strTCAppID = "A00078";
                                List<Process> list_close_process2 = new List<Process>();

                                try
                                {
                                    using (ManagementObjectSearcher mos = new ManagementObjectSearcher($"SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                    using (var results = mos.Get())
                                    {
                                        foreach (var item in Process.GetProcesses().Join(results.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new
                                        {
                                            Process = p,
                                            Path = (string)mo["ExecutablePath"],
                                            CommandLine = (string)mo["CommandLine"],
                                        }))
                                        {
                                            try
                                            {
                                                if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + strTCAppID))
                                                {
                                                    list_close_process2.Add(item.Process);
                                                }
                                            }
                                            catch (Exception ex)
                                            {

                                            }

                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                    Process[] pros = Process.GetProcesses();
                                    foreach (Process pro in pros)
                                    {
                                        try
                                        {

                                            if (pro.MainModule.FileName.StartsWith(Prop.AppRootPath + "AppFiles\\" + strTCAppID))
                                            {
                                                list_close_process2.Add(pro);
                                            }

                                        }
                                        catch (Exception ex2)
                                        {

                                        }
                                    }

                                }

                                if (list_close_process2.Count > 0)
                                {
                                    foreach (Process pro in list_close_process2)
                                    {
                                        try
                                        {
                                            pro.Kill();
                                            pro.WaitForExit();

                                            Func.SystemLogger(LogStatus.INFO, Application.Current, strTCAppID + " process is killed");
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

                                        }
                                    }
                                }


                                if (hash_update_app.Contains(strTCAppID) && (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4"))
                                {
                                    // 升級
                                    foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                    {
                                        if (item != null && item.appId == strTCAppID)
                                        {
                                            if (self.hash_update_app.ContainsKey(item.appId))
                                            {
                                                // 若升級失敗，會恢復原來執行的應用程式
                                                hash_waitToExec_app[strTCAppID] = strTCAppID;

                                                item.DoUpdate(null, 2, false, true, false, false);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            break;

                        case "App_ShowSlicedSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                try
                                {
                                    menu_Click(menu_sliced, null);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));

                            break;
                        case "App_ShowSpreadStrategySettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                try
                                {
                                    menu_Click(menuItem_spread_strategy_setting, null); // 20211014 直接開啟StrategyOpenManager
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;
                        // Unlike the other windows, an existing loaded invest window triggers
                        // investGropuSetting.Reload, and the window is shown without toggling
                        // Topmost.
                        case "App_ShowInvestGroupSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                try
                                {
                                    if (investWin == null || !investWin.IsLoaded)
                                    {
                                        investWin = new InvestGroupSettingWindow();
                                    }
                                    else
                                    {
                                        investGropuSetting.Reload();
                                    }
                                    investWin.Show();
                                    investWin.Activate();
                                    Common.ShowWindowInCurrentScreen(investWin);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;
						
					}



                }
			}
			catch (Exception ex)
			{
                // Any synchronous failure in a case lands here and is logged. The loop does not
                // resume, so the remaining topics stay queued.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}

		}

		#endregion
    }
}
