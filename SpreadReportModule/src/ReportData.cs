/*
 * Turns spread, execution, filled and sliced order reports into one bindable row object that
 * raises PropertyChanged for a WPF view. Each constructor copies its report's fields straight into
 * the backing fields and records the row kind in type and reportType. The matching UpdateData
 * overload later copies fresh values through the property setters, so only changed values raise
 * events, and computed text properties are re-announced alongside them. Spread and sliced rows
 * recompute CancelBtnEnable after every copy, and spread rows also read a display name from an ini
 * file and reformat prices once TickSize is positive. A static dictionary shared by all rows
 * records warned UserKey1 values.
 */
using SpreadReportModule.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using TCoreAPI;

namespace SpreadReportModule
{
	/// <summary>
	/// Fields a constructor does not copy keep their declared defaults. For example, a filled row
	/// keeps ExecType 0 and all leg quantities 0, so its TotalQty and QtyPerCopy are empty strings.
	/// </summary>
	public class ReportData : INotifyPropertyChanged
	{
		/// <summary>
		/// Only the spread and sliced constructors set this; execution and filled rows leave it
		/// null. Only the spread UpdateData calls into it, to show the warning window.
		/// </summary>
		private SpreadReportViewModel viewModel;

		/// <summary>
		/// 0 : spread report
		/// 1 : execution report
		/// 2 : filled report
		/// 3 : detail child report
		/// 4: sliced report
		/// </summary>
		public int type = -1;
		/// <summary>
		/// Copied from the caller for spread and sliced rows; execution and filled rows keep -1.
		/// Nothing in this class reads it.
		/// </summary>
		public int hashCode = -1;

		/// <summary>
		/// Set to Sliced for sliced rows, and to PositionTrans for spread rows whose Symbol starts
		/// with the position-transfer prefix. Every other row keeps the enum's default value, which
		/// SetButtonEnable treats like a spread row.
		/// </summary>
		public ReportType reportType;

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged only when a handler is attached. The setters called during
		/// construction, before any binding exists, therefore just store their values.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		#endregion

		/// <summary>
		/// 未分配帳號
		/// </summary>
		private List<string> _ListAccount = new List<string>();

		/// <summary>
		/// 包含的ID (接DetailReportPadding 或 拆單報告)
		/// </summary>
		private List<string> _AllSpdReportID = new List<string>();

		#region  建構方法
		/// <summary>
		/// 複式單回報
		/// </summary>
		/// <param name="report"></param>
		/// <param name="_viewModel"></param>
		public ReportData(Puzzle.Predefine.Domains.Services.Order.SpreadReport report
			, SpreadReportViewModel _viewModel, int hashCode)
		{
			// Backing fields are written directly rather than through the setters. No handler can
			// be attached yet, so skipping the setters loses no notification.
			this.viewModel = _viewModel;
			this.type = 0;
			// Every constructor points dataObj at the row itself, so a binding to dataObj yields
			// this object.
			this._dataObj = this;
			this.hashCode = hashCode;

			this._BrokerID = report.BrokerID;
			this._Account = report.Account;
			this._AccountName = report.ShowAccount;
			this._Symbol = report.Symbol;
			this._Side = report.Side;
			this._BuySell = report.BuySell;

			this._OrderQty = report.OrderQty;
			this._MarketQty = report.MarketQty;
			this._LeavesQty = report.LeavesQty;
			this._MatchQty = report.CumQty;
			this._Price = report.Price;
			this._PriceString = report.PriceString;
			this._ExecType = report.ExecType;
			this._ExecTypeText = report.ExecTypeText;
			this._ExecTypeTextString = report.ExecTypeTextString;
			this._ReportID = report.ReportID;
			this._Key = report.Key;
			this._UserKey1 = report.UserKey1;
			this._Status = report.Status;
			this._Date = report.TransactDate;
			this._Time = report.TransactTime;

			this._Active = report.Active;
			this._TouchCondition = report.TouchCondition;
			this._Over = report.Over;
			this._AvgPrice = report.AvgPrice;
			this._AvgPriceString = report.AvgPriceString;
			this._TriggeredPrice = report.TriggeredPrice;
			this._TriggeredPriceString = report.TriggeredPriceString;
			this._LastTriggeredPrice = report.LastTriggeredPrice;
			this._LastTriggeredPriceString = report.LastTriggeredPriceString;
			this._Slippage = report.Slippage;
			this._Chase = report.Chase;
			// Comma-separated lists are shown one item per line, so "A,B" becomes "A" and "B" on
			// separate lines. Each report string must be non-null, since Replace is called on it.
			this._Contracts = report.Contracts.Replace(",", Environment.NewLine);
			this._Accounts = report.Accounts.Replace(",", Environment.NewLine);
			// Each comma-separated BrokerAccounts entry is split on colons, and only its second
			// part is kept. So "b1:acc1,b2:acc2" yields acc1 and acc2, and an entry without a
			// colon adds nothing.
			if (!String.IsNullOrEmpty(report.BrokerAccounts))
			{
				foreach (string item in report.BrokerAccounts.Split(
					new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					var p = item.Split(new[] { ':' });
					if (p.Length > 1)
					{
						this._ListAccount.Add(p[1]);
					}
				}
			}
			this._LegsSide = report.LegsSide.Replace(",", Environment.NewLine);
			this._Warning = report.Warning.Replace(",", Environment.NewLine);

			// Reads the just-assigned field through Warning. A Cancelled or Failed warning on the
			// first report records its UserKey1 without opening the warning window, so a later
			// UpdateData for the same key opens nothing either.
			if (Warning.Contains("Cancelled") || Warning.Contains("Failed"))
			{
				dict_warning_userkey1[report.UserKey1] = 1;
			}

			this._ActTime = report.ActTime;
			this._StartTime = report.StartTime;
			this._TimeInForce = report.TimeInForce.Replace(",", Environment.NewLine);
			// Integer division truncates: 2500 becomes 2, and any value under 1000 becomes 0.
			this._OrderInterval = report.OrderInterval / 1000;
			this._MaxOrdQty = report.MaxOrdQty;
			this._TransferPosType = report.TransferPosType;
			this._TransferBasis = report.TransferBasis;
			this._TakeProfit = report.TakeProfit;
			this._StopLoss = report.StopLoss;
			this._LegQtyA = report.LegQtyA;
			this._LegQtyB = report.LegQtyB;
			this._LegQtyC = report.LegQtyC;
			this._LegQtyD = report.LegQtyD;
			this._LegQtyE = report.LegQtyE;
			this._CumQtyA = report.CumQtyA;
			this._CumQtyB = report.CumQtyB;
			this._CumQtyC = report.CumQtyC;
			this._CumQtyD = report.CumQtyD;
			this._CumQtyE = report.CumQtyE;
			this._OrderCopies = report.OrderCopies;
			this._ExecCopies = report.ExecCopies;
			this._ExecedCopies = report.ExecedCopies;
			this._WaitCopies = report.WaitCopies;
			this._CumCopies = report.CumCopies;
			// ToList gives the row its own list, separate from the report's collection.
			this._AllSpdReportID = report.AllSpdReportID.ToList();

			// Spread rows start visible; otherwise the backing field defaults to Collapsed.
			this._RowVisibility = Visibility.Visible;

			// Scans the ini sections in order and takes the first whose SpreadSymbol equals this
			// row's Symbol. Its Name becomes the display name, and the section name itself is kept
			// as SpreadGuid. With no file, no sections or no match, both stay null.
			if (File.Exists(SpreadReportViewModel.iniFile))
			{
				string[] sections = Util.ReadSections(SpreadReportViewModel.iniFile);
				if (sections != null)
				{
					foreach (string section in sections)
					{
						string guid = Util.ReadString(section, "SpreadSymbol"
							, "", SpreadReportViewModel.iniFile);
						if (guid == this._Symbol)
						{
							this.Name = Util.ReadString(section, "Name", ""
								, SpreadReportViewModel.iniFile);
							this.SpreadGuid = section;
							break;
						}
					}
				}
			}

			// Side 1 maps to ColorSide 3 and Side 2 to ColorSide 4; any other Side leaves
			// ColorSide at 0.
			if (this._Side == 1)
			{
				this.ColorSide = 3;
			}
			else if (_Side == 2)
			{
				this.ColorSide = 4;
			}

			// This prefix is the only check that sets reportType for spread rows; report.Symbol is
			// the same value just stored in _Symbol.
			if (report.Symbol.StartsWith("TC.SP.Algo.PositionTrans."))
			{
				this.reportType = ReportType.PositionTrans;
			}

			// Must run after ExecType and reportType are set, since together they decide
			// CancelBtnEnable.
			SetButtonEnable();

			// TickSize is still -1 at this point, so this call changes nothing. The formatted
			// strings appear once TickSize is assigned a positive value.
			UpdatePriceString();
		}

		/// <summary>
		/// 回報報告
		/// </summary>
		/// <param name="report"></param>
		public ReportData(Puzzle.Predefine.Domains.Services.Order.ExecutionReport report)
		{
			// Execution rows keep viewModel null and never call SetButtonEnable, so
			// CancelBtnEnable stays false. _RowVisibility is not set here either, so it keeps its
			// Collapsed default.
			this.type = 1;
			this._dataObj = this;

			this._BrokerID = report.BrokerID;
			this._Account = report.Account;
			this._AccountName = report.ShowAccount;
			this._Symbol = report.Symbol;
			this._ProductName = report.ProductName;
			this._Side = report.Side;
			this._BuySell = report.BuySell;
			this._OrderQty = report.OrderQty;
			this._MatchQty = report.CumQty;
			this._LeavesQty = report.LeavesQty;
			// MatchQty and CumQty both take report.CumQty.
			this._CumQty = report.CumQty;
			this._SendQty = report.SendQty;
			this._Price = report.Price;
			this._PriceString = report.PriceString;
			this._ExecType = report.ExecType;
			this._ExecTypeText = report.ExecTypeText;
			this._ExecTypeTextString = report.ExecTypeTextString;
			this._ReportID = report.ReportID;
			this._OrderID = report.OrderID;
			this._Key = report.Key;
			this._UserKey1 = report.UserKey1;
			this._Key = report.Key;
			this._Status = report.Status;
			this._Date = report.TransactDate;
			this._Time = report.TransactTime;
			this._PositionEffectString = report.PositionEffectString;
			
			// Same Side-to-ColorSide mapping as the spread constructor.
			if (this._Side == 1)
			{
				this.ColorSide = 3;
			}
			else if (_Side == 2)
			{
				this.ColorSide = 4;
			}
		}

		/// <summary>
		/// 成交報告
		/// </summary>
		/// <param name="report"></param>
		public ReportData(Puzzle.Predefine.Domains.Services.Order.FilledReport report)
		{
			// Filled rows copy only identity, side, match quantity, match price, position effect
			// and time. They keep viewModel null and _RowVisibility at its Collapsed default.
			this.type = 2;
			this._dataObj = this;

			this._BrokerID = report.BrokerID;
			this._Account = report.Account;
			this._AccountName = report.ShowAccount;
			this._Symbol = report.Symbol;
			this._ProductName = report.ProductName;
			this._Side = report.Side;
			this._BuySell = report.BuySell;
			this._MatchQty = report.MatchQty;
			this._MatchPriceString = report.MatchPriceString;
			this._ReportID = report.ReportID;
			this._OrderID = report.OrderID;
			this._UserKey1 = report.UserKey1;
			this._Date = report.TransactDate;
			this._Time = report.TransactTime;
			this._PositionEffectString = report.PositionEffectString;
			
			if (this._Side == 1)
			{
				this.ColorSide = 3;
			}
			else if (_Side == 2)
			{
				this.ColorSide = 4;
			}
		}

		/// <summary>
		/// 複式拆單
		/// </summary>
		/// <param name="report"></param>
		/// <param name="_viewModel"></param>
		public ReportData(Puzzle.Predefine.Domains.Services.Order.SlicedReport report
			, SpreadReportViewModel _viewModel, int hashCode)
		{
			this.viewModel = _viewModel;
			// Sliced rows share type 0 with spread rows; reportType Sliced, set below, is what
			// tells them apart.
			this.type = 0;
			this._dataObj = this;
			this.hashCode = hashCode;

			this._OrderType = report.OrderType;
			this._ReportID = report.ReportID;
			this._BrokerID = report.BrokerID;
			this._Account = report.Account;
			this._AccountName = report.ShowAccount;
			this._Symbol = report.Symbol;
			this._ProductName = report.ProductName;
			this._Exchange = report.Exchange;
			this._PositionEffectString = report.PositionEffectString;
			this._OriginalQty = report.OriginalQty;
			this._OrderQty = report.OrderQty;
			this._CumQty = report.CumQty;
			this._LeavesQty = report.LeavesQty;
			this._Price = report.Price;
			this._PriceString = report.PriceString;
			this._AvgPrice = report.AvgPrice;
			this._AvgPriceString = report.AvgPriceString;
			this._Side = report.Side;
			this._BuySell = report.BuySell;
			this._Key = report.Key;
			this._UserKey1 = report.UserKey1;
			this._UserKey2 = report.UserKey2;
			this._UserKey3 = report.UserKey3;
			this._Status = report.Status;
			// UserKey1 is split on semicolons, so "a;b" gives two entries and an empty UserKey1
			// gives one empty entry. UserKey1 must be non-null here.
			this._AllSpdReportID = report.UserKey1.Split(new[] { ';' }).ToList();
			
			this._ExecType = report.ExecType;
			this._StartTime = report.StartTime;
			this._EndTime = report.EndTime;
			this._RowVisibility = Visibility.Visible;

			if (this._Side == 1)
			{
				this.ColorSide = 3;
			}
			else if (_Side == 2)
			{
				this.ColorSide = 4;
			}

			// Set before SetButtonEnable so that the sliced rule is applied.
			this.reportType = ReportType.Sliced;

			SetButtonEnable();
		}

		#endregion

		/// <summary>
		/// Always reads null and ignores assignments.
		/// </summary>
		public string RowTitle
		{
			get { return null; }
			set { }
		}

		private ReportData _dataObj;
		public ReportData dataObj
		{
			get { return this._dataObj; }
			set
			{
				if (this._dataObj == value)
					return;
				this._dataObj = value;
				this.Notify("dataObj");
			}
		}

		private string _BrokerID;
		public string BrokerID
		{
			get { return _BrokerID; }
			set
			{
				if (_BrokerID == value)
					return;
				_BrokerID = value;
				Notify("BrokerID");
			}
		}

		private string _Account;
		public string Account
		{
			get { return _Account; }
			set
			{
				if (_Account == value)
					return;
				_Account = value;
				Notify("Account");
			}
		}

		private string _AccountName;
		public string AccountName
		{
			get { return _AccountName; }
			set
			{
				if (_AccountName == value)
					return;
				_AccountName = value;
				Notify("AccountName");
			}
		}

		private string _Symbol;
		public string Symbol
		{
			get { return _Symbol; }
			set
			{
				if (_Symbol == value)
					return;
				_Symbol = value;
				Notify("Symbol");
			}
		}

		private string _ProductName;
		public string ProductName
		{
			get { return _ProductName; }
			set
			{
				if (_ProductName == value)
					return;
				_ProductName = value;
				Notify("ProductName");
			}
		}

		private int _Side = 0;
		public int Side
		{
			get { return _Side; }
			set
			{
				if (_Side == value)
					return;
				_Side = value;
				Notify("Side");
			}
		}

		private string _BuySell;
		public string BuySell
		{
			get { return _BuySell; }
			set
			{
				if (_BuySell == value)
					return;
				_BuySell = value;
				Notify("BuySell");
			}
		}

		private int _OriginalQty = 0;
		public int OriginalQty
		{
			get { return _OriginalQty; }
			set
			{
				if (_OriginalQty == value)
					return;
				_OriginalQty = value;
				Notify("OriginalQty");
			}
		}

		private int _OrderQty = 0;
		public int OrderQty
		{
			get { return _OrderQty; }
			set
			{
				if (_OrderQty == value)
					return;
				_OrderQty = value;
				Notify("OrderQty");
			}
		}

		private int _MarketQty;
		public int MarketQty
		{
			get { return _MarketQty; }
			set
			{
				if (_MarketQty == value)
					return;
				_MarketQty = value;
				Notify("MarketQty");
			}
		}

		private int _LeavesQty = 0;
		public int LeavesQty
		{
			get { return _LeavesQty; }
			set
			{
				if (_LeavesQty == value)
					return;
				_LeavesQty = value;
				Notify("LeavesQty");
			}
		}

		private int _CumQty = 0;
		public int CumQty
		{
			get { return _CumQty; }
			set
			{
				if (_CumQty == value)
					return;
				_CumQty = value;
				Notify("CumQty");
			}
		}

		/// <summary>
		/// Derived from UserKey2: "5" gives 5, while null, empty or non-numeric text gives 0. The
		/// empty setter discards writes, and UserKey2's setter raises the change for this property.
		/// </summary>
		public int CancelQty
		{
			get
			{
				var result = 0;
				if (int.TryParse(this.UserKey2, out result))
				{
					return result;
				}
				return 0;
			}
			set { }
		}

		/// <summary>
		/// Derived from UserKey3 the same way: "2" gives 2, and anything unparsable gives 0.
		/// UserKey3's setter raises its change.
		/// </summary>
		public int ErrorQty
		{
			get
			{
				var result = 0;
				if (int.TryParse(this.UserKey3, out result))
				{
					return result;
				}
				return 0;
			}
			set { }
		}

		private int _SendQty;
		public int SendQty
		{
			get { return _SendQty; }
			set
			{
				if (_SendQty == value)
					return;
				_SendQty = value;
				Notify("SendQty");
			}
		}

		private int _MatchQty = 0;
		public int MatchQty
		{
			get { return _MatchQty; }
			set
			{
				if (_MatchQty == value)
					return;
				_MatchQty = value;
				Notify("MatchQty");
			}
		}

		private long _Price = 0;
		public long Price
		{
			get { return _Price; }
			set
			{
				if (_Price == value)
					return;
				_Price = value;
				Notify("Price");
			}
		}

		private string _PriceString;
		public string PriceString
		{
			get { return _PriceString; }
			set
			{
				if (_PriceString == value)
					return;
				_PriceString = value;
				Notify("PriceString");
			}
		}

		private string _MatchPriceString;
		public string MatchPriceString
		{
			get { return _MatchPriceString; }
			set
			{
				if (_MatchPriceString == value)
					return;
				_MatchPriceString = value;
				Notify("MatchPriceString");
			}
		}


		private int _ExecType;
		public int ExecType
		{
			get { return _ExecType; }
			set
			{
				if (_ExecType == value)
					return;
				_ExecType = value;
				Notify("ExecType");
				// For execution rows the RowVisibility getter depends on ExecType, so it is
				// re-announced with every ExecType change.
				Notify("RowVisibility");
			}
		}

		private string _ExecTypeText;
		public string ExecTypeText
		{
			get { return _ExecTypeText; }
			set
			{
				if (_ExecTypeText == value)
					return;
				_ExecTypeText = value;
				Notify("ExecTypeText");
			}
		}

		private string _ExecTypeTextString;
		public string ExecTypeTextString
		{
			get { return _ExecTypeTextString; }
			set
			{
				if (_ExecTypeTextString == value)
					return;
				_ExecTypeTextString = value;
				Notify("ExecTypeTextString");
			}
		}

		private string _ReportID;
		public string ReportID
		{
			get { return _ReportID; }
			set
			{
				if (_ReportID == value)
					return;
				_ReportID = value;
				Notify("ReportID");
			}
		}

		private string _OrderID;
		public string OrderID
		{
			get { return _OrderID; }
			set
			{
				if (_OrderID == value)
					return;
				_OrderID = value;
				Notify("OrderID");
			}
		}

		private string _Key;
		public string Key
		{
			get { return _Key; }
			set
			{
				if (_Key == value)
					return;
				_Key = value;
				Notify("Key");
			}
		}

		private string _UserKey1;
		public string UserKey1
		{
			get { return _UserKey1; }
			set
			{
				if (_UserKey1 == value)
					return;

				// Changing UserKey1 does not rebuild AllSpdReportID; the sliced constructor and
				// the sliced UpdateData do that separately.
				_UserKey1 = value;
				Notify("UserKey1");
			}
		}

		private string _UserKey2;
		public string UserKey2
		{
			get { return _UserKey2; }
			set
			{
				if (_UserKey2 == value)
					return;
				_UserKey2 = value;
				Notify("UserKey2");
				Notify("CancelQty");
			}
		}

		private string _UserKey3;
		public string UserKey3
		{
			get { return _UserKey3; }
			set
			{
				if (_UserKey3 == value)
					return;
				_UserKey3 = value;
				Notify("UserKey3");
				Notify("ErrorQty");
			}
		}

		private string _Status;
		public string Status
		{
			get { return _Status; }
			set
			{
				if (_Status == value)
					return;
				_Status = value;
				Notify("Status");
			}
		}

		private string _Name;
		public string Name
		{
			get { return _Name; }
			set
			{
				if (_Name == value)
					return;
				_Name = value;
				Notify("Name");
			}
		}

		private string _SpreadGuid;
		public string SpreadGuid
		{
			get { return _SpreadGuid; }
			set
			{
				if (_SpreadGuid == value)
					return;
				_SpreadGuid = value;
				Notify("SpreadGuid");
			}
		}

		private string _Date;
		public string Date
		{
			get { return _Date; }
			set
			{
				if (_Date == value)
					return;
				_Date = value;
				Notify("Date");
			}
		}

		private string _Time;
		public string Time
		{
			get { return _Time; }
			set
			{
				if (_Time == value)
					return;
				_Time = value;
				Notify("Time");
			}
		}

		private string _TimeInForce;
		public string TimeInForce
		{
			get { return _TimeInForce; }
			set
			{
				if (_TimeInForce == value)
					return;
				_TimeInForce = value;
				Notify("TimeInForce");
			}
		}

		private string _PositionEffectString;
		public string PositionEffectString
		{
			get { return _PositionEffectString; }
			set
			{
				if (_PositionEffectString == value)
					return;
				_PositionEffectString = value;
				Notify("PositionEffectString");
			}
		}

		private int _OrderType;
		public int OrderType
		{
			get { return _OrderType; }
			set
			{
				if (_OrderType == value)
					return;
				_OrderType = value;
				Notify("OrderType");
				// SlicedTypeString is computed from OrderType, so it is re-announced here.
				Notify("SlicedTypeString");
			}
		}

		private string _Exchange;
		public string Exchange
		{
			get { return _Exchange; }
			set
			{
				if (_Exchange == value)
					return;
				_Exchange = value;
				Notify("Exchange");
			}
		}

		private string _Active;
		public string Active
		{
			get { return _Active; }
			set
			{
				if (_Active == value)
					return;
				_Active = value;
				Notify("Active");
			}
		}

		private string _TouchCondition;
		public string TouchCondition
		{
			get { return _TouchCondition; }
			set
			{
				if (_TouchCondition == value)
					return;
				_TouchCondition = value;
				Notify("TouchCondition");
			}
		}

		private int _Over = 0;
		public int Over
		{
			get { return _Over; }
			set
			{
				if (_Over == value)
					return;
				_Over = value;
				Notify("Over");
			}
		}

		private long _AvgPrice = 0;
		public long AvgPrice
		{
			get { return _AvgPrice; }
			set
			{
				if (_AvgPrice == value)
					return;
				_AvgPrice = value;
				Notify("AvgPrice");
			}
		}

		private string _AvgPriceString;
		public string AvgPriceString
		{
			get { return _AvgPriceString; }
			set
			{
				if (_AvgPriceString == value)
					return;
				_AvgPriceString = value;
				Notify("AvgPriceString");
			}
		}

		private long _TriggeredPrice = 0;
		public long TriggeredPrice
		{
			get { return _TriggeredPrice; }
			set
			{
				if (_TriggeredPrice == value)
					return;
				_TriggeredPrice = value;
				Notify("TriggeredPrice");
			}
		}

		private string _TriggeredPriceString;
		public string TriggeredPriceString
		{
			get { return _TriggeredPriceString; }
			set
			{
				if (_TriggeredPriceString == value)
					return;
				_TriggeredPriceString = value;
				Notify("TriggeredPriceString");
			}
		}

		private long _LastTriggeredPrice = 0;
		public long LastTriggeredPrice
		{
			get { return _LastTriggeredPrice; }
			set
			{
				if (_LastTriggeredPrice == value)
					return;
				_LastTriggeredPrice = value;
				Notify("LastTriggeredPrice");
			}
		}

		private string _LastTriggeredPriceString;
		public string LastTriggeredPriceString
		{
			get { return _LastTriggeredPriceString; }
			set
			{
				if (_LastTriggeredPriceString == value)
					return;
				_LastTriggeredPriceString = value;
				Notify("LastTriggeredPriceString");
			}
		}

		private long _Slippage = 0;
		public long Slippage
		{
			get { return _Slippage; }
			set
			{
				if (_Slippage == value)
					return;
				_Slippage = value;
				Notify("Slippage");
			}
		}

		private string _SlippageString;
		public string SlippageString
		{
			get { return _SlippageString; }
			set
			{
				if (_SlippageString == value)
					return;
				_SlippageString = value;
				Notify("SlippageString");
			}
		}

		/// <summary>
		/// Static and shared by every row. It maps each UserKey1 that has carried a Cancelled or
		/// Failed warning to 1, and only a key's presence is checked. Nothing in this class removes
		/// entries, so a key already present never opens the warning window again for the life of
		/// the process.
		/// </summary>
		private static ConcurrentDictionary<string, int> dict_warning_userkey1
			= new ConcurrentDictionary<string, int>();
		private string _Warning;
		public string Warning
		{
			get { return _Warning; }
			set
			{
				if (_Warning == value)
					return;
				_Warning = value;
				Notify("Warning");
			}
		}

		private int _Chase = 0;
		public int Chase
		{
			get { return _Chase; }
			set
			{
				if (_Chase == value)
					return;
				_Chase = value;
				Notify("Chase");
			}
		}

		private string _Contracts;
		public string Contracts
		{
			get { return _Contracts; }
			set
			{
				if (_Contracts == value)
					return;
				_Contracts = value;
				Notify("Contracts");
			}
		}

		/// <summary>
		/// Filled only by the spread constructor from BrokerAccounts; the spread UpdateData does
		/// not rebuild it. The setter compares by reference, so any other list instance raises the
		/// change even when its contents are equal.
		/// </summary>
		public List<string> ListAccount
		{
			get { return _ListAccount; }
			set
			{
				if (_ListAccount == value)
					return;
				_ListAccount = value;
				Notify("ListAccount");
			}
		}

		private string _Accounts;
		public string Accounts
		{
			get { return _Accounts; }
			set
			{
				if (_Accounts == value)
					return;
				_Accounts = value;
				Notify("Accounts");
			}
		}

		private string _LegsSide;
		public string LegsSide
		{
			get { return _LegsSide; }
			set
			{
				if (_LegsSide == value)
					return;
				_LegsSide = value;
				Notify("LegsSide");
			}
		}

		private string _ActTime;
		public string ActTime
		{
			get { return _ActTime; }
			set
			{
				if (_ActTime == value)
					return;
				_ActTime = value;
				Notify("ActTime");
			}
		}

		private string _StartTime;
		public string StartTime
		{
			get { return _StartTime; }
			set
			{
				if (_StartTime == value)
					return;
				_StartTime = value;
				Notify("StartTime");
			}
		}

		private string _EndTime;
		public string EndTime
		{
			get { return _EndTime; }
			set
			{
				if (_EndTime == value)
					return;
				_EndTime = value;
				Notify("EndTime");
			}
		}

		/// <summary>
		/// OrderType 4, 1 and 2 map to resource text looked up by key. Any other value shows as its
		/// number, so 3 gives "3". Writes are ignored.
		/// </summary>
		public string SlicedTypeString
		{
			get
			{
				switch (OrderType)
				{
					case 4:
						return I4Framework.Func.GetResource(
									"SpreadReportModule.Algo.4", "一般拆單").ToString();
					case 1:
						return I4Framework.Func.GetResource(
									"SpreadReportModule.Algo.1", "冰山拆單").ToString();
					case 2:
						return I4Framework.Func.GetResource(
									"SpreadReportModule.Algo.2", "定時拆單").ToString();
					default:
						return this.OrderType.ToString();
				}
			}
			set { }
		}

		private int _MaxOrdQty = 0;
		public int MaxOrdQty
		{
			get { return _MaxOrdQty; }
			set
			{
				if (_MaxOrdQty == value)
					return;
				_MaxOrdQty = value;
				Notify("MaxOrdQty");
			}
		}

		private int _OrderInterval = 0;
		public int OrderInterval
		{
			get { return _OrderInterval; }
			set
			{
				if (_OrderInterval == value)
					return;
				_OrderInterval = value;
				Notify("OrderInterval");
				Notify("OrderIntervalString");
			}
		}

		/// <summary>
		/// Only TransferPosType 1 shows the interval, for example 2 after the division by 1000.
		/// Type 2 and every other value show "-".
		/// </summary>
		public string OrderIntervalString
		{
			get
			{
				if (TransferPosType == 1)
				{
					return OrderInterval.ToString();
				}
				else
				{
					return "-";
				}
			}
			set { }
		}

		private int _TransferPosType;
		public int TransferPosType
		{
			get { return _TransferPosType; }
			set
			{
				if (_TransferPosType == value)
					return;
				// Three display strings read TransferPosType, so all of them are re-announced with
				// it.
				_TransferPosType = value;
				Notify("TransferPosType");
				Notify("TransferPosTypeString");
				Notify("TransferBasisString");
				Notify("OrderIntervalString");
			}
		}

		/// <summary>
		/// Types 1 and 2 map to resource text looked up by key; any other value, including the
		/// default 0, shows "-".
		/// </summary>
		public string TransferPosTypeString
		{
			get
			{
				if (this.TransferPosType == 1)
				{
					return I4Framework.Func.GetResource(
						"PositionTrans.OrderType.1", "直接移仓").ToString();
				}
				else if (this.TransferPosType == 2)
				{
					return I4Framework.Func.GetResource(
						"PositionTrans.OrderType.2", "基差移仓").ToString();
				}
				else
				{
					return "-";
				}
			}
			set { }
		}

		private decimal _TransferBasis = 0;
		public decimal TransferBasis
		{
			get { return _TransferBasis; }
			set
			{
				if (_TransferBasis == value)
					return;
				_TransferBasis = value;
				Notify("TransferBasis");
				Notify("TransferBasisString");
			}
		}

		/// <summary>
		/// Only TransferPosType 2 shows the basis value itself. Type 1 and every other value show
		/// "-", so a basis set on a type 1 row stays hidden.
		/// </summary>
		public string TransferBasisString
		{
			get
			{
				if (TransferPosType == 1)
				{
					return "-";
				}
				else if (TransferPosType == 2)
				{
					return TransferBasis.ToString();
				}
				else
				{
					return "-";
				}
			}
			set { }
		}

		private int _TakeProfit = 0;
		public int TakeProfit
		{
			get { return _TakeProfit; }
			set
			{
				if (_TakeProfit == value)
					return;
				_TakeProfit = value;
				Notify("TakeProfit");
				Notify("TakeProfitString");
				Notify("TransferBasisString");
				Notify("OrderIntervalString");
			}
		}

		/// <summary>
		/// Only positive values show as numbers; 0 and negatives show "-".
		/// </summary>
		public string TakeProfitString
		{
			get
			{
				if (0 < TakeProfit)
				{
					return TakeProfit.ToString();
				}
				else
				{
					return "-";
				}
			}
			set { }
		}

		private int _StopLoss = 0;
		public int StopLoss
		{
			get { return _StopLoss; }
			set
			{
				if (_StopLoss == value)
					return;
				_StopLoss = value;
				Notify("StopLoss");
				Notify("StopLossString");
				Notify("TransferBasisString");
				Notify("OrderIntervalString");
			}
		}

		/// <summary>
		/// Follows the same rule as TakeProfitString: a positive StopLoss prints, and 0 or below
		/// prints "-".
		/// </summary>
		public string StopLossString
		{
			get
			{
				if (0 < StopLoss)
				{
					return StopLoss.ToString();
				}
				else
				{
					return "-";
				}
			}
			set { }
		}

		/// <summary>
		/// Each constructor sets this once from Side; changing Side later does not update it.
		/// </summary>
		private int _ColorSide = 0;
		/// <summary>
		/// 顏色使用
		/// </summary>
		public int ColorSide
		{
			get { return _ColorSide; }
			set
			{
				if (_ColorSide == value)
					return;
				_ColorSide = value;
				Notify("ColorSide");
			}
		}

		/// <summary>
		/// For execution rows (type 1), ExecType 3 hides the row whatever is stored. Every other
		/// case returns the stored value, which starts Collapsed and is set to Visible by the
		/// spread and sliced constructors.
		/// </summary>
		private Visibility _RowVisibility = Visibility.Collapsed;
		public Visibility RowVisibility
		{
			get
			{
				if (this.type == 1)
				{
					if (ExecType == 3)
					{
						return Visibility.Collapsed;
					}
					else
					{
						return _RowVisibility;
					}
				}
				else
				{
					return _RowVisibility;
				}
			}
			set
			{
				if (_RowVisibility == value)
					return;
				_RowVisibility = value;
				Notify("RowVisibility");
			}
		}

		private bool _IsChecked;
		public bool IsChecked
		{
			get { return _IsChecked; }
			set
			{
				if (_IsChecked == value)
					return;
				_IsChecked = value;
				Notify("IsChecked");
			}
		}


		private bool _CancelBtnEnable;
		/// <summary>
		/// Driven by SetButtonEnable; a value assigned directly is overwritten by the next spread
		/// or sliced UpdateData.
		/// </summary>
		public bool CancelBtnEnable
		{
			get { return _CancelBtnEnable; }
			set
			{
				if (_CancelBtnEnable == value)
					return;
				_CancelBtnEnable = value;
				Notify("CancelBtnEnable");
			}
		}

		
		#region 下單腿數量

		/// <summary>
		/// 腿A下單數量
		/// </summary>
		private int _LegQtyA = 0;
		/// <summary>
		/// Each leg quantity feeds QtyPerCopy, TotalQty and TotalCumQty, so all three are
		/// re-announced. The other leg setters follow the same pattern.
		/// </summary>
		public int LegQtyA
		{
			get { return _LegQtyA; }
			set
			{
				if (_LegQtyA == value)
					return;
				_LegQtyA = value;
				Notify("LegQtyA");
				Notify("QtyPerCopy");
				Notify("TotalQty");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// 腿B下單數量
		/// </summary>
		private int _LegQtyB = 0;
		public int LegQtyB
		{
			get { return _LegQtyB; }
			set
			{
				if (_LegQtyB == value)
					return;
				_LegQtyB = value;
				Notify("LegQtyB");
				Notify("QtyPerCopy");
				Notify("TotalQty");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// 腿C下單數量
		/// </summary>
		private int _LegQtyC = 0;
		public int LegQtyC
		{
			get { return _LegQtyC; }
			set
			{
				if (_LegQtyC == value)
					return;
				_LegQtyC = value;
				Notify("LegQtyC");
				Notify("QtyPerCopy");
				Notify("TotalQty");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// 腿D下單數量
		/// </summary>
		private int _LegQtyD = 0;
		public int LegQtyD
		{
			get { return _LegQtyD; }
			set
			{
				if (_LegQtyD == value)
					return;
				_LegQtyD = value;
				Notify("LegQtyD");
				Notify("QtyPerCopy");
				Notify("TotalQty");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// 腿E下單數量
		/// </summary>
		private int _LegQtyE = 0;
		public int LegQtyE
		{
			get { return _LegQtyE; }
			set
			{
				if (_LegQtyE == value)
					return;
				_LegQtyE = value;
				Notify("LegQtyE");
				Notify("QtyPerCopy");
				Notify("TotalQty");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// Leg A 已成交數量
		/// </summary>
		private int _CumQtyA = 0;
		/// <summary>
		/// Only TotalCumQty reads fill quantities, so it is the only derived value re-announced.
		/// </summary>
		public int CumQtyA
		{
			get { return _CumQtyA; }
			set
			{
				if (_CumQtyA == value)
					return;
				_CumQtyA = value;
				Notify("CumQtyA");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// Leg B 已成交數量
		/// </summary>
		private int _CumQtyB = 0;
		public int CumQtyB
		{
			get { return _CumQtyB; }
			set
			{
				if (_CumQtyB == value)
					return;
				_CumQtyB = value;
				Notify("CumQtyB");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// Leg C 已成交數量
		/// </summary>
		private int _CumQtyC = 0;
		public int CumQtyC
		{
			get { return _CumQtyC; }
			set
			{
				if (_CumQtyC == value)
					return;
				_CumQtyC = value;
				Notify("CumQtyC");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// Leg D 已成交數量
		/// </summary>
		private int _CumQtyD = 0;
		public int CumQtyD
		{
			get { return _CumQtyD; }
			set
			{
				if (_CumQtyD == value)
					return;
				_CumQtyD = value;
				Notify("CumQtyD");
				Notify("TotalCumQty");
			}
		}

		/// <summary>
		/// Leg E 已成交數量
		/// </summary>
		private int _CumQtyE = 0;
		public int CumQtyE
		{
			get { return _CumQtyE; }
			set
			{
				if (_CumQtyE == value)
					return;
				_CumQtyE = value;
				Notify("CumQtyE");
				Notify("TotalCumQty");
			}
		}

		#endregion

		#region 下單份數

		/// <summary>
		/// 委託下單份數
		/// </summary>
		private int _OrderCopies = 0;
		/// <summary>
		/// TotalQty multiplies every leg by this value, and CopyProgress prints it as the
		/// denominator, so both are re-announced.
		/// </summary>
		public int OrderCopies
		{
			get { return _OrderCopies; }
			set
			{
				if (_OrderCopies == value)
					return;
				_OrderCopies = value;
				Notify("OrderCopies");
				Notify("TotalQty");
				Notify("CopyProgress");
			}
		}

		/// <summary>
		/// 委託已執行份數
		/// </summary>
		private int _ExecCopies = 0;
		public int ExecCopies
		{
			get { return _ExecCopies; }
			set
			{
				if (_ExecCopies == value)
					return;
				_ExecCopies = value;
				Notify("ExecCopies");
			}
		}

		/// <summary>
		/// 委託已執行份數
		/// </summary>
		private int _ExecedCopies = 0;
		public int ExecedCopies
		{
			get { return _ExecedCopies; }
			set
			{
				if (_ExecedCopies == value)
					return;
				_ExecedCopies = value;
				Notify("ExecedCopies");
			}
		}

		/// <summary>
		/// 委託待執行份數
		/// </summary>
		private int _WaitCopies = 0;
		public int WaitCopies
		{
			get { return _WaitCopies; }
			set
			{
				if (_WaitCopies == value)
					return;
				_WaitCopies = value;
				Notify("WaitCopies");
			}
		}

		/// <summary>
		/// 委託累計成交份數
		/// </summary>
		private int _CumCopies = 0;
		/// <summary>
		/// CopyProgress prints this value as the numerator, so it is re-announced.
		/// </summary>
		public int CumCopies
		{
			get { return _CumCopies; }
			set
			{
				if (_CumCopies == value)
					return;
				_CumCopies = value;
				Notify("CumCopies");
				Notify("CopyProgress");
			}
		}

		/// <summary>
		/// 包含的ID (接DetailReportPadding 或 拆單報告)
		/// </summary>
		public List<string> AllSpdReportID
		{
			get { return _AllSpdReportID; }
			set
			{
				// The comparison is by reference, and every UpdateData builds a new list with
				// ToList or Split. So this setter raises the change on every update, even when the
				// IDs are the same.
				if (_AllSpdReportID == value)
					return;
				_AllSpdReportID = value;
				Notify("AllSpdReportID");
			}
		}

		/// <summary>
		/// 腿位置的 下單數量
		/// </summary>
		public string TotalQty
		{
			// Joins with colons, in leg order A to E, each positive leg's quantity times
			// OrderCopies. For example, LegQtyA 1, LegQtyB 2 and OrderCopies 3 give "3:6"; legs at
			// 0 or below are left out.
			get
			{
				string result = "";
				if (LegQtyA > 0)
				{
					result += (LegQtyA * OrderCopies).ToString();
				}
				if (LegQtyB > 0)
				{
					result += ":" + (LegQtyB * OrderCopies).ToString();
				}
				if (LegQtyC > 0)
				{
					result += ":" + (LegQtyC * OrderCopies).ToString();
				}
				if (LegQtyD > 0)
				{
					result += ":" + (LegQtyD * OrderCopies).ToString();
				}
				if (LegQtyE > 0)
				{
					result += ":" + (LegQtyE * OrderCopies).ToString();
				}
				return result;
			}
			set { }
		}

		/// <summary>
		/// 每份下單數量
		/// </summary>
		public string QtyPerCopy
		{
			// Joins leg quantities the same way as TotalQty but without multiplying: LegQtyA 1 and
			// LegQtyB 2 give "1:2".
			get
			{
				string result = "";
				if (LegQtyA > 0)
				{
					result += LegQtyA.ToString();
				}
				if (LegQtyB > 0)
				{
					result += ":" + LegQtyB.ToString();
				}
				if (LegQtyC > 0)
				{
					result += ":" + LegQtyC.ToString();
				}
				if (LegQtyD > 0)
				{
					result += ":" + LegQtyD.ToString();
				}
				if (LegQtyE > 0)
				{
					result += ":" + LegQtyE.ToString();
				}
				return result;
			}
			set { }
		}

		/// <summary>
		/// 委託執行份數
		/// </summary>
		public string CopyProgress
		{
			get
			{
				// Prints filled copies over ordered copies; CumCopies 2 and OrderCopies 5 give
				// "2/5".
				return CumCopies.ToString() + "/" + OrderCopies.ToString();
			}
			set { }
		}

		/// <summary>
		/// 腿位置的 成交數量
		/// </summary>
		public string TotalCumQty
		{
			get
			{
				// Legs are picked by their ordered quantity, not their fills, so a leg with no
				// fills still prints. LegQtyA 1 and LegQtyB 2 with CumQtyA 3 and CumQtyB 0 give
				// "3:0".
				string result = "";
				if (LegQtyA > 0)
				{
					result += CumQtyA.ToString();
				}
				if (LegQtyB > 0)
				{
					result += ":" + CumQtyB.ToString();
				}
				if (LegQtyC > 0)
				{
					result += ":" + CumQtyC.ToString();
				}
				if (LegQtyD > 0)
				{
					result += ":" + CumQtyD.ToString();
				}
				if (LegQtyE > 0)
				{
					result += ":" + CumQtyE.ToString();
				}
				return result;
			}
			set { }
		}

		#endregion

		/// <summary>
		/// -1 marks the tick size as not yet known; UpdatePriceString formats only while it is
		/// positive.
		/// </summary>
		private decimal _TickSize = -1;
		public decimal TickSize
		{
			get { return _TickSize; }
			set
			{
				if (_TickSize == value)
					return;
				_TickSize = value;
				Notify("TickSize");
				// A new tick size reformats the price strings at once, so rows created before it
				// was known catch up.
				this.UpdatePriceString();
			}
		}
		
		/// <summary>
		/// Refreshes a spread row through the setters, so only changed values raise events.
		/// Account, Symbol, Side, ListAccount and the ini-derived Name and SpreadGuid keep their
		/// constructor values.
		/// </summary>
		public void UpdateData(Puzzle.Predefine.Domains.Services.Order.SpreadReport report)
		{
			this.OrderQty = report.OrderQty;
			this.MarketQty = report.MarketQty;
			this.LeavesQty = report.LeavesQty;
			this.MatchQty = report.CumQty;
			this.Price = report.Price;
			this.PriceString = report.PriceString;
			this.ExecType = report.ExecType;
			this.ExecTypeText = report.ExecTypeText;
			this.ExecTypeTextString = report.ExecTypeTextString;
			this.ReportID = report.ReportID;
			this.Key = report.Key;
			this.UserKey1 = report.UserKey1;
			this.Status = report.Status;
			this.Date = report.TransactDate;
			this.Time = report.TransactTime;


			this.Active = report.Active;
			this.TouchCondition = report.TouchCondition;
			this.Over = report.Over;
			this.AvgPrice = report.AvgPrice;
			// These raw strings are replaced by UpdatePriceString at the end whenever TickSize is
			// positive.
			this.AvgPriceString = report.AvgPriceString;
			this.TriggeredPrice = report.TriggeredPrice;
			this.TriggeredPriceString = report.TriggeredPriceString;
			this.LastTriggeredPrice = report.LastTriggeredPrice;
			this.LastTriggeredPriceString = report.LastTriggeredPriceString;
			this.Slippage = report.Slippage;
			// SlippageString is taken from the report only here; the constructor leaves it to
			// UpdatePriceString.
			this.SlippageString = report.SlippageString;
			this.Chase = report.Chase;
			this.Contracts = report.Contracts.Replace(",", Environment.NewLine);
			this.Accounts = report.Accounts.Replace(",", Environment.NewLine);
			this.LegsSide = report.LegsSide.Replace(",", Environment.NewLine);
			this.Warning = report.Warning.Replace(",", Environment.NewLine);
			
			// Opens the warning window only the first time a Cancelled or Failed warning is seen
			// for this UserKey1 across all rows. Later reports with the same key, or a key
			// recorded by a constructor, open nothing. viewModel must be non-null here, which the
			// spread constructor provides.
			if (Warning.Contains("Cancelled") || Warning.Contains("Failed"))
			{
				if (!dict_warning_userkey1.ContainsKey(report.UserKey1))
				{
					dict_warning_userkey1[report.UserKey1] = 1;
					this.viewModel.ShowWarningWindow(this);
				}
			}

			this.ActTime = report.ActTime;
			this.StartTime = report.StartTime;
			this.TimeInForce = report.TimeInForce.Replace(",", Environment.NewLine);
			// Same truncating division as the constructor: 1500 becomes 1.
			this.OrderInterval = report.OrderInterval / 1000;
			this.MaxOrdQty = report.MaxOrdQty;
			this.TransferPosType = report.TransferPosType;
			this.TransferBasis = report.TransferBasis;
			this.TakeProfit = report.TakeProfit;
			this.StopLoss = report.StopLoss;
			this.LegQtyA = report.LegQtyA;
			this.LegQtyB = report.LegQtyB;
			this.LegQtyC = report.LegQtyC;
			this.LegQtyD = report.LegQtyD;
			this.LegQtyE = report.LegQtyE;
			this.CumQtyA = report.CumQtyA;
			this.CumQtyB = report.CumQtyB;
			this.CumQtyC = report.CumQtyC;
			this.CumQtyD = report.CumQtyD;
			this.CumQtyE = report.CumQtyE;
			this.OrderCopies = report.OrderCopies;
			this.ExecCopies = report.ExecCopies;
			this.ExecedCopies = report.ExecedCopies;
			this.WaitCopies = report.WaitCopies;
			this.CumCopies = report.CumCopies;
			this.AllSpdReportID = report.AllSpdReportID.ToList();

			// Runs after ExecType is refreshed so the button state matches the newest report.
			SetButtonEnable();

			// Runs last so the formatted strings replace the raw report strings assigned above.
			UpdatePriceString();
		}

		/// <summary>
		/// Refreshes quantities, price, exec type, status and time only; Key, ReportID, OrderID and
		/// UserKey1 keep their constructor values. Setting ExecType also re-announces
		/// RowVisibility, which hides the row once ExecType becomes 3.
		/// </summary>
		public void UpdateData(Puzzle.Predefine.Domains.Services.Order.ExecutionReport report)
		{
			this.OrderQty = report.OrderQty;
			this.MatchQty = report.CumQty;
			this.LeavesQty = report.LeavesQty;
			this.SendQty = report.SendQty;
			this.CumQty = report.CumQty;
			this.Price = report.Price;
			this.PriceString = report.PriceString;
			this.ExecType = report.ExecType;
			this.ExecTypeText = report.ExecTypeText;
			this.ExecTypeTextString = report.ExecTypeTextString;
			this.Status = report.Status;
			this.Date = report.TransactDate;
			this.Time = report.TransactTime;
		}

		/// <summary>
		/// A filled row updates only its match quantity, match price, date and time.
		/// </summary>
		public void UpdateData(Puzzle.Predefine.Domains.Services.Order.FilledReport report)
		{
			this.MatchQty = report.MatchQty;
			this.MatchPriceString = report.MatchPriceString;
			this.Date = report.TransactDate;
			this.Time = report.TransactTime;
		}

		/// <summary>
		/// Refreshes a sliced row. Setting UserKey2 and UserKey3 re-announces CancelQty and
		/// ErrorQty. Unlike the spread overload, it never touches the warning dictionary or the
		/// view model.
		/// </summary>
		public void UpdateData(Puzzle.Predefine.Domains.Services.Order.SlicedReport report)
		{
			this.OriginalQty = report.OriginalQty;
			this.OrderQty = report.OrderQty;
			this.CumQty = report.CumQty;
			this.LeavesQty = report.LeavesQty;
			this.Price = report.Price;
			this.PriceString = report.PriceString;
			this.AvgPrice = report.AvgPrice;
			this.AvgPriceString = report.AvgPriceString;
			this.UserKey1 = report.UserKey1;
			this.UserKey2 = report.UserKey2;
			this.UserKey3 = report.UserKey3;
			this.Status = report.Status;
			// Rebuilt from the new UserKey1 each time, so AllSpdReportID follows the newest
			// semicolon list.
			this.AllSpdReportID = report.UserKey1.Split(new[] { ';' }).ToList();
			this.ExecType = report.ExecType;
			this.EndTime = report.EndTime;

			SetButtonEnable();
		}

		/// <summary>
		/// Sliced rows can cancel unless ExecType is 3 or 8. Every other row, including
		/// position-transfer rows, can cancel only while ExecType is 11. So with ExecType 0, a
		/// sliced row's button is enabled and a spread row's is not.
		/// </summary>
		private void SetButtonEnable()
		{
			if (this.reportType == ReportType.Sliced) //拆單
			{
				if (new int[] { 3, 8 }.Contains(this.ExecType))
				{
					this.CancelBtnEnable = false;
				}
				else
				{
					this.CancelBtnEnable = true;
				}
			}
			else //複式
			{
				if (new int[] { 11 }.Contains(this.ExecType))
				{
					this.CancelBtnEnable = true;
				}
				else
				{
					this.CancelBtnEnable = false;
				}
			}
		}

		/// <summary>
		/// Rewrites four display strings from their long values through QuoteService, using the
		/// row's Symbol and TickSize. While TickSize is 0 or below, including the initial -1, the
		/// existing strings are left as they are. PriceString is not reformatted here.
		/// </summary>
		public void UpdatePriceString()
		{
			if (TickSize > 0)
			{
				this.AvgPriceString = SpreadReportModule.QuoteService.TCoreConvertToDisplay_Spread(
					this.Symbol, this.AvgPrice, this.TickSize);
				this.SlippageString = SpreadReportModule.QuoteService.TCoreConvertToDisplay_Spread(
					this.Symbol, this.Slippage, this.TickSize);
				this.TriggeredPriceString = SpreadReportModule.QuoteService.TCoreConvertToDisplay_Spread(
					this.Symbol, this.TriggeredPrice, this.TickSize);
				this.LastTriggeredPriceString = SpreadReportModule.QuoteService.TCoreConvertToDisplay_Spread(
					this.Symbol, this.LastTriggeredPrice, this.TickSize);
			}
		}
	}
}
