/*
 * Shared static helpers for order strategy code. GetAccount picks a settings file by whether the
 * order is a spread and reads an ACCOUNT key chosen by the symbol prefix. It then matches that
 * value against "BrokerId-AccountId" of each entry in list_tradingAccount. ConvertFromHOT turns
 * HOT/HOT2 symbols into a concrete contract through instrument info. ShowNewOrderPlaceCountMessage
 * shows a notice dialog gated by a global setting that UserSetting.ini can override. The path
 * fields and the account list are static state that callers must fill before GetAccount can return
 * anything but null.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace StrategyOrder
{
	public static class Common
	{
		#region 路径下的各种文件
		/// <summary>
		/// Settings file that GetAccount reads for non-spread lookups; it stays empty until a
		/// caller assigns it.
		/// </summary>
		public static string file = "";//StrategyBase路径 英文
		/// <summary>
		/// GetAccount reads this file instead of file when isSpread is true.
		/// </summary>
		public static string file_spread = "";//StrategyBase路径 价差
		#endregion
		public static string file_history = "";
		/// <summary>
		/// GetAccount scans these in list order and returns the first entry whose BrokerId and
		/// AccountId, joined by a hyphen, equal the configured value.
		/// </summary>
		public static List<TradingAccount> list_tradingAccount = new List<TradingAccount>();
		/// <summary>
		/// 获取交易合约对应的交易帐户
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="isSpread"></param>
		/// <returns></returns>
		public static TradingAccount GetAccount(string symbol, bool isSpread)
		{
			TradingAccount tradingAccount = null;
			string acc = "";
			string str = file;
			if (isSpread)
			{
				str = file_spread;
			}
			// The first matching prefix picks the key in the ACCOUNT section, e.g. "TC.F.SHFE.rb"
			// reads key "SHFE.F". SSE and SZSE futures and options share one key. A symbol that
			// matches no prefix leaves acc empty.
			if (symbol.StartsWith("TC.S.SSE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "SSE.S", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.SSE") || symbol.StartsWith("TC.O.SSE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "SSE.FO", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.CFFEX"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "CFFEX.F", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.CFFEX"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "CFFEX.O", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.S.SZSE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "SZSE.S", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.SZSE") || symbol.StartsWith("TC.O.SZSE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "SZSE.FO", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.SHFE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "SHFE.F", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.SHFE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "SHFE.O", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.DCE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "DCE.F", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.DCE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "DCE.O", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.CZCE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "CZCE.F", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.CZCE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "CZCE.O", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.INE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "INE.F", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.INE"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "INE.O", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.GFEX"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "GFEX.F", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.GFEX"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "GFEX.O", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.F.TWF"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "TWF.F", "", str, "utf-8", 1024);
			}
			else if (symbol.StartsWith("TC.O.TWF"))
			{
				acc = TCoreAPI.Util.ReadString("ACCOUNT", "TWF.O", "", str, "utf-8", 1024);
			}
			// An empty acc, from an unknown prefix or a missing key (the default is ""), skips the
			// search and returns null; a value that matches no account also returns null.
			if (!string.IsNullOrEmpty(acc))
			{
				foreach (TradingAccount tmp in list_tradingAccount)
				{
					if ((tmp.BrokerId + "-" + tmp.AccountId) == acc)
					{
						tradingAccount = tmp;
						break;
					}
				}
			}
			return tradingAccount;
		}
		/// <summary>
		/// 将HOT/HOT2代码转为实际合约的代码
		/// </summary>
		/// <param name="strSymbol"></param>
		/// <returns></returns>
		public static string ConvertFromHOT(string strSymbol)
		{
			string str = strSymbol;
			// Example: "TC.F.SHFE.rb.HOT" splits into five parts and pars[4] is "HOT", so the
			// HotMonth info is looked up. Symbols with four or fewer parts, or any other fifth
			// part, come back unchanged.
			var pars = strSymbol.Split('.');
			if (pars.Length > 4)
			{
				if (pars[4] == "HOT")
				{
					str = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth", strSymbol);
				}
				else if (pars[4] == "HOT2")
				{
					str = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth2", strSymbol);
				}
			}
			return str;
		}

		public static void ShowNewOrderPlaceCountMessage(FrameworkElement element)
		{
			try
			{
				// The global permanent value defaults to "0"; a non-empty Common entry in
				// UserSetting.ini takes precedence over it.
				string showNewOrderPlaceCountMessage = I4Framework.Func.GetAppGlobalPermanentData("ShowNewOrderPlaceCountMessage", "0", true);
				string path = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
				if (File.Exists(path))
				{
					string config = TCoreAPI.Util.ReadString("Common", "ShowNewOrderPlaceCountMessage", "", path, "utf-8", 1024);
					if (!string.IsNullOrEmpty(config))
						showNewOrderPlaceCountMessage = config;
				}
				// Only the exact string "1" shows the dialog.
				if (showNewOrderPlaceCountMessage == "1")
				{
					TCoreAPI.DialogWindow wnd = new TCoreAPI.DialogWindow(false)
					{
						Width = 350,
						Height = 200,
						Owner = Window.GetWindow(element),
						txtBlock1 = { Text = I4Framework.Func.GetResource("CommonDialogMsg.1", "触发每秒下单数限制设定，程式开启自适应，延迟发单。").ToString() },
						btn_no = { Visibility = Visibility.Collapsed },
						checkBox = { Visibility = Visibility.Visible, Content = I4Framework.Func.GetResource("CommonDialogMsg.2", "下次不再提示").ToString() }
					};
					wnd.ShowDialog();
					// Ticking the checkbox writes "0" to UserSetting.ini. That file value then
					// overrides the global setting on later calls, so the dialog stays hidden.
					if (wnd.checkBox.IsChecked == true)
					{
						TCoreAPI.Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", "0", path, "utf-8");
					}
				}
			}
			catch (Exception)
			{

			}
		}
	}
}
