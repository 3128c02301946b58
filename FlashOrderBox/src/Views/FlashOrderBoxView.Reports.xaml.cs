/*
 * Connects the ladder's price rows to working orders. Mouse handlers on report cells replace or
 * cancel the orders resting at a row's price, and trade callbacks filter incoming execution
 * reports to the current symbol and account before passing them to a worker queue or to
 * HandlerReport. Prices move between decimal form and longs scaled by 10^10, and tick steps are
 * cached per symbol, price, jump and tick size. A replace takes two clicks: enableChangePrice and
 * ChangeOrderPrice must be set first, and the next left click moves the eligible orders from that
 * price to the clicked one. Time-in-force choices come from a parsed broker matrix and are applied
 * to the combo box later on the dispatcher.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using ExecType = Puzzle.Predefine.Enum.Services.Order.ExecType;
using ListSortDirection = System.ComponentModel.ListSortDirection;

namespace FlashOrderBox.Views;

public partial class FlashOrderBoxView : SimpleSymbolWidget
{
	
	/// <summary>
	/// Drops the quote subscriptions for symbol only when it is the one currently subscribed; an
	/// empty or different symbol is ignored.
	/// </summary>
	private void DoUnSubSymbol(string symbol)
	{
		if (string.IsNullOrEmpty(symbol))
		{
			return;
		}
		try
		{
			if (String.IsNullOrEmpty(SubedSymbol) || SubedSymbol != symbol)
			{
				return;
			}
			// Shared state is cleared before the unsubscribe calls, so if one of them throws the
			// widget still shows no symbol.
			SubedSymbol = "";
			RongDuanSymbol = "";
			QuoteSummary.Symbol = SubedSymbol;
			SelectedAccount.Symbol = SubedSymbol;
			QuoteAPI.UnSubSymbol(symbol);
			QuoteAPI.UnSubGreeks(symbol, "");
			// For symbols with the "TC.O" prefix, the underlying held in QuoteSummary is released
			// as well.
			if(symbol.StartsWith("TC.O"))
			{
				if(!string.IsNullOrEmpty(this.QuoteSummary.Underlying))
				{
					QuoteAPI.UnSubSymbol(this.QuoteSummary.Underlying);
				}
			}
			// Spread widgets never unsubscribe a price list here.
			if (!IsSpread)
			{
				QuoteAPI.UnSubPriceList(symbol, 0, 0);
			}
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
	}
	
	/// <summary>
	/// Returns the price jump ticks above price, with both as longs scaled by 10^10. Spreads step
	/// by the widget's ticksize, and other symbols ask Util.GetPriceByTick for one tick per loop
	/// pass. Example: on a spread with ticksize 0.05, 12500000000 (1.25) with jump 2 gives 1.35,
	/// returned as 13500000000.
	/// </summary>
	private long GetUpPrice(string symbol, long price, int jump = 1)
	{
		try
		{
			// long.MinValue marks a missing price and maps to 0 rather than to a stepped value.
			if (price == long.MinValue) 
			{
				return 0;
			}
			// The tick size is part of the key, so after a tick size change older cached steps are
			// not reused.
			string key = symbol + "," + price.ToString() + "," + jump.ToString() + "," + this.ticksize.ToString();
			long value;
			if ((dict_upPrice.TryGetValue(key, out value)))
			{
				return value;
			}
			decimal pricedecimal = (decimal)price / (decimal)10000000000L;
			
			for (int i = 1; i <= jump; i++)
			{
				if (this.IsSpread)
				{
					pricedecimal = pricedecimal + this.ticksize;
				}
				else
				{
					pricedecimal = Util.GetPriceByTick(symbol, pricedecimal, 1);
				}
			}
			// Casting to long drops any digits beyond 10 decimal places.
			long result = (long)(pricedecimal * (decimal)10000000000L);
			
			dict_upPrice[key] = result;
			return result;
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
		// On any error the input price comes back unchanged, so callers see no move instead of an
		// exception.
		return price;
	}
	
	/// <summary>
	/// Downward mirror of GetUpPrice with its own cache. Example: on a spread with ticksize 0.05,
	/// 13500000000 with jump 1 gives 13000000000.
	/// </summary>
	private long GetDownPrice(string symbol, long price, int jump = 1)
	{
		try
		{
			if (price == long.MinValue) 
			{
				return 0;
			}
			string key = symbol + "," + price.ToString() + "," + jump.ToString() + "," + this.ticksize.ToString();
			long value;
			if ((dict_downPrice.TryGetValue(key, out value)))
			{
				return value;
			}
			
			decimal pricedecimal = (decimal)price / (decimal)10000000000L;
			
			for (int i = 1; i <= jump; i++)
			{
				if (this.IsSpread)
				{
					pricedecimal = pricedecimal - this.ticksize;
				}
				else
				{
					pricedecimal = Util.GetPriceByTick(symbol, pricedecimal, -1);
				}
			}
			long result = (long)(pricedecimal * (decimal)10000000000L);
			
			dict_downPrice[key] = result;
			return result;
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
		return price;
	}
	
	/// <summary>
	/// Left click on a buy report cell. With setting ReplaceChangePriceToNewOrder at "0" and a
	/// price already picked, reports at ChangeOrderPrice with Side 1 are replaced to the clicked
	/// price. With "1" the click goes to the bid handler instead, and any other value does nothing.
	/// </summary>
	private void Grid_MouseLeftButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
	{
		try
		{
			Grid gd = sender as Grid;
			if (gd == null)
			{
				// Returning here skips setting e.Handled, so the event keeps routing.
				return;
			}
			QuoteDataViewModel cursorMark = gd.Tag as QuoteDataViewModel;
			decimal price = 0;
			// An unparsable price leaves 0.
			decimal.TryParse(cursorMark.Price, out price);
			
			// The setting is read from the file on every click, so a changed value applies on the
			// next click.
			string isReplaceChangePriceToNewOrder = Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", user_setting_file);
			if(isReplaceChangePriceToNewOrder == "0" && enableChangePrice)
			{
				// Clicking the picked price again replaces nothing but still ends pick mode below.
				if(price != ChangeOrderPrice)
				{
					List<ExecutionReport> list_report = new List<ExecutionReport>();
					//从两个价格相同的集合合并取出列表
					if (dict_bid_merge_price.ContainsKey(ChangeOrderPrice))
					{
						foreach (decimal p in dict_bid_merge_price[ChangeOrderPrice])
						{
							foreach (ExecutionReport r in reportHelper.GetExecutionReportList(p))
							{
								if (r.Side == 1)
								{
									list_report.Add(r);
								}
							}
						}
					}
					else
					{
						foreach (ExecutionReport r in reportHelper.GetExecutionReportList(ChangeOrderPrice))
						{
							if (r.Side == 1)
							{
								list_report.Add(r);
							}
						}
					}
					foreach (ExecutionReport report in list_report)
					{
						// Reports whose ExecType is in status or equals 31 or 20, and MOO or MOC
						// orders, are left alone.
						if (!status.Contains(report.ExecType) && report.ExecType != 31 && report.ExecType != 20 && report.OrderType != OrderType.MOO && report.OrderType != OrderType.MOC)
						{
							// && binds tighter than ||, so a StopLimit order passes even inside an
							// OTO, OCO or OTOCO group, while other grouped orders are skipped.
							if (!report.Group.Contains("OTO") && !report.Group.Contains("OCO") && !report.Group.Contains("OTOCO") || report.OrderType == OrderType.StopLimit)
							{
								// Only one price changes: an order with a positive StopPrice gets
								// its stop moved and any other gets its limit moved. The other
								// price keeps long.MinValue, the same value GetRealDecimalPrice
								// returns for no price.
								decimal limitPrice = new decimal(long.MinValue);
								decimal stopPrice = new decimal(long.MinValue);
								if (report.StopPrice > 0L)
								{
									stopPrice = price;
								}
								else
								{
									limitPrice = price;
								}
								int orderType = 0;
								if (report.OrderType == OrderType.MOO || report.OrderType == OrderType.MOC)
								{
									orderType = 4;
								}
								TradeAPI.ReplaceOrder(orderType, report.ReportID, 0, report.Symbol, limitPrice, stopPrice, -1);
							}
						}
					}
				}
				
				// Pick mode ends whether or not anything was replaced, and each row's change
				// cursors fall back to its current buy and sell cursors.
				ChangeOrderPrice = 0;
				enableChangePrice = false;
				for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
				{
					QuoteDataGridItemsSource[i].ChangeBuyPriceCursor = QuoteDataGridItemsSource[i].BuyCursor;
					QuoteDataGridItemsSource[i].ChangeSellPriceCursor = QuoteDataGridItemsSource[i].SellCursor;
				}
				
			}
			else if(isReplaceChangePriceToNewOrder == "1")
			{
				// The bid handler is called with null event args.
				this.Grid_MouseLeftButtonDown_Bid(gd, null);
			}
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
		// Set even when an exception was logged above.
		e.Handled = true;
	}
	
	/// <summary>
	/// Sell-side twin of Grid_MouseLeftButtonDown_ReportBuy. It reads dict_ask_merge_price, takes
	/// reports with Side 2 and sends mode "1" clicks to the ask handler; the filters and replace
	/// rules are the same.
	/// </summary>
	private void Grid_MouseLeftButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
	{
		try
		{
			Grid gd = sender as Grid;
			if (gd == null)
			{
				return;
			}
			QuoteDataViewModel cursorMark = gd.Tag as QuoteDataViewModel;
			decimal price = 0;
			decimal.TryParse(cursorMark.Price, out price);
			
			string isReplaceChangePriceToNewOrder = Util.ReadString("FlashOrderBox", "ReplaceChangePriceToNewOrder", "0", user_setting_file);
			if(isReplaceChangePriceToNewOrder == "0" && enableChangePrice)
			{
				if(price != ChangeOrderPrice)
				{
					List<ExecutionReport> list_report = new List<ExecutionReport>();
					//从两个价格相同的集合合并取出列表
					if (dict_ask_merge_price.ContainsKey(ChangeOrderPrice))
					{
						foreach (decimal p in dict_ask_merge_price[ChangeOrderPrice])
						{
							foreach (ExecutionReport r in reportHelper.GetExecutionReportList(p))
							{
								if (r.Side == 2)
								{
									list_report.Add(r);
								}
							}
						}
					}
					else
					{
						foreach (ExecutionReport r in reportHelper.GetExecutionReportList(ChangeOrderPrice))
						{
							if (r.Side == 2)
							{
								list_report.Add(r);
							}
						}
					}
					foreach (ExecutionReport report in list_report)
					{
						if (!status.Contains(report.ExecType) && report.ExecType != 31 && report.ExecType != 20 && report.OrderType != OrderType.MOO && report.OrderType != OrderType.MOC)
						{
							if (!report.Group.Contains("OTO") && !report.Group.Contains("OCO") && !report.Group.Contains("OTOCO") || report.OrderType == OrderType.StopLimit)
							{
								decimal limitPrice = new decimal(long.MinValue);
								decimal stopPrice = new decimal(long.MinValue);
								if (report.StopPrice > 0L)
								{
									stopPrice = price;
								}
								else
								{
									limitPrice = price;
								}
								int orderType = 0;
								if (report.OrderType == OrderType.MOO || report.OrderType == OrderType.MOC)
								{
									orderType = 4;
								}
								TradeAPI.ReplaceOrder(orderType, report.ReportID, 0, report.Symbol, limitPrice, stopPrice, -1);
							}
						}
					}
				}
				
				ChangeOrderPrice = 0;
				enableChangePrice = false;
				for (int i = 0; i < QuoteDataGridItemsSource.Count; i++)
				{
					QuoteDataGridItemsSource[i].ChangeBuyPriceCursor = QuoteDataGridItemsSource[i].BuyCursor;
					QuoteDataGridItemsSource[i].ChangeSellPriceCursor = QuoteDataGridItemsSource[i].SellCursor;
				}
				
			}
			else if(isReplaceChangePriceToNewOrder == "1")
			{
				this.Grid_MouseLeftButtonDown_Ask(gd, null);
			}
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
		e.Handled = true;
	}
	
	/// <summary>
	/// Right click cancels every working order of bsType at the row's price and at each price
	/// merged into that row. Spreads test ExecCopies and cancel through CancelSpreadReport, while
	/// other symbols test LeavesQty and use CancelReport. Neither path sets e.Handled.
	/// </summary>
	private void MouseRightButtonDown_Report(object sender, MouseButtonEventArgs e, BSType bsType)
	{
		try
		{
			Grid gd = sender as Grid;
			QuoteDataViewModel cursorMark = gd.Tag as QuoteDataViewModel;
			string priceStr = cursorMark.Price;
			commonLogs.Debug(this, "[MouseRightButtonDown_Report] Price = " + priceStr);
			decimal price;
			// An unparsable price cancels nothing.
			if (!decimal.TryParse(priceStr, out price))
			{
				return;
			}
			if (this.IsSpread)
			{
				foreach (SpreadReport report in reportHelper.GetSpreadReportList(price))
				{
					if (report.BSType == bsType && report.ExecCopies > 0)
					{
						CancelSpreadReport(report.ReportID);
					}
				}
				//从两个价格相同的集合合并取出列表
				if (bsType == BSType.Buy)
				{
					if (dict_bid_merge_price.ContainsKey(price))
					{
						foreach (decimal p in dict_bid_merge_price[price])
						{
							foreach (SpreadReport r in reportHelper.GetSpreadReportList(p))
							{
								if (r.BSType == bsType && r.ExecCopies > 0)
								{
									CancelSpreadReport(r.ReportID);
								}
							}
						}
					}
				}
				else
				{
					if (dict_ask_merge_price.ContainsKey(price))
					{
						foreach (decimal p in dict_ask_merge_price[price])
						{
							foreach (SpreadReport r in reportHelper.GetSpreadReportList(p))
							{
								if (r.BSType == bsType && r.ExecCopies > 0)
								{
									CancelSpreadReport(r.ReportID);
								}
							}
						}
					}
				}
			}
			else
			{
				foreach (ExecutionReport report in this.reportHelper.GetExecutionReportList(price))
				{
					if (report.BSType == bsType && report.LeavesQty > 0)
					{
						CancelReport(report.ReportID);
					}
				}
				//从两个价格相同的集合合并取出列表
				if (bsType == BSType.Buy)
				{
					if (dict_bid_merge_price.ContainsKey(price))
					{
						foreach (decimal p in dict_bid_merge_price[price])
						{
							foreach (ExecutionReport r in reportHelper.GetExecutionReportList(p))
							{
								if (r.BSType == bsType && r.LeavesQty > 0)
								{
									CancelReport(r.ReportID);
								}
							}
						}
					}
				}
				else
				{
					if (dict_ask_merge_price.ContainsKey(price))
					{
						foreach (decimal p in dict_ask_merge_price[price])
						{
							foreach (ExecutionReport r in reportHelper.GetExecutionReportList(p))
							{
								if (r.BSType == bsType && r.LeavesQty > 0)
								{
									CancelReport(r.ReportID);
								}
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
	}
	
	/// <summary>
	/// Sends a cancel for reportID with a fixed option string. Nothing is sent when TradeAPI is
	/// null, and errors are logged instead of thrown.
	/// </summary>
	public void CancelReport(string reportID)
	{
		try
		{
			if (TradeAPI != null)
			{
				TradeAPI.CancelOrder(reportID, "FlowControl;FitOrderFreq=1");
			}
		}
		catch (Exception e)
		{
			commonLogs.Error(this, e);
		}
	}
	
	/// <summary>
	/// Spread counterpart of CancelReport; it passes no option string.
	/// </summary>
	public void CancelSpreadReport(string reportID)
	{
		try
		{
			if (TradeAPI != null)
			{
				TradeAPI.CancelSpreadOrder(reportID);
			}
		}
		catch (Exception e)
		{
			commonLogs.Error(this, e);
		}
	}
	
	private void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
	{
		MouseRightButtonDown_Report(sender, e, BSType.Buy);
	}
	
	private void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
	{
		MouseRightButtonDown_Report(sender, e, BSType.Sell);
	}
	
	private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
	{
	}
	
	/// <summary>
	/// Keeps the price of the row under the pointer in strRpWinPrice.
	/// </summary>
	private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
	{
		try
		{
			Grid gd = sender as Grid;
			QuoteDataViewModel cursorMark = gd.Tag as QuoteDataViewModel;
			this.strRpWinPrice = cursorMark.Price;
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
	}
	
	/// <summary>
	/// Parses str as a decimal and returns decimal(long.MinValue) on failure, so "abc" gives
	/// -9223372036854775808.
	/// </summary>
	private decimal GetRealDecimalPrice(string str)
	{
		decimal dStr;
		if(decimal.TryParse(str, out dStr))
		{
			return dStr;
		}
		return new decimal(long.MinValue);
	}
	
	/// <summary>
	/// Loads the allowed time-in-force lists per order type for account and brokerid, then updates
	/// combobox_TimeInForce on the UI thread. When resetTIF is true the current selection is
	/// dropped instead of restored.
	/// </summary>
	public void GetOrderTypeMatrix(string account, string brokerid, bool resetTIF = false)
	{
		try
		{
			if (TradeAPI == null)
			{
				return;
			}
			// Spreads skip the matrix and offer only the IOC item, which becomes selected.
			if (IsSpread)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(delegate()
				{
					foreach (object i in combobox_TimeInForce.Items)
					{
						ComboBoxItem item = (ComboBoxItem)i;
						if (item.Tag.ToString() == "IOC")
						{
							item.Visibility = Visibility.Visible;
							combobox_TimeInForce.SelectedItem = item;
						}
						else
						{
							item.Visibility = Visibility.Collapsed;
						}
					}
				}));
				return;
			}
			
			dict_orderTypeMatrix.Clear();
			// The upper-cased answer is split on ';', then ':', then ','. For example,
			// "LIMIT:ROD,IOC;MARKET:IOC" gives dict_orderTypeMatrix["LIMIT"] = [ROD, IOC].
			string result = AccountAPI.GetTimeInForce(brokerid, account, this.Symbol, 0).ToUpper();
			commonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix brokerid=" + brokerid + " account=" + account + " symbol=" + this.Symbol + " result=" + result);
			foreach (string i in result.Split(new char[]
			{
				';'
			}))
			{
				// Empty entries come from a trailing ';'. An entry without ':' throws at types[1]
				// and is logged, which leaves the dictionary partly filled.
				if (i != "")
				{
					string[] types = i.Split(new char[]
					{
						':'
					});
					List<string> l_tif = new List<string>(types[1].Split(new char[]
					{
						','
					}));
					// A repeated order type keeps its last list.
					dict_orderTypeMatrix[types[0]] = l_tif;
				}
			}
			// The same parse with flag 1 fills dict_orderTypeMatrix_synthetic; the UI step below
			// reads only the LIMIT entry of dict_orderTypeMatrix.
			dict_orderTypeMatrix_synthetic.Clear();
			string result2 = AccountAPI.GetTimeInForce(brokerid, account, this.Symbol, 1).ToUpper();
			commonLogs.Debug(this, "[GetOrderTypeMatrix] GetOrderTypeMatrix synthetic=1 brokerid=" + brokerid + " account=" + account + " symbol=" + this.Symbol + " result=" + result2);
			foreach (string i in result2.Split(new char[]
			{
				';'
			}))
			{
				if (i != "")
				{
					string[] types = i.Split(new char[]
					{
						':'
					});
					List<string> l_tif = new List<string>(types[1].Split(new char[]
					{
						','
					}));
					dict_orderTypeMatrix_synthetic[types[0]] = l_tif;
				}
			}
			
			// The combo box update is posted at ContextIdle, so it runs after this method returns,
			// once both dictionaries are filled.
			Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(delegate()
			{
				try
				{
					string oldTif = "";
					if (!resetTIF)
					{
						ComboBoxItem selectedItem = combobox_TimeInForce.SelectedItem as ComboBoxItem;
						if (selectedItem != null)
						{
							oldTif = selectedItem.Tag.ToString();
						}
					}
					// Without a LIMIT entry the combo box is left untouched, including its
					// selection.
					if (!dict_orderTypeMatrix.ContainsKey("LIMIT"))
					{
						return;
					}
					List<string> tifList = dict_orderTypeMatrix["LIMIT"];
					foreach (object i in combobox_TimeInForce.Items)
					{
						ComboBoxItem item = (ComboBoxItem)i;
						// Item 0 and the AutoSlicedROD and IcebergROD items are never shown or
						// hidden here.
						if (item.Tag.ToString() != "AutoSlicedROD" && item.Tag.ToString() != "IcebergROD" && combobox_TimeInForce.Items.IndexOf(item) != 0)
						{
							if (tifList.Contains(item.Tag.ToString()))
							{
								item.Visibility = Visibility.Visible;
							}
							else
							{
								item.Visibility = Visibility.Collapsed;
							}
						}
					}
					// Index 1 is the default; the old choice replaces it only when its item is
					// past index 0 and still visible.
					this.combobox_TimeInForce.SelectedIndex = 1;
					if (oldTif != "")
					{
						foreach (object i in combobox_TimeInForce.Items)
						{
							ComboBoxItem item = (ComboBoxItem)i;
							if (oldTif == item.Tag.ToString() && combobox_TimeInForce.Items.IndexOf(item) > 0)
							{
								if (item.Visibility == Visibility.Visible)
								{
									combobox_TimeInForce.SelectedItem = item;
								}
								else
								{
									combobox_TimeInForce.SelectedIndex = 1;
								}
							}
						}
					}
				}
				catch (Exception ex2)
				{
					commonLogs.Error(this, ex2);
				}
			}));
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
	}
	
	/// <summary>
	/// True until both symbolInfo and m_tradingAccount are set; the report handlers drop their
	/// input while it holds.
	/// </summary>
	private bool isNotReady
	{
		get { return 
			symbolInfo == null
				|| m_tradingAccount == null; }
	}
	
	/// <summary>
	/// Filters live execution reports to this widget's symbol, or its ConvertFromHOT form, and to
	/// its account. For a SubGroup account the report's broker and account must match one
	/// sub-account; otherwise they must equal the trading account's own.
	/// </summary>
	private void TradeAPI_OnExecutionReport(ExecutionReport report, string strReportID, bool isLast)
	{
		if (isNotReady) return;
		string alterSymbol = ConvertFromHOT(this.Symbol);
		if (report.Symbol != Symbol && report.Symbol != alterSymbol)
		{
			return;
		}
		if (m_tradingAccount.AccountGroupType == AccountGroupType.SubGroup)
		{
			List<string> l_subAccounts = new List<string>();
			foreach (SubAccount subAccount in this.m_tradingAccount.SubAccounts)
			{
				l_subAccounts.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
			}
			if (!l_subAccounts.Contains(report.BrokerID + "-" + report.Account))
			{
				return;
			}
		}
		else if (report.Account != this.m_tradingAccount.AccountId || report.BrokerID != this.m_tradingAccount.BrokerId)
		{
			return;
		}
		// The report is queued before the worker is touched. The worker is created and started on
		// the first report and only resumed after that.
		executionReportQueue.Enqueue(report);
		if (worker_report == null)
		{
			worker_report = new Worker_OnExecutionReport(this);
			worker_report.Start();
		}
		else
		{
			worker_report.Resume();
		}
	}
	
	private void TradeAPI_OnReportReset()
	{
		this.ReLoadReport();
	}
	
	private void TradeAPI_OnSpreadReportReset()
	{
		ReLoadReport();
	}
	
	/// <summary>
	/// Reloads working orders. Spreads always clear and requery, while other symbols requery only
	/// when the "broker,account,symbol" key differs from the last query, so a repeated reset with
	/// the same key keeps the current reports.
	/// </summary>
	private void ReLoadReport()
	{
		// While not ready, the grid and cancel buttons are refreshed and the reload below still
		// runs.
		if (this.isNotReady)
		{
			this.UpdateBidAskGrid();
			this.UpdateCancelButton();
		}
		if (this.IsSpread)
		{
			this.reportHelper.Clear();
			this.ClearBidAskQty();
			this.QuerySpreadReport();
			return;
		}
		string l_query_param = string.Format("{0},{1},{2}", this.SelectedAccount.BrokerID, this.SelectedAccount.Account, this.Symbol);
		if (this.m_query_param != l_query_param)
		{
			this.m_query_param = l_query_param;
			this.reportHelper.Clear();
			this.ClearBidAskQty();
			this.QueryExecutionReport();
		}
	}
	
	/// <summary>
	/// Replays a set of active reports: only those with LeavesQty above 0, an allowed account and
	/// this symbol reach HandlerReport. The grid and cancel buttons are refreshed once at the end,
	/// even for an empty set.
	/// </summary>
	private void Temp_QueryActiveReports(HashSet<ExecutionReport> hashSet)
	{
		if (this.isNotReady)
		{
			return;
		}
		if (m_tradingAccount == null)
		{
			return;
		}
		foreach (ExecutionReport report in hashSet)
		{
			if(report.LeavesQty > 0)
			{
				commonLogs.Debug(this, "[Temp_QueryActiveReports] BrokerID=" + report.BrokerID + " Account=" + report.Account + " Symbol=" + report.Symbol + " ReportID=" + report.ReportID + " OrderID=" + report.OrderID + " OrderQty=" + report.OrderQty + " LeavesQty=" + report.LeavesQty + " ExecType=" + report.ExecType);
				List<string> l_account = new List<string>();
				if (this.m_tradingAccount.AccountGroupType == AccountGroupType.SubGroup)
				{
					foreach (SubAccount subAccount in this.m_tradingAccount.SubAccounts)
					{
						l_account.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
					}
				}
				else
				{
					l_account.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
				}
				if (!l_account.Contains(report.BrokerID + "-" + report.Account))
				{
					// A report from another account is skipped; later reports are still handled
					// and the grid is refreshed.
					continue;
				}
				string alterSymbol = ConvertFromHOT(this.Symbol);
				if (report.Symbol == Symbol || report.Symbol == alterSymbol)
				{
					this.HandlerReport(report);
				}
			}
		}
		this.UpdateBidAskGrid();
		this.UpdateCancelButton();
	}
	
	/// <summary>
	/// Handles one query result at a time with the same account and symbol filters as
	/// Temp_QueryActiveReports, refreshing the grid after each report that still has LeavesQty.
	/// </summary>
	private void TradeAPI_OnQueryExecutionReport(ExecutionReport report, string txId, bool isLast)
	{
		if (isNotReady)
		{
			return;
		}
		if (m_tradingAccount == null)
		{
			return;
		}
		List<string> l_account = new List<string>();
		if (m_tradingAccount.AccountGroupType == AccountGroupType.SubGroup)
		{
			foreach (SubAccount subAccount in m_tradingAccount.SubAccounts)
			{
				l_account.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
			}
		}
		else
		{
			l_account.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
		}
		if (!l_account.Contains(report.BrokerID + "-" + report.Account))
		{
			return;
		}
		string alterSymbol = ConvertFromHOT(Symbol);
		if (report.Symbol != this.Symbol && report.Symbol != alterSymbol)
		{
			return;
		}
		if (report.LeavesQty > 0)
		{
			this.HandlerReport(report);
			this.UpdateBidAskGrid();
			this.UpdateCancelButton();
			// tempReportList is emptied after every accepted report.
			tempReportList.Clear();
		}
	}
	
	/// <summary>
	/// Sets the enabled state and caption of the three cancel buttons from reportHelper's totals,
	/// adding a nonzero count to each caption. Example: bid 3 and ask 2 put 2 on the sell caption,
	/// 3 on the buy caption and 5 on the cancel-all caption.
	/// </summary>
	private void UpdateCancelButton()
	{
		try
		{
			// An empty helper disables all three buttons without calling UpdateQty.
			if( reportHelper.Count == 0 )
			{
				viewModel.CancelSellEnable = false;
				viewModel.CancelSellText = I4Framework.Func.GetResource("FastOrderBox.k004", null).ToString();
				viewModel.CancelBuyEnable = false;
				viewModel.CancelBuyText = I4Framework.Func.GetResource("FastOrderBox.k001", null).ToString();
				viewModel.CancelAllEnable = false;
				viewModel.CancelAllText = I4Framework.Func.GetResource("FastOrderBox.k002", null).ToString();
			}
			else
			{
				// UpdateQty refreshes the totals before they are read.
				reportHelper.UpdateQty();
				int bidQty = reportHelper.BidQty;
				int askQty = reportHelper.AskQty;
				// Spreads add the second leg's quantities to each side.
				if( this.IsSpread )
				{
					bidQty += reportHelper.BidQty2;
					askQty += reportHelper.AskQty2;
				}
				if(askQty > 0)
				{
					viewModel.CancelSellEnable = true;
					viewModel.CancelSellText = I4Framework.Func.GetResource("FastOrderBox.k004", null).ToString() + " " + askQty;
				}
				else
				{
					viewModel.CancelSellEnable = false;
					viewModel.CancelSellText = I4Framework.Func.GetResource("FastOrderBox.k004", null).ToString();
				}
				if(bidQty > 0)
				{
					viewModel.CancelBuyEnable = true;
					viewModel.CancelBuyText = I4Framework.Func.GetResource("FastOrderBox.k001", null).ToString() + " " + bidQty;
				}
				else
				{
					viewModel.CancelBuyEnable = false;
					viewModel.CancelBuyText = I4Framework.Func.GetResource("FastOrderBox.k001", null).ToString();
				}
				if(bidQty > 0 || askQty > 0)
				{
					viewModel.CancelAllEnable = true;
					viewModel.CancelAllText = I4Framework.Func.GetResource("FastOrderBox.k002", null).ToString() + " " + (bidQty + askQty);
				}
				else
				{
					viewModel.CancelAllEnable = false;
					viewModel.CancelAllText = I4Framework.Func.GetResource("FastOrderBox.k002", null).ToString();
				}
			}
		}
		catch (Exception ex)
		{
			commonLogs.Error(this, ex);
		}
	}
}
