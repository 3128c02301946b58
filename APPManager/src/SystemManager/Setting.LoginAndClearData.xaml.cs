/*
 * Event handlers for the Setting control's login and data-clearing options. Each checkbox, combo
 * box or button writes its choice to stored app properties through SetAppCommonProperty,
 * SetAppGlobalPermanentData or SetAppPermanentData, and where needed keeps related checkboxes in
 * step. All confirmation dialogs use one owner rule: the main window when it is loaded, the
 * all-settings window when MainWindowPostfix is "4", and a standalone taskbar window with a built
 * title when setting the owner throws. The clear buttons stop processes running from
 * Common.mc_root32 or mc_root64, delete chosen user folders, or ask memberAPI to drop cached
 * history. OnFrameworkMessageEx lets other code refresh the remember, close-option and cache-path
 * displays by group name, and every handler sends its exceptions to SystemLogger instead of the
 * UI.
 */
using I4Framework;
using TCoreAPI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static I4Framework.Func;

namespace APPManager.SystemManager
{
	/// <summary>
	/// Setting.xaml 的互動邏輯
	/// </summary>
	public partial class Setting : UserControl
    {
        /// <summary>
        /// After confirmation, kills every process whose executable path starts with either
        /// configured root, then shows a second dialog once the kill pass is done.
        /// </summary>
        private void btn_clearMC_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				DialogWindow w = new DialogWindow(40, true);
				try
				{
					// Owner is set only on a loaded window, because WPF throws when the owner has
					// not been shown. If anything in this block throws, the catch makes the dialog
					// a standalone taskbar window instead.
					if (Application.Current.MainWindow.IsLoaded)
					{
						w.Owner = Application.Current.MainWindow;
					}
					if (MainContent.MainWindowPostfix == "4")
					{
						w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						if (MainContent.allSettingWin != null)
						{
							if (MainContent.allSettingWin.IsLoaded)
							{
								w.Owner = MainContent.allSettingWin;
							}
						}
					}
				}
				catch (Exception)
				{
					w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					w.ShowInTaskbar = true;
					w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "").ToString();
				}
				w.ShowDialog();
				// DialogResult is nullable, and only an explicit true goes on; any other close
				// skips both the kill pass and the second dialog.
				if (w.DialogResult != null && w.DialogResult == true)
				{
					try
					{
						// WMI supplies each process's executable path without opening the process.
						// The join pairs these rows with Process objects by id, and ProcessId
						// arrives as a boxed uint, hence the double cast.
						using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
						using (var results = searcher.Get())
						{
							foreach (var x in Process.GetProcesses().Join(results.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] }))
							{
								// A null ExecutablePath makes StartsWith throw. This per-process
								// catch skips that process and keeps the loop running.
								try
								{
									// An empty root is skipped because every path starts with the
									// empty string, so every process would match.
									if (Common.mc_root32 != "")
									{
										if (x.Path.StartsWith(Common.mc_root32))
										{
											x.Process.Kill();
											// WaitForExit blocks here until the process has ended,
											// so the second dialog appears only after all matches
											// are gone.
											x.Process.WaitForExit();
										}
									}
									if (Common.mc_root64 != "")
									{
										if (x.Path.StartsWith(Common.mc_root64))
										{
											x.Process.Kill();
											x.Process.WaitForExit();
										}
									}
								}
								catch (Exception)
								{
								}
							}
						}
					}
					catch (Exception e1)
					{
						// When the WMI query fails, the same match is retried on
						// MainModule.FileName. Processes whose module cannot be read throw and are
						// skipped by the inner catch.
						SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
						foreach (var x in Process.GetProcesses())
						{
							try
							{
								if (Common.mc_root32 != "")
								{
									if (x.MainModule.FileName.StartsWith(Common.mc_root32))
									{
										x.Kill();
										x.WaitForExit();
									}
								}
								if (Common.mc_root64 != "")
								{
									if (x.MainModule.FileName.StartsWith(Common.mc_root64))
									{
										x.Kill();
										x.WaitForExit();
									}
								}
							}
							catch (Exception)
							{
							}
						}
					}
					// Shown after the kill pass, with the same owner rule as the first dialog.
					DialogWindow w2 = new DialogWindow(41, true);
					try
					{
						if (Application.Current.MainWindow.IsLoaded)
						{
							w2.Owner = Application.Current.MainWindow;
						}
						if (MainContent.MainWindowPostfix == "4")
						{
							w2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							if (MainContent.allSettingWin != null)
							{
								if (MainContent.allSettingWin.IsLoaded)
								{
									w2.Owner = MainContent.allSettingWin;
								}
							}
						}
					}
					catch (Exception)
					{
						w2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						w2.ShowInTaskbar = true;
						w2.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "").ToString();
					}
					w2.ShowDialog();
				}
				// Runs whether or not the user confirmed.
				MainContent.GrayWindow(false);
			}
			catch (Exception e2)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e2.Message + Environment.NewLine + e2.StackTrace);
			}
		}

		/// <summary>
		/// Deletes the user folders ticked in ClearUsersDataWindow, choosing only among the folders
		/// that sit beside AppUsersRootPath.
		/// </summary>
		private void btn_clearUserData_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ClearUsersDataWindow w = new ClearUsersDataWindow();
				try
				{
					w.Owner = Application.Current.MainWindow;
					if (MainContent.MainWindowPostfix == "4")
					{
						w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						if (MainContent.allSettingWin != null)
						{
							w.Owner = MainContent.allSettingWin;
						}
					}
				}
				catch (Exception)
				{
					w.ShowInTaskbar = true;
					w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "").ToString();
					w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
				w.ShowDialog();

				if (w.DialogResult != null && w.DialogResult == true)
				{
					List<string> list = new List<string>();
					foreach(var c in w.list_checkBox)
					{
						if (c.IsChecked == true)
						{
							// Each checkbox Tag holds a folder name, and the ticked names form the
							// delete list.
							list.Add(c.Tag.ToString());
						}
					}
					string rootpath = I4Framework.Prop.AppUsersRootPath;
					if (Directory.Exists(rootpath))
					{
						DirectoryInfo rootInfo = new DirectoryInfo(rootpath);
						// Scans the parent of AppUsersRootPath. For example, if that parent holds
						// folders X and Y and only Y is ticked, only Y is deleted; a folder named
						// I4Framework.Prop.AppID is never deleted, even when ticked.
						var dirList = Directory.GetDirectories(rootInfo.Parent.FullName);
						for (int i = 0; i < dirList.Length; ++i)
						{
							// Each folder has its own catch, so one failed delete is logged and
							// the rest are still tried.
							try
							{
								DirectoryInfo dirInfo = new DirectoryInfo(dirList[i]);
								if (dirInfo.Name != I4Framework.Prop.AppID)
								{
									if (list.Contains(dirInfo.Name))
									{
										Common.DeleteDirectory(dirInfo.FullName);
									}
								}
							}
							catch (Exception e1)
							{
								SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
							}
						}
					}
				}
            }
            catch (Exception e2)
            {
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e2.Message + Environment.NewLine + e2.StackTrace);
			}
		}

		/// <summary>
		/// Ticking stores RememberID and, for non-guests, the current Common.id as the member ID.
		/// Guests keep whatever ID was stored.
		/// </summary>
		private void CheckBox_saveid_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (checkBox_saveid.IsChecked == true)
				{
					SetAppCommonProperty("RememberID", "1");
					if (Common.isGuest == false)
					{
						Common.SetMemberID(Common.id);
					}
				}
				else
				{
					// Unticking also drops password memory, the stored MemberPwd2 and auto-login,
					// and unticks their boxes. Ticking either of those boxes sets RememberID, so
					// they cannot stay on without it.
					SetAppCommonProperty("RememberPwd", "0");
					SetAppCommonProperty("RememberID", "0");
					SetAppCommonProperty("MemberPwd2", "");
					Common.SetMemberID("");
					SetAppCommonProperty("AutoLogin", "0");
					checkBox_autologin.IsChecked = false;
					checkBox_savepwd.IsChecked = false;
				}
			}
			catch (Exception e1)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

		private void CheckBox_autoRunMC_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (checkBox_autoRunMC.IsChecked == true)
				{
					// Stored as "1" or "0" in global permanent data rather than as a common
					// property.
					SetAppGlobalPermanentData("StartAutoRunMC", "1");
				}
				else
				{
					SetAppGlobalPermanentData("StartAutoRunMC", "0");
				}
			}
			catch (Exception e1)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

		private void checkBox_savepwd_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Ticking turns on both remember flags, records the login details, ticks
				// checkBox_saveid and stores the password data.
				if (checkBox_savepwd.IsChecked == true)
				{
					SetAppCommonProperty("RememberPwd", "1");
					SetAppCommonProperty("RememberID", "1");
					// This inner catch lets the password, the server name and the saveid tick
					// below still be stored if the login details fail, for example on a section
					// key missing from list_mobile_section.
					try
					{
						SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString());
						if (Common.isGuest == false)
						{
							// loginType 0 stores Common.id with an empty MobileSection. loginType
							// 1 stores loginData.Id and the section text looked up by
							// loginData.MobileSection. Any other value stores neither.
							if (Common.loginType == 0)
							{
								SetAppCommonProperty("LoginType", "0");
								Common.SetMemberID(Common.id);
								SetAppCommonProperty("MobileSection", "");
							}
							else if (Common.loginType == 1)
							{
								SetAppCommonProperty("LoginType", "1");
								Common.SetMemberID(Common.loginData.Id);
								SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection]);
							}
						}
					}
					catch (Exception)
					{
					}

					checkBox_saveid.IsChecked = true;
					// The password is stored as pwd_ice behind an "ice:" prefix, and TACServerName
					// is saved with it.
					SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice);
					SetAppCommonProperty("TACServerName", Common.tac_server_name);
				}
				else
				{
					// Unticking also writes RememberID "0" and clears auto-login, but leaves
					// checkBox_saveid as it is.
					SetAppCommonProperty("RememberPwd", "0");
					SetAppCommonProperty("RememberID", "0");
					SetAppCommonProperty("MemberPwd2", "");
					SetAppCommonProperty("AutoLogin", "0");
					checkBox_autologin.IsChecked = false;
				}
				// LoginMCPRO 2 always ends with no stored member ID or password, overriding what
				// either branch wrote.
				if (Common.LoginMCPRO == 2)
				{
					Common.SetMemberID("");
					SetAppCommonProperty("MemberPwd2", "");
				}
			}
			catch (Exception e1)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

		private void checkBox_autologin_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Ticking auto-login sets both remember flags and ticks checkBox_savepwd, then
				// stores the same login details and password data as the save-password box.
				if (checkBox_autologin.IsChecked == true)
				{
					SetAppCommonProperty("AutoLogin", "1");
					SetAppCommonProperty("RememberPwd", "1");
					SetAppCommonProperty("RememberID", "1");
					checkBox_savepwd.IsChecked = true;
					try
					{
						SetAppCommonProperty("LoginMCPRO", Common.LoginMCPRO.ToString());
						if (Common.isGuest == false)
						{
							if (Common.loginType == 0)
							{
								SetAppCommonProperty("LoginType", "0");
								Common.SetMemberID(Common.id);
								SetAppCommonProperty("MobileSection", "");
							}
							else if (Common.loginType == 1)
							{
								SetAppCommonProperty("LoginType", "1");
								Common.SetMemberID(Common.loginData.Id);
								SetAppCommonProperty("MobileSection", Common.list_mobile_section[Common.loginData.MobileSection]);
							}
						}
					}
					catch (Exception)
					{
					}
					SetAppCommonProperty("MemberPwd2", "ice:" + Common.pwd_ice);
					SetAppCommonProperty("TACServerName", Common.tac_server_name);
                }
				else
				{
					// Unticking clears only AutoLogin and leaves both remember flags as they were.
					SetAppCommonProperty("AutoLogin", "0");
				}
				// As in the save-password handler, LoginMCPRO 2 clears the stored ID and password
				// on either branch.
				if (Common.LoginMCPRO == 2)
				{
					Common.SetMemberID("");
					SetAppCommonProperty("MemberPwd2", "");
				}
			}
			catch (Exception e1)
			{
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

		private void btn_clearData_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				// Unlike the other dialogs here, the fallback for a failed owner does not reset
				// the startup location before the catch.
				DialogWindow w = new DialogWindow(28, true);
				try
				{
					if (Application.Current.MainWindow.IsLoaded)
					{
						w.Owner = Application.Current.MainWindow;
					}
					if (MainContent.MainWindowPostfix == "4")
					{
						w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						if (MainContent.allSettingWin != null)
						{
							if (MainContent.allSettingWin.IsLoaded)
							{
								w.Owner = MainContent.allSettingWin;
							}
						}
					}
				}
				catch (Exception)
				{
					w.ShowInTaskbar = true;
					w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "").ToString();
					w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
				w.ShowDialog();
				// The window is ungrayed before the result is checked, so this also runs on
				// cancel.
				MainContent.GrayWindow(false);
				if (w.DialogResult != null && w.DialogResult == true)
				{
					// On confirmation, memberAPI receives DoSomething 100 with parameter 1 and a
					// REMOVEHISTORYCACHE topic for ALL. Each call is logged at TEST level with its
					// parameters.
					MainContent.memberAPI.DoSomething(100, 1, "", null);
					SystemLogger(I4Framework.Define.LogStatus.TEST, this, "DoSomething FuncType=100 Param1=1");
					MainContent.memberAPI.TopicPublish("REMOVEHISTORYCACHE", 0, "ALL", "");
					SystemLogger(I4Framework.Define.LogStatus.TEST, this, "TopicPublish strTopic=REMOVEHISTORYCACHE lParam=0 strParam=ALL");
				}
            }
			catch (Exception e1)
			{
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
		}

		private void comboBox_systemMsgNotify_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			try
			{
				// Index 0 stores "1" and index 1 stores "2". Anything else, including -1 when
				// nothing is selected, stores "0".
				if (comboBox_systemMsgNotify.SelectedIndex == 0)
				{
					SetAppCommonProperty("SystemAlertMessage", "1");
				}
				else if (comboBox_systemMsgNotify.SelectedIndex == 1)
				{
					SetAppCommonProperty("SystemAlertMessage", "2");
				}
				else
				{
					SetAppCommonProperty("SystemAlertMessage", "0");
				}
			}
			catch (Exception e1)
			{
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

		private void checkBox21_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (checkBox21.IsChecked == true)
				{
					// Stores the update-alert choice as "1" or "0".
					SetAppCommonProperty("SystemUpdateAlertMessage", "1");
				}
				else
				{
					SetAppCommonProperty("SystemUpdateAlertMessage", "0");
				}
			}
			catch (Exception e1)
			{
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

        private void checkBox11_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (checkBox11.IsChecked == true)
				{
					// Stores the app-update alert choice as "1" or "0".
					SetAppCommonProperty("AppUpdateAlertMessage", "1");
				}
				else
				{
					SetAppCommonProperty("AppUpdateAlertMessage", "0");
				}
            }
            catch (Exception e1)
            {
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
        }

		private void intUpDown_min_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			try
			{
				// A cleared box is reset to 10 before being read, so LockMinute always gets a
				// number. DoLock then runs with the new minute count already stored.
				if (intUpDown_min.Value == null) intUpDown_min.Value = 10;
				int min = intUpDown_min.Value.Value;
				string pwd = I4Framework.Func.GetAppPermanentData("LockPassword", "");
                I4Framework.Func.SetAppPermanentData("LockMinute", min.ToString());
                MainContent.self.DoLock();
			}
			catch (Exception e1)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

		private void btn_setPassword_Click(object sender, RoutedEventArgs e)
		{
			try
            {
                // After confirmation, stores the new lock password together with the minute count
                // and calls DoLock.
                SetPasswordWindow w = new SetPasswordWindow();
                w.Owner = Application.Current.MainWindow;
				w.ShowDialog();
				if (w.DialogResult != null && w.DialogResult == true)
				{
					text_password.Foreground = Brushes.Black;
					// Shows a fixed mask of ten dots whatever the password length.
					text_password.Text = "●●●●●●●●●●";
					string inputPassword = w.text_password1.Password;
					// The password is stored as the Base64 of its MD5 digest over UTF-8 bytes; the
					// 16 digest bytes always give a 24-character string.
					MD5 md5 = MD5.Create();
					var data = Encoding.UTF8.GetBytes(inputPassword);
					string cipher = System.Convert.ToBase64String(md5.ComputeHash(data));
					I4Framework.Func.SetAppPermanentData("LockPassword", cipher);
					// The minute count is written again, defaulting to 10, so LockMinute is
					// present whenever a password is.
					if (intUpDown_min.Value == null) intUpDown_min.Value = 10;
					int min = intUpDown_min.Value.Value;
					I4Framework.Func.SetAppPermanentData("LockMinute", min.ToString());
					MainContent.self.DoLock();
				}
            }
            catch (Exception e1)
            {
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
		}

		private void checkBox_lock_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Stores LockEnable, shows or hides the minute and password rows to match it, and
				// calls DoLock in both cases after the flag is written.
				if (checkBox_lock.IsChecked == true)
				{
					I4Framework.Func.SetAppPermanentData("LockEnable", "1");
					grid_min.Visibility = Visibility.Visible;
					border_min.Visibility = Visibility.Visible;
					grid_pwd.Visibility = Visibility.Visible;
					border_pwd.Visibility = Visibility.Visible;
					line_min.Visibility = Visibility.Visible;
					line_pwd.Visibility = Visibility.Visible;
					MainContent.self.DoLock();
				}
				else
				{
					I4Framework.Func.SetAppPermanentData("LockEnable", "0");
					grid_min.Visibility = Visibility.Collapsed;
					border_min.Visibility = Visibility.Collapsed;
					grid_pwd.Visibility = Visibility.Collapsed;
					border_pwd.Visibility = Visibility.Collapsed;
					line_min.Visibility = Visibility.Collapsed;
					line_pwd.Visibility = Visibility.Collapsed;
					MainContent.self.DoLock();
				}
            }
            catch (Exception e1)
            {
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
		}

		private void checkBox_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The three flags form a digit string read as a decimal number. ID on, password
				// off and auto-login on gives "101", passed as 101. Leading zeros drop, so "011"
				// becomes 11 and all off becomes 0.
				MainContent.RememberID = checkBox4.IsChecked == true ? "1" : "0";
				MainContent.RememberPassword = checkBox5.IsChecked == true ? "1" : "0";
				MainContent.AutoLogin = checkBox6.IsChecked == true ? "1" : "0";
				string bit = MainContent.RememberID + MainContent.RememberPassword + MainContent.AutoLogin;
				MainContent.memberAPI.DoSomething(20, int.Parse(bit), "", null);
			}
			catch (Exception e1)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

		private void UpdateRememberPwdAndAutoLoginCheckStatus()
		{
			try
			{
				// Loads the stored member ID into loginData.Id first, because every box below
				// depends on it.
				Common.loginData.Id = Common.GetMemberID();
				// A box is ticked only when its flag is "1" and a member ID is stored. With a "1"
				// flag but no ID, the box keeps its current state.
				if(I4Framework.Func.GetAppCommonProperty("RememberID", "0").ToString() == "1")
				{
					if (Common.loginData.Id != "")
					{
						checkBox_saveid.IsChecked = true;
					}
				}
				else
				{
					checkBox_saveid.IsChecked = false;
				}
				if (I4Framework.Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1")
				{
					if (Common.loginData.Id != "")
						checkBox_savepwd.IsChecked = true;
				}
				else
				{
					checkBox_savepwd.IsChecked = false;
				}
				if (I4Framework.Func.GetAppCommonProperty("AutoLogin", "").ToString() == "1")
				{
					if (Common.loginData.Id != "")
						checkBox_autologin.IsChecked = true;
				}
				else
				{
					checkBox_autologin.IsChecked = false;
				}
            }
            catch (Exception e1)
            {
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
		}

		private void checkBox2_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				// Ticking shows a dialog, then sets OnlyRelease "0" and isReviewVersion true
				// whatever the dialog returns. Unticking restores OnlyRelease "1".
				if (checkBox2.IsChecked == true)
				{
					DialogWindow w = new DialogWindow(26, true);
					try
					{
						if (Application.Current.MainWindow.IsLoaded)
						{
							w.Owner = Application.Current.MainWindow;
						}
						if (MainContent.MainWindowPostfix == "4")
						{
							w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							if (MainContent.allSettingWin != null)
							{
								if (MainContent.allSettingWin.IsLoaded)
								{
									w.Owner = MainContent.allSettingWin;
								}
							}
						}
					}
					catch (Exception)
					{
						w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						w.ShowInTaskbar = true;
						w.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "").ToString();
					}
					w.ShowDialog();
					SetAppCommonProperty("OnlyRelease", "0");
					MainContent.isReviewVersion = true;
				}
				else
				{
					SetAppCommonProperty("OnlyRelease", "1");
					MainContent.isReviewVersion = false;
				}
				// Logs the resulting UpdateReview and OnlyRelease values at TEST level.
				SystemLogger(I4Framework.Define.LogStatus.TEST, null, "10 UpdateReview=" + I4Framework.Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + I4Framework.Func.GetAppCommonProperty("OnlyRelease", "0").ToString());
			}
			catch (Exception e1)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

		private void checkBox1_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (checkBox1.IsChecked == true)
				{
					// Settings are written only when Common.IsInRole_Administrator is true.
					// Otherwise the box changes but nothing is stored.
					if (Common.IsInRole_Administrator)
					{
						SetAppCommonProperty("AutoRun", "1");
						// Writes a Run value named AppID under the current user. AppRootPath is
						// joined directly to the process name, so it must end with a separator;
						// for example, root C:\App\ and process Foo give C:\App\Foo.exe.
						Registry.SetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", I4Framework.Prop.AppID, I4Framework.Prop.AppRootPath + Process.GetCurrentProcess().ProcessName + ".exe");
					}
				}
				else
				{
					if (Common.IsInRole_Administrator)
					{
						SetAppCommonProperty("AutoRun", "0");
						// Unticking sets the Run value to an empty string; the value itself is not
						// removed.
						Registry.SetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Run", I4Framework.Prop.AppID, "");
					}
				}
			}
			catch (Exception e1)
			{
                SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
            }
		}

		public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
		{
			try
			{
				// Dispatches on the group name; unknown groups do nothing.
				if (Group.ToString() == "AppManager_UpdateRememberPwdAndAutoLoginCheckStatus")
				{
					UpdateRememberPwdAndAutoLoginCheckStatus();
				}
				else if (Group.ToString() == "AppManager_ChangeCloseOption")
				{
                    // All three boxes are cleared first, so exactly one is ticked for "1", "2" or
                    // an empty value, and none for any other stored value.
                    checkBox_closeOption_hide.IsChecked = false;
                    checkBox_closeOption_close.IsChecked = false;
					checkBox_closeOption_ask.IsChecked = false;
					// Reads key CloseOption in section AppManager of UserSetting.ini under
					// AppRootPath.
					string strPath = I4Framework.Prop.AppRootPath + "UserSetting.ini";
					string val = TCoreAPI.Util.ReadString("AppManager", "CloseOption", "", strPath);
					if (val == "1")
					{
						checkBox_closeOption_hide.IsChecked = true;
					}
					else if (val == "2")
					{
						checkBox_closeOption_close.IsChecked = true;
					}
					else if(val == "")
					{
						checkBox_closeOption_ask.IsChecked = true;
                    }
                }
				else if (Group.ToString() == "AppManager_SetHistoryDataPath")
				{
					SetHistoryDataPath();
				}
			}
			catch (Exception e1)
			{
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
		}

        private void SetHistoryDataPath()
        {
            try
            {
                // A non-empty path is shown in parentheses and enables the cache grid. An empty
                // path disables the grid but leaves the earlier text in place.
                if (MainContent.History_DataPath != "")
                {
					textBlock_cachePath.Text = "(" + MainContent.History_DataPath + ")";
					grid_cachePath.IsEnabled = true;
                }
				else
				{
					grid_cachePath.IsEnabled = false;
				}
            }
            catch (Exception e1)
            {
				SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
			}
        }
    }
}
