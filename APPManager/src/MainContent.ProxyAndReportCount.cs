/*
 * Applies the application's proxy settings and turns report-count strings into per-account counts.
 * SetProxy reads the proxy settings and copies them into the WebModules.WebProxy static fields and
 * into WebRequest.DefaultWebProxy; when the proxy is off, it only clears the enabled flag.
 * PopReportCount is a timer callback that disposes its own timer. It then takes only the newest
 * string on reportCount_stack and rebuilds dict_orderCount and dict_fillCount from it. Finally it
 * pushes the summed totals to the floating-mode data. Both methods log exceptions instead of
 * throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using APPManager.SystemManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Diagnostics;
using TCoreAPI;
using System.Management;
using PopupKeyboard;
using ReadINI;
using CertificateManager;

namespace APPManager
{
	public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
	{
		public static void SetProxy()
		{
			try
			{
				// Only the exact value "1" enables the proxy; any other value, including a missing
				// setting, goes to the disabled branch.
				if (Func.GetAppCommonProperty("ProxyEnabled", "0").ToString() == "1")
				{
					WebModules.WebProxy.m_proxyServer = Func.GetAppCommonProperty("ProxyServer", "").ToString();
					WebModules.WebProxy.m_proxyPort = Func.GetAppCommonProperty("ProxyPort", "").ToString();
					WebModules.WebProxy.m_proxyUserName = Func.GetAppCommonProperty("ProxyUserName", "").ToString();
					WebModules.WebProxy.m_proxyPassword = Func.GetAppCommonProperty("ProxyPassword", "").ToString();
					WebModules.WebProxy.m_proxyEnabled = true;

					var proxyServer = Func.GetAppCommonProperty("ProxyServer", "").ToString();
					var proxyPort = 0;
					// If the port text does not parse, proxyPort stays 0 and the proxy is built
					// with port 0.
					int.TryParse(Func.GetAppCommonProperty("ProxyPort", "").ToString(), out proxyPort);
					var proxy = new System.Net.WebProxy(proxyServer, proxyPort);
					var nc = new System.Net.NetworkCredential(Func.GetAppCommonProperty("ProxyUserName", "").ToString(), Func.GetAppCommonProperty("ProxyPassword", "").ToString());
					proxy.Credentials = nc;
					// Every later WebRequest that does not set its own proxy uses this proxy and
					// its credentials.
					System.Net.WebRequest.DefaultWebProxy = proxy;
					Func.SystemLogger(Define.LogStatus.INFORMATION, Application.Current, new string[]
					{
						"[SetProxy] ProxyEnabled=1 address=" + Func.GetAppCommonProperty("ProxyServer", "").ToString() + " port=" + Func.GetAppCommonProperty("ProxyPort", "").ToString()
					});
				}
				else
				{
					Func.SystemLogger(Define.LogStatus.INFORMATION, Application.Current, new string[]
					{
						"[SetProxy] ProxyEnabled = 0"
					});
					WebModules.WebProxy.m_proxyEnabled = false;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}

		private void PopReportCount(object state)
		{
			try
			{
				// Disposing and nulling the timer makes each scheduling fire once; the timer must
				// be created again to run another pass.
				if (PopReportCountTimer != null)
				{
					PopReportCountTimer.Dispose();
					PopReportCountTimer = null;
				}

				if(reportCount_stack.Count > 0)
				{
					// Pop returns the most recently pushed string, and Clear drops any older ones,
					// so only the latest snapshot is parsed.
					var _str = reportCount_stack.Pop();
					reportCount_stack.Clear();

					// Both dictionaries are rebuilt from scratch, so an account missing from the
					// newest string disappears from them.
					dict_orderCount.Clear();
					dict_fillCount.Clear();
					int total_orderCount = 0;
					int total_fillCount = 0;
					foreach (var strInfo in _str.Trim().Split(";".ToCharArray()))
					{
						if(strInfo.Trim().Length > 0)
						{
							var part_array = strInfo.Split(":".ToCharArray());
							if(part_array.Length > 1)
							{
								var key = part_array[0];
								var val = part_array[1];

								var broker = "";
								var account = "";
								var brOrg = "";
								// For example, "K-77:5,2" with K mapped to "N" in dict_broker_name
								// becomes key "N 77" with 5 orders and 2 fills. A key without '-'
								// is kept unchanged.
								var token_array = key.Split("-".ToCharArray());
								if (token_array.Length > 1)
								{
									broker = token_array[0];
									if (APPManager.SystemManager.TradeAccount.dict_broker_name.ContainsKey(broker)) {
										brOrg = APPManager.SystemManager.TradeAccount.dict_broker_name[broker];
									}
									else {
										brOrg = broker;
									}
									account = token_array[token_array.Length - 1];
								}
								if (brOrg != "" && account != "")
									key = brOrg + " " + account;
								
								var val_array = val.Split(",".ToCharArray());
								// Entries with fewer than two comma-separated values are skipped
								// entirely.
								if(val_array.Length > 1)
								{
									int ordCount = 0;
									int fillCount = 0;
									// A count that does not parse is stored as 0 and is not added
									// to the total.
									if (int.TryParse(val_array[0], out ordCount))
									{
										total_orderCount += ordCount;
										dict_orderCount[key] = ordCount;
									}
									else
									{
										dict_orderCount[key] = 0;
									}
									if (int.TryParse(val_array[1], out fillCount)) {
										total_fillCount += fillCount;
										dict_fillCount[key] = fillCount;
									}
									else
									{
										dict_fillCount[key] = 0;
									}
								}
							}
						}
					}

					// The totals reach the display only if floatingModeData already exists;
					// otherwise they are computed but discarded.
					if (FloatingModeUserControl.floatingModeData != null)
					{
						FloatingModeUserControl.floatingModeData.OrderCount = total_orderCount;
						FloatingModeUserControl.floatingModeData.FillCount = total_fillCount;
					}

				}
			}
			catch(Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, new string[]
				{
					ex.Message + Environment.NewLine + ex.StackTrace
				});
			}
		}
	}
}
