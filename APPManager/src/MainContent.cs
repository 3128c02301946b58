/*
 * Takes the app list fetched from a server (or a cached copy), keeps it as the current list, and
 * brings the download manager's app views, local app folders, desktop shortcuts and controller
 * installs in line with it. When NewAppManager is "2" the text is a JSON array of app objects;
 * otherwise it is an object of arrays keyed CATE, DEL, HIDE and ADD. Per-app UI work is posted to
 * the WPF dispatcher, and the calling thread waits on the shared Done event until each post
 * finishes. After the per-app pass, sorting and pruning posts are queued without waiting, then
 * flags are set, a finished message is sent, and the app and controller lists are refreshed.
 */
using APPManager.Download;
using CefSharp;
using CefSharp.Wpf;
using CertificateManager;
using I4Framework;
using LogStatus = I4Framework.Define.LogStatus;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadINI;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;
using TCoreAPI;

namespace APPManager
{
	public partial class MainContent : System.Windows.Controls.UserControl {

		/// <summary>
		/// Must run on a thread other than the control's dispatcher thread: each per-app step posts
		/// work with BeginInvoke and then blocks on Done.WaitOne, which only returns once the
		/// dispatcher has run that post. isCache is passed in by the caller and is only read in the
		/// array format, where it decides whether tags are reloaded on existing items; appListUrl
		/// is the source used for the repeated-empty-response check.
		/// </summary>
		void UpdateAppListFromJsonString(string data, bool isCache, string appListUrl)
		{
			try
			{
				// A new non-blank payload replaces the kept list and is persisted as "AppIdList".
				// If the payload equals the kept list, nothing is stored and the rest of the
				// method still runs on json_appIdList, so an unchanged list still refreshes the
				// UI.
				if (json_appIdList != data && data.Trim() != "")
				{
					I4Framework.Func.SystemLogger(LogStatus.DEBUG, System.Windows.Application.Current, "[UpdateAppListFromJsonString] get app list data ok!!");

					json_appIdList = data;

					I4Framework.Func.SetAppPermanentData("AppIdList", json_appIdList);

					// A good payload resets the set of URLs that have returned an empty list, so
					// the warning below needs two empty replies in a row from the same URL.
					this.list_applist_error_server.Clear();
				}
				else if (data.Trim() == "")
				{
					I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "[UpdateAppListFromJsonString] app list data is empty");

					if (appListUrl != "")
					{
						if (list_applist_error_server.Contains(appListUrl))
						{
							ShowSystemTrayMessage(Common.login_window_title, I4Framework.Func.GetResource("APPM.k106", "App list error").ToString(), "", "", "", false, 0, 0, "", "", "", "", true, m_titleColor, m_contentColor, m_bgColor);
						}
						else
						{
							list_applist_error_server.Add(appListUrl);
						}
					}
				}
				else if (data.Trim() == "[]")
				{
					I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "[UpdateAppListFromJsonString] app list data = " + data);

					json_appIdList = data;

					I4Framework.Func.SetAppPermanentData("AppIdList", json_appIdList);

					this.list_applist_error_server.Clear();
				}
				// Collects the ids the server list keeps. The pruning passes near the end remove
				// any UI item whose id is not in here, so an entry that is skipped or rejected
				// below disappears from the views.
				System.Collections.Generic.List<string> add_appid = new System.Collections.Generic.List<string>();
				// Array format: each element is one app object with appid, appname,
				// target_audience, force_update, category and optional tags, forceBetaVersion,
				// forceReleaseVersion, review and release blocks.
				if (NewAppManager == "2")
				{

					// The cast gives null when the kept text does not deserialize to an array, for
					// example when it is blank or is a JSON object. In that case the list is
					// rebuilt from the local app folders.
					JArray appListContent = JsonConvert.DeserializeObject(json_appIdList) as JArray;

					if (appListContent == null)
					{
						appListContent = new JArray();

						// Walks every folder under AppFiles recursively and uses each folder's
						// name as an app id; log folders ending in "_Logs" are skipped.
						// GetDirectories throws if AppFiles is missing, and the outer catch then
						// ends the update.
						foreach (var the_dir in Directory.GetDirectories(Prop.AppRootPath + "AppFiles", "*", SearchOption.AllDirectories))
						{
							var di = new DirectoryInfo(the_dir);
							var appid = di.Name;

							if (appid.EndsWith("_Logs"))
								continue;

							JObject appitem = new JObject();
							appitem["appid"] = appid;
							// Only folders whose AppInfo.xml yields an APPVER become entries. The
							// APPNAME key is read without a check, so a map with APPVER but no
							// APPNAME throws and ends the update.
							var appInfoMap = APPManager.Download.AppInfo.GetAppInfoMap(the_dir + "\\AppInfo.xml", this, true);
							if (appInfoMap != null && appInfoMap.ContainsKey("APPVER"))
							{
								appitem["appname"] = appInfoMap["APPNAME"];
								appitem["target_audience"] = "";
								appitem["force_update"] = "";
								appitem["category"] = "";
								JObject release = new JObject();
								// Status "12" is the one value the release filter below accepts,
								// so every rebuilt entry passes it and is shown.
								release["status_code"] = "12";
								release["force_update"] = "";
								release["version"] = appInfoMap["APPVER"];
								release["description"] = appInfoMap["APPNAME"];
								release["update_info"] = appInfoMap["APPNAME"];
								appitem["release"] = release;

								appListContent.Add(appitem);
							}
						}

						// Re-enters with the rebuilt array as a fresh payload and then returns, so
						// the rest of this call does not run a second time. The recursion stops
						// after one level: even with no folders found, the text is "[]", which
						// deserializes to an empty JArray rather than null.
						this.UpdateAppListFromJsonString(appListContent.ToString(Newtonsoft.Json.Formatting.None), false, appListUrl);

						return;
					}

					if (appListContent != null)
					{
						foreach (JObject pt in appListContent)
						{
							bool appIsInstalled = false;
							// The direct JValue casts require appid, appname, target_audience,
							// force_update and category on every entry. A missing one gives null,
							// ToString throws, and the outer catch ends the whole update,
							// including for the entries after it.
							string appid = ((JValue)pt["appid"]).ToString();
							string appname = ((JValue)pt["appname"]).ToString();
							// A locally configured name in dict_appName overrides the server's
							// appname, both for display and for dict_appid_app_name.
							if (dict_appName.ContainsKey(appid))
							{
								appname = dict_appName[appid];
							}
							string target_audience = ((JValue)pt["target_audience"]).ToString();
							string force_update = ((JValue)pt["force_update"]).ToString();
							string category = ((JValue)pt["category"]).ToString();

							string status_code = "0";
							string version = "";
							string description = "";
							string updatedAt = "";
							string update_info = "";

							JArray jarray_tag = null;
							if (pt["tags"] != null)
							{
								jarray_tag = pt["tags"] as JArray;
							}


							string forceBetaVersion = "";
							string forceReleaseVersion = "";
							if (pt["forceBetaVersion"] != null)
							{
								forceBetaVersion = ((JValue)pt["forceBetaVersion"]).ToString();
							}
							if (pt["forceReleaseVersion"] != null)
							{
								forceReleaseVersion = ((JValue)pt["forceReleaseVersion"]).ToString();
							}

							I4Framework.Func.SystemLogger(LogStatus.DEBUG, System.Windows.Application.Current, "[UpdateAppListFromJsonString] appid=" + appid + " forceBetaVersion=" + forceBetaVersion + " forceReleaseVersion=" + forceReleaseVersion);

							// Picks the version that forces an update. By default it is the
							// release one. In review mode a non-empty beta version replaces it
							// when the release version is empty, or when CompareVersion2(beta,
							// release) returns true. Example: review mode, forceReleaseVersion ""
							// and forceBetaVersion "1.2" gives "1.2".
							string forceui_version = forceReleaseVersion;
							if (isReviewVersion && !string.IsNullOrEmpty(forceBetaVersion))
							{
								if (string.IsNullOrEmpty(forceReleaseVersion))
								{
									forceui_version = forceBetaVersion;
								}

								if (!string.IsNullOrEmpty(forceReleaseVersion) && CompareVersion2(forceBetaVersion, forceReleaseVersion))
								{
									forceui_version = forceBetaVersion;
								}
							}

							string info_file = AppFilesPath + appid + "\\" + "AppInfo.xml";
							// Any earlier force mark for this app is dropped first, so an app no
							// longer marked by the server stops being forced.
							if (dict_force_update.ContainsKey(appid))
							{
								dict_force_update.Remove(appid);
							}
							// Only installed apps, meaning those with an AppInfo.xml, get a force
							// mark. If the file has APPVER, the mark is set only when
							// CompareVersion2(forced, installed) returns true. If the map is null
							// or lacks APPVER, any non-empty forced version marks the app.
							if (System.IO.File.Exists(info_file))
							{
								try
								{
									var map = APPManager.Download.AppInfo.GetAppInfoMap(info_file, System.Windows.Application.Current, true);
									if (map != null && map.ContainsKey("APPVER"))
									{
										if (!string.IsNullOrEmpty(forceui_version) && !string.IsNullOrEmpty(map["APPVER"]) && CompareVersion2(forceui_version, map["APPVER"]))
										{
											dict_force_update[appid] = forceui_version;

											I4Framework.Func.SystemLogger(LogStatus.DEBUG, System.Windows.Application.Current, "[UpdateAppListFromJsonString] appid=" + appid + " version=" + map["APPVER"] + " force_ver=" + forceui_version + " --> 需要強制更新");
										}
									}
									else
									{
										if (!string.IsNullOrEmpty(forceui_version))
										{
											dict_force_update[appid] = forceui_version;
											I4Framework.Func.SystemLogger(LogStatus.DEBUG, System.Windows.Application.Current, "[UpdateAppListFromJsonString] appid=" + appid + " force_ver=" + forceui_version + " --> 需要強制更新");
										}
									}
								}
								catch (Exception ex)
								{
									Logger.Exception(this, ex);
								}
							}
							// The review block is used in review mode when present; otherwise the
							// release block is used. If neither exists, the entry gets no status,
							// is never added to add_appid, and is later pruned from the views.
							JObject release_refer = null;
							bool useReview = false;
							if (isReviewVersion && pt["review"] != null)
							{
								release_refer = pt["review"] as JObject;
								useReview = true;
							}
							if (release_refer == null)
							{
								if (pt["release"] != null)
									release_refer = pt["release"] as JObject;
							}
							if (release_refer != null)
							{
								if (release_refer["status_code"] != null)
								{
									status_code = ((JValue)release_refer["status_code"]).ToString();
								}
								if (release_refer["force_update"] != null)
								{
									force_update = ((JValue)release_refer["force_update"]).ToString();
								}

								// Review entries are accepted with status "06", "08" or "12";
								// release entries only with "12". A rejected entry is skipped
								// before the version dictionaries or the UI are touched and stays
								// out of add_appid.
								if (useReview)
								{
									if (status_code != "06" && status_code != "08" && status_code != "12")
									{
										continue;
									}
									else
									{
										add_appid.Add(appid);
									}
								}
								else
								{
									if (status_code != "12")
									{
										continue;
									}
									else
									{
										add_appid.Add(appid);
									}
								}

								if (release_refer["version"] != null)
								{
									version = ((JValue)release_refer["version"]).ToString();
								}
								if (release_refer["description"] != null)
								{
									description = ((JValue)release_refer["description"]).ToString();
								}

								if (release_refer["updatedAt"] != null)
								{
									updatedAt = ((JValue)release_refer["updatedAt"]).ToString();
								}

								if (release_refer["update_info"] != null)
								{
									update_info = ((JValue)release_refer["update_info"]).ToString();
								}

								// The server version, update text and display name are recorded
								// only for accepted entries; other parts of the control read these
								// per-id dictionaries.
								dict_appid_server_ver[appid] = version;
								dict_appid_update_info[appid] = update_info;
								dict_appid_app_name[appid] = appname;

								// Syncs the FORCE key in the installed AppInfo.xml with the
								// server's flag. The file is rewritten only when the value
								// differs. appIsInstalled becomes true only when this read
								// succeeds, so an unreadable file counts as not installed.
								if (System.IO.File.Exists(info_file))
								{
									try
									{
										I4Framework.Serializable.Property<string, string> map = new I4Framework.Serializable.Property<string, string>();
										using (XmlTextReader reader = new XmlTextReader(info_file))
										{
											map.ReadXml(reader);
											// The reader is closed before the writer opens the
											// same path, because the file is being overwritten in
											// place.
											reader.Close();
											if (!map.ContainsKey("FORCE") || map["FORCE"] != force_update)
											{
												map["FORCE"] = force_update;
												using (XmlTextWriter writer2 = new XmlTextWriter(info_file, System.Text.Encoding.UTF8))
												{
													writer2.Formatting = System.Xml.Formatting.Indented;
													map.WriteXml(writer2);
													writer2.Close();
												}

											}
										}
										appIsInstalled = true;

									}
									catch (Exception ex)
									{
										I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
									}
								}

								// Reset before posting, so the WaitOne below blocks until this
								// entry's dispatcher work has run. The finally in the post always
								// sets Done, even after an exception, so the worker is never left
								// waiting.
								Done.Reset();
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
								new System.Threading.ThreadStart(() =>
								{
									try
									{
										bool hasUI = false;

										bool shouldUpdateVersion = false;

										AppListItemBig2 item1_1 = null;
										// Existing UI is found by appid. Only a match in the
										// big-tile list sets shouldUpdateVersion, which later
										// triggers CheckVersion on the small item.
										foreach (var item in list_appListItemBig2)
										{
											if (item != null && item.appId == appid)
											{
												hasUI = true;
												shouldUpdateVersion = true;
												item1_1 = item;
												break;
											}
										}
										if (item1_1 != null)
										{
											item1_1.forceUpdate = force_update;
										}

										AppListItemSmall item2_1 = null;
										// Every child of AppManagement's panel is cast to
										// AppListItemSmall. A child of any other type throws here,
										// and the catch below skips the rest of this entry's UI
										// work.
										foreach (var item in AppManagement.self.stackPanel.Children)
										{
											if (((AppListItemSmall)item).appId == appid)
											{
												hasUI = true;
												item2_1 = (AppListItemSmall)item;
												break;
											}
										}
										if (item2_1 != null)
										{
											item2_1.forceUpdate = force_update;
										}

										// New items are built only when no view has this app.
										// add_appid always holds appid at this point, because
										// rejected entries continue before reaching here.
										if (!hasUI && add_appid.Contains(appid))
										{
											item1_1 = new AppListItemBig2(appid,
												appname,
												version,
												status_code,
												category,
												force_update,
												target_audience);


											list_appListItemBig2.Add(item1_1);

											item1_1.appTag.appid = appid;
											item1_1.appTag.StartLoadTag(jarray_tag);

											// With no saved order, the big tile goes straight into
											// AppList3. With a saved order, the sorting pass near
											// the end adds the tiles in order instead.
											if (AppItemOrder.Count == 0)
											{
												AppList3.self.AddAppListItem(item1_1);
											}

											item2_1 = new AppListItemSmall(appid,
												appname, version,
												status_code, category,
												force_update, description, updatedAt, update_info);
											list_appListItemSmall.Add(item2_1);

											if (MainWindowPostfix == "4")
											{
												var item2_2 = new AppListItemSmall2(appid,
																	appname, version,
																	status_code, category,
																	force_update, description, updatedAt, update_info);
												list_appListItemSmall2.Add(item2_2);
											}

											// The small management item, and in layout "4" the
											// second management entry and the menu item, are added
											// only for apps found installed above.
											if (appIsInstalled)
											{
												AppManagement.self.AddItem(item2_1);

												if (MainWindowPostfix == "4")
												{
													AppManagement2.self.AddItem(appid);
													this.AddAppMenuItem(appid, appname);
												}
											}
										}
										else
										{
											if (item1_1 != null)
											{
												// Tags are reloaded on an existing tile only for a
												// live server payload, not when replaying a cached
												// one.
												if (!isCache)
												{
													item1_1.appTag.appid = appid;
													item1_1.appTag.StartLoadTag(jarray_tag);
												}
												item1_1.appName = appname;
												item1_1.text.Text = appname;
												// The category label is set only when hash_cate_des
												// has an entry for category plus the current
												// culture. In this format that table is filled only
												// by the other format's CATE block.
												if (hash_cate_des.ContainsKey(category + Prop.AppCulture))
												{
													item1_1.text_category.Text = hash_cate_des[category + Prop.AppCulture].ToString();
												}
												item1_1.statusCode = status_code;
												item1_1.appNewVersion = version;

												item1_1.text_targetAudience.Text = target_audience;
											}
											if (item2_1 != null)
											{
												item2_1.appName = appname;
												item2_1.statusCode = status_code;
												item2_1.appNewVersion = version;
												item2_1.description = description;
												item2_1.text.Text = item2_1.appName;
												item2_1.text_newVersion.Text = item2_1.appNewVersion;
												// Keeps the part of updatedAt before the first space
												// and turns dashes into slashes, so "yyyy-MM-dd
												// HH:mm" shows as "yyyy/MM/dd"; an empty value stays
												// empty.
												item2_1.text_updatedAt.Text = updatedAt.Split(new char[] { ' ' })[0].Replace("-", "/");
												item2_1.SetUpdateInfo(update_info, item2_1.description);

												if (shouldUpdateVersion)
												{
													item2_1.CheckVersion(version);
												}

											}
										}

									}
									catch (Exception ex)
									{
										I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
									}
									finally
									{
										Done.Set();
									}
								}));

								Done.WaitOne();
							}
						}
					}
				}
				else
				{
					// Object format: a dictionary of arrays. DEL and ADD are indexed without a
					// check, so a payload lacking either throws and the outer catch ends the
					// update. A null result, for example from blank text, fails the same way.
					rootdict = JsonConvert.DeserializeObject<
													System.Collections.Generic.Dictionary<string, JArray>
												>(json_appIdList);

					//category table
					if (hash_cate_des != null)
						hash_cate_des.Clear();

					// Rebuilds the category text table. Keys are the category code plus a culture
					// name, for example "3en-US", and lookups add Prop.AppCulture the same way.
					if (rootdict.ContainsKey("CATE"))
					{
						JArray cat = rootdict["CATE"];
						foreach (JToken obj in cat)
						{
							JObject tempobj = obj as JObject;


							// Every property value is cast to string; each CATE object needs CATE
							// and DES keys.
							var dict = tempobj.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
							string key = dict["CATE"];
							// DES holds three '|'-separated names: en-US, zh-CHT and zh-CHS. An
							// empty second or third part falls back to the first; for example
							// "Tools|T2|" gives Tools, T2, Tools. Fewer than three parts throws,
							// and since there is no per-item catch here, the whole update ends.
							string[] value = dict["DES"].Split('|');

							// A localized resource "AppCategory.k" plus the code, when it exists,
							// wins over DES for all three cultures.
							string res = I4Framework.Func.GetResource("AppCategory.k" + key, "").ToString();
							if (res != "")
							{
								hash_cate_des[key + "en-US"] = res;
								hash_cate_des[key + "zh-CHT"] = res;
								hash_cate_des[key + "zh-CHS"] = res;
							}
							else
							{
								hash_cate_des[key + "en-US"] = value[0];
								hash_cate_des[key + "zh-CHT"] = value[1] == "" ? value[0] : value[1];
								hash_cate_des[key + "zh-CHS"] = value[2] == "" ? value[0] : value[2];
							}

						}

						// Relabels the category headers already shown in the original list layout
						// (NewAppManager "0") from the new table. This post is not awaited. A
						// header whose code is missing from the table throws, and the rest of the
						// headers keep their old text.
						this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
						{
							try
							{
								if (NewAppManager == "0")
								{
									if (AppList.self != null)
									{
										foreach (var obj in AppList.self.stackPanel1.Children)
										{
											AppListCategoryItem cate = obj as AppListCategoryItem;
											if (cate != null)
											{
												cate.text.Text = hash_cate_des[cate.cate + Prop.AppCulture].ToString();
											}
										}
										foreach (var obj in AppList.self.stackPanel2.Children)
										{
											AppListCategoryItem cate = obj as AppListCategoryItem;
											if (cate != null)
											{
												cate.text.Text = hash_cate_des[cate.cate + Prop.AppCulture].ToString();
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
							}
						}));
					}

					// DEL entries with DELC "1" remove an app's local folder and its items from
					// the views. Each entry has its own try, so one bad entry does not stop the
					// others.
					foreach (JObject jobj in rootdict["DEL"])
					{
						try
						{
							var json = jobj.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
							string appid = json["ID"];
							string appversion = json["VER"];

							if (json["DELC"] == "1")
							{
								string dir = AppFilesPath + appid + "\\";
								// Rejects ids whose folder would resolve outside AppFilesPath. For
								// example, an id of "..\x" or an empty id, which resolves to
								// AppFilesPath itself, is logged and skipped.
								if (!IsPathUnderFolder(AppFilesPath, dir))
								{
									I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "[UpdateAppListFromJsonString] invalid app id " + appid);
									continue;
								}
								var appInfoMap = APPManager.Download.AppInfo.GetAppInfoMap(dir + "AppInfo.xml", this, true);
								if (appInfoMap != null)
								{
									// APPDIR and APPEXE build the executable path used to detect a
									// running copy; a map missing either key throws and only this
									// entry is skipped.
									string appPath = dir + appInfoMap["APPDIR"] + "\\" + appInfoMap["APPEXE"];

									string app_zip_password_encode = appInfoMap.ContainsKey("ZIPENCODE") ? appInfoMap["ZIPENCODE"] : ((string)I4Framework.Func.GetAppProperty("AppBinaryEncoding", "UTF-8")).ToString();
									if (app_zip_password_encode.ToUpper().StartsWith("UTF") && app_zip_password_encode.IndexOf("-") < 0)
									{
										app_zip_password_encode = app_zip_password_encode.ToUpper().Replace("UTF", "UTF-");
									}
									var app_zip_password_decode = System.Text.Encoding.GetEncoding(app_zip_password_encode);

									string appname = appInfoMap["APPNAME"];
									if (dict_appName.ContainsKey(appid))
									{
										appname = dict_appName[appid];
									}
									// If ProcessRunning reports the app as running, the method
									// returns right away. That skips the remaining DEL entries,
									// the HIDE and ADD blocks, sorting, pruning, the flags and the
									// finished message.
									if (ProcessRunning(appPath, appid, appname, true, true, 1))
									{
										return;
									}

									try
									{
										// A failure writing the registry value for the app's UID
										// is logged and does not stop the removal.
										I4Framework.Func.WriteRegistry(appInfoMap["UID"], "temp");
									}
									catch (Exception ex)
									{
										I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 2 " + ex.Message + Environment.NewLine + ex.StackTrace);
									}

									I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "App下架，並且設定強制移除App " + appid);

									if (Directory.Exists(dir))
									{
										Common.DeleteDirectory(dir, this);
									}

									// Matches are collected first and removed afterwards, because
									// removing from Children while enumerating it throws.
									if (NewAppManager == "2" || MainWindowPostfix == "4")
									{
										var all_delete2 = new System.Collections.Generic.List<AppListItemSmall>();
										foreach (var item in AppManagement.self.stackPanel.Children)
										{
											var a = item as AppListItemSmall;
											if (a != null && a.appId == appid)
											{
												all_delete2.Add(a);
											}
										}
										foreach (var item in all_delete2)
										{
											AppManagement.self.stackPanel.Children.Remove(item);
										}

										if (MainWindowPostfix == "4")
										{
											var all_delete3 = new System.Collections.Generic.List<AppListItemSmall2>();

											// On TC4 the second management view lists its items in
											// wrapPanel rather than stackPanel, so the children
											// are taken from there.
											var all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.stackPanel.Children));
											if (Common.IsTC4)
											{
												all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.wrapPanel.Children));
											}

											foreach (var item in all_childrens)
											{
												var a = item as AppListItemSmall2;
												if (a != null && a.appId == appid)
												{
													all_delete3.Add(a);
												}
											}
											foreach (var item in all_delete3)
											{
												AppManagement2.self.stackPanel.Children.Remove(item);
											}
										}
									}
									else
									{
										var all_delete = new System.Collections.Generic.List<AppListItem>();
										foreach (var item in AppList.self.stackPanel1.Children)
										{
											var a = item as AppListItem;
											if (a != null && a.appId == appid)
											{
												all_delete.Add(a);
											}
										}
										foreach (var item in all_delete)
										{
											AppList.self.stackPanel1.Children.Remove(item);
										}
									}

									// Records the server-driven removal against the logged-in
									// member, the app id and the version given in the DEL entry.
									Download.LogMemberAction log_member_action = new LogMemberAction();
									log_member_action.LogAction(login_id, appid, appversion, AppRegions, "REMOTE DEL");
								}
							}
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 3 " + ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}

					// HIDE entries delete the desktop shortcut "NAME.lnk". The name must resolve
					// to a path under the desktop folder, so a NAME such as "..\x" is ignored.
					if (rootdict.ContainsKey("HIDE"))
					{
						foreach (JObject jobj in rootdict["HIDE"])
						{
							try
							{
								var json = jobj.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
								if (json.ContainsKey("NAME"))
								{
									string desktop_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop).ToString();
									string shortcut_name = desktop_path + "\\" + json["NAME"] + ".lnk";
									if (IsPathUnderFolder(desktop_path, shortcut_name) && File.Exists(shortcut_name))
									{
										File.Delete(shortcut_name);
									}
								}
							}
							catch (Exception ex)
							{
								I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
							}
						}
					}

					// The controller id list is rebuilt from this payload's ADD entries.
					list_controller.Clear();
					foreach (JObject jobj in rootdict["ADD"])
					{
						try
						{
							var dict = jobj.Properties().ToDictionary(p => p.Name, p => (string)p.Value);
							// The id is added to the keep-set before the other fields are read, so
							// an entry that fails later in parsing still keeps its existing UI
							// from being pruned.
							add_appid.Add(dict["ID"]);
							string appid = dict["ID"];
							string appname = dict["NAME"];
							if (dict_appName.ContainsKey(appid))
							{
								appname = dict_appName[appid];
							}
							string appversion = dict["VER"];
							string category = dict["CATE"];
							string time = dict["TIME"];
							string status = dict["STATUS"];
							// A missing FORCE counts as "0".
							string force_update = dict.ContainsKey("FORCE") ? dict["FORCE"] : "0";

							// A negative category marks a controller rather than an app. A
							// non-numeric CATE makes int.Parse throw, and the per-entry catch
							// skips the entry; WaitOne is not reached in that case.
							if (int.Parse(category) < 0)
							{
								Done.Reset();
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
								new System.Threading.ThreadStart(() =>
								{
									try
									{
										list_controller.Add(appid);
										// The server version is stored before it is read back, so
										// oldversion is the server's version.
										hash_controllerVersion[appid] = appversion;
										bool Update = false;
										bool bAllUpdate = true;
										string oldversion = hash_controllerVersion[appid].ToString();
										string instversion = "";
										string folder = controllerPath + appid + "\\";

										// With no controller folder, a full install is queued.
										// Otherwise CompareVersion(server, installed version from
										// SettingInfo.xml) decides whether a partial update is
										// needed; instversion stays empty when that file cannot be
										// read.
										if (!Directory.Exists(folder))
										{
											Update = true;
											bAllUpdate = true;
										}
										else
										{
											var map = APPManager.Download.AppInfo.GetAppInfoMap(folder + "SettingInfo.xml", this, false);
											if (map != null)
											{
												instversion = map["VERSION"];
											}

											if (CompareVersion(oldversion, instversion))
											{
												Update = true;
												bAllUpdate = false;

											}

										}

										if (Update)
										{
											// The download window is created on the dispatcher
											// thread and owned by the main window unless
											// DoNotShowMainWindow is "1". The failure,
											// download-complete and install-complete handlers are
											// attached before StartDownload, so no event is
											// missed.
											var app = new APPManager.Download.DownloadingApp(appid, appname, instversion, null, time, status, category, false, bAllUpdate, false);
											if (DoNotShowMainWindow != "1")
											{
												app.Owner = System.Windows.Application.Current.MainWindow;
											}
											app.OnFailedEvent += new APPManager.Download.DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
											app.OnDownloadCompletedEvent += new APPManager.Download.DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
											app.OnInstalledCompletedEvent += new APPManager.Download.DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);

											app.StartDownload();
										}
									}
									catch (Exception ex)
									{
										I4Framework.Func.SystemLogger(LogStatus.ERROR, this, "[UpdateAppListFromJsonString] 4 " + ex.Message + Environment.NewLine + ex.StackTrace);
									}
									finally
									{
										Done.Set();
									}
								}));
							}
							else
							{
								// Same FORCE sync as in the array format. Here the reader is
								// closed explicitly, before the writer reopens the file.
								string info_file = AppFilesPath + appid + "\\" + "AppInfo.xml";
								bool appIsInstalled = false;
								if (System.IO.File.Exists(info_file))
								{
									try
									{
										I4Framework.Serializable.Property<string, string> map = new I4Framework.Serializable.Property<string, string>();
										XmlTextReader reader = new XmlTextReader(info_file);
										map.ReadXml(reader);
										reader.Close();
										if (!map.ContainsKey("FORCE") || map["FORCE"] != force_update)
										{
											map["FORCE"] = force_update;
											using (XmlTextWriter writer2 = new XmlTextWriter(info_file, System.Text.Encoding.UTF8))
											{
												writer2.Formatting = System.Xml.Formatting.Indented;
												map.WriteXml(writer2);
												writer2.Close();
											}

										}
										appIsInstalled = true;
									}
									catch (Exception ex)
									{
										I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
									}
								}

								Done.Reset();
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
								new System.Threading.ThreadStart(() =>
								{
									try
									{
										//category table
										if (AppList.self != null)
										{
											bool hasCategoryOnStackpanel1 = false;
											bool hasCategoryOnStackpanel2 = false;

											foreach (var obj in AppList.self.stackPanel1.Children)
											{
												AppListCategoryItem cate = obj as AppListCategoryItem;
												if (cate != null && cate.cate == category)
												{
													hasCategoryOnStackpanel1 = true;
													break;
												}
											}

											foreach (var obj in AppList.self.stackPanel2.Children)
											{
												AppListCategoryItem cate = obj as AppListCategoryItem;
												if (cate != null && cate.cate == category)
												{
													hasCategoryOnStackpanel2 = true;
													break;
												}
											}

											if (!hasCategoryOnStackpanel1)
											{
												AppListCategoryItem item1_3 = new AppListCategoryItem();
												item1_3.cate = category;
												item1_3.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
												if (AppCategoryOrder == "")
													item1_3.Visibility = Visibility.Collapsed;
												AppList.self.stackPanel1.Children.Add(item1_3);
											}
											if (!hasCategoryOnStackpanel2)
											{
												AppListCategoryItem item1_3 = new AppListCategoryItem();
												item1_3.cate = category;
												item1_3.text.Text = hash_cate_des[category + Prop.AppCulture].ToString();
												if (AppCategoryOrder == "")
													item1_3.Visibility = Visibility.Collapsed;
												AppList.self.stackPanel2.Children.Add(item1_3);
											}

										}

										bool hasItem1 = false;
										bool shouldUpdateVersion = false;

										AppListItemBig item1_1 = null;
										AppListItemSmall item2_1 = null;
										AppListItemBig2 item1_2 = null;
										AppListItemSmall2 item2_2 = null;

										// Looks up existing items in the lists of the active
										// layout: "1" uses the big and small lists, while "2" or
										// layout "4" use the big2 list and the management panels.
										// Each found item gets the new force flag.
										if (NewAppManager == "1")
										{
											foreach (var item in list_appListItemBig)
											{
												if (item != null && item.appId == dict["ID"])
												{
													hasItem1 = true;
													shouldUpdateVersion = true;
													item1_1 = item;
													break;
												}
											}
											if (item1_1 != null)
											{
												item1_1.forceUpdate = force_update;
											}

											foreach (var item in list_appListItemSmall)
											{
												var tempitem = item as AppListItemSmall;
												if (tempitem.appId == dict["ID"])
												{
													hasItem1 = true;
													item2_1 = tempitem;
													break;
												}
											}
											if (item2_1 != null)
											{
												item2_1.forceUpdate = force_update;
											}
										}
										else if (NewAppManager == "2" || MainWindowPostfix == "4")
										{
											foreach (var item in list_appListItemBig2)
											{
												if (item != null && item.appId == dict["ID"])
												{
													hasItem1 = true;
													shouldUpdateVersion = true;
													item1_2 = item;
													break;
												}
											}
											if (item1_2 != null)
											{
												item1_2.forceUpdate = force_update;
											}

											foreach (var item in AppManagement.self.stackPanel.Children)
											{
												// Every child is cast directly, so a child of
												// another type throws and ends this entry's UI work.
												if (((AppListItemSmall)item).appId == dict["ID"])
												{
													hasItem1 = true;
													item2_1 = (AppListItemSmall)item;
													break;
												}
											}
											if (item2_1 != null)
											{
												item2_1.forceUpdate = force_update;
											}

											if (MainWindowPostfix == "4")
											{
												var all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.stackPanel.Children));
												if (Common.IsTC4)
												{
													all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.wrapPanel.Children));
												}

												foreach (var item in all_childrens)
												{
													if (((AppListItemSmall2)item).appId == dict["ID"])
													{
														hasItem1 = true;
														item2_2 = (AppListItemSmall2)item;
														break;
													}
												}
												if (item2_2 != null)
												{
													item2_2.forceUpdate = force_update;
												}
											}
										}

										// The original layout's panels are searched as well; a
										// match there also counts as existing UI.
										AppListItem item_3 = null;
										if (AppList.self != null)
										{
											foreach (var obj in AppList.self.stackPanel1.Children)
											{
												AppListItem app = obj as AppListItem;
												if (app != null && app.appId == dict["ID"])
												{
													hasItem1 = true;
													shouldUpdateVersion = true;
													item_3 = app;
													break;
												}
											}
											foreach (var obj in AppList.self.stackPanel2.Children)
											{
												AppListItem app = obj as AppListItem;
												if (app != null && app.appId == dict["ID"])
												{
													hasItem1 = true;
													item_3 = app;
													break;
												}
											}
											if (item_3 != null)
											{
												item_3.forceUpdate = force_update;
											}

											if (MainWindowPostfix == "4")
											{
												var all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.stackPanel.Children));
												if (Common.IsTC4)
												{
													all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.wrapPanel.Children));
												}
												foreach (var item in all_childrens)
												{
													if (((AppListItemSmall2)item).appId == dict["ID"])
													{
														hasItem1 = true;
														item2_2 = (AppListItemSmall2)item;
														break;
													}
												}
												if (item2_2 != null)
												{
													item2_2.forceUpdate = force_update;
												}
											}
										}


										// Builds new items only when no view had this id. STATUS
										// defaults to "12" when absent.
										if (!hasItem1 && add_appid.Contains(dict["ID"]))
										{
											string status_ = "12";
											if (dict.ContainsKey("STATUS"))
											{
												status_ = dict["STATUS"];
											}

											if (NewAppManager == "1")
											{
												// In layout "1" the big tile is created only for
												// installed apps, while the small item always goes
												// into AppManagement. Layouts "2" and "4" below do
												// the reverse: the big tile is always created and
												// the small item is added to the panel only when
												// installed.
												if (appIsInstalled)
												{
													item1_1 = new AppListItemBig(dict["ID"],
													dict["NAME"], dict["VER"],
													status_, dict["CATE"], force_update);
													list_appListItemBig.Add(item1_1);

													if (AppItemOrder.Count == 0)
													{
														AppList2.self.AddAppListItem(item1_1);
													}
												}

												item2_1 = new AppListItemSmall(dict["ID"],
													dict["NAME"], dict["VER"],
													status_, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "",
													time, "");
												list_appListItemSmall.Add(item2_1);

												AppManagement.self.AddItem(item2_1);

												if (MainWindowPostfix == "4")
												{
													var item2_2_4 = new AppListItemSmall2(dict["ID"],
														dict["NAME"], dict["VER"],
														status_, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "",
														time, "");
													list_appListItemSmall2.Add(item2_2_4);

													AppManagement2.self.AddItem(appid);
													this.AddAppMenuItem(appid, appname);
												}
											}
											else if (NewAppManager == "2" || MainWindowPostfix == "4")
											{
												item1_2 = new AppListItemBig2(dict["ID"],
													dict["NAME"], dict["VER"],
													status_, dict["CATE"], force_update, "");
												list_appListItemBig2.Add(item1_2);
												if (AppItemOrder.Count == 0)
												{
													if (AppList3.self != null)
													{
														AppList3.self.AddAppListItem(item1_2);
													}
												}


												item2_1 = new AppListItemSmall(dict["ID"],
													dict["NAME"], dict["VER"],
													status_, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "",
													"", "");
												list_appListItemSmall.Add(item2_1);

												if (MainWindowPostfix == "4")
												{
													var item2_2_4 = new AppListItemSmall2(dict["ID"],
														dict["NAME"], dict["VER"],
														status_, dict["CATE"], force_update, dict.ContainsKey("DES") ? dict["DES"] : "",
														"", "");
													list_appListItemSmall2.Add(item2_2_4);
												}

												if (appIsInstalled)
												{
													AppManagement.self.AddItem(item2_1);

													if (MainWindowPostfix == "4")
													{
														AppManagement2.self.AddItem(appid);
														this.AddAppMenuItem(appid, appname);
													}
												}



											}

											if (AppList.self != null)
											{
												// The original layout's item is inserted right after
												// its category header, in the first panel when
												// installed and the second otherwise. A header found
												// there is made visible unless AppCategoryOrder is
												// empty. Status "06" or "08" selects the second
												// highlight style, and for uninstalled apps also
												// shows the beta marker.
												item_3 = new AppListItem(dict["ID"],
												dict["NAME"],
												dict["VER"],
												status_, dict["CATE"], force_update);

												if (AppCategoryOrder == "")
												{
													item_3.rect.Visibility = Visibility.Collapsed;
												}

												if (status_ == "06" || status_ == "08")
												{
													item_3.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2") as Style;
												}
												else
												{
													item_3.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1") as Style;
												}

												if (appIsInstalled)
												{
													foreach (var obj in AppList.self.stackPanel1.Children)
													{
														AppListCategoryItem cate = obj as AppListCategoryItem;
														if (cate != null && cate.cate == category)
														{
															if (AppCategoryOrder != "")
															{
																cate.Visibility = Visibility.Visible;
															}
															AppList.self.stackPanel1.Children.Insert(AppList.self.stackPanel1.Children.IndexOf(cate) + 1, item_3);
															break;
														}
													}
												}
												else
												{
													foreach (var obj in AppList.self.stackPanel2.Children)
													{
														AppListCategoryItem cate = obj as AppListCategoryItem;
														if (cate != null && cate.cate == category)
														{
															if (AppCategoryOrder != "")
															{
																cate.Visibility = Visibility.Visible;
															}
															AppList.self.stackPanel2.Children.Insert(AppList.self.stackPanel2.Children.IndexOf(cate) + 1, item_3);
															break;
														}
													}

													if (status_ == "06" || status_ == "08")
													{
														item_3.image_beta.Visibility = Visibility.Visible;
													}
													else
													{
														item_3.image_beta.Visibility = Visibility.Collapsed;
													}
												}
											}
										}
										else if (NewAppManager == "1")
										{
											// Refreshes an existing layout-"1" tile and its small
											// item with the server's name, status, version,
											// description and date. CheckVersion runs only when
											// the big tile was found.
											if (item1_1 != null)
											{
												item1_1.appName = appname;
												item1_1.text.Text = appname;
												string status_ = "12";
												if (dict.ContainsKey("STATUS"))
												{
													status_ = dict["STATUS"];
												}
												item1_1.statusCode = status_;
												item1_1.appNewVersion = dict["VER"];

												item2_1.appName = appname;
												item2_1.statusCode = status_;
												item2_1.appNewVersion = dict["VER"];
												item2_1.description = dict.ContainsKey("DES") ? dict["DES"] : "";
												item2_1.text.Text = item2_1.appName;
												item2_1.text_newVersion.Text = item2_1.appNewVersion;
												item2_1.text_updatedAt.Text = time.Split(new char[] { ' ' })[0].Replace("-", "/");
												item2_1.SetUpdateInfo("", item2_1.description);

												if (shouldUpdateVersion)
												{
													item2_1.CheckVersion(dict["VER"]);
												}
											}

										}
										else if (NewAppManager == "2" || MainWindowPostfix == "4")
										{
											// Same refresh for layouts "2" and "4". The small item
											// is updated only if it was found in the management
											// panel.
											if (item1_2 != null)
											{
												item1_2.appName = appname;
												item1_2.text.Text = appname;
												item1_2.text_category.Text = hash_cate_des[dict["CATE"] + Prop.AppCulture].ToString();
												string status_ = "12";
												if (dict.ContainsKey("STATUS"))
												{
													status_ = dict["STATUS"];
												}
												item1_2.statusCode = status_;
												item1_2.appNewVersion = dict["VER"];

												if (item2_1 != null)
												{
													item2_1.appName = appname;
													item2_1.statusCode = status_;
													item2_1.appNewVersion = dict["VER"];
													item2_1.description = dict.ContainsKey("DES") ? dict["DES"] : "";
													item2_1.text.Text = item2_1.appName;
													item2_1.text_newVersion.Text = item2_1.appNewVersion;
													item2_1.text_updatedAt.Text = time.Split(new char[] { ' ' })[0].Replace("-", "/");
													item2_1.SetUpdateInfo("", item2_1.description);

													if (shouldUpdateVersion)
													{
														item2_1.CheckVersion(dict["VER"]);
													}
												}

											}

										}
										else
										{
											// Original layout: refreshes the existing item, sets
											// the highlight style and the beta marker from the
											// status, and checks its version.
											string status_ = "12";
											if (dict.ContainsKey("STATUS"))
											{
												status_ = dict["STATUS"];
											}
											if (item_3 != null)
											{
												item_3.appName = appname;
												item_3.text.Text = appname;
												item_3.statusCode = status_;
												item_3.appNewVersion = dict["VER"];
												if (status_ == "06" || status_ == "08")
												{
													item_3.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle2") as Style;

													item_3.image_beta.Visibility = Visibility.Visible;
												}
												else
												{
													item_3.border_highlight.Style = Func.GetResource("ItemHighLightBorderStyle1") as Style;

													item_3.image_beta.Visibility = Visibility.Collapsed;
												}

												if (shouldUpdateVersion)
												{
													item_3.CheckVersion(dict["VER"]);
												}
											}

										}
									}
									catch (Exception ex)
									{
										I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
									}
									finally
									{
										Done.Set();
									}
								}));
							}

							// Blocks until this entry's dispatcher work has set Done, so entries
							// are applied one at a time and in payload order.
							Done.WaitOne();
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}
				}
				// Sorting runs on the dispatcher after the per-app work and is not awaited. With a
				// saved order, the tiles are rebuilt in that order and re-added to AppList2.
				// SaveAppItemOrder runs whether or not a saved order existed.
				if (NewAppManager == "1")
				{
					//排序
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new System.Threading.ThreadStart(() =>
					{
						try
						{
							if (AppItemOrder.Count > 0)
							{
								var ordered = new System.Collections.Generic.List<AppListItemBig>();
								var unordered = new System.Collections.Generic.List<AppListItemBig>();
								foreach (var item in list_appListItemBig)
								{
									// Insertion by saved position; ids absent from AppItemOrder
									// keep their relative order and go after all ordered ones.
									// Example: order [B, A, C], items [C, X, A, B]: C is placed; A
									// goes before C; B goes before A; X goes to unordered; result [B, A,
									// C, X].
									if (AppItemOrder.IndexOf(item.appId) >= 0)
									{
										if (ordered.Count > 0)
										{
											bool inserted = false;
											foreach (var placed in ordered)
											{
												int itemOrder = AppItemOrder.IndexOf(item.appId);
												int placedOrder = AppItemOrder.IndexOf(placed.appId);

												if (itemOrder < placedOrder)
												{
													ordered.Insert(ordered.IndexOf(placed), item);
													inserted = true;
													break;
												}
											}
											if (!inserted)
											{
												ordered.Add(item);
											}
										}
										else
										{
											ordered.Add(item);
										}
									}
									else
									{
										unordered.Add(item);
									}
								}
								ordered.AddRange(unordered);
								list_appListItemBig = ordered;

								foreach (var item in list_appListItemBig)
								{
									AppList2.self.AddAppListItem(item);
								}
							}

							SaveAppItemOrder();
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}));
				}
				else if (NewAppManager == "2" || MainWindowPostfix == "4")
				{
					//排序
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new System.Threading.ThreadStart(() =>
					{
						try
						{
							if (AppItemOrder.Count > 0)
							{
								var ordered = new System.Collections.Generic.List<AppListItemBig2>();
								var unordered = new System.Collections.Generic.List<AppListItemBig2>();
								foreach (var item in list_appListItemBig2)
								{
									// Same insertion rule as the layout-"1" pass above.
									if (AppItemOrder.IndexOf(item.appId) >= 0)
									{
										if (ordered.Count > 0)
										{
											bool inserted = false;
											foreach (var placed in ordered)
											{
												int itemOrder = AppItemOrder.IndexOf(item.appId);
												int placedOrder = AppItemOrder.IndexOf(placed.appId);

												if (itemOrder < placedOrder)
												{
													ordered.Insert(ordered.IndexOf(placed), item);
													inserted = true;
													break;
												}
											}
											if (!inserted)
											{
												ordered.Add(item);
											}
										}
										else
										{
											ordered.Add(item);
										}
									}
									else
									{
										unordered.Add(item);
									}
								}
								ordered.AddRange(unordered);
								list_appListItemBig2 = ordered;


								if (AppList3.self != null)
								{
									foreach (var item in list_appListItemBig2)
									{
										AppList3.self.AddAppListItem(item);
									}
								}
							}

							SaveAppItemOrder();

						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}));
				}


				//移除server沒有相關資料的app
				if (NewAppManager == "1")
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new System.Threading.ThreadStart(() =>
					{
						try
						{
							foreach (var item in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<AppListItemBig>(list_appListItemBig)))
							{
								if (!add_appid.Contains(item.appId))
								{
									AppList2.self.RemoveAppListItem(item.appId);
								}
							}

							foreach (var item in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<AppListItemSmall>(AppManagement.self.stackPanel.Children)))
							{
								if (!add_appid.Contains(item.appId) && item.btn_cancel.Visibility != Visibility.Visible)
								{
									AppManagement.self.RemoveItem(item);
								}
							}

						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}));
				}
				else if (NewAppManager == "2" || MainWindowPostfix == "4")
				{
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new System.Threading.ThreadStart(() =>
					{
						try
						{
							foreach (var item in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<AppListItemBig2>(list_appListItemBig2)))
							{
								if (!add_appid.Contains(item.appId))
								{
									AppList3.self.RemoveAppListItem(item.appId);
								}
							}

							// Every child is cast to AppListItemSmall; a child of another type
							// throws and ends the rest of this pruning post.
							foreach (var item in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<AppListItemSmall>(AppManagement.self.stackPanel.Children)))
							{
								if (!add_appid.Contains(item.appId) && item.btn_cancel.Visibility != Visibility.Visible)
								{
									AppManagement.self.RemoveItem(item);
								}
							}

							if (MainWindowPostfix == "4")
							{
								var all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.stackPanel.Children));
								if (Common.IsTC4)
								{
									all_childrens = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(AppManagement2.self.wrapPanel.Children));
								}

								// Items removed from the second management view are also removed
								// from the app menu.
								foreach (var item in all_childrens)
								{
									var a = item as AppListItemSmall2;
									if (!add_appid.Contains(a.appId) && a.btn_cancel.Visibility != Visibility.Visible)
									{
										Logger.Debug(this, ".......5 AppManagement2.self.RemoveItem " + a.appId);
										AppManagement2.self.RemoveItem(a.appId);

										this.RemoveAppMenuItem(a.appId);
									}
								}
							}
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					}));
				}
				else
				{
					// Original layout: two separate posts prune the two panels. They share
					// all_delete, and the second post starts a fresh list before collecting.
					var all_delete = new System.Collections.Generic.List<AppListItem>();
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new System.Threading.ThreadStart(() =>
					{
						try
						{
							foreach (var item in AppList.self.stackPanel1.Children)
							{
								AppListItem a = item as AppListItem;
								if (a != null && !add_appid.Contains(a.appId))
								{
									all_delete.Add(a);
								}

							}
							foreach (var item in all_delete)
							{
								AppList.self.stackPanel1.Children.Remove(item);
							}
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}

					}));

					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new System.Threading.ThreadStart(() =>
					{
						try
						{
							all_delete = new System.Collections.Generic.List<AppListItem>();
							foreach (var item in AppList.self.stackPanel2.Children)
							{
								AppListItem a = item as AppListItem;
								if (a != null && !add_appid.Contains(a.appId))
								{
									all_delete.Add(a);
								}

							}
							foreach (var item in all_delete)
							{
								AppList.self.stackPanel2.Children.Remove(item);
							}
						}
						catch (Exception ex)
						{
							I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}

					}));
				}


				// These lines run once the posts are queued, not when they finish, so the sorting
				// and pruning posts may still be pending when the finished message goes out and
				// the app and controller lists refresh.
				this.isFirstLoad = false;
				this.m_hasLoadedAppId = true;

				Func.SendMessage(
					this,
					I4Framework.Define.MessageType.UI_MESSAGE,
					"",
					"LoadAppsIdFromServerFinished");

				UpdateAppList();
				UpdateControllerList();
			}

			catch (Exception ex)
			{
				// Any failure not caught per entry ends the update here and is logged along with
				// the kept list text.
				I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine
					+ ex.StackTrace + " app list data = " + json_appIdList);
			}
		}

		/// <summary>
		/// Returns true only when path resolves strictly inside baseFolder, compared without regard
		/// to case. The base gets exactly one trailing separator, so "C:\Apps\A\" gives "C:\Apps\A"
		/// against "C:\Apps\" and passes. "C:\AppsX\A" fails the prefix test, "C:\Apps\..\B"
		/// resolves to "C:\B" and fails, and "C:\Apps" itself fails the length test. An empty or
		/// null baseFolder means the current directory.
		/// </summary>
		private static bool IsPathUnderFolder(string baseFolder, string path)
		{
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}
	}
}
