/*
 * Handles the system update path and the main window's close and show behavior for this content
 * control. DoSystemUpdate runs on a background thread. It marks NeedUpdate and AppManagerName in
 * update.xml, decrypting and re-encrypting when needed, then shows an update dialog on the UI
 * thread and waits for queued app updates on M2. After that it stops the Apps and TCore processes
 * and calls StartUpdateI4Framework, which launches an updater executable and kills the current
 * process. btn_close_Click and MainWindow_Closing decide whether closing hides the window or shuts
 * the system down, and ShowMainWindow either returns the user to the login window or restores and
 * positions the main window. These methods share static state such as login_id, loginWin,
 * update_queue and need_start_UpdateI4Framework.
 */
using APPManager.Download;
using CertificateManager;
using CertificateManager.Models;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using TCoreAPI;

namespace APPManager
{
	/// <summary>
	/// MainContent.xaml 的互動邏輯
	/// </summary>
	public partial class MainContent : UserControl
	{
		/// <summary>
		/// When true, ShowMainWindow returns at once without touching any window.
		/// </summary>
		bool isClosingSystem = false;

		#region static object


		/// <summary>
		/// 命令列傳入的參數
		/// </summary>
		#endregion

		#region Update 相關

		public static void DoSystemUpdate()
		{
			// The method returns right after starting a new thread, so the caller never waits for
			// the update steps. All the work below runs off the UI thread and reaches WPF objects
			// only through Application.Current.Dispatcher.
			Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] start");
			new System.Threading.Thread(() =>
			{
				try
				{
					// 檢查是否為 Debug Mode (測試環境)
					if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
					{
						Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] DebugMode.txt --> return");
						return;
					}

					// If CheckMCRunning reports true, the update is abandoned. Open loading
					// dialogs are closed on the UI thread, and update.xml is left unchanged.
					if (CheckMCRunning())
					{
						Application.Current.Dispatcher.BeginInvoke(
							 DispatcherPriority.Normal,
							 new ThreadStart(delegate
							 {
								 // Closes every loading-type dialog in the shared dialog list;
								 // dialogs of other types stay open.
								 foreach (DialogWindow w in DialogWindow.list_all_dialogWindow)
								 {
									 if (w.m_type == DialogWindow_TYPE.TYPE_LOADING)
									 {
										 w.Close();
									 }
								 }
							 }
							 )
							 );

						return;
					}

					Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] update update.xml");
					string filepath = Prop.AppRootPath + "update.xml";
					string filepath2 = Prop.AppRootPath + "update_decrypt.xml";

					if (!File.Exists(filepath))
					{
						Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] update.xml not exist --> return");
						return;
					}

					// The writer lock is held across the decrypt, edit and re-encrypt so no other
					// reader sees update.xml half rewritten. It is released after the save, or by
					// the outer catch if an exception occurs before that point.
					Common._readerWriterLock_updateXml.AcquireWriterLock(-1);
					XmlDocument xmlDoc = new XmlDocument();
					// Only the first line is checked. If it contains <root> (trimmed, any case),
					// the file is loaded as plain XML; otherwise it is treated as AES-encrypted.
					// An empty file makes the [0] index throw, and the outer catch then releases
					// the lock and logs the error.
					bool isDecrytFile = File.ReadLines(filepath).ToList()[0].Trim().ToLower().Contains("<root>");
					if (isDecrytFile)
					{
						Func.SystemLogger(LogStatus.DEBUG, null, "[DoSystemUpdate] update.xml is decrypt file");
						xmlDoc.Load(filepath);
					}
					else
					{// 目前內容是加密檔
						FileInfo info = new FileInfo(Assembly.GetEntryAssembly().Location);
						// Common.SetInit receives the entry assembly's folder with a trailing
						// backslash before the decrypt call uses Common.cryptoKey.
						Common.SetInit(info.Directory.FullName + @"\");

						Func.SystemLogger(LogStatus.DEBUG, null, "[DoSystemUpdate] update.xml is encrypt file");
						// Decrypts into update_decrypt.xml. Whether that file exists later decides
						// whether the save step re-encrypts.
						Common.AesDecryptFile(filepath, filepath2, Common.cryptoKey);
						xmlDoc.Load(filepath2);
					}

					// Each property element is expected to hold the key as its first attribute and
					// the value as its second. Matching is by position, not by attribute name, so
					// an element with fewer than two attributes throws.
					XmlNodeList xmlNodeList = xmlDoc.SelectNodes("//property");
					bool find_NeedUpdate = false;
					bool find_ManagerName = false;
					foreach (XmlNode node in xmlNodeList)
					{
						XmlAttributeCollection attrs = node.Attributes;
						if (attrs[0].Value == "NeedUpdate")
						{
							find_NeedUpdate = true;
							// NeedUpdate is forced to 1 whatever its previous value was.
							attrs[1].Value = "1";
						}
						else if (attrs[0].Value == "TCoreCurrVer")
						{
							String value = attrs[1].Value;
						}
						else if (attrs[0].Value == "TCoreNewVer")
						{
							String value = attrs[1].Value;
						}
						else if (attrs[0].Value == "AppManagerName")
						{
							find_ManagerName = true;
							// AppManagerName is overwritten with the current login window title.
							attrs[1].Value = Common.login_window_title;
						}
					}
					// Missing keys are appended as new property elements under the first root
					// element. After these two blocks the document holds both NeedUpdate=1 and
					// AppManagerName.
					if (!find_NeedUpdate)
					{
						XmlAttribute attr1 = xmlDoc.CreateAttribute("key");
						attr1.Value = "NeedUpdate";
						XmlAttribute attr2 = xmlDoc.CreateAttribute("value");
						attr2.Value = "1";
						XmlNode root = xmlDoc.SelectSingleNode("//root");
						XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "property", null);
						node.Attributes.Append(attr1);
						node.Attributes.Append(attr2);

						root.AppendChild(node);
					}
					if (!find_ManagerName)
					{
						XmlAttribute attr1 = xmlDoc.CreateAttribute("key");
						attr1.Value = "AppManagerName";
						XmlAttribute attr2 = xmlDoc.CreateAttribute("value");
						attr2.Value = Common.login_window_title;
						XmlNode root = xmlDoc.SelectSingleNode("//root");
						XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "property", null);
						node.Attributes.Append(attr1);
						node.Attributes.Append(attr2);

						root.AppendChild(node);
					}

					try
					{
						// This branch checks whether update_decrypt.xml exists, not isDecrytFile.
						// If the file exists, the edited XML is saved there, encrypted back over
						// update.xml, and the plain copy is deleted. Otherwise update.xml is saved
						// as plain XML.
						if (File.Exists(filepath2))
						{// 目前內容是解密檔
							FileInfo info = new FileInfo(Assembly.GetEntryAssembly().Location);
							Common.SetInit(info.Directory.FullName + @"\");

							xmlDoc.Save(filepath2);
							Common.AesEncryptFile(filepath2, filepath, Common.cryptoKey);
							File.Delete(filepath2);
						}
						else
						{
							xmlDoc.Save(filepath);
						}
					}
					catch (Exception) { }
					// Save failures are swallowed above, so the lock is released here even when
					// update.xml was not rewritten.
					Common._readerWriterLock_updateXml.ReleaseWriterLock();

					// 是否 PrepareInitial 成功 (確認加解密程式可用)
					if (CheckAliveOrderFromTCore())
					{
						// Wait blocks this background thread until the dialog code has run on the
						// UI thread. The flags and process kills below therefore follow the
						// dialog's creation.
						Application.Current.Dispatcher.BeginInvoke(
								 DispatcherPriority.ContextIdle,
								 new ThreadStart(delegate
								 {
									 try
									 {
										 DialogWindow dialog = new DialogWindow(
											 32, //DialogWindow_SystemUpdate
											 false, 
											 "", "", 
											 true);	//目前語系下是否找的到文字
										 // With no logged-in user, the dialog is made topmost.
										 if (login_id == "")
											 dialog.Topmost = true;
										 try
										 {
											 // The main window becomes the owner when it is shown
											 // and loaded. The login window overrides it when
											 // visible and loaded, which also disables login. Any
											 // exception here falls back to centering on screen.
											 if (DoNotShowMainWindow != "1"
														&& Application.Current.MainWindow.IsLoaded)
												 dialog.Owner = Application.Current.MainWindow;

											 if (loginWin != null && loginWin.Visibility == Visibility.Visible
												 && loginWin.IsLoaded)
											 {
												 dialog.Owner = loginWin;
												 Common.loginData.LoginEnable = false;
											 }

											 // MainWindowPostfix 4 centers the dialog on the
											 // screen.
											 if (MainWindowPostfix == "4")
												 dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
										 }
										 catch (Exception)
										 {
											 dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
										 }

										 // When UseLocalLogin is 1, the dialog is created but
										 // never shown, while the update still proceeds.
										 if(Common.UseLocalLogin != "1")
										 {
											 dialog.Show();
											 dialog.Activate();
										 }
									 }
									 catch (Exception ex)
									 {
										 Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
									 }
								 }
								 )
								 ).Wait();


						// These flags are set before any process is killed. StartUpdateI4Framework
						// does nothing unless need_start_UpdateI4Framework is true.
						need_start_UpdateI4Framework = true;
						isSystemUpdating = true;

						// 先關 Apps 啟動程式
						Logger.Debug(nameof(MainContent), "call KillProcess 38");
						// The M2 check for outdated apps runs only when KillProcess reports that
						// Apps was stopped.
						if (KillProcess("Apps"))
						{
							try
							{
								if (Common.IsM2)
								{
									Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] DetechInstallAppVersion");
									// 檢查正確版次
									dict_appid_install_ver = DetechInstallAppVersion();

									// Queues each app whose installed and server versions are both
									// non-empty and differ, skipping ids already queued. Example:
									// server 2.1 with installed 2.0 queues the app. An empty
									// installed version, or an app with no install entry, is
									// skipped.
									foreach (string appid in dict_appid_server_ver.Keys)
									{
										string server_ver = dict_appid_server_ver[appid];

										if (dict_appid_install_ver.ContainsKey(appid))
										{
											string install_ver = dict_appid_install_ver[appid];

											if (!string.IsNullOrEmpty(install_ver) && !string.IsNullOrEmpty(server_ver)
												&& install_ver != server_ver && !update_queue.Contains(appid))
												update_queue.Add(appid);
										}
									}

									// CheckUpdateQueue2 runs on the UI thread through the static
									// self reference, and this thread waits for it before polling
									// starts.
									if (update_queue.Count > 0)
									{
										Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[DoSystemUpdate] CheckUpdateQueue2");
										Application.Current.Dispatcher.BeginInvoke(
										 DispatcherPriority.ContextIdle,
										 new ThreadStart(delegate
										 {
											 Logger.Debug(nameof(MainContent), "CheckUpdateQueue2.............4");
											 self.CheckUpdateQueue2();
										 }
										 )
									 ).Wait();
									}

									//等待 app update
									Thread app = new Thread(() =>
									{
										// Polls once per second until update_queue is empty. There
										// is no timeout here, so this thread waits as long as any
										// app id stays queued.
										while (update_queue.Count > 0)
										{
											System.Threading.Thread.Sleep(1000);
										}
									});
									app.SetApartmentState(ApartmentState.STA);
									app.Start();
									// Join blocks the update thread on the polling thread, so the
									// kill step below starts only once the queue is empty.
									app.Join();
								}
							}
							catch (Exception e2)
							{
								Func.SystemLogger(LogStatus.ERROR, Application.Current, e2.Message + Environment.NewLine + e2.StackTrace);
							}
						}

						bool close_mc = true;
						Logger.Debug(nameof(MainContent), "call KillProcess 39");
						// Apps is killed again and TCore is killed with close_mc true. The updater
						// starts only if both calls report true, so a failed kill leaves the
						// manager running with isSystemUpdating set.
						if (KillProcess("Apps") && KillProcess("TCore", close_mc))
						{
							StartUpdateI4Framework();
						}
					}
				}
				catch (Exception e)
				{
					// Releases the writer lock only if this thread still holds it. This covers
					// exceptions thrown between acquiring the lock and the normal release.
					if (Common._readerWriterLock_updateXml.IsWriterLockHeld)
						Common._readerWriterLock_updateXml.ReleaseWriterLock();
					Func.SystemLogger(LogStatus.ERROR, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
				}
			}).Start();
		}
		/// <summary>
		/// Picks the updater executable and starts it hidden, passing the login window title and
		/// culture postfix as arguments, then ends the current process. If the chosen executable is
		/// missing, it shows a message and the process keeps running.
		/// </summary>
		static void StartUpdateI4Framework()
		{
			try
			{
				Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[StartUpdateI4Framework] need_start_UpdateI4Framework=" + need_start_UpdateI4Framework);
				if (need_start_UpdateI4Framework)
				{
					// 根據目前環境, 判斷要使用哪個 update 執行檔
					string exeName = Prop.FinalExeName;
					// An empty FinalExeName, or one with no matching file in AppRootPath, falls
					// back to UpdateI4Framework.exe.
					if (exeName == "" || !File.Exists(Prop.AppRootPath + exeName))
						exeName = "UpdateI4Framework.exe";
					string frontName = exeName;
					if (frontName.StartsWith("UpdateI4Framework.exe"))
					{
						// Example: UpdateI4Framework.exe becomes UptI4Framework.exe, which is used
						// instead if it exists. Its two .config files are then copied from the
						// Update-named ones when they are missing. Replace changes every
						// occurrence of Update in the name.
						frontName = frontName.Replace("Update", "Upt");
						if (File.Exists(Prop.AppRootPath + frontName))
						{
							exeName = frontName;

							if (!File.Exists(Prop.AppRootPath + "UptI4Framework.exe.config")
								&& File.Exists(Prop.AppRootPath + "UpdateI4Framework.exe.config"))
								File.Copy(Prop.AppRootPath + "UpdateI4Framework.exe.config", Prop.AppRootPath + "UptI4Framework.exe.config");

							if (!File.Exists(Prop.AppRootPath + "UptI4Framework2.exe.config")
												&& File.Exists(Prop.AppRootPath + "UpdateI4Framework2.exe.config"))
								File.Copy(Prop.AppRootPath + "UpdateI4Framework2.exe.config", Prop.AppRootPath + "UptI4Framework2.exe.config");
						}
					}
					Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[StartUpdateI4Framework] FinalExeName=" + exeName);

					if (File.Exists(Prop.AppRootPath + exeName))
					{
						//請先清除掉, 才不會TCore icon未被清除
						if (m_notifyIcon != null)
						{
							m_notifyIcon.Dispose();
						}

						Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[StartUpdateI4Framework] start UpdateI4Framework");
						ProcessStartInfo ProInfo = new ProcessStartInfo();
						ProInfo.FileName = Prop.AppRootPath + exeName;
						ProInfo.WorkingDirectory = Prop.AppRootPath;
						// The arguments are the LoginWindowTitle resource (falling back to
						// App.Name) followed by the Postfix.<culture> global data, with spaces
						// replaced by [] so the value stays one argument. Example: title My App
						// with postfix X gives My[]AppX. Any extern_args follow after one space.
						ProInfo.Arguments = (Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "").ToString()).Replace(" ", "[]");
						if (extern_args != "")
							ProInfo.Arguments += " " + extern_args;
						ProInfo.WindowStyle = ProcessWindowStyle.Hidden; //無視窗執行
						ProInfo.UseShellExecute = false;
						ProInfo.CreateNoWindow = true;
						Process.Start(ProInfo);
						Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[StartUpdateI4Framework] args = " + ProInfo.Arguments);

						try
						{
							// The mouse hook is removed only when EnableMouseHook is 1. A failure
							// is logged and does not stop the shutdown.
							if (Func.GetAppGlobalPermanentData("EnableMouseHook", "0") == "1")
							{
								MouseHook.UnSetMouseHook();
							}
						}
						catch (Exception e)
						{
							Func.SystemLogger(LogStatus.ERROR, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
						}

						// The detector is stopped first because Kill ends this process at once, so
						// no code after it in this method runs.
						Common.KillAppManagerDetector();
						Process.GetCurrentProcess().Kill();
					}
					else
					{
						Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[StartUpdateI4Framework] " + exeName + " not exist!!");
						// When no updater is found, the process is not killed, so the manager
						// stays up even though Apps and TCore were already stopped.
						System.Windows.MessageBox.Show(Func.GetResource("APPM.k959", "Update Manager not exist").ToString());
					}
				}
			}
			catch (Exception e)
			{
				Func.SystemLogger(LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
			}
		}



		// 要更新的 app_id 佇列


		#endregion

		#region Window Event
		// 主視窗關閉事件
		private static void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			Func.SystemLogger(LogStatus.DEBUG, "APPManager.MainContent", "[MainWindow_Closing]");

			// Closing is cancelled and the window is only hidden, so this handler alone never ends
			// the application. btn_close_Click calls CloseSystem for a real close.
			Application.Current.MainWindow.Hide();
			e.Cancel = true;
		}

		// MainWindow 中的 X 按鈕功能
		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// CloseOption comes from the user setting file: 1 hides the window, 2 closes the
				// system, and empty means ask the user.
				String CloseOption = Util.ReadString("AppManager", "CloseOption", "", user_setting_file);
				if (CloseOption == "")
				{//首次關閉 APPManager
					// The main window is grayed while the modal choice dialog is open and ungrayed
					// after the dialog closes.
					GrayWindow(true);

					CloseOptionWindow closeOptionWindow = new CloseOptionWindow();
					if (DoNotShowMainWindow != "1")
						closeOptionWindow.Owner = Application.Current.MainWindow;
					if (MainWindowPostfix == "4")
						closeOptionWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					closeOptionWindow.ShowDialog();

					GrayWindow(false);

					// Cancelling returns without closing; the gray state was already cleared. If
					// neither radio button is checked, CloseOption stays empty and nothing below
					// runs.
					if (closeOptionWindow.DialogResult == true)
					{
						if (closeOptionWindow.radioBtn_hide.IsChecked == true)
						{
							CloseOption = "1";
						}
						else if (closeOptionWindow.radioBtn_close.IsChecked == true)
						{
							CloseOption = "2";
						}

						// The choice is saved only when do-not-show-again is checked. Otherwise it
						// applies to this click only, and the dialog appears again next time.
						if (closeOptionWindow.checkBox_doNotShowAgain.IsChecked == true)
						{
							Util.WriteString("AppManager", "CloseOption", CloseOption, user_setting_file);
							// 通知其他 Apps MainWindow 設定變更
							Func.SendMessage(this, MessageType.Main, null, "AppManager_ChangeCloseOption");
						}
					}
					else
						return;
				}

				if (CloseOption == "1")
				{//縮小至工具列
					Application.Current.MainWindow.Hide();
				}
				else if (CloseOption == "2")
				{//強制關閉
					Func.SystemLogger(LogStatus.DEBUG, this, "CloseSystem from btn_close_Click");
					CloseSystem();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
			// Also runs after an exception, so the gray overlay is cleared even when the dialog
			// flow was interrupted.
			GrayWindow(false);
		}

		/// <summary>
		/// Guards come first: a closing system, a change-password window in Normal state, or an
		/// update download in progress each make it return. With no logged-in user and a hidden
		/// login window, it either restarts TCore and re-shows login or reports a login failure.
		/// Otherwise it shows and positions the main window on the dispatcher.
		/// </summary>
		public void ShowMainWindow(bool waitTCoreKill = true, double x = -1, double y = -1, int msgCode = -1, bool _needLoadDefaultLayout = false, bool clickNotifyIcon = false)
		{
			// In TW the login id is masked in the log line; elsewhere it is logged as is.
			if (Common.IsTW)
			{
				Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] waitTCoreKill=" + waitTCoreKill + " x=" + x + " y=" + y + " login_id=" + Util.MaskID(login_id) + " _needLoadDefaultLayout=" + _needLoadDefaultLayout +
					" clickNotifyIcon=" + clickNotifyIcon);
			}
			else
			{
				Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] waitTCoreKill=" + waitTCoreKill + " x=" + x + " y=" + y + " login_id=" + login_id + " _needLoadDefaultLayout=" + _needLoadDefaultLayout +
					" clickNotifyIcon=" + clickNotifyIcon);
			}

			if(isClosingSystem)
			{
				Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] isClosingSystem=" + isClosingSystem + " ---> return");
				return;
			}
			try
			{
				foreach (DialogWindow_ChangePassword win in dict_changePwd_win.Values)
				{
					// Only a change-password window in Normal state blocks showing; minimized or
					// maximized ones do not.
					if (win != null && win.WindowState == WindowState.Normal)
					{
						Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] return... do nothing");
						return;
					}
				}

				if (APPManager.Download.CheckSystemUpdateSync.isDownloadingSystemUpdate)
				{
					Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] isDownloadingSystemUpdate is true... do nothing");
					return;
				}

				if (login_id == "" && loginWin != null && loginWin.Visibility != Visibility.Visible)
				{
					// With waitTCoreKill, the steps run in this order: TCore is killed, the login
					// window is shown with login disabled, the member API is prepared, and TCore
					// is reconnected.
					if (waitTCoreKill)
					{
						Logger.Debug(nameof(MainContent), "call KillProcess 40");
						KillProcess("TCore");
						if (loginWin != null)
						{
							loginWin.WindowState = WindowState.Normal;
							loginWin.Show();
							loginWin.Activate();
							if (Common.loginData != null)
								Common.loginData.LoginEnable = false;
						}

						PrepareMemberAPI();
						ConnectTCore(true);

						// msgCode -199 also shows a modal, topmost dialog, owned by the login
						// window when that window is loaded.
						if (msgCode == -199)
						{
							DialogWindow dialog = new DialogWindow(
										88,
										true, "", "", true);	//目前語系下是否找的到文字
							try
							{
								if (loginWin.IsLoaded)
									dialog.Owner = loginWin;

								if (MainWindowPostfix == "4")
									dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							}
							catch (Exception)
							{
								dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							}
							dialog.Topmost = true;
							dialog.ShowDialog();
						}
					}
					else if (login_id == "")
					{
						// Without waitTCoreKill, login and register are re-enabled with a
						// login-fail message. The loading dialog is then closed and cleared on the
						// dispatcher.
						Common.loginData.ErrMsg = Func.GetResource("ErrorMsg.k00", "Login fail").ToString();
						Common.loginData.LoginEnable = true;
						Common.loginData.RegisterEnable = true;
						Dispatcher.BeginInvoke
							(
								DispatcherPriority.Normal,
								new ThreadStart(delegate
								{
									try
									{
										if (Common.loadingDialog != null)
										{
											Common.loadingDialog.Close();
											Common.loadingDialog = null;
										}
									}
									catch (Exception e)
									{
										Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
									}
								}
								)
							);
					}
				}
				else
				{
					// Send is the highest dispatcher priority, so this runs ahead of other queued
					// UI work.
					Dispatcher.BeginInvoke
						(
							DispatcherPriority.Send,
							new ThreadStart(delegate
							{
								try
								{
									// set MainWindow 在 Main.xaml.cs 中, APPManager.exe.config 設定檔的 Postfix 判斷
									if (DoNotShowMainWindow == "1")
									{
										// In hidden-window mode, the window is moved far above the
										// screen (Top -5000) before Show so it does not appear
										// visibly, and it is hidden again below.
										Application.Current.MainWindow.Left = 0;
										Application.Current.MainWindow.Top = -5000;
									}

									//被小化的時候會無法正常開啟MainWindow
									if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
										Application.Current.MainWindow.WindowState = WindowState.Normal;

									//被縮小化的時候再點一次, 會遮住未跳掉的視窗
									Application.Current.MainWindow.Show();
									Application.Current.MainWindow.Activate();


									Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] DoNotShowMainWindow=" + DoNotShowMainWindow);
									if (DoNotShowMainWindow == "1")
									{
										Application.Current.MainWindow.Left = 0;
										Application.Current.MainWindow.Top = -5000;
										Application.Current.MainWindow.Visibility = Visibility.Hidden;

										if (Application.Current.MainWindow.IsLoaded)
											Application.Current.MainWindow.Hide();

										// On a notify-icon click with a logged-in user, M2 loads
										// the default layout and other setups open the app store
										// menu. Without a click, _needLoadDefaultLayout loads the
										// default layout. In every case the method returns without
										// positioning the window.
										if (clickNotifyIcon)
										{
											if (Common.IsM2)
											{
												if (login_id!="")
												{
													Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] LoadDefaultAppLayout");
													run_as_appid = "";
													LoadDefaultAppLayout();
												}
											}
											else
											{
												if (login_id!="")
													menu_Click(menu_appstore, null);
											}
										}
										else if (_needLoadDefaultLayout)
										{
											if (login_id!="")
											{
												Func.SystemLogger(LogStatus.DEBUG, this, "[ShowMainWindow] LoadDefaultAppLayout");
												run_as_appid = "";
												LoadDefaultAppLayout();
											}
										}

										return;
									}

									// appmanager_topmost = 0 apps 不會跟 TCore 走, app 裡設定 MainWindow 置頂也沒作用
									// appmanager_topmost = 1 並且在 apps 中設為置頂, apps 就會跟著 TCore 置頂
									// appmanager_topmost = 0 並且利用 menu 執行 app, 這時導致 menu 所載入的 apps 全部都置頂 (因為 get_menu()傳入了 MainContent.AppManagerTopmost)
									if (((string)Func.GetAppCommonProperty("AppManagerTopmost", "0")) == "1")
									{
										Application.Current.MainWindow.Topmost = true;
									}

									// Setting either AppManagerTopmost or MainWindowTopmost to 1
									// makes the window topmost; a value of 0 never clears Topmost
									// here.
									if (((string)Func.GetAppCommonProperty("MainWindowTopmost", "0")) == "1")
									{
										Application.Current.MainWindow.Topmost = true;
									}

									if (MainWindowPostfix != "4")
									{
											// 計算螢幕最左上 到 最右下, Ex:2560 + 1920
											Common.GetAllWorkingArea();

											// If either coordinate is -1, the window stays where
											// it is; otherwise it is centered on (x, y). Example:
											// x=800 with ActualWidth 400 gives Left 600.
											if (x != -1 && y != -1)
											{
												Application.Current.MainWindow.Left = x - Application.Current.MainWindow.ActualWidth / 2;
												Application.Current.MainWindow.Top = y - Application.Current.MainWindow.ActualHeight / 2;
											}

											// 螢幕解析度調整, 或拔掉螢幕時, APPManger 跑到非 Primary Display 範圍, 就讓視窗顯示在中間
											if (!(Application.Current.MainWindow.Left >= Common.workingArea_left && 
												Application.Current.MainWindow.Left < Common.workingArea_right && 
												Application.Current.MainWindow.Top >= Common.workingArea_top && 
												Application.Current.MainWindow.Top < Common.workingArea_bottom))
											{
												// If the top-left corner lies outside the combined
												// working area, the window is moved to 0,0.
												Application.Current.MainWindow.Left = 0;
												Application.Current.MainWindow.Top = 0;
											}
									}

									// btn12 is hidden when isCTP is set, and nothing here makes it
									// visible again.
									if (Common.isCTP)	//#新版本的上線要配合狀態
										btn12.Visibility = Visibility.Hidden;

								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}

							})
						);
				}
			}
			catch (Exception e)
			{
				Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
			}
		}
		#endregion
	}
}
